/*
 * Maps each chart drawing-tool kind to a small vector picture, written as WPF path markup in a
 * 24-by-24 unit box, and turns it into icon shapes. Six private lists of (kind, path, filled)
 * entries are merged once into a lookup table when the class is first used. Geometry parses a
 * kind's markup on first request and keeps the frozen result. Icon wraps that shared geometry in a
 * new Path element scaled to the requested size. The filled flag decides whether the brush goes to
 * Fill or to Stroke, so a glyph is either a solid silhouette or a line drawing, never both.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using BelraTor.Trader.Core.Charts;

namespace BelraTor.Trader.Windows.Views;

/// <summary>Line-drawing glyphs for the drawing tools, kept as path data.</summary>
public static class DrawingGlyphs
{
    /// <summary>
    /// Reusable circle of radius 1.6 written with relative commands: after an absolute move to the
    /// centre, it steps 1.6 left and draws two half-circle arcs of diameter 3.2, ending where it
    /// began. The same text appears inline after points such as M4 19 in several glyphs below to
    /// mark anchor handles.
    /// </summary>
    private const string Dot = "m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0";

    /// <summary>
    /// A plain square outline from 4 to 20 on both axes; WithoutPicture treats a glyph whose path
    /// text equals this exactly as having no real picture.
    /// </summary>
    public const string Placeholder = "M4 4H20V20H4Z";

    /// <summary>
    /// Smaller version of Dot with radius 1, the same size as the three sample points drawn in the
    /// RegressionChannel glyph.
    /// </summary>
    private const string Speck = "m-1 0a1 1 0 1 0 2 0a1 1 0 1 0 -2 0";

    /// <summary>
    /// A vertical stroke at x 11 with three horizontal prongs at y 6, 12 and 18 reaching to x 21;
    /// several pitchfork glyphs end with this same text.
    /// </summary>
    private const string Tines = "M11 6V18M11 6H21M11 12H21M11 18H21";

    /// <summary>
    /// Built once during static initialization. ToDictionary throws ArgumentException if two lists
    /// name the same kind, which makes the type initializer fail and every member unusable, so each
    /// kind must appear in exactly one list. A kind absent from all lists has no entry, and
    /// IsFilled, Geometry and Icon throw KeyNotFoundException for it.
    /// </summary>
    private static readonly Dictionary<DrawingKind, (string Path, bool Filled)> Glyphs = TrendGlyphs()
        .Concat(FibGannGlyphs()).Concat(PatternGlyphs()).Concat(ForecastGlyphs()).Concat(ShapeGlyphs()).Concat(AnnotationGlyphs())
        .ToDictionary(g => g.Kind, g => (g.Path, g.Filled));

    /// <summary>
    /// Parsed geometries keyed by kind, filled lazily by Geometry and guarded by locking on this
    /// dictionary itself; entries are never removed, so it holds at most one frozen geometry per
    /// kind.
    /// </summary>
    private static readonly Dictionary<DrawingKind, Geometry> Cache = [];

    /// <summary>
    /// Compares the full path text with Placeholder by string equality, so a glyph like
    /// FixedRangeVolumeProfile, which starts with the same square but adds grid lines, is not
    /// reported. The query is evaluated afresh on each enumeration.
    /// </summary>
    public static IEnumerable<DrawingKind> WithoutPicture => Glyphs.Where(g => g.Value.Path == Placeholder).Select(g => g.Key);

    /// <summary>
    /// Line and channel tools. Entries with endpoint handles draw them as Dot circles after an
    /// absolute move: for example, M4 19 followed by the Dot text gives a circle centred at (4,
    /// 19).
    /// </summary>
    private static IEnumerable<(DrawingKind Kind, string Path, bool Filled)> TrendGlyphs() =>
    [
        (DrawingKind.TrendLine, "M5.2 17.8L18.8 6.2M4 19m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0M20 5m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0", false),
        (DrawingKind.Ray, "M5.2 17.8L21 4.4M4 19m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0M17 8.3L21 4.4L20.2 9.6", false),
        (DrawingKind.InfoLine, "M5.2 17.8L10.8 13.2M4 19m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0M12 12m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0M13.5 3H21V10H13.5ZM15.5 5.4H19M15.5 7.6H18", false),
        (DrawingKind.ExtendedLine, "M2 20L5.4 17.3M8.6 14.7L15.4 9.3M18.6 6.7L22 4M7 16m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0M17 8m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0", false),
        (DrawingKind.Segment, "M4 19L20 6M4 19H20M11 19A7 7 0 0 0 9.4 14.6", false),
        (DrawingKind.HorizontalLine, "M3 12H21", false),
        (DrawingKind.HorizontalRay, "M5 12m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0M6.6 12H21M18 9L21 12L18 15", false),
        (DrawingKind.VerticalLine, "M12 3V21", false),
        (DrawingKind.CrossLine, "M3 12H10.4M13.6 12H21M12 3V10.4M12 13.6V21M12 12m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0", false),
        (DrawingKind.ParallelChannel, "M3 14L21 4M3 20L21 10", false),
        (DrawingKind.RegressionChannel, "M3 7.5L21 4.5M3 19.5L21 16.5M3 13.5L21 10.5M7 10.4m-1 0a1 1 0 1 0 2 0a1 1 0 1 0 -2 0M12 14.6m-1 0a1 1 0 1 0 2 0a1 1 0 1 0 -2 0M17 9.6m-1 0a1 1 0 1 0 2 0a1 1 0 1 0 -2 0", false),
        (DrawingKind.FlatTopChannel, "M3 6H21M5 19L19 10M4 20m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0M20 9.4m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0", false),
        (DrawingKind.DisjointChannel, "M3 10L21 4M3 14L21 20M4 9.7m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0M4 14.3m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0", false),
        (DrawingKind.PitchFork, "M3 7L21 3M3 17L21 13M3 12L5 11.5M8 11L10 10.5M13 10L15 9.5M18 9L21 8.3", false),
        (DrawingKind.SchiffPitchFork, "M3 8L21 4M3 18L21 14M3 13L21 9", false),
        (DrawingKind.ModifiedSchiffPitchFork, "M3 19L11 12M11 6V18M11 6H21M11 12H21M11 18H21", false),
        (DrawingKind.InsidePitchFork, "M3 20m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0M3 15.5L11 12M3 18.4V15.5M11 6V18M11 6H21M11 12H21M11 18H21", false),
        (DrawingKind.MedianLine, "M3 20m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0M7 15.5L11 12M4.2 18.9L7 15.5M11 6V18M11 6H21M11 12H21M11 18H21", false),
        (DrawingKind.StandardDeviationChannel, "M3 19L11 12M11 8.5V15.5M11 8.5H21M11 12H21M11 15.5H21M15 4H21M15 20H21", false),
    ];

    /// <summary>
    /// Fibonacci, Gann and volume-profile tools, all drawn as outlines with Filled false, so a
    /// closed figure such as the FixedRangeVolumeProfile square stays hollow in Icon.
    /// </summary>
    private static IEnumerable<(DrawingKind Kind, string Path, bool Filled)> FibGannGlyphs() =>
    [
        (DrawingKind.FibonacciRetracement, "M3 4H21M3 9H21M3 13H21M3 20H21", false),
        (DrawingKind.TrendBasedFibExtension, "M3 19L8 8L13 15M13 5H21M13 10H21M13 15H21", false),
        (DrawingKind.ExpandingFib, "M3 21L21 13M3 16L21 8M3 11L21 3", false),
        (DrawingKind.FibonacciTimeZone, "M4 4V20M6 4V20M9 4V20M13.5 4V20M20 4V20", false),
        (DrawingKind.FibonacciSpeedResistanceFan, "M4 4H20V20M4 20L20 4M4 20L20 11M4 20L13 4M4 20H20M4 4V20", false),
        (DrawingKind.GannBox, "M3 18L6.5 9L10 14M12.5 4V20M15.5 4V20M20.5 4V20", false),
        (DrawingKind.FibCircle, "M9 12a3 3 0 1 0 6 0a3 3 0 1 0 -6 0M6 12a6 6 0 1 0 12 0a6 6 0 1 0 -12 0M3 12a9 9 0 1 0 18 0a9 9 0 1 0 -18 0", false),
        (DrawingKind.FibSpiral, "M9 13A1 1 0 0 1 10 14A2 2 0 0 1 8 16A3 3 0 0 1 5 13A5 5 0 0 1 10 8A8 8 0 0 1 18 16", false),
        (DrawingKind.FibSpeedResistanceArcs, "M4 19A8 8 0 0 1 20 19M7 19A5 5 0 0 1 17 19M10 19A2 2 0 0 1 14 19", false),
        (DrawingKind.GannSquareFixed, "M4 18L20 6M4 18H20.5M10 18A6 6 0 0 0 8.8 14.4M15 18A11 11 0 0 0 12.8 11.4M20 18A16 16 0 0 0 16.8 8.4", false),
        (DrawingKind.GannSquare, "M3 20L19.5 10M3 20L18 4M3 20L21 16M18 4L21 16", false),
        (DrawingKind.GannFan, "M4 20L20 4M4 20L20 9M4 20L20 14M4 20H20", false),
        (DrawingKind.FixedRangeVolumeProfile, "M4 4H20V20H4ZM4 9.5H20M4 14.5H20M9.5 4V20M14.5 4V20", false),
        (DrawingKind.AnchoredVolumeProfile, "M4 4H20V20H4ZM4 20L20 4M12 20A8 8 0 0 0 4 12M20 20A16 16 0 0 0 4 4", false),
        (DrawingKind.AnchoredVwap, "M3 7H21V19H3ZM3 19L21 7M3 13H21M12 7V19M12 19A9 6 0 0 0 3 13", false),
        (DrawingKind.TrendBasedGannFan, "M4 20L20 4M4 20L20 11M4 20L20 16M4 20L11 4M4 20L16 4", false),
        (DrawingKind.TimeBasedGannFan, "M4 20L20 4M4 20H20M4 20V4", false),
        (DrawingKind.PriceBasedGannFan, "M4 4H20V20H4ZM4 20L20 4M4 4L20 20", false),
    ];

    /// <summary>
    /// Chart-pattern and wave tools, mostly zig-zag polylines made of consecutive L segments; none
    /// is filled.
    /// </summary>
    private static IEnumerable<(DrawingKind Kind, string Path, bool Filled)> PatternGlyphs() =>
    [
        (DrawingKind.XabcdPattern, "M3 17L7 6L11 13L16 4L21 15M3 17L11 13L21 15", false),
        (DrawingKind.Abcd, "M3 19L8 9L11 14L18 4L21 15M8 9L18 4M3 19L21 15", false),
        (DrawingKind.TrianglePattern, "M2 17L5 11L8 15L12 5L16 15L19 11L22 17M3 15H21", false),
        (DrawingKind.TzoukerYkilon, "M4 18L9 6L14 13L20 3M4 18L14 13M9 6L20 3", false),
        (DrawingKind.Threes, "M3 4L7 19L11 7L15 16L19 10M3 4L21 11M7 19L21 13", false),
        (DrawingKind.HeadAndShoulders, "M2 20L5 14L7 16L11 9L13 12L18 4L21 9", false),
        (DrawingKind.Eight, "M2 19L6 11L9 15L15 4L18 10L22 6", false),
        (DrawingKind.ElliottImpulseWave, "M3 5L10 16L14 10L21 20", false),
        (DrawingKind.ElliottTruncatedFiveWave, "M3 4L6.5 19L10 7L13.5 16L17 10L20.5 14", false),
        (DrawingKind.ElliottTripleCombo, "M3 4L8 13L12 8L16 17L21 12", false),
        (DrawingKind.ElliottDoubleCombo, "M2 4L6 11L9 7L13 14L16 10L19 17L22 13", false),
        (DrawingKind.CypherPattern, "M4 4V20M9.3 4V20M14.7 4V20M20 4V20", false),
        (DrawingKind.WaveThreePattern, "M2 17A3.3 5 0 0 1 8.6 17A3.3 5 0 0 1 15.2 17A3.3 5 0 0 1 21.8 17M2 17H22", false),
        (DrawingKind.ElliottWaveThreeCircleForward, "M2 12C4.5 4 6.5 4 9 12S13.5 20 16 12S20.5 4 22 8", false),
    ];

    /// <summary>
    /// Range, forecast and footprint tools. PriceRange and DateRange share the same two stacked
    /// boxes and differ only in the chevron: for price it points up with its apex at y 6.5, and for
    /// date it points down with its apex at y 17.5.
    /// </summary>
    private static IEnumerable<(DrawingKind Kind, string Path, bool Filled)> ForecastGlyphs() =>
    [
        (DrawingKind.PriceRange, "M3 4H21V12H3ZM3 12V20H21V12M8 9.5L12 6.5L16 9.5", false),
        (DrawingKind.DateRange, "M3 4H21V12H3ZM3 12V20H21V12M8 14.5L12 17.5L16 14.5", false),
        (DrawingKind.DateAndPriceRange, "M4 4V20H20M6 17L10 12L13 14L19 6M15.5 6H19V9.5", false),
        (DrawingKind.BarsPattern, "M5 6V18M3.5 9H6.5V15H3.5ZM10 4V14M8.5 6H11.5V11H8.5ZM15 10V20M13.5 12H16.5V18H13.5ZM20 8V18M18.5 10H21.5V15H18.5Z", false),
        (DrawingKind.GhostFeed, "M3 18L9 12L14 15L21 6M6 13V19M5 14.5H7V17.5H5ZM12 10V16M11 11.5H13V14H11ZM18 7V13M17 8.5H19V11H17Z", false),
        (DrawingKind.ProjectionOrForecast, "M4 20H20M4 20L14.3 7.7M20 20A16 16 0 0 0 14.3 7.7", false),
        (DrawingKind.ForecastedPriceRange, "M4 4V20M2 4H6M4 14C8 8 12 17 21 9", false),
        (DrawingKind.VolumeFootprint, "M4 4V20M20 4V20M4 6H10M4 9H15M4 12H19M4 15H13M4 18H8", false),
        (DrawingKind.HorizontalFootprint, "M4 4V20M2 4H6M4 6H9M4 9H14M4 12H20M4 15H12M4 18H7", false),
        (DrawingKind.TrendBasedFairValueGap, "M5 4H19M5 20H19M12 5V19M9 8L12 5L15 8M9 16L12 19L15 16", false),
        (DrawingKind.FairValueGap, "M4 5V19M20 5V19M5 12H19M8 9L5 12L8 15M16 9L19 12L16 15", false),
        (DrawingKind.Sector, "M4 4H20V20H4ZM12 7V17M7 12H17M10 9L12 7L14 9M15 10L17 12L15 14", false),
    ];

    /// <summary>
    /// Arrow and geometric shape tools. Shapes closed with Z, like Rectangle and Triangle, still
    /// render hollow because their Filled flag is false and Icon then sets only Stroke.
    /// </summary>
    private static IEnumerable<(DrawingKind Kind, string Path, bool Filled)> ShapeGlyphs() =>
    [
        (DrawingKind.SineLine, "M3 18C6 11 9 20 12 13S17 6 21 8", false),
        (DrawingKind.ArrowMarker, "M14 4L20 10L11 19H5V13ZM11 7L17 13M3 21.5H21", false),
        (DrawingKind.ArrowMarkerLeft, "M3 14.5H13V19L21 12L13 5V9.5H3Z", false),
        (DrawingKind.Arrow, "M5 19L19 5M11 5H19V13", false),
        (DrawingKind.ArrowMarkUp, "M12 21V3.5M4.5 11L12 3.5L19.5 11", false),
        (DrawingKind.ArrowMarkDown, "M12 3V20.5M4.5 13L12 20.5L19.5 13", false),
        (DrawingKind.ArrowMarkLeft, "M3 12L10 5V9H21V15H10V19Z", false),
        (DrawingKind.ArrowMarkRight, "M21 12L14 5V9H3V15H14V19Z", false),
        (DrawingKind.Rectangle, "M4 6H20V18H4Z", false),
        (DrawingKind.RotatedRectangle, "M4 14L12 4L21.5 11.6L13.5 21.6Z", false),
        (DrawingKind.Path, "M3 18L8 9L13 15L20 5M16.2 5.6L20 5L20.2 8.9", false),
        (DrawingKind.Circle, "M4 12a8 8 0 1 0 16 0a8 8 0 1 0 -16 0M12 12m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0", false),
        (DrawingKind.Ellipse, "M2 12A10 6.5 0 1 0 22 12A10 6.5 0 1 0 2 12Z", false),
        (DrawingKind.Polyline, "M4 8L11 4L20 9L17 19L7 17Z", false),
        (DrawingKind.Triangle, "M12 4L21 20H3Z", false),
        (DrawingKind.Arc, "M3 18A9 9 0 0 1 21 18M3 18m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0M21 18m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0", false),
        (DrawingKind.CurveTwoPoints, "M3 18Q12 2 21 18M3 18m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0M21 18m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0", false),
        (DrawingKind.Cycle, "M3 12C6 3 9.5 3 12 12S18 21 21 12", false),
    ];

    /// <summary>
    /// Text, marker and reaction tools. ThumbsUp, ThumbsDown, Emoji, Cross and CrossMark are the
    /// only entries in the whole table flagged true, so Icon paints them through Fill with no
    /// outline. The two thumbs reach coordinates 1 and 23, nearer the box edge than most glyphs.
    /// </summary>
    private static IEnumerable<(DrawingKind Kind, string Path, bool Filled)> AnnotationGlyphs() =>
    [
        (DrawingKind.Brush, "M5 7V4H19V7M12 4V20M8.5 20H15.5", false),
        (DrawingKind.Highlighter, "M2.5 3.5H21.5V20.5H2.5ZM7.5 9V7.5H16.5V9M12 7.5V16.5M10 16.5H14", false),
        (DrawingKind.NoteText, "M5 3H15L19 7V21H5ZM15 3V7H19M8 11H16M8 15H14", false),
        (DrawingKind.Callout, "M5 19m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0M6.2 17.8L11 13M11 4H21V13H11ZM13.5 7H18.5M13.5 10H17", false),
        (DrawingKind.Comment, "M12 21L6.5 12.5A6.5 6.5 0 1 1 17.5 12.5ZM12 6.5a2 2 0 1 0 0.01 0", false),
        (DrawingKind.PriceLabel, "M3 5H21V19H3ZM3 9.5H21M3 14.2H21M9 5V19M15 5V19", false),
        (DrawingKind.SignpostStem, "M9 4H21V13H9ZM11.5 13L4 20L13.5 13M12 7.5H18M12 10H16", false),
        (DrawingKind.SignpostBody, "M4 4H20V15H11L6 20V15H4ZM8 8H16M8 11.5H13", false),
        (DrawingKind.FlagBody, "M4 4H20V14H14L12 18L10 14H4ZM8 9H16M12 18V21", false),
        (DrawingKind.RequestNote, "M2.5 12L8.5 5.5H21.5V18.5H8.5ZM9.5 12m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0", false),
        (DrawingKind.ReceiveNote, "M21.5 12L15.5 5.5H2.5V18.5H15.5ZM14.5 12m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0", false),
        (DrawingKind.Tooltip, "M12 21V11M5 3H19V11H5ZM8.5 7H15.5", false),
        (DrawingKind.MarketNote, "M6 21V3M6 4H18L15 8L18 12H6", false),
        (DrawingKind.Image, "M3 5H21V19H3ZM3 16L9 10L13 14L16 11L21 16M16 8m-1.6 0a1.6 1.6 0 1 0 3.2 0a1.6 1.6 0 1 0 -3.2 0", false),
        (DrawingKind.Star, "M12 3L14.6 8.6L20.6 9.3L16.2 13.4L17.4 19.4L12 16.4L6.6 19.4L7.8 13.4L3.4 9.3L9.4 8.6Z", false),
        (DrawingKind.ThumbsUp, "M1 21H5V9H1V21ZM23 10C23 8.9 22.1 8 21 8H14.69L15.64 3.43L15.67 3.11C15.67 2.7 15.5 2.32 15.23 2.05L14.17 1L7.59 7.59C7.22 7.95 7 8.45 7 9V19C7 20.1 7.9 21 9 21H18C18.83 21 19.54 20.5 19.84 19.78L22.86 12.73C22.95 12.5 23 12.26 23 12V10Z", true),
        (DrawingKind.ThumbsDown, "M15 3H6C5.17 3 4.46 3.5 4.16 4.22L1.14 11.27C1.05 11.5 1 11.74 1 12V14C1 15.1 1.9 16 3 16H9.31L8.36 20.57L8.33 20.89C8.33 21.3 8.5 21.68 8.77 21.95L9.83 23L16.42 16.41C16.78 16.05 17 15.55 17 15V5C17 3.9 16.1 3 15 3ZM19 3V15H23V3H19Z", true),
        (DrawingKind.Emoji, "M8 1.5H16L22.5 8V16L16 22.5H8L1.5 16V8Z", true),
        (DrawingKind.VerifiedEntry, "M3.5 12.5L9.5 18.5L20.5 5.5", false),
        (DrawingKind.Cross, "M12 4L22 20H2Z", true),
        (DrawingKind.CrossMark, "M12 20L2 4H22Z", true),
    ];

    /// <summary>
    /// Exposes the dictionary keys directly, so each kind listed here can be passed to IsFilled,
    /// Geometry and Icon without a missing-key error.
    /// </summary>
    public static IEnumerable<DrawingKind> Kinds => Glyphs.Keys;

    /// <summary>
    /// Throws KeyNotFoundException for a kind with no glyph entry, as Geometry does.
    /// </summary>
    public static bool IsFilled(DrawingKind kind) => Glyphs[kind].Filled;

    /// <summary>
    /// Returns one shared geometry per kind: the first call parses the markup and caches it, and
    /// later calls return the same instance.
    /// </summary>
    public static Geometry Geometry(DrawingKind kind)
    {
        // The lock makes the check, parse and store one step, so two threads asking for the same
        // kind at once cannot both parse it and store different instances.
        lock (Cache)
        {
            if (!Cache.TryGetValue(kind, out var geometry))
            {
                // Geometry.Parse reads the path mini-language and throws on malformed markup; in
                // that case nothing is cached, and the next call tries again.
                geometry = System.Windows.Media.Geometry.Parse(Glyphs[kind].Path);
                // Freezing makes the geometry read-only, which lets one instance be shared by
                // every Path that Icon creates and be used from threads other than the one that
                // created it.
                geometry.Freeze();
                Cache[kind] = geometry;
            }

            return geometry;
        }
    }

    /// <summary>
    /// Builds a new Path element on each call, and only its geometry is shared. The size parameter
    /// is the on-screen edge length in device-independent units, and brush is a resource key, with
    /// null meaning the icon inherits the Foreground of the enclosing control.
    /// </summary>
    public static Path Icon(DrawingKind kind, double size = 16, string? brush = "TextBrush")
    {
        // The path keeps its native 24-unit box with Stretch None and is scaled by a
        // LayoutTransform, so layout sees the scaled size and the stroke scales too. For size 16
        // the factor is 16/24 ≈ 0.667 and the 2-unit stroke draws about 1.33 wide; for size 24 the
        // 1.8 stroke draws 1.8 wide. FlowDirection is fixed so glyphs are not mirrored in
        // right-to-left containers.
        var path = new Path { Data = Geometry(kind), Width = 24, Height = 24, Stretch = Stretch.None,
            LayoutTransform = new ScaleTransform(size / 24d, size / 24d),
            StrokeThickness = size >= 20d ? 1.8 : 2d, StrokeLineJoin = PenLineJoin.Round,
            StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round,
            FlowDirection = FlowDirection.LeftToRight, VerticalAlignment = VerticalAlignment.Center };
        // Filled glyphs receive the brush on Fill only and stroked glyphs on Stroke only; the
        // other property stays unset, so filled glyphs have no outline and stroked ones stay
        // hollow.
        var property = IsFilled(kind) ? Shape.FillProperty : Shape.StrokeProperty;

        // With no key, the Foreground of the nearest Control ancestor (AncestorLevel 1) is bound,
        // so the icon follows its host's text colour. With a key, SetResourceReference resolves it
        // like a DynamicResource and updates when that resource is replaced, for example on a
        // theme change.
        if (brush is null)
            path.SetBinding(property, new Binding("Foreground") { RelativeSource = new(RelativeSourceMode.FindAncestor, typeof(System.Windows.Controls.Control), 1) });
        else
            path.SetResourceReference(property, brush);

        return path;
    }
}
