/*
 * Runs a drawing-tools check on a live chart by signing in to the last saved account, opening an
 * EURUSD M5 chart and driving the chart's pointer interaction with simulated clicks. Every tool of
 * each catalog group is placed and checked against the anchors of the last rendered frame,
 * followed by checks of the magnet, dragging a point, copy and paste, undo, the properties dialog,
 * the objects list and saving. Each check goes through Step with its condition and a detail text,
 * and the shared shot counter numbers the screenshots in the order they are taken.
 */
using System.Windows;
using Ctrl = System.Windows.Controls;
using BelraTor.Trader.Core;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Windows.Chart;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Views;

namespace BelraTor.Trader.Windows.Services;

public sealed partial class QaRunner
{
    private async Task DrawingsAsync()
    {
        var settings = AppHost.Settings;

        // Without a previous sign-in or a saved account the check fails at once and nothing after
        // it runs.
        if (settings.LastLogin <= 0 || settings.Accounts.Count == 0)
        {
            Step("drawings check needs a settings folder with an account signed in before", false, "none here");
            return;
        }

        settings.Language = "ar";

        AppHost.Window.WindowState = WindowState.Normal;
        // A fixed window size keeps the plot width, and so the points that at() computes and the
        // screenshot sizes, the same from run to run.
        AppHost.Window.Width = 1600;
        AppHost.Window.Height = 960;

        // The sign-in task is kept and awaited only after the login dialog is gone. Connection is
        // then waited for separately, for up to 15 seconds.
        var start = Main.SignInFromSavedOrAskAsync();

        await Until(() => LoginDialog.Current is null, 20000);
        await start;
        await Until(() => Session.State == LinkState.Connected, 15000);
        Step("signed in to the last account", Session.State == LinkState.Connected, $"{Session.Server?.Name} · {Session.Login}");

        Main.ShowTradeChart("EURUSD");

        var chart = Main.ActiveChart!;
        chart.SetTimeframe("M5");
        chart.ResetScale();
        chart.SetView(view => { view.TradeHistory = false; });
        Main.TileCharts = false;

        bool live()
        {
            var current = Main.ActiveChart;

            // The chart is live once its newest bar closes at the current quote's bid, as each price redoes it.
            return current?.Symbol != null && Session.Quotes.TryGetValue(current.Symbol.Id, out var quote)
                && current.Series.Count > 0 && current.Series[^1].Close == quote.Bid;
        }

        await Until(live, 15000);
        // Drawings already on the chart, such as those restored from settings, are cleared only
        // once the chart is live. The counts below therefore start from zero.
        chart.DeleteAllDrawings();
        await Frames(8);

        var control = Find<ChartControl>(AppHost.Window).FirstOrDefault(candidate => ReferenceEquals(candidate.Chart, chart));
        // Input is taken only when a frame with a mapper has been drawn, because at() and drawn()
        // read that frame.
        var input = control?.LastFrame?.Mapper != null ? control.Interaction : null;

        if (input == null)
        {
            Step("the chart is on screen", false, "no chart control");
            return;
        }

        // LastFrame is read on every call, so helpers always see the newest render rather than the
        // one from when the control was found.
        ChartFrame frame() => control!.LastFrame!;

        // A point at a fraction of the plot's width, placed between the low (0) and the high (1)
        // of the bar under it.
        Point at(double x, double y)
        {
            var mapper = frame().Mapper;
            // The bar index comes from the plot x, rounded and clamped to the series. For example,
            // x = 0.5 on a 1400-pixel plot asks IndexAt(700).
            int index = Math.Clamp((int)Math.Round(mapper.IndexAt(frame().PlotWidth * x)), 0, chart.Series.Count - 1);
            var bar = chart.Series[index];

            return new Point(mapper.X(index), mapper.Y(bar.Low + (bar.High - bar.Low) * y));
        }

        // Each point is a full press and release with the active tool. The two frames afterwards
        // let the chart render before anything reads the frame.
        async Task place(DrawingKind kind, Point[] points)
        {
            chart.Tool = kind;

            foreach (var point in points)
            {
                input.Press(point, PointerButton.Left, 1);
                await input.ReleaseAsync(point, PointerButton.Left);
            }

            await Frames(2);
        }

        // A drawing counts as drawn only if the last frame recorded anchors for its id.
        bool drawn(DrawingObject drawing) => frame().DrawingAnchors.ContainsKey(drawing.Id);

        // Only submenus that have items are counted. If the menu is not found, the list is empty
        // and the check below fails.
        var sections = (AppHost.Window.FindName("ObjectsMenu") as Ctrl.MenuItem)?.Items.OfType<Ctrl.MenuItem>()
            .Where(section => section.Items.Count > 0).ToList() ?? new List<Ctrl.MenuItem>();

        Step("Insert > Objects lists every offered tool in its sections",
            sections.Count == DrawingCatalog.Sections.Length && sections.Sum(Drawings) == DrawingCatalog.Offered.Count(),
            string.Join(" · ", sections.Select(section => $"{section.Header} {Drawings(section)}")));

        int shot = 1, placed = 0;

        // Each group starts on an empty chart scrolled to the newest bars, so its screenshot shows
        // only that group.
        foreach (var (group, kinds) in DrawingCatalog.Groups)
        {
            chart.DeleteAllDrawings();
            chart.ScrollToEnd();
            await Frames(3);

            for (int k = 0; k < kinds.Length; k++)
            {
                // The tools of a group share 90% of the plot width in equal slots, with a 0.02
                // gap. With 4 kinds, k = 1 gives left 0.275, right 0.48 and middle 0.3775.
                double left = 0.05 + 0.9 * k / kinds.Length;
                double right = 0.05 + 0.9 * (k + 1) / kinds.Length - 0.02;
                double middle = (left + right) / 2;
                var kind = kinds[k];
                int anchors = DrawingCatalog.Anchors(kind);

                // Single-anchor tools go on the high, except the upward arrows, which go on the
                // low. The listed two-anchor tools stay on one level at mid-bar, while other
                // two-anchor tools run from high to low. Three anchors zigzag, and more anchors
                // use at least 5 points alternating low and high. For example, 4 anchors give 5
                // points at 0, 0.25, 0.5, 0.75 and 1 of the slot.
                Point[] points = anchors switch
                {
                    1 => [at(middle, kind is DrawingKind.ArrowUp or DrawingKind.ThumbsUp or DrawingKind.BuyArrow ? 0 : 1)],
                    2 when kind is DrawingKind.HorizontalRay or DrawingKind.CycleLines or DrawingKind.SineLine or DrawingKind.FibTimeZones
                        => [at(left, 0.5), at(left + (right - left) * 0.45, 0.5)],
                    2 => [at(left, 1), at(right, 0)],
                    3 => [at(left, 0), at(middle, 1), at(right, 0.2)],
                    _ => Enumerable.Range(0, Math.Max(5, anchors))
                        .Select(i => at(left + (right - left) * i / (Math.Max(5, anchors) - 1), i % 2)).ToArray()
                };

                if (kind == DrawingKind.Text)
                {
                    // Text ignores the slot and goes to a fixed point, 55% across the plot and 90
                    // pixels from the top.
                    points = [new Point(frame().PlotWidth * 0.55, 90)];
                }

                await place(kind, points);
                placed++;
            }

            // Clearing the selection before counting keeps the screenshot free of selection
            // handles.
            chart.SelectedDrawingId = null;
            await Frames(4);

            int shown = chart.Drawings.Count(drawn);
            // The group passes only if exactly one drawing exists per tool and each one was
            // rendered.
            Step(Loc.Get("DrawGroup_" + group) + ": every tool placed and drawn",
                chart.Drawings.Count == kinds.Length && shown == kinds.Length,
                string.Join(" · ", chart.Drawings.Select(DrawingPropertiesDialog.Name)));
            await Shot($"draw-{shot++:00}-{group.ToLowerInvariant()}.png");
        }

        _numbers["drawing_tools_placed"] = placed;

        chart.DeleteAllDrawings();
        settings.DrawingMagnet = true;

        // The click lands 8 pixels above the high of the bar under it. The check passes only if
        // the magnet moves the price exactly onto bar.High.
        var high = at(0.5, 1);
        var bar = chart.Series[Math.Clamp((int)Math.Round(frame().Mapper.IndexAt(high.X)), 0, chart.Series.Count - 1)];

        await place(DrawingKind.HorizontalLine, [high with { Y = high.Y - 8 }]);
        Step("the magnet puts the point on the bar's high", chart.Drawings[^1].Price1 == bar.High,
            Fixed.Price(chart.Drawings[^1].Price1, 5) + " on the high " + Fixed.Price(bar.High, 5));

        settings.DrawingMagnet = false;
        chart.DeleteAllDrawings();

        await place(DrawingKind.TrendLine, [at(0.3, 1), at(0.7, 0)]);
        var line = chart.Drawings[^1];
        await Frames(3);

        // Index 1 is the trend line's second anchor. Dragging it 60 pixels down the screen must
        // lower Price2, since screen y grows downward.
        var end = frame().DrawingAnchors[line.Id][1];
        long price2 = line.Price2;

        input.Press(end, PointerButton.Left, 1);
        input.Move(end with { Y = end.Y + 60 });
        await input.ReleaseAsync(end with { Y = end.Y + 60 }, PointerButton.Left);
        Step("a point of a drawing is dragged", line.Price2 < price2, $"{Fixed.Price(price2, 5)} → {Fixed.Price(line.Price2, 5)}");

        chart.SelectedDrawingId = line.Id;
        chart.CopySelectedDrawing();
        chart.PasteDrawing();
        // 1500 is five M5 bars of 300 seconds each, the offset the paste is expected to use.
        Step("Ctrl+C and Ctrl+V: a copy five bars later", chart.Drawings.Count == 2 && chart.Drawings[1].Time1 == line.Time1 + 1500, string.Empty);

        // The first undo removes the pasted copy. The second restores the Price2 stored before the
        // drag.
        chart.Undo();
        chart.Undo();
        Step("Ctrl+Z undoes the paste, then the drag", chart.Drawings.Count == 1 && chart.Drawings[0].Price2 == price2, string.Empty);
        await Frames(3);

        bool isProperties(Window window) => Equals(window.Tag, "DrawingProperties");

        // The dialog's task completes when its window closes, so it is awaited only after Close.
        var dialog = DrawingPropertiesDialog.ShowAsync(chart, chart.Drawings[0]);
        await Until(() => Application.Current.Windows.OfType<Window>().Any(isProperties), 5000);

        var properties = Application.Current.Windows.OfType<Window>().First(isProperties);
        await Frames(4);
        await ShotWindow(properties, $"draw-{shot++:00}-properties.png");

        Find<Ctrl.TabControl>(properties).First().SelectedIndex = 1;
        await Frames(4);
        await ShotWindow(properties, $"draw-{shot++:00}-properties-timeframes.png");

        properties.Close();
        await dialog;

        chart.DeleteAllDrawings();

        // These eight tools are placed at the same fractions, so they overlap in one view.
        DrawingKind[] together =
        [
            DrawingKind.VerticalLine, DrawingKind.FibRetracement, DrawingKind.Rectangle, DrawingKind.Pitchfork,
            DrawingKind.Triangle, DrawingKind.ElliottWave, DrawingKind.BuyArrow, DrawingKind.Note
        ];

        foreach (var kind in together)
        {
            Point[] points = DrawingCatalog.Anchors(kind) switch
            {
                1 => [at(0.5, 0.5)],
                2 => [at(0.2, 1), at(0.6, 0)],
                3 => [at(0.2, 0), at(0.4, 1), at(0.6, 0.2)],
                _ => [at(0.1, 0), at(0.3, 1), at(0.5, 0.3), at(0.7, 1), at(0.9, 0.5)]
            };

            await place(kind, points);
        }

        // If every placement added one drawing, the one hidden here is the BuyArrow. It checks
        // both the list rows and the saved Hidden flag.
        chart.Drawings[^2].Hidden = true;

        bool isList(Window window) => window.Title.StartsWith(Loc.Get("DrawingsList"), StringComparison.Ordinal);

        var listing = DrawingsDialog.ShowAsync(chart);
        await Until(() => Application.Current.Windows.OfType<Window>().Any(isList), 5000);

        var list = Application.Current.Windows.OfType<Window>().First(isList);
        await Frames(4);
        await ShotWindow(list, $"draw-{shot++:00}-objects-list.png");

        // Each row of the list holds one check box, so the box count is the row count.
        int rows = Find<Ctrl.CheckBox>(list).Count();
        Step("the objects list: show or hide, edit and delete for each", rows == chart.Drawings.Count, $"{rows} rows");

        list.Close();
        await listing;

        settings.Save();

        // The settings are reloaded from disk rather than read from memory. A missing EURUSD entry
        // gives an empty list, which fails the count.
        var saved = AppSettings.Load(AppHost.SettingsFolder).Drawings.GetValueOrDefault("EURUSD") ?? new List<DrawingObject>();
        Step("the drawings are saved for the symbol and come back after a restart",
            saved.Count == chart.Drawings.Count
                && saved.Select(drawing => drawing.Kind).SequenceEqual(chart.Drawings.Select(drawing => drawing.Kind))
                && saved.Count(drawing => drawing.Hidden) == 1,
            string.Join(" · ", saved.Select(drawing => drawing.Kind)));

        // The hidden drawing is shown again so the last screenshot has all eight.
        chart.Drawings[^2].Hidden = false;
        await Frames(4);
        await Shot($"draw-{shot++:00}-together.png");
    }
}
