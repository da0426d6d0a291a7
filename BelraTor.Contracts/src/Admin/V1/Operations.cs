/*
 * Defines two protocol buffer message classes: one holding a symbol id and name, a side, a volume
 * kept as text and a crossed flag; the other holding a position id, request id, reason, co-signer
 * id and password, and a dry-run flag. Each class keeps its fields at proto3 defaults (zero, empty
 * string, false, Side.Buy) until they are set. Writing goes WriteTo, then InternalWriteTo, which
 * skips default fields. Reading goes Parser or MergeFrom, then InternalMergeFrom, which keeps
 * unrecognised fields so they are written back out unchanged. Both classes get their type metadata
 * from the shared OperationsReflection descriptor.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace BelraTor.Contracts.Admin.V1 {

  #region Messages
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed partial class LpFlattenOrder : pb::IMessage<LpFlattenOrder>
      , pb::IBufferMessage
  {
    /// <summary>
    /// One shared parser per type; each parse builds a fresh instance through the parameterless
    /// constructor and fills it, so parsed messages never share state.
    /// </summary>
    private static readonly pb::MessageParser<LpFlattenOrder> _parser = new pb::MessageParser<LpFlattenOrder>(() => new LpFlattenOrder());
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<LpFlattenOrder> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // The index picks this type from the file descriptor's message list, so it must stay in step
      // with the order of messages in that descriptor, or reflection and JSON formatting will
      // describe the wrong type.
      get { return global::BelraTor.Contracts.Admin.V1.OperationsReflection.Descriptor.MessageTypes[19]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    /// <summary>
    /// Holds fields whose tags this class does not recognise. It stays null until such a field is
    /// read or merged in, so every use below checks for null first.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public LpFlattenOrder() {
      // If no other part of this partial class implements OnConstruction, C# drops this call and
      // the constructor does nothing.
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public LpFlattenOrder(LpFlattenOrder other) : this() {
      symbolId_ = other.symbolId_;
      symbol_ = other.symbol_;
      side_ = other.side_;
      volume_ = other.volume_;
      crossed_ = other.crossed_;
      // The scalar and string fields can be copied by assignment because strings are immutable,
      // but the unknown-field set is cloned so that later merges into the copy leave the source
      // untouched.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public LpFlattenOrder Clone() {
      return new LpFlattenOrder(this);
    }

    /// <summary>Field number for the "symbol_id" field.</summary>
    public const int SymbolIdFieldNumber = 1;
    private int symbolId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int SymbolId {
      get { return symbolId_; }
      set {
        symbolId_ = value;
      }
    }

    /// <summary>Field number for the "symbol" field.</summary>
    public const int SymbolFieldNumber = 2;
    private string symbol_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string Symbol {
      get { return symbol_; }
      set {
        // Strings start as "" and the setter throws ArgumentNullException on null, so Symbol is
        // never null and the Length checks below need no null guard.
        symbol_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "side" field.</summary>
    public const int SideFieldNumber = 3;
    /// <summary>
    /// Buy is the default for this enum field: it is never written to the wire, and a reader that
    /// finds no side field leaves Side as Buy.
    /// </summary>
    private global::BelraTor.Contracts.Admin.V1.Side side_ = global::BelraTor.Contracts.Admin.V1.Side.Buy;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public global::BelraTor.Contracts.Admin.V1.Side Side {
      get { return side_; }
      set {
        side_ = value;
      }
    }

    /// <summary>Field number for the "volume" field.</summary>
    public const int VolumeFieldNumber = 4;
    /// <summary>
    /// Volume is carried as text, not as a number, so the code compares and copies it as a string
    /// and leaves any numeric parsing to its callers.
    /// </summary>
    private string volume_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string Volume {
      get { return volume_; }
      set {
        volume_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "crossed" field.</summary>
    public const int CrossedFieldNumber = 5;
    private bool crossed_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Crossed {
      get { return crossed_; }
      set {
        crossed_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      // A non-LpFlattenOrder argument becomes null through the as cast, and the typed overload
      // then returns false for it.
      return Equals(other as LpFlattenOrder);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(LpFlattenOrder other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Fields are compared one by one, strings with ordinal ==, so "1.0" and "1.00" count as
      // different volumes.
      if (SymbolId != other.SymbolId) return false;
      if (Symbol != other.Symbol) return false;
      if (Side != other.Side) return false;
      if (Volume != other.Volume) return false;
      if (Crossed != other.Crossed) return false;
      // The static object.Equals treats two null unknown-field sets as equal, and a null set
      // against a non-null one as unequal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in only non-default fields, so a field left at its default adds
      // nothing; two messages that Equals calls equal therefore hash the same.
      int hash = 1;
      if (SymbolId != 0) hash ^= SymbolId.GetHashCode();
      if (Symbol.Length != 0) hash ^= Symbol.GetHashCode();
      if (Side != global::BelraTor.Contracts.Admin.V1.Side.Buy) hash ^= Side.GetHashCode();
      if (Volume.Length != 0) hash ^= Volume.GetHashCode();
      if (Crossed != false) hash ^= Crossed.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage hands control to InternalWriteTo below through the IBufferMessage
      // interface, so both output paths share one encoder.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each tag is the field number shifted left by three, ORed with the wire type: 8 is field 1
      // as a varint. Default values are skipped entirely, so an all-default message encodes to
      // zero bytes.
      if (SymbolId != 0) {
        output.WriteRawTag(8);
        output.WriteInt32(SymbolId);
      }
      if (Symbol.Length != 0) {
        // Tag 18 is field 2 with wire type 2, length-delimited: a length prefix followed by the
        // UTF-8 bytes.
        output.WriteRawTag(18);
        output.WriteString(Symbol);
      }
      if (Side != global::BelraTor.Contracts.Admin.V1.Side.Buy) {
        // The enum goes out as its integer value under tag 24, field 3 as a varint.
        output.WriteRawTag(24);
        output.WriteEnum((int) Side);
      }
      if (Volume.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(Volume);
      }
      if (Crossed != false) {
        // Tag 40 is field 5 as a varint; a bool set to true takes one byte.
        output.WriteRawTag(40);
        output.WriteBool(Crossed);
      }
      if (_unknownFields != null) {
        // Unrecognised fields are written after the known ones, in the order they were read.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (SymbolId != 0) {
        // Every field number here is at most 15, so each tag fits in one byte, hence the 1 +. For
        // example, SymbolId 5 costs 1 + 1 = 2 bytes, while a negative SymbolId is sign-extended to
        // a 10-byte varint and costs 11.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(SymbolId);
      }
      if (Symbol.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Symbol);
      }
      if (Side != global::BelraTor.Contracts.Admin.V1.Side.Buy) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Side);
      }
      if (Volume.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Volume);
      }
      if (Crossed != false) {
        // One tag byte plus one byte for the value true; false is never written.
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(LpFlattenOrder other) {
      // Merging null does nothing and does not throw.
      if (other == null) {
        return;
      }
      // Only non-default fields of other overwrite this message, so a merge can never reset a
      // field back to 0, "", Buy or false.
      if (other.SymbolId != 0) {
        SymbolId = other.SymbolId;
      }
      if (other.Symbol.Length != 0) {
        Symbol = other.Symbol;
      }
      if (other.Side != global::BelraTor.Contracts.Admin.V1.Side.Buy) {
        Side = other.Side;
      }
      if (other.Volume.Length != 0) {
        Volume = other.Volume;
      }
      if (other.Crossed != false) {
        Crossed = other.Crossed;
      }
      // Unknown fields from both sides are combined, not replaced; UnknownFieldSet.MergeFrom
      // returns the set to keep.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage calls InternalMergeFrom below, so fields already set on this instance stay
      // unless the input holds them again.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or of the current length limit, which ends the
      // loop.
      while ((tag = input.ReadTag()) != 0) {
      // Wire type 4 marks the end of a group; returning here hands control back to the caller
      // reading the enclosing group.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Tags not matched below, including a known field number sent with a different wire
            // type, are kept in _unknownFields and not dropped.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // If a field appears more than once, each occurrence overwrites the last, so the final
            // value in the input wins.
            SymbolId = input.ReadInt32();
            break;
          }
          case 18: {
            Symbol = input.ReadString();
            break;
          }
          case 24: {
            // The integer is cast straight to Side; a value with no named member stays in Side as
            // that raw number and is written back unchanged.
            Side = (global::BelraTor.Contracts.Admin.V1.Side) input.ReadEnum();
            break;
          }
          case 34: {
            Volume = input.ReadString();
            break;
          }
          case 40: {
            Crossed = input.ReadBool();
            break;
          }
        }
      }
    }
  }

  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed partial class LpOrphanCloseRequest : pb::IMessage<LpOrphanCloseRequest>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Like the parser above: each parse builds a new LpOrphanCloseRequest through the
    /// parameterless constructor.
    /// </summary>
    private static readonly pb::MessageParser<LpOrphanCloseRequest> _parser = new pb::MessageParser<LpOrphanCloseRequest>(() => new LpOrphanCloseRequest());
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<LpOrphanCloseRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 20 is the next entry in the same descriptor list that LpFlattenOrder reads at 19.
      get { return global::BelraTor.Contracts.Admin.V1.OperationsReflection.Descriptor.MessageTypes[20]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public LpOrphanCloseRequest() {
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public LpOrphanCloseRequest(LpOrphanCloseRequest other) : this() {
      positionId_ = other.positionId_;
      requestId_ = other.requestId_;
      reason_ = other.reason_;
      coSigner_ = other.coSigner_;
      coSignerPassword_ = other.coSignerPassword_;
      dryRun_ = other.dryRun_;
      // As in the other copy constructor, only the unknown-field set needs a real clone; the rest
      // is plain assignment.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public LpOrphanCloseRequest Clone() {
      return new LpOrphanCloseRequest(this);
    }

    /// <summary>Field number for the "position_id" field.</summary>
    public const int PositionIdFieldNumber = 1;
    /// <summary>
    /// A 64-bit id; 0 is the default and is treated as unset on the wire.
    /// </summary>
    private long positionId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public long PositionId {
      get { return positionId_; }
      set {
        positionId_ = value;
      }
    }

    /// <summary>Field number for the "request_id" field.</summary>
    public const int RequestIdFieldNumber = 2;
    private string requestId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string RequestId {
      get { return requestId_; }
      set {
        // Like every string setter here, it refuses null, so clearing a value means assigning "".
        requestId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "reason" field.</summary>
    public const int ReasonFieldNumber = 3;
    private string reason_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string Reason {
      get { return reason_; }
      set {
        reason_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "co_signer" field.</summary>
    public const int CoSignerFieldNumber = 4;
    /// <summary>
    /// CoSigner is a 64-bit number, not text, and defaults to 0 like PositionId.
    /// </summary>
    private long coSigner_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public long CoSigner {
      get { return coSigner_; }
      set {
        coSigner_ = value;
      }
    }

    /// <summary>Field number for the "co_signer_password" field.</summary>
    public const int CoSignerPasswordFieldNumber = 5;
    private string coSignerPassword_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string CoSignerPassword {
      get { return coSignerPassword_; }
      set {
        coSignerPassword_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "dry_run" field.</summary>
    public const int DryRunFieldNumber = 6;
    /// <summary>
    /// Defaults to false and is only sent when true, so a reader that sees no dry_run field reads
    /// it as false.
    /// </summary>
    private bool dryRun_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool DryRun {
      get { return dryRun_; }
      set {
        dryRun_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as LpOrphanCloseRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(LpOrphanCloseRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (PositionId != other.PositionId) return false;
      // The four string fields are compared with ordinal ==, so case or whitespace differences
      // make two requests unequal.
      if (RequestId != other.RequestId) return false;
      if (Reason != other.Reason) return false;
      if (CoSigner != other.CoSigner) return false;
      if (CoSignerPassword != other.CoSignerPassword) return false;
      if (DryRun != other.DryRun) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // Same scheme as LpFlattenOrder: start at 1 and XOR in only the fields that differ from
      // their defaults.
      if (PositionId != 0L) hash ^= PositionId.GetHashCode();
      if (RequestId.Length != 0) hash ^= RequestId.GetHashCode();
      if (Reason.Length != 0) hash ^= Reason.GetHashCode();
      if (CoSigner != 0L) hash ^= CoSigner.GetHashCode();
      if (CoSignerPassword.Length != 0) hash ^= CoSignerPassword.GetHashCode();
      if (DryRun != false) hash ^= DryRun.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (PositionId != 0L) {
        output.WriteRawTag(8);
        // Tag 8 is field 1 as a varint; WriteInt64 encodes negative ids in ten bytes.
        output.WriteInt64(PositionId);
      }
      if (RequestId.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(RequestId);
      }
      if (Reason.Length != 0) {
        // Tag 26 is field 3, length-delimited.
        output.WriteRawTag(26);
        output.WriteString(Reason);
      }
      if (CoSigner != 0L) {
        // Tag 32 is field 4 as a varint, the same encoding as PositionId.
        output.WriteRawTag(32);
        output.WriteInt64(CoSigner);
      }
      if (CoSignerPassword.Length != 0) {
        // Tag 42 is field 5, length-delimited; it is skipped when the password is "".
        output.WriteRawTag(42);
        output.WriteString(CoSignerPassword);
      }
      if (DryRun != false) {
        // Tag 48 is field 6 as a varint.
        output.WriteRawTag(48);
        output.WriteBool(DryRun);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (PositionId != 0L) {
        // For example, PositionId 300 needs a two-byte varint, so this adds 1 + 2 = 3 bytes.
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(PositionId);
      }
      if (RequestId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(RequestId);
      }
      if (Reason.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Reason);
      }
      if (CoSigner != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(CoSigner);
      }
      if (CoSignerPassword.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(CoSignerPassword);
      }
      if (DryRun != false) {
        // One tag byte plus one value byte, added only when DryRun is true.
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(LpOrphanCloseRequest other) {
      if (other == null) {
        return;
      }
      // As in the other class, a merge only copies non-default values, so merging a request whose
      // DryRun is false leaves this one's DryRun as it was.
      if (other.PositionId != 0L) {
        PositionId = other.PositionId;
      }
      if (other.RequestId.Length != 0) {
        RequestId = other.RequestId;
      }
      if (other.Reason.Length != 0) {
        Reason = other.Reason;
      }
      if (other.CoSigner != 0L) {
        CoSigner = other.CoSigner;
      }
      if (other.CoSignerPassword.Length != 0) {
        CoSignerPassword = other.CoSignerPassword;
      }
      if (other.DryRun != false) {
        DryRun = other.DryRun;
      }
      // Unknown fields from both messages are kept together.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // Reads tag by tag until ReadTag returns 0 at the end of the input.
      while ((tag = input.ReadTag()) != 0) {
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Unmatched tags are stored so that WriteTo sends them out again.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // A repeated position_id overwrites the earlier one; the last value read wins.
            PositionId = input.ReadInt64();
            break;
          }
          case 18: {
            RequestId = input.ReadString();
            break;
          }
          case 26: {
            Reason = input.ReadString();
            break;
          }
          case 32: {
            // The wire type must match: a co_signer sent as length-delimited arrives as tag 34,
            // falls to default and is kept as an unknown field.
            CoSigner = input.ReadInt64();
            break;
          }
          case 42: {
            CoSignerPassword = input.ReadString();
            break;
          }
          case 48: {
            // ReadBool treats any non-zero varint as true.
            DryRun = input.ReadBool();
            break;
          }
        }
      }
    }
  }

  #endregion

}

#endregion Designer generated code
