using System.Windows.Media;

namespace BelraTor.Trader.Windows.Chart;

/// <summary>
/// A text label drawn in the chart's own coordinate space: X along the bars, Y a price.
/// </summary>
public sealed record TextShape(
    double X,
    double Y,
    string Text,
    Color Color,
    double Size = 11,
    bool Bold = false,
    Color? Backdrop = null,
    bool RightAligned = false,
    string? FontFamily = null);
