using System.Windows;
using System.Windows.Media;
using BelraTor.Contracts.Client.V1;

namespace BelraTor.Trader.Windows.Views;

/// <summary>A symbol's small icon, drawn from its currencies' flags: a pair shows the base flag over the quote one,
/// anything else its base currency's flag (or the neutral token).</summary>
public static class AssetIcons
{
    private static readonly Dictionary<string, ImageSource> Made = new(StringComparer.Ordinal);

    public static ImageSource For(SymbolInfo info)
    {
        string first = info.BaseCcy, second = info.ProfitCcy;
        var key = first + "/" + second;
        if (Made.TryGetValue(key, out var made)) return made;
        var group = new DrawingGroup();
        // A transparent square keeps every icon the same size whatever it holds.
        group.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, 20, 20))));
        if (second.Length > 0 && second != first)
        {
            AssetFlags.Paint(group, second, new Rect(6, 9, 14, 10));
            AssetFlags.Paint(group, first, new Rect(0, 1, 14, 10));
        }
        else AssetFlags.Paint(group, first, new Rect(0, 3, 20, 14));
        var image = new DrawingImage(group);
        image.Freeze();
        return Made[key] = image;
    }
}
