namespace BelraTor.Algo;

/// <summary>One candle and when it opened.</summary>
public readonly record struct Bar(DateTime Time, double Open, double High, double Low, double Close, double Volume);

/// <summary>
/// The candles of one symbol and one timeframe. OpenTime(i) is the time bar i
/// opened. The last bar may still be forming.
/// </summary>
public sealed class Bars
{
    private readonly List<long> _time = [];
    private readonly List<double> _open = [], _high = [], _low = [], _close = [], _volume = [];

    internal Bars(string timeframe)
    {
        Timeframe = timeframe;
        Open = new ListSeries(_open);
        High = new ListSeries(_high);
        Low = new ListSeries(_low);
        Close = new ListSeries(_close);
        Volume = new ListSeries(_volume);
        // Median and Typical are computed on each read, so they follow UpdateLast with no extra
        // bookkeeping.
        Median = new FuncSeries(this, i => (_high[i] + _low[i]) / 2);
        Typical = new FuncSeries(this, i => (_high[i] + _low[i] + _close[i]) / 3);
    }

    public string Timeframe { get; }
    public int Count => _time.Count;
    public DataSeries Open { get; }
    public DataSeries High { get; }
    public DataSeries Low { get; }
    public DataSeries Close { get; }
    public DataSeries Volume { get; }
    public DataSeries Median { get; }
    public DataSeries Typical { get; }
    /// <summary>
    /// An out of range index gives default(Bar), with every price and the time at zero rather than
    /// NaN.
    /// </summary>
    public Bar this[int index] => index < 0 || index >= Count
        ? default
        : new Bar(OpenTime(index), _open[index], _high[index], _low[index], _close[index], _volume[index]);
    public Bar Last(int back = 0) => this[Count - 1 - back];
    public Bar LastBar => Last();
    /// <summary>
    /// Times are kept as milliseconds since the Unix epoch and are treated as UTC.
    /// </summary>
    public DateTime OpenTime(int index) => index < 0 || index >= Count
        ? default
        : DateTime.UnixEpoch.AddMilliseconds(_time[index]);

    /// <summary>Changes with every change to the bars.</summary>
    internal long Revision { get; private set; }

    /// <summary>Raised only when a replacement removed bars before the last one.</summary>
    internal long LoadRevision { get; private set; }

    internal long TimeMs(int index) => _time[index];

    /// <summary>
    /// Keeps bars [0, from) and appends those. When nothing before the last
    /// bar is removed no LoadRevision is raised.
    /// </summary>
    internal void Replace(int from, IReadOnlyList<(long time, double open, double high, double low, double close, double volume)> bars)
    {
        // from can be past the end or negative. Clamping it makes an out of range value mean
        // append or replace all.
        from = Math.Clamp(from, 0, Count);
        // Replacing only the forming last bar is not a reload. With Count 10, from 9 leaves
        // LoadRevision as it is and from 8 raises it.
        if (from < Count - 1) LoadRevision++;
        Truncate(from);
        foreach (var b in bars) Append(b.time, b.open, b.high, b.low, b.close, b.volume);
        // Revision rises even when nothing was removed or appended.
        Revision++;
    }

    /// <summary>
    /// All six lists grow together. Count reads only _time, so they must stay the same length.
    /// </summary>
    internal void Append(long time, double open, double high, double low, double close, double volume)
    {
        _time.Add(time);
        _open.Add(open);
        _high.Add(high);
        _low.Add(low);
        _close.Add(close);
        _volume.Add(volume);
        Revision++;
    }

    /// <summary>A price tick, the bar it belongs to is still forming.</summary>
    internal void UpdateLast(double price, double volumeAdd)
    {
        // Needs at least one bar, because on an empty Bars i is -1 and the list access throws.
        int i = Count - 1;
        _high[i] = Math.Max(_high[i], price);
        _low[i] = Math.Min(_low[i], price);
        _close[i] = price;
        // volumeAdd is added to the existing volume, so callers pass an increment rather than a
        // total.
        _volume[i] += volumeAdd;
        Revision++;
    }

    private void Truncate(int count)
    {
        // A count at or past the end removes nothing.
        if (count >= Count) return;
        int n = Count - count;
        _time.RemoveRange(count, n);
        _open.RemoveRange(count, n);
        _high.RemoveRange(count, n);
        _low.RemoveRange(count, n);
        _close.RemoveRange(count, n);
        _volume.RemoveRange(count, n);
    }

    private sealed class ListSeries(List<double> list) : DataSeries
    {
        public override int Count => list.Count;
        protected override double Get(int index) => list[index];
    }

    private sealed class FuncSeries(Bars bars, Func<int, double> value) : DataSeries
    {
        public override int Count => bars.Count;
        protected override double Get(int index) => value(index);
    }
}
