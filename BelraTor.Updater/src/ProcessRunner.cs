using System.Diagnostics;
using BelraTor.Updates;

namespace BelraTor.Updater;

/// <summary>
/// Runs the app's processes for UpdateInstaller: the copies it starts are kept, so it can tell when
/// one has exited and end it.
/// </summary>
internal sealed class ProcessRunner : IAppRunner
{
    private readonly Dictionary<int, Process> _started = [];

    public bool WaitExit(int pid, TimeSpan timeout)
    {
        try
        {
            using var process = Process.GetProcessById(pid);
            return process.WaitForExit(timeout);
        }
        catch (ArgumentException)
        {
            // no such process: it has exited already.
            return true;
        }
    }

    public string? ProgramOf(int pid)
    {
        try
        {
            using var process = Process.GetProcessById(pid);
            return process.MainModule?.FileName;
        }
        catch (Exception ex) when (ex is ArgumentException or InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            return null;
        }
    }

    public int Start(string exe, IReadOnlyList<string> args, string readyFile)
    {
        var info = new ProcessStartInfo(exe) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe)! };
        foreach (var arg in args) info.ArgumentList.Add(arg);
        info.Environment[UpdateReady.Variable] = readyFile;
        var process = Process.Start(info) ?? throw new UpdateException("start_failed", exe);
        _started[process.Id] = process;
        return process.Id;
    }

    /// <summary>A copy that exits before it signals will never signal.</summary>
    public bool WaitReady(int pid, string readyFile, TimeSpan timeout)
    {
        var until = DateTime.UtcNow + timeout;
        while (!UpdateReady.Signalled(readyFile))
        {
            if (DateTime.UtcNow >= until || _started[pid].WaitForExit(200)) return UpdateReady.Signalled(readyFile);
        }
        return true;
    }

    public void Kill(int pid)
    {
        try { _started[pid].Kill(entireProcessTree: true); }
        catch (InvalidOperationException) { }
    }
}
