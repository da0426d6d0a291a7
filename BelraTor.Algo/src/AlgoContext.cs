/*
 * Holds the state a script reads and turns its trade calls into requests on the channel. Incoming
 * prices are whole numbers divided by Scale, which is 10 to the symbol's digits; volumes are
 * divided by 10000 and money by 1e8. Outgoing prices and volumes are converted back the same way
 * before sending. ApplyAccount refills the position and order lists in place after each account
 * update and each trade reply, and moves the script's vanished positions into JustClosed.
 * BeginEvent resets the per-event log and trade counters, so the caps apply per event only if it
 * runs at the start of each one.
 */
using BelraTor.Algo.Hosting;

namespace BelraTor.Algo;

/// <summary>
/// Everything a script sees, kept up to date by the broker's messages.
/// </summary>
internal sealed class AlgoContext
{
    private const int MaxLogLinesPerEvent = 200;   // then printing stops
    private const int MaxLogLine = 1000;           // longer lines are cut off
    private const int MaxTradesPerEvent = 50;      // then sending stops

    private readonly IAlgoChannel _channel;
    /// <summary>
    /// Incremented only when a request actually goes out, so calls refused locally use up no id.
    /// </summary>
    private int _nextRequest;
    private int _logLines;
    private int _trades;

    // Lent to the script, so they are never replaced, only filled in.
    public SymbolInfo Symbol { get; } = new();
    public AccountInfo Account { get; } = new();
    public List<Position> MyPositions { get; } = new();
    public List<Position> AllPositions { get; } = new();
    public List<PendingOrder> MyOrders { get; } = new();

    /// <summary>Prices over the message are whole numbers; the script is shown decimals.</summary>
    public double Scale { get; private set; } = 1;

    public AlgoContext(IAlgoChannel channel, IAlgoStorage storage, string timeframe, bool backtest)
    {
        _channel = channel;
        Bars = new Bars(timeframe);
        Indicators = new Indicators(Bars);
        Storage = new Storage(storage);
        IsBacktesting = backtest;
    }

    // ---- What the script may read (all set by the host before an event) ----

    public Bars Bars { get; }
    public DateTime Time { get; set; }
    public bool IsBacktesting { get; }
    public Indicators Indicators { get; }
    public Storage Storage { get; }
    public bool IsLastBar { get; set; }
    public bool IsRobot { get; set; }

    /// <summary>Positions closed since the last event, handed to the script once.</summary>
    public List<Position> JustClosed { get; } = new();

    public bool StopRequested { get; private set; }

    /// <summary>
    /// Without this reset before each event, the 200-line and 50-trade caps would count across
    /// events and eventually block all printing and trading.
    /// </summary>
    public void BeginEvent()
    {
        _logLines = 0;
        _trades = 0;
    }

    public void SetSymbol(SymbolDto s)
    {
        Symbol.Name = s.Name;
        Symbol.Digits = s.Digits;
        // With 5 digits, Scale is 100000 and PointSize is 0.00001. Scale is set before SetPrices
        // below, so the first quote is converted with the new scale.
        Scale = Math.Pow(10, s.Digits);
        Symbol.PointSize = 1 / Scale;
        Symbol.ContractSize = s.ContractSize;
        // Volumes count ten-thousandths of a lot, so a MinVolume of 1000 is 0.1 lots.
        Symbol.MinLots = s.MinVolume / 10000d;
        Symbol.MaxLots = s.MaxVolume / 10000d;
        Symbol.LotStep = s.VolumeStep / 10000d;
        Symbol.BaseCurrency = s.BaseCcy;
        Symbol.QuoteCurrency = s.QuoteCcy;
        SetPrices(s.Bid, s.Ask);
    }

    public void SetPrices(long bid, long ask)
    {
        // A zero or negative quote leaves the previous price in place.
        if (bid > 0) Symbol.Bid = bid / Scale;
        if (ask > 0) Symbol.Ask = ask / Scale;
    }

    public double Price(long points) => points / Scale;

    public void ApplyAccount(AccountDto? a)
    {
        // A null account leaves every list and JustClosed untouched.
        if (a is null) return;
        Account.Balance = a.Balance / 1e8;
        Account.Equity = a.Equity / 1e8;
        Account.Margin = a.Margin / 1e8;
        Account.FreeMargin = a.FreeMargin / 1e8;
        Account.Currency = a.Currency;
        Account.Leverage = a.Leverage;

        // Snapshot of the script's positions by id, taken before the lists are refilled; ids must
        // be unique or ToDictionary throws. Ids still open are removed below, so whatever remains
        // has closed.
        var before = MyPositions.ToDictionary(p => p.Id);
        // Cleared and refilled rather than replaced, because the script holds these same list
        // instances.
        MyPositions.Clear();
        AllPositions.Clear();
        foreach (var p in a.Positions)
        {
            var position = ToPosition(p);
            AllPositions.Add(position);
            if (position.IsMine)
            {
                MyPositions.Add(position);
                before.Remove(position.Id);        // still open
            }
        }
        // Appended, not replaced, so closures from several updates in a row are all kept.
        JustClosed.AddRange(before.Values);        // it was open and is not any more

        MyOrders.Clear();
        MyOrders.AddRange(a.Orders.Where(o => o.Mine).Select(ToOrder));
    }

    public Position ToPosition(PositionDto p)
    {
        // A position may be on another symbol, so its own price digits are resolved. Unknown
        // digits give a NaN scale, which makes its prices NaN.
        var digits = p.ResolvePriceDigits(Symbol.Name, Symbol.Digits);
        var scale = digits is { } d ? Math.Pow(10, d) : double.NaN;
        return new Position
        {
            Id = p.Id, SymbolName = p.Symbol,
            TradeType = p.Side == 0 ? TradeType.Buy : TradeType.Sell,
            Lots = p.Volume / 10000d,
            PriceDigits = digits,
            EntryPrice = p.OpenPrice / scale,
            StopLoss = p.Sl > 0 ? p.Sl / scale : null,
            TakeProfit = p.Tp > 0 ? p.Tp / scale : null,
            NetProfit = p.Profit / 1e8,
            Label = p.Label,
            OpenTime = DateTime.UnixEpoch.AddMilliseconds(p.OpenTimeMs),
            IsMine = p.Mine,
        };
    }

    /// <summary>
    /// Order prices are converted with the script's own symbol Scale.
    /// </summary>
    public PendingOrder ToOrder(OrderDto o) => new()
    {
        Id = o.Id, SymbolName = o.Symbol,
        TradeType = o.Side == 0 ? TradeType.Buy : TradeType.Sell,
        Kind = o.Kind == 0 ? OrderKind.Limit : OrderKind.Stop,
        Lots = o.Volume / 10000d,
        Price = Price(o.Price),
        StopLoss = o.Sl > 0 ? Price(o.Sl) : null,
        TakeProfit = o.Tp > 0 ? Price(o.Tp) : null,
        Label = o.Label,
        IsMine = o.Mine,
    };

    // ---- What the script may do ----

    public void Print(string message)
    {
        // The counter keeps rising past the cap: once 200 lines are printed, the 201st and every
        // later call in the same event return here.
        if (++_logLines > MaxLogLinesPerEvent) return;     // enough, the rest is dropped without a word
        message ??= string.Empty;
        // A line longer than 1000 characters keeps its first 1000 plus an ellipsis, so at most
        // 1001 characters are sent.
        _channel.Log(message.Length > MaxLogLine ? message[..MaxLogLine] + "…" : message);
    }

    public void RequestStop() => StopRequested = true;

    public TradeResult Market(TradeType type, double lots, double? sl, double? tp, string label)
    {
        // Volume gives null for zero, negative, non-finite or 1,000,000 and more lots, and for an
        // amount that rounds to 0 units. A null sl or tp is accepted and becomes 0 points.
        if (Volume(lots) is not { } volume) return Refused("The volume must be a positive number of lots.");
        if (!Points(sl, out var slPoints) || !Points(tp, out var tpPoints))
            return Refused("The stop loss or take profit is not a valid price.");
        // Every trade call ends in Send, which applies the robot-only and per-event checks after
        // these local validations.
        return Send(new TradeRequestMsg(0, "market", Side(type), 0,
            volume, 0, slPoints, tpPoints, 0, 0, Label(label), 0, 0));
    }

    public TradeResult Pending(TradeType type, OrderKind kind, double lots, double price,
        double? sl, double? tp, string label, int expiration = 0, long expiresUs = 0)
    {
        if (Volume(lots) is not { } volume) return Refused("The volume must be a positive number of lots.");
        // The entry price must be strictly positive in points, unlike sl and tp, which may be
        // absent. For example, 1.2 with Scale 100000 becomes 120000.
        if (!Points(price, out var point) || point <= 0 || !Points(sl, out var slPoints) || !Points(tp, out var tpPoints))
            return Refused("The price, stop loss or take profit is not a valid price.");
        return Send(new TradeRequestMsg(0, "pending", Side(type),
            kind == OrderKind.Limit ? 0 : 1,
            volume, point, slPoints, tpPoints, 0, 0, Label(label), expiration, expiresUs));
    }

    public TradeResult Close(Position position)
        => position is not null
            ? Send(new TradeRequestMsg(0, "close", 0, 0,
                0, 0, 0, 0, position.Id, 0, string.Empty, 0, 0))
            : Refused("No position.");

    public TradeResult Close(Position position, double lots)
    {
        // The exactness check runs in decimal. For example, 0.12345 lots is 1234.5 units, which
        // differs from any whole rounded volume, so the call is refused instead of closing a
        // rounded amount.
        if (position is null || Volume(lots) is not { } volume || (decimal)lots * 10000m != volume)
            return Refused("The close volume must be positive and exact to 0.0001 lot.");
        return Send(new TradeRequestMsg(0, "close", 0, 0,
            volume, 0, 0, 0, position.Id, 0, string.Empty, 0, 0));
    }

    public TradeResult Modify(Position position, double? sl, double? tp)
    {
        if (position is null) return Refused("No position.");
        if (!Points(sl, out var slPoints) || !Points(tp, out var tpPoints))
            return Refused("The stop loss or take profit is not a valid price.");
        return Send(new TradeRequestMsg(0, "modify", 0, 0,
            0, 0, slPoints, tpPoints, position.Id, 0, string.Empty, 0, 0));
    }

    public TradeResult Cancel(PendingOrder order)
        => order is not null
            ? Send(new TradeRequestMsg(0, "cancel", 0, 0,
                0, 0, 0, 0, 0, order.Id, string.Empty, 0, 0))
            : Refused("No order.");

    /// <summary>
    /// The order of checks matters: a non-robot is refused before the trade counter moves, so it
    /// never uses up the event's allowance.
    /// </summary>
    private TradeResult Send(TradeRequestMsg request)
    {
        // Refused locally, cheaper than a round trip for the broker to say no.
        if (!IsRobot) return Refused("Only a robot can trade.");
        if (++_trades > MaxTradesPerEvent) return Refused($"More than {MaxTradesPerEvent} trade requests in one event.");
        // Each request that is sent gets the next id.
        var reply = _channel.Trade(request with { Id = ++_nextRequest });
        // When the reply carries an account, the lists are refilled at once, so Positions reflect
        // the trade and a position it closed lands in JustClosed.
        ApplyAccount(reply.Account);            // keep the account fresh after a trade
        return new TradeResult
        {
            IsSuccessful = reply.Ok, Error = reply.Error ?? string.Empty,
            Position = reply.Position is null ? null : ToPosition(reply.Position),
            Order = reply.Order is null ? null : ToOrder(reply.Order),
        };
    }

    internal static TradeResult Refused(string error) => new() { IsSuccessful = false, Error = error };
    private static int Side(TradeType type) => type == TradeType.Buy ? 0 : 1;
    /// <summary>
    /// Labels longer than 64 characters are cut to their first 64; null becomes empty.
    /// </summary>
    private static string Label(string label) => label is null ? string.Empty : label.Length <= 64 ? label : label[..64];

    /// <summary>Lots to volume units, refusing a value the unit cannot hold at all.</summary>
    private static long? Volume(double lots)
        => double.IsFinite(lots) && lots > 0 && lots < 1_000_000
            ? Math.Round(lots * 10000d, MidpointRounding.AwayFromZero) is var v and > 0 ? (long)v : null
            : null;

    /// <summary>False for a price the point unit cannot hold: not finite, negative, or huge.</summary>
    private bool Points(double? price, out long points)
    {
        // Stays 0 for a null price, which is what an absent stop loss or take profit is sent as.
        points = 0;
        if (price is null) return true;
        // The 1e15 bound keeps the rounded value well inside long and among integers a double
        // holds exactly. For example, 1.23456 with Scale 100000 gives 123456 points.
        if (!double.IsFinite(price.Value) || price.Value < 0 || price.Value * Scale > 1e15) return false;
        points = (long)Math.Round(price.Value * Scale, MidpointRounding.AwayFromZero);
        return true;
    }
}
