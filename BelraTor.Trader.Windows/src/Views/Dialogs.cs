/*
 * Builds the app's modal WPF dialogs: text prompt, yes/no confirmation, message and about boxes, a
 * partial-close form and an order modify form. Each dialog is put together from the shared helpers
 * (Button, Buttons, Label, Form, NumberBox) and wrapped by Make, which sets the owner, flow
 * direction, theme resource references and Latin digits. The async entry points return early when
 * AppHost.Owner is null, await Task.Yield, and then block in ShowDialog. When AutoAnswer is set,
 * ConfirmAsync returns its answer without a window, and AboutAsync and MessageAsync show nothing.
 * In the two forms, validation runs in the primary button's Click handler: a failure writes to a
 * red error label and leaves the window open, while success stores the result and sets
 * DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Views;

/// <summary>Small themed dialogs. Always centered on the owner window.</summary>
public static class Dialogs
{
    /// <summary>Text prompt. Empty or cancel → null. Yields first so a calling context menu can
    /// close before the modal loop runs.</summary>
    public static async Task<string?> PromptAsync(string title, string label, string initial)
    {
        // Without an owner window nothing can be centred or shown, so the prompt answers null,
        // exactly as a cancel would.
        if (AppHost.Owner is null) return null;
        await Task.Yield(); // let the caller's pending menu teardown finish
        var box = new TextBox { Text = initial };
        var save = Button(Loc.Get("Save"), primary: true, isDefault: true);
        var cancel = Button(Loc.Get("Cancel"), isCancel: true);
        var window = Make(title, new StackPanel { Children = { Form((label, box)), Buttons(save, cancel) } }, 400);
        // Setting DialogResult closes the window even when it is false, so Save on blank or
        // whitespace-only text closes the dialog and the call returns null.
        save.Click += (_, _) => window.DialogResult = box.Text.Trim().Length > 0;
        // Focus and selection wait for Loaded so the box is in the visual tree; typing then
        // replaces the initial text instead of appending to it.
        window.Loaded += (_, _) =>
        {
            box.Focus();
            box.SelectAll();
        };
        // Esc or the title-bar close leaves DialogResult not true and gives null; a saved value is
        // trimmed again, so "  abc " becomes "abc".
        return window.ShowDialog() == true ? box.Text.Trim() : null;
    }

    /// <summary>
    /// When non-null, ConfirmAsync returns this delegate's result for the message without opening a
    /// window, and AboutAsync and MessageAsync return at once; PromptAsync, PartialCloseAsync and
    /// ModifyAsync do not consult it.
    /// </summary>
    public static Func<string, bool>? AutoAnswer { get; set; }

    /// <summary>Builds a dialog with the app's RTL/theme/font conventions. ShowDialog() blocks until
    /// closed. Exposed so complex forms live in their own file while styling stays here.</summary>
    public static Window Make(string title, UIElement content, double width = 380)
    {
        // Width is fixed and height follows the content. Under RTL the whole window mirrors and
        // uses 13-point text instead of 12. The Owner must be set for CenterOwner to have a window
        // to centre on.
        var window = new Window
        {
            Title = title,
            Width = width,
            SizeToContent = SizeToContent.Height,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            FlowDirection = Loc.IsRtl ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
            Owner = AppHost.Owner,
            FontSize = Loc.IsRtl ? 13 : 12,
            Content = new Border { Padding = new Thickness(18, 16, 18, 16), Child = content }
        };
        // Resource references, not copied values, so an open dialog picks up brush and font
        // changes when the theme resources are replaced.
        window.SetResourceReference(Control.BackgroundProperty, "ChromeBrush");
        window.SetResourceReference(Control.ForegroundProperty, "TextBrush");
        window.SetResourceReference(Control.FontFamilyProperty, "UiFont");
        // Applied to the window itself so the number settings reach the whole dialog content.
        LatinDigits(window);
        Ui.Align(window);
        return window;
    }

    /// <summary>Numbers show in Latin digits whatever the UI language. Called for every window
    /// built here.</summary>
    public static void LatinDigits(DependencyObject element)
    {
        // The three settings work together: the culture comes from the override rather than the
        // element's language, the override is en-US, and European substitution renders digits as
        // 0–9.
        NumberSubstitution.SetCultureSource(element, NumberCultureSource.Override);
        NumberSubstitution.SetCultureOverride(element, CultureInfo.GetCultureInfo("en-US"));
        NumberSubstitution.SetSubstitution(element, NumberSubstitutionMethod.European);
    }

    /// <summary>The brand mark for the in-app dialogs, variant chosen by theme: reverse (white) on
    /// dark, black logo on light.</summary>
    public static Image BrandLogo(double height)
    {
        // Any theme value other than exactly "Light" picks the reverse (white) variant.
        var variant = AppHost.Settings.Theme == "Light" ? "black" : "reverse";
        var source = new BitmapImage(new Uri($"pack://application:,,,/Assets/belrator-logo-{variant}.png"));
        // LeftToRight keeps the logo from being mirrored when the dialog flows right to left.
        var image = new Image
        {
            Source = source,
            Height = height,
            Stretch = Stretch.Uniform,
            HorizontalAlignment = HorizontalAlignment.Left,
            FlowDirection = FlowDirection.LeftToRight
        };
        // The bitmap is scaled to the requested height, so high-quality scaling avoids a jagged
        // resize.
        RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.HighQuality);
        // Gives screen readers the app title for an image that has no text of its own.
        image.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, Loc.Get("AppTitle"));
        return image;
    }

    public static async Task AboutAsync()
    {
        // About is skipped entirely while AutoAnswer is set, not just when there is no owner.
        if (AppHost.Owner is null || AutoAnswer is not null) return;
        await Task.Yield();
        var logo = BrandLogo(48);
        logo.Margin = new Thickness(0, 4, 0, 14);
        var info = Label($"{Loc.Get("AppTitle")} {AppHost.Version} ({AppHost.Platform})  ·  WPF  ·  .NET 10",
            "TextBrush", 13);
        // The version line stays left to right under RTL.
        info.FlowDirection = FlowDirection.LeftToRight;
        info.HorizontalAlignment = HorizontalAlignment.Left;
        // OK is both default and cancel, so Enter and Esc each close the box.
        var ok = Button(Loc.Get("OK"), primary: true, isDefault: true, isCancel: true);
        var window = Make(Loc.Get("About"), new StackPanel { Children =
            { logo, info, Label(Loc.Get("DigitsNote"), "MutedBrush"),
            Buttons(ok) } }, 440);
        // Close without a DialogResult; the about box has no result to report.
        ok.Click += (_, _) => window.Close();
        window.ShowDialog();
    }

    public static Button Button(string text, bool primary = false,
        bool isDefault = false, bool isCancel = false)
    {
        // IsDefault lets Enter click the button; IsCancel lets Esc close the dialog with a false
        // result.
        var button = new Button { Content = text, IsDefault = isDefault, IsCancel = isCancel };
        button.MinWidth = 86;
        button.Height = 28;
        // The style is a resource reference, so a caller can swap it afterwards, as ConfirmAsync
        // does with DangerButton.
        button.SetResourceReference(FrameworkElement.StyleProperty, primary ? "PrimaryButton" : "ToolButton");
        return button;
    }

    public static StackPanel Buttons(params Button[] buttons)
    {
        // Each button gets an 8-unit leading margin, which keeps adjacent buttons apart in the
        // right-aligned row.
        var panel = new StackPanel { Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 14, 0, 0) };
        foreach (var button in buttons)
        {
            button.Margin = new Thickness(8, 0, 0, 0);
            panel.Children.Add(button);
        }
        return panel;
    }

    public static TextBlock Label(string text, string brush = "MutedBrush", double size = 12)
    {
        // Wrapping keeps long messages inside the fixed-width window; centring lines the label up
        // with the controls on its row.
        var block = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, FontSize = size, VerticalAlignment = VerticalAlignment.Center };
        block.SetResourceReference(TextBlock.ForegroundProperty, brush);
        return block;
    }

    /// <summary>Yes/No. destructive: the SAFE choice becomes primary and default, the destructive
    /// one gets the danger style.</summary>
    public static async Task<bool> ConfirmAsync(string message, string? title = null,
        bool destructive = false)
    {
        // AutoAnswer is checked before the owner, so it answers even when no window exists.
        if (AutoAnswer is { } answer) return answer(message);
        if (AppHost.Owner is null) return false;
        await Task.Yield();
        // The positional flags are primary and isDefault: a normal confirm makes Yes primary and
        // the default, while a destructive one makes neither.
        var yes = Button(Loc.Get("Yes"), !destructive, !destructive);
        // No is always the cancel button (Esc gives false) and becomes primary and the default
        // only for destructive confirms.
        var no = Button(Loc.Get("No"), destructive, destructive, isCancel: true);
        if (destructive)
        {
            // Replaces the ToolButton style that Button just set on Yes.
            yes.SetResourceReference(FrameworkElement.StyleProperty, "DangerButton");
            // In destructive mode focus starts on No, so keyboard activation lands on the safe
            // choice.
            no.Loaded += (_, _) => no.Focus();
        }
        var window = Make(title ?? Loc.Get("Confirm"),
            new StackPanel { Children = { Label(message, "TextBrush", 13), Buttons(yes, no) } }, 440);
        // Only Yes sets a result; No, Esc or the title-bar close all give a false result.
        yes.Click += (_, _) => window.DialogResult = true;
        return window.ShowDialog() == true;
    }

    /// <summary>Multi-line informational dialog (diagnostics): read-only text and one OK button.</summary>
    public static async Task MessageAsync(string title, string message)
    {
        if (AppHost.Owner is null || AutoAnswer is not null) return;
        await Task.Yield();
        var ok = Button(Loc.Get("OK"), primary: true, isDefault: true, isCancel: true);
        // A read-only TextBox instead of a TextBlock keeps the diagnostic text selectable.
        var text = new TextBox { Text = message, IsReadOnly = true, TextWrapping = TextWrapping.Wrap,
            BorderThickness = new Thickness(0), FontSize = 13 };
        // Matches the window chrome so the text box does not stand out as an input field.
        text.SetResourceReference(Control.BackgroundProperty, "ChromeBrush");
        Make(title, new StackPanel { Children = { text, Buttons(ok) } }, 480).ShowDialog();
    }

    /// <summary>Rows of a label and its control, without a header.</summary>
    public static StackPanel Form(params (string Label, UIElement Control)[] rows) =>
        Form(rows.Select(r => (header: (string?)null, r.Label, r.Control)).ToArray());

    /// <summary>
    /// Each row goes through Ui.Row with its optional header; a control that is not a
    /// FrameworkElement makes the cast throw.
    /// </summary>
    public static StackPanel Form(params (string? Header, string Label, UIElement Control)[] rows)
    {
        var panel = new StackPanel();
        foreach (var (header, label, control) in rows)
            panel.Children.Add(Ui.Row(label, (FrameworkElement)control, header));
        return panel;
    }

    public static TextBox NumberBox(string text)
    {
        var box = new TextBox { Text = text };
        box.SetResourceReference(FrameworkElement.StyleProperty, "NumBox");
        return box;
    }

    /// <summary>Partial close: percent presets and a volume box. Returns the chosen volume, null on
    /// cancel.</summary>
    public static async Task<long?> PartialCloseAsync(Position position, SymbolInfo symbol)
    {
        if (AppHost.Owner is null) return null;
        await Task.Yield();
        // Preselects half the position, rounded by PartialShare using the symbol's minimum and
        // step; a null share leaves the box empty.
        var half = OrderRules.PartialShare(position.Volume, 50, symbol.MinVolume, symbol.VolumeStep);
        var box = NumberBox(half is { } h ? Fixed.Lots(h) : string.Empty);
        var error = Label(string.Empty, "DownBrush", 12);
        var close = Button(Loc.Get("Close"), primary: true, isDefault: true);
        var cancel = Button(Loc.Get("Cancel"), isCancel: true);
        var summary = Label($"{symbol.Name}  {Loc.Get(position.Side == Side.Buy ? "Buy" : "Sell")}  {Fixed.Lots(position.Volume)} {Loc.Get("Lots")}",
            "TextBrush", 13);
        summary.FontWeight = FontWeights.SemiBold;
        summary.Margin = new Thickness(0, 0, 0, 10);
        var presets = new StackPanel { Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 0, 0, 8), FlowDirection = FlowDirection.LeftToRight };
        foreach (var percent in new[] { 25, 50, 75, 100 })
        {
            // 100% is the full position volume as it stands; the other presets go through
            // PartialShare and may be null when the share is too small.
            var volume = percent == 100
                ? (long?)position.Volume
                : OrderRules.PartialShare(position.Volume, percent, symbol.MinVolume, symbol.VolumeStep);
            var button = Button($"{percent}%");
            IconKit.SetGlyph(button, "\uEB05");
            button.MinWidth = 72;
            button.Margin = new Thickness(0, 0, 6, 0);
            // A preset with no valid volume is disabled and its tooltip explains why instead of
            // showing a lot count.
            button.ToolTip = volume is { } v ? $"{Fixed.Lots(v)} {Loc.Get("Lots")}" : Loc.Get("ShareTooSmall");
            button.IsEnabled = volume is not null;
            // Each handler captures its own iteration's volume, so every button fills in its own
            // amount.
            button.Click += (_, _) => box.Text = volume is { } chosen ? Fixed.Lots(chosen) : string.Empty;
            presets.Children.Add(button);
        }
        var window = Make(Loc.Format("PartialCloseTitle", position.Id),
            new StackPanel { Children = { summary, presets,
                Form((Loc.Get("CloseVolume"), box)), error, Buttons(close, cancel) } });
        // Stays null unless Close passes validation, so cancel returns null.
        long? result = null;
        close.Click += (_, _) =>
        {
            // The typed lots must parse and pass CloseVolumeValid against the symbol minimum, the
            // position volume and the step; the message quotes those three values.
            var v = Fixed.ParseLots(box.Text);
            if (v is null || !OrderRules.CloseVolumeValid(v.Value, position.Volume, symbol.MinVolume, symbol.VolumeStep))
            {
                error.Text = Loc.Format("Invalid_Volume", Fixed.Lots(symbol.MinVolume), Fixed.Lots(position.Volume),
                    Fixed.Lots(symbol.VolumeStep));
                return;
            }
            result = v;
            window.DialogResult = true;
        };
        window.Loaded += (_, _) => box.Focus();
        window.ShowDialog();
        return result;
    }

    /// <summary>
    /// Price is null for market positions and Sl/Tp are 0 when cleared. Expiry is null when the
    /// expiry was left unchanged, and Trailing is null when it equals the input value.
    /// </summary>
    public sealed record ModifyResult(long? Price, long Sl, long Tp, long StopLimit = 0)
    {
        public (OrderExpiration Expiry, long ExpiresUs)? Expiry { get; init; }
        public long? Trailing { get; init; }
    }

    /// <summary>
    /// Reference gives the price that SL/TP are checked against when there is no pending price.
    /// Market gives an optional live quote for stop-limit checks. NowUs is the clock used for
    /// expiry checks.
    /// </summary>
    public sealed record ModifyInput(SymbolInfo Symbol, bool IsBuy, long? Price, long Sl, long Tp,
        Func<long> Reference)
    {
        public OrderType Type { get; init; }
        public long StopLimit { get; init; }
        public Func<Quote?>? Market { get; init; }
        public OrderExpiration Expiration { get; init; }
        public long ExpiresUs { get; init; }
        public Func<long> NowUs { get; init; } = TradingSession.NowUs;
        public long Trailing { get; init; }
    }

    /// <summary>Expiry choice for a pending order — GTC / day / a typed date and time, local time.</summary>
    private sealed class ExpiryEditor
    {
        public ExpiryEditor(OrderExpiration kind, long expiresUs)
        {
            // Item order matches the OrderExpiration values that the code casts between (GTC, day,
            // GTD), and an out-of-range kind selects GTC.
            Kind = new ComboBox { ItemsSource = new[] { Loc.Get("Expiry_Gtc"), Loc.Get("Expiry_Day"), Loc.Get("Expiry_Gtd") },
                SelectedIndex = (int)kind is >= 0 and <= 2 ? (int)kind : 0 };
            // An existing GTD time in microseconds is divided by 1000 to milliseconds and shown in
            // local time; otherwise the editor suggests two hours from now.
            var moment = expiresUs > 0 && kind == OrderExpiration.Gtd
                ? TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeMilliseconds(expiresUs / 1000),
                    TimeZoneInfo.Local).DateTime
                : DateTime.Now.AddHours(2);
            Date = new DatePicker { SelectedDate = moment.Date, FlowDirection = FlowDirection.LeftToRight,
                SelectedDateFormat = DatePickerFormat.Short,
                // en-GB keeps the day first whatever the system culture says
                Language = System.Windows.Markup.XmlLanguage.GetLanguage("en-GB") };
            DemoSignupDialog.Themed(Date);
            // The time is typed as invariant HH:mm, for example "14:05".
            Time = NumberBox(moment.ToString("HH:mm", CultureInfo.InvariantCulture));
            Time.Width = 64;
            Time.Margin = new Thickness(6, 0, 0, 0);
            // The time box docks right and the date picker, as the last child, fills the rest of
            // the row.
            DockPanel.SetDock(Time, Dock.Right);
            var when = new DockPanel { Margin = new Thickness(0, 6, 0, 0), Children = { Time, Date } };
            Panel = new StackPanel { Children = { Kind, when } };
            // The date and time row shows only while GTD is selected, both at construction and on
            // each selection change.
            void UpdateVisibility() => when.Visibility = Kind.SelectedIndex == (int)OrderExpiration.Gtd
                ? Visibility.Visible : Visibility.Collapsed;
            Kind.SelectionChanged += (_, _) => UpdateVisibility();
            UpdateVisibility();
        }
        public ComboBox Kind { get; }
        public DatePicker Date { get; }
        public TextBox Time { get; }
        public StackPanel Panel { get; }
        /// <summary>
        /// Math.Max turns "no selection" (-1) into index 0.
        /// </summary>
        public OrderExpiration Chosen => (OrderExpiration)Math.Max(0, Kind.SelectedIndex);
        /// <summary>
        /// Recomputed on each read from the current date and time text; null means they do not form
        /// a valid moment, which the modify handler reports as an invalid expiry time.
        /// </summary>
        public long? GtdUs => BelraTor.Trader.Core.OrderExpiry.FromLocal(Date.SelectedDate, Time.Text, TimeZoneInfo.Local);
    }

    /// <summary>
    /// Convenience overload that wraps the arguments in a ModifyInput, leaving type, stop-limit,
    /// expiry and trailing at their defaults.
    /// </summary>
    public static Task<ModifyResult?> ModifyAsync(string title, SymbolInfo symbol,
        long? price, long sl, long tp, bool isBuy, Func<long> reference) =>
        ModifyAsync(title, new ModifyInput(symbol, isBuy, price, sl, tp, reference));

    /// <summary>Modify the pending price (omitted for market positions) and/or SL/TP — empty/0 clears.</summary>
    public static async Task<ModifyResult?> ModifyAsync(string title, ModifyInput input)
    {
        if (AppHost.Owner is null) return null;
        await Task.Yield();
        var symbol = input.Symbol;
        var isBuy = input.IsBuy;
        // A zero price is shown as an empty box, which the form treats as "not set".
        string Shown(long value) => value != 0 ? Fixed.Price(value, symbol.Digits) : string.Empty;
        var (slBox, tpBox) = (NumberBox(Shown(input.Sl)), NumberBox(Shown(input.Tp)));
        var price = input.Price;
        var priceBox = NumberBox(price is { } p ? Shown(p) : string.Empty);
        // A stop-limit also edits its limit price, shown under the pending price only for that type
        var stopLimit = BelraTor.Trader.Core.OrderRules.IsStopLimit(input.Type) && input.StopLimit > 0;
        // Always built, but added to the form only for a stop-limit order.
        var limitBox = NumberBox(Shown(input.StopLimit));
        (slBox.Tag, tpBox.Tag) = (Loc.Get("NotSet"), Loc.Get("NotSet"));
        var error = Label(string.Empty, "DownBrush", 12);
        // TrimEnd drops a trailing ellipsis from the localized label, since the button acts at
        // once.
        var modify = Button(Loc.Get("Modify").TrimEnd('…'), primary: true, isDefault: true);
        IconKit.SetGlyph(modify, "\uE70F");
        var cancel = Button(Loc.Get("Cancel"), isCancel: true);

        var rows = new List<(string, UIElement)>();
        // Only pending orders have a price row; for a stop-limit it is labelled as the stop price.
        if (price is not null) rows.Add((Loc.Get(stopLimit ? "StopPrice" : "Price"), priceBox));
        if (stopLimit) rows.Add((Loc.Get("LimitPrice"), limitBox));
        rows.Add((Loc.Get("SL"), slBox));
        rows.Add((Loc.Get("TP"), tpBox));
        var trailingBox = NumberBox(input.Trailing > 0
            ? input.Trailing.ToString(CultureInfo.InvariantCulture) : string.Empty);
        trailingBox.Tag = Loc.Get("NotSet");
        trailingBox.ToolTip = Loc.Get("TrailingTip");
        rows.Add((Loc.Get("TrailingPoints"), trailingBox));
        // Expiry applies to pending orders only, so market positions get no editor.
        var expiry = price is null ? null : new ExpiryEditor(input.Expiration, input.ExpiresUs);
        if (expiry is not null) rows.Add((Loc.Get("Expiry"), expiry.Panel));
        // The summary shows the side for a position and the order type for a pending order.
        var summary = Label(symbol.Name + "  " + (price is null ? Loc.Get(isBuy ? "Buy" : "Sell")
                : ToolboxViewModel.OrderTypeText(input.Type)),
            "TextBrush", 13);
        summary.FontWeight = FontWeights.SemiBold;
        summary.Margin = new Thickness(0, 0, 0, 10);
        var window = Make(title, new StackPanel { Children = { summary, Form(rows.ToArray()), error, Buttons(modify, cancel) } });

        ModifyResult? result = null;
        // A blank box or "0" reads as 0 and is valid (cleared); anything else must parse at the
        // symbol's digits, and a failure gives 0 with valid set to false.
        long Read(TextBox box, out bool valid)
        {
            valid = true;
            if (string.IsNullOrWhiteSpace(box.Text) || box.Text.Trim() == "0") return 0;
            var p2 = Fixed.ParsePrice(box.Text, symbol.Digits);
            valid = p2 is not null;
            return p2 ?? 0;
        }
        modify.Click += (_, _) =>
        {
            var sl = Read(slBox, out var validSl);
            var tp = Read(tpBox, out var validTp);
            // A pending price must read as greater than 0; blank, zero or unparseable text gives
            // null, which the check below rejects.
            long? p = price is not null && Read(priceBox, out _) is > 0 and var pv ? pv : null;
            var validLimit = true;
            // validLimit stays true when there is no limit box to read.
            var limit = stopLimit ? Read(limitBox, out validLimit) : 0;
            if (!validSl || !validTp || (price is not null && p is null) || (stopLimit && !validLimit))
            {
                error.Text = Loc.Get("Invalid_Number");
                return;
            }
            if (stopLimit)
            {
                var quote = input.Market?.Invoke();
                // Without a quote, a missing limit counts as a Trigger problem and otherwise only
                // SL/TP are checked against the limit; with a quote the full stop-limit check runs
                // against bid and ask.
                var problem = quote is null
                    ? limit > 0 ? BelraTor.Trader.Core.OrderRules.StopsValid(isBuy, limit, sl, tp)
                        ? 0 : StopLimitProblem.StopLevel : StopLimitProblem.Trigger
                    : BelraTor.Trader.Core.OrderRules.CheckStopLimit(input.Type, p!.Value, limit, sl, tp,
                        quote.Bid, quote.Ask);
                if (problem is not 0)
                {
                    // With a quote the error is the full stop-limit sentence; without one, a short
                    // message that depends on the problem kind.
                    error.Text = quote is { } q
                        ? OrderTicketViewModel.StopLimitSentence(problem, symbol, q)
                        : Loc.Get(problem == StopLimitProblem.Trigger ? "Invalid_StopLimitLimit"
                            : "Invalid_StopsLimit");
                    return;
                }
            }
            else if (!BelraTor.Trader.Core.OrderRules.StopsValid(
                    isBuy, p ?? input.Reference(), sl, tp))
            {
                // For a non-stop-limit order the stops are checked against the new pending price,
                // or against Reference() for a market position.
                error.Text = Loc.Get("Invalid_Stops");
                return;
            }
            (OrderExpiration, long)? expiryResult = null;
            if (expiry is not null)
            {
                var chosen = expiry.Chosen;
                // Non-GTD choices use 0; for GTD a null from GtdUs stops here with an invalid-time
                // error.
                var until = chosen == OrderExpiration.Gtd ? expiry.GtdUs : 0;
                // Checked and sent only when the expiry changes — an untouched one keeps what it holds.
                if (!until.HasValue) { error.Text = Loc.Get("Invalid_ExpiryTime"); return; }
                // The comparison is at minute granularity (60,000,000 µs): a stored 12:00:30 and a
                // typed 12:00 fall in the same minute and count as unchanged.
                if (chosen != input.Expiration || (chosen == OrderExpiration.Gtd
                        && until.Value / 60_000_000 != input.ExpiresUs / 60_000_000))
                {
                    // Results not listed here fall through as acceptable.
                    switch (BelraTor.Trader.Core.OrderExpiry.Check(chosen, until.Value, input.NowUs()))
                    {
                        case ExpiryProblem.Past:
                            error.Text = Loc.Get("Invalid_ExpiryPast"); return;
                        case ExpiryProblem.TooFar:
                            error.Text = Loc.Get("Invalid_ExpiryFar"); return;
                        case ExpiryProblem.NeedsTime:
                            error.Text = Loc.Get("Invalid_ExpiryTime"); return;
                    }
                    // OrderExpiry.Sent supplies the timestamp that accompanies the chosen kind in
                    // the result.
                    expiryResult = (chosen, BelraTor.Trader.Core.OrderExpiry.Sent(chosen, until.Value));
                }
            }
            // an empty trailing box = not set, the same as a zero
            var trailing = BelraTor.Trader.Core.TrailingStops.Parse(trailingBox.Text) ?? 0;
            // The parsed distance is checked after an empty box has become 0, so only an
            // explicitly negative value is rejected.
            if (trailing < 0) { error.Text = Loc.Get("Invalid_Trailing"); return; }
            // the trailing distance must sit on the symbol's tick grid
            if (!BelraTor.Trader.Core.TrailingStops.OnGrid(trailing, symbol.TickSize))
            { error.Text = Loc.Format("Invalid_TrailingTick", symbol.TickSize); return; }
            // limit is 0 for non-stop-limit orders. Trailing is null when unchanged from the
            // input; clearing a positive distance yields 0.
            result = new ModifyResult(p, sl, tp, limit)
            {
                Expiry = expiryResult, Trailing = trailing == input.Trailing ? null : trailing
            };
            window.DialogResult = true;
        };
        window.ShowDialog();
        // Null when the window was cancelled or closed without a successful Modify.
        return result;
    }
}
