using System.Linq;

namespace BelraTor.Trader.Core;

/// <summary>Normalizes a typed code: six digits, or for recovery a ten-character key returned as XXXXX-XXXXX; anything else gives null.</summary>
public static class TotpCode
{
    public const string Required = "totp_required";
    public const string Wrong = "totp_wrong";
    public const string Cancelled = "totp_cancelled";

    public static string Normalize(string text, bool recovery)
    {
        // Whitespace is dropped, so "123 456" is accepted.
        var typed = new string(Fixed.AsciiNumber(text ?? string.Empty).Where(c => !char.IsWhiteSpace(c)).ToArray());
        if (!recovery)
            return typed.Length == 6 && typed.All(char.IsAsciiDigit) ? typed : null;

        // Dashes may sit anywhere and case is ignored, so "abcde-fghij" and "ABCDEFGHIJ" give the
        // same key.
        var key = typed.Replace("-", string.Empty, System.StringComparison.Ordinal).ToUpperInvariant();
        return key.Length == 10 && key.All(char.IsAsciiLetterOrDigit)
            ? key[..5] + "-" + key[5..] : null;
    }
}
