namespace BelraTor.Trader.Core;

/// <summary>The hardcoded broker this build connects through ("the
/// broker's site with its one display name", no web-based configuration — retires
/// when release builds bake the server in). Servers are data from /v1/brokers;
/// BelraTor-Demo is the broker's live exam bed, pinned by name because the profile
/// carries no server flags.</summary>
public static class HomeServer
{
    public const string BrokerId = "belrator";

    /// <summary>
    /// Same lookup as WithBrokerAsync with the broker dropped.
    /// </summary>
    public static async Task<ServerProfile?> FromDirectoryAsync(BrokerDirectory directory, CancellationToken cancel = default)
        => (await WithBrokerAsync(directory, cancel: cancel).ConfigureAwait(false))?.Server;

    /// <summary>The home server with the broker whose row it came from — the profile
    /// page validates against that broker's policy. A saved login for the same
    /// home (a restored session) pins its own server so those presets keep selecting.</summary>
    public static async Task<(ServerProfile Server, Broker Broker)?> WithBrokerAsync(BrokerDirectory directory, ServerProfile? known = null, CancellationToken cancel = default)
    {
        try
        {
            var broker = await directory.GetAsync(BrokerId, cancel).ConfigureAwait(false);
            var server = Pick(broker, known);
            // Null when the broker lists no servers at all.
            return server is null ? null : (server.Profile(broker), broker);
        }
        catch (Exception ex) when (ex is DirectoryException or HttpRequestException or TaskCanceledException or System.Text.Json.JsonException)
        {
            // Only these failures become null; any other exception propagates. A cancellation
            // surfacing as TaskCanceledException also yields null rather than throwing.
            return null;
        }
    }

    public static BrokerServer? Pick(Broker broker, ServerProfile? known = null)
    {
        // Preference order: the known server by id, then the demo named BelraTor-Demo
        // (case-insensitive), then any demo, then the first listed. A known id no longer listed
        // falls through to the rest.
        var same = known?.ServerId is { } id ? broker.Servers.FirstOrDefault(s => s.ServerId == id) : null;
        return same ?? broker.Servers.FirstOrDefault(s => s.IsDemo && string.Equals(s.Name, "BelraTor-Demo", StringComparison.OrdinalIgnoreCase))
            ?? broker.Servers.FirstOrDefault(s => s.IsDemo) ?? broker.Servers.FirstOrDefault();
    }

    /// <summary>Whether a profile is the broker's home server — the same URL, or the
    /// same server id when the profile has one: a screen's saved server must still
    /// select its own preset after the directory learns the id for that URL.</summary>
    public static bool Is(ServerProfile server, ServerProfile home)
        => string.Equals(server.Url, home.Url, StringComparison.OrdinalIgnoreCase)
            || (server.ServerId is not null && server.ServerId == home.ServerId);
}
