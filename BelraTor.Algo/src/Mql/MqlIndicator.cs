using static BelraTor.Algo.Mql.MqlConstants;

namespace BelraTor.Algo.Mql;

/// <summary>
/// The base of an indicator MqlImport wrote. MQL calculates all bars in one OnCalculate call, so
/// Calculate waits for the last bar of the event, runs OnCalculate (or MQL4's start) once and copies
/// the SetIndexBuffer buffers into the plots MqlPlots lists.
/// </summary>
public abstract class MqlIndicator : Indicator
{
    private readonly MqlProgram _mql;
    private int _from = -1, _calculated;

    protected MqlIndicator() => _mql = new MqlProgram(this);

    protected virtual bool Mql4 => false;
    /// <summary>One slot per plot in buffer order, null for a plot that draws nothing.</summary>
    protected abstract OutputSeries[] MqlPlots { get; }
    /// <summary>Field initialisers that read the inputs, run once the inputs are set.</summary>
    protected virtual void MqlGlobals() { }

    protected virtual int OnInit() => INIT_SUCCEEDED;
    protected virtual void OnDeinit(int reason) { }
    protected virtual int init() => 0;
    protected virtual int deinit() => 0;
    protected virtual int start() => 0;

    /// <summary>Not overridden, it runs MQL4's start; either way the bars count as calculated.</summary>
    protected virtual int OnCalculate(int rates_total, int prev_calculated, int begin, MqlArray<double> price)
    {
        start();
        return rates_total;
    }

    /// <summary>Not overridden, it hands the closes to the short form.</summary>
    protected virtual int OnCalculate(int rates_total, int prev_calculated, MqlArray<long> time, MqlArray<double> open,
        MqlArray<double> high, MqlArray<double> low, MqlArray<double> close, MqlArray<long> tick_volume,
        MqlArray<long> volume, MqlArray<int> spread)
        => OnCalculate(rates_total, prev_calculated, 0, close);

    /// <summary>MQL4's Bars and Time, which would otherwise reach the SDK's members of the same names.</summary>
    protected new int Bars => Context.Bars.Count;
    protected new MqlArray<long> Time => _mql.Time;

    /// <summary>MQL's Print: its arguments one after another, numbers as string(x) writes them.</summary>
    protected static void Print(params object[] values) => MqlProgram.Current.Context.Print(string.Concat(values.Select(MqlFunctions.MqlToString)));

    protected override void Initialize()
    {
        _mql.Enter(Mql4);
        MqlGlobals();
        init();
        MqlFunctions.Started(OnInit());
    }

    public override void Calculate(int index)
    {
        if (_from < 0) _from = index;
        if (!IsLastBar) return;
        _mql.Enter(Mql4);
        var bars = Context.Bars;
        int count = bars.Count;
        _mql.Prepare(count);
        // Bars from _from on are new or changed, so they count as not calculated.
        _mql.Calculated = Math.Min(_calculated, _from);
        _calculated = OnCalculate(count, _mql.Calculated, _mql.Times(Mql4), _mql.Prices(b => b.Open, Mql4),
            _mql.Prices(b => b.High, Mql4), _mql.Prices(b => b.Low, Mql4), _mql.Prices(b => b.Close, Mql4),
            _mql.Volumes(Mql4), new MqlArray<long>(() => count, _ => 0, Mql4), new MqlArray<int>(() => count, _ => 0, Mql4));
        _mql.Publish(MqlPlots, _from, count);
        _from = -1;
    }
}

/// <summary>The base of an expert MqlImport wrote: OnInit at the start, OnTick (MQL4: start) on every
/// tick, OnDeinit at the stop.</summary>
public abstract class MqlExpert : Robot
{
    private readonly MqlProgram _mql;

    protected MqlExpert() => _mql = new MqlProgram(this);

    protected virtual bool Mql4 => false;
    protected virtual void MqlGlobals() { }

    protected virtual int OnInit() => INIT_SUCCEEDED;
    protected virtual void OnDeinit(int reason) { }
    protected virtual int init() => 0;
    protected virtual int deinit() => 0;
    protected virtual int start() => 0;

    /// <summary>MQL4's Bars and Time, which would otherwise reach the SDK's members of the same names.</summary>
    protected new int Bars => Context.Bars.Count;
    protected new MqlArray<long> Time => _mql.Time;

    /// <summary>MQL's Print: its arguments one after another, numbers as string(x) writes them.</summary>
    protected static void Print(params object[] values) => MqlProgram.Current.Context.Print(string.Concat(values.Select(MqlFunctions.MqlToString)));

    protected override void OnStart()
    {
        _mql.Enter(Mql4);
        MqlGlobals();
        init();
        MqlFunctions.Started(OnInit());
    }

    /// <summary>An MQL5 OnTick overrides this one.</summary>
    protected override void OnTick()
    {
        _mql.Enter(Mql4);
        start();
    }

    protected override void OnStop()
    {
        _mql.Enter(Mql4);
        OnDeinit(REASON_REMOVE);
        deinit();
    }
}
