/*
 * Shows a small floating toolbar for the selected chart drawing, hosted in a Popup placed relative
 * to a host element. The caller passes the view-model, the frame's anchor points and a busy flag
 * to Update. Update either hides the bar, or rebuilds its buttons when the drawing id or lock
 * state has changed, then measures the bar and positions it near the drawing. The host's unload
 * and visibility events, and its window's deactivation and moves, all lead to Hide, which also
 * clears the build key so the next Update rebuilds.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using BelraTor.Trader.Windows.ViewModels;
using BelraTor.Trader.Windows.Views;

namespace BelraTor.Trader.Windows.Chart;

/// <summary>
/// The on-chart mini toolbar for the selected drawing
///  MT5 shows above its handles.
///
/// It floats in the chart's own window, anchored above the drawing's top-most point by the frame
/// that knows where everything is.
/// </summary>
public sealed class DrawingEditBar
{
    private readonly FrameworkElement _host;
    private readonly Popup _popup;
    private readonly StackPanel _buttons = new() { Orientation = System.Windows.Controls.Orientation.Horizontal };
    /// <summary>
    /// The drawing id and lock state the current buttons were built for; null means nothing is
    /// built, so the next Update calls Build.
    /// </summary>
    private string? _builtFor;
    private bool _builtLocked;

    public DrawingEditBar(FrameworkElement host)
    {
        _host = host;
        var border = new Border
        {
            Child = _buttons, Padding = new Thickness(3), CornerRadius = new CornerRadius(4), BorderThickness = new Thickness(1),
        };
        border.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
        border.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        // With Relative placement, HorizontalOffset and VerticalOffset are measured from the
        // host's top-left, so Update works in host coordinates. StaysOpen keeps the bar up on
        // outside clicks, and Focusable false keeps keyboard focus on the chart.
        _popup = new Popup
        {
            Child = border, PlacementTarget = host, Placement = PlacementMode.Relative,
            AllowsTransparency = true, StaysOpen = true, Focusable = false,
        };
        // The chart's lettering is Latin, so every menu this bar opens is too.
        Dialogs.LatinDigits(border);
        host.Unloaded += (_, _) => Hide();
        host.Loaded += (_, _) =>
        {
            if (Window.GetWindow(host) is { } window)
            {
                // Loaded can fire more than once, so each handler is removed before it is added;
                // this leaves exactly one subscription per window.
                window.Deactivated -= OnWindowAway;
                window.Deactivated += OnWindowAway;
                window.LocationChanged -= OnWindowAway;
                window.LocationChanged += OnWindowAway;
            }
        };
        // A popup lives in its own window and would stay on screen over a hidden host, so hiding
        // the host closes it.
        host.IsVisibleChanged += (_, _) => { if (!host.IsVisible) Hide(); };
    }

    public bool IsOpen => _popup.IsOpen;

    /// <summary>
    /// A popup does not follow its owner window when that window moves, so the bar is hidden here
    /// and the next Update reopens it in the right place.
    /// </summary>
    private void OnWindowAway(object? sender, EventArgs e) => Hide();

    public void Hide()
    {
        _popup.IsOpen = false;
        _builtFor = null;
    }

    /// <summary>Shows the bar above the selected drawing's top-most handle
    ///  or hides it when there is nothing to edit, the chart is busy or
    /// a tool is about to draw (its clicks would otherwise land on a mid-drag bar). The bar
    /// is a popup of the chart surface and is only shown while that chart's window is active.</summary>
    public void Update(ChartViewModel vm, ChartFrame frame, bool busy)
    {
        var window = Window.GetWindow(_host);
        var d = vm.SelectedDrawing;
        // Any one of these conditions hides the bar, including a drawing that has no anchors in
        // the current frame.
        if (d is null || busy || vm.Tool is not null || !_host.IsVisible || window is null
            || !window.IsActive || !frame.DrawingAnchors.TryGetValue(d.Id, out var points) || points.Length == 0)
        {
            Hide();
            return;
        }
        // The lock button's glyph and tooltip are fixed when the bar is built, so a change in lock
        // state also forces a rebuild.
        if (_builtFor != d.Id || _builtLocked != vm.IsLocked(d)) Build(vm, d);

        // Measuring with unbounded space gives the bar's natural size, which the placement maths
        // below needs before the popup opens.
        _popup.Child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        var size = _popup.Child.DesiredSize;
        var top = points.Min(p => p.Y);
        // Centred on the anchors' mean X; for example anchors at 100 and 300 with a 120-wide bar
        // give x = 140. Math.Max keeps the upper bound at least 4, because Math.Clamp throws when
        // min exceeds max on a plot narrower than the bar.
        var x = Math.Clamp(points.Average(p => p.X) - size.Width / 2, 4, Math.Max(4, frame.PlotWidth - size.Width - 4));
        // Above the drawing when there is room, below it when there is not.
        var y = top - size.Height - 14;
        // Example: top = 30 and bar height = 40 give y = -24, so the bar moves 14 below the lowest
        // anchor, capped at the frame's bottom edge.
        if (y < 4) y = Math.Min(points.Max(p => p.Y) + 14, frame.Height - size.Height - 4);
        _popup.HorizontalOffset = x;
        _popup.VerticalOffset = y;
        _popup.IsOpen = true;
    }

    private void Build(ChartViewModel vm, Core.Charts.DrawingObject d)
    {
        _builtFor = d.Id;
        _builtLocked = vm.IsLocked(d);
        _buttons.Children.Clear();
        var id = d.Id;
        // A null Templates delegate leaves out the templates button; otherwise the delegate is
        // called each time the menu opens.
        var templates = Templates;
        if (templates is not null)
        {
            _buttons.Children.Add(MenuButton("\uF0E3", Localization.Loc.Get("Templates"), () =>
                [.. templates(vm, d).Items.Cast<object>().ToList().Select(Detach)]));
        }
        var swatch = new Border { Width = 14, Height = 14, CornerRadius = new CornerRadius(2), BorderThickness = new Thickness(1), BorderBrush = Brushes.Gray,
            Background = new SolidColorBrush(ChartColors.TryParse(d.Color) ?? Colors.Gray) };
        Button? colourButton = null;
        // Declaring the variable first lets the click lambda use this same button as the colour
        // popup's placement target.
        colourButton = Button(swatch, Localization.Loc.Get("LineColor"), () =>
        {
            var first = true;
            var panel = ColorPicker.Panel(d.Color, null, hex =>
            {
                if (hex is null) return;
                // Within one open colour popup, only the first non-null pick calls
                // vm.Remember(null), before the colour changes; later picks skip it.
                if (first) { vm.Remember(null); first = false; }
                d.Color = hex;
                swatch.Background = new SolidColorBrush(ChartColors.Parse(hex));
                vm.Invalidate();
            });
            var popup = new Popup { Child = panel, PlacementTarget = colourButton, Placement = PlacementMode.Bottom, StaysOpen = false,
                AllowsTransparency = true, VerticalOffset = 4 };
            // Closing the popup stores the final colour only if at least one colour was actually
            // picked.
            popup.Closed += (_, _) => { if (!first) ColorPicker.Remember(d.Color); };
            popup.IsOpen = true;
        });
        _buttons.Children.Add(colourButton);
        _buttons.Children.Add(MenuButton(Line(2, Core.Charts.LineStyle.Solid), Localization.Loc.Get("LineWidth"), () =>
            [.. new[] { 1d, 2, 3, 4, 5 }.Select(w => Choice(Line(w, Core.Charts.LineStyle.Solid),
                () => vm.SetDrawingLook(id, null, w, null)))]));
        _buttons.Children.Add(MenuButton(Line(2, Core.Charts.LineStyle.Dash), Localization.Loc.Get("LineStyle"), () =>
            [.. Enum.GetValues<Core.Charts.LineStyle>().Select(s => Choice(Line(2, s),
                () => vm.SetDrawingLook(id, null, null, s)))]));
        // Long and short position drawings get two extra buttons, for placing and reversing the
        // position.
        if (d.Kind is Core.Charts.DrawingKind.LongPosition or Core.Charts.DrawingKind.ShortPosition)
        {
            // The returned task is discarded, so the click handler does not wait for it.
            _buttons.Children.Add(Button("ico:Plus", Localization.Loc.Get("Position_Place"), () => _ = vm.PlacePositionAsync(id)));
            _buttons.Children.Add(Button("ico:Arrows", Localization.Loc.Get("Position_Reverse"), () => vm.ReversePosition(id)));
        }
        _buttons.Children.Add(Button("\uE713", Localization.Loc.Get("ObjectProperties"), () => Properties?.Invoke(vm, id)));
        _buttons.Children.Add(Button(_builtLocked ? "\uE785" : "\uE72E", Localization.Loc.Get(_builtLocked ? "Unlock" : "Lock"), () => vm.SetLocked(id, !d.Locked)));
        _buttons.Children.Add(Button("\uE8C8", Localization.Loc.Get("Clone"), () => vm.CloneDrawing(id)));
        _buttons.Children.Add(Button("\uE74D", Localization.Loc.Get("DeleteObject"), () => vm.DeleteDrawing(id)));
    }

    /// <summary>
    /// The template menu belongs to the chart view-model and its tools, so the
    /// bar asks for it instead of building templates itself.
    /// </summary>
    public Func<ChartViewModel, Core.Charts.DrawingObject, MenuItem>? Templates { get; set; }

    /// <summary>
    /// Opens the parameter dialog for the drawing with the given id.
    /// </summary>
    public Action<ChartViewModel, string>? Properties { get; set; }

    private static object Detach(object item)
    {
        // A WPF element can have only one logical parent, so an item still owned by the menu from
        // Templates is removed from it before it is added to a new ContextMenu.
        if (item is FrameworkElement element && element.Parent is ItemsControl owner) owner.Items.Remove(element);
        return item;
    }

    /// <summary>Draws a sample line of the given width and style, in the theme's text colour.</summary>
    private static FrameworkElement Line(double width, Core.Charts.LineStyle style)
    {
        // A 28-by-14 sample with the stroke across its vertical middle; the dash lengths are in
        // multiples of the stroke thickness, and any style not matched here draws solid.
        var line = new Line
        {
            X1 = 0, X2 = 28, Y1 = 7, Y2 = 7, StrokeThickness = width, Width = 28, Height = 14,
            StrokeDashArray = style switch { Core.Charts.LineStyle.Dash => new DoubleCollection { 4.0, 2 }, Core.Charts.LineStyle.Dot => new DoubleCollection { 1.0, 2 },
                Core.Charts.LineStyle.DashDot => new DoubleCollection { 4.0, 2, 1, 2 }, _ => null },
        };
        // A resource reference, not a fixed brush, so the sample follows theme changes.
        line.SetResourceReference(Shape.StrokeProperty, "TextBrush");
        return line;
    }

    private static MenuItem Choice(FrameworkElement header, Action pick)
    {
        var item = new MenuItem { Header = header };
        IconKit.SetGlyph(item, "none");
        item.Click += (_, _) => pick();
        return item;
    }

    private static Button Button(string glyph, string tip, Action click) =>
        Button(IconKit.Make(glyph, 14), tip, click);

    private static Button Button(FrameworkElement icon, string tip, Action click)
    {
        var b = new Button
        {
            Content = icon, ToolTip = tip, MinWidth = 26, Padding = new Thickness(4, 2, 4, 2),
            Focusable = false,
        };
        b.SetResourceReference(FrameworkElement.StyleProperty, "IconTool");
        b.Click += (_, _) => click();
        return b;
    }

    private Button MenuButton(string glyph, string tip, Func<object[]> items) =>
        MenuButton(IconKit.Make(glyph, 14), tip, items);

    private Button MenuButton(FrameworkElement icon, string tip, Func<object[]> items)
    {
        Button? button = null;
        button = Button(icon, tip, () =>
        {
            // A fresh menu is built on every click, so its items come from the drawing's current
            // state, and its direction follows the active language.
            var menu = new ContextMenu
            {
                PlacementTarget = button, Placement = PlacementMode.Bottom,
                FlowDirection = Localization.Loc.IsRtl ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
            };
            Dialogs.LatinDigits(menu);
            foreach (var item in items()) menu.Items.Add(item);
            menu.IsOpen = true;
        });
        button.Tag = "edit-menu";
        return button;
    }
}
