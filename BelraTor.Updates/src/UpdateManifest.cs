using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BelraTor.Updates;

/// <summary>
/// What a release holds: product, version, the program to start and every file with its size and
/// hash. It travels signed inside an UpdateEnvelope.
/// </summary>
public sealed class UpdateManifest
{
    /// <summary>The options for every update JSON file: the manifest, update-channel.json and state.json.</summary>
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public string Product { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;

    /// <summary>The program the updater starts after the swap, as a path among Files.</summary>
    public string Exe { get; set; } = string.Empty;

    public bool Mandatory { get; set; }

    /// <summary>Copies older than this must take the release even when it is not Mandatory; empty for none.</summary>
    public string MinVersion { get; set; } = string.Empty;

    public string Commit { get; set; } = string.Empty;

    /// <summary>Unix time in ms when it was packed.</summary>
    public long Issued { get; set; }

    /// <summary>Release notes by language ("ar", "en").</summary>
    public Dictionary<string, string> Notes { get; set; } = [];

    public List<UpdateFile> Files { get; set; } = [];

    [JsonIgnore]
    public System.Version ParsedVersion => UpdateVersion.Parse(Version);

    [JsonIgnore]
    public long TotalSize => Files.Sum(file => file.Size);

    public bool IsMandatoryFor(System.Version current) =>
        Mandatory || (MinVersion.Length > 0 && current < UpdateVersion.Parse(MinVersion));

    /// <summary>Refuses a manifest that no copy could install.</summary>
    public void Check()
    {
        if (!UpdateChannel.IsProductName(Product)) throw new UpdateException("manifest_invalid", "product " + Product);
        _ = ParsedVersion;
        if (MinVersion.Length > 0) UpdateVersion.Parse(MinVersion);
        if (!Files.Any(file => file.Path == Exe)) throw new UpdateException("manifest_invalid", "exe " + Exe + " is not among the files");
    }

    /// <summary>Lists every file under a publish folder.</summary>
    public static UpdateManifest FromFolder(string folder, string product, string version, string exe)
    {
        folder = Path.GetFullPath(folder);
        exe = Path.GetRelativePath(folder, Path.Combine(folder, exe)).Replace(Path.DirectorySeparatorChar, '/');
        var files = Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
            .Select(file => (file, path: Path.GetRelativePath(folder, file).Replace(Path.DirectorySeparatorChar, '/')))
            .OrderBy(entry => entry.path, StringComparer.Ordinal)
            .Select(entry => new UpdateFile(entry.path, new FileInfo(entry.file).Length, HashFile(entry.file),
                entry.path == exe || (!OperatingSystem.IsWindows() && File.GetUnixFileMode(entry.file).HasFlag(UnixFileMode.UserExecute))))
            .ToList();
        return new UpdateManifest { Product = product, Version = version, Exe = exe, Files = files };
    }

    /// <summary>Lower-case hex SHA-256 of a file.</summary>
    public static string HashFile(string path)
    {
        using var stream = File.OpenRead(path);
        return Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
    }
}
