/*
 * Shared fixtures for the core tests. EurUsd and UsdJpy describe two symbols, and Calc builds a
 * TradeCalc over them with fixed quotes for a USD account. SignedDirectory acts as an HTTP handler
 * that answers broker requests with ECDSA-signed JSON, and its Client() builds a BrokerDirectory
 * that holds the matching public key.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;

namespace BelraTor.Tests.Core;

/// <summary>Symbols and quotes of a USD account, as the server sends them.</summary>
static class Samples
{
    /// <summary>
    /// EURUSD at 5 digits, with a 100_000 contract and volume steps of 100.
    /// </summary>
    public static readonly SymbolInfo EurUsd = new()
    {
        Id = 1, Name = "EURUSD", Digits = 5, ContractSize = 100_000, BaseCcy = "EUR", ProfitCcy = "USD", MarginCcy = "EUR",
        MinVolume = 100, MaxVolume = 1_000_000, VolumeStep = 100,
    };

    public static readonly SymbolInfo UsdJpy = new()
    {
        Id = 2, Name = "USDJPY", Digits = 3, ContractSize = 100_000, BaseCcy = "USD", ProfitCcy = "JPY", MarginCcy = "USD",
        MinVolume = 100, MaxVolume = 1_000_000, VolumeStep = 100,
    };

    /// <summary>
    /// TradeCalc gets both symbols, quotes of 108_500/108_510 and 150_000/150_020, the account
    /// currency "USD" and 100.
    /// </summary>
    public static TradeCalc Calc() => new(
        new Dictionary<int, SymbolInfo> { [1] = EurUsd, [2] = UsdJpy },
        new Dictionary<int, Quote>
        {
            [1] = new() { SymbolId = 1, Bid = 108_500, Ask = 108_510 },
            [2] = new() { SymbolId = 2, Bid = 150_000, Ask = 150_020 },
        },
        "USD", 100);
}

/// <summary>Serves brokers the way the directory does, each answer signed with its own key.</summary>
sealed class SignedDirectory : HttpMessageHandler
{
    /// <summary>
    /// Signs every answer unless Forger is set. Its public key is the only one Client() registers.
    /// </summary>
    public readonly ECDsa Key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    /// <summary>
    /// Tests change this list between calls, and each request reads it afresh.
    /// </summary>
    public readonly List<Broker> Brokers = [];
    /// <summary>Set to sign with a key the client does not trust.</summary>
    public ECDsa? Forger;

    public BrokerDirectory Client()
    {
        var keys = new DirectoryKeys();
        // The key id "test" matches the keyId written into every answer body.
        keys.Add("test", Convert.ToBase64String(Key.ExportSubjectPublicKeyInfo()));
        return new BrokerDirectory(new Uri("https://directory.test"), keys, this);
    }

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancel)
    {
        var path = request.RequestUri!.AbsolutePath;
        // Routes by path: the broker list, the broker owning a given server id, or a broker by its
        // id.
        object? answer = path == "/v1/brokers" ? Brokers
            : path.StartsWith("/v1/brokers/by-server/") ? Brokers.FirstOrDefault(b => b.Servers.Any(s => "/v1/brokers/by-server/" + s.ServerId == path))
            : Brokers.FirstOrDefault(b => "/v1/brokers/" + b.Id == path);
        // Any unmatched path gets a 404 whose JSON carries code not_found.
        if (answer is null)
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound) { Content = new StringContent("""{"code":"not_found","message":"none"}""") });
        // The payload uses the Web serializer defaults and is signed over its UTF-8 bytes with
        // SHA-256.
        var payload = JsonSerializer.SerializeToUtf8Bytes(answer, new JsonSerializerOptions(JsonSerializerDefaults.Web));
        var signature = (Forger ?? Key).SignData(payload, HashAlgorithmName.SHA256);
        // The keyId is always "test", so a forged signature is still presented under the
        // registered key.
        var body = JsonSerializer.Serialize(new { keyId = "test", payload = Convert.ToBase64String(payload), signature = Convert.ToBase64String(signature) });
        return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body) });
    }
}
