/*
 * Drives TradingSession against a BelraTor.Stubs TradingServer started for each test instance.
 * Each test runs inside _ui.Run, so the session's events and awaits go through the UiLoop.
 * SignedInAsync signs in with the demo-{login} password and waits until Metrics arrives, because
 * most tests read account state. UntilAsync polls for state that the server pushes later. ServerOf
 * starts a separate server from accounts-file text for tests that need their own symbols or
 * accounts.
 */
using BelraTor.Contracts.Client.V1;
using BelraTor.Stubs;
using BelraTor.Trader.Core;

namespace BelraTor.Tests.Session;

/// <summary>TradingSession's jobs against the stand-in trading server (stubs/TradingServer) and its sample accounts.</summary>
public sealed class TradingSessionTests : IDisposable
{
    private const string Device = "os=Linux;model=test;name=tests;app=BelraTor";
    /// <summary>
    /// The upper bound for every UntilAsync poll and for the sign-out calls that take a timeout.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Port 0 is passed to Start, and the actual address is read back from _server.Url.
    /// </summary>
    private readonly TradingServer _server = TradingServer.Start(0);
    internal readonly UiLoop _ui = new();

    /// <summary>
    /// Stops the server before the UI loop.
    /// </summary>
    public void Dispose()
    {
        _server.Dispose();
        _ui.Dispose();
    }

    /// <summary>
    /// Every sign-in targets this profile, or a copy of it with another server's Url.
    /// </summary>
    internal ServerProfile Server => new("Stand-in", _server.Url, IsDemoServer: true);

    internal async Task<TradingSession> SignedInAsync(TradingServer? server = null, long login = 1001)
    {
        var session = new TradingSession(_ui, Device);
        // The password follows the demo-{login} pattern used by the sample accounts, and a null
        // result means success.
        Assert.Null(await session.SignInAsync(server is null ? Server : Server with { Url = server.Url }, login, $"demo-{login}"));
        await UntilAsync(() => session.Metrics is not null);   // the account follows the sign-in's answer
        return session;
    }

    /// <summary>A stand-in of its own on these lines of an accounts file.</summary>
    private static TradingServer ServerOf(string accounts)
    {
        // The accounts text goes to a temporary file, which is deleted once Start returns, whether
        // or not Start succeeds.
        var file = Path.GetTempFileName();
        File.WriteAllText(file, accounts);
        try { return TradingServer.Start(0, file); }
        finally { File.Delete(file); }
    }

    internal static async Task UntilAsync(Func<bool> condition)
    {
        // Checks every 50 ms and throws TimeoutException once Wait has passed.
        for (var end = DateTime.UtcNow + Wait; !condition(); await Task.Delay(50))
            if (DateTime.UtcNow > end) throw new TimeoutException();
    }

    [Fact]
    public Task SignIn_ChecksPasswordAndSecondFactor_AndDemoSignupSignsIn() => _ui.Run(async () =>
    {
        var session = new TradingSession(_ui, Device);
        // A wrong password returns invalid_credentials and leaves the session Rejected. The same
        // session can then sign in properly.
        Assert.Equal("invalid_credentials", await session.SignInAsync(Server, 1001, "wrong"));
        Assert.Equal(LinkState.Rejected, session.State);
        Assert.Null(await session.SignInAsync(Server, 1001, "demo-1001"));
        Assert.Equal(LinkState.Online, session.State);
        Assert.True(session.IsDemoAccount && session.HasSessionToken);
        // 10_000_00000000 is written as 10,000 followed by eight decimal places.
        await UntilAsync(() => session.Balance == 10_000_00000000);

        var code = Totp.Code("JBSWY3DPEHPK3PXP", DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        // A TOTP code for the current second is passed for live account 1002, which then signs in
        // as a non-demo account.
        Assert.Null(await session.SignInAsync(Server, 1002, "live-1002", totpCode: code));
        Assert.False(session.IsDemoAccount);

        // A successful demo signup leaves the session Online under the new account's login.
        var demo = await session.DemoSignupAsync(Server, new DemoSignupReq { FirstName = "Sara", LastName = "Ali",
            Email = "sara@example.com", Phone = "+9647701234567", Country = "IQ", BirthDate = "1990-05-01", Lang = "en" });
        Assert.True(demo.Ok);
        Assert.Equal(demo.Account!.Login, session.Login);
        Assert.Equal(LinkState.Online, session.State);
    });

    [Fact]
    public Task SymbolsQuotesAndHistoryBarsArrive() => _ui.Run(async () =>
    {
        var session = await SignedInAsync();
        // Every listed symbol starts with a quote whose ask is above its bid.
        Assert.Equal(4, session.Symbols.Count);
        Assert.All(session.SymbolOrder, id => Assert.True(session.Quotes[id].Ask > session.Quotes[id].Bid));
        // Live quotes after the opening snapshot, from every open market.
        await UntilAsync(() => session.QuoteTicks.Count == session.Market.Values.Count(m => m.Tradable));

        var bars = await session.HistoryAsync(session.SymbolOrder[0], 3600, 300);
        Assert.Equal(300, bars.Count);
        // Consecutive bars are exactly 3600 s apart.
        Assert.All(bars.Zip(bars.Skip(1)), pair => Assert.Equal(pair.First.TimeSec + 3600, pair.Second.TimeSec));
    });

    [Fact]
    public Task MarketBuyAndClose_BookTheProfitOfTheServerPrices_AndHistoryPages() => _ui.Run(async () =>
    {
        var session = await SignedInAsync();
        var symbol = session.Symbols[session.SymbolOrder[0]];
        // After the id, symbol, type and side come volume 10_000 and zeros for price, stop-loss
        // and take-profit. The fill price becomes the position's open price.
        var open = await session.PlaceOrderAsync(Ids.New(), symbol.Id, OrderType.Market, Side.Buy, 10_000, 0, 0, 0);
        Assert.True(open.Accepted);
        Assert.Equal(open.Price, session.Positions[open.PositionId].OpenPrice);

        var close = await session.ClosePositionAsync(Ids.New(), open.PositionId, 0);
        Assert.True(close.Accepted);
        Assert.Empty(session.Positions);
        var deal = session.Deals.Single(d => d.Id == close.DealId);
        // The server's booked profit must equal Calc.ProfitUnits for the price move, and the
        // balance grows by that amount.
        Assert.Equal(session.Calc.ProfitUnits(symbol, close.Price - open.Price, 10_000), deal.Profit);
        Assert.Equal(10_000_00000000 + deal.Profit, session.Balance);

        // Deposit, in and out, newest first, two to a page.
        var first = (await session.TradeHistoryAsync(new TradeHistoryReq { Limit = 2 })).Response!;
        var second = (await session.TradeHistoryAsync(new TradeHistoryReq { Limit = 2, Cursor = first.NextCursor })).Response!;
        // The close and open deals fill the first page. The second page holds the deposit, and its
        // NextCursor of 0 ends the paging.
        Assert.Equal([close.DealId, open.DealId], first.Deals.Select(d => d.Id));
        Assert.Equal(0, second.NextCursor);
        var sums = HistorySums.Of(first.Deals.Concat(second.Deals));
        Assert.Equal((deal.Profit, 10_000_00000000), (sums.Profit, sums.Deposits));
    });

    [Fact]
    public Task PendingOrder_IsPlacedModifiedAndCancelled() => _ui.Run(async () =>
    {
        var session = await SignedInAsync();
        var id = session.SymbolOrder[0];
        var price = session.Quotes[id].Ask - 500;
        // A buy limit 500 points under the ask is accepted at the price it was placed with.
        var placed = await session.PlaceOrderAsync(Ids.New(), id, OrderType.BuyLimit, Side.Buy, 10_000, price, 0, 0);
        Assert.True(placed.Accepted);
        Assert.Equal(price, session.Orders[placed.OrderId].Price);

        // The modification lowers the price by 100 and sets a stop-loss 600 under the original
        // price.
        Assert.True((await session.ModifyOrderAsync(placed.OrderId, price - 100, price - 600, 0)).Accepted);
        Assert.Equal((price - 100, price - 600), (session.Orders[placed.OrderId].Price, session.Orders[placed.OrderId].Sl));
        // A price 5_000 over the original is refused with the reason InvalidPrice.
        Assert.Equal("InvalidPrice", (await session.ModifyOrderAsync(placed.OrderId, price + 5000, 0, 0)).Reason);

        Assert.True((await session.CancelOrderAsync(placed.OrderId)).Accepted);
        Assert.Empty(session.Orders);
    });

    [Fact]
    public Task Alert_IsSetAndDeleted() => _ui.Run(async () =>
    {
        var session = await SignedInAsync();
        var id = session.SymbolOrder[0];
        // Success returns null. Deleting the same alert again returns not_found.
        Assert.Null(await session.SetAlertAsync(id, AlertPrice.Bid, AlertCondition.Above, session.Quotes[id].Bid + 5000, "far above"));
        var alert = Assert.Single(session.Alerts);
        Assert.Null(await session.DeleteAlertAsync(alert.Id));
        Assert.Empty(session.Alerts);
        Assert.Equal("not_found", await session.DeleteAlertAsync(alert.Id));
    });

    [Fact]
    public Task DroppedConnection_ResumesWithItsToken() => _ui.Run(async () =>
    {
        var session = await SignedInAsync();
        var open = await session.PlaceOrderAsync(Ids.New(), session.SymbolOrder[0], OrderType.Market, Side.Sell, 1_000, 0, 0, 0);
        var token = session.SessionToken;
        var resynced = false;
        session.Resynced += () => resynced = true;
        // QaDropConnection cuts the link. Resynced fires once the session has reconnected, keeping
        // the same SessionToken and the open position, with no refused-token entry in the Journal.
        session.QaDropConnection();
        await UntilAsync(() => resynced);
        Assert.Equal(LinkState.Online, session.State);
        Assert.Equal(token, session.SessionToken);
        Assert.True(session.Positions.ContainsKey(open.PositionId));
        Assert.DoesNotContain(session.Journal, e => e.Message.Contains("token was refused"));
    });

    [Fact]
    public Task SignOut_EndsTheSessionAndItsToken() => _ui.Run(async () =>
    {
        var session = await SignedInAsync();
        var token = session.SessionToken;
        // After signing out everywhere, the old token is refused with invalid_session when used
        // with an empty password.
        Assert.True((await session.SignOutEverywhereAsync(false, Wait))!.Ok);
        Assert.Equal(LinkState.Offline, session.State);
        Assert.Equal("invalid_session", await session.SignInAsync(Server, 1001, string.Empty, token));

        // A token ended from another socket ends the session that holds it.
        session = await SignedInAsync();
        var ended = string.Empty;
        session.SessionEnded += (_, _, reason) => ended = reason;
        // EndTokenAsync ends the token from a separate connection. The session holding it gets
        // SessionEnded with a reason and turns Rejected.
        Assert.True(await TradingSession.EndTokenAsync(Server, 1001, session.SessionToken, false, Device, Wait));
        await UntilAsync(() => ended.Length > 0);
        Assert.Equal(LinkState.Rejected, session.State);

        // A sign-out while a sign-in is still connecting ends that sign-in's wait.
        var connecting = new TradingSession(_ui, Device);
        // The sign-in is not awaited, so SignOutAsync runs while it is still connecting. WaitAsync
        // bounds how long the test waits for signed_out.
        var pending = connecting.SignInAsync(Server, 1001, "demo-1001");
        await connecting.SignOutAsync();
        Assert.Equal("signed_out", await pending.WaitAsync(Wait));
    });

    /// <summary>
    /// Not written as a lambda body, because the server made by ServerOf must outlive _ui.Run and
    /// be disposed after it.
    /// </summary>
    [Fact]
    public async Task MarginCall_IsNoticed_AndTheMarginIsTradeCalcs_AtTheSymbolsCap()
    {
        // Gold is capped at 1:20 under the account's 1:100 and, unlike the sample's, always open.
        using var server = ServerOf("""
            account 2001 demo-2001 USD 100 10000.00 Demo\Standard
            symbol EURUSD Forex 5 100000 EUR USD 1.08500 12
            symbol XAUUSD Metals 2 100 XAU USD 2350.00 30 1 - 20
            """);
        await _ui.Run(async () =>
        {
            var session = await SignedInAsync(server, 2001);
            var bar = new MarginCallBar();
            session.MarginCallNoticed += bar.OnNotice;
            var (eurusd, xauusd) = (session.Symbols[session.SymbolOrder[0]], session.Symbols[session.SymbolOrder[1]]);
            // The account leverage of 100 holds for EURUSD, while gold gets its cap of 20.
            Assert.Equal((100, 20), (eurusd.EffectiveLeverage, xauusd.EffectiveLeverage));
            Assert.True((await session.PlaceOrderAsync(Ids.New(), xauusd.Id, OrderType.Market, Side.Buy, 1_000, 0, 0, 0)).Accepted);
            // The margin the server reports must equal the client's TradeCalc figure for the gold
            // buy.
            await UntilAsync(() => session.Metrics.Margin == session.Calc.MarginUnits(xauusd, Side.Buy, 1_000));
            // A buy whose margin is nearly all the free margin: the spread it pays takes the level under the call level.
            var volume = session.Metrics.FreeMargin * 9_950 / session.Calc.MarginUnits(eurusd, Side.Buy, 10_000)!.Value / eurusd.VolumeStep * eurusd.VolumeStep;
            Assert.True((await session.PlaceOrderAsync(Ids.New(), eurusd.Id, OrderType.Market, Side.Buy, volume, 0, 0, 0)).Accepted);
            await UntilAsync(() => bar.Visible);
            // The notice shows a margin level below 10_000 basis points, with margin above equity,
            // and levels of 100 and 50.
            Assert.True(bar.Notice!.MarginLevelBp < 10_000 && bar.Notice.Margin > bar.Notice.Equity);
            Assert.Equal((100, 50), (bar.Notice.MarginCallLevel, bar.Notice.StopOutLevel));
            // After the notice, the margin must still equal the client's sum over all open
            // positions.
            await UntilAsync(() => session.Metrics.Margin == session.Calc.AccountMarginUnits(session.Positions.Values));
        });
    }

    [Fact]
    public async Task Orders_AreRefusedOnAClosedMarket_AndWithoutARateForTheirProfit()
    {
        // EURUSD opens three days on; a EUR account has no rate for the francs USDCHF pays.
        using var server = ServerOf($"""
            account 2001 demo-2001 EUR 100 1000.00 Demo\Standard
            symbol EURUSD Forex 5 100000 EUR USD 1.08500 12 0 {((int)DateTime.UtcNow.DayOfWeek + 3) % 7}/00:00-24:00
            symbol USDCHF Forex 5 100000 USD CHF 0.90000 12
            """);
        await _ui.Run(async () =>
        {
            var session = await SignedInAsync(server, 2001);
            var (eurusd, usdchf) = (session.SymbolOrder[0], session.SymbolOrder[1]);
            // NextOpenMs is midnight UTC three days from today.
            Assert.Equal((MarketState.Closed, new DateTimeOffset(DateTime.UtcNow.Date.AddDays(3)).ToUnixTimeMilliseconds()),
                (session.Closed(eurusd)!.State, session.Closed(eurusd)!.NextOpenMs));
            Assert.True(session.CanTrade(usdchf));
            // The closed market refuses with MarketClosed. USDCHF is tradable but refused with
            // NoQuote.
            Assert.Equal("MarketClosed", (await session.PlaceOrderAsync(Ids.New(), eurusd, OrderType.Market, Side.Buy, 10_000, 0, 0, 0)).Reason);
            Assert.Equal("NoQuote", (await session.PlaceOrderAsync(Ids.New(), usdchf, OrderType.Market, Side.Buy, 10_000, 0, 0, 0)).Reason);
        });
    }

    [Fact]
    public Task AssistTicket_OpensItsSessionOnce_AndItsResumeTicketRejoins() => _ui.Run(async () =>
    {
        var session = new TradingSession(_ui, Device);
        // An assist ticket signs in without a session token, and the session receives the manager
        // details, an end time in the future and a non-empty ResumeTicket.
        Assert.Null(await session.AssistSignInAsync(Server, 1001, "4F7Q-9KXD"));
        Assert.Equal((9001L, "Support Desk", false), (session.Assist!.ManagerLogin, session.Assist.ManagerName, session.HasSessionToken));
        Assert.True(session.Assist.EndsMs > DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() && session.Assist.ResumeTicket.Length > 0);
        var resynced = false;
        session.Resynced += () => resynced = true;
        // After the drop, the session resyncs, and a fresh session using the same ticket is
        // refused with invalid_ticket.
        session.QaDropConnection();
        await UntilAsync(() => resynced);
        Assert.Equal("invalid_ticket", await new TradingSession(_ui, Device).AssistSignInAsync(Server, 1001, "4F7Q-9KXD"));
    });

    [Fact]
    public Task DealerAccount_MarketOrderWaits_ThenIsFilledOrRejected() => _ui.Run(async () =>
    {
        var session = new TradingSession(_ui, Device);
        // Account 1003 places market orders that wait for a dealer decision.
        Assert.Null(await session.SignInAsync(Server, 1003, "demo-1003"));
        await UntilAsync(() => session.Metrics is not null);
        var decided = new List<DealerRequest>();
        // DealerChanged fires on each change, and only the decided requests are kept.
        session.DealerChanged += request => { if (!request.IsPending) decided.Add(request); };
        var id = session.SymbolOrder[0];
        Assert.True((await session.PlaceOrderAsync(Ids.New(), id, OrderType.Market, Side.Buy, 10_000, 0, 0, 0)).AwaitingDealer);
        Assert.True((await session.PlaceOrderAsync(Ids.New(), id, OrderType.Market, Side.Buy, 1_000_000, 0, 0, 0)).AwaitingDealer);
        await UntilAsync(() => decided.Count == 2);
        // The filled request's FillPrice becomes the open price of its position. The 1_000_000
        // order is rejected with NoMoney.
        Assert.Equal(decided[0].FillPrice, session.Positions[decided[0].PositionId].OpenPrice);
        Assert.Equal((DealerRequest.Filled, DealerRequest.Rejected, "NoMoney"), (decided[0].Status, decided[1].Status, decided[1].Reason));
    });
}
