namespace BelraTor.Trader.Windows.ViewModels;

/// <summary>
/// A row in the Alerts tab: one price alert the trader set, with the condition that would fire
/// it.
/// </summary>
public sealed class AlertRow
{
    /// <summary>
    /// Id is the only numeric key; the other fields are display text, and Fired is a separate flag
    /// from State.
    /// </summary>
    public long Id { get; init; }
    public string Symbol { get; init; } = string.Empty;
    public string Condition { get; init; } = string.Empty;
    public string Price { get; init; } = string.Empty;
    public string State { get; init; } = string.Empty;
    public string Created { get; init; } = string.Empty;
    public bool Fired { get; init; }
}
