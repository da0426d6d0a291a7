namespace BelraTor.Trader.Core.Charts;

/// <summary>How a drawing tool is placed with the mouse.</summary>
public enum DrawingPlacement
{
    /// <summary>Press at the first anchor and drag to the second; further anchors follow clicks.</summary>
    Drag,
    /// <summary>Every anchor is a click.</summary>
    Click,
    /// <summary>Clicks add points until the path is finished.</summary>
    Open,
    /// <summary>The pointer's path while the button is down.</summary>
    Freehand,

    // Older names of the same placements.
    OnePerClick = Click,
    OpenPath = Open,
    FreeHand = Freehand,
}

/// <summary>The line style of a drawing.</summary>
public enum LineStyle
{
    Solid,
    Dashed,
    Dotted,
    SparseDotted,

    // Older names of the same styles.
    Dash = Dashed,
    Dot = Dotted,
    Dots = Dotted,
    DashDot = SparseDotted,
}

/// <summary>One drawing tool's catalog entry: its group, anchors, placement, starting look and the properties that apply.</summary>
public sealed class DrawingSpec
{
    public DrawingKind Kind { get; init; }
    public string Group { get; init; } = string.Empty;
    public int Anchors { get; init; } = 2;
    public DrawingPlacement Placement { get; init; } = DrawingPlacement.Drag;
    /// <summary>Null: the ink that suits the chart's background.</summary>
    public string? Color { get; init; }
    /// <summary>The tool can extend as rays.</summary>
    public bool Rays { get; init; }
    public bool RayRight { get; init; }
    public bool RayLeft { get; init; }
    /// <summary>Shows its measurements from the start.</summary>
    public bool Stats { get; init; }
    public bool CanFill { get; init; }
    public bool FillOn { get; init; }
    public bool ArrowEnd { get; init; }
    public bool HasText { get; init; }
    /// <summary>Default level percentages; empty for tools without levels.</summary>
    public decimal[] Levels { get; init; } = [];
    /// <summary>Channel width in standard deviations.</summary>
    public double Deviation { get; init; } = 2;
    public double Width { get; init; } = 1;
    public string? DefaultText { get; init; }
}
