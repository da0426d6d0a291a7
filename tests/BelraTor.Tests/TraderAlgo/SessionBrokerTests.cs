/*
 * Starts a compiled robot against a signed-in trading session and follows one round trip. Its buy
 * must reach the server, and closing it must book the deal's profit into the balance. After the
 * session signs in to another account, the robot's next order must be refused. Trade work from the
 * robot is run back on the test's UI runner through onUi, and the robot's prints are collected in
 * log.
 */
using BelraTor.Algo.Hosting;
using BelraTor.Stubs;
using BelraTor.Tests.Session;
using BelraTor.Trader.Algo;

namespace BelraTor.Tests.TraderAlgo;

/// <summary>A robot in the sandbox trading a session signed in to the stand-in server, as the app starts it.</summary>
public sealed class SessionBrokerTests : IDisposable
{
    /// <summary>
    /// Reuses the session tests' server, sign-in and UI runner; disposing this class disposes them.
    /// </summary>
    private readonly TradingSessionTests _live = new();

    public void Dispose() => _live.Dispose();

    [Fact]
    public Task RobotOpensAndClosesOnTheServer_AndIsDetachedOnceTheAccountChanges() => _live._ui.Run(async () =>
    {
        var session = await _live.SignedInAsync();
        var symbol = session.Symbols[session.SymbolOrder[0]];
        var log = new List<string>();
        // OnStart buys at once, so a position exists as soon as StartAsync returns. Each tick then
        // closes the position if one is open and otherwise buys. Said turns a failed result into
        // its error text, which is what the log records.
        await using var robot = await RobotRunner.StartAsync(Fixtures.Compile("""
            [Robot("Round trip")]
            public class RoundTrip : Robot
            {
                protected override void OnStart() => Print(Said("bought", Buy(0.01)));
                protected override void OnTick() => Print(Positions.Count > 0 ? Said("closed", ClosePosition(Positions[0])) : Said("bought", Buy(0.01)));
                static string Said(string done, TradeResult result) => result.IsSuccessful ? done : result.Error;
            }
            """), "round-trip", new SessionBroker(session, symbol.Id), "H1", [], [], new RobotLimits(), false, log.Add,
            onUi: async work => { TradeReplyMsg? reply = null; await _live._ui.Run(async () => reply = await work()); return reply!; });

        var position = Assert.Single(session.Positions.Values);
        // A 0.01 lot order arrives as volume 100.
        Assert.Equal((symbol.Id, 100L), (position.SymbolId, position.Volume));
        Assert.True(robot.Bridge.Positions.ContainsKey(position.Id));

        var quote = session.Quotes[symbol.Id];
        Assert.True(await robot.TickAsync(session.ServerNowUs / 1000, quote.Bid, quote.Ask));
        Assert.Empty(session.Positions);
        var deal = session.Deals.Last(d => d.PositionId == position.Id);
        Assert.Equal(session.Calc.ProfitUnits(symbol, deal.Price - position.OpenPrice, 100), deal.Profit);
        // The balance moves from the first account's starting value by exactly the deal's profit.
        Assert.Equal(10_000_00000000 + deal.Profit, session.Balance);

        // Signed in to another account, the robot's next order is refused and lands nowhere.
        Assert.Null(await session.SignInAsync(_live.Server, 1002, "live-1002",
            totpCode: Totp.Code("JBSWY3DPEHPK3PXP", DateTimeOffset.UtcNow.ToUnixTimeSeconds())));
        await TradingSessionTests.UntilAsync(() => session.Balance == 5_000_00000000);
        // TickAsync still returns true: the refused buy comes back to the robot as a failed result
        // and lands in the log, without ending the run.
        Assert.True(await robot.TickAsync(session.ServerNowUs / 1000, quote.Bid, quote.Ask));
        Assert.Empty(session.Positions);
        Assert.Equal(["bought", "closed", "The robot account has changed."], log);
    });
}
