using BelraTor.Contracts.Client.V1;

namespace BelraTor.Trader.Windows.ViewModels;

/// <summary>One closing deal with what it booked, or one balance entry (deposit, withdrawal, credit, dividend).</summary>
public sealed class ClosedTrade
{
    private ClosedTrade(Deal close, Deal? open, long openCommission)
    {
        Close = close;
        Open = open;
        Commission = close.Commission + openCommission;
    }

    /// <summary>The deal that closed the trade (or the balance entry itself).</summary>
    public Deal Close { get; }

    /// <summary>The deal that opened the position, when it is among the deals read.</summary>
    public Deal? Open { get; }

    public bool IsBalance => Close.Kind is >= DealKind.Deposit and <= DealKind.Dividend;

    /// <summary>Whether the position was a buy: its opening side, else the opposite of the closing deal's.</summary>
    public bool IsBuy => (Open?.Side ?? (Close.Side == Side.Buy ? Side.Sell : Side.Buy)) == Side.Buy;

    /// <summary>The closing deal's commission, and the opening one's with the position's first close.</summary>
    public long Commission { get; }
    public long Swap => Close.Swap;

    /// <summary>What the trade booked: profit, swap and commission.</summary>
    public long Result => Close.Profit + Swap + Commission;

    /// <summary>The closed trades and balance entries among the deals, in the order given.</summary>
    public static IEnumerable<ClosedTrade> Build(IEnumerable<Deal> deals)
    {
        var list = deals.ToList();
        var opens = new Dictionary<long, Deal>();
        foreach (var deal in list.Where(d => d.Kind == DealKind.In && d.PositionId != 0))
            opens.TryAdd(deal.PositionId, deal);
        var charged = new HashSet<long>();
        foreach (var deal in list)
        {
            if (deal.Kind == DealKind.Out)
            {
                var open = opens.GetValueOrDefault(deal.PositionId);
                yield return new ClosedTrade(deal, open, open is not null && charged.Add(deal.PositionId) ? open.Commission : 0);
            }
            else if (deal.Kind is >= DealKind.Deposit and <= DealKind.Dividend)
                yield return new ClosedTrade(deal, null, 0);
        }
    }
}
