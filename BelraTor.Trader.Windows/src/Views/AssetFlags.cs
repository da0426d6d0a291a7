/*
 * Paints a small flag for a currency or country code into a caller's DrawingGroup within a given
 * rectangle, or a grey block when the code has no painter. Painters maps each code to a lambda
 * that builds the flag from a few shared shape helpers: Fill, Poly, Disc, Ring, Line, Star,
 * Stripes, Nordic, Union, Crescent and China. Each helper appends one drawing to the group's
 * Children, so the order of calls is the paint order and later shapes cover earlier ones.
 * Positions come from At() as fractions of the rectangle, while most sizes scale with its height
 * so round shapes stay round on wide rectangles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace BelraTor.Trader.Windows.Views
{
    /// <summary>
    /// Draws a small national (or institutional) flag into a unit rectangle. Flags are
    /// content, the one thing in this app that isn't a neutral glyph, but they are drawn
    /// as flat vector shapes and kept tiny, so the interface stays sober: at list-row size
    /// a flag is identification, not decoration. Geometry is approximate on purpose; it has
    /// to read as the right flag at 22 x 16 pixels, which exact proportions cannot improve.
    /// </summary>
    public static class AssetFlags
    {
        /// <summary>
        /// Shared palette for colours that several painters reuse; colours used by one flag only
        /// are written inline in that painter.
        /// </summary>
        private static readonly Color Red = Color.FromRgb(0xC8, 0x10, 0x2E);
        private static readonly Color White = Color.FromRgb(0xFF, 0xFF, 0xFF);
        private static readonly Color Navy = Color.FromRgb(0x01, 0x21, 0x69);
        private static readonly Color Gold = Color.FromRgb(0xFF, 0xCC, 0x00);
        private static readonly Color Black = Color.FromRgb(0x00, 0x00, 0x00);

        /// <summary>
        /// Lookup is ordinal, so it is case-sensitive: "usd" finds no painter and gets the neutral
        /// grey token. Several codes can share one painter, as CNY and CNH both map to China.
        /// </summary>
        private static readonly Dictionary<string, Action<DrawingGroup, Rect>> Painters = new(StringComparer.Ordinal)
        {
            ["USD"] = (g, r) =>
            {
                var red = Color.FromRgb(0xB2, 0x22, 0x34);
                // Thirteen bands, red on even indices, so 7 red and 6 white, with red at both the
                // top and the bottom.
                for (var s = 0; s < 13; s++)
                {
                    // Each band is 0.3 taller than its share and overlaps the next band, so no gap
                    // shows between stripes at fractional pixel edges.
                    Fill(g, new Rect(r.X, r.Y + (r.Height * s / 13), r.Width, (r.Height / 13) + 0.3), s % 2 == 0 ? red : White);
                }
                // The canton covers half the width and the top 7 of 13 stripes, and it is painted
                // after the stripes so it covers them.
                var canton = new Rect(r.X, r.Y, r.Width * 0.5, r.Height * 7 / 13);
                Fill(g, canton, Color.FromRgb(0x3C, 0x3B, 0x6E));
                // Four rows of stars (4 then 3, alternating), a simplified staggered grid.
                for (var row = 0; row < 4; row++)
                {
                    var per = row % 2 == 0 ? 4 : 3;
                    for (var i = 0; i < per; i++)
                    {
                        // Even rows sit at 0.13, 0.38, 0.63 and 0.88 of the canton width, odd rows
                        // at 0.25, 0.50 and 0.75, which staggers the grid; 4+3+4+3 gives 14 stars.
                        var fx = (row % 2 == 0 ? 0.13 : 0.25) + (i * 0.25);
                        // Row centres fall at 0.14, 0.38, 0.62 and 0.86 of the canton height.
                        Star(g, new Point(canton.X + (canton.Width * fx), canton.Y + (canton.Height * (0.14 + (row * 0.24)))), r.Height * 0.035, White, 5, 0.382);
                    }
                }
            },
            ["EUR"] = (g, r) =>
            {
                Fill(g, r, Color.FromRgb(0x03, 0x33, 0x99));
                var c = At(r, 0.5, 0.5);
                for (var i = 0; i < 12; i++)
                {
                    // Twelve positions 30 degrees apart, starting at three o'clock because angle 0
                    // points along +x.
                    var angle = i * Math.PI / 6;
                    // The circle radius scales with height, not width, so the ring stays circular
                    // whatever the rectangle's aspect.
                    Star(g, new Point(c.X + (r.Height * 0.31 * Math.Cos(angle)), c.Y + (r.Height * 0.31 * Math.Sin(angle))), r.Height * 0.060, Gold);
                }
            },
            ["GBP"] = (g, r) => Union(g, r),
            ["JPY"] = (g, r) =>
            {
                Fill(g, r, White);
                // A disc of radius 0.30 of the height, centred on a white field.
                Disc(g, At(r, 0.5, 0.5), r.Height * 0.30, Color.FromRgb(0xBC, 0x00, 0x2D));
            },
            ["CHF"] = (g, r) =>
            {
                Fill(g, r, Color.FromRgb(0xDA, 0x29, 0x1C));
                // Arm thickness and arm length are both fractions of the height, so the cross
                // stays square-armed on a wide rectangle; it is built from two centred bars.
                var arm = r.Height * 0.19;
                var length = r.Height * 0.62;
                Fill(g, new Rect(r.X + ((r.Width - arm) / 2), r.Y + ((r.Height - length) / 2), arm, length), White);
                Fill(g, new Rect(r.X + ((r.Width - length) / 2), r.Y + ((r.Height - arm) / 2), length, arm), White);
            },
            ["CAD"] = (g, r) =>
            {
                Fill(g, r, White);
                var red = Color.FromRgb(0xD5, 0x2B, 0x1E);
                // Red side bars each take a fifth of the width, leaving the middle 60 percent
                // white for the leaf.
                Fill(g, new Rect(r.X, r.Y, r.Width * 0.20, r.Height), red);
                Fill(g, new Rect(r.Right - (r.Width * 0.20), r.Y, r.Width * 0.20, r.Height), red);
                // Maps leaf coordinates of about -1..1 into the rectangle around (0.5, 0.52) with
                // a scale of 0.34. For example x = 0.86 lands at 0.5 + 0.29 = 0.79 of the width,
                // just inside the right bar at 0.80.
                Point P(double x, double y) => new(r.X + (r.Width * (0.5 + (x * 0.34))), r.Y + (r.Height * (0.52 + (y * 0.34))));
                // Simplified maple: a stylised leaf, pointed lobes around a stem, in the centre square.
                Poly(g, red,
                    P(0, -1.0), P(0.13, -0.73), P(0.27, -0.8), P(0.21, -0.38),
                    P(0.48, -0.66), P(0.53, -0.52), P(0.82, -0.58), P(0.72, -0.30), P(0.86, -0.22),
                    P(0.42, 0.14), P(0.50, 0.32), P(0.05, 0.27), P(0.06, 0.72), P(-0.06, 0.72), P(-0.05, 0.27),
                    P(-0.50, 0.32), P(-0.42, 0.14), P(-0.86, -0.22), P(-0.72, -0.30), P(-0.82, -0.58),
                    P(-0.53, -0.52), P(-0.48, -0.66), P(-0.21, -0.38), P(-0.27, -0.8), P(-0.13, -0.73));
            },
            ["AUD"] = (g, r) =>
            {
                Fill(g, r, Navy);
                // The union flag fills only the top-left quarter; Union clips to that quarter, so
                // its diagonals do not spill onto the navy field.
                Union(g, new Rect(r.X, r.Y, r.Width * 0.5, r.Height * 0.5));
                // One large seven-pointed star plus the Southern Cross.
                Star(g, At(r, 0.25, 0.75), r.Height * 0.12, White, 7, 0.45);
                // The four seven-pointed stars use an inner ratio of 0.45; the small fifth star
                // uses Star's default of five points.
                Star(g, At(r, 0.75, 0.86), r.Height * 0.070, White, 7, 0.45);
                Star(g, At(r, 0.59, 0.45), r.Height * 0.070, White, 7, 0.45);
                Star(g, At(r, 0.75, 0.18), r.Height * 0.070, White, 7, 0.45);
                Star(g, At(r, 0.89, 0.39), r.Height * 0.070, White, 7, 0.45);
                Star(g, At(r, 0.81, 0.55), r.Height * 0.040, White);
            },
            ["NZD"] = (g, r) =>
            {
                Fill(g, r, Navy);
                Union(g, new Rect(r.X, r.Y, r.Width * 0.5, r.Height * 0.5));
                // Four red stars, the Southern Cross.
                foreach (var (fx, fy, size) in new[] { (0.75, 0.82, 0.085), (0.600, 0.47, 0.075), (0.88, 0.40, 0.070), (0.75, 0.20, 0.065) })
                {
                    // Each star is drawn twice: first a white star 0.025 of the height larger,
                    // then the red star on top, which leaves a white outline.
                    Star(g, At(r, fx, fy), r.Height * (size + 0.025), White);
                    Star(g, At(r, fx, fy), r.Height * size, Color.FromRgb(0xCC, 0x14, 0x2B));
                }
            },
            ["CNY"] = China,
            ["CNH"] = China,
            ["HKD"] = (g, r) =>
            {
                // Red field, a stylised five-petal bauhinia flower.
                Fill(g, r, Color.FromRgb(0xDE, 0x29, 0x10));
                // Five petal ellipses, each centred 0.17 of the height above the flower centre and
                // rotated about it.
                var centre = At(r, 0.5, 0.5);
                for (var i = 0; i < 5; i++)
                {
                    var petal = new EllipseGeometry(new Point(centre.X, centre.Y - (r.Height * 0.17)), r.Height * 0.10, r.Height * 0.18);
                    // Petals are 72 degrees apart (360 / 5), with a 15 degree offset that tilts
                    // the whole flower.
                    petal.Transform = new RotateTransform(i * 72 + 15, centre.X, centre.Y);
                    petal.Freeze();
                    g.Children.Add(new GeometryDrawing(Solid(White), null, petal));
                }
                // A small disc in the field colour covers the point where the petals overlap at
                // the centre.
                Disc(g, centre, r.Height * 0.04, Color.FromRgb(0xDE, 0x29, 0x10));
            },
            ["SGD"] = (g, r) =>
            {
                Fill(g, r, White);
                var red = Color.FromRgb(0xEF, 0x33, 0x40);
                Fill(g, new Rect(r.X, r.Y, r.Width, r.Height / 2), red);
                // The crescent sits in the red upper half: an outer disc minus a slightly smaller
                // disc moved right, so it opens towards the fly.
                Crescent(g, At(r, 0.30, 0.25), r.Height * 0.15, r.Height * 0.14, r.Height * 0.05, White);
                for (var i = 0; i < 5; i++)
                {
                    // Five stars on a circle of radius 0.08 of the height, the first at the top
                    // (-pi/2) and each following one 72 degrees further.
                    var angle = -Math.PI / 2 + (i * 2 * Math.PI / 5);
                    Star(g, new Point(r.X + (r.Width * 0.44) + (r.Height * 0.08 * Math.Cos(angle)),
                        r.Y + (r.Height * 0.25) + (r.Height * 0.08 * Math.Sin(angle))), r.Height * 0.035, White);
                }
            },
            // Nordic crosses, the cross offset towards the hoist.
            ["SEK"] = (g, r) => Nordic(g, r, Color.FromRgb(0x00, 0x6A, 0xA7), Color.FromRgb(0xFE, 0xCC, 0x00)),
            ["NOK"] = (g, r) => Nordic(g, r, Color.FromRgb(0xBA, 0x0C, 0x2F), White, Color.FromRgb(0x00, 0x20, 0x5B)),
            ["DKK"] = (g, r) => Nordic(g, r, Color.FromRgb(0xC8, 0x10, 0x2E), White),
            ["PLN"] = (g, r) => Stripes(g, r, true, White, Color.FromRgb(0xDC, 0x14, 0x3C)),
            ["HUF"] = (g, r) => Stripes(g, r, true, Color.FromRgb(0xCE, 0x29, 0x39), White, Color.FromRgb(0x47, 0x70, 0x50)),
            ["CZK"] = (g, r) =>
            {
                Stripes(g, r, true, White, Color.FromRgb(0xD7, 0x14, 0x1A));
                // A triangle from the top-left corner to the centre and back to the bottom-left
                // corner, drawn over the two stripes.
                Poly(g, Color.FromRgb(0x11, 0x45, 0x7E), r.TopLeft, At(r, 0.5, 0.5), r.BottomLeft);
            },
            ["RUB"] = (g, r) => Stripes(g, r, true, White, Color.FromRgb(0x00, 0x39, 0xA6), Color.FromRgb(0xD5, 0x2B, 0x1E)),
            ["TRY"] = (g, r) =>
            {
                Fill(g, r, Color.FromRgb(0xE3, 0x0A, 0x17));
                // Outer radius 0.25 of the height, inner 0.20, with the inner disc moved 0.0625 of
                // the height towards the fly.
                Crescent(g, At(r, 0.40, 0.5), r.Height * 0.25, r.Height * 0.20, r.Height * 0.0625, White);
                // A turn of -pi/2 moves the star's first point from straight up to straight left,
                // so it points at the crescent.
                Star(g, At(r, 0.62, 0.5), r.Height * 0.125, White, 5, 0.382, turn: -Math.PI / 2);
            },
            ["MXN"] = (g, r) =>
            {
                Stripes(g, r, false, Color.FromRgb(0x00, 0x68, 0x47), White, Color.FromRgb(0xCE, 0x11, 0x26));
                // The coat of arms stands in as a tan disc with an olive wreath ring.
                Disc(g, At(r, 0.5, 0.48), r.Height * 0.12, Color.FromRgb(0x8C, 0x5A, 0x2B));
                // The ring is centred 0.04 of the height lower than the disc, so the two are not
                // concentric.
                Ring(g, At(r, 0.5, 0.52), r.Height * 0.15, Color.FromRgb(0x2E, 0x7D, 0x32), r.Height * 0.035);
            },
            ["ZAR"] = (g, r) =>
            {
                Stripes(g, r, true, Color.FromRgb(0xE0, 0x3C, 0x31), Color.FromRgb(0x00, 0x23, 0x95));
                var apex = At(r, 0.42, 0.5);
                // The arms start 2 units outside the corners so their flat-capped ends lie beyond
                // the rectangle's edges. The horizontal run goes from the apex to past the right
                // edge.
                Line(g, White, r.Height * 0.33, new Point(r.X - 2, r.Y - 2), apex, new Point(r.Right + 2, apex.Y));
                Line(g, White, r.Height * 0.33, new Point(r.X - 2, r.Bottom + 2), apex);
                // The green band is drawn narrower over the white one, so a white border shows on
                // each side of it.
                Line(g, Color.FromRgb(0x00, 0x77, 0x49), r.Height * 0.20, new Point(r.X - 2, r.Y - 2), apex, new Point(r.Right + 2, apex.Y));
                Line(g, Color.FromRgb(0x00, 0x77, 0x49), r.Height * 0.20, new Point(r.X - 2, r.Bottom + 2), apex);
                // The yellow triangle and then the smaller black triangle are stacked at the hoist
                // on top of the bands.
                Poly(g, Color.FromRgb(0xFF, 0xB6, 0x12), new Point(r.X, r.Y + (r.Height * 0.16)), At(r, 0.32, 0.5), new Point(r.X, r.Y + (r.Height * 0.84)));
                Poly(g, Black, new Point(r.X, r.Y + (r.Height * 0.24)), At(r, 0.24, 0.5), new Point(r.X, r.Y + (r.Height * 0.76)));
            },
            ["INR"] = (g, r) =>
            {
                Stripes(g, r, true, Color.FromRgb(0xFF, 0x99, 0x33), White, Color.FromRgb(0x13, 0x88, 0x08));
                var navy = Color.FromRgb(0x00, 0x00, 0x80);
                var centre = At(r, 0.5, 0.5);
                Ring(g, centre, r.Height * 0.13, navy, r.Height * 0.025);
                for (var i = 0; i < 12; i++)
                {
                    // The angles run from 0 to 165 degrees in 15 degree steps; each line crosses
                    // the centre from one side of the ring to the other, so 12 lines give 24
                    // spokes.
                    var angle = i * Math.PI / 12;
                    Line(g, navy, r.Height * 0.012,
                        new Point(centre.X - (r.Height * 0.13 * Math.Cos(angle)), centre.Y - (r.Height * 0.13 * Math.Sin(angle))),
                        new Point(centre.X + (r.Height * 0.13 * Math.Cos(angle)), centre.Y + (r.Height * 0.13 * Math.Sin(angle))));
                }
            },
            ["BRL"] = (g, r) =>
            {
                Fill(g, r, Color.FromRgb(0x00, 0x9C, 0x3B));
                Poly(g, Color.FromRgb(0xFF, 0xDF, 0x00), At(r, 0.5, 0.12), At(r, 0.94, 0.5), At(r, 0.5, 0.88), At(r, 0.06, 0.5));
                Disc(g, At(r, 0.5, 0.5), r.Height * 0.22, Color.FromRgb(0x00, 0x27, 0x76));
                Line(g, White, r.Height * 0.035, At(r, 0.29, 0.45), At(r, 0.50, 0.47), At(r, 0.71, 0.56));
            },
            ["KRW"] = (g, r) =>
            {
                Fill(g, r, White);
                var centre = At(r, 0.5, 0.5);
                // The whole emblem is drawn in its own group with the rotation below, so every
                // part turns together about the centre.
                var radius = r.Height * 0.22;
                var blue = Color.FromRgb(0x00, 0x47, 0xA0);
                var red = Color.FromRgb(0xCD, 0x2E, 0x3A);
                var tilt = new RotateTransform(33.7, centre.X, centre.Y);
                var yin = new DrawingGroup { Transform = tilt };
                Disc(yin, centre, radius, blue);
                // The red upper half is the disc intersected with a rectangle covering the top
                // half of the disc's bounds.
                var upper = new CombinedGeometry(GeometryCombineMode.Intersect,
                    new EllipseGeometry(centre, radius, radius),
                    new RectangleGeometry(new Rect(centre.X - radius, centre.Y - radius, radius * 2, radius)));
                upper.Freeze();
                yin.Children.Add(new GeometryDrawing(Solid(red), null, upper));
                // Two half-radius discs, red on the left and blue on the right, sit on the
                // dividing line and turn the straight edge into an S-curve.
                Disc(yin, new Point(centre.X - (radius / 2), centre.Y), radius / 2, red);
                Disc(yin, new Point(centre.X + (radius / 2), centre.Y), radius / 2, blue);
                g.Children.Add(yin);
                // Each entry is one bar group's centre as fractions of the rectangle and its
                // rotation; opposite corners share an angle and the two diagonals use opposite
                // signs.
                foreach (var (cx, cy, baseAngle) in new[] { (0.18, 0.22, 56.3), (0.82, 0.78, 56.3), (0.82, 0.22, -56.3), (0.18, 0.78, -56.3) })
                {
                    // Each group rotates about its own centre, so its three bars turn in place
                    // rather than around the flag centre.
                    var bar = new DrawingGroup { Transform = new RotateTransform(baseAngle, r.X + (r.Width * cx), r.Y + (r.Height * cy)) };
                    for (var k = -1; k <= 1; k++)
                    {
                        // Three bars at offsets of -1, 0 and +1 times 0.045 of the height; each is
                        // 0.16 long and 0.03 thick, centred on the group centre.
                        Fill(bar,
                            new Rect(r.X + (r.Width * cx) - (r.Height * 0.08), r.Y + (r.Height * cy) + (k * r.Height * 0.045) - (r.Height * 0.015), r.Height * 0.16, r.Height * 0.03),
                            Black);
                    }
                    g.Children.Add(bar);
                }
            },
            ["ILS"] = (g, r) =>
            {
                Fill(g, r, White);
                var blue = Color.FromRgb(0x00, 0x38, 0xB8);
                Fill(g, new Rect(r.X, r.Y + (r.Height * 0.10), r.Width, r.Height * 0.15), blue);
                Fill(g, new Rect(r.X, r.Y + (r.Height * 0.75), r.Width, r.Height * 0.15), blue);
                var centre = At(r, 0.5, 0.5);
                var size = r.Height * 0.20;
                // Two closed triangles, the second point-down, form the star. The 0.866 and 0.5
                // factors put the vertices 120 degrees apart on a circle of radius size; each path
                // repeats its first point to close it.
                Line(g, blue, r.Height * 0.035,
                    new Point(centre.X, centre.Y - size), new Point(centre.X + (size * 0.866), centre.Y + (size * 0.5)), new Point(centre.X - (size * 0.866), centre.Y + (size * 0.5)), new Point(centre.X, centre.Y - size));
                Line(g, blue, r.Height * 0.035,
                    new Point(centre.X, centre.Y + size), new Point(centre.X + (size * 0.866), centre.Y - (size * 0.5)), new Point(centre.X - (size * 0.866), centre.Y - (size * 0.5)), new Point(centre.X, centre.Y + size));
            },
            // The national triband.
            ["THB"] = (g, r) =>
            {
                var red = Color.FromRgb(0xA5, 0x19, 0x31);
                var blue = Color.FromRgb(0x2D, 0x2A, 0x4A);
                Fill(g, r, red);
                // Overlays white from 1/6 to 5/6 of the height and then blue from 1/3 to 2/3,
                // which yields bands in the ratio 1:1:2:1:1.
                Fill(g, new Rect(r.X, r.Y + (r.Height / 6), r.Width, r.Height * 4 / 6), White);
                Fill(g, new Rect(r.X, r.Y + (r.Height / 3), r.Width, r.Height / 3), blue);
            },
            ["AED"] = (g, r) =>
            {
                Stripes(g, r, true, Color.FromRgb(0x00, 0x73, 0x2F), White, Black);
                // The vertical band at the hoist is painted after the stripes, so it covers their
                // first quarter.
                Fill(g, new Rect(r.X, r.Y, r.Width * 0.25, r.Height), Color.FromRgb(0xFF, 0x00, 0x00));
            },
            ["SAR"] = (g, r) =>
            {
                Fill(g, r, Color.FromRgb(0x00, 0x6C, 0x35));
                // Thin white lines stand in for the emblem: a thicker upper stroke, then a lower
                // stroke with a small hooked end at its right.
                Line(g, White, r.Height * 0.06, At(r, 0.25, 0.40), At(r, 0.75, 0.40));
                Line(g, White, r.Height * 0.04, At(r, 0.25, 0.64), At(r, 0.75, 0.64));
                Line(g, White, r.Height * 0.04, At(r, 0.70, 0.58), At(r, 0.75, 0.64), At(r, 0.70, 0.70));
            },
            ["KWD"] = (g, r) =>
            {
                Stripes(g, r, true, Color.FromRgb(0x00, 0x7A, 0x3D), White, Color.FromRgb(0xCE, 0x11, 0x26));
                // A black trapezoid at the hoist, full height at the edge and narrowing to the
                // middle third at a quarter of the width.
                Poly(g, Black, r.TopLeft, At(r, 0.25, 0.33), At(r, 0.25, 0.67), r.BottomLeft);
            },
            ["DE"] = (g, r) => Stripes(g, r, true, Black, Color.FromRgb(0xDD, 0x00, 0x00), Color.FromRgb(0xFF, 0xCE, 0x00)),
            ["FR"] = (g, r) => Stripes(g, r, false, Color.FromRgb(0x00, 0x23, 0x95), White, Color.FromRgb(0xED, 0x29, 0x39)),
            ["ES"] = (g, r) =>
            {
                Fill(g, r, Color.FromRgb(0xAA, 0x15, 0x1B));
                // The yellow band covers the middle half, leaving red quarters above and below.
                Fill(g, new Rect(r.X, r.Y + (r.Height / 4), r.Width, r.Height / 2), Color.FromRgb(0xF1, 0xBF, 0x00));
            },
            ["IT"] = (g, r) => Stripes(g, r, false, Color.FromRgb(0x00, 0x92, 0x46), White, Color.FromRgb(0xCE, 0x2B, 0x37)),
            ["NL"] = (g, r) => Stripes(g, r, true, Color.FromRgb(0xAE, 0x1C, 0x28), White, Color.FromRgb(0x21, 0x46, 0x8B)),
        };

        /// <summary>
        /// Reports whether a dedicated painter exists. A null code throws, as with any Dictionary
        /// key lookup.
        /// </summary>
        public static bool Has(string code) => Painters.ContainsKey(code);

        public static void Paint(DrawingGroup g, string code, Rect r)
        {
            // Paints into g in the coordinates of r and adds children only, never clearing what g
            // already holds. A null code throws before any drawing is added.
            if (Painters.TryGetValue(code, out var paint)) { paint(g, r); return; }
            // Corporates, metals and baskets have no national flag here: a muted neutral token
            // keeps the column aligned without inventing a national identity.
            Fill(g, r, Color.FromRgb(0x5B, 0x63, 0x6E));
        }

        /// <summary>
        /// Freezing makes the brush read-only, which lets WPF share it and skip change tracking.
        /// </summary>
        private static Brush Solid(Color c)
        {
            var b = new SolidColorBrush(c);
            b.Freeze();
            return b;
        }

        /// <summary>
        /// Appends a filled rectangle with no outline, covering whatever was painted before it.
        /// </summary>
        private static void Fill(DrawingGroup g, Rect r, Color c)
            => g.Children.Add(new GeometryDrawing(Solid(c), null, new RectangleGeometry(r)));

        private static void Poly(DrawingGroup g, Color c, params Point[] points)
        {
            // A closed, filled polygon. At least one point is needed, because an empty array fails
            // on points[0].
            var figure = new PathFigure { StartPoint = points[0], IsClosed = true, IsFilled = true };
            // Segments are not stroked because the drawing has no pen; only the fill shows.
            foreach (var p in points.Skip(1)) { figure.Segments.Add(new LineSegment(p, false)); }
            var geometry = new PathGeometry(new[] { figure });
            geometry.Freeze();
            g.Children.Add(new GeometryDrawing(Solid(c), null, geometry));
        }

        private static void Disc(DrawingGroup g, Point centre, double radius, Color c)
            => g.Children.Add(new GeometryDrawing(Solid(c), null, new EllipseGeometry(centre, radius, radius)));

        private static void Ring(DrawingGroup g, Point centre, double radius, Color c, double width)
            => g.Children.Add(new GeometryDrawing(null, new Pen(Solid(c), width), new EllipseGeometry(centre, radius, radius)));

        private static void Line(DrawingGroup g, Color c, double width, params Point[] points)
        {
            // An open polyline drawn by a pen; to get a closed shape a caller repeats the first
            // point, as the triangles do.
            var figure = new PathFigure { StartPoint = points[0], IsClosed = false, IsFilled = false };
            foreach (var p in points.Skip(1)) { figure.Segments.Add(new LineSegment(p, true)); }
            var geometry = new PathGeometry(new[] { figure });
            geometry.Freeze();
            // Flat caps end each stroke exactly at its end points, which is why some callers
            // extend their lines past the rectangle's edges.
            g.Children.Add(new GeometryDrawing(null, new Pen(Solid(c), width) { StartLineCap = PenLineCap.Flat, EndLineCap = PenLineCap.Flat }, geometry));
        }

        /// <summary>A many-pointed star. inner is the inner radius as a fraction of the outer one.</summary>
        private static void Star(DrawingGroup g, Point centre, double radius, Color c, int points = 5, double inner = 0.382, double turn = 0.0)
        {
            // A star with n points has 2n vertices that alternate outer and inner. For five points
            // they are 36 degrees apart.
            var pts = new Point[points * 2];
            for (var i = 0; i < points * 2; i++)
            {
                // Vertex 0 starts at -pi/2, straight up on screen where y grows downward; turn
                // rotates the whole star by that many radians.
                var angle = -Math.PI / 2 + turn + (i * Math.PI / points);
                // Even indices are the tips at the full radius and odd indices the notches at
                // radius times inner.
                var dist = i % 2 == 0 ? radius : radius * inner;
                pts[i] = new Point(centre.X + (dist * Math.Cos(angle)), centre.Y + (dist * Math.Sin(angle)));
            }
            Poly(g, c, pts);
        }

        /// <summary>A point at the given fraction of the rectangle.</summary>
        private static Point At(Rect r, double fx, double fy) => new(r.X + (r.Width * fx), r.Y + (r.Height * fy));

        private static void Stripes(DrawingGroup g, Rect r, bool across, params Color[] colors)
        {
            for (var i = 0; i < colors.Length; i++)
            {
                // Horizontal bands when across is true, vertical otherwise. Each band is 0.4
                // larger than its share so it overlaps the next, and the last one reaches 0.4 past
                // the edge.
                var band = across
                    ? new Rect(r.X, r.Y + (r.Height * i / colors.Length), r.Width, (r.Height / colors.Length) + 0.4)
                    : new Rect(r.X + (r.Width * i / colors.Length), r.Y, (r.Width / colors.Length) + 0.4, r.Height);
                Fill(g, band, colors[i]);
            }
        }

        /// <summary>A Nordic cross flag: flag colour, cross colour, optional inner cross.</summary>
        private static void Nordic(DrawingGroup g, Rect r, Color field, Color cross, Color? inner = null)
        {
            Fill(g, r, field);
            var width = r.Width;
            var height = r.Height;
            // The vertical bar is centred at 38 percent of the width, nearer the hoist; the
            // horizontal bar is centred on the height. On 22 x 16 it is centred at x = 8.36.
            var centreX = r.X + (width * 0.38);
            var centreY = r.Y + (height / 2);
            // With an inner cross the outer bars widen from 0.20 to 0.26 of the height, so a
            // border remains around the 0.13 inner bars painted on top.
            var thickness = height * (inner == null ? 0.20 : 0.26);
            Fill(g, new Rect(centreX - (thickness / 2), r.Y, thickness, height), cross);
            Fill(g, new Rect(r.X, centreY - (thickness / 2), width, thickness), cross);
            if (inner is { } edge)
            {
                var slim = height * 0.13;
                Fill(g, new Rect(centreX - (slim / 2), r.Y, slim, height), edge);
                Fill(g, new Rect(r.X, centreY - (slim / 2), width, slim), edge);
            }
        }

        /// <summary>
        /// A union jack, clipped to the rectangle.
        /// The saltire and cross are drawn at a strength that survives being 22 pixels wide:
        /// a hairline diagonal reads as a wrong flag, not as a subtle one.
        /// </summary>
        private static void Union(DrawingGroup g, Rect r)
        {
            // All parts go into a child group clipped to r, so corner-to-corner strokes and offset
            // bars are cut off at the rectangle's edges.
            var group = new DrawingGroup { ClipGeometry = new RectangleGeometry(r) };
            Fill(group, r, Navy);
            var width = r.Width;
            var height = r.Height;
            // White saltire counterchanged with red.
            Line(group, White, height * 0.20, r.TopLeft, r.BottomRight);
            Line(group, White, height * 0.20, r.TopRight, r.BottomLeft);
            // Each red bar is 0.067 of the height thick, about a third of the white diagonal.
            var band = height * 0.067;
            var mx = r.X + (width / 2);
            var my = r.Y + (height / 2);
            // Perpendicular offsets for the two parallel saltire bars.
            var dx = band * height / Math.Sqrt((width * width) + (height * height));
            var dy = band * width / Math.Sqrt((width * width) + (height * height));
            // Each red bar runs from a corner to the centre, moved one band off the diagonal; the
            // four bars shift to alternating sides, so each half-diagonal shows red on only one
            // side of its centre line.
            Line(group, Red, band, new Point(r.X + dx, r.Y - dy), new Point(mx + dx, my - dy));
            Line(group, Red, band, new Point(mx - dx, my + dy), new Point(r.Right - dx, r.Bottom + dy));
            Line(group, Red, band, new Point(r.Right + dx, r.Y + dy), new Point(mx + dx, my + dy));
            Line(group, Red, band, new Point(mx - dx, my - dy), new Point(r.X - dx, r.Bottom - dy));
            // White cross, then the red cross on top of it.
            Fill(group, new Rect(mx - (height * 0.167), r.Y, height * 0.333, height), White);
            Fill(group, new Rect(r.X, my - (height * 0.167), width, height * 0.333), White);
            Fill(group, new Rect(mx - (height * 0.10), r.Y, height * 0.20, height), Red);
            Fill(group, new Rect(r.X, my - (height * 0.10), width, height * 0.20), Red);
            g.Children.Add(group);
        }

        private static void Crescent(DrawingGroup g, Point centre, double outer, double inner, double shift, Color c)
        {
            // Removes a disc of radius inner, moved right by shift, from a disc of radius outer;
            // what remains is a crescent opening to the right.
            var ring = new CombinedGeometry(GeometryCombineMode.Exclude,
                new EllipseGeometry(centre, outer, outer),
                new EllipseGeometry(new Point(centre.X + shift, centre.Y), inner, inner));
            ring.Freeze();
            g.Children.Add(new GeometryDrawing(Solid(c), null, ring));
        }

        private static void China(DrawingGroup g, Rect r)
        {
            Fill(g, r, Color.FromRgb(0xDE, 0x29, 0x10));
            // The large star sits at 0.3 of the width and height, and the four small stars lie in
            // an arc to its right.
            var centre = At(r, 0.3, 0.3);
            Star(g, centre, r.Height * 0.16, Gold);
            foreach (var (fx, fy) in new[] { (0.52, 0.13), (0.62, 0.25), (0.62, 0.41), (0.52, 0.53) })
            {
                var s = At(r, fx, fy);
                // Star puts its first tip at -pi/2 + turn, so adding pi/2 to the bearing towards
                // the large star makes that first tip point at the large star's centre.
                var facing = Math.Atan2(centre.Y - s.Y, centre.X - s.X) + Math.PI / 2;
                Star(g, s, r.Height * 0.055, Gold, turn: facing);
            }
        }
    }
}
