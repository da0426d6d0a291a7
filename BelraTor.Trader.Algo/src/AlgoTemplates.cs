/*
 * Keeps two C# source texts as string constants: one indicator class and one robot class, each
 * written against the host's attributes, base classes and helpers such as Indicators, Bars and
 * Symbol. Nothing in this file parses or compiles them, so they are only checked where the text is
 * later compiled.
 */
namespace BelraTor.Trader.Algo;

// Sample code: two starting points that compile as they stand, so nobody begins from a blank page.
public static class AlgoTemplates
{
    /// <summary>
    /// This is a raw string literal, so the whitespace before the closing quotes is cut from every
    /// line and the class text starts at column zero. Initialize builds the simple average once,
    /// and Calculate then only copies its value at each index into the output. Period, limited to
    /// 1..500 by its attribute, sets the window length.
    /// </summary>
    public const string Indicator = """
        // A simple indicator: the average of the last closes, drawn on the price.
        [Indicator("My average", Overlay = true)]
        public class MyAverage : Indicator
        {
            [Parameter("Period", Min = 1, Max = 500)]
            public int Period { get; set; } = 20;

            [Output("Average", Color = "#F5A623")]
            public OutputSeries Result { get; set; }

            private DataSeries _average;

            protected override void Initialize()
            {
                _average = Indicators.Sma(Bars.Close, Period);
            }

            public override void Calculate(int index)
            {
                Result[index] = _average[index];
            }
        }
        """;

    /// <summary>
    /// The robot builds two exponential averages in OnStart. On each new bar it tests the bar at
    /// Count - 2 for a crossing, and does nothing while any position is open. Trade sets the stop
    /// and take levels from the entry price in points. For example, a buy at an Ask of 1.10000 with
    /// a PointSize of 0.00001 gets a stop of 1.09700 from 300 stop points and a take of 1.10600
    /// from 600 take points. A sell starts from Bid with the signs reversed, and a count of zero
    /// leaves that level null.
    /// </summary>
    public const string Robot = """
        // A simple robot: buys when the fast average crosses above the slow one, sells when it crosses below.
        // One position at a time, with a stop loss and a take profit in points.
        [Robot("My crossing robot")]
        public class MyCrossingRobot : Robot
        {
            [Parameter("Fast period", Min = 1, Max = 200)]
            public int Fast { get; set; } = 10;

            [Parameter("Slow period", Min = 2, Max = 500)]
            public int Slow { get; set; } = 30;

            [Parameter("Lots", Min = 0.01, Max = 1, Step = 0.01)]
            public double Lots { get; set; } = 0.01;

            [Parameter("Stop loss (points)", Min = 0, Max = 10000)]
            public int StopPoints { get; set; } = 300;

            [Parameter("Take profit (points)", Min = 0, Max = 10000)]
            public int TakePoints { get; set; } = 600;

            private DataSeries _fast;
            private DataSeries _slow;

            protected override void OnStart()
            {
                _fast = Indicators.Ema(Bars.Close, Fast);
                _slow = Indicators.Ema(Bars.Close, Slow);
                Print($"Started on {Symbol.Name} {Bars.Timeframe}");
            }

            protected override void OnBar()
            {
                // The bar that just closed is Count - 2; the new one (Count - 1) has only its first price.
                var closed = Bars.Count - 2;
                if (Positions.Count > 0)
                {
                    return;
                }

                if (Indicators.CrossedAbove(_fast, _slow, closed))
                {
                    Trade(TradeType.Buy);
                }
                else if (Indicators.CrossedBelow(_fast, _slow, closed))
                {
                    Trade(TradeType.Sell);
                }
            }

            protected override void OnPositionClosed(Position position)
            {
                Print($"Closed #{position.Id}: {position.NetProfit:0.00} {Account.Currency}");
            }

            private void Trade(TradeType type)
            {
                var buy = type == TradeType.Buy;
                var price = buy ? Symbol.Ask : Symbol.Bid;
                double? stop = StopPoints > 0 ? price + (buy ? -1 : 1) * StopPoints * Symbol.PointSize : null;
                double? take = TakePoints > 0 ? price + (buy ? 1 : -1) * TakePoints * Symbol.PointSize : null;
                var result = buy ? Buy(Lots, stop, take, "cross") : Sell(Lots, stop, take, "cross");
                Print(result.IsSuccessful ? $"{type} {Lots} at {price}" : $"{type} refused: {result.Error}");
            }
        }
        """;
}
