using System.Text.Json;
using System.Text.Json.Serialization;
using BelraTor.Trader.Core.Charts;

namespace BelraTor.Trader.Core;

/// <summary>
/// User preferences, persisted as JSON in the roaming application data folder.
/// </summary>
public sealed class AppSettings
{
    static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        // Window placement is NaN until the window was first positioned.
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        Converters = { new JsonStringEnumConverter() },
    };

    /// <summary>
    /// Lazy runs the move at most once per process, on first use of DefaultFolder.
    /// </summary>
    static readonly Lazy<string> Folder = new(() =>
    {
        var roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        var path = Path.Combine(roaming, "BelraTor");

        // One-time move from the old name, so settings and chart drawings survive the rename.
        var legacy = Path.Combine(roaming, "TELREREX Trader");
        try
        {
            // The old folder is moved only when the new one does not exist yet, so an existing new
            // folder is never replaced.
            if (!Directory.Exists(path) && Directory.Exists(legacy))
                Directory.Move(legacy, path);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // Keep using the new folder.
        }

        return path;
    });

    public static string DefaultFolder => Folder.Value;

    /// <summary>The official directory service.</summary>
    public const string BuiltInDirectoryUrl = "https://dir.platform.example";

    /// <summary>Version this file is written in.</summary>
    public const int CurrentVersion = 3;

    public string Theme { get; set; }
    public string Accent { get; set; }

    /// <summary>Candle color scheme: GreenRed, BlueRed or Mono.</summary>
    public string CandleColors { get; set; }

    /// <summary>Remembered chart grid cell sizes.</summary>
    public Dictionary<string, List<double>> GridSizes { get; set; }

    public string Language { get; set; }

    /// <summary>
    /// Per account: reads and writes go to the signed-in account's preferences.
    /// </summary>
    [JsonIgnore]
    public bool OneClickTrading { get => Current.OneClick; set => Current.OneClick = value; }

    /// <summary>
    /// Per account, like <see cref="OneClickTrading"/>.
    /// </summary>
    [JsonIgnore]
    public bool ConfirmClose { get => Current.ConfirmClose; set => Current.ConfirmClose = value; }

    /// <summary>Everything trading-related about an account.</summary>
    public Dictionary<string, AccountPrefs> AccountPrefs { get; set; }

    /// <summary>Who is signed in right now, "server|login". Empty while signed
    /// out: the current settings must say so, or the next login would resurrect
    /// the layout of whoever was actually last in.</summary>
    [JsonIgnore]
    public string CurrentAccountKey { get; set; } = string.Empty;

    private AccountPrefs Current
    {
        get
        {
            // While signed out, reads and writes go to an in-memory object that is not in
            // AccountPrefs, so they are never saved and never land on a real account.
            if (CurrentAccountKey.Length == 0) return _signedOut;
            // Reading a per-account value while signed in creates and stores an empty entry for
            // that key, which the next Save writes out.
            if (!AccountPrefs.TryGetValue(CurrentAccountKey, out var prefs))
                prefs = AccountPrefs[CurrentAccountKey] = new();
            return prefs;
        }
    }

    AccountPrefs _signedOut = new();

    /// <summary>
    /// This reads the old computer-wide key, which has the same JSON name as the ignored
    /// per-account property. MoveComputerWidePrefs nulls it, and WhenWritingNull then keeps it out
    /// of the saved file.
    /// </summary>
    [JsonPropertyName("OneClickTrading")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? LegacyOneClickTrading { get; set; }

    [JsonPropertyName("DefaultVolume")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public long? LegacyDefaultVolume { get; set; }

    /// <summary>Play the trading sounds.</summary>
    public bool Sounds { get; set; }

    /// <summary>Sounds muted individually.</summary>
    public HashSet<string> MutedSounds { get; set; }

    /// <summary>Bid and ask on the chart instead of the bid only.</summary>
    public bool ShowAskLine { get; set; }

    /// <summary>The chart's background grid.</summary>
    public bool ShowGrid { get; set; }

    /// <summary>Drawings snap to the candle OHLC.</summary>
    public bool DrawingMagnet { get; set; }

    /// <summary>The stronger drawing magnet.</summary>
    public bool DrawingMagnetStrong { get; set; }

    /// <summary>Start another drawing of the same tool after one is finished.</summary>
    public bool KeepDrawing { get; set; }

    /// <summary>Drawings cannot be moved or deleted while locked.</summary>
    public bool DrawingsLocked { get; set; }

    /// <summary>Drawings hidden from view; they are kept.</summary>
    public bool DrawingsHidden { get; set; }

    /// <summary>Favorite drawing tools on the chart's strip, by DrawingKind name.</summary>
    public List<string> FavoriteDrawingTools { get; set; }
    public List<string> RecentColors { get; set; }

    /// <summary>The favorite tools shelf on the chart is shown.</summary>
    public bool ShowFavoriteTools { get; set; }

    /// <summary>Saved drawing looks the drawing tools can start from.</summary>
    [JsonConverter(typeof(TolerantListConverter<DrawingTemplate>))]
    public List<DrawingTemplate> DrawingTemplates { get; set; }

    /// <summary>Charts shown at once, 1 to 6.</summary>
    public int ChartGrid { get; set; }

    public bool ShowQuickTrade { get; set; }

    /// <summary>The Buy/Sell panel floats over the chart instead of being docked under it.</summary>
    public bool QuickTradeFloating { get; set; }
    public double QuickTradeLeft { get; set; }
    public double QuickTradeTop { get; set; }
    public bool ShowMarketWatch { get; set; }
    public bool ShowNavigator { get; set; }
    public List<SavedAccount> Accounts { get; set; }
    public bool ShowToolbox { get; set; }
    public int StaleSeconds { get; set; }

    [JsonIgnore]
    public long DefaultVolume { get => Current.DefaultVolume; set => Current.DefaultVolume = value; }

    public List<ServerProfile> Servers { get; set; }
    /// <summary>Last server profile name.</summary>
    public string LastServer { get; set; }
    public long LastLogin { get; set; }

    /// <summary>Watch list: server profile name to symbols starred, in their order.</summary>
    public Dictionary<string, List<string>> Favorites { get; set; }

    /// <summary>Trailing stop distance per symbol, in points.</summary>
    public Dictionary<string, long> Trailing { get; set; }

    /// <summary>The directory service this client talks to. Empty means the official one.</summary>
    public string DirectoryUrl { get; set; }

    /// <summary>Chart layouts per account.</summary>
    public Dictionary<string, ChartProfile> AccountLayouts { get; set; }

    /// <summary>Symbols hidden from Market Watch.</summary>
    public HashSet<string> HiddenSymbols { get; set; }

    /// <summary>Hidden table columns, per table.</summary>
    public Dictionary<string, HashSet<string>> HiddenColumns { get; set; }

    /// <summary>Volumes offered for quick selection.</summary>
    public List<long> QuickVolumes { get; set; }
    public List<ChartLayout> Charts { get; set; }

    /// <summary>Focused chart cell, zero based.</summary>
    public int ActiveChart { get; set; }

    /// <summary>Saved chart templates by name.</summary>
    public Dictionary<string, ChartTemplate> Templates { get; set; }
    public string DefaultTemplate { get; set; }
    public Dictionary<string, ChartProfile> Profiles { get; set; }
    [JsonConverter(typeof(TolerantDrawingsConverter))]
    public Dictionary<string, List<DrawingObject>> Drawings { get; set; }
    public double MarketWatchWidth { get; set; }
    public double ToolboxHeight { get; set; }

    /// <summary>Layout generation of the panel sizes, see <see cref="Normalize"/>.</summary>
    public int LayoutVersion { get; set; }

    // Window placement restored on the next start. Double.NaN until the window was
    // first positioned, then the shell falls back to its default size and the center.
    public double WindowLeft { get; set; } = double.NaN;
    public double WindowTop { get; set; } = double.NaN;
    public double WindowWidth { get; set; } = double.NaN;
    public double WindowHeight { get; set; } = double.NaN;
    public bool WindowMaximized { get; set; }

    [JsonIgnore]
    public string FilePath { get; private set; }

    public int SettingsVersion { get; set; }

    [JsonIgnore]
    public string BackupPath { get; private set; }

    [JsonIgnore]
    public bool LastAccountMayBeLost { get; private set; }

    /// <summary>Reads the settings file. A missing or unreadable file gives defaults;
    /// an unreadable one is copied aside first.</summary>
    public static AppSettings Load(string folder = null)
    {
        var file = Path.Combine(folder ?? DefaultFolder, "settings.json");
        AppSettings s;
        try
        {
            // A file holding only JSON null deserializes to null and gives defaults.
            s = File.Exists(file)
                ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(file), Options)
                    ?? new AppSettings()
                : new AppSettings();
        }
        catch (Exception e) when (e is JsonException or IOException
                                  or UnauthorizedAccessException or NotSupportedException)
        {
            // Unreadable settings must never block the application itself. The broken
            // file is kept aside before defaults replace it.
            try
            {
                // The copy overwrites an earlier one from the same second. If the file cannot be
                // read at all, the copy fails too and is ignored.
                File.Copy(file, file + ".broken-"
                    + DateTime.UtcNow.ToString("yyyyMMddHHmmss",
                        System.Globalization.CultureInfo.InvariantCulture), true);
            }
            catch (Exception c) when (c is IOException or UnauthorizedAccessException) { }
            s = new AppSettings();
        }

        // A file that failed to parse still exists here, so the fresh defaults (SettingsVersion 0)
        // are backed up as ".v0.bak" and migrated as an old file, which also raises
        // LastAccountMayBeLost.
        var existing = File.Exists(file);
        // The backup has to be taken before Migrate and Normalize change anything, so it holds the
        // file as the older build wrote it.
        if (existing && s.SettingsVersion < CurrentVersion)
            s.BackupPath = Backup(file, s.SettingsVersion);
        s.Migrate(existing);
        s.Normalize();
        s.FilePath = file;
        if (s.Servers.Count == 0) s.Servers = [.. ServerProfile.Defaults];
        if (s.Charts.Count == 0) s.Charts.Add(new());
        return s;
    }

    /// <summary>Copies the file before a version migration, once per version.
    /// Null when the copy fails.</summary>
    private static string Backup(string path, int version)
    {
        var target = path + ".v" + version.ToString(
            System.Globalization.CultureInfo.InvariantCulture) + ".bak";
        try
        {
            // Only the first copy per version is kept, so a second start that is still on the old
            // version does not overwrite the pre-upgrade state with a half-upgraded one.
            if (!File.Exists(target)) File.Copy(path, target);
            return target;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    // Runs after deserialization, moving older files up to CurrentVersion.
    private void Migrate(bool existing)
    {
        // A new file has nothing to migrate and is stamped with the current version straight away.
        if (!existing)
        {
            SettingsVersion = CurrentVersion;
            return;
        }
        if (SettingsVersion < 3)
        {
            if (CandleColors == "BlueRed") CandleColors = "GreenRed";

            // An older build could save a zeroed login after a failed sign-in. Without
            // a deliberate sign-out, an empty login may be that loss.
            LastAccountMayBeLost = LastLogin == 0 && !SignedOut;
        }
        SettingsVersion = CurrentVersion;
    }

    /// <summary>Brings back the most recently used account that still has a saved
    /// secret, when an older file may have lost the last login. Runs once per
    /// loaded file.</summary>
    public bool RecoverLastAccount(Func<SavedAccount, bool> hasSecret)
    {
        if (!LastAccountMayBeLost || LastLogin > 0 || SignedOut) return false;
        // The flag is cleared before the search, so a failed recovery is not tried again this
        // session.
        LastAccountMayBeLost = false;
        var recoverable = Accounts
            .Where(a => a.Login > 0 && a.ServerName.Length > 0 && a.ServerUrl.Length > 0
                        && hasSecret(a))
            .OrderByDescending(a => a.LastUsedUtc)
            .ToList();
        // Tied timestamps name no single last account.
        if (recoverable.Count == 0 || recoverable.Count > 1
                                   && recoverable[0].LastUsedUtc == recoverable[1].LastUsedUtc)
            return false;
        LastServer = recoverable[0].ServerName;
        LastLogin = recoverable[0].Login;
        return true;
    }

    /// <summary>The saved account the next start comes back to, or null.</summary>
    [JsonIgnore]
    public SavedAccount LastAccount => LastLogin > 0
        ? Accounts.FirstOrDefault(a => a.ServerName == LastServer && a.Login == LastLogin)
        : null;

    /// <summary>True when every saved record for this server name and login matches
    /// the server's address, broker and server id.</summary>
    public bool CanKeepSavedCredential(ServerProfile server, long login)
    {
        var matches = Accounts.Where(a => a.Login == login && a.ServerName == server.Name);
        // With no matching records this is true, because All on an empty sequence is true.
        return matches.All(a => a.ServerUrl == server.Url
                                && a.BrokerId == server.BrokerId && a.ServerId == server.ServerId);
    }

    /// <summary>The single saved record for this server name and login, or null when
    /// there is none, more than one, or one that does not match the server.</summary>
    public SavedAccount SavedCredentialOwner(ServerProfile server, long login)
    {
        if (!CanKeepSavedCredential(server, login)) return null;
        // Take(2) is enough to tell one record from several.
        var matches = Accounts.Where(a => a.Login == login && a.ServerName == server.Name)
            .Take(2).ToArray();
        return matches.Length == 1 ? matches[0] : null;
    }

    public SavedAccount Remember(ServerProfile server, long login)
    {
        // Lookup order: first by server id and broker, then by address and broker with a matching
        // or absent id. A rename therefore reuses the record instead of adding one.
        var account = server.ServerId is { Length: > 0 } serverId
            ? Accounts.FirstOrDefault(a => a.Login == login && a.ServerId == serverId
                                           && a.BrokerId == server.BrokerId)
            : null;
        account ??= Accounts.FirstOrDefault(a => a.Login == login
            && a.ServerUrl == server.Url && a.BrokerId == server.BrokerId
            && (a.ServerId == server.ServerId || a.ServerId == null));
        if (account is null)
        {
            // LastUsedUtc is set only on new records; an existing record keeps its timestamp.
            account = new SavedAccount
            {
                Login = login,
                ServerUrl = server.Url,
                LastUsedUtc = DateTime.UtcNow,
            };
            Accounts.Add(account);
        }
        account.ServerName = server.Name;
        account.ServerUrl = server.Url;
        account.DemoServer = server.IsDemoServer;
        account.BrokerId = server.BrokerId;
        account.BrokerName = server.BrokerName;
        account.CertSha256 = server.CertSha256;
        // The account gets its own copy of the list, not the profile's.
        account.SpkiSha256 = server.SpkiSha256?.ToList();
        // A server without an id leaves the remembered id in place.
        account.ServerId = server.ServerId ?? account.ServerId;
        account.LogoSha256 = server.LogoSha256 ?? account.LogoSha256;
        return account;
    }

    [JsonIgnore]
    public string LastSaveError { get; private set; }

    /// <summary>Do not write the settings file for this session; Save reports
    /// success without touching the disk.</summary>
    [JsonIgnore]
    public bool Ephemeral { set; get; }

    /// <summary>False on failure, keeping the file as it was.</summary>
    public bool Save()
    {
        // Settings that did not come from Load have no path and are never written.
        if (FilePath is null) return false;
        if (Ephemeral)
        {
            LastSaveError = null;
            return true;
        }
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            var temp = FilePath + ".tmp";
            // The file is written to a temp file and then moved over the real one, so a failed
            // write leaves the previous file whole.
            File.WriteAllText(temp, JsonSerializer.Serialize(this, Options));
            File.Move(temp, FilePath, true);
            LastSaveError = null;
            return true;
        }
        catch (Exception e)
        {
            LastSaveError = e.GetType().Name + ": " + e.Message;
            return false;
        }
    }

    /// <summary>Repairs loaded settings: missing collections, invalid values, and
    /// panel sizes from older layout generations (LayoutVersion).</summary>
    public void Normalize()
    {
        if (LayoutVersion < 2)
        {
            // The two generations run in order. A width of 400 from generation 1 becomes 310 and
            // then 330; a width of 0 becomes 330.
            MarketWatchWidth = Math.Min(MarketWatchWidth, 310);
            ToolboxHeight = Math.Min(ToolboxHeight, 190);
            LayoutVersion = 2;
        }
        if (LayoutVersion < 3)
        {
            // Market Watch columns need more room than the older layout gave them.
            MarketWatchWidth = Math.Max(MarketWatchWidth, 330);
            LayoutVersion = 3;
        }
        Servers = (Servers ?? []).Where(s => s != null).ToList();
        if (Servers.Count == 0) Servers = [.. ServerProfile.Defaults];
        Charts = (Charts ?? []).Where(c => c != null).ToList();
        foreach (var chart in Charts)
        {
            chart.Symbol ??= "EURUSD";
            chart.Timeframe ??= "H1";
            chart.Indicators = CleanIndicators(chart.Indicators);
        }

        if (Charts.Count == 0) Charts.Add(new());
        Templates = (Templates ?? []).Where(t => t.Value != null)
            .ToDictionary(t => t.Key, t => t.Value);
        foreach (var t in Templates.Values)
            t.Indicators = CleanIndicators(t.Indicators);
        // A default that names a removed template is cleared rather than left dangling.
        if (DefaultTemplate is not null && !Templates.ContainsKey(DefaultTemplate))
            DefaultTemplate = null;
        // Profiles without any chart are dropped before their charts are cleaned.
        Profiles = (Profiles ?? [])
            .Where(p => p.Value?.Charts is { Count: > 0 }).ToDictionary(p => p.Key, p => p.Value);
        foreach (var p in Profiles.Values)
        {
            p.Charts = p.Charts.Where(c => c != null).ToList();
            foreach (var chart in p.Charts)
                chart.Indicators = CleanIndicators(chart.Indicators);
        }

        GridSizes ??= [];
        Accounts = (Accounts ?? []).Where(a => a != null).ToList();
        Favorites ??= [];
        Trailing ??= [];
        HiddenSymbols ??= [];
        HiddenColumns ??= [];
        DirectoryUrl ??= string.Empty;

        // This must run before the server moves below: it makes AccountPrefs non-null, and the
        // legacy volume is placed under the old server names, which SeparateMainKitchen then
        // renames.
        MoveComputerWidePrefs();
        RetireOldKitchens();
        // SeparateMainKitchen calls AccountLayouts.Remove, so this must not be null by then.
        AccountLayouts ??= [];
        SeparateMainKitchen();
        EnsureHome(Home ?? ServerProfile.Home);
        AccountLayouts = (AccountLayouts ?? [])
            .Where(p => p.Value?.Charts is { Count: > 0 })
            .ToDictionary(p => p.Key, p => p.Value);
        foreach (var p in AccountLayouts.Values)
        {
            p.Charts = p.Charts.Where(c => c != null).ToList();
            foreach (var chart in p.Charts)
                chart.Indicators = CleanIndicators(chart.Indicators);
        }
        MutedSounds ??= [];
        // Example: [500, 0, 100, 500] becomes [100, 500].
        QuickVolumes = (QuickVolumes ?? []).Where(v => v > 0).Distinct().Order().ToList();
        if (QuickVolumes.Count == 0)
            QuickVolumes = [100, 500, 1000, 2000, 5000, 10000];
        Drawings = (Drawings ?? [])
            .ToDictionary(d => d.Key, d => (d.Value ?? []).Where(o => o != null).ToList());
        foreach (var obj in Drawings.Values.SelectMany(d => d))
        {
            obj.Color = IsColor(obj.Color) ? obj.Color : "#E6E8EB";
            obj.Upgrade();
        }
        DrawingTemplates = (DrawingTemplates ?? [])
            .Where(t => t?.Style != null).ToList();
        FavoriteDrawingTools = (FavoriteDrawingTools ?? [])
            .Where(k => Enum.TryParse<DrawingKind>(k, out _)).Distinct().ToList();
        RecentColors = (RecentColors ?? [])
            .Where(IsColor).Take(10).ToList();
        ChartGrid = Math.Clamp(ChartGrid, 1, 6);
        ActiveChart = Math.Clamp(ActiveChart, 0, Charts.Count - 1);
        Theme ??= "Dark";
        Accent ??= "Teal";
        // BlueRed stays valid here, even though Migrate turns it into GreenRed for files from
        // before version 3.
        CandleColors = CandleColors is "BlueRed" or "GreenRed" or "Mono"
            ? CandleColors : "GreenRed";
        // NaN or infinity resets to 6; finite values are clamped to 0..4000.
        QuickTradeLeft = double.IsFinite(QuickTradeLeft) ? Math.Clamp(QuickTradeLeft, 0, 4000) : 6;
        QuickTradeTop = double.IsFinite(QuickTradeTop) ? Math.Clamp(QuickTradeTop, 0, 4000) : 6;
        // Anything that does not look like a language code falls back to Arabic.
        Language = Language is not null and { Length: >= 2 and <= 12 }
            && Language.All(c => char.IsAsciiLetterOrDigit(c) || c == '-')
            ? Language : "ar";
    }

    /// <summary>Older files kept one-click trading and the default volume for the
    /// whole computer. The default volume moves onto every known account without
    /// preferences of its own, one-click trading onto the last account.</summary>
    void MoveComputerWidePrefs()
    {
        // Entries with an empty key are dropped, and a missing or non-positive volume becomes
        // 1000.
        AccountPrefs = (AccountPrefs ?? [])
            .Where(p => p.Value != null && p.Key.Length > 0)
            .ToDictionary(p => p.Key, p => p.Value);
        foreach (var prefs in AccountPrefs.Values)
            prefs.DefaultVolume = prefs.DefaultVolume > 0 ? prefs.DefaultVolume : 1000;

        var lastKey = LastLogin > 0 ? SavedAccount.KeyOf(LastServer ?? string.Empty, LastLogin) : null;
        // The volume goes only to keys that have no preferences yet. The last-login key is added
        // to the account keys, and OfType drops it when it is null.
        if (LegacyDefaultVolume is long volume && volume > 0)
            foreach (var key in Accounts.Select(a => a.Key).Append(lastKey).OfType<string>().Distinct())
                if (!AccountPrefs.ContainsKey(key)) AccountPrefs[key] = new() { DefaultVolume = volume };
        if (LegacyOneClickTrading == true && lastKey is not null)
        {
            if (!AccountPrefs.TryGetValue(lastKey, out var prefs))
                prefs = AccountPrefs[lastKey] = new();
            prefs.OneClick = true;

            // One-click trading used to skip the close confirmation as well.
            prefs.ConfirmClose = false;
        }
        // Cleared so the old keys are not written again; the next load will not repeat the move.
        LegacyOneClickTrading = null;
        LegacyDefaultVolume = null;
    }

    /// <summary>True after sign-out or a failed login. Last Login keeps the account
    /// to fill the password with, only this flag decides whether to come back.</summary>
    public bool SignedOut { get; set; }

    /// <summary>The home server profile; null falls back to the built-in one.</summary>
    public ServerProfile Home { get; set; }

    /// <summary>Accounts moved onto the main kitchen by the last
    /// <see cref="SeparateMainKitchen"/> run, as (old server, login).</summary>
    [JsonIgnore]
    public List<(string server, long login)> MainKitchenMoves { get; private set; } = [];

    public List<(string, long)> SeparateMainKitchen()
    {
        var main = ServerProfile.MainKitchen;
        var moved = new List<(string, long)>();
        // ToList takes a snapshot because the loop may remove accounts from the list.
        foreach (var account in Accounts.Where(a => ServerProfile.IsMainKitchenUrl(a.ServerUrl)
            && (a.ServerName != main.Name || !string.Equals(a.ServerUrl, main.Url,
                StringComparison.OrdinalIgnoreCase))).ToList())
        {
            var oldKey = account.Key;
            var newKey = SavedAccount.KeyOf(main.Name, account.Login);
            // A record that already sits at the target key wins, and this one is dropped instead
            // of being merged.
            if (Accounts.Any(a => a != account && a.Key == newKey))
            {
                Accounts.Remove(account);
                continue;
            }
            moved.Add((account.ServerName, account.Login));

            // LastServer is compared before the rename, while the account still carries its old
            // name.
            if (LastServer == account.ServerName && LastLogin == account.Login)
                LastServer = main.Name;

            account.ServerName = main.Name;
            account.ServerUrl = main.Url;
            account.CertSha256 = main.CertSha256;
            account.SpkiSha256 = main.SpkiSha256?.ToList();
            account.ServerId = null;
            account.DemoServer = main.IsDemoServer;

            if (AccountLayouts.Remove(oldKey, out var layout))
                AccountLayouts[newKey] = layout;
            if (AccountPrefs.Remove(oldKey, out var prefs))
                AccountPrefs[newKey] = prefs; // settings must not go blank because of the rename
            if (CurrentAccountKey == oldKey)
                CurrentAccountKey = newKey;
        }
        Servers.RemoveAll(s => ServerProfile.IsMainKitchenUrl(s.Url));

        // Settings that still name a dead server open the demo server instead.
        if (!Servers.Any(s => s.Name == LastServer) && (LastLogin <= 0
            || !Accounts.Any(a => a.ServerName == LastServer && a.Login == LastLogin)))
        {
            LastServer = "BelraTor-Demo";
            LastLogin = 0;
        }
        // A home on a main kitchen address is cleared, so Normalize falls back to
        // ServerProfile.Home.
        if (Home is { } h && ServerProfile.IsMainKitchenUrl(h.Url)) Home = null;

        MainKitchenMoves = moved;
        return moved;
    }

    /// <summary>Puts the home server first in the list, replacing any entry for the
    /// same server; a last server that named a replaced entry follows.</summary>
    public void EnsureHome(ServerProfile home)
    {
        // The displaced entries are collected before removal so that LastServer can follow them to
        // the home name.
        var displaced = Servers.Where(s => HomeServer.Is(s, home)).ToList();
        Servers.RemoveAll(s => HomeServer.Is(s, home));
        Servers.Insert(0, home);
        // LastServer moves to the home only if it named one of the replaced entries.
        if (displaced.Any(s => LastServer == s.Name)) LastServer = home.Name;
    }

    /// <summary>Moves accounts saved for the home server under another name or
    /// address onto the home profile, carrying their layouts and preferences along.
    /// Returns the moved accounts (oldServer, login).</summary>
    public List<(string, long)> MoveAccountsTo(ServerProfile home)
    {
        var moved = new List<(string, long)>();
        // Main kitchen accounts are left to SeparateMainKitchen. Only records whose name or
        // address (ignoring case) differs from the home profile are moved.
        foreach (var account in Accounts.Where(a => HomeServer.Is(a.Server, home)
            && !ServerProfile.IsMainKitchenUrl(a.ServerUrl)
            && (a.ServerName != home.Name
                || !string.Equals(a.ServerUrl, home.Url, StringComparison.OrdinalIgnoreCase))).ToList())
        {
            var oldKey = account.Key;
            moved.Add((account.ServerName, account.Login));

            if (LastServer == account.ServerName && LastLogin == account.Login)
                LastServer = home.Name;

            account.ServerName = home.Name;
            account.ServerUrl = home.Url;
            account.BrokerId = home.BrokerId;
            account.BrokerName = home.BrokerName;
            account.CertSha256 = home.CertSha256;
            account.SpkiSha256 = home.SpkiSha256?.ToList();
            account.LogoSha256 = home.LogoSha256;
            account.DemoServer = home.IsDemoServer;

            // Layouts and preferences are keyed by server name and login.
            if (AccountLayouts.Remove(oldKey, out var layout))
                AccountLayouts[account.Key] = layout;
            if (AccountPrefs.Remove(oldKey, out var prefs))
                AccountPrefs[account.Key] = prefs;
            if (CurrentAccountKey == oldKey)
                CurrentAccountKey = account.Key;
        }

        // Accounts already at the home address take its current logo.
        foreach (var account in Accounts.Where(a => string.Equals(a.ServerUrl, home.Url,
                     StringComparison.OrdinalIgnoreCase)))
            account.LogoSha256 = home.LogoSha256 ?? account.LogoSha256;
        return moved;
    }

    /// <summary>
    /// A repoint changes where the next starts go. Every account record addressing
    /// the profile before the repoint moves along with it, or the next start prompts
    /// for a login that exists under this server. Profiles are compared by server
    /// reference when both sides carry it, and by name and address otherwise.
    /// Returns the moved accounts (oldServer, login), for the log.
    /// </summary>
    public List<(string, long)> FollowServer(ServerProfile before, ServerProfile now)
    {
        bool Is(string name, string url, string id)
        {
            var b = before.ServerId;
            // When both sides have a server id, only the id is compared: ids "a" and "a" match
            // whatever the names are. Otherwise the name must match exactly and the address
            // ignoring case.
            return b is null || id is null
                ? name == before.Name && string.Equals(url, before.Url, StringComparison.OrdinalIgnoreCase)
                : id == b;
        }
        var moved = new List<(string, long)>();
        foreach (var account in Accounts.Where(a => Is(a.ServerName, a.ServerUrl, a.ServerId)))
        {
            var oldKey = account.Key;
            moved.Add((account.ServerName, account.Login));

            if (LastServer == account.ServerName && LastLogin == account.Login)
                LastServer = now.Name;

            account.ServerName = now.Name;
            account.ServerUrl = now.Url;
            // When the new profile has no id, the account keeps the one it had.
            account.ServerId = now.ServerId ?? account.ServerId; // a fail-over keeps its remembered binding
            account.BrokerId = now.BrokerId;
            account.BrokerName = now.BrokerName;
            account.CertSha256 = now.CertSha256;
            account.SpkiSha256 = now.SpkiSha256?.ToList();
            account.LogoSha256 = now.LogoSha256 ?? account.LogoSha256;
            account.DemoServer = now.IsDemoServer;

            // If the server name stays the same, the key stays the same and nothing has to be
            // moved.
            if (oldKey != account.Key) // keys hold the server name
            {
                if (AccountLayouts.Remove(oldKey, out var layout))
                    AccountLayouts[account.Key] = layout;
                if (AccountPrefs.Remove(oldKey, out var prefs))
                    AccountPrefs[account.Key] = prefs;
                if (CurrentAccountKey == oldKey)
                    CurrentAccountKey = account.Key;
            }
        }

        // Server entries for the old profile are replaced by the new one.
        for (var i = 0; i < Servers.Count; i++)
            if (Is(Servers[i].Name, Servers[i].Url, Servers[i].ServerId))
            {
                // LastServer is checked before the entry is overwritten, while it still has the
                // old name.
                if (LastServer == Servers[i].Name)
                    LastServer = now.Name;
                Servers[i] = now;
            }
        return moved;
    }

    /// <summary>Drops servers and accounts of retired kitchens and restores missing
    /// default servers at the top of the list.</summary>
    void RetireOldKitchens()
    {
        Servers = Servers.Where(s => !ServerProfile.IsRetired(s.Url)).ToList();
        Accounts = Accounts.Where(a => !ServerProfile.IsRetired(a.ServerUrl)).ToList();
        // Inserting in reverse at index 0 keeps the missing defaults at the top in their own
        // order.
        foreach (var kitchen in Enumerable.Reverse(ServerProfile.Defaults))
            if (!Servers.Any(s => s.Url == kitchen.Url))
                Servers.Insert(0, kitchen);
        // This uses the same rule as SeparateMainKitchen: a LastServer without a server entry
        // survives only if a saved account still names it.
        if (!Servers.Any(s => s.Name == LastServer) && (LastLogin <= 0
            || !Accounts.Any(a => a.ServerName == LastServer && a.Login == LastLogin)))
        {
            LastServer = Servers[0].Name;
            LastLogin = 0;
        }
    }

    private static List<IndicatorSpec> CleanIndicators(List<IndicatorSpec> specs)
    {
        // Indicators without an Id are dropped. A color that fails IsColor becomes null.
        var cleaned = (specs ?? []).Where(i => i != null && i.Id != null).ToList();
        foreach (var spec in cleaned)
        {
            spec.Params = IndicatorSpec.Upgrade(spec.Id, spec.Params ?? []);
            spec.Color = IsColor(spec.Color) ? spec.Color : null;
        }
        return cleaned;
    }

    private static bool IsColor(string hex)
        => hex is { Length: 7 or 9 } && hex[0] == '#' && hex.Skip(1).All(char.IsAsciiHexDigit);
}
