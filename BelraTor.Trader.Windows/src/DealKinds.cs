namespace BelraTor.Trader.Windows;

/// <summary>What a deal's <c>kind</c> number says it did (the server sends plain integers).</summary>
public static class DealKind
{
    public const int In = 0;
    public const int Out = 1;
    public const int Deposit = 2;
    public const int Withdrawal = 3;
    public const int Credit = 4;
    public const int Dividend = 5;

    // Older names of the same kinds.
    public const int Opened = In;
    public const int Closed = Out;
}

/// <summary>Why a deal was made, from its <c>reason</c> number; the journal's "Reason_N" texts follow the same numbers.</summary>
public static class DealReason
{
    public const int Client = 0;
    public const int Sl = 1;
    public const int Tp = 2;
    public const int StopOut = 3;
    public const int Pending = 4;
}
