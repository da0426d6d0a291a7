/*
 * Builds and shows a modal specification dialog for one symbol of the session. It lists the
 * symbol's fixed properties, plus spread and pip value when a live quote exists. The values are
 * rendered through Value in monospaced, left-to-right text.
 */
using System.Windows;
using System.Windows.Controls;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;

namespace BelraTor.Trader.Windows.Views;

/// <summary>
/// Per-symbol specification: digits, contract size, currencies, volumes and leverage, plus the
/// spread and pip value when a quote is known.
/// </summary>
public static class SymbolSpecDialog
{
    /// <summary>
    /// Returns without showing anything when there is no owner window or no symbol with exactly
    /// this name; the first name match wins. The returned task completes only after the modal
    /// dialog closes.
    /// </summary>
    public static async Task ShowAsync(TradingSession session, string symbolName)
    {
        if (AppHost.Owner is null) return;
        SymbolInfo? s = session.Symbols.Values.FirstOrDefault(k => k.Name == symbolName);
        if (s is null) return;
        await Task.Yield();

        var inv = System.Globalization.CultureInfo.InvariantCulture;
        // When the effective leverage is below the account's, the row adds the capped note;
        // account 500 with cap 100 shows "1:100" plus the note with 1:100.
        int cap = TradeCalc.EffectiveLeverage(s, session.Leverage);
        var rows = new List<(string, UIElement)>
        {
            (Loc.Get("Symbol"), Value(s.Name)),
            (Loc.Get("Group"), Value(s.Path.Length > 0 ? s.Path : "—")),
            (Loc.Get("Spec_Digits"), Value(s.Digits.ToString(inv))),
            (Loc.Get("Spec_Contract"), Value($"{s.ContractSize.ToString("#,0", inv)} {s.BaseCcy}")),
            (Loc.Get("Spec_Calc"), Value(s.CalcMode == 0 ? "Forex" : "CFD")),
            (Loc.Get("Spec_Currencies"), Value($"{s.BaseCcy} / {s.ProfitCcy}  ·  {Loc.Get("Margin")}: {s.MarginCcy}")),
            (Loc.Get("Spec_Volumes"), Value($"{Fixed.Lots(s.MinVolume)} … {Fixed.Lots(s.MaxVolume)}  ·  {Loc.Get("Spec_Step")} {Fixed.Lots(s.VolumeStep)}")),
            (Loc.Get("Spec_Leverage"), Value("1:" + cap.ToString(inv) + (cap < session.Leverage ? $"  ({Loc.Get("Spec_Capped")} 1:{cap.ToString(inv)})" : string.Empty)))
        };
        // Spread and pip rows appear only once a quote exists for the symbol's id, and the pip row
        // also needs PipValue to yield a number.
        if (session.Quotes.TryGetValue(s.Id, out var q))
        {
            rows.Add((Loc.Get("Spread"), Value(Fixed.Points(q.Ask - q.Bid))));
            if (session.Calc.PipValue(s, Fixed.LotScale) is decimal pip)
                rows.Add((Loc.Get("Spec_Pip"), Value(Fixed.Money(pip, false) + " " + session.Currency)));
        }
        var ok = Dialogs.Button(Loc.Get("OK"), true, true, true);
        var panel = new StackPanel();
        panel.Children.Add(Dialogs.Form([.. rows]));
        panel.Children.Add(Dialogs.Label(Loc.Get("Spec_Note"), "FaintBrush", 12));
        panel.Children.Add(Dialogs.Buttons(ok));
        var window = Dialogs.Make(Loc.Get("Specification") + ": " + s.Name, panel, 460);
        // Setting DialogResult closes the modal window and makes ShowDialog return true.
        ok.Click += (_, _) => window.DialogResult = true;
        window.ShowDialog();
    }

    /// <summary>
    /// Forces left-to-right flow and left alignment so figures read the same under a right-to-left
    /// UI. FindResource throws if no "MonoFont" resource exists.
    /// </summary>
    internal static TextBlock Value(string text)
    {
        var t = Dialogs.Label(text, "TextBrush", 12);
        t.FontFamily = (System.Windows.Media.FontFamily)Application.Current.FindResource("MonoFont");
        t.FlowDirection = FlowDirection.LeftToRight;
        t.HorizontalAlignment = HorizontalAlignment.Left;
        return t;
    }
}
