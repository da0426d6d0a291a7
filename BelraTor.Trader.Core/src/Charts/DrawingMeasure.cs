/*
 * Measures the span between two chart points as an integer price change, percent in hundredths,
 * pips in tenths, bar count and seconds, then formats these fixed-point values as signed text
 * without floating point. BarsBetween counts bars against a BarSeries and extends past its ends by
 * whole timeframe steps.
 */
using System.Globalization;

namespace BelraTor.Trader.Core.Charts;
public readonly record struct DrawingMeasure(long Change, long PercentHundredths, long PipTenths, long Bars, long Seconds)
{
    public static DrawingMeasure Of(long time1, long price1, long time2, long price2,
        int digits, BarSeries series)
    {
        long change = price2 - price1;
        // Multiplying by 10000 gives hundredths of a percent, and Int128 keeps the product from
        // overflowing; for example, price1 20000 and change 150 give 75, shown as "+0.75%".
        long percent = price1 == 0 ? 0 : Fixed.DivRound((Int128)change * 10000, price1);
        long pips = Fixed.DivRound((Int128)change * 10, Fixed.PipPoints(digits));
        return new(change, percent, pips, BarsBetween(time1, time2, series), time2 - time1);
    }
    public static long BarsBetween(long time1, long time2, BarSeries? series)
    {
        if (series is null || series.Count == 0) return 0;
        int seconds = Math.Max(1, series.Timeframe.Seconds);
        long Index(long time)
        {
            long first = series[0].Time;
            long last = series[^1].Time;
            // Past the last bar, the count extends in whole timeframe steps; with the last bar at
            // 3600 and 60-second bars, time 3750 gives Count - 1 + 2.
            if (time > last) return series.Count - 1 + (time - last) / seconds;
            if (time < first) return -((first - time) / seconds);
            // Inside the held range the time snaps to its bar start, and a gap resolves to the bar
            // before it.
            return series.IndexOf(series.Timeframe.BarStart(time));
        }
        return Index(time2) - Index(time1);
    }
    public string ChangeText(int digits) => (Change > 0 ? "+" : Change < 0 ? "-" : "") + Fixed.Price(Math.Abs(Change), digits);
    public string PercentText() => Signed(PercentHundredths, 100, 2) + "%";
    public string PipsText() => Signed(PipTenths, 10, 1);
    public string DurationText() => Duration(Seconds);
    public static string Duration(long seconds)
    {
        string sign = seconds < 0 ? "-" : "";
        long absolute = Math.Abs(seconds);
        long days = absolute / 86400, hours = absolute % 86400 / 3600;
        long minutes = absolute % 3600 / 60;
        // At most two units are shown, and minutes are dropped once there are days; 90061 seconds
        // gives "1d 1h".
        return sign + (days > 0 ? hours > 0 ? $"{days}d {hours}h" : $"{days}d"
            : hours > 0 ? minutes > 0 ? $"{hours}h {minutes}m" : $"{hours}h"
            : minutes > 0 ? $"{minutes}m" : $"{absolute}s");
    }
    public static string Signed(long value, long scale, int places)
    {
        string sign = value > 0 ? "+" : value < 0 ? "-" : "";
        long absolute = Math.Abs(value);
        string whole = (absolute / scale).ToString(CultureInfo.InvariantCulture);
        // Padding keeps leading zeros in the fraction, so value 5 with scale 100 and 2 places
        // gives "+0.05".
        string fraction = (absolute % scale).ToString(CultureInfo.InvariantCulture).PadLeft(places, '0');
        return places == 0 ? sign + whole : sign + whole + "." + fraction;
    }
}
