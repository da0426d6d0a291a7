using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BelraTor.Trader.Windows.Services;

/// <summary>
/// Lets a grid sort a column by numeric value instead of text. A WPF DataGrid sorts textually
/// unless the column declares a <c>SortMemberPath</c>, and a cell formatted "#,##0.00" makes
/// "9.50" sort above "100.00" — so money columns read as garbage. Attach
/// <see cref="EnabledProperty"/> to the grid and declare <c>SortMemberPath</c> on each such
/// column; every other column keeps WPF's default sort.
/// </summary>
public static class NumericSort
{
    public static readonly DependencyProperty EnabledProperty =
        DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(NumericSort),
            new PropertyMetadata(false, OnEnabledChanged));

    public static bool GetEnabled(DependencyObject o) => (bool)o.GetValue(EnabledProperty);
    public static void SetEnabled(DependencyObject o, bool value) => o.SetValue(EnabledProperty, value);

    static void OnEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
        if (o is not DataGrid grid) return;
        // Unsubscribing first keeps a repeated true from attaching the handler twice.
        grid.Sorting -= OnSorting;
        if (e.NewValue is true) grid.Sorting += OnSorting;
    }

    static void OnSorting(object? sender, DataGridSortingEventArgs e)
    {
        var grid = (DataGrid)sender!;
        var path = e.Column.SortMemberPath;
        // No SortMemberPath → the default sort, any ItemsSource shape.
        if (string.IsNullOrEmpty(path) || CollectionViewSource.GetDefaultView(grid.ItemsSource) is not ListCollectionView view)
            return;

        // Handled suppresses the DataGrid's own text sort for this column.
        e.Handled = true;
        // The first click sorts ascending; after that each click flips the direction.
        var direction = e.Column.SortDirection is ListSortDirection.Ascending
            ? ListSortDirection.Descending
            : ListSortDirection.Ascending;
        // Only one column sorts at a time, so other columns lose their arrows.
        foreach (var column in grid.Columns)
            if (!ReferenceEquals(column, e.Column)) column.SortDirection = null;
        e.Column.SortDirection = direction;

        // Setting CustomSort clears any SortDescriptions already on the view.
        view.CustomSort = new ByValue(path, direction == ListSortDirection.Descending);
    }

    /// <summary>Compares two cell values: non-text values by their own order; text by its number where
    /// it has one, numbers first; otherwise textually.</summary>
    sealed class ByValue(string path, bool descending) : System.Collections.IComparer
    {
        /// <summary>
        /// Resolved from the first non-null row and reused, so every row must share one type.
        /// </summary>
        private System.Reflection.PropertyInfo? _property;

        public int Compare(object? x, object? y)
        {
            var a = Read(x);
            var b = Read(y);
            // Non-text comparables compare directly; anything else goes through text, so "9.50"
            // sorts below "100.00".
            var order = a is IComparable c and not string && b is not string
                ? c.CompareTo(b)
                : CompareText(a?.ToString(), b?.ToString());
            return descending ? -order : order;
        }

        private object? Read(object? item)
        {
            if (item is null) return null;
            _property ??= item.GetType().GetProperty(path);
            return _property?.GetValue(item);
        }
    }

    /// <summary>Decodes a finance cell — "1,234.50", "−7.3%", "9 700", "0.5U" — to its number,
    /// or null when there is none.</summary>
    public static decimal? Number(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        // "−7.3%" becomes "-7.3" and "1,234.50" becomes "1234.50"; the Unicode minus would not
        // parse.
        var t = text.Replace(",", "").Replace(" ", "").Replace("%", "").Replace("+", "").Replace('−', '-');
        var cut = t.IndexOfAny(['U', 'E', 'J', 'G', 'A', 'C']);
        // cut > 0 keeps a value that starts with one of these letters from being cut to empty;
        // "0.5U" becomes "0.5".
        if (cut > 0) t = t[..cut];
        return decimal.TryParse(t, System.Globalization.NumberStyles.Number,
                                System.Globalization.CultureInfo.InvariantCulture, out var n)
            ? n : null;
    }

    /// <summary>
    /// Numbers sort before non-numbers ascending; descending negates this, putting non-numbers
    /// first.
    /// </summary>
    static int CompareText(string? a, string? b)
    {
        var na = Number(a);
        var nb = Number(b);
        return na is not null && nb is not null ? na.Value.CompareTo(nb.Value)
             : na is not null ? -1
             : nb is not null ? 1
             : string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
    }
}
