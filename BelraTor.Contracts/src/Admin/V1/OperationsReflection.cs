#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace BelraTor.Contracts.Admin.V1 {

  public static partial class OperationsReflection {
    #region Descriptor
    /// <summary>
    /// Assigned only inside the static constructor. The runtime finishes that constructor before
    /// any static member is reached, so readers of Descriptor never see the unassigned value. If
    /// the constructor throws, every later access fails with TypeInitializationException instead of
    /// returning null.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Reading this property is what triggers the static constructor. The first caller pays the
    /// full decode-and-build cost, and later reads return the same cached instance.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// The runtime runs this once per type, under its own type-initialization lock, so concurrent
    /// first readers do not build two descriptors. The order is fixed: decode the bytes, then build
    /// the descriptor. Building reads AdminReflection.Descriptor, so that class is initialized
    /// first. Any exception here leaves the type unusable for the rest of the process. A malformed
    /// string, for example, raises FormatException from Convert.FromBase64String.
    /// </summary>
    static OperationsReflection() {
      // string.Concat joins the chunks in the order written, and only the joined text is decoded,
      // so the split points carry no meaning. Editing, reordering or dropping any chunk changes
      // the decoded bytes and breaks the descriptor that FromGeneratedCode builds from them. Each
      // chunk here is sixty characters.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiNuZXd0cmFkZXIvYWRtaW4vdjEvb3BlcmF0aW9ucy5wcm90bxISbmV3dHJh",
            "ZGVyLmFkbWluLnYxGh5uZXd0cmFkZXIvYWRtaW4vdjEvYWRtaW4ucHJvdG8i",
            "FQoTR2V0TGlxdWlkaXR5UmVxdWVzdCL9AQoOTHBQcm92aWRlckluZm8SCgoC",
            "aWQYASABKAUSDAoEbmFtZRgCIAEoCRIPCgdlbmFibGVkGAMgASgIEhQKDGNh",
            "cGFiaWxpdGllcxgEIAEoDRIVCg1jbF9vcmRfcHJlZml4GAcgASgJEhUKDW1h",
            "eF90b3RhbF9ub3AYCCABKAkSDgoGaGFsdGVkGAkgASgIEhIKCnNlc3Npb25f",
            "dXAYCiABKAgSEwoLb3Blbl9vcmRlcnMYCyABKAUSFQoNc2V0dGluZ3NfZmls",
            "ZRgMIAEoCUoECAUQBkoECAYQB1ITZGVmYXVsdF9wZXJfbWlsbGlvblILY29t",
            "bWlzc2lvbnMiugIKDExwU3ltYm9sSW5mbxITCgtwcm92aWRlcl9pZBgBIAEo",
            "BRIRCglzeW1ib2xfaWQYAiABKAUSDgoGc3ltYm9sGAMgASgJEhcKD3Byb3Zp",
            "ZGVyX3N5bWJvbBgEIAEoCRIQCghxdHlfbW9kZRgFIAEoCRIPCgdxdHlfbnVt",
            "GAYgASgDEg8KB3F0eV9kZW4YByABKAMSFAoMcXR5X2RlY2ltYWxzGAggASgF",
            "Eg8KB21pbl9xdHkYCSABKAMSEAoIcXR5X3N0ZXAYCiABKAMSDwoHbWF4X3F0",
            "eRgLIAEoAxIUCgxwcmljZV9kaWdpdHMYDCABKAUSFwoPc2xpcHBhZ2VfcG9p",
            "bnRzGA0gASgDEhsKE3Jlc3BvbnNlX3RpbWVvdXRfbXMYDiABKAUSDwoHZW5h",
            "YmxlZBgPIAEoCCJTCg1McFNlc3Npb25JbmZvEhMKC3Byb3ZpZGVyX2lkGAEg",
            "ASgFEhIKCnNlc3Npb25faWQYAiABKAkSDQoFZXBvY2gYAyABKAMSCgoCdXAY",
            "BCABKAgiTwoJTHBOb3BJbmZvEhMKC2Fzc2V0X2NsYXNzGAEgASgJEhAKCG11",
            "bHRpcGxlGAIgASgFEg0KBWxpbWl0GAMgASgJEgwKBHVzZWQYBCABKAkiswIK",
            "EExwQ29sbGF0ZXJhbEluZm8SEQoJYnJva2VyX2lkGAEgASgFEhMKC3Byb3Zp",
            "ZGVyX2lkGAIgASgFEhIKCmNvbGxhdGVyYWwYAyABKAkSEAoIbGV2ZXJhZ2UY",
            "BCABKAUSGAoQb3ZlcmZsb3dfcmVqZWN0cxgFIAEoCBITCgttYXJnaW5fdXNl",
            "ZBgGIAEoCRIQCghmbG9hdGluZxgHIAEoCRIMCgRmcmVlGAggASgJEioKA25v",
            "cBgJIAMoCzIdLm5ld3RyYWRlci5hZG1pbi52MS5McE5vcEluZm8SDgoGc291",
            "cmNlGAogASgJEhAKCGVkaXRhYmxlGAsgASgIEh4KEXZhbHVhdGlvbl9wcm9i",
            "bGVtGAwgASgJSACIAQFCFAoSX3ZhbHVhdGlvbl9wcm9ibGVtIrwBCgtMcENv",
            "dmVySW5mbxITCgtwcm92aWRlcl9pZBgBIAEoBRIRCglicm9rZXJfaWQYAiAB",
            "KAUSEQoJc3ltYm9sX2lkGAMgASgFEg4KBnN5bWJvbBgEIAEoCRISCgpidXlf",
            "dm9sdW1lGAUgASgJEhMKC3NlbGxfdm9sdW1lGAYgASgJEhIKCm5ldF92b2x1",
            "bWUYByABKAkSFQoNb3JkZXJzX29uX3dheRgIIAEoBRIOCgZjb3ZlcnMYCSAB",
            "KAUi8AIKDkxpcXVpZGl0eVN0YXRlEjUKCXByb3ZpZGVycxgBIAMoCzIiLm5l",
            "d3RyYWRlci5hZG1pbi52MS5McFByb3ZpZGVySW5mbxIxCgdzeW1ib2xzGAIg",
            "AygLMiAubmV3dHJhZGVyLmFkbWluLnYxLkxwU3ltYm9sSW5mbxIzCghzZXNz",
            "aW9ucxgDIAMoCzIhLm5ld3RyYWRlci5hZG1pbi52MS5McFNlc3Npb25JbmZv",
            "EjgKCmNvbGxhdGVyYWwYBCADKAsyJC5uZXd0cmFkZXIuYWRtaW4udjEuTHBD",
            "b2xsYXRlcmFsSW5mbxIuCgVjb3ZlchgFIAMoCzIfLm5ld3RyYWRlci5hZG1p",
            "bi52MS5McENvdmVySW5mbxISCgpoYWx0ZWRfYWxsGAYgASgIEg4KBmhhbHRl",
            "ZBgHIAMoBRIxCgVwcmljZRgIIAEoCzIiLm5ld3RyYWRlci5hZG1pbi52MS5M",
            "aXF1aWRpdHlQcmljZSIYChZHZXRMcFByaWNlRmVlZHNSZXF1ZXN0IokDCgxM",
            "cFByaWNlRmVlZHMSFAoMY29udHJvbGxhYmxlGAEgASgIEg8KB3JlZnVzYWwY",
            "AiABKAkSOgoJcHJvdmlkZXJzGAMgAygLMicubmV3dHJhZGVyLmFkbWluLnYx",
            "LkxwUHJpY2VGZWVkUHJvdmlkZXISMQoHY2xhc3NlcxgEIAMoCzIgLm5ld3Ry",
            "YWRlci5hZG1pbi52MS5McFByaWNlT3JkZXISMQoHc3ltYm9scxgFIAMoCzIg",
            "Lm5ld3RyYWRlci5hZG1pbi52MS5McFByaWNlT3JkZXISMgoHc291cmNlcxgG",
            "IAMoCzIhLm5ld3RyYWRlci5hZG1pbi52MS5McFByaWNlU291cmNlEjMKCHN3",
            "aXRjaGVzGAcgAygLMiEubmV3dHJhZGVyLmFkbWluLnYxLkxwUHJpY2VTd2l0",
            "Y2gSNgoHY2hhbmdlcxgIIAMoCzIlLm5ld3RyYWRlci5hZG1pbi52MS5McFBy",
            "aWNlRmVlZENoYW5nZRIPCgdyZWFkX3VzGAkgASgDIpECChNMcFByaWNlRmVl",
            "ZFByb3ZpZGVyEgoKAmlkGAEgASgFEgwKBG5hbWUYAiABKAkSDAoEa2luZBgD",
            "IAEoCRIPCgdlbmFibGVkGAQgASgIEhEKCXByaWNlc191cBgFIAEoCBIXCg9w",
            "cmljZXNfc2luY2VfdXMYBiABKAMSFAoMc3dpdGNoZWRfb2ZmGAcgASgIEhIK",
            "Cm9mZl9yZWFzb24YCCABKAkSDgoGb2ZmX2J5GAkgASgDEhEKCW9mZl9hY3Rv",
            "chgKIAEoCRIUCgxvZmZfc2luY2VfdXMYCyABKAMSEAoIcHJpb3JpdHkYDCAB",
            "KAUSDwoHc3ltYm9scxgNIAEoBRIPCgdmZWRfbm93GA4gASgFIi4KDExwUHJp",
            "Y2VPcmRlchILCgNrZXkYASABKAkSEQoJcHJvdmlkZXJzGAIgAygFIrkBCg1M",
            "cFByaWNlU291cmNlEhEKCXN5bWJvbF9pZBgBIAEoBRIOCgZzeW1ib2wYAiAB",
            "KAkSEwoLYXNzZXRfY2xhc3MYAyABKAkSEwoLcHJvdmlkZXJfaWQYBCABKAUS",
            "DQoFb3JkZXIYBSADKAUSEgoKb3JkZXJfZnJvbRgGIAEoCRI4CgZyZWNlbnQY",
            "ByABKAsyKC5uZXd0cmFkZXIuYWRtaW4udjEuTHBSZWNlbnRQcmljZVNvdXJj",
            "ZXMiKQoUTHBSZWNlbnRQcmljZVNvdXJjZXMSEQoJcHJvdmlkZXJzGAEgAygF",
            "IikKDUxwUHJpY2VTd2l0Y2gSCgoCdXMYASABKAMSDAoEdGV4dBgCIAEoCSJn",
            "ChFMcFByaWNlRmVlZENoYW5nZRIKCgJ1cxgBIAEoAxIKCgJieRgCIAEoAxIN",
            "CgVhY3RvchgDIAEoCRIMCgR3aGF0GAQgASgJEg4KBmJlZm9yZRgFIAEoCRIN",
            "CgVhZnRlchgGIAEoCSKEAQoNTHBIYWx0UmVxdWVzdBITCgtwcm92aWRlcl9p",
            "ZBgBIAEoBRIOCgZoYWx0ZWQYAiABKAgSDgoGcmVhc29uGAMgASgJEhEKCWNv",
            "X3NpZ25lchgEIAEoAxIaChJjb19zaWduZXJfcGFzc3dvcmQYBSABKAkSDwoH",
            "ZHJ5X3J1bhgGIAEoCCKRAQoOTHBIYWx0UmVzcG9uc2USDwoHYXBwbGllZBgB",
            "IAEoCBITCgthcHByb3ZlZF9ieRgCIAEoCRIOCgZoYWx0ZWQYAyADKAUSEgoK",
            "aGFsdGVkX2FsbBgEIAEoCBIWCg53YWl0aW5nX29yZGVycxgFIAEoBRIOCgZj",
            "b3ZlcnMYBiABKAUSDQoFbm90ZXMYByADKAkingEKEExwRmxhdHRlblJlcXVl",
            "c3QSEwoLcHJvdmlkZXJfaWQYASABKAUSEQoJYnJva2VyX2lkGAIgASgFEhIK",
            "CnJlcXVlc3RfaWQYAyABKAkSDgoGcmVhc29uGAQgASgJEhEKCWNvX3NpZ25l",
            "chgFIAEoAxIaChJjb19zaWduZXJfcGFzc3dvcmQYBiABKAkSDwoHZHJ5X3J1",
            "bhgHIAEoCCJ8Cg5McEZsYXR0ZW5PcmRlchIRCglzeW1ib2xfaWQYASABKAUS",
            "DgoGc3ltYm9sGAIgASgJEiYKBHNpZGUYAyABKA4yGC5uZXd0cmFkZXIuYWRt",
            "aW4udjEuU2lkZRIOCgZ2b2x1bWUYBCABKAkSDwoHY3Jvc3NlZBgFIAEoCCKP",
            "AQoUTHBPcnBoYW5DbG9zZVJlcXVlc3QSEwoLcG9zaXRpb25faWQYASABKAMS",
            "EgoKcmVxdWVzdF9pZBgCIAEoCRIOCgZyZWFzb24YAyABKAkSEQoJY29fc2ln",
            "bmVyGAQgASgDEhoKEmNvX3NpZ25lcl9wYXNzd29yZBgFIAEoCRIPCgdkcnlf",
            "cnVuGAYgASgIIq4CChVMcE9ycGhhbkNsb3NlUmVzcG9uc2USDwoHYXBwbGll",
            "ZBgBIAEoCBIRCglkdXBsaWNhdGUYAiABKAgSEwoLcG9zaXRpb25faWQYAyAB",
            "KAMSDQoFbG9naW4YBCABKAMSEwoLcHJvdmlkZXJfaWQYBSABKAUSDgoGc3lt",
            "Ym9sGAYgASgJEiYKBHNpZGUYByABKA4yGC5uZXd0cmFkZXIuYWRtaW4udjEu",
            "U2lkZRIOCgZ2b2x1bWUYCCABKAkSDwoHY292ZXJlZBgJIAEoCRIVCg1wb3Np",
            "dGlvbl9vcGVuGAogASgIEg8KB2Jsb2NrZWQYCyABKAkSEwoLYXBwcm92ZWRf",
            "YnkYDCABKAkSEwoLbHBfb3JkZXJfaWQYDSABKAMSDQoFbm90ZXMYDiADKAki",
            "oAEKEUxwRmxhdHRlblJlc3BvbnNlEg8KB2FwcGxpZWQYASABKAgSEQoJZHVw",
            "bGljYXRlGAIgASgIEjIKBm9yZGVycxgDIAMoCzIiLm5ld3RyYWRlci5hZG1p",
            "bi52MS5McEZsYXR0ZW5PcmRlchIPCgdibG9ja2VkGAQgASgJEhMKC2FwcHJv",
            "dmVkX2J5GAUgASgJEg0KBW5vdGVzGAYgAygJIsABChlVcGRhdGVMcENvbGxh",
            "dGVyYWxSZXF1ZXN0EhEKCWJyb2tlcl9pZBgBIAEoBRITCgtwcm92aWRlcl9p",
            "ZBgCIAEoBRISCgpjb2xsYXRlcmFsGAMgASgJEhAKCGxldmVyYWdlGAQgASgF",
            "EhgKEG92ZXJmbG93X3JlamVjdHMYBSABKAgSKgoDbm9wGAYgAygLMh0ubmV3",
            "dHJhZGVyLmFkbWluLnYxLkxwTm9wSW5mbxIPCgdkcnlfcnVuGAcgASgIIp8B",
            "ChJMcENvbGxhdGVyYWxDaGFuZ2USNAoGYmVmb3JlGAEgASgLMiQubmV3dHJh",
            "ZGVyLmFkbWluLnYxLkxwQ29sbGF0ZXJhbEluZm8SMwoFYWZ0ZXIYAiABKAsy",
            "JC5uZXd0cmFkZXIuYWRtaW4udjEuTHBDb2xsYXRlcmFsSW5mbxIPCgdhcHBs",
            "aWVkGAMgASgIEg0KBW5vdGVzGAQgAygJIikKGEdldExpcXVpZGl0eVByaWNl",
            "UmVxdWVzdBINCgVtb250aBgBIAEoBSJpChJMaXF1aWRpdHlQcmljZVJ1bGUS",
            "EwoLYXNzZXRfY2xhc3MYASABKAUSDgoGYV9raW5kGAIgASgJEg4KBmFfcmF0",
            "ZRgDIAEoCRIOCgZiX2tpbmQYBCABKAkSDgoGYl9yYXRlGAUgASgJIn8KEUxp",
            "cXVpZGl0eUJpbGxMaW5lEhMKC2Fzc2V0X2NsYXNzGAEgASgFEhQKDGFfdm9s",
            "dW1lX3VzZBgCIAEoCRIUCgxiX3ZvbHVtZV91c2QYAyABKAkSDQoFYV9mZWUY",
            "BCABKAkSDQoFYl9mZWUYBSABKAkSCwoDZmVlGAYgASgJIusBCg5MaXF1aWRp",
            "dHlQcmljZRI1CgVydWxlcxgBIAMoCzImLm5ld3RyYWRlci5hZG1pbi52MS5M",
            "aXF1aWRpdHlQcmljZVJ1bGUSDQoFbW9udGgYAiABKAUSFAoMbW9udGhfY2xv",
            "c2VkGAMgASgIEjMKBGJpbGwYBCADKAsyJS5uZXd0cmFkZXIuYWRtaW4udjEu",
            "TGlxdWlkaXR5QmlsbExpbmUSEgoKYmlsbF90b3RhbBgFIAEoCRIZChFsYXN0",
            "X2Nsb3NlZF9tb250aBgGIAEoBRIZChFpbl9jb21wYW55X2xlZGdlchgHIAEo",
            "CCIaChhHZXRTZXJ2ZXJTZXR0aW5nc1JlcXVlc3QiTAoNU2VydmVyU2V0dGlu",
            "ZxIPCgdzZWN0aW9uGAEgASgJEgwKBG5hbWUYAiABKAkSDQoFdmFsdWUYAyAB",
            "KAkSDQoFd2hlcmUYBCABKAkiRQoOU2VydmVyU2V0dGluZ3MSMwoIc2V0dGlu",
            "Z3MYASADKAsyIS5uZXd0cmFkZXIuYWRtaW4udjEuU2VydmVyU2V0dGluZyIY",
            "ChZHZXRKdXJpc2RpY3Rpb25SZXF1ZXN0Ir8DCgxKdXJpc2RpY3Rpb24SFAoM",
            "bGVnYWxfZW50aXR5GAEgASgJEhsKE3JlZ2lzdHJhdGlvbl9udW1iZXIYAiAB",
            "KAkSGgoScmVnaXN0ZXJlZF9hZGRyZXNzGAMgASgJEhUKDWNvbnRhY3RfZW1h",
            "aWwYBCABKAkSGQoRYWxsb3dlZF9jb3VudHJpZXMYBSADKAkSGQoRYmxvY2tl",
            "ZF9jb3VudHJpZXMYBiADKAkSDQoFbm90ZXMYByABKAkSEgoKdXBkYXRlZF91",
            "cxgIIAEoAxISCgp1cGRhdGVkX2J5GAkgASgDEhcKD2dlb19yZXN0cmljdGlv",
            "bhgKIAEoCRIcChRyZWd1bGF0b3J5X2F1dGhvcml0eRgLIAEoCRIWCg5saWNl",
            "bnNlX251bWJlchgMIAEoCRIWCg5saWNlbnNlX3N0YXR1cxgNIAEoCRIeChZh",
            "dXRob3JpemVkX3RlcnJpdG9yaWVzGA4gAygJEh0KFWxpY2Vuc2VfdmFsaWRf",
            "ZnJvbV9tcxgPIAEoAxIeChZsaWNlbnNlX3ZhbGlkX3VudGlsX21zGBAgASgD",
            "EhYKDnBvbGljeV92ZXJzaW9uGBEgASgDImQKGVVwZGF0ZUp1cmlzZGljdGlv",
            "blJlcXVlc3QSNgoManVyaXNkaWN0aW9uGAEgASgLMiAubmV3dHJhZGVyLmFk",
            "bWluLnYxLkp1cmlzZGljdGlvbhIPCgdkcnlfcnVuGAIgASgIIqgBChJKdXJp",
            "c2RpY3Rpb25DaGFuZ2USMAoGYmVmb3JlGAEgASgLMiAubmV3dHJhZGVyLmFk",
            "bWluLnYxLkp1cmlzZGljdGlvbhIvCgVhZnRlchgCIAEoCzIgLm5ld3RyYWRl",
            "ci5hZG1pbi52MS5KdXJpc2RpY3Rpb24SDwoHY2hhbmdlZBgDIAMoCRINCgVu",
            "b3RlcxgEIAMoCRIPCgdhcHBsaWVkGAUgASgIMuAFCg5BZG1pbkxpcXVpZGl0",
            "eRJhCgxHZXRMaXF1aWRpdHkSJy5uZXd0cmFkZXIuYWRtaW4udjEuR2V0TGlx",
            "dWlkaXR5UmVxdWVzdBoiLm5ld3RyYWRlci5hZG1pbi52MS5MaXF1aWRpdHlT",
            "dGF0ZSIEiLUYAhJYCglTZXRMcEhhbHQSIS5uZXd0cmFkZXIuYWRtaW4udjEu",
            "THBIYWx0UmVxdWVzdBoiLm5ld3RyYWRlci5hZG1pbi52MS5McEhhbHRSZXNw",
            "b25zZSIEiLUYAxJlCg9HZXRMcFByaWNlRmVlZHMSKi5uZXd0cmFkZXIuYWRt",
            "aW4udjEuR2V0THBQcmljZUZlZWRzUmVxdWVzdBogLm5ld3RyYWRlci5hZG1p",
            "bi52MS5McFByaWNlRmVlZHMiBIi1GAISXgoJRmxhdHRlbkxwEiQubmV3dHJh",
            "ZGVyLmFkbWluLnYxLkxwRmxhdHRlblJlcXVlc3QaJS5uZXd0cmFkZXIuYWRt",
            "aW4udjEuTHBGbGF0dGVuUmVzcG9uc2UiBIi1GAQSagoNQ2xvc2VMcE9ycGhh",
            "bhIoLm5ld3RyYWRlci5hZG1pbi52MS5McE9ycGhhbkNsb3NlUmVxdWVzdBop",
            "Lm5ld3RyYWRlci5hZG1pbi52MS5McE9ycGhhbkNsb3NlUmVzcG9uc2UiBIi1",
            "GAMScQoSVXBkYXRlTHBDb2xsYXRlcmFsEi0ubmV3dHJhZGVyLmFkbWluLnYx",
            "LlVwZGF0ZUxwQ29sbGF0ZXJhbFJlcXVlc3QaJi5uZXd0cmFkZXIuYWRtaW4u",
            "djEuTHBDb2xsYXRlcmFsQ2hhbmdlIgSItRgEEmsKEUdldExpcXVpZGl0eVBy",
            "aWNlEiwubmV3dHJhZGVyLmFkbWluLnYxLkdldExpcXVpZGl0eVByaWNlUmVx",
            "dWVzdBoiLm5ld3RyYWRlci5hZG1pbi52MS5MaXF1aWRpdHlQcmljZSIEiLUY",
            "AjLWAgoNQWRtaW5TZXR0aW5ncxJrChFHZXRTZXJ2ZXJTZXR0aW5ncxIsLm5l",
            "d3RyYWRlci5hZG1pbi52MS5HZXRTZXJ2ZXJTZXR0aW5nc1JlcXVlc3QaIi5u",
            "ZXd0cmFkZXIuYWRtaW4udjEuU2VydmVyU2V0dGluZ3MiBIi1GAISZQoPR2V0",
            "SnVyaXNkaWN0aW9uEioubmV3dHJhZGVyLmFkbWluLnYxLkdldEp1cmlzZGlj",
            "dGlvblJlcXVlc3QaIC5uZXd0cmFkZXIuYWRtaW4udjEuSnVyaXNkaWN0aW9u",
            "IgSItRgCEnEKElVwZGF0ZUp1cmlzZGljdGlvbhItLm5ld3RyYWRlci5hZG1p",
            "bi52MS5VcGRhdGVKdXJpc2RpY3Rpb25SZXF1ZXN0GiYubmV3dHJhZGVyLmFk",
            "bWluLnYxLkp1cmlzZGljdGlvbkNoYW5nZSIEiLUYBEIfqgIcTmV3VHJhZGVy",
            "LkNvbnRyYWN0cy5BZG1pbi5WMWIGcHJvdG8z"));
      // The dependency array holds one entry, AdminReflection.Descriptor; types defined there can
      // be resolved only if it is listed. The two leading nulls in the outer GeneratedClrTypeInfo
      // mean this file registers no enums or extensions of its own. The 36 inner entries are
      // matched to the descriptor's messages by position, not by name. That is why
      // LpOrphanCloseResponse sits before LpFlattenResponse, and moving an entry would bind the
      // wrong parser. A null property list marks a message with no fields, as in the four
      // Get…Request types. LpCollateralInfo lists ValuationProblem both as a property and as its
      // only oneof name.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::BelraTor.Contracts.Admin.V1.AdminReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.GetLiquidityRequest), global::BelraTor.Contracts.Admin.V1.GetLiquidityRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LpProviderInfo), global::BelraTor.Contracts.Admin.V1.LpProviderInfo.Parser, new[]{ "Id", "Name", "Enabled", "Capabilities", "ClOrdPrefix", "MaxTotalNop", "Halted", "SessionUp", "OpenOrders", "SettingsFile" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LpSymbolInfo), global::BelraTor.Contracts.Admin.V1.LpSymbolInfo.Parser, new[]{ "ProviderId", "SymbolId", "Symbol", "ProviderSymbol", "QtyMode", "QtyNum", "QtyDen", "QtyDecimals", "MinQty", "QtyStep", "MaxQty", "PriceDigits", "SlippagePoints", "ResponseTimeoutMs", "Enabled" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LpSessionInfo), global::BelraTor.Contracts.Admin.V1.LpSessionInfo.Parser, new[]{ "ProviderId", "SessionId", "Epoch", "Up" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LpNopInfo), global::BelraTor.Contracts.Admin.V1.LpNopInfo.Parser, new[]{ "AssetClass", "Multiple", "Limit", "Used" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LpCollateralInfo), global::BelraTor.Contracts.Admin.V1.LpCollateralInfo.Parser, new[]{ "BrokerId", "ProviderId", "Collateral", "Leverage", "OverflowRejects", "MarginUsed", "Floating", "Free", "Nop", "Source", "Editable", "ValuationProblem" }, new[]{ "ValuationProblem" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LpCoverInfo), global::BelraTor.Contracts.Admin.V1.LpCoverInfo.Parser, new[]{ "ProviderId", "BrokerId", "SymbolId", "Symbol", "BuyVolume", "SellVolume", "NetVolume", "OrdersOnWay", "Covers" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LiquidityState), global::BelraTor.Contracts.Admin.V1.LiquidityState.Parser, new[]{ "Providers", "Symbols", "Sessions", "Collateral", "Cover", "HaltedAll", "Halted", "Price" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.GetLpPriceFeedsRequest), global::BelraTor.Contracts.Admin.V1.GetLpPriceFeedsRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LpPriceFeeds), global::BelraTor.Contracts.Admin.V1.LpPriceFeeds.Parser, new[]{ "Controllable", "Refusal", "Providers", "Classes", "Symbols", "Sources", "Switches", "Changes", "ReadUs" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LpPriceFeedProvider), global::BelraTor.Contracts.Admin.V1.LpPriceFeedProvider.Parser, new[]{ "Id", "Name", "Kind", "Enabled", "PricesUp", "PricesSinceUs", "SwitchedOff", "OffReason", "OffBy", "OffActor", "OffSinceUs", "Priority", "Symbols", "FedNow" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LpPriceOrder), global::BelraTor.Contracts.Admin.V1.LpPriceOrder.Parser, new[]{ "Key", "Providers" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LpPriceSource), global::BelraTor.Contracts.Admin.V1.LpPriceSource.Parser, new[]{ "SymbolId", "Symbol", "AssetClass", "ProviderId", "Order", "OrderFrom", "Recent" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LpRecentPriceSources), global::BelraTor.Contracts.Admin.V1.LpRecentPriceSources.Parser, new[]{ "Providers" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LpPriceSwitch), global::BelraTor.Contracts.Admin.V1.LpPriceSwitch.Parser, new[]{ "Us", "Text" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LpPriceFeedChange), global::BelraTor.Contracts.Admin.V1.LpPriceFeedChange.Parser, new[]{ "Us", "By", "Actor", "What", "Before", "After" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LpHaltRequest), global::BelraTor.Contracts.Admin.V1.LpHaltRequest.Parser, new[]{ "ProviderId", "Halted", "Reason", "CoSigner", "CoSignerPassword", "DryRun" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LpHaltResponse), global::BelraTor.Contracts.Admin.V1.LpHaltResponse.Parser, new[]{ "Applied", "ApprovedBy", "Halted", "HaltedAll", "WaitingOrders", "Covers", "Notes" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LpFlattenRequest), global::BelraTor.Contracts.Admin.V1.LpFlattenRequest.Parser, new[]{ "ProviderId", "BrokerId", "RequestId", "Reason", "CoSigner", "CoSignerPassword", "DryRun" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LpFlattenOrder), global::BelraTor.Contracts.Admin.V1.LpFlattenOrder.Parser, new[]{ "SymbolId", "Symbol", "Side", "Volume", "Crossed" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LpOrphanCloseRequest), global::BelraTor.Contracts.Admin.V1.LpOrphanCloseRequest.Parser, new[]{ "PositionId", "RequestId", "Reason", "CoSigner", "CoSignerPassword", "DryRun" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LpOrphanCloseResponse), global::BelraTor.Contracts.Admin.V1.LpOrphanCloseResponse.Parser, new[]{ "Applied", "Duplicate", "PositionId", "Login", "ProviderId", "Symbol", "Side", "Volume", "Covered", "PositionOpen", "Blocked", "ApprovedBy", "LpOrderId", "Notes" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LpFlattenResponse), global::BelraTor.Contracts.Admin.V1.LpFlattenResponse.Parser, new[]{ "Applied", "Duplicate", "Orders", "Blocked", "ApprovedBy", "Notes" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.UpdateLpCollateralRequest), global::BelraTor.Contracts.Admin.V1.UpdateLpCollateralRequest.Parser, new[]{ "BrokerId", "ProviderId", "Collateral", "Leverage", "OverflowRejects", "Nop", "DryRun" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LpCollateralChange), global::BelraTor.Contracts.Admin.V1.LpCollateralChange.Parser, new[]{ "Before", "After", "Applied", "Notes" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.GetLiquidityPriceRequest), global::BelraTor.Contracts.Admin.V1.GetLiquidityPriceRequest.Parser, new[]{ "Month" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LiquidityPriceRule), global::BelraTor.Contracts.Admin.V1.LiquidityPriceRule.Parser, new[]{ "AssetClass", "AKind", "ARate", "BKind", "BRate" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LiquidityBillLine), global::BelraTor.Contracts.Admin.V1.LiquidityBillLine.Parser, new[]{ "AssetClass", "AVolumeUsd", "BVolumeUsd", "AFee", "BFee", "Fee" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.LiquidityPrice), global::BelraTor.Contracts.Admin.V1.LiquidityPrice.Parser, new[]{ "Rules", "Month", "MonthClosed", "Bill", "BillTotal", "LastClosedMonth", "InCompanyLedger" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.GetServerSettingsRequest), global::BelraTor.Contracts.Admin.V1.GetServerSettingsRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.ServerSetting), global::BelraTor.Contracts.Admin.V1.ServerSetting.Parser, new[]{ "Section", "Name", "Value", "Where" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.ServerSettings), global::BelraTor.Contracts.Admin.V1.ServerSettings.Parser, new[]{ "Settings" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.GetJurisdictionRequest), global::BelraTor.Contracts.Admin.V1.GetJurisdictionRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.Jurisdiction), global::BelraTor.Contracts.Admin.V1.Jurisdiction.Parser, new[]{ "LegalEntity", "RegistrationNumber", "RegisteredAddress", "ContactEmail", "AllowedCountries", "BlockedCountries", "Notes", "UpdatedUs", "UpdatedBy", "GeoRestriction", "RegulatoryAuthority", "LicenseNumber", "LicenseStatus", "AuthorizedTerritories", "LicenseValidFromMs", "LicenseValidUntilMs", "PolicyVersion" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.UpdateJurisdictionRequest), global::BelraTor.Contracts.Admin.V1.UpdateJurisdictionRequest.Parser, new[]{ "Jurisdiction", "DryRun" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.JurisdictionChange), global::BelraTor.Contracts.Admin.V1.JurisdictionChange.Parser, new[]{ "Before", "After", "Changed", "Notes", "Applied" }, null, null, null, null)
          }));
    }
    #endregion
  }
}

#endregion Designer generated code
