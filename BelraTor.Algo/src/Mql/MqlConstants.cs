namespace BelraTor.Algo.Mql;

/// <summary>
/// MQL's named values that MQL4 and MQL5 share (MqlImport aliases every ENUM_ type to int). The ones
/// the two languages number apart, the applied prices, are in Mql4Prices and Mql5Prices.
/// </summary>
public static class MqlConstants
{
    public const int INIT_SUCCEEDED = 0, INIT_FAILED = 1;
    public const int REASON_REMOVE = 1, EMPTY = -1, PERIOD_CURRENT = 0, INVALID_HANDLE = -1;
    public const double EMPTY_VALUE = double.MaxValue;

    public const int INDICATOR_DATA = 0, INDICATOR_COLOR_INDEX = 1, INDICATOR_CALCULATIONS = 2;
    public const int INDICATOR_SHORTNAME = 0, PLOT_DRAW_BEGIN = 0;
    public const int DRAW_NONE = 0, DRAW_LINE = 1, DRAW_SECTION = 2, DRAW_HISTOGRAM = 3, DRAW_HISTOGRAM2 = 4,
        DRAW_ARROW = 5, DRAW_ZIGZAG = 6, DRAW_COLOR_LINE = 10, DRAW_COLOR_HISTOGRAM = 12, DRAW_COLOR_ARROW = 14;

    public const int MODE_SMA = 0, MODE_EMA = 1, MODE_SMMA = 2, MODE_LWMA = 3;

    public const int SYMBOL_BID = 0, SYMBOL_ASK = 1, SYMBOL_POINT = 2;
    public const int ORDER_TYPE_BUY = 0, ORDER_TYPE_SELL = 1;
    public const int TRADE_ACTION_DEAL = 1;
    public const uint TRADE_RETCODE_REJECT = 10006, TRADE_RETCODE_DONE = 10009;

    /// <summary>Colours are 0x00BBGGRR: the names MqlImport knows, and none.</summary>
    public const int clrNONE = -1,
        clrRed = 0x0000FF, clrBlue = 0xFF0000, clrGreen = 0x008000, clrLime = 0x00FF00, clrYellow = 0x00FFFF,
        clrOrange = 0x00A5FF, clrWhite = 0xFFFFFF, clrBlack = 0x000000, clrGray = 0x808080,
        clrSilver = 0xC0C0C0, clrAqua = 0xFFFF00, clrMagenta = 0xFF00FF, clrDodgerBlue = 0xFF901E,
        clrGold = 0x00D7FF, clrOrchid = 0xD670DA, clrViolet = 0xEE82EE, clrTeal = 0x808000,
        clrNavy = 0x800000, clrMaroon = 0x000080, clrPurple = 0x800080, clrOlive = 0x008080,
        clrLimeGreen = 0x32CD32, clrDeepSkyBlue = 0xFFBF00, clrCrimson = 0x3C14DC, clrSteelBlue = 0xB48246,
        clrTomato = 0x4763FF, clrCoral = 0x507FFF, clrSeaGreen = 0x578B2E, clrTurquoise = 0xD0E040,
        clrKhaki = 0x8CE6F0;
}
