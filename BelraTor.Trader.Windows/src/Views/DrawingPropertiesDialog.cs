/*
 * Builds the modal properties window for one existing chart drawing and writes the user's edits
 * back onto it. Build assembles the rows every kind shares, then passes one SectionFields record
 * through six kind-specific builders in a fixed order. Each builder adds its own rows, checkboxes,
 * validation callbacks and apply actions, most of them bound to the drawing's named options
 * through Option, OptionOn and SetOption. On OK, every validation runs before anything is written.
 * Only when all of them pass does it call chart.Remember(null), set the common properties, run
 * every apply action in the order it was added, invalidate the chart and close with a true result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using BelraTor.Trader.Core;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Views;

/// <summary>Properties dialog for an existing chart drawing, with rows chosen by its kind.</summary>
public static class DrawingPropertiesDialog
{
    /// <summary>
    /// The localization key is "Draw_" followed by the enum name, so DrawingKind.GannFan looks up
    /// "Draw_GannFan".
    /// </summary>
    public static string KindName(DrawingKind kind) { return Loc.Get("Draw_" + kind); }

    public static string Name(DrawingObject drawing)
    {
        // Text kinds always show their kind name, because their Text is the label content. Any
        // other kind shows its Text, or the kind name when that Text is null or whitespace.
        return drawing.Kind is DrawingKind.TextLabel or DrawingKind.DrawText || string.IsNullOrWhiteSpace(drawing.Text) ? KindName(drawing.Kind) : drawing.Text;
    }

    /// <summary>Comma separated values are accepted for Fibonacci levels. Returns null when any value is invalid.</summary>
    public static List<decimal>? ParseLevels(string text)
    {
        // Splits on commas, semicolons and whitespace, and RemoveEmptyEntries drops the empty
        // pieces, so "0,, 50" yields two values.
        List<decimal> values = new List<decimal>();
        foreach (string item in text.Split(new[] { ',', ';', ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries))
        {
            // The Arabic decimal separator is turned into '.' before an invariant-culture parse. A
            // single unparsable item, or any value outside -1000 to 10000, rejects the whole list
            // rather than skipping that item.
            if (!decimal.TryParse(item.Replace('٫', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value)
                || value < -1000m || value > 10000m)
                return null;
            values.Add(value);
        }
        // Empty input gives null, so Build treats it as invalid. Distinct keeps the first
        // occurrence in input order, so "0, 38.2; 38.2 100" becomes [0, 38.2, 100].
        return values.Count == 0 ? null : values.Distinct().ToList();
    }

    /// <summary>A labelled checkbox with its icon, or its plain caption when the icon is missing, in which case
    /// the gap is noted.</summary>
    public static CheckBox CheckFor(string key, bool value)
    {
        // An icon entry with an empty glyph is handled like a missing key and falls through to the
        // plain caption.
        if (IconKit.ByKey.TryGetValue(key, out string glyph) && glyph.Length > 0)
            return Ui.Check(Loc.Get(key), glyph, value);
        IconKit.NoteMissing(Loc.Get(key));
        // The fallback margin of 12 right and 8 bottom is the same one Build gives the timeframe
        // checkboxes.
        return new CheckBox { Content = Loc.Get(key), IsChecked = value, Margin = new Thickness(0, 0, 12, 8) };
    }

    /// <summary>A dropdown of localized choices.</summary>
    public static ComboBox ChoiceFor(IEnumerable<string> keys, int selected)
    {
        // Items keep the order of keys, and selected is passed through unchanged, so -1 leaves
        // nothing selected. That is why callers guard SelectedIndex with Math.Max when they read
        // it back.
        return new ComboBox { ItemsSource = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(keys, Loc.Get)), SelectedIndex = selected };
    }
    /// <summary>Options of the line tools: statistics, arrowheads and labels.</summary>
    private static void TrendFields(SectionFields fields)
    {
        // The five line-type kinds get stats and arrowhead checkboxes. Their four values are
        // written back by one shared apply action, while middle and prices each add their own
        // through CheckOption.
        DrawingObject d = fields.Drawing;
        switch (d.Kind)
        {
            case DrawingKind.TrendLine or DrawingKind.PriceLine or DrawingKind.ChannelLine or DrawingKind.LinearRegression or DrawingKind.ChannelRegression:
                CheckBox trendStats = CheckFor("Trend_ShowStats", d.ShowStats);
                // alwaysStats falls back to on only for LinearRegression, so an unset option shows
                // checked for that kind and unchecked for the other four.
                CheckBox alwaysStats = CheckFor("Trend_AlwaysStats", d.OptionOn("alwaysStats", d.Kind == DrawingKind.LinearRegression));
                CheckBox arrowStart = CheckFor("Trend_ArrowStart", d.ArrowStart);
                CheckBox arrowEnd = CheckFor("Trend_ArrowEnd", d.ArrowEnd);
                fields.Extras.Add(trendStats); fields.Extras.Add(alwaysStats); fields.Extras.Add(arrowStart); fields.Extras.Add(arrowEnd);
                CheckOption(fields, "middle", "Trend_Middle", false);
                CheckOption(fields, "prices", "Trend_Prices", false);
                fields.Apply.Add(() => { d.ShowStats = trendStats.IsChecked == true; d.SetOption("alwaysStats", alwaysStats.IsChecked == true); d.ArrowStart = arrowStart.IsChecked == true; d.ArrowEnd = arrowEnd.IsChecked == true; });
                break;
            // Single-line and channel kinds get one or two labelled on/off options. CrossLine gets
            // both the price and time label switches, each defaulting to on.
            case DrawingKind.HorizontalLine or DrawingKind.HorizontalRay:
                CheckOption(fields, "priceLabel", "Trend_PriceLabel", true); break;
            case DrawingKind.VerticalLine:
                CheckOption(fields, "timeLabel", "Trend_TimeLabel", true); break;
            case DrawingKind.CrossLine:
                CheckOption(fields, "priceLabel", "Trend_PriceLabel", true); CheckOption(fields, "timeLabel", "Trend_TimeLabel", true); break;
            case DrawingKind.RegressionChannel:
                CheckOption(fields, "midline", "Trend_Midline", true); break;
            case DrawingKind.StdDevChannel:
                CheckOption(fields, "pearson", "Trend_ShowPearson", true); break;
            // The fan and pitchfork kinds share a oneColor switch that defaults to off.
            case DrawingKind.GannFan or DrawingKind.Pitchfork or DrawingKind.SchiffPitchfork or DrawingKind.InsidePitchfork:
                CheckOption(fields, "oneColor", "Trend_OneColor", false); break;
            case DrawingKind.ParallelChannel or DrawingKind.DisjointChannel:
                CheckOption(fields, "prices", "Trend_Prices", false); break;
        }
    }

    /// <summary>The levels, percentages, extensions, arcs and circles of the Fibonacci and Gann family.</summary>
    private static void FibGannFields(SectionFields fields)
    {
        DrawingKind kind = fields.Drawing.Kind;
        // Only kinds that DrawingCatalog groups as Fibonacci or Gann get options here. Time zones
        // and the spiral are excluded even though they are in that group.
        if ((DrawingCatalog.GroupOf(kind) is not ("Fibonacci" or "Gann"))
            || kind is DrawingKind.FibonacciTimeZones or DrawingKind.FibonacciSpiral)
            return;
        if (kind is not DrawingKind.FibonacciArcs)
            CheckOption(fields, "oneColor", "Fib_OneColor", false);
        // FibonacciChannel is left out because Build labels its levels in bars (LevelsBars) rather
        // than percent.
        if (DrawingCatalog.HasLevels(kind) && kind != DrawingKind.FibonacciChannel)
            CheckOption(fields, "percent", "Fib_Percent", false);
        if (kind is DrawingKind.FibonacciRetracement or DrawingKind.FibonacciSpeedFan or DrawingKind.FibonacciFan)
        {
            CheckOption(fields, "levels", "Fib_ShowLevels", true);
            CheckOption(fields, "prices", "Fib_ShowPrices", true);
        }
        // Retracement and the fixed Gann square are the only kinds with a reverse switch.
        if (kind is DrawingKind.FibonacciRetracement or DrawingKind.GannSquareFixed)
            CheckOption(fields, "reverse", "Fib_Reverse", false);
        if (kind is DrawingKind.FibonacciRetracement or DrawingKind.FibonacciExpansion or DrawingKind.FibonacciCircles or DrawingKind.FibonacciFan or DrawingKind.GannBox or DrawingKind.GannSquare or DrawingKind.FibonacciArcs)
            CheckOption(fields, "trendline", "Fib_TrendLine", true);
        // Each of these four kinds adds exactly one more switch after the shared ones above.
        switch (kind)
        {
            case DrawingKind.GannGrid: CheckOption(fields, "grid", "Fib_Grid", true); break;
            case DrawingKind.FibonacciCircles: CheckOption(fields, "fullCircles", "Fib_FullCircles", false); break;
            case DrawingKind.FibonacciArcs: CheckOption(fields, "counterclockwise", "Fib_Counterclockwise", false); break;
            case DrawingKind.GannSquareFixed: CheckOption(fields, "angles", "Gann_Angles", false); break;
        }
    }

    /// <summary>The wave-count degree of an Elliott pattern, and whether its lines are drawn at all.</summary>
    private static void PatternFields(SectionFields fields)
    {
        DrawingObject d = fields.Drawing;
        switch (d.Kind)
        {
            // Five Elliott kinds share one block, reached through stacked case labels and an
            // or-pattern.
            case DrawingKind.ElliottWave3:
            case DrawingKind.ElliottWave5:
            case DrawingKind.ElliottCorrection or DrawingKind.ElliottTriangle or DrawingKind.ElliottCombo:
            {
                // Offers nine degrees, 0 to 8. The stored degree is clamped for display, so 12
                // shows as degree 8 and -3 as degree 0, and OK then saves the clamped index.
                ComboBox degree = ChoiceFor(Enumerable.Range(0, 9).Select(i => "Elliott_Degree" + i), Math.Clamp(d.Degree, 0, 8));
                fields.Rows.Add((Loc.Get("Elliott_Degree"), degree));
                CheckOption(fields, "lines", "Elliott_Lines", true);
                // Math.Max turns an empty selection (-1) into degree 0.
                fields.Apply.Add(() => d.Degree = Math.Max(0, degree.SelectedIndex));
                break;
            }
            case DrawingKind.XabcdPattern or DrawingKind.Abcd or DrawingKind.Head_and_shoulders or DrawingKind.TriangleXabc:
                CheckOption(fields, "ratios", "Pattern_Ratios", true); break;
        }
    }

    /// <summary>The position, forecast and volume tools, each with its own numeric options.</summary>
    private static void ForecastFields(SectionFields fields)
    {
        DrawingObject d = fields.Drawing;
        switch (d.Kind)
        {
            // The long and short position tools have their own builder. The other kinds here each
            // get a single integer option.
            case DrawingKind.PositionLong or DrawingKind.PositionShort:
                PositionFields(fields, d); break;
            case DrawingKind.Forecast:
                // Each NumberOption call passes its own default text and inclusive range: 0 to
                // 1,000,000 for avgHL, 24 within 4 to 200 for rows, and 1 within 0 to 5 for bands.
                NumberOption(fields, d, "avgHL", "Forecast_AvgHL", "0", 0, 1000000); break;
            case DrawingKind.FixedRangeVolumeProfile or DrawingKind.AnchoredVolumeProfile:
                NumberOption(fields, d, "rows", "Volume_Rows", "24", 4, 200); break;
            case DrawingKind.AnchoredVwap:
                NumberOption(fields, d, "bands", "Volume_Bands", "1", 0, 5); break;
        }
    }

    /// <summary>A numeric option shared by the forecast and volume tools, validated on entry.</summary>
    private static void NumberOption(SectionFields f, DrawingObject d, string name, string key, string fallback, long min, long max)
    {
        // Shows the stored option text, or the fallback when the option is unset.
        TextBox box = new TextBox { Text = d.Option(name) ?? fallback, FlowDirection = System.Windows.FlowDirection.LeftToRight };
        f.Rows.Add((Loc.Get(key), box));
        // A check returns the localized error when the text passed through Fixed.AsciiNumber is
        // not an integer, or lies outside min to max inclusive, and null otherwise. With a max of
        // 200, "300" fails and keeps the window open.
        f.Checks.Add(() => !long.TryParse(BelraTor.Trader.Core.Fixed.AsciiNumber(box.Text), NumberStyles.Integer, CultureInfo.InvariantCulture, out long value) || value < min || value > max ? Loc.Get("Invalid_Number") : null);
        // The apply action stores the trimmed string form, not a parsed number. It runs only after
        // the check above has passed.
        f.Apply.Add(() => d.SetOption(name, BelraTor.Trader.Core.Fixed.AsciiNumber(box.Text).Trim()));
    }

    /// <summary>A predictive-position object, which reads its prices through the instrument's own precision.</summary>
    private static void PositionFields(SectionFields f, DrawingObject d)
    {
        // A drawing without position settings starts from a new default settings object.
        PositionToolSettings settings = d.Position ?? new PositionToolSettings();
        // Prices are formatted and parsed with the active chart's symbol digits, falling back to 5
        // when there is no main window, active chart or symbol.
        int digits = Services.AppHost.Main?.ActiveChart?.Symbol?.Digits ?? 5;
        // Any source other than Live is shown as the second choice, Virtual.
        ComboBox source = ChoiceFor(new[] { "Position_Live", "Position_Virtual" }, settings.Source != PositionAccountSource.Live ? 1 : 0);
        TextBox size = new TextBox { Text = BelraTor.Trader.Core.Fixed.Money(settings.AccountSize), FlowDirection = System.Windows.FlowDirection.LeftToRight };
        // The combo index is read back as modes[index], so the four keys below must follow the
        // order of Enum.GetValues<PositionRiskMode>.
        PositionRiskMode[] modes = Enum.GetValues<PositionRiskMode>();
        ComboBox mode = ChoiceFor(new[] { "Position_RiskBalance", "Position_RiskEquity", "Position_RiskMoney", "Position_RiskLots" }, Array.IndexOf(modes, settings.RiskMode));
        TextBox risk = new TextBox { Text = RiskText(settings.RiskMode, settings.Risk), FlowDirection = System.Windows.FlowDirection.LeftToRight };
        string[] types = new[] { "Auto", "Market", "Limit", "Stop" };
        // Maps the stored order type to a combo index: Market is 1, either limit is 2, either stop
        // is 3, and unset or anything else is 0 (Auto).
        int type = d.Option("orderType") switch { "Market" => 1, "BuyLimit" or "SellLimit" => 2, "BuyStop" or "SellStop" => 3, _ => 0 };
        // The limit and stop entries are labelled with the buy variant for PositionLong and the
        // sell variant otherwise.
        ComboBox orderType = ChoiceFor(new[] { "Position_OrderAuto", "Market", d.Kind == DrawingKind.PositionLong ? "BuyLimit" : "SellLimit", d.Kind == DrawingKind.PositionLong ? "BuyStop" : "SellStop" }, type);
        // Price1 is the entry, Price2 the target and Price3 the stop, all in the drawing's stored
        // price units.
        TextBox entry = Price(d.Price1);
        TextBox target = Price(d.Price2);
        TextBox stop = Price(d.Price3);
        CheckBox lockRatio = CheckFor("Position_LockRatio", settings.LockRatio);
        CheckBox compact = CheckFor("Position_Compact", settings.Compact);
        CheckBox always = CheckFor("Position_AlwaysShow", settings.AlwaysShowStats);
        f.Rows.Add((Loc.Get("Position_Account"), source));
        f.Rows.Add((Loc.Get("Position_AccountSize"), size));
        f.Rows.Add((Loc.Get("Position_RiskMode"), mode));
        f.Rows.Add((Loc.Get("Position_RiskValue"), risk));
        f.Rows.Add((Loc.Get("Position_OrderType"), orderType));
        f.Rows.Add((Loc.Get("Position_Entry"), entry));
        f.Rows.Add((Loc.Get("Position_TargetPrice"), target));
        f.Rows.Add((Loc.Get("Position_StopPrice"), stop));
        f.Extras.Add(lockRatio);
        f.Extras.Add(compact);
        f.Extras.Add(always);
        // One check covers every position field through Parse, so any bad value yields the single
        // Position_Invalid message.
        f.Checks.Add(() => Parse() == null ? Loc.Get("Position_Invalid") : null);
        // Build runs every check before any apply, and Parse verifies that account size and all
        // three prices parse to positive values. That is what backs the null-forgiving operators
        // below.
        f.Apply.Add(() =>
        {
            // Edits go into settings.Copy(), and the result is assigned to d.Position.
            PositionToolSettings tool = settings.Copy();
            tool.Source = source.SelectedIndex == 1 ? PositionAccountSource.Virtual : PositionAccountSource.Live;
            // The account size is stored as the parsed money value times Fixed.MoneyScale,
            // truncated to a long.
            tool.AccountSize = (long)(BelraTor.Trader.Core.Fixed.ParseMoney(size.Text)!.Value * BelraTor.Trader.Core.Fixed.MoneyScale);
            tool.RiskMode = modes[Math.Max(0, mode.SelectedIndex)];
            tool.Risk = Parse()!.Value;
            tool.LockRatio = lockRatio.IsChecked == true;
            tool.Compact = compact.IsChecked == true;
            tool.AlwaysShowStats = always.IsChecked == true;
            d.Position = tool;
            // Converts the direction-neutral choice back to a stored name. On a PositionShort,
            // choosing Limit stores "SellLimit", and Auto stores null.
            d.SetOption("orderType", types[Math.Max(0, orderType.SelectedIndex)] switch { "Market" => "Market", "Limit" => d.Kind == DrawingKind.PositionLong ? "BuyLimit" : "SellLimit", "Stop" => d.Kind == DrawingKind.PositionLong ? "BuyStop" : "SellStop", _ => null });
            d.Price1 = BelraTor.Trader.Core.Fixed.ParsePrice(entry.Text, digits)!.Value;
            d.Price2 = BelraTor.Trader.Core.Fixed.ParsePrice(target.Text, digits)!.Value;
            d.Price3 = BelraTor.Trader.Core.Fixed.ParsePrice(stop.Text, digits)!.Value;
        });

        // Money and FixedLots risk values use their own formatters, and the other modes show
        // DrawingMeasure.Signed with its leading '+' removed.
        static string RiskText(PositionRiskMode m, long value)
        {
            return m switch
            {
                PositionRiskMode.Money => BelraTor.Trader.Core.Fixed.Money(value),
                PositionRiskMode.FixedLots => BelraTor.Trader.Core.Fixed.Lots(value),
                _ => DrawingMeasure.Signed(value, 100, 2).TrimStart('+')
            };
        }
        TextBox Price(long price) { return new TextBox { Text = BelraTor.Trader.Core.Fixed.Price(price, digits), FlowDirection = System.Windows.FlowDirection.LeftToRight }; }
        // Returns the risk value in stored units, or null when anything in the position rows is
        // invalid.
        long? Parse()
        {
            PositionRiskMode m = modes[Math.Max(0, mode.SelectedIndex)];
            // Money risk must be above zero and is scaled by MoneyScale. Lots must be above zero.
            // Any other mode must parse through ParseScaled with 2 and fall in 1 to 10000.
            long? value = m switch
            {
                PositionRiskMode.Money => BelraTor.Trader.Core.Fixed.ParseMoney(risk.Text) is { } money && money > 0 ? (long)(money * BelraTor.Trader.Core.Fixed.MoneyScale) : null,
                PositionRiskMode.FixedLots => BelraTor.Trader.Core.Fixed.ParseLots(risk.Text) is { } lots && lots > 0 ? lots : null,
                _ => BelraTor.Trader.Core.Fixed.ParseScaled(risk.Text, 2) is { } percent && percent > 0 && percent <= 10000 ? percent : null
            };
            // A valid risk value is still rejected when the account size or any of the three
            // prices fails to parse or is not positive.
            return value is null || BelraTor.Trader.Core.Fixed.ParseMoney(size.Text) is not > 0m
                || BelraTor.Trader.Core.Fixed.ParsePrice(entry.Text, digits) is not (> 0)
                || BelraTor.Trader.Core.Fixed.ParsePrice(target.Text, digits) is not (> 0)
                || BelraTor.Trader.Core.Fixed.ParsePrice(stop.Text, digits) is not (> 0)
                ? null : value;
        }
    }

    /// <summary>What an annotation object can change beyond the common fields.</summary>
    private static void ShapeFields(SectionFields fields)
    {
        DrawingObject d = fields.Drawing;
        switch (d.Kind)
        {
            // The midline here defaults to off, unlike the RegressionChannel midline in
            // TrendFields, which defaults to on.
            case DrawingKind.FlatPartialChannel:
                CheckOption(fields, "midline", "Shape_Midline", false); break;
            case DrawingKind.ArrowLine or DrawingKind.ArrowPolygon:
            {
                CheckBox start = CheckFor("Trend_ArrowStart", d.ArrowStart);
                CheckBox end = CheckFor("Trend_ArrowEnd", d.ArrowEnd);
                fields.Extras.Add(start); fields.Extras.Add(end);
                // Both arrowhead flags are written in one tuple assignment.
                fields.Apply.Add(() => (d.ArrowStart, d.ArrowEnd) = (start.IsChecked == true, end.IsChecked == true));
                break;
            }
        }
    }

    /// <summary>Annotation-specific switches, the picture path and the icon choice.</summary>
    private static void AnnotationFields(SectionFields fields)
    {
        DrawingObject d = fields.Drawing;
        switch (d.Kind)
        {
            // Text kinds get three formatting switches, each defaulting to off.
            case DrawingKind.TextLabel or DrawingKind.DrawText:
                CheckOption(fields, "background", "Annot_Background", false);
                CheckOption(fields, "border", "Annot_Border", false);
                CheckOption(fields, "bold", "Annot_Bold", false);
                break;
            case DrawingKind.PriceNote or DrawingKind.PriceLabel:
                CheckOption(fields, "always", "Annot_Always", false);
                break;
            case DrawingKind.Flag:
                CheckOption(fields, "below", "Annot_Below", false); break;
            case DrawingKind.PictureObject:
            {
                // The picture path has no validation check, only the cleanup in its apply action.
                TextBox file = new TextBox { Text = d.Option("file") ?? "", FlowDirection = System.Windows.FlowDirection.LeftToRight };
                fields.Rows.Add((Loc.Get("Annot_Picture"), file));
                // Picture opacity is an integer option from 5 to 100, defaulting to 100.
                NumberOption(fields, d, "opacity", "Annot_Opacity", "100", 5, 100);
                // Trims whitespace and then surrounding double quotes, so a path pasted in quotes
                // is stored bare. An empty result clears the option with null.
                fields.Apply.Add(() => { string path = file.Text.Trim().Trim('"'); d.SetOption("file", path.Length > 0 ? path : null); });
                break;
            }
            case DrawingKind.PictureArrowObject:
            {
                // The stored icon option is one of these ten names, and the combo index maps
                // straight into this array.
                string[] names = { "star", "heart", "flag", "bolt", "diamond", "circle", "check", "cross", "warning", "target" };
                // An unset option means "star". An unknown name gives -1, which Math.Max turns
                // into the first entry.
                int current = Array.IndexOf(names, d.Option("icon") ?? "star");
                ComboBox icon = ChoiceFor(names.Select(n => "Annot_Icon_" + n), Math.Max(0, current));
                fields.Rows.Add((Loc.Get("Annot_Icon"), icon));
                fields.Apply.Add(() => d.SetOption("icon", names[Math.Max(0, icon.SelectedIndex)]));
                break;
            }
        }
    }

    /// <summary>A checkbox bound to one of the drawing's on/off options.</summary>
    private static CheckBox CheckOption(SectionFields f, string name, string key, bool fallback)
    {
        // The box starts from the drawing's current on/off value, or from fallback when the option
        // is unset. It is added to Extras and paired with an apply that writes the checked state
        // back.
        CheckBox box = CheckFor(key, f.Drawing.OptionOn(name, fallback));
        f.Extras.Add(box);
        f.Apply.Add(() => f.Drawing.SetOption(name, box.IsChecked == true));
        return box;
    }

    /// <summary>A variant that waits for the modal invocation frame to unwind before opening its owned dialog.</summary>
    public static async Task<bool> ShowAsync(ChartViewModel chart, DrawingObject drawing)
    {
        // Returns false without showing anything when there is no owner window.
        if (Services.AppHost.Owner == null) return false;
        await Task.Yield();
        // True only when the window closes with DialogResult true, which both OK and Delete set.
        return Build(chart, drawing).ShowDialog() == true;
    }

    /// <summary>Builds the dialog for an existing drawing.</summary>
    public static Window Build(ChartViewModel chart, DrawingObject drawing)
    {
        CheckBox Check(string key, bool value) { return CheckFor(key, value); }
        DrawingKind kind = drawing.Kind;
        bool hasText = DrawingCatalog.HasText(kind);
        // Only text kinds get a multi-line, taller box. For other kinds this box edits the
        // description.
        TextBox text = new TextBox { Text = drawing.Text ?? string.Empty, AcceptsReturn = hasText, MinHeight = hasText ? 54 : 0, TextWrapping = TextWrapping.Wrap };
        ColorButton color = ChartPropertiesDialog.ColorPicker(drawing.Color, null);
        // The highlighter offers thicker widths (4 to 32) than the other kinds (1 to 5).
        double[] widths = kind == DrawingKind.Highlighter ? new[] { 4d, 8d, 12d, 16d, 24d, 32d } : new[] { 1d, 2d, 3d, 4d, 5d };
        // Selects the last width not above the rounded current width. For a highlighter at 10,
        // that is "8". A width below the first entry gives -1 and falls back to index 0.
        // Math.Round rounds halves to even, so 2.5 selects "2".
        ComboBox width = new ComboBox
        {
            ItemsSource = widths.Select(w => w.ToString("0", CultureInfo.InvariantCulture)).ToArray(),
            SelectedIndex = Math.Max(0, Array.FindLastIndex(widths, w => w <= Math.Round(drawing.Width)))
        };
        LineStyle[] styles = Enum.GetValues<LineStyle>();
        ComboBox style = new ComboBox
        {
            ItemsSource = styles.Select(s => Loc.Get("LineStyle_" + s)).ToArray(),
            SelectedIndex = Array.IndexOf(styles, drawing.Style)
        };
        TextBox size = new TextBox { Text = drawing.FontSize.ToString("0", CultureInfo.InvariantCulture) };
        CheckBox rayRight = Check("RayRight", drawing.RayRight);
        CheckBox rayLeft = Check("RayLeft", drawing.RayLeft);
        CheckBox fill = Check("FillShape", drawing.Fill);
        // Levels are shown with at most three decimals, separated by commas.
        TextBox levels = new TextBox { Text = string.Join(", ", drawing.LevelsOrDefault.Select(l => l.ToString("0.###", CultureInfo.InvariantCulture))), FlowDirection = FlowDirection.LeftToRight };
        Button defaults = Dialogs.Button(Loc.Get("DefaultLevels"), false, false, false);
        // The defaults button only rewrites the text. Nothing changes on the drawing until OK
        // passes validation.
        defaults.Click += (_, _) => levels.Text = string.Join(", ", DrawingCatalog.DefaultLevels(kind).Select(l => l.ToString("0.###", CultureInfo.InvariantCulture)));
        TextBox deviation = new TextBox { Text = drawing.Deviation.ToString("0.##", CultureInfo.InvariantCulture) };
        // Stays empty until a validation on OK fails.
        TextBlock error = Dialogs.Label(string.Empty, "SellTextBrush", 12);

        UniformGrid timeframes = new UniformGrid { Columns = 5, FlowDirection = System.Windows.FlowDirection.LeftToRight };
        // One checkbox per Timeframe.All entry, checked when the drawing already shows on that
        // timeframe.
        List<CheckBox> boxes = Timeframe.All.Select(tf => new CheckBox { Content = tf.Name, IsChecked = drawing.ShowsOn(tf.Name), Margin = new Thickness(0, 0, 12, 8), FlowDirection = System.Windows.FlowDirection.LeftToRight })
            .ToList();
        boxes.ForEach(b => { IconKit.SetGlyph(b, "none"); timeframes.Children.Add(b); });

        // Rows appear in this order: text or description, colour, then width and style or font
        // size, levels, deviations and fill opacity. After those come the rows the kind builders
        // append.
        var rows = new List<(string, UIElement)>
        {
            (Loc.Get(hasText ? "TextOnChart" : "Description"), text),
            (Loc.Get("Color"), color)
        };
        if (!hasText)
        {
            rows.Add((Loc.Get("LineWidth"), width));
            rows.Add((Loc.Get("LineStyle"), style));
        }
        else
            rows.Add((Loc.Get("FontSize"), size));
        if (DrawingCatalog.HasLevels(kind))
            rows.Add((Loc.Get(kind == DrawingKind.FibonacciChannel ? "LevelsBars" : "LevelsPercent"), levels));
        if (kind is DrawingKind.DeviationChannel or DrawingKind.StdDevChannel)
            rows.Add((Loc.Get("Deviations"), deviation));
        // A stored opacity of 0 is shown as 15.
        TextBox number = new TextBox { Text = (drawing.FillOpacity > 0 ? drawing.FillOpacity : 15).ToString(CultureInfo.InvariantCulture) };
        if (DrawingCatalog.CanFill(kind))
            rows.Add((Loc.Get("FillOpacity"), number));
        // The section gets the same rows list the form renders, so rows added by the builders
        // appear after the common ones.
        SectionFields section = new SectionFields(drawing, rows, new List<UIElement>(), new List<Func<string?>>(), new List<Action>());
        // This call order fixes the order of extra rows, checkboxes, checks and apply actions.
        TrendFields(section);
        FibGannFields(section);
        PatternFields(section);
        ForecastFields(section);
        ShapeFields(section);
        AnnotationFields(section);
        CheckBox locked = Check("LockDrawing", drawing.Locked);

        StackPanel appearance = new StackPanel();
        // The form is built only after every builder has appended its rows.
        appearance.Children.Add(Dialogs.Form(rows.ToArray()));
        foreach (UIElement extra in section.Extras) appearance.Children.Add(extra);
        if (DrawingCatalog.HasLevels(kind))
        {
            defaults.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            defaults.Margin = new Thickness(0, 0, 0, 8);
            appearance.Children.Add(defaults);
        }
        // Ray switches appear only for kinds with rays and the fill switch only for fillable
        // kinds. The lock switch is always present.
        List<CheckBox> switches = new List<CheckBox>();
        if (DrawingCatalog.HasRays(kind)) { switches.Add(rayRight); switches.Add(rayLeft); }
        if (DrawingCatalog.CanFill(kind)) switches.Add(fill);
        switches.Add(locked);
        StackPanel common = new StackPanel { Margin = new Thickness(0, 12, 0, 0) };
        common.Children.Add(Ui.Card("\uE771", KindName(kind), appearance));
        common.Children.Add(Ui.Card("ico:Toggle", Loc.Get("DrawingSwitches"), Ui.Checks(2, switches.ToArray())));
        common.Children.Add(error);
        StackPanel visibility = new StackPanel { Margin = new Thickness(0, 12, 0, 0) };
        visibility.Children.Add(Ui.Card("\uE823", Loc.Get("ShowOnTimeframes"), timeframes));

        TabControl tabs = new TabControl { Background = System.Windows.Media.Brushes.Transparent };
        tabs.Items.Add(Ui.Tab("\uE771", Loc.Get("ObjectCommon"), common));
        tabs.Items.Add(Ui.Tab("\uE890", Loc.Get("ObjectVisibility"), visibility));

        Button ok = Dialogs.Button(Loc.Get("OK"), true, true, false);
        Button cancel = Dialogs.Button(Loc.Get("Cancel"), false, false, true);
        Button delete = Dialogs.Button(Loc.Get("DeleteObject"), false, false, false);
        delete.SetResourceReference(FrameworkElement.StyleProperty, "DangerButton");
        string title = Loc.Get("ObjectProperties") + ": " + KindName(kind);
        Window window = Dialogs.Make(title, new StackPanel { Children = { tabs, Ui.Footer(Dialogs.Buttons(ok, delete, cancel)) } }, 540);
        window.Tag = "DrawingProperties";
        // Delete also closes with a true result, so ShowAsync reports true after a deletion too.
        delete.Click += (_, _) => { chart.DeleteDrawing(drawing.Id); window.DialogResult = true; };
        ok.Click += (_, _) =>
        {
            // The first failure shows its message and returns, leaving the window open and the
            // drawing untouched. Levels are checked only for kinds that have them.
            List<decimal>? valuesForLevels = null;
            if (DrawingCatalog.HasLevels(kind))
            {
                valuesForLevels = ParseLevels(levels.Text);
                if (valuesForLevels == null) { error.Text = Loc.Get("Invalid_Levels"); return; }
            }
            // Out-of-range or unparsable font size (6 to 72), deviation (0.1 to 10) and opacity (1
            // to 100) silently keep the drawing's current values instead of blocking OK.
            if (!double.TryParse(size.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out double textSize) || textSize < 6 || textSize > 72)
                textSize = drawing.FontSize;
            if (!double.TryParse(deviation.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out double dev) || dev < 0.1 || dev > 10)
                dev = drawing.Deviation;
            if (!int.TryParse(number.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int opacity) || opacity < 1 || opacity > 100)
                opacity = drawing.FillOpacity;
            // The kind-specific checks run in the order the builders added them, and the first
            // non-null message wins.
            foreach (Func<string?> check in section.Checks)
            {
                string? problem = check();
                if (problem != null) { error.Text = problem; return; }
            }

            // Reached only after every validation has passed, and called before any property
            // changes.
            chart.Remember(null);
            drawing.Locked = locked.IsChecked == true;
            // A drawing whose opacity was 0 keeps 0 when the field still reads the displayed 15.
            drawing.FillOpacity = opacity == 15 && drawing.FillOpacity == 0 ? 0 : opacity;
            // An empty box keeps the old text for text kinds and clears it to null for the others.
            drawing.Text = text.Text.Length == 0 && hasText ? drawing.Text : text.Text.Length == 0 ? null : text.Text;
            // A null Hex from the colour picker keeps the existing colour.
            drawing.Color = color.Hex ?? drawing.Color;
            drawing.Width = widths[Math.Max(0, width.SelectedIndex)];
            drawing.Style = styles[Math.Max(0, style.SelectedIndex)];
            drawing.FontSize = textSize;
            drawing.RayRight = rayRight.IsChecked == true;
            drawing.RayLeft = rayLeft.IsChecked == true;
            drawing.Fill = fill.IsChecked == true;
            drawing.Deviation = dev;
            // Levels equal to the kind's defaults, in the same order, are stored as null, as are
            // levels of kinds without levels. Clicking the defaults button and pressing OK
            // therefore clears custom levels.
            drawing.Levels = valuesForLevels != null && !valuesForLevels.SequenceEqual(DrawingCatalog.DefaultLevels(kind))
                ? valuesForLevels.ToArray() : null;
            List<string> chosen = boxes.Where(m => m.IsChecked == true).Select(o => (string)o.Content!).ToList();
            // Checking every timeframe stores null. Otherwise the checked names are stored, which
            // is an empty list when none is checked.
            drawing.Timeframes = chosen.Count == boxes.Count ? null : chosen;
            // The kind-specific apply actions run after the common properties, so a builder's
            // write to the same property would win.
            section.Apply.ForEach(apply => apply());
            chart.Invalidate();
            window.DialogResult = true;
        };
        // Focuses the text box and selects its contents when the window loads.
        window.Loaded += (_, _) => { text.Focus(); text.SelectAll(); };
        return window;
    }
    /// <summary>A view of what `Build` knows about one drawing kind: its type-specific rows and switches, the
    /// validations those controls need, and what to do with them when applied.</summary>
    public sealed record SectionFields(DrawingObject Drawing, List<(string Label, UIElement Element)> Rows, List<UIElement> Extras,
                                        List<Func<string?>> Checks, List<Action> Apply);
}
