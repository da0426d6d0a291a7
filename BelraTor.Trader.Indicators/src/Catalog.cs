/*
 * Builds the program's indicator catalogue. Each IndicatorDef pairs display data (id, Arabic and
 * English names, folder, parameters, outputs, levels and formula text) with a Run delegate that
 * computes the outputs. A Run gets a Calc and a first bar f and writes bars f up to c.N - 1; the
 * two marked Incremental = false refill from bar 0 instead. Runs read prices through c.O, c.H,
 * c.L, c.C and c.V, parameters by position through c.I(k) and c.P[k], scratch series through
 * c.W(k), and results through c.Out[k] in Outputs order. Shared helpers such as Adx, Rsi, Cmo and
 * Ao write fixed scratch slots, so each caller picks slot numbers that stay clear of them. All,
 * Signature and Offered are built lazily and cached, and Split with Basic decides the order in
 * which indicators are offered.
 */
namespace BelraTor.Trader.Indicators;

/// <summary>
/// The catalogue of indicators the program draws, in their folders: each one's parameters,
/// outputs, formula and calculation.
/// </summary>
public static class Catalog
{
    /// <summary>
    /// Filled on the first read of All by running the five folder iterators once, then reused.
    /// Find, Offered and Split therefore all see the same IndicatorDef instances and the same Run
    /// closures.
    /// </summary>
    private static IReadOnlyList<IndicatorDef>? _all;
    /// <summary>
    /// Backs Signature and is filled the same way, on first read, then kept.
    /// </summary>
    private static IReadOnlyList<IndicatorDef>? _signature;

    /// <summary>Colours for the outputs.</summary>
    internal const string Blue = "#4AA3EF";
    internal const string Orange = "#F5A623";
    internal const string Red = "#F0554A";
    internal const string Green = "#3DBE6B";
    internal const string Purple = "#B57EDC";
    internal const string Teal = "#19A57F";
    internal const string Grey = "#8A929B";
    internal const string Yellow = "#E8D44D";

    /// <summary>
    /// The indicators hidden from the lists that offer indicators: Chandelier Exit, Highest
    /// High, Lowest Low, ADXR, Aroon Oscillator, OsMA, APO, Coppock Curve, KST, BBI and STARC
    /// Bands. They stay in the catalogue, so Find still resolves them.
    /// </summary>
    public static readonly IReadOnlySet<string> Hidden = new HashSet<string>(StringComparer.Ordinal)
    {
        "chandelier", "highest", "lowest", "adxr", "aroonosc", "osma", "apo", "coppock", "kst",
        "bbi", "starc"
    };

    /// <summary>
    /// The built-in indicators, listed first and in this order.
    /// </summary>
    public static readonly IReadOnlyList<string> Basic = new[]
    {
        "nt_trend", "sma", "ema", "wma", "smma", "bbands", "keltner", "donchian", "envelopes",
        "ichimoku", "psar", "supertrend", "adx", "alligator", "rsi", "macd", "stoch", "cci",
        "willr", "mom", "atr", "vwap", "pivot", "fractals", "zigzag"
    };

    /// <summary>All of them, in their folders.</summary>
    public static IReadOnlyList<IndicatorDef> All => _all ??=
    [
        .. Trend(), .. Momentum(), .. Volatility(), .. Volume(), .. WilliamsAndLevels()
    ];

    /// <summary>By id, the hidden ones included; null for an id that is not in the catalogue.</summary>
    public static IndicatorDef? Find(string id)
        => All.FirstOrDefault(d => d.Id == id) ?? Signature.FirstOrDefault(d => d.Id == id);

    /// <summary>
    /// The program's own indicators.
    /// </summary>
    public static IReadOnlyList<IndicatorDef> Signature => _signature ??= new[] { BelraTorTrend.Def };

    /// <summary>The signature indicators, then the catalogue, hidden ones left out.</summary>
    public static IEnumerable<IndicatorDef> Offered
        => Signature.Concat(All).Where(d => !IsHidden(d.Id));

    /// <summary>
    /// Splits the indicators into the built-in ones, in the order of <see cref="Basic"/>, and
    /// the others, in the order they were given.
    /// </summary>
    public static (List<IndicatorDef> Builtins, List<IndicatorDef> Others)
        Split(IEnumerable<IndicatorDef> defs)
    {
        // Materialised once so that the two Where passes below do not enumerate a lazy source,
        // such as Offered, twice.
        var list = defs.ToList();
        // Sorting on the index in Basic puts built-ins in that list's order. OrderBy is stable, so
        // duplicates of one id keep their given order. Example: rsi, sma, ema come out as sma (1),
        // ema (2), rsi (14).
        var builtins = list.Where(d => IsBasic(d.Id))
                           .OrderBy(d => IdIndex(Basic, d.Id))
                           .ToList();
        // Any id not listed in Basic lands here and keeps its input order.
        var others = list.Where(d => !IsBasic(d.Id)).ToList();
        return (builtins, others);
    }

    /// <summary>
    /// Null counts as not hidden. The set uses ordinal comparison, so the case must match exactly.
    /// </summary>
    public static bool IsHidden(string? id)
        => id is not null && Hidden.Contains(id);

    /// <summary>
    /// Linear, case-sensitive search of the Basic array; null counts as not built in.
    /// </summary>
    public static bool IsBasic(string? id)
        => id is not null && Basic.Contains(id);

    /// <summary>
    /// Returns the position of id in ids, or int.MaxValue when it is absent, so an unknown id sorts
    /// after every listed one. Example against Basic: "sma" gives 1 and "zigzag" gives 24.
    /// </summary>
    internal static int IdIndex(IReadOnlyList<string> ids, string id)
    {
        for (var i = 0; i < ids.Count; i++)
            if (ids[i] == id)
                return i;

        return int.MaxValue;
    }

    /// <summary>Highest value of <paramref name="x"/> from <paramref name="from"/> to
    /// <paramref name="to"/>, both included.</summary>
    internal static double Max(double[] x, int from, int to)
    {
        // Seeds with x[from], so from must be a valid index. When to is below from, the loop does
        // not run and x[from] comes back. Parabolic SAR uses this to find the highest high since
        // its last flip.
        var max = x[from];
        for (var i = from + 1; i <= to; i++)
            max = Math.Max(max, x[i]);
        return max;
    }

    /// <summary>Lowest value of <paramref name="x"/> from <paramref name="from"/> to
    /// <paramref name="to"/>, both included.</summary>
    internal static double Min(double[] x, int from, int to)
    {
        // Mirror of Max with Math.Min, under the same index rule.
        var min = x[from];
        for (var i = from + 1; i <= to; i++)
            min = Math.Min(min, x[i]);
        return min;
    }

    /// <summary>
    /// Every group other than the four named arms, the Williams-and-levels folder included, falls
    /// to the default label.
    /// </summary>
    public static string GroupNameAr(IndicatorGroup group) => group switch
    {
        IndicatorGroup.Trend => "الاتجاه",
        IndicatorGroup.Momentum => "الزخم",
        IndicatorGroup.Volatility => "التذبذب",
        IndicatorGroup.Volume => "الحجم",
        _ => "بيل وليامز والمستويات"
    };

    /// <summary>
    /// Same mapping as GroupNameAr with English labels; the default arm again covers the remaining
    /// folder.
    /// </summary>
    public static string GroupNameEn(IndicatorGroup group) => group switch
    {
        IndicatorGroup.Trend => "Trend",
        IndicatorGroup.Momentum => "Momentum",
        IndicatorGroup.Volatility => "Volatility",
        IndicatorGroup.Volume => "Volume",
        _ => "Bill Williams and levels"
    };

    /// <summary>
    /// A whole-number parameter allowed from 1 to 1000. The id and both labels default to "period",
    /// so an indicator with several periods passes its own id and labels for each extra one.
    /// </summary>
    internal static ParamDef Period(double value, string id = "period", string ar = "الفترة",
                                    string en = "Period")
        => new(id, ar, en, value, 1, 1000, true);

    /// <summary>
    /// A real-valued parameter whose bounds come from the caller. It differs from Period only in
    /// those bounds and in the last ParamDef argument, false here and true there.
    /// </summary>
    internal static ParamDef Real(string id, string ar, string en, double value,
                                  double min, double max)
        => new(id, ar, en, value, min, max, false);

    /// <summary>
    /// A plain line output, blue unless the caller picks another colour.
    /// </summary>
    internal static OutputDef Line(string id, string color = Blue)
        => new(id, Plot.Line, color);

    // ---- trend -------------------------------------------------------------

    private static IndicatorDef Average(string id, string shortName, string ar, string en,
                                        double period, string formula, Action<Calc, int> run,
                                        string color = Orange)
        => new()
        {
            Id = id,
            Short = shortName,
            Group = IndicatorGroup.Trend,
            NameAr = ar,
            NameEn = en,
            Overlay = true,
            Params = [Period(period)],
            Outputs = [Line(shortName, color)],
            Formula = formula,
            Run = run
        };

    /// <summary>
    /// Yields the Trend folder in display order. All concatenates this folder first, so these
    /// definitions lead the catalogue.
    /// </summary>
    private static IEnumerable<IndicatorDef> Trend()
    {
        // Each Average-based entry is an overlay in the Trend folder with one Period parameter and
        // one line named after its short name. Only the default period, formula, Run and colour
        // differ.
        yield return Average("sma", "MA", "المتوسط المتحرك البسيط", "Simple Moving Average", 20,
                             "Mean of the last p closes.",
                             (c, f) => Ta.Sma(c.C, c.I(0), c.Out[0], f, c.N));

        // With the default p = 20 the weight is a = 2/21, about 0.0952, so each new close moves
        // the line a little under a tenth of the way toward it.
        yield return Average("ema", "EMA", "المتوسط المتحرك الأسي", "Exponential Moving Average", 20,
                             "a = 2/(p+1); E[0] = C[0], E = a*C + (1-a)*E[-1]; shown from bar p-1 (MT5).",
                             (c, f) =>
                             {
                                 // The average is built from bar 0 (the third argument) into
                                 // scratch W(0), seeded as the formula text states.
                                 Ta.EmaMt5(c.C, c.I(0), 0, c.W(0), f, c.N);
                                 // Copies W(0) into the output from bar p - 1 on. With p = 20 the
                                 // first shown bar is 19 and bars 0 to 18 stay empty.
                                 Ta.From(c.W(0), c.I(0) - 1, c.Out[0], f, c.N);
                             }, Purple);

        // Example with p = 3: (1*C[-2] + 2*C[-1] + 3*C) / 6, so the newest close carries half the
        // weight.
        yield return Average("wma", "WMA", "المتوسط المتحرك الموزون", "Weighted Moving Average", 20,
                             "Weights 1..p, newest heaviest.",
                             (c, f) => Ta.Wma(c.C, c.I(0), c.Out[0], f, c.N), Yellow);

        yield return Average("smma", "SMMA", "المتوسط المتحرك الممهد", "Smoothed Moving Average", 20,
                             "Wilder smoothing: alpha = 1/p, seeded with the SMA of the first p closes.",
                             (c, f) => Ta.Rma(c.C, c.I(0), c.Out[0], f, c.N), Teal);

        // DEMA cancels part of the EMA's lag by subtracting the EMA of the EMA from twice the
        // first one.
        yield return Average("dema", "DEMA", "المتوسط الأسي المزدوج", "Double EMA", 14,
                             "E1 = EMA(C) from bar 0, E2 = EMA(E1) from bar p-1 (MT5 averages); DEMA = 2*E1 - E2, shown from bar 2p-2.",
                             (c, f) =>
                             {
                                 var p = c.I(0);
                                 var n = c.N;
                                 // E1 runs over the closes from bar 0 into W(0).
                                 Ta.EmaMt5(c.C, p, 0, c.W(0), f, n);
                                 // E2 smooths E1 starting at bar p - 1, so with p = 14 it begins
                                 // at bar 13.
                                 Ta.EmaMt5(c.W(0), p, p - 1, c.W(1), f, n);
                                 // Bars before 2p - 2 stay empty: with p = 14 the first value is
                                 // at bar 26, once both averages have had p - 1 bars.
                                 Ta.Map(c.Out[0], f, n,
                                        i => i < 2 * p - 2 ? double.NaN : 2 * c.W(0)[i] - c.W(1)[i]);
                             }, Purple);

        // TEMA adds a third EMA layer so that, after the weights 3, -3 and 1, more of the lag
        // cancels.
        yield return Average("tema", "TEMA", "المتوسط الأسي الثلاثي", "Triple EMA", 14,
                             "E1 from bar 0, E2 from p-1, E3 from 2p-2 (MT5 averages); TEMA = 3*E1 - 3*E2 + E3, shown from bar 3p-3.",
                             (c, f) =>
                             {
                                 var p = c.I(0);
                                 var n = c.N;
                                 // E1 from bar 0 in W(0); W(1) and W(2) hold the next two layers.
                                 Ta.EmaMt5(c.C, p, 0, c.W(0), f, n);
                                 Ta.EmaMt5(c.W(0), p, p - 1, c.W(1), f, n);
                                 // E3 starts at bar 2p - 2, which is 26 with p = 14, because E2
                                 // only exists from bar p - 1.
                                 Ta.EmaMt5(c.W(1), p, 2 * p - 2, c.W(2), f, n);
                                 // First shown bar is 3p - 3, which is 39 with the default p = 14.
                                 Ta.Map(c.Out[0], f, n,
                                        i => i < 3 * p - 3
                                             ? double.NaN
                                             : 3 * c.W(0)[i] - 3 * c.W(1)[i] + c.W(2)[i]);
                             }, Purple);

        yield return Average("trima", "TRIMA", "المتوسط المثلثي", "Triangular Moving Average", 20,
                             "SMA(SMA(close, ceil(p/2)), floor(p/2)+1).",
                             (c, f) =>
                             {
                                 var p = c.I(0);
                                 var n = c.N;
                                 // (p + 1) / 2 is integer division and so equals ceil(p/2): p = 20
                                 // gives 10, p = 9 gives 5.
                                 Ta.Sma(c.C, (p + 1) / 2, c.W(0), f, n);
                                 // p / 2 + 1 is floor(p/2) + 1: 11 for p = 20 and 5 for p = 9. The
                                 // two lengths always add up to p + 1.
                                 Ta.Sma(c.W(0), p / 2 + 1, c.Out[0], f, n);
                             }, Green);

        yield return Average("hma", "HMA", "متوسط هَل", "Hull Moving Average", 20,
                             "WMA(2*WMA(close, p/2) - WMA(close, p), round(sqrt(p))); p/2 rounds down.",
                             (c, f) =>
                             {
                                 var p = c.I(0);
                                 var n = c.N;
                                 // Math.Max(1, ...) keeps the half-length WMA at one bar when p =
                                 // 1, where p / 2 would be 0.
                                 Ta.Wma(c.C, Math.Max(1, p / 2), c.W(0), f, n);
                                 Ta.Wma(c.C, p, c.W(1), f, n);
                                 // W(2) is the doubled half-length WMA minus the full one, the raw
                                 // Hull series before its final smoothing.
                                 Ta.Map(c.W(2), f, n, i => 2 * c.W(0)[i] - c.W(1)[i]);
                                 // The final length is round(sqrt(p)). p = 20 gives sqrt 4.47 and
                                 // so 4; p = 1 gives 1, and the Max guard keeps it at least 1.
                                 Ta.Wma(c.W(2), Math.Max(1, (int)Math.Round(Math.Sqrt(p))),
                                        c.Out[0], f, n);
                             }, Yellow);

        yield return new IndicatorDef
        {
            Id = "kama",
            Short = "KAMA",
            Group = IndicatorGroup.Trend,
            NameAr = "متوسط كوفمان التكيفي",
            NameEn = "Kaufman Adaptive Moving Average",
            Overlay = true,
            Params =
            [
                Period(10),
                Period(2, "fast", "السريع", "Fast"),
                Period(30, "slow", "البطيء", "Slow")
            ],
            Outputs = [Line("KAMA", Teal)],
            Formula = "ER = |C - C[p]| / sum(|C - C[-1]|, p) (0 when flat); sc = (ER*(2/(fast+1) - 2/(slow+1)) + 2/(slow+1))^2; KAMA = prev + sc*(C - prev), prev = C[p-1] on the first value at bar p (MT5 AMA).",
            Run = (c, f) =>
            {
                // p is the efficiency window; fast and slow below are smoothing constants, not
                // periods.
                var p = c.I(0);
                var n = c.N;
                // 2/(fast + 1): the default fast = 2 gives 0.6667.
                var fast = 2.0 / (c.I(1) + 1);
                // The default slow = 30 gives 2/31, about 0.0645.
                var slow = 2.0 / (c.I(2) + 1);
                for (var i = f; i < n; i++)
                {
                    // The efficiency ratio compares C[i] with C[i - p], so the first p bars have
                    // no value.
                    if (i < p)
                    {
                        c.Out[0][i] = double.NaN;
                        continue;
                    }

                    var sum = 0.0;
                    // Sums the p one-bar moves ending at i. Each j - 1 is at least 0 because i is
                    // at least p here.
                    for (var j = i - p + 1; j <= i; j++)
                        sum += Math.Abs(c.C[j] - c.C[j - 1]);
                    // er lies between 0 and 1: 1 when price moved straight in one direction, 0 on
                    // a flat stretch, which the zero check guards.
                    var er = sum == 0 ? 0 : Math.Abs(c.C[i] - c.C[i - p]) / sum;
                    // Squaring spreads the step widely. er = 1 gives 0.6667^2 = 0.444, er = 0
                    // gives 0.0645^2, about 0.0042, so a choppy market barely moves the line.
                    var sc = Math.Pow(er * (fast - slow) + slow, 2);
                    // The first value at bar p starts from the close at p - 1. Later bars read
                    // their own previous output, so bars must be produced in rising order, and bar
                    // f - 1 must still hold its earlier value when f is above p.
                    var prev = i == p ? c.C[p - 1] : c.Out[0][i - 1];
                    c.Out[0][i] = sc * (c.C[i] - prev) + prev;
                }
            }
        };

        yield return Average("zlema", "ZLEMA", "المتوسط الأسي بدون تأخير", "Zero Lag EMA", 20,
                             "EMA(C + (C - C[lag]), p), lag = floor((p-1)/2).",
                             (c, f) =>
                             {
                                 var p = c.I(0);
                                 var n = c.N;
                                 // Integer division gives floor((p - 1)/2): 9 for p = 20, and 0
                                 // for p = 1 or 2, where the input reduces to the close itself.
                                 var lag = (p - 1) / 2;
                                 // Bars before lag have no C[i - lag] and stay empty. The EMA then
                                 // runs over this lag-corrected series, C plus its change over lag
                                 // bars.
                                 Ta.Map(c.W(0), f, n, i => i < lag ? double.NaN : c.C[i] + (c.C[i] - c.C[i - lag]));
                                 Ta.Ema(c.W(0), p, c.Out[0], f, n);
                             }, Teal);

        yield return new IndicatorDef
        {
            Id = "alma",
            Short = "ALMA",
            Group = IndicatorGroup.Trend,
            NameAr = "متوسط أرنو لوغو",
            NameEn = "Arnaud Legoux Moving Average",
            Overlay = true,
            Params =
            [
                Period(9),
                Real("offset", "الإزاحة", "Offset", 0.85, 0, 1),
                Real("sigma", "سيغما", "Sigma", 6, 0.1, 50)
            ],
            Outputs = [Line("ALMA", Green)],
            Formula = "Gaussian weights w_k = exp(-(k - offset*(p-1))^2 / (2*(p/sigma)^2)), k = 0 oldest; sum(w*C)/sum(w).",
            Run = (c, f) =>
            {
                var p = c.I(0);
                var n = c.N;
                // m is the peak position of the Gaussian, counted from the oldest bar of the
                // window. p = 9 with offset 0.85 gives 6.8, so the weights centre near the
                // second-newest bar.
                var m = c.P[1] * (p - 1);
                // Width of the bell curve in bars: 9 / 6 = 1.5 with the defaults. A larger sigma
                // narrows it.
                var s = p / c.P[2];
                for (var i = f; i < n; i++)
                {
                    // A full window of p closes is needed, so bars before p - 1 stay empty.
                    if (i < p - 1)
                    {
                        c.Out[0][i] = double.NaN;
                        continue;
                    }

                    var sum = 0.0;
                    var norm = 0.0;
                    // k = 0 is the oldest close of the window, at index i - p + 1, and k = p - 1
                    // is the current bar.
                    for (var k = 0; k < p; k++)
                    {
                        var w = Math.Exp(-((k - m) * (k - m)) / (2 * s * s));
                        sum += w * c.C[i - p + 1 + k];
                        norm += w;
                    }

                    // m always lies between 0 and p - 1, so one k sits within half a bar of it and
                    // gets a positive weight. norm therefore stays above 0 and the result is a
                    // weighted mean of the window's closes.
                    c.Out[0][i] = sum / norm;
                }
            }
        };

        yield return Average("vwma", "VWMA", "المتوسط الموزون بالحجم", "Volume Weighted Moving Average", 20,
                             "sum(C*V, p) / sum(V, p).",
                             (c, f) =>
                             {
                                 var p = c.I(0);
                                 var n = c.N;
                                 // W(0) holds price times volume for each bar and W(1) the volume
                                 // alone; their p-bar sums in W(2) and W(3) give the ratio below.
                                 Ta.Map(c.W(0), f, n, i => c.C[i] * c.V[i]);
                                 Ta.Map(c.W(1), f, n, i => c.V[i]);
                                 Ta.Sum(c.W(0), p, c.W(2), f, n);
                                 Ta.Sum(c.W(1), p, c.W(3), f, n);
                                 // The ratio of the two rolling sums is the volume-weighted mean
                                 // close of the last p bars.
                                 Ta.Map(c.Out[0], f, n, i => Ta.Div(c.W(2)[i], c.W(3)[i]));
                             }, Blue);

        yield return new IndicatorDef
        {
            Id = "t3",
            Short = "T3",
            Group = IndicatorGroup.Trend,
            NameAr = "متوسط تيلسون T3",
            NameEn = "Tillson T3",
            Overlay = true,
            Params =
            [
                Period(5),
                Real("vfactor", "معامل الحجم", "Volume factor", 0.7, 0, 1)
            ],
            Outputs = [Line("T3", Orange)],
            Formula = "Six chained EMAs e1..e6; T3 = c1*e6 + c2*e5 + c3*e4 + c4*e3 with c1 = -v^3, c2 = 3v^2 + 3v^3, c3 = -6v^2 - 3v - 3v^3, c4 = 1 + 3v + v^3 + 3v^2.",
            Run = (c, f) =>
            {
                var p = c.I(0);
                var n = c.N;
                // v is the volume factor; 0 reduces T3 to the third EMA alone, because c4 becomes
                // 1 and the other coefficients 0.
                var v = c.P[1];
                // e1 in W(0); the loop below chains e2..e6 into W(1)..W(5), each the EMA of the
                // one before.
                Ta.Ema(c.C, p, c.W(0), f, n);

                for (var i = 1; i < 6; i++)
                    Ta.Ema(c.W(i - 1), p, c.W(i), f, n);

                // The four coefficients always sum to 1, so a constant input comes out unchanged.
                // With v = 0.7 they are -0.343, 2.499, -6.069 and 4.913.
                var c1 = -v * v * v;
                var c2 = 3 * v * v + 3 * v * v * v;
                var c3 = -6 * v * v - 3 * v - 3 * v * v * v;
                var c4 = 1 + 3 * v + v * v * v + 3 * v * v;
                // W(5)..W(2) are e6..e3, matching the formula's c1*e6 + c2*e5 + c3*e4 + c4*e3.
                Ta.Map(c.Out[0], f, n,
                       i => c1 * c.W(5)[i] + c2 * c.W(4)[i] + c3 * c.W(3)[i] + c4 * c.W(2)[i]);
            }
        };

        // For each bar from p - 1 on, Regression fits the last p closes, and its b is taken as the
        // formula's end point of that line.
        yield return Average("lsma", "LSMA", "متوسط الانحدار الخطي", "Least Squares Moving Average", 25,
                             "End point of the least-squares line through the last p closes.",
                             (c, f) => Ta.Map(c.Out[0], f, c.N, i => i < c.I(0) - 1 ? double.NaN : Ta.Regression(c.C, i, c.I(0)).b), Green);

        // Built by its own method; the id "bbi" is in Hidden, so it stays out of the offered lists
        // but Find still resolves it.
        yield return Catalog.Bbi();

        yield return Average("mcginley", "MD", "مؤشر ماكغينلي الديناميكي", "McGinley Dynamic", 14,
                             "MD[p-1] = SMA(C, p); MD = MD[-1] + (C - MD[-1]) / (p * (C / MD[-1])^4).",
                             (c, f) =>
                             {
                                 var p = c.I(0);
                                 // The seed SMA goes to W(0); only its value at bar p - 1 is used.
                                 Ta.Sma(c.C, p, c.W(0), f, c.N);
                                 Ta.Map(c.Out[0], f, c.N, i =>
                                 {
                                     // Nothing before bar p - 1, and the seed at p - 1 itself.
                                     if (i < p - 1) return double.NaN;
                                     if (i == p - 1) return c.W(0)[i];
                                     // Each later bar reads the output it produced for the bar
                                     // before, so bars have to be filled in rising order.
                                     var prev = c.Out[0][i - 1];
                                     var ratio = c.C[i] / prev;
                                     // The fourth power slows the line when price runs away from
                                     // it. Example: prev = 100, C = 102, p = 14: ratio 1.02,
                                     // ratio^4 = 1.0824, step = 2 / 15.15 = 0.132, giving 100.132.
                                     return prev + (c.C[i] - prev) / (p * (ratio * ratio * ratio * ratio));
                                 });
                             }, Teal);

        yield return new IndicatorDef
        {
            Id = "vidya",
            Short = "VIDYA",
            Group = IndicatorGroup.Trend,
            NameAr = "المتوسط المتغير VIDYA",
            NameEn = "Variable Index Dynamic Average",
            Overlay = true,
            Params =
            [
                Period(12),
                Period(9, "cmo", "فترة CMO", "CMO period")
            ],
            Outputs = [Line("VIDYA", Purple)],
            Formula = "k = |sum(up) - sum(down)| / (sum(up) + sum(down)) over q changes (0 when flat), a = 2/(p+1); from bar p+q-1: VIDYA = a*k*C + (1 - a*k)*prev, prev = C[p+q-2] the first time (MT5).",
            Run = (c, f) =>
            {
                var p = c.I(0);
                var q = c.I(1);
                var n = c.N;
                // The first value needs p + q - 1 bars: 20 with the defaults p = 12 and q = 9.
                var begin = p + q - 1;
                // Base EMA weight 2/(p + 1), 2/13 = 0.154 with p = 12. It is scaled by k below, so
                // a directionless market slows the line.
                var al = 2.0 / (p + 1);
                for (var i = f; i < n; i++)
                {
                    if (i < begin)
                    {
                        c.Out[0][i] = double.NaN;
                        continue;
                    }

                    var up = 0.0;
                    var dn = 0.0;
                    // Sums the last q one-bar moves into gains and losses. i - j - 1 stays at
                    // least 0 because i is at least p + q - 1.
                    for (var j = 0; j < q; j++)
                    {
                        var d = c.C[i - j] - c.C[i - j - 1];
                        if (d > 0)
                            up += d;
                        else
                            dn -= d;
                    }

                    // k is the absolute Chande momentum scaled to 0..1. Equal gains and losses
                    // give 0, which freezes the line at its previous value.
                    var k = up + dn == 0 ? 0 : Math.Abs((up - dn) / (up + dn));
                    // The first value starts from the close just before begin; after that the line
                    // feeds on its own previous output.
                    var prev = i == begin ? c.C[begin - 1] : c.Out[0][i - 1];
                    c.Out[0][i] = c.C[i] * al * k + prev * (1 - al * k);
                }
            }
        };

        yield return new IndicatorDef
        {
            Id = "bbands",
            Short = "Bands",
            Group = IndicatorGroup.Trend,
            NameAr = "بولنجر باندز",
            NameEn = "Bollinger Bands",
            Overlay = true,
            Params =
            [
                Period(20),
                Real("deviation", "الانحراف", "Deviations", 2, 0.1, 10)
            ],
            Outputs = [Line("Middle", Blue), Line("Upper", Blue), Line("Lower", Blue)],
            Formula = "Middle = SMA(C, p); Upper/Lower = Middle ± k * population standard deviation of the same p closes.",
            Run = (c, f) =>
            {
                var p = c.I(0);
                var n = c.N;
                // The middle band is the p-bar SMA of the closes, written straight into Out[0].
                Ta.Sma(c.C, p, c.Out[0], f, n);
                // Population standard deviation of the same window, in scratch W(0).
                Ta.StdDev(c.C, p, c.W(0), f, n);
                // Upper and lower bands offset the middle by deviations times sigma. With 2 and a
                // sigma of 1.5 they sit 3 above and below the middle.
                Ta.Map(c.Out[1], f, n, i => c.Out[0][i] + c.P[1] * c.W(0)[i]);
                Ta.Map(c.Out[2], f, n, i => c.Out[0][i] - c.P[1] * c.W(0)[i]);
            }
        };

        yield return new IndicatorDef
        {
            Id = "keltner",
            Short = "Keltner",
            Group = IndicatorGroup.Trend,
            NameAr = "قنوات كيلتنر",
            NameEn = "Keltner Channels",
            Overlay = true,
            Params =
            [
                Period(20),
                Real("multiplier", "المضاعف", "Multiplier", 2, 0.1, 10),
                Period(10, "atr", "فترة ATR", "ATR period")
            ],
            Outputs = [Line("Middle", Teal), Line("Upper", Teal), Line("Lower", Teal)],
            Formula = "Middle = EMA(C, p); Upper/Lower = Middle ± m * ATR(a) (Wilder).",
            Run = (c, f) =>
            {
                var n = c.N;
                // Middle line: EMA of the closes with the first parameter's period.
                Ta.Ema(c.C, c.I(0), c.Out[0], f, n);
                // Ta.Atr gets two scratch series; the ATR itself is read back from W(1). The ATR
                // period is parameter 2, not the middle line's period.
                Ta.Atr(c, c.I(2), c.W(0), c.W(1), f);
                // Bands sit multiplier times ATR around the middle: 2 and an ATR of 1.2 put them
                // 2.4 away.
                Ta.Map(c.Out[1], f, n, i => c.Out[0][i] + c.P[1] * c.W(1)[i]);
                Ta.Map(c.Out[2], f, n, i => c.Out[0][i] - c.P[1] * c.W(1)[i]);
            }
        };

        yield return new IndicatorDef
        {
            Id = "donchian",
            Short = "Donchian",
            Group = IndicatorGroup.Trend,
            NameAr = "قنوات دونشيان",
            NameEn = "Donchian Channels",
            Overlay = true,
            Params = [Period(20)],
            Outputs = [Line("Upper", Green), Line("Middle", Grey), Line("Lower", Red)],
            Formula = "Upper = highest high of p bars, Lower = lowest low, Middle = (Upper + Lower)/2.",
            Run = (c, f) =>
            {
                var p = c.I(0);
                var n = c.N;
                // Outputs run Upper, Middle, Lower, so the highest high goes to Out[0] and the
                // lowest low to Out[2].
                Ta.Highest(c.H, p, c.Out[0], f, n);
                Ta.Lowest(c.L, p, c.Out[2], f, n);
                // The middle is computed last because it reads both finished channel lines.
                Ta.Map(c.Out[1], f, n, i => (c.Out[0][i] + c.Out[2][i]) / 2);
            }
        };

        yield return new IndicatorDef
        {
            Id = "envelopes",
            Short = "Env",
            Group = IndicatorGroup.Trend,
            NameAr = "الأغلفة",
            NameEn = "Envelopes",
            Overlay = true,
            Params =
            [
                Period(20),
                Real("percent", "النسبة %", "Percent", 0.1, 0.001, 50)
            ],
            Outputs = [Line("Upper", Blue), Line("Lower", Red)],
            Formula = "SMA(C, p) * (1 ± percent/100).",
            Run = (c, f) =>
            {
                var n = c.N;
                Ta.Sma(c.C, c.I(0), c.W(0), f, n);
                // percent is in percent units: the default 0.1 multiplies the SMA by 1.001 and
                // 0.999.
                Ta.Map(c.Out[0], f, n, i => c.W(0)[i] * (1 + c.P[1] / 100));
                Ta.Map(c.Out[1], f, n, i => c.W(0)[i] * (1 - c.P[1] / 100));
            }
        };

        yield return new IndicatorDef
        {
            Id = "psar",
            Short = "SAR",
            Group = IndicatorGroup.Trend,
            NameAr = "البارابوليك سار",
            NameEn = "Parabolic SAR",
            Overlay = true,
            Params =
            [
                Real("step", "الخطوة", "Step", 0.02, 0.001, 1),
                Real("maximum", "الحد الأعلى", "Maximum", 0.2, 0.01, 1)
            ],
            Outputs = [new OutputDef("SAR", Plot.Dots, Yellow)],
            Formula = "As MT5: starts falling with SAR[0] = H[0] and SAR[1] = the highest high so far, EP = L[1], AF = step. A bar that crosses SAR flips the trend; SAR becomes the extreme since the last flip, EP that bar's high (low), AF = step. A new extreme adds step to AF up to the maximum. Next SAR = SAR + AF*(EP - SAR), kept beyond the last two lows (highs).",
            Incremental = false,
            Run = (c, f) =>
            {
                // Acceleration step and its cap, read as real parameters 0 and 1.
                var step = c.P[0];
                var max = c.P[1];
                var n = c.N;
                // sar is the output itself; W(1) and W(2) keep per-bar state between loop steps.
                var sar = c.Out[0];
                var hh = c.W(1); // the extreme point
                // The acceleration factor for each bar.
                var afs = c.W(2);
                // Clears every bar, not just those from f, because the whole series is recomputed
                // from bar 0 each time.
                Array.Fill(sar, double.NaN, 0, n);
                // With fewer than three bars there is nothing to seed, so all of them stay empty.
                if (n < 3)
                    return;

                // Starts falling.
                var down = false;
                // Starting the window at 0 lets the first flip take its extreme from the first bar
                // on.
                var lp = 0; // the bar of the last flip
                // With down false the SAR sits above the bars, so the seed is bar 0's high.
                sar[0] = c.H[0];
                // Bar 1's SAR is the higher of the first two highs.
                sar[1] = Max(c.H, 0, 1);
                // The extreme point starts at bar 1's low, the low end of a falling trend.
                hh[0] = hh[1] = c.L[1];
                afs[0] = afs[1] = step;
                // Each step settles bar i and writes the SAR for bar i + 1, so the loop stops one
                // bar early and the last SAR comes from bar n - 2.
                for (var i = 1; i < n - 1; i++)
                {
                    double psar;
                    // With down false a high above the SAR breaks it; with down true a low under
                    // the SAR does.
                    if (down ? sar[i] > c.L[i] : sar[i] < c.H[i])
                    {
                        down = !down;
                        // After a flip the SAR jumps to the opposite extreme since the last flip:
                        // the lowest low when down becomes true, the highest high when it becomes
                        // false.
                        sar[i] = down ? Min(c.L, lp, i) : Max(c.H, lp, i);
                        // The new extreme point is the flip bar's own high or low on the side the
                        // trend now runs.
                        hh[i] = down ? c.H[i] : c.L[i];
                        afs[i] = step;
                        lp = i;
                    }
                    else
                    {
                        // A bar that extends the extreme point raises the acceleration by one
                        // step.
                        if (down ? c.H[i] > hh[i - 1] : c.L[i] < hh[i - 1])
                        {
                            hh[i] = down ? c.H[i] : c.L[i];
                            // Capped at the maximum: with step 0.02 and maximum 0.2, nine new
                            // extremes take AF from 0.02 to 0.2, and later ones leave it there.
                            afs[i] = Math.Min(afs[i - 1] + step, max);
                        }
                        else
                        {
                            // No new extreme: the extreme point and AF carry over unchanged.
                            hh[i] = hh[i - 1];
                            afs[i] = afs[i - 1];
                        }
                    }

                    // The SAR moves a fraction AF of the gap toward the extreme point. Example:
                    // SAR 100, EP 110, AF 0.04 gives 100.4.
                    psar = sar[i] + afs[i] * (hh[i] - sar[i]);
                    // The next SAR may not enter the last two bars' range. With down true it is
                    // held at or below both lows; with down false at or above both highs.
                    sar[i + 1] = down
                                     ? psar > c.L[i] || psar > c.L[i - 1]
                                           ? Math.Min(c.L[i], c.L[i - 1])
                                           : psar
                                     : psar < c.H[i] || psar < c.H[i - 1]
                                         ? Math.Max(c.H[i], c.H[i - 1])
                                         : psar;
                }
            }
        };

        yield return new IndicatorDef
        {
            Id = "ichimoku",
            Short = "Ichimoku",
            Group = IndicatorGroup.Trend,
            NameAr = "إيشيموكو",
            NameEn = "Ichimoku Kinko Hyo",
            Overlay = true,
            Params =
            [
                Period(9, "tenkan", "تنكان", "Tenkan"),
                Period(26, "kijun", "كيجن", "Kijun"),
                Period(52, "senkou", "سينكو B", "Senkou B")
            ],
            Outputs =
            [
                Line("Tenkan", Red),
                Line("Kijun", Blue),
                new OutputDef("SpanA", Plot.Line, Green, p => (int)Math.Round(p[1])),
                new OutputDef("SpanB", Plot.Line, Red, p => (int)Math.Round(p[1])),
                new OutputDef("Chikou", Plot.Line, Grey, p => -(int)Math.Round(p[1]))
            ],
            Formula = "Tenkan/Kijun = (highest high + lowest low)/2 over 9/26; Span A = (Tenkan + Kijun)/2 and Span B = midpoint over 52, both drawn 26 bars ahead; Chikou = close drawn 26 bars back.",
            Run = (c, f) =>
            {
                var n = c.N;
                // Tenkan: midpoint over the first period, 9 by default.
                Midpoint(c, c.I(0), c.Out[0], f);
                // Kijun: midpoint over the second period, 26 by default.
                Midpoint(c, c.I(1), c.Out[1], f);
                // Span A is the mean of Tenkan and Kijun on the same bar. The fourth OutputDef
                // argument maps the parameters to a draw shift: Kijun 26 gives +26 here, and -26
                // for Chikou.
                Ta.Map(c.Out[2], f, n, i => (c.Out[0][i] + c.Out[1][i]) / 2);
                // Span B is the midpoint over the third period, 52 by default, drawn with the same
                // forward shift as Span A.
                Midpoint(c, c.I(2), c.Out[3], f);
                // Chikou is just the close; only its negative draw shift moves it back.
                Ta.Map(c.Out[4], f, n, i => c.C[i]);
            }
        };

        yield return new IndicatorDef
        {
            Id = "supertrend",
            Short = "SuperTrend",
            Group = IndicatorGroup.Trend,
            NameAr = "سوبر ترند",
            NameEn = "SuperTrend",
            Overlay = true,
            Params =
            [
                Period(10),
                Real("multiplier", "المضاعف", "Multiplier", 3, 0.1, 20)
            ],
            Outputs = [Line("Up", Green), Line("Down", Red)],
            Formula = "Bands = (H+L)/2 ± m*ATR(p); the lower band only rises and the upper only falls while price stays beyond them; trend flips when the close crosses the active band. Up shows the lower band in an up trend, Down the upper band in a down trend.",
            Run = (c, f) =>
            {
                var n = c.N;
                var m = c.P[1];
                // ATR over the period into W(1), with W(0) as the helper's scratch.
                Ta.Atr(c, c.I(0), c.W(0), c.W(1), f);
                // W(2) upper band, W(3) lower band, W(4) trend (1 up, -1 down) per bar.
                for (var i = f; i < n; i++)
                {
                    var atr = c.W(1)[i];
                    // No ATR yet: the bands, the trend and both outputs stay empty for this bar.
                    if (double.IsNaN(atr))
                    {
                        c.W(2)[i] = c.W(3)[i] = c.W(4)[i] = c.Out[0][i] = c.Out[1][i] = double.NaN;
                        continue;
                    }

                    // Raw bands sit multiplier times ATR above and below the bar's midpoint.
                    var mid = (c.H[i] + c.L[i]) / 2;
                    var up = mid + m * atr;
                    var dn = mid - m * atr;
                    // The first bar with an ATR has no previous bands to ratchet against.
                    var first = i == 0 || double.IsNaN(c.W(1)[i - 1]);
                    if (!first)
                    {
                        // The upper band keeps its previous value unless the new one is lower or
                        // the previous close broke above it. Example: previous upper 110, new 112,
                        // previous close 105, so it stays at 110.
                        if (!(up < c.W(2)[i - 1]) && !(c.C[i - 1] > c.W(2)[i - 1]))
                            up = c.W(2)[i - 1];
                        // The lower band mirrors this: it keeps its previous value unless the new
                        // one is higher or the previous close fell under it.
                        if (!(dn > c.W(3)[i - 1]) && !(c.C[i - 1] < c.W(3)[i - 1]))
                            dn = c.W(3)[i - 1];
                    }

                    // The first trend comes from the close against the midpoint; later bars
                    // inherit the previous bar's trend.
                    var trend = first ? (c.C[i] >= mid ? 1.0 : -1.0) : c.W(4)[i - 1];
                    // An up trend turns down when the close falls under the previous lower band; a
                    // down trend turns up when it rises above the previous upper band.
                    if (!first && trend > 0 && c.C[i] < c.W(3)[i - 1])
                        trend = -1;
                    else if (!first && trend < 0 && c.C[i] > c.W(2)[i - 1])
                        trend = 1;

                    // The ratcheted bands and the trend are stored so that the next bar can read
                    // them.
                    c.W(2)[i] = up;
                    c.W(3)[i] = dn;
                    c.W(4)[i] = trend;
                    // Only the active side is drawn: Up carries the lower band in an up trend and
                    // Down the upper band in a down trend, and the other output is empty.
                    c.Out[0][i] = trend > 0 ? dn : double.NaN;
                    c.Out[1][i] = trend < 0 ? up : double.NaN;
                }
            }
        };

        yield return new IndicatorDef
        {
            Id = "chandelier",
            Short = "Chandelier",
            Group = IndicatorGroup.Trend,
            NameAr = "مخرج الثريا",
            NameEn = "Chandelier Exit",
            Overlay = true,
            Params =
            [
                Period(22),
                Real("multiplier", "المضاعف", "Multiplier", 3, 0.1, 20)
            ],
            Outputs = [Line("Long", Green), Line("Short", Red)],
            Formula = "Long = highest high(p) - m*ATR(p); Short = lowest low(p) + m*ATR(p).",
            Run = (c, f) =>
            {
                var p = c.I(0);
                var n = c.N;
                // ATR and both extremes use the same period; the ATR lands in W(1).
                Ta.Atr(c, p, c.W(0), c.W(1), f);
                Ta.Highest(c.H, p, c.W(2), f, n);
                Ta.Lowest(c.L, p, c.W(3), f, n);
                // Long stop: multiplier times ATR under the highest high. Short stop: the same
                // distance over the lowest low.
                Ta.Map(c.Out[0], f, n, i => c.W(2)[i] - c.P[1] * c.W(1)[i]);
                Ta.Map(c.Out[1], f, n, i => c.W(3)[i] + c.P[1] * c.W(1)[i]);
            }
        };

        // Price entries take no parameters; the lambda maps one bar to one value in a grey line.
        yield return Price("median", "Median", "السعر الوسيط", "Median Price",
                           "(H + L) / 2.",
                           (c, i) => (c.H[i] + c.L[i]) / 2);

        yield return Price("typical", "Typical", "السعر النموذجي", "Typical Price",
                           "(H + L + C) / 3.",
                           (c, i) => (c.H[i] + c.L[i] + c.C[i]) / 3);

        yield return Price("weighted", "Weighted", "الإغلاق الموزون", "Weighted Close",
                           "(H + L + 2C) / 4.",
                           (c, i) => (c.H[i] + c.L[i] + 2 * c.C[i]) / 4);

        // Hidden entry, reachable through Find only.
        yield return new IndicatorDef
        {
            Id = "highest",
            Short = "HH",
            Group = IndicatorGroup.Trend,
            NameAr = "أعلى سعر",
            NameEn = "Highest High",
            Overlay = true,
            Params = [Period(20)],
            Outputs = [Line("HH", Green)],
            Formula = "Highest high of the last p bars.",
            Run = (c, f) => Ta.Highest(c.H, c.I(0), c.Out[0], f, c.N)
        };

        yield return new IndicatorDef
        {
            Id = "lowest",
            Short = "LL",
            Group = IndicatorGroup.Trend,
            NameAr = "أدنى سعر",
            NameEn = "Lowest Low",
            Overlay = true,
            Params = [Period(20)],
            Outputs = [Line("LL", Red)],
            Formula = "Lowest low of the last p bars.",
            Run = (c, f) => Ta.Lowest(c.L, c.I(0), c.Out[0], f, c.N)
        };

        // This variant smooths with an EMA from zero, unlike the Wilder-smoothed Adx helper used
        // by ADXR.
        yield return new IndicatorDef
        {
            Id = "adx",
            Short = "ADX",
            Group = IndicatorGroup.Trend,
            NameAr = "متوسط الاتجاه الاتجاهي ADX",
            NameEn = "Average Directional Index",
            Params = [Period(14)],
            Outputs =
            [
                Line("ADX", Teal),
                Line("+DI", Green),
                Line("-DI", Red)
            ],
            Levels = [25],
            Formula = "As MT5: +DM = H - H[-1], -DM = L[-1] - L (negative ones 0, the smaller of the two 0, both 0 when equal); +D = 100*(+DM)/TR (0 when TR is 0); +DI = EMA(+D, p) from 0 at bar 0 (a = 2/(p+1)), -DI likewise; DX = 100*|+DI - -DI|/(+DI + -DI) (0 when that is 0); ADX = EMA(DX, p) from 0. +DI, -DI shown from bar p, ADX from 2p.",
            Run = (c, f) =>
            {
                var p = c.I(0);
                var n = c.N;
                // EMA weight 2/(p + 1): 2/15 = 0.133 with p = 14.
                var le = 2.0 / (p + 1);
                // W(0), W(1) and W(2) keep the smoothed +DI, -DI and ADX across bars, so a later
                // run from f reads bar f - 1 from them.
                var sdmp = c.W(0);
                var sdmm = c.W(1);
                var sdi = c.W(2);
                for (var i = f; i < n; i++)
                {
                    if (i == 0)
                    {
                        // All three start at 0 on bar 0, which is why the first p bars are hidden
                        // below.
                        sdmp[0] = sdmm[0] = sdi[0] = 0;
                    }
                    else
                    {
                        // Raw moves: a higher high is +DM, a lower low is -DM, and a negative move
                        // counts as 0.
                        var dmp = Math.Max(0, c.H[i] - c.H[i - 1]);
                        var dmm = Math.Max(0, c.L[i - 1] - c.L[i]);
                        // Only the larger move survives, and a tie zeroes both. Example: the high
                        // rises 2 and the low falls 1, so +DM = 2 and -DM = 0.
                        if (dmp > dmm)
                            dmm = 0;
                        else if (dmp < dmm)
                            dmp = 0;
                        else
                            dmp = dmm = 0;

                        // True range: the widest of the bar's own span and its gaps to the
                        // previous close.
                        var tr = Math.Max(Math.Max(Math.Abs(c.H[i] - c.L[i]), Math.Abs(c.H[i] - c.C[i - 1])), Math.Abs(c.L[i] - c.C[i - 1]));
                        // A zero true range yields 0 rather than a division by zero.
                        var pdi = tr == 0 ? 0 : 100 * dmp / tr;
                        var mdi = tr == 0 ? 0 : 100 * dmm / tr;
                        sdmp[i] = pdi * le + sdmp[i - 1] * (1 - le);
                        sdmm[i] = mdi * le + sdmm[i - 1] * (1 - le);
                        var s = sdmp[i] + sdmm[i];
                        // DX is 100 times the spread of the two lines over their sum, 0 when both
                        // are 0.
                        var dx = s == 0 ? 0 : 100 * Math.Abs((sdmp[i] - sdmm[i]) / s);
                        sdi[i] = dx * le + sdi[i - 1] * (1 - le);
                    }

                    // The lines need time to climb from their zero seed: ADX shows from bar 2p (28
                    // with p = 14), +DI and -DI from bar p.
                    c.Out[0][i] = i < 2 * p ? double.NaN : sdi[i];
                    c.Out[1][i] = i < p ? double.NaN : sdmp[i];
                    c.Out[2][i] = i < p ? double.NaN : sdmm[i];
                }
            }
        };

        yield return new IndicatorDef
        {
            Id = "adxr",
            Short = "ADXR",
            Group = IndicatorGroup.Trend,
            NameAr = "تقييم المتوسط الاتجاهي ADXR",
            NameEn = "Average Directional Movement Rating",
            Params = [Period(14)],
            Outputs = [Line("ADXR", Orange)],
            Levels = [25],
            Formula = "(ADX + ADX[p]) / 2.",
            Run = (c, f) =>
            {
                var p = c.I(0);
                // Adx uses scratch W(0)..W(6), so ADXR hands it W(10)..W(12) for the three lines
                // and the ADX stays clear of that scratch.
                Adx(c, p, f, c.W(10), c.W(11), c.W(12));
                // Averages the ADX with its value p bars back. Bars where either side is still
                // empty come out empty.
                Ta.Map(c.Out[0], f, c.N,
                       i => i < p ? double.NaN : (c.W(10)[i] + c.W(10)[i - p]) / 2);
            }
        };

        yield return new IndicatorDef
        {
            Id = "aroon",
            Short = "Aroon",
            Group = IndicatorGroup.Trend,
            NameAr = "آرون",
            NameEn = "Aroon",
            Params = [Period(25)],
            Outputs = [Line("Up", Green), Line("Down", Red)],
            Range = (0, 100),
            Levels = [30, 70],
            Formula = "Up = 100*(p - bars since the highest high of p+1 bars)/p; Down likewise with the lowest low.",
            Run = (c, f) =>
            {
                var p = c.I(0);
                // Per the formula, a high on the current bar gives Up = 100 and one p bars back
                // gives 0; bars before p lack a full window and stay empty.
                Ta.Map(c.Out[0], f, c.N,
                       i => i < p ? double.NaN : 100.0 * (p - Ta.BarsSince(c.H, i, p, true)) / p);
                Ta.Map(c.Out[1], f, c.N,
                       i => i < p ? double.NaN : 100.0 * (p - Ta.BarsSince(c.L, i, p, false)) / p);
            }
        };

        yield return new IndicatorDef
        {
            Id = "aroonosc",
            Short = "AroonOsc",
            Group = IndicatorGroup.Trend,
            NameAr = "مذبذب آرون",
            NameEn = "Aroon Oscillator",
            Params = [Period(25)],
            Outputs = [new OutputDef("Osc", Plot.Histogram, Teal)],
            Range = (-100, 100),
            Levels = [0],
            Formula = "Aroon Up - Aroon Down.",
            Run = (c, f) =>
            {
                var p = c.I(0);
                // Aroon Up minus Down reduces to 100*(barsSinceLow - barsSinceHigh)/p, so one
                // difference replaces two full lines.
                Ta.Map(c.Out[0], f, c.N,
                       i => i < p
                                ? double.NaN
                                : 100.0 * (Ta.BarsSince(c.L, i, p, false) - Ta.BarsSince(c.H, i, p, true)) / p);
            }
        };

        yield return new IndicatorDef
        {
            Id = "vortex",
            Short = "Vortex",
            Group = IndicatorGroup.Trend,
            NameAr = "فورتكس",
            NameEn = "Vortex Indicator",
            Params = [Period(14)],
            Outputs = [Line("VI+", Green), Line("VI-", Red)],
            Levels = [1],
            Formula = "VM+ = |H - L[-1]|, VM- = |L - H[-1]|; VI± = sum(VM±, p) / sum(TR, p).",
            Run = (c, f) =>
            {
                var p = c.I(0);
                var n = c.N;
                // Each bar's VM+ / VM- alone (NaN on bar 0, where there is no previous bar),
                // and its true range.
                Ta.Map(c.W(0), f, n, i => i == 0 ? double.NaN : Math.Abs(c.H[i] - c.L[i - 1]));
                Ta.Map(c.W(1), f, n, i => i == 0 ? double.NaN : Math.Abs(c.L[i] - c.H[i - 1]));
                // The true range of each bar, the divisor for both VI lines.
                Ta.TrueRange(c, c.W(2), f);
                // W(3), W(4) and W(5) hold the p-bar sums of VM+, VM- and TR.
                Ta.Sum(c.W(0), p, c.W(3), f, n);
                Ta.Sum(c.W(1), p, c.W(4), f, n);
                Ta.Sum(c.W(2), p, c.W(5), f, n);
                // Both lines share the summed true range as denominator, so their ratio to each
                // other is the ratio of the two movement sums.
                Ta.Map(c.Out[0], f, n, i => Ta.Div(c.W(3)[i], c.W(5)[i]));
                Ta.Map(c.Out[1], f, n, i => Ta.Div(c.W(4)[i], c.W(5)[i]));
            }
        };

        // Pane builds a separate-pane indicator; this one takes Regression's m, the per-bar slope
        // of the fitted line, and sets a zero level.
        yield return Pane("linregslope", "Slope", IndicatorGroup.Trend, "ميل الانحدار الخطي", "Linear Regression Slope",
                          [Period(14)], [Line("Slope", Teal)],
                          "Slope of the least-squares line through the last p closes, per bar.",
                          (c, f) => Ta.Map(c.Out[0], f, c.N, i => i < c.I(0) - 1 ? double.NaN : Ta.Regression(c.C, i, c.I(0)).m),
                          [0]);

        // Regression's r2 lies between 0 and 1, which fixes the pane's range; bars before p - 1
        // are empty.
        yield return Pane("rsquared", "R²", IndicatorGroup.Trend, "معامل التحديد R²", "R-Squared",
                          [Period(14)], [Line("R2", Purple)],
                          "Square of the correlation between bar number and close over p bars.",
                          (c, f) => Ta.Map(c.Out[0], f, c.N, i => i < c.I(0) - 1 ? double.NaN : Ta.Regression(c.C, i, c.I(0)).r2),
                          range: (0, 1));

        yield return new IndicatorDef
        {
            Id = "massindex",
            Short = "Mass",
            Group = IndicatorGroup.Trend,
            NameAr = "مؤشر الكتلة",
            NameEn = "Mass Index",
            Params = [Period(9, "ema", "فترة EMA الأولى", "First EMA period"),
                      Period(9, "ema2", "فترة EMA الثانية", "Second EMA period"),
                      Period(25, "sum", "فترة الجمع", "Sum period")],
            Outputs = [Line("Mass", Orange)],
            Levels = [27, 26.5],
            Formula = "As MT5: E1 = EMA(H - L, e1), E2 = EMA(E1, e2), both from 0 at bar 0 (a = 2/(p+1)); Mass = sum(E1/E2, s) (a 0 E2 adds 0), from bar e1+e2+s-3.",
            Run = (c, f) =>
            {
                // e1 and e2 are the two EMA lengths and s the count of ratios summed.
                var e1 = c.I(0);
                var e2 = c.I(1);
                var s = c.I(2);
                var n = c.N;
                // The first value needs e1 + e2 + s - 3 bars: 40 with the defaults 9, 9 and 25.
                var begin = e1 + e2 + s - 3;
                // 2/(9 + 1) = 0.2 for both defaults.
                var a1 = 2.0 / (e1 + 1);
                var a2 = 2.0 / (e2 + 1);
                var range = c.W(0);
                var smooth = c.W(1);
                for (var i = f; i < n; i++)
                {
                    // Both EMAs start at 0 on bar 0 rather than at the bar's range, as the formula
                    // states. This is why the first values are held back until begin.
                    range[i] = i == 0 ? 0 : (c.H[i] - c.L[i]) * a1 + range[i - 1] * (1 - a1);
                    smooth[i] = i == 0 ? 0 : range[i] * a2 + smooth[i - 1] * (1 - a2);
                    if (i < begin)
                        c.Out[0][i] = double.NaN;
                    else
                    {
                        var sum = 0.0;
                        for (var j = 0; j < s; j++)
                            sum += smooth[i - j] == 0 ? 0 : range[i - j] / smooth[i - j];
                        c.Out[0][i] = sum;
                    }
                }
            }
        };

        yield return new IndicatorDef
        {
            Id = "qstick",
            Short = "QStick",
            Group = IndicatorGroup.Trend,
            NameAr = "كيو ستيك",
            NameEn = "QStick",
            Params = [Period(8)],
            Outputs = [new OutputDef("QStick", Plot.Histogram, Teal)],
            Levels = [0],
            Formula = "SMA(C - O, p).",
            Run = (c, f) =>
            {
                // The body of each candle, close minus open, in W(0); the output is its SMA.
                Ta.Map(c.W(0), f, c.N, i => c.C[i] - c.O[i]);
                Ta.Sma(c.W(0), c.I(0), c.Out[0], f, c.N);
            }
        };

        yield return new IndicatorDef
        {
            Id = "chop",
            Short = "CHOP",
            Group = IndicatorGroup.Trend,
            NameAr = "مؤشر التذبذب العرضي",
            NameEn = "Choppiness Index",
            Params = [Period(14)],
            Outputs = [Line("CHOP", Orange)],
            Range = (0, 100),
            Levels = [38.2, 61.8],
            Formula = "100 * log10(sum(TR, p) / (highest high - lowest low)) / log10(p).",
            Run = (c, f) =>
            {
                var p = c.I(0);
                var n = c.N;
                // True ranges into W(0), their p-bar sum into W(1), and the extremes into W(2) and
                // W(3).
                Ta.TrueRange(c, c.W(0), f);
                Ta.Sum(c.W(0), p, c.W(1), f, n);
                Ta.Highest(c.H, p, c.W(2), f, n);
                Ta.Lowest(c.L, p, c.W(3), f, n);
                // With p of 1 or less, log10(p) is 0 or undefined, so the whole output is empty.
                // With p = 14 the divisor is log10 14, about 1.146.
                Ta.Map(c.Out[0], f, n,
                       i => p <= 1
                                ? double.NaN
                                : 100.0 * Math.Log10(Ta.Div(c.W(1)[i], c.W(2)[i] - c.W(3)[i])) /
                                  Math.Log10(p));
            }
        };

        yield return new IndicatorDef
        {
            Id = "vhf",
            Short = "VHF",
            Group = IndicatorGroup.Trend,
            NameAr = "مرشح الأفقي والعمودي",
            NameEn = "Vertical Horizontal Filter",
            Params = [Period(28)],
            Outputs = [Line("VHF", Teal)],
            Formula = "(highest close - lowest close of p bars) / sum(|C - C[-1]|, p).",
            Run = (c, f) =>
            {
                var p = c.I(0);
                var n = c.N;
                // Each one-bar change in the close, in absolute terms; bar 0 has none and is NaN.
                Ta.Map(c.W(0), f, n, i => i == 0 ? double.NaN : Math.Abs(c.C[i] - c.C[i - 1]));
                Ta.Sum(c.W(0), p, c.W(1), f, n);
                Ta.Highest(c.C, p, c.W(2), f, n);
                Ta.Lowest(c.C, p, c.W(3), f, n);
                // Net range of the closes over their summed path. It approaches 1 when price moved
                // steadily in one direction.
                Ta.Map(c.Out[0], f, n, i => Ta.Div(c.W(2)[i] - c.W(3)[i], c.W(1)[i]));
            }
        };
    }

    /// <summary>The Bull and Bear Index: the mean of four simple moving averages.</summary>
    private static IndicatorDef Bbi()
        => new()
        {
            Id = "bbi",
            Short = "BBI",
            Group = IndicatorGroup.Trend,
            NameAr = "مؤشر الثور والدب BBI",
            NameEn = "Bull and Bear Index",
            Overlay = true,
            Params =
            [
                Period(3, "period1", "الفترة 1", "Period 1"),
                Period(6, "period2", "الفترة 2", "Period 2"),
                Period(12, "period3", "الفترة 3", "Period 3"),
                Period(24, "period4", "الفترة 4", "Period 4")
            ],
            Outputs = [Line("BBI", Purple)],
            Formula = "(SMA(C, p1) + SMA(C, p2) + SMA(C, p3) + SMA(C, p4)) / 4.",
            Run = (c, f) =>
            {
                // The four SMAs go to W(0)..W(3), one per period parameter in order.
                for (var k = 0; k < 4; k++)
                    Ta.Sma(c.C, c.I(k), c.W(k), f, c.N);
                Ta.Map(c.Out[0], f, c.N,
                       i => (c.W(0)[i] + c.W(1)[i] + c.W(2)[i] + c.W(3)[i]) / 4);
            }
        };

    /// <summary>An indicator drawn in a pane of its own.</summary>
    internal static IndicatorDef Pane(string id, string shortName, IndicatorGroup group,
                                      string ar, string en, ParamDef[] parameters,
                                      OutputDef[] outputs, string formula,
                                      Action<Calc, int> run, double[]? levels = null,
                                      (double Min, double Max)? range = null)
        => new()
        {
            Id = id,
            Short = shortName,
            Group = group,
            NameAr = ar,
            NameEn = en,
            Params = parameters,
            Outputs = outputs,
            Formula = formula,
            Run = run,
            Levels = levels ?? [],
            Range = range
        };

    /// <summary>
    /// Builds a parameterless overlay from a per-bar price formula, drawn as a grey line named
    /// after its short name.
    /// </summary>
    private static IndicatorDef Price(string id, string shortName, string ar, string en,
                                      string formula, Func<Calc, int, double> value)
        => new()
        {
            Id = id,
            Short = shortName,
            Group = IndicatorGroup.Trend,
            NameAr = ar,
            NameEn = en,
            Overlay = true,
            Outputs = [Line(shortName, Grey)],
            Formula = formula,
            Run = (c, f) => Ta.Map(c.Out[0], f, c.N, i => value(c, i))
        };

    /// <summary>The midpoint of the highest high and lowest low of the last
    /// <paramref name="p"/> bars, current one included.</summary>
    internal static void Midpoint(Calc c, int p, double[] dst, int f)
    {
        // Computes the midpoint from a direct window scan on each bar.
        for (var i = f; i < c.N; i++)
        {
            // A full window of p bars is needed, so bars before p - 1 stay empty.
            if (i < p - 1)
            {
                dst[i] = double.NaN;
                continue;
            }

            // Starts from the current bar and scans the p - 1 bars before it. Example: Tenkan 9 at
            // bar 20 covers bars 12 to 20.
            var hi = c.H[i];
            var lo = c.L[i];
            for (var k = i - p + 1; k < i; k++)
            {
                hi = Math.Max(hi, c.H[k]);
                lo = Math.Min(lo, c.L[k]);
            }

            dst[i] = (hi + lo) / 2;
        }
    }

    /// <summary>Wilder's directional movement: +DM and -DM (the larger one only, when
    /// positive), smoothed with RMA(p) against the true range into +DI and -DI, and ADX the
    /// RMA(p) of DX. Writes into <paramref name="adx"/>, <paramref name="plus"/> and
    /// <paramref name="minus"/>, by default the first three outputs.</summary>
    internal static void Adx(Calc c, int p, int f, double[]? adx = null, double[]? plus = null,
                             double[]? minus = null)
    {
        // Without buffers, the results go to the first three outputs; with them, as ADXR does, the
        // outputs stay untouched.
        adx ??= c.Out[0];
        plus ??= c.Out[1];
        minus ??= c.Out[2];

        // The helper always uses W(0)..W(6) as scratch, so callers must not keep anything there.
        var n = c.N;

        // +DM / -DM: the larger of the two moves only, when positive; nothing on bar 0.
        Ta.Map(c.W(0), f, n, i =>
        {
            if (i == 0) return double.NaN;
            var plusDm = Math.Max(0, c.H[i] - c.H[i - 1]);
            var minusDm = Math.Max(0, c.L[i - 1] - c.L[i]);
            // +DM counts only when it is the larger move and positive; a tie gives 0 to both
            // sides.
            return plusDm > minusDm && plusDm > 0 ? plusDm : 0;
        });
        Ta.Map(c.W(1), f, n, i =>
        {
            if (i == 0) return double.NaN;
            var plusDm = Math.Max(0, c.H[i] - c.H[i - 1]);
            var minusDm = Math.Max(0, c.L[i - 1] - c.L[i]);
            return minusDm > plusDm && minusDm > 0 ? minusDm : 0;
        });
        // W(2) holds the true range. W(3)..W(5) smooth +DM, -DM and TR with RMA(p).
        Ta.TrueRange(c, c.W(2), f);
        Ta.Rma(c.W(0), p, c.W(3), f, n);
        Ta.Rma(c.W(1), p, c.W(4), f, n);
        Ta.Rma(c.W(2), p, c.W(5), f, n);
        // +DI and -DI are the smoothed movements as percentages of the smoothed true range.
        Ta.Map(plus, f, n, i => 100.0 * Ta.Div(c.W(3)[i], c.W(5)[i]));
        Ta.Map(minus, f, n, i => 100.0 * Ta.Div(c.W(4)[i], c.W(5)[i]));
        // DX per bar into W(6); its RMA(p) is the ADX.
        Ta.Map(c.W(6), f, n, i => 100.0 * Ta.Div(Math.Abs(plus[i] - minus[i]), plus[i] + minus[i]));
        Ta.Rma(c.W(6), p, adx, f, n);
    }

    /// <summary>The Chande momentum of the closes, 100*(gains - losses)/(gains + losses) over
    /// the last <paramref name="p"/> bars, with W(20)/W(21) as scratch; 0 when flat.</summary>
    internal static void Cmo(Calc c, int p, double[] dst, int f)
    {
        var n = c.N;
        // Gains and losses per bar into W(20) and W(21). A caller must keep nothing there, and bar
        // 0 has none.
        Ta.Map(c.W(20), f, n, i => i == 0 ? double.NaN : Math.Max(c.C[i] - c.C[i - 1], 0));
        Ta.Map(c.W(21), f, n, i => i == 0 ? double.NaN : Math.Max(c.C[i - 1] - c.C[i], 0));
        for (var i = f; i < n; i++)
        {
            // The first p bars lack a full window of p changes.
            if (i < p)
            {
                dst[i] = double.NaN;
                continue;
            }

            var up = 0.0;
            var dn = 0.0;
            // The window starts at i - p + 1, at least 1, so bar 0's empty change is never summed.
            for (var j = i - p + 1; j <= i; j++)
            {
                up += c.W(20)[j];
                dn += c.W(21)[j];
            }

            // Example: gains 6 and losses 2 give 100 * 4 / 8 = 50. All gains give 100, all losses
            // -100.
            dst[i] = up + dn == 0 ? 0 : 100 * (up - dn) / (up + dn);
        }
    }

    /// <summary>
    /// Yields the Momentum folder in display order.
    /// </summary>
    private static IEnumerable<IndicatorDef> Momentum()
    {
        // Rsi with scratch offset 0 uses W(0)..W(3) for gains, losses and their averages.
        yield return Pane("rsi", "RSI", IndicatorGroup.Momentum, "مؤشر القوة النسبية",
                          "Relative Strength Index",
                          [Period(14)], [Line("RSI", Orange)],
                          "Gains and losses of C - C[-1] smoothed with Wilder's RMA(p); RSI = 100 - 100/(1 + avgGain/avgLoss); 100 when there is no loss, 50 when neither.",
                          (c, f) => Rsi(c, c.C, c.I(0), c.Out[0], f, 0), [30, 70], (0, 100));

        yield return new IndicatorDef
        {
            Id = "stoch",
            Short = "Stoch",
            Group = IndicatorGroup.Momentum,
            NameAr = "ستوكاستك",
            NameEn = "Stochastic Oscillator",
            Params =
            [
                Period(5, "k", "%K", "%K period"),
                Period(3, "d", "%D", "%D period"),
                Period(3, "slowing", "التمهيد", "Slowing")
            ],
            Outputs = [Line("%K", Teal), Line("%D", Red)],
            Range = (0, 100),
            Levels = [20, 80],
            Formula = "LL, HH = lowest low, highest high over k; %K = 100 * sum(C - LL, slowing) / sum(HH - LL, slowing) (100 when that is 0); %D = SMA(%K, d) (MT5).",
            Run = (c, f) =>
            {
                // k sets the high-low window, sl the slowing sum and d the %D length.
                var k = c.I(0);
                var d = c.I(1);
                var sl = c.I(2);
                var n = c.N;

                for (var i = f; i < n; i++)
                {
                    // A full k-bar window is needed for the lowest low and highest high stored in
                    // W(0) and W(1).
                    if (i < k - 1)
                    {
                        c.W(0)[i] = c.W(1)[i] = double.NaN;
                    }
                    else
                    {
                        var lo = double.MaxValue;
                        var hi = double.MinValue;
                        for (var j = i - k + 1; j <= i; j++)
                        {
                            lo = Math.Min(lo, c.L[j]);
                            hi = Math.Max(hi, c.H[j]);
                        }

                        c.W(0)[i] = lo;
                        c.W(1)[i] = hi;
                    }

                    // %K sums sl bars of windows, so it starts at bar k + sl - 2: bar 6 with the
                    // defaults 5 and 3.
                    if (i < k + sl - 2)
                    {
                        c.Out[0][i] = double.NaN;
                        continue;
                    }

                    var up = 0.0;
                    var dn = 0.0;
                    // Sums close-over-low and range separately over the slowing window, then
                    // divides once; this is not an average of single ratios.
                    for (var j = i - sl + 1; j <= i; j++)
                    {
                        up += c.C[j] - c.W(0)[j];
                        dn += c.W(1)[j] - c.W(0)[j];
                    }

                    // Example: summed distances 6 over summed ranges 8 give 75. A zero range gives
                    // 100.
                    c.Out[0][i] = dn == 0 ? 100.0 : up / dn * 100;
                }

                // %D = SMA(%K, d).
                Ta.Sma(c.Out[0], d, c.Out[1], f, n);
            }
        };

        yield return new IndicatorDef
        {
            Id = "stochrsi",
            Short = "StochRSI",
            Group = IndicatorGroup.Momentum,
            NameAr = "ستوكاستك RSI",
            NameEn = "Stochastic RSI",
            Params = [Period(14, "rsi", "فترة RSI", "RSI period"),
                      Period(14, "stoch", "فترة ستوكاستك", "Stochastic period"),
                      Period(3, "k", "%K", "%K smoothing"),
                      Period(3, "d", "%D", "%D smoothing")],
            Outputs = [Line("%K", Teal), Line("%D", Red)],
            Range = (0, 100),
            Levels = [20, 80],
            Formula = "RSI(r); raw = 100*(RSI - lowest RSI)/(highest RSI - lowest RSI) over s (50 when flat); %K = SMA(raw, k); %D = SMA(%K, d).",
            Run = (c, f) =>
            {
                var n = c.N;
                // RSI into W(0), using W(10)..W(13) as scratch so W(0) and W(1) stay free for this
                // indicator.
                Rsi(c, c.C, c.I(0), c.W(0), f, 10);
                // The RSI series is passed as high, low and close alike, so the raw stochastic
                // ranks the RSI within its own range.
                StochRaw(c, c.W(0), c.W(0), c.W(0), c.I(1), c.W(1), f);
                // %K smooths the raw value; %D smooths %K again.
                Ta.Sma(c.W(1), c.I(2), c.Out[0], f, n);
                Ta.Sma(c.Out[0], c.I(3), c.Out[1], f, n);
            }
        };

        yield return new IndicatorDef
        {
            Id = "macd",
            Short = "MACD",
            Group = IndicatorGroup.Momentum,
            NameAr = "ماكد",
            NameEn = "MACD",
            Params =
            [
                Period(12, "fast", "السريع", "Fast"),
                Period(26, "slow", "البطيء", "Slow"),
                Period(9, "signal", "الإشارة", "Signal")
            ],
            Outputs =
            [
                new OutputDef("Histogram", Plot.Histogram, Grey),
                Line("MACD", Blue),
                Line("Signal", Red)
            ],
            Levels = [0],
            Formula = "As MT5: MACD = EMA(C, fast) - EMA(C, slow) with MT5's averages, from bar 0; Signal = SMA(MACD, signal), from bar signal-1; Histogram = MACD - Signal.",
            Run = (c, f) =>
            {
                var n = c.N;
                // Both averages start at bar 0 in W(0) and W(1).
                Ta.EmaMt5(c.C, c.I(0), 0, c.W(0), f, n);
                Ta.EmaMt5(c.C, c.I(1), 0, c.W(1), f, n);
                // Outputs run Histogram, MACD, Signal, so the MACD line goes to Out[1] and the
                // histogram to Out[0].
                Ta.Map(c.Out[1], f, n, i => c.W(0)[i] - c.W(1)[i]);
                // The signal here is an SMA of the MACD line, not an EMA as in the Macd helper.
                Ta.Sma(c.Out[1], c.I(2), c.Out[2], f, n);
                // The histogram is written last because it reads both finished lines.
                Ta.Map(c.Out[0], f, n, i => c.Out[1][i] - c.Out[2][i]);
            }
        };

        yield return new IndicatorDef
        {
            Id = "osma",
            Short = "OsMA",
            Group = IndicatorGroup.Momentum,
            NameAr = "مذبذب المتوسط المتحرك",
            NameEn = "Moving Average of Oscillator",
            Params =
            [
                Period(12, "fast", "السريع", "Fast"),
                Period(26, "slow", "البطيء", "Slow"),
                Period(9, "signal", "الإشارة", "Signal")
            ],
            Outputs = [new OutputDef("OsMA", Plot.Histogram, Grey)],
            Levels = [0],
            Formula = "As MT5: OsMA = MACD - Signal (MT5's MACD), shown from bar slow+signal-2.",
            Run = (c, f) =>
            {
                var n = c.N;
                Ta.EmaMt5(c.C, c.I(0), 0, c.W(0), f, n);
                Ta.EmaMt5(c.C, c.I(1), 0, c.W(1), f, n);
                // The same MACD and SMA signal as the MACD entry, kept in scratch because only the
                // histogram is drawn.
                Ta.Map(c.W(2), f, n, i => c.W(0)[i] - c.W(1)[i]);
                Ta.Sma(c.W(2), c.I(2), c.W(3), f, n);
                // Hidden until bar slow + signal - 2: 26 + 9 - 2 = 33 with the defaults.
                Ta.Map(c.Out[0], f, n, i => i < c.I(1) + c.I(2) - 2 ? double.NaN : c.W(2)[i] - c.W(3)[i]);
            }
        };

        yield return new IndicatorDef
        {
            Id = "ppo",
            Short = "PPO",
            Group = IndicatorGroup.Momentum,
            NameAr = "مذبذب السعر بالنسبة",
            NameEn = "Percentage Price Oscillator",
            Params =
            [
                Period(12, "fast", "السريع", "Fast"),
                Period(26, "slow", "البطيء", "Slow"),
                Period(9, "signal", "الإشارة", "Signal")
            ],
            Outputs =
            [
                new OutputDef("Histogram", Plot.Histogram, Grey),
                Line("PPO", Blue),
                Line("Signal", Red)
            ],
            Levels = [0],
            Formula = "PPO = 100*(EMA(C, fast) - EMA(C, slow))/EMA(C, slow); Signal = EMA(PPO, signal); Histogram = PPO - Signal.",
            Run = (c, f) => Macd(c, c.I(0), c.I(1), c.I(2), f, true)
        };

        yield return new IndicatorDef
        {
            Id = "apo",
            Short = "APO",
            Group = IndicatorGroup.Momentum,
            NameAr = "مذبذب السعر المطلق",
            NameEn = "Absolute Price Oscillator",
            Params =
            [
                Period(12, "fast", "السريع", "Fast"),
                Period(26, "slow", "البطيء", "Slow")
            ],
            Outputs = [Line("APO", Teal)],
            Levels = [0],
            Formula = "EMA(C, fast) - EMA(C, slow).",
            Run = (c, f) =>
            {
                // Both EMAs go to scratch; the output is their difference, with no signal line.
                Ta.Ema(c.C, c.I(0), c.W(0), f, c.N);
                Ta.Ema(c.C, c.I(1), c.W(1), f, c.N);
                Ta.Map(c.Out[0], f, c.N, i => c.W(0)[i] - c.W(1)[i]);
            }
        };

        yield return new IndicatorDef
        {
            Id = "mom",
            Short = "Momentum",
            Group = IndicatorGroup.Momentum,
            NameAr = "الزخم",
            NameEn = "Momentum",
            Params = [Period(14)],
            Outputs = [Line("MOM", Teal)],
            Levels = [100],
            Formula = "100 * C / C[p] (MT5).",
            Run = (c, f) => Ta.Map(c.Out[0], f, c.N,
                i => 100 * Ta.Div(c.C[i], Ta.Back(c.C, i, c.I(0))))
        };

        yield return new IndicatorDef
        {
            Id = "roc",
            Short = "ROC",
            Group = IndicatorGroup.Momentum,
            NameAr = "معدل التغير",
            NameEn = "Rate of Change",
            Params = [Period(10)],
            Outputs = [Line("ROC", Teal)],
            Levels = [0],
            Formula = "100*(C/C[p] - 1).",
            Run = (c, f) => Ta.Map(c.Out[0], f, c.N,
                i => 100 * (Ta.Div(c.C[i], Ta.Back(c.C, i, c.I(0))) - 1))
        };

        yield return new IndicatorDef
        {
            Id = "cci",
            Short = "CCI",
            Group = IndicatorGroup.Momentum,
            NameAr = "مؤشر قناة السلع",
            NameEn = "Commodity Channel Index",
            Params = [Period(20)],
            Outputs = [Line("CCI", Teal)],
            Levels = [-100, 100],
            Formula = "TP = (H+L+C)/3; CCI = (TP - SMA(TP, p)) / (0.015 * mean absolute deviation of TP from that SMA).",
            Run = (c, f) =>
            {
                var p = c.I(0);
                var n = c.N;
                // W(0) holds the typical price and W(1) its p-bar SMA.
                Ta.Map(c.W(0), f, n, i => (c.H[i] + c.L[i] + c.C[i]) / 3);
                Ta.Sma(c.W(0), p, c.W(1), f, n);
                for (var i = f; i < n; i++)
                {
                    // A full window of typical prices is needed.
                    if (i < p - 1)
                    {
                        c.Out[0][i] = double.NaN;
                        continue;
                    }

                    var dev = 0.0;
                    // Every deviation in the window is measured from the current bar's SMA,
                    // W(1)[i], not from each bar's own SMA.
                    for (var k = i - p + 1; k <= i; k++)
                        dev += Math.Abs(c.W(0)[k] - c.W(1)[i]);
                    // dev is a sum, so dev / p is the mean deviation. Example: TP 103, SMA 100,
                    // mean deviation 2 gives 3 / 0.03 = 100. A zero deviation gives 0.
                    c.Out[0][i] = dev == 0 ? 0 : (c.W(0)[i] - c.W(1)[i]) / (0.015 * dev / p);
                }
            }
        };

        yield return new IndicatorDef
        {
            Id = "willr",
            Short = "%R",
            Group = IndicatorGroup.Momentum,
            NameAr = "ويليامز %R",
            NameEn = "Williams %R",
            Params = [Period(14)],
            Outputs = [Line("%R", Teal)],
            Range = (-100, 0),
            Levels = [-80, -20],
            Formula = "-100*(highest high - C)/(highest high - lowest low) over p; -50 when flat.",
            Run = (c, f) =>
            {
                var p = c.I(0);
                var n = c.N;
                // W(0) and W(1) hold the highest high and lowest low over p bars.
                Ta.Highest(c.H, p, c.W(0), f, n);
                Ta.Lowest(c.L, p, c.W(1), f, n);
                // Empty while the highest high is; a zero range gives -50. A close at the high
                // gives 0 and a close at the low gives -100.
                Ta.Map(c.Out[0], f, n, i => double.IsNaN(c.W(0)[i])
                                                ? double.NaN
                                                : c.W(0)[i] == c.W(1)[i]
                                                    ? -50
                                                    : -100 * (c.W(0)[i] - c.C[i]) / (c.W(0)[i] - c.W(1)[i]));
            }
        };

        yield return new IndicatorDef
        {
            Id = "uo",
            Short = "UO",
            Group = IndicatorGroup.Momentum,
            NameAr = "المذبذب النهائي",
            NameEn = "Ultimate Oscillator",
            Params =
            [
                Period(7, "short", "القصير", "Short"),
                Period(14, "medium", "المتوسط", "Medium"),
                Period(28, "long", "الطويل", "Long")
            ],
            Outputs = [Line("UO", Orange)],
            Range = (0, 100),
            Levels = [30, 70],
            Formula = "BP = C - min(L, C[-1]), TR = max(H, C[-1]) - min(L, C[-1]); A_n = sum(BP, n)/sum(TR, n); UO = 100*(4*A_short + 2*A_medium + A_long)/7.",
            Run = (c, f) =>
            {
                var n = c.N;
                // Buying pressure against the lower of this low and the previous close; bar 0 has
                // no previous close.
                Ta.Map(c.W(0), f, n, i => i == 0 ? double.NaN : c.C[i] - Math.Min(c.L[i], c.C[i - 1]));
                // True range between the higher of high and previous close and the lower of low
                // and previous close.
                Ta.Map(c.W(1), f, n, i => i == 0 ? double.NaN : Math.Max(c.H[i], c.C[i - 1]) - Math.Min(c.L[i], c.C[i - 1]));
                // For the three periods in order, W(2)/W(3), W(4)/W(5) and W(6)/W(7) hold the
                // summed pressure and range.
                for (var i = 0; i < 3; i++)
                {
                    Ta.Sum(c.W(0), c.I(i), c.W(2 + 2 * i), f, n);
                    Ta.Sum(c.W(1), c.I(i), c.W(3 + 2 * i), f, n);
                }

                // Weights 4, 2 and 1 divided by 7. Ratios of 0.6, 0.5 and 0.4 give 100 * 3.8 / 7 =
                // 54.3.
                Ta.Map(c.Out[0], f, n, i =>
                    100.0 * (4 * Ta.Div(c.W(2)[i], c.W(3)[i])
                             + 2 * Ta.Div(c.W(4)[i], c.W(5)[i])
                             + Ta.Div(c.W(6)[i], c.W(7)[i])) / 7);
            }
        };

        yield return new IndicatorDef
        {
            Id = "trix",
            Short = "TRIX",
            Group = IndicatorGroup.Momentum,
            NameAr = "تريكس",
            NameEn = "TRIX",
            Params = [Period(15)],
            Outputs = [Line("TRIX", Teal)],
            Levels = [0],
            Formula = "a = 2/(p+1); E1 from bar 0, E2 from bar p-1, E3 from bar 2p-2, each starting at its input and then E = a*x + (1-a)*E[-1]; TRIX = (E3 - E3[-1]) / E3[-1] from bar 3p-3, a ratio (MT5).",
            Run = (c, f) =>
            {
                var p = c.I(0);
                var n = c.N;
                // a = 2/16 = 0.125 with the default p = 15.
                var a = 2.0 / (p + 1);
                for (var i = f; i < n; i++)
                {
                    // E1 starts at the first close and runs from bar 0.
                    c.W(0)[i] = i == 0 ? c.C[i] : c.C[i] * a + c.W(0)[i - 1] * (1 - a);
                    // E2 starts as E1's value at bar p - 1 and smooths from there.
                    c.W(1)[i] = i < p - 1
                                    ? double.NaN
                                    : i == p - 1
                                        ? c.W(0)[i]
                                        : c.W(0)[i] * a + c.W(1)[i - 1] * (1 - a);
                    // E3 starts at bar 2p - 2, 28 with p = 15.
                    c.W(2)[i] = i < 2 * p - 2
                                    ? double.NaN
                                    : i == 2 * p - 2
                                        ? c.W(1)[i]
                                        : c.W(1)[i] * a + c.W(2)[i - 1] * (1 - a);
                    // The first change of E3 is at bar 3p - 3, 42 with p = 15. It is a plain
                    // ratio, not multiplied by 100, and 0 when the previous E3 is 0.
                    c.Out[0][i] = i < 3 * p - 3
                                      ? double.NaN
                                      : c.W(2)[i - 1] == 0
                                          ? 0
                                          : (c.W(2)[i] - c.W(2)[i - 1]) / c.W(2)[i - 1];
                }
            }
        };

        yield return new IndicatorDef
        {
            Id = "tsi",
            Short = "TSI",
            Group = IndicatorGroup.Momentum,
            NameAr = "مؤشر القوة الحقيقية",
            NameEn = "True Strength Index",
            Params =
            [
                Period(25, "long", "الطويل", "Long"),
                Period(13, "short", "القصير", "Short"),
                Period(7, "signal", "الإشارة", "Signal")
            ],
            Outputs = [Line("TSI", Teal), Line("Signal", Red)],
            Levels = [0],
            Formula = "m = C - C[-1]; TSI = 100*EMA(EMA(m, long), short)/EMA(EMA(|m|, long), short); Signal = EMA(TSI, signal).",
            Run = (c, f) =>
            {
                var n = c.N;
                // Signed one-bar change in W(0) and its absolute value in W(1); both are empty on
                // bar 0.
                Ta.Map(c.W(0), f, n, i => i == 0 ? double.NaN : c.C[i] - c.C[i - 1]);
                Ta.Map(c.W(1), f, n, i => i == 0 ? double.NaN : Math.Abs(c.C[i] - c.C[i - 1]));
                // Each series is smoothed twice, long then short: W(2)->W(3) for the signed
                // change, W(4)->W(5) for its size.
                Ta.Ema(c.W(0), c.I(0), c.W(2), f, n);
                Ta.Ema(c.W(2), c.I(1), c.W(3), f, n);
                Ta.Ema(c.W(1), c.I(0), c.W(4), f, n);
                Ta.Ema(c.W(4), c.I(1), c.W(5), f, n);
                // The ratio of doubly smoothed signed to absolute momentum, so TSI stays between
                // -100 and 100.
                Ta.Map(c.Out[0], f, n, i => 100 * Ta.Div(c.W(3)[i], c.W(5)[i]));
                Ta.Ema(c.Out[0], c.I(2), c.Out[1], f, n);
            }
        };

        yield return Pane("cmo", "CMO", IndicatorGroup.Momentum, "مذبذب تشاند للزخم",
                          "Chande Momentum Oscillator",
                          [Period(14)], [Line("CMO", Teal)],
                          "100*(sum of up moves - sum of down moves)/(sum of both) over p closes; 0 when flat.",
                          (c, f) => Cmo(c, c.I(0), c.Out[0], f), [-50, 50], (-100, 100));

        yield return new IndicatorDef
        {
            Id = "dpo",
            Short = "DPO",
            Group = IndicatorGroup.Momentum,
            NameAr = "مذبذب السعر بدون اتجاه",
            NameEn = "Detrended Price Oscillator",
            Params = [Period(20)],
            Outputs = [Line("DPO", Teal)],
            Levels = [0],
            Formula = "C - SMA(C, p) taken p/2 + 1 bars back (p/2 rounds down).",
            Run = (c, f) =>
            {
                var p = c.I(0);
                var n = c.N;
                Ta.Sma(c.C, p, c.W(0), f, n);
                // Compares the close with the SMA p/2 + 1 bars back: 11 bars for p = 20, 5 for p =
                // 9.
                Ta.Map(c.Out[0], f, n, i => c.C[i] - Ta.Back(c.W(0), i, p / 2 + 1));
            }
        };

        yield return new IndicatorDef
        {
            Id = "kst",
            Short = "KST",
            Group = IndicatorGroup.Momentum,
            NameAr = "مؤشر الزخم KST",
            NameEn = "Know Sure Thing",
            Params = [Period(9, "signal", "الإشارة", "Signal")],
            Outputs = [Line("KST", Teal), Line("Signal", Red)],
            Levels = [0],
            Formula = "KST = 1*SMA(ROC10, 10) + 2*SMA(ROC15, 10) + 3*SMA(ROC20, 10) + 4*SMA(ROC30, 15); Signal = SMA(KST, signal).",
            Run = (c, f) =>
            {
                var n = c.N;
                // The four ROC lengths and their SMA lengths are fixed; only the signal period is
                // a parameter.
                var periods = new[] { 10, 15, 20, 30 };
                var smas = new[] { 10, 10, 10, 15 };
                for (var k = 0; k < 4; k++)
                {
                    var r = periods[k];
                    // ROC k into W(k) for k = 0..3, and its SMA into W(4 + k).
                    Ta.Map(c.W(k), f, n,
                           i => 100 * (Ta.Div(c.C[i], Ta.Back(c.C, i, r)) - 1));
                    Ta.Sma(c.W(k), smas[k], c.W(4 + k), f, n);
                }

                // Weights 1 to 4 favour the slowest ROC.
                Ta.Map(c.Out[0], f, n, i => c.W(4)[i] + 2 * c.W(5)[i] + 3 * c.W(6)[i] + 4 * c.W(7)[i]);
                Ta.Sma(c.Out[0], c.I(0), c.Out[1], f, n);
            }
        };

        yield return new IndicatorDef
        {
            Id = "coppock",
            Short = "Coppock",
            Group = IndicatorGroup.Momentum,
            NameAr = "منحنى كوبوك",
            NameEn = "Coppock Curve",
            Params =
            [
                Period(14, "long", "ROC الطويل", "Long ROC"),
                Period(11, "short", "ROC القصير", "Short ROC"),
                Period(10, "wma", "فترة WMA", "WMA period")
            ],
            Outputs = [new OutputDef("Coppock", Plot.Histogram, Teal)],
            Levels = [0],
            Formula = "WMA(ROC(long) + ROC(short), w).",
            Run = (c, f) =>
            {
                var n = c.N;
                // The two ROCs are added bar by bar before the WMA smooths their sum.
                Ta.Map(c.W(0), f, n,
                       i => 100 * (Ta.Div(c.C[i], Ta.Back(c.C, i, c.I(0))) - 1)
                            + 100 * (Ta.Div(c.C[i], Ta.Back(c.C, i, c.I(1))) - 1));
                Ta.Wma(c.W(0), c.I(2), c.Out[0], f, n);
            }
        };

        yield return new IndicatorDef
        {
            Id = "bullpower",
            Short = "Bulls",
            Group = IndicatorGroup.Momentum,
            NameAr = "قوة الثيران",
            NameEn = "Bulls Power",
            Params = [Period(13)],
            Outputs = [new OutputDef("Bulls", Plot.Histogram, Green)],
            Levels = [0],
            Formula = "H - EMA(C, p) with MT5's average, from bar p-1 (MT5).",
            Run = (c, f) =>
            {
                // The average runs from bar 0 in W(0) but is shown only from bar p - 1, 12 with p
                // = 13.
                Ta.EmaMt5(c.C, c.I(0), 0, c.W(0), f, c.N);
                // The high's distance above the average; the Bears entry uses the low the same
                // way.
                Ta.Map(c.Out[0], f, c.N, i => i < c.I(0) - 1 ? double.NaN : c.H[i] - c.W(0)[i]);
            }
        };

        yield return new IndicatorDef
        {
            Id = "bearpower",
            Short = "Bears",
            Group = IndicatorGroup.Momentum,
            NameAr = "قوة الدببة",
            NameEn = "Bears Power",
            Params = [Period(13)],
            Outputs = [new OutputDef("Bears", Plot.Histogram, Red)],
            Levels = [0],
            Formula = "L - EMA(C, p) with MT5's average, from bar p-1 (MT5).",
            Run = (c, f) =>
            {
                Ta.EmaMt5(c.C, c.I(0), 0, c.W(0), f, c.N);
                Ta.Map(c.Out[0], f, c.N, i => i < c.I(0) - 1 ? double.NaN : c.L[i] - c.W(0)[i]);
            }
        };

        yield return new IndicatorDef
        {
            Id = "rvgi",
            Short = "RVI",
            Group = IndicatorGroup.Momentum,
            NameAr = "مؤشر القوة النسبية للحيوية",
            NameEn = "Relative Vigor Index",
            Params = [Period(10)],
            Outputs = [Line("RVI", Green), Line("Signal", Red)],
            Levels = [0],
            Formula = "num = ((C-O) + 2(C-O)[-1] + 2(C-O)[-2] + (C-O)[-3])/6, den the same with H-L; RVI = SMA(num, p)/SMA(den, p); Signal = (RVI + 2RVI[-1] + 2RVI[-2] + RVI[-3])/6.",
            Run = (c, f) =>
            {
                var p = c.I(0);
                var n = c.N;
                // Weights 1, 2, 2, 1 over the last four bars, divided by their sum of 6; bars 0 to
                // 2 lack three earlier bars.
                Ta.Map(c.W(0), f, n,
                       i => i < 3
                                ? double.NaN
                                : ((c.C[i] - c.O[i]) + 2 * (c.C[i - 1] - c.O[i - 1])
                                   + 2 * (c.C[i - 2] - c.O[i - 2]) + (c.C[i - 3] - c.O[i - 3])) / 6);
                // The same weighting applied to the bar ranges, which form the denominator.
                Ta.Map(c.W(1), f, n,
                       i => i < 3
                                ? double.NaN
                                : ((c.H[i] - c.L[i]) + 2 * (c.H[i - 1] - c.L[i - 1])
                                   + 2 * (c.H[i - 2] - c.L[i - 2]) + (c.H[i - 3] - c.L[i - 3])) / 6);
                Ta.Sma(c.W(0), p, c.W(2), f, n);
                Ta.Sma(c.W(1), p, c.W(3), f, n);
                // RVI is the ratio of the two p-bar SMAs.
                Ta.Map(c.Out[0], f, n, i => Ta.Div(c.W(2)[i], c.W(3)[i]));
                // The signal weights RVI 1, 2, 2, 1 over four bars. Where those RVI values are
                // still empty, the signal is too.
                Ta.Map(c.Out[1], f, n, i => i < 3
                    ? double.NaN
                    : (c.Out[0][i] + 2 * c.Out[0][i - 1] + 2 * c.Out[0][i - 2]
                       + c.Out[0][i - 3]) / 6);
            }
        };

        yield return new IndicatorDef
        {
            Id = "stc",
            Short = "STC",
            Group = IndicatorGroup.Momentum,
            NameAr = "دورة اتجاه شاف",
            NameEn = "Schaff Trend Cycle",
            Params =
            [
                Period(10, "cycle", "الدورة", "Cycle"),
                Period(23, "fast", "السريع", "Fast"),
                Period(50, "slow", "البطيء", "Slow"),
                Real("factor", "عامل التمهيد", "Factor", 0.5, 0.01, 1)
            ],
            Outputs = [Line("STC", Orange)],
            Range = (0, 100),
            Levels = [25, 75],
            Formula = "M = EMA(C, fast) - EMA(C, slow); v1 = stochastic of M over cycle (previous v1 when flat), F1 = F1[-1] + factor*(v1 - F1[-1]); v2 = stochastic of F1 over cycle, STC = STC[-1] + factor*(v2 - STC[-1]); each smoothed series starts at its first value.",
            Run = (c, f) =>
            {
                var cycle = c.I(0);
                var n = c.N;
                // Scratch: 0 fast EMA, 1 slow EMA, 2 M, 3 stochastic of M, 4 F1,
                // 5 stochastic of F1; STC goes to Out[0].
                Ta.Ema(c.C, c.I(1), c.W(0), f, n);
                // The slow EMA uses parameter 2; parameter 1 was the fast one, and parameter 0 is
                // the stochastic cycle.
                Ta.Ema(c.C, c.I(2), c.W(1), f, n);
                Ta.Map(c.W(2), f, n, i => c.W(0)[i] - c.W(1)[i]);
                // The first pass turns M into its stochastic (W(3)) and smooths that into F1
                // (W(4)).
                SmoothStoch(c.W(2), cycle, c.P[3], c.W(3), c.W(4), f, n);
                // The second pass repeats the process on F1 and writes the smoothed result, STC,
                // into Out[0].
                SmoothStoch(c.W(4), cycle, c.P[3], c.W(5), c.Out[0], f, n);
            }
        };

        yield return new IndicatorDef
        {
            Id = "fisher",
            Short = "Fisher",
            Group = IndicatorGroup.Momentum,
            NameAr = "تحويل فيشر",
            NameEn = "Fisher Transform",
            Params = [Period(10)],
            Outputs = [Line("Fisher", Teal), Line("Trigger", Red)],
            Levels = [0],
            Formula = "x = 0.33*2*((H+L)/2 - lowest)/(highest - lowest) - 0.33 + 0.67*x[-1] (clamped to ±0.999, 0 range gives 0.5); Fisher = 0.5*ln((1+x)/(1-x)) + 0.5*Fisher[-1]; Trigger = Fisher[-1]. Both start from 0.",
            Run = (c, f) =>
            {
                var p = c.I(0);
                var n = c.N;
                for (var i = f; i < n; i++)
                {
                    // A full window of p bars is needed; before that x, Fisher and the trigger
                    // stay empty.
                    if (i < p - 1)
                    {
                        c.W(0)[i] = c.Out[0][i] = c.Out[1][i] = double.NaN;
                        continue;
                    }

                    // Highest and lowest of the bar midpoints over the window, not of the highs
                    // and lows.
                    var hi = double.MinValue;
                    var lo = double.MaxValue;
                    for (var k = i - p + 1; k <= i; k++)
                    {
                        hi = Math.Max(hi, (c.H[k] + c.L[k]) / 2);
                        lo = Math.Min(lo, (c.H[k] + c.L[k]) / 2);
                    }

                    // Both recursions start from 0 at bar p - 1 and feed on their own previous
                    // values after that.
                    var prevX = i == p - 1 ? 0 : c.W(0)[i - 1];
                    var prevF = i == p - 1 ? 0 : c.Out[0][i - 1];
                    // Position of the current midpoint in the window's midpoint range, 0 to 1. A
                    // flat range counts as the middle, 0.5.
                    var ratio = hi == lo ? 0.5 : ((c.H[i] + c.L[i]) / 2 - lo) / (hi - lo);
                    // 0.66 * (ratio - 0.5) matches the formula's 0.33*2*ratio - 0.33. Example:
                    // ratio 1, prevX 0 gives x = 0.33. The clamp keeps the log below finite.
                    var x = Math.Clamp(0.66 * (ratio - 0.5) + 0.67 * prevX, -0.999, 0.999);
                    c.W(0)[i] = x;
                    // With x = 0.33 and prevF = 0: 0.5 * ln(1.33/0.67) = 0.343.
                    c.Out[0][i] = 0.5 * Math.Log((1 + x) / (1 - x)) + 0.5 * prevF;
                    // The trigger is the previous Fisher value, empty on the first bar where no
                    // previous value exists.
                    c.Out[1][i] = i == p - 1 ? double.NaN : prevF;
                }
            }
        };

        yield return Pane("crsi", "ConnorsRSI", IndicatorGroup.Momentum, "RSI كونرز",
                          "Connors RSI",
                          [Period(3, "rsi", "فترة RSI", "RSI period"),
                           Period(2, "streak", "فترة التتابع", "Streak period"),
                           Period(100, "rank", "فترة الترتيب", "Rank period")],
                          [Line("CRSI", Orange)],
                          "(RSI(C, r) + RSI(streak, s) + percent rank of the 1-bar ROC among the previous k values)/3. Streak counts consecutive up (+) or down (-) closes, 0 when unchanged.",
                          (c, f) =>
                          {
                              var n = c.N;
                              var rank = c.I(2);
                              // The close RSI goes into W(0), with W(10)..W(13) as scratch.
                              Rsi(c, c.C, c.I(0), c.W(0), f, 10);
                              // Each bar extends the run in its direction or resets it. Example:
                              // closes up, up, down, flat give streaks 1, 2, -1, 0.
                              for (var i = f; i < n; i++) // the streak
                                  c.W(1)[i] = i == 0
                                                  ? 0
                                                  : c.C[i] > c.C[i - 1]
                                                      ? Math.Max(c.W(1)[i - 1], 0) + 1
                                                      : c.C[i] < c.C[i - 1]
                                                          ? Math.Min(c.W(1)[i - 1], 0) - 1
                                                          : 0;
                              // RSI of the streak series into W(2), with W(30)..W(33) as scratch
                              // so the streak in W(1) survives.
                              Rsi(c, c.W(1), c.I(1), c.W(2), f, 30); // the streak's RSI
                              // One-bar ROC in percent into W(3); bar 0 has none.
                              Ta.Map(c.W(3), f, n, i => i == 0 ? double.NaN : 100 * (Ta.Div(c.C[i], c.C[i - 1]) - 1));
                              Ta.Map(c.W(4), f, n, i =>
                              {
                                  // The ranking needs rank earlier ROCs, all from bar 1 on, so the
                                  // first value is at bar rank + 1.
                                  if (i < rank + 1) return double.NaN;
                                  var count = 0;
                                  for (var j = i - rank; j < i; j++)
                                      if (c.W(3)[j] < c.W(3)[i]) count++;
                                  // The share of the previous rank ROCs strictly below today's.
                                  // Example: 40 of 100 gives 40.
                                  return 100.0 * count / rank;
                              });
                              Ta.Map(c.Out[0], f, n,
                                     i => (c.W(0)[i] + c.W(2)[i] + c.W(4)[i]) / 3);
                          }, [10, 90], (0, 100));

        yield return new IndicatorDef
        {
            Id = "smi",
            Short = "SMI",
            Group = IndicatorGroup.Momentum,
            NameAr = "مؤشر الزخم الستوكاستك",
            NameEn = "Stochastic Momentum Index",
            Params = [Period(10, "k", "%K", "%K period"),
                      Period(3, "smooth1", "التمهيد 1", "First smoothing"),
                      Period(3, "smooth2", "التمهيد 2", "Second smoothing"),
                      Period(3, "signal", "الإشارة", "Signal")],
            Outputs = [Line("SMI", Teal), Line("Signal", Red)],
            Levels = [-40, 40],
            Formula = "d = C - (HH + LL)/2, r = HH - LL over k; SMI = 100*EMA(EMA(d, s1), s2)/(0.5*EMA(EMA(r, s1), s2)); Signal = EMA(SMI, signal).",
            Run = (c, f) =>
            {
                var p = c.I(0);
                var n = c.N;
                // W(0) and W(1) hold the highest high and lowest low over k bars.
                Ta.Highest(c.H, p, c.W(0), f, n);
                Ta.Lowest(c.L, p, c.W(1), f, n);
                // W(2) is the close's distance from the window midpoint and W(3) the window range.
                Ta.Map(c.W(2), f, n, i => c.C[i] - (c.W(0)[i] + c.W(1)[i]) / 2);
                Ta.Map(c.W(3), f, n, i => c.W(0)[i] - c.W(1)[i]);
                // Both series are smoothed twice, s1 then s2: W(4)->W(5) for the distance,
                // W(6)->W(7) for the range.
                Ta.Ema(c.W(2), c.I(1), c.W(4), f, n);
                Ta.Ema(c.W(4), c.I(2), c.W(5), f, n);
                Ta.Ema(c.W(3), c.I(1), c.W(6), f, n);
                Ta.Ema(c.W(6), c.I(2), c.W(7), f, n);
                // Dividing by half the range scales the result to about -100..100: a close at the
                // high of a steady window gives near 100.
                Ta.Map(c.Out[0], f, n,
                       i => 100 * Ta.Div(c.W(5)[i], 0.5 * c.W(7)[i]));
                Ta.Ema(c.Out[0], c.I(3), c.Out[1], f, n);
            }
        };

        yield return new IndicatorDef
        {
            Id = "bop",
            Short = "BOP",
            Group = IndicatorGroup.Momentum,
            NameAr = "ميزان القوة",
            NameEn = "Balance of Power",
            Params = [Period(14)],
            Outputs = [new OutputDef("BOP", Plot.Histogram, Teal)],
            Range = (-1, 1),
            Levels = [0],
            Formula = "SMA((C - O)/(H - L), p), 0 for a bar with H = L.",
            Run = (c, f) =>
            {
                // A bar with no range counts 0, so a doji-like flat bar neither pushes nor pulls.
                Ta.Map(c.W(0), f, c.N, i => c.H[i] == c.L[i] ? 0 : (c.C[i] - c.O[i]) / (c.H[i] - c.L[i]));
                Ta.Sma(c.W(0), c.I(0), c.Out[0], f, c.N);
            }
        };

        yield return Pane("laguerre", "LRSI", IndicatorGroup.Momentum, "RSI لاغير",
                          "Laguerre RSI",
                          [new ParamDef("gamma", "غاما", "Gamma", 0.5, 0, 0.99, false)],
                          [Line("LRSI", Orange)],
                          "L0 = (1-g)C + g*L0[-1]; L1 = -g*L0 + L0[-1] + g*L1[-1]; L2, L3 likewise; all start at C. LRSI = 100*CU/(CU + CD) from the differences L0-L1, L1-L2, L2-L3 (0 when both are 0).",
                          (c, f) =>
                          {
                              // gamma near 0 makes the filters follow price closely; near 0.99
                              // they lag heavily.
                              var gamma = c.P[0];
                              for (var i = f; i < c.N; i++)
                              {
                                  double l0, l1, l2, l3;
                                  if (i == 0)
                                  {
                                      // All four filters start at the first close, so the first
                                      // LRSI is 0: every difference is 0.
                                      l0 = l1 = l2 = l3 = c.C[0];
                                  }
                                  else
                                  {
                                      var pl0 = c.W(0)[i - 1];
                                      var pl1 = c.W(1)[i - 1];
                                      var pl2 = c.W(2)[i - 1];
                                      var pl3 = c.W(3)[i - 1];
                                      // Each stage reads the previous bar's stage values from
                                      // W(0)..W(3), so bars must be processed in rising order.
                                      l0 = (1 - gamma) * c.C[i] + gamma * pl0;
                                      l1 = -gamma * l0 + pl0 + gamma * pl1;
                                      l2 = -gamma * l1 + pl1 + gamma * pl2;
                                      l3 = -gamma * l2 + pl2 + gamma * pl3;
                                  }

                                  c.W(0)[i] = l0;
                                  c.W(1)[i] = l1;
                                  c.W(2)[i] = l2;
                                  c.W(3)[i] = l3;

                                  var cu = 0.0;
                                  var cd = 0.0;
                                  // Positive differences add to CU and negative ones to CD, just
                                  // as gains and losses do in an RSI.
                                  foreach (var d in new[] { l0 - l1, l1 - l2, l2 - l3 })
                                    if (d > 0) cu += d;
                                    else cd -= d;

                                  c.Out[0][i] = cu + cd == 0 ? 0 : 100 * cu / (cu + cd);
                              }
                          }, [20, 80], (0, 100));

        yield return new IndicatorDef
        {
            Id = "pgo",
            Short = "PGO",
            Group = IndicatorGroup.Momentum,
            NameAr = "مذبذب PGO",
            NameEn = "Pretty Good Oscillator",
            Params = [Period(14)],
            Outputs = [Line("PGO", Teal)],
            Levels = [-3, 3],
            Formula = "(C - SMA(C, p)) / EMA(TR, p).",
            Run = (c, f) =>
            {
                var p = c.I(0);
                var n = c.N;
                // W(0) holds the SMA and W(1) the true range; W(2) is the EMA of that range.
                Ta.Sma(c.C, p, c.W(0), f, n);
                Ta.TrueRange(c, c.W(1), f);
                Ta.Ema(c.W(1), p, c.W(2), f, n);
                // The close's distance from its SMA measured in units of average true range.
                Ta.Map(c.Out[0], f, n, i => Ta.Div(c.C[i] - c.W(0)[i], c.W(2)[i]));
            }
        };

        yield return new IndicatorDef
        {
            Id = "cog",
            Short = "COG",
            Group = IndicatorGroup.Momentum,
            NameAr = "مركز الثقل",
            NameEn = "Center of Gravity",
            Params = [Period(10)],
            Outputs = [Line("COG", Teal), Line("Signal", Orange)],
            Formula = "M = (H+L)/2; COG = -sum((k+1)*M[i-k]) / sum(M[i-k]) for k = 0 (newest) .. p-1; Signal = COG[i-1].",
            Run = (c, f) =>
            {
                Ta.Map(c.Out[0], f, c.N, i =>
                {
                    // The period is read for each bar inside the lambda; the value is the same on
                    // every call.
                    var p = c.I(0);
                    if (i < p - 1) return double.NaN;
                    var num = 0.0;
                    var den = 0.0;
                    for (var k = 0; k < p; k++)
                    {
                        // k = 0 is the current bar and carries weight 1; older bars carry larger
                        // weights.
                        var m = (c.H[i - k] + c.L[i - k]) / 2;
                        num += (k + 1) * m;
                        den += m;
                    }

                    // Example: a flat midpoint M gives num = M * p(p + 1)/2 and den = p * M, so
                    // COG = -(p + 1)/2, which is -5.5 for p = 10.
                    return -Ta.Div(num, den);
                });
                // Signal is COG one bar earlier, so the two lines cross when COG turns.
                Ta.Map(c.Out[1], f, c.N, i => i == 0 ? double.NaN : c.Out[0][i - 1]);
            }
        };

        // These four are built by separate methods further down but still sit in the Momentum
        // folder.
        yield return DeMarker();
        yield return Pmo();
        yield return Cfo();
        yield return Er();

        yield return Pane("psy", "PSY", IndicatorGroup.Momentum, "الخط النفسي", "Psychological Line",
                          [Period(12), Period(6, "signal", "الإشارة", "Signal")],
                          [Line("PSY", Orange), Line("Signal", Teal)],
                          "PSY = 100 * (closes above the previous close among the last p) / p; Signal = SMA(PSY, s).",
                          (c, f) =>
                          {
                              Ta.Map(c.Out[0], f, c.N, i =>
                              {
                                  var p = c.I(0);
                                  // Each of the p closes is compared with the close before it, so
                                  // the first value is at bar p.
                                  if (i < p) return double.NaN;
                                  var up = 0;
                                  for (var j = i - p + 1; j <= i; j++)
                                      if (c.C[j] > c.C[j - 1]) up++;
                                  // Example: 7 up closes out of 12 give 58.33.
                                  return 100.0 * up / p;
                              });
                              Ta.Sma(c.Out[0], c.I(1), c.Out[1], f, c.N);
                          }, [25, 75], (0, 100));

        yield return Pane("rmi", "RMI", IndicatorGroup.Momentum, "مؤشر الزخم النسبي",
                          "Relative Momentum Index",
                          [Period(14), Period(5, "momentum", "الزخم", "Momentum")],
                          [Line("RMI", Orange)],
                          "RSI computed on C - C[m] instead of C - C[-1].",
                          (c, f) =>
                          {
                              // m is the momentum lag: gains and losses compare the close with the
                              // one m bars back instead of the previous close.
                              var m = c.I(1);
                              var n = c.N;
                              // Gains over m bars into W(0) and losses into W(1); the first m bars
                              // lack C[i - m].
                              Ta.Map(c.W(0), f, n,
                                     i => i < m ? double.NaN : Math.Max(c.C[i] - c.C[i - m], 0));
                              Ta.Map(c.W(1), f, n,
                                     i => i < m ? double.NaN : Math.Max(c.C[i - m] - c.C[i], 0));
                              Ta.Rma(c.W(0), c.I(0), c.W(2), f, n);
                              Ta.Rma(c.W(1), c.I(0), c.W(3), f, n);
                              // The same RSI formula applied to the Wilder-smoothed gains and
                              // losses in W(2) and W(3).
                              Ta.Map(c.Out[0], f, n, i => RsiValue(c.W(2)[i], c.W(3)[i]));
                          }, [30, 70], (0, 100));

        yield return new IndicatorDef
        {
            Id = "kdj",
            Short = "KDJ",
            Group = IndicatorGroup.Momentum,
            NameAr = "مؤشر KDJ",
            NameEn = "KDJ",
            Params = [Period(9), Period(3, "k", "تمهيد K", "K smoothing"),
                      Period(3, "d", "تمهيد D", "D smoothing")],
            Outputs = [Line("K", Teal), Line("D", Orange), Line("J", Purple)],
            Levels = [20, 80],
            Formula = "RSV = 100*(C - LL)/(HH - LL) over p (50 when flat); K = ((k-1)K[-1] + RSV)/k and D = ((d-1)D[-1] + K)/d, both starting from 50; J = 3K - 2D.",
            Run = (c, f) =>
            {
                var p = c.I(0);
                var k = c.I(1);
                var d = c.I(2);
                var n = c.N;
                // Raw stochastic of high, low and close into W(0); it is 50 on a flat window.
                StochRaw(c, c.H, c.L, c.C, p, c.W(0), f);
                for (var i = f; i < n; i++)
                {
                    // No raw value yet: K, D and J stay empty.
                    if (double.IsNaN(c.W(0)[i]))
                    {
                        c.Out[0][i] = c.Out[1][i] = c.Out[2][i] = double.NaN;
                        continue;
                    }

                    // K and D start from 50 on the first bar with a raw value; later bars read
                    // their own previous outputs.
                    var prevK = i == 0 || double.IsNaN(c.Out[0][i - 1]) ? 50 : c.Out[0][i - 1];
                    var prevD = i == 0 || double.IsNaN(c.Out[1][i - 1]) ? 50 : c.Out[1][i - 1];
                    // Example with k = d = 3 and RSV 80: K = (2*50 + 80)/3 = 60, D = (2*50 + 60)/3
                    // = 53.33, J = 180 - 106.67 = 73.33.
                    var ck = ((k - 1) * prevK + c.W(0)[i]) / k;
                    var cd = ((d - 1) * prevD + ck) / d;
                    c.Out[0][i] = ck;
                    c.Out[1][i] = cd;
                    c.Out[2][i] = 3 * ck - 2 * cd;
                }
            }
        };

        yield return new IndicatorDef
        {
            Id = "disparity",
            Short = "BIAS",
            Group = IndicatorGroup.Momentum,
            NameAr = "مؤشر التباعد BIAS",
            NameEn = "Bias (Disparity)",
            Params = [Period(6, "period1", "الفترة 1", "Period 1"),
                      Period(12, "period2", "الفترة 2", "Period 2"),
                      Period(24, "period3", "الفترة 3", "Period 3")],
            Outputs = [Line("BIAS1", Teal), Line("BIAS2", Orange), Line("BIAS3", Purple)],
            Levels = [0],
            Formula = "BIASk = 100 * (C - SMA(C, pk)) / SMA(C, pk) for each of the three periods.",
            Run = (c, f) =>
            {
                // Period k's SMA goes to W(k) and its bias to Out[k], for k = 0..2.
                for (var k = 0; k < 3; k++)
                {
                    // avg is declared inside the loop, so each Map lambda reads its own period's
                    // SMA.
                    var avg = c.W(k);
                    Ta.Sma(c.C, c.I(k), avg, f, c.N);
                    Ta.Map(c.Out[k], f, c.N, i => 100 * Ta.Div(c.C[i] - avg[i], avg[i]));
                }
            }
        };
    }

    // ---- momentum ----------------------------------------------------------

    private static IndicatorDef DeMarker()
        => Pane("demarker", "DeM", IndicatorGroup.Momentum, "ديمارك", "DeMarker",
                [Period(14)], [Line("DeMarker", Teal)],
                "DeMax = H - H[-1] when higher, else 0; DeMin = L[-1] - L when lower, else 0 (from the second bar); DeM = SMA(DeMax, p) / (SMA(DeMax, p) + SMA(DeMin, p)), 0 when that is 0 (MT5).",
                (c, f) =>
                {
                    // DeMax only counts a higher high; a lower or equal high gives 0. Bar 0 has no
                    // previous high.
                    Ta.Map(c.W(0), f, c.N,
                           i => i == 0 ? double.NaN : c.H[i] > c.H[i - 1] ? c.H[i] - c.H[i - 1] : 0);
                    Ta.Map(c.W(1), f, c.N,
                           i => i == 0 ? double.NaN : c.L[i - 1] > c.L[i] ? c.L[i - 1] - c.L[i] : 0);
                    // W(2) and W(3) hold the p-bar SMAs of DeMax and DeMin.
                    Ta.Sma(c.W(0), c.I(0), c.W(2), f, c.N);
                    Ta.Sma(c.W(1), c.I(0), c.W(3), f, c.N);
                    Ta.Map(c.Out[0], f, c.N, i =>
                    {
                        var max = c.W(2)[i];
                        var min = c.W(3)[i];
                        // Either SMA still empty leaves the bar empty; zero movement on both sides
                        // gives 0.
                        if (double.IsNaN(max) || double.IsNaN(min)) return double.NaN;
                        return max + min == 0 ? 0 : max / (max + min);
                    });
                }, [0.3, 0.7], (0, 1));

    private static IndicatorDef Pmo()
        => Pane("pmo", "PMO", IndicatorGroup.Momentum, "مذبذب الزخم السعري",
                "Price Momentum Oscillator",
                [Period(35, "smooth1", "التمهيد 1", "Smoothing 1"),
                 Period(20, "smooth2", "التمهيد 2", "Smoothing 2"),
                 Period(10, "signal", "الإشارة", "Signal")],
                [Line("PMO", Teal), Line("Signal", Orange)],
                "ROC = 100*(C/C[-1] - 1); S1 = 10 * smooth(ROC, s1); PMO = smooth(S1, s2), smooth = average of the first p then x += (2/p)*(value - x); Signal = EMA(PMO, signal).",
                (c, f) =>
                {
                    // p1 and p2 are the two smoothing lengths; the signal period is read directly
                    // below.
                    var p1 = c.I(0);
                    var p2 = c.I(1);
                    // One-bar ROC in percent; bar 0 has none.
                    Ta.Map(c.W(0), f, c.N, i => i == 0 ? double.NaN : 100 * (Ta.Div(c.C[i], c.C[i - 1]) - 1));
                    // The extra argument 2/p1 sets the smoothing weight, 2/35 = 0.057 here instead
                    // of 2/(p + 1).
                    Ta.Ema(c.W(0), p1, c.W(1), f, c.N, 2.0 / p1);
                    // Scaled by 10 between the two smoothings, as the formula states.
                    Ta.Map(c.W(2), f, c.N, i => 10 * c.W(1)[i]);
                    // The second smoothing uses 2/p2, 0.1 with p2 = 20, and writes PMO into
                    // Out[0].
                    Ta.Ema(c.W(2), p2, c.Out[0], f, c.N, 2.0 / p2);
                    Ta.Ema(c.Out[0], c.I(2), c.Out[1], f, c.N);
                }, [0]);

    private static IndicatorDef Cfo()
        => Pane("cfo", "CFO", IndicatorGroup.Momentum, "مذبذب التنبؤ لتشاندي",
                "Chande Forecast Oscillator",
                [Period(14)], [Line("CFO", Teal)],
                "F = end point of the least-squares line through the last p closes; CFO = 100 * (C - F) / C.",
                (c, f) => Ta.Map(c.Out[0], f, c.N,
                                 i => i < c.I(0) - 1 || c.C[i] == 0
                                          ? double.NaN
                                          : 100 * (c.C[i] - Ta.Regression(c.C, i, c.I(0)).b) / c.C[i]),
                [0]);

    private static IndicatorDef Er()
        => Pane("er", "ER", IndicatorGroup.Momentum, "نسبة الكفاءة لكوفمان",
                "Kaufman Efficiency Ratio",
                [Period(10)], [Line("ER", Teal)],
                "ER = |C - C[p]| / sum(|C - C[-1]|, p), 0 when the path is 0.",
                (c, f) => Ta.Map(c.Out[0], f, c.N, i =>
                {
                    // The net move over p bars against the summed one-bar path; the first value is
                    // at bar p.
                    var p = c.I(0);
                    if (i < p) return double.NaN;
                    var path = 0.0;
                    for (var j = i - p + 1; j <= i; j++)
                        path += Math.Abs(c.C[j] - c.C[j - 1]);
                    // Example: a net move of 4 over a path of 10 gives 0.4. A straight run gives
                    // 1.
                    return path == 0 ? 0 : Math.Abs(c.C[i] - c.C[i - p]) / path;
                }), null, (0, 1));

    /// <summary>
    /// The RSI from the smoothed gain and loss: 100 when there is no loss, 50 when neither,
    /// NaN while either is missing.
    /// </summary>
    internal static double RsiValue(double gain, double loss)
    {
        // An empty average on either side yields an empty RSI.
        if (double.IsNaN(gain) || double.IsNaN(loss))
            return double.NaN;
        // Example: average gain 2 and loss 1 give 100 - 100/3 = 66.67. No loss gives 100, and
        // neither gain nor loss gives 50.
        return loss == 0 ? gain == 0 ? 50 : 100 : 100 - 100 / (1 + gain / loss);
    }

    internal static void Rsi(Calc c, double[] src, int p, double[] dst, int f, int w)
    {
        // w picks the four scratch slots W(w)..W(w + 3), so two calls in one Run must pass offsets
        // at least 4 apart.
        var n = c.N;
        // Every value up to the series' first good one stays empty; the average
        // below then runs from that value.
        var first = Ta.First(src, n);
        Ta.Map(c.W(w), f, n, i => i <= first ? double.NaN : Math.Max(src[i] - src[i - 1], 0));
        Ta.Map(c.W(w + 1), f, n, i => i <= first ? double.NaN : Math.Max(src[i - 1] - src[i], 0));
        // Wilder smoothing of gains and losses into W(w + 2) and W(w + 3).
        Ta.Rma(c.W(w), p, c.W(w + 2), f, n);
        Ta.Rma(c.W(w + 1), p, c.W(w + 3), f, n);
        Ta.Map(dst, f, n, i => RsiValue(c.W(w + 2)[i], c.W(w + 3)[i]));
    }

    /// <summary>The non-smoothed %K of the Stochastic oscillator: where the close is between
    /// the lowest low and highest high of the last p bars (current one included); 50 when
    /// they are the same.</summary>
    internal static void StochRaw(Calc c, double[] high, double[] low, double[] close,
                                  int p, double[] dst, int f)
    {
        // The window only starts counting from the first value Ta.First reports.
        var first = Ta.First(close, c.N); // a period's worth of values from it stay empty
        for (var i = f; i < c.N; i++)
        {
            // Bars before first + p - 1 lack a full window of p values.
            if (i < first + p - 1)
            {
                dst[i] = double.NaN;
                continue;
            }

            // The scan starts from the current bar and widens over the p - 1 bars before it.
            var hi = high[i];
            var lo = low[i];
            for (var j = i - p + 1; j < i; j++)
            {
                hi = Math.Max(hi, high[j]);
                lo = Math.Min(lo, low[j]);
            }

            // Example: low 90, high 110, close 105 gives 75.
            dst[i] = hi == lo ? 50 : 100 * (close[i] - lo) / (hi - lo);
        }
    }

    /// <summary>MACD line, its signal (an EMA of the line) and the histogram; absolute when
    /// <paramref name="percent"/> is false, percentage (100 * (fast - slow)/slow) when true.</summary>
    internal static void Macd(Calc c, int fast, int slow, int signal, int f, bool percent)
    {
        var n = c.N;
        // Fast and slow EMAs go to W(0) and W(1).
        Ta.Ema(c.C, fast, c.W(0), f, n);
        Ta.Ema(c.C, slow, c.W(1), f, n);
        // With percent true the gap is divided by the slow EMA: 101 against 100 gives 1.
        Ta.Map(c.Out[1], f, n, i =>
            percent ? 100 * Ta.Div(c.W(0)[i] - c.W(1)[i], c.W(1)[i]) : c.W(0)[i] - c.W(1)[i]);
        // The signal is an EMA of the line, and the histogram the line minus it, in Out[0].
        Ta.Ema(c.Out[1], signal, c.Out[2], f, n);
        Ta.Map(c.Out[0], f, n, i => c.Out[1][i] - c.Out[2][i]);
    }

    /// <summary>
    /// The stochastic of <paramref name="src"/> over <paramref name="p"/> values into
    /// <paramref name="raw"/> (the previous value when the range is flat), smoothed into
    /// <paramref name="dst"/> by dst += factor * (raw - dst), starting at the first raw value.
    /// <paramref name="raw"/> and <paramref name="dst"/> are the caller's.
    /// </summary>
    private static void SmoothStoch(double[] src, int p, double factor, double[] raw,
                                    double[] dst, int f, int n)
    {
        // As in StochRaw, the window counts from the first value Ta.First reports for src.
        var first = Ta.First(src, n); // a period's worth of values from it stay empty
        for (var i = f; i < n; i++)
        {
            // Before a full window both raw and dst stay empty.
            if (i < first + p - 1)
            {
                raw[i] = dst[i] = double.NaN;
                continue;
            }

            // The same window scan as StochRaw, but over one series instead of separate highs and
            // lows.
            var hh = src[i];
            var ll = src[i];
            for (var j = i - p + 1; j < i; j++)
            {
                hh = Math.Max(hh, src[j]);
                ll = Math.Min(ll, src[j]);
            }

            // wide is false only on the first computed bar, which has no previous raw or smoothed
            // value.
            var wide = i > first + p - 1;
            // A flat window repeats the previous raw value, or gives 0 on the first bar.
            raw[i] = hh > ll ? 100 * (src[i] - ll) / (hh - ll) : wide ? raw[i - 1] : 0;
            // The first bar copies raw; after that dst moves factor of the way toward raw: factor
            // 0.5, dst 40, raw 80 gives 60.
            dst[i] = wide ? dst[i - 1] + factor * (raw[i] - dst[i - 1]) : raw[i];
        }
    }

    // ---- volatility --------------------------------------------------------

    private static IEnumerable<IndicatorDef> Volatility()
    {
        yield return Pane("atr", "ATR", IndicatorGroup.Volatility, "متوسط المدى الحقيقي",
                          "Average True Range",
                          [Period(14)], [Line("ATR", Teal)],
                          "TR = max(H, C[-1]) - min(L, C[-1]) from the second bar; ATR[p] = mean(TR[1..p]); ATR = ATR[-1] + (TR - TR[-p]) / p (MT5).",
                          (c, f) =>
                          {
                              var p = c.I(0);
                              var n = c.N;
                              // True range per bar into W(0); bar 0 has none.
                              Ta.TrueRange(c, c.W(0), f);
                              for (var i = f; i < n; i++)
                              {
                                  // The first mean needs TR from bar 1 to bar p, so bars before p
                                  // stay empty.
                                  if (i < p)
                                  {
                                      c.Out[0][i] = double.NaN;
                                      continue;
                                  }

                                  if (i == p)
                                  {
                                      var sum = 0.0;
                                      // The loop always sums bars 1..p, so the seed does not
                                      // depend on f.
                                      for (var j = 1; j <= p; j++)
                                          sum += c.W(0)[j];
                                      c.Out[0][i] = sum / p;
                                      continue;
                                  }

                                  // Sliding mean: add the newest TR and drop the one p bars back.
                                  // Example with p = 3: TRs 2, 4, 3 give 3; a next TR of 5 gives 3
                                  // + (5 - 2)/3 = 4.
                                  c.Out[0][i] = c.Out[0][i - 1] + (c.W(0)[i] - c.W(0)[i - p]) / p;
                              }
                          });

        yield return Starc();

        yield return Pane("natr", "NATR", IndicatorGroup.Volatility, "متوسط المدى الحقيقي بالنسبة",
                          "Normalized ATR",
                          [Period(14)], [Line("NATR", Teal)],
                          "100 * ATR(p) / C.",
                          (c, f) =>
                          {
                              // ATR into W(1), with W(0) as scratch.
                              Ta.Atr(c, c.I(0), c.W(0), c.W(1), f);
                              // ATR as a percentage of the close, comparable across price levels.
                              Ta.Map(c.Out[0], f, c.N, i => 100 * Ta.Div(c.W(1)[i], c.C[i]));
                          });

        yield return Pane("tr", "TR", IndicatorGroup.Volatility, "المدى الحقيقي", "True Range",
                          System.Array.Empty<ParamDef>(),
                          [new OutputDef("TR", Plot.Histogram, Teal)],
                          "max(H - L, |H - C[-1]|, |L - C[-1]|); none on the first bar.",
                          (c, f) => Ta.TrueRange(c, c.Out[0], f));

        yield return Pane("stddev", "StdDev", IndicatorGroup.Volatility, "الانحراف المعياري",
                          "Standard Deviation",
                          [Period(20)], [Line("StdDev", Purple)],
                          "Population standard deviation of the last p closes.",
                          (c, f) => Ta.StdDev(c.C, c.I(0), c.Out[0], f, c.N));

        yield return Pane("variance", "Variance", IndicatorGroup.Volatility, "التباين", "Variance",
                          [Period(20)], [Line("Variance", Purple)],
                          "Population variance of the last p closes.",
                          (c, f) =>
                          {
                              // Variance is computed by squaring the standard deviation rather
                              // than on its own.
                              Ta.StdDev(c.C, c.I(0), c.W(0), f, c.N);
                              Ta.Map(c.Out[0], f, c.N, i => c.W(0)[i] * c.W(0)[i]);
                          });

        yield return Pane("hv", "HV", IndicatorGroup.Volatility, "التذبذب التاريخي",
                          "Historical Volatility",
                          [Period(20), Period(252, "annual", "أيام السنة", "Bars per year")],
                          [Line("HV", Orange)],
                          "100 * population standard deviation of ln(C/C[-1]) over p * sqrt(bars per year).",
                          (c, f) =>
                          {
                              // Log return of each bar against the previous close; bar 0 has none.
                              Ta.Map(c.W(0), f, c.N, i => i == 0 ? double.NaN : Math.Log(c.C[i] / c.C[i - 1]));
                              Ta.StdDev(c.W(0), c.I(0), c.W(1), f, c.N);
                              // Annualised by the square root of bars per year: a deviation of
                              // 0.01 with 252 gives 100 * 0.01 * 15.87 = 15.87.
                              Ta.Map(c.Out[0], f, c.N, i => 100 * c.W(1)[i] * Math.Sqrt(c.I(1)));
                          });

        yield return Pane("bbpercent", "%B", IndicatorGroup.Volatility, "بولنجر %B",
                          "Bollinger %B",
                          [Period(20), Real("deviation", "الانحراف", "Deviations", 2, 0.1, 10)],
                          [Line("%B", Teal)],
                          "(C - Lower)/(Upper - Lower) of Bollinger Bands(p, k).",
                          (c, f) =>
                          {
                              // SMA into W(0) and standard deviation into W(1) over the same
                              // period, as the bands use them.
                              Ta.Sma(c.C, c.I(0), c.W(0), f, c.N);
                              Ta.StdDev(c.C, c.I(0), c.W(1), f, c.N);
                              // Upper minus lower equals 2 * k * sigma, so the close at the lower
                              // band gives 0 and at the upper band gives 1.
                              Ta.Map(c.Out[0], f, c.N, i =>
                                  Ta.Div(c.C[i] - (c.W(0)[i] - c.P[1] * c.W(1)[i]),
                                         2 * c.P[1] * c.W(1)[i]));
                          }, [0, 1]);

        yield return Pane("bbwidth", "BBW", IndicatorGroup.Volatility, "عرض بولنجر",
                          "Bollinger Bandwidth",
                          [Period(20), Real("deviation", "الانحراف", "Deviations", 2, 0.1, 10)],
                          [Line("BBW", Teal)],
                          "100 * (Upper - Lower) / Middle of Bollinger Bands(p, k).",
                          (c, f) =>
                          {
                              Ta.Sma(c.C, c.I(0), c.W(0), f, c.N);
                              Ta.StdDev(c.C, c.I(0), c.W(1), f, c.N);
                              // Band width 2 * k * sigma as a percentage of the middle: sigma 1, k
                              // 2, middle 100 gives 4.
                              Ta.Map(c.Out[0], f, c.N,
                                     i => 100 * Ta.Div(2 * c.P[1] * c.W(1)[i], c.W(0)[i]));
                          });

        yield return Pane("chaikinvol", "ChVol", IndicatorGroup.Volatility, "تذبذب تشايكن",
                          "Chaikin Volatility",
                          [Period(10, "ema", "فترة EMA", "EMA period"),
                           Period(10, "roc", "فترة التغير", "ROC period")],
                          [Line("ChVol", Orange)],
                          "As MT5: E = EMA(H - L, e) with MT5's average from bar 0; CHV = 100*(E - E[r])/E[r] (0 when E[r] is 0), shown from bar e+r-1.",
                          (c, f) =>
                          {
                              var p = c.I(0);
                              var r = c.I(1);
                              // The bar range into W(0) and its average into W(1), from bar 0.
                              Ta.Map(c.W(0), f, c.N, i => c.H[i] - c.L[i]);
                              Ta.EmaMt5(c.W(0), p, 0, c.W(1), f, c.N);
                              Ta.Map(c.Out[0], f, c.N, i =>
                              {
                                  // The ratio needs the average r bars back, and the average
                                  // itself has had its settling bars, so the first value is at p +
                                  // r - 1, which is 19 with the defaults.
                                  if (i < p + r - 1)
                                      return double.NaN;
                                  var prev = c.W(1)[i - r];
                                  // Example: the average rises from 2 to 2.5 over r bars, giving
                                  // 25. A zero base gives 0.
                                  return prev == 0 ? 0 : 100 * (c.W(1)[i] - prev) / prev;
                              });
                          }, [0]);

        yield return Pane("ulcer", "Ulcer", IndicatorGroup.Volatility, "مؤشر القرحة",
                          "Ulcer Index",
                          [Period(14)], [Line("Ulcer", Red)],
                          "D = 100*(C - highest close of p)/highest close; Ulcer = sqrt(mean of D^2 over p).",
                          (c, f) =>
                          {
                              var p = c.I(0);
                              var n = c.N;
                              // Highest close over p into W(0), then the squared percent drawdown
                              // from it into W(1).
                              Ta.Highest(c.C, p, c.W(0), f, n);
                              Ta.Map(c.W(1), f, n, i => Math.Pow(100 * Ta.Div(c.C[i] - c.W(0)[i], c.W(0)[i]), 2));
                              Ta.Sma(c.W(1), p, c.W(2), f, n);
                              // Root of the mean squared drawdown: drawdowns of 0 and -2 over two
                              // bars give sqrt(2) = 1.41.
                              Ta.Map(c.Out[0], f, n, i => Math.Sqrt(c.W(2)[i]));
                          });

        yield return Pane("rvoli", "RVolI", IndicatorGroup.Volatility, "مؤشر التذبذب النسبي",
                          "Relative Volatility Index",
                          [Period(10, "stddev", "فترة الانحراف", "StdDev period"),
                           Period(14, "smooth", "التمهيد", "Smoothing")],
                          [Line("RVolI", Orange)],
                          "S = StdDev(C, s); up = S when C > C[-1] else 0, down = S when C < C[-1] else 0; RVolI = 100*RMA(up, m)/(RMA(up, m) + RMA(down, m)).",
                          (c, f) =>
                          {
                              var n = c.N;
                              // Standard deviation of the closes into W(0) over the first period.
                              Ta.StdDev(c.C, c.I(0), c.W(0), f, n);
                              // An up close carries the deviation into W(1) and a down close into
                              // W(2). A flat close adds 0 to both.
                              Ta.Map(c.W(1), f, n, i =>
                                  i == 0 || double.IsNaN(c.W(0)[i]) ? double.NaN : c.C[i] > c.C[i - 1] ? c.W(0)[i] : 0);
                              Ta.Map(c.W(2), f, n, i =>
                                  i == 0 || double.IsNaN(c.W(0)[i]) ? double.NaN : c.C[i] < c.C[i - 1] ? c.W(0)[i] : 0);
                              Ta.Rma(c.W(1), c.I(1), c.W(3), f, n);
                              Ta.Rma(c.W(2), c.I(1), c.W(4), f, n);
                              // Both sides zero gives the neutral 50; otherwise the up side's
                              // share times 100.
                              Ta.Map(c.Out[0], f, n, i => c.W(3)[i] + c.W(4)[i] == 0
                                  ? 50
                                  : 100 * Ta.Div(c.W(3)[i], c.W(3)[i] + c.W(4)[i]));
                          }, [40, 60], (0, 100));

        yield return Pane("avgrange", "AvgRange", IndicatorGroup.Volatility, "متوسط المدى",
                          "Average Range",
                          [Period(14)], [Line("Range", Teal)],
                          "SMA(H - L, p).",
                          (c, f) =>
                          {
                              // Plain high minus low, without the previous close, unlike the true
                              // range.
                              Ta.Map(c.W(0), f, c.N, i => c.H[i] - c.L[i]);
                              Ta.Sma(c.W(0), c.I(0), c.Out[0], f, c.N);
                          });

        yield return new IndicatorDef
        {
            Id = "zscore",
            Short = "Z",
            Group = IndicatorGroup.Volatility,
            NameAr = "الدرجة المعيارية Z",
            NameEn = "Z-Score",
            Params = [Period(20)],
            Outputs = [Line("Z", Teal)],
            Levels = [-2, 0, 2],
            Formula = "(C - SMA(C, p)) / StdDev(C, p).",
            Run = (c, f) =>
            {
                // SMA in W(0) and standard deviation in W(1) over the same period.
                Ta.Sma(c.C, c.I(0), c.W(0), f, c.N);
                Ta.StdDev(c.C, c.I(0), c.W(1), f, c.N);
                // Example: close 104, mean 100, deviation 2 gives 2.
                Ta.Map(c.Out[0], f, c.N, i => Ta.Div(c.C[i] - c.W(0)[i], c.W(1)[i]));
            }
        };

        yield return Pane("donchianwidth", "DCW", IndicatorGroup.Volatility, "عرض قناة دونشيان",
                          "Donchian Width",
                          [Period(20)], [Line("Width", Teal)],
                          "Highest high - lowest low of p bars.",
                          (c, f) =>
                          {
                              // Highest high and lowest low into W(0) and W(1); their difference
                              // is the channel width.
                              Ta.Highest(c.H, c.I(0), c.W(0), f, c.N);
                              Ta.Lowest(c.L, c.I(0), c.W(1), f, c.N);
                              Ta.Map(c.Out[0], f, c.N, i => c.W(0)[i] - c.W(1)[i]);
                          });

        yield return Pane("stderr", "StdErr", IndicatorGroup.Volatility, "الخطأ المعياري",
                          "Standard Error",
                          [Period(20)], [Line("StdErr", Purple)],
                          "Standard error of the least-squares line through the last p closes: sqrt(sum of squared residuals / (p - 2)).",
                          (c, f) => Ta.Map(c.Out[0], f, c.N, i => i < c.I(0) - 1 ? double.NaN : Ta.Regression(c.C, i, c.I(0)).se));
    }

    /// <summary>STARC Bands: an SMA of the closes with the ATR on either side.</summary>
    private static IndicatorDef Starc()
        => new()
        {
            Id = "starc",
            Short = "STARC",
            Group = IndicatorGroup.Volatility,
            NameAr = "نطاقات ستارك",
            NameEn = "STARC Bands",
            Overlay = true,
            Params =
            [
                Period(6, "smaPeriod", "فترة المتوسط", "SMA period"),
                Period(15, "atrPeriod", "فترة ATR", "ATR period"),
                Real("mult", "المضاعف", "Multiplier", 2, 0.1, 10)
            ],
            Outputs = [Line("Upper", Orange), Line("Middle", Grey), Line("Lower", Orange)],
            Formula = "Middle = SMA(C, s); Upper/Lower = Middle ± m * ATR(a) (Wilder, TR from the second bar).",
            Run = (c, f) =>
            {
                // The middle band is the SMA, written straight into Out[1]; Outputs run Upper,
                // Middle, Lower.
                Ta.Sma(c.C, c.I(0), c.Out[1], f, c.N);
                // ATR over its own period into W(1), with W(0) as scratch.
                Ta.Atr(c, c.I(1), c.W(0), c.W(1), f);
                // Bands sit the multiplier times ATR around the middle.
                Ta.Map(c.Out[0], f, c.N, i => c.Out[1][i] + c.P[2] * c.W(1)[i]);
                Ta.Map(c.Out[2], f, c.N, i => c.Out[1][i] - c.P[2] * c.W(1)[i]);
            }
        };

    // ---- volume ------------------------------------------------------------

    private static IEnumerable<IndicatorDef> Volume()
    {
        // Yields the Volume folder; the first entry simply copies each bar's volume.
        yield return Pane("volume", "Volume", IndicatorGroup.Volume, "الحجم", "Volume",
                          System.Array.Empty<ParamDef>(),
                          [new OutputDef("Volume", Plot.Histogram, Teal)],
                          "Tick volume of each bar.",
                          (c, f) => Ta.Map(c.Out[0], f, c.N, i => c.V[i]));

        yield return Pane("volumema", "VolMA", IndicatorGroup.Volume, "متوسط الحجم",
                          "Volume Moving Average",
                          [Period(20)],
                          [new OutputDef("Volume", Plot.Histogram, Grey), Line("MA", Orange)],
                          "Volume and SMA(V, p).",
                          (c, f) =>
                          {
                              // Raw volume as a histogram in Out[0], with its SMA as a line in
                              // Out[1].
                              Ta.Map(c.Out[0], f, c.N, i => c.V[i]);
                              Ta.Sma(c.V, c.I(0), c.Out[1], f, c.N);
                          });

        // OBV reads its own previous value, so bars must be produced in rising order and an
        // earlier bar must keep its value when f is above 0.
        yield return Pane("obv", "OBV", IndicatorGroup.Volume, "حجم التوازن", "On Balance Volume",
                          System.Array.Empty<ParamDef>(), [Line("OBV", Teal)],
                          "OBV[0] = 0; adds V when C > C[-1], subtracts it when C < C[-1].",
                          (c, f) => Ta.Map(c.Out[0], f, c.N,
                              i => i == 0 ? 0.0 : c.Out[0][i - 1] + (c.C[i] > c.C[i - 1] ? c.V[i] : c.C[i] < c.C[i - 1] ? -c.V[i] : 0)));

        // A running sum: each bar adds MFM times volume to the previous total, starting from 0
        // before bar 0.
        yield return Pane("ad", "A/D", IndicatorGroup.Volume, "التجميع والتوزيع",
                          "Accumulation/Distribution",
                          System.Array.Empty<ParamDef>(), [Line("A/D", Teal)],
                          "MFM = ((C - L) - (H - C))/(H - L), 0 when H = L; A/D = running sum of MFM*V from 0.",
                          (c, f) => Ta.Map(c.Out[0], f, c.N,
                              i => (i == 0 ? 0.0 : c.Out[0][i - 1]) + Mfm(c, i) * c.V[i]));

        yield return Pane("cmf", "CMF", IndicatorGroup.Volume, "تدفق أموال تشايكن",
                          "Chaikin Money Flow",
                          [Period(20)], [new OutputDef("CMF", Plot.Histogram, Teal)],
                          "sum(MFM*V, p) / sum(V, p).",
                          (c, f) =>
                          {
                              // Money flow volume per bar into W(0); its p-bar sum in W(1) is
                              // divided by the summed volume in W(2).
                              Ta.Map(c.W(0), f, c.N, i => Mfm(c, i) * c.V[i]);
                              Ta.Sum(c.W(0), c.I(0), c.W(1), f, c.N);
                              Ta.Sum(c.V, c.I(0), c.W(2), f, c.N);
                              Ta.Map(c.Out[0], f, c.N, i => Ta.Div(c.W(1)[i], c.W(2)[i]));
                          }, [0]);

        yield return Pane("chaikinosc", "ChOsc", IndicatorGroup.Volume, "مذبذب تشايكن",
                          "Chaikin Oscillator",
                          [Period(3, "fast", "السريع", "Fast"), Period(10, "slow", "البطيء", "Slow")],
                          [Line("ChOsc", Teal)],
                          "As MT5: EMA(A/D, fast) - EMA(A/D, slow) with MT5's averages from bar 0, shown from bar slow.",
                          (c, f) =>
                          {
                              // A/D built the same way as the A/D entry but kept in W(0).
                              Ta.Map(c.W(0), f, c.N,
                                     i => (i == 0 ? 0.0 : c.W(0)[i - 1]) + Mfm(c, i) * c.V[i]);
                              // Both averages run from bar 0 into W(1) and W(2).
                              Ta.EmaMt5(c.W(0), c.I(0), 0, c.W(1), f, c.N);
                              Ta.EmaMt5(c.W(0), c.I(1), 0, c.W(2), f, c.N);
                              // Shown from bar slow, 10 with the defaults.
                              Ta.Map(c.Out[0], f, c.N, i => i < c.I(1) ? double.NaN : c.W(1)[i] - c.W(2)[i]);
                          }, [0]);

        yield return Pane("mfi", "MFI", IndicatorGroup.Volume, "مؤشر تدفق الأموال", "Money Flow Index",
                          [Period(14)], [Line("MFI", Orange)],
                          "TP = (H+L+C)/3, flow = TP*V; positive when TP > TP[-1], negative when lower; MFI = 100*pos/(pos + neg) over p (50 when both 0).",
                          (c, f) =>
                          {
                              var p = c.I(0);
                              var n = c.N;
                              // Typical price into W(0).
                              Ta.Map(c.W(0), f, n, i => (c.H[i] + c.L[i] + c.C[i]) / 3);
                              // Positive flow is counted only when the typical price rose; an
                              // unchanged one counts on neither side.
                              Ta.Map(c.W(1), f, n, i => i == 0 ? double.NaN : c.W(0)[i] > c.W(0)[i - 1] ? c.W(0)[i] * c.V[i] : 0);
                              Ta.Map(c.W(2), f, n, i => i == 0 ? double.NaN : c.W(0)[i] < c.W(0)[i - 1] ? c.W(0)[i] * c.V[i] : 0);
                              Ta.Sum(c.W(1), p, c.W(3), f, n);
                              Ta.Sum(c.W(2), p, c.W(4), f, n);
                              // Empty while the sums are; no flow on either side gives 50.
                              Ta.Map(c.Out[0], f, n, i => double.IsNaN(c.W(3)[i]) ? double.NaN : c.W(3)[i] + c.W(4)[i] == 0 ? 50 : 100 * c.W(3)[i] / (c.W(3)[i] + c.W(4)[i]));
                          }, [20, 80], (0, 100));

        yield return Pane("force", "Force", IndicatorGroup.Volume, "مؤشر القوة", "Force Index",
                          [Period(13)], [Line("Force", Teal)],
                          "As MT5 (its default simple average): MA = SMA(C, p); Force = V * (MA - MA[-1]), from bar p.",
                          (c, f) =>
                          {
                              var p = c.I(0);
                              // The simple average goes to W(0); Force uses only its one-bar
                              // change.
                              Ta.Sma(c.C, p, c.W(0), f, c.N);
                              // Volume times the average's change: 1000 times a rise of 0.2 gives
                              // 200. Shown from bar p, where the previous average exists.
                              Ta.Map(c.Out[0], f, c.N,
                                     i => i < p ? double.NaN : c.V[i] * (c.W(0)[i] - c.W(0)[i - 1]));
                          }, [0]);

        yield return Pane("eom", "EOM", IndicatorGroup.Volume, "سهولة الحركة", "Ease of Movement",
                          [Period(14)], [Line("EOM", Teal)],
                          "move = (H+L)/2 - (H[-1]+L[-1])/2; EMV = move*(H - L)/V (0 when V = 0 or H = L); EOM = SMA(EMV, p).",
                          (c, f) =>
                          {
                              // The midpoint's move times the range, divided by volume. A bar with
                              // no volume or no range counts 0.
                              Ta.Map(c.W(0), f, c.N,
                                     i => i == 0
                                              ? double.NaN
                                              : c.V[i] == 0 || c.H[i] == c.L[i]
                                                  ? 0
                                                  : ((c.H[i] + c.L[i]) / 2 - (c.H[i - 1] + c.L[i - 1]) / 2)
                                                    * (c.H[i] - c.L[i]) / c.V[i]);
                              Ta.Sma(c.W(0), c.I(0), c.Out[0], f, c.N);
                          }, [0]);

        yield return Pane("vosc", "VO", IndicatorGroup.Volume, "مذبذب الحجم", "Volume Oscillator",
                          [Period(5, "fast", "السريع", "Fast"), Period(10, "slow", "البطيء", "Slow")],
                          [Line("VO", Teal)],
                          "100 * (EMA(V, fast) - EMA(V, slow)) / EMA(V, slow) (the usual definition; not in MT5).",
                          (c, f) =>
                          {
                              // The two volume EMAs go to W(0) and W(1); the output is their
                              // percent gap.
                              Ta.Ema(c.V, c.I(0), c.W(0), f, c.N);
                              Ta.Ema(c.V, c.I(1), c.W(1), f, c.N);
                              Ta.Map(c.Out[0], f, c.N,
                                     i => 100 * Ta.Div(c.W(0)[i] - c.W(1)[i], c.W(1)[i]));
                          }, [0]);

        // The Volume Ratio comes from Vr below.
        yield return Vr();

        // A running sum of volume times the relative close change; 1000 shares on a 2% rise add
        // 20.
        yield return Pane("pvt", "PVT", IndicatorGroup.Volume, "اتجاه السعر والحجم",
                          "Price Volume Trend",
                          System.Array.Empty<ParamDef>(), [Line("PVT", Teal)],
                          "PVT[0] = 0; PVT += V*(C - C[-1])/C[-1].",
                          (c, f) => Ta.Map(c.Out[0], f, c.N,
                              i => i == 0 ? 0.0 : c.Out[0][i - 1] + c.V[i] * Ta.Div(c.C[i] - c.C[i - 1], c.C[i - 1])));

        // Only bars with falling volume move the index, by the close's ratio. Starting at 1000, a
        // close from 100 to 102 on lower volume gives 1020.
        yield return Pane("nvi", "NVI", IndicatorGroup.Volume, "مؤشر الحجم السالب",
                          "Negative Volume Index",
                          System.Array.Empty<ParamDef>(), [Line("NVI", Teal)],
                          "NVI[0] = 1000; when V < V[-1]: NVI *= C/C[-1], else unchanged.",
                          (c, f) => Ta.Map(c.Out[0], f, c.N,
                              i => i == 0 ? 1000.0 : c.V[i] < c.V[i - 1] ? c.Out[0][i - 1] * c.C[i] / c.C[i - 1] : c.Out[0][i - 1]));

        // The mirror of NVI: only bars with rising volume move the index.
        yield return Pane("pvi", "PVI", IndicatorGroup.Volume, "مؤشر الحجم الموجب",
                          "Positive Volume Index",
                          System.Array.Empty<ParamDef>(), [Line("PVI", Teal)],
                          "PVI[0] = 1000; when V > V[-1]: PVI *= C/C[-1], else unchanged.",
                          (c, f) => Ta.Map(c.Out[0], f, c.N,
                              i => i == 0 ? 1000.0 : c.V[i] > c.V[i - 1] ? c.Out[0][i - 1] * c.C[i] / c.C[i - 1] : c.Out[0][i - 1]));

        yield return new IndicatorDef
        {
            Id = "vwap",
            Short = "VWAP",
            Group = IndicatorGroup.Volume,
            NameAr = "متوسط السعر الموزون بالحجم",
            NameEn = "Volume Weighted Average Price",
            Overlay = true,
            Outputs = [Line("VWAP", Yellow)],
            Formula = "Restarts every day (00:00 UTC): sum(TP*V) / sum(V) since the day's first bar, TP = (H+L+C)/3 (the usual session VWAP; not in MT5).",
            Run = (c, f) =>
            {
                // W(0) and W(1) carry the running price-volume and volume sums of the current day.
                var sp = c.W(0);
                var sv = c.W(1);
                for (var i = f; i < c.N; i++)
                {
                    // Time is divided into 86400-second days, so a new sum starts when the day
                    // number changes between bars.
                    var newDay = i == 0 || (long)Math.Floor(c.Bars.Time[i] / 86400.0) !=
                                 (long)Math.Floor(c.Bars.Time[i - 1] / 86400.0);
                    var p = newDay ? 0.0 : sp[i - 1];
                    var v = newDay ? 0.0 : sv[i - 1];
                    var add = (c.H[i] + c.L[i] + c.C[i]) / 3 * c.V[i];
                    // A bar whose product is NaN leaves both sums unchanged rather than poisoning
                    // the rest of the day.
                    if (!double.IsNaN(add))
                    {
                        p += add;
                        v += c.V[i];
                    }

                    sp[i] = p;
                    sv[i] = v;
                    // No volume yet in the day leaves the bar empty.
                    c.Out[0][i] = v == 0 ? double.NaN : p / v;
                }
            }
        };

        yield return new IndicatorDef
        {
            Id = "klinger",
            Short = "KVO",
            Group = IndicatorGroup.Volume,
            NameAr = "مذبذب حجم كلينجر",
            NameEn = "Klinger Volume Oscillator",
            Params = [Period(34, "fast", "السريع", "Fast"),
                      Period(55, "slow", "البطيء", "Slow"),
                      Period(13, "signal", "الإشارة", "Signal")],
            Outputs = [Line("KVO", Teal), Line("Signal", Red)],
            Levels = [0],
            Formula = "trend = +1 when H+L+C rises, -1 when it falls, else the previous trend (+1 at start); dm = H - L; cm = cm[-1] + dm while the trend holds, else dm[-1] + dm (cm = dm on bar 0); VF = 100*V*trend*|2*dm/cm - 1|; KVO = EMA(VF, fast) - EMA(VF, slow); Signal = EMA(KVO, signal).",
            Run = (c, f) =>
            {
                var n = c.N;
                for (var i = f; i < n; i++)
                {
                    var dm = c.H[i] - c.L[i];
                    // Bar 0 starts the trend at +1 with the cumulative range equal to its own
                    // range; it has no volume force.
                    if (i == 0)
                    {
                        c.W(0)[0] = 1;
                        c.W(1)[0] = dm;
                        c.W(2)[0] = double.NaN;
                        continue;
                    }

                    var hlc = c.H[i] + c.L[i] + c.C[i];
                    var prev = c.H[i - 1] + c.L[i - 1] + c.C[i - 1];
                    // An unchanged H+L+C keeps the previous trend.
                    var trend = hlc > prev ? 1.0 : hlc < prev ? -1.0 : c.W(0)[i - 1];
                    // While the trend holds the range accumulates; on a change it restarts from
                    // the previous bar's range plus this one.
                    var cm = trend == c.W(0)[i - 1] ? c.W(1)[i - 1] + dm : c.H[i - 1] - c.L[i - 1] + dm;
                    c.W(0)[i] = trend;
                    c.W(1)[i] = cm;
                    // Example: V = 1000, trend +1, dm = 2, cm = 8 gives 100 * 1000 * |0.5 - 1| =
                    // 50000. A zero cm gives 0.
                    c.W(2)[i] = cm == 0 ? 0 : 100 * c.V[i] * trend * Math.Abs(2 * dm / cm - 1);
                }

                // Fast and slow EMAs of the volume force go to W(3) and W(4), and the signal to
                // Out[1].
                Ta.Ema(c.W(2), c.I(0), c.W(3), f, n);
                Ta.Ema(c.W(2), c.I(1), c.W(4), f, n);
                Ta.Map(c.Out[0], f, n, i => c.W(3)[i] - c.W(4)[i]);
                Ta.Ema(c.Out[0], c.I(2), c.Out[1], f, n);
            }
        };

        yield return Pane("vroc", "VROC", IndicatorGroup.Volume, "معدل تغير الحجم",
                          "Volume Rate of Change",
                          [Period(14)], [Line("VROC", Teal)],
                          "100 * (V/V[p] - 1).",
                          (c, f) => Ta.Map(c.Out[0], f, c.N,
                              i => 100 * (Ta.Div(c.V[i], Ta.Back(c.V, i, c.I(0))) - 1)),
                          [0]);
    }

    /// <summary>The Volume Ratio: up volume against down volume over the last p bars, flat
    /// bars counted half to each side.</summary>
    private static IndicatorDef Vr()
        => Pane("vr", "VR", IndicatorGroup.Volume, "نسبة الحجم", "Volume Ratio",
                [Period(26)], [Line("VR", Teal)],
                "Over the last p bars: VR = 100 * (up volume + flat/2) / (down volume + flat/2); up, down, flat by the close against the previous close.",
                (c, f) => Ta.Map(c.Out[0], f, c.N, i =>
                {
                    // Every bar counts its volume as up, down or flat by comparing the close with
                    // the previous close, so the first value is at bar p.
                    var p = c.I(0);
                    if (i < p) return double.NaN;
                    var up = 0.0;
                    var down = 0.0;
                    var flat = 0.0;
                    for (var j = i - p + 1; j <= i; j++)
                    {
                        var d = c.C[j] - c.C[j - 1];
                        if (d > 0)
                            up += c.V[j];
                        else if (d < 0)
                            down += c.V[j];
                        else
                            flat += c.V[j];
                    }

                    // No down or flat volume leaves the bar empty. Example: up 300, down 200, flat
                    // 100 gives 350 / 250 * 100 = 140.
                    var den = down + flat / 2;
                    return den == 0 ? double.NaN : (up + flat / 2) / den * 100;
                }), [100]);

    // ---- Bill Williams' indicators and the rest of the levels --------------

    private static IEnumerable<IndicatorDef> WilliamsAndLevels()
    {
        // Yields the Bill Williams folder, followed by the pivot sets.
        yield return new IndicatorDef
        {
            Id = "alligator",
            Short = "Alligator",
            Group = IndicatorGroup.WilliamsAndLevels,
            NameAr = "التمساح",
            NameEn = "Alligator",
            Overlay = true,
            Params =
            [
                Period(13, "jaw", "الفك", "Jaw"),
                Period(8, "jawshift", "إزاحة الفك", "Jaw shift"),
                Period(8, "teeth", "الأسنان", "Teeth"),
                Period(5, "teethshift", "إزاحة الأسنان", "Teeth shift"),
                Period(5, "lips", "الشفاه", "Lips"),
                Period(3, "lipsshift", "إزاحة الشفاه", "Lips shift")
            ],
            Outputs =
            [
                new OutputDef("Jaw", Plot.Line, Blue, p => (int)Math.Round(p[1])),
                new OutputDef("Teeth", Plot.Line, Red, p => (int)Math.Round(p[3])),
                new OutputDef("Lips", Plot.Line, Green, p => (int)Math.Round(p[5]))
            ],
            Formula = "SMMA of (H+L)/2 over 13, 8 and 5, drawn 8, 5 and 3 bars ahead.",
            Run = (c, f) =>
            {
                // Three SMMAs of the median price; the shifts are applied when drawn.
                Ta.Map(c.W(0), f, c.N, i => (c.H[i] + c.L[i]) / 2);
                // Each line is the SMMA of the median price with its own period. The shift
                // parameters feed the output draw shifts, not the calculation.
                Ta.Rma(c.W(0), c.I(0), c.Out[0], f, c.N);
                Ta.Rma(c.W(0), c.I(2), c.Out[1], f, c.N);
                Ta.Rma(c.W(0), c.I(4), c.Out[2], f, c.N);
            }
        };

        yield return new IndicatorDef
        {
            Id = "gator",
            Short = "Gator",
            Group = IndicatorGroup.WilliamsAndLevels,
            NameAr = "مذبذب غيتور",
            NameEn = "Gator Oscillator",
            Params =
            [
                Period(13, "jaw", "الفك", "Jaw"),
                Period(8, "jawshift", "إزاحة الفك", "Jaw shift"),
                Period(8, "teeth", "الأسنان", "Teeth"),
                Period(5, "teethshift", "إزاحة الأسنان", "Teeth shift"),
                Period(5, "lips", "الشفاه", "Lips"),
                Period(3, "lipsshift", "إزاحة الشفاه", "Lips shift")
            ],
            Outputs =
            [
                new OutputDef("Upper", Plot.Histogram, Green),
                new OutputDef("Lower", Plot.Histogram, Red)
            ],
            Levels = [0],
            Formula = "With the Alligator lines as drawn (shifted): Upper = |Jaw - Teeth|, Lower = -|Teeth - Lips|.",
            Run = (c, f) =>
            {
                var n = c.N;
                // The same three SMMAs as the Alligator, held in W(1)..W(3).
                Ta.Map(c.W(0), f, n, i => (c.H[i] + c.L[i]) / 2);
                Ta.Rma(c.W(0), c.I(0), c.W(1), f, n);
                Ta.Rma(c.W(0), c.I(2), c.W(2), f, n);
                Ta.Rma(c.W(0), c.I(4), c.W(3), f, n);
                // The shifts come from parameters 1, 3 and 5.
                int jawShift = c.I(1), teethShift = c.I(3), lipsShift = c.I(5);
                // Ta.Back reads each line as many bars back as its draw shift, so the gaps compare
                // the lines as they appear on the chart.
                Ta.Map(c.Out[0], f, n,
                       i => Math.Abs(Ta.Back(c.W(1), i, jawShift) - Ta.Back(c.W(2), i, teethShift)));
                // The lower histogram is negated so the bars grow downward from zero.
                Ta.Map(c.Out[1], f, n,
                       i => -Math.Abs(Ta.Back(c.W(2), i, teethShift) - Ta.Back(c.W(3), i, lipsShift)));
            }
        };

        yield return new IndicatorDef
        {
            Id = "ao",
            Short = "AO",
            Group = IndicatorGroup.WilliamsAndLevels,
            NameAr = "المذبذب الرائع",
            NameEn = "Awesome Oscillator",
            Params = [Period(5, "fast", "السريع", "Fast"), Period(34, "slow", "البطيء", "Slow")],
            Outputs = [new OutputDef("AO", Plot.Histogram, Green)],
            Levels = [0],
            Formula = "SMA((H+L)/2, 5) - SMA((H+L)/2, 34).",
            Run = (c, f) => Ao(c, f, c.Out[0])
        };

        yield return new IndicatorDef
        {
            Id = "ac",
            Short = "AC",
            Group = IndicatorGroup.WilliamsAndLevels,
            NameAr = "مذبذب التسارع",
            NameEn = "Accelerator Oscillator",
            Params =
            [
                Period(5, "fast", "السريع", "Fast"),
                Period(34, "slow", "البطيء", "Slow"),
                Period(5, "signal", "الإشارة", "Signal")
            ],
            Outputs = [new OutputDef("AC", Plot.Histogram, Teal)],
            Levels = [0],
            Formula = "AO - SMA(AO, 5).",
            Run = (c, f) =>
            {
                // Ao uses W(0)..W(2), so the AO goes to W(5) and its SMA to W(6). Ao reads c.I(0)
                // and c.I(1), which here are fast and slow.
                Ao(c, f, c.W(5));
                Ta.Sma(c.W(5), c.I(2), c.W(6), f, c.N);
                Ta.Map(c.Out[0], f, c.N, i => c.W(5)[i] - c.W(6)[i]);
            }
        };

        yield return new IndicatorDef
        {
            Id = "bwmfi",
            Short = "BW MFI",
            Group = IndicatorGroup.WilliamsAndLevels,
            NameAr = "مؤشر تسهيل السوق",
            NameEn = "Market Facilitation Index",
            Params = System.Array.Empty<ParamDef>(),
            Outputs = [new OutputDef("MFI", Plot.Histogram, Teal)],
            Formula = "(H - L) / V; none when V = 0.",
            Run = (c, f) => Ta.Map(
                c.Out[0], f, c.N, i => Ta.Div(c.H[i] - c.L[i], c.V[i]))
        };

        yield return new IndicatorDef
        {
            Id = "fractals",
            Short = "Fractals",
            Group = IndicatorGroup.WilliamsAndLevels,
            NameAr = "الفراكتلات",
            NameEn = "Fractals",
            Overlay = true,
            Outputs =
            [
                new OutputDef("Up", Plot.MarkerUp, Green),
                new OutputDef("Down", Plot.MarkerDown, Red)
            ],
            Formula = "Up at bar i = H[i] when it is above the two highs before and the two after; Down likewise with lows. Known two bars later.",
            Lookahead = 2,
            Run = (c, f) =>
            {
                // Each bar is rewritten on every pass, so a bar that gains two later neighbours
                // can change from empty to a marker.
                for (var i = f; i < c.N; i++)
                {
                    // A fractal needs two bars on each side; the last two bars of the series
                    // always stay empty.
                    var ok = i >= 2 && i + 2 < c.N;
                    // Strict comparisons: a high equal to a neighbour's does not mark.
                    c.Out[0][i] = ok && c.H[i] > c.H[i - 1] && c.H[i] > c.H[i - 2] && c.H[i] > c.H[i + 1] && c.H[i] > c.H[i + 2] ? c.H[i] : double.NaN;
                    c.Out[1][i] = ok && c.L[i] < c.L[i - 1] && c.L[i] < c.L[i - 2] && c.L[i] < c.L[i + 1] && c.L[i] < c.L[i + 2] ? c.L[i] : double.NaN;
                }
            }
        };

        yield return new IndicatorDef
        {
            Id = "zigzag",
            Short = "ZigZag",
            Group = IndicatorGroup.WilliamsAndLevels,
            NameAr = "زيغ زاغ",
            NameEn = "ZigZag",
            Overlay = true,
            Params =
            [
                Period(12, "depth", "العمق", "Depth"),
                Period(5, "deviation", "الانحراف (نقاط)", "Deviation (points)"),
                Period(3, "backstep", "الرجوع", "Backstep")
            ],
            Outputs = [new OutputDef("ZigZag", Plot.Connect, Yellow)],
            Formula = "As MT5, from bar 'depth' (nothing under 100 bars). A low is a candidate when it is the lowest of the last 'depth' bars, new, and within 'deviation' points of that low; a lower candidate in the last 'backstep' bars removes the older one (highs the same way). Then lows and highs alternate: a lower low (higher high) replaces the last one of its kind. Values only at the points.",
            Incremental = false,
            Run = (c, f) =>
            {
                // Parameter 1 is read below as a real deviation; depth and backstep are whole bar
                // counts.
                var n = c.N;
                var depth = c.I(0);
                var backstep = c.I(2);
                // The deviation is given in points and converted to price by multiplying by
                // Bars.Point.
                var dev = c.P[1] * c.Bars.Point;
                var buf = c.Out[0];
                var lows = c.W(0);
                var highs = c.W(1);
                // The whole series is recomputed from bar 0, which is why f is not used.
                Array.Fill(buf, double.NaN, 0, n);
                // In lows and highs, 0 marks a bar without a candidate.
                Array.Fill(lows, 0, 0, n);
                Array.Fill(highs, 0, 0, n);
                // Under 100 bars everything stays empty, as the formula text states.
                if (n < 100)
                    return;

                // The bar of the lowest (highest) value among the last 'depth' bars up to
                // 'at'; the latest one wins a tie.
                int Extreme(double[] x, int at, bool lowest)
                {
                    var best = at;
                    for (var j = at - 1; j > at - depth && j >= 0; j--)
                        if (lowest ? x[j] < x[best] : x[j] > x[best])
                            best = j;
                    return best;
                }

                // The candidate scan: each new extreme within the deviation is a candidate
                // and removes weaker ones in the last 'backstep' bars.
                double lastL = 0, lastH = 0;
                // Scanning starts at bar depth so that each window has depth bars behind it.
                for (var i = depth; i < n; i++)
                {
                    // The lowest low of the window ending at i.
                    var val = c.L[Extreme(c.L, i, true)];
                    // The same low as on the previous bar is no new candidate.
                    if (val == lastL)
                        val = 0;
                    else
                    {
                        lastL = val;
                        // The current bar's low must lie within dev of the window low. When the
                        // current bar is itself the low, the gap is 0 and it passes.
                        if (c.L[i] - val > dev)
                            val = 0;
                        else
                            for (var b = 1; b <= backstep && i - b >= 0; b++)
                                if (lows[i - b] != 0 && lows[i - b] > val)
                                    lows[i - b] = 0;
                    }

                    // Only the bar that is itself the window low keeps the value; other bars get
                    // 0.
                    lows[i] = c.L[i] == val ? val : 0;

                    // Highs go through the same steps with the signs reversed.
                    val = c.H[Extreme(c.H, i, false)];
                    if (val == lastH)
                        val = 0;
                    else
                    {
                        lastH = val;
                        if (val - c.H[i] > dev)
                            val = 0;
                        else
                            for (var b = 1; b <= backstep && i - b >= 0; b++)
                                if (highs[i - b] != 0 && highs[i - b] < val)
                                    highs[i - b] = 0;
                    }

                    highs[i] = c.H[i] == val ? val : 0;
                }

                // The final pass: lows and highs alternate, and a further extreme of the
                // same kind replaces the last one.
                var whatlookfor = 0; // none yet, 1 after a low, -1 after a high
                // lastLow, lastHigh and their bar indexes track the zigzag point placed last on
                // each side.
                var lastLow = 0.0;
                var lastHigh = 0.0;
                var lowAt = 0;
                var highAt = 0;
                for (var i = depth; i < n; i++)
                {
                    switch (whatlookfor)
                    {
                        case 0:
                            // Until a first point exists, a bar with a candidate starts the line.
                            // When a bar has both, the low is written second and wins.
                            if (lastLow == 0 && lastHigh == 0)
                            {
                                if (highs[i] != 0)
                                {
                                    lastHigh = c.H[i];
                                    highAt = i;
                                    whatlookfor = -1;
                                    buf[i] = lastHigh;
                                }

                                if (lows[i] != 0)
                                {
                                    lastLow = c.L[i];
                                    lowAt = i;
                                    whatlookfor = 1;
                                    buf[i] = lastLow;
                                }
                            }

                            break;
                        case 1: // a lower low replaces the last low, a high follows it
                            // While the line waits for a high, a lower low moves the last low
                            // point: its old bar is cleared.
                            if (lows[i] != 0 && lows[i] < lastLow && highs[i] == 0)
                            {
                                buf[lowAt] = double.NaN;
                                lowAt = i;
                                lastLow = lows[i];
                                buf[i] = lastLow;
                            }

                            // A high candidate on a bar without a low candidate turns the line,
                            // and it then waits for a low.
                            if (highs[i] != 0 && lows[i] == 0)
                            {
                                lastHigh = highs[i];
                                highAt = i;
                                buf[i] = lastHigh;
                                whatlookfor = -1;
                            }

                            break;
                        case -1: // a higher high replaces the last high, a low follows it
                            // While waiting for a low, a higher high moves the last high point in
                            // the same way.
                            if (highs[i] != 0 && highs[i] > lastHigh && lows[i] == 0)
                            {
                                buf[highAt] = double.NaN;
                                highAt = i;
                                lastHigh = highs[i];
                                buf[i] = lastHigh;
                            }

                            // A low candidate on a bar without a high candidate turns the line
                            // back.
                            if (lows[i] != 0 && highs[i] == 0)
                            {
                                lastLow = lows[i];
                                lowAt = i;
                                buf[i] = lastLow;
                                whatlookfor = 1;
                            }

                            break;
                    }
                }
            }
        };
        // Adds the five pivot-point variants after ZigZag in the same folder.
        foreach (var d in PivotSet()) yield return d;
    }

    /// <summary>The signed money-flow multiplier of one bar: ((C - L) - (H - C)) / (H - L),
    /// 0 when the bar has no range.</summary>
    private static double Mfm(Calc c, int i)
        => c.H[i] == c.L[i] ? 0 : (c.C[i] - c.L[i] - (c.H[i] - c.C[i])) / (c.H[i] - c.L[i]);

    /// <summary>Bill Williams' Awesome Oscillator: SMA(median, fast) - SMA(median, slow).</summary>
    private static void Ao(Calc c, int f, double[] dst)
    {
        // Median price into W(0) and its fast and slow SMAs into W(1) and W(2). The periods are
        // always read from parameters 0 and 1.
        Ta.Map(c.W(0), f, c.N, i => (c.H[i] + c.L[i]) / 2);
        Ta.Sma(c.W(0), c.I(0), c.W(1), f, c.N);
        Ta.Sma(c.W(0), c.I(1), c.W(2), f, c.N);
        // The result goes to dst, which must not be W(0)..W(2) because those are the helper's
        // scratch.
        Ta.Map(dst, f, c.N, i => c.W(1)[i] - c.W(2)[i]);
    }

    // The pivot period: 1 day, 2 week, 3 month.
    private static ParamDef PivotPeriod()
        => new("period", "الفترة (1 يوم، 2 أسبوع، 3 شهر)", "Period (1 day, 2 week, 3 month)",
               1, 1, 3, true);

    /// <summary>A bar's period key in UTC: 1 the day, 2 the week (Monday start), 3 the
    /// month.</summary>
    private static long PivotKey(long time, int mode)
    {
        // Time is taken as Unix seconds; Math.Floor keeps the day number correct for times before
        // the epoch too.
        var day = (long)Math.Floor((double)time / 86400);
        if (mode == 1)
            return day;
        // Unix day 0 fell on a Thursday, so adding 3 makes the week number change at the start of
        // each Monday: day 4 gives (4 + 3)/7 = 1.
        if (mode == 2)
            return (long)Math.Floor((day + 3) / 7.0);

        // Year * 12 + month differs for every calendar month, so comparing two keys detects a
        // month change.
        var dt = DateTimeOffset.FromUnixTimeSeconds(time).UtcDateTime;
        return dt.Year * 12L + dt.Month;
    }

    /// <summary>The pivot sets that only differ in their set of levels: from the last completed
    /// period's high, low, close and open, each level one line (yellow pivot, red resistances,
    /// green supports); NaN until a period has completed.</summary>
    private static IndicatorDef Pivots(string id, string shortName, string ar, string en,
                                       string[] names, string formula,
                                       Func<double, double, double, double, double[]> levels)
        => new()
        {
            Id = id,
            Short = shortName,
            Group = IndicatorGroup.WilliamsAndLevels,
            NameAr = ar,
            NameEn = en,
            Overlay = true,
            Params = [PivotPeriod()],
            Outputs = [.. names.Select((n, k) => new OutputDef(
                n, Plot.Dots, n == "P" ? Yellow : n.StartsWith('R') ? Red : Green))],
            Formula = formula,
            Run = (c, f) =>
            {
                // W(0..3) build the current period's high, low, close and open;
                // W(4..7) hold the previous period's, taken over when a period starts.
                var mode = c.I(0);
                // Rewrites bars from f; each bar reads the running values of bar i - 1.
                for (var i = f; i < c.N; i++)
                {
                    // A period starts on bar 0 or whenever this bar's key differs from the
                    // previous bar's.
                    var started = i == 0 || PivotKey(c.Bars.Time[i], mode) != PivotKey(c.Bars.Time[i - 1], mode);
                    // On a period start the previous period's final high, low, close and open are
                    // copied into W(4..7); otherwise they carry over. Bar 0 has none.
                    for (var k = 0; k < 4; k++) // h l c o, held or carried
                        c.W(4 + k)[i] = i == 0 ? double.NaN : started ? c.W(k)[i - 1] : c.W(4 + k)[i - 1];

                    // The period's high and low widen bar by bar from its first bar.
                    c.W(0)[i] = started ? c.H[i] : Math.Max(c.W(0)[i - 1], c.H[i]);
                    c.W(1)[i] = started ? c.L[i] : Math.Min(c.W(1)[i - 1], c.L[i]);
                    // The close is always the current bar's, so at a period change the carried
                    // close is the last bar's close of the period before.
                    c.W(2)[i] = c.C[i];
                    // The open is fixed at the period's first bar.
                    c.W(3)[i] = started ? c.O[i] : c.W(3)[i - 1];
                    // Until a full period has finished, W(4) is empty and so are all levels.
                    var lv = double.IsNaN(c.W(4)[i])
                                 ? null
                                 : levels(c.W(4)[i], c.W(5)[i], c.W(6)[i], c.W(7)[i]);
                    // Output k takes level k, so each levels function must return its values in
                    // the order of names.
                    for (var k = 0; k < names.Length; k++)
                        c.Out[k][i] = lv is null ? double.NaN : lv[k];
                }
            }
        };

    /// <summary>
    /// Lists the five pivot variants; each differs only in its names, formula text and level
    /// function.
    /// </summary>
    private static IEnumerable<IndicatorDef> PivotSet()
    {
        yield return Pivots("pivot", "Pivot", "النقاط المحورية الكلاسيكية", "Pivot Points (classic)",
                            ["P", "R1", "R2", "R3", "S1", "S2", "S3"],
                            "From the previous period's H, L, C: P = (H+L+C)/3; R1 = 2P - L; " +
                            "S1 = 2P - H; R2 = P + (H - L); S2 = P - (H - L); R3 = H + 2(P - L); " +
                            "S3 = L - 2(H - P).",
                            (h, l, cl, _) =>
                            {
                                // Example with H 110, L 90, C 100: P 100, R1 110, R2 120, R3 130,
                                // S1 90, S2 80, S3 70.
                                var p = (h + l + cl) / 3;
                                return [p, 2 * p - l, p + (h - l), h + 2 * (p - l),
                                        2 * p - h, p - (h - l), l - 2 * (h - p)];
                            });

        yield return Pivots("pivotfib", "FibPivot", "النقاط المحورية فيبوناتشي",
                            "Pivot Points (Fibonacci)",
                            ["P", "R1", "R2", "R3", "S1", "S2", "S3"],
                            "From the previous period: P = (H+L+C)/3, R = H - L; R1..R3 = " +
                            "P + 0.382R, 0.618R, R; S1..S3 = P - the same.",
                            (h, l, cl, _) =>
                            {
                                // The same pivot as the classic set, with levels at Fibonacci
                                // fractions of the range.
                                var p = (h + l + cl) / 3;
                                var r = h - l;
                                // With the example range 20: R1 107.64, R2 112.36, R3 120, and the
                                // supports mirrored under 100.
                                return [p, p + 0.382 * r, p + 0.618 * r, p + 1.0 * r,
                                        p - 0.382 * r, p - 0.618 * r, p - 1.0 * r];
                            });

        yield return Pivots("camarilla", "Camarilla", "النقاط المحورية كاماريلا",
                            "Pivot Points (Camarilla)",
                            ["R1", "R2", "R3", "R4", "S1", "S2", "S3", "S4"],
                            "From the previous period: W = (H - L)*1.1; R1..R4 = C + W/12, W/6, W/4, W/2; " +
                            "S1..S4 = C - the same.",
                            (h, l, cl, _) =>
                            {
                                // Levels come off the close, not a pivot: a range of 20 gives W =
                                // 22, R1 = C + 1.83 and R4 = C + 11.
                                var w = (h - l) * 1.1;
                                return [cl + w / 12, cl + w / 6, cl + w / 4, cl + w / 2,
                                        cl - w / 12, cl - w / 6, cl - w / 4, cl - w / 2];
                            });

        yield return Pivots("woodie", "Woodie", "النقاط المحورية وودي", "Pivot Points (Woodie)",
                            ["P", "R1", "R2", "R3", "S1", "S2", "S3"],
                            "From the previous period: P = (H + L + 2C)/4; R1 = 2P - L; S1 = 2P - H; " +
                            "R2 = P + (H - L); S2 = P - (H - L); R3 = H + 2(P - L); S3 = L - 2(H - P).",
                            (h, l, cl, _) =>
                            {
                                // Woodie weighs the close twice in P; the R and S rules match the
                                // classic set.
                                var p = (h + l + 2 * cl) / 4;
                                return [p, 2 * p - l, p + (h - l), h + 2 * (p - l),
                                        2 * p - h, p - (h - l), l - 2 * (h - p)];
                            });

        yield return Pivots("demark", "DeMark", "النقاط المحورية ديمارك", "Pivot Points (DeMark)",
                            ["P", "R1", "S1"],
                            "From the previous period: X = H + 2L + C when C < O, 2H + L + C when " +
                            "C > O, else H + L + 2C; P = X/4; R1 = X/2 - L; S1 = X/2 - H.",
                            (h, l, cl, o) =>
                            {
                                // The open decides the weighting: a down period doubles L, an up
                                // period doubles H, and a flat one doubles C.
                                var x = cl < o ? h + 2 * l + cl : cl > o ? 2 * h + l + cl : h + l + 2 * cl;
                                // Example: H 110, L 90, C 95, O 100 gives X = 385, P 96.25, R1
                                // 102.5, S1 82.5.
                                return [x / 4, x / 2 - l, x / 2 - h];
                            });
    }
}
