/*
 * Turns anchor points already mapped to screen coordinates into Fibonacci and Gann overlays:
 * pitchfans, fans, circles, arcs, spirals, wedges, boxes, squares and grids. Most routines read
 * the level list from FibSorted, turn each percent level into a ratio by dividing by 100, and pick
 * a colour per level with FibColor. Each level is then drawn as a line or path, filled toward the
 * previous level with FibBand, and labelled via FibCoeff. Rays run a length of Far along a
 * normalised direction. Options read from d, such as "fullCircles", "counterclockwise", "reverse"
 * and "angles", switch between variants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BelraTor.Trader.Core;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Indicators;

namespace BelraTor.Trader.Windows.Chart;

// Renderers for the Fibonacci and Gann drawing tools.
public static partial class DrawingShapes
{
    private sealed partial class Builder
    {
        private void FibPitchfan(Point a, Point b, Point c)
        {
            // Returns the point at distance far from origin in the direction of through; the 0.001
            // floor on the length stops coincident points from dividing by zero, and such points
            // yield origin itself.
            static Point Ray(Point through, Point origin, double far)
            {
                double dx = through.X - origin.X, dy = through.Y - origin.Y;
                double len = Math.Max(0.001, Math.Sqrt((dx * dx) + (dy * dy)));
                return new Point(origin.X + (dx / len * far), origin.Y + (dy / len * far));
            }

            // The midpoint of b and c is the fan's base, and each level is placed from mid toward
            // b and toward c; for example, with mid (100,100), c (200,100) and level 61.8, the
            // point is (161.8,100).
            Point mid = new((b.X + c.X) / 2d, (b.Y + c.Y) / 2d);
            Line(b, c, LineStyle.Dashed);
            // Median ray from a through the base midpoint.
            Line(a, Ray(mid, a, Far), color: FibOneColor ? null : palette.Down);
            // Levels at or below zero are dropped, because a 0 level would land on mid and repeat
            // the median ray.
            List<decimal> shown = FibSorted().Where(l => l > 0m).ToList();
            foreach (Point end in new[] { b, c })
            {
                // prev restarts at mid for each side, so the first band on each side starts at the
                // median ray.
                Point prev = mid;
                for (int i = 0; i < shown.Count; i++)
                {
                    double ratio = (double)shown[i] / 100d;
                    Point point = new(mid.X + (ratio * (end.X - mid.X)), mid.Y + (ratio * (end.Y - mid.Y)));
                    Color color = FibColor(shown[i], i);
                    Line(a, Ray(point, a, Far), color: color);
                    FibBand([a, Ray(prev, a, Far)], [Ray(point, a, Far)], color, 30);
                    FibLabel(point.X + 4, point.Y - 3, FibCoeff(shown[i]), color);
                    prev = point;
                }
            }
        }

        /// <summary>
        /// The rays end on the vertical through b, at the screen Y of each level's price computed
        /// from the two anchor prices; zero levels are kept here and also get a ray.
        /// </summary>
        private void FiboFan(Point a, Point b)
        {
            FibTrendLine([a, b]);
            List<decimal> shown = FibSorted();
            for (int i = 0; i < shown.Count; i++)
            {
                long price = FibPrice(d.Price2, d.Price1, shown[i]);
                Point end = new(b.X, mapper.Y(price));
                double dx = end.X - a.X, dy = end.Y - a.Y;
                double len = Math.Max(0.001, Math.Sqrt((dx * dx) + (dy * dy)));
                Color color = FibColor(shown[i], i);
                Line(a, new Point(a.X + (dx / len * Far), a.Y + (dy / len * Far)), color: color);
                FibLabel(end.X + 4, end.Y - 3, FibCoeff(shown[i]), color);
            }
        }

        /// <summary>
        /// Produces steps + 1 samples so the last point lands exactly on to; with the defaults, 73
        /// points at 5° spacing close a full ellipse.
        /// </summary>
        private static Point[] FibEllipse(Point c, double rx, double ry, double from = 0, double to = Math.PI * 2, int steps = 72) =>
            Enumerable.Range(0, steps + 1)
                .Select(k => from + ((to - from) * k / steps))
                .Select(t => new Point(c.X + (rx * Math.Cos(t)), c.Y + (ry * Math.Sin(t))))
                .ToArray();

        private void FibCircles(Point a, Point b)
        {
            FibTrendLine([a, b]);
            Point c = new((a.X + b.X) / 2d, (a.Y + b.Y) / 2d);
            // Dividing each half-span by √2 puts both anchors on the 100% ellipse: a point offset
            // (dx/2, dy/2) from the centre gives (1/4)/(1/2) twice, which sums to 1. The floor of
            // 2 keeps a flat drag visible.
            double rx = Math.Max(2, Math.Abs(b.X - a.X) / Math.Sqrt(2));
            double ry = Math.Max(2, Math.Abs(b.Y - a.Y) / Math.Sqrt(2));
            List<decimal> shown = FibSorted().Where(l => l > 0m).ToList();
            Point[] prev = null;
            for (int i = 0; i < shown.Count; i++)
            {
                // k scales both semi-axes, so 161.8 yields an ellipse 1.618 times the one through
                // the anchors.
                double k = (double)shown[i] / 100d;
                Color color = FibColor(shown[i], i);
                Point[] circle = FibEllipse(c, rx * k, ry * k);
                // The first level has no inner neighbour, so it gets no band.
                if (prev != null)
                {
                    FibBand(circle, prev, color, 30);
                }

                Path(circle, false, null, null, color);
                FibLabel(c.X + 3, c.Y - (ry * k) - 3, FibCoeff(shown[i]), color);
                prev = circle;
            }
        }

        private void FiboArcs(Point a, Point b)
        {
            FibTrendLine([a, b]);
            // Arcs are centred on b, and the 100% radius equals the A–B distance, so that arc
            // passes through a.
            double radius = Distance(a, b);
            bool full = d.OptionOn("fullCircles", false);
            // Screen Y grows downward. When a is above b, sign is -1 and the half-circle spans π
            // to 2π, where sine is negative, so the arcs open upward toward a. Otherwise they span
            // 0 to π and open downward.
            int sign = a.Y < b.Y ? -1 : 1;
            double from = full ? 0 : sign < 0 ? Math.PI : 0;
            double to = full ? Math.PI * 2 : sign < 0 ? Math.PI * 2 : Math.PI;
            List<decimal> shown = FibSorted().Where(l => l > 0m).ToList();
            Point[] prev = null;
            for (int i = 0; i < shown.Count; i++)
            {
                double r = radius * (double)shown[i] / 100d;
                Color color = FibColor(shown[i], i);
                Point[] arc = FibEllipse(b, r, r, from, to, 48);
                if (prev != null)
                {
                    FibBand(arc, prev, color, 30);
                }

                Path(arc, false, null, null, color);
                // sign puts each label at the arc's apex on the side facing a.
                FibLabel(b.X + 3, b.Y + (sign * r) - 3, FibCoeff(shown[i]), color);
                prev = arc;
            }
        }

        private void FibSpiral(Point a, Point b)
        {
            FibTrendLine([a, b]);
            // The floor of 1 keeps the spiral from collapsing when the anchors coincide.
            double radius = Math.Max(1, Distance(a, b));
            double startAngle = Math.Atan2(b.Y - a.Y, b.X - a.X);
            double dir = d.OptionOn("counterclockwise", false) ? -1 : 1;
            List<Point> points = [];
            // The radius grows by the golden ratio every quarter turn; the spiral stops once it leaves the drawable range.
            for (double phi = -Math.PI * 5; phi <= Math.PI * 2.5; phi += Math.PI / 36)
            {
                // At phi 0 the factor is 1, so the spiral passes through b. The loop starts at phi
                // = -5π, where the factor is 1.618^-10 (about 1/123), which starts the curve close
                // to a. Steps of π/36 are 5°.
                double r = radius * Math.Pow(1.618033988749895, phi * 2 / Math.PI);
                if (r > Far)
                {
                    break;
                }

                // dir mirrors the rotation sense without changing the radii.
                double angle = startAngle + (dir * phi);
                points.Add(new Point(a.X + (r * Math.Cos(angle)), a.Y + (r * Math.Sin(angle))));
            }

            Path(points.ToArray());
        }

        // Fib wedge: two legs from the apex, filled band-by-band between the
        // level arcs; returns the three corners.
        private Point[] FibWedge(Point c, Point b, Point dir)
        {
            double radius = Math.Max(1, Distance(c, b));
            double baseAngle = Math.Atan2(b.Y - c.Y, b.X - c.X);
            // IEEERemainder folds the angle between the base leg and dir into -π..π, so the wedge
            // takes the shorter way round; for example, a base at 170° and dir at -170° give a raw
            // -340°, which becomes +20°.
            double sweep = Math.IEEERemainder(Math.Atan2(dir.Y - c.Y, dir.X - c.X) - baseAngle, Math.PI * 2);
            List<decimal> shown = FibSorted().Where(l => l > 0m).ToList();
            Point Mouth(double r, double t) => new(c.X + (r * Math.Cos(t)), c.Y + (r * Math.Sin(t)));
            // Legs reach the last level's radius, or the 100% radius if that is larger, so every
            // arc lies inside them.
            double far = radius * (double)(shown.Count > 0 ? Math.Max(1, shown[^1] / 100m) : 1m);
            Line(c, Mouth(far, baseAngle));
            Line(c, Mouth(far, baseAngle + sweep));
            Point[] prev = null;
            for (int i = 0; i < shown.Count; i++)
            {
                double r = radius * (double)shown[i] / 100d;
                Color color = FibColor(shown[i], i);
                Point[] arc = FibEllipse(c, r, r, baseAngle, baseAngle + sweep, 36);
                // For the first level, the band is filled from the apex point.
                FibBand(arc, prev ?? [c], color, 30);
                Path(arc, false, null, null, color);
                Point tip = Mouth(r, baseAngle);
                FibLabel(tip.X + 4, tip.Y - 3, FibCoeff(shown[i]), color);
                prev = arc;
            }

            // The third corner lies on the second leg at the 100% radius.
            return [c, b, Mouth(radius, baseAngle + sweep)];
        }

        // Gann box: the horizontal and vertical levels (with a filled band to
        // the previous one) labelled on all four sides, plus the two corner
        // diagonals for "angles".
        private void GannBox(Point a, Point b)
        {
            bool reversed = d.OptionOn("reverse", false);
            // reverse only swaps the anchor that levels are measured from; the level lines still
            // span from a.X to b.X and from a.Y to b.Y.
            Point p0 = reversed ? b : a, p1 = reversed ? a : b;
            List<decimal> shown = FibSorted();
            double? prevY = null, prevX = null;
            for (int i = 0; i < shown.Count; i++)
            {
                double ratio = (double)shown[i] / 100d;
                Color color = FibColor(shown[i], i);
                // For example, with p0.Y 100, p1.Y 300 and level 61.8, the horizontal line is at
                // 223.6.
                double y = p0.Y + (ratio * (p1.Y - p0.Y));
                double x = p0.X + (ratio * (p1.X - p0.X));
                if (prevY.HasValue)
                {
                    FibBand([new Point(a.X, prevY.Value), new Point(b.X, prevY.Value)], [new Point(a.X, y), new Point(b.X, y)], color, 22);
                }

                if (prevX.HasValue)
                {
                    FibBand([new Point(prevX.Value, a.Y), new Point(prevX.Value, b.Y)], [new Point(x, a.Y), new Point(x, b.Y)], color, 22);
                }

                Line(new Point(a.X, y), new Point(b.X, y), color: color);
                Line(new Point(x, a.Y), new Point(x, b.Y), color: color);
                string label = FibCoeff(shown[i]);
                // Edges come from min/max, so labels sit outside the box whichever way it was
                // dragged.
                double left = Math.Min(a.X, b.X), right = Math.Max(a.X, b.X), top = Math.Min(a.Y, b.Y), bottom = Math.Max(a.Y, b.Y);
                FibLabel(left - 4, y + 4, label, color, true);
                FibLabel(right + 4, y + 4, label, color, false);
                FibLabel(x - 8, top - 4, label, color);
                FibLabel(x - 8, bottom + 14, label, color);
                prevY = y;
                prevX = x;
            }

            // "angles" — the dashed corner-to-corner diagonals of the box.
            if (d.OptionOn("angles", false))
            {
                Line(a, b, LineStyle.Dashed);
                Line(new Point(a.X, b.Y), new Point(b.X, a.Y), LineStyle.Dashed);
            }
        }

        // Gann square: a 5x5 grid of levels, the corner fans (the 1:1 one in
        // the accent) and the arcs; the free-form variant also shows the
        // bars/price range it spans.
        private void GannSquare(Point a, Point b, bool square)
        {
            // The signs make the grid grow from a toward b in any quadrant.
            int sx = b.X >= a.X ? 1 : -1, sy = b.Y >= a.Y ? 1 : -1;
            double sq = Math.Max(Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y));
            // Square mode uses the larger side for both axes; for example, a 300×120 drag becomes
            // 300×300.
            double w = square ? sq : Math.Abs(b.X - a.X), h = square ? sq : Math.Abs(b.Y - a.Y);
            w = Math.Max(w, 4);
            h = Math.Max(h, 4);
            // One grid cell per axis: each side is split into five.
            double ux = w / 5d, uy = h / 5d;
            Point GridPoint(double i, double j) => new(a.X + (sx * i * ux), a.Y + (sy * j * uy));
            for (int i = 0; i <= 5; i++)
            {
                // Grid lines are coloured as the levels 0, 20, …, 100.
                Color color = FibColor(i * 20m, i);
                Line(GridPoint(i, 0), GridPoint(i, 5), color: color);
                Line(GridPoint(0, i), GridPoint(5, i), color: color);
            }

            // Every corner fan reaches the grid's edge; the 1:1 fan takes the accent.
            foreach ((int n, int m) fan in GannFans)
            {
                // scale stretches the larger of n and m to five cells, so the ray ends on the
                // grid's edge; for example, (1,2) gets 2.5 and ends at cell (2.5,5).
                double scale = 5d / Math.Max(fan.n, fan.m);
                Line(GridPoint(0, 0), GridPoint(fan.n * scale, fan.m * scale), color: fan.n == fan.m ? palette.Down : null);
                FibLabel(GridPoint(fan.n * scale, fan.m * scale).X + 3, GridPoint(fan.n * scale, fan.m * scale).Y - 3, $"{fan.n}x{fan.m}", _color);
            }

            // Quarter circles at each arc radius in grid cells, filled band-by-band
            // between neighbouring arcs inside the grid; points off the plot are dropped.
            Point[] prevArc = null;
            for (int i = 0; i < GannArcs.Length; i++)
            {
                // The arc radius, in grid cells, is the length of the entry's X/Y vector.
                double r = Math.Sqrt((GannArcs[i].X * GannArcs[i].X) + (GannArcs[i].Y * GannArcs[i].Y));
                // Samples k·π/48 for k = 0..24, giving a quarter turn in 3.75° steps.
                Point[] circle = Enumerable.Range(0, 25)
                    .Select(k => k * Math.PI / 48)
                    .Select(t => GridPoint(r * Math.Cos(t), r * Math.Sin(t)))
                    .Where(p => frame.PlotArea.Contains(p)).ToArray();
                // An arc with fewer than two visible points is skipped, and prevArc keeps the last
                // drawn arc for the next band.
                if (circle.Length < 2)
                {
                    continue;
                }

                Color arcColor = FibCycle[i % FibCycle.Length];
                // Bands are only filled for arcs of radius five cells or less, which stay within
                // the grid.
                if (prevArc != null && r <= 5)
                {
                    FibBand(circle, prevArc, FibOneColor ? _color : arcColor, 26);
                }

                Path(circle, false, null, null, FibOneColor ? null : arcColor);
                prevArc = circle;
            }

            if (!square)
            {
                long bars = DrawingMeasure.BarsBetween(d.Time1, d.Time2, mapper.Series);
                long move = Math.Abs(d.Price2 - d.Price1);
                // Price move per bar, times 100 and rounded. The Int128 product keeps large moves
                // from overflowing, and zero bars give 0 instead of a division.
                long pct = bars == 0 ? 0 : Fixed.DivRound((Int128)move * 100, Math.Abs(bars));
                double labelY = Math.Min(a.Y, b.Y) - 8;
                ForecastLabel(Math.Min(a.X, b.X), labelY, ForecastText("Gann_Ranges", Math.Abs(bars), move, DrawingMeasure.Signed(pct, 100, 2).TrimStart('+')), _color);
            }
        }

        // Gann fan: nine rays off the A anchor, scaled by the A–B span and
        // filled band-by-band between neighbours; the 1x1 ray keeps the
        // drawing's style, the others are dashed, each labelled at a fixed distance.
        private void GannFan(Point a, Point b)
        {
            double spanX = b.X - a.X;
            double spanY = b.Y - a.Y;
            (int rise, int run)[] ratios = [(1, 8), (1, 4), (1, 3), (1, 2), (1, 1), (2, 1), (3, 1), (4, 1), (8, 1)];
            Point? prev = null;
            for (int i = 0; i < ratios.Length; i++)
            {
                (int rise, int run) = ratios[i];
                // The run scales the X span and the rise scales the Y span, so the 1x1 ray passes
                // through b; for example, with a span of (100,-50), 1x2 points along (200,-50).
                double dx = spanX * run;
                double dy = spanY * rise;
                double length = Math.Max(0.001, Math.Sqrt((dx * dx) + (dy * dy)));
                Point end = new(a.X + (dx / length * Far), a.Y + (dy / length * Far));
                Color color = FibOneColor ? _color : FibCycle[i % FibCycle.Length];
                if (prev.HasValue)
                {
                    // The band is the triangle between a, the previous ray's end and this ray's
                    // end.
                    FibBand([a, prev.Value], [end], color, 22);
                }

                Line(a, end, rise == run ? d.Style : LineStyle.Dashed, color);
                // Labels sit 160 units along each ray, so they stay near a whatever the ray
                // length.
                Point label = new(a.X + (dx / length * 160), a.Y + (dy / length * 160));
                FibLabel(label.X + 3, label.Y - 2, $"{rise}x{run}", color);
                prev = end;
            }
        }

        // Gann grid: rising and falling lines at the anchors' slope, repeated
        // every A–B bar distance across the plot; the pair through A keeps the
        // drawing's style, the rest are dotted.
        private void GannGrid(Point a, Point b)
        {
            double sep = Math.Abs(b.X - a.X);
            if (sep < 4)
            {
                // Anchors on (nearly) the same bar: just the A–B segment.
                Line(a, b);
                return;
            }

            // sep is at least 4 here, so the division is safe.
            double slope = (b.Y - a.Y) / (b.X - a.X);
            // Cover the anchor line's full run across the time scale, period by period.
            int n0 = (int)Math.Floor((-a.X - frame.PlotWidth) / sep);
            int n1 = (int)Math.Ceiling((2 * frame.PlotWidth - a.X) / sep);
            // The ±300 clamp caps the number of lines when sep is small.
            for (int n = Math.Max(n0, -300); n <= Math.Min(n1, 300); n++)
            {
                double x = a.X + (n * sep);
                // This half-length is enough for each line to cross the whole plot at any slope.
                double h = frame.PlotWidth + PlotBottom;
                // Rising and falling lines cross at (x, a.Y), which for n = 0 is anchor A.
                Line(new Point(x - h, a.Y - (slope * h)), new Point(x + h, a.Y + (slope * h)), n == 0 ? d.Style : LineStyle.Dotted);
                Line(new Point(x - h, a.Y + (slope * h)), new Point(x + h, a.Y - (slope * h)), n == 0 ? d.Style : LineStyle.Dotted);
            }
        }
    }
}
