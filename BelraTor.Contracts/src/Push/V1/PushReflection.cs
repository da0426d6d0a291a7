/*
 * Builds the descriptor of the push, status and price-archive contracts once, in a static
 * constructor, from serialized descriptor bytes embedded as Base64 text, and ties each enum and
 * message class to it. Google.Protobuf reflection, such as JSON formatting, field lookup by name
 * and type registries, reads this descriptor through Descriptor. The order of the type entries
 * must follow the order of the enums and messages inside the bytes, because the library pairs them
 * by position.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace BelraTor.Contracts.Push.V1 {

  /// <summary>Holder for reflection information generated from belrator/push/v1/push.proto</summary>
  public static partial class PushReflection {

    #region Descriptor
    /// <summary>File descriptor for belrator/push/v1/push.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the field set by the static constructor. The runtime runs that constructor before
      // any static member is first used, so a caller never sees null here.
      get { return descriptor; }
    }
    /// <summary>
    /// Written only by the static constructor and never changed afterwards.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs once per application domain. If decoding or building throws, later uses of this class
    /// fail with TypeInitializationException instead of retrying.
    /// </summary>
    static PushReflection() {
      // The pieces are joined back into one Base64 string and turned into the serialized
      // descriptor bytes. Convert.FromBase64String throws FormatException if that text is
      // malformed.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChxuZXd0cmFkZXIvcHVzaC92MS9wdXNoLnByb3RvEhFuZXd0cmFkZXIucHVz",
            "aC52MSKeAQoKUHVzaERldmljZRILCgNyZWYYASABKAkSLwoHc2VydmljZRgC",
            "IAEoDjIeLm5ld3RyYWRlci5wdXNoLnYxLlB1c2hTZXJ2aWNlEg0KBXRva2Vu",
            "GAMgASgJEg4KBmFwcF9pZBgEIAEoCRIUCgxhcG5zX3NhbmRib3gYBSABKAgS",
            "DgoGbG9jYWxlGAYgASgJEg0KBWxvZ2luGAcgASgDIjUKCFB1c2hUZXh0EgwK",
            "BGxhbmcYASABKAkSDQoFdGl0bGUYAiABKAkSDAoEYm9keRgDIAEoCSL+AQoJ",
            "UHVzaEJhdGNoEhEKCW5vdGljZV9pZBgBIAEoCRIqCgV0ZXh0cxgCIAMoCzIb",
            "Lm5ld3RyYWRlci5wdXNoLnYxLlB1c2hUZXh0EhEKCWltYWdlX3VybBgDIAEo",
            "CRI0CgRkYXRhGAQgAygLMiYubmV3dHJhZGVyLnB1c2gudjEuUHVzaEJhdGNo",
            "LkRhdGFFbnRyeRIuCgdkZXZpY2VzGAUgAygLMh0ubmV3dHJhZGVyLnB1c2gu",
            "djEuUHVzaERldmljZRIMCgR0ZXN0GAYgASgIGisKCURhdGFFbnRyeRILCgNr",
            "ZXkYASABKAkSDQoFdmFsdWUYAiABKAk6AjgBIl8KEFB1c2hEZXZpY2VSZXN1",
            "bHQSCwoDcmVmGAEgASgJEi8KB291dGNvbWUYAiABKA4yHi5uZXd0cmFkZXIu",
            "cHVzaC52MS5QdXNoT3V0Y29tZRINCgVlcnJvchgDIAEoCSJHCg9QdXNoQmF0",
            "Y2hSZXN1bHQSNAoHcmVzdWx0cxgBIAMoCzIjLm5ld3RyYWRlci5wdXNoLnYx",
            "LlB1c2hEZXZpY2VSZXN1bHQiEwoRUHVzaFN0YXR1c1JlcXVlc3QiXwoKUHVz",
            "aFN0YXR1cxIMCgRhcG5zGAEgASgIEgsKA2ZjbRgCIAEoCBIPCgdhbGxvd2Vk",
            "GAMgASgIEg8KB2NvbXBhbnkYBCABKAkSFAoMaG91cmx5X2xpbWl0GAUgASgF",
            "ImwKEkFyY2hpdmVCYXJzUmVxdWVzdBIOCgZzeW1ib2wYASABKAkSEQoJdGlt",
            "ZWZyYW1lGAIgASgFEhAKCGZyb21fc2VjGAMgASgDEhIKCmJlZm9yZV9zZWMY",
            "BCABKAMSDQoFY291bnQYBSABKAUiXwoLQXJjaGl2ZUJhcnMSDQoFa25vd24Y",
            "ASABKAgSDgoGZGlnaXRzGAIgASgFEgwKBGJhcnMYAyABKAwSEQoJZmlyc3Rf",
            "c2VjGAQgASgDEhAKCGxhc3Rfc2VjGAUgASgDKlgKC1B1c2hTZXJ2aWNlEhwK",
            "GFBVU0hfU0VSVklDRV9VTlNQRUNJRklFRBAAEhUKEVBVU0hfU0VSVklDRV9B",
            "UE5TEAESFAoQUFVTSF9TRVJWSUNFX0ZDTRACKowBCgtQdXNoT3V0Y29tZRIc",
            "ChhQVVNIX09VVENPTUVfVU5TUEVDSUZJRUQQABIVChFQVVNIX09VVENPTUVf",
            "U0VOVBABEhUKEVBVU0hfT1VUQ09NRV9ERUFEEAISFwoTUFVTSF9PVVRDT01F",
            "X0ZBSUxFRBADEhgKFFBVU0hfT1VUQ09NRV9OT1RfU0VUEAQypAEKCVB1c2hS",
            "ZWxheRJICgRTZW5kEhwubmV3dHJhZGVyLnB1c2gudjEuUHVzaEJhdGNoGiIu",
            "bmV3dHJhZGVyLnB1c2gudjEuUHVzaEJhdGNoUmVzdWx0Ek0KBlN0YXR1cxIk",
            "Lm5ld3RyYWRlci5wdXNoLnYxLlB1c2hTdGF0dXNSZXF1ZXN0Gh0ubmV3dHJh",
            "ZGVyLnB1c2gudjEuUHVzaFN0YXR1czJdCgxQcmljZUFyY2hpdmUSTQoEQmFy",
            "cxIlLm5ld3RyYWRlci5wdXNoLnYxLkFyY2hpdmVCYXJzUmVxdWVzdBoeLm5l",
            "d3RyYWRlci5wdXNoLnYxLkFyY2hpdmVCYXJzQh6qAhtOZXdUcmFkZXIuQ29u",
            "dHJhY3RzLlB1c2guVjFiBnByb3RvMw=="));
      // The empty array means no other file descriptors are passed as dependencies. The first list
      // holds the two enums, PushService and PushOutcome. Each entry that follows pairs a message
      // class with its parser and its property names in field order. PushStatusRequest passes null
      // for the names because it has no fields. PushBatch ends with a one-element array holding
      // null, for its nested map-entry message, which has no class of its own. Adding or
      // reordering a field without matching these names breaks the mapping between reflection and
      // the properties.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::BelraTor.Contracts.Push.V1.PushService), typeof(global::BelraTor.Contracts.Push.V1.PushOutcome), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Push.V1.PushDevice), global::BelraTor.Contracts.Push.V1.PushDevice.Parser, new[]{ "Ref", "Service", "Token", "AppId", "ApnsSandbox", "Locale", "Login" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Push.V1.PushText), global::BelraTor.Contracts.Push.V1.PushText.Parser, new[]{ "Lang", "Title", "Body" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Push.V1.PushBatch), global::BelraTor.Contracts.Push.V1.PushBatch.Parser, new[]{ "NoticeId", "Texts", "ImageUrl", "Data", "Devices", "Test" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Push.V1.PushDeviceResult), global::BelraTor.Contracts.Push.V1.PushDeviceResult.Parser, new[]{ "Ref", "Outcome", "Error" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Push.V1.PushBatchResult), global::BelraTor.Contracts.Push.V1.PushBatchResult.Parser, new[]{ "Results" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Push.V1.PushStatusRequest), global::BelraTor.Contracts.Push.V1.PushStatusRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Push.V1.PushStatus), global::BelraTor.Contracts.Push.V1.PushStatus.Parser, new[]{ "Apns", "Fcm", "Allowed", "Company", "HourlyLimit" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Push.V1.ArchiveBarsRequest), global::BelraTor.Contracts.Push.V1.ArchiveBarsRequest.Parser, new[]{ "Symbol", "Timeframe", "FromSec", "BeforeSec", "Count" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Push.V1.ArchiveBars), global::BelraTor.Contracts.Push.V1.ArchiveBars.Parser, new[]{ "Known", "Digits", "Bars", "FirstSec", "LastSec" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
