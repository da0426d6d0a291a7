using System.Windows;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;

namespace BelraTor.Trader.Windows.Views;

/// <summary>A floating bid|ask band per symbol, fed by the session's quotes while it is open.</summary>
public static class TickWindow
{
    /// <summary>
    /// Returns null when there is no owner window or no symbol has that name; otherwise the window
    /// is already showing when the tuple comes back.
    /// </summary>
    public static (Window window, TickChart chart)? Show(TradingSession session, string symbolName)
    {
        if (AppHost.Owner == null) return null;
        var symbol = session.Symbols.Values.FirstOrDefault(s => s.Name == symbolName);
        if (symbol == null) return null;
        var chart = new TickChart { Digits = symbol.Digits, Height = 240 };
        var window = Dialogs.Make(Loc.Get("TickChart") + " — " + symbol.Name, chart, 480);
        window.SizeToContent = SizeToContent.Manual;                         // otherwise the chart's Height would size the window
        window.Height = 320;
        window.ResizeMode = ResizeMode.CanResizeWithGrip;
        // With sizing now manual, NaN lets the chart stretch with the resizable window instead of
        // keeping 240.
        chart.Height = double.NaN;
        if (session.Quotes.TryGetValue(symbol.Id, out var carried)) chart.Add(carried.Bid, carried.Ask);  // the last known quote, so a closed market isn't blank
        void OnQuotes(IReadOnlyList<Contracts.Client.V1.Quote> quotes)
        {
            // A batch can hold quotes for several symbols, and only this one is charted.
            foreach (var q in quotes) if (q.SymbolId == symbol.Id) chart.Add(q.Bid, q.Ask);
        }
        session.QuotesArrived += OnQuotes;
        // Unsubscribing on close keeps the session from holding the chart alive and feeding a
        // closed window.
        window.Closed += (_, _) => session.QuotesArrived -= OnQuotes;
        window.Show();
        return (window, chart);
    }
}
