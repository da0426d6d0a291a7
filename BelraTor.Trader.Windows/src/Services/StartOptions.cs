using System.Globalization;

namespace BelraTor.Trader.Windows.Services;

/// <summary>
/// What the command line asks of this run: switches in the form <c>--name value</c>, or <c>--name</c> alone for
/// a yes. Unknown arguments are passed over, so a restart after an update can hand back any command line.
/// </summary>
public sealed class StartOptions
{
    /// <summary>--settings: the folder for settings, logs and saved data instead of the user's own.</summary>
    public string? SettingsDir { get; private set; }

    /// <summary>--throwaway-settings: the settings folder is removed when the run ends.</summary>
    public bool ThrowawaySettings { get; private set; }

    /// <summary>--lang: the language (ar, en), saved into the settings for later runs too.</summary>
    public string? Language { get; private set; }

    /// <summary>--server: the trading server's address; --server-name: its name.</summary>
    public string? Server { get; private set; }
    public string? ServerName { get; private set; }

    /// <summary>--login and --password-file: sign in directly (the file holds the password or INI lines).</summary>
    public long Login { get; private set; }
    public string? PasswordFile { get; private set; }

    /// <summary>--assist: a support session on the account given by --login and --server.</summary>
    public bool Assist { get; private set; }

    /// <summary>The assist ticket read from standard input at start.</summary>
    public string? AssistTicket { private get; set; }

    /// <summary>--qa: the self-test runs and writes its reports and screenshots into this folder.</summary>
    public string? QaDir { get; private set; }

    /// <summary>The self-test's scenario, one switch each (--screens, --algo-import …); none runs the tour.</summary>
    public bool Screens { get; private set; }
    public bool Signals { get; private set; }
    public bool Sessions { get; private set; }
    public bool AlgoImport { get; private set; }
    public bool Bars { get; private set; }
    public bool Drawings { get; private set; }
    public bool Chart { get; private set; }
    public bool Reopen { get; private set; }
    public bool Demo { get; private set; }
    public bool Directory { get; private set; }
    public bool Algo { get; private set; }
    public bool Brand { get; private set; }
    public bool Ux { get; private set; }
    public bool Orders { get; private set; }
    public bool Security { get; private set; }
    public bool Audit { get; private set; }
    public bool Market { get; private set; }
    public bool Uat { get; private set; }

    /// <summary>--perf: seconds of load test after the tour.</summary>
    public int PerfSeconds { get; private set; }

    /// <summary>--history: the price archive for the signals run.</summary>
    public string? HistoryDir { get; private set; }

    /// <summary>--totp-secret-file and --investor-file: the security run's second factor and investor password.</summary>
    public string? TotpSecretFile { get; private set; }
    public string? InvestorFile { get; private set; }

    /// <summary>The assist ticket once; later calls give null, so it is never used twice.</summary>
    public string? TakeAssistTicketOnce()
    {
        var ticket = AssistTicket;
        AssistTicket = null;
        return ticket;
    }

    public static StartOptions Parse(string[] args)
    {
        var options = new StartOptions();
        for (var i = 0; i < args.Length; i++)
        {
            // A switch that takes a value consumes the next argument.
            string? Value() => i + 1 < args.Length ? args[++i] : null;
            switch (args[i])
            {
                case "--settings": options.SettingsDir = Value(); break;
                case "--throwaway-settings": options.ThrowawaySettings = true; break;
                case "--lang": options.Language = Value(); break;
                case "--server": options.Server = Value(); break;
                case "--server-name": options.ServerName = Value(); break;
                case "--login": options.Login = long.TryParse(Value(), NumberStyles.None, CultureInfo.InvariantCulture, out var login) ? login : 0; break;
                case "--password-file": options.PasswordFile = Value(); break;
                case "--assist": options.Assist = true; break;
                case "--qa": options.QaDir = Value(); break;
                case "--screens": options.Screens = true; break;
                case "--signals": options.Signals = true; break;
                case "--sessions": options.Sessions = true; break;
                case "--algo-import": options.AlgoImport = true; break;
                case "--bars": options.Bars = true; break;
                case "--drawings": options.Drawings = true; break;
                case "--chart": options.Chart = true; break;
                case "--reopen": options.Reopen = true; break;
                case "--demo": options.Demo = true; break;
                case "--directory": options.Directory = true; break;
                case "--algo": options.Algo = true; break;
                case "--brand": options.Brand = true; break;
                case "--ux": options.Ux = true; break;
                case "--orders": options.Orders = true; break;
                case "--security": options.Security = true; break;
                case "--audit": options.Audit = true; break;
                case "--market": options.Market = true; break;
                case "--uat": options.Uat = true; break;
                case "--perf": options.PerfSeconds = int.TryParse(Value(), NumberStyles.None, CultureInfo.InvariantCulture, out var seconds) ? seconds : 0; break;
                case "--history": options.HistoryDir = Value(); break;
                case "--totp-secret-file": options.TotpSecretFile = Value(); break;
                case "--investor-file": options.InvestorFile = Value(); break;
            }
        }
        return options;
    }
}
