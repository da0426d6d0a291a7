/*
 * Each test runs an MQL4, MQL5 or cTrader source through the path Load sets up:
 * AlgoImport.Translate, AlgoCompiler.Compile, AlgoEngine.FindAlgoType and Describe, and finally an
 * AlgoEngine wired to an in-memory Broker. The engine gets a StartMsg of H1 bars built from closes
 * in points of the five-digit EURUSD symbol, and then TickMsg or BarsMsg calls. The tests compare
 * the indicator values the engine returns, or the trade requests and log lines the Broker
 * recorded, with figures worked out by hand. The last test checks that sources the importer cannot
 * take come back unsuccessful with a note.
 */
using System.Reflection;
using BelraTor.Algo.Hosting;
using BelraTor.Trader.Algo;
using BelraTor.Trader.Algo.Compat;

namespace BelraTor.Tests.Compat;

/// <summary>Files from MQL and cTrader, translated, compiled and run by AlgoEngine as the sandbox host runs them.</summary>
public class ImportTests
{
    // The guide's examples, which the QA tour imports too.
    static string Example(string file)
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir!.FullName, "docs", "algo", "examples", file))) dir = dir.Parent;
        return File.ReadAllText(Path.Combine(dir.FullName, "docs", "algo", "examples", file));
    }

    /// <summary>
    /// A moving-average crossover that acts once per new bar. It compares the 2- and 4-bar averages
    /// on the last two closed bars (series indexes 1 and 2), closes any position and opens one with
    /// a stop 200 points and a target 400 points from the price.
    /// </summary>
    const string Mql5Expert = """
        #include <Trade/Trade.mqh>
        input int Fast = 2;
        input int Slow = 4;
        input double Lots = 0.01;
        CTrade trade;
        int fastMa, slowMa;

        int OnInit()
        {
           fastMa = iMA(_Symbol, _Period, Fast, 0, MODE_SMA, PRICE_CLOSE);
           slowMa = iMA(_Symbol, _Period, Slow, 0, MODE_SMA, PRICE_CLOSE);
           return(INIT_SUCCEEDED);
        }

        void OnTick()
        {
           static int bars = 0;
           if (Bars(_Symbol, _Period) == bars) return;
           bars = Bars(_Symbol, _Period);
           double fast[], slow[];
           ArraySetAsSeries(fast, true);
           ArraySetAsSeries(slow, true);
           if (CopyBuffer(fastMa, 0, 0, 3, fast) < 3 || CopyBuffer(slowMa, 0, 0, 3, slow) < 3) return;
           bool up = fast[1] > slow[1] && fast[2] <= slow[2];
           bool down = fast[1] < slow[1] && fast[2] >= slow[2];
           if (!up && !down) return;
           if (PositionSelect(_Symbol)) trade.PositionClose(_Symbol);
           double ask = SymbolInfoDouble(_Symbol, SYMBOL_ASK), bid = SymbolInfoDouble(_Symbol, SYMBOL_BID);
           if (up) trade.Buy(Lots, _Symbol, ask, ask - 200 * _Point, ask + 400 * _Point, "cross");
           else trade.Sell(Lots, _Symbol, bid, bid + 200 * _Point, bid - 400 * _Point, "cross");
        }
        """;

    /// <summary>
    /// The same crossover written with MQL4's start() and its Bars, Ask, Bid and Point globals, and
    /// it closes only orders with magic number 7. Bars &lt; Slow + 2 keeps it idle until the 4-bar
    /// average at index 2 has bars to cover.
    /// </summary>
    const string Mql4Expert = """
        extern int Fast = 2;
        extern int Slow = 4;
        extern double Lots = 0.01;
        int Magic = 7;

        int start()
        {
           static int bars = 0;
           if (Bars < Slow + 2 || Bars == bars) return(0);
           bars = Bars;
           double fast1 = iMA(Symbol(), 0, Fast, 0, MODE_SMA, PRICE_CLOSE, 1), fast2 = iMA(NULL, 0, Fast, 0, MODE_SMA, PRICE_CLOSE, 2);
           double slow1 = iMA(Symbol(), 0, Slow, 0, MODE_SMA, PRICE_CLOSE, 1), slow2 = iMA(NULL, 0, Slow, 0, MODE_SMA, PRICE_CLOSE, 2);
           bool up = fast1 > slow1 && fast2 <= slow2;
           bool down = fast1 < slow1 && fast2 >= slow2;
           if (!up && !down) return(0);
           for (int i = OrdersTotal() - 1; i >= 0; i--)
              if (OrderSelect(i, SELECT_BY_POS, MODE_TRADES) && OrderSymbol() == Symbol() && OrderMagicNumber() == Magic)
                 OrderClose(OrderTicket(), OrderLots(), OrderType() == OP_BUY ? Bid : Ask, 3, clrNONE);
           if (up) OrderSend(Symbol(), OP_BUY, Lots, Ask, 3, Ask - 200 * Point, Ask + 400 * Point, "cross", Magic, 0, clrGreen);
           else OrderSend(Symbol(), OP_SELL, Lots, Bid, 3, Bid + 200 * Point, Bid - 400 * Point, "cross", Magic, 0, clrRed);
           return(0);
        }
        """;

    // The usings of cTrader's own template.
    const string CTraderRobot = """
        using cAlgo.API;
        using cAlgo.API.Collections;
        using cAlgo.API.Indicators;
        using cAlgo.API.Internals;

        namespace cAlgo.Robots
        {
            [Robot("Crossing", AccessRights = AccessRights.None)]
            public class Crossing : Robot
            {
                [Parameter("Fast", DefaultValue = 2)]
                public int Fast { get; set; }

                [Parameter("Slow", DefaultValue = 4)]
                public int Slow { get; set; }

                private SimpleMovingAverage _fast, _slow;

                protected override void OnStart()
                {
                    _fast = Indicators.SimpleMovingAverage(Bars.ClosePrices, Fast);
                    _slow = Indicators.SimpleMovingAverage(Bars.ClosePrices, Slow);
                }

                protected override void OnBar()
                {
                    bool up = _fast.Result.Last(1) > _slow.Result.Last(1) && _fast.Result.Last(2) <= _slow.Result.Last(2);
                    bool down = _fast.Result.Last(1) < _slow.Result.Last(1) && _fast.Result.Last(2) >= _slow.Result.Last(2);
                    if (!up && !down) return;
                    foreach (var position in Positions.FindAll("cross", SymbolName)) ClosePosition(position);
                    var result = ExecuteMarketOrder(up ? TradeType.Buy : TradeType.Sell, SymbolName, 1000, "cross", 20, 40);
                    Print("{0} {1}", up ? "Bought" : "Sold", result.IsSuccessful);
                }
            }
        }
        """;

    /// <summary>
    /// Five digits, so one point is 0.00001: a close of 110_000 points is 1.10000, which is why the
    /// tests divide by 100_000. A pip is ten points here, as the cTrader distances show: 20 pips
    /// become 200 points.
    /// </summary>
    static readonly SymbolDto Eurusd = new("EURUSD", 5, 100_000, 100, 1_000_000, 100, "EUR", "USD", 0, 0);

    /// <summary>
    /// Asserts each stage before the next, so a failure names its stage: the import notes, then the
    /// detected source language against from, then the compile errors. When no broker is passed, a
    /// fresh one is used that the caller cannot inspect.
    /// </summary>
    static AlgoEngine Load(string text, string path, string from, out MetaMsg meta, Broker broker = null)
    {
        var imported = AlgoImport.Translate(text, path);
        Assert.True(imported.Success, string.Join("\n", imported.Notes));
        Assert.Equal(from, imported.From);
        var compiled = AlgoCompiler.Compile(imported.Source, "BelraTorAlgo");
        Assert.True(compiled.Success, string.Join("\n", compiled.Errors));
        // The compiled bytes are loaded into the test process and the algo type is picked from
        // them; meta is what Describe reads from that type, such as Overlay and Levels.
        var type = AlgoEngine.FindAlgoType(Assembly.Load(compiled.Assembly));
        meta = AlgoEngine.Describe(type);
        return new AlgoEngine(type, broker ?? new Broker(), new MemoryStorage());
    }

    /// <summary>H1 bars from hour 0 closing at the prices given, in points.</summary>
    static BarDto[] Bars(IEnumerable<long> closes) => closes.Select((c, i) => new BarDto(i * 3_600_000L, c, c + 5, c - 5, c, 1)).ToArray();

    /// <summary>
    /// The clock starts at the last bar's time, so ticks at later hours fall into new H1 bars.
    /// </summary>
    static StartMsg Start(BarDto[] bars, AccountDto account) => new([], Eurusd, "H1", bars, account, bars[^1].T, false);

    [Theory]
    [InlineData("ctrader-average.cs", "cTrader")]
    [InlineData("mql5-average.mq5", "MQL5")]
    public void Averages_from_cTrader_and_MQL5_are_the_simple_average_of_20_closes(string file, string from)
    {
        // i * 37 % 101 is (i * 37) % 101, so the closes wander between 110_000 and 110_100 points
        // with no trend; for example, i = 3 gives 110_010 and i = 4 gives 110_047.
        var closes = Enumerable.Range(0, 41).Select(i => 110_000L + i * 37 % 101).ToArray();
        var engine = Load(Example(file), file, from, out var meta);
        Assert.True(meta.Overlay);

        // Only the first 40 bars go in at the start. A 20-close average has no value before index
        // 19, so index 18 is NaN and index 19 is the mean of closes 0 through 19.
        var values = engine.Start(Start(Bars(closes[..40]), new Broker().Account())).Values[0];
        Assert.True(double.IsNaN(values[18]));
        for (int i = 19; i < 40; i++) Assert.Equal(closes[(i - 19)..(i + 1)].Average() / 100_000, values[i], 12);

        // This appends bar 40, and its single value is the mean of the last 20 closes, 21 through
        // 40.
        var next = engine.Bars(new BarsMsg(40, Bars(closes)[40..], 0, 0, 40 * 3_600_000L));
        Assert.Equal(closes[21..].Average() / 100_000, Assert.Single(next.Values[0]), 12);
    }

    [Fact]
    public void Mql4_momentum_draws_close_against_the_close_14_bars_back_in_its_own_pane()
    {
        // The closes rise by i squared, for example closes[14] = 110_196 and closes[15] = 110_225,
        // so every momentum value is above 100.
        var closes = Enumerable.Range(0, 30).Select(i => 110_000L + i * i).ToArray();
        var engine = Load(Example("mql4-momentum.mq4"), "mql4-momentum.mq4", "MQL4", out var meta);
        // Drawn in a separate pane, not over the price, with one level line at 100.
        Assert.Equal((false, 100.0), (meta.Overlay, meta.Levels.Single()));

        var values = engine.Start(Start(Bars(closes), new Broker().Account())).Values[0];
        // Momentum needs the close 14 bars back, so the first value is at index 14.
        Assert.True(double.IsNaN(values[13]));
        for (int i = 14; i < 30; i++) Assert.Equal(closes[i] * 100.0 / closes[i - 14], values[i], 9);

        // The last two bars come again with other closes: both are counted again.
        var moved = engine.Bars(new BarsMsg(28, Bars(closes[..28].Append(120_000).Append(121_000))[28..], 0, 0, 0));
        // For example, the new bar 28 gives 120_000 × 100 / 110_196 ≈ 108.897, measured against
        // closes[14] as before.
        Assert.Equal([120_000 * 100.0 / closes[14], 121_000 * 100.0 / closes[15]], moved.Values[0], (a, b) => Math.Abs(a - b) < 1e-9);
    }

    [Theory]
    [InlineData("cross.mq5", Mql5Expert, "MQL5")]
    [InlineData("cross.mq4", Mql4Expert, "MQL4")]
    [InlineData("Crossing.cs", CTraderRobot, "cTrader")]
    public void Experts_from_MQL5_MQL4_and_cTrader_buy_on_the_cross_up_then_close_and_sell_on_the_cross_down(string path, string source, string from)
    {
        // The broker records each request, and each message carries broker.Account(), so the
        // positions the engine sees follow its fills.
        var broker = new Broker();
        var engine = Load(source, path, from, out _, broker);
        // The averages of 2 and 4 closes cross up at hour 6 and down at hour 8.
        engine.Start(Start(Bars([110_100, 110_090, 110_080, 110_070, 110_060, 110_050, 110_090]), broker.Account()));
        foreach (var (hour, bid) in new[] { (7, 110_130L), (8, 110_000L), (9, 110_000L) })
            engine.Tick(new TickMsg(hour * 3_600_000L, bid, bid + 10, broker.Account()));

        // The hour 7 tick closes bar 6: the 2-close average is 110_070 against 110_067.5, after
        // 110_055 against 110_065 on bar 5, which is a cross up. So it buys at ask 110_140 with
        // stop 109_940 and target 110_540, and 0.01 lots and 1000 units both arrive as volume 100.
        // The hour 9 tick closes bar 8 at 110_000: 110_065 against 110_067.5, after 110_110
        // against 110_082.5, which is a cross down. So position 1 is closed and a sell at bid
        // 110_000 gets stop 110_200 and target 109_600.
        Assert.Equal([("market", 0, 100L, 109_940L, 110_540L, 0L), ("close", 0, 0, 0, 0, 1), ("market", 1, 100, 110_200, 109_600, 0)],
            broker.Requests.Select(r => (r.Op, r.Side, r.Volume, r.Sl, r.Tp, r.PositionId)));
        // The source's comment or label "cross" reaches each opening request as its Label.
        Assert.All(broker.Requests.Where(r => r.Op == "market"), r => Assert.Equal("cross", r.Label));
    }

    [Fact]
    public void A_cTrader_robot_on_OnTick_with_Internals_and_an_indicator_reading_Symbol_run_as_cTrader()
    {
        const string usings = "using cAlgo.API;\nusing cAlgo.API.Indicators;\nusing cAlgo.API.Internals;\n";
        var broker = new Broker();
        var robot = Load(usings + """
            namespace cAlgo.Robots
            {
                [Robot(AccessRights = AccessRights.None)]
                public class OnePosition : Robot
                {
                    protected override void OnTick()
                    {
                        if (Positions.FindAll("one").Length == 0) ExecuteMarketOrder(TradeType.Buy, SymbolName, 1000, "one", 10, 20);
                    }
                }
            }
            """, "OnePosition.cs", "cTrader", out _, broker);
        robot.Start(Start(Bars([110_000, 110_000]), broker.Account()));
        // Two ticks but only one request: after the first fill, the account sent with the second
        // tick lists a position labelled "one", so FindAll finds it.
        foreach (var hour in new[] { 2, 3 }) robot.Tick(new TickMsg(hour * 3_600_000L, 110_000, 110_010, broker.Account()));
        // 10 and 20 pips are 100 and 200 points from ask 110_010, giving 109_910 and 110_210.
        Assert.Equal(("market", 100L, 109_910L, 110_210L), Assert.Single(broker.Requests) is var r ? (r.Op, r.Volume, r.Sl, r.Tp) : default);

        var indicator = Load(usings + """
            namespace cAlgo
            {
                [Indicator(IsOverlay = false, AccessRights = AccessRights.None)]
                public class InPips : Indicator
                {
                    [Output("Pips")]
                    public IndicatorDataSeries Result { get; set; }

                    public override void Calculate(int index) => Result[index] = Bars.ClosePrices[index] / Symbol.PipSize;
                }
            }
            """, "InPips.cs", "cTrader", out _);
        // Calculate divides the close by the pip size 0.0001, so 1.10000 gives 11_000 and 1.10010
        // gives 11_001.
        Assert.Equal([11_000, 11_001], indicator.Start(Start(Bars([110_000, 110_010]), new Broker().Account())).Values[0], (a, b) => Math.Abs(a - b) < 1e-9);
    }

    [Fact]
    public void Mql4_indicator_reads_the_bars_Point_and_Digits_and_prints_them()
    {
        var broker = new Broker();
        var engine = Load("""
            #property indicator_separate_window
            #property indicator_buffers 1
            double Range[];
            int init() { SetIndexBuffer(0, Range); return(0); }
            int start()
            {
               for (int i = Bars - IndicatorCounted() - 1; i >= 0; i--) Range[i] = (High[i] - Low[i]) / Point;
               Print("Bars ", Bars, " from ", Time[Bars - 1], " to ", Time[0], ", last ", Open[0], " ", Volume[0], ", digits ", Digits, " squared ", Digits * Digits);
               return(0);
            }
            """, "range.mq4", "MQL4", out _, broker);
        // The bar at hour i spans 5 + i points and has a volume of i + 1.
        var bars = Enumerable.Range(0, 6).Select(i => new BarDto(i * 3_600_000L, 109_998, 110_000 + i, 109_995, 110_000, i + 1)).ToArray();
        // Range[] is indexed as a series, with the newest bar at 0, yet Values lists the oldest
        // first: the hour-0 bar spans 110_000 − 109_995 = 5 points and the hour-5 bar spans 10.
        Assert.Equal([5, 6, 7, 8, 9, 10], engine.Start(Start(bars, broker.Account())).Values[0], (a, b) => Math.Abs(a - b) < 1e-9);
        // Time is in seconds while the bar times are in milliseconds: Time[Bars − 1] is the hour-0
        // bar at 0 and Time[0] is the hour-5 bar at 5 × 3600 = 18000. Open[0] of 109_998 points
        // prints as 1.09998, and Volume[0] is 6.
        Assert.Equal("Bars 6 from 0 to 18000, last 1.09998 6, digits 5 squared 25", Assert.Single(broker.Logs));
    }

    [Fact]
    public void Mql5_expert_fills_an_empty_MqlTradeRequest_and_prints_its_deal()
    {
        var broker = new Broker();
        // The source uses a struct with an array member, a class method taking the request by
        // reference, and empty {} initializers.
        var engine = Load("""
            int ma; // the average's handle
            struct Size { double lots; double steps[2]; };
            class Sizer
            {
            public:
               void Fill(MqlTradeRequest &request, double lots) { request.volume = lots; }
            };
            int OnInit()
            {
               ma = iMA(_Symbol, _Period, 2, 0, MODE_SMA, PRICE_CLOSE);
               return(ma == INVALID_HANDLE ? INIT_FAILED : INIT_SUCCEEDED);
            }
            void OnTick()
            {
               if (PositionSelect(_Symbol)) return;
               MqlTradeRequest request={};
               MqlTradeResult result={};
               request.action = TRADE_ACTION_DEAL;
               request.symbol = _Symbol;
               Size size;
               size.lots = 0.1;
               Sizer sizer;
               sizer.Fill(request, size.lots);
               request.type = ORDER_TYPE_BUY;
               request.sl = SymbolInfoDouble(_Symbol, SYMBOL_ASK) - 100 * _Point;
               if (OrderSend(request, result)) Print("Bought ", result.volume, " at ", result.price);
            }
            """, "deal.mq5", "MQL5", out _, broker);
        engine.Start(Start(Bars([110_000, 110_000]), broker.Account()));
        foreach (var hour in new[] { 2, 3 }) engine.Tick(new TickMsg(hour * 3_600_000L, 110_000, 110_010, broker.Account()));
        // Only the first tick sends: the second finds the position. 0.1 lots arrive as volume
        // 1000, and the stop is ask 110_010 − 100 points = 109_910.
        Assert.Equal(("market", 1000L, 109_910L), Assert.Single(broker.Requests) is var r ? (r.Op, r.Volume, r.Sl) : default);
        // result.price comes from the broker's fill, which opens every position at 110_000 points,
        // printed as 1.1.
        Assert.Equal("Bought 0.1 at 1.1", Assert.Single(broker.Logs));
    }

    [Fact]
    public void A_source_the_importers_cannot_take_is_refused_with_its_reason()
    {
        // A DLL #import is refused with a single note that names DLL.
        var dll = AlgoImport.Translate("#import \"user32.dll\"\nint MessageBoxW(int a, string b, string c, int d);\n#import\nvoid OnTick() { }\n", "alert.mq5");
        Assert.False(dll.Success);
        Assert.Contains("DLL", dll.Notes.Single());

        // The using marks the source as cTrader, yet with no class marked [Robot] there is nothing
        // to run.
        var plain = AlgoImport.Translate("using cAlgo.API;\nnamespace cAlgo { public class Helper { } }\n", "Helper.cs");
        Assert.False(plain.Success);
        Assert.Equal("cTrader", plain.From);
        Assert.Contains("[Robot]", plain.Notes.Single());

        // One character past AlgoImport.MaxChars is refused, whatever the text.
        Assert.False(AlgoImport.Translate(new string(' ', AlgoImport.MaxChars + 1), "big.mq5").Success);
    }

    /// <summary>Fills every market order at its request and keeps the positions it opened until they are closed.</summary>
    sealed class Broker : IAlgoChannel
    {
        /// <summary>
        /// Every request in arrival order, closes included.
        /// </summary>
        public List<TradeRequestMsg> Requests { get; } = [];
        /// <summary>
        /// Positions opened and not yet closed. A new one takes the request's Id as its position
        /// id, which is how the crossover test's close names position 1.
        /// </summary>
        readonly List<PositionDto> _open = [];

        /// <summary>
        /// The money figures are fixed and large. The positions list is a new list, so an account
        /// already handed out keeps its snapshot as later trades land.
        /// </summary>
        public AccountDto Account() => new(1_000_000_000_000, 1_000_000_000_000, 0, 1_000_000_000_000, "USD", 100, [.. _open], []);

        public List<string> Logs { get; } = [];

        /// <summary>
        /// Collects each Print line from the algo.
        /// </summary>
        public void Log(string text) => Logs.Add(text);

        public TradeReplyMsg Trade(TradeRequestMsg request)
        {
            Requests.Add(request);
            // A close drops the position whose Id matches PositionId; any other op counts as an
            // opening order, filled at 110_000 points.
            if (request.Op == "close") _open.RemoveAll(p => p.Id == request.PositionId);
            else _open.Add(new PositionDto(request.Id, "EURUSD", request.Side, request.Volume, 110_000, request.Sl, request.Tp, 0, request.Label, 0, true));
            // Each request succeeds. An opening request returns the position just added and a
            // close returns none; both return the account as it stands after the change.
            return new(request.Id, true, Position: request.Op == "close" ? null : _open[^1], Account: Account());
        }
    }
}
