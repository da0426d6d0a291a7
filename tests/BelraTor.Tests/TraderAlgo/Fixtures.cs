using BelraTor.Algo.Hosting;
using BelraTor.Trader.Algo;
using Con = BelraTor.Contracts.Client.V1;

namespace BelraTor.Tests.TraderAlgo;

/// <summary>A five-digit symbol quoted in the account currency, and bars made up for it.</summary>
internal static class Fixtures
{
    public static Con.SymbolInfo Symbol() => new()
    {
        Id = 1, Name = "EURUSD", Digits = 5, ContractSize = 100_000,
        MinVolume = 100, MaxVolume = 1_000_000, VolumeStep = 100,
        BaseCcy = "EUR", ProfitCcy = "USD", MarginCcy = "USD",
    };

    /// <summary>H1 bars whose closes climb by step points each hour from 1.10000.</summary>
    public static BarDto[] Rising(int count, long step) => Enumerable.Range(0, count)
        .Select(i => new BarDto(1_700_000_000_000L + i * 3_600_000L, 110_000 + i * step, 110_000 + (i + 1) * step + 5,
            110_000 + i * step - 5, 110_000 + (i + 1) * step, 10)).ToArray();

    public static CompileResult Compile(string source)
    {
        var result = AlgoCompiler.Compile(source, "BelraTorAlgo");
        Assert.True(result.Success, string.Join("\n", result.Errors));
        return result;
    }
}
