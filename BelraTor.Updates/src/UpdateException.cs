namespace BelraTor.Updates;

/// <summary>
/// An update step that failed for a known reason. Code is what the app translates (no_release,
/// signature_invalid, hash_mismatch, ...); detail says which file, product or version.
/// </summary>
public sealed class UpdateException(string code, string? detail)
    : Exception(string.IsNullOrEmpty(detail) ? code : code + ": " + detail)
{
    public string Code { get; } = code;
}
