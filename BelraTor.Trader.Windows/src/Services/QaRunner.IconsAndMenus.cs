/*
 * Drives the main window through menus, the toolbar and the indicator picker to capture
 * screenshots and check icons. IconsAsync opens each menu level in turn and waits a few rendered
 * frames after every change. It captures the objects menu, the Fibonacci group and several picker
 * pages, then reads the shared IconKit.Missing set under a lock and records the result as a step.
 * MenusAsync opens only the requested top-level menus. Every opened menu or window is closed
 * before the next one opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BelraTor.Trader.Windows.Views;
using WpfButton = System.Windows.Controls.Button;

namespace BelraTor.Trader.Windows.Services
{
    public sealed partial class QaRunner
    {
        /// <summary>
        /// Opens every top-level menu and each submenu that has items of its own, takes the
        /// objects menu, the Fibonacci group of the drawing strip and the indicator picker, and
        /// then reports every icon that could not be found.
        /// </summary>
        async Task IconsAsync()
        {
            var window = AppHost.Window;
            foreach (var top in Find<MenuItem>(window).Where(m => m.Role == MenuItemRole.TopLevelHeader).ToList())
            {
                top.IsSubmenuOpen = true;
                await Frames(3);

                // Only submenus that have children of their own are opened; leaf items are left
                // alone.
                foreach (var sub in top.Items.OfType<MenuItem>().Where(m => m.HasItems).ToList())
                {
                    sub.IsSubmenuOpen = true;
                    await Frames(2);

                    if (sub.Name == "ObjectsMenu")
                    {
                        // First throws if ObjectsMenu has no MenuItem children, which stops the
                        // whole pass.
                        var first = sub.Items.OfType<MenuItem>().First();
                        first.IsSubmenuOpen = true;
                        await Frames(3);
                        await ShotWithMenu(new ContextMenu(), "icons-objects-menu.png");
                        first.IsSubmenuOpen = false;
                    }

                    sub.IsSubmenuOpen = false;
                }

                top.IsSubmenuOpen = false;
            }

            var fibonacci = Find<WpfButton>(window).FirstOrDefault(b => b.Tag as string == "Fibonacci");
            Step("drawing strip on the toolbar", fibonacci is not null,
                fibonacci is null ? "no Fibonacci button" : "Fibonacci and the other groups");
            if (fibonacci is not null)
            {
                // Click is raised directly on the button, and the group's context menu is closed
                // afterwards if it has one.
                fibonacci.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, fibonacci));
                await Frames(4);
                await ShotWithMenu(new ContextMenu(), "icons-toolbar-fibonacci.png");
                if (fibonacci.ContextMenu is { } group)
                {
                    group.IsOpen = false;
                }

                await Frames(2);
            }

            var chart = Main.ActiveChart;
            if (chart is not null)
            {
                // The open windows are recorded before the dialog shows, so the picker is found as
                // the one window not in this set.
                var before = Application.Current.Windows.OfType<Window>().ToHashSet();
                // The show task is held rather than awaited here, so the picker can be driven
                // while it is open.
                var showing = IndicatorsDialog.ShowAsync(chart);
                await Frames(10);

                var picker = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => !before.Contains(w));
                Step("indicator picker opens", picker is not null, picker?.Title ?? "not open");

                // The picker lays itself out a few frames after it shows.
                for (var tries = 0;
                     picker is not null && ((picker.Content as FrameworkElement)?.ActualWidth ?? 0d) < 1d && tries < 150;
                     tries++)
                {
                    await Frames(2);
                }

                if (picker is not null)
                {
                    await ShotWindow(picker, "icons-indicators-0.png");

                    // First throws if the picker contains no ListBox.
                    var list = Find<ListBox>(picker).First();
                    foreach (var id in new[] { "bbands", "ichimoku", "rsi", "macd" })
                    {
                        // An id with no matching item is skipped, so no screenshot is taken for
                        // it.
                        var item = list.Items.OfType<ListBoxItem>().FirstOrDefault(i => i.Tag as string == id);
                        if (item is null)
                        {
                            continue;
                        }

                        list.SelectedItem = item;
                        list.ScrollIntoView(item);
                        await Frames(5);
                        await ShotWindow(picker, $"icons-indicators-{id}.png");
                    }

                    picker.Close();
                }

                // After the picker closes, this waits for the show task but gives up after two
                // seconds.
                await Task.WhenAny(showing, Task.Delay(2000));
            }

            await Frames(3);

            List<string> missing;
            // The lock is taken on the same set that other code adds to, and the copy is sorted
            // ordinally so the report comes out in a stable order.
            lock (IconKit.Missing)
            {
                missing = IconKit.Missing.OrderBy(t => t, StringComparer.Ordinal).ToList();
            }

            Step("every button and menu item has an icon", missing.Count == 0,
                missing.Count == 0 ? "none missing" : "missing: " + string.Join(" | ", missing));
        }

        /// <summary>
        /// Opens the main menus one at a time and takes each one that is asked for.
        /// </summary>
        async Task MenusAsync()
        {
            var menu = Find<Menu>(AppHost.Window).FirstOrDefault();
            // n is incremented before Want is checked, so each item keeps its position number. For
            // example, the third menu is always menu-3, even when menu-1 and menu-2 are not asked
            // for.
            var n = 0;
            // If there is no Menu, the loop runs over an empty list and nothing is captured.
            foreach (var item in menu?.Items.OfType<MenuItem>().ToList() ?? new List<MenuItem>())
            {
                if (!Want($"menu-{++n}"))
                {
                    continue;
                }

                item.IsSubmenuOpen = true;
                await Frames(4);
                await ScreenMenu($"menu-{n}", item);
                item.IsSubmenuOpen = false;
                await Frames(1);
            }
        }
    }
}
