namespace BelraTor.Trader.Core;

/// <summary>The persistent trading-terminal margin-call warning (contracts
/// MarginCallNotice) — one shared rule for every informed surface, the
/// trader now and the mobile terminal when it rebases: show while a notice is
/// latched and not dismissed; ◆DISMISS silences until the next one.</summary>
public sealed class MarginCallBar
{
    public BelraTor.Contracts.Client.V1.MarginCallNotice? Notice { get; private set; }

    /// <summary>The persistent bar is DISMISSABLE ("the
    /// trading-terminal client may offer the known ◆DISMISS (TermDismiss) that
    /// silences the bar until the next MarginCall"): a human who has read the
    /// warning must get the screen back. A new notice brings the bar back.</summary>
    public bool Dismissed { get; private set; }

    /// <summary>The screens show the bar only while the notice is latched and not
    /// dismissed.</summary>
    public bool Visible => Notice is not null && !Dismissed;

    /// <summary>The margin level of the current warning: set by each notice and
    /// followed by every metrics tick while the notice stays latched.</summary>
    public long LevelBp { get; private set; }

    public void OnNotice(BelraTor.Contracts.Client.V1.MarginCallNotice notice)
    {
        Notice = notice;
        LevelBp = notice.MarginLevelBp;
        Dismissed = false;   // a new notice brings the bar back
    }

    /// <summary>
    /// A true flag does nothing; only OnNotice latches a warning.
    /// </summary>
    public void OnMarginCall(bool active) { if (!active) Notice = null; }

    /// <summary>Every AccountMetrics while a notice is latched: the warning clears
    /// once no margin is used (without a used-margin figure, once the level reads
    /// zero); otherwise the live level is kept.</summary>
    public void OnMetrics(long marginLevelBp, long? usedMargin = null)
    {
        if (Notice is null) return;
        // Without usedMargin the level itself is tested, so level 0 clears. With usedMargin, only
        // it decides: (0, 500) keeps the notice and (800, 0) clears it.
        if (usedMargin.GetValueOrDefault(marginLevelBp) == 0)
        {
            Notice = null;
            return;
        }
        LevelBp = marginLevelBp;
    }

    /// <summary>
    /// Dismissing with no notice just sets the flag; the next OnNotice resets it.
    /// </summary>
    public void Dismiss() => Dismissed = true;

    /// <summary>Session ended (logout, connection error, disabled account): drop
    /// any notice and the dismissal.</summary>
    public void Clear()
    {
        Notice = null;
        Dismissed = false;
    }
}
