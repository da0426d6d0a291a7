// Stand-in: part of the stand-in trading server (stubs/TradingServer), not the real one.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using BelraTor.Contracts.Client.V1;

namespace BelraTor.Stubs;

/// <summary>The stand-in's state and its answers to every request of the client protocol. One lock
/// guards everything: requests, and the price tick that moves quotes and triggers orders and alerts.</summary>
public sealed class Kitchen
{
    private const long Money = 100_000_000;
    private readonly object _gate = new();
    private readonly Dictionary<int, Instrument> _instruments = new();
    private readonly Dictionary<long, Account> _accounts = new();
    private readonly Dictionary<string, (long Login, long ExpiresMs)> _tokens = new();
    /// <summary>Assist tickets: the one-shot ones of the accounts file, then the resume ticket of each session begun.</summary>
    private readonly Dictionary<string, (long Login, AssistSessionInfo Session)> _tickets = new();
    private readonly List<Link> _links = new();
    private long _nextId = 1;

    public string ServerName { get; private set; } = "BelraTor-Stand-in";
    public string ServerId => IdOf(ServerName);
    /// <summary>The brokers the directory lists, from the accounts file.</summary>
    public List<DirectoryBroker> Brokers { get; } = new();

    /// <summary>A server's id: 32 hex digits of its name's hash.</summary>
    public static string IdOf(string serverName) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(serverName)))[..32];

    public static long NowUs() => (DateTime.UtcNow.Ticks - DateTime.UnixEpoch.Ticks) / 10;

    /// <summary>Reads the accounts file: <c>broker</c>, <c>server</c>, <c>account</c>, <c>assist</c> and <c>symbol</c>
    /// lines (see accounts.txt).</summary>
    public static Kitchen Load(string text)
    {
        var kitchen = new Kitchen();
        var now = NowUs();
        foreach (var raw in text.Split('\n'))
        {
            var f = raw.Trim().Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            if (f.Length == 0 || f[0].StartsWith('#')) continue;
            switch (f[0])
            {
                case "broker":
                    kitchen.Brokers.Add(new DirectoryBroker(f[1], string.Join(' ', f[2..]), new()));
                    break;
                case "server":
                    // A server with no address is this one; either way the broker line above lists it.
                    var url = f.Skip(2).FirstOrDefault(x => x.Contains("://"));
                    if (url is null) kitchen.ServerName = f[1];
                    kitchen.Brokers.LastOrDefault()?.Servers.Add(new DirectoryServer(f[1], url, f.Skip(2).Contains("demo")));
                    break;
                case "account":
                    var account = new Account { Login = long.Parse(f[1]), Password = f[2], Currency = f[3], Leverage = int.Parse(f[4]),
                        Group = f[6], Name = $"Account {f[1]}", TotpSecret = f.Skip(7).FirstOrDefault(x => x != "dealer") ?? string.Empty,
                        Dealer = f.Skip(7).Contains("dealer") };
                    kitchen.Deposit(account, Scaled(f[5], 8), now);
                    kitchen._accounts[account.Login] = account;
                    break;
                case "assist":
                    kitchen._tickets[f[1]] = (long.Parse(f[2]), new AssistSessionInfo { ManagerLogin = long.Parse(f[3]), ManagerName = string.Join(' ', f[4..]) });
                    break;
                case "symbol":
                    var digits = int.Parse(f[3]);
                    var mode = f.Length > 9 ? int.Parse(f[9]) : 0;
                    var info = new SymbolInfo { Id = kitchen._instruments.Count + 1, Name = f[1], Path = $"{f[2]}\\{f[1]}", Digits = digits,
                        ContractSize = long.Parse(f[4]), BaseCcy = f[5], ProfitCcy = f[6], MarginCcy = mode == 1 ? f[6] : f[5], CalcMode = mode,
                        MinVolume = 100, MaxVolume = 1_000_000, VolumeStep = 100, TickSize = 1, MaxLeverage = f.Length > 11 ? int.Parse(f[11]) : 0 };
                    kitchen._instruments[info.Id] = new Instrument(info, Scaled(f[7], digits), long.Parse(f[8]), now,
                        f.Length > 10 && f[10] != "-" ? Instrument.ParseHours(f[10]) : null);
                    break;
                default:
                    throw new FormatException($"Unknown line in the accounts file: {raw.Trim()}");
            }
        }
        return kitchen;
    }

    private static long Scaled(string text, int digits) =>
        (long)Math.Round(decimal.Parse(text, CultureInfo.InvariantCulture) * (decimal)Math.Pow(10, digits));

    private long NextId() => _nextId++;

    // ---- links -------------------------------------------------------------
    public void Attach(Link link) { lock (_gate) _links.Add(link); }

    public void Detach(Link link) { lock (_gate) _links.Remove(link); }

    public void CloseAll() { lock (_gate) foreach (var link in _links) link.Abort(); }

    private IEnumerable<Link> LinksOf(Account account) => _links.Where(l => l.Account == account).ToList();

    private static Envelope Stamped(Envelope envelope)
    {
        envelope.ServerTsUs = NowUs();
        return envelope;
    }

    // ---- requests ------------------------------------------------------------
    public void Handle(Link link, Envelope request)
    {
        var received = NowUs();
        var id = request.ClientMsgId;
        lock (_gate)
        {
            if (request.BodyCase != Envelope.BodyOneofCase.PingReq) link.ActiveUs = received;
            switch (request.BodyCase)
            {
                case Envelope.BodyOneofCase.PingReq:
                    link.Send(new Envelope { PingResp = new PingResp { ClientTsUs = request.PingReq.ClientTsUs } });
                    return;
                case Envelope.BodyOneofCase.AuthReq:
                    Auth(link, id, request.AuthReq);
                    return;
                case Envelope.BodyOneofCase.DemoSignupReq:
                    Signup(link, id, request.DemoSignupReq);
                    return;
                case Envelope.BodyOneofCase.SignOutReq:
                    SignOut(link, id, request.SignOutReq);
                    return;
            }
            if (link.Account is not { } account)
            {
                link.Send(Error(id, "not_signed_in"));
                return;
            }
            switch (request.BodyCase)
            {
                case Envelope.BodyOneofCase.ResumeReq:
                    Resume(link, account, request.ResumeReq.LastSeq);
                    break;
                case Envelope.BodyOneofCase.HistoryReq:
                    var h = request.HistoryReq;
                    if (!_instruments.TryGetValue(h.SymbolId, out var instrument)) link.Send(Error(id, "unknown_symbol"));
                    else if (h.TimeframeSec < 60 || h.TimeframeSec % 60 != 0) link.Send(Error(id, "bad_timeframe"));
                    else link.Send(new Envelope { ClientMsgId = id, HistoryResp = new HistoryResp { SymbolId = h.SymbolId, TimeframeSec = h.TimeframeSec,
                        Bars = { instrument.History(h.TimeframeSec, Math.Clamp(h.Count, 1, 5000), h.BeforeSec) } } });
                    break;
                case Envelope.BodyOneofCase.PlaceOrderReq:
                    Trade(link, account, id, received, () => Place(account, request.PlaceOrderReq));
                    break;
                case Envelope.BodyOneofCase.ClosePositionReq:
                    Trade(link, account, id, received, () => Close(account, request.ClosePositionReq.PositionId, request.ClosePositionReq.Volume, 0, id));
                    break;
                case Envelope.BodyOneofCase.ModifyPositionReq:
                    Trade(link, account, id, received, () => ModifyPosition(account, request.ModifyPositionReq));
                    break;
                case Envelope.BodyOneofCase.ModifyOrderReq:
                    Trade(link, account, id, received, () => ModifyOrder(account, request.ModifyOrderReq));
                    break;
                case Envelope.BodyOneofCase.CancelOrderReq:
                    Trade(link, account, id, received, () => Cancel(account, request.CancelOrderReq.OrderId));
                    break;
                case Envelope.BodyOneofCase.OrderLookupReq:
                    var key = request.OrderLookupReq.ClientOrderId;
                    link.Send(new Envelope { ClientMsgId = id, OrderLookupResp = new OrderLookupResp { ClientOrderId = key,
                        Result = account.Results.TryGetValue(key, out var known) ? Sent(known) : null } });
                    break;
                case Envelope.BodyOneofCase.SetAlertReq:
                    var set = request.SetAlertReq;
                    if (!_instruments.ContainsKey(set.SymbolId)) link.Send(Error(id, "unknown_symbol"));
                    else if (set.Price <= 0) link.Send(Error(id, "invalid_price"));
                    else
                    {
                        account.Alerts.Add(new PriceAlert { Id = NextId(), SymbolId = set.SymbolId, PriceKind = set.PriceKind,
                            Condition = set.Condition, Price = set.Price, Note = set.Note, CreatedUs = NowUs() });
                        link.Send(Alerts(id, account));
                    }
                    break;
                case Envelope.BodyOneofCase.DeleteAlertReq:
                    if (account.Alerts.RemoveAll(a => a.Id == request.DeleteAlertReq.AlertId) == 0) link.Send(Error(id, "not_found"));
                    else link.Send(Alerts(id, account));
                    break;
                case Envelope.BodyOneofCase.TradeHistoryReq:
                    link.Send(new Envelope { ClientMsgId = id, TradeHistoryResp = TradeHistory(account, request.TradeHistoryReq) });
                    break;
                case Envelope.BodyOneofCase.RiskSizeReq:
                    link.Send(new Envelope { ClientMsgId = id, RiskSizeResp = RiskSize(account, request.RiskSizeReq) });
                    break;
                default:
                    link.Send(Error(id, "unsupported"));
                    break;
            }
        }
    }

    private static Envelope Error(string id, string code) =>
        new() { ClientMsgId = id, Error = new ErrorResp { Code = code, Message = code.Replace('_', ' ') } };

    private static Envelope Alerts(string id, Account account) =>
        new() { ClientMsgId = id, AlertList = new AlertList { Alerts = { account.Alerts.Select(a => a.Clone()) } } };

    // ---- sign-in, sign-up and sign-out -------------------------------------------
    private void Auth(Link link, string id, AuthReq request)
    {
        Account? account = null;
        AssistSessionInfo? assist = null;
        string error;
        var nowMs = NowUs() / 1000;
        if (request.SessionToken.Length > 0)
        {
            error = "invalid_session";
            if (_tokens.TryGetValue(request.SessionToken, out var held) && held.Login == request.Login && held.ExpiresMs > nowMs)
                account = _accounts[held.Login];
        }
        else if (request.AssistTicket.Length > 0)
        {
            error = "invalid_ticket";
            if ((assist = Assist(request.AssistTicket, request.Login, nowMs)) is not null) account = _accounts[request.Login];
        }
        else if (_accounts.TryGetValue(request.Login, out var named) && named.Password == request.Password)
        {
            error = request.TotpCode.Length == 0 ? "totp_required" : "totp_wrong";
            if (named.TotpSecret.Length == 0 || Totp.Verify(named.TotpSecret, request.TotpCode, nowMs / 1000)) account = named;
        }
        else error = "invalid_credentials";
        if (account is null)
        {
            link.Send(new Envelope { ClientMsgId = id, AuthResp = new AuthResp { Ok = false, Error = error } });
            return;
        }
        SignIn(link, id, account, assist?.ResumeTicket ?? (request.SessionToken.Length > 0 ? request.SessionToken : NewToken(account)), assist);
    }

    /// <summary>The assist session a ticket opens on the login, or null. A ticket of the accounts file is spent on
    /// its first use, which starts the session (an hour long, ended after 15 idle minutes); the session's resume
    /// ticket rejoins it while it lasts.</summary>
    private AssistSessionInfo? Assist(string ticket, long login, long nowMs)
    {
        if (!_tickets.TryGetValue(ticket, out var held) || held.Login != login || !_accounts.ContainsKey(login)) return null;
        var session = held.Session;
        if (session.SessionId.Length == 0)
        {
            _tickets.Remove(ticket);
            session.SessionId = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(8));
            session.EndsMs = nowMs + 3_600_000;
            session.IdleSeconds = 900;
            session.ResumeTicket = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(24));
            _tickets[session.ResumeTicket] = held;
        }
        return session.EndsMs > nowMs ? session : null;
    }

    /// <summary>Ends the link's assist session: its resume ticket is spent and the link signed out.</summary>
    private void EndAssist(Link link, string id, SignOutResp answer)
    {
        _tickets.Remove(link.Assist!.ResumeTicket);
        link.Account = null;
        link.Assist = null;
        link.Send(new Envelope { ClientMsgId = id, SignOutResp = answer });
    }

    /// <summary>A session token for the account, good for 30 days.</summary>
    private string NewToken(Account account)
    {
        var token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(24));
        _tokens[token] = (account.Login, NowUs() / 1000 + 30L * 24 * 3600 * 1000);
        return token;
    }

    /// <summary>The answer to a sign-in, then, unasked, everything the client shows. An assist session's token is
    /// its resume ticket, which the answer carries instead of a session token.</summary>
    private void SignIn(Link link, string id, Account account, string token, AssistSessionInfo? assist = null)
    {
        link.Account = account;
        link.Token = token;
        link.Assist = assist;
        link.Send(new Envelope { ClientMsgId = id, AuthResp = new AuthResp { Ok = true, ServerName = ServerName, ServerId = ServerId,
            SessionToken = assist is null ? token : string.Empty, SessionExpiresMs = assist is null ? _tokens[token].ExpiresMs : 0,
            Assist = assist?.Clone(), Environment = account.IsDemo ? "DEMO" : "LIVE", SupportsMarketIntent = true, SupportsRiskSizing = true } });
        link.Send(new Envelope { SymbolList = new SymbolList { Symbols = { _instruments.Values.Select(i =>
        {
            var symbol = i.Info.Clone();
            symbol.EffectiveLeverage = Leverage(account, symbol);
            return symbol;
        }) } } });
        link.Send(new Envelope { MarketStatus = new MarketStatusList { Full = true, Statuses = { _instruments.Values.Select(i => i.Status(NowUs())) } } });
        link.Send(new Envelope { AccountSnapshot = Snapshot(account) });
        link.Send(new Envelope { QuoteBatch = new QuoteBatch { IsSnapshot = true, Quotes = { _instruments.Values.Select(i => i.Quote) } } });
        link.Send(new Envelope { AccountMetrics = Metrics(account) });
        link.Send(Alerts(string.Empty, account));
    }

    private static AccountSnapshot Snapshot(Account account) => new()
    {
        Login = account.Login, Name = account.Name, Group = account.Group, Currency = account.Currency, Leverage = account.Leverage,
        Balance = account.Balance, Credit = account.Credit, LastSeq = account.Seq,
        MarginCallLevel = account.MarginCallLevel, StopOutLevel = account.StopOutLevel,
        Positions = { account.Positions.Values.Select(p => p.Clone()) },
        Orders = { account.Orders.Values.Select(o => o.Clone()) },
        RecentDeals = { account.Deals.TakeLast(100).Select(d => d.Clone()) },
    };

    private static readonly Regex Phone = new(@"^\+[1-9][0-9]{6,14}$");

    /// <summary>Opens a demo account, then signs the same socket in to it.</summary>
    private void Signup(Link link, string id, DemoSignupReq request)
    {
        var born = DateOnly.TryParseExact(request.BirthDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date);
        var bad = request.FirstName.Trim().Length == 0 ? "first_name"
            : request.LastName.Trim().Length == 0 ? "last_name"
            : !request.Email.Contains('@') ? "email"
            : !Phone.IsMatch(request.Phone) ? "phone"
            : request.Country.Length != 2 ? "country"
            : !born || date.AddYears(18) > DateOnly.FromDateTime(DateTime.UtcNow) ? "birth_date"
            : null;
        if (bad is not null)
        {
            link.Send(new Envelope { ClientMsgId = id, DemoSignupResp = new DemoSignupResp { Ok = false, Error = "invalid_" + bad,
                Message = $"The {bad.Replace('_', ' ')} is not valid" } });
            return;
        }
        var account = new Account { Login = _accounts.Count == 0 ? 1001 : _accounts.Keys.Max() + 1,
            Password = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(5)), Name = $"{request.FirstName.Trim()} {request.LastName.Trim()}",
            Group = "Demo\\Standard", Currency = "USD", Leverage = 100 };
        Deposit(account, 10_000 * Money, NowUs());
        _accounts[account.Login] = account;
        link.Send(new Envelope { ClientMsgId = id, DemoSignupResp = new DemoSignupResp { Ok = true, Login = account.Login,
            Password = account.Password, Group = account.Group, Currency = account.Currency, Leverage = account.Leverage,
            Balance = (account.Balance / (decimal)Money).ToString("0.00", CultureInfo.InvariantCulture), Message = $"Demo account {account.Login} opened" } });
        SignIn(link, string.Empty, account, NewToken(account));
    }

    /// <summary>On a signed-in socket: ends this device's token, or every token of the login, or its assist
    /// session. On a fresh socket: ends the stored token it names.</summary>
    private void SignOut(Link link, string id, SignOutReq request)
    {
        if (link.Assist is not null)
        {
            EndAssist(link, id, new SignOutResp { Ok = true, AllDevices = request.AllDevices });
            return;
        }
        var login = link.Account?.Login ?? request.Login;
        var token = link.Account is null ? request.SessionToken : link.Token;
        if (!_tokens.TryGetValue(token, out var held) || held.Login != login)
        {
            link.Send(new Envelope { ClientMsgId = id, SignOutResp = new SignOutResp { Ok = false, Error = "invalid_session" } });
            return;
        }
        var ended = request.AllDevices ? _tokens.Where(t => t.Value.Login == login).Select(t => t.Key).ToList() : [token];
        foreach (var t in ended) _tokens.Remove(t);
        link.Account = null;
        link.Send(new Envelope { ClientMsgId = id, SignOutResp = new SignOutResp { Ok = true, AllDevices = request.AllDevices } });
        foreach (var other in _links.Where(l => l != link && l.Account is not null && ended.Contains(l.Token)))
        {
            other.Account = null;
            other.Send(new Envelope { SignOutResp = new SignOutResp { Ended = true, Reason = "signed_out" } });
        }
    }

    private void Resume(Link link, Account account, long lastSeq)
    {
        // Events older than the ones kept are covered by a fresh snapshot.
        if (account.Events.Count == 0 || account.Events[0].Seq > lastSeq + 1)
            link.Send(new Envelope { AccountSnapshot = Snapshot(account) });
        else
            foreach (var e in account.Events.Where(e => e.Seq > lastSeq)) link.Send(e);
    }

    // ---- account events and money ---------------------------------------------
    private void Emit(Account account, AccountEvent accountEvent)
    {
        var envelope = Stamped(new Envelope { Seq = ++account.Seq, AccountEvent = accountEvent });
        account.Events.Add(envelope);
        if (account.Events.Count > 5000) account.Events.RemoveAt(0);
        foreach (var link in LinksOf(account)) link.Send(envelope);
    }

    private void Deposit(Account account, long amount, long nowUs)
    {
        account.Balance += amount;
        account.Deals.Add(new Deal { Id = NextId(), Kind = 2, Profit = amount, TimeUs = nowUs });
    }

    private Deal Book(Account account, Deal deal)
    {
        deal.Id = NextId();
        deal.TimeUs = NowUs();
        account.Deals.Add(deal);
        Emit(account, new AccountEvent { DealAdded = deal.Clone() });
        return deal;
    }

    private static long DivRound(Int128 numerator, Int128 denominator)
    {
        // Half to even, as the client rounds.
        var q = Int128.DivRem(numerator, denominator);
        var twice = Int128.Abs(q.Remainder) * 2;
        if (twice > Int128.Abs(denominator) || twice == Int128.Abs(denominator) && !Int128.IsEvenInteger(q.Quotient))
            q.Quotient += (numerator < 0) != (denominator < 0) ? -1 : 1;
        return (long)q.Quotient;
    }

    private static long Pow10(int digits) => (long)Math.Pow(10, digits);

    /// <summary>Money (1e-8) in <paramref name="from"/> converted to <paramref name="to"/> through a symbol
    /// that quotes the pair; null when none does. An amount goes at the rate against it (a gain at the lower
    /// value, a loss at the larger); a margin at the rate of its trade's <paramref name="side"/>, as TradeCalc does.</summary>
    private long? InCurrency(long amount, string from, string to, Side? side = null)
    {
        if (from == to) return amount;
        var low = side is { } s ? s == Side.Sell : amount >= 0;
        foreach (var i in _instruments.Values.OrderBy(i => i.Info.Id))
        {
            var unit = Pow10(i.Info.Digits);
            if (i.Info.BaseCcy == from && i.Info.ProfitCcy == to) return DivRound(amount * (Int128)(low ? i.Bid : i.Ask), unit);
            if (i.Info.BaseCcy == to && i.Info.ProfitCcy == from) return DivRound(amount * (Int128)unit, low ? i.Ask : i.Bid);
        }
        return null;
    }

    private long? Profit(Account account, Instrument instrument, long priceDiff, long volume) =>
        InCurrency(DivRound(priceDiff * (Int128)instrument.Info.ContractSize * volume * Money, (Int128)Pow10(instrument.Info.Digits) * 10_000),
            instrument.Info.ProfitCcy, account.Currency);

    private long? Profit(Account account, Position position)
    {
        var instrument = _instruments[position.SymbolId];
        var diff = position.Side == Side.Buy ? instrument.Bid - position.OpenPrice : position.OpenPrice - instrument.Ask;
        return Profit(account, instrument, diff, position.Volume);
    }

    /// <summary>The account's leverage, capped by the symbol's own where it has one.</summary>
    private static int Leverage(Account account, SymbolInfo info) =>
        info.MaxLeverage > 0 ? Math.Min(account.Leverage, info.MaxLeverage) : account.Leverage;

    private long? Margin(Account account, Instrument instrument, Side side, long volume)
    {
        var info = instrument.Info;
        var leverage = Leverage(account, info);
        var units = volume * (Int128)info.ContractSize * Money;
        units = info.CalcMode == 1
            ? DivRound(units * (side == Side.Buy ? instrument.Ask : instrument.Bid), 10_000 * (Int128)leverage * Pow10(info.Digits))
            : DivRound(units, 10_000 * (Int128)leverage);
        return InCurrency((long)units, info.MarginCcy, account.Currency, side);
    }

    private AccountMetrics Metrics(Account account)
    {
        var equity = account.Balance + account.Credit + account.Positions.Values.Sum(p => Profit(account, p) ?? 0);
        // Both sides of one symbol weigh the larger side only.
        var margin = account.Positions.Values.GroupBy(p => p.SymbolId).Sum(g =>
            Math.Max(g.Where(p => p.Side == Side.Buy).Sum(p => Margin(account, _instruments[g.Key], p.Side, p.Volume) ?? 0),
                g.Where(p => p.Side == Side.Sell).Sum(p => Margin(account, _instruments[g.Key], p.Side, p.Volume) ?? 0)));
        return new AccountMetrics { Balance = account.Balance, Equity = equity, Margin = margin, FreeMargin = equity - margin,
            MarginLevelBp = margin > 0 ? (long)((Int128)equity * 10_000 / margin) : 0 };
    }

    /// <summary>Sends the metrics when they changed; raises (with its notice) and clears the margin call, and
    /// stops out the worst position while the margin level is under the stop-out level.</summary>
    private void Publish(Account account)
    {
        var metrics = Metrics(account);
        while (metrics.Margin > 0 && metrics.MarginLevelBp < account.StopOutLevel * 100L)
        {
            Emit(account, new AccountEvent { StopOut = true });
            var worst = account.Positions.Values.MinBy(p => Profit(account, p) ?? 0)!;
            if (!Close(account, worst.Id, 0, 3, string.Empty).Accepted) break;
            metrics = Metrics(account);
        }
        var call = metrics.Margin > 0 && metrics.MarginLevelBp < account.MarginCallLevel * 100L;
        if (call != account.MarginCall)
        {
            account.MarginCall = call;
            Emit(account, new AccountEvent { MarginCall = call });
            if (call)
                Emit(account, new AccountEvent { MarginCallNotice = new MarginCallNotice { Equity = metrics.Equity, Margin = metrics.Margin,
                    FreeMargin = metrics.FreeMargin, MarginLevelBp = metrics.MarginLevelBp, MarginCallLevel = account.MarginCallLevel,
                    StopOutLevel = account.StopOutLevel, TimeUs = NowUs() } });
        }
        if (metrics.Equals(account.LastMetrics)) return;
        account.LastMetrics = metrics;
        var envelope = Stamped(new Envelope { AccountMetrics = metrics });
        foreach (var link in LinksOf(account)) link.Send(envelope);
    }

    // ---- trading ------------------------------------------------------------------
    /// <summary>Runs a trade request once per id: sent again (after a reconnect), it gets the first answer.</summary>
    private void Trade(Link link, Account account, string id, long receivedUs, Func<OrderResult> run)
    {
        if (!account.Results.TryGetValue(id, out var result))
        {
            result = run();
            result.ClientOrderId = id;
            result.Timings = new OrderTimings { GatewayReceivedUs = receivedUs, CoreDoneUs = NowUs() };
            if (id.Length > 0) account.Results[id] = result;
            Publish(account);
        }
        link.Send(new Envelope { ClientMsgId = id, OrderResult = Sent(result) });
    }

    /// <summary>A copy of a stored answer stamped with the time it leaves.</summary>
    private static OrderResult Sent(OrderResult result)
    {
        var answer = result.Clone();
        answer.Timings.GatewaySentUs = NowUs();
        return answer;
    }

    private static OrderResult Reject(string reason) => new() { Accepted = false, RejectReason = reason };

    private static bool IsBuy(OrderType type) => type is OrderType.BuyLimit or OrderType.BuyStop or OrderType.BuyStopLimit;

    private static bool IsStopLimit(OrderType type) => type is OrderType.BuyStopLimit or OrderType.SellStopLimit;

    /// <summary>A buy's stop-loss sits below the reference and its take-profit above; a sell's the other way round.</summary>
    private static bool StopsValid(bool buy, long reference, long sl, long tp) =>
        sl >= 0 && tp >= 0 && (buy ? (sl == 0 || sl < reference) && (tp == 0 || tp > reference)
            : (sl == 0 || sl > reference) && (tp == 0 || tp < reference));

    private static bool PriceValid(OrderType type, long price, Instrument i) => type switch
    {
        OrderType.BuyLimit => price > 0 && price < i.Ask,
        OrderType.SellLimit => price > i.Bid,
        OrderType.BuyStop or OrderType.BuyStopLimit => price > i.Ask,
        _ => price > 0 && price < i.Bid,
    };

    private static bool VolumeValid(SymbolInfo s, long volume) =>
        volume >= s.MinVolume && volume <= s.MaxVolume && volume % s.VolumeStep == 0;

    /// <summary>The expiry time of an order, or -1 when it is not acceptable. Day orders end at the next
    /// 17:00 New York.</summary>
    private static long Expiry(OrderExpiration kind, long expiresUs, long nowUs)
    {
        if (kind == OrderExpiration.Gtd) return expiresUs > nowUs ? expiresUs : -1;
        if (kind != OrderExpiration.Day) return 0;
        var zone = TimeZoneInfo.TryFindSystemTimeZoneById("America/New_York", out var found) ? found
            : TimeZoneInfo.CreateCustomTimeZone("New York", TimeSpan.FromHours(-5), "New York", "New York");
        var local = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UnixEpoch.AddTicks(nowUs * 10), zone);
        var end = local.Date.AddHours(17);
        if (end <= local) end = end.AddDays(1);
        return (TimeZoneInfo.ConvertTimeToUtc(end, zone).Ticks - DateTime.UnixEpoch.Ticks) / 10;
    }

    /// <summary>Places an order. A dealer account's market order is answered pending and queued for the dealer,
    /// who places it again, <paramref name="dealt"/>, a moment later.</summary>
    private OrderResult Place(Account account, PlaceOrderReq request, bool dealt = false)
    {
        if (!_instruments.TryGetValue(request.SymbolId, out var instrument)) return Reject("UnknownSymbol");
        if (!instrument.Open) return Reject("MarketClosed");
        if (!VolumeValid(instrument.Info, request.Volume)) return Reject("InvalidVolume");
        // A position whose profit can't be turned into the account currency could be neither valued nor closed.
        if (Profit(account, instrument, 0, request.Volume) is null) return Reject("NoQuote");
        if (request.OrderType == OrderType.Market)
        {
            var buy = request.Side == Side.Buy;
            if (!StopsValid(buy, buy ? instrument.Bid : instrument.Ask, request.Sl, request.Tp)) return Reject("InvalidStops");
            if (!account.Dealer || dealt)
                return Open(account, instrument, buy, request.Volume, request.Sl, request.Tp, request.TrailingPoints, 0, NextId(), request.ClientOrderId);
            var pending = new OrderResult { Accepted = true, Status = "pending_dealer", Price = buy ? instrument.Ask : instrument.Bid,
                DealingRequestId = NextId(), DealingDeadlineUs = NowUs() + 10_000_000 };
            account.Dealing.Add((request, pending));
            return pending;
        }
        var stopLimit = IsStopLimit(request.OrderType);
        if (!PriceValid(request.OrderType, request.Price, instrument) || stopLimit && request.StopLimitPrice <= 0) return Reject("InvalidPrice");
        if (!StopsValid(IsBuy(request.OrderType), stopLimit ? request.StopLimitPrice : request.Price, request.Sl, request.Tp))
            return Reject("InvalidStops");
        var now = NowUs();
        var expires = Expiry(request.Expiration, request.ExpiresUs, now);
        if (expires < 0) return Reject("InvalidExpiration");
        var order = new PendingOrder { Id = NextId(), SymbolId = request.SymbolId, OrderType = request.OrderType, Volume = request.Volume,
            Price = request.Price, Sl = request.Sl, Tp = request.Tp, TimeUs = now, StopLimitPrice = stopLimit ? request.StopLimitPrice : 0,
            Expiration = request.Expiration, ExpiresUs = expires, TrailingPoints = request.TrailingPoints };
        account.Orders[order.Id] = order;
        account.OrderKeys[order.Id] = request.ClientOrderId;
        Emit(account, new AccountEvent { OrderUpdated = order.Clone() });
        return new OrderResult { Accepted = true, OrderId = order.Id, Price = order.Price };
    }

    /// <summary>Opens a position at the market price, if the free margin holds it: the margin it adds is no more
    /// than the free margin before it.</summary>
    private OrderResult Open(Account account, Instrument instrument, bool buy, long volume, long sl, long tp, long trailing, int reason,
        long orderId, string key)
    {
        var price = buy ? instrument.Ask : instrument.Bid;
        var position = new Position { Id = NextId(), SymbolId = instrument.Info.Id, Side = buy ? Side.Buy : Side.Sell, Volume = volume,
            OpenPrice = price, OpenTimeUs = NowUs(), Sl = sl, Tp = tp, TrailingPoints = trailing };
        var equity = Metrics(account).Equity;
        account.Positions[position.Id] = position;
        if (Margin(account, instrument, position.Side, volume) is null || Metrics(account).Margin > equity)
        {
            account.Positions.Remove(position.Id);
            return Reject("NoMoney");
        }
        Emit(account, new AccountEvent { PositionUpdated = position.Clone() });
        var deal = Book(account, new Deal { PositionId = position.Id, SymbolId = position.SymbolId, Kind = 0, Side = position.Side,
            Volume = volume, Price = price, Reason = reason });
        if (reason == 0) History(account, orderId, position.SymbolId, OrderType.Market, position.Side, volume, price, sl, tp, key, position.Id);
        return new OrderResult { Accepted = true, Price = price, PositionId = position.Id, OrderId = orderId, DealId = deal.Id };
    }

    private void History(Account account, long orderId, int symbolId, OrderType type, Side side, long volume, long price, long sl, long tp,
        string key, long positionId) =>
        account.OrderHistory.Add(new HistoryOrder { Id = orderId, SymbolId = symbolId, OrderType = type, Side = side, Volume = volume,
            Price = price, FillPrice = price, Sl = sl, Tp = tp, PlacedUs = NowUs(), DoneUs = NowUs(), State = HistoryOrderState.HistoryOrderFilled,
            ClientOrderId = key, PositionId = positionId });

    /// <summary>Closes all or part of a position at the market price and books the profit.
    /// Reasons: 0 the client, 1 stop-loss, 2 take-profit, 3 stop-out.</summary>
    private OrderResult Close(Account account, long positionId, long volume, int reason, string key)
    {
        if (!account.Positions.TryGetValue(positionId, out var position)) return Reject("PositionNotFound");
        var instrument = _instruments[position.SymbolId];
        if (!instrument.Open) return Reject("MarketClosed");
        if (volume == 0) volume = position.Volume;
        var rest = position.Volume - volume;
        if (volume < 0 || rest < 0 || volume % instrument.Info.VolumeStep != 0 || rest > 0 && rest < instrument.Info.MinVolume)
            return Reject("InvalidVolume");
        var buy = position.Side == Side.Buy;
        var price = buy ? instrument.Bid : instrument.Ask;
        if (Profit(account, instrument, buy ? price - position.OpenPrice : position.OpenPrice - price, volume) is not { } profit)
            return Reject("NoQuote");
        var side = buy ? Side.Sell : Side.Buy;
        var deal = Book(account, new Deal { PositionId = positionId, SymbolId = position.SymbolId, Kind = 1, Side = side, Volume = volume,
            Price = price, Profit = profit, Reason = reason });
        History(account, NextId(), position.SymbolId, OrderType.Market, side, volume, price, 0, 0, key, positionId);
        position.Volume = rest;
        if (rest == 0)
        {
            account.Positions.Remove(positionId);
            Emit(account, new AccountEvent { PositionClosed = positionId });
        }
        else Emit(account, new AccountEvent { PositionUpdated = position.Clone() });
        account.Balance += profit;
        Emit(account, new AccountEvent { Balance = account.Balance });
        return new OrderResult { Accepted = true, Price = price, PositionId = positionId, DealId = deal.Id };
    }

    private OrderResult ModifyPosition(Account account, ModifyPositionReq request)
    {
        if (!account.Positions.TryGetValue(request.PositionId, out var position)) return Reject("PositionNotFound");
        var instrument = _instruments[position.SymbolId];
        var buy = position.Side == Side.Buy;
        if (!StopsValid(buy, buy ? instrument.Bid : instrument.Ask, request.Sl, request.Tp)) return Reject("InvalidStops");
        position.Sl = request.Sl;
        position.Tp = request.Tp;
        if (request.HasTrailingPoints) position.TrailingPoints = request.TrailingPoints;
        Emit(account, new AccountEvent { PositionUpdated = position.Clone() });
        return new OrderResult { Accepted = true, PositionId = position.Id };
    }

    private OrderResult ModifyOrder(Account account, ModifyOrderReq request)
    {
        if (!account.Orders.TryGetValue(request.OrderId, out var order)) return Reject("OrderNotFound");
        var instrument = _instruments[order.SymbolId];
        var stopLimit = IsStopLimit(order.OrderType);
        if (!PriceValid(order.OrderType, request.Price, instrument) || stopLimit && request.StopLimitPrice <= 0) return Reject("InvalidPrice");
        if (!StopsValid(IsBuy(order.OrderType), stopLimit ? request.StopLimitPrice : request.Price, request.Sl, request.Tp))
            return Reject("InvalidStops");
        if (request.ChangeExpiration)
        {
            var expires = Expiry(request.Expiration, request.ExpiresUs, NowUs());
            if (expires < 0) return Reject("InvalidExpiration");
            order.Expiration = request.Expiration;
            order.ExpiresUs = expires;
        }
        order.Price = request.Price;
        order.Sl = request.Sl;
        order.Tp = request.Tp;
        if (stopLimit) order.StopLimitPrice = request.StopLimitPrice;
        if (request.HasTrailingPoints) order.TrailingPoints = request.TrailingPoints;
        Emit(account, new AccountEvent { OrderUpdated = order.Clone() });
        return new OrderResult { Accepted = true, OrderId = order.Id, Price = order.Price };
    }

    private OrderResult Cancel(Account account, long orderId)
    {
        if (!account.Orders.Remove(orderId, out var order)) return Reject("OrderNotFound");
        Emit(account, new AccountEvent { OrderRemoved = orderId });
        Done(account, order, HistoryOrderState.HistoryOrderCancelled, "cancelled", 0, 0);
        return new OrderResult { Accepted = true, OrderId = orderId };
    }

    /// <summary>A pending order's row in the order history.</summary>
    private void Done(Account account, PendingOrder order, HistoryOrderState state, string reason, long fillPrice, long positionId)
    {
        account.OrderKeys.Remove(order.Id, out var key);
        account.OrderHistory.Add(new HistoryOrder { Id = order.Id, SymbolId = order.SymbolId, OrderType = order.OrderType,
            Side = IsBuy(order.OrderType) ? Side.Buy : Side.Sell, Volume = order.Volume, Price = order.Price, StopLimitPrice = order.StopLimitPrice,
            Sl = order.Sl, Tp = order.Tp, PlacedUs = order.TimeUs, DoneUs = NowUs(), State = state, Reason = reason, PositionId = positionId,
            Expiration = order.Expiration, ExpiresUs = order.ExpiresUs, ActivatedUs = order.ActivatedUs, ClientOrderId = key ?? string.Empty,
            FillPrice = fillPrice, TrailingPoints = order.TrailingPoints });
    }

    // ---- history and risk -------------------------------------------------------------
    private static TradeHistoryResp TradeHistory(Account account, TradeHistoryReq request)
    {
        var limit = request.Limit is > 0 and <= 1000 ? request.Limit : 200;
        bool InRange(long us, int symbolId) => us >= request.FromUs && (request.ToUs == 0 || us <= request.ToUs)
            && (request.SymbolId == 0 || symbolId == request.SymbolId);
        var answer = new TradeHistoryResp { Kind = request.Kind, FromUs = request.FromUs, ToUs = request.ToUs, SymbolId = request.SymbolId };
        long next;
        if (request.Kind == TradeHistoryKind.TradeHistoryOrders)
            answer.Orders.AddRange(Page(account.OrderHistory.Where(o => InRange(o.DoneUs, o.SymbolId)), o => o.Id, request, limit, out next));
        else
            answer.Deals.AddRange(Page(account.Deals.Where(d => InRange(d.TimeUs, d.SymbolId)
                && (request.Kind != TradeHistoryKind.TradeHistoryTransactions || d.Kind is >= 2 and <= 5)), d => d.Id, request, limit, out next));
        answer.NextCursor = next;
        return answer;
    }

    /// <summary>One page, newest first unless asked otherwise; the cursor is the last id handed out, 0 at the end.</summary>
    private static List<T> Page<T>(IEnumerable<T> rows, Func<T, long> id, TradeHistoryReq request, int limit, out long next)
        where T : Google.Protobuf.IDeepCloneable<T>
    {
        var sorted = request.OldestFirst ? rows.OrderBy(id) : rows.OrderByDescending(id);
        var page = sorted.Where(r => request.Cursor == 0 || (request.OldestFirst ? id(r) > request.Cursor : id(r) < request.Cursor))
            .Take(limit + 1).Select(r => r.Clone()).ToList();
        next = page.Count > limit ? id(page[limit - 1]) : 0;
        return page.Take(limit).ToList();
    }

    /// <summary>The volume whose loss at the stop is the given share of equity.</summary>
    private RiskSizeResp RiskSize(Account account, RiskSizeReq request)
    {
        if (!_instruments.TryGetValue(request.SymbolId, out var instrument)) return new RiskSizeResp { Error = "unknown_symbol" };
        var buy = request.Side == Side.Buy;
        var entry = request.EntryPrice > 0 ? request.EntryPrice : buy ? instrument.Ask : instrument.Bid;
        if (request.StopLoss <= 0 || !StopsValid(buy, entry, request.StopLoss, request.TakeProfit)) return new RiskSizeResp { Error = "invalid_stops" };
        var budget = Metrics(account).Equity * request.RiskBps / 10_000;
        var info = instrument.Info;
        if (Profit(account, instrument, Math.Abs(entry - request.StopLoss), 10_000) is not { } lossPerLot || budget <= 0)
            return new RiskSizeResp { Error = "unavailable" };
        var volume = Math.Min((long)((Int128)budget * 10_000 / lossPerLot) / info.VolumeStep * info.VolumeStep, info.MaxVolume);
        if (volume < info.MinVolume) return new RiskSizeResp { Error = "risk_too_small", RiskBudget = budget, EntryPrice = entry };
        return new RiskSizeResp { Volume = volume, RiskBudget = budget, EntryPrice = entry,
            EstimatedLoss = Profit(account, instrument, Math.Abs(entry - request.StopLoss), volume) ?? 0,
            TargetProfit = request.TakeProfit > 0 ? Profit(account, instrument, Math.Abs(request.TakeProfit - entry), volume) ?? 0 : 0 };
    }

    // ---- the price tick ------------------------------------------------------------------
    /// <summary>Opens and closes markets by their hours and sends the changes, moves every open market's price
    /// one step and sends the quotes, ends assist sessions past their end or idle time, then per account lets
    /// the dealer decide, expires and triggers pending orders, closes at stop-loss or take-profit, trails stops
    /// and fires alerts.</summary>
    public void Tick()
    {
        lock (_gate)
        {
            var now = NowUs();
            var changed = new MarketStatusList();
            foreach (var instrument in _instruments.Values)
            {
                if (instrument.IsOpenAt(now) != instrument.Open)
                {
                    instrument.Open = !instrument.Open;
                    changed.Statuses.Add(instrument.Status(now));
                }
                if (instrument.Open) instrument.Tick(now);
            }
            var signedIn = _links.Where(l => l.Account is not null).ToList();
            var status = Stamped(new Envelope { MarketStatus = changed });
            if (changed.Statuses.Count > 0) foreach (var link in signedIn) link.Send(status);
            var quotes = Stamped(new Envelope { QuoteBatch = new QuoteBatch { Quotes = { _instruments.Values.Where(i => i.Open).Select(i => i.Quote) } } });
            foreach (var link in signedIn) link.Send(quotes);
            foreach (var link in signedIn.Where(l => l.Assist is { } a && (now / 1000 >= a.EndsMs || now - l.ActiveUs > a.IdleSeconds * 1_000_000L)))
                EndAssist(link, string.Empty, new SignOutResp { Ended = true, Reason = now / 1000 >= link.Assist!.EndsMs ? "expired" : "idle" });
            foreach (var account in _accounts.Values)
            {
                DealerDecides(account, now);
                WatchOrders(account, now);
                WatchPositions(account);
                WatchAlerts(account, now);
                Publish(account);
            }
        }
    }

    /// <summary>The dealer's decision on the market orders that waited a second: placed again at the price of now,
    /// filled or rejected, told through the account's events.</summary>
    private void DealerDecides(Account account, long now)
    {
        foreach (var (request, pending) in account.Dealing.Where(d => now - d.Pending.Timings.GatewayReceivedUs >= 1_000_000).ToList())
        {
            account.Dealing.Remove((request, pending));
            var result = Place(account, request, dealt: true);
            result.Status = result.Accepted ? "filled" : "rejected";
            result.ClientOrderId = pending.ClientOrderId;
            result.DealingRequestId = pending.DealingRequestId;
            result.Timings = new OrderTimings { GatewayReceivedUs = pending.Timings.GatewayReceivedUs, CoreDoneUs = now, GatewaySentUs = now };
            if (result.ClientOrderId.Length > 0) account.Results[result.ClientOrderId] = result;
            Emit(account, new AccountEvent { OrderResult = result.Clone() });
        }
    }

    private void WatchOrders(Account account, long now)
    {
        foreach (var order in account.Orders.Values.ToList())
        {
            var i = _instruments[order.SymbolId];
            if (order.ExpiresUs > 0 && now >= order.ExpiresUs)
            {
                account.Orders.Remove(order.Id);
                Emit(account, new AccountEvent { OrderExpired = new OrderExpired { Order = order.Clone(), Reason = "expired", ExpiredUs = now } });
                Done(account, order, HistoryOrderState.HistoryOrderExpired, "expired", 0, 0);
                continue;
            }
            var buy = IsBuy(order.OrderType);
            var reached = order.OrderType switch
            {
                OrderType.BuyLimit => i.Ask <= order.Price,
                OrderType.SellLimit => i.Bid >= order.Price,
                OrderType.BuyStop or OrderType.BuyStopLimit => i.Ask >= order.Price,
                _ => i.Bid <= order.Price,
            };
            if (!reached) continue;
            if (IsStopLimit(order.OrderType))
            {
                // The stop is reached: the order becomes a limit order at its limit price.
                order.StopPrice = order.Price;
                order.Price = order.StopLimitPrice;
                order.OrderType = buy ? OrderType.BuyLimit : OrderType.SellLimit;
                order.ActivatedUs = now;
                Emit(account, new AccountEvent { OrderUpdated = order.Clone() });
                continue;
            }
            account.Orders.Remove(order.Id);
            Emit(account, new AccountEvent { OrderRemoved = order.Id });
            var filled = Open(account, i, buy, order.Volume, order.Sl, order.Tp, order.TrailingPoints, 4, order.Id, string.Empty);
            Done(account, order, filled.Accepted ? HistoryOrderState.HistoryOrderFilled : HistoryOrderState.HistoryOrderRejected,
                filled.Accepted ? "filled" : filled.RejectReason, filled.Price, filled.PositionId);
        }
    }

    private void WatchPositions(Account account)
    {
        foreach (var position in account.Positions.Values.ToList())
        {
            var i = _instruments[position.SymbolId];
            var buy = position.Side == Side.Buy;
            var price = buy ? i.Bid : i.Ask;
            if (position.Sl > 0 && (buy ? price <= position.Sl : price >= position.Sl)) Close(account, position.Id, 0, 1, string.Empty);
            else if (position.Tp > 0 && (buy ? price >= position.Tp : price <= position.Tp)) Close(account, position.Id, 0, 2, string.Empty);
            else if (position.TrailingPoints > 0)
            {
                // The stop follows the price at the trailing distance once it is past the open price.
                var sl = buy ? price - position.TrailingPoints : price + position.TrailingPoints;
                if (buy ? sl > position.OpenPrice && sl > position.Sl : sl < position.OpenPrice && (position.Sl == 0 || sl < position.Sl))
                {
                    position.Sl = sl;
                    Emit(account, new AccountEvent { PositionUpdated = position.Clone() });
                }
            }
        }
    }

    private void WatchAlerts(Account account, long now)
    {
        foreach (var alert in account.Alerts.Where(a => a.TriggeredUs == 0))
        {
            var i = _instruments[alert.SymbolId];
            var price = alert.PriceKind == AlertPrice.Bid ? i.Bid : i.Ask;
            if (alert.Condition == AlertCondition.Above ? price < alert.Price : price > alert.Price) continue;
            alert.TriggeredUs = now;
            alert.TriggeredPrice = price;
            var envelope = Stamped(new Envelope { AlertTriggered = new AlertTriggered { Alert = alert.Clone() } });
            foreach (var link in LinksOf(account)) link.Send(envelope);
        }
    }
}
