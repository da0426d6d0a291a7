/*
 * Defines two protobuf message types. LpPriceFeedChange carries two 64-bit integers and four
 * strings named actor, what, before and after. LpHaltRequest carries a provider id, a halted flag,
 * a reason, a co-signer number and password, and a dry-run flag. Both follow the same path: Parser
 * builds an empty instance, and InternalMergeFrom fills it tag by tag. InternalWriteTo writes only
 * fields that differ from their defaults, and CalculateSize has to predict exactly those bytes.
 * Fields with unrecognised tags are kept in an unknown-field set and written back out, so they
 * survive a read-then-write round trip.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace BelraTor.Contracts.Admin.V1;

/// <summary>
/// One change record; every member below follows the usual protobuf message contract of parse,
/// write, size, merge, clone and value equality.
/// </summary>
[DebuggerDisplay("{ToString(),nq}")]
public sealed class LpPriceFeedChange : IMessage<LpPriceFeedChange>, IEquatable<LpPriceFeedChange>, IDeepCloneable<LpPriceFeedChange>, IBufferMessage
{
    /// <summary>
    /// Stateless factory shared by all callers of Parser; each parse starts from a new instance
    /// made by this lambda.
    /// </summary>
    private static readonly MessageParser<LpPriceFeedChange> _parser = new(() => new LpPriceFeedChange());

    /// <summary>
    /// Stays null until a tag this type does not handle is read; after that it holds those raw
    /// fields so they can be compared, hashed, sized and rewritten.
    /// </summary>
    private UnknownFieldSet? _unknownFields;

    /// <summary>
    /// Field numbers set the wire tags as number shifted left 3 bits ORed with the wire type, so
    /// field 1 as a varint is 8 and field 3 as a length-delimited string is 26; InternalWriteTo and
    /// InternalMergeFrom hard-code these results.
    /// </summary>
    public const int UsFieldNumber = 1;

    public const int ByFieldNumber = 2;

    public const int ActorFieldNumber = 3;

    public const int WhatFieldNumber = 4;

    public const int BeforeFieldNumber = 5;

    public const int AfterFieldNumber = 6;

    /// <summary>
    /// Backing fields start at the proto3 defaults of zero and empty string, never null, and the
    /// write, size, hash and merge paths treat those defaults as "not set".
    /// </summary>
    private long us_;
    private long by_;
    private string actor_ = "";
    private string what_ = "";
    private string before_ = "";
    private string after_ = "";

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public static MessageParser<LpPriceFeedChange> Parser => _parser;

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor => OperationsReflection.Descriptor.MessageTypes[15];

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor => Descriptor;

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public LpPriceFeedChange()
    {
    }

    /// <summary>
    /// Copy constructor used by Clone; strings are immutable, so sharing the references is enough
    /// for them.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public LpPriceFeedChange(LpPriceFeedChange other) : this()
    {
        us_ = other.us_;
        by_ = other.by_;
        actor_ = other.actor_;
        what_ = other.what_;
        before_ = other.before_;
        after_ = other.after_;
        // The unknown-field set goes through UnknownFieldSet.Clone instead of plain assignment.
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public LpPriceFeedChange Clone() => new(this);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public long Us
    {
        get => us_;
        set => us_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public long By
    {
        get => by_;
        set => by_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public string Actor
    {
        get => actor_;
        // CheckNotNull throws ArgumentNullException for null, which keeps the rule that string
        // fields are never null; the Length checks elsewhere depend on that rule.
        set => actor_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public string What
    {
        get => what_;
        set => what_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public string Before
    {
        get => before_;
        set => before_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public string After
    {
        get => after_;
        set => after_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override bool Equals(object? other) => Equals(other as LpPriceFeedChange);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public bool Equals(LpPriceFeedChange? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        // Compares fields in field-number order, using ordinal string equality, and stops at the
        // first difference; unknown fields are compared last, so two messages that differ only in
        // unrecognised data are not equal.
        if (Us != other.Us)
        {
            return false;
        }

        if (By != other.By)
        {
            return false;
        }

        if (Actor != other.Actor)
        {
            return false;
        }

        if (What != other.What)
        {
            return false;
        }

        if (Before != other.Before)
        {
            return false;
        }

        if (After != other.After)
        {
            return false;
        }

        return Equals(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        // Starts at 1 and XORs in only non-default fields; skipping defaults stays consistent with
        // Equals, because equal messages hold the same values.
        var hash = 1;
        if (Us != 0L)
        {
            hash ^= Us.GetHashCode();
        }

        if (By != 0L)
        {
            hash ^= By.GetHashCode();
        }

        if (Actor.Length != 0)
        {
            hash ^= Actor.GetHashCode();
        }

        if (What.Length != 0)
        {
            hash ^= What.GetHashCode();
        }

        if (Before.Length != 0)
        {
            hash ^= Before.GetHashCode();
        }

        if (After.Length != 0)
        {
            hash ^= After.GetHashCode();
        }

        if (_unknownFields is not null)
        {
            hash ^= _unknownFields.GetHashCode();
        }

        return hash;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    /// <summary>
    /// WriteRawMessage calls back into InternalWriteTo below.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        // Omits default values, so an all-default message writes only its unknown fields and a
        // reader gets the same defaults back; for example, Us = 150 writes tag byte 8 and then
        // varint bytes 0x96 0x01.
        if (Us != 0L)
        {
            output.WriteRawTag(8);
            output.WriteInt64(Us);
        }

        if (By != 0L)
        {
            output.WriteRawTag(16);
            output.WriteInt64(By);
        }

        if (Actor.Length != 0)
        {
            output.WriteRawTag(26);
            output.WriteString(Actor);
        }

        if (What.Length != 0)
        {
            output.WriteRawTag(34);
            output.WriteString(What);
        }

        if (Before.Length != 0)
        {
            output.WriteRawTag(42);
            output.WriteString(Before);
        }

        if (After.Length != 0)
        {
            output.WriteRawTag(50);
            output.WriteString(After);
        }

        // Unknown fields are appended after the known ones in the order they were kept.
        _unknownFields?.WriteTo(ref output);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        // Must add up to exactly the bytes InternalWriteTo emits; the 1 is the single tag byte
        // each field number below 16 needs, so Actor = "ab" adds 1 + (1 length byte + 2) = 4.
        var size = 0;
        if (Us != 0L)
        {
            size += 1 + CodedOutputStream.ComputeInt64Size(Us);
        }

        if (By != 0L)
        {
            size += 1 + CodedOutputStream.ComputeInt64Size(By);
        }

        if (Actor.Length != 0)
        {
            size += 1 + CodedOutputStream.ComputeStringSize(Actor);
        }

        if (What.Length != 0)
        {
            size += 1 + CodedOutputStream.ComputeStringSize(What);
        }

        if (Before.Length != 0)
        {
            size += 1 + CodedOutputStream.ComputeStringSize(Before);
        }

        if (After.Length != 0)
        {
            size += 1 + CodedOutputStream.ComputeStringSize(After);
        }

        if (_unknownFields is not null)
        {
            size += _unknownFields.CalculateSize();
        }

        return size;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void MergeFrom(LpPriceFeedChange? other)
    {
        if (other is null)
        {
            return;
        }

        if (other.Us != 0L)
        {
            Us = other.Us;
        }

        if (other.By != 0L)
        {
            By = other.By;
        }

        if (other.Actor.Length != 0)
        {
            Actor = other.Actor;
        }

        if (other.What.Length != 0)
        {
            What = other.What;
        }

        if (other.Before.Length != 0)
        {
            Before = other.Before;
        }

        if (other.After.Length != 0)
        {
            After = other.After;
        }

        // The unknown fields of both messages are combined instead of being replaced.
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        // ReadTag returns 0 at the end of input, which ends the loop.
        while ((tag = input.ReadTag()) != 0u)
        {
            // Wire type 4 is an end-group tag; returning here stops at the close of an enclosing
            // group and leaves the rest to the caller.
            if ((tag & 7u) == 4u)
            {
                return;
            }

            // Each known tag overwrites its field, so a field that appears twice keeps the last
            // value; any other tag goes to the unknown set, including a known number with an
            // unexpected wire type.
            switch (tag)
            {
                case 8:
                    Us = input.ReadInt64();
                    break;
                case 16:
                    By = input.ReadInt64();
                    break;
                case 26:
                    Actor = input.ReadString();
                    break;
                case 34:
                    What = input.ReadString();
                    break;
                case 42:
                    Before = input.ReadString();
                    break;
                case 50:
                    After = input.ReadString();
                    break;
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }
}

/// <summary>
/// Halt request for one provider; it has the same member layout and wire rules as
/// LpPriceFeedChange.
/// </summary>
[DebuggerDisplay("{ToString(),nq}")]
public sealed class LpHaltRequest : IMessage<LpHaltRequest>, IEquatable<LpHaltRequest>, IDeepCloneable<LpHaltRequest>, IBufferMessage
{
    private static readonly MessageParser<LpHaltRequest> _parser = new(() => new LpHaltRequest());

    private UnknownFieldSet? _unknownFields;

    public const int ProviderIdFieldNumber = 1;

    public const int HaltedFieldNumber = 2;

    public const int ReasonFieldNumber = 3;

    /// <summary>
    /// Field 4 is a varint, so its tag is 4 &lt;&lt; 3 = 32; field 6 likewise gives 48, and the two
    /// string fields 3 and 5 give 26 and 42.
    /// </summary>
    public const int CoSignerFieldNumber = 4;

    public const int CoSignerPasswordFieldNumber = 5;

    public const int DryRunFieldNumber = 6;

    /// <summary>
    /// Defaults are zero, false and empty string, and each of them counts as absent on the wire.
    /// </summary>
    private int providerId_;
    private bool halted_;
    private string reason_ = "";
    private long coSigner_;
    private string coSignerPassword_ = "";
    private bool dryRun_;

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public static MessageParser<LpHaltRequest> Parser => _parser;

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor => OperationsReflection.Descriptor.MessageTypes[16];

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor => Descriptor;

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public LpHaltRequest()
    {
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public LpHaltRequest(LpHaltRequest other) : this()
    {
        providerId_ = other.providerId_;
        halted_ = other.halted_;
        reason_ = other.reason_;
        coSigner_ = other.coSigner_;
        coSignerPassword_ = other.coSignerPassword_;
        dryRun_ = other.dryRun_;
        // As in the other copy constructor, the unknown fields are passed through
        // UnknownFieldSet.Clone.
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public LpHaltRequest Clone() => new(this);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public int ProviderId
    {
        get => providerId_;
        set => providerId_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public bool Halted
    {
        get => halted_;
        set => halted_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public string Reason
    {
        get => reason_;
        set => reason_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public long CoSigner
    {
        get => coSigner_;
        set => coSigner_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public string CoSignerPassword
    {
        get => coSignerPassword_;
        // Null is rejected here too, so CoSignerPassword.Length is always safe to read.
        set => coSignerPassword_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public bool DryRun
    {
        get => dryRun_;
        set => dryRun_ = value;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override bool Equals(object? other) => Equals(other as LpHaltRequest);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public bool Equals(LpHaltRequest? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        // Compares every field, including CoSignerPassword and DryRun, so two requests that differ
        // only in those fields are not equal.
        if (ProviderId != other.ProviderId)
        {
            return false;
        }

        if (Halted != other.Halted)
        {
            return false;
        }

        if (Reason != other.Reason)
        {
            return false;
        }

        if (CoSigner != other.CoSigner)
        {
            return false;
        }

        if (CoSignerPassword != other.CoSignerPassword)
        {
            return false;
        }

        if (DryRun != other.DryRun)
        {
            return false;
        }

        return Equals(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        var hash = 1;
        if (ProviderId != 0)
        {
            hash ^= ProviderId.GetHashCode();
        }

        // Bools contribute only when true, matching the way they are written.
        if (Halted)
        {
            hash ^= Halted.GetHashCode();
        }

        if (Reason.Length != 0)
        {
            hash ^= Reason.GetHashCode();
        }

        if (CoSigner != 0L)
        {
            hash ^= CoSigner.GetHashCode();
        }

        if (CoSignerPassword.Length != 0)
        {
            hash ^= CoSignerPassword.GetHashCode();
        }

        if (DryRun)
        {
            hash ^= DryRun.GetHashCode();
        }

        if (_unknownFields is not null)
        {
            hash ^= _unknownFields.GetHashCode();
        }

        return hash;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (ProviderId != 0)
        {
            output.WriteRawTag(8);
            output.WriteInt32(ProviderId);
        }

        // A false Halted writes nothing, so a reader cannot tell false apart from absent; both
        // parse as false.
        if (Halted)
        {
            output.WriteRawTag(16);
            output.WriteBool(Halted);
        }

        if (Reason.Length != 0)
        {
            output.WriteRawTag(26);
            output.WriteString(Reason);
        }

        if (CoSigner != 0L)
        {
            output.WriteRawTag(32);
            output.WriteInt64(CoSigner);
        }

        if (CoSignerPassword.Length != 0)
        {
            output.WriteRawTag(42);
            output.WriteString(CoSignerPassword);
        }

        if (DryRun)
        {
            output.WriteRawTag(48);
            output.WriteBool(DryRun);
        }

        _unknownFields?.WriteTo(ref output);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        var size = 0;
        if (ProviderId != 0)
        {
            size += 1 + CodedOutputStream.ComputeInt32Size(ProviderId);
        }

        if (Halted)
        {
            // A true bool always costs 2 bytes: one tag byte and one varint byte for the value 1.
            size += 2;
        }

        if (Reason.Length != 0)
        {
            size += 1 + CodedOutputStream.ComputeStringSize(Reason);
        }

        if (CoSigner != 0L)
        {
            size += 1 + CodedOutputStream.ComputeInt64Size(CoSigner);
        }

        if (CoSignerPassword.Length != 0)
        {
            size += 1 + CodedOutputStream.ComputeStringSize(CoSignerPassword);
        }

        if (DryRun)
        {
            size += 2;
        }

        if (_unknownFields is not null)
        {
            size += _unknownFields.CalculateSize();
        }

        return size;
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void MergeFrom(LpHaltRequest? other)
    {
        if (other is null)
        {
            return;
        }

        if (other.ProviderId != 0)
        {
            ProviderId = other.ProviderId;
        }

        // Because only true is copied, merging a request with Halted or DryRun false cannot clear
        // a true value on this instance; clearing it means setting the property directly.
        if (other.Halted)
        {
            Halted = other.Halted;
        }

        if (other.Reason.Length != 0)
        {
            Reason = other.Reason;
        }

        if (other.CoSigner != 0L)
        {
            CoSigner = other.CoSigner;
        }

        if (other.CoSignerPassword.Length != 0)
        {
            CoSignerPassword = other.CoSignerPassword;
        }

        if (other.DryRun)
        {
            DryRun = other.DryRun;
        }

        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

    /// <summary>
    /// Follows the same loop as the LpPriceFeedChange reader, with tags 8, 16, 26, 32, 42 and 48
    /// for fields 1 to 6.
    /// </summary>
    [DebuggerNonUserCode, GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0u)
        {
            if ((tag & 7u) == 4u)
            {
                return;
            }

            switch (tag)
            {
                case 8:
                    ProviderId = input.ReadInt32();
                    break;
                case 16:
                    Halted = input.ReadBool();
                    break;
                case 26:
                    Reason = input.ReadString();
                    break;
                case 32:
                    // CoSigner is read as a 64-bit varint to match WriteInt64 on the write side.
                    CoSigner = input.ReadInt64();
                    break;
                case 42:
                    CoSignerPassword = input.ReadString();
                    break;
                case 48:
                    DryRun = input.ReadBool();
                    break;
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }
}
