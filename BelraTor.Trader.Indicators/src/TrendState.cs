/*
 * Immutable record grouping trend signals, their statistics, asset kind and named frame entries,
 * with an accessor for the last signal.
 */
using System.Collections.Generic;

namespace BelraTor.Trader.Indicators;

public sealed record TrendState(
    IReadOnlyList<TrendSignal> Signals,
    TrendStats Stats,
    AssetKind Asset,
    IReadOnlyList<(string Name, int Direction, int y)> Frames,
    int Dominant,
    bool NoSignalsHere,
    int Digits,
    int AlertsMode)
{
    /// <summary>
    /// Null when Signals is empty; otherwise the final element, read with an index from the end.
    /// </summary>
    public TrendSignal? Latest => Signals.Count > 0 ? Signals[^1] : null;
}
