/*
 * Defines two protobuf request messages that the Google.Protobuf runtime can serialize, parse,
 * clone, merge and compare through the interfaces each class implements. Each class keeps its
 * values in private backing fields and exposes them through properties whose string setters reject
 * null. Serialization runs from WriteTo into InternalWriteTo, which writes only fields that differ
 * from their defaults; CalculateSize must predict exactly the same bytes. Parsing runs from
 * MergeFrom(CodedInputStream) into InternalMergeFrom, which dispatches on wire tags and keeps
 * unrecognized input in an unknown-field set so it survives a round trip.
 */
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

namespace BelraTor.Contracts.Platform.V1;

/// <summary>
/// Request message with nine fields; DebuggerDisplay shows the JSON diagnostic text from ToString
/// in the debugger.
/// </summary>
[DebuggerDisplay("{ToString(),nq}")]
public sealed class ProvisionRequest : IMessage<ProvisionRequest>, IEquatable<ProvisionRequest>, IDeepCloneable<ProvisionRequest>, IBufferMessage
{
    /// <summary>
    /// Each wire tag used below is the field number shifted left three bits plus the wire type. For
    /// example, CompanyId is 1&lt;&lt;3|0 = 8 and Mode is 2&lt;&lt;3|2 = 18.
    /// </summary>
    public const int CompanyIdFieldNumber = 1;
    public const int ModeFieldNumber = 2;
    public const int ReasonFieldNumber = 3;
    public const int DryRunFieldNumber = 4;
    public const int LiquidityFieldNumber = 5;
    public const int HostFieldNumber = 6;
    public const int HostAddressFieldNumber = 7;
    public const int HostSpkiFieldNumber = 8;
    public const int GatewayVerifierFieldNumber = 9;

    /// <summary>
    /// The factory lambda gives each parse a fresh empty instance to merge into.
    /// </summary>
    private static readonly MessageParser<ProvisionRequest> _parser = new MessageParser<ProvisionRequest>(() => new ProvisionRequest());
    /// <summary>
    /// Codec bound to tag 66 (field 8, length-delimited wire type 2); writing, sizing and parsing
    /// all share it, so every HostSpki element is framed the same way.
    /// </summary>
    private static readonly FieldCodec<string> _repeated_hostSpki_codec = FieldCodec.ForString(66u);

    /// <summary>
    /// Stays null until input contains a tag this class does not recognize; it is written back out
    /// after the known fields.
    /// </summary>
    private UnknownFieldSet? _unknownFields;
    private int companyId_;
    /// <summary>
    /// String fields start as empty rather than null, so the Length checks below need no null
    /// guard, and the setters keep that invariant.
    /// </summary>
    private string mode_ = "";
    private string reason_ = "";
    private bool dryRun_;
    private string liquidity_ = "";
    private string host_ = "";
    private string hostAddress_ = "";
    /// <summary>
    /// Readonly, so callers change the list through HostSpki instead of replacing it, and merge and
    /// parse append to it.
    /// </summary>
    private readonly RepeatedField<string> hostSpki_ = new RepeatedField<string>();
    private string gatewayVerifier_ = "";

    public ProvisionRequest()
    {
    }

    /// <summary>
    /// Copy constructor behind Clone. Scalars and immutable strings are copied by assignment, but
    /// the repeated field and unknown fields are cloned so that changing the copy's list leaves the
    /// source untouched.
    /// </summary>
    public ProvisionRequest(ProvisionRequest other) : this()
    {
        companyId_ = other.companyId_;
        mode_ = other.mode_;
        reason_ = other.reason_;
        dryRun_ = other.dryRun_;
        liquidity_ = other.liquidity_;
        host_ = other.host_;
        hostAddress_ = other.hostAddress_;
        hostSpki_ = other.hostSpki_.Clone();
        gatewayVerifier_ = other.gatewayVerifier_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public static MessageParser<ProvisionRequest> Parser => _parser;

    /// <summary>
    /// Looks the descriptor up by position in PlatformReflection's message list, so the index must
    /// match that list's ordering.
    /// </summary>
    public static MessageDescriptor Descriptor => PlatformReflection.Descriptor.MessageTypes[25];

    MessageDescriptor IMessage.Descriptor => Descriptor;

    public int CompanyId
    {
        get => companyId_;
        set => companyId_ = value;
    }

    public string Mode
    {
        get => mode_;
        // CheckNotNull throws ArgumentNullException on null; to clear the field, assign an empty
        // string instead.
        set => mode_ = ProtoPreconditions.CheckNotNull(value, nameof(value));
    }

    public string Reason
    {
        get => reason_;
        set => reason_ = ProtoPreconditions.CheckNotNull(value, nameof(value));
    }

    public bool DryRun
    {
        get => dryRun_;
        set => dryRun_ = value;
    }

    public string Liquidity
    {
        get => liquidity_;
        set => liquidity_ = ProtoPreconditions.CheckNotNull(value, nameof(value));
    }

    public string Host
    {
        get => host_;
        set => host_ = ProtoPreconditions.CheckNotNull(value, nameof(value));
    }

    public string HostAddress
    {
        get => hostAddress_;
        set => hostAddress_ = ProtoPreconditions.CheckNotNull(value, nameof(value));
    }

    /// <summary>
    /// Has no setter: an empty list means the field is absent, and elements are added or cleared on
    /// the returned collection.
    /// </summary>
    public RepeatedField<string> HostSpki => hostSpki_;

    public string GatewayVerifier
    {
        get => gatewayVerifier_;
        set => gatewayVerifier_ = ProtoPreconditions.CheckNotNull(value, nameof(value));
    }

    public ProvisionRequest Clone() => new ProvisionRequest(this);

    public override bool Equals(object? other) => Equals(other as ProvisionRequest);

    /// <summary>
    /// Compares every field, the repeated list element by element, and the unknown fields. Two
    /// messages that differ only in unrecognized data therefore are not equal.
    /// </summary>
    public bool Equals(ProvisionRequest? other)
    {
        if (other is null)
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        return CompanyId == other.CompanyId
            && Mode == other.Mode
            && Reason == other.Reason
            && DryRun == other.DryRun
            && Liquidity == other.Liquidity
            && Host == other.Host
            && HostAddress == other.HostAddress
            && hostSpki_.Equals(other.hostSpki_)
            && GatewayVerifier == other.GatewayVerifier
            && Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Starts from 1 and XORs in the hash of each singular field that differs from its default,
    /// plus the list and any unknown fields. Equal messages get equal hashes because Equals
    /// compares the same values.
    /// </summary>
    public override int GetHashCode()
    {
        int hash = 1;
        if (CompanyId != 0) hash ^= CompanyId.GetHashCode();
        if (Mode.Length != 0) hash ^= Mode.GetHashCode();
        if (Reason.Length != 0) hash ^= Reason.GetHashCode();
        if (DryRun) hash ^= DryRun.GetHashCode();
        if (Liquidity.Length != 0) hash ^= Liquidity.GetHashCode();
        if (Host.Length != 0) hash ^= Host.GetHashCode();
        if (HostAddress.Length != 0) hash ^= HostAddress.GetHashCode();
        hash ^= hostSpki_.GetHashCode();
        if (GatewayVerifier.Length != 0) hash ^= GatewayVerifier.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    /// <summary>
    /// WriteRawMessage calls back into InternalWriteTo below.
    /// </summary>
    public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

    /// <summary>
    /// Scalars equal to their default (0, empty string, false) are omitted entirely, and a reader
    /// restores the default when a field is absent. Each written field is its one-byte tag followed
    /// by the value.
    /// </summary>
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (CompanyId != 0)
        {
            output.WriteRawTag(8);
            output.WriteInt32(CompanyId);
        }
        if (Mode.Length != 0)
        {
            output.WriteRawTag(18);
            output.WriteString(Mode);
        }
        if (Reason.Length != 0)
        {
            output.WriteRawTag(26);
            output.WriteString(Reason);
        }
        if (DryRun)
        {
            output.WriteRawTag(32);
            output.WriteBool(DryRun);
        }
        if (Liquidity.Length != 0)
        {
            output.WriteRawTag(42);
            output.WriteString(Liquidity);
        }
        if (Host.Length != 0)
        {
            output.WriteRawTag(50);
            output.WriteString(Host);
        }
        if (HostAddress.Length != 0)
        {
            output.WriteRawTag(58);
            output.WriteString(HostAddress);
        }
        // Needs no guard: an empty list writes nothing, and a non-empty one writes one tag-66
        // record per element.
        hostSpki_.WriteTo(ref output, _repeated_hostSpki_codec);
        if (GatewayVerifier.Length != 0)
        {
            output.WriteRawTag(74);
            output.WriteString(GatewayVerifier);
        }
        // Written last, so data from fields this class does not know survives a parse and
        // serialize round trip.
        _unknownFields?.WriteTo(ref output);
    }

    /// <summary>
    /// Must mirror InternalWriteTo field for field. Each leading 1 counts the tag byte, which is
    /// enough because every tag here is below 128.
    /// </summary>
    public int CalculateSize()
    {
        int size = 0;
        if (CompanyId != 0) size += 1 + CodedOutputStream.ComputeInt32Size(CompanyId);
        if (Mode.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Mode);
        if (Reason.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Reason);
        // A true bool costs exactly two bytes: tag 32 plus one varint byte holding 1.
        if (DryRun) size += 2;
        if (Liquidity.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Liquidity);
        if (Host.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Host);
        if (HostAddress.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(HostAddress);
        size += hostSpki_.CalculateSize(_repeated_hostSpki_codec);
        if (GatewayVerifier.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(GatewayVerifier);
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    /// <summary>
    /// Non-default values from other overwrite this message's values, default ones leave them
    /// untouched, and HostSpki elements are appended. For example, merging Mode "x" with an empty
    /// Reason into Mode "a", Reason "b" gives Mode "x", Reason "b". A null other is ignored.
    /// </summary>
    public void MergeFrom(ProvisionRequest other)
    {
        if (other == null)
        {
            return;
        }
        if (other.CompanyId != 0) CompanyId = other.CompanyId;
        if (other.Mode.Length != 0) Mode = other.Mode;
        if (other.Reason.Length != 0) Reason = other.Reason;
        if (other.DryRun) DryRun = other.DryRun;
        if (other.Liquidity.Length != 0) Liquidity = other.Liquidity;
        if (other.Host.Length != 0) Host = other.Host;
        if (other.HostAddress.Length != 0) HostAddress = other.HostAddress;
        hostSpki_.Add(other.hostSpki_);
        if (other.GatewayVerifier.Length != 0) GatewayVerifier = other.GatewayVerifier;
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

    /// <summary>
    /// Reads until ReadTag returns 0 at the end of input. A later occurrence of a singular field
    /// overwrites the earlier one.
    /// </summary>
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            // Wire type 4 ends a group; the loop returns there and leaves the end tag for the
            // enclosing reader to check.
            if ((tag & 7) == 4)
            {
                return;
            }
            switch (tag)
            {
                case 8:
                    CompanyId = input.ReadInt32();
                    break;
                case 18:
                    Mode = input.ReadString();
                    break;
                case 26:
                    Reason = input.ReadString();
                    break;
                case 32:
                    DryRun = input.ReadBool();
                    break;
                case 42:
                    Liquidity = input.ReadString();
                    break;
                case 50:
                    Host = input.ReadString();
                    break;
                case 58:
                    HostAddress = input.ReadString();
                    break;
                // Each tag-66 record adds one string, so repeated occurrences accumulate instead
                // of overwriting.
                case 66:
                    hostSpki_.AddEntriesFrom(ref input, _repeated_hostSpki_codec);
                    break;
                case 74:
                    GatewayVerifier = input.ReadString();
                    break;
                // The switch matches the full tag, so a known field number that arrives with an
                // unexpected wire type also lands here and is kept rather than dropped.
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }
}

/// <summary>
/// Request message with three fields that follows the same write, size, merge and parse rules as
/// ProvisionRequest.
/// </summary>
[DebuggerDisplay("{ToString(),nq}")]
public sealed class EnvironmentRequest : IMessage<EnvironmentRequest>, IEquatable<EnvironmentRequest>, IDeepCloneable<EnvironmentRequest>, IBufferMessage
{
    /// <summary>
    /// These numbers produce tags that differ from ProvisionRequest's: Reason is field 2, so tag
    /// 18, and DryRun is field 3, so tag 3&lt;&lt;3|0 = 24.
    /// </summary>
    public const int CompanyIdFieldNumber = 1;
    public const int ReasonFieldNumber = 2;
    public const int DryRunFieldNumber = 3;

    private static readonly MessageParser<EnvironmentRequest> _parser = new MessageParser<EnvironmentRequest>(() => new EnvironmentRequest());

    private UnknownFieldSet? _unknownFields;
    private int companyId_;
    private string reason_ = "";
    private bool dryRun_;

    public EnvironmentRequest()
    {
    }

    /// <summary>
    /// Only the unknown fields need a separate clone; the scalar and string fields are safely
    /// shared by assignment.
    /// </summary>
    public EnvironmentRequest(EnvironmentRequest other) : this()
    {
        companyId_ = other.companyId_;
        reason_ = other.reason_;
        dryRun_ = other.dryRun_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public static MessageParser<EnvironmentRequest> Parser => _parser;

    /// <summary>
    /// Positional lookup in PlatformReflection's message list, which must stay in step with that
    /// list.
    /// </summary>
    public static MessageDescriptor Descriptor => PlatformReflection.Descriptor.MessageTypes[26];

    MessageDescriptor IMessage.Descriptor => Descriptor;

    public int CompanyId
    {
        get => companyId_;
        set => companyId_ = value;
    }

    public string Reason
    {
        get => reason_;
        set => reason_ = ProtoPreconditions.CheckNotNull(value, nameof(value));
    }

    public bool DryRun
    {
        get => dryRun_;
        set => dryRun_ = value;
    }

    public EnvironmentRequest Clone() => new EnvironmentRequest(this);

    public override bool Equals(object? other) => Equals(other as EnvironmentRequest);

    public bool Equals(EnvironmentRequest? other)
    {
        if (other is null)
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        // Unknown fields take part in equality as well as the three known fields.
        return CompanyId == other.CompanyId
            && Reason == other.Reason
            && DryRun == other.DryRun
            && Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
        int hash = 1;
        if (CompanyId != 0) hash ^= CompanyId.GetHashCode();
        if (Reason.Length != 0) hash ^= Reason.GetHashCode();
        if (DryRun) hash ^= DryRun.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

    /// <summary>
    /// Fields at their default value are skipped, and unknown fields follow the known ones.
    /// </summary>
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (CompanyId != 0)
        {
            output.WriteRawTag(8);
            output.WriteInt32(CompanyId);
        }
        if (Reason.Length != 0)
        {
            output.WriteRawTag(18);
            output.WriteString(Reason);
        }
        if (DryRun)
        {
            output.WriteRawTag(24);
            output.WriteBool(DryRun);
        }
        _unknownFields?.WriteTo(ref output);
    }

    public int CalculateSize()
    {
        int size = 0;
        if (CompanyId != 0) size += 1 + CodedOutputStream.ComputeInt32Size(CompanyId);
        if (Reason.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Reason);
        // Tag 24 plus one byte for true.
        if (DryRun) size += 2;
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    /// <summary>
    /// Non-default values from other win and defaults are ignored; for example, a DryRun of false
    /// in other never clears a true DryRun here.
    /// </summary>
    public void MergeFrom(EnvironmentRequest other)
    {
        if (other == null)
        {
            return;
        }
        if (other.CompanyId != 0) CompanyId = other.CompanyId;
        if (other.Reason.Length != 0) Reason = other.Reason;
        if (other.DryRun) DryRun = other.DryRun;
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

    /// <summary>
    /// Tags other than 8, 18 and 24 go to the unknown-field set, and a later value for a field
    /// replaces an earlier one.
    /// </summary>
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            // An end-group tag stops parsing and leaves the rest of the input to the caller.
            if ((tag & 7) == 4)
            {
                return;
            }
            switch (tag)
            {
                case 8:
                    CompanyId = input.ReadInt32();
                    break;
                case 18:
                    Reason = input.ReadString();
                    break;
                case 24:
                    DryRun = input.ReadBool();
                    break;
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }
}
