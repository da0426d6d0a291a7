/*
 * Provides three WPF pieces for a trading client: a filled line plot of a list of numbers against
 * a zero baseline, a modal dialog that sizes and sends a market order from a trend signal, and a
 * scrolling bid/ask tick chart. The two chart elements draw themselves in OnRender and look up
 * their brushes by resource key. The dialog asks the session for a risk-based volume estimate when
 * it opens, then about once a second while idle, and again right before sending. It drops any
 * answer that a newer request has replaced or whose connection or symbol context has changed. It
 * sends an order only when the fresh estimate matches the volume, stop and target the user saw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Indicators;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Views
{
    /// <summary>
    /// Plots the values left to right, scaled so the vertical range always includes zero. It fills
    /// a translucent area between the curve and zero, draws a dashed zero axis, and draws a 2px
    /// line on top. The list is kept as given and read again on every render.
    /// </summary>
    public sealed class ReportCurve : FrameworkElement
    {
        private readonly IReadOnlyList<double> _values;
        /// <summary>
        /// Resource key, not a brush. It is resolved at render time, and nothing is drawn if it
        /// does not resolve to a SolidColorBrush.
        /// </summary>
        private readonly string _brush;

        public ReportCurve(IReadOnlyList<double> values, string brush)
        {
            _values = values;
            _brush = brush;
            // Keeps index 0 at the left edge even when a parent uses right-to-left layout, which
            // would otherwise mirror the plot.
            FlowDirection = FlowDirection.LeftToRight;
            SnapsToDevicePixels = true;
        }

        protected override void OnRender(DrawingContext dc)
        {
            // At least two values are required because X divides by Count - 1, so a single value
            // would divide by zero.
            if (_values.Count < 2 || ActualWidth < 2 || ActualHeight < 2)
            {
                return;
            }

            if (TryFindResource(_brush) is not SolidColorBrush brush)
            {
                return;
            }

            // Forcing zero into the range keeps the baseline inside the plot. For example, values
            // 5..10 give low 0, high 10 and span 10. If every value is 0, the span would be 0, so
            // it is replaced by 1.
            var low = Math.Min(0.0, _values.Min());
            var high = Math.Max(0.0, _values.Max());
            var span = high - low < 0.000000001 ? 1.0 : high - low;
            var plotHeight = ActualHeight - 6;

            double X(int index) => ActualWidth * index / (_values.Count - 1);
            // Leaves a 3px margin top and bottom. With ActualHeight 106, plotHeight is 100, so
            // high maps to y 3 and low maps to y 103.
            double Y(double value) => 3 + plotHeight * (1 - (value - low) / span);

            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                // The curve is an open, unfilled figure.
                context.BeginFigure(new Point(X(0), Y(_values[0])), false, false);
                for (var i = 1; i < _values.Count; i++)
                {
                    context.LineTo(new Point(X(i), Y(_values[i])), true, true);
                }
            }

            var area = new StreamGeometry();
            using (var context = area.Open())
            {
                // The area figure starts on the zero line at the left, passes through every point,
                // and then drops back to zero at the last x. It is closed and filled, so parts
                // below zero shade up to the baseline.
                context.BeginFigure(new Point(X(0), Y(0)), true, true);
                for (var i = 0; i < _values.Count; i++)
                {
                    context.LineTo(new Point(X(i), Y(_values[i])), true, true);
                }

                context.LineTo(new Point(X(_values.Count - 1), Y(0)), true, true);
            }

            // Alpha 38 of 255 gives a faint tint in the line's own colour.
            dc.DrawGeometry(new SolidColorBrush(Color.FromArgb(38, brush.Color.R, brush.Color.G, brush.Color.B)), null, area);

            var muted = TryFindResource("MutedBrush") as SolidColorBrush ?? Brushes.Gray;
            var axisPen = new Pen(
                new SolidColorBrush(Color.FromArgb(102, muted.Color.R, muted.Color.G, muted.Color.B)),
                1.0);
            axisPen.DashStyle = new DashStyle([3.0, 3.0], 0.0);
            // Rounding and then adding 0.5 centres the 1px dashed line on a pixel row, so it is
            // not blurred across two rows.
            var axis = Math.Round(Y(0)) + 0.5;
            dc.DrawLine(axisPen, new Point(0, axis), new Point(ActualWidth, axis));
            // The line is drawn last so it sits above both the fill and the axis.
            dc.DrawGeometry(null, new Pen(brush, 2.0) { LineJoin = PenLineJoin.Round }, geometry);
        }
    }

    public static class SignalTradeDialog
    {
        /// <summary>
        /// Risk text shared by every dialog in the process. It is saved when a dialog closes and
        /// used as the starting value of the next one.
        /// </summary>
        private static string _risk = "1";

        public static async Task ShowAsync(
            ChartViewModel chart,
            SymbolInfo symbol,
            TrendSignal signal,
            TrendState state)
        {
            // Shows nothing when there is no owner window or when Dialogs.AutoAnswer is set.
            if (Services.AppHost.Owner is null || Dialogs.AutoAnswer is not null)
            {
                return;
            }

            // Yielding returns an incomplete task to the caller before the nested modal loop of
            // ShowDialog starts.
            await Task.Yield();
            Build(chart, symbol, signal).ShowDialog();
        }

        /// <summary>
        /// Returns the window without showing it, with all handlers wired, the first estimate
        /// started and the timer running. The timer is stopped only by the Closed event.
        /// </summary>
        public static Window Build(ChartViewModel chart, SymbolInfo symbol, TrendSignal signal)
        {
            var session = chart.Session;
            var digits = symbol.Digits;
            var title = Loc.Get(signal.IsBuy
                ? signal.Strong ? "Signal_StrongBuy" : "Signal_Buy"
                : signal.Strong ? "Signal_StrongSell" : "Signal_Sell");
            var heading = Dialogs.Label(
                $"{title}  ·  {symbol.Name} {chart.Timeframe.Name}",
                signal.IsBuy ? "BuyBrush" : "SellBrush",
                15);
            heading.FontWeight = FontWeights.SemiBold;
            var note = Dialogs.Label(Loc.Get("SignalTradeHint"), "MutedBrush", 12);
            note.Margin = new Thickness(0, 4, 0, 10);

            string Price(long price) => Fixed.Price(price, digits);

            var targets = new ComboBox { MinWidth = 180 };
            // Offers only the levels after signal.Reached, up to 3; for example, Reached 1 lists
            // targets 2 and 3. With nothing selected, Refresh reads a target of 0 and treats it as
            // an invalid request.
            for (var level = signal.Reached + 1; level <= 3; level++)
            {
                targets.Items.Add(new ComboBoxItem
                {
                    Content = Loc.Format("SignalTargetN", level, Price(signal.Target(level))),
                    Tag = signal.Target(level),
                });
            }

            targets.SelectedIndex = 0;
            var risks = Dialogs.NumberBox(_risk);
            risks.Width = 70;
            risks.HorizontalAlignment = HorizontalAlignment.Left;
            var entryNow = Dialogs.Label("—", "TextBrush", 13);
            var volume = Dialogs.Label("—", "TextBrush", 13);
            var loss = Dialogs.Label("—", "SellBrush", 13);
            var profit = Dialogs.Label("—", "BuyBrush", 13);
            var problem = Dialogs.Label(string.Empty, "SellBrush", 12);
            problem.Margin = new Thickness(0, 8, 0, 0);
            volume.FontWeight = FontWeights.SemiBold;

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Appends one auto-height row with a muted caption in column 0 and the value in column
            // 1. Rows appear in call order.
            void Add(string key, UIElement value)
            {
                var row = grid.RowDefinitions.Count;
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var label = Dialogs.Label(Loc.Get(key), "MutedBrush", 12.5);
                label.Margin = new Thickness(0, 4, 16, 4);
                Grid.SetRow(label, row);
                Grid.SetRow(value, row);
                Grid.SetColumn(value, 1);
                if (value is FrameworkElement element)
                {
                    element.Margin = new Thickness(0, 3, 0, 3);
                    element.VerticalAlignment = VerticalAlignment.Center;
                }
                grid.Children.Add(label);
                grid.Children.Add(value);
            }

            Add("SignalPrice", Dialogs.Label(Price(signal.Entry), "TextBrush", 13));
            Add("SignalEntryNow", entryNow);
            var stopLabel = Dialogs.Label(Price(signal.StopNow), "SellBrush", 13);
            Add("SignalStop", stopLabel);
            Add("SignalTarget", targets);
            Add("SignalRisk", risks);
            Add("SignalVolume", volume);
            Add("SignalLossAtStop", loss);
            Add("SignalProfitAtTarget", profit);

            var send = Dialogs.Button(Loc.Get(signal.IsBuy ? "SignalBuy" : "SignalSell"), true, true);
            send.MinWidth = 150;
            var cancel = Dialogs.Button(Loc.Get("Cancel"), false, false, isCancel: true);
            var window = Dialogs.Make(Loc.Get("SignalTradeTitle"), new StackPanel
            {
                Children = { heading, note, grid, problem, Dialogs.Buttons(send, cancel) },
            }, 470);

            // Snapshot of the connection generation, login, group, currency and chart symbol. Any
            // later difference makes every estimate fail as context_changed, so the dialog cannot
            // size a trade for a different account or symbol than the one it opened for.
            var origin = (session.ConnectionGeneration, session.Login, session.Group, session.Currency, chart.SymbolName);
            RiskSizeResp? plan = null;
            long shownTarget = 0, shownStop = 0;
            // Incremented by each Clear and Refresh. An awaited response is applied only if no
            // other Clear or Refresh ran in the meantime.
            var revision = 0;
            // loading is true while an estimate is outstanding, so the timer does not start an
            // overlapping one. busy is true while an order is being sent.
            var loading = false;
            var busy = false;
            var ended = false;
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

            // Runs on every edit of target or risk. It invalidates any in-flight response through
            // revision, drops the plan, disables sending and blanks the figures. Resetting loading
            // lets the next timer tick fetch a fresh estimate.
            void Clear()
            {
                revision++;
                loading = false;
                plan = null;
                send.IsEnabled = false;
                loss.Text = profit.Text = volume.Text = "—";
            }

            async Task Refresh()
            {
                var generation = ++revision;
                var item = targets.SelectedItem as ComboBoxItem;
                var target = item?.Tag is long value ? value : 0;
                var stop = signal.StopNow;
                // The parsed risk must be above 0 and at most 10000 in the scaled units sent as
                // RiskBps, otherwise no request is made.
                var risk = Fixed.ParseScaled(risks.Text, 2);
                var current = origin == (session.ConnectionGeneration, session.Login, session.Group, session.Currency, chart.SymbolName);
                loading = true;
                // Picks one of three outcomes. A changed context and invalid input both produce a
                // local error response without calling the session. Otherwise the session is asked
                // for a risk-based size with the current stop and the chosen target.
                var response = !current
                    ? new RiskSizeResp { Error = "context_changed" }
                    : risk is null or <= 0 or > 10000 || target <= 0
                        ? new RiskSizeResp { Error = "invalid_request" }
                        : await session.RiskSizeAsync(new RiskSizeReq
                        {
                            SymbolId = symbol.Id,
                            Side = signal.IsBuy ? Side.Buy : Side.Sell,
                            StopLoss = stop,
                            TakeProfit = target,
                            RiskBps = (uint)risk.Value,
                        });
                // A closed window or a superseded request leaves the controls untouched.
                if (ended || generation != revision)
                {
                    return;
                }
                loading = false;
                // A response counts as a plan only with positive volume, an empty error, a stop
                // that has not moved during the await, and an unchanged context.
                var ready = response.Volume > 0
                    && response.Error.Length == 0
                    && stop == signal.StopNow
                    && origin == (session.ConnectionGeneration, session.Login, session.Group, session.Currency, chart.SymbolName)
                        ? response
                        : null;
                plan = ready;
                // Records the levels the displayed figures belong to, even when no plan is ready.
                // Send compares against these.
                shownTarget = target;
                shownStop = stop;
                var currency = " " + session.Currency;
                // The stop can move between ticks, so its label is rewritten each time, with a
                // note when the stop has reached the entry price.
                stopLabel.Text = Price(stop) + (stop == signal.Entry ? "  ·  " + Loc.Get("SignalStopAtEntry") : string.Empty);
                entryNow.Text = ready is null ? "—" : Price(response.EntryPrice);
                volume.Text = ready is null ? "—" : Fixed.Lots(response.Volume) + " " + Loc.Get("Lots");
                loss.Text = ready is null ? "—" : Fixed.Money(-response.EstimatedLoss, true) + currency;
                profit.Text = ready is null ? "—" : Fixed.Money(response.TargetProfit, true) + currency;
                // Maps error codes to messages. An empty error without a plan, such as zero volume
                // or a moved stop, falls through to the generic unavailable message.
                problem.Text = response.Error switch
                {
                    "" when ready is not null => string.Empty,
                    "invalid_stops" => Loc.Get("SignalLevelsPassed"),
                    "invalid_request" => Loc.Get("Invalid_Number"),
                    "risk_too_small" => Loc.Get("RiskTooSmall"),
                    _ => Loc.Get("RiskEstimateUnavailable"),
                };
                send.IsEnabled = !busy && ready is not null;
            }

            // Re-estimates about once a second while neither sending nor waiting, so the figures
            // follow market and stop moves.
            timer.Tick += async (_, _) =>
            {
                if (!busy && !loading)
                {
                    await Refresh();
                }
            };
            // Edits do not request at once. Clear blanks the figures and the next tick fetches new
            // ones.
            targets.SelectionChanged += (_, _) => Clear();
            risks.TextChanged += (_, _) => Clear();
            // Setting ended stops late responses from touching the closed window.
            window.Closed += (_, _) =>
            {
                ended = true;
                timer.Stop();
                _risk = risks.Text;
            };

            // Before sending, checks that a plan exists, the market is open and the quote is
            // fresh, then re-estimates and compares against what was shown.
            send.Click += async (_, _) =>
            {
                if (busy || plan is not { } shown)
                {
                    return;
                }
                var closed = session.Closed(symbol.Id);
                if (closed is not null)
                {
                    Services.AppHost.Notify(Loc.Market(closed, false));
                    problem.Text = Loc.Market(closed, false);
                    return;
                }
                var age = session.QuoteAgeMs(symbol.Id);
                // A quote is refused as stale when its age is unknown or exceeds StaleSeconds;
                // with 10 seconds, anything over 10000 ms is refused.
                if (age is null || age.Value > chart.Settings.StaleSeconds * 1000L)
                {
                    problem.Text = Loc.Get("Invalid_Stale");
                    return;
                }
                busy = true;
                send.IsEnabled = false;
                try
                {
                    // Copied before Refresh because Refresh overwrites shownTarget and shownStop.
                    var confirmedTarget = shownTarget;
                    var confirmedStop = shownStop;
                    await Refresh();
                    if (ended || plan is not { } ready)
                    {
                        return;
                    }
                    // If volume, target or stop differ from what the user confirmed, nothing is
                    // sent and the new figures stay on screen for another press.
                    if (ready.Volume != shown.Volume || confirmedTarget != shownTarget || confirmedStop != shownStop)
                    {
                        problem.Text = Loc.Get("RiskEstimateChanged");
                        return;
                    }
                    // Sends a market order with a new id, using the freshly estimated volume and
                    // the displayed stop and target.
                    var outcome = await session.PlaceOrderAsync(
                        Ids.New(),
                        symbol.Id,
                        OrderType.Market,
                        signal.IsBuy ? Side.Buy : Side.Sell,
                        ready.Volume,
                        0,
                        shownStop,
                        shownTarget);
                    Services.AppHost.TradeOutcome(outcome, Loc.Format("DoneAt", Price(outcome.Price)));
                    session.Log("BelraTor Trend", $"Signal trade {(signal.IsBuy ? "buy" : "sell")} {Fixed.Lots(ready.Volume)} {symbol.Name}, stop {Price(shownStop)}, target {Price(shownTarget)}: {(outcome.Accepted ? "accepted" : "refused " + outcome.Reason)}", JournalLevel.Info);
                    // Closes on acceptance or while awaiting the dealer. Otherwise the window
                    // stays open with the reason shown.
                    if (outcome.Accepted || outcome.AwaitingDealer)
                    {
                        window.Close();
                    }
                    else
                    {
                        problem.Text = Loc.OrderFailure(outcome.Reason);
                    }
                }
                finally
                {
                    // Runs even if sending throws. Send is re-enabled only if the window is still
                    // visible and a plan exists.
                    busy = false;
                    if (window.IsVisible)
                    {
                        send.IsEnabled = plan is not null;
                    }
                }
            };
            send.IsEnabled = false;
            // The first estimate is started without awaiting, so Build returns before it finishes.
            _ = Refresh();
            timer.Start();
            return window;
        }
    }

    /// <summary>
    /// Keeps the newest Max bid/ask pairs and draws them as step lines, 3px per tick, with the
    /// newest tick at the right edge of the plot and a 62px price axis to its right.
    /// </summary>
    public sealed class TickChart : FrameworkElement
    {
        public const int Max = 2000;
        private const double Axis = 62;
        private const double Step = 3;
        private readonly List<(long Bid, long Ask)> _ticks = [];
        public int Digits { get; set; } = 5;
        public int Count => _ticks.Count;

        public TickChart() => FlowDirection = FlowDirection.LeftToRight;

        /// <summary>
        /// Ignores non-positive prices and exact repeats of the last pair; for example, adding
        /// (100, 102) twice stores it once.
        /// </summary>
        public void Add(long bid, long ask)
        {
            if (bid <= 0 || ask <= 0 || _ticks.Count > 0 && _ticks[^1] == (bid, ask))
            {
                return;
            }
            _ticks.Add((bid, ask));
            if (_ticks.Count > Max)
            {
                // Trims from the front, so only the newest Max pairs remain.
                _ticks.RemoveRange(0, _ticks.Count - Max);
            }
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            var width = ActualWidth;
            var height = ActualHeight;
            dc.DrawRectangle(Brush("ChartBackgroundBrush"), null, new Rect(0, 0, width, height));
            var plot = width - Axis;
            if (_ticks.Count == 0 || plot < 20 || height < 30)
            {
                return;
            }
            // Counts the ticks that fit at Step spacing; a 300px plot shows floor(100) + 1 = 101
            // ticks.
            var visible = (int)Math.Min(_ticks.Count, Math.Floor(plot / Step) + 1);
            var first = _ticks.Count - visible;
            var low = long.MaxValue;
            var high = long.MinValue;
            for (var i = first; i < _ticks.Count; i++)
            {
                low = Math.Min(low, _ticks[i].Bid);
                high = Math.Max(high, _ticks[i].Ask);
            }
            // Pads the range by an eighth, at least 2 price units. A range of 80 gives padding 10.
            // The minimum also keeps high - low at 4 or more, so Y never divides by zero.
            var padding = Math.Max(2, (high - low) / 8);
            low -= padding;
            high += padding;
            // Maps the padded high to y 8 and the padded low to height - 8.
            double Y(long price) => 8 + (height - 16) * (high - price) / (high - low);
            // Places the last tick at the plot edge and each older one Step px further left.
            double X(int i) => plot - (_ticks.Count - 1 - i) * Step;

            var grid = new Pen(Brush("GridLineBrush"), 1);
            // Draws three grid lines at quarter heights, independent of price.
            for (var i = 1; i < 4; i++)
            {
                var y = Math.Round(height * i / 4.0) + 0.5;
                dc.DrawLine(grid, new Point(0, y), new Point(plot, y));
            }
            dc.DrawLine(new Pen(Brush("LineBrush"), 1), new Point(plot + 0.5, 0), new Point(plot + 0.5, height));
            var sell = Brush("SellBrush");
            var buy = Brush("BuyBrush");
            dc.DrawGeometry(null, new Pen(buy, 1.4), Line(first, i => Y(_ticks[i].Ask), X));
            dc.DrawGeometry(null, new Pen(sell, 1.4), Line(first, i => Y(_ticks[i].Bid), X));
            var dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            var last = _ticks[^1];
            // Labels the unpadded highest ask and lowest bid of the visible window in muted text.
            // The last ask and bid get labels on coloured backgrounds.
            PriceTag(dc, Y(high - padding), Fixed.Price(high - padding, Digits), Brush("MutedBrush"), null, dpi, plot);
            PriceTag(dc, Y(low + padding), Fixed.Price(low + padding, Digits), Brush("MutedBrush"), null, dpi, plot);
            PriceTag(dc, Y(last.Ask), Fixed.Price(last.Ask, Digits), Brushes.White, buy, dpi, plot);
            PriceTag(dc, Y(last.Bid), Fixed.Price(last.Bid, Digits), Brushes.White, sell, dpi, plot);
        }

        /// <summary>
        /// Builds a step line. Each tick first moves horizontally at the previous price, then
        /// vertically to its own price, so a price holds until the next tick. The geometry is
        /// frozen before it is returned.
        /// </summary>
        private StreamGeometry Line(int from, Func<int, double> y, Func<int, double> x)
        {
            var geometry = new StreamGeometry();
            using (var c = geometry.Open())
            {
                c.BeginFigure(new Point(x(from), y(from)), false, false);
                for (var i = from + 1; i < _ticks.Count; i++)
                {
                    c.LineTo(new Point(x(i), y(i - 1)), true, false);
                    c.LineTo(new Point(x(i), y(i)), true, false);
                }
            }
            geometry.Freeze();
            return geometry;
        }

        private static void PriceTag(DrawingContext dc, double y, string text, Brush foreground, Brush? background, double dpi, double plot)
        {
            var type = new Typeface(new FontFamily("Consolas"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            var layout = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, type, 11, foreground, dpi);
            var top = y - layout.Height / 2;
            if (background is not null)
            {
                // The 61px-wide background fills the axis area from plot + 1 to just inside its
                // 62px width.
                dc.DrawRectangle(background, null, new Rect(plot + 1, top - 1, 61, layout.Height + 2));
            }
            dc.DrawText(layout, new Point(plot + 5, top));
        }

        /// <summary>
        /// Falls back to gray when the key does not resolve to a brush.
        /// </summary>
        private Brush Brush(string key) => TryFindResource(key) as Brush ?? Brushes.Gray;
    }
}
