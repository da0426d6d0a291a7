namespace BelraTor.Trader.Windows.Services;

using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Algo;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.ViewModels;
using BelraTor.Trader.Windows.Views;
using BelraTor.Updates;
using BelraTor.Updates.Wpf;

/// <summary>The app's single instance; every window reaches its services through here, and only this puts a window up.</summary>
public static class AppHost
{
    public static AppSettings Settings { get; private set; } = new AppSettings();
    public static TradingSession Session { get; private set; } = null!;
    public static MainViewModel Main { get; private set; } = null!;
    public static BrokerDirectory Directory { get; private set; } = null!;

    /// <summary>Where the settings file lives, so a second window (such as the chart) writes next to it.</summary>
    public static string SettingsFolder { get; private set; } = AppSettings.DefaultFolder;

    /// <summary>A broker's logo from whichever copy holds it; absent until the directory carries one.</summary>
    public static BrokerLogos Logos => _logos ??= new BrokerLogos(Path.Combine(SettingsFolder, "logos"));
    private static BrokerLogos? _logos;

    /// <summary>Decoded once, scaled down, so a long list of brokers does not keep every logo at full size in memory.</summary>
    public static System.Windows.Media.ImageSource? LogoImage(byte[] data, int pixels = 96)
    {
        // A null array gives no image instead of an exception.
        if (data is null) return null;
        try
        {
            BitmapImage image = new();
            image.BeginInit();
            // OnLoad reads the whole stream during EndInit, so the MemoryStream is not needed
            // after this.
            image.CacheOption = BitmapCacheOption.OnLoad;
            // Only the width is set, so the height keeps the aspect ratio: a 192×96 logo decodes
            // at 96×48.
            image.DecodePixelWidth = pixels;
            image.StreamSource = new MemoryStream(data);
            image.EndInit();
            // A frozen image can be shared across threads and is no longer tracked for changes.
            image.Freeze();
            return image;
        }
        catch (Exception e) when (e is NotSupportedException or IOException or InvalidOperationException or ArgumentException)
        {
            // Not an image we can read.
            return null;
        }
    }
    public static MainWindow? Window { get; private set; }
    public static UpdateService? Updates { get; private set; }

    /// <summary>Whether the broker list is the one shipped for testing.</summary>
    public static bool DirectoryIsMock { get; private set; }

    /// <summary>Reads one account's password out of a QA config file such as C:\diag\config-eg.ini.</summary>
    public static string? ReadPassword(string file, long login)
    {
        // Callers check that the file exists first, and a read error here is thrown to the caller.
        var text = File.ReadAllText(file);

        // INI shape: login <number> server <host> password <password>
        var marker = "login " + login.ToString(CultureInfo.InvariantCulture);
        var listed = false;
        foreach (var line in text.Split('\n'))
        {
            // Splitting on '\r' as well lets files with Windows line endings parse the same way.
            var fields = line.Split([' ', '\t', '\r'], StringSplitOptions.RemoveEmptyEntries);
            var i = Array.IndexOf(fields, "password");
            // The trailing space keeps "login 42" from matching a line for login 420. The password
            // is the field after "password", so a line ending in "password" is skipped.
            if (line.TrimStart().StartsWith(marker + " ", StringComparison.Ordinal) && i >= 0 && i + 1 < fields.Length)
                return fields[i + 1];
            if (fields.Length > 0 && fields[0] == "login" && i >= 0) listed = true;
        }

        if (listed) return string.Empty;  // the file lists accounts, but not this one: no password
        return text.Trim();  // a file holding just the password
    }

    static BrokerDirectory CreateDirectory(string url, string? qaServer = null)
    {
        DirectoryKeys keys;
        try
        {
            using var text = Application.GetResourceStream(new Uri("pack://application:,,,/Assets/directory-public-keys.json"))!.Stream;
            keys = DirectoryKeys.Parse(new StreamReader(text).ReadToEnd());
        }
        catch (Exception e) when (e is IOException or System.Text.Json.JsonException or FormatException or System.Security.Cryptography.CryptographicException)
        {
            keys = new DirectoryKeys();  // a broken key list trusts nothing; the directory below reports the keys unavailable
        }

        // A real address wins; otherwise the running copy serves the broker list it is tested with.
        if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            DirectoryIsMock = false;
            return new BrokerDirectory(uri, keys);
        }

        // Run with no directory address, the copy stands in for one: it serves the sample brokers and signs them itself.
        // A test run's own server replaces the first sample broker's first address.
        var brokers = MockDirectoryHandler.Samples();
        // This needs at least one sample broker with at least one server.
        if (qaServer is not null) brokers[0].Servers[0].Url = qaServer;
        var mock = new MockDirectoryHandler(brokers);
        // The mock signs the list with its own key, so that key is registered under "mock-local"
        // for the list to verify.
        keys.Add(MockDirectoryHandler.KeyId, mock.PublicKey);
        DirectoryIsMock = true;
        return new BrokerDirectory(MockDirectoryHandler.BaseUrl, keys, mock);
    }

    /// <summary>A line for the operator's journal; a window that is not up just does not show it.</summary>
    public static void Notify(string text)
    {
        // Main is null until Start creates it, and notices sent before then are dropped.
        if (Main is not null) Main.Notice = text;
    }

    /// <summary>Writes a plain outcome down: a line in the journal, and a sound that hides nothing the line does not.</summary>
    public static void Outcome(bool accepted, string text, bool placed = false)
    {
        Notify(text);
        // A rejection always sounds, even when placed is set. An acceptance sounds only when
        // placed is true.
        if (!accepted) { TradeSounds.Play(TradeSounds.Sound.Rejected); return; }
        if (placed) TradeSounds.Play(TradeSounds.Sound.Placed);
    }

    /// <summary>
    /// The outcome of a trade attempt: something asking that finished, nothing asking, or a dealer to hand it to.
    /// </summary>
    public static void TradeOutcome(OrderOutcome outcome, string doneText, bool placed = false)
    {
        // A request waiting for a dealer returns before Outcome, so it plays no sound.
        if (outcome.AwaitingDealer) { Notify(Loc.Get("AwaitingDealerNotice")); return; }
        Outcome(outcome.Accepted, outcome.Accepted ? doneText : Loc.OrderFailure(outcome.Reason), placed);
    }

    /// <summary>What one dealer request is called: its instrument, or its number when the server did not say which one.</summary>
    public static string DealerLabel(DealerRequest request)
        => request.SymbolId == 0 ? Loc.Format("DealerRequestN", request.RequestId) : request.Description;

    /// <summary>One line about it, in the place that keeps all of the trader's messages for the day — the journal.</summary>
    public static string DealerText(TradingSession session, DealerRequest request)
        => request.Status switch
        {
            "filled" => Loc.Format("DealerFilled", session.Price(request.SymbolId, request.FillPrice)),
            "rejected" => Loc.Format("Rejected", Loc.Reject(request.Reason)),
            _ when request.SecondsLeft(session.ServerNowUs) is var left and > 0 => Loc.Format("AwaitingDealer", left),
            _ => Loc.Get("AwaitingDealerLate"),
        };

    public static Window? Owner => Window;

    /// <summary>The running version, from the AssemblyInformationalVersion stamped at build time ("0.1.0", or "0.1.0-dev").</summary>
    public static string Version { get; } =
        (typeof(AppHost).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyInformationalVersionAttribute), false).FirstOrDefault()
         as System.Reflection.AssemblyInformationalVersionAttribute)?.InformationalVersion.Split('+')[0] ?? "0.1.0";

    static bool _rebuilding, _shuttingDown, _assistTold;

    /// <summary>The texts the update bar and its dialogs show, in the current language.</summary>
    public static UpdateTexts UpdateTexts() => new()
    {
        Available = v => Loc.Format("Update_Available", v),
        MandatoryTitle = v => Loc.Format("Update_MandatoryTitle", v),
        MandatoryBody = Loc.Get("Update_MandatoryBody"),
        Download = Loc.Get("Update_Download"),
        Later = Loc.Get("Update_Later"),
        Exit = Loc.Get("Update_Exit"),
        Retry = Loc.Get("Update_Retry"),
        Ok = Loc.Get("Update_Ok"),
        Downloading = (percent, mb) => Loc.Format("Update_Downloading", percent, mb.ToString("0.0", CultureInfo.InvariantCulture)),
        Restarting = Loc.Get("Update_Restarting"),
        Error = code => Loc.Get(code switch
        {
            "no_write" => "Update_ErrorNoWrite",
            "other_copies" => "Update_ErrorOtherCopies",
            "staged_extra" or "hash_mismatch" or "size_mismatch" or "signature_invalid" or "staged_missing" => "Update_ErrorCheck",
            _ => "Update_ErrorDownload",
        }),
        Updated = v => Loc.Format("Update_Updated", v),
        RolledBack = v => Loc.Format("Update_RolledBack", v),
        Failed = v => Loc.Format("Update_Failed", v),
        Language = Loc.IsArabic ? "ar" : "en",
    };

    /// <summary>Whether this run uses throwaway settings, so any sign-in is a check and never the trader's own.</summary>
    public static bool IsQa { get; private set; }

    /// <summary>What this copy calls itself: one shipped build runs all three.</summary>
    public static string Platform => OperatingSystem.IsWindows() ? "Windows" : OperatingSystem.IsMacOS() ? "macOS" : "Linux";

    public static void Start(StartOptions options)
    {
        // These flags are set first because every later step reads them.
        IsQa = options.QaDir is not null;
        IsAssist = options.Assist;
        SettingsFolder = options.SettingsDir ?? AppSettings.DefaultFolder;
        Settings = AppSettings.Load(options.SettingsDir);

        // Assist keeps everything it does off the trader's own files.  Sign in, look, leave.
        Settings.Ephemeral = IsAssist;

        // Moves the credentials the settings still list under the main app's name, then saves the settings.
        if (!IsAssist && Settings.MainKitchenMoves.Count > 0)
        {
            // The settings are saved only when there was something to move.
            foreach (var (server, login) in Settings.MainKitchenMoves)
            {
                PasswordVault.Move(server, "BelraTor-Main", login);
            }
            Settings.Save();
        }

        // A run pointed at a throwaway settings folder removes that folder when it exits.
        if (options.ThrowawaySettings)
        {
            // The folder is captured now, so the exit handler removes the folder this run started
            // with.
            var folder = SettingsFolder;
            Application.Current.Exit += (_, _) => AssistStart.RemoveFolder(folder);
        }

        // A test run with none of the options that need the real list, and no address of its own, serves the mock list;
        // otherwise the configured address, or the default one.
        Directory = CreateDirectory(IsQa && !options.Screens && !options.Signals && !options.Directory && !options.Demo && !options.Reopen && !options.Chart && !options.Drawings && !options.Bars && !options.AlgoImport && Settings.DirectoryUrl.Length == 0 ? ""
            : Settings.DirectoryUrl.Length > 0 ? Settings.DirectoryUrl : "https://dir.example", IsQa ? options.Server : null);
        // A non-empty language option overrides the saved one before Loc.Use, so everything built
        // afterwards uses it.
        if (options.Language is { Length: > 0 } language) Settings.Language = language;
        Loc.Use(Settings.Language);
        App.ApplyTheme(Settings.Theme);

        // The dispatcher is taken from this thread, which is the UI thread, so session events
        // reach the models on it. Receipts sit next to the settings file.
        Session = new TradingSession(new WpfUiDispatcher(Dispatcher.CurrentDispatcher), Device(), new MarketReceiptStore(Path.Combine(Path.GetDirectoryName(Settings.FilePath)!, "market-receipts")));

        // One copy of every event, per UTC day, under the app's own folder — in a user-writable place, never next to the
        // installed exe.
        LogFile.Attach(Session, Path.GetDirectoryName(Settings.FilePath)!);
        AlgoService.Install();

        Main = new MainViewModel(Session, Settings);
        // Test runs start with Starting off.
        Main.Starting = options.QaDir is null;

        // Returns at once; it decides in the background, and whatever it finds comes back through the lines below.
        var ui = Dispatcher.CurrentDispatcher;
        // This must run before ShowMainWindow: the window gets an update bar only when Updates is
        // already set. Update log lines come from a background thread, so they are posted to the
        // UI thread before reaching the session.
        Updates = UpdateUi.Start(IsQa || IsAssist || options.ThrowawaySettings, line => ui.BeginInvoke(() => Session.Log("Update", line, JournalLevel.Info)));

        ShowMainWindow();

        // Painted, not merely made: the line measures from process start to the window's first rendered content.
        Window!.ContentRendered += (_, _) => Session.Log("App", $"Window shown {SinceStartMs()} ms after the process started", JournalLevel.Normal);
        // The handler removes itself at the first signed-in state, so the sign-in time is logged
        // once per run.
        Session.Changed += OnFirstSignIn;

        if (IsAssist)
        {
            // The flag is set even in an assist test run. StartAssistAsync clears it on every
            // path.
            Main.Starting = true;
            // Background priority runs this after the window has rendered.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, async () => await StartAssistAsync(options));
        }
        else if (options.QaDir is not null)
            Dispatcher.CurrentDispatcher.BeginInvoke(async () => await new QaRunner(options).RunAsync());
        else if (options.Login > 0 && options.PasswordFile is not null && File.Exists(options.PasswordFile))
        {
            // Direct sign-in when the credentials are supplied.
            var server = options.Server is null ? Settings.Servers[0] : new ServerProfile(options.Server, options.Server, true);
            // The password is read now, before the sign-in is posted, so a read error is thrown
            // out of Start.
            var password = ReadPassword(options.PasswordFile, options.Login);
            Dispatcher.CurrentDispatcher.BeginInvoke(async () =>
            {
                await Main.SignInAsync(server, options.Login, password);
                Main.Starting = false;
            });
        }
        else
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, async () => await Main.SignInFromSavedOrAskAsync());
    }

    /// <summary>Whether this run is the assist copy: one credential at start, in its own storage.</summary>
    public static bool IsAssist { get; private set; }

    static async Task StartAssistAsync(StartOptions options)
    {
        try
        {
            var server = AssistStart.ResolveServer(options);
            // Both a resolved server and a positive login are required.
            if (server is null || options.Login <= 0)
            {
                await Dialogs.MessageAsync(Loc.Get("Assist_TicketTitle"), Loc.Get("Assist_NoServer"));
                Shutdown();
                return;
            }

            // A ticket passed in at start is used once; otherwise the user is asked, and null
            // means they declined.
            var ticket = options.TakeAssistTicketOnce() ?? await AssistStart.AskTicketAsync(options.Login);
            if (ticket is null) { Shutdown(); return; }  // said no: nothing stored, nothing left to answer for

            var error = await Main.AssistSignInAsync(server, options.Login, ticket);
            if (error is not null)
            {
                await Dialogs.MessageAsync(Loc.Get("Assist_TicketTitle"), Loc.Format("Assist_Failed", Loc.LoginError(error)));
                Shutdown();
                return;
            }

            // A test run additionally walks the tools and writes the evidence the assist test reads back.
            if (Environment.GetEnvironmentVariable("BELRATOR_QA_ASSIST_DIR") is { Length: > 0 } dir)
                await AssistQa.RunAsync(dir);
        }
        finally { Main.Starting = false; }
    }

    /// <summary>Model and operating system, for the device line the session reports.</summary>
    public static string Device()
    {
        var os = OperatingSystem.IsWindows()
            ? DeviceInfo.WindowsName(ReadRegistry(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName"), Environment.OSVersion.Version)
            : RuntimeInformation.OSDescription;
        var board = ReadRegistry(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "SystemManufacturer");
        var model = ReadRegistry(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "SystemProductName");
        // Each value is kept only if it passes RealValue.
        var hardwareModel = string.Join(' ', new[] { board, model }.Where(RealValue));
        return DeviceInfo.Format(os, hardwareModel, Environment.MachineName, "BelraTor Desktop " + Version);
    }

    /// <summary>
    /// This drops blank entries and generic vendor texts such as "To Be Filled By O.E.M.". If both
    /// values are dropped, the hardware model is empty.
    /// </summary>
    static bool RealValue(string v) => !string.IsNullOrWhiteSpace(v) && !v.Contains("To Be Filled", StringComparison.OrdinalIgnoreCase)
        && !v.Contains("System Product Name", StringComparison.OrdinalIgnoreCase) && !v.Contains("Default string", StringComparison.OrdinalIgnoreCase);

    static string? ReadRegistry(string key, string name)
    {
        // GetValue gives null for a missing key or value, and "as string" turns any value that is
        // not a string into null.
        try { return OperatingSystem.IsWindows() ? Microsoft.Win32.Registry.GetValue(key, name, null) as string : null; }
        catch (Exception e) when (e is System.Security.SecurityException or IOException or UnauthorizedAccessException) { return null; }
    }

    /// <summary>
    /// A window counts as visible when at least 80 px of it overlaps the desktop across, its top is
    /// no more than 10 px above the desktop, and it starts at least 60 px above the bottom. On a
    /// desktop 1920 px wide that starts at 0, a left edge of 1850 fails because it must be below
    /// 1840.
    /// </summary>
    static bool OnScreen(double left, double top, double width) =>
        left + width > SystemParameters.VirtualScreenLeft + 80
        && left < SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - 80
        && top >= SystemParameters.VirtualScreenTop - 10
        && top < SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight - 60;

    /// <summary>Brings the main window forward when the app is started again (single instance).</summary>
    public static void BringToFront()
    {
        if (Window is not { } window) return;
        if (window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
        window.Show();
        window.Activate();
        window.Topmost = true; window.Topmost = false;  // bounce it above other apps without staying on top
        window.Focus();
    }

    /// <summary>
    /// Puts the main window up on the current main view and language.  Also used to rebuild it when the language changes,
    /// because WPF localizes a resource once per XAML node: the only certain way for every label to follow is to build
    /// them all again.  The old window comes down afterwards.
    /// </summary>
    public static void ShowMainWindow()
    {
        var old = Window;
        MainWindow window = new() { DataContext = Main };
        window.FlowDirection = Loc.IsRtl ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

        // Set here so a rebuild after a language change follows it too.
        window.FontSize = Loc.IsRtl ? 13 : 12;
        if (old is not null)
        {
            window.WindowState = old.WindowState;
            window.Width = old.Width;
            window.Height = old.Height;
            window.Left = old.Left;
            window.Top = old.Top;
        }
        else if (Settings.WindowWidth >= 600 && Settings.WindowHeight >= 400
                 && OnScreen(Settings.WindowLeft, Settings.WindowTop, Settings.WindowWidth))
        {
            // Manual placement makes the stored Left and Top take effect.
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = Settings.WindowLeft;
            window.Top = Settings.WindowTop;
            window.Width = Settings.WindowWidth;
            window.Height = Settings.WindowHeight;
            window.WindowState = Settings.WindowMaximized ? WindowState.Maximized : WindowState.Normal;
        }
        else if (Settings.WindowMaximized && !IsQa)
        {
            // Closed full-screen with no stored size: open it that way again.  A test always stands on its own geometry.
            window.WindowState = WindowState.Maximized;
        }

        // The bar's own actions go back to this window that owns it, or across a rebuild it would update and close the old one.
        if (Updates is { } updates && window.Content is DockPanel dock)
            UpdateBar.Insert(dock, 1, updates, UpdateTexts(), () => Window?.Close());

        window.Closing += (_, e) =>
        {
            // This is on only while a rebuild closes the replaced window, so closing that window
            // does not end the app.
            if (_rebuilding) return;
            if (IsAssist && !_assistTold && Session.IsAssist && Session.State == LinkState.SignedIn)
            {
                // A ticket is still held: end it with the server's word before anything is torn down.
                e.Cancel = true;
                // Set before the session ends, so the Closing raised again while the app shuts
                // down goes straight through instead of cancelling a second time.
                _assistTold = true;
                _ = Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
                {
                    await Main.EndAssistQuietlyAsync();
                    Shutdown();
                });
                return;
            }
            // Shutdown returns at once if it already ran, so the Closing events that
            // Application.Shutdown raises on open windows do not repeat it.
            Shutdown();
        };
        Window = window;
        // The application's MainWindow points at the new window before the old one closes.
        Application.Current.MainWindow = window;

        UpdateUi.SignalReadyWhenShown(window);
        window.Show();

        if (old is not null)
        {
            // The guard is on while the old window closes: its own Closing handler would otherwise shut the app down.
            Main.Relocalize();
            _rebuilding = true;
            // Clearing the DataContext detaches the old window's bindings from Main before it
            // closes, so only the new window follows the model.
            old.DataContext = null;
            old.Close();
            _rebuilding = false;
        }
    }

    /// <summary>
    /// Process.StartTime is local time, so it is compared with DateTime.Now and not UtcNow.
    /// </summary>
    public static long SinceStartMs() => (long)(DateTime.Now - System.Diagnostics.Process.GetCurrentProcess().StartTime).TotalMilliseconds;

    /// <summary>Logs when the first account lands: how long sign-in takes, as the user feels it.</summary>
    static void OnFirstSignIn(SessionChange change)
    {
        if (change.HasFlag(SessionChange.State) && Session.State == LinkState.SignedIn)
        {
            Session.Changed -= OnFirstSignIn;
            Session.Log("App", $"Signed in {SinceStartMs()} ms after the process started", JournalLevel.Info);
        }
    }

    public static void Shutdown()
    {
        if (_shuttingDown) return;
        _shuttingDown = true;

        // A settings file another process holds open must not be what stops the process going.
        try
        {
            Main.SaveLayout();
            Settings.Save();
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or NotSupportedException)
        {
        }
        Session.SignOutAsync();
        LogFile.Flush();

        // An assist run lets go of its log file, since its storage is removed when it ends.
        if (IsAssist) LogFile.Close();
        Application.Current.Shutdown();
    }
}
