/*
 * Code-behind for one chart pane. Header clicks, typing, drag-drop and menus make this pane's
 * ChartViewModel the app-wide ActiveChart on AppHost.Main before changing the symbol, because
 * ShowOnActiveChart only acts on whichever chart is active. Typing on the chart opens a small
 * navigator that accepts either a timeframe name or a symbol name. The quick-trade panel's
 * placement and position live in AppHost.Settings and are shared by every chart, so changes are
 * pushed to all charts.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BelraTor.Trader.Core;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Windows.ViewModels;
using BelraTor.Trader.Windows.Chart;
using BelraTor.Trader.Windows.Services;

namespace BelraTor.Trader.Windows.Views;

public partial class ChartHost : UserControl
{
    public ChartHost()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Null until a ChartViewModel is the DataContext; handlers that act on the chart return early
    /// in that case.
    /// </summary>
    private ChartViewModel? Vm => DataContext as ChartViewModel;

    /// <summary>The chart this host shows.</summary>
    public ChartViewModel? ActiveChart => Vm;


    private void OnHeaderPressed(object sender, MouseButtonEventArgs e)
    {
        var vm = Vm;
        if (vm is null) return;
        AppHost.Main.ActiveChart = vm;
        // A double click both activates the pane and toggles tiling through OnMaximize.
        if (e.ClickCount == 2) OnMaximize(sender, e);
    }

    private void OnClose(object sender, RoutedEventArgs e)
    {
        var vm = Vm;
        if (vm is not null) AppHost.Main.CloseChartCommand.Execute(vm);
    }

    private void OnMaximize(object sender, RoutedEventArgs e)
    {
        var vm = Vm;
        if (vm is null) return;
        AppHost.Main.ActiveChart = vm;
        // TileCharts is one flag on the main view model, not a per-pane setting, so this flips it
        // for every chart.
        AppHost.Main.TileCharts = !AppHost.Main.TileCharts;
    }

    private void OnPickSymbol(object sender, RoutedEventArgs e)
    {
        if (Vm is not { } chart || sender is not FrameworkElement anchor) return;
        AppHost.Main.ActiveChart = chart;
        var session = AppHost.Session;
        var menu = new ContextMenu
        {
            PlacementTarget = anchor,
            Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
            FlowDirection = FlowDirection.LeftToRight,
        };
        // Folders follow SymbolOrder, because GroupBy keeps groups in the order their first member
        // appears.
        foreach (var group in session.SymbolOrder
            .Select(id => session.Symbols[id])
            .GroupBy(s => s.Path))
        {
            // An empty Path gets a dash header, and the folder borrows its icon from the group's
            // first symbol.
            var folder = new MenuItem
            {
                Header = group.Key.Length == 0 ? "—" : group.Key,
                Icon = SymbolPicture(group.First()),
            };
            foreach (var symbol in group)
            {
                var item = new MenuItem
                {
                    Header = symbol.Name,
                    IsChecked = symbol.Name == chart.Layout.Symbol,
                    Icon = SymbolPicture(symbol),
                };
                // The click handler captures only the name string, which is what ShowOnActiveChart
                // takes.
                string name = symbol.Name;
                item.Click += (_, _) => AppHost.Main.ShowOnActiveChart(name);
                folder.Items.Add(item);
            }
            menu.Items.Add(folder);
        }
        // With no symbols in the session, an Offline heading is shown instead of an empty menu.
        if (menu.Items.Count == 0)
            menu.Items.Add(IconKit.Heading(Localization.Loc.Get("Offline"), "\uE783"));
        menu.IsOpen = true;
    }

    private static Image SymbolPicture(BelraTor.Contracts.Client.V1.SymbolInfo symbol) =>
        new()
        {
            Source = AssetIcons.For(symbol),
            Width = 16,
            Height = 16,
            Stretch = System.Windows.Media.Stretch.Uniform,
        };

    /// <summary>
    /// Only a single letter or digit typed while the navigator is closed opens it. Marking the
    /// event handled keeps the chart from also receiving that keystroke.
    /// </summary>
    private void OnChartTyping(object sender, TextCompositionEventArgs e)
    {
        if (Vm is null || Nav.IsOpen || e.Text.Length != 1 || !char.IsLetterOrDigit(e.Text[0])) return;
        AppHost.Main.ActiveChart = Vm;
        Nav.IsOpen = true;
        NavBox.Text = e.Text.ToUpperInvariant();
        // The caret goes to the end so that further typing appends after the seeded character.
        NavBox.CaretIndex = NavBox.Text.Length;
        NavBox.Focus();
        e.Handled = true;
    }

    private void OnNavKey(object sender, KeyEventArgs e)
    {
        // Escape closes the navigator without changing anything and returns focus to the chart.
        if (e.Key == Key.Escape)
        {
            Nav.IsOpen = false;
            Chart.Focus();
            e.Handled = true;
            return;
        }
        if (e.Key != Key.Enter || Vm is not { } chart) return;
        e.Handled = true;
        var text = NavBox.Text.Trim().ToUpperInvariant();
        // Timeframe names are tried first, as an exact match on the upper-cased text. A symbol
        // whose name equals a timeframe name therefore cannot be reached from here.
        var tf = Timeframe.All.FirstOrDefault(t => t.Name == text);
        if (tf is not null)
        {
            chart.SetTimeframe(tf.Name);
        }
        else
        {
            var names = AppHost.Session.SymbolOrder.Select(id => AppHost.Session.Symbols[id].Name).ToList();
            // An exact name wins. Otherwise the first symbol in SymbolOrder whose name starts with
            // the text is used, ignoring case: typing AB picks the first listed name beginning
            // with AB.
            var match = names.FirstOrDefault(n => n == text)
                        ?? names.FirstOrDefault(n => n.StartsWith(text, StringComparison.OrdinalIgnoreCase));
            // On no match the popup stays open and the hint shows the not-found message, so the
            // text can be corrected.
            if (match is null) { NavHint.Text = Localization.Loc.Format("NavNotFound", text); return; }
            AppHost.Main.ShowOnActiveChart(match);
        }
        NavHint.Text = Localization.Loc.Get("NavHint");
        Nav.IsOpen = false;
        Chart.Focus();
    }

    /// <summary>Offers to move the quick-trade panel between the header and a
    /// floating place on the chart, or to hide it.</summary>
    private void OnQuickMenu(object sender, ContextMenuEventArgs e)
    {
        // Right-clicks inside text boxes keep their own menu.
        if (sender is not FrameworkElement frame || e.OriginalSource is TextBox) return;
        e.Handled = true;
        var settings = AppHost.Settings;
        var menu = new ContextMenu
        {
            PlacementTarget = frame,
            Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
            FlowDirection = Localization.Loc.IsRtl ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
        };
        // The label and icon describe the opposite of the current placement, so the item always
        // offers the switch.
        var place = IconKit.Item(Localization.Loc.Get(settings.QuickTradeFloating ? "QuickToHeader" : "QuickToFloat"),
            settings.QuickTradeFloating ? "\uE8A0" : "\uE7C2");
        place.Click += (_, _) =>
        {
            settings.QuickTradeFloating = !settings.QuickTradeFloating;
            // The placement flag is shared, so every chart is told to re-apply it.
            RefreshAllQuickPanels();
        };
        var hide = IconKit.Item(Localization.Loc.Get("QuickHide"), "\uED1A");
        hide.Click += (_, _) =>
        {
            // Hiding sets a main-window flag rather than a per-chart one.
            AppHost.Main.QuickTradeShown = false;
            AppHost.Notify(Localization.Loc.Get("QuickHidden"));
        };
        menu.Items.Add(place);
        menu.Items.Add(hide);
        menu.IsOpen = true;
    }

    private static void RefreshAllQuickPanels()
    {
        foreach (var other in AppHost.Main.Charts) other.QuickPlaceChanged();
    }

    private void OnQuickDrag(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
    {
        // Walks up the visual tree from the drag source to the Border tagged QuickPanel; if none
        // is found, nothing moves.
        DependencyObject? node = sender as DependencyObject;
        while (node is not null
               && node is not Border { Tag: "QuickPanel" })
            node = VisualTreeHelper.GetParent(node);
        if (node is not Border panel) return;

        var settings = AppHost.Settings;
        // The Chart element's size is used once it has been laid out, otherwise this control's
        // size.
        var host = Chart.ActualWidth > 0 ? (FrameworkElement)Chart : this;
        // Math.Max keeps the range valid when the panel is wider than the host, which pins it to
        // 0. Example: host 800, panel 200, left 550 plus a drag of 100 is clamped to 600.
        double maxLeft = Math.Max(0, host.ActualWidth - panel.ActualWidth);
        double maxTop = Math.Max(0, host.ActualHeight - panel.ActualHeight);
        settings.QuickTradeLeft = Math.Clamp(settings.QuickTradeLeft + e.HorizontalChange, 0, maxLeft);
        settings.QuickTradeTop = Math.Clamp(settings.QuickTradeTop + e.VerticalChange, 0, maxTop);
        // Only this pane's panel moves during the drag; the other charts catch up on drop.
        panel.Margin = new Thickness(settings.QuickTradeLeft, settings.QuickTradeTop, 0, 0);
    }

    /// <summary>
    /// The new position is already in shared settings, so every chart re-applies it when the drag
    /// completes.
    /// </summary>
    private void OnQuickDropped(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        => RefreshAllQuickPanels();

    private void OnVolumePresets(object sender, ContextMenuEventArgs e)
    {
        if (Vm is not { } chart || sender is not FrameworkElement anchor) return;
        e.Handled = true;
        var menu = new ContextMenu
        {
            PlacementTarget = anchor,
            Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
            FlowDirection = FlowDirection.LeftToRight,
        };
        foreach (var raw in AppHost.Settings.QuickVolumes)
        {
            // Presets are compared with OneClickVolume as formatted text, so the check mark
            // appears only on an exact string match.
            var text = Fixed.Lots(raw);
            menu.Items.Add(IconKit.ValueItem(text, chart.OneClickVolume == text, () => chart.OneClickVolume = text));
        }
        menu.IsOpen = true;
    }

    private void OnSymbolDragOver(object sender, DragEventArgs e)
    {
        // Any string payload is accepted while hovering; whether it is a real symbol is checked on
        // drop.
        e.Effects = e.Data.GetDataPresent(DataFormats.StringFormat)
            ? DragDropEffects.Copy
            : DragDropEffects.None;
        e.Handled = true;
    }

    private void OnSymbolDrop(object sender, DragEventArgs e)
    {
        if (Vm is not { } chart) return;
        // The drop acts only if some session symbol has exactly this name; otherwise the event is
        // left unhandled.
        if (e.Data.GetData(DataFormats.StringFormat) is string name
            && AppHost.Session.Symbols.Values.Any(s => s.Name == name))
        {
            AppHost.Main.ActiveChart = chart;
            AppHost.Main.ShowOnActiveChart(name);
            e.Handled = true;
        }
    }

    private void OnPickTimeframe(object sender, RoutedEventArgs e)
    {
        if (Vm is not { } chart || sender is not FrameworkElement anchor) return;
        AppHost.Main.ActiveChart = chart;
        var menu = new ContextMenu
        {
            PlacementTarget = anchor,
            Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
            FlowDirection = FlowDirection.LeftToRight,
        };
        foreach (var tf in Timeframe.All)
        {
            var name = tf.Name;
            // The check mark goes on the timeframe equal to the chart's current Timeframe. The
            // name is captured per item for its click action.
            menu.Items.Add(IconKit.ValueItem(name, tf == chart.Timeframe, () => chart.SetTimeframe(name)));
        }
        menu.IsOpen = true;
    }
}
