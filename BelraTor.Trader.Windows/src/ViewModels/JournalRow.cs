/*
 * Copies one journal entry into display text and flags, all fixed once when the row is built.
 */
using System.Globalization;

using BelraTor.Trader.Core;

namespace BelraTor.Trader.Windows.ViewModels;

/// <summary>A row of the journal.</summary>
public sealed class JournalRow(JournalEntry entry)
{
    /// <summary>
    /// Invariant culture keeps this timestamp layout the same under any system locale.
    /// </summary>
    public string Time { get; } = entry.TimeUtc.ToString("yyyy.MM.dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
    public string Source { get; } = entry.Source;
    public string Message { get; } = entry.Message;
    /// <summary>
    /// Any other level leaves both flags false.
    /// </summary>
    public bool IsWarning { get; } = entry.Level is JournalLevel.Warning;
    public bool IsError { get; } = entry.Level is JournalLevel.Error;
}
