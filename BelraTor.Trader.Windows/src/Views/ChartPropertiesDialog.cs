/*
 * Builds a modal chart-properties window, fills its controls from the chart, its View and the app
 * settings, and writes them back only when OK is clicked. ShowAsync builds every control, then
 * wires OK so that it applies the values and sets DialogResult before the window is shown. The
 * pickers dictionary is shared by the theme-reset button and the OK handler. Cancel or closing the
 * window leaves the chart and settings unchanged and returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Chart;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;
using BelraTor.Trader.Windows.ViewModels;
using TextBox = System.Windows.Controls.TextBox;

namespace BelraTor.Trader.Windows.Views;

/// <summary>
/// The chart properties window.
/// Two tabs: what to show on the chart, and its colours.
/// Saves the chart's style, candle colours, layers and crosshair, and
/// the candle palette setting.
/// </summary>
public static class ChartPropertiesDialog
{
    public static async Task<bool> ShowAsync(ChartViewModel chart, AppSettings settings)
    {
        // Without an owner window no dialog is shown, and the caller gets false as if cancelled.
        if (AppHost.Owner is null) return false;
        // The rest of the method runs as a continuation instead of synchronously inside the
        // caller's call.
        await Task.Yield();

        var view = chart.View;

        // Candle style and colour set.
        var styles = Enum.GetValues<ChartStyle>();
        // The combo lists localized names in enum order, so an item's index matches its index in
        // styles. A value not found gives -1 and no selection, which OK treats as the first style.
        var style = new ComboBox
        {
            ItemsSource = styles.Select(s => Loc.Get(s.ToString())).ToArray(),
            SelectedIndex = System.Array.IndexOf(styles, chart.Style),
        };
        // A palette name missing from ThemeKit.Candles gives IndexOf -1, which Max turns into 0,
        // so the first palette is selected.
        var candles = new ComboBox
        {
            ItemsSource = ThemeKit.Candles.Select(c => Loc.Get("Candles_" + c)).ToArray(),
            SelectedIndex = System.Math.Max(0, System.Array.IndexOf(ThemeKit.Candles, settings.CandleColors)),
        };

        // What to show on the chart.
        var history = Ui.Check(Loc.Get("ShowTradeHistory"), "\uE81C", view.TradeHistory);
        // The ask line, grid, auto-scroll and crosshair boxes start from the chart's own
        // properties, the rest from its View. On OK the ask line and grid are written to the View
        // instead.
        var ask = Ui.Check(Loc.Get("ShowAskLine"), "ico:HLine", chart.ShowAskLine);
        var grid = Ui.Check(Loc.Get("ShowGrid"), "\uE80A", chart.ShowGrid);
        var volumes = Ui.Check(Loc.Get("ShowVolumes"), "ico:Volumes", view.Volumes);
        var separators = Ui.Check(Loc.Get("PeriodSeparators"), "ico:Separators", view.PeriodSeparators);
        var shift = Ui.Check(Loc.Get("ChartShift"), "ico:Shift", view.ChartShift);
        var follow = Ui.Check(Loc.Get("AutoScroll"), "ico:Follow", chart.AutoScroll);
        var cross = Ui.Check(Loc.Get("Crosshair"), "ico:Crosshair", chart.Crosshair);

        // Colours: the chart's own theme or a paint colour of its own.
        var themeColors = new Dictionary<string, Color>
        {
            ["Background"] = ThemeKit.Chart.Background, ["Foreground"] = ThemeKit.Chart.Text,
            ["Grid"] = ThemeKit.Chart.Grid, ["Up"] = ThemeKit.Chart.Up, ["Down"] = ThemeKit.Chart.Down,
            ["Line"] = ThemeKit.Chart.LineChart, ["Bid"] = ThemeKit.Chart.Bid, ["Ask"] = ThemeKit.Chart.Ask,
            ["Volumes"] = ThemeKit.Chart.Volumes, ["Buy"] = ThemeKit.Chart.Buy, ["Sell"] = ThemeKit.Chart.Sell,
        };
        // Each name in ChartColorSet.Names must have an entry in themeColors and in view.Colors,
        // or the dictionary indexer throws KeyNotFoundException while the dialog is being built.
        var pickers = ChartColorSet.Names.ToDictionary(
            name => name, name => ColorPicker(view.Colors[name], themeColors[name]));
        // Colour rows follow the order of ChartColorSet.Names, each with a glyph from ColorGlyph
        // and a localized label.
        var colors = Dialogs.Form(ChartColorSet.Names.Select(name => (
            ColorGlyph(name), Loc.Get("ChartColor_" + name), (UIElement)pickers[name])).ToArray());
        var useTheme = Dialogs.Button(Loc.Get("ThemeColors"), false, false, false);
        useTheme.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        useTheme.Click += (_, _) =>
        {
            // This only resets the pickers. Nothing reaches the chart until OK copies each
            // picker's Hex into the view.
            foreach (var picker in pickers.Values) picker.UseTheme();
        };

        var ok = Dialogs.Button(Loc.Get("OK"), primary: true, isDefault: true);
        var cancel = Dialogs.Button(Loc.Get("Cancel"), isCancel: true);

        // Cards separate the form's two jobs and let the dialog grow with it.
        var show = new StackPanel
        {
            Margin = new Thickness(0, 12, 0, 0),
            Children =
            {
                Ui.Card("ico:Candles", Loc.Get("ChartCardType"), Dialogs.Form(
                    ("ico:Candles", Loc.Get("ChartTypeShort"), style),
                    ("\uE771", Loc.Get("CandleColors"), candles))),
                Ui.Card("\uE890", Loc.Get("ChartCardShow"),
                    Ui.Checks(2, history, ask, grid, volumes, separators, shift, follow, cross)),
                Ui.Note(Loc.Get("ChartPropertiesNote")),
            },
        };
        useTheme.Margin = new Thickness(0, 2, 0, 8);
        var colored = new StackPanel
        {
            Margin = new Thickness(0, 12, 0, 0),
            Children = { Ui.Card("\uE790", Loc.Get("ChartCardColors"), [colors, useTheme]) },
        };

        var tabs = new TabControl { Background = System.Windows.Media.Brushes.Transparent };
        tabs.Items.Add(Ui.Tab("\uE7F4", Loc.Get("ChartShowTab"), show));
        // The colours tab scrolls once it is taller than 470, so a long colour list does not
        // stretch the window.
        tabs.Items.Add(Ui.Tab("\uE790", Loc.Get("ChartColorsTab"),
            new ScrollViewer { Content = colored, MaxHeight = 470, VerticalScrollBarVisibility = ScrollBarVisibility.Auto }));

        var window = Dialogs.Make(Loc.Get("ChartProperties") + ": " + chart.Title, new StackPanel
        {
            Children =
            {
                tabs,
                Ui.Footer(Dialogs.Buttons(ok, cancel)),
            },
        }, 580);

        // Style and palette are applied first, then the view flags and colours in one SetView
        // call, then crosshair and scrolling.
        ok.Click += (_, _) =>
        {
            // An empty selection (-1) is clamped to index 0, so the first style or palette is used
            // instead of an out-of-range read.
            chart.SetStyle(styles[System.Math.Max(0, style.SelectedIndex)]);
            settings.CandleColors = ThemeKit.Candles[System.Math.Max(0, candles.SelectedIndex)];

            chart.SetView(v =>
            {
                v.TradeHistory = history.IsChecked == true;
                v.AskLine = ask.IsChecked == true;
                v.Grid = grid.IsChecked == true;
                v.Volumes = volumes.IsChecked == true;
                v.PeriodSeparators = separators.IsChecked == true;
                v.ChartShift = shift.IsChecked == true;
                // Every picker's Hex is written, including colours the user did not change.
                foreach (var (name, picker) in pickers) v.Colors[name] = picker.Hex;
            });
            chart.Crosshair = cross.IsChecked == true;
            // A checked box calls ScrollToEnd rather than setting AutoScroll to true; an unchecked
            // box turns AutoScroll off.
            if (follow.IsChecked == true) chart.ScrollToEnd();
            else chart.AutoScroll = false;
            // In WPF, setting DialogResult on a modal window closes it and makes ShowDialog return
            // true.
            window.DialogResult = true;
        };
        // ShowDialog gives true only through the OK path; Cancel or the close box gives false or
        // null, both reported as false.
        return window.ShowDialog() == true;
    }

    /// <summary>
    /// Maps a chart colour name to the glyph shown beside its row. Any name not listed gets the
    /// general palette glyph.
    /// </summary>
    static string ColorGlyph(string name) => name switch
    {
        "Background" => "ico:Panel", "Foreground" => "\uE8D2", "Grid" => "\uE80A",
        "Up" => "\uE74A", "Down" => "\uE74B", "Line" => "ico:Line", "Bid" => "ico:HLine",
        "Ask" => "ico:AskLine", "Volumes" => "ico:Volumes", "Buy" => "\uE70E", "Sell" => "\uE70D",
        _ => "\uE790",
    };

    /// <summary>
    /// A colour button for a chart colour, with the theme colour to fall back on.
    /// </summary>
    public static ColorButton ColorPicker(string current, Color? themeColor) =>
        BelraTor.Trader.Windows.Views.ColorPicker.Button(current, themeColor, true);

    /// <summary>Preset swatch colours.</summary>
    public static readonly string[] Swatches =
    [
        "#000000", "#121417", "#1E222D", "#2B2F36", "#FFFFFF",
        "#F5F5F5", "#E6E8EB", "#C0C0C0", "#808080", "#404040",
        "#00C853", "#26A65B", "#3DBE6B", "#1A8F4A", "#E5483D",
        "#FF5252", "#D2352B", "#B71C1C", "#2F86EB", "#4AA3EF",
        "#1766C2", "#00BCD4", "#F5A623", "#FFD600", "#FF9800",
        "#AB47BC",
    ];
}
