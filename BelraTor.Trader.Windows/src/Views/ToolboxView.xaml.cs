/*
 * Code-behind that connects a toolbox pane to its view model. Whenever DataContext changes, it
 * unhooks the previous view model's property and journal events, hooks the new one's, then
 * refreshes the history column headers. The headers follow HistoryMode and HistoryStatus changes.
 * Scrolling near the end of history asks for another page, and journal additions scroll to the
 * newest row. Trade rows open a chart or close through the view model.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using CommunityToolkit.Mvvm.Input;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Views;

public partial class ToolboxView : UserControl
{
    /// <summary>
    /// Keeps the attached view model so the next Attach can detach these handlers from it.
    /// </summary>
    private ToolboxViewModel? _vm;
    public ToolboxView()
    {
        InitializeComponent();
        DataContextChanged += (_, _) => Attach(DataContext as ToolboxViewModel);
    }

    private void Attach(ToolboxViewModel? vm)
    {
        // Unsubscribes first, so a replaced view model no longer calls into this view and no
        // handler is ever doubled.
        if (_vm != null)
        {
            _vm.PropertyChanged -= OnVmChanged;
            _vm.Journal.CollectionChanged -= OnJournal;
        }
        _vm = vm;
        if (vm == null) return;
        vm.PropertyChanged += OnVmChanged;
        vm.Journal.CollectionChanged += OnJournal;
        SetHistoryHeaders();
        // the history date pickers get the same day-first format and theme as the demo sign-up form.
        foreach (var p in new[] { HistoryFromBox, HistoryToBox })
        { p.Language = XmlLanguage.GetLanguage("en-GB"); DemoSignupDialog.Themed(p); }
    }

    // near the end of the loaded range asks the view model for the next page.
    private void OnHistoryScroll(object sender, ScrollChangedEventArgs e)
    {
        // Example: viewport 200 and extent 1000 trigger once the offset reaches 400, within three
        // viewports of the end. This is checked on every scroll event, and an empty extent never
        // triggers.
        if (_vm != null && e.ExtentHeight > 0 && e.VerticalOffset + e.ViewportHeight * 3 >= e.ExtentHeight)
            _vm.OnHistoryNearEnd();
    }

    // the selected rows, in journal order; the button and the other menu item copy everything.
    private void OnCopyJournal(object sender, RoutedEventArgs e)
    {
        if (_vm == null) return;
        // SelectedItems follows selection order, so sorting by journal index puts the copied rows
        // back in journal order.
        var rows = JournalGrid.SelectedItems.Cast<JournalRow>().OrderBy(r => _vm!.Journal.IndexOf(r)).ToList();
        _vm?.CopyJournal(rows);
    }

    private void OnCopyJournalAll(object sender, RoutedEventArgs e) => _vm?.CopyJournal(null);

    // new events stay in sight when the pane is open.
    private void OnJournal(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Uses [^1], the last row, and only while the grid is visible and the journal has rows.
        if (_vm?.Journal is { Count: > 0 } journal && JournalGrid.IsVisible)
            JournalGrid.ScrollIntoView(journal[^1]);
    }

    private void OnVmChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only these two properties affect the headers that come from the view model.
        if (e.PropertyName is nameof(ToolboxViewModel.HistoryMode) or nameof(ToolboxViewModel.HistoryStatus)) SetHistoryHeaders();
    }

    /// <summary>
    /// Fixed columns get localized labels, while ticket, direction, second, third and profit
    /// headers come from the view model.
    /// </summary>
    private void SetHistoryHeaders()
    {
        if (_vm == null) return;
        TimeColumn.Header = Loc.Get("Time");
        TicketColumn.Header = _vm.TicketHeader;
        SymbolColumn.Header = Loc.Get("Symbol");
        TypeColumn.Header = Loc.Get("Type");
        DirectionColumn.Header = _vm.DirectionHeader;
        VolumeColumn.Header = Loc.Get("Volume");
        PriceColumn.Header = Loc.Get("Price");
        SecondColumn.Header = _vm.SecondHeader;
        ThirdColumn.Header = _vm.ThirdHeader;
        CommissionColumn.Header = Loc.Get("Commission");
        SwapColumn.Header = Loc.Get("Swap");
        ProfitColumn.Header = _vm.ProfitHeader;
    }

    private void OnTradeDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Ignoring clicks that start on a button keeps a row's own button from also opening a
        // chart, and request rows never open one.
        if (_vm?.SelectedTrade is { IsRequest: false } row && e.OriginalSource is not System.Windows.Controls.Primitives.ButtonBase)
            AppHost.Main.ShowTradeChart(row.Symbol);
    }

    private void OnShowTradeChart(object sender, RoutedEventArgs e)
    {
        if (_vm?.SelectedTrade is { IsRequest: false } row)
            AppHost.Main.ShowTradeChart(row.Symbol);
    }

    private void OnRowClose(object sender, RoutedEventArgs e)
    {
        if (_vm == null) return;
        // The row comes from the clicked element's DataContext, so closing a row does not depend
        // on which row is selected.
        if ((sender as FrameworkElement)?.DataContext is TradeRow r) _vm.CloseRowCommand.Execute(r);
    }
}
