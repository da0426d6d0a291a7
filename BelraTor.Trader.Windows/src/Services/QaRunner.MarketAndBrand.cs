/*
 * QA steps that check the trading session and the app's windows, reporting each check through Step
 * and storing counts in the shared _numbers dictionary. The market pass signs in, waits for
 * symbols, market states and account metrics, then counts symbols by state, reports two majors'
 * tradability and leverage, and checks that the margin level is clear of the call. The drawing
 * helpers turn fractions of the plot into screen points and replay pointer presses, moves and
 * releases on a chart to place a drawing of a given kind. The brand pass opens three dialogs in
 * each theme, screenshots each new window and closes it.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Windows.Chart;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.ViewModels;
using BelraTor.Trader.Windows.Views;

namespace BelraTor.Trader.Windows.Services;

public sealed partial class QaRunner
{
    #region symbols

    /// <summary>The symbols counted by market state, whether the majors trade now and at what leverage, and the margin level.</summary>
    private async Task MarketAsync()
    {
        var server = new ServerProfile("QA kitchen", Options.Server ?? ServerProfile.Defaults[0].Url, true);
        var error = await Main.SignInAsync(server, Options.Login, AppHost.ReadPassword(Options.PasswordFile, Options.Login));
        Step("sign in", error is null, error ?? $"{server.Url} as {Options.Login}");
        // Every later check needs a signed-in session, so a failed sign-in ends the pass.
        if (error is not null) return;
        // The outcome of the wait is not checked, so after the limit the pass goes on with
        // whatever data has arrived.
        await Until(() => Session.Symbols.Count > 0 && Session.Market.Count > 0 && Session.Metrics is not null, 15000);
        // A symbol the kitchen gave no state counts as unknown.
        var byState = Session.Symbols.Keys.GroupBy(id => Session.Market.TryGetValue(id, out var m) ? m.State : MarketState.Unknown)
            .ToDictionary(g => g.Key, g => g.Count());
        RecordMarketStates(byState);
        Step("the kitchen gives every symbol its market state", !byState.ContainsKey(MarketState.Unknown),
            string.Join(", ", byState.Select(s => $"{s.Key} {s.Value}")));
        foreach (var name in new[] { "EURUSD", "XAUUSD" })
        {
            var symbol = SymbolNamed(name);
            Step($"{name}: its market state and leverage", symbol is not null,
                $"{(Tradable(symbol) ? "trades now" : "not now")} {Loc.Market(Session.Closed(symbol?.Id ?? 0))}; {DescribeLeverage(name)}");
        }
        _numbers["tradable_now"] = Session.Symbols.Values.Count(Tradable);
        _numbers["reduced_leverage"] = Session.Symbols.Values.Count(HasReducedLeverage);
        Step("the margin level is not near the call (110 %)", !MarginCallNear(),
            $"margin level {Fixed.Percent(Session.Metrics?.MarginLevelBp ?? 0)}, margin {Fixed.Money(Session.Metrics?.Margin ?? 0)}");
    }

    /// <summary>
    /// Reduced means a positive effective leverage below the lower of account and symbol caps,
    /// where a symbol maximum of zero or less means no symbol cap. For example, account 500, max
    /// 200 and effective 100 gives min 200, so it counts, while an effective leverage of 0 never
    /// counts.
    /// </summary>
    private bool HasReducedLeverage(SymbolInfo s) =>
        s.EffectiveLeverage > 0 &&
        s.EffectiveLeverage < Math.Min(Session.Leverage, s.MaxLeverage > 0 ? s.MaxLeverage : Session.Leverage);

    private string DescribeLeverage(string name)
    {
        var symbol = Session.Symbols.Values.FirstOrDefault(s => s.Name == name);
        if (symbol is null) return name + " missing";
        return $"{name} 1:{symbol.EffectiveLeverage} (max {symbol.MaxLeverage})";
    }

    private SymbolInfo? SymbolNamed(string name) => Session.Symbols.Values.FirstOrDefault(s => s.Name == name);

    /// <summary>
    /// A symbol needs both trading permission and a quote already received to count as trading now.
    /// </summary>
    private bool Tradable(SymbolInfo? s) => s is not null && Session.CanTrade(s.Id) && Session.Quotes.ContainsKey(s.Id);

    private void RecordMarketStates(Dictionary<MarketState, int> byState)
    {
        _numbers["symbols"] = Session.Symbols.Count;
        foreach (var (state, count) in byState)
            _numbers["state_" + state] = count;
    }

    private bool MarginCallNear()
    {
        var metrics = Session.Metrics;
        // The level is in basis points, so 11000 is 110 %. A level of 10500 counts as near, while
        // no metrics, no margin used or a zero level does not.
        return metrics is not null && metrics.Margin > 0 && metrics.MarginLevelBp is > 0 and < 11000;
    }

    #endregion

    #region drawings

    /// <summary>
    /// fx is a fraction of the plot width and where is a fraction of the bar's low-to-high range.
    /// For example, low 100, high 200 and where 0.1 aim at 110. The bar index is clamped into the
    /// series, and y is kept 30 pixels inside the main pane.
    /// </summary>
    private static Point PointAt(ChartViewModel chart, ChartControl control, double fx, double where)
    {
        var mapper = control.LastFrame.Mapper;
        var x = control.LastFrame.PlotWidth * fx;
        var index = Math.Clamp((int)Math.Round(mapper.IndexAt(x)), 0, chart.Series.Count - 1);
        var bar = chart.Series[index];
        var y = mapper.Y(bar.Low + (long)((bar.High - bar.Low) * where));
        return new Point(mapper.X(index), Math.Clamp(y, 30d, mapper.MainHeight - 30d));
    }

    /// <summary>
    /// The divisor is at least 4, so a two-anchor kind puts its second point a quarter of the way
    /// from left to right. Heights alternate between 0.1 and 0.9 of the bar range.
    /// </summary>
    private static Point AnchorPoint(ChartViewModel chart, ChartControl control, DrawingKind kind, double left, double right, int i) =>
        PointAt(chart, control, left + (right - left) * i / Math.Max(4d, DrawingCatalog.Anchors(kind) - 1), i % 2 == 0 ? 0.1 : 0.9);

    /// <summary>
    /// A drawing counts as hittable only if the last rendered frame has a hit region with its id.
    /// </summary>
    private static bool IsHittable(ChartControl control, DrawingObject drawing) =>
        control.LastFrame.DrawingHits.Any(h => h.Id == drawing.Id);

    private static async Task Place(ChartViewModel chart, ChartInteraction input, DrawingKind kind, Point[] points)
    {
        chart.Tool = kind;
        input.Move(points[0]);
        // The press result is kept to see later whether the press opened a text editor.
        var result = input.Press(points[0], PointerButton.Left, 1);
        var count = Math.Min(DrawingCatalog.Anchors(kind), points.Length);

        switch (DrawingCatalog.Placement(kind))
        {
            case DrawingPlacement.Drag:
                // A drag-placed kind is pressed and released on the same point.
                await input.ReleaseAsync(points[0], PointerButton.Left);
                break;
            case DrawingPlacement.FreeHand:
                // Each segment is walked in ten moves. The 1.0001 bound lets the last step reach
                // 1.0 despite the floating-point sum.
                for (var point = 1; point < points.Length; point++)
                    for (var step = 0.1; step <= 1.0001; step += 0.1)
                        input.Move(new Point(points[point - 1].X + (points[point].X - points[point - 1].X) * step,
                            points[point - 1].Y + (points[point].Y - points[point - 1].Y) * step));
                await input.ReleaseAsync(points[^1], PointerButton.Left);
                break;
            case DrawingPlacement.OnePerClick:
                await input.ReleaseAsync(points[0], PointerButton.Left);
                for (var i = 1; i < points.Length; ++i)
                {
                    input.Move(points[i]);
                    input.Press(points[i], PointerButton.Left, 1);
                    await input.ReleaseAsync(points[i], PointerButton.Left);
                }
                // One-per-click kinds have no fixed anchor count, so placement is ended
                // explicitly.
                input.FinishDrawing();
                break;
            default:
                // The default placement drags from the first anchor to the second and clicks any
                // further anchors, up to the kind's anchor count.
                if (count > 1)
                {
                    input.Move(points[1]);
                    await input.ReleaseAsync(points[1], PointerButton.Left);
                    for (var i = 2; i < count; ++i)
                    {
                        input.Move(points[i]);
                        input.Press(points[i], PointerButton.Left, 1);
                        await input.ReleaseAsync(points[i], PointerButton.Left);
                    }
                }
                else await input.ReleaseAsync(points[0], PointerButton.Left);
                break;
        }

        // When the press opened text editing, the newest drawing gets sample text: a label for
        // Notes and a right-to-left string for other kinds.
        if (result == PressResult.EditDrawing)
            if (chart.Drawings[^1] is { } created)
            {
                created.Text = kind == DrawingKind.Notes ? "BelraTor · EURUSD H1" : "دعم قوي";
                created.FontSize = 14;
            }
    }

    #endregion

    #region windows

    /// <summary>The brand mark on each window that shows it: the sign-in, the demo sign-up and About, in both themes.</summary>
    private async Task BrandAsync()
    {
        // The windows are opened to be seen, so none of them is answered for the user.
        Dialogs.AutoAnswer = null;
        foreach (var theme in new[] { "Dark", "Light" })
        {
            Theme(theme);
            await OpenAndShot(() => LoginDialog.ShowAsync(AppHost.Settings, null, null, null), $"brand-{Key(theme)}-sign-in");
            await OpenAndShot(() => DemoSignupDialog.ShowAsync(Main), $"brand-{Key(theme)}-demo-sign-up");
            await OpenAndShot(Dialogs.AboutAsync, $"brand-{Key(theme)}-about");
        }
    }

    private async Task OpenAndShot(Func<Task> open, string name)
    {
        // Windows that were already open are remembered so the dialog's own new window can be told
        // apart.
        var before = Application.Current.Windows.OfType<Window>().ToHashSet();
        // The dialog's task is not awaited here because it may not finish until its window closes.
        var task = open();
        await Frames(8);
        var window = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => !before.Contains(w) && w.IsVisible);
        Step(name, window is not null, window?.Title ?? "not open");
        // Waits up to 150 rounds of two frames each for the content to get a width before the
        // shot.
        for (var i = 0; window is not null && ((window.Content as FrameworkElement)?.ActualWidth ?? 0) < 1 && i < 150; i++)
            await Frames(2);
        if (window is not null)
        {
            await ShotWindow(window, name + ".png");
            window.Close();
        }
        // Gives the closed dialog's task up to 2000 ms to finish before moving on.
        await Task.WhenAny(task, Task.Delay(2000));
    }

    #endregion
}
