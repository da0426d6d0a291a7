/*
 * Exercises the chart data path: Timeframe finds bar boundaries, and BarSeries builds chart bars
 * from source bars, ticks, prepends and merges. HeikinAshi and BarDataMirror are derived from a
 * series, and HistoryCorrection reloads closed bars after a server history change while deferring
 * the forming one.
 */
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core.Charts;

namespace BelraTor.Tests.Core;

public class ChartDataTests
{
    const long Monday = 1_704_672_000; // 2024-01-08 00:00 UTC

    /// <summary>
    /// Builds a source bar. Volume defaults to 1 so that the tick-volume sums in the asserts stay
    /// simple.
    /// </summary>
    static Bar B(long time, long open, long high, long low, long close, long volume = 1)
        => new() { TimeSec = time, Open = open, High = high, Low = low, Close = close, TickVolume = volume };

    [Fact]
    public void Timeframes_start_weeks_on_monday_and_group_months()
    {
        // Monday plus two days plus 54_000 s (15 h) is Wednesday afternoon, and the weekly bar
        // still starts at Monday 00:00.
        Assert.Equal(Monday, Timeframe.W1.BarStart(Monday + 2 * 86_400 + 54_000));
        var may15 = new DateTimeOffset(2024, 5, 15, 12, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds();
        var april = new DateTimeOffset(2024, 4, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds();
        // MN3 bars cover three months: mid-May lies in the bar that begins on 1 April, and the
        // next one begins on 1 July.
        Assert.Equal(april, Timeframe.MN3.BarStart(may15));
        Assert.Equal(new DateTimeOffset(2024, 7, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds(), Timeframe.MN3.NextBarStart(april));
        // M30 is built from 900-second bars, two per chart bar, so 100 chart bars need 200 source
        // bars.
        Assert.Equal((900, 200), (Timeframe.M30.SourceSeconds, Timeframe.M30.SourceCount(100)));
        // An unknown code such as "H7" parses to the shared H1 instance.
        Assert.Same(Timeframe.H1, Timeframe.Parse("H7"));
    }

    [Fact]
    public void Source_bars_aggregate_into_the_chart_timeframe_and_ticks_develop_it()
    {
        var series = new BarSeries(Timeframe.H4);
        // Six hourly bars, passed newest first, make two H4 bars: hours 0–3 and hours 4–5. The
        // first takes its open from hour 0 (100), high 110+3=113, low 90−3=87, close 105+3=108 and
        // volume 4×2=8.
        series.Load(Enumerable.Range(0, 6).Select(h => B(Monday + h * 3600L, 100 + h, 110 + h, 90 - h, 105 + h, 2)).Reverse());
        Assert.Equal(2, series.Count);
        Assert.Equal(new ChartBar { Time = Monday, Open = 100, High = 113, Low = 87, Close = 108, Volume = 8 }, series[0]);
        // A tick at 120 in hour 5 raises the second bar's high from 115 to 120, sets its close to
        // 120, and adds 1 to its volume: 2+2+1=5.
        Assert.True(series.AddTick(120, Monday + 5 * 3600 + 60));
        Assert.Equal((120L, 120L, 5L), (series[1].High, series[1].Close, series[1].Volume));
        // A tick older than the first bar is refused, and AddTick returns false.
        Assert.False(series.AddTick(50, Monday - 60));
        // A tick at Monday+8h falls past the second bar's range and opens a third bar.
        Assert.True(series.AddTick(99, Monday + 8 * 3600));
        Assert.Equal(3, series.Count);

        // The hour before Monday belongs to the H4 bar that starts four hours before Monday, and
        // that bar is added at the front.
        Assert.Equal(1, series.Prepend([B(Monday - 3600, 80, 85, 79, 84)], Monday));
        Assert.Equal(Monday - 4 * 3600, series[0].Time);
        var before = series.LoadRevision;
        // Merging a bar that is already held changes nothing, so LoadRevision stays the same.
        Assert.Equal((0, 0), series.Merge([B(Monday - 3600, 80, 85, 79, 84)], true));
        Assert.Equal(before, series.LoadRevision);

        var ha = new HeikinAshi();
        ha.Sync(series);
        // The first Heikin-Ashi close is (80+85+79+84)/4 = 82, and its open is (80+84)/2 = 82. The
        // next open averages those two, giving 82.
        Assert.Equal((82.0, 82.0), (ha.Open[0], ha.Close[0]));
        Assert.Equal(82.0, ha.Open[1]);
        // Synced with 2, the stored close 84 comes out as 0.84.
        Assert.Equal(84.0 / 100, new BarDataMirror().Sync(series, 2).Close[0]);
    }

    [Fact]
    public async Task A_history_change_reloads_closed_bars_and_defers_the_forming_one()
    {
        var series = new BarSeries(Timeframe.H1);
        series.Load(Enumerable.Range(0, 5).Select(h => B(Monday + h * 3600L, 100, 110, 90, 105)));
        var deferred = new List<(long, long, long, bool)>();
        var change = new HistoryChanged { SymbolId = 1, TimeframeSec = 3600, FromSec = Monday + 3600, ToSec = Monday + 6 * 3600 };
        var asked = new List<(int, long)>();
        Task<IReadOnlyList<Bar>?> Read(int count, long before)
        {
            asked.Add((count, before));
            return Task.FromResult<IReadOnlyList<Bar>?>(Enumerable.Range(1, 3).Select(h => B(Monday + h * 3600L, 100, 110, 90, 101)).ToList());
        }

        // Now is 100 s into the Monday+4h bar, so that bar is forming. Read is asked for the three
        // closed bars before it (hours 1–3), which are replaced with close 101. The range from
        // Monday+4h to Monday+6h is handed to the deferral callback with forming set. Hours 0 and
        // 4 keep their close of 105.
        var result = await HistoryCorrection.ApplyAsync(series, change, Monday + 4 * 3600 + 100, () => true, Read,
            (from, to, at, forming) => deferred.Add((from, to, at, forming)));
        Assert.Equal((3, 0), result);
        Assert.Equal([(3, Monday + 4 * 3600)], asked);
        Assert.Equal([(Monday + 4 * 3600, Monday + 6 * 3600, Monday + 5 * 3600, true)], deferred);
        Assert.Equal([105L, 101, 101, 101, 105], series.Bars.Select(b => b.Close));
    }
}
