using System.Text.Json;
using Google.Protobuf;
using BelraTor.Contracts.Admin.V1;

namespace BelraTor.Contracts;

/// <summary>
/// Reads a stored price-feed snapshot and turns it into a per-symbol switch-off report. Neither
/// method keeps any state.
/// </summary>
public static class PriceFeedSnapshot
{
    /// <summary>
    /// Reads the persisted state of the main kitchen defensively: a snapshot that does not
    /// parse degrades to an empty payload with a refusal, and one without an applied version
    /// leaves <paramref name="applied"/> at -1.
    /// </summary>
    public static LpPriceFeeds Read(string json, out long applied)
    {
        // This is set before any return, so every path, including a caught failure, reports -1
        // unless a version is read.
        applied = -1;
        // Null or empty input gives an empty payload with no refusal. So does a root that is not
        // an object.
        if (string.IsNullOrEmpty(json)) {
            return new LpPriceFeeds();
        }
        try {
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object) {
                return new LpPriceFeeds();
            }
            // A fractional value or one outside the long range leaves the version at -1.
            if (root.TryGetProperty("appliedVersion", out var node) && node.ValueKind == JsonValueKind.Number && node.TryGetInt64(out var value)) {
                applied = value;
            }
            // A missing "feeds" gives an empty payload, and fields the message does not know are
            // skipped.
            return root.TryGetProperty("feeds", out var feeds)
                ? new JsonParser(JsonParser.Settings.Default.WithIgnoreUnknownFields(true)).Parse<LpPriceFeeds>(feeds.GetRawText())
                : new LpPriceFeeds();
        }
        catch (Exception error) when (error is JsonException or InvalidProtocolBufferException or InvalidJsonException) {
            // Only these three failure types become a refusal. Any other exception reaches the
            // caller.
            return new LpPriceFeeds { Refusal = $"The main kitchen's state does not read: {error.Message}" };
        }
    }

    /// <summary>
    /// Describes what switching a provider off would do per symbol: of the symbols currently
    /// assigned to it, how many have a fresh price from another provider in their failover
    /// order. Only a snapshot at most 30 seconds old, and of the expected control version when
    /// one is given, counts.
    /// </summary>
    public static string SwitchOffImpact(LpPriceFeeds feeds, int provider, long applied, long? expectedVersion, DateTimeOffset now)
    {
        // ReadUs is in microseconds. The range check keeps FromUnixTimeMilliseconds from throwing,
        // and 5_000_123_456 µs becomes 5_000_123 ms.
        if (feeds.ReadUs <= 0 || feeds.ReadUs / 1_000 > DateTimeOffset.MaxValue.ToUnixTimeMilliseconds() || !feeds.Providers.Any(p => p.Id == provider)) {
            return "Per-symbol failover impact is unknown: no snapshot for this provider.";
        }
        var asOf = DateTimeOffset.FromUnixTimeMilliseconds(feeds.ReadUs / 1_000);
        var asOfText = asOf.ToString("yyyy-MM-dd HH:mm:ss.fff 'UTC'", System.Globalization.CultureInfo.InvariantCulture);
        var age = now - asOf;
        // A snapshot up to 1 s in the future is accepted. When a version is expected, an applied
        // version of -1 only matches an expected -1.
        if (age < TimeSpan.FromSeconds(-1) || age > TimeSpan.FromSeconds(30) || (expectedVersion.HasValue && expectedVersion != applied)) {
            return $"Per-symbol failover impact is unknown: the snapshot at {asOfText} is out of date or its control version differs.";
        }
        // This covers every symbol whose failover order names the provider, not just those
        // assigned to it.
        var sources = feeds.Sources.Where(s => s.Order.Contains(provider)).ToArray();
        // One source without freshness data makes the whole report unknown, so no symbol is
        // counted on a guess.
        if (sources.Any(s => s.Recent is null)) {
            return "Per-symbol failover impact is unknown: this kitchen reports configured providers without their per-symbol price freshness.";
        }
        var assigned = sources.Where(s => s.ProviderId == provider).ToArray();
        // A replacement must be fresh and also appear in that symbol's own failover order. The
        // provider itself never counts.
        var uncovered = assigned.Where(s => !s.Recent.Providers.Any(p => p != provider && s.Order.Contains(p))).ToArray();
        // At most eight symbols are named, falling back to the id when a symbol has no name.
        var names = string.Join(", ", uncovered.Take(8).Select(s => s.Symbol.Length > 0 ? s.Symbol : s.SymbolId.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        if (uncovered.Length > 8) {
            names += ", …";
        }
        // With 10 assigned and 3 uncovered, the text reads "7 had a fresh replacement; 3 had no
        // fresh replacement".
        return $"At {asOfText}, {assigned.Length} symbols were assigned to this provider. {assigned.Length - uncovered.Length} had a fresh replacement; {uncovered.Length} had no fresh replacement{(names.Length > 0 ? $" ({names})" : "")}. Prices may change before the switch.";
    }
}
