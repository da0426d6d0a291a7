using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BelraTor.Trader.Core;
using BelraTor.Trader.Indicators;
using BelraTor.Trader.Windows.Chart;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Views;

/// <summary>Floating data window: the values of the active chart's current bar, refreshed every 200 ms.
/// Toggle opens it, or closes it when it is already open.</summary>
public static class DataWindow
{
    /// <summary>
    /// At most one data window; Closed clears this so the next Toggle opens a new one.
    /// </summary>
    static Window? _open;
    public static Window? Current => _open;

    public static void Toggle(MainViewModel main)
    {
        if(_open != null) { _open.Close(); return; }
        // A resource reference rather than a fixed brush, so the background follows a theme
        // change.
        var grid = new Grid { Background = null };
        grid.SetResourceReference(System.Windows.Controls.Panel.BackgroundProperty, "ChromeBrush");
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var window = Dialogs.Make(Loc.Get("DataWindow"), grid, 380);
        window.Topmost = true;                                         // a tool over the chart
        window.ShowActivated = false;                                  // showing it takes no focus from the chart
        window.WindowStartupLocation = WindowStartupLocation.Manual;   // near its owner's top-right corner, not the middle of the screen
        // Without an owner the window keeps its default position. Example: owner Left 100 and
        // width 1600 give Left 1400.
        if(AppHost.Owner is { } owner) { window.Left = owner.Left + owner.ActualWidth - 300; window.Top = owner.Top + 120; }
        var shown = new List<(TextBlock, TextBlock)>();   // rebuilt only when the row count changes; text is swapped in place
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
        // Reads main.ActiveChart on every tick, so switching charts switches what is shown.
        timer.Tick += (_, _) => Fill(grid, shown, Rows(main.ActiveChart));
        // Stopping the timer here ends the refreshes that would otherwise go on after the window
        // closes.
        window.Closed += (_, _) => { timer.Stop(); _open = null; };
        // Filled before Show, so the first frame is not empty.
        Fill(grid, shown, Rows(main.ActiveChart));
        timer.Start();
        _open = window;
        window.Show();
    }

    /// <summary>The rows for the bar at the chart's data index (or its last bar): symbol and timeframe, time,
    /// the four prices and the tick volume, then one row per indicator output.
    /// Without a symbol or bars only the symbol row is given.</summary>
    public static List<(string Item, string Value)> Rows(ChartViewModel? chart)
    {
        var rows = new List<(string, string)>();
        var symbol = chart?.Symbol;
        // A non-null symbol implies a non-null chart.
        if(symbol == null || chart!.Series.Count == 0) { rows.Add((Loc.Get("Symbol"), chart?.SymbolName ?? "—")); return rows; }
        // A data index outside the series, such as -1, falls back to the last bar. Example: 500
        // bars and index -1 give 499.
        int i = chart.DataIndex >= 0 && chart.DataIndex < chart.Series.Count ? chart.DataIndex : chart.Series.Count - 1;
        var bar = chart.Series[i];
        int d = symbol.Digits;
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        // 86400 s is one day. Times are shown in UTC.
        string when = chart.Timeframe.Seconds >= 86400 ? "yyyy.MM.dd" : "yyyy.MM.dd HH:mm";   // a daily bar has no time
        rows.Add((Loc.Get("Symbol"), symbol.Name + ", " + chart.Timeframe.Name));
        rows.Add((Loc.Get("Date"), DateTimeOffset.FromUnixTimeSeconds(bar.Time).UtcDateTime.ToString(when, inv)));
        rows.Add((Loc.Get("Data_Open"), BelraTor.Trader.Core.Fixed.Price(bar.Open, d)));
        rows.Add((Loc.Get("Data_High"), BelraTor.Trader.Core.Fixed.Price(bar.High, d)));
        rows.Add((Loc.Get("Data_Low"), BelraTor.Trader.Core.Fixed.Price(bar.Low, d)));
        rows.Add((Loc.Get("Data_Close"), BelraTor.Trader.Core.Fixed.Price(bar.Close, d)));
        rows.Add((Loc.Get("Data_TickVolume"), bar.Volume.ToString("#,0", inv)));
        // The same computed set the chart draws from, so a shifted or an oscillator line reads the bar it is drawn at.
        foreach (var (spec, instance) in chart.ComputedIndicators())
        {
            for (int b = 0; b < instance.Def.Outputs.Length; b++)
            {
                // A shifted output reads the buffer that many bars back. Example: bar 100 with
                // shift 3 reads index 97.
                int a = i - instance.Shift(b);
                var buf = instance.Output(b);
                // Outside the computed range, past the buffer, or NaN, the value shows a dash.
                string value = a >= 0 && a < instance.Count && a < buf.Length && !double.IsNaN(buf[a])
                    ? instance.Def.Overlay ? buf[a].ToString("F" + d, inv) : ChartFrameBuilder.Value(buf[a])
                    : "—";
                // Multi-output indicators add the output id so their rows stay distinct.
                var name = instance.Def.Outputs.Length == 1 ? instance.Label : instance.Label + " · " + instance.Def.Outputs[b].Id;
                rows.Add((name, value));
            }
        }
        return rows;
    }

    static void Fill(Grid grid, List<(TextBlock, TextBlock)> shown, List<(string Item, string Value)> rows)
    {
        // Rows are rebuilt only when the count changes; a different set of the same size only
        // rewrites the text.
        if (shown.Count != rows.Count)
        {
            grid.Children.Clear();
            grid.RowDefinitions.Clear();
            shown.Clear();
            foreach (var (item, _) in rows)
            {
                int r = grid.RowDefinitions.Count;
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var name = Dialogs.Label(string.Empty, "MutedBrush", 12);
                name.TextWrapping = TextWrapping.NoWrap;
                name.TextTrimming = TextTrimming.CharacterEllipsis;   // an indicator's full label can exceed a 380px window
                name.Margin = new Thickness(0, 2, 12, 2);
                var value = Dialogs.Label(string.Empty, "TextBrush", 12);
                value.TextWrapping = TextWrapping.NoWrap;
                value.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                value.Margin = new Thickness(0, 2, 0, 2);
                value.FlowDirection = FlowDirection.LeftToRight;      // a price is a figure: the minus leads
                value.SetResourceReference(System.Windows.Controls.TextBlock.FontFamilyProperty, "MonoFont");
                Grid.SetRow(name, r);
                Grid.SetRow(value, r);
                Grid.SetColumn(value, 1);
                grid.Children.Add(name);
                grid.Children.Add(value);
                shown.Add((name, value));
            }
        }
        for (int r = 0; r < rows.Count; r++)
        {
            shown[r].Item1.Text = rows[r].Item1 + '\u200E';        // a left-to-right mark keeps a label's trailing punctuation in place
            shown[r].Item2.Text = rows[r].Value;
        }
    }
}
