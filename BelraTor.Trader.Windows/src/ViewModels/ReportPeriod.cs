namespace BelraTor.Trader.Windows.ViewModels;

/// <summary>The span a report covers.</summary>
public enum ReportPeriod { Today, Week, Month, ThreeMonths, Year, All, Custom }

/// <summary>The times a report period spans.</summary>
public static class ReportPeriods
{
    /// <summary>From and to, in microseconds since 1970, both ends included: the preset periods run from the start of a
    /// day in <paramref name="zone"/> on, a custom one from the start of <paramref name="from"/> to the end of <paramref name="to"/>.</summary>
    public static (long FromUs, long ToUs) Range(ReportPeriod period, DateTimeOffset now, TimeZoneInfo zone, DateTime from, DateTime to)
    {
        var today = TimeZoneInfo.ConvertTime(now, zone).Date;
        DateTime? start = period switch
        {
            ReportPeriod.Today => today,
            ReportPeriod.Week => today.AddDays(-7),
            ReportPeriod.Month => today.AddMonths(-1),
            ReportPeriod.ThreeMonths => today.AddMonths(-3),
            ReportPeriod.Year => today.AddYears(-1),
            ReportPeriod.Custom => from.Date,
            _ => null,
        };
        if (start is null) return (long.MinValue, long.MaxValue);
        return (Us(start.Value, zone), period == ReportPeriod.Custom ? Us(to.Date.AddDays(1), zone) - 1 : long.MaxValue);
    }

    private static long Us(DateTime day, TimeZoneInfo zone)
    {
        var local = DateTime.SpecifyKind(day, DateTimeKind.Unspecified);
        return new DateTimeOffset(local, zone.GetUtcOffset(local)).ToUnixTimeMilliseconds() * 1000;
    }
}
