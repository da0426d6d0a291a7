using System.Text.Json.Serialization;

namespace BelraTor.Updates;

/// <summary>
/// One file of a release: its '/'-separated path inside the app folder, its size and its lower-case
/// hex SHA-256, which is also its name on the server ({source}{product}/files/{sha256}). Exec marks
/// a file that must be executable on Linux and macOS, where a download arrives without that bit.
/// </summary>
public sealed record UpdateFile(string Path, long Size, string Sha256,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)] bool Exec = false);
