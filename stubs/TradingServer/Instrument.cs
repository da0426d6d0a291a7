// Stand-in: part of the stand-in trading server (stubs/TradingServer), not the real one.
using BelraTor.Contracts.Client.V1;

namespace BelraTor.Stubs;

/// <summary>One symbol of the stand-in: a seeded random-walk price and the minute bars built from it.</summary>
public sealed class Instrument
{
    /// <summary>Minutes of history made at start: sixty days.</summary>
    private const int HistoryMinutes = 60 * 24 * 60;
    private readonly Random _random;
    private readonly long _floor;

    public Instrument(SymbolInfo info, long price, long spread, long nowUs)
    {
        Info = info;
        Spread = spread;
        _random = new Random(info.Id);
        _floor = Math.Max(1, price / 10);
        // The past is a walk of four steps a minute that ends at the start price.
        var steps = new long[HistoryMinutes * 4];
        long offset = 0;
        for (var i = 0; i < steps.Length; i++) steps[i] = offset += Step();
        var minute = nowUs / 60_000_000 * 60;
        for (var m = 0; m < HistoryMinutes; m++)
        {
            var bar = new Bar { TimeSec = minute - (HistoryMinutes - m) * 60, TickVolume = 4, High = long.MinValue, Low = long.MaxValue };
            for (var k = 0; k < 4; k++)
            {
                var p = Math.Max(_floor, price + steps[m * 4 + k] - offset);
                if (k == 0) bar.Open = p;
                bar.High = Math.Max(bar.High, p);
                bar.Low = Math.Min(bar.Low, p);
                bar.Close = p;
            }
            Minutes.Add(bar);
        }
        Bid = price;
        TsUs = nowUs;
    }

    public SymbolInfo Info { get; }
    public long Spread { get; }
    public long Bid { get; private set; }
    public long Ask => Bid + Spread;
    public long TsUs { get; private set; }
    public List<Bar> Minutes { get; } = new();

    public Quote Quote => new() { SymbolId = Info.Id, Bid = Bid, Ask = Ask, TsUs = TsUs };

    private long Step() => _random.Next(-(int)Spread, (int)Spread + 1);

    /// <summary>Moves the price one step and folds it into the current minute bar.</summary>
    public void Tick(long nowUs)
    {
        Bid = Math.Max(_floor, Bid + Step());
        TsUs = Math.Max(TsUs + 1, nowUs);
        var minute = nowUs / 60_000_000 * 60;
        var last = Minutes[^1];
        if (last.TimeSec == minute)
        {
            last.High = Math.Max(last.High, Bid);
            last.Low = Math.Min(last.Low, Bid);
            last.Close = Bid;
            last.TickVolume++;
        }
        else Minutes.Add(new Bar { TimeSec = minute, Open = Bid, High = Bid, Low = Bid, Close = Bid, TickVolume = 1 });
    }

    /// <summary>The last <paramref name="count"/> bars of a timeframe (a whole number of minutes) that start
    /// before <paramref name="beforeSec"/> (0 = up to now), oldest first.</summary>
    public List<Bar> History(int timeframeSec, int count, long beforeSec)
    {
        var bars = new List<Bar>();
        for (var i = Minutes.Count - 1; i >= 0; i--)
        {
            var m = Minutes[i];
            var start = m.TimeSec - m.TimeSec % timeframeSec;
            if (beforeSec > 0 && start >= beforeSec) continue;
            if (bars.Count > 0 && bars[^1].TimeSec == start)
            {
                // Walking back in time: this minute opens the bar.
                var bar = bars[^1];
                bar.Open = m.Open;
                bar.High = Math.Max(bar.High, m.High);
                bar.Low = Math.Min(bar.Low, m.Low);
                bar.TickVolume += m.TickVolume;
                continue;
            }
            if (bars.Count == count) break;
            bars.Add(new Bar { TimeSec = start, Open = m.Open, High = m.High, Low = m.Low, Close = m.Close, TickVolume = m.TickVolume });
        }
        bars.Reverse();
        return bars;
    }
}
