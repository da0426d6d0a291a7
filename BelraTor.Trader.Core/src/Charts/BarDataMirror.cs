namespace BelraTor.Trader.Core.Charts;

/// <summary>Keeps one <see cref="Trader.Indicators.BarData"/> in step with a <see cref="BarSeries"/>,
/// converting the integer prices to <c>double</c>s once per bar rather than once per tool per
/// repaint: a chart holds several indicators on the same series.
/// Keyed on the series' <see cref="BarSeries.LoadRevision"/>, so a different series or a
/// reloaded history is a rebuild rather than a silent drift.</summary>
public sealed class BarDataMirror
{
    private BarSeries? _series;
    private long _loadRevision = -1;
    private long _revision = -1;

    public Trader.Indicators.BarData Data { get; private set; } = new();

    public Trader.Indicators.BarData Sync(BarSeries series, int digits)
    {
        if (!ReferenceEquals(series, _series) || series.LoadRevision != _loadRevision)
        {
            Data = new Trader.Indicators.BarData
            {
                Point = Math.Pow(10, -digits),
            };
            // Resetting _revision to -1 forces the copy below even when Revision has not moved
            // since the rebuild.
            _series = series; _loadRevision = series.LoadRevision; _revision = -1;
        }
        if (series.Revision == _revision) return Data;
        double scale = Math.Pow(10, digits);
        // Re-read the last bar too: the current bar develops between loads.
        for (int i = Math.Max(0, Data.Count - 1); i < series.Count; i++)
        {
            // Between loads the series only appends or updates its last bar, so starting at
            // Data.Count - 1 covers every change.
            var b = series[i];
            // Integer prices scale down: 123456 at 3 digits is 123.456.
            Data.Set(i, b.Time, b.Open / scale, b.High / scale, b.Low / scale, b.Close / scale,
                b.Volume);
        }
        _revision = series.Revision;
        return Data;
    }
}
