/*
 * Builds a modal options window out of WPF controls made in code, shows it over the main window
 * and writes the edited values back into the given AppSettings. ShowAsync takes a snapshot of
 * theme, accent and candle colours, then calls Build. If the window closes without a save, it
 * restores that snapshot and redraws every chart, because the three appearance combo boxes push
 * each pick into the settings and the live theme as soon as it changes. Build returns the window
 * along with a closure over a saved flag that only the OK handler sets, after it has checked the
 * number boxes and, if one-click trading is newly switched on, asked for confirmation. Decorate,
 * Caption and Section are layout helpers, and AccentPicker shows each accent next to a colour
 * swatch.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Views;

/// <summary>
/// Settings: appearance, language, chart overlays and the account-specific trading settings. Apply-on-close — theme,
/// accent and candle colours preview live while it is open and revert if it is cancelled.
/// </summary>
public static class SettingsDialog
{
    /// <summary>
    /// With no owner window nothing is shown and the result is false; otherwise the result is
    /// whatever the saved closure reports once the modal loop has ended.
    /// </summary>
    public static async Task<bool> ShowAsync(AppSettings settings)
    {
        if (AppHost.Owner is null)
        {
            return false;
        }
        // The snapshot must be taken before Build, because the preview handler writes into these
        // same three settings while the dialog is open.
        var before = (settings.Theme, settings.Accent, settings.CandleColors);
        var (window, saved) = Build(settings);

        // Blocks until the window closes; OK closes it by setting DialogResult, while Cancel or
        // the close box leave saved false.
        window.ShowDialog();

        if (!saved())
        {
            var (theme, accent, candles) = before;
            // Restyling only happens if the preview actually moved a value, so choosing Dark and
            // then the original theme again leaves the app untouched.
            if (theme != settings.Theme || accent != settings.Accent || candles != settings.CandleColors)
            {
                (settings.Theme, settings.Accent, settings.CandleColors) = before;
                // The theme is re-applied and every chart is invalidated, so candles painted in
                // the previewed colours are drawn again in the restored ones.
                App.ApplyTheme(settings.Theme);
                foreach (var chart in AppHost.Main.Charts)
                {
                    chart.Invalidate();
                }
            }
        }

        return saved();
    }

    public static (Window Window, Func<bool> Saved) Build(AppSettings settings)
    {
        // Each captioned row adds its grid and caption here as Labelled builds it; after layout
        // the captions are measured so they can share one column width.
        List<(Grid Grid, FrameworkElement Control)> labelRows = [];

        // IndexOf returns -1 when the stored name is not in the list, and Math.Max turns that into
        // 0, so an unknown theme selects the first base.
        var theme = Decorate(new ComboBox
        {
            ItemsSource = ThemeKit.Bases.Select(b => Loc.Get(b)).ToArray(),
            SelectedIndex = Math.Max(0, Array.IndexOf(ThemeKit.Bases, settings.Theme)),
        });
        var accent = Decorate(AccentPicker(settings.Accent));
        var candles = Decorate(new ComboBox
        {
            ItemsSource = ThemeKit.Candles.Select(c => Loc.Get("Candles_" + c)).ToArray(),
            SelectedIndex = Math.Max(0, Array.IndexOf(ThemeKit.Candles, settings.CandleColors)),
        });
        // The handlers are attached only after SelectedIndex is set in the initializers, so
        // filling the boxes does not trigger a preview.
        theme.SelectionChanged += Apply;
        accent.SelectionChanged += Apply;
        candles.SelectionChanged += Apply;

        var languages = Loc.Languages;
        var language = Decorate(new ComboBox
        {
            ItemsSource = languages.Select(Loc.NativeName).ToList(),
            SelectedIndex = Math.Max(0, languages.ToList().IndexOf(Loc.Language)),
        });
        // Invariant formatting keeps the seconds value free of culture-specific digit grouping.
        var stale = Decorate(Dialogs.NumberBox(settings.StaleSeconds.ToString(CultureInfo.InvariantCulture)));
        var volume = Decorate(Dialogs.NumberBox(Fixed.Lots(settings.DefaultVolume)));
        var askLine = Check("ShowAskLine", "ico:HLine", settings.ShowAskLine);
        var grid = Check("ShowGrid", "\uE80A", settings.ShowGrid);

        var oneClick = Check("OneClickEnable", "ico:Bolt", settings.OneClickTrading);
        var confirmClose = Check("ConfirmCloseEnable", "\uEA18", settings.ConfirmClose);
        var sounds = Check("SoundsOn", "\uE767", settings.Sounds);
        // Pairs each sound with its check box, so OK can rebuild the muted set from the boxes
        // instead of from the settings.
        var soundBoxes = new List<(TradeSounds.Sound Sound, CheckBox Box)>();
        var soundGrid = new Grid { Margin = new Thickness(26, 2, 0, 0) };
        soundGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        soundGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        foreach (var sound in Enum.GetValues<TradeSounds.Sound>())
        {
            // Two sounds per row: indexes 0 and 1 share row 0, index 2 opens a new row, and the
            // fifth sound (index 4) lands in row 2, column 0.
            var index = soundBoxes.Count;
            if (index % 2 == 0)
            {
                soundGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            var box = new CheckBox
            {
                Content = Loc.Get("Sound_" + sound),
                IsChecked = !settings.MutedSounds.Contains(sound.ToString()),
                VerticalAlignment = VerticalAlignment.Center,
            };
            var play = new Button
            {
                Content = IconKit.Make("\uE768", 10),
                Width = 24, Height = 22, Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 8, 0),
                ToolTip = Loc.Get("Listen"),
                VerticalAlignment = VerticalAlignment.Center,
            };
            play.SetResourceReference(FrameworkElement.StyleProperty, "ToolButton");
            // Each foreach iteration gets its own sound variable, so every play button previews
            // the sound of its own row.
            play.Click += (_, _) => TradeSounds.Preview(sound);
            var row = new DockPanel { Margin = new Thickness(0, 0, 10, 6), LastChildFill = true };
            DockPanel.SetDock(play, Dock.Left);
            row.Children.Add(play);
            row.Children.Add(box);
            Grid.SetRow(row, index / 2);
            Grid.SetColumn(row, index % 2);
            soundGrid.Children.Add(row);
            soundBoxes.Add((sound, box));
        }
        // Unticking the master switch only disables the per-sound boxes; they keep their ticks and
        // are still saved as shown.
        soundGrid.IsEnabled = settings.Sounds;
        sounds.Checked += (_, _) => soundGrid.IsEnabled = true;
        sounds.Unchecked += (_, _) => soundGrid.IsEnabled = false;

        // everything in this card is per account, so none of it can be useful — or right — before somebody has signed in
        var signedIn = settings.CurrentAccountKey.Length > 0;
        // Disabling the panel stops edits, and OK also skips writing these three values, so a
        // signed-out session never changes per-account settings.
        var trading = new StackPanel { IsEnabled = signedIn };
        trading.Children.Add(oneClick);
        trading.Children.Add(confirmClose);
        trading.Children.Add(Labelled("DefaultVolume", "\uE9D2", volume));

        var error = Dialogs.Label(string.Empty, "DownBrush", 12);
        error.Margin = new Thickness(0, 0, 0, 6);
        error.TextWrapping = TextWrapping.Wrap;
        error.Visibility = Visibility.Collapsed;
        var ok = Dialogs.Button(Loc.Get("OK"), true, true, false);
        var cancel = Dialogs.Button(Loc.Get("Cancel"), false, false, true);
        // Captured by both the OK handler and the closure Build returns, so ShowAsync reads the
        // value after the window has closed.
        var saved = false;

        var left = new StackPanel { Margin = new Thickness(0, 0, 6, 0) };
        left.Children.Add(Section("\uE790", "Appearance", null, Labelled("Theme", "\uE793", theme), Labelled("Accent", "\uE771", accent), Labelled("CandleColors", "ico:Candles", candles)));
        left.Children.Add(Section("\uE713", "General", null, Labelled("Language", "\uE774", language), Labelled("StaleAfter", "\uE823", stale)));
        left.Children.Add(Section("ico:Candles", "Charts", null, askLine, grid));
        var right = new StackPanel { Margin = new Thickness(6, 0, 0, 0) };
        // The account key is shown as the subtitle, with every '|' replaced by a middle dot.
        right.Children.Add(Section("\uE77B", "ThisAccount", signedIn ? settings.CurrentAccountKey.Replace("|", " · ") : null, Note(signedIn ? "ThisAccountNote" : "SignInFirst"), trading));
        right.Children.Add(Section("\uE767", "Trade", null, sounds, soundGrid));

        var columns = new UniformGrid { Columns = 2, Rows = 1 };
        columns.Children.Add(left);
        columns.Children.Add(right);

        // the two columns grow with what they say; past the screen's working height everything that does not fit scrolls
        var body = new ScrollViewer
        {
            Content = columns,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            MaxHeight = Math.Max(420, SystemParameters.WorkArea.Height - 190),
        };

        // the verdict of a Save that was refused arrives while this dialog is open, so it has to live in the dialog rather
        // than only being said on the window behind it
        var footer = new Border
        {
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(0, 12, 0, 0),
            Margin = new Thickness(0, 2, 0, 0),
            Child = new StackPanel { Children = { error, Dialogs.Buttons(ok, cancel) } },
        };
        footer.SetResourceReference(Border.BorderBrushProperty, "LineBrush");

        // two columns of cards need more room than the shared dialog size, so this one runs wider
        var window = Dialogs.Make(Loc.Get("Options"), new StackPanel { Children = { body, footer } }, 920);

        // the label column takes the width of the widest caption, measured once, so every control starts on the same line
        var labelWidth = labelRows.Max(row =>
        {
            row.Control.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return row.Control.DesiredSize.Width;
        });

        // A check box whose content is a glyph-plus-text caption, with the box ticked from the
        // current setting.
        CheckBox Check(string key, string glyph, bool value)
        {
            var box = new CheckBox
            {
                Content = Caption(glyph, Loc.Get(key)),
                IsChecked = value,
                Margin = new Thickness(0, 2, 0, 10),
                VerticalContentAlignment = VerticalAlignment.Center,
            };
            IconKit.SetGlyph(box, "none");
            return box;
        }

        // A muted, wrapping explanatory line placed above the account controls.
        TextBlock Note(string key)
        {
            var note = Dialogs.Label(Loc.Get(key), "MutedBrush", 12);
            note.TextWrapping = TextWrapping.Wrap;
            note.Margin = new Thickness(0, 0, 0, 10);
            return note;
        }

        // a caption beside a control of its own; the caption column is shared so all captions line up down the window
        Grid Labelled(string key, string glyph, FrameworkElement field)
        {
            var rowGrid = new Grid { Margin = new Thickness(0, 0, 0, 8) };
            // the caption column shares its size with every other labelled row, so all the captions end under one wall
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "SettingsLabel" });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var caption = Caption(glyph, Loc.Get(key));
            // The caption, not the whole row, is stored, so the later width measurement covers
            // only the label side.
            labelRows.Add((rowGrid, caption));
            caption.Margin = new Thickness(0, 0, 16, 0);
            Grid.SetColumn(field, 1);
            rowGrid.Children.Add(caption);
            rowGrid.Children.Add(field);
            return rowGrid;
        }

        // Each row's shared-size column is swapped for a fixed width equal to the widest caption
        // rounded up, for example 131.4 becomes 132.
        foreach (var (row, control) in labelRows)
        {
            row.ColumnDefinitions[0].SharedSizeGroup = null;
            row.ColumnDefinitions[0].Width = new GridLength(Math.Ceiling(labelWidth));
        }

        // Order matters: validate, then confirm one-click, then write. Any early return leaves the
        // dialog open with nothing saved.
        ok.Click += async (_, _) =>
        {
            // empty or zero means the setting is invalid, not defaulted
            var staleValue = Fixed.ParseScaled(stale.Text, 0);
            var volumeValue = Fixed.ParseLots(volume.Text);
            if (staleValue is not >= 1 or > 3600 || volumeValue is null or <= 0)
            {
                // The error line stays in the dialog's footer and the window stays open, so the
                // user can correct the field.
                error.Text = Loc.Get("Invalid_Number");
                error.Visibility = Visibility.Visible;
                return;
            }

            // Confirmation is asked only when one-click goes from off to on; declining unticks the
            // box and stops the save without closing the dialog.
            if (oneClick.IsChecked == true && !settings.OneClickTrading && !await Dialogs.ConfirmAsync(Loc.Get("OneClickWarning"), Loc.Get("OneClick"), false))
            {
                oneClick.IsChecked = false;
                return;
            }

            // A missing selection (-1) falls back to the first language.
            settings.Language = languages[Math.Max(0, language.SelectedIndex)];

            // a changed overlay setting clears each chart's own override of it, so every chart follows the new default
            if (settings.ShowAskLine != askLine.IsChecked!.Value || settings.ShowGrid != grid.IsChecked!.Value)
            {
                // The old settings values are compared before the assignments below, so only the
                // overlay that actually changed loses each chart's override; an unchanged one
                // keeps it.
                foreach (var chart in AppHost.Main?.Charts ?? new ObservableCollection<ChartViewModel>())
                {
                    chart.View.AskLine = settings.ShowAskLine == askLine.IsChecked!.Value ? chart.View.AskLine : null;
                    chart.View.Grid = settings.ShowGrid == grid.IsChecked!.Value ? chart.View.Grid : null;
                }
            }
            settings.ShowAskLine = askLine.IsChecked!.Value;
            settings.ShowGrid = grid.IsChecked!.Value;

            // Per-account values are written only when signed in; otherwise the settings keep what
            // they had.
            if (signedIn)
            {
                settings.OneClickTrading = oneClick.IsChecked!.Value;
                settings.ConfirmClose = confirmClose.IsChecked!.Value;
                settings.DefaultVolume = volumeValue.Value;
            }
            settings.Sounds = sounds.IsChecked!.Value;
            // The muted set is replaced as a whole, not merged, so every unticked box is muted and
            // every ticked one is not.
            settings.MutedSounds = soundBoxes.Where(item => item.Box.IsChecked != true).Select(item => item.Sound.ToString()).ToHashSet();
            // The cast cannot overflow, because the check above limited the value to 1 to 3600.
            settings.StaleSeconds = (int)staleValue.Value;
            saved = true;
            // Setting DialogResult to true closes the modal window and ends ShowDialog in
            // ShowAsync.
            window.DialogResult = true;
        };

        return (window, () => saved);

        // Whichever box changed, all three selections are read back, written into the settings and
        // applied at once; this live preview is what ShowAsync reverts on cancel.
        void Apply(object _, SelectionChangedEventArgs e)
        {
            settings.Theme = ThemeKit.Bases[Math.Max(0, theme.SelectedIndex)];
            settings.Accent = ThemeKit.Accents[Math.Max(0, accent.SelectedIndex)];
            settings.CandleColors = ThemeKit.Candles[Math.Max(0, candles.SelectedIndex)];
            App.ApplyTheme(settings.Theme);
            foreach (var chart in AppHost.Main?.Charts ?? new ObservableCollection<ChartViewModel>())
            {
                chart.Invalidate();
            }
        }
    }

    /// <summary>An accent in the picker: its key, a sample brush and its localized name.</summary>
    public sealed record AccentChoice(string Name, System.Windows.Media.Brush Swatch, string Text);

    private static ComboBox AccentPicker(string current)
    {
        // The item template is built with FrameworkElementFactory: a horizontal panel holding a
        // swatch ellipse and a text block, both bound by property name to AccentChoice.
        var template = new DataTemplate(typeof(AccentChoice));
        var panel = new FrameworkElementFactory(typeof(StackPanel));
        panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        var swatch = new FrameworkElementFactory(typeof(System.Windows.Shapes.Ellipse));
        swatch.SetValue(FrameworkElement.WidthProperty, 12d);
        swatch.SetValue(FrameworkElement.HeightProperty, 12d);
        swatch.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 8, 0));
        swatch.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        swatch.SetBinding(System.Windows.Shapes.Shape.FillProperty, new Binding(nameof(AccentChoice.Swatch)));
        var label = new FrameworkElementFactory(typeof(TextBlock));
        label.SetBinding(TextBlock.TextProperty, new Binding(nameof(AccentChoice.Text)));
        label.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        panel.AppendChild(swatch);
        panel.AppendChild(label);
        template.VisualTree = panel;

        var items = ThemeKit.Accents.Select(name =>
        {
            var brush = new SolidColorBrush(ThemeKit.AccentSample(name));
            // A frozen brush cannot be modified afterwards, and every item keeps its own fixed
            // sample colour.
            brush.Freeze();
            return new AccentChoice(name, brush, Loc.Get("Accent_" + name));
        }).ToList();

        return new ComboBox
        {
            ItemsSource = items,
            ItemTemplate = template,
            SelectedIndex = Math.Max(0, ThemeKit.Accents.ToList().IndexOf(current)),
        };
    }

    /// <summary>
    /// Gives every field a fixed 30-pixel height, with automatic (NaN) width stretched across its
    /// column.
    /// </summary>
    internal static T Decorate<T>(this T element) where T : Control
    {
        element.MinHeight = 30;
        // a field never stretches vertically: it keeps its height, so its text and the label beside it sit on one middle line
        element.Height = 30;
        element.Width = double.NaN;
        element.HorizontalAlignment = HorizontalAlignment.Stretch;
        element.VerticalContentAlignment = VerticalAlignment.Center;

        if (element is TextBox text)
        {
            // a number box reads left to right inside itself, whichever culture the form is in
            text.HorizontalContentAlignment = HorizontalAlignment.Left;
            text.FlowDirection = FlowDirection.LeftToRight;
        }
        return element;
    }

    internal static StackPanel Caption(string glyph, string text, string brush = "TextBrush")
    {
        var icon = IconKit.Make(glyph, 14);
        icon.Width = 16;
        icon.Margin = new Thickness(0, 0, 8, 0);
        icon.VerticalAlignment = VerticalAlignment.Center;
        // Resource references rather than fixed brushes let the caption recolour itself when the
        // theme changes during the preview.
        icon.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        // Foreground does not colour a Path shape, so its Stroke is bound to the same muted
        // resource.
        if (icon is System.Windows.Shapes.Path path)
        {
            path.SetResourceReference(System.Windows.Shapes.Shape.StrokeProperty, "MutedBrush");
        }
        var label = new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap };
        // The brush argument is a resource key, TextBrush by default, resolved by reference so
        // that it follows theme switches.
        label.SetResourceReference(TextBlock.ForegroundProperty, brush);
        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children = { icon, label },
        };
    }

    /// <summary>A boxed card with its glyph and title at the head, an optional muted subtitle beneath them, then the
    /// content.</summary>
    internal static Border Section(string glyph, string titleKey, string? subtitle, params UIElement[] content)
    {
        var icon = IconKit.Make(glyph, 16);
        icon.Width = 18;
        icon.Margin = new Thickness(0, 0, 10, 0);
        icon.VerticalAlignment = VerticalAlignment.Center;
        icon.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
        if (icon is System.Windows.Shapes.Path path)
        {
            path.SetResourceReference(System.Windows.Shapes.Shape.StrokeProperty, "AccentBrush");
        }
        var heading = new TextBlock
        {
            Text = Loc.Get(titleKey),
            FontSize = 14,
            FontWeight = FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
        };
        heading.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
        var title = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children = { icon, heading },
        };
        var head = new StackPanel { Margin = new Thickness(0, 0, 0, 12), Children = { title } };
        if (subtitle is not null)
        {
            // Forced left to right, so a subtitle such as the account key keeps its order in a
            // right-to-left interface.
            var subtitleText = new TextBlock { Text = subtitle, FlowDirection = FlowDirection.LeftToRight };
            subtitleText.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
            head.Children.Add(new Border
            {
                Child = subtitleText,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(28, 4, 0, 0),
            });
        }
        var body = new StackPanel { Children = { head } };
        // Content elements follow the head in the order they were passed.
        foreach (var element in content)
        {
            body.Children.Add(element);
        }
        var card = new Border
        {
            Child = body,
            CornerRadius = new CornerRadius(8),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(16, 14, 16, 6),
            Margin = new Thickness(0, 0, 0, 10),
        };
        // Background and border are resource references, so open cards restyle along with the
        // previewed theme.
        card.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
        card.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        return card;
    }
}
