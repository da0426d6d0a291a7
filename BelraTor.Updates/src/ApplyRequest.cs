/*
 * Immutable record holding a Live path, a version, a process id to wait on and arguments, with
 * init-only defaults of 90 and 60 seconds and Keep of 3.
 */
namespace BelraTor.Updates;

public sealed record ApplyRequest(string Live, string Version, int WaitPid, System.Collections.Generic.IReadOnlyList<string> Args)
{
    public System.TimeSpan ReadyTimeout { get; init; } = System.TimeSpan.FromSeconds(90);
    public System.TimeSpan MoveTimeout { get; init; } = System.TimeSpan.FromSeconds(60);
    public int Keep { get; init; } = 3;
}
