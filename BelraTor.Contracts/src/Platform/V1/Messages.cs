/*
 * Defines two protobuf message types for the Platform V1 contract: BackupReport, which holds
 * thirteen scalar, string, repeated and nested-message fields, and ListGatewayBrokersRequest,
 * which declares no fields. Each type is parsed through a static MessageParser that creates an
 * empty instance and fills it through InternalMergeFrom; output goes through InternalWriteTo, and
 * CalculateSize must count exactly the bytes that InternalWriteTo writes. Fields at their default
 * value (empty string, zero, null message, empty list) are skipped when writing, sizing, hashing
 * and merging, so on the wire a default value and an absent field look the same. Tags the parser
 * does not recognise are kept in _unknownFields and written back out, so they survive a parse and
 * write.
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
  /// DebuggerDisplay shows the JSON diagnostic text from ToString in the debugger. The class
  /// implements IMessage for the stream API and IBufferMessage for the span-based read and write
  /// paths below.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class BackupReport : pb::IMessage<BackupReport>
      , pb::IBufferMessage
  {
    /// <summary>
    /// One parser is shared by all callers, and its factory lambda supplies the empty BackupReport
    /// that parsing fills.
    /// </summary>
    private static readonly pb::MessageParser<BackupReport> _parser = new pb::MessageParser<BackupReport>(() => new BackupReport());
    /// <summary>
    /// This stays null until InternalMergeFrom meets a tag it does not handle. Every member that
    /// uses it either checks for null or passes it to an UnknownFieldSet static helper that takes
    /// the possibly-null set.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<BackupReport> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // The descriptor is looked up by position 107 in the message list of the PlatformReflection
      // file descriptor, so that position must match this message's place in the list.
      get { return global::BelraTor.Contracts.Platform.V1.PlatformReflection.Descriptor.MessageTypes[107]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public BackupReport() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public BackupReport(BackupReport other) : this() {
      folder_ = other.folder_;
      problem_ = other.problem_;
      lastDay_ = other.lastDay_;
      lastOkUs_ = other.lastOkUs_;
      ageSeconds_ = other.ageSeconds_;
      archives_ = other.archives_.Clone();
      companies_ = other.companies_.Clone();
      lastFailure_ = other.lastFailure_ != null ? other.lastFailure_.Clone() : null;
      standby_ = other.standby_ != null ? other.standby_.Clone() : null;
      staleHours_ = other.staleHours_;
      offsite_ = other.offsite_ != null ? other.offsite_.Clone() : null;
      lastKind_ = other.lastKind_;
      lastFullDay_ = other.lastFullDay_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public BackupReport Clone() {
      return new BackupReport(this);
    }

    /// <summary>Field number for the "folder" field.</summary>
    public const int FolderFieldNumber = 1;
    /// <summary>
    /// Every string field starts empty rather than null, and the setter rejects null through
    /// CheckNotNull. This lets GetHashCode, InternalWriteTo and MergeFrom read .Length without a
    /// null check.
    /// </summary>
    private string folder_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Folder {
      get { return folder_; }
      set {
        folder_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "problem" field.</summary>
    public const int ProblemFieldNumber = 2;
    private string problem_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Problem {
      get { return problem_; }
      set {
        problem_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "last_day" field.</summary>
    public const int LastDayFieldNumber = 3;
    private string lastDay_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string LastDay {
      get { return lastDay_; }
      set {
        lastDay_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "last_ok_us" field.</summary>
    public const int LastOkUsFieldNumber = 4;
    /// <summary>
    /// This is written as a varint. A negative value is sign-extended to 64 bits and costs ten
    /// bytes on the wire.
    /// </summary>
    private long lastOkUs_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long LastOkUs {
      get { return lastOkUs_; }
      set {
        lastOkUs_ = value;
      }
    }

    /// <summary>Field number for the "age_seconds" field.</summary>
    public const int AgeSecondsFieldNumber = 5;
    private long ageSeconds_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long AgeSeconds {
      get { return ageSeconds_; }
      set {
        ageSeconds_ = value;
      }
    }

    /// <summary>Field number for the "archives" field.</summary>
    public const int ArchivesFieldNumber = 6;
    /// <summary>
    /// Tag 50 is field 6 with wire type 2 (6 &lt;&lt; 3 | 2), and each string in the list is
    /// written as its own tag, length and bytes.
    /// </summary>
    private static readonly pb::FieldCodec<string> _repeated_archives_codec
        = pb::FieldCodec.ForString(50);
    /// <summary>
    /// The list object is readonly and never replaced. Callers change it through the getter, and
    /// MergeFrom and parsing append to it.
    /// </summary>
    private readonly pbc::RepeatedField<string> archives_ = new pbc::RepeatedField<string>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<string> Archives {
      get { return archives_; }
    }

    /// <summary>Field number for the "companies" field.</summary>
    public const int CompaniesFieldNumber = 7;
    /// <summary>
    /// Tag 58 is 7 &lt;&lt; 3 | 2. Each entry is a length-prefixed BackupCompany read with that
    /// type's parser.
    /// </summary>
    private static readonly pb::FieldCodec<global::BelraTor.Contracts.Platform.V1.BackupCompany> _repeated_companies_codec
        = pb::FieldCodec.ForMessage(58, global::BelraTor.Contracts.Platform.V1.BackupCompany.Parser);
    private readonly pbc::RepeatedField<global::BelraTor.Contracts.Platform.V1.BackupCompany> companies_ = new pbc::RepeatedField<global::BelraTor.Contracts.Platform.V1.BackupCompany>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::BelraTor.Contracts.Platform.V1.BackupCompany> Companies {
      get { return companies_; }
    }

    /// <summary>Field number for the "last_failure" field.</summary>
    public const int LastFailureFieldNumber = 8;
    /// <summary>
    /// Nested message fields default to null, meaning absent. Unlike the string setters, this
    /// setter accepts null, which clears the field.
    /// </summary>
    private global::BelraTor.Contracts.Platform.V1.Alert lastFailure_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::BelraTor.Contracts.Platform.V1.Alert LastFailure {
      get { return lastFailure_; }
      set {
        lastFailure_ = value;
      }
    }

    /// <summary>Field number for the "standby" field.</summary>
    public const int StandbyFieldNumber = 9;
    private global::BelraTor.Contracts.Platform.V1.HotStandbyState standby_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::BelraTor.Contracts.Platform.V1.HotStandbyState Standby {
      get { return standby_; }
      set {
        standby_ = value;
      }
    }

    /// <summary>Field number for the "stale_hours" field.</summary>
    public const int StaleHoursFieldNumber = 10;
    /// <summary>
    /// Like the int64 fields, a negative int32 is written sign-extended and takes ten bytes.
    /// </summary>
    private int staleHours_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int StaleHours {
      get { return staleHours_; }
      set {
        staleHours_ = value;
      }
    }

    /// <summary>Field number for the "offsite" field.</summary>
    public const int OffsiteFieldNumber = 11;
    private global::BelraTor.Contracts.Platform.V1.OffsiteBackup offsite_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::BelraTor.Contracts.Platform.V1.OffsiteBackup Offsite {
      get { return offsite_; }
      set {
        offsite_ = value;
      }
    }

    /// <summary>Field number for the "last_kind" field.</summary>
    public const int LastKindFieldNumber = 12;
    private string lastKind_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string LastKind {
      get { return lastKind_; }
      set {
        lastKind_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "last_full_day" field.</summary>
    public const int LastFullDayFieldNumber = 13;
    private string lastFullDay_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string LastFullDay {
      get { return lastFullDay_; }
      set {
        lastFullDay_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // A null argument, or an object of another type, becomes null through the as cast, and the
      // typed overload reports that as unequal.
      return Equals(other as BackupReport);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(BackupReport other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Fields are compared in field-number order and the first difference returns false.
      if (Folder != other.Folder) return false;
      if (Problem != other.Problem) return false;
      if (LastDay != other.LastDay) return false;
      if (LastOkUs != other.LastOkUs) return false;
      if (AgeSeconds != other.AgeSeconds) return false;
      // RepeatedField.Equals compares element by element in order, so the same items in a
      // different order are unequal.
      if(!archives_.Equals(other.archives_)) return false;
      if(!companies_.Equals(other.companies_)) return false;
      // object.Equals treats two nulls as equal and a null against a set message as unequal, so an
      // absent field differs from one set to an empty message.
      if (!object.Equals(LastFailure, other.LastFailure)) return false;
      if (!object.Equals(Standby, other.Standby)) return false;
      if (StaleHours != other.StaleHours) return false;
      if (!object.Equals(Offsite, other.Offsite)) return false;
      if (LastKind != other.LastKind) return false;
      if (LastFullDay != other.LastFullDay) return false;
      // Unknown fields are compared last, so two reports that differ only in unrecognised data are
      // unequal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starting from 1, each non-default field XORs its hash in. Equal messages therefore get
      // equal hashes, because the same fields are skipped on both sides.
      int hash = 1;
      if (Folder.Length != 0) hash ^= Folder.GetHashCode();
      if (Problem.Length != 0) hash ^= Problem.GetHashCode();
      if (LastDay.Length != 0) hash ^= LastDay.GetHashCode();
      if (LastOkUs != 0L) hash ^= LastOkUs.GetHashCode();
      if (AgeSeconds != 0L) hash ^= AgeSeconds.GetHashCode();
      hash ^= archives_.GetHashCode();
      hash ^= companies_.GetHashCode();
      if (lastFailure_ != null) hash ^= LastFailure.GetHashCode();
      if (standby_ != null) hash ^= Standby.GetHashCode();
      if (StaleHours != 0) hash ^= StaleHours.GetHashCode();
      if (offsite_ != null) hash ^= Offsite.GetHashCode();
      if (LastKind.Length != 0) hash ^= LastKind.GetHashCode();
      if (LastFullDay.Length != 0) hash ^= LastFullDay.GetHashCode();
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
      // WriteRawMessage passes control to InternalWriteTo through the IBufferMessage interface.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in ascending field-number order, each as a one-byte tag followed by its
      // value. Tag 10 is field 1 with wire type 2, and an empty string is left out entirely.
      if (Folder.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Folder);
      }
      if (Problem.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(Problem);
      }
      if (LastDay.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(LastDay);
      }
      // Tag 32 is 4 << 3 | 0, a varint. For example, LastOkUs = 300 is written as the bytes 32,
      // 0xAC, 0x02.
      if (LastOkUs != 0L) {
        output.WriteRawTag(32);
        output.WriteInt64(LastOkUs);
      }
      if (AgeSeconds != 0L) {
        output.WriteRawTag(40);
        output.WriteInt64(AgeSeconds);
      }
      // Each list writes itself using its codec's tag, and an empty list writes nothing.
      archives_.WriteTo(ref output, _repeated_archives_codec);
      companies_.WriteTo(ref output, _repeated_companies_codec);
      // Tag 66 is 8 << 3 | 2. A set nested message is written with a length prefix even if all its
      // own fields are default, so an empty Alert still costs two bytes: the tag and a length of
      // 0.
      if (lastFailure_ != null) {
        output.WriteRawTag(66);
        output.WriteMessage(LastFailure);
      }
      if (standby_ != null) {
        output.WriteRawTag(74);
        output.WriteMessage(Standby);
      }
      // Tag 80 is 10 << 3 | 0, so StaleHours travels as a plain varint.
      if (StaleHours != 0) {
        output.WriteRawTag(80);
        output.WriteInt32(StaleHours);
      }
      if (offsite_ != null) {
        output.WriteRawTag(90);
        output.WriteMessage(Offsite);
      }
      if (LastKind.Length != 0) {
        // Tag 98 is 12 << 3 | 2, and tag 106 below is 13 << 3 | 2. Both still fit in one tag byte
        // because they are below 128.
        output.WriteRawTag(98);
        output.WriteString(LastKind);
      }
      if (LastFullDay.Length != 0) {
        output.WriteRawTag(106);
        output.WriteString(LastFullDay);
      }
      // Unknown fields are appended after all known fields, whatever their position in the input
      // they came from.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Every tag here is below 128 and so fits in one byte, which is the constant 1 added per
      // field. ComputeStringSize includes the length prefix, so Folder = "abc" adds 1 + 1 + 3 = 5.
      int size = 0;
      if (Folder.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Folder);
      }
      if (Problem.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Problem);
      }
      if (LastDay.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(LastDay);
      }
      // A negative LastOkUs costs ten varint bytes, so this adds 11 for it.
      if (LastOkUs != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(LastOkUs);
      }
      if (AgeSeconds != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(AgeSeconds);
      }
      // The list's size includes one tag byte for every entry, matching the per-entry tags that
      // InternalWriteTo writes.
      size += archives_.CalculateSize(_repeated_archives_codec);
      size += companies_.CalculateSize(_repeated_companies_codec);
      // ComputeMessageSize asks the nested message for its own size and adds the length prefix.
      if (lastFailure_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(LastFailure);
      }
      if (standby_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Standby);
      }
      if (StaleHours != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(StaleHours);
      }
      if (offsite_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Offsite);
      }
      if (LastKind.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(LastKind);
      }
      if (LastFullDay.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(LastFullDay);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(BackupReport other) {
      if (other == null) {
        return;
      }
      if (other.Folder.Length != 0) {
        Folder = other.Folder;
      }
      if (other.Problem.Length != 0) {
        Problem = other.Problem;
      }
      if (other.LastDay.Length != 0) {
        LastDay = other.LastDay;
      }
      if (other.LastOkUs != 0L) {
        LastOkUs = other.LastOkUs;
      }
      if (other.AgeSeconds != 0L) {
        AgeSeconds = other.AgeSeconds;
      }
      // Lists are appended, not replaced, so merging the same report twice duplicates its archive
      // names and companies.
      archives_.Add(other.archives_);
      companies_.Add(other.companies_);
      if (other.lastFailure_ != null) {
        // A missing target message is created first so the incoming fields have somewhere to go.
        // The nested messages are then merged field by field rather than swapped for other's
        // instance.
        if (lastFailure_ == null) {
          LastFailure = new global::BelraTor.Contracts.Platform.V1.Alert();
        }
        LastFailure.MergeFrom(other.LastFailure);
      }
      if (other.standby_ != null) {
        if (standby_ == null) {
          Standby = new global::BelraTor.Contracts.Platform.V1.HotStandbyState();
        }
        Standby.MergeFrom(other.Standby);
      }
      if (other.StaleHours != 0) {
        StaleHours = other.StaleHours;
      }
      if (other.offsite_ != null) {
        if (offsite_ == null) {
          Offsite = new global::BelraTor.Contracts.Platform.V1.OffsiteBackup();
        }
        Offsite.MergeFrom(other.Offsite);
      }
      if (other.LastKind.Length != 0) {
        LastKind = other.LastKind;
      }
      if (other.LastFullDay.Length != 0) {
        LastFullDay = other.LastFullDay;
      }
      // Unknown fields from both sides are combined into this message's set.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage sends each tag into InternalMergeFrom. Values already present are merged
      // into, not reset.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of input, which ends the loop. Each tag carries the field
      // number in its upper bits and the wire type in its low three bits.
      while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 closes a group, and returning here leaves the rest of the input to whoever
        // opened that group.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Any tag not listed is kept as an unknown field and re-emitted by InternalWriteTo.
            // This includes a known field number arriving with an unexpected wire type.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // If a singular field appears more than once, each read replaces the earlier value, so
            // the last one on the wire wins.
            Folder = input.ReadString();
            break;
          }
          case 18: {
            Problem = input.ReadString();
            break;
          }
          case 26: {
            LastDay = input.ReadString();
            break;
          }
          case 32: {
            LastOkUs = input.ReadInt64();
            break;
          }
          case 40: {
            AgeSeconds = input.ReadInt64();
            break;
          }
          case 50: {
            // AddEntriesFrom appends what it reads, so entries from separate occurrences of the
            // tag accumulate in arrival order.
            archives_.AddEntriesFrom(ref input, _repeated_archives_codec);
            break;
          }
          case 58: {
            companies_.AddEntriesFrom(ref input, _repeated_companies_codec);
            break;
          }
          case 66: {
            // An existing nested message is reused, so a second occurrence of tag 66 merges into
            // the first instead of replacing it.
            if (lastFailure_ == null) {
              LastFailure = new global::BelraTor.Contracts.Platform.V1.Alert();
            }
            input.ReadMessage(LastFailure);
            break;
          }
          case 74: {
            if (standby_ == null) {
              Standby = new global::BelraTor.Contracts.Platform.V1.HotStandbyState();
            }
            input.ReadMessage(Standby);
            break;
          }
          case 80: {
            // ReadInt32 reads a varint and keeps its low 32 bits, which restores negative values
            // written sign-extended.
            StaleHours = input.ReadInt32();
            break;
          }
          case 90: {
            if (offsite_ == null) {
              Offsite = new global::BelraTor.Contracts.Platform.V1.OffsiteBackup();
            }
            input.ReadMessage(Offsite);
            break;
          }
          case 98: {
            LastKind = input.ReadString();
            break;
          }
          case 106: {
            LastFullDay = input.ReadString();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// This message declares no fields, so its only state is the unknown-field set. An instance with
  /// no unrecognised data writes zero bytes, and all such instances are equal.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class ListGatewayBrokersRequest : pb::IMessage<ListGatewayBrokersRequest>
      , pb::IBufferMessage
  {
    private static readonly pb::MessageParser<ListGatewayBrokersRequest> _parser = new pb::MessageParser<ListGatewayBrokersRequest>(() => new ListGatewayBrokersRequest());
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<ListGatewayBrokersRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Position 108 in the same descriptor list must match this message's place in that list.
      get { return global::BelraTor.Contracts.Platform.V1.PlatformReflection.Descriptor.MessageTypes[108]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ListGatewayBrokersRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ListGatewayBrokersRequest(ListGatewayBrokersRequest other) : this() {
      // Only unrecognised data needs copying, because this type has no other state.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ListGatewayBrokersRequest Clone() {
      return new ListGatewayBrokersRequest(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as ListGatewayBrokersRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ListGatewayBrokersRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Equality depends solely on the unknown fields, so two instances built with no input are
      // equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // An instance with no unknown fields always hashes to 1.
      int hash = 1;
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
      // Only unknown fields are written here, and nothing at all when the set is null.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // The size is 0 unless unknown fields were parsed, which matches what InternalWriteTo
      // writes.
      int size = 0;
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ListGatewayBrokersRequest other) {
      if (other == null) {
        return;
      }
      // Merging only combines unknown fields, and a null argument is ignored.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // Reading stops at the end of input or at an end-group tag, just as in BackupReport.
      while ((tag = input.ReadTag()) != 0) {
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        // With no declared fields, the switch has only its default branch, so every tag read here
        // lands in the unknown-field set.
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
