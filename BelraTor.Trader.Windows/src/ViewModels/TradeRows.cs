using System.Globalization;

using CommunityToolkit.Mvvm.ComponentModel;

using BelraTor.Trader.Windows.Localization;

namespace BelraTor.Trader.Windows.ViewModels;

/// <summary>
/// What a live row is: a position the server holds, an order waiting to execute or a request
/// still being answered.
/// </summary>
public enum TradeRowKind
{
    Position,
    Order,
    Request
}

/// <summary>
/// A live row of the trade tables. The quote, swap, profit, trade rights and market note change
/// while the row is shown; the rest is set when the row is built.
/// </summary>
public sealed partial class TradeRow : ObservableObject
{
    /// <summary>
    /// Required, so every row is built with a key; it cannot change afterwards.
    /// </summary>
    public required string Key { get; init; }
    public TradeRowKind Kind { get; init; }
    public long Ticket { get; init; }
    public int SymbolId { get; init; }

    /// <summary>True for a buy.</summary>
    public bool IsBuy { get; init; }

    /// <summary>
    /// These observable properties raise PropertyChanged through their generated setters, so bound
    /// cells follow updates while the row is shown.
    /// </summary>
    [ObservableProperty]
    public partial string Current { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string Swap { get; set; } = string.Empty;

    /// <summary>The floating result of the row.</summary>
    [ObservableProperty]
    public partial string Profit { get; set; } = string.Empty;

    [ObservableProperty]
    public partial bool IsGain { get; set; }

    [ObservableProperty]
    public partial bool IsLoss { get; set; }

    [ObservableProperty]
    public partial bool IsUnknown { get; set; }

    /// <summary>
    /// Whether the row may be traded; an order can be closed regardless, a position only while
    /// this holds.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanClose))]
    public partial bool CanTrade { get; set; } = true;

    /// <summary>The account it belongs to cannot trade at all: no row of it can be closed.</summary>
    public bool Locked { get; init; }

    /// <summary>
    /// Locked always wins. Otherwise an order may be closed whatever CanTrade says, and a position
    /// only while CanTrade holds. Changes to CanTrade raise a change for this too; Locked is set
    /// once, so it needs none.
    /// </summary>
    public bool CanClose => !Locked && (Kind is TradeRowKind.Order || CanTrade);
    /// <summary>
    /// Looked up on every read, so the text follows the current localization.
    /// </summary>
    public string CloseTip => Locked ? Loc.Get("ReadOnly_Trade") : Loc.Get("Close");
    public bool IsPosition => Kind is TradeRowKind.Position;
    public bool IsOrder => Kind is TradeRowKind.Order;
    public bool IsRequest => Kind is TradeRowKind.Request;
    /// <summary>
    /// A ticket of 0 shows as an empty cell, not "0".
    /// </summary>
    public string TicketText => Ticket == 0 ? string.Empty : Ticket.ToString(CultureInfo.InvariantCulture);
    public string Symbol { get; init; } = string.Empty;
    public string Time { get; init; } = string.Empty;
    public string Type { get; init; } = string.Empty;
    public string Volume { get; init; } = string.Empty;
    public string Price { get; init; } = string.Empty;
    public string Sl { get; init; } = string.Empty;
    public string Tp { get; init; } = string.Empty;

    /// <summary>An order's limit price.</summary>
    public string Limit { get; init; } = string.Empty;

    /// <summary>An order's expiry.</summary>
    public string Expiry { get; init; } = string.Empty;

    /// <summary>The trailing stop of a position.</summary>
    public string Trailing { get; init; } = string.Empty;

    /// <summary>The state of a market order that is still being worked.</summary>
    [ObservableProperty]
    public partial string MarketNote { get; set; } = string.Empty;
}

/// <summary>A row of the account report's deal history.</summary>
public sealed class HistoryRow
{
    /// <summary>
    /// The displayed fields are text, which would sort wrongly; order rows by SortUs instead.
    /// </summary>
    public string Time { get; init; } = string.Empty;
    public string Ticket { get; init; } = string.Empty;
    public string Symbol { get; init; } = string.Empty;

    /// <summary>The symbol the deal was made in.</summary>
    public int SymbolId { get; init; }

    public string Type { get; init; } = string.Empty;
    public string Direction { get; init; } = string.Empty;
    public string Volume { get; init; } = string.Empty;
    public string Price { get; init; } = string.Empty;
    public string Second { get; init; } = string.Empty;
    public string Third { get; init; } = string.Empty;
    public string Commission { get; init; } = string.Empty;
    public string Swap { get; init; } = string.Empty;
    public string Profit { get; init; } = string.Empty;
    public bool IsGain { get; init; }
    public bool IsLoss { get; init; }

    /// <summary>The sort key of the row.</summary>
    public long SortUs { get; init; }
}
