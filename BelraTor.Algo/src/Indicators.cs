namespace BelraTor.Algo;

/// <summary>
/// Technical indicators, computed over the content of the Bars object the
/// script was given. A script can compute its own over the series they give back.
///
/// Every series caches its values and recomputes them when the bars are
/// reloaded or a new bar arrives.
/// </summary>
public sealed class Indicators
{
    private readonly Bars _bars;

    internal Indicators(Bars bars) => _bars = bars;

    /// <summary>Simple moving average: the mean over the last <paramref name="period"/> values.</summary>
    public DataSeries Sma(DataSeries source, int period)
    {
        // A period below 1 is treated as 1 here and in every other series.
        var p = Math.Max(1, period);
        return new Cached(_bars, source, (self, i) =>
        {
            // Leading NaN values of the source are skipped, so an average of another indicator
            // starts where that one starts.
            var first = First(source);
            // Period 3 over a source valid from index 0 gives its first value at index 2.
            if (i < first + p - 1) return double.NaN;
            double sum = 0;
            for (var k = i - p + 1; k <= i; k++) sum += source[k];
            return sum / p;
        });
    }

    /// <summary>Exponential moving average, seeded with the SMA of the first <paramref name="period"/> values.</summary>
    public DataSeries Ema(DataSeries source, int period) => Smoothed(source, period, 2.0 / (Math.Max(1, period) + 1));

    /// <summary>Wilder's smoothing: the average RSI and ATR are built from.</summary>
    public DataSeries Wilder(DataSeries source, int period) => Smoothed(source, period, 1.0 / Math.Max(1, period));

    /// <summary>Relative strength index in 0..100, from Wilder's smoothing of both directions.</summary>
    public DataSeries Rsi(DataSeries source, int period)
    {
        // NaN at index 0 and wherever the previous value is NaN, so the smoothing starts after
        // them.
        var gains = new Cached(_bars, source, (_, i) => i == 0 || double.IsNaN(source[i - 1]) ? double.NaN
            : Math.Max(0, source[i] - source[i - 1]));
        var losses = new Cached(_bars, source, (_, i) => i == 0 || double.IsNaN(source[i - 1]) ? double.NaN
            : Math.Max(0, source[i - 1] - source[i]));
        var avgGain = Wilder(gains, period);
        var avgLoss = Wilder(losses, period);
        return new Cached(_bars, source, (_, i) =>
        {
            var g = avgGain[i];
            var l = avgLoss[i];
            if (double.IsNaN(g) || double.IsNaN(l)) return double.NaN;
            // Gains averaging 2 and losses averaging 1 give 100 - 100 / 3, about 66.67.
            if (l != 0) return 100 - 100 / (1 + g / l);
            return g == 0 ? 50 : 100;                    // no movement at all → 50, rises only → 100
        });
    }

    /// <summary>True range: the largest gap between High and Low, or to the previous Close.</summary>
    public DataSeries TrueRange() => new Cached(_bars, _bars.Close, (_, i) =>
        i == 0 ? double.NaN
            : Math.Max(_bars.High[i] - _bars.Low[i], Math.Max(Math.Abs(_bars.High[i] - _bars.Close[i - 1]),
                Math.Abs(_bars.Low[i] - _bars.Close[i - 1]))));

    /// <summary>Average true range: Wilder's smoothing of the true range.</summary>
    public DataSeries Atr(int period) => Wilder(TrueRange(), period);

    /// <summary>Highest value of the last <paramref name="period"/> values, NaN before that many.</summary>
    public DataSeries Highest(DataSeries source, int period) => Extreme(source, period, true);

    /// <summary>Lowest value of the last <paramref name="period"/> values, NaN before that many.</summary>
    public DataSeries Lowest(DataSeries source, int period) => Extreme(source, period, false);

    /// <summary>Population standard deviation over the last <paramref name="period"/> values.</summary>
    public DataSeries StdDev(DataSeries source, int period)
    {
        var p = Math.Max(1, period);
        // The same period after clamping, so the mean and the loop below cover the same values.
        DataSeries mean = Sma(source, p);
        return new Cached(_bars, source, (_, i) =>
        {
            var m = mean[i];
            if (double.IsNaN(m)) return double.NaN;
            double sum = 0;
            for (var k = i - p + 1; k <= i; k++) { var d = source[k] - m; sum += d * d; }
            // Population deviation divides by p, not p - 1.
            return Math.Sqrt(sum / p);
        });
    }

    /// <summary>
    /// A NaN in any of the four values makes both tests false. Touching on the previous bar and
    /// passing on this one counts as a cross.
    /// </summary>
    public static bool CrossedAbove(DataSeries a, DataSeries b, int index)
        => index > 0 && a[index - 1] <= b[index - 1] && a[index] > b[index];

    public static bool CrossedBelow(DataSeries a, DataSeries b, int index)
        => index > 0 && a[index - 1] >= b[index - 1] && a[index] < b[index];

    /// <summary>
    /// Period 9 with EMA gives alpha 0.2, and with Wilder gives alpha 1/9.
    /// </summary>
    private DataSeries Smoothed(DataSeries source, int period, double alpha)
    {
        var p = Math.Max(1, period);
        return new Cached(_bars, source, (self, i) =>
        {
            var first = First(source);
            var start = first + p - 1;
            if (i < start) return double.NaN;
            if (i == start)              // seeded with the plain mean of the first p values
            {
                double sum = 0;
                for (var k = first; k <= start; k++) sum += source[k];
                return sum / p;
            }
            // Get fills values in index order, so the previous value is already cached and not
            // recomputed.
            var prev = self.Value(i - 1);
            return prev + alpha * (source[i] - prev);
        });
    }

    private DataSeries Extreme(DataSeries source, int period, bool max)
    {
        var p = Math.Max(1, period);
        return new Cached(_bars, source, (_, i) =>
        {
            if (i < First(source) + p - 1) return double.NaN;
            var value = source[i];
            // Stops before i because the value already starts at source[i].
            for (var k = i - p + 1; k < i; k++)
                value = max ? Math.Max(value, source[k]) : Math.Min(value, source[k]);
            return value;
        });
    }

    private static int First(DataSeries source)
    {
        for (var i = 0; i < source.Count; i++) if (!double.IsNaN(source[i])) return i;
        // An all-NaN source returns Count, so every index falls before the start and is NaN.
        return source.Count;
    }

    /// <summary>An indicator result held as a list grown to the length of the Bars object it was computed over.</summary>
    private sealed class Cached : DataSeries
    {
        private readonly Bars _bars;
        private readonly DataSeries _source;
        private readonly Func<Cached, int, double> _compute;
        private readonly List<double> _values;
        private long _revision;
        private long _loadRevision;
        private int _countAtRevision;

        public Cached(Bars bars, DataSeries source, Func<Cached, int, double> compute)
        {
            _bars = bars;
            _source = source;
            _compute = compute;
            _values = new List<double>();
            // -1 means no revision has been seen yet, so the first read starts from empty.
            _revision = -1;
            _loadRevision = -1;
        }

        /// <summary>
        /// Follows the source, so the series grows as the source grows.
        /// </summary>
        public override int Count => _source.Count;

        public double Value(int index)
        {
            if (index < 0 || index >= Count) return double.NaN;
            return Get(index);
        }

        protected override double Get(int index)
        {
            // A reload invalidates everything, because old indexes may no longer refer to the same
            // bars.
            if (_bars.LoadRevision != _loadRevision)
            {
                _values.Clear();
                _loadRevision = _bars.LoadRevision;
            }
            else if (_bars.Revision != _revision && _values.Count > 0)
            {
                // The bars changed: the value of what was the last bar is
                // computed again, together with everything after it.
                var keep = Math.Max(0, Math.Min(_values.Count, _countAtRevision - 1));
                // Computed last time with 100 bars, keep is 99, so index 99 and everything after
                // it are computed again.
                _values.RemoveRange(keep, _values.Count - keep);
            }

            _revision = _bars.Revision;
            _countAtRevision = Count;
            // Indexes before the one asked for are filled too, because a value may depend on
            // earlier ones.
            for (var i = _values.Count; i <= index; i++)
                _values.Add(_compute(this, i));
            return _values[index];
        }
    }
}
