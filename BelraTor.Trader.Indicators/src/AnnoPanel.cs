/*
 * Immutable records for chart annotations: a titled panel holding a grid of cells as a list of
 * rows, and a button at a bar and price.
 */
namespace BelraTor.Trader.Indicators;

using System;
using System.Collections.Generic;

public sealed record AnnoPanel(
    string Title,
    IReadOnlyList<IReadOnlyList<AnnoCell>> Rows,
    bool BottomRight = true)
{
    /// <summary>
    /// These optional settings are set only in an object initializer, so a panel never changes
    /// after creation.
    /// </summary>
    public IReadOnlyList<AnnoCell>? Badge { get; init; }
    public bool Folded { get; init; }
    public string? OpenAction { get; init; }
    public string? CloseAction { get; init; }
}

public sealed record AnnoButton(
    int Bar,
    double Price,
    string Action,
    string? Text,
    string? Glyph,
    string? Color);
