using BelraTor.Contracts.Client.V1;

namespace BelraTor.Trader.Core.Charts;

/// <summary>Tick-sourced bars aggregated into one timeframe. Bar Time is the inclusive bar
/// start in epoch seconds.</summary>
public sealed class BarSeries
{
    /// <summary>
    /// Kept ascending by Time with one bar per bucket; Find, IndexOf and the seam checks below rely
    /// on that order.
    /// </summary>
    private readonly List<ChartBar> _bars = [];

    public BarSeries(Timeframe timeframe) => Timeframe = timeframe;

    public Timeframe Timeframe { get; }
    public int Count => _bars.Count;
    public ChartBar this[int index] => _bars[index];
    /// <summary>Every OHLC/volume mutation, including the current candle developing on
    /// latest ticks.</summary>
    public long Revision { get; private set; }
    /// <summary>Changes only when bars are added, removed or reordered. Live ticks usually
    /// change only the right-edge candle, so shape subscribers can skip those updates
    /// while Revision still tracks the mutable current bar.</summary>
    public long ShapeRevision { get; private set; }
    /// <summary>Increments when history is rebuilt or bars are inserted into it (Load, Prepend,
    /// Merge). Mirrors keyed on this axis rebuild then, and otherwise extend just the bars
    /// appended by live ticks.</summary>
    public long LoadRevision { get; private set; }

    public IReadOnlyList<ChartBar> Bars => _bars;

    public void Load(IEnumerable<Bar> source)
    {
        // A load replaces everything, so all three revisions bump even when the source is empty.
        _bars.Clear();
        foreach (var b in Aggregate(Timeframe, source)) _bars.Add(b);
        Revision++;
        ShapeRevision++;
        LoadRevision++;
    }

    /// <summary>Prepend older source bars (chunked backfill): raw bars strictly before
    /// <paramref name="beforeSec"/> are aggregated and merged in front of the held history.
    /// Returns the number of new bars added.</summary>
    public int Prepend(IEnumerable<Bar> source, long beforeSec)
    {
        var older = Aggregate(Timeframe, source.Where(b => b.TimeSec < beforeSec));
        if (older.Count == 0) return 0;
        if (_bars.Count == 0)
        {
            _bars.AddRange(older); Revision++; ShapeRevision++; LoadRevision++;
            return older.Count;
        }
        // Older buckets after the held first bar would duplicate held history. Only a bucket equal
        // to the first bar survives, for the seam merge below.
        older.RemoveAll(b => b.Time > _bars[0].Time);
        // Re-merge the seam bar if an older chunk ended mid-bucket of the same timeframe.
        if (older.Count > 0 && older[^1].Time == _bars[0].Time)
        {
            var late = older[^1];
            var first = _bars[0];
            // The older half of the bucket supplies its open; the held bar keeps its close, since
            // its ticks came later.
            first.Open = late.Open;
            first.High = Math.Max(first.High, late.High);
            first.Low = Math.Min(first.Low, late.Low);
            first.Volume += late.Volume;
            _bars[0] = first;
            older.RemoveAt(older.Count - 1);
        }
        _bars.InsertRange(0, older);
        Revision++;
        ShapeRevision++;
        LoadRevision++;
        return older.Count;
    }

    /// <summary>Merge a chunk of source bars that overlaps already-held history. When the
    /// timeframe aggregates several source bars, the chunk's first bucket may be partial and
    /// is dropped unless the chunk starts at a bucket boundary.
    /// Existing bars update in place; new buckets insert without disturbing the held prefix.</summary>
    public (int Changed, int Added) Merge(IEnumerable<Bar> source, bool startsAtBucketBoundary = false)
    {
        var incoming = Aggregate(Timeframe, source);
        // Count > 1 keeps a lone bucket even if it may be partial. When source and chart seconds
        // match, every bucket is whole.
        if (!startsAtBucketBoundary && incoming.Count > 1 && Timeframe.SourceSeconds != Timeframe.Seconds)
            incoming.RemoveAt(0);
        if (incoming.Count == 0) return (0, 0);
        if (_bars.Count == 0)
        {
            _bars.AddRange(incoming); Revision++; ShapeRevision++; LoadRevision++;
            return (0, incoming.Count);
        }
        var changed = 0; var added = 0;
        foreach (var bar in incoming)
        {
            var (found, at) = Find(bar.Time);
            if (found)
            {
                // An incoming bar replaces the held one wholesale rather than widening it; an
                // identical bar counts as unchanged.
                if (!SameBar(_bars[at], bar)) { _bars[at] = bar; changed++; }
            }
            else
            {
                _bars.Insert(at, bar);
                added++;
            }
        }
        // Revisions move only on a real change, so an overlap that re-sends known bars leaves
        // mirrors alone.
        if (changed + added > 0)
        {
            Revision++; ShapeRevision++; LoadRevision++;
        }
        return (changed, added);
    }

    private static bool SameBar(ChartBar a, ChartBar b) =>
        a.Open == b.Open && a.High == b.High && a.Low == b.Low && a.Close == b.Close && a.Volume == b.Volume;

    /// <summary>
    /// Binary search; a miss returns the insertion index that keeps the list sorted.
    /// </summary>
    private (bool Found, int Index) Find(long time)
    {
        int lo = 0, hi = _bars.Count - 1;
        while (lo <= hi)
        {
            int mid = (lo + hi) >> 1;
            long midTime = _bars[mid].Time;
            if (midTime == time) return (true, mid);
            if (midTime < time) lo = mid + 1;
            else hi = mid - 1;
        }
        return (false, lo);
    }

    public static List<ChartBar> Aggregate(Timeframe timeframe, IEnumerable<Bar> source)
    {
        var list = new List<ChartBar>();
        // Sorting makes input order irrelevant. Each bar then extends the last bucket or opens a
        // later one; the else-if drops any bucket start that would go backwards.
        foreach (var bar in source.OrderBy(b => b.TimeSec))
        {
            var start = timeframe.BarStart(bar.TimeSec);
            if (list.Count > 0 && list[^1].Time == start)
            {
                var last = list[^1];
                last.High = Math.Max(last.High, bar.High);
                last.Low = Math.Min(last.Low, bar.Low);
                last.Close = bar.Close;
                // Bucket volume is the sum of the source tick volumes.
                last.Volume += bar.TickVolume;
                list[^1] = last;
            }
            else if (list.Count == 0 || start > list[^1].Time)
                list.Add(new ChartBar { Time = start, Open = bar.Open, High = bar.High, Low = bar.Low, Close = bar.Close, Volume = bar.TickVolume });
        }
        return list;
    }

    /// <summary>Develop the current bar from a quote bid.</summary>
    public bool AddTick(long bid, long timeSec)
    {
        var start = Timeframe.BarStart(timeSec);
        if (_bars.Count > 0 && _bars[^1].Time == start)
        {
            var last = _bars[^1];
            last.High = Math.Max(last.High, bid);
            last.Low = Math.Min(last.Low, bid);
            last.Close = bid;
            last.Volume++;
            _bars[^1] = last;
            Revision++;
            return true;
        }
        // A tick older than the current bar cannot reopen history; false tells the caller it was
        // ignored.
        if (_bars.Count > 0 && start < _bars[^1].Time) return false;
        _bars.Add(new ChartBar { Time = start, Open = bid, High = bid, Low = bid, Close = bid, Volume = 1 });
        Revision++; ShapeRevision++;
        return true;
    }

    /// <summary>Index of the bar containing <paramref name="time"/> (clamped).</summary>
    public int IndexOf(long time)
    {
        int lo = 0, hi = _bars.Count - 1;
        while (lo <= hi)
        {
            int mid = (lo + hi) >> 1;
            long t = _bars[mid].Time;
            if (t == time) return mid;
            if (t < time) lo = mid + 1; else hi = mid - 1;
        }
        // Returns the bar whose start is at or before time. Before the first bar gives 0, after
        // the last gives the last index. With starts 0, 60 and 120, time 90 gives 1.
        return Math.Max(0, lo - 1);
    }
}
