using BelraTor.Contracts.Client.V1;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BelraTor.Trader.Core
{
    /// <summary>
    /// Cursor-paginated trade history. Pages append deals and orders,
    /// de-duplicated by id; live deals can be merged in at the top.
    /// </summary>
    public sealed class TradeHistoryPager
    {
        public const int PageSize = 200;
        private readonly HashSet<long> seen = [];
        private int generation;

        public TradeHistoryKind Kind { get; private set; }
        public long FromUs { get; private set; }
        public long ToUs { get; private set; }
        public int SymbolId { get; private set; }
        public long Cursor { get; private set; }
        public bool Done { get; private set; }
        public bool Loading { get; private set; }
        public bool Started { get; private set; }
        public string? Error { get; private set; }
        public int Pages { get; private set; }
        public List<Deal> Deals { get; } = [];
        public List<HistoryOrder> Orders { get; } = [];
        public IEnumerable<Deal> VisibleDeals => SymbolId == 0
            ? Deals
            : Deals.Where(d => d.SymbolId == SymbolId);
        public IEnumerable<HistoryOrder> VisibleOrders => SymbolId == 0
            ? Orders
            : Orders.Where(o => o.SymbolId == SymbolId);

        /// <summary>Clears everything and invalidates in-flight loads, whose
        /// answers then arrive stale.</summary>
        public void Reset(TradeHistoryKind kind, long fromUs, long toUs,
            int symbolId)
        {
            // Bumping the generation makes a running LoadMoreAsync detect the change after its
            // await and leave without writing. Loading is cleared here because that run's finally
            // will not clear it.
            ++generation;
            Kind = kind;
            FromUs = fromUs;
            ToUs = toUs;
            SymbolId = symbolId;
            Deals.Clear();
            Orders.Clear();
            seen.Clear();
            Cursor = 0;
            Done = false;
            Loading = false;
            Started = false;
            Error = null;
            Pages = 0;
        }

        // True when the last page came back already filtered to the
        // requested symbol.
        public bool FilteredByKitchen { get; private set; }

        /// <summary>Loads pages until at least <paramref name="minNew"/>
        /// new visible rows arrived, the scan completes, <paramref name="maxPages"/>
        /// pages ran, or an error surfaced. Sequential: the cursor dictates the
        /// next request. Superseded runs (generation moved mid-await)
        /// return false without touching shared state.</summary>
        public async Task<bool> LoadMoreAsync(
            Func<TradeHistoryReq, Task<TradeHistoryAnswer>> fetch,
            int minNew = 1, int maxPages = 5)
        {
            // Only one run at a time, since each request needs the cursor the previous page
            // returned.
            if (Loading || Done)
                return false;
            var gen = generation;
            Loading = true;
            Started = true;
            Error = null;
            var added = 0;
            try
            {
                var pages = 0;
                while (!Done && pages < maxPages && added < minNew)
                {
                    var answer = await fetch(Request(Cursor, PageSize));
                    // Checked right after the await, before any mutation, so a stale page never
                    // lands in the new range.
                    if (gen != generation)
                        return false;
                    // An error ends the run but still returns true. Cursor is left unchanged, so
                    // the next call retries the same page.
                    if (answer.Response is not { } page)
                    {
                        Error = answer.Error ?? "unknown";
                        break;
                    }
                    // Already-held ids are skipped. Only rows passing the symbol filter count
                    // toward minNew, so hidden rows do not end the loop early.
                    foreach (var deal in page.Deals)
                        if (seen.Add(deal.Id))
                        {
                            Deals.Add(deal);
                            added += SymbolId == 0 || deal.SymbolId == SymbolId ? 1 : 0;
                        }
                    foreach (var order in page.Orders)
                        if (seen.Add(order.Id))
                        {
                            Orders.Add(order);
                            added += SymbolId == 0 || order.SymbolId == SymbolId ? 1 : 0;
                        }
                    // Reflects only the most recent page.
                    FilteredByKitchen = SymbolId != 0 && page.SymbolId == SymbolId;
                    Pages++;
                    Cursor = page.NextCursor;
                    // A zero cursor marks the end of the scan.
                    Done = page.NextCursor == 0;
                    pages++;
                }
                return true;
            }
            finally
            {
                // A superseded run leaves Loading to the run that replaced it.
                if (gen == generation)
                    Loading = false;
            }
        }

        /// <summary>Prepends live deals newer than any held one that fall
        /// inside an open-ended range. Returns how many rows were added.</summary>
        public int MergeLive(IEnumerable<Deal> recent)
        {
            // Live rows are merged only after a first load, into open-ended ranges (ToUs 0), and
            // never into order history.
            if (!Started || ToUs != 0 || Kind == TradeHistoryKind.TradeHistoryOrders)
                return 0;
            // Only deals with an id above the highest held one qualify.
            var newest = Deals.Count == 0 ? long.MinValue : Deals.Max(d => d.Id);
            var fresh = recent
                .Where(d => d.Id > newest && d.TimeUs >= FromUs
                            && (Kind != TradeHistoryKind.TradeHistoryTransactions || IsMoney(d))
                            && !seen.Contains(d.Id))
                .OrderByDescending(d => d.Id)
                .ToList();
            // With nothing held and the scan unfinished, live rows are left for the paging to
            // bring in, rather than being placed ahead of unfetched history.
            if (fresh.Count == 0 || (Deals.Count == 0 && !Done))
                return 0;
            foreach (var deal in fresh)
                seen.Add(deal.Id);
            // Newest first at the top, matching the descending sort.
            Deals.InsertRange(0, fresh);
            return fresh.Count;
        }

        public static bool IsMoney(Deal deal)
            => deal.Kind is >= 2 and <= 5;

        private TradeHistoryReq Request(long cursor, int limit) => new()
        {
            Kind = Kind, FromUs = FromUs, ToUs = ToUs, Cursor = cursor,
            Limit = limit, SymbolId = SymbolId,
        };

        /// <summary>Sequential scan for callers without row state: pages
        /// until completion, an error, or cancellation. Returns pages fetched
        /// and the stopping error (null = completed).</summary>
        public static async Task<(int Pages, string? Error)> ScanAsync(
            Func<TradeHistoryReq, Task<TradeHistoryAnswer>> fetch,
            TradeHistoryKind kind, long fromUs, long toUs,
            Action<TradeHistoryResp> onPage,
            CancellationToken cancel = default, int symbolId = 0)
        {
            long cursor = 0;
            var pages = 0;
            do
            {
                // Cancellation is checked only between pages and throws
                // OperationCanceledException. A fetch already in flight is not interrupted.
                cancel.ThrowIfCancellationRequested();
                var answer = await fetch(new TradeHistoryReq
                {
                    Kind = kind, FromUs = fromUs, ToUs = toUs,
                    Cursor = cursor, Limit = 500, SymbolId = symbolId,
                });
                // Stops on the first error, reporting the pages already handed to onPage.
                if (answer.Response is not { } page)
                    return (pages, answer.Error ?? "unknown");
                onPage(page);
                pages++;
                cursor = page.NextCursor;
            } while (cursor != 0);
            return (pages, null);
        }
    }
}
