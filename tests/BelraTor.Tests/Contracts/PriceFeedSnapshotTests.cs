/*
 * Checks that PriceFeedSnapshot.Read turns a stored JSON snapshot into feeds plus the version it
 * was applied at, and that SwitchOffImpact counts per-symbol losses only while that snapshot is
 * current. Read comes first. Its applied value and the feeds then go into every SwitchOffImpact
 * call, together with the version the caller expects and the time now.
 */
using BelraTor.Contracts;

namespace BelraTor.Tests.Contracts;

public class PriceFeedSnapshotTests
{
    static readonly DateTimeOffset Now = DateTimeOffset.FromUnixTimeSeconds(1_700_000_000);

    [Fact]
    public void ReadsAStoredSnapshotAndCountsWhatASwitchOffCosts()
    {
        // readUs is in microseconds: Now in milliseconds minus 2_000, times 1_000, so the snapshot
        // was read two seconds before Now. It is placed into the JSON as a string.
        var readUs = (Now.ToUnixTimeMilliseconds() - 2_000) * 1_000;
        var json = $$$"""
            {"appliedVersion": 5, "feeds": {"readUs": "{{{readUs}}}", "providers": [{"id": 1, "name": "Prime"}, {"id": 2}], "later": 1,
              "sources": [
                {"symbolId": 10, "symbol": "EURUSD", "providerId": 1, "order": [1, 2], "recent": {"providers": [1, 2]}},
                {"symbolId": 11, "symbol": "GBPUSD", "providerId": 1, "order": [1, 2], "recent": {"providers": [1]}},
                {"symbolId": 12, "providerId": 1, "order": [1], "recent": {"providers": [1, 2]}},
                {"symbolId": 13, "symbol": "XAUUSD", "providerId": 2, "order": [2, 1], "recent": {"providers": [2]}}]}}
            """;

        // Read hands back the appliedVersion through the out parameter and the feeds section as
        // the return value.
        var feeds = PriceFeedSnapshot.Read(json, out var applied);

        Assert.Equal(5, applied);
        Assert.Equal("", feeds.Refusal);
        // Provider 1 is the providerId of symbols 10, 11 and 12. Symbol 13 belongs to provider 2,
        // so it is not counted. Symbol 10 lists provider 2 in both order and recent, and it is the
        // one with a fresh replacement. Symbol 11's recent holds only 1, and symbol 12's order
        // holds only 1. Symbol 12 has no name, so the text reports it by its id.
        Assert.Contains("3 symbols were assigned to this provider. 1 had a fresh replacement; 2 had no fresh replacement (GBPUSD, 12).",
            PriceFeedSnapshot.SwitchOffImpact(feeds, 1, applied, 5, Now));
        // An expected version of 6 against the applied 5 turns the counts into the unknown
        // message.
        Assert.StartsWith("Per-symbol failover impact is unknown: the snapshot",
            PriceFeedSnapshot.SwitchOffImpact(feeds, 1, applied, 6, Now));
        // With no expected version but a clock 31 s on, the snapshot is 33 s old, and the counts
        // again give way to the unknown message.
        Assert.StartsWith("Per-symbol failover impact is unknown: the snapshot",
            PriceFeedSnapshot.SwitchOffImpact(feeds, 1, applied, null, Now.AddSeconds(31)));
    }

    [Fact]
    public void ASnapshotThatDoesNotReadIsRefused()
    {
        // "soon" is not a number, so Refusal carries the message. The appliedVersion of 3 is still
        // read back.
        var feeds = PriceFeedSnapshot.Read("""{"appliedVersion": 3, "feeds": {"readUs": "soon"}}""", out var applied);

        Assert.StartsWith("The main kitchen's state does not read", feeds.Refusal);
        Assert.Equal(3, applied);
    }
}
