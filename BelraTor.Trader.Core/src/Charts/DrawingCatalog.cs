/*
 * Builds one static catalog of chart drawing tools and answers every per-kind and picker query
 * from it. Six private builder methods each return a block of DrawingSpec entries. AllSpecs
 * concatenates these blocks, and that concatenation order is the catalog order. ByKind indexes the
 * entries by kind for the accessors, and Groups is derived by walking Sections and collecting each
 * group's kinds from AllSpecs. Picker queries filter that structure through Hidden and order it by
 * Basic, and New copies a spec's defaults onto a fresh DrawingObject. Static field initializers
 * run in textual order, so AllSpecs and Sections must stay declared above Groups.
 */
namespace BelraTor.Trader.Core.Charts;

/// <summary>
/// The metadata every layer derives from: one entry per tool — its group, default colour,
/// anchor count, placement and which properties apply.
/// </summary>
public static class DrawingCatalog
{
    /// <summary>
    /// Kinds kept out of the picker; existing layouts still carry any kind.
    /// </summary>
    public static readonly IReadOnlySet<DrawingKind> Hidden = new HashSet<DrawingKind>
    {
        DrawingKind.GhostFeed, DrawingKind.BarPattern, DrawingKind.Sector, DrawingKind.PositionForecast,
        DrawingKind.FibSpiral, DrawingKind.FibWedge, DrawingKind.Pitchfan,
        DrawingKind.GannSquare, DrawingKind.GannSquareFixed, DrawingKind.GannGrid, DrawingKind.SineLine,
        DrawingKind.DoubleCurve, DrawingKind.Arc, DrawingKind.RotatedRectangle,
        DrawingKind.Signpost, DrawingKind.Comment, DrawingKind.Table, DrawingKind.Image, DrawingKind.TextLabel,
        DrawingKind.PriceNote, DrawingKind.Pin, DrawingKind.Callout,
        DrawingKind.PriceLabel, DrawingKind.LeftPriceLabel, DrawingKind.RightPriceLabel, DrawingKind.FlagMark,
        DrawingKind.ThumbUp, DrawingKind.ThumbDown, DrawingKind.CheckSign, DrawingKind.StopSign,
        DrawingKind.StdDevChannel,
    };

    /// <summary>The designed top-level order of the curated set. The picker's Basic section
    /// follows this order.</summary>
    public static readonly IReadOnlyList<DrawingKind> Basic = new[]
    {
        DrawingKind.TrendLine, DrawingKind.HorizontalLine, DrawingKind.VerticalLine,
        DrawingKind.Ray, DrawingKind.HorizontalRay,
        DrawingKind.EquidistantChannel, DrawingKind.RegressionChannel,
        DrawingKind.Fibonacci, DrawingKind.FiboExpansion,
        DrawingKind.LongPosition, DrawingKind.ShortPosition, DrawingKind.DateAndPriceRange,
        DrawingKind.Rectangle, DrawingKind.Text, DrawingKind.ArrowLine, DrawingKind.Brush,
    };

    /// <summary>
    /// Assigned by New as the Degree of every kind whose spec is in the "Elliott" group; all other
    /// kinds start at 0.
    /// </summary>
    public const int IntermediateDegree = 4;

    /// <summary>
    /// Hidden only narrows what the picker offers. Spec and all the accessors below still resolve
    /// hidden kinds, so saved layouts containing them keep working.
    /// </summary>
    public static bool IsHidden(DrawingKind kind) => Hidden.Contains(kind);

    /// <summary>Curated-set membership.</summary>
    public static bool IsBasic(DrawingKind kind) => Basic.Contains(kind);

    /// <summary>
    /// Every catalog kind minus Hidden, in section order and then catalog order within each group,
    /// because it walks All.
    /// </summary>
    public static IEnumerable<DrawingKind> Offered => All.Where(k => !IsHidden(k));

    /// <summary>Picker selection for one group: Basic entries first in their designed
    /// order, then the remainder in catalog order.</summary>
    public static (List<DrawingKind> Basic, List<DrawingKind> Specific) Offer(string group)
    {
        // First throws InvalidOperationException for a group name not in Groups. Hidden kinds are
        // dropped before the split, so neither returned list can contain one.
        var offered = Groups.First(g => g.Group == group).Tools.Where(k => !IsHidden(k)).ToList();
        // Basic members are sorted by their position in Basic, and the rest keep catalog order.
        // For "Lines" the Basic list is TrendLine, HorizontalLine, VerticalLine, Ray,
        // HorizontalRay, although the catalog lists Ray second. The Specific list is InfoLine,
        // ExtendedLine, TrendByAngle, CrossLine.
        return (offered.Where(IsBasic).OrderBy(k => Basic.ToList().IndexOf(k)).ToList(),
            offered.Where(k => !IsBasic(k)).ToList());
    }

    /// <summary>
    /// The section's lead tool: the first curated tool of the section's groups, else the
    /// section's first offered tool.
    /// </summary>
    public static DrawingKind FirstOffered(string section)
    {
        // An unknown section name makes First throw InvalidOperationException.
        var groups = Sections.First(s => s.Section == section).Groups;
        // Filtering Basic keeps Basic's own order, so the first survivor is the earliest curated
        // entry whose group belongs to this section. GroupOf requires every Basic kind to have a
        // spec.
        var basic = Basic.Where(k => groups.Contains(GroupOf(k))).ToList();
        // Trend yields TrendLine and Forecast yields LongPosition, since it precedes
        // DateAndPriceRange in Basic. Patterns and Icons contain no Basic kind, so they fall back
        // to the first non-hidden tool: XabcdPattern and Icon. If every tool in a section were
        // hidden, the fallback First would throw.
        return basic.Count > 0
            ? basic[0]
            : Groups.Where(g => groups.Contains(g.Group)).SelectMany(g => g.Tools)
                .First(k => !IsHidden(k));
    }

    /// <summary>
    /// The trend tools: lines, channels and pitchforks in design order.
    /// </summary>
    private static IEnumerable<DrawingSpec> TrendSpecs() =>
    [
        new() { Kind = DrawingKind.TrendLine, Group = "Lines", Rays = true },
        new() { Kind = DrawingKind.Ray, Group = "Lines", Rays = true, RayRight = true },
        new() { Kind = DrawingKind.InfoLine, Group = "Lines", Rays = true, Stats = true },
        new() { Kind = DrawingKind.ExtendedLine, Group = "Lines", Rays = true, RayRight = true, RayLeft = true },
        new() { Kind = DrawingKind.TrendByAngle, Group = "Lines", Rays = true, RayRight = true },
        new() { Kind = DrawingKind.HorizontalLine, Group = "Lines", Anchors = 1 },
        new() { Kind = DrawingKind.HorizontalRay, Group = "Lines", Anchors = 1 },
        new() { Kind = DrawingKind.VerticalLine, Group = "Lines", Anchors = 1 },
        new() { Kind = DrawingKind.CrossLine, Group = "Lines", Anchors = 1 },

        new() { Kind = DrawingKind.EquidistantChannel, Group = "Channels", Anchors = 3, Color = "#4AA3EF", Rays = true, CanFill = true, FillOn = true },
        new() { Kind = DrawingKind.RegressionTrend, Group = "Channels", Color = "#4AA3EF", Rays = true, CanFill = true, FillOn = true, Deviation = 2 },
        new() { Kind = DrawingKind.FlatTopBottom, Group = "Channels", Anchors = 3, Color = "#4AA3EF", Rays = true, CanFill = true, FillOn = true },
        new() { Kind = DrawingKind.DisjointChannel, Group = "Channels", Anchors = 3, Color = "#26A69A", Rays = true, CanFill = true, FillOn = true },
        new() { Kind = DrawingKind.StdDevChannel, Group = "Channels", Color = "#4AA3EF", Rays = true },
        new() { Kind = DrawingKind.RegressionChannel, Group = "Channels", Color = "#4AA3EF", Rays = true },

        new() { Kind = DrawingKind.Pitchfork, Group = "Pitchforks", Anchors = 3, Color = "#4AA3EF", Rays = true, CanFill = true, FillOn = true, Levels = ForkLevels },
        new() { Kind = DrawingKind.SchiffPitchfork, Group = "Pitchforks", Anchors = 3, Color = "#4AA3EF", Rays = true, CanFill = true, FillOn = true, Levels = ForkLevels },
        new() { Kind = DrawingKind.ModifiedSchiffPitchfork, Group = "Pitchforks", Anchors = 3, Color = "#4AA3EF", Rays = true, CanFill = true, FillOn = true, Levels = ForkLevels },
        new() { Kind = DrawingKind.InsidePitchfork, Group = "Pitchforks", Anchors = 3, Color = "#4AA3EF", Rays = true, CanFill = true, FillOn = true, Levels = ForkLevels },
    ];

    /// <summary>The Fibonacci tools, then the Gann set.</summary>
    private static IEnumerable<DrawingSpec> FibGannSpecs() => new[]
    {
        new DrawingSpec { Kind = DrawingKind.Fibonacci, Group = "Fibonacci", Color = FibInk, Rays = true, CanFill = true, FillOn = true, Levels = FibLevels },
        new DrawingSpec { Kind = DrawingKind.FiboExpansion, Group = "Fibonacci", Anchors = 3, Color = FibInk, Rays = true, CanFill = true, FillOn = true, Levels = FibLevels },
        new DrawingSpec { Kind = DrawingKind.FiboChannel, Group = "Fibonacci", Anchors = 3, Color = FibInk, Rays = true, CanFill = true, FillOn = true, Levels = FibLevels },
        new DrawingSpec { Kind = DrawingKind.FiboTimeZones, Group = "Fibonacci", Color = FibInk, CanFill = true, Levels = LegacyLevels(DrawingKind.FiboTimeZones) },
        new DrawingSpec { Kind = DrawingKind.FibSpeedFan, Group = "Fibonacci", Color = FibInk, CanFill = true, FillOn = true, Levels = SpeedLevels },
        new DrawingSpec
        {
            Kind = DrawingKind.FibTrendTime, Group = "Fibonacci", Anchors = 3, Color = FibInk,
            CanFill = true, FillOn = true,
            Levels = new[] { 0m, 38.2m, 61.8m, 100m, 138.2m, 161.8m, 200m, 238.2m, 261.8m, 300m },
        },
        new DrawingSpec { Kind = DrawingKind.FibCircles, Group = "Fibonacci", Color = FibInk, CanFill = true, FillOn = true, Levels = FibRings },
        new DrawingSpec { Kind = DrawingKind.FibSpiral, Group = "Fibonacci", Color = FibInk },
        new DrawingSpec { Kind = DrawingKind.FiboArcs, Group = "Fibonacci", Color = FibInk, CanFill = true, FillOn = true, Levels = FibRings },
        new DrawingSpec { Kind = DrawingKind.FibWedge, Group = "Fibonacci", Anchors = 3, Color = FibInk, CanFill = true, FillOn = true, Levels = new[] { 23.6m, 38.2m, 50m, 61.8m, 78.6m, 100m } },
        new DrawingSpec { Kind = DrawingKind.Pitchfan, Group = "Fibonacci", Anchors = 3, Color = FibInk, CanFill = true, FillOn = true, Levels = new[] { 50m, 100m } },
        new DrawingSpec { Kind = DrawingKind.FiboFan, Group = "Fibonacci", Color = FibInk, Levels = LegacyLevels(DrawingKind.FiboFan) },
        new DrawingSpec { Kind = DrawingKind.GannBox, Group = "Gann", Color = GannInk, CanFill = true, FillOn = true, Levels = SpeedLevels },
        new DrawingSpec { Kind = DrawingKind.GannSquareFixed, Group = "Gann", Color = GannInk, CanFill = true, FillOn = true },
        new DrawingSpec { Kind = DrawingKind.GannSquare, Group = "Gann", Color = GannInk, CanFill = true, FillOn = true },
        new DrawingSpec { Kind = DrawingKind.GannFan, Group = "Gann", Color = GannInk, CanFill = true, FillOn = true },
        new DrawingSpec { Kind = DrawingKind.GannLine, Group = "Gann", Color = GannInk, Rays = true, RayRight = true },
        new DrawingSpec { Kind = DrawingKind.GannGrid, Group = "Gann", Color = GannInk },
    };

    /// <summary>
    /// Builds the Patterns, Elliott and Cycles groups, in that order, which is also the order the
    /// Patterns section lists them. Anchor counts follow the figure's point count, for example 5
    /// for XabcdPattern and 7 for HeadAndShoulders. The Elliott entries all use ElliottInk, and New
    /// gives them IntermediateDegree.
    /// </summary>
    private static IEnumerable<DrawingSpec> PatternSpecs() => new[]
    {
        new DrawingSpec { Kind = DrawingKind.XabcdPattern, Group = "Patterns", Anchors = 5, Color = "#4AA3EF", CanFill = true, FillOn = true },
        new DrawingSpec { Kind = DrawingKind.CypherPattern, Group = "Patterns", Anchors = 5, Color = "#4AA3EF", CanFill = true, FillOn = true },
        new DrawingSpec { Kind = DrawingKind.HeadAndShoulders, Group = "Patterns", Anchors = 7, Color = "#4AA3EF", CanFill = true, FillOn = true },
        new DrawingSpec { Kind = DrawingKind.AbcdPattern, Group = "Patterns", Anchors = 4, Color = "#4AA3EF" },
        new DrawingSpec { Kind = DrawingKind.TrianglePattern, Group = "Patterns", Anchors = 4, Color = "#4AA3EF", CanFill = true, FillOn = true },
        new DrawingSpec { Kind = DrawingKind.ThreeDrives, Group = "Patterns", Anchors = 7, Color = "#4AA3EF" },
        new DrawingSpec { Kind = DrawingKind.ElliottImpulse, Group = "Elliott", Anchors = 5, Color = ElliottInk },
        new DrawingSpec { Kind = DrawingKind.ElliottCorrection, Group = "Elliott", Anchors = 3, Color = ElliottInk },
        new DrawingSpec { Kind = DrawingKind.ElliottTriangle, Group = "Elliott", Anchors = 5, Color = ElliottInk },
        new DrawingSpec { Kind = DrawingKind.ElliottDoubleCombo, Group = "Elliott", Anchors = 3, Color = ElliottInk },
        new DrawingSpec { Kind = DrawingKind.ElliottTripleCombo, Group = "Elliott", Anchors = 5, Color = ElliottInk },
        new DrawingSpec { Kind = DrawingKind.CycleLines, Group = "Cycles" },
        new DrawingSpec { Kind = DrawingKind.TimeCycles, Group = "Cycles", Color = "#4AA3EF", CanFill = true, FillOn = true },
        new DrawingSpec { Kind = DrawingKind.SineLine, Group = "Cycles", Color = "#4AA3EF" },
    };

    /// <summary>Long and short positions are click-to-place.</summary>
    private static IEnumerable<DrawingSpec> ForecastSpecs() => new[]
    {
        new DrawingSpec
        {
            // Click placement is one of the two placements for which New copies Anchors into
            // PointCount, so a new LongPosition starts with PointCount 3.
            Kind = DrawingKind.LongPosition, Group = "Projection", Anchors = 3,
            Placement = DrawingPlacement.Click, Color = "#26A65B",
        },
        new DrawingSpec
        {
            Kind = DrawingKind.ShortPosition, Group = "Projection", Anchors = 3,
            Placement = DrawingPlacement.Click, Color = "#E5483D",
        },
        new DrawingSpec { Kind = DrawingKind.PositionForecast, Group = "Projection", Color = "#4AA3EF" },
        new DrawingSpec { Kind = DrawingKind.BarPattern, Group = "Projection", Anchors = 3, Color = "#4AA3EF" },
        new DrawingSpec { Kind = DrawingKind.GhostFeed, Group = "Projection", Anchors = 2, Placement = DrawingPlacement.Open, Color = "#4AA3EF" },
        new DrawingSpec { Kind = DrawingKind.Sector, Group = "Projection", Anchors = 3, Color = "#4AA3EF", CanFill = true, FillOn = true },

        new DrawingSpec { Kind = DrawingKind.AnchoredVwap, Group = "Volume", Anchors = 1, Color = "#2F86EB" },
        new DrawingSpec { Kind = DrawingKind.FixedRangeVolumeProfile, Group = "Volume", Color = "#2F86EB" },
        new DrawingSpec { Kind = DrawingKind.AnchoredVolumeProfile, Group = "Volume", Anchors = 1, Color = "#2F86EB" },

        new DrawingSpec { Kind = DrawingKind.PriceRange, Group = "Measurer", Color = "#4AA3EF", CanFill = true, FillOn = true },
        new DrawingSpec { Kind = DrawingKind.DateRange, Group = "Measurer", Color = "#4AA3EF", CanFill = true, FillOn = true },
        new DrawingSpec { Kind = DrawingKind.DateAndPriceRange, Group = "Measurer", Color = "#4AA3EF", CanFill = true, FillOn = true },
    };

    /// <summary>
    /// Builds the Brushes, Arrows and Shapes groups. Open-placement entries here (Path, Polyline)
    /// get PointCount from their Anchors in New, while Freehand and default-placement entries get
    /// 0.
    /// </summary>
    private static IEnumerable<DrawingSpec> ShapeSpecs() => new[]
    {
        new DrawingSpec
        {
            // Freehand placement is not Click or Open, so New sets PointCount to 0 for a Brush
            // even though its Anchors is 2. Width 2 here, against 12 for Highlighter, is copied
            // straight into the new object.
            Kind = DrawingKind.Brush, Group = "Brushes", Anchors = 2,
            Placement = DrawingPlacement.Freehand, Color = "#4AA3EF", CanFill = true, Width = 2,
        },
        new DrawingSpec
        {
            Kind = DrawingKind.Highlighter, Group = "Brushes", Anchors = 2,
            Placement = DrawingPlacement.Freehand, Color = "#F5D323", Width = 12,
        },
        new DrawingSpec { Kind = DrawingKind.ArrowMarker, Group = "Arrows", Color = "#4AA3EF" },
        new DrawingSpec { Kind = DrawingKind.ArrowLine, Group = "Arrows", Rays = true, ArrowEnd = true },
        new DrawingSpec { Kind = DrawingKind.ArrowUp, Group = "Arrows", Anchors = 1, Color = "#2F86EB" },
        new DrawingSpec { Kind = DrawingKind.ArrowDown, Group = "Arrows", Anchors = 1, Color = "#E5483D" },
        new DrawingSpec { Kind = DrawingKind.ArrowMarkLeft, Group = "Arrows", Anchors = 1, Color = "#4AA3EF" },
        new DrawingSpec { Kind = DrawingKind.ArrowMarkRight, Group = "Arrows", Anchors = 1, Color = "#4AA3EF" },
        new DrawingSpec { Kind = DrawingKind.Rectangle, Group = "Shapes", Color = "#4AA3EF", Rays = true, CanFill = true, FillOn = true },
        new DrawingSpec { Kind = DrawingKind.RotatedRectangle, Group = "Shapes", Anchors = 3, Color = "#4AA3EF", CanFill = true, FillOn = true },
        new DrawingSpec { Kind = DrawingKind.Path, Group = "Shapes", Anchors = 2, Placement = DrawingPlacement.Open, Color = "#4AA3EF", ArrowEnd = true },
        new DrawingSpec { Kind = DrawingKind.Circle, Group = "Shapes", Color = "#4AA3EF", CanFill = true, FillOn = true },
        new DrawingSpec { Kind = DrawingKind.Ellipse, Group = "Shapes", Color = "#4AA3EF", CanFill = true, FillOn = true },
        new DrawingSpec
        {
            Kind = DrawingKind.Polyline, Group = "Shapes", Anchors = 3,
            Placement = DrawingPlacement.Open, Color = "#4AA3EF", CanFill = true, FillOn = true,
        },
        new DrawingSpec { Kind = DrawingKind.Triangle, Group = "Shapes", Anchors = 3, Color = "#4AA3EF", CanFill = true, FillOn = true },
        new DrawingSpec { Kind = DrawingKind.Arc, Group = "Shapes", Anchors = 3, Color = "#4AA3EF", CanFill = true, FillOn = true },
        new DrawingSpec { Kind = DrawingKind.Curve, Group = "Shapes", Anchors = 3, Color = "#4AA3EF" },
        new DrawingSpec { Kind = DrawingKind.DoubleCurve, Group = "Shapes", Anchors = 4, Color = "#4AA3EF" },
    };

    /// <summary>The annotation tools and icons.</summary>
    private static IEnumerable<DrawingSpec> AnnotationSpecs() => new[]
    {
        new DrawingSpec { Kind = DrawingKind.Text, Group = "Text", Anchors = 1, HasText = true },
        new DrawingSpec { Kind = DrawingKind.TextLabel, Group = "Text", Anchors = 1, HasText = true },
        new DrawingSpec { Kind = DrawingKind.Note, Group = "Text", Anchors = 1, Color = "#4AA3EF", HasText = true },
        new DrawingSpec { Kind = DrawingKind.PriceNote, Group = "Text", Color = "#4AA3EF", HasText = true },
        new DrawingSpec { Kind = DrawingKind.Pin, Group = "Text", Anchors = 1, Color = "#E5483D", HasText = true },
        new DrawingSpec { Kind = DrawingKind.Table, Group = "Text", Anchors = 1, Color = "#4AA3EF", HasText = true, DefaultText = "A\tB\n1\t2" },
        new DrawingSpec { Kind = DrawingKind.Callout, Group = "Text", Color = "#4AA3EF", HasText = true },
        new DrawingSpec { Kind = DrawingKind.Comment, Group = "Text", Anchors = 1, Color = "#4AA3EF", HasText = true },
        new DrawingSpec { Kind = DrawingKind.PriceLabel, Group = "Text", Anchors = 1, Color = "#4AA3EF" },
        new DrawingSpec { Kind = DrawingKind.LeftPriceLabel, Group = "Text", Anchors = 1 },
        new DrawingSpec { Kind = DrawingKind.RightPriceLabel, Group = "Text", Anchors = 1 },
        new DrawingSpec { Kind = DrawingKind.Signpost, Group = "Text", Anchors = 1, Color = "#4AA3EF", HasText = true },
        new DrawingSpec { Kind = DrawingKind.FlagMark, Group = "Text", Anchors = 1, Color = "#E5483D" },
        new DrawingSpec { Kind = DrawingKind.Image, Group = "Content" },
        new DrawingSpec { Kind = DrawingKind.Icon, Group = "Icons", Anchors = 1, Color = FibInk },
        new DrawingSpec { Kind = DrawingKind.ThumbUp, Group = "Icons", Anchors = 1, Color = "#2F86EB" },
        new DrawingSpec { Kind = DrawingKind.ThumbDown, Group = "Icons", Anchors = 1, Color = "#E5483D" },
        new DrawingSpec { Kind = DrawingKind.StopSign, Group = "Icons", Anchors = 1, Color = "#E5483D" },
        new DrawingSpec { Kind = DrawingKind.CheckSign, Group = "Icons", Anchors = 1, Color = "#2F86EB" },
        new DrawingSpec { Kind = DrawingKind.BuySign, Group = "Icons", Anchors = 1, Color = "#2F86EB" },
        new DrawingSpec { Kind = DrawingKind.SellSign, Group = "Icons", Anchors = 1, Color = "#E5483D" },
    };

    /// <summary>
    /// The order of the Concat calls fixes catalog order, which Groups uses for tool order inside
    /// each group. The builder methods read FibLevels and the other level properties, and those are
    /// computed on access, so calling them during this initializer is fine.
    /// </summary>
    private static readonly DrawingSpec[] AllSpecs = new List<DrawingSpec>
        { }
        .Concat(TrendSpecs()).Concat(FibGannSpecs()).Concat(PatternSpecs())
        .Concat(ForecastSpecs()).Concat(ShapeSpecs()).Concat(AnnotationSpecs()).ToArray();

    /// <summary>
    /// ToDictionary throws ArgumentException on a duplicate Kind, so a kind listed twice in the
    /// builders fails type initialization. Every kind must appear in exactly one builder.
    /// </summary>
    private static readonly Dictionary<DrawingKind, DrawingSpec> ByKind =
        AllSpecs.ToDictionary(s => s.Kind);

    /// <summary>The sections in designed order — each one the union of its groups.</summary>
    public static readonly (string Section, string[] Groups)[] Sections =
    {
        ("Trend", new[] { "Lines", "Channels", "Pitchforks" }),
        ("FibGann", new[] { "Fibonacci", "Gann" }),
        ("Patterns", new[] { "Patterns", "Elliott", "Cycles" }),
        ("Forecast", new[] { "Projection", "Volume", "Measurer" }),
        ("Shapes", new[] { "Brushes", "Arrows", "Shapes" }),
        ("Annotation", new[] { "Text", "Content" }),
        ("Icons", new[] { "Icons" }),
    };

    /// <summary>The groups in section order, kinds within a group in catalog order.
    /// The picker's allowed set is this union minus <see cref="Hidden"/>.</summary>
    public static readonly (string Group, DrawingKind[] Tools)[] Groups = Sections
        .SelectMany(s => s.Groups)
        .Select(g => (Group: g, Tools: AllSpecs.Where(s => s.Group == g).Select(s => s.Kind).ToArray()))
        .ToArray();

    /// <summary>
    /// Flattens Groups, so a spec whose Group string is missing from Sections would be absent here
    /// and from Offered, yet still reachable through Spec.
    /// </summary>
    public static IEnumerable<DrawingKind> All => Groups.SelectMany(g => g.Tools);

    /// <summary>
    /// Throws KeyNotFoundException for a kind with no spec. Every accessor below goes through this
    /// lookup and shares that behaviour.
    /// </summary>
    public static DrawingSpec Spec(DrawingKind kind) => ByKind[kind];
    /// <summary>
    /// Returns the first section whose group list contains the name; for example, "Gann" gives
    /// "FibGann". An unknown group makes First throw.
    /// </summary>
    public static string SectionOf(string group) =>
        Sections.First(s => s.Groups.Contains(group)).Section;
    /// <summary>
    /// The group string comes from the spec, and FirstOffered relies on it matching a name listed
    /// in Sections.
    /// </summary>
    public static string GroupOf(DrawingKind kind) => Spec(kind).Group;
    /// <summary>
    /// Returns the spec's declared anchor count. New turns this into PointCount only for Click and
    /// Open placements.
    /// </summary>
    public static int Anchors(DrawingKind kind) => Spec(kind).Anchors;
    /// <summary>
    /// Freehand, Click and Open are set explicitly in the builders; all other specs keep the
    /// DrawingSpec default.
    /// </summary>
    public static DrawingPlacement Placement(DrawingKind kind) => Spec(kind).Placement;

    /// <summary>The default level percentages of a kind.</summary>
    public static decimal[] DefaultLevels(DrawingKind kind) => Spec(kind).Levels;

    /// <summary>
    /// True when the spec's ladder has at least one entry. Fibonacci has 11 levels from FibLevels
    /// and each pitchfork has 2 from ForkLevels, so both report true.
    /// </summary>
    public static bool HasLevels(DrawingKind kind) => DefaultLevels(kind).Length > 0;

    /// <summary>
    /// Reads the spec's Rays flag only. RayRight and RayLeft are separate spec values that New
    /// copies onto the drawing.
    /// </summary>
    public static bool HasRays(DrawingKind kind) => Spec(kind).Rays;

    /// <summary>
    /// CanFill says fill is allowed; FillOn, which New copies into Fill, says whether it starts on.
    /// Brush, for instance, can fill but starts unfilled.
    /// </summary>
    public static bool CanFill(DrawingKind kind) => Spec(kind).CanFill;

    /// <summary>
    /// Every Text-group entry sets this except PriceLabel, LeftPriceLabel, RightPriceLabel and
    /// FlagMark.
    /// </summary>
    public static bool HasText(DrawingKind kind) => Spec(kind).HasText;

    /// <summary>
    /// MeasureInk, PatternInk, ShapeInk and Ink below are defined as NoteInk, so changing this
    /// value changes all five together.
    /// </summary>
    private const string NoteInk = "#4AA3EF";
    /// <summary>
    /// Used by every Fibonacci-group spec and by Icon.
    /// </summary>
    private const string FibInk = "#F5A623";
    /// <summary>
    /// Used by every Gann-group spec.
    /// </summary>
    private const string GannInk = "#26A65B";
    private const string MeasureInk = NoteInk;
    private const string PatternInk = NoteInk;
    /// <summary>
    /// Used by every Elliott-group spec.
    /// </summary>
    private const string ElliottInk = "#AB47BC";
    private const string ShapeInk = NoteInk;
    private const string Ink = NoteInk;

    /// <summary>
    /// The legacy level ladder for a kind; kinds without one get an empty ladder.
    /// </summary>
    public static decimal[] LegacyLevels(DrawingKind kind) => kind switch
    {
        DrawingKind.Fibonacci =>
            new[] { 0m, 23.6m, 38.2m, 50m, 61.8m, 78.6m, 100m, 161.8m },
        DrawingKind.FiboTimeZones =>
            new[] { 0m, 1m, 2m, 3m, 5m, 8m, 13m, 21m, 34m, 55m, 89m },
        DrawingKind.FiboFan =>
            new[] { 38.2m, 50m, 61.8m },
        DrawingKind.FiboArcs =>
            new[] { 38.2m, 50m, 61.8m },
        DrawingKind.FiboChannel =>
            new[] { 0m, 61.8m, 100m, 161.8m, 261.8m, 423.6m },
        DrawingKind.FiboExpansion =>
            new[] { 61.8m, 100m, 161.8m },
        DrawingKind.Pitchfork =>
            new[] { 100m }, // Andrews 100% parallel
        _ => Array.Empty<decimal>(),
    };

    /// <summary>
    /// Being an expression-bodied property, this builds a new array on each read, so each spec that
    /// uses it gets its own instance. It extends the legacy Fibonacci ladder, which ends at 161.8,
    /// with 261.8, 361.8 and 423.6.
    /// </summary>
    private static decimal[] FibLevels => new[] { 0m, 23.6m, 38.2m, 50m, 61.8m, 78.6m, 100m, 161.8m, 261.8m, 361.8m, 423.6m };

    /// <summary>Ring levels: the standard set plus 461.8.</summary>
    private static decimal[] FibRings => new[] { 23.6m, 38.2m, 50m, 61.8m, 78.6m, 100m, 161.8m, 261.8m, 361.8m, 423.6m, 461.8m };

    /// <summary>
    /// Shared by FibSpeedFan and GannBox: seven levels that add 25 and 75 to the Fibonacci ratios.
    /// </summary>
    private static decimal[] SpeedLevels => new[] { 0m, 25m, 38.2m, 50m, 61.8m, 75m, 100m };

    /// <summary>
    /// All four pitchfork specs default to 50 and 100, while the legacy ladder for Pitchfork holds
    /// only 100.
    /// </summary>
    private static decimal[] ForkLevels => new[] { 50m, 100m };

    /// <summary>A fresh drawing of the given kind with the catalog's starting settings.</summary>
    public static DrawingObject New(DrawingKind kind, bool lightBackground)
    {
        // Throws KeyNotFoundException for a kind absent from the catalog, so New cannot create an
        // uncatalogued kind.
        var spec = Spec(kind);
        // A null spec Color falls back by background: TrendLine has no Color, so it gets "#1B1F24"
        // on a light chart and "#E6E8EB" on a dark one. PointCount is the spec's Anchors for Click
        // and Open placements (3 for LongPosition and Polyline) and 0 otherwise. Degree is
        // IntermediateDegree only for the Elliott group.
        return new DrawingObject
        {
            Kind = kind,
            Color = spec.Color ?? (lightBackground ? "#1B1F24" : "#E6E8EB"),
            RayRight = spec.RayRight,
            RayLeft = spec.RayLeft,
            Fill = spec.FillOn,
            Text = spec.DefaultText,
            ShowStats = spec.Stats,
            ArrowEnd = spec.ArrowEnd,
            Width = spec.Width,
            Deviation = spec.Deviation,
            PointCount = spec.Placement is DrawingPlacement.Click or DrawingPlacement.Open
            ? spec.Anchors : 0,
            Degree = spec.Group == "Elliott" ? IntermediateDegree : 0,
        };
    }
}
