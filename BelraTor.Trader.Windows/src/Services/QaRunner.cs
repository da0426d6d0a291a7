/*
 * Two scripted checks drive the running trading app and record each outcome through Step, with a
 * name, a pass flag and a detail. AlgoImportAsync signs in with the saved account and opens an
 * EURUSD M5 chart. It then imports, compiles and runs three example algos in the studio, and
 * compares their outputs with the chart's own SMA(20). AuditAsync runs only for one fixed server
 * and account. It exercises the password and session-token sign-in paths, checks per-symbol
 * effective leverage, places and closes a minimum-volume market buy, and compares the app's margin
 * and floating profit with the server's metrics. Both checks work on the shared AppHost settings
 * and window, Main and Session, and store some figures in _numbers.
 */
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Windows.Algo;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.ViewModels;
using Envelope = BelraTor.Contracts.Client.V1.Envelope;

namespace BelraTor.Trader.Windows.Services;

public sealed partial class QaRunner
{
    /// <summary>
    /// A robot source as text: on start it prints the error returned for a 2-lot buy, buys 0.01
    /// tagged "qa", and stops if that buy is refused; from the third tick with a position open it
    /// closes the first position, prints the result and stops.
    /// </summary>
    private const string QaRobot =
        "[Robot(\"QA live robot\")]\r\n" +
        "public class QaLive : Robot\r\n{\r\n" +
        "    private int _ticks;\r\n\r\n" +
        "    protected override void OnStart()\r\n    {\r\n" +
        "        Print(\"limit: \" + Buy(2).Error);\r\n" +
        "        var r = Buy(0.01, null, null, \"qa\");\r\n" +
        "        Print(r.IsSuccessful ? \"bought\" : \"buy refused: \" + r.Error);\r\n" +
        "        if (!r.IsSuccessful) Stop();\r\n" +
        "    }\r\n\r\n" +
        "    protected override void OnTick()\r\n    {\r\n" +
        "        if (++_ticks < 3 || Positions.Count == 0) return;\r\n" +
        "        var mine = Positions[0];\r\n" +
        "        var c = ClosePosition(mine);\r\n" +
        "        Print(c.IsSuccessful ? $\"closed #{mine.Id} entry {mine.EntryPrice} profit {mine.NetProfit:0.00}\" : \"close refused: \" + c.Error);\r\n" +
        "        Stop();\r\n    }\r\n}";
    /// <summary>
    /// Window message ids for mouse move and right-button down and up, in the form PostMessage
    /// takes.
    /// </summary>
    private const int WmMouseMove = 0x0200;
    private const int WmRButtonDown = 0x0204;
    private const int WmRButtonUp = 0x0205;
    private readonly StartOptions Options;

    /// <summary>
    /// One entry per checked step in the order the steps ran: the step text, whether it passed, and
    /// the detail shown with it.
    /// </summary>
    private readonly List<(string Step, bool Pass, string Detail)> _steps = new();
    private readonly List<string> _questions = new();
    /// <summary>
    /// Figures kept by key, such as the leverage counts and the margin and profit differences that
    /// AuditAsync writes.
    /// </summary>
    private readonly Dictionary<string, object> _numbers = new();
    private readonly string _dir;
    private readonly List<ScreenResult> _screens = new();
    private string _theme = "Light";
    private int _screenNo;
    private ContextMenu? _lastOpenedMenu;
    private readonly Stopwatch _pace = new();
    private readonly List<string> _rejections = new();

    /// <summary>
    /// Win32 and GDI imports: posting window messages, and getting a device context, making a
    /// compatible bitmap and copying pixels into it with BitBlt.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool PostMessage(nint hwnd, int message, nint wParam, nint lParam);

    [DllImport("user32.dll")]
    private static extern nint GetDC(nint hwnd);

    [DllImport("user32.dll")]
    private static extern int ReleaseDC(nint hwnd, nint dc);

    [DllImport("gdi32.dll")]
    private static extern nint CreateCompatibleDC(nint dc);

    [DllImport("gdi32.dll")]
    private static extern nint CreateCompatibleBitmap(nint dc, int width, int height);

    [DllImport("gdi32.dll")]
    private static extern nint SelectObject(nint dc, nint obj);

    [DllImport("gdi32.dll")]
    private static extern bool BitBlt(nint dest, int x, int y, int width, int height, nint source, int sx, int sy, int rop);

    [DllImport("gdi32.dll")]
    private static extern bool DeleteObject(nint obj);

    [DllImport("gdi32.dll")]
    private static extern bool DeleteDC(nint dc);

    [DllImport("kernel32.dll")]
    private static extern uint GetCurrentThreadId();

    private async Task AlgoImportAsync()
    {
        var s = AppHost.Settings;
        // Precondition: a previous sign-in and at least one saved account; otherwise the step
        // fails and nothing else runs.
        if (s.LastLogin <= 0 || s.Accounts.Count == 0)
        {
            Step("needs a settings folder with an account signed in before", false, "none here");
            return;
        }
        s.Language = "ar";
        AppHost.Window.WindowState = WindowState.Normal;
        AppHost.Window.Width = 1600;
        AppHost.Window.Height = 960;
        // The sign-in task starts here but is awaited only after Until sees the login dialog gone
        // and the link idle, so the wait watches the attempt while it runs.
        var start = Main.SignInFromSavedOrAskAsync();    // no credentials window; the one saved account reconnects
        await Until(() => Views.LoginDialog.Current is null && Session.State == LinkState.Idle, 20000);
        await start;
        await Until(() => Session.State == LinkState.Connected, 15000);
        Step("signed in to the last account", Session.State == LinkState.Connected, $"{Session.Server?.Name} · {Session.Login}");
        // The algo sits in the chart, where the user meets it: an EURUSD chart, single pane, M5.
        Main.ShowTradeChart("EURUSD");
        var chart = Main.ActiveChart!;
        chart.SetTimeframe("M5");
        chart.Indicators.Clear();
        Main.TileCharts = false;
        await Until(() => chart.Series.Count > 0, 20000);
        // The guide's examples sit in docs/algo/examples of a folder at or above the programme's.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Climbs parent folders from the base directory until one holds docs/algo/examples; at the
        // root Parent is null and the loop ends.
        while (dir is not null && !Directory.Exists(Path.Combine(dir.FullName, "docs", "algo", "examples")))
            dir = dir.Parent;
        if (dir is null)
        {
            Step("the guide's examples", false, "docs/algo/examples not found from " + AppContext.BaseDirectory);
            return;
        }

        var studio = AlgoStudioWindow.ShowStudio();
        studio.Width = 1280;
        studio.Height = 800;
        var shot = 1;
        // One import, one compile, one run per language of the guide's examples: a cTrader
        // average, an MQL5 average and the MQL4 momentum.
        foreach (var (file, from) in new[]
            {
                ("ctrader-average.cs", "cTrader"),
                ("mql5-average.mq5", "MQL5"),
                ("mql4-momentum.mq4", "MQL4"),
            })
        {
            // The algo count before the run, so the wait below can require exactly one more.
            var before = chart.Indicators.Count(s => s.IsAlgo);
            studio.ImportOther(Path.Combine(dir.FullName, "docs", "algo", "examples", file));
            var c = await studio.CompileAsync();
            // Passes only when compilation returns a result and no diagnostic is an error; the
            // detail is either the name with its setting and output counts, or each error as
            // "line: message".
            Step(file + ": translated from " + from + " and compiled", c is not null && studio.Diagnostics.All(d => !d.IsError),
                c is { } cc ? $"{cc.Meta.Name}: {cc.Meta.Params.Length} setting(s), {cc.Meta.Outputs.Length} output(s)"
                : string.Join(" | ", studio.Diagnostics.Where(d => d.IsError).Select(d => $"{d.Line}: {d.Message}")));
            await Frames(4);
            // Screenshot names come from the counter and the extension, e.g. shot 1 with
            // ctrader-average.cs gives import-01-cs-editor.png; three files use 01 to 03, so the
            // final shot is 04.
            await ShotWindow(studio, $"import-0{shot++}-{Path.GetExtension(file).TrimStart('.')}-editor.png");
            await studio.RunAsync();
            // Await the add itself: one more algo on the chart.
            await Until(() => chart.Indicators.Count(s => s.IsAlgo) == before + 1, 20000);
        }
        // The cross-check: the chart's MA(20) and the algos' own moving averages compute the
        // same numbers.
        var builtin = IndicatorSpec.Of("sma");
        // The reference: a built-in SMA with period 20, found again below by comparing specs by
        // reference.
        builtin.Params = new[] { 20d };
        chart.AddIndicator(builtin);
        await Frames(6);
        var computed = chart.ComputedIndicators();
        var mine = computed.First(c => c.Spec == builtin).Instance;
        // The first two algo entries in ComputedIndicators order are treated as the moving
        // averages.
        foreach (var algo in computed.Where(c => c.Spec.IsAlgo).Take(2))   // the two drawn on the price pane
        {
            var theirs = algo.Instance;
            int n = 0; double worst = 0;
            // Compares bar by bar up to the shorter series; n counts only bars where both have a
            // value.
            for (int i = 0; i < Math.Min(theirs.Count, mine.Count); i++)
            {
                var a = theirs.Output(0)[i];
                var b = mine.Output(0)[i];
                // A value on one side and NaN on the other makes worst infinite, so the step
                // fails; e.g. a 19-bar warm-up against a 20-bar one.
                if (double.IsNaN(a) != double.IsNaN(b)) { worst = double.PositiveInfinity; continue; }
                if (double.IsNaN(a)) continue;
                worst = Math.Max(worst, Math.Abs(a - b));
                n++;
            }
            // Passes with more than 50 compared bars and a largest absolute difference under 1e-9.
            Step(theirs.Label + ": the same numbers as the chart's MA(20)", n > 50 && worst < 1e-9, $"{n} bars compared, largest difference {worst:G3}");
        }
        // The MQL4 one is not a price overlay: it draws in a pane of its own.
        var momentum = chart.ComputedIndicators()
            .Where(c => c.Spec.IsAlgo).Skip(2).FirstOrDefault();
        var m = momentum.Instance;
        // Passes when it exists, is not an overlay, and at least one bar of its first output is
        // not NaN.
        Step("the MQL4 momentum draws in its own pane", m is not null && !m.Def.Overlay && Enumerable.Range(0, m.Count).Any(i => !double.IsNaN(m.Output(0)[i])),
            m is null ? "missing" : $"{m.Label}, {Enumerable.Range(0, m.Count).Count(i => !double.IsNaN(m.Output(0)[i]))} bars with a value");
        // The reference SMA is removed before the final screenshot, so only the algos show.
        chart.RemoveIndicator(builtin);
        await Frames(6);
        await Shot("import-04-on-the-chart.png");
        studio.Close();
    }

    private async Task AuditAsync()
    {
        // Refuse anywhere but that kitchen and account: the checks below sign in again and
        // again and place a real order.
        if (Options.Login != 100004 || Options.Server?.Contains(":5281/", StringComparison.Ordinal) != true)
        {
            // Runs only when the login is 100004 and the server text contains ":5281/"; otherwise
            // one failed step is recorded and nothing is sent.
            Step("audit check only on the elvaVia UAT kitchen (5281) with account 100004", false, $"{Options.Server}, {Options.Login}: nothing sent");
            return;
        }
        var s = AppHost.Settings;
        s.Language = "ar";
        s.Theme = "Dark";
        AppHost.Window.WindowState = WindowState.Normal;
        AppHost.Window.Width = 1600;
        AppHost.Window.Height = 960;
        var server = new ServerProfile("elvaVia-UAT", Options.Server!, false, null, "elvavia-uat", "elvaVia", null, null, null);
        var password = AppHost.ReadPassword(Options.PasswordFile, Options.Login);
        // The first sign-in, with the password: it must come back with the session token.
        var err = await Main.SignInAsync(server, Options.Login, password);
        var token = Session.SessionToken;
        var ttl = Session.SessionTokenExpiresMs;
        // The remaining time is (expiry ms - now ms) / 3.6e6 hours, e.g. 7,200,000 ms left shows
        // 2.0 h; an expiry of 0 shows as lasting until sign-out.
        Step("sign in with the password gives a session token", err is null && token.Length > 0,
            err is null ? $"token of {token.Length} characters, {(Session.SessionTokenExpiresMs == 0 ? "no end (until sign-out)" : $"ends in {(ttl - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) / 3.6e6:F1} h")}" : Loc.LoginError(err));
        // Every later sign-in step needs a valid token, so the check stops here without one.
        if (err is not null || token.Length == 0) return;
        // The second sign-in WITHOUT a password: the token alone must do it.
        err = await Main.SignInAsync(server, Options.Login, "", token);
        Step("sign in again with the token alone (no password sent)", err is null && Session.State == LinkState.Connected,
            err is null ? "a new token: " + (Session.SessionToken != token ? "yes" : "the same") : Loc.LoginError(err));
        // A refused token with a password: the client falls back to the password and carries on.
        err = await Main.SignInAsync(server, Options.Login, password, "not-a-token");
        // Passes only if the sign-in succeeds and the journal records that the session token was
        // refused.
        Step("a refused token falls back to the password", err is null && Session.Journal.Any(j => j.Message.Contains("session token was refused")),
            err is null ? "signed in with the password" : Loc.LoginError(err));
        // A refused token without any password: the server asks for one.
        err = await Main.SignInAsync(server, Options.Login, "", "not-a-token");
        // Expects exactly the error code "invalid_session".
        Step("a refused token without a password asks for it", err == "invalid_session", $"{err}: «{Loc.LoginError(err)}»");
        // Back to a signed session to keep exercising.
        err = await Main.SignInAsync(server, Options.Login, password);
        if (err is not null) { Step("sign in again", false, Loc.LoginError(err)); return; }
        // Every symbol carries the effective leverage; count those at min(account, per-class max).
        await Until(() => Session.Symbols.Count > 200, 15000);
        int withLeverage = Session.Symbols.Values.Count(s => s.EffectiveLeverage > 0);
        var capped = Session.Symbols.Values.Where(symbol =>
            symbol.EffectiveLeverage == Math.Min(Session.Leverage, symbol.MaxLeverage > 0 ? symbol.MaxLeverage : int.MaxValue)).ToList();
        string Eff(string name) => Session.Symbols.Values.FirstOrDefault(x => x.Name == name) is { } e ? $"{e.Name} 1:{e.EffectiveLeverage}" : $"{name} none";
        Step("the kitchen sends the effective leverage of every symbol", withLeverage == Session.Symbols.Count,
            $"{withLeverage} of {Session.Symbols.Count}, account 1:{Session.Leverage}; {Eff("EURUSD")}, {Eff("XAUUSD")}, {Eff("BTCUSD")}; under min(account, max): {capped.Count}");
        _numbers["effective_leverage_symbols"] = withLeverage;
        _numbers["effective_leverage_capped_by_class"] = capped.Count;
        // A trade and the app's own margin preview against the kitchen's.
        var symbol = new[] { "EURUSD", "GBPUSD", "USDJPY", "XAUUSD", "BTCUSD" }
            .Select(name => Session.Symbols.Values.FirstOrDefault(x => x.Name == name))
            .FirstOrDefault(s => s is not null && Session.Quotes.TryGetValue(s.Id, out var q) && q.Bid > 0 && q.Ask > 0);
        if (symbol is null)
        {
            Step("an open symbol to trade", false, "none of EURUSD, GBPUSD, USDJPY, XAUUSD, BTCUSD trades now: the order steps are not run");
            return;
        }
        // Position ids before the order, so the new one can be found afterwards.
        var before = Session.Positions.Keys.ToHashSet();
        // The app's margin estimate for the minimum volume, taken before the position exists.
        var preview = Session.Calc.MarginUnits(symbol, Side.Buy, symbol.MinVolume);
        await PaceAsync();
        // A market order now, reading the price the request carried.
        var clientOrderId = Ids.New();
        var fill = Session.PlaceOrderAsync(clientOrderId, symbol.Id, OrderType.Market, Side.Buy, symbol.MinVolume, 0, 0, 0);
        // The request's price is looked up by client order id before awaiting the fill; when the
        // id is not in Requests it stays 0 and the step fails.
        var sentPrice = Session.Requests.TryGetValue(clientOrderId, out var req) ? req.Envelope.PlaceOrderReq.Price : 0;
        var outcome = await fill;
        await Until(() => Session.Journal.Any(j => j.Message.Contains("at screen")), 8000);
        // The first id not present before; 0 means no new position, which the next check handles.
        var positionId = Session.Positions.Keys.FirstOrDefault(id => !before.Contains(id));
        Step($"buy {Fixed.Lots(symbol.MinVolume)} {symbol.Name} carries the screen price",
            outcome.Accepted && sentPrice > 0,
            $"screen {Fixed.Price(sentPrice, symbol.Digits)}, filled {Fixed.Price(outcome.Price, symbol.Digits)}; journal: «{Session.Journal.LastOrDefault(j => j.Message.Contains("at screen"))?.Message}»");
        if (positionId == 0) { Step("the position opened", false, outcome.Accepted ? "not seen" : Loc.Reject(outcome.Reason)); return; }
        var position = Session.Positions[positionId];
        Step("the margin preview before the order", preview is not null, preview is { } m ? Fixed.Money(m) : "—");
        // Both the account margin and the floating profit of the last snapshot, up to one tick's lag.
        long bestMargin = long.MaxValue, bestProfit = long.MaxValue;
        string detail = "";
        // Up to 12 tries, 800 ms apart, ending early once the margin matches exactly and the
        // profit is within one unit.
        for (var attempt = 0; attempt < 12 && (bestMargin != 0 || bestProfit > 1); attempt++)
        {
            await Task.Delay(800);
            if (Session.Metrics is not { } metrics) continue;
            var calc = Session.Calc;
            var appMargin = calc.AccountMarginUnits(Session.Positions.Values);
            var appProfits = Session.Positions.Values.Select(x => calc.ProfitUnits(x)).ToList();
            if (appMargin is null || appProfits.Any(x => x is null)) continue;
            // App floating profit is the sum of each position's profit plus swaps; the server's is
            // equity minus balance minus credit.
            var appProfit = appProfits.Sum(x => x!.Value) + Session.Positions.Values.Sum(x => x.Swap);
            var kitchenProfit = metrics.Equity - metrics.Balance - Session.Credit;
            var dm = Math.Abs(appMargin.Value - metrics.Margin);
            var dp = Math.Abs(appProfit - kitchenProfit);
            // The first complete reading is always kept; later ones replace it only when the
            // summed differences are smaller.
            if (dm + dp >= (bestMargin == long.MaxValue ? long.MaxValue : bestMargin + bestProfit)) continue;
            (bestMargin, bestProfit) = (dm, dp);
            detail = $"margin app {appMargin} kitchen {metrics.Margin} (10^-8); floating app {appProfit} kitchen {kitchenProfit}; difference {dm} and {dp}";
        }
        // Values are in units of 10^-8, so the limit of 1,000,000 units is 0.01 of the account
        // currency.
        Step("margin and profit equal the kitchen's to 10^-8 (a cent at most while prices move)", bestMargin <= 1_000_000 && bestProfit <= 1_000_000, detail);
        _numbers["margin_difference_units"] = bestMargin;
        _numbers["profit_difference_units"] = bestProfit;
        // Close it again.
        await PaceAsync();
        var closed = await Session.CloseWholePositionAsync(Ids.New(), positionId);
        // Passes when the close is accepted and the position id has left Positions within the
        // wait.
        await Until(() => !Session.Positions.ContainsKey(positionId), 8000);
        Step($"the {symbol.Name} position closed again", closed.Accepted && !Session.Positions.ContainsKey(positionId),
            closed.Accepted ? $"at {Fixed.Price(closed.Price, symbol.Digits)}; journal: «{Session.Journal.LastOrDefault(j => j.Message.Contains(symbol.Name))?.Message}»" : Loc.Reject(closed.Reason));
    }
}
