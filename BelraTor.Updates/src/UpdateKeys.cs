using System.Security.Cryptography;
using System.Text.Json;

namespace BelraTor.Updates;

/// <summary>
/// The public keys a release may be signed with (ECDSA P-256, SubjectPublicKeyInfo in base64), by
/// id. BuiltIn is update-public-keys.json, built into this library.
/// </summary>
public sealed class UpdateKeys
{
    private readonly Dictionary<string, byte[]> _keys = new(StringComparer.Ordinal);

    public IReadOnlyCollection<string> Ids => _keys.Keys;

    public static UpdateKeys BuiltIn()
    {
        using var stream = typeof(UpdateKeys).Assembly.GetManifestResourceStream("update-public-keys.json")!;
        using var reader = new StreamReader(stream);
        return Parse(reader.ReadToEnd());
    }

    /// <summary>Reads a JSON array of entries as UpdateSigner.PublicEntryJson prints them.</summary>
    public static UpdateKeys Parse(string json)
    {
        var keys = new UpdateKeys();
        foreach (var entry in JsonSerializer.Deserialize<List<UpdateKeyEntry>>(json, UpdateManifest.Json) ?? [])
            keys._keys[entry.Id] = Convert.FromBase64String(entry.PublicKey);
        return keys;
    }

    internal bool Verify(string id, byte[] data, byte[] signature)
    {
        if (!_keys.TryGetValue(id, out var publicKey)) return false;
        using var key = ECDsa.Create();
        key.ImportSubjectPublicKeyInfo(publicKey, out _);
        return key.VerifyData(data, signature, HashAlgorithmName.SHA256);
    }
}

internal sealed record UpdateKeyEntry(string Id, string PublicKey);
