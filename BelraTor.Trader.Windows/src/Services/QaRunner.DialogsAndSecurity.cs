/*
 * Drives the QA pass that opens the app's dialogs and tool windows one by one, and runs a sign-in
 * and read-only check against a live server. DialogsAsync passes each opener to Modal. When a
 * callback is given, it gets the open window and switches tabs, list items or ticket modes so
 * ScreenWindow can capture extra states. SecurityAsync signs in with a password and a two-step
 * code, places trades, signs in again with the investor password, and records each outcome with
 * Step. WrongCode and Code build time-based one-time codes from the base32 secret file, so the
 * test can type both a refused code and an accepted one.
 */
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using BelraTor.Trader.Core;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Indicators;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Windows.Algo;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.ViewModels;
using BelraTor.Trader.Windows.Views;
using BelraTor.Algo.Hosting;

namespace BelraTor.Trader.Windows.Services;

public sealed partial class QaRunner
{
    /// <summary>
    /// The three passed drawings are opened first in the drawing-properties loop. The rest of that
    /// loop is built here from the catalog.
    /// </summary>
    private async Task DialogsAsync(ChartViewModel chart, DrawingObject trend, DrawingObject fib, DrawingObject text)
    {
        var settings = AppHost.Settings;
        // Fixed ids 5001 and 6001 are indexed directly, so the session must already hold that
        // position and that order before this runs.
        var position = Session.Positions[5001];
        var order = Session.Orders[6001];
        await Modal("about", Dialogs.AboutAsync, null);
        await Modal("confirm", () => Dialogs.ConfirmAsync(Loc.Get("OneClickWarning"), Loc.Get("OneClick"), false), null);
        await Modal("confirm-destructive",
            () => Dialogs.ConfirmAsync(Loc.Format("ConfirmDeleteDrawings", 3, "XAUUSD"), null, true), null);
        await Modal("shortcuts", () =>
        {
            Main.ShowShortcutsCommand.Execute(null);
            return Task.CompletedTask;
        }, null);
        await Modal("prompt", () => Dialogs.PromptAsync(Loc.Get("SaveTemplate"), Loc.Get("TemplateName"), "XAUUSD M30"), null);
        await Modal("partial-close", () => Dialogs.PartialCloseAsync(position, QaGold), null);
        await Modal("modify-position", () => Dialogs.ModifyAsync(
            Loc.Format("ModifyTitle", position.Id),
            new Dialogs.ModifyInput(QaGold, true, null, position.Sl, position.Tp, () => position.OpenPrice)), null);
        await Modal("modify-order", () => Dialogs.ModifyAsync(
            Loc.Format("ModifyTitle", order.Id),
            new Dialogs.ModifyInput(QaGold, true, order.Price, order.Sl, order.Tp, () => order.Price)
            {
                Type = order.OrderType,
                Expiration = OrderExpiration.Gtd,
                ExpiresUs = Session.ServerNowUs + 7_200_000_000,
            }), null);
        await Modal("sign-in", () => LoginDialog.ShowAsync(settings, null, null, null), null);
        await Modal("two-step-code", () => TotpDialog.AskAsync(100014, "BelraTor-Demo", null), null);
        await Modal("settings", () => SettingsDialog.ShowAsync(settings), null);
        // With more than two entries, the second one is selected to capture its preview. The
        // search box is then filled and cleared again, so the dialog is left with no filter.
        await Modal("indicators", () => IndicatorsDialog.ShowAsync(chart), async window =>
        {
            var list = Find<ListBox>(window).FirstOrDefault();
            if (list?.Items is { Count: > 2 })
            {
                list.SelectedIndex = 1;
                await Frames(6);
                await ScreenWindow("indicators-preview", window);
            }
            var search = Find<TextBox>(window).FirstOrDefault();
            if (search is not null)
            {
                search.Text = "%R";
                await Frames(6);
                await ScreenWindow("indicators-search", window);
                search.Text = string.Empty;
            }
        });
        await Modal("chart-properties", () => ChartPropertiesDialog.ShowAsync(chart, settings), async window =>
        {
            var tabs = Find<TabControl>(window).FirstOrDefault();
            if (tabs is not null)
            {
                // Tab switching starts at index 1. The file name uses i + 1, so the second tab is
                // saved as tab2.
                for (var i = 1; i < tabs.Items.Count; i++)
                {
                    tabs.SelectedIndex = i;
                    await Frames(4);
                    await ScreenWindow($"chart-properties-tab{i + 1}", window);
                }
            }
        });
        await Modal("drawings-list", () => DrawingsDialog.ShowAsync(chart), null);
        var bars = chart.Series;
        // Takes the first kind of each catalog group, drops the three kinds already covered by
        // trend, fib and text, and removes duplicates. Each kind gets a sample anchored from 50
        // bars back (or bar 0 on a shorter series) at its Low to the last bar's High. The series
        // needs at least one bar. The query is lazy and is built when the foreach below runs.
        var samples = DrawingCatalog.Groups
            .Select(g => g.Item2.FirstOrDefault())
            .Where(k => k is not (DrawingKind.TrendLine or DrawingKind.FibRetracement or DrawingKind.Text))
            .Distinct()
            .Select(kind => new DrawingObject
            {
                Kind = kind,
                Color = "#4AA3EF",
                Text = DrawingCatalog.HasText(kind) ? "BelraTor" : null,
                Time1 = bars[Math.Max(0, bars.Count - 50)].Time,
                Price1 = bars[Math.Max(0, bars.Count - 50)].Low,
                Time2 = bars[bars.Count - 1].Time,
                Price2 = bars[bars.Count - 1].High,
            });
        // Each drawing's captures are named after its lower-cased kind, so different kinds never
        // share a file name.
        foreach (var drawing in new[] { trend, fib, text }.Concat(samples))
        {
            await Modal("drawing-" + drawing.Kind.ToString().ToLowerInvariant(),
                () => DrawingPropertiesDialog.ShowAsync(chart, drawing), async window =>
            {
                var tabs = Find<TabControl>(window).FirstOrDefault();
                if (tabs is not null)
                {
                    for (var i = 1; i < tabs.Items.Count; i++)
                    {
                        tabs.SelectedIndex = i;
                        await Frames(4);
                        await ScreenWindow($"drawing-{drawing.Kind.ToString().ToLowerInvariant()}-tab{i + 1}", window);
                    }
                }
            });
        }
        await Modal("alert", () => AlertDialog.ShowAsync(Session, "XAUUSD"), null);
        await Modal("specification", () => SymbolSpecDialog.ShowAsync(Session, "XAUUSD"), null);
        await Modal("add-account", () => AddAccountDialog.ShowAsync(Main), null);
        await Modal("demo-credentials", () => DemoSignupDialog.CredentialsAsync(
            new DemoAccount(100099, "Qa-Pass-123", "Demo Standard", "10000.00", "USD", 100),
            new ServerProfile("BelraTor-Demo", "wss://demo.invalid/ws", true, null, null, null, null, null, null)), null);
        await Modal("assist-ticket", () => AssistStart.AskTicketAsync(100014), null);
        var meta = new MetaMsg("robot", "QaRobot", "Moving average cross", string.Empty, false,
            Array.Empty<double>(), 0, 0,
            new[]
            {
                new ParamMeta("fast", "Fast period", "int", 12, 1, 200, 1),
                new ParamMeta("slow", "Slow period", "int", 26, 1, 400, 1),
                new ParamMeta("lots", "Volume", "double", 0.1, 0.01, 10, 0.01),
            },
            Array.Empty<OutputMeta>());
        await Modal("robot-start", () => RobotStartDialog.AskAsync(meta, chart), null);
        await Modal("order-ticket", () =>
        {
            Main.OpenTicket("XAUUSD");
            // These windows are shown without a dialog task to await, so each opener returns a
            // fixed delay to give the window time to appear.
            return Task.Delay(400);
        }, async window =>
        {
            var ticket = Main.Ticket?.ViewModel;
            if (ticket is not null)
            {
                // Switching ExecutionIndex to 1 puts the ticket in the pending mode captured as
                // order-ticket-pending.
                ticket.ExecutionIndex = 1;
                await Frames(4);
                await ScreenWindow("order-ticket-pending", window);
            }
        });
        await Modal("data-window", () =>
        {
            DataWindow.Toggle(Main);
            return Task.Delay(400);
        }, null);
        await Modal("depth", () =>
        {
            DepthWindow.Show(chart);
            return Task.Delay(400);
        }, null);
        await Modal("tick-chart", () =>
        {
            TickWindow.Show(Session, "XAUUSD");
            return Task.Delay(400);
        }, null);
        await Modal("alert-toast", () =>
        {
            AlertToast.Show("XAUUSD", Loc.Format("AlertFiredText", "XAUUSD", DateTime.Now.ToString("HH:mm"), ">=",
                Fixed.Price(Session.Quotes[QaGold.Id].Bid, 2)), null);
            return Task.Delay(400);
        }, null);
        await Modal("algo-studio", () =>
        {
            AlgoStudioWindow.ShowStudio();
            return Task.Delay(600);
        }, null);
        var trendSpec = chart.Indicators.FirstOrDefault(i => i.Id == "nt_trend");
        // This capture runs only if the chart has an nt_trend indicator with a latest signal.
        // Otherwise it is skipped.
        if (trendSpec is not null && chart.TrendOf(trendSpec)?.Latest is { } signal)
        {
            await Modal("signal-trade", () =>
            {
                SignalTradeDialog.Build(chart, QaGold, signal).Show();
                return Task.Delay(400);
            }, null);
        }
    }

    private async Task SecurityAsync()
    {
        var settings = AppHost.Settings;
        // Fixes language, grid, size and theme before any screenshot, so the captures come out the
        // same each run. Arabic also lets the refusal check compare against Arabic text.
        settings.Language = "ar";
        settings.ChartGrid = 1;
        settings.OneClickTrading = false;
        Main.ChartGrid = 1;
        Main.ShowToolbox = true;
        AppHost.Window.WindowState = WindowState.Normal;
        AppHost.Window.Width = 1500;
        AppHost.Window.Height = 940;
        Theme("Dark");
        // The bottom row is resized only when the Work grid has exactly three rows.
        if (FindNamed<Grid>(AppHost.Window, "Work") is { } grid && grid.RowDefinitions is { Count: 3 })
        {
            grid.RowDefinitions[2].Height = new GridLength(300);
        }
        var server = new ServerProfile(
            "127.0.0.1", Options.Server ?? "ws://127.0.0.1:6290/ws", true, null, null, null, null, null, null);
        var password = AppHost.ReadPassword(Options.PasswordFile, Options.Login);
        var secret = File.ReadAllText(Options.TotpSecretFile).Trim();
        // The sign-in task is started but not awaited, so the code windows it opens can be driven
        // while it is still pending.
        var signing = Main.SignInAsync(server, Options.Login, password, null, false);
        await Until(() => TotpDialog.Current is { IsVisible: true }, 10_000);
        Step("the right password brings the code window (totp_required)", TotpDialog.Current is not null, string.Empty);
        var first = TotpDialog.Current;
        if (first is null) { return; }
        await ShotWindow(first, "orders-12-totp-window.png");
        // The first code window gets a code that matches none of the accepted steps. The next
        // Until then waits for a second window that is a different instance from the first.
        TotpDialog.CodeBox.Text = WrongCode(secret);
        TotpDialog.Submit();
        await Until(() => TotpDialog.Current is { IsVisible: true } again && !ReferenceEquals(again, first), 10_000);
        Step("a wrong code asks again with its reason (totp_wrong)",
            TotpDialog.Current is not null, Loc.Get("Login_totp_wrong"));
        if (TotpDialog.Current is { } wrong)
        {
            await ShotWindow(wrong, "orders-13-totp-wrong.png");
            // The right code uses the current 30-second step. The pending sign-in task is awaited
            // only after this, so its error holds the final result.
            TotpDialog.CodeBox.Text = Code(secret, DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30);
            TotpDialog.Submit();
        }
        var error = await signing;
        Step("the right code signs in, with a session token and no code kept", error is null && Session.HasSessionToken, error ?? "signed in");
        if (error is not null) { return; }
        await Until(() => Session.Group.Length > 0 && Session.Quotes.Count > 5, 10_000);
        var eurusd = Session.Symbols.Values.First(s => s.Name == "EURUSD");
        Main.ShowTradeChart("EURUSD");
        var open = await Session.PlaceOrderAsync(Ids.New(), eurusd.Id, OrderType.Market, Side.Buy, 1_000, 0, 0, 0, null);
        // The limit price is 300 below the current bid, so the buy limit stays pending and does
        // not fill.
        var pending = await Session.PlaceOrderAsync(Ids.New(), eurusd.Id, OrderType.BuyLimit, Side.Buy, 1_000, Session.Quotes[eurusd.Id].Bid - 300, 0, 0, null);
        Step("a position and a pending order as the trader", open.Accepted && pending.Accepted, $"{open.Reason} {pending.Reason}");
        var investor = File.ReadAllText(Options.InvestorFile).Trim();
        // Signing in again with the investor password should open a read-only session. The checks
        // below expect no code window, blocked one-click trading, no closable Trade lines, and
        // orders refused with the read_only reason.
        error = await Main.SignInAsync(server, Options.Login, investor, null, false);
        Step("the investor password signs in without a code, read only",
            error is null && Session.ReadOnly && TotpDialog.Current is null, error ?? "read only");
        await Until(() => Session.Positions.Count > 0 && Main.Charts.All(c => !c.IsLoading && c.Series.Count > 0), 15_000);
        Main.Toolbox.SelectedTab = 0;
        await Frames(6);
        var chart = Main.Charts[0];
        Step("the badge and the line show; one click trading is off with its reason",
            Main.IsReadOnly && !chart.OneClickEnabled && chart.TradeBlockedReason == Loc.Get("ReadOnly_Trade"),
            chart.TradeBlockedReason);
        Step("the lines in the Trade list cannot be closed",
            Main.Toolbox.Trade.Where(r => r.IsPosition || r.IsOrder).All(r => !r.CanClose),
            $"{Main.Toolbox.Trade.Count} lines");
        var refused = await Session.PlaceOrderAsync(Ids.New(), eurusd.Id,
                                                    OrderType.Market, Side.Buy, 100, 0, 0, 0, null);
        Step("an order is refused at once (read_only), in Arabic",
            !refused.Accepted && Loc.Reject(refused.Reason) == Loc.Get("Reject_read_only"),
            Loc.Reject(refused.Reason));
        await Shot("orders-14-read-only-main.png");
        Main.OpenTicket("EURUSD");
        await Frames(4);
        if (Main.Ticket is { } ticket)
        {
            Step("the order window shows prices and says why nothing sends",
                !ticket.ViewModel.CanBuy && !ticket.ViewModel.CanSell
                && ticket.ViewModel.Problem.Contains(Loc.Get("ReadOnly_Trade"), StringComparison.Ordinal),
                ticket.ViewModel.Problem);
            await ShotWindow(ticket, "orders-15-read-only-ticket.png");
            ticket.Close();
        }
        Main.Toolbox.HistoryMode = HistoryMode.Deals;
        Main.Toolbox.SelectedTab = 1;
        // Switching to the deals view on the history tab waits until at least one page has loaded
        // before counting deals.
        await Until(() => Main.Toolbox.HistoryPager.Pages >= 1 && !Main.Toolbox.HistoryPager.Loading, 10_000);
        Step("the whole history reads in read only",
            Main.Toolbox.HistoryPager.Deals.Count > 0, $"{Main.Toolbox.HistoryPager.Deals.Count} deals");
    }

    private static string WrongCode(string secret)
    {
        // Builds the codes for the previous, current and next 30-second steps, then returns the
        // first candidate that matches none of them. Candidates are n·137791 mod 1,000,000 as six
        // digits: 000000, 137791, 275582, 413373. These four are distinct, and at most three are
        // excluded, so the loop ends within four tries.
        var step = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30;
        string[] valid = [Code(secret, step - 1), Code(secret, step), Code(secret, step + 1)];
        for (var n = 0; ; n++)
        {
            var candidate = (n * 137791 % 1_000_000).ToString("D6", CultureInfo.InvariantCulture);
            if (!valid.Contains(candidate))
            {
                return candidate;
            }
        }
    }

    private static string Code(string base32, long step)
    {
        // Decodes base32. Each character adds 5 bits to buffer, and once 8 or more are held, the
        // top 8 pending bits are emitted as a byte. For example, "ME" gives 01100 then 00100.
        // After E there are 10 bits, buffer is 388, and 388 >> 2 = 97 goes to the key. Only the
        // low bits of buffer are ever read, so bits lost to the left shift do not matter. Padding
        // is trimmed, and lower case is accepted.
        var bits = 0;
        var buffer = 0;
        var key = new List<byte>();
        foreach (var ch in base32.TrimEnd('=').ToUpperInvariant())
        {
            buffer = buffer << 5 | "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567".IndexOf(ch);
            bits += 5;
            if (bits >= 8)
            {
                key.Add((byte)(buffer >> (bits - 8)));
                bits -= 8;
            }
        }
        // The step is hashed as an 8-byte big-endian counter, so the bytes are reversed on
        // little-endian machines.
        var counter = BitConverter.GetBytes(step);
        if (BitConverter.IsLittleEndian)
        {
            Array.Reverse(counter);
        }
        var hash = HMACSHA1.HashData(key.ToArray(), counter);
        // Dynamic truncation: the low 4 bits of the last byte choose an offset from 0 to 15, so
        // offset + 3 always fits within the 20-byte SHA-1 hash. Masking the first byte with 127
        // clears the sign bit, which keeps the 31-bit value non-negative before it is reduced to
        // six zero-padded digits.
        var offset = hash[hash.Length - 1] & 15;
        var value = ((hash[offset] & 127) << 24 | hash[offset + 1] << 16 | hash[offset + 2] << 8 | hash[offset + 3]) % 1_000_000;
        return value.ToString("D6", CultureInfo.InvariantCulture);
    }
}
