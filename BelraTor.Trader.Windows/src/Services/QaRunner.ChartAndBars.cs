/*
 * Two QA runs drive the trading client end to end through its own services and record each result
 * with Step, screenshots and _numbers. ChartAsync needs a saved demo sign-in and may place two
 * minimum-volume EURUSD trades. It then opens an M1 chart and exercises it through the chart
 * control's Interaction object, window messages and view settings, reading the effects back from
 * the control's LastFrame. BarsAsync signs in to a server from the run options, drops the link for
 * two minutes and checks that the chart fills the gap with bars from the server. Most checks wait
 * with Until or Frames before reading, because the chart only shows its new state after it renders
 * again.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Chart;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.ViewModels;
using BelraTor.Trader.Windows.Views;

namespace BelraTor.Trader.Windows.Services;

public sealed partial class QaRunner
{
    /// <summary>
    /// Signs in to the saved demo account and trades on it, then checks the chart's gestures, its menu and its
    /// properties dialog.
    /// </summary>
    public async Task ChartAsync()
    {
        var settings = AppHost.Settings;
        // Without a previous sign-in or any saved account, the run records one failed step and
        // returns before anything is sent.
        if (settings.LastLogin <= 0 || settings.Accounts.Count == 0)
        {
            Step("chart check needs a settings folder with a demo account signed in before", false, "none here: nothing sent");
            return;
        }
        settings.Language = "ar";
        // The pixel checks below are measured in a normal 1600×960 window.
        AppHost.Window.WindowState = WindowState.Normal;
        AppHost.Window.Width = 1600;
        AppHost.Window.Height = 960;

        // The sign-in task is started but not awaited yet; the run first waits up to 20 s until no
        // login dialog is showing, and only then awaits the task.
        var start = Main.SignInFromSavedOrAskAsync();
        await Until(() => LoginDialog.Current is null, 20000);
        await start;
        await Until(() => Session.State == LinkState.Connected, 15000);
        Step("signed in to the last account", Session.State == LinkState.Connected,
            $"{Session.Server?.Name} · {Session.Login} · {Session.Group}");
        // Trades are placed only on a demo account; on any other account the run stops here.
        if (!Session.IsDemoAccount) { Step("demo account only", false, $"{Session.Group} is not a demo account: no trade is placed"); return; }

        var eurusd = Session.Symbols.Values.FirstOrDefault(s => s.Name == "EURUSD");
        if (eurusd == null) { Step("EURUSD on this server", false, "missing"); return; }

        // If NT_QA_NOTRADE is set to any value, even an empty one, the trading block below is
        // skipped.
        var mayTrade = Environment.GetEnvironmentVariable("NT_QA_NOTRADE") == null;
        if (Session.CanTrade(eurusd.Id) && mayTrade)
        {
            // Both orders are market orders of EURUSD's minimum volume, sent one after the other
            // with fresh ids and zero for the remaining arguments.
            var buy = await Session.PlaceOrderAsync(Ids.New(), eurusd.Id, OrderType.Market, Side.Buy, eurusd.MinVolume, 0, 0, 0);
            var sell = await Session.PlaceOrderAsync(Ids.New(), eurusd.Id, OrderType.Market, Side.Sell, eurusd.MinVolume, 0, 0, 0);
            Step("two trades of the smallest volume opened on the demo account", buy.Accepted && sell.Accepted,
                $"buy #{buy.PositionId} at {Fixed.Price(buy.Price, eurusd.Digits)}, sell #{sell.PositionId} at {Fixed.Price(sell.Price, eurusd.Digits)} {buy.Reason}{sell.Reason}");
            await Task.Delay(65000);
            // A rejected order is not closed; its own result is reused, so the close step below
            // reports it as failed.
            var closedBuy = buy.Accepted ? await Session.CloseWholePositionAsync(Ids.New(), buy.PositionId) : buy;
            await Task.Delay(65000);
            var closedSell = sell.Accepted ? await Session.CloseWholePositionAsync(Ids.New(), sell.PositionId) : sell;
            Step("closed a minute and two minutes later", closedBuy.Accepted && closedSell.Accepted,
                $"buy closed at {Fixed.Price(closedBuy.Price, eurusd.Digits)}, sell at {Fixed.Price(closedSell.Price, eurusd.Digits)}");
            // Waits up to 10 s for both positions to leave the open ones, so the chart opened
            // next can draw them as closed trades.
            await Until(() => buy.PositionId != 0 && sell.PositionId != 0
                             && !Session.Positions.ContainsKey(buy.PositionId)
                             && !Session.Positions.ContainsKey(sell.PositionId), 10000);
        }
        else if (mayTrade)
            Step("EURUSD trades now", false, $"{Loc.Market(Session.Closed(eurusd.Id), false)}: the trade history is drawn from earlier deals only");

        // The chart check runs whether or not trades were placed, drawing whatever closed trades
        // the history holds.
        Main.ShowTradeChart("EURUSD");
        var chart = Main.ActiveChart!;
        chart.SetTimeframe("M1");
        chart.ResetScale();
        Main.TileCharts = false;
        // Waits up to 15 s for more than 60 bars and a live bid, then for 8 frames, so LastFrame
        // reflects the loaded series.
        await Until(() => chart.Series.Count > 60 && Session.Quotes.TryGetValue(eurusd.Id, out var live) && live.Bid > 0, 15000);
        await Frames(8);

        // Only a control that has rendered a frame with a mapper and has an Interaction can be
        // driven, so other chart controls are ignored.
        var control = Find<ChartControl>(AppHost.Window).FirstOrDefault(ch => ch.LastFrame?.Mapper != null && ch.Interaction != null);
        if (control?.LastFrame?.Mapper == null || control.Interaction == null)
        { Step("the chart is on screen", false, "no chart control"); return; }
        var interaction = control.Interaction;
        var plot = control.LastFrame!.PlotWidth;
        // A local function rather than a value, because every scroll or zoom moves the newest bar
        // and must be measured again.
        double last() => control.LastFrame!.Mapper.X(chart.Series.Count - 1);

        // The newest bar keeps 12% of the width clear to its right.
        var head = plot - last() - plot * 0.12 - chart.BarSpacing / 2;
        // With plot = 1000 and 8 px per bar, the newest bar's centre should sit at 1000 - 120 - 4
        // = 876, which gives head = 0; a miss of one pixel or more fails.
        Step("chart shift: empty space right of the newest bar", Math.Abs(head) < 1,
            $"{plot - last():0} px of {plot:0}");
        Step("the symbol's closed trades are drawn", control.LastFrame!.TradeMarks.Count >= 4,
            $"{control.LastFrame.TradeMarks.Count} arrows, {control.LastFrame.TradeLines.Count} dashed lines");
        await Shot("chart-01-default.png");

        // The wheel zooms in and out, centred on the pointer. The pointer sits 60% across the chart, and the bar
        // under it stays the same number of bars back from the newest.
        var pointer = new Point(plot * 0.6, control.LastFrame.Mapper.MainHeight / 2);
        interaction.Move(pointer);
        // Counts bars back from the newest to the bar under the pointer, with a fraction, so the
        // figure can be compared after zooming.
        var back = chart.Series.Count - 1 - control.LastFrame.Mapper.IndexAt(pointer.X);
        var spacing = chart.BarSpacing;
        for (var i = 0; i < 4; i++)
        {
            interaction.Wheel(1, shift: false, ctrl: false);
            await Frames(1);
        }
        await Frames(3);
        var backAfter = chart.Series.Count - 1 - control.LastFrame.Mapper.IndexAt(pointer.X);
        // Four wheel notches must more than halve the bar count per width (spacing over 1.5×)
        // while the pointer's bar moves less than 0.01 bars.
        Step("the wheel zooms in around the pointer", chart.BarSpacing > spacing * 1.5 && Math.Abs(backAfter - back) < 0.01,
            $"{spacing:0.#} → {chart.BarSpacing:0.#} px per bar, the pointer {back:0.00} → {backAfter:0.00} bars back from the newest");
        await Shot("chart-02-wheel-zoom.png");
        chart.ResetScale();

        // Dragging the bars until the newest one reaches the middle of the chart, away from the edge.
        await Frames(3);
        var edge = last();
        interaction.Press(new Point(edge - 20, 80), PointerButton.Left);
        interaction.Move(new Point(edge - 200, 80));
        // The drag ends at edge - 20 - (edge - plot/2), so the bars shift left by the newest bar's
        // distance to the middle; with edge = 876 and plot = 1000 the press at 856 ends at 480,
        // taking the newest bar to 500.
        interaction.Move(new Point(edge - 20 - (edge - plot / 2), 80));
        await interaction.ReleaseAsync(new Point(edge - 20 - (edge - plot / 2), 80), PointerButton.Left);
        await Frames(4);
        // ScrolledAway must also be set, since that shows the go-to-end button.
        Step("the newest bar dragged to the middle of the chart", Math.Abs(last() - plot / 2) < 2 && chart.ScrolledAway,
            $"newest bar at {last():0} of {plot:0} px, button {(chart.ScrolledAway ? "shown" : "hidden")}");
        await Shot("chart-03-last-bar-in-the-middle.png");

        // The price axis, and the time axis.
        var vertical = control.LastFrame!.Mapper.MaxP - control.LastFrame.Mapper.MinP;
        // A point 25 px right of the plot area lies on the price axis, halfway down the main pane.
        var onAxis = new Point(plot + 25, control.LastFrame.Mapper.MainHeight / 2);
        interaction.Press(onAxis, PointerButton.Left);
        interaction.Move(onAxis with { Y = onAxis.Y - 120 });
        await interaction.ReleaseAsync(onAxis with { Y = onAxis.Y - 120 }, PointerButton.Left);
        await Frames(3);
        var stretched = control.LastFrame.Mapper.MaxP - control.LastFrame.Mapper.MinP;
        // Dragging the axis up 120 px must cut the visible price range to under 60% of what it
        // was.
        Step("dragging the price axis stretches the prices", stretched < vertical * 0.6,
            $"{vertical:0} → {stretched:0} points on screen");
        await Shot("chart-04-price-axis-stretched.png");
        // A press with a click count of 2 is the double click; PriceScale back to null means the
        // prices are fitted again.
        interaction.Press(onAxis, PointerButton.Left, 2);
        await Frames(3);
        Step("a double click on the price axis fits the prices again", chart.PriceScale == null, string.Empty);

        spacing = chart.BarSpacing;
        // Six pixels above the bottom of the frame is on the time axis; the drag moves 90 px to
        // the right.
        var onTimeAxis = new Point(plot / 2, control.LastFrame.Height - 6);
        interaction.Press(onTimeAxis, PointerButton.Left);
        interaction.Move(onTimeAxis with { X = onTimeAxis.X + 90 });
        await interaction.ReleaseAsync(onTimeAxis with { X = onTimeAxis.X + 90 }, PointerButton.Left);
        Step("dragging the time axis widens the bars", chart.BarSpacing > spacing * 1.5,
            $"{spacing:0.#} → {chart.BarSpacing:0.#} px per bar");
        chart.GoToEndCommand.Execute(null);
        chart.ResetScale();
        await Frames(3);
        // After the go-to-end command and a reset, the newest bar must be back at the chart-shift
        // position checked at the start, within a pixel.
        Step("the button brings the newest bar back", !chart.ScrolledAway && Math.Abs(last() - (plot - plot * 0.12 - chart.BarSpacing / 2)) < 1, string.Empty);

        // Scrolled to the oldest bar, more earlier history is asked for, until nothing more comes.
        var barsBefore = chart.Series.Count;
        var firstBefore = chart.Series[0].Time;
        // At most 40 tries, each scrolling to the oldest offset and waiting a frame and 150 ms, so
        // the wait ends at the first older page or after about six seconds.
        for (var attempt = 0; attempt < 40 && chart.OlderLoads == 0; attempt++)
        {
            chart.ScrollTo(chart.MaxOffset);
            await Frames(1);
            await Task.Delay(150);
        }
        // Passes only if a page was loaded and the series both grew and starts earlier; bar times
        // are Unix seconds, shown in UTC.
        Step("scrolling to the oldest bar loads older history",
            chart.OlderLoads > 0 && chart.Series.Count > barsBefore && chart.Series[0].Time < firstBefore,
            $"{barsBefore} → {chart.Series.Count} bars, oldest {DateTimeOffset.FromUnixTimeSeconds(firstBefore).UtcDateTime:yyyy-MM-dd HH:mm} → {DateTimeOffset.FromUnixTimeSeconds(chart.Series[0].Time).UtcDateTime:yyyy-MM-dd HH:mm} UTC");
        _numbers["chart_older_pages"] = chart.OlderLoads;
        await Shot("chart-05-older-history.png");
        chart.ScrollToEnd();
        await Frames(3);

        // Hovering over a closed trade's arrow shows what was done at those prices. The chart is zoomed in a
        // little first.
        for (var i = 0; i < 3; i++) chart.Zoom(1.4);
        await Frames(4);
        // Of the marks whose tip holds an arrow, the rightmost one on screen is hovered.
        var trade = control.LastFrame.TradeMarks.Where(m => m.Tip.Contains('→')).OrderBy(m => m.X).LastOrDefault();
        if (trade != null)
        {
            // The pointer goes 6 px below a buy's mark or 6 px above a sell's.
            interaction.Move(new Point(trade.X, trade.Y + (trade.Buy ? 6 : -6)));
            await Frames(3);
            // The tooltip must contain the localized word for profit; its lines are joined with
            // dots for the report.
            Step("hovering a trade's arrow shows its prices and profit",
                control.LastFrame.Tooltip?.Text.Contains(Loc.Get("Profit")) ?? false,
                control.LastFrame.Tooltip?.Text.Replace("\n", " · ") ?? "no tooltip");
            await Shot("chart-06-trade-history-tooltip.png");
        }
        else Step("hovering a trade's arrow shows its prices and profit", false, "no closed trade on screen");
        interaction.Leave();
        chart.ResetScale();
        await Frames(3);

        // A right click on the chart: the menu opens on the release, and stays open.
        var handle = new System.Windows.Interop.WindowInteropHelper(AppHost.Window).Handle;
        // The click point is 45% across the plot and 55% down the main pane, converted to screen
        // coordinates.
        var point = control.PointToScreen(new Point(plot * 0.45, control.LastFrame.Mapper.MainHeight * 0.55));
        var origin = AppHost.Window.PointToScreen(new Point(0, 0));
        // Window messages carry client coordinates packed as y in the high 16 bits and x in the
        // low 16; a point 300 px right and 200 px down from the window's origin gives 200 × 65536
        // + 300 = 13107500.
        nint lParam = (((int)(point.Y - origin.Y)) << 16) | ((int)(point.X - origin.X) & 0xffff);
        // Pointer, right button down and up - posted into the window's own message queue, the way a real
        // mouse's messages would reach it. If no menu opened that way, the mouse events are raised instead.
        AppHost.Window.Activate();
        PostMessage(handle, WmMouseMove, nint.Zero, lParam);
        await Frames(2);
        PostMessage(handle, WmRButtonDown, 2, lParam);
        await Frames(2);
        // The menu must not be open yet while the button is held; it is read again after the
        // release.
        var menuWhileHeld = control.LastMenu?.IsOpen == true;
        PostMessage(handle, WmRButtonUp, nint.Zero, lParam);
        await Frames(6);
        await Task.Delay(400);
        var by = "window messages";
        // If the posted messages opened nothing, routed right-button down and up events are raised
        // on the control and the held-button state is read again.
        if (control.LastMenu?.IsOpen != true)
        {
            by = "WPF mouse events (the pointer was elsewhere)";
            control.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, MouseButton.Right)
            { RoutedEvent = UIElement.MouseDownEvent });
            await Frames(2);
            menuWhileHeld = control.LastMenu?.IsOpen == true;
            control.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, MouseButton.Right)
            { RoutedEvent = UIElement.MouseUpEvent });
            await Frames(6);
        }
        var menu = control.LastMenu;
        var headers = menu?.Items.OfType<MenuItem>().Select(i => i.Header as string ?? string.Empty).ToList() ?? new();
        // The expected headers are looked up through Loc.Get so they compare against the menu's
        // text in the current language.
        var expected = new[] { "Timeframes", "ChartTypeShort", "Indicators", "ShowTradeHistory", "ShowAskLine",
            "ShowGrid", "ShowVolumes", "PeriodSeparators", "ChartShift", "AutoScroll", "ResetScale", "SavePicture", "ChartProperties" }
            .Select(Loc.Get).ToList();
        Step("a right click on the chart opens its menu (on the release, and it stays open)",
            menu is { IsOpen: true } && !menuWhileHeld, $"{headers.Count} items, by {by}");
        // The detail lists every expected item that is missing, or "all there" when none is.
        Step("the menu has the period, type, indicators, show and hide, reset, picture and properties",
            expected.All(headers.Contains), string.Join(" · ", expected.Where(e => !headers.Contains(e)).DefaultIfEmpty("all there")));
        if (menu is { IsOpen: true }) { await ShotWithMenu(menu, "chart-07-right-click-menu.png"); menu.IsOpen = false; }

        // A setting of its own: volumes on and the grid off on this chart, leaving the terminal's alone.
        chart.SetView(v => { v.Volumes = true; v.Grid = false; });
        chart.SetTimeframe("M15");
        await Until(() => chart.Series.Count > 0, 15000);
        await Frames(6);
        // At least two histograms in the frame are taken as the volumes being drawn.
        Step("volumes on and the grid off on this chart only", control.LastFrame.Histograms.Count >= 2 && !control.LastFrame.ShowGrid && settings.ShowGrid, string.Empty);
        await Shot("chart-08-volumes-no-grid.png");
        // The dialog task is kept and awaited only after the dialog is closed further down.
        var properties = ChartPropertiesDialog.ShowAsync(chart, settings);
        await Until(() => Application.Current.Windows.OfType<Window>().Any(w => w.Title.StartsWith(Loc.Get("ChartProperties"), StringComparison.Ordinal)), 5000);
        var dialog = Application.Current.Windows.OfType<Window>().First(w => w.Title.StartsWith(Loc.Get("ChartProperties"), StringComparison.Ordinal));
        await Frames(4);
        await ShotWindow(dialog, "chart-09-properties-show.png");

        // The second page: a colour for each part of the chart.
        Find<TabControl>(dialog).First().SelectedIndex = 1;
        await Frames(4);
        // Combo boxes with more than ten items are taken as the colour pickers; there must be one
        // for each name in ChartColorSet.Names.
        var pickers = Find<ComboBox>(dialog).Where(c => c.Items.Count > 10).ToList();
        Step("properties: a colour for each part of the chart", pickers.Count == ChartColorSet.Names.Length, $"{pickers.Count} colours");
        await ShotWindow(dialog, "chart-10-properties-colours.png");
        dialog.Close();
        await properties;

        // Its own colours reach the chart, and the picture and save that are left.
        chart.SetView(v => { v.Colors.Background = "#FFFFFF"; v.Colors.Foreground = "#404040"; v.Colors.Grid = "#E6E8EB"; v.Colors.Up = "#26A65B"; v.Colors.Down = "#E5483D"; v.Grid = true; });
        await Frames(4);
        Step("the chart's own colours", control.LastFrame.Palette.Background == System.Windows.Media.Colors.White, string.Empty);
        await Shot("chart-11-own-colours.png");

        var picture = control.Picture();
        // A valid picture must be over 1000 bytes and begin with the first two bytes of the PNG
        // signature; it is written out even if it fails that check.
        var pngOk = picture is { Length: > 1000 } && picture[0] == 0x89 && picture[1] == 0x50;
        if (picture != null) File.WriteAllBytes(Path.Combine(_dir, "chart-12-saved-picture.png"), picture);
        Step("save as picture: the chart as a PNG", pngOk, $"{picture?.Length ?? 0} bytes");

        // The layout is saved as it is on closing and read back; the chart's own view settings are kept with
        // it. Afterwards they are put back.
        settings.Charts = Main.Charts.Select(c => c.Layout).ToList();
        settings.Save();
        var saved = AppSettings.Load(AppHost.SettingsFolder).Charts
            .FirstOrDefault(c => c.Symbol == "EURUSD" && c.Timeframe == "M15");
        // Grid is expected true here because the colour change above turned it back on;
        // TradeHistory is not set in this run.
        Step("the chart's settings are saved with it", saved?.View is { Volumes: true, Grid: true, TradeHistory: true }
            && saved.View.Colors.Background == "#FFFFFF", saved == null ? "not found" : $"volumes {saved.View.Volumes}, background {saved.View.Colors.Background}, bar width {saved.View.BarSpacing}");
        // Puts back a fresh colour set, volumes off and the grid to null after the settings have
        // been saved.
        chart.SetView(v => { v.Colors = new ChartColorSet(); v.Volumes = false; v.Grid = null; });
    }

    /// <summary>
    /// The kitchen's bars on a chart and its dojis, then the gap a dropped link leaves: back online, the chart asks
    /// the kitchen for the bars since its last one.
    /// </summary>
    private async Task BarsAsync()
    {
        // The server comes from the run options, or else the first default profile, under the
        // fixed name used for this run.
        var server = new ServerProfile("QA kitchen", Options.Server ?? ServerProfile.Defaults[0].Url, true);
        var error = await Main.SignInAsync(server, Options.Login, AppHost.ReadPassword(Options.PasswordFile, Options.Login));
        Step("sign in", error is null, error ?? $"{server.Url} as {Options.Login}");
        if (error is not null) return;
        await Until(() => Session.Symbols.Count > 0, 10000);
        Main.ShowTradeChart("EURUSD");
        var chart = Main.ActiveChart!;
        chart.SetTimeframe("M1");
        await Until(() => !chart.IsLoading && chart.Series.Count > 0, 15000);
        // A doji here is any bar whose open equals its close exactly.
        var dojis = chart.Series.Bars.Count(b => b.Open == b.Close);
        Step("the chart shows the kitchen's bars", chart.Series.Count > 0, $"EURUSD M1: {chart.Series.Count} bars, {dojis} dojis");
        _numbers["bars"] = chart.Series.Count;
        _numbers["dojis"] = dojis;

        // Two minutes without the link leave at least one whole minute with no price on the chart.
        var added = chart.KitchenBarsAdded;
        // KitchenBarsAdded is read before the drop, so only bars added after the reconnect count
        // toward the check.
        Session.QaDropConnection(120_000);
        // First waits up to 3 s for the link to leave Online, then up to 150 s for it to come
        // back, then up to 15 s for new bars from the server.
        await Until(() => Session.State != LinkState.Online, 3000);
        await Until(() => Session.State == LinkState.Online, 150_000);
        await Until(() => chart.KitchenBarsAdded > added, 15000);
        Step("back online, the minutes missed come from the kitchen", chart.KitchenBarsAdded > added,
            $"{chart.KitchenBarsAdded - added} bars added, {chart.KitchenBarsReplaced} replaced in all, {chart.KitchenRefreshes} refreshes of the newest bars");
        // The totals, not the differences, are stored in _numbers.
        _numbers["kitchen_bars_added"] = chart.KitchenBarsAdded;
        _numbers["kitchen_bars_replaced"] = chart.KitchenBarsReplaced;
        _numbers["kitchen_refreshes"] = chart.KitchenRefreshes;
    }
}
