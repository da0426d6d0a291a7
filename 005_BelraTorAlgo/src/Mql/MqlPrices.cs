namespace BelraTor.Algo.Mql;

/// <summary>MQL4's predefined variables: the bars as series (index 0 the newest), the prices of the
/// chart's symbol, and the applied prices in MQL4's numbering. Bars and Time[] are members of
/// MqlIndicator and MqlExpert.</summary>
public static class Mql4Prices
{
    public const int PRICE_CLOSE = 0, PRICE_OPEN = 1, PRICE_HIGH = 2, PRICE_LOW = 3, PRICE_MEDIAN = 4, PRICE_TYPICAL = 5;

    public static MqlArray<double> Open => MqlProgram.Current.Open;
    public static MqlArray<double> High => MqlProgram.Current.High;
    public static MqlArray<double> Low => MqlProgram.Current.Low;
    public static MqlArray<double> Close => MqlProgram.Current.Close;
    public static double Bid => MqlProgram.Current.Context.Symbol.Bid;
    public static double Ask => MqlProgram.Current.Context.Symbol.Ask;
    public static double Point => _Point;
    public static int Digits => _Digits;
    public static double _Point => MqlProgram.Current.Context.Symbol.PointSize;
    public static int _Digits => MqlProgram.Current.Context.Symbol.Digits;
    public static string _Symbol => MqlProgram.Current.Context.Symbol.Name;
    /// <summary>In minutes, as MQL4 counts a timeframe.</summary>
    public static int _Period => MqlProgram.Current.Minutes;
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
