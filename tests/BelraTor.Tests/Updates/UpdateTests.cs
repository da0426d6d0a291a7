/*
 * Tests the update path end to end against a release served from a temporary site. It covers
 * finding an offer in a signed manifest, downloading and staging it, and handing over to the
 * updater process. It also drives the updater's apply, rollback, verify, key and pack commands.
 * Tampering with the manifest, a served file, the pending file or a staged file must stop the
 * update and leave the old program live or start it again. Failures surface as string codes in
 * exceptions, in service state or in the state file.
 */
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using BelraTor.Updates;

namespace BelraTor.Tests.Updates;

public class UpdateTests
{
    /// <summary>
    /// The installed version that every check compares against; the released build is 2.0.0.
    /// </summary>
    private static readonly Version Current = new(1, 0, 0);

    [Fact]
    public async Task ServiceFindsTheOfferStagesItAndStartsTheUpdaterForThatVersion()
    {
        using var site = new UpdateSite();
        site.Release();
        // a stand-in updater that writes down what it was started with.
        UpdateSite.Script(Path.Combine(site.Live, "updater", "BelraTor.Updater"), "echo \"$@\" > \"$(dirname \"$0\")/../helper-args.txt\"\n");
        using var service = UpdateService.ForApp(site.Live, Current)!;
        await service.CheckNowAsync();
        Assert.Equal("2.0.0", service.Offer?.Version);

        var closed = false;
        // The callback is how the service closes the app; the hash test below shows it is not
        // called when the download fails, and then ErrorCode holds the reason.
        await service.DownloadAndRestartAsync(() => closed = true);
        Assert.True(closed, service.ErrorCode);
        Assert.Equal("2.0.0", File.ReadAllText(Path.Combine(site.Paths.Staged("2.0.0"), "lib", "data.txt")));
        Assert.True(File.Exists(Path.Combine(site.Paths.WorkFolder, "pending.json")));
        // The script writes one folder above itself, yet its output is read from the work folder,
        // so the updater runs from a folder directly inside the work folder.
        var args = await UpdateSite.WaitForText(Path.Combine(site.Paths.WorkFolder, "helper-args.txt"));
        // The pid differs from run to run, so only the prefix is compared.
        Assert.StartsWith($"apply --live {site.Live} --version 2.0.0 --pid ", args);
    }

    [Fact]
    public async Task ServiceRefusesATamperedManifestAndAFileWhoseHashIsWrong()
    {
        using var site = new UpdateSite();
        site.Release();
        var latest = Path.Combine(site.Served, UpdateSite.Product, "latest.json");
        var signed = File.ReadAllBytes(latest);
        var envelope = JsonNode.Parse(signed)!;
        var manifest = Encoding.UTF8.GetString(Convert.FromBase64String((string)envelope["manifest"]!));
        // The version inside the base64 manifest changes while the signature stays as it was, so
        // verification must fail.
        envelope["manifest"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(manifest.Replace("\"2.0.0\"", "\"2.0.1\"")));
        File.WriteAllText(latest, envelope.ToJsonString());

        var client = new UpdateClient(UpdateChannel.Read(site.Live)!, UpdateKeys.BuiltIn(), site.Http);
        Assert.Equal("signature_invalid", (await Assert.ThrowsAsync<UpdateException>(() => client.CheckAsync(Current, default))).Code);
        using var service = UpdateService.ForApp(site.Live, Current)!;
        await service.CheckNowAsync();
        // The service does not throw on the bad manifest; it simply has no offer.
        Assert.Null(service.Offer);

        File.WriteAllBytes(latest, signed);
        var data = UpdateManifest.HashFile(Path.Combine(site.Publish, "lib", "data.txt"));
        // Served files are named by their hash, so overwriting the file for data.txt keeps its
        // name but breaks its content.
        File.WriteAllText(Path.Combine(site.Served, UpdateSite.Product, "files", data), "6.6.6");
        await service.CheckNowAsync();
        await service.DownloadAndRestartAsync(() => Assert.Fail("closed"));
        Assert.Equal(UpdatePhase.Error, service.Phase);
        Assert.Equal("hash_mismatch", service.ErrorCode);
        // The failed download leaves no pending file for the updater to apply.
        Assert.False(File.Exists(Path.Combine(site.Paths.WorkFolder, "pending.json")));
    }

    [Fact]
    public void OfferIsANewerUnskippedVersionAndMandatoryBelowMinVersion()
    {
        var manifest = new UpdateManifest { Product = UpdateSite.Product, Version = "2.0", MinVersion = "1.5" };
        var state = new UpdateState();
        // Manifest version "2.0" counts as equal to 2.0.0, so it is not newer and nothing is
        // offered.
        Assert.Null(UpdateClient.Offer(manifest, [], new Version(2, 0, 0), state));
        Assert.True(UpdateClient.Offer(manifest, [], new Version(1, 4, 9), state)!.Mandatory);
        // 1.5.0 is exactly MinVersion, and only versions below it are mandatory.
        Assert.False(UpdateClient.Offer(manifest, [], new Version(1, 5, 0), state)!.Mandatory);
        state.SkipVersions.Add("2.0");
        // A skipped version is not offered even to 1.0.0, which is older than it.
        Assert.Null(UpdateClient.Offer(manifest, [], Current, state));
    }

    [Fact]
    public async Task ApplySwapsTheFoldersAndRelaunches()
    {
        using var site = new UpdateSite();
        site.Release();
        await site.StageAsync();
        var gone = UpdateSite.GonePid();

        var (code, _, error) = UpdateSite.Updater("apply", "--live", site.Live, "--version", "2.0.0", "--pid", gone.ToString());
        Assert.True(code == 0, error + File.ReadAllText(site.Paths.LogFile));
        Assert.Equal("2.0.0", File.ReadAllText(Path.Combine(site.Live, "lib", "data.txt")));
        // The replaced copy is kept beside the live folder under a trader-prev- name and still
        // holds 1.0.0.
        var previous = Assert.Single(Directory.GetDirectories(site.Root, "trader-prev-*"));
        Assert.Equal("1.0.0", File.ReadAllText(Path.Combine(previous, "lib", "data.txt")));
        // ran.txt gets one line per program start, so a single line means the new copy started
        // once.
        Assert.Equal("2.0.0\n", File.ReadAllText(Path.Combine(site.Root, "ran.txt")));
        Assert.Equal("ok", UpdateState.Load(site.Paths.StateFile).LastResult);
    }

    [Fact]
    public async Task ApplyRollsBackWhenTheNewCopyNeverSignalsReady()
    {
        using var site = new UpdateSite();
        // With ready false, the new copy never signals ready, so the updater has to put the old
        // folder back.
        site.Release(ready: false);
        await site.StageAsync();
        var gone = UpdateSite.GonePid();

        Assert.Equal(1, UpdateSite.Updater("apply", "--live", site.Live, "--version", "2.0.0", "--pid", gone.ToString()).Code);
        Assert.Equal("1.0.0", File.ReadAllText(Path.Combine(site.Live, "lib", "data.txt")));
        // The rejected copy is set aside with its version in the folder name.
        Assert.Single(Directory.GetDirectories(site.Root, "trader-failed-2.0.0-*"));
        // the old copy is started again, and it neither offers 2.0.0 again nor hides what happened.
        for (var i = 0; i < 50 && File.ReadAllText(Path.Combine(site.Root, "ran.txt")) != "2.0.0\n1.0.0\n"; i++) await Task.Delay(100);
        Assert.Equal("2.0.0\n1.0.0\n", File.ReadAllText(Path.Combine(site.Root, "ran.txt")));
        using var service = UpdateService.ForApp(site.Live, Current)!;
        Assert.Equal("rolled_back", service.LastResult?.Result);
        await service.CheckNowAsync();
        Assert.Null(service.Offer);
    }

    [Fact]
    public async Task ApplyWithABadPendingFileFailsAndStartsTheProgramThatClosedAgain()
    {
        using var site = new UpdateSite();
        site.Release();
        await site.StageAsync();
        var pending = Path.Combine(site.Paths.WorkFolder, "pending.json");
        var envelope = JsonNode.Parse(File.ReadAllBytes(pending))!;
        // After the signature is overwritten, the pending file no longer verifies.
        envelope["signature"] = Convert.ToBase64String(new byte[64]);
        File.WriteAllText(pending, envelope.ToJsonString());
        // the live program is a shell in the app folder; the updater starts it again with the app's arguments.
        var shell = Path.Combine(site.Live, "shell");
        File.Copy("/bin/sh", shell);
        using var app = Process.Start(shell, ["-c", "sleep 30; true"]);
        // The app's own arguments reach the updater as base64 JSON. When the shell is restarted
        // with them, it appends "again" to the ran.txt the test reads.
        var again = Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(new[] { "-c", "echo again >> ../ran.txt" }));
        var apply = Task.Run(() => UpdateSite.Updater("apply", "--live", site.Live, "--version", "2.0.0", "--pid", app.Id.ToString(), "--args", again));
        // the updater logs its start once it has read what the app runs; then the app closes.
        for (var i = 0; i < 100 && !(File.Exists(site.Paths.LogFile) && File.ReadAllText(site.Paths.LogFile).Contains("apply")); i++) await Task.Delay(100);
        app.Kill(entireProcessTree: true);

        Assert.Equal(1, (await apply).Code);
        Assert.StartsWith("signature_invalid", UpdateState.Load(site.Paths.StateFile).LastDetail);
        Assert.Equal("again\n", await UpdateSite.WaitForText(Path.Combine(site.Root, "ran.txt")));
    }

    [Fact]
    public async Task ApplyRefusesATamperedStagedFileAndStartsTheOldProgramAgain()
    {
        using var site = new UpdateSite();
        site.Release();
        await site.StageAsync();
        // Appending one character changes the staged file's size, and the updater reports this as
        // size_mismatch.
        File.AppendAllText(Path.Combine(site.Paths.Staged("2.0.0"), "lib", "data.txt"), "x");

        Assert.Equal(1, UpdateSite.Updater("apply", "--live", site.Live, "--version", "2.0.0", "--pid", UpdateSite.GonePid().ToString()).Code);
        Assert.StartsWith("size_mismatch", UpdateState.Load(site.Paths.StateFile).LastDetail);
        Assert.Equal("1.0.0", File.ReadAllText(Path.Combine(site.Live, "lib", "data.txt")));
        // Only 1.0.0 is recorded, so the tampered copy never started.
        Assert.Equal("1.0.0\n", await UpdateSite.WaitForText(Path.Combine(site.Root, "ran.txt")));
    }

    [Fact]
    public void VerifyReadsAReleaseBackAndFindsAnAlteredFile()
    {
        using var site = new UpdateSite();
        site.Release();
        var (code, output, _) = UpdateSite.Updater("verify", "--root", site.Served, "--product", UpdateSite.Product, "--version", "2.0.0");
        Assert.Equal(0, code);
        // The summary gives product, version, mandatory flag, minimum version and a count of three
        // files.
        Assert.Contains("\"Product\":\"trader\",\"Version\":\"2.0.0\",\"Mandatory\":false,\"MinVersion\":\"\",\"files\":3", output);

        File.AppendAllText(Directory.GetFiles(Path.Combine(site.Served, UpdateSite.Product, "files"))[0], "x");
        // Any altered served file makes verify exit with 1.
        Assert.Equal(1, UpdateSite.Updater("verify", "--root", site.Served, "--product", UpdateSite.Product).Code);
    }

    [Fact]
    public void KeyNewWritesAKeyOnceAndPackRefusesAKeyOutsideTheBuiltInList()
    {
        using var site = new UpdateSite();
        var key = Path.Combine(site.Root, "publisher.pem");
        var (code, output, _) = UpdateSite.Updater("key-new", "--out", key);
        Assert.Equal(0, code);
        // A second key-new to the same path fails, so an existing key file is not overwritten.
        Assert.Equal(1, UpdateSite.Updater("key-new", "--out", key).Code);
        var entry = UpdateSite.Updater("key-public", "--key", key).Out.Trim();
        Assert.Contains(entry, output);
        // Wrapping the printed entry in brackets gives Parse a one-item list, which yields exactly
        // one id.
        var id = Assert.Single(UpdateKeys.Parse("[" + entry + "]").Ids);

        site.Release();
        var packed = UpdateSite.Updater("pack", "--product", UpdateSite.Product, "--version", "3.0.0", "--input", site.Publish, "--exe", "app.sh", "--key", key, "--out", site.Served);
        Assert.Equal(1, packed.Code);
        Assert.Contains(id, packed.Error);
        // Pack names the rejected key's id in its error and writes no release file.
        Assert.False(File.Exists(Path.Combine(site.Served, UpdateSite.Product, "release-3.0.0.json")));
    }
}
