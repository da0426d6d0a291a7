/*
 * Holds a protobuf message with a 64-bit position id and two string fields, volume and status, and
 * converts it to and from the binary wire format. Values arrive through the setters, MergeFrom or
 * the shared parser. CalculateSize and InternalWriteTo check the fields in the same order with the
 * same default tests, so the computed size matches the bytes written. Fields left at zero or empty
 * are never written. When reading, any tag other than the three known ones is kept in
 * _unknownFields and written back out later.
 */
using pb = global::Google.Protobuf;

namespace BelraTor.Contracts.Crm.V1;

[System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class CopyUnlinkPositionOutcome :
    pb::IMessage<CopyUnlinkPositionOutcome>,
    pb::IBufferMessage
{
    /// <summary>
    /// One parser is shared by all callers; its factory makes an empty instance that
    /// InternalMergeFrom then fills.
    /// </summary>
    private static readonly pb::MessageParser<CopyUnlinkPositionOutcome> _parser =
        new(() => new CopyUnlinkPositionOutcome());

    public static pb::MessageParser<CopyUnlinkPositionOutcome> Parser => _parser;
    /// <summary>
    /// Selects the message type by its position in the Crm descriptor, so the index must follow
    /// this message's order there.
    /// </summary>
    public static pb::Reflection.MessageDescriptor Descriptor =>
        CrmReflection.Descriptor.MessageTypes[2];
    pb::Reflection.MessageDescriptor pb::IMessage.Descriptor => Descriptor;

    /// <summary>
    /// Stays null until a read or merge meets an unrecognised field; each method below checks for
    /// null before using it.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    public CopyUnlinkPositionOutcome()
    {
    }

    public CopyUnlinkPositionOutcome(CopyUnlinkPositionOutcome other) : this()
    {
        positionId_ = other.positionId_;
        volume_ = other.volume_;
        status_ = other.status_;
        _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    public CopyUnlinkPositionOutcome Clone() => new(this);

    public const int PositionIdFieldNumber = 1;
    private long positionId_;
    public long PositionId
    {
        get => positionId_;
        set => positionId_ = value;
    }

    public const int VolumeFieldNumber = 2;
    private string volume_ = "";
    public string Volume
    {
        get => volume_;
        // Null is rejected with an exception; the empty string is the unset value and is not
        // serialised.
        set => volume_ = pb::ProtoPreconditions.CheckNotNull(value, nameof(value));
    }

    public const int StatusFieldNumber = 3;
    private string status_ = "";
    public string Status
    {
        get => status_;
        set => status_ = pb::ProtoPreconditions.CheckNotNull(value, nameof(value));
    }

    public override bool Equals(object other) => Equals(other as CopyUnlinkPositionOutcome);

    public bool Equals(CopyUnlinkPositionOutcome other)
    {
        if (other is null)
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        if (PositionId != other.PositionId)
        {
            return false;
        }
        // String inequality compares contents ordinally, not references.
        if (Volume != other.Volume)
        {
            return false;
        }
        if (Status != other.Status)
        {
            return false;
        }
        return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
        var hash = 1;
        // A field at its default adds nothing to the hash, so a message with every field unset
        // hashes to 1.
        if (PositionId != 0)
        {
            hash ^= PositionId.GetHashCode();
        }
        if (Volume.Length != 0)
        {
            hash ^= Volume.GetHashCode();
        }
        if (Status.Length != 0)
        {
            hash ^= Status.GetHashCode();
        }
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
        if (PositionId != 0)
        {
            // Tag 8 is (1 << 3) | 0: field 1 with varint wire type.
            output.WriteRawTag(8);
            output.WriteInt64(PositionId);
        }
        if (Volume.Length != 0)
        {
            // Tag 18 is (2 << 3) | 2: field 2, length-delimited; Status uses 26 = (3 << 3) | 2.
            output.WriteRawTag(18);
            output.WriteString(Volume);
        }
        if (Status.Length != 0)
        {
            output.WriteRawTag(26);
            output.WriteString(Status);
        }
        if (_unknownFields is not null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    public int CalculateSize()
    {
        var size = 0;
        if (PositionId != 0)
        {
            // The 1 is the single tag byte; for example, PositionId 300 needs a 2-byte varint,
            // giving 3, while any negative id takes 10 varint bytes plus the tag.
            size += 1 + pb::CodedOutputStream.ComputeInt64Size(PositionId);
        }
        if (Volume.Length != 0)
        {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(Volume);
        }
        if (Status.Length != 0)
        {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(Status);
        }
        if (_unknownFields is not null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    public void MergeFrom(CopyUnlinkPositionOutcome other)
    {
        if (other is null)
        {
            return;
        }
        // Only non-default values overwrite, so a merge can never reset a field back to 0 or
        // empty.
        if (other.PositionId != 0)
        {
            PositionId = other.PositionId;
        }
        if (other.Volume.Length != 0)
        {
            Volume = other.Volume;
        }
        if (other.Status.Length != 0)
        {
            Status = other.Status;
        }
        _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(pb::CodedInputStream input) => input.ReadRawMessage(this);

    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            // Wire type 4 marks the end of a group, so reading stops here when this message is
            // nested as a group.
            if ((tag & 7) == 4)
            {
                return;
            }
            switch (tag)
            {
                case 8:
                    PositionId = input.ReadInt64();
                    break;
                case 18:
                    Volume = input.ReadString();
                    break;
                case 26:
                    Status = input.ReadString();
                    break;
                default:
                    // Unrecognised tags are stored rather than dropped, including a known field
                    // number sent with a different wire type.
                    _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }
}
