namespace BelraTor.Updates;

/// <summary>
/// Release versions: "2.1", "2.1.0", "v2.1.0-dev" all read as major.minor.build, because
/// System.Version counts a missing part as lower than 0 (2.1 &lt; 2.1.0).
/// </summary>
public static class UpdateVersion
{
    public static Version Parse(string text)
    {
        var core = text.Trim().TrimStart('v', 'V').Split('-', '+')[0];
        if (!Version.TryParse(core, out var version)) throw new UpdateException("bad_version", text);
        return version.Build < 0 ? new Version(version.Major, version.Minor, 0)
            : version.Revision == 0 ? new Version(version.Major, version.Minor, version.Build)
            : version;
    }

    public static string Show(Version version) =>
        version.ToString(version.Revision > 0 ? 4 : version.Build >= 0 ? 3 : 2);
}
