/*
 * Shows one chart and turns the user's input into actions on it. It draws from the ChartViewModel
 * found in its DataContext and keeps the last frame drawn, so clicks and hovers are tested against
 * what is on screen. Mouse and keys go to a ChartInteraction or straight to the view-model.
 * Attaching a new view-model moves the event subscriptions over and builds a fresh interaction.
 * Releasing the right button opens one of four context menus, chosen by what lies under the
 * pointer; closing, modifying and cancelling trades goes through the main window's toolbox.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BelraTor.Trader.Core;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;
using BelraTor.Trader.Windows.ViewModels;
using BelraTor.Trader.Windows.Views;

namespace BelraTor.Trader.Windows.Chart;

/// <summary>The chart element: renders the chart view-model's frame and hands the mouse and keys to its interaction.</summary>
public sealed partial class ChartControl : FrameworkElement
{
    /// <summary>A trade line under the pointer: what it belongs to, its ticket, its key, its price and its side
    /// (1 buy, -1 sell), with the text it is labelled by.</summary>
    public sealed record LineHit(LineKind Kind, long Id, string Key, double Price, int Side, string? Label = null);

    /// <summary>
    /// The attached view-model, or null when the DataContext is not a ChartViewModel; most handlers
    /// then return at once.
    /// </summary>
    private ChartViewModel? _vm;
    /// <summary>
    /// Created once here; Attach hides it whenever a different chart comes in.
    /// </summary>
    private readonly DrawingEditBar _editBar;

    public ChartControl()
    {
        // Focusable lets the Focus call in OnMouseDown route keys to OnKeyDown; the null style
        // drops the focus rectangle, and clipping keeps drawing inside the element.
        Focusable = true;
        FocusVisualStyle = null;
        ClipToBounds = true;
        InitRendering();
        // The bar's properties action opens the same dialog as the drawing menu, and its templates
        // reuse TemplateMenu.
        _editBar = new DrawingEditBar(this) { Properties = (chart, id) => _ = EditDrawingAsync(chart, id), Templates = TemplateMenu };
        DataContextChanged += (_, e) => Attach(e.NewValue as ChartViewModel);
        // Unsubscribing before subscribing means a control loaded more than once after one Attach
        // still holds each handler only once.
        Loaded += (_, _) =>
        {
            if (_vm is null) return;
            _vm.Invalidated -= Invalidate;
            _vm.Invalidated += Invalidate;
            _vm.PropertyChanged -= OnChartChanged;
            _vm.PropertyChanged += OnChartChanged;
            Invalidate();
        };
        // Dropping the handlers on unload stops the view-model from invalidating a control that is
        // off screen; Loaded adds them back.
        Unloaded += (_, _) => { if (_vm is not null) { _vm.Invalidated -= Invalidate; _vm.PropertyChanged -= OnChartChanged; } };
    }

    /// <summary>Another tool ends the drawing still being placed, so the next click starts afresh.</summary>
    private void OnChartChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only a change of Tool aborts the gesture; other property changes are ignored here.
        if (e.PropertyName == nameof(ChartViewModel.Tool)) Interaction?.AbortGesture();
    }

    /// <summary>The chart shown.</summary>
    public ChartViewModel? Chart => _vm;

    /// <summary>The chart shown, under the name the workspace knows it by.</summary>
    public ChartViewModel? ActiveChart => _vm;

    /// <summary>What was drawn last: the frame the pointer's questions are answered from.</summary>
    public ChartFrame? LastFrame { get; private set; }

    /// <summary>
    /// Rebuilt on every Attach. It reads LastFrame through a delegate, so it always sees the newest
    /// frame rather than the one present when it was made.
    /// </summary>
    public ChartInteraction? Interaction { get; private set; }

    /// <summary>The menu opened last.</summary>
    public ContextMenu? LastMenu { get; private set; }

    private void Attach(ChartViewModel? vm)
    {
        // The old view-model is unhooked first so it can no longer invalidate this control.
        if (_vm is not null) { _vm.Invalidated -= Invalidate; _vm.PropertyChanged -= OnChartChanged; }
        _vm = vm;
        // Cleared so hit tests cannot use the previous chart's shapes before the new chart has
        // been drawn.
        LastFrame = null;
        _editBar.Hide();
        Interaction = vm is null ? null : new ChartInteraction(vm, () => LastFrame);
        if (vm is null) return;
        vm.Invalidated += Invalidate;
        vm.PropertyChanged += OnChartChanged;
        Invalidate();
    }

    /// <summary>The chart as a PNG picture, as it is on screen; null before it has a size.</summary>
    public byte[]? Picture()
    {
        if (ActualWidth < 1 || ActualHeight < 1) return null;
        Render();
        var dpi = VisualTreeHelper.GetDpi(this);
        // The pixel size is the layout size times the DPI scale, rounded up: 800.5 wide at scale
        // 1.5 gives 1200.75, so 1201 pixels. Passing the screen's DPI keeps the picture the size
        // it appears on screen.
        var bitmap = new RenderTargetBitmap((int)Math.Ceiling(ActualWidth * dpi.DpiScaleX), (int)Math.Ceiling(ActualHeight * dpi.DpiScaleY),
            dpi.PixelsPerInchX, dpi.PixelsPerInchY, PixelFormats.Pbgra32);
        bitmap.Render(this);
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using var stream = new MemoryStream();
        encoder.Save(stream);
        return stream.ToArray();
    }

    // ---- mouse ------------------------------------------------------------------------------

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        base.OnMouseDown(e);
        // Without a chart or an interaction the press is left unhandled.
        if (_vm is not { } vm || Interaction is not { } input) return;
        Focus();
        // Pressing a chart makes it the main window's active chart.
        AppHost.Main.ActiveChart = vm;
        e.Handled = true;
        var point = e.GetPosition(this);
        TakeModifiers(input);
        var button = e.ChangedButton switch
        {
            MouseButton.Middle => PointerButton.Middle,
            MouseButton.Right => PointerButton.Right,
            _ => PointerButton.Left,
        };
        // The cross beside a position's or order's label closes it.
        if (button == PointerButton.Left && CloseBoxAt(point) is { } closing)
        {
            // A position's entry line is closed and any other closable line is cancelled as an
            // order. The task is not awaited, and the press goes no further.
            _ = closing.Target == LineTarget.PositionEntry
                ? AppHost.Main.Toolbox.CloseFromChartAsync(closing.Id)
                : AppHost.Main.Toolbox.CancelFromChartAsync(closing.Id);
            return;
        }
        var result = input.Press(point, button, e.ClickCount);
        // Capture keeps moves and the release coming here while dragging or panning with the
        // middle button, even outside the element; OnMouseUp releases it.
        if (input.IsDragging || button == PointerButton.Middle) CaptureMouse();
        // For EditLine, any target other than a position's entry, stop or take-profit line counts
        // as an order, which is what the first argument tells ModifyFromChartAsync.
        if (result == PressResult.EditDrawing && input.PressedDrawing is { } id)
            // After the button is up, so the dialog's own mouse is not the chart's.
            Dispatcher.BeginInvoke(() => _ = EditDrawingAsync(vm, id));
        else if (result == PressResult.EditLine && LastFrame is { } frame && ChartInteraction.HitLevel(frame, point) is { } line)
            _ = AppHost.Main.Toolbox.ModifyFromChartAsync(line.Target is not (LineTarget.PositionEntry or LineTarget.PositionSl or LineTarget.PositionTp), line.Id);
    }

    /// <summary>
    /// async void because the release handlers return tasks that are awaited here.
    /// </summary>
    protected override async void OnMouseUp(MouseButtonEventArgs e)
    {
        base.OnMouseUp(e);
        if (_vm is null || Interaction is not { } input) return;
        e.Handled = true;
        var point = e.GetPosition(this);
        switch (e.ChangedButton)
        {
            case MouseButton.Right:
                OpenMenu(e, point);
                break;
            case MouseButton.Middle:
                // The release is started before capture is dropped and awaited only afterwards, so
                // capture ends at once however long the release takes.
                var middle = input.ReleaseAsync(point, PointerButton.Middle);
                ReleaseMouseCapture();
                await middle;
                break;
            default:
                var left = input.ReleaseAsync(point, PointerButton.Left);
                ReleaseMouseCapture();
                await left;
                break;
        }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (_vm is not { } vm || Interaction is not { } input) return;
        var point = e.GetPosition(this);
        TakeModifiers(input);
        input.Move(point);
        // The cursor is left as it is during a drag and is a cross while a tool is armed.
        // Otherwise it shows a vertical resize over the price axis or a trade line, and a
        // horizontal one over the time axis.
        Cursor = input.IsDragging ? Cursor
            : vm.Tool is not null ? Cursors.Cross
            : input.AreaAt(point) switch
            {
                ChartArea.PriceAxis => Cursors.SizeNS,
                ChartArea.TimeAxis => Cursors.SizeWE,
                _ => input.IsOverLine(point) ? Cursors.SizeNS : Cursors.Arrow,
            };
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        base.OnMouseLeave(e);
        Interaction?.Leave();
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        base.OnMouseWheel(e);
        if (Interaction is not { } input) return;
        e.Handled = true;
        // A standard wheel notch is 120, so one notch arrives as 1.0 and a finer wheel's half step
        // as 0.5.
        input.Wheel(e.Delta / 120.0, Keyboard.Modifiers.HasFlag(ModifierKeys.Control), Keyboard.Modifiers.HasFlag(ModifierKeys.Shift));
    }

    /// <summary>
    /// Called before each press, move and key, and again on key up, so the interaction sees Ctrl
    /// and Shift as they are at that moment.
    /// </summary>
    private static void TakeModifiers(ChartInteraction input)
    {
        input.Ctrl = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
        input.Shift = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
    }

    /// <summary>The closable line whose label's cross is under the point.</summary>
    private LevelShape? CloseBoxAt(Point point)
    {
        if (LastFrame is not { } frame) return null;
        // spots is indexed in step with frame.Levels below, one spot per level.
        var spots = ChartLabels.LevelLabelSpots(frame, true);
        for (var i = 0; i < frame.Levels.Count; i++)
        {
            var level = frame.Levels[i];
            // Only labelled, closable levels have a box. It sits in from the plot's right edge by
            // the label's shift, at the label's height, and the first level whose box contains the
            // point wins.
            if (level.Label is { Length: > 0 } && ChartFrameBuilder.IsClosable(level)
                && ChartFrameBuilder.CloseBox(frame.PlotWidth - spots[i].Shift, spots[i].Y).Contains(point))
                return level;
        }
        return null;
    }

    // ---- keys -------------------------------------------------------------------------------

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (_vm is not { } vm || Interaction is not { } input || e.Handled) return;
        TakeModifiers(input);
        // Here Ctrl must be the only modifier, so Ctrl+Shift+Z is not undo, while TakeModifiers
        // counts Ctrl whatever else is held.
        var ctrl = Keyboard.Modifiers == ModifierKeys.Control;
        // Alt+key arms a drawing tool; the key itself then comes as the system key.
        if (e.Key == Key.System && Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
        {
            // An Alt key with no tool stays unhandled but still returns, so it never reaches the
            // ordinary key handling.
            if (ToolKeys.Tool(e.SystemKey, Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) is { } tool)
            {
                vm.Tool = tool;
                e.Handled = true;
            }
            return;
        }
        // Marked handled up front; the default case clears it so other keys bubble on.
        e.Handled = true;
        switch (e.Key)
        {
            case Key.Escape: input.CancelTool(); break;
            case Key.Enter: input.FinishDrawing(); break;
            case Key.Delete: vm.DeleteSelectedDrawing(); break;
            case Key.Back: vm.DeleteLastDrawing(); break;
            case Key.Z when ctrl: vm.Undo(); break;
            case Key.Y when ctrl: vm.Redo(); break;
            case Key.C when ctrl: vm.CopySelectedDrawing(); break;
            case Key.V when ctrl: vm.PasteDrawing(); break;
            // Positive counts scroll back in time, the same sign PageUp uses.
            case Key.Left: vm.Scroll(1); break;
            case Key.Right: vm.Scroll(-1); break;
            // A screen's worth of bars back or forward; F12 steps one bar forward, Shift+F12 one back.
            case Key.PageUp: vm.Scroll(vm.PlotWidth / vm.BarSpacing); break;
            // Both page keys scroll PlotWidth / BarSpacing bars: an 800-wide plot at 8 per bar
            // moves 100 bars.
            case Key.PageDown: vm.Scroll(-vm.PlotWidth / vm.BarSpacing); break;
            case Key.F12: vm.Scroll(Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? 1 : -1); break;
            case Key.Home: vm.ScrollToStart(); break;
            case Key.End: vm.ScrollToEnd(); break;
            // The two zoom factors are reciprocals (1.25 × 0.8 = 1), so one step in and one step
            // out cancel.
            case Key.Add or Key.OemPlus: vm.Zoom(1.25); break;
            case Key.Subtract or Key.OemMinus: vm.Zoom(0.8); break;
            default: e.Handled = false; break;
        }
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        base.OnKeyUp(e);
        // Refreshes modifiers on release, so letting go of Ctrl or Shift takes effect before the
        // next mouse move.
        if (Interaction is { } input) TakeModifiers(input);
    }

    // ---- menus ------------------------------------------------------------------------------

    /// <summary>The right button is up: the menu of the drawing, the trade line, the price or the chart under
    /// the pointer.</summary>
    private void OpenMenu(MouseButtonEventArgs e, Point point)
    {
        // Every menu choice depends on the last frame; with nothing drawn yet, no menu opens.
        if (_vm is not { } vm || Interaction is not { } input || LastFrame is not { } frame) return;
        ContextMenu menu;
        // Order of precedence: the pressed drawing, then a trade line, then a price in the main
        // pane, then the chart. The price is the mapper's value over 10^digits, so 123456 with 5
        // digits becomes 1.23456; 5 digits is the fallback without a symbol.
        if (input.PressedDrawing is not null)
            menu = BuildDrawingMenu(e);
        else if (ChartInteraction.HitLevel(frame, point) is { } level && Hit(vm, level) is { } hit)
            menu = BuildPositionLineMenu(hit);
        else if (frame.Mapper is { } mapper && input.AreaAt(point) == ChartArea.Plot && point.Y <= mapper.MainHeight)
            menu = BuildPriceMenu(e, (double)mapper.PriceAt(point.Y) / Fixed.Pow10(vm.Symbol?.Digits ?? 5));
        else
            menu = BuildChartMenu(e);
        // The menu opens at the pointer.
        menu.PlacementTarget = this;
        menu.Placement = PlacementMode.MousePoint;
        menu.IsOpen = true;
    }

    /// <summary>The trade line a level stands for.</summary>
    private static LineHit? Hit(ChartViewModel vm, LevelShape level)
    {
        var session = vm.Session;
        var digits = vm.Symbol?.Digits ?? 5;
        double Price(long points) => (double)points / Fixed.Pow10(digits);
        // Only a position's entry, stop or take-profit level is looked up among positions; any
        // other id is tried as an order. Finding neither returns null, so OpenMenu falls through
        // to the price or chart menu.
        if (level.Target is LineTarget.PositionEntry or LineTarget.PositionSl or LineTarget.PositionTp
            && session.Positions.TryGetValue(level.Id, out var position))
            return new LineHit(LineKind.Position, position.Id, "#" + position.Id, Price(position.OpenPrice),
                position.Side == BelraTor.Contracts.Client.V1.Side.Buy ? 1 : -1, level.Label);
        if (session.Orders.TryGetValue(level.Id, out var order))
            return new LineHit(LineKind.Order, order.Id, "#" + order.Id, Price(order.Price),
                OrderRules.IsBuy(order.OrderType) ? 1 : -1, level.Label);
        return null;
    }

    private ContextMenu NewMenu()
    {
        // Every menu is built here, so each one follows the language's direction and uses Latin
        // digits, and LastMenu always names the newest.
        var menu = new ContextMenu { FlowDirection = Loc.IsRtl ? FlowDirection.RightToLeft : FlowDirection.LeftToRight };
        Dialogs.LatinDigits(menu);
        LastMenu = menu;
        return menu;
    }

    private static MenuItem Item(string key, Action action, bool isChecked = false, string? gesture = null) =>
        IconKit.Item(Loc.Get(key), null, action, gesture, isChecked);

    /// <summary>The chart's own menu: timeframe, chart type, indicators, what to show, the scale, a picture
    /// and the properties.</summary>
    public ContextMenu BuildChartMenu(MouseButtonEventArgs args)
    {
        var menu = NewMenu();
        AddChartItems(menu);
        return menu;
    }

    /// <summary>The menu at a price in the plot (the price in the symbol's units): pending orders and an
    /// alert there, a new order, then the chart's own menu.</summary>
    public ContextMenu BuildPriceMenu(MouseButtonEventArgs args, double price)
    {
        var menu = NewMenu();
        if (_vm is { Symbol: { } symbol } vm)
        {
            // The price goes back to integer points by rounding, so 1.2345599999 with 5 digits
            // gives exactly 123456.
            var points = (long)Math.Round(price * Fixed.Pow10(symbol.Digits));
            var text = Fixed.Price(points, symbol.Digits);
            // The pending-orders submenu is added only when the view-model offers some order type
            // at this price.
            var types = vm.PendingTypesAt(points);
            if (types.Count > 0)
            {
                var pending = IconKit.Item(Loc.Get("PendingHere"));
                foreach (var type in types)
                    pending.Items.Add(IconKit.Item($"{Loc.Get(type.ToString())} {text}", null,
                        () => AppHost.Main.OpenPendingTicket(symbol.Name, type, text)));
                menu.Items.Add(pending);
            }
            menu.Items.Add(Item("NewOrder", () => AppHost.Main.OpenTicket(symbol.Name), gesture: "F9"));
            // The alert is created at the rounded points, the same value the label shows.
            menu.Items.Add(IconKit.Item($"{Loc.Get("NewAlert")} {text}", null, () => _ = AppHost.Main.CreateAlertAsync(symbol, points)));
            menu.Items.Add(new Separator());
        }
        AddChartItems(menu);
        return menu;
    }

    private void AddChartItems(ContextMenu menu)
    {
        if (_vm is not { } vm) return;
        var timeframes = IconKit.Item(Loc.Get("Timeframes"));
        foreach (var timeframe in Timeframe.All)
        {
            var name = timeframe.Name;
            timeframes.Items.Add(IconKit.ValueItem(name, timeframe == vm.Timeframe, () => vm.SetTimeframe(name)));
        }
        var styles = IconKit.Item(Loc.Get("ChartTypeShort"));
        // Named one by one: the older names of the styles stand for the same values.
        foreach (var (style, key) in new[] { (ChartStyle.Candles, "Candles"), (ChartStyle.Bars, "Bars"), (ChartStyle.Line, "Line"),
            (ChartStyle.HeikinAshi, "HeikinAshi"), (ChartStyle.Area, "Area") })
            styles.Items.Add(IconKit.ValueItem(Loc.Get(key), style == vm.Style, () => vm.SetStyle(style)));
        menu.Items.Add(timeframes);
        menu.Items.Add(styles);
        menu.Items.Add(Item("Indicators", () => _ = AppHost.Main.EditIndicatorsAsync(vm), gesture: "Ctrl+I"));
        menu.Items.Add(new Separator());
        var view = vm.View;
        // Trade history, volumes, separators and shift flip the stored view flag; the ask line and
        // grid flip from the value the chart currently shows.
        menu.Items.Add(Item("ShowTradeHistory", () => vm.SetView(v => v.TradeHistory = !v.TradeHistory), view.TradeHistory));
        menu.Items.Add(Item("ShowAskLine", () => vm.SetView(v => v.AskLine = !vm.ShowAskLine), vm.ShowAskLine));
        menu.Items.Add(Item("ShowGrid", () => vm.SetView(v => v.Grid = !vm.ShowGrid), vm.ShowGrid, "Ctrl+G"));
        menu.Items.Add(Item("ShowVolumes", () => vm.SetView(v => v.Volumes = !v.Volumes), view.Volumes));
        menu.Items.Add(Item("PeriodSeparators", () => vm.SetView(v => v.PeriodSeparators = !v.PeriodSeparators), view.PeriodSeparators));
        menu.Items.Add(Item("ChartShift", () => vm.SetView(v => v.ChartShift = !v.ChartShift), view.ChartShift));
        // When on, the item turns auto scroll off; when off, it scrolls to the end.
        menu.Items.Add(Item("AutoScroll", () => { if (vm.AutoScroll) vm.AutoScroll = false; else vm.ScrollToEnd(); }, vm.AutoScroll));
        menu.Items.Add(new Separator());
        menu.Items.Add(Item("ResetScale", vm.ResetScale));
        menu.Items.Add(Item("SavePicture", SavePicture));
        // The active chart is set before the command runs, so the command acts on this chart.
        menu.Items.Add(Item("ChartProperties", () =>
        {
            AppHost.Main.ActiveChart = vm;
            AppHost.Main.ChartPropertiesCommand.Execute(null);
        }, gesture: "F8"));
    }

    /// <summary>Asks where to and saves the chart as a PNG picture.</summary>
    private void SavePicture()
    {
        if (_vm is not { } vm || Picture() is not { } picture) return;
        // The suggested name joins the layout's symbol, the timeframe and the local time to the
        // second.
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            FileName = $"{vm.Layout.Symbol}-{vm.Timeframe.Name}-{DateTime.Now:yyyyMMdd-HHmmss}.png",
            Filter = "PNG|*.png",
            DefaultExt = ".png",
        };
        // ShowDialog returns a nullable bool; only true writes the file.
        if (dialog.ShowDialog(Window.GetWindow(this)) == true) File.WriteAllBytes(dialog.FileName, picture);
    }

    /// <summary>The menu of the drawing pressed, or else of the selected one.</summary>
    public ContextMenu BuildDrawingMenu(MouseButtonEventArgs args)
    {
        var menu = NewMenu();
        // The drawing under the press comes first, then the selected one; if neither exists in the
        // chart, an empty menu is returned.
        var id = Interaction?.PressedDrawing ?? _vm?.SelectedDrawingId;
        if (_vm is not { } vm || vm.Drawings.FirstOrDefault(x => x.Id == id) is not { } d) return menu;
        // Read once while the menu is built; it picks the Lock or Unlock label and disables
        // Delete.
        var locked = vm.IsLocked(d);
        menu.Items.Add(IconKit.Heading(DrawingPropertiesDialog.Name(d), "ico:Trend"));
        menu.Items.Add(Item("ObjectProperties", () => _ = EditDrawingAsync(vm, d.Id)));
        if (d.Kind is DrawingKind.LongPosition or DrawingKind.ShortPosition)
        {
            menu.Items.Add(Item("Position_Place", () => _ = vm.PlacePositionAsync(d.Id)));
            menu.Items.Add(Item("Position_Reverse", () => vm.ReversePosition(d.Id)));
        }
        menu.Items.Add(TemplateMenu(vm, d));
        var visibility = IconKit.Item(Loc.Get("VisibilityMenu"));
        // Each pair maps a text key to the visibility mode string passed to SetDrawingVisibility.
        foreach (var (key, mode) in new[] { ("VisibleAllTimeframes", "All"), ("VisibleThisTimeframe", "This"), ("VisibleBelow", "Below"), ("VisibleAbove", "Above") })
            visibility.Items.Add(Item(key, () => vm.SetDrawingVisibility(d.Id, mode)));
        menu.Items.Add(visibility);
        menu.Items.Add(new Separator());
        menu.Items.Add(Item(locked ? "Unlock" : "Lock", () => vm.SetLocked(d.Id, !d.Locked)));
        menu.Items.Add(Item("Clone", () => vm.CloneDrawing(d.Id)));
        // The drawing is selected first because copying works on the selection.
        menu.Items.Add(Item("Copy", () => { vm.SelectedDrawingId = d.Id; vm.CopySelectedDrawing(); }, gesture: "Ctrl+C"));
        menu.Items.Add(Item("UndoDrawing", () => vm.Undo(), gesture: "Ctrl+Z"));
        var delete = Item("DeleteObject", () => vm.DeleteDrawing(d.Id), gesture: "Del");
        delete.IsEnabled = !locked;
        menu.Items.Add(delete);
        return menu;
    }

    /// <summary>A drawing's templates: save its look as the default or a named template, apply one, reset
    /// the look to the catalog's, delete one.</summary>
    private MenuItem TemplateMenu(ChartViewModel vm, DrawingObject d)
    {
        var menu = IconKit.Item(Loc.Get("Templates"));
        menu.Items.Add(Item("SaveAsDefault", () => vm.SaveDrawingDefault(d.Id)));
        menu.Items.Add(Item("SaveDrawingTemplate", async () =>
        {
            if (await Dialogs.PromptAsync(Loc.Get("SaveDrawingTemplate"), Loc.Get("TemplateName"), string.Empty) is { } name)
                vm.SaveDrawingTemplate(d.Id, name);
        }));
        // Listed once, so both submenus show the same templates in the same order.
        var named = vm.DrawingTemplatesOf(d.Kind).ToList();
        if (named.Count > 0)
        {
            var apply = IconKit.Item(Loc.Get("ApplyTemplate"));
            var remove = IconKit.Item(Loc.Get("DeleteTemplate"));
            foreach (var template in named)
            {
                apply.Items.Add(IconKit.Item(template.Name, null, () => vm.ApplyDrawingTemplate(d.Id, template)));
                // Each pass of the loop has its own template variable, so every item acts on its
                // own template.
                remove.Items.Add(IconKit.Item(template.Name, null, () => vm.DeleteDrawingTemplate(d.Kind, template.Name)));
            }
            menu.Items.Add(apply);
            menu.Items.Add(remove);
        }
        menu.Items.Add(Item("ResetStyle", () => vm.ResetDrawingStyle(d.Id, ThemeKit.IsLight)));
        return menu;
    }

    /// <summary>The menu of a position's or pending order's line.</summary>
    public ContextMenu BuildPositionLineMenu(LineHit hit)
    {
        var menu = NewMenu();
        var toolbox = AppHost.Main.Toolbox;
        // The heading uses the line's label when there is one, otherwise "#id".
        menu.Items.Add(IconKit.Heading(hit.Label ?? hit.Key, hit.Kind == LineKind.Position ? "\uE9D2" : "ico:Pending"));
        if (hit.Kind == LineKind.Position)
        {
            menu.Items.Add(Item("ClosePosition", () => _ = toolbox.CloseFromChartAsync(hit.Id)));
            menu.Items.Add(Item("ClosePartial", () => _ = toolbox.PartialFromChartAsync(hit.Id)));
            menu.Items.Add(Item("Modify", () => _ = toolbox.ModifyFromChartAsync(false, hit.Id)));
            menu.Items.Add(new Separator());
            menu.Items.Add(Item("RemoveSl", () => _ = toolbox.SetStopsFromChartAsync(hit.Id, "nosl")));
            menu.Items.Add(Item("RemoveTp", () => _ = toolbox.SetStopsFromChartAsync(hit.Id, "notp")));
            menu.Items.Add(Item("Breakeven", () => _ = toolbox.SetStopsFromChartAsync(hit.Id, "breakeven")));
            var trailing = IconKit.Item(Loc.Get("TrailingStop"));
            var current = AppHost.Main.TrailingPoints(hit.Id);
            // Trailing distances are in points, with 0 meaning none; the item equal to the current
            // setting is checked.
            foreach (var points in new long[] { 0, 100, 150, 200, 300, 500, 1000 })
                trailing.Items.Add(IconKit.ValueItem(points == 0 ? Loc.Get("NoneDefault") : Fixed.Points(points), points == current,
                    () => AppHost.Main.SetTrailing(hit.Id, points)));
            menu.Items.Add(trailing);
        }
        else
        {
            menu.Items.Add(Item("Modify", () => _ = toolbox.ModifyFromChartAsync(true, hit.Id)));
            menu.Items.Add(Item("CancelOrder", () => _ = toolbox.CancelFromChartAsync(hit.Id)));
        }
        return menu;
    }

    /// <summary>Opens a drawing's properties; what they change is drawn.</summary>
    private static async Task EditDrawingAsync(ChartViewModel vm, string id)
    {
        // The drawing may be gone by the time this runs, as with the deferred call from
        // OnMouseDown; then nothing opens. The chart redraws only when the dialog returns true.
        if (vm.Drawings.FirstOrDefault(d => d.Id == id) is not { } drawing) return;
        if (await DrawingPropertiesDialog.ShowAsync(vm, drawing)) vm.Invalidate();
    }
}
