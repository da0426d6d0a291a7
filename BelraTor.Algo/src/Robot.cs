/*
 * Gives a trading script its account, position and order views and its trade calls, each a thin
 * wrapper over the shared context. Positions and PendingOrders show only the script's own entries,
 * and AllPositions shows every position. All three are the context's lists, refilled in place, so
 * a reference the script keeps stays current. The internal Run methods let the library invoke the
 * protected event hooks.
 */
namespace BelraTor.Algo;

/// <summary>A robot: places, changes and closes orders with the broker.</summary>
public abstract class Robot : Algo
{
    protected AccountInfo Account => Context.Account;
    /// <summary>
    /// Only positions flagged as the script's own; AllPositions also includes other positions.
    /// </summary>
    protected IReadOnlyList<Position> Positions => Context.MyPositions;
    protected IReadOnlyList<Position> AllPositions => Context.AllPositions;
    protected IReadOnlyList<PendingOrder> PendingOrders => Context.MyOrders;

    protected virtual void OnStart() { }
    protected virtual void OnTick() { }
    protected virtual void OnBar() { }
    protected virtual void OnPositionClosed(Position position) { }
    protected virtual void OnStop() { }

    /// <summary>
    /// Refused locally unless the context runs as a robot; each request that passes counts toward
    /// the per-event limit of 50.
    /// </summary>
    protected TradeResult Buy(double lots, double? stopLoss = null, double? takeProfit = null, string label = "")
        => Context.Market(TradeType.Buy, lots, stopLoss, takeProfit, label);

    protected TradeResult Sell(double lots, double? stopLoss = null, double? takeProfit = null, string label = "")
        => Context.Market(TradeType.Sell, lots, stopLoss, takeProfit, label);

    protected TradeResult PlaceLimitOrder(TradeType type, double lots, double price,
        double? stopLoss = null, double? takeProfit = null, string label = "")
        => Context.Pending(type, OrderKind.Limit, lots, price, stopLoss, takeProfit, label);

    protected TradeResult PlaceStopOrder(TradeType type, double lots, double price,
        double? stopLoss = null, double? takeProfit = null, string label = "")
        => Context.Pending(type, OrderKind.Stop, lots, price, stopLoss, takeProfit, label);

    protected TradeResult ClosePosition(Position position) => Context.Close(position);

    /// <summary>A refused trade, locally, without asking the broker.</summary>
    protected static TradeResult RefuseTrade(string reason) =>
        new() { IsSuccessful = false, Error = reason };

    /// <summary>
    /// The lots must be exact to 0.0001, otherwise the call is refused rather than rounded.
    /// </summary>
    protected TradeResult ClosePosition(Position position, double lots) => Context.Close(position, lots);

    /// <summary>
    /// Expiration and expiresUs are passed on unchanged; the other trade calls send 0 for both.
    /// </summary>
    protected TradeResult PlaceTimedOrder(TradeType side, OrderKind kind, double lots, double price,
        double? sl, double? tp, string label, int expiration, long expiresUs)
        => Context.Pending(side, kind, lots, price, sl, tp, label, expiration, expiresUs);

    protected TradeResult ModifyPosition(Position position, double? stopLoss, double? takeProfit)
        => Context.Modify(position, stopLoss, takeProfit);

    protected TradeResult CancelOrder(PendingOrder order) => Context.Cancel(order);

    /// <summary>
    /// Only sets a flag; the current event handler keeps running after the call.
    /// </summary>
    protected void Stop() => Context.RequestStop();

    internal void RunStart() => OnStart();
    internal void RunTick() => OnTick();
    internal void RunBar() => OnBar();
    internal void RunPositionClosed(Position position) => OnPositionClosed(position);
    internal void RunStop() => OnStop();
}
