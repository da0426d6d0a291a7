using System.Globalization;
using System.Net.WebSockets;
using System.Text.Json;
using BelraTor.Contracts.Client.V1;

namespace BelraTor.Trader.Core;

/// <summary>
/// One session with one kitchen: the socket, the sign-in, the reconnect loop and everything received.
/// The host calls from its UI thread; this type marshals the socket callbacks there and raises
/// <see cref="Changed"/>.
/// </summary>
public sealed class TradingSession
{
    private const int MaxJournal = 2000;
    /// <summary>Timeout for ordinary request/response calls.</summary>
    private static readonly TimeSpan AnswerTimeout = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Applies to every session at once, because it is static.
    /// </summary>
    public static TimeSpan TradeHistoryTimeout { get; set; } = TimeSpan.FromSeconds(10);

    private readonly IUiDispatcher _ui;
    private readonly MarketReceiptStore? _marketReceipts;
    private readonly string _device;
    private KitchenConnection? _connection;
    /// <summary>
    /// Every connection's callbacks carry the generation they were opened under, and a callback
    /// whose generation no longer matches is dropped. Anything that abandons a connection
    /// (sign-out, refusal, a server mismatch, a fresh open) bumps this first, so that connection's
    /// late frames or close can no longer change state.
    /// </summary>
    private int _generation;            // bumped on connect/sign out; stale callbacks are ignored
    private int _reconnectAttempt;
    private bool _signedIn;             // a sign-in was accepted before: reconnects use the token
    private System.Threading.Timer? _timer;
    private string _password = string.Empty;     // never persisted by this type
    private string _sessionToken = string.Empty; // never persisted by this type
    private bool _awaitingInitialQuotes;
    private QuoteBatch? _lastLiveQuoteBatch;
    private long _lastQuoteEnvelopeUs;
    private bool _keepTrying;
    private long _serverOffsetUs;
    private long _intentClockUs;
    private long _intentClockTicks;
    private bool _supportsMarketIntent;
    private bool _assistMode;
    private string _assistTicket = string.Empty;
    private TaskCompletionSource<string?>? _firstSignIn;
    private DemoSignupReq? _pendingSignup;
    private TaskCompletionSource<DemoSignupResp>? _signupAnswer;
    public string KitchenEnvironment { get; private set; } = string.Empty;
    public string ServerNameReported { get; private set; } = string.Empty;
    public string StateDetail { get; private set; } = string.Empty;
    private TaskCompletionSource<SignOutResp?>? _signOutAnswer;
    private string _signOutMsgId = string.Empty;
    private long _authSentTicks;
    private long _qaHoldUntil;        // while in the future, a drop keeps backing off instead of reconnecting
    private long _lastFrameTicks;
    private int _pingCounter;
    public const string SessionEndedCode = "session_ended";
    public const string ReadOnlyCode = "read_only";
    /// <summary>Raised on the UI thread when THIS device's own token was ended elsewhere (session
    /// control -&gt; sign out everywhere, or per-device end): the host clears that login's
    /// saved token and prompts for the password. The session itself stays Rejected until
    /// the user signs in again.</summary>
    public event Action<ServerProfile, long, string>? SessionEnded;
    private void OnEndedElsewhere(string reason)
    {
        Log("Network", _assistMode ? $"The manager session ended ({reason})"
            : $"This session was ended ({reason}); sign in again with the password", JournalLevel.Warning);
        // The token, password and ticket are cleared before anything is raised, so no handler can
        // resume with them.
        _sessionToken = string.Empty;
        _password = string.Empty;
        _assistTicket = string.Empty;
        _keepTrying = false;
        var server = Server;
        if (server != null && !_assistMode)
            SessionTokenChanged?.Invoke(server, Login, string.Empty, 0);
        // Rejected is set before the socket is dropped. OnClosed then returns early and does not
        // schedule a reconnect.
        SetState(LinkState.Rejected, SessionEndedCode);
        // ToList takes a copy, because entries are removed inside the loop.
        foreach (var r in Requests.Values.ToList())
        {
            Requests.Remove(r.Key);
            r.Completion.TrySetResult(OrderOutcome.Failed(SessionEndedCode));
        }
        Raise(SessionChange.Requests);
        _generation++;
        var connection = _connection;
        _connection = null;
        _ = connection?.DisposeAsync();
        // A sign-in still being awaited completes with session_ended rather than hanging.
        _firstSignIn?.TrySetResult(SessionEndedCode);
        _firstSignIn = null;
        if (_assistMode)
        {
            AssistEnded?.Invoke(reason);
        }
        else if (server != null)
        {
            SessionEnded?.Invoke(server, Login, reason);
        }
    }

    public TradingSession(IUiDispatcher ui, string device, MarketReceiptStore? marketReceipts = null)
    {
        _marketReceipts = marketReceipts;
        _ui = ui;
        _device = device;
    }

    public event Action<SessionChange>? Changed;

    // ---- connection ----------------------------------------------------
    public ServerProfile? Server { get; private set; }
    public string Device => _device;
    /// <summary>QA only: retarget the connection at another endpoint before <see cref="SignInAsync"/>.</summary>
    internal void QaUseServer(ServerProfile server, long? login = null)
    {
        Server = server;
        if (login.HasValue) Login = login.Value;
    }
    public long Login { get; private set; }
    public LinkState State { get; private set; }
    public int ReconnectAttempt => _reconnectAttempt;
    /// <summary>Round trip of the last heartbeat in milliseconds, if one was answered.</summary>
    public int? LatencyMs { get; private set; }
    public int ConnectionGeneration => _generation;

    /// <summary>
    /// A symbol with no reported market status counts as tradable.
    /// </summary>
    public bool CanTrade(int symbolId) => !Market.TryGetValue(symbolId, out var m) || m.Tradable;

    /// <summary>The status when the market of <paramref name="symbolId"/> is closed, or null when tradable
    /// (or not reported yet).</summary>
    public MarketStatus? Closed(int symbolId) =>
        Market.TryGetValue(symbolId, out var m) && !m.Tradable ? m : null;

    /// <summary>Raised when the healing gate holds an order; the argument is the order's dealer status
    /// once the lookup confirms it (pending, rejected or cancelled).</summary>
    public event Action<DealerRequest>? DealerChanged;

    // ---- account -------------------------------------------------------
    public string AccountName { get; private set; } = string.Empty;
    public string Group { get; private set; } = string.Empty;
    public string Currency { get; private set; } = "USD";
    public int Leverage { get; private set; }
    public long Balance { get; private set; }
    public long Credit { get; private set; }
    public int MarginCallLevel { get; private set; }
    public int StopOutLevel { get; private set; }
    public bool MarginCall { get; private set; }
    public AccountMetrics? Metrics { get; private set; }
    public Dictionary<long, Position> Positions { get; } = new();
    public Dictionary<long, PendingOrder> Orders { get; } = new();
    public List<Deal> Deals { get; } = new();
    public List<ClosedOrder> ClosedOrders { get; } = new();
    public List<PriceAlert> Alerts { get; } = new();
    public Dictionary<string, PendingRequest> Requests { get; } = new();
    public DealerBook Dealer { get; } = new();
    public List<JournalEntry> Journal { get; } = new();

    /// <summary>Greatest event sequence applied.</summary>
    public long LastSeq { get; private set; }

    /// <summary>Current time in the server's microsecond clock: local clock adjusted by the measured offset.</summary>
    public long ServerNowUs => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 1000 + _serverOffsetUs;

    /// <summary>True when the kitchen reports a demo environment or, when it reports none, when the
    /// group name starts with <c>Demo</c>.</summary>
    public bool IsDemoAccount =>
        KitchenEnvironment.Length > 0
            ? string.Equals(KitchenEnvironment, "DEMO", StringComparison.OrdinalIgnoreCase)
            : Group.StartsWith("Demo", StringComparison.OrdinalIgnoreCase);
    public bool KeepTrying => _keepTrying;

    /// <summary>The joined view one calculation serves balance, equity, margins and PnL every consumer.</summary>
    public TradeCalc Calc => new(Symbols, Quotes, Currency, Leverage);

    // ---- symbols and quotes ---------------------------------------------
    public Dictionary<int, SymbolInfo> Symbols { get; } = new();
    public List<int> SymbolOrder { get; } = new();
    public Dictionary<int, Quote> Quotes { get; } = new();
    public Dictionary<int, long> QuoteTicks { get; } = new();   // local monotonic arrival time
    public Dictionary<int, int> Direction { get; } = new();     // +1 up, -1 down, 0 first quote
    public Dictionary<int, MarketStatus> Market { get; } = new();

    // ---- pending streams -------------------------------------------------
    /// <summary>Retrieved-bar queries keyed by the request's ClientMsgId, with the monotonic
    /// instant each one is abandoned at so a lost answer never leaks an entry or a task.</summary>
    private readonly Dictionary<string, (TaskCompletionSource<IReadOnlyList<Bar>?> Answer, long Expires)>
        _history = new();
    /// <summary>Queries not yet sent; drained at the configured rate so opening or catching up with
    /// many lazily loaded charts cannot burst and trip the kitchen's per-session limiter.</summary>
    private readonly Queue<(Envelope Message, TaskCompletionSource<IReadOnlyList<Bar>?> Answer)>
        _historyQueue = new();
    /// <summary>Raised when the kitchen reports a change to chart history it already sent.</summary>
    public event Action<HistoryChanged>? ChartHistoryChanged;
    /// <summary>
    /// The bucket starts full, so the first eight chart loads go out without delay.
    /// </summary>
    private double _historyTokens = 8.0;
    private long _historyRefillTicks = Environment.TickCount64;
    private readonly Dictionary<string, TaskCompletionSource<string?>> _alertRequests = new();
    private void FailHistory()
    {
        // Every waiter completes with null or "offline" rather than faulting, so callers need no
        // exception handling for a lost link.
        foreach (var (answer, _) in _history.Values) answer.TrySetResult(null);
        _history.Clear();
        while (_historyQueue.Count > 0) _historyQueue.Dequeue().Answer.TrySetResult(null);
        foreach (var request in _alertRequests.Values) request.TrySetResult("offline");
        _alertRequests.Clear();
        foreach (var request in _tradeHistory.Values)
            request.TrySetResult(new TradeHistoryAnswer(null, "offline"));
        _tradeHistory.Clear();
        foreach (var request in _riskSizes.Values)
            request.TrySetResult(new RiskSizeResp { Error = "offline" });
        _riskSizes.Clear();
    }

    public bool SupportsRiskSizing { get; private set; }

    public async Task<RiskSizeResp> RiskSizeAsync(RiskSizeReq request)
    {
        var connection = _connection;
        if (State != LinkState.Online || connection is null || !SupportsRiskSizing)
            return new RiskSizeResp { Error = "unavailable" };
        // If the generation, login, group or currency changes during the wait, the answer is
        // discarded as context_changed. Any reconnect in between bumps the generation, so it
        // counts as a change too.
        var context = (ConnectionGeneration, Login, Group, Currency);
        var id = Ids.New();
        var answer = new TaskCompletionSource<RiskSizeResp>(TaskCreationOptions.RunContinuationsAsynchronously);
        _riskSizes.Add(id, answer);
        try
        {
            if (!connection.Send(new Envelope { ClientMsgId = id, RiskSizeReq = request.Clone() }))
                return new RiskSizeResp { Error = "offline" };
            var reply = await answer.Task.WaitAsync(AnswerTimeout);
            return State == LinkState.Online && context == (ConnectionGeneration, Login, Group, Currency) ? reply : new RiskSizeResp { Error = "context_changed" };
        }
        catch (TimeoutException)
        {
            return new RiskSizeResp { Error = "timeout" };
        }
        finally
        {
            // The entry is removed however the wait ends, so a late answer finds nothing and is
            // ignored.
            _riskSizes.Remove(id);
        }
    }

    /// <summary>Trade history requests, with their own limiter: a burst of 6, refilled at 2 per second.</summary>
    private readonly Dictionary<string, TaskCompletionSource<TradeHistoryAnswer>> _tradeHistory = new();
    private double _tradeHistoryTokens = 6;
    private long _tradeHistoryRefill = Environment.TickCount64;

    public async Task<TradeHistoryAnswer> TradeHistoryAsync(TradeHistoryReq request)
    {
        for (var attempt = 0; ; attempt++)
        {
            var now = Environment.TickCount64;
            // Token bucket: 2 tokens per second, at most 6. For example, 0.4 tokens after a refill
            // wait ceil(0.6 × 500) = 300 ms for the next whole token.
            _tradeHistoryTokens = Math.Min(6, _tradeHistoryTokens + (now - _tradeHistoryRefill) * 2 / 1000.0);
            _tradeHistoryRefill = now;
            if (_tradeHistoryTokens < 1)
            {
                await Task.Delay((int)Math.Ceiling((1 - _tradeHistoryTokens) * 500));
                continue;
            }
            var connection = _connection;
            if (State != LinkState.Online || connection is null)
                return new TradeHistoryAnswer(null, "offline");
            _tradeHistoryTokens--;
            var envelope = new Envelope { ClientMsgId = Ids.New(), TradeHistoryReq = request.Clone() };
            var completion = new TaskCompletionSource<TradeHistoryAnswer>(TaskCreationOptions.RunContinuationsAsynchronously);
            _tradeHistory[envelope.ClientMsgId] = completion;
            connection.Send(envelope);
            // A large answer can take longer than the normal 5 s answer timeout.
            var timeout = Task.Delay(TradeHistoryTimeout);
            // TradeHistoryTimeout is settable from outside. Once it has passed, the entry is
            // removed and a late answer is dropped.
            if (await Task.WhenAny(completion.Task, timeout) != completion.Task)
            {
                _tradeHistory.Remove(envelope.ClientMsgId);
                Log("Network", "No answer to a trade history request: this server may not keep the full history",
                    JournalLevel.Warning);
                return new TradeHistoryAnswer(null, "timeout");
            }
            var answer = await completion.Task;
            // attempt advances on every pass of the loop, including the token waits above.
            if ((answer.Error is "history_rate_limited" or "rate_limited") && attempt < 3)
            {
                await Task.Delay(1000);
                continue;
            }
            return answer;
        }
    }

    /// <summary>Quotes of a batch that actually changed.</summary>
    public event Action<IReadOnlyList<Quote>>? QuotesArrived;

    /// <summary>
    /// Raised on the UI thread after the stream reconnected and the state was realigned.
    /// </summary>
    public event Action? Resynced;

    public event Action<PriceAlert>? AlertTriggered;
    /// <summary>A Stop Limit order's stop price was reached and its limit order is now working.</summary>
    public event Action<PendingOrder>? StopLimitActivated;
    public event Action<MarginCallNotice>? MarginCallNoticed;
    public event Action<OrderExpired>? OrderExpired;

    /// <summary>True when this device holds a session token it may resume without the password.</summary>
    public bool HasSessionToken => _sessionToken.Length > 0;
    public string SessionToken => _sessionToken;
    public long SessionTokenExpiresMs { get; private set; }
    public event Action<ServerProfile, long, string, long>? SessionTokenChanged;

    public async Task<string?> SignInAsync(ServerProfile server, long login, string password, string? sessionToken = null, bool keepTrying = false, string? totpCode = null)
    {
        // A new sign-in always tears down the previous session first, which fails its requests and
        // orphans its callbacks.
        await SignOutAsync();
        _keepTrying = keepTrying;
        Server = server;
        Login = login;
        _password = password;
        // The TOTP code is consumed by the first password sign-in only. A later reconnect with the
        // password sends an empty code.
        _totpCode = totpCode ?? string.Empty;
        _sessionToken = sessionToken ?? string.Empty;
        _assistMode = false;
        _assistTicket = string.Empty;
        Assist = null;
        _signedIn = false;
        _reconnectAttempt = 0;
        LastSeq = 0;
        ClearAccount();
        var signedIn = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
        _firstSignIn = signedIn;
        // One timer serves every later session. Its ticks are posted to the UI thread, so OnTimer
        // never runs alongside Handle.
        _timer ??= new System.Threading.Timer(_ => _ui.Post(OnTimer), null, TimeSpan.FromSeconds(1), TimeSpan.FromMilliseconds(250));
        await OpenAsync();
        return await signedIn.Task;
    }

    /// <summary>Session controls: the rights the ticket carried, or null in a normal session.</summary>
    public AssistSessionInfo? Assist { get; private set; }
    public bool IsAssist => _assistMode;
    /// <summary>Raised on the UI thread when the manager session ended, with the reason.</summary>
    public event Action<string>? AssistEnded;

    /// <summary>Sign in to a session created from another device with a one shot ticket. No password
    /// is on this device, nothing is retained, and <see cref="SessionTokenChanged"/> never fires.</summary>
    public async Task<string?> AssistSignInAsync(ServerProfile server, long login, string ticket)
    {
        await SignOutAsync();
        _keepTrying = false;
        Server = server;
        Login = login;
        _password = string.Empty;
        _sessionToken = string.Empty;
        _assistMode = true;
        _assistTicket = ticket;
        Assist = null;
        _signedIn = false;
        _reconnectAttempt = 0;
        LastSeq = 0;
        ClearAccount();
        var signedIn = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
        _firstSignIn = signedIn;
        _timer ??= new System.Threading.Timer(_ => _ui.Post(OnTimer), null, TimeSpan.FromSeconds(1), TimeSpan.FromMilliseconds(250));
        await OpenAsync();
        return await signedIn.Task;
    }

    /// <summary>Open a demo account on a demo server. The kitchen answers with the account's number and a
    /// generated password; then the session signs in exactly as a returning account would.</summary>
    public async Task<DemoSignupResult> DemoSignupAsync(ServerProfile server, DemoSignupReq request)
    {
        await SignOutAsync();
        Server = server;
        Login = 0;
        _password = string.Empty;
        _sessionToken = string.Empty;
        _assistMode = false;
        _assistTicket = string.Empty;
        Assist = null;
        _signedIn = false;
        _reconnectAttempt = 0;
        LastSeq = 0;
        ClearAccount();
        _pendingSignup = request.Clone();
        _pendingSignup.Device = _device;
        var answer = new TaskCompletionSource<DemoSignupResp>(TaskCreationOptions.RunContinuationsAsynchronously);
        _signupAnswer = answer;
        var signedIn = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
        _firstSignIn = signedIn;
        _timer ??= new System.Threading.Timer(_ => _ui.Post(OnTimer), null, TimeSpan.FromSeconds(1), TimeSpan.FromMilliseconds(250));
        await OpenAsync();
        // The kitchen answers the signup first. A close while still connecting faults the first sign-in:
        // do not keep waiting on an answer that can no longer arrive.
        if (await Task.WhenAny(answer.Task, signedIn.Task) == signedIn.Task
            && !answer.Task.IsCompleted)
        {
            _signupAnswer = null;
            _pendingSignup = null;
            // A null reason from the first sign-in is replaced by "closed", so the caller never
            // sees a failed signup without an error.
            var error = await signedIn.Task ?? "closed";
            return new DemoSignupResult(null, error, string.Empty, null);
        }
        var response = await answer.Task;
        // A refused or missing signup answer carries its own error, or "closed" when it has none.
        if (response is not { Ok: true })
            return new DemoSignupResult(response, response?.Error is { Length: > 0 } error ? error : "closed",
                response?.Message ?? string.Empty, null);
        // After the signup was accepted, the account is returned only if the sign-in also
        // succeeded.
        var signInError = await signedIn.Task;
        return new DemoSignupResult(response, signInError, response.Message,
            signInError is null ? new DemoAccount(response.Login, response.Password, response.Group,
                response.Balance, response.Currency, response.Leverage) : null);
    }

    public async Task SignOutAsync()
    {
        _keepTrying = false;
        // The generation is bumped before disposal, so the close report of this connection cannot
        // reach OnClosed and start a reconnect.
        _generation++;
        var connection = _connection;
        _connection = null;
        _signedIn = false;
        if (connection != null)
        {
            Log($"Network", $"Signed out of {Login}", JournalLevel.Info);
            await connection.DisposeAsync();
        }
        // Unlike a drop, a sign-out fails every outstanding order request. They will not be
        // re-sent.
        foreach (var r in Requests.Values)
            r.Completion.TrySetResult(OrderOutcome.Failed("signed_out"));
        Requests.Clear();
        Dealer.Clear();
        FailHistory();
        // A sign-in or signup still being awaited completes now rather than hanging.
        _pendingSignup = null;
        _firstSignIn?.TrySetResult("signed_out");
        _firstSignIn = null;
        _signupAnswer?.TrySetResult(new DemoSignupResp { Ok = false, Error = "signed_out" });
        _signupAnswer = null;
        SetState(LinkState.Offline, string.Empty);
    }

    /// <summary>End by account + token, for profiles whose own session ended while the app was gone.
    /// True when the server no longer holds the token.</summary>
    public static async Task<bool> EndTokenAsync(ServerProfile server, long login, string token, bool allDevices,
        string device, TimeSpan timeout)
    {
        // A pinned certificate or key is only enforced over TLS, so a pinned profile with a plain
        // ws URL is refused outright.
        var pinned = server.CertSha256?.Length > 0 || server.SpkiSha256 is { Count: > 0 };
        if (!ServerProfile.IsAllowedUrl(server.Url) || pinned && !server.Url.StartsWith("wss://", StringComparison.OrdinalIgnoreCase))
            return false;
        await using var connection = new KitchenConnection();
        var answer = new TaskCompletionSource<SignOutResp?>(TaskCreationOptions.RunContinuationsAsynchronously);
        connection.Received += envelope =>
        {
            // An AuthResp instead of a SignOutResp is read as the server not knowing the token.
            // That counts as ended below.
            if (envelope.SignOutResp is { } response)
                answer.TrySetResult(response);
            else if (envelope.AuthResp is not null)
                answer.TrySetResult(new SignOutResp { Ok = false, Error = "invalid_session" });
        };
        connection.Closed += _ => answer.TrySetResult(null);
        try
        {
            await connection.ConnectAsync(new Uri(server.Url), timeout, server.CertSha256, server.SpkiSha256);
        }
        catch (Exception ex) when (ex is WebSocketException or OperationCanceledException or UriFormatException or HttpRequestException or System.Security.Authentication.AuthenticationException)
        {
            return false;
        }
        connection.Send(new Envelope
        {
            ClientMsgId = Ids.New(),
            SignOutReq = new SignOutReq { AllDevices = allDevices, Login = login, SessionToken = token, Device = device },
        });
        // A timeout or fault becomes null, which reads as "the server was not told".
        var result = await answer.Task.WaitAsync(timeout).ContinueWith(
            t => t.IsCompletedSuccessfully ? t.Result : null, TaskScheduler.Default);
        // Success means the token no longer exists there, whether this request ended it or it had
        // already been ended or forgotten.
        return result is { Ok: true } || result?.Error is "invalid_session" or SessionEndedCode;
    }


    /// <summary>Best effort by design: a handset locked, airplane mode or an unreadable certificate
    /// must never keep the user from changing device. The server learns on this connection; the
    /// password and the remembered token for this login go away here,
    /// whatever happens. Awaits the server's answer when there is one, so callers know WHERE the
    /// token died (here, elsewhere, not there). Returns null when no answer was possible.
    /// </summary>
    public async Task<SignOutResp?> SignOutEverywhereAsync(bool allDevices, TimeSpan timeout)
    {
        SignOutResp? answer = null;
        var connection = _connection;
        // The request is sent only on a live, signed-in link. Otherwise the answer stays null and
        // only the local state is cleared.
        if (connection is not null && _signedIn && State == LinkState.Online)
        {
            var completion = new TaskCompletionSource<SignOutResp?>(TaskCreationOptions.RunContinuationsAsynchronously);
            _signOutAnswer = completion;
            _signOutMsgId = Ids.New();
            _keepTrying = false;
            var sent = connection.Send(new Envelope
            {
                ClientMsgId = _signOutMsgId,
                SignOutReq = new SignOutReq { AllDevices = allDevices },
            });
            if (sent)
            {
                // _signedIn is cleared only once the request has left, and _keepTrying was cleared
                // above. A drop during the wait therefore lands in OnClosed's Offline branch
                // instead of reconnecting.
                _signedIn = false;
                Log("Network", allDevices ? $"Signing {Login} out of every device" : $"Signing {Login} out of this device", JournalLevel.Info);
                answer = await completion.Task.WaitAsync(timeout).ContinueWith(
                    t => t.IsCompletedSuccessfully ? t.Result : null, TaskScheduler.Default);
            }
            _signOutAnswer = null;
            _signOutMsgId = string.Empty;
        }
        if (answer is null)
            Log("Network", "The server was not told of the sign-out (offline or no answer)", JournalLevel.Warning);
        else if (!answer.Ok)
            Log("Network", $"Sign-out at the server: {answer.Error}", JournalLevel.Warning);
        // These secrets are cleared whatever the server said, including no answer at all.
        _sessionToken = string.Empty;
        _password = string.Empty;
        _assistTicket = string.Empty;
        await SignOutAsync();
        return answer;
    }


    public void ReconnectNow()
    {
        if (State == LinkState.Reconnecting && Server != null)
        {
            // The retry schedule restarts at 500 ms. OpenAsync bumps the generation, so the
            // delayed reconnect already scheduled is cancelled, not doubled.
            _reconnectAttempt = 0;
            _ = OpenAsync();
        }
    }

    private async Task OpenAsync()
    {
        var generation = ++_generation;
        var server = Server!;
        // An earlier accepted sign-in makes this a reconnect. StateDetail is kept, so the last
        // failure reason stays visible.
        SetState(_signedIn ? LinkState.Reconnecting : LinkState.Connecting, StateDetail);
        Log($"Network", $"Connecting to {server.Name} ({server.Url})", JournalLevel.Info);

        var connection = new KitchenConnection();
        connection.Received += message => _ui.Post(() => { if (generation == _generation) Handle(message); });
        connection.Closed += reason => _ui.Post(() => { if (generation == _generation) OnClosed(reason); });
        var pinned = server.CertSha256?.Length > 0 || server.SpkiSha256 is { Count: > 0 };
        if (!ServerProfile.IsAllowedUrl(server.Url) || pinned && !server.Url.StartsWith("wss://", StringComparison.OrdinalIgnoreCase))
        {
            await connection.DisposeAsync();
            if (generation == _generation) OnClosed("insecure");
            return;
        }
        try
        {
            await connection.ConnectAsync(new Uri(server.Url), TimeSpan.FromSeconds(6), server.CertSha256, server.SpkiSha256);
        }
        catch (Exception ex) when (ex is WebSocketException or OperationCanceledException or UriFormatException or HttpRequestException or System.Security.Authentication.AuthenticationException)
        {
            await connection.DisposeAsync();
            // A certificate mismatch is reported as such even when it surfaces as another
            // exception, so OnClosed can treat it as final.
            if (generation == _generation) OnClosed(connection.CertMismatch ? "cert_mismatch" :
                ex is OperationCanceledException ? "timeout" : "unreachable");
            return;
        }
        // A sign-out or newer open during the connect makes this connection stale: it is disposed
        // and never installed.
        if (generation != _generation) { await connection.DisposeAsync(); return; }
        _connection = connection;
        if (_pendingSignup is { } signup)
        {
            _pendingSignup = null;
            Log("Network", $"Opening a demo account on {server.Name} for {signup.Email}", JournalLevel.Info);
            connection.Send(new Envelope { ClientMsgId = Ids.New(), DemoSignupReq = signup });
            _authSentTicks = Environment.TickCount64;
            return;
        }
        // Resume sends the token and nothing else; the password is kept only for the next fresh sign-in.
        connection.Send(new Envelope
        {
            ClientMsgId = Ids.New(),
            AuthReq = !_assistMode
                ? _sessionToken.Length == 0
                    ? new AuthReq { Login = Login, Password = _password, Device = _device, ResumeFromSeq = 0, TotpCode = TakeTotpCode() }
                    : new AuthReq { Login = Login, Password = string.Empty, SessionToken = _sessionToken, Device = _device, ResumeFromSeq = 0 }
                : new AuthReq { Login = Login, AssistTicket = _assistTicket, Device = _device, ResumeFromSeq = 0 },
        });
        // This stamp drives the 10 s stuck sign-in watchdog in OnLinkTimer.
        _authSentTicks = Environment.TickCount64;
    }

    private string _totpCode = string.Empty;
    private string TakeTotpCode()
    {
        var code = _totpCode;
        _totpCode = string.Empty;
        return code;
    }

    /// <summary>True after an investor sign in: the account may be watched but must not trade.</summary>
    public bool ReadOnly { get; private set; }

    private void OnClosed(string reason)
    {
        var connection = _connection;
        _connection = null;
        _ = connection?.DisposeAsync().AsTask();
        LatencyMs = null;
        // Requests are not failed on a drop: the outcome is unknown, and OnAuth re-sends them or
        // looks them up under the same id after the next sign-in.
        foreach (var p in Requests.Values) p.Unknown = true;
        // History, alert, trade-history and risk queries complete at once with null or "offline"
        // rather than waiting on a socket that is gone.
        FailHistory();
        // A rejected sign-in is final: the caller decides (password, demo, or a changed environment), not us.
        if (State == LinkState.Rejected) return;
        // These reasons concern the server's identity or transport, so retrying cannot help. They
        // end in Rejected, like a refused sign-in.
        if (reason is "cert_mismatch" or "insecure" or "server_mismatch")
        {
            SetState(LinkState.Rejected, reason);
            Log($"Network", $"Connection refused: {reason} ({Server?.Name})", JournalLevel.Error);
            _firstSignIn?.TrySetResult(reason); _firstSignIn = null;
            Raise(SessionChange.Requests);
            return;
        }
        // Before any accepted sign-in, and without keepTrying, a failed connect is final and is
        // not retried.
        if (!_signedIn && !_keepTrying)
        {
            SetState(LinkState.Offline, reason);
            Log($"Network", $"Connection failed: {reason}", JournalLevel.Error);
            _firstSignIn?.TrySetResult(reason); _firstSignIn = null;
            return;
        }
        // The first sign-in is completed with the failure reason even while reconnection goes on,
        // so the caller's await does not last for the whole retry schedule.
        _firstSignIn?.TrySetResult(reason); _firstSignIn = null;

        // Back-off doubles from 500 ms and is capped at 8 s. Attempts 0, 1, 2, 3 and 4 wait 500,
        // 1000, 2000, 4000 and 8000 ms, and every later attempt waits 8000 ms. A successful
        // sign-in resets the count.
        var delay = Math.Min(8000, 500 << Math.Min(_reconnectAttempt, 4));
        if (_qaHoldUntil > 0)
        {
            // QA: the link was dropped on purpose and must stay down for a while before coming back.
            delay = (int)Math.Max(delay, _qaHoldUntil - Environment.TickCount64);
            _qaHoldUntil = 0;
        }
        _reconnectAttempt++;
        SetState(LinkState.Reconnecting, reason);
        Log($"Network", $"Connection lost ({reason}); reconnecting in {delay} ms (attempt {_reconnectAttempt})", JournalLevel.Warning);
        // Bumping here also orphans the callbacks of the connection that just closed, so a second
        // close report from it cannot schedule a second reconnect.
        var gen = ++_generation;
        // The reconnect runs only if nothing bumped the generation during the delay and the state
        // is still Reconnecting. A sign-out, a manual ReconnectNow or a new sign-in therefore
        // cancels this scheduled attempt without tracking the task.
        _ = Task.Delay(delay).ContinueWith(_ => _ui.Post(() => { if (gen == _generation && State == LinkState.Reconnecting) _ = OpenAsync(); }), TaskScheduler.Default);
        Raise(SessionChange.Requests);
    }

    private void OnTimer()
    {
        if (Dealer.Prune(Environment.TickCount64, ServerNowUs, 8000))
            Raise(SessionChange.Requests);
        OnLinkTimer();
    }

    /// <summary>QA: drop the connection as if the server end went away; the UI must follow the
    /// reconnect machinery from its own events. <paramref name="holdMs"/> keeps the link down once
    /// after that for a while before the usual back-off schedule applies.</summary>
    public void QaDropConnection(int holdMs = 0)
    {
        _qaHoldUntil = holdMs > 0 ? Environment.TickCount64 + holdMs : 0;
        var connection = _connection;
        Log("Network", "QA: dropping the connection on purpose", JournalLevel.Warning);
        _ = connection?.DisposeAsync();
    }

    /// <summary>QA only: push a decoded message through the exact receive path a socket would use
    /// (ordering checks included), with no server involved. The caller supplies the seq.</summary>
    public void QaInject(Envelope envelope) => Handle(envelope);

    /// <summary>
    /// Silence watchdog and heartbeat, sourced from OnTimer on the UI thread. A socket that has died
    /// without the stack noticing must not leave the indicator green forever.
    /// </summary>
    private void OnLinkTimer()
    {
        var now = Environment.TickCount64;
        var connection = _connection;
        if (connection is not null)
        {
            // A zero _lastFrameTicks means no frame was seen since the last reset, which is not
            // silence. An Online link quiet for more than 5 s, or a sign-in unanswered for 10 s,
            // is treated as dead.
            var silent = State == LinkState.Online && _lastFrameTicks > 0 && now - _lastFrameTicks > 5000;
            var stuckSignIn = State is LinkState.Connecting or LinkState.Reconnecting
                && _authSentTicks > 0 && now - _authSentTicks > 10_000;
            if (silent || stuckSignIn)
            {
                Log($"Network", State == LinkState.Online
                        ? "No data from the server for 5 s: reconnecting"
                        : "No answer to the sign-in in 10 s: trying again",
                    JournalLevel.Warning);
                // Both stamps are zeroed so the next 250 ms tick does not act on the same
                // connection again while its close is still pending.
                _lastFrameTicks = 0;
                _authSentTicks = 0;
                _ = connection.DisposeAsync().AsTask();
                return;
            }
        }

        if (State == LinkState.Online && _connection is not null)
        {
            _pingCounter++;
            // The timer ticks every 250 ms, so 12 ticks make 3 s. Two pings fit inside the 5 s
            // silence limit, and a missed ping or two does not yet trigger a reconnect.
            if (_pingCounter % 12 == 1)   // every three seconds
                _connection.Send(new Envelope { PingReq = new PingReq { ClientTsUs = NowUs() } });
            PumpHistory();
        }

        var changed = false;
        foreach (var request in Requests.Values)
        {
            // Each request is marked unknown only once, after 5 s. This only changes what is
            // shown, and the request keeps waiting.
            if (!request.Unknown && request.Clock.Elapsed > AnswerTimeout)
            {
                request.Unknown = true;
                changed = true;
                Log("Trade", $"No answer yet for {request.Description}: state unknown, waiting", JournalLevel.Warning);
            }
            // An unknown market order is looked up again at most every 15 s (enforced in
            // LookupMarketOrder), and only within 24 h of its start.
            if (State == LinkState.Online && request.Unknown && IsMarketReceipt(request.Envelope) &&
                request.Clock.Elapsed < TimeSpan.FromHours(24))
                LookupMarketOrder(request, force: false);
        }
        if (changed) Raise(SessionChange.Requests);
    }

    private void SetState(LinkState state, string detail)
    {
        // An unchanged state and detail raise no Link event, so repeated calls are cheap.
        if (State == state && StateDetail == detail) return;
        State = state;
        StateDetail = detail;
        Raise(SessionChange.Link);
    }

    // ---- orders --------------------------------------------------------
    public Task<OrderOutcome> PlaceOrderAsync(string clientOrderId, int symbolId, OrderType type, Side side, long volume,
        long price, long sl, long tp, OrderExtras? extras = null)
    {
        var symbol = Symbols.TryGetValue(symbolId, out var s) ? s.Name : symbolId.ToString(CultureInfo.InvariantCulture);
        var verb = type == OrderType.Market ? side == Side.Buy ? "BUY" : "SELL" : type.ToString().ToUpperInvariant();
        // A market order sent without a price carries the screen quote as its reference, or 0 when
        // there is no quote.
        if (type == OrderType.Market && price == 0) price = ScreenPrice(symbolId, side == Side.Buy);
        var atText = price > 0 && s != null
            ? (type == OrderType.Market ? " at screen " : " at ") + Fixed.Price(price, s.Digits) : "";
        var request = new PlaceOrderReq { ClientOrderId = clientOrderId, SymbolId = symbolId, OrderType = type,
            Side = side, Volume = volume, Price = price, Sl = sl, Tp = tp };
        if (extras is { } x)
        {
            request.StopLimitPrice = x.StopLimit;
            request.Expiration = x.Expiration;
            request.ExpiresUs = x.ExpiresUs;
            request.TrailingPoints = x.TrailingPoints;
            if (x.StopLimit > 0 && s != null) atText += $" limit {Fixed.Price(x.StopLimit, s.Digits)}";
            atText += x.Expiration switch
            {
                OrderExpiration.Day => " until the end of the day",
                OrderExpiration.Gtd => $" until {Fixed.Time(x.ExpiresUs, true)} UTC",
                _ => string.Empty,
            };
            if (x.TrailingPoints > 0) atText += $" trailing {x.TrailingPoints} points";
        }
        var envelope = new Envelope { PlaceOrderReq = request };
        return Submit(clientOrderId, envelope, $"{verb} {Fixed.Lots(volume)} {symbol}{atText}", symbolId);
    }

    public Task<OrderOutcome> ClosePositionAsync(string clientOrderId, long positionId, long volume)
    {
        var screen = CloseScreen(positionId);
        return Submit(clientOrderId,
            new Envelope { ClosePositionReq = new ClosePositionReq { ClientOrderId = clientOrderId, PositionId = positionId, Volume = volume } },
            $"CLOSE #{positionId} {Fixed.Lots(volume)}{screen}", Positions.TryGetValue(positionId, out var position) ? position.SymbolId : 0);
    }

    /// <summary>Close whatever volume the position has now, without the client stating it.</summary>
    public Task<OrderOutcome> CloseWholePositionAsync(string clientOrderId, long positionId)
    {
        var screen = CloseScreen(positionId);
        return Submit(clientOrderId,
            new Envelope { ClosePositionReq = new ClosePositionReq { ClientOrderId = clientOrderId, PositionId = positionId, Volume = 0 } },
            $"CLOSE #{positionId} all{screen}",
            Positions.TryGetValue(positionId, out var position) ? position.SymbolId : 0);
    }

    /// <summary>The screen quote on the symbol: Ask for a buy, Bid for a sell; zero without a quote.</summary>
    private long ScreenPrice(int symbolId, bool buy) =>
        Quotes.TryGetValue(symbolId, out var q) ? buy ? q.Ask : q.Bid : 0;

    private string CloseScreen(long positionId)
    {
        if (!Positions.TryGetValue(positionId, out var position) || !Symbols.TryGetValue(position.SymbolId, out var symbol))
            return "";
        var buy = position.Side == Side.Sell;   // a sell position closes BUY, at Ask
        var price = ScreenPrice(position.SymbolId, buy);
        return price > 0 ? $" at screen {Fixed.Price(price, symbol.Digits)}" : "";
    }

    public Task<OrderOutcome> ModifyPositionAsync(long positionId, long sl, long tp, long? trailingPoints = null)
    {
        var request = new ModifyPositionReq { PositionId = positionId, Sl = sl, Tp = tp };
        if (trailingPoints is { } tsl) request.TrailingPoints = tsl;
        return Submit(Ids.New(), new Envelope { ModifyPositionReq = request }, $"MODIFY #{positionId}" +
            (trailingPoints is { } l ? $" trailing {l}" : ""));
    }

    public Task<OrderOutcome> ModifyOrderAsync(long orderId, long price, long sl, long tp, long stopLimit = 0,
        (OrderExpiration Kind, long Us)? expiry = null, long? trailingPoints = null)
    {
        var request = new ModifyOrderReq { OrderId = orderId, Price = price, Sl = sl, Tp = tp, StopLimitPrice = stopLimit };
        var description = stopLimit > 0 ? $" limit {stopLimit}" : string.Empty;
        if (expiry is { } e)
        {
            request.ChangeExpiration = true;
            request.Expiration = e.Kind;
            request.ExpiresUs = e.Us;
            description += $" expiry {e.Kind}" + (e.Us > 0 ? $" {Fixed.Time(e.Us, true)} UTC" : "");
        }
        if (trailingPoints is { } ntsl)
        {
            request.TrailingPoints = ntsl;
            description += $" trailing {ntsl}";
        }
        return Submit(Ids.New(), new Envelope { ModifyOrderReq = request }, $"MODIFY ORDER #{orderId}{description}");
    }

    public Task<OrderOutcome> CancelOrderAsync(long orderId) =>
        Submit(Ids.New(), new Envelope { CancelOrderReq = new CancelOrderReq { OrderId = orderId } }, $"CANCEL #{orderId}");

    private Task<OrderOutcome> Submit(string key, Envelope envelope, string description, int symbolId = 0)
    {
        // Same key sent twice: hand back the same answer, never send twice.
        if (Requests.TryGetValue(key, out var existing)) return existing.Completion.Task;
        // The refusals below create no entry in Requests, so the same key can be submitted again
        // once trading is possible.
        if (ReadOnly)
        {
            Log("Trade", $"{description}: refused, read only (investor password)", JournalLevel.Warning);
            return Task.FromResult(OrderOutcome.Failed(ReadOnlyCode));
        }
        if (State != LinkState.Online)
        {
            Log("Trade", $"{description}: refused, not connected", JournalLevel.Warning);
            return Task.FromResult(OrderOutcome.Failed("offline"));
        }
        if (envelope.PlaceOrderReq is { OrderType: OrderType.Market } marketOrder)
        {
            // The intent time is the server clock of the last answer, carried forward by the local
            // monotonic clock; the reference is kept on disk before the order leaves.
            if (!_supportsMarketIntent || _intentClockUs <= 0)
                return Task.FromResult(OrderOutcome.Failed("market_intent_unsupported"));
            // Intent time = server time at the last AuthResp or PingResp, plus the local monotonic
            // time since it arrived. For example, a stamp of 1_000_000_000 µs and 250 ms elapsed
            // give 1_000_250_000 µs. It never reads the wall clock, so a local clock change cannot
            // move it.
            marketOrder.MarketIntentUs = _intentClockUs + (Environment.TickCount64 - _intentClockTicks) * 1000;
            if (_marketReceipts is { } store && Server is { } server)
            {
                // The receipt is written before the send. After a crash or a lost answer,
                // RestoreMarketReceipts can turn it into a lookup. If it cannot be written, the
                // order is not sent at all.
                try { store.Save(server, Login, new(key, symbolId, marketOrder.MarketIntentUs)); }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    Log("Trade", "Could not keep the order reference before sending", JournalLevel.Warning);
                    return Task.FromResult(OrderOutcome.Failed("market_intent_not_saved"));
                }
            }
        }
        // The client order id doubles as the message id. Answers, errors and lookups are all
        // correlated through it.
        envelope.ClientMsgId = key;
        var request = new PendingRequest(key, envelope, description, symbolId);
        Requests[key] = request;
        _connection?.Send(envelope);
        Log("Trade", $"{description}: sent", JournalLevel.Info);
        Raise(SessionChange.Requests);
        return request.Completion.Task;
    }

    // ---- chart history ---------------------------------------------------
    /// <param name="watchRevisions">When true, the kitchen later tells this session when bars it
    /// already sent change. Pass false for warm-up and resync reloads.</param>
    public async Task<IReadOnlyList<Bar>> HistoryAsync(int symbolId, int timeframeSec, int count,
        long beforeSec = 0, bool watchRevisions = false)
    {
        return await HistoryPageAsync(symbolId, timeframeSec, count, beforeSec, watchRevisions) ?? Array.Empty<Bar>();
    }

    public Task<IReadOnlyList<Bar>?> HistoryPageAsync(int symbolId, int timeframeSec, int count,
        long beforeSec, bool watchRevisions)
    {
        var answer = new TaskCompletionSource<IReadOnlyList<Bar>?>(TaskCreationOptions.RunContinuationsAsynchronously);
        if (State != LinkState.Online)
        {
            answer.SetResult(null);
            return answer.Task;
        }
        var envelope = new Envelope { ClientMsgId = Ids.New(),
            HistoryReq = new HistoryReq { SymbolId = symbolId, TimeframeSec = timeframeSec, Count = count,
                BeforeSec = beforeSec, WatchRevisions = watchRevisions } };
        _historyQueue.Enqueue((envelope, answer));
        PumpHistory();
        return answer.Task;
    }
    private void PumpHistory()
    {
        var now = Environment.TickCount64;
        // Dictionary allows Remove during enumeration since .NET Core 3.0; adding is still not
        // allowed.
        foreach (var (id, (answer, expires)) in _history)
            if (now >= expires)
            {
                _history.Remove(id);
                answer.TrySetResult(null);
            }
        // 4/s with a burst of 8. The ninth concurrent chart load is delayed, not dropped. The limit
        // exists for the kitchen's own protection, so it must live here and not in each caller: many
        // charts loading at once is the normal situation, and a burst of requests is what gets a
        // client throttled by the kitchen's limiter.
        _historyTokens = Math.Min(8.0, _historyTokens + (now - _historyRefillTicks) * 4 / 1000.0);
        _historyRefillTicks = now;
        // Bucket of 8 refilled at 4 per second. With 0 tokens and 500 ms since the last pump, the
        // refill gives 2.0, so two queued queries leave now. The rest wait for later pumps, which
        // the timer runs every 250 ms while Online.
        while (_historyQueue.Count > 0 && _historyTokens >= 1 && _connection != null &&
            State == LinkState.Online)
        {
            _historyTokens--;
            var (envelope, answer) = _historyQueue.Dequeue();
            // An answer lost on the way is abandoned after 30 s by the expiry loop in this method,
            // completing its caller with null.
            _history[envelope.ClientMsgId] = (answer, now + 30_000);
            _connection!.Send(envelope);
        }
    }

    /// <summary>Set a price alert. The answer is null when the kitchen took it, otherwise the reason.</summary>
    public Task<string?> SetAlertAsync(int symbolId, AlertPrice kind, AlertCondition condition,
        long price, string note) =>
        AlertRequest(new Envelope { SetAlertReq = new SetAlertReq { SymbolId = symbolId,
            PriceKind = kind, Condition = condition, Price = price, Note = note } });

    public Task<string?> DeleteAlertAsync(long alertId) =>
        AlertRequest(new Envelope { DeleteAlertReq = new DeleteAlertReq { AlertId = alertId } });

    private readonly Dictionary<string, TaskCompletionSource<RiskSizeResp>> _riskSizes = new();
    private Task<string?> AlertRequest(Envelope envelope)
    {
        if (ReadOnly) return Task.FromResult<string?>(ReadOnlyCode);
        if (State != LinkState.Online || _connection == null) return Task.FromResult<string?>("offline");
        envelope.ClientMsgId = Ids.New();
        var answer = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
        _alertRequests[envelope.ClientMsgId] = answer;
        _connection.Send(envelope);
        return answer.Task;
    }

    // ---- reception -----------------------------------------------------
    private void Handle(Envelope envelope)
    {
        _lastFrameTicks = Environment.TickCount64;
        switch (envelope.BodyCase)
        {
            // The auth answer's server stamp starts the intent clock that market orders are
            // stamped from.
            case Envelope.BodyOneofCase.AuthResp: _intentClockUs = envelope.ServerTsUs; _intentClockTicks = Environment.TickCount64; OnAuth(envelope.AuthResp); break;
            case Envelope.BodyOneofCase.DemoSignupResp: OnDemoSignup(envelope.DemoSignupResp); break;
            case Envelope.BodyOneofCase.SignOutResp:
                // The sign-out answer is matched by its message id. Any other SignOutResp marked
                // Ended means this session was ended from elsewhere.
                if (_signOutAnswer is { } awaiting && envelope.ClientMsgId == _signOutMsgId)
                {
                    awaiting.TrySetResult(envelope.SignOutResp);
                    break;
                }
                if (envelope.SignOutResp is { Ended: true } ended)
                {
                    OnEndedElsewhere(ended.Reason);
                    break;
                }
                break;
            case Envelope.BodyOneofCase.SymbolList:
                Symbols.Clear();
                SymbolOrder.Clear();
                foreach (var symbol in envelope.SymbolList.Symbols)
                {
                    Symbols[symbol.Id] = symbol;
                    SymbolOrder.Add(symbol.Id);
                }
                Raise(SessionChange.Symbols);
                break;
            case Envelope.BodyOneofCase.MarketStatus:
                // A full list rewrites the whole board; a changed list carries only the changes.
                if (envelope.MarketStatus.Full) Market.Clear();
                foreach (var status in envelope.MarketStatus.Statuses)
                    Market[status.SymbolId] = status;
                Raise(SessionChange.Market);
                break;
            case Envelope.BodyOneofCase.AccountSnapshot:
                ApplySnapshot(envelope.AccountSnapshot);
                break;
            case Envelope.BodyOneofCase.QuoteBatch:
            {
                var batch = envelope.QuoteBatch;
                // An explicit IsSnapshot flag wins. Without one, the first batch after
                // (re)authentication counts as the opening snapshot.
                var opening = batch.HasIsSnapshot ? batch.IsSnapshot : _awaitingInitialQuotes;
                _awaitingInitialQuotes = false;
                // The same live batch can arrive twice; an equal batch with the same server stamp is
                // dropped. Opening snapshots are never coalesced.
                if (!opening && envelope.ServerTsUs > 0 && _lastQuoteEnvelopeUs == envelope.ServerTsUs &&
                    batch.Equals(_lastLiveQuoteBatch))
                    break;
                var now = Environment.TickCount64;
                List<Quote>? changed = null;
                foreach (var quote in batch.Quotes)
                {
                    var hadQuote = QuoteTicks.ContainsKey(quote.SymbolId);
                    // A live batch carries a server-stamped per-symbol version. Ignore only an older version for
                    // the same symbol; a larger version is valid even if this message was delayed or reordered.
                    // A symbol that has never had a quote still accepts any version.
                    if (opening || quote.TsUs <= 0)
                    {
                        // OnAuth clears QuoteTicks, so after any sign-in hadQuote is false and the
                        // opening snapshot replaces every quote. Opening quotes set no arrival
                        // tick, no direction, and are not passed to QuotesArrived.
                        if (!hadQuote) Quotes[quote.SymbolId] = quote;   // a resync without versions never overwrites a fresh quote
                        continue;
                    }
                    Quotes.TryGetValue(quote.SymbolId, out Quote? previous);
                    // Only a strictly older stamp is dropped. An equal stamp still replaces the
                    // quote, but by the check below it does not renew the arrival time unless a
                    // price differs.
                    if (hadQuote && previous != null && quote.TsUs < previous.TsUs) continue;
                    // Direction follows the bid only, and the first quote of a symbol leaves it
                    // unset.
                    if (previous is not null && previous.Bid != quote.Bid)
                        Direction[quote.SymbolId] = quote.Bid > previous.Bid ? 1 : -1;
                    // An update with the same prices and the same stamp does not renew the arrival time.
                    if (!hadQuote || previous is null || previous.Bid != quote.Bid || previous.Ask != quote.Ask ||
                        quote.TsUs > previous.TsUs)
                        QuoteTicks[quote.SymbolId] = now;
                    Quotes[quote.SymbolId] = quote;
                    (changed ??= []).Add(quote);
                }
                if (changed is not null)
                {
                    // Only a batch that changed something becomes the reference for the duplicate
                    // check above.
                    _lastLiveQuoteBatch = batch;
                    _lastQuoteEnvelopeUs = envelope.ServerTsUs;
                    QuotesArrived?.Invoke(changed);
                }
                Raise(SessionChange.Quotes);
                break;
            }
            case Envelope.BodyOneofCase.AccountEvent:
                if (envelope.Seq <= LastSeq) break;      // replayed on resume
                if (envelope.Seq > LastSeq + 1)          // gap: ask to resume from the last seq applied
                {
                    Log("Network", $"Event gap {LastSeq} → {envelope.Seq}; asking to resume", JournalLevel.Warning);
                    _connection?.Send(new Envelope { ResumeReq = new ResumeReq { LastSeq = LastSeq } });
                    break;
                }
                // With LastSeq 41: seq 41 or lower is ignored, seq 43 asks to resume from 41 and
                // is itself dropped (the replay is expected to carry it), and seq 42 is applied.
                LastSeq = envelope.Seq;
                Apply(envelope.AccountEvent);
                break;
            case Envelope.BodyOneofCase.AccountMetrics:
                Metrics = envelope.AccountMetrics;
                if (Balance != Metrics.Balance) { Balance = Metrics.Balance; Raise(SessionChange.Account); }
                Raise(SessionChange.Metrics);
                break;
            case Envelope.BodyOneofCase.OrderLookupResp:
            {
                var lookup = envelope.OrderLookupResp;
                if (lookup.ClientOrderId != envelope.ClientMsgId) break;
                if (lookup.Result is { } recovered && recovered.ClientOrderId == lookup.ClientOrderId)
                    OnOrderResult(new() { ClientMsgId = lookup.ClientOrderId, OrderResult = recovered });
                else if (lookup.Result == null && Requests.TryGetValue(lookup.ClientOrderId, out var pending) &&
                    pending.Clock.Elapsed >= TimeSpan.FromSeconds(30))
                {
                    // An empty lookup answer within the first 30 s leaves the request waiting and
                    // looked up again. After 30 s its caller gets expired_unknown, while the entry
                    // remains in Requests.
                    pending.Unknown = true;
                    pending.Completion.TrySetResult(OrderOutcome.Failed("expired_unknown"));
                    Raise(SessionChange.Requests);
                }
                break;
            }
            case Envelope.BodyOneofCase.OrderResult:
                // Unsolicited: a LIMIT/STOP still pending after its place timeout says so now; its
                // outcome IS the dealer status, exactly as a ResultUnknown recovery is.
                OnOrderResult(envelope);
                break;
            case Envelope.BodyOneofCase.HistoryResp:
                if (_history.Remove(envelope.ClientMsgId, out var historyAnswer))
                    historyAnswer.Answer.TrySetResult(envelope.HistoryResp.Bars.ToList());
                break;
            case Envelope.BodyOneofCase.HistoryChanged:
                if (ChartHistoryChanged is not null) ChartHistoryChanged(envelope.HistoryChanged);
                break;
            case Envelope.BodyOneofCase.RiskSizeResp:
                if (_riskSizes.Remove(envelope.ClientMsgId, out var risk)) risk.TrySetResult(envelope.RiskSizeResp);
                break;
            case Envelope.BodyOneofCase.TradeHistoryResp:
                if (_tradeHistory.Remove(envelope.ClientMsgId, out var tradeHistory))
                    tradeHistory.TrySetResult(new TradeHistoryAnswer(envelope.TradeHistoryResp, null));
                break;
            case Envelope.BodyOneofCase.PingResp:
                if (envelope.ServerTsUs > 0)
                {
                    _intentClockUs = envelope.ServerTsUs;
                    _intentClockTicks = Environment.TickCount64;
                }
                // Latency uses the client stamp echoed back, so no server clock is involved. A
                // negative result is clamped to 0.
                LatencyMs = (int)Math.Max(0, (NowUs() - envelope.PingResp.ClientTsUs) / 1000);
                Raise(SessionChange.Latency);
                break;
            case Envelope.BodyOneofCase.AlertList:
            {
                // Mirror what the kitchen now has: the list replaces the one held. An alert that was
                // waiting before and now arrives triggered fires here, in case its own event was missed.
                var wasWaiting = Alerts.Where(a => a.TriggeredUs == 0).Select(a => a.Id).ToHashSet();
                // Set before clearing: the alerts that were still waiting, used to fire the ones
                // that triggered while their own event was missed.
                Alerts.Clear();
                Alerts.AddRange(envelope.AlertList.Alerts.OrderBy(a => a.CreatedUs));
                foreach (var alert in Alerts.Where(
                    a => a.TriggeredUs != 0 && wasWaiting.Contains(a.Id)))
                    AlertTriggered?.Invoke(alert);
                // The answer to a set or delete is the new alert list carrying the request's
                // message id.
                if (_alertRequests.Remove(envelope.ClientMsgId, out var request)) request.TrySetResult(null);
                Raise(SessionChange.Alerts);
                break;
            }
            case Envelope.BodyOneofCase.AlertTriggered:
            {
                var fired = envelope.AlertTriggered.Alert;
                var at = Alerts.FindIndex(a => a.Id == fired.Id);
                if (at >= 0) Alerts[at] = fired; else Alerts.Add(fired);
                Log("Alerts", $"Alert #{fired.Id} {SymbolName(fired.SymbolId)} at {Price(fired.SymbolId, fired.TriggeredPrice)}", JournalLevel.Info);
                AlertTriggered?.Invoke(fired);
                Raise(SessionChange.Alerts);
                break;
            }
            case Envelope.BodyOneofCase.Error:
                var error = envelope.Error;
                // An error is routed to the first table that holds its message id: risk, chart
                // history, alerts, trade history, and finally orders.
                if (_riskSizes.Remove(envelope.ClientMsgId, out var waitingRisk))
                    waitingRisk.TrySetResult(new RiskSizeResp { Error = error.Code });
                else if (_history.Remove(envelope.ClientMsgId, out var failedHistory))
                    failedHistory.Answer.TrySetResult(null);
                else if (_alertRequests.Remove(envelope.ClientMsgId, out var alertRequest))
                    alertRequest.TrySetResult(error.Code);
                else if (_tradeHistory.Remove(envelope.ClientMsgId, out var failedTradeHistory))
                    failedTradeHistory.TrySetResult(new(null, error.Code));
                else if (Requests.TryGetValue(envelope.ClientMsgId, out var waitingOrder) && waitingOrder.Unknown &&
                         IsMarketReceipt(waitingOrder.Envelope))
                    Log("Trade", $"Order result lookup could not complete: {error.Code}", JournalLevel.Warning);
                else if (Requests.Remove(envelope.ClientMsgId, out var failedRequest))
                {
                    // Only an order error that is not a lookup of an unknown market order ends the
                    // request. A failed lookup is logged and the order stays unknown.
                    failedRequest.Completion.TrySetResult(OrderOutcome.Failed(error.Code));
                    Raise(SessionChange.Requests);
                }
                Log("Network", $"Kitchen error {error.Code} {error.Message}".Trim(), JournalLevel.Error);
                break;
        }
    }

    /// <summary>Demo account opened: the trading sign-in follows on the same connection.</summary>
    private void OnDemoSignup(DemoSignupResp response)
    {
        if (response.Ok)
        {
            Login = response.Login;
            _password = response.Password;
            Log("Network", $"Demo account {response.Login} opened ({response.Group}, {response.Balance} {response.Currency}, 1:{response.Leverage})", JournalLevel.Info);
        }
        else
        {
            Log("Network", $"Demo account refused: {response.Error} {response.Message}", JournalLevel.Warning);
            // A refused signup is final: the connection is dropped under a new generation and the
            // first sign-in completes with the refusal.
            SetState(LinkState.Offline, response.Error);
            _generation++;
            var connection = _connection;
            _connection = null;
            _ = connection?.DisposeAsync().AsTask();
            _firstSignIn?.TrySetResult(response.Error);
            _firstSignIn = null;
        }
        // The signup waiter is always completed, on success or refusal.
        _signupAnswer?.TrySetResult(response);
        _signupAnswer = null;
    }


    private void OnAuth(AuthResp auth)
    {
        // There is no return: after the token is forgotten, the refusal branch below sets Rejected
        // and fails every request still in flight.
        if (!auth.Ok && auth.Error == SessionEndedCode)
        {
            // The server's own cut-off: never retried, whatever the caller asked for.
            _password = string.Empty;
            _keepTrying = false;
            _sessionToken = string.Empty;
            _assistTicket = string.Empty;
            if (_assistMode)
                AssistEnded?.Invoke(SessionEndedCode);
            else if (Server is { } cut)
            {
                SessionTokenChanged?.Invoke(cut, Login, string.Empty, 0);
                SessionEnded?.Invoke(cut, Login, SessionEndedCode);
            }
        }
        // Without a password at hand this falls through to the final refusal below. With one, the
        // replacement connection goes out with no token, so this branch cannot loop.
        if (!auth.Ok && auth.Error == "invalid_session" && _sessionToken.Length > 0)
        {
            // The server no longer knows this token (restarted, wiped, or its store is gone): drop it and,
            // if the password is at hand, sign in with that instead.
            _sessionToken = string.Empty;
            if (Server is { } server) SessionTokenChanged?.Invoke(server, Login, string.Empty, 0);
            if (_password.Length > 0)
            {
                Log($"Network", "The session token was refused; signing in with the password", JournalLevel.Warning);
                var connection = _connection;
                _connection = null;
                _ = connection?.DisposeAsync();
                // OpenAsync bumps the generation, so anything still arriving on the connection
                // dropped just above is ignored.
                _ = OpenAsync();
                return;
            }
        }
        // "Busy": the server still holds the PREVIOUS instance's answer for this session id (a refresh in
        // flight beat the old socket's close). Treat it like a dropped connection and try again.
        if (!auth.Ok && (_signedIn || _keepTrying) && auth.Error is "busy" or "quota_connections")
        {
            Log($"Network", $"Sign-in not taken now ({auth.Error}); trying again", JournalLevel.Warning);
            var connection = _connection;
            _connection = null;
            _ = connection?.DisposeAsync();
            // _connection is already null here, so OnClosed disposes nothing more. It only runs
            // the retry schedule and bumps the generation, which silences the old socket's own
            // close report.
            OnClosed(auth.Error);
            return;
        }
        if (!auth.Ok)
        {
            Log($"Network", $"Sign-in refused: {auth.Error}", JournalLevel.Error);
            SetState(LinkState.Rejected, auth.Error);
            // Refusal is final, and nothing already in flight must hang on past it.
            foreach (var pending in Requests.Values.ToList())
            {
                Requests.Remove(pending.Key);
                pending.Completion.TrySetResult(OrderOutcome.Failed("link_rejected"));
                Log("Trade", $"{pending.Description}: no answer before the sign-in was refused; check positions and orders", JournalLevel.Warning);
            }
            Raise(SessionChange.Requests);
            // The state is already Rejected, and OnClosed returns early for that state. Bumping
            // the generation also keeps the disposed socket's close from reaching OnClosed at all.
            _generation++;
            var connection = _connection;
            _connection = null;
            _ = connection?.DisposeAsync();
            _firstSignIn?.TrySetResult(auth.Error); _firstSignIn = null;
            return;
        }
        // A save-time profile must serve the same kitchen: its pinned certificate was vouched for by a
        // server that claims this id. A different id is a different server, refused as a wrong key.
        if (Server is { FromDirectory: true } dialled
            && dialled.ServerId is { } expectedId && auth.ServerId.Length > 0)
        {
            // The server id is compared case-insensitively, and a different id ends the session as
            // server_mismatch.
            if (!string.Equals(auth.ServerId, expectedId, StringComparison.OrdinalIgnoreCase))
            {
                Log("Network", $"The server says its id is {auth.ServerId} ({auth.ServerName}), not {expectedId} ({dialled.Name}): signed out", JournalLevel.Error);
                ServerNameReported = auth.ServerName;
                var connection = _connection;
                _connection = null;
                _generation++;
                _ = connection?.DisposeAsync();
                OnClosed("server_mismatch");
                return;
            }
            // The kitchen's name may move: the server id is the identity, the display name is advisory.
            if (!string.Equals(auth.ServerName, dialled.Name, StringComparison.Ordinal))
                Log("Network", $"The server {expectedId} answers the name {auth.ServerName} (saved as {dialled.Name}); the same id, so accepted", JournalLevel.Info);
        }
        else if (Server is { FromDirectory: true } named && !string.Equals(auth.ServerName, named.Name, StringComparison.Ordinal))
        {
            // The saved name is how the user chose the server and how the stored token is scoped: a
            // different answer is another kitchen at the right address, and nothing from here may reach it.
            if (auth.ServerName.Length > 0)
            {
                Log("Network", $"The server says it is {auth.ServerName}, not {named.Name}: signed out", JournalLevel.Error);
                ServerNameReported = auth.ServerName;
                var connection = _connection;
                _connection = null;
                _generation++;
                _ = connection?.DisposeAsync();
                OnClosed("server_mismatch");
                return;
            }
            Log("Network", $"The server did not give its name; expected {named.Name}", JournalLevel.Warning);
        }
        if (_assistMode)
        {
            // In assist mode no session token is stored or reported. The resume ticket lets a
            // reconnect rejoin while it lasts.
            Assist = auth.Assist;
            _assistTicket = auth.Assist?.ResumeTicket ?? string.Empty; // lets a reconnect resume while it lasts
        }
        else if (auth.SessionToken.Length > 0 && Server is { } owner)
        {
            _sessionToken = auth.SessionToken;
            SessionTokenExpiresMs = auth.SessionExpiresMs;
            SessionTokenChanged?.Invoke(owner, Login, auth.SessionToken, auth.SessionExpiresMs);
        }
        var resumed = _signedIn;
        _signedIn = true;
        // The first quotes after (re)authentication establish a fresh baseline.
        _awaitingInitialQuotes = true;
        // Clearing the arrival ticks makes the next batch behave as a first quote for every
        // symbol. Staleness shown from QuoteAgeMs starts over after each sign-in.
        QuoteTicks.Clear();
        _lastLiveQuoteBatch = null;
        Direction.Clear();
        KitchenEnvironment = auth.Environment;
        // The read-only flag from the server is ignored in assist mode. The rights there come from
        // Assist.
        var investor = !_assistMode && auth.ReadOnly;
        if (ReadOnly != investor)
        {
            ReadOnly = investor;
            Log("Network", investor ? "Signed in with the investor password: read only" : "Signed in with trading rights", JournalLevel.Info);
            Raise(SessionChange.Account);
        }
        _reconnectAttempt = 0;
        SupportsRiskSizing = auth.SupportsRiskSizing;
        _supportsMarketIntent = auth.SupportsMarketIntent;
        SetState(LinkState.Online, string.Empty);
        Log("Network", resumed ? $"Reconnected to {Server?.Name} as {Login}; resuming from event {LastSeq}" : $"Signed in to {Server?.Name} as {Login}", JournalLevel.Info);
        // A counter of 0 makes the next timer tick send a ping at once, because 1 % 12 == 1.
        _pingCounter = 0;
        // Receipts restored here become Requests whose envelope is an OrderLookupReq.
        // IsMarketReceipt is true for them, so the loop below sends them as forced lookups, never
        // as new orders.
        RestoreMarketReceipts();
        // Re-send anything that never got an answer: same id, so a duplicate cannot open two orders.
        foreach (var request in Requests.Values.OrderBy(r => r.StartedUtc).ToList())
        {
            // A market order is never re-sent. Its outcome is asked for by id instead, because a
            // second send could execute at a different price.
            if (IsMarketReceipt(request.Envelope))
            {
                request.Unknown = true;               // the old outcome wait is gone with its socket
                LookupMarketOrder(request, force: true);
                continue;
            }
            _connection?.Send(request.Envelope);
            Log("Trade", $"{request.Description}: re-sent with the same id after reconnect", JournalLevel.Info);
        }
        // A dealer order still waiting for its decision is asked again: the answer may have gone with
        // the old socket, and the lookup ends whichever state the dealer left it in (never a new send).
        foreach (var request in Dealer.Waiting.Where(r => r.Envelope != null).ToList())
        {
            // Without market intent support the old market order is not looked up again, and it
            // stays in the dealer's waiting list.
            if (IsMarketReceipt(request.Envelope!))
            {
                if (_supportsMarketIntent) SendOrderLookup(request.Envelope!.ClientMsgId);
            }
            else
                _connection?.Send(request.Envelope!);
            Log("Trade", $"{request.Description}: asking the dealer state again after reconnect", JournalLevel.Info);
        }
        Raise(SessionChange.Requests);
        _firstSignIn?.TrySetResult(null); _firstSignIn = null;
        // Resynced fires only when an earlier sign-in was accepted, never on the first one.
        if (resumed) Resynced?.Invoke();
    }

    private void ApplySnapshot(AccountSnapshot snapshot)
    {
        AccountName = snapshot.Name;
        Group = snapshot.Group;
        Currency = snapshot.Currency;
        Leverage = snapshot.Leverage;
        Balance = snapshot.Balance;
        Credit = snapshot.Credit;
        MarginCallLevel = snapshot.MarginCallLevel;
        StopOutLevel = snapshot.StopOutLevel;
        LastSeq = snapshot.LastSeq;
        Positions.Clear();
        // Positions with zero volume in a snapshot are left out, matching PositionUpdated below.
        foreach (var position in snapshot.Positions.Where(p => p.Volume > 0)) Positions[position.Id] = position;
        Orders.Clear();
        // _lastSeenOrders outlives the Orders entry just long enough for OrderRemoved to recover
        // the order's symbol and volume, which are needed for fill matching.
        foreach (var order in snapshot.Orders) { Orders[order.Id] = order; _lastSeenOrders[order.Id] = order; }
        Deals.Clear();
        Deals.AddRange(snapshot.RecentDeals.OrderBy(d => d.TimeUs).ThenBy(d => d.Id));
        // Without positions there is no margin, so a leftover margin call flag is cleared.
        if (Positions.Count == 0) MarginCall = false;
        Raise(SessionChange.Account | SessionChange.Positions | SessionChange.Orders | SessionChange.Deals);
    }

    private readonly Dictionary<long, PendingOrder> _lastSeenOrders = new();
    private readonly List<Deal> _unmatchedFills = new();

    private void Apply(AccountEvent accountEvent)
    {
        switch (accountEvent.EventCase)
        {
            case AccountEvent.EventOneofCase.PositionUpdated:
                // A zero or negative volume is treated as a close.
                if (accountEvent.PositionUpdated.Volume <= 0) Positions.Remove(accountEvent.PositionUpdated.Id);
                else Positions[accountEvent.PositionUpdated.Id] = accountEvent.PositionUpdated;
                Raise(SessionChange.Positions);
                break;
            case AccountEvent.EventOneofCase.PositionClosed:
                Positions.Remove(accountEvent.PositionClosed);
                if (Positions.Count == 0 && MarginCall) { MarginCall = false; Raise(SessionChange.Account); }
                Raise(SessionChange.Positions);
                break;
            case AccountEvent.EventOneofCase.OrderUpdated:
            {
                var order = accountEvent.OrderUpdated;
                // Activation means the order was a stop limit before this update, no longer is
                // one, and carries an activation time.
                var stopTrigger = Orders.TryGetValue(order.Id, out var before) && OrderRules.IsStopLimit(before.OrderType)
                    && !OrderRules.IsStopLimit(order.OrderType) && order.ActivatedUs > 0;
                Orders[order.Id] = order;
                _lastSeenOrders[order.Id] = order;
                if (stopTrigger)
                {
                    Log("Trade", $"Order #{order.Id} {SymbolName(order.SymbolId)}: stop limit activated at {Price(order.SymbolId, order.StopPrice)}, now a {order.OrderType} at {Price(order.SymbolId, order.Price)}", JournalLevel.Info);
                    StopLimitActivated?.Invoke(order);
                }
                Raise(SessionChange.Orders);
                break;
            }
            case AccountEvent.EventOneofCase.OrderRemoved:
                var removedId = accountEvent.OrderRemoved;
                Orders.Remove(removedId);
                _lastSeenOrders.Remove(removedId, out var removed);
                if (removed is not null)
                {
                    // A removal is matched to an earlier unmatched fill by symbol and volume
                    // alone. Two same-size orders on one symbol can therefore pair with each
                    // other's fills.
                    var partner = _unmatchedFills.FindIndex(
                        d => d.SymbolId == removed.SymbolId && d.Volume == removed.Volume);
                    if (partner >= 0) _unmatchedFills.RemoveAt(partner);
                    ClosedOrders.Add(new(removed, NowUs(), partner >= 0, false, ""));
                }
                Raise(SessionChange.Orders | SessionChange.Deals);
                break;
            case AccountEvent.EventOneofCase.DealAdded:
                var deal = accountEvent.DealAdded;
                Deals.Add(deal);
                if (deal.Kind == 4)
                {
                    // Kind 4 is formatted as a credit in DealText, and its profit field is added
                    // to Credit here.
                    Credit += deal.Profit;           // same amount the balance event carries
                    Raise(SessionChange.Account);
                }
                // A fill and its order's removal carry no mutual id and may arrive in either order:
                // match them by contents, remembering the most recent removals for as long as 2 s.
                if (deal.Reason == 4 && deal.Kind == 0)
                {
                    // The reverse case: the removal came first. The newest unfilled removal with
                    // the same symbol and volume within the last 2 s (2_000_000 µs) is marked
                    // filled.
                    var at = ClosedOrders.FindLastIndex(o => !o.Filled && o.Order.SymbolId == deal.SymbolId &&
                        o.Order.Volume == deal.Volume && NowUs() - o.RemovedUs < 2_000_000);
                    if (at >= 0) ClosedOrders[at] = ClosedOrders[at] with { Filled = true };
                    else
                    {
                        _unmatchedFills.Add(deal);
                        // Unmatched fills are capped at 20, and the oldest is dropped first, so
                        // fills whose removal never arrives cannot grow the list.
                        if (_unmatchedFills.Count > 20) _unmatchedFills.RemoveAt(0);
                    }
                }
                Log("Trade", DealText(deal), JournalLevel.Info);
                Raise(SessionChange.Deals);
                break;
            case AccountEvent.EventOneofCase.Balance:
                Balance = accountEvent.Balance;
                Raise(SessionChange.Account);
                break;
            case AccountEvent.EventOneofCase.MarginCall:
                MarginCall = accountEvent.MarginCall;
                Log("Trade", MarginCall ? "Margin call: margin level under the call level" : "Margin call cleared", MarginCall ? JournalLevel.Warning : JournalLevel.Info);
                Raise(SessionChange.Account);
                break;
            case AccountEvent.EventOneofCase.StopOut:
                Log("Trade", "Stop out: the kitchen closed positions", JournalLevel.Error);
                Raise(SessionChange.Account);
                break;
            case AccountEvent.EventOneofCase.MarginCallNotice:
                var notice = accountEvent.MarginCallNotice;   // one stamped moment, from one place
                Log("Trade", $"Margin call: equity {Fixed.Money(notice.Equity, false)}, margin {Fixed.Money(notice.Margin, false)}, free {Fixed.Money(notice.FreeMargin, false)}, level {Fixed.Percent(notice.MarginLevelBp)} (call {notice.MarginCallLevel}%, stop out {notice.StopOutLevel}%)", JournalLevel.Warning);
                MarginCallNoticed?.Invoke(notice);
                break;
            case AccountEvent.EventOneofCase.OrderExpired:
                var expired = accountEvent.OrderExpired;
                var dead = expired.Order ?? new PendingOrder();
                Orders.Remove(dead.Id);
                _lastSeenOrders.Remove(dead.Id);
                // Close the ex-order card once: a reconnect replay may carry the same removal again,
                // which must refresh the entry instead of listing the order twice.
                var seen = ClosedOrders.FindLastIndex(c => c.Order.Id == dead.Id);
                // A replayed expiry replaces the earlier card for that order instead of adding a
                // second one. A missing expiry time falls back to the local clock.
                var closedNow = new ClosedOrder(dead, expired.ExpiredUs > 0 ? expired.ExpiredUs : NowUs(),
                    false, true, expired.Reason);
                if (seen >= 0) ClosedOrders[seen] = closedNow; else ClosedOrders.Add(closedNow);
                Log("Trade", $"Order #{dead.Id} {SymbolName(dead.SymbolId)} {dead.OrderType} {Fixed.Lots(dead.Volume)} at {Price(dead.SymbolId, dead.Price)} expired ({expired.Reason})", JournalLevel.Info);
                OrderExpired?.Invoke(expired);
                Raise(SessionChange.Orders | SessionChange.Deals);
                break;
            case AccountEvent.EventOneofCase.OrderResult:
                // A result that arrives as a sequenced account event settles the request like a
                // direct answer, and it also removes the saved market receipt.
                ForgetMarketReceipt(accountEvent.OrderResult);
                Requests.Remove(accountEvent.OrderResult.ClientOrderId, out var request);
                ApplyDealer(accountEvent.OrderResult, request);
                if (request != null)
                {
                    request.Completion.TrySetResult(Outcome(accountEvent.OrderResult, request));
                    Raise(SessionChange.Requests);
                }
                break;
        }
    }

    private static bool IsMarketReceipt(Envelope envelope) => envelope.OrderLookupReq is not null ||
        envelope.PlaceOrderReq is { OrderType: OrderType.Market };

    private void RestoreMarketReceipts()
    {
        if (_marketReceipts is null || Server is not { } server) return;
        try
        {
            foreach (var item in _marketReceipts.Read(server, Login))
            {
                if (Requests.ContainsKey(item.Id)) continue;
                var lookup = new Envelope { ClientMsgId = item.Id, OrderLookupReq = new OrderLookupReq { ClientOrderId = item.Id } };
                Requests[item.Id] = new(item.Id, lookup, $"Market order {item.Id}", item.SymbolId) { Unknown = true };
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            Log("Trade", "Could not read saved market order references", JournalLevel.Warning);
        }
    }

    private void ForgetMarketReceipt(OrderResult result)
    {
        if (_marketReceipts is null || Server is not { } server || result.ClientOrderId.Length == 0 ||
            result.Status == "pending_dealer" || result.RejectReason == "DuplicateConflict") return;
        // The receipt is kept while a dealer still decides, and on DuplicateConflict, so the order
        // is looked up again later instead of being forgotten.
        try { _marketReceipts.Forget(server, Login, result.ClientOrderId); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Log("Trade", "The saved order reference will be checked again", JournalLevel.Warning);
        }
    }

    private void SendOrderLookup(string key)
    {
        _connection?.Send(new Envelope { ClientMsgId = key, OrderLookupReq = new OrderLookupReq { ClientOrderId = key } });
    }

    private void LookupMarketOrder(PendingRequest request, bool force)
    {
        // Without lookup support an unknown market order cannot be resolved, so its caller gets
        // expired_unknown. The entry itself stays in Requests.
        if (!_supportsMarketIntent)
        {
            request.Completion.TrySetResult(OrderOutcome.Failed("expired_unknown"));
            return;
        }
        var now = Environment.TickCount64;
        // A forced lookup (right after sign-in) bypasses the 15 s spacing. Every timer-driven
        // lookup respects it.
        if (!force && request.LastLookupTicks != 0 && now - request.LastLookupTicks < 15_000) return;
        request.LastLookupTicks = now;
        SendOrderLookup(request.Key);
    }

    private void OnOrderResult(Envelope envelope)
    {
        var result = envelope.OrderResult;
        ForgetMarketReceipt(result);
        // An unsolicited result has no message id, so its client order id is used as the key.
        var key = string.IsNullOrEmpty(envelope.ClientMsgId) ? result.ClientOrderId : envelope.ClientMsgId;
        // Offset = gateway send time minus local wall clock. For example, 1_700_000_000_500_000
        // against 1_700_000_000_000_000 gives +500_000 µs. ServerNowUs adds it back. Network delay
        // is not removed.
        if (result.Timings is { GatewaySentUs: > 0 } timings)
            _serverOffsetUs = timings.GatewaySentUs - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 1000;
        // The kitchen may answer past the client deadline; the outcome must still decide the state,
        // and its correlation id is the one sent (never invented).
        Requests.Remove(key, out var request);
        if (!string.IsNullOrEmpty(result.Status))
        {
            // The dealer book is keyed by client order id, so a result that lacks one takes the
            // key before it is applied.
            if (string.IsNullOrEmpty(result.ClientOrderId)) result.ClientOrderId = key;
            ApplyDealer(result, request);                          // healing; no-op for ordinary results
        }
        if (request == null) return;                               // a duplicate answer: the first one counted
        var outcome = Outcome(result, request);
        var text = !outcome.AwaitingDealer
            ? !result.Accepted
                ? $"{request.Description}: rejected ({result.RejectReason}) in {outcome.RoundTripMs} ms"
                : $"{request.Description}: done{(result.Price != 0 ? " at " + Price(request.SymbolId, result.Price) : "")} in {outcome.RoundTripMs} ms (kitchen {outcome.InsideKitchenUs} µs)"
            : $"{request.Description}: waiting for a dealer at {Price(request.SymbolId, result.Price)} (request #{result.DealingRequestId}) in {outcome.RoundTripMs} ms";
        Log("Trade", text, result.Accepted ? JournalLevel.Info : JournalLevel.Warning);
        request.Completion.TrySetResult(outcome);
        Raise(SessionChange.Requests);
    }

    private static OrderOutcome Outcome(OrderResult result, PendingRequest request)
    {
        // Time spent inside the gateway, in µs: its send stamp minus its receive stamp, or 0
        // without timings.
        var inside = result.Timings is null ? 0 : result.Timings.GatewaySentUs - result.Timings.GatewayReceivedUs;
        return new OrderOutcome(result.Accepted, result.RejectReason, result.Price, result.PositionId, result.OrderId,
            result.DealId, (int)request.Clock.ElapsedMilliseconds, inside, result.Status);
    }

    private void ApplyDealer(OrderResult result, PendingRequest? request)
    {
        var status = Dealer.Apply(result, Environment.TickCount64);
        if (!Dealer.TryGet(result.ClientOrderId, out var record)) return;
        if (request != null)
        {
            // The first envelope is kept, so a dealer order can be asked about again after a
            // reconnect.
            record.Envelope ??= request.Envelope;
            record.SymbolId = request.SymbolId;
            record.Description = request.Description;
        }
        else if (record.Description.Length == 0)
            record.Description = "Dealer request" + (result.DealingRequestId != 0 ? $" #{result.DealingRequestId}" : "");
        if (status == null) return;
        if (!status.IsPending)
            Log("Trade", status.Status == "filled"
                ? $"{status.Description}: the dealer filled it at {Price(status.SymbolId, status.FillPrice)} (position #{status.PositionId})"
                : $"{status.Description}: rejected by dealing ({status.Reason})",
                status.Status == "filled" ? JournalLevel.Info : JournalLevel.Warning);
        DealerChanged?.Invoke(status);
        Raise(SessionChange.Requests);
    }

    // ---- queries ---------------------------------------------------------
    /// <summary>The symbol's name, or <c>#</c> and its id when unknown.</summary>
    public string SymbolName(int id) => Symbols.TryGetValue(id, out var s) ? s.Name : "#" + id;

    /// <summary>The price in the symbol's digits, or the raw number when the symbol is unknown.</summary>
    public string Price(int symbolId, long price) => Symbols.TryGetValue(symbolId, out var s)
        ? Fixed.Price(price, s.Digits) : price.ToString(CultureInfo.InvariantCulture);

    public string DealText(Deal deal)
    {
        return deal.Kind switch
        {
            0 => $"Deal #{deal.Id}: {(deal.Side == Side.Buy ? "buy" : "sell")} {Fixed.Lots(deal.Volume)} {DealExecution.BookedSymbol(deal)} at {DealExecution.BookedPrice(deal)} (position #{deal.PositionId})",
            1 => $"Deal #{deal.Id}: close {Fixed.Lots(deal.Volume)} {DealExecution.BookedSymbol(deal)} at {DealExecution.BookedPrice(deal)}, profit {Fixed.Money(deal.Profit, false)}",
            4 => $"Deal #{deal.Id}: credit {Fixed.Money(deal.Profit, true)}",
            HistorySums.DividendKind => $"Deal #{deal.Id}: dividend {Fixed.Money(deal.Profit, true)} on position #{deal.PositionId} ({(deal.Side == Side.Buy ? "buy" : "sell")} {Fixed.Lots(deal.Volume)} {(deal.ExecutionSymbol.Length > 0 ? deal.ExecutionSymbol : SymbolName(deal.SymbolId))})",
            _ => $"Deal #{deal.Id}: balance {Fixed.Money(deal.Profit, true)}",
        };
    }

    /// <summary>
    /// Local monotonic age of the last quote for a symbol: null when none ever arrived,
    /// otherwise milliseconds since the update.
    /// </summary>
    public long? QuoteAgeMs(int symbolId) =>
        QuoteTicks.TryGetValue(symbolId, out var stamp) ? Environment.TickCount64 - stamp : null;

    // ---- journal -----------------------------------------------------------
    /// <summary>Raised after each entry, so the host can keep the same trail on disk.</summary>
    public event Action<JournalEntry>? JournalWritten;

    public void Log(string source, string message, JournalLevel level)
    {
        Journal.Add(new JournalEntry(DateTime.UtcNow, source, message, level));
        // The journal keeps the newest 2000 entries. Older ones are dropped from the front, while
        // JournalWritten still sees every entry.
        if (Journal.Count > MaxJournal) Journal.RemoveRange(0, Journal.Count - MaxJournal);
        JournalWritten?.Invoke(Journal[^1]);
        Raise(SessionChange.Journal);
    }

    private void ClearAccount()
    {
        KitchenEnvironment = string.Empty;
        ReadOnly = false;
        Symbols.Clear();
        SymbolOrder.Clear();
        Quotes.Clear();
        QuoteTicks.Clear();
        _lastLiveQuoteBatch = null;
        Direction.Clear();
        Market.Clear();
        Positions.Clear();
        Dealer.Clear();
        Orders.Clear();
        Deals.Clear();
        ClosedOrders.Clear();
        _lastSeenOrders.Clear();
        Alerts.Clear();
        Metrics = null;
        MarginCall = false;
        AccountName = Group = string.Empty;
        Raise(SessionChange.Symbols | SessionChange.Quotes | SessionChange.Account | SessionChange.Positions |
              SessionChange.Orders | SessionChange.Deals | SessionChange.Metrics | SessionChange.Alerts);
    }

    private void Raise(SessionChange change) => Changed?.Invoke(change);
    /// <summary>
    /// Wall-clock microseconds at millisecond resolution: the last three digits are always zero.
    /// </summary>
    public static long NowUs() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 1000;
}
