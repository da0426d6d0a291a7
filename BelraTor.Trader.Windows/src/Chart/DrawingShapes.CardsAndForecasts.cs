/*
 * Draws the overlays for measurement and forecast drawings: price and date range boxes, projection
 * arrows with a reached/missed status, copied bar patterns, synthetic candles along a path, angle
 * sectors and an anchored VWAP with deviation bands. Text goes onto cards. CardPieces splits a Loc
 * template into pieces, CardSize and CardWidth measure them with WPF FormattedText, and CardLine
 * paints an optional plate and adds one TextShape per piece to frame.Texts. ForecastBars turns a
 * time interval into series indexes, and the volume sum, projection status, pattern copy and VWAP
 * all use it.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Windows.Localization;

namespace BelraTor.Trader.Windows.Chart;

public static partial class DrawingShapes
{
    private sealed partial class Builder
    {
        /// <summary>
        /// In right-to-left mode the template is split at each Slot match: literal text between
        /// slots becomes a trimmed piece flagged true, and each slot's first group is parsed as an
        /// index into args, whose invariant string is a piece flagged false. Pieces left empty
        /// after trimming, including a null conversion turned into "", are dropped. An index
        /// outside args throws. Otherwise the whole template is formatted invariantly into one
        /// piece flagged false.
        /// </summary>
        private static List<(string Text, bool Ltr)> CardPieces(string template, params object[] args)
        {
            if (!Loc.IsRtl) return [(string.Format(CultureInfo.InvariantCulture, template, args), false)];

            var pieces = new List<(string Text, bool Ltr)>();
            var last = 0;
            foreach (System.Text.RegularExpressions.Match match in Slot.Matches(template))
            {
                if (match.Index > last) pieces.Add((template[last..match.Index].Trim(), true));
                pieces.Add((Convert.ToString(args[int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture)],
                    CultureInfo.InvariantCulture) ?? string.Empty, false));
                last = match.Index + match.Length;
            }

            if (last < template.Length) pieces.Add((template[last..].Trim(), true));
            return [.. pieces.Where(p => p.Text.Length > 0)];
        }

        /// <summary>Ширина строки карточки: сумма ширин кусков и промежутков по 4 px между ними.</summary>
        private static double CardWidth(List<(string Text, bool Ltr)> pieces, double size = 10.5)
        {
            // Gaps are counted only between pieces, so an empty list gives 0. Three pieces of 20,
            // 30 and 10 px give 60 + 2·4 = 68.
            return pieces.Sum(p => CardSize(p.Text, size, p.Ltr).Width) + 4 * Math.Max(0, pieces.Count - 1);
        }

        /// <summary>
        /// The third argument is what the pieces' flag feeds, so a piece flagged true is measured
        /// right-to-left. The brush is required by FormattedText but does not affect the size. The
        /// width includes trailing whitespace.
        /// </summary>
        private static (double Width, double Height, double Baseline) CardSize(string text, double size = 10.5, bool rtl = false)
        {
            var piece = new FormattedText(text, CultureInfo.InvariantCulture,
                rtl ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
                CardFace, size, Brushes.White, 1.0);
            return (piece.WidthIncludingTrailingWhitespace, piece.Height, piece.Baseline);
        }

        private double CardLine(double left, double y, List<(string Text, bool Ltr)> pieces, Color color,
            Color? background = null, double size = 10.5)
        {
            // Each piece is measured once here, and the width uses the same 4 px gap rule as
            // CardWidth so that centring by CardWidth matches the drawn width. Max throws on an
            // empty piece list.
            var sizes = pieces.Select(p => CardSize(p.Text, size, p.Ltr)).ToList();
            var width = sizes.Sum(s => s.Width) + 4 * Math.Max(0, pieces.Count - 1);
            var height = sizes.Max(s => s.Height);
            var baseline = sizes.Max(s => s.Baseline);
            if (background is { } fill)
            {
                // The plate's top sits baseline + 1 px above y, it is height + 2 px tall and it
                // reaches 3 px past the text on each side.
                var top = y - baseline - 1;
                Paint([new(left - 3, top), new(left + width + 3, top), new(left + width + 3, top + height + 2), new(left - 3, top + height + 2)], closed: true, color: Colors.Transparent, width: 0, fill: fill);
            }

            var x = left + width;
            // In right-to-left mode the cursor starts at the right edge and moves left, so the
            // first piece is rightmost. Otherwise it moves right from left.
            var cursor = Loc.IsRtl ? x : left;
            for (int i = 0; i < pieces.Count; i++)
            {
                var pw = sizes[i].Width;
                var pieceLeft = Loc.IsRtl ? cursor - pw : cursor;
                frame.Texts.Add(new TextShape(pieceLeft, y, pieces[i].Text, color, size));
                cursor = Loc.IsRtl ? cursor - pw - 4 : cursor + pw + 4;
            }
            return width;
        }

        /// <summary>Карточка прогноза: каждая строка шаблона из Loc на подложке цвета background,
        ///   по центру x и в пределах области графика; без заданного цвета текст контрастен подложке.</summary>
        private void ForecastCard(double x, double y, CardText text, Color background, Color? color = null)
            => ForecastCard(x, y, [text], background, color);

        /// <summary>
        /// Every CardText template is split on '\n', and each resulting line becomes its own row.
        /// </summary>
        private void ForecastCard(double x, double y, IReadOnlyList<CardText> texts, Color background, Color? color = null)
        {
            var rows = texts
                .SelectMany(t => Loc.Get(t.Key).Split('\n').Select(line => CardPieces(line, t.Args)))
                .ToList();
            for (int row = 0; row < rows.Count; row++)
            {
                var width = CardWidth(rows[row], 10.5);
                // Each row is centred on x independently, then clamped between 4 px and PlotWidth
                // − width − 8. Math.Max keeps the upper bound at least 4, so Clamp does not throw
                // when the row is wider than the plot. For x = 100 and width 60, left is 70. With
                // PlotWidth 120 the bound is 52, so left becomes 52.
                var left = Math.Clamp(x - width / 2, 4, Math.Max(4, frame.PlotWidth - width - 8));
                // Rows are 16 px apart. Without an explicit colour the text takes Contrast of the
                // plate colour.
                CardLine(left, y + row * 16, rows[row], color ?? Contrast(background), background, 10.5);
            }
        }

        /// <summary>Однострочная карточка с готовым текстом, без подстановки шаблона.</summary>
        private void ForecastCard(double x, double y, string text, Color background, Color? color = null)
        {
            // The text is used as one piece flagged with the current direction, with no slot
            // splitting.
            var pieces = new List<(string Text, bool Ltr)> { (text, Loc.IsRtl) };
            var width = CardSize(text, 10.5, Loc.IsRtl).Width;
            var left = Math.Clamp(x - width / 2, 4, Math.Max(4, frame.PlotWidth - width - 8));
            CardLine(left, y, pieces, color ?? Contrast(background), background, 10.5);
        }

        /// <summary>Подпись прогноза по шаблону из Loc, без подложки.</summary>
        private void ForecastLabel(double x, double y, CardText text, Color color, double size = 10.5)
            => CardLine(x, y, CardPieces(Loc.Get(text.Key), text.Args), color, null, size);

        private void ForecastRange(Point a, Point b)
        {
            // Equal prices count as up. Only PriceRange takes the up/down palette colour; the
            // other kinds use _color.
            var up = d.Price2 >= d.Price1;
            var tint = d.Kind == DrawingKind.PriceRange ? (up ? palette.Up : palette.Down) : _color;
            Point[] rect = [a, new(b.X, a.Y), b, new(a.X, b.Y)];
            if (d.Fill) Paint(rect, closed: true, color: Colors.Transparent, width: 0, fill: FillOf(40, tint));
            GrabInside(rect);
            Grab([.. rect, rect[0]]);
            var middle = (a.X + b.X) / 2;
            var divide = (a.Y + b.Y) / 2;
            // The price kinds draw the horizontal edges and a vertical centre arrow from a's level
            // to b's. The date kinds below draw the vertical edges and a horizontal arrow at
            // mid-height. DatePriceRange gets both.
            if (d.Kind is DrawingKind.PriceRange or DrawingKind.DatePriceRange)
            {
                Line(new(a.X, a.Y), new(b.X, a.Y), color: tint);
                Line(new(a.X, b.Y), new(b.X, b.Y), color: tint);
                Line(new(middle, a.Y), new(middle, b.Y), color: tint);
                Arrowhead(new(middle, a.Y), new(middle, b.Y), tint);
            }
            if (d.Kind is DrawingKind.DateRange or DrawingKind.DatePriceRange)
            {
                Line(new(a.X, a.Y), new(a.X, b.Y), color: tint);
                Line(new(b.X, a.Y), new(b.X, b.Y), color: tint);
                Line(new(a.X, divide), new(b.X, divide), color: tint);
                Arrowhead(new(a.X, divide), new(b.X, divide), tint);
            }
            var measure = DrawingMeasure.Of(d.Time1, d.Price1, d.Time2, d.Price2, digits, mapper.Series);
            var texts = new List<CardText>();
            if (d.Kind is DrawingKind.PriceRange or DrawingKind.DatePriceRange)
                texts.Add(ForecastText("Measure_Price", measure.ChangeText(digits), measure.PercentText(), measure.PipsText(), measure.Change.ToString(CultureInfo.InvariantCulture)));
            if (d.Kind is DrawingKind.DateRange or DrawingKind.DatePriceRange)
                texts.Add(ForecastText("Measure_Date", measure.Bars, measure.DurationText(), ForecastVolume(d.Time1, d.Time2)));
            // Screen Y grows downward. DateRange cards and falling price ranges sit 18 px below
            // the lower edge. Rising price ranges sit 8 px above the upper edge, moved up 15 px
            // per extra text: with a.Y = 200, b.Y = 120 and two texts, top = 120 − 8 − 15 = 97.
            var top = d.Kind == DrawingKind.DateRange ? Math.Max(a.Y, b.Y) + 18 : up ? Math.Min(a.Y, b.Y) - 8 - ((texts.Count - 1) * 15) : Math.Max(a.Y, b.Y) + 18;
            ForecastCard(middle, top, texts, tint);
        }

        private long ForecastVolume(long t1, long t2)
        {
            var (from, to) = ForecastBars(t1, t2);
            var bars = mapper.Series;
            long volume = 0;
            // The i >= 0 guard gives 0 for the (-1, -2) result and for an IndexOf miss on the
            // start bar.
            for (int i = from; i <= to && i >= 0; i++) volume += bars[i].Volume;
            return volume;
        }

        /// <summary>Пара времён → индексы первого и последнего бара серии в этом интервале;
        ///   (-1, -2), если серия пуста или интервал лежит вне её.</summary>
        private (int From, int To) ForecastBars(long t1, long t2)
        {
            var bars = mapper.Series;
            if (bars.Count == 0) return (-1, -2);
            var right = Math.Max(t1, t2);
            var left = Math.Min(t1, t2);
            // Bars are taken as ordered by time, with bars[0] earliest and bars[^1] latest.
            if (right < bars[0].Time || left > bars[^1].Time) return (-1, -2);
            // Ends outside the series are clamped to the first or last bar. Inside it, the bar is
            // found by its BarStart time, and IndexOf returns -1 if no bar has that start.
            var from = left <= bars[0].Time ? 0 : bars.IndexOf(bars.Timeframe.BarStart(left));
            var to = right >= bars[^1].Time ? bars.Count - 1 : bars.IndexOf(bars.Timeframe.BarStart(right));
            return (from, to);
        }

        private void ForecastProjection(Point a, Point b)
        {
            Line(a, b, LineStyle.Dots);
            Arrowhead(a, b);
            var measure = DrawingMeasure.Of(d.Time1, d.Price1, d.Time2, d.Price2, digits, mapper.Series);
            Tag(a.X + 4, a.Y - 6, Price(d.Price1), _color, null, PanelIcon);
            var bars = mapper.Series;
            string status;
            Color tag;
            // A target time later than the last bar cannot be judged yet, so the card shows the
            // pending text in the drawing colour.
            if (bars.Count == 0 || d.Time2 > bars[^1].Time)
            {
                status = Loc.Get("Forecast_Pending");
                tag = _color;
            }
            else
            {
                var (from, to) = ForecastBars(d.Time1, d.Time2);
                var up = d.Price2 >= d.Price1;
                var reached = false;
                // The start bar is skipped. The forecast counts as reached if any later bar up to
                // the target touches Price2: High for a rise, Low for a fall. An interval outside
                // the series leaves reached false, which reports failure.
                for (int i = from + 1; i <= to && from >= 0; i++) reached |= up ? bars[i].High >= d.Price2 : bars[i].Low <= d.Price2;
                (status, tag) = reached ? (Loc.Get("Forecast_Success"), palette.Up) : (Loc.Get("Forecast_Failure"), palette.Down);
            }
            // The card sits 10 px above the target for a rise and 22 px below it for a fall.
            ForecastCard(b.X, b.Y + (d.Price2 >= d.Price1 ? -10 : 22),
                ForecastText("Forecast_Card", Price(d.Price2), measure.ChangeText(digits), measure.PercentText(), status), tag);
        }

        private void ForecastBarPattern(Point[] anchors)
        {
            var (from, to) = ForecastBars(d.Time1, d.Time2);
            Paint([anchors[0], new(anchors[1].X, anchors[0].Y)], color: _color, width: 1,
                style: LineStyle.Dash);
            Grab([anchors[0], anchors[1]]);
            // Without bars in the Time1–Time2 interval, only the dashed baseline is drawn.
            if (from < 0) return;
            var bars = mapper.Series;
            // Every copied bar is shifted so that the first bar's open lands on Price3. If Price3
            // = 1500 and the first open is 1200, the shift is 300, and a close of 1250 is drawn at
            // 1550.
            var shift = d.Price3 - bars[from].Open;
            var startX = mapper.XOfTimeExact(d.Time3);
            var spacing = mapper.Spacing;
            var half = Math.Max(1, spacing * 0.7 / 2);
            for (int i = from; i <= to; i++)
            {
                var bar = bars[i];
                // The copies are laid out one bar spacing apart from Time3's x, whatever times the
                // source bars had.
                var x = startX + (i - from) * spacing;
                ForecastCandle(x, half, bar.Open + shift, bar.High + shift, bar.Low + shift, bar.Close + shift, 140);
            }
            Grab([new(startX, mapper.Y(d.Price3)), new(startX + (to - from) * spacing, mapper.Y(bars[to].Close + shift))]);
        }

        private void ForecastCandle(double x, double half, long open, long high, long low, long close, byte alpha)
        {
            var body = ChartColors.WithAlpha(close >= open ? palette.Up : palette.Down, alpha);
            Paint([new(x, mapper.Y(high)), new(x, mapper.Y(low))], color: body);
            var top = mapper.Y(Math.Max(open, close));
            var bottom = mapper.Y(Math.Min(open, close));
            // The body is at least 1 px tall, so a doji stays visible. The fill uses half the
            // outline's alpha, for example 70 for 140.
            Paint([new(x - half, top), new(x + half, top), new(x + half, Math.Max(bottom, top + 1)), new(x - half, Math.Max(bottom, top + 1))],
                closed: true, color: body, fill: ChartColors.WithAlpha(body, (byte)(alpha / 2)));
        }

        private void ForecastGhostFeed(Point[] anchors)
        {
            Path(anchors, style: LineStyle.Dash);
            var bars = mapper.Series;
            var period = Math.Max(1, bars.Timeframe.Seconds);
            long variability;
            // A positive "avgHL" option sets the wick size. Otherwise it is the mean High − Low of
            // the last 50 bars, at least 1, or 10 when the series is empty.
            if (long.TryParse(d.Option("avgHL"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var configured) && configured > 0)
                variability = configured;
            else
            {
                long sum = 0;
                int count = 0;
                for (int i = Math.Max(0, bars.Count - 50); i < bars.Count; i++)
                {
                    sum += bars[i].High - bars[i].Low;
                    count++;
                }
                variability = count > 0 ? Math.Max(1, sum / count) : 10;
            }
            var half = Math.Max(1, mapper.Spacing * 0.7 / 2);
            // The candles follow d.Points(), not the anchors drawn above. points[0] throws if
            // there are none.
            var points = d.Points().ToList();
            var prev = points[0].Price;
            for (int s = 0; s < points.Count - 1; s++)
            {
                var (startTime, startPrice) = points[s];
                var (endTime, endPrice) = points[s + 1];
                // There is one candle per timeframe period, with at least one per segment even
                // when end is not after start, and at most 2000. With period 60 from time 0 to
                // 300, count is 5.
                var count = Math.Max(1, (endTime - startTime) / period);
                for (int i = 1; i <= count && i <= 2000; i++)
                {
                    // The close is interpolated in integer arithmetic, so it truncates toward
                    // zero. For prices 1000 to 1100 over 5 steps the closes are 1020, 1040 … 1100.
                    // Each open is the previous close, and the wicks reach variability / 4 beyond
                    // the body.
                    var close = startPrice + ((endPrice - startPrice) * i / count);
                    var open = prev;
                    var high = Math.Max(open, close) + (variability / 4);
                    var low = Math.Min(open, close) - (variability / 4);
                    ForecastCandle(mapper.XOfTimeExact(startTime + (i * period)), half, open, high, low, close, 120);
                    prev = close;
                }
            }
        }

        // Сектор: дуга от луча a→b к лучу a→c с подписями угла и цены
        private void ForecastSector(Point a, Point b, Point c)
        {
            var radius = Distance(a, b);
            var first = Math.Atan2(b.Y - a.Y, b.X - a.X);
            var second = Math.Atan2(c.Y - a.Y, c.X - a.X);
            var sweep = second - first;
            // Дуга идёт кратчайшим путём
            while (sweep <= -Math.PI) sweep += 2 * Math.PI;
            while (sweep > Math.PI) sweep -= 2 * Math.PI;
            // The arc uses 49 points at equal steps from ray a→b to ray a→c at radius |ab|.
            Point[] arc = [.. Enumerable.Range(0, 49).Select(k => new Point(a.X + (radius * Math.Cos(first + (sweep * k / 48))), a.Y + (radius * Math.Sin(first + (sweep * k / 48)))))];
            Point[] wedge = [a, .. arc];
            if (d.Fill)
            {
                Paint(wedge, closed: true, color: Colors.Transparent, width: 0, fill: FillOf(38));
                GrabInside(wedge);
            }
            Path(wedge, closed: true);
            var degrees = Math.Abs(sweep) * 180 / Math.PI;
            Label(a.X + 6, a.Y - 6, degrees.ToString("0.0", CultureInfo.InvariantCulture) + "°");
            Label(b.X + 4, b.Y - 4, Price(d.Price2));
        }

        private void ForecastVwap(Point anchor)
        {
            // Passing long.MaxValue as the end makes ForecastBars take every bar from Time1 to the
            // last bar.
            var (from, to) = ForecastBars(d.Time1, long.MaxValue);
            if (from < 0)
            {
                // If Time1 falls outside the series or on no bar, only a 1 px stub is drawn at the
                // anchor.
                Line(anchor, new(anchor.X + 1, anchor.Y));
                return;
            }
            // The band multiplier comes from the "bands" option clamped to 0–5, with 1 as the
            // default. A value of 0 hides the bands.
            var multiplier = double.TryParse(d.Option("bands"), NumberStyles.Number, CultureInfo.InvariantCulture, out var configuredBands)
                ? Math.Clamp(configuredBands, 0, 5)
                : 1;
            var bars = mapper.Series;
            double pv = 0, total = 0;
            double squared = 0;
            List<Point> center = [], upper = [], lower = [];
            double value = 0;
            for (int i = from; i <= to; i++)
            {
                var bar = bars[i];
                var typical = (bar.High + bar.Low + bar.Close) / 3.0;
                // Volume is floored at 1, so zero-volume bars still weigh in and total is never
                // zero.
                var volume = Math.Max(1L, bar.Volume);
                pv += typical * volume;
                squared += typical * typical * volume;
                total += volume;
                value = pv / total;
                // Deviation is sqrt(E[p²] − VWAP²), floored at 0 against rounding. Two bars with
                // typical prices 100 and 110 and volume 1 give VWAP 105, deviation sqrt(11050 −
                // 11025) = 5, and bands of 100 and 110.
                var deviation = Math.Sqrt(Math.Max(0, (squared / total) - (value * value)));
                var x = mapper.X(i);
                center.Add(new(x, mapper.Y(value)));
                upper.Add(new(x, mapper.Y(value + (multiplier * deviation))));
                lower.Add(new(x, mapper.Y(value - (multiplier * deviation))));
            }
            // A single-bar VWAP is drawn as a 1 px stub, because a path needs two points.
            Path(center.Count > 1 ? [.. center] : [center[0], new(center[0].X + 1, center[0].Y)]);
            if (multiplier > 0 && center.Count > 1)
            {
                Paint([.. upper], color: ChartColors.WithAlpha(_color, 150), width: 1, style: LineStyle.Dots);
                Paint([.. lower], color: ChartColors.WithAlpha(_color, 150), width: 1, style: LineStyle.Dots);
            }
            Tag(center[^1].X + 4, center[^1].Y + 4, "VWAP " + Price((long)Math.Round(value, MidpointRounding.ToEven)), _color, null, PanelIcon);
        }
    }
}
