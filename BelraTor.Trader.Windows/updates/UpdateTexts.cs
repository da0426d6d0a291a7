namespace BelraTor.Updates.Wpf;

/// <summary>
/// What the update bar and its dialog say, in the app's current language. The app fills it; a
/// version is passed in as shown by the release ("2.1.0").
/// </summary>
public sealed record UpdateTexts
{
    public Func<string, string> Available { get; init; }
    public Func<string, string> MandatoryTitle { get; init; }
    public string MandatoryBody { get; init; } = string.Empty;
    public string Download { get; init; } = string.Empty;
    public string Later { get; init; } = string.Empty;
    public string Exit { get; init; } = string.Empty;
    public string Retry { get; init; } = string.Empty;
    public string Ok { get; init; } = string.Empty;

    /// <summary>Percent done and megabytes fetched so far.</summary>
    public Func<int, double, string> Downloading { get; init; }

    public string Restarting { get; init; } = string.Empty;

    /// <summary>From UpdateService.ErrorCode.</summary>
    public Func<string, string> Error { get; init; }

    public Func<string, string> Updated { get; init; }
    public Func<string, string> RolledBack { get; init; }
    public Func<string, string> Failed { get; init; }

    /// <summary>"ar" or "en": picks the release notes of that language.</summary>
    public string Language { get; init; } = "en";
}
