/*
 * Renders annotation drawings (marks, text, notes, tables, callouts, labels, signposts, flags) and
 * supplies the path, label and channel helpers other builders share. BuildAnnotation dispatches on
 * d.Kind; each painter appends PathShape and TextShape entries to frame.Paths and frame.Texts and
 * records selection geometry in the builder's shared hit state: _hitLines (polylines), _box (a
 * union rectangle) and _closed (one interior polygon). Path, Line, Trend and Shape draw and also
 * register hit geometry, while Paint and Arrowhead only draw, and Grab, GrabBox and GrabInside
 * only register. Annotation painters measure their text with AnnotMeasure first, lay out leaders
 * or tails from that size, then call AnnotBox, which paints the card and merges its rectangle into
 * _box.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Windows.Localization;

namespace BelraTor.Trader.Windows.Chart;

/// <summary>
/// Chart drawing renderers: annotation marks and the shared path, label
/// and channel helpers, each with its own hit geometry.
/// </summary>
public static partial class DrawingShapes
{
    /// <summary>One drawing's renderer and hit geometry.</summary>
    private sealed partial class Builder
    {
        /// <summary>
        /// Returns true when d.Kind is an annotation kind it painted, false otherwise. anchors is
        /// passed by ref because AnchoredText replaces it. Every case reads anchors[0], and
        /// PriceNote, Callout and Image also read anchors[1], so the array must hold that many
        /// points.
        /// </summary>
        private bool BuildAnnotation(ref Point[] anchors)
        {
            switch (d.Kind)
            {
                case DrawingKind.ArrowMarkUp:
                case DrawingKind.ArrowMarkDown:
                    Sign(anchors[0], d.Kind == DrawingKind.ArrowMarkUp);
                    return true;
                case DrawingKind.ThumbsUp:
                case DrawingKind.ThumbsDown:
                    Glyph(anchors[0], d.Kind == DrawingKind.ThumbsUp ? "👍" : "👎", 22);
                    return true;
                case DrawingKind.StopSign:
                    Stop(anchors[0]);
                    return true;
                case DrawingKind.CheckMark:
                    Check(anchors[0]);
                    return true;
                case DrawingKind.LabelUp:
                case DrawingKind.LabelDown:
                    PriceLabel(anchors[0], d.Kind == DrawingKind.LabelUp);
                    return true;
                case DrawingKind.Text:
                    Text(anchors[0].X, anchors[0].Y);
                    return true;
                case DrawingKind.AnchoredText:
                    // AnchoredText ignores the anchors and uses d.ScreenX/ScreenY as the text's
                    // top, putting the baseline one font size lower: ScreenY 100 with FontSize 14
                    // gives baseline 114.
                    Text(d.ScreenX, d.ScreenY + d.FontSize);
                    // The single replacement anchor is the stored top-left point, so the handle
                    // sits where the text block starts rather than on its baseline.
                    anchors = [new Point(d.ScreenX, d.ScreenY)];
                    return true;
                case DrawingKind.Note:
                case DrawingKind.AnchoredNote:
                    // Both note kinds share one painter; the flag selects the pin form for
                    // AnchoredNote and the dog-ear sheet for Note.
                    AnnotNote(anchors[0], d.Kind == DrawingKind.AnchoredNote);
                    return true;
                case DrawingKind.PriceNote:
                    AnnotPriceNote(anchors[0], anchors[1]);
                    return true;
                case DrawingKind.Table:
                    AnnotTable(anchors[0]);
                    return true;
                case DrawingKind.Callout:
                    AnnotCallout(anchors[0], anchors[1]);
                    return true;
                case DrawingKind.Comment:
                    AnnotComment(anchors[0]);
                    return true;
                case DrawingKind.PriceLabel:
                    AnnotPriceLabel(anchors[0]);
                    return true;
                case DrawingKind.Signpost:
                    AnnotSignpost(anchors[0]);
                    return true;
                case DrawingKind.Flag:
                    AnnotFlag(anchors[0]);
                    return true;
                case DrawingKind.Image:
                    AnnotImage(anchors[0], anchors[1]);
                    return true;
                case DrawingKind.Icon:
                    AnnotIcon(anchors[0]);
                    return true;
                // Any other kind falls through with nothing drawn or registered, leaving it to
                // other builders.
                default:
                    return false;
            }
        }

        /// <summary>A stroked path that also joins the hit model; closed
        /// paths get their closing edge added.</summary>
        private void Path(Point[] points, bool closed = false, Color? fill = null,
            LineStyle? style = null, Color? stroke = null, double? width = null)
        {
            // Stroke colour, width and style fall back to _color, _width and d.Style, so a helper
            // call without overrides matches the drawing's own settings.
            frame.Paths.Add(new PathShape(points, closed, stroke ?? _color,
                width ?? _width, style ?? d.Style, fill));
            // Open paths, and closed ones of two points or fewer, are hit-tested as given. Longer
            // closed paths repeat their first point so the closing edge is selectable too: [A,B,C]
            // becomes [A,B,C,A].
            if (!closed || points.Length <= 2)
            {
                _hitLines.Add(points);
            }
            else
            {
                _hitLines.Add([.. points, points[0]]);
            }
        }

        /// <summary>A path that is drawn only, without hit geometry.</summary>
        private void Paint(Point[] points, bool closed = false, Color? color = null, double width = 1,
            Color? fill = null, LineStyle style = LineStyle.Solid)
        {
            // Defaults to width 1 and a solid line rather than d.Style, and adds nothing to the
            // hit lists, so decorations never widen the selectable area.
            frame.Paths.Add(new PathShape(points, closed, color ?? _color, width, style, fill));
        }

        private void Line(Point a, Point b, LineStyle? style = null,
            Color? color = null)
        {
            // Routed through Path, so the segment is both drawn and hit-testable.
            Path([a, b], false, null, style, color);
        }

        private void Label(double x, double y, string text, Color? color = null,
            double size = 10.5)
        {
            // Adds no hit geometry; a label is only selectable if some other geometry covers it.
            frame.Texts.Add(new TextShape(x, y, text, color ?? _color, size,
                false, null, false, null));
        }

        private void Tag(double x, double y, string text, Color background,
            Color? color = null, double size = 11, bool bold = false,
            bool right = false)
        {
            // Ink defaults to Contrast of the background, which keeps text readable on both light
            // and dark plates.
            frame.Texts.Add(new TextShape(x, y, text,
                color ?? Contrast(background), size, bold, background, right, null));
        }

        private void Grab(Point[] points)
        {
            _hitLines.Add(points);
        }

        private void GrabBox(Rect box)
        {
            // The first call replaces the empty box; later calls grow it to the union, so several
            // parts of one mark select as a single rectangle.
            _box = _box.IsEmpty ? box : Rect.Union(_box, box);
        }

        private void GrabInside(params Point[] polygon)
        {
            // Replaces rather than appends: only the last polygon passed, here or in Shape, counts
            // as the interior.
            _closed = polygon;
        }

        /// <summary>The drawing's fill opacity 1-100 when set, else the given alpha.</summary>
        private Color FillOf(int alpha = 38, Color? color = null) =>
            ChartColors.WithAlpha(color ?? _color,
                d.FillOpacity is > 0 and <= 100
                    ? (byte)Math.Round(d.FillOpacity * 2.55) : (byte)alpha);

        private void Trend(Point a, Point b, LineStyle? style = null,
            Color? color = null)
        {
            // Extends the segment according to d.RayLeft and d.RayRight, then draws it through
            // Line so the extended length is also hit-testable.
            var (from, to) = Extend(a, b, d.RayLeft, d.RayRight);
            Line(from, to, style, color);
        }

        /// <summary>Pushes either end of a segment out along its direction.</summary>
        private static (Point, Point) Extend(Point a, Point b, bool left, bool right)
        {
            Point from = a, to = b;
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double length = Math.Sqrt(dx * dx + dy * dy);
            // Segments shorter than 0.001 are returned unchanged, which avoids dividing by a
            // near-zero length when both points coincide.
            if (length > 0.001)
            {
                if (right)
                {
                    // dx/length and dy/length form the unit direction, so the end moves Far units
                    // along the line: a(0,0), b(3,4) gives length 5 and direction (0.6, 0.8).
                    to = new Point(b.X + dx / length * Far, b.Y + dy / length * Far);
                }
                if (left)
                {
                    from = new Point(a.X - dx / length * Far, a.Y - dy / length * Far);
                }
            }
            return (from, to);
        }

        /// <summary>A filled arrowhead at the tip of a segment.</summary>
        private void Arrowhead(Point from, Point tip, Color? color = null)
        {
            // The two barbs sit 0.4 rad either side of the backward direction. Their length grows
            // with the line width: _width 1.5 gives 12 px. The triangle is filled and registers no
            // hit geometry.
            double angle = Math.Atan2(tip.Y - from.Y, tip.X - from.X);
            double length = 9 + _width * 2;
            Point left = new(tip.X - length * Math.Cos(angle - 0.4),
                tip.Y - length * Math.Sin(angle - 0.4));
            Point right = new(tip.X - length * Math.Cos(angle + 0.4),
                tip.Y - length * Math.Sin(angle + 0.4));
            frame.Paths.Add(new PathShape([tip, left, right], true,
                color ?? _color, 1, LineStyle.Solid, color ?? _color));
        }

        /// <summary>Parallel lines at the given levels of the third point's
        /// offset, optionally labelled and filled between the outer lines.</summary>
        private void Channel(Point a, Point b, Point c, double[] levels, bool labels)
        {
            double dx = b.X - a.X;
            // baseY is the a-b line's height at c.X by linear interpolation; a vertical a-b falls
            // back to a.Y. Example: a(0,100), b(100,200), c(50,50) gives baseY 150 and offset
            // -100, so level 0.5 draws from (0,50) to (100,150).
            double baseY = Math.Abs(dx) < 0.001
                ? a.Y : a.Y + (b.Y - a.Y) * (c.X - a.X) / dx;
            double offset = c.Y - baseY;
            // Only the fill test uses these copies; each Trend call reads the ray flags again
            // itself.
            bool rayRight = d.RayRight;
            bool rayLeft = d.RayLeft;
            Point[]? first = null;
            Point[]? last = null;
            foreach (double level in levels)
            {
                Point from = new(a.X, a.Y + offset * level);
                Point to = new(b.X, b.Y + offset * level);
                Trend(from, to);
                // first keeps the first level's segment and last the most recent, so the fill
                // spans the outermost lines in list order, not by value.
                if (first == null)
                {
                    first = [from, to];
                }
                last = [from, to];
                if (labels)
                {
                    // The label sits 4 px right of the segment's rightmost end and shows level×100
                    // with one decimal, so 0.618 becomes "61.8". The invariant culture keeps the
                    // decimal point.
                    Label(Math.Max(from.X, to.X) + 4, to.Y - 3,
                        (level * 100).ToString("0.0", CultureInfo.InvariantCulture));
                }
            }
            // The band is built from the unextended endpoints, so it is skipped when either ray is
            // on and would outrun it. It is also skipped when levels is empty, because first stays
            // null.
            if (first != null && last != null && d.Fill && !rayLeft && !rayRight)
            {
                frame.Paths.Add(new PathShape([first[0], first[1], last[1], last[0]],
                    true, Colors.Transparent, 0, LineStyle.Solid, FillOf(28)));
            }
        }

        /// <summary>
        /// Treat the corners as a closed polygon: outline spliced into
        /// the hit model so polygon/rectangle/circle selection works on
        /// a filled shape.
        /// </summary>
        private void Shape(Point[] corners)
        {
            // Fill uses FillOf's default alpha 38 unless d.FillOpacity overrides it, and only when
            // d.Fill is set.
            frame.Paths.Add(new PathShape(corners, true, _color, _width, d.Style,
                d.Fill ? FillOf() : null));
            // The outline is always closed for hit testing. The corners become the interior
            // polygon only when filled, so an unfilled shape selects on its edges alone.
            _hitLines.Add([.. corners, corners[0]]);
            if (d.Fill)
            {
                _closed = corners;
            }
        }

        /// <summary>Best ink/back-mark pair: white over the dark chart,
        /// near-black over light fills.</summary>
        private static Color Contrast(Color c) =>
            c.R * 0.299 + c.G * 0.587 + c.B * 0.114 > 150
                ? Color.FromRgb(18, 20, 23) : Colors.White;

        // ===== Annotations ==================================================
        // Every mark carries its own text and is measured first, then pushed
        // to the shared painter at its measured size.

        private string AnnotText() =>
            string.IsNullOrEmpty(d.Text)
                ? Loc.Get("Annot_Default_" + d.Kind) : d.Text;

        /// <summary>A +/- resize caps 6..72.</summary>
        private double AnnotSize => Math.Clamp(d.FontSize, 6, 72);

        /// <summary>The text block's size at the current font size.</summary>
        private static Size AnnotMeasure(string text, double size)
        {
            // The flag tells CardSize whether any character lies in the Arabic Unicode block
            // U+0600–U+06FF. Its third result is discarded.
            var (width, height, _) = CardSize(text, size,
                text.Any(c => c is >= '\u0600' and <= '\u06FF'));
            return new Size(width, height);
        }

        /// <summary>A rounded card outline (annotation note, table, comment).</summary>
        private static Point[] AnnotRounded(Rect r, double radius)
        {
            // The radius is capped at half the shorter side so opposite arcs cannot cross. Each
            // corner adds 5 points over a quarter turn in steps of π/8, giving 20 points, listed
            // top-right, bottom-right, bottom-left, top-left.
            radius = Math.Min(radius, Math.Min(r.Width, r.Height) / 2);
            List<Point> points = [];
            void Corner(double cx, double cy, double from)
            {
                for (int k = 0; k <= 4; k++)
                {
                    double t = from + k * Math.PI / 8;
                    points.Add(new(cx + radius * Math.Cos(t),
                        cy + radius * Math.Sin(t)));
                }
            }
            Corner(r.Right - radius, r.Top + radius, -Math.PI / 2);
            Corner(r.Right - radius, r.Bottom - radius, 0);
            Corner(r.Left + radius, r.Bottom - radius, Math.PI / 2);
            Corner(r.Left + radius, r.Top + radius, Math.PI);
            return [.. points];
        }

        /// <summary>
        /// A filled text card; doubles as the annotation hit box. The card
        /// plus its padding is the layout unit: no extra font leading is
        /// added below it, so a mark never drifts from its own anchor.
        /// </summary>
        private Rect AnnotBox(Point at, string text, double size,
            Color? fill = null, Color? ink = null, double pad = 6)
        {
            var textSize = AnnotMeasure(text, size);
            // Card size is the text size plus the padding on each side, less 2 in height: 60×14
            // text with pad 6 gives a 72×24 card at the anchor.
            var r = new Rect(at.X, at.Y,
                textSize.Width + 2 * pad, textSize.Height + 2 * pad - 2);
            Color c = fill ?? _color;
            // Selected cards get the palette's selection stroke at width 1.5, otherwise an opaque
            // edge in the fill colour. The body is the fill colour at alpha 235.
            Paint(AnnotRounded(r, 4), true, selected
                ? palette.Selection : ChartColors.WithAlpha(c, 255),
                selected ? 1.5 : 1, ChartColors.WithAlpha(c, 235));
            // Baseline placement: card top 100, pad 6, size 12 gives 100 + 5 + 11.4 = 116.4.
            frame.Texts.Add(new(r.X + pad, r.Y + pad - 1 + size * 0.95, text,
                ink ?? Contrast(c), size, false));
            // The card is the mark's hit box, so callers that also draw tails or poles must
            // register those separately if they should select.
            GrabBox(r);
            return r;
        }

        private void Text(double x, double baseline)
        {
            string text = AnnotText();
            double size = AnnotSize;
            var measured = AnnotMeasure(text, size);
            // A tight, non-leading frame: the Text tool's own font size must
            // not drift from where the mark was placed.
            var card = new Rect(x - 3, baseline - size * 1.05 - 2,
                measured.Width + 6, measured.Height + 4);
            if (d.OptionOn("background"))
            {
                // Background uses FillOf(60), so a set fill opacity takes precedence over alpha
                // 60.
                Paint(AnnotRounded(card, 3), true, Colors.Transparent, 0,
                    fill: FillOf(60));
            }
            if (d.OptionOn("border"))
            {
                Paint(AnnotRounded(card, 3), true, _color, 1);
            }
            frame.Texts.Add(new(x, baseline, text, _color, size,
                d.OptionOn("bold")));
            // Assigned directly rather than through GrabBox, so this card replaces any box
            // registered earlier for the drawing.
            _box = card;
            if (selected)
            {
                frame.Paths.Add(new([card.TopLeft, card.TopRight,
                    card.BottomRight, card.BottomLeft], true,
                    palette.Selection, 1, LineStyle.Dashed));
            }
        }

        /// <summary>The note: a dog-ear sheet mark, or a map pin
        /// for the anchored pin tool.</summary>
        private void AnnotNote(Point p, bool pin)
        {
            Rect card;
            if (pin)
            {
                // The pin's head circle, radius 8, is centred 16 px above the anchor.
                var head = new Point(p.X, p.Y - 16);
                List<Point> outline = [p];
                // The 25 arc points run from 0.75π to 2.25π after the quarter-turn shift, leaving
                // the gap facing down. Starting the outline at p closes it into a point that
                // touches the anchor.
                outline.AddRange(Enumerable.Range(0, 25)
                    .Select(k => Math.PI * (0.25 + 1.5 * k / 24))
                    .Select(t => new Point(head.X + 8 * Math.Cos(t + Math.PI / 2),
                        head.Y + 8 * Math.Sin(t + Math.PI / 2))));
                frame.Paths.Add(new(outline.ToArray(), true, _color,
                    1, LineStyle.Solid, _color));
                Paint(TrendCircle(head, 3), true, Colors.White, 1, Colors.White);
                // Hit box covers the whole pin: 18 px wide around the anchor and 25 px up to just
                // past the head's top edge.
                card = new(p.X - 9, p.Y - 25, 18, 25);
            }
            else
            {
                // Dog-ear mark, not a sticky rectangle.
                Rect sheet = new(p.X, p.Y - 18, 16, 18);
                // The 16×18 sheet has its bottom-left corner on the anchor, and the top-right
                // corner is cut 5 px on each side for the dog-ear.
                Point[] sheetOutline =
                [
                    sheet.TopLeft, new(sheet.Right - 5, sheet.Top),
                    new(sheet.Right, sheet.Top + 5), sheet.BottomRight,
                    sheet.BottomLeft
                ];
                // Filled in the drawing colour with a contrasting edge; the two rules below use
                // the same contrast ink.
                frame.Paths.Add(new(sheetOutline, true, Contrast(_color),
                    1, LineStyle.Solid, _color));
                Paint([new(sheet.Left + 3, sheet.Top + 8),
                    new(sheet.Right - 3, sheet.Top + 8)], false,
                    Contrast(_color), 1.2);
                Paint([new(sheet.Left + 3, sheet.Top + 12),
                    new(sheet.Right - 3, sheet.Top + 12)], false,
                    Contrast(_color), 1.2);
                card = sheet;
            }
            GrabBox(card);
            // Note marks start with a blank text, so the
            // visible text card belongs to the entered note; the dot/pin
            // and dog-ear mark remain the pre-edit anchor.
            if (selected || d.OptionOn("always"))
            {
                // The text card sits 4 px right of the mark and 2 px above its top, and appears
                // only while selected or when the "always" option is on.
                AnnotBox(new(card.Right + 4, card.Top - 2), AnnotText(), AnnotSize);
            }
        }

        /// <summary>The anchored price note: leader + head dot + text
        /// right of the drag end, or left of it when dragged leftwards.</summary>
        private void AnnotPriceNote(Point a, Point b)
        {
            // The leader is drawn with Paint and registered separately with Grab, so it is
            // selectable without taking d.Style.
            Paint(new[] { a, b }, false, _color, 1);
            Grab(new[] { a, b });
            Paint(TrendCircle(a, 3.5), true, _color, 1, fill: palette.Background);
            // With text, the price stays on the first line and the note follows on a second.
            string text = string.IsNullOrEmpty(d.Text)
                ? Price(d.Price1) : Price(d.Price1) + "\n" + d.Text;
            var card = AnnotMeasure(text, AnnotSize);
            // card.Width + 12 equals AnnotBox's width at the default pad 6, so a leftward drag
            // puts the card's right edge exactly on b.
            double left = b.X >= a.X ? b.X : b.X - card.Width - 12;
            AnnotBox(new(left, b.Y - (card.Height + PanelPad) / 2), text, AnnotSize);
        }

        /// <summary>The text table: a grid of cells in reading order, the
        /// first row in the line colour, grid lines between.</summary>
        private void AnnotTable(Point p)
        {
            // Carriage returns are stripped and each line becomes a row. A row splits on tabs when
            // it has one, otherwise on '|', so rows may use different separators. Split always
            // yields at least one row, so the Max calls below have input.
            List<string[]> rows = AnnotText().Replace("\r", "")
                .Split('\n')
                .Select(r => r.Split(r.Contains('\t') ? '\t' : '|')).ToList();
            // Column count is the longest row, and shorter rows get blank cells: "A|B\n1|2|3"
            // gives 3 columns.
            int cols = rows.Max(r => r.Length);
            double size = AnnotSize;
            double[] colW = Enumerable.Range(0, cols)
                .Select(c => rows.Max(r => c < r.Length
                    ? AnnotMeasure(r[c].Trim(), size).Width : 0) + 12).ToArray();
            // Row height comes from measuring "Ag" plus 6, so every row is the same height
            // whatever its text.
            double rowH = AnnotMeasure("Ag", size).Height + 6;
            var grid = new Rect(p.X, p.Y, colW.Sum(), rowH * rows.Count);
            Paint([grid.TopLeft, grid.TopRight, grid.BottomRight,
                grid.BottomLeft], true, _color, 1,
                fill: ChartColors.WithAlpha(palette.Background, 235));
            // The first row is covered by a solid band in the line colour; its text then uses
            // Contrast ink and bold.
            Paint([grid.TopLeft, grid.TopRight,
                new(grid.Right, grid.Top + rowH),
                new(grid.Left, grid.Top + rowH)],
                true, _color, 1, fill: _color);
            bool rtl = Loc.IsRtl;
            for (int r = 0; r < rows.Count; r++)
            {
                // In right-to-left layouts the columns run leftward from the right edge, so column
                // 0 ends up rightmost.
                double x = rtl ? grid.Right : grid.Left;
                for (int c = 0; c < cols; c++)
                {
                    string cell = c < rows[r].Length ? rows[r][c].Trim() : "";
                    double cellLeft = rtl ? x - colW[c] : x;
                    frame.Texts.Add(new(cellLeft + 6, grid.Top + r * rowH +
                        3 + size * 0.95, cell,
                        r == 0 ? Contrast(_color) : palette.Text,
                        size, r == 0));
                    x = rtl ? x - colW[c] : x + colW[c];
                    // A separator follows each column but the last; the horizontal rule at each
                    // row's top (r > 0) includes the header's lower edge.
                    if (c < cols - 1)
                    {
                        Paint([new(x, grid.Top), new(x, grid.Bottom)],
                            false, ChartColors.WithAlpha(_color, 150), 1);
                    }
                }
                if (r > 0)
                {
                    Paint([new(grid.Left, grid.Top + r * rowH),
                        new(grid.Right, grid.Top + r * rowH)], false,
                        ChartColors.WithAlpha(_color, 150), 1);
                }
            }
            GrabBox(grid);
        }

        /// <summary>Callout: text box + leader to the near-edge tail point.</summary>
        private void AnnotCallout(Point target, Point at)
        {
            string text = AnnotText();
            var card = AnnotMeasure(text, AnnotSize);
            // This box is built only to aim the tail, matching AnnotBox's width at pad 6. The tail
            // is painted first so the card drawn after covers its base.
            var box = new Rect(at.X, at.Y, card.Width + 12, card.Height + PanelPad);
            AnnotTail(box, target);
            AnnotBox(at, text, AnnotSize);
        }

        /// <summary>A callout's leader, from the box's near edge to its
        /// point.</summary>
        private void AnnotTail(Rect box, Point target)
        {
            Point c = new(box.X + box.Width / 2, box.Y + box.Height / 2);
            double dx = target.X - c.X, dy = target.Y - c.Y;
            // Comparing |dx|·height with |dy|·width picks the edge facing the target without
            // dividing. Box 100×40, dx 60, dy 30: 2400 < 3000, so the 14 px base sits on the
            // bottom edge; otherwise a 12 px base goes on a side, 1 px inside the edge.
            var (side1, side2) = Math.Abs(dx) * box.Height
                > Math.Abs(dy) * box.Width
                ? (new Point(dx > 0 ? box.Right - 1 : box.Left + 1, c.Y - 6),
                    new Point(dx > 0 ? box.Right - 1 : box.Left + 1, c.Y + 6))
                : (new Point(c.X - 7, dy > 0 ? box.Bottom - 1 : box.Top + 1),
                    new Point(c.X + 7, dy > 0 ? box.Bottom - 1 : box.Top + 1));
            Paint([side1, target, side2], true, _color, 1,
                fill: ChartColors.WithAlpha(_color, 235));
            // The hit segment runs from the box centre, not from the drawn base, so clicks along
            // the tail select the callout.
            Grab([c, target]);
        }

        /// <summary>Comment: rounded box + downward tail from its base.</summary>
        private void AnnotComment(Point p)
        {
            string text = AnnotText();
            var card = AnnotMeasure(text, AnnotSize);
            var box = new Rect(p.X - PanelPad, p.Y - card.Height - 22,
                card.Width + 12, card.Height + PanelPad);
            // The tail's base spans from 2 px left to 9 px right of the anchor, just inside the
            // box bottom, with its tip on the anchor. It registers no hit geometry, so only the
            // card selects the comment.
            Paint([new(p.X - 2, box.Bottom - 1), p, new(p.X + 9, box.Bottom - 1)],
                true, _color, 1, fill: ChartColors.WithAlpha(_color, 235));
            AnnotBox(box.TopLeft, text, AnnotSize);
        }

        /// <summary>Price label plate + leader.</summary>
        private void AnnotPriceLabel(Point p)
        {
            // Unlike the price note, whitespace-only text is ignored here, and any text follows
            // the price on the same line after a space.
            string text = string.IsNullOrWhiteSpace(d.Text)
                ? Price(d.Price1) : Price(d.Price1) + " " + d.Text;
            var card = AnnotMeasure(text, AnnotSize);
            var box = new Rect(p.X - 8, p.Y - card.Height - PanelRow,
                card.Width + 12, card.Height + PanelPad);
            Paint([new(p.X - 1, box.Bottom - 1), p, new(p.X + 8, box.Bottom - 1)],
                true, _color, 1, fill: ChartColors.WithAlpha(_color, 235));
            AnnotBox(box.TopLeft, text, AnnotSize);
        }

        /// <summary>Signpost: vertical pole + dot + text above (or below).</summary>
        private void AnnotSignpost(Point p)
        {
            string text = AnnotText();
            var card = AnnotMeasure(text, AnnotSize);
            bool below = d.OptionOn("below");
            // The pole is 46 px long, upward by default or downward with the "below" option, and
            // drawn through Path so it is hit-testable.
            double tipY = below ? p.Y + 46 : p.Y - 46;
            Path([p, new Point(p.X, tipY)]);
            Paint(TrendCircle(p, 3), true, _color, 1, fill: _color);
            // Above the pole, the card's top is lifted by the text height plus PanelPad from the
            // tip; below, the card hangs from the tip. Either way it is centred on the pole.
            double top = below ? tipY : tipY - card.Height - PanelPad;
            AnnotBox(new(p.X - (card.Width + 12) / 2, top), text, AnnotSize);
        }

        /// <summary>Flag mark: pole + pennant anchored at its base.</summary>
        private void AnnotFlag(Point p)
        {
            // The 26 px pole uses width 1.6 and joins the hit model; the pennant adds no hit
            // geometry of its own.
            Path([p, new Point(p.X, p.Y - 26)], width: 1.6);
            Point[] pennant =
            [
                new(p.X, p.Y - 26), new(p.X + 16, p.Y - 26),
                new(p.X + 12, p.Y - 21), new(p.X + 16, p.Y - 16),
                new(p.X, p.Y - 16)
            ];
            frame.Paths.Add(new(pennant, true, _color, 1, LineStyle.Solid, _color));
            // Hit box starts 3 px left of the pole and 27 px above the anchor, with a height of 28
            // reaching 1 px below it.
            GrabBox(new(p.X - 3, p.Y - 27, PanelRow, 28));
        }
    }
}
