/*
 * Sums up an account's closed trades for a report: totals, averages, win rate, profit factor, a
 * running-net curve, and breakdowns by symbol and by side. Everything is worked out once in the
 * constructor from the trades sorted by close time. The nested Group counts trades, wins and net
 * for any subset. Money stays on the long fixed scale, while the curve and the profit-factor ratio
 * are floating point.
 */
using System.Globalization;

namespace BelraTor.Trader.Windows.ViewModels;

/// <summary>An account's closed trades summed up for a report.</summary>
public sealed class AccountReport
{
    public AccountReport(IEnumerable<ClosedTrade> trades)
    {
        // Sorted by close time so the curve follows the order the trades closed; equal times keep
        // their input order.
        var all = trades.OrderBy(t => t.Close.TimeUs).ToList();
        // Symbol id 0 marks groups that span all symbols, here and for Buys and Sells.
        var totals = new Group(0, all);
        Count = totals.Count;
        Wins = totals.Wins;
        // A trade with a result of exactly 0 counts as neither a win nor a loss, so Wins plus
        // Losses can be less than Count.
        Losses = all.Count(t => t.Result < 0);
        Net = totals.Net;
        GrossProfit = all.Where(t => t.Result > 0).Sum(t => t.Result);
        GrossLoss = all.Where(t => t.Result < 0).Sum(t => t.Result);
        Commission = all.Sum(t => t.Commission);
        Swap = all.Sum(t => t.Swap);
        // Best is null when no trade won, and Worst is null when none lost.
        Best = all.Where(t => t.Result > 0).MaxBy(t => t.Result);
        Worst = all.Where(t => t.Result < 0).MinBy(t => t.Result);
        // Averages use integer division on the money scale: 1000 over 3 wins gives 333.
        AverageWin = Wins > 0 ? GrossProfit / Wins : null;
        AverageLoss = Losses > 0 ? GrossLoss / Losses : null;
        AverageTrade = Count > 0 ? Net / Count : 0;
        WinRateText = totals.WinRateText;
        // GrossLoss is negative, so it is negated: 300 profit against -200 loss gives 1.50. With
        // no losses the factor is ∞ if anything was won, and a dash otherwise.
        ProfitFactorText = GrossLoss != 0 ? (GrossProfit / (double)-GrossLoss).ToString("0.00", CultureInfo.InvariantCulture)
            : GrossProfit > 0 ? "∞" : "—";
        // The running net after each trade, from zero, in the order the trades closed.
        var curve = new List<double> { 0 };
        long running = 0;
        // Results 50 then -20 give the curve 0, 50, 30, always one point more than the trade
        // count.
        foreach (var trade in all) curve.Add(running += trade.Result);
        Curve = curve;
        // Grouped by symbol id and ordered by net, highest first.
        Symbols = [.. all.GroupBy(t => t.Close.SymbolId).Select(g => new Group(g.Key, g)).OrderByDescending(g => g.Net)];
        Buys = new Group(0, all.Where(t => t.IsBuy));
        Sells = new Group(0, all.Where(t => !t.IsBuy));
    }

    public int Count { get; }
    public int Wins { get; }
    public int Losses { get; }
    /// <summary>Money amounts, on the fixed money scale.</summary>
    public long Net { get; }
    public long GrossProfit { get; }
    public long GrossLoss { get; }
    public long Commission { get; }
    public long Swap { get; }
    public long? AverageWin { get; }
    public long? AverageLoss { get; }
    public long AverageTrade { get; }
    public ClosedTrade? Best { get; }
    public ClosedTrade? Worst { get; }
    public string WinRateText { get; }
    public string ProfitFactorText { get; }
    public IReadOnlyList<double> Curve { get; }

    /// <summary>Per symbol, the most profitable first.</summary>
    public List<Group> Symbols { get; }
    public Group Buys { get; }
    public Group Sells { get; }

    /// <summary>The trades of one symbol (or one side) summed up.</summary>
    public sealed class Group
    {
        public Group(int symbolId, IEnumerable<ClosedTrade> trades)
        {
            SymbolId = symbolId;
            foreach (var trade in trades)
            {
                Count++;
                Net += trade.Result;
                if (trade.Result > 0) Wins++;
            }
        }

        public int SymbolId { get; }
        public int Count { get; }
        public int Wins { get; }
        public long Net { get; }
        /// <summary>
        /// 2 wins of 3 reads 66.7%; 1 of 2 reads 50% because the "0.#" format drops a zero decimal.
        /// </summary>
        public string WinRateText => Count == 0 ? "—" : (100.0 * Wins / Count).ToString("0.#", CultureInfo.InvariantCulture) + "%";
    }
}
