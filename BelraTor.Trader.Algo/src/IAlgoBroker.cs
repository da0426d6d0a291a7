/*
 * Defines the trading surface a robot host uses, covering symbol, quote, margin, account snapshots
 * and order calls, with backtest and live brokers behind it, plus a record of default per-robot
 * limits.
 */
using BelraTor.Algo.Hosting;
using BelraTor.Trader.Core;
using Con = BelraTor.Contracts.Client.V1;
namespace BelraTor.Trader.Algo;
public interface IAlgoBroker
{
    Con.SymbolInfo Symbol { get; }
    (long Bid, long Ask)? Quote { get; }
    long NowMs { get; }
    bool CanTrade { get; }
    long? FreeMargin { get; }
    long? MarginFor(Con.Side side, long volume);
    bool HasPosition(long id);
    bool HasOrder(long id);
    bool TryTakeCompletedOrder(long orderId, out long positionId);
    AccountDto Snapshot(
        IReadOnlyDictionary<long, string> positionLabels,
        IReadOnlyDictionary<long, string> orderLabels);
    Task<OrderOutcome> PlaceAsync(
        Con.OrderType type,
        Con.Side side,
        long volume,
        long price,
        long sl,
        long tp,
        Con.OrderExpiration expiration = Con.OrderExpiration.Gtc,
        long expiresUs = 0);
    Task<OrderOutcome> CloseAsync(long positionId, long volume = 0);
    Task<OrderOutcome> ModifyAsync(long positionId, long sl, long tp);
    Task<OrderOutcome> CancelAsync(long orderId);
    /// <summary>
    /// Defaults to true; an implementation may override it.
    /// </summary>
    bool SameAccount => true;
    /// <summary>
    /// Defaults to a completed no-op, for brokers with nothing to fetch.
    /// </summary>
    Task ReadCompletedOrdersAsync(IReadOnlySet<long> orderIds, long earliestMs) =>
        Task.CompletedTask;
}
/// <summary>
/// Default per-robot caps: volume per order, open items, request rate, and margin as a percentage
/// of free margin.
/// </summary>
public sealed record RobotLimits
{
    public long MaxVolumePerOrder { get; init; } = 10_000;
    public int MaxOpen { get; init; } = 5;
    public int MaxRequestsPerMinute { get; init; } = 30;
    public int MaxMarginPercentOfFree { get; init; } = 50;
}
