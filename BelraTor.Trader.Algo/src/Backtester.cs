/*
 * Runs a robot over a bar history. The bars after the warmup are replayed as four ticks each, and
 * every tick goes to the simulated broker before it reaches the runner. After the loop, the runner
 * is disposed in every case. Any positions still open are then closed, and the broker's totals and
 * curves are packed into the report.
 */
using BelraTor.Algo.Hosting;

namespace BelraTor.Trader.Algo;

/// <summary>
/// Прогон робота по истории. Обёртка над тем же <see cref="RobotRunner"/>: настоящий Algo-процесс,
/// настоящие колбэки, мост с лимитами и батчами — разница только в брокере, часах и не-реальном времени.
/// </summary>
public static class Backtester
{
    public static async Task<BacktestReport> RunAsync(
        BacktestSettings settings,
        IProgress<double>? progress = null,
        CancellationToken cancel = default)
    {
        var bars = settings.Bars;
        // Warmup is clamped so at least one bar is tested whenever bars exist. For example, 30
        // bars with WarmupBars 50 gives a warmup of 29.
        var warmup = Math.Clamp(settings.WarmupBars, 0, Math.Max(0, bars.Length - 1));

        var broker = new BacktestBroker(settings);
        var log = new List<string>();
        var first = bars.Length > warmup ? bars[warmup] : null;
        // Seeds the broker's clock and quote from the first tested bar's open, or from zero when
        // no bars exist, before the robot starts.
        broker.Tick(first?.T ?? 0, first?.O ?? 0, (first?.O ?? 0) + settings.SpreadPoints);

        var runner = await RobotRunner.StartAsync(settings.Code, "backtest", broker,
            settings.Timeframe, bars[..warmup],
            settings.Parameters, settings.Limits, backtest: true,
            log: line =>
            {
                // Keeps at most 5000 lines and drops later ones. Each line is stamped with the
                // broker's simulated time, not the wall clock.
                if (log.Count < 5000)
                    log.Add($"{DateTimeOffset.FromUnixTimeMilliseconds(broker.NowMs):yyyy-MM-dd HH:mm} {line}");
            },
            timeouts: settings.Timeouts,
            hostExe: settings.HostExe).ConfigureAwait(false);

        var ticks = 0;
        var tested = 0;
        try
        {
            // Внутри бара — четыре тика по OHLC: этого хватает, чтобы стоп- и тейк-заявка
            // не пропали из-за того, что между ними оказался один закрытый бар.
            var step = Timeframes.Seconds(settings.Timeframe) * 1000L / 4;
            for (var i = warmup; i < bars.Length && runner.Running; i++)
            {
                cancel.ThrowIfCancellationRequested();
                var b = bars[i];
                var up = b.C >= b.O;
                // Bullish bars go through the low before the high, bearish bars the reverse. For
                // example, O=100, H=110, L=95, C=105 gives 100, 95, 110, 105.
                var prices = new[] { b.O, up ? b.L : b.H, up ? b.H : b.L, b.C };
                for (var k = 0; k < 4 && runner.Running; k++)
                {
                    // On H1, step is 3600*1000/4 = 900000 ms, so the ticks land at T, T+15, T+30
                    // and T+45 minutes.
                    var t = b.T + k * step;
                    broker.Tick(t, prices[k], prices[k] + settings.SpreadPoints);
                    ticks++;
                    // A false result skips the rest of this bar. The outer loop then stops once
                    // Running is false.
                    if (!await runner.TickAsync(t, prices[k], prices[k] + settings.SpreadPoints).ConfigureAwait(false))
                        break;
                }
                // Records one equity point per tested bar, even when the bar was cut short.
                broker.MarkEquity();
                tested++;
                // Reports roughly every 1% of all bars; with 1000 bars, that is every 10th index.
                if (progress is not null && i % Math.Max(1, bars.Length / 100) == 0)
                    progress.Report((double)(i - warmup + 1) / Math.Max(1, bars.Length - warmup));
            }
            if (runner.Running)
                await runner.StopAsync().ConfigureAwait(false);
        }
        finally
        {
            await runner.DisposeAsync().ConfigureAwait(false);
        }

        // Positions left open are closed with reason "end", and a final mark makes the curve and
        // balance include them.
        broker.CloseAll("end");
        broker.MarkEquity();
        progress?.Report(1);

        // Ended is reported only when the run ended some way other than a normal stop.
        return new BacktestReport(settings.Balance, broker.Balance, broker.MaxDrawdown, tested, ticks,
            runner.Bridge.Refused, broker.Trades, broker.EquityCurve, log,
            runner.Ended is { End: not AlgoEnd.Stopped } e ? e : null)
        {
            RejectedActivations = broker.RejectedActivations
        };
    }
}
