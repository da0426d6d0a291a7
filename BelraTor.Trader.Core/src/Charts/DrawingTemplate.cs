namespace BelraTor.Trader.Core.Charts;
public sealed class DrawingTemplate {
  /// True for the silent, unnamed template that new drawings start from.
  public bool IsDefault => Name.Length == 0;
  /// Empty -> the per-kind default.
  public string Name { get; set; } = string.Empty;
  /// <summary>
  /// Kind and Name together identify a template. An empty Name marks the kind's single default.
  /// </summary>
  public DrawingKind Kind { get; set; }
  /// Colour, width and style only.
  public DrawingObject Style { get; set; } = new();
}
