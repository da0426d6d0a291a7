using System.Buffers.Binary;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BelraTor.Algo.Hosting;

/// <summary>What a frame carries. The platform sends the first seven, the sandbox the rest.</summary>
public enum MessageType : byte
{
    Load = 1,
    Init,
    Bars,
    Tick,
    Stop,
    Describe,
    TradeResult,
    Meta = 20,
    Outputs,
    Done,
    Error,
    Log,
    TradeRequest
}

public sealed record StopMsg;

/// <summary>Ends every event.</summary>
public sealed record DoneMsg(bool StopRequested);

/// <summary>The algo failed; Line is the user's source line, 0 when unknown.</summary>
public sealed record ErrorMsg(string Message, int Line);

public sealed record LogMsg(string Text);

/// <summary>
/// The wire between the platform and the sandbox: a 4-byte little-endian body length, one
/// MessageType byte, then the body as UTF-8 JSON.
/// </summary>
public static class Frames
{
    /// <summary>PascalCase names as declared; NaN and infinities travel as named literals.</summary>
    public static JsonSerializerOptions Json { get; } = new()
    {
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
    };

    public static void Write(Stream stream, MessageType type, object body)
    {
        var json = JsonSerializer.SerializeToUtf8Bytes(body, body.GetType(), Json);
        var frame = new byte[5 + json.Length];
        BinaryPrimitives.WriteInt32LittleEndian(frame, json.Length);
        frame[4] = (byte)type;
        json.CopyTo(frame, 5);
        stream.Write(frame);
        stream.Flush();
    }

    /// <summary>
    /// Null at the end of the stream; InvalidDataException for a body over maxBytes, and
    /// EndOfStreamException for a stream that ends inside a frame.
    /// </summary>
    public static async Task<(MessageType, byte[])?> ReadAsync(Stream stream, int maxBytes, CancellationToken cancel)
    {
        var header = new byte[5];
        int read = await stream.ReadAtLeastAsync(header, header.Length, throwOnEndOfStream: false, cancel).ConfigureAwait(false);
        if (read == 0) return null;
        if (read < header.Length) throw new EndOfStreamException("The stream ended inside a frame header.");
        int length = BinaryPrimitives.ReadInt32LittleEndian(header);
        if (length < 0 || length > maxBytes) throw new InvalidDataException($"A frame of {length} bytes is outside 0..{maxBytes}.");
        var body = new byte[length];
        await stream.ReadExactlyAsync(body, cancel).ConfigureAwait(false);
        return ((MessageType)header[4], body);
    }

    public static T Body<T>(byte[] body) =>
        JsonSerializer.Deserialize<T>(body, Json) ?? throw new InvalidDataException($"An empty {typeof(T).Name}.");
}
