namespace BelraTor.Trader.Algo;

/// <summary>How long the sandbox may take for each kind of event; trade answers are not counted.</summary>
public sealed record AlgoTimeouts
{
    /// <summary>From the process start to the algo's description.</summary>
    public TimeSpan Load { get; init; } = TimeSpan.FromSeconds(10);
    /// <summary>The first event, which carries the whole history.</summary>
    public TimeSpan Start { get; init; } = TimeSpan.FromSeconds(5);
    public TimeSpan Event { get; init; } = TimeSpan.FromSeconds(2);
    /// <summary>The sandbox refuses more than 50 itself, so the host allows as many.</summary>
    public int TradesPerEvent { get; init; } = 50;
}
