/*
 * Sizes a trade from a signal. It checks the quote, the stop levels and the risk setting, turns
 * equity and a basis-point risk into a money amount, and picks the volume whose stop-loss loss,
 * plus twice the per-lot commission, fits that amount. Make returns either a filled plan or one
 * whose Problem is set, carrying whatever values were computed before the failing step.
 */
using BelraTor.Contracts.Client.V1;

namespace BelraTor.Trader.Core;

public enum SignalTradeProblem
{
    None,
    NoPrice,
    LevelsPassed,
    BadRisk,
    NoConversion,
    RiskTooSmall,
}

/// <summary>Every failure is a <see cref="SignalTradePlan"/> whose <see cref="Problem"/> says why: no price; signal already through SL or TP; risk 0 or over 100%; not convertible; or worth less than the minimum volume.</summary>
public sealed record SignalTradePlan(bool IsBuy, long Entry, long StopLoss, long TakeProfit, long RiskUnits, long LossPerLotUnits, long Volume, long LossUnits, long ProfitUnits, SignalTradeProblem Problem)
{
    public static SignalTradePlan Make(TradeCalc calc, SymbolInfo symbol, Quote quote, bool isBuy, long stopLoss, long takeProfit,
        long equityUnits, long riskBasisPoints, long? commissionPerLotUnits)
    {
        if (quote is null || quote.Bid <= 0 || quote.Ask <= 0 || equityUnits <= 0) return Bad(SignalTradeProblem.NoPrice);
        var entry = isBuy ? quote.Ask : quote.Bid;
        // Stops are checked against the closing-side price (bid for a buy, ask for a sell), and a
        // stop loss is required.
        if (!OrderRules.StopsValid(isBuy, isBuy ? quote.Bid : quote.Ask, stopLoss, takeProfit) || stopLoss <= 0) return Bad(SignalTradeProblem.LevelsPassed, entry);
        if (riskBasisPoints is <= 0 or > 10_000) return Bad(SignalTradeProblem.BadRisk, entry);

        // Int128 keeps the product from overflowing before the division; for example, 1,000,000
        // equity at 150 basis points gives 15,000.
        var risk = (long)((System.Int128)equityUnits * riskBasisPoints / 10_000);
        if (calc.ProfitUnits(symbol, OrderRules.ProfitDistance(isBuy, entry, stopLoss), Fixed.LotScale) is not { } per1)
            return Bad(SignalTradeProblem.NoConversion, entry, risk);
        // Negates the one-lot profit at the stop and adds commission for both sides of the trade.
        var lossPerLot = -per1 + 2 * (commissionPerLotUnits ?? 0);
        var volume = OrderRules.VolumeForRiskUnits(risk, lossPerLot, symbol.MinVolume, symbol.MaxVolume, symbol.VolumeStep);
        if (volume is not { } v) return Bad(SignalTradeProblem.RiskTooSmall, entry, risk, lossPerLot);
        // Scales the per-lot commission down to the chosen volume.
        var commission = 2 * (commissionPerLotUnits ?? 0) * v / Fixed.LotScale;
        var lossUnits = (calc.ProfitUnits(symbol, OrderRules.ProfitDistance(isBuy, entry, stopLoss), v) ?? 0) - commission;
        var profitUnits = takeProfit <= 0 ? 0
            : (calc.ProfitUnits(symbol, OrderRules.ProfitDistance(isBuy, entry, takeProfit), v) ?? 0) - commission;
        return new SignalTradePlan(isBuy, entry, stopLoss, takeProfit, risk, lossPerLot, v, lossUnits, profitUnits, SignalTradeProblem.None);

        // The stop and take-profit levels are kept, while volume, loss and profit stay zero.
        SignalTradePlan Bad(SignalTradeProblem problem, long entry = 0, long risk = 0, long perLot = 0) => new(isBuy, entry, stopLoss, takeProfit, risk, perLot, default, default, default, problem);
    }
}
