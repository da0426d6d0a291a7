namespace BelraTor.Trader.Windows.Chart;

using System.Collections;
using BelraTor.Trader.Core.Charts;

/// <summary>
/// Buckets volume by price into fixed-width rows.
/// </summary>
public sealed record VolumeProfile(
    long Low,
    long RowSize,
    long[] Rows,
    int Poc,
    int ValueLow,
    int ValueHigh)
{
    /// <summary>Where row <paramref name="row"/> starts in ticks.</summary>
    public long RowLow(int row) => Low + row * RowSize;

    /// <param name="valuePercent">How much of the volume the value area holds.</param>
    public static VolumeProfile Build(
        IReadOnlyList<(long High, long Low, long Volume)> bars,
        long low,
        long high,
        int rows,
        int valuePercent = 70)
    {
        rows = Math.Max(1, rows);
        // The row height is rounded so the high price always lands inside the last row. For
        // example, a range of 10 over 4 rows gives (10+4)/4 = 3, so the rows cover 12 ticks.
        long size = Math.Max(1, (high - low + rows) / rows);
        long[] buckets = new long[rows];

        foreach (var (h, l, volume) in bars)
        {
            long range = h - l;
            // Bars outside low..high are clamped into the edge rows, not dropped.
            int first = (int)Math.Clamp((l - low) / size, 0, rows - 1);
            int last = (int)Math.Clamp((h - low) / size, 0, rows - 1);

            // A flat bar or one inside a single row puts all its volume in that row.
            if (range <= 0 || first == last)
            {
                buckets[first] += volume;
                continue;
            }

            // spread the volume by overlap; the last row takes the rounding remainder
            long placed = 0;
            for (int row = first; row <= last; row++)
            {
                long rowLow = Math.Max(l, low + row * size);
                long rowHigh = Math.Min(h, low + (row + 1) * size);
                // Int128 keeps volume × overlap from overflowing. Giving the last row the
                // remainder makes the bar's shares add up exactly to its volume.
                long share = row == last
                    ? volume - placed
                    : (long)((Int128)volume * Math.Max(0, rowHigh - rowLow) / range);
                buckets[row] += share;
                placed += share;
            }
        }

        int poc = 0;
        for (int row = 1; row < rows; row++)
        {
            // Strict greater-than means that on a tie the lowest row stays the POC.
            if (buckets[row] > buckets[poc])
            {
                poc = row;
            }
        }

        long total = buckets.Sum();

        // the value area grows outward from the POC, taking whichever side is heavier
        int valueLow = poc, valueHigh = poc;
        long held = buckets[poc];
        while ((Int128)held * 100 < (Int128)total * valuePercent
            && (valueLow > 0 || valueHigh < rows - 1))
        {
            // A missing side reads as -1, so it never beats an existing row. On equal volume the
            // area grows upward.
            long below = valueLow > 0 ? buckets[valueLow - 1] : -1;
            long above = valueHigh < rows - 1 ? buckets[valueHigh + 1] : -1;
            if (above >= below)
            {
                valueHigh++;
                held += above;
            }
            else
            {
                valueLow--;
                held += below;
            }
        }

        return new VolumeProfile(low, size, buckets, poc, valueLow, valueHigh);
    }
}

/// <summary>
/// Lets the profile build read a <see cref="BarSeries"/> without copying its columns.
/// </summary>
internal sealed class BarView(BarSeries series) : IReadOnlyList<(long High, long Low, long Volume)>
{
    public int Count => series.Count;

    public (long High, long Low, long Volume) this[int index] =>
        (series[index].High, series[index].Low, series[index].Volume);

    public IEnumerator<(long High, long Low, long Volume)> GetEnumerator()
    {
        for (int i = 0; i < series.Count; i++)
        {
            yield return this[i];
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
