using Google.Protobuf;

namespace BelraTor.Contracts.Client.V1;

[System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class PolicyResp : IMessage<PolicyResp>, IMessage, System.IEquatable<PolicyResp>, IDeepCloneable<PolicyResp>, IBufferMessage
{
    private static readonly Google.Protobuf.MessageParser<PolicyResp> _parser
        = new Google.Protobuf.MessageParser<PolicyResp>(() => new PolicyResp());

    private Google.Protobuf.UnknownFieldSet _unknownFields;

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.MessageParser<PolicyResp> Parser { get { return _parser; } }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor
    {
        get { return ClientReflection.Descriptor.MessageTypes[15]; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    Google.Protobuf.Reflection.MessageDescriptor IMessage.Descriptor
    {
        get { return Descriptor; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public PolicyResp()
    {
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public PolicyResp(PolicyResp other) : this()
    {
        geoRestricted_ = other.geoRestricted_;
        allowedCountries_ = other.allowedCountries_.Clone();
        blockedCountries_ = other.blockedCountries_.Clone();
        authorizedTerritories_ = other.authorizedTerritories_.Clone();
        legalEntity_ = other.legalEntity_;
        registrationNumber_ = other.registrationNumber_;
        registeredAddress_ = other.registeredAddress_;
        contactEmail_ = other.contactEmail_;
        regulatoryAuthority_ = other.regulatoryAuthority_;
        licenseNumber_ = other.licenseNumber_;
        licenseStatus_ = other.licenseStatus_;
        licenseValidFromMs_ = other.licenseValidFromMs_;
        licenseValidUntilMs_ = other.licenseValidUntilMs_;
        policyVersion_ = other.policyVersion_;
        environment_ = other.environment_;
        serverName_ = other.serverName_;
        serverId_ = other.serverId_;
        _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public PolicyResp Clone()
    {
        return new PolicyResp(this);
    }

    public const int GeoRestrictedFieldNumber = 1;
    private bool geoRestricted_;

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool GeoRestricted
    {
        get { return geoRestricted_; }
        set { geoRestricted_ = value; }
    }

    public const int AllowedCountriesFieldNumber = 2;

    private static readonly Google.Protobuf.FieldCodec<string> _repeated_allowedCountries_codec
        = Google.Protobuf.FieldCodec.ForString(18);

    private readonly Google.Protobuf.Collections.RepeatedField<string> allowedCountries_
        = new Google.Protobuf.Collections.RepeatedField<string>();

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Google.Protobuf.Collections.RepeatedField<string> AllowedCountries
    {
        get { return allowedCountries_; }
    }

    public const int BlockedCountriesFieldNumber = 3;

    private static readonly Google.Protobuf.FieldCodec<string> _repeated_blockedCountries_codec
        = Google.Protobuf.FieldCodec.ForString(26);

    private readonly Google.Protobuf.Collections.RepeatedField<string> blockedCountries_
        = new Google.Protobuf.Collections.RepeatedField<string>();

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Google.Protobuf.Collections.RepeatedField<string> BlockedCountries
    {
        get { return blockedCountries_; }
    }

    public const int AuthorizedTerritoriesFieldNumber = 4;

    private static readonly Google.Protobuf.FieldCodec<string> _repeated_authorizedTerritories_codec
        = Google.Protobuf.FieldCodec.ForString(34);

    private readonly Google.Protobuf.Collections.RepeatedField<string> authorizedTerritories_
        = new Google.Protobuf.Collections.RepeatedField<string>();

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Google.Protobuf.Collections.RepeatedField<string> AuthorizedTerritories
    {
        get { return authorizedTerritories_; }
    }

    public const int LegalEntityFieldNumber = 5;
    private string legalEntity_ = "";

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string LegalEntity
    {
        get { return legalEntity_; }
        set { legalEntity_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    public const int RegistrationNumberFieldNumber = 6;
    private string registrationNumber_ = "";

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string RegistrationNumber
    {
        get { return registrationNumber_; }
        set { registrationNumber_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    public const int RegisteredAddressFieldNumber = 7;
    private string registeredAddress_ = "";

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string RegisteredAddress
    {
        get { return registeredAddress_; }
        set { registeredAddress_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    public const int ContactEmailFieldNumber = 8;
    private string contactEmail_ = "";

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ContactEmail
    {
        get { return contactEmail_; }
        set { contactEmail_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    public const int RegulatoryAuthorityFieldNumber = 9;
    private string regulatoryAuthority_ = "";

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string RegulatoryAuthority
    {
        get { return regulatoryAuthority_; }
        set { regulatoryAuthority_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    public const int LicenseNumberFieldNumber = 10;
    private string licenseNumber_ = "";

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string LicenseNumber
    {
        get { return licenseNumber_; }
        set { licenseNumber_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    public const int LicenseStatusFieldNumber = 11;
    private string licenseStatus_ = "";

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string LicenseStatus
    {
        get { return licenseStatus_; }
        set { licenseStatus_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    public const int LicenseValidFromMsFieldNumber = 12;
    private long licenseValidFromMs_;

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long LicenseValidFromMs
    {
        get { return licenseValidFromMs_; }
        set { licenseValidFromMs_ = value; }
    }

    public const int LicenseValidUntilMsFieldNumber = 13;
    private long licenseValidUntilMs_;

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long LicenseValidUntilMs
    {
        get { return licenseValidUntilMs_; }
        set { licenseValidUntilMs_ = value; }
    }

    public const int PolicyVersionFieldNumber = 14;
    private long policyVersion_;

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long PolicyVersion
    {
        get { return policyVersion_; }
        set { policyVersion_ = value; }
    }

    public const int EnvironmentFieldNumber = 15;
    private string environment_ = "";

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Environment
    {
        get { return environment_; }
        set { environment_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    public const int ServerNameFieldNumber = 16;
    private string serverName_ = "";

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ServerName
    {
        get { return serverName_; }
        set { serverName_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    public const int ServerIdFieldNumber = 17;
    private string serverId_ = "";

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ServerId
    {
        get { return serverId_; }
        set { serverId_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        return Equals(other as PolicyResp);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(PolicyResp other)
    {
        if (ReferenceEquals(other, null)) return false;
        if (ReferenceEquals(other, this)) return true;
        if (GeoRestricted != other.GeoRestricted) return false;
        if (!allowedCountries_.Equals(other.allowedCountries_)) return false;
        if (!blockedCountries_.Equals(other.blockedCountries_)) return false;
        if (!authorizedTerritories_.Equals(other.authorizedTerritories_)) return false;
        if (LegalEntity != other.LegalEntity) return false;
        if (RegistrationNumber != other.RegistrationNumber) return false;
        if (RegisteredAddress != other.RegisteredAddress) return false;
        if (ContactEmail != other.ContactEmail) return false;
        if (RegulatoryAuthority != other.RegulatoryAuthority) return false;
        if (LicenseNumber != other.LicenseNumber) return false;
        if (LicenseStatus != other.LicenseStatus) return false;
        if (LicenseValidFromMs != other.LicenseValidFromMs) return false;
        if (LicenseValidUntilMs != other.LicenseValidUntilMs) return false;
        if (PolicyVersion != other.PolicyVersion) return false;
        if (Environment != other.Environment) return false;
        if (ServerName != other.ServerName) return false;
        if (ServerId != other.ServerId) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        if (GeoRestricted) hash ^= GeoRestricted.GetHashCode();
        hash ^= allowedCountries_.GetHashCode();
        hash ^= blockedCountries_.GetHashCode();
        hash ^= authorizedTerritories_.GetHashCode();
        if (LegalEntity.Length != 0) hash ^= LegalEntity.GetHashCode();
        if (RegistrationNumber.Length != 0) hash ^= RegistrationNumber.GetHashCode();
        if (RegisteredAddress.Length != 0) hash ^= RegisteredAddress.GetHashCode();
        if (ContactEmail.Length != 0) hash ^= ContactEmail.GetHashCode();
        if (RegulatoryAuthority.Length != 0) hash ^= RegulatoryAuthority.GetHashCode();
        if (LicenseNumber.Length != 0) hash ^= LicenseNumber.GetHashCode();
        if (LicenseStatus.Length != 0) hash ^= LicenseStatus.GetHashCode();
        if (LicenseValidFromMs != 0L) hash ^= LicenseValidFromMs.GetHashCode();
        if (LicenseValidUntilMs != 0L) hash ^= LicenseValidUntilMs.GetHashCode();
        if (PolicyVersion != 0L) hash ^= PolicyVersion.GetHashCode();
        if (Environment.Length != 0) hash ^= Environment.GetHashCode();
        if (ServerName.Length != 0) hash ^= ServerName.GetHashCode();
        if (ServerId.Length != 0) hash ^= ServerId.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString()
    {
        return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(Google.Protobuf.CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref Google.Protobuf.WriteContext output)
    {
        if (GeoRestricted)
        {
            output.WriteRawTag(8);
            output.WriteBool(GeoRestricted);
        }
        allowedCountries_.WriteTo(ref output, _repeated_allowedCountries_codec);
        blockedCountries_.WriteTo(ref output, _repeated_blockedCountries_codec);
        authorizedTerritories_.WriteTo(ref output, _repeated_authorizedTerritories_codec);
        if (LegalEntity.Length != 0)
        {
            output.WriteRawTag(42);
            output.WriteString(LegalEntity);
        }
        if (RegistrationNumber.Length != 0)
        {
            output.WriteRawTag(50);
            output.WriteString(RegistrationNumber);
        }
        if (RegisteredAddress.Length != 0)
        {
            output.WriteRawTag(58);
            output.WriteString(RegisteredAddress);
        }
        if (ContactEmail.Length != 0)
        {
            output.WriteRawTag(66);
            output.WriteString(ContactEmail);
        }
        if (RegulatoryAuthority.Length != 0)
        {
            output.WriteRawTag(74);
            output.WriteString(RegulatoryAuthority);
        }
        if (LicenseNumber.Length != 0)
        {
            output.WriteRawTag(82);
            output.WriteString(LicenseNumber);
        }
        if (LicenseStatus.Length != 0)
        {
            output.WriteRawTag(90);
            output.WriteString(LicenseStatus);
        }
        if (LicenseValidFromMs != 0L)
        {
            output.WriteRawTag(96);
            output.WriteInt64(LicenseValidFromMs);
        }
        if (LicenseValidUntilMs != 0L)
        {
            output.WriteRawTag(104);
            output.WriteInt64(LicenseValidUntilMs);
        }
        if (PolicyVersion != 0L)
        {
            output.WriteRawTag(112);
            output.WriteInt64(PolicyVersion);
        }
        if (Environment.Length != 0)
        {
            output.WriteRawTag(122);
            output.WriteString(Environment);
        }
        if (ServerName.Length != 0)
        {
            output.WriteRawTag(130, 1);
            output.WriteString(ServerName);
        }
        if (ServerId.Length != 0)
        {
            output.WriteRawTag(138, 1);
            output.WriteString(ServerId);
        }
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int size = 0;
        if (GeoRestricted) size += 1 + 1;
        size += allowedCountries_.CalculateSize(_repeated_allowedCountries_codec);
        size += blockedCountries_.CalculateSize(_repeated_blockedCountries_codec);
        size += authorizedTerritories_.CalculateSize(_repeated_authorizedTerritories_codec);
        if (LegalEntity.Length != 0) size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(LegalEntity);
        if (RegistrationNumber.Length != 0) size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(RegistrationNumber);
        if (RegisteredAddress.Length != 0) size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(RegisteredAddress);
        if (ContactEmail.Length != 0) size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(ContactEmail);
        if (RegulatoryAuthority.Length != 0) size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(RegulatoryAuthority);
        if (LicenseNumber.Length != 0) size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(LicenseNumber);
        if (LicenseStatus.Length != 0) size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(LicenseStatus);
        if (LicenseValidFromMs != 0L) size += 1 + Google.Protobuf.CodedOutputStream.ComputeInt64Size(LicenseValidFromMs);
        if (LicenseValidUntilMs != 0L) size += 1 + Google.Protobuf.CodedOutputStream.ComputeInt64Size(LicenseValidUntilMs);
        if (PolicyVersion != 0L) size += 1 + Google.Protobuf.CodedOutputStream.ComputeInt64Size(PolicyVersion);
        if (Environment.Length != 0) size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(Environment);
        if (ServerName.Length != 0) size += 2 + Google.Protobuf.CodedOutputStream.ComputeStringSize(ServerName);
        if (ServerId.Length != 0) size += 2 + Google.Protobuf.CodedOutputStream.ComputeStringSize(ServerId);
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(PolicyResp other)
    {
        if (other == null) return;
        if (other.GeoRestricted) GeoRestricted = other.GeoRestricted;
        allowedCountries_.Add(other.allowedCountries_);
        blockedCountries_.Add(other.blockedCountries_);
        authorizedTerritories_.Add(other.authorizedTerritories_);
        if (other.LegalEntity.Length != 0) LegalEntity = other.LegalEntity;
        if (other.RegistrationNumber.Length != 0) RegistrationNumber = other.RegistrationNumber;
        if (other.RegisteredAddress.Length != 0) RegisteredAddress = other.RegisteredAddress;
        if (other.ContactEmail.Length != 0) ContactEmail = other.ContactEmail;
        if (other.RegulatoryAuthority.Length != 0) RegulatoryAuthority = other.RegulatoryAuthority;
        if (other.LicenseNumber.Length != 0) LicenseNumber = other.LicenseNumber;
        if (other.LicenseStatus.Length != 0) LicenseStatus = other.LicenseStatus;
        if (other.LicenseValidFromMs != 0L) LicenseValidFromMs = other.LicenseValidFromMs;
        if (other.LicenseValidUntilMs != 0L) LicenseValidUntilMs = other.LicenseValidUntilMs;
        if (other.PolicyVersion != 0L) PolicyVersion = other.PolicyVersion;
        if (other.Environment.Length != 0) Environment = other.Environment;
        if (other.ServerName.Length != 0) ServerName = other.ServerName;
        if (other.ServerId.Length != 0) ServerId = other.ServerId;
        _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(Google.Protobuf.CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref Google.Protobuf.ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            if ((tag & 7) == 4)
            {
                return;
            }
            switch (tag)
            {
                default:
                    _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 8:
                    GeoRestricted = input.ReadBool();
                    break;
                case 18:
                    allowedCountries_.AddEntriesFrom(ref input, _repeated_allowedCountries_codec);
                    break;
                case 26:
                    blockedCountries_.AddEntriesFrom(ref input, _repeated_blockedCountries_codec);
                    break;
                case 34:
                    authorizedTerritories_.AddEntriesFrom(ref input, _repeated_authorizedTerritories_codec);
                    break;
                case 42:
                    LegalEntity = input.ReadString();
                    break;
                case 50:
                    RegistrationNumber = input.ReadString();
                    break;
                case 58:
                    RegisteredAddress = input.ReadString();
                    break;
                case 66:
                    ContactEmail = input.ReadString();
                    break;
                case 74:
                    RegulatoryAuthority = input.ReadString();
                    break;
                case 82:
                    LicenseNumber = input.ReadString();
                    break;
                case 90:
                    LicenseStatus = input.ReadString();
                    break;
                case 96:
                    LicenseValidFromMs = input.ReadInt64();
                    break;
                case 104:
                    LicenseValidUntilMs = input.ReadInt64();
                    break;
                case 112:
                    PolicyVersion = input.ReadInt64();
                    break;
                case 122:
                    Environment = input.ReadString();
                    break;
                case 130:
                    ServerName = input.ReadString();
                    break;
                case 138:
                    ServerId = input.ReadString();
                    break;
            }
        }
    }
}
