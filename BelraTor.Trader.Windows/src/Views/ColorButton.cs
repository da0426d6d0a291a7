/*
 * A button that shows a color swatch, optionally followed by its hex text, and edits a chart color
 * through a popup palette. Hex holds the chosen color, or null when the button follows the theme
 * color. Paint redraws the swatch and text from Hex after every change, and Changed reports each
 * new value, including the null that UseTheme sends.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BelraTor.Trader.Windows.Chart;

namespace BelraTor.Trader.Windows.Views;

public sealed class ColorButton : Button
{
    private readonly Color? _themeColor;
    private readonly Border _swatch = new()
    {
        Width = 26,
        Height = 14,
        CornerRadius = new(3),
        BorderThickness = new(1),
        BorderBrush = Brushes.Gray,
        VerticalAlignment = VerticalAlignment.Center
    };
    private readonly TextBlock _text = new() { VerticalAlignment = VerticalAlignment.Center, FlowDirection = FlowDirection.LeftToRight };

    public ColorButton(string? current, Color? themeColor, bool showHex)
    {
        _themeColor = themeColor;
        // A value that ChartColors cannot parse is dropped, so the button starts in theme mode
        // instead of keeping an unusable string.
        Hex = ChartColors.TryParse(current) is not null ? current : null;
        var stack = new StackPanel { Orientation = Orientation.Horizontal, Children = { _swatch } };
        if (showHex)
        {
            _text.Margin = new(8, 0, 0, 0);
            stack.Children.Add(_text);
        }
        Content = stack;
        HorizontalContentAlignment = HorizontalAlignment.Left;
        Padding = new(6, 2, 6, 2);
        IconKit.SetGlyph(this, "none");
        SetResourceReference(StyleProperty, "ToolButton");
        ToolTip = Localization.Loc.Get("ColorPicker_Open");
        Paint();
        Click += (_, _) => Open();
    }

    public string? Hex { get; private set; }

    public event Action<string?>? Changed;

    public void UseTheme()
    {
        Hex = null;
        Paint();
        Changed?.Invoke(null);
    }

    private void Paint()
    {
        // The swatch uses the parsed Hex first, then the theme color, then gray when neither is
        // available.
        var c = ChartColors.TryParse(Hex) ?? _themeColor ?? Colors.Gray;
        _swatch.Background = new SolidColorBrush(c);
        _text.Text = Hex ?? Localization.Loc.Get("ThemeColor");
    }

    /// Открывает палитру; выбор сразу сохраняется через Changed (без кнопки «ОК»).
    public void Open()
    {
        // Each pick in the panel is applied and reported at once, with no confirm step, so
        // listeners may see several values while the popup is still open.
        var panel = ColorPicker.Panel(Hex, _themeColor, hex =>
        {
            Hex = hex;
            Paint();
            Changed?.Invoke(hex);
        });
        var popup = new System.Windows.Controls.Primitives.Popup
        {
            Child = panel,
            PlacementTarget = this,
            Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
            StaysOpen = false,
            AllowsTransparency = true,
            VerticalOffset = 4
        };
        // Only the value held when the popup closes is remembered, not every intermediate pick; a
        // null (theme) value is not remembered.
        popup.Closed += (_, _) =>
        {
            var hex = Hex;
            if (hex is not null)
                ColorPicker.Remember(hex);
        };
        popup.IsOpen = true;
    }
}
