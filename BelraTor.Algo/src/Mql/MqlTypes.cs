/*
 * Gives MQL scripts their trade request, trade result and market-data structures, plus a CTrade
 * that turns buy, sell and close calls into MqlTradeRequest objects for MqlFunctions.OrderSend.
 * Every send from one CTrade is handed the same MqlTradeResult, so after any call it holds what
 * the latest send left there.
 */
using static BelraTor.Algo.Mql.MqlConstants;

namespace BelraTor.Algo.Mql;

// MQL's structures, as classes: MqlImport passes them without ref and gives a bare declaration an
// instance. Their fields keep MQL's names.

public sealed class MqlTick
{
    public long time;
    public double bid, ask;
}

public sealed class MqlRates
{
    public long time;
    public double open, high, low, close;
    public long tick_volume;
}

public sealed class MqlDateTime
{
    public int year, mon, day, hour, min, sec, day_of_week, day_of_year;
}

public sealed class MqlTradeRequest
{
    public int action, type;
    public ulong magic, deviation, position;
    public string symbol, comment;
    public double volume, price, sl, tp;
}

public sealed class MqlTradeResult
{
    public uint retcode;
    public ulong deal, order;
    public double volume, price;
    public string comment;
}

/// <summary>Trade/Trade.mqh's CTrade: market deals and closes through OrderSend.</summary>
public sealed class CTrade
{
    /// <summary>
    /// A single result object shared by every send of this CTrade, so it holds only the latest
    /// outcome.
    /// </summary>
    private readonly MqlTradeResult _result = new();

    public bool Buy(double volume, string symbol = null, double price = 0, double sl = 0, double tp = 0, string comment = "")
        => Deal(ORDER_TYPE_BUY, volume, symbol, sl, tp, comment);

    public bool Sell(double volume, string symbol = null, double price = 0, double sl = 0, double tp = 0, string comment = "")
        => Deal(ORDER_TYPE_SELL, volume, symbol, sl, tp, comment);

    /// <summary>Closes the script's positions on the symbol.</summary>
    public bool PositionClose(string symbol, ulong deviation = ulong.MaxValue)
    {
        bool closed = false;
        // The matching positions are copied to a list before the first close is sent, so the loop
        // walks a fixed set. closed becomes true if any one send returns true, and stays false
        // when the script has no position on the symbol.
        foreach (var position in MqlProgram.Current.Context.MyPositions.Where(p => p.SymbolName == symbol).ToList())
            closed |= MqlFunctions.OrderSend(new MqlTradeRequest { action = TRADE_ACTION_DEAL, symbol = symbol, position = (ulong)position.Id }, _result);
        return closed;
    }

    /// <summary>
    /// Unlike PositionClose's request, this one carries a type, volume, stops and comment but no
    /// position id.
    /// </summary>
    private bool Deal(int type, double volume, string symbol, double sl, double tp, string comment) =>
        MqlFunctions.OrderSend(new MqlTradeRequest
        {
            action = TRADE_ACTION_DEAL, type = type, volume = volume, symbol = symbol, sl = sl, tp = tp, comment = comment,
        }, _result);
}
