/*
 * Opens a single, resizable report window for the signed-in account and draws it from the closed
 * trades whose close time falls in the chosen period. Show builds a Page, attaches it to the
 * session's Changed event, shows the window and then starts the deal read. Closing the window
 * detaches that handler and clears the static slot, so the next Show builds a new one. Inside
 * Page, every input ends in Rebuild: a period chip, either date picker, a finished or progressing
 * read, or a relevant session change. Rebuild clears the body and draws the loading, empty or full
 * report again. Session changes and read progress go through QueueRebuild, so a burst of them
 * collapses into one redraw.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Services;
using BelraTor.Trader.Windows.ViewModels;
using BelraTor.Trader.Windows.Localization;

namespace BelraTor.Trader.Windows.Views;

/// <summary>The account's trading report. Only one opens at a time — it shows the account rather
/// than being created per request, so a second ask just brings the open one forward.</summary>
public static class ReportsWindow
{
    /// <summary>The report's periods, shortest first, in the order the bar shows them.</summary>
    public static readonly ReportPeriod[] Periods =
    {
        ReportPeriod.Today, ReportPeriod.Week, ReportPeriod.Month, ReportPeriod.ThreeMonths,
        ReportPeriod.Year, ReportPeriod.All, ReportPeriod.Custom,
    };

    /// <summary>
    /// Resource keys for each period's chip label. It covers the same seven periods as Periods, and
    /// PeriodBar indexes it directly, so a period added to Periods without a key here throws when
    /// the bar is built.
    /// </summary>
    private static readonly Dictionary<ReportPeriod, string> PeriodKeys = new()
    {
        [ReportPeriod.Today] = "Report_Today", [ReportPeriod.Week] = "Report_Week",
        [ReportPeriod.Month] = "Report_Month", [ReportPeriod.ThreeMonths] = "Report_3Months",
        [ReportPeriod.Year] = "Report_Year", [ReportPeriod.All] = "Report_All",
        [ReportPeriod.Custom] = "Report_Custom",
    };

    /// <summary>
    /// The one open report window, or null. Show sets it, and only the window's Closed handler
    /// clears it, so it never points at a closed window.
    /// </summary>
    private static Window? _open;

    /// <summary>The open report, if any.</summary>
    public static Window? Current => _open;

    /// <summary>Opens the report — or brings an open one forward — and returns it.</summary>
    public static Window? Show(TradingSession session, ToolboxViewModel toolbox, ReportPeriod period = ReportPeriod.All)
    {
        // A second request builds no new page. It activates the existing window and returns it,
        // and the period argument is ignored in that case.
        if (_open is not null)
        {
            _open.Activate();
            return _open;
        }
        // With no owner window, nothing is built or subscribed and the caller gets null.
        if (AppHost.Owner is null) return null;

        // The history source is passed as a lambda, so each read asks the toolbox for its server
        // history at that moment rather than when the report opened.
        Page page = new(session, new ReportDeals(session, () => toolbox.ServerHistory), period);
        Window window = Dialogs.Make(Loc.Get("Reports"), page.Root, 880);
        // A figure this wide only reads as a document when the window is allowed to be one too.
        // Sizing it to its content from a tall sheet would open the report as a narrow strip.
        window.SizeToContent = SizeToContent.Manual;
        window.ResizeMode = ResizeMode.CanResizeWithGrip;
        window.MinWidth = 700;
        window.MinHeight = 480;
        // Capped at 860 but kept 40 units short of the work area. A 1040-high work area gives 860;
        // a 700-high one gives 660.
        window.Height = Math.Min(860, SystemParameters.WorkArea.Height - 40);
        ((System.Windows.Controls.Border)window.Content).Padding = new Thickness(0);
        // The page closes its own window from the footer.
        page.Window = window;

        // Subscribed before the window shows, so a change between showing and loading is not
        // missed. The Closed handler removes this same delegate, so the session stops calling into
        // the page once it is closed.
        session.Changed += page.OnSessionChanged;
        window.Closed += (_, _) =>
        {
            session.Changed -= page.OnSessionChanged;
            // Clearing the slot lets the next Show build a new window instead of activating a
            // closed one.
            _open = null;
        };

        _open = window;
        window.Show();
        // Started after Show, so the window appears at once with whatever the constructor drew.
        // The task is not awaited; its progress and its completion redraw the page themselves.
        page.LoadAsync();
        return window;
    }

    /// <summary>One report's state, the page that holds it, and the rebuild that draws it. Held
    /// together because everything that can change one of them wants to redraw the whole lot.</summary>
    private sealed class Page
    {
        private readonly TradingSession _session;
        private readonly ReportDeals _deals;
        private readonly StackPanel _body = new() { Margin = new Thickness(18, 4, 18, 8) };
        /// <summary>
        /// Every period chip, kept so that Rebuild can set each one's checked state from _period.
        /// </summary>
        private readonly List<System.Windows.Controls.Primitives.ToggleButton> _chips = new();

        /// <summary>
        /// The period shown. Only a chip click changes it, and the click then redraws.
        /// </summary>
        private ReportPeriod _period;
        /// <summary>
        /// Holds the calendar icon and both date pickers. Rebuild shows it only for the custom
        /// period.
        /// </summary>
        private readonly StackPanel _custom = new() { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        private readonly DatePicker _from = new()
        {
            Width = 124, FlowDirection = FlowDirection.LeftToRight,
            SelectedDateFormat = DatePickerFormat.Short,
        };
        private readonly DatePicker _to = new()
        {
            Width = 124, FlowDirection = FlowDirection.LeftToRight,
            SelectedDateFormat = DatePickerFormat.Short,
        };

        /// <summary>
        /// Builds the whole page tree once. Later updates only replace the children of _body and
        /// the chips' checked state.
        /// </summary>
        public Page(TradingSession session, ReportDeals deals, ReportPeriod period)
        {
            _session = session;
            _deals = deals;
            _period = period;
            // A month back, to today. Either end can be moved.
            _from.SelectedDate = DateTime.Today.AddMonths(-1);
            _to.SelectedDate = DateTime.Today;
            _from.ToolTip = Loc.Get("HistoryFromTip");
            _to.ToolTip = Loc.Get("HistoryToTip");
            // Rebuilds rather than replays: the picker already holds the new range.
            _from.SelectedDateChanged += (_, _) => Rebuild();
            _to.SelectedDateChanged += (_, _) => Rebuild();

            var done = Dialogs.Button(Loc.Get("Close"), primary: false, isCancel: true);
            // Window is set by Show after construction; until then the null check makes the button
            // do nothing.
            done.Click += (_, _) => Window?.Close();
            Border footer = Ui.Footer(Dialogs.Buttons(done));
            footer.Padding = new Thickness(18, 0, 18, 14);
            DockPanel.SetDock(footer, Dock.Bottom);

            Border periodBar = PeriodBar();
            DockPanel.SetDock(periodBar, Dock.Top);

            // Horizontal scrolling is off, so the cards take the viewer's width and the symbol
            // bars stretch with the window.
            var scroll = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Content = _body,
            };

            // The top and bottom docks come before the scroll viewer, because LastChildFill gives
            // the space that remains to the last child.
            Root = new DockPanel { LastChildFill = true, Children = { periodBar, footer, scroll } };
            // The first draw happens here, before any read starts, so the window never opens
            // blank. Root must already be set at this point, because QueueRebuild dispatches
            // through it.
            Rebuild();
        }

        /// <summary>The page the window shows.</summary>
        public DockPanel Root { get; }
        public Window? Window { get; set; }

        /// <summary>
        /// Passes QueueRebuild as the read's progress callback, so partial reads redraw at most
        /// once per dispatched pass. When the read finishes it rebuilds directly, so the final
        /// state is drawn without waiting.
        /// </summary>
        public async Task LoadAsync()
        {
            await _deals.LoadAsync(QueueRebuild);
            Rebuild();
        }

        /// <summary>
        /// Runs on the session's Changed event for as long as the window is open; Show detaches it
        /// on close.
        /// </summary>
        public void OnSessionChanged(SessionChange change)
        {
            // Only what the history is read from.
            if ((change & (SessionChange.SignInDealsChanged | SessionChange.HistoryChanged)) == 0) return;

            // A history that is no longer current is read again, unless a read is already in
            // flight or no account is signed in; otherwise the report just redraws.
            if (!_deals.IsCurrent && !_deals.Loading && _session.Login != 0) _ = LoadAsync();
            else QueueRebuild();
        }

        /// <summary>
        /// True from the moment a redraw is queued until it runs. It is reset inside the dispatched
        /// callback before Rebuild runs, so a change raised during the redraw queues another.
        /// </summary>
        private bool _rebuildQueued;

        /// <summary>Rebuilds once, on the next idle pass. A read raises several changes in a row,
        /// and each would otherwise walk the whole history again.</summary>
        private void QueueRebuild()
        {
            // Three changes in a row give one dispatched call and one Rebuild, not three.
            if (_rebuildQueued) return;
            _rebuildQueued = true;
            Root.Dispatcher.InvokeAsync(() => { _rebuildQueued = false; Rebuild(); });
        }

        // ------------------------------------------------------------------ the page

        private Border PeriodBar()
        {
            // One toggle per entry in Periods, in that order, each tagged with its period for
            // Rebuild to compare.
            var chips = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            foreach (ReportPeriod period in Periods)
            {
                var chip = new System.Windows.Controls.Primitives.ToggleButton
                {
                    Content = Loc.Get(PeriodKeys[period]),
                    Padding = new Thickness(12, 4, 12, 4),
                    Margin = new Thickness(0, 0, 4, 0),
                    MinHeight = 28,
                    Tag = period,
                };
                chip.SetResourceReference(FrameworkElement.StyleProperty, "FlatToggle");
                IconKit.SetGlyph(chip, "none");
                // Each chip's handler captures its own loop variable. A click on the chip that is
                // already checked would toggle it off, but Rebuild sets IsChecked again from
                // _period, so exactly one chip stays checked.
                chip.Click += (_, _) => { _period = period; Rebuild(); };
                _chips.Add(chip);
                chips.Children.Add(chip);
            }

            var dash = new TextBlock { Text = "–", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 6, 0) };
            dash.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
            var calendar = Ui.Icon(Glyph.Calendar, "AccentBrush", 14);
            calendar.Margin = new Thickness(10, 0, 8, 0);
            _custom.Children.Add(calendar);
            _custom.Children.Add(Ui.Field(_from));
            _custom.Children.Add(dash);
            _custom.Children.Add(Ui.Field(_to));
            _from.Width = _to.Width = 124;

            // A WrapPanel lets the date range drop below the chips when the window is narrow,
            // rather than clipping it.
            var panel = new WrapPanel { Orientation = Orientation.Horizontal, Children = { chips, _custom } };
            var bar = new Border
            {
                Padding = new Thickness(18, 10, 18, 10),
                Margin = new Thickness(0, 0, 0, 10),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Child = panel,
            };
            bar.SetResourceReference(Border.BackgroundProperty, "PanelAltBrush");
            bar.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            return bar;
        }

        // ------------------------------------------------------------------ rendering

        /// <summary>Draws the closed trades read so far. It redraws whole rather than patching
        /// figures.</summary>
        private void Rebuild()
        {
            // Chip state and the custom range's visibility are synced first, so they follow
            // _period even while the body shows only the loading state.
            foreach (System.Windows.Controls.Primitives.ToggleButton chip in _chips)
                chip.IsChecked = Equals(chip.Tag, _period);
            _custom.Visibility = _period == ReportPeriod.Custom ? Visibility.Visible : Visibility.Collapsed;

            _body.Children.Clear();
            // While a read runs, the body shows only the loading message, plus a count of deals
            // read once that count is above zero. The early return also skips the footer note.
            if (_deals.Loading)
            {
                _body.Children.Add(Centred(Glyph.Loading, Loc.Get("Report_Loading"),
                    _deals.Read > 0 ? Loc.Format("Report_Read", _deals.Read) : null));
                return;
            }

            (long from, long to) = ReportPeriods.Range(_period, DateTimeOffset.Now, TimeZoneInfo.Local,
                _from.SelectedDate ?? DateTime.Today, _to.SelectedDate ?? DateTime.Today);
            // Balance entries are dropped. A trade counts when its close time lies between from
            // and to, with both ends included. A date picker with no date falls back to today for
            // that end.
            AccountReport report = new(ClosedTrade.Build(_deals.Deals()).Where(
                t => !t.IsBalance && t.Close.TimeUs >= from && t.Close.TimeUs <= to));
            // Zero trades after filtering draws the empty message instead of cards. This includes
            // an account with no history at all.
            if (report.Count == 0)
            {
                _body.Children.Add(Centred(Glyph.Empty, Loc.Get("Report_Empty"), null));
            }
            else
            {
                var cards = new System.Collections.Generic.List<UIElement>
                {
                    Ui.Card(Glyph.Net, Loc.Get("Report_Net"), Overview(report)),
                    Ui.Card(Glyph.Figures, Loc.Get("Report_Figures"), Figures(report)),
                    Ui.Card(Glyph.Symbols, Loc.Get("Report_BySymbol"), SymbolRows(report)),
                    Ui.Card(Glyph.Sides, Loc.Get("Report_BySide"), SideRows(report)),
                };
                foreach (UIElement card in cards) _body.Children.Add(card);
            }

            // A report past the account's history depth omits whole trades, so the note then
            // says how many deals it was read from.
            string note = !_deals.Whole && _deals.SignInDeals >= 200
                ? Loc.Format("Report_NoteLast", _deals.SignInDeals)
                : Loc.Get("Report_Note");
            // The note is added in both the empty and the full case, below whatever was drawn.
            var foot = Ui.IconText(Glyph.Info, note, "FaintBrush", "FaintBrush", true);
            foot.Margin = new Thickness(Ui.CardPadding.Left, 2, Ui.CardPadding.Right, 6);
            _body.Children.Add(foot);
        }

        /// <summary>
        /// Builds the icon-over-title block used for the loading and empty states. Detail adds a
        /// smaller third line, and only when it is not null.
        /// </summary>
        private static StackPanel Centred(string glyph, string title, string? detail)
        {
            var icon = IconKit.Make(glyph, 40);
            icon.HorizontalAlignment = HorizontalAlignment.Center;
            // The icon is tinted only when IconKit.Make returns a TextBlock; any other element
            // keeps its own colours.
            if (icon is TextBlock iconText) iconText.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");

            var message = new TextBlock
            {
                Text = title,
                FontSize = 15,
                FontWeight = FontWeights.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 14, 0, 0),
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center,
            };
            message.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");

            var panel = new StackPanel
            {
                Margin = new Thickness(0, 90, 0, 60),
                Children = { icon, message },
            };
            if (detail is not null)
            {
                var more = Dialogs.Label(detail, "MutedBrush", 12);
                more.HorizontalAlignment = HorizontalAlignment.Center;
                more.Margin = new Thickness(0, 6, 0, 0);
                panel.Children.Add(more);
            }
            return panel;
        }

        /// <summary>The hero number, the curve under it, and the four counts below that.</summary>
        private UIElement Overview(AccountReport report)
        {
            // The sign of the net picks one brush, shared by the hero figure and the curve.
            // Positive uses the up brush, negative the down brush, and zero the plain text colour.
            string brush = ProfitBrush(report.Net);
            var figure = Number(Fixed.Money(report.Net, showPlus: true), 30, FontWeights.SemiBold, brush);
            // The currency is drawn smaller and muted, and bottom-aligned with a small bottom
            // margin.
            var currency = Number(_session.Currency, 13, FontWeights.Medium, "MutedBrush");
            currency.Margin = new Thickness(8, 0, 0, 5);
            currency.VerticalAlignment = VerticalAlignment.Bottom;
            // The number and its currency read as one figure, so the pair stays in left-to-right
            // order even where the text around it is right-to-left.
            var line = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                FlowDirection = FlowDirection.LeftToRight,
                Children = { figure, currency },
            };
            var heading = new Border { Child = line, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 0, 0, 10) };

            var overview = new StackPanel { Children = { heading } };
            // The curve needs two points before it is a line rather than a dot.
            if (report.Curve.Count > 1)
                overview.Children.Add(new ReportCurve(report.Curve, brush) { Height = 150, Margin = new Thickness(0, 0, 0, 14) });
            // Four cells in four columns make a single row.
            overview.Children.Add(Cells(4,
                Stat(Glyph.Trades, Loc.Get("Report_Trades"), report.Count.ToString(CultureInfo.InvariantCulture), "TextBrush"),
                Stat(Glyph.Winners, Loc.Get("Report_Winners"), report.Wins.ToString(CultureInfo.InvariantCulture), "UpBrush"),
                Stat(Glyph.Losers, Loc.Get("Report_Losers"), report.Losses.ToString(CultureInfo.InvariantCulture), "DownBrush"),
                Stat(Glyph.WinRate, Loc.Get("Report_WinRate"), report.WinRateText, "TextBrush")));
            return overview;
        }

        /// <summary>The book in figures — profit and loss side by side, the averages, the rarer
        /// stats, and the account's own charges, which a trade list does not show.</summary>
        private static UIElement Figures(AccountReport r)
        {
            const int perRow = 5; // the profit figures on one row, their loss counterparts under them
            // Ten cells in five columns give two rows, so each loss figure sits under its profit
            // counterpart. The pairs are gross profit over gross loss, average win over average
            // loss, best over worst, profit factor over average trade, and commission over swap.
            // Figures the report leaves null show a dash.
            return Cells(perRow,
                Stat(Glyph.GrossProfit, Loc.Get("Report_GrossProfit"), Fixed.Money(r.GrossProfit, showPlus: true), "UpBrush"),
                Stat(Glyph.AverageWin, Loc.Get("Report_AverageWin"), r.AverageWin is { } aw ? Fixed.Money(aw, showPlus: true) : "—", "UpBrush"),
                Stat(Glyph.Best, Loc.Get("Report_Best"), r.Best is { } b ? Fixed.Money(b.Result, showPlus: true) : "—", "UpBrush"),
                Stat(Glyph.ProfitFactor, Loc.Get("Report_ProfitFactor"), r.ProfitFactorText, "TextBrush"),
                Stat(Glyph.Commission, Loc.Get("Commission"), Fixed.Money(r.Commission), "TextBrush"),
                Stat(Glyph.GrossLoss, Loc.Get("Report_GrossLoss"), Fixed.Money(r.GrossLoss), "DownBrush"),
                Stat(Glyph.AverageLoss, Loc.Get("Report_AverageLoss"), r.AverageLoss is { } al ? Fixed.Money(al) : "—", "DownBrush"),
                Stat(Glyph.Worst, Loc.Get("Report_Worst"), r.Worst is { } w ? Fixed.Money(w.Result) : "—", "DownBrush"),
                Stat(Glyph.AverageTrade, Loc.Get("Report_AverageTrade"), Fixed.Money(r.AverageTrade, showPlus: true), ProfitBrush(r.Net)),
                Stat(Glyph.Swap, Loc.Get("Swap"), Fixed.Money(r.Swap), "TextBrush"));
        }

        /// <summary>Symbols as rows, each with a bar sized by its net against the widest. The
        /// width only says the magnitudes compare, so no axis is drawn.</summary>
        private UIElement SymbolRows(AccountReport report)
        {
            var rows = new StackPanel();
            // Max throws on an empty sequence, so an empty list uses 1. If every symbol nets zero,
            // widest is 0 and SymbolRow draws each bar at its minimum.
            long widest = report.Symbols.Count == 0 ? 1 : report.Symbols.Max(s => Math.Abs(s.Net));
            for (int i = 0; i < report.Symbols.Count; i++)
            {
                AccountReport.Group symbol = report.Symbols[i];
                string? tag = null;
                // Only the first row can be tagged most profitable, and only the last most losing.
                // With a single symbol both indices match: a positive net takes the first tag, a
                // negative net the second, and zero neither.
                if (i == 0 && symbol.Net > 0) tag = Loc.Get("Report_MostProfitable");
                else if (i == report.Symbols.Count - 1 && symbol.Net < 0) tag = Loc.Get("Report_MostLosing");
                // Every row after the first gets a top border as a divider.
                rows.Children.Add(SymbolRow(symbol, widest, tag, divider: i > 0));
            }
            return rows;
        }

        /// <summary>
        /// Lays out one symbol on three rows across three columns. The top row holds the name, any
        /// tag and the net, with an empty star column pushing the net to the right. The magnitude
        /// bar is in the middle row, and the trade count and win rate are underneath.
        /// </summary>
        private Border SymbolRow(AccountReport.Group row, long widest, string? tag, bool divider)
        {
            string brush = ProfitBrush(row.Net);
            var grid = new System.Windows.Controls.Grid();
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = GridLength.Auto });

            var name = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            string symbol = _session.SymbolName(row.SymbolId);
            // The logo is added only when the session knows the symbol's info; otherwise the row
            // starts with the name that SymbolName returns.
            if (_session.Symbols.TryGetValue(row.SymbolId, out Contracts.Client.V1.SymbolInfo? info))
            {
                var logo = new System.Windows.Controls.Image
                {
                    Source = AssetIcons.For(info),
                    Width = 20, Height = 20,
                    Margin = new Thickness(0, 0, 10, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                };
                RenderOptions.SetBitmapScalingMode(logo, BitmapScalingMode.HighQuality);
                name.Children.Add(logo);
            }
            var title = Number(symbol, 14, FontWeights.SemiBold, "TextBrush");
            name.Children.Add(title);
            if (tag is not null) name.Children.Add(Tag(tag, row.Net > 0 ? "UpBrush" : "DownBrush"));

            var net = Number(Fixed.Money(row.Net, showPlus: true), 14, FontWeights.SemiBold, brush);
            net.VerticalAlignment = VerticalAlignment.Center;
            System.Windows.Controls.Grid.SetColumn(net, 2);

            // The bar is two star columns sharing the track's width. A net of -300 against a
            // widest of 1200 gives 0.25, so the fill takes a quarter and the spacer three
            // quarters. The fill is kept at 0.02 or more, so a symbol netting zero still shows a
            // sliver.
            double fraction = widest > 0 ? (double)Math.Abs(row.Net) / widest : 0;
            var track = new System.Windows.Controls.Grid { Height = 6, Margin = new Thickness(0, 8, 0, 6) };
            track.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new GridLength(Math.Max(0.02, fraction), GridUnitType.Star) });
            track.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new GridLength(Math.Max(0, 1 - fraction), GridUnitType.Star) });
            // The fill sits in the first column by default, so only the first share is coloured.
            // Its colour follows the sign of the net, like the figure above it.
            var fill = new Border { CornerRadius = new CornerRadius(3), Opacity = 0.8 };
            fill.SetResourceReference(Border.BackgroundProperty, brush);
            track.Children.Add(fill);
            System.Windows.Controls.Grid.SetRow(track, 1);
            System.Windows.Controls.Grid.SetColumnSpan(track, 3);

            var counts = Dialogs.Label(Loc.Format("Report_TradeCount", row.Count), "MutedBrush", 12);
            counts.TextWrapping = TextWrapping.NoWrap;
            var rate = Dialogs.Label(Loc.Get("Report_WinRate"), "MutedBrush", 12);
            rate.TextWrapping = TextWrapping.NoWrap;
            rate.Margin = new Thickness(18, 0, 6, 0);
            var rateValue = Number(row.WinRateText, 12, FontWeights.Normal, "MutedBrush");
            var summary = new StackPanel { Orientation = Orientation.Horizontal, Children = { counts, rate, rateValue } };
            System.Windows.Controls.Grid.SetRow(summary, 2);
            System.Windows.Controls.Grid.SetColumnSpan(summary, 3);

            grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = GridLength.Auto });
            grid.Children.Add(name);
            grid.Children.Add(net);
            grid.Children.Add(track);
            grid.Children.Add(summary);

            var box = new Border
            {
                Child = grid,
                Padding = new Thickness(0, 10, 0, 10),
                BorderThickness = new Thickness(0, divider ? 1 : 0, 0, 0),
            };
            box.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            return box;
        }

        /// <summary>
        /// Buys come first with no divider, and sells below them with one.
        /// </summary>
        private static UIElement SideRows(AccountReport r) => new StackPanel
        {
            Children =
            {
                SideRow(Glyph.Buy, Loc.Get("Buy"), r.Buys, "BuyTextBrush", false),
                SideRow(Glyph.Sell, Loc.Get("Sell"), r.Sells, "SellTextBrush", true),
            },
        };

        /// <summary>Buys and sells are separate rows rather than columns, so a side with none can
        /// say as much on its own line, in its own word.</summary>
        private static Border SideRow(string glyph, string title, AccountReport.Group group, string brush, bool divider)
        {
            var grid = new System.Windows.Controls.Grid();
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = GridLength.Auto });
            // The fixed 130-wide net column keeps both rows' figures right-aligned on the same
            // edge.
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new GridLength(130) });

            // The casts below take the second child as a TextBlock, which relies on Ui.IconText
            // putting the title text there; any other layout throws here.
            var side = Ui.IconText(glyph, title, brush, brush, false);
            ((TextBlock)side.Children[1]).FontWeight = FontWeights.SemiBold;
            ((TextBlock)side.Children[1]).FontSize = 14;
            var trades = Dialogs.Label(Loc.Format("Report_TradeCount", group.Count), "MutedBrush", 12);
            trades.TextWrapping = TextWrapping.NoWrap;
            trades.Margin = new Thickness(12, 0, 0, 0);
            var left = new StackPanel { Orientation = Orientation.Horizontal, Children = { side, trades } };

            // `Dialogs.Label` wraps; this label and its value stay on one line.
            var winLabel = Dialogs.Label(Loc.Get("Report_WinRate"), "MutedBrush", 12);
            winLabel.TextWrapping = TextWrapping.NoWrap;
            winLabel.Margin = new Thickness(0, 0, 6, 0);
            // A side with no trades shows a dash instead of a win rate.
            var winValue = Number(group.Count == 0 ? "—" : group.WinRateText, 12, FontWeights.Normal, "MutedBrush");
            var win = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center, Children = { winLabel, winValue } };
            System.Windows.Controls.Grid.SetColumn(win, 2);

            var net = Number(Fixed.Money(group.Net, showPlus: true), 14, FontWeights.SemiBold, ProfitBrush(group.Net));
            net.HorizontalAlignment = HorizontalAlignment.Right;
            net.VerticalAlignment = VerticalAlignment.Center;
            System.Windows.Controls.Grid.SetColumn(net, 3);

            grid.Children.Add(left);
            grid.Children.Add(win);
            grid.Children.Add(net);

            var box = new Border
            {
                Child = grid,
                Padding = new Thickness(0, 12, 0, 12),
                BorderThickness = new Thickness(0, divider ? 1 : 0, 0, 0),
            };
            box.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            return box;
        }

        /// <summary>A grid that shares its width among <paramref name="columns"/>, the way the
        /// statement's counts are laid out.</summary>
        private static System.Windows.Controls.Primitives.UniformGrid Cells(int columns, params UIElement[] cells)
        {
            // Only the column count is set, so the number of rows follows from the number of
            // cells. Four cells in four columns make one row; ten in five make two.
            var grid = new System.Windows.Controls.Primitives.UniformGrid { Columns = columns };
            foreach (UIElement cell in cells) grid.Children.Add(cell);
            return grid;
        }

        /// <summary>
        /// A muted icon and label over a bold figure. The right and bottom margins separate
        /// neighbouring cells in a Cells grid.
        /// </summary>
        private static StackPanel Stat(string glyph, string title, string value, string brush)
        {
            var label = Ui.IconText(glyph, title, "MutedBrush", "MutedBrush", false);
            ((TextBlock)label.Children[1]).FontSize = 12;
            // The space is the gutter the label's icon leaves, so the figures line up.
            var figure = Number(value, 15, FontWeights.SemiBold, brush);
            figure.Margin = new Thickness(24, 4, 0, 0);
            figure.HorizontalAlignment = HorizontalAlignment.Left;
            return new StackPanel
            {
                Margin = new Thickness(0, 0, 12, 14),
                Children = { label, figure },
            };
        }

        /// <summary>
        /// Draws figures, symbol names and currencies without wrapping and always left to right, so
        /// a signed amount keeps its sign and digits in order. When Loc.IsRtl is set, the text is
        /// also bracketed by the character in the literal; otherwise it is used as given.
        /// </summary>
        private static TextBlock Number(string text, double size, FontWeight weight, string brush)
        {
            var block = new TextBlock
            {
                Text = Loc.IsRtl ? "\u200E" + text + "\u200E" : text,
                FontSize = size,
                FontWeight = weight,
                TextWrapping = TextWrapping.NoWrap,
                FlowDirection = FlowDirection.LeftToRight,
            };
            // Brush names are resource keys, looked up by reference, so the colour follows a theme
            // change without a rebuild.
            block.SetResourceReference(TextBlock.ForegroundProperty, brush);
            return block;
        }

        /// <summary>The small pill marking a symbol as the account's most profitable or most losing.</summary>
        private static Border Tag(string text, string brush)
        {
            // The label keeps the full brush by reference, while the pill behind it gets a faded
            // copy below.
            var label = new TextBlock { Text = text, FontSize = 11, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.NoWrap };
            label.SetResourceReference(TextBlock.ForegroundProperty, brush);
            var pill = new Border
            {
                Child = label,
                CornerRadius = new CornerRadius(9),
                Padding = new Thickness(8, 1, 8, 2),
                Margin = new Thickness(10, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            // The foreground's own colour, faded — so the pill is the same green or red whatever
            // the palette, without a second brush per theme.
            if (Application.Current.TryFindResource(brush) is System.Windows.Media.SolidColorBrush found)
            {
                // Alpha 0x26 is 38 of 255, about 15 percent. The colour is copied once here rather
                // than referenced, so the pill keeps it until the next Rebuild makes a new pill. A
                // brush that is not a SolidColorBrush leaves the pill with no background.
                pill.Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(0x26, found.Color.R, found.Color.G, found.Color.B));
            }
            return pill;
        }

        /// <summary>
        /// Zero, which includes an empty group, maps to the neutral text brush.
        /// </summary>
        private static string ProfitBrush(long value) => value > 0 ? "UpBrush" : value < 0 ? "DownBrush" : "TextBrush";
    }

    /// <summary>
    /// Icon glyph strings for the report's cards, stats and states, passed to the Ui and IconKit
    /// helpers and referred to by name only.
    /// </summary>
    private static class Glyph
    {
        public const string Net = "\uEAFC";
        public const string Figures = "\uE9D5";
        public const string Symbols = "\uE8EC";
        public const string Sides = "\uE8CB";
        public const string Info = "\uE946";
        public const string Empty = "\uE9D2";
        public const string Loading = "\uE895";
        public const string Calendar = "\uE787";
        public const string Trades = "\uE8FD";
        public const string Winners = "\uE73E";
        public const string Losers = "\uE711";
        public const string WinRate = "\uE94C";
        public const string GrossProfit = "\uE74A";
        public const string GrossLoss = "\uE74B";
        public const string AverageWin = "\uE8AD";
        public const string AverageLoss = "\uE741";
        public const string Best = "\uE734";
        public const string Worst = "\uE7BA";
        public const string ProfitFactor = "\uE8EF";
        public const string AverageTrade = "\uE94E";
        public const string Commission = "\uE8C7";
        public const string Swap = "\uE8AB";
        public const string Buy = "\uE70E";
        public const string Sell = "\uE70D";
    }
}
