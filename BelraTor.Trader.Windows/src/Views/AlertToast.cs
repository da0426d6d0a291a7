/*
 * pops up a topmost alert window near the owner's bottom-right corner. Show plays the alert sound,
 * flashes the owner, closes the oldest toasts until fewer than 4 remain, then takes the lowest
 * free stack slot. Open and Slots share the toasts' state, and the Closed handler drops a toast
 * from both, which frees its slot and lets the eviction loop end.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;

namespace BelraTor.Trader.Windows.Views;

// toast shown when a chart alert fires. 'Show Chart' loads the symbol into the active chart.
// up to 4 stack up so a burst of firings does not flood the screen
public static class AlertToast
{
    /// <summary>
    /// lets toasts appear while AppHost.IsQa is true; otherwise QA runs show none.
    /// </summary>
    public static bool ShowInQa { get; set; }

    public static void Show(string symbol, string text, string? title = null)
    {
        // no owner window means nowhere to anchor or flash, so nothing is shown.
        if (AppHost.IsQa && !ShowInQa || AppHost.Owner is not { } owner) return;

        TradeSounds.Play(TradeSounds.Sound.Alert);
        Flash(owner);
        while (Open.Count >= 4) Open[0].Close();

        Button open = Dialogs.Button(Loc.Get("ShowChart"), true, false, false);
        Button ok = Dialogs.Button(Loc.Get("OK"), false, false, true);
        StackPanel body = new();
        body.Children.Add(Dialogs.Label(text, "TextBrush", 13));
        body.Children.Add(Dialogs.Buttons([open, ok]));
        Window toast = Dialogs.Make(title ?? Loc.Get("AlertFiredTitle"), body, 360);
        toast.Topmost = true;
        // keeps focus on the main window so typing isn't taken by the toast.
        toast.ShowActivated = false;
        toast.WindowStartupLocation = WindowStartupLocation.Manual;
        // slot index is the lowest one that no open toast holds; 0
        // sits lowest.
        int at = 0;
        while (Slots.ContainsValue(at)) at++;
        toast.Loaded += (_, _) =>
        {
            // a maximized owner's Left/Top can't be used, so the work area's corner is taken
            // instead.
            double right = owner.WindowState == WindowState.Maximized ? SystemParameters.WorkArea.Right : owner.Left + owner.ActualWidth;
            double bottom = owner.WindowState == WindowState.Maximized ? SystemParameters.WorkArea.Bottom : owner.Top + owner.ActualHeight;
            toast.Left = right - toast.ActualWidth - 16;
            // each slot lifts the toast by its height plus 8; e.g. height 100, slot 1 gives bottom
            // - 108*2 - 40 = bottom - 256.
            toast.Top = bottom - (toast.ActualHeight + 8) * (at + 1) - 40;
        };
        toast.Closed += (_, _) =>
        {
            Open.Remove(toast);
            Slots.Remove(toast);
        };
        open.Click += (_, _) =>
        {
            AppHost.Main.ShowOnActiveChart(symbol);
            owner.Activate();
            toast.Close();
        };
        ok.Click += (_, _) => toast.Close();
        Open.Add(toast);
        Slots[toast] = at;
        toast.Show();
    }

    /// <summary>
    /// kept in opening order, so Open[0] is the oldest toast and the first one evicted.
    /// </summary>
    private static readonly List<Window> Open = [];

    private static readonly Dictionary<Window, int> Slots = new();

    /// <summary>
    /// field order and sizes follow the Win32 FLASHWINFO struct that FlashWindowEx reads.
    /// </summary>
    private struct FlashInfo
    {
        public uint Size;
        public nint Window;
        public uint Flags;
        public uint Count;
        public uint Timeout;
    }

    [DllImport("user32.dll", EntryPoint = "FlashWindowEx")]
    private static extern bool FlashWindowEx(ref FlashInfo info);

    private static void Flash(Window window)
    {
        // the window is already in front, so no flash is needed.
        if (window.IsActive) return;
        FlashInfo info = new()
        {
            Size = (uint)Marshal.SizeOf<FlashInfo>(),
            Window = new WindowInteropHelper(window).Handle,
            Flags = 15,
            Count = uint.MaxValue,
            Timeout = 0
        };
        FlashWindowEx(ref info);
    }
}
