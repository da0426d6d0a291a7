using System.Security.Cryptography;
using System.Text.Json;

namespace BelraTor.Updates;

/// <summary>
/// A publisher's private key (ECDSA P-256, kept as PKCS#8 PEM). KeyId is the first 16 hex digits of
/// the SHA-256 of its public key.
/// </summary>
public sealed class UpdateSigner : IDisposable
{
    private readonly ECDsa _key;

    private UpdateSigner(ECDsa key)
    {
        _key = key;
        KeyId = Convert.ToHexString(SHA256.HashData(key.ExportSubjectPublicKeyInfo()))[..16];
    }

    public string KeyId { get; }

    public static UpdateSigner New() => new(ECDsa.Create(ECCurve.NamedCurves.nistP256));

    public static UpdateSigner FromPem(string pem)
    {
        var key = ECDsa.Create();
        key.ImportFromPem(pem);
        return new UpdateSigner(key);
    }

    public string ToPem() => _key.ExportPkcs8PrivateKeyPem();

    /// <summary>One entry for update-public-keys.json.</summary>
    public string PublicEntryJson() =>
        JsonSerializer.Serialize(new UpdateKeyEntry(KeyId, Convert.ToBase64String(_key.ExportSubjectPublicKeyInfo())), UpdateManifest.Json);

    internal byte[] Sign(byte[] data) => _key.SignData(data, HashAlgorithmName.SHA256);

    public void Dispose() => _key.Dispose();
}
