/*
 * Holds static values and converters used from XAML bindings: boxed grid indices, visibility and
 * alignment mappings, star lengths, and a price splitter that lets a view draw the two key digits
 * larger. Each converter is a Lambda wrapping a function.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BelraTor.Trader.Windows.Views;

/// <summary>Конвертеры разметки и статического выравнивания.</summary>
public static class Conv
{
    /// <summary>
    /// These are boxed once, so XAML references receive objects of type int.
    /// </summary>
    public static readonly object Grid1 = 1;
    public static readonly object Grid2 = 2;
    public static readonly object Grid3 = 3;
    public static readonly object Grid4 = 4;
    public static readonly object Grid5 = 5;
    public static readonly object Grid6 = 6;

    public static readonly IValueConverter NumAlign = new Lambda(
        v => v is FlowDirection.RightToLeft ? HorizontalAlignment.Left : HorizontalAlignment.Right);

    /// <summary>
    /// Only a boxed true counts; null or any other value is treated as false.
    /// </summary>
    public static readonly IValueConverter Visible = new Lambda(v => v is true ? Visibility.Visible : Visibility.Collapsed);
    public static readonly IValueConverter Collapsed = new Lambda(v => v is true ? Visibility.Collapsed : Visibility.Visible);
    public static readonly IValueConverter NotEmpty = new Lambda(v => v is string s && s.Length > 0 ? Visibility.Visible : Visibility.Collapsed);
    /// <summary>
    /// Only a boxed int equal to 0 shows the element; a long or double zero collapses it.
    /// </summary>
    public static readonly IValueConverter Zero = new Lambda(v => v is int i && i == 0 ? Visibility.Visible : Visibility.Collapsed);
    /// <summary>
    /// Star and StarRest split space between two parts: 0.3 gives 0.3* and 0.7*. Values outside
    /// 0..1 are clamped, so 1.5 gives 1* and 0*, and a non-double counts as 0.
    /// </summary>
    public static readonly IValueConverter Star = new Lambda(v => new GridLength(Math.Clamp(v is double d ? d : 0, 0, 1), GridUnitType.Star));
    public static readonly IValueConverter StarRest = new Lambda(v => new GridLength(1 - Math.Clamp(v is double d ? d : 0, 0, 1), GridUnitType.Star));
    public static readonly IValueConverter Not = new Lambda(v => !(v is true), v => !(v is true));

    public static string ColumnsHint => Localization.Loc.Get("ColumnsHint");

    public static readonly IValueConverter PriceHead = new Lambda(v => Split(v as string).Head);
    public static readonly IValueConverter PriceBig = new Lambda(v => Split(v as string).Big);
    public static readonly IValueConverter PriceTail = new Lambda(v => Split(v as string).Tail);

    /// Делит цену на начало, две крупные цифры и хвост.
    /// Хвостом считается последний знак, если после точки 3 или 5 знаков.
    public static (string Head, string Big, string Tail) Split(string? price)
    {
        // For example, "1.23456" has five decimals, so the tail is "6", the big digits are "45"
        // and the head is "1.23". For "1.5" there is no tail, and because ".5" contains the dot,
        // the big digit is "5" and the head is "1.".
        if (string.IsNullOrEmpty(price) || price.Length < 3 || !char.IsDigit(price[^1]))
            return (price ?? string.Empty, string.Empty, string.Empty);
        var dot = price.IndexOf('.');
        var frac = dot < 0 ? 0 : price.Length - dot - 1;
        var tail = frac is 3 or 5 ? price[^1..] : string.Empty;
        var big = price[..^tail.Length];
        var tens = big[^2..];
        if (tens.Contains('.'))
            tens = big[^1..];
        return (big[..^tens.Length], tens, tail);
    }

    private sealed class Lambda(Func<object?, object?> convert, Func<object?, object?>? back = null) : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object parameter, CultureInfo culture) => convert(value);
        /// <summary>
        /// Without a back function, Binding.DoNothing leaves the source unchanged.
        /// </summary>
        public object? ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture) => back is null ? Binding.DoNothing : back(value);
    }
}
