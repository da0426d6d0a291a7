using System.Windows;

namespace BelraTor.Trader.Windows.Chart;

/// <summary>
/// An image drawn over the chart inside <see cref="Rect"/>; File is the image's path.
/// </summary>
public sealed record ImageShape(Rect Rect, string File, double Opacity = 1.0);
