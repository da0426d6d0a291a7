/*
 * Connects one TradingSession to the main window. The constructor subscribes to the session's
 * events and passes each change on to the market watch, toolbox, charts and the open order ticket.
 * Two dispatcher timers run alongside: a one-second clock for housekeeping and autosave, and a 200
 * ms flush that turns many quote bursts into one price refresh. UpdateStatus recomputes the link
 * banner, status texts, read-only flag and window title together. Every sign-in path ends in
 * AfterSignIn, which keeps a chart workspace per account and sends sign-outs that were queued
 * offline. Layout, templates, profiles and drawing toggles are written into AppSettings, which is
 * saved on explicit actions and once a minute.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Windows.Algo;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;
using BelraTor.Trader.Windows.Views;

namespace BelraTor.Trader.Windows.ViewModels;

/// <summary>The main window: charts, navigator, market watch, connection status.</summary>
public sealed partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// The session every handler reads from; the constructor subscribes to its events and nothing
    /// here unsubscribes them.
    /// </summary>
    private readonly TradingSession _session;
    /// <summary>
    /// Shared settings object; layout, account and drawing flags are written into it directly and
    /// only reach disk through Save or SaveSettings.
    /// </summary>
    private readonly AppSettings _settings;
    /// <summary>
    /// One-second timer that calls OnClock on the dispatcher current at construction.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _clock;
    /// <summary>
    /// 200 ms timer that calls FlushPrices, so the market watch and toolbox redraw at most five
    /// times a second however often quotes arrive.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _prices;
    /// <summary>
    /// Set when a session change carries Quotes and cleared by FlushPrices, so any number of bursts
    /// between two ticks costs one refresh.
    /// </summary>
    private bool _pricesDirty;
    /// <summary>
    /// UTC time after which OnClock clears Notice; OnNoticeChanged puts it eight seconds after each
    /// change of the notice.
    /// </summary>
    private DateTime _noticeUntil;
    /// <summary>
    /// The single order ticket window, or null; its Closed handler sets this back to null, so
    /// OpenTicket can tell whether one is open.
    /// </summary>
    private OrderTicketWindow? _ticket;
    /// <summary>
    /// Makes sure the chart-ready timing is logged once per view model, on the first Symbols change
    /// that finds the link online with symbols.
    /// </summary>
    private bool _chartsReadyLogged;
    /// <summary>
    /// Counts OnClock calls; the once-a-minute market refresh and autosave are keyed to multiples
    /// of 60.
    /// </summary>
    private int _ticks;
    /// <summary>
    /// Dispatcher captured in the constructor; OnPowerModeChanged runs its resume work through it.
    /// </summary>
    private readonly System.Windows.Threading.Dispatcher _ui;
    /// <summary>
    /// Last settings-save error already journaled, so a failure that repeats every minute is logged
    /// only when its text changes.
    /// </summary>
    private string? _saveError;
    /// <summary>
    /// Set while the banner shows Reconnecting and cleared when the next Online state shows the
    /// "back" banner.
    /// </summary>
    private bool _linkDropped;
    /// <summary>
    /// Backing field for Starting; the setter also refreshes the banner.
    /// </summary>
    private bool _starting;
    /// <summary>
    /// 0 or 1, swapped with Interlocked so only one full run of queued sign-outs is in progress at
    /// a time.
    /// </summary>
    private int _sendingSignOuts;
    /// <summary>
    /// Cached task of the one directory lookup for the home server; ResolveHomeAsync creates it on
    /// first use and returns the same task after that.
    /// </summary>
    private Task? _homeResolve;

    /// <summary>
    /// Construction order matters: charts and the active chart exist before InitLayout and the
    /// session events, and the timers start last, so their first ticks see a fully built view
    /// model.
    /// </summary>
    public MainViewModel(TradingSession session, AppSettings settings)
    {
        _session = session;
        _settings = settings;
        MarketWatch = new MarketWatchViewModel(session, settings);
        Toolbox = new ToolboxViewModel(session);

        // One chart view model is built per saved layout, in the saved order.
        foreach (var saved in settings.Charts) Charts.Add(new ChartViewModel(session, settings, saved));
        // The saved active index is clamped into range; for example, a saved index of 7 with three
        // charts gives index 2.
        ActiveChart = Charts[Math.Clamp(settings.ActiveChart, 0, Charts.Count - 1)];
        ShowMarketWatch = settings.ShowMarketWatch;
        ShowToolbox = settings.ShowToolbox;
        // Hooks Charts.CollectionChanged, applies the saved grid and fills the account list, so
        // these steps need the charts above to exist.
        InitLayout();

        session.Changed += OnSessionChanged;
        // History corrections go to every chart without waiting; the loop walks a copy, so a chart
        // added or removed meanwhile does not break the enumeration.
        session.ChartHistoryChanged += change =>
        {
            foreach (var chart in Charts.ToArray()) chart.RefreshCorrectionAsync(change);
        };
        session.SessionTokenChanged += OnSessionToken;
        session.SessionEnded += OnSessionEnded;
        session.AssistEnded += OnAssistEnded;
        // Charts get each quote burst as it comes; the market watch, toolbox and ticket only see
        // it through the dirty flag and the 200 ms flush.
        session.QuotesArrived += quotes =>
        {
            foreach (var chart in Charts) chart.OnQuotes(quotes);
        };
        session.AlertTriggered += OnAlertTriggered;
        _ui = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        // Static system event; it fires for suspend and resume, and OnPowerModeChanged reacts only
        // to resume.
        Microsoft.Win32.SystemEvents.PowerModeChanged += OnPowerModeChanged;
        session.DealerChanged += OnDealerChanged;
        // Wires stop-limit, expiry and margin-call events, and adds a second Changed handler for
        // the margin bar.
        HookOrderFeatures(session);

        _clock = new System.Windows.Threading.DispatcherTimer(
            TimeSpan.FromSeconds(1), System.Windows.Threading.DispatcherPriority.Background, (_, _) => OnClock(),
            System.Windows.Threading.Dispatcher.CurrentDispatcher);
        // Ticks at Background priority, so rendering and input are served before this
        // housekeeping.
        _clock.Start();
        // Quote bursts arrive many times per second; the screen renews a few times per second so
        // the interface keeps up.
        _prices = new System.Windows.Threading.DispatcherTimer(
            TimeSpan.FromMilliseconds(200), System.Windows.Threading.DispatcherPriority.Background,
            (_, _) => FlushPrices(), System.Windows.Threading.Dispatcher.CurrentDispatcher);
        _prices.Start();
        // Sets the banner, status texts and title once before any session event arrives.
        UpdateStatus();
    }

    public TradingSession Session => _session;
    public AppSettings Settings => _settings;
    public MarketWatchViewModel MarketWatch { get; }
    public ToolboxViewModel Toolbox { get; }
    public ObservableCollection<ChartViewModel> Charts { get; } = new();

    /// <summary>
    /// Setting this runs OnActiveChartChanged, which moves the IsActive mark and the property hook
    /// and rebuilds the visible charts.
    /// </summary>
    [ObservableProperty] private ChartViewModel? _activeChart;
    [ObservableProperty] private bool _showMarketWatch;
    [ObservableProperty] private bool _showToolbox;
    [ObservableProperty] private string _connectionText = string.Empty;
    /// <summary>
    /// The assist banner fields: AssistShown shows it, AssistOver marks the session as finished,
    /// and AssistText and AssistDetail carry the two lines.
    /// </summary>
    [ObservableProperty] private bool _assistShown;
    [ObservableProperty] private string _assistText = string.Empty;
    [ObservableProperty] private string _assistDetail = string.Empty;
    [ObservableProperty] private bool _assistOver;

    /// <summary>Takes the admin's ticket and shows the assist banner.</summary>
    // Null when signed in, otherwise the reason.
    public async Task<string?> AssistSignInAsync(ServerProfile server, long login, string ticket)
    {
        // The banner goes up with the "starting" text before the network call, so it is visible
        // while the session signs in.
        AssistShown = true;
        AssistOver = false;
        AssistText = Loc.Format("Assist_Starting", login);
        AssistDetail = string.Empty;
        // The session returns null on success and a reason code otherwise; the same value is
        // passed back to the caller.
        var error = await _session.AssistSignInAsync(server, login, ticket);
        if (error == null)
        {
            ShowAssist(); // the session is live now; the account block later replaces this text
            // Rebuilds the market watch rows for the symbols of the account just opened.
            MarketWatch.OnSymbols();
        }
        else
        {
            // Marks the banner as finished, so EndAssistAsync closes without asking for
            // confirmation.
            AssistOver = true;
            AssistText = Loc.Format("Assist_Failed", Loc.LoginError(error));
        }
        // Refreshes the banner, status and title whether the sign-in worked or failed.
        UpdateStatus();
        return error;
    }

    private void ShowAssist()
    {
        // Does nothing while the session holds no assist information.
        if (_session.Assist is not { } info) return;
        // EndsMs is Unix milliseconds; it is shown as local HH:mm with the invariant culture, so
        // the time format does not depend on the UI language.
        var ends = DateTimeOffset.FromUnixTimeMilliseconds(info.EndsMs).ToLocalTime().ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
        AssistText = Loc.Format("Assist_Banner", _session.Login);
        // Manager login and name are joined and trimmed, so an empty name leaves no trailing
        // space; idle time is shown in whole minutes with a floor of one, so 30 seconds shows 1
        // and 150 seconds shows 2.
        AssistDetail = Loc.Format("Assist_BannerDetail",
            $"{info.ManagerLogin} {info.ManagerName}".Trim(), ends, Math.Max(1, info.IdleSeconds / 60));
    }

    /// <summary>The assist session is over; the banner says why.</summary>
    private void OnAssistEnded(string reason)
    {
        // Switches the banner into its finished state, which also lets EndAssistAsync skip its
        // confirmation.
        AssistOver = true;
        // The reason code selects a localized text under the "Assist_Why_" prefix when one exists;
        // otherwise the raw reason is shown.
        AssistText = Loc.Format("Assist_Ended", _session.Login,
            Loc.Has("Assist_Why_" + reason) ? Loc.Get("Assist_Why_" + reason) : reason);
        AssistDetail = string.Empty;
        UpdateStatus();
    }

    [RelayCommand]
    private async Task EndAssistAsync()
    {
        // Confirmation is asked only while the assist session is still running; once it is over,
        // the command ends at once.
        if (!AssistOver && !await Dialogs.ConfirmAsync(
                Loc.Format("Assist_ConfirmEnd", _session.Login), Loc.Get("Assist_End")))
            return;
        // Sign-out runs before the app shuts down, so the ticket is released while the link still
        // exists.
        await EndAssistQuietlyAsync();
        // The application closes after any assist end, whether or not the server was reached.
        AppHost.Shutdown();
    }

    /// <summary>Releases the ticket for the shutdown; a dead link needs no signing out.</summary>
    public async Task EndAssistQuietlyAsync()
    {
        // Runs only for an online assist session; it signs out this device only (false) and waits
        // at most three seconds for the answer.
        if (_session.IsAssist && _session.State == LinkState.Online)
            await _session.SignOutEverywhereAsync(false, TimeSpan.FromSeconds(3));
    }

    /// <summary>Timeframe menu: three months, six months and a year are left out.</summary>
    public ObservableCollection<TimeframeItem> TimeframeItems { get; } = new(
        Timeframe.All.Where(t => t.Name is not ("MN3" or "MN6" or "MN12")).Select(t => new TimeframeItem(t.Name)));

    // --- window shell ------------------------------------------------------

    [ObservableProperty] private string _windowTitle = Loc.Get("AppTitle");
    [ObservableProperty] private string _accountText = string.Empty;
    [ObservableProperty] private string _accountBadge = string.Empty;     // demo / live
    [ObservableProperty] private bool _isDemoAccount;
    [ObservableProperty] private bool _hasAccount;
    [ObservableProperty] private string _serverText = string.Empty;
    [ObservableProperty] private string _clockText = string.Empty;

    /// <summary>A short note at the bottom for eight seconds, then it gives way.</summary>
    [ObservableProperty] private string _notice = string.Empty;
    /// <summary>
    /// Holds the localized count of trade requests in flight, or empty when there are none;
    /// OnSessionChanged sets it.
    /// </summary>
    [ObservableProperty] private string _requestsText = string.Empty;

    /// <summary>
    /// Only a change of the active chart's title or timeframe affects the timeframe menu marks and
    /// the window title.
    /// </summary>
    private void OnActiveChartPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(ChartViewModel.Title) or nameof(ChartViewModel.Timeframe))
        {
            SyncTimeframes();
            UpdateTitle();
        }
    }

    /// <summary>
    /// Rebuilds the texts that this view model and its children composed through Loc, so they
    /// follow a language change.
    /// </summary>
    public void Relocalize()
    {
        UpdateStatus();
        Toolbox.RebuildTrade();
        Toolbox.RebuildExposure();
        Toolbox.RebuildHistory();
        Toolbox.RebuildAlerts();
        Toolbox.OnMetrics();
        MarketWatch.OnClock();
    }

    private void SyncTimeframes()
    {
        // Each menu item is checked only when its name matches the active chart's timeframe; with
        // no active chart, none is checked.
        foreach (var item in TimeframeItems) item.IsSelected = item.Name == ActiveChart?.Timeframe.Name;
    }

    /// <summary>After sleep the charts fetch the bars they missed.</summary>
    private void OnPowerModeChanged(object? sender, PowerModeChangedEventArgs e)
    {
        // Suspend and other power modes are ignored.
        if (e.Mode != PowerModes.Resume) return;
        // The work runs through the captured UI dispatcher, so the charts are touched on their own
        // thread.
        _ui.InvokeAsync(async () =>
        {
            // Waits five seconds after resume before any chart asks for data.
            await Task.Delay(5000);
            _session.Log("App", "Woke from sleep: charts ask for the bars they missed", JournalLevel.Info);
            // Charts fill their gaps one after another over a copied list, so closing a chart
            // during the wait does not disturb the loop.
            foreach (var chart in Charts.ToList()) await chart.FillGapAsync();
        });
    }

    /// <summary>
    /// SessionChange is a flag set; a combined change runs every matching block below in order, so
    /// one event can rebuild several panels.
    /// </summary>
    private void OnSessionChanged(SessionChange change)
    {
        if (change.HasFlag(SessionChange.Symbols))
        {
            // The market watch is rebuilt first, so its rows exist before the daily data and chart
            // loads start.
            MarketWatch.OnSymbols();
            // Each chart load starts here; the task list is kept only for the one-time timing log.
            var loads = Charts.Select(c => c.LoadAsync()).ToList();
            MarketWatch.LoadDailyAsync();
            // The timing is logged once, and only when the link is online and symbols exist, so an
            // empty first symbol list is not counted.
            if (!_chartsReadyLogged && _session.State == LinkState.Online && _session.Symbols.Count > 0)
            {
                _chartsReadyLogged = true;
                LogWhenReady(loads);
            }
            _ticket?.ViewModel.OnSymbols();
            Toolbox.OnHistorySymbols();
        }
        if (change.HasFlag(SessionChange.Quotes))
            _pricesDirty = true;
        if (change.HasFlag(SessionChange.Market))
        {
            MarketWatch.OnMarket();
            foreach (var chart in Charts) chart.OnMarket();
            Toolbox.OnMarket();
            _ticket?.ViewModel.OnQuotes();
        }
        // Any of positions, deals or orders rebuilds trade and exposure, repaints the charts and
        // recounts the requests; for example, two requests in flight give the "PendingRequests"
        // text with 2, and zero clears it.
        if ((change & (SessionChange.Positions | SessionChange.Deals | SessionChange.Orders)) != 0)
        {
            Toolbox.RebuildTrade();
            Toolbox.RebuildExposure();
            InvalidateCharts();
            RequestsText = _session.Requests.Count == 0 ? string.Empty : Loc.Format("PendingRequests", _session.Requests.Count);
            // A change of positions also checks once per account for stops kept in the older local
            // trailing setting.
            if (change.HasFlag(SessionChange.Positions)) MoveLegacyTrailing();
        }
        // New deals or history rebuild the history tab and announce closes made by the server.
        if ((change & (SessionChange.Deals | SessionChange.History)) != 0)
        {
            Toolbox.RebuildHistory();
            ReportServerCloses();
        }
        // Account or metrics changes refresh the balance figures and the ticket, whose margin
        // figures depend on them.
        if ((change & (SessionChange.Account | SessionChange.Metrics)) != 0)
        {
            Toolbox.OnMetrics();
            _ticket?.ViewModel.OnQuotes();
        }
        if (change.HasFlag(SessionChange.Alerts))
        {
            Toolbox.RebuildAlerts();
            InvalidateCharts();
        }
        // The account details are stored in the saved-accounts list when the server reports them.
        if (change.HasFlag(SessionChange.Account))
            RememberAccount();
        // The account list is reloaded because its current mark depends on the link being online.
        if (change.HasFlag(SessionChange.Link))
        {
            LoadAccounts();
            Toolbox.OnHistoryLinkChanged();
        }
        // Banner, status texts and title follow link, account and ping changes.
        if ((change & (SessionChange.Link | SessionChange.Account | SessionChange.Ping)) != 0)
            UpdateStatus();
        // The ticket is refreshed after UpdateStatus, so it reads the new link state.
        if (change.HasFlag(SessionChange.Link))
            _ticket?.ViewModel.OnQuotes();
    }

    /// <summary>Logs once how long the first charts took, after they are drawn.</summary>
    private async void LogWhenReady(List<Task> loads)
    {
        await Task.WhenAll(loads);
        // An empty call at Render priority waits until the dispatcher has worked through pending
        // render work, so the time includes the first drawing.
        await System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeAsync(() => { }, System.Windows.Threading.DispatcherPriority.Render);
        // Logs the chart count and the milliseconds since the process started, as given by
        // AppHost.SinceStartMs.
        _session.Log("App", $"{Charts.Count} charts with history {AppHost.SinceStartMs()} ms after the process started", JournalLevel.Info);
    }

    private void FlushPrices()
    {
        // No quote arrived since the last tick, so nothing is redrawn.
        if (!_pricesDirty) return;
        // The flag is cleared before the refreshes, so a quote change raised during them is picked
        // up on the next tick and not lost.
        _pricesDirty = false;
        MarketWatch.OnQuotes();
        Toolbox.OnPrices();
        _ticket?.ViewModel.OnQuotes();
    }

    public void InvalidateCharts()
    {
        // Asks each chart to redraw, for example after trade, alert or drawing visibility changes.
        foreach (var chart in Charts) chart.Invalidate();
    }

    private void OnDealerChanged(DealerRequest request)
    {
        // The ticket's dealer view is refreshed for every state change, pending or not.
        _ticket?.ViewModel.RefreshDealer();
        // Requests still waiting produce no outcome message.
        if (request.IsPending) return;
        // A finished request reports success only when its status is "filled"; the label and text
        // come from AppHost.
        AppHost.Outcome(request.Status == "filled", AppHost.DealerLabel(request) + ": " + AppHost.DealerText(_session, request), false);
    }

    private void OnClock()
    {
        // Runs once a second; the market watch clock goes first so session times are current.
        MarketWatch.OnClock();
        // Gives the history tab and each chart the chance to retry a load or correction whose
        // retry time has come.
        Toolbox.RetryHistoryIfDue();
        foreach (var chart in Charts) chart.RetryCorrectionsIfDue();
        // Dealer rows are refreshed every second only while at least one request waits.
        if (_session.Dealer.Waiting.Any())
        {
            Toolbox.RefreshDealerRows();
            _ticket?.ViewModel.RefreshDealer();
        }
        // _ticks is read before the increment below, so this runs on calls 0, 60, 120 and so on;
        // the very first tick refreshes the chart and toolbox market state at once when market
        // data exists.
        if (_ticks % 60 == 0 && _session.Market.Count > 0)
        {
            foreach (var chart in Charts) chart.OnMarket();
            Toolbox.OnMarket();
        }
        // Daily data is reloaded when the market watch marks it old, the link is online and there
        // are rows to fill.
        if (MarketWatch.DailyIsOld && _session.State == LinkState.Online && MarketWatch.AllRows.Count > 0)
            MarketWatch.LoadDailyAsync();
        // The status bar clock always shows UTC in a fixed invariant format.
        ClockText = DateTime.UtcNow.ToString("yyyy.MM.dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + " UTC";
        // A notice is cleared once its eight seconds have passed; an empty notice is left alone.
        if (Notice.Length > 0 && DateTime.UtcNow > _noticeUntil) Notice = string.Empty;
        // While reconnecting, the status is rebuilt every second so the attempt number stays
        // current; otherwise an "Up" banner is cleared once its shown-until time has passed.
        if (_session.State == LinkState.Reconnecting) UpdateStatus();
        else if (BannerKind == "Up" && BannerText.Length > 0 && DateTime.UtcNow >= _bannerShownUntil) BannerText = string.Empty;
        // The increment happens here, so saving runs on calls 59, 119 and so on, one second before
        // the market refresh above; it is skipped when AppHost.IsQa is set.
        if (++_ticks % 60 == 0 && !AppHost.IsQa)
        {
            // SaveLayout only copies the chart layouts into settings; SaveSettings then writes
            // them.
            SaveLayout();
            SaveSettings();
        }
    }

    /// <summary>Saves the settings; a failure is logged once per distinct error.</summary>
    public bool SaveSettings()
    {
        // A successful save clears the remembered error, so the same failure seen again later is
        // logged again.
        if (_settings.Save())
        {
            _saveError = null;
            return true;
        }
        // Logs only when the error text differs from the last one logged; for example, errors A,
        // A, B, A are logged as A, B, A.
        if (_settings.LastSaveError != _saveError)
        {
            _saveError = _settings.LastSaveError;
            _session.Log("App", "Settings not saved to " + _settings.FilePath + ": " + _saveError, JournalLevel.Warn);
        }
        return false;
    }

    [ObservableProperty] private string _marginCallText = string.Empty;       // margin-call banner
    [ObservableProperty] private string _pingText = string.Empty;             // the line round trip
    [ObservableProperty] private string _bannerText = string.Empty;           // the standard link banner
    [ObservableProperty] private string _bannerKind = "Info";                 // Info / Warn / Down / Up
    [ObservableProperty] private string _bannerActionText = string.Empty;     // "Reconnect now" / "Sign in"
    [ObservableProperty] private bool _bannerDemoShown;                       // the demo button shows only with its banner

    /// <summary>The banner keeps "back online" through the shown window after recovery.</summary>
    private DateTime _bannerUntil = DateTime.MaxValue;
    /// <summary>
    /// Time until which an "Up" banner stays on screen; OnClock and the Online branch of
    /// UpdateBanner both read it.
    /// </summary>
    private DateTime _bannerShownUntil = DateTime.MinValue; // how long a shown "back" banner stays

    /// <summary>
    /// Derived from BannerText; OnBannerTextChanged raises its change notice.
    /// </summary>
    public bool BannerShown => BannerText.Length > 0;

    /// <summary>True while the opening sign-in runs: the banner stays empty while idle or connecting.</summary>
    public bool Starting
    {
        get => _starting;
        // Setting the flag redraws the banner at once, so ending the start-up sequence shows the
        // real link state.
        set { _starting = value; UpdateBanner(); }
    }

    private void UpdateBanner()
    {
        // An account counts as known when the session has a login or any account is saved; this
        // decides between the empty-state and the offline banner.
        var hadAccount = _session.Login > 0 || _settings.Accounts.Count > 0;
        // The pattern binds as Starting and (Idle or Connecting): during start-up these two states
        // show no banner, so no offline warning flashes while the saved account opens.
        if (Starting && _session.State is LinkState.Idle or LinkState.Connecting)
        {
            BannerText = string.Empty;
            return;
        }
        LinkState state = _session.State;
        string text;
        var kind = "Info";
        var action = string.Empty;
        // Reset to no expiry for every state; only the Online branch below can set a real time.
        _bannerUntil = DateTime.MaxValue;
        switch (state)
        {
            case LinkState.Online:
                // Online after a drop: the banner says the link is back and keeps that for four
                // seconds.
                if (_linkDropped)
                {
                    _linkDropped = false;
                    text = Loc.Get("Banner_Back");
                    kind = "Up";
                    _bannerUntil = DateTime.UtcNow.AddSeconds(4);
                }
                else
                { text = BannerKind == "Up" && BannerText.Length > 0 && DateTime.UtcNow < _bannerShownUntil ? BannerText : string.Empty; kind = BannerKind; _bannerUntil = _bannerShownUntil; }
                break;
            case LinkState.Reconnecting:
                // Remembering the drop lets the next Online state show the "back" banner.
                _linkDropped = true;
                // The attempt number is floored at 1, so attempt 0 is shown as the first.
                text = Loc.Format("Banner_Reconnecting", Math.Max(1, _session.ReconnectAttempt));
                action = Loc.Get("ReconnectNow");
                kind = "Warn";
                break;
            case LinkState.Connecting:
                // Shows the server name when the session has a server, or an empty name otherwise.
                text = Loc.Format("Banner_Connecting", _session.Server?.Name ?? string.Empty);
                break;
            case LinkState.Rejected:
                // The stored state detail is turned into a localized sign-in error.
                text = Loc.Format("Banner_Refused", Loc.LoginError(_session.StateDetail));
                action = Loc.Get("SignInButton");
                kind = "Down";
                break;
            default:
                // Idle and every other state reach this branch: with no login and either no known
                // account or a deliberate sign-out, the empty-state banner shows; otherwise an
                // account exists and the offline banner with a sign-in button shows.
                if (_session.Login <= 0 && (!hadAccount || _settings.SignedOut))
                {
                    // Empty state: no account yet and none to restore. This is not an error,
                    // it is a first move, so the page shows the two ways to start.
                    text = Loc.Get("Banner_NoAccount");
                    action = Loc.Get("SignInButton");
                    kind = "Info";
                }
                else
                {
                    // An account exists but the server is not reached: connection trouble, with a sign-in button.
                    text = Loc.Get("Banner_Offline");
                    action = Loc.Get("SignInButton");
                    kind = "Down";
                }
                break;
        }
        // Only an "Up" banner moves the shown-until time; for example, recovering at time t keeps
        // the banner until t+4 s, after which OnClock clears it.
        if (kind == "Up") _bannerShownUntil = _bannerUntil;
        BannerKind = kind;
        BannerText = text;
        BannerActionText = action;
        // The demo button shows only with the idle empty-state banner, which is the only Idle
        // banner of kind Info.
        BannerDemoShown = state == LinkState.Idle && _session.Login == 0 && kind == "Info";
    }

    [RelayCommand]
    private async Task BannerActionAsync()
    {
        // While reconnecting, the banner button retries the link instead of opening the sign-in
        // dialog.
        if (_session.State == LinkState.Reconnecting)
        {
            _session.ReconnectNow();
            return;
        }
        // Otherwise the sign-in dialog opens prefilled with the last account's server and login; a
        // last login of zero or less passes no login.
        await SignInWithDialogAsync(_settings.LastAccount?.Server, _settings.LastLogin > 0 ? _settings.LastLogin : null);
    }

    private void UpdateStatus()
    {
        // The banner is updated first; the title is computed last because it reads HasAccount,
        // AccountBadge and IsReadOnly, which are set in between.
        UpdateBanner();
        // Each chart is told the link state so it can react to going offline or online.
        foreach (var chart in Charts) chart.OnLink();
        IsOnline = _session.State == LinkState.Online;
        // Connecting and Reconnecting both count as reconnecting for the status bar.
        IsReconnecting = _session.State is LinkState.Connecting or LinkState.Reconnecting;
        ConnectionText = _session.State switch
        {
            LinkState.Online => Loc.Get("Online"),
            LinkState.Connecting => Loc.Get("Connecting"),
            LinkState.Reconnecting => Loc.Format("Reconnecting", _session.ReconnectAttempt),
            LinkState.Rejected => Loc.Format("RejectedState", Loc.LoginError(_session.StateDetail)),
            _ => Loc.Get("Offline"),
        };
        // Ping is shown only when a latency value exists and the link is online.
        PingText = _session.LatencyMs is { } ping && IsOnline ? Loc.Format("Ping", ping) : string.Empty;
        // An account counts as shown only when there is a login and the server has sent its group.
        HasAccount = _session.Login != 0 && _session.Group.Length > 0;
        IsDemoAccount = _session.IsDemoAccount;
        // For example, login 1001 with group "demo" and leverage 100 gives "1001: <name> (demo,
        // 1:100)".
        AccountText = HasAccount ? $"{_session.Login}: {_session.AccountName} ({_session.Group}, 1:{_session.Leverage})" : string.Empty;
        AccountBadge = HasAccount ? Loc.Get(_session.IsDemoAccount ? "DemoAccount" : "LiveAccount") : string.Empty;
        ServerText = _session.Server is { } server ? server.Name : string.Empty;
        MarginCallText = _session.MarginCall ? Loc.Get("MarginCallActive") : string.Empty;
        // The read-only flag is recomputed before the title, which shows a read-only mark.
        UpdateReadOnly();
        UpdateTitle();
    }

    private void UpdateTitle()
    {
        // The title is built from parts joined by " - ": the app title, an assist tag, the login
        // with its badge (plus a read-only mark), and the active chart's title.
        var parts = new List<string> { Loc.Get("AppTitle") };
        if (_session.IsAssist) parts.Add(Loc.Get("Assist_TitleTag"));
        if (HasAccount)
            parts.Add($"{_session.Login} {AccountBadge}" + (IsReadOnly ? " · " + Loc.Get("ReadOnly_Badge") : string.Empty));
        if (ActiveChart is { } chart) parts.Add(chart.Title);
        WindowTitle = string.Join(" - ", parts);
    }

    [ObservableProperty] private bool _isOnline;
    [ObservableProperty] private bool _isReconnecting;

    /// <summary>
    /// Text of the margin-call bar; empty hides it, through MarginBarShown.
    /// </summary>
    [ObservableProperty] private string _marginBarText = string.Empty;
    public bool MarginBarShown => MarginBarText.Length > 0;

    public MarginCallBar MarginBar { get; } = new();

    /// <summary>
    /// The bar text is rebuilt from the MarginCallBar state and the latest session metrics.
    /// </summary>
    private void UpdateMarginBar()
    {
        // A dismissed bar, or one without a notice, shows no text.
        if (!MarginBar.Visible || MarginBar.Notice is not { } notice)
        {
            MarginBarText = string.Empty;
            return;
        }
        var currency = " " + _session.Currency;
        // Free margin comes from live metrics while margin is in use, and from the notice
        // otherwise.
        var free = _session.Metrics is { Margin: > 0 } metrics ? metrics.FreeMargin : notice.FreeMargin;
        // The money amount and currency are wrapped in left-to-right marks (U+200E), so
        // right-to-left layouts keep the number and currency in order.
        MarginBarText = Loc.Format("MarginCallBar", Fixed.Percent(MarginBar.LevelBp), notice.MarginCallLevel, "\u200E" + Fixed.Money(free, false) + currency + "\u200E", notice.StopOutLevel);
    }

    [RelayCommand]
    private void DismissMarginBar()
    {
        // Dismissing hides the bar through MarginCallBar, and the text is rebuilt so it clears.
        MarginBar.Dismiss();
        UpdateMarginBar();
    }

    /// <summary>One-click/quick-trade toggles, refreshed when the account or the setting changes.</summary>
    public bool OneClickOn => _settings.OneClickTrading;

    /// <summary>
    /// Shows an expired pending order as a notice and as a toast.
    /// </summary>
    private void OnOrderExpired(OrderExpired expired)
    {
        // A missing order is replaced by an empty PendingOrder, so the text can still be built.
        var order = expired.Order ?? new PendingOrder();
        // Prices are formatted with the symbol's digits, or five digits when the symbol is not
        // known.
        var digits = _session.Symbols.TryGetValue(order.SymbolId, out var s) ? s.Digits : 5;
        var symbol = _session.SymbolName(order.SymbolId);
        var text = Loc.Format("OrderExpiredText", order.Id, ToolboxViewModel.OrderTypeText(order.OrderType),
            Fixed.Lots(order.Volume), symbol, Fixed.Price(order.Price, digits));
        Notice = text;
        AlertToast.Show(symbol, text, Loc.Get("OrderExpiredTitle"));
    }

    /// <summary>
    /// Reports that a stop-limit order turned into its limit order, giving both the stop and the
    /// limit price.
    /// </summary>
    private void OnStopLimitActivated(PendingOrder order)
    {
        var digits = _session.Symbols.TryGetValue(order.SymbolId, out var symbol) ? symbol.Digits : 5;
        Notice = Loc.Format("StopLimitActivated", order.Id, _session.SymbolName(order.SymbolId),
            Fixed.Price(order.StopPrice, digits), ToolboxViewModel.OrderTypeText(order.OrderType), Fixed.Price(order.Price, digits));
        // Plays the "placed" sound, since a new limit order now stands.
        Services.TradeSounds.Play(Services.TradeSounds.Sound.Placed);
    }

    /// <summary>
    /// Setting this runs OnIsReadOnlyChanged, which repaints charts, restricts the toolbox and
    /// updates the title.
    /// </summary>
    [ObservableProperty] private bool _isReadOnly;

    private void UpdateReadOnly()
    {
        // The saved entry is matched by login and server URL; the session's own flag always wins,
        // and the saved mark is added only while offline and outside an assist session.
        var saved = _session.Server is { } server && _session.Login > 0
            ? _settings.Accounts.FirstOrDefault(a => a.Login == _session.Login && a.ServerUrl == server.Url) : null;
        // Offline, the saved mark keeps the account restricted.
        IsReadOnly = _session.ReadOnly || (saved?.ReadOnly == true && _session.State != LinkState.Online && !_session.IsAssist);
    }

    /// <summary>
    /// A new list is sorted with the current culture on every read, so it follows the settings as
    /// they change.
    /// </summary>
    public IReadOnlyCollection<string> TemplateNames =>
        _settings.Templates.Keys.Order(StringComparer.CurrentCulture).ToList();

    public IReadOnlyCollection<string> ProfileNames =>
        _settings.Profiles.Keys.Order(StringComparer.CurrentCulture).ToList();

    /// <summary>The template every newly opened chart uses, by name.</summary>
    public string? DefaultTemplate => _settings.DefaultTemplate;

    /// <summary>
    /// Nothing is applied when there is no default, or when its name no longer exists, for example
    /// after it was deleted.
    /// </summary>
    private void ApplyDefaultTemplate(ChartLayout layout)
    {
        if (_settings.DefaultTemplate is { } name && _settings.Templates.TryGetValue(name, out var template))
            template.ApplyTo(layout);
    }

    [RelayCommand]
    private async Task SaveTemplateAsync()
    {
        // Templates are taken from the active chart only.
        if (ActiveChart is not { } chart) return;
        // The prompt proposes the chart style as the name; a null answer means the prompt was
        // cancelled.
        var name = await Dialogs.PromptAsync(Loc.Get("SaveTemplate"), Loc.Get("TemplateName"), chart.Layout.Style.ToString());
        if (name == null) return;
        // An existing name is replaced only after the trader confirms.
        if (_settings.Templates.ContainsKey(name)
            && !await Dialogs.ConfirmAsync(Loc.Format("ReplaceNamed", name)))
            return;
        // The template is built from the chart layout and saved to disk at once.
        _settings.Templates[name] = ChartTemplate.From(chart.Layout);
        _settings.Save();
        Notice = Loc.Format("TemplateSaved", name);
    }

    public void ApplyTemplate(string name)
    {
        // Silently does nothing with no active chart or an unknown template name.
        if (ActiveChart is not { } chart || !_settings.Templates.TryGetValue(name, out var template)) return;
        chart.ApplyTemplate(template);
        Notice = Loc.Format("TemplateApplied", name);
    }

    public void SetDefaultTemplate(string name)
    {
        // The name is stored as given; ApplyDefaultTemplate ignores it later if no template has
        // that name.
        _settings.DefaultTemplate = name;
        _settings.Save();
    }

    public async Task DeleteTemplateAsync(string name)
    {
        // Asks with a destructive-style confirmation before removing anything.
        if (!await Dialogs.ConfirmAsync(Loc.Format("DeleteNamed", name), destructive: true)) return;
        _settings.Templates.Remove(name);
        // A deleted default template also clears the default, so new charts stop looking for it.
        if (_settings.DefaultTemplate == name) _settings.DefaultTemplate = null;
        _settings.Save();
    }

    [RelayCommand]
    private async Task SaveProfileAsync()
    {
        // Profiles start with an empty proposed name.
        var name = await Dialogs.PromptAsync(Loc.Get("SaveProfile"), Loc.Get("ProfileName"), string.Empty);
        if (name == null) return;
        if (_settings.Profiles.ContainsKey(name)
            && !await Dialogs.ConfirmAsync(Loc.Format("ReplaceNamed", name)))
            return;
        // The whole workspace is captured through CaptureLayout and saved at once.
        _settings.Profiles[name] = CaptureLayout();
        _settings.Save();
        Notice = Loc.Format("ProfileSaved", name);
    }

    public void LoadProfile(string name)
    {
        // Unknown profiles, and profiles without charts, are ignored.
        if (!_settings.Profiles.TryGetValue(name, out var profile) || profile.Charts.Count == 0) return;
        ApplyLayout(profile);
        Notice = Loc.Format("ProfileLoaded", name);
    }

    /// <summary>The workspace as it stands: the charts in order and which one is active.</summary>
    private ChartProfile CaptureLayout() => new()
    {
        Charts = Charts.Select(c => c.Layout.Clone()).ToList(),
        ChartGrid = ChartGrid,
        ActiveChart = ActiveChart is null ? 0 : Math.Max(0, Charts.IndexOf(ActiveChart)),
    };

    /// <summary>Puts a saved workspace on screen; windows are rebuilt from their settings.</summary>
    private void ApplyLayout(ChartProfile profile)
    {
        // An empty profile would leave the window without charts, so it is ignored.
        if (profile.Charts.Count == 0) return;
        // New chart view models are built from clones before the old charts are touched, so later
        // edits on screen do not change the stored profile.
        var loaded = profile.Charts.Select(l => new ChartViewModel(_session, _settings, l.Clone())).ToList();
        // The replaced charts release their algos before they leave the collection.
        foreach (var old in Charts) old.DisposeAlgos();
        // Clear and each Add raise CollectionChanged and rebuild the visible charts; the
        // ActiveChart assignment below settles the final set.
        Charts.Clear();
        foreach (var chart in loaded)
        {
            Charts.Add(chart);
            // Each chart starts loading its history without waiting.
            _ = chart.LoadAsync();
        }
        // The stored active index is clamped to the loaded charts; for example, 5 with two charts
        // gives 1.
        ActiveChart = loaded[Math.Clamp(profile.ActiveChart, 0, loaded.Count - 1)];
        // The grid is clamped to the six supported sizes.
        ChartGrid = Math.Clamp(profile.ChartGrid, 1, 6);
        // Copies the new charts into settings; writing to disk happens on the next save.
        SaveLayout();
    }

    public async Task DeleteProfileAsync(string name)
    {
        // Deleting a profile does not change the charts on screen.
        if (!await Dialogs.ConfirmAsync(Loc.Format("DeleteNamed", name), destructive: true)) return;
        _settings.Profiles.Remove(name);
        _settings.Save();
    }

    [RelayCommand]
    private void ToggleGrid()
    {
        // The grid is flipped from the chart's current ShowGrid value.
        var chart = ActiveChart;
        if (chart is null) return;
        chart.SetView(view => view.Grid = !chart.ShowGrid);
    }

    public bool MagnetOn => _settings.DrawingMagnet;

    [RelayCommand]
    private void ToggleMagnet()
    {
        // Toggles only the plain magnet flag; SetMagnet also handles the strong mode.
        _settings.DrawingMagnet = !_settings.DrawingMagnet;
        OnPropertyChanged(nameof(MagnetOn));
        Notice = Loc.Get(_settings.DrawingMagnet ? "MagnetOnNotice" : "MagnetOffNotice");
    }

    [RelayCommand]
    private Task DrawingsListAsync()
        => ActiveChart is { } chart ? DrawingsDialog.ShowAsync(chart) : Task.CompletedTask;

    [RelayCommand]
    private async Task ChartPropertiesAsync()
    {
        // Nothing is saved when there is no active chart or the dialog returns false.
        if (ActiveChart is not { } chart || !await ChartPropertiesDialog.ShowAsync(chart, _settings)) return;
        _settings.Save();
        // The theme is applied again and the charts redrawn, since the dialog may have changed
        // shared settings.
        App.ApplyTheme(_settings.Theme);
        InvalidateCharts();
    }

    /// <summary>The server-side trailing points of a position; 0 when none.</summary>
    public long TrailingPoints(long positionId)
    {
        // Returns the trailing distance stored on the server's position, or 0 for an unknown
        // position.
        if (_session.Positions.TryGetValue(positionId, out var position))
            return position.TrailingPoints;
        return 0;
    }

    /// <summary>
    /// Runs as async void; stop loss and take profit are sent back unchanged, so only the trailing
    /// distance changes.
    /// </summary>
    public async void SetTrailing(long positionId, long points)
    {
        // The server runs the trailing stop; 0 turns it off.
        if (!_session.Positions.TryGetValue(positionId, out var position)) return;
        var outcome = await _session.ModifyPositionAsync(positionId, position.Sl, position.Tp, points);
        // The notice shows the rejection reason, or says trailing is on with its points or turned
        // off.
        Notice = !outcome.Accepted ? Loc.OrderFailure(outcome.Reason)
            : points > 0 ? Loc.Format("TrailingOn", positionId, points) : Loc.Format("TrailingOffFor", positionId);
    }

    /// <summary>
    /// "url|login" of the account already checked for local trailing stops in this run; later
    /// position changes for the same account return at once.
    /// </summary>
    private string _legacyTrailingChecked = string.Empty;

    /// <summary>Positions may still hold stops kept in the old local setting: offer to move them to the server once.</summary>
    private async void MoveLegacyTrailing()
    {
        // Checks only an online, non-assist session with a known server and login, and only when
        // old local entries exist.
        if (_session.State != LinkState.Online || _session.IsAssist || _session.Server is not { } server
            || _session.Login == 0 || _settings.Trailing.Count == 0) return;
        var account = $"{server.Url}|{_session.Login}";
        if (_legacyTrailingChecked == account) return;
        _legacyTrailingChecked = account;
        // What is worth doing: forget those for closed positions, offer those left.
        var plan = TrailingStops.PlanLegacy(_settings.Trailing, server.Url, _session.Login, _session.Positions);
        // Entries the planner marks for forgetting are dropped from settings with a journal line
        // each.
        foreach (var id in plan.Forget)
        {
            // The logged id is the text after the last '|' of the stored key.
            _session.Log("Trade", $"Old local trailing stop {id[(id.LastIndexOf('|') + 1)..]} ({_settings.Trailing[id]} points) forgotten: the position is closed or the server trails it already", JournalLevel.Info);
            _settings.Trailing.Remove(id);
        }
        // Positions still open get one question that lists all of them.
        if (plan.Offer.Count > 0)
        {
            // Each line shows the position id, its symbol (empty if the position is already gone)
            // and the points.
            var lines = string.Join("\n", plan.Offer.Select(o =>
                Loc.Format("TrailingLegacyLine", o.PositionId, _session.Positions.TryGetValue(o.PositionId, out var p) ? _session.SymbolName(p.SymbolId) : string.Empty, o.Points)));
            if (await Dialogs.ConfirmAsync(Loc.Format("TrailingLegacyAsk", lines), Loc.Get("TrailingStop")))
            {
                // Counts the stops the server accepted, for the closing notice.
                var moved = 0;
                foreach (var (id, points, key) in plan.Offer)
                {
                    // The position may be gone by the time the trader answers.
                    if (!_session.Positions.TryGetValue(id, out var position)) { _settings.Trailing.Remove(key); continue; }
                    // Stop loss and take profit are kept; only the trailing points are sent.
                    var outcome = await _session.ModifyPositionAsync(id, position.Sl, position.Tp, points);
                    if (outcome.Accepted)
                    { _settings.Trailing.Remove(key); moved++; _session.Log("Trade", $"Old local trailing stop of #{id} ({points} points) moved to the server", JournalLevel.Info); }
                    else _session.Log("Trade", $"Old local trailing stop of #{id} ({points} points) not taken by the server ({outcome.Reason}); asked again at the next sign-in", JournalLevel.Warn);
                }
                // Reports how many of the offered stops moved, for example 2 of 3; rejected ones
                // stay in settings.
                Notice = Loc.Format("TrailingLegacyMoved", moved, plan.Offer.Count);
            }
            else
            {
                // Asked once: the setting is not a server feature. Every entry goes.
                foreach (var (id, points, key) in plan.Offer)
                {
                    _settings.Trailing.Remove(key);
                    _session.Log("Trade", $"Old local trailing stop of #{id} ({points} points) not moved to the server (the trader said no) and forgotten", JournalLevel.Warn);
                }
                Notice = Loc.Get("TrailingLegacyDropped");
            }
        }
        // Settings are saved on every path past the guards, including when the plan was empty.
        SaveSettings();
    }

    /// <summary>Opens the dialog for the active chart's indicator stack; new indicators join the active chart.</summary>
    [RelayCommand]
    private Task EditActiveIndicatorsAsync()
        => ActiveChart is { } chart ? EditIndicatorsAsync(chart) : Task.CompletedTask;

    /// <summary>
    /// The chart is told its indicators changed after the dialog closes, whatever happened inside
    /// it.
    /// </summary>
    public async Task EditIndicatorsAsync(ChartViewModel chart)
    {
        await IndicatorsDialog.ShowAsync(chart);
        chart.IndicatorsChanged();
    }

    [RelayCommand]
    private void ToggleTile()
    {
        // Goes through the TileCharts setter, which calls SetGrid with 1 or with the last grid
        // size.
        TileCharts = !TileCharts;
    }

    [RelayCommand]
    private void ToggleMarketWatch() => ShowMarketWatch = !ShowMarketWatch;

    [RelayCommand]
    private void ToggleToolbox() => ShowToolbox = !ShowToolbox;

    [RelayCommand]
    private void ShowTab(string index)
    {
        // The toolbox is shown first, so the chosen tab is visible.
        ShowToolbox = true;
        // The parameter is a decimal tab index parsed with the invariant culture.
        Toolbox.SelectedTab = int.Parse(index, System.Globalization.CultureInfo.InvariantCulture);
    }

    [RelayCommand]
    private void ShowReports() => ReportsWindow.Show(_session, Toolbox);

    /// <summary>Opens settings; theme and one-click refresh where they are used.</summary>
    [RelayCommand]
    private async Task OpenSettingsAsync()
    {
        // Language and one-click are captured before the dialog so their changes can be detected
        // afterwards.
        var before = (_settings.Language, _settings.Theme, _settings.OneClickTrading);
        // A cancelled dialog leaves everything as it was.
        if (!await SettingsDialog.ShowAsync(_settings))
        {
            return;
        }

        // After a confirmed dialog the settings are saved and the theme applied in every case.
        _settings.Save();
        App.ApplyTheme(_settings.Theme);
        // The toolbar toggle is notified only when one-click actually changed.
        if (before.OneClickTrading != _settings.OneClickTrading)
        {
            OnPropertyChanged(nameof(OneClickOn));
        }

        // Every chart refreshes its one-click panel and redraws.
        foreach (var chart in Charts)
        {
            chart.RefreshOneClick();
            chart.Invalidate();
        }

        // A language change switches Loc, writes the chart layouts into settings and then calls
        // AppHost.ShowMainWindow.
        if (before.Language != _settings.Language)
        {
            Loc.Use(_settings.Language);
            SaveLayout();
            AppHost.ShowMainWindow();
        }

        Notice = Loc.Get("Settings_Saved");
    }

    [RelayCommand]
    private Task ShowShortcutsAsync()
        => Dialogs.MessageAsync(Loc.Get("Shortcuts"), ShortcutsText());

    [RelayCommand]
    private Task ShowAboutAsync() => Dialogs.AboutAsync();

    [RelayCommand]
    private void Exit()
    {
        // Closes the main window when one exists; without a window the application shuts down
        // directly.
        if (AppHost.Window is { } window) window.Close();
        else AppHost.Shutdown();
    }

    /// <summary>
    /// Built on each call, so the texts follow the current language.
    /// </summary>
    public static string ShortcutsText() => string.Join("\n",
        "F9  —  " + Loc.Get("NewOrder"),
        "Ctrl+M  —  " + Loc.Get("MarketWatch"),
        "Ctrl+T  —  " + Loc.Get("Toolbox"),
        "Ctrl+N  —  " + Loc.Get("Navigator"),
        "Ctrl+F4  —  " + Loc.Get("CloseChart"),
        "Ctrl+Tab / Ctrl+F6  —  " + Loc.Get("NextChart"),
        "Ctrl+F  —  " + Loc.Get("Crosshair"),
        "Ctrl+G  —  " + Loc.Get("ToggleGrid"),
        "Ctrl+B  —  " + Loc.Get("DrawingsList"),
        "F8  —  " + Loc.Get("ChartProperties"),
        "Ctrl+I  —  " + Loc.Get("Indicators"),
        "Ctrl+O  —  " + Loc.Get("Options"),
        "Alt+1 … Alt+5  —  " + Loc.Get("Bars") + " / " + Loc.Get("Candles") + " / " + Loc.Get("Line") + " / " + Loc.Get("HeikinAshi") + " / " + Loc.Get("Area"),
        "Alt+R  —  " + Loc.Get("TileWindows"),
        "Alt+T  —  " + Loc.Get("OneClick"),
        "+ / -  —  " + Loc.Get("ZoomIn") + " / " + Loc.Get("ZoomOut"),
        "Home / End  —  " + Loc.Get("AutoScroll"),
        "Page Up / Page Down  —  " + Loc.Get("ScrollScreen"),
        "F12 / Shift+F12  —  " + Loc.Get("StepBar"),
        "Del  —  " + Loc.Get("DeleteObject"),
        "Backspace  —  " + Loc.Get("DeleteLast"),
        "Ctrl+Z  —  " + Loc.Get("UndoDelete"),
        "Esc  —  " + Loc.Get("Draw_Cursor"),
        "F11  —  " + Loc.Get("FullScreen"));

    public void SaveLayout()
    {
        // Copies the charts' layouts and the active index into settings in memory; disk writes
        // happen through Save or SaveSettings.
        _settings.Charts = Charts.Select(c => c.Layout).ToList();
        // IndexOf gives -1 when the active chart is not in the list, which is stored as 0.
        _settings.ActiveChart = ActiveChart is null ? 0 : Math.Max(0, Charts.IndexOf(ActiveChart));
    }

    /// <summary>Where the server is: the one to start from, and the one the remote session waits for.</summary>
    public ServerProfile Home => _settings.Servers.FirstOrDefault() ?? ServerProfile.Home;

    /// <summary>Pending until the directory was asked, so opening an account waits for the address it is signed in to.</summary>
    public Task ResolveHomeAsync() => _homeResolve ??= ResolveHomeOnceAsync();

    /// <summary>
    /// Runs once through ResolveHomeAsync; every exit leaves the current home as it was, except a
    /// successful lookup.
    /// </summary>
    private async Task ResolveHomeOnceAsync()
    {
        var directory = AppHost.Directory;
        // No directory, or the mock one, means the home stays as configured.
        if (directory == null || AppHost.DirectoryIsMock) return;
        // Bounded: an unreachable directory must not hold the sign-in screen.
        using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(6));
        // A null result, from a timeout or no answer, leaves the home unchanged.
        if (await HomeServer.WithBrokerAsync(directory, _settings.Home, cancel.Token) is not { } result) return;
        var (found, broker) = result;
        // The logo is fetched before the home server is taken, so the next dialog shows it.
        await AppHost.Logos.GetAsync(directory, broker, cancel.Token);
        // The logo fetch has finished by now, so UseHome runs with it in place.
        UseHome(found);
    }

    /// <summary>
    /// Moves the saved accounts and their credentials to the wanted server and starts from
    /// there. Entries already on it are not touched.
    /// </summary>
    public void UseHome(ServerProfile home)
    {
        // MoveAccountsTo rewrites the saved accounts and returns, for each one, the server name it
        // had and its login.
        foreach (var (server, login) in _settings.MoveAccountsTo(home))
        {
            // Entries that were already on the home server keep their credentials where they are.
            if (server == home.Name) continue;
            // Both credentials move with the account.
            var password = PasswordVault.Load(server, login, "passwords.dat");
            // Both credentials are read before anything is written, then copied under the new
            // server name, and only then cleared under the old name.
            var session = PasswordVault.Load(server, login, "sessions.dat");
            PasswordVault.Save(home.Name, login, password, "passwords.dat");
            PasswordVault.Save(home.Name, login, session, "sessions.dat");
            PasswordVault.Save(server, login, null, "passwords.dat");
            PasswordVault.Save(server, login, null, "sessions.dat");
        }
        // The home is stored and ensured in the server list, saved, and the account list is
        // rebuilt.
        _settings.Home = home;
        _settings.EnsureHome(home);
        Settings.Save();
        LoadAccounts();
    }

    /// <summary>
    /// Creates a demo account on the server this app was built for and signs in. The leaving
    /// account's layout is kept and the robots stop first; on error nothing is signed in.
    /// </summary>
    public async Task<DemoSignupResult> DemoSignupAsync(DemoSignupReq request)
    {
        // Key of the account being left, or null when none is signed in.
        var leaving = _session.Server is { } current && _session.Login > 0
            ? SavedAccount.KeyOf(current.Name, _session.Login) : null;
        // The workspace of the account being left is stored under its key, so returning to it
        // restores those charts.
        if (leaving != null) _settings.AccountLayouts[leaving] = CaptureLayout();
        // Robots stop before the sign-up signs into another account.
        await AlgoService.StopAllRobotsAsync();

        // The demo is always created on Home: the first saved server, or ServerProfile.Home when
        // none is saved.
        var server = Home;
        var result = await _session.DemoSignupAsync(server, request);
        // Only a result that carries an account is treated as signed in; otherwise nothing is
        // stored.
        if (result.Account is { } account)
        {
            // AfterSignIn records the new account as last used and applies a stored workspace if
            // one exists for it.
            AfterSignIn(server, account.Login, leaving);
            // As when a sign-in dialog registers an account.
            RememberCredentials(server, account.Login, account.Password);
            // The password returned by the sign-up is remembered with stay-connected on, then
            // settings are saved.
            Settings.Save();
        }
        UpdateStatus();
        return result;
    }

    [RelayCommand]
    private async Task OpenDemoAccountAsync()
    {
        // Blocked while trade requests are in flight.
        if (!await CanLeaveAccountAsync()) return;
        // Waits for the home lookup so the dialog uses the resolved server.
        await ResolveHomeAsync();
        await DemoSignupDialog.ShowAsync(this);
        LoadAccounts();
    }

    /// <summary>
    /// The strong flag wins, then the plain magnet flag gives "Weak"; with neither set the mode is
    /// "Off".
    /// </summary>
    public string MagnetMode => _settings.DrawingMagnetStrong ? "Strong" : _settings.DrawingMagnet ? "Weak" : "Off";

    [RelayCommand]
    private void SetMagnet(string mode)
    {
        // "Weak" and "Strong" turn the magnet on; any other value turns both flags off.
        _settings.DrawingMagnet = mode is "Weak" or "Strong";
        _settings.DrawingMagnetStrong = mode == "Strong";
        OnPropertyChanged(nameof(MagnetOn));
        OnPropertyChanged(nameof(MagnetMode));
        // The notice key is built from the mode, for example "MagnetStrongNotice"; any other value
        // uses "MagnetOffNotice".
        Notice = Loc.Get("Magnet" + (mode is "Weak" or "Strong" ? mode : "Off") + "Notice");
    }

    /// <summary>The Draw submenu: keeping the tool, locking, hiding and removing drawings.</summary>
    public bool KeepDrawingOn => _settings.KeepDrawing;

    [RelayCommand]
    private void ToggleKeepDrawing()
    {
        // Keeping the drawing tool active after a drawing is a global setting.
        _settings.KeepDrawing = !_settings.KeepDrawing;
        OnPropertyChanged(nameof(KeepDrawingOn));
        Notice = Loc.Get(_settings.KeepDrawing ? "KeepDrawingOnNotice" : "KeepDrawingOffNotice");
    }

    public bool DrawingsLockedOn => _settings.DrawingsLocked;

    [RelayCommand]
    private void ToggleLockDrawings()
    {
        // Locking applies to all drawings through the shared setting.
        _settings.DrawingsLocked = !_settings.DrawingsLocked;
        OnPropertyChanged(nameof(DrawingsLockedOn));
        Notice = Loc.Get(_settings.DrawingsLocked ? "LockAllOnNotice" : "LockAllOffNotice");
    }

    public bool DrawingsHiddenOn => _settings.DrawingsHidden;

    [RelayCommand]
    private void ToggleHideDrawings()
    {
        _settings.DrawingsHidden = !_settings.DrawingsHidden;
        OnPropertyChanged(nameof(DrawingsHiddenOn));
        // Charts are redrawn because hidden drawings change what is painted.
        InvalidateCharts();
        Notice = Loc.Get(_settings.DrawingsHidden ? "HideAllOnNotice" : "HideAllOffNotice");
    }

    /// <summary>
    /// Deletes the drawings of the active chart only.
    /// </summary>
    [RelayCommand]
    private void RemoveAllDrawings() => ActiveChart?.DeleteAllDrawings();

    /// <summary>The favourite tools strip above the chart; empty means no strip.</summary>
    public IReadOnlyList<DrawingKind> FavoriteTools =>
        _settings.FavoriteDrawingTools.Select(k => Enum.TryParse<DrawingKind>(k, out var kind) ? (DrawingKind?)kind : null)
            .OfType<DrawingKind>().ToList();

    /// <summary>
    /// Favourites are stored as the enum names as strings.
    /// </summary>
    public bool IsFavoriteTool(DrawingKind kind) => _settings.FavoriteDrawingTools.Contains(kind.ToString());

    public void ToggleFavoriteTool(DrawingKind kind)
    {
        // Remove returns false when the tool is not a favourite; then it is added and the strip is
        // switched on.
        if (!_settings.FavoriteDrawingTools.Remove(kind.ToString()))
        {
            _settings.FavoriteDrawingTools.Add(kind.ToString());
            _settings.ShowFavoriteTools = true;
        }
        // Both the list and the strip visibility are notified, since emptying the list also hides
        // the strip.
        OnPropertyChanged(nameof(FavoriteTools));
        OnPropertyChanged(nameof(ShowFavoriteTools));
    }

    /// <summary>The strip shows only when it holds something; an empty strip is not drawn.</summary>
    public bool ShowFavoriteTools => _settings.ShowFavoriteTools && _settings.FavoriteDrawingTools.Count > 0;

    [RelayCommand]
    private void ToggleFavoritesBar()
    {
        // Flips the flag only; the strip still stays hidden while the favourites list is empty.
        _settings.ShowFavoriteTools = !_settings.ShowFavoriteTools;
        OnPropertyChanged(nameof(ShowFavoriteTools));
    }

    /// <summary>
    /// What the directory now answers for the account's server, when it answers: a moved server
    /// opens as itself from here on, with a notice; the old entry and its credentials follow.
    /// </summary>
    /// <param name="server">The server as saved with the account.</param>
    private async Task<ServerProfile> FollowServerAsync(ServerProfile server)
    {
        // Only servers that came from the directory are looked up, only with a real directory and
        // never in an assist session; in every other case the saved server is used as it is.
        if (!server.FromDirectory || AppHost.Directory is not { } directory || AppHost.DirectoryIsMock
            || _session.IsAssist) return server;
        // The lookup is bounded by FollowWait, three seconds.
        using var cancel = new CancellationTokenSource(FollowWait);
        var followed = await ServerFollow.LookupAsync(directory, server, cancel.Token);
        // A moved server is taken over; a removed or unreachable one is logged and the saved
        // details are used.
        switch (followed.Outcome)
        {
            // The directory's current profile replaces the saved one, together with its accounts
            // and credentials.
            case FollowOutcome.Moved: return TakeFollowedServer(server, followed.Current!);
            case FollowOutcome.Removed:
                // A missing server id is written as "no id" in the journal.
                _session.Log("Network", $"The directory no longer shows {server.Name} ({server.ServerId ?? "no id"}); the saved details stay", JournalLevel.Warn); break;
            case FollowOutcome.Unreachable: _session.Log("Network", "The directory could not be read for " + server.Name + "; the saved details are used", JournalLevel.Info); break;
        }
        // Any other outcome returns the same object, which SignInAsync tests with ReferenceEquals.
        return server;
    }

    private ServerProfile TakeFollowedServer(ServerProfile before, ServerProfile now)
    {
        // FollowServer rewrites the settings and returns the old key and login of each moved
        // account, whose stored sign-in then moves in the password vault.
        foreach (var (oldKey, login) in _settings.FollowServer(before, now))
            MoveSavedSignIn(oldKey, now.Name, login);
        // The journaled id is the new one, otherwise the old one, otherwise "none".
        _session.Log("Network", $"server_updated: {before.Name} ({before.Url}) -> {now.Name} ({now.Url}), id {now.ServerId ?? before.ServerId ?? "none"}", JournalLevel.Info);
        SaveSettings();
        LoadAccounts();
        // The trader is notified only when more than the server id changed.
        if (!ServerFollow.OnlyTheIdIsNew(before, now)) AppHost.Notify(Loc.Get("ServerUpdatedNotice"));
        return now;
    }

    /// <summary>
    /// Moves the stored credentials of one login from the old server name to the new one.
    /// </summary>
    private static void MoveSavedSignIn(string oldServer, string newServer, long login)
        => PasswordVault.Move(oldServer, newServer, login);

    // --- charts ------------------------------------------------------------

    [ObservableProperty] private int _chartGrid = 4;

    /// <summary>
    /// Setting this writes the value back to settings through its change hook.
    /// </summary>
    [ObservableProperty] private bool _showNavigator;

    /// <summary>
    /// Toggling refreshes every chart's one-click panel through its change hook.
    /// </summary>
    [ObservableProperty] private bool _quickTradeShown;

    /// <summary>Which slots of the charts area are shown: all on one, or the first N in a grid.</summary>
    public ObservableCollection<ChartViewModel> VisibleCharts { get; } = new();

    /// <summary>
    /// Six menu entries for grids of 1 to 6 charts.
    /// </summary>
    public ObservableCollection<GridItem> GridItems { get; } = new(
        Enumerable.Range(1, 6).Select(n => new GridItem(n)));

    /// <summary>True when more than one chart shows.</summary>
    public bool TileCharts
    {
        // More than one slot means tiled.
        get => ChartGrid > 1;
        // Turning tiling on goes back to the last grid of at least 2, for example 4; turning it
        // off shows one chart.
        set => SetGrid(value ? Math.Max(2, _lastGrid) : 1);
    }

    /// <summary>The last actual grid shown, for re-showing after "All charts" was off.</summary>
    private int _lastGrid = 4;

    /// <summary>
    /// Restores the window panes and grid from settings and hooks the chart list.
    /// </summary>
    private void InitLayout()
    {
        // The remembered grid is clamped to 2..6 so that turning tiling back on never picks a
        // single slot.
        _lastGrid = Math.Clamp(_settings.ChartGrid, 2, 6);
        ShowNavigator = _settings.ShowNavigator;
        QuickTradeShown = _settings.ShowQuickTrade;
        // Any add or remove in Charts rebuilds the visible set.
        Charts.CollectionChanged += (_, _) => RebuildVisible();
        ChartGrid = Math.Clamp(_settings.ChartGrid, 1, 6);
        // Called by hand because the generated setter does not call the change hook when the value
        // equals the initial 4.
        OnChartGridChanged(ChartGrid);
        // Fills the account list from settings.
        LoadAccounts();
    }

    [RelayCommand]
    private void SetGrid(int count)
    {
        // Grids from 1 to 6 are supported; other values are clamped.
        count = Math.Clamp(count, 1, 6);
        // New slots get charts on instruments not shown yet.
        var used = Charts.Select(c => c.Layout.Symbol).ToHashSet();
        // Candidates are the session's symbols in their order, then a fixed fallback list, without
        // duplicates.
        var pool = _session.SymbolOrder.Select(id => _session.Symbols[id].Name)
            .Concat(["EURUSD", "GBPUSD", "USDJPY", "XAUUSD", "AUDUSD", "USDCAD"]).Distinct().ToList();
        // Charts are added until there are as many as slots; a smaller grid never removes charts,
        // it only hides them.
        while (Charts.Count < count)
        {
            // The first unused candidate is taken, or "EURUSD" when all are used; for example, one
            // EURUSD chart grown to a grid of 3 with no session symbols adds GBPUSD and USDJPY.
            var name = pool.FirstOrDefault(n => !used.Contains(n)) ?? "EURUSD";
            used.Add(name);
            // New charts take the active chart's timeframe, or H1.
            var layout = new ChartLayout { Symbol = name, Timeframe = ActiveChart?.Timeframe.Name ?? "H1" };
            ApplyDefaultTemplate(layout);
            var chart = new ChartViewModel(_session, _settings, layout);
            Charts.Add(chart);
            _ = chart.LoadAsync();
        }
        ChartGrid = count;
        // Rebuilt explicitly, since the grid change hook does not run when the count stays the
        // same.
        RebuildVisible();
    }

    /// <summary>
    /// Set while VisibleCharts is being rebuilt, so a re-entered call returns at once.
    /// </summary>
    private bool _rebuilding;

    /// <summary>The charts on screen: the first N, or the active one alone; the active chart is always among them.</summary>
    private void RebuildVisible()
    {
        // Nothing changes before there is an active chart.
        if (_rebuilding || ActiveChart is null) return;
        _rebuilding = true;
        try
        {
        // A grid larger than the chart list shows all charts.
        var count = Math.Min(ChartGrid, Charts.Count);
        // With one slot only the active chart is shown.
        var shown = count > 1 ? Charts.Take(count).ToList() : new List<ChartViewModel> { ActiveChart };
        // An active chart outside the first N takes the last slot; for example, grid 4 with the
        // sixth chart active shows charts 1, 2, 3 and 6.
        if (!shown.Contains(ActiveChart) && count > 1) shown[^1] = ActiveChart;
        // The collection is refilled only when the order differs, which avoids needless change
        // notices.
        if (!shown.SequenceEqual(VisibleCharts))
        {
            VisibleCharts.Clear();
            foreach (var chart in shown) VisibleCharts.Add(chart);
        }
        }
        finally { _rebuilding = false; }
    }

    [RelayCommand]
    private void ToggleNavigator()
    {
        ShowNavigator = !ShowNavigator;
    }

    [RelayCommand]
    private void ToggleQuickTrade()
    {
        QuickTradeShown = !QuickTradeShown;
    }

    // --- alerts and closes -------------------------------------------------

    private void OnAlertTriggered(PriceAlert alert)
    {
        // Shows a fired alert as a short notice, a journal warning and a toast.
        var symbol = _session.SymbolName(alert.SymbolId);
        // Prices are formatted by the session for the alert's symbol.
        var price = _session.Price(alert.SymbolId, alert.TriggeredPrice);
        var condition = Loc.Get(alert.Condition == AlertCondition.Above ? "Above" : "Below");
        Notice = $"⏰ {symbol} {price}";
        _session.Log("Alert", $"Alert #{alert.Id} fired: {symbol} {alert.PriceKind} {alert.Condition} {_session.Price(alert.SymbolId, alert.Price)}, price {price}", JournalLevel.Warn);
        AlertToast.Show(symbol, Loc.Format("AlertFiredText", symbol, price, condition, _session.Price(alert.SymbolId, alert.Price)));
    }

    /// <summary>
    /// Highest deal id already handled; -1 means no deal list has been seen yet.
    /// </summary>
    private long _lastDealSeen = -1;

    /// <summary>
    /// Called after each sign-in, so the new account's existing history is not announced.
    /// </summary>
    private void ResetDealWatch() => _lastDealSeen = -1;

    /// <summary>Reports server-side closes once: stop loss, take profit, stop-out, and dividends.</summary>
    private void ReportServerCloses()
    {
        // With no deals the watermark stays as it was.
        if (_session.Deals.Count == 0) return;
        var newest = _session.Deals.Max(d => d.Id);
        // The first list seen only sets the watermark, so history loaded at start-up stays silent.
        if (_lastDealSeen < 0) // first sight of the lists: do not speak about old history
        {
            _lastDealSeen = newest;
            return;
        }
        // Deal times are in microseconds, so milliseconds are multiplied by 1000.
        var nowUs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 1000;
        // Only deals newer than the watermark and less than 15 s old (15,000,000 µs) are reported,
        // oldest first; an older new deal is skipped but still moves the watermark below.
        foreach (var deal in _session.Deals.Where(d => d.Id > _lastDealSeen && nowUs - d.TimeUs < 15_000_000).OrderBy(d => d.Id))
        {
            // Every reported deal plays its sound.
            Services.TradeSounds.PlayFor(deal);
            if (deal.Kind == DealKind.Out && deal.Reason is DealReason.Sl or DealReason.Tp or DealReason.StopOut)
            {
                // Reason 0 (manual) was reported by the ticket; the rest were silent.
                Notice = Loc.Format("ClosedBy", Loc.Get("Reason_" + deal.Reason), deal.PositionId,
                    _session.SymbolName(deal.SymbolId), Fixed.Money(deal.Profit, true) + " " + _session.Currency);
                // A stop-out is journaled as an error, stop loss and take profit as warnings.
                _session.Log("Trade", $"Position #{deal.PositionId} closed by reason {deal.Reason}, profit {Fixed.Money(deal.Profit, false)}",
                    deal.Reason == DealReason.StopOut ? JournalLevel.Error : JournalLevel.Warn);
            }
            else if (deal.Kind == DealKind.Dividend)
                Notice = Loc.Format("DividendBooked", deal.PositionId, _session.SymbolName(deal.SymbolId), Fixed.Money(deal.Profit, true) + " " + _session.Currency);
        }
        // The watermark never goes down.
        _lastDealSeen = Math.Max(_lastDealSeen, newest);
    }

    /// <summary>An open: the trade's chart comes up and moves to the deal; tiled charts that
    /// carry the symbol already are shown in place rather than burying them under switches.</summary>
    public void ShowTradeChart(string symbol)
    {
        // An empty symbol does nothing.
        if (symbol.Length == 0) return;
        // A visible chart with the symbol is preferred, then any chart with it.
        var chart = VisibleCharts.FirstOrDefault(c => c.Layout.Symbol == symbol)
            ?? Charts.FirstOrDefault(c => c.Layout.Symbol == symbol);
        // Without one, NewChart creates the chart and makes it active.
        if (chart == null) { NewChart(symbol); chart = ActiveChart; }
        else ActiveChart = chart;
        // The chart scrolls to the latest bars and redraws.
        if (chart != null) { chart.AutoScroll = true; chart.Invalidate(); }
        UpdateTitle();
    }

    public void ShowOnActiveChart(string symbol)
    {
        // Changes the active chart's symbol only when it differs.
        if (ActiveChart is { } chart && chart.Layout.Symbol != symbol)
        {
            chart.SetSymbol(symbol);
            UpdateTitle();
        }
    }

    // --- accounts ----------------------------------------------------------

    public ObservableCollection<AccountRow> Accounts { get; } = new();

    private void LoadAccounts()
    {
        // The list is rebuilt from scratch each time.
        Accounts.Clear();
        // Most recently used first.
        foreach (var account in _settings.Accounts.OrderByDescending(a => a.LastUsedUtc))
        {
            // An account is current only when login and server URL match and the link is online.
            Accounts.Add(new AccountRow(account)
            {
                IsCurrent = account.Login == _session.Login && account.ServerUrl == _session.Server?.Url &&
                            _session.State == LinkState.Online,
            });
        }
    }

    private void RememberAccount()
    {
        // Assist sessions are never stored, and nothing is stored before the server has sent the
        // group.
        if (_session.IsAssist || _session.Server is not { } server || _session.Login == 0 || _session.Group.Length == 0) return;
        // Finds or creates the saved entry, then copies the session's details into it.
        var account = _settings.Remember(server, _session.Login);
        account.Name = _session.AccountName;
        account.Group = _session.Group;
        account.Environment = _session.KitchenEnvironment;
        account.ReadOnly = _session.ReadOnly;
        account.Currency = _session.Currency;
        account.Leverage = _session.Leverage;
        account.LastUsedUtc = DateTime.UtcNow;
        // The list is rebuilt so the order and the current mark follow.
        LoadAccounts();
    }

    [RelayCommand]
    private async Task SwitchAccountAsync(AccountRow? row)
    {
        // Choosing the account already online does nothing.
        if (row == null || (row.IsCurrent && _session.State == LinkState.Online)) return; // this one
        if (!await CanLeaveAccountAsync()) return;
        // Robots stop before the account changes.
        await AlgoService.StopAllRobotsAsync();
        var account = row.Account;
        Notice = Loc.Format("SwitchingTo", account.Login);
        // The saved sign-in is tried first; on failure the dialog opens, prefilled with that
        // account.
        if (await SignInSavedAsync(account.Server, account.Login)) return;
        await SignInWithDialogAsync(account.Server, account.Login);
    }

    [RelayCommand]
    private async Task RemoveAccountAsync(AccountRow? row)
    {
        // Removal always needs confirmation.
        if (row == null || !await Dialogs.ConfirmAsync(Loc.Format("ConfirmRemoveAccount", row.Login)))
        {
            return;
        }

        var server = row.Account.Server;
        // The token is read before the vault is cleared, and only for accounts allowed to keep
        // credentials.
        var token = _settings.SavedCredentialOwner(server, row.Login) is not null
            ? PasswordVault.LoadToken(server.Name, row.Login) : null;
        // The entry, its password and its token are removed locally at once.
        _settings.Accounts.Remove(row.Account);
        PasswordVault.Save(row.Account.ServerName, row.Login, null);
        PasswordVault.SaveToken(row.Account.ServerName, row.Login, null, 0);
        LoadAccounts();
        // The server is asked to end the token within four seconds; if that fails, the token is
        // queued as a pending sign-out.
        if (!string.IsNullOrEmpty(token) && !await TradingSession.EndTokenAsync(server, row.Login, token, false, _session.Device, TimeSpan.FromSeconds(4)))
            // Removal is not sign-out: the server still holds the token, so it is told later.
            PasswordVault.SavePendingSignOut(row.Account.ServerName, row.Login, token, false);
    }

    [RelayCommand]
    private async Task AddAccountAsync()
    {
        // Blocked while requests are in flight; the list is reloaded after the dialog.
        if (!await CanLeaveAccountAsync()) return;
        await AddAccountDialog.ShowAsync(this);
        LoadAccounts();
    }

    private void HookOrderFeatures(TradingSession session)
    {
        session.StopLimitActivated += OnStopLimitActivated;
        session.OrderExpired += OnOrderExpired;
        // A margin-call notice shows the bar, updates its text and plays the "rejected" sound.
        session.MarginCallNoticed += notice =>
        {
            MarginBar.OnNotice(notice);
            UpdateMarginBar();
            Services.TradeSounds.Play(Services.TradeSounds.Sound.Rejected);
        };
        // A second Changed handler next to OnSessionChanged; it only serves the margin bar.
        session.Changed += change =>
        {
            // Margin level changes mean margin changed: observe them, no mandatory server event.
            if ((change & (SessionChange.Account | SessionChange.Metrics)) != 0 && MarginBar.Notice != null)
            {
                // An account update without a margin call tells the bar the call has ended.
                if (change.HasFlag(SessionChange.Account) && !_session.MarginCall) MarginBar.OnMarginCall(false);
                // The margin level, in basis points, and the margin feed the bar's state.
                if (_session.Metrics is { } m) MarginBar.OnMetrics(m.MarginLevelBp, m.Margin);
                UpdateMarginBar();
                // Returning here skips the link check below while a notice is active.
                return;
            }
            // Sign-out or an ended account must not keep the previous account's mark on screen.
            if (change.HasFlag(SessionChange.Link) && _session.Login == 0) { MarginBar.Clear(); UpdateMarginBar(); }
        };
    }

    /// <summary>
    /// Stores each new session token the session reports, under the rules for saved credentials.
    /// </summary>
    private void OnSessionToken(ServerProfile server, long login, string token, long expiresMs)
    {
        // Assist sessions never store tokens.
        if (_session.IsAssist) return;
        if (!_settings.CanKeepSavedCredential(server, login)) return;
        // With no saved owner, staying connected is assumed.
        var stayConnected = _settings.SavedCredentialOwner(server, login)?.StayConnected ?? true;
        // An empty token, or an account not staying connected, clears the saved token.
        PasswordVault.SaveToken(server.Name, login, token.Length == 0 || !stayConnected ? null : token, expiresMs);
    }

    public void RememberCredentials(ServerProfile server, long login, string? password, bool stayConnected = true)
    {
        // The account is remembered even when its credentials may not be kept.
        var account = _settings.Remember(server, login);
        var allowed = _settings.CanKeepSavedCredential(server, login);
        // Staying connected needs both the request and the permission.
        account.StayConnected = stayConnected && allowed;
        // Without permission nothing is written to the vault.
        if (!allowed) return;
        // Not staying connected writes null, which clears the stored password; the session token
        // follows the same rule.
        PasswordVault.Save(server.Name, login, stayConnected ? password : null, "passwords.dat");
        PasswordVault.SaveToken(server.Name, login, stayConnected ? _session.SessionToken : null, _session.SessionTokenExpiresMs);
    }

    /// <summary>
    /// A saved sign-in needs stay-connected on and at least one of the stored session or password.
    /// </summary>
    private bool HasSavedSignIn(SavedAccount account)
        => _settings.SavedCredentialOwner(account.Server, account.Login) is { StayConnected: true }
           && (PasswordVault.Load(account.ServerName, account.Login, "sessions.dat") != null
               || PasswordVault.Load(account.ServerName, account.Login, "passwords.dat") != null);

    /// <summary>
    /// These codes count as connection trouble, not as refusals; the start-up path treats them as
    /// still trying.
    /// </summary>
    public static bool IsConnectionProblem(string? error)
        => error is "unreachable" or "timeout" or "busy" or "quota_connections" or "closed";

    /// <summary>
    /// True only when the saved sign-in succeeded.
    /// </summary>
    private async Task<bool> SignInSavedAsync(ServerProfile server, long login)
        => await SignInSavedOrWhyAsync(server, login) == null;

    /// <summary>Signs in with the saved session or password; null on success, otherwise why not.</summary>
    private async Task<string?> SignInSavedOrWhyAsync(ServerProfile server, long login)
    {
        // "nothing_saved" is returned when the account does not stay connected or has no stored
        // token or password.
        if (_settings.SavedCredentialOwner(server, login) is not { StayConnected: true }) return "nothing_saved";
        var token = PasswordVault.LoadToken(server.Name, login);
        var password = PasswordVault.Load(server.Name, login, "passwords.dat");
        if (token == null && password == null) return "nothing_saved";
        // A token-only account signs in with an empty password, and without retrying.
        return await SignInAsync(server, login, password ?? string.Empty, token, false);
    }

    /// <summary>Empty: nothing to open; null: opened or still trying; otherwise why the sign-in failed.</summary>
    private async Task<string?> OpenLastAccountAsync()
    {
        // An empty string means there is nothing to open: the trader signed out or no last login
        // exists.
        if (_settings.SignedOut || _settings.LastLogin <= 0) return string.Empty;
        // The server comes from the last account, otherwise from the server list by the stored
        // name.
        var server = _settings.LastAccount?.Server ?? _settings.Servers.FirstOrDefault(s => s.Name == _settings.LastServer);
        if (server is null || _settings.SavedCredentialOwner(server, _settings.LastLogin) is not { StayConnected: true })
            return string.Empty;
        var token = PasswordVault.LoadToken(server.Name, _settings.LastLogin);
        var password = PasswordVault.Load(server.Name, _settings.LastLogin, "passwords.dat");
        if (token == null && password == null) return string.Empty;
        // The start-up sign-in keeps trying through connection problems.
        var error = await SignInAsync(server, _settings.LastLogin, password ?? string.Empty, token, true);
        // Connection problems count as still trying and return null; for example, "timeout" gives
        // null while "totp_cancelled" is returned as the reason.
        return error == null || IsConnectionProblem(error) ? null : error;
    }

    public async Task<string?> SignInAsync(ServerProfile server, long login, string password, string? sessionToken = null, bool keepTrying = false)
    {
        // A moved directory server is taken before anything else uses it.
        server = await FollowServerAsync(server);
        // Key of the account being left, or null when none is signed in.
        var leaving = _session.Server is { } current && _session.Login > 0
            ? SavedAccount.KeyOf(current.Name, _session.Login) : null;
        var key = SavedAccount.KeyOf(server.Name, login);
        // The workspace is stored only when switching to a different account.
        if (leaving != null && leaving != key) _settings.AccountLayouts[leaving] = CaptureLayout();
        // A sign-out queued for this same account is sent first, so the old token ends before the
        // new sign-in.
        await SendPendingSignOutsAsync(server.Name, login);
        // The first attempt uses the stored session token if one was given.
        var error = await _session.SignInAsync(server, login, password, sessionToken, keepTrying, null);
        // The server answered with another identity: the directory may know where it went.
        if (error is "cert_mismatch" or "server_mismatch" && server.FromDirectory)
        {
            // On a certificate or server mismatch the directory is asked again; the sign-in is
            // repeated only if a different profile object comes back.
            var followed = await FollowServerAsync(server);
            if (!ReferenceEquals(followed, server))
            {
                server = followed;
                await SendPendingSignOutsAsync(server.Name, login);
                error = await _session.SignInAsync(server, login, password, sessionToken, keepTrying, null);
            }
        }
        // Two-factor prompts repeat until a code is accepted or the prompt is cancelled; a
        // token-only sign-in has no password and cannot ask.
        while (error is "totp_required" or "totp_wrong" && password.Length > 0)
        {
            // After a wrong code the dialog shows the "wrong code" text.
            var code = await TotpDialog.AskAsync(login, server.Name, error == "totp_wrong" ? Loc.Get("Login_totp_wrong") : null);
            if (code == null)
            {
                error = "totp_cancelled";
                break;
            }
            // The retry sends the password and code without the token.
            error = await _session.SignInAsync(server, login, password, null, keepTrying, code);
        }
        // Success, or a connection problem while keeping trying, both count as signed in for the
        // local bookkeeping.
        if (error == null || keepTrying && IsConnectionProblem(error)) AfterSignIn(server, login, leaving);
        UpdateStatus();
        return error;
    }

    private void AfterSignIn(ServerProfile server, long login, string? leaving)
    {
        var key = SavedAccount.KeyOf(server.Name, login);
        // Marks which account the settings belong to from now on.
        _settings.CurrentAccountKey = key;
        foreach (var chart in Charts)
        {
            // Each chart's one-click volume is reset to the default volume.
            chart.OneClickVolume = Fixed.Lots(_settings.DefaultVolume);
            chart.RefreshOneClick();
        }
        OnPropertyChanged(nameof(OneClickOn));
        // A different account brings back its own stored workspace, if one exists.
        if (leaving != key && _settings.AccountLayouts.TryGetValue(key, out var layout)) ApplyLayout(layout);
        // The account becomes the most recent one and the last account, and the signed-out mark is
        // removed before saving.
        _settings.Remember(server, login).LastUsedUtc = DateTime.UtcNow;
        _settings.LastServer = server.Name;
        _settings.LastLogin = login;
        _settings.SignedOut = false;
        SaveSettings();
        // The new account's existing deals are not announced as closes.
        ResetDealWatch();
        MarketWatch.OnSymbols();
        // Any remaining queued sign-outs are sent in the background.
        _ = SendPendingSignOutsAsync();
    }

    public async Task SignInFromSavedOrAskAsync()
    {
        // Starting is cleared even when the start-up path throws, so the banner shows again.
        try { await OpenOnStartAsync(); }
        finally { Starting = false; }
    }

    private async Task OpenOnStartAsync()
    {
        // Queued sign-outs are sent in the background while start-up goes on.
        _ = SendPendingSignOutsAsync();
        // HasSavedSignIn is the test RecoverLastAccount uses; a recovered last account is
        // journaled and saved.
        if (_settings.RecoverLastAccount(HasSavedSignIn))
        {
            _session.Log("App", $"The last account ({_settings.LastServer} {_settings.LastLogin}) was found again after the earlier settings loss", JournalLevel.Info);
            SaveSettings();
        }
        // The home lookup starts here but is awaited only when there is no last account or the
        // last account's server is the home server.
        var homeResolve = ResolveHomeAsync();
        if (_settings.LastAccount is not { } last || HomeServer.Is(last.Server, Home)) await homeResolve;
        // With no saved account and no last login, start-up opens the demo sign-up dialog.
        if (_settings.Accounts.Count == 0 && _settings.LastLogin == 0)
        {
            await DemoSignupDialog.ShowAsync(this);
            return;
        }
        var error = await OpenLastAccountAsync();
        // Null means opened or still trying.
        if (error == null) return;
        var server = _settings.LastAccount?.Server ?? _settings.Servers.FirstOrDefault(s => s.Name == _settings.LastServer);
        // Otherwise the dialog opens prefilled; an empty reason shows no error message.
        await SignInWithDialogAsync(server, _settings.LastLogin > 0 ? _settings.LastLogin : null,
            error.Length > 0 ? Loc.LoginError(error) : null);
    }

    [RelayCommand]
    public Task SignInDialogAsync() => SignInWithDialogAsync(null, null);

    public async Task SignInWithDialogAsync(ServerProfile? server, long? login, string? firstError = null)
    {
        // The loop runs until a sign-in succeeds or the dialog is cancelled.
        if (!await CanLeaveAccountAsync()) return;
        var error = firstError;
        while (true)
        {
            // A null form means the dialog was cancelled.
            var form = await LoginDialog.ShowAsync(_settings, error, server, login);
            if (form == null) return;
            // A saved account is opened with its stored credentials instead of a typed password.
            if (form.Saved)
            {
                Notice = Loc.Format("SwitchingTo", form.Login);
                error = await SignInSavedOrWhyAsync(form.Server, form.Login);
                if (error == null)
                {
                    Settings.Save();
                    return;
                }
                server = form.Server;
                login = form.Login;
                // The failure is turned into text and shown when the dialog opens again.
                error = error == "nothing_saved" ? Loc.Get("Login_nothing_saved") : Loc.LoginError(error);
            }
            else
            {
                // Typed credentials sign in once, without retrying.
                error = await SignInAsync(form.Server, form.Login, form.Password, null, false);
                if (error == null)
                {
                    // Without "remember", a null password and stay-connected off clear what was
                    // stored.
                    RememberCredentials(form.Server, form.Login, form.Remember ? form.Password : null, form.Remember);
                    Settings.Save();
                    return;
                }
                error = Loc.LoginError(error);
            }
        }
    }

    /// <summary>An account with requests in flight must not be left.</summary>
    public async Task<bool> CanLeaveAccountAsync()
    {
        // Any request in flight blocks leaving, with a message.
        if (_session.Requests.Count == 0) return true;
        await Dialogs.MessageAsync(Loc.Get("SwitchAccount"), Loc.Get("SwitchBusy"));
        return false;
    }

    [RelayCommand]
    private Task SignOutAsync() => SignOutCoreAsync(false);

    [RelayCommand]
    private Task SignOutAllDevicesAsync() => SignOutCoreAsync(true);

    private async Task SignOutCoreAsync(bool allDevices)
    {
        // Leaving needs no requests in flight.
        if (!await CanLeaveAccountAsync()) return;
        (ServerProfile Server, long Login)? account = _session.Server is { } server && _session.Login > 0
            ? (server, _session.Login) : null;
        // Confirmation is asked only when an account is signed in.
        if (account is { } shown && !await Dialogs.ConfirmAsync(
                Loc.Format(allDevices ? "ConfirmSignOutAll" : "ConfirmSignOut", shown.Login, shown.Server.Name),
                Loc.Get(allDevices ? "SignOutAll" : "SignOut")))
            return;
        // Robots stop before sign-out.
        await AlgoService.StopAllRobotsAsync();
        // The token comes from the live session, otherwise from the vault; it is null when the
        // account may not keep credentials.
        var token = account is { } kept && _settings.CanKeepSavedCredential(kept.Server, kept.Login)
            ? (_session.HasSessionToken ? _session.SessionToken : PasswordVault.LoadToken(kept.Server.Name, kept.Login))
            : null;
        // Asks the server to end this session, or every session when allDevices is set, within
        // four seconds.
        var answer = await _session.SignOutEverywhereAsync(allDevices, SignOutAnswerTimeout);
        // An unknown or ended session counts as signed out on the server.
        var reached = answer is { Ok: true } || answer?.Error is "invalid_session" or "session_ended";
        // Local credentials are cleared whether or not the server was reached.
        if (account is { } ended)
        {
            PasswordVault.Save(ended.Server.Name, ended.Login, null, "passwords.dat");
            PasswordVault.SaveToken(ended.Server.Name, ended.Login, null, 0);
            // An unreached server gets the token queued for later; a reached one clears any queued
            // entry.
            PasswordVault.SavePendingSignOut(ended.Server.Name, ended.Login, reached ? null : token, allDevices);
            if (!reached)
                _session.Log("App", !string.IsNullOrEmpty(token)
                    ? "Signed out on this computer; the server is told at the next connection"
                    : "Signed out on this computer only", JournalLevel.Warn);
        }
        // The signed-out mark stops OpenLastAccountAsync from opening the account at the next
        // start.
        _settings.SignedOut = true;
        Settings.Save();
        UpdateStatus();
        // The notice says whether the server was reached, and whether a token remains to be sent
        // later.
        if (account is { } done)
            Notice = !reached
                ? Loc.Get(!string.IsNullOrEmpty(token) ? "SignedOutLocalOnly" : "SignedOutLocalOnlyNoToken")
                : Loc.Format(allDevices ? "SignedOutAllDone" : "SignedOutErased", done.Login);
    }

    /// <summary>Bounded: a long directory answer must not hold the sign-in or a switch.</summary>
    private static readonly TimeSpan FollowWait = TimeSpan.FromSeconds(3);

    /// <summary>
    /// Time allowed for the server's sign-out answer.
    /// </summary>
    public static readonly TimeSpan SignOutAnswerTimeout = TimeSpan.FromSeconds(4);

    /// <summary>Sends the sign-outs made offline; one run at a time.</summary>
    public async Task SendPendingSignOutsAsync()
    {
        // Exchange returns the old value, so 1 means a run is already active and this call
        // returns.
        if (Interlocked.Exchange(ref _sendingSignOuts, 1) == 1) return;
        // The flag is cleared in finally even when sending throws; the filtered overload called
        // from SignInAsync does not use this flag.
        try { await SendPendingSignOutsAsync(null, 0); }
        finally { Interlocked.Exchange(ref _sendingSignOuts, 0); }
    }

    /// <summary>Sends the queued sign-outs: all of them, or only the one for this server and login.</summary>
    private async Task SendPendingSignOutsAsync(string? onlyServer, long onlyLogin)
    {
        // Walks every queued sign-out in the vault, or only the one matching the filter.
        foreach (var (serverName, login, token, all) in PasswordVault.PendingSignOuts())
        {
            // With a filter, only the matching server and login are sent.
            if (onlyServer != null && (serverName != onlyServer || login != onlyLogin)) continue;
            // The server comes from the saved account, otherwise from the server list by name.
            var saved = _settings.Accounts.FirstOrDefault(a => a.ServerName == serverName && a.Login == login);
            var server = saved?.Server ?? _settings.Servers.FirstOrDefault(s => s.Name == serverName);
            // No known server, or the login may not keep credentials: the sign-out stays queued.
            if (server is null || !_settings.CanKeepSavedCredential(server, login))
                continue;
            // Each attempt waits up to six seconds; success clears the queue entry and is
            // journaled, failure leaves it for the next run.
            if (await TradingSession.EndTokenAsync(server, login, token, all, _session.Device, TimeSpan.FromSeconds(6)))
            { PasswordVault.SavePendingSignOut(serverName, login, null, all); _session.Log("App", $"The sign-out of {login} made offline reached {serverName}", JournalLevel.Info); }
        }
    }

    private void OnSessionEnded(ServerProfile server, long login, string reason)
    {
        // The server ended the session, so the stored password and token are cleared.
        PasswordVault.Save(server.Name, login, null);
        PasswordVault.SaveToken(server.Name, login, null, 0);
        // If it was the last account, it is marked signed out so start-up does not reopen it.
        if (_settings.LastServer == server.Name && _settings.LastLogin == login) { _settings.SignedOut = true; Settings.Save(); }
        Notice = Loc.Format("SessionEndedHere", login);
        UpdateStatus();
    }

    [RelayCommand]
    private void ReconnectNow() => _session.ReconnectNow();

    // --- trading -----------------------------------------------------------

    [RelayCommand]
    public void OpenTicket(string? symbolName)
    {
        // The symbol falls back to the market watch selection, then the active chart.
        symbolName ??= MarketWatch.Selected?.Name ?? ActiveChart?.Layout.Symbol;
        // Only one ticket exists; an open one takes the new symbol, when there is one, and comes
        // to the front.
        if (_ticket is { } open)
        {
            open.ViewModel.SymbolName = symbolName ?? open.ViewModel.SymbolName;
            open.Activate();
            return;
        }
        var viewModel = new OrderTicketViewModel(_session, _settings, symbolName);
        _ticket = new OrderTicketWindow { DataContext = viewModel };
        // Right-to-left languages mirror the ticket.
        _ticket.FlowDirection = Loc.IsRtl
            ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
        // Closing the window frees the slot, so the next call builds a new ticket.
        _ticket.Closed += (_, _) => _ticket = null;
        // The main window becomes the owner when it exists.
        if (AppHost.Window is { } owner) { _ticket.Owner = owner; _ticket.Show(); }
        else _ticket.Show();
    }

    /// <summary>The open ticket, if any, so other features can set it up (pending from chart).</summary>
    public OrderTicketWindow? Ticket => _ticket;

    /// <summary>Opens the ticket on a symbol in pending mode with the clicked chart price.</summary>
    public void OpenPendingTicket(string symbol, OrderType type, string price)
    {
        // OpenTicket may reuse an open ticket; the pending preset is applied to whichever ticket
        // is open.
        OpenTicket(symbol);
        _ticket?.ViewModel.PresetPending(type, price);
    }

    [RelayCommand]
    private async Task ToggleOneClickAsync()
    {
        // Turning one-click on needs confirmation; turning it off does not.
        if (!_settings.OneClickTrading)
        {
            if (!await Dialogs.ConfirmAsync(Loc.Get("OneClickWarning"), Loc.Get("OneClick")))
            {
                // A declined dialog raises the notice anyway, so the toggle rereads the unchanged
                // value.
                OnPropertyChanged(nameof(OneClickOn));
                return;
            }

            _settings.OneClickTrading = true;
        }
        else
        {
            _settings.OneClickTrading = false;
        }

        // The setting is saved and every chart redraws its one-click panel.
        _settings.Save();
        OnPropertyChanged(nameof(OneClickOn));
        foreach (var chart in Charts)
        {
            chart.RefreshOneClick();
            chart.Invalidate();
        }
    }

    /// <summary>Context menu: a price alert above or below the current bid.</summary>
    public async Task CreateAlertAsync(SymbolInfo symbol, long price)
    {
        // With no quote, the clicked price stands in for the bid, which gives Above.
        var bid = _session.Quotes.TryGetValue(symbol.Id, out var quote) ? quote.Bid : price;
        // For example, with a bid of 11000 a click at 11050 gives Above and a click at 10950 gives
        // Below.
        var condition = price >= bid ? AlertCondition.Above : AlertCondition.Below;
        // The alert is set on the bid with an empty comment; null means accepted.
        var error = await _session.SetAlertAsync(symbol.Id, AlertPrice.Bid, condition, price, string.Empty);
        Notice = error == null
            ? $"{Loc.Get("NewAlert")}: {symbol.Name} {Fixed.Price(price, symbol.Digits)}"
            : Loc.Reject(error);
    }

    // --- charts ------------------------------------------------------------

    [RelayCommand]
    public void NewChart(string? symbol)
    {
        // The symbol falls back to the market watch selection, then the active chart, then
        // "EURUSD"; the timeframe follows the active chart, or H1.
        var layout = new ChartLayout
        {
            Symbol = symbol ?? MarketWatch.Selected?.Name ?? ActiveChart?.Layout.Symbol ?? "EURUSD",
            Timeframe = ActiveChart?.Timeframe.Name ?? "H1",
        };
        // The default template shapes the layout before the chart is built.
        ApplyDefaultTemplate(layout);
        var chart = new ChartViewModel(_session, _settings, layout);
        // Adding rebuilds the visible charts; activating puts the new chart on screen before its
        // history loads.
        Charts.Add(chart);
        ActiveChart = chart;
        _ = chart.LoadAsync();
    }

    [RelayCommand]
    private void OpenAlgoStudio() => AlgoStudioWindow.ShowStudio();

    [RelayCommand]
    private void CloseChart(ChartViewModel? chart)
    {
        chart ??= ActiveChart;
        // The last chart cannot be closed; a notice says so.
        if (chart != null && Charts.Count <= 1)
        {
            Notice = Loc.Get("LastChartStays");
        }

        if (chart == null || Charts.Count <= 1)
        {
            return;
        }

        // The index is read before removal, so the neighbour takes its place.
        var index = Charts.IndexOf(chart);
        // The chart's algos are released before it leaves the collection.
        chart.DisposeAlgos();
        Charts.Remove(chart);
        // For example, closing the third of three charts activates the new last one, and closing
        // the first activates the new first.
        ActiveChart = Charts[Math.Clamp(index, 0, Charts.Count - 1)];
    }

    [RelayCommand]
    private void NextChart()
    {
        if (Charts.Count == 0)
        {
            return;
        }

        // Moves to the next chart and wraps around; for example, with three charts the third is
        // followed by the first.
        var index = (ActiveChart is null ? 0 : Charts.IndexOf(ActiveChart) + 1) % Charts.Count;
        ActiveChart = Charts[index];
    }

    [RelayCommand]
    private void ActivateChart(ChartViewModel? chart)
    {
        if (chart != null)
        {
            ActiveChart = chart;
        }
    }

    [RelayCommand]
    private void SetTimeframe(string name)
    {
        // After the change the menu marks and title follow.
        ActiveChart?.SetTimeframe(name);
        SyncTimeframes();
        UpdateTitle();
    }

    [RelayCommand]
    private void SetStyle(string style)
    {
        // The style name must match a ChartStyle member; Enum.Parse throws otherwise.
        ActiveChart?.SetStyle(Enum.Parse<ChartStyle>(style));
    }

    [RelayCommand]
    private void ToggleDataWindow()
    {
        DataWindow.Toggle(this);
    }

    [RelayCommand]
    private void ShowDepth()
    {
        DepthWindow.Show(ActiveChart);
    }

    [RelayCommand]
    private void ToggleCrosshair()
    {
        if (ActiveChart is { } c)
        {
            c.Crosshair = !c.Crosshair;
        }
    }

    [RelayCommand]
    private void Zoom(string direction)
    {
        // "in" zooms by 1.25 and anything else by 0.8, which undoes one zoom-in step.
        ActiveChart?.Zoom(direction == "in" ? 1.25 : 0.8);
    }

    [RelayCommand]
    private void SetTool(string? tool)
    {
        if (ActiveChart is { } c)
        {
            // An empty name clears the drawing tool; other names must match a DrawingKind member.
            c.Tool = string.IsNullOrEmpty(tool) ? null : Enum.Parse<DrawingKind>(tool);
        }
    }

    [RelayCommand]
    private void ChartSymbolFromWatch(SymbolRow? row)
    {
        // A null row does nothing; otherwise the active chart takes the row's symbol and the title
        // follows.
        if (row != null)
        {
            if (ActiveChart is { } c)
            {
                c.SetSymbol(row.Name);
                UpdateTitle();
            }
        }
    }

    // --- property change hooks ---------------------------------------------

    partial void OnActiveChartChanged(ChartViewModel? oldValue, ChartViewModel? newValue)
    {
        // The old chart loses the active mark and its property hook.
        if (oldValue != null)
        {
            oldValue.IsActive = false;
            oldValue.PropertyChanged -= OnActiveChartPropertyChanged;
        }
        if (newValue != null)
        {
            // The new chart gets both, so title and timeframe changes reach the menu and title.
            newValue.IsActive = true;
            newValue.PropertyChanged += OnActiveChartPropertyChanged;
        }
        SyncTimeframes();
        UpdateTitle();
        // The visible set is rebuilt so the new active chart is on screen.
        RebuildVisible();
    }

    /// <summary>
    /// Pane visibility is written straight into settings.
    /// </summary>
    partial void OnShowMarketWatchChanged(bool value) => _settings.ShowMarketWatch = value;

    partial void OnShowToolboxChanged(bool value) => _settings.ShowToolbox = value;

    /// <summary>
    /// Any change of the notice, even clearing it, starts a new eight-second window.
    /// </summary>
    partial void OnNoticeChanged(string value) => _noticeUntil = DateTime.UtcNow.AddSeconds(8);

    /// <summary>
    /// BannerShown follows the banner text.
    /// </summary>
    partial void OnBannerTextChanged(string value) => OnPropertyChanged(nameof(BannerShown));

    partial void OnChartGridChanged(int value)
    {
        // Grid sizes above 1 are remembered for turning tiling back on, and the menu marks follow.
        _settings.ChartGrid = value;
        if (value > 1) _lastGrid = value;
        foreach (var item in GridItems) item.IsSelected = item.Count == value;
        OnPropertyChanged(nameof(TileCharts));
        // The visible set follows the new grid.
        RebuildVisible();
    }

    partial void OnShowNavigatorChanged(bool value) => _settings.ShowNavigator = value;

    partial void OnQuickTradeShownChanged(bool value)
    {
        // The setting is stored and every chart redraws its one-click panel.
        _settings.ShowQuickTrade = value;
        foreach (var chart in Charts)
        {
            chart.RefreshOneClick();
            chart.Invalidate();
        }
    }

    /// <summary>
    /// MarginBarShown follows the bar text.
    /// </summary>
    partial void OnMarginBarTextChanged(string value) => OnPropertyChanged(nameof(MarginBarShown));

    partial void OnIsReadOnlyChanged(bool value)
    {
        // Charts redraw for the new read-only state.
        foreach (var chart in Charts)
        {
            chart.OnLink();
            chart.Invalidate();
        }
        // The toolbox, the ticket and the title follow the same flag.
        Toolbox.ReadOnly = value;
        _ticket?.ViewModel.OnQuotes();
        UpdateTitle();
    }
}
