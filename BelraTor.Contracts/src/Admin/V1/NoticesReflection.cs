#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace BelraTor.Contracts.Admin.V1 {

  /// <summary>Holder for reflection information generated from belrator/admin/v1/notices.proto</summary>
  public static class NoticesReflection {
    #region Descriptor
    /// <summary>File descriptor for belrator/admin/v1/notices.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the field that the static constructor assigns. The runtime finishes that
      // constructor before it lets any static member be read, so callers do not see an unset
      // value. If construction throws, for example on bad base64, every read here raises
      // TypeInitializationException instead.
      get { return descriptor; }
    }
    /// <summary>
    /// Written in exactly one place, the static constructor, and only read through Descriptor.
    /// Keeping it private means nothing outside can swap the descriptor after the type table below
    /// has been bound to it.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime runs this constructor once per application domain and makes it thread-safe, so
    /// concurrent first reads of Descriptor do not build two descriptors. Its arguments read
    /// AdminReflection.Descriptor and ClientReflection.Descriptor, so those two classes finish
    /// their own setup before this descriptor is built. A failure in either one stops this one from
    /// being built as well.
    /// </summary>
    static NoticesReflection() {
      // string.Concat joins the fragments in the order written, and Convert.FromBase64String turns
      // the text into the serialized descriptor bytes. The fragments only have meaning as one
      // unbroken sequence. Reordering them, dropping one or editing a character gives a
      // FormatException or bytes that no longer match the type table passed below. Change the
      // schema and rebuild this text as a whole rather than editing it by hand.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiBuZXd0cmFkZXIvYWRtaW4vdjEvbm90aWNlcy5wcm90bxISbmV3dHJhZGVy",
            "LmFkbWluLnYxGh5uZXd0cmFkZXIvYWRtaW4vdjEvYWRtaW4ucHJvdG8aIG5l",
            "d3RyYWRlci9jbGllbnQvdjEvY2xpZW50LnByb3RvIoUBCgxOb3RpY2VUYXJn",
            "ZXQSCwoDYWxsGAEgASgIEg4KBmJyYW5kcxgCIAMoBRIVCg1hY2NvdW50X3R5",
            "cGVzGAMgAygJEg4KBmdyb3VwcxgEIAMoCRIRCgljb3VudHJpZXMYBSADKAkS",
            "DgoGcGhvbmVzGAYgAygJEg4KBmxvZ2lucxgHIAMoAyLlAQoLTm90aWNlRHJh",
            "ZnQSLgoFdGV4dHMYASADKAsyHy5uZXd0cmFkZXIuY2xpZW50LnYxLk5vdGlj",
            "ZVRleHQSEAoIaW1hZ2VfaWQYAiABKAkSMQoGYWN0aW9uGAMgASgOMiEubmV3",
            "dHJhZGVyLmNsaWVudC52MS5Ob3RpY2VBY3Rpb24SDgoGc3ltYm9sGAQgASgJ",
            "EgsKA3VybBgFIAEoCRIwCgZ0YXJnZXQYBiABKAsyIC5uZXd0cmFkZXIuYWRt",
            "aW4udjEuTm90aWNlVGFyZ2V0EhIKCnNlbmRfYXRfdXMYByABKAMi1QEKDk5v",
            "dGljZUF1ZGllbmNlEhAKCGFjY291bnRzGAEgASgFEhMKC2RldmljZXNfaW9z",
            "GAIgASgFEhcKD2RldmljZXNfYW5kcm9pZBgDIAEoBRIWCg53aXRob3V0X2Rl",
            "dmljZRgEIAEoBRIZChFhbm5vdW5jZW1lbnRzX29mZhgFIAEoBRIXCg93aXRo",
            "b3V0X2NvdW50cnkYBiABKAUSFQoNd2l0aG91dF9waG9uZRgHIAEoBRIOCgZz",
            "YW1wbGUYCCADKAMSEAoId2FybmluZ3MYCSADKAkieAoRU2VuZE5vdGljZVJl",
            "cXVlc3QSLgoFZHJhZnQYASABKAsyHy5uZXd0cmFkZXIuYWRtaW4udjEuTm90",
            "aWNlRHJhZnQSDgoGcmVhc29uGAIgASgJEg8KB2RyeV9ydW4YAyABKAgSEgoK",
            "dGVzdF9sb2dpbhgEIAEoAyIxChNDYW5jZWxOb3RpY2VSZXF1ZXN0EgoKAmlk",
            "GAEgASgJEg4KBnJlYXNvbhgCIAEoCSIjChJMaXN0Tm90aWNlc1JlcXVlc3QS",
            "DQoFbGltaXQYASABKAUi6QIKDE5vdGljZVJlY29yZBIKCgJpZBgBIAEoCRIu",
            "CgVkcmFmdBgCIAEoCzIfLm5ld3RyYWRlci5hZG1pbi52MS5Ob3RpY2VEcmFm",
            "dBIuCgVzdGF0ZRgDIAEoDjIfLm5ld3RyYWRlci5hZG1pbi52MS5Ob3RpY2VT",
            "dGF0ZRISCgpjcmVhdGVkX3VzGAQgASgDEg8KB21hbmFnZXIYBSABKAMSDgoG",
            "cmVhc29uGAYgASgJEgwKBHRlc3QYByABKAgSDwoHc2VudF91cxgIIAEoAxIQ",
            "CghhY2NvdW50cxgJIAEoBRIMCgRsaXZlGAogASgFEhEKCXB1c2hfc2VudBgL",
            "IAEoBRITCgtwdXNoX2ZhaWxlZBgMIAEoBRIRCglwdXNoX2RlYWQYDSABKAUS",
            "DgoGb3BlbmVkGA4gASgFEgwKBHJlYWQYDyABKAUSEQoJaW1hZ2VfdXJsGBAg",
            "ASgJEg0KBWVycm9yGBEgASgJIoIBChBOb3RpY2VSZWNvcmRMaXN0EjEKB25v",
            "dGljZXMYASADKAsyIC5uZXd0cmFkZXIuYWRtaW4udjEuTm90aWNlUmVjb3Jk",
            "EhIKCnNlbnRfdG9kYXkYAiABKAUSEwoLZGFpbHlfbGltaXQYAyABKAUSEgoK",
            "cHVzaF9yZWFkeRgEIAEoCCI7ChhVcGxvYWROb3RpY2VJbWFnZVJlcXVlc3QS",
            "DAoEZGF0YRgBIAEoDBIRCglmaWxlX25hbWUYAiABKAkiYgoLTm90aWNlSW1h",
            "Z2USCgoCaWQYASABKAkSCwoDdXJsGAIgASgJEg0KBXdpZHRoGAMgASgFEg4K",
            "BmhlaWdodBgEIAEoBRINCgVieXRlcxgFIAEoBRIMCgR0eXBlGAYgASgJIiMK",
            "FUdldE5vdGljZUltYWdlUmVxdWVzdBIKCgJpZBgBIAEoCSIuChBOb3RpY2VJ",
            "bWFnZUJ5dGVzEgwKBGRhdGEYASABKAwSDAoEdHlwZRgCIAEoCSIWChROb3Rp",
            "Y2VPcHRpb25zUmVxdWVzdCJCChBOb3RpY2VUeXBlT3B0aW9uEgwKBG5hbWUY",
            "ASABKAkSEAoIYWNjb3VudHMYAiABKAUSDgoGZ3JvdXBzGAMgASgFIlgKEU5v",
            "dGljZUdyb3VwT3B0aW9uEgwKBG5hbWUYASABKAkSFAoMYWNjb3VudF90eXBl",
            "GAIgASgJEg0KBWJyYW5kGAMgASgFEhAKCGFjY291bnRzGAQgASgFIj8KEU5v",
            "dGljZUJyYW5kT3B0aW9uEgoKAmlkGAEgASgFEgwKBG5hbWUYAiABKAkSEAoI",
            "YWNjb3VudHMYAyABKAUiNQoTTm90aWNlQ291bnRyeU9wdGlvbhIMCgRjb2Rl",
            "GAEgASgJEhAKCGFjY291bnRzGAIgASgFIqECCg1Ob3RpY2VPcHRpb25zEjsK",
            "DWFjY291bnRfdHlwZXMYASADKAsyJC5uZXd0cmFkZXIuYWRtaW4udjEuTm90",
            "aWNlVHlwZU9wdGlvbhI1CgZncm91cHMYAiADKAsyJS5uZXd0cmFkZXIuYWRt",
            "aW4udjEuTm90aWNlR3JvdXBPcHRpb24SNQoGYnJhbmRzGAMgAygLMiUubmV3",
            "dHJhZGVyLmFkbWluLnYxLk5vdGljZUJyYW5kT3B0aW9uEjoKCWNvdW50cmll",
            "cxgEIAMoCzInLm5ld3RyYWRlci5hZG1pbi52MS5Ob3RpY2VDb3VudHJ5T3B0",
            "aW9uEhcKD3dpdGhvdXRfY291bnRyeRgFIAEoBRIQCghhY2NvdW50cxgGIAEo",
            "BSqtAQoLTm90aWNlU3RhdGUSHAoYTk9USUNFX1NUQVRFX1VOU1BFQ0lGSUVE",
            "EAASGgoWTk9USUNFX1NUQVRFX1NDSEVEVUxFRBABEhgKFE5PVElDRV9TVEFU",
            "RV9TRU5ESU5HEAISFQoRTk9USUNFX1NUQVRFX1NFTlQQAxIaChZOT1RJQ0Vf",
            "U1RBVEVfQ0FOQ0VMTEVEEAQSFwoTTk9USUNFX1NUQVRFX0ZBSUxFRBAFMsUF",
            "CgxBZG1pbk5vdGljZXMSWgoNUHJldmlld05vdGljZRIfLm5ld3RyYWRlci5h",
            "ZG1pbi52MS5Ob3RpY2VEcmFmdBoiLm5ld3RyYWRlci5hZG1pbi52MS5Ob3Rp",
            "Y2VBdWRpZW5jZSIEiLUYAxJbCgpTZW5kTm90aWNlEiUubmV3dHJhZGVyLmFk",
            "bWluLnYxLlNlbmROb3RpY2VSZXF1ZXN0GiAubmV3dHJhZGVyLmFkbWluLnYx",
            "Lk5vdGljZVJlY29yZCIEiLUYBBJfCgxDYW5jZWxOb3RpY2USJy5uZXd0cmFk",
            "ZXIuYWRtaW4udjEuQ2FuY2VsTm90aWNlUmVxdWVzdBogLm5ld3RyYWRlci5h",
            "ZG1pbi52MS5Ob3RpY2VSZWNvcmQiBIi1GAQSYQoLTGlzdE5vdGljZXMSJi5u",
            "ZXd0cmFkZXIuYWRtaW4udjEuTGlzdE5vdGljZXNSZXF1ZXN0GiQubmV3dHJh",
            "ZGVyLmFkbWluLnYxLk5vdGljZVJlY29yZExpc3QiBIi1GAISaAoRVXBsb2Fk",
            "Tm90aWNlSW1hZ2USLC5uZXd0cmFkZXIuYWRtaW4udjEuVXBsb2FkTm90aWNl",
            "SW1hZ2VSZXF1ZXN0Gh8ubmV3dHJhZGVyLmFkbWluLnYxLk5vdGljZUltYWdl",
            "IgSItRgDEmcKDkdldE5vdGljZUltYWdlEikubmV3dHJhZGVyLmFkbWluLnYx",
            "LkdldE5vdGljZUltYWdlUmVxdWVzdBokLm5ld3RyYWRlci5hZG1pbi52MS5O",
            "b3RpY2VJbWFnZUJ5dGVzIgSItRgCEmUKEEdldE5vdGljZU9wdGlvbnMSKC5u",
            "ZXd0cmFkZXIuYWRtaW4udjEuTm90aWNlT3B0aW9uc1JlcXVlc3QaIS5uZXd0",
            "cmFkZXIuYWRtaW4udjEuTm90aWNlT3B0aW9ucyIEiLUYA0IfqgIcTmV3VHJh",
            "ZGVyLkNvbnRyYWN0cy5BZG1pbi5WMWIGcHJvdG8z"));
      // FromGeneratedCode parses the bytes and resolves their imports against the dependency
      // array, then attaches the C# type info. The outer GeneratedClrTypeInfo lists the one
      // top-level enum, NoticeState, with null for extensions. It then gives one entry per message
      // in the order the schema declares them. Each entry holds the type, its Parser, and property
      // names in field order. The four trailing nulls stand for oneofs, nested enums, extensions
      // and nested messages, none of which these messages use. NoticeOptionsRequest passes null
      // names because it has no fields. For example, NoticeRecord lists 17 names, so "Id" pairs
      // with its first declared field and "Error" with its seventeenth. Adding a field to the
      // schema therefore means adding its property name at the matching position. Likewise, adding
      // a message means inserting its entry at the matching index, or later messages pair with the
      // wrong descriptors.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::BelraTor.Contracts.Admin.V1.AdminReflection.Descriptor, global::BelraTor.Contracts.Client.V1.ClientReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::BelraTor.Contracts.Admin.V1.NoticeState), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.NoticeTarget), global::BelraTor.Contracts.Admin.V1.NoticeTarget.Parser, new[]{ "All", "Brands", "AccountTypes", "Groups", "Countries", "Phones", "Logins" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.NoticeDraft), global::BelraTor.Contracts.Admin.V1.NoticeDraft.Parser, new[]{ "Texts", "ImageId", "Action", "Symbol", "Url", "Target", "SendAtUs" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.NoticeAudience), global::BelraTor.Contracts.Admin.V1.NoticeAudience.Parser, new[]{ "Accounts", "DevicesIos", "DevicesAndroid", "WithoutDevice", "AnnouncementsOff", "WithoutCountry", "WithoutPhone", "Sample", "Warnings" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.SendNoticeRequest), global::BelraTor.Contracts.Admin.V1.SendNoticeRequest.Parser, new[]{ "Draft", "Reason", "DryRun", "TestLogin" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.CancelNoticeRequest), global::BelraTor.Contracts.Admin.V1.CancelNoticeRequest.Parser, new[]{ "Id", "Reason" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.ListNoticesRequest), global::BelraTor.Contracts.Admin.V1.ListNoticesRequest.Parser, new[]{ "Limit" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.NoticeRecord), global::BelraTor.Contracts.Admin.V1.NoticeRecord.Parser, new[]{ "Id", "Draft", "State", "CreatedUs", "Manager", "Reason", "Test", "SentUs", "Accounts", "Live", "PushSent", "PushFailed", "PushDead", "Opened", "Read", "ImageUrl", "Error" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.NoticeRecordList), global::BelraTor.Contracts.Admin.V1.NoticeRecordList.Parser, new[]{ "Notices", "SentToday", "DailyLimit", "PushReady" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.UploadNoticeImageRequest), global::BelraTor.Contracts.Admin.V1.UploadNoticeImageRequest.Parser, new[]{ "Data", "FileName" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.NoticeImage), global::BelraTor.Contracts.Admin.V1.NoticeImage.Parser, new[]{ "Id", "Url", "Width", "Height", "Bytes", "Type" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.GetNoticeImageRequest), global::BelraTor.Contracts.Admin.V1.GetNoticeImageRequest.Parser, new[]{ "Id" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.NoticeImageBytes), global::BelraTor.Contracts.Admin.V1.NoticeImageBytes.Parser, new[]{ "Data", "Type" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.NoticeOptionsRequest), global::BelraTor.Contracts.Admin.V1.NoticeOptionsRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.NoticeTypeOption), global::BelraTor.Contracts.Admin.V1.NoticeTypeOption.Parser, new[]{ "Name", "Accounts", "Groups" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.NoticeGroupOption), global::BelraTor.Contracts.Admin.V1.NoticeGroupOption.Parser, new[]{ "Name", "AccountType", "Brand", "Accounts" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.NoticeBrandOption), global::BelraTor.Contracts.Admin.V1.NoticeBrandOption.Parser, new[]{ "Id", "Name", "Accounts" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.NoticeCountryOption), global::BelraTor.Contracts.Admin.V1.NoticeCountryOption.Parser, new[]{ "Code", "Accounts" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.NoticeOptions), global::BelraTor.Contracts.Admin.V1.NoticeOptions.Parser, new[]{ "AccountTypes", "Groups", "Brands", "Countries", "WithoutCountry", "Accounts" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
