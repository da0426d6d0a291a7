using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Chart;

public readonly record struct DragGhost(LineTarget Target, long Id, long Price);

/// <summary>Pointer state: what the pointer is doing on the chart, in screen pixels and mapper terms.</summary>
public sealed class ChartInteraction(ChartViewModel vm, Func<ChartFrame?> frame)
{
    enum Mode { None, Pan, Line, MoveDrawing, Anchor, PlaceDrawing, PriceScale, TimeScale, Freehand }

    const double FreehandPixels = 3;
    const double PriceScaleSensitivity = 150;
    const double TimeScaleSensitivity = 150;
    const double WheelNotchPixels = 80;
    const double ZoomPerNotch = 1.15;

    Point _lastFree;
    Mode _mode;
    Point _start;
    double _startOffset;
    double _startSpacing;
    (double Bottom, double Top) _startScale;
    bool _startFixed;
    string? _hoverTrade;
    DrawingObject? _dragDrawing;
    DrawingObject? _dragDrawingStart;
    List<DrawingObject>? _dragBefore;
    int _dragAnchor;
    long _dragStartTime;
    long _dragStartPrice;
    int _placeIndex;
    bool _middleCrosshair;

    public ChartArea AreaAt(Point point)
    {
        var current = frame();
        if (current is null) return ChartArea.Plot;
        // Right of the plot only the first pane's strip is the price axis; lower panes' strips are
        // None.
        if (point.X > current.PlotWidth) return current.Panes.Count > 0 && point.Y < current.Panes[0].Height
            ? ChartArea.PriceAxis : ChartArea.None;
        // The bottom 18 px of the frame is the time axis.
        return point.Y > current.Height - ChartFrameBuilder.TimeAxisHeight ? ChartArea.TimeAxis : ChartArea.Plot;
    }
    public string? PressedDrawing { get; private set; }
    public bool Ctrl { get; set; }
    public bool Shift { get; set; }

    public (long Time, long Price) DrawingPoint(ChartMapper mapper, Point p)
    {
        var time = mapper.TimeAt(p.X);
        var price = mapper.PriceAt(p.Y);
        // Ctrl inverts the magnet for this point and never yields the strong mode; strong always
        // snaps to the nearest of the four prices, weak only within 25 px.
        bool strong = vm.MagnetStrong, on = vm.Magnet | strong;
        if (Ctrl) { on = !on; strong = false; }
        if (!on || mapper.Count == 0) return (time, price);
        var i = (int)Math.Round(mapper.IndexAt(p.X));
        if (i < 0 || i >= mapper.Count) return (time, price);
        var bar = mapper.Series[i];
        var best = price; var bestDist = strong ? double.MaxValue : 25;
        foreach (var value in new[] { bar.Open, bar.High, bar.Low, bar.Close })
        {
            var dist = Math.Abs(mapper.Y(value) - p.Y);
            if (dist < bestDist) { best = value; bestDist = dist; }
        }
        // Once the magnet is on and a bar is under the pointer, time snaps to that bar even when
        // no price is close enough to replace the raw one.
        return (bar.Time, best);
    }
    public ChartViewModel Chart { get; } = vm;
    public Point? Mouse { get; private set; }
    public DragGhost? Ghost { get; private set; }
    public DrawingObject? Preview { get; private set; }
    public bool IsDragging => _mode != Mode.None;
    public (LineTarget Target, long Price)? PressedLevel { get; private set; }

    /// <summary>A button goes down. Left: on the price axis it starts scaling the prices (a double click fits
    /// them again), on the time axis it starts scaling the bars; in the plot it places the armed tool, presses a
    /// panel's button, grabs a drawing's handle, a trade line or a drawing, and otherwise pans. Middle: the
    /// crosshair while the button is held. Right: notes the line or drawing under the pointer for the menu that
    /// the release opens.</summary>
    public PressResult Press(Point point, PointerButton button, int clicks = 1)
    {
        Mouse = point;
        PressedDrawing = null;
        PressedLevel = null;
        if (button == PointerButton.Middle)
        {
            if (!vm.Crosshair) { vm.Crosshair = true; _middleCrosshair = true; }
            return PressResult.None;
        }
        var current = frame();
        if (current?.Mapper is not { } mapper) return PressResult.None;
        _start = point;
        var area = AreaAt(point);
        if (button == PointerButton.Right)
        {
            if (area != ChartArea.Plot) return PressResult.None;
            if (HitLevel(current, point) is { } line)
                PressedLevel = (line.Target, mapper.PriceAt(line.Y));
            else if (DrawingAt(current, point).Id is { } pressed)
            {
                PressedDrawing = vm.SelectedDrawingId = pressed;
                vm.Invalidate();
            }
            return PressResult.None;
        }

        if (area == ChartArea.PriceAxis)
        {
            if (clicks >= 2) { vm.AutoPriceScale(); return PressResult.None; }
            _mode = Mode.PriceScale;
            _startScale = vm.PriceScale ?? (mapper.MinP, mapper.MaxP);
            return PressResult.None;
        }
        if (area == ChartArea.TimeAxis)
        {
            _mode = Mode.TimeScale;
            _startSpacing = vm.BarSpacing;
            return PressResult.None;
        }
        if (area != ChartArea.Plot) return PressResult.None;

        if (Preview is { } placing) return PlaceNext(placing, point, mapper, clicks);
        if (vm.Tool is { } tool) return StartPlacing(tool, point, mapper, current.Palette.Background);

        if (current.PositionButtons.FirstOrDefault(b => b.Rect.Contains(point)) is { Action: { } tradeTool })
        {
            _ = vm.PlacePositionAsync(tradeTool);
            return PressResult.None;
        }
        if (current.ActionHits.LastOrDefault(h => h.Box.Contains(point)) is { } action)
        {
            vm.IndicatorAction(action.Indicator, action.Action);
            return PressResult.None;
        }

        // A drawing's handle comes before a trade line, and a trade line before a drawing's body.
        var (id, handle) = DrawingAt(current, point);
        var level = HitLevel(current, point);
        if (id is not null && (handle >= 0 || level is null))
        {
            PressedDrawing = vm.SelectedDrawingId = id;
            vm.Invalidate();
            if (clicks >= 2) return PressResult.EditDrawing;
            if (vm.Drawings.FirstOrDefault(d => d.Id == id) is not { } drawing || vm.IsLocked(drawing)) return PressResult.None;
            _dragDrawing = drawing;
            _dragDrawingStart = drawing.Copy(true);
            _dragBefore = vm.CopyOfDrawings();
            _dragAnchor = handle;
            _dragStartTime = mapper.TimeAt(point.X);
            _dragStartPrice = mapper.PriceAt(point.Y);
            _mode = handle >= 0 ? Mode.Anchor : Mode.MoveDrawing;
            return PressResult.None;
        }
        if (level is not null)
        {
            PressedLevel = (level.Target, mapper.PriceAt(level.Y));
            if (clicks >= 2) return PressResult.EditLine;
            Ghost = new DragGhost(level.Target, level.Id, mapper.PriceAt(point.Y));
            _mode = Mode.Line;
            vm.Invalidate();
            return PressResult.None;
        }

        // Nothing under the pointer: the selection goes and the chart pans, the prices with it once they are
        // scaled by hand.
        if (vm.SelectedDrawingId is not null) { vm.SelectedDrawingId = null; vm.Invalidate(); }
        _mode = Mode.Pan;
        _startOffset = vm.Offset;
        _startFixed = vm.PriceScale is not null;
        _startScale = vm.PriceScale ?? (mapper.MinP, mapper.MaxP);
        return PressResult.None;
    }

    /// <summary>Arms the drawing the tool places: a freehand stroke starts recording, an open path gets its
    /// first point and one that follows the cursor, any other shape puts all its anchors here and follows the
    /// cursor from the second (a drag places the second where the button goes up).</summary>
    PressResult StartPlacing(DrawingKind tool, Point point, ChartMapper mapper, System.Windows.Media.Color background)
    {
        var light = background.R * 0.299 + background.G * 0.587 + background.B * 0.114 > 150;
        var placing = vm.NewDrawing(tool, light);
        var (t, p) = DrawingPoint(mapper, point);
        vm.SelectedDrawingId = null;
        Preview = placing;
        switch (DrawingCatalog.Placement(tool))
        {
            case DrawingPlacement.FreeHand:
                placing.TrimPoints(0);
                placing.AddPoint(mapper.TimeAtExact(point.X), mapper.PriceAt(point.Y));
                _lastFree = point;
                _mode = Mode.Freehand;
                break;
            case DrawingPlacement.OpenPath:
                placing.TrimPoints(0);
                placing.AddPoint(t, p);
                placing.AddPoint(t, p);
                break;
            default:
                for (var i = 0; i < placing.AnchorCount; i++) placing.SetAnchor(i, t, p);
                _placeIndex = 1;
                if (placing.AnchorCount <= 1) return Finish(placing);
                if (DrawingCatalog.Placement(tool) == DrawingPlacement.Drag) _mode = Mode.PlaceDrawing;
                break;
        }
        vm.Invalidate();
        return PressResult.None;
    }

    /// <summary>A click while placing: an open path fixes the point that followed the cursor and starts the
    /// next (a double click ends it); any other shape fixes its next anchor and is finished with its last.</summary>
    PressResult PlaceNext(DrawingObject placing, Point point, ChartMapper mapper, int clicks)
    {
        var (t, p) = DrawingPoint(mapper, point);
        if (DrawingCatalog.Placement(placing.Kind) == DrawingPlacement.OpenPath)
        {
            if (clicks >= 2) return FinishOpen() && DrawingCatalog.HasText(placing.Kind) ? Edit(placing) : PressResult.None;
            placing.SetAnchor(placing.PointCount - 1, t, p);
            placing.AddPoint(t, p);
            vm.Invalidate();
            return PressResult.None;
        }
        (t, p) = Constrain(placing, _placeIndex, point, mapper) ?? (t, p);
        Follow(placing, t, p);
        _placeIndex++;
        if (_placeIndex >= placing.AnchorCount) return Finish(placing);
        vm.Invalidate();
        return PressResult.None;
    }

    PressResult Finish(DrawingObject placing)
    {
        _mode = Mode.None;
        FinishPlacing();
        return DrawingCatalog.HasText(placing.Kind) ? Edit(placing) : PressResult.None;
    }

    /// <summary>A drawing that carries a text asks for it once it is placed.</summary>
    PressResult Edit(DrawingObject placed)
    {
        PressedDrawing = placed.Id;
        return PressResult.EditDrawing;
    }

    public void Move(Point point)
    {
        Mouse = point;
        var mapper = frame()?.Mapper;
        if (mapper is null) return;
        // freehand records every few px of actual movement: down/up alone are far too sparse a stroke
        if (Preview is { } freehandShape && _mode == Mode.Freehand)
        {
            // Movements under 3 px add no point, which keeps the stroke from filling with
            // near-duplicates.
            if (DrawingShapes.Distance(point, _lastFree) >= FreehandPixels)
            {
                freehandShape.AddPoint(mapper.TimeAtExact(point.X), mapper.PriceAt(point.Y));
                _lastFree = point;
                vm.Invalidate();
            }
            return;
        }
        if (Preview is { } placingShape && _mode is Mode.None or Mode.PlaceDrawing)
        {
            var (t, p) = DrawingPoint(mapper, point);
            if (DrawingCatalog.Placement(placingShape.Kind) == DrawingPlacement.OpenPath)
                placingShape.SetAnchor(placingShape.PointCount - 1, t, p);
            else
            {
                // clicks and drags share one path: the anchors still to be placed follow the cursor until the button goes up
                (t, p) = Constrain(placingShape, _placeIndex, point, mapper) ?? (t, p);
                Follow(placingShape, t, p);
            }
            vm.Invalidate();
            return;
        }

        switch (_mode)
        {
            case Mode.Pan:
            {
                if (_startFixed)
                {
                    // Price units per pixel of the main pane at press: a 100..200 range over 500
                    // px gives 0.2, so a 50 px drag shifts both ends by 10; Max guards a zero
                    // height.
                    var unitsPerPixel = (_startScale.Top - _startScale.Bottom) / Math.Max(1, mapper.MainHeight);
                    var shift = (point.Y - _start.Y) * unitsPerPixel;
                    vm.SetPriceScale(_startScale.Bottom + shift, _startScale.Top + shift);
                }
                // Offset is in bars: a 30 px drag at 6 px per bar scrolls 5 bars from where the
                // pan began.
                vm.ScrollTo(_startOffset + (point.X - _start.X) / vm.BarSpacing);
                return;
            }
            case Mode.PriceScale:
            {
                // Exponential so equal drags scale equally; 150 px down multiplies the range by e,
                // and the same distance up divides by it.
                var factor = Math.Exp((point.Y - _start.Y) / PriceScaleSensitivity);
                var middle = (_startScale.Bottom + _startScale.Top) / 2;
                // The half range never drops below one price unit, so the scale cannot collapse to
                // a point.
                var half = Math.Max(1, (_startScale.Top - _startScale.Bottom) / 2 * factor);
                vm.SetPriceScale(middle - half, middle + half);
                return;
            }
            case Mode.TimeScale:
                // Zoom takes a factor relative to the current spacing, so the target spacing from
                // the press point is divided by it; 150 px right multiplies the start spacing by
                // e.
                vm.Zoom(_startSpacing * Math.Exp((point.X - _start.X) / TimeScaleSensitivity) / vm.BarSpacing);
                return;
            case Mode.Line when Ghost is { } ghost:
                Ghost = ghost with { Price = mapper.PriceAt(point.Y) };
                vm.Invalidate();
                return;
            case Mode.MoveDrawing when _dragDrawing is { } d && _dragDrawingStart is { } start:
            {
                // shift the drawing's own coordinates, so it scrolls with the chart and can be moved past where it was
                for (var i = 0; i < d.AnchorCount; i++)
                {
                    var (anchorTime, anchorPrice) = start.Anchor(i);
                    d.SetAnchor(i, anchorTime, anchorPrice);
                }
                d.Shift(mapper.TimeAt(point.X) - _dragStartTime, mapper.PriceAt(point.Y) - _dragStartPrice);
                d.ScreenX = start.ScreenX + point.X - _start.X;
                d.ScreenY = start.ScreenY + point.Y - _start.Y;
                vm.Invalidate();
                return;
            }
            case Mode.Anchor when _dragDrawing is { } d:
            {
                var (t, p) = DrawingPoint(mapper, point);
                (t, p) = Constrain(d, _dragAnchor, point, mapper) ?? (t, p);
                DrawingShapes.MoveHandle(d, _dragAnchor, t, p, mapper);
                if (d.Kind == DrawingKind.Text) { d.ScreenX = point.X; d.ScreenY = point.Y; }
                vm.Invalidate();
                return;
            }
        }

        // hover: trade or details tooltip, repainted when what is under the pointer changes or the tooltip has to follow it
        var current = frame();
        var hitTrade = current?.TradeMarks is { Count: > 0 } ? ChartFrameBuilder.TradeTipAt(current, point) : null;
        var hitDetails = hitTrade is null && current?.Details is { Count: > 0 }
            ? ChartFrameBuilder.DetailsAt(current, point) : null;
        var hit = hitTrade ?? hitDetails;
        // The tooltip sits 14 px right of the pointer; more than half a pixel of drift means it
        // must be repainted.
        if (vm.Crosshair || hit != _hoverTrade || (hit is not null && current?.Tooltip is { } tip && Math.Abs(tip.X - point.X - 14) > 0.5))
        { _hoverTrade = hit; vm.Invalidate(); }
    }

    public async Task ReleaseAsync(Point point, PointerButton button)
    {
        if (button == PointerButton.Middle)
        {
            // Only a crosshair turned on by the middle button is turned off here.
            if (_middleCrosshair) { vm.Crosshair = false; _middleCrosshair = false; }
            return;
        }

        var mode = _mode;
        // Cleared before any branch or await, so every path out of release leaves no gesture
        // active.
        _mode = Mode.None;
        // Movement of 3 px or less on both axes counts as a click, not a drag.
        var dragged = Math.Abs(point.X - _start.X) > 3 || Math.Abs(point.Y - _start.Y) > 3;

        if (mode == Mode.Freehand && Preview is { } f)
        {
            if (f.PointCount >= 2) FinishPlacing();
            else Preview = null;
            vm.Invalidate();
            return;
        }
        if (mode == Mode.PlaceDrawing && Preview is { } placing && frame()?.Mapper is { } mapper)
        {
            if (dragged)
            {
                // a drag is the same thing as clicking on each end: commit the dragged end where released
                var (t, p) = DrawingPoint(mapper, point);
                (t, p) = Constrain(placing, 1, point, mapper) ?? (t, p);
                placing.SetAnchor(1, t, p);
                // The drag has set anchors 0 and 1; a two-anchor shape is finished, longer ones
                // keep following the cursor from anchor 2.
                _placeIndex = 2;
                if (_placeIndex >= placing.AnchorCount)
                    FinishPlacing();
            }
            vm.Invalidate();
            return;
        }

        // An undo snapshot is kept only when the drawing actually moved past the click threshold.
        if (mode is Mode.MoveDrawing or Mode.Anchor && _dragBefore is { } before && dragged)
            vm.Remember(before);
        _dragBefore = null;
        if (mode == Mode.Line && Ghost is { } ghost)
        {
            // Only vertical movement counts for a price line; a horizontal-only drag commits
            // nothing.
            if (Math.Abs(point.Y - _start.Y) > 3) await vm.CommitLineAsync(ghost.Target, ghost.Id, ghost.Price);
            Ghost = null;
            vm.Invalidate();
        }
        _dragDrawing = null;
    }

    public void Leave()
    {
        Mouse = null;
        if (vm.Crosshair) vm.Invalidate();
    }

    /// <summary>Mouse wheel zooms, around the pointer when it is over the plot; shift scrolls instead.</summary>
    public void Wheel(double notches, bool ctrl, bool shift = false)
    {
        if (shift)
        {
            // at least one bar per notch, 40px worth when zoomed in
            vm.Scroll(notches * Math.Max(1, WheelNotchPixels / 2 / vm.BarSpacing));
            return;
        }
        // Negative notches give a factor below 1; two notches zoom by 1.15 squared, about 1.32.
        var factor = Math.Pow(ZoomPerNotch, notches);
        if (Mouse is { } point && frame() is { } current && point.X < current.PlotWidth)
            vm.ZoomAt(factor, point.X, current.PlotWidth);
        else
            vm.Zoom(factor);
    }

    /// <summary>True within 5px of a price line that can be grabbed.</summary>
    public bool IsOverLine(Point point)
    {
        var current = frame();
        return current is not null && HitLevel(current, point) is not null;
    }

    /// <summary>Drop every gesture-local modifier, keeping scroll offset and zoom intact.</summary>
    public void AbortGesture()
    {
        Ghost = null;
        Preview = null;
        _dragDrawing = null;
        _mode = Mode.None;
        vm.Invalidate();
    }

    /// <summary>Escape: drop a ghost line, or else cancel the drawing tool.</summary>
    public void CancelTool()
    {
        if (Ghost is not null)
        {
            Ghost = null;
            _mode = Mode.None;
            vm.Invalidate();
            return;
        }
        vm.Tool = null;
        Preview = null;
        _placeIndex = 0;
        vm.Crosshair = false;
        vm.Invalidate();
    }

    /// <summary>Moves every anchor from the one being placed onward to the given point.</summary>
    void Follow(DrawingObject placing, long time, long price)
    {
        for (var index = _placeIndex; index < placing.AnchorCount; index++)
            placing.SetAnchor(index, time, price);
    }

    void FinishPlacing()
    {
        if (Preview is not { } placed) return;
        Preview = null;
        _placeIndex = 0;
        vm.AddDrawing(placed);
        Placed();
    }

    void Placed()
    {
        if (!vm.Settings.KeepDrawing) vm.Tool = null;
    }

    /// <summary>Ends an open path at the last click; true if the shape was added.</summary>
    public bool FinishDrawing()
    {
        var placing = Preview;
        return placing is not null && DrawingCatalog.Placement(placing.Kind) == DrawingPlacement.OpenPath && FinishOpen();
    }

    bool FinishOpen()
    {
        if (Preview is not { } placing) return false;
        // The last point is the one tracking the cursor, not a clicked one.
        placing.TrimPoints(placing.PointCount - 1);
        // drop trailing points that repeat the one before them, as a double-click leaves
        while (placing.PointCount >= 2)
        {
            var (lastTime, lastPrice) = placing.Anchor(placing.PointCount - 1);
            var (endTime, endPrice) = placing.Anchor(placing.PointCount - 2);
            if (lastTime != endTime || lastPrice != endPrice) break;
            placing.TrimPoints(placing.PointCount - 1);
        }
        if (placing.PointCount < DrawingCatalog.Anchors(placing.Kind))
        {
            // too few points for the shape: discard it
            Preview = null;
            vm.Invalidate();
            return false;
        }
        FinishPlacing();
        return true;
    }

    /// <summary>With Shift held on a two-anchor shape, snaps the moved anchor to a multiple of 45 degrees around the other one.</summary>
    (long Time, long Price)? Constrain(DrawingObject d, int index, Point point, ChartMapper mapper)
    {
        // Null means no constraint, and callers keep their own magnet-snapped point.
        if (!Shift || d.AnchorCount != 2 || index is not (0 or 1)) return null;
        var (time, price) = d.Anchor(1 - index);
        var origin = new Point(mapper.XOfTime(time), mapper.Y(price));
        var vector = point - origin;
        var length = Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y);
        // Under 1 px from the other anchor the angle is meaningless.
        if (length < 1) return null;

        const double octant = Math.PI / 4;  // 45 degrees
        // A vector of (10, -9) is about -42 degrees and rounds to -45.
        var angle = Math.Round(Math.Atan2(vector.Y, vector.X) / octant) * octant;
        var snapped = new Point(origin.X + Math.Cos(angle) * length, origin.Y + Math.Sin(angle) * length);
        // on an axis, keep the other anchor's exact coordinate so float error cannot shift it
        return (Math.Abs(Math.Cos(angle)) < 1e-9 ? time : mapper.TimeAt(snapped.X),
                Math.Abs(Math.Sin(angle)) < 1e-9 ? price : mapper.PriceAt(snapped.Y));
    }

    (string Id, int Handle) DrawingAt(ChartFrame current, Point point)
    {
        // a selected drawing's own handles take priority over stacked neighbours
        if (vm.SelectedDrawingId is { } selected && DrawingShapes.AnchorAt(current, selected, point, 7) is >= 0 and var handle)
            return (selected, handle);
        // Reversed so the most recently drawn, topmost drawing wins; single-anchor drawings are
        // not grabbed by a handle here.
        foreach (var (id, _) in current.DrawingAnchors.Reverse())
            if (DrawingShapes.AnchorAt(current, id, point, 7) is >= 0 and var anchorHandle
                && vm.Drawings.FirstOrDefault(d => d.Id == id) is { AnchorCount: > 1 })
                return (id, anchorHandle);
        // otherwise the drawing body under the pointer, without a handle
        return (DrawingShapes.HitTest(current, point, 5), -1);
    }

    /// <summary>The nearest grabbable price line within 5px of the pointer, left of the price axis.</summary>
    internal static LevelShape? HitLevel(ChartFrame current, Point point)
    {
        if (point.X > current.PlotWidth) return null;
        LevelShape? best = null;
        var bestDist = 5.0;
        foreach (var level in current.Levels)
        {
            if (level.Target == LineTarget.None || level.Ghost) continue;  // lines without a target and ghosts cannot be grabbed
            var dist = Math.Abs(level.Y - point.Y);
            // With <=, a later level at the same distance replaces an earlier one.
            if (dist <= bestDist) { best = level; bestDist = dist; }
        }
        return best;
    }
}
