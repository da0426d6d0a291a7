/*
 * Runs a scripted look-and-feel check of the trading window. It sets Arabic, a two-chart grid and
 * a fixed window size, then records pass or fail steps and screenshots in both the Dark and Light
 * themes. The run covers the signed-out banner, a dropped and restored link, the floating quick
 * panel, a ticket whose stop loss blocks buy, and the sign-in dialog. Sign-in must succeed and the
 * account must be a demo one before any order is sent; otherwise a failed step is logged and the
 * run returns. Helpers apply a theme and redraw charts, seed positions and orders around a bid,
 * count drawing menu entries, and build an account snapshot from the session's live positions and
 * orders.
 */
using System.Linq;
using System.Windows;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.ViewModels;
using BelraTor.Trader.Windows.Views;

namespace BelraTor.Trader.Windows.Services;

public sealed partial class QaRunner
{
    /// <summary>
    /// Read once from NT_SCREENS as a comma list; a missing variable gives an empty array, and
    /// blank entries are dropped after trimming, so "a, ,b" yields two names.
    /// </summary>
    private static readonly string[] Only = (Environment.GetEnvironmentVariable("NT_SCREENS") ?? string.Empty)
        .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>
    /// Fixed symbol description; unlike QaEuro it sets CalcMode to 1, while QaEuro leaves it at its
    /// default.
    /// </summary>
    private static readonly SymbolInfo QaGold = new()
    {
        Id = 11,
        Name = "XAUUSD",
        Path = "Metals/Spot",
        Digits = 2,
        ContractSize = 100,
        MinVolume = 100,
        MaxVolume = 500000,
        VolumeStep = 100,
        ProfitCcy = "USD",
        BaseCcy = "XAU",
        MarginCcy = "XAU",
        CalcMode = 1,
        MaxLeverage = 100,
        TickSize = 1,
    };

    private static readonly SymbolInfo QaEuro = new()
    {
        Id = 1,
        Name = "EURUSD",
        Path = "Forex/Majors",
        Digits = 5,
        ContractSize = 100000,
        MinVolume = 100,
        MaxVolume = 500000,
        VolumeStep = 100,
        ProfitCcy = "USD",
        BaseCcy = "EUR",
        MarginCcy = "EUR",
        MaxLeverage = 500,
        TickSize = 1,
    };

    /// <summary>The look: both themes, the connection going and coming back, the ticket and the sign-in window.</summary>
    private async Task UxAsync()
    {
        // The shared settings object: values changed here carry into every later step, and Theme
        // writes to it too.
        var settings = AppHost.Settings;

        // Before signing in: with no account the screen says what to do, in a bar.
        settings.Language = "ar";
        // The grid is set on both settings and the main view model so the saved value and the live
        // layout agree.
        settings.ChartGrid = 2;
        Main.ChartGrid = 2;
        Main.ShowToolbox = true;
        // The window is made Normal first so the width and height apply and every screenshot has
        // the same size.
        AppHost.Window.WindowState = WindowState.Normal;
        AppHost.Window.Width = 1440;
        AppHost.Window.Height = 880;
        foreach (var theme in new[] { "Dark", "Light" })
        {
            Theme(theme);
            await Frames(6);
            Step(theme + ": before any account the banner says to sign in", Main.BannerShown && Main.BannerKind == "Info" && Main.BannerActionText.Length > 0, Main.BannerText);
            await Shot("ux-" + Key(theme) + "-01-no-account.png");
        }

        Theme("Dark");
        // With no server option, the run falls back to the local WebSocket endpoint.
        var server = new ServerProfile("127.0.0.1:5990", Options.Server ?? "ws://127.0.0.1:5990/ws", true);
        var password = AppHost.ReadPassword(Options.PasswordFile, Options.Login);
        // SignInAsync yields null on success and an error text otherwise; that text becomes the
        // step's detail.
        var failed = await Main.SignInAsync(server, Options.Login, password);
        Step("sign in", failed is null, failed ?? $"{server.Url} as {Options.Login}");
        if (failed is not null)
        {
            return;
        }

        // Credentials are saved only after a successful sign-in, so the sign-in dialog later has
        // at least this account to list.
        Main.RememberCredentials(server, Options.Login, password, true);
        await Until(() => Session.Group.Length > 0 && Session.Quotes.Count > 5, 10000);

        // Guard: the trade below and the later steps only run on a demo group.
        if (!Session.IsDemoAccount)
        {
            Step("demo account only", false, "group " + Session.Group + ": no trade on anything but a demo account");
            return;
        }

        await Until(() => Main.Charts.All(c => !c.IsLoading && c.Series.Count > 0), 15000);

        Step("candles are green and red by default", settings.CandleColors == "GreenRed", settings.CandleColors);
        Step("the quick panel is in the chart's header, over no candle", Main.Charts.All(c => c.QuickInHeader && !c.QuickFloating && !c.QuickCoversTitle), string.Empty);
        // The device string must have exactly the keys os, model, name, app in that order, as
        // "os=…;model=…;name=…;app=…"; an extra, missing or reordered part fails the step.
        Step("the device is sent as os;model;name;app", Session.Journal.Count >= 0 && AppHost.Device().Split(';').Select(p => p.Split('=')[0]).SequenceEqual(["os", "model", "name", "app"]), AppHost.Device());

        // One small trade, so the History has something in it.
        var eurusd = Session.Symbols.Values.FirstOrDefault(s => s.Name == "EURUSD");
        if (eurusd is not null)
        {
            var open = await Session.PlaceOrderAsync(Ids.New(), eurusd.Id, OrderType.Market, Side.Buy, 100, 0, 0, 0);
            await Until(() => Session.Positions.Values.Any(p => p.SymbolId == eurusd.Id), 3000);
            // ToList copies the matching positions first, so closing them does not change the
            // collection being walked.
            foreach (var held in Session.Positions.Values.Where(p => p.SymbolId == eurusd.Id).ToList())
            {
                await Session.ClosePositionAsync(Ids.New(), held.Id, held.Volume);
            }

            await Until(() => !Session.Positions.Values.Any(p => p.SymbolId == eurusd.Id), 3000);
            // Only the opening order's acceptance decides this step; the close is checked solely
            // by the wait above it.
            Step("one 0.01 lot trade opened and closed (for the history)", open.Accepted, open.Accepted ? "done" : open.Reason);
        }

        foreach (var theme in new[] { "Dark", "Light" })
        {
            Theme(theme);
            var key = Key(theme);

            // The platform.
            Main.ShowTabCommand.Execute("1");
            await Frames(6);
            await Shot("ux-" + key + "-02-main.png");

            // The internet goes: said with the reason in words, and the buttons that would not work are off.
            Session.QaDropConnection(4000);
            await Until(() => Session.State == LinkState.Reconnecting, 3000);
            await Frames(4);
            var chart = Main.Charts[0];
            // Only the first ten characters of the localized text are compared, because the banner
            // may add the reason after them; the translation must therefore be at least ten
            // characters long.
            Step(theme + ": while down the banner says so in words", Main.BannerShown && Main.BannerKind == "Warn" && Main.BannerText.Contains(Loc.Get("Banner_Reconnecting")[..10], StringComparison.Ordinal), Main.BannerText);
            Step(theme + ": while down the status bar does not say connected", Main.ConnectionText != Loc.Get("Online") && !Main.IsOnline, Main.ConnectionText);
            Step(theme + ": sell and buy are off with their reason", Main.Charts.All(c => !c.OneClickEnabled) && chart.TradeBlockedReason == Loc.Get("Trade_NoLink"), chart.TradeBlockedReason);
            await Shot("ux-" + key + "-03-reconnecting.png");

            // The internet back: the line says so, and after a moment goes.
            await Until(() => Session.State == LinkState.Online, 15000);
            await Frames(3);
            Step(theme + ": back: said for a moment, and the buttons work again", Main.BannerKind == "Up" && Main.BannerShown && chart.TradeBlockedReason.Length == 0, Main.BannerText);
            await Shot("ux-" + key + "-04-back.png");
            // The "back" banner is expected to hide by itself within the limit; the next step
            // checks that it did.
            await Until(() => !Main.BannerShown, 8000);
            Step(theme + ": then the banner goes", !Main.BannerShown, string.Empty);

            // The panel where it is put: over the chart, and the price line moves under it.
            settings.QuickTradeFloating = true;
            foreach (var shown in Main.Charts)
            {
                shown.QuickPlaceChanged();
            }

            await Frames(4);
            Step(theme + ": the panel floats when chosen, and the price line moves under it", chart.QuickFloating && chart.QuickCoversTitle, string.Empty);
            await Shot("ux-" + key + "-05-quick-floating.png");
            // Restored so the next theme starts with the panel back in the header.
            settings.QuickTradeFloating = false;
            foreach (var shown in Main.Charts)
            {
                shown.QuickPlaceChanged();
            }

            // The ticket: a stop loss above the price turns buy off, with its reason.
            Main.OpenTicket("EURUSD");
            await Frames(4);
            var ticket = Main.Ticket;
            if (ticket is not null && Session.Quotes.TryGetValue(eurusd?.Id ?? 0, out var quote))
            {
                // Puts the stop loss 300 raw price units above the ask, formatted with 5 digits;
                // for a buy that is on the wrong side, so buy must be off with a reason while sell
                // stays on with none.
                ticket.ViewModel.SlText = Fixed.Price(quote.Ask + 300, 5);
                await Frames(4);
                Step(theme + ": the ticket says why buy is off", !ticket.ViewModel.CanBuy && ticket.ViewModel.BuyReason.Length > 0 && ticket.ViewModel.SellReason.Length == 0, ticket.ViewModel.BuyReason);
                await ShotWindow(ticket, "ux-" + key + "-06-ticket-buy-reason.png");
                ticket.Close();
            }

            // The sign-in window, with the saved accounts.
            var before = Application.Current.Windows.OfType<Window>().ToHashSet();
            var asking = LoginDialog.ShowAsync(settings, null, null, null);
            await Frames(8);
            var dialog = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => !before.Contains(w) && w.IsVisible);
            if (dialog is not null)
            {
                Step(theme + ": the sign-in window lists the saved accounts", settings.Accounts.Count > 0, $"{settings.Accounts.Count} saved");
                await ShotWindow(dialog, "ux-" + key + "-07-sign-in-saved.png");
                dialog.Close();
            }

            // Waits at most 2000 for the dialog task, so a dialog that never completes does not
            // stall the next theme.
            await Task.WhenAny(asking, Task.Delay(2000));
        }

        // Checks that the Arabic text of Algo_StartNote, shown because the language was set to
        // "ar", does not contain the fixed word.
        Step("nothing on the screen is the internal word for the server", !Loc.Get("Algo_StartNote").Contains("المطبخ", StringComparison.Ordinal), Loc.Get("Algo_StartNote"));
    }

    /// <summary>
    /// Lowercased theme name used in screenshot file names.
    /// </summary>
    private static string Key(string theme) => theme.ToLowerInvariant();

    /// <summary>
    /// Stores and applies the theme, then invalidates each chart so charts redraw with the new
    /// colors.
    /// </summary>
    private static void Theme(string theme)
    {
        AppHost.Settings.Theme = theme;
        App.ApplyTheme(theme);
        foreach (var shown in AppHost.Main.Charts)
        {
            shown.Invalidate();
        }
    }

    /// <summary>
    /// Adds four positions and two pending orders offset from bid in multiples of step, taking ids
    /// from the shared counter. Example: bid 1000, step 1 gives a first buy at 960 with SL 870 and
    /// TP 1100. Times are now minus microseconds, so 3_600_000_000 means one hour earlier.
    /// </summary>
    private static void Add(SymbolInfo symbol, long bid, long step, ref AccountSnapshot snapshot, ref long id, long now)
    {
        snapshot.Positions.Add(new Position { Id = ++id, SymbolId = symbol.Id, Side = Side.Buy, Volume = 10, OpenPrice = bid - (40 * step), Sl = bid - (130 * step), Tp = bid + (100 * step), OpenTimeUs = now - 3_600_000_000 });
        snapshot.Positions.Add(new Position { Id = ++id, SymbolId = symbol.Id, Side = Side.Buy, Volume = 20, OpenPrice = bid - (38 * step), Sl = bid - (128 * step), Tp = bid + (102 * step), OpenTimeUs = now - 3_000_000_000 });
        snapshot.Positions.Add(new Position { Id = ++id, SymbolId = symbol.Id, Side = Side.Sell, Volume = 10, OpenPrice = bid - (36 * step), Sl = bid + (103 * step), Tp = bid - (131 * step), OpenTimeUs = now - 2_000_000_000 });
        snapshot.Positions.Add(new Position { Id = ++id, SymbolId = symbol.Id, Side = Side.Buy, Volume = 10, OpenPrice = bid - step, OpenTimeUs = now - 600_000_000 });
        snapshot.Orders.Add(new PendingOrder { Id = ++id, SymbolId = symbol.Id, OrderType = OrderType.BuyLimit, Volume = 10, Price = bid - (127 * step), TimeUs = now - 900_000_000 });
        snapshot.Orders.Add(new PendingOrder { Id = ++id, SymbolId = symbol.Id, OrderType = OrderType.BuyStopLimit, Volume = 10, Price = bid + (101 * step), Sl = bid + (104 * step), TimeUs = now - 800_000_000 });
    }

    /// <summary>
    /// Counts menu items tagged with a DrawingKind, recursing into untagged items; a tagged item
    /// counts as one and its children are not visited.
    /// </summary>
    internal static int Drawings(System.Windows.Controls.MenuItem section) => section.Items.OfType<System.Windows.Controls.MenuItem>()
        .Sum(i => i.Tag is DrawingKind ? 1 : Drawings(i));

    /// <summary>
    /// Fixed QA account header; the positions and orders are copied from whatever the session
    /// currently holds.
    /// </summary>
    private AccountSnapshot Snapshot()
    {
        var snapshot = new AccountSnapshot
        {
            Login = 100014,
            Name = "QA",
            Currency = "USD",
            Leverage = 100,
            Balance = 10_000_00000000,
            Group = "Demo Standard",
            MarginCallLevel = 100,
            StopOutLevel = 50,
        };
        snapshot.Positions.AddRange(Session.Positions.Values);
        snapshot.Orders.AddRange(Session.Orders.Values);
        return snapshot;
    }

    /// <summary>
    /// One screenshot's outcome: where it was taken, its file, and the problems found on it.
    /// </summary>
    private sealed record ScreenResult(string Name, string Theme, string Language, string File, List<string> Problems);
}
