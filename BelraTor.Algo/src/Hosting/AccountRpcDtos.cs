namespace BelraTor.Algo.Hosting;

public sealed record SymbolDto(
    string Name, int Digits, long ContractSize, long MinVolume, long MaxVolume, long VolumeStep,
    string BaseCcy, string QuoteCcy, long Bid, long Ask);

// One bar: time plus open/high/low/close and tick volume `V`.
public sealed record BarDto(
    long T, long O, long H, long L, long C, long V);

// Position DTO. PriceDigits is optional; when it is not set, the chart's digits
// are used for a position on the chart's own symbol.
public sealed record PositionDto(
    long Id, string Symbol, int Side, long Volume,
    long OpenPrice, long Sl, long Tp, long Profit, string Label, long OpenTimeMs, bool Mine)
{
    public int? PriceDigits { get; init; }

    // Digits to format this position's prices with; null when unknown or outside 0..12.
    public int? ResolvePriceDigits(string chartName, int chartDigits)
    {
        // Explicit PriceDigits wins; the empty check stops an empty Symbol matching an empty
        // chartName. Match is case-sensitive.
        int? digits = PriceDigits
            ?? (!string.IsNullOrEmpty(Symbol) && Symbol == chartName ? chartDigits : null);
        // Out-of-range gives null with no fallback: PriceDigits 15 on the chart's symbol yields
        // null.
        return digits is >= 0 and <= 12 ? digits : null;
    }
}
