namespace cAlgo.API.Indicators;

/// <summary>What Indicators.SimpleMovingAverage gives: the average as Result.</summary>
public sealed class SimpleMovingAverage
{
    internal SimpleMovingAverage(DataSeries result) => Result = result;

    public DataSeries Result { get; }
}
