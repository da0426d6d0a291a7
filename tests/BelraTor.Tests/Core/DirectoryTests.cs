/*
 * Tests the broker directory client. SignedDirectory answers as an HTTP handler with signed
 * payloads, and BrokerDirectory checks each signature against its DirectoryKeys before returning
 * brokers. HomeServer picks the server row to connect to, ServerFollow follows a saved profile
 * when its directory row moves, and ServerProfile limits which addresses are accepted. One test
 * runs against a live TradingServer together with the public key file kept in the repository.
 */
using System.Security.Cryptography;
using BelraTor.Trader.Core;

namespace BelraTor.Tests.Core;

public class DirectoryTests
{
    const string DemoId = "0123456789abcdef0123456789abcdef";

    /// <summary>
    /// Lists a live server first, then a demo row, and then the demo row with id DemoId and one
    /// SPKI pin. This order lets the Pick tests show which row wins.
    /// </summary>
    static Broker Home() => new()
    {
        Id = HomeServer.BrokerId, DisplayName = "BelraTor", LogoSha256 = new string('a', 64),
        Servers =
        [
            new() { ServerId = "ffffffffffffffffffffffffffffffff", Name = "BelraTor-Live", Url = "wss://live.test/ws" },
            new() { ServerId = "eeeeeeeeeeeeeeeeeeeeeeeeeeeeeeee", Name = "Other-Demo", Url = "wss://other.test/ws", IsDemo = true },
            new() { ServerId = DemoId, Name = "BelraTor-Demo", Url = "wss://demo.test/ws", IsDemo = true, SpkiSha256 = [new string('1', 64)] },
        ],
    };

    [Fact]
    public async Task A_signed_answer_is_read_and_a_forged_one_refused()
    {
        // Client() registers only the handler's Key, so every answer signed with it is accepted.
        var directory = new SignedDirectory { Brokers = { Home() } };
        var client = directory.Client();
        var broker = await client.GetAsync(HomeServer.BrokerId);
        Assert.Equal(("BelraTor", 3), (broker.DisplayName, broker.Servers.Count));
        Assert.Equal(HomeServer.BrokerId, (await client.GetByServerAsync(DemoId))!.Id);
        // An unknown server id gives null rather than an exception.
        Assert.Null(await client.GetByServerAsync(new string('0', 32)));
        Assert.Single(await client.SearchAsync("Bel"));

        // With Forger set, answers are signed with a key the client does not hold, and GetAsync
        // throws with code bad_signature.
        directory.Forger = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var refused = await Assert.ThrowsAsync<DirectoryException>(() => client.GetAsync(HomeServer.BrokerId));
        Assert.Equal("bad_signature", refused.Code);
        // A BrokerDirectory built with an empty DirectoryKeys refuses with keys_unavailable, even
        // for a search.
        var untrusted = new BrokerDirectory(new Uri("https://directory.test"), new DirectoryKeys(), directory);
        Assert.Equal("keys_unavailable", (await Assert.ThrowsAsync<DirectoryException>(() => untrusted.SearchAsync(""))).Code);
    }

    [Fact]
    public async Task The_home_server_is_the_known_one_else_the_named_demo()
    {
        var broker = Home();
        // With no known profile, Pick returns the DemoId row, although Other-Demo is listed before
        // it.
        Assert.Equal(DemoId, HomeServer.Pick(broker)!.ServerId);
        var known = broker.Servers[0].Profile(broker);
        // A known profile taken from the live row makes Pick return that row.
        Assert.Equal("BelraTor-Live", HomeServer.Pick(broker, known)!.Name);
        broker.Servers.RemoveAt(2);
        // Once the DemoId row is removed, Pick falls back to the remaining demo row.
        Assert.Equal("Other-Demo", HomeServer.Pick(broker)!.Name);

        // WithBrokerAsync returns a profile carrying the broker id and FromDirectory=true. An
        // empty directory gives null.
        var home = await HomeServer.WithBrokerAsync(new SignedDirectory { Brokers = { Home() } }.Client());
        Assert.Equal(("BelraTor-Demo", "wss://demo.test/ws", HomeServer.BrokerId, true), (home!.Value.Server.Name, home.Value.Server.Url, home.Value.Server.BrokerId, home.Value.Server.FromDirectory));
        Assert.Null(await HomeServer.WithBrokerAsync(new SignedDirectory().Client()));
    }

    [Fact]
    public async Task A_saved_server_is_followed_to_where_the_directory_moved_it()
    {
        var directory = new SignedDirectory { Brokers = { Home() } };
        var saved = Home().Servers[2].Profile(Home());
        // While the directory row matches the saved profile, the outcome is Unchanged. After the
        // row's Url changes, it is Changed and Current carries the new Url.
        Assert.Equal(FollowOutcome.Unchanged, (await ServerFollow.LookupAsync(directory.Client(), saved)).Outcome);

        directory.Brokers[0].Servers[2].Url = "wss://demo2.test/ws";
        var moved = await ServerFollow.LookupAsync(directory.Client(), saved);
        Assert.Equal((FollowOutcome.Changed, "wss://demo2.test/ws"), (moved.Outcome, moved.Current!.Url));

        // Without an id the row is found by name and a shared pin, though its address changed.
        var byPin = await ServerFollow.LookupAsync(directory.Client(), saved with { ServerId = null });
        Assert.Equal(DemoId, byPin.Current!.ServerId);

        // The keyless client reports DirectoryUnavailable. A cleared broker list reports Gone.
        // ServerProfile.Home is NotFromDirectory, even against the keyless client.
        var untrusted = new BrokerDirectory(new Uri("https://directory.test"), new DirectoryKeys(), directory);
        Assert.Equal(FollowOutcome.DirectoryUnavailable, (await ServerFollow.LookupAsync(untrusted, saved)).Outcome);
        directory.Brokers.Clear();
        Assert.Equal(FollowOutcome.Gone, (await ServerFollow.LookupAsync(directory.Client(), saved)).Outcome);
        Assert.Equal(FollowOutcome.NotFromDirectory, (await ServerFollow.LookupAsync(untrusted, ServerProfile.Home)).Outcome);
    }

    [Fact]
    public async Task The_stand_in_directory_lists_its_server_signed_with_the_shipped_key()
    {
        using var server = BelraTor.Stubs.TradingServer.Start(0);
        var folder = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(folder, "BelraTor.slnx"))) folder = Path.GetDirectoryName(folder)!;
        var keys = DirectoryKeys.Parse(File.ReadAllText(Path.Combine(folder, "BelraTor.Trader.Windows", "Assets", "directory-public-keys.json")));
        var directory = new BrokerDirectory(new Uri(server.DirectoryUrl), keys);
        var home = (await HomeServer.WithBrokerAsync(directory))!.Value;
        // The server's directory, checked with those keys, lists the running server by its Url and
        // its Kitchen.ServerId.
        Assert.Equal((server.Url, server.Kitchen.ServerId, true), (home.Server.Url, home.Server.ServerId, home.Server.FromDirectory));
        Assert.Equal(home.Broker.Id, Assert.Single(await directory.SearchAsync("bel")).Id);
        Assert.Equal(home.Broker.Id, (await directory.GetByServerAsync(server.Kitchen.ServerId))!.Id);
        // An unknown broker id surfaces as a DirectoryException with code not_found.
        Assert.Equal("not_found", (await Assert.ThrowsAsync<DirectoryException>(() => directory.GetAsync("nobody"))).Code);

        using var p384 = ECDsa.Create(ECCurve.NamedCurves.nistP384);
        // A P-384 public key is refused with a CryptographicException.
        Assert.ThrowsAny<CryptographicException>(() => keys.Add("p384", Convert.ToBase64String(p384.ExportSubjectPublicKeyInfo())));
    }

    [Fact]
    public void Server_addresses_must_be_secure_or_local()
    {
        // wss is allowed for any host, but plain ws only for the loopback IP. The localhost
        // address on port 5080 counts as retired.
        Assert.True(ServerProfile.IsAllowedUrl("wss://trade.test/ws"));
        Assert.True(ServerProfile.IsAllowedUrl("ws://127.0.0.1:5990/ws"));
        Assert.False(ServerProfile.IsAllowedUrl("ws://trade.test/ws"));
        Assert.True(ServerProfile.IsRetired("ws://localhost:5080/ws"));
    }
}
