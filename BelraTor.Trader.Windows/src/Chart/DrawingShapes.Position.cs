/*
 * Draws a long or short position tool: shaded profit and loss zones from the entry, a shaded trace
 * of how the trade played out, price tags while selected and, when stats are shown, target and
 * stop cards plus a summary panel that may carry a send button. ForecastPosition drives the
 * drawing and calls ForecastTrade, EdgeCard and ForecastPanel in turn. EdgeCard and ForecastPanel
 * share a list of occupied rectangles: each card adds its box to it, so the cards placed first are
 * avoided by whatever is placed after them. Results go into the shared frame's PriceTags,
 * Reserved, Details, Texts and PositionButtons lists, and RoundBox and PanelGlyph supply the
 * vector outlines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Chart;

public static partial class DrawingShapes
{
    private sealed partial class Builder
    {
        /// <summary>A long or short position tool: profit and loss zones from the entry, the traced
        /// outcome, price tags while selected and, with stats shown, edge cards and a panel whose
        /// button sends the order.</summary>
        private Point[] ForecastPosition()
        {
            // Only LongPosition counts as long; any other kind is laid out as a short.
            var isLong = d.Kind == DrawingKind.LongPosition;
            // A drawing without settings gets a fresh default object, so AlwaysShowStats and
            // Compact take their default values.
            PositionToolSettings settings = d.Position ?? new PositionToolSettings();
            var x0 = mapper.XOfTimeExact(d.Time1);
            // The right edge follows whichever of the target and stop times is later, so either
            // anchor can stretch the tool.
            var x1 = mapper.XOfTimeExact(Math.Max(d.Time2, d.Time3));
            // Keeps the tool at least 4 pixels wide; e.g. x0 = 100 and x1 = 101 give x1 = 104.
            if (x1 - x0 < 4) x1 = x0 + 4;
            var yEntry = mapper.Y(d.Price1);
            var yTarget = mapper.Y(d.Price2);
            var yStop = mapper.Y(d.Price3);
            var up = palette.Up;
            var down = palette.Down;

            Paint([new(x0, yEntry), new(x1, yEntry), new(x1, yTarget), new(x0, yTarget)], true, Colors.Transparent, 0, FillOf(46, up), LineStyle.Solid);
            Paint([new(x0, yEntry), new(x1, yEntry), new(x1, yStop), new(x0, yStop)], true, Colors.Transparent, 0, FillOf(46, down), LineStyle.Solid);
            Path([new Point(x0, yTarget), new Point(x1, yTarget)], false, stroke: up);
            Path([new Point(x0, yStop), new Point(x1, yStop)], false, stroke: down);
            Path([new Point(x0, yEntry), new Point(x1, yEntry)], false, stroke: palette.Text);
            // The grab area spans both zones, from the target line to the stop line.
            GrabInside([new(x0, yTarget), new(x1, yTarget), new(x1, yStop), new(x0, yStop)]);

            // Figures may be null; r is then null, currency is empty and no stats are drawn.
            var figures = vm.PositionNumbers(d);
            var r = figures?.Result;
            var currency = figures?.Currency ?? "";
            // The outcome trace is drawn with or without figures; it needs them only for its
            // profit label.
            ForecastTrade(isLong, x0, yEntry, figures);

            // Without figures, the missing-rate message is shown just above the entry line
            // wherever stats would otherwise appear.
            if (figures is null && (selected || settings.AlwaysShowStats)
                && vm.MissingPositionRate() is { } rateMessage)
                Label(x0 + 4, yEntry - 4, rateMessage, size: 10.5);
            if (selected)
            {
                frame.PriceTags.Add(new(yTarget, Price(d.Price2), up, palette.Background, false));
                frame.PriceTags.Add(new(yStop, Price(d.Price3), down, palette.Background, false));
                frame.PriceTags.Add(new(yEntry, Price(d.Price1), palette.Text, palette.Background, false));
            }
            // Stats need a computed result and either a selected tool or AlwaysShowStats.
            if (r is not null && (selected || settings.AlwaysShowStats))
            {
                var middle = (x0 + x1) / 2;
                // An unknown volume shows a dash instead of a lot count.
                var lots = r.Volume is { } volume ? Fixed.Lots(volume) : "—";
                var main = mapper.MainHeight;
                // Occupied space starts as the level-label boxes, then adds chart obstacles within
                // 260 pixels above or below the zone, leaving out the zoom buttons.
                var taken = TradeLabelBoxes();
                var zoneTop = Math.Min(yTarget, yStop);
                var zoneBottom = Math.Max(yTarget, yStop);
                taken.AddRange(ChartLabels.Obstacles(frame, true)
                    .Where(o => o.Who != "zoom buttons" && o.Rect.Bottom >= zoneTop - 260 && o.Rect.Top <= zoneBottom + 260)
                    .Select(o => o.Rect));
                // In compact mode both cards stay Rect.Empty and the panel is given empty
                // rectangles.
                var targetCard = Rect.Empty;
                var stopCard = Rect.Empty;
                if (!settings.Compact)
                {
                    // The outward sign moves the card away from the entry: up (-1) for a long's
                    // target and a short's stop, down otherwise. The stop percent is forced
                    // negative and the stop money shown as a loss.
                    targetCard = EdgeCard(middle, yTarget, isLong ? -1 : 1, ForecastText("Position_TargetShort", Price(d.Price2),
                        "(" + DrawingMeasure.Signed(r.TargetPercent, 100, 2) + "%)", Fixed.Money(r.RewardAtTarget, true)), up, taken, main, "target");
                    stopCard = EdgeCard(middle, yStop, isLong ? 1 : -1, ForecastText("Position_StopShort", Price(d.Price3),
                        "(" + DrawingMeasure.Signed(-Math.Abs(r.StopPercent), 100, 2) + "%)", Fixed.Money(-r.RiskAtStop, true)), down, taken, main, "stop");
                }
                // The button text is the lot count only for live figures with a known volume, in a
                // writable session, when the drawing's "sent" option differs from SentKey for this
                // volume; otherwise no button is drawn.
                ForecastPanel(middle, yEntry, yTarget, yStop, isLong, [
                    [("ratio", Loc.Get("Position_RatioLabel"), DrawingMeasure.Signed(r.Ratio, 100, 2).TrimStart('+')), ("lots", Loc.Get("Position_LotsLabel"), lots)]],
                    figures is not null ? PositionFigures.LimitText(figures) : "",
                    figures is { Live: true } && r.Volume is { } sendVolume && !vm.Session.ReadOnly && d.Option("sent") != ChartViewModel.SentKey(d, sendVolume) ? Fixed.Lots(sendVolume) : null, targetCard, stopCard, taken, main,
                    $"{Loc.Get("Position_RiskLabel")}: {Money(r.RiskAtStop, false)} ({DrawingMeasure.Signed(r.RiskPercent, 100, 2).TrimStart('+')}%)\n" +
                    $"{Loc.Get("Position_MarginLabel")}: {Money(r.Margin, false)}\n" +
                    $"{Loc.Get("Position_TargetWord")}: {Price(d.Price2)} · {r.TargetPoints} · {Money(r.RewardAtTarget, true)}\n" +
                    $"{Loc.Get("Position_StopWord")}: {Price(d.Price3)} · {r.StopPoints} · {Money(-r.RiskAtStop, true)}");
            }
            // The returned points are the tool's anchors: entry, target and stop at the left edge,
            // and entry at the right edge.
            return [new(x0, yEntry), new(x0, yTarget), new(x0, yStop), new(x1, yEntry)];

            // Appends the currency, which is empty when there are no figures.
            string Money(decimal amount, bool signed) => Fixed.Money(amount, signed) + " " + currency;
        }
        private Rect EdgeCard(double middle, double yEdge, int outward, CardText text,
            Color background, List<Rect> taken, double main, string what)
        {
            var pieces = CardPieces(Loc.Get(text.Key), text.Args);
            // Adds 6 pixels of padding to the text width.
            var width = CardWidth(pieces) + 6;
            // Keeps the card inside the plot; Math.Max stops the upper bound falling below 4 when
            // the card is wider than the plot, which Math.Clamp would reject.
            var left = Math.Clamp(middle - width / 2, 4, Math.Max(4, frame.PlotWidth - width - 8));
            // The box spans baseline-14 to baseline+4, so an upward card ends 2 pixels above the
            // edge and a downward card starts 3 pixels below it.
            var baseline = outward < 0 ? yEdge - 6 : yEdge + 17;
            // Steps 6 pixels outward while the box collides, at most 40 times (240 pixels),
            // keeping the first free spot.
            for (var i = 0; i < 40 && taken.Any(t => t.IntersectsWith(box(baseline))); i++) baseline += outward * 6;
            // A box that leaves the main area, with a 2-pixel margin, is flipped to the other side
            // of the edge without a new collision check.
            if (box(baseline).Top < 2 || box(baseline).Bottom > main - 2) baseline = outward < 0 ? yEdge + 17 : yEdge - 6;
            CardLine(left + 3, baseline, pieces, Contrast(background), background);
            var result = box(baseline);
            // Recording the card lets later cards and the panel avoid it.
            taken.Add(result);
            frame.Reserved.Add((what, result));
            return result;

            Rect box(double at) => new(left, at - 14, width, 18);
        }

        private void ForecastPanel(double middle, double yEntry, double yTarget, double yStop, bool isLong,
            List<(string Icon, string Label, string Value)[]> rows, string warning, string? button,
            Rect targetCard, Rect stopCard, List<Rect> taken, double main, string details)
        {
            // The first row's width counts the values, 12 pixels between items and 23 for the
            // warning icon when there is a warning.
            var firstWidth = rows[0].Sum(item => ValueWidth(item.Value)) + 12 * (rows[0].Length - 1) + (warning.Length > 0 ? 23 : 0);
            List<(string, bool)>? actionPieces = button is null ? [] : CardPieces(Loc.Get(isLong ? "Position_BuyButton" : "Position_SellButton"), button);
            var actionWidth = button is null ? 0 : CardWidth(actionPieces, PanelIcon) + PanelIcon + PanelRow;
            // 8 pixels of padding on each side, plus a 12-pixel gap before the button.
            var width = 8 + firstWidth + (button is null ? 0 : 12 + actionWidth) + 8;
            var right = frame.PlotWidth - 6;
            var defaultLeft = Math.Max(4, right - width);
            // Fallback position: the 24-pixel box centred on the entry, clamped to the main area,
            // used if no free slot is found.
            double top = Math.Clamp(yEntry - 12, 2, Math.Max(2, main - 24 - 2));

            // A copy is searched so the candle boxes never enter the shared list; the panel itself
            // is not added to it either.
            var searchTaken = new List<Rect>(taken);
            searchTaken.AddRange(CandleBoxes(defaultLeft, right));
            var placed = false;
            // Each further lane moves left by the panel width plus PanelPad, while the lane still
            // starts at least 4 pixels in.
            for (var shift = 0; !placed && defaultLeft - shift * (width + PanelPad) >= 4; shift += 1)
            {   // Rightmost free lane, then a free lane nearest the entry.
                double left = defaultLeft - shift * (width + PanelPad);
                var boxes = shift == 0 ? searchTaken : taken.Concat(CandleBoxes(left, left + width)).ToList();
                var candidates = boxes.Where(b => b.Right >= left && b.Left <= left + width).ToList();
                // Tries offsets 2 pixels apart, above and then below the entry; with yEntry = 300
                // the tops tried are 288, 286, 290, 284, 292 and so on.
                for (double delta = 0; !placed && delta < main; delta += 2)
                    foreach (var y in delta == 0 ? new[] { yEntry - 12 } : new[] { yEntry - 12 - delta, yEntry - 12 + delta })
                    {
                        if (y < 2 || y + 24 > main - 2) continue;
                        if (candidates.Any(b => b.IntersectsWith(new(left, y, width, 24)))) continue;
                        top = y;
                        defaultLeft = left;
                        placed = true;
                        break;
                    }
            }
            var box = new Rect(defaultLeft, top, width, 24);
            frame.Reserved.Add(("panel", box));
            // The hover details get the warning appended on its own line when there is one.
            frame.Details.Add((box, warning.Length == 0 ? details : $"{details}\n{warning}"));
            // When the panel is off-centre from the entry by more than a pixel, a leader line
            // joins its left middle to the entry 12 pixels to the left.
            if (Math.Abs(top + 12 - yEntry) > 1) Path([new(defaultLeft - 1, top + 12), new(defaultLeft - 12, yEntry)], false, stroke: palette.Text);
            Paint(RoundBox(box, 6), true, palette.Axis, 1, palette.Background);
            var ink = Contrast(palette.Background);
            var itemY = top + 16;
            // Right-to-left layouts place items from the right edge leftward, mirroring every
            // offset below.
            double x = Loc.IsRtl ? box.Right - 8 : box.Left + 8;
            foreach (var item in rows[0])
            {
                var labelWidth = CardSize(item.Label, 10.5, Loc.IsRtl).Item1;
                var valueWidth = CardSize(item.Value).Item1;
                var iconX = Loc.IsRtl ? x - PanelIcon : x;
                PanelGlyph(item.Icon, iconX, itemY - 9.5, palette.Text);
                var labelX = Loc.IsRtl ? iconX - 5 - labelWidth : x + PanelIcon + 5;
                frame.Texts.Add(new(labelX, itemY, item.Label, palette.Text));
                var valueX = Loc.IsRtl ? labelX - 5 - valueWidth : labelX + labelWidth + 5;
                frame.Texts.Add(new(valueX, itemY, item.Value, ink, 10.5, true));
                // Items are separated by 12 pixels.
                x = Loc.IsRtl ? valueX - 12 : valueX + valueWidth + 12;
            }
            if (warning.Length > 0) PanelGlyph("risk", Loc.IsRtl ? x - PanelIcon : x, itemY - 9.5, palette.Alert);
            if (button is not null)
            {
                var accent = isLong ? palette.Buy : palette.Sell;
                // The button sits on the far side from the items, 4 pixels into the panel's
                // 8-pixel padding.
                var actionBox = new Rect(Loc.IsRtl ? box.Left + 8 - 4 : box.Right - 8 + 4 - actionWidth, top + 3, actionWidth, 18);
                Paint(RoundBox(actionBox, 4), true, accent, 1, accent);
                var iconX = Loc.IsRtl ? actionBox.Right - 8 - PanelIcon : actionBox.X + 8;
                PanelGlyph(isLong ? "buy" : "sell", iconX, actionBox.Y + 3.5, Colors.White);
                var labelX = Loc.IsRtl ? actionBox.X + 8 : actionBox.X + 8 + PanelIcon + 6;
                CardLine(labelX, actionBox.Y + 13, actionPieces, Colors.White, size: PanelIcon);
                // Records the button box with the drawing id so a click can be matched to this
                // tool.
                frame.PositionButtons.Add((actionBox, d.Id));
            }
        }
        private List<Rect> CandleBoxes(double left, double right) => ChartLabels.CandleBoxes(frame.Mapper ?? mapper, left, right);

        private List<Rect> TradeLabelBoxes()
        {
            var spots = ChartLabels.LevelLabelSpots(frame, false);
            // Spots are indexed by each level's position in the full list before filtering, so
            // there must be one spot per level.
            return frame.Levels.Select((level, i) => (level, i)).Where(p => p.level.Label.Length > 0).Select(p => LevelLabelBox(p.level, spots[p.i].Y)).ToList();
        }

        private Rect LevelLabelBox(LevelShape level, double labelY)
        {
            var width = CardSize(level.Label, PanelIcon).Item1;
            // Closable levels leave 18 more pixels for the close cross beside the label.
            var closeWidth = ChartFrameBuilder.IsClosable(level) ? 34d : 16d;
            var left = frame.PlotWidth - width - closeWidth;
            // The box reaches from 4 pixels left of the label to the plot's right edge.
            return new(left - 4, labelY - 17, frame.PlotWidth - left + 4, PanelRow);
        }

        private static Point[] RoundBox(Rect bounds, double radius)
        {
            var points = new List<Point>();
            // Each corner adds 5 points over a quarter turn in steps of π/8.
            void Corner(double x, double y, double from)
            { for (var i = 0; i <= 4; i++) { var angle = from + i * Math.PI / 8; points.Add(new(x + radius * Math.Cos(angle), y + radius * Math.Sin(angle))); } }
            // Corners go top-right, bottom-right, bottom-left, top-left, 20 points in all.
            Corner(bounds.Right - radius, bounds.Top + radius, -Math.PI / 2);
            Corner(bounds.Right - radius, bounds.Bottom - radius, 0);
            Corner(bounds.Left + radius, bounds.Bottom - radius, Math.PI / 2);
            Corner(bounds.Left + radius, bounds.Top + radius, Math.PI);
            return [.. points];
        }

        /// <summary>Small vector symbols for the position panel.</summary>
        private void PanelGlyph(string name, double x, double y, Color color)
        {
            // Closed shapes repeat the first point at the end; all shapes sit in an 11 by 11 pixel
            // square from (x, y).
            void Line(bool closed, params Point[] p) => Paint(closed ? [.. p, p[0]] : p, false, color, 1.2);
            Point P(double dx, double dy) => new(x + dx, y + dy);
            switch (name)
            {
                case "ratio":
                    Line(true, P(1, 6), P(4.5, 6), P(4.5, 11), P(1, 11));
                    Line(true, P(6.5, 1), P(10, 1), P(10, 11), P(6.5, 11));
                    break;
                case "lots":
                    Line(true, P(1, 1), P(10, 1), P(10, 3.5), P(1, 3.5));
                    Line(true, P(1, 5), P(10, 5), P(10, 7.5), P(1, 7.5));
                    Line(true, P(1, 9), P(10, 9), P(10, 11), P(1, 11));
                    break;
                case "risk":
                    Line(true, P(5.5, .5), P(10.5, 10.5), P(.5, 10.5));
                    Line(false, P(5.5, 4), P(5.5, 7.2));
                    Line(false, P(5.5, 8.6), P(5.5, 9.2));
                    break;
                case "margin":
                    Line(true, P(5.5, .5), P(10.5, 2.5), P(9.5, 7.5), P(5.5, 10.5), P(1.5, 7.5), P(.5, 2.5));
                    break;
                case "buy":
                    Line(false, P(5.5, 10.5), P(5.5, .8));
                    Line(false, P(1.5, 4.8), P(5.5, .8), P(9.5, 4.8));
                    break;
                // Any name not matched above draws the sell arrow.
                default: // Sell
                    Line(false, P(5.5, .5), P(5.5, 10.2));
                    Line(false, P(1.5, 6.2), P(5.5, 10.2), P(9.5, 6.2));
                    break;
            }
        }

        /// <summary>Shades how the planned trade played out over the bars since its start and labels
        /// its open or closed profit.</summary>
        private void ForecastTrade(bool isLong, double x0, double yEntry, PositionFigures? figures)
        {
            var series = mapper.Series;
            // Nothing is traced without bars or when the tool starts after the last bar.
            if (series.Count == 0 || d.Time1 > series[^1].Time) return;
            var start = series.IndexOf(series.Timeframe.BarStart(d.Time1));
            var end = Math.Max(d.Time2, d.Time3);
            // An end past the last bar considers every bar; otherwise the scan stops at the bar
            // containing the end time.
            var consider = end > series[^1].Time ? series.Count : series.IndexOf(series.Timeframe.BarStart(end));

            var view = new BarView(series);
            // A long would close at the bid and a short at the ask; with no symbol or quote no
            // close price is passed.
            var closePrice = vm.Symbol is { } sym && vm.Session.Quotes.TryGetValue(sym.Id, out var q) ? (long?)(isLong ? q.Bid : q.Ask) : null;
            var trace = RiskPosition.Trace(view, start, consider, isLong, d.Price3, d.Price2, closePrice);
            // An open trade that runs past the last bar stretches to the plot's right edge;
            // otherwise the shading stops at the exit bar.
            var x1 = trace.Kind == RiskPosition.OutcomeKind.Open && consider >= series.Count ? frame.PlotWidth : mapper.X(trace.ExitIndex);
            var yExit = mapper.Y(trace.ExitPrice);
            if (x1 <= x0) return;
            // Failed trades, and open trades on the losing side of the entry, use the down colour;
            // the rest use the up colour.
            var outcomeColor = trace.Kind == RiskPosition.OutcomeKind.Failed ? palette.Down
                : trace.Kind == RiskPosition.OutcomeKind.Open && (isLong ? trace.ExitPrice < d.Price1 : trace.ExitPrice > d.Price1) ? palette.Down : palette.Up;
            Paint([new(x0, yEntry), new(x1, yEntry), new(x1, yExit), new(x0, yExit)], true, Colors.Transparent, 0, FillOf(90, outcomeColor));
            Paint([new(x0, yEntry), new(x1, yExit)], false, palette.Text, 1, null, LineStyle.Dashed);
            // The profit label needs a volume, a symbol and a result from the profit calculation;
            // it sits below the exit when the exit is above the entry, else above it.
            if (figures?.Result.Volume is { } volume && vm.Symbol is { } symbol)
                if (vm.Session.Calc.Profit(symbol, OrderRules.ProfitDistance(isLong, d.Price1, trace.ExitPrice), volume) is { } open)
                    ForecastLabel(x1 + 4, yExit + (yExit < yEntry ? 16 : -6),
                        ForecastText(trace.Kind == RiskPosition.OutcomeKind.Open ? "Position_OpenPnl" : "Position_ClosedPnl", Fixed.Money(open, true) + " " + figures.Currency), outcomeColor);
        }

        /// <summary>
        /// Keeps the resource key and arguments together so the text is localized when the card is
        /// drawn.
        /// </summary>
        private static CardText ForecastText(string key, params object[] args) => new(key, args);

    }
}
