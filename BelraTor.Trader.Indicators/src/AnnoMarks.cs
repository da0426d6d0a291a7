namespace BelraTor.Trader.Indicators;

/// <summary>One cell of a panel row: its text, an optional colour and weight.</summary>
public sealed record AnnoCell(string Text, string? Color, bool Bold = false);

/// <summary>
/// A horizontal line from bar FromBar to bar ToBar (negative: to the right edge) at a price
/// (decimal, not points), with an optional label at its right end.
/// </summary>
public sealed record AnnoLine(
    int FromBar,
    int ToBar,
    double Price,
    string Color,
    double Width = 1,
    bool Dashed = false,
    bool Faded = false,
    string? Label = null);

/// <summary>A text bubble at a bar and price; Up hangs it below the price with an up mark.</summary>
public sealed record AnnoBubble(int Bar, double Price, string Text, string Color, bool Up);
