#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace BelraTor.Contracts.Admin.V1 {

#region Enums
/// <summary>Administrator sign-in result.</summary>
public enum SignInResult {
  /// <summary>
  /// Zero is the proto3 default, so a message whose result field is unset reads as All, not as Ok
  /// or Refused.
  /// </summary>
  [pbr::OriginalName("SIGN_IN_RESULT_ALL")] All = 0,
  [pbr::OriginalName("SIGN_IN_RESULT_OK")] Ok = 1,
  [pbr::OriginalName("SIGN_IN_RESULT_REFUSED")] Refused = 2,
}

/// <summary>Order type.</summary>
public enum OrderType {
  /// <summary>
  /// Only values 0 to 4 exist here, while Client.V1.OrderType also has 5 and 6 for stop-limit
  /// orders, so those two numbers have no named member in this enum.
  /// </summary>
  [pbr::OriginalName("ORDER_TYPE_MARKET")] Market = 0,
  [pbr::OriginalName("ORDER_TYPE_BUY_LIMIT")] BuyLimit = 1,
  [pbr::OriginalName("ORDER_TYPE_SELL_LIMIT")] SellLimit = 2,
  [pbr::OriginalName("ORDER_TYPE_BUY_STOP")] BuyStop = 3,
  [pbr::OriginalName("ORDER_TYPE_SELL_STOP")] SellStop = 4,
}

/// <summary>Trade direction.</summary>
public enum Side {
  [pbr::OriginalName("SIDE_BUY")] Buy = 0,
  [pbr::OriginalName("SIDE_SELL")] Sell = 1,
}

/// <summary>Trading account stop-out mode.</summary>
public enum StopOutKind {
  [pbr::OriginalName("STOP_OUT_SMART")] StopOutSmart = 0,
  [pbr::OriginalName("STOP_OUT_FAIR")] StopOutFair = 1,
}

/// <summary>User role.</summary>
public enum Role {
  [pbr::OriginalName("ROLE_UNSPECIFIED")] Unspecified = 0,
  [pbr::OriginalName("ROLE_PUBLIC")] Public = 1,
  [pbr::OriginalName("ROLE_VIEWER")] Viewer = 2,
  [pbr::OriginalName("ROLE_DEALER")] Dealer = 3,
  [pbr::OriginalName("ROLE_ADMIN")] Admin = 4,
}

/// <summary>Notice delivery state.</summary>
public enum NoticeState {
  /// <summary>
  /// An unset state decodes as Unspecified rather than Scheduled.
  /// </summary>
  [pbr::OriginalName("NOTICE_STATE_UNSPECIFIED")] Unspecified = 0,
  [pbr::OriginalName("NOTICE_STATE_SCHEDULED")] Scheduled = 1,
  [pbr::OriginalName("NOTICE_STATE_SENDING")] Sending = 2,
  [pbr::OriginalName("NOTICE_STATE_SENT")] Sent = 3,
  [pbr::OriginalName("NOTICE_STATE_CANCELLED")] Cancelled = 4,
  [pbr::OriginalName("NOTICE_STATE_FAILED")] Failed = 5,
}
#endregion

}

#endregion Designer generated code
