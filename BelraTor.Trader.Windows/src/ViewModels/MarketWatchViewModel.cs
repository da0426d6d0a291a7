using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;
using System.Collections.ObjectModel;
using System.Globalization;

namespace BelraTor.Trader.Windows.ViewModels;

public sealed partial class MarketWatchViewModel : ObservableObject
{
    private readonly TradingSession _session;
    private readonly AppSettings _settings;
    private int _dailyLoad;
    private DateTime _dailyDay;
    private readonly List<SymbolRow> _all = new();

    public ObservableCollection<SymbolRow> Rows { get; } = new();

    [ObservableProperty]
    private string _search = string.Empty;

    [ObservableProperty]
    private bool _favoritesOnly;

    [ObservableProperty]
    private SymbolRow? _selected;

    // Rows<Total: the difference shows the filters at work
    public string Summary => $"{Rows.Count} / {_all.Count}";

    public MarketWatchViewModel(TradingSession session, AppSettings settings)
    {
        _session = session;
        _settings = settings;
    }

    public IReadOnlyList<SymbolRow> AllRows => _all;

    [RelayCommand] private void ShowAll() => FavoritesOnly = false;
    [RelayCommand] private void ShowFavorites() => FavoritesOnly = true;

    [RelayCommand]
    private void ToggleFavorite(SymbolRow? row)
    {
        row ??= Selected;
        if (row is null)
        {
            return;
        }

        row.IsFavorite = !row.IsFavorite;
        // Always writes under the server-and-login key, so favorites read from the login-only
        // fallback move to the new key on the first toggle.
        _settings.Favorites[FavoritesKey] =
            _all.Where(r => r.IsFavorite).Select(r => r.Name).ToList();
        if (FavoritesOnly)
        {
            Refilter(); // the removed one leaves the view
        }
    }

    private string FavoritesKey => SavedAccount.KeyOf(_session.Server?.Name ?? string.Empty, _session.Login);

    private HashSet<string> Favorites()
    {
        var login = _session.Login.ToString(CultureInfo.InvariantCulture);
        if (!_settings.Favorites.TryGetValue(FavoritesKey, out var names) &&
            !_settings.Favorites.TryGetValue(login, out names)) // from an older version
        {
            return new();
        }
        return names.ToHashSet();
    }

    // Open orders keep showing what they are about in the Trading view; hiding is for the rest.
    private bool InUse(int symbolId) =>
        _session.Positions.Values.Any(p => p.SymbolId == symbolId) ||
        _session.Orders.Values.Any(o => o.SymbolId == symbolId);

    // Per-account memory, like the favorites. Brokers list hundreds of symbols, most of them
    // used once by accident.
    [RelayCommand]
    private void Hide(SymbolRow? row)
    {
        row ??= Selected;
        if (row is null)
        {
            return;
        }
        // Hiding a symbol with a position or order is refused, because Refilter would show it
        // anyway.
        if (InUse(row.Id))
        {
            AppHost.Notify(Loc.Get("CannotHideInUse"));
            return;
        }
        _settings.HiddenSymbols.Add(row.Name);
        Refilter();
    }

    [RelayCommand] private void ShowHidden()
    {
        _settings.HiddenSymbols.Clear();
        Refilter();
    }

    partial void OnSearchChanged(string value) => Refilter();
    partial void OnFavoritesOnlyChanged(bool value) => Refilter();

    private void Refilter()
    {
        var text = Search.Trim();
        // Rows is rebuilt in _all order, so filtering keeps the session's symbol order.
        Rows.Clear();
        foreach (var r in _all)
        {
            if (FavoritesOnly && !r.IsFavorite)
            {
                continue;
            }
            // Hidden rows are skipped only without a search text, and never while a position or
            // order uses them.
            if (text.Length == 0 && _settings.HiddenSymbols.Contains(r.Name) && !InUse(r.Id))
            {
                continue; // a search finds it anyway
            }
            if (text.Length > 0 &&
                !r.Name.Contains(text, StringComparison.OrdinalIgnoreCase) &&
                !r.Path.Contains(text, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            Rows.Add(r);
        }
        // Summary is computed from both lists, so it has to be announced by hand.
        OnPropertyChanged(nameof(Summary));
    }

    public void OnSymbols()
    {
        _all.Clear();
        var favorites = Favorites();
        foreach (var id in _session.SymbolOrder)
        {
            var row = new SymbolRow(_session.Symbols[id])
            {
                IsFavorite = favorites.Contains(_session.Symbols[id].Name),
                PrevClose = _prevCloses.GetValueOrDefault(id)
            };
            row.UpdateMarket(_session.Closed(id));
            _all.Add(row);
        }
        Refilter();
        // Fills prices on the new rows at once instead of waiting for the next quote update.
        OnQuotes();
    }

    private readonly Dictionary<int, long> _prevCloses = new();

    public void OnQuotes()
    {
        foreach (var row in _all)
        {
            if (!_session.Quotes.TryGetValue(row.Id, out var q))
            {
                continue;
            }
            // A quote that repeats the last one says nothing: re-rendering rows on it only flashes the table.
            if (q.Bid == row.ShownBid && q.Ask == row.ShownAsk)
            {
                continue;
            }
            row.ShownBid = q.Bid;
            row.ShownAsk = q.Ask;
            row.Bid = Fixed.Price(q.Bid, row.Info.Digits);
            row.Ask = Fixed.Price(q.Ask, row.Info.Digits);
            row.Spread = Fixed.Points(q.Ask - q.Bid);
            var dir = _session.Direction.GetValueOrDefault(row.Id);
            row.IsUp = dir > 0;
            row.IsDown = dir < 0;
            row.UpdateDaily();
        }
    }

    // Bid vs the previous close, like a trading platform's "Chg%" column. No history — no number.
    public static decimal? DailyChangePercent(long bid, long previousClose) =>
        previousClose <= 0 || bid <= 0
            ? null
            : Math.Round((bid - previousClose) * 100m / previousClose, 2, MidpointRounding.AwayFromZero);

    public async Task LoadDailyAsync()
    {
        // Bumped before anything else, so any earlier run still awaiting sees a different number
        // and stops. OnSymbols does not bump it, so a rebuilt row list is not by itself a stop
        // signal.
        var load = ++_dailyLoad;
        _dailyDay = DateTime.UtcNow.Date;
        _prevCloses.Clear();
        foreach (var r in _all)
        {
            // Cleared up front so rows show no change rather than yesterday's figure while the new
            // closes load.
            r.PrevClose = 0;
            r.UpdateDaily();
        }

        // Last completed daily bars for every symbol, sequentially: one connection, and the
        // server throttles history requests anyway.
        foreach (var id in _all.Select(r => r.Id).ToList())
        {
            if (load != _dailyLoad)
            {
                return; // another symbol set arrived
            }
            if (_session.State != LinkState.Ready)
            {
                // Clearing the day makes DailyIsOld true, so the next caller starts the load
                // again.
                _dailyDay = default; // retried on a later call
                return;
            }
            var bars = await _session.HistoryAsync(id, 86400, 5);
            // Rechecked after the await because a newer load may have started while this request
            // was pending.
            if (load != _dailyLoad)
            {
                return;
            }
            // The bar opening today is still forming: take the last one strictly before today.
            var todayUnix = new DateTimeOffset(DateTime.UtcNow.Date, TimeSpan.Zero).ToUnixTimeSeconds();
            // With no bar before today this stores 0, which DailyChangePercent turns into no
            // number.
            _prevCloses[id] = bars.Where(b => b.TimeSec < todayUnix).OrderBy(b => b.TimeSec).LastOrDefault()?.Close ?? 0;
            // Looked up again because OnSymbols may have rebuilt _all during the await. A symbol
            // that is gone only keeps its stored close.
            var row = _all.FirstOrDefault(r => r.Id == id);
            if (row is not null)
            {
                row.PrevClose = _prevCloses[id];
                row.UpdateDaily();
            }
        }
        _session.Log("App", $"Daily change: previous close of {_all.Count(r => r.PrevClose > 0)} " +
            $"of {_all.Count} symbols", JournalLevel.Debug);
    }

    public bool DailyIsOld => _dailyDay != DateTime.UtcNow.Date; // after midnight: refetch for the new day

    public void OnClock()
    {
        // A zero or negative setting becomes 1 second. For example, a setting of 5 gives a limit
        // of 5000 ms.
        var staleMs = Math.Max(1, _settings.StaleSeconds) * 1000L;
        foreach (var row in _all)
        {
            var age = _session.QuoteAgeMs(row.Id);
            row.Age = age is null
                ? _session.Closed(row.Id) is { } m ? Loc.Market(m, true) : Loc.Get("NoPrice")
                : AgeText(age.Value);
            // Green means a live quote — and one still waiting after connecting is not live.
            row.IsStale = age is null || age.Value > staleMs || _session.State != LinkState.Ready;
            // Only closed rows are rechecked on each tick. OnMarket refreshes every row.
            if (row.IsClosed)
            {
                // A closed market may have opened since.
                row.UpdateMarket(_session.Closed(row.Id));
            }
        }
    }

    public void OnMarket()
    {
        foreach (var row in _all)
        {
            row.UpdateMarket(_session.Closed(row.Id));
        }
    }

    /// <summary>
    /// Values are truncated toward the lower unit. For example, 59_999 gives "59s" and 90_000 gives
    /// "1m".
    /// </summary>
    public static string AgeText(long ms) => ms switch
    {
        < 1000 => "<1s",
        < 60_000 => $"{ms / 1000}s",
        < 3_600_000 => $"{ms / 60_000}m",
        _ => $"{ms / 3_600_000}h"
    };
}
