// Placeholder so 003 builds while the trend indicator's calculation is written (a separate
// issue): that work replaces Run and Annotate and deletes this file.
namespace BelraTor.Trader.Indicators;

public static partial class BelraTorTrend
{
    private static void Run(Calc c, int from) => throw new NotImplementedException("nt_trend: Run is not written yet");

    private static Annotations Annotate(Calc c, IndicatorContext context) => throw new NotImplementedException("nt_trend: Annotate is not written yet");
}
