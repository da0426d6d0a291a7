/*
 * Defines two protobuf messages for notices in the admin API: NoticeRecord, one notice with its
 * draft, state, counters and text fields, and NoticeRecordList, which carries a list of those
 * records plus three list-level values. Each class follows the same cycle. The static Parser
 * builds an empty instance and InternalMergeFrom fills it tag by tag. On the write side,
 * CalculateSize and InternalWriteTo must agree byte for byte, and MergeFrom(other) overlays only
 * the non-default values. Tags a reader does not recognize go into _unknownFields and are written
 * back out, so they survive a read-write round trip. NoticeRecordList encodes every NoticeRecord
 * through one codec, so the list's wire form nests the record's form.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;

namespace BelraTor.Contracts.Admin.V1 {
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed partial class NoticeRecord : pb::IMessage<NoticeRecord>
      , pb::IBufferMessage
  {
    /// <summary>
    /// The factory gives each parse a fresh empty record, so any field absent from the input keeps
    /// its default rather than a value left over from an earlier parse.
    /// </summary>
    private static readonly pb::MessageParser<NoticeRecord> _parser = new pb::MessageParser<NoticeRecord>(() => new NoticeRecord());
    /// <summary>
    /// Holds fields whose tags InternalMergeFrom does not handle. It stays null until the first
    /// such field arrives, and Equals, GetHashCode, CalculateSize, InternalWriteTo, Clone and
    /// MergeFrom all take it into account.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<NoticeRecord> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 6 selects this message from the message list in the NoticesReflection file
      // descriptor, so it must match the position of NoticeRecord in that list.
      get { return global::BelraTor.Contracts.Admin.V1.NoticesReflection.Descriptor.MessageTypes[6]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public NoticeRecord() {
      // OnConstruction is a partial hook. With no implementing part the call is dropped. With one,
      // it runs after the field initializers, and also for the copy constructor, because that
      // constructor chains to this().
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public NoticeRecord(NoticeRecord other) : this() {
      id_ = other.id_;
      draft_ = other.draft_ != null ? other.draft_.Clone() : null;
      state_ = other.state_;
      createdUs_ = other.createdUs_;
      manager_ = other.manager_;
      reason_ = other.reason_;
      test_ = other.test_;
      sentUs_ = other.sentUs_;
      accounts_ = other.accounts_;
      live_ = other.live_;
      pushSent_ = other.pushSent_;
      pushFailed_ = other.pushFailed_;
      pushDead_ = other.pushDead_;
      opened_ = other.opened_;
      read_ = other.read_;
      imageUrl_ = other.imageUrl_;
      error_ = other.error_;
      // Unknown fields are cloned too, so the copy writes the same extra bytes as its source.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public NoticeRecord Clone() {
      return new NoticeRecord(this);
    }

    /// <summary>Field number for the "id" field.</summary>
    public const int IdFieldNumber = 1;
    /// <summary>
    /// Every string field starts as "" rather than null, and every string setter rejects null. That
    /// is why the size, write, hash and merge code can read .Length with no null check.
    /// </summary>
    private string id_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Id {
      get { return id_; }
      set {
        // CheckNotNull throws ArgumentNullException on null, so to clear this field assign ""
        // instead.
        id_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "draft" field.</summary>
    public const int DraftFieldNumber = 2;
    /// <summary>
    /// Null means the record has no draft. Unlike the string setters, the Draft setter accepts
    /// null. Writing, sizing and hashing skip a null draft, and Equals treats two null drafts as
    /// equal.
    /// </summary>
    private global::BelraTor.Contracts.Admin.V1.NoticeDraft draft_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::BelraTor.Contracts.Admin.V1.NoticeDraft Draft {
      get { return draft_; }
      set {
        draft_ = value;
      }
    }

    /// <summary>Field number for the "state" field.</summary>
    public const int StateFieldNumber = 3;
    /// <summary>
    /// Starts at Unspecified, which is the value that InternalWriteTo, CalculateSize, GetHashCode
    /// and MergeFrom treat as unset.
    /// </summary>
    private global::BelraTor.Contracts.Admin.V1.NoticeState state_ = global::BelraTor.Contracts.Admin.V1.NoticeState.Unspecified;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::BelraTor.Contracts.Admin.V1.NoticeState State {
      get { return state_; }
      set {
        state_ = value;
      }
    }

    /// <summary>Field number for the "created_us" field.</summary>
    public const int CreatedUsFieldNumber = 4;
    /// <summary>
    /// As with every numeric field here, 0 counts as unset. A record with CreatedUs 0 sends no
    /// bytes for it, and MergeFrom cannot copy a 0 over a non-zero value.
    /// </summary>
    private long createdUs_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long CreatedUs {
      get { return createdUs_; }
      set {
        createdUs_ = value;
      }
    }

    /// <summary>Field number for the "manager" field.</summary>
    public const int ManagerFieldNumber = 5;
    private long manager_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long Manager {
      get { return manager_; }
      set {
        manager_ = value;
      }
    }

    /// <summary>Field number for the "reason" field.</summary>
    public const int ReasonFieldNumber = 6;
    private string reason_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Reason {
      get { return reason_; }
      set {
        reason_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "test" field.</summary>
    public const int TestFieldNumber = 7;
    private bool test_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Test {
      get { return test_; }
      set {
        test_ = value;
      }
    }

    /// <summary>Field number for the "sent_us" field.</summary>
    public const int SentUsFieldNumber = 8;
    private long sentUs_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long SentUs {
      get { return sentUs_; }
      set {
        sentUs_ = value;
      }
    }

    /// <summary>Field number for the "accounts" field.</summary>
    public const int AccountsFieldNumber = 9;
    /// <summary>
    /// Negative values are accepted. They take 10 bytes on the wire because an int32 is
    /// sign-extended to 64 bits before varint encoding, so Accounts = -1 costs 11 bytes including
    /// its tag.
    /// </summary>
    private int accounts_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int Accounts {
      get { return accounts_; }
      set {
        accounts_ = value;
      }
    }

    /// <summary>Field number for the "live" field.</summary>
    public const int LiveFieldNumber = 10;
    private int live_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int Live {
      get { return live_; }
      set {
        live_ = value;
      }
    }

    /// <summary>Field number for the "push_sent" field.</summary>
    public const int PushSentFieldNumber = 11;
    private int pushSent_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int PushSent {
      get { return pushSent_; }
      set {
        pushSent_ = value;
      }
    }

    /// <summary>Field number for the "push_failed" field.</summary>
    public const int PushFailedFieldNumber = 12;
    private int pushFailed_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int PushFailed {
      get { return pushFailed_; }
      set {
        pushFailed_ = value;
      }
    }

    /// <summary>Field number for the "push_dead" field.</summary>
    public const int PushDeadFieldNumber = 13;
    private int pushDead_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int PushDead {
      get { return pushDead_; }
      set {
        pushDead_ = value;
      }
    }

    /// <summary>Field number for the "opened" field.</summary>
    public const int OpenedFieldNumber = 14;
    private int opened_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int Opened {
      get { return opened_; }
      set {
        opened_ = value;
      }
    }

    /// <summary>Field number for the "read" field.</summary>
    public const int ReadFieldNumber = 15;
    private int read_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int Read {
      get { return read_; }
      set {
        read_ = value;
      }
    }

    /// <summary>Field number for the "image_url" field.</summary>
    public const int ImageUrlFieldNumber = 16;
    private string imageUrl_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ImageUrl {
      get { return imageUrl_; }
      set {
        imageUrl_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "error" field.</summary>
    public const int ErrorFieldNumber = 17;
    private string error_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Error {
      get { return error_; }
      set {
        error_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // The as cast yields null for null input or for an object of another type, and the typed
      // Equals then returns false.
      return Equals(other as NoticeRecord);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(NoticeRecord other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Fields are compared in field-number order and the method stops at the first difference.
      // Draft uses object.Equals, so two null drafts match, while a null draft against a set one
      // does not.
      if (Id != other.Id) return false;
      if (!object.Equals(Draft, other.Draft)) return false;
      if (State != other.State) return false;
      if (CreatedUs != other.CreatedUs) return false;
      if (Manager != other.Manager) return false;
      if (Reason != other.Reason) return false;
      if (Test != other.Test) return false;
      if (SentUs != other.SentUs) return false;
      if (Accounts != other.Accounts) return false;
      if (Live != other.Live) return false;
      if (PushSent != other.PushSent) return false;
      if (PushFailed != other.PushFailed) return false;
      if (PushDead != other.PushDead) return false;
      if (Opened != other.Opened) return false;
      if (Read != other.Read) return false;
      if (ImageUrl != other.ImageUrl) return false;
      if (Error != other.Error) return false;
      // Unknown fields take part, so two records with identical known fields are still unequal if
      // only one of them carries extra unrecognized fields.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in only the non-default fields, so a field left at its default
      // changes nothing and equal records hash alike. Because of the XOR, equal contributions can
      // cancel: Accounts = 5 and Live = 5 both XOR in 5 and return the hash to 1, the same as an
      // empty record. Equals still tells those two records apart.
      int hash = 1;
      if (Id.Length != 0) hash ^= Id.GetHashCode();
      if (draft_ != null) hash ^= Draft.GetHashCode();
      if (State != global::BelraTor.Contracts.Admin.V1.NoticeState.Unspecified) hash ^= State.GetHashCode();
      if (CreatedUs != 0L) hash ^= CreatedUs.GetHashCode();
      if (Manager != 0L) hash ^= Manager.GetHashCode();
      if (Reason.Length != 0) hash ^= Reason.GetHashCode();
      if (Test != false) hash ^= Test.GetHashCode();
      if (SentUs != 0L) hash ^= SentUs.GetHashCode();
      if (Accounts != 0) hash ^= Accounts.GetHashCode();
      if (Live != 0) hash ^= Live.GetHashCode();
      if (PushSent != 0) hash ^= PushSent.GetHashCode();
      if (PushFailed != 0) hash ^= PushFailed.GetHashCode();
      if (PushDead != 0) hash ^= PushDead.GetHashCode();
      if (Opened != 0) hash ^= Opened.GetHashCode();
      if (Read != 0) hash ^= Read.GetHashCode();
      if (ImageUrl.Length != 0) hash ^= ImageUrl.GetHashCode();
      if (Error.Length != 0) hash ^= Error.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Returns a JSON rendering for diagnostics. The DebuggerDisplay attribute on the class shows
      // this string in the debugger.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage hands control to InternalWriteTo through the IBufferMessage interface.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields holding their default are not written at all: empty string, zero, false,
      // Unspecified or a null draft. A reader therefore cannot tell an explicit zero from an unset
      // field.
      if (Id.Length != 0) {
        // Each tag is field number << 3 | wire type. Here 10 = 1 << 3 | 2 means field 1,
        // length-delimited, while 24 = 3 << 3 | 0 is the varint State.
        output.WriteRawTag(10);
        output.WriteString(Id);
      }
      if (draft_ != null) {
        // Draft is written as a nested length-prefixed message. Its length comes from Draft's own
        // size calculation, the same value CalculateSize adds below.
        output.WriteRawTag(18);
        output.WriteMessage(Draft);
      }
      // Unspecified is the State default, so a record in that state sends no state bytes and still
      // decodes back to Unspecified.
      if (State != global::BelraTor.Contracts.Admin.V1.NoticeState.Unspecified) {
        output.WriteRawTag(24);
        output.WriteEnum((int) State);
      }
      if (CreatedUs != 0L) {
        output.WriteRawTag(32);
        output.WriteInt64(CreatedUs);
      }
      if (Manager != 0L) {
        output.WriteRawTag(40);
        output.WriteInt64(Manager);
      }
      if (Reason.Length != 0) {
        output.WriteRawTag(50);
        output.WriteString(Reason);
      }
      if (Test != false) {
        output.WriteRawTag(56);
        output.WriteBool(Test);
      }
      if (SentUs != 0L) {
        output.WriteRawTag(64);
        output.WriteInt64(SentUs);
      }
      if (Accounts != 0) {
        output.WriteRawTag(72);
        output.WriteInt32(Accounts);
      }
      if (Live != 0) {
        output.WriteRawTag(80);
        output.WriteInt32(Live);
      }
      if (PushSent != 0) {
        output.WriteRawTag(88);
        output.WriteInt32(PushSent);
      }
      if (PushFailed != 0) {
        output.WriteRawTag(96);
        output.WriteInt32(PushFailed);
      }
      if (PushDead != 0) {
        output.WriteRawTag(104);
        output.WriteInt32(PushDead);
      }
      if (Opened != 0) {
        output.WriteRawTag(112);
        output.WriteInt32(Opened);
      }
      if (Read != 0) {
        output.WriteRawTag(120);
        output.WriteInt32(Read);
      }
      if (ImageUrl.Length != 0) {
        // Fields 16 and 17 need two tag bytes. Field 16 gives 16 << 3 | 2 = 130, which as a varint
        // is the low seven bits (2) plus the continuation bit, making 130, followed by 130 >> 7 =
        // 1. Field 17 works the same way: 138 gives 138, 1.
        output.WriteRawTag(130, 1);
        output.WriteString(ImageUrl);
      }
      if (Error.Length != 0) {
        output.WriteRawTag(138, 1);
        output.WriteString(Error);
      }
      if (_unknownFields != null) {
        // Unknown fields are written last, after every known field, in the form they were read.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must count exactly the bytes InternalWriteTo emits, under the same conditions. For
      // example, Id = "abc" adds 1 tag byte, 1 length byte and 3 content bytes, 5 bytes in all. A
      // field added to one of the two methods needs the same handling in the other.
      int size = 0;
      if (Id.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Id);
      }
      if (draft_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Draft);
      }
      if (State != global::BelraTor.Contracts.Admin.V1.NoticeState.Unspecified) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) State);
      }
      if (CreatedUs != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(CreatedUs);
      }
      if (Manager != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Manager);
      }
      if (Reason.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Reason);
      }
      if (Test != false) {
        // A bool field costs one tag byte plus one value byte, since true is encoded as the single
        // byte 1.
        size += 1 + 1;
      }
      if (SentUs != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(SentUs);
      }
      if (Accounts != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Accounts);
      }
      if (Live != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Live);
      }
      if (PushSent != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(PushSent);
      }
      if (PushFailed != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(PushFailed);
      }
      if (PushDead != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(PushDead);
      }
      if (Opened != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Opened);
      }
      if (Read != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Read);
      }
      if (ImageUrl.Length != 0) {
        // The tags for fields 16 and 17 take two bytes each, so 2 is added here instead of 1.
        size += 2 + pb::CodedOutputStream.ComputeStringSize(ImageUrl);
      }
      if (Error.Length != 0) {
        size += 2 + pb::CodedOutputStream.ComputeStringSize(Error);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(NoticeRecord other) {
      // A null other is ignored rather than throwing.
      if (other == null) {
        return;
      }
      if (other.Id.Length != 0) {
        Id = other.Id;
      }
      if (other.draft_ != null) {
        // An existing Draft is merged into through NoticeDraft.MergeFrom rather than replaced. A
        // new NoticeDraft is created only when this record has none.
        if (draft_ == null) {
          Draft = new global::BelraTor.Contracts.Admin.V1.NoticeDraft();
        }
        Draft.MergeFrom(other.Draft);
      }
      // Merging skips default values in other, so a merge can never reset a field here to zero,
      // empty, false or Unspecified. Assign the property directly to do that.
      if (other.State != global::BelraTor.Contracts.Admin.V1.NoticeState.Unspecified) {
        State = other.State;
      }
      if (other.CreatedUs != 0L) {
        CreatedUs = other.CreatedUs;
      }
      if (other.Manager != 0L) {
        Manager = other.Manager;
      }
      if (other.Reason.Length != 0) {
        Reason = other.Reason;
      }
      if (other.Test != false) {
        Test = other.Test;
      }
      if (other.SentUs != 0L) {
        SentUs = other.SentUs;
      }
      if (other.Accounts != 0) {
        Accounts = other.Accounts;
      }
      if (other.Live != 0) {
        Live = other.Live;
      }
      if (other.PushSent != 0) {
        PushSent = other.PushSent;
      }
      if (other.PushFailed != 0) {
        PushFailed = other.PushFailed;
      }
      if (other.PushDead != 0) {
        PushDead = other.PushDead;
      }
      if (other.Opened != 0) {
        Opened = other.Opened;
      }
      if (other.Read != 0) {
        Read = other.Read;
      }
      if (other.ImageUrl.Length != 0) {
        ImageUrl = other.ImageUrl;
      }
      if (other.Error.Length != 0) {
        Error = other.Error;
      }
      // Unknown fields from both records are combined, so neither record's extra fields are lost.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage drives InternalMergeFrom. Reading into a record that already holds data
      // merges: fields present in the input overwrite, absent ones stay as they were.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, or at the end of the enclosing length-limited
      // message, and that ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      // The switch matches the whole tag, wire type included. A known field number that arrives
      // with another wire type falls to default and is kept as an unknown field instead of being
      // read as this field.
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            Id = input.ReadString();
            break;
          }
          case 18: {
            // If a draft appears twice in the input, the second is merged into the object built
            // for the first, the same way MergeFrom(NoticeRecord) handles it.
            if (draft_ == null) {
              Draft = new global::BelraTor.Contracts.Admin.V1.NoticeDraft();
            }
            input.ReadMessage(Draft);
            break;
          }
          case 24: {
            // The cast accepts any int. A number with no named NoticeState member is kept as that
            // number and written back unchanged.
            State = (global::BelraTor.Contracts.Admin.V1.NoticeState) input.ReadEnum();
            break;
          }
          case 32: {
            CreatedUs = input.ReadInt64();
            break;
          }
          case 40: {
            Manager = input.ReadInt64();
            break;
          }
          case 50: {
            // String and scalar fields seen more than once in the input keep the last value read.
            Reason = input.ReadString();
            break;
          }
          case 56: {
            Test = input.ReadBool();
            break;
          }
          case 64: {
            SentUs = input.ReadInt64();
            break;
          }
          case 72: {
            Accounts = input.ReadInt32();
            break;
          }
          case 80: {
            Live = input.ReadInt32();
            break;
          }
          case 88: {
            PushSent = input.ReadInt32();
            break;
          }
          case 96: {
            PushFailed = input.ReadInt32();
            break;
          }
          case 104: {
            PushDead = input.ReadInt32();
            break;
          }
          case 112: {
            Opened = input.ReadInt32();
            break;
          }
          case 120: {
            Read = input.ReadInt32();
            break;
          }
          case 130: {
            // The two tag bytes 130, 1 decode to the single value 130, which is why one number
            // works as the case label. The same applies to 138 for Error.
            ImageUrl = input.ReadString();
            break;
          }
          case 138: {
            Error = input.ReadString();
            break;
          }
        }
      }
    }

  }

  /// <summary>The screen payload — rows, daily quota, the push-readiness flag.</summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed partial class NoticeRecordList : pb::IMessage<NoticeRecordList>
      , pb::IBufferMessage
  {
    /// <summary>
    /// As with NoticeRecord, each parse starts from an empty list with no rows and zero or false
    /// values.
    /// </summary>
    private static readonly pb::MessageParser<NoticeRecordList> _parser = new pb::MessageParser<NoticeRecordList>(() => new NoticeRecordList());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<NoticeRecordList> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 7 must match the position of NoticeRecordList in the NoticesReflection descriptor's
      // message list.
      get { return global::BelraTor.Contracts.Admin.V1.NoticesReflection.Descriptor.MessageTypes[7]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public NoticeRecordList() {
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public NoticeRecordList(NoticeRecordList other) : this() {
      // RepeatedField.Clone gives the copy its own list, so adding or removing rows on one list
      // does not change the other.
      notices_ = other.notices_.Clone();
      sentToday_ = other.sentToday_;
      dailyLimit_ = other.dailyLimit_;
      pushReady_ = other.pushReady_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public NoticeRecordList Clone() {
      return new NoticeRecordList(this);
    }

    /// <summary>Field number for the "notices" field.</summary>
    public const int NoticesFieldNumber = 1;
    /// <summary>
    /// This single codec pairs tag 10 (field 1, length-delimited) with NoticeRecord.Parser.
    /// Writing, sizing and reading all go through it, so every record travels as its own tag-10
    /// entry.
    /// </summary>
    private static readonly pb::FieldCodec<global::BelraTor.Contracts.Admin.V1.NoticeRecord> _repeated_notices_codec
        = pb::FieldCodec.ForMessage(10, global::BelraTor.Contracts.Admin.V1.NoticeRecord.Parser);
    /// <summary>
    /// The field is readonly and never null, and Notices has no setter. Callers change the rows
    /// with Add, Remove or Clear rather than replacing the list.
    /// </summary>
    private readonly pbc::RepeatedField<global::BelraTor.Contracts.Admin.V1.NoticeRecord> notices_ = new pbc::RepeatedField<global::BelraTor.Contracts.Admin.V1.NoticeRecord>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::BelraTor.Contracts.Admin.V1.NoticeRecord> Notices {
      get { return notices_; }
    }

    /// <summary>Field number for the "sent_today" field.</summary>
    public const int SentTodayFieldNumber = 2;
    private int sentToday_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int SentToday {
      get { return sentToday_; }
      set {
        sentToday_ = value;
      }
    }

    /// <summary>Field number for the "daily_limit" field.</summary>
    public const int DailyLimitFieldNumber = 3;
    private int dailyLimit_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int DailyLimit {
      get { return dailyLimit_; }
      set {
        dailyLimit_ = value;
      }
    }

    /// <summary>Field number for the "push_ready" field.</summary>
    public const int PushReadyFieldNumber = 4;
    private bool pushReady_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool PushReady {
      get { return pushReady_; }
      set {
        pushReady_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as NoticeRecordList);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(NoticeRecordList other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // RepeatedField.Equals compares element by element in order using NoticeRecord.Equals, so
      // the same records in a different order are unequal.
      if(!notices_.Equals(other.notices_)) return false;
      if (SentToday != other.SentToday) return false;
      if (DailyLimit != other.DailyLimit) return false;
      if (PushReady != other.PushReady) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // The list is hashed whether or not it is empty, unlike the scalar fields below, which count
      // only when non-default.
      hash ^= notices_.GetHashCode();
      if (SentToday != 0) hash ^= SentToday.GetHashCode();
      if (DailyLimit != 0) hash ^= DailyLimit.GetHashCode();
      if (PushReady != false) hash ^= PushReady.GetHashCode();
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
      // Each record goes out as tag 10, a length, then that record's own bytes, and an empty list
      // writes nothing. The rows are written before SentToday, DailyLimit and PushReady.
      notices_.WriteTo(ref output, _repeated_notices_codec);
      if (SentToday != 0) {
        output.WriteRawTag(16);
        output.WriteInt32(SentToday);
      }
      if (DailyLimit != 0) {
        output.WriteRawTag(24);
        output.WriteInt32(DailyLimit);
      }
      if (PushReady != false) {
        output.WriteRawTag(32);
        output.WriteBool(PushReady);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      // Adds, for every record, its tag byte, its length prefix and its CalculateSize result,
      // mirroring what the codec writes.
      size += notices_.CalculateSize(_repeated_notices_codec);
      if (SentToday != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(SentToday);
      }
      if (DailyLimit != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(DailyLimit);
      }
      if (PushReady != false) {
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(NoticeRecordList other) {
      if (other == null) {
        return;
      }
      // Appends other's rows after the existing ones with no matching by Id. Merging a list of 2
      // into a list of 3 gives 5 rows, and the same record merged twice appears twice.
      notices_.Add(other.notices_);
      // The same default-skipping rule applies as in NoticeRecord: a SentToday of 0 or a PushReady
      // of false in other leaves this list's value unchanged.
      if (other.SentToday != 0) {
        SentToday = other.SentToday;
      }
      if (other.DailyLimit != 0) {
        DailyLimit = other.DailyLimit;
      }
      if (other.PushReady != false) {
        PushReady = other.PushReady;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // AddEntriesFrom reads one record per tag-10 entry and appends it, so rows keep their
            // wire order and add to any rows already present.
            notices_.AddEntriesFrom(ref input, _repeated_notices_codec);
            break;
          }
          case 16: {
            SentToday = input.ReadInt32();
            break;
          }
          case 24: {
            DailyLimit = input.ReadInt32();
            break;
          }
          case 32: {
            // As with every scalar field in this list, a repeated tag leaves the last value read.
            PushReady = input.ReadBool();
            break;
          }
        }
      }
    }

  }

}

#endregion Designer generated code
