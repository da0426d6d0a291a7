/*
 * Builds a modal list of the chart's drawings, one row each with a visibility box, the name, and
 * Edit and Delete buttons, above a footer that deletes them all after a confirmation. The local
 * Fill clears and rebuilds every row from chart.Drawings. Each handler that changes the set or a
 * name calls Fill again, so the rows follow the chart while the window is open.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Views;

/// <summary>
/// The objects list: every drawing on the chart's symbol, each shown or hidden by its box, edited or deleted;
/// and all of them deleted at once.
/// </summary>
public static class DrawingsDialog
{
    public static async Task ShowAsync(ChartViewModel chart)
    {
        if (AppHost.Owner is null) return;
        // The yield hands an unfinished task back to the caller at once; everything after it,
        // including the blocking ShowDialog, runs as the continuation.
        await Task.Yield();
        var rows = new StackPanel();

        void Fill()
        {
            rows.Children.Clear();
            foreach (var drawing in chart.Drawings.ToList())
            {
                // Delete works by this id, while the box and Edit act on the drawing object
                // itself.
                var id = drawing.Id;
                var shown = new CheckBox
                {
                    IsChecked = !drawing.Hidden, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0),
                    ToolTip = Loc.Get("ObjectVisibility"),
                };
                shown.Click += (_, _) =>
                {
                    // Remember runs before Hidden flips, so whatever it keeps sees the drawing as
                    // it was.
                    chart.Remember();
                    // An unchecked and an indeterminate box both hide the drawing.
                    drawing.Hidden = shown.IsChecked != true;
                    chart.Invalidate();
                };
                var name = new TextBlock
                {
                    Text = DrawingPropertiesDialog.Name(drawing),
                    VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis,
                };
                name.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
                var edit = Dialogs.Button(Loc.Get("Edit"));
                edit.Click += async (_, _) =>
                {
                    // Only a true result repaints and rebuilds the list, which picks up a changed
                    // name.
                    if (await DrawingPropertiesDialog.ShowAsync(chart, drawing)) { chart.Invalidate(); Fill(); }
                };
                var delete = Dialogs.Button(Loc.Get("Delete"));
                // A drawing the chart reports as locked gets a disabled Delete button.
                delete.IsEnabled = !chart.IsLocked(drawing);
                delete.Click += (_, _) =>
                {
                    chart.DeleteDrawing(id);
                    Fill();
                };
                edit.Margin = delete.Margin = new Thickness(6, 0, 0, 0);
                DockPanel.SetDock(shown, Dock.Left);
                DockPanel.SetDock(delete, Dock.Right);
                DockPanel.SetDock(edit, Dock.Right);
                // A DockPanel docks children in the order added, so Delete goes to the far right
                // and Edit to its left. The name, added last, fills the remaining width.
                rows.Children.Add(new DockPanel { Margin = new Thickness(0, 2, 0, 2), Children = { shown, delete, edit, name } });
            }
        }
        Fill();

        var deleteAll = Dialogs.Button(Loc.Get("DeleteAllObjects"));
        deleteAll.Click += async (_, _) =>
        {
            // With no drawings the button does nothing and asks nothing; otherwise the prompt
            // names the count and the symbol.
            if (chart.Drawings.Count == 0
                || !await Dialogs.ConfirmAsync(Loc.Format("ConfirmDeleteDrawings", chart.Drawings.Count, chart.Layout.Symbol), destructive: true))
                return;
            chart.DeleteAllDrawings();
            Fill();
        };
        var close = Dialogs.Button(Loc.Get("Close"), primary: true, isDefault: true, isCancel: true);
        var window = Dialogs.Make(Loc.Get("DrawingsList") + ": " + chart.Layout.Symbol, new StackPanel
        {
            Children =
            {
                new ScrollViewer { Content = rows, MaxHeight = 420, VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
                Ui.Footer(Dialogs.Buttons(deleteAll, close)),
            },
        }, 520);
        // This is wired after Make because the handler needs the window; Close is also the cancel
        // button, so Escape closes too.
        close.Click += (_, _) => window.Close();
        window.ShowDialog();
    }
}
