/*
 * Checks AlgoEngine with two algos defined here and a recording channel. Describe reads an
 * indicator's attributes, Start and Bars return one value per bar, and Tick drives a robot whose
 * trade requests go to the channel. Storage persists across engines, except what a backtest
 * writes. Each test builds a fresh engine, so engines share only the MemoryStorage passed in.
 */
using BelraTor.Algo;
using BelraTor.Algo.Hosting;

namespace BelraTor.Tests.Algo;

public class AlgoEngineTests
{
    // Nested, so FindAlgoType never sees them: the tests hand their types to the engine.
    [Indicator("Average")]
    public class Average : Indicator
    {
        /// <summary>
        /// Start sends Period = 2, which overrides this default of 3 in every test below.
        /// </summary>
        [Parameter("Period", Min = 1)] public int Period { get; set; } = 3;
        [Output("Mean", Style = PlotStyle.Histogram)] public OutputSeries Mean { get; set; }
        /// <summary>
        /// Writes the simple average of the last Period closes at this index; the first Period − 1
        /// bars have no average and come back as NaN.
        /// </summary>
        public override void Calculate(int index) => Mean[index] = Indicators.Sma(Bars.Close, Period)[index];
    }

    [Robot("Counter")]
    public class Counter : Robot
    {
        protected override void OnStart()
        {
            var runs = Storage.Load("runs");
            // Counts runs in storage: a key not yet saved loads as empty, and the count starts at
            // 1.
            Storage.Save("runs", (runs == "" ? 1 : int.Parse(runs) + 1).ToString());
            Print("run " + Storage.Load("runs"));
        }

        /// <summary>
        /// Prints the trade's reply and the entry price of the position it opened, read back from
        /// Positions after the reply.
        /// </summary>
        protected override void OnBar() => Print(Buy(0.01, label: "cross") + " at " + Positions[0].EntryPrice);
    }

    sealed class Channel : IAlgoChannel
    {
        public List<string> Logs { get; } = [];
        public List<TradeRequestMsg> Requests { get; } = [];
        public void Log(string text) => Logs.Add(text);

        /// <summary>
        /// Accepts every request and opens position 7 at 12345 points, with an account that holds
        /// only that position.
        /// </summary>
        public TradeReplyMsg Trade(TradeRequestMsg request)
        {
            Requests.Add(request);
            var position = new PositionDto(7, "EURUSD", request.Side, request.Volume, 12345, 0, 0, 0, request.Label, 0, true);
            return new(request.Id, true, Position: position, Account: Account([position]));
        }
    }

    /// <summary>
    /// Four digits, so the 12345-point price reads as 1.2345 and 10000 points as 1.0.
    /// </summary>
    static readonly SymbolDto Eurusd = new("EURUSD", 4, 100000, 100, 1000000, 100, "EUR", "USD", 12340, 12345);
    static AccountDto Account(PositionDto[] positions) => new(1_000_000_000_000, 1_000_000_000_000, 0, 1_000_000_000_000, "USD", 100, positions, []);
    /// <summary>
    /// Bars are hourly, their time in milliseconds, all four prices at the close and volume 1.
    /// </summary>
    static BarDto Bar(long hour, long close) => new(hour * 3_600_000, close, close, close, close, 1);
    /// <summary>
    /// Every start asks for a period of 2.
    /// </summary>
    static StartMsg Start(bool backtest, params BarDto[] bars) =>
        new(new() { ["Period"] = 2 }, Eurusd, "H1", bars, Account([]), 0, backtest);

    [Fact]
    public void Indicator_gives_one_value_per_bar_and_recalculates_from_the_bars_sent()
    {
        var meta = AlgoEngine.Describe(typeof(Average));
        Assert.Equal(("Average", "Histogram"), (meta.Name, meta.Outputs[0].Style));

        var engine = new AlgoEngine(typeof(Average), new Channel(), new MemoryStorage());
        // With period 2, the closes 1.0, 1.5 and 2.0 give NaN, then 1.25 and 1.75.
        var first = engine.Start(Start(false, Bar(0, 10000), Bar(1, 15000), Bar(2, 20000)));
        Assert.Equal(0, first.From);
        Assert.Equal([double.NaN, 1.25, 1.75], first.Values[0]);

        // Bar 2 is sent again at 3.0 beside a new bar 3 at 3.5, so the answer starts at 2: (1.5 +
        // 3.0) / 2 = 2.25 and (3.0 + 3.5) / 2 = 3.25.
        var next = engine.Bars(new BarsMsg(2, [Bar(2, 30000), Bar(3, 35000)], 0, 0, 0));
        Assert.Equal(2, next.From);
        Assert.Equal([2.25, 3.25], next.Values[0]);

        // An update from past the end appends its bar, which is calculated too.
        var appended = engine.Bars(new BarsMsg(9, [Bar(4, 40000)], 0, 0, 0));
        Assert.Equal(4, appended.From);
        // (3.5 + 4.0) / 2.
        Assert.Equal([3.75], appended.Values[0]);
    }

    [Fact]
    public void Robot_trade_request_reaches_its_channel_and_the_reply_reaches_the_robot()
    {
        var channel = new Channel();
        var engine = new AlgoEngine(typeof(Counter), channel, new MemoryStorage());
        engine.Start(Start(false, Bar(0, 12340)));
        // The tick falls 5 ms into hour 1, after the single starting bar.
        engine.Tick(new TickMsg(3_600_000 + 5, 12340, 12345, Account([])));   // opens bar 1: OnBar buys

        var request = Assert.Single(channel.Requests);
        // The first request gets id 1; a buy of 0.01 lots arrives as side 0 and volume 100.
        Assert.Equal((1, "market", 0, 100L, "cross"), (request.Id, request.Op, request.Side, request.Volume, request.Label));
        // The reply prints as OK, and the entry price of 12345 reads as 1.2345 with four digits.
        Assert.Equal("OK at 1.2345", channel.Logs[^1]);
    }

    [Fact]
    public void Storage_is_kept_between_runs_but_not_written_by_a_backtest()
    {
        var store = new MemoryStorage();
        var channel = new Channel();
        // Three engines share one store; the third runs as a backtest.
        foreach (var backtest in new[] { false, false, true })
            new AlgoEngine(typeof(Counter), channel, store).Start(Start(backtest, Bar(0, 12340)));

        // The backtest counts from 1, and its save leaves the stored 2 as it was.
        Assert.Equal(["run 1", "run 2", "run 1"], channel.Logs);
        Assert.Equal("2", store.Load("runs"));
    }
}
