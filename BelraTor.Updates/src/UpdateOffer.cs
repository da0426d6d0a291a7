/*
 * Pairs a parsed manifest with its raw envelope bytes and a mandatory flag.
 */
namespace BelraTor.Updates;

public sealed record UpdateOffer(UpdateManifest Manifest, byte[] Envelope, bool Mandatory)
{
    public string Version { get => Manifest.Version; }
}
