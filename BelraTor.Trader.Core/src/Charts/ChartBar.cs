namespace BelraTor.Trader.Core.Charts;

/// <summary>One chart bar: its opening time (epoch seconds), prices in points, and tick volume.
/// A mutable value: callers copy it, change it and write it back.</summary>
public record struct ChartBar
{
    public long Time { get; set; }
    public long Open { get; set; }
    public long High { get; set; }
    public long Low { get; set; }
    public long Close { get; set; }
    public long Volume { get; set; }
}
