/*
 * Defines two protobuf messages for client contract V1. AccountSnapshot holds an account's scalar
 * fields, three repeated lists of positions, pending orders and deals, and a sequence value.
 * AccountMetrics holds five 64-bit figures. Each type keeps private backing fields behind
 * properties, writes binary through InternalWriteTo, reads through InternalMergeFrom, and gets its
 * exact encoded byte count from CalculateSize. Fields at their default (zero or empty) are neither
 * written nor counted, and unrecognised tags read from input are kept in _unknownFields so they
 * are written back out unchanged.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;

namespace BelraTor.Contracts.Client.V1 {

  /// <summary>
  /// Equality, hashing, sizing, writing and merging each walk every field in field-number order, so
  /// a field added here has to be added to each of those members.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
  public sealed class AccountSnapshot : pb::IMessage<AccountSnapshot>, pb::IBufferMessage {
    /// <summary>
    /// One parser shared by all callers; its factory makes an empty instance that parsing then
    /// fills through InternalMergeFrom.
    /// </summary>
    private static readonly pb::MessageParser<AccountSnapshot> _parser = new pb::MessageParser<AccountSnapshot>(() => new AccountSnapshot());
    /// <summary>
    /// Stays null until an unknown tag is read or merged in; every member that uses it either
    /// checks for null or passes it to UnknownFieldSet helpers.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<AccountSnapshot> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 45 must match this message's position in ClientReflection's descriptor list; if the
      // two disagree, reflection-based code such as the JSON formatting in ToString would read
      // this message with the wrong schema.
      get { return ClientReflection.Descriptor.MessageTypes[45]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AccountSnapshot() {
    }

    /// <summary>
    /// Strings are immutable, so assigning them shares nothing that can change. The three lists are
    /// cloned, so adding to the copy's Positions, Orders or RecentDeals leaves the source's lists
    /// as they were.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AccountSnapshot(AccountSnapshot other) : this() {
      login_ = other.login_;
      name_ = other.name_;
      group_ = other.group_;
      currency_ = other.currency_;
      leverage_ = other.leverage_;
      balance_ = other.balance_;
      credit_ = other.credit_;
      positions_ = other.positions_.Clone();
      orders_ = other.orders_.Clone();
      recentDeals_ = other.recentDeals_.Clone();
      lastSeq_ = other.lastSeq_;
      marginCallLevel_ = other.marginCallLevel_;
      stopOutLevel_ = other.stopOutLevel_;
      // Unknown fields are copied too, so writing the clone reproduces any extra bytes the source
      // carried.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AccountSnapshot Clone() {
      return new AccountSnapshot(this);
    }

    /// <summary>Field number for the "login" field.</summary>
    public const int LoginFieldNumber = 1;
    /// <summary>
    /// Zero doubles as "absent": InternalWriteTo skips it and MergeFrom never copies it.
    /// </summary>
    private long login_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long Login {
      get { return login_; }
      set {
        login_ = value;
      }
    }

    /// <summary>Field number for the "name" field.</summary>
    public const int NameFieldNumber = 2;
    /// <summary>
    /// Starts empty and cannot become null, because the setter rejects null; that is why the Length
    /// checks elsewhere need no null guard.
    /// </summary>
    private string name_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Name {
      get { return name_; }
      set {
        // CheckNotNull throws ArgumentNullException for null, so a null name fails at assignment
        // and never reaches serialization.
        name_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "group" field.</summary>
    public const int GroupFieldNumber = 3;
    private string group_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Group {
      get { return group_; }
      set {
        group_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "currency" field.</summary>
    public const int CurrencyFieldNumber = 4;
    private string currency_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Currency {
      get { return currency_; }
      set {
        currency_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "leverage" field.</summary>
    public const int LeverageFieldNumber = 5;
    private int leverage_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int Leverage {
      get { return leverage_; }
      set {
        leverage_ = value;
      }
    }

    /// <summary>Field number for the "balance" field.</summary>
    public const int BalanceFieldNumber = 6;
    private long balance_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long Balance {
      get { return balance_; }
      set {
        balance_ = value;
      }
    }

    /// <summary>Field number for the "credit" field.</summary>
    public const int CreditFieldNumber = 7;
    private long credit_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long Credit {
      get { return credit_; }
      set {
        credit_ = value;
      }
    }

    /// <summary>Field number for the "positions" field.</summary>
    public const int PositionsFieldNumber = 8;
    /// <summary>
    /// Tag 66 = (8 &lt;&lt; 3) | 2: field 8 with the length-delimited wire type, written once per
    /// Position.
    /// </summary>
    private static readonly pb::FieldCodec<Position> _repeated_positions_codec
        = pb::FieldCodec.ForMessage(66, Position.Parser);
    /// <summary>
    /// Readonly with a getter only: callers change the contents through Positions but cannot
    /// replace the list, so it is never null.
    /// </summary>
    private readonly pbc::RepeatedField<Position> positions_ = new pbc::RepeatedField<Position>();
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<Position> Positions {
      get { return positions_; }
    }

    /// <summary>Field number for the "orders" field.</summary>
    public const int OrdersFieldNumber = 9;
    /// <summary>
    /// Tag 74 = (9 &lt;&lt; 3) | 2, one length-delimited entry per PendingOrder.
    /// </summary>
    private static readonly pb::FieldCodec<PendingOrder> _repeated_orders_codec
        = pb::FieldCodec.ForMessage(74, PendingOrder.Parser);
    private readonly pbc::RepeatedField<PendingOrder> orders_ = new pbc::RepeatedField<PendingOrder>();
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<PendingOrder> Orders {
      get { return orders_; }
    }

    /// <summary>Field number for the "recent_deals" field.</summary>
    public const int RecentDealsFieldNumber = 10;
    /// <summary>
    /// Tag 82 = (10 &lt;&lt; 3) | 2, one length-delimited entry per Deal.
    /// </summary>
    private static readonly pb::FieldCodec<Deal> _repeated_recentDeals_codec
        = pb::FieldCodec.ForMessage(82, Deal.Parser);
    private readonly pbc::RepeatedField<Deal> recentDeals_ = new pbc::RepeatedField<Deal>();
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<Deal> RecentDeals {
      get { return recentDeals_; }
    }

    /// <summary>Field number for the "last_seq" field.</summary>
    public const int LastSeqFieldNumber = 11;
    /// <summary>
    /// Encoded with tag 88 = (11 &lt;&lt; 3) | 0, a varint.
    /// </summary>
    private long lastSeq_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long LastSeq {
      get { return lastSeq_; }
      set {
        lastSeq_ = value;
      }
    }

    /// <summary>Field number for the "margin_call_level" field.</summary>
    public const int MarginCallLevelFieldNumber = 12;
    private int marginCallLevel_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int MarginCallLevel {
      get { return marginCallLevel_; }
      set {
        marginCallLevel_ = value;
      }
    }

    /// <summary>Field number for the "stop_out_level" field.</summary>
    public const int StopOutLevelFieldNumber = 13;
    private int stopOutLevel_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int StopOutLevel {
      get { return stopOutLevel_; }
      set {
        stopOutLevel_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // `as` yields null for any other type, and the typed overload then returns false.
      return Equals(other as AccountSnapshot);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(AccountSnapshot other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Strings compare by value. The lists compare element by element in order, so the same
      // positions in a different order make two snapshots unequal.
      if (Login != other.Login) return false;
      if (Name != other.Name) return false;
      if (Group != other.Group) return false;
      if (Currency != other.Currency) return false;
      if (Leverage != other.Leverage) return false;
      if (Balance != other.Balance) return false;
      if (Credit != other.Credit) return false;
      if (!positions_.Equals(other.positions_)) return false;
      if (!orders_.Equals(other.orders_)) return false;
      if (!recentDeals_.Equals(other.recentDeals_)) return false;
      if (LastSeq != other.LastSeq) return false;
      if (MarginCallLevel != other.MarginCallLevel) return false;
      if (StopOutLevel != other.StopOutLevel) return false;
      // The static object.Equals treats two null unknown-field sets as equal, so two snapshots
      // with no unknown data still match.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Zero or empty fields are skipped, so a default value adds nothing to the hash, just as it
      // adds nothing to the encoding. The three lists are always mixed in.
      int hash = 1;
      if (Login != 0L) hash ^= Login.GetHashCode();
      if (Name.Length != 0) hash ^= Name.GetHashCode();
      if (Group.Length != 0) hash ^= Group.GetHashCode();
      if (Currency.Length != 0) hash ^= Currency.GetHashCode();
      if (Leverage != 0) hash ^= Leverage.GetHashCode();
      if (Balance != 0L) hash ^= Balance.GetHashCode();
      if (Credit != 0L) hash ^= Credit.GetHashCode();
      hash ^= positions_.GetHashCode();
      hash ^= orders_.GetHashCode();
      hash ^= recentDeals_.GetHashCode();
      if (LastSeq != 0L) hash ^= LastSeq.GetHashCode();
      if (MarginCallLevel != 0) hash ^= MarginCallLevel.GetHashCode();
      if (StopOutLevel != 0) hash ^= StopOutLevel.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // JSON text for the debugger display declared on the class.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage calls back into InternalWriteTo through IBufferMessage.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each tag byte is (field number << 3) | wire type: 8 is field 1 as a varint. Since default
      // values are skipped, a fresh AccountSnapshot writes zero bytes.
      if (Login != 0L) {
        output.WriteRawTag(8);
        output.WriteInt64(Login);
      }
      if (Name.Length != 0) {
        // 18 = (2 << 3) | 2: a length prefix followed by the UTF-8 bytes.
        output.WriteRawTag(18);
        output.WriteString(Name);
      }
      if (Group.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(Group);
      }
      if (Currency.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(Currency);
      }
      if (Leverage != 0) {
        output.WriteRawTag(40);
        output.WriteInt32(Leverage);
      }
      if (Balance != 0L) {
        output.WriteRawTag(48);
        // int64 uses plain varint encoding, so a negative Balance such as -1 takes ten bytes after
        // the tag.
        output.WriteInt64(Balance);
      }
      if (Credit != 0L) {
        output.WriteRawTag(56);
        output.WriteInt64(Credit);
      }
      // Each list writes one tagged entry per element in list order; an empty list writes nothing.
      positions_.WriteTo(ref output, _repeated_positions_codec);
      orders_.WriteTo(ref output, _repeated_orders_codec);
      recentDeals_.WriteTo(ref output, _repeated_recentDeals_codec);
      if (LastSeq != 0L) {
        // 88 = (11 << 3) | 0. Fields 12 and 13 follow as 96 and 104.
        output.WriteRawTag(88);
        output.WriteInt64(LastSeq);
      }
      if (MarginCallLevel != 0) {
        output.WriteRawTag(96);
        output.WriteInt32(MarginCallLevel);
      }
      if (StopOutLevel != 0) {
        output.WriteRawTag(104);
        output.WriteInt32(StopOutLevel);
      }
      if (_unknownFields != null) {
        // Unknown fields go last, after all known fields.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must mirror InternalWriteTo field for field; if the two differ, the announced length
      // disagrees with the bytes written. Every tag here is below 128, so each one costs a single
      // byte, counted as the 1.
      int size = 0;
      if (Login != 0L) {
        // Example: Login = 300 is a 2-byte varint, so with the tag it adds 3.
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Login);
      }
      if (Name.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
      }
      if (Group.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Group);
      }
      if (Currency.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Currency);
      }
      if (Leverage != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Leverage);
      }
      if (Balance != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Balance);
      }
      if (Credit != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Credit);
      }
      // List sizes already include each element's tag and length prefix.
      size += positions_.CalculateSize(_repeated_positions_codec);
      size += orders_.CalculateSize(_repeated_orders_codec);
      size += recentDeals_.CalculateSize(_repeated_recentDeals_codec);
      if (LastSeq != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(LastSeq);
      }
      if (MarginCallLevel != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(MarginCallLevel);
      }
      if (StopOutLevel != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(StopOutLevel);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(AccountSnapshot other) {
      // Merging null leaves this message unchanged.
      if (other == null) {
        return;
      }
      // A scalar is overwritten only when the other value is non-zero or non-empty, so a merge can
      // never reset a field back to zero or empty.
      if (other.Login != 0L) {
        Login = other.Login;
      }
      if (other.Name.Length != 0) {
        Name = other.Name;
      }
      if (other.Group.Length != 0) {
        Group = other.Group;
      }
      if (other.Currency.Length != 0) {
        Currency = other.Currency;
      }
      if (other.Leverage != 0) {
        Leverage = other.Leverage;
      }
      if (other.Balance != 0L) {
        Balance = other.Balance;
      }
      if (other.Credit != 0L) {
        Credit = other.Credit;
      }
      // Lists are appended, not replaced: merging the same snapshot twice leaves every position,
      // order and deal in the list twice.
      positions_.Add(other.positions_);
      orders_.Add(other.orders_);
      recentDeals_.Add(other.recentDeals_);
      if (other.LastSeq != 0L) {
        LastSeq = other.LastSeq;
      }
      if (other.MarginCallLevel != 0) {
        MarginCallLevel = other.MarginCallLevel;
      }
      if (other.StopOutLevel != 0) {
        StopOutLevel = other.StopOutLevel;
      }
      // Combines both unknown-field sets, creating one here if only the other side has any.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage drives InternalMergeFrom. Reading into an instance that already holds data
      // merges into it rather than clearing it first.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 is an end-group tag. Stopping here lets this message be read as the body of
        // a group.
        if ((tag & 7) == 4) {
          return;
        }
        switch (tag) {
          default:
            // Any unmatched tag is kept, not rejected. That includes a known field number sent
            // with another wire type: field 1 sent length-delimited arrives as tag 10 and lands
            // here.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // If a scalar tag appears more than once, each read overwrites the previous one, so
            // the last value wins.
            Login = input.ReadInt64();
            break;
          }
          case 18: {
            Name = input.ReadString();
            break;
          }
          case 26: {
            Group = input.ReadString();
            break;
          }
          case 34: {
            Currency = input.ReadString();
            break;
          }
          case 40: {
            Leverage = input.ReadInt32();
            break;
          }
          case 48: {
            Balance = input.ReadInt64();
            break;
          }
          case 56: {
            Credit = input.ReadInt64();
            break;
          }
          case 66: {
            // Appends one parsed Position for each occurrence of tag 66, so entries for one list
            // may be spread across the input.
            positions_.AddEntriesFrom(ref input, _repeated_positions_codec);
            break;
          }
          case 74: {
            orders_.AddEntriesFrom(ref input, _repeated_orders_codec);
            break;
          }
          case 82: {
            recentDeals_.AddEntriesFrom(ref input, _repeated_recentDeals_codec);
            break;
          }
          case 88: {
            LastSeq = input.ReadInt64();
            break;
          }
          case 96: {
            MarginCallLevel = input.ReadInt32();
            break;
          }
          case 104: {
            StopOutLevel = input.ReadInt32();
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// Five int64 fields numbered 1 to 5, all encoded as varints, with the same write, size, merge
  /// and parse pattern as AccountSnapshot but no lists.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
  public sealed class AccountMetrics : pb::IMessage<AccountMetrics>, pb::IBufferMessage {
    private static readonly pb::MessageParser<AccountMetrics> _parser = new pb::MessageParser<AccountMetrics>(() => new AccountMetrics());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<AccountMetrics> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 46 has to match this message's slot in ClientReflection's descriptor list, just as
      // 45 does for AccountSnapshot.
      get { return ClientReflection.Descriptor.MessageTypes[46]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AccountMetrics() {
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AccountMetrics(AccountMetrics other) : this() {
      // Every field is a value type, so plain assignment gives a full independent copy apart from
      // the unknown fields.
      balance_ = other.balance_;
      equity_ = other.equity_;
      margin_ = other.margin_;
      freeMargin_ = other.freeMargin_;
      marginLevelBp_ = other.marginLevelBp_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AccountMetrics Clone() {
      return new AccountMetrics(this);
    }

    /// <summary>Field number for the "balance" field.</summary>
    public const int BalanceFieldNumber = 1;
    private long balance_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long Balance {
      get { return balance_; }
      set {
        balance_ = value;
      }
    }

    /// <summary>Field number for the "equity" field.</summary>
    public const int EquityFieldNumber = 2;
    private long equity_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long Equity {
      get { return equity_; }
      set {
        equity_ = value;
      }
    }

    /// <summary>Field number for the "margin" field.</summary>
    public const int MarginFieldNumber = 3;
    private long margin_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long Margin {
      get { return margin_; }
      set {
        margin_ = value;
      }
    }

    /// <summary>Field number for the "free_margin" field.</summary>
    public const int FreeMarginFieldNumber = 4;
    private long freeMargin_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long FreeMargin {
      get { return freeMargin_; }
      set {
        freeMargin_ = value;
      }
    }

    /// <summary>Field number for the "margin_level_bp" field.</summary>
    public const int MarginLevelBpFieldNumber = 5;
    private long marginLevelBp_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long MarginLevelBp {
      get { return marginLevelBp_; }
      set {
        marginLevelBp_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // Returns false for null or any other type, because `as` yields null.
      return Equals(other as AccountMetrics);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(AccountMetrics other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Balance != other.Balance) return false;
      if (Equity != other.Equity) return false;
      if (Margin != other.Margin) return false;
      if (FreeMargin != other.FreeMargin) return false;
      if (MarginLevelBp != other.MarginLevelBp) return false;
      // Two instances with no unknown data compare equal here, because both sets are null.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Fields at zero are skipped, matching their absence from the encoding.
      int hash = 1;
      if (Balance != 0L) hash ^= Balance.GetHashCode();
      if (Equity != 0L) hash ^= Equity.GetHashCode();
      if (Margin != 0L) hash ^= Margin.GetHashCode();
      if (FreeMargin != 0L) hash ^= FreeMargin.GetHashCode();
      if (MarginLevelBp != 0L) hash ^= MarginLevelBp.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Tags 8, 16, 24, 32 and 40 are fields 1 to 5 shifted left by 3 with wire type 0. An
      // all-zero AccountMetrics writes nothing.
      if (Balance != 0L) {
        output.WriteRawTag(8);
        output.WriteInt64(Balance);
      }
      if (Equity != 0L) {
        output.WriteRawTag(16);
        output.WriteInt64(Equity);
      }
      if (Margin != 0L) {
        output.WriteRawTag(24);
        output.WriteInt64(Margin);
      }
      if (FreeMargin != 0L) {
        output.WriteRawTag(32);
        output.WriteInt64(FreeMargin);
      }
      if (MarginLevelBp != 0L) {
        output.WriteRawTag(40);
        output.WriteInt64(MarginLevelBp);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Each non-zero field costs one tag byte plus a 1 to 10 byte varint. Example: Equity = -1
      // adds 1 + 10 = 11.
      int size = 0;
      if (Balance != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Balance);
      }
      if (Equity != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Equity);
      }
      if (Margin != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Margin);
      }
      if (FreeMargin != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(FreeMargin);
      }
      if (MarginLevelBp != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(MarginLevelBp);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(AccountMetrics other) {
      // A null source is ignored.
      if (other == null) {
        return;
      }
      // Non-zero values overwrite; a zero in the source never clears a value already set here.
      if (other.Balance != 0L) {
        Balance = other.Balance;
      }
      if (other.Equity != 0L) {
        Equity = other.Equity;
      }
      if (other.Margin != 0L) {
        Margin = other.Margin;
      }
      if (other.FreeMargin != 0L) {
        FreeMargin = other.FreeMargin;
      }
      if (other.MarginLevelBp != 0L) {
        MarginLevelBp = other.MarginLevelBp;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Parsing merges into current values through InternalMergeFrom.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        // An end-group tag stops reading, so a group-delimited body ends here.
        if ((tag & 7) == 4) {
          return;
        }
        switch (tag) {
          default:
            // Unrecognised tags, or field numbers arriving with an unexpected wire type, are kept
            // for writing back out.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // A repeated tag overwrites, so the last Balance in the input wins.
            Balance = input.ReadInt64();
            break;
          }
          case 16: {
            Equity = input.ReadInt64();
            break;
          }
          case 24: {
            Margin = input.ReadInt64();
            break;
          }
          case 32: {
            FreeMargin = input.ReadInt64();
            break;
          }
          case 40: {
            MarginLevelBp = input.ReadInt64();
            break;
          }
        }
      }
    }
  }
}
