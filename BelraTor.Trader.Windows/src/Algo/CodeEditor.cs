using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace BelraTor.Trader.Windows.Algo;

/// <summary>
/// The Algo Studio's code editor: a plain text box beside a gutter of line numbers, in which the
/// lines with compile errors are marked.
/// </summary>
public sealed class CodeEditor : Grid
{
    private readonly TextBox _text;
    private readonly Gutter _gutter;
    private HashSet<int> _errors = [];

    public CodeEditor()
    {
        ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        ColumnDefinitions.Add(new ColumnDefinition());
        // Code stays left-to-right even under a right-to-left UI language.
        FlowDirection = FlowDirection.LeftToRight;
        _text = new TextBox
        {
            AcceptsReturn = true,
            AcceptsTab = true,
            TextWrapping = TextWrapping.NoWrap,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(4, 2, 4, 2),
            FontFamily = new FontFamily("Cascadia Mono, Consolas"),
            FontSize = 13,
        };
        _text.SetResourceReference(Control.BackgroundProperty, "InputBrush");
        _text.SetResourceReference(Control.ForegroundProperty, "TextBrush");
        _text.SetResourceReference(TextBoxBase.CaretBrushProperty, "TextBrush");
        Grid.SetColumn(_text, 1);
        // The text box comes first, so its layout is done before the gutter reads it.
        Children.Add(_text);

        _gutter = new Gutter(this) { Width = 56, ClipToBounds = true };
        var side = new Border { Child = _gutter, BorderThickness = new Thickness(0, 0, 1, 0) };
        side.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
        side.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        Children.Add(side);

        // The numbers follow the text as it scrolls, grows or shrinks.
        _text.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler((_, _) => _gutter.InvalidateVisual()));
        _text.TextChanged += (_, _) => _gutter.InvalidateVisual();
        _text.SizeChanged += (_, _) => _gutter.InvalidateVisual();
    }

    /// <summary>The source text. Setting it puts the caret at the start.</summary>
    public string Text
    {
        get => _text.Text;
        set
        {
            _text.Text = value;
            _text.CaretIndex = 0;
            _text.ScrollToHome();
        }
    }

    /// <summary>Puts the caret at a line and column (both from 1, as the diagnostics count them) and shows it.</summary>
    public void GoTo(int line, int col)
    {
        var text = _text.Text;
        // Finds the start of the line from the text itself, so it works before any layout. A line
        // past the end stops at the last one; 0 (a diagnostic without a place) means the first.
        var start = 0;
        for (var i = 1; i < line; i++)
        {
            var next = text.IndexOf('\n', start);
            if (next < 0)
            {
                break;
            }

            start = next + 1;
        }

        var end = text.IndexOf('\n', start);
        if (end < 0)
        {
            end = text.Length;
        }

        if (end > start && text[end - 1] == '\r')
        {
            end--;
        }

        _text.Focus();
        _text.CaretIndex = Math.Min(start + Math.Max(col - 1, 0), end);
        var index = _text.GetLineIndexFromCharacterIndex(_text.CaretIndex);
        if (index >= 0)
        {
            _text.ScrollToLine(index);
        }
    }

    /// <summary>Marks these lines (from 1) as having errors; the marks before are cleared.</summary>
    public void SetErrors(IEnumerable<int> lines)
    {
        _errors = lines.ToHashSet();
        _gutter.InvalidateVisual();
    }

    /// <summary>Draws the number of each visible line at its height in the text box, red with a dot where it has an error.</summary>
    private sealed class Gutter(CodeEditor editor) : FrameworkElement
    {
        protected override void OnRender(DrawingContext dc)
        {
            var text = editor._text;
            // -1 until the text box has been laid out.
            var first = text.GetFirstVisibleLineIndex();
            var last = text.GetLastVisibleLineIndex();
            if (first < 0 || last < first)
            {
                return;
            }

            var muted = TryFindResource("MutedBrush") as Brush ?? Brushes.Gray;
            var error = TryFindResource("DownBrush") as Brush ?? Brushes.Red;
            var face = new Typeface(text.FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            var dip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            // The gutter and the text box share their top, so the text box's line rectangles
            // place the numbers.
            for (var line = first; line <= last; line++)
            {
                var box = text.GetRectFromCharacterIndex(text.GetCharacterIndexFromLineIndex(line));
                if (box.IsEmpty)
                {
                    continue;
                }

                var marked = editor._errors.Contains(line + 1);
                var number = new FormattedText(
                    (line + 1).ToString(CultureInfo.InvariantCulture),
                    CultureInfo.InvariantCulture,
                    FlowDirection.LeftToRight,
                    face,
                    text.FontSize,
                    marked ? error : muted,
                    dip
                );
                var middle = box.Top + box.Height / 2;
                if (marked)
                {
                    dc.DrawEllipse(error, null, new Point(8, middle), 3.5, 3.5);
                }

                dc.DrawText(number, new Point(ActualWidth - 6 - number.Width, middle - number.Height / 2));
            }
        }
    }
}
