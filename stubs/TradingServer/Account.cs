// Stand-in: part of the stand-in trading server (stubs/TradingServer), not the real one.
using System.Security.Cryptography;
using BelraTor.Contracts.Client.V1;
using Google.Protobuf;

namespace BelraTor.Stubs;

/// <summary>One trading account of the stand-in. Its state lives per login, not per connection, so a
/// resumed session sees the same positions.</summary>
public sealed class Account
{
    public long Login { get; init; }
    public string Password { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Group { get; init; } = string.Empty;
    public string Currency { get; init; } = "USD";
    public int Leverage { get; init; }
    /// <summary>Base32 secret of the account's second factor, or empty.</summary>
    public string TotpSecret { get; init; } = string.Empty;
    public int MarginCallLevel { get; init; } = 100;
    public int StopOutLevel { get; init; } = 50;
    public long Balance { get; set; }
    public long Credit { get; set; }
    public bool MarginCall { get; set; }
    public AccountMetrics? LastMetrics { get; set; }
    /// <summary>Last event sequence number; the events kept for a <see cref="ResumeReq"/> replay.</summary>
    public long Seq { get; set; }
    public List<Envelope> Events { get; } = new();
    public Dictionary<long, Position> Positions { get; } = new();
    public Dictionary<long, PendingOrder> Orders { get; } = new();
    /// <summary>Client order ids of the pending orders, for their history rows.</summary>
    public Dictionary<long, string> OrderKeys { get; } = new();
    public List<Deal> Deals { get; } = new();
    public List<HistoryOrder> OrderHistory { get; } = new();
    public List<PriceAlert> Alerts { get; } = new();
    /// <summary>Every trade request's answer by its id: a request sent again gets the same answer, and
    /// <see cref="OrderLookupReq"/> reads it.</summary>
    public Dictionary<string, OrderResult> Results { get; } = new();

    /// <summary>Market orders go through a dealer: answered pending first, decided a moment later.</summary>
    public bool Dealer { get; init; }
    /// <summary>The market orders waiting for the dealer, with their pending answer.</summary>
    public List<(PlaceOrderReq Request, OrderResult Pending)> Dealing { get; } = new();

    public bool IsDemo => Group.StartsWith("Demo", StringComparison.OrdinalIgnoreCase);
}

/// <summary>Time-based one-time codes (RFC 6238: HMAC-SHA1, 30 s, six digits) for the stand-in's second factor.</summary>
public static class Totp
{
    public static string Code(string base32Secret, long unixSeconds)
    {
        var counter = new byte[8];
        System.Buffers.Binary.BinaryPrimitives.WriteInt64BigEndian(counter, unixSeconds / 30);
        var hash = HMACSHA1.HashData(Base32(base32Secret), counter);
        var at = hash[^1] & 15;
        var value = (hash[at] & 0x7f) << 24 | hash[at + 1] << 16 | hash[at + 2] << 8 | hash[at + 3];
        return (value % 1_000_000).ToString("D6");
    }

    /// <summary>One step of clock drift is allowed either way.</summary>
    public static bool Verify(string base32Secret, string code, long unixSeconds) =>
        code.Length == 6 && new[] { -30L, 0, 30 }.Any(d => Code(base32Secret, unixSeconds + d) == code);

    private static byte[] Base32(string text)
    {
        var bytes = new List<byte>();
        int buffer = 0, bits = 0;
        foreach (var c in text.TrimEnd('=').ToUpperInvariant())
        {
            buffer = buffer << 5 | "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567".IndexOf(c);
            bits += 5;
            if (bits < 8) continue;
            bits -= 8;
            bytes.Add((byte)(buffer >> bits));
        }
        return bytes.ToArray();
    }
}
