/*
 * Runs two trading steps against the session: one through the chart's one-click strip, one through
 * the order ticket with SL and TP. Each trade is paced, snapshots the existing position ids, times
 * the command until a new id appears, records a pass or fail step with details, and appends a row
 * to the latency list.
 */
using System.Diagnostics;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Services;

public sealed partial class QaRunner
{
    /// <summary>Trades from the chart's one-click strip, then waits for the new position in the session and the trade list; the step records how long it took to show.</summary>
    private async Task<long?> OneClickAsync(ChartViewModel chart, string side, string volume)
    {
        await PaceAsync();
        chart.OneClickVolume = volume;
        // Any id missing from this snapshot after the command is taken as the new position.
        var before = Session.Positions.Keys.ToHashSet();
        var clock = Stopwatch.StartNew();
        await chart.OneClickCommand.ExecuteAsync(side);
        // The new ticket must appear both in the session and as a position row in the toolbox
        // trade list before the timing stops.
        await Until(() => Session.Positions.Keys.Any(k => !before.Contains(k))
            && Main.Toolbox.Trade.Any(r => r.IsPosition && !before.Contains(r.Ticket)), 8000);
        var shownMs = clock.ElapsedMilliseconds;
        // FirstOrDefault yields 0 when nothing new appeared, which fails the step and makes the
        // method return null.
        var id = Session.Positions.Keys.FirstOrDefault(k => !before.Contains(k));
        Step($"{side} {volume} {chart.SymbolName} from the chart", id != 0,
            id == 0
                ? Main.Notice
                : $"#{id} at {Fixed.Price(Session.Positions[id].OpenPrice, chart.Symbol.Digits)}, shown after {shownMs} ms; {Main.Notice}");
        // The one-click path has no round-trip figure, so 0 is recorded in its place.
        latencies.Add(($"{side} {volume} {chart.SymbolName}", 0, shownMs));
        return id != 0 ? id : null;
    }

    /// <summary>Trades through the order ticket with SL and TP set in pips from the current quote; the first symbol's ticket is also captured as a screenshot.</summary>
    private async Task<OrderOutcome?> TicketAsync(SymbolInfo symbol, bool buy, string volume, int slPips, int tpPips)
    {
        await PaceAsync();
        Main.OpenTicket(symbol.Name);
        await Frames(3);
        var ticket = Main.Ticket.ViewModel;
        ticket.ExecutionIndex = 0;
        ticket.VolumeText = volume;
        var quote = Session.Quotes[symbol.Id];
        var pip = Fixed.PipPoints(symbol.Digits);
        // A buy's SL sits below the bid and its TP above it. A sell's SL sits above the ask and
        // its TP below it, each offset by the pip count times the pip size.
        ticket.SlText = Fixed.Price(buy ? quote.Bid - slPips * pip : quote.Ask + slPips * pip, symbol.Digits);
        ticket.TpText = Fixed.Price(buy ? quote.Bid + tpPips * pip : quote.Ask - tpPips * pip, symbol.Digits);
        // This waits until the ticket enables the chosen side, so the command is not sent while
        // disabled.
        await Until(() => buy ? ticket.CanBuy : ticket.CanSell, 5000);
        var before = Session.Positions.Keys.ToHashSet();
        var clock = Stopwatch.StartNew();
        await (buy ? ticket.BuyCommand : ticket.SellCommand).ExecuteAsync(null);
        await Until(() => Session.Positions.Keys.Any(k => !before.Contains(k)), 8000);
        var shownMs = clock.ElapsedMilliseconds;
        var outcome = ticket.LastOutcome;
        var id = Session.Positions.Keys.FirstOrDefault(k => !before.Contains(k));
        // The step passes only if the order was accepted, a new position exists, and both its SL
        // and TP are nonzero.
        Step($"{(buy ? "buy" : "sell")} {volume} {symbol.Name} with SL/TP from the ticket",
            (outcome?.Accepted ?? false) && id != 0 && Session.Positions[id].Sl != 0 && Session.Positions[id].Tp != 0,
            $"{ticket.ResultText}; round trip {outcome?.RoundTripMs} ms, inside the kitchen {outcome?.InsideKitchenUs} µs, shown after {shownMs} ms");
        // -1 marks a missing outcome.
        latencies.Add(($"{(buy ? "buy" : "sell")} {volume} {symbol.Name}", outcome?.RoundTripMs ?? -1, shownMs));
        // Only the instance held first in the symbols list is captured.
        if (symbols.Count > 0 && ReferenceEquals(symbol, symbols[0]))
            await ShotWindow(Main.Ticket, "uat-02-ticket.png");
        Main.Ticket?.Close();
        return outcome;
    }
}
