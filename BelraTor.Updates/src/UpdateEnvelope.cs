using System.Security.Cryptography;
using System.Text.Json;

namespace BelraTor.Updates;

/// <summary>
/// The signed form of a manifest, stored as latest.json, release-V.json and pending.json:
/// {"keyId","manifest": base64 of the manifest's JSON,"signature": base64}. The signature covers
/// the manifest bytes exactly as carried.
/// </summary>
public static class UpdateEnvelope
{
    private sealed record Envelope(string KeyId, string Manifest, string Signature);

    public static byte[] Create(UpdateManifest manifest, UpdateSigner signer)
    {
        var bytes = JsonSerializer.SerializeToUtf8Bytes(manifest, UpdateManifest.Json);
        return JsonSerializer.SerializeToUtf8Bytes(
            new Envelope(signer.KeyId, Convert.ToBase64String(bytes), Convert.ToBase64String(signer.Sign(bytes))), UpdateManifest.Json);
    }

    /// <summary>The manifest, once its signature checks out against one of the keys.</summary>
    public static UpdateManifest Open(byte[] envelope, UpdateKeys keys)
    {
        try
        {
            var opened = JsonSerializer.Deserialize<Envelope>(envelope, UpdateManifest.Json);
            var bytes = Convert.FromBase64String(opened?.Manifest ?? string.Empty);
            if (opened?.KeyId is null || !keys.Verify(opened.KeyId, bytes, Convert.FromBase64String(opened.Signature ?? string.Empty)))
                throw new UpdateException("signature_invalid", "key " + opened?.KeyId);
            return JsonSerializer.Deserialize<UpdateManifest>(bytes, UpdateManifest.Json)!;
        }
        catch (Exception ex) when (ex is JsonException or FormatException or CryptographicException)
        {
            throw new UpdateException("signature_invalid", ex.Message);
        }
    }
}
