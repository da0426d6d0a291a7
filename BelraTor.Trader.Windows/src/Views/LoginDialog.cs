/*
 * Builds and shows the modal sign-in window, which offers listed servers, a custom WebSocket
 * address, a login number and a password, plus one-click buttons for recently used accounts.
 * ShowAsync merges the configured servers with those of saved accounts. It uses BindAccountFields
 * so that any change of server, address or login reloads a vault-stored password and updates the
 * demo or live badge. On sign-in it checks the input, and for a typed address it falls back to
 * ResolveManualServer. The outcome is a LoginForm, or null when the window is closed without
 * signing in or no owner window exists. Current holds the window only while ShowDialog blocks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;

namespace BelraTor.Trader.Windows.Views;

public static class LoginDialog {
  /// <summary>
  /// Set just before ShowDialog and cleared once it returns, so it is non-null only while the
  /// dialog is open.
  /// </summary>
  public static Window? Current { get; private set; }
  /// <summary>
  /// Counts the dialogs actually shown; an early return for a missing owner does not count.
  /// </summary>
  public static int Shown { get; private set; }
  public const int SavedShown = 6;

  /// <summary>
  /// Candidates are profiles whose Url equals the typed text exactly, and directory profiles are
  /// preferred over the rest. Two or more remaining candidates make the address ambiguous, so null
  /// is returned and the caller asks the user to choose a server identity.
  /// </summary>
  internal static ServerProfile? ResolveManualServer(IReadOnlyList<ServerProfile> servers, string url, Uri address) {
    List<ServerProfile> exact = servers.Where(s => s.Url == url).ToList();
    List<ServerProfile> fromDirectory = exact.Where(s => s.FromDirectory).ToList();
    List<ServerProfile> matches = fromDirectory.Count > 0 ? fromDirectory : exact;
    if (matches.Count > 1)
      return null;
    return matches.FirstOrDefault() ?? new ServerProfile(address.Host + ":" + address.Port + (address.AbsolutePath == "/" ? string.Empty
      : address.AbsolutePath), url, IsDemoServer: false);
  }

  // Changing the server, the address or the login reloads the password saved for that server and number, and reports whether
  // the server is a demonstration one, when that is known.
  internal static void BindAccountFields(AppSettings settings, ComboBox servers, TextBox address, TextBox login, PasswordBox password,
      Func<ServerProfile?> selected, Func<string, long, string> load, Action<bool?> showKind) {
    // Clears first, so a password typed or loaded for the previous server or login never lingers
    // when nothing is saved for the new pair.
    void reloadPassword() {
      password.Clear();
      ServerProfile? server = selected();
      long number = 0;
      // Passwords live in a vault per server and number, so the same number on two servers never gives up the wrong password.
      SavedAccount? account = server != null && long.TryParse(Fixed.AsciiNumber(login.Text), NumberStyles.None, CultureInfo.InvariantCulture, out number) && number > 0
        ? settings.SavedCredentialOwner(server, number) : null;
      // A password is loaded only for accounts marked StayConnected, and an empty result leaves
      // the box empty.
      if (account?.StayConnected == true) {
        string saved = load(account.ServerName, account.Login);
        if (!string.IsNullOrEmpty(saved))
          password.Password = saved;
      }
      // An environment recorded on the account as "DEMO" or "LIVE" wins. Failing that, a directory
      // server's own flag is used. Otherwise the kind is unknown, which is null.
      bool? isDemo = account?.Environment == "DEMO" || account?.Environment == "LIVE" ? account.IsDemo
        : server?.FromDirectory == true ? (bool?)server.IsDemoServer : null;
      showKind(isDemo);
    }
    // The same handler serves all three fields, and the direct call below fills in the password
    // and badge for the preset values before any edit.
    servers.SelectionChanged += (s, e) => reloadPassword();
    login.TextChanged += (s, e) => reloadPassword();
    address.TextChanged += (s, e) => reloadPassword();
    reloadPassword();
  }

  /// <summary>Asks for a login. <paramref name="presetServer" /> and <paramref name="presetLogin" /> preselect a server and fill in
  /// the login number.</summary>
  public static async System.Threading.Tasks.Task<LoginForm?> ShowAsync(AppSettings settings,
      string error, ServerProfile? presetServer = null, long? presetLogin = null) {
    // Without an owner window nothing is shown and null is returned.
    if (AppHost.Owner == null)
      return null;
    // The rest of the method runs as a continuation, so the caller gets control back before the
    // window is built and the modal loop blocks.
    await System.Threading.Tasks.Task.Yield();
    // A copy, so that servers added for display here do not change settings.Servers.
    var servers = settings.Servers.ToList();
    // The most recently used accounts come first; an account's server is added unless a listed one
    // matches it on Url, ServerId and BrokerId together.
    foreach (var account in settings.Accounts.OrderByDescending(a => a.LastUsedUtc))
      if (!servers.Any(s => s.Url == account.ServerUrl && s.ServerId == account.ServerId && s.BrokerId == account.BrokerId))
        servers.Add(account.Server);
    // A preset server that is not on offer yet goes first, so that it can be preselected.
    if (presetServer != null && !servers.Any(s => s.Url == presetServer.Url && s.BrokerId == presetServer.BrokerId
        && s.ServerId == presetServer.ServerId))
      servers.Insert(0, presetServer);
    // The custom entry sits at index servers.Count, so choosing it makes Selected return null and
    // switches to the typed address.
    var serverBox = new ComboBox { ItemsSource = servers.Select(s => s.Name).Append(Loc.Get("CustomServer")).ToList() };
    // A FindIndex miss of -1 is raised to 0, the first server; with no servers at all, index 0 is
    // the custom entry.
    serverBox.SelectedIndex = Math.Max(0, presetServer != null ? servers.FindIndex(s => presetServer != null && s.Url == presetServer.Url && s.BrokerId == presetServer.BrokerId
        && s.ServerId == presetServer.ServerId) : servers.FindIndex(s => s.Name == settings.LastServer));
    var urlBox = Dialogs.NumberBox("wss://");
    urlBox.HorizontalContentAlignment = HorizontalAlignment.Left;
    // A preset login wins. The last used login is filled in only when no server is preset either.
    var loginBox = Dialogs.NumberBox(presetLogin is > 0 ? presetLogin.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)
        : presetServer == null && settings.LastLogin > 0 ? settings.LastLogin.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty);
    loginBox.HorizontalContentAlignment = HorizontalAlignment.Left;
    var passwordBox = new PasswordBox();
    // Hidden when the password vault is unsupported, and in that case its tick is ignored on
    // sign-in.
    var remember = new CheckBox { Content = Loc.Get("StayConnected"), IsChecked = true, Visibility = PasswordVault.IsSupported
      ? Visibility.Visible : Visibility.Collapsed, Margin = new Thickness(0, 10, 0, 0) };
    var note = Dialogs.Label(Loc.Get("StayConnectedNote"), "FaintBrush", 12);
    note.Margin = new Thickness(24, 2, 0, 0);
    note.Visibility = remember.Visibility;
    var badgeText = new TextBlock { FontWeight = FontWeights.SemiBold };
    badgeText.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
    var badge = new Border { CornerRadius = new CornerRadius(3), Padding = new Thickness(8, 3, 8, 3),
        HorizontalAlignment = HorizontalAlignment.Left, Child = badgeText };
    var errorText = Dialogs.Label(error ?? string.Empty, "DownBrush", 12);
    var ok = Dialogs.Button(Loc.Get("SignIn"), true, true);
    var cancel = Dialogs.Button(Loc.Get("Cancel"), false, false, true);
    var form = Dialogs.Form((Loc.Get("Server"), serverBox), (Loc.Get("CustomServer"), urlBox), (Loc.Get("Login"), loginBox), (Loc.Get("Password"), passwordBox));
    ServerProfile? Selected() => serverBox.SelectedIndex >= 0 && serverBox.SelectedIndex < servers.Count ? servers[serverBox.SelectedIndex] : null;
    // The custom address row shows only while no listed server is chosen, and the badge names the kind of server being typed
    // into, plain while that is unknown.
    BindAccountFields(settings, serverBox, urlBox, loginBox, passwordBox, Selected, (name, number) => PasswordVault.Load(name, number, "passwords.dat"), demo => {
      form.Children[1].Visibility = Selected() == null ? Visibility.Visible : Visibility.Collapsed;
      badgeText.Text = Loc.Get(demo == null ? "UnknownState" : demo.Value ? "DemoServer" : "LiveServer");
      badge.SetResourceReference(Border.BackgroundProperty, demo == null ? "PanelBrush" : demo.Value ? "DemoBadgeBrush" : "LiveBadgeBrush");
    });
    var logo = Dialogs.BrandLogo(40);
    logo.Margin = new Thickness(0, 0, 0, 8);
    var brand = new StackPanel { Margin = new Thickness(0, 0, 0, 14), Children = { logo, Dialogs.Label(Loc.Get("LoginTitle"), "MutedBrush", 12) } };
    // Captured by the click handlers; window is assigned before the dialog is shown, so no click
    // can see it null.
    LoginForm? result = null;
    Window? window = null;
    // One button per recently used account; choosing one signs in with it straight away.
    var accounts = new StackPanel { Margin = new Thickness(0, 0, 0, 12) };
    // At most SavedShown accounts, newest first.
    var recent = settings.Accounts
      .OrderByDescending(a => a.LastUsedUtc).Take(SavedShown).ToList();
    if (recent.Count > 0) {
      var label = Dialogs.Label(Loc.Get("SavedAccounts"), "TextBrush", 13);
      label.FontWeight = FontWeights.SemiBold;
      label.Margin = new Thickness(0, 0, 0, 6);
      accounts.Children.Add(label);
      foreach (var account in recent) {
        var button = SavedAccountButton(account);
        button.Click += (s, e) => {
          // Signs in with the account's stored server and login, an empty password and a final
          // flag of true, where the manual path passes false.
          result = new LoginForm(account.Server, account.Login, string.Empty, account.StayConnected, true);
          // Setting DialogResult closes the modal window and lets ShowDialog return.
          window!.DialogResult = true;
        };
        accounts.Children.Add(button);
      }
      var manual = Dialogs.Label(Loc.Get("OrAnotherAccount"), "MutedBrush", 12);
      manual.Margin = new Thickness(0, 10, 0, 0);
      accounts.Children.Add(manual);
    }
    var content = new StackPanel {
      Children = { brand, accounts, form, badge, remember, note, errorText,
        Dialogs.Buttons(ok, cancel) }
    };
    window = Dialogs.Make(Loc.Get("LoginTitle"), content, 480);
    ok.Click += (s, e) => {
      // A bad login number leaves the dialog open with an error, and nothing is saved.
      if (!long.TryParse(Fixed.AsciiNumber(loginBox.Text ?? string.Empty), NumberStyles.None, CultureInfo.InvariantCulture, out long number) || number <= 0) {
        errorText.Text = Loc.Get("Login_invalid_credentials");
        return;
      }
      ServerProfile server;
      if (Selected() is { } selected) {
        server = selected;
      } else {
        string url = (urlBox.Text ?? string.Empty).Trim();
        // Only absolute ws or wss addresses get past this point; anything else is reported as a
        // bad address.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var address) || (address.Scheme != "ws" && address.Scheme != "wss")) {
          errorText.Text = Loc.Get("Login_bad_address");
          return;
        }
        // A second check through ServerProfile.IsAllowedUrl, reported as insecure.
        if (!ServerProfile.IsAllowedUrl(url)) {
          errorText.Text = Loc.Get("Login_insecure");
          return;
        }
        var manual = ResolveManualServer(servers, url, address);
        if (manual == null) {
          errorText.Text = Loc.Get("Login_choose_server_identity");
          return;
        }
        server = manual;
        // A newly resolved profile is kept in settings only when no stored server already has that
        // exact Url.
        if (!settings.Servers.Any(s => s.Url == url))
          settings.Servers.Add(server);
      }
      // Staying connected counts only while the checkbox is visible, that is, when the vault is
      // supported.
      result = new LoginForm(server, number, passwordBox.Password, remember.IsChecked == true && remember.Visibility == Visibility.Visible, false);
      window.DialogResult = true;
    };
    // Focus goes to the login box when it is empty, otherwise to the password.
    window.Loaded += (s, e) => (string.IsNullOrEmpty(loginBox.Text) ? (UIElement)loginBox : passwordBox).Focus();
    Current = window;
    Shown++;
    // Blocks until the window closes; result stays null unless a button set it.
    window.ShowDialog();
    Current = null;
    return result;
  }

  // One saved account as a single button: the login and name, the broker and server, and a badge for its kind.
  public static Button SavedAccountButton(SavedAccount account) {
    // Shows the login followed by the name, or the login alone when the name is empty.
    var header = Dialogs.Label(account.Name.Length > 0 ? $"{account.Login}  ·  {account.Name}" : account.Login.ToString(
      System.Globalization.CultureInfo.InvariantCulture), "TextBrush", 13);
    header.FontWeight = FontWeights.SemiBold;
    // The broker name and a separator come first only when a broker name is present.
    var details = Dialogs.Label((account.BrokerName is { Length: > 0 } broker ? broker + "  ·  " : string.Empty) + account.ServerName,
      "MutedBrush", 12);
    var kind = new TextBlock { Text = Loc.Get(account.IsDemo ? "DemoShort" : "LiveShort"), FontWeight = FontWeights.SemiBold, FontSize = 12 };
    kind.SetResourceReference(TextBlock.ForegroundProperty, "LiveBadgeTextBrush");
    var badge = new Border { CornerRadius = new CornerRadius(3), Padding = new Thickness(7, 1, 7, 1), VerticalAlignment = VerticalAlignment.Center,
      Child = kind };
    badge.SetResourceReference(Border.BackgroundProperty, account.IsDemo ? "DemoBadgeBrush" : "LiveBadgeBrush");
    var grid = new Grid();
    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
    // The account's logo, when one is available.
    var mark = AppHost.LogoImage(AppHost.Logos.Load(account.LogoSha256), 64);
    // Without a logo the first, auto-sized column stays empty and takes no width.
    if (mark != null)
      grid.Children.Add(new Image { Source = mark, Width = 28, Height = 28, Margin = new Thickness(0, 0, 10, 0), VerticalAlignment = VerticalAlignment.Center });
    var stack = new StackPanel { Children = { header, details } };
    Grid.SetColumn(stack, 1);
    Grid.SetColumn(badge, 2);
    grid.Children.Add(stack);
    grid.Children.Add(badge);
    var button = new Button { Content = grid, HorizontalContentAlignment = HorizontalAlignment.Stretch,
      Padding = new Thickness(10, 6, 10, 6), Margin = new Thickness(0, 0, 0, 4), Height = double.NaN, MinHeight = 44 };
    button.SetResourceReference(FrameworkElement.StyleProperty, "ToolButton");
    // The screen-reader name and the tooltip use the same text, built from the login and the
    // server name.
    AutomationProperties.SetName(button, Loc.Format("SignInSavedTip", account.Login, account.ServerName));
    button.ToolTip = Loc.Format("SignInSavedTip", account.Login, account.ServerName);
    return button;
  }
}
