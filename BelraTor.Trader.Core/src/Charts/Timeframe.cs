/*
 * Defines the fixed set of chart timeframes and maps any Unix-second moment to the opening moment
 * of its bar. Fixed frames align to multiples of their length, weeks to Monday, and months to
 * groups of calendar months. SourceSeconds is the supplier bar length each frame is built from.
 */
namespace BelraTor.Trader.Core.Charts;
/// How a timeframe is built from the supplier's bars.
public enum TimeframeKind { Fixed, Week, Month, Standard = Fixed }
/// A chart timeframe.
public sealed record Timeframe(string Name, int Seconds, int SourceSeconds, TimeframeKind Kind, int Months = 0) {
  public static readonly Timeframe M1 = new("M1", 60, 60, TimeframeKind.Fixed), M5 = new("M5", 300, 300, TimeframeKind.Fixed);
  /// <summary>
  /// M30 is built from 900-second bars, so each of its bars merges two supplier bars.
  /// </summary>
  public static readonly Timeframe M15 = new("M15", 900, 900, TimeframeKind.Fixed), M30 = new("M30", 1800, 900, TimeframeKind.Fixed);
  public static readonly Timeframe H1 = new("H1", 3600, 3600, TimeframeKind.Fixed), H4 = new("H4", 14400, 14400, TimeframeKind.Fixed);
  public static readonly Timeframe D1 = new("D1", 86400, 86400, TimeframeKind.Fixed);
  public static readonly Timeframe W1 = new("W1", 604800, 86400, TimeframeKind.Week);
  public static readonly Timeframe MN = new("MN", 2592000, 86400, TimeframeKind.Month, 1), MN3 = new("MN3", 30 * 86400 * 3, 86400, TimeframeKind.Month, 3);
  public static readonly Timeframe MN6 = new("MN6", 180 * 86400, 86400, TimeframeKind.Month, 6), MN12 = new("MN12", 365 * 86400, 86400, TimeframeKind.Month, 12);

  public static IReadOnlyList<Timeframe> All { get; } = [M1, M5, M15, M30, H1, H4, D1, W1, MN, MN3, MN6, MN12];
  /// <summary>
  /// Matching is exact and case-sensitive, and unknown names give H1.
  /// </summary>
  public static Timeframe Parse(string name) => All.FirstOrDefault(t => t.Name == name) ?? H1;
  /// How many supplier bars to load to cover this many of our bars.
  public int SourceCount(int bars) => Kind == TimeframeKind.Month ? 5000
    : Kind == TimeframeKind.Week ? 5000 : Math.Min(5000, bars * (Seconds / SourceSeconds));
  /// The bar a moment falls in, keyed by the bar's opening moment (UTC).
  public long BarStart(long timeSec) {
    switch (Kind) {
      case TimeframeKind.Week:
        // Shifting by three days before flooring lines weeks up with Monday, since time 0 fell on
        // a Thursday; time 0 maps to -259200.
        return timeSec + 3 * 86400 - Mod(timeSec + 3 * 86400, Seconds) - 3 * 86400; // Monday start
      case TimeframeKind.Month:
        DateTime d = DateTimeOffset.FromUnixTimeSeconds(timeSec).UtcDateTime;
        // Months are grouped from January in blocks of Months, so MN3 puts a May moment on April
        // 1. Math.Max guards a zero Months.
        int first = ((d.Month - 1) / Math.Max(1, Months)) * Math.Max(1, Months) + 1;
        return new DateTimeOffset(d.Year, first, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds();
      default:
        return timeSec - Mod(timeSec, Seconds);
    }
  }
  /// <summary>
  /// Keeps the remainder non-negative so negative moments floor downward: Mod(-10, 60) is 50,
  /// giving bar start -60.
  /// </summary>
  static long Mod(long a, long b) => (a % b + b) % b;
  /// The next bar's opening moment.
  public long NextBarStart(long start) => Kind == TimeframeKind.Month
    ? DateTimeOffset.FromUnixTimeSeconds(start).AddMonths(Months).ToUnixTimeSeconds() : start + Seconds;
  public override string ToString() => Name;
}
