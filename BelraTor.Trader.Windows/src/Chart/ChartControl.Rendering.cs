using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using BelraTor.Trader.Indicators;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Chart;

/// <summary>A single candle: its X position, open/high/low/close values and direction.</summary>
public readonly record struct CandleShape(double X, double Open, double High, double Low, double Close, bool Up);

/// <summary>A stroked polyline through the points given by <c>Xs</c> and <c>Ys</c>.</summary>
public sealed record PolylineShape(double[] Xs, double[] Ys, Color Color, double Width, bool Dashed = false);

/// <summary>Histogram bars from the zero line to each top, each <c>BarWidth</c> wide, colored up or down.</summary>
public sealed record HistogramShape(double[] Xs, double[] Tops, double Zero, double BarWidth, Color Up, Color Down);

/// <summary>A horizontal chart level with optional label and axis text.</summary>
public sealed record LevelShape(double Y, Color Color, bool Dashed, string? Label, string? AxisText,
    LineTarget Target = LineTarget.None, long Id = 0, double Width = 1.0, bool Ghost = false);

/// <summary>The chart element's drawing: the frame is built from the chart and drawn in two layers, the
/// crisp one (grid, axes, bars, price lines) aliased onto whole pixels and the smooth one antialiased.</summary>
public sealed partial class ChartControl
{
    private readonly DrawingVisual _crisp = new(), _smooth = new();
    private bool _renderQueued;

    private void InitRendering()
    {
        RenderOptions.SetEdgeMode(_crisp, EdgeMode.Aliased);
        AddVisualChild(_crisp);
        AddVisualChild(_smooth);
        SizeChanged += (_, _) => Invalidate();
    }

    protected override int VisualChildrenCount => 2;

    protected override Visual GetVisualChild(int index) => index == 0 ? _crisp : _smooth;

    /// <summary>The whole element takes the mouse, drawn or not.</summary>
    protected override HitTestResult? HitTestCore(PointHitTestParameters hitTestParameters) =>
        new Rect(RenderSize).Contains(hitTestParameters.HitPoint) ? new PointHitTestResult(this, hitTestParameters.HitPoint) : null;

    /// <summary>Asks for a redraw; any number of asks before the next frame draw once.</summary>
    private void Invalidate()
    {
        if (_renderQueued) return;
        _renderQueued = true;
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, Render);
    }

    private void Render()
    {
        _renderQueued = false;
        if (_vm is not { } vm || Interaction is not { } input || ActualWidth < 1 || ActualHeight < 1) return;
        var started = System.Diagnostics.Stopwatch.GetTimestamp();
        var frame = ChartFrameBuilder.Build(vm, ActualWidth, ActualHeight, Services.ThemeKit.Chart, input.Mouse, input.Ghost, input.Preview);
        LastFrame = frame;
        var pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        using (var crisp = _crisp.RenderOpen())
        using (var smooth = _smooth.RenderOpen())
            ChartRenderer.Draw(crisp, smooth, frame, pixelsPerDip);
        vm.RenderCount++;
        RenderStats.Add(System.Diagnostics.Stopwatch.GetElapsedTime(started).TotalMilliseconds);
        _editBar.Update(vm, frame, input.IsDragging);
    }
}
