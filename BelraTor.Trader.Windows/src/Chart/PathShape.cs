using System.Windows;
using System.Windows.Media;
using BelraTor.Trader.Core.Charts;

namespace BelraTor.Trader.Windows.Chart;

/// <summary>
/// A polyline or polygon drawn in the chart's own coordinate space.
/// <see cref="Closed"/> marks the path as closed rather than an open curve.
/// </summary>
public sealed record PathShape(
    Point[] Points,
    bool Closed,
    Color Stroke,
    double Width,
    LineStyle Dash = LineStyle.Solid,
    Color? Fill = null);
