using BelraTor.Contracts.Client.V1;

namespace BelraTor.Trader.Core;

public static class TrailingStops
{
    public const long MaxPoints = 1_000_000_000;

    public static bool Valid(long points) => points is > 0 and <= MaxPoints;

    /// <summary>
    /// A tick size below 1 counts as 1, so the modulo never divides by zero.
    /// </summary>
    public static bool OnGrid(long points, long tickSize) =>
        points == 0 || points % Math.Max(1, tickSize) == 0;

    public static long? Parse(string? text)
    {
        var d = Fixed.AsciiNumber(text ?? string.Empty);
        if (d.Length == 0) return null;
        // Null means empty input and -1 means an invalid value; the digit and length checks reject
        // signs and overflow before parsing.
        return d.All(char.IsAsciiDigit) && d.Length <= 10 && long.TryParse(d, out var v) && (v == 0 || Valid(v)) ? v : -1L;
    }

    /// <summary>
    /// Splits the saved trailing distances of a profile into offers for open positions
    /// without a trailing stop and keys to forget.
    /// </summary>
    public static LegacyTrailingPlan PlanLegacy(
        IReadOnlyDictionary<string, long> saved,
        string serverUrl,
        long login,
        IReadOnlyDictionary<long, Position> positions)
    {
        // The closing bar keeps login 12 from matching keys saved for login 123.
        var prefix = $"{serverUrl}|{login}|";
        var offers = new List<(long PositionId, long Points, string Key)>();
        var forget = new List<string>();
        foreach (var (k, v) in saved.Where(s => s.Key.StartsWith(prefix, StringComparison.Ordinal)).OrderBy(s => s.Key, StringComparer.Ordinal)
        )
        {
            // Bad suffixes, non-positive distances, unlisted positions and positions already
            // trailing are forgotten, so every matching key lands in one list.
            if (long.TryParse(k[prefix.Length..], out var id)
                && v > 0
                && positions.TryGetValue(id, out var p)
                && p.TrailingPoints <= 0)
                offers.Add((id, v, k));
            else
                forget.Add(k);
        }
        return new(offers, forget);
    }
}

/// <summary>
/// Saved trailing distances to attach to open positions, and saved keys to drop.
/// </summary>
public sealed record LegacyTrailingPlan(
    IReadOnlyList<(long PositionId, long Points, string Key)> Offer,
    IReadOnlyList<string> Forget);
