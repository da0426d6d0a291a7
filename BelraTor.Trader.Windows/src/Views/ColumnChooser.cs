/*
 * Lets the user hide DataGrid columns from a right-click menu on a column header, and keeps the
 * choice per table in application settings. Setting the Key attached property wires the grid, and
 * each Loaded runs Apply. Apply reads the hidden set, which is the stored one or the DefaultHidden
 * list when nothing is stored, and sets each column's visibility. The toggle, show-all and reset
 * actions each write or remove the stored set and then call Apply again, so visibility is always
 * rebuilt from that set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using BelraTor.Trader.Windows.Services;

namespace BelraTor.Trader.Windows.Views;

/// <summary>Утилитный механизм (не отдельная вкладка): у каждого DataGrid задано
/// Key — его колонки пользователь прячет правый клик по заголовку.
/// Скрытое хранится в AppSettings.HiddenColumns по ключу таблицы: имя — SortMemberPath
/// («ProductCode.RootCode»); колонки без него не скрываются.</summary>
public static class ColumnChooser
{
    public static readonly DependencyProperty KeyProperty =
        DependencyProperty.RegisterAttached("Key", typeof(string), typeof(ColumnChooser),
            new PropertyMetadata(null, OnKeyChanged));

    /// <summary>Что скрыто по умолчанию (CSV), пока пользователь ещё не трогал
    /// эту таблицу.</summary>
    public static readonly DependencyProperty DefaultHiddenProperty =
        DependencyProperty.RegisterAttached("DefaultHidden", typeof(string), typeof(ColumnChooser),
            new PropertyMetadata(string.Empty));

    public static string? GetKey(DependencyObject o) => (string?)o.GetValue(KeyProperty);
    public static void SetKey(DependencyObject o, string? value) => o.SetValue(KeyProperty, value);
    public static string GetDefaultHidden(DependencyObject o) => (string)o.GetValue(DefaultHiddenProperty);
    public static void SetDefaultHidden(DependencyObject o, string value) => o.SetValue(DefaultHiddenProperty, value);

    private static void OnKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Handlers are attached only when a key is first assigned, so a later key change cannot
        // add a second pair of handlers; targets that are not DataGrids are ignored.
        if (d is not DataGrid grid || e.OldValue is not null) return;
        grid.Loaded += (_, _) => Apply(grid);
        grid.PreviewMouseRightButtonUp += OnRightClick;
    }

    /// <summary>Возвращает id колонки для настроек.</summary>
    private static string? Id(DataGridColumn column)
    {
        if (!string.IsNullOrEmpty(column.SortMemberPath)) return column.SortMemberPath;
        return null;
    }

    private static HashSet<string> Hidden(DataGrid grid)
    {
        var key = GetKey(grid)!;
        // A stored entry wins even when it is empty, which keeps the defaults from returning after
        // show-all; with nothing stored, DefaultHidden "A, B," yields {A, B}.
        return AppHost.Settings is { } st && st.HiddenColumns.TryGetValue(key, out var set)
            ? set
            : GetDefaultHidden(grid).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToHashSet();
    }

    /// <summary>Восстанавливает состояние таблицы по настройкам.</summary>
    public static void Apply(DataGrid grid)
    {
        var hidden = Hidden(grid);
        var headerStyle = grid.TryFindResource("NumHeader") as Style;
        var numCellStyle = grid.TryFindResource("NumCell") as Style;
        foreach (var column in grid.Columns)
        {
            var id = Id(column);
            // Columns without an id keep whatever visibility they already have.
            if (id is not null) column.Visibility = hidden.Contains(id) ? Visibility.Collapsed : Visibility.Visible;

            if (column is not DataGridTextColumn textColumn) continue;

            // Заголовки должны повторять вид столбцов, за которые они отвечают.
            if (headerStyle is not null && column.HeaderStyle is null
                && IsBasedOn(textColumn.ElementStyle, numCellStyle))
                column.HeaderStyle = headerStyle;
        }
    }

    private static bool IsBasedOn(Style? style, Style? root)
    {
        // Walks the BasedOn chain upward from style, so a style derived through several levels
        // from root still matches; if either style is null the result is false.
        for (; style is not null && root is not null; style = style.BasedOn)
            if (ReferenceEquals(style, root)) return true;
        return false;
    }

    private static void OnRightClick(object sender, MouseButtonEventArgs e)
    {
        var grid = (DataGrid)sender;
        // Ловим клик по заголовку.
        DependencyObject? node = e.OriginalSource as DependencyObject;
        // Climbs from the clicked element, using the logical tree for non-visual elements such as
        // text runs, which have no visual parent. Stopping at the DataGrid ends the search for
        // clicks in the grid body, which keep their default handling.
        while (node is not null and not DataGridColumnHeader and not DataGrid)
            node = node is Visual ? VisualTreeHelper.GetParent(node) : LogicalTreeHelper.GetParent(node);
        if (node is not DataGridColumnHeader) return;
        e.Handled = true;

        var menu = new ContextMenu { PlacementTarget = grid, Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint };
        menu.Items.Add(new MenuItem { Header = Localization.Loc.Get("ColumnsTitle"), IsEnabled = false });
        foreach (var column in grid.Columns.Where(c => Id(c) is not null))
        {
            // StaysOpenOnClick lets several columns be toggled without reopening the menu.
            var item = new MenuItem
            {
                Header = column.Header as string ?? Id(column),
                IsCheckable = true,
                IsChecked = column.Visibility == Visibility.Visible,
                StaysOpenOnClick = true
            };
            item.Click += (_, _) => Toggle(grid, column, item);
            menu.Items.Add(item);
        }
        menu.Items.Add(new Separator());
        var showAll = new MenuItem { Header = Localization.Loc.Get("ColumnsShowAll") };
        // Saving an empty set stores an explicit entry, so DefaultHidden no longer applies to this
        // table.
        showAll.Click += (_, _) => Save(grid, new());
        menu.Items.Add(showAll);
        var reset = new MenuItem { Header = Localization.Loc.Get("ColumnsDefault") };
        // Removing the entry makes Hidden fall back to DefaultHidden on the following Apply.
        reset.Click += (_, _) => { AppHost.Settings?.HiddenColumns.Remove(GetKey(grid)!); Apply(grid); };
        menu.Items.Add(reset);
        menu.IsOpen = true;
    }

    private static void Toggle(DataGrid grid, DataGridColumn column, MenuItem item)
    {
        // The set is rebuilt from current column visibility. A checkable item has already flipped
        // IsChecked before Click fires, so IsChecked holds the state the user asked for.
        var hidden = grid.Columns.Where(c => c.Visibility != Visibility.Visible && Id(c) is not null)
            .Select(c => Id(c)!).ToHashSet();
        // Hiding requires at least two visible hideable columns: with two visible, one can be
        // hidden; with only one, the check mark is restored and nothing is saved.
        if (item.IsChecked) hidden.Remove(Id(column)!);
        else if (grid.Columns.Count(c => c.Visibility == Visibility.Visible && Id(c) is not null) > 1)
            hidden.Add(Id(column)!);
        else
        {
            item.IsChecked = true; // нельзя скрыть последнюю колонку
            return;
        }
        Save(grid, hidden);
    }

    private static void Save(DataGrid grid, HashSet<string> hidden)
    {
        if (AppHost.Settings is { } st) st.HiddenColumns[GetKey(grid)!] = hidden;
        Apply(grid);
    }
}
