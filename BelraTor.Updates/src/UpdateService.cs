using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace BelraTor.Updates;

/// <summary>
/// Checks run on a timer thread, never two at once, and their results are applied on the context
/// captured in Start.
/// </summary>
public sealed class UpdateService : IDisposable
{
	/// <summary>
	/// 10 s for the first look, then every 60 min.
	/// </summary>
	public static readonly TimeSpan FirstCheck = TimeSpan.FromSeconds(10);

	public static readonly TimeSpan Every = TimeSpan.FromMinutes(60);

	private readonly UpdateClient _client;
	private readonly Action<string> _log;
	private readonly CancellationTokenSource _stop = new();
	private SynchronizationContext? _context;
	private Timer? _timer;
	private int _checking;

	public string ErrorCode { get; private set; } = string.Empty;
	private string? _dismissedVersion;
	private bool _resultShown;

	public UpdateService(
		UpdateChannel channel, Version current, UpdateKeys keys, HttpClient http, Action<string>? log = null)
	{
		Current = current;
		_client = new UpdateClient(channel, keys, http);
		_log = log ?? (_ => { });
		ReadLastResult();
	}

	// Loads the helper's verdict off disk. Returns whether it found something new.
	private bool ReadLastResult()
	{
		// Once a verdict is held or marked shown in this session, disk is not read again, so a
		// reload cannot bring back a dismissed verdict.
		if (LastResult is not null || _resultShown) return false;
		// Read from disk - the helper writes there while this process is gone, and a
		// fresh UpdateState is exactly what we want here.
		UpdateState state = UpdateState.Load(_client.Paths.StateFile);
		if (state.LastShown || state.LastResult.Length == 0) return false;

		// A day-old verdict says nothing about now, so show it once and let it go.
		long age = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - state.LastAt;
		// 24 * 60 * 60 * 1000 = 86,400,000 ms. A verdict older than that is never loaded.
		if (age > 24 * 60 * 60 * 1000L) return false;

		LastResult = (state.LastResult, state.LastVersion, state.LastDetail);
		return true;
	}

	// Shows a verdict that turned up on disk since the last look.
	private void RefreshLastResult()
	{
		if (ReadLastResult()) Changed?.Invoke();
	}

	/// <summary>
	/// For an app folder. Null when this build has no channel, so the app still runs
	/// without updates.
	/// </summary>
	public static UpdateService? ForApp(string appFolder, Version current, Action<string>? log = null)
	{
		UpdateChannel? channel = UpdateChannel.Read(appFolder);
		if (channel is null) return null;
		// This timeout covers the whole download as well as the channel check.
		var http = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };
		http.DefaultRequestHeaders.UserAgent.ParseAdd(
			"BelraTor-" + channel.Product + "/" + UpdateVersion.Show(current));
		return new UpdateService(channel, current, UpdateKeys.BuiltIn(), http, log);
	}

	public event Action? Changed;

	public Version Current { get; }
	public string Product => _client.Channel.Product;

	public UpdatePhase Phase { get; private set; }
	public UpdateOffer? Offer { get; private set; }

	// What the relaunched copy is started with. Each shell knows its own command
	// line, and the args you brought to THIS copy are the ones to bring on. The
	// default is our own args minus argv0 - what a plain restart of this exe means.
	public Func<string[]>? RestartArguments { get; set; }

	// 0..1 while downloading; 0 until then.
	public double Progress { get; private set; }
	public long DownloadBytes { get; private set; }

	// The last restart's verdict, filled in from disk on the next launch. Version is
	// the VERSION that was tried - never this copy's own. Shown once, then marked as
	// shown on disk by MarkLastResultShown().
	public (string Result, string Version, string Detail)? LastResult { get; private set; }

	// Whether the user turned this pass's optional update away. Suppresses the banner
	// for that version only; a mandatory offer can never be dismissed.
	public bool Dismissed => Offer is { Mandatory: false } && Offer.Version == _dismissedVersion;

	/// <summary>
	/// Starts the background timer.
	/// </summary>
	public void Start()
	{
		// Captured here, so Start must be called on the UI thread. When it is null, Post runs work
		// inline on the timer thread.
		_context = SynchronizationContext.Current;
		// First check at 10 s after launch - long enough for a relaunch to shut the
		// old copy down.
		// Fire-and-forget: Changed carries the result to the UI thread (see the
		// SynchronizationContext above), so nothing needs to await this.
		_timer = new Timer(static self => _ = ((UpdateService)self!).CheckNowAsync(), this,
			FirstCheck, Every);
	}

	/// <summary>
	/// One look. Never throws (update failures never block anything).
	/// </summary>
	public async Task CheckNowAsync()
	{
		// A slow check can outlast the timer period. An overlapping tick returns at once instead
		// of running a second check.
		if (Interlocked.CompareExchange(ref _checking, 1, 0) != 0) return;
		try
		{
			UpdateOffer? offer = await _client.TryGetOfferAsync(Current, _stop.Token).ConfigureAwait(false);
			// Runs on a timer thread; hop to the UI thread before anything touches a
			// template, unless real work (download/restart) is already in flight.
			Post(() =>
			{
				// The updater writes its verdict while the relaunched copy is already running.
				RefreshLastResult();
				if (Phase is UpdatePhase.Downloading or UpdatePhase.Restarting) return;
				// A new version supersedes an older dismissal.
				if (offer?.Version != Offer?.Version || (offer is null) != (Offer is null))
				{
					Offer = offer;
					Phase = offer is null ? UpdatePhase.None : UpdatePhase.Available;
					ErrorCode = string.Empty;
					_log(offer is null ? "update: none" : "update: " + offer.Version + " available" + (offer.Mandatory ? " (mandatory)" : ""));
					Changed?.Invoke();
				}
			});
		}
		finally
		{
			// Reset in finally so a failed check does not block every later tick.
			Interlocked.Exchange(ref _checking, 0);
		}
	}

	public void Dismiss()
	{
		UpdateOffer? offer = Offer;
		if (offer is null || offer.Mandatory) return;
		_dismissedVersion = offer.Version;
		Changed?.Invoke();
	}

	/// <summary>
	/// After a failed download or handover, offers the same version again so it can be retried.
	/// </summary>
	public void Retry()
	{
		if (Phase != UpdatePhase.Error) return;
		Phase = UpdatePhase.Available;
		ErrorCode = string.Empty;
		Changed?.Invoke();
	}

	/// <summary>
	/// Called once the user has seen the result. Clears it in memory and marks it as
	/// shown on disk so a later launch does not nag.
	/// </summary>
	public void MarkLastResultShown()
	{
		if (LastResult is null) return;
		LastResult = null;
		// Stops ReadLastResult from loading the verdict again in this session, even if the disk
		// write below fails.
		_resultShown = true;
		// A failed write is ignored. Only a later launch may show the verdict again.
		try
		{
			UpdateState state = UpdateState.Load(_client.Paths.StateFile);
			state.LastShown = true;
			state.Save(_client.Paths.StateFile);
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
		{
		}
	}

	/// <summary>
	/// Downloads and verifies the update, then hands over to the helper and calls
	/// <paramref name="closeApp"/>. On failure Phase is Error. Progress and the
	/// eventual UI update all land on the calling (UI) thread.
	/// </summary>
	public async Task DownloadAndRestartAsync(Action closeApp)
	{
		UpdateOffer? offer = Offer;
		// Only an Available offer starts a download. A second call while downloading returns here.
		if (offer is null || Phase != UpdatePhase.Available) return;
		Phase = UpdatePhase.Downloading;
		Progress = 0;
		DownloadBytes = 0;
		Changed?.Invoke();
		try
		{
			var progress = new Progress<(long Done, long Total)>(p =>
			{
				DownloadBytes = p.Done;
				// A total of 0 is shown as complete rather than dividing by zero. Example:
				// 5,000,000 of 20,000,000 bytes gives 0.25.
				Progress = p.Total == 0 ? 1 : (double)p.Done / p.Total;
				Changed?.Invoke();
			});
			// Both are checked before any byte is fetched.
			if (!CanWrite()) throw new UpdateException("no_write", _client.Paths.WorkFolder);
			if (OtherCopies() > 0) throw new UpdateException("other_copies", _client.Paths.Live);
			// _stop bounds the download too.
			await _client.StageAsync(offer, progress, _stop.Token).ConfigureAwait(true);
			// Set before the helper starts so a check posted meanwhile sees Restarting and leaves
			// Offer alone.
			Phase = UpdatePhase.Restarting;
			Changed?.Invoke();
			StartHelper(offer.Version);
			closeApp();
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			// ErrorCode, not the exception, so a translation can render it later or
			// in another language. Never throws from here - the banner must keep working.
			ErrorCode = ex is UpdateException u ? u.Code : "download_failed";
			Phase = UpdatePhase.Error;
			_log("update: failed: " + ex);
			Changed?.Invoke();
		}
	}

	// Whether the work folder can be written to at all.
	private bool CanWrite()
	{
		try
		{
			Directory.CreateDirectory(_client.Paths.WorkFolder);
			string probe = Path.Combine(_client.Paths.WorkFolder, ".probe");
			File.WriteAllText(probe, string.Empty);
			File.Delete(probe);
			return true;
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
		{
			return false;
		}
	}

	// How many other processes of this name run from the live folder.
	private int OtherCopies()
	{
		using Process self = Process.GetCurrentProcess();
		int count = 0;
		foreach (Process other in Process.GetProcessesByName(self.ProcessName))
		{
			using (other)
			{
				try
				{
					if (other.Id == self.Id) continue;
					string? path = other.MainModule?.FileName;
					if (path is not null
						&& path.StartsWith(_client.Paths.Live + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
					{
						count++;
					}
				}
				catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
				{
				}
			}
		}
		return count;
	}

	// The updater's program file: an apphost has ".exe" only on Windows.
	private static readonly string HelperName = OperatingSystem.IsWindows() ? "BelraTor.Updater.exe" : "BelraTor.Updater";

	/// <summary>
	/// Copies the helper into a fresh work folder and starts it there to apply the
	/// staged version and relaunch the app.
	/// </summary>
	private void StartHelper(string version)
	{
		// The helper is copied out of Live so the files it runs from are not inside the folder it
		// applies to.
		string source = Path.Combine(_client.Paths.Live, "updater");
		string helper = Path.Combine(source, HelperName);
		if (!File.Exists(helper)) throw new UpdateException("no_helper", source);

		string work = _client.Paths.HelperFolder;
		// File.Copy below does not overwrite, so leftovers from an earlier handover must be gone
		// first.
		if (Directory.Exists(work)) Directory.Delete(work, true);
		Directory.CreateDirectory(work);
		foreach (string file in Directory.EnumerateFiles(
			source, "*", SearchOption.AllDirectories))
		{
			string target = Path.Combine(work, Path.GetRelativePath(source, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target)!);
			File.Copy(file, target);
		}

		// Element 0 of GetCommandLineArgs is the program itself and is not passed on.
		string[] args = RestartArguments?.Invoke() ?? [.. Environment.GetCommandLineArgs().Skip(1)];
		var info = new ProcessStartInfo(Path.Combine(work, HelperName)) {
			UseShellExecute = false,
			WorkingDirectory = work,
			WindowStyle = ProcessWindowStyle.Normal,
			ArgumentList = {
				"apply",
				"--live", _client.Paths.Live,
				"--version", version,
				"--pid", Environment.ProcessId.ToString(CultureInfo.InvariantCulture),
			},
		};
		info.ArgumentList.Add("--args");
		// Base64 of a JSON array keeps every argument intact, including spaces, quotes and empty
		// strings. DecodeArgs reverses it.
		info.ArgumentList.Add(Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(args)));
		// The helper and the copy it relaunches must not inherit the ready marker.
		info.Environment.Remove("BELRATOR_UPDATE_READY");
		// Process.Start can return null without throwing. That is reported like a missing helper.
		Process helperProcess = Process.Start(info) ?? throw new UpdateException("no_helper", "did not start");
		// Lets the helper bring the relaunched app to the foreground.
		try { UpdateReady.AllowForeground(helperProcess.Id); }
		finally { helperProcess.Dispose(); }
	}

	private void Post(Action action)
	{
		if (_context is null)
		{
			action();
			return;
		}
		_context.Post(_ => action(), null);
	}

	public void Dispose()
	{
		// Cancel first so an in-flight check or download sees cancellation before the source is
		// disposed.
		_stop.Cancel();
		_timer?.Dispose();
		_stop.Dispose();
	}

	public static string[] DecodeArgs(string base64)
	{
		byte[] bytes = Convert.FromBase64String(base64);
		// JSON null gives an empty array. Malformed base64 or JSON throws.
		return JsonSerializer.Deserialize<string[]>(Encoding.UTF8.GetString(bytes)) ?? [];
	}
}
