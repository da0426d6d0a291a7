/*
 * Three protobuf message types, LpOrderUnknown, LpOrderResolve and LpSession, each hold a few
 * integer, boolean and string fields and convert them to and from the protobuf binary wire format.
 * Writing runs WriteTo, then CodedOutputStream.WriteRawMessage, then InternalWriteTo, which emits
 * each field only when it differs from its default, in field-number order, and then replays any
 * unrecognised fields kept from parsing. CalculateSize applies the same skip rule, so its byte
 * count matches what InternalWriteTo writes. Reading runs through Parser or
 * MergeFrom(CodedInputStream), then ReadRawMessage, then InternalMergeFrom, which dispatches on
 * the raw tag and keeps anything unexpected in _unknownFields. Each Descriptor points at a fixed
 * slot in JournalReflection's message list, and instances share no state apart from the static
 * parser.
 */
using global::System;
using global::System.Collections.Generic;
using global::System.Diagnostics;
using global::Google.Protobuf;
using global::Google.Protobuf.Collections;
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
namespace BelraTor.Contracts.Journal.V1 {

[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed partial class LpOrderUnknown : pb::IMessage<LpOrderUnknown>
    , pb::IMessage
    , global::System.IEquatable<LpOrderUnknown>
    , pb::IDeepCloneable<LpOrderUnknown>
    , pb::IBufferMessage {
  /// <summary>
  /// One parser shared by all callers of Parser; its factory builds a fresh, empty LpOrderUnknown
  /// for each parse, so parsed instances never share field state.
  /// </summary>
  private static readonly pb::MessageParser<LpOrderUnknown> _parser = new pb::MessageParser<LpOrderUnknown>(() => new LpOrderUnknown());
  /// <summary>
  /// Holds wire fields whose tag this type does not recognise. It stays null until such a field is
  /// read. It is written back after the known fields, so a parse and write round trip keeps data
  /// this type cannot interpret.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pb::MessageParser<LpOrderUnknown> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Index 74 selects this message in the file descriptor's message list. Reflection, JSON
    // formatting and ToString all depend on it, so it must stay aligned with this type's position
    // in that list.
    get { return global::BelraTor.Contracts.Journal.V1.JournalReflection.Descriptor.MessageTypes[74]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public LpOrderUnknown() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public LpOrderUnknown(LpOrderUnknown other) : this() {
    // .NET strings are immutable, so copying the references gives an independent copy. Only the
    // unknown-field set is copied through UnknownFieldSet.Clone.
    lpOrderId_ = other.lpOrderId_;
    reason_ = other.reason_;
    detail_ = other.detail_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public LpOrderUnknown Clone() {
    return new LpOrderUnknown(this);
  }

  /// <summary>
  /// There is no presence tracking, so 0 doubles as unset. An explicit 0 and an absent field look
  /// identical to every method below, including on the wire.
  /// </summary>
  private long lpOrderId_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public long LpOrderId {
    get { return lpOrderId_; }
    set {
      lpOrderId_ = value;
    }
  }

  public const int LpOrderIdFieldNumber = 1;

  private string reason_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string Reason {
    get { return reason_; }
    set {
      // CheckNotNull throws on null, so the Length checks elsewhere in this class never see a null
      // string. To clear the field, assign "" instead.
      reason_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  public const int ReasonFieldNumber = 2;

  private string detail_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string Detail {
    get { return detail_; }
    set {
      detail_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  public const int DetailFieldNumber = 3;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as LpOrderUnknown);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public bool Equals(LpOrderUnknown other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Compares values field by field. The string != operator compares content ordinally, not
    // references.
    if (LpOrderId != other.LpOrderId) return false;
    if (Reason != other.Reason) return false;
    if (Detail != other.Detail) return false;
    // Unknown fields take part in equality. Two messages with the same three visible values but
    // different unrecognised data compare unequal.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override int GetHashCode() {
    // Fields at their default are skipped, so they add nothing to the hash. Messages that Equals
    // treats as equal therefore get the same hash.
    int hash = 1;
    if (LpOrderId != 0L) hash ^= LpOrderId.GetHashCode();
    if (Reason.Length != 0) hash ^= Reason.GetHashCode();
    if (Detail.Length != 0) hash ^= Detail.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    // Delegates to the buffer-based path. WriteRawMessage calls back into InternalWriteTo below.
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Tag 8 is (field 1 << 3) | wire type 0 (varint). Zero is never written, so after a round trip
    // 0 and absent cannot be told apart.
    if (LpOrderId != 0L) {
      output.WriteRawTag(8);
      output.WriteInt64(LpOrderId);
    }
    if (Reason.Length != 0) {
      // Tag 18 is field 2 with wire type 2 (length-delimited): a varint byte length followed by
      // the UTF-8 bytes.
      output.WriteRawTag(18);
      output.WriteString(Reason);
    }
    if (Detail.Length != 0) {
      // Tag 26 is field 3, also length-delimited. An empty Detail is skipped in the same way as an
      // empty Reason.
      output.WriteRawTag(26);
      output.WriteString(Detail);
    }
    if (_unknownFields != null) {
      // Unknown fields go last, after all known fields, in the order they were read.
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    if (LpOrderId != 0L) {
      // One tag byte plus the varint. For example, LpOrderId = 300 needs two 7-bit groups, so it
      // costs 1 + 2 = 3 bytes. A negative value always takes 10 varint bytes, so it costs 1 + 10 =
      // 11.
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(LpOrderId);
    }
    if (Reason.Length != 0) {
      // ComputeStringSize counts the length prefix plus the UTF-8 byte count, not the char count.
      // For example, Reason = "é" costs 1 tag + 1 length + 2 bytes = 4.
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Reason);
    }
    if (Detail.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Detail);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(LpOrderUnknown other) {
    // Merging null does nothing and does not throw.
    if (other == null) {
      return;
    }
    // Only non-default values overwrite, so merging can never reset a field to 0 or "". To clear a
    // field, assign it directly.
    if (other.LpOrderId != 0L) {
      LpOrderId = other.LpOrderId;
    }
    if (other.Reason.Length != 0) {
      Reason = other.Reason;
    }
    if (other.Detail.Length != 0) {
      Detail = other.Detail;
    }
    // Unknown fields from other are merged into this instance's set; the existing set is not
    // dropped.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    // Merges into the current values rather than starting from defaults. To get a clean parse, use
    // Parser or a new instance.
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of the input or of the current length limit, which ends the
    // loop.
    while ((tag = input.ReadTag()) != 0) {
      // Wire type 4 marks the end of a group. Returning leaves that tag for the enclosing group
      // parser to check.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      // Dispatch uses the whole tag, not just the field number. A known field sent with an
      // unexpected wire type, such as tag 10 (field 1 as length-delimited), falls through to
      // default and is kept as unknown instead of being misread.
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // Each occurrence overwrites the previous one, so if field 1 appears twice, the last
            // value wins.
            LpOrderId = input.ReadInt64();
            break;
          }
          case 18: {
            Reason = input.ReadString();
            break;
          }
          case 26: {
            Detail = input.ReadString();
            break;
          }
      }
    }
  }

}

[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed partial class LpOrderResolve : pb::IMessage<LpOrderResolve>
    , pb::IMessage
    , global::System.IEquatable<LpOrderResolve>
    , pb::IDeepCloneable<LpOrderResolve>
    , pb::IBufferMessage {
  /// <summary>
  /// Shared parser whose factory returns a new, empty LpOrderResolve per parse.
  /// </summary>
  private static readonly pb::MessageParser<LpOrderResolve> _parser = new pb::MessageParser<LpOrderResolve>(() => new LpOrderResolve());
  private pb::UnknownFieldSet _unknownFields;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pb::MessageParser<LpOrderResolve> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Index 75 in JournalReflection's message list. It follows the same alignment rule as the
    // other types here.
    get { return global::BelraTor.Contracts.Journal.V1.JournalReflection.Descriptor.MessageTypes[75]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public LpOrderResolve() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public LpOrderResolve(LpOrderResolve other) : this() {
    // All five fields are longs or immutable strings, so plain assignment yields an independent
    // copy. Only the unknown-field set needs cloning.
    lpOrderId_ = other.lpOrderId_;
    filledQty_ = other.filledQty_;
    price_ = other.price_;
    evidenceRef_ = other.evidenceRef_;
    approvedBy_ = other.approvedBy_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public LpOrderResolve Clone() {
    return new LpOrderResolve(this);
  }

  private long lpOrderId_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public long LpOrderId {
    get { return lpOrderId_; }
    set {
      lpOrderId_ = value;
    }
  }

  public const int LpOrderIdFieldNumber = 1;

  /// <summary>
  /// A plain int64 with no range check. Negative values are accepted and cost 10 varint bytes on
  /// the wire.
  /// </summary>
  private long filledQty_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public long FilledQty {
    get { return filledQty_; }
    set {
      filledQty_ = value;
    }
  }

  public const int FilledQtyFieldNumber = 2;

  /// <summary>
  /// Also unchecked. Whatever scale or unit the value uses is not enforced here, and 0 is
  /// indistinguishable from unset.
  /// </summary>
  private long price_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public long Price {
    get { return price_; }
    set {
      price_ = value;
    }
  }

  public const int PriceFieldNumber = 3;

  private string evidenceRef_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string EvidenceRef {
    get { return evidenceRef_; }
    set {
      // Rejects null. Assign "" to clear the field, which then is not written at all.
      evidenceRef_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  public const int EvidenceRefFieldNumber = 4;

  private string approvedBy_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string ApprovedBy {
    get { return approvedBy_; }
    set {
      approvedBy_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  public const int ApprovedByFieldNumber = 5;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as LpOrderResolve);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public bool Equals(LpOrderResolve other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // The order of comparisons only affects how soon a mismatch is found, not the result. Every
    // field, plus the unknown fields, must match.
    if (LpOrderId != other.LpOrderId) return false;
    if (FilledQty != other.FilledQty) return false;
    if (Price != other.Price) return false;
    if (EvidenceRef != other.EvidenceRef) return false;
    if (ApprovedBy != other.ApprovedBy) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override int GetHashCode() {
    int hash = 1;
    if (LpOrderId != 0L) hash ^= LpOrderId.GetHashCode();
    if (FilledQty != 0L) hash ^= FilledQty.GetHashCode();
    if (Price != 0L) hash ^= Price.GetHashCode();
    if (EvidenceRef.Length != 0) hash ^= EvidenceRef.GetHashCode();
    if (ApprovedBy.Length != 0) hash ^= ApprovedBy.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Fields are written in number order 1 to 5, with tags 8, 16 and 24 (varints) and 34 and 42
    // (length-delimited). Each tag is (field << 3) | wire type, for example 4 << 3 | 2 = 34.
    if (LpOrderId != 0L) {
      output.WriteRawTag(8);
      output.WriteInt64(LpOrderId);
    }
    if (FilledQty != 0L) {
      output.WriteRawTag(16);
      output.WriteInt64(FilledQty);
    }
    if (Price != 0L) {
      output.WriteRawTag(24);
      output.WriteInt64(Price);
    }
    if (EvidenceRef.Length != 0) {
      output.WriteRawTag(34);
      output.WriteString(EvidenceRef);
    }
    if (ApprovedBy.Length != 0) {
      output.WriteRawTag(42);
      output.WriteString(ApprovedBy);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    if (LpOrderId != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(LpOrderId);
    }
    if (FilledQty != 0L) {
      // Each varint field costs one tag byte plus its varint. For example, FilledQty = 100 fits in
      // one 7-bit group, so it costs 2 bytes, while FilledQty = 0 costs nothing.
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(FilledQty);
    }
    if (Price != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(Price);
    }
    if (EvidenceRef.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(EvidenceRef);
    }
    if (ApprovedBy.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(ApprovedBy);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(LpOrderResolve other) {
    if (other == null) {
      return;
    }
    // Each field merges on its own. An other holding only Price = 5 changes Price and leaves the
    // other four fields as they were.
    if (other.LpOrderId != 0L) {
      LpOrderId = other.LpOrderId;
    }
    if (other.FilledQty != 0L) {
      FilledQty = other.FilledQty;
    }
    if (other.Price != 0L) {
      Price = other.Price;
    }
    if (other.EvidenceRef.Length != 0) {
      EvidenceRef = other.EvidenceRef;
    }
    if (other.ApprovedBy.Length != 0) {
      ApprovedBy = other.ApprovedBy;
    }
    // The unknown fields of both messages are combined. Neither side's set is discarded.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    while ((tag = input.ReadTag()) != 0) {
      // Stops at an end-group tag (wire type 4) and leaves it for the enclosing parser.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      // Any tag other than these five, including a known field number with the wrong wire type, is
      // kept in _unknownFields.
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            LpOrderId = input.ReadInt64();
            break;
          }
          case 16: {
            // If a field repeats on the wire, the last value read wins.
            FilledQty = input.ReadInt64();
            break;
          }
          case 24: {
            Price = input.ReadInt64();
            break;
          }
          case 34: {
            EvidenceRef = input.ReadString();
            break;
          }
          case 42: {
            // ReadString decodes UTF-8 bytes. The result is passed through the null-checking
            // setter like any other assignment.
            ApprovedBy = input.ReadString();
            break;
          }
      }
    }
  }

}

[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed partial class LpSession : pb::IMessage<LpSession>
    , pb::IMessage
    , global::System.IEquatable<LpSession>
    , pb::IDeepCloneable<LpSession>
    , pb::IBufferMessage {
  /// <summary>
  /// Shared parser whose factory returns a new, empty LpSession per parse.
  /// </summary>
  private static readonly pb::MessageParser<LpSession> _parser = new pb::MessageParser<LpSession>(() => new LpSession());
  private pb::UnknownFieldSet _unknownFields;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pb::MessageParser<LpSession> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Index 76 in JournalReflection's message list. It must stay aligned with this type's position
    // there.
    get { return global::BelraTor.Contracts.Journal.V1.JournalReflection.Descriptor.MessageTypes[76]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public LpSession() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public LpSession(LpSession other) : this() {
    // Every field is a value type or an immutable string, so plain assignment copies it. The
    // unknown-field set is cloned separately.
    providerId_ = other.providerId_;
    sessionId_ = other.sessionId_;
    connectionEpoch_ = other.connectionEpoch_;
    up_ = other.up_;
    reason_ = other.reason_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public LpSession Clone() {
    return new LpSession(this);
  }

  /// <summary>
  /// An int32 with no range check. A negative value is sign-extended to a 10-byte varint on the
  /// wire, not 5 bytes.
  /// </summary>
  private int providerId_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public int ProviderId {
    get { return providerId_; }
    set {
      providerId_ = value;
    }
  }

  public const int ProviderIdFieldNumber = 1;

  private string sessionId_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string SessionId {
    get { return sessionId_; }
    set {
      sessionId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  public const int SessionIdFieldNumber = 2;

  /// <summary>
  /// As with the other integer fields, 0 is treated as unset and is neither written, hashed nor
  /// merged.
  /// </summary>
  private long connectionEpoch_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public long ConnectionEpoch {
    get { return connectionEpoch_; }
    set {
      connectionEpoch_ = value;
    }
  }

  public const int ConnectionEpochFieldNumber = 3;

  /// <summary>
  /// False is the default and is never written. A message with Up = false carries no field 4 at
  /// all, and a reader sees the same thing as if field 4 had never been sent.
  /// </summary>
  private bool up_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public bool Up {
    get { return up_; }
    set {
      up_ = value;
    }
  }

  public const int UpFieldNumber = 4;

  private string reason_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string Reason {
    get { return reason_; }
    set {
      // Rejects null. Assign "" to leave the reason out of the encoding.
      reason_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  public const int ReasonFieldNumber = 5;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override bool Equals(object other) {
    return Equals(other as LpSession);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public bool Equals(LpSession other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (ProviderId != other.ProviderId) return false;
    if (SessionId != other.SessionId) return false;
    if (ConnectionEpoch != other.ConnectionEpoch) return false;
    // A true Up compares unequal to a false one. Because false is never serialized, a parsed
    // message with field 4 absent equals one where Up was explicitly set to false.
    if (Up != other.Up) return false;
    if (Reason != other.Reason) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override int GetHashCode() {
    int hash = 1;
    if (ProviderId != 0) hash ^= ProviderId.GetHashCode();
    if (SessionId.Length != 0) hash ^= SessionId.GetHashCode();
    if (ConnectionEpoch != 0L) hash ^= ConnectionEpoch.GetHashCode();
    // Only a true Up changes the hash, which keeps the hash consistent with Equals when Up is at
    // its default.
    if (Up != false) hash ^= Up.GetHashCode();
    if (Reason.Length != 0) hash ^= Reason.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Tag 8 is field 1 as a varint. WriteInt32 sign-extends negative values, so ProviderId = -1
    // writes ten bytes after the tag.
    if (ProviderId != 0) {
      output.WriteRawTag(8);
      output.WriteInt32(ProviderId);
    }
    if (SessionId.Length != 0) {
      output.WriteRawTag(18);
      output.WriteString(SessionId);
    }
    // Tag 24 is field 3 as a varint. ConnectionEpoch is skipped when 0.
    if (ConnectionEpoch != 0L) {
      output.WriteRawTag(24);
      output.WriteInt64(ConnectionEpoch);
    }
    // Tag 32 is field 4 as a varint. Only true is written, as the single byte 1.
    if (Up != false) {
      output.WriteRawTag(32);
      output.WriteBool(Up);
    }
    if (Reason.Length != 0) {
      output.WriteRawTag(42);
      output.WriteString(Reason);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    if (ProviderId != 0) {
      // ComputeInt32Size returns 10 for any negative value, so ProviderId = -1 costs 11 bytes,
      // while ProviderId = 5 costs 2.
      size += 1 + pb::CodedOutputStream.ComputeInt32Size(ProviderId);
    }
    if (SessionId.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(SessionId);
    }
    if (ConnectionEpoch != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(ConnectionEpoch);
    }
    if (Up != false) {
      // A written bool is always one tag byte plus one value byte.
      size += 1 + 1;
    }
    if (Reason.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Reason);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(LpSession other) {
    if (other == null) {
      return;
    }
    if (other.ProviderId != 0) {
      ProviderId = other.ProviderId;
    }
    if (other.SessionId.Length != 0) {
      SessionId = other.SessionId;
    }
    if (other.ConnectionEpoch != 0L) {
      ConnectionEpoch = other.ConnectionEpoch;
    }
    // Merging can set Up to true but never back to false. A down state has to be assigned
    // directly, because a false in other is indistinguishable from unset.
    if (other.Up != false) {
      Up = other.Up;
    }
    if (other.Reason.Length != 0) {
      Reason = other.Reason;
    }
    // The unknown fields of both messages are combined. This instance's existing set is kept.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    while ((tag = input.ReadTag()) != 0) {
      // An end-group tag (wire type 4) ends this message's parse and is left for the caller.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      // Tags 8, 18, 24, 32 and 42 map to fields 1 to 5. Anything else, including a known field
      // number with an unexpected wire type, is kept in _unknownFields and written back later.
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            ProviderId = input.ReadInt32();
            break;
          }
          case 18: {
            SessionId = input.ReadString();
            break;
          }
          case 24: {
            ConnectionEpoch = input.ReadInt64();
            break;
          }
          case 32: {
            // ReadBool reads a varint and treats any non-zero value as true, so an input byte of 2
            // also sets Up.
            Up = input.ReadBool();
            break;
          }
          case 42: {
            Reason = input.ReadString();
            break;
          }
      }
    }
  }

}

}
