// Диалог нового ценового сигнала: инструмент, котировка (bid/ask), условие
// (выше/ниже), цена и заметка; сигнал ставится через TradingSession.SetAlertAsync.
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;

namespace BelraTor.Trader.Windows.Views;

/// <summary>Диалог нового ценового сигнала.</summary>
public static class AlertDialog
{
    /// <summary>
    /// Shows a modal alert dialog for the given symbol name and completes only after the window
    /// closes. It returns at once if there is no owner window or no symbols.
    /// </summary>
    public static async Task ShowAsync(TradingSession session, string? symbolName)
    {
        // Without at least one symbol, `order[0]` below would have nothing to preselect, so an
        // empty symbol list ends the call here.
        if (AppHost.Owner == null || session.Symbols.Count == 0) return;
        // Yielding returns an unfinished task to the caller first; the dialog is then built and
        // shown in the continuation.
        await Task.Yield();
        // The names follow `SymbolOrder`. Every id in it is looked up in `Symbols` directly, so an
        // id missing from `Symbols` would throw here.
        var order = session.SymbolOrder.Select(id => session.Symbols[id].Name).ToList();
        // The requested symbol is preselected only if its name is in the list; a null or unknown
        // name falls back to the first symbol.
        var symbol = new ComboBox { ItemsSource = order, SelectedItem = symbolName != null && order.Contains(symbolName) ? symbolName : order[0] };
        var kind = new ComboBox { ItemsSource = new[] { Loc.Get("Bid"), Loc.Get("Ask") }, SelectedIndex = 0 };
        var condition = new ComboBox { ItemsSource = new[] { Loc.Get("Above"), Loc.Get("Below") }, SelectedIndex = 0 };
        var price = Dialogs.NumberBox(string.Empty);
        var note = new TextBox { Tag = Loc.Get("NoteHint") };
        var now = Dialogs.Label(string.Empty, "FaintBrush");
        var error = Dialogs.Label(string.Empty, "DownBrush");
        var ok = Dialogs.Button(Loc.Get("NewAlert"), true, true, false);
        var cancel = Dialogs.Button(Loc.Get("Cancel"), false, false, true);
        Window? window = null;

        // The selected name is matched back to a `SymbolInfo` by name. If two symbols share a
        // name, the first match in `Symbols.Values` wins.
        SymbolInfo? Picked() => session.Symbols.Values.FirstOrDefault(s => s.Name == symbol.SelectedItem as string);
        // This overwrites the price box with the live quote whenever the symbol or quote kind
        // changes, so a typed price is lost. With no quote for the symbol, both fields keep their
        // old text.
        void RefreshNow()
        {
            var sym = Picked();
            if (sym != null && session.Quotes.TryGetValue(sym.Id, out var q))
            {
                // Цена по умолчанию — текущая котировка выбранного вида; ниже —
                // обе котировки для ориентира.
                long quote = kind.SelectedIndex == 1 ? q.Ask : q.Bid;
                price.Text = Fixed.Price(quote, sym.Digits);
                now.Text = Loc.Format("PriceNow", Fixed.Price(q.Bid, sym.Digits), Fixed.Price(q.Ask, sym.Digits));
            }
        }
        symbol.SelectionChanged += (_, _) => RefreshNow();
        kind.SelectionChanged += (_, _) => RefreshNow();
        // The condition is chosen from the typed price against the live quote: below it gives
        // Below (index 1), otherwise Above. For example, with bid 1.10500, typing 1.10400 picks
        // Below. A price equal to the quote, as `RefreshNow` writes it, picks Above.
        price.TextChanged += (_, _) =>
        {
            var sym = Picked();
            if (sym != null && session.Quotes.TryGetValue(sym.Id, out var q)
                && Fixed.ParsePrice(price.Text, sym.Digits) is { } entered)
                condition.SelectedIndex = entered < (kind.SelectedIndex == 1 ? q.Ask : q.Bid) ? 1 : 0;
        };
        // The handlers are already attached, so this first fill also fires `TextChanged` and sets
        // the condition.
        RefreshNow();

        ok.Click += async (_, _) =>
        {
            var sym = Picked();
            // A price that does not parse, or is zero or negative, shows an error and sends
            // nothing.
            if (sym == null || Fixed.ParsePrice(price.Text, sym.Digits) is not { } entered || entered <= 0)
            {
                error.Text = Loc.Get("Invalid_Number");
                return;
            }
            // The button stays disabled while the request is awaited, so repeated clicks cannot
            // send the same alert twice.
            ok.IsEnabled = false;
            string? code = await session.SetAlertAsync(sym.Id,
                kind.SelectedIndex == 1 ? AlertPrice.Ask : AlertPrice.Bid,
                condition.SelectedIndex == 0 ? AlertCondition.Above : AlertCondition.Below, entered,
                note.Text.Trim());
            ok.IsEnabled = true;
            // A null code means the alert was accepted. Any other value is a reject code that
            // `Loc.Reject` turns into text.
            if (code == null)
            {
                AppHost.Main.Notice = $"{Loc.Get("NewAlert")}: {sym.Name} {Fixed.Price(entered, sym.Digits)}";
                // `window` is assigned before `ShowDialog`, so it is set by the time a click
                // arrives. `IsVisible` guards against the dialog having closed during the await.
                // Setting `DialogResult` closes the modal window.
                if (window!.IsVisible) window.DialogResult = true;
            }
            else error.Text = Loc.Reject(code);
        };
        var panel = new StackPanel();
        panel.Children.Add(Dialogs.Form(
            (Loc.Get("Symbol"), symbol), (Loc.Get("PriceKind"), kind),
            (Loc.Get("Condition"), condition), (Loc.Get("Price"), price),
            (Loc.Get("Note"), note)));
        panel.Children.Add(now);
        panel.Children.Add(error);
        panel.Children.Add(Dialogs.Buttons(ok, cancel));
        window = Dialogs.Make(Loc.Get("NewAlert"), panel, 420);
        // Focusing and selecting the prefilled price lets typing replace it at once.
        window.Loaded += (_, _) => { price.Focus();
            price.SelectAll(); };
        window.ShowDialog();
    }
}
