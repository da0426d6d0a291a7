/*
 * Defines two protobuf messages for an admin operations API. LpPriceFeedProvider carries one
 * feed's identity, price status, switch-off details, rank and two bitmask fields. LpPriceOrder
 * pairs a string key with an ordered list of provider ids. Both classes support cloning, value
 * equality, sizing, binary writing, and parsing through Parser or MergeFrom. As in proto3, fields
 * holding 0, false or "" are never written, so CalculateSize and InternalWriteTo must skip exactly
 * the same fields for the computed size to match the bytes written.
 */
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

namespace BelraTor.Contracts.Admin.V1;

/// <summary>
/// One liquidity-provider price feed with its price status and
/// switch-off details.
/// </summary>
[DebuggerDisplay("{ToString(),nq}")]
public sealed class LpPriceFeedProvider : IMessage<LpPriceFeedProvider>, IBufferMessage
{
    /// <summary>
    /// Shared factory behind Parser; each parse starts from a fresh empty instance and fills it
    /// through InternalMergeFrom.
    /// </summary>
    private static readonly MessageParser<LpPriceFeedProvider> _parser = new(() => new LpPriceFeedProvider());
    /// <summary>
    /// Stays null until a tag not listed in the switch is read. Those fields are then kept here and
    /// written back out, so a round trip keeps data this class has no property for.
    /// </summary>
    private UnknownFieldSet _unknownFields;

    /// <summary>
    /// Field numbers fix the wire tags as number &lt;&lt; 3 | wire type. For example, FedNow is 14
    /// &lt;&lt; 3 | 0 = 112, and OffReason, a length-delimited string, is 8 &lt;&lt; 3 | 2 = 66.
    /// </summary>
    public const int IdFieldNumber = 1;
    public const int NameFieldNumber = 2;
    public const int KindFieldNumber = 3;
    public const int EnabledFieldNumber = 4;
    public const int PricesUpFieldNumber = 5;
    public const int PricesSinceUsFieldNumber = 6;
    public const int SwitchedOffFieldNumber = 7;
    public const int OffReasonFieldNumber = 8;
    public const int OffByFieldNumber = 9;
    public const int OffActorFieldNumber = 10;
    public const int OffSinceUsFieldNumber = 11;
    public const int PriorityFieldNumber = 12;
    public const int SymbolsFieldNumber = 13;
    public const int FedNowFieldNumber = 14;

    private int id_;
    private string name_ = "";
    private string kind_ = "";
    private bool enabled_;
    private bool pricesUp_;
    private long pricesSinceUs_;
    private bool switchedOff_;
    private string offReason_ = "";
    private long offBy_;
    private string offActor_ = "";
    private long offSinceUs_;
    private int priority_;
    private int symbols_;
    private int fedNow_;

    public static MessageParser<LpPriceFeedProvider> Parser => _parser;

    /// <summary>
    /// The index must match this message's position among the message types of the
    /// OperationsReflection file descriptor, or reflection and JSON formatting would describe the
    /// wrong message.
    /// </summary>
    public static MessageDescriptor Descriptor => OperationsReflection.Descriptor.MessageTypes[10];

    MessageDescriptor IMessage.Descriptor => Descriptor;

    public LpPriceFeedProvider()
    {
    }

    /// <summary>
    /// Strings are immutable, so sharing them is enough, but the unknown-field set is cloned so
    /// later merges into the copy cannot reach the source.
    /// </summary>
    public LpPriceFeedProvider(LpPriceFeedProvider other) : this()
    {
        id_ = other.id_;
        name_ = other.name_;
        kind_ = other.kind_;
        enabled_ = other.enabled_;
        pricesUp_ = other.pricesUp_;
        pricesSinceUs_ = other.pricesSinceUs_;
        switchedOff_ = other.switchedOff_;
        offReason_ = other.offReason_;
        offBy_ = other.offBy_;
        offActor_ = other.offActor_;
        offSinceUs_ = other.offSinceUs_;
        priority_ = other.priority_;
        symbols_ = other.symbols_;
        fedNow_ = other.fedNow_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public LpPriceFeedProvider Clone() => new LpPriceFeedProvider(this);

    public int Id { get => id_; set => id_ = value; }
    /// <summary>
    /// CheckNotNull throws on null, which keeps every string field non-null; the Length checks in
    /// hashing, sizing, writing and merging depend on that.
    /// </summary>
    public string Name { get => name_; set => name_ = ProtoPreconditions.CheckNotNull(value, "value"); }
    public string Kind { get => kind_; set => kind_ = ProtoPreconditions.CheckNotNull(value, "value"); }
    public bool Enabled { get => enabled_; set => enabled_ = value; }
    public bool PricesUp { get => pricesUp_; set => pricesUp_ = value; }

    /// <summary>Unix microseconds since which prices have been up.</summary>
    public long PricesSinceUs { get => pricesSinceUs_; set => pricesSinceUs_ = value; }

    /// <summary>True while this feed is switched off.</summary>
    public bool SwitchedOff { get => switchedOff_; set => switchedOff_ = value; }

    /// <summary>Reason the LP was switched off.</summary>
    public string OffReason { get => offReason_; set => offReason_ = ProtoPreconditions.CheckNotNull(value, "value"); }

    /// <summary>Kind of actor that switched the LP off.</summary>
    public long OffBy { get => offBy_; set => offBy_ = value; }

    /// <summary>Who switched it off.</summary>
    public string OffActor { get => offActor_; set => offActor_ = ProtoPreconditions.CheckNotNull(value, "value"); }

    /// <summary>Unix microseconds the LP was switched off.</summary>
    public long OffSinceUs { get => offSinceUs_; set => offSinceUs_ = value; }

    /// <summary>The feed's rank.</summary>
    public int Priority { get => priority_; set => priority_ = value; }

    /// <summary>Bitmask of symbols this feed can quote.</summary>
    public int Symbols { get => symbols_; set => symbols_ = value; }

    /// <summary>Bitmask of FedNow flags.</summary>
    public int FedNow { get => fedNow_; set => fedNow_ = value; }

    /// <summary>
    /// A non-LpPriceFeedProvider argument becomes null through the as cast and compares unequal.
    /// </summary>
    public override bool Equals(object other) => Equals(other as LpPriceFeedProvider);

    /// <summary>
    /// Compares every field, then the unknown fields, so two messages parsed from the same bytes
    /// compare equal. String fields compare by ordinal value.
    /// </summary>
    public bool Equals(LpPriceFeedProvider other)
    {
        if (other is null) return false;
        if (ReferenceEquals(other, this)) return true;
        if (Id != other.Id) return false;
        if (Name != other.Name) return false;
        if (Kind != other.Kind) return false;
        if (Enabled != other.Enabled) return false;
        if (PricesUp != other.PricesUp) return false;
        if (PricesSinceUs != other.PricesSinceUs) return false;
        if (SwitchedOff != other.SwitchedOff) return false;
        if (OffReason != other.OffReason) return false;
        if (OffBy != other.OffBy) return false;
        if (OffActor != other.OffActor) return false;
        if (OffSinceUs != other.OffSinceUs) return false;
        if (Priority != other.Priority) return false;
        if (Symbols != other.Symbols) return false;
        if (FedNow != other.FedNow) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Starts at 1 and XORs only non-default fields, so a field left at 0 or "" leaves the hash
    /// unchanged, the same way it is skipped on the wire.
    /// </summary>
    public override int GetHashCode()
    {
        int hash = 1;
        if (Id != 0) hash ^= Id.GetHashCode();
        if (Name.Length != 0) hash ^= Name.GetHashCode();
        if (Kind.Length != 0) hash ^= Kind.GetHashCode();
        if (Enabled) hash ^= Enabled.GetHashCode();
        if (PricesUp) hash ^= PricesUp.GetHashCode();
        if (PricesSinceUs != 0L) hash ^= PricesSinceUs.GetHashCode();
        if (SwitchedOff) hash ^= SwitchedOff.GetHashCode();
        if (OffReason.Length != 0) hash ^= OffReason.GetHashCode();
        if (OffBy != 0L) hash ^= OffBy.GetHashCode();
        if (OffActor.Length != 0) hash ^= OffActor.GetHashCode();
        if (OffSinceUs != 0L) hash ^= OffSinceUs.GetHashCode();
        if (Priority != 0) hash ^= Priority.GetHashCode();
        if (Symbols != 0) hash ^= Symbols.GetHashCode();
        if (FedNow != 0) hash ^= FedNow.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

    /// <summary>
    /// Fields go out in ascending field number. Each value is preceded by its one-byte tag, which
    /// is enough because every field number is below 16.
    /// </summary>
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (Id != 0) { output.WriteRawTag(8); output.WriteInt32(Id); }
        if (Name.Length != 0) { output.WriteRawTag(18); output.WriteString(Name); }
        if (Kind.Length != 0) { output.WriteRawTag(26); output.WriteString(Kind); }
        if (Enabled) { output.WriteRawTag(32); output.WriteBool(Enabled); }
        if (PricesUp) { output.WriteRawTag(40); output.WriteBool(PricesUp); }
        if (PricesSinceUs != 0L) { output.WriteRawTag(48); output.WriteInt64(PricesSinceUs); }
        if (SwitchedOff) { output.WriteRawTag(56); output.WriteBool(SwitchedOff); }
        if (OffReason.Length != 0) { output.WriteRawTag(66); output.WriteString(OffReason); }
        if (OffBy != 0L) { output.WriteRawTag(72); output.WriteInt64(OffBy); }
        if (OffActor.Length != 0) { output.WriteRawTag(82); output.WriteString(OffActor); }
        if (OffSinceUs != 0L) { output.WriteRawTag(88); output.WriteInt64(OffSinceUs); }
        if (Priority != 0) { output.WriteRawTag(96); output.WriteInt32(Priority); }
        if (Symbols != 0) { output.WriteRawTag(104); output.WriteInt32(Symbols); }
        if (FedNow != 0) { output.WriteRawTag(112); output.WriteInt32(FedNow); }
        _unknownFields?.WriteTo(ref output);
    }

    /// <summary>
    /// Each present field costs one tag byte plus its encoded value. For example, Id = 300 adds 1 +
    /// 2 = 3 bytes, because 300 needs a two-byte varint. A negative int32 such as a negative
    /// Priority takes a 10-byte varint.
    /// </summary>
    public int CalculateSize()
    {
        int size = 0;
        if (Id != 0) size += 1 + CodedOutputStream.ComputeInt32Size(Id);
        if (Name.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Name);
        if (Kind.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Kind);
        // A bool costs one tag byte and one value byte, so 2 bytes in total.
        if (Enabled) size += 2;
        if (PricesUp) size += 2;
        if (PricesSinceUs != 0L) size += 1 + CodedOutputStream.ComputeInt64Size(PricesSinceUs);
        if (SwitchedOff) size += 2;
        if (OffReason.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(OffReason);
        if (OffBy != 0L) size += 1 + CodedOutputStream.ComputeInt64Size(OffBy);
        if (OffActor.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(OffActor);
        if (OffSinceUs != 0L) size += 1 + CodedOutputStream.ComputeInt64Size(OffSinceUs);
        if (Priority != 0) size += 1 + CodedOutputStream.ComputeInt32Size(Priority);
        if (Symbols != 0) size += 1 + CodedOutputStream.ComputeInt32Size(Symbols);
        if (FedNow != 0) size += 1 + CodedOutputStream.ComputeInt32Size(FedNow);
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    /// <summary>
    /// Only non-default values in other overwrite this one. Merging therefore cannot clear a field:
    /// an other with Enabled false leaves a true Enabled as it is.
    /// </summary>
    public void MergeFrom(LpPriceFeedProvider other)
    {
        if (other is null) return;
        if (other.Id != 0) Id = other.Id;
        if (other.Name.Length != 0) Name = other.Name;
        if (other.Kind.Length != 0) Kind = other.Kind;
        if (other.Enabled) Enabled = other.Enabled;
        if (other.PricesUp) PricesUp = other.PricesUp;
        if (other.PricesSinceUs != 0L) PricesSinceUs = other.PricesSinceUs;
        if (other.SwitchedOff) SwitchedOff = other.SwitchedOff;
        if (other.OffReason.Length != 0) OffReason = other.OffReason;
        if (other.OffBy != 0L) OffBy = other.OffBy;
        if (other.OffActor.Length != 0) OffActor = other.OffActor;
        if (other.OffSinceUs != 0L) OffSinceUs = other.OffSinceUs;
        if (other.Priority != 0) Priority = other.Priority;
        if (other.Symbols != 0) Symbols = other.Symbols;
        if (other.FedNow != 0) FedNow = other.FedNow;
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Parsing runs through InternalMergeFrom below, so reading into an existing instance merges
    /// field by field rather than replacing it.
    /// </summary>
    public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

    /// <summary>
    /// Reads tags until ReadTag returns 0 at end of input. A repeated tag simply overwrites the
    /// earlier value, so the last occurrence wins.
    /// </summary>
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0u)
        {
            // Wire type 4 marks the end of a group. Returning here hands control back to the
            // reader of the enclosing message.
            if ((tag & 7u) == 4u) return;
            switch (tag)
            {
                case 8: Id = input.ReadInt32(); break;
                case 18: Name = input.ReadString(); break;
                case 26: Kind = input.ReadString(); break;
                case 32: Enabled = input.ReadBool(); break;
                case 40: PricesUp = input.ReadBool(); break;
                case 48: PricesSinceUs = input.ReadInt64(); break;
                case 56: SwitchedOff = input.ReadBool(); break;
                case 66: OffReason = input.ReadString(); break;
                case 72: OffBy = input.ReadInt64(); break;
                case 82: OffActor = input.ReadString(); break;
                case 88: OffSinceUs = input.ReadInt64(); break;
                case 96: Priority = input.ReadInt32(); break;
                case 104: Symbols = input.ReadInt32(); break;
                case 112: FedNow = input.ReadInt32(); break;
                default:
                    // Unrecognized tags, and known field numbers arriving with an unexpected wire
                    // type, are kept as unknown fields instead of raising an error.
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }
}

/// <summary>
/// An order of provider ids for one market-recipe key.
/// </summary>
[DebuggerDisplay("{ToString(),nq}")]
public sealed class LpPriceOrder : IMessage<LpPriceOrder>, IBufferMessage
{
    private static readonly MessageParser<LpPriceOrder> _parser = new(() => new LpPriceOrder());
    /// <summary>
    /// Tag 18 is field 2 with the length-delimited wire type, so the ids are written packed: one
    /// tag, one length, then the varints.
    /// </summary>
    private static readonly FieldCodec<int> _repeated_providers_codec = FieldCodec.ForInt32(18u);
    private UnknownFieldSet _unknownFields;

    public const int KeyFieldNumber = 1;
    public const int ProvidersFieldNumber = 2;

    private string key_ = "";
    /// <summary>
    /// Readonly, so callers change the contents through Providers and never swap the list itself.
    /// </summary>
    private readonly RepeatedField<int> providers_ = new RepeatedField<int>();

    public static MessageParser<LpPriceOrder> Parser => _parser;

    public static MessageDescriptor Descriptor => OperationsReflection.Descriptor.MessageTypes[11];

    MessageDescriptor IMessage.Descriptor => Descriptor;

    public LpPriceOrder()
    {
    }

    public LpPriceOrder(LpPriceOrder other) : this()
    {
        key_ = other.key_;
        // The copy gets its own list, so adding ids to the clone leaves the source unchanged.
        providers_ = other.providers_.Clone();
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public LpPriceOrder Clone() => new LpPriceOrder(this);

    /// <summary>Market-recipe key.</summary>
    public string Key { get => key_; set => key_ = ProtoPreconditions.CheckNotNull(value, "value"); }
    public RepeatedField<int> Providers => providers_;

    public override bool Equals(object other) => Equals(other as LpPriceOrder);

    public bool Equals(LpPriceOrder other)
    {
        if (other is null) return false;
        if (ReferenceEquals(other, this)) return true;
        if (Key != other.Key) return false;
        // The lists compare element by element in order, so [3, 1] and [1, 3] are unequal.
        if (!providers_.Equals(other.providers_)) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
        int hash = 1;
        if (Key.Length != 0) hash ^= Key.GetHashCode();
        // The list hash is always mixed in; an empty list still contributes a fixed value, so
        // equal messages keep equal hashes.
        hash ^= providers_.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (Key.Length != 0) { output.WriteRawTag(10); output.WriteString(Key); }
        // An empty list writes nothing; otherwise all ids go into a single packed record.
        providers_.WriteTo(ref output, _repeated_providers_codec);
        _unknownFields?.WriteTo(ref output);
    }

    public int CalculateSize()
    {
        int size = 0;
        if (Key.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Key);
        // The codec's packed size covers the tag, the length prefix and every varint, and must
        // agree with the write above.
        size += providers_.CalculateSize(_repeated_providers_codec);
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    public void MergeFrom(LpPriceOrder other)
    {
        if (other is null) return;
        if (other.Key.Length != 0) Key = other.Key;
        // Provider ids are appended, not replaced. Merging [1, 2] into a message holding [5] gives
        // [5, 1, 2], while Key is replaced only when other's key is non-empty.
        providers_.Add(other.providers_);
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0u)
        {
            if ((tag & 7u) == 4u) return;
            switch (tag)
            {
                case 10: Key = input.ReadString(); break;
                // Tag 16 is field 2 sent unpacked as single varints, and tag 18 is the packed
                // form. The codec reads both, so input from either encoding fills the list.
                case 16:
                case 18: providers_.AddEntriesFrom(ref input, _repeated_providers_codec); break;
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }
}
