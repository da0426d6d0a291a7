#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace BelraTor.Contracts.Admin.V1 {

  /// <summary>Holder for reflection information generated from belrator/admin/v1/dealing.proto</summary>
  public static class DealingReflection {

    #region Descriptor
    /// <summary>File descriptor for belrator/admin/v1/dealing.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Reading this property first runs the static constructor, so callers never see the field
      // before it is assigned. The field is private and written only in that constructor, so every
      // read returns the same descriptor instance for the life of the process. No locking or lazy
      // check is needed here, because the CLR finishes type initialization before this getter can
      // run.
      get { return descriptor; }
    }
    /// <summary>
    /// The static constructor assigns this exactly once and nothing else in the class writes it. It
    /// stays null only while that constructor is still running. If the constructor throws, this is
    /// never assigned at all and the class cannot be used.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The CLR runs this once, before the first access to any static member of the class, and makes
    /// concurrent first callers wait until it finishes. If any step throws, for example on
    /// malformed base64 or a dependency descriptor that cannot be built, the CLR wraps the error in
    /// a TypeInitializationException. After that, every later access to the class fails with that
    /// same exception instead of retrying the initialization.
    /// </summary>
    static DealingReflection() {
      // string.Concat joins the pieces into one base64 text, and Convert.FromBase64String then
      // decodes it in one pass into the serialized descriptor bytes. The text ends in padding, so
      // its total length is a multiple of four as the decoder requires. Any character outside the
      // base64 alphabet makes the call throw FormatException inside the static constructor.
      // Editing a piece by hand changes the bytes the runtime parses, so the payload is meant to
      // be replaced only as a whole, together with the type table below.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiBuZXd0cmFkZXIvYWRtaW4vdjEvZGVhbGluZy5wcm90bxISbmV3dHJhZGVy",
            "LmFkbWluLnYxGh5uZXd0cmFkZXIvYWRtaW4vdjEvYWRtaW4ucHJvdG8iJQoS",
            "TGlzdERlYWxpbmdSZXF1ZXN0Eg8KB2hpc3RvcnkYASABKAUi9gYKCkRlYWxp",
            "bmdSb3cSCgoCaWQYASABKAMSDQoFbG9naW4YAiABKAMSFAoMYWNjb3VudF9u",
            "YW1lGAMgASgJEg0KBWdyb3VwGAQgASgJEhcKD2NsaWVudF9vcmRlcl9pZBgF",
            "IAEoCRIMCgRraW5kGAYgASgJEhEKCXN5bWJvbF9pZBgHIAEoBRIOCgZzeW1i",
            "b2wYCCABKAkSDgoGZGlnaXRzGAkgASgFEiYKBHNpZGUYCiABKA4yGC5uZXd0",
            "cmFkZXIuYWRtaW4udjEuU2lkZRIOCgZ2b2x1bWUYCyABKAkSEwoLcG9zaXRp",
            "b25faWQYDCABKAMSFwoPcmVxdWVzdGVkX3ByaWNlGA0gASgJEhQKDG1hcmtl",
            "dF9wcmljZRgOIAEoCRIXCg9kaXN0YW5jZV9wb2ludHMYDyABKAMSHAoUbWF4",
            "X2RldmlhdGlvbl9wb2ludHMYECABKAMSCgoCc2wYESABKAkSCgoCdHAYEiAB",
            "KAkSJgoEYm9vaxgTIAEoDjIYLm5ld3RyYWRlci5hZG1pbi52MS5Cb29rEhIK",
            "CmNyZWF0ZWRfdXMYFCABKAMSEwoLZGVhZGxpbmVfdXMYFSABKAMSOgoOdGlt",
            "ZW91dF9hY3Rpb24YFiABKA4yIi5uZXd0cmFkZXIuYWRtaW4udjEuRGVhbGlu",
            "Z1RpbWVvdXQSEgoKY2xhaW1lZF9ieRgXIAEoAxIXCg9jbGFpbWVkX2J5X25h",
            "bWUYGCABKAkSFgoOY2xhaW1fdW50aWxfdXMYGSABKAMSDQoFc3RhdGUYGiAB",
            "KAkSEwoLZmluaXNoZWRfdXMYGyABKAMSEwoLZmluaXNoZWRfYnkYHCABKAMS",
            "DgoGcmVhc29uGB0gASgJEhMKC3JlamVjdF90ZXh0GB4gASgJEhIKCmZpbGxf",
            "cHJpY2UYHyABKAkSDwoHZGVhbF9pZBggIAEoAxIaChJyZXN1bHRfcG9zaXRp",
            "b25faWQYISABKAMSGAoQcmVxdWVzdGVkX3BvaW50cxgiIAEoAxIVCg1tYXJr",
            "ZXRfcG9pbnRzGCMgASgDEhAKCG9yZGVyX2lkGDwgASgDEhIKCm9yZGVyX3R5",
            "cGUYPSABKAkSEwoLb3JkZXJfcHJpY2UYPiABKAkSDQoFYnJhbmQYPyABKAUS",
            "FwoPdHJhaWxpbmdfcG9pbnRzGEAgASgDIp4BCgtEZWFsaW5nTGlzdBIvCgdw",
            "ZW5kaW5nGAEgAygLMh4ubmV3dHJhZGVyLmFkbWluLnYxLkRlYWxpbmdSb3cS",
            "LwoHaGlzdG9yeRgCIAMoCzIeLm5ld3RyYWRlci5hZG1pbi52MS5EZWFsaW5n",
            "Um93EhUKDXNlcnZlcl9ub3dfdXMYAyABKAMSFgoOY2xhaW1fbGVhc2VfdXMY",
            "BCABKAMiNgoURGVhbGluZ0FjdGlvblJlcXVlc3QSEgoKcmVxdWVzdF9pZBgB",
            "IAEoCRIKCgJpZBgCIAEoAyJ8ChVEZWFsaW5nRXhlY3V0ZVJlcXVlc3QSEgoK",
            "cmVxdWVzdF9pZBgBIAEoCRIKCgJpZBgCIAEoAxI0CgpwcmljZV9tb2RlGAMg",
            "ASgOMiAubmV3dHJhZGVyLmFkbWluLnYxLkRlYWxpbmdQcmljZRINCgVwcmlj",
            "ZRgEIAEoCSJGChREZWFsaW5nUmVqZWN0UmVxdWVzdBISCgpyZXF1ZXN0X2lk",
            "GAEgASgJEgoKAmlkGAIgASgDEg4KBnJlYXNvbhgDIAEoCSJ3ChVEZWFsaW5n",
            "QWN0aW9uUmVzcG9uc2USKwoDcm93GAEgASgLMh4ubmV3dHJhZGVyLmFkbWlu",
            "LnYxLkRlYWxpbmdSb3cSEQoJZHVwbGljYXRlGAIgASgIEg8KB2RlYWxfaWQY",
            "AyABKAMSDQoFcHJpY2UYBCABKAkiswIKFERlYWxpbmdHcm91cFNldHRpbmdz",
            "Eg0KBWdyb3VwGAEgASgJEi0KBG1vZGUYAiABKA4yHy5uZXd0cmFkZXIuYWRt",
            "aW4udjEuRGVhbGluZ01vZGUSFwoPdGltZW91dF9zZWNvbmRzGAMgASgFEjoK",
            "DnRpbWVvdXRfYWN0aW9uGAQgASgOMiIubmV3dHJhZGVyLmFkbWluLnYxLkRl",
            "YWxpbmdUaW1lb3V0EhwKFG1heF9kZXZpYXRpb25fcG9pbnRzGAUgASgDEhAK",
            "CGFjY291bnRzGAYgASgFEhgKEHBlbmRpbmdfcmVxdWVzdHMYByABKAUSJgoE",
            "Ym9vaxgIIAEoDjIYLm5ld3RyYWRlci5hZG1pbi52MS5Cb29rEhYKDm1hbnVh",
            "bF9wZW5kaW5nGDwgASgIIoUBChJEZWFsaW5nQnVsa1JlcXVlc3QSEgoKcmVx",
            "dWVzdF9pZBgBIAEoCRItCgJvcBgCIAEoDjIhLm5ld3RyYWRlci5hZG1pbi52",
            "MS5EZWFsaW5nQnVsa09wEgsKA2lkcxgDIAMoAxIPCgdkcnlfcnVuGAQgASgI",
            "Eg4KBnJlYXNvbhgFIAEoCSKoAQoPRGVhbGluZ0J1bGtJdGVtEgoKAmlkGAEg",
            "ASgDEgoKAm9rGAIgASgIEgwKBGNvZGUYAyABKAkSDwoHbWVzc2FnZRgEIAEo",
            "CRIPCgdkZWFsX2lkGAUgASgDEg0KBXByaWNlGAYgASgJEhEKCWR1cGxpY2F0",
            "ZRgHIAEoCBIrCgNyb3cYCCABKAsyHi5uZXd0cmFkZXIuYWRtaW4udjEuRGVh",
            "bGluZ1JvdyKMAQoTRGVhbGluZ0J1bGtSZXNwb25zZRIyCgVpdGVtcxgBIAMo",
            "CzIjLm5ld3RyYWRlci5hZG1pbi52MS5EZWFsaW5nQnVsa0l0ZW0SEQoJc3Vj",
            "Y2VlZGVkGAIgASgFEg4KBmZhaWxlZBgDIAEoBRIPCgdhcHBsaWVkGAQgASgI",
            "Eg0KBW5vdGVzGAUgAygJIqoBChJEZWFsZXJPcmRlclJlcXVlc3QSEgoKcmVx",
            "dWVzdF9pZBgBIAEoCRINCgVsb2dpbhgCIAEoAxIRCglzeW1ib2xfaWQYAyAB",
            "KAUSJgoEc2lkZRgEIAEoDjIYLm5ld3RyYWRlci5hZG1pbi52MS5TaWRlEg4K",
            "BnZvbHVtZRgFIAEoCRIKCgJzbBgGIAEoCRIKCgJ0cBgHIAEoCRIOCgZyZWFz",
            "b24YCCABKAkidQoTRGVhbGVyTW9kaWZ5UmVxdWVzdBISCgpyZXF1ZXN0X2lk",
            "GAEgASgJEg0KBWxvZ2luGAIgASgDEhMKC3Bvc2l0aW9uX2lkGAMgASgDEgoK",
            "AnNsGAQgASgJEgoKAnRwGAUgASgJEg4KBnJlYXNvbhgGIAEoCSJsChNEZWFs",
            "ZXJPcmRlclJlc3BvbnNlEg0KBWxvZ2luGAEgASgDEhMKC3Bvc2l0aW9uX2lk",
            "GAIgASgDEg8KB2RlYWxfaWQYAyABKAMSDQoFcHJpY2UYBCABKAkSEQoJZHVw",
            "bGljYXRlGAUgASgIIhwKGkxpc3REZWFsaW5nU2V0dGluZ3NSZXF1ZXN0Ik8K",
            "E0RlYWxpbmdTZXR0aW5nc0xpc3QSOAoGZ3JvdXBzGAEgAygLMigubmV3dHJh",
            "ZGVyLmFkbWluLnYxLkRlYWxpbmdHcm91cFNldHRpbmdzImsKHFVwZGF0ZURl",
            "YWxpbmdTZXR0aW5nc1JlcXVlc3QSOgoIc2V0dGluZ3MYASABKAsyKC5uZXd0",
            "cmFkZXIuYWRtaW4udjEuRGVhbGluZ0dyb3VwU2V0dGluZ3MSDwoHZHJ5X3J1",
            "bhgCIAEoCCLvAQoVRGVhbGluZ1NldHRpbmdzQ2hhbmdlEjgKBmJlZm9yZRgB",
            "IAEoCzIoLm5ld3RyYWRlci5hZG1pbi52MS5EZWFsaW5nR3JvdXBTZXR0aW5n",
            "cxI3CgVhZnRlchgCIAEoCzIoLm5ld3RyYWRlci5hZG1pbi52MS5EZWFsaW5n",
            "R3JvdXBTZXR0aW5ncxIPCgdhcHBsaWVkGAMgASgIEhAKCGFjY291bnRzGAQg",
            "ASgFEhcKD29ubGluZV9hY2NvdW50cxgFIAEoBRIYChBwZW5kaW5nX3JlcXVl",
            "c3RzGAYgASgFEg0KBW5vdGVzGAcgAygJKj0KC0RlYWxpbmdNb2RlEhUKEURF",
            "QUxJTkdfTU9ERV9BVVRPEAASFwoTREVBTElOR19NT0RFX01BTlVBTBABKlMK",
            "DkRlYWxpbmdUaW1lb3V0EiUKIURFQUxJTkdfVElNRU9VVF9FWEVDVVRFX0FU",
            "X01BUktFVBAAEhoKFkRFQUxJTkdfVElNRU9VVF9SRUpFQ1QQASpfCgxEZWFs",
            "aW5nUHJpY2USGwoXREVBTElOR19QUklDRV9SRVFVRVNURUQQABIYChRERUFM",
            "SU5HX1BSSUNFX01BUktFVBABEhgKFERFQUxJTkdfUFJJQ0VfQ1VTVE9NEAIq",
            "owEKDURlYWxpbmdCdWxrT3ASHAoYREVBTElOR19CVUxLX1VOU1BFQ0lGSUVE",
            "EAASFgoSREVBTElOR19CVUxLX0NMQUlNEAESHwobREVBTElOR19CVUxLX0VY",
            "RUNVVEVfTUFSS0VUEAISIgoeREVBTElOR19CVUxLX0VYRUNVVEVfUkVRVUVT",
            "VEVEEAMSFwoTREVBTElOR19CVUxLX1JFSkVDVBAEMrEICgxBZG1pbkRlYWxp",
            "bmcSXAoLTGlzdERlYWxpbmcSJi5uZXd0cmFkZXIuYWRtaW4udjEuTGlzdERl",
            "YWxpbmdSZXF1ZXN0Gh8ubmV3dHJhZGVyLmFkbWluLnYxLkRlYWxpbmdMaXN0",
            "IgSItRgCEmIKBUNsYWltEigubmV3dHJhZGVyLmFkbWluLnYxLkRlYWxpbmdB",
            "Y3Rpb25SZXF1ZXN0GikubmV3dHJhZGVyLmFkbWluLnYxLkRlYWxpbmdBY3Rp",
            "b25SZXNwb25zZSIEiLUYAxJkCgdVbmNsYWltEigubmV3dHJhZGVyLmFkbWlu",
            "LnYxLkRlYWxpbmdBY3Rpb25SZXF1ZXN0GikubmV3dHJhZGVyLmFkbWluLnYx",
            "LkRlYWxpbmdBY3Rpb25SZXNwb25zZSIEiLUYAxJlCgdFeGVjdXRlEikubmV3",
            "dHJhZGVyLmFkbWluLnYxLkRlYWxpbmdFeGVjdXRlUmVxdWVzdBopLm5ld3Ry",
            "YWRlci5hZG1pbi52MS5EZWFsaW5nQWN0aW9uUmVzcG9uc2UiBIi1GAMSYwoG",
            "UmVqZWN0EigubmV3dHJhZGVyLmFkbWluLnYxLkRlYWxpbmdSZWplY3RSZXF1",
            "ZXN0GikubmV3dHJhZGVyLmFkbWluLnYxLkRlYWxpbmdBY3Rpb25SZXNwb25z",
            "ZSIEiLUYAxJgCgdCdWxrQWN0EiYubmV3dHJhZGVyLmFkbWluLnYxLkRlYWxp",
            "bmdCdWxrUmVxdWVzdBonLm5ld3RyYWRlci5hZG1pbi52MS5EZWFsaW5nQnVs",
            "a1Jlc3BvbnNlIgSItRgDEmkKEFBsYWNlRGVhbGVyT3JkZXISJi5uZXd0cmFk",
            "ZXIuYWRtaW4udjEuRGVhbGVyT3JkZXJSZXF1ZXN0GicubmV3dHJhZGVyLmFk",
            "bWluLnYxLkRlYWxlck9yZGVyUmVzcG9uc2UiBIi1GAMSbgoUTW9kaWZ5Q2xp",
            "ZW50UG9zaXRpb24SJy5uZXd0cmFkZXIuYWRtaW4udjEuRGVhbGVyTW9kaWZ5",
            "UmVxdWVzdBonLm5ld3RyYWRlci5hZG1pbi52MS5EZWFsZXJPcmRlclJlc3Bv",
            "bnNlIgSItRgDEnQKE0xpc3REZWFsaW5nU2V0dGluZ3MSLi5uZXd0cmFkZXIu",
            "YWRtaW4udjEuTGlzdERlYWxpbmdTZXR0aW5nc1JlcXVlc3QaJy5uZXd0cmFk",
            "ZXIuYWRtaW4udjEuRGVhbGluZ1NldHRpbmdzTGlzdCIEiLUYAhJ6ChVVcGRh",
            "dGVEZWFsaW5nU2V0dGluZ3MSMC5uZXd0cmFkZXIuYWRtaW4udjEuVXBkYXRl",
            "RGVhbGluZ1NldHRpbmdzUmVxdWVzdBopLm5ld3RyYWRlci5hZG1pbi52MS5E",
            "ZWFsaW5nU2V0dGluZ3NDaGFuZ2UiBIi1GARCH6oCHE5ld1RyYWRlci5Db250",
            "cmFjdHMuQWRtaW4uVjFiBnByb3RvMw=="));
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::BelraTor.Contracts.Admin.V1.AdminReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::BelraTor.Contracts.Admin.V1.DealingMode), typeof(global::BelraTor.Contracts.Admin.V1.DealingTimeout), typeof(global::BelraTor.Contracts.Admin.V1.DealingPrice), typeof(global::BelraTor.Contracts.Admin.V1.DealingBulkOp), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.ListDealingRequest), global::BelraTor.Contracts.Admin.V1.ListDealingRequest.Parser, new[]{ "History" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.DealingRow), global::BelraTor.Contracts.Admin.V1.DealingRow.Parser, new[]{ "Id", "Login", "AccountName", "Group", "ClientOrderId", "Kind", "SymbolId", "Symbol", "Digits", "Side", "Volume", "PositionId", "RequestedPrice", "MarketPrice", "DistancePoints", "MaxDeviationPoints", "Sl", "Tp", "Book", "CreatedUs", "DeadlineUs", "TimeoutAction", "ClaimedBy", "ClaimedByName", "ClaimUntilUs", "State", "FinishedUs", "FinishedBy", "Reason", "RejectText", "FillPrice", "DealId", "ResultPositionId", "RequestedPoints", "MarketPoints", "OrderId", "OrderType", "OrderPrice", "Brand", "TrailingPoints" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.DealingList), global::BelraTor.Contracts.Admin.V1.DealingList.Parser, new[]{ "Pending", "History", "ServerNowUs", "ClaimLeaseUs" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.DealingActionRequest), global::BelraTor.Contracts.Admin.V1.DealingActionRequest.Parser, new[]{ "RequestId", "Id" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.DealingExecuteRequest), global::BelraTor.Contracts.Admin.V1.DealingExecuteRequest.Parser, new[]{ "RequestId", "Id", "PriceMode", "Price" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.DealingRejectRequest), global::BelraTor.Contracts.Admin.V1.DealingRejectRequest.Parser, new[]{ "RequestId", "Id", "Reason" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.DealingActionResponse), global::BelraTor.Contracts.Admin.V1.DealingActionResponse.Parser, new[]{ "Row", "Duplicate", "DealId", "Price" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.DealingGroupSettings), global::BelraTor.Contracts.Admin.V1.DealingGroupSettings.Parser, new[]{ "Group", "Mode", "TimeoutSeconds", "TimeoutAction", "MaxDeviationPoints", "Accounts", "PendingRequests", "Book", "ManualPending" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.DealingBulkRequest), global::BelraTor.Contracts.Admin.V1.DealingBulkRequest.Parser, new[]{ "RequestId", "Op", "Ids", "DryRun", "Reason" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.DealingBulkItem), global::BelraTor.Contracts.Admin.V1.DealingBulkItem.Parser, new[]{ "Id", "Ok", "Code", "Message", "DealId", "Price", "Duplicate", "Row" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.DealingBulkResponse), global::BelraTor.Contracts.Admin.V1.DealingBulkResponse.Parser, new[]{ "Items", "Succeeded", "Failed", "Applied", "Notes" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.DealerOrderRequest), global::BelraTor.Contracts.Admin.V1.DealerOrderRequest.Parser, new[]{ "RequestId", "Login", "SymbolId", "Side", "Volume", "Sl", "Tp", "Reason" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.DealerModifyRequest), global::BelraTor.Contracts.Admin.V1.DealerModifyRequest.Parser, new[]{ "RequestId", "Login", "PositionId", "Sl", "Tp", "Reason" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.DealerOrderResponse), global::BelraTor.Contracts.Admin.V1.DealerOrderResponse.Parser, new[]{ "Login", "PositionId", "DealId", "Price", "Duplicate" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.ListDealingSettingsRequest), global::BelraTor.Contracts.Admin.V1.ListDealingSettingsRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.DealingSettingsList), global::BelraTor.Contracts.Admin.V1.DealingSettingsList.Parser, new[]{ "Groups" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.UpdateDealingSettingsRequest), global::BelraTor.Contracts.Admin.V1.UpdateDealingSettingsRequest.Parser, new[]{ "Settings", "DryRun" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::BelraTor.Contracts.Admin.V1.DealingSettingsChange), global::BelraTor.Contracts.Admin.V1.DealingSettingsChange.Parser, new[]{ "Before", "After", "Applied", "Accounts", "OnlineAccounts", "PendingRequests", "Notes" }, null, null, null, null)
          }));
    }
    #endregion

  }
}
#endregion
