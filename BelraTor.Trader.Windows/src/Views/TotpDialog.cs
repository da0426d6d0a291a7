using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;

namespace BelraTor.Trader.Windows.Views;

/// <summary>Asks for the one-time code the server demands when the account wants a second factor. Digits only, or a recovery code. A code in the wrong format stays at the prompt instead of ending the login.</summary>
public static class TotpDialog
{
    /// <summary>The open window (off the dispatcher until it closes) and its code box, so the suite can type the TOTP the way a user would instead of through each window's private fields.</summary>
    public static Window? Current { get; private set; }
    /// <summary>
    /// Non-null only while a dialog is open.
    /// </summary>
    public static TextBox? CodeBox { get; private set; }
    public static System.Action? Submit { get; private set; }

    /// <summary>The six-digit code or, when the account is away from its second device, one recovery code (up to 11 characters).</summary>
    public static async Task<string?> AskAsync(long login, string serverName, string? error)
    {
        var owner = AppHost.Owner;
        if (owner == null) return null;
        // Hands control back to the caller before the modal loop blocks, so the dialog never opens
        // inside the caller's synchronous part.
        await Task.Yield();
        var recovery = false;
        var intro = Dialogs.Label(Loc.Format("Totp_Intro", login, serverName), "TextBrush", 13);
        intro.Margin = new Thickness(0, 0, 0, 10);
        // Starts in code mode with 6 characters and the number input scope; left-to-right keeps
        // the digits in order under right-to-left languages.
        var box = new TextBox { MaxLength = 6, FontSize = 20, Height = 38, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center, FlowDirection = FlowDirection.LeftToRight };
        box.SetResourceReference(FrameworkElement.StyleProperty, "NumBox");   // design palette + rounded corners
        var digits = new InputScope { Names = { new InputScopeName(InputScopeNameValue.Number) } };
        box.InputScope = digits;
        var problem = Dialogs.Label(error ?? string.Empty, "DownBrush", 12);
        problem.Margin = new Thickness(0, 6, 0, 0);
        problem.Visibility = error == null ? Visibility.Collapsed : Visibility.Visible;
        var switchLink = new TextBlock { Margin = new Thickness(0, 8, 0, 0), Cursor = Cursors.Hand, TextDecorations = TextDecorations.Underline, FontSize = 12 };
        switchLink.SetResourceReference(TextBlock.ForegroundProperty, "InfoBrush");
        switchLink.Text = Loc.Get("Totp_UseRecovery");
        switchLink.MouseLeftButtonUp += (_, _) =>
        {
            recovery = !recovery;
            // MaxLength does not trim text already typed, so clearing stops a long recovery entry
            // from carrying into the 6-character mode.
            box.Text = string.Empty;
            box.MaxLength = recovery ? 11 : 6;
            box.InputScope = recovery ? null : digits;      // letters are part of a recovery code
            switchLink.Text = Loc.Get(recovery ? "Totp_UseApp" : "Totp_UseRecovery");
            problem.Visibility = Visibility.Collapsed;
            box.Focus();
        };
        var hint = Dialogs.Label(Loc.Get("Totp_FromPortal"), "FaintBrush", 11.5);
        hint.Margin = new Thickness(0, 12, 0, 0);
        var ok = Dialogs.Button(Loc.Get("Totp_SignIn"), true, true, false);
        var cancel = Dialogs.Button(Loc.Get("Cancel"), false, false, true);
        var window = Dialogs.Make(Loc.Get("Totp_Title"), new StackPanel { Children = { intro, box, problem, switchLink, hint, Dialogs.Buttons(ok, cancel) } }, 400);
        string? result = null;
        // A code that fails normalization shows the error and keeps the dialog open; only a
        // normalized code is returned. Cancel or closing leaves null.
        void Confirm()
        {
            var normalized = TotpCode.Normalize(box.Text, recovery);
            if (normalized == null)
            {
                problem.Text = Loc.Get(recovery ? "Totp_BadRecovery" : "Totp_BadCode");
                problem.Visibility = Visibility.Visible;
                box.Focus();
                return;
            }
            result = normalized;
            // Setting DialogResult closes the modal window and lets ShowDialog return.
            window.DialogResult = true;
        }
        ok.Click += (_, _) => Confirm();
        window.Loaded += (_, _) => box.Focus();
        // Published before ShowDialog, which blocks until close; Submit runs the same checks as
        // the sign-in button.
        Current = window; CodeBox = box; Submit = Confirm;
        try { window.ShowDialog(); }
        finally { Current = null; CodeBox = null; Submit = null; box.Text = string.Empty; }
        return result;
    }
}
