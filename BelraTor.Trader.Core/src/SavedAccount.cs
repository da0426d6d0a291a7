using System.Text.Json.Serialization;

namespace BelraTor.Trader.Core;

/// <summary>Trading preferences kept per account.</summary>
public sealed class AccountPrefs
{
    public bool OneClick { get; set; }
    public bool ConfirmClose { get; set; } = true;
    public long DefaultVolume { get; set; } = 1000;
}

/// <summary>An account signed in before, with the server it lives on, as settings.json keeps it.</summary>
public sealed class SavedAccount
{
    public long Login { get; set; }
    public string ServerName { get; set; } = string.Empty;
    public string ServerUrl { get; set; } = string.Empty;
    public DateTime LastUsedUtc { get; set; }
    public bool DemoServer { get; set; }
    public string BrokerId { get; set; }
    public string BrokerName { get; set; }
    public string CertSha256 { get; set; }
    public List<string> SpkiSha256 { get; set; }
    public string ServerId { get; set; }
    public string LogoSha256 { get; set; }

    /// <summary>What the server last said about the account.</summary>
    public string Name { get; set; } = string.Empty;
    public string Group { get; set; } = string.Empty;
    /// <summary>"DEMO" or "LIVE" as the server reported it; empty when unknown.</summary>
    public string Environment { get; set; } = string.Empty;
    public bool ReadOnly { get; set; }
    public string Currency { get; set; } = string.Empty;
    public int Leverage { get; set; }
    public bool StayConnected { get; set; }

    /// <summary>The server's environment when it reported one, else a Demo group, else the server's flag.</summary>
    [JsonIgnore]
    public bool IsDemo => Environment.Length > 0
        ? string.Equals(Environment, "DEMO", StringComparison.OrdinalIgnoreCase)
        : Group.Length > 0 ? Group.StartsWith("Demo", StringComparison.OrdinalIgnoreCase) : DemoServer;

    /// <summary>"server|login": the key of the account's layouts and preferences.</summary>
    [JsonIgnore]
    public string Key => KeyOf(ServerName, Login);

    public static string KeyOf(string server, long login)
        => server + "|" + login.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>The server profile this account signs in through.</summary>
    [JsonIgnore]
    public ServerProfile Server => new(ServerName, ServerUrl, DemoServer, CertSha256, BrokerId, BrokerName,
        SpkiSha256, LogoSha256, ServerId);
}
