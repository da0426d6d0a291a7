namespace BelraTor.Trader.Algo;

// Why a run ended.
public enum AlgoEnd
{
    /// <summary>
    /// Stopped is the first member, so a default AlgoEnd reads as Stopped.
    /// </summary>
    Stopped,
    Timeout,
    Memory,
    Stack,
    Error,
    Crash,
    Protocol,
    StackOverflow = Stack,
    IndicatorError = Error,
}
