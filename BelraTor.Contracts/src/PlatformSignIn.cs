using System.Collections.Concurrent;
using System.Security.Cryptography;
using BelraTor.Contracts.Platform.V1;
using static BelraTor.Contracts.Platform.V1.PlatformAuth;

namespace BelraTor.Contracts;

/// <summary>
/// Logs an operator in with an authenticator code, also for sessions that no human can answer
/// (RFC 6238, SHA-1, six digits over 30 s, no ±step tolerance).
/// </summary>
public static class PlatformSignIn
{
    // Authenticator secret and last used time step, per login and password hash. Held in
    // process memory only, so a restart forgets them.
    static readonly ConcurrentDictionary<string, (byte[] Secret, long LastStep)> Keys = new(StringComparer.Ordinal);
    // One gate per key, so logins for the same key take their time steps one after another.
    static readonly ConcurrentDictionary<string, SemaphoreSlim> Gates = new(StringComparer.Ordinal);

    /// <summary>
    /// Signs in with an existing operator's current code; spaces in the code are ignored.
    /// </summary>
    public static async Task<PlatformLoginResponse> WithCodeAsync(PlatformAuthClient auth, long login,
        string password, string code, DateTime? deadline = null)
    {
        // A null code throws here. Spaces are removed before Trim, so "123 456" is sent as
        // "123456" and only the outer tabs or line breaks are trimmed.
        var response = await auth.LoginAsync(new PlatformLoginRequest { Login = login, Password = password,
            TotpCode = code.Replace(" ", string.Empty, StringComparison.Ordinal).Trim() }, deadline: deadline);
        // An authenticator setup and no token together is how a server says: enrolment is owed
        // first. A caller then stops confusing "unregistered" with a rejected password.
        if (response.TotpSetup != null && response.Token.Length == 0) {
            throw new InvalidOperationException($"Operator {login} has no authenticator yet: sign in once in the Platform Console to set it up.");
        }
        return response;
    }

    /// <summary>Logs an operator in, taking up the authenticator secret the server offers at
    /// first enrolment and remembering it for later logins. Each login uses a time step later
    /// than the last one used.</summary>
    public static async Task<PlatformLoginResponse> TestOperatorAsync(PlatformAuthClient auth, long login,
        string password, DateTime? deadline = null)
    {
        // The login together with a SHA-256 of the password, so a changed password starts
        // over and the password itself is not held.
        var key = login.ToString(System.Globalization.CultureInfo.InvariantCulture) + "#" + Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(password)));
        var gate = Gates.GetOrAdd(key, _ => new SemaphoreSlim(1, 1));
        await gate.WaitAsync();
        try {
            // A login already in the map skips the plain login and goes straight to a coded one.
            if (!Keys.TryGetValue(key, out var known)) {
                var first = await auth.LoginAsync(new PlatformLoginRequest { Login = login, Password = password }, deadline: deadline);
                // Nothing is stored on this path, so the next call for the same login sends another
                // plain login.
                if (first.TotpSetup == null || first.Token.Length > 0) {
                    return first; // no enrolment offered
                }
                // No step used yet.
                known = (Base32Decode(first.TotpSetup.Secret), -1L);
            }
            // The first use passes -1, which any current step exceeds, so it returns at once. A repeat
            // within the same 30 s window waits for the next step.
            var step = await NextStepAsync(known.LastStep);
            var response = await auth.LoginAsync(new PlatformLoginRequest
            { Login = login, Password = password, TotpCode = Code(known.Secret, step) }, deadline: deadline);
            // The step is stored whatever the server answers, so a rejected code is never retried
            // within its window.
            Keys[key] = (known.Secret, step);
            return response;
        } finally {
            gate.Release();
        }
    }

    // Six decimal digits of HMAC-SHA1 over the eight-byte big-endian step count, reading
    // four bytes at an offset of the last nibble.
    public static string Code(string base32Secret, DateTimeOffset at) => Code(Base32Decode(base32Secret), at.ToUnixTimeSeconds() / 30);

    // Waits until a step later than the last one used, so no code is sent twice.
    static async Task<long> NextStepAsync(long lastStep)
    {
        while (true) {
            var step = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30;
            if (step > lastStep) {
                return step;
            }
            // Polling once a second means at most about 30 rounds, and the wait ends up to one
            // second after the boundary.
            await Task.Delay(1000);
        }
    }

    static string Code(byte[] secret, long step)
    {
        Span<byte> counter = stackalloc byte[8];
        System.Buffers.Binary.BinaryPrimitives.WriteInt64BigEndian(counter, step);
        Span<byte> mac = stackalloc byte[20];
        HMACSHA1.HashData(secret, counter, mac);
        // The offset is 0..15, so offset + 3 is at most 18 and stays inside the 20-byte MAC.
        var offset = mac[^1] & 0x0F;
        // Masking the top bit keeps the 31-bit value non-negative before the modulo.
        var value = ((mac[offset] & 0x7F) << 24) | (mac[offset + 1] << 16) | (mac[offset + 2] << 8) | mac[offset + 3];
        // D6 keeps leading zeros: a value of 4321 becomes "004321".
        return (value % 1_000_000).ToString("D6", System.Globalization.CultureInfo.InvariantCulture);
    }

    // RFC 4648 alphabet; spaces, trailing padding and case are ignored; any other character
    // is rejected.
    static byte[] Base32Decode(string text)
    {
        // Only trailing '=' is removed, so padding in the middle is rejected as an unknown
        // character. Lower case is accepted.
        var clean = text.Replace(" ", string.Empty, StringComparison.Ordinal).TrimEnd('=').ToUpperInvariant();
        // Each character carries 5 bits, so 32 characters give 160 bits, or 20 bytes.
        var output = new List<byte>(clean.Length * 5 / 8);
        var buffer = 0;
        var bits = 0;
        foreach (var c in clean) {
            var value = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567".IndexOf(c, StringComparison.Ordinal);
            if (value < 0) {
                throw new FormatException("Not a Base32 key.");
            }
            // Old high bits shift out of the int, which does no harm because at most 12 low bits
            // are read.
            buffer = (buffer << 5) | value;
            bits += 5;
            if (bits >= 8) {
                // With bits = 10, the top 8 of those 10 bits form the byte and 2 bits carry over.
                output.Add((byte)((buffer >> (bits - 8)) & 0xFF));
                bits -= 8;
            }
        }
        // Leftover bits fewer than 8 are dropped: 13 characters give 65 bits, which yields 8
        // bytes.
        return output.ToArray();
    }
}
