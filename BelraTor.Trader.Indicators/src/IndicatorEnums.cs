/*
 * Enumerations for plot style, label position, signal side and exit reason, asset class and
 * indicator grouping.
 */
namespace BelraTor.Trader.Indicators;

public enum Plot
{
    Line, Histogram, Dots, MarkerUp, MarkerDown, Connect,

    // Older names of the same plots.
    Arrow = Dots, ArrowUp = MarkerUp, ArrowDown = MarkerDown, DotsAtHigh = MarkerUp, DotsAtLow = MarkerDown,
    Section = Connect, SegmentedLine = Connect,
}

public enum LabelPlace { Right, Start }

public enum SignalSide { Buy, Sell }
public enum SignalExit { Open, Stop, Breakeven, Target3, Reversed }

public enum AssetKind { Forex, Gold, Oil, Indices, Stocks, Crypto }

public enum IndicatorGroup { Trend, Momentum, Volatility, Volume, WilliamsAndLevels }
