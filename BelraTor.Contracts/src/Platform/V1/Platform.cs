/*
 * Defines two protocol buffer message classes: LiquidityReserve and GetRevenueRequest.
 * LiquidityReserve carries a success flag, an error text, many string scalars, two repeated
 * nested-message lists and two repeated string lists. GetRevenueRequest carries one integer month.
 * Each class hands stream work to the Google.Protobuf runtime through WriteTo and
 * MergeFrom(CodedInputStream), and the runtime calls back into InternalWriteTo and
 * InternalMergeFrom. CalculateSize must predict exactly the bytes InternalWriteTo emits, because
 * the runtime relies on it for length prefixes. Default-valued scalars are neither written nor
 * merged, and unrecognised tags are kept in _unknownFields so they survive a read-then-write round
 * trip.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace BelraTor.Contracts.Platform.V1 {
#region Messages
/// <summary>
/// The debugger shows instances through ToString, the runtime's diagnostic JSON. Fields 1–4 and
/// 9–15 are scalars and fields 5–8 are repeated; every string scalar starts as an empty string,
/// never null.
/// </summary>
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed class LiquidityReserve : pb::IMessage<LiquidityReserve>
    , pb::IBufferMessage
{
  /// <summary>
  /// The parser's factory supplies an empty instance, and parsing then merges wire data into it, so
  /// every parse starts from default values.
  /// </summary>
  private static readonly pb::MessageParser<LiquidityReserve> _parser = new pb::MessageParser<LiquidityReserve>(() => new LiquidityReserve());
  /// <summary>
  /// Holds fields read from the wire whose tags this class does not recognise. It stays null until
  /// the first such field arrives, which is why hashing, writing, sizing and cloning all allow for
  /// null.
  /// </summary>
  private pb::UnknownFieldSet? _unknownFields;
  public const int OkFieldNumber = 1;
  private bool ok_;
  public const int ErrorFieldNumber = 2;
  private string error_ = "";
  public const int StatusFileFieldNumber = 3;
  private string statusFile_ = "";
  public const int UpdatedUtcFieldNumber = 4;
  private string updatedUtc_ = "";
  public const int GapsFieldNumber = 5;
  /// <summary>
  /// Tag 42 is (5 &lt;&lt; 3) | 2: field number 5 with wire type 2, length-delimited, so each
  /// ReserveGap is written as its own tagged, length-prefixed entry.
  /// </summary>
  private static readonly pb::FieldCodec<global::BelraTor.Contracts.Platform.V1.ReserveGap> _repeated_gaps_codec
      = pb::FieldCodec.ForMessage(42, global::BelraTor.Contracts.Platform.V1.ReserveGap.Parser);
  /// <summary>
  /// The repeated collections are readonly and assigned only by the copy constructor. Callers
  /// change them in place through Gaps, Lines, NoPosition and Skipped rather than assigning new
  /// lists.
  /// </summary>
  private readonly pbc::RepeatedField<global::BelraTor.Contracts.Platform.V1.ReserveGap> gaps_ = new pbc::RepeatedField<global::BelraTor.Contracts.Platform.V1.ReserveGap>();
  public const int LinesFieldNumber = 6;
  /// <summary>
  /// Tag 50 is (6 &lt;&lt; 3) | 2, the same length-delimited scheme used for ReserveLine entries.
  /// </summary>
  private static readonly pb::FieldCodec<global::BelraTor.Contracts.Platform.V1.ReserveLine> _repeated_lines_codec
      = pb::FieldCodec.ForMessage(50, global::BelraTor.Contracts.Platform.V1.ReserveLine.Parser);
  private readonly pbc::RepeatedField<global::BelraTor.Contracts.Platform.V1.ReserveLine> lines_ = new pbc::RepeatedField<global::BelraTor.Contracts.Platform.V1.ReserveLine>();
  public const int NoPositionFieldNumber = 7;
  /// <summary>
  /// Tags 58 and 66 are fields 7 and 8 with wire type 2. Strings cannot be packed, so every element
  /// carries its own tag on the wire.
  /// </summary>
  private static readonly pb::FieldCodec<string> _repeated_noPosition_codec
      = pb::FieldCodec.ForString(58);
  private readonly pbc::RepeatedField<string> noPosition_ = new pbc::RepeatedField<string>();
  public const int SkippedFieldNumber = 8;
  private static readonly pb::FieldCodec<string> _repeated_skipped_codec
      = pb::FieldCodec.ForString(66);
  private readonly pbc::RepeatedField<string> skipped_ = new pbc::RepeatedField<string>();
  public const int RequiredFieldNumber = 9;
  private string required_ = "";
  public const int EachClassAloneFieldNumber = 10;
  private string eachClassAlone_ = "";
  public const int ProviderBalanceFieldNumber = 11;
  private string providerBalance_ = "";
  public const int LevelFieldNumber = 12;
  private string level_ = "";
  public const int DifferenceFieldNumber = 13;
  private string difference_ = "";
  public const int ValuationCompleteFieldNumber = 14;
  private bool valuationComplete_;
  public const int ValidForMsFieldNumber = 15;
  /// <summary>
  /// Unsigned, so it is written as a plain varint; for example, 1000 needs two bytes after its
  /// one-byte tag.
  /// </summary>
  private uint validForMs_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pb::MessageParser<global::BelraTor.Contracts.Platform.V1.LiquidityReserve> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Index 99 is this message's position in the file descriptor's MessageTypes list. It must stay
    // in step with PlatformReflection, or reflection and JSON formatting would describe a
    // different message.
    get { return global::BelraTor.Contracts.Platform.V1.PlatformReflection.Descriptor.MessageTypes[99]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public LiquidityReserve() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public LiquidityReserve(LiquidityReserve other) : this() {
    ok_ = other.ok_;
    error_ = other.error_;
    statusFile_ = other.statusFile_;
    updatedUtc_ = other.updatedUtc_;
    gaps_ = other.gaps_.Clone();
    lines_ = other.lines_.Clone();
    noPosition_ = other.noPosition_.Clone();
    skipped_ = other.skipped_.Clone();
    required_ = other.required_;
    eachClassAlone_ = other.eachClassAlone_;
    providerBalance_ = other.providerBalance_;
    level_ = other.level_;
    difference_ = other.difference_;
    valuationComplete_ = other.valuationComplete_;
    validForMs_ = other.validForMs_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public LiquidityReserve Clone() {
    // Gives a deep copy by way of the copy constructor, so the result can be mutated without
    // affecting this instance.
    return new LiquidityReserve(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Ok {
    get { return ok_; }
    set {
      ok_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string Error {
    get { return error_; }
    set {
      // CheckNotNull throws ArgumentNullException on null, which keeps the Length checks elsewhere
      // from failing. To clear this field, assign an empty string.
      error_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string StatusFile {
    get { return statusFile_; }
    set {
      statusFile_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string UpdatedUtc {
    get { return updatedUtc_; }
    set {
      updatedUtc_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public pbc::RepeatedField<global::BelraTor.Contracts.Platform.V1.ReserveGap> Gaps {
    // Getter only: the list itself cannot be swapped, but adding, removing or clearing entries
    // changes what is compared, hashed and serialized.
    get { return gaps_; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public pbc::RepeatedField<global::BelraTor.Contracts.Platform.V1.ReserveLine> Lines {
    get { return lines_; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public pbc::RepeatedField<string> NoPosition {
    get { return noPosition_; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public pbc::RepeatedField<string> Skipped {
    get { return skipped_; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string Required {
    get { return required_; }
    set {
      required_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string EachClassAlone {
    get { return eachClassAlone_; }
    set {
      eachClassAlone_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string ProviderBalance {
    get { return providerBalance_; }
    set {
      providerBalance_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string Level {
    get { return level_; }
    set {
      level_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public string Difference {
    get { return difference_; }
    set {
      difference_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool ValuationComplete {
    get { return valuationComplete_; }
    set {
      valuationComplete_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public uint ValidForMs {
    get { return validForMs_; }
    set {
      validForMs_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object? other) {
    // The as cast turns any object that is not a LiquidityReserve into null, which the typed
    // overload reports as unequal.
    return Equals(other as LiquidityReserve);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(LiquidityReserve? other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Compares field by field in field-number order. Strings use ordinal ==, and repeated fields
    // compare element by element, so the same entries in a different order count as unequal.
    if (Ok != other.Ok) return false;
    if (Error != other.Error) return false;
    if (StatusFile != other.StatusFile) return false;
    if (UpdatedUtc != other.UpdatedUtc) return false;
    if (!gaps_.Equals(other.gaps_)) return false;
    if (!lines_.Equals(other.lines_)) return false;
    if (!noPosition_.Equals(other.noPosition_)) return false;
    if (!skipped_.Equals(other.skipped_)) return false;
    if (Required != other.Required) return false;
    if (EachClassAlone != other.EachClassAlone) return false;
    if (ProviderBalance != other.ProviderBalance) return false;
    if (Level != other.Level) return false;
    if (Difference != other.Difference) return false;
    if (ValuationComplete != other.ValuationComplete) return false;
    if (ValidForMs != other.ValidForMs) return false;
    // Unknown fields count as well: two messages with identical known fields but different
    // unrecognised data are unequal.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    // Starts from 1 and XORs in the hash of each non-default scalar, while repeated fields are
    // always mixed in. Because XOR ignores order, Level "a" with Difference "b" hashes the same as
    // Level "b" with Difference "a". This is allowed, since equal hashes do not imply equality.
    int hash = 1;
    if (Ok != false) hash ^= Ok.GetHashCode();
    if (Error.Length != 0) hash ^= Error.GetHashCode();
    if (StatusFile.Length != 0) hash ^= StatusFile.GetHashCode();
    if (UpdatedUtc.Length != 0) hash ^= UpdatedUtc.GetHashCode();
    hash ^= gaps_.GetHashCode();
    hash ^= lines_.GetHashCode();
    hash ^= noPosition_.GetHashCode();
    hash ^= skipped_.GetHashCode();
    if (Required.Length != 0) hash ^= Required.GetHashCode();
    if (EachClassAlone.Length != 0) hash ^= EachClassAlone.GetHashCode();
    if (ProviderBalance.Length != 0) hash ^= ProviderBalance.GetHashCode();
    if (Level.Length != 0) hash ^= Level.GetHashCode();
    if (Difference.Length != 0) hash ^= Difference.GetHashCode();
    if (ValuationComplete != false) hash ^= ValuationComplete.GetHashCode();
    if (ValidForMs != 0) hash ^= ValidForMs.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override string ToString() {
    // The DebuggerDisplay attribute on the class shows this JSON text.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    // The runtime wraps the stream in a write context and calls InternalWriteTo below.
    output.WriteRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Each tag byte is (field number << 3) | wire type: 8 is field 1 as a varint, and 18, 26 and
    // 34 are fields 2–4 as length-delimited. A false bool or an empty string is skipped, so a
    // reader cannot tell a default value from an unset one.
    if (Ok != false) {
      output.WriteRawTag(8);
      output.WriteBool(Ok);
    }
    if (Error.Length != 0) {
      output.WriteRawTag(18);
      output.WriteString(Error);
    }
    if (StatusFile.Length != 0) {
      output.WriteRawTag(26);
      output.WriteString(StatusFile);
    }
    if (UpdatedUtc.Length != 0) {
      output.WriteRawTag(34);
      output.WriteString(UpdatedUtc);
    }
    // Repeated fields are written in field-number order between the scalars, and an empty list
    // writes nothing.
    gaps_.WriteTo(ref output, _repeated_gaps_codec);
    lines_.WriteTo(ref output, _repeated_lines_codec);
    noPosition_.WriteTo(ref output, _repeated_noPosition_codec);
    skipped_.WriteTo(ref output, _repeated_skipped_codec);
    if (Required.Length != 0) {
      output.WriteRawTag(74);
      output.WriteString(Required);
    }
    if (EachClassAlone.Length != 0) {
      output.WriteRawTag(82);
      output.WriteString(EachClassAlone);
    }
    if (ProviderBalance.Length != 0) {
      output.WriteRawTag(90);
      output.WriteString(ProviderBalance);
    }
    if (Level.Length != 0) {
      output.WriteRawTag(98);
      output.WriteString(Level);
    }
    if (Difference.Length != 0) {
      output.WriteRawTag(106);
      output.WriteString(Difference);
    }
    if (ValuationComplete != false) {
      // 112 is (14 << 3) | 0 and 120 is (15 << 3) | 0, both varints. Every field number here is at
      // most 15, so each tag fits in one byte, matching the 1 + counted in CalculateSize.
      output.WriteRawTag(112);
      output.WriteBool(ValuationComplete);
    }
    if (ValidForMs != 0) {
      output.WriteRawTag(120);
      output.WriteUInt32(ValidForMs);
    }
    // Unrecognised fields read earlier are written last, so a later reader that knows them still
    // receives them.
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    // Must mirror InternalWriteTo byte for byte. A true bool costs a tag byte plus one value byte,
    // so Ok adds 2. ComputeStringSize counts the UTF-8 bytes plus their varint length prefix, so a
    // five-character ASCII Error adds 1 + 1 + 5 = 7.
    int size = 0;
    if (Ok != false) {
      size += 1 + 1;
    }
    if (Error.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Error);
    }
    if (StatusFile.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(StatusFile);
    }
    if (UpdatedUtc.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(UpdatedUtc);
    }
    // Each codec adds every element's tag, length prefix and body, and an empty list adds 0.
    size += gaps_.CalculateSize(_repeated_gaps_codec);
    size += lines_.CalculateSize(_repeated_lines_codec);
    size += noPosition_.CalculateSize(_repeated_noPosition_codec);
    size += skipped_.CalculateSize(_repeated_skipped_codec);
    if (Required.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Required);
    }
    if (EachClassAlone.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(EachClassAlone);
    }
    if (ProviderBalance.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(ProviderBalance);
    }
    if (Level.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Level);
    }
    if (Difference.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Difference);
    }
    if (ValuationComplete != false) {
      size += 1 + 1;
    }
    if (ValidForMs != 0) {
      // For example, a ValidForMs of 1000 adds 1 tag byte plus a 2-byte varint, 3 bytes in total.
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(ValidForMs);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(LiquidityReserve other) {
    // A null source is ignored rather than rejected.
    if (other == null) {
      return;
    }
    // A scalar from other replaces the one here only when it is non-default. Merging a message
    // whose Ok is false never clears a true Ok here, and an empty Error keeps the existing text.
    if (other.Ok != false) {
      Ok = other.Ok;
    }
    if (other.Error.Length != 0) {
      Error = other.Error;
    }
    if (other.StatusFile.Length != 0) {
      StatusFile = other.StatusFile;
    }
    if (other.UpdatedUtc.Length != 0) {
      UpdatedUtc = other.UpdatedUtc;
    }
    // Repeated fields are appended, not replaced: merging a source with 2 gaps into a target with
    // 3 leaves 5.
    gaps_.Add(other.gaps_);
    lines_.Add(other.lines_);
    noPosition_.Add(other.noPosition_);
    skipped_.Add(other.skipped_);
    if (other.Required.Length != 0) {
      Required = other.Required;
    }
    if (other.EachClassAlone.Length != 0) {
      EachClassAlone = other.EachClassAlone;
    }
    if (other.ProviderBalance.Length != 0) {
      ProviderBalance = other.ProviderBalance;
    }
    if (other.Level.Length != 0) {
      Level = other.Level;
    }
    if (other.Difference.Length != 0) {
      Difference = other.Difference;
    }
    if (other.ValuationComplete != false) {
      ValuationComplete = other.ValuationComplete;
    }
    if (other.ValidForMs != 0) {
      ValidForMs = other.ValidForMs;
    }
    // Unknown fields from both messages are combined, so neither side's unrecognised data is lost.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    // Existing values are merged into, not reset first, so a fresh instance is needed for a clean
    // parse.
    input.ReadRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // Stops when ReadTag returns 0, which marks the end of the input or of this message's
    // length-limited span.
    while ((tag = input.ReadTag()) != 0) {
      // The low three bits of a tag hold the wire type, and 4 closes a group, so control returns
      // to the reader that opened it.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Any tag not listed below lands here instead of failing, including a known field
            // number sent with an unexpected wire type (field 1 as length-delimited would be tag
            // 10).
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // A later occurrence of a scalar overwrites an earlier one, so the last value on the
            // wire wins.
            Ok = input.ReadBool();
            break;
          }
          case 18: {
            Error = input.ReadString();
            break;
          }
          case 26: {
            StatusFile = input.ReadString();
            break;
          }
          case 34: {
            UpdatedUtc = input.ReadString();
            break;
          }
          case 42: {
            // Entries are appended to whatever the list already holds, so gaps spread across
            // several tags accumulate.
            gaps_.AddEntriesFrom(ref input, _repeated_gaps_codec);
            break;
          }
          case 50: {
            lines_.AddEntriesFrom(ref input, _repeated_lines_codec);
            break;
          }
          case 58: {
            // Each string element arrives under its own tag 58 and is appended in wire order;
            // skipped_ below behaves the same with tag 66.
            noPosition_.AddEntriesFrom(ref input, _repeated_noPosition_codec);
            break;
          }
          case 66: {
            skipped_.AddEntriesFrom(ref input, _repeated_skipped_codec);
            break;
          }
          case 74: {
            Required = input.ReadString();
            break;
          }
          case 82: {
            EachClassAlone = input.ReadString();
            break;
          }
          case 90: {
            ProviderBalance = input.ReadString();
            break;
          }
          case 98: {
            Level = input.ReadString();
            break;
          }
          case 106: {
            Difference = input.ReadString();
            break;
          }
          case 112: {
            ValuationComplete = input.ReadBool();
            break;
          }
          case 120: {
            // Read as an unsigned varint, matching WriteUInt32 on the writing side.
            ValidForMs = input.ReadUInt32();
            break;
          }
        }
    }
  }
}

/// <summary>
/// A request message with a single int32 Month as field 1. Its copying, equality, hashing, writing
/// and merging follow the same rules as LiquidityReserve, reduced to one scalar plus unknown
/// fields.
/// </summary>
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed class GetRevenueRequest : pb::IMessage<GetRevenueRequest>
    , pb::IBufferMessage
{
  private static readonly pb::MessageParser<GetRevenueRequest> _parser = new pb::MessageParser<GetRevenueRequest>(() => new GetRevenueRequest());
  private pb::UnknownFieldSet? _unknownFields;
  public const int MonthFieldNumber = 1;
  private int month_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pb::MessageParser<GetRevenueRequest> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // Index 100 is the slot right after LiquidityReserve in PlatformReflection's MessageTypes
    // list, and it must stay aligned with that list.
    get { return global::BelraTor.Contracts.Platform.V1.PlatformReflection.Descriptor.MessageTypes[100]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public GetRevenueRequest() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public GetRevenueRequest(GetRevenueRequest other) : this() {
    // The copy is independent of the source: the int is a value and the unknown-field set is
    // cloned.
    month_ = other.month_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public GetRevenueRequest Clone() {
    return new GetRevenueRequest(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int Month {
    get { return month_; }
    set {
      month_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object? other) {
    // Any object that is not a GetRevenueRequest becomes null here and compares unequal.
    return Equals(other as GetRevenueRequest);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(GetRevenueRequest? other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (Month != other.Month) return false;
    // Two requests with the same Month still differ if their unrecognised wire data differs.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    int hash = 1;
    // A Month of 0 adds nothing, so a default request with no unknown fields hashes to exactly 1.
    if (Month != 0) hash ^= Month.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    output.WriteRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Month 0 is not written, so an empty request serializes to zero bytes and a receiver cannot
    // tell 0 from unset.
    if (Month != 0) {
      output.WriteRawTag(8);
      output.WriteInt32(Month);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    int size = 0;
    if (Month != 0) {
      // ComputeInt32Size sign-extends negatives to ten bytes, so Month = -1 costs 1 + 10 = 11
      // bytes, while 12 costs 1 + 1 = 2.
      size += 1 + pb::CodedOutputStream.ComputeInt32Size(Month);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(GetRevenueRequest other) {
    if (other == null) {
      return;
    }
    // Only a non-zero Month overwrites, so merging an empty request leaves the current month
    // unchanged.
    if (other.Month != 0) {
      Month = other.Month;
    }
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    while ((tag = input.ReadTag()) != 0) {
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Any tag other than 8, including field 1 sent with a non-varint wire type, is kept as
            // an unknown field.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // ReadInt32 reads the ten-byte sign-extended form written for negative values back
            // into the same negative int.
            Month = input.ReadInt32();
            break;
          }
        }
    }
  }
}

#endregion
}
#endregion Designer generated code
