using System.Windows;
using System.Windows.Media;

namespace BelraTor.Trader.Windows.Chart;

/// <summary>
/// Display geometry for a chart: a filled, stroked rectangle.
/// </summary>
public sealed record RectShape(Rect Rect, Color Fill, Color Stroke);

/// <summary>
/// Geometry for a rounded candle body: filled, with an optional thin stroke.
/// </summary>
public sealed record BoxShape(Rect Rect, Color Fill, Color? Stroke, double Radius = 3.0);

/// <summary>
/// a tap-able rectangle ↔ the indicator it's part of ↔ the action it stands for, with its help line.
/// </summary>
public sealed record ActionHit(Rect Box, int Indicator, string Action, string Tip);

/// <summary>A text tag on the price or time axis at an axis pixel.</summary>
public sealed record AxisTag(
    double Position,      // price pixel (right tag) / time pixel (bottom tag)
    string Text,
    Color Background,
    Color Foreground,
    bool Pinned = false);

/// <summary>One shared pane: its pixel band and title line.</summary>
public sealed record PaneShape(double Top, double Height, string Title);

// One entry/exit mark at a pixel position.
public readonly record struct MarkShape(double X, double Y, Color Color, MarkKind Kind);

/// <summary>
/// a closed polygon around new highs/lows. The record's synthesized structural Equals
/// compares the points array by reference.
/// </summary>
public sealed record FillShape(Point[] Points, Color Color);
