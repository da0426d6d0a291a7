/*
 * Re-reads a changed span of history in chunks through the read callback and merges the bars into
 * the series. Any part inside the forming bar, or left after a failed read, goes to the defer
 * callback. stillCurrent is checked around each await so a stale request stops.
 */
using BelraTor.Contracts.Client.V1;
namespace BelraTor.Trader.Core.Charts;
/// Applies corrections into closed bars only.
public static class HistoryCorrection {
  /// Closed bars replace their place. The forming bar is never touched.
  public static Task<(int Replaced, int Added)> ApplyAsync(BarSeries series, HistoryChanged change, long nowSec,
    Func<bool> stillCurrent, Func<int, long, Task<IReadOnlyList<Bar>?>> read) =>
      ApplyAsync(series, change, nowSec, stillCurrent, read, (_, _, _, _) => { });

  public static async Task<(int Replaced, int Added)> ApplyAsync(BarSeries series, HistoryChanged change, long nowSec,
    Func<bool> stillCurrent, Func<int, long, Task<IReadOnlyList<Bar>?>> read, Action<long, long, long, bool> defer) {
    Timeframe frame = series.Timeframe;
    // A change for another source timeframe, or an empty or inverted span, does nothing.
    if (!stillCurrent() || frame.SourceSeconds != change.TimeframeSec || change.FromSec < 0 || change.ToSec <= change.FromSec) return (0, 0);

    long formingStart = frame.BarStart(nowSec);
    long to = Math.Min(change.ToSec, formingStart);
    // Any part reaching into the forming bar is deferred until the next bar opens. With H1 and
    // nowSec 10000, formingStart is 7200 and the deferral runs at 10800.
    if (change.ToSec > formingStart) defer(Math.Max(change.FromSec, formingStart), change.ToSec, frame.NextBarStart(formingStart), true);
    long floor = Math.Max(0, to - 5000L * frame.SourceSeconds);
    long firstAlignedStart = frame.BarStart(floor);
    long firstLoaded = series.Count > 0 ? series[0].Time : firstAlignedStart == floor ? firstAlignedStart : frame.NextBarStart(firstAlignedStart);
    long from = Math.Max(change.FromSec, firstLoaded);
    if (from >= to) return (0, 0);
    from = frame.BarStart(from);
    to = frame.NextBarStart(frame.BarStart(to - 1));

    int replaced = 0, added = 0;
    while (from < to && stillCurrent()) {
      // Each chunk spans at most 5000 source bars and ends on a bar boundary.
      long end = Math.Min(to, frame.BarStart(from + 5000L * frame.SourceSeconds));
      int count = checked((int)((end - from) / frame.SourceSeconds));
      IReadOnlyList<Bar>? bars = await read(count, end);
      if (!stillCurrent()) break;
      // A failed read defers the rest of the span, to be retried three seconds later.
      if (bars is null) { defer(from, to, nowSec + 3, false); break; }
      (int r, int a) = series.Merge(bars.Where(b => b.TimeSec >= from && b.TimeSec < end), true);
      replaced += r; added += a; from = end;
    }
    return (replaced, added);
  }
}
