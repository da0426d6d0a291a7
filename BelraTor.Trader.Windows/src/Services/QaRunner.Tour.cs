/*
 * Signs in to a server, checks that symbols, account metrics and the group arrived, and stops
 * unless the account is a demo one. It then walks through chart timeframes, styles, indicators,
 * drawings, the order ticket, a repeated order id, line drags, a partial close, a forced
 * disconnect, one-click trading, the toolbox tables, history and journal, and both themes and
 * languages. Each check goes through Step with a pass flag and a detail text, and Shot or
 * ShotWindow saves the numbered screenshots. Until takes a condition and a time limit in
 * milliseconds, and Frames takes a frame count; the result of Until is never read, so each
 * following Step reports whatever state exists by then. Later steps use the positions and orders
 * that earlier steps created, so the order of steps matters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Indicators;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.ViewModels;
using BelraTor.Trader.Windows.Views;

namespace BelraTor.Trader.Windows.Services;

/// <summary>
/// Drives the whole first-version checklist on a demo server and leaves numbered screenshots.
/// A live account stops the tour here, before any trade.
/// </summary>
public sealed partial class QaRunner
{
    private async Task TourAsync()
    {
        // Process start, not tour start, is the reference point, so the startup figure below
        // includes launch and sign-in time as well as chart loading.
        var started = Process.GetCurrentProcess().StartTime;
        var settings = AppHost.Settings;
        // Arabic, dark, four charts and a fixed window size are the baseline every screenshot is
        // taken in. One-click stays off until the one-click step turns it on.
        settings.Language = "ar";
        settings.Theme = "Dark";
        settings.ChartGrid = 4;
        settings.OneClickTrading = false;
        Main.TileCharts = true;
        Main.ShowMarketWatch = true;
        Main.ShowToolbox = true;
        AppHost.Window.WindowState = WindowState.Normal;
        AppHost.Window.Width = 1600;
        AppHost.Window.Height = 960;
        // The URL comes from the options when given, otherwise from the first default profile.
        var server = new ServerProfile("QA kitchen", Options.Server ?? ServerProfile.Defaults[0].Url, true);
        var password = AppHost.ReadPassword(Options.PasswordFile, Options.Login);
        var clock = Stopwatch.StartNew();
        // A null result means success; any other value is the error text and becomes the step's
        // detail.
        var error = await Main.SignInAsync(server, Options.Login, password);
        Step("sign in", error is null, error ?? $"{clock.ElapsedMilliseconds} ms to signed in");
        // Every later step needs a signed-in session, so a failed sign-in ends the tour after one
        // failed step.
        if (error is not null) return;
        // The key is built from the server name and the login; the step passes only if it is the
        // current account key and preferences are stored under it.
        var acc = SavedAccount.KeyOf(server.Name, Options.Login);
        Step("trading choices are this account's on this server", settings.CurrentAccountKey == acc
            && settings.AccountPrefs.ContainsKey(acc),
            $"{acc}: one click {settings.OneClickTrading}, confirm close {settings.ConfirmClose}, "
            + $"volume {Fixed.Lots(settings.DefaultVolume)}");
        // Waits up to 10 seconds for symbols, metrics and a non-empty group name; the step itself
        // does not check the group.
        await Until(() => Session.Symbols.Count > 0 && Session.Metrics is not null && Session.Group.Length > 0, 10_000);
        Step("symbols, account and metrics arrived", Session.Symbols.Count > 0 && Session.Metrics is not null,
            $"{Session.Symbols.Count} symbols, group {Session.Group}, {(Session.IsDemoAccount ? "demo" : "live")} "
            + $"badge, balance {Fixed.Money(Session.Balance, false)}");
        // Demo gate: no trade below this point is sent from a live account.
        if (!Session.IsDemoAccount)
        {
            Step("demo account only", false, $"group {Session.Group} is not a demo group: the tour stops "
                + "before any trade");
            return;
        }
        // Waits up to 15 seconds until every chart has finished loading and holds at least one
        // bar.
        await Until(() => Main.Charts.All(c => !c.IsLoading && c.Series.Count > 0), 15_000);
        // Both times are local clock times, so the difference is the wall-clock time since the
        // process started.
        var firstChartMs = (DateTime.Now - started).TotalMilliseconds;
        _numbers["startup_to_charts_ms"] = Math.Round(firstChartMs);
        Step("4 charts loaded history", Main.Charts.All(c => c.Series.Count > 0),
            string.Join(", ", Main.Charts.Select(c => $"{c.Title}: {c.Series.Count} bars"))
            + $"; {firstChartMs:F0} ms from process start");
        // Called before any trade, so the position and order counts compared later start from what
        // remains after it.
        await CloseEverythingAsync();
        var chart = Main.Charts[0];
        // every timeframe
        foreach (var tf in Timeframe.All)
        {
            // Each timeframe gets up to 6 seconds to load, and its step passes if the chart holds
            // any bars at all.
            chart.SetTimeframe(tf.Name);
            await Until(() => !chart.IsLoading && chart.Series.Count > 0, 6_000);
            Step($"timeframe {tf.Name}", chart.Series.Count > 0, $"{chart.Series.Count} bars");
        }
        // M15 is the working timeframe for the style, indicator and drawing steps that follow.
        chart.SetTimeframe("M15");
        await Until(() => !chart.IsLoading && chart.Series.Count > 0, 6_000);
        // every style
        foreach (var style in new[] { ChartStyle.Line, ChartStyle.Bar, ChartStyle.HollowCandles,
            ChartStyle.CandleSticks, ChartStyle.Candles })
        {
            chart.SetStyle(style);
            // Three frames let the chart redraw before its style is read back.
            await Frames(3);
            Step($"chart style {style}", chart.Style == style);
        }
        // indicators, including two that add a panel
        chart.AddIndicator(IndicatorSpec.Of("sma", "#F5A623"));
        chart.AddIndicator(IndicatorSpec.Of("bbands"));
        chart.AddIndicator(IndicatorSpec.Of("rsi"));
        chart.AddIndicator(IndicatorSpec.Of("macd"));
        var chart2 = Main.Charts[1];
        chart2.AddIndicator(IndicatorSpec.Of("ema", "#B57EDC"));
        chart2.AddIndicator(IndicatorSpec.Of("stoch"));
        chart2.AddIndicator(IndicatorSpec.Of("atr"));
        // Pairs from both charts are combined: four from the first chart and three from the
        // second. The step needs exactly seven, and for each one at least one index where the
        // first output is not NaN; an indicator that is NaN at every index fails the step.
        var indicators = chart.ComputedIndicators().Concat(chart2.ComputedIndicators()).ToList();
        Step("indicators MA, EMA, Bollinger, RSI, MACD, ATR, Stochastic",
            indicators.Count == 7
            && indicators.All(i => Enumerable.Range(0, i.Item2.Count).Any(k => !double.IsNaN(i.Item2.Output(0)[k]))),
            string.Join(", ", indicators.Select(i => i.Item2.Label)));
        // drawings anchored to time and price
        await CatalogOnLiveDataAsync(chart);
        // Clearing first is what makes the later count of exactly five meaningful.
        chart.DeleteAllDrawings();
        var bars = chart.Series;
        var last = bars[^1];
        // The anchor sits 60 bars back and is clamped at zero: with 200 bars it is index 140, with
        // 40 bars it is index 0.
        var earlier = bars[Math.Max(0, bars.Count - 60)];
        chart.Drawings.Add(new DrawingObject { Kind = DrawingKind.Trend,
            Time1 = earlier.Time, Price1 = earlier.Low, Time2 = last.Time, Price2 = last.High, Color = "#E6E8EB" });
        chart.Drawings.Add(new DrawingObject { Kind = DrawingKind.Horizontal,
            Time1 = last.Time, Price1 = (last.High + earlier.High) / 2, Color = "#4AA3EF" });
        chart.Drawings.Add(new DrawingObject { Kind = DrawingKind.Fibonacci,
            Time1 = bars[Math.Max(0, bars.Count - 40)].Time, Price1 = earlier.High,
            Time2 = last.Time, Price2 = last.Low, Color = "#F5A623" });
        chart.Drawings.Add(new DrawingObject { Kind = DrawingKind.Rectangle,
            Time1 = bars[Math.Max(0, bars.Count - 30)].Time, Price1 = last.High,
            Time2 = bars[Math.Max(0, bars.Count - 15)].Time, Price2 = last.Low, Color = "#4AA3EF" });
        chart.Drawings.Add(new DrawingObject { Kind = DrawingKind.Vertical,
            Time1 = bars[Math.Max(0, bars.Count - 25)].Time, Price1 = last.Close, Color = "#9AA1AA" });
        // Drawings are added to the collection directly, so the chart is told to redraw before the
        // screenshot.
        chart.Invalidate();
        Step("drawings anchored to time and price", chart.Drawings.Count == 5,
            "trend, horizontal, fibonacci, rectangle, vertical");
        await Shot("01-main-dark-ar-4charts.png");
        // First needs a symbol named exactly EURUSD and throws if there is none.
        var eurusd = Session.Symbols.Values.First(s => s.Name == "EURUSD");
        Main.OpenTicket("EURUSD");
        await Frames(3);
        var ticket = Main.Ticket.ViewModel;
        // Asks for 0.10 lots, which the buy step's name refers to.
        ticket.VolumeText = "0.1";
        await Until(() => ticket.CanBuy, 5000);
        await ShotWindow(Main.Ticket!, "02-order-ticket.png");
        // A dash in the margin or spread cost text means the preview was not computed, which fails
        // the step.
        Step("ticket preview: margin, free margin after, spread cost, pip value",
            ticket.MarginText != "—" && ticket.SpreadCostText != "—",
            $"margin {ticket.MarginText}, free after {ticket.FreeAfterText}, spread {ticket.SpreadCostText}, "
            + $"commission {ticket.CommissionText}, pip {ticket.PipValueText}");
        var positionsBefore = Session.Positions.Count;
        await ticket.BuyCommand.ExecuteAsync(null);
        var outcome = ticket.LastOutcome;
        Step("market buy 0.10 EURUSD from the ticket", outcome?.Accepted == true,
            outcome is null ? "no answer" : $"price {Fixed.Price(outcome.Price, 5)}, "
            + $"round trip {outcome.RoundTripMs} ms, inside kitchen {outcome.InsideKitchenUs} µs");
        // Stores -1 when no outcome came back, so the figure is always present.
        _numbers["order_round_trip_ms"] = outcome?.RoundTripMs ?? -1;
        await Until(() => Session.Positions.Count == positionsBefore + 1, 3000);
        // double click with one id sends one order
        var positionsNow = Session.Positions.Count;
        // Both calls share one id. The step passes only if they return the same Task instance and
        // exactly one position is added.
        var sameId = Ids.New();
        var first = Session.PlaceOrderAsync(sameId, eurusd.Id, OrderType.Market, Side.Sell, 1000, 0, 0, 0);
        var second = Session.PlaceOrderAsync(sameId, eurusd.Id, OrderType.Market, Side.Sell, 1000, 0, 0, 0);
        await Task.WhenAll(first, second);
        // Half a second lets the position update arrive before counting.
        await Task.Delay(500);
        Step("double click with one id sends once", ReferenceEquals(first, second)
            && Session.Positions.Count == positionsNow + 1,
            $"same task: {ReferenceEquals(first, second)}, positions {positionsNow} → {Session.Positions.Count}");
        // buy limit with SL and TP from the ticket
        var quote = Session.Quotes[eurusd.Id];
        // Offsets use the same units as the bid. With a bid of B, the limit is at B-150, the SL
        // 200 below the limit and the TP 400 above it.
        ticket.ExecutionIndex = 1;
        ticket.PendingIndex = 0;
        ticket.PriceText = Fixed.Price(quote.Bid - 150, 5);
        ticket.SlText = Fixed.Price(quote.Bid - 350, 5);
        ticket.TpText = Fixed.Price(quote.Bid + 250, 5);
        await Until(() => ticket.CanPlace, 3000);
        var ordersBefore = Session.Orders.Count;
        await ticket.PlaceCommand.ExecuteAsync(null);
        Step("buy limit with SL and TP from the ticket", ticket.LastOutcome?.Accepted == true
            && Session.Orders.Count == ordersBefore + 1, ticket.ResultText);
        // The null check allows for the ticket window already being gone.
        Main.Ticket?.Close();
        // drag a line and confirm: from the position, its TP, and the pending order
        chart.SetSymbol("EURUSD");
        chart.SetTimeframe("M5");
        await Until(() => !chart.IsLoading && chart.Series.Count > 0, 6_000);
        // Picks the EURUSD buy with the highest id; at this point that is the one opened from the
        // ticket, because the duplicate-id orders were sells.
        var position = Session.Positions.Values.Where(p => p.SymbolId == eurusd.Id && p.Side == Side.Buy)
            .OrderByDescending(p => p.Id).First();
        var slPrice = position.OpenPrice - 120;
        // Clearing the recorded questions means a count of one proves exactly one confirmation was
        // asked for this drag.
        _questions.Clear();
        await chart.CommitLineAsync(LineTarget.PositionEntry, position.Id, slPrice);
        await Until(() => Session.Positions[position.Id].Sl == slPrice, 3000);
        Step("drag from the position line sets SL after a confirmation",
            Session.Positions[position.Id].Sl == slPrice && _questions.Count == 1,
            _questions.FirstOrDefault() ?? "no question asked");
        var tpPrice = position.OpenPrice + 180;
        await chart.CommitLineAsync(LineTarget.PositionTp, position.Id, tpPrice);
        await Until(() => Session.Positions[position.Id].Tp == tpPrice, 3000);
        Step("drag TP line", Session.Positions[position.Id].Tp == tpPrice, "TP " + Fixed.Price(tpPrice, 5));
        // The newest order by id is the buy limit placed from the ticket just above.
        var order = Session.Orders.Values.OrderByDescending(o => o.Id).First();
        var newOrderPrice = order.Price - 20;
        await chart.CommitLineAsync(LineTarget.OrderPrice, order.Id, newOrderPrice);
        await Until(() => Session.Orders.TryGetValue(order.Id, out var o) && o.Price == newOrderPrice, 3000);
        Step("drag the pending order line", Session.Orders.TryGetValue(order.Id, out var o2)
            && o2.Price == newOrderPrice, $"#{order.Id} → {Fixed.Price(newOrderPrice, 5)}");
        // Untiling and activating the chart makes the screenshot show this one chart.
        Main.TileCharts = false;
        Main.ActiveChart = chart;
        await Frames(3);
        await Shot("03-chart-trade-lines.png");
        // partial close, keeps the chart rule
        var volumeBefore = Session.Positions[position.Id].Volume;
        // A fresh id is used so the close is not taken as a repeat of an earlier request.
        var partial = await Session.ClosePositionAsync(Ids.New(), position.Id, volumeBefore / 2);
        await Until(() => Session.Positions.TryGetValue(position.Id, out var p)
            && p.Volume == volumeBefore / 2, 3000);
        Step("partial close half", partial.Accepted && Session.Positions[position.Id].Volume == volumeBefore / 2,
            $"{Fixed.Lots(volumeBefore)} → {Fixed.Lots(Session.Positions[position.Id].Volume)}");
        // drop the wire mid edit, then read state and portfolio again after reconnecting
        var beforeDrop = Session.Positions.Count;
        // The sequence number before the drop goes into the detail so the gap across the reconnect
        // is visible.
        var seqBefore = Session.LastSeq;
        // The order is started but not awaited, so it is still in flight when the connection is
        // dropped.
        var pending = Session.PlaceOrderAsync(Ids.New(), eurusd.Id, OrderType.Market, Side.Buy, 1000, 0, 0, 0);
        Session.QaDropConnection(0);
        await Until(() => Session.State == LinkState.Reconnecting, 3000);
        Main.Toolbox.SelectedTab = 0;
        await Frames(3);
        // Either state counts, because the wait above may end before, or just after, the link
        // settles.
        var sawReconnecting = Session.State is LinkState.Reconnecting or LinkState.Disconnected;
        await Shot("04-reconnecting.png");
        await Until(() => Session.State == LinkState.Connected, 15_000);
        // Gives the in-flight order up to 10 seconds after reconnecting; reading Result is only
        // done once the order task is the one that finished.
        var finished = await Task.WhenAny(pending, Task.Delay(10000));
        var resumed = finished == pending ? pending.Result : null;
        // Extra time lets position updates settle before the exactly-once count.
        await Task.Delay(800);
        Step("drop → reconnecting → resumed", sawReconnecting && Session.State == LinkState.Connected,
            $"state seen: reconnecting={sawReconnecting}, seq {seqBefore} → {Session.LastSeq}");
        Step("order sent across the drop fills exactly once", resumed?.Accepted == true
            && Session.Positions.Count == beforeDrop + 1,
            $"result {(resumed is null ? "none" : resumed.Accepted ? "accepted" : resumed.Reason)}, "
            + $"positions {beforeDrop} → {Session.Positions.Count}");
        // one-click sell writes nothing until on
        settings.OneClickTrading = true;
        foreach (var c in Main.Charts) c.RefreshOneClick();
        await Frames(3);
        await Shot("05-one-click.png");
        var beforeOneClick = Session.Positions.Count;
        await chart.OneClickCommand.ExecuteAsync("sell");
        await Until(() => Session.Positions.Count == beforeOneClick + 1, 3000);
        Step("one-click sell", Session.Positions.Count == beforeOneClick + 1, Main.Notice);
        // One-click goes back off so the rest of the tour runs with the baseline setting.
        settings.OneClickTrading = false;
        foreach (var c in Main.Charts) c.RefreshOneClick();
        // double click on a position shows its chart; tools without switching apps
        var open = Session.Positions.Values.FirstOrDefault();
        if (open is not null)
        {
            var symbolName = Session.SymbolName(open.SymbolId);
            // Another chart is made active first, so showing the position's chart has to switch
            // charts.
            if (Main.Charts.FirstOrDefault(c => c.Layout.Symbol != symbolName) is { } another)
            {
                Main.ActiveChart = another;
            }
            Main.ShowTradeChart(symbolName);
            await Frames(3);
            Step("double click on a position shows its chart",
                Main.ActiveChart?.Layout.Symbol == symbolName && Main.VisibleCharts.Contains(Main.ActiveChart!),
                $"#{open.Id} {symbolName} → {Main.ActiveChart?.Title}");
        }
        Main.Toolbox.SelectedTab = 0;
        await Frames(3);
        await Shot("06-toolbox-trade.png");
        // Without the trade table, the column step is recorded as failed instead of throwing.
        var grid = FindGrid("trade");
        if (grid is not null)
        {
            // Hides Swap through the settings, checks that it collapsed, then removes the entry
            // and applies again. The step passes only if the column went from collapsed back to
            // visible.
            settings.HiddenColumns["trade"] = new HashSet<string> { "Swap" };
            ColumnChooser.Apply(grid);
            var swapColumn = grid.Columns.First(c => c.SortMemberPath == "Swap");
            var hidden = swapColumn.Visibility == Visibility.Collapsed;
            settings.HiddenColumns.Remove("trade");
            ColumnChooser.Apply(grid);
            Step("columns: Swap hidden from Trade and shown again",
                hidden && swapColumn.Visibility == Visibility.Visible,
                string.Join(", ", grid.Columns.Select(c => c.SortMemberPath).Where(p => p.Length > 0)));
        }
        else
        {
            Step("columns: Swap hidden from Trade and shown again", false, "no trade table");
        }
        // close all
        await CloseEverythingAsync();
        Step("close all positions and delete pending orders",
            Session.Positions.Count == 0 && Session.Orders.Count == 0,
            $"{Session.Positions.Count} positions, {Session.Orders.Count} orders left");
        // Tab 1 holds history: positions view for the screenshot, then deals for the count and
        // totals.
        Main.Toolbox.SelectedTab = 1;
        Main.Toolbox.HistoryMode = HistoryMode.Positions;
        await Frames(3);
        await Shot("07-history-positions.png");
        Main.Toolbox.HistoryMode = HistoryMode.Deals;
        await Frames(3);
        Step("history shows deals with commission and swap", Main.Toolbox.History.Count > 0,
            $"{Main.Toolbox.History.Count} deals; {Main.Toolbox.HistoryTotals}");
        await Shot("08-history-deals.png");
        // Tab 2 is the journal, captured only as a screenshot.
        Main.Toolbox.SelectedTab = 2;
        await Frames(3);
        await Shot("09-journal.png");
        await RedesignAsync(chart, eurusd);
        // light theme and English left to right
        settings.Theme = "Light";
        settings.Language = "en";
        App.ApplyTheme("Light");
        Loc.Use("en");
        Main.TileCharts = true;
        Main.Toolbox.SelectedTab = 0;
        AppHost.ShowMainWindow();
        await Frames(12);
        // The size is set again after the window is shown, so the screenshot matches the 1600 by
        // 960 baseline.
        AppHost.Window.Width = 1600;
        AppHost.Window.Height = 960;
        await Frames(6);
        await Shot("10-light-en.png");
        Step("light theme and English (left to right)",
            AppHost.Window.FlowDirection == FlowDirection.LeftToRight);
        // back to Arabic and dark
        settings.Theme = "Dark";
        settings.Language = "ar";
        App.ApplyTheme("Dark");
        Loc.Use("ar");
        AppHost.ShowMainWindow();
        await Frames(12);
        AppHost.Window.Width = 1600;
        AppHost.Window.Height = 960;
        Step("back to Arabic (right to left)",
            AppHost.Window.FlowDirection == FlowDirection.RightToLeft);
        // measurements
        if (Options.PerfSeconds > 0) await PerfAsync(Options.PerfSeconds);
    }
}
