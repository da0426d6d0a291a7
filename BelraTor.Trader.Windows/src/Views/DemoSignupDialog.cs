/*
 * Builds a demo-account sign-up window entirely in code, checks its fields locally, and sends the
 * request through the main view model. If an account is opened, a second modal window shows its
 * credentials; if the user picks the sign-in link, the sign-in dialog opens instead. Both
 * follow-ups start only after the sign-up window has closed, and they are driven by flags set in
 * its click handlers. The static Current, CredentialsWindow and LastOpened properties hold state
 * for the windows while they are shown.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;
using BelraTor.Trader.Windows.ViewModels;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using DatePicker = System.Windows.Controls.DatePicker;
using TextBox = System.Windows.Controls.TextBox;
using Window = System.Windows.Window;

namespace BelraTor.Trader.Windows.Views;

/// <summary>
/// "Open a demo account": collects the owner's details, asks the server to open
/// the account and then shows its credentials.
/// </summary>
public static class DemoSignupDialog
{
    /// <summary>
    /// Holds the sign-up window only while its modal loop runs; it is set just before ShowDialog
    /// and cleared right after.
    /// </summary>
    public static Window? Current { get; private set; }

    /// <summary>Opens sign-up and waits for its window to close. Returns true
    /// when an account was opened, after its credentials were shown; the
    /// "have an account" link routes to the sign-in dialog instead.</summary>
    public static async Task<bool> ShowAsync(MainViewModel main)
    {
        // Without an owner window nothing is shown, and the call reports that no account was
        // opened.
        if (AppHost.Owner is null)
            return false;

        // Hands an unfinished task back to the caller before any window is built; the rest runs as
        // a continuation.
        await Task.Yield();
        var home = main.Home;
        var ar = Loc.IsArabic;

        var logo = Dialogs.BrandLogo(36);
        logo.Margin = new Thickness(0, 0, 0, 8);
        var title = Dialogs.Label(Loc.Get("Demo_Title"), "TextBrush", 16);
        title.FontWeight = FontWeights.SemiBold;
        // Left-to-right marks wrap the broker and server names so they keep their order inside a
        // right-to-left Arabic sentence. The broker name falls back to "BelraTor" when it is null.
        var lead = Dialogs.Label(Loc.Format("Demo_Subtitle", "\u200E" + (home.BrokerName ?? "BelraTor") + "\u200E",
                                            "\u200E" + home.Name + "\u200E"), "MutedBrush", 12);
        lead.Margin = new Thickness(0, 2, 0, 12);

        var first = Field();
        var last = Field();
        var email = Field();
        email.FlowDirection = FlowDirection.LeftToRight;

        // The combo box shows only names, so its SelectedIndex is mapped back into this same list
        // to find the country.
        var countries = Countries.All.ToList();
        var country = new ComboBox
        {
            ItemsSource = countries.Select(c => c.Name(ar)).ToList(),
            Height = 28,
            IsEditable = false
        };

        // The dial code rides in its own read-only box: one glance, no guess about
        // where the country ends and the number begins.
        var chosen = Countries.Default();
        // If the default country is not in the list, IndexOf gives -1 and nothing is selected; the
        // open handler then falls back to the default country.
        country.SelectedIndex = countries.IndexOf(chosen);
        var dial = new TextBox
        {
            Width = 64,
            Height = 28,
            IsReadOnly = true,
            Text = chosen.Dial,
            FlowDirection = FlowDirection.LeftToRight,
            VerticalContentAlignment = VerticalAlignment.Center
        };

        var phone = Field();
        phone.FlowDirection = FlowDirection.LeftToRight;
        // Kept left-to-right so the dial code stays before the number, even in the Arabic layout.
        var phoneRow = new DockPanel { FlowDirection = FlowDirection.LeftToRight };
        dial.Margin = new Thickness(0, 0, 6, 0);
        // The dial box is docked left, and the phone box, as the last child, fills the rest of the
        // row.
        DockPanel.SetDock(dial, Dock.Left);
        phoneRow.Children.Add(dial);
        phoneRow.Children.Add(phone);

        country.SelectionChanged += (_, __) =>
        {
            // Skips -1, which is reported when the selection is cleared.
            if (country.SelectedIndex >= 0)
                dial.Text = countries[country.SelectedIndex].Dial;
        };

        // Captured once, so the picker's range and the later age check use the same day.
        var today    = DateTime.Today;
        var birth = new DatePicker {
            Height            = 28,
            // DD/MM/YYYY in every interface culture. This is a DOB for
            // adults, so pin the range accordingly.
            DisplayDateStart  = new DateTime(1900, 1, 1),
            DisplayDateEnd    = today.AddYears(-18),
            DisplayDate       = new DateTime(1990, 1, 1),
            SelectedDateFormat= DatePickerFormat.Short,
            FlowDirection     = FlowDirection.LeftToRight,
            Language          = System.Windows.Markup.XmlLanguage.GetLanguage("en-GB")
        };
        // Themed like the other fields.
        Themed(birth);

        var error = Dialogs.Label("", "DownBrush", 12);
        error.Margin = new Thickness(0, 4, 0, 0);
        error.Visibility = Visibility.Collapsed;

        void ShowError(string text)
        {
            error.Text = text;
            // An empty text collapses the label again, so ShowError("") clears any earlier
            // message.
            error.Visibility = text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        var open = Dialogs.Button(Loc.Get("Demo_Open"), true, true, false);
        open.MinWidth = 160;
        var cancel = Dialogs.Button(Loc.Get("Cancel"), false, false, true);

        var haveOne = new TextBlock
        {
            Margin            = new Thickness(0, 12, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left
        };
        var link = new System.Windows.Documents.Hyperlink(new System.Windows.Documents.Run(Loc.Get("Demo_HaveAccount")));
        link.SetResourceReference(System.Windows.Documents.TextElement.ForegroundProperty, "AccentBrush");
        haveOne.Inlines.Add(link);

        var note = Dialogs.Label(Loc.Get("Demo_Note"), "FaintBrush", 12);
        note.Margin = new Thickness(0, 8, 0, 0);

        var body = new StackPanel();
        body.Children.Add(logo);
        body.Children.Add(title);
        body.Children.Add(lead);
        body.Children.Add(Dialogs.Form(
            (Loc.Get("Demo_FirstName"), first),
            (Loc.Get("Demo_LastName"), last),
            (Loc.Get("Demo_Email"), email),
            (Loc.Get("Demo_Country"), country),
            (Loc.Get("Demo_Phone"), phoneRow),
            (Loc.Get("Demo_BirthDate"), birth)));
        body.Children.Add(error);
        body.Children.Add(Dialogs.Buttons(open, cancel));
        body.Children.Add(haveOne);
        body.Children.Add(note);

        var window = Dialogs.Make(Loc.Get("Demo_Title"), body, 470);
        window.Owner = AppHost.Owner;
        // Set before ShowDialog so the window can be reached while its modal loop is running.
        Current = window;

        // These flags are written by the click handlers and read only after ShowDialog returns.
        var opened    = false;
        var toSignIn  = false;
        // The flag is set before Close so that, once ShowDialog returns, the code opens sign-in.
        link.Click += (_, __) => { toSignIn = true; window.Close(); };
        cancel.Click += (_, __) => window.Close();
        open.Click += async (_, __) =>
        {
            ShowError("");
            // With no selection, the default country is used for both the dial code and the
            // country code.
            var c = country.SelectedIndex >= 0 ? countries[country.SelectedIndex] : chosen;
            var phoneNumber = Countries.Phone(c.Dial, phone.Text);
            // The checks run in order, and only the first failing one is shown. Names count after
            // trimming and must be 1–64 characters, even though each field accepts up to 120. The
            // age is computed against the captured today, and anything under 18 is refused.
            var problem =
                first.Text.Trim().Length is < 1 or > 64 ? "Demo_NeedFirstName"
              : last.Text.Trim().Length  is < 1 or > 64 ? "Demo_NeedLastName"
              : !LooksLikeEmail(email.Text)             ? "Demo_NeedEmail"
              : phoneNumber is null                     ? "Demo_NeedPhone"
              : birth.SelectedDate is null              ? "Demo_NeedBirthDate"
              : Countries.Age(DateOnly.FromDateTime(birth.SelectedDate.Value), DateOnly.FromDateTime(today)) < 18
                    ? "Demo_TooYoung"
              : null;
            if (problem is not null)
            {
                ShowError(Loc.Get(problem));
                return;
            }

            // The button is disabled while the request is out, so a second click cannot send a
            // second request.
            open.IsEnabled = false;
            open.Content = Loc.Get("Demo_Opening");
            // The phone number cannot be null here because the validation above rejects null.
            // Names and email are sent trimmed.
            var req = new DemoSignupReq {
                FirstName = first.Text.Trim(), LastName = last.Text.Trim(),
                Email = email.Text.Trim(), Phone = phoneNumber!, Country = c.Code,
                // String, invariant: the wire carries ISO, whatever the screen reads.
                BirthDate = birth.SelectedDate!.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                Lang = ar ? "ar" : "en"
            };
            var result = await main.DemoSignupAsync(req);
            // The button is restored whatever the outcome, so the user can try again after an
            // error.
            open.IsEnabled = true;
            open.Content = Loc.Get("Demo_Open");

            if (result.Account is not { } account)
            {
                // A message from the server is preferred; if there is none, the error code is
                // turned into localized text.
                ShowError(result.Message.Length > 0 ? result.Message : Loc.LoginError(result.Error));
                return;
            }

            // The account is kept in a static property because the credentials window opens only
            // after this window has closed.
            LastOpened = account;
            opened = true;
            window.Close();
        };

        window.Loaded += (_, __) => first.Focus();
        window.ShowDialog();
        Current = null;

        // Both opened and LastOpened are checked, so an account left over from an earlier run is
        // never shown after a cancel.
        if (opened && LastOpened is { } created)
            await CredentialsAsync(created, main.Home);
        else if (toSignIn)
            await main.SignInWithDialogAsync(main.Home, null);
        return opened;
    }

    /// <summary>The credentials window while it is open.</summary>
    public static Window? CredentialsWindow { get; private set; }
    /// <summary>
    /// Keeps the most recently opened account after ShowAsync has returned.
    /// </summary>
    public static DemoAccount? LastOpened   { get; private set; }

    /// Shows the new account's login, password, server and deposit, with a copy button.
    public static async Task CredentialsAsync(DemoAccount account, ServerProfile server)
    {
        // As in ShowAsync, nothing happens without an owner window.
        if (AppHost.Owner is null)
            return;

        await Task.Yield();
        var title = Dialogs.Label(Loc.Get("Demo_Opened"), "TextBrush", 15);
        title.FontWeight = FontWeights.SemiBold;

        // Formatted with the invariant culture so the login digits are never localized.
        var login    = Value(account.Login.ToString(CultureInfo.InvariantCulture));
        var password = Value(account.Password);
        var copy     = Dialogs.Button(Loc.Get("Demo_Copy"), false, false, false);
        var start    = Dialogs.Button(Loc.Get("Demo_StartTrading"), true, true, true);

        var table = Dialogs.Form(
            (Loc.Get("Demo_Login"), login),
            (Loc.Get("Demo_Password"), password),
            (Loc.Get("Demo_Server"), Value(server.Name)),
            (Loc.Get("Demo_Deposit"), Value($"{account.Balance} {account.Currency}  ·  1:{account.Leverage}")));
        table.Margin = new Thickness(0, 10, 0, 0);

        var note = Dialogs.Label(Loc.Get("Demo_Saved"), "MutedBrush", 12);

        var body = new StackPanel();
        body.Children.Add(title);
        body.Children.Add(table);
        body.Children.Add(note);
        body.Children.Add(Dialogs.Buttons(copy, start));

        var window = Dialogs.Make(Loc.Get("Demo_Opened"), body, 420);
        copy.Click += (_, __) =>
        {
            // Puts the server, login and password on three labelled lines, then changes the button
            // text to confirm the copy.
            Clipboard.SetText($"{Loc.Get("Demo_Server")}: {server.Name}\n{Loc.Get("Demo_Login")}: {account.Login}\n{Loc.Get("Demo_Password")}: {account.Password}");
            copy.Content = Loc.Get("Demo_Copied");
        };
        // Start trading only closes this window.
        start.Click += (_, __) => window.Close();

        CredentialsWindow = window;
        window.ShowDialog();
        CredentialsWindow = null;
    }

    /// Restyles the DatePicker and its TextBox against the theme.
    internal static void Themed(DatePicker picker)
    {
        // Resource references let these brushes follow a theme change while the picker is shown.
        picker.SetResourceReference(Control.BackgroundProperty, "InputBrush");
        picker.SetResourceReference(Control.ForegroundProperty, "TextBrush");
        picker.SetResourceReference(Control.BorderBrushProperty, "LineBrush");

        // A style for the inner text box, using dynamic brushes so they also follow the theme.
        var box = new Style(typeof(System.Windows.Controls.Primitives.DatePickerTextBox));
        box.Setters.Add(new Setter(Control.BackgroundProperty, new DynamicResourceExtension("InputBrush")));
        box.Setters.Add(new Setter(Control.ForegroundProperty, new DynamicResourceExtension("TextBrush")));
        box.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0)));
        box.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center));

        // The part that hosts the text, centred, with its scroll bars hidden.
        var host = new FrameworkElementFactory(typeof(ScrollViewer), "PART_ContentHost");
        host.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        host.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Hidden);
        host.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Hidden);
        // The part's own watermark, collapsed; its text is set once the template is applied.
        var mark = new FrameworkElementFactory(typeof(ContentControl), "PART_Watermark");
        mark.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);
        mark.SetValue(UIElement.IsHitTestVisibleProperty, false);
        var tree = new FrameworkElementFactory(typeof(System.Windows.Controls.Grid));
        tree.AppendChild(host);
        tree.AppendChild(mark);
        // A casing on the input background with a little horizontal padding.
        var casing = new FrameworkElementFactory(typeof(Border));
        casing.SetResourceReference(Border.BackgroundProperty, "InputBrush");
        casing.SetValue(Border.PaddingProperty, new Thickness(4, 0, 4, 0));
        casing.AppendChild(tree);

        // Replaces the text box template with a bordered grid. The parts keep their PART_ names so
        // the text box can find its text host and watermark.
        box.Setters.Add(new Setter(Control.TemplateProperty, new ControlTemplate(typeof(System.Windows.Controls.Primitives.DatePickerTextBox))
        {
            VisualTree = casing
        }));
        // Keyed by type in the picker's own resources, so the style applies implicitly only to the
        // text box inside this picker.
        picker.Resources.Add(typeof(System.Windows.Controls.Primitives.DatePickerTextBox), box);
        // The inner text box exists only once the picker's template is built, so the hint is
        // attached on Loaded.
        picker.Loaded += (_, __) =>
        {
            if (FindChild<System.Windows.Controls.Primitives.DatePickerTextBox>(picker) is { } inner)
            {
                // The template is applied first so its named watermark part can be found.
                inner.ApplyTemplate();
                if (inner.Template?.FindName("PART_Watermark", inner) is ContentControl watermark)
                    watermark.Content = Loc.Get("Demo_DateHint");
            }
        };
        picker.ToolTip = Loc.Get("Demo_DateHint");
    }

    /// <summary>
    /// Searches depth-first in child order and returns the first descendant of type T, or null if
    /// there is none. The parent itself is never tested.
    /// </summary>
    private static T? FindChild<T>(DependencyObject parent) where T : DependencyObject
    {
        for (var i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
            if (child is T match)
                return match;
            if (FindChild<T>(child) is { } deeper)
                return deeper;
        }
        return null;
    }

    /// <summary>
    /// Each input caps typing at 120 characters; validation narrows names further.
    /// </summary>
    private static TextBox Field() => new()
    {
        Height = 28,
        VerticalContentAlignment = VerticalAlignment.Center,
        MaxLength = 120
    };

    /// A read-only field that selects its text on focus, so it can be copied.
    private static TextBox Value(string text, bool readOnly = true)
    {
        // A monospaced font with a fallback, laid out left-to-right, keeps logins and passwords
        // easy to read and copy.
        var box = new TextBox
        {
            Text = text,
            IsReadOnly = readOnly,
            Height = 28,
            FlowDirection = FlowDirection.LeftToRight,
            VerticalContentAlignment = VerticalAlignment.Center,
            FontFamily = new System.Windows.Media.FontFamily("Cascadia Mono, Consolas")
        };
        // Selecting everything on focus lets a single copy take the whole value.
        box.GotKeyboardFocus += (_, __) => box.SelectAll();
        return box;
    }

    private static bool LooksLikeEmail(string text)
    {
        var value = text.Trim();
        var at    = value.IndexOf('@');
        return value.Length is >= 5 and <= 254 && at > 0 && at == value.LastIndexOf('@')
            && value.IndexOf('.', at) > at + 1 && !value.EndsWith('.') && !value.Contains(' ');
    }
}
