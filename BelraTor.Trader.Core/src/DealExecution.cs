using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;

namespace BelraTor.Trader.Core;

/// <summary>Booked-execution presentation helpers for one deal's on-wire digits.</summary>
public static class DealExecution
{
    /// <summary>The immutable booked symbol, falling back for legacy records.</summary>
    public static string BookedSymbol(this Deal deal) => deal.ExecutionSymbol.Length > 0
        ? deal.ExecutionSymbol
        : $"#{deal.SymbolId}";

    /// <summary>Price shown at the booked digits with an explicit unknown-precision marker.</summary>
    public static string BookedPrice(this Deal deal) => deal.HasExecutionDigits
        && deal.ExecutionDigits >= 0 && deal.ExecutionDigits <= 12
        ? Fixed.Price(deal.Price, deal.ExecutionDigits)
        : "—";
}
