using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Views;
using static System.FormattableString;

namespace BelraTor.Trader.Windows.ViewModels;

/// <summary>One charts-at-once entry on the grid picker — the chart count and its layout schematic.</summary>
public sealed partial class GridItem(int count) : ObservableObject
{
    public int Count { get; } = count;

    /// <summary>"Show N charts at a time".</summary>
    public string Tip => Loc.Format("ChartsAtOnce", Count);

    /// <summary>The grid's schematic as path data — one rectangle per cell on a 16 by 12 board, with small
    /// gaps between the cells.</summary>
    public string Icon
    {
        get
        {
            var (w, h, cells) = ChartGridPanel.Layout(Count);
            double cellWidth = 16.0 / w, cellHeight = 12.0 / h;
            // Cells start 0.5 in and end 1.0 short of their far edge, leaving 1.5-unit gaps; e.g.
            // a 2 by 1 grid's cell at col 1 gives "M8.5,0.5 h6.5 v10.5 h-6.5 Z". Invariant keeps
            // '.' decimals, which path syntax needs.
            return string.Join(" ", cells.Select(c => Invariant($"M{c.col * cellWidth + 0.5:0.##},{c.row * cellHeight + 0.5:0.##} h{c.w * cellWidth - 1.5:0.##} v{c.h * cellHeight - 1.5:0.##} h{-(c.w * cellWidth - 1.5):0.##} Z")));
        }
    }

    [ObservableProperty]
    public partial bool IsSelected { get; set; }
}
