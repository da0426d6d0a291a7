/*
 * Loads the update channel settings that sit in an app folder and builds the URIs used to reach
 * the update source. Read returns null when the JSON file is missing, when an opt-out marker file
 * sits beside it, when it cannot be read or parsed, when the product name is invalid, or when the
 * source is not allowed. An environment variable can replace the source before that check. The
 * latest pointer and the hash-named file URIs both resolve under the product folder of Source.
 */
using System.Linq;
using System.Text.Json;

namespace BelraTor.Updates;

public sealed class UpdateChannel
{
    public const string FileName = "update-channel.json";
    public const string OffFileName = "no_updates";
    public const string DefaultSource = "https://dir.example/updates/";

    public string Product { get; set; } = string.Empty;
    public string Source { get; set; } = DefaultSource;

    public string AppFolder { get; private set; } = string.Empty;

    public System.Uri SourceUri { get => new(Source.EndsWith('/') ? Source : Source + "/"); }
    public System.Uri LatestUri { get => new(SourceUri, Product + "/latest.json"); }
    /// <summary>
    /// Files are addressed by their SHA-256 hex under the product folder, not by their path in the
    /// release.
    /// </summary>
    public System.Uri FileUri(string sha256) => new(SourceUri, Product + "/files/" + sha256);

    public static UpdateChannel? Read(string appFolder)
    {
        var folder = System.IO.Path.GetFullPath(appFolder);
        var file = System.IO.Path.Combine(folder, FileName);
        // The opt-out marker wins even when a valid channel file exists.
        if (!System.IO.File.Exists(file) || System.IO.File.Exists(System.IO.Path.Combine(folder, OffFileName))) return null;
        UpdateChannel? channel;
        try { channel = JsonSerializer.Deserialize<UpdateChannel>(System.IO.File.ReadAllBytes(file), UpdateManifest.Json); }
        catch (System.Text.Json.JsonException) { return null; }
        catch (System.IO.IOException) { return null; }
        catch (System.UnauthorizedAccessException) { return null; }
        if (channel is null || !IsProductName(channel.Product)) return null;
        var overrideSource = System.Environment.GetEnvironmentVariable("BELRATOR_UPDATE_SOURCE");
        // The override is applied before IsAllowedSource, so it must pass the same origin rule; an
        // empty variable leaves the file's source in place.
        if (!string.IsNullOrEmpty(overrideSource)) channel.Source = overrideSource;
        if (!IsAllowedSource(channel.Source)) return null;
        // AppFolder is set only after every check passes, and holds the full path rather than the
        // caller's relative form.
        channel.AppFolder = folder;
        return channel;
    }

    // a source is an https origin or a loopback http origin: no userinfo, no query.
    public static bool IsAllowedSource(string source)
    {
        if (!System.Uri.TryCreate(source, System.UriKind.Absolute, out var uri)) return false;
        if (uri.Scheme != System.Uri.UriSchemeHttps && !(uri.Scheme == System.Uri.UriSchemeHttp && uri.IsLoopback)) return false;
        return string.IsNullOrEmpty(uri.UserInfo) && string.IsNullOrEmpty(uri.Query);
    }

    // product names are lower case and become local folder names and file names.
    public static bool IsProductName(string name) =>
        name.Length is > 0 and <= 40
        && name.All(c => c is >= 'a' and <= 'z' or >= '0' and <= '9' or '-')
        && name[0] is not '-'
        && name[^1] is not '-';

    /// <summary>
    /// Write checks neither product nor source, so a bad value is stored as given and Read later
    /// returns null for it.
    /// </summary>
    public static void Write(string appFolder, string product, string source = DefaultSource) =>
        System.IO.File.WriteAllBytes(System.IO.Path.Combine(appFolder, FileName), JsonSerializer.SerializeToUtf8Bytes(new UpdateChannel { Product = product, Source = source }, UpdateManifest.Json));
}
