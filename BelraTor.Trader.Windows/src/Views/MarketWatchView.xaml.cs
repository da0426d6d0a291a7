/*
 * Market Watch pane code-behind that routes mouse input on the symbol grid to the MainViewModel
 * held in DataContext. A single click shows the clicked row's symbol on the active chart, and a
 * double click opens a ticket for the selected row. A press followed by enough movement starts a
 * copy drag that carries the symbol name. OnRowDown records the press point in _downAt, and
 * OnRowDrag reads it. Menu handlers act on the selected row, while the star button acts on its own
 * row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelraTor.Trader.Windows.Services;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Views;

/// <summary>Market Watch pane: search field over a double-click-to-trade list, with a per-symbol menu.</summary>
public partial class MarketWatchView
{
    public MarketWatchView()
    {
        InitializeComponent();
    }

    private void OnDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is MainViewModel main)
        {
            var row = main.MarketWatch.Selected;
            if (row != null && e.OriginalSource is not Button)   // the star button toggles favourite, it doesn't open a ticket
                main.OpenTicket(row.Name);
        }
    }

    /// <summary>A single click shows the row's symbol on the active chart, unless it lands on a button.</summary>
    private void OnRowClick(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is not MainViewModel main || e.OriginalSource is not DependencyObject source) return;
        if (FindRow(source) is not { Item: SymbolRow row } || IsInButton(source)) return;
        main.ShowOnActiveChart(row.Name);
    }

    /// <summary>
    /// Pointer position at the last press, relative to this view; cleared once a drag starts, so
    /// one press starts at most one drag.
    /// </summary>
    private Point? _downAt;

    private void OnRowDown(object sender, MouseButtonEventArgs e) => _downAt = e.GetPosition(this);

    /// <summary>Starts a drag of the row under the pointer, carrying its symbol name.</summary>
    private void OnRowDrag(object sender, MouseEventArgs e)
    {
        if (e.LeftButton != MouseButtonState.Pressed || _downAt is not { } down
            || e.OriginalSource is not DependencyObject source || FindRow(source) is not { Item: SymbolRow row })
            return;
        var at = e.GetPosition(this);
        // The threshold is twice the system drag distance, and moving past it on either axis
        // starts the drag; with a 4px system minimum, moving 8px sideways is enough.
        if (Math.Abs(at.X - down.X) < SystemParameters.MinimumHorizontalDragDistance * 2
            && Math.Abs(at.Y - down.Y) < SystemParameters.MinimumVerticalDragDistance * 2)
            return;
        _downAt = null;
        DragDrop.DoDragDrop(Grid, new DataObject(DataFormats.StringFormat, row.Name), DragDropEffects.Copy);
    }

    private static DataGridRow? FindRow(DependencyObject node)
    {
        // Climbs the visual tree, or the logical tree for non-visual content elements, until it
        // reaches a DataGridRow; it returns null when the source isn't inside a row.
        while (node != null && node is not DataGridRow)
            node = node is System.Windows.Media.Visual || node is System.Windows.Media.Media3D.Visual3D
                ? System.Windows.Media.VisualTreeHelper.GetParent(node) : System.Windows.LogicalTreeHelper.GetParent(node);
        return node as DataGridRow;
    }

    private static bool IsInButton(DependencyObject node)
    {
        while (node != null && node is not DataGridRow)
        {
            // Any ButtonBase found on the way up to the row counts, toggle buttons included.
            if (node is System.Windows.Controls.Primitives.ButtonBase) return true;
            node = node is System.Windows.Media.Visual || node is System.Windows.Media.Media3D.Visual3D
                ? System.Windows.Media.VisualTreeHelper.GetParent(node) : System.Windows.LogicalTreeHelper.GetParent(node);
        }
        return false;
    }

    private void OnSpecification(object sender, RoutedEventArgs e)
    {
        // The dialog's task is discarded, so the handler returns without awaiting it.
        if (DataContext is MainViewModel main && main.MarketWatch.Selected is { } row)
            _ = SymbolSpecDialog.ShowAsync(AppHost.Session, row.Name);
    }

    private void OnTicks(object sender, RoutedEventArgs e)
    {
        if (DataContext is MainViewModel main && main.MarketWatch.Selected is { } row)
            TickWindow.Show(AppHost.Session, row.Name);
    }

    private void OnFavoriteClick(object sender, RoutedEventArgs e)
    {
        // The row comes from the clicked button's own DataContext and not from the selection, so a
        // star on an unselected row toggles that row.
        if (DataContext is MainViewModel main && sender is FrameworkElement fe && fe.DataContext is SymbolRow row)
            main.MarketWatch.ToggleFavoriteCommand.Execute(row);
    }
}
