using System.Globalization;

namespace BelraTor.Trader.Indicators;

public static partial class BelraTorTrend
{
    const string Blue = "#2F86EB", Red = "#E5483D", Green = "#26A65B", Grey = "#9AA4B2";

    /// <summary>
    /// Words that tell the asset class from a symbol's path (Secondary) and, failing that, its name
    /// (Primary). The first class whose path words match wins, then the first whose name words do;
    /// anything else is Forex.
    /// </summary>
    static readonly (AssetKind Kind, string[] Paths, string[] Names)[] AssetWords =
    [
        (AssetKind.Crypto, ["CRYPTO"], ["BTC", "ETH", "LTC", "XRP", "ADA", "DOG", "DOT", "SOL", "BNB", "BCH", "LNK", "AAV", "DSH", "ZEC"]),
        (AssetKind.Gold, ["METAL"], ["XAU", "XAG", "XPT", "XPD", "GOLD", "SILVER"]),
        (AssetKind.Oil, ["ENERG", "OIL"], ["BRENT", "WTI", "NATGAS", "OIL"]),
        (AssetKind.Stocks, ["STOCK", "SHARE", "EQUIT"], []),
        (AssetKind.Indices, ["INDIC", "INDEX"], ["US30", "US500", "USTEC", "UK100", "DE40", "F40", "ES35", "IT40", "JP225", "HK50", "AUS200", "AEX", "SMI", "STOXX50"]),
        (AssetKind.Forex, ["FOREX"], []),
    ];

    static AssetKind Classify(string name, string path)
    {
        var a = new TextPair { Primary = name.ToUpperInvariant(), Secondary = path.ToUpperInvariant() };
        foreach (var (kind, paths, _) in AssetWords)
            if (AnyInSecondary(paths, ref a))
                return kind;
        foreach (var (kind, _, names) in AssetWords)
            if (AnyInPrimary(names, ref a))
                return kind;
        return AssetKind.Forex;
    }

    /// <summary>The key of an asset class in ClassProfiles and ClassStrengths.</summary>
    static string ClassOf(AssetKind asset) => asset switch
    {
        AssetKind.Gold => "Metal",
        AssetKind.Oil => "Energy",
        AssetKind.Indices => "Index",
        _ => asset.ToString(),
    };

    /// <summary>
    /// The row of a timeframe in Tables, the profiles and the strengths: they run from the
    /// shortest frame (M1, 0) to the longest (H4, 5), the reverse of PanelFrames, as their trade
    /// counts show. -1 for a frame the panel does not have.
    /// </summary>
    static int Row(int seconds)
    {
        var i = Array.FindIndex(PanelFrames, f => f.Frame == seconds);
        return i < 0 ? -1 : PanelFrames.Length - 1 - i;
    }

    /// <summary>
    /// The stop and targets the price study found best for a symbol on a timeframe: the symbol's
    /// own row, else its asset class's, else FallbackProfile.
    /// </summary>
    public static Profile ProfileFor(string name, string path, int timeframeSeconds)
        => ProfileFor(name, Classify(name, path), timeframeSeconds);

    static Profile ProfileFor(string name, AssetKind asset, int seconds)
    {
        var row = Row(seconds);
        return SymbolProfiles.TryGetValue((name, row), out var own) ? own
            : ClassProfiles.TryGetValue((ClassOf(asset), row), out var kind) ? kind : FallbackProfile;
    }

    /// <summary>The price study's results for a symbol on a timeframe, else its class's (OfClass).</summary>
    static Strength? StrengthFor(string name, AssetKind asset, int seconds)
    {
        var row = Row(seconds);
        return SymbolStrengths.TryGetValue((name, row), out var own) ? own
            : ClassStrengths.TryGetValue((ClassOf(asset), row), out var kind) ? kind with { OfClass = true } : null;
    }

    /// <summary>
    /// The lines of the formula over bars [from, n): true range, ATR, the highest and lowest of the
    /// closes (or highs and lows), Up, Down and the trend (1, -1, or 0 until the first break).
    /// </summary>
    static void Trend(double[] h, double[] l, double[] cl, int from, int n, int p, double m, bool highsLows,
        double[] tr, double[] atr, double[] hi, double[] lo, double[] up, double[] down, double[] dir)
    {
        for (var i = from; i < n; i++)
            tr[i] = i == 0 ? h[i] - l[i] : Math.Max(h[i] - l[i], Math.Max(Math.Abs(h[i] - cl[i - 1]), Math.Abs(l[i] - cl[i - 1])));
        Ta.Sma(tr, p, atr, from, n);
        Ta.Highest(highsLows ? h : cl, p, hi, from, n);
        Ta.Lowest(highsLows ? l : cl, p, lo, from, n);
        for (var i = from; i < n; i++)
        {
            if (double.IsNaN(atr[i]))
            {
                up[i] = down[i] = dir[i] = double.NaN;
                continue;
            }
            up[i] = hi[i] - m * atr[i];
            down[i] = lo[i] + m * atr[i];
            var first = i == 0 || double.IsNaN(up[i - 1]);
            if (first)
            {
                dir[i] = 0;
                continue;
            }
            if (cl[i - 1] > up[i - 1])
                up[i] = Math.Max(up[i], up[i - 1]);
            if (cl[i - 1] < down[i - 1])
                down[i] = Math.Min(down[i], down[i - 1]);
            // The summary's two ifs in their order: a close under Up[-1] overrides one above Down[-1].
            dir[i] = cl[i] < up[i - 1] ? -1 : cl[i] > down[i - 1] ? 1 : dir[i - 1];
        }
    }

    /// <summary>W(0..6) hold the true range, ATR, highest, lowest, Up, Down and the trend.</summary>
    private static void Run(Calc c, int from)
    {
        Trend(c.H, c.L, c.C, from, c.N, c.I(0), c.P[1], c.P[2] == 1,
            c.W(0), c.W(1), c.W(2), c.W(3), c.W(4), c.W(5), c.W(6));
        // Up is drawn in an up trend and Down in a down trend, so the lines break at every flip.
        for (var i = from; i < c.N; i++)
        {
            c.Out[0][i] = c.W(6)[i] > 0 ? c.W(4)[i] : double.NaN;
            c.Out[1][i] = c.W(6)[i] < 0 ? c.W(5)[i] : double.NaN;
        }
    }

    /// <summary>The trend of another timeframe's bars, recomputed only when they or the parameters change.</summary>
    static FrameTrend? FrameOf(Calc c, IndicatorContext context, int seconds, string key)
    {
        var bars = context.Frame(seconds);
        if (bars is null || bars.Count == 0)
            return null;
        var cache = FrameCache.GetOrCreateValue(c);
        if (!cache.TryGetValue(seconds, out var f))
            cache[seconds] = f = new FrameTrend();
        if (!ReferenceEquals(f.Bars, bars) || f.Revision != bars.Revision || f.Load != bars.LoadRevision || f.Key != key)
        {
            var n = bars.Count;
            f.Dir = new double[n];
            Trend(bars.High, bars.Low, bars.Close, 0, n, c.I(0), c.P[1], c.P[2] == 1,
                new double[n], new double[n], new double[n], new double[n], new double[n], new double[n], f.Dir);
            (f.Bars, f.Revision, f.Load, f.Key) = (bars, bars.Revision, bars.LoadRevision, key);
        }
        return f;
    }

    /// <summary>The index of the frame's last bar closed by time t, or -1.</summary>
    static int ClosedBy(long[] time, int count, int seconds, long t)
    {
        var k = Array.BinarySearch(time, 0, count, t - seconds);
        return k >= 0 ? k : ~k - 1;
    }

    /// <summary>
    /// Follows a signal over the bars after it: the stop first, then the targets in turn (the stop
    /// moves to the entry after target 1 with breakeven), then a closed bar whose trend turned.
    /// </summary>
    static void Follow(TrendSignal s, Calc c, int lastClosed, double scale, bool breakeven)
    {
        var side = s.IsBuy ? 1 : -1;
        for (var j = s.Bar + 1; j < c.N; j++)
        {
            long high = (long)Math.Round(c.H[j] * scale), low = (long)Math.Round(c.L[j] * scale);
            if (side * ((s.IsBuy ? low : high) - s.StopNow) <= 0)
            {
                End(s.StopNow == s.Entry ? SignalExit.Breakeven : SignalExit.Stop, s.StopNow);
                return;
            }
            while (s.Reached < 3 && side * ((s.IsBuy ? high : low) - s.Target(s.Reached + 1)) >= 0)
            {
                s.ReachedBar[s.Reached++] = j;
                if (s.Reached == 1 && breakeven)
                    s.StopNow = s.Entry;
            }
            if (s.Reached == 3)
            {
                End(SignalExit.Target3, s.Target3);
                return;
            }
            if (j <= lastClosed && c.W(6)[j] == -side)
            {
                End(SignalExit.Reversed, (long)Math.Round(c.C[j] * scale));
                return;
            }

            void End(SignalExit exit, long price)
            {
                s.Exit = exit;
                s.ExitBar = j;
                s.ExitPrice = price;
            }
        }
    }

    private static Annotations Annotate(Calc c, IndicatorContext context)
    {
        var n = c.N;
        var tf = context.TimeframeSeconds;
        var symbol = context.Symbol;
        var ar = context.Arabic;
        string T(string arabic, string english) => ar ? arabic : english;
        var asset = c.P[7] >= 1 ? (AssetKind)((int)c.P[7] - 1) : Classify(symbol.Name, symbol.Path);
        var scale = (double)Pow10(symbol.Digits);
        var tick = Math.Max(1, symbol.TickSize);
        long Snap(double points) => Math.Max(tick, (long)Math.Round(points / tick) * tick);
        string Price(long points) => (points / scale).ToString("F" + Math.Max(0, symbol.Digits), CultureInfo.InvariantCulture);
        var dir = c.W(6);
        var atr = c.W(1);

        // Every panel frame's trend per bar: the chart's own from Run, the others from the
        // context's bars of that frame (none while they are not ready).
        var key = string.Join("|", c.P[0], c.P[1], c.P[2]);
        (string Name, int Seconds, long[] Time, int Count, double[] Dir) Frame((string Name, int Frame) f)
            => f.Frame == tf ? (f.Name, f.Frame, c.Bars.Time, n, dir)
            : FrameOf(c, context, f.Frame, key) is { } t ? (f.Name, f.Frame, t.Bars.Time, t.Bars.Count, t.Dir)
            : (f.Name, f.Frame, [], 0, []);
        var frames = PanelFrames.Select(Frame).ToList();
        int DirAt((string Name, int Seconds, long[] Time, int Count, double[] Dir) f, long t)
            => ClosedBy(f.Time, f.Count, f.Seconds, t) is var k and >= 0 && !double.IsNaN(f.Dir[k]) ? (int)f.Dir[k] : 0;

        // Signals come only on closed bars: every bar but the last, and the last once its time is up.
        var lastClosed = c.Bars.Time[n - 1] + tf <= context.NowSec ? n - 1 : n - 2;
        var noSignals = tf <= 300 && c.P[15] == 0;
        var mode = (DistanceMode)(int)c.P[6];
        var row = Row(tf);
        var table = mode == DistanceMode.Tables && row >= 0;
        var profile = mode switch
        {
            DistanceMode.Optimal => ProfileFor(symbol.Name, asset, tf),
            DistanceMode.Atr => new Profile(c.P[8], c.P[9], c.P[10], c.P[11], c.P[12] == 1),
            _ => FallbackProfile,
        };
        var breakeven = table ? c.P[12] == 1 : profile.Breakeven;
        var signals = new List<TrendSignal>();
        for (var i = 1; i <= lastClosed && !noSignals; i++)
        {
            // A turn from one side to the other; NaN and the undecided 0 give no product of -1.
            if (dir[i] * dir[i - 1] != -1)
                continue;
            var side = (int)dir[i];
            var closed = c.Bars.Time[i] + tf;
            // The H4 filter drops signals against the H4 trend of that time.
            if (c.P[3] == 1 && DirAt(frames[0], closed) == -side)
                continue;
            var entry = (long)Math.Round(c.C[i] * scale);
            var risk = Snap(table ? Tables[(int)asset, row, 0] : profile.Stop * atr[i] * scale);
            long Target(int k) => entry + side * Snap(table ? Tables[(int)asset, row, k] : (k == 1 ? profile.T1 : k == 2 ? profile.T2 : profile.T3) * risk);
            var signal = new TrendSignal
            {
                Bar = i,
                Time = c.Bars.Time[i],
                Side = side > 0 ? SignalSide.Buy : SignalSide.Sell,
                // Strong: the panel frames' trends of that time lean the signal's way.
                Strong = Math.Sign(frames.Sum(f => DirAt(f, closed))) == side,
                Entry = entry,
                StopLoss = entry - side * risk,
                Target1 = Target(1),
                Target2 = Target(2),
                Target3 = Target(3),
            };
            signal.StopNow = signal.StopLoss;
            Follow(signal, c, lastClosed, scale, breakeven);
            signals.Add(signal);
        }

        var decided = signals.Where(s => s.Exit != SignalExit.Open).ToList();
        var stats = new TrendStats(signals.Count, decided.Count,
            decided.Count(s => s.Reached >= 1), decided.Count(s => s.Reached >= 2), decided.Count(s => s.Reached >= 3),
            decided.Count(s => s.Exit == SignalExit.Stop), signals.Count - decided.Count, signals.Sum(s => s.NetPoints),
            decided.Count(s => s.Exit == SignalExit.Reversed));
        // y is how many bars before the last closed one the frame's trend has held.
        var now = frames.Select(f =>
        {
            var k = ClosedBy(f.Time, f.Count, f.Seconds, context.NowSec);
            var d = DirAt(f, context.NowSec);
            var age = 0;
            while (d != 0 && k - age - 1 >= 0 && f.Dir[k - age - 1] == d)
                age++;
            return (f.Name, Direction: d, y: age);
        }).ToList();
        var dominant = Math.Sign(now.Sum(f => f.Direction));
        var state = new TrendState(signals, stats, asset, now, dominant, noSignals, symbol.Digits, (int)c.P[13]);
        var marks = new Annotations { State = state };

        string SideText(TrendSignal s) => s.IsBuy ? s.Strong ? T("شراء قوي", "Strong buy") : T("شراء", "Buy")
            : s.Strong ? T("بيع قوي", "Strong sell") : T("بيع", "Sell");
        foreach (var s in signals)
            marks.Bubbles.Add(new AnnoBubble(s.Bar, s.IsBuy ? c.L[s.Bar] : c.H[s.Bar], SideText(s), s.IsBuy ? Blue : Red, s.IsBuy));
        var last = state.Latest;
        if (last is not null && c.P[4] == 1)
        {
            var open = last.Exit == SignalExit.Open;
            void Line(long price, string color, string label, bool dashed, bool faded)
                => marks.Lines.Add(new AnnoLine(last.Bar, open ? -1 : last.ExitBar, price / scale, color, 1.5, dashed, faded, $"{label} {Price(price)}"));
            Line(last.Entry, Grey, T("الدخول", "Entry"), false, !open);
            Line(last.StopNow, Red, T("الوقف", "Stop"), true, !open);
            for (var k = 1; k <= 3; k++)
                Line(last.Target(k), Green, T("الهدف ", "T") + k, false, !open || last.Reached >= k);
        }
        if (last is { Exit: SignalExit.Open })
            marks.Buttons.Add(new AnnoButton(-1, last.Entry / scale, "trade", T("تداول الإشارة", "Trade the signal"),
                last.IsBuy ? "\uE74A" : "\uE74B", last.IsBuy ? Blue : Red));

        var panel = (PanelMode)(int)c.P[5];
        if (panel == PanelMode.Hidden)
            return marks;
        string? Color(int d) => d > 0 ? Blue : d < 0 ? Red : null;
        string Arrow(int d) => d > 0 ? "▲" : d < 0 ? "▼" : "–";
        var rows = new List<IReadOnlyList<AnnoCell>>
        {
            now.Select(f => new AnnoCell($"{f.Name} {Arrow(f.Direction)}{(f.Direction != 0 ? " " + f.y : "")}", Color(f.Direction))).ToList(),
        };
        if (noSignals)
            rows.Add([new(T("لا إشارات على M1 وM5: السبريد يأكل حركتهما", "No signals on M1 and M5: the spread eats their moves"), null)]);
        else if (last is null)
            rows.Add([new(T("لا إشارة بعد", "No signal yet"), null)]);
        else
            rows.Add([
                new(SideText(last), last.IsBuy ? Blue : Red, true),
                new($"{T("الدخول", "Entry")} {Price(last.Entry)}", null),
                new($"{T("الوقف", "Stop")} {Price(last.StopNow)}", Red),
                new($"{T("الهدف 1", "T1")} {Price(last.Target1)}", Green),
                new(last.Exit switch
                {
                    SignalExit.Open when last.Reached > 0 => T("الهدف ", "T") + last.Reached + " ✓",
                    SignalExit.Open => T("مفتوحة", "open"),
                    SignalExit.Stop => T("ضُرب الوقف", "stopped"),
                    SignalExit.Breakeven => T("خرجت عند الدخول", "out at entry"),
                    SignalExit.Target3 => T("الهدف 3 ✓", "T3 ✓"),
                    _ => T("انعكست", "reversed"),
                }, null),
            ]);
        if (stats.Signals > 0)
            rows.Add([
                new($"{stats.Signals} {T("إشارة", "signals")}", null, true),
                .. new[] { (T("الهدف 1", "T1"), stats.Target1), (T("الهدف 2", "T2"), stats.Target2), (T("الهدف 3", "T3"), stats.Target3), (T("الوقف", "Stop"), stats.Stopped) }
                    .Select(x => new AnnoCell($"{x.Item1} {TrendStats.Percent(x.Item2, stats.Decided)}%", null)),
                new($"{stats.NetPoints} {T("نقطة", "points")}", stats.NetPoints >= 0 ? Green : Red),
            ]);
        if (StrengthFor(symbol.Name, asset, tf) is { } lab)
            rows.Add([
                new(T("المختبر", "Lab") + (lab.OfClass ? T(" (الفئة)", " (class)") : ""), null, true),
                new($"{T("الهدف 1", "T1")} {Math.Round(lab.Hit1 * 100)}%", null),
                new($"{T("التوقع", "Expectancy")} {lab.Expectancy.ToString("+0.000;-0.000", CultureInfo.InvariantCulture)}", lab.Expectancy >= 0 ? Green : Red),
                .. lab.Trades > 0 ? new AnnoCell[] { new($"{lab.Trades} {T("صفقة", "trades")}", null) } : [],
            ]);
        marks.Panels.Add(new AnnoPanel(ar ? Def.NameAr : Def.NameEn, rows)
        {
            Badge = [new($"{Arrow(dominant)} {(dominant > 0 ? T("صاعد", "Up") : dominant < 0 ? T("هابط", "Down") : T("مختلط", "Mixed"))}", Color(dominant), true)],
            Folded = panel == PanelMode.Folded,
            OpenAction = "panel:open",
            CloseAction = "panel:fold",
        });
        return marks;
    }
}
