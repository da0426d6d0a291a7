namespace BelraTor.Trader.Core;

/// <summary>
/// The result of sizing one position – everything as whole numbers.
/// Volume is in units in steps of VolumeStep; 330 means 3.30 volume.
/// </summary>
public sealed record RiskResult
{
    /// <summary>Computed volume, or null if no valid volume was found.</summary>
    public long? Volume { get; init; }

    /// <summary>Why the volume is what it is.</summary>
    public RiskLimit Limit { get; init; }

    /// <summary>Points between entry and stop.</summary>
    public long StopPoints { get; init; }

    /// <summary>Points between entry and target.</summary>
    public long TargetPoints { get; init; }

    /// <summary>Stop distance relative to the entry, in hundredths of a percent.</summary>
    public long StopPercent { get; init; }

    /// <summary>Target distance relative to the entry, in hundredths of a percent.</summary>
    public long TargetPercent { get; init; }

    /// <summary>Reward-to-risk ratio, in hundredths (280 means 2.80).</summary>
    public long Ratio { get; init; }

    /// <summary>Loss in case of a stopped position, including the round-turn commission.</summary>
    public long RiskAtStop { get; init; }

    /// <summary>Profit at the target, after the round-turn commission.</summary>
    public long RewardAtTarget { get; init; }

    /// <summary>Account size if the target is reached.</summary>
    public long BalanceAtTarget { get; init; }

    /// <summary>Account size if the stop is hit.</summary>
    public long BalanceAtStop { get; init; }

    /// <summary>Risk as a share of the account size, in hundredths of a percent.</summary>
    public long RiskPercent { get; init; }

    /// <summary>Margin consumed by the position.</summary>
    public long Margin { get; init; }

    /// <summary>Free margin left after the position, null when the server does not report it.</summary>
    public long? FreeMarginAfter { get; init; }

    /// <summary>Risk at the smallest possible volume, for the warning line.</summary>
    public long MinVolumeRisk { get; init; }
}

/// <summary>
/// Sizes a position and reports what it costs if the stop or the target is hit. Computation
/// only; the host supplies the instrument's tick value in the account currency, the server
/// reports whether a position fits the free margin, and the plugin decides whether an
/// order may be set up. Volumes are whole numbers in hundredths.
/// </summary>
public static class RiskPosition
{
    /// <summary>
    /// Computes one position's size and results. The volume follows a fixed volume when one
    /// is given, else a fixed money risk; in both cases capped at the maximum volume
    /// and at what the free margin allows.
    /// </summary>
    /// <param name="input">Fully specified evaluation input.</param>
    /// <returns>The position's risk result.</returns>
    public static RiskResult Compute(RiskInput input)
    {
        // Distances: stop and target against the entry, long or short.
        long stopDistance = input.IsLong ? input.Entry - input.Stop : input.Stop - input.Entry;
        // The signs are kept, not clamped, so the checks below can reject a stop or target on the
        // wrong side of the entry.
        long targetDistance = input.IsLong ? input.Target - input.Entry : input.Entry - input.Target;

        // Points are clamped at zero, but the percents use the absolute distance, so a misplaced
        // line still shows how far away it is. Example: entry 10000 with a stop 150 points away
        // gives 150 × 10000 / 10000 = 150, which is 1.50%. A target 420 points away gives a ratio
        // of 42000 / 150 = 280.
        RiskResult result = new()
        {
            StopPoints = Math.Max(0, stopDistance),
            TargetPoints = Math.Max(0, targetDistance),
            StopPercent = input.Entry > 0 ? Fixed.DivRound((Int128)Math.Abs(stopDistance) * 10_000, input.Entry) : 0,
            TargetPercent = input.Entry > 0 ? Fixed.DivRound((Int128)Math.Abs(targetDistance) * 10_000, input.Entry) : 0,
            Ratio = stopDistance > 0 && targetDistance > 0
                ? Fixed.DivRound((Int128)targetDistance * 100, stopDistance)
                : 0,
        };

        // This also keeps lossPerUnit above zero for the risk-money division below.
        if (stopDistance <= 0 || input.LossPerLot <= 0)
        {
            return result with { Limit = RiskLimit.WrongStop };
        }

        if (targetDistance <= 0)
        {
            return result with { Limit = RiskLimit.WrongTarget };
        }

        // Loss made at a stop per one volume unit, including the round-turn commission.
        Int128 lossPerUnit = (Int128)input.LossPerLot + Math.Max(0, input.CommissionPerLot);
        // A step of zero or less is taken as 1, so the rounding divisions never divide by zero.
        long step = Math.Max(1L, input.VolumeStep);

        RiskLimit limit = RiskLimit.None;
        Int128 volume;

        if (input.FixedVolume > 0)
        {
            // Rounds down to a whole step: 335 with step 10 becomes 330.
            volume = input.FixedVolume / step * step;
        }
        else if (input.RiskMoney > 0)
        {
            // This is the largest whole-step volume whose Scale result stays at or below the money
            // risk. Example: risk 500 and loss per unit 15000 give 5000000 / 15000 = 333, stepped
            // to 330, which risks 330 × 15000 / 10000 = 495.
            volume = (Int128)input.RiskMoney * 10_000 / lossPerUnit / step * step;
        }
        else
        {
            // With neither a fixed volume nor a money risk there is no volume, only the smallest
            // volume's risk for the warning.
            return result with
            {
                Limit = RiskLimit.BelowMinVolume,
                MinVolumeRisk = Scale(input.MinVolume, lossPerUnit),
            };
        }

        // The cap is rounded down to a step too, so a maximum off the step grid yields a volume
        // below it.
        if (volume > input.MaxVolume)
        {
            volume = input.MaxVolume / step * step;
            limit = RiskLimit.MaxVolume;
        }

        // This also catches a cap or step rounding down to zero. Limit then reads BelowMinVolume
        // even if the maximum cap had bound.
        if (volume <= 0 || volume < input.MinVolume)
        {
            return result with { Limit = RiskLimit.BelowMinVolume, MinVolumeRisk = Scale(input.MinVolume, lossPerUnit) };
        }

        // With no free margin reported, or no margin per lot, the margin cap is skipped.
        if (input.FreeMargin is { } freeMargin)
        {
            // The volume the free margin allows, in whole steps.
            if (input.MarginPerLot > 0)
            {
                // Negative free margin counts as zero and ends in NoMargin. Example: free margin
                // 2000 with margin per lot 50000 allows 20000000 / 50000 = 400.
                Int128 fitting = (Int128)Math.Max(0L, freeMargin) * 10_000 / input.MarginPerLot / step * step;
                if (fitting <= 0 || fitting < input.MinVolume)
                {
                    return result with { Limit = RiskLimit.NoMargin };
                }

                // This runs after the maximum cap, so when both bind, Limit reports Margin.
                if (fitting < volume)
                {
                    volume = fitting;
                    limit = RiskLimit.Margin;
                }
            }
        }

        // volume is at most MaxVolume here, so the cast cannot overflow.
        long volumeValue = (long)volume;
        long risk = Scale(volumeValue, lossPerUnit);
        // Commission is scaled apart from the profit, and each is rounded on its own. A negative
        // commission counts as none, as in lossPerUnit.
        long reward = Scale(volumeValue, input.ProfitPerLot) - Scale(volumeValue, Math.Max(0, input.CommissionPerLot));
        long margin = input.MarginPerLot > 0 ? Scale(volumeValue, input.MarginPerLot) : 0;

        // RiskPercent example: risk 495 on an account of 10000 gives 495, which is 4.95%.
        return result with
        {
            Volume = volumeValue,
            Limit = limit,
            RiskAtStop = risk,
            RewardAtTarget = reward,
            BalanceAtTarget = input.AccountSize + reward,
            BalanceAtStop = input.AccountSize - risk,
            RiskPercent = input.AccountSize > 0 ? Fixed.DivRound((Int128)risk * 10_000, input.AccountSize) : 0,
            Margin = margin,
            FreeMarginAfter = input.FreeMargin is { } available ? available - margin : null,
        };
    }

    /// <summary>
    /// The part of an amount belonging to the given hundredths (12.50% of 10000).
    /// </summary>
    /// <param name="amount">Whole amount.</param>
    /// <param name="hundredthsOfPercent">Share in hundredths of a percent.</param>
    /// <returns>The share, rounded.</returns>
    public static long Share(long amount, long hundredthsOfPercent)
    {
        // Example: Share(10000, 1250) = 12500000 / 10000 = 1250.
        return Fixed.DivRound((Int128)amount * hundredthsOfPercent, 10_000L);
    }

    /// <summary>
    /// The money moved by a volume at a per-unit amount, rounded.
    /// </summary>
    /// <param name="volume">Volume in hundredths.</param>
    /// <param name="perLot">Amount per full lot.</param>
    /// <returns>The moved amount.</returns>
    public static long Scale(long volume, Int128 perLot)
    {
        // The product is taken in Int128, so a large volume times a per-lot amount cannot overflow
        // before the division.
        return Fixed.DivRound(volume * perLot, 10_000L);
    }

    /// <summary>
    /// How a position's life turned out: the kind of the outcome, the index of the bar where
    /// it ended, and the price it ended at.
    /// </summary>
    /// <param name="Kind">The outcome.</param>
    /// <param name="ExitIndex">Index of the final bar.</param>
    /// <param name="ExitPrice">The price it ended at.</param>
    public readonly record struct Outcome(OutcomeKind Kind, int ExitIndex, long ExitPrice);

    /// <summary>
    /// The kind of position outcome: still open, target reached, or stopped out.
    /// </summary>
    public enum OutcomeKind
    {
        Open,
        Target,
        Stop,
        Failed = Stop,
    }

    /// <summary>
    /// Walks the bars after an entry and says how a position turned out: whichever of the
    /// lines is touched first decides, and a bar that touches both is called by the stop,
    /// the pessimistic view of bars too large to say in which order the prices came.
    /// </summary>
    /// <param name="bars">Bars, one step each.</param>
    /// <param name="entryIndex">The index of the entry bar.</param>
    /// <param name="lastIndex">The last bar to consider; the rest of the history is ignored.</param>
    /// <param name="isLong">Whether the position is long.</param>
    /// <param name="stop">Stop line.</param>
    /// <param name="target">Target line.</param>
    /// <param name="lastPrice">A price beyond the history, used when the last bar lies past it.</param>
    /// <returns>The outcome.</returns>
    public static Outcome Trace(
        IReadOnlyList<(long High, long Low, long Close)> bars,
        int entryIndex,
        int lastIndex,
        bool isLong,
        long stop,
        long target,
        long? lastPrice = null)
    {
        // With no bars, end is -1 and the loop does not run.
        int end = Math.Min(lastIndex, bars.Count - 1);
        // The entry bar itself is never tested, and a negative entry index starts at the first
        // bar.
        for (int index = Math.Max(0, entryIndex + 1); index <= end; index++)
        {
            (long high, long low, _) = bars[index];
            bool stopHit = isLong ? low <= stop : high >= stop;
            bool targetHit = isLong ? high >= target : low <= target;
            // Stop is tested first, so a bar touching both lines counts as stopped.
            if (stopHit)
            {
                // The exit is reported at the line itself, not where the bar traded past it.
                return new Outcome(OutcomeKind.Stop, index, stop);
            }

            if (targetHit)
            {
                return new Outcome(OutcomeKind.Target, index, target);
            }
        }

        // lastPrice is used only when lastIndex lies beyond the history. Otherwise the exit is the
        // last considered bar's close, or 0 when there is no such bar.
        long exitPrice = lastIndex >= bars.Count && lastPrice is { } price
            ? price
            : end >= 0 && end < bars.Count
                ? bars[end].Close
                : 0;
        // ExitIndex is -1 when there are no bars.
        return new Outcome(OutcomeKind.Open, end, exitPrice);
    }
}
