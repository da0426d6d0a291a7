using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace BelraTor.Trader.Core;

/// <summary>A server the client can connect to.</summary>
/// <param name="CertSha256">SHA-256 (hex) of the server's certificate.</param>
/// <param name="BrokerId">Set only for entries the account server returned.</param>
public sealed record ServerProfile(
    string Name,
    string Url,
    bool IsDemoServer,
    string CertSha256 = null,
    string BrokerId = null,
    string BrokerName = null,
    IReadOnlyList<string> SpkiSha256 = null,
    string LogoSha256 = null,
    string ServerId = null)
{
    public const string HomeName = "BelraTor-Demo";

    /// <summary>
    /// Home is pinned by two SPKI hashes and has no BrokerId, so FromDirectory is false for it.
    /// </summary>
    public static ServerProfile Home { get; } = new(HomeName, "wss://demo.broker.example/k20000/ws", IsDemoServer: true,
        BrokerId: null, BrokerName: "BelraTor",
        SpkiSha256: ["7f98f624946967fb9b4f3bdf0868bfcd95d2f7607049c814e5ea44800a4f092c", "a226453f548bd5db3df7e21e38464d7734bfe8ba3492c4bd269205ec9d55474f"]);

    public static IReadOnlyList<ServerProfile> Defaults { get; } = [Home];

    public const string ServerKitchenUrl = "wss://trade-203-0-113-28.kitchen.example/ws";
    public const string ServerKitchenCertSha256 = "8724db7a476c5f4a7f45ddbdb2ab80dd7643e3931230553a6aceaf461e885de6";
    public const string MainKitchenName = "BelraTor-Main";

    public static ServerProfile MainKitchen { get; } = new(MainKitchenName, "wss://app.broker.example/ws", IsDemoServer: true,
        BrokerId: null, BrokerName: "BelraTor", SpkiSha256: ["37d1892c1d98ee2195744f659afe4c3150f62a8d41a1ee090409675317c6e8c1", "25115c9a0045e76bc698405a8ba1331397153e6dfa6b8b3236c1e31a339a642e"]);

    /// <summary>
    /// URLs match only as whole strings ignoring case, so a trailing slash or an extra path does
    /// not count as main kitchen.
    /// </summary>
    public static IReadOnlyList<string> MainKitchenUrls { get; } =
        [MainKitchen.Url, "wss://app-203-0-113-28.kitchen.example/ws", ServerKitchenUrl];

    /// <summary>True for any of the bundled main kitchen URLs.</summary>
    public static bool IsMainKitchenUrl(string url) =>
        url is not null && MainKitchenUrls.Contains(url, System.StringComparer.OrdinalIgnoreCase);

    /// <summary>The former loopback test or kitchen addresses.</summary>
    public static bool IsRetired(string url) =>
        System.Uri.TryCreate(url, System.UriKind.Absolute, out var uri) && uri.IsLoopback && uri.Port is 5080 or 5181;

    /// <summary>
    /// Derived from BrokerId, so it is left out of JSON and recomputed after loading.
    /// </summary>
    [JsonIgnore]
    public bool FromDirectory => BrokerId is not null;

    /// <summary>Every profile must carry an absolute URL: "wss://" is always allowed; plain "ws://" only to a development host.</summary>
    public static bool IsAllowedUrl(string url)
    {
        if (!System.Uri.TryCreate(url, System.UriKind.Absolute, out var uri))
            return false;
        return uri.Scheme == "wss" || (uri.Scheme == "ws" && IsDevelopmentHost(uri.Host));
    }

    public static bool IsDevelopmentHost(string host)
        => string.Equals(host, "localhost", System.StringComparison.OrdinalIgnoreCase)
           || host == "127.0.0.1";

    public override string ToString() => Name;
}
