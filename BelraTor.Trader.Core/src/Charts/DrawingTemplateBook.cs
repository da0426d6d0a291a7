/*
 * Keeps named and default drawing styles in a plain list. Each kind has at most one default, and
 * named styles are matched case-insensitively within their kind. New applies the kind's default
 * when a drawing is created.
 */
namespace BelraTor.Trader.Core.Charts;
public static class DrawingTemplateBook {
  public static IEnumerable<DrawingTemplate> Of(List<DrawingTemplate> book, DrawingKind kind) => book
    .Where(t => t.Kind == kind && !t.IsDefault).OrderBy(t => t.Name, StringComparer.CurrentCultureIgnoreCase);
  /// Replaces one with the same name.
  public static void Save(List<DrawingTemplate> book, DrawingObject drawing, string name) {
    // Trimming first means " Red " replaces an existing "red". A name that trims to empty saves
    // the default for the kind.
    name = name.Trim();
    book.RemoveAll(t => t.Kind == drawing.Kind && string.Equals(t.Name, name, StringComparison.CurrentCultureIgnoreCase));
    book.Add(new DrawingTemplate { Kind = drawing.Kind, Name = name, Style = drawing.StyleOnly() });
  }
  public static bool Remove(List<DrawingTemplate> book, DrawingKind kind, string name) =>
    book.RemoveAll(t => t.Kind == kind && string.Equals(t.Name, name, StringComparison.CurrentCultureIgnoreCase)) > 0;
  /// The remembered default for the kind, null when none.
  public static DrawingObject? DefaultOf(List<DrawingTemplate> book, DrawingKind kind) =>
    book.FirstOrDefault(t => t.Kind == kind && t.IsDefault)?.Style;
  /// A fresh drawing with the remembered default applied.
  public static DrawingObject New(List<DrawingTemplate> book, DrawingKind kind, bool lightBackground) {
    // The catalog drawing comes first so the remembered style only overlays it; without a default
    // it stays unchanged.
    DrawingObject drawing = DrawingCatalog.New(kind, lightBackground);
    DrawingObject? style = DefaultOf(book, kind);
    if (style != null) drawing.TakeStyle(style);
    return drawing;
  }
}
