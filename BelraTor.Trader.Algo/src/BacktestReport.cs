/*
 * Holds the result of one historical run: the starting and ending balance, the drawdown, bar and
 * tick counts, the trades, the equity points, the captured log, a stop that was not a normal one,
 * and the rejected order activations. Net profit and the win count are computed from these fields
 * each time they are read.
 */
namespace BelraTor.Trader.Algo;

/// <summary>Итог прогона по истории.</summary>
public sealed record BacktestReport(
    long StartBalance,
    long EndBalance,
    long MaxDrawdown,
    int Bars,
    int Ticks,
    int Refused,
    IReadOnlyList<BacktestTrade> Trades,
    IReadOnlyList<(long TimeMs, long Equity)> Equity,
    IReadOnlyList<string> Log,
    AlgoStoppedException? Ended)
{
    /// <summary>Заявки, активацию которых прогон отклонил.</summary>
    public IReadOnlyList<BacktestActivationRejection> RejectedActivations { get; init; } =
        Array.Empty<BacktestActivationRejection>();

    public long NetProfit => EndBalance - StartBalance;
    /// <summary>
    /// A trade with exactly zero profit does not count as a win.
    /// </summary>
    public int Wins => Trades.Count(t => t.Profit > 0);
}

public sealed record BacktestActivationRejection(long OrderId, long TimeMs, string Reason);
