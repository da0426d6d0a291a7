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
        foreach (var def in Catalog.All)
        {
            var instance = new IndicatorInstance(def);
            instance.Update(bars);
            Assert.Equal(600, instance.Count);
            Assert.Contains(Enumerable.Range(0, def.Outputs.Length), k => instance.Output(k).Take(600).Any(double.IsFinite));
        }
    }
}
