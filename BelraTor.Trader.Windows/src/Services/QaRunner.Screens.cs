using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Windows.Chart;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Views;
using BelraTor.Trader.Windows.ViewModels;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace BelraTor.Trader.Windows.Services;

/// <summary>
/// Walks the app's menus, opens every dialog, and puts the result on disk with
/// a text report of what’s wrong with it. Screenshots alone prove only that a
/// menu was opened; the report is what can be checked.
/// </summary>
public sealed partial class QaRunner
{
    /// <summary>
    /// Every screen and menu, audited, on a sample account with no server: a gold chart with a trend, a Fibonacci
    /// and a text, walked in every theme, then the icons once.
    /// </summary>
    private async Task ScreensAsync()
    {
        // The dialogs are opened to be seen, so none of them is answered for the user.
        Dialogs.AutoAnswer = null;
        AppHost.Window.WindowState = WindowState.Normal;
        AppHost.Window.Width = 1600;
        AppHost.Window.Height = 960;
        Main.TileCharts = false;
        Main.ShowMarketWatch = true;
        Main.ShowToolbox = true;
        Session.QaInject(new Envelope { SymbolList = new SymbolList { Symbols = { QaEuro, QaGold } } });
        Main.ShowTradeChart(QaGold.Name);
        var chart = Main.ActiveChart!;
        var bid = PrepareLoadChart(chart, QaGold.Name, 235_000, DateTimeOffset.UtcNow.ToUnixTimeSeconds(), new Random(7));
        var now = Session.ServerNowUs;
        Session.QaInject(new Envelope { QuoteBatch = new QuoteBatch { Quotes =
        {
            new Quote { SymbolId = QaGold.Id, Bid = bid, Ask = bid + 30, TsUs = now },
            new Quote { SymbolId = QaEuro.Id, Bid = 108_250, Ask = 108_262, TsUs = now },
        } } });
        // The account DialogsAsync reads: gold positions from #5001, then a second set whose buy limit is #6001.
        var snapshot = Snapshot();
        long id = 5000;
        Add(QaGold, bid, 10, ref snapshot, ref id, now);
        id = 5996;
        Add(QaGold, bid, 20, ref snapshot, ref id, now);
        Session.QaInject(new Envelope { AccountSnapshot = snapshot });
        Session.QaInject(new Envelope { AccountMetrics = new AccountMetrics { Balance = snapshot.Balance, Equity = snapshot.Balance, FreeMargin = snapshot.Balance } });
        var (early, last) = (chart.Series[chart.Series.Count - 60], chart.Series[^1]);
        var trend = new DrawingObject { Kind = DrawingKind.TrendLine, Time1 = early.Time, Price1 = early.Low, Time2 = last.Time, Price2 = last.High, Color = "#E6E8EB" };
        var fib = new DrawingObject { Kind = DrawingKind.FibRetracement, Time1 = early.Time, Price1 = early.High, Time2 = last.Time, Price2 = last.Low, Color = "#F5A623" };
        var text = new DrawingObject { Kind = DrawingKind.Text, Text = "BelraTor", Time1 = last.Time, Price1 = last.High, Color = "#4AA3EF" };
        chart.Drawings.AddRange([trend, fib, text]);
        chart.Invalidate();
        foreach (var theme in ThemeKit.Bases)
        {
            _theme = theme;
            Theme(theme);
            await Frames(6);
            await MenuBarAsync();
            await MenusAsync();
            await ChartMenusAsync(chart, trend);
            await PanelMenusAsync();
            await DialogsAsync(chart, trend, fib, text);
        }
        await IconsAsync();
    }

    /// <summary>
    /// The counter is incremented before use and padded to two digits, e.g. _screenNo 4 gives
    /// "-05-". Past 99 it grows to three digits.
    /// </summary>
    private string NextFile(string name) =>
        $"{Loc.Language}-{_theme}-{++_screenNo:00}-{name}.png";

    /// <summary>
    /// With no filters every name is wanted. Otherwise a case-insensitive prefix match is enough.
    /// </summary>
    static bool Want(string name) =>
        Only.Length == 0 || Only.Any(o => name.StartsWith(o, StringComparison.OrdinalIgnoreCase));

    /// <summary>The audit's judgement for the current window, captured and logged.</summary>
    private async Task ScreenWindow(string name, Window window)
    {
        // Filtered screens return before NextFile, so numbering counts only screens taken.
        if (!Want(name)) return;
        await Frames(3);
        // Duplicate problem strings are collapsed. The cast throws if the window's content is not
        // a FrameworkElement.
        var problems = UiAudit.Check((FrameworkElement)window.Content).Select(p => p.ToString()).Distinct().ToList();
        var file = NextFile(name);

        await ShotWindow(window, file);
        Record(name, file, problems);
    }

    /// <summary>Keep a screen and its problems. The documentation widgets — crops
    /// with a marker pointed at the control — are made from this same list
    /// afterwards, from the same pixels.</summary>
    private void Record(string name, string file, List<string> problems)
    {
        _screens.Add(new(name, _theme, Loc.Language, file, problems));
        // A screen passes only with no problems. Details list at most six, e.g. nine problems show
        // six and " (+3)".
        Step($"{Loc.Language} {_theme}: {name}", problems.Count == 0,
            problems.Count == 0 ? file : string.Join(" | ", problems.Take(6)) + (problems.Count > 6 ? $" (+{problems.Count - 6})" : string.Empty));
    }

    /// <summary>
    /// Opens a dialog, screenshots and audits it, optionally pokes it, closes
    /// it, and waits for it to go away — a dialog that fails to close stops the whole run at the next one.
    /// </summary>
    private async Task Modal(string name, Func<Task> open, Func<Window, Task>? inside = null)
    {
        if (!Want(name)) return;
        // The new dialog is whichever window is absent from this snapshot.
        var before = Application.Current.Windows.OfType<Window>().ToHashSet();
        // Posted as its own dispatcher operation, so a ShowDialog inside open blocks only that
        // operation and this method keeps polling. Unwrap yields the task of open itself.
        var task = Dispatcher.CurrentDispatcher.InvokeAsync(open).Task.Unwrap();
        Window? window = null;
        await Until(() => (window = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => !before.Contains(w))) is not null, 5000);

        if (window is null)
        {
            // task.Exception is set only if open has already faulted; otherwise the report says
            // "no window".
            Step($"{Loc.Language} {_theme}: {name} opens", false, task.Exception?.GetBaseException().Message ?? "no window");
            return;
        }

        try
        {
            await Frames(4);
            await ScreenWindow(name, window);
            if (inside is not null) await inside(window);
        }
        catch (Exception ex) { Step($"{Loc.Language} {_theme}: {name}", false, ex.Message); }
        finally
        {
            window.Close();
            // ShowDialog returns only after Close, so this waits for open to finish, but no longer
            // than 1500 ms.
            await Task.WhenAny(task, Task.Delay(1500));
            await Frames(2);
        }
    }

    /// <summary>
    /// Screenshots an open context menu AND each of its submenus, and reports
    /// on both. A WPF submenu is its own Popup with its own root visual.
    /// </summary>
    private async Task ScreenMenu(string name, ItemsControl menu)
    {
        // Template and layout are forced so ActualWidth and ActualHeight are current; a zero-size
        // element is not captured.
        menu.ApplyTemplate();
        menu.UpdateLayout();
        await ShotElement(menu is MenuItem top && Popup(top) is { } drop ? drop : menu, NextFile(name), $"{Loc.Language} {_theme}: {name}");

        foreach (var item in menu.Items.OfType<MenuItem>())
        {
            if (!item.HasItems) continue;
            item.IsSubmenuOpen = true;
            await Frames(3);
            var popup = Popup(item);
            if (popup is null) continue;
            await ShotElement(popup, NextFile($"{name}-{Safe(item)}"), $"{Loc.Language} {_theme}: {name} › {item.Header}");
            item.IsSubmenuOpen = false;
            await Frames(1);
        }
    }

    /// <summary>
    /// Keeps ASCII letters and digits, lowercased. Non-string headers, or headers with none, fall
    /// back to a hash, and string hashes differ between runs.
    /// </summary>
    private static string Safe(MenuItem item) =>
        new string((item.Header as string ?? "sub").Where(char.IsAsciiLetterOrDigit).ToArray()) is { Length: > 0 } s
            ? s.ToLowerInvariant()
            : $"sub{Math.Abs((item.Header as string ?? "sub").GetHashCode()) % 1000}";

    /// <summary>A submenu's own popup content — the PART_Popup Popup in its template.</summary>
    private static FrameworkElement? Popup(MenuItem item) =>
        item.Template?.FindName("PART_Popup", item) is Popup popup ? popup.Child as FrameworkElement : null;

    /// <summary>A single element on the app background, as a picture.</summary>
    private void ShotElement(FrameworkElement element, string name)
    {
        if (element.ActualWidth < 1 || element.ActualHeight < 1) return;
        var dpi = VisualTreeHelper.GetDpi(element);
        // Pixel size is scaled by the DPI and truncated, e.g. a 200-wide element at scale 1.5
        // gives 300 pixels.
        var bitmap = new RenderTargetBitmap((int)(element.ActualWidth * dpi.DpiScaleX), (int)(element.ActualHeight * dpi.DpiScaleY),
            dpi.PixelsPerInchX, dpi.PixelsPerInchY, PixelFormats.Pbgra32);
        var visual = new DrawingVisual();
        using (var context = visual.RenderOpen())
        {
            // The background is painted first so transparent areas of a popup show the app
            // background.
            context.DrawRectangle((Brush)Application.Current.FindResource("PanelAltBrush"), null, new(0, 0, element.ActualWidth, element.ActualHeight));
            // Drawn at its own size from the top-left corner, not at its offset in its parent.
            context.DrawRectangle(new VisualBrush(element) { ViewboxUnits = BrushMappingMode.Absolute, Viewbox = new(0, 0, element.ActualWidth, element.ActualHeight), Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top }, null, new(0, 0, element.ActualWidth, element.ActualHeight));
        }
        bitmap.Render(visual);
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using var stream = File.Create(Path.Combine(_dir, name));
        encoder.Save(stream);
    }

    /// <summary>Opens every top-level menu and walks its items.</summary>
    private async Task MenuBarAsync()
    {
        // Only top-level items directly under a Menu whose automation peer reports a menu item.
        var menus = Find<MenuItem>(AppHost.Window).Where(m => m.Parent is Menu)
            .Where(m => System.Windows.Automation.Peers.UIElementAutomationPeer.CreatePeerForElement(m)?.GetAutomationControlType() == System.Windows.Automation.Peers.AutomationControlType.MenuItem)
            .ToList();

        foreach (var menu in menus)
        {
            var title = menu.Header as string ?? $"menu{Math.Abs((menu.Header as string ?? "menu").GetHashCode()) % 1000}";
            var safe = new string(title.Where(char.IsAsciiLetterOrDigit).ToArray()).ToLowerInvariant();
            // Headers with no ASCII letters or digits get the hashed name.
            if (safe.Length == 0) safe = $"menu{Math.Abs((menu.Header as string ?? "menu").GetHashCode()) % 1000}";

            // The submenu is opened so its items exist before it is shot.
            menu.IsSubmenuOpen = true;
            await Frames(3);
            await ScreenMenu($"menu-{safe}", menu);
            menu.IsSubmenuOpen = false;
            await Frames(1);
        }
    }

    /// <summary>
    /// Every menu and flyout reachable from the open chart: the chart menus, the
    /// chart window's own toolbar buttons (which raise a Click and have the code
    /// behind build their own menus at run time), the divider strip of the
    /// chart workspace, and the small edit button on a selected drawing.
    /// </summary>
    private async Task ChartMenusAsync(ChartViewModel chart, DrawingObject trend)
    {
        var control = Find<ChartControl>(AppHost.Window).FirstOrDefault(c => ReferenceEquals(c.ActiveChart, chart));
        if (control is null) { Step("the chart is on screen", false, "no chart control"); return; }

        await Try("chart-menu-above", () => control.BuildChartMenu(new MouseButtonEventArgs(null!, 0, MouseButton.Right) { RoutedEvent = ContextMenuService.ContextMenuOpeningEvent }));
        await Try("chart-menu-below", () => control.BuildPriceMenu(new MouseButtonEventArgs(null!, 0, MouseButton.Right) { RoutedEvent = ContextMenuService.ContextMenuOpeningEvent }, price: 1.0850));
        await Try("drawing-menu", () => control.BuildDrawingMenu(new MouseButtonEventArgs(null!, 0, MouseButton.Right) { RoutedEvent = ContextMenuService.ContextMenuOpeningEvent }));
        await Try("position-line-menu", () => control.BuildPositionLineMenu(new ChartControl.LineHit(Chart.LineKind.Position, 0, "New_1", 1.0855, Side: 1)));
        await Try("order-line-menu", () => control.BuildPositionLineMenu(new ChartControl.LineHit(Chart.LineKind.Order, 0, "broker-7777", 1.0862, Side: -1, Label: "Sell Limit 7777")));

        // Chart window buttons whose menu is assembled in code.
        var host = Find<ChartHost>(AppHost.Window).FirstOrDefault(h => ReferenceEquals(h.ActiveChart, chart));
        if (host is not null)
        {
            // Buttons are matched by their tooltip in the current language.
            foreach (var (name, tip) in new[] { ("symbol-list", "ChooseSymbol"), ("period-list", "Timeframes") })
                if (Find<Button>(host).FirstOrDefault(b => Equals(b.ToolTip, Loc.Get(tip))) is { } b)
                {
                    // Cleared so that a click which opens no menu does not report the previous one
                    // again.
                    _lastOpenedMenu = null;
                    b.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    await Frames(3);
                    await Try(name, () => _lastOpenedMenu);
                }

            foreach (var (name, method) in new[] { ("quick-panel-menu", "OnQuickMenu"), ("volume-presets", "OnVolumePresets") })
            {
                _lastOpenedMenu = null;
                // ContextMenuEventArgs has no public constructor, and the handlers are private and
                // looked up by name. If a method is missing, nothing is invoked and Try gets null.
                var args = (ContextMenuEventArgs)Activator.CreateInstance(typeof(ContextMenuEventArgs),
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, [host, true], null)!;
                typeof(ChartHost).GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    ?.Invoke(host, [host, args]);
                await Frames(3);
                await Try(name, () => _lastOpenedMenu);
            }
        }

        // The divider strip: its tool buttons and the magnet.
        if (AppHost.Window.FindName("DrawStrip") is Panel strip)
        {
            // The list is taken up front because clicks change the visual tree. The magnet has no
            // string Tag and is found by its tooltip.
            foreach (var button in Find<Button>(strip).Where(b => b.IsVisible && (b.Tag is string || Equals(b.ToolTip, Loc.Get("MagnetMenuTip")))).ToList())
            {
                _lastOpenedMenu = null;
                button.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                await Frames(3);
                await Try("draw-" + (button.Tag as string ?? "magnet").ToLowerInvariant(), () => _lastOpenedMenu);
            }
        }

        // The edit button appears over a selected drawing.
        chart.SelectedDrawingId = trend.Id;
        // The chart is redrawn so the edit button for the selection appears.
        chart.Invalidate();
        await Frames(4);
        foreach (var button in Find<Button>(AppHost.Window).Where(b => b.IsVisible && Equals(b.Tag, "edit-menu")).ToList())
        {
            _lastOpenedMenu = null;
            button.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            await Frames(3);
            // _screenNo keeps the names of several edit buttons distinct.
            await Try($"edit-bar-{_screenNo}", () => _lastOpenedMenu);
        }

        // Selection is cleared to leave the chart as it was.
        chart.SelectedDrawingId = null;
        chart.Invalidate();
        await Frames(2);
    }

    /// <summary>
    /// Every context menu on a visible element, and every tab of the tool box.
    /// </summary>
    private async Task PanelMenusAsync()
    {
        // Snapshot before opening menus, which adds elements to the tree.
        foreach (var owner in Find<FrameworkElement>(AppHost.Window).Where(e => e.ContextMenu is not null && e.IsVisible).ToList())
        {
            var menu = owner.ContextMenu!;
            // Placed against its owner, as a right-click would.
            menu.PlacementTarget = owner;
            menu.IsOpen = true;
            await Frames(3);
            await ScreenMenu($"panel-{owner.GetType().Name.ToLowerInvariant()}-{(string.IsNullOrEmpty(owner.Name) ? "menu" : owner.Name.ToLowerInvariant())}", menu);
            menu.IsOpen = false;
            await Frames(1);
        }

        // The tool box, tab by tab.
        var tabs = Find<TabControl>(AppHost.Window).FirstOrDefault(t => t.Items.Count >= 4);
        // The tool box is taken to be the first TabControl with at least four tabs.
        if (tabs is not null)
        {
            for (var i = 0; i < tabs.Items.Count; i++)
            {
                tabs.SelectedIndex = i;
                await Frames(4);
                await ScreenWindow($"toolbox-tab-{i}", AppHost.Window);
            }
            // Leaves the tool box on its first tab.
            tabs.SelectedIndex = 0;
        }
    }
}
