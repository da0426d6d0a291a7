/*
 * Checks two account summaries: Exposure.Compute nets positions into per-currency amounts using
 * each symbol's base and profit currencies, and HistorySums.Of totals deals by their Kind.
 */
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;

namespace BelraTor.Tests.Core;

public class AccountSumsTests
{
    [Fact]
    public void Exposure_nets_each_currency_largest_first()
    {
        var symbols = new Dictionary<int, SymbolInfo> { [1] = Samples.EurUsd, [2] = Samples.UsdJpy };
        Position[] positions =
        [
            new() { SymbolId = 1, Side = Side.Buy, Volume = 10_000, OpenPrice = 108_000 },
            new() { SymbolId = 2, Side = Side.Sell, Volume = 5_000, OpenPrice = 150_000 },
        ];
        var lines = Exposure.Compute(positions, symbols);
        Assert.Equal(["JPY", "USD", "EUR"], lines.Select(l => l.Asset));
        // Buying 10_000 EURUSD at 108_000 gives +100_000 EUR and −108_000 USD. Selling 5_000
        // USDJPY at 150_000 gives −50_000 USD and +7_500_000 JPY. USD nets to −158_000 over both
        // positions, and the lines are ordered by size regardless of sign.
        Assert.Equal((7_500_000m, -158_000m, 100_000m), (lines[0].Amount, lines[1].Amount, lines[2].Amount));
        Assert.Equal(2, lines[1].Positions);
    }

    [Fact]
    public void History_sums_sort_each_deal_kind()
    {
        Deal[] deals =
        [
            new() { Kind = 1, Profit = 500, Swap = -2, Commission = -7 },
            new() { Kind = 2, Profit = 1_000 },
            new() { Kind = 3, Profit = -300 },
            new() { Kind = 4, Profit = 50 },
            new() { Kind = 5, Profit = 5 },
        ];
        // Each Kind from 1 to 5 fills its own slot. Swap and commission come only from the Kind 1
        // deal, and they follow its profit in the record.
        Assert.Equal(new HistorySums(500, -2, -7, 1_000, -300, 50, 5), HistorySums.Of(deals));
    }
}
