using CommunityToolkit.Mvvm.ComponentModel;

namespace BelraTor.Trader.Windows.ViewModels;

/// <summary>One timeframe of the display area's bar — a selectable entry whose selected state tracks the
/// current timeframe.</summary>
public sealed partial class TimeframeItem(string name) : ObservableObject
{
    public string Name { get; } = name;

    /// <summary>True on H1, D1 and MN — where a new group of timeframes starts.</summary>
    public bool NewGroup => Name is "H1" or "D1" or "MN";

    /// <summary>
    /// The generated property raises PropertyChanged, so the bar updates when the selection moves
    /// to another timeframe.
    /// </summary>
    [ObservableProperty]
    public partial bool IsSelected { get; set; }
}
