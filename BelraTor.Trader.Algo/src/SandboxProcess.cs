using System.Diagnostics;

namespace BelraTor.Trader.Algo;

/// <summary>
/// The sandbox host as a child process: frames go in on its standard input and come back on its
/// standard output. The managed heap is capped by the runtime (DOTNET_GCHeapHardLimit); a monitor
/// samples the process's memory, keeps the peak and kills it, as out of memory, past
/// <see cref="SandboxLimits.MemoryBytes"/>.
/// </summary>
public sealed class SandboxProcess : IDisposable
{
    /// <summary>The exit code a process ended for lack of memory gets on Windows; AlgoProcess reads it as Memory.</summary>
    internal const int OutOfMemory = unchecked((int)0xC0000017);
    /// <summary>The same for a stack overflow, which the runtime reports on standard error on every OS.</summary>
    internal const int StackOverflow = unchecked((int)0xC00000FD);

    private readonly Process _process;
    private readonly SandboxLimits _limits;
    private readonly Timer _monitor;
    private long _peak;
    private int? _killCode;
    private volatile bool _stackOverflow;

    private SandboxProcess(Process process, SandboxLimits limits)
    {
        _process = process;
        _limits = limits;
        _process.ErrorDataReceived += (_, e) =>
        {
            if (e.Data?.StartsWith("Stack overflow", StringComparison.Ordinal) == true) _stackOverflow = true;
        };
        _process.BeginErrorReadLine();
        _monitor = new Timer(_ => Sample(), null, 0, 100);
    }

    public static SandboxProcess Start(string hostExe, SandboxLimits limits)
    {
        var info = new ProcessStartInfo(hostExe)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        info.Environment["DOTNET_GCHeapHardLimit"] = "0x" + limits.HeapBytes.ToString("X");
        var process = Process.Start(info) ?? throw new IOException("The sandbox did not start: " + hostExe);
        return new SandboxProcess(process, limits);
    }

    /// <summary>Disposing it closes the sandbox's input, which tells the host to finish.</summary>
    public Stream Input => _process.StandardInput.BaseStream;
    public Stream Output => _process.StandardOutput.BaseStream;
    public int Id => _process.Id;

    /// <summary>The highest memory seen while the process ran, in bytes.</summary>
    public long PeakMemory()
    {
        Sample();
        lock (_process) return _peak;
    }

    /// <summary>Ends the process at once; <see cref="WaitForExit"/> then reports <paramref name="exitCode"/>.</summary>
    public void Kill(int exitCode)
    {
        lock (_process)
        {
            try
            {
                if (_process.HasExited) return;
                _killCode ??= exitCode;
                _process.Kill(entireProcessTree: true);
            }
            catch (InvalidOperationException) { } // exited or disposed meanwhile
        }
    }

    /// <summary>The exit code, or null while the process still runs after <paramref name="timeout"/>.</summary>
    public int? WaitForExit(TimeSpan timeout)
    {
        if (!_process.WaitForExit(timeout)) return null;
        _process.WaitForExit(); // lets standard error drain
        lock (_process)
            return _killCode ?? (_stackOverflow ? StackOverflow : _process.ExitCode);
    }

    public void Dispose()
    {
        _monitor.Dispose();
        Kill(0);
        _process.Dispose();
    }

    private void Sample()
    {
        lock (_process)
        {
            long used;
            try
            {
                if (_process.HasExited) return;
                _process.Refresh();
                used = OperatingSystem.IsWindows() ? _process.PrivateMemorySize64 : _process.WorkingSet64;
            }
            catch (SystemException) { return; } // exited or disposed meanwhile
            _peak = Math.Max(_peak, used);
            if (used > _limits.MemoryBytes) Kill(OutOfMemory);
        }
    }
}
