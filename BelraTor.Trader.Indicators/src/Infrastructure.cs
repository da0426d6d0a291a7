#pragma warning disable CA1000
using System.Globalization;

namespace BelraTor.Trader.Indicators;

/// <summary>One adjustable parameter.</summary>
/// <param name="Id">Invariant key — what presets and the formula save use ("fast").</param>
/// <param name="NameAr">Arabic label ("البُعد").</param>
/// <param name="NameEn">English label ("Period").</param>
/// <param name="Default">The value the definition is written for.</param>
/// <param name="Integer">Round to a whole number — period lengths, ZigZag depth.</param>
public sealed record ParamDef(string Id, string NameAr, string NameEn, double Default, double Min, double Max, bool Integer = true)
{
    /// <summary>The values this is chosen from. Null for a continuous range.</summary>
    public string[]? ChoicesAr { get; init; }

    /// <summary>The Arabic choices in English, position for position.</summary>
    public string[]? ChoicesEn { get; init; }
}

/// <summary>One drawable output line.</summary>
/// <param name="Id">Invariant key.</param>
/// <param name="Shift">How many bars the line sits away from the candle. Null: no shift.</param>
/// <param name="Color">Default color; the user may override.</param>
public sealed record OutputDef(string Id, Plot Plot = Plot.Line, string Color = "#4AA3EF",
    Func<double[], int>? Shift = null)
{
    /// <summary>How far the two lines of a band open apart. Null: no width.</summary>
    public Func<double[], double>? Width { get; init; }
}

/// <summary>One indicator definition: pure data + a pure evaluation function (no framework dependency).</summary>
public sealed class IndicatorDef
{
    /// <summary>Invariant key ("sma") — what a synchronized template's <c>indicatorIds</c> names.</summary>
    public required string Id { get; init; }
    public required IndicatorGroup Group { get; init; }
    public required string NameAr { get; init; }
    public required string NameEn { get; init; }
    /// <summary>Drawn over the candles rather than below them — decided by the author, never inferred at runtime.</summary>
    public bool Overlay { get; init; }
    public ParamDef[] Params { get; init; } = [];
    public required OutputDef[] Outputs { get; init; }
    public double[] Levels { get; init; } = [];
    /// <summary>A fixed vertical range, e.g. 0–100 for RSI; null auto-ranges.</summary>
    public (double Min, double Max)? Range { get; init; }

    /// <summary>The indicator's defining equation, in plain mathematical notation.</summary>
    public required string Formula { get; init; }

    /// <summary>
    /// How many bars before the last computed one an incremental evaluation restarts. Zero — every value depends
    /// on at most the bars already known.
    /// </summary>
    public int Lookahead { get; init; }

    /// <summary>Whether evaluation may resume from the last computed bars instead of starting over.</summary>
    public bool Incremental { get; init; } = true;

    public int[] Frames { get; init; } = [];

    /// <summary>Evaluate over all bars from the first new one. New output rows are NaN until the evaluation assigns a value.</summary>
    public required Action<Calc, int> Run { get; init; }

    /// <summary>Include the parameters in the indicator's label — <c>CPF(5, 20, 3)</c>, <c>ZigZag(21)</c>.</summary>
    public bool Signature { get; init; }

    /// <summary>
    /// How many leading parameters the label itself shows — zero, and the bare name alone; negative, all of them.
    /// </summary>
    public int LabelParams { get; init; } = -1;

    /// <summary>The short name the label is built from.</summary>
    public string Short { get; init; } = "";

    /// <summary>The marks an indicator draws on the chart. Null: none.</summary>
    public Func<Calc, IndicatorContext, Annotations>? Annotate { get; init; }
    public double[] Defaults => [.. Params.Select(p => p.Default)];

    public string Label(double[] values)
    {
        // No values, or LabelParams of 0, gives the bare short name.
        if (values.Length == 0 || LabelParams == 0)
            return Short;
        var shown = LabelParams < 0 ? values : values.Take(LabelParams);
        // Values are written invariant with at most three decimals. For example, 20 gives "20" and
        // 0.12345 gives "0.123", so a label reads like "ZigZag(21)".
        return $"{Short}({string.Join(", ", shown.Select(v => v.ToString("0.###", CultureInfo.InvariantCulture)))})";
    }
}

/// <summary>The candle record one indicator calculation reads.</summary>
public sealed class BarData
{
    public double[] Open { get; private set; } = new double[64];
    public double[] High { get; private set; } = new double[64];
    public double[] Low { get; private set; } = new double[64];
    public double[] Close { get; private set; } = new double[64];
    public double[] Volume { get; private set; } = new double[64];
    public long[] Time { get; private set; } = new long[64];
    public double Point { get; set; } = 1;
    public int Count { get; private set; }

    /// <summary>Changes when the candle changes. Carries over from one merge to the next; never returns to zero.</summary>
    public long Revision { get; private set; }

    /// <summary>Changes when the instrument changes, or when a merge begins refilling this record from nothing.</summary>
    public long LoadRevision { get; private set; }

    /// <summary>Empties the record and starts a new load.</summary>
    public void Clear()
    {
        Count = 0;
        // Bumping LoadRevision makes every instance restart from bar 0 and drops its cached
        // annotations.
        Revision++;
        LoadRevision++;
    }

    /// <summary>Writes the bar at <paramref name="index"/>, appending it when it is one past the end.</summary>
    public void Set(int index, long time,
                           double open, double high, double low, double close, double volume)
    {
        // Bars are written only in place or one past the end, so a gap is never left.
        if (index > Count)
            throw new ArgumentOutOfRangeException(nameof(index));
        // Index is at most Count, which is at most the capacity, so this is the only index that
        // overflows. Capacity doubles, for example 64 to 128.
        if (index == Open.Length)
        {
            var size = Open.Length * 2;
            Open = Grow(Open, size); High = Grow(High, size); Low = Grow(Low, size);
            Close = Grow(Close, size); Volume = Grow(Volume, size);
            // Time is long[], so the double Grow helper cannot be used here.
            var t = new long[size]; Array.Copy(Time, t, Count); Time = t;
        }
        Time[index] = time;
        Open[index] = open; High[index] = high; Low[index] = low; Close[index] = close; Volume[index] = volume;
        if (index == Count)
            Count++;
        // This also bumps on an overwrite, so rewriting the live bar triggers a recompute from the
        // last bar.
        Revision++;
    }
    public void Add(long time,
                           double open, double high, double low, double close, double volume)
        => Set(Count, time, open, high, low, close, volume);

    private double[] Grow(double[] array, int size)
    {
        var grown = new double[size];
        // Only the Count filled bars are copied.
        Array.Copy(array, grown, Count);
        return grown;
    }
}

/// <summary>
/// A per-bar calculation buffer. Evaluation writes from <c>from</c>; source data stays ready
/// and an instance is not shared between concurrent computations.
/// </summary>
public sealed class Calc
{
    private readonly List<double[]> _work = [];

    internal Calc(IndicatorDef def, double[] parameters)
    {
        Def = def;
        P = parameters;
        Out = new double[def.Outputs.Length][];
        for (var i = 0; i < Out.Length; i++)
            Out[i] = Filled(64);
    }

    public IndicatorDef Def { get; }

    /// <summary>Parameter values (already clamped and rounded per ParamDef).</summary>
    public double[] P { get; }

    /// <summary>Result buffers, indexed by output position.</summary>
    public double[][] Out { get; }
    public BarData Bars { get; internal set; } = new();
    public int N => Bars.Count;
    public double[] O => Bars.Open;
    public double[] H => Bars.High;
    public double[] L => Bars.Low;
    public double[] C => Bars.Close;
    public double[] V => Bars.Volume;

    /// <summary>Parameter rounded to an integer ≥1.</summary>
    public int I(int index) => Math.Max(1, (int)Math.Round(P[index]));

    /// <summary>The working buffer at <paramref name="index"/>, grown on the full record.</summary>
    public double[] W(int index)
    {
        // Missing buffers up to index are created, NaN-filled. Buffers persist across updates, so
        // an incremental run can read values from earlier bars.
        while (_work.Count <= index)
            _work.Add(Filled(Math.Max(64, N)));
        // Grow to at least N, doubling otherwise. Existing values are kept.
        if (_work[index].Length < N)
            _work[index] = GrowFilled(_work[index], Math.Max(N, _work[index].Length * 2));
        return _work[index];
    }

    internal void EnsureOutputs()
    {
        for (var i = 0; i < Out.Length; i++)
            if (Out[i].Length < N)
                Out[i] = GrowFilled(Out[i], Math.Max(N, Out[i].Length * 2));
    }

    internal static double[] Filled(int length)
    {
        var array = new double[length];
        Array.Fill(array, double.NaN);
        return array;
    }

    private static double[] GrowFilled(double[] array, int size)
    {
        var grown = Filled(size);
        // The whole old array is copied, and the tail stays NaN.
        Array.Copy(array, grown, array.Length);
        return grown;
    }
}

/// <summary>An indicator bound to one set of parameter values: compute → read outputs.</summary>
public sealed class IndicatorInstance
{
    private readonly Calc _calc;
    private int _done;

    /// <summary>The last computed annotations, with the revisions they were computed at.</summary>
    private (long Bars, long Load, long Context, Annotations? Marks)? _annotations;
    /// <summary>
    /// Set to -1 so the first Update never matches. BarData revisions start at 0 and only increase.
    /// </summary>
    private long _loadRevision = -1;
    private long _revision = -1;

    public IndicatorInstance(IndicatorDef def, double[]? parameters = null)
    {
        Def = def;
        // Defaults builds a new array on each call, so clamping here never alters the definition.
        var p = def.Defaults;
        if (parameters is not null)
            for (var i = 0; i < Math.Min(p.Length, parameters.Length); i++)
            {
                var d = def.Params[i];
                // Round first, then clamp. Math.Round rounds halves to even (2.5 becomes 2). Extra
                // values are ignored, and missing ones keep their defaults. Math.Clamp throws if
                // Min exceeds Max.
                p[i] = Math.Clamp(d.Integer ? Math.Round(parameters[i]) : parameters[i], d.Min, d.Max);
            }
        Parameters = p;
        _calc = new Calc(def, p);
    }

    public IndicatorDef Def { get; }

    /// <summary>Current parameter values (defaults clamped and rounded).</summary>
    public double[] Parameters { get; }

    /// <summary>The label the chart shows beside the name — the definition's label, with its own parameters.</summary>
    public string Label => Def.Label(Parameters);

    /// <summary>Result buffer for an output position — filled by the last Compute (or left empty).</summary>
    public double[] Output(int index) => _calc.Out[index];

    /// <summary>Bars the result covers — how many the output buffers are filled with.</summary>
    public int Count => _done;

    /// <summary>The bars the last update evaluated — zero while nothing changed.</summary>
    public int LastComputed { get; private set; }

    /// <summary>How far the output's line moves away from the candle, in bars — zero without a shift.</summary>
    public int Shift(int output) => Def.Outputs[output].Shift?.Invoke(Parameters) ?? 0;

    /// <summary>Its annotations on <paramref name="context"/> — computed once per revision of the bars and the context.</summary>
    public Annotations? Annotations(IndicatorContext context)
    {
        if (Def.Annotate is null || _done == 0)
            return null;
        // The cache is valid only while the bars, the load and the context are all at the
        // revisions it was computed at.
        if (_annotations is { Bars: var b, Load: var l, Context: var c, Marks: var marks }
            && b == _revision && l == _loadRevision && c == context.Revision)
            return marks;
        var computed = Def.Annotate(_calc, context);
        _annotations = (_revision, _loadRevision, context.Revision, computed);
        return computed;
    }

    /// <summary>
    /// Compute into the buffer; evaluation resumes past the bars already done when the definition allows it and the same
    /// history load is known, from <c>max(0, done - 1 - lookahead)</c>; new outputs start NaN and evaluation writes values.
    /// </summary>
    public void Update(BarData bars)
    {
        // Nothing to do only when it is the same record object with both revisions unchanged. A
        // different BarData can carry equal revision numbers.
        if (bars.LoadRevision == _loadRevision && bars.Revision == _revision && ReferenceEquals(bars, _calc.Bars))
            return;
        var n = bars.Count;
        var from = 0;
        // Any other record object, a new load, a non-incremental definition or an empty previous
        // result all restart from bar 0.
        if (Def.Incremental && ReferenceEquals(bars, _calc.Bars) && bars.LoadRevision == _loadRevision && _done > 0)
            from = Math.Max(0, Math.Min(_done, n) - 1 - Def.Lookahead);
        if (from == 0)
            foreach (var o in _calc.Out)
                Array.Fill(o, double.NaN);
        _calc.Bars = bars;
        // Grow the outputs to cover N before Run writes up to N - 1. New cells are NaN.
        _calc.EnsureOutputs();
        // An empty record skips Run, and then LastComputed and Count both become 0.
        if (n > 0)
            Def.Run(_calc, from);
        // For example, 101 bars resumed from 99 gives 2.
        LastComputed = n - from;
        _done = n;
        _loadRevision = bars.LoadRevision;
        _revision = bars.Revision;
    }
}

/// <summary>One trend signal, with its entry, stop and three targets.</summary>
public sealed class TrendSignal
{
    public required int Bar { get; init; }
    public required long Time { get; init; }
    public required SignalSide Side { get; init; }
    public required bool Strong { get; init; }
    public required long Entry { get; init; }
    public required long StopLoss { get; init; }
    public required long Target1 { get; init; }
    public required long Target2 { get; init; }
    public required long Target3 { get; init; }
    public bool IsBuy => Side == SignalSide.Buy;

    /// <summary>Consecutive targets passed — 0–3.</summary>
    public int Reached { get; internal set; }

    /// <summary>How the signal ended, or whether it is still open.</summary>
    public SignalExit Exit { get; internal set; }

    /// <summary>The price the signal closed at.</summary>
    public long ExitPrice { get; internal set; }

    /// <summary>The current Stop Loss.</summary>
    public long StopNow { get; internal set; }

    /// <summary>Nominal Target <paramref name="k"/> (1–3).</summary>
    public long Target(int k) => k switch { 1 => Target1, 2 => Target2, _ => Target3 };

    /// <summary>
    /// This is -1 while the signal has no exit bar.
    /// </summary>
    public int ExitBar { get; internal set; } = -1;
    /// <summary>
    /// Positions 0–2 hold the bar of targets 1–3, and -1 means not reached.
    /// </summary>
    public int[] ReachedBar { get; } = [-1, -1, -1];
    public long NetPoints
    {
        get
        {
            // An open signal contributes no points until it exits.
            if (Exit == SignalExit.Open)
                return 0;
            long total = 0;
            for (var k = 1; k <= Reached; k++)
                total += Move(Target(k));
            total += (3 - Reached) * Move(ExitPrice);
            // Each third of the position closes at its own price. Every reached target banks its
            // move, and the remaining thirds close at ExitPrice. For example, a buy entered at 100
            // with targets 110 and 120 reached and an exit at 95 gives (10 + 20 - 5) / 3 = 8.33,
            // which rounds to 8.
            return (long)Math.Round(total / 3.0, MidpointRounding.AwayFromZero);
        }
    }
    /// <summary>
    /// Points are signed by side, so a sell gains when the price falls.
    /// </summary>
    private long Move(long price) => IsBuy ? price - Entry : Entry - price;
}

/// <summary>The column's counts over its signals — each percent beside its own figure.</summary>
public sealed record TrendStats(int Signals, int Decided, int Target1, int Target2, int Target3, int Stopped, int Open,
    long NetPoints, int Reversed = 0)
{
    /// <summary>Percent of its own <paramref name="whole"/>, rounded; 0 when the whole is 0.</summary>
    public static int Percent(int part, int whole) => whole == 0 ? 0 : (int)Math.Round(100.0 * part / whole, MidpointRounding.AwayFromZero);
}
