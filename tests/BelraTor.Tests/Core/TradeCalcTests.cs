using BelraTor.Contracts.Client.V1;

namespace BelraTor.Tests.Core;

public class TradeCalcTests
{
    [Fact]
    public void Profit_at_the_closing_side_in_account_currency()
    {
        var calc = Samples.Calc();
        var buy = new Position { SymbolId = 1, Side = Side.Buy, Volume = 10_000, OpenPrice = 108_000 };
        Assert.Equal(500m, calc.Profit(buy));
        // 1000 JPY points on a lot is 100,000 JPY, converted at the USDJPY ask.
        Assert.Equal(666.58m, Math.Round(calc.Profit(Samples.UsdJpy, 1_000, 10_000)!.Value, 2));
    }

    [Fact]
    public void Margin_converts_from_the_margin_currency_and_nets_hedges()
    {
        var calc = Samples.Calc();
        // 100,000 EUR at 1:100 is 1,000 EUR, bought at the ask of 1.08510.
        Assert.Equal(108_510_000_000, calc.MarginUnits(Samples.EurUsd, Side.Buy, 10_000));
        Position Leg(Side side) => new() { SymbolId = 1, Side = side, Volume = 10_000 };
        Assert.Equal(1085.10m, calc.AccountMargin([Leg(Side.Buy), Leg(Side.Sell)]));
    }
}
