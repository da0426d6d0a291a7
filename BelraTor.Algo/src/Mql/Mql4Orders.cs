using static BelraTor.Algo.Mql.MqlConstants;

namespace BelraTor.Algo.Mql;

/// <summary>
/// MQL4's order functions, for MQL4 files only (MQL5 has an OrdersTotal of its own): market orders and
/// closes, and the script's own positions as its open orders, the ticket being the position's id.
/// </summary>
public static class Mql4Orders
{
    public const int OP_BUY = 0, OP_SELL = 1, SELECT_BY_POS = 0, MODE_TRADES = 0;

    private static MqlProgram Program => MqlProgram.Current;

    private static Position Selected => Program.Selected ?? throw new InvalidOperationException("No order is selected: OrderSelect comes first.");

    /// <summary>A market order at the current offer, stops as prices (0 for none): the ticket, or -1.</summary>
    public static int OrderSend(string symbol, int cmd, double volume, double price, int slippage, double stoploss,
        double takeprofit, string comment = null, int magic = 0, long expiration = 0, int arrow_color = clrNONE)
    {
        Program.Check(symbol, PERIOD_CURRENT);
        var done = cmd is OP_BUY or OP_SELL
            ? Program.Context.Market(cmd == OP_BUY ? TradeType.Buy : TradeType.Sell, volume,
                stoploss > 0 ? stoploss : null, takeprofit > 0 ? takeprofit : null, comment)
            : AlgoContext.Refused($"Order type {cmd} is not available.");
        if (!done.IsSuccessful) return -1;
        long ticket = done.Position?.Id ?? 0;
        Program.Magic[ticket] = magic;
        return (int)ticket;
    }

    public static int OrdersTotal() => Program.Context.MyPositions.Count;

    public static bool OrderSelect(int index, int select, int pool = MODE_TRADES)
    {
        var mine = Program.Context.MyPositions;
        Program.Selected = select == SELECT_BY_POS && pool == MODE_TRADES && index >= 0 && index < mine.Count ? mine[index] : null;
        return Program.Selected is not null;
    }

    public static int OrderTicket() => (int)Selected.Id;
    public static int OrderType() => Selected.TradeType == TradeType.Buy ? OP_BUY : OP_SELL;
    public static double OrderLots() => Selected.Lots;
    public static double OrderOpenPrice() => Selected.EntryPrice;
    public static string OrderSymbol() => Selected.SymbolName;
    public static int OrderMagicNumber() => Program.Magic.GetValueOrDefault(Selected.Id);

    /// <summary>Closes the lots given of an open order at the current offer, all of it when they are its lots.</summary>
    public static bool OrderClose(int ticket, double lots, double price, int slippage, int arrow_color = clrNONE)
    {
        var context = Program.Context;
        var done = context.MyPositions.FirstOrDefault(p => p.Id == ticket) is not { } position ? AlgoContext.Refused($"No order {ticket}.")
            : lots < position.Lots ? context.Close(position, lots) : context.Close(position);
        return done.IsSuccessful;
    }
}
