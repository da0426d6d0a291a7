namespace BelraTor.Trader.Windows.Services;

using System.Globalization;
using System.IO;
using BelraTor.Trader.Core;

/// <summary>
/// One copy of every journal line, per UTC day, under the app's own application-data folder.  An installed app must never write next to its
/// own executable, which is read-only once the setup wizard has installed the app.
/// </summary>
public static class LogFile
{
    static StreamWriter? _writer;
    static string _day = string.Empty, _folder = string.Empty;

    public static void Attach(TradingSession session, string folder)
    {
        _folder = Path.Combine(folder, "logs");
        session.JournalWritten += Write;
    }

    static void Write(JournalEntry entry)
    {
        try
        {
            var day = entry.TimeUtc.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            // A file opens on the first line and whenever an entry's UTC day changes. An entry
            // stamped 00:00:01 UTC starts the next day's file.
            if (_writer is null || day != _day)
            {
                _writer?.Dispose();
                Directory.CreateDirectory(_folder);
                // Opening in append mode lets a restart on the same day continue that file, and
                // AutoFlush writes each line through at once.
                _writer = new StreamWriter(Path.Combine(_folder, day + ".log"), true) { AutoFlush = true };
                _day = day;
            }
            _writer.WriteLine($"{entry.TimeUtc:yyyy-MM-dd HH:mm:ss.fff}\t{entry.Level}\t{entry.Source}\t{entry.Message}");
        }
        catch (IOException)
        {
            // A log line that cannot be written must not break the session.
        }
    }

    /// <summary>Writes out whatever the current day's file has buffered.</summary>
    public static void Flush() => _writer?.Flush();

    /// <summary>Lets go of the file, for a run that is about to delete its own storage.</summary>
    public static void Close()
    {
        _writer?.Dispose();
        // Cleared so a later line opens a fresh writer instead of using the disposed one.
        _writer = null;
    }
}
