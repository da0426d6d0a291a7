using System.Windows;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using System.Windows.Controls;
using BelraTor.Trader.Windows.ViewModels;
using BelraTor.Trader.Windows.Views;

namespace BelraTor.Trader.Windows.Services;

/// <summary>
/// The self-test's start: the options of this run, the scenario they ask for, and the report at the end.
/// </summary>
public sealed partial class QaRunner
{
    // The UAT run's symbols and the latency of each of its orders, which QaRunner.9's order helpers add to.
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
            // Screens, bars, reopen, demo, brand and market have no scenario in this build: their report has no steps.
            await (Options switch
            {
                { Screens: true } => Task.CompletedTask,
                { Signals: true } => SignalsAsync(),
                { Sessions: true } => SessionsAsync(),
                { AlgoImport: true } => AlgoImportAsync(),
                { Bars: true } => Task.CompletedTask,
                { Drawings: true } => Drawings(),
                { Chart: true } => ChartAsync(),
                { Reopen: true } or { Demo: true } => Task.CompletedTask,
                { Directory: true } => DirectoryAsync(),
                { Algo: true } => AlgoAsync(),
                { Brand: true } => Task.CompletedTask,
                { Ux: true } => UxAsync(),
                { Orders: true } => OrdersAsync(),
                { Security: true } => SecurityAsync(),
                { Audit: true } => AuditAsync(),
                { Market: true } => Task.CompletedTask,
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
}
