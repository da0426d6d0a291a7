using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BelraTor.Trader.Core.Charts;

namespace BelraTor.Trader.Windows.Chart;

/// <summary>Placement of the chart's level labels, axis price tags and overlay panel, and the checks
/// for overlaps between what the chart draws.</summary>
public static class ChartLabels
{
    /// <summary>Level label height and spacing, axis tag height and spacing.</summary>
    public const double LevelLabelHeight = 14, LevelGap = 16, AxisTagHeight = 16, AxisGap = 17;

    /// <summary>Room a label leaves at its end with and without a close button.</summary>
    public const double CloseRoom = 34, PlainRoom = 16;

    public static double MainHeight(ChartFrame frame) => frame.Panes.Count > 0 ? frame.Panes[0].Height : frame.Height - ChartFrameBuilder.TimeAxisHeight;

    /// <summary>Where each level's label goes, by level index: labelled levels are unstacked within the
    /// main pane and, when asked, moved clear of the chart's other elements.</summary>
    public static Spot[] LevelLabelSpots(ChartFrame frame, bool avoid = true)
    {
        var levels = frame.Levels;
        var spots = levels.Select(l => new Spot(l.Y, 0)).ToArray();
        var labelled = Enumerable.Range(0, levels.Count).Where(i => levels[i].Label.Length > 0).ToList();
        if (labelled.Count == 0) return spots;
        // Fitted between 15 and main + 1 because a label box spans Y − 15 to Y − 1, so those
        // bounds put its top at 0 and its bottom at the main pane's edge.
        var placed = Unstack(labelled.Select(i => levels[i].Y).ToList(), LevelGap, -1, 15, MainHeight(frame) + 1)
            .Select(y => new Spot(y, 0)).ToArray();
        if (avoid) placed = Avoid(frame, labelled.Select(i => levels[i]).ToList(), placed);
        // Levels without a label keep their own Y and no shift.
        for (var i = 0; i < labelled.Count; i++) spots[labelled[i]] = placed[i];
        return spots;
    }

    /// <summary>Moves each label, highest first, to the nearest height that fits inside the main pane,
    /// clear of the obstacles and of the labels already placed, stepping left along its level when
    /// none does.</summary>
    private static Spot[] Avoid(ChartFrame frame, List<LevelShape> labels, Spot[] placed)
    {
        var width = labels.Select(l => Width(l.Label, 11)).ToArray();
        var main = MainHeight(frame);
        var blocks = Obstacles(frame).Select(o => o.Rect).ToList();

        bool Fits(int k, Spot s, List<int> others)
        {
            var box = LevelLabelRect(labels[k], s, frame.PlotWidth, width[k]);
            return box.Top >= 0 && box.Bottom <= main && box.Left >= 0
                && !blocks.Any(b => b.IntersectsWith(box))
                && others.All(o => !LevelLabelRect(labels[o], placed[o], frame.PlotWidth, width[o]).IntersectsWith(box));
        }

        // Nearest free height first, then the same search a step further left along the level.
        var reach = width.Max() + CloseRoom + LevelLabelHeight;
        var order = new List<int>();
        // Ascending Y places the highest label first, and each label is checked only against the
        // labels placed before it.
        foreach (var k in Enumerable.Range(0, placed.Length).OrderBy(k => placed[k].Y))
        {
            var y = placed[k].Y;
            Spot? fit = null;
            // Shifts are tried at 0, reach, 2·reach and 3·reach. At each shift, offset j is tried
            // below before above, so a tie goes downward.
            for (var shift = 0.0; fit == null && shift <= 3 * reach; shift += reach)
                for (var j = 0.0; j < main; j++)
                    if (Fits(k, new Spot(y + j, shift), order)) { fit = new Spot(y + j, shift); break; }
                    else if (j > 0 && Fits(k, new Spot(y - j, shift), order)) { fit = new Spot(y - j, shift); break; }
            // When no spot fits, the label keeps its unstacked spot even if it overlaps.
            placed[k] = fit ?? placed[k];
            order.Add(k);
        }
        return placed;
    }

    /// <summary>One of the panel's four corner places: the first that covers nothing, otherwise the one
    /// covering the least of the candles and the chart's elements.</summary>
    public static Rect PanelPlace(ChartFrame frame, ChartMapper mapper, Size size, double titleBottom)
    {
        var main = MainHeight(frame);
        var right = frame.PlotWidth - 8 - size.Width;
        Rect[] places = [new(right, 8, size.Width, size.Height), new(8, titleBottom, size.Width, size.Height),
            new(8, main - 8 - size.Height, size.Width, size.Height), new(right, main - 56 - size.Height, size.Width, size.Height)];
        var blocks = Obstacles(frame, everywhere: true).Select(o => o.Rect).ToList();
        double Score(Rect r) => r.Top < 0 || r.Bottom > main || r.Left < 0 ? double.MaxValue
            : CandleBoxes(mapper, r.Left, r.Right).Concat(blocks)
                .Select(b => Rect.Intersect(r, b)).Where(i => !i.IsEmpty).Sum(i => i.Width * i.Height);
        // The first place with a zero score wins, in the listed order: top right, top left under
        // the title, bottom left, raised bottom right. Otherwise the least-covering place wins. A
        // place outside the main pane scores MaxValue.
        return places.FirstOrDefault(c => Score(c) == 0, places.MinBy(Score));
    }

    /// <summary>What labels must stay clear of: the zoom buttons, the reserved regions, and the chart's
    /// boxes and texts near the plot's right end (all of them when <paramref name="everywhere"/> is set).
    /// Text runs from its own start, as drawn.</summary>
    public static List<(string Who, Rect Rect)> Obstacles(ChartFrame frame, bool everywhere = false)
    {
        // Crossings filters on the name "zoom buttons", so renaming it here changes what that
        // check excludes.
        List<(string, Rect)> blocks = [("zoom buttons", new(frame.Width - 68 - 78, frame.Height - 24 - 26, 78, 26))];
        blocks.AddRange(frame.Reserved);
        var near = everywhere ? double.NegativeInfinity : frame.PlotWidth - 900;
        foreach (var b in frame.Boxes.Where(b => b.Rect.Right >= near)) blocks.Add(("", b.Rect));
        // Left-aligned text reaches 600px further left because it extends rightward from X.
        foreach (var t in frame.Texts.Where(t => t.RightAligned ? t.X >= near : t.X >= near - 600))
        {
            var w = Width(t.Text, t.Size, t.Bold, t.FontFamily);
            // The box is padded 2px on each side and sized from the font size. For size 10 it is
            // 15.5px tall.
            blocks.Add((t.Text, new Rect((t.RightAligned ? t.X - w : t.X) - 2, t.Y - t.Size - 1, w + 4, t.Size * 1.35 + 2)));
        }
        return blocks;
    }

    /// <summary>The axis price tags' heights, unstacked within the axis; the pinned tag stays exactly at
    /// its own price and the rest work out from it.</summary>
    public static double[] AxisTagYs(ChartFrame frame)
    {
        var tags = frame.PriceTags;
        // FindIndex gives -1 when no tag is pinned, which selects the plain fitted unstacking.
        return Unstack(tags.Select(t => t.Position).ToList(), AxisGap, tags.FindIndex(t => t.Pinned),
            8, frame.Height - ChartFrameBuilder.TimeAxisHeight - 8);
    }

    /// <summary>A sorted, fitted version of the chart's own unstacking, or one around a pinned position.</summary>
    public static double[] Unstack(IReadOnlyList<double> positions, double gap, int pinned,
        double min = double.NegativeInfinity, double max = double.PositiveInfinity) =>
        pinned < 0 || pinned >= positions.Count ? Fit(ChartRenderer.UnstackTags(positions, gap), gap, min, max)
        : Pinned(positions, gap, pinned, min, max);

    /// <summary>
    /// The first pass runs bottom-up and caps each position at max and a gap above the next. The
    /// second pass runs top-down and raises each to min and a gap below the previous one. The
    /// second pass wins, so when there is too little room the lowest tag can pass max. For example,
    /// gap 16, min 15, max 50 and three at 20 give 15, 31, 47.
    /// </summary>
    private static double[] Fit(double[] at, double gap, double min, double max)
    {
        var order = Enumerable.Range(0, at.Length).OrderBy(i => at[i]).ToArray();
        for (var j = order.Length - 1; j >= 0; j--)
            at[order[j]] = Math.Min(at[order[j]], j == order.Length - 1 ? max : at[order[j + 1]] - gap);
        for (var j = 0; j < order.Length; j++)
            at[order[j]] = Math.Max(at[order[j]], j == 0 ? min : at[order[j - 1]] + gap);
        return at;
    }

    private static double[] Pinned(IReadOnlyList<double> positions, double gap, int pinned, double min, double max)
    {
        var at = new double[positions.Count];
        var pin = positions[pinned];
        at[pinned] = pin;
        // Above means a smaller Y than the pin, or an equal Y with a lower index. It is
        // nearest-first, so the walk moves outward from the pin.
        var above = Enumerable.Range(0, positions.Count).Where(i => i != pinned && (positions[i] < pin || (positions[i] == pin && i < pinned)))
            .OrderByDescending(i => positions[i]).ToList();
        var below = Enumerable.Range(0, positions.Count).Where(i => i != pinned && !above.Contains(i))
            .OrderBy(i => positions[i]).ToList();
        // A budget is how many gaps fit between the pin and the bound. For pin 100, min 8 and gap
        // 17 it is floor(92/17) = 5. An infinite bound is unlimited.
        var aboveBudget = double.IsInfinity(min) ? int.MaxValue : (int)Math.Floor((pin - min) / gap);
        var belowBudget = double.IsInfinity(max) ? int.MaxValue : (int)Math.Floor((max - pin) / gap);
        // The farthest entries move to the other side while that side has room. Once both sides
        // are full, the extras are pressed against min or max.
        while (below.Count > belowBudget && above.Count < aboveBudget) { above.Add(below[^1]); below.RemoveAt(below.Count - 1); }
        while (above.Count > aboveBudget && below.Count < belowBudget) { below.Add(above[^1]); above.RemoveAt(above.Count - 1); }

        var ceiling = pin - gap;
        foreach (var i in above) { at[i] = Math.Max(Math.Min(positions[i], ceiling), min); ceiling = at[i] - gap; }
        var floor = pin + gap;
        foreach (var i in below) { at[i] = Math.Min(Math.Max(positions[i], floor), max); floor = at[i] + gap; }
        return at;
    }

    private static readonly Dictionary<(string Text, double Size, bool Bold, string? Font), double> Widths = [];

    /// <summary>The chart's own text width measure, remembered by what it varies by.</summary>
    public static double Width(string text, double size, bool bold = false, string? font = null)
    {
        lock (Widths)
        {
            if (Widths.TryGetValue((text, size, bold, font), out var w)) return w;
            // Past 20000 entries the whole cache is dropped rather than trimmed.
            if (Widths.Count > 20000) Widths.Clear();
            return Widths[(text, size, bold, font)] = ChartRenderer.TextWidth(text, size, bold, font);
        }
    }

    /// <summary>A level label's place: its height and how far it steps left from the plot's end.</summary>
    public readonly record struct Spot(double Y, double Shift);

    public static Rect LevelLabelRect(LevelShape level, Spot spot, double plotWidth, double textWidth)
    {
        var closable = ChartFrameBuilder.IsClosable(level);
        var end = plotWidth - spot.Shift;
        var left = end - textWidth - (closable ? CloseRoom : PlainRoom);
        // A closable label ends at the close box's right edge, end − 7. A plain label ends at end
        // − 6. For end 500 and text 60, closable spans 406 to 493 and plain spans 424 to 494.
        var right = closable ? CloseBox(end, spot.Y).Right : left + textWidth + 10;
        return new Rect(left, spot.Y - 15, right - left, LevelLabelHeight);
    }

    /// <summary>The close button's rectangle, the placer and the mouse's check both take.</summary>
    public static Rect CloseBox(double end, double labelY) => new(end - 22, labelY - 15, 15, LevelLabelHeight);

    /// <summary>An axis tag's rectangle: the full width of the axis, not the text's width — so one the
    /// placer leaves near another lands beside it, not over it.</summary>
    public static Rect AxisTagRect(ChartFrame frame, double y) =>
        new(frame.PlotWidth + 1, y - AxisTagHeight / 2, frame.Width - frame.PlotWidth - 1, AxisTagHeight);

    /// <summary>One structural comparison shared by the render violations and diagnostics. Callers
    /// provide whichever text measure their draw path uses; the rectangles and obstacles are shared.</summary>
    public static List<string> Crossings(ChartFrame frame, Func<string, double> textWidth)
    {
        var crossings = new List<string>();
        // The spots were placed using Width at size 11. The boxes here use the caller's measure,
        // so a different measure can show crossings the placer avoided.
        var spots = LevelLabelSpots(frame);
        var boxes = Enumerable.Range(0, frame.Levels.Count).Where(i => frame.Levels[i].Label.Length > 0)
            .Select(i => (frame.Levels[i].Label, LevelLabelRect(frame.Levels[i], spots[i], frame.PlotWidth, textWidth(frame.Levels[i].Label))))
            .ToList();
        Check(boxes, "chart label", crossings);
        // Past the main pane's top, bottom or left edge.
        var main = MainHeight(frame);
        // The 0.5px tolerances here and below ignore rounding contact.
        foreach (var (label, box) in boxes.Where(b => b.Item2.Top < -0.5 || b.Item2.Bottom > main + 0.5 || b.Item2.Left < -0.5))
            crossings.Add($"chart label cut by the chart's edge: «{label}»");
        foreach (var (label, box) in boxes)
            foreach (var (owner, rect) in Obstacles(frame))
            {
                var i = Rect.Intersect(box, rect);
                if (!i.IsEmpty && i.Width > 0.5 && i.Height > 0.5)
                    crossings.Add($"chart label on the chart's own {(owner.Length > 0 ? "text «" + owner + "»" : "box")}: «{label}»");
            }

        // A reserved region over any of the chart's own elements outside the reserved regions is a crossing.
        var elements = Obstacles(frame, everywhere: true).Where(o => o.Who != "zoom buttons"
            && !frame.Reserved.Any(r => r.Rect == o.Rect || r.Rect.Contains(Center(o.Rect)))).ToList();
        // The elements list has already dropped each reserved region itself and anything centred
        // inside one, so no region is counted against itself or its contents.
        foreach (var (who, rect) in frame.Reserved)
            foreach (var (owner, other) in elements)
            {
                var i = Rect.Intersect(rect, other);
                if (!i.IsEmpty && i.Width > 0.5 && i.Height > 0.5)
                    crossings.Add($"position tool {who} on the chart's own {(owner.Length > 0 ? "text «" + owner + "»" : "box")}");
            }
        for (var i = 0; i < frame.Reserved.Count; i++)
            for (var o = i + 1; o < frame.Reserved.Count; o++)
            {
                var x = Rect.Intersect(frame.Reserved[i].Rect, frame.Reserved[o].Rect);
                if (!x.IsEmpty && x.Width > 0.5 && x.Height > 0.5)
                    crossings.Add($"position tool parts on each other: {frame.Reserved[i].Who} and {frame.Reserved[o].Who}");
            }
        // An overlay panel sits wherever there is clear space, so any candle it covers is the placement's.
        foreach (var (who, box) in frame.Reserved.Where(r => r.Who is "panel" or "indicator panel"))
            if (CandleBoxes(frame.Mapper, box.Left, box.Right).Any(c => c.IntersectsWith(box)))
                crossings.Add(who == "panel" ? "the position panel covers a candle" : "the indicator panel covers a candle");

        var tagYs = AxisTagYs(frame);
        // Tag heights are per input index, so tagYs[i] matches PriceTags[i].
        Check(frame.PriceTags.Select((t, i) => (t.Text, AxisTagRect(frame, tagYs[i]))).ToList(), "axis price", crossings);
        var pinnedTag = frame.PriceTags.FindIndex(t => t.Pinned);
        // The pinned tag must sit exactly at its own price, within 0.01px.
        if (pinnedTag >= 0 && Math.Abs(tagYs[pinnedTag] - frame.PriceTags[pinnedTag].Position) > 0.01)
            crossings.Add($"the current price moved on the axis: {frame.PriceTags[pinnedTag].Text}");
        return crossings;
    }

    private static void Check(List<(string Who, Rect Rect)> boxes, string kind, List<string> problems)
    {
        for (var i = 0; i < boxes.Count; i++)
            for (var o = i + 1; o < boxes.Count; o++)
            {
                var r = Rect.Intersect(boxes[i].Rect, boxes[o].Rect);
                if (!r.IsEmpty && r.Width > 0.5 && r.Height > 0.5)
                    problems.Add($"{kind}s on each other: «{boxes[i].Who}» and «{boxes[o].Who}» ({r.Height:0.#} px)");
            }
    }

    /// <summary>The candles between two x positions, each as a box from its high to its low, half the
    /// bar spacing to either side (at least 1px) and a pixel taller at both ends.</summary>
    public static List<Rect> CandleBoxes(ChartMapper mapper, double left, double right)
    {
        List<Rect> boxes = [];
        // A null or empty mapper gives no boxes.
        if (mapper is not { Count: > 0 } m) return boxes;
        var half = Math.Max(1.0, m.Spacing / 2.0);
        // The index range is widened by half a bar on each side and clamped to the series.
        for (var i = Math.Max(0, (int)Math.Floor(m.IndexAt(left - half)));
             i <= Math.Min(m.Count - 1, (int)Math.Ceiling(m.IndexAt(right + half))); i++)
        {
            var bar = m.Series[i];
            var cx = m.X(i);
            var top = m.Y(bar.High);
            var bottom = m.Y(bar.Low);
            // Min and Abs keep the box valid whichever way Y maps prices.
            boxes.Add(new Rect(cx - half, Math.Min(top, bottom) - 1, half * 2, Math.Abs(bottom - top) + 2));
        }
        return boxes;
    }

    internal static Point Center(Rect r) => new(r.X + r.Width / 2.0, r.Y + r.Height / 2.0);
}

/// <summary>The chart's render cost, measured where the chart draws: one sample per render, medians
/// and tail percentiles over the run so far, cleared between launches by the caller.</summary>
public static class RenderStats
{
    private static readonly object Gate = new();
    private static readonly List<double> Samples = [];
    public static long Frames { get; private set; }

    public static void Add(double ms)
    {
        lock (Gate)
        {
            Frames++;
            Samples.Add(ms);
            // Past 20000 samples the oldest 10000 are dropped. The percentiles then cover recent
            // frames only, while Frames keeps counting all of them.
            if (Samples.Count > 20000) Samples.RemoveRange(0, 10000);
        }
    }

    /// <summary>Count, median, p95 and worst, in milliseconds; zeros before the first sample.</summary>
    public static (int Count, double P50, double P95, double Max) Summary()
    {
        lock (Gate)
        {
            if (Samples.Count == 0) return (0, 0, 0, 0);
            var sorted = Samples.Order().ToArray();
            // An even count takes the upper middle. The p95 index is floor(0.95·n), so with 20
            // samples it is the worst one.
            return (sorted.Length, sorted[sorted.Length / 2], sorted[(int)(sorted.Length * 0.95)], sorted[^1]);
        }
    }

    /// <summary>
    /// Frames is not reset here.
    /// </summary>
    public static void Reset() { lock (Gate) Samples.Clear(); }
}
