using System.Security.Cryptography;
using System.Text.Json;
using BelraTor.Updates;

namespace BelraTor.Updater;

/// <summary>
/// The standalone updater. It is launched by a program that is about to
/// be replaced, so the swap does not run inside the running process.
///
///   BelraTor.Updater apply    --live DIR --version V --pid N [--args encoded]
///   BelraTor.Updater key-new   --out FILE
///   BelraTor.Updater key-public --key FILE
///   BelraTor.Updater pack      --product P --version V --input DIR --exe FILE --key FILE --out DIR [--notes-ar T --notes-en T] [--commit S] [--mandatory] [--min-version V]
///   BelraTor.Updater verify    --root DIR --product P [--version V] [--keys FILE]
/// </summary>
internal static class Updater
{
    /// <summary>
    /// Exit codes are 0 for success, 1 for a failed command and 2 for bad usage. Only
    /// UpdateException is turned into a message; any other exception leaves the process unhandled.
    /// </summary>
    public static int Run(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: apply | key-new | key-public | pack | verify (see Program.cs)");
            return 2;
        }
        try
        {
            return args[0] switch
            {
                "apply" => Apply(args),
                "key-new" => KeyNew(args),
                "key-public" => KeyPublic(args),
                "pack" => Pack(args),
                "verify" => Verify(args),
                _ => Usage(args[0]),
            };
        }
        catch (UpdateException caught)
        {
            Console.Error.WriteLine("error: " + caught.Message);
            return 1;
        }
    }

    private static int Usage(string verb)
    {
        Console.Error.WriteLine("unknown command " + verb);
        return 2;
    }

    /// <summary>
    /// Scanning starts after the verb and stops one short of the end, so a name given last with no
    /// value counts as absent. Names match case-insensitively, and the first match wins.
    /// </summary>
    private static string? Arg(string[] args, string name)
    {
        for (var i = 1; i < args.Length - 1; i++)
            if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase))
                return args[i + 1];
        return null;
    }

    private static string Need(string[] args, string name)
        => Arg(args, name) ?? throw new UpdateException("missing_argument", name);

    /// <summary>
    /// This is true if the name appears anywhere in the arguments, because a flag takes no value.
    /// </summary>
    private static bool Flag(string[] args, string name)
        => args.Any(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));

    private static int Apply(string[] args)
    {
        var paths = new UpdatePaths(Path.GetFullPath(Need(args, "--live")));
        // The work folder must exist before Log runs, because the log file lives in it.
        Directory.CreateDirectory(paths.WorkFolder);
        void Log(string line)
        {
            // Failures to write the log are swallowed, so a locked or read-only log never stops
            // the swap.
            try { File.AppendAllText(paths.LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {line}{Environment.NewLine}"); }
            catch (Exception caught) when (caught is IOException or UnauthorizedAccessException) { }
        }

        var request = new ApplyRequest(
            Live: Path.GetFullPath(Need(args, "--live")),
            Version: Need(args, "--version"),
            WaitPid: int.Parse(Need(args, "--pid"), System.Globalization.CultureInfo.InvariantCulture),
            Args: Arg(args, "--args") is { } argsArg ? UpdateService.DecodeArgs(argsArg) : Array.Empty<string>());

        var result = new UpdateInstaller(new ProcessRunner(), UpdateKeys.BuiltIn(), Log).Apply(request);
        Log("result: " + result);
        // Only the exact result "ok" gives exit code 0. Any other result is logged and returns 1.
        return result == "ok" ? 0 : 1;
    }

    private static int KeyNew(string[] args)
    {
        var path = Path.GetFullPath(Need(args, "--out"));
        // Refusing an existing file keeps a second run from replacing a key that releases may
        // already be signed with.
        if (File.Exists(path))
        {
            Console.Error.WriteLine(path + " is there already; a key is never written over");
            return 1;
        }
        using var signer = UpdateSigner.New();
        // The directory part is never null here, because the path was made full above.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, signer.ToPem());
        Console.WriteLine("private key: " + path + " (keep it on this computer only, and a copy offline)");
        Console.WriteLine("entry for BelraTor.Updates/src/update-public-keys.json:");
        Console.WriteLine(signer.PublicEntryJson());
        return 0;
    }

    private static int KeyPublic(string[] args)
    {
        using var signer = UpdateSigner.FromPem(File.ReadAllText(Need(args, "--key")));
        Console.WriteLine(signer.PublicEntryJson());
        return 0;
    }

    /// <summary>Builds the folder the copies are published from. The output of dotnet publish is <c>--input</c>; the result is written under <c>--out</c>.</summary>
    private static int Pack(string[] args)
    {
        var product = Need(args, "--product");
        var input = Path.GetFullPath(Need(args, "--input"));
        var output = Path.GetFullPath(Need(args, "--out"));
        using var signer = UpdateSigner.FromPem(File.ReadAllText(Need(args, "--key")));
        // This check runs before anything is written, so an unknown key leaves the output
        // untouched.
        if (!UpdateKeys.BuiltIn().Ids.Contains(signer.KeyId))
        {
            Console.Error.WriteLine("key " + signer.KeyId + " is not in update-public-keys.json: the programs would refuse this release");
            return 1;
        }
        var channel = UpdateChannel.Read(input);
        // A missing channel file, or one naming another product, means the build was published for
        // something else.
        if (channel is null || channel.Product != product)
        {
            Console.Error.WriteLine($"{input} has no update-channel.json for {product} (publish with -p:BelraTorUpdateProduct={product})");
            return 1;
        }

        var manifest = UpdateManifest.FromFolder(input, product, Need(args, "--version"), Need(args, "--exe"));
        manifest.Commit = Arg(args, "--commit") ?? string.Empty;
        manifest.Mandatory = Flag(args, "--mandatory");
        manifest.MinVersion = Arg(args, "--min-version") ?? string.Empty;
        manifest.Issued = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        if (Arg(args, "--notes-ar") is { } notesAr) manifest.Notes["ar"] = notesAr;
        if (Arg(args, "--notes-en") is { } notesEn) manifest.Notes["en"] = notesEn;
        manifest.Check();

        var bank = Path.Combine(output, product, "files");
        Directory.CreateDirectory(bank);
        var added = 0;
        foreach (var file in manifest.Files)
        {
            // Each copy is named by its SHA-256, so identical content from any release shares one
            // file.
            var destination = Path.Combine(bank, file.Sha256);
            if (File.Exists(destination)) continue; // content-addressed: unchanged files cost nothing
            // The copy is written under a temporary name and moved into place only once it is
            // complete, so an interrupted copy never carries the hash name.
            var partial = destination + ".tmp";
            // Manifest paths use '/', and they are converted so the source file is found on any
            // platform.
            File.Copy(Path.Combine(input, file.Path.Replace('/', Path.DirectorySeparatorChar)), partial, overwrite: true);
            File.Move(partial, destination, overwrite: true);
            added++;
        }

        // latest.json is the one a program asks for. It is written to a temporary
        // file, then moved into place; a copy is kept for each release.
        var latest = Path.Combine(output, product, "latest.json");
        // Writing to a temporary file and then moving it means a program never reads a
        // half-written latest.json.
        var temporary = latest + ".tmp";
        File.WriteAllBytes(temporary, UpdateEnvelope.Create(manifest, signer));
        File.Move(temporary, latest, overwrite: true);
        File.Copy(latest, Path.Combine(output, product, $"release-{manifest.Version}.json"), overwrite: true);

        // The size uses integer division, so 1500 bytes prints as 1 KB.
        Console.WriteLine($"{product} {manifest.Version}: {manifest.Files.Count} files ({manifest.TotalSize / 1024} KB), {added} new; signed by {signer.KeyId}{(manifest.Mandatory ? ", mandatory" : string.Empty)}");
        Console.WriteLine(latest);
        return 0;
    }

    /// <summary>Checks a released folder and prints what it found, without installing anything: the signature against the given or built-in keys, the product and version, and that every file in the manifest is where the manifest says it is.</summary>
    private static int Verify(string[] args)
    {
        var root = Path.GetFullPath(Need(args, "--root"));
        var product = Need(args, "--product");
        var keys = Arg(args, "--keys") is { } keysPath ? UpdateKeys.Parse(File.ReadAllText(keysPath)) : UpdateKeys.BuiltIn();
        var latest = Path.Combine(root, product, "latest.json");
        byte[] envelopeBytes = File.ReadAllBytes(latest);
        var manifest = UpdateEnvelope.Open(envelopeBytes, keys);
        // The product must match exactly, including case. The version is compared only when
        // --version is given.
        if (!string.Equals(manifest.Product, product, StringComparison.Ordinal)
            || (Arg(args, "--version") is { } requiredVersion && manifest.Version != requiredVersion))
        {
            Console.Error.WriteLine("The signed release does not match the requested product or version.");
            return 1;
        }
        foreach (var file in manifest.Files)
        {
            var copy = Path.Combine(root, product, "files", file.Sha256);
            // The hash is recomputed from the stored bytes, so a file with the right name but
            // altered content still fails.
            if (!File.Exists(copy) || UpdateManifest.HashFile(copy) != file.Sha256)
            {
                Console.Error.WriteLine("missing or wrong: " + file.Path);
                return 1;
            }
        }
        // This is the uppercase hex SHA-256 of the exact bytes read, so two runs can be compared
        // by this value.
        string envelope = Convert.ToHexString(SHA256.HashData(envelopeBytes));
        Console.WriteLine(JsonSerializer.Serialize(new
        {
            manifest.Product,
            manifest.Version,
            manifest.Mandatory,
            manifest.MinVersion,
            files = manifest.Files.Count,
            envelope
        }));
        return 0;
    }
}
