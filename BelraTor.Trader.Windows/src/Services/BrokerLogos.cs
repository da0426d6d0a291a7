using System.IO;
using BelraTor.Trader.Core;

namespace BelraTor.Trader.Windows.Services;

/// <summary>The brokers' logos, fetched from the directory and kept by their SHA-256 in a folder.</summary>
public sealed class BrokerLogos(string folder)
{
    public string Folder { get; } = folder;

    /// <summary>Whether the text can name a logo: 64 hex digits.</summary>
    public static bool ValidSha(string? sha) => sha is { Length: 64 } && sha.All(char.IsAsciiHexDigit);

    private string FileOf(string sha) => Path.Combine(Folder, sha.ToLowerInvariant());

    /// <summary>The logo kept on this computer; null when none is kept for that SHA-256.</summary>
    public byte[]? Load(string? sha)
    {
        if (!ValidSha(sha)) return null;
        try { return File.ReadAllBytes(FileOf(sha!)); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { return null; }
    }

    /// <summary>The broker's logo: the kept copy, else fetched from the directory (which checks it against the signed
    /// SHA-256) and kept. Null when the broker has none or the directory cannot give it.</summary>
    public async Task<byte[]?> GetAsync(BrokerDirectory directory, Broker broker, CancellationToken cancel = default)
    {
        if (!ValidSha(broker.LogoSha256)) return null;
        if (Load(broker.LogoSha256) is { } kept) return kept;
        byte[]? bytes;
        try { bytes = await directory.GetLogoAsync(broker, cancel); }
        catch (DirectoryException) { return null; }
        if (bytes is null) return null;
        try
        {
            Directory.CreateDirectory(Folder);
            await File.WriteAllBytesAsync(FileOf(broker.LogoSha256!), bytes, CancellationToken.None);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // Not kept: the next showing fetches it again.
        }
        return bytes;
    }
}
