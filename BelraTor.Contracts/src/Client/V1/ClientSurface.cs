using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace BelraTor.Contracts.Client.V1;

[DebuggerDisplay("{ToString(),nq}")]
public sealed class TradingEligibility : IMessage<TradingEligibility>, IMessage, System.IEquatable<TradingEligibility>, IDeepCloneable<TradingEligibility>, IBufferMessage
{
    private static readonly MessageParser<TradingEligibility> _parser = new MessageParser<TradingEligibility>(() => new TradingEligibility());

    private UnknownFieldSet _unknownFields;

    public const int StateFieldNumber = 1;
    public const int CountryFieldNumber = 2;
    public const int PolicyVersionFieldNumber = 3;
    public const int ValidUntilMsFieldNumber = 4;
    public const int LocationNeededFieldNumber = 5;
    public const int ReasonFieldNumber = 6;

    private string state_ = "";
    private string country_ = "";
    private long policyVersion_;
    private long validUntilMs_;
    private bool locationNeeded_;
    private string reason_ = "";

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageParser<TradingEligibility> Parser => _parser;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor => ClientReflection.Descriptor.MessageTypes[13];

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor => Descriptor;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public TradingEligibility()
    {
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public TradingEligibility(TradingEligibility other) : this()
    {
        state_ = other.state_;
        country_ = other.country_;
        policyVersion_ = other.policyVersion_;
        validUntilMs_ = other.validUntilMs_;
        locationNeeded_ = other.locationNeeded_;
        reason_ = other.reason_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public TradingEligibility Clone() => new TradingEligibility(this);

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string State
    {
        get => state_;
        set => state_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string Country
    {
        get => country_;
        set => country_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public long PolicyVersion
    {
        get => policyVersion_;
        set => policyVersion_ = value;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public long ValidUntilMs
    {
        get => validUntilMs_;
        set => validUntilMs_ = value;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool LocationNeeded
    {
        get => locationNeeded_;
        set => locationNeeded_ = value;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string Reason
    {
        get => reason_;
        set => reason_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override bool Equals(object other) => Equals(other as TradingEligibility);

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool Equals(TradingEligibility other)
    {
        if (other == null) return false;
        if (ReferenceEquals(other, this)) return true;
        if (State != other.State) return false;
        if (Country != other.Country) return false;
        if (PolicyVersion != other.PolicyVersion) return false;
        if (ValidUntilMs != other.ValidUntilMs) return false;
        if (LocationNeeded != other.LocationNeeded) return false;
        if (Reason != other.Reason) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        if (State.Length != 0) hash ^= State.GetHashCode();
        if (Country.Length != 0) hash ^= Country.GetHashCode();
        if (PolicyVersion != 0L) hash ^= PolicyVersion.GetHashCode();
        if (ValidUntilMs != 0L) hash ^= ValidUntilMs.GetHashCode();
        if (LocationNeeded) hash ^= LocationNeeded.GetHashCode();
        if (Reason.Length != 0) hash ^= Reason.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (State.Length != 0)
        {
            output.WriteRawTag(10);
            output.WriteString(State);
        }
        if (Country.Length != 0)
        {
            output.WriteRawTag(18);
            output.WriteString(Country);
        }
        if (PolicyVersion != 0L)
        {
            output.WriteRawTag(24);
            output.WriteInt64(PolicyVersion);
        }
        if (ValidUntilMs != 0L)
        {
            output.WriteRawTag(32);
            output.WriteInt64(ValidUntilMs);
        }
        if (LocationNeeded)
        {
            output.WriteRawTag(40);
            output.WriteBool(LocationNeeded);
        }
        if (Reason.Length != 0)
        {
            output.WriteRawTag(50);
            output.WriteString(Reason);
        }
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int size = 0;
        if (State.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(State);
        if (Country.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Country);
        if (PolicyVersion != 0L) size += 1 + CodedOutputStream.ComputeInt64Size(PolicyVersion);
        if (ValidUntilMs != 0L) size += 1 + CodedOutputStream.ComputeInt64Size(ValidUntilMs);
        if (LocationNeeded) size += 2;
        if (Reason.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Reason);
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(TradingEligibility other)
    {
        if (other == null) return;
        if (other.State.Length != 0) State = other.State;
        if (other.Country.Length != 0) Country = other.Country;
        if (other.PolicyVersion != 0L) PolicyVersion = other.PolicyVersion;
        if (other.ValidUntilMs != 0L) ValidUntilMs = other.ValidUntilMs;
        if (other.LocationNeeded) LocationNeeded = other.LocationNeeded;
        if (other.Reason.Length != 0) Reason = other.Reason;
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0u)
        {
            if ((tag & 7u) == 4u) return;
            switch (tag)
            {
                case 10:
                    State = input.ReadString();
                    break;
                case 18:
                    Country = input.ReadString();
                    break;
                case 24:
                    PolicyVersion = input.ReadInt64();
                    break;
                case 32:
                    ValidUntilMs = input.ReadInt64();
                    break;
                case 40:
                    LocationNeeded = input.ReadBool();
                    break;
                case 50:
                    Reason = input.ReadString();
                    break;
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }
}

[DebuggerDisplay("{ToString(),nq}")]
public sealed class PolicyReq : IMessage<PolicyReq>, IMessage, System.IEquatable<PolicyReq>, IDeepCloneable<PolicyReq>, IBufferMessage
{
    private static readonly MessageParser<PolicyReq> _parser = new MessageParser<PolicyReq>(() => new PolicyReq());

    private UnknownFieldSet _unknownFields;

    public const int LangFieldNumber = 1;

    private string lang_ = "";

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageParser<PolicyReq> Parser => _parser;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor => ClientReflection.Descriptor.MessageTypes[14];

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor => Descriptor;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public PolicyReq()
    {
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public PolicyReq(PolicyReq other) : this()
    {
        lang_ = other.lang_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public PolicyReq Clone() => new PolicyReq(this);

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string Lang
    {
        get => lang_;
        set => lang_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override bool Equals(object other) => Equals(other as PolicyReq);

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool Equals(PolicyReq other)
    {
        if (other == null) return false;
        if (ReferenceEquals(other, this)) return true;
        if (Lang != other.Lang) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        if (Lang.Length != 0) hash ^= Lang.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (Lang.Length != 0)
        {
            output.WriteRawTag(10);
            output.WriteString(Lang);
        }
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int size = 0;
        if (Lang.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Lang);
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(PolicyReq other)
    {
        if (other == null) return;
        if (other.Lang.Length != 0) Lang = other.Lang;
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0u)
        {
            if ((tag & 7u) == 4u) return;
            if (tag != 10u)
            {
                _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            }
            else
            {
                Lang = input.ReadString();
            }
        }
    }
}
