using System.ComponentModel;

namespace BelraTor.Updates;

/// <summary>
/// The updater's work: once the app has exited, swap the staged release in, start it and wait for
/// its ready signal; without it, put the old folder back and start that. The verdict goes to
/// state.json for the next launch to show.
/// </summary>
public sealed class UpdateInstaller(IAppRunner runner, UpdateKeys keys, Action<string> log)
{
    /// <summary>"ok" when the new copy is up; "rolled_back" or "failed" otherwise.</summary>
    public string Apply(ApplyRequest request)
    {
        var paths = new UpdatePaths(request.Live);
        var pending = Path.Combine(paths.WorkFolder, "pending.json");
        var staged = paths.Staged(request.Version);
        // the program that is closing for the update, read while it still runs: it is what starts
        // again when no manifest can be read.
        var program = runner.ProgramOf(request.WaitPid) is { } running && running.StartsWith(paths.Live + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) ? running : null;
        log("apply " + request.Version + " to " + paths.Live);
        // the old copy still holds its files while it runs, and it is not restarted: it never went.
        if (!runner.WaitExit(request.WaitPid, request.MoveTimeout)) return Finish(paths, "failed", request.Version, "the app did not exit");

        UpdateManifest? manifest = null;
        try
        {
            manifest = UpdateEnvelope.Open(File.ReadAllBytes(pending), keys);
            if (manifest.Version != request.Version) throw new UpdateException("version_mismatch", manifest.Version + " is pending, not " + request.Version);
            CheckStaged(staged, manifest);
            if (!OperatingSystem.IsWindows())
                foreach (var file in manifest.Files.Where(file => file.Exec))
                {
                    var path = Path.Combine(staged, file.Path.Replace('/', Path.DirectorySeparatorChar));
                    File.SetUnixFileMode(path, File.GetUnixFileMode(path) | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
                }
        }
        catch (Exception ex) when (ex is UpdateException or IOException or UnauthorizedAccessException)
        {
            log("refused: " + ex.Message);
            return Restart(manifest is null ? program : Exe(paths, manifest), request, Finish(paths, "failed", request.Version, ex.Message));
        }

        var stamp = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss", System.Globalization.CultureInfo.InvariantCulture);
        var previous = paths.Previous(stamp);
        if (!Move(paths.Live, previous, request.MoveTimeout))
            return Restart(Exe(paths, manifest), request, Finish(paths, "failed", request.Version, "the live folder is locked"));
        if (!Move(staged, paths.Live, request.MoveTimeout))
        {
            Move(previous, paths.Live, request.MoveTimeout);
            return Restart(Exe(paths, manifest), request, Finish(paths, "failed", request.Version, "the staged folder could not be moved"));
        }

        var ready = ReadyName(paths);
        var pid = 0;
        try
        {
            pid = runner.Start(Exe(paths, manifest), request.Args, ready);
            if (runner.WaitReady(pid, ready, request.ReadyTimeout))
            {
                var state = UpdateState.Load(paths.StateFile);
                state.MadePrevious.Add(previous);
                // only the newest Keep previous folders stay.
                while (state.MadePrevious.Count > request.Keep)
                {
                    var old = state.MadePrevious[0];
                    state.MadePrevious.RemoveAt(0);
                    try { if (Directory.Exists(old)) Directory.Delete(old, true); }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { log("kept " + old + ": " + ex.Message); }
                }
                state.Save(paths.StateFile);
                return Finish(paths, "ok", request.Version, string.Empty);
            }
        }
        catch (Exception ex) when (ex is Win32Exception or IOException or InvalidOperationException or UnauthorizedAccessException)
        {
            log("start failed: " + ex.Message);
        }
        finally
        {
            File.Delete(ready);
        }

        log("no ready signal from " + request.Version + ": rolling back");
        if (pid != 0) runner.Kill(pid);
        Move(paths.Live, paths.Failed(request.Version, stamp), request.MoveTimeout);
        Move(previous, paths.Live, request.MoveTimeout);
        return Restart(Exe(paths, manifest), request, Finish(paths, "rolled_back", request.Version, "no ready signal"));
    }

    /// <summary>The staged folder must hold exactly the manifest's files, each of its size and hash.</summary>
    public static void CheckStaged(string stagedFolder, UpdateManifest manifest)
    {
        var expected = manifest.Files.ToDictionary(file => file.Path,
            OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        foreach (var path in Directory.EnumerateFiles(stagedFolder, "*", SearchOption.AllDirectories))
        {
            var name = Path.GetRelativePath(stagedFolder, path).Replace(Path.DirectorySeparatorChar, '/');
            if (!expected.Remove(name, out var file)) throw new UpdateException("staged_extra", name);
            if (new FileInfo(path).Length != file.Size) throw new UpdateException("size_mismatch", name);
            if (UpdateManifest.HashFile(path) != file.Sha256) throw new UpdateException("hash_mismatch", name);
        }
        if (expected.Count > 0) throw new UpdateException("staged_missing", expected.Keys.First());
    }

    private string Finish(UpdatePaths paths, string result, string version, string detail)
    {
        var state = UpdateState.Load(paths.StateFile);
        state.Record(result, version, detail);
        state.Save(paths.StateFile);
        // a pending release is tried once; a later offer stages it again.
        File.Delete(Path.Combine(paths.WorkFolder, "pending.json"));
        log(result + " " + version + (detail.Length > 0 ? " (" + detail + ")" : string.Empty));
        return result;
    }

    // starts the copy now in the live folder again, with no ready file to write; its program is the
    // release's, as the name does not change between versions, or without a manifest the one that closed.
    private string Restart(string? exe, ApplyRequest request, string result)
    {
        if (exe is null) return result;
        try { runner.Start(exe, request.Args, string.Empty); }
        catch (Exception ex) when (ex is Win32Exception or IOException or InvalidOperationException) { log("restart failed: " + ex.Message); }
        return result;
    }

    private static string Exe(UpdatePaths paths, UpdateManifest manifest) =>
        Path.Combine(paths.Live, manifest.Exe.Replace('/', Path.DirectorySeparatorChar));

    private static string ReadyName(UpdatePaths paths) => Path.Combine(paths.WorkFolder, "ready-" + Guid.NewGuid().ToString("N"));

    // a folder whose files are still open cannot be moved on Windows, so this tries again until the timeout.
    private bool Move(string from, string to, TimeSpan timeout)
    {
        var until = DateTime.UtcNow + timeout;
        while (true)
        {
            try
            {
                Directory.Move(from, to);
                return true;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                if (DateTime.UtcNow >= until)
                {
                    log("move " + from + " -> " + to + ": " + ex.Message);
                    return false;
                }
                Thread.Sleep(500);
            }
        }
    }
}
