namespace BelraTor.Algo;

/// <summary>What the script trades and what it may do about it.</summary>
public sealed class SymbolInfo
{
    internal SymbolInfo() { }

    public string Name { get; internal set; } = string.Empty;
    public int Digits { get; internal set; }            // decimal places of a price
    public double PointSize { get; internal set; }      // size of one smallest step

    /// <summary>Last offers, kept up to date while the script runs.</summary>
    public double Bid { get; internal set; }
    public double Ask { get; internal set; }
    /// <summary>
    /// In price units, not points: a bid of 1.10000 and an ask of 1.10020 give 0.0002.
    /// </summary>
    public double Spread => Ask - Bid;

    public double ContractSize { get; internal set; }   // for example 100000 for an FX pair
    public double MinLots { get; internal set; }
    public double MaxLots { get; internal set; }
    public double LotStep { get; internal set; }

    public string BaseCurrency { get; internal set; } = string.Empty;
    public string QuoteCurrency { get; internal set; } = string.Empty;

    /// <summary>To the number of decimal places a price may have.</summary>
    public double RoundPrice(double price) => Math.Round(price, Digits, MidpointRounding.ToEven);

    /// <summary>Down to a whole number of lot steps, at most the maximum; 0 below the minimum.</summary>
    public double NormalizeLots(double lots)
    {
        // Without a step, lots come back unchanged, and the minimum and maximum are not applied
        // either.
        if (LotStep <= 0) return lots;
        // The small nudge keeps 0.3 / 0.1, which is 2.9999999999999996 in floating point, from
        // flooring to 2 steps.
        double steps = Math.Floor(lots / LotStep + 1e-9);
        double normalized = Math.Round(steps * LotStep, 4); // drops the floating-point dust of the multiplication
        // With step 0.01 and minimum 0.01, 0.015 gives 0.01 and 0.005 gives 0.
        return normalized < MinLots ? 0 : Math.Min(normalized, MaxLots);
    }
}

public sealed class AccountInfo
{
    internal AccountInfo() { }

    public string Currency { get; internal set; } = string.Empty;

    public double Balance { get; internal set; }
    public double Equity { get; internal set; }
    public double Margin { get; internal set; }
    public double FreeMargin { get; internal set; }

    /// <summary>Percentage of the margin covered by the equity, NaN when nothing is committed.</summary>
    public double MarginLevel => Margin > 0 ? Equity / Margin * 100 : double.NaN;

    public int Leverage { get; internal set; }
}

/// <summary>An open position the server sent. Never changed by the script itself.</summary>
public sealed class Position
{
    /// <summary>
    /// Internal, so only the library creates positions; a script can only read them.
    /// </summary>
    internal Position() { }

    public long Id { get; internal set; }
    public string SymbolName { get; internal set; } = string.Empty;
    public TradeType TradeType { get; internal set; }
    public double Lots { get; internal set; }

    /// <summary>Decimal places of the prices below; null when unknown, and the prices are then NaN.</summary>
    public int? PriceDigits { get; internal set; }
    public double EntryPrice { get; internal set; }
    public double? StopLoss { get; internal set; }
    public double? TakeProfit { get; internal set; }

    /// <summary>Profit or loss not yet taken, in account currency.</summary>
    public double NetProfit { get; internal set; }
    public string Label { get; internal set; } = string.Empty;
    public DateTime OpenTime { get; internal set; }

    /// <summary>True for the script's own positions.</summary>
    public bool IsMine { get; internal set; }
}

/// <summary>A pending order the server sent. Never changed by the script itself.</summary>
public sealed class PendingOrder
{
    internal PendingOrder() { }

    public long Id { get; internal set; }
    public string SymbolName { get; internal set; } = string.Empty;
    public TradeType TradeType { get; internal set; }
    public OrderKind Kind { get; internal set; }
    public double Lots { get; internal set; }
    public double Price { get; internal set; }
    public double? StopLoss { get; internal set; }
    public double? TakeProfit { get; internal set; }
    public string Label { get; internal set; } = string.Empty;
    public bool IsMine { get; internal set; }
}

/// <summary>What came back from a trade the script asked for.</summary>
public sealed class TradeResult
{
    internal TradeResult() { }

    /// <summary>
    /// False both for a local refusal and for one from the broker; Error tells them apart only by
    /// its text.
    /// </summary>
    public bool IsSuccessful { get; internal set; }

    /// <summary>Why it was refused, for a person; empty when it went through.</summary>
    public string Error { get; internal set; } = string.Empty;

    public Position? Position { get; internal set; }
    public PendingOrder? Order { get; internal set; }

    /// <summary>
    /// Meant for a log line such as "Refused: No position.".
    /// </summary>
    public override string ToString() => IsSuccessful ? "OK" : "Refused: " + Error;
}
