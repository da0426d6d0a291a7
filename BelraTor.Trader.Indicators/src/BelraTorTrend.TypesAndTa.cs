/*
 * Holds the small types behind the trend indicator and a static Ta library of array-based
 * indicator routines. Most Ta series routines write into a caller-supplied dst from index from up
 * to n. They put NaN in each slot until p valid inputs exist after the first non-NaN source value.
 * This lets a caller recompute only the tail of a growing series.
 */
using System.Runtime.InteropServices;

namespace BelraTor.Trader.Indicators;

public static partial class BelraTorTrend
{
    /// <summary>
    /// True when any string in parts is a substring of a.Primary; AnyInSecondary does the same
    /// against a.Secondary.
    /// </summary>
    private static bool AnyInPrimary(string[] parts, ref TextPair a)
    {
        return parts.Any<string>(a.Primary.Contains);
    }
    private static bool AnyInSecondary(string[] parts, ref TextPair a)
    {
        return parts.Any<string>(a.Secondary.Contains);
    }

    /// <summary>
    /// Gives 10 to the power e for positive e and 1 otherwise, truncated to long; Pow10(3) is 1000
    /// and Pow10(-2) is 1.
    /// </summary>
    internal static long Pow10(int e) { return e > 0 ? (long)Math.Pow(10, e) : 1; }

    public sealed record Profile(double Stop, double T1, double T2, double T3, bool Breakeven);

    public sealed record Strength(double Expectancy, double Hit1, int Trades)
    {
        public bool OfClass { get; init; }
    }

    private sealed class FrameTrend
    {
        public BarData Bars;
        public long Revision = -1, Load = -1;
        public double[] Dir = Array.Empty<double>();
        public string Key = string.Empty;
    }

    public enum DistanceMode { Optimal, Tables, Atr }

    public enum PanelMode { Folded, Open, Hidden }

    [StructLayout(LayoutKind.Auto)]
    private struct TextPair
    {
        public string Primary, Secondary;
    }
}

public static class Ta
{
    public const double NaN = double.NaN;

    /// <summary>
    /// Returns the index of the first non-NaN value among the first n entries, or n when all are
    /// NaN; the warm-up of the routines below counts from here.
    /// </summary>
    public static int First(double[] src, int n) { for (var i = 0; i < n; i++) if (!double.IsNaN(src[i])) return i; return n; }

    /// <summary>
    /// Each output is the mean of the p inputs ending at i, summed afresh. With p=3 and first=2,
    /// dst[0..3] are NaN and dst[4] is (src[2]+src[3]+src[4])/3.
    /// </summary>
    public static void Sma(double[] src, int p, double[] dst, int from, int n) { var first = First(src, n); for (var i = from; i < n; i++) { if (i < first + p - 1) { dst[i] = double.NaN; continue; } var s = 0.0; for (var k = i - p + 1; k <= i; k++) s += src[k]; dst[i] = s / p; } }
    public static void Sum(double[] src, int p, double[] dst, int from, int n) { var first = First(src, n); for (var i = from; i < n; i++) { if (i < first + p - 1) { dst[i] = double.NaN; continue; } var s = 0.0; for (var k = i - p + 1; k <= i; k++) s += src[k]; dst[i] = s; } }
    /// <summary>
    /// The value at the seed index first+p-1 is the plain mean of the first p valid inputs. After
    /// that each value moves alpha of the way toward the new input. Later values read dst[i-1], so
    /// a call whose from lies past the seed needs dst already filled up to from-1.
    /// </summary>
    public static void Ema(double[] src, int p, double[] dst, int from, int n, double alpha) { var first = First(src, n); var seed = first + p - 1; for (var i = from; i < n; i++) { if (i < seed) { dst[i] = double.NaN; continue; } if (i == seed) { var s = 0.0; for (var k = first; k <= seed; k++) s += src[k]; dst[i] = s / p; continue; } dst[i] = dst[i - 1] + alpha * (src[i] - dst[i - 1]); } }
    /// <summary>
    /// Standard weight 2/(p+1); p=9 gives alpha 0.2.
    /// </summary>
    public static void Ema(double[] src, int p, double[] dst, int from, int n) { Ema(src, p, dst, from, n, 2.0 / (p + 1)); }
    /// <summary>
    /// Wilder smoothing with weight 1/p; p=14 gives about 0.0714.
    /// </summary>
    public static void Rma(double[] src, int p, double[] dst, int from, int n) { Ema(src, p, dst, from, n, 1.0 / p); }
    /// <summary>
    /// The newest input weighs p and the oldest 1, divided by p(p+1)/2; for p=3 the value is
    /// (src[i-2]+2*src[i-1]+3*src[i])/6.
    /// </summary>
    public static void Wma(double[] src, int p, double[] dst, int from, int n) { var first = First(src, n); var w = p * (p + 1) / 2.0; for (var i = from; i < n; i++) { if (i < first + p - 1) { dst[i] = double.NaN; continue; } var s = 0.0; for (var k = 0; k < p; k++) s += src[i - p + 1 + k] * (k + 1); dst[i] = s / w; } }
    /// <summary>
    /// Population deviation: squared distances from the window mean are divided by p, not p-1.
    /// </summary>
    public static void StdDev(double[] src, int p, double[] dst, int from, int n) { var first = First(src, n); for (var i = from; i < n; i++) { if (i < first + p - 1) { dst[i] = double.NaN; continue; } var s = 0.0; for (var k = i - p + 1; k <= i; k++) s += src[k]; var m = s / p; var v = 0.0; for (var k = i - p + 1; k <= i; k++) { var d = src[k] - m; v += d * d; } dst[i] = Math.Sqrt(v / p); } }
    public static void Highest(double[] src, int p, double[] dst, int from, int n) { Extreme(src, p, dst, from, n, true); }
    public static void Lowest(double[] src, int p, double[] dst, int from, int n) { Extreme(src, p, dst, from, n, false); }
    private static void Extreme(double[] src, int p, double[] dst, int from, int n, bool max) { var first = First(src, n); for (var i = from; i < n; i++) { if (i < first + p - 1) { dst[i] = double.NaN; continue; } var e = src[i - p + 1]; for (var k = i - p + 2; k <= i; k++) e = max ? Math.Max(e, src[k]) : Math.Min(e, src[k]); dst[i] = e; } }
    /// <summary>
    /// Scans p+1 bars, from i back to i-p, and returns how many bars ago the strict extreme sits;
    /// ties keep the newer bar. With i=5 and p=2, a peak at src[3] returns 2.
    /// </summary>
    public static int BarsSince(double[] src, int i, int p, bool max) { var b = i; for (var k = i; k >= i - p; k--) if (max ? src[k] > src[b] : src[k] < src[b]) b = k; return i - b; }
    /// <summary>
    /// x runs 0..p-1, so b is the fitted line at bar i. r2 is 0 for a flat window, and se uses
    /// p-2 degrees of freedom.
    /// </summary>
    public static (double m, double b, double r2, double se) Regression(double[] src, int i, int p) { double sx = 0, sy = 0, sxy = 0, sxx = 0, syy = 0; for (var k = 0; k < p; k++) { var y = src[i - p + 1 + k]; sx += k; sy += y; sxy += k * y; sxx += (double)k * k; syy += y * y; } var d = p * sxx - sx * sx; var slope = d == 0 ? 0.0 : (p * sxy - sx * sy) / d; var inter = (sy - slope * sx) / p; var vd = p * syy - sy * sy; var r = d == 0 || vd <= 0 ? 0.0 : (p * sxy - sx * sy) / Math.Sqrt(d * vd); double q = 0; for (var k = 0; k < p; k++) { var e = src[i - p + 1 + k] - (inter + slope * k); q += e * e; } var dev = p > 2 ? Math.Sqrt(q / (p - 2)) : 0.0; return (slope, inter + slope * (p - 1), r * r, dev); }
    /// <summary>
    /// Largest of high minus low and the two gaps to the previous close. Bar 0 has no previous
    /// close, so it gets NaN, which First skips.
    /// </summary>
    public static void TrueRange(Calc c, double[] dst, int from) { for (var i = from; i < c.N; i++) dst[i] = i == 0 ? double.NaN : Math.Max(c.H[i] - c.L[i], Math.Max(Math.Abs(c.H[i] - c.C[i - 1]), Math.Abs(c.L[i] - c.C[i - 1]))); }
    /// <summary>
    /// tr is a scratch buffer refilled from `from`. Because tr[0] is NaN, the Rma seed lands at bar
    /// p.
    /// </summary>
    public static void Atr(Calc c, int p, double[] tr, double[] dst, int from) { TrueRange(c, tr, from); Rma(tr, p, dst, from, c.N); }

    public static void EmaMt5(double[] src, int p, int begin, double[] dst, int from, int n)
    {
        // Unlike Ema, the series starts from the raw input at the caller's begin index, not from a
        // mean of p values.
        var a = 2.0 / (p + 1);
        for (var i = from; i < n; i++)
            dst[i] = i < begin ? double.NaN : i == begin ? src[i] : (src[i] * a + dst[i - 1] * (1 - a));
    }
    public static void From(double[] src, int start, double[] dst, int from, int n) { for (var i = from; i < n; i++) dst[i] = i < start ? double.NaN : src[i]; }
    public static void Map(double[] dst, int from, int n, Func<int, double> f) { for (var i = from; i < n; i++) dst[i] = f(i); }
    /// <summary>
    /// Yields NaN instead of infinity for a zero divisor, and NaN when either operand is NaN.
    /// </summary>
    public static double Div(double a, double b) { return b != 0 && !double.IsNaN(a) && !double.IsNaN(b) ? a / b : double.NaN; }
    /// <summary>
    /// Value p bars before i, or NaN when that index falls before the array start.
    /// </summary>
    public static double Back(double[] src, int i, int p) { return i - p < 0 ? double.NaN : src[i - p]; }
}
