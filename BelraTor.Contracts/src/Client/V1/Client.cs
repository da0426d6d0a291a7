/*
 * Declares the protobuf enums for the client contract, covering orders, expiration, push
 * platforms, price alerts, history states, market state, notice actions and history kinds. The
 * numeric values go on the wire, and OriginalName gives the proto name used in JSON.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace BelraTor.Contracts.Client.V1 {

#region Enums
/// <summary>Order type.</summary>
public enum OrderType {
  /// <summary>
  /// Values 0 to 4 match Admin.V1.OrderType number for number, and 5 and 6 have no counterpart
  /// there, so mapping between the two enums by number holds only for 0 to 4.
  /// </summary>
  [pbr::OriginalName("ORDER_TYPE_MARKET")] Market = 0,
  [pbr::OriginalName("ORDER_TYPE_BUY_LIMIT")] BuyLimit = 1,
  [pbr::OriginalName("ORDER_TYPE_SELL_LIMIT")] SellLimit = 2,
  [pbr::OriginalName("ORDER_TYPE_BUY_STOP")] BuyStop = 3,
  [pbr::OriginalName("ORDER_TYPE_SELL_STOP")] SellStop = 4,
  [pbr::OriginalName("ORDER_TYPE_BUY_STOP_LIMIT")] BuyStopLimit = 5,
  [pbr::OriginalName("ORDER_TYPE_SELL_STOP_LIMIT")] SellStopLimit = 6,
}

/// <summary>Trade direction.</summary>
public enum Side {
  /// <summary>
  /// Buy is zero, so an order whose side field is unset decodes as Buy.
  /// </summary>
  [pbr::OriginalName("SIDE_BUY")] Buy = 0,
  [pbr::OriginalName("SIDE_SELL")] Sell = 1,
}

/// <summary>Order lifetime policy.</summary>
public enum OrderExpiration {
  /// <summary>
  /// Gtc is zero and is therefore the policy an unset expiration field yields.
  /// </summary>
  [pbr::OriginalName("ORDER_EXPIRATION_GTC")] Gtc = 0,
  [pbr::OriginalName("ORDER_EXPIRATION_DAY")] Day = 1,
  [pbr::OriginalName("ORDER_EXPIRATION_GTD")] Gtd = 2,
}

/// <summary>Push notification platform.</summary>
public enum PushPlatform {
  /// <summary>
  /// The numbering matches Push.V1.PushService: Unspecified 0, Apns 1, Fcm 2.
  /// </summary>
  [pbr::OriginalName("PUSH_PLATFORM_UNSPECIFIED")] Unspecified = 0,
  [pbr::OriginalName("PUSH_PLATFORM_APNS")] Apns = 1,
  [pbr::OriginalName("PUSH_PLATFORM_FCM")] Fcm = 2,
}

/// <summary>Bid-vs-ask side of a price alert's trigger price.</summary>
public enum AlertPrice {
  /// <summary>
  /// An alert with no price side set compares against Bid, the zero value.
  /// </summary>
  [pbr::OriginalName("ALERT_PRICE_BID")] Bid = 0,
  [pbr::OriginalName("ALERT_PRICE_ASK")] Ask = 1,
}

/// <summary>Above-vs-below crossing direction of a price alert.</summary>
public enum AlertCondition {
  [pbr::OriginalName("ALERT_CONDITION_ABOVE")] Above = 0,
  [pbr::OriginalName("ALERT_CONDITION_BELOW")] Below = 1,
}

/// <summary>Final state of a historical order.</summary>
public enum HistoryOrderState {
  /// <summary>
  /// There is no unspecified member, so an unset state reads as HistoryOrderFilled.
  /// </summary>
  [pbr::OriginalName("HISTORY_ORDER_FILLED")] HistoryOrderFilled = 0,
  [pbr::OriginalName("HISTORY_ORDER_CANCELLED")] HistoryOrderCancelled = 1,
  [pbr::OriginalName("HISTORY_ORDER_EXPIRED")] HistoryOrderExpired = 2,
  [pbr::OriginalName("HISTORY_ORDER_REJECTED")] HistoryOrderRejected = 3,
  [pbr::OriginalName("HISTORY_ORDER_DEALER")] HistoryOrderDealer = 4,
}

/// <summary>Trading state of a symbol's market.</summary>
public enum MarketState {
  /// <summary>
  /// Unknown is zero and is what an unset market state decodes to.
  /// </summary>
  [pbr::OriginalName("MARKET_STATE_UNKNOWN")] Unknown = 0,
  [pbr::OriginalName("MARKET_STATE_OPEN")] Open = 1,
  [pbr::OriginalName("MARKET_STATE_CLOSED")] Closed = 2,
  [pbr::OriginalName("MARKET_STATE_HOLIDAY")] Holiday = 3,
  [pbr::OriginalName("MARKET_STATE_NO_PRICE")] NoPrice = 4,
}

/// <summary>What opening a notice does in the app.</summary>
public enum NoticeAction {
  /// <summary>
  /// OpenApp is the zero value, so a notice with no action set opens the app.
  /// </summary>
  [pbr::OriginalName("NOTICE_ACTION_OPEN_APP")] OpenApp = 0,
  [pbr::OriginalName("NOTICE_ACTION_OPEN_POSITIONS")] OpenPositions = 1,
  [pbr::OriginalName("NOTICE_ACTION_OPEN_ORDERS")] OpenOrders = 2,
  [pbr::OriginalName("NOTICE_ACTION_OPEN_HISTORY")] OpenHistory = 3,
  [pbr::OriginalName("NOTICE_ACTION_OPEN_SYMBOL")] OpenSymbol = 4,
  [pbr::OriginalName("NOTICE_ACTION_OPEN_URL")] OpenUrl = 5,
}

/// <summary>Which trade history is requested.</summary>
public enum TradeHistoryKind {
  /// <summary>
  /// An unset request kind asks for deals, the zero value.
  /// </summary>
  [pbr::OriginalName("TRADE_HISTORY_DEALS")] TradeHistoryDeals = 0,
  [pbr::OriginalName("TRADE_HISTORY_ORDERS")] TradeHistoryOrders = 1,
  [pbr::OriginalName("TRADE_HISTORY_TRANSACTIONS")] TradeHistoryTransactions = 2,
}
#endregion

}

#endregion Designer generated code
