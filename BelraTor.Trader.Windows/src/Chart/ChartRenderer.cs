using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BelraTor.Trader.Core;

namespace BelraTor.Trader.Windows.Chart;

public static partial class ChartRenderer
{
    /// <summary>Pure drawing: everything here is a function of the frame, nothing of the session.
    /// Crisp stuff — grid, axes, bars, level lines — uses aligned-pen calls so lines
    /// land on whole device pixels (no blur). The freehand shapes (free drawing,
    /// trendlines, rectangles, path drawings), marks and labels go into a second pass with antialiasing on: a
    /// 45° or curved line cannot be made crisp, and a jagged freehand stroke would be a regression.</summary>
    public static void Draw(DrawingContext crisp, DrawingContext smooth, ChartFrame frame, double pixelsPerDip)
    {
        var p = frame.Palette;
        // The bottom 18 DIPs are the time strip. Time tags fill it from axisBottom + 1 with height
        // 17.
        double axisBottom = frame.Height - ChartFrameBuilder.TimeAxisHeight; // oscillator panes stack above, so only the last row carries it
        double mainH = frame.Panes[0].Height;
        crisp.DrawRectangle(Brush(p.Background), null, new Rect(0, 0, frame.Width, frame.Height));

        if (frame.ShowGrid)
        {
            var grid = new StreamGeometry();
            using (var g = grid.Open())
            {
                foreach (double y in frame.GridYs)
                    Line(g, 0, y, frame.PlotWidth, y);
                foreach (double x in frame.GridXs)
                    Line(g, x, 0, x, axisBottom); // vertical grid stops above the time strip
            }
            grid.Freeze();
            crisp.DrawGeometry(null, Pen(p.Grid, 1, true), grid);
        }

        // The axes sit under the series so a pale oscillator line doesn't vanish against both.
        // Every boundary the panes stacked is drawn here: price/time and the top of each
        // further pane.
        var axes = new StreamGeometry();
        using (var g = axes.Open())
        {
            Line(g, frame.PlotWidth, 0, frame.PlotWidth, frame.Height);
            Line(g, 0, axisBottom, frame.Width, axisBottom);
            foreach (var pane in frame.Panes.Skip(1))
                Line(g, 0, pane.Top, frame.Width, pane.Top);
        }
        axes.Freeze();
        crisp.DrawGeometry(null, Pen(p.Axis), axes);

        // ---- fills and candles (zones under the series) --
        crisp.PushClip(new RectangleGeometry(new Rect(0, 0, frame.PlotWidth, mainH)));
        foreach (var zone in frame.Fills)
        {
            var shape = new StreamGeometry();
            using (var g = shape.Open())
            {
                // Needs at least one point. The figure is filled but not stroked, since this call
                // passes no pen.
                g.BeginFigure(zone.Points[0], true, true);
                for (int i = 1; i < zone.Points.Length; i++)
                    g.LineTo(zone.Points[i], false, false);
            }
            shape.Freeze();
            crisp.DrawGeometry(Brush(zone.Color), null, shape);
        }
        DrawBars(crisp, frame, pixelsPerDip);
        crisp.Pop();

        // Histograms clip at every pane, not just the main one: an indicator histogram in an
        // oscillator lane would otherwise draw across the time strip below.
        crisp.PushClip(new RectangleGeometry(new Rect(0, 0, frame.PlotWidth, axisBottom)));
        foreach (var histogram in frame.Histograms)
            DrawHistogram(crisp, histogram);

        foreach (var line in frame.Levels)
        {
            // A ghost level keeps its own colour's alpha. Other levels are set to 170 on the main
            // target and 230 otherwise.
            var c = line.Ghost
                ? line.Color
                : ChartColors.WithAlpha(line.Color, line.Target == ViewModels.LineTarget.None ? (byte)170 : (byte)230);
            crisp.DrawLine(Pen(c, line.Width, line.Dashed),
                new Point(0, line.Y), new Point(frame.PlotWidth, line.Y));
        }
        crisp.Pop();

        // The rest of this method paints onto `smooth`: rectangles, paths, images and marks
        // clip to the plot area above the time strip.
        smooth.PushClip(new RectangleGeometry(new Rect(0, 0, frame.PlotWidth, axisBottom)));
        foreach (var r in frame.Rects)
            smooth.DrawRectangle(Brush(r.Fill), Pen(r.Stroke), r.Rect);
        foreach (var im in frame.Images)
        {
            var bitmap = ImageOf(im.File);
            if (bitmap == null)
                continue;
            // The lower bound keeps an image layer from becoming fully invisible at opacity 0.
            smooth.PushOpacity(Math.Clamp(im.Opacity, 0.05, 1.0));
            smooth.DrawImage(bitmap, im.Rect);
            smooth.Pop();
        }
        foreach (var path in frame.Paths)
            DrawPath(smooth, path);
        foreach (var line in frame.Lines)
            DrawPolyline(smooth, line);
        DrawMarks(smooth, frame);
        foreach (var segment in frame.Segments)
            smooth.DrawLine(Pen(segment.Color, segment.Width, segment.Dashed), new Point(segment.X1, segment.Y1), new Point(segment.X2, segment.Y2));
        DrawTradeMarks(smooth, frame);

        var levelLabelSpots = ChartLabels.LevelLabelSpots(frame, true);
        for (int li = 0; li < frame.Levels.Count; li++)
        {
            var level = frame.Levels[li];
            if (level.Label.Length == 0)
                continue;
            double y = levelLabelSpots[li].Y; // may sit off its line — see ChartLabels.LevelLabelSpots
            double right = frame.PlotWidth - levelLabelSpots[li].Shift;
            var text = Text(level.Label, 11, false, System.Windows.Media.Colors.White, pixelsPerDip);
            bool closable = ChartFrameBuilder.IsClosable(level);
            // 16 is the label box's 10 of padding plus a 6 margin to `right`. Closable levels
            // reserve 18 more for the close box.
            double boxLeft = right - text.Width - (closable ? ChartLabels.CloseRoom : ChartLabels.PlainRoom);
            if (Math.Abs(y - level.Y) > 0.5 || levelLabelSpots[li].Shift > 0) // a leader line where the label couldn't stay next to its own line
                smooth.DrawLine(Pen(level.Color), new Point(boxLeft - 1, y - 8), new Point(boxLeft - 12, level.Y));
            // The close cross is its own dark box, butting against the label: ✕ white on the label's
            // own colour read as nowhere near dark enough to tell the two apart.
            if (closable)
            {
                var cross = ChartFrameBuilder.CloseBox(right, y);
                smooth.DrawRoundedRectangle(Brush(ChartColors.WithAlpha(level.Color, 235)), null, cross, 2, 2);
                var glyph = Text("✕", 10, true, System.Windows.Media.Colors.White, pixelsPerDip);
                smooth.DrawText(glyph, new Point(cross.X + (cross.Width - glyph.Width) / 2, cross.Y + (cross.Height - glyph.Height) / 2));
            }
            // Labels always read left to right.
            smooth.DrawRoundedRectangle(Brush(ChartColors.WithAlpha(level.Color, level.Ghost ? (byte)255 : (byte)215)), null, new Rect(boxLeft, y - 15, text.Width + 10, ChartLabels.LevelLabelHeight), 2, 2);
            smooth.DrawText(text, new Point(boxLeft + 5, y - 15 + (ChartLabels.LevelLabelHeight - text.Height) / 2));
        }
        // Everything below this is drawn unclipped, so handles, boxes, texts and axis tags can
        // extend into the axis strips.
        smooth.Pop();

        foreach (var handle in frame.Handles)
            smooth.DrawRectangle(Brush(p.Selection), null, new Rect(handle.X - 3, handle.Y - 3, 7, 7));
        foreach (var box in frame.Boxes) // fill first, then the outline where there is one
            smooth.DrawRoundedRectangle(Brush(box.Fill), box.Stroke is { } outline ? Pen(outline) : null, box.Rect, box.Radius, box.Radius);
        // Labels go through the smooth context too — same condition as the level labels:
        // a formatted text drawn on the crisp (non-AA) context comes out with jagged glyph edges.
        foreach (var label in frame.Texts)
        {
            var text = Text(label.Text, label.Size, label.Bold, label.Color, pixelsPerDip, label.FontFamily, IsRightToLeft(label.Text));
            // Converts the baseline Y to the top-left origin that DrawText takes.
            double y = label.Y - text.Baseline; // Y is the text's baseline
            double x = label.RightAligned ? label.X - text.Width : label.X;
            if (label.Backdrop is { } backing)
                smooth.DrawRectangle(Brush(backing), null, new Rect(x - 2, y - 1, text.Width + 4, text.Height + 2));
            // An RTL run is drawn from its right edge, so its origin moves over by its width.
            smooth.DrawText(text, new Point(text.FlowDirection == FlowDirection.RightToLeft ? x + text.Width : x, y));
        }
        // Axis price flags: their own backings (the live price colour, a pending order's colour…)
        // squat in the same strip as the text, so this runs after it. A flag kept off its own
        // price gets a line back to the mark it came in for.
        var priceYs = ChartLabels.AxisTagYs(frame);
        for (int i = 0; i < frame.PriceTags.Count; i++)
        {
            var tag = frame.PriceTags[i];
            // AxisTagYs is read by the same index as PriceTags, so both lists must stay in step.
            var y = priceYs[i];
            var text = Text(tag.Text, 11, false, tag.Foreground, pixelsPerDip);
            if (Math.Abs(y - tag.Position) > 0.5) // a line only where the flag was actually kept off its price
                smooth.DrawLine(Pen(tag.Background), new Point(frame.PlotWidth - 8, tag.Position), new Point(frame.PlotWidth + 1, y));
            smooth.DrawRectangle(Brush(tag.Background), null, ChartLabels.AxisTagRect(frame, y));
            smooth.DrawText(text, new Point(frame.PlotWidth + 6, y - text.Height / 2));
        }
        foreach (var tag in frame.TimeTags)
        {
            var text = Text(tag.Text, 11, false, tag.Foreground, pixelsPerDip);
            var boxWidth = text.Width + 10;
            // The upper bound is floored at 0 because Math.Clamp throws when min exceeds max,
            // which would happen if the plot were narrower than the tag.
            var left = Math.Clamp(tag.Position - boxWidth / 2, 0.0, Math.Max(0, frame.PlotWidth - boxWidth));
            smooth.DrawRectangle(Brush(tag.Background), null, new Rect(left, axisBottom + 1, boxWidth, 17));
            smooth.DrawText(text, new Point(left + 5, axisBottom + (ChartFrameBuilder.TimeAxisHeight - text.Height) / 2));
        }
        if (frame.Tooltip is { } tip)
        {
            bool tipRight = IsRightToLeft(tip.Text);
            var text = Text(tip.Text, 11.5, false, p.Text, pixelsPerDip, null, tipRight);
            double width = text.Width + 14, height = text.Height + 10;
            // A tooltip that would overflow is flipped to the other side of the pointer, and
            // Math.Max keeps it from going past the top or left edge.
            double x = tip.X + width > frame.PlotWidth ? Math.Max(0, tip.X - width - 24) : tip.X;
            double y = tip.Y + height > axisBottom ? Math.Max(0, tip.Y - height - 26) : tip.Y;
            smooth.DrawRoundedRectangle(Brush(ChartColors.WithAlpha(p.Background, 240)), Pen(p.Axis), new Rect(x, y, width, height), 4, 4);
            smooth.DrawText(text, new Point(tipRight ? x + 7 + text.Width : x + 7, y + 5)); // RTL anchored from its right edge
        }
    }

    /// <summary>O(n) trade-mark rendering: filled arrow shapes grouped by color rather
    /// than per-mark DrawText calls.</summary>
    private static void DrawTradeMarks(DrawingContext dc, ChartFrame frame)
    {
        // Outlined in the page background: two orders at one price share a color group, so a
        // plain fill would draw their arrows into one solid lump.
        var edge = Pen(frame.Palette.Background);
        foreach (var group in frame.TradeMarks.GroupBy(m => m.Color))
        {
            var geometry = new StreamGeometry();
            using (var g = geometry.Open())
                foreach (var m in group)
                {
                    // Buys put the tip at (X, Y) with the body below it, so the arrow points up.
                    // Sells mirror this downward. The head is 12 wide and 8 tall, and the shaft
                    // 4.4 wide down to 13.
                    int d = m.Buy ? 1 : -1;
                    g.BeginFigure(new Point(m.X, m.Y), isFilled: true, isClosed: true);
                    g.LineTo(new Point(m.X - 6, m.Y + d * 8), true, false);
                    g.LineTo(new Point(m.X - 2.2, m.Y + d * 8), true, false);
                    g.LineTo(new Point(m.X - 2.2, m.Y + d * 13), true, false);
                    g.LineTo(new Point(m.X + 2.2, m.Y + d * 13), true, false);
                    g.LineTo(new Point(m.X + 2.2, m.Y + d * 8), true, false);
                    g.LineTo(new Point(m.X + 6, m.Y + d * 8), true, false);
                }
            geometry.Freeze();
            dc.DrawGeometry(Brush(group.Key), edge, geometry);
        }
    }

    private static void DrawBars(DrawingContext dc, ChartFrame frame, double pixelsPerDip)
    {
        // Every rectangle snaps to device pixels and is at least one of them. The floor is applied
        // in device pixels rather than DIPs so it still exists after snapping.
        double px = Math.Max(0.5, pixelsPerDip);
        // Snaps down onto the device-pixel grid. At pixelsPerDip 1.5, Down(10.5) = floor(15.75) /
        // 1.5 = 10.
        double Down(double v) => Math.Floor(v * px) / px;
        double Near(double v) => Math.Round(v * px) / px;
        double minDip = 1.0 / px;

        double half = frame.BarWidth / 2;
        // Nonzero rather than the StreamGeometry default EvenOdd: a wick box and its body box
        // overlap, and under EvenOdd the overlap would drop out as a hole in the candle.
        var up = new StreamGeometry { FillRule = FillRule.Nonzero };
        var down = new StreamGeometry { FillRule = FillRule.Nonzero };
        using (var gu = up.Open())
        using (var gd = down.Open())
            foreach (var c in frame.Candles)
            {
                var g = c.Up ? gu : gd;
                double x = Down(c.X);
                double top = Down(Math.Min(c.High, c.Low));
                // Wick height runs from the top pixel through the pixel holding the lower end, and
                // is at least one device pixel, so a High == Low candle still draws.
                double h = Math.Max(top + minDip, Down(Math.Max(c.High, c.Low)) + minDip) - top;
                Box(g, x, top, minDip, h);
                if (frame.Style == ChartStyle.Bars)
                {
                    double tick = Math.Max(minDip, Near(half));
                    // Bars style: the open tick sits left of the wick and the close tick right of
                    // it, one device pixel past the wick's column.
                    Box(g, x - tick, Down(c.Open), tick, minDip);
                    Box(g, x + minDip, Down(c.Close), tick, minDip);
                }
                else if (frame.BarWidth >= 2)
                {
                    double left = Near(c.X - half);
                    double width = Math.Max(2 * minDip, Near(frame.BarWidth));
                    // The smaller y is the body's upper edge on screen, since the box grows
                    // downward from it.
                    double bottom = Down(Math.Min(c.Open, c.Close));
                    // The body's size belongs to its own edges too: an open == close candle is still one
                    // device pixel, not a zero-height nothing.
                    double bodyH = Math.Max(minDip, Near(Math.Abs(c.Open - c.Close)));
                    Box(g, left, bottom, width, bodyH);
                }
            }
        up.Freeze();
        down.Freeze();
        dc.DrawGeometry(Brush(frame.Palette.Up), null, up);
        dc.DrawGeometry(Brush(frame.Palette.Down), null, down);
    }

    private static void DrawMarks(DrawingContext dc, ChartFrame frame)
    {
        // One geometry and one draw call per colour and kind, however many marks there are.
        foreach (var group in frame.Marks.GroupBy(m => (m.Color, m.Kind)))
        {
            var geometry = new StreamGeometry();
            using (var g = geometry.Open())
                foreach (var m in group)
                    switch (m.Kind)
                    {
                        case MarkKind.Up:
                            // Triangles sit 6 to 12 DIPs off the point, above it for Up and below
                            // it for Down, so they clear the candle end they mark.
                            g.BeginFigure(new Point(m.X, m.Y - 12), true, true);
                            g.LineTo(new Point(m.X - 4, m.Y - 6), false, false);
                            g.LineTo(new Point(m.X + 4, m.Y - 6), false, false);
                            break;
                        case MarkKind.Down:
                            g.BeginFigure(new Point(m.X, m.Y + 12), true, true);
                            g.LineTo(new Point(m.X - 4, m.Y + 6), false, false);
                            g.LineTo(new Point(m.X + 4, m.Y + 6), false, false);
                            break;
                        default: // a 3×3 filled square
                            Box(g, m.X - 1.5, m.Y - 1.5, 3, 3);
                            break;
                    }
            geometry.Freeze();
            dc.DrawGeometry(Brush(group.Key.Color), null, geometry);
        }
    }

    private static void DrawHistogram(DrawingContext dc, HistogramShape histogram)
    {
        var up = new StreamGeometry();
        var down = new StreamGeometry();
        using (var gu = up.Open())
        using (var gd = down.Open())
            for (int i = 0; i < histogram.Xs.Length; i++)
            {
                double top = Math.Min(histogram.Tops[i], histogram.Zero);
                double bottom = Math.Max(histogram.Tops[i], histogram.Zero);
                // A smaller y is higher on screen, so tops at or above the zero line get the Up
                // brush.
                Box(histogram.Tops[i] <= histogram.Zero ? gu : gd,
                    histogram.Xs[i] - histogram.BarWidth / 2, top,
                    Math.Max(1, histogram.BarWidth), Math.Max(1, bottom - top));
            }
        up.Freeze();
        down.Freeze();
        dc.DrawGeometry(Brush(histogram.Up), null, up);
        dc.DrawGeometry(Brush(histogram.Down), null, down);
    }

    private static void DrawPolyline(DrawingContext dc, PolylineShape line)
    {
        var geometry = new StreamGeometry();
        using (var g = geometry.Open())
        {
            bool started = false;
            for (int i = 0; i < line.Xs.Length; i++)
            {
                double y = line.Ys[i];
                // NaN ends the current figure, and the next real value begins a new one.
                if (double.IsNaN(y)) // warm-up gap: holding the previous value would extend a level that doesn't exist
                {
                    started = false;
                    continue;
                }
                var point = new Point(line.Xs[i], y);
                if (!started)
                {
                    g.BeginFigure(point, false, false);
                    started = true;
                }
                else
                    g.LineTo(point, true, true);
            }
        }
        geometry.Freeze();
        dc.DrawGeometry(null, Pen(line.Color, line.Width, line.Dashed), geometry);
    }

    private static void Line(StreamGeometryContext g, double x1, double y1, double x2, double y2)
    {
        g.BeginFigure(new Point(x1, y1), false, false);
        g.LineTo(new Point(x2, y2), true, false);
    }

    private static void Box(StreamGeometryContext g, double x, double y, double w, double h)
    {
        g.BeginFigure(new Point(x, y), true, true);
        g.LineTo(new Point(x + w, y), false, false);
        g.LineTo(new Point(x + w, y + h), false, false);
        g.LineTo(new Point(x, y + h), false, false);
    }

    private static SolidColorBrush Brush(Color color)
    {
        if (!Brushes.TryGetValue(color, out var brush))
        {
            brush = new SolidColorBrush(color);
            // Frozen brushes and pens can be shared across every frame without change
            // notification.
            brush.Freeze();
            Brushes[color] = brush;
        }
        return brush;
    }

    private static Pen Pen(Color color, double width = 1, bool dashed = false)
    {
        if (!Pens.TryGetValue((color, width, dashed), out var pen))
        {
            pen = new Pen(Brush(color), width);
            if (dashed)
                pen.DashStyle = new DashStyle([4 / width, 3 / width], 0);
            pen.Freeze();
            Pens[(color, width, dashed)] = pen;
        }
        return pen;
    }

    /// <summary>Dotted and dashed strokes, cached on (color, width, style) the same way Pen is,
    /// for the same allocation reason.</summary>
    private static Pen StyledPen(Color color, double width, Core.Charts.LineStyle style)
    {
        if (style == Core.Charts.LineStyle.Solid)
            return Pen(color, width);
        if (!StyledPens.TryGetValue((color, width, style), out var pen))
        {
            // Unlike Pen, these dash arrays are not divided by width, so the pattern scales with
            // it. Dotted at width 2 draws 2-DIP dots with 4-DIP gaps.
            pen = new Pen(Brush(color), width)
            {
                DashStyle = style switch
                {
                    Core.Charts.LineStyle.Dotted => new DashStyle([1, 2], 0),
                    Core.Charts.LineStyle.SparseDotted => new DashStyle([5, 2, 1, 2], 0),
                    _ => new DashStyle([5, 3], 0) // Dashed
                },
                DashCap = PenLineCap.Flat,
            };
            pen.Freeze();
            StyledPens[(color, width, style)] = pen;
        }
        return pen;
    }

    private static BitmapSource? ImageOf(string file)
    {
        // Lookup, load and insert all run under one lock, so concurrent callers for the same path
        // load it only once.
        lock (Images)
        {
            if (Images.TryGetValue(file, out var cached))
                return cached;
            BitmapSource? image = null;
            try
            {
                if (File.Exists(file))
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // OnLoad reads the whole file during EndInit, so the bitmap does not hold the
                    // file open afterwards.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.UriSource = new Uri(file, UriKind.Absolute);
                    bitmap.EndInit();
                    bitmap.Freeze();
                    image = bitmap;
                }
            }
            catch (Exception ex) when (ex is IOException or NotSupportedException or UriFormatException
                                           or UnauthorizedAccessException or ArgumentException or InvalidOperationException
                                           or FormatException)
            {
                // an unreadable file is cached as a miss below
            }
            // A null is stored on purpose: a missing or unreadable file is not retried on later
            // calls.
            Images[file] = image;
            return image;
        }
    }

    private static readonly Typeface Face = new("Segoe UI"), BoldFace = new(new FontFamily("Segoe UI"), FontStyles.Normal, FontWeights.SemiBold, FontStretches.Normal);

    private static readonly Dictionary<Color, SolidColorBrush> Brushes = new();
    private static readonly Dictionary<(Color, double, bool), Pen> Pens = new();
    private static readonly Dictionary<(string, double, bool, Color, bool), FormattedText> Texts = new();
    private static readonly Dictionary<(Color, double, Core.Charts.LineStyle), Pen> StyledPens = new();
    // Null entries cache a miss (the file was removed or never decoded), so an image layer for a
    // vanished path doesn't hit the disk on every redraw of the pane.
    private static readonly Dictionary<string, BitmapSource?> Images = new(StringComparer.OrdinalIgnoreCase);
    // Per-family typefaces cached alongside the default ones: a draw that names no font is unchanged, and one that does
    // stops paying a font lookup for every redraw of the same glyph.
    private static readonly Dictionary<string, Typeface> Faces = new();

    /// <summary>The drawn size of <paramref name="text"/> in Segoe UI, device-independent — for laying
    /// other geometry around text the renderer draws.</summary>
    public static double TextWidth(string text, double size, bool bold = false, string? font = null)
        => Text(text, size, bold, Colors.Black, 1, font).WidthIncludingTrailingWhitespace;

    /// <summary>Arabic text is complex-script shaped by the text renderer; this only decides
    /// the flow direction from the first letter. No presentation-form generation.</summary>
    private static bool IsRightToLeft(string text)
    {
        foreach (var character in text)
        {
            // The first Arabic-block character (U+0600 to U+06FF) means RTL. Any other letter seen
            // first means LTR. Digits and punctuation are skipped, and an empty or letterless
            // string is LTR.
            if (character is >= '\u0600' and <= '\u06FF')
                return true;
            if (char.IsLetter(character))
                return false;
        }
        return false;
    }

    /// <summary>Spacing of a stack of axis flags — two tags whose prices sit within one gap of
    /// each other would otherwise print one on top of the other.
    /// <para>A flag clear of the one above it is not stacked but anchored: an isolated
    /// flag — the live-price tag, the tag of the line being edited — reads the price it came in for,
    /// instead of sliding because some other flag is near.</para></summary>
    public static double[] UnstackTags(IReadOnlyList<double> positions, double gap)
    {
        int[] order = [.. Enumerable.Range(0, positions.Count).OrderBy(i => positions[i])];
        var ys = new double[positions.Count];
        int start = 0; // first tag in the run this one stacks on
        for (int k = 0; k < order.Length; k++)
        {
            double want = positions[order[k]];
            // Compared against where the previous flag ended up after its run was shifted, not
            // against its price.
            if (k == 0 || want >= ys[order[k - 1]] + gap)
            {
                // Clear of the flag above: it sits exactly on its own price and starts a new run.
                ys[order[k]] = want;
                start = k;
                continue;
            }

            // Collides: place it one gap below the previous flag of the run.
            ys[order[k]] = ys[order[k - 1]] + gap;

            // Then shift the whole run so it is centred on the prices it stands for, but never
            // up into the run above it.
            double wanted = Enumerable.Average(Enumerable.Range(start, k - start + 1), j => positions[order[j]]);
            double crowded = Enumerable.Average(Enumerable.Range(start, k - start + 1), j => ys[order[j]]);
            double raise = wanted - crowded;
            if (start > 0)
                raise = Math.Max(raise, ys[order[start - 1]] + gap - ys[order[start]]);
            for (int j = start; j <= k; j++)
                ys[order[j]] += raise;
        }
        // Indexed like the input, not in sorted order. An empty list gives an empty array.
        return ys;
    }

    private static FormattedText Text(string text, double size, bool bold, Color color, double pixelsPerDip, string? font = null, bool direction = false)
    {
        // Texts in the default faces are cached on (text, size, bold, colour, direction); the
        // guard below keeps a session of ever-changing strings from pinning them all.
        var key = (text, size, bold, color, direction);
        // A named font always builds a new text, so these never enter the cache. Only the Typeface
        // is kept.
        if (font != null || !Texts.TryGetValue(key, out var cached))
        {
            // The whole cache is dropped at once past 4000 entries rather than evicting
            // selectively.
            if (Texts.Count > 4000)
                Texts.Clear();
            var face = bold ? BoldFace : Face;
            if (font != null && !Faces.TryGetValue(font, out face))
                Faces[font] = face = new Typeface(new FontFamily(font), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            cached = new FormattedText(text, System.Globalization.CultureInfo.InvariantCulture, direction ? FlowDirection.RightToLeft : FlowDirection.LeftToRight, face, size, Brush(color), pixelsPerDip);
            if (font != null)
                return cached; // texts in a named font are not cached
            Texts[key] = cached;
        }
        return cached;
    }
}
