/*
 * Simulates a broker in memory for backtesting a robot against a stream of price ticks, holding
 * positions, pending orders, balance, closed trades and an equity curve. Each Tick stores the new
 * quote for the traded symbol, then expires or triggers pending orders, then closes positions
 * whose stop loss or take profit is hit, and finally stops out positions while equity is below the
 * stop-out share of margin. Order calls finish at once and return completed tasks. Pending orders
 * that end are recorded for the caller to collect with TryTakeCompletedOrder, and MarkEquity must
 * be called to sample the curve and drawdown.
 */
using BelraTor.Algo.Hosting;
using BelraTor.Trader.Core;
using Con = BelraTor.Contracts.Client.V1;
namespace BelraTor.Trader.Algo;
public sealed class BacktestBroker : IAlgoBroker
{
    private readonly Dictionary<long, Con.Position> _positions = new();
    private readonly SortedDictionary<long, Con.PendingOrder> _orders = new();
    /// <summary>
    /// Maps an ended order id to the position it opened, or to 0 when it expired, was cancelled or
    /// failed to open; entries stay until taken.
    /// </summary>
    private readonly Dictionary<long, long> _completedOrders = [];
    private readonly List<BacktestTrade> _trades = [];
    private readonly List<BacktestActivationRejection> _rejectedActivations = [];
    private readonly List<(long TimeMs, long Equity)> _equity = [];
    private readonly BacktestSettings _settings;
    private readonly Dictionary<int, Con.SymbolInfo> _symbols;
    private readonly Dictionary<int, Con.Quote> _quotes;
    /// <summary>
    /// One counter serves orders and positions: a market order's position takes the request id, and
    /// a triggered order's position reuses the order id.
    /// </summary>
    private long _nextId = 1;
    /// <summary>
    /// Highest equity seen by MarkEquity, starting at the initial balance.
    /// </summary>
    private long _peak;
    public bool TryTakeCompletedOrder(long orderId, out long positionId) =>
        _completedOrders.Remove(orderId, out positionId);
    public BacktestBroker(BacktestSettings settings)
    {
        _settings = settings;
        // The traded symbol is always present, overwriting any entry with the same id, so margin
        // and profit lookups find it.
        _symbols = new Dictionary<int, Con.SymbolInfo>(settings.Symbols) { [settings.Symbol.Id] = settings.Symbol };
        _quotes = settings.Quotes.ToDictionary(q => q.Key, q => q.Value.Clone());
        Balance = settings.Balance;
        _peak = Balance;
    }
    public Con.SymbolInfo Symbol => _settings.Symbol;
    /// <summary>
    /// Null until the traded symbol has a quote with a positive bid.
    /// </summary>
    public (long Bid, long Ask)? Quote => _quotes.TryGetValue(Symbol.Id, out var q) && q.Bid > 0 ? (q.Bid, q.Ask) : null;
    public long NowMs { get; private set; }
    public bool CanTrade => true;
    public long Balance { get; private set; }
    public long MaxDrawdown { get; private set; }
    public IReadOnlyList<BacktestTrade> Trades => _trades;
    public IReadOnlyList<BacktestActivationRejection> RejectedActivations => _rejectedActivations;
    public IReadOnlyList<(long TimeMs, long Equity)> EquityCurve => _equity;
    /// <summary>
    /// Built fresh on each access over the live symbol and quote dictionaries, so it prices with
    /// the latest tick.
    /// </summary>
    private TradeCalc Calc => new(_symbols, _quotes, _settings.Currency, _settings.Leverage);
    /// <summary>
    /// A position whose profit cannot be computed counts as zero.
    /// </summary>
    public long Equity => Balance + _positions.Values.Sum(p => Calc.ProfitUnits(p) ?? 0);
    public long Margin => Calc.AccountMarginUnits(_positions.Values) ?? 0;
    public long? FreeMargin => Equity - Margin;
    public long? MarginFor(Con.Side side, long volume) => Calc.MarginUnits(Symbol, side, volume);
    public bool HasPosition(long id) => _positions.ContainsKey(id);
    public bool HasOrder(long id) => _orders.ContainsKey(id);

    public void Tick(long timeMs, long bid, long ask)
    {
        NowMs = timeMs;
        _quotes[Symbol.Id] = new()
        {
            SymbolId = Symbol.Id,
            Bid = bid,
            Ask = ask,
            TsUs = timeMs * 1_000,
        };
        // Iterates a copy because orders are removed inside the loop; the sorted map processes
        // lower ids first, so they take margin first.
        foreach (var order in _orders.Values.ToList())
        {
            // Expiry is in microseconds, so NowMs 1,500 compares as 1,500,000.
            if (order.ExpiresUs > 0 && NowMs * 1_000 >= order.ExpiresUs)
            {
                _ = _orders.Remove(order.Id);
                _completedOrders[order.Id] = 0;
                continue;
            }
            // Buy types test the ask and sell types the bid; any type other than the three listed
            // triggers when bid is at or below the price.
            var triggered = order.OrderType switch
            {
                Con.OrderType.BuyLimit => ask <= order.Price,
                Con.OrderType.SellLimit => bid >= order.Price,
                Con.OrderType.BuyStop => ask >= order.Price,
                _ => bid <= order.Price,
            };
            if (!triggered) continue;
            _ = _orders.Remove(order.Id);
            // The position opens at the current quote, not at the order price; on failure the
            // order is still removed and the reason is logged.
            var reason = TryOpen(order.Id, OrderRules.SideOf(order.OrderType), order.Volume, order.Sl, order.Tp);
            _completedOrders[order.Id] = reason == null ? order.Id : 0;
            if (reason != null)
                _rejectedActivations.Add(new(order.Id, NowMs, reason));
        }
        foreach (var p in _positions.Values.ToList())
        {
            // Each side is marked at the price it would close at: a buy with Sl 100 is stopped
            // when bid reaches 99.
            var mark = p.Side == Con.Side.Buy ? bid : ask;
            var slHit = p.Sl > 0 && (p.Side == Con.Side.Buy ? mark <= p.Sl : mark >= p.Sl);
            var tpHit = p.Tp > 0 && (p.Side == Con.Side.Buy ? mark >= p.Tp : mark <= p.Tp);
            // If both levels are crossed in one tick, the close is reported as "sl".
            if (slHit || tpHit)
                _ = Close(p, slHit ? "sl" : "tp");
        }
        // Int128 keeps the percentage products from overflowing. Each pass closes the position
        // with the lowest profit and rechecks: with StopOutPercent 50, equity 400 and margin 1,000
        // give 40,000 < 50,000, so another close follows.
        while (_positions.Count > 0 && Margin > 0 && (Int128)Equity * 100 < (Int128)Margin * _settings.StopOutPercent)
            _ = Close(_positions.Values.OrderBy(p => Calc.ProfitUnits(p) ?? 0).First(), "stopout");
    }
    public void MarkEquity()
    {
        var equity = Equity;
        _equity.Add((NowMs, equity));
        _peak = Math.Max(_peak, equity);
        // Drawdown is peak minus current equity in account units and never decreases.
        MaxDrawdown = Math.Max(MaxDrawdown, _peak - equity);
    }
    public void CloseAll(string reason)
    {
        // Close reads Quote without a null check, so a quote must exist; pending orders are
        // dropped without completion records.
        foreach (var p in _positions.Values.ToList())
            _ = Close(p, reason);
        _orders.Clear();
    }
    public AccountDto Snapshot(
        IReadOnlyDictionary<long, string> positionLabels,
        IReadOnlyDictionary<long, string> orderLabels)
    {
        var calc = Calc;
        var positions = _positions.Values.Select(p =>
            RobotBridge.ToDto(p, Symbol.Name, calc.ProfitUnits(p) ?? 0, positionLabels,
                Symbol.Digits)).ToArray();
        var orders = _orders.Values.Select(o =>
            RobotBridge.ToDto(o, Symbol.Name, orderLabels)).ToArray();
        // Equity is summed from the DTO profits, which come from the same per-position calculation
        // as Equity.
        var equity = Balance + positions.Sum(p => p.Profit);
        var margin = Margin;
        return new(Balance, equity, margin, equity - margin,
            _settings.Currency, _settings.Leverage, positions, orders);
    }
    public Task<OrderOutcome> PlaceAsync(
        Con.OrderType type,
        Con.Side side,
        long volume,
        long price,
        long sl,
        long tp,
        Con.OrderExpiration expiration = Con.OrderExpiration.Gtc,
        long expiresUs = 0)
    {
        // Pending orders also must pass the quote and free-margin checks for their volume at
        // placement time.
        if (Quote is not ({ } bid, { } ask))
            return Task.FromResult(OrderOutcome.Failed("NoPrice"));
        var margin = MarginFor(side, volume);
        if (margin is not { } required || required > FreeMargin)
            return Task.FromResult(OrderOutcome.Failed("NoMoney"));
        // The id is used up even if the market open below fails.
        var id = _nextId++;
        if (type == Con.OrderType.Market)
        {
            // TryOpen rechecks margin across all positions including the new one; a success
            // reports the ask for buys and the bid for sells as the fill.
            var reason = TryOpen(id, side, volume, sl, tp);
            return Task.FromResult(reason == null
                ? new OrderOutcome(true, "", side == Con.Side.Buy ? ask : bid, id, 0, id, 0, 0, "")
                : OrderOutcome.Failed(reason));
        }
        // An explicit expiry time is accepted only with Gtd expiration. Day is resolved to the
        // end of the current simulated day.
        if (!Enum.IsDefined(expiration) ||
            (expiration != Con.OrderExpiration.Gtd && expiresUs != 0) ||
            OrderExpiry.Check(expiration, expiresUs, NowMs * 1_000) != ExpiryProblem.None)
        {
            return Task.FromResult(OrderOutcome.Failed("InvalidExpiration"));
        }
        // Held until a tick triggers or expires it; Day orders get the end of the current
        // simulated day as their expiry.
        _orders[id] = new()
        {
            Expiration = expiration,
            ExpiresUs = expiration == Con.OrderExpiration.Day
                ? OrderExpiry.DayEndUs(NowMs * 1_000) : expiresUs,
            Id = id,
            SymbolId = Symbol.Id,
            OrderType = type,
            Volume = volume,
            Price = price,
            Sl = sl,
            Tp = tp,
            TimeUs = NowMs * 1_000,
        };
        return Task.FromResult(new OrderOutcome(true, "", price, 0, id, 0, 0, 0, ""));
    }
    public Task<OrderOutcome> CloseAsync(long positionId, long volume = 0)
    {
        if (!_positions.TryGetValue(positionId, out var p))
            return Task.FromResult(OrderOutcome.Failed("PositionNotFound"));
        // Volume 0 closes the whole position; a partial volume must satisfy the symbol's minimum
        // and step against the open volume.
        if (volume != 0 && !OrderRules.CloseVolumeValid(
            volume, p.Volume, Symbol.MinVolume, Symbol.VolumeStep))
        {
            return Task.FromResult(OrderOutcome.Failed("InvalidVolume"));
        }
        var fill = Close(p, "robot", volume);
        return Task.FromResult(new OrderOutcome(true, "", fill, positionId, 0, positionId, 0, 0, ""));
    }
    public Task<OrderOutcome> ModifyAsync(long positionId, long sl, long tp)
    {
        if (!_positions.TryGetValue(positionId, out var p))
            return Task.FromResult(OrderOutcome.Failed("PositionNotFound"));
        // Stops are checked against the closing-side price; with no quote that price is 0.
        var mark = p.Side == Con.Side.Buy ? Quote?.Bid ?? 0 : Quote?.Ask ?? 0;
        if (!OrderRules.StopsValid(p.Side == Con.Side.Buy, mark, sl, tp))
            return Task.FromResult(OrderOutcome.Failed("InvalidStops"));
        p.Sl = sl;
        p.Tp = tp;
        return Task.FromResult(new OrderOutcome(true, "", 0, positionId, 0, 0, 0, 0, ""));
    }
    public Task<OrderOutcome> CancelAsync(long orderId)
    {
        if (!_orders.Remove(orderId))
            return Task.FromResult(OrderOutcome.Failed("OrderNotFound"));
        _completedOrders[orderId] = 0;
        return Task.FromResult(new OrderOutcome(true, "", 0, 0, orderId, 0, 0, 0, ""));
    }
    /// <summary>
    /// Returns null on success or a reason code. The candidate position is priced with the existing
    /// ones: balance 1,000, existing profit -200, new profit -5 and required margin 900 give equity
    /// 795, so it returns "NotEnoughMargin".
    /// </summary>
    private string? TryOpen(long id, Con.Side side, long volume, long sl, long tp)
    {
        if (Quote is not ({ } bid, { } ask) || ask <= 0)
            return "NoPrice";
        var open = side == Con.Side.Buy ? ask : bid;
        var position = new Con.Position
        {
            Id = id,
            SymbolId = Symbol.Id,
            Side = side,
            Volume = volume,
            OpenPrice = open,
            OpenTimeUs = NowMs * 1_000,
            Sl = sl,
            Tp = tp,
        };
        var calc = Calc;
        var positions = _positions.Values.Append(position);
        if (calc.AccountMarginUnits(positions) is not { } required)
            return "NoPrice";
        Int128 currentEquity = Balance;
        foreach (var p in positions)
        {
            if (calc.ProfitUnits(p) is not { } profit) return "NoPrice";
            currentEquity += profit;
        }
        if (currentEquity < required) return "NotEnoughMargin";
        _positions.Add(id, position);
        return null;
    }
    /// <summary>
    /// Realises profit on only the closed volume by pricing a clone at that volume: closing 4 of 10
    /// books profit on 4 and leaves 6 open. The trade records times in milliseconds and returns the
    /// fill.
    /// </summary>
    private long Close(Con.Position p, string reason, long volume = 0)
    {
        var (bid, ask) = Quote!.Value;
        var fill = p.Side == Con.Side.Buy ? bid : ask;
        var closeVolume = volume == 0 ? p.Volume : volume;
        var measured = p.Clone();
        measured.Volume = closeVolume;
        var profit = Calc.ProfitUnits(measured) ?? 0;
        Balance += profit;
        p.Volume -= closeVolume;
        if (p.Volume == 0)
            _ = _positions.Remove(p.Id);
        _trades.Add(new(p.Id, p.Side, closeVolume, p.OpenPrice, fill,
            p.OpenTimeUs / 1_000, NowMs, profit, reason));
        return fill;
    }
}
