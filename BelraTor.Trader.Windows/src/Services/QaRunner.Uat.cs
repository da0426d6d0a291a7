using System.Diagnostics;
using System.Windows;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Services;

/// <summary>
/// elvaVia UAT. Drives the real application against the real
/// cTrader Open API kitchen of elvaVia: sign in, the account and its symbols, four
/// charts with the live candle redone on every price, the order flow every chart
/// verifies first (the live group), a buy limit, SL and TP on a position, the positions
/// panel controls, corrections that must be refused with a clear text, a partial close,
/// the pending order deletion, a dropped connection recovered by itself, and the closing
/// balance, checked against the run's deals.
/// </summary>
public sealed partial class QaRunner
{
    private async Task UatAsync()
    {
        // Runs only for account 100004 on a server address containing ":5281/". Anything else
        // records a failed step and returns before sign-in, so no request leaves the app.
        if (Options.Login != 100004 ||
            Options.Server?.Contains(":5281/", StringComparison.Ordinal) != true)
        {
            Step("UAT only on the elvaVia UAT kitchen (5281) with account 100004",
                false, $"{Options.Server}, {Options.Login}: nothing sent");
            return;
        }

        // One language, one theme, one layout.
        var settings = AppHost.Settings;
        settings.Language = "ar";
        settings.Theme = "Dark";
        settings.ChartGrid = 4;
        // With one-click trading off, each chart order raises a confirmation question. The check
        // after the two chart orders counts these in _questions.
        settings.OneClickTrading = false;
        Main.TileCharts = true;
        Main.ShowMarketWatch = true;
        Main.ShowToolbox = true;
        AppHost.Window.WindowState = WindowState.Normal;
        AppHost.Window.Width = 1600;
        AppHost.Window.Height = 960;

        // The elvaVia server in the catalogue (not the hidden -UatHost one): visible
        // and named, so a user of the program could have chosen it.
        var profile = new ServerProfile("elvaVia-UAT", Options.Server, false, null,
            "elvavia-uat", "elvaVia");
        // The stopwatch starts before the password file is read, so the reported sign-in time
        // includes that read.
        var probe = Stopwatch.StartNew();
        var password = AppHost.ReadPassword(Options.PasswordFile, Options.Login);
        var error = await Main.SignInAsync(profile, Options.Login, password, null, false);
        Step("sign in, and the kitchen names itself elvaVia-UAT", error is null,
            error is null
                ? $"{probe.ElapsedMilliseconds} ms"
                : Loc.LoginError(error) + (Session.ServerNameReported.Length > 0
                    ? " (" + Session.ServerNameReported + ")"
                    : string.Empty));
        if (error is not null)
        {
            return;
        }

        await Until(() => Session.Metrics is not null, 15_000);
        // Metrics is checked again after the wait, so the step judges the actual state and not the
        // wait's outcome.
        Step("account, symbols and prices", Session.Metrics is not null,
            $"group {Session.Group}, {Session.Currency}, 1:{Session.Leverage}, " +
            $"balance {Fixed.Money(Session.Balance)}, credit {Fixed.Money(Session.Credit)}, " +
            $"{Session.Symbols.Count} symbols, {Session.Quotes.Count} with a price");

        // Taken before any order. The closing balance check skips the first startDeals entries of
        // Deals, so it relies on new deals only being appended.
        var startBalance = Session.Balance;
        var startDeals = Session.Deals.Count;
        _numbers["positions_before"] = Session.Positions.Count;
        _numbers["orders_before"] = Session.Orders.Count;

        // The four chart symbols: the four majors when the kitchen has them, then the
        // first priced instruments of the server.
        var wanted = new[] { "EURUSD", "GBPUSD", "USDJPY", "XAUUSD" };
        symbols = wanted
            .Select(name => Session.Symbols.Values.FirstOrDefault(
                s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)))
            .Where(s => s is not null && Session.Quotes.ContainsKey(s.Id)).Select(s => s!).ToList();
        // Fills the list up to four with other symbols that have both a bid and an ask, in the order
        // the symbol table gives them.
        foreach (var s in Session.Symbols.Values
                     .Where(s => !symbols.Contains(s) && Session.Quotes.TryGetValue(s.Id, out var q)
                                 && q.Bid > 0 && q.Ask > 0))
        {
            if (symbols.Count >= 4)
            {
                break;
            }
            symbols.Add(s);
        }
        Step("four priced symbols to trade", symbols.Count >= 2,
            string.Join(", ", symbols.Select(s => s.Name)));
        // Two symbols are enough. With two or three, the charts reuse them through i %
        // symbols.Count.
        if (symbols.Count < 2)
        {
            return;
        }

        // Charts: four leaves, each on its own symbol, M1: the live candle must be redone
        // on every price.
        var moves = symbols.ToDictionary(s => s.Id, _ => new List<(long Bid, long Ms)>());
        var watch = Stopwatch.StartNew();
        // Stores a bid only when it differs from the last stored one, so the count is price
        // changes, not frames.
        Action<IReadOnlyList<Quote>> onQuotes = frame =>
        {
            foreach (var quote in frame)
            {
                if (moves.TryGetValue(quote.SymbolId, out var seen)
                    && (seen.Count == 0 || seen[^1].Bid != quote.Bid))
                {
                    seen.Add((quote.Bid, watch.ElapsedMilliseconds));
                }
            }
        };
        // Subscribed before the charts switch symbols, so their first quotes are caught. The
        // handler is removed before the latency summary.
        Session.QuotesArrived += onQuotes;
        // Math.Min keeps this within bounds when fewer than four charts exist.
        for (var i = 0; i < Math.Min(4, Main.Charts.Count); i++)
        {
            Main.Charts[i].SetSymbol(symbols[i % symbols.Count].Name);
            Main.Charts[i].SetTimeframe("M1");
        }

        // Twenty seconds of the open market: quotes of the symbols of the charts.
        await Until(() => Session.Quotes.Count >= symbols.Count, 20_000);
        await Task.Delay(20_000);
        foreach (var symbol in symbols)
        {
            var seen = moves[symbol.Id];
            var gaps = seen.Zip(seen.Skip(1), (a, b) => b.Ms - a.Ms).ToList();
            // Rate is changes over the fixed 20 s, e.g. 50 changes give 2.5/s.
            Step($"prices of {symbol.Name} move", seen.Count > 0,
                $"{seen.Count} updates in 20 s ({seen.Count / 20.0:F1}/s), longest pause " +
                $"{(gaps.Count == 0 ? 0 : gaps.Max())} ms, spread " +
                $"{Fixed.Points(Session.Quotes[symbol.Id].Ask - Session.Quotes[symbol.Id].Bid)} points");
        }

        // The live candle: the last bar must equal the last quote, with its H and L.
        foreach (var vm in Main.Charts.Take(4))
        {
            var last = vm.Series[^1];
            var quote = Session.Quotes[vm.Symbol!.Id];
            // ServerNowUs is in microseconds and is divided down to seconds for BarStart.
            var expectedStart = vm.Timeframe!.BarStart(Session.ServerNowUs / 1_000_000);
            // The close must equal the bid exactly. The 60 s tolerance is one M1 bar, so a candle
            // that is one bar behind after a minute rollover still passes.
            Step($"chart {vm.Title}: the last candle is the live one",
                last.Close == quote.Bid && last.High >= last.Close && last.Low <= last.Close
                && Math.Abs(last.Time - expectedStart) <= 60,
                $"{vm.Series.Count} bars, last close {Fixed.Price(last.Close, vm.Symbol!.Digits)}" +
                $", bid {Fixed.Price(quote.Bid, vm.Symbol!.Digits)}");
        }
        await Shot("uat-01-charts.png");

        // Order flow, the first use exactly as a user will do it: the tiles order their own
        // symbol, no one click away: the app asks the confirmation first.
        latencies = [];
        _questions.Clear();
        var eurId = await OneClickAsync(Main.Charts[0], "buy", "0.01");
        // 1 % Count falls back to the first chart when only one exists.
        var gbpId = await OneClickAsync(Main.Charts[1 % Main.Charts.Count], "sell", "0.02");
        Step("each chart order asked first (a live group: no one click)",
            _questions.Count >= 2, _questions.FirstOrDefault() ?? "no question");

        // One more position on the easy ones, so the panels carry several lines.
        await TicketAsync(symbols[Math.Min(2, symbols.Count - 1)], true, "0.05", 30, 60);
        await TicketAsync(symbols[Math.Min(3, symbols.Count - 1)], false, "0.03", 300, 600);
        await TicketAsync(symbols[0], false, "0.10", 25, 50);

        // The buy limit: never a price already passed, so the server
        // placed it where IT is asked.
        await PaceAsync();
        Main.OpenTicket(symbols[0].Name);
        await Frames(3);
        var pending = Main.Ticket!.ViewModel;
        var quoteEur = Session.Quotes[symbols[0].Id];
        var pip = Fixed.PipPoints(symbols[0].Digits);
        pending.ExecutionIndex = 1;
        pending.PendingIndex = 0;
        pending.VolumeText = "0.01";
        pending.PriceText = Fixed.Price(quoteEur.Bid - 40 * pip, symbols[0].Digits);
        await Until(() => pending.CanPlace, 4_000);
        // Order ids are taken before placing, so the new order is the one id not in this set.
        var ordersBefore = Session.Orders.Keys.ToHashSet();
        await pending.PlaceCommand.ExecuteAsync(null);
        await Until(() => Session.Orders.Keys.Any(id => !ordersBefore.Contains(id)), 6_000);
        // Gives 0 when no new order appeared. Both the step and the deletion further down treat 0
        // as "no order".
        var orderId = Session.Orders.Keys.FirstOrDefault(id => !ordersBefore.Contains(id));
        Step($"buy limit 0.01 {symbols[0].Name} 40 pips under the market",
            orderId != 0, pending.ResultText);
        Main.Ticket?.Close();

        // Modifications: SL and TP on the first position (allowed at once).
        if (eurId is long firstId && Session.Positions.TryGetValue(firstId, out var firstPosition))
        {
            await PaceAsync();
            var symbol = Session.Symbols[firstPosition.SymbolId];
            var pipPoint = Fixed.PipPoints(symbol.Digits);
            var quote = Session.Quotes[symbol.Id];
            // SL 20 pips under the bid and TP 40 pips over it, which is the accepted side for a
            // buy.
            var put = await Session.ModifyPositionAsync(firstId,
                quote.Bid - 20 * pipPoint, quote.Bid + 40 * pipPoint);
            // The position's SL is read back from the session, not only from the reply.
            await Until(() => Session.Positions.TryGetValue(firstId, out var p) && p.Sl != 0, 4_000);
            Step("SL and TP set on the first position",
                put.Accepted && Session.Positions[firstId].Sl != 0,
                put.Accepted
                    ? $"SL {Fixed.Price(Session.Positions[firstId].Sl, symbol.Digits)}, " +
                      $"TP {Fixed.Price(Session.Positions[firstId].Tp, symbol.Digits)} in {put.RoundTripMs} ms"
                    : Loc.Reject(put.Reason));
        }

        Main.Toolbox.RebuildTrade();
        Main.Toolbox.SelectedTab = 0;
        await Frames(4);
        await Shot("uat-03-positions.png");
        await CompareAccountAsync("with positions open");

        // A volume under the minimum: refused with a clear text.
        await PaceAsync();
        // Raw volume 1, sent straight to the session so the ticket's own checks cannot block it.
        var tiny = await Session.PlaceOrderAsync(Ids.New(), symbols[0].Id, OrderType.Market,
            Side.Buy, 1, 0, 0, 0, null);
        _rejections.Add("0.0001 lot: " +
            (tiny.Accepted ? "accepted!" : Loc.Format("Rejected", Loc.Reject(tiny.Reason))));
        Step("a volume under the minimum is refused with a clear text",
            !tiny.Accepted, _rejections[^1]);

        // A sell whose stop loss is on the wrong side: refused with a clear text, no click
        // to break (precondition-gated).
        if (gbpId is long secondId && Session.Positions.TryGetValue(secondId, out var wrong))
        {
            await PaceAsync();
            var symbol = Session.Symbols[wrong.SymbolId];
            var quote = Session.Quotes[symbol.Id];
            // This is the sell position, so a stop loss under the ask is on the wrong side. TP 0
            // is passed with it.
            var bad = await Session.ModifyPositionAsync(secondId,
                quote.Ask - 20 * Fixed.PipPoints(symbol.Digits), 0);
            _rejections.Add("SL on the wrong side: " +
                (bad.Accepted ? "accepted!" : Loc.Format("Rejected", Loc.Reject(bad.Reason))));
            Step("a stop loss on the wrong side is refused with a clear text",
                !bad.Accepted, _rejections[^1]);
        }

        // Partial close, asked for once: half of the sell.
        if (gbpId is long partialId && Session.Positions.TryGetValue(partialId, out var partial))
        {
            await PaceAsync();
            var half = partial.Volume / 2;
            var one = await Session.ClosePositionAsync(Ids.New(), partialId, half);
            await Until(() => Session.Positions.TryGetValue(partialId, out var p) && p.Volume < partial.Volume, 4_000);
            // The check compares the remainder with Volume - half, so it holds however the
            // division rounds. For example, 3 gives half 1 and expects 2 left.
            Step("partial close: half of the sell",
                one.Accepted && Session.Positions.TryGetValue(partialId, out var left)
                && left.Volume == partial.Volume - half,
                $"{Fixed.Lots(partial.Volume)} → {Fixed.Lots(Session.Positions.TryGetValue(partialId, out var l) ? l.Volume : 0)} in {one.RoundTripMs} ms");
        }

        // Full close of one position from the Trade tab, then the pending order deletion.
        var toClose = Session.Positions.Values.OrderBy(x => x.Id).FirstOrDefault();
        if (toClose is not null)
        {
            await PaceAsync();
            await Main.Toolbox.CloseFromChartAsync(toClose.Id);
            await Until(() => !Session.Positions.ContainsKey(toClose.Id), 6_000);
            Step($"full close of #{toClose.Id} from the Trade tab", !Session.Positions.ContainsKey(toClose.Id), Main.Notice);
        }
        if (orderId != 0)
        {
            await PaceAsync();
            await Main.Toolbox.CancelFromChartAsync(orderId);
            await Until(() => !Session.Orders.ContainsKey(orderId), 6_000);
            Step("pending order deleted", !Session.Orders.ContainsKey(orderId), Main.Notice);
        }

        // A dropped connection, recovered by itself: break the connection under
        // the open positions and watch it come back by itself with the same state.
        var held = Session.Positions.Keys.Order().ToList();
        var drop = Stopwatch.StartNew();
        Session.QaDropConnection();
        // Waiting for the link to leave Online first keeps the next wait from passing on the state
        // before the drop took effect.
        await Until(() => Session.State != LinkState.Online, 3_000);
        await Until(() => Session.State == LinkState.Online
                          && Session.Positions.Keys.Order().SequenceEqual(held), 20_000);
        await Task.Delay(800);
        Step("connection dropped: back online with the same positions",
            Session.State == LinkState.Online && Session.Positions.Keys.Order().SequenceEqual(held),
            $"{drop.ElapsedMilliseconds} ms to online, {held.Count} positions kept");
        // Read after the 800 ms pause, so the figure includes it.
        _numbers["reconnect_ms"] = drop.ElapsedMilliseconds;

        await CompareAccountAsync("after the reconnect");

        // Close all, then delete all: the panel is empty.
        await PaceAsync();
        await Main.Toolbox.CloseAllCommand.ExecuteAsync("all");
        await Until(() => Session.Positions.Count == 0, 15_000);
        // Cancel-all runs only when pending orders are left.
        if (Session.Orders.Count > 0)
        {
            await PaceAsync();
            await Main.Toolbox.CancelAllCommand.ExecuteAsync(null);
            await Until(() => Session.Orders.Count == 0, 10_000);
        }
        Step("close all: no position and no pending order left",
            Session.Positions.Count == 0 && Session.Orders.Count == 0,
            $"{Session.Positions.Count} positions, {Session.Orders.Count} orders; {Main.Notice}");

        // The balance: FROM the server's deals, never forced. The metrics race the deals
        // by milliseconds, so the closure waits for both read-outs to settle before judging.
        await Task.Delay(1_500);
        var sinceStart = Session.Deals.Skip(startDeals).ToList();
        var profit = sinceStart.Sum(d => d.Profit + d.Commission + d.Swap);
        // Exact equality: the balance must be start plus every deal's profit, commission and swap.
        // The app's balance must also equal the server metrics' balance.
        Step("balance = start + the run's deals (profit, commission, swap)",
            Session.Balance == startBalance + profit && Session.Metrics?.Balance == Session.Balance,
            $"{Fixed.Money(startBalance)} + {Fixed.Money(profit, true)} = {Fixed.Money(startBalance + profit)}" +
            $"; app {Fixed.Money(Session.Balance)}, kitchen {Fixed.Money(Session.Metrics?.Balance ?? 0)}; {sinceStart.Count} deals");

        Main.Toolbox.SelectedTab = 1;
        Main.Toolbox.RebuildHistory();
        await Frames(4);
        await Shot("uat-04-history.png");

        // Latencies: one round trip per direct order of this run.
        Session.QuotesArrived -= onQuotes;
        _numbers["latency"] = string.Join("; ",
            latencies.Select(l => $"{l.Label}: round trip {l.Ms} ms, shown {l.Shown} ms"));
        // Median is the sorted element at Count / 2, so an even count takes the upper middle (4
        // values → the third smallest).
        _numbers["shown_ms_median"] = latencies.Count == 0 ? 0 :
            latencies.Select(l => l.Shown).Order().ElementAt(latencies.Count / 2);
        _numbers["shown_ms_max"] = latencies.Count == 0 ? 0 : latencies.Max(l => l.Shown);
        _numbers["rejections"] = string.Join("; ", _rejections);
    }

    /// <summary>
    /// Records one step comparing the app's floating profit and margin with the server metrics.
    /// </summary>
    private async Task CompareAccountAsync(string when)
    {
        // Ten read-outs, a second apart: the closest floating profit to the kitchen's counts.
        var bestProfit = decimal.MaxValue;
        var bestMargin = decimal.MaxValue;
        var detail = string.Empty;
        for (var i = 0; i < 10; i++)
        {
            await Task.Delay(1_000);
            var metrics = Session.Metrics;
            if (metrics is null)
            {
                // Read-outs without metrics, or with a position whose profit cannot be computed,
                // are skipped. If all ten are skipped, bestProfit stays at MaxValue and the step
                // fails with an empty detail.
                continue;
            }
            var calc = Session.Calc;
            var profits = Session.Positions.Values.Select(p => calc.Profit(p)).ToList();
            if (profits.Any(p => p is null))
            {
                continue;
            }
            var appFloating = profits.Sum(p => p!.Value)
                + (decimal)Session.Positions.Values.Sum(p => p.Swap) / Fixed.MoneyScale;
            // Floating profit is equity minus balance minus credit, scaled down: 12_345_000_000
            // raw is 123.45.
            var kitchenFloating = (decimal)(metrics.Equity - metrics.Balance - Session.Credit) / Fixed.MoneyScale;
            // -1 stands for a margin that could not be computed, which fails the tolerance unless
            // the server margin is near -1.
            var appMargin = calc.AccountMargin(Session.Positions.Values) ?? -1m;
            var kitchenMargin = (decimal)metrics.Margin / Fixed.MoneyScale;
            // The margin gap is taken from the same read-out as the best profit gap, not from its
            // own best.
            if (Math.Abs(appFloating - kitchenFloating) < bestProfit)
            {
                bestProfit = Math.Abs(appFloating - kitchenFloating);
                bestMargin = Math.Abs(appMargin - kitchenMargin);
                detail = $"floating: app {appFloating:F2}, kitchen {kitchenFloating:F2}; " +
                         $"margin: app {appMargin:F2}, kitchen {kitchenMargin:F2}; " +
                         $"equity {Fixed.Money(metrics.Equity)}, free {Fixed.Money(metrics.FreeMargin)}";
            }
        }
        // Both gaps must be within 0.05 in account money.
        Step($"profit and margin agree with the kitchen ({when})",
            bestProfit <= 0.05m && bestMargin <= 0.05m, detail);
    }
}
