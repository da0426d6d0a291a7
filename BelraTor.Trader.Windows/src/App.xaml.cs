using System.Windows;
using BelraTor.Trader.Windows.Services;
using BelraTor.Trader.Windows.Views;

namespace BelraTor.Trader.Windows;

/// <summary>
/// The desktop program: one copy per user and settings folder, the resources its windows look up,
/// and the theme their brushes come from.
/// </summary>
public partial class App : Application
{
    private readonly StartOptions _options;

    /// <summary>The brushes of the theme in use, swapped whole when the theme changes.</summary>
    private static ResourceDictionary? _theme;

    private App(StartOptions options)
    {
        _options = options;
        InitializeComponent();
    }

    [STAThread]
    public static int Main(string[] args)
    {
        var options = StartOptions.Parse(args);
        // The assist ticket comes on standard input, read once before any window is up.
        if (options.Assist) options.AssistTicket = AssistStart.ReadTicket();
        // A second launch only asks the running copy to come forward.
        if (!SingleInstance.TryTake(options.SettingsDir)) return 0;
        return new App(options).Run();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // A menu item that names a symbol shows that symbol's icon.
        IconKit.SymbolIcon = name => AppHost.Session.Symbols.Values.FirstOrDefault(s => s.Name == name) is { } info ? AssetIcons.For(info) : null;
        // Start reads Application.Current, so the application exists before it runs.
        AppHost.Start(_options);
        SingleInstance.ListenForShow(() => Dispatcher.InvokeAsync(AppHost.BringToFront));
    }

    /// <summary>Puts the brushes of a base theme, with the saved accent and candle colours, under every window.</summary>
    public static void ApplyTheme(string theme)
    {
        var brushes = ThemeKit.Build(theme, AppHost.Settings.Accent, AppHost.Settings.CandleColors);
        var merged = Current.Resources.MergedDictionaries;
        if (_theme is not null) merged.Remove(_theme);
        merged.Add(_theme = brushes);
    }
}
