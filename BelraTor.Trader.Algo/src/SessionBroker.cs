using System.Diagnostics.CodeAnalysis;
using BelraTor.Algo.Hosting;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;

namespace BelraTor.Trader.Algo;

/// <summary>
/// The same engine pair over a live TradingSession (Profile authorized and synchronized), so a robot
/// started from the platform trades the account exactly like a script does. Binds to the account it was
/// created for: switching accounts (log out) leaves the broker on the old account, which every method
/// then treats as detached — the robot stops trading instead of landing on someone else's account.
/// </summary>
public sealed class SessionBroker : IAlgoBroker
{
    TradingSession session;
    int symbolId;
    readonly long _login;
    readonly ServerProfile? _server;
    readonly Dictionary<long, long> _completedOrders = [];
    long _nextHistoryRead;
    bool _readingHistory;

    public SessionBroker(TradingSession session, int symbolId)
    {
        this.session = session; this.symbolId = symbolId;
        // Login and server are captured once. The session field may later show another account,
        // and SameAccount compares against these.
        _login = session.Login; _server = session.Server;
    }

    /// <summary>True while the session is still the account this robot was bound to.</summary>
    public bool SameAccount
    {
        get
        {
            if (session.Login != _login) return false;
            var current = session.Server;
            // A missing server on either side counts as a different account.
            return current is not null && _server is not null && current.Url == _server.Url
                   && current.ServerId == _server.ServerId && current.BrokerId == _server.BrokerId
                   && current.IsDemoServer == _server.IsDemoServer;
        }
    }

    public bool TryTakeCompletedOrder(long orderId, out long positionId)
    {
        positionId = 0;
        // Remove hands each result out once. A positionId of 0 means the order ended without a
        // position.
        return SameAccount && _completedOrders.Remove(orderId, out positionId);
    }

    /// <summary>Finds COMPLETED order-history rows, paging through successive 500-row windows until
    /// every test order resolves or the history ends; a repeated cursor or an account switch yields nothing.</summary>
    public async Task ReadCompletedOrdersAsync(IReadOnlySet<long> orderIds, long earliestMs)
    {
        // Only one read runs at a time, and a new one starts at least 2 s after the last one
        // finished.
        if (!SameAccount || session.State != LinkState.SignedIn || _readingHistory
            || Environment.TickCount64 < _nextHistoryRead)
            return;
        _readingHistory = true;
        try
        {
            // Starts one minute before the earliest order, clamped at 0, in microseconds:
            // 1_000_000 ms becomes 940_000 ms, which is 940_000_000 µs.
            var fromUs = Math.Max(0, earliestMs - 60_000) * 1000;
            var rows = await ReadOrderHistoryAsync(orderIds, symbolId, fromUs,
                session.TradeHistoryAsync, () => SameAccount).ConfigureAwait(true);
            // Checked again after the await, because the account may have switched while pages
            // were read.
            if (SameAccount)
                foreach (var (id, positionId) in rows)
                    _completedOrders[id] = positionId;
        }
        finally
        {
            _readingHistory = false;
            // Set in finally so a failed read also waits 2 s before the next attempt.
            _nextHistoryRead = Environment.TickCount64 + 2_000;
        }
    }

    internal static async Task<IReadOnlyDictionary<long, long>> ReadOrderHistoryAsync(
        IReadOnlySet<long> orderIds, int symbolId, long fromUs,
        Func<TradeHistoryReq, Task<TradeHistoryAnswer>> read, Func<bool> sameAccount)
    {
        var found = new Dictionary<long, long>();
        var cursors = new HashSet<long>();
        var request = new TradeHistoryReq
        {
            Kind = TradeHistoryKind.TradeHistoryOrders, FromUs = fromUs,
            SymbolId = symbolId, Limit = 500
        };
        // The cursor starts at 0; a cursor the server has already returned ends the loop, so a
        // server that repeats a cursor cannot page forever.
        while (sameAccount() && cursors.Add(request.Cursor))
        {
            // Cloned because Cursor is changed on this same request below; the reader keeps the
            // window it was given.
            var answer = await read(request.Clone()).ConfigureAwait(true);
            // Every page must echo the requested window and symbol (0 means unfiltered). A
            // mismatch or an account switch discards all pages, never returning part of a result.
            if (!sameAccount() || answer.Response is not { } response
                || response.Kind != request.Kind || response.FromUs != fromUs
                || response.ToUs != request.ToUs
                || (response.SymbolId != 0 && response.SymbolId != symbolId))
                return new Dictionary<long, long>();
            foreach (var completed in response.Orders)
                if (completed.SymbolId == symbolId && orderIds.Contains(completed.Id))
                    switch (completed.State)
                    {
                        // A fill counts only once it names a position. A fill without one stays
                        // unresolved, so the order is looked for again on a later read.
                        case HistoryOrderState.HistoryOrderFilled when completed.PositionId > 0:
                            found[completed.Id] = completed.PositionId;
                            break;
                        // Orders that ended without a position resolve to 0.
                        case HistoryOrderState.HistoryOrderCancelled
                            or HistoryOrderState.HistoryOrderExpired or HistoryOrderState.HistoryOrderRejected:
                            found[completed.Id] = 0;
                            break;
                    }
            // Stops early once every requested id has resolved, or when the server reports no
            // further page.
            if (found.Count == orderIds.Count || response.NextCursor == 0)
                return found;
            request.Cursor = response.NextCursor;
        }
        // Reached only on a repeated cursor or an account switch.
        return new Dictionary<long, long>();
    }

    public SymbolInfo Symbol => session.Symbols[symbolId];

    public (long Bid, long Ask)? Quote
        => session.Quotes.TryGetValue(symbolId, out var q) && q.Bid > 0 && q.Ask > 0
            ? (q.Bid, q.Ask) : null;

    public long NowMs => session.ServerNowUs / 1000;
    public bool CanTrade => SameAccount && session.CanTrade(symbolId);
    public long? FreeMargin => session.Metrics?.FreeMargin;

    public long? MarginFor(Side side, long volume)
        => session.Calc.MarginUnits(Symbol, side, volume);

    public bool HasPosition(long id)
        => SameAccount && session.Positions.TryGetValue(id, out var p) && p.SymbolId == symbolId;

    public bool HasOrder(long id)
        => SameAccount && session.Orders.TryGetValue(id, out var o) && o.SymbolId == symbolId;

    /// <summary>The platform's own state: equity, margin and free margin as the server itemized them.
    /// Detached after switching accounts — an empty account, not the other one's positions.</summary>
    public AccountDto Snapshot(IReadOnlyDictionary<long, string> positionLabels,
        IReadOnlyDictionary<long, string> orderLabels)
    {
        if (!SameAccount)
            return new AccountDto(0, 0, 0, 0, string.Empty, 0, [], []);
        var calc = session.Calc;
        var positions = session.Positions.Values
            .Select(p => RobotBridge.ToDto(p, session.SymbolName(p.SymbolId),
                calc.ProfitUnits(p) ?? 0, p.SymbolId == symbolId ? positionLabels : EmptyLabels,
                session.Symbols.GetValueOrDefault(p.SymbolId)?.Digits ?? -1))
            .ToArray();
        var orders = session.Orders.Values
            .Select(o => RobotBridge.ToDto(o, session.SymbolName(o.SymbolId),
                o.SymbolId == symbolId ? orderLabels : EmptyLabels))
            .ToArray();
        var balance = session.Balance;
        var metrics = session.Metrics;
        // Without server metrics, equity is rebuilt as balance + credit + open profit. A position
        // whose profit cannot be computed adds 0.
        var equity = metrics?.Equity ?? balance + session.Credit + positions.Sum(p => p.Profit);
        var margin = metrics?.Margin
            ?? calc.AccountMarginUnits(session.Positions.Values) ?? 0;
        // Free margin falls back to equity minus margin, e.g. 10_000 − 2_500 = 7_500.
        return new AccountDto(balance, equity, margin, metrics?.FreeMargin ?? equity - margin,
            session.Currency, session.Leverage, positions, orders);
    }

    public Task<OrderOutcome> PlaceAsync(OrderType type, Side side, long volume, long price,
        long sl, long tp, OrderExpiration expiration = OrderExpiration.Gtc, long expiresUs = 0)
        => session.PlaceOrderAsync(Ids.New(), symbolId, type, side, volume, price, sl, tp,
            new OrderExtras(0, expiration, expiresUs));

    public Task<OrderOutcome> CloseAsync(long positionId, long volume = 0)
        => HasPosition(positionId)
            ? (volume == 0
                ? session.CloseWholePositionAsync(Ids.New(), positionId)
                : session.ClosePositionAsync(Ids.New(), positionId, volume))
            : Task.FromResult(OrderOutcome.Failed("PositionNotFound"));

    public Task<OrderOutcome> ModifyAsync(long positionId, long sl, long tp)
        => HasPosition(positionId)
            ? session.ModifyPositionAsync(positionId, sl, tp)
            : Task.FromResult(OrderOutcome.Failed("PositionNotFound"));

    public Task<OrderOutcome> CancelAsync(long orderId)
        => HasOrder(orderId)
            ? session.CancelOrderAsync(orderId)
            : Task.FromResult(OrderOutcome.Failed("OrderNotFound"));

    static readonly IReadOnlyDictionary<long, string> EmptyLabels = new Dictionary<long, string>();
}

/// <summary>
/// A running robot as the platform holds it: the engine over a sandboxed process, its trade bridge,
/// and tick delivery.
/// </summary>
public sealed class RobotRunner : IAsyncDisposable
{
    readonly AlgoProcess _process;

    RobotRunner(AlgoProcess process, RobotBridge bridge)
    {
        _process = process; Bridge = bridge;
    }

    public RobotBridge Bridge { get; }
    public MetaMsg Meta => _process.Meta;
    public AlgoProcess Process => _process;
    public AlgoStoppedException? Ended => _process.Ended;
    public bool Running => _process.Ended is null;

    public event Action<string>? Logged
    {
        add => _process.Logged += value;
        remove => _process.Logged -= value;
    }

    public static async Task<RobotRunner> StartAsync(
        CompileResult compiled, string algoId, IAlgoBroker broker, string timeframe,
        BarDto[] history, Dictionary<string, double> parameters, RobotLimits limits,
        bool backtest, Action<string>? log = null,
        SandboxLimits? sandbox = null, AlgoTimeouts? timeouts = null, string? hostExe = null,
        Func<Func<Task<TradeReplyMsg>>, Task<TradeReplyMsg>>? onUi = null)
    {
        var process = await AlgoProcess.LaunchAsync(compiled, algoId, sandbox, timeouts, hostExe)
            .ConfigureAwait(true);
        if (process.Meta.Kind != "robot")
        {
            // The launched process is disposed before the error, so a rejected indicator does not
            // keep running.
            await process.DisposeAsync().ConfigureAwait(true);
            throw new ArgumentException("This code is an indicator, not a robot.", nameof(compiled));
        }
        var bridge = new RobotBridge(broker, limits);
        process.Trades = onUi is null ? bridge.HandleAsync
            : request => onUi(() => bridge.HandleAsync(request));
        if (log is not null) process.Logged += log;

        var runner = new RobotRunner(process, bridge);
        // Read once, so bid and ask in the start message come from the same quote; both are 0 when
        // there is none.
        var quote = broker.Quote;
        try
        {
            await process.StartAsync(new StartMsg(parameters,
                SymbolDto(broker.Symbol, quote?.Bid ?? 0, quote?.Ask ?? 0),
                timeframe, history, bridge.Snapshot(), broker.NowMs, backtest)).ConfigureAwait(true);
        }
        catch
        {
            // A failed start disposes the process before rethrowing, so the caller never gets a
            // half-started runner.
            await process.DisposeAsync().ConfigureAwait(true);
            throw;
        }
        return runner;
    }

    /// <summary>
    /// Deliver a tick with the platform's own live account state. Returns false once the algorithm
    /// has stopped — self-stop or crash — which ends tick delivery.
    /// </summary>
    public async Task<bool> TickAsync(long timeMs, long bid, long ask)
    {
        if (_process.Ended is not null) return false;
        try
        {
            // The account snapshot is awaited first, so each tick carries the state current when
            // it was sent.
            var stopRequested = await _process.TickAsync(new TickMsg(timeMs, bid, ask,
                await Bridge.SnapshotAsync().ConfigureAwait(true))).ConfigureAwait(true);
            if (!stopRequested) return true;
            // The algorithm stopped itself; the process is stopped and tick delivery ends.
            await _process.StopAsync().ConfigureAwait(true);
            return false;
        }
        catch (AlgoStoppedException)
        {
            return false;
        }
    }

    public Task StopAsync() => _process.StopAsync();
    public ValueTask DisposeAsync() => _process.DisposeAsync();

    public static SymbolDto SymbolDto(SymbolInfo s, long bid, long ask)
        => new(s.Name, s.Digits, s.ContractSize, s.MinVolume, s.MaxVolume,
               s.VolumeStep, s.BaseCcy, s.ProfitCcy, bid, ask);
}

/// <summary>
/// The algorithm process's resource ceiling.
/// </summary>
public sealed record SandboxLimits
{
    /// <summary>Private committed memory of the process plus any children it spawns.</summary>
    public long MemoryBytes { get; init; } = 384L * 1024 * 1024;

    /// <summary>Managed heap. Collection runs once this much has been committed since the last one.</summary>
    public long HeapBytes { get; init; } = 256L * 1024 * 1024;

    /// <summary>Average CPU over the monitor's interval, in percent of one core.</summary>
    public int CpuPercentOfOneCore { get; init; } = 100;
}
