using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace BelraTor.Trader.Windows.Services;

/// <summary>
/// Remembers saved passwords locked to the Windows account that saved them: each entry is protected
/// with that account's key (DPAPI), so another Windows user can't read them off this machine.
/// Cleared passwords are erased entirely.
/// </summary>
public static class PasswordVault
{
    public static bool IsSupported => OperatingSystem.IsWindows();

    /// <summary>
    /// Carries a remembered password and session token from one server address to another.
    /// </summary>
    public static void Move(string oldServer, string newServer, long login)
    {
        // When both addresses are equal there is nothing to carry, and going on would let the
        // clearing below erase the entries it had just saved.
        if (oldServer == newServer)
        {
            return;
        }

        string? password = Load(oldServer, login);
        string? token = Load(oldServer, login, SessionFile);
        if (password is not null)
        {
            Save(newServer, login, password);
        }
        if (token is not null)
        {
            Save(newServer, login, token, SessionFile);
        }

        // The old address is cleared only after the copies are written, so the account stays under
        // the new address alone.
        Save(oldServer, login, null);
        Save(oldServer, login, null, SessionFile);
    }

    /// <summary>Session tokens: one per saved login, in their own file next to the passwords.</summary>
    private const string SessionFile = "sessions.dat";

    /// <summary>Sign-outs asked for but not yet carried out — the network was down when they were.</summary>
    private const string SignOutsFile = "signouts.dat";

    /// <summary>
    /// Every stored entry was protected with these bytes. Changing them makes all existing entries
    /// fail to unprotect, and Load then returns null for each.
    /// </summary>
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("TELREREX Trader Desktop");

    private static string PathOf(string file) =>
        System.IO.Path.Combine(System.IO.Path.GetDirectoryName(AppHost.Settings.FilePath)!, file);

    /// <summary>
    /// Returns null off Windows, when the file or key is absent, or when the file or entry can't be
    /// read. That includes a blob protected by another Windows user, which fails to unprotect.
    /// </summary>
    public static string? Load(string server, long login, string file = "passwords.dat")
    {
        string path = PathOf(file);
        if (!OperatingSystem.IsWindows() || !System.IO.File.Exists(path))
        {
            return null;
        }

        try
        {
            // The file is a JSON object keyed "server|login", each value the base64 of a DPAPI
            // blob.
            Dictionary<string, string> map = JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(path)) ?? [];
            return map.TryGetValue(Key(server, login), out string? protectedBase64)
                ? Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(protectedBase64), Entropy, DataProtectionScope.CurrentUser))
                : null;
        }
        catch (Exception exception) when (exception is CryptographicException or FormatException or JsonException or System.IO.IOException)
        {
            return null;
        }
    }

    public static void Save(string server, long login, string? password, string file = "passwords.dat")
    {
        // Only the app owns this file; an assisting copy stays read-only.
        if (!OperatingSystem.IsWindows() || AppHost.IsAssist)
        {
            return;
        }

        string path = PathOf(file);
        Dictionary<string, string> map;
        try
        {
            // A file that isn't valid JSON is started over, so every entry it held is dropped on
            // this write.
            map = System.IO.File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(path)) ?? [] : [];
        }
        catch (JsonException)
        {
            map = [];
        }

        if (password is null)
        {
            map.Remove(Key(server, login));
        }
        else
        {
            byte[] secret = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), Entropy, DataProtectionScope.CurrentUser);
            map[Key(server, login)] = Convert.ToBase64String(secret);
        }

        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
        // The whole map is rewritten on each call.
        System.IO.File.WriteAllText(path, JsonSerializer.Serialize(map));
    }

    /// <summary>
    /// The session token remembered for this account, or null when there isn't one — or when
    /// its expiry time (ms since the Unix epoch, 0 = never) has already passed.
    /// </summary>
    public static string? LoadToken(string server, long login)
    {
        string? raw = Load(server, login, SessionFile);
        // The stored value is "expires|token". A separator at position 0 means there is no expiry
        // to parse.
        int sep = raw?.IndexOf('|') ?? -1;
        // NumberStyles.None rejects signs and spaces, so a negative or padded expiry never parses.
        if (raw is null || sep <= 0 || !long.TryParse(raw.AsSpan(0, sep), NumberStyles.None, CultureInfo.InvariantCulture, out long expires))
        {
            return null;
        }

        // A token is treated as expired one minute early. With now = 1,000,000 ms and expires =
        // 1,050,000, 1,050,000 > 1,060,000 is false, so null is returned.
        return expires == 0 || expires > DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 60_000 ? raw[(sep + 1)..] : null;
    }

    /// <summary>
    /// A null or empty token removes the entry instead of storing "expires|".
    /// </summary>
    public static void SaveToken(string server, long login, string? token, long expiresMs) =>
        Save(server, login, string.IsNullOrEmpty(token) ? null : expiresMs.ToString(CultureInfo.InvariantCulture) + "|" + token, SessionFile);

    /// <summary>
    /// Remembers a sign-out that couldn't be carried out (no network at the time) so the next run
    /// of the app carries it out — a token the user asked to end must not stay live because it
    /// could not be reached. Replaces any sign-out already remembered for the account.
    /// </summary>
    public static void SavePendingSignOut(string server, long login, string token, bool allDevices) =>
        Save(server, login, string.IsNullOrEmpty(token) ? null : (allDevices ? "all|" : "one|") + token, SignOutsFile);

    /// <summary>The sign-outs remembered from when the network was down: server, login, token, and
    /// whether it should sign out of every device.</summary>
    public static IReadOnlyList<(string Server, long Login, string Token, bool AllDevices)> PendingSignOuts()
    {
        string path = PathOf(SignOutsFile);
        if (!OperatingSystem.IsWindows() || !System.IO.File.Exists(path))
        {
            return [];
        }

        Dictionary<string, string> map;
        try
        {
            map = JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(path)) ?? [];
        }
        catch (Exception exception) when (exception is JsonException or System.IO.IOException)
        {
            return [];
        }

        List<(string, long, string, bool)> result = [];
        foreach (string key in map.Keys)
        {
            // The key is split at the last '|' because the login never contains one, so a server
            // address that does still splits right.
            int sep = key.LastIndexOf('|');
            // The entry must read "all|token" or "one|token". Length > 4 requires a non-empty
            // token, and entries that fail to unprotect are skipped.
            if (sep > 0 && long.TryParse(key.AsSpan(sep + 1), NumberStyles.None, CultureInfo.InvariantCulture, out long login)
                && Load(key[..sep], login, SignOutsFile) is { Length: > 4 } entry && entry[3] == '|')
            {
                // Any prefix other than "all" means this device only.
                result.Add((key[..sep], login, entry[4..], entry.StartsWith("all", StringComparison.Ordinal)));
            }
        }

        return result;
    }

    /// <summary>
    /// The login is formatted invariantly so the same key is produced under any culture.
    /// </summary>
    private static string Key(string server, long login) => server + "|" + login.ToString(CultureInfo.InvariantCulture);
}
