using BelraTor.Trader.Indicators;

namespace BelraTor.Tests.Indicators;

public class CatalogTests
{
    static BarData Bars(int count)
    {
        var bars = new BarData();
        for (var i = 0; i < count; i++)
        {
            var close = 100 + 10 * Math.Sin(i / 7.0) + i * 0.05;
            bars.Add(i * 3600L, close - 0.3, close + 1 + i % 3, close - 1 - i % 2, close, 100 + i % 17);
        }
        return bars;
    }

    [Fact]
    public void A_moving_average_computes_and_resumes_from_the_last_bar()
    {
        var bars = new BarData();
        for (var i = 1; i <= 10; i++) bars.Add(i, i, i, i, i, 1);
        var sma = new IndicatorInstance(Catalog.Find("sma")!, [3]);
        sma.Update(bars);
        Assert.Equal((double.NaN, 2.0, 9.0), (sma.Output(0)[1], sma.Output(0)[2], sma.Output(0)[9]));
        Assert.Equal("MA(3)", sma.Label);
        bars.Add(11, 11, 11, 11, 11, 1);
        sma.Update(bars);
        Assert.Equal((2, 10.0), (sma.LastComputed, sma.Output(0)[10]));
    }

    [Fact]
    public void Every_catalog_indicator_computes_over_history()
    {
        var bars = Bars(600);
        var instances = new Dictionary<string, IndicatorInstance>();
        foreach (var def in Catalog.All)
        {
            var instance = instances[def.Id] = new IndicatorInstance(def);
            instance.Update(bars);
            Assert.Equal(600, instance.Count);
            // every warm-up ends before bar 300; after it each output has values (a few for fractals
            // and the zigzag) and none is constant.
            for (var k = 0; k < def.Outputs.Length; k++)
                Assert.True(instance.Output(k).Skip(300).Take(300).Where(double.IsFinite).Distinct().Count() > 1, def.Id + " output " + k);
        }

        // bar 100 worked out from the formulas: SMA(20); Bollinger's upper line (20, 2, population
        // deviation); RSI(14) with Wilder's averages seeded by the mean of the first 14 moves; ATR(14)
        // seeded by the mean of TR[1..14], then rolled; MACD(12, 26, 9) with EMAs from bar 0 and an
        // SMA signal; Stochastic %K and %D (5, 3, 3).
        (string Id, int Output, double Value)[] byHand =
        [
            ("sma", 0, 106.982377), ("bbands", 1, 120.242447), ("rsi", 0, 84.723374), ("atr", 0, 3.519312),
            ("macd", 1, 3.955479), ("macd", 2, 3.186011), ("stoch", 0, 52.770011), ("stoch", 1, 59.894065),
        ];
        foreach (var (id, output, value) in byHand)
            Assert.Equal(value, instances[id].Output(output)[100], 6);
    }
}
