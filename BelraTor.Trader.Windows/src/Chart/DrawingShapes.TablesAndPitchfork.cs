/*
 * Builds chart drawing shapes from shared static tables (icon names, Fibonacci level colors and a
 * color cycle, Gann ratios, a card typeface, a numbered-slot pattern) and draws a trend pitchfork
 * from three anchor points. The pitchfork takes a fork origin from the first two anchors and runs
 * a median toward the midpoint of the second and third. It then draws lines parallel to that
 * median on both handle sides, with optional filled bands and a grabbable outer area.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Windows.Localization;

namespace BelraTor.Trader.Windows.Chart;

public static partial class DrawingShapes
{
    private sealed partial class Builder
    {
        public static readonly string[] IconNames =
        [
            "star", "heart", "flag", "bolt", "diamond",
            "circle", "check", "cross", "warning", "target"
        ];

        /// <summary>
        /// Keys are level percentages, and some levels share a color, such as 23.6 and 25.
        /// </summary>
        private static readonly Dictionary<decimal, Color> FibColors = new()
        {
            [0m] = ChartColors.Parse("#787B86"),
            [23.6m] = ChartColors.Parse("#F23645"),
            [25m] = ChartColors.Parse("#F23645"),
            [38.2m] = ChartColors.Parse("#FF9800"),
            [50m] = ChartColors.Parse("#4CAF50"),
            [61.8m] = ChartColors.Parse("#089981"),
            [75m] = ChartColors.Parse("#00BCD4"),
            [78.6m] = ChartColors.Parse("#00BCD4"),
            [100m] = ChartColors.Parse("#787B86"),
            [161.8m] = ChartColors.Parse("#2962FF"),
            [261.8m] = ChartColors.Parse("#F23645"),
            [361.8m] = ChartColors.Parse("#9C27B0"),
            [423.6m] = ChartColors.Parse("#E91E63"),
            [461.8m] = ChartColors.Parse("#FF9800"),
        };

        private static readonly Color[] FibCycle =
        [
            ChartColors.Parse("#F23645"), ChartColors.Parse("#FF9800"), ChartColors.Parse("#4CAF50"),
            ChartColors.Parse("#089981"), ChartColors.Parse("#00BCD4"), ChartColors.Parse("#2962FF"),
            ChartColors.Parse("#9C27B0"), ChartColors.Parse("#E91E63")
        ];

        private static readonly (int X, int Y)[] GannFans = [(2, 1), (1, 1), (1, 2)];
        private static readonly (double X, double Y)[] GannArcs =
            [(1, 0), (1, 1), (1.5, 0), (2, 0), (2, 1), (3, 0), (3, 1), (4, 0), (4, 1), (5, 0), (5, 1)];

        private static readonly Typeface CardFace =
            new(new FontFamily("Segoe UI"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

        /// <summary>
        /// Matches a brace-wrapped number and captures its digits, so "{12}" yields "12".
        /// </summary>
        private static readonly Regex Slot = new(@"\{(\d+)\}", RegexOptions.Compiled);

        private void TrendPitchfork(Point a, Point b, Point c)
        {
            // median handle (b–c midpoint) from the fork origin
            var f = TrendForkOrigin(a, b);
            var m = new Point((b.X + c.X) / 2, (b.Y + c.Y) / 2);
            var mv = new Point(m.X - f.X, m.Y - f.Y);
            // Median length is used to normalize the median direction below; under half a unit,
            // that division would blow up, so the three anchors are drawn as a plain polyline
            // instead.
            double mlen = Math.Sqrt(mv.X * mv.X + mv.Y * mv.Y);
            if (mlen < 0.5)
            {
                // degenerate: fall back to a plain three-point fork
                Line(a, b);
                Line(b, c);
                return;
            }

            // With RayRight, the median direction is rescaled to length Far so every parallel line
            // reaches far off; e.g. mv=(3,4) gives mlen=5 and run=(0.6·Far, 0.8·Far). Otherwise
            // lines span exactly the median's length.
            var run = d.RayRight ? new Point(mv.X / mlen * Far, mv.Y / mlen * Far) : mv;

            // a fraction of the way from the midpoint toward one handle end
            Point Start(double x, Point side) =>
                new(m.X + x * (side.X - m.X), m.Y + x * (side.Y - m.Y));

            // the far end of a line from start, parallel to the median
            Point End(Point start) => new(start.X + run.X, start.Y + run.Y);
            // The dashed link is drawn only when the fork origin has moved away from the first
            // anchor.
            if (f != a)
            {
                Paint([a, f], false, _color, 1, null, LineStyle.Dash);
            }

            // The median takes palette.Down unless the oneColor option is set.
            Line(f, End(m), null, d.OptionOn("oneColor", false) ? null : palette.Down);

            // the handle line
            Line(b, c);

            // Percent levels become fractions, with zero and negative values dropped, duplicates
            // removed and the rest sorted ascending, so bands stack outward; e.g. 50, 100, 50, 0
            // becomes 0.5, 1.0.
            var levels = d.LevelsOrDefault.Select(l => (double)l / 100)
                          .Where(l => l > 0).Distinct().OrderBy(l => l)
                          .ToList();

            // one ladder per handle side, each line parallel to the median
            Point[] sides = [b, c];
            foreach (var side in sides)
            {
                // Starting at the midpoint makes the first band span from the median to the first
                // level line.
                var anchor = m;
                foreach (double level in levels)
                {
                    var t = Start(level, side);
                    Line(t, End(t));
                    if (d.Fill)
                    {
                        // Fill alpha fades with distance and never goes below 16: level 0.5 gives
                        // 39, 1.0 gives 32, and 3.0 would give 4, which is raised to 16.
                        Paint([anchor, End(anchor), End(t), t], true, Colors.Transparent, 0,
                            FillOf((byte)Math.Max(16, 46 - level * 14)));
                    }

                    anchor = t;
                }
            }

            // the area between the two outermost lines can be grabbed
            if (levels.Count > 0 && d.Fill)
            {
                // The last level is the largest after sorting, so these corners bound the widest
                // band pair.
                var last = Start(levels[^1], b);
                var lastCounterpart = Start(levels[^1], c);
                GrabInside([last, End(last), End(lastCounterpart), lastCounterpart]);
            }
        }

        private sealed record CardText(string Key, object[] Args)
        {
            /// <summary>
            /// Formatting is deferred to ToString, so the text is localized each time it is
            /// rendered.
            /// </summary>
            public override string ToString() => Loc.Format(Key, Args);
        }
    }
}
