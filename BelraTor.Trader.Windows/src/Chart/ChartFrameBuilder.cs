/*
 * Turns a chart view model, the control size, a palette, the pointer position, an optional drag
 * ghost and an optional drawing preview into one ChartFrame of shapes, hit areas and tooltips.
 * Build sizes the main pane and the oscillator panes and gets the visible bar range from a
 * ChartMapper. It then fits the price scale and appends grid, volumes, bars, overlays, oscillator
 * panes, trade history, trading levels, indicator annotations, drawings, title and crosshair, in
 * that order, to the frame's shape lists. The annotation helpers share the thread-static _arabic
 * flag through Bidi. The public hit-test helpers read back the TradeMarks, TradeLines and Details
 * lists of a frame that has already been built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Indicators;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Chart;

/// <summary>
/// Builds the drawing list for the chart window: panes, bars, volumes, indicators, levels and axes.
/// </summary>
public static class ChartFrameBuilder
{
    /// <summary>
    /// Icon font used for the annotation button glyphs and for the fold glyph in indicator panels.
    /// </summary>
    private const string IconFont = "Segoe Fluent Icons";
    /// <summary>
    /// Set by AddAnnotations and read by Bidi while the annotation helpers run. ThreadStatic gives
    /// each thread its own copy, so builds on different threads do not overwrite each other's flag.
    /// </summary>
    [ThreadStatic] private static bool _arabic;

    /// <summary>Font size of the indicator panel text.</summary>
    public const double PanelText = 11.5;

    /// <summary>Height of a panel's header line and of each of its rows.</summary>
    public const double PanelLine = 22, PanelRow = 18;
    /// <summary>
    /// GlyphOpen is drawn on a folded panel and GlyphFold on an open one; see AddAnnoPanel.
    /// </summary>
    private const string GlyphOpen = "\uE70D", GlyphFold = "\uE70E";

    /// <summary>
    /// The plot width is the control width minus the price axis, and the time axis is kept free at
    /// the bottom of the control.
    /// </summary>
    public const double PriceAxisWidth = 62, TimeAxisHeight = 18;
    /// <summary>
    /// Top of the title text; AddTitle and AddAnnotations pick one of these from
    /// vm.QuickCoversTitle.
    /// </summary>
    public const double TitleTopPlain = 4, TitleTopOneClick = 54;

    /// <summary>
    /// Draws what the indicators annotate: lines, bubbles, buttons and panels. Panels are placed
    /// below the title and the overlay indicator lines.
    /// </summary>
    private static void AddAnnotations(ChartFrame frame, ChartViewModel vm, ChartMapper mapper,
        IReadOnlyList<(IndicatorSpec Spec, IndicatorInstance Instance)> indicators,
        int digits, ChartPalette palette)
    {
        // Returns when no indicator defines Annotate or there are no bars, so _arabic is only
        // changed when annotations can actually be drawn.
        if (!indicators.Any(i => i.Instance.Def.Annotate != null) || mapper.Count == 0) return;
        var context = vm.SignatureContext();
        // Must be set before the helpers below call Bidi.
        _arabic = context.Arabic;
        // Bottom of the title block: title top, plus 29 to the first overlay legend row, plus 15
        // per overlay row (the same spacing AddTitle uses), plus a 4 px gap. For example, with the
        // plain title and two overlays: 4 + 29 + 30 + 4 = 67.
        double titleBottom = (vm.QuickCoversTitle ? TitleTopOneClick : TitleTopPlain) + 29 + 15 * indicators.Count(i => i.Instance.Def.Overlay) + 4;
        foreach (var (spec, instance) in indicators)
        {
            // A null result means this instance has nothing to annotate right now.
            var note = instance.Annotations(context);
            if (note == null) continue;
            // This position in vm.Indicators is stored in every ActionHit, so a click can be
            // traced back to its indicator.
            int indicator = vm.Indicators.IndexOf(spec);
            AddAnnoLines(frame, mapper, note, digits, palette);
            AddAnnoBubbles(frame, mapper, note, digits);
            AddAnnoButtons(frame, mapper, note, digits, indicator);
            foreach (var source in note.Panels)
            {
                AddAnnoPanel(frame, mapper, source, palette, context.Arabic, indicator, titleBottom);
            }
        }
    }

    /// <summary>
    /// Only when the Arabic flag is on and the text holds a character from the Arabic block
    /// U+0600–U+06FF, the text is wrapped in a right-to-left embedding (U+202B) and a pop
    /// directional formatting mark (U+202C), so it is laid out right to left.
    /// </summary>
    private static string Bidi(string text)
        => _arabic && text.Any(c => c >= '\u0600' && c <= '\u06ff') ? "\u202b" + text + "\u202c" : text;
    /// <summary>
    /// Annotation prices are scaled by Fixed.Pow10(digits) before mapping, the same scale
    /// AddOverlay applies to overlay values.
    /// </summary>
    private static double PriceY(ChartMapper mapper, double price, int digits)
        => mapper.Y(price * Fixed.Pow10(digits));
    /// <summary>
    /// Sum of the cell widths plus one gap between each neighbouring pair, and 0 for an empty row.
    /// For example, three 40 px cells with a 10 px gap give 120 + 20 = 140.
    /// </summary>
    internal static double RowWidth(IReadOnlyList<AnnoCell> cells, double between) => cells.Sum(CellWidth) + between * Math.Max(0, cells.Count - 1);
    /// <summary>
    /// Measured at the panel font size and with the cell's own boldness, so that widths match what
    /// Line draws.
    /// </summary>
    internal static double CellWidth(AnnoCell c) => ChartLabels.Width(c.Text, PanelText, c.Bold);

    /// <summary>
    /// Horizontal annotation lines, with their labels stacked at the right end of each line.
    /// </summary>
    private static void AddAnnoLines(ChartFrame frame, ChartMapper mapper, Annotations a, int digits, ChartPalette palette)
    {
        var labels = new List<(double Price, double X, string Label, System.Windows.Media.Color Color)>();
        foreach (var line in a.Lines)
        {
            // A negative ToBar makes the line run to the right edge of the plot.
            double x1 = mapper.X(line.FromBar), x2 = line.ToBar < 0 ? frame.PlotWidth : mapper.X(line.ToBar);
            double y = PriceY(mapper, line.Price, digits);
            // Skips lines that lie wholly off either side, or whose price is above or below the
            // main pane.
            if (x2 < 0 || x1 > frame.PlotWidth || y < 0 || y > mapper.MainHeight) continue;
            var color = ChartColors.Parse(line.Color);
            // The segment is clipped to the plot. Faded lines get alpha 110 and normal lines get
            // alpha 235.
            frame.Segments.Add(new SegmentShape(Math.Max(0, x1), y, Math.Min(frame.PlotWidth, x2), y,
                ChartColors.WithAlpha(color, (byte)(line.Faded ? 110 : 235)), line.Width, line.Dashed));
            // Labels are only collected here and drawn after all the lines, so that they can be
            // stacked in one pass.
            if (line.Label is { Length: > 0 } label)
                labels.Add((y, Math.Min(frame.PlotWidth, x2) - 6, Bidi(label), line.Faded ? ChartColors.WithAlpha(color, 170) : color));
        }
        // Labels are stacked at least 14 px apart so nearby ones do not overprint one another.
        double minimumPreviousY = double.MinValue;
        foreach (var (y, right, label, color) in labels.OrderBy(l => l.Price))
        {
            // Each label sits 4 px above its line, but at least 14 px below the label before it.
            // For example, lines at y 100 and 105 put their labels at 96 and then max(101, 110) =
            // 110.
            double adjusted = Math.Max(y - 4, minimumPreviousY + 14);
            minimumPreviousY = adjusted;
            frame.Texts.Add(new TextShape(right, adjusted, label, color, 11, Bold: true,
                Backdrop: ChartColors.WithAlpha(palette.Background, 215), RightAligned: true));
        }
    }

    /// <summary>
    /// Marks an up or down arrow at a bar and price, with a filled text bubble beside it.
    /// </summary>
    private static void AddAnnoBubbles(ChartFrame frame, ChartMapper mapper, Annotations a, int digits)
    {
        foreach (var b in a.Bubbles)
        {
            double cx = mapper.X(b.Bar), y = PriceY(mapper, b.Price, digits);
            // A 60 px margin lets bubbles near the edges still show partly.
            if (cx < -60 || cx > frame.PlotWidth + 60) continue;
            var color = ChartColors.Parse(b.Color);
            string text = Bidi(b.Text);
            // Bubble width is the bold 10.5 px text width plus 5 px of padding on each side.
            double w = ChartRenderer.TextWidth(text, 10.5, true) + 10;
            // For an up bubble, the arrow sits 9 px below the price and the 17 px box starts 16 px
            // below it. For a down bubble, both are mirrored above the price, so the box top is 33
            // px above it.
            frame.Marks.Add(new MarkShape(cx, b.Up ? y + 9 : y - 9, color, b.Up ? MarkKind.Up : MarkKind.Down));
            double box = b.Up ? y + 16 : y - 16 - 17;
            frame.Boxes.Add(new BoxShape(new System.Windows.Rect(cx - w / 2, box, w, 17),
                ChartColors.WithAlpha(color, 235), null, 4));
            // The text is inset 5 px inside the box, with its baseline 12.5 px below the box top.
            frame.Texts.Add(new TextShape(cx - w / 2 + 5, box + 12.5, text,
                System.Windows.Media.Colors.White, 10.5, true));
        }
    }

    /// <summary>
    /// Clickable buttons with an icon glyph and a label, each recorded as an ActionHit.
    /// </summary>
    private static void AddAnnoButtons(ChartFrame frame, ChartMapper mapper,
        Annotations a, int digits, int indicator)
    {
        foreach (var item in a.Buttons)
        {
            double y = PriceY(mapper, item.Price, digits);
            // Buttons whose price falls outside the main pane are not drawn.
            if (y < 0 || y > mapper.MainHeight) continue;
            string text = Bidi(item.Text);
            double textWidth = ChartRenderer.TextWidth(text, ChartFrameBuilder.PanelText, true);
            // 30 px on the left holds the glyph (drawn at +10, with the text at +30), and 10 px of
            // padding follows the text.
            double width = 30 + textWidth + 10;
            // A negative Bar aligns the button to the right edge of the plot, 6 px in. Otherwise
            // the button is centred on the bar's x.
            double right = item.Bar < 0 ? frame.PlotWidth - 6 : mapper.X(item.Bar) + width / 2;
            // The button top is placed 44 px above the price and clamped between 2 and MainHeight
            // − PanelLine − 2. Math.Max keeps that upper bound at least 2, because Math.Clamp
            // throws when min > max. For example, MainHeight 20 gives −4, which is raised to 2.
            var box = new System.Windows.Rect(right - width, Math.Clamp(y - 44, 2,
                Math.Max(2, mapper.MainHeight - ChartFrameBuilder.PanelLine - 2)), width, ChartFrameBuilder.PanelLine);
            var color = ChartColors.Parse(item.Color);
            frame.Boxes.Add(new BoxShape(box, color, ChartColors.WithAlpha(System.Windows.Media.Colors.White, 90), 5));
            frame.Texts.Add(new TextShape(box.Left + 10, box.Top + 16, item.Glyph, System.Windows.Media.Colors.White, 13, FontFamily: IconFont));
            frame.Texts.Add(new TextShape(box.Left + 30, box.Top + 15.5, text, System.Windows.Media.Colors.White, ChartFrameBuilder.PanelText, true));
            // The whole button rectangle is the click target, tagged with the indicator index, the
            // action and the unwrapped text.
            frame.ActionHits.Add(new ActionHit(box, indicator, item.Action, item.Text));
        }
    }

    /// <summary>
    /// A boxed panel with a header (bold title plus badge cells) and, unless folded, one text row
    /// per source row.
    /// </summary>
    private static void AddAnnoPanel(ChartFrame frame, ChartMapper mapper, AnnoPanel source,
        ChartPalette palette, bool arabic, int indicator, double titleBottom)
    {
        // Copies each cell with its text passed through Bidi and leaves the source cells
        // unchanged.
        IReadOnlyList<AnnoCell> Cells(IEnumerable<AnnoCell> cells)
            => cells.Select(item => item with { Text = Bidi(item.Text) }).ToList();
        // A null colour makes Line use palette.Text.
        var header = new List<AnnoCell> { new(source.Title, null, true) };
        // A missing badge adds nothing to the header.
        header.AddRange(Cells(source.Badge ?? Array.Empty<AnnoCell>()));
        // A folded panel is only its header line.
        var rows = source.Folded ? new List<IReadOnlyList<AnnoCell>>()
            : source.Rows.Select(Cells).ToList();
        // The width is the larger of the header (6 px gaps, plus 6 px and a 16 px slot for the
        // fold glyph) and the widest row (10 px gaps), plus 8 px of padding on each side. For
        // example, a 100 px header needs 122 and a 150 px row needs 150; the larger plus 16 gives
        // 166.
        double width = Math.Max(RowWidth(header, 6) + 6 + 16,
            rows.Count == 0 ? 0 : rows.Max(r => RowWidth(r, 10))) + 16;
        // The height is one header line, plus 18 px per row and 6 px of bottom padding when there
        // are rows. A folded panel is 22 px high.
        double height = PanelLine + (rows.Count == 0 ? 0 : rows.Count * PanelRow + 6);
        // ChartLabels.PanelPlace chooses the rectangle from the frame, the mapper, the panel size
        // and the title bottom computed in AddAnnotations.
        var box = ChartLabels.PanelPlace(frame, mapper, new System.Windows.Size(width, height), titleBottom);

        // Draws the cells from the left edge, or from the right edge leftwards when arabic. The
        // offset grows by each cell's width plus the gap.
        void Line(IReadOnlyList<AnnoCell> cells, double baseline, double between)
        {
            double offset = 0;
            foreach (var cell in cells)
            {
                double cellWidth = CellWidth(cell);
                // In arabic layout with a 200 px box at Left 0, a 50 px first cell starts at 200 −
                // 8 − 0 − 50 = 142.
                double x = arabic ? box.Right - 8 - offset - cellWidth : box.Left + 8 + offset;
                frame.Texts.Add(new TextShape(
                    x, baseline, cell.Text, cell.Color is { } color ? ChartColors.Parse(color)
                    : palette.Text, ChartFrameBuilder.PanelText, cell.Bold));
                offset += cellWidth + between;
            }
        }

        // Folded panels use a slightly lower background alpha (225 versus 240) and a larger corner
        // radius (11 versus 6).
        frame.Boxes.Add(new BoxShape(box, ChartColors.WithAlpha(palette.Background,
            source.Folded ? (byte)225 : (byte)240), palette.Axis, source.Folded ? 11 : 6));
        // Records the panel rectangle in frame.Reserved under the name "indicator panel".
        frame.Reserved.Add((Who: "indicator panel", Rect: box));
        // The header baseline is PanelText + 4 px below the box top.
        Line(header, box.Top + ChartFrameBuilder.PanelText + 4, 6);
        // The glyph sits in the 16 px slot at the right end, or at the left end when arabic.
        double glyphX = arabic ? box.Left + 8 - 2 : box.Right - 8 - 16 + 2;
        frame.Texts.Add(new TextShape(glyphX, box.Top + ChartFrameBuilder.PanelText + 4, source.Folded ? GlyphOpen : GlyphFold, palette.Text, 11, FontFamily: IconFont));
        if (source.Folded)
        {
            // When folded, the whole box opens the panel, and no rows or close hit follow.
            if (source.OpenAction is { } open)
                frame.ActionHits.Add(new ActionHit(box, indicator, open, source.Title));
            return;
        }
        // When open, only a 26 × 20 area around the glyph closes the panel, so clicks on the rows
        // do not fold it.
        if (source.CloseAction is { } close)
            frame.ActionHits.Add(new ActionHit(new System.Windows.Rect(glyphX - 6, box.Top + 1, 26, 20), indicator, close, source.Title));
        // The first row's baseline is 13 px below the header line, and each further row is 18 px
        // lower.
        double y = box.Top + PanelLine + 13; foreach (var cells in rows) {
            Line(cells, y, 10); y += PanelRow;
        }
    }

    /// <summary>
    /// Builds the frame for one paint. It writes vm.PlotWidth and vm.DataIndex, may reset vm.Offset
    /// and may call vm.NearOldestBar.
    /// </summary>
    public static ChartFrame Build(ChartViewModel vm, double width, double height, ChartPalette palette,
        System.Windows.Point? mouse, DragGhost? ghost, DrawingObject? preview)
    {
        var session = vm.Session;

        var symbol = vm.Symbol;
        // Without a symbol, prices are formatted with 5 digits.
        int digits = symbol?.Digits ?? 5;
        var view = vm.View;
        palette = palette.With(view.Colors);
        // The plot keeps at least 20 px even when the control is narrower than the price axis.
        double plotWidth = Math.Max(20, width - PriceAxisWidth);
        // The plot width is stored on the view model before the indicators are computed.
        vm.PlotWidth = plotWidth; var indicators = vm.ComputedIndicators();
        var oscillators = indicators.Where(i => !i.Instance.Def.Overlay).ToList();
        // Oscillator panes share at most 35% of the height above the time axis, each capped at 110
        // px. For example, height 618 with two oscillators gives 600 × 0.35 / 2 = 105 px each.
        double oscillatorHeight = oscillators.Count == 0 ? 0 : Math.Min(110, (height - TimeAxisHeight) * 0.35 / oscillators.Count);
        // The main pane keeps at least 40 px. In the example above it gets 618 − 18 − 210 = 390.
        double mainHeight = Math.Max(40, height - TimeAxisHeight - oscillatorHeight * oscillators.Count);

        var series = vm.Series;
        // The Heikin-Ashi arrays are synced before their High and Low are read below.
        if (vm.Style == ChartStyle.HeikinAshi) vm.HeikinAshi.Sync(series);
        // With auto-scroll on, a scrolled-back view snaps to the latest bar.
        if (vm.AutoScroll && vm.Offset > 0) vm.Offset = 0;
        var mapper = new ChartMapper
        {
            Series = series,
            PlotWidth = plotWidth,
            Spacing = vm.BarSpacing,
            Offset = vm.Offset,
            Shift = vm.ShiftBars(plotWidth),
            MainTop = 0,
            MainHeight = mainHeight
        };
        var frame = new ChartFrame
        {
            Width = width, Height = height, PlotWidth = plotWidth, Palette = palette,
            Style = vm.Style, BarWidth = Math.Max(1, Math.Round(vm.BarSpacing * 0.7)),
            ShowGrid = vm.ShowGrid, Mapper = mapper
        };
        // The main pane has an empty label; oscillator panes are added later with their indicator
        // labels.
        frame.Panes.Add(new PaneShape(0, mainHeight, string.Empty));

        // The visible bar range comes from the bar positions at the two plot edges, clamped to the
        // series. An empty series gives last = −1, so the loops below do not run.
        int first = Math.Max(0, (int)Math.Floor(mapper.IndexAt(0)));
        int last = Math.Min(series.Count - 1, (int)Math.Ceiling(mapper.IndexAt(plotWidth)));

        double minP = double.MaxValue, maxP = double.MinValue;
        bool heikin = vm.Style == ChartStyle.HeikinAshi;
        // The high and low of the visible bars, taken from the Heikin-Ashi values when that style
        // is on.
        for (int i = first; i <= last; i++)
        {
            minP = Math.Min(minP, heikin ? vm.HeikinAshi.Low[i] : series[i].Low);
            maxP = Math.Max(maxP, heikin ? vm.HeikinAshi.High[i] : series[i].High);
        }
        var quote = symbol is not null && session.Quotes.TryGetValue(symbol.Id, out var q) ? q : null;
        // No visible bars: a 100-unit window centred on the bid, or on 0 when there is no quote.
        if (minP > maxP)
        {
            long center = quote?.Bid ?? 0;
            minP = center - 50;
            maxP = center + 50;
        }
        // The range is at least 10 units, so a flat window still gets some padding.
        double range = Math.Max(maxP - minP, 10);
        // A fixed vm.PriceScale is used as given. Otherwise 8% is added above, and 30% below when
        // volumes are shown, which keeps the bars above the volume band in the bottom 20% of the
        // pane. For example, visible range 1000–1200 with volumes gives 940–1216.
        if (vm.PriceScale is { } priceScale) (mapper.MinP, mapper.MaxP) = priceScale;
        else { mapper.MinP = minP - range * (view.Volumes ? 0.3 : 0.08); mapper.MaxP = maxP + range * 0.08; }

        // vm.NearOldestBar is called when the left edge of the view is within 10 bars of the
        // oldest loaded bar.
        if (series.Count > 0 && first <= 10 && mapper.IndexAt(0) < 10) vm.NearOldestBar();

        // Shapes go into the frame lists in this order, so the grid and volumes come before bars,
        // and bars before overlays.
        AddPriceGrid(frame, mapper, digits, palette);
        AddTimeGrid(frame, mapper, first, last, palette, view.PeriodSeparators);

        if (view.Volumes) AddVolumes(frame, mapper, first, last, palette);
        AddBars(frame, vm, mapper, first, last, vm.Style, palette);

        foreach (var (spec, instance) in indicators.Where(i => i.Instance.Def.Overlay))
            AddOverlay(frame, mapper, spec, instance, first, last, digits, palette);

        // Oscillator panes are stacked one below another under the main pane.
        double top = mainHeight;
        foreach (var (spec, instance) in oscillators)
        {
            AddPane(frame, mapper, spec, instance, first, last, top, oscillatorHeight, palette, mouse);
            top += oscillatorHeight;
        }

        // Trade history and trading levels need a symbol for their prices, digits and filters.
        if (symbol is not null)
        {
            if (view.TradeHistory) AddTradeHistory(frame, session, mapper, symbol, palette, mouse);
            AddLevels(frame, vm, mapper, symbol, quote, palette, ghost);
        }
        // Annotations come after the levels, and drawings and the title after both.
        AddAnnotations(frame, vm, mapper, indicators, digits, palette);
        if (symbol is not null) DrawingShapes.Add(frame, vm, mapper, digits, palette, preview);
        AddTitle(frame, vm, mapper, symbol, indicators, mouse, first, last, palette);

        // The bar under the pointer, clamped into the series. Without a pointer in the plot it is
        // the last bar; with no bars it is −1.
        vm.DataIndex = mouse is { } m && m.X < plotWidth && series.Count > 0
            ? Math.Clamp((int)Math.Round(mapper.IndexAt(m.X)), 0, series.Count - 1) : series.Count - 1;

        // The crosshair is drawn only while the pointer is inside the plot and above the time
        // axis.
        if (vm.Crosshair && mouse is { } c && c.X < plotWidth && c.Y < height - TimeAxisHeight)
            AddCrosshair(frame, mapper, c, digits, palette, mainHeight);

        return frame;
    }

    /// <summary>
    /// Horizontal grid lines and their price labels on the axis.
    /// </summary>
    private static void AddPriceGrid(ChartFrame frame, ChartMapper mapper, int digits, ChartPalette palette)
    {
        // Aims for roughly 46 px between lines. For example, a range of 1000 units over 460 px
        // gives 10 lines, a raw step of 100, and NiceStep returns 100.
        double step = NiceStep((mapper.MaxP - mapper.MinP) / Math.Max(1, mapper.MainHeight / 46.0));
        // The first line is at the smallest multiple of the step that is not below the scale
        // minimum.
        double p = Math.Ceiling(mapper.MinP / step) * step;
        while (p <= mapper.MaxP)
        {
            double y = mapper.Y(p);
            frame.GridYs.Add(y);
            // Grid prices are rounded to whole units and formatted with the symbol's digits.
            frame.Texts.Add(new TextShape(frame.PlotWidth + 6, y + 4, Fixed.Price((long)Math.Round(p), digits),
                palette.Text, 11, false));
            p += step;
        }
    }

    /// <summary>Period code for the separator lines: the day below H4, the week below D1, the month below W1, otherwise the year.</summary>
    public static long SeparatorPeriod(long timeSec, int timeframeSeconds)
    {
        // Whole days since the Unix epoch.
        long day = timeSec / 86400;
        if (timeframeSeconds < 14400) return day;               // below H4 - per day

        // 1 Jan 1970 was a Thursday, so adding 3 before dividing by 7 makes each week begin on
        // Monday. Day 3 (a Sunday) gives 0 and day 4 (a Monday) gives 1.
        if (timeframeSeconds < 86400) return (day + 3) / 7;     // H4 up to D1 - per week
        var t = DateTimeOffset.FromUnixTimeSeconds(timeSec).UtcDateTime;
        // From D1 up to W1 the code is a running month number (Year × 12 + Month); for W1 and
        // longer it is the year.
        return timeframeSeconds < 604800 ? t.Year * 12 + t.Month : t.Year;
    }

    /// <summary>
    /// Volume columns in the bottom 20% of the main pane, split into up and down histograms.
    /// </summary>
    private static void AddVolumes(ChartFrame frame, ChartMapper mapper, int first, int last, ChartPalette palette)
    {
        // Starts at 1 so that the division below never divides by zero.
        long maxVolume = 1;
        for (int i = first; i <= last; i++) maxVolume = Math.Max(maxVolume, mapper.Series[i].Volume);
        double height = mapper.MainHeight * 0.2;
        double bottom = mapper.MainHeight - 1;

        var ups = new List<double>(); var ups2 = new List<double>();
        var downs = new List<double>(); var downs2 = new List<double>();
        for (int i = first; i <= last; i++)
        {
            var b = mapper.Series[i];
            // For example, MainHeight 400 gives a 80 px band with its bottom at 399, so half the
            // maximum volume reaches 359.
            double top = bottom - height * b.Volume / maxVolume;
            // A bar with Close equal to Open counts as up.
            if (b.Close >= b.Open) { ups.Add(mapper.X(i)); ups2.Add(top); }
            else { downs.Add(mapper.X(i)); downs2.Add(top); }
        }
        var upColor = ChartColors.WithAlpha(palette.Volumes, 150);
        var downColor = ChartColors.WithAlpha(palette.Down, 130);
        frame.Histograms.Add(new HistogramShape(ups.ToArray(), ups2.ToArray(), bottom, frame.BarWidth, upColor, upColor));
        frame.Histograms.Add(new HistogramShape(downs.ToArray(), downs2.ToArray(), bottom, frame.BarWidth, downColor, downColor));
    }

    /// <summary>
    /// Open and close marks, open-to-close lines and the hover tooltip for the symbol's deals.
    /// </summary>
    private static void AddTradeHistory(ChartFrame frame, TradingSession session, ChartMapper mapper, SymbolInfo symbol, ChartPalette palette, System.Windows.Point? mouse)
    {
        string When(Deal d)
        {
            // TimeUs is divided by 1000 to give milliseconds, then shown in local time.
            var local = DateTimeOffset.FromUnixTimeMilliseconds(d.TimeUs / 1000).ToLocalTime();
            return local.ToString("yyyy.MM.dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }
        // Appends a left-to-right mark (U+200E) after each localized word.
        string L(string key) => Localization.Loc.Get(key) + "\u200e";
        string SideText(bool buy) => L(buy ? "Buy" : "Sell");

        if (mapper.Count == 0) return;
        // Only entry and exit deals of this symbol are used.
        var deals = session.Deals.Where(d => d.SymbolId == symbol.Id && d.Kind is DealKind.In or DealKind.Out).ToList();
        if (deals.Count == 0) return;

        // Deals before the first loaded bar are skipped below, because they have no place on the
        // time axis.
        long firstTime = mapper.Series[0].Time;
        double plotRight = frame.PlotWidth;

        // Open time by position, from its Opened deal.
        var opens = new Dictionary<long, Deal>();
        // TryAdd keeps the first entry deal of each position.
        foreach (var o in deals.Where(d => d.Kind == DealKind.In)) opens.TryAdd(o.PositionId, o);

        var lines = frame.TradeLines;
        foreach (var d in opens.Values)
        {
            // Deal times are in microseconds and bar times in seconds.
            if (d.TimeUs / 1_000_000 < firstTime) continue;
            bool buy = d.Side == Side.Buy;
            double x = mapper.XOfTime(d.TimeUs / 1_000_000);
            // InPlot allows 12 px beyond each edge so marks half cut off still show.
            if (!InPlot(x)) continue;
            string tip = $"#{d.PositionId}  {SideText(buy)} {Fixed.Lots(d.Volume)} {symbol.Name}\n{L("Trade_Open")}: {Money(d.Price)}\n{When(d)}";
            // Buy entries use the buy colour and sell entries the sell colour.
            frame.TradeMarks.Add(new TradeMarkShape(x, mapper.Y(d.Price), buy, buy ? palette.Buy : palette.Sell, tip));
        }

        bool InPlot(double x) => x >= -12 && x <= plotRight + 12;
        string Money(long price) => Fixed.Price(price, symbol.Digits);

        foreach (var d in deals.Where(d => d.Kind == DealKind.Out))
        {
            if (d.TimeUs / 1_000_000 < firstTime) continue;
            var open = opens.GetValueOrDefault(d.PositionId);
            bool buy = open is not null ? open.Side == Side.Buy : d.Side != Side.Buy; // without an opening deal - the opposite of the closing side
            double xClose = mapper.XOfTime(d.TimeUs / 1_000_000);
            double yClose = mapper.Y(d.Price);
            // Net result: profit plus commission plus swap.
            long profit = d.Profit + d.Commission + d.Swap;
            string closeTip = $"#{d.PositionId}  {SideText(buy)} {Fixed.Lots(d.Volume)} {symbol.Name}\n" +
                (open is not null ? Money(open.Price) + " → " + Money(d.Price) : L("Trade_Close") + ": " + Money(d.Price)) +
                $"\n{L("Profit")}: {Fixed.Money(profit, true)} {session.Currency}\n{When(d)}";
            if (InPlot(xClose))
                frame.TradeMarks.Add(new TradeMarkShape(xClose, yClose, !buy, buy ? palette.Sell : palette.Buy, closeTip));
            // The connecting line needs the entry deal to be within the loaded bars as well.
            if (open is not null && open.TimeUs / 1_000_000 >= firstTime)
            {
                // A dashed line from opening to closing, in the color of the position side.
                double xOpen = mapper.XOfTime(open.TimeUs / 1_000_000);
                double yOpen = mapper.Y(open.Price);
                // Drawn when any part of the line's horizontal span overlaps the plot.
                if (Math.Max(xOpen, xClose) >= 0 && Math.Min(xOpen, xClose) <= plotRight)
                {
                    var tint = buy ? palette.Buy : palette.Sell;
                    frame.Segments.Add(new SegmentShape(xOpen, yOpen, xClose, yClose, ChartColors.WithAlpha(tint, 220), 1.2, true));
                    lines.Add((xOpen, yOpen, xClose, yClose, closeTip)); // hovering over the line shows the tip too
                }
            }
        }

        // Under the pointer: the trade tip first, otherwise a detail tip.
        if (mouse is { } p && p.X <= frame.PlotWidth && p.Y <= mapper.MainHeight)
        {
            // The tooltip is placed 14 px right of and 16 px below the pointer.
            if (TradeTipAt(frame, p) is { } text)
                frame.Tooltip = new TooltipShape(p.X + 14, p.Y + 16, text);
            else if (DetailsAt(frame, p) is { } details)
                frame.Tooltip = new TooltipShape(p.X + 14, p.Y + 16, details);
        }
    }

    /// <summary>The topmost detailed hover tip under the pointer.</summary>
    public static string? DetailsAt(ChartFrame frame, System.Windows.Point point)
        => frame.Details.LastOrDefault(d => d.Rect.Contains(point)).Text is { Length: > 0 } text ? text : null;

    /// <summary>The trade tip under the pointer: the mark and, failing that, the line to it.</summary>
    public static string? TradeTipAt(ChartFrame frame, System.Windows.Point point)
    {
        // A mark near the pointer wins over any line. Lines are checked in list order, and the
        // first one within 4 px is taken.
        if (TradeAt(frame, point) is { } tip) return tip;
        foreach (var l in frame.TradeLines)
            if (SegmentDistance(point, l.X1, l.Y1, l.X2, l.Y2) <= 4) return l.Tip;
        return null;
    }

    /// <summary>The tip of the nearest mark within a few pixels, or null.</summary>
    public static string? TradeAt(ChartFrame frame, System.Windows.Point point)
    {
        // Only marks within 9 px count. Using <= means a later mark at the same distance replaces
        // an earlier one.
        string? best = null;
        double bestDist = 9;
        foreach (var m in frame.TradeMarks)
        {
            // The hit centre is 6 px below the mark when its Buy flag is set and 6 px above it
            // otherwise.
            double cy = m.Y + (m.Buy ? 6 : -6);
            double d = Math.Sqrt((point.X - m.X) * (point.X - m.X) + (point.Y - cy) * (point.Y - cy));
            if (d <= bestDist) { best = m.Tip; bestDist = d; }
        }
        return best;
    }

    /// <summary>
    /// Distance from the point to the closest point on the segment. The projection t is clamped to
    /// [0, 1], and a zero-length segment uses its start. For example, the segment (0,0)–(10,0) and
    /// the point (5,3) give t = 0.5 and a distance of 3.
    /// </summary>
    private static double SegmentDistance(System.Windows.Point p, double x1, double y1, double x2, double y2)
    {
        double dx = x2 - x1, dy = y2 - y1;
        double len2 = dx * dx + dy * dy;
        double t = len2 == 0 ? 0 : Math.Clamp(((p.X - x1) * dx + (p.Y - y1) * dy) / len2, 0, 1);
        double ex = x1 + t * dx - p.X, ey = y1 + t * dy - p.Y;
        return Math.Sqrt(ex * ex + ey * ey);
    }

    /// <summary>
    /// Vertical grid lines with date labels, plus optional dashed period separators.
    /// </summary>
    private static void AddTimeGrid(ChartFrame frame, ChartMapper mapper, int first, int last, ChartPalette palette, bool separators)
    {
        if (mapper.Count == 0) return;
        // Tick step: at least ~110 px between labels.
        int step = Math.Max(1, (int)Math.Ceiling(110 / mapper.Spacing));
        // Timeframes of D1 and longer show dates only.
        string format = mapper.Series.Timeframe.Seconds >= 86400 ? "dd MMM yyyy" : "dd MMM HH:mm";
        // Labels start on a multiple of the step, so they stay on the same bars while the chart
        // scrolls.
        int grid0 = first - first % step;
        for (int i = grid0; i <= last; i += step)
        {
            if (i < 0) continue;
            double x = mapper.X(i);
            // 40 px are kept free at the right so the last label fits.
            if (x < 0 || x > frame.PlotWidth - 40) continue;
            frame.GridXs.Add(x);
            string label = DateTimeOffset.FromUnixTimeSeconds(mapper.Series[i].Time).UtcDateTime.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
            frame.Texts.Add(new TextShape(x + 3, frame.Height - 6, label, palette.Text, 11, false));
        }

        if (!separators) return;
        // A separator wherever two neighboring bars fall into different periods (see SeparatorPeriod).
        int periodSeconds = mapper.Series.Timeframe.Seconds;
        // Approximate seconds per separator period, with thresholds matching SeparatorPeriod: a
        // day, a week, 30 days, or 365 days.
        int group = periodSeconds < 14400 ? 86400 : periodSeconds < 86400 ? 604800 : periodSeconds < 604800 ? 2592000 : 31536000;
        // For example, H4 uses weekly periods of 42 bars, so spacing 0.5 gives 21 px and no lines
        // are drawn.
        if (mapper.Spacing * ((double)group / periodSeconds) < 24) return; // no lines once the periods get this narrow
        // Starts at 1 at least, so bar i − 1 always exists.
        for (int i = Math.Max(1, first); i <= last && i < mapper.Count; i++)
        {
            long periodNow = SeparatorPeriod(mapper.Series[i].Time, periodSeconds);
            long periodPrev = SeparatorPeriod(mapper.Series[i - 1].Time, periodSeconds);
            if (periodNow == periodPrev) continue;
            // The line sits half a spacing left of the bar centre.
            double x = mapper.X(i) - mapper.Spacing / 2; // boundary between two neighboring bars
            if (x <= 0 || x >= frame.PlotWidth) continue;
            frame.Segments.Add(new SegmentShape(x, 0, x, frame.Height - TimeAxisHeight, palette.Axis, 1, true));
        }
    }

    /// <summary>Lines that carry a close box: a position's entry line and a pending order's price line, but not a drag preview.</summary>
    public static bool IsClosable(LevelShape level)
        => !level.Ghost && level.Target is LineTarget.PositionEntry or LineTarget.OrderPrice;
    /// <summary>The close-button rectangle on the right edge of the price axis.</summary>
    public static System.Windows.Rect CloseBox(double plotWidth, double y) => ChartLabels.CloseBox(plotWidth, y);

    /// <summary>The countdown to the close of the current bar as h:mm:ss or mm:ss; empty outside the bar.</summary>
    public static string BarCountdown(long barOpenTime, int timeframeSeconds, long nowSeconds)
    {
        // No countdown on weekly and longer timeframes.
        if (timeframeSeconds >= 604800) return string.Empty;
        // For example, bar open 1000, H1 (3600) and now 2500 leave 2100 s, shown as 35:00. A
        // result above the timeframe means the clock is before the bar's open.
        long remaining = barOpenTime + timeframeSeconds - nowSeconds;
        if (remaining <= 0 || remaining > timeframeSeconds) return string.Empty;
        var span = TimeSpan.FromSeconds(remaining);
        // From one hour up the hours are shown; 5400 s gives 1:30:00.
        return span.TotalHours >= 1
            ? $"{(int)span.TotalHours}:{span.Minutes:00}:{span.Seconds:00}"
            : $"{span.Minutes:00}:{span.Seconds:00}";
    }

    /// <summary>
    /// Main series as a line, an area, Heikin-Ashi candles or plain candles.
    /// </summary>
    private static void AddBars(ChartFrame frame, ChartViewModel vm, ChartMapper mapper, int first, int last, ChartStyle style, ChartPalette palette)
    {
        if (style is ChartStyle.Line or ChartStyle.Area)
        {
            var xs = new List<double>();
            var ys = new List<double>();
            // One bar beyond each side makes the line reach the plot edges.
            int margin = 1;
            for (int i = Math.Max(0, first - margin); i <= Math.Min(mapper.Count - 1, last + margin); i++)
            { xs.Add(mapper.X(i)); ys.Add(mapper.Y(mapper.Series[i].Close)); }
            if (style == ChartStyle.Area && xs.Count > 1)
            {
                // The fill polygon drops to the pane bottom at the first x, follows the closes,
                // and drops again at the last x. It is only built with at least two points.
                var fill = new List<System.Windows.Point>(xs.Count + 2) { new(xs[0], mapper.MainHeight) };
                fill.AddRange(xs.Select((x, k) => new System.Windows.Point(x, ys[k])));
                fill.Add(new System.Windows.Point(xs[^1], mapper.MainHeight));
                frame.Fills.Add(new FillShape(fill.ToArray(), ChartColors.WithAlpha(palette.LineChart, 46)));
            }
            // The area style also gets the close line, added after its fill.
            frame.Lines.Add(new PolylineShape(xs.ToArray(), ys.ToArray(), palette.LineChart, 1.6, false));
            return;
        }

        // Uses the Heikin-Ashi arrays synced in Build.
        if (style == ChartStyle.HeikinAshi)
        {
            var ha = vm.HeikinAshi;
            for (int i = first; i <= last; i++)
                frame.Candles.Add(new CandleShape(mapper.X(i), mapper.Y(ha.Open[i]), mapper.Y(ha.High[i]),
                    mapper.Y(ha.Low[i]), mapper.Y(ha.Close[i]), ha.Close[i] >= ha.Open[i]));
            return;
        }

        for (int i = first; i <= last; i++)
        {
            var b = mapper.Series[i];
            frame.Candles.Add(new CandleShape(mapper.X(i), mapper.Y(b.Open), mapper.Y(b.High),
                mapper.Y(b.Low), mapper.Y(b.Close), b.Close >= b.Open));
        }
    }

    /// <summary>
    /// One output of an indicator on its own scale, drawn by its plot kind and moved right by its
    /// shift; only the visible bars and one neighbor on each side are drawn.
    /// </summary>
    private static void AddOutput(ChartFrame frame, ChartMapper mapper, IndicatorInstance instance,
        int output, System.Windows.Media.Color color, int first, int last,
        Func<double, double> y, double zeroY, ChartPalette palette)
    {
        var values = instance.Output(output);
        int count = instance.Count;
        // A shift moves value i to bar i + shift, so the needed values run from first − shift to
        // last − shift.
        int shift = instance.Shift(output);
        var plot = instance.Def.Outputs[output].Plot;

        // One bar beyond each side of the visible run connects the line to the plot edges.
        int lo = Math.Max(0, first - shift - 1);
        // For example, visible bars 100–150 with shift 3 give lo 96 and hi 148.
        int hi = Math.Min(count - 1, last - shift + 1);
        // Nothing is drawn when the instance has no values in the visible range.
        if (hi < lo) return;

        switch (plot)
        {
            // NaN values are left out. Columns grow from zeroY, and palette.Down is passed as the
            // histogram's second colour.
            case Plot.Histogram:
                var hxs = new List<double>(); var hys = new List<double>();
                for (int i = lo; i <= hi; i++)
                    if (!double.IsNaN(values[i])) { hxs.Add(mapper.X(i + shift)); hys.Add(y(values[i])); }
                frame.Histograms.Add(new HistogramShape(hxs.ToArray(), hys.ToArray(), zeroY,
                    frame.BarWidth, ChartColors.WithAlpha(color, 170), ChartColors.WithAlpha(palette.Down, 150)));
                break;

            // Plot.Arrow draws dots; ArrowUp and ArrowDown draw arrows.
            case Plot.Arrow: case Plot.ArrowUp: case Plot.ArrowDown:
                var kind = plot switch
                {
                    Plot.ArrowUp => MarkKind.Up,
                    Plot.ArrowDown => MarkKind.Down,
                    _ => MarkKind.Dot
                };
                for (int i = lo; i <= hi; i++)
                    if (!double.IsNaN(values[i])) frame.Marks.Add(new MarkShape(mapper.X(i + shift), y(values[i]), color, kind));
                break;

            case Plot.Section:
                // The range is widened outward past NaNs to the nearest real value on each side,
                // so a section crossing the plot edge still connects to its end point off screen.
                // NaNs inside are skipped, so sections join across the gaps.
                int sectionFrom = lo, sectionTo = hi;
                while (sectionFrom > 0 && double.IsNaN(values[sectionFrom])) sectionFrom--;
                while (sectionTo < count - 1 && double.IsNaN(values[sectionTo])) sectionTo++;
                var sxs = new List<double>(); var sys = new List<double>();
                for (int i = sectionFrom; i <= sectionTo; i++)
                    if (!double.IsNaN(values[i])) { sxs.Add(mapper.X(i + shift)); sys.Add(y(values[i])); }
                frame.Lines.Add(new PolylineShape(sxs.ToArray(), sys.ToArray(), color, 1.4, false));
                break;

            // Plain lines keep NaN entries, and the polyline breaks at them.
            default:
                int span = hi - lo + 1;
                var xs = new double[span];
                var ys = new double[span];
                for (int k = 0; k < span; k++)
                {
                    int i = lo + k;
                    xs[k] = mapper.X(i + shift);
                    ys[k] = double.IsNaN(values[i]) ? double.NaN : y(values[i]); // a NaN in the middle is a gap in the line
                }
                // The output's Width function, given the parameters, sets the thickness; the
                // default is 1.3.
                frame.Lines.Add(new PolylineShape(xs, ys, color, instance.Def.Outputs[output].Width?.Invoke(instance.Parameters) ?? 1.3, false));
                break;
        }
    }

    // The user's color replaces the default color of the first output.
    private static System.Windows.Media.Color OutputColor(IndicatorSpec spec, IndicatorInstance instance, int output)
        => output == 0 && !string.IsNullOrEmpty(spec.Color) ? ChartColors.Parse(spec.Color!)
         : ChartColors.Parse(instance.Def.Outputs[output].Color);

    /// <summary>
    /// Overlay values use the price scale, with the same Pow10 factor as PriceY. Histograms grow up
    /// from the bottom of the main pane.
    /// </summary>
    private static void AddOverlay(ChartFrame frame, ChartMapper mapper, IndicatorSpec spec, IndicatorInstance instance,
        int first, int last, int digits, ChartPalette palette)
    {
        long scale = Fixed.Pow10(digits);
        for (int k = 0; k < instance.Def.Outputs.Length; k++)
            AddOutput(frame, mapper, instance, k, OutputColor(spec, instance, k), first, last,
                v => mapper.Y(v * scale), mapper.MainHeight, palette);
    }

    /// <summary>
    /// An oscillator pane with its own vertical scale, level lines, min and max labels, outputs,
    /// and a value legend.
    /// </summary>
    private static void AddPane(ChartFrame frame, ChartMapper mapper, IndicatorSpec spec, IndicatorInstance instance,
        int first, int last, double top, double height, ChartPalette palette, System.Windows.Point? mouse)
    {
        // The fixed range or the range of the visible values, with a small margin.
        double min, max;
        // A fixed range is used as it is, with no margin.
        if (instance.Def.Range is { } range) { min = range.Min; max = range.Max; }
        else
        {
            min = double.MaxValue; max = double.MinValue;
            for (int k = 0; k < instance.Def.Outputs.Length; k++)
            {
                var values = instance.Output(k); // each output with its own shift
                int shift = instance.Shift(k);
                // Only values that land on visible bars count, after each output's shift.
                for (int i = Math.Max(0, first - shift); i <= Math.Min(instance.Count - 1, last - shift); i++)
                {
                    if (double.IsNaN(values[i])) continue;
                    min = Math.Min(min, values[i]);
                    max = Math.Max(max, values[i]);
                }

                // Histogram columns grow from the zero line, so zero stays inside the scale.
                if (instance.Def.Outputs[k].Plot == Plot.Histogram)
                {
                    min = Math.Min(min, 0);
                    max = Math.Max(max, 0);
                }
            }
            if (min > max) { min = 0; max = 1; } // no visible values
            // Levels within half the range beyond either end widen the scale. For min 20 and max
            // 80, a level at 100 is included, but one at 200 is ignored.
            foreach (double level in instance.Def.Levels)
                if (level >= min - (max - min) * 0.5 && level <= max + (max - min) * 0.5)
                {
                    min = Math.Min(min, level);
                    max = Math.Max(max, level);
                }
            // The margin is 10% of the range, with a tiny floor, so max − min is never zero when Y
            // divides by it. For example, all values at 50 give a margin of 50e-6 + 1e-12.
            double margin = Math.Max((max - min) * 0.1, Math.Abs(max) * 1e-6 + 1e-12);
            min -= margin; max += margin;
        }

        // Pane coordinates: 14 px free at the top for the label, 4 px at the bottom.
        double Y(double v) => top + 14 + (max - v) / (max - min) * (height - 14 - 4);

        frame.Panes.Add(new PaneShape(top, height, instance.Label));

        foreach (double level in instance.Def.Levels)
        {
            // Each level gets a dashed line in the grid colour and a label on the price axis.
            frame.Segments.Add(new SegmentShape(0, Y(level), frame.PlotWidth, Y(level), palette.Grid, 1, true));
            frame.Texts.Add(new TextShape(frame.PlotWidth + 6, Y(level) + 4, Value(level), palette.Text, 10, false));
        }
        // The scale maximum and minimum as labels, unless a level label sits at the same height.
        if (instance.Def.Range is null)
        {
            // A min or max label is left out when any level label lies within 12 px of it.
            bool free(double y) => instance.Def.Levels.All(level => Math.Abs(Y(level) - y) > 12);
            if (free(Y(max) + 8))
                frame.Texts.Add(new TextShape(frame.PlotWidth + 6, Y(max) + 12, Value(max), palette.Text, 10, false));
            if (free(Y(min) - 6))
                frame.Texts.Add(new TextShape(frame.PlotWidth + 6, Y(min) - 2, Value(min), palette.Text, 10, false));
        }

        // Zero is clamped into the scale, so histogram columns grow from the nearest edge when 0
        // is outside the range.
        double zero = Y(Math.Clamp(0, min, max));
        for (int k = 0; k < instance.Def.Outputs.Length; k++)
            AddOutput(frame, mapper, instance, k, OutputColor(spec, instance, k), first, last, Y, zero, palette);

        // Values at the crosshair, or the latest visible bar.
        int cursor = ValueIndex(mapper, mouse, last);
        var parts = new List<string>();
        for (int k = 0; k < instance.Def.Outputs.Length; k++)
        {
            // Output values are indexed by bar minus shift, matching how AddOutput places them.
            int index = cursor - instance.Shift(k);
            if (index >= 0 && index < instance.Count && !double.IsNaN(instance.Output(k)[index]))
                parts.Add(Value(instance.Output(k)[index]));
        }
        // The pane label and the current values, two spaces apart, at the top left.
        frame.Texts.Add(new TextShape(6, top + 12, instance.Label + "  " + string.Join("  ", parts), palette.Text, 11, false,
            Backdrop: ChartColors.WithAlpha(palette.Background, 210)));
    }

    /// <summary>
    /// The pointer's bar, rounded and clamped into the series. Without a pointer over the plot it
    /// is last; unlike AddTitle, this ignores vm.Crosshair.
    /// </summary>
    private static int ValueIndex(ChartMapper mapper, System.Windows.Point? mouse, int last)
    {
        if (mouse is not { } m || m.X >= mapper.PlotWidth) return last;
        return Math.Clamp((int)Math.Round(mapper.IndexAt(m.X)), 0, Math.Max(0, mapper.Count - 1));
    }

    /// <summary>
    /// Decimals shrink as magnitude grows: none from 10000, up to 2 from 100, up to 4 from 1, else
    /// up to 6. For example, 1234.567 gives "1234.57" and 0.00012345 gives "0.000123", always with
    /// a dot.
    /// </summary>
    public static string Value(double v)
    {
        double abs = Math.Abs(v);
        string format = abs >= 10000 ? "0" : abs >= 100 ? "0.##" : abs >= 1 ? "0.####" : "0.######";
        return v.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Alert, order, position, bid/ask and drag-preview lines, each with a price tag on the axis.
    /// </summary>
    private static void AddLevels(ChartFrame frame, ChartViewModel vm, ChartMapper mapper, SymbolInfo symbol, Quote? quote, ChartPalette palette, DragGhost? ghost)
    {
        string Label(long price) => Fixed.Price(price, symbol.Digits);
        var session = vm.Session;

        // In a read-only session every line gets LineTarget.None, so none can be dragged.
        LineTarget Drag(LineTarget target, bool readOnly) => readOnly ? LineTarget.None : target;

        // Alert levels for the symbol: dashed, not draggable.
        foreach (var alert in session.Alerts.Where(a => a.SymbolId == symbol.Id && a.TriggeredUs == 0))
            Level(frame, mapper, alert.Price, palette.Alert, true, "alert #" + alert.Id, Label(alert.Price));

        // Pending orders of the symbol: the price line in the color of the order side, the limit price
        // of a stop-limit order, and its SL and TP.
        foreach (var o in session.Orders.Values.Where(o => o.SymbolId == symbol.Id))
        {
            // The order side's colour is used for the price line and, faded, for the stop-limit
            // line.
            var color = OrderRules.IsBuy(o.OrderType) ? palette.Buy : palette.Sell;
            // The activation note appears only when both ActivatedUs and StopPrice are positive.
            string activated = o.ActivatedUs > 0 && o.StopPrice > 0 ? "  " + Localization.Loc.Format("ActivatedAt", Label(o.StopPrice)) : string.Empty;
            Level(frame, mapper, o.Price, color, true, $"#{o.Id} {ToolboxViewModel.OrderTypeText(o.OrderType)} {Fixed.Lots(o.Volume)}" + activated, Label(o.Price),
                  Drag(LineTarget.OrderPrice, session.ReadOnly), o.Id);

            if (OrderRules.IsStopLimit(o.OrderType) && o.StopLimitPrice > 0)
                Level(frame, mapper, o.StopLimitPrice, ChartColors.WithAlpha(color, 170), true, $"{Localization.Loc.Get("LimitShort")} #{o.Id}", Label(o.StopLimitPrice),
                      Drag(LineTarget.OrderLimit, session.ReadOnly), o.Id);
            // A zero SL or TP means none is set, and no line is drawn.
            if (o.Sl != 0) Level(frame, mapper, o.Sl, palette.StopLoss, true, $"SL #{o.Id}", Label(o.Sl), Drag(LineTarget.OrderSl, session.ReadOnly), o.Id);
            if (o.Tp != 0) Level(frame, mapper, o.Tp, palette.TakeProfit, true, $"TP #{o.Id}", Label(o.Tp), Drag(LineTarget.OrderTp, session.ReadOnly), o.Id);
        }

        // Positions of the symbol: a solid entry line 1.4 px wide, dashed SL and TP lines,
        // with the side and volume in the label and the floating profit with swap when it is known.
        foreach (var p in session.Positions.Values.Where(p => p.SymbolId == symbol.Id))
        {
            bool buy = p.Side == Side.Buy;
            // When Calc.Profit returns null, no profit is shown in the label.
            var profit = session.Calc.Profit(p);
            string profitText = profit is null ? string.Empty : "  " + Fixed.Money(profit.Value + p.Swap / 100_000_000m, true);
            Level(frame, mapper, p.OpenPrice, buy ? palette.Buy : palette.Sell, false,
                  $"#{p.Id} {Localization.Loc.Get(buy ? "Buy" : "Sell")} {Fixed.Lots(p.Volume)}{profitText}", Label(p.OpenPrice),
                  Drag(LineTarget.PositionEntry, session.ReadOnly), p.Id, width: 1.4f);
            if (p.Sl != 0)
                Level(frame, mapper, p.Sl, palette.StopLoss, true, $"SL #{p.Id}", Label(p.Sl), Drag(LineTarget.PositionSl, session.ReadOnly), p.Id);
            if (p.Tp != 0)
                Level(frame, mapper, p.Tp, palette.TakeProfit, true, $"TP #{p.Id}", Label(p.Tp), Drag(LineTarget.PositionTp, session.ReadOnly), p.Id);
        }

        // Current prices: when the symbol cannot be traded, the lines are faded and dashed
        // and the countdown is left out.
        if (quote is not null)
        {
            // When trading is closed, both price lines use alpha 90, are dashed, and the countdown
            // is left out.
            bool open = session.CanTrade(symbol.Id);
            if (vm.ShowAskLine) Level(frame, mapper, quote.Ask, open ? palette.Ask : ChartColors.WithAlpha(palette.Ask, 90), !open, string.Empty, Label(quote.Ask),
                width: 0.8f);
            // The bid line is always drawn, and its axis tag is pinned. The ask line depends on
            // vm.ShowAskLine.
            Level(frame, mapper, quote.Bid, open ? palette.Bid : ChartColors.WithAlpha(palette.Bid, 90), !open, string.Empty, Label(quote.Bid),
                width: 0.8f, pinned: true);
            if (open && mapper.Count > 0)
            {
                // Time left in the current bar, beside the bid line.
                string remaining = BarCountdown(mapper.Series[mapper.Count - 1].Time, mapper.Series.Timeframe.Seconds,
                    DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                double barY = mapper.Y(quote.Bid);
                // Shown only when the bid line is inside the pane and at least 14 px above its
                // bottom.
                if (remaining.Length > 0 && barY > 0 && barY < mapper.MainHeight - 14)
                    frame.Texts.Add(new TextShape(frame.PlotWidth - 6, barY + 13, remaining, palette.Text, 10.5, false,
                        Backdrop: ChartColors.WithAlpha(palette.Background, 200), RightAligned: true));
            }
        }

        // The drag preview: a dashed line at the dragged price in the selection color, or in the stop-loss color
        // when the price is not valid, labelled with the stop distance and the profit or loss.
        if (ghost is { } g)
        {
            // Without a quote, the dragged price is treated as valid.
            bool valid = quote is null || GhostValid(session, g, quote);
            var gc = valid ? palette.Selection : palette.StopLoss;
            string text = GhostLabel(session, symbol, g, session.Calc) + (valid ? string.Empty : "  ✕ " + Localization.Loc.Get("Invalid_Stops"));
            // Added directly rather than through Level, so it is drawn even outside the pane, with
            // a 1.5 px width and a true final flag.
            frame.Levels.Add(new LevelShape(mapper.Y(g.Price), gc, true, text, Label(g.Price),
                g.Target, g.Id, 1.5, true));
            // The ghost's axis tag is not pinned.
            frame.PriceTags.Add(new AxisTag(mapper.Y(g.Price), Label(g.Price), gc, System.Windows.Media.Colors.White, false));
        }
    }

    /// <summary>Is the dragged price valid for its position or pending order against the current quote?</summary>
    public static bool GhostValid(TradingSession session, DragGhost g, Quote quote)
    {
        // Position lines are checked against the price the position would close at: the bid for a
        // buy, the ask for a sell, held in the variable named ask. An SL drag, or an entry-line
        // drag onto the stop side, is validated as a stop loss; anything else as a take profit.
        if ((g.Target is LineTarget.PositionSl or LineTarget.PositionTp or LineTarget.PositionEntry) && session.Positions.TryGetValue(g.Id, out var p))
        {
            bool buy = p.Side == Side.Buy;
            long ask = buy ? quote.Bid : quote.Ask;
            return g.Target == LineTarget.PositionSl || (g.Target == LineTarget.PositionEntry && OrderRules.IsStopLossSide(buy, p.OpenPrice, g.Price))
                ? OrderRules.StopsValid(buy, ask, g.Price, 0) : OrderRules.StopsValid(buy, ask, 0, g.Price);
        }
        // Pending-order lines are checked against OrderRules.StopsReference for SL and TP, and the
        // order price against the bid and ask. Other targets pass.
        if (session.Orders.TryGetValue(g.Id, out var o))
        {
            bool buy = OrderRules.IsBuy(o.OrderType);
            long trigger = OrderRules.StopsReference(o);
            return g.Target switch
            {
                LineTarget.OrderPrice => OrderRules.PendingPriceValid(o.OrderType, g.Price, quote.Bid, quote.Ask),
                LineTarget.OrderLimit => g.Price > 0 && OrderRules.StopsValid(buy, g.Price, o.Sl, o.Tp),
                LineTarget.OrderSl => OrderRules.StopsValid(buy, trigger, g.Price, 0),
                LineTarget.OrderTp => OrderRules.StopsValid(buy, trigger, 0, g.Price),
                _ => true
            };
        }
        // An id found neither among positions nor orders counts as valid.
        return true;
    }

    /// <summary>Stop distance and floating profit from the dragged line and the open of the line's position or pending order.</summary>
    private static string GhostLabel(TradingSession session, SymbolInfo symbol, DragGhost g, TradeCalc calc)
    {
        if ((g.Target is LineTarget.PositionSl or LineTarget.PositionTp or LineTarget.PositionEntry) && session.Positions.TryGetValue(g.Id, out var p))
        {
            bool buy = p.Side == Side.Buy;
            bool sl = g.Target == LineTarget.PositionSl
                || (g.Target == LineTarget.PositionEntry && OrderRules.IsStopLossSide(buy, p.OpenPrice, g.Price));
            // The move is signed in the position's favour. For example, a buy opened at 1000 and
            // dragged to 950 gives −50, shown as 50 pt, with the profit for −50.
            long move = buy ? g.Price - p.OpenPrice : p.OpenPrice - g.Price;
            var profit = calc.Profit(symbol, move, p.Volume);
            return $"{(sl ? "SL" : "TP")} #{p.Id}  {Fixed.Points(Math.Abs(move))} pt  " +
                   (profit is { } v ? Fixed.Money(v, true) + " " + session.Currency : string.Empty);
        }
        // For orders, price and limit drags show the new price; SL and TP drags show only the
        // order id.
        return g.Target switch
        {
            LineTarget.OrderPrice => $"#{g.Id} → {Fixed.Price(g.Price, symbol.Digits)}",
            LineTarget.OrderLimit => $"{Localization.Loc.Get("LimitShort")} #{g.Id} → {Fixed.Price(g.Price, symbol.Digits)}",
            LineTarget.OrderSl => $"SL #{g.Id}",
            LineTarget.OrderTp => $"TP #{g.Id}",
            _ => string.Empty
        };
    }

    private static void Level(ChartFrame frame, ChartMapper mapper, long price, System.Windows.Media.Color color,
                              bool dashed, string label, string axis, LineTarget target = LineTarget.None, long id = 0,
                              double width = 1.0, bool pinned = false)
    {
        // Lines more than 2 px outside the main pane are skipped, together with their axis tags.
        double y = mapper.Y(price);
        if (y < -2 || y > mapper.MainHeight + 2) return;
        // Level lines are added with a false final flag; only the drag preview passes true.
        frame.Levels.Add(new LevelShape(y, color, dashed, label, axis, target, id, width, false));
        frame.PriceTags.Add(new AxisTag(y, axis, color, System.Windows.Media.Colors.White, pinned));
    }

    private static void AddTitle(ChartFrame frame, ChartViewModel vm, ChartMapper mapper, SymbolInfo? symbol, IReadOnlyList<(IndicatorSpec Spec, IndicatorInstance Instance)> indicators,
        System.Windows.Point? mouse, int first, int last, ChartPalette palette)
    {
        // Uses the same title top as titleBottom in AddAnnotations.
        double titleTop = vm.QuickCoversTitle ? TitleTopOneClick : TitleTopPlain;
        int digits = symbol?.Digits ?? 5;
        // With the crosshair on and the pointer over the plot, the title shows the bar under the
        // pointer; otherwise the last visible bar.
        int c = mouse is { } m && vm.Crosshair && m.X < frame.PlotWidth ? (int)Math.Round(mapper.IndexAt(m.X)) : last;
        if (c >= 0 && c < mapper.Count)
        {
            var b = mapper.Series[c];
            string text = $"O {Fixed.Price(b.Open, digits)}   H {Fixed.Price(b.High, digits)}   L {Fixed.Price(b.Low, digits)}   C {Fixed.Price(b.Close, digits)}";
            frame.Texts.Add(new TextShape(6, titleTop + 13, text, palette.Text, 12, true,
                Backdrop: ChartColors.WithAlpha(palette.Background, 210)));
        }
        // Overlay legend rows start 29 px below the title top, 15 px apart. AddAnnotations assumes
        // the same spacing when placing panels.
        double y = titleTop + 29;
        foreach (var (spec, inst) in indicators.Where(i => i.Instance.Def.Overlay))
        {
            // The legend shows the first output at the same bar, after its shift, with the
            // symbol's digits as decimals.
            int k = c - inst.Shift(0);
            string value = k >= 0 && k < inst.Count && !double.IsNaN(inst.Output(0)[k])
                ? "  " + inst.Output(0)[k].ToString("F" + digits, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            frame.Texts.Add(new TextShape(6, y, inst.Label + value, OutputColor(spec, inst, 0), 11, false,
                Backdrop: ChartColors.WithAlpha(palette.Background, 210)));
            y += 15;
        }
    }

    private static void AddCrosshair(ChartFrame frame, ChartMapper mapper, System.Windows.Point m, int digits, ChartPalette palette, double mainHeight)
    {
        // The vertical line spans the oscillator panes too, down to the time axis.
        frame.Segments.Add(new SegmentShape(m.X, 0, m.X, frame.Height - TimeAxisHeight, palette.Crosshair, 1, true));
        frame.Segments.Add(new SegmentShape(0, m.Y, frame.PlotWidth, m.Y, palette.Crosshair, 1, true));
        // The price tag is only shown while the pointer is over the main pane.
        if (m.Y <= mainHeight)
            frame.PriceTags.Add(new AxisTag(m.Y, Fixed.Price(mapper.PriceAt(m.Y), digits), palette.Crosshair, palette.Background));
        if (mapper.Count > 0)
        {
            long time = mapper.TimeAt(m.X);
            // Date only for D1 and longer; otherwise date and minute.
            string format = mapper.Series.Timeframe.Seconds >= 86400 ? "yyyy.MM.dd" : "yyyy.MM.dd HH:mm";
            frame.TimeTags.Add(new AxisTag(m.X, DateTimeOffset.FromUnixTimeSeconds(time).UtcDateTime.ToString(format, System.Globalization.CultureInfo.InvariantCulture),
                palette.Crosshair, palette.Background));
        }
    }

    /// <summary>Grid step: 1-2-5-10 times a power of ten that is at least the raw step.</summary>
    public static double NiceStep(double raw)
    {
        // A raw step of 1 or less gives 1, so the grid never steps by less than one unit of the
        // long-rounded labels.
        if (raw <= 1) return 1;
        // exp is the largest power of ten not above raw, so m is in [1, 10). For example, raw 37
        // gives 10 × 5 = 50, and raw 200 gives 200.
        double exp = Math.Pow(10, Math.Floor(Math.Log10(raw)));
        double m = raw / exp;
        return (m <= 1 ? 1 : m <= 2 ? 2 : m <= 5 ? 5 : 10) * exp;
    }
}
