/*
 * Tests the risk tools. RiskPosition.Compute sizes a trade from money at risk and then applies
 * volume and free-margin caps, RiskPosition.Trace walks bars to see which line is hit first, and
 * SignalTradePlan turns a signal into an order sized at a share of equity.
 */
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;

namespace BelraTor.Tests.Core;

public class RiskTests
{
    /// <summary>
    /// Describes a long trade: entry 10_000, stop 150 below, target 420 above. Risk is 500 money,
    /// and the per-lot loss, profit and margin are given.
    /// </summary>
    static RiskInput Input(long? freeMargin = null) => new()
    {
        IsLong = true, Entry = 10_000, Stop = 9_850, Target = 10_420, RiskMoney = 500, LossPerLot = 15_000, ProfitPerLot = 42_000,
        MarginPerLot = 50_000, FreeMargin = freeMargin, AccountSize = 10_000, MinVolume = 10, MaxVolume = 100_000, VolumeStep = 10,
    };

    [Fact]
    public void Sizes_by_money_risk_then_caps_by_free_margin()
    {
        var result = RiskPosition.Compute(Input());
        // 500/15_000 of a lot is 333 volume units at 10_000 a lot, and stepping by 10 leaves 330.
        // 330×15_000/10_000 gives 495 at the stop, 420/150 gives a 2.80 ratio, and 495 of 10_000
        // is 4.95%.
        Assert.Equal((330L, RiskLimit.None, 495L, 280L, 495L), (result.Volume!.Value, result.Limit, result.RiskAtStop, result.Ratio, result.RiskPercent));
        // A fixed volume of 505 replaces the risk sizing and is cut to MaxVolume 400.
        var fixedVolume = RiskPosition.Compute(Input() with { FixedVolume = 505, MaxVolume = 400 });
        Assert.Equal((400L, RiskLimit.MaxVolume), (fixedVolume.Volume!.Value, fixedVolume.Limit));
        // 1_000 of free margin at 50_000 a lot allows 0.02 lot, which is 200 units.
        var capped = RiskPosition.Compute(Input(freeMargin: 1_000));
        Assert.Equal((200L, RiskLimit.Margin), (capped.Volume!.Value, capped.Limit));
        Assert.Equal(RiskLimit.NoMargin, RiskPosition.Compute(Input(freeMargin: 0)).Limit);
        // A long whose stop lies above the entry is refused as WrongStop.
        Assert.Equal(RiskLimit.WrongStop, RiskPosition.Compute(Input() with { Stop = 10_100 }).Limit);
    }

    [Fact]
    public void A_bar_touching_both_lines_is_called_by_the_stop()
    {
        (long, long, long)[] bars = [(100, 90, 95), (104, 99, 103), (111, 94, 100), (120, 100, 118)];
        // The bars are high, low and close, with stop 95 and target 110. Bar 0's low of 90 is not
        // counted, bar 1 touches neither line, and bar 2 reaches both 111 and 94, which is ruled a
        // stop at 95.
        Assert.Equal(new RiskPosition.Outcome(RiskPosition.OutcomeKind.Stop, 2, 95), RiskPosition.Trace(bars, 0, 3, true, 95, 110));
        // Ending at bar 1 before either line is hit leaves the trade open at that bar's close of
        // 103.
        Assert.Equal(new RiskPosition.Outcome(RiskPosition.OutcomeKind.Open, 1, 103), RiskPosition.Trace(bars, 0, 1, true, 95, 110));
    }

    [Fact]
    public void A_signal_becomes_an_order_sized_at_a_share_of_equity()
    {
        var calc = Samples.Calc();
        var quote = new Quote { SymbolId = 1, Bid = 108_500, Ask = 108_510 };
        // 1% of 10,000 USD against 50 pips, 500 USD a lot: 0.2 lot.
        var plan = SignalTradePlan.Make(calc, Samples.EurUsd, quote, true, 108_010, 109_510, 1_000_000_000_000, 100, null);
        // The entry at the 108_510 ask lies 500 points above the stop and 1_000 below the target,
        // so the profit is twice the loss.
        Assert.Equal((SignalTradeProblem.None, 2_000L, -10_000_000_000L, 20_000_000_000L), (plan.Problem, plan.Volume, plan.LossUnits, plan.ProfitUnits));
        // A long stop at 108_600 lies above the ask, so the levels have already been passed.
        Assert.Equal(SignalTradeProblem.LevelsPassed, SignalTradePlan.Make(calc, Samples.EurUsd, quote, true, 108_600, 0, 1_000_000_000_000, 100, null).Problem);
        // A thousandth of the equity gives a risk too small to size.
        Assert.Equal(SignalTradeProblem.RiskTooSmall, SignalTradePlan.Make(calc, Samples.EurUsd, quote, true, 108_010, 0, 1_000_000_000, 100, null).Problem);
    }
}
