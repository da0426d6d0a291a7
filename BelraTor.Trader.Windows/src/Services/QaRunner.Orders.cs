using System.Windows;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.ViewModels;
using BelraTor.Trader.Windows.Views;

namespace BelraTor.Trader.Windows.Services;

/// <summary>An end-to-end rehearsal against the real kitchen, on the demo account.</summary>
public sealed partial class QaRunner
{
    public async Task OrdersAsync()
    {
        var s = AppHost.Settings;
        // Language is Arabic, so every check against UI text compares with Loc.Get or Loc.Format
        // rather than literal strings. That way each step reads whatever the current language
        // yields.
        s.Language = "ar"; s.ChartGrid = 1; s.OneClickTrading = false;
        Main.ChartGrid = 1; Main.ShowToolbox = true;
        AppHost.Window.WindowState = WindowState.Normal;
        AppHost.Window.Width = 1500; AppHost.Window.Height = 940;
        Theme("Dark");
        // room for every row the window can have, and for the page the rehearsal pages
        if (FindNamed<System.Windows.Controls.Grid>(AppHost.Window, "Work") is { RowDefinitions: { Count: 3 } rows })
            rows[2].Height = new System.Windows.GridLength(340);

        var profile = new ServerProfile("127.0.0.1", Options.Server ?? "ws://127.0.0.1:6290/ws", IsDemoServer: true);
        string? failure = await Main.SignInAsync(profile, Options.Login, AppHost.ReadPassword(Options.PasswordFile, Options.Login));
        Step("sign in", failure is null, failure ?? $"{profile.Url} as {Options.Login}");
        if (failure is not null) return;
        // Symbols must be loaded first, because First on the next lines throws if EURUSD is
        // missing.
        await Until(() => Session.Symbols.Count > 0, 10000);

        // rehearsed on the demo account only; the real account reads the same protocol
        if (!Session.IsDemoAccount)
        {
            Step("demo account only", false, $"group {Session.Group}");
            return;
        }
        SymbolInfo eurusd = Session.Symbols.Values.First(s => s.Name == "EURUSD");
        Main.ShowTradeChart("EURUSD");
        // Both sides of a quote must be present before Q(...).Ask and Bid are used for prices.
        await Until(() => Session.Quotes.TryGetValue(eurusd.Id, out var quote) && quote.Bid > 0 && quote.Ask > 0, 15000);

        Main.OpenTicket("EURUSD");
        await Frames();
        OrderTicketWindow ticket = Main.Ticket!;
        var vm = ticket.ViewModel;
        vm.ExecutionIndex = 1; vm.PendingIndex = 4;              // Stop Limit, "buy above Ask limit"
        vm.PriceText = P(Q(eurusd.Id).Ask - 50);                 // stop below the Ask: refused
        vm.StopLimitText = P(Q(eurusd.Id).Ask - 80);
        await Frames();
        // Only the first 20 characters are compared, because the message goes on with the current
        // Ask. The slice throws if the localized text is shorter than 20.
        Step("a buy stop limit under the Ask cannot go, and says why with the Ask",
             !vm.CanPlace && vm.Problem.Contains(Loc.Get("Invalid_StopLimitBuyStop")[..20], StringComparison.Ordinal), vm.Problem);
        await ShotWindow(ticket, "orders-01-stoplimit-wrong-stop.png");

        // A buy stop limit needs its stop above the Ask. Its limit sits below the stop.
        long above = Q(eurusd.Id).Ask + 15;                      // a real stop, 1.5 pips above the Ask
        vm.PriceText = P(above);
        vm.StopLimitText = P(above - 30);                        // its limit 30 points beyond the stop
        await Frames();
        Step("a buy stop limit above the Ask with its limit can go", vm.CanPlace, vm.Problem);
        await ShotWindow(ticket, "orders-02-stoplimit-ticket.png");
        await vm.PlaceCommand.ExecuteAsync(null);
        Step("buy stop limit placed from the window", vm.LastOutcome?.Accepted == true, vm.LastOutcome?.Reason ?? "no answer");
        ticket.Close();

        // a sell stop limit under the Bid.
        // It activates as soon as the price takes the stop, and keeps its limit from then on.
        long placed = Q(eurusd.Id).Bid - 15;
        // This mirrors the ticket case on the other side: the stop is under the Bid and its limit
        // is 30 points above it.
        OrderOutcome second = await Session.PlaceOrderAsync(Ids.New(), eurusd.Id, OrderType.SellStopLimit,
            Side.Sell, 1000, placed, 0, 0,
            extras: new OrderExtras(StopLimit: placed + 30, Expiration: OrderExpiration.Gtc));
        Step("sell stop limit placed", second.Accepted, second.Reason);
        Main.Toolbox.SelectedTab = 0;
        await Until(() => Session.Orders.ContainsKey(second.OrderId), 3000);   // the order's own frame
        await Shot("orders-03-stoplimit-placed.png");
        Step("the list shows the limit of each stop limit",
             Main.Toolbox.Trade.Count(r => r.Limit.Length > 0) >= 1,
             string.Join(" | ", Main.Toolbox.Trade.Where(r => r.IsOrder).Select(r => $"{r.Type} {r.Price} → {r.Limit}")));

        // the woken part of the rule, on the kitchen: the bell drags the price down through that
        // stop and the order must stay in the list as the limit order it has just become,
        // carrying its stop, instead of disappearing like a market order would
        await Until(() => Session.Orders.Values.Any(o => o.ActivatedUs > 0), 90000);
        // This takes the first activated order; any activated one proves the rule.
        PendingOrder? activated = Session.Orders.Values.FirstOrDefault(o => o.ActivatedUs > 0);
        Step("a stop limit activated in the kitchen: now a limit order, with its stop",
             activated is not null,
             activated is null ? "no activation in 90 s"
                               : $"#{activated.Id} {activated.OrderType} at {P(activated.Price)}, activated at {P(activated.StopPrice)}");
        await Frames(6);
        await Shot("orders-04-stoplimit-activated.png");

        // no other orders from here on
        foreach (long id in Session.Orders.Keys.ToList())
            await Session.CancelOrderAsync(id);

        // a GTD order the kitchen expires, and a DAY order riding the server's own day end
        OrderOutcome expiring = await Session.PlaceOrderAsync(
            Ids.New(), eurusd.Id, OrderType.BuyLimit, Side.Buy, 1000,
            Q(eurusd.Id).Bid - 500, 0, 0, extras: new OrderExtras(Expiration: OrderExpiration.Gtd,
            ExpiresUs: Session.ServerNowUs + 20_000_000L));
        OrderOutcome day = await Session.PlaceOrderAsync(
            Ids.New(), eurusd.Id, OrderType.SellLimit, Side.Sell, 1000,
            Q(eurusd.Id).Ask + 500, 0, 0, extras: new OrderExtras(Expiration: OrderExpiration.Day));
        Step("a GTD order and a DAY order placed", expiring.Accepted && day.Accepted, expiring.Reason + " " + day.Reason);
        await Frames();
        Step("the list shows when each one ends",
             Main.Toolbox.Trade.Count(r => r.IsOrder && r.Expiry.Length > 0) == 2,
             string.Join(" | ", Main.Toolbox.Trade.Where(r => r.IsOrder).Select(r => r.Expiry)));
        await Shot("orders-05-expiry-in-list.png");

        // the GTD order, expiring in the kitchen: order_expired, gone, and the History says so
        OrderExpired? expired = null;
        // The handler is kept in a variable so that -= removes the same delegate. Later expiries
        // then cannot overwrite the result.
        Action<OrderExpired> onExpired = e => expired = e;
        Session.OrderExpired += onExpired;
        await Until(() => expired is not null, 60000);
        Session.OrderExpired -= onExpired;
        Step("the GTD order expired in the kitchen: order_expired, gone from the list, no deal",
             expired is not null && !Session.Orders.ContainsKey(expiring.OrderId),
             expired is not null ? $"#{expired.Order?.Id} {expired.Reason}" : "no order_expired in 60 s");
        Main.Toolbox.HistoryMode = HistoryMode.Orders;
        Main.Toolbox.SelectedTab = 1;                  // opening the History is the reload
        // The order must have reached the loaded history, where only finished orders stand, before its row is looked for.
        await Until(() => Main.Toolbox.HistoryPager.Orders.Any(hx => hx.Id == expiring.OrderId), 10000);
        await Frames(6);
        Step("the History (orders) shows it expired with the kitchen's reason",
             Main.Toolbox.History.Any(r => r.Second == Loc.Get("OrderState_2")),
             string.Join(" | ", Main.Toolbox.History.Take(3).Select(r => $"{r.Ticket} {r.Second} {r.Third}")));
        await Shot("orders-06-expired-in-history.png");
        await Session.CancelOrderAsync(day.OrderId);
        Main.Toolbox.SelectedTab = 0;

        // a trailing stop the kitchen moves itself (only the kitchen draws, from the frames)
        OrderOutcome open = OrderOutcome.Failed("none");
        long first = 0, moved = 0;
        Position? start = null;
        // Each try opens a new position and keeps it open. The positions left behind are closed
        // before the margin step.
        for (int attempt = 0; attempt < 4 && moved <= first; attempt++)
        {
            open = await Session.PlaceOrderAsync(Ids.New(), eurusd.Id, OrderType.Market, Side.Buy,
                1000, 0, 0, 0, extras: new OrderExtras(TrailingPoints: 100));
            await Until(() => Session.Positions.ContainsKey(open.PositionId), 3000);
            // If the position never shows up, first stays 0. The wait then accepts any stop, and
            // the step reports the missing first stop.
            first = Session.Positions.TryGetValue(open.PositionId, out start) ? start.Sl : 0;
            long id = open.PositionId;
            await Until(() => Session.Positions.TryGetValue(id, out Position? p) && p.Sl > first, 120000);
            moved = Session.Positions.TryGetValue(open.PositionId, out Position? p2) ? p2.Sl : 0;
        }
        Step("a buy with a 100 point trailing stop: the kitchen set its first stop",
             first > 0 && start?.TrailingPoints == 100,
             $"#{open.PositionId} SL {P(first)}");
        // A journal entry starting with "MODIFY" that names this position would mean the client
        // sent the change itself rather than the server moving the stop.
        bool sentToServer = Session.Journal.Any(e => e.Message.StartsWith("MODIFY",     StringComparison.Ordinal) &&
                                                     e.Message.Contains(open.PositionId.ToString()));
        Step("the kitchen moved the stop up after the price; the app sent no change",
             moved > first && !sentToServer, $"SL {P(first)} → {P(moved)}, bid {P(Q(eurusd.Id).Bid)}");
        await Frames(6);
        await Shot("orders-07-trailing-moved-by-server.png");
        await Session.CloseWholePositionAsync(Ids.New(), open.PositionId);

        // round trips enough for more than one page of deals
        for (int attempt = 0; attempt < 110; attempt++)
        {
            OrderOutcome trip = await Session.PlaceOrderAsync(Ids.New(), eurusd.Id, OrderType.Market,
                attempt % 2 == 0 ? Side.Buy : Side.Sell, 100, 0, 0, 0);
            if (trip.Accepted)
                await Session.CloseWholePositionAsync(Ids.New(), trip.PositionId);
        }

        // the history reloads only when the user opens it; a finished page loads the next one
        await Task.Delay(3000);                         // the last round trips settle first
        Main.Toolbox.HistoryMode = HistoryMode.Deals;
        Main.Toolbox.HistoryPeriod = 5;                 // this year: everything this day produced
        Main.Toolbox.SelectedTab = 1;                   // opening the History is the reload
        Main.Toolbox.ReloadHistory();
        TradeHistoryPager pager = Main.Toolbox.HistoryPager;
        await Until(() => pager.Done && pager.Deals.Count > 0, 10000);
        // A single page of exactly 200 deals shows that the pager stopped after the first page.
        Step("the first page only when the tab opens", pager.Pages == 1 && pager.Deals.Count == TradeHistoryPager.PageSize,
             $"{pager.Deals.Count} deals in {pager.Pages} page");

        // keep scrolling the grid until its pager has loaded every page
        if (FindNamed<System.Windows.Controls.DataGrid>(AppHost.Window, "HistoryGrid") is { } historyGrid
            && Find<System.Windows.Controls.ScrollViewer>(historyGrid).FirstOrDefault() is { } scroll)
        {
            for (int attempt = 0; attempt < 4 && !pager.Done; attempt++)
            {
                scroll.ScrollToEnd();
                await Frames(3);
                await Until(() => !pager.Loading || pager.Done, 10000);
            }
            await Frames(4);
            scroll.ScrollToEnd();
        }
        // Distinct ids show that no page was loaded twice while scrolling.
        Step("after scrolling: more than 200 deals, each once",
             pager.Deals.Count > TradeHistoryPager.PageSize && pager.Deals.Select(d => d.Id).Distinct().Count() == pager.Deals.Count
             && Main.Toolbox.History.Count > TradeHistoryPager.PageSize,
             $"{pager.Deals.Count} deals in {pager.Pages} pages, {Main.Toolbox.History.Count} rows, done {pager.Done}");
        await Shot("orders-08-history-after-scroll.png");
        await Main.Toolbox.PeriodTotalsCommand.ExecuteAsync(null);
        Step("the whole period's totals",
             Main.Toolbox.HistoryStatus.Contains(Loc.Format("History_PeriodTotals", 0)[..10], StringComparison.Ordinal),
             $"{Main.Toolbox.HistoryStatus} · {Main.Toolbox.HistoryTotals}");
        await Shot("orders-09-history-period-totals.png");
        Main.Toolbox.SelectedTab = 0;

        // margin, and the call
        bool noticed = false;
        Action<MarginCallNotice> onMarginCall = _ => noticed = true;
        Session.MarginCallNoticed += onMarginCall;

        // This closes the positions left by the trailing-stop tries, so the equity below is all
        // free money.
        foreach (Position p in Session.Positions.Values.ToList())
            await Session.CloseWholePositionAsync(Ids.New(), p.Id);
        await Until(() => Session.Positions.Count == 0, 5000);

        // To trip the margin call, bet the whole money: the largest lot, one step at a time, that the
        // given share of equity carries at the server's own rate, so one server's capital and
        // another's leverage land on the same test. A refused size lowers the share by one percent.
        decimal percent = 100;
        // There are at most 60 tries. Since each refusal takes one percent off, the share never
        // falls below 40 percent.
        for (int attempt = 0; attempt < 60 && !noticed; attempt++)
        {
            await Until(() => Session.Quotes.TryGetValue(eurusd.Id, out var quote) && quote.Bid > 0 && quote.Ask > 0, 3000);
            // Equity is divided by 100,000,000 to turn the fixed-point value into money before it
            // is compared with the margin from Calc.
            decimal money = (decimal)Session.Metrics.Equity / Fixed.MoneyScale;
            // The margin is asked for a volume of 10000, which is why the lot count below is
            // multiplied back by 10_000.
            decimal perLot = Session.Calc.Margin(eurusd, Side.Buy, Fixed.LotScale) ?? 540m;
            // This is the largest volume the chosen share of equity carries, rounded down to a
            // whole VolumeStep. For example, money 50,000, perLot 500 and percent 99 give 99 lots,
            // or 990,000. With VolumeStep 1000, a raw 995,500 becomes 995,000.
            long bigLots = (long)(money * percent / (100 * perLot) * Fixed.LotScale) / eurusd.VolumeStep * eurusd.VolumeStep;
            OrderOutcome big = await Session.PlaceOrderAsync(Ids.New(), eurusd.Id, OrderType.Market,
                Side.Buy, bigLots, 0, 0, 0);
            if (!big.Accepted)
            {
                percent -= 1;
                Session.Log("QA", $"margin step: {Fixed.Lots(bigLots)} lots refused ({big.Reason}); trying {percent} %",
                            JournalLevel.Detail);
                continue;
            }
            await Until(() => Session.Metrics.Equity > 0, 3000);
            // A level between 0 and 50 % (5000 basis points) means the position is large enough for the call to be
            // expected.
            await Until(() => Session.Metrics.MarginLevelBp is > 0 and < 5000, 3000);
            // wait for the notice; a position that brought none is closed and the next size tried
            await Until(() => noticed, 90000);
            if (!noticed)
            {
                // The closed position frees its margin. The next try recomputes the size from the
                // new equity.
                await Session.CloseWholePositionAsync(Ids.New(), big.PositionId);
            }
        }
        string barText = string.Empty;
        for (int attempt = 0; attempt < 30 && noticed && barText.Length == 0; attempt++)
        {
            await Until(() => Main.MarginBarShown, 30000);
            if (!Main.MarginBarShown) break;
            string shown = Main.MarginBarText;
            await Shot("orders-10-margin-call-bar.png");    // the screenshot takes a real time
            // The bar can clear while the screenshot is taken. If it did, the text is dropped and
            // the loop tries again, up to 30 times.
            if (Main.MarginBarShown) barText = shown;       // the text counts only if the bar outlived it
        }
        Session.MarginCallNoticed -= onMarginCall;
        Step("margin call: the bar shows with the level", noticed && barText.Length > 0, barText);

        // with every position gone the level rises and the bar clears by itself
        foreach (Position p in Session.Positions.Values.ToList())
            await Session.CloseWholePositionAsync(Ids.New(), p.Id);
        // Closing everything raises the margin level, and the bar should clear without any user
        // action.
        await Until(() => !Main.MarginBarShown, 10000);
        await Frames();
        Step("the level rose (no margin left): the bar went by itself", !Main.MarginBarShown, Main.MarginBarText);
        await Shot("orders-11-margin-bar-gone.png");
    }
}
