/*
 * A WPF element that draws a small candle chart with one indicator's outputs, either over the
 * candles or in a pane below them. Show stores the definition, parameters and colour, and swaps in
 * the shared synthetic Sample when real bars are missing or short. It then computes the indicator
 * once and asks WPF to repaint. OnRender resolves theme brushes and lays out the price and pane
 * rectangles, then hands off to the static Draw, which scales the newest bars and uses Extend and
 * DrawOutputs for the indicator lines. Thumb reuses the same Draw on the Sample to build bitmaps,
 * cached in a static dictionary shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BelraTor.Trader.Indicators;
using BelraTor.Trader.Windows.Chart;
using BelraTor.Trader.Windows.Localization;

namespace BelraTor.Trader.Windows.Views;

/// <summary>
/// Miniature price/pane preview of an indicator, on real bars (the app's own history) or,
/// failing that, on a seeded synthetic series roughly EURUSD. Resolves only the app's own
/// brushes and draws candles, overlay lines and sub-pane outputs with the chart's plot kinds.
/// </summary>
public sealed class IndicatorPreview : FrameworkElement
{
    /// <summary>
    /// Only the newest 110 bars are drawn; with the 400-bar sample, drawing starts at bar 290.
    /// </summary>
    private const int Shown = 110;

    private IndicatorDef? _def;
    private double[]? _params;
    private string? _color;
    private BarData? _bars;
    private IndicatorInstance? _instance;
    /// <summary>
    /// Built lazily by the Sample getter and then shared by every preview and every thumbnail.
    /// </summary>
    private static BarData? _sample;

    public IndicatorPreview()
    {
        // The mini-chart is an L2R candle art regardless of the UI direction.
        FlowDirection = FlowDirection.LeftToRight;
    }

    /// <summary>True when the shown data is the synthetic sample rather than real bars.</summary>
    public bool IsSample { get; private set; }

    /// <summary>
    /// Any exception from building or updating the indicator leaves _instance null, so the preview
    /// still draws plain candles and a label.
    /// </summary>
    public void Show(IndicatorDef? def, BarData? bars, double[]? parameters = null, string? color = null)
    {
        _def = def;
        _params = parameters;
        _color = color;
        // Fewer than 30 bars counts as too short to preview, so 29 real bars or null both switch
        // to the synthetic sample.
        IsSample = bars == null || bars.Count < 30;
        _bars = IsSample ? Sample : bars;
        _instance = null;
        if (def != null)
        {
            try
            {
                _instance = new IndicatorInstance(def, parameters);
                _instance.Update(_bars);
            }
            catch (Exception)
            {
                _instance = null;
            }
        }

        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
        double w = ActualWidth, h = ActualHeight;
        // Below 40 DIPs in either dimension nothing is drawn, not even the frame.
        if (w < 40 || h < 40)
        {
            return;
        }

        // Each brush falls back to a fixed colour when the theme lacks the resource, so rendering
        // never needs a theme to be loaded.
        Brush back = TryFindResource("ChartBackgroundBrush") as Brush ?? TryFindResource("RowBrush") as Brush ?? Brushes.Black;
        Brush line = TryFindResource("LineBrush") as Brush ?? Brushes.Gray;
        Brush faint = TryFindResource("FaintBrush") as Brush ?? Brushes.Gray;
        Brush up = TryFindResource("UpBrush") as Brush ?? Brushes.SeaGreen;
        Brush down = TryFindResource("DownBrush") as Brush ?? Brushes.IndianRed;

        dc.DrawRoundedRectangle(back, new Pen(line, 1), new Rect(0.5, 0.5, w - 1, h - 1), 6, 6);
        if (_bars == null)
        {
            return;
        }

        // A sub-pane exists only when an indicator was built and it is not an overlay; a failed
        // instance lets the candles fill the whole height.
        bool sub = _instance is { Def: { Overlay: false } };
        // The top 30 DIPs are left for the label drawn at y=10. Example h=200 with a pane: price
        // spans 30..108 (116−38 tall), and the pane runs from 118 with height max(10,
        // 200−108−18)=74.
        Rect price = new(8, 30, w - 16, (sub ? h * 0.58 : h) - 38);
        Rect pane = sub ? new Rect(8, price.Bottom + 10, w - 16, Math.Max(10, h - price.Bottom - 18)) : Rect.Empty;

        Draw(dc, _bars, _instance, price, pane, up, down, faint, line, _color, thin: false);

        FormattedText label = new(
            _def == null ? Loc.Get("PreviewPick") : (_instance?.Label ?? _def.Short) + (IsSample ? "   ·   " + Loc.Get("PreviewSample") : string.Empty),
            System.Globalization.CultureInfo.CurrentUICulture,
            Loc.IsArabic ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
            new Typeface("Segoe UI"), 11.5, faint, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        // Right-to-left text is anchored at its right edge, so it starts from the opposite side.
        dc.DrawText(label, new Point(Loc.IsArabic ? w - 12 : 12, 10));
    }

    /// <summary>
    /// Shared by the live preview and thumbnails; thin selects the lighter strokes and smaller
    /// markers used at thumbnail size.
    /// </summary>
    private static void Draw(DrawingContext dc, BarData bars, IndicatorInstance? instance, Rect price, Rect pane,
        Brush up, Brush down, Brush faint, Brush grid, string? color, bool thin)
    {
        int n = bars.Count;
        int first = Math.Max(0, n - Shown);
        int count = n - first;
        // With fewer than two visible bars there is nothing to scale, so only the frame drawn by
        // the caller remains.
        if (count < 2)
        {
            return;
        }

        double step = price.Width / count;
        double lo = double.MaxValue, hi = double.MinValue;
        for (int i = first; i < n; i++)
        {
            lo = Math.Min(lo, bars.Low[i]);
            hi = Math.Max(hi, bars.High[i]);
        }

        // Overlay outputs share the price scale, so their visible values widen lo/hi and lines
        // outside the candles stay in the box.
        if (instance is { Def.Overlay: true })
        {
            Extend(instance, first, n, ref lo, ref hi);
        }

        // A flat series would make hi−lo zero and divide by zero in priceY; adding 1 keeps the
        // mapping finite.
        if (hi <= lo)
        {
            hi = lo + 1;
        }
        // Centre of each bar's slot: with step 5, the first shown bar sits at price.Left+2.5.
        double barX(int i) => price.Left + ((i - first) + 0.5) * step;
        // Maps lo to price.Bottom and hi to price.Top, since screen y grows downward.
        double priceY(double v) => price.Bottom - ((v - lo) / (hi - lo)) * price.Height;

        Pen penUp = new(up, thin ? 0.8 : 1), penDown = new(down, thin ? 0.8 : 1);
        double body = Math.Max(1, step * 0.6);
        for (int i = first; i < n; i++)
        {
            // A bar whose close equals its open counts as up-coloured.
            bool bull = bars.Close[i] >= bars.Open[i];
            Pen wick = bull ? penUp : penDown;
            double cx = barX(i);
            dc.DrawLine(wick, new Point(cx, priceY(bars.High[i])), new Point(cx, priceY(bars.Low[i])));
            double top = priceY(Math.Max(bars.Open[i], bars.Close[i]));
            double bot = priceY(Math.Min(bars.Open[i], bars.Close[i]));
            // The body is at least 1 DIP tall so a bar with open equal to close still shows.
            dc.DrawRectangle(bull ? up : down, null, new Rect(cx - body / 2, top, body, Math.Max(1, bot - top)));
        }

        if (instance == null)
        {
            return;
        }

        if (instance.Def.Overlay)
        {
            // Overlay histograms use the bottom of the price box as their base.
            DrawOutputs(dc, instance, first, n, barX, priceY, priceY(lo), step, color, thin);
            return;
        }

        double plo, phi;
        if (instance.Def.Range is { } r)
        {
            (plo, phi) = r;
        }
        else
        {
            plo = double.MaxValue;
            phi = double.MinValue;
            Extend(instance, first, n, ref plo, ref phi);
            // Histograms need zero inside the range so their bars can grow from a zero line.
            if (instance.Def.Outputs.Any(o => o.Plot == Plot.Histogram))
            {
                plo = Math.Min(plo, 0);
                phi = Math.Max(phi, 0);
            }
        }
        // Written as a negation so that equal bounds and NaN bounds are both caught.
        if (!(phi > plo))
        {
            phi = plo + 1;
        }

        double paneY(double v) => pane.Bottom - ((v - plo) / (phi - plo)) * pane.Height;
        // A separator drawn 5 DIPs above the pane, in the gap left between price and pane.
        dc.DrawLine(new Pen(grid, 1), new Point(pane.Left, pane.Top - 5), new Point(pane.Right, pane.Top - 5));
        Pen levelPen = new(faint, 0.8) { DashStyle = new DashStyle(new double[] { 3, 3 }, 0) };
        foreach (double lv in instance.Def.Levels)
        {
            dc.DrawLine(levelPen, new Point(pane.Left, paneY(lv)), new Point(pane.Right, paneY(lv)));
        }

        // The histogram base is zero clamped into the range: a 0..100 range puts it at the pane
        // bottom, −1..1 at the middle.
        DrawOutputs(dc, instance, first, n, barX, paneY, paneY(Math.Clamp(0, plo, phi)), step, color, thin);
    }

    /// <summary>
    /// Output index i is plotted at bar i+shift, so visible bars first..n−1 map to indices
    /// first−shift..n−shift−1, clamped to the computed count; with shift 2, first 290, n 400, that
    /// is 288..397. Only finite values widen the bounds.
    /// </summary>
    private static void Extend(IndicatorInstance instance, int first, int n, ref double lo, ref double hi)
    {
        for (int k = 0; k < instance.Def.Outputs.Length; k++)
        {
            double[] line = instance.Output(k);
            int shift = instance.Shift(k);
            for (int i = Math.Max(0, first - shift); i < Math.Min(instance.Count, n - shift); i++)
            {
                double v = line[i];
                if (!double.IsNaN(v) && !double.IsInfinity(v))
                {
                    lo = Math.Min(lo, v);
                    hi = Math.Max(hi, v);
                }
            }
        }
    }

    private static void DrawOutputs(DrawingContext dc, IndicatorInstance instance, int first, int n,
        Func<int, double> x, Func<double, double> y, double zeroY, double step, string? color, bool thin)
    {
        for (int k = 0; k < instance.Def.Outputs.Length; k++)
        {
            OutputDef o = instance.Def.Outputs[k];
            // The caller's colour overrides only the first output; the rest keep their defined
            // colours.
            SolidColorBrush brush = new(ChartColors.Parse(k == 0 && color is { Length: > 0 } ? color : o.Color));
            brush.Freeze();
            Pen pen = new(brush, thin ? 1.1 : 1.6) { LineJoin = PenLineJoin.Round };
            pen.Freeze();
            double[] line = instance.Output(k);
            int shift = instance.Shift(k);
            int i0 = Math.Max(0, first - shift), i1 = Math.Min(instance.Count, n - shift);

            switch (o.Plot)
            {
                case Plot.Histogram:
                    for (int i = i0; i < i1; i++)
                    {
                        if (!double.IsNaN(line[i]))
                        {
                            double yv = y(line[i]);
                            // Each bar is about 60% of a slot wide and runs from the value to
                            // zeroY in either direction, at least 1 DIP in each size.
                            dc.DrawRectangle(brush, null, new Rect(x(i + shift) - Math.Max(0.5, step * 0.3), Math.Min(yv, zeroY), Math.Max(1, step * 0.6), Math.Max(1, Math.Abs(zeroY - yv))));
                        }
                    }
                    break;
                case Plot.Dots:
                case Plot.DotsAtHigh:
                case Plot.DotsAtLow:
                    for (int i = i0; i < i1; i++)
                    {
                        if (double.IsNaN(line[i]))
                        {
                            continue;
                        }
                        Point p = new(x(i + shift), y(line[i]));
                        if (o.Plot == Plot.Dots)
                        {
                            dc.DrawEllipse(brush, null, p, thin ? 1.0 : 1.8, thin ? 1.0 : 1.8);
                        }
                        else
                        {
                            double sz = thin ? 2.5 : 4.5;
                            // dir=1 puts the apex above the point and the base below (an upward
                            // triangle); DotsAtLow flips it. With sz 4.5 the apex is at y−4.5 and
                            // the base at y+4.5.
                            int dir = o.Plot == Plot.DotsAtHigh ? 1 : -1;
                            StreamGeometry g = new();
                            using (StreamGeometryContext ctx = g.Open())
                            {
                                ctx.BeginFigure(new Point(p.X, p.Y - dir * sz), true, true);
                                ctx.LineTo(new Point(p.X - sz, p.Y + dir * sz), true, false);
                                ctx.LineTo(new Point(p.X + sz, p.Y + dir * sz), true, false);
                            }
                            g.Freeze();
                            dc.DrawGeometry(brush, null, g);
                        }
                    }
                    break;
                default:
                    StreamGeometry geo = new();
                    using (StreamGeometryContext ctx = geo.Open())
                    {
                        bool open = false;
                        for (int i = i0; i < i1; i++)
                        {
                            double v = line[i];
                            if (double.IsNaN(v) || double.IsInfinity(v))
                            {
                                // A SegmentedLine keeps its figure open across invalid values,
                                // bridging the gap; every other line kind starts a new figure
                                // after one.
                                if (o.Plot != Plot.SegmentedLine)
                                {
                                    open = false;
                                }
                                continue;
                            }
                            Point p = new(x(i + shift), y(v));
                            if (!open)
                            {
                                // Figures are open and unfilled, so only the stroke shows.
                                ctx.BeginFigure(p, false, false);
                                open = true;
                            }
                            else
                            {
                                ctx.LineTo(p, true, true);
                            }
                        }
                    }
                    geo.Freeze();
                    dc.DrawGeometry(null, pen, geo);
                    break;
            }
        }
    }

    /// <summary>A deterministic, EURUSD-flavoured series used only when no real bars are passed.</summary>
    public static BarData Sample
    {
        get
        {
            if (_sample != null)
            {
                return _sample;
            }

            BarData b = new() { Point = 0.00001 };
            // A fixed seed gives the same series on every run, so previews and thumbnails look the
            // same each time.
            Random rng = new(20261116);
            double px = 1.08;
            for (int i = 0; i < 400; i++)
            {
                // Two sine waves, with periods near 232 and 57 bars, give the walk slow swings on
                // top of the noise.
                double drift = 0.00018 * Math.Sin(i / 37.0) + 0.00006 * Math.Sin(i / 9.0);
                double o = px;
                // Uniform noise of up to ±0.00055 per bar is added to the drift.
                px += drift + (rng.NextDouble() - 0.5) * 0.0011;
                // Wicks reach up to 0.0006 beyond the body on each side.
                double hi = Math.Max(o, px) + rng.NextDouble() * 0.0006;
                double lo = Math.Min(o, px) - rng.NextDouble() * 0.0006;
                // Bars are one hour apart from a fixed start time; volume is 800 to 2399 plus up
                // to 600 from a slow sine.
                b.Set(i, 1_700_000_000L + i * 3600L, o, hi, lo, px, 800 + rng.Next(0, 1600) + 600 * Math.Abs(Math.Sin(i / 13.0)));
            }
            _sample = b;
            return b;
        }
    }

    private static readonly Dictionary<string, ImageSource> Thumbs = new Dictionary<string, ImageSource>();

    /// <summary>
    /// A cached frozen thumbnail of the indicator's own sample preview, for the picker lists.
    /// </summary>
    public static ImageSource? Thumb(IndicatorDef def, FrameworkElement themed)
    {
        // The key carries the theme's up colour, so a theme switch yields a fresh thumbnail.
        string key = def.Id + "|" + (themed.TryFindResource("UpBrush") as Brush ?? Brushes.SeaGreen);
        // The lock covers only the dictionary; rendering runs outside it, so two callers can build
        // the same thumbnail and the last write is kept.
        lock (Thumbs)
        {
            if (Thumbs.TryGetValue(key, out ImageSource? cached))
            {
                return cached;
            }
        }

        IndicatorInstance instance;
        try
        {
            instance = new IndicatorInstance(def, null);
            instance.Update(Sample);
        }
        catch (Exception)
        {
            // A failure is not cached, so a later call tries the indicator again.
            return null;
        }

        DrawingVisual visual = new();
        using (DrawingContext dc = visual.RenderOpen())
        {
            Brush faint = themed.TryFindResource("FaintBrush") as Brush ?? Brushes.Gray;
            // Translucent grey candles keep the overlay lines as the visible subject of the
            // thumbnail.
            SolidColorBrush band = new(Color.FromArgb(70, 128, 128, 128)); band.Freeze();
            if (def.Overlay)
            {
                Draw(dc, Sample, instance, new Rect(1, 1, 54, 24), Rect.Empty, band, band, faint, faint, null, thin: true);
            }
            else
            {
                // The price box is placed at y=−1000 with transparent brushes, so the candles fall
                // outside the bitmap and only the pane's outputs and levels show.
                Draw(dc, Sample, instance, new Rect(1, -1000, 54, 1), new Rect(1, 2, 54, 22), Brushes.Transparent, Brushes.Transparent, faint, Brushes.Transparent, null, thin: true);
            }
        }

        // 112×52 pixels at 192 DPI is 56×26 DIPs, just enclosing the 54-wide drawing rectangles at
        // offset 1.
        RenderTargetBitmap bmp = new(112, 52, 192, 192, PixelFormats.Pbgra32);
        bmp.Render(visual);
        bmp.Freeze();
        lock (Thumbs)
        {
            Thumbs[key] = bmp;
        }
        return bmp;
    }
}
