namespace BelraTor.Trader.Windows.ViewModels;

/// <summary>An account's closed trades summed up for a report.</summary>
public sealed partial class AccountReport
{
    /// <summary>The trades of one symbol (or one side) summed up.</summary>
    public sealed partial class Group
    {
    }
}
