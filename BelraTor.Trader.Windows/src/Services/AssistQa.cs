/*
 * Drives a scripted check of an assisting session and records it in the given folder. It waits for
 * symbols and quotes, takes a picture of the main window, places one minimum-volume market buy,
 * takes another picture, and appends session, banner, order and settings details to assist-qa.txt.
 * A handler on AssistEnded is attached before anything else, so whenever the session ends, a final
 * picture and a line giving the reason are also written. ShotAsync turns the window's content into
 * a PNG for both paths.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Views;

namespace BelraTor.Trader.Windows.Services;

/// <summary>
/// The hidden QA round-trip for an assisting session: wait for the prices, put a small market
/// order, shoot this window, and write what was seen. When the session ends, the window is shot
/// again and the way it ended is written down.
/// </summary>
public static class AssistQa
{
    public static async Task RunAsync(string dir)
    {
        System.IO.Directory.CreateDirectory(dir);
        TradingSession session = AppHost.Session;
        System.Text.StringBuilder log = new();
        // After the session ends, wait a moment, then take the last picture of the window.
        session.AssistEnded += reason =>
            Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
            {
                await Task.Delay(1200);
                await ShotAsync(System.IO.Path.Combine(dir, "06-trader-app-assist-ended.png"));
                System.IO.File.AppendAllText(System.IO.Path.Combine(dir, "assist-qa.txt"),
                    $"ended by the kitchen: {reason}; banner «{AppHost.Main.AssistText}»; state {session.State} {session.StateDetail}\n");
            });

        // Polls up to 100 times at 150 ms, about 15 seconds, and stops early once both Symbols and
        // Quotes hold entries; after the limit it carries on regardless.
        for (int i = 0; i < 100 && (session.Symbols.Count == 0 || session.Quotes.Count == 0); i++)
        {
            await Task.Delay(150);
        }

        await Task.Delay(2500);
        await ShotAsync(System.IO.Path.Combine(dir, "02-trader-app-assist-banner.png"));
        log.AppendLine($"signed in: {session.State}, account {session.Login}, group {session.Group}, assist session {session.Assist?.SessionId}, manager {session.Assist?.ManagerLogin} {session.Assist?.ManagerName}");
        log.AppendLine($"banner: «{AppHost.Main.AssistText}» · «{AppHost.Main.AssistDetail}»");

        // Prefers EURUSD when it has a quote, otherwise the first symbol with any quote; when no
        // symbol is quoted, the order step is skipped and only the picture follows.
        SymbolInfo? symbol = session.Symbols.Values.FirstOrDefault(s => s.Name == "EURUSD" && session.Quotes.ContainsKey(s.Id))
            ?? session.Symbols.Values.FirstOrDefault(s => session.Quotes.ContainsKey(s.Id));
        if (symbol is not null)
        {
            OrderOutcome result = await session.PlaceOrderAsync(Ids.New(), symbol.Id, OrderType.Market, Side.Buy, symbol.MinVolume, 0, 0, 0, null);
            // The outcome is logged whether the order was accepted or not.
            log.AppendLine($"order: buy {Fixed.Lots(symbol.MinVolume)} {symbol.Name}: accepted {result.Accepted} {result.Reason} position {result.PositionId} deal {result.DealId}");
            await Task.Delay(2000);
        }

        await ShotAsync(System.IO.Path.Combine(dir, "03-trader-app-assist-order.png"));

        log.AppendLine($"saved accounts in this app: {AppHost.Settings.Accounts.Count}; last login kept: {AppHost.Settings.LastLogin}; settings written: {!AppHost.Settings.Ephemeral}");
        // Where this build keeps its settings.
        log.AppendLine($"settings folder: {AppHost.SettingsFolder}");
        // The collected lines go out in one append at the end, so a line from the ended handler
        // can land before them.
        System.IO.File.AppendAllText(System.IO.Path.Combine(dir, "assist-qa.txt"), log.ToString());
    }

    private static async Task ShotAsync(string path)
    {
        MainWindow? window = AppHost.Window;
        // Without a main window no picture file is created.
        if (window is null)
        {
            return;
        }

        // Awaiting an empty call at ApplicationIdle priority lets pending layout and rendering run
        // first, so the picture shows the current state.
        await Dispatcher.CurrentDispatcher.InvokeAsync(() => { }, DispatcherPriority.ApplicationIdle);
        DpiScale dpi = VisualTreeHelper.GetDpi(window);
        FrameworkElement root = (FrameworkElement)window.Content;
        // Pixel size is the layout size times the DPI scale, e.g. 1000 by 600 at 150% gives a 1500
        // by 900 bitmap.
        RenderTargetBitmap bitmap = new((int)(root.ActualWidth * dpi.DpiScaleX), (int)(root.ActualHeight * dpi.DpiScaleY), dpi.PixelsPerInchX, dpi.PixelsPerInchY, PixelFormats.Pbgra32);
        DrawingVisual visual = new();
        using (DrawingContext context = visual.RenderOpen())
        {
            if (window.FlowDirection == FlowDirection.RightToLeft)
            {
                // Flips the drawing horizontally, mapping x to width minus x, when the window
                // flows right to left.
                context.PushTransform(new MatrixTransform(-1, 0, 0, 1, root.ActualWidth, 0));
            }

            // The window background is drawn first so transparent areas of the content are filled
            // rather than left empty.
            context.DrawRectangle(window.Background, null, new Rect(0, 0, root.ActualWidth, root.ActualHeight));
            context.DrawRectangle(new VisualBrush(root), null, new Rect(0, 0, root.ActualWidth, root.ActualHeight));
        }

        bitmap.Render(visual);
        PngBitmapEncoder encoder = new();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using System.IO.FileStream stream = System.IO.File.Create(path);
        encoder.Save(stream);
    }
}
