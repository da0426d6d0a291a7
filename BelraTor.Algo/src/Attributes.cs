namespace BelraTor.Algo;

/// <summary>
/// Declares an indicator. An indicator draws on the chart and never trades.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class IndicatorAttribute : Attribute
{
    /// <summary>
    /// Inherited is false, so a subclass of a declared indicator is not declared unless it carries
    /// this attribute itself.
    /// </summary>
    public IndicatorAttribute(string name) => Name = name;

    public string Name { get; }

    /// <summary>True (the default): drawn over the candles. False: its own pane under them.</summary>
    public bool Overlay { get; set; } = true;

    /// <summary>Horizontal reference lines given in its own scale. An RSI pane has 70 and 30.</summary>
    public double[] Levels { get; set; } = Array.Empty<double>();

    /// <summary>A fixed scale of the pane when both are set; unset, it grows from its own values.</summary>
    public double ScaleMin { get; set; } = double.NaN;
    public double ScaleMax { get; set; } = double.NaN;

    /// <summary>Freeform, shown with the indicator.</summary>
    public string Description { get; set; } = string.Empty;
}

/// <summary>Declares a robot. A robot never draws and may trade.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class RobotAttribute : Attribute
{
    /// <summary>
    /// Inherited is false here too, so a class derived from a declared robot needs its own
    /// attribute.
    /// </summary>
    public RobotAttribute(string name) => Name = name;

    public string Name { get; }

    /// <summary>Freeform, shown with the robot.</summary>
    public string Description { get; set; } = string.Empty;
}

/// <summary>
/// A value the user fills in when the script is added. <see cref="Min"/>, <see cref="Max"/>
/// and <see cref="Step"/> bound the input when set; unset, any number is accepted.
/// </summary>
[AttributeUsage(AttributeTargets.Property, Inherited = true)]
public sealed class ParameterAttribute : Attribute
{
    public ParameterAttribute(string name) => Name = name;

    public string Name { get; }
    /// <summary>
    /// NaN marks each bound as unset, because an attribute argument cannot be a nullable double.
    /// </summary>
    public double Min { get; set; } = double.NaN;
    public double Max { get; set; } = double.NaN;
    public double Step { get; set; } = double.NaN;
}

/// <summary>
/// A series an indicator fills in as it computes, drawn on the chart.
/// </summary>
[AttributeUsage(AttributeTargets.Property, Inherited = true)]
public sealed class OutputAttribute : Attribute
{
    public OutputAttribute(string name) => Name = name;

    public string Name { get; }

    /// <summary>#RRGGBB the plot is drawn with.</summary>
    public string Color { get; set; } = "#4AA3EF";

    /// <summary>How the plot is drawn.</summary>
    public PlotStyle Style { get; set; }

    public double Thickness { get; set; } = 1.5;
}
