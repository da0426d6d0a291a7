// Stand-in: part of the stand-in trading server (stubs/TradingServer), not the real one.
using BelraTor.Contracts.Client.V1;

namespace BelraTor.Stubs;

/// <summary>One symbol of the stand-in: a seeded random-walk price and the minute bars built from it, and the
/// hours its market is open.</summary>
public sealed class Instrument
{
    /// <summary>Minutes of history made at start: sixty days.</summary>
    private const int HistoryMinutes = 60 * 24 * 60;
    private readonly Random _random;
    private readonly long _floor;

    public Instrument(SymbolInfo info, long price, long spread, long nowUs, bool[]? hours = null)
    {
        Info = info;
        Spread = spread;
        Hours = hours;
        Open = IsOpenAt(nowUs);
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
    /// <summary>The minutes of the week (from Sunday 00:00 UTC) the market is open; null: always open.</summary>
    public bool[]? Hours { get; }
    /// <summary>Whether the market was open at the last tick; a closed market's price stands still.</summary>
    public bool Open { get; set; }

    public Quote Quote => new() { SymbolId = Info.Id, Bid = Bid, Ask = Ask, TsUs = TsUs };

    /// <summary>Reads trading hours: windows <c>days/HH:MM-HH:MM</c> joined by commas, UTC, the days one (0 Sunday
    /// to 6 Saturday) or a range (<c>1-5</c>); a window whose end is not after its start runs into the next day.</summary>
    public static bool[] ParseHours(string text)
    {
        var week = new bool[7 * 1440];
        static int Minute(string time) => int.Parse(time[..2]) * 60 + int.Parse(time[3..]);
        foreach (var window in text.Split(','))
        {
            var (days, times) = (window.Split('/')[0].Split('-'), window.Split('/')[1].Split('-'));
            var (from, to) = (Minute(times[0]), Minute(times[1]));
            if (to <= from) to += 1440;
            for (var day = int.Parse(days[0]); day <= int.Parse(days[^1]); day++)
                for (var m = from; m < to; m++) week[(day * 1440 + m) % week.Length] = true;
        }
        return week;
    }

    private static int MinuteOfWeek(long us)
    {
        var time = DateTime.UnixEpoch.AddTicks(us * 10);
        return (int)time.DayOfWeek * 1440 + time.Hour * 60 + time.Minute;
    }

    public bool IsOpenAt(long nowUs) => Hours is null || Hours[MinuteOfWeek(nowUs)];

    /// <summary>The market's status: open or closed, and when that next changes.</summary>
    public MarketStatus Status(long nowUs)
    {
        var status = new MarketStatus { SymbolId = Info.Id, Tradable = Open, State = Open ? MarketState.Open : MarketState.Closed };
        if (Hours is null) return status;
        var start = MinuteOfWeek(nowUs);
        for (var m = 1; m <= Hours.Length; m++)
        {
            if (Hours[(start + m) % Hours.Length] == Open) continue;
            var atMs = (nowUs / 60_000_000 + m) * 60_000;
            if (Open) status.NextCloseMs = atMs;
            else status.NextOpenMs = atMs;
            break;
        }
        return status;
    }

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
