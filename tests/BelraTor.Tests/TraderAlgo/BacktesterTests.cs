using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Algo;

namespace BelraTor.Tests.TraderAlgo;

public class BacktesterTests
{
    [Fact]
    public async Task ReportFollowsFromTheBars()
    {
        var bars = Fixtures.Rising(20, 10);
        var report = await Backtester.RunAsync(new BacktestSettings
        {
            Code = Fixtures.Compile("""
                [Robot("Buy once")]
                public class BuyOnce : Robot
                {
                    protected override void OnStart() => Print(Buy(0.01).IsSuccessful ? "bought" : "refused");
                }
                """),
            Symbol = Fixtures.Symbol(),
            Bars = bars,
            WarmupBars = 5,
            SpreadPoints = 2,
        });

        Assert.Null(report.Ended);
        Assert.Equal((15, 60), (report.Bars, report.Ticks));
        var trade = Assert.Single(report.Trades);
        // Bought at the ask of the first replayed open, closed at the end on the last close's bid.
        Assert.Equal((Side.Buy, 100L, bars[5].O + 2, bars[^1].C, "end"), (trade.Side, trade.Volume, trade.OpenPrice, trade.ClosePrice, trade.Reason));
        // 0.01 lot of a 100,000 contract: one point is 0.01, which is 10^6 money units.
        Assert.Equal((trade.ClosePrice - trade.OpenPrice) * 1_000_000, trade.Profit);
        Assert.Equal(report.StartBalance + trade.Profit, report.EndBalance);
        Assert.EndsWith("bought", Assert.Single(report.Log));
    }
}
