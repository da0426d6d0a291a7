using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;
using BelraTor.Trader.Windows.Views;

namespace BelraTor.Trader.Windows.ViewModels;

public sealed partial class ToolboxViewModel : ObservableObject
{
  private const int JournalLimit = 2000;
  /// <summary>
  /// This must match the history tab's index in SelectedTab.
  /// </summary>
  private const int HistoryTab = 1;
  private const int CustomPeriod = 6;
  /// <summary>
  /// Used when a symbol is not in the session's symbol list.
  /// </summary>
  private const int DefaultDigits = 5;
  private const int ReasonFromPending = 4;

  private readonly TradingSession _session;
  public ToolboxViewModel(TradingSession session)
  {
    _session = session;
    session.JournalWritten += entry =>
    {
      Journal.Add(new JournalRow(entry));
      // After the Add the collection is never empty, so trimming index 0 keeps at most 2,000 rows
      // and [^1] is always the new entry.
      if (Journal.Count > JournalLimit) Journal.RemoveAt(0);
      // Set after trimming, so it always refers to a row still in the collection.
      LastJournal = Journal[^1];
    };
  }

  public ObservableCollection<TradeRow> Trade { get; } = [];
  [ObservableProperty] private ObservableCollection<HistoryRow> history = [];
  public ObservableCollection<JournalRow> Journal { get; } = [];
  public ObservableCollection<AlertRow> Alerts { get; } = [];
  /// <summary>Most recent journal line, kept apart from <see cref="Journal"/> so a header that shows
  /// it does not have to track the whole collection.</summary>
  [ObservableProperty] private JournalRow? lastJournal;

  /// <summary>Set while the account is read-only: rows stay visible but change nothing.</summary>
  [ObservableProperty] private bool readOnly;

  /// <summary>True while the account is read-only; says so before any request is sent.</summary>
  private bool Blocked()
  {
    if (!ReadOnly) return false;
    AppHostNotice(Loc.Get("Reject_read_only"));
    return true;
  }

  [ObservableProperty] private int selectedTab;
  [ObservableProperty] private TradeRow? selectedTrade;
  [ObservableProperty] private AlertRow? selectedAlert;
  [ObservableProperty] private HistoryMode historyMode;

  [ObservableProperty] private string balanceText = "—";
  [ObservableProperty] private string creditText = string.Empty;
  [ObservableProperty] private string equityText = "—";
  [ObservableProperty] private string marginText = "—";
  [ObservableProperty] private string freeMarginText = "—";
  [ObservableProperty] private string marginLevelText = "—";
  [ObservableProperty] private string floatingText = string.Empty;
  [ObservableProperty] private bool floatingGain;
  [ObservableProperty] private bool floatingLoss;
  [ObservableProperty] private bool marginWarning;
  [ObservableProperty] private string historyTotals = string.Empty;

  public bool ModePositions
  {
    get => HistoryMode == HistoryMode.Positions;
    set { if (value) HistoryMode = HistoryMode.Positions; }
  }
  public bool ModeOrders
  {
    get => HistoryMode == HistoryMode.Orders;
    set { if (value) HistoryMode = HistoryMode.Orders; }
  }
  public bool ModeDeals
  {
    get => HistoryMode == HistoryMode.Deals;
    set { if (value) HistoryMode = HistoryMode.Deals; }
  }
  /// <summary>Headers follow the kind of history shown.</summary>
  public string TicketHeader => Loc.Get(HistoryMode == HistoryMode.Positions ? "Position"
    : HistoryMode == HistoryMode.Orders ? "Ticket" : "Deal");
  public string SecondHeader => HistoryMode == HistoryMode.Positions ? Loc.Get("Time") + " (" + Loc.Get("Close") + ")"
    : HistoryMode == HistoryMode.Orders ? Loc.Get("State") : Loc.Get("Position");
  public string ThirdHeader => HistoryMode == HistoryMode.Positions ? Loc.Get("Price") + " (" + Loc.Get("Close") + ")" : Loc.Get("Reason");

  /// <summary>In server order history the direction column carries the stop-limit price and the
  /// profit column the fill price.</summary>
  public string DirectionHeader => HistoryMode == HistoryMode.Orders && ServerHistory ? Loc.Get("LimitShort") : Loc.Get("Direction");
  public string ProfitHeader => HistoryMode == HistoryMode.Orders && ServerHistory ? Loc.Get("FillPrice") : Loc.Get("Profit");

  /// <summary>
  /// Locked is copied into each row when the row is built, so a change of read-only state only
  /// reaches the grid through a rebuild.
  /// </summary>
  partial void OnReadOnlyChanged(bool value) => RebuildTrade();

  // ---------------- трейдинг ----------------

  /// <summary>Rebuilds the trading tab from the session’s own picture: current prices, profit per
  /// row and whole-account floating totals.</summary>
  public void RebuildTrade()
  {
    // The key is taken before Clear because the old row objects are discarded. Selection is then
    // restored by key and becomes null if the row no longer exists.
    var selectedKey = SelectedTrade?.Key;
    Trade.Clear();
    // Id breaks ties between equal times, so the order stays the same across rebuilds.
    foreach (var p in _session.Positions.Values.OrderBy(p => p.OpenTimeUs).ThenBy(p => p.Id))
      Trade.Add(PositionRow(p));
    foreach (var o in _session.Orders.Values.OrderBy(o => o.TimeUs).ThenBy(o => o.Id))
      Trade.Add(OrderRow(o));
    // Runs after positions and orders are added, so every row it needs to mark is already present.
    OnMarket();
    // Request rows are keyed "r" plus the request key and have Kind Request, so OnPrices and
    // OnMarket skip them. Dealer rows share that kind.
    foreach (var request in _session.Requests.Values.OrderBy(r => r.StartedUtc))
      Trade.Add(new TradeRow
      {
        Key = "r" + request.Key, Kind = TradeRowKind.Request,
        // The time the request was sent.
        Time = request.StartedUtc.ToString("yyyy.MM.dd HH:mm:ss", CultureInfo.InvariantCulture),
        Type = RequestText(request),
        Profit = request.Unknown ? Loc.Get("UnknownState") : Loc.Get("Sending"),
        IsUnknown = request.Unknown,
      });
    // Dealer operations follow as rows of their own.
    foreach (var request in _session.Dealer.All.OrderBy(d => d.RequestId))
      Trade.Add(new TradeRow
      {
        Key = "d" + request.ClientOrderId, Kind = TradeRowKind.Request, Ticket = request.RequestId,
        SymbolId = request.SymbolId, Symbol = request.SymbolId == 0 ? string.Empty : _session.SymbolName(request.SymbolId),
        Type = AppHost.DealerLabel(request),
        Price = request.RequestPrice == 0 || request.SymbolId == 0 ? string.Empty : _session.Price(request.SymbolId, request.RequestPrice),
        Profit = AppHost.DealerText(_session, request),
        IsUnknown = request.IsPending, IsGain = request.Status == "filled", IsLoss = request.Status == "rejected",
      });
    // Prices go last, once every row exists. Request rows are skipped there.
    OnPrices();
    SelectedTrade = selectedKey is null ? null : Trade.FirstOrDefault(r => r.Key == selectedKey);
  }

  /// <summary>Dealer operations mutate in place, so the grid needs its own refresh signal — there is
  /// no collection change to notice.</summary>
  public void RefreshDealerRows()
  {
    // Dealer rows are keyed "d" plus the client order id. The other prefixes are p, o and r, so
    // the first character tells the kinds apart and Key[1..] is the lookup id. A row whose
    // operation is gone keeps its last text.
    foreach (var row in Trade.Where(r => r.Key.StartsWith('d')))
      if (_session.Dealer.TryGet(row.Key[1..], out var request)) row.Profit = AppHost.DealerText(_session, request);
  }

  private string RequestText(PendingRequest request)
  {
    var body = request.Envelope;
    if (body.BodyCase == Envelope.BodyOneofCase.PlaceOrderReq)
    {
      var place = body.PlaceOrderReq;
      var kind = place.OrderType == OrderType.Market ? Loc.Get(place.Side == Side.Buy ? "Buy" : "Sell") : Loc.Get(place.OrderType.ToString());
      return $"{kind} {Fixed.Lots(place.Volume)} {_session.SymbolName(place.SymbolId)}";
    }
    return body.BodyCase switch
    {
      Envelope.BodyOneofCase.ClosePositionReq => $"{Loc.Get("ClosePosition")} #{body.ClosePositionReq.PositionId}",
      Envelope.BodyOneofCase.ModifyPositionReq => $"{Loc.Get("Edit")} #{body.ModifyPositionReq.PositionId}",
      Envelope.BodyOneofCase.ModifyOrderReq => $"{Loc.Get("Edit")} #{body.ModifyOrderReq.OrderId}",
      Envelope.BodyOneofCase.CancelOrderReq => $"{Loc.Get("CancelOrder")} #{body.CancelOrderReq.OrderId}",
      _ => Loc.Get("Sending"),
    };
  }

  private TradeRow PositionRow(Position position)
  {
    var digits = _session.Symbols.TryGetValue(position.SymbolId, out var symbol) ? symbol.Digits : DefaultDigits;
    return new TradeRow
    {
      Key = "p" + position.Id, Locked = ReadOnly, Kind = TradeRowKind.Position, Ticket = position.Id, SymbolId = position.SymbolId,
      Symbol = _session.SymbolName(position.SymbolId), Time = Fixed.Time(position.OpenTimeUs, true),
      Type = position.Side == Side.Buy ? Loc.Get("Buy") : Loc.Get("Sell"),
      IsBuy = position.Side == Side.Buy, Volume = Fixed.Lots(position.Volume),
      Price = Fixed.Price(position.OpenPrice, digits),
      Sl = position.Sl == 0 ? string.Empty : Fixed.Price(position.Sl, digits),
      Tp = position.Tp == 0 ? string.Empty : Fixed.Price(position.Tp, digits),
      Trailing = position.TrailingPoints > 0 ? position.TrailingPoints.ToString(CultureInfo.InvariantCulture) : string.Empty,
      Swap = Fixed.Money(position.Swap),
    };
  }

  private TradeRow OrderRow(PendingOrder order)
  {
    var digits = _session.Symbols.TryGetValue(order.SymbolId, out var symbol) ? symbol.Digits : DefaultDigits;
    return new TradeRow
    {
      Key = "o" + order.Id, Locked = ReadOnly, Kind = TradeRowKind.Order, Ticket = order.Id, SymbolId = order.SymbolId,
      Symbol = _session.SymbolName(order.SymbolId), Time = Fixed.Time(order.TimeUs, true),
      Type = OrderTypeText(order.OrderType), IsBuy = OrderRules.IsBuy(order.OrderType),
      Volume = Fixed.Lots(order.Volume),
      Price = Fixed.Price(order.Price, digits),
      Limit = OrderRules.IsStopLimit(order.OrderType) && order.StopLimitPrice > 0 ? Fixed.Price(order.StopLimitPrice, digits) : string.Empty,
      Expiry = ExpiryText(order.Expiration, order.ExpiresUs),
      Trailing = order.TrailingPoints > 0 ? order.TrailingPoints.ToString(CultureInfo.InvariantCulture) : string.Empty,
      Sl = order.Sl == 0 ? string.Empty : Fixed.Price(order.Sl, digits),
      Tp = order.Tp == 0 ? string.Empty : Fixed.Price(order.Tp, digits),
      Profit = order.ActivatedUs > 0 && order.StopPrice > 0 ? Loc.Format("ActivatedAt", Fixed.Price(order.StopPrice, digits)) : Loc.Get("Placed"),
    };
  }

  /// <summary>The same wording the dialogs use, shorter, for a column and the ticket dialog.</summary>
  public static string ExpiryText(OrderExpiration kind, long expiresUs) => kind switch
  {
    OrderExpiration.Day => expiresUs > 0
      ? Loc.Format("Expiry_DayAt", OrderExpiry.Local(expiresUs, TimeZoneInfo.Local)) : Loc.Get("Expiry_Day"),
    OrderExpiration.Gtd when expiresUs > 0 => OrderExpiry.Local(expiresUs, TimeZoneInfo.Local),
    _ => string.Empty,
  };

  /// <summary>Compact type label for a row: beside the price column there is room for two letters,
  /// not the full name.</summary>
  public static string OrderTypeText(OrderType type) => type switch
  {
    OrderType.BuyLimit => Loc.Get("BuyLimitShort"),
    OrderType.SellLimit => Loc.Get("SellLimitShort"),
    OrderType.BuyStop => Loc.Get("BuyStopShort"),
    OrderType.SellStop => Loc.Get("SellStopShort"),
    OrderType.BuyStopLimit => Loc.Get("BuyStopLimitShort"),
    OrderType.SellStopLimit => Loc.Get("SellStopLimitShort"),
    _ => Loc.Get("Market"),
  };

  /// <summary>Representative current price per row, swap included in position profit like every
  /// other terminal shows it.</summary>
  public void OnPrices()
  {
    var calc = _session.Calc;
    decimal floating = 0;
    var priced = 0;
    foreach (var row in Trade)
    {
      if (row.Kind == TradeRowKind.Request) continue;
      if (!_session.Quotes.TryGetValue(row.SymbolId, out var quote) || !_session.Symbols.TryGetValue(row.SymbolId, out var symbol))
      {
        row.Current = "—";
        // Only position profit is cleared. An order row keeps its "Placed" or activation text even
        // without a quote.
        if (row.Kind == TradeRowKind.Position) { row.Profit = "—"; row.IsGain = row.IsLoss = false; }
        continue;
      }
      var digits = symbol.Digits;
      if (row.Kind == TradeRowKind.Position && _session.Positions.TryGetValue(row.Ticket, out var position))
      {
        // A position is shown at the price it would close at, bid for a buy and ask for a sell.
        // Orders use the opposite side, the price they would open at.
        row.Current = Fixed.Price(row.IsBuy ? quote.Bid : quote.Ask, digits);
        row.Swap = Fixed.Money(position.Swap);
        var calculated = calc.Profit(position);
        if (calculated is { } value)
        {
          // Swap is held in units of 1/100,000,000 of the profit figure, so a Swap of 250_000_000
          // adds 2.5 to the computed profit. The same scaling is used in PreviewClose, so the row
          // and the close-all total agree.
          var profit = value + position.Swap / 100_000_000m;
          floating += profit;
          priced++;
          row.Profit = Fixed.Money(profit);
          row.IsGain = profit > 0;
          row.IsLoss = profit < 0;
        }
        else { row.Profit = "—"; row.IsGain = row.IsLoss = false; }
      }
      else if (row.Kind == TradeRowKind.Order)
      {
        row.Current = Fixed.Price(row.IsBuy ? quote.Ask : quote.Bid, digits);
      }
    }
    // Compared with the session's position count, not the row count. A position that has no row
    // yet also leaves the total as a dash, because a partial sum would understate the account.
    var all = priced == _session.Positions.Count;
    // With no positions the total is empty rather than zero.
    FloatingText = _session.Positions.Count == 0 ? string.Empty : all ? Fixed.Money(floating, showPlus: true) : "—";
    // Both flags stay false unless every position was priced.
    FloatingGain = all && floating > 0;
    FloatingLoss = all && floating < 0;
  }

  public void OnMetrics()
  {
    var ccy = " " + _session.Currency;
    BalanceText = Fixed.Money(_session.Balance) + ccy;
    // A zero credit hides the credit line.
    CreditText = _session.Credit == 0 ? string.Empty : Fixed.Money(_session.Credit) + ccy;
    // Without metrics, the equity and margin texts keep their previous values, which start as a
    // dash.
    if (_session.Metrics is { } metrics)
    {
      EquityText = Fixed.Money(metrics.Equity) + ccy;
      MarginText = Fixed.Money(metrics.Margin) + ccy;
      FreeMarginText = Fixed.Money(metrics.FreeMargin) + ccy;
      // MarginCallLevel is scaled by 100 before the comparison. With a level of 50, the warning
      // shows for any non-zero MarginLevelBp below 5000, and it also shows whenever the session
      // reports a margin call.
      MarginLevelText = metrics.MarginLevelBp == 0 ? "—" : Fixed.Percent(metrics.MarginLevelBp);
      MarginWarning = _session.MarginCall || (metrics.MarginLevelBp > 0 && metrics.MarginLevelBp < _session.MarginCallLevel * 100);
    }
  }

  /// <summary>Marks rows whose market is closed: changing such an order would only come back rejected.</summary>
  public void OnMarket()
  {
    foreach (var row in Trade)
    {
      if (row.Kind == TradeRowKind.Request) continue;
      var status = _session.Closed(row.SymbolId);
      row.CanTrade = status is null;
      row.MarketNote = Loc.Market(status);
    }
  }

  [RelayCommand]
  private async Task CloseRowAsync(TradeRow? row)
  {
    if (Blocked()) return;
    // A command without a parameter acts on the selected row.
    row ??= SelectedTrade;
    if (row is null) return;
    // A closed market would come back rejected; say so instead of asking about the close.
    if (row.Kind == TradeRowKind.Position)
    {
      var closed = _session.Closed(row.SymbolId);
      if (closed is not null) { AppHostNotice(Loc.Market(closed)); return; }
    }
    // The position may have closed since the row was built; in that case nothing is sent.
    if (row.Kind == TradeRowKind.Position && _session.Positions.TryGetValue(row.Ticket, out var position))
    {
      // The setting turns the question off for someone who closes many positions in a row.
      bool confirmed = !AppHost.Settings.ConfirmClose
        || await Dialogs.ConfirmAsync(Loc.Format("ConfirmClose", position.Id, Fixed.Lots(position.Volume), row.Symbol));
      if (confirmed)
        AppNotice(await _session.CloseWholePositionAsync(Ids.New(), position.Id));
    }
    else if (row.Kind == TradeRowKind.Order) await CancelOrderAsync(row);
  }

  [RelayCommand]
  private async Task PartialCloseAsync(TradeRow? row)
  {
    if (Blocked()) return;
    row ??= SelectedTrade;
    if (row is null || row.Kind != TradeRowKind.Position || !_session.Positions.TryGetValue(row.Ticket, out var position)) return;
    var symbol = _session.Symbols[position.SymbolId];
    // A null result means the dialog was dismissed.
    if (await Dialogs.PartialCloseAsync(position, symbol) is { } volume)
      AppNotice(await _session.ClosePositionAsync(Ids.New(), position.Id, volume));
  }

  [RelayCommand]
  private async Task ModifyAsync(TradeRow? row)
  {
    if (Blocked()) return;
    row ??= SelectedTrade;
    if (row is null) return;
    if (row.Kind == TradeRowKind.Position && _session.Positions.TryGetValue(row.Ticket, out var position))
    {
      var symbol = _session.Symbols[position.SymbolId];
      // The reference price is read live: bid for a buy, ask for a sell, and the open price when
      // there is no quote.
      var result = await Dialogs.ModifyAsync(Loc.Format("ModifyTitle", position.Id),
        new Dialogs.ModifyInput(symbol, position.Side == Side.Buy, null, position.Sl, position.Tp,
          () => _session.Quotes.TryGetValue(symbol.Id, out var q)
            ? position.Side == Side.Buy ? q.Bid : q.Ask : position.OpenPrice) { Trailing = position.TrailingPoints });
      if (result is { } values)
        AppNotice(await _session.ModifyPositionAsync(position.Id, values.Sl, values.Tp, values.Trailing));
    }
    else if (row.Kind == TradeRowKind.Order && _session.Orders.TryGetValue(row.Ticket, out var order))
    {
      var symbol = _session.Symbols[order.SymbolId];
      var result = await Dialogs.ModifyAsync(Loc.Format("ModifyTitle", order.Id),
        new Dialogs.ModifyInput(symbol, OrderRules.IsBuy(order.OrderType), order.Price, order.Sl, order.Tp, () => order.Price)
        {
          Type = order.OrderType,
          StopLimit = order.StopLimitPrice,
          Market = () => _session.Quotes.TryGetValue(symbol.Id, out var q) ? q : null,
          Expiration = order.Expiration,
          ExpiresUs = order.ExpiresUs,
          NowUs = () => _session.ServerNowUs,
          Trailing = order.TrailingPoints,
        });
      if (result is { } values)
      {
        // A stop-limit price is sent only when it is positive and differs from the current one;
        // otherwise zero goes in its place.
        var stopLimit = values.StopLimit > 0 && values.StopLimit != order.StopLimitPrice ? values.StopLimit : 0;
        // A null price from the dialog keeps the order's existing price.
        AppNotice(await _session.ModifyOrderAsync(order.Id, values.Price ?? order.Price, values.Sl, values.Tp, stopLimit, values.Expiry, values.Trailing));
      }
    }
  }

  [RelayCommand]
  private async Task CancelOrderAsync(TradeRow? row)
  {
    if (Blocked()) return;
    row ??= SelectedTrade;
    if (row is null || row.Kind != TradeRowKind.Order) return;
    // Cancelling uses the same confirmation setting as closing.
    if (!AppHost.Settings.ConfirmClose || await Dialogs.ConfirmAsync(Loc.Format("ConfirmCancel", row.Ticket)))
      AppNotice(await _session.CancelOrderAsync(row.Ticket));
  }

  /// <summary>The chart fires these from its own right-click menu; everything else about closing a
  /// position or moving stops — confirmation, the dealer prompt, journaling — is the same code this
  /// window uses, reached through the row those actions already act on.</summary>
  private Task ActOnChartRow(TradeRowKind kind, long ticket, Func<TradeRow, Task> action)
  {
    // Kind is matched as well as ticket, because a position and an order are told apart only by
    // kind here. If no row exists, nothing happens.
    var row = Trade.FirstOrDefault(item => item.Kind == kind && item.Ticket == ticket);
    return row is null ? Task.CompletedTask : action(row);
  }

  public Task CloseFromChartAsync(long positionId) => ActOnChartRow(TradeRowKind.Position, positionId, CloseRowAsync);
  public Task CancelFromChartAsync(long orderId) => ActOnChartRow(TradeRowKind.Order, orderId, CancelOrderAsync);
  public Task PartialFromChartAsync(long positionId) => ActOnChartRow(TradeRowKind.Position, positionId, PartialCloseAsync);
  public Task ModifyFromChartAsync(bool isOrder, long id) => ActOnChartRow(isOrder ? TradeRowKind.Order : TradeRowKind.Position, id, ModifyAsync);

  /// <summary>Removes a position's SL or TP, or moves its SL to breakeven, from the chart's menu.</summary>
  public async Task SetStopsFromChartAsync(long positionId, string what)
  {
    if (Blocked()) return;
    if (!_session.Positions.TryGetValue(positionId, out var position) || !_session.Symbols.TryGetValue(position.SymbolId, out var symbol)) return;
    // Any value other than "nosl" or "notp" moves SL to the open price and keeps TP. The validity
    // check below runs only for "breakeven", and only when a quote is present.
    var (sl, tp) = what switch
    {
      "nosl" => (0L, position.Tp),
      "notp" => (position.Sl, 0L),
      _ => (position.OpenPrice, position.Tp),
    };
    // A breakeven the market has already passed would be rejected by the server; it is caught here
    // with a message instead of a rejection a second later.
    if (what == "breakeven" && _session.Quotes.TryGetValue(symbol.Id, out var quote)
      && !OrderRules.StopsValid(position.Side == Side.Buy, position.Side == Side.Buy ? quote.Bid : quote.Ask, sl, 0))
    {
      AppHostNotice(Loc.Get("BreakevenNotYet"));
      return;
    }
    var question = what switch
    {
      "nosl" => Loc.Format("ConfirmRemoveSl", position.Id),
      "notp" => Loc.Format("ConfirmRemoveTp", position.Id),
      _ => Loc.Format("ConfirmBreakeven", position.Id, Fixed.Price(position.OpenPrice, symbol.Digits)),
    };
    // The same setting that governs close confirmation governs this question.
    bool confirmed = !AppHost.Settings.ConfirmClose || await Dialogs.ConfirmAsync(question);
    if (confirmed)
      AppNotice(await _session.ModifyPositionAsync(position.Id, sl, tp, null));
  }

  // ---------------- закрыть/отменить всё ----------------

  internal sealed record ClosePreview(List<(long Id, long Volume)> Targets, List<long> Unpriced, int ClosedMarkets, decimal? Profit)
  {
    // Compares what would be closed, not the projected profit. Both lists are built in position id
    // order, so the same selection compares equal.
    public bool SameSelection(ClosePreview other) => Targets.SequenceEqual(other.Targets) && Unpriced.SequenceEqual(other.Unpriced) && ClosedMarkets == other.ClosedMarkets;
  }

  internal ClosePreview PreviewClose(string filter, int? symbol)
  {
    var calc = _session.Calc;
    var targets = new List<(long, long)>();
    // Under a profit or loss filter a position with nothing to compute its result from is neither
    // closed nor dropped silently: it is named in the confirmation instead.
    var unpriced = new List<long>();
    var closedMarketSkips = 0;
    // Lifted decimal? arithmetic: adding a null result makes the total null for good. For example,
    // 10 + null is null, so the confirmation then shows a dash instead of a partial sum.
    decimal? profit = 0;
    foreach (var position in _session.Positions.Values.OrderBy(p => p.Id))
    {
      var value = calc.Profit(position);
      var result = value is { } p ? p + position.Swap / 100_000_000m : (decimal?)null;
      // Only the profit and loss filters set unpriced positions aside. Under any other filter such
      // a position is included, and the total becomes unknown.
      if (filter is "profit" or "loss" && result is null) { unpriced.Add(position.Id); continue; }
      // An unrecognised filter includes nothing. "symbol" compares with a nullable id, so a null
      // selection matches no position.
      var include = filter switch
      {
        "all" => true,
        "buy" => position.Side == Side.Buy,
        "sell" => position.Side == Side.Sell,
        "symbol" => position.SymbolId == symbol,
        "profit" => result > 0,
        "loss" => result < 0,
        _ => false,
      };
      if (!include) continue;
      // A close on a closed market would come back rejected; such positions are counted and left out.
      if (!_session.CanTrade(position.SymbolId)) { closedMarketSkips++; continue; }
      targets.Add((position.Id, position.Volume));
      profit += result;
    }
    return new ClosePreview(targets, unpriced, closedMarketSkips, profit);
  }

  [RelayCommand]
  private async Task CloseAllAsync(string? filter)
  {
    if (Blocked()) return;
    // Captured before any await. If it changes after this point, the dialog result is ignored and
    // the closing loop stops.
    var generation = _session.ConnectionGeneration;
    // The "symbol" filter uses the row selected when the command starts. It stays fixed across
    // re-asks, and with no selection it matches nothing.
    var symbol = SelectedTrade?.SymbolId;
    var preview = PreviewClose(filter ?? "all", symbol);
    while (true)
    {
      var unpricedNote = preview.Unpriced.Count > 0 ? Loc.Format("CloseAllUnpriced", preview.Unpriced.Count) : string.Empty;
      if (preview.Targets.Count == 0)
      {
        var noneNote = preview.ClosedMarkets > 0 ? Loc.Get("CloseAllNoneOpen") : string.Empty;
        if (noneNote.Length > 0 || unpricedNote.Length > 0)
          AppHostNotice((noneNote + "\n" + unpricedNote).Trim());
        return;
      }
      var text = preview.Profit is { } profit ? Fixed.Money(profit, true) + " " + _session.Currency : "—";
      var question = Loc.Format("ConfirmCloseAll", preview.Targets.Count) + "\n" + Loc.Format("CloseAllProfit", text);
      if (preview.ClosedMarkets > 0) question += "\n" + Loc.Format("CloseAllSkipped", preview.ClosedMarkets);
      if (unpricedNote.Length > 0) question += "\n" + unpricedNote;
      // Cancelling, reconnecting or turning read-only while the question is open ends the run
      // before anything is sent.
      if (!await Dialogs.ConfirmAsync(question, Loc.Get("CloseAll"), true)
        || generation != _session.ConnectionGeneration || Blocked()) return;
      // Positions may have changed while the question was open: recompute, and ask again if the
      // selection differs.
      var fresh = PreviewClose(filter ?? "all", symbol);
      // Only the selection has to match; a changed projected profit alone is not asked about
      // again.
      if (preview.SameSelection(fresh)) break;
      preview = fresh;
    }
    var targets = preview.Targets;
    var done = 0;
    var waiting = 0;
    foreach (var (id, volume) in targets)
    {
      // Checked before every close, so a reconnect or a switch to read-only stops the run.
      // ReadOnly is read directly rather than through Blocked, so no notice is raised per row.
      // Targets that were never attempted are counted as failed in the summary.
      if (generation != _session.ConnectionGeneration || ReadOnly) break;
      // Profit and loss filters close exactly the volume the preview judged. Other filters close
      // the whole position at whatever volume it has by now.
      OrderOutcome outcome = filter is "profit" or "loss"
        ? await _session.ClosePositionAsync(Ids.New(), id, volume)
        : await _session.CloseWholePositionAsync(Ids.New(), id);
      if (outcome.AwaitingDealer) waiting++;
      else if (outcome.Accepted) done++;
    }
    // Failed equals targets minus done minus waiting. With 5 targets, 3 done and 1 waiting for the
    // dealer, it reports 1 failed, and that figure includes any target skipped after a break.
    AppHostNotice(Loc.Format("Done_Closed", done, targets.Count, targets.Count - done - waiting)
      + (waiting > 0 ? "  ·  " + Loc.Format("WaitingDealerCount", waiting) : string.Empty));
  }

  [RelayCommand]
  private async Task CancelAllAsync()
  {
    if (Blocked()) return;
    // Ids are snapshotted and sorted before the question, so an order removed while the dialog is
    // open is still attempted.
    var targets = _session.Orders.Keys.Order().ToList();
    if (targets.Count == 0 || !await Dialogs.ConfirmAsync(Loc.Format("ConfirmCancelAll", targets.Count), null, true)) return;
    var done = 0;
    foreach (var id in targets)
      if ((await _session.CancelOrderAsync(id)).Accepted) done++;
    AppHostNotice(Loc.Format("Done_Cancelled", done, targets.Count, targets.Count - done));
  }

  private static void AppNotice(OrderOutcome outcome) => AppHost.TradeOutcome(outcome, Loc.Get("Done"));
  private static void AppHostNotice(string text) => AppHost.Main.Notice = text;

  /// <summary>
  /// Kinds 2 and 4 are split by the sign of Profit, and zero counts as an incoming amount. Any
  /// other kind uses its own localized label.
  /// </summary>
  private static string MoneyKind(Deal deal) => deal.Kind switch
  {
    DealKind.Deposit => Loc.Get(deal.Profit >= 0 ? "Deposit" : "Withdrawal"),
    DealKind.Credit => Loc.Get(deal.Profit >= 0 ? "CreditIn" : "CreditOut"),
    _ => Loc.Get("Kind_" + deal.Kind),
  };

  // ---------------- история ----------------

  /// <summary>Rebuilt from scratch on every change: from the server's pages when it serves history,
  /// otherwise from the deals and closed orders the session holds.</summary>
  public void RebuildHistory()
  {
    // A different account or server than the last one the pager scanned resets it before anything
    // is counted: a token from one database means nothing in the next.
    if (_session.State == LinkState.Connected)
    {
      // Server address and login together identify the account. With no server the signature is
      // just "|login".
      var signature = $"{_session.Server?.Url}|{_session.Login}";
      if (_historyAccount != signature)
      {
        _historyAccount = signature;
        _historyLegacy = false;
        var (fromReset, toReset) = PeriodUs();
        _pager.Reset(HistoryKind, fromReset, toReset, HistorySymbolId);
        // The new account may not have the previous account's symbols.
        OnHistorySymbols();
        // The signature is stored before ReloadHistory runs. ReloadHistory calls back into this
        // method, and that second call finds the signature equal, so it neither loops nor resets
        // twice.
        if (SelectedTab == HistoryTab) { ReloadHistory(); return; }
      }
    }
    if (ServerHistory) { RebuildServerHistory(); return; }
    IEnumerable<HistoryRow> rows = HistoryMode switch
    {
      HistoryMode.Positions => PositionHistory(_session.Deals),
      HistoryMode.Orders => OrderHistory(),
      _ => DealHistory(_session.Deals),
    };
    var (from, to) = PeriodUs();
    // A zero end means no end; the end bound is exclusive.
    bool InPeriod(long time) => time >= from && (to == 0 || time < to);
    var symbol = HistorySymbolId;
    var dealRows = rows.Where(r => InPeriod(r.SortUs) && (symbol == 0 || r.SymbolId == symbol)).ToList();
    // A new collection is assigned rather than refilled, so the grid sees a single change.
    History = new(dealRows.OrderByDescending(r => r.SortUs));
    // Totals cover the same period and symbol as the rows.
    var dealsForTotals = _session.Deals
      .Where(d => InPeriod(d.TimeUs) && (symbol == 0 || d.SymbolId == symbol));
    var totals = HistorySums.Of(dealsForTotals);
    HistoryTotals = TotalsText(totals);
    UpdateHistoryStatus();
  }

  /// <summary>One line of period totals: profit, commission, swap, money movements and the balance.</summary>
  private string TotalsText(HistorySums totals)
  {
    // U+200E (left-to-right mark) around each figure keeps a minus sign and the currency in order
    // when the interface language reads right to left.
    string L(string text) => "\u200E" + text + "\u200E";
    return $"{Loc.Get("Profit")}: {L(Fixed.Money(totals.Profit))}"
      + $"   {Loc.Get("Commission")}: {L(Fixed.Money(totals.Commission))}"
      + $"   {Loc.Get("Swap")}: {L(Fixed.Money(totals.Swap))}"
      + $"   {Loc.Get("Deposit")}: {L(Fixed.Money(totals.Deposits))}"
      + $"   {Loc.Get("Withdrawal")}: {L(Fixed.Money(totals.Withdrawals))}"
      + $"   {(totals.Credit != 0 ? Loc.Get("Credit") + ": " + L(Fixed.Money(totals.Credit, showPlus: true)) + "   " : string.Empty)}"
      + $"{(totals.Dividends != 0 ? Loc.Get("Dividends") + ": " + L(Fixed.Money(totals.Dividends, showPlus: true)) + "   " : string.Empty)}"
      + $"{Loc.Get("Balance")}: " + L(Fixed.Money(_session.Balance) + " " + _session.Currency);
  }

  private IEnumerable<HistoryRow> DealHistory(IEnumerable<Deal> deals)
  {
    foreach (var deal in deals)
    {
      // Kinds 0 and 1 are the fills, read as entry and exit the same way PositionHistory reads
      // them.
      var isDeal = deal.Kind <= DealKind.Out;
      // Only fills (and kind 5) have a symbol, volume and price to show; balance movements leave
      // those columns empty.
      yield return new HistoryRow
      {
        SymbolId = deal.SymbolId,
        SortUs = deal.TimeUs,
        Time = Fixed.Time(deal.TimeUs, true),
        Ticket = deal.Id.ToString(CultureInfo.InvariantCulture),
        Symbol = isDeal || deal.Kind == DealKind.Dividend ? DealExecution.BookedSymbol(deal) : string.Empty,
        Type = isDeal ? deal.Side == Side.Buy ? Loc.Get("Buy") : Loc.Get("Sell") : MoneyKind(deal),
        Direction = isDeal ? Loc.Get("Kind_" + deal.Kind)
          : deal.Kind == DealKind.Dividend ? deal.Side == Side.Buy ? Loc.Get("Buy") : Loc.Get("Sell") : string.Empty,
        Volume = isDeal || deal.Kind == DealKind.Dividend ? Fixed.Lots(deal.Volume) : string.Empty,
        Price = isDeal ? DealExecution.BookedPrice(deal) : string.Empty,
        Second = deal.PositionId == 0 ? string.Empty : deal.PositionId.ToString(CultureInfo.InvariantCulture),
        // A coded reason reads as its localized sentence; one without a text is left out.
        Third = Loc.Has("Reason_" + deal.Reason) ? Loc.Get("Reason_" + deal.Reason) : string.Empty,
        Commission = Fixed.Money(deal.Commission),
        Swap = Fixed.Money(deal.Swap),
        Profit = Fixed.Money(deal.Profit),
        IsGain = deal.Profit > 0,
        IsLoss = deal.Profit < 0,
      };
    }
  }

  private IEnumerable<HistoryRow> PositionHistory(IEnumerable<Deal> deals)
  {
    // Balance movements carry position id zero and belong to the deal history, not to any position.
    var positions = deals.Where(d => d.Kind is DealKind.In or DealKind.Out).GroupBy(d => d.PositionId);
    foreach (var group in positions)
    {
      // The entry can be missing when only the exits fall in the deals given. Open time and price
      // are then left empty, and the side is taken as the opposite of the last exit.
      var entry = group.FirstOrDefault(d => d.Kind == DealKind.In);
      var exits = group.Where(d => d.Kind == DealKind.Out).ToList();
      if (exits.Count == 0) continue;   // still open
      // The last exit in input order supplies the symbol, sort time and close price.
      var last = exits[^1];
      // The result is what the exits booked.
      var profit = exits.Sum(d => d.Profit);
      // Volume sums the exits only, so a partly closed position shows the closed part. Commission
      // and swap include the entry.
      yield return new HistoryRow
      {
        SymbolId = last.SymbolId,
        SortUs = last.TimeUs,
        Time = entry is null ? string.Empty : Fixed.Time(entry.TimeUs, true),
        Ticket = group.Key.ToString(CultureInfo.InvariantCulture),
        Symbol = DealExecution.BookedSymbol(last),
        Type = (entry?.Side ?? (last.Side == Side.Buy ? Side.Sell : Side.Buy)) == Side.Buy ? Loc.Get("Buy") : Loc.Get("Sell"),
        Direction = string.Empty,
        Volume = Fixed.Lots(exits.Sum(d => d.Volume)),
        Price = entry is null ? string.Empty : DealExecution.BookedPrice(entry),
        Second = Fixed.Time(last.TimeUs, true),
        Third = DealExecution.BookedPrice(last),
        Commission = Fixed.Money(group.Sum(d => d.Commission)),
        Swap = Fixed.Money(group.Sum(d => d.Swap)),
        Profit = Fixed.Money(profit),
        IsGain = profit > 0,
        IsLoss = profit < 0,
      };
    }
  }

  private IEnumerable<HistoryRow> OrderHistory()
  {
    // Fills come from deals and are always labelled filled. Cancelled and expired orders come from
    // the closed-order list, sorted by removal time.
    foreach (var deal in _session.Deals.Where(d => d.Kind <= DealKind.Out))
    {
      yield return new HistoryRow
      {
        SymbolId = deal.SymbolId,
        SortUs = deal.TimeUs,
        Time = Fixed.Time(deal.TimeUs, true),
        Ticket = deal.Id.ToString(CultureInfo.InvariantCulture),
        Symbol = DealExecution.BookedSymbol(deal),
        Type = deal.Reason == ReasonFromPending ? Loc.Get("FromPending") + " " + (deal.Side == Side.Buy ? Loc.Get("Buy") : Loc.Get("Sell")) : deal.Side == Side.Buy ? Loc.Get("Buy") : Loc.Get("Sell"),
        Direction = Loc.Get("Kind_" + deal.Kind),
        Volume = Fixed.Lots(deal.Volume),
        Price = DealExecution.BookedPrice(deal),
        Second = Loc.Get("Filled"),
        Third = Loc.Has("Reason_" + deal.Reason) ? Loc.Get("Reason_" + deal.Reason) : string.Empty,
      };
    }
    // Orders that left the pending list without producing a deal: cancelled or expired.
    foreach (var closed in _session.ClosedOrders.Where(c => !c.Filled))
    {
      var digits = _session.Symbols.TryGetValue(closed.Order.SymbolId, out var symbol) ? symbol.Digits : DefaultDigits;
      yield return new HistoryRow
      {
        SymbolId = closed.Order.SymbolId,
        SortUs = closed.RemovedUs,
        Time = Fixed.Time(closed.RemovedUs, true),
        Ticket = closed.Order.Id.ToString(CultureInfo.InvariantCulture),
        Symbol = _session.SymbolName(closed.Order.SymbolId),
        Type = OrderTypeText(closed.Order.OrderType),
        Volume = Fixed.Lots(closed.Order.Volume),
        Price = Fixed.Price(closed.Order.Price, digits),
        // The expiry reason is shown in the local vocabulary when there is a text for it.
        Second = Loc.Get(closed.Expired ? "Expired" : "Canceled"),
        Third = closed.Expired && Loc.Has("OrderReason_" + closed.Reason) ? Loc.Get("OrderReason_" + closed.Reason) : string.Empty,
      };
    }
  }

  // ---------------- оповещения ----------------

  public void RebuildAlerts()
  {
    Alerts.Clear();
    foreach (var alert in _session.Alerts)
      Alerts.Add(new AlertRow
      {
        Id = alert.Id,
        Symbol = _session.SymbolName(alert.SymbolId),
        Condition = (alert.PriceKind == AlertPrice.Bid ? "Bid " : "Ask ") + Loc.Get(alert.Condition == AlertCondition.Above ? "Above" : "Below"),
        Price = _session.Price(alert.SymbolId, alert.Price),
        Created = Fixed.Time(alert.CreatedUs, true),
        Fired = alert.TriggeredUs != 0,
        State = alert.TriggeredUs != 0 ? Loc.Get("Fired") + " " + Fixed.Time(alert.TriggeredUs, true) : Loc.Get("Active"),
      });
  }

  [RelayCommand]
  private async Task DeleteAlertAsync(AlertRow? row)
  {
    row ??= SelectedAlert;
    if (row is null) return;
    var refusal = await _session.DeleteAlertAsync(row.Id);
    // A null result means success; any string returned is the refusal's code.
    AppHostNotice(refusal is null ? Loc.Get("Done") : Loc.Reject(refusal));
  }

  [RelayCommand]
  private void ClearJournal() => Journal.Clear();

  // ---------------- серверная история ----------------

  private bool _historyLegacy;      // history request timed out: sign-in deals only until the retry
  /// <summary>
  /// This is an Environment.TickCount64 value in milliseconds.
  /// </summary>
  private long _retryHistoryAt;
  /// <summary>
  /// The count of session closed orders when the pages were reset. In order mode, a different count
  /// triggers a reload.
  /// </summary>
  private int _closedOrdersSeen;

  private readonly TradeHistoryPager _pager = new();

  public bool ServerHistory => !_historyLegacy && _session.State == LinkState.Connected;
  public TradeHistoryPager HistoryPager => _pager;
  /// <summary>The account the loaded pages belong to: a page from another account's database must
  /// never continue this one's scan, and its pages must never be shown as this one's.</summary>
  private string _historyAccount = string.Empty;
  public ObservableCollection<string> HistorySymbols { get; } = [];
  /// <summary>Index 0 is “all symbols”; the selection follows the session by symbol id rather than by
  /// string, so a rename cannot change what is filtered.</summary>
  [ObservableProperty] private int historySymbolIndex;
  /// <summary>
  /// An index of 0 or out of range gives 0, meaning all symbols. The name is looked up among
  /// session symbols, and a name that is no longer present also gives 0.
  /// </summary>
  public int HistorySymbolId => HistorySymbolIndex <= 0 || HistorySymbolIndex >= HistorySymbols.Count
    ? 0 : _session.Symbols.Values.FirstOrDefault(s => s.Name == HistorySymbols[HistorySymbolIndex])?.Id ?? 0;

  /// <summary>First and last day of the period; both inclusive in the UI, last converted to an
  /// exclusive instant for the request.</summary>
  [ObservableProperty] private DateTime? historyFrom;
  [ObservableProperty] private DateTime? historyTo;
  /// <summary>Period presets in the order <see cref="PeriodStartUs"/> reads them; the last one is a
  /// custom range.</summary>
  public IReadOnlyList<string> HistoryPeriods { get; } = [Loc.Get("Period_Today"), Loc.Get("Period_3Days"), Loc.Get("Period_Week"), Loc.Get("Period_Month"), Loc.Get("Period_3Months"), Loc.Get("Period_All"), Loc.Get("Period_Custom")];
  /// <summary>
  /// Index 5 is "all", the default period.
  /// </summary>
  [ObservableProperty] private int historyPeriod = 5;
  /// <summary>
  /// Index 6 must stay the position of Period_Custom in HistoryPeriods.
  /// </summary>
  public bool HistoryCustom => HistoryPeriod == CustomPeriod;

  /// <summary>Count and state of the history shown, or the result of the last totals or export run.</summary>
  [ObservableProperty] private string historyStatus = string.Empty;
  /// <summary>Both totals and export run asynchronously.  Without this flag repeated clicks and tab
  /// changes could start unrelated scans whose completions mutate the same pager/status.</summary>
  [ObservableProperty] private bool historyBusy;

  partial void OnHistorySymbolIndexChanged(int value) => OnHistoryViewChanged();
  partial void OnHistoryFromChanged(DateTime? value) => OnHistoryViewChanged();
  partial void OnHistoryToChanged(DateTime? value) => OnHistoryViewChanged();
  partial void OnHistoryPeriodChanged(int value)
  {
    // The custom range starts from the last month rather than from an empty range, so picking it does
    // something before the first date is chosen.
    if (value == CustomPeriod && HistoryFrom is null) (HistoryFrom, HistoryTo) = (DateTime.Today.AddMonths(-1), DateTime.Today);
    OnHistoryViewChanged();
  }
  /// <summary>Opening the history tab loads its first page.</summary>
  partial void OnSelectedTabChanged(int value) { if (value == HistoryTab) OnHistoryShown(); }

  public void OnHistorySymbols()
  {
    // The selected name is read before Clear, which would otherwise lose it.
    var current = HistorySymbolIndex > 0 && HistorySymbolIndex < HistorySymbols.Count ? HistorySymbols[HistorySymbolIndex] : null;
    HistorySymbols.Clear();
    HistorySymbols.Add(Loc.Get("AllSymbols"));
    foreach (var id in _session.SymbolOrder) HistorySymbols.Add(_session.Symbols[id].Name);
    var index = current is null ? 0 : HistorySymbols.IndexOf(current);
    // IndexOf returns -1 for a symbol that has gone, and Math.Max turns that into "all symbols".
    HistorySymbolIndex = Math.Max(0, index);
  }

  partial void OnHistoryModeChanged(HistoryMode value)
  {
    // The mode flags and headers are computed from HistoryMode, so they are raised here by hand.
    OnPropertyChanged(nameof(ModePositions));
    OnPropertyChanged(nameof(ModeOrders));
    OnPropertyChanged(nameof(ModeDeals));
    OnPropertyChanged(nameof(TicketHeader));
    OnPropertyChanged(nameof(SecondHeader));
    OnPropertyChanged(nameof(ThirdHeader));
    OnPropertyChanged(nameof(DirectionHeader));
    OnPropertyChanged(nameof(ProfitHeader));
    OnHistoryViewChanged();
  }
  private bool MatchesSymbol(HistoryRow row) => HistorySymbolId == 0 || row.SymbolId == HistorySymbolId;

  /// <summary>Derived from the period rather than carried from the last deal page, so "Today" stays
  /// "today" even when the newest event is older.</summary>
  private long PeriodStartUs()
  {
    var today = DateTime.UtcNow.Date;
    // Presets count today as one of the days, so "3 days" starts at UTC midnight two days back and
    // "week" starts six days back. Only the custom start is taken as a local date.
    DateTime? from = HistoryPeriod switch
    {
      0 => today,
      1 => today.AddDays(-2),
      2 => today.AddDays(-6),
      3 => today.AddMonths(-1),
      4 => today.AddMonths(-3),
      CustomPeriod => HistoryFrom is { } f ? f.Date.ToUniversalTime() : null,
      _ => null,
    };
    // Milliseconds times 1000 gives microseconds. long.MinValue means no lower bound, and PeriodUs
    // maps it to 0.
    return from is { } start ? new DateTimeOffset(start, TimeSpan.Zero).ToUnixTimeMilliseconds() * 1000 : long.MinValue;
  }

  /// <summary>Start and end of the period in microseconds; zero means open on that side.</summary>
  private (long From, long To) PeriodUs()
  {
    // Local midnight is converted with the offset in force on that date, so a daylight-saving
    // change inside the range moves each bound correctly.
    static long Us(DateTime local) => new DateTimeOffset(local, TimeZoneInfo.Local.GetUtcOffset(local)).ToUnixTimeMilliseconds() * 1000;
    if (HistoryCustom)
    {
      var from = HistoryFrom is { } f ? Us(f.Date) : 0;
      // The last day is inclusive in the UI, so the end becomes the following local midnight and
      // the range is exclusive there. Choosing the 10th covers everything before the start of the
      // 11th.
      var to = HistoryTo is { } t ? Us(t.Date.AddDays(1)) : 0;
      // An end that is not after the start is dropped, leaving the range open-ended rather than
      // empty.
      return (from, to > from || to == 0 ? to : 0);
    }
    var start = PeriodStartUs();
    return (start == long.MinValue ? 0 : start, 0);
  }

  /// <summary>
  /// Positions are built from deals, so only Orders mode pages orders.
  /// </summary>
  private TradeHistoryKind HistoryKind => HistoryMode == HistoryMode.Orders ? TradeHistoryKind.TradeHistoryOrders : TradeHistoryKind.TradeHistoryDeals;

  /// <summary>Period and symbol both narrow what the server is asked for, not just what is drawn:
  /// a change that no longer matches the loaded pages reloads them.</summary>
  private void OnHistoryViewChanged()
  {
    // HistoryCustom depends on HistoryPeriod and is raised here for every view change.
    OnPropertyChanged(nameof(HistoryCustom));
    if (!ServerHistory || !_pager.Started) { RebuildHistory(); return; }
    var (from, to) = PeriodUs();
    // The same query rebuilds from loaded pages. Switching between Positions and Deals keeps the
    // kind as Deals, so it does not reload.
    if (_pager.Kind == HistoryKind && _pager.FromUs == from && _pager.ToUs == to && _pager.SymbolId == HistorySymbolId)
    {
      RebuildHistory();
      return;
    }
    ReloadHistory();
  }

  public void ReloadHistory()
  {
    // Clearing the fallback makes ServerHistory true again for this attempt.
    _historyLegacy = false;
    var (from, to) = PeriodUs();
    _pager.Reset(HistoryKind, from, to, HistorySymbolId);
    // The snapshot is taken together with the reset, so later closures are measured from this
    // point.
    _closedOrdersSeen = _session.ClosedOrders.Count;
    RebuildHistory();
    _ = LoadMoreHistoryAsync();
  }

  public void OnHistoryShown()
  {
    // Loads on first view, or retries straight away after a fallback.
    if (_session.State == LinkState.Connected && (!_pager.Started || _historyLegacy)) ReloadHistory();
  }

  public void OnHistoryLinkChanged()
  {
    if (_session.State != LinkState.Connected)
    {
      // Clearing the signature makes the next connection reset the pager, whichever account it
      // belongs to.
      _historyAccount = string.Empty;
      _historyLegacy = false;
      var (from, to) = PeriodUs();
      _pager.Reset(HistoryKind, from, to, HistorySymbolId);
    }
    RebuildHistory();
  }

  public void RetryHistoryIfDue()
  {
    if (_historyLegacy && SelectedTab == HistoryTab && _session.State == LinkState.Connected && Environment.TickCount64 >= _retryHistoryAt)
      ReloadHistory();
  }

  public void OnHistoryNearEnd()
  {
    // The guards keep a single load running and stop paging after the last page.
    if (ServerHistory && _pager.Started && !_pager.Done && !_pager.Loading) _ = LoadMoreHistoryAsync();
  }

  public async Task LoadMoreHistoryAsync()
  {
    HistoryBusy = true;
    UpdateHistoryStatus();
    var changed = await _pager.LoadMoreAsync(_session.TradeHistoryAsync, 60, 5);
    // Stays true if the pager reports another load still running.
    HistoryBusy = _pager.Loading;
    // A server that never answers the first page falls back to the session's own deals for a minute.
    if (_pager.Error == "timeout" && _pager.Pages == 0)
    {
      _historyLegacy = true;
      // 60,000 ms is one minute of TickCount64.
      _retryHistoryAt = Environment.TickCount64 + 60_000;
      _session.Log("App", "History request timed out. Showing sign-in deals until the next history request.", JournalLevel.Warning);
    }
    // A rebuild also shows the fallback rows or the error state.
    if (changed || _historyLegacy || _pager.Error is not null) RebuildHistory();
  }

  private void RebuildServerHistory()
  {
    if (_pager.Kind == TradeHistoryKind.TradeHistoryOrders)
    {
      // Orders closed since the pages were loaded are not on them: reload from the top.
      if (_pager.Started && _session.ClosedOrders.Count != _closedOrdersSeen && !_pager.Loading)
      {
        ReloadHistory();
        return;
      }
    }
    else _pager.MergeLive(_session.Deals);
    IEnumerable<HistoryRow> rows = HistoryMode switch
    {
      HistoryMode.Positions => PositionHistory(_pager.VisibleDeals),
      HistoryMode.Orders => ServerOrderHistory(_pager.VisibleOrders),
      _ => DealHistory(_pager.VisibleDeals),
    };
    // No period or symbol filter is applied here; the server request was already narrowed by both.
    History = new(rows.OrderByDescending(r => r.SortUs));
    // These totals cover loaded pages only. PeriodTotals walks the whole period.
    HistoryTotals = TotalsText(HistorySums.Of(_pager.VisibleDeals));
    UpdateHistoryStatus();
  }

  private void UpdateHistoryStatus()
  {
    if (!ServerHistory)
    {
      HistoryStatus = Loc.Get("HistoryNote");
      return;
    }
    var count = HistoryMode == HistoryMode.Orders ? _pager.VisibleOrders.Count() : _pager.VisibleDeals.Count();
    // Loading takes precedence over an error, and an error over done or more.
    HistoryStatus = _pager.Loading ? Loc.Format("History_Loading", count)
      : _pager.Error is { } error ? Loc.Format("History_Error", count, Loc.Reject(error))
      : _pager.Done ? Loc.Format("History_All", count) : Loc.Format("History_More", count);
  }

  private IEnumerable<HistoryRow> ServerOrderHistory(IEnumerable<HistoryOrder> orders)
  {
    foreach (var order in orders)
    {
      var digits = _session.Symbols.TryGetValue(order.SymbolId, out var symbol) ? symbol.Digits : DefaultDigits;
      // The direction column holds the stop-limit price and the profit column the fill price,
      // matching DirectionHeader and ProfitHeader.
      yield return new HistoryRow
      {
        SymbolId = order.SymbolId,
        SortUs = order.DoneUs,
        Time = Fixed.Time(order.DoneUs, true),
        Ticket = order.Id.ToString(CultureInfo.InvariantCulture),
        Symbol = _session.SymbolName(order.SymbolId),
        Type = OrderTypeText(order.OrderType),
        Direction = order.StopLimitPrice > 0 ? Fixed.Price(order.StopLimitPrice, digits) : string.Empty,
        Volume = Fixed.Lots(order.Volume),
        Price = Fixed.Price(order.Price, digits),
        Second = Loc.Get("OrderState_" + (int)order.State),
        Third = OrderReasonText(order.Reason),
        Profit = order.State == HistoryOrderState.HistoryOrderFilled && order.FillPrice > 0 ? Fixed.Price(order.FillPrice, digits) : string.Empty,
      };
    }
  }

  /// <summary>An order's reason code in the local vocabulary, falling back to the rejection texts and
  /// then to the code itself.</summary>
  public static string OrderReasonText(string reason)
  {
    if (string.IsNullOrEmpty(reason)) return string.Empty;
    if (Loc.Has("OrderReason_" + reason)) return Loc.Get("OrderReason_" + reason);
    return Loc.Has("Reject_" + reason) ? Loc.Get("Reject_" + reason) : reason;
  }

  /// <summary>Profit/period totals walk every server page of the filtered period, not only the loaded
  /// ones; on a large account and a slow link that can take a while, so it runs on request.</summary>
  [RelayCommand]
  private async Task PeriodTotalsAsync()
  {
    // One scan at a time; a click while busy is ignored.
    if (!ServerHistory || HistoryBusy) return;
    HistoryBusy = true;
    HistoryStatus = Loc.Get("History_Summing");
    var (from, to) = PeriodUs();
    var symbol = HistorySymbolId;
    var sums = default(HistorySums);
    var count = 0;
    // Filtered by symbol on the server and again here; the count is of deals summed.
    var (_, error) = await TradeHistoryPager.ScanAsync(_session.TradeHistoryAsync, TradeHistoryKind.TradeHistoryDeals, from, to, page =>
    {
      var deals = page.Deals.Where(d => symbol == 0 || d.SymbolId == symbol).ToList();
      count += deals.Count;
      sums += HistorySums.Of(deals);
    }, symbolId: symbol);
    HistoryBusy = false;
    // On error the previous totals stay, and the status reports how many deals were summed before
    // it.
    if (error is not null)
    {
      HistoryStatus = Loc.Format("History_Error", count, Loc.Reject(error));
      return;
    }
    HistoryTotals = TotalsText(sums);
    HistoryStatus = Loc.Format("History_PeriodTotals", count);
  }

  [RelayCommand]
  private void ShowReports() => ReportsWindow.Show(_session, this, ReportPeriod.Custom);
  [RelayCommand]
  private void SaveHistory()
  {
    var dialog = new Microsoft.Win32.SaveFileDialog
    {
      FileName = $"BelraTor-{_session.Login}-{HistoryMode}-{DateTime.Now:yyyyMMdd}.csv",
      Filter = "CSV (*.csv)|*.csv",
    };
    if (dialog.ShowDialog() != true) return;
    // The server path writes every page of the period, not only loaded rows, and runs without
    // being awaited.
    if (ServerHistory) { _ = SaveServerHistoryAsync(dialog.FileName); return; }
    var builder = new StringBuilder();
    // The local export writes what the grid holds, already filtered and sorted.
    builder.AppendLine(string.Join(",", [Loc.Get("Time"), TicketHeader, Loc.Get("Symbol"),
      Loc.Get("Type"), Loc.Get("Direction"), Loc.Get("Volume"), Loc.Get("Price"),
      SecondHeader, ThirdHeader, Loc.Get("Commission"), Loc.Get("Swap"), Loc.Get("Profit")]));
    foreach (var row in History)
      builder.AppendLine(CsvLine(row));
    try
    {
      // UTF8Encoding(true) writes a byte-order mark, which lets spreadsheet programs recognise the
      // text as UTF-8.
      File.WriteAllText(dialog.FileName, builder.ToString(), new UTF8Encoding(true));
      AppHost.Main.Notice = Loc.Format("ReportSaved", Path.GetFileName(dialog.FileName));
    }
    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
    {
      AppHost.Main.Notice = ex.Message;
    }
  }

  private async Task SaveServerHistoryAsync(string path)
  {
    // A failed scan is reported with the number of rows written, so a partial export is never
    // mistaken for the whole history.
    HistoryBusy = true;
    HistoryStatus = Loc.Get("History_Exporting");
    var (from, to) = PeriodUs();
    var symbol = HistorySymbolId;
    // The header follows the same mode and direction wording the grid shows.
    var header = string.Join(",", [Loc.Get("Time"), TicketHeader, Loc.Get("Symbol"), Loc.Get("Type"),
      DirectionHeader, Loc.Get("Volume"), Loc.Get("Price"), SecondHeader, ThirdHeader,
      Loc.Get("Commission"), Loc.Get("Swap"), ProfitHeader]);
    var rows = 0;
    string? error = null;
    try
    {
      // The file is opened before scanning and overwrites an existing one.
      await using var file = new StreamWriter(path, false, new UTF8Encoding(true));
      void Write(IEnumerable<HistoryRow> lines)
      {
        foreach (var row in lines)
        {
          file.WriteLine(CsvLine(row));
          rows++;
        }
      }
      await file.WriteLineAsync(header);
      if (HistoryMode == HistoryMode.Positions)
      {
        // A position is built from all of its deals, so every page is gathered before rows are written.
        var deals = new List<Deal>();
        (_, error) = await TradeHistoryPager.ScanAsync(_session.TradeHistoryAsync, TradeHistoryKind.TradeHistoryDeals, from, to,
          page => deals.AddRange(page.Deals.Where(d => d.Kind is DealKind.In or DealKind.Out && (symbol == 0 || d.SymbolId == symbol))), symbolId: symbol);
        // Sorted newest first, as the grid is.
        Write(PositionHistory(deals).OrderByDescending(r => r.SortUs));
      }
      else
      {
        (_, error) = await TradeHistoryPager.ScanAsync(_session.TradeHistoryAsync, HistoryKind, from, to, page =>
          Write(HistoryMode == HistoryMode.Orders
            ? ServerOrderHistory(page.Orders.Where(o => symbol == 0 || o.SymbolId == symbol))
            : DealHistory(page.Deals.Where(d => symbol == 0 || d.SymbolId == symbol))), symbolId: symbol);
      }
    }
    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
    {
      error = ex.Message;
    }
    HistoryBusy = false;
    UpdateHistoryStatus();
    AppHost.Main.Notice = error is null ? Loc.Format("History_Exported", rows, Path.GetFileName(path))
      : Loc.Format("History_ExportFailed", rows, Loc.Reject(error));
  }

  private static string CsvLine(HistoryRow r)
  {
    // A cell containing a comma or quote is quoted, with inner quotes doubled.
    static string Cell(string s) => s.Contains(',') || s.Contains('"') ? "\"" + s.Replace("\"", "\"\"", StringComparison.Ordinal) + "\"" : s;
    // The cell order must match both header lists.
    return string.Join(",", new[] { r.Time, r.Ticket, r.Symbol, r.Type, r.Direction, r.Volume, r.Price, r.Second, r.Third, r.Commission, r.Swap, r.Profit }.Select(Cell));
  }

  // ---------------- экспозиция ----------------

  public ObservableCollection<ExposureRow> ExposureRows { get; } = [];

  /// <summary>The analytics tab: exposure per asset built from open positions, converted to the
  /// account currency.</summary>
  public void RebuildExposure()
  {
    ExposureRows.Clear();
    var calc = _session.Calc;
    var lines = Exposure.Compute(_session.Positions.Values, _session.Symbols);
    // Lines that cannot be converted count as zero. DefaultIfEmpty keeps Max from throwing when
    // there are no positions.
    var biggest = lines.Select(l => Math.Abs(calc.ToAccount(l.Amount, l.Asset) is { } value ? value : 0)).DefaultIfEmpty(0).Max();
    foreach (var line in lines)
    {
      var inAccount = calc.ToAccount(line.Amount, line.Asset);
      // Share is |value| / biggest, from 0 to 1; 500 against a biggest of 2,000 gives 0.25. The
      // amount format has positive, negative and zero sections: 1234.5 gives "+1,234.50" and 0
      // gives "0.00".
      ExposureRows.Add(new ExposureRow
      {
        Asset = line.Asset,
        Amount = line.Amount.ToString("+#,0.00;-#,0.00;0.00", CultureInfo.InvariantCulture),
        InAccount = inAccount is { } value ? Fixed.Money(value, showPlus: true) + " " + _session.Currency : "—",
        Positions = line.Positions.ToString(CultureInfo.InvariantCulture),
        Share = biggest > 0 && inAccount is { } v ? (double)(Math.Abs(v) / biggest) : 0,
        IsGain = line.Amount > 0,
        IsLoss = line.Amount < 0,
      });
    }
  }

  // ---------------- журнал ----------------

  /// <summary>Case-insensitive substring match over the message and the source, applied as a filter
  /// on the view rather than a rebuild.</summary>
  [ObservableProperty] private string journalSearch = string.Empty;

  [ObservableProperty] private bool journalProblemsOnly;

  partial void OnJournalSearchChanged(string value) => RefreshJournalView();
  partial void OnJournalProblemsOnlyChanged(bool value) => RefreshJournalView();

  private void RefreshJournalView()
  {
    var view = System.Windows.Data.CollectionViewSource.GetDefaultView(Journal);
    var text = JournalSearch.Trim();
    // A null filter shows everything. The search text is trimmed and captured when the filter is
    // set.
    view.Filter = text.Length == 0 && !JournalProblemsOnly ? null : o => o is JournalRow r
      && (!JournalProblemsOnly || r.IsWarning || r.IsError)
      && (text.Length == 0
        || r.Message.Contains(text, StringComparison.OrdinalIgnoreCase)
        || r.Source.Contains(text, StringComparison.OrdinalIgnoreCase));
  }

  /// <summary>Copies the given rows as tab-separated text; with no rows given it copies the filtered
  /// view.</summary>
  public void CopyJournal(IEnumerable<JournalRow>? rows)
  {
    var lines = (rows ?? System.Windows.Data.CollectionViewSource.GetDefaultView(Journal).Cast<JournalRow>())
      .Select(r => $"{r.Time}\t{r.Source}\t{r.Message}");
    var text = string.Join(Environment.NewLine, lines);
    // Nothing is copied, and no notice is shown, when there are no lines.
    if (text.Length == 0) return;
    System.Windows.Clipboard.SetText(text);
    AppHost.Main.Notice = Loc.Get("Copied");
  }

  [RelayCommand]
  private void OpenLogsFolder()
  {
    var folder = Path.Combine(Path.GetDirectoryName(AppHost.Settings.FilePath)!, "logs");
    // The folder is created if absent so Explorer has something to open.
    Directory.CreateDirectory(folder);
    // The path is quoted so a folder with spaces opens as one argument.
    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe", "\"" + folder + "\"") { UseShellExecute = true });
  }

  [RelayCommand]
  private Task NewAlertAsync() => Blocked() ? Task.CompletedTask : AlertDialog.ShowAsync(_session, AppHost.Main.ActiveChart?.SymbolName);

}
