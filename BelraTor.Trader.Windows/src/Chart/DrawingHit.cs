using System.Windows;

namespace BelraTor.Trader.Windows.Chart;

/// <summary>
/// A drawing's geometry plus its id, so the pointer's hit-test can tell which
/// object is hovered. <paramref name="Closed"/> marks a closed region; <paramref name="Box"/>
/// is the bounding rect.
/// </summary>
public sealed record DrawingHit(string Id, Point[] Points, bool Closed, Rect Box);
