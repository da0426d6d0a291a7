/*
 * Collects annotations in four lists, each created empty per instance; contents can change but the
 * lists cannot be replaced.
 */
namespace BelraTor.Trader.Indicators;

using System.Collections.Generic;

public sealed class Annotations {
    public List<AnnoLine>   Lines   { get; } = new();
    public List<AnnoBubble> Bubbles { get; } = new();
    public List<AnnoPanel>  Panels  { get; } = new();
    public List<AnnoButton> Buttons { get; } = new();
    /// <summary>
    /// May be null and is fixed once constructed.
    /// </summary>
    public object?          State   { get; init; }
}
