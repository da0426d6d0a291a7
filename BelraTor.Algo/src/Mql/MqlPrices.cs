namespace BelraTor.Algo.Mql;

/// <summary>MQL4's predefined variables: the bars' prices, times and volumes as series (index 0 the
/// newest) and the chart's symbol and offers; and its numbering of the applied prices. Bars and Time are
/// members of MqlIndicator and MqlExpert, where the SDK's would otherwise be found first.</summary>
public static class Mql4Prices
{
    public const int PRICE_CLOSE = 0, PRICE_OPEN = 1, PRICE_HIGH = 2, PRICE_LOW = 3, PRICE_MEDIAN = 4, PRICE_TYPICAL = 5;

    public static MqlArray<double> Open => MqlProgram.Current.Open;
    public static MqlArray<double> High => MqlProgram.Current.High;
    public static MqlArray<double> Low => MqlProgram.Current.Low;
    public static MqlArray<double> Close => MqlProgram.Current.Close;
    public static MqlArray<long> Volume => MqlProgram.Current.Volume;
    public static double _Point => MqlProgram.Current.Context.Symbol.PointSize;
    public static int _Digits => MqlProgram.Current.Context.Symbol.Digits;
    public static double Point => _Point;
    public static int Digits => _Digits;
    public static double Ask => MqlProgram.Current.Context.Symbol.Ask;
    public static double Bid => MqlProgram.Current.Context.Symbol.Bid;
    public static string Symbol() => MqlProgram.Current.Context.Symbol.Name;
}

/// <summary>MQL5's predefined variables and its numbering of the applied prices.</summary>
public static class Mql5Prices
{
    public const int PRICE_CLOSE = 1, PRICE_OPEN = 2, PRICE_HIGH = 3, PRICE_LOW = 4, PRICE_MEDIAN = 5, PRICE_TYPICAL = 6;

    public static double _Point => MqlProgram.Current.Context.Symbol.PointSize;
    public static int _Digits => MqlProgram.Current.Context.Symbol.Digits;
    public static string _Symbol => MqlProgram.Current.Context.Symbol.Name;
    /// <summary>As MQL5's ENUM_TIMEFRAMES: PERIOD_H1 is 16385.</summary>
    public static int _Period => MqlProgram.Current.Mql5Period;
}
