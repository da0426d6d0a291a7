/*
 * Runs a load test against the trading session and collects CPU, memory, paint and UI-lag figures
 * into _numbers. It also provides the helpers the QA steps rely on: recording steps, waiting on
 * conditions or dispatcher frames, searching the visual tree, clicking buttons, taking screenshots
 * and writing the report. PerfAsync feeds injected symbols and quotes through session.QaInject,
 * prepares four charts with PrepareLoadChart, and samples thread times through ThreadTimes.
 * AddAccountAsync drives a dialog with Find, Click, Frames and ShotWindow. WriteReport reads the
 * _steps, _numbers and _screens collections the other methods fill, so it runs last; all files go
 * to _dir.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using BelraTor.Trader.Core;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Windows;
using BelraTor.Trader.Windows.Chart;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.ViewModels;
using BelraTor.Trader.Windows.Views;

namespace BelraTor.Trader.Windows.Services;

public sealed partial class QaRunner
{
    /// <summary>Load test: four charts with indicators and many instruments under a quote feed,
    /// measuring CPU, memory, paint times and UI lag, then the idle cost afterwards.</summary>
    private async Task PerfAsync(int seconds)
    {
        MainViewModel main = Main;
        TradingSession session = Session;
        // A fixed seed makes the bar walks and quote jitter repeat from one run to the next.
        Random random = new(7);
        // The session's own instruments plus generated load symbols.
        SymbolList fixture = new();
        // The session's existing instruments go first, in SymbolOrder, so the injected list still
        // carries them alongside the load symbols.
        fixture.Symbols.AddRange(session.SymbolOrder.Select(id => session.Symbols[id]));
        List<SymbolInfo> synthetic = AddLoadSymbols(fixture);
        // Every load symbol starts at price 100000, and index i here matches synthetic[i], which
        // the chart setup and feed loops rely on.
        List<(int Id, long Price)> quotes = [.. synthetic.Select(s => (s.Id, 100_000L))];
        session.QaInject(new Envelope { SymbolList = fixture });
        // Gives the session and the UI time to take in the new symbol list before any chart is
        // pointed at a load symbol.
        await Frames(4);
        main.TileCharts = true;
        main.ShowMarketWatch = true;
        // With the search empty and the favourites filter off, the market watch is not narrowed
        // while quotes stream in.
        main.MarketWatch.Search = string.Empty;
        main.MarketWatch.FavoritesOnly = false;
        while (main.Charts.Count < 4) main.NewChart(null);
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // Chart i shows synthetic[i], so at least four load symbols are needed. The quote price is
        // reset to the last generated close, so the live feed continues where the history ends.
        for (int i = 0; i < 4; i++) quotes[i] = (quotes[i].Id, PrepareLoadChart(main.Charts[i], synthetic[i].Name, quotes[i].Price, now, random));
        await Frames(10);

        Process process = Process.GetCurrentProcess();
        // Collecting first keeps setup garbage out of the baseline working set; Refresh is needed
        // because Process caches its figures.
        GC.Collect();
        process.Refresh();
        long memoryStart = process.WorkingSet64;
        // The OS id of the current thread, which is the thread the dispatcher timers run on; it
        // later picks the UI thread's entry out of ThreadTimes.
        uint uiThread = GetCurrentThreadId();
        Dictionary<uint, double> threadsStart = ThreadTimes(process);
        RenderStats.Reset();
        // Frame counts are taken as differences from this value, so they stay relative even if
        // Reset does not zero the counter.
        long framesStart = RenderStats.Frames;
        TimeSpan cpuStart = process.TotalProcessorTime;
        Stopwatch wall = Stopwatch.StartNew();
        List<double> lags = [];
        long quotesSent = 0;
        // Every 50 ms at Normal priority, 40 passes over all load symbols, one envelope per quote.
        // With N symbols that is 40·N quotes per tick, about 800·N per second if ticks arrive on
        // time. Bids move by −3 to +3 and the ask sits 2 above; the microsecond timestamp is built
        // from milliseconds.
        DispatcherTimer feed = new(TimeSpan.FromMilliseconds(50), DispatcherPriority.Normal, (_, _) =>
        {
            for (int burst = 0; burst < 40; burst++)
                for (int i = 0; i < quotes.Count; i++)
                {
                    long price = quotes[i].Price + random.Next(-3, 4);
                    quotes[i] = (quotes[i].Id, price);
                    session.QaInject(new Envelope { QuoteBatch = new QuoteBatch { Quotes = { new Quote
                    {
                        SymbolId = quotes[i].Id, Bid = price, Ask = price + 2, TsUs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 1000,
                    } } } });
                    quotesSent++;
                }
        }, Dispatcher.CurrentDispatcher);
        Stopwatch probeClock = Stopwatch.StartNew();
        // The probe runs at Background priority, below input and rendering, so its delay past 50
        // ms measures how long higher-priority work held the dispatcher. A tick 83 ms after the
        // last restart records 33 ms.
        DispatcherTimer probe = new(TimeSpan.FromMilliseconds(50), DispatcherPriority.Background, (_, _) => { lags.Add(probeClock.Elapsed.TotalMilliseconds - 50.0); probeClock.Restart(); }, Dispatcher.CurrentDispatcher);
        feed.Start();
        probe.Start();
        List<long> memorySamples = [];
        bool shotTaken = false;
        // Task.Delay yields the dispatcher so both timers keep running. The loop checks time only
        // after each one-second sleep, so the run lasts a whole number of seconds at or past the
        // target.
        while (wall.Elapsed.TotalSeconds < seconds)
        {
            await Task.Delay(1000);
            process.Refresh();
            memorySamples.Add(process.WorkingSet64);
            // One screenshot per run, taken after five seconds of load; its name includes the
            // current symbol count.
            if (!shotTaken && wall.Elapsed.TotalSeconds > 5)
            {
                shotTaken = true;
                await Shot($"11-load-4charts-{session.Symbols.Count}symbols.png");
            }
        }
        // The timers stop before the final readings, so nothing after this point adds quotes or
        // lag samples.
        feed.Stop();
        probe.Stop();
        process.Refresh();
        // Process CPU over wall time, summed across all threads, so it can exceed 100 on several
        // cores: 1500 ms of CPU over 10000 ms of wall time gives 15.
        double cpuPercent = (process.TotalProcessorTime - cpuStart).TotalMilliseconds / wall.Elapsed.TotalMilliseconds * 100;
        Dictionary<uint, double> threadsEnd = ThreadTimes(process);
        // Per-thread deltas, largest first. A thread born during the run counts from zero through
        // GetValueOrDefault; a thread that ended is absent from threadsEnd and dropped.
        List<(uint, double)> perThread = [.. threadsEnd.Select(t => (t.Key, t.Value - threadsStart.GetValueOrDefault(t.Key))).OrderByDescending(t => t.Item2)];
        // An id not in the list yields the default tuple, so its percentage is 0.
        double ThreadPercent(uint id) => Math.Round(perThread.FirstOrDefault(t => t.Item1 == id).Item2 / wall.Elapsed.TotalMilliseconds * 100, 1);
        _numbers["cpu_ui_thread_percent"] = ThreadPercent(uiThread);
        _numbers["cpu_top_threads"] = string.Join(", ", perThread.Take(6).Select(t => $"{t.Item1}={t.Item2:F0}ms"));
        // The high word of Tier holds the WPF rendering tier, so the shift leaves 0, 1 or 2.
        _numbers["wpf_render_tier"] = System.Windows.Media.RenderCapability.Tier >> 16;
        // Records whether a UI Automation client is listening for property or structure changes
        // during the run.
        _numbers["ui_automation_client_listening"] = System.Windows.Automation.Peers.AutomationPeer.ListenerExists(System.Windows.Automation.Peers.AutomationEvents.PropertyChanged) || System.Windows.Automation.Peers.AutomationPeer.ListenerExists(System.Windows.Automation.Peers.AutomationEvents.StructureChanged);
        (_, double paintP50, double paintP95, double paintMax) = RenderStats.Summary();
        long frames = RenderStats.Frames - framesStart;
        // Sorting lets percentiles be read by index: with 200 samples, p50 is index 100, p95 index
        // 190 and max index 199.
        lags.Sort();
        _numbers["load_seconds"] = Math.Round(wall.Elapsed.TotalSeconds, 1);
        _numbers["load_symbols"] = session.Symbols.Count;
        _numbers["load_synthetic_symbols"] = synthetic.Count;
        _numbers["load_charts"] = main.Charts.Count;
        _numbers["load_quotes_per_second"] = Math.Round(quotesSent / wall.Elapsed.TotalSeconds);
        _numbers["cpu_percent_of_one_core"] = Math.Round(cpuPercent, 1);
        _numbers["cpu_cores"] = Environment.ProcessorCount;
        // Integer division by 1048576 truncates to whole MiB.
        _numbers["memory_start_mb"] = memoryStart / 1048576;
        _numbers["memory_end_mb"] = process.WorkingSet64 / 1048576;
        // The peak comes from the once-a-second samples only; when the loop never ran, no samples
        // exist and 0 is reported.
        _numbers["memory_peak_mb"] = memorySamples.Count == 0 ? 0 : memorySamples.Max() / 1048576;
        _numbers["private_mb"] = process.PrivateMemorySize64 / 1048576;
        _numbers["managed_heap_mb"] = GC.GetTotalMemory(false) / 1048576;
        _numbers["chart_paints"] = frames;
        _numbers["chart_paints_per_second"] = Math.Round(frames / wall.Elapsed.TotalSeconds, 1);
        _numbers["paint_ms_p50"] = Math.Round(paintP50, 2);
        _numbers["paint_ms_p95"] = Math.Round(paintP95, 2);
        _numbers["paint_ms_max"] = Math.Round(paintMax, 2);
        _numbers["ui_lag_ms_p50"] = lags.Count == 0 ? 0 : Math.Round(lags[lags.Count / 2], 1);
        _numbers["ui_lag_ms_p95"] = lags.Count == 0 ? 0 : Math.Round(lags[(int)(lags.Count * 0.95)], 1);
        _numbers["ui_lag_ms_max"] = lags.Count == 0 ? 0 : Math.Round(lags[^1], 1);
        // Passes only when paint p95 is under 16 ms and UI lag p95 is under 50 ms; with no lag
        // samples, only the paint test counts.
        Step($"load: 4 charts and {session.Symbols.Count} symbols without stutter",
            paintP95 < 16 && (lags.Count == 0 || lags[(int)(lags.Count * 0.95)] < 50),
            $"CPU {cpuPercent:F1}% of one core, memory {_numbers["memory_end_mb"]} MB, paint p95 {paintP95:F2} ms, UI lag p95 {_numbers["ui_lag_ms_p95"]} ms");

        // Idle: an empty quote batch, then three seconds with nothing changing.
        RenderStats.Reset();
        long idleFrames = RenderStats.Frames;
        // An empty batch starts the idle phase; the CPU and frame baselines below are taken after
        // it.
        session.QaInject(new Envelope { QuoteBatch = new QuoteBatch() });
        TimeSpan idleCpuStart = process.TotalProcessorTime;
        Stopwatch idleWall = Stopwatch.StartNew();
        // Each chart's symbol is assigned its own value inside the measured window, so any repaint
        // this causes counts toward the idle figures.
        foreach (ChartViewModel chart in main.Charts) chart.Layout.Symbol = chart.Layout.Symbol;
        await Task.Delay(3000);
        process.Refresh();
        // Same formula as the load CPU, over the roughly three-second idle window.
        double idleCpu = (process.TotalProcessorTime - idleCpuStart).TotalMilliseconds / idleWall.Elapsed.TotalMilliseconds * 100;
        _numbers["idle_cpu_percent"] = Math.Round(idleCpu, 2);
        _numbers["idle_chart_paints_3s"] = RenderStats.Frames - idleFrames;
    }

    /// <summary>Sets a chart to M1 on the symbol with six indicators and loads 1500 random-walk
    /// bars ending at the current minute. Returns the last close.</summary>
    internal static long PrepareLoadChart(ChartViewModel chart, string name, long price, long now, Random random)
    {
        chart.SetTimeframe("M1");
        chart.SetSymbol(name);
        // Clearing first stops indicators from piling up when a chart is prepared more than once.
        chart.Indicators.Clear();
        chart.AddIndicator(IndicatorSpec.Of("sma", "#F5A623"));
        chart.AddIndicator(IndicatorSpec.Of("bbands"));
        chart.AddIndicator(IndicatorSpec.Of("ichimoku"));
        chart.AddIndicator(IndicatorSpec.Of("rsi"));
        chart.AddIndicator(IndicatorSpec.Of("macd"));
        chart.AddIndicator(IndicatorSpec.Of("adx"));
        List<Bar> bars = new(1500);
        // Floors to the minute: now = 1000 gives 960, so bars fall on whole minutes.
        long time = now - now % 60;
        // i runs from 1500 down to 1, so the oldest bar starts 1500 minutes before the current
        // minute and the newest starts one minute before it.
        for (int i = 1500; i > 0; i--)
        {
            long open = price;
            long close = open + random.Next(-40, 41);
            // Each bar opens at the previous close, leaving no gaps. High and low reach 0 to 14
            // beyond the body, and the close moves −40 to +40.
            bars.Add(new Bar { TimeSec = time - i * 60, Open = open, High = Math.Max(open, close) + random.Next(15), Low = Math.Min(open, close) - random.Next(15), Close = close, TickVolume = 10 });
            price = close;
        }
        chart.LoadBars(bars);
        // The last close, which the caller uses as the feed's starting price.
        return price;
    }

    /// <summary>Total CPU milliseconds per thread of the process.</summary>
    private static Dictionary<uint, double> ThreadTimes(Process process)
    {
        // Refreshes so the thread list reflects threads that exist now.
        process.Refresh();
        Dictionary<uint, double> times = [];
        foreach (ProcessThread thread in process.Threads)
        {
            // Ids are cast to uint to match GetCurrentThreadId. A thread that exits between
            // listing and reading throws one of the two caught exceptions and is skipped.
            try { times[(uint)thread.Id] = thread.TotalProcessorTime.TotalMilliseconds; }
            catch (Exception ex) when (ex is InvalidOperationException or System.ComponentModel.Win32Exception) { }
        }
        return times;
    }

    /// <summary>Records a step outcome and writes it to the journal.</summary>
    private void Step(string step, bool pass, string detail = "")
    {
        // WriteReport reads _steps for the table and the pass count; failures also go to the
        // journal at Warning level.
        _steps.Add((step, pass, detail));
        Session.Log("QA", $"{(pass ? "OK" : "FAIL")} {step} {detail}", pass ? JournalLevel.Info : JournalLevel.Warning);
    }

    /// <summary>Waits until the condition holds or the timeout passes.</summary>
    private static async Task Until(Func<bool> condition, int timeoutMs)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition() && clock.ElapsedMilliseconds < timeoutMs) await Task.Delay(50);
    }

    /// <summary>Lets a few frames pass so layout settles between steps.</summary>
    private static async Task Frames(int count = 3)
    {
        // After each 60 ms wait, an empty action queued at ApplicationIdle runs only once
        // higher-priority work such as layout and rendering has drained.
        for (int i = 0; i < count; i++) { await Task.Delay(60); await Dispatcher.CurrentDispatcher.InvokeAsync(() => { }, DispatcherPriority.ApplicationIdle); }
    }

    /// <summary>Adds the QA account through the add-account dialog: finds the broker in the
    /// directory, picks the account type, signs in and checks the saved account list.</summary>
    private async Task AddAccountAsync(SymbolInfo eurusd)
    {
        long login = Session.Login;
        string password = AppHost.ReadPassword(Options.PasswordFile, login);
        // The dialog's task is awaited only after sign-in is clicked, so the code below can
        // operate the dialog while it is open.
        Task<bool> dialog = AddAccountDialog.ShowAsync(Main);
        await Frames(6);
        Window? window = AddAccountDialog.Current;
        // Without a window, a failed step is recorded and the method returns at once.
        if (window is null) { Step("add account: the window opens", false, "no window"); return; }
        Find<TextBox>(window).First().Text = "elvavia";
        await Task.Delay(900);  // the directory's search debounce
        await Frames(4);
        ListBox results = Find<ListBox>(window).First();
        // The search must yield exactly one entry for the step to pass.
        Step("add account: the directory finds the broker by name", results.Items.Count == 1, $"{results.Items.Count} result(s) for \"elvavia\"");
        await ShotWindow(window, "21-add-account-search.png");
        results.SelectedIndex = 0;
        Click(window, Loc.Get("Next"));
        await Task.Delay(400);  // the verification's own delay
        await Frames(4);
        // The first radio button in tree order is taken as the account type.
        RadioButton hedging = Find<RadioButton>(window).First();
        hedging.IsChecked = true;
        await Frames(2);
        await ShotWindow(window, "22-add-account-broker.png");
        Step("add account: broker details, then its servers",
            AddAccountDialog.Page == 1 && Find<RadioButton>(window).Any(),
            "");
        Click(window, Loc.Get("Next"));
        await Frames(4);
        CheckBox stay = Find<CheckBox>(window).First();
        Step("add account: stay signed in is on by default (owner 2026-11-12)", stay.IsChecked == true, "");
        // Only the first visible text box gets the login, formatted culture-invariant so digits
        // carry no grouping.
        Find<TextBox>(window).First(t => t.IsVisible).Text = login.ToString(System.Globalization.CultureInfo.InvariantCulture);
        Find<PasswordBox>(window).First().Password = password;
        await ShotWindow(window, "23-add-account-sign-in.png");
        Click(window, Loc.Get("SignInButton"));
        // The dialog's result reports whether an account was added; the checks below also require
        // a logged-in session on a directory server.
        bool added = await dialog;
        await Frames(6);
        Step("add account: signed in on the chosen directory server",
            added && Session.State == LinkState.LoggedIn && Session.Server is { FromDirectory: true, Name: "elvaVia-UAT", BrokerName: "elvaVia" },
            $"{Session.Server?.BrokerName} · {Session.Server?.Name} · {Session.Login}");
        // Checks the saved settings too, so the account must have been persisted, not just used
        // for this session.
        Step("add account: the account list shows the broker",
            AppHost.Settings.Accounts.Any(a => a.Login == login && a.BrokerName == "elvaVia"), "");
    }

    /// <summary>Breadth-first walk of the visual tree, yielding every element of the type.</summary>
    private static IEnumerable<T> Find<T>(DependencyObject root) where T : DependencyObject
    {
        // The root is included and results are yielded lazily, so First stops the walk at the
        // first match. Only elements already in the visual tree are found.
        Queue<DependencyObject> queue = new([root]);
        while (queue.Count > 0)
        {
            DependencyObject node = queue.Dequeue();
            if (node is T hit) yield return hit;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++) queue.Enqueue(VisualTreeHelper.GetChild(node, i));
        }
    }

    /// <summary>
    /// Matches the first visible button whose Content equals the text, so only plain string content
    /// matches. It raises Click directly instead of simulating input, and throws if no button
    /// matches.
    /// </summary>
    private static void Click(DependencyObject root, string text) =>
        Find<Button>(root).First(b => b.IsVisible && Equals(b.Content, text)).RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));

    /// <summary>The main window's data grid whose column chooser key matches, if any.</summary>
    private static DataGrid? FindGrid(string key)
    {
        Queue<DependencyObject> queue = new();
        // With no main window the queue stays empty and null is returned.
        if (AppHost.Window is { } window) queue.Enqueue(window);
        while (queue.Count > 0)
        {
            DependencyObject node = queue.Dequeue();
            // In breadth-first order, the grid nearest the top of the tree wins when several share
            // a key.
            if (node is DataGrid grid && ColumnChooser.GetKey(grid) == key) return grid;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++) queue.Enqueue(VisualTreeHelper.GetChild(node, i));
        }
        return null;
    }

    /// <summary>A screenshot of the main window, when there is one.</summary>
    private async Task Shot(string name)
    {
        await Frames(3);
        // Does nothing when there is no main window.
        if (AppHost.Window is { } window) await ShotWindow(window, name);
    }

    /// <summary>A screenshot of one window as the user sees it, mirrored when the window
    /// lays out right to left.</summary>
    private async Task ShotWindow(Window window, string name)
    {
        await Frames(2);
        DpiScale dpi = VisualTreeHelper.GetDpi(window);
        FrameworkElement root = (FrameworkElement)window.Content;
        // Sized in device pixels: 1000×600 DIPs at 150% scaling gives a 1500×900 bitmap, with the
        // DPI passed so drawing stays in DIPs.
        RenderTargetBitmap bitmap = new((int)(root.ActualWidth * dpi.DpiScaleX), (int)(root.ActualHeight * dpi.DpiScaleY), dpi.PixelsPerInchX, dpi.PixelsPerInchY, PixelFormats.Pbgra32);
        DrawingVisual visual = new();
        using (DrawingContext draw = visual.RenderOpen())
        {
            if (window.FlowDirection == FlowDirection.RightToLeft)
                draw.PushTransform(new MatrixTransform(-1, 0, 0, 1, root.ActualWidth, 0));
            // The window background is drawn underneath, so transparent areas of the content show
            // it as they do on screen.
            draw.DrawRectangle(window.Background, null, new Rect(0, 0, root.ActualWidth, root.ActualHeight));
            // An absolute viewbox with no stretch draws the content at its actual size from the
            // top-left corner.
            draw.DrawRectangle(new VisualBrush(root) { ViewboxUnits = BrushMappingMode.Absolute, Viewbox = new Rect(0, 0, root.ActualWidth, root.ActualHeight), Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top }, null, new Rect(0, 0, root.ActualWidth, root.ActualHeight));
        }
        bitmap.Render(visual);
        PngBitmapEncoder encoder = new();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using FileStream stream = File.Create(Path.Combine(_dir, name));
        encoder.Save(stream);
    }

    /// <summary>Writes the markdown report and the results JSON, named for the run kind,
    /// with the step outcomes and the numbers measured.</summary>
    private void WriteReport()
    {
        int pass = _steps.Count(s => s.Pass);
        StringBuilder md = new();
        // Options are checked in a fixed order; the first set flag picks the title, and the tour
        // title is the fallback.
        md.AppendLine(Options.Screens ? "# BelraTor Desktop: every screen and menu, audited (ADR-039)"
            : Options.Signals ? "# BelraTor Desktop: the BelraTor Trend on gold and the euro"
            : Options.AlgoImport ? "# BelraTor Desktop: indicators from cTrader and MetaTrader"
            : Options.Bars ? "# BelraTor Desktop: dojis, the kitchen's bars and gaps"
            : Options.Drawings ? "# BelraTor Desktop: MT5's chart objects"
            : Options.Chart ? "# BelraTor Desktop: the chart like MT5"
            : Options.Reopen ? "# BelraTor Desktop: the app opens on the last account"
            : Options.Demo ? "# BelraTor Desktop: open a demo account on the parent company's server"
            : Options.Directory ? "# BelraTor Desktop: the published directory and the server kitchen"
            : Options.Algo ? "# BelraTor Desktop: developers' indicators and robots on a live kitchen"
            : Options.Brand ? $"# {Loc.Get("AppTitle")}: brand shots"
            : Options.Ux ? "# BelraTor Desktop: connection banner, quick panel, saved accounts, ticket reasons"
            : Options.Audit ? "# BelraTor Desktop: launch audit items on the elvaVia test link"
            : Options.Market ? "# BelraTor Desktop: market state on the elvaVia test link"
            : Options.Uat ? "# BelraTor Desktop: UAT on the elvaVia test link"
            : "# BelraTor Desktop: QA tour");
        md.AppendLine();
        md.AppendLine($"- Date (UTC): {DateTime.UtcNow:yyyy-MM-dd HH:mm}");
        md.AppendLine($"- App: {AppHost.Version} on {AppHost.Platform}, {Environment.ProcessorCount} logical cores, .NET {Environment.Version}");
        // Without a server option, the first default profile's URL is reported.
        md.AppendLine($"- Kitchen: {Options.Server ?? ServerProfile.Defaults[0].Url}, login {Options.Login} ({Session.Group})");
        md.AppendLine($"- Result: {pass} of {_steps.Count} steps passed");
        md.AppendLine();
        md.AppendLine("| Step | Result | Detail |");
        md.AppendLine("|---|---|---|");
        // Pipes become slashes and newlines become spaces so a detail cannot break the markdown
        // table row.
        foreach ((string step, bool ok, string detail) in _steps) md.AppendLine($"| {step} | {(ok ? "OK" : "FAIL")} | {detail.Replace("|", "/").Replace("\n", " ")} |");
        md.AppendLine();
        md.AppendLine("## Numbers");
        md.AppendLine();
        // Values are written culture-invariant, so decimals use a dot whatever the machine's
        // locale.
        foreach ((string key, object value) in _numbers) md.AppendLine($"- `{key}`: {Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)}");
        // Same first-match order as the title. For screen runs the language is part of the prefix,
        // so reports in different languages do not overwrite each other.
        string runPrefix = Options.Screens ? "screens-" + Loc.Language
            : Options.Signals ? "signals" : Options.Sessions ? "sessions"
            : Options.AlgoImport ? "algo-import" : Options.Bars ? "bars"
            : Options.Drawings ? "drawings" : Options.Chart ? "chart"
            : Options.Reopen ? "reopen" : Options.Demo ? "demo" : Options.Directory ? "directory" : Options.Algo ? "algo" : Options.Brand ? "brand" : Options.Ux ? "ux" : Options.Orders ? "orders"
            : Options.Security ? "security" : Options.Audit ? "audit" : Options.Market ? "market" : Options.Uat ? "uat" : "qa";
        File.WriteAllText(Path.Combine(_dir, runPrefix + "-report.md"), md.ToString());
        // The JSON carries the same steps and numbers as the markdown, plus the screen records,
        // indented for reading.
        File.WriteAllText(Path.Combine(_dir, runPrefix + "-results.json"), System.Text.Json.JsonSerializer.Serialize(new { steps = _steps.Select(s => new { step = s.Step, pass = s.Pass, detail = s.Detail }), numbers = _numbers,
            screens = _screens.Select(s => new { name = s.Name, theme = s.Theme, language = s.Language, file = s.File, problems = s.Problems }) }, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
    }
}
