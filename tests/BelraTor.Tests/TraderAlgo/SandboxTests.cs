/*
 * Launches compiled algos as separate processes and checks what comes back: indicator metadata and
 * outputs, storage calls, and how a run ends on an exception, an endless loop or unbounded
 * allocation. Each test starts its own process and disposes it asynchronously, and a run that ends
 * surfaces as AlgoStoppedException from the awaited call.
 */
using BelraTor.Algo.Hosting;
using BelraTor.Trader.Algo;

namespace BelraTor.Tests.TraderAlgo;

/// <summary>Algos in the real sandbox host, found where the app looks for it (algohost/ beside it).</summary>
public class SandboxTests
{
    private static readonly SymbolDto Symbol = new("EURUSD", 5, 100_000, 100, 1_000_000, 100, "EUR", "USD", 0, 0);

    private static StartMsg Start(BarDto[] bars) =>
        new([], Symbol, "H1", bars, new AccountDto(0, 0, 0, 0, "USD", 100, [], []), bars[^1].T, false);

    [Fact]
    public async Task IndicatorTemplateRunsInTheSandboxAndItsAverageComesBack()
    {
        await using var algo = await AlgoProcess.LaunchAsync(Fixtures.Compile(AlgoTemplates.Indicator), "average");
        Assert.Equal(("indicator", "My average"), (algo.Meta!.Kind, algo.Meta.Name));

        var bars = Fixtures.Rising(30, 10);
        var outputs = await algo.StartAsync(Start(bars) with { Params = new() { ["Period"] = 4 } });
        var average = outputs.Values[0];
        Assert.True(double.IsNaN(average[2]));
        // Period 4 averages the four closes ending at the index, so index 9 uses bars 6 to 9, with
        // closes scaled by 100_000. Index 2 has only three bars up to it, hence NaN.
        Assert.Equal(bars[6..10].Average(b => b.C) / 100_000, average[9], 12);
        Assert.True(algo.PeakMemory > 0);
    }

    [Fact]
    public async Task DeletingFromStorageBeforeAnySaveDoesNothing()
    {
        var robot = "[Robot(\"Tidy\")]\npublic class Tidy : Robot\n{\n    protected override void OnStart() => Storage.Delete(\"state\");\n}\n";
        // The name is unique per run, so no earlier save under it can exist, and the delete must
        // not end the algo.
        await using var algo = await AlgoProcess.LaunchAsync(Fixtures.Compile(robot), "never-saved-" + Guid.NewGuid().ToString("N"));
        await algo.StartAsync(Start(Fixtures.Rising(5, 10)));
        Assert.Null(algo.Ended);
    }

    [Fact]
    public async Task ExceptionEndsTheAlgoWithItsLine()
    {
        await using var algo = await AlgoProcess.LaunchAsync(
            Fixtures.Compile(AlgoCompilerTests.Lines("var text = \"x\" + index;", "var x = int.Parse(text);")), "throws");
        var ended = await Assert.ThrowsAsync<AlgoStoppedException>(() => algo.StartAsync(Start(Fixtures.Rising(5, 10))));
        Assert.Equal((AlgoEnd.Error, 6), (ended.End, ended.Line));
    }

    [Fact]
    public async Task EndlessLoopEndsAsTimeout()
    {
        await using var algo = await AlgoProcess.LaunchAsync(
            Fixtures.Compile(AlgoCompilerTests.Lines("while (true) { }")), "loop",
            timeouts: new AlgoTimeouts { Start = TimeSpan.FromMilliseconds(500) });
        var ended = await Assert.ThrowsAsync<AlgoStoppedException>(() => algo.StartAsync(Start(Fixtures.Rising(5, 10))));
        Assert.Equal(AlgoEnd.Timeout, ended.End);
    }

    [Fact]
    public async Task RunawayAllocationEndsAsMemory()
    {
        await using var algo = await AlgoProcess.LaunchAsync(
            Fixtures.Compile(AlgoCompilerTests.Lines("var hoard = new List<long[]>();", "while (true) hoard.Add(new long[1_000_000]);")),
            "hoard", new SandboxLimits { HeapBytes = 64L * 1024 * 1024, MemoryBytes = 256L * 1024 * 1024 });
        var ended = await Assert.ThrowsAsync<AlgoStoppedException>(() => algo.StartAsync(Start(Fixtures.Rising(5, 10))));
        Assert.Equal(AlgoEnd.Memory, ended.End);
    }
}
