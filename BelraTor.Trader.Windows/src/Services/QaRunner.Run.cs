using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Windows.Chart;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.ViewModels;
using BelraTor.Trader.Windows.Views;

namespace BelraTor.Trader.Windows.Services;

/// <summary>
/// The self-test's start: the options of this run, the scenario they ask for, and the report at the end.
/// </summary>
public sealed partial class QaRunner
{
    // The UAT run's symbols and the latency of each of its orders, which the order helpers in QaRunner.UatOrders.cs add to.
    private List<SymbolInfo> symbols = [];
    private List<(string Label, int Ms, long Shown)> latencies = [];

    public QaRunner(StartOptions options)
    {
        Options = options;
        _dir = options.QaDir!;
        // The toolbar buttons build their menus as they open them; the last one opened is the one a step looks at.
        EventManager.RegisterClassHandler(typeof(ContextMenu), ContextMenu.OpenedEvent,
            new RoutedEventHandler((sender, _) => _lastOpenedMenu = (ContextMenu)sender));
    }

    private static TradingSession Session => AppHost.Session;

    private static MainViewModel Main => AppHost.Main;

    /// <summary>
    /// Runs the scenario of the first switch set, in the order the report names them (none: the tour), writes the
    /// report and closes the app. A question the app asks is answered yes and kept, so a step can count them.
    /// </summary>
    public async Task RunAsync()
    {
        System.IO.Directory.CreateDirectory(_dir);
        Dialogs.AutoAnswer = question =>
        {
            _questions.Add(question);
            return true;
        };
        try
        {
            await (Options switch
            {
                { Screens: true } => ScreensAsync(),
                { Signals: true } => SignalsAsync(),
                { Sessions: true } => SessionsAsync(),
                { AlgoImport: true } => AlgoImportAsync(),
                { Bars: true } => BarsAsync(),
                { Drawings: true } => DrawingsAsync(),
                { Chart: true } => ChartAsync(),
                { Reopen: true } => ReopenAsync(),
                { Demo: true } => DemoAsync(),
                { Directory: true } => DirectoryAsync(),
                { Algo: true } => AlgoAsync(),
                { Brand: true } => BrandAsync(),
                { Ux: true } => UxAsync(),
                { Orders: true } => OrdersAsync(),
                { Security: true } => SecurityAsync(),
                { Audit: true } => AuditAsync(),
                { Market: true } => MarketAsync(),
                { Uat: true } => UatAsync(),
                _ => TourAsync(),
            });
        }
        finally
        {
            WriteReport();
            AppHost.Shutdown();
        }
    }

    /// <summary>A price of the orders run's symbol, EURUSD, in its five digits.</summary>
    private static string P(long price) => Fixed.Price(price, 5);

    /// <summary>The symbol's quote now.</summary>
    private static Quote Q(int symbolId) => Session.Quotes[symbolId];

    /// <summary>The first element of the type with this name under the root, user controls and templates included.</summary>
    private static T? FindNamed<T>(DependencyObject root, string name) where T : FrameworkElement =>
        Find<T>(root).FirstOrDefault(element => element.Name == name);

    /// <summary>
    /// A menu built in code: opened, audited and shot with every level under it, then closed. A menu that cannot be
    /// built is a failed step with the reason.
    /// </summary>
    private async Task Try(string name, Func<object?> build)
    {
        if (!Want(name)) return;
        ItemsControl? menu;
        try { menu = build() as ItemsControl; }
        catch (Exception ex)
        {
            Step($"{Loc.Language} {_theme}: {name}", false, ex.Message);
            return;
        }
        if (menu is ContextMenu { IsOpen: false } closed) closed.IsOpen = true;
        await PopupAndSubmenus(name, menu!);
        if (menu is ContextMenu open) open.IsOpen = false;
    }

    /// <summary>A menu level as a picture, and what the audit finds in it as a step of its own.</summary>
    private async Task ShotElement(FrameworkElement element, string file, string step)
    {
        await Frames(1);
        ShotElement(element, file);
        var problems = (element is ItemsControl items ? UiAudit.CheckMenu(items) : []).Concat(UiAudit.Check(element)).Distinct().ToList();
        Step(step, problems.Count == 0, problems.Count == 0 ? file : string.Join(" | ", problems));
    }

    /// <summary>
    /// The main window as the screen shows it, with every open menu over it. A menu is a popup of its own, which a
    /// picture of the window's content leaves out, so this copies the screen over the window and the popups.
    /// </summary>
    private async Task ShotWithMenu(ContextMenu menu, string name)
    {
        const int SrcCopy = 0x00CC0020, CaptureBlt = 0x40000000;
        await Frames(3);
        var window = AppHost.Window!;
        // Screen points are device pixels, the unit the copy takes.
        var area = new Rect(window.PointToScreen(new Point(0, 0)), window.PointToScreen(new Point(window.ActualWidth, window.ActualHeight)));
        foreach (var source in PresentationSource.CurrentSources.OfType<HwndSource>())
            if (source.RootVisual is FrameworkElement { IsVisible: true } root and not Window)
                area.Union(new Rect(root.PointToScreen(new Point(0, 0)), root.PointToScreen(new Point(root.ActualWidth, root.ActualHeight))));
        if (menu.IsOpen && menu.ActualWidth > 0)
            area.Union(new Rect(menu.PointToScreen(new Point(0, 0)), menu.PointToScreen(new Point(menu.ActualWidth, menu.ActualHeight))));
        int width = (int)area.Width, height = (int)area.Height;
        var screen = GetDC(0);
        var memory = CreateCompatibleDC(screen);
        var bitmap = CreateCompatibleBitmap(screen, width, height);
        var old = SelectObject(memory, bitmap);
        // CaptureBlt takes in the layered windows, which is what WPF's popups are.
        BitBlt(memory, 0, 0, width, height, screen, (int)area.X, (int)area.Y, SrcCopy | CaptureBlt);
        SelectObject(memory, old);
        var picture = Imaging.CreateBitmapSourceFromHBitmap(bitmap, 0, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        DeleteObject(bitmap);
        DeleteDC(memory);
        ReleaseDC(0, screen);
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(picture));
        using var stream = File.Create(Path.Combine(_dir, name));
        encoder.Save(stream);
    }

    /// <summary>
    /// Every tool of the drawing catalog put on the live chart through the chart's own pointer handling, one group at
    /// a time on an empty chart, each tool in a slot of its own; each drawing must then be drawn where the pointer
    /// finds it.
    /// </summary>
    private async Task CatalogOnLiveDataAsync(ChartViewModel chart)
    {
        var control = Find<ChartControl>(AppHost.Window!).FirstOrDefault(c => ReferenceEquals(c.ActiveChart, chart));
        if (control?.LastFrame?.Mapper is null)
        {
            Step("the drawing tools on live prices", false, "no chart control");
            return;
        }
        var placed = 0;
        foreach (var (group, kinds) in DrawingCatalog.Groups)
        {
            chart.DeleteAllDrawings();
            await Frames(3);
            for (var k = 0; k < kinds.Length; k++)
            {
                // The plot from 0.05 to 0.95 is split into one slot per tool, with a 0.02 gap.
                var (left, right) = (0.05 + 0.9 * k / kinds.Length, 0.05 + 0.9 * (k + 1) / kinds.Length - 0.02);
                var points = Enumerable.Range(0, Math.Max(2, DrawingCatalog.Anchors(kinds[k])))
                    .Select(i => AnchorPoint(chart, control, kinds[k], left, right, i)).ToArray();
                await Place(chart, control.Interaction, kinds[k], points);
                placed++;
            }
            await Frames(4);
            var lost = chart.Drawings.Where(d => !IsHittable(control, d)).Select(d => d.Kind.ToString()).ToList();
            Step(Loc.Get("DrawGroup_" + group) + ": every tool drawn on live prices and found by the pointer",
                chart.Drawings.Count == kinds.Length && lost.Count == 0,
                $"{chart.Drawings.Count} of {kinds.Length} placed" + (lost.Count > 0 ? "; not found: " + string.Join(", ", lost) : string.Empty));
        }
        _numbers["catalog_tools_placed"] = placed;
    }
}
