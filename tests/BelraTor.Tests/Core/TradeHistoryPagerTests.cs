/*
 * Tests TradeHistoryPager: LoadMoreAsync follows NextCursor through pages, drops repeated deals
 * and stops at cursor 0. VisibleDeals filters by the symbol given to Reset, MergeLive puts new
 * live deals in front, and a Reset made during a load discards the page that arrives late.
 */
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;

namespace BelraTor.Tests.Core;

public class TradeHistoryPagerTests
{
    /// <summary>
    /// TimeUs equals the id, so a higher id is a newer deal.
    /// </summary>
    static Deal D(long id, int symbol = 1, int kind = 1) => new() { Id = id, SymbolId = symbol, Kind = kind, TimeUs = id };

    [Fact]
    public async Task Pages_follow_the_cursor_drop_repeats_and_merge_live_deals()
    {
        // The first page is fetched at cursor 0. The page at cursor 5 repeats deal 8 and ends the
        // paging with cursor 0.
        var pages = new Dictionary<long, TradeHistoryResp>
        {
            [0] = new() { Deals = { D(9), D(8, 2) }, NextCursor = 5 },
            [5] = new() { Deals = { D(8, 2), D(7) }, NextCursor = 0 },
        };
        var asked = new List<TradeHistoryReq>();
        Task<TradeHistoryAnswer> Fetch(TradeHistoryReq req) { asked.Add(req); return Task.FromResult(new TradeHistoryAnswer(pages[req.Cursor], null)); }

        var pager = new TradeHistoryPager();
        // Reset's last argument of 1 becomes SymbolId in each request, and the pager asks with
        // Limit 200.
        pager.Reset(TradeHistoryKind.TradeHistoryDeals, 0, 0, 1);
        Assert.True(await pager.LoadMoreAsync(Fetch, minNew: 2));
        Assert.Equal([9L, 8L, 7L], pager.Deals.Select(d => d.Id));
        // Deal 8 belongs to symbol 2, so it is kept in Deals but not in VisibleDeals.
        Assert.Equal([9L, 7L], pager.VisibleDeals.Select(d => d.Id));
        Assert.True(pager.Done);
        Assert.Equal((1, 200), (asked[0].SymbolId, asked[0].Limit));
        // Deal 9 is already held, so only deal 10 counts, and it goes first.
        Assert.Equal(1, pager.MergeLive([D(10), D(9)]));
        Assert.Equal(10, pager.Deals[0].Id);
    }

    [Fact]
    public async Task An_error_keeps_the_cursor_and_a_reset_drops_a_late_page()
    {
        var pager = new TradeHistoryPager();
        pager.Reset(TradeHistoryKind.TradeHistoryDeals, 0, 0, 0);
        await pager.LoadMoreAsync(_ => Task.FromResult(new TradeHistoryAnswer(null, "rate_limited")));
        // An error answer stores its code and leaves Cursor and Done as they were, so a retry asks
        // for the same page.
        Assert.Equal(("rate_limited", 0L, false), (pager.Error, pager.Cursor, pager.Done));

        var late = new TaskCompletionSource<TradeHistoryAnswer>();
        var loading = pager.LoadMoreAsync(_ => late.Task);
        // The Reset lands while the fetch is pending, so the page that arrives afterwards is
        // dropped and LoadMoreAsync returns false.
        pager.Reset(TradeHistoryKind.TradeHistoryOrders, 0, 0, 0);
        late.SetResult(new TradeHistoryAnswer(new TradeHistoryResp { Deals = { D(1) } }, null));
        Assert.False(await loading);
        Assert.Empty(pager.Deals);
    }
}
