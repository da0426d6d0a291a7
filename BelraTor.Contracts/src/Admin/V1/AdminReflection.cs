/*
 * Builds the run-time protobuf schema for the admin contract once per process and exposes it
 * through the Descriptor property. A static constructor turns the embedded base64 text into bytes,
 * links them to the descriptor from DescriptorReflection, and binds the result to six generated
 * enums, one extension and eight message classes. The C# runtime runs that constructor before the
 * first static member is read, so every reader of Descriptor gets the finished instance. The CLR
 * type lists are matched to the serialized enums, messages and fields by position, so their order
 * has to follow the schema.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace BelraTor.Contracts.Admin.V1 {

  public static partial class AdminReflection {

    #region Descriptor
    /// <summary>
    /// Run-time schema lookups and decoding of the admin messages and calls start from this
    /// descriptor.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      // Nothing is built lazily here. If the static constructor threw, this getter is never
      // reached: each access raises TypeInitializationException for the rest of the process.
      get { return descriptor; }
    }
    /// <summary>
    /// Static, so every caller in the process shares this one instance.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime runs this once, with other threads blocked until it finishes. The chunks are
    /// joined before decoding, so where the lines split the text does not affect the decoded bytes.
    /// A malformed chunk makes FromBase64String throw FormatException. That exception surfaces as a
    /// TypeInitializationException and leaves the whole class unusable.
    /// </summary>
    static AdminReflection() {
      // Written from the callers (proto/belrator/admin/v1/admin.proto); its file name and package
      // are the ones dealing, notices and operations import.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Ch5uZXd0cmFkZXIvYWRtaW4vdjEvYWRtaW4ucHJvdG8SEm5ld3RyYWRlci5h",
            "ZG1pbi52MRogZ29vZ2xlL3Byb3RvYnVmL2Rlc2NyaXB0b3IucHJvdG8ivQEK",
            "B0JvT3JkZXISCgoCaWQYASABKAMSDQoFbG9naW4YAiABKAMSEQoJc3ltYm9s",
            "X2lkGAMgASgFEg4KBnN5bWJvbBgEIAEoCRIOCgZkaWdpdHMYBSABKAUSDAoE",
            "dHlwZRgGIAEoCRIOCgZ2b2x1bWUYByABKAMSDQoFcHJpY2UYCCABKAMSEQoJ",
            "c3RvcF9sb3NzGAkgASgDEhMKC3Rha2VfcHJvZml0GAogASgDEg8KB3RpbWVf",
            "dXMYCyABKAMiggEKDUJvRXhwb3N1cmVMZWcSEgoKYnV5X3ZvbHVtZRgBIAEo",
            "AxITCgtzZWxsX3ZvbHVtZRgCIAEoAxIQCghidXlfdndhcBgDIAEoAxIRCglz",
            "ZWxsX3Z3YXAYBCABKAMSEAoIZmxvYXRpbmcYBSABKAMSEQoJcG9zaXRpb25z",
            "GAYgASgFIikKGExpc3RIaWRkZW5TeW1ib2xzUmVxdWVzdBINCgVncm91cBgB",
            "IAEoCSI2ChFIaWRkZW5TeW1ib2xzTGlzdBINCgVncm91cBgBIAEoCRISCgpz",
            "eW1ib2xfaWRzGAIgAygFIk0KF1NldEhpZGRlblN5bWJvbHNSZXF1ZXN0Eg0K",
            "BWdyb3VwGAEgASgJEhIKCnN5bWJvbF9pZHMYAiADKAUSDwoHZHJ5X3J1bhgD",
            "IAEoCCKiAQoTSGlkZGVuU3ltYm9sc0NoYW5nZRI1CgZiZWZvcmUYASABKAsy",
            "JS5uZXd0cmFkZXIuYWRtaW4udjEuSGlkZGVuU3ltYm9sc0xpc3QSNAoFYWZ0",
            "ZXIYAiABKAsyJS5uZXd0cmFkZXIuYWRtaW4udjEuSGlkZGVuU3ltYm9sc0xp",
            "c3QSDwoHYXBwbGllZBgDIAEoCBINCgVub3RlcxgEIAMoCSJCChFDbG9uZUdy",
            "b3VwUmVxdWVzdBIOCgZzb3VyY2UYASABKAkSDAoEbmFtZRgCIAEoCRIPCgdk",
            "cnlfcnVuGAMgASgIIkAKEENsb25lR3JvdXBSZXN1bHQSDAoEbmFtZRgBIAEo",
            "CRIPCgdhcHBsaWVkGAIgASgIEg0KBW5vdGVzGAMgAygJKlkKDFNpZ25JblJl",
            "c3VsdBIWChJTSUdOX0lOX1JFU1VMVF9BTEwQABIVChFTSUdOX0lOX1JFU1VM",
            "VF9PSxABEhoKFlNJR05fSU5fUkVTVUxUX1JFRlVTRUQQAiqKAQoJT3JkZXJU",
            "eXBlEhUKEU9SREVSX1RZUEVfTUFSS0VUEAASGAoUT1JERVJfVFlQRV9CVVlf",
            "TElNSVQQARIZChVPUkRFUl9UWVBFX1NFTExfTElNSVQQAhIXChNPUkRFUl9U",
            "WVBFX0JVWV9TVE9QEAMSGAoUT1JERVJfVFlQRV9TRUxMX1NUT1AQBCojCgRT",
            "aWRlEgwKCFNJREVfQlVZEAASDQoJU0lERV9TRUxMEAEqNAoLU3RvcE91dEtp",
            "bmQSEgoOU1RPUF9PVVRfU01BUlQQABIRCg1TVE9QX09VVF9GQUlSEAEqXwoE",
            "Um9sZRIUChBST0xFX1VOU1BFQ0lGSUVEEAASDwoLUk9MRV9QVUJMSUMQARIP",
            "CgtST0xFX1ZJRVdFUhACEg8KC1JPTEVfREVBTEVSEAMSDgoKUk9MRV9BRE1J",
            "ThAEKhwKBEJvb2sSFAoQQk9PS19VTlNQRUNJRklFRBAAMsICChFBZG1pbkdy",
            "b3VwU3ltYm9scxJoChFMaXN0SGlkZGVuU3ltYm9scxIsLm5ld3RyYWRlci5h",
            "ZG1pbi52MS5MaXN0SGlkZGVuU3ltYm9sc1JlcXVlc3QaJS5uZXd0cmFkZXIu",
            "YWRtaW4udjEuSGlkZGVuU3ltYm9sc0xpc3QSaAoQU2V0SGlkZGVuU3ltYm9s",
            "cxIrLm5ld3RyYWRlci5hZG1pbi52MS5TZXRIaWRkZW5TeW1ib2xzUmVxdWVz",
            "dBonLm5ld3RyYWRlci5hZG1pbi52MS5IaWRkZW5TeW1ib2xzQ2hhbmdlElkK",
            "CkNsb25lR3JvdXASJS5uZXd0cmFkZXIuYWRtaW4udjEuQ2xvbmVHcm91cFJl",
            "cXVlc3QaJC5uZXd0cmFkZXIuYWRtaW4udjEuQ2xvbmVHcm91cFJlc3VsdDpO",
            "CgphZG1pbl9yb2xlEh4uZ29vZ2xlLnByb3RvYnVmLk1ldGhvZE9wdGlvbnMY",
            "0YYDIAEoDjIYLm5ld3RyYWRlci5hZG1pbi52MS5Sb2xlQh6qAhtCZWxyYVRv",
            "ci5Db250cmFjdHMuQWRtaW4uVjFiBnByb3RvMw=="));
      // FromGeneratedCode parses the bytes and resolves the schema's imports against the
      // dependency array, which holds only the DescriptorReflection descriptor. It then pairs the
      // CLR types with the schema by index. The six enum types and eight message entries line up
      // with the declared enums and messages in order, and each message's property-name array
      // lines up with its fields. For example, the eleven names for BoOrder map field 1 to Id and
      // field 11 to TimeUs. Each Parser lets reflection-based code decode that message without
      // knowing its concrete class. The four nulls per message mean it declares no oneofs, nested
      // enums, extensions or nested messages. Reordering or dropping a name breaks that pairing.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.Reflection.DescriptorReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::BelraTor.Contracts.Admin.V1.SignInResult), typeof(global::BelraTor.Contracts.Admin.V1.OrderType), typeof(global::BelraTor.Contracts.Admin.V1.Side), typeof(global::BelraTor.Contracts.Admin.V1.StopOutKind), typeof(global::BelraTor.Contracts.Admin.V1.Role), typeof(global::BelraTor.Contracts.Admin.V1.Book), }, new pb::Extension[] { AdminExtensions.AdminRole }, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.BoOrder), global::BelraTor.Contracts.Admin.V1.BoOrder.Parser, new[]{ "Id", "Login", "SymbolId", "Symbol", "Digits", "Type", "Volume", "Price", "StopLoss", "TakeProfit", "TimeUs" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.BoExposureLeg), global::BelraTor.Contracts.Admin.V1.BoExposureLeg.Parser, new[]{ "BuyVolume", "SellVolume", "BuyVwap", "SellVwap", "Floating", "Positions" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.ListHiddenSymbolsRequest), global::BelraTor.Contracts.Admin.V1.ListHiddenSymbolsRequest.Parser, new[]{ "Group" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.HiddenSymbolsList), global::BelraTor.Contracts.Admin.V1.HiddenSymbolsList.Parser, new[]{ "Group", "SymbolIds" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.SetHiddenSymbolsRequest), global::BelraTor.Contracts.Admin.V1.SetHiddenSymbolsRequest.Parser, new[]{ "Group", "SymbolIds", "DryRun" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.HiddenSymbolsChange), global::BelraTor.Contracts.Admin.V1.HiddenSymbolsChange.Parser, new[]{ "Before", "After", "Applied", "Notes" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.CloneGroupRequest), global::BelraTor.Contracts.Admin.V1.CloneGroupRequest.Parser, new[]{ "Source", "Name", "DryRun" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.CloneGroupResult), global::BelraTor.Contracts.Admin.V1.CloneGroupResult.Parser, new[]{ "Name", "Applied", "Notes" }, null, null, null, null)
          }));
    }
    #endregion

  }
  #region Messages
  #endregion

}

#endregion Designer generated code
