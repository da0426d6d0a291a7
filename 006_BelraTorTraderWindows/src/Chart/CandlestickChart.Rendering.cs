using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using BelraTor.Trader.Indicators;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Chart;

/// <summary>A single candle: its X position, open/high/low/close values and direction.</summary>
public readonly record struct CandleShape(double X, double Open, double High, double Low, double Close, bool Up);

/// <summary>A stroked polyline through the points given by <c>Xs</c> and <c>Ys</c>.</summary>
public sealed record PolylineShape(double[] Xs, double[] Ys, Color Color, double Width, bool Dashed = false);

/// <summary>Histogram bars from the zero line to each top, each <c>BarWidth</c> wide, colored up or down.</summary>
public sealed record HistogramShape(double[] Xs, double[] Tops, double Zero, double BarWidth, Color Up, Color Down);

/// <summary>A horizontal chart level with optional label and axis text.</summary>
public sealed record LevelShape(double Y, Color Color, bool Dashed, string? Label, string? AxisText,
    LineTarget Target = LineTarget.None, long Id = 0, double Width = 1.0, bool Ghost = false);
