using System.Runtime.InteropServices;

namespace BelraTor.Updates;

/// <summary>
/// The signal a relaunched copy gives once its window is up. The updater starts it with
/// BELRATOR_UPDATE_READY naming a file in the work folder; Signal creates that file. A file works
/// on every system, where a named event would not on Linux.
/// </summary>
public static class UpdateReady
{
    public const string Variable = "BELRATOR_UPDATE_READY";

    /// <summary>Called by the app when it is shown; does nothing when no updater started it, and may be called again.</summary>
    public static void Signal()
    {
        var name = Environment.GetEnvironmentVariable(Variable);
        if (string.IsNullOrEmpty(name)) return;
        try { File.WriteAllText(name, Environment.ProcessId.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    public static bool Signalled(string readyFile) => File.Exists(readyFile);

    /// <summary>Lets that process bring a window to the front (Windows only; nothing elsewhere).</summary>
    public static void AllowForeground(int pid)
    {
        if (OperatingSystem.IsWindows()) AllowSetForegroundWindow(pid);
    }

    [DllImport("user32.dll")]
    private static extern bool AllowSetForegroundWindow(int processId);
}
