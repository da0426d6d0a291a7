/*
 * Represents a request message with no declared fields. Its only state is _unknownFields, which
 * collects every field a reader meets so the fields can be written back unchanged. Two instances
 * are equal when neither holds unknown fields or when both hold equal sets. A message with nothing
 * stored serialises to zero bytes.
 */
using pb = global::Google.Protobuf;

namespace BelraTor.Contracts.Crm.V1;

[System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class ListAccountTypesRequest :
    pb::IMessage<ListAccountTypesRequest>,
    pb::IBufferMessage
{
    private static readonly pb::MessageParser<ListAccountTypesRequest> _parser =
        new(() => new ListAccountTypesRequest());

    public static pb::MessageParser<ListAccountTypesRequest> Parser => _parser;
    /// <summary>
    /// Selects the message type by its position in the Crm descriptor, so the index must follow
    /// this message's order there.
    /// </summary>
    public static pb::Reflection.MessageDescriptor Descriptor =>
        CrmReflection.Descriptor.MessageTypes[3];
    pb::Reflection.MessageDescriptor pb::IMessage.Descriptor => Descriptor;

    private pb::UnknownFieldSet _unknownFields;

    public ListAccountTypesRequest()
    {
    }

    public ListAccountTypesRequest(ListAccountTypesRequest other) : this()
    {
        // With no declared fields, copying the unknown-field set is the whole clone.
        _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    public ListAccountTypesRequest Clone() => new(this);

    public override bool Equals(object other) => Equals(other as ListAccountTypesRequest);

    public bool Equals(ListAccountTypesRequest other)
    {
        if (other is null)
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
        // Stays 1 when no unknown fields were read, so all empty instances hash alike.
        var hash = 1;
        if (_unknownFields is not null)
        {
            hash ^= _unknownFields.GetHashCode();
        }
        return hash;
    }

    public override string ToString() => pb::JsonFormatter.ToDiagnosticString(this);

    public void WriteTo(pb::CodedOutputStream output) => output.WriteRawMessage(this);

    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
    {
        if (_unknownFields is not null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    public int CalculateSize()
    {
        // Returns 0 for a message with no unknown fields, so writing it emits nothing.
        var size = 0;
        if (_unknownFields is not null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    public void MergeFrom(ListAccountTypesRequest other)
    {
        if (other is null)
        {
            return;
        }
        // Merging a null message is a no-op; otherwise only unknown fields are combined.
        _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(pb::CodedInputStream input) => input.ReadRawMessage(this);

    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            // A wire type of 4 ends an enclosing group and stops the read.
            if ((tag & 7) == 4)
            {
                return;
            }
            // Every tag counts as unknown here, so fields from a sender with a newer schema are
            // kept instead of lost.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
        }
    }
}
