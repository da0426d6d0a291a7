using System.Windows.Media;

namespace BelraTor.Trader.Windows.Chart;

public static partial class ChartRenderer
{
    /// <summary>A drawing's polyline or polygon: filled when it has a fill, stroked in its own line style
    /// when it has a visible pen. A transparent or zero-width stroke draws the fill alone.</summary>
    private static void DrawPath(DrawingContext dc, PathShape path)
    {
        if (path.Points.Length == 0)
            return;
        var geometry = new StreamGeometry();
        using (var g = geometry.Open())
        {
            g.BeginFigure(path.Points[0], path.Fill is not null, path.Closed);
            if (path.Points.Length > 1)
                g.PolyLineTo(path.Points[1..], true, true);
        }
        geometry.Freeze();
        var pen = path.Width > 0 && path.Stroke.A > 0 ? StyledPen(path.Stroke, path.Width, path.Dash) : null;
        var fill = path.Fill is { } color ? Brush(color) : null;
        if (pen is not null || fill is not null)
            dc.DrawGeometry(fill, pen, geometry);
    }
}
