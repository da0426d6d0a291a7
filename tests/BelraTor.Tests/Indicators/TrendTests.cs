using BelraTor.Trader.Indicators;

namespace BelraTor.Tests.Indicators;

public class TrendTests
{
    // Hourly bars closing 100 100 100 106 106 98 98 89 99, each high and low one away from its close.
    // Length 2, multiplier 1, levels from closes, stop and targets from ATR by hand (1.5 ATR; 1, 2, 3 stops).
    // TR = 2 2 2 7 2 9 2 10 11, so ATR = SMA(TR, 2) = - 2 2 4.5 4.5 5.5 5.5 6 10.5.
    // Up   = Highest(C, 2) - ATR = 98 98 101.5 101.5 101.5(raised) 92.5 92.5(raised) 88.5 from bar 1;
    // Down = Lowest(C, 2) + ATR = 102 102 102(lowered) 110.5 103.5 103.5 95 95(lowered) from bar 1.
    // Trend: 0 until 106 > Down 102 at bar 3 (up, not a turn), 98 < Up 101.5 at bar 5 (sell), 99 > Down 95 at bar 8 (buy).
    static readonly double[] Closes = [100, 100, 100, 106, 106, 98, 98, 89, 99];

    static (IndicatorInstance Trend, BarData Bars) Chart(int count, int length = 2, double[]? closes = null)
    {
        var def = Catalog.Find("nt_trend")!;
        var p = def.Defaults;
        (p[0], p[1], p[6]) = (length, 1, 2);
        closes ??= Closes;
        var bars = new BarData();
        for (var i = 0; i < count; i++)
            bars.Add(i * 3600L, closes[i], closes[i] + 1, closes[i] - 1, closes[i], 1);
        var trend = new IndicatorInstance(def, p);
        trend.Update(bars);
        return (trend, bars);
    }

    static TrendState State(IndicatorInstance trend, long now, long revision, out Annotations marks)
    {
        marks = trend.Annotations(new IndicatorContext
        {
            TimeframeSeconds = 3600, NowSec = now, Revision = revision,
            Symbol = new SymbolSpec { Name = "TEST", Digits = 2 },
        })!;
        return (TrendState)marks.State!;
    }

    [Fact]
    public void Lines_flip_and_signals_follow_the_formula()
    {
        var (trend, _) = Chart(9);
        var n = double.NaN;
        Assert.Equal([n, n, n, 101.5, 101.5, n, n, n, 88.5], trend.Output(0)[..9]);
        Assert.Equal([n, n, n, n, n, 103.5, 103.5, 95, n], trend.Output(1)[..9]);

        var state = State(trend, 9 * 3600, 1, out var marks);
        Assert.Equal(2, state.Signals.Count);
        var sell = state.Signals[0];
        // Entry 98.00, stop 1.5 x ATR 5.5 = 8.25 away; target 1 reached at bar 7, then the stop,
        // moved to the entry, is hit at bar 8: a third banks 825 points.
        Assert.Equal((5, SignalSide.Sell, 9800L, 10625L, 8975L, 7325L), (sell.Bar, sell.Side, sell.Entry, sell.StopLoss, sell.Target1, sell.Target3));
        Assert.Equal((SignalExit.Breakeven, 8, 1, 275L), (sell.Exit, sell.ExitBar, sell.Reached, sell.NetPoints));
        Assert.Equal((8, SignalSide.Buy, SignalExit.Open), (state.Latest!.Bar, state.Latest.Side, state.Latest.Exit));
        Assert.Equal(new TrendStats(2, 1, 1, 0, 0, 0, 1, 275), state.Stats);
        Assert.Equal("trade", Assert.Single(marks.Buttons).Action);
        var panel = Assert.Single(marks.Panels);
        Assert.Equal((true, "panel:open", "panel:fold"), (panel.Folded, panel.OpenAction, panel.CloseAction));
    }

    [Fact]
    public void A_close_under_Up_and_above_Down_turns_the_trend_down()
    {
        // Length 3: at the last bar Up[-1] = 112 and Down[-1] = 108, so 110 meets both ifs; the second one wins.
        var (trend, _) = Chart(6, 3, [100, 100, 100, 110, 120, 110]);
        Assert.Equal((double.NaN, 121), (trend.Output(0)[5], trend.Output(1)[5]));
    }

    [Fact]
    public void A_signal_waits_for_its_bar_to_close()
    {
        var (trend, _) = Chart(6);
        Assert.Empty(State(trend, 5 * 3600 + 1800, 1, out _).Signals);
        Assert.Equal(5, Assert.Single(State(trend, 6 * 3600, 2, out _).Signals).Bar);
    }

    [Fact]
    public void ProfileFor_takes_the_symbols_own_row_else_its_class()
    {
        // AAVUSD has its own M30 row; on M1 it takes the crypto class row, found from its name alone.
        Assert.Equal(new BelraTorTrend.Profile(1.5, 0.5, 4, 6, true), BelraTorTrend.ProfileFor("AAVUSD", "", 1800));
        Assert.Equal(new BelraTorTrend.Profile(4, 0.5, 4, 6, true), BelraTorTrend.ProfileFor("AAVUSD", "", 60));
        Assert.Equal(new BelraTorTrend.Profile(4, 0.5, 4, 6, false), BelraTorTrend.ProfileFor("GOLDX", @"Metals\GOLDX", 14400));
    }
}
