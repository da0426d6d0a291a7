using System.Windows;
using System.Windows.Controls;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.ViewModels;
using BelraTor.Trader.Windows.Views;
using BelraTor.Trader.Windows.Chart;

namespace BelraTor.Trader.Windows.Services;

/// <summary>
/// The developer QA round: walks screens of the running application in every theme and
/// language, reads what each one actually drew, and keeps the picture it reported from.
/// </summary>
public sealed partial class QaRunner
{
  public async Task SignalPanelAsync(ChartViewModel chart)
  {
    AppSettings settings = AppHost.Settings;
    // Both languages meet both themes, and the run ends on English dark before the reset below
    // puts back Arabic dark.
    foreach (var (lang, theme) in new[] { ("ar", "Dark"), ("en", "Light"), ("ar", "Light"), ("en", "Dark") })
    {
      settings.Theme = theme;
      settings.Language = lang;
      App.ApplyTheme(theme);
      Loc.Use(lang);
      AppHost.ShowMainWindow();
      // Each language or theme switch gets frames to lay out before anything is measured.
      await Frames(12);

      AppHost.Window.Width = 1600;
      AppHost.Window.Height = 960;
      // The window size is fixed and there is a single chart, so screenshots from different passes
      // line up.
      Main.TileCharts = false;
      Main.ActiveChart = chart;
      chart.Invalidate();
      await Frames(8);

      ChartControl? chartView = Find<ChartControl>(AppHost.Window).FirstOrDefault();
      // The pass label never sets the panel. Each pass fires the first "panel:" action, and the
      // check expects that to leave it folded on the first pass and open on the second.
      foreach (bool open in new[] { false, true })
      {
        // Open the legend's panel from the chart's own action list, then check that the panel
        // sits on no candle.
        ActionHit? fold = chartView?.LastFrame?.ActionHits.FirstOrDefault(a => a.Action.StartsWith("panel:", StringComparison.Ordinal));
        if (fold != null) { chart.IndicatorAction(fold.Indicator, fold.Action); await Frames(6); }

        ChartFrame? frame = chartView?.LastFrame;
        // With no reserved area labelled "indicator panel" the box is Rect.Empty, and the step
        // fails.
        Rect box = frame?.Reserved.FirstOrDefault(r => r.Who == "indicator panel", (Who: string.Empty, Rect: Rect.Empty)).Rect ?? Rect.Empty;
        // Only candles between the panel's left and right edges are tested against it.
        bool onACandle = frame != null && !box.IsEmpty
            && ChartLabels.CandleBoxes(frame.Mapper, box.Left, box.Right).Any(c => c.IntersectsWith(box));
        string state = open ? "open" : "folded";
        Step($"the panel {state}, {lang} {theme.ToLowerInvariant()}",
             !box.IsEmpty && !onACandle && (open ? box.Height > 60 : box.Height <= 24),
             $"{box.Width:0} x {box.Height:0} at {box.Left:0},{box.Top:0}{(onACandle ? ", covers a candle" : string.Empty)}");
        await Shot($"signals-panel-{state}-{lang}-{theme.ToLowerInvariant()}.png");
      }
    }

    // Leave the application the way a person would find it.
    ChartControl? finalView = Find<ChartControl>(AppHost.Window).FirstOrDefault();
    // The panel is folded only when the last frame offers "panel:fold"; otherwise it stays as it
    // is.
    ActionHit? final = finalView?.LastFrame?.ActionHits.FirstOrDefault(h => h.Action == "panel:fold");
    if (final != null) chart.IndicatorAction(final.Indicator, final.Action);
    settings.Theme = "Dark"; settings.Language = "ar";
    App.ApplyTheme("Dark"); Loc.Use("ar");
    AppHost.ShowMainWindow(); await Frames(8);
  }

  private async Task PopupAndSubmenus(string name, ItemsControl menu)
  {
    if (!Want(name)) return;
    // A missing menu is recorded as a failed step rather than stopping the run.
    if (menu == null) { Step($"{Loc.Language} {_theme}: {name} opens", false, "no menu"); return; }
    await Frames(3);

    List<string> found = UiAudit.CheckMenu(menu).Select(p => p.ToString()).ToList();
    // For a MenuItem the drawn popup is audited; any other ItemsControl is audited as itself.
    FrameworkElement? popup = menu is MenuItem item ? Popup(item) : menu;
    if (popup != null) found.AddRange(UiAudit.Check(popup).Select(p => p.ToString()));

    string file = NextFile(name);
    if (popup != null) ShotElement(popup, file);
    // Menu and popup checks can report the same problem, so duplicates are dropped.
    Record(name, file, found.Distinct().ToList());

    // Open every level that exists and look at what it drew. A level nobody opened cannot be
    // found unreadable, and the deepest levels are the ones nobody reaches by hand.
    List<MenuItem> children = menu.Items.OfType<MenuItem>().Where(i => i.Items.Count > 0 && i.IsVisible && i.IsEnabled).ToList();
    foreach (MenuItem child in children)
    {
      child.IsSubmenuOpen = true;
      await Frames(3);
      // The suffix is the child's 1-based position among all Items, separators included.
      await ScreenMenu($"{name}-{menu.Items.IndexOf(child) + 1}", child);
      // The submenu is closed again before the next sibling opens, so screenshots never overlap.
      child.IsSubmenuOpen = false;
    }
  }
}
