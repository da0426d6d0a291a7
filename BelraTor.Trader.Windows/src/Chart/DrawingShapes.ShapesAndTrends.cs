using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BelraTor.Trader.Core.Charts;

namespace BelraTor.Trader.Windows.Chart;

public static partial class DrawingShapes
{
    private sealed partial class Builder
    {
        #region Methods

        /// <summary>
        /// Shape's **rotated rectangle**: with its long sides (<paramref name="a"/> → <paramref name="b"/>) given,
        /// the third point sets the short side — it is dropped on the line through the far corners.
        /// </summary>
        /// <returns>The anchors A and B and the middle of the far side</returns>
        private Point[] ShapeRotated(Point a, Point b, Point c)
        {
            // Below one pixel the long side has no usable direction, and the unit normal below
            // would divide by almost zero.
            var longSide = DrawingShapes.Distance(a, b);
            if (longSide < 1)
            {
                Path(new[] { a, b, c }, false);
                return new[] { a, b, c };
            }
            // Unit normal to AB, turned a quarter from it; with A (0,0) and B (10,0) it is (0,1).
            var normalX = -(b.Y - a.Y) / longSide;
            var normalY = (b.X - a.X) / longSide;
            // Signed distance of C from the AB line along that normal, so C may sit on either
            // side; with C (3,5) above it is 5, giving far corners (0,5) and (10,5) and handle
            // (5,5).
            var shortSide = ((c.X - a.X) * normalX) + ((c.Y - a.Y) * normalY);
            var farA = new Point(a.X + (normalX * shortSide), a.Y + (normalY * shortSide));
            var farB = new Point(b.X + (normalX * shortSide), b.Y + (normalY * shortSide));
            Shape(new[] { a, b, farB, farA });
            // Centre of the rectangle, the midpoint of a diagonal, where the text goes.
            var mid = new Point((a.X + farB.X) / 2, (a.Y + farB.Y) / 2);
            ShapeText(mid);
            return new[] { a, b, new Point((farA.X + farB.X) / 2, (farA.Y + farB.Y) / 2) };
        }

        /// <summary>
        /// Shape's **arc**: the circle through its three points, walked from the first to the second through the
        /// third, optionally filled as a circular segment.
        /// </summary>
        private void ShapeArc(Point a, Point b, Point c)
        {
            var points = DrawingShapes.Builder.ShapeArcPoints(a, b, c);
            if (d.Fill)
            {
                Paint(points, true, Colors.Transparent, 0, FillOf(38, null), LineStyle.Solid);
                GrabInside(points);
            }
            Path(points, false);
        }

        /// <summary>
        /// Sixty-five points along the circle through the three points, from A to B passing through C; the three
        /// points themselves when they are collinear or the circle is too large.
        /// </summary>
        private static Point[] ShapeArcPoints(Point a, Point b, Point c)
        {
            // Squared distance from the origin, used by the circumcentre formula below.
            double Sq(Point p) => (p.X * p.X) + (p.Y * p.Y);
            // Maps any angle into [0, 2π), so negative differences become the equivalent forward
            // turn.
            static double Norm(double t) => ((t % (2 * System.Math.PI)) + (2 * System.Math.PI)) % (2 * System.Math.PI);
            // Twice the signed area of the triangle ABC; near zero means the points are collinear
            // and no circle passes through them.
            var det = 2 * ((a.X * (c.Y - b.Y)) + (c.X * (b.Y - a.Y)) + (b.X * (a.Y - c.Y)));
            if (System.Math.Abs(det) < 1e-6)
                return new[] { a, c, b };
            var cx = ((Sq(a) * (c.Y - b.Y)) + (Sq(c) * (b.Y - a.Y)) + (Sq(b) * (a.Y - c.Y))) / det;
            var cy = ((Sq(a) * (b.X - c.X)) + (Sq(c) * (a.X - b.X)) + (Sq(b) * (c.X - a.X))) / det;
            double rad = System.Math.Sqrt(((a.X - cx) * (a.X - cx)) + ((a.Y - cy) * (a.Y - cy)));
            if (rad > Far)
                return new[] { a, c, b };
            // Negated because screen Y grows downward, so angles increase counter-clockwise as
            // seen on screen; the sine is subtracted below to undo this.
            double Angle(Point p) => -System.Math.Atan2(p.Y - cy, p.X - cx);
            double ta = Angle(a), sweep = Norm(Angle(b) - ta);
            // If C lies farther counter-clockwise from A than B does, C is not on that path, and
            // the walk goes clockwise with a negative sweep.
            if (Norm(Angle(c) - ta) > sweep)
                sweep -= 2 * System.Math.PI;   // C lies the other way round, so walk there instead
            // 64 steps give 65 points, so the first point is exactly A and the last is exactly B.
            return System.Linq.Enumerable.Range(0, 65)
                .Select(k => ta + (sweep * k / 64))
                .Select(t => new Point(cx + (rad * System.Math.Cos(t)), cy - (rad * System.Math.Sin(t))))
                .ToArray();
        }

        /// <summary>Shape's **quadratic curve**: a Bézier whose control point puts the curve's midpoint on C.</summary>
        private void ShapeCurve(Point a, Point b, Point c)
        {
            // A quadratic Bézier at t = ½ equals (A + 2·control + B) / 4, so placing that at C
            // gives control = 2C − (A+B)/2; e.g. A (0,0), B (100,0), C (50,40) gives control
            // (50,80).
            var control = new Point((2 * c.X) - ((a.X + b.X) / 2), (2 * c.Y) - ((a.Y + b.Y) / 2));
            Path(System.Linq.Enumerable.Range(0, 49).Select(k => k / 48.0).Select(t => new Point(((1 - t) * (1 - t) * a.X) + (2 * (1 - t) * t * control.X) + (t * t * b.X), ((1 - t) * (1 - t) * a.Y) + (2 * (1 - t) * t * control.Y) + (t * t * b.Y))).ToArray(), false);
        }

        /// <summary>
        /// Shape's **double curve**: the cubic Bézier from A to B that passes through C a third of the way along and
        /// through E at two thirds.
        /// </summary>
        private void ShapeDoubleCurve(Point a, Point b, Point c, Point e)
        {
            // At t = ⅓ the cubic equals (8A + 12P1 + 6P2 + B)/27, so C fixes 12P1 + 6P2 = 27C − 8A
            // − B; the next line does the same for E at t = ⅔ with 6P1 + 12P2.
            var cp = new Point((27 * c.X) - (8 * a.X) - b.X, (27 * c.Y) - (8 * a.Y) - b.Y);
            var dp = new Point((27 * e.X) - a.X - (8 * b.X), (27 * e.Y) - a.Y - (8 * b.Y));
            // Solves the two equations for the control points: P1 = (2cp − dp)/18 and P2 = (2dp −
            // cp)/18.
            var p1 = new Point(((2 * cp.X) - dp.X) / 18, ((2 * cp.Y) - dp.Y) / 18);
            var p2 = new Point(((2 * dp.X) - cp.X) / 18, ((2 * dp.Y) - cp.Y) / 18);
            var points = System.Linq.Enumerable.Range(0, 64).Select(k => k / 63.0)
                .Select(t =>
                {
                    var u = 1 - t;
                    return new Point((u * u * u * a.X) + (3 * u * u * t * p1.X) + (3 * u * t * t * p2.X) + (t * t * t * b.X), (u * u * u * a.Y) + (3 * u * u * t * p1.Y) + (3 * u * t * t * p2.Y) + (t * t * t * b.Y));
                })
                .ToArray();
            Path(points, false);
        }

        /// <summary>The **big arrow** at <paramref name="p"/>: a head and a straight shaft, pointing up or down.</summary>
        private void BigArrow(Point p, bool up)
        {
            // With dir 1 the head's base and tail lie at larger Y, below the tip on screen.
            var dir = up ? 1 : -1;   // tail lower when it points up
            var points = new[] { p, new Point(p.X - 10, p.Y + (dir * 12)), new Point(p.X - 4, p.Y + (dir * 12)), new Point(p.X - 4, p.Y + (dir * 24)), new Point(p.X + 4, p.Y + (dir * 24)), new Point(p.X + 4, p.Y + (dir * 12)), new Point(p.X + 10, p.Y + (dir * 12)) };
            frame.Paths.Add(new PathShape(points, true, palette.Background, 1, LineStyle.Solid, _color));
            // The box is 22 px wide and one pixel deeper than the 24 px arrow, on whichever side
            // of the tip the tail lies.
            _box = new Rect(new Point(p.X - 11, p.Y), new Point(p.X + 11, p.Y + (dir * 25)));
        }

        /// <summary>
        /// The trend line tool: its <see cref="Trend"/> edge between the two anchors, its ends and its extras.
        /// </summary>
        private void TrendLineTool(Point a, Point b)
        {
            Trend(a, b);
            TrendEnds(a, b);
            TrendExtras(a, b);
        }

        /// <summary>
        /// The line's arrowheads, on ends that carry no ray, and an optional dot at its middle.
        /// </summary>
        private void TrendEnds(Point a, Point b)
        {
            // An arrowhead is skipped on an end that runs on as a ray, since the line does not
            // stop at that anchor; Arrowhead(b, a) puts the head at A pointing away from B.
            if (d.ArrowStart && !d.RayLeft)
                Arrowhead(b, a);
            if (d.ArrowEnd && !d.RayRight)
                Arrowhead(a, b);
            if (d.OptionOn("middle", false))
            {
                var mid = new Point((a.X + b.X) / 2, (a.Y + b.Y) / 2);
                Paint(TrendCircle(mid, 3.5), true, _color, 1, palette.Background);
            }
        }

        /// <summary>
        /// Price tags at the line's ends, its caption beside the midpoint, and its statistics when selected or
        /// always shown.
        /// </summary>
        private void TrendExtras(Point a, Point b)
        {
            if (d.OptionOn("prices", false))
            {
                TrendPriceTag(a.Y, d.Price1);
                TrendPriceTag(b.Y, d.Price2);
            }
            if (!string.IsNullOrWhiteSpace(d.Text))
            {
                var spot = new Point((a.X + b.X) / 2, (a.Y + b.Y) / 2);
                TrendCaption(spot.X + 6, spot.Y - 6);
            }
            if (d.ShowStats && (selected || TrendAlwaysStats))
                TrendStats(a, b);
        }

        /// <summary>Whether the statistics show without the drawing being selected; on by default for an **Arrow**.</summary>
        private bool TrendAlwaysStats => d.OptionOn("alwaysStats", d.Kind == DrawingKind.Arrow);

        /// <summary>
        /// The statistics card at the line's second end, **above** it when the line rises and below it when it
        /// falls, kept inside the main panel.
        /// </summary>
        private void TrendStats(Point a, Point b)
        {
            var m = DrawingMeasure.Of(d.Time1, d.Price1, d.Time2, d.Price2, digits, mapper.Series);
            var line = new System.Collections.Generic.List<CardText>
            {
                ForecastText("Trend_StatsPrice", m.ChangeText(digits), m.PercentText(), m.PipsText()),
                ForecastText("Trend_StatsBars", m.Bars, m.DurationText()),
                ForecastText("Trend_StatsAngle", TrendDegrees(a, b))
            };
            // A rising line puts the card above its end, raised 16 px for each extra text row so
            // the whole stack stays above it.
            var top = b.Y <= a.Y ? b.Y - 12 - (16 * (line.Count - 1)) : b.Y + 22;
            // The upper bound is kept at least 14, because Math.Clamp throws when its minimum
            // exceeds its maximum on a short panel.
            top = System.Math.Clamp(top, 14, System.Math.Max(14, mapper.MainHeight - (16 * line.Count)));
            ForecastCard(b.X, top, line, _color);
        }

        /// <summary>
        /// The line's on-screen inclination against the horizontal, in degrees — counter-clockwise positive.
        /// </summary>
        private static string TrendDegrees(Point a, Point b)
        {
            // Y is flipped because screen Y grows downward; A (0,100) to B (100,0) reads 45.0°,
            // and invariant culture keeps the decimal point fixed.
            var degrees = System.Math.Atan2(a.Y - b.Y, b.X - a.X) * 180 / System.Math.PI;
            return degrees.ToString("0.0", CultureInfo.InvariantCulture) + "°";
        }

        /// <summary>
        /// An angle line: the trend, a dotted horizontal from **A** and an arc from it to the line, labelled with
        /// the angle in degrees.
        /// </summary>
        private void TrendAngle(Point a, Point b)
        {
            Trend(a, b);
            TrendEnds(a, b);
            var length = DrawingShapes.Distance(a, b);
            // The horizontal guide is at least 30 px and at most 80 px, following the line's
            // length in between.
            var step = System.Math.Max(30, System.Math.Min(length, 80));
            var dir = b.X >= a.X ? 1 : -1;
            Paint(new[] { a, new Point(a.X + (dir * step), a.Y) }, false, _color, 1, null, LineStyle.Dot);
            var angle = System.Math.Atan2(a.Y - b.Y, b.X - a.X);   // the line's angle above the horizontal, counter-clockwise positive
            var from = dir > 0 ? 0 : System.Math.PI;
            // For a leftward line the arc starts at π; a line below the horizontal would give a
            // negative angle and a sweep nearly all the way round, so 2π is added to keep the
            // sweep short, e.g. −170° becomes 190°.
            if (dir < 0 && angle < 0)
                angle += 2 * System.Math.PI;
            var radius = System.Math.Max(18, step * 0.45);
            var arc = System.Linq.Enumerable.Range(0, 25)
                .Select(k => from + ((angle - from) * k / 24))
                .Select(t => new Point(a.X + (radius * System.Math.Cos(t)), a.Y - (radius * System.Math.Sin(t))))
                .ToArray();
            Paint(arc, false, _color, 1, null, LineStyle.Solid);
            // The label sits halfway along the arc, 8 px outside its radius.
            var mid = from + ((angle - from) / 2);
            var label = new Point(a.X + ((radius + 8) * System.Math.Cos(mid)), a.Y - ((radius + 8) * System.Math.Sin(mid)));
            Tag(label.X + 2, label.Y + 4, TrendDegrees(a, b), _color, null, PanelIcon, false, false);
            TrendExtras(a, b);
        }

        /// <summary>
        /// The line's tag on the price axis at <paramref name="y"/>, in the line's colour with contrasting text.
        /// </summary>
        private void TrendPriceTag(double y, long price)
        {
            // Tags whose Y falls outside the main panel are not added.
            if (!d.OptionOn("priceLabel", true) || y < 0 || y > mapper.MainHeight)
                return;
            frame.PriceTags.Add(new AxisTag(y, Price(price), _color, Contrast(_color), false));
        }

        /// <summary>The line's tag on the time axis at <paramref name="x"/>, by day for daily and longer timeframes.</summary>
        private void TrendTimeTag(double x, long time)
        {
            if (!d.OptionOn("timeLabel", true) || x < 0 || x > frame.PlotWidth)
                return;
            // 86400 seconds is one day, so daily and longer timeframes drop the time of day; times
            // are Unix seconds shown in UTC.
            var format = mapper.Series.Timeframe.Seconds >= 86400 ? "yyyy.MM.dd" : "yyyy.MM.dd HH:mm";
            frame.TimeTags.Add(new AxisTag(x, System.DateTimeOffset.FromUnixTimeSeconds(time).UtcDateTime.ToString(format, CultureInfo.InvariantCulture), _color, Contrast(_color), false));
        }

        /// <summary>
        /// The line's caption, in the line's own colour and font size, the size clamped to 6–72.
        /// </summary>
        private void TrendCaption(double x, double y)
        {
            if (string.IsNullOrWhiteSpace(d.Text))
                return;
            var size = System.Math.Clamp(d.FontSize, 6, 72);
            frame.Texts.Add(new TextShape(x, y - 4, d.Text, _color, size));
        }

        /// <summary>Twenty points around a circle of radius <paramref name="r"/> about <paramref name="c"/>.</summary>
        private static Point[] TrendCircle(Point c, double r) =>
            System.Linq.Enumerable.Range(0, 20).Select(k => new Point(c.X + (r * System.Math.Cos(k * System.Math.PI / 10)), c.Y + (r * System.Math.Sin(k * System.Math.PI / 10)))).ToArray();

        /// <summary>
        /// C's vertical distance from the line through A and B at C's x — measured from A's level when the line is
        /// vertical.
        /// </summary>
        private static double TrendOffset(Point a, Point b, Point c)
        {
            var span = b.X - a.X;
            // A span under 0.001 px would divide by almost zero, so the line's height is taken as
            // A's; e.g. A (0,100), B (100,0), C (50,80) finds the line at 50 and returns 30.
            var lineY = System.Math.Abs(span) < 0.001 ? a.Y : a.Y + (((b.Y - a.Y) * (c.X - a.X)) / span);
            return c.Y - lineY;
        }

        /// <summary>A <b>parallel trend</b>: the line itself, its copy shifted through C, the optional midline and the band.</summary>
        private void TrendParallel(Point a, Point b, Point c)
        {
            var offset = DrawingShapes.Builder.TrendOffset(a, b, c);
            // The copy is shifted vertically only, so it keeps the same time span and slope.
            Point a2 = new Point(a.X, a.Y + offset), b2 = new Point(b.X, b.Y + offset);
            Trend(a, b);
            Trend(a2, b2);
            if (d.OptionOn("midline", true))
                Trend(new Point(a.X, a.Y + (offset / 2)), new Point(b.X, b.Y + (offset / 2)), LineStyle.Dot);
            TrendBand(new[] { a, b }, new[] { a2, b2 });
        }

        /// <summary>
        /// One fill shading the **whole** band between two lines, extended with them where they run as rays, and
        /// the grab area over it.
        /// </summary>
        private void TrendBand(Point[] first, Point[] second, byte alpha = 34)
        {
            if (!d.Fill)
                return;
            // The fill follows the lines out along their rays, while the grab area below covers
            // only the anchored span.
            var (p0l, p0r) = Extend(first[0], first[1], d.RayLeft, d.RayRight);
            var (p1l, p1r) = Extend(second[0], second[1], d.RayLeft, d.RayRight);
            // Points are ordered around the band, the second line reversed, so the quadrilateral
            // does not cross itself.
            Paint(new[] { p0l, p0r, p1r, p1l }, true, Colors.Transparent, 0, FillOf(alpha), LineStyle.Solid);
            GrabInside(new[] { first[0], first[1], second[1], second[0] });
        }

        /// <summary>
        /// A **regression** trend, its anchors only setting its span: the least-squares line of the span's bars,
        /// its channel the drawing's number of standard deviations either side, and the Pearson correlation shown
        /// beneath the channel's lower line.  Degenerate spans fall back to a plain line.
        /// </summary>
        private Point[] TrendRegression(Point[] anchors)
        {
            var fit = TrendFit(d.Time1, d.Time2);
            if (fit is null)
            {
                Line(anchors[0], anchors[1]);
                return anchors;
            }
            var (left, right, anchorLeft, anchorRight, slope, intercept, sigma, correlation) = fit.Value;
            var end = d.RayRight ? right + 2000 : right;   // the right ray runs on 2000 bars past the fitted span
            var width = sigma * System.Math.Clamp(d.Deviation, 0.1, 10);
            // Fractional bar positions are rounded for the X mapping, but the price is taken on
            // the unrounded line.
            Point P(double at, double shift) => new Point(mapper.X((int)System.Math.Round(at)), mapper.Y(intercept + (slope * at) + shift));
            var ll = P(left, width);
            var rl = P(end, width);
            var mr = P(left, 0);
            var rr = P(end, 0);
            var ul = P(left, -width);
            var ur = P(end, -width);
            if (d.Fill)
            {
                // The two halves of the channel are filled separately so the half on the negative
                // side of the fit takes the down colour.
                Paint(new[] { ll, rl, rr, mr }, true, Colors.Transparent, 0, FillOf(30));
                Paint(new[] { mr, rr, ur, ul }, true, Colors.Transparent, 0, FillOf(30, palette.Down));
            }
            Line(mr, rr, LineStyle.Dot);
            Line(ll, rl);
            Line(ul, ur, null, palette.Down);
            GrabInside(new[] { ll, rl, ur, ul });
            if (d.OptionOn("pearson", true))
            {
                // Clamped on both ends, the upper bound at least 4 so Clamp never sees a minimum
                // above its maximum; 80 px is left for the text.
                var x = System.Math.Clamp(ul.X, 4, System.Math.Max(4, frame.PlotWidth - 80));
                ForecastLabel(x, System.Math.Min(mapper.MainHeight - 4, System.Math.Max(ul.Y, ur.Y) + 16), ForecastText("Trend_Pearson", correlation.ToString("0.000", CultureInfo.InvariantCulture)), _color, 10.5);
            }
            return new[] { P(anchorLeft, 0), P(anchorRight, 0) };   // the line's own anchors, positioned on the fitted bars
        }

        /// <summary>
        /// The least-squares fit of closes over the bars between two times: the span's bar indexes, the anchors'
        /// own bar indexes, slope and intercept in price per bar, the residuals' standard deviation and the Pearson
        /// correlation — null when the series or the span holds fewer than two bars.
        /// </summary>
        private (int l, int r, int anchorLeft, int anchorRight, double slope, double intercept, double sigma, double correlation)? TrendFit(long t1, long t2)
        {
            var s = mapper.Series;
            if (s.Count < 2)
                return null;
            // Anchor times are snapped to their bar and clamped into the series, so anchors beyond
            // either end still fit the nearest bars.
            var l0 = System.Math.Clamp(s.IndexOf(s.Timeframe.BarStart(t1)), 0, s.Count - 1);
            var r0 = System.Math.Clamp(s.IndexOf(s.Timeframe.BarStart(t2)), 0, s.Count - 1);
            // Ordering the indexes makes the fit independent of which anchor is left, while l0 and
            // r0 keep each anchor's own bar.
            var l = System.Math.Min(l0, r0);
            var r = System.Math.Max(l0, r0);
            if (r - l < 1)
                return null;
            double n = r - l + 1, sx = 0, sy = 0, sxx = 0, sxy = 0, syy = 0;
            for (var k = l; k <= r; k++)
            {
                var c = s[k].Close;
                sx += k;
                sy += c;
                // The cast keeps k·k from overflowing int on long series.
                sxx += (double)k * k;
                sxy += k * c;
                syy += c * c;
            }
            // The denominator is nonzero here because the span holds at least two distinct bar
            // indexes.
            var slope = ((n * sxy) - (sx * sy)) / ((n * sxx) - (sx * sx));
            var intercept = (sy - (slope * sx)) / n;
            double rss = 0;
            for (var k = l; k <= r; k++)
            {
                var residue = s[k].Close - (intercept + (slope * k));
                rss += residue * residue;
            }
            // Rounding can make this slightly negative; Max keeps Sqrt from returning NaN.
            var denominator = System.Math.Sqrt(System.Math.Max(0, (n * syy) - (sy * sy)));
            // Closes that are all equal have no spread, and the correlation is reported as 0
            // instead of dividing by zero.
            var correlation = denominator < 1e-9 ? 0 : ((n * sxy) - (sx * sy)) / (System.Math.Sqrt((n * sxx) - (sx * sx)) * denominator);
            // Sigma divides by n, the population form, not n − 1.
            return (l, r, l0, r0, slope, intercept, System.Math.Sqrt(rss / n), correlation);
        }

        /// <summary>A <b>flat trend</b>: the line and a level line at C's height over the same span, with the band between them.</summary>
        private Point[] TrendFlat(Point a, Point b, Point c)
        {
            var a2 = new Point(a.X, c.Y);
            var b2 = new Point(b.X, c.Y);
            Trend(a, b);
            Trend(a2, b2);
            TrendBand(new[] { a, b }, new[] { a2, b2 });
            if (d.OptionOn("prices", false))
            {
                TrendPriceTag(a.Y, d.Price1);
                TrendPriceTag(b.Y, d.Price2);
                TrendPriceTag(c.Y, d.Price3);
            }
            return new[] { a, b, b2 };
        }

        /// <summary>
        /// A <b>disjoint trend</b>: the line itself and a mirrored second line from C's height, its slope reversed,
        /// with the band between them.
        /// </summary>
        private Point[] TrendDisjoint(Point a, Point b, Point c)
        {
            var a2 = new Point(a.X, c.Y);
            // The second line's rise is the negative of the first; e.g. A (0,100), B (100,60), C
            // at 200 gives a2 (0,200) and b2 (100,240).
            var b2 = new Point(b.X, c.Y - (b.Y - a.Y));
            Trend(a, b);
            Trend(a2, b2);
            TrendBand(new[] { a, b }, new[] { a2, b2 });
            if (d.OptionOn("prices", false))
            {
                TrendPriceTag(a.Y, d.Price1);
                TrendPriceTag(b.Y, d.Price2);
                TrendPriceTag(c.Y, d.Price3);
            }
            return new[] { a, b, a2 };
        }

        /// <summary>
        /// A least-squares line over the bars between the anchors, dotted, with a parallel line either side: the
        /// drawing's number of standard deviations away for a regression channel, the farthest high or low
        /// otherwise.
        /// </summary>
        private void Regression(Point[] anchors)
        {
            var series = mapper.Series;
            if (series.Count < 2)
            {
                Line(anchors[0], anchors[1]);
                return;
            }
            // Min and max make the span independent of anchor order; clamping snaps out-of-range
            // times to the series ends.
            var bar1 = System.Math.Clamp(series.IndexOf(series.Timeframe.BarStart(System.Math.Min(d.Time1, d.Time2))), 0, series.Count - 1);
            var bar2 = System.Math.Clamp(series.IndexOf(series.Timeframe.BarStart(System.Math.Max(d.Time1, d.Time2))), 0, series.Count - 1);
            if (bar2 - bar1 < 1)
            {
                Line(anchors[0], anchors[1]);
                return;
            }
            double count = bar2 - bar1 + 1, sumX = 0, sumY = 0, sumXX = 0, sumXY = 0;
            for (var i = bar1; i <= bar2; i++)
            {
                var close = series[i].Close;
                sumX += i;
                sumY += close;
                sumXX += (double)i * i;
                sumXY += i * close;
            }
            var slope = ((count * sumXY) - (sumX * sumY)) / ((count * sumXX) - (sumX * sumX));
            var intercept = (sumY - (slope * sumX)) / count;
            double dev = 0;
            if (d.Kind == DrawingKind.RegressionChannel)
            {
                double rss = 0;
                for (var i = bar1; i <= bar2; i++)
                {
                    var residue = series[i].Close - (intercept + (slope * i));
                    rss += residue * residue;
                }
                // Population standard deviation of the residuals, scaled by the drawing's
                // deviation clamped to 0.1–10.
                dev = System.Math.Sqrt(rss / count) * System.Math.Clamp(d.Deviation, 0.1, 10);
            }
            else
                for (var i = bar1; i <= bar2; i++)
                {
                    var fit = intercept + (slope * i);
                    dev = System.Math.Max(dev, System.Math.Max(series[i].High - fit, fit - series[i].Low));   // the channel contains every bar's extremes
                }
            var end = d.RayRight ? bar2 + Far : bar2;   // the right ray runs on in time past the fitted span
            foreach (var (shift, style) in new (double shift, LineStyle style)[] { (0, LineStyle.Dot), (dev, d.Style), (-dev, d.Style) })
                Line(new Point(mapper.X(bar1), mapper.Y(intercept + (slope * bar1) + shift)), new Point(mapper.X(end), mapper.Y(intercept + (slope * end) + shift)), style);
        }

        /// <summary>
        /// Where a pitchfork's median line starts: at A's time halfway to B's price for **Andrews**, at the midpoint
        /// of A and B for the **Schiff** variants, and at A otherwise.
        /// </summary>
        private Point TrendForkOrigin(Point a, Point b) => d.Kind switch
        {
            DrawingKind.Andrews => new Point(a.X, (a.Y + b.Y) / 2),
            DrawingKind.SchiffPitchfork or DrawingKind.ModifiedSchiffPitchfork => new Point((a.X + b.X) / 2, (a.Y + b.Y) / 2),
            _ => a
        };

        #endregion Methods
    }
}
