/*
 * Wraps the platform's built-in simple moving average: Initialize builds it once over the chosen
 * source and period, and Calculate copies its value at each bar into the output series.
 */
using cAlgo.API;
using cAlgo.API.Indicators;

namespace cAlgo
{
    // A simple moving average of the closes, drawn on the price.
    [Indicator("Average", IsOverlay = true, AccessRights = AccessRights.None)]
    public class Average : Indicator
    {
        [Parameter("Source")]
        public DataSeries Source { get; set; }

        [Parameter("Periods", DefaultValue = 20, MinValue = 1)]
        public int Periods { get; set; }

        [Output("Main", LineColor = "Turquoise")]
        public IndicatorDataSeries Result { get; set; }

        private SimpleMovingAverage _average;

        protected override void Initialize()
        {
            _average = Indicators.SimpleMovingAverage(Source, Periods);
        }

        public override void Calculate(int index)
        {
            // The wrapped series is read at the same index the platform asks for.
            Result[index] = _average.Result[index];
        }
    }
}
