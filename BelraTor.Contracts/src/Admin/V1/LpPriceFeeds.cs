/*
 * Defines a protobuf message that reports LP price-feed state: a controllable flag, a refusal
 * string, six repeated sub-message lists, an int64 read_us value, and any unknown fields kept from
 * parsing. Reading goes from MergeFrom(CodedInputStream) to InternalMergeFrom, which dispatches on
 * each wire tag to a setter or a list codec. Writing goes from WriteTo to InternalWriteTo, and
 * CalculateSize must give the same byte count that writing produces. A scalar equal to its default
 * (false, empty string, 0) is not written, hashed or merged, so it cannot be told apart from an
 * absent one. Each repeated field pairs a static FieldCodec with a readonly list that callers fill
 * through its getter.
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
  public sealed class LpPriceFeeds : pb::IMessage<LpPriceFeeds>
      , pb::IBufferMessage
  {
    private static readonly pb::MessageParser<LpPriceFeeds> _parser = new pb::MessageParser<LpPriceFeeds>(() => new LpPriceFeeds());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<LpPriceFeeds> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 9 into the OperationsReflection message list; it must match where this message sits
      // in that descriptor.
      get { return global::BelraTor.Contracts.Admin.V1.OperationsReflection.Descriptor.MessageTypes[9]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public LpPriceFeeds() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public LpPriceFeeds(LpPriceFeeds other) : this() {
      // Scalars and the string are assigned directly; the string needs no copy because .NET
      // strings are immutable.
      controllable_ = other.controllable_;
      refusal_ = other.refusal_;
      // Each list is cloned rather than shared, so adding to or removing from the copy's lists
      // leaves the source's lists as they were.
      providers_ = other.providers_.Clone();
      classes_ = other.classes_.Clone();
      symbols_ = other.symbols_.Clone();
      sources_ = other.sources_.Clone();
      switches_ = other.switches_.Clone();
      changes_ = other.changes_.Clone();
      readUs_ = other.readUs_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public LpPriceFeeds Clone() {
      return new LpPriceFeeds(this);
    }

    /// <summary>Field number for the "controllable" field.</summary>
    public const int ControllableFieldNumber = 1;
    private bool controllable_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Controllable {
      get { return controllable_; }
      set {
        controllable_ = value;
      }
    }

    /// <summary>Field number for the "refusal" field.</summary>
    public const int RefusalFieldNumber = 2;
    /// <summary>
    /// Starts empty rather than null, so the Refusal.Length checks below never meet null.
    /// </summary>
    private string refusal_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Refusal {
      get { return refusal_; }
      set {
        // Null is rejected with an exception; an absent refusal is the empty string, not null.
        refusal_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "providers" field.</summary>
    public const int ProvidersFieldNumber = 3;
    /// <summary>
    /// Tag 26 is field 3 with wire type 2 (3 &lt;&lt; 3 | 2), the length-delimited form used to
    /// write and read each provider entry.
    /// </summary>
    private static readonly pb::FieldCodec<global::BelraTor.Contracts.Admin.V1.LpPriceFeedProvider> _repeated_providers_codec
        = pb::FieldCodec.ForMessage(26, global::BelraTor.Contracts.Admin.V1.LpPriceFeedProvider.Parser);
    /// <summary>
    /// Readonly and created once; callers add entries through the getter because the list has no
    /// setter.
    /// </summary>
    private readonly pbc::RepeatedField<global::BelraTor.Contracts.Admin.V1.LpPriceFeedProvider> providers_ = new pbc::RepeatedField<global::BelraTor.Contracts.Admin.V1.LpPriceFeedProvider>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::BelraTor.Contracts.Admin.V1.LpPriceFeedProvider> Providers {
      get { return providers_; }
    }

    /// <summary>Field number for the "classes" field.</summary>
    public const int ClassesFieldNumber = 4;
    /// <summary>
    /// Tag 34 = 4 &lt;&lt; 3 | 2. Classes and symbols share the LpPriceOrder type but use separate
    /// codecs, so their entries stay under distinct field numbers.
    /// </summary>
    private static readonly pb::FieldCodec<global::BelraTor.Contracts.Admin.V1.LpPriceOrder> _repeated_classes_codec
        = pb::FieldCodec.ForMessage(34, global::BelraTor.Contracts.Admin.V1.LpPriceOrder.Parser);
    private readonly pbc::RepeatedField<global::BelraTor.Contracts.Admin.V1.LpPriceOrder> classes_ = new pbc::RepeatedField<global::BelraTor.Contracts.Admin.V1.LpPriceOrder>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::BelraTor.Contracts.Admin.V1.LpPriceOrder> Classes {
      get { return classes_; }
    }

    /// <summary>Field number for the "symbols" field.</summary>
    public const int SymbolsFieldNumber = 5;
    private static readonly pb::FieldCodec<global::BelraTor.Contracts.Admin.V1.LpPriceOrder> _repeated_symbols_codec
        = pb::FieldCodec.ForMessage(42, global::BelraTor.Contracts.Admin.V1.LpPriceOrder.Parser);
    private readonly pbc::RepeatedField<global::BelraTor.Contracts.Admin.V1.LpPriceOrder> symbols_ = new pbc::RepeatedField<global::BelraTor.Contracts.Admin.V1.LpPriceOrder>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::BelraTor.Contracts.Admin.V1.LpPriceOrder> Symbols {
      get { return symbols_; }
    }

    /// <summary>Field number for the "sources" field.</summary>
    public const int SourcesFieldNumber = 6;
    private static readonly pb::FieldCodec<global::BelraTor.Contracts.Admin.V1.LpPriceSource> _repeated_sources_codec
        = pb::FieldCodec.ForMessage(50, global::BelraTor.Contracts.Admin.V1.LpPriceSource.Parser);
    private readonly pbc::RepeatedField<global::BelraTor.Contracts.Admin.V1.LpPriceSource> sources_ = new pbc::RepeatedField<global::BelraTor.Contracts.Admin.V1.LpPriceSource>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::BelraTor.Contracts.Admin.V1.LpPriceSource> Sources {
      get { return sources_; }
    }

    /// <summary>Field number for the "switches" field.</summary>
    public const int SwitchesFieldNumber = 7;
    private static readonly pb::FieldCodec<global::BelraTor.Contracts.Admin.V1.LpPriceSwitch> _repeated_switches_codec
        = pb::FieldCodec.ForMessage(58, global::BelraTor.Contracts.Admin.V1.LpPriceSwitch.Parser);
    private readonly pbc::RepeatedField<global::BelraTor.Contracts.Admin.V1.LpPriceSwitch> switches_ = new pbc::RepeatedField<global::BelraTor.Contracts.Admin.V1.LpPriceSwitch>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::BelraTor.Contracts.Admin.V1.LpPriceSwitch> Switches {
      get { return switches_; }
    }

    /// <summary>Field number for the "changes" field.</summary>
    public const int ChangesFieldNumber = 8;
    /// <summary>
    /// Tag 66 = 8 &lt;&lt; 3 | 2, length-delimited change entries.
    /// </summary>
    private static readonly pb::FieldCodec<global::BelraTor.Contracts.Admin.V1.LpPriceFeedChange> _repeated_changes_codec
        = pb::FieldCodec.ForMessage(66, global::BelraTor.Contracts.Admin.V1.LpPriceFeedChange.Parser);
    private readonly pbc::RepeatedField<global::BelraTor.Contracts.Admin.V1.LpPriceFeedChange> changes_ = new pbc::RepeatedField<global::BelraTor.Contracts.Admin.V1.LpPriceFeedChange>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::BelraTor.Contracts.Admin.V1.LpPriceFeedChange> Changes {
      get { return changes_; }
    }

    /// <summary>Field number for the "read_us" field.</summary>
    public const int ReadUsFieldNumber = 9;
    /// <summary>
    /// Sent as a varint under tag 72 (9 &lt;&lt; 3 | 0); a negative value takes ten bytes on the
    /// wire.
    /// </summary>
    private long readUs_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long ReadUs {
      get { return readUs_; }
      set {
        readUs_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as LpPriceFeeds);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(LpPriceFeeds other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Fields are compared in field-number order and the first mismatch returns false.
      // RepeatedField.Equals compares element by element in order, so the same entries in another
      // order are unequal.
      if (Controllable != other.Controllable) return false;
      if (Refusal != other.Refusal) return false;
      if(!providers_.Equals(other.providers_)) return false;
      if(!classes_.Equals(other.classes_)) return false;
      if(!symbols_.Equals(other.symbols_)) return false;
      if(!sources_.Equals(other.sources_)) return false;
      if(!switches_.Equals(other.switches_)) return false;
      if(!changes_.Equals(other.changes_)) return false;
      if (ReadUs != other.ReadUs) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Scalars are mixed in only when non-default, which matches the writer's rule; the six lists
      // are mixed in whether empty or not.
      int hash = 1;
      if (Controllable != false) hash ^= Controllable.GetHashCode();
      if (Refusal.Length != 0) hash ^= Refusal.GetHashCode();
      hash ^= providers_.GetHashCode();
      hash ^= classes_.GetHashCode();
      hash ^= symbols_.GetHashCode();
      hash ^= sources_.GetHashCode();
      hash ^= switches_.GetHashCode();
      hash ^= changes_.GetHashCode();
      if (ReadUs != 0L) hash ^= ReadUs.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in ascending field-number order. Controllable is written only when
      // true, using tag 8 (field 1, varint).
      if (Controllable != false) {
        output.WriteRawTag(8);
        output.WriteBool(Controllable);
      }
      if (Refusal.Length != 0) {
        // Tag 18 is field 2, length-delimited; WriteString emits the UTF-8 byte length and then
        // the bytes.
        output.WriteRawTag(18);
        output.WriteString(Refusal);
      }
      // Each list writes one tagged, length-prefixed entry per element and nothing when it is
      // empty.
      providers_.WriteTo(ref output, _repeated_providers_codec);
      classes_.WriteTo(ref output, _repeated_classes_codec);
      symbols_.WriteTo(ref output, _repeated_symbols_codec);
      sources_.WriteTo(ref output, _repeated_sources_codec);
      switches_.WriteTo(ref output, _repeated_switches_codec);
      changes_.WriteTo(ref output, _repeated_changes_codec);
      if (ReadUs != 0L) {
        output.WriteRawTag(72);
        output.WriteInt64(ReadUs);
      }
      // Unknown fields are written after all known fields, so data this schema does not recognize
      // is passed on.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (Controllable != false) {
        // One tag byte plus one byte for the bool value.
        size += 1 + 1;
      }
      if (Refusal.Length != 0) {
        // One tag byte plus the length prefix and the UTF-8 bytes; for example, a 5-character
        // ASCII refusal costs 1 + 1 + 5 = 7 bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Refusal);
      }
      // Each list adds, per element, its tag byte, length prefix and message size, and adds 0 when
      // empty.
      size += providers_.CalculateSize(_repeated_providers_codec);
      size += classes_.CalculateSize(_repeated_classes_codec);
      size += symbols_.CalculateSize(_repeated_symbols_codec);
      size += sources_.CalculateSize(_repeated_sources_codec);
      size += switches_.CalculateSize(_repeated_switches_codec);
      size += changes_.CalculateSize(_repeated_changes_codec);
      if (ReadUs != 0L) {
        // For example, ReadUs = 300 needs a two-byte varint, so this adds 1 + 2 = 3 bytes.
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(ReadUs);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(LpPriceFeeds other) {
      if (other == null) {
        return;
      }
      // A scalar from the other message overwrites this one only when it is non-default, so a
      // merge can never reset Controllable, Refusal or ReadUs to their defaults.
      if (other.Controllable != false) {
        Controllable = other.Controllable;
      }
      if (other.Refusal.Length != 0) {
        Refusal = other.Refusal;
      }
      // Lists are appended, not replaced: merging a message with one provider into one with two
      // leaves three.
      providers_.Add(other.providers_);
      classes_.Add(other.classes_);
      symbols_.Add(other.symbols_);
      sources_.Add(other.sources_);
      switches_.Add(other.switches_);
      changes_.Add(other.changes_);
      if (other.ReadUs != 0L) {
        ReadUs = other.ReadUs;
      }
      // Unknown fields from the other message are added to this instance's set.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at end of input, which ends the loop; a field that appears twice in the
      // stream reaches the switch twice.
      while ((tag = input.ReadTag()) != 0)
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      } else {
        switch(tag) {
          default:
            // Any tag not listed below, including a known field number that arrives with a
            // different wire type, is kept in the unknown fields and written back out later.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // A later occurrence of a scalar tag overwrites an earlier one, so the last value in
            // the stream wins.
            Controllable = input.ReadBool();
            break;
          }
          case 18: {
            Refusal = input.ReadString();
            break;
          }
          case 26: {
            // Each occurrence of tag 26 parses one length-delimited LpPriceFeedProvider and
            // appends it; entries of one list may be interleaved with other fields in the stream.
            providers_.AddEntriesFrom(ref input, _repeated_providers_codec);
            break;
          }
          case 34: {
            classes_.AddEntriesFrom(ref input, _repeated_classes_codec);
            break;
          }
          case 42: {
            symbols_.AddEntriesFrom(ref input, _repeated_symbols_codec);
            break;
          }
          case 50: {
            sources_.AddEntriesFrom(ref input, _repeated_sources_codec);
            break;
          }
          case 58: {
            switches_.AddEntriesFrom(ref input, _repeated_switches_codec);
            break;
          }
          case 66: {
            changes_.AddEntriesFrom(ref input, _repeated_changes_codec);
            break;
          }
          case 72: {
            // Read as a varint int64, the same encoding the tag-72 write path uses.
            ReadUs = input.ReadInt64();
            break;
          }
        }
      }
    }
  }

  #endregion

}

#endregion Designer generated code
