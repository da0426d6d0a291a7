using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

namespace BelraTor.Trader.Windows.Views;

/// <summary>
/// Layout and visual constants shared by every settings screen, so the settings
/// panels read as one design system:
/// <list type="bullet">
/// <item>every form row is one label column, then a field that fills the rest,
///       and <see cref="Align"/> gives all label columns in a tree one width;</item>
/// <item>every field is ONE component height, so rows line up;</item>
/// <item>sections are bordered cards with an icon header.</item>
/// </list>
/// </summary>
public static class Ui
{
    /// <summary>
    /// The single control height used by every form field.
    /// </summary>
    public const double FieldHeight = 30;

    /// <summary>
    /// Vertical gap between form rows.
    /// </summary>
    public const double RowGap = 8;

    public const double CardGap = 10;
    public const double LabelGap = 14;
    public const double IconSize = 16;
    public const double IconGap = 8;

    /// <remarks>
    /// True on a form row, and only form rows: <see cref="Align"/> finds these and
    /// pads their label columns to one shared width.
    /// </remarks>
    public static readonly DependencyProperty FormRowProperty =
        DependencyProperty.RegisterAttached("FormRow", typeof(bool), typeof(Ui), new PropertyMetadata(false));
    /// <summary>Marks an icon + text control, i.e. one <see cref="IconText"/> built.</summary>
    public const string IconTextTag = "ui:icontext";

    /// <summary>
    /// The padding every card uses; <see cref="Note"/> takes its horizontal insets from it.
    /// </summary>
    public static readonly Thickness CardPadding = new(16, 14, 16, 8);

    public static bool GetFormRow(DependencyObject element) => (bool)element.GetValue(FormRowProperty);
    public static void SetFormRow(DependencyObject element, bool value) => element.SetValue(FormRowProperty, value);

    /// <summary>
    /// The same icon vocabulary the rest of the app speaks.
    /// Tinted through a colour RESOURCE rather than a baked-in colour.
    /// </summary>
    public static FrameworkElement Icon(string glyph, string brush = "MutedBrush", double size = 14)
    {
        // The width is forced to IconSize whatever glyph size is asked for, so every icon takes
        // one slot and text after it starts at one x.
        var icon = IconKit.Make(glyph, size);
        icon.Width = IconSize;
        icon.VerticalAlignment = VerticalAlignment.Center;
        // Only TextBlock and Path icons get tinted. A Path takes the brush on its stroke, so its
        // fill is left as IconKit made it.
        if (icon is TextBlock text)
        {
            text.TextAlignment = TextAlignment.Center;
            text.SetResourceReference(TextBlock.ForegroundProperty, brush);
        }
        else if (icon is Path path)
        {
            path.SetResourceReference(Shape.StrokeProperty, brush);
        }

        return icon;
    }

    /// <summary>
    /// An icon + text control: used by labels, check lines and tab headers.
    /// </summary>
    /// <remarks>
    /// A <see cref="DockPanel"/> with the icon docked left and top-aligned, so a
    /// wrapped text keeps the icon beside its first line.
    /// </remarks>
    public static DockPanel IconText(string glyph, string text, string brush = "TextBrush", string iconBrush = "MutedBrush", bool wrap = true)
    {
        var icon = Icon(glyph, iconBrush);
        icon.Margin = new Thickness(0, 0, IconGap, 0);
        icon.VerticalAlignment = VerticalAlignment.Top;
        icon.Margin = new Thickness(0, 2, IconGap, 0);
        var label = new TextBlock
        {
            Text = text,
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap
        };
        label.SetResourceReference(TextBlock.ForegroundProperty, brush);
        // LastChildFill gives the remaining width to the last child. The icon must be added first
        // and docked left so that the label is the child that fills.
        DockPanel.SetDock(icon, Dock.Left);
        var row = new DockPanel
        {
            LastChildFill = true,
            Children = { icon, label },
            Tag = IconTextTag
        };
        // The panel itself has no text, so it carries the name that screen readers announce.
        AutomationProperties.SetName(row, text);
        return row;
    }

    /// <summary>
    /// A field label with a small icon in front of it. A label with <b>no</b> icon
    /// is reported through <see cref="IconKit"/> and flagged for <see cref="UiAudit"/>
    /// instead of silently rendering bare.
    /// </summary>
    public static FrameworkElement Label(string text, string glyph = null)
    {
        // An explicit glyph wins, and the lookup by text is only a fallback. Null from both means
        // the label has no icon.
        var icon = glyph ?? IconKit.ForText(text);
        if (icon == null)
        {
            // The dialog must not fail on a label, but every missing icon is noted.
            IconKit.NoteMissing(text);
            var bare = Dialogs.Label(text, "MutedBrush", 12);
            bare.TextWrapping = TextWrapping.NoWrap;
            UiAudit.SetNoIcon(bare, true);
            return bare;
        }

        return IconText(icon, text, "MutedBrush", "MutedBrush", true);
    }

    /// <summary>
    /// Stretches a control across its row at the shared component height.
    /// </summary>
    public static T Field<T>(T element) where T : FrameworkElement
    {
        element.Height = FieldHeight;
        element.MinHeight = FieldHeight;
        // An explicit Width would override Stretch, so any width is cleared and the field fills
        // its column.
        element.Width = double.NaN;
        element.HorizontalAlignment = HorizontalAlignment.Stretch;
        element.VerticalAlignment = VerticalAlignment.Center;
        if (element is Control control)
        {
            control.VerticalContentAlignment = VerticalAlignment.Center;
        }
        // A local value outranks a style setter, so a styled TextBox keeps its own content
        // alignment.
        if (element is TextBox box && box.Style == null)
        {
            box.HorizontalContentAlignment = HorizontalAlignment.Left;
        }

        return element;
    }

    /// <summary>
    /// A settings form row: one label column, then the field filling the rest.
    /// <see cref="Align"/>, run once a dialog builds its surface, widens each
    /// row's label column to the widest among them, so every field on a page starts at
    /// one edge. A control field is sized by <see cref="Field{T}"/>; a <see cref="Panel"/> one
    /// takes its own height with its label pinned top-left.
    /// </summary>
    public static Grid Row(string text, FrameworkElement field, string glyph = null)
    {
        var grid = new Grid { Margin = new Thickness(0, 0, 0, RowGap) };
        SetFormRow(grid, true);
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var label = Label(text, glyph);
        label.Margin = new Thickness(0, 0, LabelGap, 0);
        // Control fields share one height, so their label can centre. Taller fields get a label
        // pinned to the top.
        label.VerticalAlignment = field is Control ? VerticalAlignment.Center : VerticalAlignment.Top;

        if (field is Control)
        {
            Field(field);
        }
        else if (field is Panel)
        {
            // This replaces the margin set above and keeps LabelGap. Fields that are neither a
            // Control nor a Panel keep a top-aligned label with no top offset and are not sized by
            // Field.
            label.Margin = new Thickness(0, 6, LabelGap, 0);
        }

        // Any margin the caller set on the field is discarded, so the field starts right at the
        // label column's edge.
        field.Margin = new Thickness(0);
        Grid.SetColumn(field, 1);

        grid.Children.Add(label);
        grid.Children.Add(field);
        return grid;
    }

    /// <summary>
    /// A settings check line: an icon + label as the check box content.
    /// </summary>
    public static CheckBox Check(string text, string glyph, bool value)
    {
        var box = new CheckBox();
        box.Content = IconText(glyph, text);
        box.IsChecked = value;
        box.VerticalContentAlignment = VerticalAlignment.Center;
        // The right margin of 12 spaces the columns when check boxes sit in Checks.
        box.Margin = new Thickness(0, 0, 12, 8);
        box.MinHeight = 22;
        IconKit.SetGlyph(box, "none");
        // The content is a panel, so the check box needs its own name for screen readers.
        AutomationProperties.SetName(box, text);
        return box;
    }

    public static UniformGrid Checks(int columns, params CheckBox[] boxes)
    {
        // Boxes fill the grid row by row in the order given. Every cell is as wide as the widest
        // box.
        var grid = new UniformGrid { Columns = columns };
        foreach (var box in boxes)
        {
            grid.Children.Add(box);
        }

        return grid;
    }

    /// <summary>
    /// A tab: every settings screen's sub-tab is this.
    /// </summary>
    public static TabItem Tab(string glyph, string title, UIElement content) =>
        new TabItem { Header = IconText(glyph, title, "TextBrush", "AccentBrush"), Content = content, MinWidth = 130 };

    /// <summary>
    /// Contextual text: a note on a tab, a card's status line, a disabled hint. Renders
    /// in the faint tier and wraps at the dialog width.
    /// </summary>
    public static TextBlock Note(string text)
    {
        var note = Dialogs.Label(text, "FaintBrush", 12);
        note.TextWrapping = TextWrapping.Wrap;
        // The note takes the card's 16 left and right insets, so its text lines up with card
        // content.
        note.Margin = new Thickness(CardPadding.Left, 2, CardPadding.Right, RowGap);
        return note;
    }

    /// <summary>
    /// A settings card: a rounded surface + border with a small icon and title
    /// header, hosting the given body content.
    /// </summary>
    public static Border Card(string glyph, string title, params UIElement[] content)
    {
        return Card(glyph, title, null, content);
    }

    public static Border Card(string glyph, string title, string subtitle, params UIElement[] content)
    {
        // The header always comes first, followed by the content in the order given.
        var row = new StackPanel { Children = { CardHead(glyph, title, subtitle) } };
        foreach (var element in content)
        {
            row.Children.Add(element);
        }

        return CardOf(row);
    }

    /// <summary>
    /// A card header: an accent icon and a semi-bold title, with an optional muted
    /// subtitle indented to the title's text edge.
    /// </summary>
    public static FrameworkElement CardHead(string glyph, string title, string subtitle = null)
    {
        var icon = Icon(glyph, "AccentBrush", IconSize);
        // This widens the icon from 16 to 18. With the CardGap of 10 after it, the title text
        // starts at 28, which is the subtitle indent below.
        icon.Width = 18;
        icon.Margin = new Thickness(0, 0, CardGap, 0);
        var heading = new TextBlock
        {
            Text = title,
            FontSize = 14,
            FontWeight = FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.NoWrap
        };
        heading.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
        var head = new StackPanel
        {
            Margin = new Thickness(0, 0, 0, 12),
            Children =
            {
                new StackPanel { Orientation = Orientation.Horizontal, Children = { icon, heading } }
            }
        };
        if (subtitle != null)
        {
            var sub = new TextBlock
            {
                Text = subtitle,
                FlowDirection = FlowDirection.LeftToRight,
                TextWrapping = TextWrapping.NoWrap
            };
            sub.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
            head.Children.Add(new Border
            {
                Child = sub,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(28, 4, 0, 0)
            });
        }

        return head;
    }

    public static Border CardOf(UIElement body)
    {
        var card = new Border
        {
            Child = body,
            CornerRadius = new CornerRadius(8),
            BorderThickness = new Thickness(1),
            Padding = CardPadding,
            Margin = new Thickness(0, 0, 0, CardGap)
        };
        // Resource references follow a brush change at run time, where a copied brush would not.
        card.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
        card.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        return card;
    }

    /// <summary>
    /// Pads every <see cref="Row"/> label to the widest one in the tree, so each
    /// field starts at the same x. Called after a dialog is built.
    /// </summary>
    public static void Align(DependencyObject root)
    {
        // Rows are found through the logical tree, so this works before the dialog is shown or
        // templated. Only grids carrying FormRow are padded; a row added after this call keeps its
        // Auto label column.
        var rows = Descendants(root).OfType<Grid>().Where(GetFormRow).ToList();
        // Max throws on an empty sequence, so a tree with no form rows must return here.
        if (rows.Count == 0)
        {
            return;
        }

        var widest = rows.Max(row =>
        {
            // Relies on Row adding the label before the field, which makes the label child 0.
            var label = (FrameworkElement)row.Children[0];
            // Measuring at infinite size gives the label's natural one-line width before any
            // layout pass. DesiredSize includes the LabelGap margin, so the shared column leaves
            // that gap too.
            label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return label.DesiredSize.Width;
        });
        foreach (var row in rows)
        {
            // Math.Ceiling stops fractional widths from blurring the field edge. For example, a
            // widest label of 87.3 gives every row a column of 88.
            row.ColumnDefinitions[0].Width = new GridLength(Math.Ceiling(widest));
        }
    }

    /// <param name="root">The root whose logical descendants are enumerated.</param>
    public static IEnumerable<DependencyObject> Descendants(DependencyObject root)
    {
        // Logical children can include plain strings, so only DependencyObjects are walked. The
        // walk is depth-first, with each parent yielded before its children.
        foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
        {
            yield return child;
            foreach (var nested in Descendants(child))
            {
                yield return nested;
            }
        }
    }

    /// <summary>
    /// A divider line above global actions.
    /// </summary>
    public static Border Footer(params UIElement[] content)
    {
        var stack = new StackPanel();
        foreach (var element in content)
        {
            stack.Children.Add(element);
        }

        // Only a top edge is drawn, which makes the divider above the actions.
        var border = new Border
        {
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(0, 0, 0, 0),
            Margin = new Thickness(0, 4, 0, 0)
        };
        border.Child = stack;
        border.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        return border;
    }
}
