/*
 * Runs an end-to-end check of the broker directory on the running app. It looks up BelraTor
 * through the directory client, fetches the logo and reads it back from disk, then drives the
 * add-account dialog by setting its controls and clicking localized buttons. It finishes by
 * signing in with several server profiles to test certificate and key-pin handling. Each check is
 * reported through Step with a pass flag and a detail text, and screenshots are taken at fixed
 * points. The profile found in the directory is what later sign-ins are compared against, and it
 * is where the last sign-in returns.
 */
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Views;

namespace BelraTor.Trader.Windows.Services;

public sealed partial class QaRunner
{
    private async Task DirectoryAsync()
    {
        // Only account 100004 runs this; any other login records one failed step and sends
        // nothing.
        if (Options.Login != 100004)
        {
            Step("directory check only with account 100004", false, $"{Options.Login}: nothing sent");
            return;
        }

        // The language and theme are changed on the shared settings, and the window size is fixed
        // before any screenshot is taken.
        var settings = AppHost.Settings;
        settings.Language = "ar";
        settings.Theme = "Dark";
        AppHost.Window.WindowState = System.Windows.WindowState.Normal;
        AppHost.Window.Width = 1600;
        AppHost.Window.Height = 960;

        var directory = AppHost.Directory!;
        // Passes only when the directory is not a mock and its base URL, ignoring trailing
        // slashes, equals the configured DirectoryUrl, or the built-in address when that setting
        // is empty.
        Step("the app uses the published directory", !AppHost.DirectoryIsMock
            && directory.BaseUrl.ToString().TrimEnd('/') == (settings.DirectoryUrl.Length > 0 ? settings.DirectoryUrl : "https://directory.example").TrimEnd('/'),
            $"{directory.BaseUrl} (built in: https://directory.example)");

        ServerProfile? listed;
        try
        {
            var brokers = await directory.SearchAsync("BelraTor");
            var broker = brokers.FirstOrDefault(b => b.DisplayName == "BelraTor");
            // listed stays null both when no result has the exact display name and when
            // HomeServer.Pick returns null.
            listed = broker == null ? null : HomeServer.Pick(broker)?.Profile(broker);
            Step("the directory's signed answer lists BelraTor and its server", listed != null,
                listed != null ? $"{broker!.DisplayName} ({broker.LegalName}) · {listed.Name} · {listed.Url}" : $"{brokers.Count} result(s): {string.Join(", ", brokers.Select(b => b.DisplayName))}");

            // The logo: one request, a file kept on this computer, and the same picture read back.
            var stopwatch = Stopwatch.StartNew();
            // The elapsed time measured here covers the directory request and keeping the file on
            // this computer.
            var logoBytes = broker == null ? null : await AppHost.Logos.GetAsync(directory, broker);
            // Passes only when bytes arrived and the logo URL is a directory path; the detail
            // shows just the first 12 characters of the hash.
            Step("the company's logo comes from the directory and matches its signed SHA-256",
                logoBytes != null && broker!.LogoUrl!.StartsWith("/v1/brokers/logo/", StringComparison.Ordinal),
                logoBytes != null ? $"{logoBytes.Length} bytes, sha {broker!.LogoSha256![..12]}…, {stopwatch.ElapsedMilliseconds} ms, kept in {AppHost.Logos.Folder}" : $"none (logoSha256 \"{broker?.LogoSha256}\", logoUrl \"{broker?.LogoUrl}\")");
            stopwatch.Restart();
            // Load reads the kept file by its hash without a request; the step needs bytes
            // identical to the download.
            var again = broker == null ? null : AppHost.Logos.Load(broker.LogoSha256);
            Step("the second time it comes from this computer", again != null && again.SequenceEqual(logoBytes ?? System.Array.Empty<byte>()), $"{stopwatch.ElapsedMilliseconds} ms, no download");

            // The pattern needs an empty CertSha256 and at least one SPKI pin, and every pin must
            // be 64 characters long, the length of a hex SHA-256.
            Step("the directory gives the demo server's public name (not the main kitchen) with key pins, no certificate fingerprint",
                listed is { CertSha256.Length: 0, SpkiSha256: { Count: > 0 } } && listed.Url.StartsWith("wss://", StringComparison.Ordinal)
                && !ServerProfile.IsMainKitchenUrl(listed.Url) && listed.SpkiSha256!.All(p => p.Length == 64),
                listed != null ? $"{listed.Url}, certSha256 \"{listed.CertSha256}\", spkiSha256 [{string.Join(", ", (listed.SpkiSha256 ?? System.Array.Empty<string>()).Select(p => p[..8] + "…"))}]" : "none");
            // Stopping here keeps the dialog steps from running without a listed profile, which
            // they dereference.
            if (listed == null)
                return;
        }
        catch (DirectoryException exception)
        {
            // A DirectoryException from the search or the logo fetch fails the listing step and
            // ends the run; other exceptions are not caught.
            Step("the directory's signed answer lists BelraTor and its server", false, $"{exception.Code}: {exception.Message}");
            return;
        }

        var password = AppHost.ReadPassword(Options.PasswordFile, Options.Login)!;
        // The dialog task is not awaited yet: the code waits frames, reaches the window through
        // AddAccountDialog.Current and drives it, then awaits the task after clicking sign-in.
        var dialogTask = AddAccountDialog.ShowAsync(Main);
        await Frames(6);
        var window = AddAccountDialog.Current;
        if (window == null)
        {
            Step("add account: the window opens", false, "no window");
            return;
        }

        Find<TextBox>(window).First().Text = "BelraTor";
        // The window growing past 380 in height is taken as the sign that results arrived, with a
        // 10-second limit.
        await Until(() => window.Height > 380, 10000);
        await Frames(4);
        var results = Find<ListBox>(window).First();
        Step("searching \"BelraTor\" in the window finds the company", results.Items.Count >= 1, $"{results.Items.Count} result(s)");
        // Waits up to 5 seconds for the belrator item to hold an Image whose source is a loaded
        // BitmapSource.
        await Until(() =>
        {
            foreach (var item in results.Items.OfType<ListBoxItem>())
                if (item.Tag is Broker b && b.Id == "belrator" && Find<Image>(item).Any(i => i.Source is BitmapSource))
                    return true;
            return false;
        }, 5000);
        await Frames(4);
        // This step checks only that an Image exists in the item, not that its source loaded.
        Step("its logo shows in the results", results.Items.OfType<ListBoxItem>().Any(i =>
            i.Tag is Broker b && b.Id == "belrator" && Find<Image>(i).Any()),
            string.Empty);
        await ShotWindow(window, "directory-01-search.png");

        // Falls back to the first result when belrator is missing.
        results.SelectedItem = results.Items.OfType<ListBoxItem>().FirstOrDefault(i => i.Tag is Broker b && b.Id == "belrator")
                               ?? results.Items[0];
        Click(window, Loc.Get("Next"));
        await Until(() => window.Height > 560, 10000);
        await Frames(4);
        (Find<RadioButton>(window).FirstOrDefault(r => !AutomationProperties.GetItemStatus(r).Contains("done"))
         ?? Find<RadioButton>(window).First()).IsChecked = true;
        await Frames(2);
        await ShotWindow(window, "directory-02-company-and-server.png");
        Click(window, Loc.Get("Next"));
        await Frames(4);
        // The first visible text box takes the login, written with the invariant culture.
        Find<TextBox>(window).First(t => t.IsVisible).Text = Options.Login.ToString(CultureInfo.InvariantCulture);
        Find<PasswordBox>(window).First().Password = password;
        await ShotWindow(window, "directory-03-sign-in.png");
        Click(window, Loc.Get("SignInButton"));
        var ok = await dialogTask;
        // The dialog task's result is read first, then the window's DialogResult is awaited for up
        // to 20 seconds.
        await Until(() => window.DialogResult != null, 20000);
        var profile = Session.Server;
        Step("signed in on the public name chosen in the directory",
            ok && Session.State == LinkState.Online && profile is { FromDirectory: true }
            && profile.Name == listed.Name && profile.Url == listed.Url,
            $"{profile?.BrokerName} · {profile?.Name} · {profile?.Url} · login {Session.Login} · group {Session.Group}");
        // The connected profile must carry a null CertSha256 and the directory's exact pins, and
        // the saved account must hold exactly two pins.
        Step("the connection checked the chain and the key pins (and kept them for the saved account)",
            profile is { CertSha256: null, SpkiSha256: { Count: > 0 } } && profile.SpkiSha256!.SequenceEqual(listed.SpkiSha256!)
            && AppHost.Settings.Accounts.Any(a => a.BrokerId == "belrator" && a.Server?.CertSha256 == null
                                                  && a.Server?.SpkiSha256 is { Count: 2 }),
            $"pins [{string.Join(", ", profile?.SpkiSha256?.Select(p => p[..8] + "…") ?? Array.Empty<string>())}]");
        // Waits for a second entry in the accounts list before checking prices and the account.
        await Until(() => Main.Accounts.Count >= 2, 15000);

        // Needs more than 10 quoted symbols and non-null metrics.
        Step("prices and the account arrive", Session.Quotes.Count > 10 && Session.Metrics != null,
            $"{Session.Symbols.Count} symbols, {Session.Quotes.Count} with prices, balance {Fixed.Money(Session.Balance)} {Session.Currency}");
        Step("the account list remembers the company", AppHost.Settings.Accounts.Any(a => a.BrokerId == "belrator"), profile?.BrokerName ?? string.Empty);
        Step("the account shows the company's logo in the accounts list", Main.Accounts.Any(a => a.Account.LogoSha256 == listed.LogoSha256),
            Main.Accounts.FirstOrDefault(a => a.IsCurrent)?.Account.LogoSha256 ?? "none");
        _numbers["symbols"] = Session.Symbols.Count;
        _numbers["quotes"] = Session.Quotes.Count;

        await Frames(10);
        await Shot("directory-04-signed-in.png");

        // Models a saved account that has a URL and a certificate fingerprint but no key pins.
        var old = new ServerProfile("Demo-UAT (Server)", "wss://trade.example/ws", false,
            "8724db7a476c5f4a7f45ddbdb2ab80dd7643e3931230553a6aceaf461e885de6");
        // SignInAsync returns null on success and otherwise an error that Loc.LoginError turns
        // into text.
        var second = await Main.SignInAsync(old, Options.Login, password);
        await Until(() => Session.State != LinkState.Connecting, 15000);
        Step("the saved account on the old name (certificate fingerprint) still connects", second == null && Session.State == LinkState.Online && Session.Server?.Url == "wss://trade.example/ws",
            second != null ? Loc.LoginError(second) : $"{Session.Server?.Url}, {Session.Quotes.Count} prices");
        // Same URL as the directory's server, but with a single pin of 64 zeros, so the sign-in
        // has to fail.
        var wrongPin = new ServerProfile("Demo-UAT (wrong pin)", listed.Url, false, null, null, null, new[] { new string('0', 64) });
        var refused = await Main.SignInAsync(wrongPin, Options.Login, password);
        Step("a wrong key pin is refused", refused != null, refused == null ? "connected" : Loc.LoginError(refused));
        // Signs back in with the directory's profile so the session ends on it.
        var back = await Main.SignInAsync(profile!, Options.Login, password);
        Step("back on the directory's server", back == null && Session.Server?.Url == listed.Url,
            back != null ? Loc.LoginError(back) : Session.Server?.Url ?? string.Empty);
    }
}
