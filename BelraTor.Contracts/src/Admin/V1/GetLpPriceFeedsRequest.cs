/*
 * Defines a protobuf request message with no declared fields; its only state is the set of unknown
 * fields kept from parsing. Reading and writing go through IBufferMessage:
 * MergeFrom(CodedInputStream) hands off to InternalMergeFrom, and WriteTo hands off to
 * InternalWriteTo. Both touch nothing but those unknown fields, so bytes from a newer schema
 * survive a parse-and-write round trip.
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
  /// Empty request for inspecting LP price distribution diagnostics.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class GetLpPriceFeedsRequest : pb::IMessage<GetLpPriceFeedsRequest>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory builds a fresh empty instance, which parsing then fills through
    /// the merge path.
    /// </summary>
    private static readonly pb::MessageParser<GetLpPriceFeedsRequest> _parser = new pb::MessageParser<GetLpPriceFeedsRequest>(() => new GetLpPriceFeedsRequest());
    /// <summary>
    /// Null until an unrecognized field is parsed or merged in; a null set counts as empty for
    /// size, hashing and writing.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<GetLpPriceFeedsRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 8 picks this message out of the OperationsReflection file descriptor's message
      // types, so it relies on where this message sits in that list.
      get { return global::BelraTor.Contracts.Admin.V1.OperationsReflection.Descriptor.MessageTypes[8]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public GetLpPriceFeedsRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public GetLpPriceFeedsRequest(GetLpPriceFeedsRequest other) : this() {
      // UnknownFieldSet.Clone copies the set, so later merges into the copy leave the source's
      // unknown fields unchanged.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public GetLpPriceFeedsRequest Clone() {
      return new GetLpPriceFeedsRequest(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as GetLpPriceFeedsRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(GetLpPriceFeedsRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // With no declared fields, two instances are equal only when their unknown field sets are
      // equal; two instances with no unknown fields compare equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starting at 1 means every instance without unknown fields hashes to 1, which agrees with
      // Equals treating all such instances as equal.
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
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // An instance with no unknown fields serializes to zero bytes.
      int size = 0;
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(GetLpPriceFeedsRequest other) {
      // A null argument is ignored rather than rejected.
      if (other == null) {
        return;
      }
      // Unknown fields from the other message are added to this instance's set, which is created
      // if it was null.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at end of input, which ends the loop.
      while ((tag = input.ReadTag()) != 0)
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      } else {
        // No field is known to this message, so each one is kept as an unknown field instead of
        // being skipped.
        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
      }
    }
  }

  #endregion

}

#endregion Designer generated code
