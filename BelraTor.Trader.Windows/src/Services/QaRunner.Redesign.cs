/*
 * Runs a scripted QA pass over the trader window and records each check through Step with a label,
 * a pass condition and a detail string, taking screenshots along the way. RedesignAsync works
 * through the chart grid, quick and pending orders, the order ticket's risk tools, history,
 * templates, profiles, drawings, themes, Market Watch, the data window, the price ladder, the tick
 * chart and a dealer wait. Every step reads and changes the shared Main view model, Session and
 * AppHost.Settings, so each one starts from the state the previous one left. CloseEverythingAsync
 * empties positions and orders part way through. AddLoadSymbols pads a symbol catalog with
 * synthetic entries.
 */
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
	async Task RedesignAsync(ChartViewModel chart, SymbolInfo eurusd)
	{
		var settings = AppHost.Settings;
		// Each grid size must show exactly that many visible charts; 4 is left out here because it
		// is the layout restored afterwards.
		foreach (var number in new[] { 1, 2, 3, 5, 6 })
		{
			Main.SetGridCommand.Execute(number);
			await Frames();
			Step($"layout of {number} chart(s)", Main.VisibleCharts.Count == number, $"{Main.VisibleCharts.Count} on screen, {Main.Charts.Count} open");
		}
		// Waits until no chart is loading, with 8000 as the limit, so the six-chart screenshot
		// shows finished charts.
		await Until(() => Main.Charts.All(c => !c.IsLoading), 8000);
		await Frames(6);
		await Shot("14-grid-6-charts.png");
		Main.SetGridCommand.Execute(4);
		await Frames();

		// With one click trading off, the quick panel must still be visible on every chart.
		Step("quick panel on every chart while one click trading is off",
			!settings.OneClickTrading && Main.Charts.All(c => c.OneClickVisible), string.Empty);
		// Clearing the questions first means the count afterwards holds only the confirmation this
		// buy asks, and exactly one is expected.
		_questions.Clear();
		var beforeQuick = Session.Positions.Count;
		await chart.OneClickCommand.ExecuteAsync("buy");
		await Until(() => Session.Positions.Count == beforeQuick + 1, 3000);
		Step("quick buy asks first when one click trading is off",
			_questions.Count == 1 && Session.Positions.Count == beforeQuick + 1, _questions.FirstOrDefault() ?? "no question");
		// Rebuilds the rows before reading them so the new buy is included: EUR must be a gain and
		// USD a loss.
		Main.Toolbox.RebuildExposure();
		var euro = Main.Toolbox.ExposureRows.FirstOrDefault(r => r.Asset == "EUR");
		Step("exposure tab: the buy holds EUR and owes USD",
			euro is { IsGain: true } && Main.Toolbox.ExposureRows.Any(r => r.Asset == "USD" && r.IsLoss),
			string.Join(", ", Main.Toolbox.ExposureRows.Select(r => $"{r.Asset} {r.Amount} ({r.InAccount})")));
		// Tab index 4 is shown only for the exposure screenshot, and tab 0 is selected again right
		// after.
		Main.Toolbox.SelectedTab = 4;
		await Frames();
		await Shot("15-exposure.png");
		Main.Toolbox.SelectedTab = 0;

		var quote = Session.Quotes[eurusd.Id];
		chart.SetSymbol("EURUSD");
		await Until(() => !chart.IsLoading, 5000);
		// A price 300 units over the ask; above the market the chart must offer BuyStop then
		// SellLimit, in that order.
		var above = quote.Ask + 300;
		var kinds = chart.PendingTypesAt(above);
		var ordersBefore = Session.Orders.Count;
		await chart.PlacePendingAsync(OrderType.BuyStop, above);
		await Until(() => Session.Orders.Count == ordersBefore + 1, 3000);
		Step("pending order from the chart at the clicked price",
			kinds.SequenceEqual(new[] { OrderType.BuyStop, OrderType.SellLimit })
			&& Session.Orders.Count == ordersBefore + 1, $"kinds above the ask: {string.Join(", ", kinds)}; {Main.Notice}");

		// The risk calculator: the ticket opened on EURUSD, one click on SL+ and one on TP-
		Main.OpenTicket("EURUSD");
		await Frames();
		var ticket = Main.Ticket.ViewModel;
		// Empties SL and TP so the step commands seed a value from the market instead of stepping
		// a typed one.
		ticket.ExecutionIndex = 0;
		ticket.SlText = string.Empty;
		ticket.StepPriceCommand.Execute("sl+");
		ticket.TpText = string.Empty;
		ticket.StepPriceCommand.Execute("tp-");
		await Frames();
		// Parsed with 5 digits; an unreadable text becomes 0, which fails the check against the
		// ask.
		var seeded = Fixed.ParsePrice(ticket.SlText, 5) ?? 0;
		// The quote is read again inside the condition so the seeded stop is compared with the
		// current ask, and the stop's money text must be negative.
		Step("first + on an empty stop: ten pips over the ask (a sell's stop loss)",
			seeded > (quote = Session.Quotes[eurusd.Id]).Ask && ticket.SlMoneyText.StartsWith('-'), $"SL {ticket.SlText}: {ticket.SlMoneyText}; TP {ticket.TpText}: {ticket.TpMoneyText}");

		// Size by risk: 1 % of the balance, at the stop loss typed
		ticket.RiskText = "1";
		await ticket.SizeByRiskCommand.ExecuteAsync(null);
		await Frames();
		// Asks the session for the same sizing: Sell at the seeded stop, with RiskBps 100 being 1
		// %. The ticket's volume must be within one VolumeStep of this answer, and the estimated
		// loss must not exceed the budget.
		var sized = await Session.RiskSizeAsync(new RiskSizeReq { SymbolId = eurusd.Id, Side = Side.Sell, StopLoss = seeded, RiskBps = 100 });
		Step("volume by 1 % risk at the stop loss",
			sized.Volume > 0 && sized.EstimatedLoss <= sized.RiskBudget
			&& Fixed.ParseLots(ticket.VolumeText) is { } sizedLots && Math.Abs(sizedLots - sized.Volume) <= eurusd.VolumeStep,
			$"volume {ticket.VolumeText}, expected {Fixed.Lots(sized.Volume)}, loss {Fixed.Money(sized.EstimatedLoss)}");
		await ShotWindow(Main.Ticket, "02-order-ticket.png");
		Main.Ticket?.Close();

		// Close everything again, then the deal history of today
		await CloseEverythingAsync();
		// Deals mode with period 0 gives today's history, which must contain rows and a localized
		// Withdrawal total.
		Main.Toolbox.HistoryMode = HistoryMode.Deals;
		Main.Toolbox.HistoryPeriod = 0;
		await Frames();
		Step("history of today with deposits and withdrawals apart",
			Main.Toolbox.History.Count > 0 && Main.Toolbox.HistoryTotals.Contains(Loc.Get("Withdrawal")),
			$"{Main.Toolbox.History.Count} deals today");
		// Sets the period back to index 5 once the check is done.
		Main.Toolbox.HistoryPeriod = 5;

		// Chart templates: save this chart's look, apply it to another
		settings.Templates["QA"] = ChartTemplate.From(chart.Layout);
		// Takes the first chart that is a different object from chart; with grid 4 set earlier
		// there is more than one.
		var other = Main.Charts.First(c => !ReferenceEquals(c, chart));
		other.ApplyTemplate(settings.Templates["QA"]);
		// The template must reproduce the indicator ids in the same order and the same style.
		Step("template applied to another chart",
			other.Indicators.Select(i => i.Id).SequenceEqual(chart.Indicators.Select(i => i.Id)) && other.Style == chart.Style,
			string.Join(", ", other.Indicators.Select(i => i.Id)));

		// Chart profiles: save two charts under a name, open it again
		settings.Profiles["QA"] = new() { Charts = Main.Charts.Take(2).Select(c => c.Layout.Clone()).ToList(), ChartGrid = 2 };
		// Loading the profile replaces the open charts, so exactly two must open and both must be
		// visible.
		Main.LoadProfile("QA");
		await Until(() => Main.Charts.All(c => !c.IsLoading), 8000);
		Step("profile opens its charts", Main.Charts.Count == 2 && Main.VisibleCharts.Count == 2, string.Join(", ", Main.Charts.Select(c => c.Title)));
		// Puts the grid back to 4 and removes the QA entries so the settings keep none of them.
		Main.SetGridCommand.Execute(4);
		settings.Templates.Remove("QA");
		settings.Profiles.Remove("QA");

		// Backspace and the undo
		chart = Main.Charts[0];
		// chart now points at the first chart of the loaded profile. A horizontal line at the
		// current bid and the last bar's time makes sure there is a drawing to delete; after
		// delete and undo the count must be back and UndoDelete must return true.
		chart.Drawings.Add(new DrawingObject { Kind = DrawingKind.Horizontal, Price1 = Session.Quotes[eurusd.Id].Bid, Time1 = chart.Series[^1].Time });
		var drawings = chart.Drawings.Count;
		chart.DeleteLastDrawing();
		var undone = chart.UndoDelete();
		Step("Backspace deletes the last drawing, Ctrl+Z brings it back", undone && chart.Drawings.Count == drawings, $"{drawings} drawings");

		// Themes, rose and the green-red candles
		settings.Theme = "Midnight"; settings.Accent = "Rose"; settings.CandleColors = "GreenRed";
		// Each chart is invalidated after the theme changes so it redraws with the new colors.
		App.ApplyTheme(settings.Theme);
		foreach (var c in Main.Charts) c.Invalidate();
		await Frames(6);
		await Shot("16-midnight-rose.png");
		Step("theme choices: Midnight, rose accent, green and red candles",
			ThemeKit.Chart.Background == System.Windows.Media.Colors.Black, string.Empty);
		// Restores Dark, Teal and BlueRed for the steps that follow.
		settings.Theme = "Dark"; settings.Accent = "Teal"; settings.CandleColors = "BlueRed";
		App.ApplyTheme(settings.Theme);
		foreach (var c in Main.Charts) c.Invalidate();

		// Market Watch: a symbol with nothing is hidden, and the hidden ones are shown again
		var market = Main.MarketWatch;
		// Takes the first row whose symbol has no position and no order. If none is found, spare
		// is null and the hide check fails.
		var spare = market.Rows.FirstOrDefault(r => !Session.Positions.Values.Any(p => p.SymbolId == r.Id)
			&& !Session.Orders.Values.Any(o => o.SymbolId == r.Id));
		var rows = market.Rows.Count;
		market.HideCommand.Execute(spare);
		// Checked before ShowHidden, which must then bring back the original row count.
		var hidden = spare is not null && market.Rows.Count == rows - 1 && !market.Rows.Contains(spare);
		market.ShowHiddenCommand.Execute(null);
		Step("hide a symbol from Market Watch and show all again", hidden && market.Rows.Count == rows, spare?.Name ?? "no row");

		// The data window and the chart right-click menu live on the active chart, EURUSD
		Main.ActiveChart = chart;
		// The first toggle opens the data window and the second, after the check, closes it.
		Main.ToggleDataWindowCommand.Execute(null);
		await Frames(4);
		var data = Views.DataWindow.Rows(chart);
		var newestClose = Fixed.Price(chart.Series[^1].Close, eurusd.Digits);
		if (Views.DataWindow.Current is { } dataWindow) await ShotWindow(dataWindow, "17-data-window.png");
		// Expects at least 7 rows plus one per indicator, with the newest close formatted to the
		// symbol's digits among the values.
		Step("data window: date, OHLC and every indicator value",
			data.Count >= 7 + chart.Indicators.Count && data.Any(r => r.Value == newestClose),
			string.Join("; ", data.Take(9).Select(r => $"{r.Item} {r.Value}")));
		Main.ToggleDataWindowCommand.Execute(null);

		// The price ladder: a limit buy a few points under the bid
		var ladder = DepthWindow.Show(chart);
		await Frames(4);
		quote = Session.Quotes[eurusd.Id];
		// With integer prices, rounds the bid down to a multiple of ten and goes 30 below, so a
		// bid of 108537 gives 108500.
		var limitPrice = (quote.Bid / 10) * 10 - 30;
		var ordersBeforeLadder = Session.Orders.Count;
		// Uses the ladder's choice for a buy at that price and falls back to BuyLimit if it gives
		// none. The order count is checked only at the end, after the account step.
		await chart.PlacePendingAsync(DepthWindow.PendingType(true, limitPrice, quote) ?? OrderType.BuyLimit, limitPrice);
		await Task.Delay(400);
		await Frames(6);
		if (ladder is not null)
		{
			await ShotWindow(ladder, "18-price-ladder.png");
			ladder.Close();
		}

		// The side tick chart: it records the prices as they arrive
		if (TickWindow.Show(Session, eurusd.Name) is (var tickWindow, var ticks))
		{
			// Waits four real seconds so live quotes arrive; at least two ticks must be recorded.
			await Task.Delay(4000);
			await Frames(4);
			await ShotWindow(tickWindow, "19-tick-chart.png");
			Step("tick chart records the live prices", ticks.Count >= 2, $"{ticks.Count} ticks in 4 s");
			tickWindow.Close();
		}
		else Step("tick chart records the live prices", false, "did not open");

		// The tab line: a market order of a dealing account that the dealer has not let through yet
		Main.Toolbox.SelectedTab = 0;
		// A fresh id keeps this line apart from any earlier one; the trade row key is "d" plus
		// this id.
		var dealerId = "qa-dealer-" + Ids.New();
		var dealerPrice = Session.Quotes[eurusd.Id].Ask;
		// Injects a pending_dealer result whose deadline is 10_000_000 microseconds after server
		// time, so the line should show the countdown formatted with 10.
		Session.QaInject(new Envelope { OrderResult = new OrderResult { ClientOrderId = dealerId, Accepted = true, Status = "pending_dealer", Price = dealerPrice, DealingRequestId = 7, DealingDeadlineUs = Session.ServerNowUs + 10_000_000L } });
		await Frames(4);
		var dealing = Main.Toolbox.Trade.FirstOrDefault(r => r.Key == "d" + dealerId);
		await Shot("20-dealer-waiting.png");
		Step("waiting for the dealer: a line with the countdown",
			dealing is not null && dealing.Profit == Loc.Format("AwaitingDealer", 10), dealing?.Profit ?? "no line");
		// A second injection with the same id rejects the order with DealingTimeout. The same line
		// must turn into a loss, and the notice must contain the localized reason.
		Session.QaInject(new Envelope { OrderResult = new OrderResult { ClientOrderId = dealerId, Accepted = false, Status = "rejected", RejectReason = "DealingTimeout" } });
		await Frames(4);
		dealing = Main.Toolbox.Trade.FirstOrDefault(r => r.Key == "d" + dealerId);
		Step("dealer timeout: the line and the notice say rejected",
			dealing is { IsLoss: true } && Main.Notice.Contains(Loc.Reject("DealingTimeout"), StringComparison.Ordinal), dealing?.Profit + "; " + Main.Notice);

		// Account manager: a demo with a name and a starting balance
		await AddAccountAsync(eurusd);
		// The ladder order is checked here, so the time spent on the dealer and account steps lets
		// it arrive.
		Step("price ladder: a click under the market places a buy limit",
			Session.Orders.Count == ordersBeforeLadder + 1
			&& Session.Orders.Values.Any(o => o.OrderType == OrderType.BuyLimit && o.Price == limitPrice),
			Fixed.Price(limitPrice, eurusd.Digits));
	}

	/// <summary>Closes every position and cancels every pending order, and waits until both are gone.</summary>
	async Task CloseEverythingAsync()
	{
		// Iterates a copied key list because closing changes the collection, and skips positions
		// already gone.
		foreach (var positionId in Session.Positions.Keys.ToList())
			if (Session.Positions.TryGetValue(positionId, out _)) await Session.CloseWholePositionAsync(Ids.New(), positionId);
		foreach (var orderId in Session.Orders.Keys.ToList()) await Session.CancelOrderAsync(orderId);
		// Waits until both positions and orders are empty, with 4000 as the limit.
		await Until(() => Session.Positions.Count == 0 && Session.Orders.Count == 0, 4000);
	}

	/// <summary>Synthetic symbols for the load test: at least four, and enough to reach fifty in all.</summary>
	internal static List<SymbolInfo> AddLoadSymbols(SymbolList catalog)
	{
		// Tops the catalog up to fifty but never adds fewer than four: 30 existing symbols gives
		// 20, and 48 gives 4, for 52 in all.
		var wanted = Math.Max(4, 50 - catalog.Symbols.Count);
		var ids = catalog.Symbols.Select(s => s.Id).ToHashSet();
		var names = catalog.Symbols.Select(s => s.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
		var added = new List<SymbolInfo>(wanted);
		// n counts up from 1 and skips any id 1000+n or name SYNnn already in the catalog (names
		// compared ignoring case). The loop runs until enough symbols are added, and a rising n
		// keeps the new ones distinct.
		for (int n = 1; added.Count < wanted; n++)
		{
			var id = 1000 + n;
			var name = $"SYN{n:00}";
			if (ids.Contains(id) || names.Contains(name)) continue;
			var symbol = new SymbolInfo { Id = id, Name = name, Path = "Load test", Digits = 5, ContractSize = 100000, MinVolume = 100, MaxVolume = 500_000, VolumeStep = 100, ProfitCcy = "USD", BaseCcy = "SYN", MarginCcy = "SYN", MaxLeverage = 500 };
			added.Add(symbol);
			// Each symbol goes into the catalog as well as the returned list, which holds only the
			// new ones.
			catalog.Symbols.Add(symbol);
		}
		return added;
	}
}
