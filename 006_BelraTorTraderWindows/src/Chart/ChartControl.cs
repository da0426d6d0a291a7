using System.Windows;

namespace BelraTor.Trader.Windows.Chart;

/// <summary>The chart element: renders the chart view-model's frame and hands the mouse and keys to its interaction.</summary>
public sealed partial class ChartControl : FrameworkElement
{
}
