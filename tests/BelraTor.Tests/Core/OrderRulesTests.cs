/*
 * Covers the client-side order checks. OrderRules validates pending prices, stops, partial closes
 * and stop-limit levels against bid and ask. OrderExpiry checks expiry times and finds the New
 * York day end, TrailingStops parses distances and sorts out older saved ones, and TotpCode
 * normalizes typed codes.
 */
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;

namespace BelraTor.Tests.Core;

public class OrderRulesTests
{
    [Fact]
    public void Pending_prices_and_stops_sit_on_their_side_of_the_market()
    {
        // The bid is 108_500 and the ask 108_510. A buy limit at 108_400 lies below the ask and
        // passes, while a buy stop at the same price fails.
        Assert.True(OrderRules.PendingPriceValid(OrderType.BuyLimit, 108_400, 108_500, 108_510));
        Assert.False(OrderRules.PendingPriceValid(OrderType.BuyStop, 108_400, 108_500, 108_510));
        // A long at 108_500 with a stop-loss of 108_000 passes. A short with its stop-loss below
        // the entry fails.
        Assert.True(OrderRules.StopsValid(true, 108_500, 108_000, 109_000));
        Assert.False(OrderRules.StopsValid(false, 108_500, 108_000, 0));
        // 33% of 15_000 is 4_950, and keeping to steps of 1_000 leaves 4_000. At 100% there is no
        // partial share, so the result is null.
        Assert.Equal(4_000, OrderRules.PartialShare(15_000, 33, 1_000, 1_000));
        Assert.Null(OrderRules.PartialShare(15_000, 100, 1_000, 1_000));
    }

    [Fact]
    public void Stop_limit_refusals()
    {
        // Arguments are type, stop, limit, SL, TP, bid and ask. A buy stop of 108_500 is not above
        // the 108_510 ask.
        Assert.Equal(StopLimitProblem.BuyStopNotAboveAsk, OrderRules.CheckStopLimit(OrderType.BuyStopLimit, 108_500, 108_400, 0, 0, 108_500, 108_510));
        Assert.Equal(StopLimitProblem.NoLimit, OrderRules.CheckStopLimit(OrderType.BuyStopLimit, 108_600, 0, 0, 0, 108_500, 108_510));
        // A buy limited at 1.08550 needs its stop-loss below the limit, not the stop.
        Assert.Equal(StopLimitProblem.StopsAgainstLimit, OrderRules.CheckStopLimit(OrderType.BuyStopLimit, 108_600, 108_550, 108_570, 0, 108_500, 108_510));
        // A sell stop of 108_400 lies under the bid, its limit is 108_450, the SL of 108_500 is
        // above the limit and the TP of 108_300 below it, so nothing is wrong.
        Assert.Equal(StopLimitProblem.None, OrderRules.CheckStopLimit(OrderType.SellStopLimit, 108_400, 108_450, 108_500, 108_300, 108_500, 108_510));
    }

    [Fact]
    public void Expiry_refusals_and_the_new_york_day_end()
    {
        const long now = 1_704_898_800_000_000; // 2024-01-10 15:00 UTC, 10:00 in New York
        // GTD expiries are refused when zero, when not after now, and when more than MaxAheadUs
        // ahead. One microsecond after now is accepted.
        Assert.Equal(ExpiryProblem.NoTime, OrderExpiry.Check(OrderExpiration.Gtd, 0, now));
        Assert.Equal(ExpiryProblem.Past, OrderExpiry.Check(OrderExpiration.Gtd, now, now));
        Assert.Equal(ExpiryProblem.TooFar, OrderExpiry.Check(OrderExpiration.Gtd, now + OrderExpiry.MaxAheadUs + 1, now));
        Assert.Equal(ExpiryProblem.None, OrderExpiry.Check(OrderExpiration.Gtd, now + 1, now));
        // A Day order sends 0 whatever time it was given.
        Assert.Equal(0, OrderExpiry.Sent(OrderExpiration.Day, now + 1));
        var fivePm = now + 7 * 3_600_000_000L;
        // From 10:00 New York time, seven hours lead to 17:00. At 17:00 exactly, the day end moves
        // a full 24 h on.
        Assert.Equal(fivePm, OrderExpiry.DayEndUs(now));
        Assert.Equal(fivePm + 86_400_000_000L, OrderExpiry.DayEndUs(fivePm));
    }

    [Fact]
    public void Trailing_distances_parse_and_old_ones_are_offered_or_forgotten()
    {
        // A blank entry gives null, a number gives its value, and a negative entry gives −1. 15 is
        // not on a grid of 10.
        Assert.Null(TrailingStops.Parse(" "));
        Assert.Equal(150, TrailingStops.Parse("150"));
        Assert.Equal(-1, TrailingStops.Parse("-5"));
        Assert.False(TrailingStops.OnGrid(15, 10));
        // Keys are server|login|position. Position 1 has no trailing distance, so its saved 200 is
        // offered. Position 2 already trails, so its key is forgotten, and so is the non-numeric
        // "x". Login 70 does not match login 7, so its key is left alone.
        var saved = new Dictionary<string, long> { ["srv|7|1"] = 200, ["srv|7|2"] = 300, ["srv|7|x"] = 5, ["srv|70|1"] = 9 };
        var positions = new Dictionary<long, Position> { [1] = new() { Id = 1 }, [2] = new() { Id = 2, TrailingPoints = 50 } };
        var plan = TrailingStops.PlanLegacy(saved, "srv", 7, positions);
        Assert.Equal(new[] { (1L, 200L, "srv|7|1") }, plan.Offer);
        Assert.Equal(new[] { "srv|7|2", "srv|7|x" }, plan.Forget);
    }

    [Fact]
    public void Totp_codes_and_recovery_keys_normalize()
    {
        // Arabic-Indic digits with a space become "123456", five digits give null, and in recovery
        // mode ten letters are upper-cased and split 5-5 with a dash.
        Assert.Equal("123456", TotpCode.Normalize("١٢٣ ٤٥٦", false));
        Assert.Null(TotpCode.Normalize("12345", false));
        Assert.Equal("ABCDE-FGHIJ", TotpCode.Normalize("abcdefghij", true));
    }
}
