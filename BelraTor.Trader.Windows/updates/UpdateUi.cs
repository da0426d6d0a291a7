using System.Reflection;
using System.Windows;

namespace BelraTor.Updates.Wpf;

/// <summary>The app's two touch points with the updater: the service that checks, and the ready signal.</summary>
public static class UpdateUi
{
    private static bool _signalled;

    /// <summary>
    /// Starts the periodic check on the calling (UI) thread. Null when updating is off for this run or this
    /// build has no channel; a version that cannot be read also means no updates rather than an error.
    /// </summary>
    public static UpdateService? Start(bool disabled, Action<string> log)
    {
        if (disabled) return null;
        // The app's own version, as stamped at build time ("0.1.0", "0.1.0-dev", "0.1.0+commit").
        Assembly? app = Assembly.GetEntryAssembly();
        string text = app?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
            ?? app?.GetName().Version?.ToString() ?? "0.1.0";
        Version current;
        try { current = UpdateVersion.Parse(text); }
        catch (UpdateException ex)
        {
            log("update: off: " + ex.Message);
            return null;
        }
        UpdateService? service = UpdateService.ForApp(AppContext.BaseDirectory, current, log);
        service?.Start();
        return service;
    }

    /// <summary>
    /// Tells the updater that started this copy that it is up, once the window has rendered. Called for every
    /// (re)built main window; only the first render signals.
    /// </summary>
    public static void SignalReadyWhenShown(Window window)
    {
        if (_signalled) return;
        window.ContentRendered += (_, _) =>
        {
            if (_signalled) return;
            _signalled = true;
            UpdateReady.Signal();
        };
    }
}
