namespace BelraTor.Trader.Core;

/// <summary>
/// What following a broker server found. <see cref="NotFromDirectory"/> and
/// <see cref="DirectoryUnavailable"/> say nothing about the server having moved;
/// <see cref="Unchanged"/> and <see cref="Changed"/> come with the server's current record.
/// </summary>
public enum FollowOutcome
{
    /// <summary>A server given by address; the directory has no entry to look up.</summary>
    NotFromDirectory,

    /// <summary>The directory could not be reached or answered with an error.</summary>
    DirectoryUnavailable,

    /// <summary>The record is gone from the broker's coverage.</summary>
    Gone,

    /// <summary>The directory holds the same server still.</summary>
    Unchanged,

    /// <summary>The directory holds the server under changed values.</summary>
    Changed,

    // Older names of the same outcomes.
    Moved = Changed,
    Removed = Gone,
    Unreachable = DirectoryUnavailable,
}

/// <summary>
/// A follow's outcome and, when there is one, the record the directory holds now.
/// </summary>
/// <param name="Outcome">What the lookup found.</param>
/// <param name="Current">The directory's current record, for the found outcomes.</param>
public sealed record FollowResult(FollowOutcome Outcome, ServerProfile? Current = null);

/// <summary>
/// Follows saved broker servers against the directory: finds a record again, reports
/// whether the values the directory holds differ from what the client saved, and decides
/// whether a record saved before it carried a <see cref="BrokerServer.ServerId"/>
/// only gained its id. No I/O of its own beyond the directory client.
/// </summary>
public static class ServerFollow
{
    /// <summary>
    /// Whether <paramref name="id"/> is a server id: 32 hex digits.
    /// </summary>
    public static bool IsServerId(string id) =>
        id is { Length: 32 } && id.All(Uri.IsHexDigit);

    /// <summary>
    /// Finds the record in <paramref name="broker"/> a saved server refers to. A server id
    /// is exact when the broker's rows carry ids: the row carrying exactly that id is the one.
    /// Otherwise the row with the same name is taken when its address matches or it shares a
    /// pin with the saved server, else the first row with the same address.
    /// </summary>
    /// <param name="broker">The broker's current record.</param>
    /// <param name="saved">The server as the client saved it.</param>
    /// <returns>The matching server, or null when the broker no longer carries one.</returns>
    public static BrokerServer? Match(Broker broker, ServerProfile saved)
    {
        IReadOnlyList<BrokerServer> servers = broker.Servers;

        // An id names one record: its name might change with a new certificate, its URL with
        // a new live pool. When no row carries an id at all, matching by name and
        // address still recovers a directory that only assigned ids after this member was saved.
        if (saved.ServerId is { } savedId && servers.Any(server => server.ServerId is not null))
        {
            // Once any row carries an id there is no fallback to name or address, so a saved id
            // missing from the rows gives null. Row ids are compared exactly, so only lowercase
            // directory ids can match.
            return servers.FirstOrDefault(server => server.ServerId == savedId.ToLowerInvariant());
        }

        // Only the first row with that name, ignoring case, is considered. If it fails the address
        // and pin test, matching falls to the address alone.
        BrokerServer? candidate = servers.FirstOrDefault(server =>
            string.Equals(server.Name, saved.Name, StringComparison.OrdinalIgnoreCase));
        // A shared name alone is not enough; the address or a pin must agree as well.
        if (candidate is not null && (string.Equals(candidate.Url, saved.Url, StringComparison.OrdinalIgnoreCase)
                || PinInCommon(candidate, saved)))
        {
            return candidate;
        }

        // Matching by address alone still finds a server whose name changed.
        return servers.FirstOrDefault(server =>
            string.Equals(server.Url, saved.Url, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Whether the server's pins overlap what the profile carries: the certificate or any
    /// pinned key.
    /// </summary>
    private static bool PinInCommon(BrokerServer server, ServerProfile saved)
    {
        // A missing or empty saved certificate never counts as a shared pin.
        string? certificate = saved.CertSha256;
        return (certificate is { Length: > 0 } && string.Equals(server.CertSha256, certificate, StringComparison.OrdinalIgnoreCase))
            || (saved.SpkiSha256 ?? [])
                .Any(pin => server.SpkiSha256.Contains(pin, StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Whether the two records agree on everything except possibly the server id that the
    /// saved record lacks: the identity is otherwise unchanged, so the old member can be
    /// linked to the freshly resolved row instead of being discarded.
    /// </summary>
    /// <param name="before">The saved record.</param>
    /// <param name="now">The broker's current record.</param>
    /// <returns>Whether the saved record gained its first id.</returns>
    public static bool OnlyTheIdIsNew(ServerProfile before, ServerProfile now) =>
        before.ServerId is null
            && now.ServerId is not null
            && !Differs(before, now with { ServerId = null });

    /// <summary>
    /// Looks a saved server up: the record whose id it carries in the directory, else the
    /// broker's own record matched by name, address, or a shared pin. Unavailable is the
    /// directory refusing or failing to answer.
    /// </summary>
    /// <param name="directory">The directory client.</param>
    /// <param name="saved">The server to follow.</param>
    /// <param name="cancel">Cancellation.</param>
    /// <returns>The lookup's outcome.</returns>
    public static async Task<FollowResult> LookupAsync(BrokerDirectory directory, ServerProfile saved, CancellationToken cancel = default)
    {
        // Servers given by address are never looked up.
        if (!saved.FromDirectory)
        {
            return new FollowResult(FollowOutcome.NotFromDirectory);
        }

        Broker? broker = null;
        bool unavailable = false;
        if (saved.ServerId is { } id)
        {
            try
            {
                // A failure or null here is not reported. The broker lookup below decides between
                // Unavailable and Gone.
                broker = await directory.GetByServerAsync(id, cancel).ConfigureAwait(false);
            }
            catch (Exception ex) when (IsDirectoryFailure(ex))
            {
                // Falls through to the broker's own record, matched by name and address.
            }
        }

        if (broker is null)
        {
            // The not_found filter must stay ahead of the general one, which also accepts
            // DirectoryException. Swapped, a removed broker would read as unavailable.
            try
            {
                broker = await directory.GetAsync(saved.BrokerId, cancel).ConfigureAwait(false);
            }
            catch (DirectoryException ex) when (ex.Code == "not_found")
            {
                // The broker has left the directory altogether.
            }
            catch (Exception ex) when (IsDirectoryFailure(ex))
            {
                // Only a failing broker lookup makes the outcome Unavailable.
                unavailable = true;
            }
        }

        if (broker is null)
        {
            // A missing broker without a failure, from not_found or a null answer, means Gone.
            return new FollowResult(unavailable ? FollowOutcome.DirectoryUnavailable : FollowOutcome.Gone);
        }

        BrokerServer? match = Match(broker, saved);
        if (match is null)
        {
            // The broker remains but none of its rows matches, which also means Gone.
            return new FollowResult(FollowOutcome.Gone);
        }

        ServerProfile current = match.Profile(broker);
        // Without this, Differs would report every saved id as Changed against a directory without
        // ids.
        if (current.ServerId is null)
        {
            // A directory lacking ids keeps the saved id.
            current = current with { ServerId = saved.ServerId };
        }

        // Differs compares the name with case, so a server matched by name ignoring case but
        // renamed only in case reports Changed.
        return new FollowResult(Differs(saved, current) ? FollowOutcome.Changed : FollowOutcome.Unchanged, current);
    }

    /// <summary>
    /// Whether two records name different values for anything the client measures by:
    /// name, address, pin, identity.
    /// </summary>
    /// <param name="a">One record.</param>
    /// <param name="b">The other record.</param>
    /// <returns>Whether at least one value differs.</returns>
    public static bool Differs(ServerProfile a, ServerProfile b) =>
        a.Name != b.Name
        || !string.Equals(a.Url, b.Url, StringComparison.OrdinalIgnoreCase)
        || (a.CertSha256 ?? "") != (b.CertSha256 ?? "")
        || !(a.SpkiSha256 ?? []).SequenceEqual(b.SpkiSha256 ?? [])
        || a.ServerId != b.ServerId
        || a.BrokerId != b.BrokerId
        || a.IsDemoServer != b.IsDemoServer;

    /// <summary>
    /// Cancellation is caught like any directory failure rather than propagated, and a malformed
    /// JSON answer counts as a failure too.
    /// </summary>
    private static bool IsDirectoryFailure(Exception ex) =>
        ex is DirectoryException or HttpRequestException or TaskCanceledException
            or OperationCanceledException or System.Text.Json.JsonException;
}
