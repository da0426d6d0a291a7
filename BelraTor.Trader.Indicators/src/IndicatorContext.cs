namespace BelraTor.Trader.Indicators;

/// <summary>The instrument an indicator is drawn for.</summary>
public sealed class SymbolSpec
{
    public string Name { get; init; } = string.Empty;
    public string Path { get; init; } = string.Empty;
    public int Digits { get; init; }
    public long TickSize { get; init; } = 1;
}

/// <summary>
/// What the chart tells an indicator's annotations: its timeframe, the server time, language,
/// symbol and the bars of other timeframes. Revision changes whenever any of it changes.
/// </summary>
public sealed class IndicatorContext
{
    public int TimeframeSeconds { get; init; }
    public long NowSec { get; init; }
    public bool Arabic { get; init; }
    public SymbolSpec Symbol { get; init; } = new();

    /// <summary>The bars of the timeframe with the given seconds, or null when not ready.</summary>
    public Func<int, BarData?> Frame { get; init; } = _ => null;
    public long Revision { get; init; }
}
