/*
 * Runs an order-entry form: it holds text inputs for the symbol, volume, prices, stops, trailing
 * distance and expiry, and checks them against the session's latest quote. Every input change
 * handler, quote update and Busy change calls Refresh, which publishes the problem text, the
 * enable flags for the buttons and the money estimates. Risk-based sizing asks the session for a
 * volume from the stop and a risk amount without blocking. A sequence counter and a snapshot of
 * the inputs make it drop replies that arrive after the inputs have changed. SendAsync runs
 * Refresh again before submitting and sets Busy while the order is in flight. Orders left awaiting
 * a dealer are followed through RefreshDealer until a verdict arrives.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;

namespace BelraTor.Trader.Windows.ViewModels;

/// <summary>The order ticket (PROTOCOL.md §7): symbol, type, volume, price, SL/TP, and live estimates (§11). The calculations work locally against the
/// subscribed quote stream; sending runs through the session client like everything else.</summary>
public sealed partial class OrderTicketViewModel : ObservableObject
{
    /// <summary>
    /// Source of symbols, quotes, connection state, trade calculations and the calls that send
    /// orders and fetch risk sizes.
    /// </summary>
    private readonly TradingSession _session;
    /// <summary>
    /// Read for the default volume and the stale-quote threshold.
    /// </summary>
    private readonly AppSettings _settings;
    /// <summary>
    /// Symbol requested at construction; OnSymbols falls back to it when the current selection is
    /// missing, so a catalog that arrives later can still select it.
    /// </summary>
    private string? _wanted;
    /// <summary>
    /// Stop-loss text that produced the current risk-sized volume. Non-null means VolumeText came
    /// from SizeByRiskAsync, so InvalidateRiskSize also clears the volume and OnSlTextChanged sizes
    /// again when the stop text differs.
    /// </summary>
    private string? _sizedFromStop;
    /// <summary>
    /// True while a risk-size request is awaited; a volume edit cancels it and a stop-loss edit
    /// restarts it.
    /// </summary>
    private bool _sizing;
    /// <summary>
    /// Bumped on every invalidation and every new request; a reply whose captured revision no
    /// longer matches is ignored.
    /// </summary>
    private int _riskSequence;
    /// <summary>
    /// Server sizing reply stored with the symbol, stop, connection generation and group it was
    /// computed for; Estimate reuses it only when all of these still match.
    /// </summary>
    private (int Symbol, long Sl, int Generation, string Group, RiskSizeResp Response)? _sizedEstimate;

    public ObservableCollection<string> SymbolNames { get; } = [];
    /// <summary>
    /// The order here must match the PendingType switch and PresetPending's mapping, indexes 0 to
    /// 5.
    /// </summary>
    public IReadOnlyList<string> PendingTypes { get; } =
        [Loc.Get("BuyLimit"), Loc.Get("SellLimit"), Loc.Get("BuyStop"), Loc.Get("SellStop"), Loc.Get("BuyStopLimit"), Loc.Get("SellStopLimit")];
    /// <summary>
    /// Indexes map through Expiration: 0 GTC, 1 Day, 2 GTD; IsGtd tests index 2.
    /// </summary>
    public IReadOnlyList<string> ExpirationKinds { get; } = [Loc.Get("Expiry_Gtc"), Loc.Get("Expiry_Day"), Loc.Get("Expiry_Gtd")];

    /// <summary>
    /// Limit price of a stop-limit order; PriceText then holds the stop trigger, which is why
    /// PriceLabel switches.
    /// </summary>
    [ObservableProperty] private string _stopLimitText = string.Empty;
    /// <summary>
    /// Computed, so the index change handlers raise its change notification by hand.
    /// </summary>
    public bool IsStopLimit => IsPending && OrderRules.IsStopLimit(PendingType);
    public string PriceLabel => Loc.Get(IsStopLimit ? "StopPrice" : "Price");
    /// <summary>
    /// Parsed by TrailingStops.Parse; a negative or off-grid value adds a problem, and only a
    /// positive value is sent.
    /// </summary>
    [ObservableProperty] private string _trailingText = string.Empty;

    [ObservableProperty] private int _expirationIndex;
    /// <summary>
    /// The GTD moment is built from this local date plus ExpiryTimeText.
    /// </summary>
    [ObservableProperty] private DateTime? _expiryDate;
    [ObservableProperty] private string _expiryTimeText = string.Empty;
    [ObservableProperty] private string _expiryHint = string.Empty;
    public bool IsGtd => ExpirationIndex == 2;
    /// <summary>
    /// Any index other than 1 or 2 counts as GTC.
    /// </summary>
    private OrderExpiration Expiration => ExpirationIndex switch { 1 => OrderExpiration.Day, 2 => OrderExpiration.Gtd, _ => OrderExpiration.Gtc };
    /// <summary>
    /// Recomputed on each read in the local time zone; null when the date and time text don't form
    /// a valid moment.
    /// </summary>
    private long? GtdUs => OrderExpiry.FromLocal(ExpiryDate, ExpiryTimeText, TimeZoneInfo.Local);
    /// <summary>
    /// Returns a problem sentence, empty when fine, and as a side effect sets ExpiryHint. Day
    /// orders show when the server day ends, in local time, and other kinds clear the hint. Only
    /// GTD can report a problem.
    /// </summary>
    private string CheckExpiry()
    {
        ExpiryHint = Expiration == OrderExpiration.Day
            ? Loc.Format("Expiry_DayHint", OrderExpiry.Local(OrderExpiry.DayEndUs(_session.ServerNowUs), TimeZoneInfo.Local))
            : string.Empty;
        if (Expiration != OrderExpiration.Gtd)
        {
            return string.Empty;
        }
        if (GtdUs is not { } value)
        {
            return Loc.Get("Invalid_ExpiryTime");
        }
        // Checked against the server clock, so a skewed local clock doesn't decide whether the
        // time is past or too far.
        return OrderExpiry.Check(OrderExpiration.Gtd, value, _session.ServerNowUs) switch
        {
            ExpiryProblem.Past => Loc.Get("Invalid_ExpiryPast"),
            ExpiryProblem.TooFar => Loc.Get("Invalid_ExpiryFar"),
            ExpiryProblem.Invalid => Loc.Get("Invalid_ExpiryTime"),
            _ => string.Empty,
        };
    }

    [ObservableProperty] private string _symbolName = string.Empty;
    [ObservableProperty] private int _executionIndex;   // 0 market, 1 pending
    [ObservableProperty] private int _pendingIndex;
    /// <summary>
    /// Replaced in the constructor by the default volume from settings.
    /// </summary>
    [ObservableProperty] private string _volumeText = "0.1";
    [ObservableProperty] private string _priceText = string.Empty;
    [ObservableProperty] private string _slText = string.Empty;
    [ObservableProperty] private string _tpText = string.Empty;

    /// <summary>
    /// The dash is the placeholder for a missing quote or value.
    /// </summary>
    [ObservableProperty] private string _bidText = "—";
    [ObservableProperty] private string _askText = "—";
    [ObservableProperty] private string _spreadText = string.Empty;
    [ObservableProperty] private string _marginText = "—";
    [ObservableProperty] private string _freeAfterText = "—";
    [ObservableProperty] private string _spreadCostText = "—";
    [ObservableProperty] private string _commissionText = "—";
    [ObservableProperty] private string _pipValueText = "—";
    [ObservableProperty] private string _slMoneyText = string.Empty;
    [ObservableProperty] private string _tpMoneyText = string.Empty;
    /// <summary>
    /// Distinct blocking problems joined by newlines; Warning holds the non-blocking margin
    /// warning.
    /// </summary>
    [ObservableProperty] private string _problem = string.Empty;
    [ObservableProperty] private string _warning = string.Empty;
    [ObservableProperty] private string _marketNote = string.Empty;
    /// <summary>
    /// OnMarketNoteChanged raises this property's notification.
    /// </summary>
    public bool MarketClosed => MarketNote.Length > 0;
    [ObservableProperty] private string _resultText = string.Empty;
    [ObservableProperty] private bool _resultOk;
    [ObservableProperty] private bool _busy;
    /// <summary>
    /// CanBuy and CanSell serve market mode and CanPlace serves pending mode; Refresh always sets
    /// the other mode's flags to false.
    /// </summary>
    [ObservableProperty] private bool _canBuy;
    [ObservableProperty] private string _buyReason = string.Empty;
    [ObservableProperty] private bool _canSell;
    [ObservableProperty] private string _sellReason = string.Empty;
    [ObservableProperty] private bool _canPlace;

    public bool IsMarket => ExecutionIndex == 0;
    public bool IsPending => ExecutionIndex == 1;
    public string Title => Loc.Get("OrderTitle") + ": " + SymbolName;
    public string Currency => _session.Currency;

    /// <summary>
    /// Looked up by name on each access with a scan of all symbols; null when the name is empty or
    /// absent.
    /// </summary>
    private SymbolInfo? Symbol => _session.Symbols.Values.FirstOrDefault(s => s.Name == SymbolName);
    /// <summary>
    /// Any index above 4 maps to SellStopLimit.
    /// </summary>
    private OrderType PendingType => PendingIndex switch
    {
        0 => OrderType.BuyLimit,
        1 => OrderType.SellLimit,
        2 => OrderType.BuyStop,
        3 => OrderType.SellStop,
        4 => OrderType.BuyStopLimit,
        _ => OrderType.SellStopLimit,
    };

    /// <summary>
    /// OnSymbols runs while SymbolName is still empty, so it picks _wanted or the first symbol. The
    /// assignment below makes the same choice. Each property write that changes a value triggers
    /// its handler and a Refresh, and the final Refresh covers writes that didn't change anything.
    /// </summary>
    public OrderTicketViewModel(TradingSession session, AppSettings settings, string symbolName)
    {
        _session = session;
        _settings = settings;
        _wanted = symbolName;
        OnSymbols();
        SymbolName = symbolName is not null && SymbolNames.Contains(symbolName) ? symbolName : SymbolNames.FirstOrDefault() ?? string.Empty;
        VolumeText = Fixed.Lots(settings.DefaultVolume);
        Refresh();
    }

    /// <summary>Pre-sets a pending order.</summary>
    public void PresetPending(OrderType type, string price)
    {
        // Switching to pending first may prefill PriceText from the quote; the given price is
        // written last so it wins.
        ExecutionIndex = 1;
        // Any other type maps to index 5, SellStopLimit.
        PendingIndex = type switch
        {
            OrderType.BuyLimit => 0,
            OrderType.SellLimit => 1,
            OrderType.BuyStop => 2,
            OrderType.SellStop => 3,
            OrderType.BuyStopLimit => 4,
            _ => 5,
        };
        PriceText = price;
    }

    /// <summary>
    /// Always cancels any in-flight sizing by bumping the sequence. The volume and result are
    /// cleared only when the volume came from risk sizing, so a volume typed by hand survives price
    /// edits. State is reset before VolumeText is cleared, so its change handler only refreshes.
    /// </summary>
    private void InvalidateRiskSize()
    {
        _riskSequence++;
        _sizing = false;
        if (_sizedFromStop is null)
        {
            return;
        }
        _sizedFromStop = null;
        _sizedEstimate = null;
        ResultText = string.Empty;
        VolumeText = string.Empty;
    }

    /// <summary>Symbol catalog changed; keep the current selection when it still exists.</summary>
    public void OnSymbols()
    {
        // Captured before the list is rebuilt so the selection can be restored.
        var keep = SymbolName;
        SymbolNames.Clear();
        foreach (var id in _session.SymbolOrder)
        {
            SymbolNames.Add(_session.Symbols[id].Name);
        }
        // Priority is the current selection, then _wanted, then the first symbol, then empty; a
        // different result fires OnSymbolNameChanged, which clears the price fields.
        SymbolName = keep.Length > 0 && SymbolNames.Contains(keep)
            ? keep
            : _wanted is not null && SymbolNames.Contains(_wanted) ? _wanted : SymbolNames.FirstOrDefault() ?? string.Empty;
    }

    /// <summary>
    /// Called by the host on quote updates; all gating and estimates are recomputed.
    /// </summary>
    public void OnQuotes() => Refresh();

    [RelayCommand]
    private void StepVolume(string direction)
    {
        if (Symbol is not { } s)
        {
            return;
        }
        var volume = Fixed.ParseLots(VolumeText) ?? s.MinVolume;
        var step = Math.Max(1, s.VolumeStep);
        volume = OrderRules.ClampVolume(volume + (direction == "up" ? step : -step), s.MinVolume, s.MaxVolume, s.VolumeStep);
        VolumeText = Fixed.Lots(volume);
    }

    [RelayCommand]
    private void StepPrice(string field)
    {
        if (Symbol is not { } s || !_session.Quotes.TryGetValue(s.Id, out var q))
        {
            return;
        }
        var up = field.EndsWith('+');
        var name = field.TrimEnd('+', '-');
        var one = Fixed.PipPoints(s.Digits);
        var current = Fixed.ParsePrice(name switch { "sl" => SlText, "tp" => TpText, "limit" => StopLimitText, _ => PriceText }, s.Digits);
        long next;
        if (current is > 0)
        {
            next = current.Value + (up ? one : -one);
        }
        else if (name == "price")
        {
            // An empty price starts one pip beyond the market: above ask going up, below bid going
            // down.
            next = up ? q.Ask + one : q.Bid - one;
        }
        else if (name is "limit")
        {
            var stop = Fixed.ParsePrice(PriceText, s.Digits);
            // An empty limit starts from the stop price when one is set, otherwise from the market
            // like the price does.
            next = stop is > 0 ? stop.Value + (up ? one : -one) : up ? q.Ask + one : q.Bid - one;
        }
        else
        {
            // Empty SL or TP on a pending order anchors on the entry, the limit for stop-limit,
            // and moves ten pips. If one pip is 10 points, anchor 110000 going up gives 110100.
            // Without an anchor, OrderRules.FirstStop picks a level from bid and ask.
            var anchor = IsPending ? Fixed.ParsePrice(IsStopLimit ? StopLimitText : PriceText, s.Digits) ?? 0 : 0;
            next = anchor > 0 ? anchor + (up ? one * 10 : -one * 10) : OrderRules.FirstStop(up, q.Bid, q.Ask, s.Digits);
        }
        // Clamped at zero so stepping down never writes a negative price.
        var text = Fixed.Price(Math.Max(0, next), s.Digits);
        switch (name)
        {
            case "sl": SlText = text; break;
            case "tp": TpText = text; break;
            case "limit": StopLimitText = text; break;
            default: PriceText = text; break;
        }
    }
    /// <summary>
    /// Central recompute: validates every input, sets Problem, Warning, the button flags and the
    /// estimates.
    /// </summary>
    private void Refresh()
    {
        // A sized estimate is dropped when the link is down or the connection generation or group
        // changed, because its figures belong to the old context.
        if (_sizedEstimate is { } sized &&
            (_session.State != LinkState.Connected || sized.Generation != _session.ConnectionGeneration || sized.Group != _session.Group))
        {
            InvalidateRiskSize();
            ResultText = Loc.Get("RiskEstimateUnavailable");
        }
        var symbol = Symbol;
        if (symbol is null || !_session.Quotes.TryGetValue(symbol.Id, out var quote))
        {
            // With no quote, the market note still reports closure for a known symbol, and the
            // spread and estimate fields keep their previous text.
            MarketNote = symbol is null ? string.Empty : Loc.Market(_session.Closed(symbol.Id));
            BidText = AskText = "—";
            Problem = _session.State == LinkState.Connected ? Loc.Get("NoPrice") : Loc.Get("Invalid_Offline");
            CanBuy = CanSell = CanPlace = false;
            BuyReason = SellReason = string.Empty;
            return;
        }

        var closed = _session.Closed(symbol.Id);
        MarketNote = Loc.Market(closed);
        BidText = Fixed.Price(quote.Bid, symbol.Digits);
        AskText = Fixed.Price(quote.Ask, symbol.Digits);
        // Spread in points from the raw integer prices.
        SpreadText = Fixed.Points(quote.Ask - quote.Bid);

        var calc = _session.Calc;
        var problems = new List<string>();
        string warning = string.Empty;

        var volume = Fixed.ParseLots(VolumeText);
        var volumeOk = volume is { } v1 && OrderRules.VolumeValid(v1, symbol.MinVolume, symbol.MaxVolume, symbol.VolumeStep);
        if (!volumeOk)
        {
            problems.Add(Loc.Format("Invalid_Volume", Fixed.Lots(symbol.MinVolume), Fixed.Lots(symbol.MaxVolume), Fixed.Lots(symbol.VolumeStep)));
        }

        // Blank SL or TP parses to 0 and counts as valid; 0 means no stop.
        var sl = ParseStop(SlText, symbol.Digits, out var slOk);
        var tp = ParseStop(TpText, symbol.Digits, out var tpOk);
        if (!slOk || !tpOk)
        {
            problems.Add(Loc.Get("Invalid_Number"));
        }
        // A read-only session reports only the read-only message, not the offline one.
        var live = _session.State == LinkState.Connected;
        if (_session.ReadOnly)
        {
            problems.Add(Loc.Get("ReadOnly_Trade"));
        }
        else if (!live)
        {
            problems.Add(Loc.Get("Invalid_Offline"));
        }
        var trailing = TrailingStops.Parse(TrailingText);
        if (trailing is { } tu)
        {
            if (tu < 0)
            {
                problems.Add(Loc.Get("Invalid_Trailing"));
            }
            else if (!TrailingStops.OnGrid(tu, symbol.TickSize))
            {
                problems.Add(Loc.Format("Invalid_TrailingTick", symbol.TickSize));
            }
        }

        // Buy stops are checked against the bid and sell stops against the ask, the price each
        // side would close at.
        var stopsBuy = OrderRules.StopsValid(true, quote.Bid, sl, tp);
        var stopsSell = OrderRules.StopsValid(false, quote.Ask, sl, tp);
        // Busy or a closed market blocks sending even when no problem is listed. Problems added
        // later, such as a stale quote or a bad price, are gated separately per mode.
        var canSend = problems.Count == 0 && !Busy && closed is null;

        if (IsMarket)
        {
            var age = _session.QuoteAgeMs(symbol.Id);
            // Stale when no age is known or it exceeds StaleSeconds, at least one second: with 5,
            // anything over 5000 ms. A closed market suppresses the stale message because the
            // market note explains it.
            var stale = age is not { } ms || ms > Math.Max(1, _settings.StaleSeconds) * 1000L;
            if (stale && closed is null)
            {
                problems.Add(Loc.Get("Invalid_Stale"));
            }
            CanBuy = canSend && !stale && stopsBuy;
            CanSell = canSend && !stale && stopsSell;
            BuyReason = stopsBuy ? string.Empty : Loc.Get("Invalid_StopsBuy");
            SellReason = stopsSell ? string.Empty : Loc.Get("Invalid_StopsSell");
            CanPlace = false;
            // The side for the estimate is inferred from where the stops sit; an invalid volume
            // passes 0 so Estimate shows placeholders.
            Estimate(calc, symbol, quote, volumeOk ? volume!.Value : 0, OrderRules.MarketSideForStops(quote.Bid, quote.Ask, sl, tp), null, sl, tp, out warning);
        }
        else
        {
            var price = Fixed.ParsePrice(PriceText, symbol.Digits);
            var type = PendingType;
            var buy = OrderRules.IsBuy(type);
            bool priceOk;
            bool stopsOk;
            // Basis for the estimate: the entry price for plain pending orders, replaced below by
            // the limit price for stop-limit, or null when the limit is blank.
            long? stopLimit = price;
            if (OrderRules.IsStopLimit(type))
            {
                var limit = ParseStop(StopLimitText, symbol.Digits, out var limitOk);
                stopLimit = limit > 0 ? limit : null;
                var limitProblem = StopLimitProblem.None;
                if (price is null || !limitOk)
                {
                    problems.Add(Loc.Get("Invalid_Number"));
                }
                else
                {
                    limitProblem = OrderRules.CheckStopLimit(type, price.Value, limit, sl, tp, quote.Bid, quote.Ask);
                    if (limitProblem != StopLimitProblem.None)
                    {
                        problems.Add(StopLimitSentence(limitProblem, symbol, quote));
                    }
                }
                // A problem only with the stops still counts the prices as valid but blocks
                // through stopsOk; other stop-limit problems block both.
                priceOk = price is not null && limitOk && limitProblem is (StopLimitProblem.None or StopLimitProblem.Stops);
                stopsOk = priceOk && limitProblem == StopLimitProblem.None;
            }
            else
            {
                // The price must be positive and on the correct side of the market for the type.
                priceOk = price is > 0 && OrderRules.PendingPriceValid(type, price.Value, quote.Bid, quote.Ask);
                if (!priceOk)
                {
                    problems.Add(price is null ? Loc.Get("Invalid_Number") : Loc.Get("Invalid_Price"));
                }
                // Stops of a plain pending order are checked against its own entry price.
                stopsOk = price is { } stopGate && OrderRules.StopsValid(buy, stopGate, sl, tp);
                if (price is not null && !stopsOk)
                {
                    problems.Add(Loc.Get("Invalid_Stops"));
                }
            }
            var expiryProblem = CheckExpiry();
            if (expiryProblem.Length > 0)
            {
                problems.Add(expiryProblem);
            }
            CanBuy = CanSell = false;
            SellReason = BuyReason = string.Empty;
            CanPlace = canSend && priceOk && stopsOk && expiryProblem.Length == 0;
            Estimate(calc, symbol, quote, volumeOk ? volume!.Value : 0, buy ? Side.Buy : Side.Sell, stopLimit, sl, tp, out warning);
        }

        // Distinct keeps repeated sentences once; a bad SL and a bad limit both add
        // Invalid_Number.
        Problem = string.Join("\n", problems.Distinct());
        Warning = warning;
    }

    /// <summary>
    /// Buy-side stop problems quote the ask and sell-side ones the bid.
    /// </summary>
    public static string StopLimitSentence(StopLimitProblem problem, SymbolInfo symbol, Quote quote) => problem switch
    {
        StopLimitProblem.BuyStop => Loc.Format("Invalid_StopLimitBuyStop", Fixed.Price(quote.Ask, symbol.Digits)),
        StopLimitProblem.SellStop => Loc.Format("Invalid_StopLimitSellStop", Fixed.Price(quote.Bid, symbol.Digits)),
        StopLimitProblem.Limit => Loc.Get("Invalid_StopLimitLimit"),
        StopLimitProblem.Stops => Loc.Get("Invalid_StopsLimit"),
        _ => string.Empty,
    };

    /// <summary>
    /// Blank gives 0 with ok true; unparsable gives 0 with ok false; otherwise the parsed value.
    /// </summary>
    private static long ParseStop(string text, int digits, out bool ok)
    {
        ok = true;
        if (string.IsNullOrWhiteSpace(text))
        {
            return 0;
        }
        var value = Fixed.ParsePrice(text, digits);
        ok = value is not null;
        return value ?? 0;
    }

    /// <summary>
    /// Fills the margin, free margin after the trade, spread cost, pip value, commission and money
    /// at SL and TP, and sets warning when free margin would go negative.
    /// </summary>
    private void Estimate(TradeCalc calc, SymbolInfo symbol, Quote quote, long volume, Side side, long? pendingPrice, long sl, long tp, out string warning)
    {
        warning = string.Empty;
        var currency = " " + _session.Currency;

        if (volume <= 0)
        {
            CommissionText = PipValueText = SpreadCostText = FreeAfterText = MarginText = "—";
            TpMoneyText = SlMoneyText = string.Empty;
            return;
        }

        // Pending orders price the margin at their own price; market orders let the calculator use
        // its own price.
        var margin = pendingPrice is { } basis ? calc.Margin(symbol, side, volume, basis) : calc.Margin(symbol, side, volume);
        MarginText = margin is { } m ? Fixed.Money(m) + currency : "—";
        var extra = margin;
        // For market orders the need is the increase in account margin when a hypothetical
        // position is added, so interaction with open positions is reflected. If either account
        // total is null, the standalone margin is used.
        if (pendingPrice is null && calc.AccountMargin(_session.Positions.Values) is { } before &&
            calc.AccountMargin(_session.Positions.Values.Append(new Position { SymbolId = symbol.Id, Side = side, Volume = volume })) is { } after)
        {
            extra = after - before;
        }
        // Without metrics or a margin figure, the free-after field shows the dash.
        if (_session.Metrics is { } metrics && extra is { } need)
        {
            var free = metrics.FreeMargin / 100000000m - need;
            FreeAfterText = Fixed.Money(free) + currency;
            if (free < 0)
            {
                warning = Loc.Get("Invalid_NoMargin");
            }
        }
        else
        {
            FreeAfterText = "—";
        }

        SpreadCostText = calc.SpreadCost(symbol, volume) is { } spread ? Fixed.Money(spread) + currency : "—";
        PipValueText = calc.PipValue(symbol, volume) is { } pip ? Fixed.Money(pip) + currency : "—";
        // Entry is the pending price, or ask for a buy and bid for a sell.
        long entry = pendingPrice ?? (side == Side.Buy ? quote.Ask : quote.Bid);

        RiskSizeResp? estimate = null;
        // The server estimate is reused only when it matches this symbol, volume, generation,
        // group, stop and entry. Otherwise commission shows as unknown and the stop money comes
        // from the local calculator.
        if (_sizedEstimate is { } p && p.Symbol == symbol.Id && p.Response.Volume == volume &&
            p.Generation == _session.ConnectionGeneration && p.Group == _session.Group &&
            p.Sl == sl && p.Response.EntryPrice == entry)
        {
            estimate = p.Response;
        }
        CommissionText = estimate is null ? Loc.Get("CommissionUnknown") : Fixed.Money(estimate.OpenCommission) + currency;
        // Profit at the ticket's stop levels (PROTOCOL §17.5): what the position brings in when each of them is hit. The SL figure is the loss
        // limit and the TP figure the profit target.
        var isBuy = side == Side.Buy;
        // Points are measured from entry to the level for the side. The stop-loss figure uses the
        // server's estimated loss, negated, when one is available.
        string AtStop(long level)
        {
            var points = OrderRules.ProfitDistance(isBuy, entry, level);
            var money = level == sl && estimate is not null
                ? Fixed.Money(-estimate.EstimatedLoss, true) + currency
                : Money(calc.Profit(symbol, points, volume));
            return money + "  ·  " + Loc.Format("PointsShort", Math.Abs(points));
        }
        // A zero level means no stop, so its field is empty.
        SlMoneyText = sl == 0 ? string.Empty : AtStop(sl);
        TpMoneyText = tp == 0 ? string.Empty : AtStop(tp);
    }

    /// <summary>
    /// Parsed with two decimals; editing it invalidates any sized volume.
    /// </summary>
    [ObservableProperty] private string _riskText = "1";

    [RelayCommand]
    private async Task SizeByRiskAsync()
    {
        _riskSequence++;
        var revision = _riskSequence;
        // _sizing is cleared before VolumeText, so the volume handler doesn't bump the sequence
        // for this write.
        _sizing = false;
        _sizedFromStop = null;
        _sizedEstimate = null;
        ResultText = string.Empty;
        // Clearing the volume here means any text in VolumeText after the await was typed by the
        // user.
        VolumeText = string.Empty;
        var symbol = Symbol;
        if (symbol is null || !_session.Quotes.TryGetValue(symbol.Id, out var quote))
        {
            ResultText = Loc.Get("RiskEstimateUnavailable");
            return;
        }
        var sl = ParseStop(SlText, symbol.Digits, out var slOk);
        if (!slOk || sl == 0)
        {
            ResultText = Loc.Get("RiskNeedsStop");
            return;
        }
        // Risk must be positive and at most 10000 once scaled to two decimals.
        if (Fixed.ParseScaled(RiskText, 2) is not { } risk || risk <= 0 || risk > 10000)
        {
            ResultText = Loc.Get("Invalid_Number");
            return;
        }
        bool buy;
        long entry;
        if (IsMarket)
        {
            // Market side is inferred from the stop alone, with TP passed as 0.
            buy = OrderRules.MarketSideForStops(quote.Bid, quote.Ask, sl, 0) == Side.Buy;
            entry = buy ? quote.Ask : quote.Bid;
        }
        else
        {
            buy = OrderRules.IsBuy(PendingType);
            if (Fixed.ParsePrice(PriceText, symbol.Digits) is not { } parsedPrice ||
                !OrderRules.PendingPriceValid(PendingType, parsedPrice, quote.Bid, quote.Ask))
            {
                ResultText = Loc.Get("Invalid_Price");
                return;
            }
            entry = parsedPrice;
            if (IsStopLimit)
            {
                if (Fixed.ParsePrice(StopLimitText, symbol.Digits) is not { } parsedLimit || parsedLimit <= 0)
                {
                    ResultText = Loc.Get("Invalid_StopLimitLimit");
                    return;
                }
                // For stop-limit the limit price, not the stop trigger, becomes the entry.
                entry = parsedLimit;
            }
        }
        // Same stop reference as Refresh: bid for market buys, ask for market sells, the entry for
        // pending orders.
        var reference = IsMarket ? buy ? quote.Bid : quote.Ask : entry;
        if (!OrderRules.StopsValid(buy, reference, sl, 0))
        {
            ResultText = Loc.Get("Invalid_Stops");
            return;
        }
        // Snapshot compared after the await to detect edits made while the request ran.
        var inputs = (SymbolName, ExecutionIndex, PendingIndex, PriceText, StopLimitText, SlText, RiskText);
        _sizing = true;
        // Market requests send 0 as the entry price.
        var estimate = await _session.RiskSizeAsync(new RiskSizeReq
        {
            SymbolId = symbol.Id,
            Side = buy ? Side.Buy : Side.Sell,
            EntryPrice = IsMarket ? 0 : entry,
            StopLoss = sl,
            RiskBps = (uint)risk,
        });
        // A newer request or an invalidation happened meanwhile and owns the state.
        if (revision != _riskSequence)
        {
            return;
        }
        _sizing = false;
        if (inputs != (SymbolName, ExecutionIndex, PendingIndex, PriceText, StopLimitText, SlText, RiskText) || VolumeText.Length > 0)
        {
            return;
        }
        if (estimate.Error.Length == 0 && estimate.Volume > 0)
        {
            // VolumeText is written before _sizedFromStop, so the volume handler's mismatch check
            // is skipped, and its Refresh already sees the stored estimate.
            _sizedEstimate = (symbol.Id, sl, _session.ConnectionGeneration, _session.Group, estimate);
            VolumeText = Fixed.Lots(estimate.Volume);
            _sizedFromStop = SlText;
            ResultText = Loc.Format("RiskEstimateResult", Fixed.Money(estimate.EstimatedLoss), _session.Currency);
            return;
        }
        // Keep the distinct protocol reason; empty responses and unknown shapes are generic.
        ResultText = Loc.Get(estimate.Error switch
        {
            "risk_too_small" => "RiskTooSmall",
            "invalid_stops" => "Invalid_Stops",
            _ => "RiskEstimateUnavailable",
        });
    }

    /// <summary>
    /// Signed money with currency; empty when there is no figure.
    /// </summary>
    private string Money(decimal? value) => value is { } v ? Fixed.Money(v, true) + " " + _session.Currency : string.Empty;

    [RelayCommand]
    private Task BuyAsync() => SendAsync(OrderType.Market, Side.Buy);
    [RelayCommand]
    private Task SellAsync() => SendAsync(OrderType.Market, Side.Sell);
    /// <summary>
    /// Side follows from the pending type.
    /// </summary>
    [RelayCommand]
    private Task PlaceAsync() => SendAsync(PendingType, OrderRules.SideOf(PendingType));

    /// <summary>
    /// Refresh runs first so the gate uses the latest quote and state rather than flags computed
    /// earlier. Volume and price then parse, because the flags require them to be valid.
    /// </summary>
    private async Task SendAsync(OrderType type, Side side)
    {
        if (Busy || Symbol is not { } symbol)
        {
            return;
        }
        Refresh();
        if (!(type == OrderType.Market ? side == Side.Buy ? CanBuy : CanSell : CanPlace))
        {
            return;
        }
        var volume = Fixed.ParseLots(VolumeText)!.Value;
        var price = type == OrderType.Market ? 0 : Fixed.ParsePrice(PriceText, symbol.Digits) ?? 0;
        var sl = ParseStop(SlText, symbol.Digits, out _);
        var tp = ParseStop(TpText, symbol.Digits, out _);
        var extras = Extras(type, symbol);
        // One id per user submission.
        var clientOrderId = Ids.New();
        // Setting Busy triggers Refresh, which disables every button until the finally block
        // clears it.
        Busy = true;
        ResultText = Loc.Get("Sending");
        ResultOk = true;
        try
        {
            var outcome = await _session.PlaceOrderAsync(clientOrderId, symbol.Id, type, side, volume, price, sl, tp, extras);
            ResultOk = outcome.Accepted;
            // Kept only while the dealer verdict is outstanding; RefreshDealer follows it.
            _dealerKey = outcome.AwaitingDealer ? clientOrderId : null;
            // Shows the awaiting-dealer price, or on acceptance the fill price ("Done" when 0)
            // with the round trip, or else the failure reason.
            ResultText = outcome.AwaitingDealer ? Loc.Format("AwaitingDealerAt", Fixed.Price(outcome.Price, symbol.Digits))
                : outcome.Accepted ? (outcome.Price != 0 ? Loc.Format("DoneAt", Fixed.Price(outcome.Price, symbol.Digits)) : Loc.Get("Done")) + $"  ·  {outcome.RoundTripMs} ms"
                : Loc.OrderFailure(outcome.Reason);
            if (!outcome.Accepted)
            {
                BelraTor.Trader.Windows.Services.TradeSounds.Play(BelraTor.Trader.Windows.Services.TradeSounds.Sound.Rejected);
            }
            // Only a pending order plays the placed sound here.
            else if (type != OrderType.Market)
            {
                BelraTor.Trader.Windows.Services.TradeSounds.Play(BelraTor.Trader.Windows.Services.TradeSounds.Sound.Placed);
            }
            LastOutcome = outcome;
        }
        finally
        {
            Busy = false;
        }
    }

    /// <summary>
    /// Returns null for a plain GTC order with no stop-limit or trailing; market orders are always
    /// sent as GTC.
    /// </summary>
    private OrderExtras? Extras(OrderType type, SymbolInfo symbol)
    {
        var stopLimit = OrderRules.IsStopLimit(type) ? Fixed.ParsePrice(StopLimitText, symbol.Digits) ?? 0 : 0;
        var exp = type == OrderType.Market ? OrderExpiration.Gtc : Expiration;
        var expiration = OrderExpiry.Sent(exp, GtdUs ?? 0);
        var trailing = TrailingStops.Parse(TrailingText) is { } v && v > 0 ? v : 0;
        return stopLimit == 0 && exp == OrderExpiration.Gtc && trailing == 0
            ? null : new OrderExtras(stopLimit, exp, expiration, trailing);
    }

    /// <summary>Outcome of the last submission.</summary>
    public OrderOutcome? LastOutcome { get; private set; }

    /// <summary>Tracks an outstanding dealer verdict; the host calls this on every exchange event so the ticket shows the outcome.</summary>
    public void RefreshDealer()
    {
        // While the record is pending only the text updates. Once it is final, ResultOk reflects
        // whether the status is "filled" and tracking stops.
        if (_dealerKey is not { } key || !_session.Dealer.TryGet(key, out var record))
        {
            return;
        }
        ResultText = AppHost.DealerText(_session, record);
        if (!record.IsPending)
        {
            ResultOk = record.Status == "filled";
            _dealerKey = null;
        }
    }
    /// <summary>
    /// Client order id of the order awaiting a dealer verdict, or null.
    /// </summary>
    private string? _dealerKey;

    /// <summary>
    /// The limit is the sizing entry for stop-limit orders, so a sized volume no longer applies.
    /// </summary>
    partial void OnStopLimitTextChanged(string value)
    {
        InvalidateRiskSize();
        Refresh();
    }

    partial void OnTrailingTextChanged(string value) => Refresh();

    partial void OnExpirationIndexChanged(int value)
    {
        OnPropertyChanged(nameof(IsGtd));
        // Choosing GTD with no date seeds the next whole hour at least one hour ahead by the local
        // clock: at 14:20 it adds an hour to get 15:20, truncates to 15:00 and adds an hour for
        // 16:00.
        if (value == 2 && ExpiryDate is null)
        {
            var next = DateTime.Now.AddHours(1);
            next = new DateTime(next.Year, next.Month, next.Day, next.Hour, 0, 0).AddHours(1);
            ExpiryDate = next.Date;
            ExpiryTimeText = next.ToString("HH:mm", CultureInfo.InvariantCulture);
        }
        Refresh();
    }

    partial void OnExpiryDateChanged(DateTime? value) => Refresh();

    partial void OnExpiryTimeTextChanged(string value) => Refresh();

    /// <summary>
    /// Prices and stops belong to the old symbol's scale, so they are cleared with sizing and the
    /// result.
    /// </summary>
    partial void OnSymbolNameChanged(string value)
    {
        InvalidateRiskSize();
        PriceText = string.Empty;
        StopLimitText = string.Empty;
        SlText = string.Empty;
        TpText = string.Empty;
        ResultText = string.Empty;
        OnPropertyChanged(nameof(Title));
        Refresh();
    }

    partial void OnExecutionIndexChanged(int value)
    {
        InvalidateRiskSize();
        OnPropertyChanged(nameof(IsMarket));
        OnPropertyChanged(nameof(IsPending));
        OnPropertyChanged(nameof(IsStopLimit));
        OnPropertyChanged(nameof(PriceLabel));
        // Switching to pending with an empty price prefills the ask for buy types and the bid for
        // sell types.
        if (value == 1 && PriceText.Length == 0 && Symbol is { } s && _session.Quotes.TryGetValue(s.Id, out var q))
        {
            PriceText = Fixed.Price(OrderRules.IsBuy(PendingType) ? q.Ask : q.Bid, s.Digits);
        }
        Refresh();
    }

    partial void OnPendingIndexChanged(int value)
    {
        InvalidateRiskSize();
        OnPropertyChanged(nameof(IsStopLimit));
        OnPropertyChanged(nameof(PriceLabel));
        Refresh();
    }

    partial void OnVolumeTextChanged(string value)
    {
        // A volume edit during sizing cancels the request.
        if (_sizing)
        {
            _riskSequence++;
            _sizing = false;
        }
        // A volume different from the sized one drops the estimate and result but keeps the typed
        // volume.
        if (_sizedFromStop is not null && _sizedEstimate is { } sized && Fixed.ParseLots(value) != sized.Response.Volume)
        {
            _sizedFromStop = null;
            _sizedEstimate = null;
            ResultText = string.Empty;
        }
        Refresh();
    }

    partial void OnPriceTextChanged(string value)
    {
        InvalidateRiskSize();
        Refresh();
    }

    partial void OnSlTextChanged(string value)
    {
        // Sizing runs again when the volume was sized from a different stop or a request is in
        // flight; the task isn't awaited.
        if ((_sizedFromStop is not null && _sizedFromStop != value) || _sizing)
        {
            _sizedFromStop = null;
            _ = SizeByRiskAsync();
        }
        Refresh();
    }

    partial void OnTpTextChanged(string value) => Refresh();

    partial void OnMarketNoteChanged(string value) => OnPropertyChanged(nameof(MarketClosed));

    partial void OnBusyChanged(bool value) => Refresh();

    /// <summary>
    /// Only invalidates; sizing with the new risk requires running the command again.
    /// </summary>
    partial void OnRiskTextChanged(string value) => InvalidateRiskSize();
}
