/*
 * Checks an update source and stages new releases. FetchLatestAsync downloads the latest manifest
 * under a 4 MiB cap, opens it with the keys, and rejects it if it names another product. Offer
 * turns that manifest into an offer only when it is newer than the running version and not skipped
 * in the saved state. StageAsync then builds a complete copy of the release beside the live
 * folder. It reuses unchanged live files and downloads the rest, at most three at a time, with
 * size and hash checks. It writes pending.json only after the staged set passes a final check.
 */
using System;
using System.Linq;

namespace BelraTor.Updates;

public sealed class UpdateClient(UpdateChannel channel, UpdateKeys keys, System.Net.Http.HttpClient http)
{
    public UpdateChannel Channel { get => channel; }
    /// <summary>
    /// AppFolder is set only by UpdateChannel.Read, so paths are right only for a channel obtained
    /// from it.
    /// </summary>
    public UpdatePaths Paths { get; } = new(channel.AppFolder);

    const int MaxManifestBytes = 4 * 1024 * 1024;

    public async System.Threading.Tasks.Task<System.ValueTuple<UpdateManifest, byte[]>> FetchLatestAsync(System.Threading.CancellationToken ct)
    {
        using var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, channel.LatestUri);
        // make the proxies' freshness promise explicit: a cached latest pointer hides releases and their security fixes.
        request.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
        using var response = await http.SendAsync(request, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
        // A missing latest pointer becomes a distinct no_release error; any other failure status
        // throws from EnsureSuccessStatusCode instead.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound) throw new UpdateException("no_release", channel.LatestUri.ToString());
        response.EnsureSuccessStatusCode();
        var bytes = await ReadLimitedAsync(response, MaxManifestBytes, ct).ConfigureAwait(false);
        var manifest = UpdateEnvelope.Open(bytes, keys);
        if (manifest.Product != channel.Product) throw new UpdateException("manifest_product", manifest.Product + " is not " + channel.Product);
        // The raw bytes are returned with the parsed manifest so they can later be saved unchanged
        // as pending.json.
        return (manifest, bytes);
    }

    public static UpdateOffer? Offer(UpdateManifest manifest, byte[] envelope, System.Version current, UpdateState state)
    {
        // With current 1.4.0, a 1.4.0 manifest gives null; a 1.5.0 manifest gives null only if the
        // string "1.5.0" is in SkipVersions, since skipping compares version text, not parsed
        // values.
        if (manifest.ParsedVersion <= current || state.SkipVersions.Contains(manifest.Version)) return null;
        return new UpdateOffer(manifest, envelope, manifest.IsMandatoryFor(current));
    }

    public async System.Threading.Tasks.Task<UpdateOffer?> CheckAsync(System.Version current, System.Threading.CancellationToken ct)
    {
        var (manifest, envelope) = await FetchLatestAsync(ct).ConfigureAwait(false);
        return Offer(manifest, envelope, current, UpdateState.Load(Paths.StateFile));
    }

    /// <summary>
    /// CheckAsync that never throws: no release, a refused manifest or an unreachable source all
    /// mean no offer this time.
    /// </summary>
    public async System.Threading.Tasks.Task<UpdateOffer?> TryGetOfferAsync(System.Version current, System.Threading.CancellationToken ct)
    {
        // A cancelled token also ends here, so callers see null rather than an
        // OperationCanceledException.
        try { return await CheckAsync(current, ct).ConfigureAwait(false); }
        catch (System.Exception) { return null; }
    }

    // fetches into a staging folder, verifies every file, re-verifies the whole set on disk, and only then writes pending.json.
    public async System.Threading.Tasks.Task<string> StageAsync(UpdateOffer offer, System.IProgress<System.ValueTuple<long, long>>? progress, System.Threading.CancellationToken ct)
    {
        var manifest = offer.Manifest;
        var staged = Paths.Staged(manifest.Version);
        // Any staging folder left by an earlier attempt is removed, so stale or partial files
        // cannot join the new set.
        if (System.IO.Directory.Exists(staged)) System.IO.Directory.Delete(staged, true);
        System.IO.Directory.CreateDirectory(staged);
        System.IO.Directory.CreateDirectory(Paths.WorkFolder);
        // the manifest names paths with forward slashes; joining them against a platform prefix would leave the old separator behind.
        var needed = manifest.Files.Where(file =>
        {
            var existing = System.IO.Path.Combine(Paths.Live, file.Path.Replace('/', System.IO.Path.DirectorySeparatorChar));
            var target = Target(staged, file);
            // Size is compared first, so only same-sized live files are hashed.
            if (System.IO.File.Exists(existing) && new System.IO.FileInfo(existing).Length == file.Size && UpdateManifest.HashFile(existing) == file.Sha256)
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target)!);
                // The copy does not overwrite, so it relies on the freshly emptied staging folder;
                // a path listed twice would make it throw.
                System.IO.File.Copy(existing, target);
                if (UpdateManifest.HashFile(target) != file.Sha256) throw new UpdateException("hash_mismatch", file.Path + " (copied)");
                return false;
            }
            return true;
        }).ToList();
        // Progress covers only downloads: if 10 MB of a 12 MB release is reused, total is 2 MB.
        var total = needed.Sum(file => file.Size);
        long done = 0;
        progress?.Report((0, total));
        using var gate = new System.Threading.SemaphoreSlim(3);
        await System.Threading.Tasks.Task.WhenAll(needed.Select(async file =>
        {
            await gate.WaitAsync(ct).ConfigureAwait(false);
            // Interlocked.Add returns the new sum, so each report carries the running total across
            // all parallel downloads, though reports from different tasks may arrive out of order.
            try { await DownloadAsync(file, Target(staged, file), bytes => progress?.Report((System.Threading.Interlocked.Add(ref done, bytes), total)), ct).ConfigureAwait(false); }
            finally { gate.Release(); }
        }).ToList()).ConfigureAwait(false);
        // If this final check throws, pending.json is never written.
        UpdateInstaller.CheckStaged(staged, manifest);
        await System.IO.File.WriteAllBytesAsync(System.IO.Path.Combine(Paths.WorkFolder, "pending.json"), offer.Envelope, ct).ConfigureAwait(false);
        return staged;
    }

    /// <summary>
    /// Streams one file into a .download temp beside its target, hashing as it writes, and moves it
    /// into place only after size and hash both match, so the target name never holds a partial
    /// file.
    /// </summary>
    async System.Threading.Tasks.Task DownloadAsync(UpdateFile file, string target, System.Action<long> progressed, System.Threading.CancellationToken ct)
    {
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target)!);
        var temp = target + ".download";
        using (var response = await http.GetAsync(channel.FileUri(file.Sha256), System.Net.Http.HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false))
        {
            response.EnsureSuccessStatusCode();
            await using var source = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            await using var output = new System.IO.FileStream(temp, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None, 81920, useAsync: true);
            using var hash = System.Security.Cryptography.IncrementalHash.CreateHash(System.Security.Cryptography.HashAlgorithmName.SHA256);
            var buffer = new byte[81920];
            long written = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
            {
                written += read;
                // Stops as soon as more bytes than declared arrive, instead of first downloading
                // an oversized body.
                if (written > file.Size) throw new UpdateException("size_mismatch", file.Path);
                hash.AppendData(buffer, 0, read);
                await output.WriteAsync(buffer.AsMemory(0, read), ct).ConfigureAwait(false);
                progressed(read);
            }
            // ToHexString yields upper case, so the hash is lowered to match the manifest's hex; a
            // short body fails here through the size test.
            if (written != file.Size || System.Convert.ToHexString(hash.GetHashAndReset()).ToLowerInvariant() != file.Sha256)
                throw new UpdateException("hash_mismatch", file.Path);
        }
        // The move comes after the using block so the output stream is closed first.
        System.IO.File.Move(temp, target);
    }

    static string Target(string staged, UpdateFile file) => System.IO.Path.Combine(staged, file.Path.Replace('/', System.IO.Path.DirectorySeparatorChar));

    static async System.Threading.Tasks.Task<byte[]> ReadLimitedAsync(System.Net.Http.HttpResponseMessage response, int limit, System.Threading.CancellationToken ct)
    {
        await using var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
        using var memory = new System.IO.MemoryStream();
        var buffer = new byte[16384];
        int read;
        while ((read = await stream.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
        {
            // The check runs before writing: with a 4 MiB limit, a body of exactly 4 MiB is
            // accepted and one byte more throws.
            if (memory.Length + read > limit) throw new UpdateException("manifest_too_large", null);
            memory.Write(buffer, 0, read);
        }
        return memory.ToArray();
    }
}
