/*
 * Defines two protocol buffer message classes for the proto3 wire format: BoOrder with eleven
 * scalar fields and BoExposureLeg with six. Each class can copy, compare, hash, size, write and
 * parse itself. Writing goes from WriteTo through CodedOutputStream.WriteRawMessage to
 * InternalWriteTo. Parsing goes from Parser or MergeFrom(CodedInputStream) through ReadRawMessage
 * to InternalMergeFrom, so the tag numbers in InternalWriteTo, CalculateSize and InternalMergeFrom
 * must agree field by field. Fields left at their default (zero or empty string) are not written,
 * sized or hashed, and tags the classes do not recognise are kept in _unknownFields and written
 * back after the known fields.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace BelraTor.Contracts.Admin.V1 {

#region Messages
/// <summary>
/// Canonical order snapshot envelope.
/// </summary>
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class BoOrder : pb::IMessage<BoOrder>
    , pb::IBufferMessage
{
  /// <summary>
  /// One parser instance is shared by all callers; its factory builds an empty BoOrder that parsing
  /// then fills through MergeFrom, so any field absent from the input stays at its default.
  /// </summary>
  private static readonly pb::MessageParser<BoOrder> _parser = new pb::MessageParser<BoOrder>(() => new BoOrder());
      /// <summary>
      /// Holds tags that InternalMergeFrom did not match. It stays null until the first such tag
      /// arrives, which is why Equals, GetHashCode, CalculateSize and InternalWriteTo test it for
      /// null before use.
      /// </summary>
      private pb::UnknownFieldSet _unknownFields;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public static pb::MessageParser<BoOrder> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public static pbr::MessageDescriptor Descriptor {
    // Picks this class's descriptor by position in the AdminReflection file descriptor;
    // BoExposureLeg uses index 1, so these indexes must follow the order of the messages in the
    // schema.
    get { return global::BelraTor.Contracts.Admin.V1.AdminReflection.Descriptor.MessageTypes[0]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  /// <summary>Constructs a new instance of the <see cref="BoOrder" /> class.</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public BoOrder() {
    // OnConstruction is a partial hook, and without an implementing part the call compiles away,
    // leaving every number at zero and both strings empty.
    OnConstruction();
  }

  partial void OnConstruction();

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public BoOrder(BoOrder other) : this() {
    // The eleven fields are value types or immutable strings, so plain assignment gives the copy
    // its own state; only the unknown-field set is cloned explicitly, so the two messages do not
    // share one mutable set.
    id_ = other.id_;
    login_ = other.login_;
    symbolId_ = other.symbolId_;
    symbol_ = other.symbol_;
    digits_ = other.digits_;
    type_ = other.type_;
    volume_ = other.volume_;
    price_ = other.price_;
    stopLoss_ = other.stopLoss_;
    takeProfit_ = other.takeProfit_;
    timeUs_ = other.timeUs_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public BoOrder Clone() {
    // Clone returns a copy made by the copy constructor above, so changing the clone's fields or
    // unknown fields leaves this message untouched.
    return new BoOrder(this);
  }

  /// <summary>Field number for the "id" field.</summary>
  public const int IdFieldNumber = 1;
  private long id_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public long Id {
    get { return id_; }
    set {
      id_ = value;
    }
  }

  /// <summary>Field number for the "login" field.</summary>
  public const int LoginFieldNumber = 2;
  private long login_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public long Login {
    get { return login_; }
    set {
      login_ = value;
    }
  }

  /// <summary>Field number for the "symbol_id" field.</summary>
  public const int SymbolIdFieldNumber = 3;
  private int symbolId_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public int SymbolId {
    get { return symbolId_; }
    set {
      symbolId_ = value;
    }
  }

  /// <summary>Field number for the "symbol" field.</summary>
  public const int SymbolFieldNumber = 4;
  /// <summary>
  /// Symbol starts as an empty string, and its setter rejects null through CheckNotNull. Because it
  /// is never null, Symbol.Length can be read in GetHashCode, InternalWriteTo, CalculateSize and
  /// MergeFrom without a null test.
  /// </summary>
  private string symbol_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public string Symbol {
    get { return symbol_; }
    set {
      symbol_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "digits" field.</summary>
  public const int DigitsFieldNumber = 5;
  private int digits_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public int Digits {
    get { return digits_; }
    set {
      digits_ = value;
    }
  }

  /// <summary>Field number for the "type" field.</summary>
  public const int TypeFieldNumber = 6;
  /// <summary>
  /// Type is a free-form string with the same rule as Symbol: it starts empty, null is rejected by
  /// the setter, and an empty value counts as absent and is not written.
  /// </summary>
  private string type_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public string Type {
    get { return type_; }
    set {
      type_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "volume" field.</summary>
  public const int VolumeFieldNumber = 7;
  private long volume_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public long Volume {
    get { return volume_; }
    set {
      volume_ = value;
    }
  }

  /// <summary>Field number for the "price" field.</summary>
  public const int PriceFieldNumber = 8;
  private long price_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public long Price {
    get { return price_; }
    set {
      price_ = value;
    }
  }

  /// <summary>Field number for the "stop_loss" field.</summary>
  public const int StopLossFieldNumber = 9;
  private long stopLoss_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public long StopLoss {
    get { return stopLoss_; }
    set {
      stopLoss_ = value;
    }
  }

  /// <summary>Field number for the "take_profit" field.</summary>
  public const int TakeProfitFieldNumber = 10;
  private long takeProfit_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public long TakeProfit {
    get { return takeProfit_; }
    set {
      takeProfit_ = value;
    }
  }

  /// <summary>Field number for the "time_us" field.</summary>
  public const int TimeUsFieldNumber = 11;
  private long timeUs_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public long TimeUs {
    get { return timeUs_; }
    set {
      timeUs_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public override bool Equals(object other) {
    // The as cast yields null for any object that is not a BoOrder, and the typed overload then
    // returns false.
    return Equals(other as BoOrder);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public bool Equals(BoOrder other) {
    // Null is checked first, then the same-instance shortcut. After that each field is compared in
    // field-number order and the method returns false at the first difference, with strings
    // compared by value.
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (Id != other.Id) return false;
    if (Login != other.Login) return false;
    if (SymbolId != other.SymbolId) return false;
    if (Symbol != other.Symbol) return false;
    if (Digits != other.Digits) return false;
    if (Type != other.Type) return false;
    if (Volume != other.Volume) return false;
    if (Price != other.Price) return false;
    if (StopLoss != other.StopLoss) return false;
    if (TakeProfit != other.TakeProfit) return false;
    if (TimeUs != other.TimeUs) return false;
    // Unknown fields are compared last with object.Equals, which treats two null sets as equal, so
    // two messages parsed from inputs without unrecognised tags can still match.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public override int GetHashCode() {
    // The hash starts at 1 and XORs in only fields that differ from their default, matching the
    // fields Equals compares, so equal messages hash alike. A message with every field at default
    // and no unknown fields hashes to 1.
    int hash = 1;
    if (Id != 0L) hash ^= Id.GetHashCode();
    if (Login != 0L) hash ^= Login.GetHashCode();
    if (SymbolId != 0) hash ^= SymbolId.GetHashCode();
    if (Symbol.Length != 0) hash ^= Symbol.GetHashCode();
    if (Digits != 0) hash ^= Digits.GetHashCode();
    if (Type.Length != 0) hash ^= Type.GetHashCode();
    if (Volume != 0L) hash ^= Volume.GetHashCode();
    if (Price != 0L) hash ^= Price.GetHashCode();
    if (StopLoss != 0L) hash ^= StopLoss.GetHashCode();
    if (TakeProfit != 0L) hash ^= TakeProfit.GetHashCode();
    if (TimeUs != 0L) hash ^= TimeUs.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public override string ToString() {
    // Renders the message as JSON text through JsonFormatter.ToDiagnosticString; the
    // DebuggerDisplay attribute on the class shows this string in the debugger.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public void WriteTo(pb::CodedOutputStream output) {
    // Hands the whole message to WriteRawMessage, which reaches InternalWriteTo through the
    // IBufferMessage interface.
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Each tag is the field number shifted left three bits, OR-ed with the wire type. For Id,
    // field 1 as a varint (type 0), that gives 1<<3|0 = 8. Fields are written in ascending field
    // number, and only when they differ from their default.
    if (Id != 0L) {
      output.WriteRawTag(8);
      output.WriteInt64(Id);
    }
    if (Login != 0L) {
      output.WriteRawTag(16);
      output.WriteInt64(Login);
    }
    if (SymbolId != 0) {
      output.WriteRawTag(24);
      output.WriteInt32(SymbolId);
    }
    if (Symbol.Length != 0) {
      // Symbol is field 4 with the length-delimited wire type 2, so its tag is 4<<3|2 = 34;
      // WriteString writes a length prefix followed by the UTF-8 bytes.
      output.WriteRawTag(34);
      output.WriteString(Symbol);
    }
    if (Digits != 0) {
      output.WriteRawTag(40);
      output.WriteInt32(Digits);
    }
    if (Type.Length != 0) {
      output.WriteRawTag(50);
      output.WriteString(Type);
    }
    if (Volume != 0L) {
      output.WriteRawTag(56);
      output.WriteInt64(Volume);
    }
    if (Price != 0L) {
      output.WriteRawTag(64);
      output.WriteInt64(Price);
    }
    if (StopLoss != 0L) {
      output.WriteRawTag(72);
      output.WriteInt64(StopLoss);
    }
    if (TakeProfit != 0L) {
      output.WriteRawTag(80);
      output.WriteInt64(TakeProfit);
    }
    if (TimeUs != 0L) {
      output.WriteRawTag(88);
      output.WriteInt64(TimeUs);
    }
    // Unknown fields are appended after all known ones, so a message parsed and written again
    // keeps tags it could not interpret.
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public int CalculateSize() {
    // Every present field costs one tag byte plus the size of its value, and one byte is enough
    // because field numbers up to 15 fit in a single-byte tag. For example, Id = 300 takes a
    // two-byte varint, giving three bytes in total. The conditions here must mirror
    // InternalWriteTo one for one, or the size reported will not match the bytes written.
    int size = 0;
    if (Id != 0L) {
      // Negative Int64 values are encoded as ten-byte varints, so a negative Id adds 11 bytes.
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(Id);
    }
    if (Login != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(Login);
    }
    if (SymbolId != 0) {
      size += 1 + pb::CodedOutputStream.ComputeInt32Size(SymbolId);
    }
    if (Symbol.Length != 0) {
      // ComputeStringSize counts the length prefix plus the UTF-8 byte count. A two-character
      // ASCII Symbol costs 1 + 2 = 3, plus 1 for the tag, giving 4.
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Symbol);
    }
    if (Digits != 0) {
      size += 1 + pb::CodedOutputStream.ComputeInt32Size(Digits);
    }
    if (Type.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Type);
    }
    if (Volume != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(Volume);
    }
    if (Price != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(Price);
    }
    if (StopLoss != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(StopLoss);
    }
    if (TakeProfit != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(TakeProfit);
    }
    if (TimeUs != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(TimeUs);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public void MergeFrom(BoOrder other) {
    // A null argument is ignored. Only values in other that differ from their default overwrite
    // this message, so a zero or empty field in other never clears a field here. For example, with
    // this.Price = 5, merging other.Price = 0 leaves 5, while other.Price = 7 sets 7.
    if (other == null) {
      return;
    }
    if (other.Id != 0L) {
      Id = other.Id;
    }
    if (other.Login != 0L) {
      Login = other.Login;
    }
    if (other.SymbolId != 0) {
      SymbolId = other.SymbolId;
    }
    if (other.Symbol.Length != 0) {
      Symbol = other.Symbol;
    }
    if (other.Digits != 0) {
      Digits = other.Digits;
    }
    if (other.Type.Length != 0) {
      Type = other.Type;
    }
    if (other.Volume != 0L) {
      Volume = other.Volume;
    }
    if (other.Price != 0L) {
      Price = other.Price;
    }
    if (other.StopLoss != 0L) {
      StopLoss = other.StopLoss;
    }
    if (other.TakeProfit != 0L) {
      TakeProfit = other.TakeProfit;
    }
    if (other.TimeUs != 0L) {
      TimeUs = other.TimeUs;
    }
    // The result is stored back because this message's set may still be null; the unknown tags of
    // other are added to whatever this message already held.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public void MergeFrom(pb::CodedInputStream input) {
    // Reads into this existing instance rather than a fresh one, so any field the input does not
    // carry keeps its current value.
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of the input or of the current length-limited message, which
    // ends the loop.
    while ((tag = input.ReadTag()) != 0) {
    // Wire type 4 marks the end of a group; returning here hands control back to the reader that
    // opened that group.
    if ((tag & 7) == 4) {
      // Abort on any end group tag.
      return;
    }
    // If the same tag appears more than once, each case simply assigns again, so the last value in
    // the input wins.
    switch(tag) {
        default:
          // Any tag not matched below goes to _unknownFields instead of being dropped. That covers
          // unknown field numbers and also known numbers arriving with a different wire type, such
          // as tag 10 (field 1, type 2).
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 8: {
          Id = input.ReadInt64();
          break;
        }
        case 16: {
          Login = input.ReadInt64();
          break;
        }
        case 24: {
          SymbolId = input.ReadInt32();
          break;
        }
        case 34: {
          // ReadString decodes a length-prefixed UTF-8 value and assigns it through the setter, so
          // Symbol is never left null.
          Symbol = input.ReadString();
          break;
        }
        case 40: {
          Digits = input.ReadInt32();
          break;
        }
        case 50: {
          Type = input.ReadString();
          break;
        }
        case 56: {
          Volume = input.ReadInt64();
          break;
        }
        case 64: {
          Price = input.ReadInt64();
          break;
        }
        case 72: {
          StopLoss = input.ReadInt64();
          break;
        }
        case 80: {
          TakeProfit = input.ReadInt64();
          break;
        }
        case 88: {
          TimeUs = input.ReadInt64();
          break;
        }
      }
    }
  }
}

/// <summary>
/// Per-symbol exposure leg.
/// </summary>
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class BoExposureLeg : pb::IMessage<BoExposureLeg>
    , pb::IBufferMessage
{
  /// <summary>
  /// Same shared-parser pattern as BoOrder: the factory yields an empty BoExposureLeg that parsing
  /// fills field by field.
  /// </summary>
  private static readonly pb::MessageParser<BoExposureLeg> _parser = new pb::MessageParser<BoExposureLeg>(() => new BoExposureLeg());
      /// <summary>
      /// Null until InternalMergeFrom meets an unrecognised tag; the write, size, hash and equality
      /// paths all allow for null.
      /// </summary>
      private pb::UnknownFieldSet _unknownFields;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public static pb::MessageParser<BoExposureLeg> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public static pbr::MessageDescriptor Descriptor {
    // Index 1 in the AdminReflection file descriptor, one after BoOrder; this must match the order
    // of the messages in the schema.
    get { return global::BelraTor.Contracts.Admin.V1.AdminReflection.Descriptor.MessageTypes[1]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  /// <summary>Constructs a new instance of the <see cref="BoExposureLeg" /> class.</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public BoExposureLeg() {
    // The partial hook does nothing without an implementing part, so a new instance has all six
    // numbers at zero.
    OnConstruction();
  }

  partial void OnConstruction();

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public BoExposureLeg(BoExposureLeg other) : this() {
    // All six fields are value types, copied by assignment; only the unknown-field set needs Clone
    // to keep the copy independent.
    buyVolume_ = other.buyVolume_;
    sellVolume_ = other.sellVolume_;
    buyVwap_ = other.buyVwap_;
    sellVwap_ = other.sellVwap_;
    floating_ = other.floating_;
    positions_ = other.positions_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public BoExposureLeg Clone() {
    return new BoExposureLeg(this);
  }

  /// <summary>Field number for the "buy_volume" field.</summary>
  public const int BuyVolumeFieldNumber = 1;
  /// <summary>
  /// None of the six setters validates its value; any long or int is accepted, including negatives,
  /// which cost ten bytes each on the wire.
  /// </summary>
  private long buyVolume_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public long BuyVolume {
    get { return buyVolume_; }
    set {
      buyVolume_ = value;
    }
  }

  /// <summary>Field number for the "sell_volume" field.</summary>
  public const int SellVolumeFieldNumber = 2;
  private long sellVolume_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public long SellVolume {
    get { return sellVolume_; }
    set {
      sellVolume_ = value;
    }
  }

  /// <summary>Field number for the "buy_vwap" field.</summary>
  public const int BuyVwapFieldNumber = 3;
  private long buyVwap_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public long BuyVwap {
    get { return buyVwap_; }
    set {
      buyVwap_ = value;
    }
  }

  /// <summary>Field number for the "sell_vwap" field.</summary>
  public const int SellVwapFieldNumber = 4;
  private long sellVwap_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public long SellVwap {
    get { return sellVwap_; }
    set {
      sellVwap_ = value;
    }
  }

  /// <summary>Field number for the "floating" field.</summary>
  public const int FloatingFieldNumber = 5;
  private long floating_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public long Floating {
    get { return floating_; }
    set {
      floating_ = value;
    }
  }

  /// <summary>Field number for the "positions" field.</summary>
  public const int PositionsFieldNumber = 6;
  /// <summary>
  /// Positions is a 32-bit field, unlike the five 64-bit ones; WriteInt32 sign-extends negative
  /// values, so they still take ten-byte varints.
  /// </summary>
  private int positions_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public int Positions {
    get { return positions_; }
    set {
      positions_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public override bool Equals(object other) {
    // A non-BoExposureLeg argument becomes null through the as cast and compares unequal.
    return Equals(other as BoExposureLeg);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public bool Equals(BoExposureLeg other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Fields are compared in field-number order and stop at the first difference; unknown fields
    // are checked last, with two null sets counting as equal.
    if (BuyVolume != other.BuyVolume) return false;
    if (SellVolume != other.SellVolume) return false;
    if (BuyVwap != other.BuyVwap) return false;
    if (SellVwap != other.SellVwap) return false;
    if (Floating != other.Floating) return false;
    if (Positions != other.Positions) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public override int GetHashCode() {
    // Only fields that differ from their default are XOR-ed into a starting value of 1, so an
    // all-zero leg with no unknown fields hashes to 1, in step with Equals.
    int hash = 1;
    if (BuyVolume != 0L) hash ^= BuyVolume.GetHashCode();
    if (SellVolume != 0L) hash ^= SellVolume.GetHashCode();
    if (BuyVwap != 0L) hash ^= BuyVwap.GetHashCode();
    if (SellVwap != 0L) hash ^= SellVwap.GetHashCode();
    if (Floating != 0L) hash ^= Floating.GetHashCode();
    if (Positions != 0) hash ^= Positions.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public override string ToString() {
    // Produces JSON text for logging and for the debugger display attribute on the class.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public void WriteTo(pb::CodedOutputStream output) {
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Every field here is a varint (wire type 0), so each tag is just the field number times 8:
    // BuyVolume 1 → 8, SellVwap 4 → 32, Positions 6 → 48.
    if (BuyVolume != 0L) {
      output.WriteRawTag(8);
      output.WriteInt64(BuyVolume);
    }
    if (SellVolume != 0L) {
      output.WriteRawTag(16);
      output.WriteInt64(SellVolume);
    }
    if (BuyVwap != 0L) {
      output.WriteRawTag(24);
      output.WriteInt64(BuyVwap);
    }
    if (SellVwap != 0L) {
      output.WriteRawTag(32);
      output.WriteInt64(SellVwap);
    }
    if (Floating != 0L) {
      output.WriteRawTag(40);
      output.WriteInt64(Floating);
    }
    if (Positions != 0) {
      output.WriteRawTag(48);
      output.WriteInt32(Positions);
    }
    // Unknown fields follow the known ones, so tags added to the schema later survive a
    // parse-and-write through this class.
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public int CalculateSize() {
    // Each present field costs one tag byte plus its varint size. For example, BuyVolume = 100
    // fits in one varint byte, giving 2 bytes; the conditions must match InternalWriteTo exactly.
    int size = 0;
    if (BuyVolume != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(BuyVolume);
    }
    if (SellVolume != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(SellVolume);
    }
    if (BuyVwap != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(BuyVwap);
    }
    if (SellVwap != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(SellVwap);
    }
    if (Floating != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(Floating);
    }
    if (Positions != 0) {
      size += 1 + pb::CodedOutputStream.ComputeInt32Size(Positions);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public void MergeFrom(BoExposureLeg other) {
    // A null argument is ignored, and only non-zero values in other overwrite this leg. If
    // other.Floating is 0, this leg's Floating is kept, so a merge cannot move a field back to
    // zero.
    if (other == null) {
      return;
    }
    if (other.BuyVolume != 0L) {
      BuyVolume = other.BuyVolume;
    }
    if (other.SellVolume != 0L) {
      SellVolume = other.SellVolume;
    }
    if (other.BuyVwap != 0L) {
      BuyVwap = other.BuyVwap;
    }
    if (other.SellVwap != 0L) {
      SellVwap = other.SellVwap;
    }
    if (other.Floating != 0L) {
      Floating = other.Floating;
    }
    if (other.Positions != 0) {
      Positions = other.Positions;
    }
    // The returned set is stored back because this leg's set may still be null before the merge.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  public void MergeFrom(pb::CodedInputStream input) {
    // Parses into the current instance, keeping any field value that the input does not carry.
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0079:Remove unnecessary suppression", Justification = "Machine generated code")]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // The loop ends when ReadTag returns 0 at the end of the input or of an enclosing
    // length-limited message.
    while ((tag = input.ReadTag()) != 0) {
    // An end-group tag (wire type 4) stops this message's parsing and returns to the reader that
    // opened the group.
    if ((tag & 7) == 4) {
      // Abort on any end group tag.
      return;
    }
    // Only varint tags are matched, so a known field sent with another wire type falls to default
    // and is kept as an unknown field; a repeated tag overwrites, so the last value wins.
    switch(tag) {
        default:
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 8: {
          BuyVolume = input.ReadInt64();
          break;
        }
        case 16: {
          SellVolume = input.ReadInt64();
          break;
        }
        case 24: {
          BuyVwap = input.ReadInt64();
          break;
        }
        case 32: {
          SellVwap = input.ReadInt64();
          break;
        }
        case 40: {
          Floating = input.ReadInt64();
          break;
        }
        case 48: {
          // ReadInt32 reads a varint and keeps its low 32 bits, which undoes the sign extension
          // that WriteInt32 applied to negative Positions values.
          Positions = input.ReadInt32();
          break;
        }
      }
    }
  }
}
#endregion

}
#endregion Designer generated code
