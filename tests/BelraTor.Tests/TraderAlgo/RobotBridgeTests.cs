/*
 * Sends trade requests through the bridge into a backtest broker and checks two things: the
 * per-order volume limit, and that the bridge refuses to touch positions it did not open.
 */
using BelraTor.Algo.Hosting;
using BelraTor.Trader.Algo;

namespace BelraTor.Tests.TraderAlgo;

public class RobotBridgeTests
{
    private static TradeRequestMsg Market(int id, long volume) =>
        new(id, "market", 0, 0, volume, 0, 0, 0, 0, 0, "mine", 0, 0);

    [Fact]
    public async Task TradeWithinLimitsReachesTheBrokerAndOneOverThemIsRefused()
    {
        var broker = new BacktestBroker(new BacktestSettings { Code = null!, Symbol = Fixtures.Symbol(), Bars = [] });
        // With the bid at 110_000 and the ask at 110_002, the market buy fills at the ask.
        broker.Tick(1_700_000_000_000, 110_000, 110_002);
        var bridge = new RobotBridge(broker, new RobotLimits { MaxVolumePerOrder = 100 });

        var bought = await bridge.HandleAsync(Market(1, 100));
        Assert.True(bought.Ok, bought.Error);
        Assert.Equal((110_002L, "mine"), (bought.Position!.OpenPrice, bought.Position.Label));

        var refused = await bridge.HandleAsync(Market(2, 20_000));
        Assert.False(refused.Ok);
        // The message shows the symbol's scale: 20_000 units is 2 lots and the 100-unit limit is
        // 0.01, so a lot is 10_000 units.
        Assert.Equal("Limit: 2 lots is more than this robot's 0.01 per order.", refused.Error);
        Assert.Equal(1, bridge.Refused);

        var foreign = await bridge.HandleAsync(new TradeRequestMsg(3, "close", 0, 0, 0, 0, 0, 0, 999, 0, "", 0, 0));
        Assert.Equal("Position #999 was not opened by this robot.", foreign.Error);
        // The foreign close left the robot's one position untouched.
        Assert.Single(broker.Snapshot(bridge.Positions, bridge.Orders).Positions);
    }
}
