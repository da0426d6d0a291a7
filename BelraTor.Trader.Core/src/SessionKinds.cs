namespace BelraTor.Trader.Core;

/// <summary>
/// Runs work on the thread that owns the session's state. <see cref="TradingSession"/> posts its
/// socket callbacks and timer ticks through it and relies on them running one at a time, in order.
/// </summary>
public interface IUiDispatcher
{
    void Post(Action action);
}

/// <summary>Where the session's link to the server stands.</summary>
public enum LinkState
{
    Offline,
    Connecting,
    Reconnecting,
    Online,
    Rejected,

    // Older names of the same states.
    Idle = Offline,
    Disconnected = Offline,
    Connected = Online,
    LoggedIn = Online,
    Ready = Online,
    SignedIn = Online,
    SessionEnded = Rejected,
}

/// <summary>What a <see cref="TradingSession.Changed"/> notice says changed; several may be combined.</summary>
[Flags]
public enum SessionChange
{
    None = 0,
    Link = 1 << 0,
    Symbols = 1 << 1,
    Quotes = 1 << 2,
    Market = 1 << 3,
    Account = 1 << 4,
    Positions = 1 << 5,
    Orders = 1 << 6,
    Deals = 1 << 7,
    Metrics = 1 << 8,
    Alerts = 1 << 9,
    Requests = 1 << 10,
    Latency = 1 << 11,
    Journal = 1 << 12,

    // Older names of the same changes.
    State = Link,
    Ping = Latency,
    History = Deals,
    HistoryChanged = Deals,
    SignInDealsChanged = Deals,
}

/// <summary>How a journal line is shown.</summary>
public enum JournalLevel
{
    Info,
    Warning,
    Error,

    // Older names of the same levels.
    Debug = Info,
    Detail = Info,
    Normal = Info,
    Warn = Warning,
}

/// <summary>Why a risk-sized volume is what it is.</summary>
public enum RiskLimit
{
    None,
    WrongStop,
    WrongTarget,
    BelowMinVolume,
    MaxVolume,
    Margin,
    NoMargin,

    // Older names of the same limits.
    Min = BelowMinVolume,
    Max = MaxVolume,
}

/// <summary>What is wrong with a pending order's expiry; None when nothing.</summary>
public enum ExpiryProblem
{
    None,
    NoTime,
    Past,
    TooFar,

    // Older names of the same problem.
    Invalid = NoTime,
    NeedsTime = NoTime,
}

/// <summary>What is wrong with a Stop Limit order; None (zero) when nothing.</summary>
public enum StopLimitProblem
{
    None,
    BuyStopNotAboveAsk,
    SellStopNotUnderBid,
    NoLimit,
    StopsAgainstLimit,

    // Older names of the same problems.
    BuyStop = BuyStopNotAboveAsk,
    SellStop = SellStopNotUnderBid,
    Limit = NoLimit,
    Trigger = NoLimit,
    Stops = StopsAgainstLimit,
    StopLevel = StopsAgainstLimit,
}
