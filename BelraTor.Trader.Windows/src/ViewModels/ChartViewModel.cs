/*
 * Holds one chart window's state and actions. It loads bar history for the layout's symbol and
 * timeframe from the trading session and keeps it current from quotes, minute refreshes and
 * history-change notices. It computes the indicator stack over those bars, including extra
 * timeframes that signature indicators ask for. Each async fetch captures the load generation and
 * the session's connection generation and drops its result if either has moved on. Drawings live
 * in the settings under the symbol, with per-symbol undo and redo stacks. Trading actions check
 * volume, market state and quote age, confirm unless one-click trading is on, and hold
 * OneClickBusy while sending.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Indicators;
using BelraTor.Trader.Windows.Chart;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;
using BelraTor.Trader.Windows.Views;
using Charts = BelraTor.Trader.Core.Charts;

namespace BelraTor.Trader.Windows.ViewModels;

/// <summary>
/// One chart window: a symbol, a series, an indicator stack, the drawings on it, and the trading actions
/// taken from it.
/// </summary>
public sealed partial class ChartViewModel : ObservableObject
{
    readonly TradingSession _session;
    readonly AppSettings _settings;
    /// <summary>
    /// Incremented by every LoadAsync and LoadBars; a fetch that captured an older value knows a
    /// newer load replaced it and discards its bars.
    /// </summary>
    int _loadGeneration;
    /// <summary>
    /// The server|symbol|timeframe key of the bars Series holds, set only after a non-empty load,
    /// so LoadAsync can tell whether it only needs to fill the gap up to now.
    /// </summary>
    string? _seriesSource;
    /// <summary>
    /// Cleared once a history request returns no bars older than what is loaded, which stops
    /// NearOldestBar from asking again.
    /// </summary>
    bool _hasOlder = true;

    /// <summary>
    /// How many bars RefreshRecentAsync re-reads, converted through Timeframe.SourceCount like
    /// every other request.
    /// </summary>
    public const int RecentBars = 3;

    /// <summary>
    /// Builds an empty series for the layout's timeframe and repairs the saved view before it is
    /// used. A stored spacing outside 0 to 1000 becomes DefaultSpacing, and the result is then
    /// clamped to MinSpacing..MaxSpacing: 0 becomes 8, 2000 becomes 8, and 100 becomes 64.
    /// </summary>
    public ChartViewModel(TradingSession session, AppSettings settings, ChartLayout layout)
    {
        _session = session;
        _settings = settings;
        Layout = layout;
        Timeframe = Charts.Timeframe.Parse(layout.Timeframe);
        Series = new BarSeries(Timeframe);
        OneClickVolume = Fixed.Lots(settings.DefaultVolume);
        layout.View ??= new ChartView();
        layout.View.Colors ??= new ChartColorSet();
        layout.View.BarSpacing = Math.Clamp(layout.View.BarSpacing is > 0 and < 1000 ? layout.View.BarSpacing : DefaultSpacing, MinSpacing, MaxSpacing);
        AutoScroll = layout.View.AutoScroll;
    }

    public ChartLayout Layout { get; }
    public BarSeries Series { get; private set; }
    public Timeframe Timeframe { get; private set; }
    /// <summary>
    /// Looked up by name on every read, so it becomes null as soon as no symbol in the session
    /// carries the layout's name; most methods return early in that case.
    /// </summary>
    public SymbolInfo? Symbol => _session.Symbols.Values.FirstOrDefault(s => s.Name == Layout.Symbol);
    public string Title => $"{Layout.Symbol}, {Timeframe.Name}";
    public ChartStyle Style => Layout.Style;
    public bool IsCandles => Style == ChartStyle.Candles;
    public bool IsBars => Style == ChartStyle.Bars;
    public bool IsLine => Style == ChartStyle.Line;
    public bool IsHeikinAshi => Style == ChartStyle.HeikinAshi;
    public bool IsArea => Style == ChartStyle.Area;
    public List<IndicatorSpec> Indicators => Layout.Indicators;
    public TradingSession Session => _session;
    public AppSettings Settings => _settings;
    /// <summary>
    /// Creates and stores an empty list on first read so callers can add to it directly; the list
    /// sits in the settings under the symbol name, not under this window.
    /// </summary>
    public List<DrawingObject> Drawings
    {
        get
        {
            if (!_settings.Drawings.TryGetValue(Layout.Symbol, out var list))
                _settings.Drawings[Layout.Symbol] = list = new List<DrawingObject>();
            return list;
        }
    }

    /// <summary>
    /// Keyed by reference so two equal specs still get separate instances; Key records the id,
    /// parameters and algo revision that built the instance, and any difference rebuilds it.
    /// </summary>
    readonly Dictionary<IndicatorSpec, (string Key, IndicatorInstance Instance)> _instances = new(ReferenceEqualityComparer.Instance);
    /// <summary>
    /// One run per algo indicator spec, created lazily in ComputedIndicators and disposed when its
    /// spec leaves the list or DisposeAlgos is called.
    /// </summary>
    readonly Dictionary<IndicatorSpec, BelraTor.Trader.Windows.Algo.AlgoIndicatorRun> _algoRuns
        = new(ReferenceEqualityComparer.Instance);

    public BelraTor.Trader.Windows.Algo.AlgoIndicatorRun? AlgoRun(IndicatorSpec spec)
        => _algoRuns.GetValueOrDefault(spec);

    /// <summary>
    /// Starts each disposal without awaiting it and empties the map at once, so the next
    /// ComputedIndicators creates fresh runs.
    /// </summary>
    public void DisposeAlgos()
    {
        foreach (var run in _algoRuns.Values)
            _ = run.DisposeAsync().AsTask();
        _algoRuns.Clear();
    }
    /// <summary>
    /// Bar data handed to indicators and previews, synced from Series on each request with 5 digits
    /// when the symbol is unknown.
    /// </summary>
    readonly BarDataMirror _mirror = new();

    public int DataIndex { get; set; } = -1;

    public HeikinAshi HeikinAshi { get; } = new();
    /// <summary>
    /// Width of the plot area used by Zoom and MinOffset; 800 until the view reports a real width
    /// through ZoomAt or directly.
    /// </summary>
    public double PlotWidth { get; set; } = 800;
    /// <summary>
    /// Set by the Offset setter whenever the view is more than one bar away from the live end in
    /// either direction.
    /// </summary>
    [ObservableProperty] bool scrolledAway;

    [ObservableProperty]
    bool isLoading;
    [ObservableProperty]
    bool isEmpty = true;
    [ObservableProperty] bool isActive;
    [ObservableProperty]
    bool autoScroll = true;
    [ObservableProperty] string oneClickVolume;
    [ObservableProperty] string oneClickBid = "—";
    [ObservableProperty] string oneClickAsk = "—";
    [ObservableProperty] string oneClickSpread = string.Empty;
    [ObservableProperty]
    bool oneClickBusy;
    [ObservableProperty]
    string marketNote = string.Empty;

    /// <summary>
    /// Writes the choice back to the layout's view so it is saved. Turning it on drops any positive
    /// offset (scrolled into history) to 0, but keeps a negative one that has moved the last bar
    /// left into the plot.
    /// </summary>
    partial void OnAutoScrollChanged(bool value)
    {
        View.AutoScroll = value;
        if (value)
        {
            Offset = Math.Min(Offset, 0);
            Invalidate();
        }
    }

    /// <summary>
    /// ShowWaiting reads both IsLoading and IsEmpty, so each of their change hooks raises it.
    /// </summary>
    partial void OnIsLoadingChanged(bool value) => OnPropertyChanged(nameof(ShowWaiting));

    partial void OnIsEmptyChanged(bool value) => OnPropertyChanged(nameof(ShowWaiting));

    partial void OnOneClickBusyChanged(bool value) => RaiseTradeState();

    /// <summary>
    /// A non-empty note means trading is closed, so the open flag, the trade buttons' state and the
    /// picture all change with it.
    /// </summary>
    partial void OnMarketNoteChanged(string value)
    {
        OnPropertyChanged(nameof(MarketOpen));
        RaiseTradeState();
        Invalidate();
    }

    /// <summary>
    /// The market counts as open exactly when OnMarket found no closure to describe.
    /// </summary>
    public bool MarketOpen => MarketNote.Length == 0;

    /// <summary>
    /// Buttons need all four: no send in flight, market open, link online and a session that may
    /// trade.
    /// </summary>
    public bool OneClickEnabled => !OneClickBusy && MarketOpen && _session.State == LinkState.Online && !_session.ReadOnly;
    public string SellTip => TradeBlockedReason.Length > 0 ? TradeBlockedReason : Loc.Get("SellByMarket");
    public string BuyTip => TradeBlockedReason.Length > 0 ? TradeBlockedReason : Loc.Get("BuyByMarket");

    /// <summary>
    /// The first blocking cause wins, in this order: read-only session, no link, closed market, a
    /// send in flight. Empty means trading is allowed, and the tips then show the plain action
    /// text.
    /// </summary>
    public string TradeBlockedReason
    {
        get
        {
            if (_session.ReadOnly)
                return Loc.Get("ReadOnly_Trade");
            if (_session.State != LinkState.Online)
                return Loc.Get("Trade_NoLink");
            if (!MarketOpen)
                return MarketNote;
            return OneClickBusy ? Loc.Get("Sending") : string.Empty;
        }
    }

    /// <summary>
    /// The session state read here does not notify through this class, so this is the hook that
    /// refreshes the trade properties when the link changes.
    /// </summary>
    public void OnLink() => RaiseTradeState();
    /// <summary>
    /// Every property derived from link, market or busy state is raised together so the buttons and
    /// tips never disagree.
    /// </summary>
    void RaiseTradeState()
    {
        OnPropertyChanged(nameof(OneClickEnabled));
        OnPropertyChanged(nameof(TradeBlockedReason));
        OnPropertyChanged(nameof(SellTip));
        OnPropertyChanged(nameof(BuyTip));
    }

    /// <summary>
    /// Asks the session whether the chart's symbol is closed and turns the answer into the note;
    /// without a known symbol the note is empty and the market counts as open.
    /// </summary>
    public void OnMarket() => MarketNote = Symbol is { } symbol ? Loc.Market(_session.Closed(symbol.Id)) : string.Empty;

    public bool OneClickVisible => _settings.ShowQuickTrade;
    public bool OneClickArmed => _settings.OneClickTrading;
    /// <summary>
    /// The waiting placeholder shows only when there are no bars and no load is running, so an
    /// empty reply or an offline chart shows it and a fetch in progress does not.
    /// </summary>
    public bool ShowWaiting => IsEmpty && !IsLoading;

    public bool QuickInHeader => _settings.ShowQuickTrade && !_settings.QuickTradeFloating;
    public bool QuickFloating => _settings.ShowQuickTrade && _settings.QuickTradeFloating;
    public Thickness QuickMargin => new(_settings.QuickTradeLeft, _settings.QuickTradeTop, 0, 0);
    /// <summary>A floating panel in the corner would cover the symbol label.</summary>
    public bool QuickCoversTitle => QuickFloating && _settings.QuickTradeTop < 50 && _settings.QuickTradeLeft < 300;

    /// <summary>
    /// These properties read the settings directly, so after a settings change the caller must call
    /// this for the view to pick it up.
    /// </summary>
    public void RefreshOneClick()
    {
        OnPropertyChanged(nameof(OneClickVisible));
        OnPropertyChanged(nameof(OneClickArmed));
        OnPropertyChanged(nameof(QuickInHeader));
        OnPropertyChanged(nameof(QuickFloating));
        OnPropertyChanged(nameof(QuickMargin));
        OnPropertyChanged(nameof(QuickCoversTitle));
    }

    /// <summary>
    /// Moving or docking the quick panel changes both the bound properties and the chart area it
    /// covers, so it raises and redraws.
    /// </summary>
    public void QuickPlaceChanged()
    {
        RefreshOneClick();
        Invalidate();
    }

    /// <summary>
    /// Steps the volume one VolumeStep up for "up" and down for any other text. Unparseable text
    /// falls back to the default volume, a zero step still moves by one unit, and ClampVolume keeps
    /// the result within the symbol's limits, so stepping down at the minimum stays there.
    /// </summary>
    [RelayCommand]
    void StepOneClickVolume(string direction)
    {
        if (Symbol is not { } symbol)
            return;
        var volume = Fixed.ParseLots(OneClickVolume) ?? _settings.DefaultVolume;
        var step = Math.Max(1L, symbol.VolumeStep);
        OneClickVolume = Fixed.Lots(OrderRules.ClampVolume(volume + (direction == "up" ? step : -step), symbol.MinVolume, symbol.MaxVolume, symbol.VolumeStep));
    }

    public long RenderCount { get; set; }

    /// <summary>
    /// The view subscribes here and redraws; every change that alters the picture ends with
    /// Invalidate.
    /// </summary>
    public event Action? Invalidated;
    public void Invalidate() => Invalidated?.Invoke();

    /// <summary>
    /// Loads or refreshes the bars. Offline or without a symbol it only settles the flags; when the
    /// series already holds this server, symbol and timeframe it only fills the gap; otherwise it
    /// fetches a first page and replaces the series.
    /// </summary>
    public async Task LoadAsync()
    {
        // Captured before any await so a later SetSymbol, SetTimeframe or LoadBars makes this
        // call's result stale.
        var generation = ++_loadGeneration;
        var connection = _session.ConnectionGeneration;
        var symbol = Symbol;
        // Market state and extra frames are refreshed on every load, even when no bars are
        // fetched.
        OnMarket();
        EnsureFrames();
        // Bars are dropped only when the link is up but the symbol has vanished from the session;
        // while offline the old bars stay on screen.
        if (symbol is null || _session.State != LinkState.Online)
        {
            IsLoading = false;
            if (symbol is null && _session.State == LinkState.Online && Series.Count > 0)
            {
                Series = new BarSeries(Timeframe);
                Offset = 0;
            }
            IsEmpty = Series.Count == 0;
            Invalidate();
            return;
        }
        var source = $"{_session.Server?.Url}|{symbol.Name}|{Timeframe.Name}";
        // Same source and bars present: only the bars since the last one are requested.
        if (Series.Count > 0 && _seriesSource == source)
        {
            IsLoading = false;
            await FillGapAsync();
            return;
        }
        IsLoading = true;
        var count = Timeframe.SourceCount(FirstPage);
        var loaded = await _session.HistoryAsync(symbol.Id, Timeframe.SourceSeconds, count);
        // The reply is thrown away if another load started, the connection was replaced, or the
        // link dropped while waiting.
        if (generation != _loadGeneration || connection != _session.ConnectionGeneration || _session.State != LinkState.Online)
            return;
        IsLoading = false;
        // An empty reply keeps bars already loaded, and it marks the history as having nothing
        // older.
        if (loaded.Count > 0 || Series.Count == 0)
        {
            _hasOlder = loaded.Count > 0;
            _oldestSourceSec = loaded.Count > 0 ? loaded.Min(b => b.TimeSec) : 0;
            Series.Load(loaded);
            // The source is recorded only when bars arrived, so the next LoadAsync repeats a full
            // fetch instead of a gap fill.
            _seriesSource = loaded.Count > 0 ? source : null;
            // Keeps the scroll position valid for the possibly shorter series.
            Offset = Math.Min(Offset, MaxOffset);
        }
        IsEmpty = Series.Count == 0;
        UpdateOneClickPrices();
        Invalidate();
    }

    /// <summary>
    /// Running tallies of bars replaced and added on the main series by merges and corrections;
    /// KitchenRefreshes counts the RefreshRecentAsync calls that reached the merge.
    /// </summary>
    public int KitchenBarsReplaced { get; private set; }
    public int KitchenBarsAdded { get; private set; }
    public int KitchenRefreshes { get; private set; }
    /// <summary>
    /// Requests the bars between the last loaded bar and now, plus three of overlap. With 60-second
    /// bars and a last bar 600 seconds old that is 10 + 3 = 13 bars; a clock behind the last bar
    /// still asks for 3.
    /// </summary>
    public async Task FillGapAsync()
    {
        var symbol = Symbol;
        if (symbol is null || _session.State != LinkState.Online || Series.Count == 0)
            return;
        // The series is captured before the await so MergeKitchenBars can ignore the reply if the
        // chart switched series meanwhile.
        var series = Series;
        var last = series[^1].Time;
        var connection = _session.ConnectionGeneration;
        var missing = Math.Max(0, (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - last) / Timeframe.Seconds) + 3;
        // A gap longer than a first page is reloaded in full; clearing the source makes LoadAsync
        // take the full-fetch path instead of returning here again.
        if (missing > FirstPage)
        {
            _seriesSource = null;
            await LoadAsync();
            return;
        }
        var bars = await _session.HistoryAsync(symbol.Id, Timeframe.SourceSeconds, Timeframe.SourceCount((int)missing));
        if (connection != _session.ConnectionGeneration || _session.State != LinkState.Online)
            return;
        MergeKitchenBars(series, bars);
    }

    /// <summary>
    /// Re-reads the last few bars so a bar that changed on the server after the ticks were applied
    /// gets the server's values.
    /// </summary>
    public async Task RefreshRecentAsync()
    {
        var symbol = Symbol;
        if (symbol is null || _session.State != LinkState.Online || Series.Count == 0)
            return;
        var series = Series;
        var connection = _session.ConnectionGeneration;
        var bars = await _session.HistoryAsync(symbol.Id, Timeframe.SourceSeconds, Timeframe.SourceCount(RecentBars), 0, false);
        if (connection != _session.ConnectionGeneration || _session.State != LinkState.Online)
            return;
        KitchenRefreshes++;
        MergeKitchenBars(series, bars);
    }

    /// <summary>
    /// Lets only one correction run at a time, so two notices never merge into the same series
    /// concurrently.
    /// </summary>
    readonly SemaphoreSlim _historyCorrections = new(1, 1);
    /// <summary>
    /// Corrections set aside for later, one per series and open flag, with the range, the due time
    /// in server seconds and the generations they were taken under.
    /// </summary>
    readonly Dictionary<(BarSeries series, bool open), (HistoryChanged change, long dueSec, int generation, int connection)> _deferred = [];

    /// <summary>
    /// The public form corrects every loaded series; the private overload can limit it to one.
    /// </summary>
    public Task RefreshCorrectionAsync(HistoryChanged change) => RefreshCorrectionAsync(change, only: null);

    /// <summary>Applies the corrections that were set aside, once their due time has passed.</summary>
    public void RetryCorrectionsIfDue()
    {
        // Frames are brought up to date first, so a retry targets series that still exist.
        EnsureFrames();
        if (_deferred.Count == 0)
            return;
        var now = _session.ServerNowUs / 1_000_000;
        // Iterates over a copy because entries are removed inside the loop.
        foreach (var entry in _deferred.ToArray())
        {
            // Entries from an earlier load or connection are dropped, because their series no
            // longer matches what is on screen.
            if (entry.Value.generation != _loadGeneration || entry.Value.connection != _session.ConnectionGeneration)
            {
                _deferred.Remove(entry.Key);
                continue;
            }
            if (now < entry.Value.dueSec)
                continue;
            _deferred.Remove(entry.Key);
            // Retried only on the series it was deferred for, without awaiting.
            _ = RefreshCorrectionAsync(entry.Value.change, entry.Key.series);
        }
    }

    /// <summary>
    /// Applies a history-change notice to the main series and each loaded live frame. Notices for
    /// another symbol are ignored, and generation, connection and frame source are captured before
    /// waiting so a change during the wait can be detected.
    /// </summary>
    async Task RefreshCorrectionAsync(HistoryChanged change, BarSeries? only)
    {
        var symbol = Symbol;
        var server = _session.Server;
        if (symbol?.Id != change.SymbolId || server is null || _session.State != LinkState.Online)
            return;
        var generation = _loadGeneration;
        var connection = _session.ConnectionGeneration;
        var frameKey = _framesFor;
        await _historyCorrections.WaitAsync();
        try
        {
            // The main series comes first, followed by frames that have bars and were not loaded
            // from an archive; Distinct keeps a series from being corrected twice.
            var toFix = _frames.Values.Where(f => f.Series.Count > 0 && !f.FromArchive).Select(f => f.Series)
                .Prepend(Series).Distinct().ToList();
            foreach (var series in toFix)
            {
                if (only is not null && !ReferenceEquals(only, series))
                    continue;
                var main = ReferenceEquals(series, Series);
                // stillCurrent lets the correction stop mid-way if the chart moved on; frames
                // additionally require the frame source to be unchanged.
                var (replaced, added) = await HistoryCorrection.ApplyAsync(series, change, _session.ServerNowUs / 1_000_000,
                    stillCurrent: () => generation == _loadGeneration
                        && connection == _session.ConnectionGeneration
                        && ReferenceEquals(server, _session.Server)
                        && Symbol?.Id == change.SymbolId
                        && _session.State == LinkState.Online
                        && (main || frameKey == _framesFor),
                    read: (count, end) => _session.HistoryPageAsync(change.SymbolId, change.TimeframeSec, count, end, false),
                    defer: (from, to, due, open) =>
                    {
                        // A range that cannot be fixed yet is stored for RetryCorrectionsIfDue.
                        var key = (series, open);
                        // Widens an entry from the same load and connection instead of replacing
                        // it: waiting 100 to 200 due at 50, plus 150 to 300 due at 70, becomes 100
                        // to 300 due at 50.
                        if (_deferred.TryGetValue(key, out var waiting) && waiting.generation == generation && waiting.connection == connection)
                        {
                            from = Math.Min(from, waiting.change.FromSec);
                            to = Math.Max(to, waiting.change.ToSec);
                            due = Math.Min(due, waiting.dueSec);
                        }
                        _deferred[key] = (new HistoryChanged { SymbolId = change.SymbolId, TimeframeSec = change.TimeframeSec, FromSec = from, ToSec = to }, due, generation, connection);
                    });
                // The tallies and the empty flag describe the main series only; frame corrections
                // still trigger a redraw.
                if (main)
                {
                    KitchenBarsReplaced += replaced;
                    KitchenBarsAdded += added;
                    if (added > 0)
                        IsEmpty = false;
                }
                if (replaced + added > 0)
                    Invalidate();
            }
        }
        finally { _historyCorrections.Release(); }
    }

    /// <summary>
    /// Merges fetched bars only into the series that is still current, so a reply that arrives
    /// after a symbol or timeframe switch is dropped.
    /// </summary>
    public void MergeKitchenBars(BarSeries series, IReadOnlyList<Bar> bars)
    {
        if (!ReferenceEquals(series, Series) || bars.Count == 0)
            return;
        var (replaced, added) = series.Merge(bars);
        KitchenBarsReplaced += replaced;
        KitchenBarsAdded += added;
        if (replaced + added > 0)
            Invalidate();
    }
    /// <summary>
    /// Replaces the bars directly and bumps the generation so any fetch still in flight discards
    /// its result; the source key is left as it was.
    /// </summary>
    public void LoadBars(IEnumerable<Bar> bars)
    {
        _loadGeneration++;
        IsLoading = false;
        Series.Load(bars);
        IsEmpty = Series.Count == 0;
        Invalidate();
    }

    /// <summary>
    /// Minute of the last quote seen for this symbol, 0 until the first one arrives.
    /// </summary>
    long _quoteMinute;

    /// <summary>
    /// Waits 1.5 seconds before re-reading recent bars, then lets EnsureFrames start reloads for
    /// frames whose period rolled over.
    /// </summary>
    async Task RefreshSoonAsync()
    {
        await Task.Delay(1500);
        await RefreshRecentAsync();
        EnsureFrames();
    }
    /// <summary>
    /// Adds each of this symbol's quotes as a tick at the bid, with the timestamp converted from
    /// microseconds to seconds. The first new minute only records itself; each later one schedules
    /// a refresh.
    /// </summary>
    public void OnQuotes(IReadOnlyList<Quote> quotes)
    {
        var symbol = Symbol;
        if (symbol is null)
            return;
        var touched = false;
        foreach (var q in quotes)
        {
            if (q.SymbolId != symbol.Id)
                continue;
            Series.AddTick(q.Bid, q.TsUs / 1_000_000);
            var minute = q.TsUs / 60_000_000;
            if (minute != _quoteMinute)
            {
                var first = _quoteMinute == 0;
                _quoteMinute = minute;
                if (!first)
                    _ = RefreshSoonAsync();
            }
            if (IsEmpty && Series.Count > 0)
                IsEmpty = false;
            UpdateOneClickPrices();
            touched = true;
        }
        // Besides own ticks, a redraw is needed when the chart shows position tools and a quote in
        // the batch can reprice them, for example a conversion rate.
        if (touched || Drawings.Any(d => d.Kind is DrawingKind.BuyPosition or DrawingKind.SellPosition)
            && quotes.Any(q => _session.Symbols.TryGetValue(q.SymbolId, out var quoted)
                && TradeCalc.CanReprice(quoted, symbol, _session.Currency)))
            Invalidate();
    }

    /// <summary>
    /// Leaves the previous prices in place when there is no quote for the symbol.
    /// </summary>
    void UpdateOneClickPrices()
    {
        var symbol = Symbol;
        if (symbol is not null && _session.Quotes.TryGetValue(symbol.Id, out var q))
        {
            OneClickBid = Fixed.Price(q.Bid, symbol.Digits);
            OneClickAsk = Fixed.Price(q.Ask, symbol.Digits);
            OneClickSpread = Fixed.Points(q.Ask - q.Bid);
        }
    }

    public BarData PreviewBars() => _mirror.Sync(Series, Symbol?.Digits ?? 5);

    /// <summary>
    /// Brings every indicator in the layout up to date on the current bars and returns them in
    /// layout order. Algo indicators are skipped until their run has produced a definition, and
    /// adding the run's revision to the cache key rebuilds the instance whenever the script's
    /// definition changes.
    /// </summary>
    public IReadOnlyList<(IndicatorSpec Spec, IndicatorInstance Instance)> ComputedIndicators()
    {
        var data = _mirror.Sync(Series, Symbol?.Digits ?? 5);
        var result = new List<(IndicatorSpec, IndicatorInstance)>(Indicators.Count);
        foreach (var spec in Indicators)
        {
            IndicatorDef? def;
            string extra = string.Empty;
            if (spec.IsAlgo)
            {
                if (!_algoRuns.TryGetValue(spec, out var run))
                    _algoRuns[spec] = run = new(this, spec.Id);
                run.Push(spec.Params);
                def = run.Revision > 0 ? run.Def : null;
                extra = $"|{run.Revision}";
            }
            else def = spec.Def;
            if (def is null)
                continue;
            // Any parameter change makes a different key, so the cached instance is replaced
            // instead of being fed new settings.
            var key = $"{spec.Id}|{string.Join(",", spec.Params)}{extra}";
            if (!_instances.TryGetValue(spec, out var hit) || hit.Key != key)
            {
                hit = (key, new IndicatorInstance(def, spec.Params));
                _instances[spec] = hit;
            }
            hit.Instance.Update(data);
            result.Add((spec, hit.Instance));
        }
        // Instances and runs of specs that left the layout are dropped here; runs are disposed
        // without waiting.
        foreach (var spec in _instances.Keys.Where(k => !Indicators.Contains(k)).ToList())
            _instances.Remove(spec);
        foreach (var spec in _algoRuns.Keys.Where(k => !Indicators.Contains(k)).ToList())
        {
            _ = _algoRuns[spec].DisposeAsync().AsTask();
            _algoRuns.Remove(spec);
        }
        // Signal alerts are checked on the same results, so alerts follow whatever the chart
        // computes.
        AlertSignals(result);
        return result;
    }

    /// <summary>
    /// Switching symbols resets the series, history paging, scroll, manual price scale and
    /// selection, then starts a fresh load. The extra frames reset inside EnsureFrames, because the
    /// frame source includes the symbol.
    /// </summary>
    public void SetSymbol(string name)
    {
        if (Layout.Symbol == name)
            return;
        Layout.Symbol = name;
        SelectedDrawingId = null;
        Series = new BarSeries(Timeframe);
        _oldestSourceSec = 0;
        _hasOlder = true;
        Offset = 0;
        PriceScale = null;
        AutoScroll = true;
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(SymbolName));
        _ = LoadAsync();
    }

    public string SymbolName => Layout.Symbol;

    public ObservableCollection<string> TimeframeNames { get; } = new(Charts.Timeframe.All.Select(t => t.Name));

    /// <summary>
    /// Parses the name first, so two names that parse to the same timeframe cause no reload;
    /// otherwise it resets like SetSymbol and stores the new name in the layout.
    /// </summary>
    [RelayCommand]
    public void SetTimeframe(string name)
    {
        var tf = Charts.Timeframe.Parse(name);
        if (tf == Timeframe)
            return;
        Timeframe = tf;
        Layout.Timeframe = tf.Name;
        Series = new BarSeries(tf);
        _oldestSourceSec = 0;
        _hasOlder = true;
        Offset = 0;
        PriceScale = null;
        AutoScroll = true;
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(Timeframe));
        _ = LoadAsync();
    }

    /// <summary>
    /// Each style flag derives from Style, so all of them are raised for the view's toggles to
    /// follow.
    /// </summary>
    public void SetStyle(ChartStyle style)
    {
        Layout.Style = style;
        OnPropertyChanged(nameof(Style));
        OnPropertyChanged(nameof(IsCandles)); OnPropertyChanged(nameof(IsBars));
        OnPropertyChanged(nameof(IsLine)); OnPropertyChanged(nameof(IsHeikinAshi)); OnPropertyChanged(nameof(IsArea));
        Invalidate();
    }

    /// <summary>Applies a saved look to this layout: the view, the style, and the indicators.</summary>
    public void ApplyTemplate(ChartTemplate template)
    {
        // The template writes straight into the layout, so the style and indicator notifications
        // are raised afterwards.
        template.ApplyTo(Layout);
        SetStyle(Layout.Style);
        IndicatorsChanged();
    }
        // --- view ---
    public double BarSpacing
    {
        get => View.BarSpacing;
        // Every spacing passes the same clamp: 100 becomes 64 and 1 becomes 1.5.
        set => View.BarSpacing = Math.Clamp(value, MinSpacing, MaxSpacing);
    }

    /// <summary>
    /// How many bars the view sits back from the live end: positive looks into history, negative
    /// moves the last bar left into the plot. The setter does no clamping; callers use ClampOffset.
    /// </summary>
    public double Offset
    {
        get => _offset;
        set
        {
            _offset = value;
            ScrolledAway = Math.Abs(value) > 1;
        }
    }

    double _offset;

    /// <summary>
    /// Zoom bounds and reset value in pixels per bar.
    /// </summary>
    public const double MinSpacing = 1.5, MaxSpacing = 64, DefaultSpacing = 8;

    /// <summary>
    /// Recreates a missing view, so callers never see null.
    /// </summary>
    public ChartView View => Layout.View ??= new ChartView();
    /// <summary>
    /// A per-chart setting overrides the app-wide one; null falls back to the app-wide value.
    /// </summary>
    public bool ShowGrid => View.Grid ?? _settings.ShowGrid;
    public bool ShowAskLine => View.AskLine ?? _settings.ShowAskLine;

    /// <summary>Null follows the candles; non-null is a price range the user dragged on the axis.</summary>
    public (double Min, double Max)? PriceScale { get; private set; }

    public double ShiftBars(double plotWidth) => ShiftBars(plotWidth, BarSpacing);
    /// <summary>
    /// With chart shift on, the empty space on the right is 12 percent of the plot width in bars,
    /// at least one: 800 pixels at spacing 8 gives 12 bars. Off, it is always one bar.
    /// </summary>
    double ShiftBars(double plotWidth, double spacing) => View.ChartShift ? Math.Max(1, plotWidth * 0.12 / spacing) : 1;

    /// <summary>
    /// The most negative offset, which leaves the last bar roughly 10 percent from the left edge.
    /// For 800 pixels, spacing 8 and no shift: 1 - (720 - 4) / 8 = -88.5.
    /// </summary>
    public double MinOffset => ShiftBars(PlotWidth) - (PlotWidth * 0.9 - BarSpacing / 2) / BarSpacing;

    /// <summary>
    /// With 100 bars the limit is 95, which leaves the oldest five bars in view; series of five
    /// bars or fewer cannot scroll back.
    /// </summary>
    public double MaxOffset => Math.Max(0, Series.Count - 5);
    /// <summary>
    /// The lower bound never rises above 0, so a narrow plot whose MinOffset is positive can still
    /// show the live end.
    /// </summary>
    double ClampOffset(double offset) => Math.Clamp(offset, Math.Min(0, MinOffset), MaxOffset);

    /// <summary>
    /// The caller's change is applied directly to the saved view, followed by a redraw.
    /// </summary>
    public void SetView(Action<ChartView> change)
    {
        change(View);
        Invalidate();
    }

    /// <summary>
    /// Ranges narrower than 2 are ignored. NaN needs its own check because a difference involving
    /// NaN is never below 2.
    /// </summary>
    public void SetPriceScale(double min, double max)
    {
        if (max - min < 2 || double.IsNaN(min) || double.IsNaN(max))
            return;
        PriceScale = (min, max);
        Invalidate();
    }

    public void AutoPriceScale()
    {
        PriceScale = null;
        Invalidate();
    }

    [RelayCommand]
    public void ResetScale()
    {
        PriceScale = null;
        BarSpacing = DefaultSpacing;
        Offset = 0;
        AutoScroll = true;
        Invalidate();
    }

    /// <summary>
    /// The zoom factors are reciprocals, so zooming in and then out returns to the same spacing
    /// unless a bound clamped it.
    /// </summary>
    [RelayCommand]
    void ZoomIn() => Zoom(1.25);

    [RelayCommand]
    void ZoomOut() => Zoom(0.8);
    [RelayCommand]
    void GoToEnd() => ScrollToEnd();
    [ObservableProperty]
    bool crosshair;

    partial void OnCrosshairChanged(bool value) => Invalidate();

    [ObservableProperty]
    DrawingKind? tool;

    /// <summary>
    /// Compared against drawing ids; the value is not cleared by itself when a drawing disappears,
    /// so readers look the drawing up again.
    /// </summary>
    public string? SelectedDrawingId { get; set; }

    /// <summary>
    /// Bar counts for the first load and for each page of older history, each passed through
    /// SourceCount.
    /// </summary>
    public const int FirstPage = 1500;
    public const int OlderPage = 2000;
    /// <summary>
    /// Time of the oldest bar received, 0 when unknown, which blocks loading older pages.
    /// </summary>
    long _oldestSourceSec;
    bool _loadingOlder;

    /// <summary>The clipboard is shared by every chart.</summary>
    static DrawingObject? _clipboard;

    /// <summary>
    /// Bars requested when an extra frame loads in full.
    /// </summary>
    public const int FrameBars = 600;
    /// <summary>
    /// A second series for a timeframe some indicator needs besides the chart's own. Loading
    /// prevents overlapping fetches. ConfirmedPeriod is the index of the period, server seconds
    /// divided by frame seconds, whose data has been confirmed. Frames marked FromArchive are
    /// neither reloaded nor corrected.
    /// </summary>
    sealed class FrameSeries(Timeframe timeframe)
    {
        public BarSeries Series { get; } = new BarSeries(timeframe);
        public BarDataMirror Mirror { get; } = new BarDataMirror();
        public bool Loading { get; set; }
        public long? ConfirmedPeriod { get; set; }
        public bool FromArchive { get; init; }
        /// <summary>
        /// Back-off before the next reload attempt; it doubles after each failure up to 60 and
        /// returns to 5 after a success.
        /// </summary>
        public int RetrySeconds { get; set; } = 5;
        /// <summary>
        /// Environment.TickCount64 milliseconds before which no reload starts.
        /// </summary>
        public long RetryAfterTicks { get; set; }
    }

    /// <summary>Indicator frames other than the one on screen.</summary>
    readonly Dictionary<int, FrameSeries> _frames = [];
    (int Generation, string? Server, string Symbol, int SymbolId) _framesFor;
    /// <summary>
    /// Per indicator spec, the time of the latest signal already handled, so each signal is
    /// announced at most once.
    /// </summary>
    readonly Dictionary<IndicatorSpec, long> _alerted
        = new(ReferenceEqualityComparer.Instance);
    (int, string?, string, int) FrameSource => (_session.ConnectionGeneration, _session.Server?.Url, Layout.Symbol,
        Symbol?.Id ?? 0);
    /// <summary>
    /// Frames asked for by signature definitions of built-in indicators, without duplicates and
    /// without the chart's own timeframe, which the main series already serves.
    /// </summary>
    IEnumerable<int> WantedFrames() => Indicators.Select(s => s.IsAlgo ? null : s.Def)
        .Where(d => d is not null && d.Signature).SelectMany(d => d!.Frames).Distinct()
        .Where(s => s != Timeframe.Seconds);
    /// <summary>
    /// Keeps the extra frames matching the connection, server and symbol, and starts reloads when a
    /// frame's period has rolled over. When the source changes every frame is dropped and the chart
    /// redraws. Example: a 3600-second frame at server time 7205 is in period 2; if it was
    /// confirmed for period 1 it is unconfirmed and reloaded.
    /// </summary>
    void EnsureFrames()
    {
        var source = FrameSource;
        var moved = false;
        if (source != _framesFor)
        {
            moved = _frames.Count > 0;
            _frames.Clear();
            _framesFor = source;
        }
        var symbol = Symbol;
        if (symbol is not null && _session.State == LinkState.Online)
        {
            var now = _session.ServerNowUs / 1_000_000;
            foreach (var seconds in WantedFrames())
            {
                if (!_frames.TryGetValue(seconds, out var frame))
                {
                    // Only standard timeframes of that exact length can back a frame; other
                    // lengths are skipped.
                    var timeframe = Charts.Timeframe.All.FirstOrDefault(t => t.Seconds == seconds && t.Kind == TimeframeKind.Standard);
                    if (timeframe is null)
                        continue;
                    _frames.Add(seconds, frame = new FrameSeries(timeframe));
                }
                var period = now / seconds;
                if (!frame.FromArchive && frame.ConfirmedPeriod != period)
                {
                    // Unconfirming makes the context's Frame callback return null until fresh data
                    // arrives, so a redraw is needed.
                    if (frame.ConfirmedPeriod is not null)
                    {
                        frame.ConfirmedPeriod = null;
                        moved = true;
                    }
                    // One fetch per frame at a time, and none during a back-off period.
                    if (!frame.Loading && Environment.TickCount64 >= frame.RetryAfterTicks)
                        _ = LoadFrameAsync(symbol, frame, period);
                }
            }
        }
        if (moved)
            Invalidate();
    }

    /// <summary>
    /// Loads a frame in full when it is empty or three or more periods behind, and otherwise merges
    /// the last three bars. With 3600-second bars, a last bar in period 5 and a request for period
    /// 8 gives a full load.
    /// </summary>
    async Task LoadFrameAsync(SymbolInfo symbol, FrameSeries frame, long requestedPeriod)
    {
        var series = frame.Series;
        var timeframe = series.Timeframe;
        var seconds = timeframe.Seconds;
        var source = _framesFor;
        frame.Loading = true;
        try
        {
            var full = series.Count == 0 || requestedPeriod - series[^1].Time / seconds >= 3;
            var loaded = await _session.HistoryAsync(symbol.Id, timeframe.SourceSeconds,
                timeframe.SourceCount(full ? FrameBars : 3));
            // The reply only counts if the source, the link and the frame object are all
            // unchanged.
            var current = source == FrameSource && _session.State == LinkState.Online
                && ReferenceEquals(_frames.GetValueOrDefault(seconds), frame);
            if (!current)
                return;
            if (_session.ServerNowUs / 1_000_000 / seconds != requestedPeriod)
                return;   // Time passed while fetching.
            // The reply must contain a bar from a period before the requested one, and must not
            // end before the bars already held; otherwise the frame stays unconfirmed and will be
            // retried.
            if (!loaded.Any(b => b.TimeSec / seconds < requestedPeriod)
                || series.Count > 0 && loaded.Max(b => b.TimeSec) < series[^1].Time)
                return;
            if (full)
                series.Load(loaded);
            else
                series.Merge(loaded);
            // Confirmation for this period makes the frame visible to indicators and resets the
            // back-off.
            frame.ConfirmedPeriod = requestedPeriod;
            frame.RetrySeconds = 5;
            frame.RetryAfterTicks = 0;
            Invalidate();
        }
        catch (Exception ex)
        {
            // Errors are logged only for a frame still in use, so failures of abandoned fetches
            // stay quiet.
            var current = source == FrameSource && _session.State == LinkState.Online
                && _frames.GetValueOrDefault(seconds) == frame;
            if (current)
                _session.Log("Chart", $"Frame {timeframe.Name} of {symbol.Name} not loaded: {ex.Message}", JournalLevel.Warn);
        }
        finally
        {
            // A frame that is still current but unconfirmed waits before retrying: 5 seconds, then
            // 10, 20, 40 and 60 seconds after each further failure.
            if (source == FrameSource && _session.State == LinkState.Online && _frames.GetValueOrDefault(seconds) == frame)
            {
                if (frame.ConfirmedPeriod != requestedPeriod)
                {
                    frame.RetryAfterTicks = Environment.TickCount64 + frame.RetrySeconds * 1000;
                    frame.RetrySeconds = Math.Min(60, frame.RetrySeconds * 2);
                }
            }
            frame.Loading = false;
        }
    }

    /// <summary>For the quick test only.</summary>
    public void QaLoadFrame(int seconds, IEnumerable<Bar> bars)
    {
        // Frames are synced to the current source first, so the injected frame survives until the
        // source changes; as an archive frame it is never reloaded or corrected, and First throws
        // when no standard timeframe has that length.
        EnsureFrames();
        var frame = new FrameSeries(Charts.Timeframe.All.First(t => t.Seconds == seconds && t.Kind == TimeframeKind.Standard))
        { FromArchive = true };
        frame.Series.Load(bars);
        _frames[seconds] = frame;
        Invalidate();
    }
    /// <summary>
    /// Builds the context indicators read. Revision mixes the timeframe, frame source, language,
    /// current minute, link state and each frame's revisions, so it changes whenever an input
    /// changes and at least once a minute.
    /// </summary>
    public IndicatorContext SignatureContext()
    {
        EnsureFrames();
        var symbol = Symbol;
        var now = _session.ServerNowUs / 1_000_000;
        var source = _framesFor;
        long revision = HashCode.Combine(Timeframe.Seconds, _framesFor, Localization.Loc.IsArabic, now / 60, _session.State);
        foreach (var (seconds, f) in _frames)
            revision = revision * 31 + HashCode.Combine(seconds, f.Series.Revision, f.Series.LoadRevision, f.ConfirmedPeriod, f.FromArchive);
        var digits = symbol?.Digits ?? 5;
        return new IndicatorContext
        {
            TimeframeSeconds = Timeframe.Seconds,
            NowSec = now,
            Arabic = Localization.Loc.IsArabic,
            Symbol = new SymbolSpec
            {
                Name = symbol?.Name ?? Layout.Symbol,
                Path = symbol?.Path ?? string.Empty,
                Digits = digits,
                TickSize = symbol is { TickSize: > 0 } ? symbol.TickSize : 1
            },
            Frame = seconds =>
            {
                // A frame is handed out only if it has bars, the source has not changed since this
                // context was built, and it is either archived or confirmed online for the current
                // period; otherwise null.
                if (_frames.TryGetValue(seconds, out var f) && f.Series.Count > 0
                    && source == _framesFor
                    && (f.FromArchive
                        || _session.State == LinkState.Online && source == FrameSource && f.ConfirmedPeriod == now / seconds))
                    return f.Mirror.Sync(f.Series, digits);
                return null;
            },
            Revision = revision
        };
    }

    /// <summary>Live trend signals recomputed from the indicator's retained per-bar state.
    /// Keyed off ReferenceEquals(spec) — never filtered by IsAlgo — so any indicator type
    /// annotating state shaped like trend signals works unchanged.</summary>
    public TrendState? TrendOf(IndicatorSpec spec)
        => ComputedIndicators().FirstOrDefault(i => ReferenceEquals(i.Spec, spec))
            .Instance?.Annotations(SignatureContext())?.State as TrendState;

    /// <summary>
    /// Handles an action from an indicator's on-chart panel; an index outside the list is ignored.
    /// </summary>
    public void IndicatorAction(int indicator, string action)
    {
        if (indicator < 0 || indicator >= Indicators.Count)
            return;
        var spec = Indicators[indicator];
        // Fold and unfold apply only to signature indicators. Current parameters are copied over
        // the defaults, slot 5 is set to 1 or 0, and the parameter array is replaced, which gives
        // a new cache key and so a new instance.
        if (action is "panel:open" or "panel:fold" && spec.Def is { Signature: true } def)
        {
            var next = def.Defaults;
            Array.Copy(spec.Params, next, Math.Min(spec.Params.Length, next.Length));
            next[5] = action == "panel:open" ? 1 : 0;
            spec.Params = next;
            IndicatorsChanged();
            return;
        }
        var symbol = Symbol;
        if (symbol is null)
            return;
        // A trade dialog opens only while the latest signal is still open; it is started without
        // awaiting.
        if (action == "trade" && TrendOf(spec) is { Latest: { Exit: SignalExit.Open } signal } trend)
            SignalTradeDialog.ShowAsync(this, symbol, signal, trend);
    }

    /// <summary>
    /// Raises alerts for new signals of signature indicators. Forgotten specs are pruned first, and
    /// nothing is checked while there are no bars.
    /// </summary>
    void AlertSignals(IReadOnlyList<(IndicatorSpec Spec, IndicatorInstance Instance)> computed)
    {
        foreach (var gone in _alerted.Keys.Where(k => !Indicators.Contains(k)).ToList())
            _alerted.Remove(gone);
        foreach (var (spec, instance) in computed)
        {
            if (!instance.Def.Signature || Series.Count == 0)
                continue;
            var trend = instance.Annotations(SignatureContext())?.State as TrendState;
            var latest = trend?.Latest;
            var time = latest?.Time ?? 0;
            // On first sight the baseline is the later of the latest signal and one bar before the
            // last bar, so signals already on the chart do not fire. With 60-second bars, a last
            // bar at 6000 and a signal at 5880 the baseline is 5940; a new signal at 6000 fires.
            if (!_alerted.TryGetValue(spec, out var shown))
                _alerted[spec] = Math.Max(time, Series[^1].Time - Timeframe.Seconds);
            else if (latest is not null && time > shown && trend is not null)
            {
                // The baseline advances even when the mode mutes the alert, so a muted signal is
                // never announced later.
                _alerted[spec] = time;
                // Mode 0 mutes all alerts, and mode 2 lets only strong signals through.
                if (trend.AlertsMode == 0)
                    continue;
                if (trend.AlertsMode == 2 && !latest.Strong)
                    continue;
                var digits = trend.Digits;
                var kind = Loc.Get(latest.IsBuy ? latest.Strong ? "Signal_StrongBuy" : "Signal_Buy" : latest.Strong ? "Signal_StrongSell" : "Signal_Sell");
                var message = Loc.Format("SignalAlertText", kind, Layout.Symbol, Timeframe.Name,
                    Fixed.Price(latest.Entry, digits), Fixed.Price(latest.StopLoss, digits), Fixed.Price(latest.Target1, digits));
                AppHost.Notify($"{kind} · {Layout.Symbol} {Timeframe.Name}");
                _session.Log("BelraTor Trend", $"Signal {(latest.IsBuy ? "buy" : "sell")}{(latest.Strong ? " strong" : string.Empty)} {Layout.Symbol} {Timeframe.Name} at {Fixed.Price(latest.Entry, digits)}, stop {Fixed.Price(latest.StopLoss, digits)}, targets {Fixed.Price(latest.Target1, digits)} {Fixed.Price(latest.Target2, digits)} {Fixed.Price(latest.Target3, digits)}", JournalLevel.Warn);
                AlertToast.Show(Layout.Symbol, message, Loc.Get("SignalAlertTitle"));
            }
        }
    }

    /// <summary>
    /// Counts the pages of older history that added bars.
    /// </summary>
    public int OlderLoads { get; private set; }
    public void ScrollToEnd()
    {
        Offset = 0;
        AutoScroll = true;
        Invalidate();
    }

    public void ScrollToStart()
    {
        // An offset of the bar count minus 20 puts bar 19 plus the right-hand shift at the right
        // edge, so the oldest bars fill the view.
        Offset = Math.Max(0, Series.Count - 20);
        AutoScroll = false;
        Invalidate();
    }

    /// <summary>
    /// The layout list is changed directly; the next ComputedIndicators builds the instance.
    /// </summary>
    public void AddIndicator(IndicatorSpec spec)
    {
        Indicators.Add(spec);
        Invalidate();
    }

    public void RemoveIndicator(IndicatorSpec spec)
    {
        Indicators.Remove(spec);
        Invalidate();
    }

    /// <summary>
    /// Only redraws; the instance cache notices changed parameters through its keys.
    /// </summary>
    public void IndicatorsChanged() => Invalidate();

    /// <summary>
    /// Zooms around the right edge of the plot.
    /// </summary>
    public void Zoom(double factor) => ZoomAt(factor, PlotWidth, PlotWidth);

    /// <summary>
    /// Zooms while keeping the bar under x in place. It finds the fractional bar index at x with
    /// the old spacing, then solves for the offset that puts the same index at x with the new
    /// spacing. Example: 100 bars, offset 0, shift 1, width 800, spacing 8, x 400 gives bar 50.5;
    /// at spacing 10 the offset becomes 100 - 39.5 - 50.5 = 10.
    /// </summary>
    public void ZoomAt(double factor, double x, double plotWidth)
    {
        var oldSpacing = BarSpacing;
        var newSpacing = Math.Clamp(oldSpacing * factor, MinSpacing, MaxSpacing);
        if (newSpacing == oldSpacing)
            return;
        if (Series.Count == 0)
        {
            BarSpacing = newSpacing;
            Invalidate();
            return;
        }
        // Keep the bar under the cursor where it was.
        var barAtCursor = Series.Count - 1 - Offset + ShiftBars(plotWidth, oldSpacing) - (plotWidth - oldSpacing / 2 - x) / oldSpacing;
        BarSpacing = newSpacing;
        PlotWidth = plotWidth;
        Offset = ClampOffset(Series.Count - 1 + ShiftBars(plotWidth, newSpacing) - (plotWidth - newSpacing / 2 - x) / newSpacing - barAtCursor);
        // Reaching the live end again, within 0.01 of a bar or past it, turns auto-scroll back on;
        // any other position turns it off.
        AutoScroll = Offset <= 0.01;
        Invalidate();
    }

    /// <summary>
    /// Positive bar counts scroll back into history.
    /// </summary>
    public void Scroll(double bars)
    {
        ScrollTo(Offset + bars);
    }

    public void ScrollTo(double offset)
    {
        Offset = ClampOffset(offset);
        AutoScroll = Offset <= 0.01;
        Invalidate();
    }

    /// <summary>
    /// Starts at most one older-page fetch, and none while a main load runs, before any bars exist,
    /// or once history is exhausted.
    /// </summary>
    public void NearOldestBar()
    {
        if (!_loadingOlder && _hasOlder && !IsLoading && Series.Count > 0 && _oldestSourceSec > 0)
            _ = LoadOlderAsync();
    }

    /// <summary>
    /// Fetches a page that ends at the oldest known bar and puts the older bars in front of the
    /// series. Offset counts from the newest bar, so the view does not jump.
    /// </summary>
    async Task LoadOlderAsync()
    {
        var symbol = Symbol;
        if (symbol is null || _session.State != LinkState.Online)
            return;
        _loadingOlder = true;
        var generation = _loadGeneration;
        var before = _oldestSourceSec;
        try
        {
            var bars = await _session.HistoryAsync(symbol.Id, Timeframe.SourceSeconds,
                Timeframe.SourceCount(OlderPage), before, false);
            // Dropped if a new load started or another page moved the oldest bar meanwhile.
            if (generation != _loadGeneration || before != _oldestSourceSec)
                return;

            // Only bars strictly older than the previous oldest are kept; if none are left, there
            // is no further history.
            var older = bars.Where(b => b.TimeSec < before).ToList();
            _hasOlder = older.Count > 0;
            if (older.Count > 0)
            {
                _oldestSourceSec = older.Min(b => b.TimeSec);
                Series.Prepend(older, before);
                OlderLoads++;
                Invalidate();
            }
        }
        finally
        {
            _loadingOlder = false;
        }
    }

    /// <summary>
    /// Snapshots the drawings for undo before adding, then selects the new drawing.
    /// </summary>
    public void AddDrawing(DrawingObject drawing)
    {
        Remember();
        Drawings.Add(drawing);
        SelectedDrawingId = drawing.Id;
        Invalidate();
    }

    public DrawingObject? SelectedDrawing => SelectedDrawingId is { } id ? Drawings.FirstOrDefault(d => d.Id == id) : null;

    /// <summary>
    /// A locked drawing, or any drawing while drawings are locked globally, is not deleted.
    /// </summary>
    public void DeleteSelectedDrawing()
    {
        if (SelectedDrawing is { } d && !IsLocked(d))
            DeleteDrawing(d.Id);
    }

    /// <summary>
    /// The cleared list can still be restored with Undo.
    /// </summary>
    public void DeleteAllDrawings()
    {
        if (Drawings.Count == 0)
            return;
        Remember();
        Drawings.Clear();
        SelectedDrawingId = null;
        Invalidate();
    }

    /// <summary>
    /// Removes the newest drawing that is not locked.
    /// </summary>
    public void DeleteLastDrawing()
    {
        if (Drawings.LastOrDefault(d => !IsLocked(d)) is { } last)
            DeleteDrawing(last.Id);
    }

    public void DeleteDrawing(string id)
    {
        if (!Drawings.Any(d => d.Id == id))
            return;
        Remember();
        Drawings.RemoveAll(d => d.Id == id);
        if (SelectedDrawingId == id)
            SelectedDrawingId = null;
        Invalidate();
    }

    /// <summary>
    /// Undo and redo stacks per symbol name, shared by every chart, each entry a full list of
    /// drawing copies.
    /// </summary>
    static readonly Dictionary<string, List<List<DrawingObject>>> History = new();
    static readonly Dictionary<string, List<List<DrawingObject>>> Future = new();

    /// <summary>
    /// Pushes the current drawings, or a before-state the caller captured earlier, onto the undo
    /// stack. The stack keeps the last 100 snapshots, and any new change empties the redo stack.
    /// </summary>
    public void Remember(List<DrawingObject>? before = null)
    {
        var stack = History.TryGetValue(Layout.Symbol, out var s) ? s : History[Layout.Symbol] = [];
        stack.Add(before ?? Drawings.Select(d => d.Copy(true)).ToList());
        if (stack.Count > 100)
            stack.RemoveAt(0);
        Future.Remove(Layout.Symbol);
    }

    /// <summary>Puts back what the last undo took out.</summary>
    public bool Redo()
    {
        if (!Future.TryGetValue(Layout.Symbol, out var stack) || stack.Count == 0)
            return false;
        // Takes the newest redo snapshot off the stack.
        var snapshot = stack[^1];
        stack.RemoveAt(stack.Count - 1);
        // The current state goes back where the next plain undo will find it.
        (History.TryGetValue(Layout.Symbol, out var past) ? past : History[Layout.Symbol] = []).Add(CopyOfDrawings());
        Drawings.Clear();
        Drawings.AddRange(snapshot);
        // A selection that no longer exists in the restored drawings is cleared.
        if (SelectedDrawingId is { } stale && Drawings.All(d => d.Id != stale))
            SelectedDrawingId = null;
        Invalidate();
        return true;
    }

    public DrawingObject NewDrawing(DrawingKind kind, bool lightBackground) =>
        DrawingTemplateBook.New(_settings.DrawingTemplates, kind, lightBackground);

    public bool IsLocked(DrawingObject drawing) => drawing.Locked || _settings.DrawingsLocked;

    public void SetLocked(string id, bool locked)
    {
        if (Drawings.FirstOrDefault(d => d.Id == id) is { } drawing && drawing.Locked != locked)
        {
            Remember();
            drawing.Locked = locked;
            Invalidate();
        }
    }

    /// <summary>
    /// Produces copies in the same form Remember stores, for callers that capture a before-state.
    /// </summary>
    public List<DrawingObject> CopyOfDrawings() => Drawings.Select(d => d.Copy(true)).ToList();

    /// <summary>
    /// Restores the newest undo snapshot and saves the current drawings for Redo.
    /// </summary>
    public bool Undo()
    {
        if (!History.TryGetValue(Layout.Symbol, out var stack) || stack.Count == 0)
            return false;
        var snapshot = stack[^1];
        stack.RemoveAt(stack.Count - 1);
        (Future.TryGetValue(Layout.Symbol, out var next) ? next : Future[Layout.Symbol] = []).Add(CopyOfDrawings());
        Drawings.Clear();
        Drawings.AddRange(snapshot);
        if (SelectedDrawingId is { } stale && Drawings.All(d => d.Id != stale))
            SelectedDrawingId = null;
        Invalidate();
        return true;
    }

    /// <summary>
    /// Deleting goes through Remember like any other edit, so undoing a delete is a plain undo.
    /// </summary>
    public bool UndoDelete() => Undo();

    /// <summary>Copies the selected drawing; returns <c>false</c> when nothing is selected.</summary>
    public bool CopySelectedDrawing()
    {
        // The clipboard is static, so a drawing copied in one chart can be pasted into any other.
        if (SelectedDrawing is not { } source)
            return false;
        _clipboard = source.Copy(false);
        return true;
    }

    /// <summary>Pastes the copied drawing shifted; returns <c>false</c> when the clipboard is empty.</summary>
    public bool PasteDrawing()
    {
        if (_clipboard is null)
            return false;
        // Text drawings move 12 pixels down and right; all other drawings move five bars later in
        // time, so the paste does not sit on the original.
        var drawing = _clipboard.Copy(false);
        if (drawing.Kind == DrawingKind.Text)
        {
            drawing.ScreenX += 12;
            drawing.ScreenY += 12;
        }
        else
        {
            drawing.Shift(5 * Timeframe.Seconds, 0);
        }
        AddDrawing(drawing);
        return true;
    }

    public bool Magnet => _settings.DrawingMagnet;
    public bool MagnetStrong => _settings.DrawingMagnetStrong;
    public void ToggleHideAllDrawings()
    {
        // The hidden flag lives in the shared settings, so it applies to all charts at once.
        _settings.DrawingsHidden = !_settings.DrawingsHidden;
        // Every window, not just this one.
        AppHost.Main?.InvalidateCharts();
        Invalidate();
    }

    /// <summary>
    /// Sends a market order at the panel's volume. The checks run in order: not busy and symbol
    /// known, market open, volume valid, and a quote no older than StaleSeconds. Any side other
    /// than "buy" sells.
    /// </summary>
    [RelayCommand]
    async Task OneClickAsync(string side)
    {
        if (OneClickBusy || Symbol is not { } symbol)
            return;
        if (_session.Closed(symbol.Id) is { } closed)
        {
            AppHost.Notify(Loc.Market(closed));
            return;
        }
        var volume = Fixed.ParseLots(OneClickVolume);
        if (volume is null || !OrderRules.VolumeValid(volume.Value, symbol.MinVolume, symbol.MaxVolume, symbol.VolumeStep))
        {
            AppHost.Notify(Loc.Format("Invalid_Volume", Fixed.Lots(symbol.MinVolume), Fixed.Lots(symbol.MaxVolume), Fixed.Lots(symbol.VolumeStep)));
            return;
        }
        if (_session.QuoteAgeMs(symbol.Id) is not { } age || age > _settings.StaleSeconds * 1000L)
        {
            AppHost.Notify(Loc.Get("Invalid_Stale"));
            return;
        }
        var buy = side == "buy";
        // Without one-click trading the user confirms a dialog that shows the ask for a buy and
        // the bid for a sell.
        if (!_settings.OneClickTrading)
        {
            if (!_session.Quotes.TryGetValue(symbol.Id, out var quote))
                return;
            var price = buy ? quote.Ask : quote.Bid;
            if (!await Dialogs.ConfirmAsync(Loc.Format(buy ? "ConfirmQuickBuy" : "ConfirmQuickSell", Fixed.Lots(volume.Value), symbol.Name, Fixed.Price(price, symbol.Digits)) + "\n\n" + Loc.Get("QuickConfirmHint"), Loc.Get("QuickTrade")))
                return;
            // The quote age is checked again because time may have passed while the dialog was
            // open.
            if (_session.QuoteAgeMs(symbol.Id) is not { } ageAfter || ageAfter > _settings.StaleSeconds * 1000L)
            {
                AppHost.Notify(Loc.Get("Invalid_Stale"));
                return;
            }
        }
        // Busy disables the buttons and blocks a second send until the outcome returns, even if
        // the send throws.
        OneClickBusy = true;
        try
        {
            var outcome = await _session.PlaceOrderAsync(Ids.New(), symbol.Id, OrderType.Market, buy ? Side.Buy : Side.Sell, volume.Value, 0, 0, 0);
            AppHost.TradeOutcome(outcome, Loc.Format("DoneAt", Fixed.Price(outcome.Price, symbol.Digits)), false);
        }
        finally { OneClickBusy = false; }
    }

    /// <summary>
    /// Places a pending order of the given type at the given price. Without a quote nothing
    /// happens. Unparseable volume becomes 0 and fails the volume check, and the price must fit the
    /// order type relative to the current bid and ask.
    /// </summary>
    public async Task PlacePendingAsync(OrderType type, long price)
    {
        if (OneClickBusy || Symbol is not { } symbol || !_session.Quotes.TryGetValue(symbol.Id, out var quote))
            return;
        if (_session.Closed(symbol.Id) is { } closed)
        {
            AppHost.Notify(Loc.Market(closed));
            return;
        }
        var volume = Fixed.ParseLots(OneClickVolume) ?? 0;
        if (!OrderRules.VolumeValid(volume, symbol.MinVolume, symbol.MaxVolume, symbol.VolumeStep))
        {
            AppHost.Notify(Loc.Format("Invalid_Volume", Fixed.Lots(symbol.MinVolume), Fixed.Lots(symbol.MaxVolume), Fixed.Lots(symbol.VolumeStep)));
            return;
        }
        if (!OrderRules.PendingPriceValid(type, price, quote.Bid, quote.Ask))
        {
            AppHost.Notify(Loc.Get("Invalid_Price"));
            return;
        }
        var priceText = Fixed.Price(price, symbol.Digits);
        if (!_settings.OneClickTrading && !await Dialogs.ConfirmAsync(Loc.Format("ConfirmPending", Loc.Get(type.ToString()), Fixed.Lots(volume), symbol.Name, priceText), Loc.Get("PendingOrder")))
            return;
        OneClickBusy = true;
        try
        {
            var outcome = await _session.PlaceOrderAsync(Ids.New(), symbol.Id, type, OrderRules.SideOf(type), volume, price, 0, 0);
            AppHost.Outcome(outcome.Accepted, outcome.Accepted ? Loc.Get("Done_Placed") + " " + priceText : Loc.OrderFailure(outcome.Reason), true);
        }
        finally { OneClickBusy = false; }
    }

    /// <summary>
    /// Turns a dragged line into a modification. When a quote is known the drag is checked first,
    /// and an invalid one only notifies and redraws. Without a quote no check is made. The chart
    /// redraws at the end even if nothing was sent.
    /// </summary>
    public async Task CommitLineAsync(LineTarget target, long id, long price)
    {
        if (Symbol is not { } symbol)
            return;
        if (_session.Quotes.TryGetValue(symbol.Id, out var quote)
            && !ChartFrameBuilder.GhostValid(_session, new DragGhost(target, id, price), quote))
        {
            AppHost.Notify(Loc.Get(target switch
            {
                LineTarget.OrderPrice => "Invalid_Price",
                LineTarget.OrderLimit => "Invalid_StopsLimit",
                _ => "Invalid_Stops",
            }));
            Invalidate();
            return;
        }
        var priceText = Fixed.Price(price, symbol.Digits);
        OrderOutcome? outcome = null;
        switch (target)
        {
            case LineTarget.PositionEntry or LineTarget.PositionSl or LineTarget.PositionTp:
                if (_session.Positions.TryGetValue(id, out var position))
                {
                    var isLong = position.Side == Side.Buy;
                    // Dragging a position's entry line sets the stop loss when it lands on the
                    // losing side of the open price and the take profit otherwise.
                    var isSl = target == LineTarget.PositionSl
                        || target == LineTarget.PositionEntry && OrderRules.IsStopLossSide(isLong, position.OpenPrice, price);
                    // Without OneClickTrading the drag is a proposal: say what it would change.
                    if (_settings.OneClickTrading || await Dialogs.ConfirmAsync(Loc.Format(isSl ? "ConfirmModifySl" : "ConfirmModifyTp", id, priceText)))
                        outcome = await _session.ModifyPositionAsync(id,
                            isSl ? price : position.Sl,
                            isSl ? position.Tp : price);
                }
                break;
            case LineTarget.OrderPrice:
                if (_session.Orders.TryGetValue(id, out var orderPrice)
                    && (_settings.OneClickTrading || await Dialogs.ConfirmAsync(Loc.Format("ConfirmMoveOrder", id, priceText))))
                    outcome = await _session.ModifyOrderAsync(id, price, orderPrice.Sl, orderPrice.Tp);
                break;
            case LineTarget.OrderLimit:
                if (_session.Orders.TryGetValue(id, out var orderLimit)
                    && (_settings.OneClickTrading || await Dialogs.ConfirmAsync(Loc.Format("ConfirmMoveLimit", id, priceText))))
                    outcome = await _session.ModifyOrderAsync(id, orderLimit.Price, orderLimit.Sl, orderLimit.Tp, price);
                break;
            case LineTarget.OrderSl or LineTarget.OrderTp:
                if (_session.Orders.TryGetValue(id, out var order))
                {
                    var sl = target == LineTarget.OrderSl;
                    if (_settings.OneClickTrading || await Dialogs.ConfirmAsync(Loc.Format(sl ? "ConfirmOrderSl" : "ConfirmOrderTp", id, priceText)))
                        outcome = await _session.ModifyOrderAsync(id, order.Price,
                            sl ? price : order.Sl,
                            sl ? order.Tp : price);
                }
                break;
        }
        // There is no outcome when the position or order is gone or the user declined, and then no
        // message is shown.
        if (outcome is not null)
            AppHost.Outcome(outcome.Accepted, outcome.Accepted ? Loc.Get("Done") : Loc.OrderFailure(outcome.Reason), true);
        Invalidate();
    }

    /// <summary>The pending order types that make sense at the given price.</summary>
    public IReadOnlyList<OrderType> PendingTypesAt(long price)
    {
        // With bid 100 and ask 102, a price of 105 offers a buy stop or sell limit, 95 a buy limit
        // or sell stop, and 101 nothing.
        if (Symbol is not { } symbol || !_session.Quotes.TryGetValue(symbol.Id, out var quote))
            return [];
        // Inside the spread there is no pending order, only a market one.
        if (price > quote.Ask)
            return [OrderType.BuyStop, OrderType.SellLimit];
        if (price < quote.Bid)
            return [OrderType.BuyLimit, OrderType.SellStop];
        return [];
    }

    public DrawingObject? CloneDrawing(string id)
    {
        if (Drawings.FirstOrDefault(d => d.Id == id) is not { } source)
            return null;
        // The clone starts unlocked and moves three bars later in time, or 12 pixels for text,
        // then becomes the selected drawing.
        var copy = source.Copy(false);
        copy.Locked = false;
        if (copy.Kind == DrawingKind.Text)
        {
            copy.ScreenX += 12;
            copy.ScreenY += 12;
        }
        else
        {
            copy.Shift(3 * Timeframe.Seconds, 0);
        }
        AddDrawing(copy);
        return copy;
    }

    public void SaveDrawingDefault(string id)
    {
        // Saves the drawing's style under an empty template name.
        if (Drawings.FirstOrDefault(d => d.Id == id) is { } drawing)
            DrawingTemplateBook.Save(_settings.DrawingTemplates, drawing, string.Empty);
    }

    public void SaveDrawingTemplate(string id, string name)
    {
        // Names that are blank after trimming are ignored.
        if (Drawings.FirstOrDefault(d => d.Id == id) is { } drawing && name.Trim().Length > 0)
            DrawingTemplateBook.Save(_settings.DrawingTemplates, drawing, name);
    }

    public void ApplyDrawingTemplate(string id, DrawingTemplate template)
    {
        // A template applies only to drawings of its own kind.
        if (Drawings.FirstOrDefault(d => d.Id == id) is not { } drawing || drawing.Kind != template.Kind)
            return;
        Remember();
        drawing.TakeStyle(template.Style);
        Invalidate();
    }

    public void ResetDrawingStyle(string id, bool lightBackground)
    {
        if (Drawings.FirstOrDefault(d => d.Id == id) is not { } drawing)
            return;
        Remember();
        drawing.TakeStyle(DrawingCatalog.New(drawing.Kind, lightBackground));
        Invalidate();
    }

    public IEnumerable<DrawingTemplate> DrawingTemplatesOf(DrawingKind kind) => DrawingTemplateBook.Of(_settings.DrawingTemplates, kind);

    public void DeleteDrawingTemplate(DrawingKind kind, string name) => DrawingTemplateBook.Remove(_settings.DrawingTemplates, kind, name);

    /// <summary>
    /// Limits which timeframes show a drawing. "This" means the current one, "Below" all of equal
    /// or shorter length, "Above" all of equal or longer length, and any other mode all timeframes.
    /// </summary>
    public void SetDrawingVisibility(string id, string mode)
    {
        if (Drawings.FirstOrDefault(d => d.Id == id) is not { } drawing)
            return;
        var here = Timeframe;
        List<string>? visible = mode switch
        {
            "This" => [here.Name],
            "Below" => Charts.Timeframe.All.Where(t => t.Seconds <= here.Seconds).Select(t => t.Name).ToList(),
            "Above" => Charts.Timeframe.All.Where(t => t.Seconds >= here.Seconds).Select(t => t.Name).ToList(),
            _ => null
        };
        Remember();
        // A list that covers every timeframe is stored as null, the same as no restriction.
        drawing.Timeframes = visible?.Count == Charts.Timeframe.All.Count ? null : visible;
        Invalidate();
    }

    /// <summary>Persists a single display change — color / width / style — on a drawing, remembering it for undo.</summary>
    public void SetDrawingLook(string id, string? color = null, double? width = null, LineStyle? style = null)
    {
        // Only the arguments given change; nulls keep the drawing's current look, and the change
        // can be undone.
        if (Drawings.FirstOrDefault(d => d.Id == id) is not { } drawing)
            return;
        Remember();
        drawing.Color = color ?? drawing.Color;
        drawing.Width = width ?? drawing.Width;
        drawing.Style = style ?? drawing.Style;
        Invalidate();
    }

    /// <summary>What the panel and the line both show about a position tool; null when the chart cannot tell yet.</summary>
    public PositionFigures? PositionNumbers(DrawingObject d)
    {
        // Price1 is the entry, Price2 the target and Price3 the stop.
        if (d.Kind is not (DrawingKind.BuyPosition or DrawingKind.SellPosition)
            || Symbol is not { } symbol)
            return null;
        var settings = d.Position ?? new PositionToolSettings();
        var isLong = d.Kind == DrawingKind.BuyPosition;
        // Live account figures are used only when the tool asks for them and the balance is
        // positive; otherwise the tool's own account size stands in for balance and equity.
        var live = settings.Source == PositionAccountSource.Live && _session.Balance > 0;
        var balance = live ? _session.Balance : settings.AccountSize;
        var equity = live && _session.Metrics is { } metrics ? metrics.Equity : balance;
        var calc = _session.Calc;
        var entry = d.Price1;
        // Money moved by one lot between the entry and a level, as an absolute value; null when
        // the session cannot convert it, and then the whole result is null.
        long? PerLot(long level)
        {
            var points = (isLong ? level - entry : entry - level) ;
            return calc.ProfitUnits(symbol, points, Fixed.LotScale) is { } u ? Math.Abs(u) : null;
        }
        if (PerLot(d.Price3) is not { } lossPerLot || PerLot(d.Price2) is not { } profitPerLot)
            return null;
        // Percent modes take a share of balance or equity, Money uses Risk as a sum, and
        // FixedVolume leaves risk money at 0 and passes Risk as the volume.
        var risk = settings.RiskMode switch
        {
            PositionRiskMode.PercentOfBalance => RiskPosition.Share(balance, settings.Risk),
            PositionRiskMode.PercentOfEquity => RiskPosition.Share(equity, settings.Risk),
            PositionRiskMode.Money => settings.Risk,
            _ => 0L,
        };
        var side = isLong ? Side.Buy : Side.Sell;
        var marginPerLot = calc.MarginUnits(symbol, side, Fixed.LotScale, entry);
        // With live figures a margin that cannot be computed makes the result unknown.
        if (live && marginPerLot is null)
            return null;
        var result = RiskPosition.Compute(new RiskInput
        {
            IsLong = isLong, Entry = entry, Stop = d.Price3, Target = d.Price2,
            RiskMoney = risk, FixedVolume = settings.RiskMode == PositionRiskMode.FixedVolume ? settings.Risk : 0,
            LossPerLot = lossPerLot, ProfitPerLot = profitPerLot,
            CommissionPerLot = live && TradeCalc.CommissionPerLot(_session.Deals) is { } commission ? 2 * commission : 0,
            MarginPerLot = marginPerLot ?? 0,
            FreeMargin = live ? _session.Metrics?.FreeMargin ?? _session.Balance : null,
            AccountSize = settings.RiskMode == PositionRiskMode.PercentOfEquity ? equity : balance,
            MinVolume = symbol.MinVolume, MaxVolume = symbol.MaxVolume, VolumeStep = symbol.VolumeStep
        });
        return new PositionFigures(result, live, _session.Currency, symbol.Digits);
    }

    internal string? MissingPositionRate()
    {
        if (Symbol is not { } symbol)
            return null;
        var calc = _session.Calc;
        // Names the currency conversions still missing for the symbol's profit and margin
        // currencies, each once; null when none are missing.
        var missing = string.Join(", ", new[] { calc.MissingConversion(symbol.ProfitCcy), calc.MissingConversion(symbol.MarginCcy) }
            .Where(p => p is not null).Distinct());
        return missing.Length > 0 ? Loc.Format("Position_MissingRate", missing) : null;
    }

    /// <summary>What the tool buys with: the stored type when it still agrees with the direction, otherwise chosen from the current Bid/Ask.</summary>
    public OrderType PositionOrderType(DrawingObject d)
    {
        var buy = d.Kind == DrawingKind.BuyPosition;
        // A stored pending type is kept when it matches the tool's direction; a stored Market, or
        // no quote, gives a market order.
        if (d.Option("orderType") is { } stored && Enum.TryParse<OrderType>(stored, out var chosen)
            && chosen != OrderType.Market && OrderRules.IsBuy(chosen) == buy)
            return chosen;
        if (d.Option("orderType") == "Market"
            || Symbol is not { } symbol || !_session.Quotes.TryGetValue(symbol.Id, out var quote))
            return OrderType.Market;
        // Entries within the larger of the spread and one pip of the market price trade at market.
        // With bid 100, ask 102 and a pip of 10, a buy entry at 108 is market, 120 a buy stop and
        // 90 a buy limit.
        var spread = Math.Max(quote.Ask - quote.Bid, Fixed.PipPoints(symbol.Digits));
        var market = buy ? quote.Ask : quote.Bid;
        if (Math.Abs(d.Price1 - market) <= spread)
            return OrderType.Market;
        return buy
            ? d.Price1 >= quote.Ask ? OrderType.BuyStop : OrderType.BuyLimit
            : d.Price1 <= quote.Bid ? OrderType.SellStop : OrderType.SellLimit;
    }

    /// <summary>Sends the position the tool describes: at market, or pending at its entry, with the drawn protection.</summary>
    public async Task<bool> PlacePositionAsync(string drawingId)
    {
        // Returns false without sending when busy, when the drawing is gone, or when the symbol is
        // unknown.
        if (OneClickBusy
            || Drawings.FirstOrDefault(x => x.Id == drawingId) is not { } d
            || Symbol is not { } symbol)
            return false;
        // The same checks as the panel's button decide here, so a click cannot send what the panel
        // shows as blocked.
        var (order, note, figures) = PositionOrderFor(d);
        if (order is null || figures is null)
        {
            AppHost.Notify(note ?? Loc.Get("Position_NotLive"));
            return false;
        }

        var (type, volume) = (order.Type, order.Volume);
        var result = figures.Result;
        string Money(long v) => Fixed.Money(v) + " " + figures.Currency;
        var confirmed = _settings.OneClickTrading || await Dialogs.ConfirmAsync(Loc.Format(
            "Position_Confirm",
            Loc.Get(type.ToString()),
            Fixed.Lots(volume),
            symbol.Name,
            type == OrderType.Market ? Loc.Get("Position_AtMarket") : Fixed.Price(order.Price, symbol.Digits),
            Fixed.Price(order.Sl, symbol.Digits), Fixed.Price(order.Tp, symbol.Digits),
            Money(result.RiskAtStop), Money(result.RewardAtTarget), Money(result.Margin)),
            DrawingPropertiesDialog.KindName(d.Kind));
        if (!confirmed)
            return false;

        OneClickBusy = true;
        try
        {
            var outcome = await _session.PlaceOrderAsync(Ids.New(), symbol.Id, type, order.Side, volume, order.Price, order.Sl, order.Tp);
            if (outcome.Accepted)
            {
                // The sent key records exactly this setup, so a later change to prices, volume or
                // order type gives a different key.
                d.SetOption("sent", SentKey(d, volume));
                Invalidate();
            }
            if (type == OrderType.Market)
            {
                // The fill price falls back to the drawn entry when the outcome carries none; the
                // stop distance from the fill is then shown as money at the sent volume.
                var fill = outcome.Price > 0 ? outcome.Price : d.Price1;
                var limit = order.Side == Side.Buy ? order.Sl - fill : fill - order.Sl;
                var limitText = _session.Calc.Profit(symbol, limit, volume) is { } money ? Fixed.Money(Math.Abs(money)) + " " + figures.Currency : "—";
                AppHost.TradeOutcome(outcome, Loc.Format("Position_Filled", Fixed.Price(fill, symbol.Digits), limitText), false);
            }
            else
            {
                AppHost.Outcome(outcome.Accepted, outcome.Accepted ? Loc.Get("Done_Placed") + " " + Fixed.Price(order.Price, symbol.Digits) : Loc.OrderFailure(outcome.Reason), true);
            }
            return outcome.Accepted;
        }
        finally { OneClickBusy = false; }
    }

    /// <summary>What the tool would send and why not, computed from one frame: the panel's button and the token must agree.</summary>
    public (PositionOrder? Order, string? Reason, PositionFigures? Figures) PositionOrderFor(DrawingObject d)
    {
        // Builds the order the tool would send, or the reason it cannot. The first failing check
        // sets the note: read-only session, closed market, missing live figures, no valid volume,
        // then a stale or missing quote.
        if (Symbol is not { } symbol)
            return (null, null, null);
        string? note = null;
        var figures = PositionNumbers(d);
        if (_session.ReadOnly)
            note = Loc.Get("ReadOnly_Trade");
        else if (_session.Closed(symbol.Id) is { } closed)
            note = Loc.Market(closed);
        else if (figures is not { Live: true })
            note = figures is null ? (MissingPositionRate() ?? Loc.Get("Position_NotLive")) : Loc.Get("Position_NotLive");
        else if (figures.Result.Volume is not { } volume)
            note = PositionFigures.LimitText(figures);
        else if (_session.QuoteAgeMs(symbol.Id) is not { } age || age > _settings.StaleSeconds * 1000 || !_session.Quotes.TryGetValue(symbol.Id, out _))
            note = Loc.Get("Invalid_Stale");
        if (note is not null || figures?.Result.Volume is not { } lots)
            return (null, note ?? Loc.Get("Position_NotLive"), figures);
        var isBuy = d.Kind == DrawingKind.BuyPosition;
        var type = PositionOrderType(d);
        var quote = _session.Quotes[symbol.Id];
        // For a market order, the stops are checked against the bid when buying and the ask when
        // selling; pending orders use the drawn entry.
        var entry = type == OrderType.Market ? isBuy ? quote.Bid : quote.Ask : d.Price1;
        if (!OrderRules.StopsValid(isBuy, entry, d.Price3, d.Price2))
            return (null, Loc.Get("Invalid_Stops"), figures);
        if (type != OrderType.Market && !OrderRules.PendingPriceValid(type, d.Price1, quote.Bid, quote.Ask))
            return (null, Loc.Get("Invalid_Price"), figures);
        // A market order carries price 0; pending orders carry the drawn entry, and both carry the
        // drawn stop and target.
        return (new PositionOrder(type, isBuy ? Side.Buy : Side.Sell, lots, type == OrderType.Market ? 0 : d.Price1, d.Price3, d.Price2), null, figures);
    }

    /// <summary>
    /// Joins the kind, the three prices, the volume and the order-type option, with "Auto" when no
    /// type is stored.
    /// </summary>
    public static string SentKey(DrawingObject d, long volume) =>
        string.Join(":", d.Kind, d.Price1, d.Price2, d.Price3, volume, d.Option("orderType") ?? "Auto");

    /// <summary>Flips a position tool end for end, so its line runs the other way.</summary>
    public void ReversePosition(string drawingId)
    {
        // Flips the direction and mirrors the target and stop around the entry: entry 100, target
        // 120 and stop 90 become target 80 and stop 110. The color resets to the new kind's
        // catalog color when it has one.
        if (Drawings.FirstOrDefault(x => x.Id == drawingId) is not { Kind: DrawingKind.BuyPosition or DrawingKind.SellPosition } d)
            return;
        Remember();
        d.Kind = d.Kind == DrawingKind.BuyPosition ? DrawingKind.SellPosition : DrawingKind.BuyPosition;
        (d.Price2, d.Price3) = (d.Price1 - (d.Price2 - d.Price1), d.Price1 - (d.Price3 - d.Price1));
        d.Color = DrawingCatalog.Spec(d.Kind).Color ?? d.Color;
        Invalidate();
    }
}
