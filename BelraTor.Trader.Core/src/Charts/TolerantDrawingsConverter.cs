/*
 * Reads a JSON object that maps keys to drawing arrays. Each drawing is deserialized on its own,
 * so one that fails with a caught exception type is dropped while the rest load. Writing emits the
 * same object shape.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace BelraTor.Trader.Core.Charts;
/// Skips one broken drawing instead of rejecting the whole drawings file.
public sealed class TolerantDrawingsConverter : JsonConverter<Dictionary<string, List<DrawingObject>>> {
  public override Dictionary<string, List<DrawingObject>> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
    Dictionary<string, List<DrawingObject>> result = new();
    using JsonDocument document = JsonDocument.ParseValue(ref reader);
    // A root that is not an object, such as an array or a string, yields an empty dictionary
    // rather than an error.
    if (document.RootElement.ValueKind != JsonValueKind.Object) return result;
    foreach (JsonProperty property in document.RootElement.EnumerateObject()) {
      List<DrawingObject> drawings = [];
      // A key whose value is not an array is still kept, with an empty list.
      if (property.Value.ValueKind == JsonValueKind.Array)
        foreach (JsonElement item in property.Value.EnumerateArray())
          try {
            DrawingObject? drawing = JsonSerializer.Deserialize<DrawingObject>(item, options);
            if (drawing != null) drawings.Add(drawing);
          } catch (Exception e) when (e is JsonException or NotSupportedException or InvalidOperationException or FormatException) { }
      // If the JSON repeats a key, the later list replaces the earlier one.
      result[property.Name] = drawings;
    }
    return result;
  }
  public override void Write(Utf8JsonWriter writer, Dictionary<string, List<DrawingObject>> value, JsonSerializerOptions options) {
    writer.WriteStartObject();
    foreach ((string key, List<DrawingObject> drawings) in value) {
      writer.WritePropertyName(key);
      JsonSerializer.Serialize(writer, drawings, options);
    }
    writer.WriteEndObject();
  }
}
