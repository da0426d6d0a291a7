/*
 * Builds the indicator window: a searchable catalog list on the left, and a preview, a parameter
 * form and an Apply button on the right. Below them a card lists the chart's indicators, each with
 * Edit and Delete. The closure variables picked, editing, values and color are the state these
 * parts share. Picking from the catalog sets add mode and Edit sets editing to its spec, while
 * ShowForm rebuilds the form and sets values and color for the Apply handler to read. ListOnChart
 * rebuilds the lower list after every add, save or removal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Indicators;
using BelraTor.Trader.Windows.Chart;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Views;

/// <summary>
/// The chart's indicators: the catalog to search and pick from, with a preview of the picked one on the chart's
/// bars, its parameters and colour, and the indicators already on the chart to edit or remove.
/// </summary>
public static class IndicatorsDialog
{
    public static async Task ShowAsync(ChartViewModel chart)
    {
        if (AppHost.Owner is null) return;
        await Task.Yield();
        string NameOf(IndicatorDef def) => Loc.IsArabic ? def.NameAr : def.NameEn;

        var search = new TextBox { Margin = new Thickness(0, 0, 0, 6) };
        var list = new ListBox { Height = 330 };
        var (builtins, others) = Catalog.Split(Catalog.Offered);
        // Built-in entries come first; each item's Tag keeps the definition id, which the search
        // and the selection handler look up again in the catalog.
        foreach (var def in builtins.Concat(others))
            list.Items.Add(new ListBoxItem { Content = NameOf(def), Tag = def.Id, ToolTip = def.Short });
        // The search matches the name in either language and the short name.
        search.TextChanged += (_, _) =>
        {
            // A blank search shows every item. Otherwise an item stays when any of its three
            // strings contains the trimmed text, ignoring case: 'ave' keeps one named 'Moving
            // Average'.
            var text = search.Text.Trim();
            foreach (ListBoxItem item in list.Items)
            {
                var def = Catalog.Find((string)item.Tag)!;
                item.Visibility = text.Length == 0 || new[] { def.NameAr, def.NameEn, def.Short }
                    .Any(n => n.Contains(text, StringComparison.CurrentCultureIgnoreCase)) ? Visibility.Visible : Visibility.Collapsed;
            }
        };

        var preview = new IndicatorPreview { Height = 170, Margin = new Thickness(0, 0, 0, 8) };
        preview.Show(null, null);
        var form = new StackPanel();
        var apply = Dialogs.Button(Loc.Get("Add"), primary: true);
        apply.IsEnabled = false;
        apply.HorizontalAlignment = HorizontalAlignment.Right;
        var onChart = new StackPanel();

        // What the form is for: a catalog indicator to add, or one of the chart's to change.
        IndicatorDef? picked = null;
        IndicatorSpec? editing = null;
        // ShowForm sets this to read the form's current numbers; it stays null until a form has
        // been shown, and Apply does nothing while it is.
        Func<double[]>? values = null;
        ColorButton? color = null;

        void ShowForm(IndicatorDef def, double[] parameters, string? chosenColor)
        {
            form.Children.Clear();
            var readers = new List<Func<double>>();
            // Every change of a number, a choice or the colour shows the preview again on the new values.
            void Again() => preview.Show(def, chart.PreviewBars(), values!(), color?.Hex);
            for (var i = 0; i < def.Params.Length; i++)
            {
                var param = def.Params[i];
                // A stored list shorter than the definition's parameters takes defaults for the
                // rest: with three parameters and two stored values, the third shows its default.
                var value = i < parameters.Length ? parameters[i] : param.Default;
                var label = Loc.IsArabic ? param.NameAr : param.NameEn;
                if ((Loc.IsArabic ? param.ChoicesAr : param.ChoicesEn) is { } choices)
                {
                    // The stored value is truncated to an index and held to the choices, so 5 with
                    // three choices selects the last one.
                    var box = new ComboBox { ItemsSource = choices, SelectedIndex = Math.Clamp((int)value, 0, choices.Length - 1) };
                    // No selection (-1) reads as the first choice.
                    readers.Add(() => Math.Max(0, box.SelectedIndex));
                    box.SelectionChanged += (_, _) => Again();
                    form.Children.Add(Ui.Row(label, box, "\uE8EF"));
                }
                else
                {
                    var box = Dialogs.NumberBox(value.ToString("0.#####", CultureInfo.InvariantCulture));
                    // What cannot be read keeps the value it had; the rest is held to the parameter's range.
                    readers.Add(() =>
                    {
                        // With Min 1, Max 500 and Integer set, '12.6' gives 13, '9999' gives 500,
                        // and 'abc' gives the value the form was built with.
                        var read = double.TryParse(box.Text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var typed) ? typed : value;
                        read = Math.Clamp(read, param.Min, param.Max);
                        return param.Integer ? Math.Round(read) : read;
                    });
                    box.TextChanged += (_, _) => Again();
                    form.Children.Add(Ui.Row(label, box, "\uE8EF"));
                }
            }
            // Each call runs every reader afresh, so values() returns the form's present contents
            // in parameter order.
            values = () => [.. readers.Select(read => read())];
            // The colour of the definition's first output, when it parses, goes to the picker
            // along with any colour already chosen.
            var theme = def.Outputs.Length > 0 ? ChartColors.TryParse(def.Outputs[0].Color) : null;
            color = ColorPicker.Button(chosenColor, theme, true);
            color.Changed += _ => Again();
            form.Children.Add(Ui.Row(Loc.Get("Color"), color, "\uE790"));
            Ui.Align(form);
            // The first preview uses the given parameters as they are, before any box is read
            // back.
            preview.Show(def, chart.PreviewBars(), parameters, chosenColor);
            apply.IsEnabled = true;
        }

        list.SelectionChanged += (_, _) =>
        {
            if (list.SelectedItem is not ListBoxItem { Tag: string id } || Catalog.Find(id) is not { } def) return;
            picked = def;
            // Picking from the catalog always leaves edit mode, so Apply adds a new indicator.
            editing = null;
            apply.Content = Loc.Get("Add");
            ShowForm(def, def.Defaults, null);
        };

        void ListOnChart()
        {
            onChart.Children.Clear();
            foreach (var spec in chart.Indicators.ToList())
            {
                var def = spec.Def;
                // A spec without a definition shows its raw id and gets a disabled Edit button; it
                // can still be removed.
                var name = new TextBlock
                {
                    Text = def is null ? spec.Id : NameOf(def) + "  " + def.Label(spec.Params),
                    VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis,
                };
                name.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
                var edit = Dialogs.Button(Loc.Get("Edit"));
                edit.IsEnabled = def is not null;
                edit.Click += (_, _) =>
                {
                    picked = def;
                    editing = spec;
                    apply.Content = Loc.Get("Save");
                    // Edit is disabled when def is null, so this runs only with a definition.
                    ShowForm(def!, spec.Params, spec.Color);
                };
                var remove = Dialogs.Button(Loc.Get("Delete"));
                remove.Click += (_, _) =>
                {
                    chart.RemoveIndicator(spec);
                    // Removing the spec being edited clears the form and disables Apply, so Save
                    // cannot write to an indicator no longer on the chart.
                    if (ReferenceEquals(editing, spec)) { editing = null; form.Children.Clear(); apply.IsEnabled = false; }
                    ListOnChart();
                };
                var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
                remove.Margin = edit.Margin = new Thickness(6, 0, 0, 0);
                DockPanel.SetDock(remove, Dock.Right);
                DockPanel.SetDock(edit, Dock.Right);
                row.Children.Add(remove);
                row.Children.Add(edit);
                row.Children.Add(name);
                onChart.Children.Add(row);
            }
        }
        ListOnChart();

        apply.Click += (_, _) =>
        {
            if (picked is null || values is null) return;
            // In edit mode the spec is changed in place and the chart is told through
            // IndicatorsChanged. In add mode a new spec is added on every press, so pressing Add
            // twice adds two indicators.
            if (editing is { } spec)
            {
                spec.Params = values();
                spec.Color = color?.Hex;
                chart.IndicatorsChanged();
            }
            else
                chart.AddIndicator(new IndicatorSpec { Id = picked.Id, Params = values(), Color = color?.Hex });
            ListOnChart();
        };

        var picker = new Grid { ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(260) }, new ColumnDefinition { Width = new GridLength(16) }, new ColumnDefinition() } };
        var left = new StackPanel { Children = { search, list } };
        var right = new StackPanel { Children = { preview, form, apply } };
        Grid.SetColumn(right, 2);
        picker.Children.Add(left);
        picker.Children.Add(right);

        var close = Dialogs.Button(Loc.Get("Close"), isCancel: true);
        var window = Dialogs.Make(Loc.Get("Indicators") + ": " + chart.Title, new StackPanel
        {
            Children =
            {
                picker,
                Ui.Card("ico:Indicators", chart.Title, new ScrollViewer
                {
                    Content = onChart, MaxHeight = 180, VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                }),
                Ui.Footer(Dialogs.Buttons(close)),
            },
        }, 760);
        close.Click += (_, _) => window.Close();
        window.Loaded += (_, _) => search.Focus();
        window.ShowDialog();
    }
}
