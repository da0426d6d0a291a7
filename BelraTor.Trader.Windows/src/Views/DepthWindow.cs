// DOM — стакан цен выбранного инструмента. Уровни кликабельны: покупка ниже bid —
// лимит, выше ask — стоп; продажа выше ask — лимит, ниже bid — стоп; внутри спреда —
// рыночная сделка одним кликом. На уровнях отмечены свои отложенные заявки.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Views;

/// <summary>Окно DOM; строки перестраиваются таймером, цены — целые долями.</summary>
public static class DepthWindow
{
    const int Lines = 21;

    /// <summary>Показывает окно стакана. Без инструмента на графике —
    /// отказ: стакан одного инструмента, что показывать без него.</summary>
    public static Window? Show(ChartViewModel chart)
    {
        // A null chart is treated like a chart without a symbol: the user is notified and no
        // window is created.
        if (chart?.Symbol == null || AppHost.Owner == null)
        {
            AppHost.Notify(Loc.Get("NoSymbol"));
            return null;
        }
        var session = chart.Session;
        var grid = new Grid();
        // The three columns are sell buttons, a fixed 96-pixel price column, and buy buttons.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(96) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.FlowDirection = FlowDirection.LeftToRight;
        // `cells` keeps each row's controls so `Refresh` can rewrite them in place without
        // rebuilding the grid.
        var cells = new (Button Sell, Border Price, TextBlock Text, Button Buy)[Lines];
        // `top` and `step` are shared by `Refresh`, which updates them, and by every level click.
        // A click computes its price from their values at click time, so after a recenter the same
        // row trades at its new price.
        long top = 0, step = 1;
        for (int i = 0; i < Lines; i++)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(22) });
            // This per-iteration copy makes each handler keep its own row index instead of sharing
            // the loop variable.
            int line = i;
            var sell = LadderButton("SellSoftBrush");
            var buy = LadderButton("BuySoftBrush");
            // The task from `ClickAsync` is not awaited by the event handler.
            sell.Click += (_, _) => ClickAsync(chart, false, top - line * step);
            buy.Click += (_, _) => ClickAsync(chart, true, top - line * step);
            var text = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center, FontSize = 12 };
            text.SetResourceReference(TextBlock.FontFamilyProperty, "MonoFont");
            text.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            var price = new Border { Child = text, Margin = new Thickness(0, 0, 0, 1) };
            price.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
            Grid.SetRow(sell, i);
            Grid.SetRow(price, i);
            Grid.SetRow(buy, i);
            Grid.SetColumn(price, 1);
            Grid.SetColumn(buy, 2);
            grid.Children.Add(sell);
            grid.Children.Add(price);
            grid.Children.Add(buy);
            cells[i] = (sell, price, text, buy);
        }
        // Кнопки одного клика и объём — те же, что у графика
        // (OneClickCommand, OneClickVolume).
        var volume = new TextBox
        {
            Width = 84,
            Height = 26,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
        };
        // The binding pushes each keystroke into the chart's `OneClickVolume`, so the ladder and
        // the chart trade the same volume.
        volume.SetBinding(TextBox.TextProperty,
            new System.Windows.Data.Binding("OneClickVolume") { Source = chart,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });
        var sellButton = new Button { MinHeight = 46, Margin = new Thickness(0, 0, 4, 0) };
        sellButton.SetResourceReference(FrameworkElement.StyleProperty, "SellButton");
        var sellText = new TextBlock { TextAlignment = TextAlignment.Center };
        sellButton.Content = sellText;
        // Both big buttons reuse the chart's one-click command; only the "sell"/"buy" parameter
        // differs.
        sellButton.Command = chart.OneClickCommand;
        sellButton.CommandParameter = "sell";
        var buyButton = new Button { MinHeight = 46, Margin = new Thickness(4, 0, 0, 0) };
        buyButton.SetResourceReference(FrameworkElement.StyleProperty, "BuyButton");
        var buyText = new TextBlock { TextAlignment = TextAlignment.Center };
        buyButton.Content = buyText;
        buyButton.Command = chart.OneClickCommand;
        buyButton.CommandParameter = "buy";
        // The Center button only raises a flag; the ladder moves on the next `Refresh` tick.
        var center = Dialogs.Button(Loc.Get("Depth_Center"), false, false, false);
        center.MinWidth = 0;
        center.Height = 26;
        center.Margin = new Thickness(6, 0, 0, 0);

        // The trade strip has the sell button on the left, volume and Center in an auto-width
        // middle column, and the buy button on the right.
        var trade = new Grid { FlowDirection = FlowDirection.LeftToRight, Margin = new Thickness(0, 0, 0, 8) };
        trade.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        trade.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        trade.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var middle = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        middle.Children.Add(volume);
        middle.Children.Add(center);
        Grid.SetColumn(middle, 1);
        Grid.SetColumn(buyButton, 2);
        trade.Children.Add(sellButton);
        trade.Children.Add(middle);
        trade.Children.Add(buyButton);

        var hint = Dialogs.Label(Loc.Get("Depth_Hint"), "FaintBrush", 12);
        hint.Margin = new Thickness(0, 8, 0, 0);
        var panel = new StackPanel { Children = { trade, grid, hint } };
        var window = Dialogs.Make(Loc.Get("Depth"), panel, 400);
        // The window floats above others and opens at a fixed offset from the owner window, not
        // centered.
        window.Topmost = true;
        window.WindowStartupLocation = WindowStartupLocation.Manual;
        window.Left = AppHost.Owner.Left + 80;
        window.Top = AppHost.Owner.Top + 90;
        // Starting with `recenter` set makes the first `Refresh` place the ladder around the
        // current price.
        bool recenter = true;
        center.Click += (_, _) => recenter = true;
        void Refresh()
        {
            var symbol = chart.Symbol;
            // Without a quote, only the title is updated and the rows keep their last prices and
            // marks.
            if (symbol == null || !session.Quotes.TryGetValue(symbol.Id, out var quote))
            {
                window.Title = Loc.Get("Depth") + " — " + chart.SymbolName;
                return;
            }
            window.Title = Loc.Get("Depth") + " — " + symbol.Name;
            // Every level is one step wide, so each row covers one pip in integer price points.
            step = Fixed.PipPoints(symbol.Digits);
            sellText.Text = Loc.Get("Sell") + "\n" + Fixed.Price(quote.Bid, symbol.Digits);
            buyText.Text = Loc.Get("Buy") + "\n" + Fixed.Price(quote.Ask, symbol.Digits);
            // The bid/ask midpoint is floored to a multiple of `step`. For example, bid 110503,
            // ask 110518 and step 10 give 221021 / 2 = 110510, then / 10 * 10 = 110510.
            long mid = (quote.Bid + quote.Ask) / 2 / step * step;
            // Середина округлена до шага, все уровни кратны шагу. Лестница
            // перецентрируется по кнопке или когда цена уходит к краю.
            if (recenter || mid > top - step * 4 || mid < top - step * 16)
            {
                top = mid + step * 10;
                recenter = false;
            }
            // The symbol's orders are filtered once per refresh, then split into level bands
            // below.
            var orders = session.Orders.Values.Where(o => o.SymbolId == symbol.Id).ToList();
            for (int i = 0; i < Lines; i++)
            {
                long price = top - i * step;
                var row = cells[i];
                row.Text.Text = Fixed.Price(price, symbol.Digits);
                // Уровни, в которые попадают bid и ask, закрашены цветом продажи
                // и покупки; текст на них белый.
                bool bidMine = quote.Bid >= price && quote.Bid < price + step;
                bool askMine = quote.Ask >= price && quote.Ask < price + step;
                row.Price.SetResourceReference(Border.BackgroundProperty,
                    askMine ? "BuyBrush" : bidMine ? "SellBrush" : "PanelBrush");
                if (askMine || bidMine)
                    row.Text.Foreground = Brushes.White;
                else
                    row.Text.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
                // Orders are grouped into the same half-open band as the quotes and split by side
                // via `OrderRules.SideOf`. Buy orders are marked on the buy button and sell orders
                // on the sell button.
                var mine = orders.Where(o => o.Price >= price && o.Price < price + step).ToList();
                row.Buy.Content = Mark(mine.Where(o => OrderRules.SideOf(o.OrderType) == Side.Buy), price, quote, true);
                row.Sell.Content = Mark(mine.Where(o => OrderRules.SideOf(o.OrderType) == Side.Sell), price, quote, false);
            }
        }
        // The ladder is redrawn every 150 ms from the session state. The timer is stopped on
        // close, so it no longer refreshes a closed window.
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(150) };
        timer.Tick += (_, _) => Refresh();
        window.Closed += (_, _) => timer.Stop();
        window.KeyDown += (_, e) => { if (e.Key == System.Windows.Input.Key.Escape) window.Close(); };
        // One refresh before showing fills the rows, so the window never appears with blank
        // prices.
        Refresh();
        timer.Start();
        window.Show();
        return window;
    }

    /// <summary>
    /// The ladder buttons are not focusable, so clicking a level does not take keyboard focus away
    /// from the volume box.
    /// </summary>
    static Button LadderButton(string brush)
    {
        var button = new Button
        {
            Margin = new Thickness(0, 0, 0, 1),
            FontSize = 11,
            Padding = new Thickness(4, 0, 4, 0),
            Focusable = false,
        };
        // Ровная плашка без глифа.
        IconKit.SetGlyph(button, "none");
        button.SetResourceReference(FrameworkElement.StyleProperty, "ToolButton");
        button.SetResourceReference(Control.BackgroundProperty, brush);
        button.SetResourceReference(Control.ForegroundProperty, "TextBrush");
        return button;
    }

    /// <summary>Короткие метки заявок в ценовом интервале уровня; без заявок —
    /// тип отложенной заявки, которую поставит клик по уровню.</summary>
    static string Mark(IEnumerable<PendingOrder> orders, long price, Quote quote, bool buy)
    {
        // Existing orders in the band are listed as short type plus lots, separated by two spaces.
        // Only an empty band shows the hint.
        var list = orders.ToList();
        if (list.Count > 0)
            return string.Join("  ", list.Select(o => Loc.Get("Short_" + o.OrderType) + " " + Fixed.Lots(o.Volume)));
        var type = PendingType(buy, price, quote);
        // Inside the spread no pending type applies, so the button stays blank.
        return type == null ? string.Empty : Loc.Get("Short_" + type);
    }

    /// <summary>Тип отложенной заявки по цене относительно котировки: покупка
    /// ниже bid — лимит, выше ask — стоп; продажа выше ask — лимит, ниже bid —
    /// стоп. Между bid и ask — null.</summary>
    public static OrderType? PendingType(bool buy, long price, Quote quote)
        => buy
            ? price < quote.Bid ? OrderType.BuyLimit : price > quote.Ask ? OrderType.BuyStop : null
            : price > quote.Ask ? OrderType.SellLimit : price < quote.Bid ? OrderType.SellStop : null;

    /// <summary>Клик по уровню: вне спреда — отложенная заявка через
    /// PlacePendingAsync, внутри спреда — рыночная сделка одним кликом.</summary>
    static async Task ClickAsync(ChartViewModel chart, bool buy, long price)
    {
        // The quote is read again at click time, so the order type follows the current quote
        // rather than the one last drawn. A symbol without a quote ignores the click.
        var symbol = chart.Symbol;
        if (symbol == null || !chart.Session.Quotes.TryGetValue(symbol.Id, out var quote))
            return;
        // For example, with bid 110500 and ask 110520, a buy at 110490 is a BuyLimit, at 110530 a
        // BuyStop, and at 110510 null, which becomes a market trade.
        var type = PendingType(buy, price, quote);
        if (type != null)
        {
            await chart.PlacePendingAsync(type.Value, price);
            return;
        }
        // The market trade goes through the chart's one-click command only when its `CanExecute`
        // allows it; otherwise the click does nothing.
        if (((IRelayCommand<string>)chart.OneClickCommand).CanExecute(buy ? "buy" : "sell"))
            await chart.OneClickCommand.ExecuteAsync(buy ? "buy" : "sell");
    }
}
