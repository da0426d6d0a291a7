/*
 * Renders marker annotations (images, icons, buy/sell arrows, symbol glyphs, stop and check
 * badges, price tags) and the Fibonacci tools (retracement, expansion, channel, time zones,
 * trend-based time, speed fan) by adding shapes to the frame's Paths, Texts and Images lists.
 * Every routine reads the current drawing d, the pen colour _color and the mapper, and sets the
 * hit area through GrabBox, Grab or _box. The Fibonacci routines share one pipeline: FibSorted
 * orders the levels, FibColor picks each level's colour, FibBand fills between consecutive levels,
 * and FibLabel places text while skipping any label that would overlap one already recorded in
 * _labels.
 */
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Windows;
using BelraTor.Trader.Windows.Localization;

namespace BelraTor.Trader.Windows.Chart;

/// <summary>Draws a finished drawing object's shape into the live ChartFrame.</summary>
public static partial class DrawingShapes
{
    private sealed partial class Builder
    {
        /// <summary>
        /// Builds the rectangle from two opposite corners. The opacity option is an integer percent
        /// clamped to 5..100, so "150" gives 1.0, "2" gives 0.05, and an unparseable value gives
        /// full opacity.
        /// </summary>
        private void AnnotImage(Point a, Point b)
        {
            var rect = new Rect(a, b);
            if (rect.Width < 4 || rect.Height < 4)
                rect = new Rect(a.X, a.Y, 120, 80); // a single click places a default-size image
            string? file = d.Option("file");
            double opacity = int.TryParse(d.Option("opacity"), NumberStyles.Integer,
                CultureInfo.InvariantCulture, out int o) ? Math.Clamp(o, 5, 100) / 100.0 : 1.0;
            // The image is added only when the stored path exists on disk; otherwise the
            // placeholder branch runs, so a moved or deleted file shows the hint again.
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
            {
                frame.Images.Add(new ImageShape(rect, file, opacity));
                // The dotted selection outline is drawn only around a real image; the placeholder
                // already has its own dashed border.
                if (selected)
                    Paint([rect.TopLeft, rect.TopRight, rect.BottomRight, rect.BottomLeft],
                        true, palette.Selection, 1, null, LineStyle.Dot);
            }
            else // no image chosen yet: a dashed placeholder with a hint
            {
                Paint([rect.TopLeft, rect.TopRight, rect.BottomRight, rect.BottomLeft],
                    true, _color, 1, FillOf(30), LineStyle.Dashed);
                double cx = rect.X + rect.Width / 2, cy = rect.Y + rect.Height / 2;
                Paint([new(cx - 14, cy + 8), new(cx - 4, cy - 2), new(cx + 2, cy + 4),
                    new(cx + 6, cy), new(cx + 14, cy + 8)], false, _color, 1.5);   // picture glyph
                Paint(TrendCircle(new(cx + 7, cy - 7), 2.5), true, _color, 1, _color);
                string hint = Loc.Get("Annot_ChooseImageHint");
                // The hint is drawn only when it fits inside the box with at least 4 px to spare
                // on each side; on a small box it is simply omitted.
                if (AnnotMeasure(hint, 10.5).Width < rect.Width - 8)
                    frame.Texts.Add(new TextShape(cx - AnnotMeasure(hint, 10.5).Width / 2, cy + 26,
                        hint, _color, 10.5));
            }
            // Both branches share the same grab area, so a placeholder can be selected and resized
            // like a finished image.
            GrabBox(rect);
        }

        // Annotation icons: drawn in the pen colour, centre-anchored.
        private void AnnotIcon(Point p)
        {
            // The icon option wins; otherwise the drawing's text is used when it names a known
            // icon, and anything else falls back to the star.
            string icon = d.Option("icon") ?? (IconNames.Contains(d.Text) ? d.Text : "star");
            double r = AnnotSize;

            // Filled, closed outline in the pen colour; the stroke grows with size but never drops
            // below 1.5 px.
            void Shape(Point[] points) => Paint(points, true, _color, Math.Max(1.5, r / 8), _color);

            switch (icon)
            {
                case "heart":
                {
                    double m = r * 0.8;
                    // Samples the classic parametric heart curve at 48 angles covering one full
                    // turn. Dividing x by 16 and y by 17 brings the curve to roughly ±1, so m sets
                    // its size, and y is subtracted because screen Y grows downward.
                    Point[] hp = Enumerable.Range(0, 48).Select(k => k * Math.PI / 24).Select(t => new Point(
                        p.X + (16 * Math.Pow(Math.Sin(t), 3)) / 16 * m,
                        p.Y - (13 * Math.Cos(t) - 5 * Math.Cos(2 * t) - 2 * Math.Cos(3 * t) - Math.Cos(4 * t)) / 17 * m)).ToArray();
                    Shape(hp);
                    break;
                }
                case "flag":
                    // The pole is an open line; the pennant polygon that follows starts at its
                    // top.
                    Paint([new(p.X - r * 0.6, p.Y + r), new(p.X - r * 0.6, p.Y - r)], false, _color, 2);
                    Shape([new(p.X - r * 0.6, p.Y - r), new(p.X + r * 0.8, p.Y - r), new(p.X + r * 0.45, p.Y - r * 0.55),
                        new(p.X + r * 0.8, p.Y - r * 0.1), new(p.X - r * 0.6, p.Y - r * 0.1)]);
                    break;
                case "bolt":
                    Shape([new(p.X + r * 0.2, p.Y - r), new(p.X - r * 0.55, p.Y + r * 0.1), new(p.X - r * 0.05, p.Y + r * 0.1),
                        new(p.X - r * 0.25, p.Y + r), new(p.X + r * 0.55, p.Y - r * 0.15), new(p.X + r * 0.05, p.Y - r * 0.15)]);
                    break;
                case "diamond":
                    Shape([new(p.X, p.Y - r), new(p.X + r * 0.75, p.Y), new(p.X, p.Y + r), new(p.X - r * 0.75, p.Y)]);
                    break;
                case "circle":
                    Shape(Enumerable.Range(0, 32).Select(i => new Point(
                        p.X + r * Math.Cos(2 * Math.PI * i / 32), p.Y + r * Math.Sin(2 * Math.PI * i / 32))).ToArray());
                    break;
                case "check":
                    Paint([new(p.X - r * 0.75, p.Y), new(p.X - r * 0.2, p.Y + r * 0.6), new(p.X + r * 0.8, p.Y - r * 0.7)],
                        false, _color, Math.Max(2.5, r / 4));
                    break;
                case "cross":
                    Paint([new(p.X - r * 0.7, p.Y - r * 0.7), new(p.X + r * 0.7, p.Y + r * 0.7)], false, _color, Math.Max(2.5, r / 4));
                    Paint([new(p.X + r * 0.7, p.Y - r * 0.7), new(p.X - r * 0.7, p.Y + r * 0.7)], false, _color, Math.Max(2.5, r / 4));
                    break;
                case "warning":
                    Shape([new(p.X, p.Y - r), new(p.X + r, p.Y + r * 0.8), new(p.X - r, p.Y + r * 0.8)]);
                    // The exclamation bar and dot use the contrast colour so they stay visible on
                    // the filled triangle.
                    Paint([new(p.X, p.Y - r * 0.35), new(p.X, p.Y + r * 0.2)], false, Contrast(_color), Math.Max(2, r / 6));
                    Paint(TrendCircle(new(p.X, p.Y + r * 0.5), Math.Max(1.2, r / 10)), true, Contrast(_color), 1, Contrast(_color));
                    break;
                case "target":
                    // Three concentric rings at 100%, 62% and 25% of the radius, outlined only
                    // because no fill colour is passed.
                    foreach (double k in (double[])[1, 0.62, 0.25])
                        Paint(Enumerable.Range(0, 32).Select(i => new Point(
                            p.X + r * k * Math.Cos(2 * Math.PI * i / 32), p.Y + r * k * Math.Sin(2 * Math.PI * i / 32))).ToArray(),
                            true, _color, Math.Max(1.5, r / 8));
                    break;
                default: // star
                    Shape(Enumerable.Range(0, 10).Select(i =>
                    {
                        // Ten vertices alternate between outer radius r and inner radius 0.4r,
                        // stepping π/5; the −π/2 start puts the first point straight up.
                        double radius = i % 2 == 0 ? r : r * 0.4, t = Math.PI * i / 5 - Math.PI / 2;
                        return new Point(p.X + radius * Math.Cos(t), p.Y + radius * Math.Sin(t));
                    }).ToArray());
                    break;
            }
            // Square hit area covering the icon radius plus a 2 px margin.
            GrabBox(new Rect(p.X - r - 2, p.Y - r - 2, 2 * r + 4, 2 * r + 4));
        }

        // A buy/sell arrow marker at the point.
        private void Sign(Point p, bool buy)
        {
            // With sign = 1 the shaft points sit below the tip p, so a buy arrow points up; a sell
            // arrow flips to point down.
            int sign = buy ? 1 : -1;
            Point[] pts =
            [
                p,
                new(p.X - 6, p.Y + sign * 8),
                new(p.X - 2, p.Y + sign * 8),
                new(p.X - 2, p.Y + sign * 14),
                new(p.X + 2, p.Y + sign * 14),
                new(p.X + 2, p.Y + sign * 8),
                new(p.X + 6, p.Y + sign * 8),
            ];
            // Filled with the pen colour and outlined in the chart background colour.
            frame.Paths.Add(new PathShape(pts, true, palette.Background, 1, LineStyle.Solid, _color));
            // The label sits beside the shaft, below the tip for a buy and above it for a sell.
            frame.Texts.Add(new TextShape(p.X + 8, p.Y + (buy ? 14 : -4),
                Loc.Get(buy ? "Buy" : "Sell"), _color, 10.5, Bold: true));
            // The hit box spans from just left of the arrow to 40 px right, covering the label,
            // and extends 15 px toward the shaft.
            _box = new Rect(new Point(p.X - 7, p.Y), new Point(p.X + 40, p.Y + sign * 15));
        }

        private void Glyph(Point p, string glyph, double size)
        {
            // Offsets by half the size so the symbol is roughly centred on the point.
            frame.Texts.Add(new TextShape(p.X - size / 2, p.Y + size / 2, glyph, _color, size,
                FontFamily: BelraTor.Trader.Windows.Chart.DrawingShapes.SymbolFont));
            _box = new Rect(p.X - size / 2 - 2, p.Y - size / 2 - 2, size + 4, size + 4);
        }

        private void Stop(Point p)
        {
            // Eight vertices at PanelIcon radius; the π/8 rotation puts flat edges at top and
            // bottom, giving a stop-sign octagon.
            Point[] badge = Enumerable.Range(0, 8).Select(k => k * Math.PI / 4 + Math.PI / 8).Select(a =>
                new Point(p.X + PanelIcon * Math.Cos(a), p.Y + PanelIcon * Math.Sin(a))).ToArray();
            frame.Paths.Add(new PathShape(badge, true, Colors.White, 1.2, Fill: _color));
            // A white bar across the centre of the badge.
            frame.Paths.Add(new PathShape([new(p.X - 6, p.Y), new(p.X + 6, p.Y)], false, Colors.White, 3));
            _box = new Rect(p.X - PanelIcon - 1, p.Y - PanelIcon - 1, 2 * PanelIcon + 2, 2 * PanelIcon + 2);
        }

        private void Check(Point p)
        {
            frame.Paths.Add(new PathShape([new(p.X - 9, p.Y - 1), new(p.X - 3, p.Y + 6), new(p.X + 10, p.Y - 9)],
                false, _color, 3.2));
            _box = new Rect(p.X - PanelIcon, p.Y - PanelIcon, 2 * PanelIcon + 1, 20);
        }

        /// <summary>
        /// A tag whose point is at p: tip lies 8 px out, and tail adds the measured text width plus
        /// PanelPad. With left = true the whole shape is mirrored to the left of p.
        /// </summary>
        private void PriceLabel(Point p, bool left)
        {
            string text = Price(d.Price1);
            double w = AnnotMeasure(text, PanelIcon).Width + PanelPad;
            int sign = left ? -1 : 1;
            double tip = p.X + sign * 8, tail = tip + sign * w;
            Point[] body = [p, new(tip, p.Y - 8), new(tail, p.Y - 8), new(tail, p.Y + 8), new(tip, p.Y + 8)];
            frame.Paths.Add(new PathShape(body, true, _color, 1, Fill: _color));
            // Math.Min picks the tag's left edge in both directions, so the text always starts
            // inside the body.
            frame.Texts.Add(new TextShape(Math.Min(tip, tail) + 5, p.Y + 4, text, Contrast(_color), PanelIcon));
            _box = new Rect(new Point(p.X, p.Y - 8), new Point(tail, p.Y + 8));
        }

        // --- Fibonacci tools ---------------------------------------------------------------------

        private bool FibOneColor => d.OptionOn("oneColor", false);

        /// <summary>
        /// With oneColor every level uses the pen colour; otherwise a level found exactly in
        /// FibColors uses that colour, and any other level cycles through FibCycle by its index.
        /// </summary>
        private Color FibColor(decimal level, int index)
        {
            if (FibOneColor)
                return _color;
            return FibColors.TryGetValue(level, out Color c) ? c : FibCycle[Math.Abs(index) % FibCycle.Length];
        }

        /// <summary>
        /// Duplicates are removed and levels are sorted ascending, so bands always join
        /// neighbouring levels.
        /// </summary>
        private List<decimal> FibSorted()
            => d.LevelsOrDefault.Distinct().OrderBy(l => l).ToList();

        /// <summary>
        /// Levels are stored as percentages: 61.8 prints as "0.618", or as "61.8%" when the percent
        /// option is on.
        /// </summary>
        private string FibCoeff(decimal level)
            => d.OptionOn("percent", false)
                ? level.ToString("0.###", CultureInfo.InvariantCulture) + "%"
                : (level / 100).ToString("0.####", CultureInfo.InvariantCulture);

        /// <summary>
        /// Both parts default to on; with both off the text is empty, and FibLabel draws nothing.
        /// </summary>
        private string FibText(decimal level, long price)
        {
            bool levels = d.OptionOn("levels", true), prices = d.OptionOn("prices", true);
            return (levels, prices) switch
            {
                (true, true) => FibCoeff(level) + " (" + Price(price) + ")",
                (true, false) => FibCoeff(level),
                (false, true) => Price(price),
                _ => string.Empty,
            };
        }

        /// <summary>
        /// The level is a percentage of the from→to move, rounded to even. From 1000 to 2000 at
        /// 61.8 gives 1618; from 0 to 5 at 50 gives 2.5, which rounds to 2.
        /// </summary>
        private static long FibPrice(long from, long to, decimal level)
            => from + (long)decimal.Round((to - from) * level / 100m, 0, MidpointRounding.ToEven);

        /// <summary>
        /// Width is estimated at 6 px per character. Labels are placed first-come, so when two
        /// boxes would overlap, the level drawn earlier keeps its label and the later one is
        /// dropped.
        /// </summary>
        private void FibLabel(double x, double y, string text, Color color, bool right = false)
        {
            if (text.Length == 0)
                return;
            double w = text.Length * 6;
            // With right = true the box extends leftward from x, matching right-aligned text.
            var box = new Rect(right ? x - w : x, y - PanelPad, w, 12);
            if (_labels.Any(r => r.IntersectsWith(box)))
                return;
            _labels.Add(box);
            frame.Texts.Add(new TextShape(x, y, text, color, 10.5, false, null, right));
        }

        private void FibTrendLine(params Point[] points)
        {
            if (d.OptionOn("trendline", true))
                Paint(points, false, color: ChartColors.WithAlpha(_color, 200), style: LineStyle.Dashed);
        }

        /// <summary>
        /// Points of the first edge followed by the second edge in reverse form one closed ribbon.
        /// It has no outline and is drawn only when the drawing's fill is on.
        /// </summary>
        private void FibBand(Point[] first, Point[] second, Color color, byte alpha = 40)
        {
            if (!d.Fill)
                return;
            var band = new List<Point>();
            band.AddRange(first);
            band.AddRange(second.Reverse());
            Paint(band.ToArray(), true, Colors.Transparent, 0, FillOf(alpha, color));
        }

        private void Retracement(Point a, Point b)
        {
            // −Far and Far push ray ends well past the visible plot.
            double from = d.RayLeft ? -Far : Math.Min(a.X, b.X);
            double to = d.RayRight ? Far : Math.Max(a.X, b.X);
            FibTrendLine(a, b);
            (long fromPrice, long toPrice) = d.OptionOn("reverse", false) ? (d.Price1, d.Price2) : (d.Price2, d.Price1);
            var levels = FibSorted();
            double? prev = null;
            for (int i = 0; i < levels.Count; i++)
            {
                long price = FibPrice(fromPrice, toPrice, levels[i]);
                double y = mapper.Y(price);
                Color color = FibColor(levels[i], i);
                if (prev is { } py)
                    FibBand([new Point(from, py), new Point(to, py)], [new Point(from, y), new Point(to, y)], color);
                Line(new Point(from, y), new Point(to, y), color: color);
                // Clamped to x ≥ 0 so labels stay on screen when the left anchor scrolls out of
                // view.
                FibLabel(Math.Max(0, Math.Min(a.X, b.X)) + 3, y - 3, FibText(levels[i], price), color);
                prev = y;
            }
        }

        private void Expansion(Point a, Point b, Point c)
        {
            FibTrendLine(a, b, c);
            double from = d.RayLeft ? -Far : c.X;
            // Without a right ray, lines reach past the later of b and c by the first leg's width,
            // and by at least 40 px.
            double to = d.RayRight ? Far : Math.Max(c.X, b.X) + Math.Max(40, Math.Abs(b.X - a.X));
            var levels = FibSorted();
            double? prev = null;
            for (int i = 0; i < levels.Count; i++)
            {
                // Projects the first leg's move from the third point: Price1 100, Price2 150,
                // Price3 120 at level 100 gives 170.
                long price = d.Price3 + (long)decimal.Round((d.Price2 - d.Price1) * levels[i] / 100m, 0, MidpointRounding.ToEven);
                double y = mapper.Y(price);
                Color color = FibColor(levels[i], i);
                if (prev is { } py)
                    FibBand([new Point(from, py), new Point(to, py)], [new Point(from, y), new Point(to, y)], color);
                Line(new Point(from, y), new Point(to, y), color: color);
                FibLabel(Math.Max(0, c.X) + 3, y - 3, FibText(levels[i], price), color);
                prev = y;
            }
        }

        private void FibChannel(Point a, Point b, Point c)
        {
            // Each level shifts the a→b line vertically by the TrendOffset result times level/100,
            // so 0 is the base line and 100 passes at the full offset.
            double offset = TrendOffset(a, b, c);
            var levels = FibSorted();
            // Price on the base line at time t by linear interpolation; equal anchor times return
            // Price1 and avoid dividing by zero.
            decimal LineAt(long t) => d.Time2 == d.Time1 ? d.Price1
                : (decimal)d.Price1 + (d.Price2 - d.Price1) * (decimal)(t - d.Time1) / (d.Time2 - d.Time1);
            // The label price is taken at the time of whichever anchor lies further right on
            // screen.
            long endT = b.X >= a.X ? d.Time2 : d.Time1;
            // Vertical distance in price from the base line to the third point, scaled per level
            // for the label.
            decimal shift = d.Price3 - LineAt(d.Time3);
            Point[]? prev = null;
            for (int i = 0; i < levels.Count; i++)
            {
                double o = (double)levels[i] / 100;
                Point p1 = new(a.X, a.Y + offset * o), p2 = new(b.X, b.Y + offset * o);
                Color color = FibColor(levels[i], i);
                (Point e1, Point e2) = Extend(p1, p2, d.RayLeft, d.RayRight);
                if (prev is not null)
                    FibBand(prev, [e1, e2], color);
                Line(e1, e2, color: color);
                long lvlPrice = (long)decimal.Round(LineAt(endT) + shift * levels[i] / 100m, 0, MidpointRounding.ToEven);
                // The label sits just right of the rightmost end of the unextended level segment.
                FibLabel(Math.Max(p1.X, p2.X) + 4, (p2.X >= p1.X ? p2.Y : p1.Y) - 3, FibText(levels[i], lvlPrice), color);
                prev = [e1, e2];
            }
        }

        private void TimeZones()
        {
            long span = d.Time2 - d.Time1;
            var levels = FibSorted();
            double? prev = null;
            for (int i = 0; i < levels.Count; i++)
            {
                // Each level multiplies the first-to-second time span: with a span of 3600 and
                // level 2, the line falls at Time1 + 7200.
                double x = mapper.XOfTime(d.Time1 + (long)Math.Round((double)levels[i] * span));
                Color color = FibColor(levels[i], i);
                if (prev is { } px)
                    FibBand([new Point(px, 0), new Point(px, PlotBottom)], [new Point(x, 0), new Point(x, PlotBottom)], color, 22);
                Line(new Point(x, 0), new Point(x, PlotBottom), color: color);
                // Labels show the raw level number rather than FibCoeff.
                FibLabel(x + 3, MainBottom - 6, levels[i].ToString("0.##", CultureInfo.InvariantCulture), color);
                prev = x;
            }
        }

        private void FibTrendTime(Point a, Point b, Point c)
        {
            FibTrendLine(a, b, c);
            long span = d.Time2 - d.Time1;
            var levels = FibSorted();
            double? prev = null;
            for (int i = 0; i < levels.Count; i++)
            {
                // Levels are percentages of the first span, measured from the third point's time.
                double x = mapper.XOfTimeExact(d.Time3 + (long)decimal.Round(span * levels[i] / 100m, 0, MidpointRounding.ToEven));
                Color color = FibColor(levels[i], i);
                if (prev is { } px)
                    FibBand([new Point(px, 0), new Point(px, MainBottom)], [new Point(x, 0), new Point(x, MainBottom)], color, 22);
                Line(new Point(x, 0), new Point(x, MainBottom), color: color);
                FibLabel(x + 3, MainBottom - 6, FibCoeff(levels[i]), color);
                prev = x;
            }
        }

        private void FibSpeedFan(Point a, Point b)
        {
            // Extends a ray from a through the given point out to distance Far; the 0.001 floor
            // prevents dividing by zero when the point coincides with a.
            Point Ray(Point through)
            {
                double dx = through.X - a.X, dy = through.Y - a.Y;
                double m = Math.Max(0.001, Math.Sqrt(dx * dx + dy * dy));
                return new Point(a.X + dx / m * Far, a.Y + dy / m * Far);
            }

            var levels = FibSorted();
            bool grid = d.OptionOn("grid", true);
            Point? prev = null;
            for (int i = 0; i < levels.Count; i++)
            {
                double f = (double)levels[i] / 100;
                Color color = FibColor(levels[i], i);
                // fan lies on the vertical through b, and horiz on the horizontal through b, each
                // at fraction f of the way from b toward a.
                var fan = new Point(b.X, b.Y + f * (a.Y - b.Y));
                var horiz = new Point(b.X + f * (a.X - b.X), b.Y);
                // At f = 1 both points line up with a's row or column, so no rays are drawn. At f
                // = 0 horiz equals fan, so only one ray is drawn.
                if (f < 1)
                {
                    Line(a, Ray(fan), color: color);
                    if (f > 0)
                        Line(a, Ray(horiz), color: color);
                }
                if (prev is { } pv)
                    FibBand([a, pv], [fan], color, 30);
                if (grid)
                {
                    Paint([new(a.X, fan.Y), new(b.X, fan.Y)], false, ChartColors.WithAlpha(color, 110),
                        style: LineStyle.Dot);
                    Paint([new(horiz.X, a.Y), new(horiz.X, b.Y)], false, ChartColors.WithAlpha(color, 110),
                        style: LineStyle.Dot);
                }
                string coeff = FibCoeff(levels[i]);
                bool right = b.X >= a.X;
                // Fan labels sit just beyond b and are right-aligned when b lies left of a.
                FibLabel(right ? b.X + 4 : b.X - 4, fan.Y + 4, coeff, color, !right);
                FibLabel(horiz.X - 8, Math.Min(a.Y, b.Y) - 4, coeff, color);
                prev = fan;
            }
            // The hit area is the rectangle spanned by a and b, traced as a closed outline.
            Grab([a, new Point(b.X, a.Y), b, new Point(a.X, b.Y), a]);
        }
    }
}
