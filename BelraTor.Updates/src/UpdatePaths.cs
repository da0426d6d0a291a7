/*
 * Derives update locations from the live app folder. Staged, previous and failed copies are
 * siblings named after it. A shared .belrator-update folder in the parent holds one work folder
 * per app name, which contains the state file, the helper folder and the log.
 */
namespace BelraTor.Updates;

public sealed class UpdatePaths
{
    /// <summary>
    /// The trailing separator is trimmed so Parent and Name resolve: C:\apps\tool\ gives Live
    /// C:\apps\tool, Parent C:\apps, Name tool, and Staged("2.0") C:\apps\tool-update-2.0.
    /// </summary>
    public UpdatePaths(string appFolder) => Live = System.IO.Path.GetFullPath(appFolder).TrimEnd(System.IO.Path.DirectorySeparatorChar);
    public string Live { get; }
    public string Parent => System.IO.Path.GetDirectoryName(Live)!;
    public string Name => System.IO.Path.GetFileName(Live);
    public string Staged(string version) => System.IO.Path.Combine(Parent, Name + "-update-" + version);
    public string Previous(string stamp) => System.IO.Path.Combine(Parent, Name + "-prev-" + stamp);
    public string Failed(string version, string stamp) => System.IO.Path.Combine(Parent, $"{Name}-failed-{version}-{stamp}");
    public string WorkFolder { get => System.IO.Path.Combine(Parent, ".belrator-update", Name); }
    public string StateFile => System.IO.Path.Combine(WorkFolder, "state.json");
    public string HelperFolder => System.IO.Path.Combine(WorkFolder, "helper");
    public string LogFile => System.IO.Path.Combine(WorkFolder, "update.log");
}
