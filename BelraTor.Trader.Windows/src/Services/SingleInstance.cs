using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using BelraTor.Trader.Core;

namespace BelraTor.Trader.Windows.Services;

/// <summary>
/// Small static numeric conveniences.
/// </summary>
internal static class RoundingExtensions
{
  /// <summary>
  /// Math.Round rounds halves to even: 2.5 gives 2 and 3.5 gives 4.
  /// </summary>
  public static long Round(this double value) => (long)Math.Round(value);
}

/// <summary>
/// Refuses to let one person run the desktop twice, and gives the second launch somewhere to send
/// its request to come forward. Per machine user: no port, no stale PID.
/// </summary>
public static class SingleInstance
{
  private static Mutex? _mutex;
  private static EventWaitHandle? _show;

  /// <summary>
  /// True when this is the first instance for this user, and it now owns it. False when another
  /// already does -- in which case that one has been asked to show itself.
  /// </summary>
  public static bool TryTake(string? settingsDir)
  {
    // A QA run with its own directory is a separate instance from the one on the same machine,
    // not a duplicate of it: it did not claim the operator's data, so taking both stops colliding.
    string key = Path.GetFullPath(settingsDir ?? AppSettings.DefaultFolder).TrimEnd('\\').ToUpperInvariant();
    // The hash keeps path backslashes out of the kernel object name. The 16 hex characters are its
    // first 8 bytes.
    string id = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Environment.UserName + "|" + key))).Substring(0, 16);
    // Local\ scopes the name to this login session.
    _mutex = new Mutex(initiallyOwned: true, @"Local\BelraTor.Desktop." + id, out bool first);
    // AutoReset: one Set wakes one wait, then the event clears itself.
    _show = new EventWaitHandle(initialState: false, EventResetMode.AutoReset, @"Local\BelraTor.Desktop.Show." + id);
    if (first) return true;

    // Ask the one running to put itself forward, and leave.
    _show.Set();
    // A second launch never owns the mutex, so it only drops its handle.
    _mutex.Dispose();
    _mutex = null;
    return false;
  }

  /// <summary>
  /// Calls <paramref name="show"/> whenever a second launch asks this instance to come forward.
  /// Invoked on a background thread, so what the window does with it must cross onto the dispatcher.
  /// </summary>
  public static void ListenForShow(Action show)
  {
    // Only the instance that kept the mutex listens.
    if (_show is not { } signal || _mutex is null) return;
    // Background, so this endless wait never keeps the process alive.
    new Thread(() => { while (signal.WaitOne()) show(); }) { IsBackground = true, Name = "BelraTor single instance" }.Start();
  }
}
