/*
 * Screens a robot's trade requests, forwards the ones that pass to the broker, and keeps its own
 * maps of which positions and pending orders the robot placed, keyed by id with the robot's label.
 * HandleAsync first refreshes those maps, then Check rejects on rate, account, ownership, volume,
 * price, expiry or margin before one broker call runs. Accepted outcomes update the maps, and
 * Forget prunes them against what the broker still reports. Every snapshot is built from the maps,
 * so DTOs from ToDto carry the label and whether the item belongs to the robot.
 */
using BelraTor.Algo.Hosting;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;

namespace BelraTor.Trader.Algo;

// The gateway between what a robot may ask and what the broker asks for. Positions carry the
// label the robot passed with them. A position that came from anywhere else is not there to be
// touched by accident.
public sealed class RobotBridge
{
  private readonly Dictionary<long, string> _positions = [];
  private readonly Dictionary<long, string> _orders = [];
  /// <summary>
  /// Times in ms of requests that passed Check; these feed the per-minute rate limit.
  /// </summary>
  private readonly Queue<long> _requests = [];
  /// <summary>
  /// Position ids the broker has reported at least once.
  /// </summary>
  private readonly HashSet<long> _seen = [];
  /// <summary>
  /// Request time of each pending order in _orders. Entries are added and removed together with
  /// _orders, so every key there has a time.
  /// </summary>
  private readonly Dictionary<long, long> _placedMs = [];

  public RobotBridge(IAlgoBroker broker, RobotLimits limits)
  {
    Limits = limits;
    Broker = broker;
  }

  public RobotLimits Limits { get; }
  public IAlgoBroker Broker { get; }
  public IReadOnlyDictionary<long, string> Positions => _positions;
  public IReadOnlyDictionary<long, string> Orders => _orders;
  public int Refused { get; private set; }

  public AccountDto Snapshot() { Forget(); return Broker.Snapshot(_positions, _orders); }

  public async Task<AccountDto> SnapshotAsync()
  {
    await RefreshOwnershipAsync().ConfigureAwait(true); return Broker.Snapshot(_positions, _orders);
  }

  private async Task RefreshOwnershipAsync()
  {
    // Tracked orders the broker no longer lists as pending, for example because they filled or
    // were cancelled.
    var pending = _orders.Keys.Where(id => !Broker.HasOrder(id)).ToHashSet();
    if (pending.Count > 0)
      await Broker.ReadCompletedOrdersAsync(pending, pending.Min(id => _placedMs[id])).ConfigureAwait(true);
    Forget();
  }

  public async Task<TradeReplyMsg> HandleAsync(TradeRequestMsg request)
  {
    // Runs before Check, so a pending order that has since filled counts as a position for the
    // MaxOpen limit.
    await RefreshOwnershipAsync().ConfigureAwait(true);
    var error = Check(request);
    if (error != null)
    {
      // Counts only requests rejected by Check, not ones the broker later refuses.
      Refused++;
      return Reply(request, false, error);
    }

    var requestedAt = Broker.NowMs;
    // Recorded before the broker call, so a request the broker refuses still counts against the
    // minute's limit.
    _requests.Enqueue(requestedAt);
    // Side 0 is buy and kind 0 is limit: side 1 with kind 1 gives SellStop. Check has already
    // rejected unknown ops, so the default arm is only reached for "cancel".
    var outcome = request.Op switch
    {
      "market" => await Broker.PlaceAsync(
        OrderType.Market, SideOf(request.Side), request.Volume, 0, request.Sl, request.Tp, default, 0).ConfigureAwait(true),
      "pending" => await Broker.PlaceAsync(
        request.Side == 0 ? (request.Kind == 0 ? OrderType.BuyLimit : OrderType.BuyStop)
                          : (request.Kind == 0 ? OrderType.SellLimit : OrderType.SellStop),
        SideOf(request.Side), request.Volume, request.Price, request.Sl, request.Tp,
        (OrderExpiration)request.Expiration, request.ExpiresUs).ConfigureAwait(true),
      "close" => await Broker.CloseAsync(request.PositionId, request.Volume).ConfigureAwait(true),
      "modify" => await Broker.ModifyAsync(request.PositionId, request.Sl, request.Tp).ConfigureAwait(true),
      _ => await Broker.CancelAsync(request.OrderId).ConfigureAwait(true),
    };

    // Ownership is recorded only while the account is unchanged, so an outcome that finished after
    // a switch is not labelled as the robot's.
    if (outcome.Accepted && request.Op == "market" && outcome.PositionId > 0 && Broker.SameAccount)
      _positions[outcome.PositionId] = request.Label;
    else if (outcome.Accepted && request.Op == "pending" && outcome.OrderId > 0 && Broker.SameAccount)
    {
      _orders[outcome.OrderId] = request.Label;
      _placedMs[outcome.OrderId] = requestedAt;
    }
    else if (outcome.Accepted && request.Op == "cancel")
    {
      _orders.Remove(request.OrderId);
      _placedMs.Remove(request.OrderId);
      // Drops any completed record for the cancelled order, so a later Forget does not turn it
      // into a position.
      Broker.TryTakeCompletedOrder(request.OrderId, out _);
    }

    // This is checked before AwaitingDealer and Accepted, so a switched account reports the switch
    // even if the broker accepted the request.
    if (!Broker.SameAccount) return Reply(request, false, "The robot account changed before its request completed.");
    if (outcome.AwaitingDealer) return Reply(request, false, "The order waits for a dealer; a robot cannot wait for one.");
    if (!outcome.Accepted) return Reply(request, false, "The kitchen refused it: " + (outcome.Reason.Length > 0 ? outcome.Reason : "no reason given") + ".");

    // Snapshot also runs Forget. A position that was fully closed is not found, so position comes
    // back null.
    var account = Snapshot();
    var position = account.Positions.FirstOrDefault(p => p.Id == (request.Op == "market" ? outcome.PositionId : request.PositionId));
    var order = account.Orders.FirstOrDefault(o => o.Id == (request.Op == "pending" ? outcome.OrderId : request.OrderId));
    return new TradeReplyMsg(request.Id, true, string.Empty, position, order, account);
  }

  private string? Check(TradeRequestMsg r)
  {
    // The window drops entries at or before now − 60000. At now = 100000, an entry at 40000 goes
    // and one at 40001 stays.
    var now = Broker.NowMs;
    while (_requests.Count > 0 && _requests.Peek() <= now - 60_000) _requests.Dequeue();
    if (_requests.Count >= Limits.MaxRequestsPerMinute)
      return $"Limit: more than {Limits.MaxRequestsPerMinute} trade requests in a minute.";
    if (!Broker.SameAccount)
      return "The robot account has changed.";

    var symbol = Broker.Symbol;
    switch (r.Op)
    {
      // Both ops fall through to the shared checks after the switch. The other ops return inside
      // it.
      case "market" or "pending":
        break;

      case "close" or "modify":
        if (!_positions.ContainsKey(r.PositionId))
          return $"Position #{r.PositionId} was not opened by this robot.";
        // Volume 0 closes the whole position, so only a partial close is checked against the held
        // volume.
        if (r.Op == "close" && r.Volume != 0)
        {
          var held = Broker.Snapshot(_positions, _orders).Positions.FirstOrDefault(p => p.Id == r.PositionId && p.Mine);
          if (held is null || !OrderRules.CloseVolumeValid(r.Volume, held.Volume, symbol.MinVolume, symbol.VolumeStep))
            return "Invalid close volume for this position.";
        }
        if (r.Op == "modify")
        {
          if (r.Sl < 0 || r.Tp < 0) return "Invalid stop loss or take profit.";
        }
        return null;

      case "cancel":
        if (!_orders.ContainsKey(r.OrderId))
          return $"Order #{r.OrderId} was not placed by this robot.";
        return null;

      default:
        return $"Unknown request {r.Op}.";
    }

    if (r.Side is not (0 or 1) || r.Kind is not (0 or 1)) return "Unknown side or kind.";
    if (r.Volume > Limits.MaxVolumePerOrder)
      return $"Limit: {Fixed.Lots(r.Volume)} lots is more than this robot's {Fixed.Lots(Limits.MaxVolumePerOrder)} per order.";
    if (!OrderRules.VolumeValid(r.Volume, symbol.MinVolume, symbol.MaxVolume, symbol.VolumeStep))
      return $"{Fixed.Lots(r.Volume)} lots is not a volume {symbol.Name} allows (from {Fixed.Lots(symbol.MinVolume)} to {Fixed.Lots(symbol.MaxVolume)}, step {Fixed.Lots(symbol.VolumeStep)}).";
    // Positions and pending orders share one cap. With MaxOpen 5, three positions plus two orders
    // block the next request.
    if (_positions.Count + _orders.Count >= Limits.MaxOpen)
      return $"Limit: this robot already has {Limits.MaxOpen} positions and orders open.";
    if (!Broker.CanTrade)
      return $"The market of {symbol.Name} is closed.";

    if (Broker.Quote is not (var bid, var ask)) return $"No price for {symbol.Name}.";
    var buy = r.Side == 0;
    // A pending order's stops are judged against its own price. A market buy uses the ask and a
    // market sell uses the bid.
    var basis = r.Op == "pending" ? r.Price : buy ? ask : bid;
    if (!OrderRules.StopsValid(buy, basis, r.Sl, r.Tp))
      return "The stop loss or take profit is on the wrong side of the price.";
    if (r.Op == "pending")
    {
      var type = r.Side == 0 ? (r.Kind == 0 ? OrderType.BuyLimit : OrderType.BuyStop)
                             : (r.Kind == 0 ? OrderType.SellLimit : OrderType.SellStop);
      // Only GTD may carry ExpiresUs. NowMs × 1000 gives microseconds for the expiry check.
      if (!Enum.IsDefined((OrderExpiration)r.Expiration) ||
          ((OrderExpiration)r.Expiration != OrderExpiration.Gtd && r.ExpiresUs != 0) ||
          OrderExpiry.Check((OrderExpiration)r.Expiration, r.ExpiresUs, Broker.NowMs * 1000L)
            != ExpiryProblem.None)
        return "Invalid or expired pending order lifetime.";
      if (!OrderRules.PendingPriceValid(type, r.Price, bid, ask))
        return "The pending price is on the wrong side of the current price.";
    }

    if (Broker.MarginFor(SideOf(r.Side), r.Volume) is not { } needed)
      return "The margin of this order cannot be computed (no price to convert it).";
    // Int128 keeps the products from overflowing, and negative free margin counts as 0. Needed
    // 300, free 1000 and 25% give 30000 > 25000, so it is refused. Without a free-margin figure
    // the check is skipped.
    if (Broker.FreeMargin is { } free &&
        (Int128)needed * 100 > (Int128)Math.Max(0, free) * Limits.MaxMarginPercentOfFree)
      return $"Limit: the order needs {Fixed.Money(needed)} of margin, more than {Limits.MaxMarginPercentOfFree}% of the free margin ({Fixed.Money(free)}).";

    return null;
  }

  // Positions closed elsewhere leave the grid once the terminal no longer reports them. A
  // position that has not been seen yet is not one we forget: it is waiting for its request.
  private void Forget()
  {
    // Keys are copied first so entries can be removed while looping. A position first needs a
    // HasPosition hit before its absence can remove it.
    foreach (var id in _positions.Keys.ToList())
      if (Broker.HasPosition(id)) _seen.Add(id);
      else if (_seen.Remove(id)) _positions.Remove(id);

    // An order gone from the broker with a completed record passes its label to the position it
    // opened. If it opened none, it is dropped.
    foreach (var id in _orders.Keys.ToList())
      if (!Broker.HasOrder(id) && Broker.TryTakeCompletedOrder(id, out var positionId))
      {
        var label = _orders[id];
        _orders.Remove(id); _placedMs.Remove(id);
        // The new position is not in _seen yet, so it survives until the broker has reported it
        // once.
        if (positionId > 0) _positions[positionId] = label;
      }
  }

  /// <summary>
  /// Any nonzero value maps to Sell, but Check admits only 0 and 1.
  /// </summary>
  private static Side SideOf(int side) => side == 0 ? Side.Buy : Side.Sell;

  /// <summary>
  /// Failed replies carry no position or order, only a fresh account snapshot.
  /// </summary>
  private TradeReplyMsg Reply(TradeRequestMsg request, bool ok, string error) =>
    new(request.Id, ok, error, null, null, Broker.Snapshot(_positions, _orders));

  /// <summary>
  /// OpenTimeUs / 1000 gives milliseconds. A position missing from mine gets an empty label and
  /// Mine false.
  /// </summary>
  public static PositionDto ToDto(Position p, string symbol, long profit,
                                  IReadOnlyDictionary<long, string> mine,
                                  int? priceDigits = null) =>
    new(p.Id, symbol, p.Side == Side.Buy ? 0 : 1, p.Volume, p.OpenPrice, p.Sl, p.Tp,
        profit, mine.GetValueOrDefault(p.Id, string.Empty), p.OpenTimeUs / 1000, mine.ContainsKey(p.Id))
    { PriceDigits = priceDigits };

  /// <summary>
  /// Kind is 0 for limit orders and 1 for stop orders, the same encoding TradeRequestMsg uses.
  /// </summary>
  public static OrderDto ToDto(PendingOrder o, string symbol, IReadOnlyDictionary<long, string> mine) =>
    new(o.Id, symbol, OrderRules.IsBuy(o.OrderType) ? 0 : 1,
        o.OrderType is OrderType.BuyLimit or OrderType.SellLimit ? 0 : 1,
        o.Volume, o.Price, o.Sl, o.Tp, mine.GetValueOrDefault(o.Id, string.Empty), mine.ContainsKey(o.Id));
}
