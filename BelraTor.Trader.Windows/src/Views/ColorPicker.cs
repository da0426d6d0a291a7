using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BelraTor.Trader.Windows.Chart;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;

namespace BelraTor.Trader.Windows.Views;

/// <summary>
/// The colour picker: the preset swatches, the colours used lately and a hex box, and the theme's own colour
/// where the thing picked for has one. Every pick is handed on at once; null is the theme colour.
/// </summary>
public static class ColorPicker
{
    /// <summary>How many colours used lately are kept.</summary>
    private const int RecentCount = 10;

    /// <summary>A button showing the colour, that opens the picker.</summary>
    public static ColorButton Button(string? current, Color? themeColor, bool showHex) => new(current, themeColor, showHex);

    /// <summary>The picker's panel, for a popup: <paramref name="onPick"/> gets each colour picked as
    /// #RRGGBB, or null for the theme colour.</summary>
    public static UIElement Panel(string? hex, Color? themeColor, Action<string?> onPick)
    {
        var chosen = ChartColors.TryParse(hex ?? string.Empty);
        var body = new StackPanel { Width = 9 * 22 };
        if (themeColor is { } theme)
        {
            var useTheme = Dialogs.Button(Loc.Get("ThemeColor"));
            useTheme.Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children = { Swatch(theme, hex is null), new TextBlock { Text = Loc.Get("ThemeColor"), Margin = new Thickness(6, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center } },
            };
            useTheme.HorizontalAlignment = HorizontalAlignment.Stretch;
            useTheme.Margin = new Thickness(0, 0, 0, 6);
            useTheme.Click += (_, _) => onPick(null);
            body.Children.Add(useTheme);
        }
        body.Children.Add(Swatches(ChartPropertiesDialog.Swatches, chosen, onPick));
        var recent = AppHost.Settings.RecentColors;
        if (recent.Count > 0)
        {
            // The colours used lately, under the presets.
            var recentSwatches = Swatches(recent, chosen, onPick);
            recentSwatches.Margin = new Thickness(0, 6, 0, 0);
            body.Children.Add(recentSwatches);
        }

        // A colour of any other shade typed as #RRGGBB, taken on Enter.
        var box = new TextBox { Text = chosen is { } c ? ChartColors.Hex(c) : string.Empty, Margin = new Thickness(0, 6, 0, 0),
            FlowDirection = FlowDirection.LeftToRight, ToolTip = "#RRGGBB" };
        box.KeyDown += (_, e) =>
        {
            if (e.Key != Key.Enter) return;
            e.Handled = true;
            var text = box.Text.Trim();
            if (!text.StartsWith('#')) text = "#" + text;
            if (ChartColors.TryParse(text) is { } typed) onPick(ChartColors.Hex(typed));
        };
        body.Children.Add(box);

        var panel = new Border { Padding = new Thickness(8), CornerRadius = new CornerRadius(4), BorderThickness = new Thickness(1), Child = body };
        panel.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
        panel.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        Dialogs.LatinDigits(panel);
        return panel;
    }

    /// <summary>Puts a colour first among the ones used lately.</summary>
    public static void Remember(string hex)
    {
        if (ChartColors.TryParse(hex) is null) return;
        var recent = AppHost.Settings.RecentColors;
        recent.RemoveAll(c => string.Equals(c, hex, StringComparison.OrdinalIgnoreCase));
        recent.Insert(0, hex);
        if (recent.Count > RecentCount) recent.RemoveRange(RecentCount, recent.Count - RecentCount);
    }

    private static WrapPanel Swatches(System.Collections.Generic.IEnumerable<string> colors, Color? chosen, Action<string?> onPick)
    {
        var wrap = new WrapPanel();
        foreach (var hex in colors)
        {
            if (ChartColors.TryParse(hex) is not { } color) continue;
            var swatch = Swatch(color, color == chosen);
            swatch.Margin = new Thickness(2);
            swatch.Cursor = Cursors.Hand;
            swatch.ToolTip = ChartColors.Hex(color);
            swatch.MouseLeftButtonUp += (_, _) => onPick(ChartColors.Hex(color));
            wrap.Children.Add(swatch);
        }
        return wrap;
    }

    /// <summary>A square of the colour, ringed in the accent when it is the chosen one.</summary>
    private static Border Swatch(Color color, bool chosen)
    {
        var swatch = new Border
        {
            Width = 18, Height = 18, CornerRadius = new CornerRadius(3), Background = new SolidColorBrush(color),
            BorderThickness = new Thickness(chosen ? 2 : 1), BorderBrush = Brushes.Gray,
        };
        if (chosen) swatch.SetResourceReference(Border.BorderBrushProperty, "AccentBrush");
        return swatch;
    }
}
