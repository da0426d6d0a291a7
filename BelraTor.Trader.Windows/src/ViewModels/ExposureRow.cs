namespace BelraTor.Trader.Windows.ViewModels;

/// <summary>
/// Where the signed-in accounts' long money sits, one instrument per row, as much as each is worth in the account currency.
/// </summary>
public sealed class ExposureRow
{
    /// <summary>
    /// Every text defaults to an empty string, so a row built without one binds as blank and never
    /// as null.
    /// </summary>
    public string Asset { get; init; } = string.Empty;

    /// <summary>Its value at the current price, in the account currency.</summary>
    public string Amount { get; init; } = string.Empty;

    public string InAccount { get; init; } = string.Empty;
    public string Positions { get; init; } = string.Empty;

    public double Share { get; init; }

    /// <summary>The account gains with it.</summary>
    public bool IsGain { get; init; }

    /// <summary>The account loses with it.</summary>
    public bool IsLoss { get; init; }
}
