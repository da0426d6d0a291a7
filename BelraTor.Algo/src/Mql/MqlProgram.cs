using static BelraTor.Algo.Mql.MqlConstants;

namespace BelraTor.Algo.Mql;

/// <summary>
/// What one running MQL program keeps for MqlFunctions and the price classes, which MQL calls
/// without an object: its algo, its indicator buffers and handles. Each
/// event of MqlIndicator and MqlExpert makes it the current one on its thread; the sandbox runs every
/// event of one algo on one thread.
/// </summary>
internal sealed class MqlProgram(Algo algo)
{
    [ThreadStatic] private static MqlProgram? _current;

    public static MqlProgram Current => _current
        ?? throw new InvalidOperationException("An MQL function was called outside the program's own events.");

    public AlgoContext Context => algo.Context;
    public Bars Bars => algo.Context.Bars;
    public bool Mql4 { get; private set; }

    /// <summary>SetIndexBuffer's arrays by buffer index, with their kind (INDICATOR_DATA...).</summary>
    public SortedDictionary<int, (MqlArray<double> Array, int Kind)> Buffers { get; } = [];

    /// <summary>Per plot: the bars left undrawn at the start.</summary>
    public Dictionary<int, int> DrawBegin { get; } = [];

    /// <summary>iMA and the like: a series over the bars and the bars it is shifted forward by.</summary>
    public List<(DataSeries Series, int Shift)> Handles { get; } = [];

    /// <summary>MQL4's iMA: the series of each (period, method, applied price) asked for.</summary>
    public Dictionary<(int, int, int), DataSeries> Averages { get; } = [];

    /// <summary>MQL4: the position OrderSelect chose, and the magic number each of the program's orders
    /// was sent with.</summary>
    public Position? Selected { get; set; }
    public Dictionary<long, int> Magic { get; } = [];

    /// <summary>prev_calculated of the running OnCalculate, read back by IndicatorCounted.</summary>
    public int Calculated { get; set; }

    private MqlArray<double>? _open, _high, _low, _close;
    private MqlArray<long>? _time, _volume;

    public void Enter(bool mql4)
    {
        Mql4 = mql4;
        _current = this;
    }

    // ---- The bars as MQL arrays ----

    public MqlArray<double> Open => _open ??= Prices(b => b.Open, true);
    public MqlArray<double> High => _high ??= Prices(b => b.High, true);
    public MqlArray<double> Low => _low ??= Prices(b => b.Low, true);
    public MqlArray<double> Close => _close ??= Prices(b => b.Close, true);
    public MqlArray<long> Time => _time ??= Times(true);
    public MqlArray<long> Volume => _volume ??= Volumes(true);

    public MqlArray<double> Prices(Func<Bars, DataSeries> pick, bool series)
    {
        var values = pick(Bars);
        return new MqlArray<double>(() => Bars.Count, i => values[i], series);
    }

    /// <summary>Bar open times as MQL's datetime, seconds since 1970; 0 outside the bars.</summary>
    public MqlArray<long> Times(bool series) =>
        new(() => Bars.Count, i => i >= 0 && i < Bars.Count ? Bars.TimeMs(i) / 1000 : 0, series);

    public MqlArray<long> Volumes(bool series) =>
        new(() => Bars.Count, i => i >= 0 && i < Bars.Count ? (long)Bars.Volume[i] : 0, series);

    /// <summary>MQL5's applied price.</summary>
    public DataSeries Price(int applied) => applied switch
    {
        Mql5Prices.PRICE_CLOSE => Bars.Close,
        Mql5Prices.PRICE_OPEN => Bars.Open,
        Mql5Prices.PRICE_HIGH => Bars.High,
        Mql5Prices.PRICE_LOW => Bars.Low,
        Mql5Prices.PRICE_MEDIAN => Bars.Median,
        Mql5Prices.PRICE_TYPICAL => Bars.Typical,
        _ => throw new NotSupportedException($"Applied price {applied} is not available."),
    };

    /// <summary>Only the chart's own symbol and timeframe have bars here.</summary>
    public void Check(string symbol, int timeframe)
    {
        if (!string.IsNullOrEmpty(symbol) && symbol != Context.Symbol.Name)
            throw new NotSupportedException($"{symbol}: an algo sees only its chart's symbol, {Context.Symbol.Name}.");
        if (timeframe != PERIOD_CURRENT && timeframe != Minutes && timeframe != Mql5Period)
            throw new NotSupportedException($"Timeframe {timeframe}: an algo sees only its chart's timeframe, {Bars.Timeframe}.");
    }

    /// <summary>The chart's timeframe as MQL4 counts it, in minutes.</summary>
    public int Minutes => (int)(Hosting.Timeframes.Seconds(Bars.Timeframe) / 60);

    /// <summary>The chart's timeframe as MQL5's ENUM_TIMEFRAMES: minutes below an hour, 0x4000 plus the
    /// hours up to a day, 0x8001 for a week and 0xC000 plus the months.</summary>
    public int Mql5Period => Bars.Timeframe switch
    {
        "W1" => 0x8001,
        var name when name.StartsWith("MN", StringComparison.Ordinal) => 0xC000 + (name == "MN" ? 1 : int.Parse(name[2..])),
        _ => Minutes < 60 ? Minutes : 0x4000 + Minutes / 60,
    };

    // ---- Indicator buffers ----

    /// <summary>Before OnCalculate: every buffer is as long as the bars, new slots empty.</summary>
    public void Prepare(int count)
    {
        foreach (var (array, _) in Buffers.Values) array.Resize(count, EMPTY_VALUE);
    }

    /// <summary>After OnCalculate: plot p draws the p-th data buffer; empty values and the bars before
    /// its draw begin come out NaN.</summary>
    public void Publish(OutputSeries?[] plots, int from, int count)
    {
        var data = Buffers.Values.Where(b => b.Kind == INDICATOR_DATA).Select(b => b.Array).ToList();
        for (int p = 0; p < plots.Length && p < data.Count; p++)
        {
            if (plots[p] is not { } output) continue;
            var begin = DrawBegin.GetValueOrDefault(p);
            for (int i = from; i < count; i++)
            {
                var value = data[p].Raw(i);
                output[i] = i < begin || value == EMPTY_VALUE ? double.NaN : value;
            }
        }
    }
}
