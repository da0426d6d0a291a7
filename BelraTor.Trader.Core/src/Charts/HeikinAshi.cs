namespace BelraTor.Trader.Core.Charts;

/// <summary>Heikin-Ashi bars derived 1:1 from a source bar series — a PLOT STYLE, not an
/// indicator: it owns no parameters, recomputes whenever the series does, and leaves the
/// source untouched (every tool still reads the real bars). HA[i] depends on HA[i − 1], so a
/// load recomputes from 0; a live tick re-writes just the still-developing last bar and any
/// appended bars (see <see cref="Sync"/>).
/// The first bar's open is (open + close) / 2.</summary>
public sealed class HeikinAshi
{
    private BarSeries? _series;
    private long _loadRevision = -1;
    private int _done;

    public double[] Open { get; private set; } = [];
    public double[] High { get; private set; } = [];
    public double[] Low { get; private set; } = [];
    public double[] Close { get; private set; } = [];

    public void Sync(BarSeries series)
    {
        if (!ReferenceEquals(series, _series) || series.LoadRevision != _loadRevision)
        {
            // Only _done resets. The arrays are reused, so entries past series.Count can hold
            // leftovers from earlier history.
            _series = series; _loadRevision = series.LoadRevision; _done = 0;
        }
        int count = series.Count;
        if (Open.Length < count)
        {
            // Doubling keeps growth amortized as live bars append one at a time.
            int size = Math.Max(count, Open.Length * 2);
            Open = Grow(Open, size); High = Grow(High, size);
            Low = Grow(Low, size); Close = Grow(Close, size);
        }
        // Redo from the first bar that is not a settled prefix: at most the last bar, plus
        // new bars when the series grew.
        int from = Math.Max(0, Math.Min(_done, count) - 1);
        // With _done 100 and count 101, bars 99 and 100 are recomputed. After a reset, from is 0.
        for (int i = from; i < count; i++)
        {
            var b = series[i];
            double close = (b.Open + b.High + b.Low + b.Close) / 4d;
            // Each open reads the previous HA bar, so the loop must run upward from a settled bar.
            double open = i == 0 ? (b.Open + b.Close) / 2d : (Open[i - 1] + Close[i - 1]) / 2d;
            Open[i] = open;
            Close[i] = close;
            // High and low widen to take in the HA open and close, so the body never sits outside
            // the wick.
            High[i] = Math.Max(b.High, Math.Max(open, close));
            Low[i] = Math.Min(b.Low, Math.Min(open, close));
        }
        _done = count;
    }

    private static double[] Grow(double[] array, int size)
    {
        var grown = new double[size];
        Array.Copy(array, grown, array.Length);
        return grown;
    }
}
