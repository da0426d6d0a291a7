/*
 * Drives one end-to-end pass over the algorithm features against a trading server and the real
 * main window, recording each check through Step, timings and counts in _numbers, and screenshots
 * along the way. It refuses to act unless the login and server match, then fixes the display
 * settings, signs in, picks a symbol and opens an M5 chart on it. The later checks share that
 * chart, the studio editor and one stopwatch, and run in order: indicator against the built-in
 * average, live recompute, forbidden code, endless loop, live robot only while the market is open,
 * and backtest. A failed sign-in or a missing symbol ends the pass early.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BelraTor.Contracts;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Algo;
using BelraTor.Trader.Core;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Indicators;
using BelraTor.Trader.Windows.Algo;
using BelraTor.Trader.Windows.Localization;

namespace BelraTor.Trader.Windows.Services;

public sealed partial class QaRunner
{
    /// <summary>
    /// End-to-end checks of the algorithm work, against a trading server and the real window.
    ///
    /// It only acts with account 100004 on the kitchen (or on a local server). A robot is started only
    /// where the account may trade now, with a volume of 0.01, one open position and a ceiling of ten
    /// requests per minute, and its deals are read back.
    /// </summary>
    public async Task AlgoAsync()
    {
        // A null server becomes empty, so every Contains check below fails and the guard refuses.
        var server = Options.Server ?? string.Empty;
        var forKitchen = server.Contains("trade.kitchen.example", StringComparison.Ordinal)
            || server.Contains("://127.0.0.1:", StringComparison.Ordinal)
            || server.Contains("://localhost:", StringComparison.Ordinal);
        // Both conditions must hold; otherwise one failing step is recorded and the method returns
        // before anything is sent.
        if (Options.Login != 100004 || !forKitchen)
        {
            Step("algo check only with account 100004 on the server kitchen or a local one", false,
                $"{server}, {Options.Login}: nothing sent");
            return;
        }

        // Language, theme, grid, panels and window size are set before sign-in so every run
        // renders its screenshots under the same settings.
        var settings = AppHost.Settings;
        settings.Language = "ar";
        settings.Theme = "Dark";
        settings.ChartGrid = 1;
        Main.ShowMarketWatch = true;
        Main.ShowToolbox = true;
        AppHost.Window.WindowState = WindowState.Normal;
        AppHost.Window.Width = 1600;
        AppHost.Window.Height = 960;

        // The fixed string goes into the profile only for the kitchen host; local servers get null
        // in its place.
        var pin = server.Contains("trade.kitchen.example", StringComparison.Ordinal)
            ? "8724db7a476c5f4a7f45ddbdb2ab80dd7643e3931230553a6aceaf461e885de6" : null;
        var profile = new Core.ServerProfile("elvaVia-UAT", server, false, pin, "elvavia-uat", "elvaVia");
        // The password is read from the file named in the options, keyed by the login.
        var error = await Main.SignInAsync(profile, Options.Login, AppHost.ReadPassword(Options.PasswordFile, Options.Login));
        // On success the detail shows the server and the session group; on failure it shows the
        // localised form of the returned error.
        Step("sign in", error == null, error == null ? $"{server}, group {Session.Group}" : Loc.LoginError(error));
        if (error != null) return;

        // EURUSD when it is open now, otherwise the first symbol that is open: a robot is only
        // run on a market that lets the account trade
        await Until(() => Session.Symbols.Count > 0, 15000);
        // Three cases: EURUSD if it can trade now, else the first symbol that can trade, else
        // EURUSD anyway even while closed, so the chart checks still run; symbol is null only when
        // there is no EURUSD and nothing can trade.
        var symbol = Session.Symbols.Values.FirstOrDefault(s => s.Name == "EURUSD");
        symbol = symbol != null && Session.CanTrade(symbol.Id) ? symbol
            : Session.Symbols.Values.FirstOrDefault(s => Session.CanTrade(s.Id)) ?? symbol;
        if (symbol == null) { Step("a symbol to work on", false, "none"); return; }
        // The result of the wait is not checked; after 15 seconds the pass goes on either way.
        await Until(() => Session.Quotes.Count > 0, 15000);

        // The first chart is made active and reset here because the editor runs below are looked
        // up on this chart's indicator list.
        var chart = Main.Charts[0];
        Main.ActiveChart = chart;
        chart.SetSymbol(symbol.Name);
        chart.SetTimeframe("M5");
        // Clearing first lets the later searches for algo specs find only what this pass adds.
        chart.Indicators.Clear();
        // More than 100 bars are asked for because the comparison below needs over 50 bars where
        // both averages have values.
        await Until(() => chart.Series.Count > 100, 20000);
        Step("chart with saved bars", chart.Series.Count > 100,
            $"{symbol.Name} M5, {chart.Series.Count} bars, market {(Session.CanTrade(symbol.Id) ? "open" : "closed")}");

        // The indicator compiles, runs in its sandbox, answers with numbers and picks up new prices.
        var editor = AlgoStudioWindow.ShowStudio();
        editor.Width = 1280; editor.Height = 800;
        editor.Load("QA average", """
            // A simple indicator: the average of the last closes, drawn on the price.
            [Indicator("My average", Overlay = true)]
            public class MyAverage : Indicator
            {
                [Parameter("Period", Min = 1, Max = 500)]
                public int Period { get; set; } = 20;

                [Output("Average", Color = "#F5A623")]
                public OutputSeries Result { get; set; }

                private DataSeries _average;

                protected override void Initialize()
                {
                    _average = Indicators.Sma(Bars.Close, Period);
                }

                public override void Calculate(int index)
                {
                    Result[index] = _average[index];
                }
            }
            """);
        // The stopwatch is not restarted between the two readings, so indicator_first_answer_ms
        // includes the compile time.
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        await editor.RunAsync();
        _numbers["compile_and_describe_ms"] = stopwatch.ElapsedMilliseconds;
        // The algo spec is the one the editor run just placed on the chart, the only algo spec
        // after the clear above.
        var spec = chart.Indicators.FirstOrDefault(s => s.IsAlgo);
        // the same average drawn twice: the chart's own and the template's
        var builtin = IndicatorSpec.Of("sma");
        // Period 20 matches the template's default Period, so both series should agree bar by bar.
        builtin.Params = [20];
        chart.AddIndicator(builtin);
        // The wait ends only when every computed indicator on the chart, algo and built-in alike,
        // has an instance.
        await Until(() => chart.ComputedIndicators().All(i => i.Instance != null), 20000);
        _numbers["indicator_first_answer_ms"] = stopwatch.ElapsedMilliseconds;
        var computed = chart.ComputedIndicators();
        var algo = computed.FirstOrDefault(i => i.Spec == spec).Instance;
        var reference = computed.FirstOrDefault(i => i.Spec == builtin).Instance;
        // compare with a tolerance instead of asking for identical bits
        var compared = 0; var maximum = 0.0;
        if (algo != null && reference != null)
        {
            // Only the indices both series have are compared.
            for (var i = 0; i < Math.Min(algo.Count, reference.Count); i++)
            {
                var a = algo.Output(0)[i]; var b = reference.Output(0)[i];
                // A bar where just one side is NaN forces maximum to infinity, which fails the
                // 1e-12 test; bars where both are NaN are skipped and not counted.
                if (double.IsNaN(a) != double.IsNaN(b)) { maximum = double.PositiveInfinity; continue; }
                if (double.IsNaN(a)) continue;
                maximum = Math.Max(maximum, Math.Abs(a - b));
                compared++;
            }
        }
        // Passing needs an algo instance, more than 50 compared bars and a largest difference
        // below 1e-12; without an instance the detail shows the run's error.
        Step("the indicator template runs in its sandbox and equals the chart's MA(20)",
            algo != null && compared > 50 && maximum < 1e-12,
            algo == null
                ? chart.AlgoRun(spec!)?.Error ?? "no answer"
                : $"{compared} bars compared, largest difference {maximum:G3}");
        _numbers["indicator_bars_compared"] = compared;
        await Shot("algo-01-indicator-on-chart.png");
        await ShotWindow(editor, "algo-02-editor.png");

        // a new price reaches the live engine, which recomputes
        var before = chart.AlgoRun(spec!)?.Revision ?? 0;
        await Until(() => (chart.AlgoRun(spec!)?.Revision ?? 0) > before, 15000);
        Step("a new price recomputes the indicator", (chart.AlgoRun(spec!)?.Revision ?? 0) > before,
            $"answers {before} → {chart.AlgoRun(spec!)?.Revision}");

        // The checker refuses files and the environment, with their lines.
        editor.Load("QA forbidden", """
            public class Sneaky : Indicator
            {
                public override void Calculate(int index)
                {
                    var secret = System.IO.File.ReadAllText("C:/Users/secret.txt");
                    var who = Environment.GetEnvironmentVariable("USERNAME");
                }
            }
            """);
        // A null result means the compile was refused.
        var compiled = await editor.CompileAsync();
        var errors = editor.Diagnostics.Where(d => d.IsError).Select(d => d.Line).Distinct().ToList();
        Step("files and the environment are refused with their lines",
            compiled == null && errors.Contains(5) && errors.Contains(6),
            string.Join(" | ", editor.Diagnostics.Where(d => d.IsError).Select(d => $"{d.Line}: {d.Message}")));
        await ShotWindow(editor, "algo-03-forbidden-code.png");

        // An endless loop is stopped at its time limit while the window keeps answering.
        editor.Load("QA endless loop", """
            [Indicator("QA loop")]
            public class Loop : Indicator
            {
                public override void Calculate(int index) { while (true) { } }
            }
            """);
        // Restarting makes the 20-second limit of the loop below count from this run.
        stopwatch.Restart();
        await editor.RunAsync();
        // The loop's spec is the last algo spec other than the average one.
        var loop = chart.Indicators.LastOrDefault(s => s.IsAlgo && s != spec);
        var slowest = 0L;
        // Polling ends when the loop run reports an error or after 20 seconds; if no spec was
        // found it simply waits out the time.
        while (stopwatch.ElapsedMilliseconds < 20000 && (loop == null || chart.AlgoRun(loop)?.Error == null))
        {
            var answer = System.Diagnostics.Stopwatch.StartNew();
            // An empty call queued at Input priority finishes only when the UI thread reaches it,
            // so its elapsed time measures how long the window takes to answer; the slowest must
            // stay under 500 ms.
            await Application.Current.Dispatcher.InvokeAsync(() => { }, DispatcherPriority.Input);
            slowest = Math.Max(slowest, answer.ElapsedMilliseconds);
            await Task.Delay(100);
        }
        var stopped = loop == null ? null : chart.AlgoRun(loop)?.Error;
        Step("an endless loop is stopped at the time limit and the app keeps answering", stopped != null && slowest < 500,
            $"{stopped ?? "not stopped"} after {stopwatch.ElapsedMilliseconds} ms; slowest answer of the window meanwhile {slowest} ms");
        _numbers["ui_slowest_ms_during_loop"] = slowest;
        // Removing the loop keeps it off the chart for the checks that follow.
        if (loop != null) chart.RemoveIndicator(loop);

        // A robot that trades 0.01 lot on the kitchen account: it opens a position, closes it,
        // and its deals arrive. Nothing of it is left on the account.
        if (!Session.CanTrade(symbol.Id))
        {
            Step("robot on the live account", false, $"{symbol.Name} is closed now: not run");
        }
        else
        {
            // These limits are given to the start dialog for the robot run; they are set back to
            // null at the end of this branch only.
            RobotStartDialog.AutoLimits = new RobotLimits
            { MaxVolumePerOrder = 100, MaxOpen = 1, MaxRequestsPerMinute = 10, MaxMarginPercentOfFree = 20 };
            // The deal count before the run lets Skip pick out just the deals this robot causes.
            var dealsBefore = Session.Deals.Count;
            editor.Load("QA live robot", QaRobot);
            stopwatch.Restart();
            await editor.RunAsync();
            var robot = AlgoService.Robots.FirstOrDefault(r => r.Name == "QA live robot");
            // Up to 60 seconds for a log line with "closed #"; a missing robot turns into false
            // through GetValueOrDefault.
            await Until(() => (robot?.Log.Any(l => l.Contains("closed #", StringComparison.Ordinal))).GetValueOrDefault(), 60000);
            var log = robot?.Log.ToList() ?? [];
            _numbers["robot_run_ms"] = stopwatch.ElapsedMilliseconds;
            // The check wants this exact refusal text from the limits in the log.
            Step("the robot's oversized order is refused by its limits",
                log.Any(l => l.Contains("limit: Limit: 2 lots is more than this robot's 0.01 per order", StringComparison.Ordinal)),
                string.Join(" | ", log.Take(2)));
            // A buy is recognised by a log line ending in "bought".
            Step("the robot bought 0.01 lot through the kitchen",
                log.Any(l => l.EndsWith("bought", StringComparison.Ordinal)), string.Join(" | ", log));
            var closedLine = log.FirstOrDefault(l => l.Contains("closed #", StringComparison.Ordinal));
            Step("the robot closed its own position a few ticks later", closedLine != null, closedLine ?? "no close");

            // Two new deals are expected, one opening and one closing.
            await Until(() => Session.Deals.Skip(dealsBefore).Count() >= 2, 10000);
            var deals = Session.Deals.Skip(dealsBefore).ToList();
            Step("the kitchen booked both deals (open and close)", deals.Count >= 2,
                string.Join(" | ", deals.Select(FormatDeal)));
            // The positions of the robot's deals must all be closed.
            Step("nothing of the robot is left open", !deals.Any(d => Session.Positions.ContainsKey(d.PositionId)),
                $"{Session.Positions.Count} positions open on the account");
            // The count of new deals is recorded even when fewer than two arrived.
            _numbers["robot_deals"] = deals.Count;
            await ShotWindow(editor, "algo-04-robot-log.png");
            // The limits are cleared only here, so an exception in this branch would leave them
            // set.
            RobotStartDialog.AutoLimits = null;
        }

        // The backtest runs the robot template over the bars of its chart and gives a report.
        editor.Load("QA crossing robot", """
            // A simple robot: buys when the fast average crosses above the slow one, sells when it crosses below.
            // One position at a time, with a stop loss and a take profit in points.
            [Robot("My crossing robot")]
            public class MyCrossingRobot : Robot
            {
                [Parameter("Fast period", Min = 1, Max = 200)]
                public int Fast { get; set; } = 10;

                [Parameter("Slow period", Min = 2, Max = 500)]
                public int Slow { get; set; } = 30;

                [Parameter("Lots", Min = 0.01, Max = 1, Step = 0.01)]
                public double Lots { get; set; } = 0.01;

                [Parameter("Stop loss (points)", Min = 0, Max = 10000)]
                public int StopPoints { get; set; } = 300;

                [Parameter("Take profit (points)", Min = 0, Max = 10000)]
                public int TakePoints { get; set; } = 600;

                private DataSeries _fast;
                private DataSeries _slow;

                protected override void OnStart()
                {
                    _fast = Indicators.Ema(Bars.Close, Fast);
                    _slow = Indicators.Ema(Bars.Close, Slow);
                    Print($"Started on {Symbol.Name} {Bars.Timeframe}");
                }

                protected override void OnBar()
                {
                    // The bar that just closed is Count - 2; the new one (Count - 1) has only its first price.
                    var closed = Bars.Count - 2;
                    if (Positions.Count > 0)
                    {
                        return;
                    }

                    if (Indicators.CrossedAbove(_fast, _slow, closed))
                    {
                        Trade(TradeType.Buy);
                    }
                    else if (Indicators.CrossedBelow(_fast, _slow, closed))
                    {
                        Trade(TradeType.Sell);
                    }
                }

                protected override void OnPositionClosed(Position position)
                {
                    Print($"Closed #{position.Id}: {position.NetProfit:0.00} {Account.Currency}");
                }

                private void Trade(TradeType type)
                {
                    var buy = type == TradeType.Buy;
                    var price = buy ? Symbol.Ask : Symbol.Bid;
                    double? stop = StopPoints > 0 ? price + (buy ? -1 : 1) * StopPoints * Symbol.PointSize : null;
                    double? take = TakePoints > 0 ? price + (buy ? 1 : -1) * TakePoints * Symbol.PointSize : null;
                    var result = buy ? Buy(Lots, stop, take, "cross") : Sell(Lots, stop, take, "cross");
                    Print(result.IsSuccessful ? $"{type} {Lots} at {price}" : $"{type} refused: {result.Error}");
                }
            }
            """);
        // The backtest is timed separately from the earlier runs.
        stopwatch.Restart();
        // The backtest uses the robot source just loaded.
        var report = await editor.BacktestAsync();
        _numbers["backtest_ms"] = stopwatch.ElapsedMilliseconds;
        // Passing needs a report whose Ended is null and which covered more than 50 bars.
        Step("a backtest runs the robot template on the chart's bars",
            report is { Ended: null, Bars: > 50 },
            report == null ? "no report"
            : $"{report.Bars} bars, {report.Ticks} prices, {report.Trades.Count} trades, " +
              $"net {Fixed.Money(report.NetProfit, true)} {Session.Currency}, " +
              $"drawdown {Fixed.Money(report.MaxDrawdown, false)}, {stopwatch.ElapsedMilliseconds} ms");
        // The numbers are recorded only when a report came back.
        if (report != null)
        {
            _numbers["backtest_bars"] = report.Bars;
            _numbers["backtest_trades"] = report.Trades.Count;
            // The net profit is stored in the same formatted form as in the step detail.
            _numbers["backtest_net"] = Fixed.Money(report.NetProfit, true);
        }
        // The screenshot is taken whether or not the backtest produced a report.
        await ShotWindow(editor, "algo-05-backtest.png");
    }

    /// <summary>
    /// Trade deals (kind 0 in, 1 out) show side and volume. Of the others, kind 5 is a dividend, and "balance" is the
    /// fallback.
    /// </summary>
    private static string FormatDeal(Deal d) => d.Kind is DealKind.In or DealKind.Out
        ? $"{Enum.GetName(d.Side)} {Fixed.Lots(d.Volume)}"
        : d.Kind == DealKind.Dividend ? "dividend" : "balance";
}
