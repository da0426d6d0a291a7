namespace BelraTor.Algo.Mql;

/// <summary>MQL4's predefined variables: the closes as a series (index 0 the newest) and the chart's
/// symbol. Bars is a member of MqlIndicator.</summary>
public static class Mql4Prices
{
    public static MqlArray<double> Close => MqlProgram.Current.Close;
    public static double _Point => MqlProgram.Current.Context.Symbol.PointSize;
    public static int _Digits => MqlProgram.Current.Context.Symbol.Digits;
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
