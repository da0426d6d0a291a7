using System.Windows.Media;

namespace BelraTor.Trader.Windows.Chart;

/// <summary>
/// A straight line between two points in the chart's own coordinate space.
/// </summary>
public sealed record SegmentShape(
    double X1,
    double Y1,
    double X2,
    double Y2,
    Color Color,
    double Width = 1,
    bool Dashed = false);
