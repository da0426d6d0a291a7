/*
 * Generic counterpart for lists: each array element is deserialized alone, and an element that
 * fails with a caught exception type is skipped. Writing emits a plain array.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace BelraTor.Trader.Core.Charts;
/// Skips a broken item instead of rejecting the whole saved file.
public sealed class TolerantListConverter<T> : JsonConverter<List<T>> {
  public override List<T> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
    List<T> result = [];
    using JsonDocument document = JsonDocument.ParseValue(ref reader);
    // Any root that is not an array yields an empty list.
    if (document.RootElement.ValueKind != JsonValueKind.Array) return result;
    foreach (JsonElement item in document.RootElement.EnumerateArray()) {
      try {
        T? value = JsonSerializer.Deserialize<T>(item, options);
        // Elements that deserialize to null, such as a JSON null, are also dropped.
        if (value is not null) result.Add(value);
      } catch (Exception e) when (e is JsonException or NotSupportedException or InvalidOperationException or FormatException) { /* skip the broken one */ }
    }
    return result;
  }
  public override void Write(Utf8JsonWriter writer, List<T> value, JsonSerializerOptions options) {
    writer.WriteStartArray();
    foreach (T item in value) JsonSerializer.Serialize(writer, item, options);
    writer.WriteEndArray();
  }
}
