namespace BelraTor.Updates;

/// <summary>
/// Where the UI is in its own update cycle.
/// </summary>
public enum UpdatePhase
{
	/// <summary>
	/// No offer, or no channel response with one.
	/// </summary>
	None,
	Available,
	Downloading,
	Restarting,
	/// <summary>
	/// A download or handover failed. ErrorCode holds the reason, and the phase stays until the
	/// offered version changes or UpdateService.Retry is called.
	/// </summary>
	Error,
}

/// <summary>
/// Waits for, starts and ends the app's processes around an update.
/// </summary>
public interface IAppRunner
{
	/// <summary>Waits for the process to exit within the timeout.</summary>
	bool WaitExit(int pid, TimeSpan timeout);

	/// <summary>The program file the process runs; null once it has exited.</summary>
	string? ProgramOf(int pid);

	/// <summary>Starts the app and returns its process id.</summary>
	int Start(string exe, IReadOnlyList<string> args, string readyFile);

	/// <summary>
	/// Waits for the started copy to signal <paramref name="readyFile"/>; true only if it did.
	/// </summary>
	bool WaitReady(int pid, string readyFile, TimeSpan timeout);

	/// <summary>Ends the process.</summary>
	void Kill(int pid);
}
