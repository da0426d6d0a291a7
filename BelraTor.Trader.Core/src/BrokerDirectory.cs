using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;

namespace BelraTor.Trader.Core;

/// <summary>A broker as the directory lists it.</summary>
public sealed class Broker
{
    public string Id { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string LegalName { get; set; } = string.Empty;
    public string RegistrationNumber { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    /// <summary>ISO 3166 two-letter code.</summary>
    public string Country { get; set; } = string.Empty;
    public bool Regulated { get; set; }
    public string Regulator { get; set; } = string.Empty;
    public string LicenseNumber { get; set; } = string.Empty;
    public string Website { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string ComplaintsEmail { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
    /// <summary>SHA-256 (lower-case hex) of the logo file; null without a logo.</summary>
    public string? LogoSha256 { get; set; }
    /// <summary>The logo's path on the directory, "/v1/brokers/logo/{sha256}".</summary>
    public string? LogoUrl { get; set; }
    public List<BrokerServer> Servers { get; set; } = [];
}

/// <summary>One trading server of a broker, as the directory lists it.</summary>
public sealed class BrokerServer
{
    /// <summary>32 lower-case hex digits; null from a directory without ids.</summary>
    public string? ServerId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
    public bool IsDemo { get; set; }
    /// <summary>SHA-256 of the server's certificate; empty when the server is pinned by key instead.</summary>
    public string CertSha256 { get; set; } = string.Empty;
    /// <summary>SHA-256 pins of the server's public keys (lower-case hex).</summary>
    public List<string> SpkiSha256 { get; set; } = [];

    /// <summary>The profile the client connects with; it remembers the broker it came from.</summary>
    public ServerProfile Profile(Broker broker) => new(Name, Url, IsDemo, CertSha256 ?? string.Empty, broker.Id,
        broker.DisplayName, [.. SpkiSha256 ?? []], broker.LogoSha256, ServerId);
}

/// <summary>A directory answer that was refused; <see cref="Code"/> names why ("not_found", "bad_signature"...).</summary>
public sealed class DirectoryException(string code, string message) : Exception(message)
{
    public string Code { get; } = code;
}

/// <summary>
/// The public keys directory answers are signed with, by key id. The key file is a JSON object
/// of key id to base64 SubjectPublicKeyInfo of an ECDSA P-256 key.
/// </summary>
public sealed class DirectoryKeys
{
    private readonly Dictionary<string, byte[]> _keys = [];

    public int Count => _keys.Count;

    public static DirectoryKeys Parse(string json)
    {
        var keys = new DirectoryKeys();
        foreach (var (id, key) in JsonSerializer.Deserialize<Dictionary<string, string>>(json) ?? [])
            keys.Add(id, key);
        return keys;
    }

    /// <summary>Trusts one more key; throws FormatException or CryptographicException for one that is not a P-256 key.</summary>
    public void Add(string id, string publicKey)
    {
        var spki = Convert.FromBase64String(publicKey);
        using (var check = ECDsa.Create())
        {
            check.ImportSubjectPublicKeyInfo(spki, out _);
            if (check.ExportParameters(false).Curve.Oid.Value != ECCurve.NamedCurves.nistP256.Oid.Value)
                throw new CryptographicException("The directory key is not a P-256 key.");
        }
        _keys[id] = spki;
    }

    /// <summary>Whether the key named <paramref name="id"/> signed <paramref name="data"/>.</summary>
    public bool Verify(string id, byte[] data, byte[] signature)
    {
        if (!_keys.TryGetValue(id, out var spki)) return false;
        using var key = ECDsa.Create();
        key.ImportSubjectPublicKeyInfo(spki, out _);
        return key.VerifyData(data, signature, HashAlgorithmName.SHA256);
    }
}

/// <summary>
/// The client of the broker directory. Every answer is a signed envelope
/// <c>{"keyId", "payload": base64 of the answer's UTF-8 JSON, "signature": base64 ECDSA P-256/SHA-256 over those bytes}</c>;
/// an answer no trusted key signed is refused. A refusal comes as
/// <c>{"code", "message"}</c> with an error status. Every failure surfaces as a <see cref="DirectoryException"/>.
/// </summary>
public sealed class BrokerDirectory
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly HttpClient _http;
    private readonly DirectoryKeys _keys;

    public BrokerDirectory(Uri baseUrl, DirectoryKeys keys, HttpMessageHandler? handler = null)
    {
        BaseUrl = baseUrl;
        _keys = keys;
        _http = handler is null ? new HttpClient() : new HttpClient(handler, disposeHandler: false);
        _http.Timeout = TimeSpan.FromSeconds(15);
    }

    public Uri BaseUrl { get; }

    /// <summary>Brokers whose names match the text; an empty text lists them all.</summary>
    public async Task<IReadOnlyList<Broker>> SearchAsync(string query, CancellationToken cancel = default)
        => await ReadAsync<List<Broker>>("v1/brokers?q=" + Uri.EscapeDataString(query ?? string.Empty), cancel).ConfigureAwait(false);

    public Task<Broker> GetAsync(string brokerId, CancellationToken cancel = default)
        => ReadAsync<Broker>("v1/brokers/" + Uri.EscapeDataString(brokerId), cancel);

    /// <summary>The broker that lists the server with this id; null when none does.</summary>
    public async Task<Broker?> GetByServerAsync(string serverId, CancellationToken cancel = default)
    {
        try { return await ReadAsync<Broker>("v1/brokers/by-server/" + Uri.EscapeDataString(serverId), cancel).ConfigureAwait(false); }
        catch (DirectoryException e) when (e.Code == "not_found") { return null; }
    }

    /// <summary>The broker's logo, only when its bytes hash to the signed <see cref="Broker.LogoSha256"/>; null otherwise.</summary>
    public async Task<byte[]?> GetLogoAsync(Broker broker, CancellationToken cancel = default)
    {
        if (broker.LogoSha256 is not { Length: 64 } sha) return null;
        var bytes = await SendAsync("v1/brokers/logo/" + sha, cancel).ConfigureAwait(false);
        return Convert.ToHexStringLower(SHA256.HashData(bytes)) == sha.ToLowerInvariant() ? bytes : null;
    }

    private async Task<T> ReadAsync<T>(string path, CancellationToken cancel)
    {
        var body = await SendAsync(path, cancel).ConfigureAwait(false);
        try
        {
            var envelope = JsonSerializer.Deserialize<SignedAnswer>(body, Json);
            if (envelope?.KeyId is not { } keyId || envelope.Payload is null || envelope.Signature is null)
                throw new DirectoryException("bad_answer", "The directory's answer is not signed.");
            if (_keys.Count == 0)
                throw new DirectoryException("keys_unavailable", "No directory key is trusted.");
            var payload = Convert.FromBase64String(envelope.Payload);
            if (!_keys.Verify(keyId, payload, Convert.FromBase64String(envelope.Signature)))
                throw new DirectoryException("bad_signature", "The directory's answer is not signed by a trusted key.");
            return JsonSerializer.Deserialize<T>(payload, Json)
                ?? throw new DirectoryException("bad_answer", "The directory's answer is empty.");
        }
        catch (Exception e) when (e is JsonException or FormatException or CryptographicException)
        {
            throw new DirectoryException("bad_answer", e.Message);
        }
    }

    private async Task<byte[]> SendAsync(string path, CancellationToken cancel)
    {
        var root = BaseUrl.AbsoluteUri.EndsWith('/') ? BaseUrl : new Uri(BaseUrl.AbsoluteUri + "/");
        try
        {
            using var response = await _http.GetAsync(new Uri(root, path), cancel).ConfigureAwait(false);
            var body = await response.Content.ReadAsByteArrayAsync(cancel).ConfigureAwait(false);
            if (response.IsSuccessStatusCode) return body;
            var refusal = TryRead<Refusal>(body);
            throw new DirectoryException(refusal?.Code ?? (response.StatusCode == System.Net.HttpStatusCode.NotFound ? "not_found" : "unavailable"),
                refusal?.Message ?? $"The directory answered {(int)response.StatusCode}.");
        }
        catch (HttpRequestException e)
        {
            throw new DirectoryException("unavailable", e.Message);
        }
        catch (OperationCanceledException e)
        {
            throw new DirectoryException(cancel.IsCancellationRequested ? "cancelled" : "unavailable", e.Message);
        }
    }

    private static T? TryRead<T>(byte[] body) where T : class
    {
        try { return JsonSerializer.Deserialize<T>(body, Json); }
        catch (JsonException) { return null; }
    }

    private sealed record SignedAnswer(string? KeyId, string? Payload, string? Signature);

    private sealed record Refusal(string? Code, string? Message);
}
