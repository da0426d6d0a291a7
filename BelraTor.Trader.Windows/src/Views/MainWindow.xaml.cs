using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using BelraTor.Trader.Core;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Windows.Chart;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Views;

/// <summary>
/// The application window. Layout lives in XAML; behaviour that needs view
/// state — the menus, the Save/Delete row, full screen, docked panels — lives
/// here rather than bloating the view-model with UI details.
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// The glyph shown for each drawing section in the Objects menu.
    /// </summary>
    private static string SectionGlyph(string section) => section switch
    {
        "Trend" => "ico:Trend",
        "FibGann" => "ico:Fibo",
        "Patterns" => "ico:Elliott",
        "Forecast" => "ico:Ruler",
        "Shapes" => "ico:Shapes",
        "Annotation" => "ico:Text",
        "Icons" => "\uE734",
        _ => "\uE718",
    };

    private static DrawingKind FirstTool(string section) => DrawingCatalog.FirstOffered(section);

    /// <summary>
    /// The Objects menu mirrors the left strip with submenus, and ends in the
    /// object-management verbs.
    /// </summary>
    private void FillObjectsMenu()
    {
        // The catalog's section order sets the order both here and on the strip.
        foreach (var (section, _) in DrawingCatalog.Sections)
        {
            var submenu = IconKit.Item(Localization.Loc.Get("DrawSection_" + section), SectionGlyph(section));
            FillSection(submenu.Items, section, ToolItem);
            ObjectsMenu.Items.Add(submenu);
        }
        ObjectsMenu.Items.Add(new Separator());
        var list = IconKit.Item(Localization.Loc.Get("DrawingsList"), null);
        list.InputGestureText = "Ctrl+B";
        list.Click += (_, _) => _vm?.DrawingsListCommand.Execute(null);
        ObjectsMenu.Items.Add(list);
        // The strip is built from the same catalog, after the menu, so both list the same
        // sections.
        FillDrawStrip();
    }

    /// <summary>
    /// Fills a menu or submenu for one section. Groups that offer a single
    /// member at this level are flattened into plain rows; the rest keep a
    /// labelled gallery of their leading tools with the remainder under
    /// ‹More Tools…›.
    /// </summary>
    internal static void FillSection(ItemCollection items, string section, Func<DrawingKind, MenuItem> toolItem)
    {
        var groups = DrawingCatalog.Groups.Where(g => DrawingCatalog.SectionOf(g.Group) == section).Select(g => g.Group).ToList();
        // If any group in the section offers leading tools, the section is laid out as galleries.
        // Groups with no leading tools then collapse into one submenu row each. If no group offers
        // leading tools, every tool is listed under its group heading.
        bool oneGlyphPerGroup = groups.Any(g => DrawingCatalog.Offer(g).Basic.Count > 0);
        var first = true;
        foreach (var group in groups)
        {
            var (head, tail) = DrawingCatalog.Offer(group);
            // Groups that offer nothing at this level are skipped entirely, with no heading or
            // separator.
            if (head.Count + tail.Count == 0)
            {
                continue;
            }
            if (oneGlyphPerGroup && head.Count == 0)
            {
                // Channel-style group: one glyph and one name stand for every
                // member, which open as a submenu.
                var item = new MenuItem { Header = Localization.Loc.Get("DrawGroup_" + group), Icon = DrawingGlyphs.Icon(tail[0], 18, "TextBrush") };
                IconKit.SetGlyph(item, "none");
                foreach (var kind in tail)
                {
                    item.Items.Add(toolItem(kind));
                }
                items.Add(item);
                continue;
            }
            // Separators go only between gallery groups. Collapsed groups do not count as the
            // first group.
            if (!first)
            {
                items.Add(new Separator());
            }
            first = false;
            var heading = IconKit.Heading(Localization.Loc.Get("DrawGroup_" + group), "\uE8FD");
            heading.SetResourceReference(Control.ForegroundProperty, "MutedBrush");
            IconKit.SetGlyph(heading, "none");
            items.Add(heading);
            foreach (var kind in oneGlyphPerGroup ? head : head.Concat(tail))
            {
                items.Add(toolItem(kind));
            }
            if (oneGlyphPerGroup && tail.Count > 0)
            {
                // Only in gallery layout: the remaining tools of the group open from a single More
                // Tools row.
                var more = IconKit.Item(Localization.Loc.Get("MoreTools"), '\uE712'.ToString());
                foreach (var kind in tail)
                {
                    more.Items.Add(toolItem(kind));
                }
                items.Add(more);
            }
        }
    }

    /// <summary>
    /// One tool row: glyph, name, shortcut and a star button that pins or
    /// unpins the tool without picking it.
    /// </summary>
    private MenuItem ToolItem(DrawingKind kind)
    {
        var text = new TextBlock { Text = DrawingPropertiesDialog.KindName(kind), VerticalAlignment = VerticalAlignment.Center };
        var star = new Button { Content = StarIcon(kind), ToolTip = Localization.Loc.Get(IsFavorite(kind) ? "RemoveFavorite" : "AddFavorite"), Margin = new Thickness(12, 0, 0, 0), Padding = new Thickness(3, 0, 3, 0) };
        star.SetResourceReference(StyleProperty, "IconTool");
        IconKit.SetGlyph(star, "none");
        star.Click += (_, e) =>
        {
            // The star toggles its own tool and must not also pick it.
            e.Handled = true;
            _vm?.ToggleFavoriteTool(kind);
            // The menu row stays open, so its own star and tooltip are refreshed here, and the
            // pinned bar is rebuilt to match.
            star.Content = StarIcon(kind);
            star.ToolTip = Localization.Loc.Get(IsFavorite(kind) ? "RemoveFavorite" : "AddFavorite");
            FillFavorites();
        };
        var dock = new DockPanel { LastChildFill = true };
        DockPanel.SetDock(star, Dock.Right);
        dock.Children.Add(star);
        dock.Children.Add(text);
        var item = new MenuItem { Header = dock, Icon = DrawingGlyphs.Icon(kind, 18, "TextBrush"), InputGestureText = ToolKeys.Gesture(kind) ?? string.Empty, Tag = kind };
        IconKit.SetGlyph(item, "none");
        item.Click += (_, _) => ChooseTool(kind);
        return item;
    }

    /// <summary>
    /// Whether a tool is in the pinned bar.
    /// </summary>
    private bool IsFavorite(DrawingKind kind) => _vm?.IsFavoriteTool(kind) ?? false;

    private FrameworkElement StarIcon(DrawingKind kind)
    {
        FrameworkElement star = IconKit.Make(IsFavorite(kind) ? "\uE735" : "\uE734", 12);
        // Only a pinned tool's filled star takes the accent tint.
        if (IsFavorite(kind))
        {
            star.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
        }
        return star;
    }

    /// <summary>
    /// Selects the tool; it becomes the remembered tool for its section and
    /// the section's body button takes its glyph, so the visible icon always
    /// names the tool left-clicking the body arms.
    /// </summary>
    private void ChooseTool(DrawingKind kind)
    {
        var section = DrawingCatalog.SectionOf(DrawingCatalog.GroupOf(kind));
        // This entry is what the body button arms and what FillDrawStrip shows after a rebuild.
        _sectionTool[section] = kind;
        if (_sectionButtons.TryGetValue(section, out var body))
        {
            body.Content = DrawingGlyphs.Icon(kind);
            body.ToolTip = ToolTipOf(kind);
        }
        _vm?.SetToolCommand.Execute(kind.ToString());
    }

    /// <summary>
    /// The tooltip for a tool: its name plus its shortcut, if it has one.
    /// </summary>
    private static string ToolTipOf(DrawingKind kind)
    {
        var label = DrawingPropertiesDialog.KindName(kind);
        var gesture = ToolKeys.Gesture(kind);
        return label + (gesture != null ? "  (" + gesture + ")" : string.Empty);
    }

    /// <summary>
    /// Every strip button shares one chrome.
    /// </summary>
    private Button StripButton(FrameworkElement icon, string tip, RoutedEventHandler click, double minWidth = 28)
    {
        var button = new Button { Content = icon, ToolTip = tip, MinWidth = minWidth, Padding = new Thickness(5, 0, 5, 0) };
        button.SetResourceReference(StyleProperty, "IconTool");
        button.Click += click;
        return button;
    }

    /// <summary>
    /// The object-creation strip: cursor, crosshair, the tool sections, and
    /// the active-chart object toggles — all pure pass-throughs to the
    /// commands the menus use.
    /// </summary>
    private void FillDrawStrip()
    {
        DrawStrip.Children.Clear();
        // Only the buttons are dropped. _sectionTool is kept, so each section's remembered tool
        // survives a rebuild of the strip.
        _sectionButtons.Clear();
        DrawStrip.Children.Add(StripButton(IconKit.Make("ico:Cursor", 14), Localization.Loc.Get("CursorTip"), (_, _) => _vm?.SetToolCommand.Execute(string.Empty)));
        DrawStrip.Children.Add(StripButton(IconKit.Make("ico:Crosshair", 14), Localization.Loc.Get("CrosshairTip"), (_, _) => _vm?.ToggleCrosshairCommand.Execute(null)));
        foreach (var (section, _) in DrawingCatalog.Sections)
        {
            // Before any pick, the section's first offered tool is shown.
            var tool = _sectionTool.TryGetValue(section, out var remembered) ? remembered : FirstTool(section);
            // Two buttons per section: the drawn body arms the remembered
            // tool, the chevron opens the full section menu. A tool picked
            // from either becomes the body's tool.
            var body = StripButton(DrawingGlyphs.Icon(tool), ToolTipOf(tool), (_, _) => ChooseTool(_sectionTool.TryGetValue(section, out var current) ? current : FirstTool(section)), 28);
            body.Padding = new Thickness(4, 0, 1, 0);
            _sectionButtons[section] = body;
            var chevron = IconKit.Make("ico:Chevron", 14);
            chevron.Width = 8;
            // A squashed viewbox without ink decoration reads as a flat wedge
            // in the 14px button, so render in a square and scale down.
            chevron.LayoutTransform = new System.Windows.Media.ScaleTransform(0.6, 0.6);
            var flyout = StripButton(chevron, Localization.Loc.Get("DrawSection_" + section), OnSection, 12);
            flyout.Padding = new Thickness(0, 0, 3, 0);
            // OnSection reads the section back from Tag; a button without a string Tag opens
            // nothing.
            flyout.Tag = section;
            DrawStrip.Children.Add(body);
            DrawStrip.Children.Add(flyout);
        }
        var magnet = StripButton(IconKit.Make("ico:Magnet", 14), Localization.Loc.Get("MagnetMenuTip"), OnMagnet);
        DrawStrip.Children.Add(magnet);
        DrawStrip.Children.Add(Toggle("\uE70F", "KeepDrawing", () => _vm?.KeepDrawingOn == true, () => _vm?.ToggleKeepDrawingCommand.Execute(null)));
        DrawStrip.Children.Add(Toggle("\uE72E", "LockAll", () => _vm?.DrawingsLockedOn == true, () => _vm?.ToggleLockDrawingsCommand.Execute(null)));
        DrawStrip.Children.Add(Toggle("\uED1A", "HideAll", () => _vm?.DrawingsHiddenOn == true, () => _vm?.ToggleHideDrawingsCommand.Execute(null)));
        DrawStrip.Children.Add(StripButton(IconKit.Make("\uE74D", 15), Localization.Loc.Get("RemoveAllDrawings"), (_, _) => _vm?.RemoveAllDrawingsCommand.Execute(null)));
        DrawStrip.Children.Add(Toggle("\uE734", "FavoritesBar", () => _vm?.ShowFavoriteTools == true, () =>
        {
            _vm?.ToggleFavoritesBarCommand.Execute(null);
            FillFavorites();
        }));
        DrawStrip.Children.Add(StripButton(IconKit.Make("\uE8FD", 15), Localization.Loc.Get("DrawingsList") + "  (Ctrl+B)", (_, _) => _vm?.DrawingsListCommand.Execute(null)));
        // A new strip is created on every rebuild, and FillFavorites always targets the latest
        // one.
        _favoriteStrip = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        DrawStrip.Children.Add(_favoriteStrip);
        FillFavorites();
    }

    /// <summary>
    /// A pinned toolbar toggle: the glyph stands as the toggle's own button
    /// (never a popup) and is tinted while the toggle is on.
    /// </summary>
    private Button Toggle(string glyph, string key, Func<bool> isOn, Action toggle)
    {
        var icon = IconKit.Make(glyph, 15);
        var button = StripButton(icon, Localization.Loc.Get(key), (_, _) => { });
        button.Click += (_, _) =>
        {
            // The tint is re-read after the toggle runs, so it shows the state the command left,
            // not a guess.
            toggle();
            Refresh();
        };
        // The strip is built in the constructor before a view-model is attached. Loaded repaints
        // the tint once the real state can be read.
        button.Loaded += (_, _) => Refresh();
        return button;

        void Refresh()
        {
            if (isOn())
            {
                icon.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
            }
            else
            {
                icon.ClearValue(TextBlock.ForegroundProperty);
            }
        }
    }

    /// <summary>Rebuilds the pinned tool-icon bar from the view-model's list.</summary>
    private void FillFavorites()
    {
        // Nothing to fill until FillDrawStrip has created the strip.
        if (_favoriteStrip == null)
        {
            return;
        }
        _favoriteStrip.Children.Clear();
        var vm = _vm;
        // With the bar switched off or no view-model, the strip is left empty, divider included.
        if (vm == null || !vm.ShowFavoriteTools)
        {
            return;
        }
        // A divider keeps the pinned group from reading as more controls.
        var divider = new System.Windows.Shapes.Rectangle();
        divider.SetResourceReference(StyleProperty, "ToolDivider");
        _favoriteStrip.Children.Add(divider);
        foreach (var tool in vm.FavoriteTools)
        {
            _favoriteStrip.Children.Add(StripButton(DrawingGlyphs.Icon(tool), ToolTipOf(tool), (_, _) => ChooseTool(tool)));
        }
    }

    /// <summary>
    /// The chevron beside each section's drawn button opens that section's
    /// full menu — every group and every tool — under the button itself.
    /// </summary>
    private void OnSection(object? sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: string section })
        {
            return;
        }
        // Built fresh on every open, so star states and tooltips reflect the current favourites.
        var menu = new ContextMenu { PlacementTarget = (UIElement)sender, Placement = PlacementMode.Bottom };
        // A standalone ContextMenu is not part of the window's tree, so it takes the window's flow
        // direction explicitly.
        menu.FlowDirection = FlowDirection;
        Dialogs.LatinDigits(menu);
        FillSection(menu.Items, section, ToolItem);
        menu.IsOpen = true;
    }

    /// <summary>
    /// Opens the magnet-mode menu under the magnet button.
    /// </summary>
    private void OnMagnet(object? sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement anchor || _vm == null)
        {
            return;
        }
        var menu = new ContextMenu { PlacementTarget = anchor, Placement = PlacementMode.Bottom };
        menu.FlowDirection = FlowDirection;
        Dialogs.LatinDigits(menu);
        // The strings are compared with MagnetMode. A mode other than these three leaves no row
        // checked.
        foreach (var (mode, key) in new[] { ("Off", "MagnetOff"), ("Weak", "MagnetWeak"), ("Strong", "MagnetStrong") })
        {
            menu.Items.Add(IconKit.ValueItem(
                Localization.Loc.Get(key),
                _vm.MagnetMode == mode,
                () => _vm?.SetMagnetCommand.Execute(mode)));
        }
        menu.IsOpen = true;
    }

    /// <summary>
    /// The tool each section's body button arms, once one was picked.
    /// </summary>
    private readonly Dictionary<string, DrawingKind> _sectionTool = new();

    /// <summary>
    /// The body button of each object-strip group, kept so a new choice can
    /// take its glyph.
    /// </summary>
    private readonly Dictionary<string, Button> _sectionButtons = new();

    private StackPanel? _favoriteStrip;

    private MainViewModel? _vm;

    /// <summary>
    /// Used only if full screen is left without having been entered through ToggleFullScreen, for
    /// example when the window starts with WindowStyle None.
    /// </summary>
    private WindowState _beforeFullScreen = WindowState.Maximized;

    /// <summary>
    /// Creates the window and binds the resulting view-model when attached.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();
        Dialogs.LatinDigits(this);
        // Re-attach whenever the root DataContext is (re)assigned.
        DataContextChanged += (_, _) => Attach(DataContext as MainViewModel);
        // Built once at construction, before any view-model is attached.
        FillObjectsMenu();
    }

    /// <summary>
    /// Hooks the panel-visibility flags to the layout and paints the initial
    /// state.
    /// </summary>
    /// <param name="vm">The new value.</param>
    private void Attach(MainViewModel? vm)
    {
        if (_vm != null)
        {
            // Unhooks the previous view-model so a replaced DataContext no longer drives this
            // window's layout.
            _vm.PropertyChanged -= OnVmChanged;
        }
        _vm = vm;
        if (vm == null)
        {
            return;
        }
        vm.PropertyChanged += OnVmChanged;
        // Paints the layout for the new view-model's current flags straight away, without waiting
        // for a change event, and fills the pinned bar, which was built before any view-model.
        ApplyPanels();
        FillFavorites();
    }

    /// <summary>
    /// Reapplies the layout when a panel-visibility flag changes.
    /// </summary>
    /// <param name="sender">Event source.</param>
    /// <param name="e">Event data.</param>
    private void OnVmChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only the three panel flags and the notice are handled; every other property change is
        // ignored here.
        if (e.PropertyName is nameof(MainViewModel.ShowMarketWatch) or nameof(MainViewModel.ShowToolbox) or nameof(MainViewModel.ShowNavigator))
        {
            ApplyPanels();
        }
        else if (e.PropertyName == nameof(MainViewModel.Notice))
        {
            // Only a non-empty notice is announced.
            var notice = _vm?.Notice;
            if (!string.IsNullOrEmpty(notice))
            {
                // Deferred so the binding has pushed the new text into NoticeText before the
                // live-region event is raised; otherwise a screen reader could read the previous
                // notice.
                Dispatcher.BeginInvoke(AnnounceNotice);
            }
        }
    }

    /// <summary>
    /// Tells screen readers that the notice text changed.
    /// </summary>
    private void AnnounceNotice()
    {
        // FromElement returns null until an automation peer exists for the element, so one is
        // created on demand.
        var peer = UIElementAutomationPeer.FromElement(NoticeText)
            ?? UIElementAutomationPeer.CreatePeerForElement(NoticeText);
        peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
    }

    /// <summary>
    /// Applies the panel-visibility flags to the grid layout, keeping the
    /// remembered splitter sizes.
    /// </summary>
    private void ApplyPanels()
    {
        if (_vm == null)
        {
            return;
        }
        // Sizes are captured before any column or row is set to zero. A panel that is already
        // collapsed measures at most 40, so RememberSizes leaves the last real size in settings.
        RememberSizes();
        var settings = _vm.Settings;
        var leftVisible = _vm.ShowMarketWatch || _vm.ShowNavigator;
        // The saved width is floored at 220. A column dragged to 150 is saved as 150 but comes
        // back at 220 the next time panels are applied.
        Work.ColumnDefinitions[0].Width = leftVisible ? new GridLength(Math.Max(220, settings.MarketWatchWidth)) : new GridLength(0);
        Work.ColumnDefinitions[1].Width = leftVisible ? new GridLength(4) : new GridLength(0);
        LeftPanel.Visibility = leftVisible ? Visibility.Visible : Visibility.Collapsed;
        LeftPanel.RowDefinitions[0].Height = _vm.ShowMarketWatch ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        LeftPanel.RowDefinitions[1].Height = _vm.ShowMarketWatch && _vm.ShowNavigator ? new GridLength(4) : new GridLength(0);
        // The navigator gets a fixed 120 beneath market watch, or the whole column when it is
        // shown alone.
        LeftPanel.RowDefinitions[2].Height = !_vm.ShowNavigator ? new GridLength(0) : _vm.ShowMarketWatch ? new GridLength(120) : new GridLength(1, GridUnitType.Star);
        Navigator.Visibility = _vm.ShowNavigator ? Visibility.Visible : Visibility.Collapsed;
        // Same floor as the column width: a saved height of 90 is reapplied as 140.
        Work.RowDefinitions[2].Height = _vm.ShowToolbox ? new GridLength(Math.Max(140, settings.ToolboxHeight)) : new GridLength(0);
        Work.RowDefinitions[1].Height = _vm.ShowToolbox ? new GridLength(4) : new GridLength(0);
        MarketWatch.Visibility = _vm.ShowMarketWatch ? Visibility.Visible : Visibility.Collapsed;
        Toolbox.Visibility = _vm.ShowToolbox ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Saves the current splitter sizes so layout changes persist.
    /// </summary>
    private void RememberSizes()
    {
        if (_vm == null)
        {
            return;
        }
        if (Work.ColumnDefinitions[0].ActualWidth > 40)
        {
            _vm.Settings.MarketWatchWidth = Work.ColumnDefinitions[0].ActualWidth;
        }
        if (Work.RowDefinitions[2].ActualHeight > 40)
        {
            _vm.Settings.ToolboxHeight = Work.RowDefinitions[2].ActualHeight;
        }
    }

    /// <summary>
    /// Saves the window placement before the window closes.
    /// </summary>
    /// <param name="e">Event data.</param>
    protected override void OnClosing(CancelEventArgs e)
    {
        // Splitter sizes are saved even in full screen, where placement is skipped.
        RememberSizes();
        // WindowStyle None means full screen. Placement and the maximized flag are then left as
        // last saved, so the full-screen bounds are never stored.
        if (_vm != null && WindowStyle != WindowStyle.None)
        {
            // Never persist an empty or undersized placement; that could make
            // the window reopen invisibly small.
            var bounds = WindowState == WindowState.Normal
                ? new Rect(Left, Top, Width, Height)
                : RestoreBounds;
            if (!bounds.IsEmpty && bounds.Width >= 600)
            {
                _vm.Settings.WindowLeft = bounds.Left;
                _vm.Settings.WindowTop = bounds.Top;
                _vm.Settings.WindowWidth = bounds.Width;
                _vm.Settings.WindowHeight = bounds.Height;
            }
            // Stored separately from the rectangle, so a reopened window can take its normal
            // bounds and then maximize.
            _vm.Settings.WindowMaximized = WindowState == WindowState.Maximized;
        }
        base.OnClosing(e);
    }

    /// <summary>
    /// Handles the window's keyboard shortcuts.
    /// </summary>
    /// <param name="e">Event data.</param>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        // The base handler runs first. F11 is then claimed whether or not an earlier handler
        // marked the key as handled.
        base.OnKeyDown(e);
        if (e.Key == Key.F11)
        {
            ToggleFullScreen();
            e.Handled = true;
        }
    }

    /// <summary>
    /// Intercepts the accounts-menu shortcut before a focused chart control
    /// can take it.
    /// </summary>
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        // With Alt held WPF reports Key.System and puts the letter in SystemKey.
        if (e.SystemKey == Key.X && Keyboard.Modifiers == ModifierKeys.Alt)
        {
            OpenAccountsMenu();
            e.Handled = true;
            return;
        }

        base.OnPreviewKeyDown(e);
    }

    /// <summary>
    /// Toggles full screen.
    /// </summary>
    /// <param name="sender">Event source.</param>
    /// <param name="e">Event data.</param>
    private void OnFullScreen(object sender, RoutedEventArgs e) => ToggleFullScreen();

    /// <summary>
    /// Builds a menu item that invokes the supplied action when clicked.
    /// </summary>
    /// <param name="header">Item header text.</param>
    /// <param name="click">Click handler.</param>
    /// <param name="isChecked">Initial checked state.</param>
    /// <returns>The menu item.</returns>
    private static MenuItem Item(string header, Action click, bool isChecked = false)
    {
        var item = new MenuItem { Header = header, IsChecked = isChecked };
        item.Click += (_, _) => click();
        return item;
    }

    /// <summary>
    /// Builds a disabled placeholder item labelled with the current language's
    /// localization resource.
    /// </summary>
    /// <returns>The menu item.</returns>
    private static MenuItem Empty() => new() { Header = Localization.Loc.Get("NoSaved"), IsEnabled = false };

    /// <summary>
    /// Repopulates the templates menu each time it opens.
    /// </summary>
    /// <param name="sender">Event source.</param>
    /// <param name="e">Event data.</param>
    private void OnTemplatesOpened(object sender, RoutedEventArgs e)
    {
        var vm = _vm;
        // SubmenuOpened bubbles up from the nested Default and Delete submenus. Without the
        // OriginalSource check, opening one of them would clear and rebuild this menu while it is
        // in use.
        if (vm == null || sender is not MenuItem menu || e.OriginalSource != menu)
        {
            return;
        }
        menu.Items.Clear();
        menu.Items.Add(Item(Localization.Loc.Get("SaveTemplate"), () => vm.SaveTemplateCommand.Execute(null)));
        menu.Items.Add(new Separator());
        var names = vm.TemplateNames;
        foreach (var name in names)
        {
            menu.Items.Add(Item(name, () => vm.ApplyTemplate(name)));
        }
        // With no saved templates, the Default and Delete submenus are left out.
        if (names.Count == 0)
        {
            menu.Items.Add(Empty());
        }
        else
        {
            menu.Items.Add(new Separator());
            var defaultMenu = new MenuItem { Header = Localization.Loc.Get("DefaultTemplateMenu") };
            // Checked when no default template is set.
            defaultMenu.Items.Add(Item(Localization.Loc.Get("NoneDefault"), () => vm.SetDefaultTemplate(null), vm.DefaultTemplate == null));
            foreach (var name in names)
            {
                defaultMenu.Items.Add(Item(name, () => vm.SetDefaultTemplate(name), vm.DefaultTemplate == name));
            }
            menu.Items.Add(defaultMenu);
            var deleteMenu = new MenuItem { Header = Localization.Loc.Get("DeleteMenu") };
            foreach (var name in names)
            {
                deleteMenu.Items.Add(Item(name, () => vm.DeleteTemplateAsync(name)));
            }
            menu.Items.Add(deleteMenu);
        }
    }

    /// <summary>
    /// Repopulates the accounts menu each time it opens.
    /// </summary>
    /// <param name="sender">Event source.</param>
    /// <param name="e">Event data.</param>
    private void OnAccountsOpened(object sender, RoutedEventArgs e)
    {
        var vm = _vm;
        if (vm == null || sender is not MenuItem menu || e.OriginalSource != menu)
        {
            return;
        }
        menu.Items.Clear();
        // Every account currently opened in this window, one checkable row each.
        foreach (var row in vm.Accounts)
        {
            var label = Localization.Loc.Get(row.IsDemo ? "DemoShort" : "LiveShort");
            var item = Item($"{row.Title}  ·  {row.Account.ServerName}  ·  {label}", () => vm.SwitchAccountCommand.Execute(row), row.IsCurrent);
            menu.Items.Add(item);
        }
        // The separator appears only when account rows sit above it.
        if (vm.Accounts.Count > 0)
        {
            menu.Items.Add(new Separator());
        }
        menu.Items.Add(Item(Localization.Loc.Get("AddAccount"), () => vm.AddAccountCommand.Execute(null)));
        menu.Items.Add(Item(Localization.Loc.Get("OpenDemoAccount"), () => vm.OpenDemoAccountCommand.Execute(null)));
        menu.Items.Add(Item(Localization.Loc.Get("SignIn"), () => vm.SignInDialogCommand.Execute(null)));
        // Sign-out rows are offered only while an account is signed in.
        if (vm.HasAccount)
        {
            menu.Items.Add(new Separator());
            menu.Items.Add(Item(Localization.Loc.Get("SignOut"), () => vm.SignOutCommand.Execute(null)));
            menu.Items.Add(Item(Localization.Loc.Get("SignOutAll"), () => vm.SignOutAllDevicesCommand.Execute(null)));
        }
    }

    /// <summary>
    /// Opens the accounts menu programmatically by focusing it and opening
    /// its submenu.
    /// </summary>
    private void OpenAccountsMenu()
    {
        // Focus goes to the menu item first so keyboard input follows the submenu that opens.
        AccountsMenu.Focus();
        AccountsMenu.IsSubmenuOpen = true;
    }

    /// <summary>
    /// Repopulates the profiles menu each time it opens.
    /// </summary>
    /// <param name="sender">Event source.</param>
    /// <param name="e">Event data.</param>
    private void OnProfilesOpened(object sender, RoutedEventArgs e)
    {
        var vm = _vm;
        if (vm == null || sender is not MenuItem menu || e.OriginalSource != menu)
        {
            return;
        }
        menu.Items.Clear();
        menu.Items.Add(Item(Localization.Loc.Get("SaveProfile"), () => vm.SaveProfileCommand.Execute(null)));
        menu.Items.Add(new Separator());
        var names = vm.ProfileNames;
        foreach (var name in names)
        {
            menu.Items.Add(Item(name, () => vm.LoadProfile(name)));
        }
        if (names.Count == 0)
        {
            menu.Items.Add(Empty());
            // With no saved profiles, the Delete submenu is left out.
            return;
        }
        menu.Items.Add(new Separator());
        var deleteMenu = new MenuItem { Header = Localization.Loc.Get("DeleteMenu") };
        foreach (var name in names)
        {
            deleteMenu.Items.Add(Item(name, () => vm.DeleteProfileAsync(name)));
        }
        menu.Items.Add(deleteMenu);
    }

    /// <summary>
    /// Opens a button's context menu beneath the button when it is clicked.
    /// </summary>
    /// <param name="sender">Event source.</param>
    /// <param name="e">Event data.</param>
    private void OnOpenMenu(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement button && button.ContextMenu is { } menu)
        {
            // A context menu sits outside the button's visual tree and does not inherit its
            // DataContext, so it is handed over before opening.
            menu.DataContext = button.DataContext;
            menu.PlacementTarget = button;
            menu.Placement = PlacementMode.Bottom;
            menu.IsOpen = true;
        }
    }

    /// <summary>
    /// Switches the window between its normal and borderless full-screen states.
    /// </summary>
    private void ToggleFullScreen()
    {
        // Full screen is detected by the borderless style alone; no separate flag is kept.
        if (WindowStyle == WindowStyle.None)
        {
            WindowStyle = WindowStyle.SingleBorderWindow;
            WindowState = _beforeFullScreen;
        }
        else
        {
            // Remembered so leaving full screen returns to maximized or normal as before.
            _beforeFullScreen = WindowState;
            WindowStyle = WindowStyle.None;
            WindowState = WindowState.Normal;
            // Passing through Normal forces a fresh maximize under the borderless style. If the
            // window was already maximized, assigning Maximized alone would be no change, and the
            // window would keep the bounds it had with a border.
            WindowState = WindowState.Maximized;
        }
    }
}
