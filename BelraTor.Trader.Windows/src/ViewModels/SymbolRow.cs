using CommunityToolkit.Mvvm.ComponentModel;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Windows.Localization;
using System.Windows.Media;

namespace BelraTor.Trader.Windows.ViewModels;

/// <summary>One row of a symbol board — live bid/ask cells, favourite star, market note and daily change
/// percent.</summary>
public sealed partial class SymbolRow(SymbolInfo info) : ObservableObject
{
    public SymbolInfo Info { get; } = info;
    public int Id => Info.Id;
    public string Name => Info.Name;
    public ImageSource? Icon => Views.AssetIcons.For(Info);
    public string Path => Info.Path;

    /// <summary>
    /// These plain fields raise no change events, so call UpdateDaily after changing ShownBid or
    /// PrevClose.
    /// </summary>
    internal long ShownBid;
    internal long ShownAsk;
    internal long PrevClose;

    [ObservableProperty]
    public partial string Bid { get; set; } = "—";

    [ObservableProperty]
    public partial string Ask { get; set; } = "—";

    [ObservableProperty]
    public partial string Spread { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string Age { get; set; } = string.Empty;

    [ObservableProperty]
    public partial bool IsUp { get; set; }

    [ObservableProperty]
    public partial bool IsDown { get; set; }

    [ObservableProperty]
    public partial bool IsStale { get; set; }

    [ObservableProperty]
    public partial bool IsFavorite { get; set; }

    /// <summary>The exchange is closed.</summary>
    [ObservableProperty]
    public partial bool IsClosed { get; set; }

    /// <summary>Why the market is closed — shown in the Change column in place of the daily change.</summary>
    [ObservableProperty]
    public partial string MarketNote { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string MarketDetail { get; set; } = string.Empty;

    /// <summary>Sets the closed flag and the short and long market notes from the market status.</summary>
    internal void UpdateMarket(MarketStatus? closed)
    {
        // Any non-null status counts as closed. Both notes are recomputed on every call, null
        // included.
        IsClosed = closed is not null;
        MarketNote = Loc.Market(closed, true);
        MarketDetail = Loc.Market(closed, false);
    }

    /// <summary>Whether the row has a market note.</summary>
    public bool HasMarketNote => MarketNote.Length > 0;

    /// <summary>What the Change column shows: the market note when there is one, else the daily change.</summary>
    public string ChangeText => HasMarketNote ? MarketNote : DailyChange;

    /// <summary>The star glyph — filled for a favourite, open otherwise.</summary>
    public string FavoriteGlyph => IsFavorite ? "★" : "☆";

    [ObservableProperty]
    public partial string DailyChange { get; set; } = string.Empty;

    [ObservableProperty]
    public partial bool DailyUp { get; set; }

    [ObservableProperty]
    public partial bool DailyDown { get; set; }

    /// <summary>The daily change percent the colour of the change column follows.</summary>
    [ObservableProperty]
    public partial decimal? DailyValue { get; private set; }

    /// <summary>Recompute the daily change from the shown bid against the previous close; empty while
    /// unknown.</summary>
    internal void UpdateDaily()
    {
        // A null percent leaves the text empty, and both flags false, since lifted comparisons
        // with null are false. E.g. 1.234 shows "+1.23%", -0.5 shows "-0.50%" and zero "0.00%".
        DailyValue = MarketWatchViewModel.DailyChangePercent(ShownBid, PrevClose);
        DailyChange = DailyValue is { } pct ? pct.ToString("+0.00;-0.00;0.00", System.Globalization.CultureInfo.InvariantCulture) + "%" : string.Empty;
        DailyUp = DailyValue > 0;
        DailyDown = DailyValue < 0;
    }

    partial void OnIsFavoriteChanged(bool value)
    {
        OnPropertyChanged(nameof(FavoriteGlyph));
    }

    /// <summary>
    /// HasMarketNote and ChangeText are computed, so their change events must be raised here; a new
    /// dependency on MarketNote needs the same.
    /// </summary>
    partial void OnMarketNoteChanged(string value)
    {
        OnPropertyChanged(nameof(HasMarketNote));
        OnPropertyChanged(nameof(ChangeText));
    }

    /// <summary>
    /// ChangeText falls back to the daily change when there is no market note, so it must refresh
    /// here too.
    /// </summary>
    partial void OnDailyChangeChanged(string value)
    {
        OnPropertyChanged(nameof(ChangeText));
    }
}
