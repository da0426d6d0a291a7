/*
 * A single-instance window for writing, compiling, running, backtesting, importing and exporting
 * algos, which are indicators and robots. The constructor builds the layout and routes editor and
 * name edits to StudioDraft. It then opens the first library entry, or the indicator template when
 * there is none. New, Import, Import other and library selection replace the editor content
 * through _draft.ReplaceAsync. CompileAsync always saves first, compiles, then briefly launches an
 * AlgoProcess to read the algo's meta; RunAsync and BacktestAsync both start from CompileAsync.
 * The methods share _id, which is null until the text has been saved, along with _lastCompile and
 * Diagnostics.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using BelraTor.Algo.Hosting;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Algo;
using BelraTor.Trader.Algo.Compat;
using BelraTor.Trader.Core;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;
using BelraTor.Trader.Windows.ViewModels;
using BelraTor.Trader.Windows.Views;

namespace BelraTor.Trader.Windows.Algo;

public sealed class AlgoStudioWindow : Window
{
    /// <summary>
    /// Size cap for ImportOther: 2 * 1024 * 1024 = 2,097,152 bytes. A larger file is never read;
    /// AlgoImport.Translate gets a string of spaces one character past the cap instead of the
    /// file's contents.
    /// </summary>
    const int ImportMaxBytes = 2 * 1024 * 1024;

    /// <summary>
    /// Starter source that New(true) puts in the editor. Its lines are joined with CRLF. It is algo
    /// code compiled by AlgoService at run time, not part of this project's build.
    /// </summary>
    const string TemplateRobot =
        "// A simple robot: buys when the fast average crosses above the slow one, sells when it crosses below.\r\n"
        + "// One position at a time, with a stop loss and a take profit in points.\r\n"
        + "[Robot(\"My crossing robot\")]\r\n"
        + "public class MyCrossingRobot : Robot\r\n"
        + "{\r\n"
        + "    [Parameter(\"Fast period\", Min = 1, Max = 200)]\r\n"
        + "    public int Fast { get; set; } = 10;\r\n"
        + "\r\n"
        + "    [Parameter(\"Slow period\", Min = 2, Max = 500)]\r\n"
        + "    public int Slow { get; set; } = 30;\r\n"
        + "\r\n"
        + "    [Parameter(\"Lots\", Min = 0.01, Max = 1, Step = 0.01)]\r\n"
        + "    public double Lots { get; set; } = 0.01;\r\n"
        + "\r\n"
        + "    [Parameter(\"Stop loss (points)\", Min = 0, Max = 10000)]\r\n"
        + "    public int StopPoints { get; set; } = 300;\r\n"
        + "\r\n"
        + "    [Parameter(\"Take profit (points)\", Min = 0, Max = 10000)]\r\n"
        + "    public int TakePoints { get; set; } = 600;\r\n"
        + "\r\n"
        + "    private DataSeries _fast;\r\n"
        + "    private DataSeries _slow;\r\n"
        + "\r\n"
        + "    protected override void OnStart()\r\n"
        + "    {\r\n"
        + "        _fast = Indicators.Ema(Bars.Close, Fast);\r\n"
        + "        _slow = Indicators.Ema(Bars.Close, Slow);\r\n"
        + "        Print($\"Started on {Symbol.Name} {Bars.Timeframe}\");\r\n"
        + "    }\r\n"
        + "\r\n"
        + "    protected override void OnBar()\r\n"
        + "    {\r\n"
        + "        // The bar that just closed is Count - 2; the new one (Count - 1) has only its first price.\r\n"
        + "        var closed = Bars.Count - 2;\r\n"
        + "        if (Positions.Count > 0)\r\n"
        + "        {\r\n"
        + "            return;\r\n"
        + "        }\r\n"
        + "\r\n"
        + "        if (Indicators.CrossedAbove(_fast, _slow, closed))\r\n"
        + "        {\r\n"
        + "            Trade(TradeType.Buy);\r\n"
        + "        }\r\n"
        + "        else if (Indicators.CrossedBelow(_fast, _slow, closed))\r\n"
        + "        {\r\n"
        + "            Trade(TradeType.Sell);\r\n"
        + "        }\r\n"
        + "    }\r\n"
        + "\r\n"
        + "    protected override void OnPositionClosed(Position position)\r\n"
        + "    {\r\n"
        + "        Print($\"Closed #{position.Id}: {position.NetProfit:0.00} {Account.Currency}\");\r\n"
        + "    }\r\n"
        + "\r\n"
        + "    private void Trade(TradeType type)\r\n"
        + "    {\r\n"
        + "        var buy = type == TradeType.Buy;\r\n"
        + "        var price = buy ? Symbol.Ask : Symbol.Bid;\r\n"
        + "        double? stop = StopPoints > 0 ? price + (buy ? -1 : 1) * StopPoints * Symbol.PointSize : null;\r\n"
        + "        double? take = TakePoints > 0 ? price + (buy ? 1 : -1) * TakePoints * Symbol.PointSize : null;\r\n"
        + "        var result = buy ? Buy(Lots, stop, take, \"cross\") : Sell(Lots, stop, take, \"cross\");\r\n"
        + "        Print(result.IsSuccessful ? $\"{type} {Lots} at {price}\" : $\"{type} refused: {result.Error}\");\r\n"
        + "    }\r\n"
        + "}";

    /// <summary>
    /// Starter source for New(false). The window also shows it at startup when the library is
    /// empty, and after the last entry is deleted.
    /// </summary>
    const string TemplateIndicator =
        "// A simple indicator: the average of the last closes, drawn on the price.\r\n"
        + "[Indicator(\"My average\", Overlay = true)]\r\n"
        + "public class MyAverage : Indicator\r\n"
        + "{\r\n"
        + "    [Parameter(\"Period\", Min = 1, Max = 500)]\r\n"
        + "    public int Period { get; set; } = 20;\r\n"
        + "\r\n"
        + "    [Output(\"Average\", Color = \"#F5A623\")]\r\n"
        + "    public OutputSeries Result { get; set; }\r\n"
        + "\r\n"
        + "    private DataSeries _average;\r\n"
        + "\r\n"
        + "    protected override void Initialize()\r\n"
        + "    {\r\n"
        + "        _average = Indicators.Sma(Bars.Close, Period);\r\n"
        + "    }\r\n"
        + "\r\n"
        + "    public override void Calculate(int index)\r\n"
        + "    {\r\n"
        + "        Result[index] = _average[index];\r\n"
        + "    }\r\n"
        + "}";

    /// <summary>
    /// The one open window. ShowStudio sets it and the Closed handler clears it, so Current is null
    /// while no studio is shown.
    /// </summary>
    static AlgoStudioWindow _open;
    readonly CodeEditor _editor;
    readonly ListBox _library, _running, _errors, _log;
    readonly TextBox _name;
    readonly TextBlock _status;
    readonly TabControl _tabs;
    readonly StackPanel _backtest;
    /// <summary>
    /// Library id of the algo in the editor, or null for text never saved (New, Load). SaveAsync
    /// passes it to Library.Save and stores the id that comes back.
    /// </summary>
    string _id;
    /// <summary>
    /// Tracks whether the editor differs from the library. It gets the current name and SaveAsync
    /// so it can save before content is replaced.
    /// </summary>
    readonly StudioDraft _draft;
    /// <summary>
    /// Set only after a compile whose process launched; New, Open and Load reset it so an older
    /// compile is not kept for new text.
    /// </summary>
    CompileResult _lastCompile;

    /// <summary>Only ShowStudio makes one.</summary>
    AlgoStudioWindow()
    {
        Title = Loc.Get("Algo_Menu");
        Width = 1180;
        Height = 760;
        MinWidth = 800;
        MinHeight = 500;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        FlowDirection = Loc.IsRtl ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        SetResourceReference(BackgroundProperty, "ChromeBrush");
        SetResourceReference(ForegroundProperty, "TextBrush");
        SetResourceReference(FontFamilyProperty, "UiFont");
        Dialogs.LatinDigits(this);

        // The controls are created before _draft and Build because Build wires their events and
        // the draft's name getter reads _name.
        _editor = new CodeEditor();
        _library = new ListBox();
        _running = new ListBox();
        _errors = new ListBox();
        _log = new ListBox();
        _name = new TextBox { Width = 220, VerticalContentAlignment = VerticalAlignment.Center };
        _status = new TextBlock
        {
            Margin = new Thickness(8, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        _tabs = new TabControl();
        _backtest = new StackPanel { Margin = new Thickness(10) };
        // Must exist before the TextChanged handlers and Build below, since both call into it.
        _draft = new StudioDraft(this, () => _name.Text, SaveAsync);
        // Typing in the editor or renaming marks the draft as edited. New, Open and Load set the
        // text first and then their own state, so theirs is the one that stays.
        _editor.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler((_, _) => _draft.Edited()));
        _name.TextChanged += (_, _) => _draft.Edited();
        // Build runs after every field is set, because it attaches handlers to the lists and uses
        // _draft.
        Content = Build();

        // The shortcuts the toolbar names.
        InputBindings.Add(new KeyBinding(new Relay(() => _ = SaveAsync()), Key.S, ModifierKeys.Control));
        // F7 compiles and F5 runs, matching the labels Build puts on the toolbar buttons.
        InputBindings.Add(new KeyBinding(new Relay(() => _ = CompileAsync()), Key.F7, ModifierKeys.None));
        InputBindings.Add(new KeyBinding(new Relay(() => _ = RunAsync()), Key.F5, ModifierKeys.None));
        // A closed window cannot be shown again, so the next ShowStudio builds a new one.
        Closed += (_, _) => _open = null;

        // Opens on the first saved algo, or on the indicator template when the library is empty.
        var first = AlgoService.Library.List().FirstOrDefault();
        if (first is not null)
        {
            // Open marks the draft as saved, so a freshly opened window starts unedited; New marks
            // it edited instead.
            Open(first.Id);
        }
        else
        {
            New(false);
        }
    }

    /// <summary>Single instance: shows the studio, or brings the open one to the front.</summary>
    public static AlgoStudioWindow ShowStudio()
    {
        // Only the first call constructs and shows a window; later calls activate the existing one
        // and return it.
        if (_open is null)
        {
            _open = new AlgoStudioWindow();
            _open.Show();
        }
        else
        {
            _open.Activate();
        }

        return _open;
    }

    public static AlgoStudioWindow Current => _open;

    public CodeEditor Editor => _editor;

    public string CurrentId => _id;

    /// <summary>
    /// The list last given to ShowDiagnostics; empty until then.
    /// </summary>
    public IReadOnlyList<AlgoDiagnostic> Diagnostics { get; private set; } = Array.Empty<AlgoDiagnostic>();

    /// <summary>
    /// Replaced by each backtest that returns a report; a failed backtest leaves the previous one.
    /// </summary>
    public BacktestReport LastBacktest { get; private set; }

    UIElement Build()
    {
        // The toolbar docks top and the status line docks bottom; the grid added last fills the
        // space between them.
        var dock = new DockPanel();

        var bar = new WrapPanel { Margin = new Thickness(6, 5, 6, 5) };
        // The New buttons go through ReplaceAsync, so the draft decides whether unsaved edits must
        // be handled before the template replaces them.
        bar.Children.Add(
            Tool(Loc.Get("Algo_NewIndicator"), () => _ = _draft.ReplaceAsync(() => New(false), false), glyph: "ico:Indicators")
        );
        bar.Children.Add(
            Tool(Loc.Get("Algo_NewRobot"), () => _ = _draft.ReplaceAsync(() => New(true), false), glyph: "\uE99A")
        );
        bar.Children.Add(Separator());
        bar.Children.Add(
            new TextBlock
            {
                Text = Loc.Get("Algo_Name"),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(4, 0, 6, 0),
            }
        );
        bar.Children.Add(_name);
        bar.Children.Add(Tool(Loc.Get("Algo_Save") + "  Ctrl+S", () => _ = SaveAsync(), glyph: "\uE74E"));
        bar.Children.Add(Separator());
        bar.Children.Add(Tool(Loc.Get("Algo_Compile") + "  F7", () => _ = CompileAsync(), glyph: "\uE943"));
        // Run is the only button passed primary = true.
        bar.Children.Add(Tool(Loc.Get("Algo_Run") + "  F5", () => _ = RunAsync(), true, "\uE768"));
        bar.Children.Add(Tool(Loc.Get("Algo_Backtest"), () => _ = BacktestAsync(), glyph: "\uE81C"));
        bar.Children.Add(Separator());
        bar.Children.Add(
            Tool(Loc.Get("Algo_Import"), () => _ = _draft.ReplaceAsync(Import, false), glyph: "\uE896")
        );
        bar.Children.Add(
            Tool(Loc.Get("Algo_ImportOther"), () => _ = _draft.ReplaceAsync(ImportOther, false), glyph: "\uE8E5")
        );
        bar.Children.Add(Tool(Loc.Get("Algo_Export"), () => _ = ExportAsync(), glyph: "\uE898"));
        bar.Children.Add(Tool(Loc.Get("Algo_Delete"), () => _ = DeleteAsync(), glyph: "\uE74D"));
        var toolbar = new Border
        {
            Child = bar,
            BorderThickness = new Thickness(0, 0, 0, 1),
        };
        toolbar.SetResourceReference(BackgroundProperty, "PanelBrush");
        toolbar.SetResourceReference(BorderBrushProperty, "LineBrush");
        DockPanel.SetDock(toolbar, Dock.Top);
        dock.Children.Add(toolbar);

        var statusBorder = new Border
        {
            Child = _status,
            Height = 24,
            BorderThickness = new Thickness(0, 1, 0, 0),
        };
        statusBorder.SetResourceReference(BackgroundProperty, "PanelBrush");
        statusBorder.SetResourceReference(BorderBrushProperty, "LineBrush");
        DockPanel.SetDock(statusBorder, Dock.Bottom);
        dock.Children.Add(statusBorder);

        // Library and robots on the left.
        var left = new Grid();
        // The first column is the 240-pixel side panel; the star column holds the editor and
        // output.
        left.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(240) });
        left.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        left.ColumnDefinitions.Add(new ColumnDefinition());

        var side = new Grid();
        // Side rows: library heading, library list (takes spare height), running-robots heading,
        // running list fixed at 170 pixels.
        side.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        side.RowDefinitions.Add(new RowDefinition());
        side.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        side.RowDefinitions.Add(new RowDefinition { Height = new GridLength(170) });
        side.Children.Add(Heading(Loc.Get("Algo_Library"), 0));
        _library.BorderThickness = new Thickness(0);
        _library.SetResourceReference(BackgroundProperty, "PanelBrush");
        // LoadLibrary selects the current entry, which raises this event again; the id == _id
        // check stops that from reopening the same algo.
        _library.SelectionChanged += async (_, _) =>
        {
            var item = _library.SelectedItem as ListBoxItem;
            if (item?.Tag is not string id || id == _id)
            {
                return;
            }

            // When the draft refuses the replacement, the list is rebuilt so the selection moves
            // back to the algo still in the editor.
            if (await _draft.ReplaceAsync(() => Open(id), false) == false)
            {
                LoadLibrary();
            }
        };
        Grid.SetRow(_library, 1);
        side.Children.Add(_library);
        side.Children.Add(Heading(Loc.Get("Algo_RunningRobots"), 2));
        _running.BorderThickness = new Thickness(0);
        _running.SetResourceReference(BackgroundProperty, "PanelBrush");
        // Selecting a running robot binds its log into the Log tab.
        _running.SelectionChanged += (_, _) => ShowRobotLog();
        Grid.SetRow(_running, 3);
        side.Children.Add(_running);

        // The running list is rebuilt whenever the robot collection changes. BeginInvoke runs the
        // rebuild on this window's dispatcher, whichever thread raised the event.
        AlgoService.Robots.CollectionChanged += (_, _) => Dispatcher.BeginInvoke(LoadRunning);
        LoadRunning();

        var sideBorder = new Border { Child = side, BorderThickness = new Thickness(0, 0, 1, 0) };
        sideBorder.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        left.Children.Add(sideBorder);

        // Editor above, output below.
        var right = new Grid();
        // The editor takes three parts of the height and the output one part, with at least 120
        // pixels. A 5-pixel splitter between them lets the user move the boundary.
        right.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
        right.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
        right.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star), MinHeight = 120 });
        right.Children.Add(_editor);
        var splitter = new GridSplitter
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Height = 5,
        };
        splitter.SetResourceReference(BackgroundProperty, "LineBrush");
        Grid.SetRow(splitter, 1);
        right.Children.Add(splitter);

        // Diagnostics and logs show code and numbers, so they stay left-to-right in a monospace
        // font even when the UI is right-to-left.
        _errors.FlowDirection = FlowDirection.LeftToRight;
        _errors.FontFamily = new FontFamily("Cascadia Mono, Consolas");
        _errors.BorderThickness = new Thickness(0);
        _errors.SetResourceReference(BackgroundProperty, "PanelBrush");
        _errors.SetResourceReference(ForegroundProperty, "TextBrush");
        _log.SetResourceReference(ForegroundProperty, "TextBrush");
        _log.BorderThickness = new Thickness(0);
        _log.SetResourceReference(BackgroundProperty, "PanelBrush");
        // Double-clicking a diagnostic moves the editor caret to its line and column.
        _errors.MouseDoubleClick += (_, _) =>
        {
            if (_errors.SelectedItem is AlgoDiagnostic d)
            {
                _editor.GoTo(d.Line, d.Column);
            }
        };
        _log.FlowDirection = FlowDirection.LeftToRight;
        _log.FontFamily = new FontFamily("Cascadia Mono, Consolas");
        // Tab order matters: index 0 Errors, 1 Log, 2 Backtest. SelectedIndex is set by these
        // numbers elsewhere, and ShowDiagnostics casts Items[0] as the Errors tab.
        _tabs.Items.Add(new TabItem { Header = Loc.Get("Algo_Errors"), Content = _errors });
        _tabs.Items.Add(new TabItem { Header = Loc.Get("Algo_Log"), Content = _log });
        _tabs.Items.Add(new TabItem { Header = Loc.Get("Algo_Backtest"), Content = new ScrollViewer { Content = _backtest, VerticalScrollBarVisibility = ScrollBarVisibility.Auto } });
        Grid.SetRow(_tabs, 2);
        right.Children.Add(_tabs);
        Grid.SetColumn(right, 2);
        left.Children.Add(right);

        dock.Children.Add(left);
        return dock;
    }

    /// <summary>
    /// The click action is wrapped in the button's Click handler. The glyph is handed to IconKit as
    /// given: either a single-character icon or an "ico:"-prefixed name.
    /// </summary>
    static Button Tool(string text, Action click, bool primary = false, string glyph = null)
    {
        var button = Dialogs.Button(text, primary, false, false);
        IconKit.SetGlyph(button, glyph);
        button.MinWidth = 0;
        button.Padding = new Thickness(10, 0, 10, 0);
        button.Margin = new Thickness(2, 0, 2, 0);
        button.Click += (_, _) => click();

        return button;
    }

    /// <summary>
    /// A 1-pixel vertical rule between toolbar groups.
    /// </summary>
    static UIElement Separator()
    {
        var rule = new Border { Width = 1, Margin = new Thickness(6, 3, 6, 3) };
        rule.SetResourceReference(BackgroundProperty, "LineBrush");

        return rule;
    }

    /// <summary>
    /// The returned label is already placed in the given row of the side grid.
    /// </summary>
    static TextBlock Heading(string text, int row)
    {
        var label = Dialogs.Label(text, "MutedBrush", 12);
        label.Margin = new Thickness(8, 8, 8, 4);
        label.FontWeight = FontWeights.SemiBold;
        Grid.SetRow(label, row);

        return label;
    }

    /// <summary>
    /// Rebuilds the library list from scratch. The origin suffix is a check mark for "signed:"
    /// origins, "?" for "unsigned", and nothing for anything else, such as the "local" that
    /// SaveAsync writes. The tooltip shows the kind and the modification time, converted to local
    /// time in a fixed yyyy-MM-dd HH:mm format.
    /// </summary>
    void LoadLibrary()
    {
        _library.Items.Clear();
        foreach (var entry in AlgoService.Library.List())
        {
            var origin =
                entry.Origin.StartsWith("signed:", StringComparison.Ordinal) ? "  ✓"
                : entry.Origin == "unsigned" ? "  ?"
                : string.Empty;
            var item = new ListBoxItem
            {
                Tag = entry.Id,
                Content = (entry.IsRobot ? "⚙" : "∿") + "  " + entry.Name + origin,
                ToolTip =
                    (entry.IsRobot ? Loc.Get("Algo_KindRobot") : Loc.Get("Algo_KindIndicator"))
                    + " · "
                    + entry.Modified.ToLocalTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                IsSelected = entry.Id == _id,
            };
            _library.Items.Add(item);
        }
    }

    /// <summary>
    /// Rebuilds every row, which drops any selection. Each row's Tag holds its RobotHost so
    /// ShowRobotLog can find it.
    /// </summary>
    void LoadRunning()
    {
        _running.Items.Clear();
        foreach (var robot in AlgoService.Robots)
        {
            var stop = Dialogs.Button(Loc.Get("Algo_Stop"), false, false, false);
            stop.MinWidth = 0;
            stop.Height = 22;
            stop.Padding = new Thickness(8, 0, 8, 0);
            // Each Stop button captures its own robot from the loop variable.
            stop.Click += async (_, _) => await robot.StopAsync();

            var row = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(stop, Dock.Right);
            row.Children.Add(stop);
            row.Children.Add(
                new TextBlock
                {
                    Text = robot.Title,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                }
            );

            _running.Items.Add(
                new ListBoxItem
                {
                    Content = row,
                    Tag = robot,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                }
            );
        }
    }

    void ShowRobotLog()
    {
        // Ignores an empty selection and any item whose Tag is not a RobotHost.
        if (_running.SelectedItem is not ListBoxItem { Tag: RobotHost robot })
        {
            return;
        }

        _log.ItemsSource = robot.Log;
        _tabs.SelectedIndex = 1;
    }

    /// <summary>
    /// Errors use DownBrush, anything else MutedBrush; the brush is a resource reference, so it
    /// follows theme changes.
    /// </summary>
    void SetStatus(string text, bool error = false)
    {
        _status.Text = text;
        _status.SetResourceReference(TextBlock.ForegroundProperty, error ? "DownBrush" : "MutedBrush");
    }

    /// <summary>
    /// The text is set before _draft.Edited, so the new template counts as edited and not as saved.
    /// LoadLibrary then clears the list selection, because _id is now null.
    /// </summary>
    void New(bool robot)
    {
        _id = null;
        _name.Text = robot ? Loc.Get("Algo_NewRobotName") : Loc.Get("Algo_NewIndicatorName");
        _editor.Text = robot ? TemplateRobot : TemplateIndicator;
        _draft.Edited();
        _lastCompile = null;
        ShowDiagnostics(Array.Empty<AlgoDiagnostic>());
        LoadLibrary();
        SetStatus(Loc.Get("Algo_FromTemplate"));
    }

    /// <summary>Loads one saved algo from the library.</summary>
    public void Open(string id)
    {
        // An unknown id returns without changing the editor or any state.
        var entry = AlgoService.Library.Find(id);
        if (entry is null)
        {
            return;
        }

        _id = id;
        _name.Text = entry.Name;
        _editor.Text = AlgoService.Library.Load(id);
        // The editor now matches the library copy, so the draft is marked saved after the text is
        // set.
        _draft.Saved();
        _lastCompile = null;
        ShowDiagnostics(Array.Empty<AlgoDiagnostic>());
        LoadLibrary();
        // A signed origin is read as colon-separated fields; "signed:A:B" passes A and B to
        // Algo_SignedBy.
        var origin =
            entry.Origin.StartsWith("signed:", StringComparison.Ordinal)
                ? Loc.Format(
                    "Algo_SignedBy",
                    entry.Origin.Split(':')[1],
                    entry.Origin.Split(':')[2]
                )
            : entry.Origin == "unsigned" ? Loc.Get("Algo_Unsigned")
            : string.Empty;
        SetStatus(
            (entry.IsRobot ? Loc.Get("Algo_KindRobot") : Loc.Get("Algo_KindIndicator"))
                + (origin.Length > 0 ? " · " + origin : string.Empty)
        );
    }

    /// <summary>Loads source for examples and tests without touching the library.</summary>
    public void Load(string name, string source)
    {
        // Nothing is written to the library. With _id null, the next SaveAsync, including the one
        // inside CompileAsync, creates a new entry.
        _id = null;
        _name.Text = name;
        _editor.Text = source;
        _draft.Edited();
        _lastCompile = null;
        ShowDiagnostics(Array.Empty<AlgoDiagnostic>());
    }

    /// <summary>
    /// Saves synchronously with origin "local" and returns an already completed task. That lets it
    /// serve as StudioDraft's save delegate and be awaited by CompileAsync and ExportAsync.
    /// </summary>
    public Task<AlgoEntry> SaveAsync()
    {
        var entry = AlgoService.Library.Save(_id, _name.Text, _editor.Text, "local");
        _id = entry.Id;
        _draft.Saved();
        LoadLibrary();
        SetStatus(Loc.Format("Algo_Saved", entry.Name));

        return Task.FromResult(entry);
    }

    /// <summary>Compiles what is in the editor. Null when there are errors; the editor marks their lines.</summary>
    public async Task<(CompileResult Compiled, MetaMsg Meta)?> CompileAsync()
    {
        // Flow: save, compile the editor text, show diagnostics, and stop on errors. On success it
        // launches the algo process only to read its meta, stores that meta, and disposes the
        // process.
        SetStatus(Loc.Get("Algo_Compiling"));
        // Saving first guarantees an id for LaunchAsync and SaveMeta. It also means every compile,
        // even a failing one, writes the text to the library.
        var entry = await SaveAsync();
        // The elapsed time shown in Algo_CompiledOk covers compiling and the process launch.
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        var compiled = await AlgoService.CompileAsync(_editor.Text);
        ShowDiagnostics(compiled.Diagnostics);
        if (!compiled.Success)
        {
            SetStatus(Loc.Format("Algo_CompileFailed", compiled.Errors.Count()), true);
            // Select the Errors tab: the user lands where the errors are.
            _tabs.SelectedIndex = 0;

            return null;
        }

        try
        {
            // The process is not kept: the finally block disposes it once the meta has been stored
            // and the result built.
            var process = await AlgoProcess.LaunchAsync(compiled, entry.Id);
            try
            {
                AlgoService.Library.SaveMeta(entry.Id, process.Meta);
                LoadLibrary();
                _lastCompile = compiled;
                SetStatus(
                    Loc.Format(
                        "Algo_CompiledOk",
                        process.Meta.Kind == "robot" ? Loc.Get("Algo_KindRobot") : Loc.Get("Algo_KindIndicator"),
                        process.Meta.Name,
                        process.Meta.Params.Length,
                        process.Meta.Outputs.Length,
                        stopwatch.ElapsedMilliseconds
                    )
                );

                return (compiled, process.Meta);
            }
            finally
            {
                await process.DisposeAsync();
            }
        }
        catch (AlgoStoppedException ex)
        {
            // Compiled, but the process did not come up: flagged in the editor.
            ShowDiagnostics([new AlgoDiagnostic(ex.Line, 1, "NTA200", AlgoService.EndText(ex), true)]);
            SetStatus(AlgoService.EndText(ex), true);

            return null;
        }
    }

    public async Task RunAsync()
    {
        // Compiling first means Run always uses the saved, current text. _id is set by that save,
        // and a failed compile ends here with its status already shown.
        var prepared = await CompileAsync();
        if (prepared is not (var compiled, var meta) || _id is null)
        {
            return;
        }

        // Both indicators and robots need the chart that is active in the main window.
        if (AppHost.Main.ActiveChart is not ChartViewModel chart)
        {
            SetStatus(Loc.Get("Algo_NoChart"), true);

            return;
        }

        var entry = AlgoService.Library.Find(_id);
        if (meta.Kind == "indicator")
        {
            // The chart finds the algo by "algo:" plus its library id. Parameters start at their
            // declared defaults, in meta order.
            var spec = IndicatorSpec.Of("algo:" + _id, null);
            spec.Params = meta.Params.Select(p => p.Default).ToArray();
            chart.AddIndicator(spec);
            SetStatus(Loc.Format("Algo_AddedToChart", meta.Name, chart.Layout.Symbol, chart.Timeframe.Name));

            return;
        }

        // A read-only session blocks only robots; indicators have already returned above.
        if (AppHost.Session.ReadOnly)
        {
            SetStatus(Loc.Get("ReadOnly_Robot"), true);

            return;
        }

        // Null means the user cancelled the start dialog.
        var start = await RobotStartDialog.AskAsync(meta, chart);
        if (start is null)
        {
            return;
        }

        try
        {
            var robot = await RobotHost.StartAsync(entry, compiled, chart, start.Parameters, start.Limits);
            // The new robot's log goes straight into the Log tab.
            _log.ItemsSource = robot.Log;
            _tabs.SelectedIndex = 1;
            SetStatus(Loc.Format("Algo_RobotStarted", robot.Title));
        }
        catch (Exception ex) when (ex is AlgoStoppedException or InvalidOperationException or ArgumentException)
        {
            SetStatus(ex is AlgoStoppedException stopped ? AlgoService.EndText(stopped) : ex.Message, true);
        }
    }

    /// <summary>Runs the robot over the loaded bars with the current session's symbols.</summary>
    public async Task<BacktestReport> BacktestAsync()
    {
        // Flow: compile, require a robot and an active chart with a symbol and at least 60 bars,
        // build settings from the session, run off the UI thread, then show the report.
        var prepared = await CompileAsync();
        if (prepared is not (var compiled, var meta))
        {
            return null;
        }

        if (meta.Kind != "robot")
        {
            SetStatus(Loc.Get("Algo_BacktestRobotsOnly"), true);

            return null;
        }

        // Sixty bars leave at least 10 bars to trade after the 50 warmup bars set below.
        if (AppHost.Main.ActiveChart is not ChartViewModel chart || chart.Symbol is null || chart.Series.Count < 60)
        {
            SetStatus(Loc.Get("Algo_BacktestNeedsBars"), true);

            return null;
        }

        var session = chart.Session;
        // Null when the session has no quote for the symbol; the spread then falls back to 0.
        var quote = session.Quotes.GetValueOrDefault(chart.Symbol.Id);
        const long balance = 1_000_000_000_000;
        // Leverage and stop-out fall back to 100 and 50 when the session reports zero or less.
        // Symbols and quotes are copied into new dictionaries, so the background run does not
        // share the session's collections.
        var settings = new BacktestSettings
        {
            Code = compiled,
            Symbol = chart.Symbol,
            Bars = AlgoService.Bars(chart.Series, 0),
            Timeframe = chart.Timeframe.Name,
            SpreadPoints = quote is { Bid: > 0 } ? quote.Ask - quote.Bid : 0,
            Balance = balance,
            Currency = session.Currency,
            Leverage = session.Leverage > 0 ? session.Leverage : 100,
            StopOutPercent = session.StopOutLevel > 0 ? session.StopOutLevel : 50,
            Symbols = new Dictionary<int, SymbolInfo>(session.Symbols),
            Quotes = new Dictionary<int, Quote>(session.Quotes),
            Parameters = meta.Params.ToDictionary(p => p.Id, p => p.Default),
            WarmupBars = 50,
        };
        SetStatus(Loc.Get("Algo_BacktestRunning"));
        // Progress is created on the UI thread, so its callbacks run there and may set the status.
        // A fraction of 0.437 shows as 43.
        var progress = new Progress<double>(p => SetStatus(Loc.Format("Algo_BacktestProgress", (int)(p * 100))));

        try
        {
            // Task.Run keeps the backtest off the UI thread.
            var report = await Task.Run(() => Backtester.RunAsync(settings, progress));
            LastBacktest = report;
            ShowBacktest(report, chart.Symbol, chart, settings);
            _tabs.SelectedIndex = 2;
            // A non-null Ended means the run stopped early; its reason is shown in error colour
            // instead of the trade count.
            SetStatus(
                report.Ended is null ? Loc.Format("Algo_BacktestDone", report.Trades.Count) : AlgoService.EndText(report.Ended),
                report.Ended is not null
            );

            return report;
        }
        catch (AlgoStoppedException ex)
        {
            SetStatus(AlgoService.EndText(ex), true);

            return null;
        }
    }

    /// <summary>Shows the backtest summary, its trades and the rejected activations.</summary>
    void ShowBacktest(BacktestReport report, SymbolInfo symbol, ChartViewModel chart, BacktestSettings settings)
    {
        // Rebuilds the Backtest tab: title, a summary form, then one list holding the trades
        // followed by the rejected activations. The Log tab is pointed at the report's log.
        _backtest.Children.Clear();
        var currency = settings.Currency;
        // All money values are formatted by Fixed.Money and suffixed with the session currency the
        // backtest used.
        string money(long units) => Fixed.Money(units) + " " + currency;
        _backtest.Children.Add(
            Dialogs.Label(Loc.Format("Algo_BacktestTitle", symbol.Name, chart.Timeframe.Name, report.Bars, report.Ticks), "TextBrush", 13)
        );
        _backtest.Children.Add(Dialogs.Label(Loc.Get("Algo_BacktestEstimate"), "MutedBrush", 12));
        var grid = Dialogs.Form(
            (Loc.Get("Algo_BtStart"), LtrValue(money(report.StartBalance))),
            (Loc.Get("Algo_BtEnd"), LtrValue(money(report.EndBalance))),
            (Loc.Get("Algo_BtNet"), LtrValue(money(report.NetProfit))),
            (Loc.Get("Algo_BtTrades"), LtrValue(report.Trades.Count.ToString(CultureInfo.InvariantCulture))),
            (
                Loc.Get("Algo_BtWins"),
                LtrValue(
                    report.Trades.Count == 0
                        ? "—"
                        : $"{report.Wins} ({report.Wins * 100 / report.Trades.Count}%)"
                )
            ),
            (Loc.Get("Algo_BtDrawdown"), LtrValue(money(report.MaxDrawdown))),
            (Loc.Get("Algo_BtRefused"), LtrValue(report.Refused.ToString(CultureInfo.InvariantCulture))),
            (
                Loc.Get("Algo_BtRejectedActivations"),
                LtrValue(report.RejectedActivations.Count.ToString(CultureInfo.InvariantCulture))
            )
        );
        grid.Margin = new Thickness(0, 8, 0, 8);
        _backtest.Children.Add(grid);

        var trades = new ListBox
        {
            FlowDirection = FlowDirection.LeftToRight,
            FontFamily = new FontFamily("Cascadia Mono, Consolas"),
            MaxHeight = 220,
        };
        foreach (var trade in report.Trades)
        {
            // Columns: position id left-aligned in 4, side padded to 4 characters, lots
            // right-aligned in 6, profit right-aligned in 12. Times come from
            // FromUnixTimeMilliseconds and print at UTC offset zero, not local time.
            trades.Items.Add(
                $"#{trade.PositionId,-4} {(trade.Side == Side.Buy ? "BUY " : "SELL")} {Fixed.Lots(trade.Volume),6}  "
                    + $"{DateTimeOffset.FromUnixTimeMilliseconds(trade.OpenMs):yyyy-MM-dd HH:mm} {Fixed.Price(trade.OpenPrice, symbol.Digits)} → "
                    + $"{DateTimeOffset.FromUnixTimeMilliseconds(trade.CloseMs):yyyy-MM-dd HH:mm} {Fixed.Price(trade.ClosePrice, symbol.Digits)}  "
                    + $"{Fixed.Money(trade.Profit, true),12}  {trade.Reason}"
            );
        }
        foreach (var rejected in report.RejectedActivations)
        {
            var time = DateTimeOffset.FromUnixTimeMilliseconds(rejected.TimeMs);
            // Each rejection reason is localised through the key "Reject_" plus the reason.
            trades.Items.Add($"#{rejected.OrderId,-4} {time:yyyy-MM-dd HH:mm}  {Loc.Get("Reject_" + rejected.Reason)}");
        }
        _backtest.Children.Add(trades);
        _log.ItemsSource = report.Log;
    }

    /// <summary>
    /// Values stay left-to-right and left-aligned, so numbers and amounts read the same in
    /// right-to-left layouts.
    /// </summary>
    static TextBlock LtrValue(string text)
    {
        var block = Dialogs.Label(text, "TextBrush", 12);
        block.FlowDirection = FlowDirection.LeftToRight;
        block.HorizontalAlignment = HorizontalAlignment.Left;

        return block;
    }

    void ImportOther()
    {
        // Offers .cs, .mq4 and .mq5 files; cancelling the dialog changes nothing.
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Filter = Loc.Get("Algo_OtherFilter") + " (*.cs;*.mq4;*.mq5)|*.cs;*.mq4;*.mq5",
        };
        if (dialog.ShowDialog(this) != true)
        {
            return;
        }

        ImportOther(dialog.FileName);
    }

    /// <summary>Brings an indicator or a robot over from another platform, into the editor ready to compile.</summary>
    public void ImportOther(string path)
    {
        string text;
        try
        {
            // The size check comes before reading, so a file over the cap is never loaded into
            // memory. Read or access errors become an error status.
            text =
                new FileInfo(path).Length > ImportMaxBytes ? new string(' ', ImportMaxBytes + 1)
                : File.ReadAllText(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            SetStatus(ex.Message, true);

            return;
        }

        // The path goes to the translator along with the text; on failure only the first note, if
        // any, reaches the status.
        var imported = AlgoImport.Translate(text, path);
        if (!imported.Success)
        {
            SetStatus(
                Loc.Format("Algo_ImportOtherFailed", imported.From, imported.Notes.FirstOrDefault() ?? string.Empty),
                true
            );

            return;
        }

        // The file name without extension becomes the algo name. Load leaves _id null, so the
        // compile below saves the translation as a new library entry.
        Load(Path.GetFileNameWithoutExtension(path), imported.Source);
        // The log shows a header line naming the source platform and file, followed by every
        // translator note.
        _log.ItemsSource = new[] { Loc.Format("Algo_ImportedFrom", imported.From, Path.GetFileName(path)) }
            .Concat(imported.Notes)
            .ToList();
        _tabs.SelectedIndex = 1;
        SetStatus(Loc.Format("Algo_ImportedFromStatus", imported.From, imported.Notes.Count));
        // Compile the translation right away: whatever it cannot express surfaces as a compiler error line.
        _ = CompileAsync();
    }

    void Import()
    {
        // Only .ntalgo files go through Library.Import; foreign sources use ImportOther.
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Filter = Loc.Get("Algo_FileFilter") + " (*.ntalgo)|*.ntalgo",
        };
        if (dialog.ShowDialog(this) != true)
        {
            return;
        }

        try
        {
            var result = AlgoService.Library.Import(dialog.FileName);
            // A null Entry is reported as a tampered file, and the editor is left unchanged.
            if (result.Entry is null)
            {
                SetStatus(Loc.Get("Algo_ImportTampered"), true);

                return;
            }

            Open(result.Entry.Id);
            // Only a Valid signature shows the signer and fingerprint; every other signature state
            // gets the unsigned message.
            SetStatus(
                result.Signature == SignatureState.Valid
                    ? Loc.Format("Algo_ImportedSigned", result.Signer, result.Fingerprint)
                    : Loc.Get("Algo_ImportedUnsigned")
            );
        }
        catch (Exception ex) when (ex is InvalidDataException or IOException or JsonException)
        {
            SetStatus(ex.Message, true);
        }
    }

    async Task ExportAsync()
    {
        // Saving first makes the exported file hold the editor's current text under a library id.
        var entry = await SaveAsync();
        var sign = await Dialogs.PromptAsync(
            Loc.Get("Algo_Export"),
            Loc.Format("Algo_SignAs", AlgoService.Library.MyFingerprint()),
            string.Empty
        );
        // Null means the prompt was cancelled. An empty answer exports unsigned; a non-empty
        // answer is passed as the signing name.
        if (sign is null)
        {
            return;
        }

        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            FileName = entry.Name + ".ntalgo",
            Filter = Loc.Get("Algo_FileFilter") + " (*.ntalgo)|*.ntalgo",
        };
        if (dialog.ShowDialog(this) == true)
        {
            AlgoService.Library.Export(entry.Id, dialog.FileName, sign.Length > 0 ? sign : null);
            SetStatus(
                Loc.Format("Algo_Exported", Path.GetFileName(dialog.FileName))
                    + (sign.Length > 0 ? " · " + Loc.Format("Algo_SignedBy", sign, AlgoService.Library.MyFingerprint()) : string.Empty)
            );
        }
    }

    async Task DeleteAsync()
    {
        // Does nothing for text that was never saved, or when the user declines the confirmation.
        if (_id is null || !await Dialogs.ConfirmAsync(Loc.Format("Algo_DeleteAsk", _name.Text), null, true))
        {
            return;
        }

        AlgoService.Library.Delete(_id);
        _draft.Saved();
        // As in the constructor, moves to the first remaining entry, or to the indicator template
        // once the library is empty.
        var next = AlgoService.Library.List().FirstOrDefault();
        if (next is not null)
        {
            Open(next.Id);
        }
        else
        {
            New(false);
        }
    }

    /// <summary>
    /// Publishes the list through Diagnostics and the Errors tab. Only errors, not warnings, mark
    /// editor lines and count in the tab header; 3 errors and 2 warnings show "(3)".
    /// </summary>
    void ShowDiagnostics(IReadOnlyList<AlgoDiagnostic> diagnostics)
    {
        Diagnostics = diagnostics;
        _errors.ItemsSource = diagnostics;
        _editor.SetErrors(diagnostics.Where(d => d.IsError).Select(d => d.Line));
        var tab = (TabItem)_tabs.Items[0];
        tab.Header =
            diagnostics.Any(d => d.IsError)
                ? $"{Loc.Get("Algo_Errors")} ({diagnostics.Count(d => d.IsError)})"
                : Loc.Get("Algo_Errors");
    }

    /// <summary>
    /// A minimal ICommand for the key bindings: it can always execute, so CanExecuteChanged keeps
    /// no handlers.
    /// </summary>
    sealed class Relay(Action action) : ICommand
    {
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => action();
    }
}
