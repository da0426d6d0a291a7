using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BelraTor.Trader.Windows.Views;

/// <summary>
/// Lays the charts shown at once out on a grid: one fills the area, two stand side by side, and more take two
/// rows, the first chart of an odd count standing the full height on the left.
/// </summary>
public sealed class ChartGridPanel : Panel
{
    /// <summary>The grid for a number of charts: its columns, its rows, and each chart's cell (column, row,
    /// and how many columns and rows it spans), in chart order.</summary>
    public static (int w, int h, (int col, int row, int w, int h)[] cells) Layout(int count)
    {
        if (count <= 1) return (1, 1, [(0, 0, 1, 1)]);
        if (count == 2) return (2, 1, [(0, 0, 1, 1), (1, 0, 1, 1)]);
        var columns = (count + 1) / 2;
        // With an odd count the first chart takes the first column whole; the rest fill the others row by row.
        var tall = count % 2 == 1;
        var first = tall ? 1 : 0;
        var rest = Enumerable.Range(0, count - first)
            .Select(i => (col: first + i % (columns - first), row: i / (columns - first), w: 1, h: 1));
        var cells = tall ? rest.Prepend((col: 0, row: 0, w: 1, h: 2)).ToArray() : rest.ToArray();
        return (columns, 2, cells);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        var (w, h, cells) = Layout(InternalChildren.Count);
        for (var i = 0; i < InternalChildren.Count; i++)
            InternalChildren[i].Measure(Cell(availableSize, w, h, cells[i]).Size);
        // The panel takes the room it is given; with none given it stays empty.
        return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width,
            double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var (w, h, cells) = Layout(InternalChildren.Count);
        for (var i = 0; i < InternalChildren.Count; i++)
            InternalChildren[i].Arrange(Cell(finalSize, w, h, cells[i]));
        return finalSize;
    }

    private static Rect Cell(Size size, int columns, int rows, (int col, int row, int w, int h) cell)
    {
        double width = double.IsInfinity(size.Width) ? 0 : size.Width / columns;
        double height = double.IsInfinity(size.Height) ? 0 : size.Height / rows;
        return new Rect(cell.col * width, cell.row * height, cell.w * width, cell.h * height);
    }
}
