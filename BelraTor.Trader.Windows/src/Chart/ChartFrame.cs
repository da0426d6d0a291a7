/*
 * Describes one drawn chart frame: its sizes, its colour palette and the lists of shapes in
 * element coordinates that the control draws and tests the pointer against. ChartPalette supplies
 * a dark and a light theme. With lays a user's colour set over a theme, keeping the theme's colour
 * wherever a user value does not parse.
 */
using System.Collections.Generic;
using System.Windows;

namespace BelraTor.Trader.Windows.Chart;

public sealed record TradeMarkShape(double X, double Y, bool Buy, System.Windows.Media.Color Color, string Tip);

public sealed record TooltipShape(double X, double Y, string Text);

public sealed record ChartPalette(
    System.Windows.Media.Color Background,
    System.Windows.Media.Color Grid,
    System.Windows.Media.Color Axis,
    System.Windows.Media.Color Text,
    System.Windows.Media.Color Up,
    System.Windows.Media.Color Down,
    System.Windows.Media.Color LineChart,
    System.Windows.Media.Color Bid,
    System.Windows.Media.Color Ask,
    System.Windows.Media.Color Buy,
    System.Windows.Media.Color Sell,
    System.Windows.Media.Color StopLoss,
    System.Windows.Media.Color TakeProfit,
    System.Windows.Media.Color Crosshair,
    System.Windows.Media.Color Alert,
    System.Windows.Media.Color Selection)
{
/// <summary>
/// Not a constructor parameter, so both themes get this colour unless an initializer or With
/// replaces it.
/// </summary>
public System.Windows.Media.Color Volumes { get; init; } = ChartColors.Parse("#3DBE6B");

/// <summary>
/// The sixteen arguments follow the constructor's order, from Background to Selection.
/// </summary>
public static readonly ChartPalette Dark = new(
    ChartColors.Parse("#121417"), ChartColors.Parse("#1F2327"), ChartColors.Parse("#32373E"), ChartColors.Parse("#9AA1AA"),
    ChartColors.Parse("#26A65B"), ChartColors.Parse("#E5483D"), ChartColors.Parse("#4AA3EF"), ChartColors.Parse("#8A929B"),
    ChartColors.Parse("#E5483D"), ChartColors.Parse("#2F86EB"), ChartColors.Parse("#E5483D"), ChartColors.Parse("#F0554A"),
    ChartColors.Parse("#3DBE6B"), ChartColors.Parse("#7C848D"), ChartColors.Parse("#F5A623"), ChartColors.Parse("#19A57F"));

public static readonly ChartPalette Light = new(
    ChartColors.Parse("#FFFFFF"), ChartColors.Parse("#EEF0F3"), ChartColors.Parse("#D3D8DE"), ChartColors.Parse("#59616B"),
    ChartColors.Parse("#1A8F4A"), ChartColors.Parse("#D2352B"), ChartColors.Parse("#2A7FCC"), ChartColors.Parse("#8A929B"),
    ChartColors.Parse("#D2352B"), ChartColors.Parse("#1766C2"), ChartColors.Parse("#C9362C"), ChartColors.Parse("#D2352B"),
    ChartColors.Parse("#1A8F4A"), ChartColors.Parse("#959CA5"), ChartColors.Parse("#C77C00"), ChartColors.Parse("#13886A"));

/// <summary>
/// No colour set means the theme is used unchanged.
/// </summary>
public ChartPalette With(BelraTor.Trader.Core.ChartColorSet? colors)
{
    if (colors is null) return this;
    // The foreground is parsed once and drives both the text and the axis. The axis takes alpha
    // 110 of 255, about 43% opaque.
    System.Windows.Media.Color? foreground = ChartColors.TryParse(colors.Foreground);
    // with copies the palette. Stop loss, take profit, crosshair, alert and selection are not
    // listed, so they always keep the theme's colours.
    return this with
    {
        Background = OrTheme(colors.Background, Background),
        Text = foreground ?? Text,
        Axis = foreground.HasValue ? ChartColors.WithAlpha(foreground.Value, 110) : Axis,
        Grid = OrTheme(colors.Grid, Grid),
        Up = OrTheme(colors.Up, Up),
        Down = OrTheme(colors.Down, Down),
        LineChart = OrTheme(colors.Line, LineChart),
        Bid = OrTheme(colors.Bid, Bid),
        Ask = OrTheme(colors.Ask, Ask),
        Volumes = OrTheme(colors.Volumes, Volumes),
        Buy = OrTheme(colors.Buy, Buy),
        Sell = OrTheme(colors.Sell, Sell),
    };
}

/// <summary>
/// Any hex that TryParse rejects yields the theme colour.
/// </summary>
internal static System.Windows.Media.Color OrTheme(string hex, System.Windows.Media.Color theme)
    => ChartColors.TryParse(hex).GetValueOrDefault(theme);
}

/// <summary>
/// Sizes are required at creation. Each shape list is get-only and starts empty, so it is filled
/// with Add and never replaced.
/// </summary>
public sealed class ChartFrame {
public required double Width { get; init; }
public required double Height { get; init; }
public required double PlotWidth { get; init; }
public required ChartPalette Palette { get; init; }
public BelraTor.Trader.Core.ChartStyle Style { get; init; }
public double BarWidth { get; init; }
public bool ShowGrid { get; init; }
public List<PaneShape> Panes { get; } = new();
public List<double> GridYs { get; } = new();
public List<double> GridXs { get; } = new();
public List<CandleShape> Candles { get; } = new();
public List<MarkShape> Marks { get; } = new();
public List<FillShape> Fills { get; } = new();
public List<PolylineShape> Lines { get; } = new();
public List<HistogramShape> Histograms { get; } = new();
/// <summary>
/// ChartControl reads the label spots at the same index as these levels, so the order here carries
/// through hit testing.
/// </summary>
public List<LevelShape> Levels { get; } = new();
public List<SegmentShape> Segments { get; } = new();
public List<RectShape> Rects { get; } = new();
public List<BoxShape> Boxes { get; } = new();
public List<ActionHit> ActionHits { get; } = new();
public List<TextShape> Texts { get; } = new();
public List<AxisTag> PriceTags { get; } = new();
public List<AxisTag> TimeTags { get; } = new();
public List<System.Windows.Point> Handles { get; } = new();
public List<TradeMarkShape> TradeMarks { get; } = new();
public TooltipShape? Tooltip { get; set; }
public List<(System.Windows.Rect Rect, string Action)> PositionButtons { get; } = new();
public List<(string Who, System.Windows.Rect Rect)> Reserved { get; } = new();
public List<(System.Windows.Rect Rect, string Text)> Details { get; } = new();
public List<ImageShape> Images { get; } = new();
public List<PathShape> Paths { get; } = new();
public List<DrawingHit> DrawingHits { get; } = new();
public Dictionary<string, System.Windows.Point[]> DrawingAnchors { get; } = new();
public List<(double X1, double Y1, double X2, double Y2, string Tip)> TradeLines { get; } = new();
/// <summary>
/// Without a mapper no price can be read, and ChartControl then skips the price menu.
/// </summary>
public ChartMapper? Mapper { get; init; }
/// <summary>The plot, above the time axis and left of the price axis.</summary>
public Rect PlotArea => new(0, 0, PlotWidth, Math.Max(0, Height - ChartFrameBuilder.TimeAxisHeight));
}
