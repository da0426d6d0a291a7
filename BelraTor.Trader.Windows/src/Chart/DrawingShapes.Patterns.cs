namespace BelraTor.Trader.Windows.Chart;

using System.Globalization;
using System.Windows;
using System.Windows.Media;

using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Windows.Localization;

public static partial class DrawingShapes
{
    private sealed partial class Builder
    {
        // A volume profile over the bars between two times: one row bar per
        // price band from the earlier time, the point of control highlighted
        // and extended, the value area's edges dashed and the control price
        // noted above.
        private void ForecastProfile(long t1, long t2)
        {
            (int first, int last) = ForecastBars(t1, t2);
            double left = mapper.XOfTimeExact(Math.Min(t1, t2));
            double right = mapper.XOfTimeExact(Math.Max(t1, t2));
            // With no bars in the span, only a line at the earlier time is drawn.
            if (first < 0)
            {
                Line(new Point(left, mapper.MainTop + PanelPad), new Point(left, MainBottom - PanelPad));
                return;
            }

            BarSeries series = mapper.Series;
            long low = long.MaxValue;
            long high = long.MinValue;
            for (int r = first; r <= last; r++)
            {
                low = Math.Min(low, series[r].Low);
                high = Math.Max(high, series[r].High);
            }

            // A missing or unparseable option gives 24 rows, and any other count is held to 4 to
            // 200.
            int rows = int.TryParse(d.Option("rows"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed)
                ? Math.Clamp(parsed, 4, 200)
                : 24;
            VolumeProfile profile = VolumeProfile.Build(
                Enumerable.Range(first, last - first + 1).Select(i => (series[i].High, series[i].Low, series[i].Volume)).ToList(),
                low,
                high,
                rows,
                70);
            // The profile width is the time span, but at least 60, capped at a third of the plot,
            // and never under 40. For example, a 500 px span on a 900 px plot gives 300, and a 20
            // px span gives 60. On a 90 px plot the cap of 30 is lifted back to 40.
            double width = Math.Max(40D, Math.Min(Math.Max(right - left, 60D), frame.PlotWidth / 3D));
            // Max(1) keeps the division below from being by zero when every row has no volume.
            long most = Math.Max(1L, profile.Rows.Max());
            for (int s = 0; s < profile.Rows.Length; s++)
            {
                double bottom = mapper.Y(profile.RowLow(s));
                // A row's upper edge is the next row's lower edge, so RowLow is asked for indexes
                // up to Rows.Length.
                double top = mapper.Y(profile.RowLow(s + 1));
                double length = width * profile.Rows[s] / most;
                bool inValue = s >= profile.ValueLow && s <= profile.ValueHigh;
                Color fill = s == profile.Poc ? palette.Alert : ChartColors.WithAlpha(_color, inValue ? (byte)150 : (byte)70);
                // The half-pixel inset leaves a gap between neighbouring rows.
                Paint(
                    [new(left, top + 0.5), new(left + length, top + 0.5), new(left + length, bottom - 0.5), new(left, bottom - 0.5)],
                    true,
                    Colors.Transparent,
                    0D,
                    fill,
                    LineStyle.Solid);
            }

            // The control price is the middle of its row, rounded toward zero by the integer
            // division.
            long pocPrice = (profile.RowLow(profile.Poc) + profile.RowLow(profile.Poc + 1)) / 2L;
            double poc = mapper.Y(pocPrice);
            Paint([new(left, poc), new(Math.Max(right, left + width), poc)], false, palette.Alert, 1.4, null, LineStyle.Solid);
            // The value area's upper edge is the top of its highest row, hence the + 1.
            double valueHigh = mapper.Y(profile.RowLow(profile.ValueHigh + 1));
            Paint([new(left, valueHigh), new(left + width, valueHigh)], false, _color, 1D, null, LineStyle.Dashed);
            double valueLow = mapper.Y(profile.RowLow(profile.ValueLow));
            Paint([new(left, valueLow), new(left + width, valueLow)], false, _color, 1D, null, LineStyle.Dashed);
            Point[] box =
            [
                new(left, mapper.Y(high)), new(left + width, mapper.Y(high)),
                new(left + width, mapper.Y(low)), new(left, mapper.Y(low)),
            ];
            GrabInside(box);
            Grab([box[0], box[3]]);
            ForecastLabel(left + 3D, mapper.Y(high) - 6D, ForecastText("Volume_ProfileNote", new object[] { Price(pocPrice) }), _color, PanelPad);
        }

        // One measured leg of a pattern: |p3-p2| as a share of |p1-p0|, to
        // three decimals.
        private static string PatternRatio(long p0, long p1, long p2, long p3)
        {
            long against = Math.Abs(p1 - p0);
            // Int128 keeps the difference times 1000 from overflowing. A zero base leg gives 0
            // rather than dividing by zero. For example, |138 - 200| against |200 - 100| is 620 on
            // a scale of 1000, shown as 0.620.
            return BelraTor.Trader.Core.Charts.DrawingMeasure.Signed(
                against == 0L ? 0L : BelraTor.Trader.Core.Fixed.DivRound((Int128)Math.Abs(p3 - p2) * (Int128)1000, (Int128)against), 1000L, 3).TrimStart('+');
        }

        // A leg's ratio line, dashed and faded, with the ratio on a tag at its
        // middle.
        private void PatternRatioLine(Point from, Point to, string ratio)
        {
            Paint([from, to], false,
                ChartColors.WithAlpha(_color, 190), 1d, null, LineStyle.Dashed);
            // With ratios off, the dashed line stays and only its tag is dropped.
            if (!d.OptionOn("ratios", true))
            {
                return;
            }

            var mid = new Point((from.X + to.X) / 2D, (from.Y + to.Y) / 2D);
            // At about 6.2 px per character plus 4, "0.618" gives a tag 35 px wide.
            double width = ratio.Length * 6.2 + 4D;
            Tag(
                mid.X - (width / 2D),
                mid.Y + 4D,
                ratio,
                FillOf(220),
                null,
                PanelIcon,
                false,
                false);
        }

        // A pattern's letter sits just beyond its turning point - above a peak,
        // below a trough.
        private void PatternLetter(Point[] points, int i, string template, params object[] args)
        {
            // The first point has no predecessor, so it is compared with the next point instead.
            double neighbour = i > 0 ? points[i - 1].Y : points[Math.Min(i + 1, points.Length - 1)].Y;
            double after = i + 1 < points.Length ? points[i + 1].Y : neighbour;
            // WPF's Y grows downward, so a smaller Y is higher. A point is a peak when it is at or
            // above both neighbours, or when it is the last point and above the one before it.
            bool above = points[i].Y <= Math.Min(neighbour, after) || (points[i].Y < neighbour && i == points.Length - 1);
            PatternText(points[i].X, points[i].Y + (above ? -8 : 18), template, args);
        }

        // A centred label: a bare template without Arabic script is a single
        // text run; anything else is laid out as a card line.
        private void PatternText(double x, double baseline, string template, params object[] args)
        {
            if (args.Length == 0 && !template.Any(c => c >= '\u0600' && c <= '\u06FF'))
            {
                double width = CardSize(template, 11.5, false).Item1;
                frame.Texts.Add(new(x - width / 2D, baseline, template, _color, 11.5D, true));
                return;
            }

            List<(string Text, bool Latin)> pieces = CardPieces(template, args);
            CardLine(x - (CardWidth(pieces, PanelIcon) / 2D), baseline, pieces, _color, null, PanelIcon);
        }

        // A pattern's tinted area, painted only when the drawing is filled.
        private void PatternShade(params Point[] corners)
        {
            if (d.Fill)
            {
                Paint(corners, true, Colors.Transparent, 0D, FillOf(46), LineStyle.Solid);
            }
        }

        // An XABCD harmonic: two shaded triangles, the legs' ratios and the five
        // letters. Cypher measures its later legs against XA and XC.
        private void PatternHarmonic(Point[] p, bool cypher)
        {
            // With fewer than five points placed, only the path is drawn.
            if (p.Length < 5)
            {
                Path(p, false);
                return;
            }

            long x = d.Price1, a = d.Price2, b = d.Price3, c = d.Price4, f = d.Price5;
            PatternShade(p[0], p[1], p[2]);
            PatternShade(p[2], p[3], p[4]);
            Path(p, false);
            GrabInside(p[0], p[1], p[2], p[3], p[4]);
            PatternRatioLine(p[0], p[2], PatternRatio(x, a, a, b));
            if (cypher)
            {
                // The cypher's C is measured against XA, and D against XC.
                PatternRatioLine(p[1], p[3], PatternRatio(x, a, x, c));
                PatternRatioLine(p[0], p[4], PatternRatio(x, c, c, f));
            }
            else
            {
                // The ratios are BC to AB, CD to BC, and AD to XA.
                PatternRatioLine(p[1], p[3], PatternRatio(a, b, b, c));
                PatternRatioLine(p[2], p[4], PatternRatio(b, c, c, f));
                PatternRatioLine(p[0], p[4], PatternRatio(x, a, a, f));
            }

            string[] letters = ["X", "A", "B", "C", "D"];
            for (int i = 0; i < 5; i++)
            {
                PatternLetter(p, i, letters[i]);
            }
        }

        // AB=CD - four prices, four letters.
        private void PatternAbcd(Point[] p)
        {
            Path(p, false);
            long a = d.Price1, b = d.Price2, c = d.Price3;
            long e = d.Price4;
            PatternRatioLine(p[0], p[2], PatternRatio(a, b, b, c));
            PatternRatioLine(p[1], p[3], PatternRatio(b, c, c, e));
            string[] letters = ["A", "B", "C", "D"];
            for (int i = 0; i < 4; i++)
            {
                PatternLetter(p, i, letters[i]);
            }
        }

        // Triangle: the AC and BD sides are extended to their apex, which
        // closes the shaded area when it lies past the last points and not too
        // far out; otherwise the four points bound it.
        private void PatternTriangle(Point[] p)
        {
            Point? meet = PatternMeet(p[0], p[2], p[1], p[3]);
            // The apex is used only when it lies right of both C and D and within six times
            // A-to-D's horizontal span from A. Max(1) keeps that span from being zero. For
            // example, with A at 100 and D at 300, the apex must fall before 1300.
            Point[] cover = meet is { } m
                && m.X > Math.Max(p[2].X, p[3].X)
                && m.X - p[0].X < 6D * Math.Max(1D, Math.Abs(p[3].X - p[0].X))
                    ? [p[0], m, p[1]]
                    : [p[0], p[2], p[3], p[1]];
            if (d.Fill)
            {
                Paint(cover, true, Colors.Transparent, 0D, FillOf(40), LineStyle.Solid);
            }

            Path(p, false);
            Line(p[0], cover[1], LineStyle.Dashed);
            // With an apex, both dashed sides end at it. Otherwise they run to C and D.
            Line(p[1], cover.Length == 3 ? cover[1] : p[3], LineStyle.Dashed);
            GrabInside(cover);
            string[] letters = ["A", "B", "C", "D"];
            for (int i = 0; i < 4; i++)
            {
                PatternLetter(p, i, letters[i]);
            }
        }

        // Where two infinite lines cross, or null when they are parallel - the
        // pattern's apex.
        private static Point? PatternMeet(Point a1, Point a2, Point b1, Point b2)
        {
            var d1 = new Vector(a2.X - a1.X, a2.Y - a1.Y);
            var d2 = new Vector(b2.X - b1.X, b2.Y - b1.Y);
            // This is the cross product of the two directions. Near zero, the lines are parallel
            // and have no single crossing.
            double den = (d1.X * d2.Y) - (d1.Y * d2.X);
            if (Math.Abs(den) < 1e-9)
            {
                return null;
            }

            // u is the distance along the first line, in units of its direction vector, to the
            // crossing.
            double u = (((b1.X - a1.X) * d2.Y) - ((b1.Y - a1.Y) * d2.X)) / den;
            return new(a1.X + (u * d1.X), a1.Y + (u * d1.Y));
        }

        // Head and Shoulders / Inverted - seven points: two shoulders either side
        // of a head, and the neckline through the two turns between them.
        private void PatternHeadAndShoulders(Point[] p)
        {
            // Until all seven points exist, only the path is drawn.
            if (p.Length < 7)
            {
                Path(p, false);
                return;
            }

            // The neckline runs through the two turns and is extended to the
            // outer points; the shaded areas hang from it.
            Point t1 = p[2], t2 = p[4];
            // When both turns share an X, the slope would divide by zero, so the neckline is taken
            // as level at the first turn.
            Point neck(double x)
                => Math.Abs(t2.X - t1.X) < 0.001 ? new(x, t1.Y) : new(x, t1.Y + ((t2.Y - t1.Y) * (x - t1.X) / (t2.X - t1.X)));
            PatternShade(neck(p[0].X), p[1], p[2]);
            PatternShade(p[2], p[3], p[4]);
            PatternShade(p[4], p[5], neck(p[6].X));
            Path(p, false);
            Line(neck(p[0].X), neck(p[6].X), LineStyle.Dashed);
            GrabInside(neck(p[0].X), p[1], p[2], p[3], p[4], p[5], neck(p[6].X));
            // Labels go above the points when the head is higher on screen than the first turn,
            // and below otherwise.
            bool inverted = p[3].Y < t1.Y;
            foreach ((int i, string key) in new (int, string)[]
            {
                (1, "Pattern_LeftShoulder"), (3, "Pattern_Head"), (5, "Pattern_RightShoulder"),
            })
            {
                PatternText(p[i].X, p[i].Y + (inverted ? -8 : 18), Loc.Get(key));
            }
        }

        // Three Drives: seven points, each leg's ratio to the one before, the
        // three drives numbered and the corrections marked A and C.
        private void PatternThreeDrives(Point[] p)
        {
            long Price(int i) => d.Anchor(i).Item2;
            // Until all seven points exist, only the path is drawn.
            if (p.Length < 7)
            {
                Path(p, false);
                return;
            }

            Path(p, false);
            // Each ratio is a leg's length against the leg before it.
            PatternRatioLine(p[0], p[2], PatternRatio(Price(0), Price(1), Price(1), Price(2)));
            PatternRatioLine(p[1], p[3], PatternRatio(Price(1), Price(2), Price(2), Price(3)));
            PatternRatioLine(p[2], p[4], PatternRatio(Price(2), Price(3), Price(3), Price(4)));
            PatternRatioLine(p[3], p[5], PatternRatio(Price(3), Price(4), Price(4), Price(5)));
            // The drives sit at points 1, 3 and 5, and their number is passed as the template's
            // argument.
            foreach ((int i, int index) in new[] { (1, 1), (3, 2), (5, 3) })
            {
                PatternLetter(p, i, Loc.Get("Pattern_Drive"), index);
            }

            PatternLetter(p, 2, "A");
            PatternLetter(p, 4, "C");
        }

        // Elliott marks by degree: Roman numerals at the top three degrees,
        // digits in the middle three, lower-case Roman below; the degree modulo
        // three adds double, single or no parentheses.
        private string[] PatternWaveNames(string marks)
        {
            int degree = Math.Clamp(d.Degree, 0, 8);
            return marks.Select(c =>
                {
                    string body = char.IsDigit(c)
                        ? degree <= 2 ? PatternRoman(c - '0') : degree <= 5 ? c.ToString() : PatternRoman(c - '0').ToLowerInvariant()
                        : degree <= 5 ? c.ToString() : char.ToLowerInvariant(c).ToString();
                    // For example, the digit 3 at degree 0 gives ((III)), at degree 4 gives (3),
                    // and at degree 8 gives iii.
                    return (degree % 3) switch
                    {
                        0 => $"(({body}))",
                        1 => $"({body})",
                        _ => body,
                    };
                }).ToArray();
        }

        /// <summary>
        /// Only 1 to 5 have numerals; any other digit stays as it is.
        /// </summary>
        private static string PatternRoman(int n) => n switch
        {
            1 => "I",
            2 => "II",
            3 => "III",
            4 => "IV",
            5 => "V",
            _ => n.ToString(System.Globalization.CultureInfo.InvariantCulture),
        };

        // Elliott waves: the marks hang at each turning point - above a peak,
        // below a trough. The path itself is optional.
        private void Waves(Point[] anchors, string[] names)
        {
            if (d.OptionOn("lines", true))
            {
                Path(anchors, false);
            }
            else
            {
                Grab(anchors);
            }

            for (int i = 0; i < anchors.Length && i < names.Length; i++)
            {
                // The first mark is compared with the second anchor, since it has no predecessor.
                double prev = i > 0 ? anchors[i - 1].Y : anchors[Math.Min(1, anchors.Length - 1)].Y;
                bool high = anchors[i].Y <= prev;
                // At about 7.2 px per character, each mark is centred on its point.
                double width = names[i].Length * 7.2;
                frame.Texts.Add(new TextShape(anchors[i].X - (width / 2D), anchors[i].Y + (high ? -8 : 18), names[i], _color, 12D, true));
            }
        }

        private void Cycles(Point a, Point b)
        {
            // The period is the time between the two anchors, repeated from the
            // earlier one across the plot.
            long period = Math.Abs(d.Time2 - d.Time1);
            // A zero period cannot repeat, so a single line is drawn at a.
            if (period == 0)
            {
                Line(new Point(a.X, 0), new Point(a.X, PlotBottom));
                return;
            }

            long start = Math.Min(d.Time1, d.Time2);
            // The loop is capped at 2001 lines. Cycles 0 and 1 are the anchors themselves.
            for (int i = 0; i <= 2000; i++)
            {
                double x = mapper.XOfTime(start + (i * period));
                if (x > frame.PlotWidth + 1)
                {
                    break;
                }

                // Cycles left of the plot are skipped but still counted.
                if (x >= -1)
                {
                    // The anchors' own cycles keep the drawing's style; the
                    // recurrences are dashed.
                    Line(new Point(x, 0), new Point(x, PlotBottom), i <= 1 ? d.Style : LineStyle.Dashed);
                }
            }

            Paint([a, b], false, ChartColors.WithAlpha(_color, 150), 1d, null, LineStyle.Dotted);
        }

        // Time Cycles - each period between the two points is one half-sine
        // arc, repeated to the right edge of the plot on the side of the start
        // line where the second point lies.
        private void PatternTimeCycles(Point a, Point b)
        {
            double width = Math.Abs(b.X - a.X);
            if (width < 3D)
            {
                Line(a, b);
                return;
            }

            // -1 makes the arcs bulge upward on screen, toward a second point that is level with
            // or above the first.
            int up = b.Y <= a.Y ? -1 : 1;
            // The height is at least half the width, so an arc is never flatter than a semicircle.
            // For example, a width of 100 and a rise of 20 give a height of 50.
            double height = Math.Max(Math.Abs(b.Y - a.Y), width / 2D);
            double left = Math.Min(a.X, b.X);
            // The loop stops at the plot edge, or after 400 arcs when the width is tiny.
            for (int k = 0; k < 400; k++)
            {
                double x0 = left + (k * width);
                if (x0 > frame.PlotWidth)
                {
                    break;
                }

                // 37 samples step through π in 5-degree steps. The cosine sweeps X from x0 to x0 +
                // width.
                var arc = Enumerable.Range(0, 37)
                    .Select(i => i * Math.PI / 36D)
                    .Select(t => new Point(x0 + (width / 2D) - (width / 2D * Math.Cos(t)), a.Y + (up * height * Math.Sin(t))))
                    .ToArray();
                if (d.Fill)
                {
                    // Alternate arcs take two tints so that neighbouring arcs stay apart.
                    Paint(arc, true, Colors.Transparent, 0D, FillOf(k % 2 == 0 ? 40 : 24), LineStyle.Solid);
                }

                Path(arc, false);
            }

            Paint([new(left, a.Y), new(frame.PlotWidth, a.Y)], false, ChartColors.WithAlpha(_color, 120),
                1d, null, LineStyle.Dotted);
        }

        // A Sine Wave through both points: half a period between them, its
        // amplitude half the rise, continued from the first point to the plot
        // edge on the second point's side.
        private void PatternSine(Point a, Point b)
        {
            double dx = b.X - a.X;
            if (Math.Abs(dx) < 2D)
            {
                Line(a, b);
                return;
            }

            double mid = (a.Y + b.Y) / 2D;
            double amplitude = (a.Y - b.Y) / 2D;
            // When b lies left of a, the wave runs from just off the left edge up to a.
            double from = dx > 0 ? a.X : -4D;
            double end = dx > 0 ? frame.PlotWidth + 4 : a.X;
            var points = new List<Point>();
            // The + 0.01 keeps the last step despite floating-point drift.
            for (double x = from; x <= end + 0.01; x += 2)
            {
                // The cosine is 1 at a and -1 at b, so the wave passes through both. For example,
                // a.Y 100 and b.Y 60 give a mid of 80 and an amplitude of 20.
                points.Add(new(x, mid + (amplitude * Math.Cos(Math.PI * (x - a.X) / dx))));
            }

            if (points.Count > 1)
            {
                Path([.. points], false);
            }
        }

        // A shape's own text, centred on it in the drawing's text colour or,
        // failing that, its line colour.
        private void ShapeText(Point centre)
        {
            if (string.IsNullOrWhiteSpace(d.Text))
            {
                return;
            }

            double size = Math.Clamp(d.FontSize, 6D, 72D);
            double width = CardSize(d.Text, size, Loc.IsRtl).Item1;
            // A third of the size down roughly centres the baseline text on the point.
            frame.Texts.Add(new(
                centre.X - (width / 2D),
                centre.Y + (size / 3D),
                d.Text,
                ChartColors.TryParse(d.TextColor) ?? _color,
                size));
        }

        // Brush: the freehand points as a polyline, filled and grabbable inside
        // when the drawing is filled.
        private void ShapeBrush(Point[] points)
        {
            // At least three points are needed to enclose an area.
            if (d.Fill && points.Length > 2)
            {
                Paint(points, true, Colors.Transparent, 0D, FillOf(38), LineStyle.Solid);
                GrabInside(points);
            }

            Path(points, false);
        }

        // An arrow marker from a to b: a filled shaft with its head at b and the
        // text set off behind a.
        private void ShapeArrowMarker(Point a, Point b)
        {
            double length = Distance(a, b);
            // Under 2 px there is no reliable direction to build the head from.
            if (length < 2)
            {
                Path([a, b], false);
                return;
            }

            double ux = (b.X - a.X) / length, uy = (b.Y - a.Y) / length;
            // The unit normal to the shaft.
            double px = -uy, py = ux;
            Point Side(Point m, double offset) => new(m.X + (px * offset), m.Y + (py * offset));
            // The head takes at most 45 % of the shaft, so short arrows keep some shaft.
            double head = Math.Min(length * 0.45, 18D + (_width * 2D));
            // The shaft's half-thickness grows with the line width, and the wings reach 6 beyond
            // it.
            double half = 3D + _width, wing = half + 6D;
            Point head1 = new(b.X - (ux * head), b.Y - (uy * head));
            Point[] outline =
            [
                Side(a, half), Side(head1, half), Side(head1, wing), b,
                Side(head1, -wing), Side(head1, -half), Side(a, -half),
            ];
            frame.Paths.Add(new(outline, true, _color, 1d, LineStyle.Solid, _color));
            Grab([a, b]);
            GrabInside(outline);
            ShapeMarkText(a, new Vector(-ux, -uy));
        }

        // A marker's text, set off its anchor in the given direction and
        // aligned to that side.
        private void ShapeMarkText(Point at, Vector away)
        {
            if (string.IsNullOrWhiteSpace(d.Text))
            {
                return;
            }

            double size = Math.Clamp(d.FontSize, 6D, 72D);
            double width = CardSize(d.Text, size, Loc.IsRtl).Item1;
            // Text is right-aligned when set off to the left, left-aligned to the right, and
            // centred otherwise.
            double x = at.X + (away.X * 18D) - (away.X < -0.5 ? width : away.X > 0.5 ? 0D : width / 2D);
            // Below the anchor, the offset adds the font size because Y is the text's baseline.
            double y = at.Y + (away.Y * 18D) + (away.Y > 0.5 ? size + 14D : away.Y < -0.5 ? -14D : size / 3D);
            frame.Texts.Add(new(x, y, d.Text, _color, size));
        }

        // A side arrow pointing at p, its body to the right of p when it points
        // left and to the left otherwise.
        private void ShapeSideArrow(Point p, bool left)
        {
            // sx is 1 when the arrow points left, so its body extends to the right of p.
            int sx = left ? 1 : -1;
            Point[] outline =
            [
                p,
                new(p.X + (sx * 12), p.Y - PanelPad),
                new(p.X + (sx * 12), p.Y - 4D),
                new(p.X + (sx * 24), p.Y - 4D),
                new(p.X + (sx * 24), p.Y + 4D),
                new(p.X + (sx * 12), p.Y + 4D),
                new(p.X + (sx * 12), p.Y + PanelPad),
            ];
            frame.Paths.Add(new(outline, true, palette.Background, 1d, LineStyle.Solid, _color));
            GrabBox(new Rect(new Point(p.X, p.Y - PanelIcon), new Point(p.X + (sx * 25), p.Y + PanelIcon)));
            // The text is anchored at the body's middle and pushed further out by ShapeMarkText.
            ShapeMarkText(new Point(p.X + (sx * 16), p.Y), new Vector(sx, 0));
        }

        // A rectangle, optionally extended left or right, with an optional
        // dashed midline and its text at the centre.
        private void ShapeRectangle(Point a, Point b)
        {
            // The extended edges reach far past the plot on either side.
            double l = d.RayLeft ? -20000D : Math.Min(a.X, b.X), r = d.RayRight ? Far : Math.Max(a.X, b.X);
            double top = Math.Min(a.Y, b.Y), bottom = Math.Max(a.Y, b.Y);
            Shape([new(l, top), new(r, top), new(r, bottom), new(l, bottom)]);
            if (d.OptionOn("midline", false))
            {
                Paint([new(l, (top + bottom) / 2D), new(r, (top + bottom) / 2D)], false, _color, 1d, null, LineStyle.Dashed);
            }

            // The text centres on the two points themselves, not on any extended edge.
            ShapeText(new((Math.Min(a.X, b.X) + Math.Max(a.X, b.X)) / 2D, (top + bottom) / 2D));
        }
    }
}
