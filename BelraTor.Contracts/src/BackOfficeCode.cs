using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BelraTor.Contracts;

/// <summary>The code an admin is sent instead of a gateway, a name, and a port.</summary>
public sealed record BackOfficeCode(
    [property: JsonPropertyName("v")] int Version,
    [property: JsonPropertyName("company")] string Company,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("server")] string Server,
    [property: JsonPropertyName("kind")] string Kind,
    [property: JsonPropertyName("admin")] string Admin,
    [property: JsonPropertyName("spki")] IReadOnlyList<string>? Spki,
    [property: JsonPropertyName("cert")] string CertSha256,
    [property: JsonPropertyName("key")] string AccessKey)
{
    /// <summary>What an admin pastes. One line, no whitespace to lose it by.</summary>
    public const string Prefix = "NTBO1.";

    /// <summary>The only version this build reads. A code for a newer BelraTor is refused, not guessed at.</summary>
    public const int CurrentVersion = 1;

    static readonly JsonSerializerOptions Json = new() { WriteIndented = false };

    /// <summary>Encodes to the string the admin pastes.</summary>
    public string Encode() => Prefix + Base64Url(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(this, Json)));

    /// <summary>Decodes what the admin pasted. The reason says what to do about it.</summary>
    public static (BackOfficeCode? Code, string? Reason) Decode(string text)
    {
        // Whitespace is removed anywhere in the text, so a code that mail or chat wrapped over
        // several lines still reads. A null text becomes empty and fails the prefix check.
        var s = new string((text ?? string.Empty).Where(c => !char.IsWhiteSpace(c)).ToArray());
        if (!s.StartsWith(Prefix, StringComparison.Ordinal))
            return (null, "This is not a BelraTor back office code (it starts with NTBO1.).");

        BackOfficeCode? code;
        // A bad base64 body throws FormatException and bad JSON throws JsonException; both come
        // back as the same "copy it again" reason.
        try { code = JsonSerializer.Deserialize<BackOfficeCode>(FromBase64Url(s[Prefix.Length..]), Json); }
        catch (Exception ex) when (ex is FormatException or JsonException or ArgumentException)
        { return (null, "The code is cut or changed. Copy it again, whole."); }

        // The JSON literal null deserializes to a null record, so it lands here with the
        // wrong-version reason.
        if (code is null || code.Version != CurrentVersion)
            return (null, "The code is from another version of BelraTor. Ask BelraTor for a new one.");
        if (!Uri.TryCreate(code.Admin, UriKind.Absolute, out var admin) || admin.Scheme != Uri.UriSchemeHttps)
            return (null, "The code has no https admin address.");
        // One server pin is enough: either a non-empty Spki list (null counts as empty) or a
        // 64-character CertSha256.
        if (code.AccessKey.Length < 32 || (code.Spki is not { Count: > 0 } && code.CertSha256.Length != 64))
            return (null, "The code has no access key or no server pin. Ask BelraTor for a new one.");

        // Callers get an empty list, never null, when the code carried no Spki.
        return (code with { Spki = code.Spki ?? Array.Empty<string>() }, null);
    }

    /// <summary>
    /// Base64 with the characters that do not survive email turned into the ones that do.
    /// </summary>
    public static string Base64Url(byte[] bytes) =>
        Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    public static byte[] FromBase64Url(string text)
    {
        var bare = text.Replace('-', '+').Replace('_', '/');
        // Padding is restored to a multiple of four; a 6-character body gets two '=' and an
        // 8-character body gets none.
        return Convert.FromBase64String(bare.PadRight(bare.Length + (4 - bare.Length % 4) % 4, '='));
    }

    /// <summary>
    /// The admin surface, from the same host and port as the trading surface.
    /// </summary>
    public static string AdminUrlFor(string traderUrl, int adminPort)
    {
        var u = new Uri(traderUrl);
        // The scheme is always https. A default port is dropped, so the result uses https's own
        // default. Port 8443 gives the path "/a8443/".
        return new UriBuilder(Uri.UriSchemeHttps, u.Host, u.IsDefaultPort ? -1 : u.Port, $"/a{adminPort}/").Uri.ToString();
    }
}
