/*
 * Holds one pending order as a protobuf message of twelve integer fields and two enum fields, and
 * converts it to and from the protobuf binary format. Writing runs WriteTo, then WriteRawMessage,
 * then InternalWriteTo, and CalculateSize must count exactly the bytes InternalWriteTo emits.
 * Reading runs through Parser or MergeFrom(CodedInputStream), then ReadRawMessage, then
 * InternalMergeFrom. Each field is skipped on write, in size, in hashing and in object merge when
 * it holds its default, so an unset field and a field set to its default cannot be told apart.
 * Tags the parser does not match are kept in _unknownFields and written back after the known
 * fields, so they survive a round trip.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace BelraTor.Contracts.Client.V1 {
#region Messages
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class PendingOrder : pb::IMessage<PendingOrder>
    , pb::IBufferMessage
{
  /// <summary>
  /// Shared by every caller; its factory makes an empty PendingOrder that the parse then fills in,
  /// so a parsed order starts from all-default fields.
  /// </summary>
  private static readonly pb::MessageParser<PendingOrder> _parser = new pb::MessageParser<PendingOrder>(() => new PendingOrder());
  /// <summary>
  /// Stays null until an unmatched tag is read, which is why every use below either checks for null
  /// or goes through the static UnknownFieldSet helpers that accept null.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pb::MessageParser<PendingOrder> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public static pbr::MessageDescriptor Descriptor {
    // A fixed position in ClientReflection.Descriptor.MessageTypes; the entry there must describe
    // this message, or reflection and the JSON text from ToString will show the wrong fields.
    get { return global::BelraTor.Contracts.Client.V1.ClientReflection.Descriptor.MessageTypes[43]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public PendingOrder() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public PendingOrder(PendingOrder other) : this() {
    // Every field here is a long, an int or an enum, so plain assignment gives an independent
    // copy; only the unknown field set is cloned so the two orders do not share it.
    id_ = other.id_;
    symbolId_ = other.symbolId_;
    orderType_ = other.orderType_;
    volume_ = other.volume_;
    price_ = other.price_;
    sl_ = other.sl_;
    tp_ = other.tp_;
    timeUs_ = other.timeUs_;
    stopLimitPrice_ = other.stopLimitPrice_;
    expiration_ = other.expiration_;
    expiresUs_ = other.expiresUs_;
    trailingPoints_ = other.trailingPoints_;
    activatedUs_ = other.activatedUs_;
    stopPrice_ = other.stopPrice_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public PendingOrder Clone() {
    // Because the copy constructor copies every field and clones the unknown fields, changing the
    // clone never affects this order.
    return new PendingOrder(this);
  }

  /// <summary>
  /// Each field number becomes a wire tag of number &lt;&lt; 3 with wire type 0 (varint), so field
  /// 1 gives tag 8 and field 14 gives 14 * 8 = 112; these are the case labels in InternalMergeFrom.
  /// </summary>
  public const int IdFieldNumber = 1;
  private long id_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long Id {
    get { return id_; }
    set {
      id_ = value;
    }
  }

  public const int SymbolIdFieldNumber = 2;
  private int symbolId_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int SymbolId {
    get { return symbolId_; }
    set {
      symbolId_ = value;
    }
  }

  public const int OrderTypeFieldNumber = 3;
  /// <summary>
  /// Starts at the enum's zero value; the rest of the class treats Market as the unset value, so
  /// Market is never written to the wire.
  /// </summary>
  private global::BelraTor.Contracts.Client.V1.OrderType orderType_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public global::BelraTor.Contracts.Client.V1.OrderType OrderType {
    get { return orderType_; }
    set {
      orderType_ = value;
    }
  }

  public const int VolumeFieldNumber = 4;
  private long volume_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long Volume {
    get { return volume_; }
    set {
      volume_ = value;
    }
  }

  public const int PriceFieldNumber = 5;
  private long price_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long Price {
    get { return price_; }
    set {
      price_ = value;
    }
  }

  public const int SlFieldNumber = 6;
  private long sl_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long Sl {
    get { return sl_; }
    set {
      sl_ = value;
    }
  }

  public const int TpFieldNumber = 7;
  private long tp_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long Tp {
    get { return tp_; }
    set {
      tp_ = value;
    }
  }

  public const int TimeUsFieldNumber = 8;
  private long timeUs_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long TimeUs {
    get { return timeUs_; }
    set {
      timeUs_ = value;
    }
  }

  public const int StopLimitPriceFieldNumber = 9;
  private long stopLimitPrice_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long StopLimitPrice {
    get { return stopLimitPrice_; }
    set {
      stopLimitPrice_ = value;
    }
  }

  public const int ExpirationFieldNumber = 10;
  /// <summary>
  /// Treated like OrderType: Gtc counts as unset, so it is neither written nor counted in the hash
  /// or size.
  /// </summary>
  private global::BelraTor.Contracts.Client.V1.OrderExpiration expiration_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public global::BelraTor.Contracts.Client.V1.OrderExpiration Expiration {
    get { return expiration_; }
    set {
      expiration_ = value;
    }
  }

  public const int ExpiresUsFieldNumber = 11;
  private long expiresUs_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long ExpiresUs {
    get { return expiresUs_; }
    set {
      expiresUs_ = value;
    }
  }

  public const int TrailingPointsFieldNumber = 12;
  private long trailingPoints_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long TrailingPoints {
    get { return trailingPoints_; }
    set {
      trailingPoints_ = value;
    }
  }

  public const int ActivatedUsFieldNumber = 13;
  private long activatedUs_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long ActivatedUs {
    get { return activatedUs_; }
    set {
      activatedUs_ = value;
    }
  }

  public const int StopPriceFieldNumber = 14;
  private long stopPrice_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public long StopPrice {
    get { return stopPrice_; }
    set {
      stopPrice_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override bool Equals(object other) {
    // Anything that is not a PendingOrder becomes null through the as cast and therefore compares
    // unequal.
    return Equals(other as PendingOrder);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public bool Equals(PendingOrder other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Fields are compared by value in field-number order, returning false at the first difference.
    if (Id != other.Id) return false;
    if (SymbolId != other.SymbolId) return false;
    if (OrderType != other.OrderType) return false;
    if (Volume != other.Volume) return false;
    if (Price != other.Price) return false;
    if (Sl != other.Sl) return false;
    if (Tp != other.Tp) return false;
    if (TimeUs != other.TimeUs) return false;
    if (StopLimitPrice != other.StopLimitPrice) return false;
    if (Expiration != other.Expiration) return false;
    if (ExpiresUs != other.ExpiresUs) return false;
    if (TrailingPoints != other.TrailingPoints) return false;
    if (ActivatedUs != other.ActivatedUs) return false;
    if (StopPrice != other.StopPrice) return false;
    // Unknown fields count too: two orders with equal known fields but different unrecognised data
    // are unequal. The static object.Equals returns true when both sets are null.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override int GetHashCode() {
    // Starts at 1 and XORs in the hash of each non-default field; default fields add nothing,
    // which keeps equal orders at equal hashes. XOR ignores which field a value came from, so an
    // order with only Volume = 5 and one with only Price = 5 both hash to 1 ^ 5 = 4, which is
    // allowed for unequal objects.
    int hash = 1;
    if (Id != 0L) hash ^= Id.GetHashCode();
    if (SymbolId != 0) hash ^= SymbolId.GetHashCode();
    if (OrderType != global::BelraTor.Contracts.Client.V1.OrderType.Market) hash ^= OrderType.GetHashCode();
    if (Volume != 0L) hash ^= Volume.GetHashCode();
    if (Price != 0L) hash ^= Price.GetHashCode();
    if (Sl != 0L) hash ^= Sl.GetHashCode();
    if (Tp != 0L) hash ^= Tp.GetHashCode();
    if (TimeUs != 0L) hash ^= TimeUs.GetHashCode();
    if (StopLimitPrice != 0L) hash ^= StopLimitPrice.GetHashCode();
    if (Expiration != global::BelraTor.Contracts.Client.V1.OrderExpiration.Gtc) hash ^= Expiration.GetHashCode();
    if (ExpiresUs != 0L) hash ^= ExpiresUs.GetHashCode();
    if (TrailingPoints != 0L) hash ^= TrailingPoints.GetHashCode();
    if (ActivatedUs != 0L) hash ^= ActivatedUs.GetHashCode();
    if (StopPrice != 0L) hash ^= StopPrice.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public override string ToString() {
    // JsonFormatter with its default settings leaves out default-valued fields, so a fresh order
    // prints as an empty JSON object.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    // WriteRawMessage routes to InternalWriteTo below, which holds the actual field encoding.
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Fields holding their default (0, Market, Gtc) are left off the wire. A reader
    // then sees them as unset and gets the same defaults back. Fields are written in ascending
    // field number, and unknown fields come last.
    if (Id != 0L) {
      // Tag 8 is field 1 with the varint wire type (1 << 3 | 0); the value follows as a varint.
      output.WriteRawTag(8);
      output.WriteInt64(Id);
    }
    if (SymbolId != 0) {
      output.WriteRawTag(16);
      // A negative SymbolId is sign-extended to 64 bits before varint encoding, so it takes ten
      // bytes.
      output.WriteInt32(SymbolId);
    }
    if (OrderType != global::BelraTor.Contracts.Client.V1.OrderType.Market) {
      output.WriteRawTag(24);
      // The enum is written as its raw int, so a number with no named OrderType, once read, is
      // written back unchanged.
      output.WriteEnum((int) OrderType);
    }
    if (Volume != 0L) {
      output.WriteRawTag(32);
      output.WriteInt64(Volume);
    }
    if (Price != 0L) {
      output.WriteRawTag(40);
      output.WriteInt64(Price);
    }
    if (Sl != 0L) {
      output.WriteRawTag(48);
      output.WriteInt64(Sl);
    }
    if (Tp != 0L) {
      output.WriteRawTag(56);
      output.WriteInt64(Tp);
    }
    if (TimeUs != 0L) {
      output.WriteRawTag(64);
      output.WriteInt64(TimeUs);
    }
    if (StopLimitPrice != 0L) {
      output.WriteRawTag(72);
      output.WriteInt64(StopLimitPrice);
    }
    if (Expiration != global::BelraTor.Contracts.Client.V1.OrderExpiration.Gtc) {
      output.WriteRawTag(80);
      output.WriteEnum((int) Expiration);
    }
    if (ExpiresUs != 0L) {
      output.WriteRawTag(88);
      output.WriteInt64(ExpiresUs);
    }
    if (TrailingPoints != 0L) {
      output.WriteRawTag(96);
      output.WriteInt64(TrailingPoints);
    }
    if (ActivatedUs != 0L) {
      output.WriteRawTag(104);
      output.WriteInt64(ActivatedUs);
    }
    if (StopPrice != 0L) {
      output.WriteRawTag(112);
      output.WriteInt64(StopPrice);
    }
    if (_unknownFields != null) {
      // Unknown fields come after every known field, in the order they were collected while
      // parsing.
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public int CalculateSize() {
    // Each branch matches a branch in InternalWriteTo. Every written field costs one tag byte,
    // because all tags here are below 128, plus its varint length. For example, Id = 300 alone
    // gives 1 + 2 = 3 bytes, since 300 needs two 7-bit groups. A condition changed in only one of
    // the two methods makes the computed size differ from the bytes actually written.
    int size = 0;
    if (Id != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(Id);
    }
    if (SymbolId != 0) {
      // Negative values cost the full ten varint bytes, so SymbolId = -1 adds 1 + 10 = 11.
      size += 1 + pb::CodedOutputStream.ComputeInt32Size(SymbolId);
    }
    if (OrderType != global::BelraTor.Contracts.Client.V1.OrderType.Market) {
      size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) OrderType);
    }
    if (Volume != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(Volume);
    }
    if (Price != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(Price);
    }
    if (Sl != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(Sl);
    }
    if (Tp != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(Tp);
    }
    if (TimeUs != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(TimeUs);
    }
    if (StopLimitPrice != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(StopLimitPrice);
    }
    if (Expiration != global::BelraTor.Contracts.Client.V1.OrderExpiration.Gtc) {
      size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Expiration);
    }
    if (ExpiresUs != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(ExpiresUs);
    }
    if (TrailingPoints != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(TrailingPoints);
    }
    if (ActivatedUs != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(ActivatedUs);
    }
    if (StopPrice != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(StopPrice);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(PendingOrder other) {
    // A null source leaves this order unchanged.
    if (other == null) {
      return;
    }
    // Only non-default source fields overwrite this order, so a source field equal to 0, Market or
    // Gtc cannot reset a set field. For example, merging Price = 0 into an order with Price = 150
    // keeps 150.
    if (other.Id != 0L) {
      Id = other.Id;
    }
    if (other.SymbolId != 0) {
      SymbolId = other.SymbolId;
    }
    if (other.OrderType != global::BelraTor.Contracts.Client.V1.OrderType.Market) {
      OrderType = other.OrderType;
    }
    if (other.Volume != 0L) {
      Volume = other.Volume;
    }
    if (other.Price != 0L) {
      Price = other.Price;
    }
    if (other.Sl != 0L) {
      Sl = other.Sl;
    }
    if (other.Tp != 0L) {
      Tp = other.Tp;
    }
    if (other.TimeUs != 0L) {
      TimeUs = other.TimeUs;
    }
    if (other.StopLimitPrice != 0L) {
      StopLimitPrice = other.StopLimitPrice;
    }
    if (other.Expiration != global::BelraTor.Contracts.Client.V1.OrderExpiration.Gtc) {
      Expiration = other.Expiration;
    }
    if (other.ExpiresUs != 0L) {
      ExpiresUs = other.ExpiresUs;
    }
    if (other.TrailingPoints != 0L) {
      TrailingPoints = other.TrailingPoints;
    }
    if (other.ActivatedUs != 0L) {
      ActivatedUs = other.ActivatedUs;
    }
    if (other.StopPrice != 0L) {
      StopPrice = other.StopPrice;
    }
    // Unknown fields from both orders are combined rather than replaced.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    // ReadRawMessage hands off to InternalMergeFrom. Fields already set stay unless the input
    // carries a value for them, so parsing into a used order merges instead of resetting.
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of the input, which ends the loop. A field that appears twice
    // is simply assigned again, so its last occurrence wins.
    while ((tag = input.ReadTag()) != 0) {
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch (tag) {
          default:
            // Any tag not matched below is stored rather than rejected, and it reappears on write.
            // This includes a known field number sent with another wire type, such as tag 10 for
            // field 1 length-delimited.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            Id = input.ReadInt64();
            break;
          }
          case 16: {
            SymbolId = input.ReadInt32();
            break;
          }
          case 24: {
            // The int read is cast without checking that it names a defined OrderType, so numbers
            // with no name are kept as they are.
            OrderType = (global::BelraTor.Contracts.Client.V1.OrderType) input.ReadEnum();
            break;
          }
          case 32: {
            Volume = input.ReadInt64();
            break;
          }
          case 40: {
            Price = input.ReadInt64();
            break;
          }
          case 48: {
            Sl = input.ReadInt64();
            break;
          }
          case 56: {
            Tp = input.ReadInt64();
            break;
          }
          case 64: {
            TimeUs = input.ReadInt64();
            break;
          }
          case 72: {
            StopLimitPrice = input.ReadInt64();
            break;
          }
          case 80: {
            // As with OrderType, an Expiration number with no name is kept as read and is written
            // again only if it differs from Gtc.
            Expiration = (global::BelraTor.Contracts.Client.V1.OrderExpiration) input.ReadEnum();
            break;
          }
          case 88: {
            ExpiresUs = input.ReadInt64();
            break;
          }
          case 96: {
            TrailingPoints = input.ReadInt64();
            break;
          }
          case 104: {
            ActivatedUs = input.ReadInt64();
            break;
          }
          case 112: {
            StopPrice = input.ReadInt64();
            break;
          }
      }
    }
  }
}

#endregion
}
