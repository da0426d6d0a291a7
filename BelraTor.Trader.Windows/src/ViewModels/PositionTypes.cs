/*
 * Pairs a risk result with display settings, turns its limit reason into localized text, and
 * describes an order with integer volume and prices.
 */
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Localization;

namespace BelraTor.Trader.Windows.ViewModels;

public sealed record PositionFigures(RiskResult Result, bool Live, string Currency, int Digits)
{
    /// <summary>
    /// Only Min inserts a figure, the minimum-volume risk formatted by Fixed.Money followed by the
    /// currency; any limit not listed here gives an empty string.
    /// </summary>
    public static string LimitText(PositionFigures f) => f.Result.Limit switch
    {
        RiskLimit.Margin => Loc.Get("Position_CutByMargin"),
        RiskLimit.Max => Loc.Get("Position_CutByMax"),
        RiskLimit.Min => Loc.Format("Position_BelowMin", Fixed.Money(f.Result.MinVolumeRisk, false) + " " + f.Currency),
        RiskLimit.NoMargin => Loc.Get("Position_NoMargin"),
        RiskLimit.WrongStop => Loc.Get("Position_WrongStop"),
        RiskLimit.WrongTarget => Loc.Get("Position_WrongTarget"),
        _ => string.Empty
    };
}

public sealed record PositionOrder(OrderType Type, Side Side, long Volume, long Price, long Sl, long Tp);
