/*
 * Builds and runs a modal three-page wizard, assembled entirely in code, for adding a trading
 * account: search a broker directory, pick one of the chosen broker's servers, then enter a
 * numeric login and password. Keystrokes in the search box restart a 300 ms timer, and each search
 * cancels the one before it through a shared CancellationTokenSource; every result row carries its
 * Broker in the item's Tag. Picking a broker fetches its full record, fills the profile and server
 * radio list, and the chosen server passes through closure variables to the sign-in handler.
 * ShowAsync returns true only after a successful sign-in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Views;

/// <summary>Three pages, two questions: "which broker" and "what login". Pages 1 and 2 are the broker directory;
/// page 3 is the credentials form.</summary>
public static class AddAccountDialog
{
    /// <summary>
    /// Index of the visible page (0 to 2), written only by ShowPage; Current is cleared when the
    /// window closes, but Page keeps its last value.
    /// </summary>
    public static int Page { get; private set; }
    public static Window? Current { get; private set; }

    /// <summary>
    /// Returns false without showing anything when there is no owner window or no directory.
    /// Otherwise it blocks in ShowDialog until the window closes and reports whether sign-in
    /// succeeded.
    /// </summary>
    public static async Task<bool> ShowAsync(MainViewModel main)
    {
        // The pattern binds a non-null local, so the handlers below can use the directory without
        // rechecking it.
        if (AppHost.Owner == null || AppHost.Directory is not {} directory) return false;

        // The caller's click is still dispatching when we're called; yielding lets that handler finish before the
        // dialog below starts its own modal loop.
        await Task.Yield();

        // State shared by the handlers: broker is set by Next on page 1, server by a radio button
        // on page 2, and signedIn and closed by sign-in and Closed.
        Broker? broker = null;
        ServerProfile? server = null;
        bool signedIn = false;
        bool closed = false;

        var search = new TextBox { Height = 30, VerticalContentAlignment = VerticalAlignment.Center, Padding = new Thickness(8, 0, 8, 0) };
        var results = new ListBox { Height = 300, BorderThickness = new Thickness(1), Margin = new Thickness(0, 10, 0, 0) };
        results.SetResourceReference(Control.BackgroundProperty, "InputBrush");
        results.SetResourceReference(Control.BorderBrushProperty, "LineBrush");
        var searchState = Dialogs.Label(string.Empty, "MutedBrush", 12);
        searchState.Margin = new Thickness(0, 8, 0, 0);

        var mockBanner = Dialogs.Label(Loc.Get("DirectoryMock"), "WarnBrush", 12);
        mockBanner.Margin = new Thickness(0, 0, 0, 8);
        mockBanner.Visibility = AppHost.DirectoryIsMock ? Visibility.Visible : Visibility.Collapsed;

        var manual1 = new Button { Content = Loc.Get("ManualServer"), Padding = new Thickness(0), Margin = new Thickness(0, 10, 0, 0), HorizontalAlignment = HorizontalAlignment.Left, Cursor = Cursors.Hand };
        manual1.SetResourceReference(FrameworkElement.StyleProperty, "ToolButton");
        manual1.Padding = new Thickness(10, 0, 10, 0);
        manual1.Height = 26;

        var next1 = Dialogs.Button(Loc.Get("Next"), primary: true, isDefault: true);
        // Stays disabled until a result row is selected (see the SelectionChanged handler).
        next1.IsEnabled = false;
        var cancel1 = Dialogs.Button(Loc.Get("Cancel"), false, isCancel: true);

        var page1 = new StackPanel
        {
            Children =
            {
                mockBanner,
                Dialogs.Label(Loc.Get("SearchBroker"), "TextBrush", 13),
                search,
                results,
                searchState,
                manual1,
                Dialogs.Buttons(next1, cancel1),
            },
        };

        // Page 2 — the broker's profile, and which of its servers to connect to. The servers are grouped by
        // purpose: demo accounts for practising, live accounts for trading real money.
        var info = new StackPanel();
        var servers = new StackPanel { Margin = new Thickness(0, 6, 0, 0) };
        var next2 = Dialogs.Button(Loc.Get("Next"), primary: true, isDefault: true);
        next2.IsEnabled = false;
        var back1 = Dialogs.Button(Loc.Get("Back"), false, isDefault: false);

        var page2 = new StackPanel
        {
            Visibility = Visibility.Collapsed,
            Children =
            {
                Section(Loc.Get("BrokerInfo")),
                info,
                Section(Loc.Get("ServersTitle")),
                // Cap the height so a long server list doesn't push the buttons off the window.
                new ScrollViewer { Content = servers, MaxHeight = 190, VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
                Dialogs.Buttons(next2, back1),
            },
        };

        // Page 3 — credentials.
        var chosen = Dialogs.Label(string.Empty, "TextBrush", 13);
        chosen.FontWeight = FontWeights.SemiBold;
        var login = Dialogs.NumberBox(string.Empty);
        var password = new PasswordBox();
        var remember = new CheckBox
        {
            Content = Loc.Get("StayConnected"),
            IsChecked = true,
            Margin = new Thickness(0, 10, 0, 0),
            Visibility = PasswordVault.IsSupported ? Visibility.Visible : Visibility.Collapsed,
        };
        var rememberNote = Dialogs.Label(Loc.Get("StayConnectedNote"), "FaintBrush", 12);
        rememberNote.Margin = new Thickness(24, 2, 0, 0);
        // Mirrors the checkbox, so both are hidden together when the vault is unsupported.
        rememberNote.Visibility = remember.Visibility;
        var error = Dialogs.Label(string.Empty, "DownBrush", 12);
        error.Margin = new Thickness(0, 8, 0, 0);
        var signIn = Dialogs.Button(Loc.Get("SignInButton"), primary: true, isDefault: true);
        var back2 = Dialogs.Button(Loc.Get("Back"), false, isDefault: false);

        var page3 = new StackPanel
        {
            Visibility = Visibility.Collapsed,
            Children =
            {
                chosen,
                Dialogs.Form((Loc.Get("Login"), login), (Loc.Get("Password"), password)),
                remember,
                rememberNote,
                error,
                Dialogs.Buttons(signIn, back2),
            },
        };

        var stack = new Grid { Children = { page1, page2, page3 } };
        stack.SetResourceReference(Panel.BackgroundProperty, "ChromeBrush");

        var window = Dialogs.Make(Loc.Get("AddAccountTitle"), stack, width: 560);
        window.SizeToContent = SizeToContent.Manual; // pages differ in height; an automatic resize would jump around
        window.Height = 640;
        Current = window;

        // Token of the newest search; each RunSearch replaces it, so only the latest search may
        // write to the list.
        CancellationTokenSource? running = null;
        // Debounce timer, restarted on every keystroke and started again by nothing else.
        var pause = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };

        // Besides switching visibility, moves IsDefault so Enter presses the current page's
        // primary button; for example, ShowPage(2) shows page 3, makes Sign in the default and
        // focuses the login box.
        void ShowPage(int page)
        {
            Page = page;
            page1.Visibility = page == 0 ? Visibility.Visible : Visibility.Collapsed;
            page2.Visibility = page == 1 ? Visibility.Visible : Visibility.Collapsed;
            page3.Visibility = page == 2 ? Visibility.Visible : Visibility.Collapsed;
            (page == 0 ? next1 : page == 1 ? next2 : signIn).IsDefault = true;
            if (page == 0) search.Focus();
            else if (page == 2) login.Focus();
        }

        async Task RunSearch()
        {
            // Stopping the timer keeps a pending tick from starting a duplicate search right after
            // this one.
            pause.Stop();
            running?.Cancel();
            // The local copy survives when a later search replaces running. If the user types
            // again mid-search, the older `mine` is cancelled and its late results are dropped.
            var mine = running = new CancellationTokenSource();
            searchState.Text = Loc.Get("Searching");
            try
            {
                var found = await directory.SearchAsync(search.Text, mine.Token);
                // Results that arrive after this search was superseded or the window closed are
                // discarded instead of overwriting newer ones.
                if (mine.IsCancellationRequested) return;
                results.Items.Clear();
                foreach (var broker in found)
                    results.Items.Add(new ListBoxItem { Content = ResultRow(broker), Tag = broker, Padding = new Thickness(8, 6, 8, 6) });
                searchState.Text = found.Count == 0 ? Loc.Get("NoBrokers") : string.Empty;
            }
            catch (DirectoryException failure)
            {
                if (mine.IsCancellationRequested) return;
                results.Items.Clear();
                // The message key is built from the failure code, so each code needs a matching
                // "Dir_" entry. The red colour stays until the next keystroke resets it.
                searchState.Text = Loc.Get("Dir_" + failure.Code);
                searchState.SetResourceReference(TextBlock.ForegroundProperty, "DownBrush");
            }
        }

        pause.Tick += async (_, _) => await RunSearch();
        search.TextChanged += (_, _) =>
        {
            searchState.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
            // Stop then Start restarts the full interval. Typing "abc" quickly gives one search
            // 300 ms after the "c", not three.
            pause.Stop(); pause.Start();
        };
        results.SelectionChanged += (_, _) => next1.IsEnabled = results.SelectedItem is ListBoxItem;
        // A double-click on a row acts like Next, but only when a row is selected.
        results.MouseDoubleClick += (_, _) => { if (next1.IsEnabled) next1.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); };

        next1.Click += async (_, _) =>
        {
            // The list item holds a search result; the full broker record, with servers and
            // profile, is fetched by its Id.
            if (results.SelectedItem is not ListBoxItem { Tag: Broker chosen }) return;
            // Disabled during the fetch so repeated clicks don't start parallel fetches.
            next1.IsEnabled = false;
            try { broker = await directory.GetAsync(chosen.Id); }
            catch (DirectoryException failure)
            {
                searchState.Text = Loc.Get("Dir_" + failure.Code);
                searchState.SetResourceReference(TextBlock.ForegroundProperty, "DownBrush");
                next1.IsEnabled = true;
                return;
            }
            next1.IsEnabled = true;
            FillBroker(info, broker);
            // Clears any server from a previously viewed broker, so page 2's Next stays off until
            // one of this broker's servers is checked.
            server = null;
            next2.IsEnabled = false;
            FillServers(servers, broker, chosenServer => { server = chosenServer; next2.IsEnabled = true; });
            ShowPage(1);
        };
        manual1.Click += (_, _) =>
        {
            // Setting DialogResult closes this window, so ShowAsync returns false. The manual
            // sign-in dialog is started without being awaited.
            window.DialogResult = false;
            _ = main.SignInWithDialogAsync(null, null, null);
        };
        back1.Click += (_, _) => ShowPage(0);

        next2.Click += (_, _) =>
        {
            if (broker == null || server == null) return;
            chosen.Text = $"{broker.DisplayName}  ·  {server.Name}  ·  {Loc.Get(server.IsDemoServer ? "DemoServers" : "LiveServers")}";
            error.Text = string.Empty;
            ShowPage(2);
        };
        back2.Click += (_, _) => ShowPage(1);

        signIn.Click += async (_, _) =>
        {
            if (server == null) return;
            // Trim removes outer spaces, then NumberStyles.None accepts digits only. "12345"
            // parses; "-5", "1,000" and "+7" fail, and 0 is rejected by the range check.
            if (!long.TryParse(login.Text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var number) || number <= 0 || password.Password.Length == 0)
            {
                error.Text = Loc.Get("Invalid_Login");
                return;
            }
            // Disabled while signing in so a second click cannot start a parallel attempt.
            signIn.IsEnabled = false;
            error.Text = Loc.Get("Connecting");
            var result = await main.SignInAsync(server, number, password.Password, null, false);
            signIn.IsEnabled = true;
            // A null result means success; any string is an error code shown below the form.
            if (result == null)
            {
                // Only on success — a saved wrong password recorded here would spend lockout attempts every restart.
                main.RememberCredentials(server, number, remember.IsChecked == true ? password.Password : null, remember.IsChecked == true);
                main.Settings.Save();
                signedIn = true;
                // The user may close the window while sign-in is awaited; DialogResult may only be
                // set while the modal window is still open.
                if (!closed) window.DialogResult = true;
            }
            else error.Text = result == "server_mismatch"
                ? Loc.Format("Login_server_mismatch_named", AppHost.Session.ServerNameReported, server.Name)
                : Loc.LoginError(result);
        };

        // Page 1 opens with a search for the still-empty text, so the list is populated before the
        // user types.
        window.Loaded += async (_, _) => { ShowPage(0); await RunSearch(); };
        // Stopping the timer and cancelling the search keeps late results from touching the closed
        // window.
        window.Closed += (_, _) => { closed = true; pause.Stop(); running?.Cancel(); Current = null; };
        window.ShowDialog();
        return signedIn;
    }

    static TextBlock Section(string text)
    {
        var label = Dialogs.Label(text, "TextBrush", 13);
        label.FontWeight = FontWeights.SemiBold;
        label.Margin = new Thickness(0, 4, 0, 6);
        return label;
    }

    /// <summary>Fetches the broker's logo and paints it over the lettering once it arrives; the lettering stays
    /// when there is no acceptable logo.</summary>
    static async Task ShowLogoAsync(Border badge, Broker broker)
    {
        var directory = AppHost.Directory;
        // Only a hash that passes ValidSha leads to a fetch; otherwise the initials badge stays.
        if (directory == null || !BrokerLogos.ValidSha(broker.LogoSha256)) return;
        var bytes = await AppHost.Logos.GetAsync(directory, broker);
        // A null image from LogoImage also leaves the initials in place.
        if (AppHost.LogoImage(bytes, 96) is not {} logo) return;
        badge.Child = new Image { Source = logo, Stretch = Stretch.Uniform };
        // The transparent background hides the accent square behind a logo that doesn't fill the
        // badge.
        badge.Background = Brushes.Transparent;
        badge.ClipToBounds = true;
    }

    /// <summary>One row of the results: the broker's initials (replaced by its logo once fetched), its short name,
    /// company name, and whether it's regulated.</summary>
    static UIElement ResultRow(Broker broker)
    {
        // Keeps the first two letters or digits, uppercased. "fx-One" gives "FX", and a name with
        // neither gives an empty badge.
        var initials = new string(broker.DisplayName.Where(char.IsLetterOrDigit).Take(2).ToArray()).ToUpperInvariant();
        var badgeText = new TextBlock
        {
            Text = initials, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
            FontWeight = FontWeights.SemiBold, Foreground = Brushes.White,
        };
        var badge = new Border { Width = 34, Height = 34, CornerRadius = new CornerRadius(8), Margin = new Thickness(0, 0, 10, 0), Child = badgeText };
        badge.SetResourceReference(Border.BackgroundProperty, "AccentBrush");
        // Not awaited: the row is returned at once and the logo replaces the initials later, if it
        // arrives.
        _ = ShowLogoAsync(badge, broker);
        var name = Dialogs.Label(broker.DisplayName, "TextBrush", 13.5);
        name.FontWeight = FontWeights.SemiBold;
        var legal = Dialogs.Label(broker.LegalName, "MutedBrush", 12);
        legal.FlowDirection = FlowDirection.LeftToRight;
        legal.HorizontalAlignment = HorizontalAlignment.Left;
        // Unregulated brokers get an empty label, so column 2 shows nothing.
        var status = Dialogs.Label(broker.Regulated ? Loc.Get("Regulated") : string.Empty, "UpBrush", 12);
        status.HorizontalAlignment = HorizontalAlignment.Right;
        var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Children = { name, legal } };
        Grid.SetColumn(text, 1);
        Grid.SetColumn(status, 2);
        // Badge and status take their natural widths; the name column takes the rest of the row.
        var grid = new Grid { ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = GridLength.Auto } } };
        grid.Children.Add(badge); grid.Children.Add(text); grid.Children.Add(status);
        return grid;
    }

    static void FillBroker(StackPanel info, Broker broker)
    {
        // Empty regulator or licence fields show an em dash. The row is added further down only
        // for regulated brokers.
        var status = ValueText(Loc.Format("RegulatedBy", broker.Regulator.Length == 0 ? "—" : broker.Regulator, broker.LicenseNumber.Length == 0 ? "—" : broker.LicenseNumber));
        status.SetResourceReference(TextBlock.ForegroundProperty, "UpBrush");
        status.FontWeight = FontWeights.SemiBold;
        // Centred beside the logo when there is one.
        var name = Dialogs.Label(broker.DisplayName, "TextBrush", 16);
        name.FontWeight = FontWeights.SemiBold;
        name.Margin = new Thickness(0, 0, 0, 8);
        // Clears the previous broker's profile when the user goes back and picks another.
        info.Children.Clear();
        // Logos.Load is called directly by hash rather than awaited like the results-row fetch.
        // The logo is shown at 48×48 with the name centred beside it.
        if (AppHost.LogoImage(AppHost.Logos.Load(broker.LogoSha256), 192) is {} logo)
        {
            name.VerticalAlignment = VerticalAlignment.Center;
            name.Margin = new Thickness(10, 0, 0, 0);
            info.Children.Add(new StackPanel
            {
                Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8),
                Children = { new Image { Source = logo, Width = 48, Height = 48, Stretch = Stretch.Uniform }, name },
            });
        }
        else info.Children.Add(name);
        var rows = new List<(string, UIElement)>
        {
            (Loc.Get("LegalName"), ValueText(broker.LegalName, ltr: true)),
            (Loc.Get("RegistrationNumber"), ValueText(broker.RegistrationNumber, ltr: true)),
            (Loc.Get("Address"), ValueText(broker.Address, ltr: true)),
        };
        // Countries come as ISO codes; people read names, localized where the OS knows them.
        rows.Add((Loc.Get("Country"), ValueText(CountryName(broker.Country))));
        if (broker.Regulated) rows.Add((Loc.Get("RegulationStatus"), status));
        rows.Add((Loc.Get("Website"), ValueText(broker.Website, ltr: true)));
        rows.Add((Loc.Get("EmailAddress"), ValueText(broker.Email, ltr: true)));
        rows.Add((Loc.Get("ComplaintsEmail"), ValueText(broker.ComplaintsEmail, ltr: true)));
        rows.Add((Loc.Get("Phone"), ValueText(broker.Phone, ltr: true)));
        // The list is spread into Form's tuple arguments in the order the rows were added.
        info.Children.Add(Dialogs.Form([.. rows]));
    }

    static string CountryName(string code)
    {
        // Anything other than a two-letter code is shown as given. "DE" becomes the region's
        // display name followed by "(DE)", and a two-letter code RegionInfo rejects falls back to
        // the raw code.
        if (code.Length != 2) return code;
        try { return $"{new RegionInfo(code).DisplayName} ({code})"; }
        catch (ArgumentException) { return code; }
    }

    static void FillServers(StackPanel panel, Broker broker, Action<ServerProfile> chosen)
    {
        // Emptied first, so the radios never mix servers from two brokers.
        panel.Children.Clear();
        // Live servers are listed before demo ones; a group with no servers gets no heading.
        foreach (var (headingKey, list) in new[]
        {
            ("LiveServers", broker.Servers.Where(s => !s.IsDemo).ToList()),
            ("DemoServers", broker.Servers.Where(s => s.IsDemo).ToList()),
        })
        {
            if (list.Count == 0) continue;
            var heading = Dialogs.Label(Loc.Get(headingKey), headingKey == "LiveServers" ? "UpBrush" : "InfoBrush", 12);
            heading.FontWeight = FontWeights.SemiBold;
            heading.Margin = new Thickness(0, 6, 0, 2);
            panel.Children.Add(heading);
            foreach (var entry in list)
            {
                var url = Dialogs.Label(entry.Url, "FaintBrush", 12);
                url.FlowDirection = FlowDirection.LeftToRight;
                url.HorizontalAlignment = HorizontalAlignment.Left;
                var line = new StackPanel
                {
                    Children =
                    {
                        Dialogs.Label(entry.Name, "TextBrush", 13),
                        url,
                    },
                };
                // All radios share one group name, so checking a server in one group unchecks any
                // in the other.
                var option = new RadioButton { Content = line, GroupName = "server", Margin = new Thickness(6, 3, 0, 3) };
                // The profile is built once per entry, and the Checked handler hands that same
                // instance to the callback.
                var profile = entry.Profile(broker);
                option.Checked += (_, _) => chosen(profile);
                panel.Children.Add(option);
            }
        }
    }

    // Left-to-right text (URLs, codes, e-mail) must not be squeezed from the right edge of the dialog.
    internal static TextBlock ValueText(string text, bool ltr = false)
    {
        // Empty values show an em dash instead of a blank cell.
        var block = Dialogs.Label(text.Length == 0 ? "—" : text, "TextBrush", 12.5);
        if (ltr) { block.FlowDirection = FlowDirection.LeftToRight; block.HorizontalAlignment = HorizontalAlignment.Left; }
        return block;
    }
}
