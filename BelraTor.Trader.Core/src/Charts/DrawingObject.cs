using System.Text.Json.Serialization;

namespace BelraTor.Trader.Core.Charts;

/// <summary>
/// One drawing on a chart, saved with the symbol's drawings. Anchors are (time in seconds, price
/// in points): the first three in Time1..3/Price1..3, any further ones in <see cref="Extra"/>.
/// </summary>
public sealed class DrawingObject
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public DrawingKind Kind { get; set; }
    public long Time1 { get; set; }
    public long Price1 { get; set; }
    public long Time2 { get; set; }
    public long Price2 { get; set; }
    public long Time3 { get; set; }
    public long Price3 { get; set; }
    /// <summary>Anchors past the third, as [time, price] pairs.</summary>
    public List<long[]> Extra { get; set; } = [];
    /// <summary>How many points a click-placed, open or freehand drawing holds; 0 for a drawing with its catalog anchors.</summary>
    public int PointCount { get; set; }
    /// <summary>Where a screen-anchored text sits, in pixels.</summary>
    public double ScreenX { get; set; }
    public double ScreenY { get; set; }

    public string Color { get; set; } = "#E6E8EB";
    public double Width { get; set; } = 1;
    public LineStyle Style { get; set; }
    public bool Fill { get; set; }
    /// <summary>Percent, 1 to 100; 0 leaves the fill at its default.</summary>
    public int FillOpacity { get; set; }
    public string? Text { get; set; }
    public string? TextColor { get; set; }
    public double FontSize { get; set; } = 12;
    public bool RayRight { get; set; }
    public bool RayLeft { get; set; }
    public bool ArrowStart { get; set; }
    public bool ArrowEnd { get; set; }
    public bool ShowStats { get; set; }
    /// <summary>Channel width in standard deviations.</summary>
    public double Deviation { get; set; } = 2;
    /// <summary>The wave degree of an Elliott count.</summary>
    public int Degree { get; set; }
    /// <summary>Level percentages; null keeps the catalog's.</summary>
    public decimal[]? Levels { get; set; }
    public bool Locked { get; set; }
    public bool Hidden { get; set; }
    /// <summary>Timeframe names the drawing shows on; null: all of them.</summary>
    public List<string>? Timeframes { get; set; }
    /// <summary>A long or short position tool's own settings; null: the defaults.</summary>
    public PositionToolSettings? Position { get; set; }
    /// <summary>Per-tool switches and values, by name.</summary>
    public Dictionary<string, string>? Options { get; set; }

    [JsonIgnore]
    public decimal[] LevelsOrDefault => Levels ?? DrawingCatalog.DefaultLevels(Kind);

    [JsonIgnore]
    public long Price4 => Anchor(3).Price;
    [JsonIgnore]
    public long Price5 => Anchor(4).Price;

    /// <summary>The anchors the drawing has: its points, or the catalog's anchor count.</summary>
    [JsonIgnore]
    public int AnchorCount => PointCount > 0 ? PointCount : CatalogAnchors(Kind);

    public (long Time, long Price) Anchor(int index) => index switch
    {
        0 => (Time1, Price1),
        1 => (Time2, Price2),
        2 => (Time3, Price3),
        _ => index - 3 < Extra.Count && Extra[index - 3] is [var time, var price] ? (time, price) : (0, 0),
    };

    public void SetAnchor(int index, long time, long price)
    {
        switch (index)
        {
            case 0: (Time1, Price1) = (time, price); break;
            case 1: (Time2, Price2) = (time, price); break;
            case 2: (Time3, Price3) = (time, price); break;
            default:
                while (Extra.Count <= index - 3) Extra.Add([0, 0]);
                Extra[index - 3] = [time, price];
                break;
        }
    }

    public IEnumerable<(long Time, long Price)> Points() => Enumerable.Range(0, AnchorCount).Select(Anchor);

    /// <summary>Appends a point to an open or freehand drawing.</summary>
    public void AddPoint(long time, long price)
    {
        SetAnchor(PointCount, time, price);
        PointCount++;
    }

    /// <summary>Keeps the first <paramref name="count"/> points.</summary>
    public void TrimPoints(int count)
    {
        PointCount = Math.Max(0, count);
        if (Extra.Count > Math.Max(0, PointCount - 3)) Extra.RemoveRange(Math.Max(0, PointCount - 3), Extra.Count - Math.Max(0, PointCount - 3));
    }

    /// <summary>Moves every anchor by a time and a price.</summary>
    public void Shift(long seconds, long points)
    {
        for (var i = 0; i < AnchorCount; i++)
        {
            var (time, price) = Anchor(i);
            SetAnchor(i, time + seconds, price + points);
        }
    }

    public bool ShowsOn(string timeframe) => Timeframes is null || Timeframes.Contains(timeframe);

    public string? Option(string name) => Options is not null && Options.TryGetValue(name, out var value) ? value : null;

    public bool OptionOn(string name, bool fallback = false) => bool.TryParse(Option(name), out var on) ? on : fallback;

    public void SetOption(string name, bool on) => SetOption(name, on ? "true" : "false");

    /// <summary>Null removes the option.</summary>
    public void SetOption(string name, string? value)
    {
        if (value is null) Options?.Remove(name);
        else (Options ??= [])[name] = value;
    }

    /// <summary>A deep copy; it keeps the id only when asked to, so a pasted copy is a drawing of its own.</summary>
    public DrawingObject Copy(bool keepId)
    {
        var copy = (DrawingObject)MemberwiseClone();
        copy.Id = keepId ? Id : Guid.NewGuid().ToString("N");
        copy.Extra = Extra.Select(p => (long[])p.Clone()).ToList();
        copy.Levels = (decimal[]?)Levels?.Clone();
        copy.Timeframes = Timeframes?.ToList();
        copy.Position = Position?.Copy();
        copy.Options = Options is null ? null : new(Options);
        return copy;
    }

    /// <summary>The look alone, as a drawing template keeps it.</summary>
    public DrawingObject StyleOnly()
    {
        var style = new DrawingObject { Kind = Kind };
        style.TakeStyle(this);
        return style;
    }

    /// <summary>Takes another drawing's look; its anchors, text and options stay.</summary>
    public void TakeStyle(DrawingObject other)
    {
        Color = other.Color;
        Width = other.Width;
        Style = other.Style;
        Fill = other.Fill;
        FillOpacity = other.FillOpacity;
        TextColor = other.TextColor;
        FontSize = other.FontSize;
        RayRight = other.RayRight;
        RayLeft = other.RayLeft;
        ArrowStart = other.ArrowStart;
        ArrowEnd = other.ArrowEnd;
        ShowStats = other.ShowStats;
        Deviation = other.Deviation;
        Levels = (decimal[]?)other.Levels?.Clone();
    }

    /// <summary>Brings a drawing saved by an older version up to date: levels saved as the old
    /// ladder of its kind go back to the catalog's.</summary>
    public void Upgrade()
    {
        if (Levels is { Length: > 0 } levels && levels.SequenceEqual(DrawingCatalog.LegacyLevels(Kind)))
            Levels = null;
    }

    private static int CatalogAnchors(DrawingKind kind)
    {
        try { return DrawingCatalog.Anchors(kind); }
        catch (KeyNotFoundException) { return 2; }
    }
}
