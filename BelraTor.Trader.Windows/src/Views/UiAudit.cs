using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BelraTor.Trader.Windows.Views;

/// <summary>
/// The self-test's reading of a drawn screen or menu: what a user would find wrong with it, one line of text per
/// problem. It reads what was drawn, so it runs on windows and menus that are open and laid out.
/// </summary>
public static class UiAudit
{
    /// <summary>A label that had to go without an icon (<see cref="Ui.Label"/> found none for its text).</summary>
    public static readonly DependencyProperty NoIconProperty =
        DependencyProperty.RegisterAttached("NoIcon", typeof(bool), typeof(UiAudit), new PropertyMetadata(false));

    /// <summary>Rows under this element may share one icon; it passes to every element inside.</summary>
    public static readonly DependencyProperty SameIconOkProperty =
        DependencyProperty.RegisterAttached("SameIconOk", typeof(bool), typeof(UiAudit),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

    public static void SetNoIcon(DependencyObject element, bool value) => element.SetValue(NoIconProperty, value);

    public static void SetSameIconOk(DependencyObject element, bool value) => element.SetValue(SameIconOkProperty, value);

    /// <summary>
    /// Every visible element under the root: labels, buttons and tabs without an icon, icons the icon fonts do not
    /// draw, text cut off by its box, and form rows of one panel that repeat the same icon.
    /// </summary>
    public static IEnumerable<string> Check(FrameworkElement root)
    {
        var problems = new List<string>();
        foreach (var element in Visible(root))
        {
            if ((bool)element.GetValue(NoIconProperty))
                problems.Add($"label without an icon: «{TextOf(element)}»");
            switch (element)
            {
                case ButtonBase button when button.TemplatedParent is null && IconKit.GetGlyph(button) is not "none" && !IconKit.HasIcon(button):
                    problems.Add($"button without an icon: «{button.Content}»");
                    break;
                case TabItem tab when !IconKit.HasIcon(tab):
                    problems.Add($"tab without an icon: «{tab.Header}»");
                    break;
                case TextBlock text when IconKit.IsGlyph(text.Text):
                    // Only the private use block comes from the icon fonts; arrows and symbols come from the text font.
                    if (text.Text.Any(c => c is >= '\xE000' and <= '\xF8FF' && !IconKit.Draws(c)))
                        problems.Add($"icon the icon fonts do not draw: U+{(int)text.Text[0]:X4}");
                    break;
                case TextBlock text when text.TextWrapping == TextWrapping.NoWrap && text.TextTrimming == TextTrimming.None
                                         && text.Text.Length > 0 && Width(text) > text.ActualWidth + 1:
                    problems.Add($"text cut off: «{text.Text}» needs {Width(text):0} px, has {text.ActualWidth:0}");
                    break;
                case Panel panel when !(bool)panel.GetValue(SameIconOkProperty):
                    // Rows are form rows and icon + text lines; lists and toolbars may show one icon many times.
                    problems.AddRange(Repeated(panel.Children.OfType<FrameworkElement>()
                        .Where(row => Ui.GetFormRow(row) || Equals(row.Tag, Ui.IconTextTag))
                        .Select(row => (TextOf(row), IconOf(row)))));
                    break;
            }
        }
        return problems;
    }

    /// <summary>The items of one open menu level: an item without an icon, and items that repeat one icon.</summary>
    public static IEnumerable<string> CheckMenu(ItemsControl menu)
    {
        var items = menu.Items.OfType<MenuItem>()
            .Where(i => i.Visibility == Visibility.Visible && i.Role is not (MenuItemRole.TopLevelHeader or MenuItemRole.TopLevelItem)
                        && IconKit.GetGlyph(i) is not "none")
            .ToList();
        var problems = items.Where(i => i.Icon is null && i.Header is string { Length: > 0 })
            .Select(i => $"menu item without an icon: «{i.Header}»").ToList();
        if (!(bool)menu.GetValue(SameIconOkProperty))
            problems.AddRange(Repeated(items.Select(i => (i.Header as string ?? string.Empty, i.Icon is DependencyObject icon ? IconOf(icon) : null))));
        return problems;
    }

    /// <summary>One problem per icon that two or more rows show.</summary>
    static IEnumerable<string> Repeated(IEnumerable<(string Text, object? Icon)> rows) =>
        rows.Where(r => r.Icon is not null).GroupBy(r => r.Icon).Where(g => g.Count() > 1)
            .Select(g => $"the same icon on {g.Count()} rows: {string.Join(", ", g.Select(r => "«" + r.Text + "»"))}");

    /// <summary>The visible elements of the visual tree under the root, the root first.</summary>
    static IEnumerable<FrameworkElement> Visible(DependencyObject root)
    {
        var queue = new Queue<DependencyObject>([root]);
        while (queue.Count > 0)
        {
            var node = queue.Dequeue();
            if (node is FrameworkElement { IsVisible: false }) continue;
            if (node is FrameworkElement element) yield return element;
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++) queue.Enqueue(VisualTreeHelper.GetChild(node, i));
        }
    }

    /// <summary>The first icon drawn under an element: a glyph's text, or the shape's geometry.</summary>
    static object? IconOf(DependencyObject element)
    {
        foreach (var drawn in Visible(element))
        {
            if (drawn is TextBlock text && IconKit.IsGlyph(text.Text)) return text.Text;
            if (drawn is Path { Data: { } shape }) return shape;
        }
        return null;
    }

    /// <summary>The first words drawn under an element that are not an icon.</summary>
    static string TextOf(DependencyObject element) =>
        Visible(element).OfType<TextBlock>().FirstOrDefault(t => t.Text.Length > 0 && !IconKit.IsGlyph(t.Text))?.Text ?? string.Empty;

    /// <summary>The width the text needs on one line.</summary>
    static double Width(TextBlock text) =>
        new FormattedText(text.Text, CultureInfo.CurrentUICulture, text.FlowDirection,
            new Typeface(text.FontFamily, text.FontStyle, text.FontWeight, text.FontStretch), text.FontSize, Brushes.Black,
            VisualTreeHelper.GetDpi(text).PixelsPerDip).WidthIncludingTrailingWhitespace;
}
