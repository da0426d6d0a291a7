namespace BelraTor.Algo.Hosting;

/// <summary>
/// Error and the three payloads default to null, so a reply built from only Id and Ok carries no
/// payload.
/// </summary>
public sealed record TradeReplyMsg(
    int        Id,
    bool       Ok,
    string?    Error    = null,
    PositionDto? Position = null,
    OrderDto?    Order    = null,
    AccountDto?  Account  = null
);

public sealed record ParamMeta(
    string Id,
    string Name,
    string Type,
    double Default,
    double Min,
    double Max,
    double Step);

public sealed record OutputMeta(
    string Id,
    string Name,
    string Color,
    string Style,
    double Thickness);

/// <summary>
/// Record equality compares Levels, Params and Outputs by array reference, so two messages with
/// equal contents in separate arrays are not equal.
/// </summary>
public sealed record MetaMsg(
    string Kind,
    string TypeName,
    string Name,
    string Description,
    bool   Overlay,
    double[] Levels,
    double ScaleMin,
    double ScaleMax,
    ParamMeta[] Params,
    OutputMeta[] Outputs)
{
    /// <summary>
    /// Not a positional parameter, so it is set with an object initializer, defaults to false, and
    /// is left out of deconstruction.
    /// </summary>
    public bool SupportsPositionPriceDigits { get; init; }
}

public sealed record OutputsMsg(int From, double[][] Values);
