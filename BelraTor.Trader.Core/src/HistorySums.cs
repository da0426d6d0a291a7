using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;

namespace BelraTor.Trader.Core;

/// <summary>A visible range's money sums, _fixed money scale_ throughout — one
/// fold over the deal list, so the statement surfaces read
/// from the same pinned deals their login picture does.</summary>
public readonly record struct HistorySums(
    long Profit, long Swap, long Commission, long Deposits, long Withdrawals,
    long Credit = 0, long Dividends = 0)
{
    /// <summary>The statement's Dividend kind — like Credit: its settlement grows with
    /// the kind later; the header's dividends row fills when that lands.</summary>
    public const int DividendKind = 5;

    /// <summary>
    /// One pass over the deals. A kind outside 0 to 5 adds to no total.
    /// </summary>
    public static HistorySums Of(IEnumerable<Deal> deals)
    {
        long profit = 0, swap = 0, commission = 0, deposits = 0, withdrawals = 0, credit = 0, dividends = 0;
        foreach (var d in deals)
        {
            // Credit facility kind: kept out of Profit/Swap/Commission so a credit deal
            // does not distort them.
            if (d.Kind == 4) { credit += d.Profit; continue; }
            if (d.Kind == DividendKind) { dividends += d.Profit; continue; }
            switch (d.Kind)
            {
                case 2 or 3:    // deposit / withdrawal: the amount rides the profit slot
                    // The sign, not the kind, picks the bucket, so withdrawals accumulate as a
                    // negative sum.
                    if (d.Profit >= 0) deposits += d.Profit; else withdrawals += d.Profit;
                    break;
                case 0 or 1:
                    profit += d.Profit; swap += d.Swap; commission += d.Commission;
                    break;
            }
        }
        return new HistorySums(profit, swap, commission, deposits, withdrawals, credit, dividends);
    }

    /// <summary>
    /// Field-by-field addition lets sums of separate ranges combine into one.
    /// </summary>
    public static HistorySums operator +(HistorySums a, HistorySums b) => new(
        a.Profit + b.Profit, a.Swap + b.Swap, a.Commission + b.Commission,
        a.Deposits + b.Deposits, a.Withdrawals + b.Withdrawals, a.Credit + b.Credit, a.Dividends + b.Dividends);
}
