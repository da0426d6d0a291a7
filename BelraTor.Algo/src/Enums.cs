namespace BelraTor.Algo;

/// <summary>The side of a trade. Buy travels as side 0, Sell as 1.</summary>
public enum TradeType
{
    Buy,
    Sell
}

/// <summary>The kind of a pending order. Limit travels as kind 0, Stop as 1.</summary>
public enum OrderKind
{
    Limit,
    Stop
}

/// <summary>How an output is drawn; its name travels in OutputMeta.Style.</summary>
public enum PlotStyle
{
    Line,
    Histogram,
    Dots,
    Connect,
    ArrowUp,
    ArrowDown
}
