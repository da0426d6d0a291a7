namespace BelraTor.Contracts;

/// <summary>
/// What one kitchen observes and reports, at a level it chooses for itself.
/// </summary>
public sealed record KitchenPriceSnapshot(
    string Level,
    long StartedUs,
    long ReadUs,
    IReadOnlyList<KitchenSymbolObservation> Symbols)
{
    /// <summary>The surface path the kitchen serves.</summary>
    public const string Path = "/health/price-observations";

    public const string Kitchen = "kitchen";
}

/// <summary>
/// Last may be null, so readers must handle a symbol with no accepted price.
/// </summary>
public sealed record KitchenSymbolObservation(
    int SymbolId,
    string Name,
    int Digits,
    string State,
    KitchenAcceptedPrice? Last);

/// <summary>
/// SourceUs is optional, unlike the other times here.
/// </summary>
public sealed record KitchenAcceptedPrice(
    long Bid,
    long Ask,
    long ReceivedUs,
    long JournalUs,
    long? SourceUs,
    int ProviderId);
