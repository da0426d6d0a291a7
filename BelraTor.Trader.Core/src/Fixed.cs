using System.Globalization;
using System.Numerics;
using System.Text;

namespace BelraTor.Trader.Core;

/// <summary>The trader keeps every quantity in the protocol's fixed-point form:
/// money in 1e-8 units, lots in μlots, stops and positions
/// in price points at the instrument's fixed digits. This file is the only place
/// those integers meet human text: formatting shows what was asked for (the digits
/// come from the broker's symbol contract, never the platform), and parsing accepts
/// exactly the shape a field would show back.
///
/// Arithmetic stays integer throughout: no float anywhere, rounding is the one
/// explicit, centralised half-even in <see cref="RoundHalfEven"/>.</summary>
public static class Fixed
{
    /// <summary>One currency unit in fixed form.</summary>
    public const long MoneyScale = 100_000_000L;

    /// <summary>Fixed lot units in one lot, the volume step of every market symbol.</summary>
    public const long LotScale = 10_000L;

    /// <summary>
    /// Integer-only power of ten by repeated multiplication; zero or negative digits give 1, and 5
    /// gives 100000.
    /// </summary>
    public static long Pow10(int digits) { long r = 1; for (var i = 0; i < digits; i++) r *= 10; return r; }

    /// <summary>A price as the broker would show it: the fixed integer at the
    /// instrument's own digits, sign included, no digits invented or truncated.</summary>
    public static string Price(long value, int digits)
    {
        // At zero or negative digits the integer is already whole price units, so no point is
        // printed.
        if (digits <= 0) return value.ToString(CultureInfo.InvariantCulture);
        var scale = (ulong)Pow10(digits);
        // The sign is split off first so the whole and fractional parts are computed on the
        // magnitude and the minus is printed once.
        var abs = (ulong)(value < 0 ? -value : value);
        // Left padding keeps the fraction's leading zeros: 1005 at 3 digits is "1.005", and
        // -123456 at 5 digits is "-1.23456".
        var frac = (abs % scale).ToString(CultureInfo.InvariantCulture).PadLeft(digits, '0');
        return (value < 0 ? "-" : "") + (abs / scale) + "." + frac;
    }

    /// <summary>A money amount in the account's fixed unit (1e-8, two decimals
    /// shown), grouped, optionally with an explicit plus. The trader's money
    /// cell never shows fractions of a cent.</summary>
    public static string Money(long value, bool showPlus = false)
        => Cents(RoundHalfEven(value, MoneyScale / 100), showPlus);

    /// <summary>A per-lot decimal money rate (commission per lot, swap per lot) as
    /// whole cents — the broker's money format, negatives shown with a minus.
    /// Server-computed decimals pass through as money, never as fixed units.</summary>
    public static string Money(decimal value, bool showPlus = false)
        => Cents((long)decimal.Round(value * 100m, 0, MidpointRounding.ToEven), showPlus);

    /// <summary>Cents in, text out — the one shape every money amount shows.</summary>
    private static string Cents(long cents, bool showPlus)
    {
        // Zero never gets a plus, even when showPlus is set.
        var sign = cents < 0 ? "-" : showPlus && cents > 0 ? "+" : "";
        var abs = (ulong)(cents < 0 ? -cents : cents);
        // Example: -123456 cents gives "-1,234.56".
        return sign + Grouped(abs / 100) + "." + (abs % 100).ToString("00", CultureInfo.InvariantCulture);
    }

    /// <summary>Volume in fixed lot units at the volume step's four decimals, trailing
    /// zeros dropped (volume is lots × 1e4).</summary>
    public static string Lots(long volume)
    {
        // Division truncates toward zero, so -5000 gives a whole part of 0 and loses its sign.
        var whole = volume / LotScale;
        var fraction = (Math.Abs(volume) % LotScale).ToString(CultureInfo.InvariantCulture).PadLeft(4, '0').TrimEnd('0');
        // The minus is restored by hand only when the whole part is 0: -5000 shows "-0.5" and
        // 12500 shows "1.25".
        var s = (volume < 0 && whole == 0 ? "-" : "") + whole.ToString(CultureInfo.InvariantCulture);
        return fraction.Length == 0 ? s : s + "." + fraction;
    }

    /// <summary>A ratio in its shown form: basis points carry two decimals, so
    /// 5000 → "50.00%" (margin level).</summary>
    public static string Percent(long basisPoints)
    {
        // Negative basis points are clamped, so they show as "0.00%".
        var p = Math.Max(0, basisPoints);
        return Grouped((ulong)(p / 100)) + "." + (p % 100).ToString("00", CultureInfo.InvariantCulture) + "%";
    }

    /// <summary>Text in, fixed price ints out: only the shape a field can show back —
    /// no interior spaces, groupings, or second points, at most the symbol's digits
    /// after the one point. Non-null means non-negative.</summary>
    public static long? ParsePrice(string text, int digits) => ParseScaled(text, digits);

    /// <summary>A lot volume at the symbol's four step decimals, same shape rules as
    /// <see cref="ParsePrice"/>.</summary>
    public static long? ParseLots(string text) => ParseScaled(text, 4);

    public static long? ParseScaled(string text, int digits)
    {
        var s = AsciiNumber(text ?? string.Empty);
        if (s.Length == 0) return null;
        var parts = s.Split('.');
        // Rejects a second point, an empty string, and a bare point. ".5" is accepted and read as
        // 0.5.
        if (parts.Length > 2 || parts[0].Length == 0 && (parts.Length == 1 || parts[1].Length == 0)) return null;
        var int_ = parts[0].Length == 0 ? "0" : parts[0];
        var frac = parts.Length == 2 ? parts[1] : "";
        // A sign character fails the digit check, so a negative value never parses. The 12-digit
        // cap keeps long.Parse in range, and the checked multiply below catches the remaining
        // overflow.
        if (frac.Length > digits || !int_.All(char.IsAsciiDigit) || !frac.All(char.IsAsciiDigit) || int_.Length > 12) return null;
        var i = long.Parse(int_, CultureInfo.InvariantCulture);
        // The fraction is right-padded to the scale: "1.5" at 4 digits gives 1 * 10000 + 5000 =
        // 15000.
        var f = digits == 0 ? 0 : long.Parse(frac.PadRight(digits, '0'), CultureInfo.InvariantCulture);
        try { return checked(i * Pow10(digits) + f); }
        catch (OverflowException) { return null; }
    }

    /// <summary>A field money amount in currency units: positive, at most two
    /// decimals (the cent, the smallest payout the platform makes).</summary>
    public static decimal? ParseMoney(string text)
    {
        var cents = ParseScaled(text, 2);
        // Zero is rejected along with unparsable text. "12.5" becomes 1250 cents, which is 12.50m.
        return cents is null or <= 0 ? null : (decimal)cents.Value / 100;
    }

    /// <summary>Native digits and the native decimal separator turned to the ASCII a
    /// rule can speak: a pasted "١٫٣٥" is "1.35" here before any validation runs.</summary>
    public static string AsciiNumber(string text)
    {
        var sb = new StringBuilder(text.Length);
        // Only outer whitespace is trimmed; interior spaces pass through and later fail the digit
        // check.
        var trimmed = text.Trim();
        for (var i = 0; i < trimmed.Length; i++)
        {
            var ch = trimmed[i];
            // Both Arabic-Indic digit ranges map by offset to ASCII. A comma becomes a point, so
            // "1,000" reads as 1.000 and is never a grouping.
            sb.Append(ch switch
            {
                >= '٠' and <= '٩' => (char)('0' + (ch - '٠')),
                >= '۰' and <= '۹' => (char)('0' + (ch - '۰')),
                ',' or '٫' => '.',
                _ => ch,
            });
        }
        return sb.ToString();
    }

    /// <summary>Banker's rounding of a signed fixed quantity: exact halves round
    /// toward the even quotient, every other remainder to the nearer value — the one
    /// rounding the whole client uses (the gRPC money contract).</summary>
    public static long RoundHalfEven(long value, long divisor)
    {
        // C# division truncates toward zero, so the remainder carries the value's sign; its
        // doubled magnitude is compared with a positive divisor.
        var q = value / divisor;
        var twice = Math.Abs(value % divisor) * 2;
        // The step goes away from zero. With a divisor of 100: 250 gives 2 and 350 gives 4 (ties
        // go to even), 260 gives 3, and -250 gives -2.
        if (twice > divisor || (twice == divisor && q % 2 != 0)) q += value < 0 ? -1 : 1;
        return q;
    }

    /// <summary>Integer division by rules of arithmetic: the product
    /// is taken in 128 bits, rounded half-even into a signed 64-bit result. Throws
    /// when the quotient does not fit, or the denominator is zero.</summary>
    public static long DivRound(Int128 numerator, Int128 denominator)
    {
        if (denominator == 0) throw new DivideByZeroException();
        // Normalising the denominator to positive lets the tie comparison below and the
        // numerator-sign direction both hold.
        if (denominator < 0) { numerator = -numerator; denominator = -denominator; }
        var q = numerator / denominator;
        var r = numerator % denominator;
        if (r != 0)
        {
            var twice = Int128.Abs(r) * 2;
            var direction = numerator < 0 ? (Int128)(-1) : (Int128)1;
            // Examples: 5/2 gives 2, 7/2 gives 4, and -7/2 gives -4. The remainder is nonzero
            // here, so the direction follows the numerator's sign.
            if (twice > denominator || (twice == denominator && q % 2 != 0)) q += direction;
        }
        // A quotient outside the long range throws OverflowException from the checked cast.
        return checked((long)q);
    }

    /// <summary>One pip in price points at a symbol's digits: five-digit forms quote
    /// a pip as ten points, three-digit forms as ten points, two- and four-digit
    /// forms as their decimal (the engine's own computation).</summary>
    public static long PipPoints(int digits) => digits is 3 or 5 ? 10 : 1;

    /// <summary>A per-symbol point count in decimal (balance state's overridden-point
    /// count): point quantities are already price points, never point fractions.</summary>
    public static string Points(long points) => points.ToString(CultureInfo.InvariantCulture);

    /// <summary>Groups an unsigned integer's decimal digits in threes — the money
    /// and percentage shape.</summary>
    public static string Grouped(ulong value)
    {
        var digits = value.ToString(CultureInfo.InvariantCulture);
        var sb = new StringBuilder(digits.Length + digits.Length / 3);
        for (var i = 0; i < digits.Length; i++)
        {
            // A comma goes before each full group of three counted from the right: 1234567 gives
            // "1,234,567".
            if (i > 0 && (digits.Length - i) % 3 == 0) sb.Append(',');
            sb.Append(digits[i]);
        }
        return sb.ToString();
    }

    /// <summary>A server instant (unix microseconds, UTC) as the wall clock the
    /// statement speaks (server time is UTC and never printed as
    /// anything else).</summary>
    public static string Time(long us, bool seconds = true)
    {
        // Microseconds are truncated to milliseconds; the shown format stops at seconds either
        // way.
        var utc = DateTimeOffset.FromUnixTimeMilliseconds(us / 1000).UtcDateTime;
        return utc.ToString(seconds ? "yyyy.MM.dd HH:mm:ss" : "yyyy.MM.dd HH:mm", CultureInfo.InvariantCulture);
    }
}
