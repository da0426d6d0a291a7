using System.Windows;
using System.Windows.Controls;

namespace BelraTor.Updates.Wpf;

/// <summary>
/// The strip at the top of the main window that follows UpdateService: an offer with Download and Later, the
/// download's progress, the restart, an error with Retry, and the last update's verdict until it is
/// acknowledged. A mandatory offer also asks once in a dialog: download now or exit.
/// </summary>
public static class UpdateBar
{
    // The mandatory version already asked about, so a window rebuilt after a language change does not ask again.
    private static string? _asked;

    /// <summary>
    /// Puts the bar into <paramref name="dock"/> at <paramref name="index"/>, docked to the top. The bar follows
    /// the service while it is in a shown window, so the bar of a replaced window lets go of it.
    /// </summary>
    public static void Insert(DockPanel dock, int index, UpdateService service, UpdateTexts texts, Action closeApp)
    {
        var text = new TextBlock { TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center, FontSize = 12.5 };
        var progress = new ProgressBar { Width = 160, Height = 6, Minimum = 0, Maximum = 1, Margin = new Thickness(12, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        DockPanel.SetDock(buttons, Dock.Right);
        DockPanel.SetDock(progress, Dock.Right);
        var bar = new Border
        {
            Padding = new Thickness(12, 6, 8, 6),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Visibility = Visibility.Collapsed,
            Child = new DockPanel { Children = { buttons, progress, text } },
        };
        bar.SetResourceReference(Border.BackgroundProperty, "CardBrush");
        bar.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        DockPanel.SetDock(bar, Dock.Top);

        void Download() => _ = service.DownloadAndRestartAsync(closeApp);

        void Show(string message, string brush, params Button[] actions)
        {
            text.Text = message;
            text.SetResourceReference(TextBlock.ForegroundProperty, brush);
            buttons.Children.Clear();
            foreach (Button action in actions) buttons.Children.Add(action);
            bar.Visibility = Visibility.Visible;
        }

        void Refresh()
        {
            UpdateOffer? offer = service.Offer;
            progress.Visibility = service.Phase == UpdatePhase.Downloading ? Visibility.Visible : Visibility.Collapsed;
            text.ToolTip = offer is not null && offer.Manifest.Notes.TryGetValue(texts.Language, out string? notes) && notes.Length > 0 ? notes : null;
            // A mandatory offer cannot be put off: its second button exits instead.
            Button Later() => offer is { Mandatory: true }
                ? ActionButton(texts.Exit, false, closeApp)
                : ActionButton(texts.Later, false, service.Dismiss);
            switch (service.Phase)
            {
                case UpdatePhase.Downloading:
                    progress.Value = service.Progress;
                    Show(texts.Downloading((int)(service.Progress * 100), service.DownloadBytes / (1024.0 * 1024.0)), "TextBrush");
                    return;
                case UpdatePhase.Restarting:
                    Show(texts.Restarting, "TextBrush");
                    return;
                case UpdatePhase.Error when !service.Dismissed:
                    Show(texts.Error(service.ErrorCode), "DownBrush", ActionButton(texts.Retry, true, () =>
                    {
                        service.Retry();
                        Download();
                    }), Later());
                    return;
            }
            if (service.LastResult is { } last)
            {
                string message = last.Result switch
                {
                    "ok" => texts.Updated(last.Version),
                    "rolled_back" => texts.RolledBack(last.Version),
                    _ => texts.Failed(last.Version),
                };
                Show(message, last.Result == "ok" ? "TextBrush" : "WarnBrush", ActionButton(texts.Ok, false, () =>
                {
                    // Marking it shown raises nothing, so the bar moves on by itself.
                    service.MarkLastResultShown();
                    Refresh();
                }));
                return;
            }
            if (service.Phase == UpdatePhase.Available && offer is not null && !service.Dismissed)
            {
                Show(texts.Available(offer.Version), "TextBrush", ActionButton(texts.Download, true, Download), Later());
                if (offer.Mandatory && _asked != offer.Version)
                {
                    _asked = offer.Version;
                    // Asked after this change is handled, so the dialog's loop does not run inside the service's event.
                    bar.Dispatcher.BeginInvoke(() => AskMandatory(bar, service, texts, offer, Download, closeApp));
                }
                return;
            }
            bar.Visibility = Visibility.Collapsed;
        }

        // Changed comes on the thread UpdateService.Start captured, which is this one.
        void OnChanged()
        {
            if (bar.Dispatcher.CheckAccess()) Refresh();
            else bar.Dispatcher.BeginInvoke(Refresh);
        }
        bar.Loaded += (_, _) =>
        {
            service.Changed -= OnChanged;
            service.Changed += OnChanged;
            Refresh();
        };
        bar.Unloaded += (_, _) => service.Changed -= OnChanged;
        dock.Children.Insert(index, bar);
    }

    private static Button ActionButton(string text, bool primary, Action click)
    {
        var button = new Button { Content = text, MinWidth = 86, Height = 26, Margin = new Thickness(8, 0, 0, 0) };
        button.SetResourceReference(FrameworkElement.StyleProperty, primary ? "PrimaryButton" : "ToolButton");
        button.Click += (_, _) => click();
        return button;
    }

    // Download starts the update; Exit, Escape or closing the dialog closes the app.
    private static void AskMandatory(FrameworkElement bar, UpdateService service, UpdateTexts texts, UpdateOffer offer, Action download, Action closeApp)
    {
        // The offer may have moved on while the question waited.
        if (service.Offer != offer || service.Phase != UpdatePhase.Available) return;
        Window? owner = Window.GetWindow(bar);
        var body = new StackPanel();
        body.Children.Add(Label(texts.MandatoryBody, "TextBrush", 13));
        if (offer.Manifest.Notes.TryGetValue(texts.Language, out string? notes) && notes.Length > 0)
        {
            TextBlock more = Label(notes, "MutedBrush", 12);
            more.Margin = new Thickness(0, 10, 0, 0);
            body.Children.Add(more);
        }
        var window = new Window
        {
            Title = texts.MandatoryTitle(offer.Version),
            Width = 420,
            SizeToContent = SizeToContent.Height,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            WindowStartupLocation = owner is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
            Owner = owner,
            FlowDirection = owner?.FlowDirection ?? FlowDirection.LeftToRight,
            FontSize = owner?.FontSize ?? 12,
            Content = new Border { Padding = new Thickness(18, 16, 18, 16), Child = body },
        };
        window.SetResourceReference(Control.BackgroundProperty, "ChromeBrush");
        window.SetResourceReference(Control.ForegroundProperty, "TextBrush");
        window.SetResourceReference(Control.FontFamilyProperty, "UiFont");
        Button yes = ActionButton(texts.Download, true, () => window.DialogResult = true);
        yes.IsDefault = true;
        Button exit = ActionButton(texts.Exit, false, () => window.DialogResult = false);
        exit.IsCancel = true;
        body.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 14, 0, 0),
            Children = { yes, exit },
        });
        if (window.ShowDialog() == true) download();
        else closeApp();
    }

    private static TextBlock Label(string text, string brush, double size)
    {
        var block = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, FontSize = size };
        block.SetResourceReference(TextBlock.ForegroundProperty, brush);
        return block;
    }
}
