using BelraTor.Algo;
using cAlgo.API.Indicators;
using cAlgo.API.Internals;

namespace cAlgo.API;

// cTrader's names for a file CTraderImport brought over: it puts `using cAlgo.API;` inside the file's
// namespace, so Indicator, Robot, Bars, DataSeries, Symbol and Positions hide the SDK's own, which do
// the work; Symbol is in cAlgo.API.Internals, as in cTrader. TradeType and TradeResult are the SDK's.

/// <summary>cTrader's indicator: Initialize and Calculate(index) as in the SDK.</summary>
public abstract class Indicator : BelraTor.Algo.Indicator
{
    private Bars _bars;
    private Symbol _symbol;
    private IndicatorsAccessor _indicators;

    protected new Bars Bars => _bars ??= new Bars(Context.Bars);
    protected new Symbol Symbol => _symbol ??= new Symbol(Context.Symbol);
    protected new IndicatorsAccessor Indicators => _indicators ??= new IndicatorsAccessor(Context.Indicators);
}

/// <summary>cTrader's robot: OnStart, OnTick, OnBar and OnStop as in the SDK, with cTrader's
/// order calls.</summary>
public abstract class Robot : BelraTor.Algo.Robot
{
    private Bars _bars;
    private Symbol _symbol;
    private IndicatorsAccessor _indicators;
    private Positions _positions;

    protected new Bars Bars => _bars ??= new Bars(Context.Bars);
    protected new Symbol Symbol => _symbol ??= new Symbol(Context.Symbol);
    protected new IndicatorsAccessor Indicators => _indicators ??= new IndicatorsAccessor(Context.Indicators);
    protected string SymbolName => Context.Symbol.Name;
    /// <summary>The robot's own positions: the only ones it may change.</summary>
    protected new Positions Positions => _positions ??= new Positions(Context.MyPositions);

    /// <summary>With parameters the message is a format, as string.Format reads it.</summary>
    protected void Print(string message, params object[] parameters) => base.Print(Symbol.Format(message, parameters));

    /// <summary>volume in units of the base currency; stop loss and take profit in pips from the
    /// price the order opens at (the ask for a buy, the bid for a sell).</summary>
    protected TradeResult ExecuteMarketOrder(TradeType tradeType, string symbolName, double volume, string label = "",
        double? stopLossPips = null, double? takeProfitPips = null)
    {
        var info = Context.Symbol;
        if (symbolName != info.Name) return RefuseTrade($"{symbolName}: a robot trades only its chart's symbol, {info.Name}.");
        double entry = tradeType == TradeType.Buy ? info.Ask : info.Bid, away = tradeType == TradeType.Buy ? -1 : 1;
        double? Level(double? pips, double sign) => pips is { } p ? info.RoundPrice(entry + sign * p * Symbol.PipSize) : null;
        return Context.Market(tradeType, volume / info.ContractSize, Level(stopLossPips, away), Level(takeProfitPips, -away), label);
    }
}

/// <summary>cTrader's series: the SDK's, with its reads (index, Count, Last, LastValue).</summary>
public abstract class DataSeries : BelraTor.Algo.DataSeries
{
    internal static DataSeries Of(BelraTor.Algo.DataSeries series) => series as DataSeries ?? new Wrapped(series);

    private sealed class Wrapped(BelraTor.Algo.DataSeries series) : DataSeries
    {
        public override int Count => series.Count;
        protected override double Get(int index) => series[index];
    }
}

/// <summary>An indicator's output as cTrader writes it: Result[index] = value.</summary>
public sealed class IndicatorDataSeries(OutputSeries output) : DataSeries
{
    public override int Count => output.Count;

    public new double this[int index]
    {
        get => output[index];
        set => output[index] = value;
    }

    protected override double Get(int index) => output[index];
}

/// <summary>cTrader's bars: the closes as a series.</summary>
public sealed class Bars
{
    internal Bars(BelraTor.Algo.Bars bars) => ClosePrices = DataSeries.Of(bars.Close);

    public DataSeries ClosePrices { get; }
}

/// <summary>The robot's positions, found by label as cTrader finds them.</summary>
public sealed class Positions(IReadOnlyList<Position> mine)
{
    public Position[] FindAll(string label, string symbolName = null, TradeType? tradeType = null) =>
        mine.Where(p => p.Label == label && (symbolName is null || p.SymbolName == symbolName)
            && (tradeType is null || p.TradeType == tradeType)).ToArray();
}

/// <summary>cTrader's Indicators: the SDK's average, with its Result.</summary>
public sealed class IndicatorsAccessor
{
    private readonly BelraTor.Algo.Indicators _indicators;

    internal IndicatorsAccessor(BelraTor.Algo.Indicators indicators) => _indicators = indicators;

    public SimpleMovingAverage SimpleMovingAverage(DataSeries source, int periods) =>
        new(DataSeries.Of(_indicators.Sma(source, periods)));
}
