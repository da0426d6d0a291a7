using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using BelraTor.Algo.Hosting;

namespace BelraTor.Trader.Algo;

/// <summary>
/// How much we could vouch for when an imported algo was signed, reported to the user on import.
/// </summary>
public enum SignatureState
{
    /// <summary>No signature at all.</summary>
    Unsigned,

    /// <summary>Signed and the signature checks out against the embedded key.</summary>
    Valid,

    /// <summary>Signed, but the signature does not match. Do not trust what the file claims about itself.</summary>
    Invalid,
}

/// <summary>One algo in the library, for listing. The source lives in a sibling file.</summary>
public sealed record AlgoEntry(string Id, string Name, string Kind, DateTime Modified, string Origin)
{
    public bool IsRobot => Kind == "robot";
}

/// <summary>What turned up when an algo file was read.</summary>
public sealed record ImportResult(AlgoEntry? Entry, SignatureState Signature, string Signer, string Fingerprint);

/// <summary>
/// The user's algorithms, kept under <see cref="Root"/>, one C# file per algo.
///
/// The file is the whole algo: no project, no solution, nothing outside it that it needs. Export wraps
/// it in a small envelope with the name, kind, and an optional signature so it can be shared as a
/// single file. The signature is ECDSA over the format, name, kind, claimed signer and source; the key
/// is created the first time it is needed and kept under Root, protected for the current user.
///
/// A valid signature catches corruption and lets us show a name, but it does not say that whoever
/// picked that name is honest. The trust decision the user makes is still on the fingerprint and the
/// name together.
/// </summary>
public sealed class AlgoLibrary
{
    public const string Extension = ".ntalgo";
    private const string Format = "belrator-algo/1";
    private static readonly JsonSerializerOptions Json = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    public AlgoLibrary(string root)
    {
        Root = root;
        Directory.CreateDirectory(root);
    }

    public string Root { get; }

    /// <summary>
    /// Only *.json files are matched, so .meta files and the signing key are never listed.
    /// Unreadable entries are dropped.
    /// </summary>
    public IReadOnlyList<AlgoEntry> List() =>
        Directory.EnumerateFiles(Root, "*.json")
            .Select(ReadMeta)
            .Where(e => e is not null && File.Exists(SourcePath(e!.Id)))
            .Select(e => e!)
            .OrderBy(e => e.Kind)
            .ThenBy(e => e.Name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

    /// <summary>
    /// This returns null for a bad id, or for metadata that is missing or unreadable.
    /// </summary>
    public AlgoEntry? Find(string id) => ValidId(id) && File.Exists(MetaPath(id)) ? ReadMeta(MetaPath(id)) : null;

    /// <summary>The editable source behind <paramref name="id"/>.</summary>
    /// <exception cref="ArgumentException">Not a valid algo id.</exception>
    /// <exception cref="IOException">The file could not be read.</exception>
    public string Load(string id)
    {
        if (!ValidId(id)) throw new ArgumentException("Bad id.", nameof(id));
        return File.ReadAllText(SourcePath(id));
    }

    /// <summary>
    /// Saves <paramref name="source"/> under a new or given id, overwriting what was there. The kind is worked out from the source rather than trusted from the caller.
    /// </summary>
    public AlgoEntry Save(string? id, string name, string source, string origin = "local")
    {
        id ??= NewId(name);
        if (!ValidId(id)) throw new ArgumentException("Bad id.", nameof(id));
        var previous = Find(id);
        // An existing entry keeps its first origin, so the origin argument only applies when the
        // id is new.
        var entry = new AlgoEntry(id, string.IsNullOrWhiteSpace(name) ? id : name.Trim(), KindOf(source), DateTime.UtcNow, previous?.Origin ?? origin);
        // The source is written before the metadata. List skips metadata whose .cs is missing, so
        // a half-finished save never shows up.
        File.WriteAllText(SourcePath(id), source, Encoding.UTF8);
        File.WriteAllText(MetaPath(id), JsonSerializer.Serialize(entry, Json), Encoding.UTF8);
        return entry;
    }

    /// <summary>Remembers what last arrived from a running algo, so the picker can show it when that algo is not running.</summary>
    public void SaveMeta(string id, MetaMsg meta)
    {
        if (!ValidId(id)) return;
        File.WriteAllText(Path.Combine(Root, id + ".meta"), JsonSerializer.Serialize(meta, Frames.Json), Encoding.UTF8);
    }

    /// <summary>
    /// A missing, unreadable or malformed .meta file gives null rather than an exception.
    /// </summary>
    public MetaMsg? LoadMeta(string id)
    {
        try
        {
            var path = Path.Combine(Root, id + ".meta");
            return ValidId(id) && File.Exists(path)
                ? JsonSerializer.Deserialize<MetaMsg>(File.ReadAllText(path), Frames.Json)
                : null;
        }
        catch (Exception ex) when (ex is JsonException or IOException) { return null; }
    }

    public void Delete(string id)
    {
        if (!ValidId(id)) return;
        File.Delete(SourcePath(id));
        File.Delete(MetaPath(id));
        // File.Delete does nothing for a missing file, so deleting a partly saved algo still
        // succeeds.
        File.Delete(Path.Combine(Root, id + ".meta"));
    }

    /// <summary>Writes a shareable file containing the algo, signed with this machine's key if <paramref name="signer"/> is given.</summary>
    /// <exception cref="FileNotFoundException">No algo with that id.</exception>
    /// <exception cref="IOException">The file could not be written.</exception>
    public void Export(string id, string path, string signer)
    {
        var entry = Find(id) ?? throw new FileNotFoundException(id);
        var source = Load(id);
        var file = new AlgoFile(Format, entry.Name, entry.Kind, source, DateTime.UtcNow, null, null, null);
        if (!string.IsNullOrWhiteSpace(signer))
        {
            using var key = SigningKey();
            var publicKey = key.ExportSubjectPublicKeyInfo();
            // The signer is trimmed the same way in the stored field and in the signed bytes, so
            // Verify can rebuild them from the file alone.
            file = file with
            {
                Signer = signer.Trim(),
                PublicKey = Convert.ToBase64String(publicKey),
                Signature = Convert.ToBase64String(key.SignData(Signed(file.Name, file.Kind, source, signer.Trim()), HashAlgorithmName.SHA256)),
            };
        }
        File.WriteAllText(path, JsonSerializer.Serialize(file, Json), Encoding.UTF8);
    }

    /// <summary>Reads a shared algo file and keeps it as a new library entry.</summary>
    /// <exception cref="InvalidDataException">Not a BelraTor algo file.</exception>
    /// <exception cref="IOException">The file could not be read.</exception>
    public ImportResult Import(string path)
    {
        var file = JsonSerializer.Deserialize<AlgoFile>(File.ReadAllText(path), Json);
        if (file is null || file.Format != Format || string.IsNullOrEmpty(file.Source)) throw new InvalidDataException("Not a BelraTor algo file.");
        var (state, fingerprint) = Verify(file);
        // An Invalid file is not saved at all, and the result carries no entry.
        if (state == SignatureState.Invalid) return new ImportResult(null, state, file.Signer ?? string.Empty, fingerprint);
        // An origin looks like "signed:Ann:0A1B2C3D4E5F6071" and keeps the signer and fingerprint
        // beside the entry.
        var origin = state == SignatureState.Valid
            ? $"signed:{file.Signer}:{fingerprint}"
            : "unsigned";
        // Imports always get a fresh id, so they never overwrite an existing algo. The stored kind
        // is recomputed from the source, and the file's own Kind only matters to the signature.
        return new ImportResult(Save(null, file.Name, file.Source, origin), state, file.Signer ?? string.Empty, fingerprint);
    }

    /// <summary>This machine's signing fingerprint, for telling one person's exports from another's.</summary>
    public string MyFingerprint()
    {
        using var key = SigningKey();
        return Fingerprint(key.ExportSubjectPublicKeyInfo());
    }

    /// <summary>
    /// The kind a class is, decided from whether it derives from <c>Robot</c> or, imported from MQL, <c>MqlExpert</c>.
    /// </summary>
    public static string KindOf(string source) =>
        System.Text.RegularExpressions.Regex.IsMatch(source, @":\s*(Robot|MqlExpert)\b") ? "robot" : "indicator";

    private static (SignatureState, string) Verify(AlgoFile file)
    {
        if (file.Signature is null && file.PublicKey is null) return (SignatureState.Unsigned, string.Empty);
        try
        {
            var publicKey = Convert.FromBase64String(file.PublicKey ?? string.Empty);
            using var key = ECDsa.Create();
            key.ImportSubjectPublicKeyInfo(publicKey, out _);
            var ok = key.VerifyData(
                Signed(file.Name, file.Kind, file.Source, file.Signer ?? string.Empty),
                Convert.FromBase64String(file.Signature ?? string.Empty),
                HashAlgorithmName.SHA256);
            return (ok ? SignatureState.Valid : SignatureState.Invalid, Fingerprint(publicKey));
        }
        catch (Exception ex) when (ex is FormatException or CryptographicException) { return (SignatureState.Invalid, string.Empty); }
    }

    /// <summary>
    /// The signed bytes are the format, name, kind, signer and source joined by newlines, in that
    /// order. Export and Verify both build them here, so changing the order or separator makes
    /// every existing signature fail as Invalid.
    /// </summary>
    private static byte[] Signed(string name, string kind, string source, string signer) =>
        Encoding.UTF8.GetBytes($"{Format}\n{name}\n{kind}\n{signer}\n{source}");

    /// <summary>
    /// This is the first 16 hex characters (8 bytes) of the SHA-256 of the SubjectPublicKeyInfo.
    /// </summary>
    private static string Fingerprint(byte[] publicKey) => Convert.ToHexString(SHA256.HashData(publicKey))[..16];

    /// <summary>The key in use, or a new one if this machine has never made one.</summary>
    private ECDsa SigningKey()
    {
        var path = Path.Combine(Root, "signing-key.dat");
        var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        // Export or MyFingerprint creates the key on first use. It is protected for the current
        // Windows user, and the caller disposes the returned key.
        if (File.Exists(path))
        {
            key.ImportPkcs8PrivateKey(ProtectedData.Unprotect(File.ReadAllBytes(path), KeyEntropy, DataProtectionScope.CurrentUser), out _);
        }
        else
        {
            File.WriteAllBytes(path, ProtectedData.Protect(key.ExportPkcs8PrivateKey(), KeyEntropy, DataProtectionScope.CurrentUser));
        }
        return key;
    }

    /// <summary>Extra entropy mixed into the key protection.</summary>
    private static readonly byte[] KeyEntropy = "BelraTor algo signing key"u8.ToArray();

    private AlgoEntry? ReadMeta(string path)
    {
        try { return JsonSerializer.Deserialize<AlgoEntry>(File.ReadAllText(path), Json); }
        catch (Exception ex) when (ex is JsonException or IOException) { return null; }
    }

    private string NewId(string name)
    {
        // For example, "My RSI v2!" becomes "my-rsi-v2". The id then adds 6 random hex characters,
        // as in "my-rsi-v2-3fa9c1", for at most 39 characters.
        var slug = new string((name ?? string.Empty).ToLowerInvariant().Select(c => char.IsAsciiLetterOrDigit(c) ? c : '-').ToArray()).Trim('-');
        if (slug.Length == 0) slug = "algo";
        if (slug.Length > 32) slug = slug[..32];
        return slug + "-" + Convert.ToHexString(RandomNumberGenerator.GetBytes(3)).ToLowerInvariant();
    }

    /// <summary>
    /// Only ASCII letters, digits, '-' and '_' are allowed, so no separator or dot can reach
    /// Path.Combine.
    /// </summary>
    private static bool ValidId(string id) =>
        id.Length is > 0 and <= 64 && id.All(c => char.IsAsciiLetterOrDigit(c) || c == '-' || c == '_');

    private string SourcePath(string id) => Path.Combine(Root, id + ".cs");
    private string MetaPath(string id) => Path.Combine(Root, id + ".json");

    private sealed record AlgoFile(string Format, string Name, string Kind, string Source, DateTime Exported, string? Signer, string? PublicKey, string? Signature);
}
