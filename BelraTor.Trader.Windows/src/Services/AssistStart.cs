using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Views;

namespace BelraTor.Trader.Windows.Services;

/// <summary>
/// Starting an assisting session: the ticket is read from standard input or asked for, the
/// server is resolved from the command line, and the assisting copy's own settings folder is
/// removed when it is done with.
/// </summary>
public static class AssistStart
{
    /// <summary>One line from standard input: the ticket, or null when there is no input or no line.</summary>
    public static string? ReadTicket()
    {
        try
        {
            // Without redirected input there is no pipe to read, so the call returns at once
            // instead of waiting on a keyboard.
            if (!Console.IsInputRedirected)
            {
                return null;
            }

            using StreamReader input = new(Console.OpenStandardInput());
            Task<string?> line = input.ReadLineAsync();
            // A line that doesn't arrive within 5 s gives null. Trim keeps a leading U+FEFF, so it
            // is stripped separately.
            return line.Wait(TimeSpan.FromSeconds(5)) ? line.Result?.Trim().TrimStart('\uFEFF') : null;
        }
        catch (Exception exception) when (exception is IOException or InvalidOperationException or AggregateException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>
    /// The exchange the command line meant: matched to a profile remembered on this machine by
    /// address or name; anything else is kept as the address the command line spelled, so an
    /// exchange this machine has never talked to can still be assisted.
    /// </summary>
    public static ServerProfile? ResolveServer(StartOptions options)
    {
        // The address is compared with case ignored. An unknown address becomes a new profile
        // named by ServerName, or by the address itself.
        if (options.Server is { Length: > 0 } url)
        {
            return Known().FirstOrDefault(s => string.Equals(s.Url, url, StringComparison.OrdinalIgnoreCase))
                ?? new ServerProfile(options.ServerName is { Length: > 0 } n ? n : url, url, IsDemoServer: false);
        }

        // A name alone must match a remembered profile; an unknown name gives null.
        return options.ServerName is { Length: > 0 } name
            ? Known().FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))
            : null;
    }

    /// <summary>The exchanges remembered in the app's settings file (best effort — a missing or
    /// unreadable file simply knows none).</summary>
    private static System.Collections.Generic.IEnumerable<ServerProfile> Known()
    {
        try
        {
            // Reads the default settings folder, where the normal app keeps its profiles.
            string settingsFile = System.IO.Path.Combine(AppSettings.DefaultFolder, "settings.json");
            if (!System.IO.File.Exists(settingsFile))
            {
                return [];
            }

            AppSettings settings = JsonSerializer.Deserialize<AppSettings>(System.IO.File.ReadAllText(settingsFile)) ?? new AppSettings();
            // Account servers come first, so they win the FirstOrDefault matches above. Duplicates
            // are kept.
            return settings.Accounts.Select(a => a.Server).Concat(settings.Servers).ToList();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException or NotSupportedException)
        {
            return [];
        }
    }

    /// <summary>Asks for the ticket when the command line didn't bring one.</summary>
    public static async Task<string?> AskTicketAsync(long login)
    {
        // Without an owner window no dialog can be shown, so the ticket counts as not given.
        if (AppHost.Owner is null)
        {
            return null;
        }

        // Let the dispatcher run once before the modal is shown.
        await Task.Yield();
        PasswordBox box = new()
        {
            Height = 28,
            Margin = new System.Windows.Thickness(0, 10, 0, 0)
        };
        // The automation id lets UI automation find the box and type into it.
        AutomationProperties.SetAutomationId(box, "assist-ticket");

        Button ok = Dialogs.Button(Loc.Get("OK"), primary: true, isDefault: true);
        Button cancel = Dialogs.Button(Loc.Get("Cancel"), isCancel: true);
        StackPanel body = new();
        body.Children.Add(Dialogs.Label(Loc.Format("Assist_TicketPrompt", login), "TextBrush"));
        body.Children.Add(box);
        body.Children.Add(Dialogs.Buttons(ok, cancel));

        Window window = Dialogs.Make(Loc.Get("Assist_TicketTitle"), body, 480);
        // Setting DialogResult closes the modal dialog. A blank ticket closes it as false, the
        // same as Cancel.
        ok.Click += (_, _) => window.DialogResult = box.Password.Trim().Length > 0;
        box.Loaded += (_, _) => box.Focus();
        bool? accepted = window.ShowDialog();
        // Null when the dialog was cancelled or closed.
        string? ticket = accepted == true ? box.Password.Trim() : null;
        // Clear the ticket from the box once it has been read.
        box.Clear();

        return ticket;
    }

    /// <summary>Takes the assisting copy's settings folder off disk (best effort — another
    /// instance of the binary may still hold the folder open).</summary>
    public static void RemoveFolder(string folder)
    {
        try
        {
            // Only a folder whose name starts with "BelraTor-assist-" is deleted, so a wrong path
            // never removes another folder.
            if (Directory.Exists(folder) && Path.GetFileName(folder).StartsWith("BelraTor-assist-", StringComparison.Ordinal))
            {
                // If deletion fails the folder is left in place.
                Directory.Delete(folder, recursive: true);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
        }
    }
}
