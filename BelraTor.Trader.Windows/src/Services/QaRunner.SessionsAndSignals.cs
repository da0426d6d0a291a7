/*
 * Runs QA checks for account sessions, reopening from a saved token, demo sign-up, and BelraTor
 * Trend signals computed on archive bars. Each check records its outcome through Step with a
 * label, a pass flag and a detail text. The session check ends by signing in again and saving the
 * settings, which is the state the reopen check requires. The signals check injects symbols,
 * account data and quotes into Session before SignalChartAsync looks up symbols by name.
 */
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Indicators;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Services;

public sealed partial class QaRunner
{
    /// <summary>
    /// Each stage builds on the one before it: sign in, add a second device, sign out, reopen from
    /// the kept token, sign out by hand, probe both tokens, sign out of all devices, then sign in
    /// once more.
    /// </summary>
    private async Task SessionsAsync()
    {
        var settings = AppHost.Settings;
        if (Options.Server is not { Length: > 0 } || Options.Login <= 0 || Options.PasswordFile is null
            || !Options.Server.StartsWith("ws://127.0.0.1", StringComparison.Ordinal))
        {
            Step("the sessions check needs a local kitchen (ws://127.0.0.1...), a login and a password file", false, "nothing sent");
            return;
        }
        var server = new ServerProfile("BelraTor-Local", Options.Server, true);
        var login = Options.Login;
        var password = AppHost.ReadPassword(Options.PasswordFile, login);
        // A null error means the sign-in succeeded, which is how every check below reads it.
        var error = await Main.SignInAsync(server, login, password, null, false);
        // The credentials are remembered so the vault holds a token, which the second step
        // compares with the live session token.
        Main.RememberCredentials(server, login, password, true);
        var token = Session.SessionToken;
        // To pass, there must be no error, the token must start with "v2.", and the expiry must be
        // 0, which the detail text shows as valid until sign-out.
        Step("sign in with the password gives a token without an end",
            error is null && token.StartsWith("v2.", StringComparison.Ordinal) && Session.SessionTokenExpiresMs == 0,
            error ?? $"token v2, end {Session.SessionTokenExpiresMs} (0 = until sign-out)");
        Step("the token is kept on this computer although it has no end",
            PasswordVault.LoadToken(server.Name, login) == token, "DPAPI, sessions.dat");

        // Another device of the same account stays in when this one signs out.
        if (error is not null)
        {
            // Without a session the remaining stages have nothing to test, and the failed steps
            // above are already recorded.
            return;
        }

        // A separate TradingSession, with its own dispatcher on the current thread and its own
        // descriptor string, acts as the second device of the same login.
        var other = new TradingSession(new WpfUiDispatcher(System.Windows.Threading.Dispatcher.CurrentDispatcher), "os=QA;name=OTHER-DEVICE;app=qa");
        var otherError = await other.SignInAsync(server, login, password, null, false);
        var otherToken = other.SessionToken;
        Step("another device signs in to the same account", otherError is null && other.State == LinkState.Connected,
            otherError ?? "online");
        // Signing out the main session means SignInFromSavedOrAskAsync has to restore it from the
        // kept token.
        await Session.SignOutAsync();

        // Open the app again: the kept token is used, no sign-in window.
        var shownBefore = Views.LoginDialog.Shown;
        await Main.SignInFromSavedOrAskAsync();
        // Waits up to 15000 ms for the reconnect. The LoginDialog.Shown counter taken before must
        // be unchanged for the step to pass.
        await Until(() => Session.State == LinkState.Connected, 15000);
        // The last journal entry that starts with "Connecting to" is shown only in the detail
        // text.
        var lastAttempt = Session.Journal.LastOrDefault(j => j.Message.StartsWith("Connecting to", StringComparison.Ordinal));
        Step("opened again with the saved token and no sign-in window",
            Session.State == LinkState.Connected && Views.LoginDialog.Shown == shownBefore && Session.HasSessionToken,
            $"{Session.Login} · sign-in windows {Views.LoginDialog.Shown - shownBefore} · {lastAttempt?.Message}");

        // Signing out is one question; then this computer keeps nothing and the server is told.
        var heldToken = Session.SessionToken;
        // Clearing the list means the count after the command holds only the question this
        // sign-out asks, and exactly one is expected.
        _questions.Clear();
        await Main.SignOutCommand.ExecuteAsync(null);
        Step("a sign-out by hand asks first, is told to the server, and erases what this computer kept",
            _questions.Count == 1 && settings.SignedOut && PasswordVault.LoadToken(server.Name, login) is null
            && PasswordVault.Load(server.Name, login) is null && PasswordVault.PendingSignOuts().Count == 0, $"«{Main.Notice}»");
        // The token held before the sign-out is probed on a fresh connection and is expected to be
        // refused with "session_ended".
        var oldTokenError = await TokenRefusedAsync(server, login, heldToken);
        Step("the server refuses the old token of this device", oldTokenError == "session_ended", oldTokenError ?? "accepted");
        // The other device passes only if it is still connected and its own token is still
        // accepted, that is, the probe returns null.
        Step("the other device stays signed in", other.State == LinkState.Connected
            && await TokenRefusedAsync(server, login, otherToken) is null, other.State.ToString());

        // "Sign out of all devices" ends the other device at once.
        error = await Main.SignInAsync(server, login, password, null, false);
        Main.RememberCredentials(server, login, password, true);
        // The other device's token is read again after this wait, so the last probe uses the token
        // it holds now.
        await Until(() => other.State == LinkState.Connected, 5000);
        otherToken = other.SessionToken;
        _questions.Clear();
        await Main.SignOutAllDevicesCommand.ExecuteAsync(null);
        // Waits up to 8000 ms for the other device to reach SessionEnded. The step also requires
        // its StateDetail to be "session_ended".
        await Until(() => other.State == LinkState.SessionEnded, 8000);
        Step("\"Sign out of all devices\" ends the other device at once",
            error is null && other.State == LinkState.SessionEnded && other.StateDetail == "session_ended",
            $"other device: {other.State} {other.StateDetail}; «{Main.Notice}»");
        Step("every device's token is refused", await TokenRefusedAsync(server, login, otherToken) == "session_ended", "session_ended");
        // Closes the second session object before the final sign-in.
        await other.SignOutAsync();

        // Leave the state usable for the next runs: signed in again with the saved token.
        error = await Main.SignInAsync(server, login, password, null, false);
        // The settings are saved so the next run finds LastLogin and the accounts that ReopenAsync
        // checks for.
        Main.RememberCredentials(server, login, password, true); settings.Save();
        Step("signed in again for the reopen run", error is null && !settings.SignedOut && PasswordVault.LoadToken(server.Name, login) is not null,
            error ?? "kept");
    }

    /// <summary>Tries a session with one token on a second connection; returns the error ("session_ended" if the token was refused).</summary>
    private static async Task<string?> TokenRefusedAsync(ServerProfile server, long login, string token)
    {
        // A throwaway session signs in with an empty password and only the token. It signs out
        // afterwards whatever the result, and null means the token was accepted.
        var probe = new TradingSession(new WpfUiDispatcher(System.Windows.Threading.Dispatcher.CurrentDispatcher), "os=QA;name=PROBE;app=qa");
        var error = await probe.SignInAsync(server, login, string.Empty, token, false);
        await probe.SignOutAsync();
        return error;
    }

    /// <summary>Opens as the app does at start, on the last account from what this computer kept, with no sign-in window.</summary>
    private async Task ReopenAsync()
    {
        // The precondition needs a positive LastLogin and at least one saved account.
        var settings = AppHost.Settings;
        // The sessions run leaves such a folder behind.
        if (settings.LastLogin <= 0 || settings.Accounts.Count == 0)
        {
            Step("reopen check needs a settings folder with an account signed in before", false, "none here: nothing sent");
            return;
        }
        // The saved server name and login are captured before starting, so the step can compare
        // them with what the session ends up on.
        var (server, login) = (settings.LastServer, settings.LastLogin);
        var shownBefore = Views.LoginDialog.Shown;
        // The start is not awaited at once: if it shows a sign-in window it would wait for input.
        // The run waits up to 20000 ms for either a connection or a window, closes any window, and
        // then awaits.
        var start = Main.SignInFromSavedOrAskAsync();
        // A sign-in window means the saved account did not open: it is closed, so the run ends.
        await Until(() => Session.State == LinkState.Connected || Views.LoginDialog.Current is not null, 20000);
        Views.LoginDialog.Current?.Close();
        await start;
        Step("the app opens on the last account, with no sign-in window",
            Session.State == LinkState.Connected && Session.Server?.Name == server && Session.Login == login && Views.LoginDialog.Shown == shownBefore,
            $"{Session.Server?.Name} · {Session.Login} (last {server} · {login}) · sign-in windows {Views.LoginDialog.Shown - shownBefore}");
    }

    /// <summary>Opens a demo account through the sign-up window on the home server (this run's own) and checks it is signed in.</summary>
    private async Task DemoAsync()
    {
        // When a server option is given, it becomes the home server under ServerProfile.HomeName
        // before the sign-up window opens.
        if (Options.Server is not null) Main.UseHome(new ServerProfile(ServerProfile.HomeName, Options.Server, true));
        // The dialog task is kept and awaited only after a window has been closed; its bool result
        // says whether an account opened.
        var signup = Views.DemoSignupDialog.ShowAsync(Main);
        await Until(() => Views.DemoSignupDialog.Current is { IsVisible: true }, 10000);
        if (Views.DemoSignupDialog.Current is not { } window)
        {
            Step("the sign-up window opens", false, "no window");
            return;
        }
        // A few frames let the window lay out, so its visible boxes can be found.
        await Frames(4);
        // The boxes one types in, in the window's order: first name, last name, e-mail, phone.
        foreach (var (box, text) in Find<System.Windows.Controls.TextBox>(window).Where(b => b.IsVisible && !b.IsReadOnly)
                     .Zip(new[] { "Qa", "Tester", "qa@example.com", "+9647701234567" }))
            box.Text = text;
        // First throws if the window has no DatePicker.
        Find<System.Windows.Controls.DatePicker>(window).First().SelectedDate = new DateTime(1990, 1, 1);
        await ShotWindow(window, "demo-01-sign-up.png");
        // The button is found by its localized caption, so it follows the current language.
        Click(window, Localization.Loc.Get("Demo_Open"));
        // If the credentials window appears within 20000 ms it is captured and closed. Otherwise
        // the sign-up window is closed, so the awaited dialog task can finish either way.
        await Until(() => Views.DemoSignupDialog.CredentialsWindow is not null, 20000);
        if (Views.DemoSignupDialog.CredentialsWindow is { } credentials)
        {
            await Frames(4);
            await ShotWindow(credentials, "demo-02-credentials.png");
            credentials.Close();
        }
        else window.Close();
        var opened = await signup;
        // Passes only if the dialog reports an open, the session is connected on a demo account,
        // and its login matches the last opened one.
        Step("a demo account opens and is signed in",
            opened && Session.State == LinkState.Connected && Session.Login == Views.DemoSignupDialog.LastOpened?.Login && Session.IsDemoAccount,
            $"{Session.Server?.Name} · {Session.Login} · {Session.Group}");
    }

    /// <summary>
    /// Reads a CSV of bars, skipping empty lines, lines starting with '#' and a header starting
    /// with "time", and keeps only the last count lines. Columns are time, open, high, low, close
    /// and tick volume. Prices are parsed to fixed values with the given digits, and an unparsable
    /// price or volume becomes 0. A line with fewer than six fields throws. For example, 60000 data
    /// lines with count 50000 give the newest 50000 bars.
    /// </summary>
    private static System.Collections.Generic.List<Bar> ArchiveBars(string file, int digits, int count)
    {
        var lines = System.IO.File.ReadLines(file).Where(l => l.Length > 0 && l[0] != '#' && !l.StartsWith("time", StringComparison.Ordinal)).TakeLast(count);
        var bars = new System.Collections.Generic.List<Bar>();
        foreach (var line in lines)
        {
            var fields = line.Split(',');
            bars.Add(new Bar
            {
                TimeSec = DateTimeOffset.Parse(fields[0], System.Globalization.CultureInfo.InvariantCulture).ToUnixTimeSeconds(),
                Open = Fixed.ParsePrice(fields[1], digits).GetValueOrDefault(), High = Fixed.ParsePrice(fields[2], digits).GetValueOrDefault(),
                Low = Fixed.ParsePrice(fields[3], digits).GetValueOrDefault(), Close = Fixed.ParsePrice(fields[4], digits).GetValueOrDefault(),
                TickVolume = long.TryParse(fields[5], System.Globalization.CultureInfo.InvariantCulture, out var volume) ? volume : 0
            });
        }
        return bars;
    }

    /// <summary>
    /// Needs an archive folder, from the option or NT_HISTORY, with XAUUSD and EURUSD subfolders.
    /// The language and window size are set first, so every screenshot has the same layout.
    /// </summary>
    private async Task SignalsAsync()
    {
        var history = Options.HistoryDir ?? Environment.GetEnvironmentVariable("NT_HISTORY");
        if (history is null || !System.IO.Directory.Exists(System.IO.Path.Combine(history, "XAUUSD")) || !System.IO.Directory.Exists(System.IO.Path.Combine(history, "EURUSD")))
        {
            Step("the price archive (--history or NT_HISTORY) with XAUUSD and EURUSD", false, history ?? "not given");
            return;
        }
        AppHost.Settings.Language = "ar";
        AppHost.Window.WindowState = System.Windows.WindowState.Normal;
        AppHost.Window.Width = 1600;
        AppHost.Window.Height = 960;
        // Each symbol gets 50000 M1 and 3000 H1 bars, parsed with 2 digits for gold and 5 for the
        // euro.
        var gold = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Bar>>
        {
            ["M1"] = ArchiveBars(System.IO.Path.Combine(history, "XAUUSD", "XAUUSD-M1.csv"), 2, 50000),
            ["H1"] = ArchiveBars(System.IO.Path.Combine(history, "XAUUSD", "XAUUSD-H1.csv"), 2, 3000)
        };
        var euro = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Bar>>
        {
            ["M1"] = ArchiveBars(System.IO.Path.Combine(history, "EURUSD", "EURUSD-M1.csv"), 5, 50000),
            ["H1"] = ArchiveBars(System.IO.Path.Combine(history, "EURUSD", "EURUSD-H1.csv"), 5, 3000)
        };
        // Passes when more than 20000 gold M1 bars and more than 2000 euro H1 bars were read. The
        // detail shows the time of the last bar of each.
        Step("real bars from the price archive", gold["M1"].Count > 20000 && euro["H1"].Count > 2000,
            $"XAUUSD {gold["M1"].Count} M1 to {DateTimeOffset.FromUnixTimeSeconds(gold["M1"][^1].TimeSec):yyyy-MM-dd HH:mm}, EURUSD {euro["H1"].Count} H1 to {DateTimeOffset.FromUnixTimeSeconds(euro["H1"][^1].TimeSec):yyyy-MM-dd HH:mm}");

        var symbols = new SymbolList();
        symbols.Symbols.Add(QaEuro);
        symbols.Symbols.Add(QaGold);
        // The injected envelopes stand in for server data: the symbol list first, because
        // SignalChartAsync looks up symbols in Session.Symbols, then the account snapshot and
        // metrics.
        Session.QaInject(new Envelope { SymbolList = symbols });
        Session.QaInject(new Envelope { AccountSnapshot = new AccountSnapshot { Currency = "USD", Leverage = 100, Balance = 1_000_000_000_000L, Group = "Demo Standard" } });
        Session.QaInject(new Envelope { AccountMetrics = new AccountMetrics { Balance = 1_000_000_000_000L, Equity = 1_000_000_000_000L, FreeMargin = 1_000_000_000_000L } });
        // Both quotes share one server timestamp. The bid is the last M1 close, and the ask is
        // that close plus 11 or 6 in fixed units.
        var stamp = Session.ServerNowUs;
        var quotes = new QuoteBatch();
        quotes.Quotes.Add(new Quote { SymbolId = QaGold.Id, Bid = gold["M1"][^1].Close, Ask = gold["M1"][^1].Close + 11, TsUs = stamp });
        quotes.Quotes.Add(new Quote { SymbolId = QaEuro.Id, Bid = euro["M1"][^1].Close, Ask = euro["M1"][^1].Close + 6, TsUs = stamp });
        Session.QaInject(new Envelope { QuoteBatch = quotes });
        await Frames(4);

        Main.TileCharts = false;
        var goldM30 = await SignalChartAsync("XAUUSD", "M30", gold, "signals-01-xauusd-m30.png");
        if (goldM30.Item1 is not null)
        {
            await SignalPanelAsync(goldM30.Item1);
        }
        var euroM30 = await SignalChartAsync("EURUSD", "M30", euro, "signals-02-eurusd-m30.png");
        // At 300 seconds, M5 falls under the no-signals rule of SignalChartAsync, hence the
        // screenshot name.
        await SignalChartAsync("XAUUSD", "M5", gold, "signals-09-xauusd-m5-no-signals.png");

        // The newest signal of each chart, its window over the live chart.
        foreach (var attempt in new System.Func<Task<(ChartViewModel?, TrendState?, SymbolInfo)>>[]
        {
            () => Task.FromResult(euroM30), () => Task.FromResult(goldM30), () => SignalChartAsync("XAUUSD", "M15", gold, "signals-04-xauusd-m15.png"),
            () => SignalChartAsync("EURUSD", "H1", euro, "signals-05-eurusd-h1.png"), () => SignalChartAsync("XAUUSD", "M5", gold, "signals-06-xauusd-m5.png"),
            () => SignalChartAsync("EURUSD", "M15", euro, "signals-07-eurusd-m15.png")
        })
        {
            var (chart, state, symbol) = await attempt();
            if (chart is null)
            {
                continue;
            }
            var signal = state?.Latest;
            if (signal is { Exit: SignalExit.Open })
            {
                // The signal's chart is shown and made active, so the screenshot and the trade
                // window both belong to it.
                Main.ShowTradeChart(symbol.Name);
                Main.ActiveChart = chart;
                await Shot($"signals-08-open-signal-{symbol.Name.ToLowerInvariant()}-{chart.Timeframe.Name.ToLowerInvariant()}.png");
                var window = Views.SignalTradeDialog.Build(chart, symbol, signal);
                window.Show();
                await Frames(6);
                await ShotWindow(window, "signals-03-trade-window-" + symbol.Name.ToLowerInvariant() + ".png");
                window.Close();
                Step("the trade window of the open " + symbol.Name + " signal", true,
                    $"{(signal.IsBuy ? "buy" : "sell")} at {Fixed.Price(signal.Entry, symbol.Digits)}, stop {Fixed.Price(signal.StopNow, symbol.Digits)}, target 1 {Fixed.Price(signal.Target1, symbol.Digits)}");
                break;
            }
        }
    }

    /// <summary>
    /// Shows the symbol's chart at the given period, clears its indicators, and loads H1 bars for
    /// periods of 3600 s or more and M1 bars otherwise. It does the same for every other frame the
    /// trend uses, then adds nt_trend and reads its TrendState. M30 (1800 s), for example, gets the
    /// M1 list, and H1 gets the H1 list.
    /// </summary>
    private async Task<(ChartViewModel?, TrendState?, SymbolInfo)> SignalChartAsync(
        string name, string period,
        System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Bar>> bars, string shot)
    {
        // First throws if the symbol was not injected, so SignalsAsync must inject the symbol list
        // before calling this.
        var symbol = Session.Symbols.Values.First(s => s.Name == name);
        Main.ShowTradeChart(name);
        var chart = Main.ActiveChart!;
        chart.SetTimeframe(period);
        await Frames(2);
        // Clearing first guarantees that Indicators[0] below is the trend just added.
        chart.Indicators.Clear();
        var timeframe = Timeframe.Parse(period);
        chart.LoadBars(timeframe.Seconds >= 3600 ? bars["H1"] : bars["M1"]);
        foreach (var seconds in BelraTorTrend.Def.Frames.Where(s => s != timeframe.Seconds))
        {
            chart.QaLoadFrame(seconds, seconds >= 3600 ? bars["H1"] : bars["M1"]);
        }
        chart.AddIndicator(IndicatorSpec.Of("nt_trend"));
        chart.ResetScale();
        chart.AutoScroll = true;
        await Frames(8);
        var state = chart.TrendOf(chart.Indicators[0]);
        // Frames above 300 s pass with at least one signal and a nonzero direction on every frame.
        // At 300 s or less, the state must report NoSignalsHere with an empty signal list, so M5
        // passes only when it shows nothing.
        var finishedHere = timeframe.Seconds > 300
            ? state is { Signals.Count: > 0 } && state.Frames.All(f => f.Direction != 0)
            : state is { NoSignalsHere: true, Signals: { } nothing } && nothing.Count == 0;
        var stats = state?.Stats;
        Step("BelraTor Trend on " + name + " " + period, finishedHere,
            stats is null
                ? "no state"
                : $"{chart.Series.Count} bars, asset {state!.Asset}, {stats.Signals} signals: target 1 {TrendStats.Percent(stats.Target1, stats.Decided)}%, target 2 {TrendStats.Percent(stats.Target2, stats.Decided)}%, target 3 {TrendStats.Percent(stats.Target3, stats.Decided)}%, stop {TrendStats.Percent(stats.Stopped, stats.Decided)}%, reversed {TrendStats.Percent(stats.Reversed, stats.Decided)}%, net {stats.NetPoints} points; frames {string.Join(" ", state.Frames.Select(f => f.Name + (f.Direction > 0 ? "+" : f.Direction < 0 ? "-" : "0")))}");

        var signal = state?.Latest;
        if (signal is not null)
        {
            Step(name + ": the newest signal", true,
                $"{(signal.IsBuy ? "buy" : "sell")}{(signal.Strong ? " strong" : string.Empty)} at {DateTimeOffset.FromUnixTimeSeconds(signal.Time):yyyy-MM-dd HH:mm}, entry {Fixed.Price(signal.Entry, symbol.Digits)}, stop {Fixed.Price(signal.StopLoss, symbol.Digits)}, targets {Fixed.Price(signal.Target1, symbol.Digits)} / {Fixed.Price(signal.Target2, symbol.Digits)} / {Fixed.Price(signal.Target3, symbol.Digits)}, {signal.Exit}, targets reached {signal.Reached}");
        }
        if (state is not null)
        {
            // The profile is looked up by symbol name, path and frame seconds, and is reported for
            // information only.
            var profile = BelraTorTrend.ProfileFor(symbol.Name, symbol.Path, timeframe.Seconds);
            Step(name + " " + period + ": the lab's setting (default)", true,
                $"stop {profile.Stop} ATR, targets {profile.T1}/{profile.T2}/{profile.T3} times the stop, {(profile.Breakeven ? "stop to the entry after target 1" : "stop stays")}");
        }
        // The same bars with the script's tables, then with the ATR set by hand, for comparison.
        foreach (var (tables, label) in new[] { (1, "the script's tables"), (2, "ATR by hand") })
        {
            var parameters = BelraTorTrend.Def.Defaults;
            parameters[6] = tables;
            var instance = new IndicatorInstance(BelraTorTrend.Def, parameters);
            instance.Update(chart.PreviewBars());
            if (instance.Annotations(chart.SignatureContext())?.State is TrendState flat)
            {
                var totals = flat.Stats;
                Step($"{name} {period} with {label} (for comparison)", true,
                    $"{totals.Signals} signals: target 1 {TrendStats.Percent(totals.Target1, totals.Decided)}%, target 2 {TrendStats.Percent(totals.Target2, totals.Decided)}%, target 3 {TrendStats.Percent(totals.Target3, totals.Decided)}%, stop {TrendStats.Percent(totals.Stopped, totals.Decided)}%, reversed {TrendStats.Percent(totals.Reversed, totals.Decided)}%, net {totals.NetPoints} points");
            }
        }
        await Shot(shot);
        // The chart is always returned here. The null case of the tuple is checked by callers.
        return (chart, state, symbol);
    }

    /// <summary>
    /// Keeps at least 2100 ms between calls. If 700 ms have passed since the last call, it waits
    /// 1400 ms. While the stopwatch is not running, it does not wait and starts it.
    /// </summary>
    private async Task PaceAsync()
    {
        if (_pace.IsRunning && _pace.ElapsedMilliseconds < 2100)
        {
            await Task.Delay(2100 - (int)_pace.ElapsedMilliseconds);
        }
        _pace.Restart();
    }
}
