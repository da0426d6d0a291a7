namespace BelraTor.Trader.Algo;

/// <summary>Всё, что нужно прогону: исходник, история, прокси котировок, настройки роботу.</summary>
public sealed record BacktestSettings
{
    public required CompileResult Code { get; init; }
    public required BelraTor.Contracts.Client.V1.SymbolInfo Symbol { get; init; }
    /// <summary>
    /// The first WarmupBars are given to the robot as history, and only the rest are replayed as
    /// ticks.
    /// </summary>
    public required BelraTor.Algo.Hosting.BarDto[] Bars { get; init; }
    /// <summary>
    /// Also sets the spacing of the four ticks inside each bar, which is a quarter of this
    /// timeframe.
    /// </summary>
    public string Timeframe { get; init; } = "H1";

    /// <summary>Сколько первых баров не торговать — прогрев индикаторов.</summary>
    public int WarmupBars { get; init; } = 50;

    /// <summary>Спред, которым прогон пересчитывает каждый тик: bid → ask.</summary>
    public long SpreadPoints { get; init; }

    public long Balance { get; init; } = 1_000_000_000_000; // 10000.00 в единицах ×1e8
    public string Currency { get; init; } = "USD";
    public int Leverage { get; init; } = 100;
    public int StopOutPercent { get; init; } = 50;

    /// <summary>Инфа по всем символам (скалкул кросс-курсов) и последняя котировка каждого, если есть.</summary>
    public IReadOnlyDictionary<int, BelraTor.Contracts.Client.V1.SymbolInfo> Symbols { get; init; }
        = new Dictionary<int, BelraTor.Contracts.Client.V1.SymbolInfo>();
    public IReadOnlyDictionary<int, BelraTor.Contracts.Client.V1.Quote> Quotes { get; init; }
        = new Dictionary<int, BelraTor.Contracts.Client.V1.Quote>();

    /// <summary>Значения параметров ParamSpec'а — те же, что и у боевого раннера.</summary>
    public Dictionary<string, double> Parameters { get; init; } = new();
    public RobotLimits Limits { get; init; } = new();
    public AlgoTimeouts? Timeouts { get; init; }
    public string? HostExe { get; init; }
}
