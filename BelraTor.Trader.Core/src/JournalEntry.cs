using System;

namespace BelraTor.Trader.Core
{
    /// <summary>One journal line.</summary>
    public sealed record JournalEntry(
        DateTime TimeUtc,
        string Source,
        string Message,
        JournalLevel Level);
}
