namespace BelraTor.Trader.Algo;

/// <summary>Why a running algo ended, with the user line an error came from (0 when none).</summary>
public sealed class AlgoStoppedException(AlgoEnd end, string message, int line) : Exception(message)
{
    public AlgoEnd End { get; } = end;
    public int Line { get; } = line;
}
