/*
 * Holds one company record as a Protocol Buffers message and converts it to and from the binary
 * wire format. Reading enters through Parser or MergeFrom(CodedInputStream), which hand control to
 * InternalMergeFrom. Writing enters through WriteTo, which reaches InternalWriteTo, and
 * CalculateSize must report exactly the number of bytes InternalWriteTo produces. Scalar and
 * string fields at their default value are skipped when writing, hashing and merging, and nested
 * messages are touched only when non-null. Tags the reader does not recognise are kept in
 * _unknownFields and written back out, so a record keeps data from fields this class does not
 * declare.
 */
using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

namespace BelraTor.Contracts.Platform.V1
{
    /// <summary>
    /// The debugger shows the JSON text from ToString instead of the type name, and nq drops the
    /// surrounding quotes.
    /// </summary>
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class Company : IMessage<Company>, IMessage, System.IEquatable<Company>, IDeepCloneable<Company>, IBufferMessage
    {
        /// <summary>
        /// One shared parser for the type; its factory builds an empty Company that parsing then
        /// fills through InternalMergeFrom.
        /// </summary>
        private static readonly MessageParser<Company> _parser = new MessageParser<Company>(() => new Company());
        /// <summary>
        /// Stays null until the reader meets a tag it does not recognise; Equals, GetHashCode,
        /// CalculateSize and the writer all allow for the null.
        /// </summary>
        private UnknownFieldSet _unknownFields;

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public static MessageParser<Company> Parser { get { return _parser; } }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public static MessageDescriptor Descriptor
        {
            // Index 16 picks this message's entry from the file descriptor's message list, so it
            // must match this message's position there for reflection and JSON formatting to
            // describe the right fields.
            get { return PlatformReflection.Descriptor.MessageTypes[16]; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public Company()
        {
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public Company(Company other) : this()
        {
            id_ = other.id_;
            code_ = other.code_;
            name_ = other.name_;
            kind_ = other.kind_;
            parentId_ = other.parentId_;
            status_ = other.status_;
            statusReason_ = other.statusReason_;
            // Nested messages are cloned rather than shared, so changing a nested Quotas on the
            // copy leaves the source untouched; a null source stays null.
            quotas_ = other.quotas_ != null ? other.quotas_.Clone() : null;
            reservedByChildren_ = other.reservedByChildren_ != null ? other.reservedByChildren_.Clone() : null;
            environment_ = other.environment_ != null ? other.environment_.Clone() : null;
            mainId_ = other.mainId_;
            createdUs_ = other.createdUs_;
            statusUs_ = other.statusUs_;
            statusBeforeSuspend_ = other.statusBeforeSuspend_;
            profile_ = other.profile_ != null ? other.profile_.Clone() : null;
            // The repeated field is never null because it is readonly and initialised, so it is
            // cloned without a null check; the copy gets its own list, and adding or removing
            // servers on one instance does not affect the other.
            servers_ = other.servers_.Clone();
            listed_ = other.listed_;
            directoryId_ = other.directoryId_;
            review_ = other.review_ != null ? other.review_.Clone() : null;
            // Unknown fields are copied too, so a clone writes the same bytes as its source.
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public Company Clone()
        {
            return new Company(this);
        }

        public const int IdFieldNumber = 1;
        private int id_;
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public int Id
        {
            get { return id_; }
            set { id_ = value; }
        }

        public const int CodeFieldNumber = 2;
        private string code_ = "";
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public string Code
        {
            get { return code_; }
            // Rejects null with an exception, which keeps every string field non-null;
            // GetHashCode, CalculateSize and the writer read Length without a null check and
            // depend on this.
            set { code_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public const int NameFieldNumber = 3;
        private string name_ = "";
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public string Name
        {
            get { return name_; }
            set { name_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public const int KindFieldNumber = 4;
        private CompanyKind kind_;
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public CompanyKind Kind
        {
            get { return kind_; }
            set { kind_ = value; }
        }

        public const int ParentIdFieldNumber = 5;
        private int parentId_;
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public int ParentId
        {
            get { return parentId_; }
            set { parentId_ = value; }
        }

        public const int StatusFieldNumber = 6;
        private CompanyStatus status_;
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public CompanyStatus Status
        {
            get { return status_; }
            set { status_ = value; }
        }

        public const int StatusReasonFieldNumber = 7;
        private string statusReason_ = "";
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public string StatusReason
        {
            get { return statusReason_; }
            set { statusReason_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public const int QuotasFieldNumber = 8;
        private Quotas quotas_;
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public Quotas Quotas
        {
            get { return quotas_; }
            set { quotas_ = value; }
        }

        public const int ReservedByChildrenFieldNumber = 9;
        private Quotas reservedByChildren_;
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public Quotas ReservedByChildren
        {
            get { return reservedByChildren_; }
            set { reservedByChildren_ = value; }
        }

        public const int EnvironmentFieldNumber = 10;
        private EnvironmentInfo environment_;
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public EnvironmentInfo Environment
        {
            get { return environment_; }
            set { environment_ = value; }
        }

        public const int MainIdFieldNumber = 11;
        private int mainId_;
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public int MainId
        {
            get { return mainId_; }
            set { mainId_ = value; }
        }

        public const int CreatedUsFieldNumber = 12;
        private long createdUs_;
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public long CreatedUs
        {
            get { return createdUs_; }
            set { createdUs_ = value; }
        }

        public const int StatusUsFieldNumber = 13;
        private long statusUs_;
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public long StatusUs
        {
            get { return statusUs_; }
            set { statusUs_ = value; }
        }

        public const int StatusBeforeSuspendFieldNumber = 14;
        private CompanyStatus statusBeforeSuspend_;
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public CompanyStatus StatusBeforeSuspend
        {
            get { return statusBeforeSuspend_; }
            set { statusBeforeSuspend_ = value; }
        }

        public const int ProfileFieldNumber = 15;
        private BrokerProfile profile_;
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public BrokerProfile Profile
        {
            get { return profile_; }
            set { profile_ = value; }
        }

        public const int ServersFieldNumber = 16;
        /// <summary>
        /// Tag 130 is field 16 with wire type 2 (16 &lt;&lt; 3 | 2), meaning each server is written
        /// as a length-prefixed nested message.
        /// </summary>
        private static readonly FieldCodec<BrokerServer> _repeated_servers_codec
            = FieldCodec.ForMessage(130, BrokerServer.Parser);
        /// <summary>
        /// Readonly and created up front, so callers change the list through the Servers getter and
        /// the field itself cannot be replaced or set to null.
        /// </summary>
        private readonly RepeatedField<BrokerServer> servers_ = new RepeatedField<BrokerServer>();
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public RepeatedField<BrokerServer> Servers
        {
            get { return servers_; }
        }

        public const int ListedFieldNumber = 17;
        private bool listed_;
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public bool Listed
        {
            get { return listed_; }
            set { listed_ = value; }
        }

        public const int DirectoryIdFieldNumber = 18;
        private string directoryId_ = "";
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public string DirectoryId
        {
            get { return directoryId_; }
            set { directoryId_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public const int ReviewFieldNumber = 19;
        private BelraTorReview review_;
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public BelraTorReview Review
        {
            get { return review_; }
            set { review_ = value; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            // A non-Company argument becomes null through the cast, and the typed overload returns
            // false for it.
            return Equals(other as Company);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public bool Equals(Company other)
        {
            // Checks for null first, so a.Equals(null) is false. The reference check then lets an
            // instance equal itself without comparing every field.
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(other, this)) return true;
            if (Id != other.Id) return false;
            if (Code != other.Code) return false;
            if (Name != other.Name) return false;
            if (Kind != other.Kind) return false;
            if (ParentId != other.ParentId) return false;
            if (Status != other.Status) return false;
            if (StatusReason != other.StatusReason) return false;
            // object.Equals treats two null nested messages as equal and a null against a non-null
            // as unequal; otherwise it calls the nested message's own Equals.
            if (!object.Equals(Quotas, other.Quotas)) return false;
            if (!object.Equals(ReservedByChildren, other.ReservedByChildren)) return false;
            if (!object.Equals(Environment, other.Environment)) return false;
            if (MainId != other.MainId) return false;
            if (CreatedUs != other.CreatedUs) return false;
            if (StatusUs != other.StatusUs) return false;
            if (StatusBeforeSuspend != other.StatusBeforeSuspend) return false;
            if (!object.Equals(Profile, other.Profile)) return false;
            // The server lists are compared element by element in order, so the same servers in a
            // different order are not equal.
            if (!servers_.Equals(other.servers_)) return false;
            if (Listed != other.Listed) return false;
            if (DirectoryId != other.DirectoryId) return false;
            if (!object.Equals(Review, other.Review)) return false;
            // Unknown fields take part in equality, so two records that agree on every declared
            // field but carry different unrecognised data are not equal.
            return object.Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            // Each non-default field is XORed into a seed of 1. Skipping defaults keeps the hash
            // the same for two instances that Equals considers equal, for example Id 0 versus Id
            // never set.
            int hash = 1;
            if (Id != 0) hash ^= Id.GetHashCode();
            if (Code.Length != 0) hash ^= Code.GetHashCode();
            if (Name.Length != 0) hash ^= Name.GetHashCode();
            if (Kind != default(CompanyKind)) hash ^= Kind.GetHashCode();
            if (ParentId != 0) hash ^= ParentId.GetHashCode();
            if (Status != default(CompanyStatus)) hash ^= Status.GetHashCode();
            if (StatusReason.Length != 0) hash ^= StatusReason.GetHashCode();
            if (quotas_ != null) hash ^= Quotas.GetHashCode();
            if (reservedByChildren_ != null) hash ^= ReservedByChildren.GetHashCode();
            if (environment_ != null) hash ^= Environment.GetHashCode();
            if (MainId != 0) hash ^= MainId.GetHashCode();
            if (CreatedUs != 0L) hash ^= CreatedUs.GetHashCode();
            if (StatusUs != 0L) hash ^= StatusUs.GetHashCode();
            if (StatusBeforeSuspend != default(CompanyStatus)) hash ^= StatusBeforeSuspend.GetHashCode();
            if (profile_ != null) hash ^= Profile.GetHashCode();
            // Added without a condition because the list is never null; an empty list still
            // contributes its own hash.
            hash ^= servers_.GetHashCode();
            if (Listed) hash ^= Listed.GetHashCode();
            if (DirectoryId.Length != 0) hash ^= DirectoryId.GetHashCode();
            if (review_ != null) hash ^= Review.GetHashCode();
            if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
            return hash;
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override string ToString()
        {
            // Produces JSON text meant for logs and debugging, and is what DebuggerDisplay shows.
            return JsonFormatter.ToDiagnosticString(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void WriteTo(CodedOutputStream output)
        {
            // WriteRawMessage calls back into InternalWriteTo, so that method holds the real
            // field-by-field encoding.
            output.WriteRawMessage(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            // Fields are written in ascending field-number order, and a field at its default is
            // left out entirely. For example, Id 5 is written as the tag byte 8 (field 1, varint)
            // followed by the byte 5, while Id 0 writes nothing.
            if (Id != 0)
            {
                output.WriteRawTag(8);
                output.WriteInt32(Id);
            }
            if (Code.Length != 0)
            {
                // Tag 18 is field 2 with wire type 2. The string follows as a length prefix and
                // then its UTF-8 bytes, so Code "ab" becomes 18, 2, 'a', 'b'.
                output.WriteRawTag(18);
                output.WriteString(Code);
            }
            if (Name.Length != 0)
            {
                output.WriteRawTag(26);
                output.WriteString(Name);
            }
            if (Kind != default(CompanyKind))
            {
                output.WriteRawTag(32);
                output.WriteEnum((int)Kind);
            }
            if (ParentId != 0)
            {
                output.WriteRawTag(40);
                output.WriteInt32(ParentId);
            }
            if (Status != default(CompanyStatus))
            {
                output.WriteRawTag(48);
                output.WriteEnum((int)Status);
            }
            if (StatusReason.Length != 0)
            {
                output.WriteRawTag(58);
                output.WriteString(StatusReason);
            }
            if (quotas_ != null)
            {
                output.WriteRawTag(66);
                output.WriteMessage(Quotas);
            }
            if (reservedByChildren_ != null)
            {
                output.WriteRawTag(74);
                output.WriteMessage(ReservedByChildren);
            }
            if (environment_ != null)
            {
                output.WriteRawTag(82);
                output.WriteMessage(Environment);
            }
            if (MainId != 0)
            {
                output.WriteRawTag(88);
                output.WriteInt32(MainId);
            }
            if (CreatedUs != 0L)
            {
                output.WriteRawTag(96);
                output.WriteInt64(CreatedUs);
            }
            if (StatusUs != 0L)
            {
                output.WriteRawTag(104);
                output.WriteInt64(StatusUs);
            }
            if (StatusBeforeSuspend != default(CompanyStatus))
            {
                output.WriteRawTag(112);
                output.WriteEnum((int)StatusBeforeSuspend);
            }
            if (profile_ != null)
            {
                output.WriteRawTag(122);
                output.WriteMessage(Profile);
            }
            // Writes one tagged, length-prefixed entry per server and nothing for an empty list,
            // so the list needs no condition around it.
            servers_.WriteTo(ref output, _repeated_servers_codec);
            if (Listed)
            {
                // Field numbers from 16 up no longer fit in a one-byte tag. 17 << 3 is 136, which
                // as a varint is the two bytes 136, 1.
                output.WriteRawTag(136, 1);
                output.WriteBool(Listed);
            }
            if (DirectoryId.Length != 0)
            {
                output.WriteRawTag(146, 1);
                output.WriteString(DirectoryId);
            }
            if (review_ != null)
            {
                output.WriteRawTag(154, 1);
                output.WriteMessage(Review);
            }
            // Unknown fields go last, after every declared field, so data read from an
            // unrecognised tag is written back out.
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            // Must follow InternalWriteTo exactly, including the same default-skipping conditions.
            // A mismatch makes length prefixes disagree with the bytes that are actually written.
            int size = 0;
            // The 1 is the one-byte tag used by fields 1 to 15; the rest is the varint length of
            // the value. For example, Id 300 needs 2 bytes, so this adds 3.
            if (Id != 0) size += 1 + CodedOutputStream.ComputeInt32Size(Id);
            if (Code.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Code);
            if (Name.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Name);
            if (Kind != default(CompanyKind)) size += 1 + CodedOutputStream.ComputeEnumSize((int)Kind);
            if (ParentId != 0) size += 1 + CodedOutputStream.ComputeInt32Size(ParentId);
            if (Status != default(CompanyStatus)) size += 1 + CodedOutputStream.ComputeEnumSize((int)Status);
            if (StatusReason.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(StatusReason);
            if (quotas_ != null) size += 1 + CodedOutputStream.ComputeMessageSize(Quotas);
            if (reservedByChildren_ != null) size += 1 + CodedOutputStream.ComputeMessageSize(ReservedByChildren);
            if (environment_ != null) size += 1 + CodedOutputStream.ComputeMessageSize(Environment);
            if (MainId != 0) size += 1 + CodedOutputStream.ComputeInt32Size(MainId);
            if (CreatedUs != 0L) size += 1 + CodedOutputStream.ComputeInt64Size(CreatedUs);
            if (StatusUs != 0L) size += 1 + CodedOutputStream.ComputeInt64Size(StatusUs);
            if (StatusBeforeSuspend != default(CompanyStatus)) size += 1 + CodedOutputStream.ComputeEnumSize((int)StatusBeforeSuspend);
            if (profile_ != null) size += 1 + CodedOutputStream.ComputeMessageSize(Profile);
            size += servers_.CalculateSize(_repeated_servers_codec);
            // Listed true always costs 3 bytes: the two tag bytes 136 and 1, plus the single byte
            // of the bool.
            if (Listed) size += 2 + 1;
            // Fields 16 and up cost 2 tag bytes instead of 1.
            if (DirectoryId.Length != 0) size += 2 + CodedOutputStream.ComputeStringSize(DirectoryId);
            if (review_ != null) size += 2 + CodedOutputStream.ComputeMessageSize(Review);
            if (_unknownFields != null) size += _unknownFields.CalculateSize();
            return size;
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void MergeFrom(Company other)
        {
            // Merging from null is a no-op rather than an error.
            if (other == null) return;
            // Only non-default values overwrite. A merge can therefore never reset a field to 0,
            // an empty string or the default enum; those must be assigned directly.
            if (other.Id != 0) Id = other.Id;
            if (other.Code.Length != 0) Code = other.Code;
            if (other.Name.Length != 0) Name = other.Name;
            if (other.Kind != default(CompanyKind)) Kind = other.Kind;
            if (other.ParentId != 0) ParentId = other.ParentId;
            if (other.Status != default(CompanyStatus)) Status = other.Status;
            if (other.StatusReason.Length != 0) StatusReason = other.StatusReason;
            if (other.quotas_ != null)
            {
                // Nested messages are merged field by field instead of replaced, so values already
                // set on this side survive unless the other side sets them. An empty target is
                // created first so there is something to merge into.
                if (quotas_ == null) Quotas = new Quotas();
                Quotas.MergeFrom(other.Quotas);
            }
            if (other.reservedByChildren_ != null)
            {
                if (reservedByChildren_ == null) ReservedByChildren = new Quotas();
                ReservedByChildren.MergeFrom(other.ReservedByChildren);
            }
            if (other.environment_ != null)
            {
                if (environment_ == null) Environment = new EnvironmentInfo();
                Environment.MergeFrom(other.Environment);
            }
            if (other.MainId != 0) MainId = other.MainId;
            if (other.CreatedUs != 0L) CreatedUs = other.CreatedUs;
            if (other.StatusUs != 0L) StatusUs = other.StatusUs;
            if (other.StatusBeforeSuspend != default(CompanyStatus)) StatusBeforeSuspend = other.StatusBeforeSuspend;
            if (other.profile_ != null)
            {
                if (profile_ == null) Profile = new BrokerProfile();
                Profile.MergeFrom(other.Profile);
            }
            // Servers are appended, not replaced or matched, so merging the same record twice
            // leaves every server in the list twice.
            servers_.Add(other.servers_);
            // Listed can only move from false to true here, because a false source is skipped.
            if (other.Listed) Listed = other.Listed;
            if (other.DirectoryId.Length != 0) DirectoryId = other.DirectoryId;
            if (other.review_ != null)
            {
                if (review_ == null) Review = new BelraTorReview();
                Review.MergeFrom(other.Review);
            }
            // Combines both unknown field sets, so data from neither side is dropped.
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void MergeFrom(CodedInputStream input)
        {
            // ReadRawMessage drives InternalMergeFrom, so reading into an existing instance merges
            // into it rather than clearing it first.
            input.ReadRawMessage(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            // ReadTag returns 0 at the end of the input, which ends the loop. The same tag may
            // appear more than once: scalars and strings keep the last value read, nested messages
            // merge each occurrence, and servers append.
            while ((tag = input.ReadTag()) != 0)
            {
                // Wire type 4 marks the end of a group, so reading stops when this message is
                // embedded as a group; the caller deals with the closing tag.
                if ((tag & 7) == 4)
                {
                    return;
                }
                switch (tag)
                {
                    default:
                        // Any tag not listed below is stored rather than skipped, so a later
                        // WriteTo writes it back unchanged.
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    case 8:
                        Id = input.ReadInt32();
                        break;
                    case 18:
                        Code = input.ReadString();
                        break;
                    case 26:
                        Name = input.ReadString();
                        break;
                    case 32:
                        Kind = (CompanyKind)input.ReadEnum();
                        break;
                    case 40:
                        ParentId = input.ReadInt32();
                        break;
                    case 48:
                        Status = (CompanyStatus)input.ReadEnum();
                        break;
                    case 58:
                        StatusReason = input.ReadString();
                        break;
                    case 66:
                        // Creates the nested message only when it is absent, so a second
                        // occurrence of tag 66 merges into the first one instead of replacing it.
                        if (quotas_ == null) Quotas = new Quotas();
                        input.ReadMessage(Quotas);
                        break;
                    case 74:
                        if (reservedByChildren_ == null) ReservedByChildren = new Quotas();
                        input.ReadMessage(ReservedByChildren);
                        break;
                    case 82:
                        if (environment_ == null) Environment = new EnvironmentInfo();
                        input.ReadMessage(Environment);
                        break;
                    case 88:
                        MainId = input.ReadInt32();
                        break;
                    case 96:
                        CreatedUs = input.ReadInt64();
                        break;
                    case 104:
                        StatusUs = input.ReadInt64();
                        break;
                    case 112:
                        StatusBeforeSuspend = (CompanyStatus)input.ReadEnum();
                        break;
                    case 122:
                        if (profile_ == null) Profile = new BrokerProfile();
                        input.ReadMessage(Profile);
                        break;
                    case 130:
                        // Each tag 130 entry reads one server and appends it to the existing list.
                        servers_.AddEntriesFrom(ref input, _repeated_servers_codec);
                        break;
                    // The two wire bytes 136, 1 decode to the single varint 136, which is why the
                    // case value exceeds one byte.
                    case 136:
                        Listed = input.ReadBool();
                        break;
                    case 146:
                        DirectoryId = input.ReadString();
                        break;
                    case 154:
                        if (review_ == null) Review = new BelraTorReview();
                        input.ReadMessage(Review);
                        break;
                }
            }
        }
    }
}
