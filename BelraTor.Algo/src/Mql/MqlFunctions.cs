using System.Globalization;
using static BelraTor.Algo.Mql.MqlConstants;

namespace BelraTor.Algo.Mql;

/// <summary>
/// MQL's functions, for the translated files' `using static`: indicator buffers, arrays, moving
/// averages (the iMA handles and MovingAverages.mqh), the chart's symbol and trading. They work on the
/// running program's bars and account, through the SDK; a symbol or timeframe other than the chart's
/// is refused.
/// </summary>
public static class MqlFunctions
{
    private static MqlProgram Program => MqlProgram.Current;

    internal static void Started(int code)
    {
        if (code != INIT_SUCCEEDED) throw new InvalidOperationException($"OnInit returned {code}: the program did not start.");
    }

    // ---- Conversions and literals MqlImport writes ----

    /// <summary>MQL's string(x): numbers in the invariant culture, bools as true and false.</summary>
    public static string MqlToString(object value) => value switch
    {
        null => string.Empty,
        bool b => b ? "true" : "false",
        _ => Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty,
    };

    /// <summary>C'r,g,b': a colour as 0x00BBGGRR.</summary>
    public static int RGB(int red, int green, int blue) => (red & 0xFF) | (green & 0xFF) << 8 | (blue & 0xFF) << 16;

    /// <summary>D'2024.01.31 10:00': seconds since 1970 (UTC), 0 when it cannot be read.</summary>
    public static long D(string text) =>
        DateTime.TryParseExact(text.Trim(), ["yyyy.MM.dd HH:mm:ss", "yyyy.MM.dd HH:mm", "yyyy.MM.dd"], CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var time)
            ? (long)(time - DateTime.UnixEpoch).TotalSeconds : 0;

    /// <summary>MQL5's Bars(symbol, timeframe).</summary>
    public static int BarsCount(string symbol, int timeframe)
    {
        Program.Check(symbol, timeframe);
        return Program.Bars.Count;
    }

    // ---- Indicator buffers and plots ----

    /// <summary>Binds an array to a buffer; the first data buffers are the plots, in order. In MQL4 a
    /// buffer is a series.</summary>
    public static bool SetIndexBuffer(int index, MqlArray<double> buffer, int kind = INDICATOR_DATA)
    {
        Program.Buffers[index] = (buffer, kind);
        if (Program.Mql4) buffer.Series = true;
        return true;
    }

    public static bool PlotIndexSetInteger(int plot, int property, int value)
    {
        if (property == PLOT_DRAW_BEGIN) Program.DrawBegin[plot] = value;
        return true;
    }

    public static void SetIndexDrawBegin(int index, int begin) => Program.DrawBegin[index] = begin;

    // The import read the style, label and name into the indicator's attributes; nothing changes them later.
    public static void SetIndexStyle(int index, int type, int style = EMPTY, int width = EMPTY, int colour = clrNONE) { }
    public static void SetIndexLabel(int index, string text) { }
    public static void IndicatorShortName(string name) { }
    public static bool IndicatorSetString(int property, string value) => true;

    /// <summary>MQL4: the bars that need no new calculation, the last one counted again.</summary>
    public static int IndicatorCounted() => Math.Max(0, Program.Calculated - 1);

    // ---- Arrays ----

    public static bool ArraySetAsSeries<T>(MqlArray<T> array, bool series)
    {
        array.Series = series;
        return true;
    }

    // ---- Moving averages ----

    /// <summary>An iMA handle for CopyBuffer (MQL5).</summary>
    public static int iMA(string symbol, int timeframe, int period, int ma_shift, int ma_method, int applied_price)
    {
        Program.Check(symbol, timeframe);
        Program.Handles.Add((Average(Program.Price(applied_price), period, ma_method), ma_shift));
        return Program.Handles.Count - 1;
    }

    /// <summary>MQL4's iMA: the average's value shift bars back, NaN where it has none. MQL4 numbers the
    /// applied prices from 0 (Mql4Prices), MQL5 from 1. One series per average serves every call.</summary>
    public static double iMA(string symbol, int timeframe, int period, int ma_shift, int ma_method, int applied_price, int shift)
    {
        Program.Check(symbol, timeframe);
        if (!Program.Averages.TryGetValue((period, ma_method, applied_price), out var series))
            Program.Averages[(period, ma_method, applied_price)] = series = Average(Program.Price(applied_price + 1), period, ma_method);
        return series[Program.Bars.Count - 1 - shift - ma_shift];
    }

    /// <summary>Copies count values of a handle, the newest start_pos bars back; oldest first unless the
    /// array is a series. A bar the average has no value for reads NaN.</summary>
    public static int CopyBuffer(int handle, int buffer_num, int start_pos, int count, MqlArray<double> buffer)
    {
        if (handle < 0 || handle >= Program.Handles.Count || buffer_num != 0) return -1;
        var (series, shift) = Program.Handles[handle];
        int last = Program.Bars.Count - 1 - start_pos;
        int copied = Math.Min(count, last + 1);
        if (copied <= 0) return -1;
        buffer.Resize(copied, 0);
        for (int k = 0; k < copied; k++) buffer.SetRaw(k, series[last - (copied - 1 - k) - shift]);
        return copied;
    }

    private static DataSeries Average(DataSeries source, int period, int method) => method switch
    {
        MODE_SMA => Program.Context.Indicators.Sma(source, period),
        MODE_EMA => Program.Context.Indicators.Ema(source, period),
        MODE_SMMA => Program.Context.Indicators.Wilder(source, period),
        _ => throw new NotSupportedException($"Moving average method {method} is not available."),
    };

    // MovingAverages.mqh: one value at a position of a price array, 0 before there are enough.

    public static double SimpleMA(int position, int period, MqlArray<double> price)
    {
        if (period <= 0 || position < period - 1) return 0;
        double sum = 0;
        for (int i = 0; i < period; i++) sum += price[position - i];
        return sum / period;
    }

    // ---- The chart's symbol ----

    public static double SymbolInfoDouble(string symbol, int property)
    {
        Program.Check(symbol, PERIOD_CURRENT);
        var info = Program.Context.Symbol;
        return property switch
        {
            SYMBOL_BID => info.Bid,
            SYMBOL_ASK => info.Ask,
            SYMBOL_POINT => info.PointSize,
            _ => throw new NotSupportedException($"Symbol property {property} is not available."),
        };
    }

    // ---- Trading: the script's own positions on the chart's symbol ----

    public static bool PositionSelect(string symbol) => Program.Context.MyPositions.Any(p => p.SymbolName == symbol);

    /// <summary>MQL5: a market deal, or with request.position the close of that position.</summary>
    public static bool OrderSend(MqlTradeRequest request, MqlTradeResult result)
    {
        var context = Program.Context;
        Program.Check(request.symbol, PERIOD_CURRENT);
        TradeResult done;
        if (request.action != TRADE_ACTION_DEAL) done = AlgoContext.Refused($"Trade action {request.action} is not available.");
        else if (request.position != 0)
            done = context.MyPositions.FirstOrDefault(p => p.Id == (long)request.position) is { } position
                ? context.Close(position) : AlgoContext.Refused($"No position {request.position}.");
        else if (request.type is ORDER_TYPE_BUY or ORDER_TYPE_SELL)
            done = context.Market(request.type == ORDER_TYPE_BUY ? TradeType.Buy : TradeType.Sell, request.volume,
                request.sl > 0 ? request.sl : null, request.tp > 0 ? request.tp : null, request.comment);
        else done = AlgoContext.Refused($"Order type {request.type} is not available for a deal.");
        result.retcode = done.IsSuccessful ? TRADE_RETCODE_DONE : TRADE_RETCODE_REJECT;
        result.comment = done.Error;
        result.order = result.deal = (ulong)(done.Position?.Id ?? 0);
        result.volume = done.Position?.Lots ?? 0;
        result.price = done.Position?.EntryPrice ?? 0;
        return done.IsSuccessful;
    }
}
