/*
 * Defines two protobuf message classes: SetPushSettingsRequest, which carries a PushSettingsView,
 * the ApnsP8 and FcmServiceAccount byte fields with a clear flag for each, a reason and a dry-run
 * flag; and PushState, which adds set flags, saved values and two repeated message lists. Both
 * follow the same cycle: Parser creates an empty instance and InternalMergeFrom fills it tag by
 * tag. CalculateSize and InternalWriteTo must skip and include exactly the same fields, or the
 * length prefixes written for nested messages go wrong. Fields left at their proto3 default are
 * not written, hashed or merged, so an unset field and a default field look the same.
 */
using System;
using System.Diagnostics;

using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;
using Google.Protobuf.WellKnownTypes;

using BelraTor.Contracts.Platform;

namespace BelraTor.Contracts.Platform.V1;

/// <summary>
/// The debugger shows the JSON diagnostic form from ToString instead of the type name.
/// </summary>
[DebuggerDisplay("{ToString(),nq}")]
public sealed class SetPushSettingsRequest : IMessage<SetPushSettingsRequest>, IMessage, IEquatable<SetPushSettingsRequest>, IDeepCloneable<SetPushSettingsRequest>, IBufferMessage
{
	/// <summary>
	/// Parser uses this factory to build an empty instance before merging bytes into it.
	/// </summary>
	private static readonly MessageParser<SetPushSettingsRequest> _parser = new(() => new SetPushSettingsRequest());

	/// <summary>
	/// Field numbers give the wire tags below as (number &lt;&lt; 3) | wire type, e.g. field 2
	/// length-delimited gives 2*8+2 = 18 and field 3 varint gives 3*8+0 = 24.
	/// </summary>
	public const int SettingsFieldNumber = 1;
	public const int ApnsP8FieldNumber = 2;
	public const int ClearApnsFieldNumber = 3;
	public const int FcmServiceAccountFieldNumber = 4;
	public const int ClearFcmFieldNumber = 5;
	public const int ReasonFieldNumber = 6;
	public const int DryRunFieldNumber = 7;

	/// <summary>
	/// Holds fields read from the wire that this class has no case for, so they survive a
	/// parse-and-write round trip; it stays null until one appears.
	/// </summary>
	private UnknownFieldSet? _unknownFields;
	private PushSettingsView? settings_;
	/// <summary>
	/// Starts as the empty ByteString, not null, so length checks work without a null test.
	/// </summary>
	private ByteString apnsP8_ = ByteString.Empty;
	private bool clearApns_;
	private ByteString fcmServiceAccount_ = ByteString.Empty;
	private bool clearFcm_;
	private string reason_ = "";
	private bool dryRun_;

	public static MessageParser<SetPushSettingsRequest> Parser => _parser;

	/// <summary>
	/// Index into the file descriptor's message list; it has to match this message's position there
	/// or reflection and JSON use the wrong schema.
	/// </summary>
	public static MessageDescriptor Descriptor => PlatformReflection.Descriptor.MessageTypes[80];

	MessageDescriptor IMessage.Descriptor => Descriptor;

	public SetPushSettingsRequest()
	{
	}

	/// <summary>
	/// Settings is deep-cloned because it is mutable; ByteString and string are immutable, so
	/// sharing them is enough.
	/// </summary>
	public SetPushSettingsRequest(SetPushSettingsRequest other) : this()
	{
		settings_ = other.settings_?.Clone();
		apnsP8_ = other.apnsP8_;
		clearApns_ = other.clearApns_;
		fcmServiceAccount_ = other.fcmServiceAccount_;
		clearFcm_ = other.clearFcm_;
		reason_ = other.reason_;
		dryRun_ = other.dryRun_;
		_unknownFields = UnknownFieldSet.Clone(other._unknownFields);
	}

	public SetPushSettingsRequest Clone() => new(this);

	public PushSettingsView? Settings { get => settings_; set => settings_ = value; }
	/// <summary>
	/// Null is rejected with ArgumentNullException; use ByteString.Empty to leave the field unset.
	/// </summary>
	public ByteString ApnsP8 { get => apnsP8_; set => apnsP8_ = ProtoPreconditions.CheckNotNull(value, "value"); }
	/// <summary>
	/// ClearApns and ApnsP8 are stored separately; setting one does not change the other.
	/// </summary>
	public bool ClearApns { get => clearApns_; set => clearApns_ = value; }
	public ByteString FcmServiceAccount { get => fcmServiceAccount_; set => fcmServiceAccount_ = ProtoPreconditions.CheckNotNull(value, "value"); }
	public bool ClearFcm { get => clearFcm_; set => clearFcm_ = value; }
	public string Reason { get => reason_; set => reason_ = ProtoPreconditions.CheckNotNull(value, "value"); }
	public bool DryRun { get => dryRun_; set => dryRun_ = value; }

	public override bool Equals(object? other) => Equals(other as SetPushSettingsRequest);

	/// <summary>
	/// Compares every field, unknown fields included, so two messages that differ only in
	/// unrecognised wire data are not equal.
	/// </summary>
	public bool Equals(SetPushSettingsRequest? other)
	{
		if (other is null) return false;
		if (ReferenceEquals(other, this)) return true;
		if (!object.Equals(Settings, other.Settings)) return false;
		if (ApnsP8 != other.ApnsP8) return false;
		if (ClearApns != other.ClearApns) return false;
		if (FcmServiceAccount != other.FcmServiceAccount) return false;
		if (ClearFcm != other.ClearFcm) return false;
		if (Reason != other.Reason) return false;
		if (DryRun != other.DryRun) return false;
		return object.Equals(_unknownFields, other._unknownFields);
	}

	public override int GetHashCode()
	{
		// XOR of each non-default field's hash starting from 1, which gives equal hashes for
		// instances that Equals counts as equal.
		int hash = 1;
		if (settings_ != null) hash ^= Settings!.GetHashCode();
		if (ApnsP8.Length != 0) hash ^= ApnsP8.GetHashCode();
		if (ClearApns) hash ^= ClearApns.GetHashCode();
		if (FcmServiceAccount.Length != 0) hash ^= FcmServiceAccount.GetHashCode();
		if (ClearFcm) hash ^= ClearFcm.GetHashCode();
		if (Reason.Length != 0) hash ^= Reason.GetHashCode();
		if (DryRun) hash ^= DryRun.GetHashCode();
		if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
		return hash;
	}

	public override string ToString() => JsonFormatter.ToDiagnosticString(this);

	public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

	/// <summary>
	/// Writes fields in ascending field-number order, and only non-default ones, e.g. with only
	/// DryRun true the output is the two bytes 56, 1.
	/// </summary>
	void IBufferMessage.InternalWriteTo(ref WriteContext output)
	{
		if (settings_ != null)
		{
			// Tag 10 is field 1 with wire type 2; WriteMessage puts the nested size in front of
			// the nested bytes.
			output.WriteRawTag(10);
			output.WriteMessage(Settings);
		}
		if (ApnsP8.Length != 0)
		{
			output.WriteRawTag(18);
			output.WriteBytes(ApnsP8);
		}
		if (ClearApns)
		{
			output.WriteRawTag(24);
			output.WriteBool(ClearApns);
		}
		if (FcmServiceAccount.Length != 0)
		{
			output.WriteRawTag(34);
			output.WriteBytes(FcmServiceAccount);
		}
		if (ClearFcm)
		{
			output.WriteRawTag(40);
			output.WriteBool(ClearFcm);
		}
		if (Reason.Length != 0)
		{
			output.WriteRawTag(50);
			output.WriteString(Reason);
		}
		if (DryRun)
		{
			output.WriteRawTag(56);
			output.WriteBool(DryRun);
		}
		// Unknown fields are written after the known ones, in the order they were read.
		_unknownFields?.WriteTo(ref output);
	}

	/// <summary>
	/// Each bool costs 2 bytes, one for the tag and one for the varint value; other fields add 1
	/// tag byte to their computed length-prefixed size.
	/// </summary>
	public int CalculateSize()
	{
		int size = 0;
		if (settings_ != null) size += 1 + CodedOutputStream.ComputeMessageSize(Settings);
		if (ApnsP8.Length != 0) size += 1 + CodedOutputStream.ComputeBytesSize(ApnsP8);
		if (ClearApns) size += 2;
		if (FcmServiceAccount.Length != 0) size += 1 + CodedOutputStream.ComputeBytesSize(FcmServiceAccount);
		if (ClearFcm) size += 2;
		if (Reason.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Reason);
		if (DryRun) size += 2;
		if (_unknownFields != null) size += _unknownFields.CalculateSize();
		return size;
	}

	/// <summary>
	/// Only non-default values in other overwrite this instance, so a merge can set ClearApns or
	/// DryRun to true but never back to false, and cannot empty a byte or string field.
	/// </summary>
	public void MergeFrom(SetPushSettingsRequest other)
	{
		if (other == null) return;
		if (other.settings_ != null)
		{
			// Settings merges field by field into the existing view instead of replacing it,
			// creating the view first when this side has none.
			if (settings_ == null) Settings = new PushSettingsView();
			Settings!.MergeFrom(other.Settings);
		}
		if (other.ApnsP8.Length != 0) ApnsP8 = other.ApnsP8;
		if (other.ClearApns) ClearApns = other.ClearApns;
		if (other.FcmServiceAccount.Length != 0) FcmServiceAccount = other.FcmServiceAccount;
		if (other.ClearFcm) ClearFcm = other.ClearFcm;
		if (other.Reason.Length != 0) Reason = other.Reason;
		if (other.DryRun) DryRun = other.DryRun;
		_unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
	}

	public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

	/// <summary>
	/// Reads tags until end of input (tag 0) or an end-group tag (wire type 4), which closes a
	/// nested group message this one was read from.
	/// </summary>
	void IBufferMessage.InternalMergeFrom(ref ParseContext input)
	{
		uint tag;
		while ((tag = input.ReadTag()) != 0)
		{
			if ((tag & 7) == 4) return;
			switch (tag)
			{
				case 10:
					// A repeated field 1 in the input merges into the same view rather than
					// replacing it, which matches protobuf rules for concatenated messages.
					if (settings_ == null) Settings = new PushSettingsView();
					input.ReadMessage(Settings);
					break;
				case 18:
					ApnsP8 = input.ReadBytes();
					break;
				case 24:
					ClearApns = input.ReadBool();
					break;
				case 34:
					FcmServiceAccount = input.ReadBytes();
					break;
				case 40:
					ClearFcm = input.ReadBool();
					break;
				case 50:
					Reason = input.ReadString();
					break;
				case 56:
					DryRun = input.ReadBool();
					break;
				// Any unknown tag, including a known field number with an unexpected wire type, is
				// kept in the unknown-field set rather than rejected.
				default:
					_unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
					break;
			}
		}
	}
}

[DebuggerDisplay("{ToString(),nq}")]
public sealed class PushState : IMessage<PushState>, IMessage, IEquatable<PushState>, IDeepCloneable<PushState>, IBufferMessage
{
	private static readonly MessageParser<PushState> _parser = new(() => new PushState());
	/// <summary>
	/// 74 is field 9 and 82 is field 10, each with wire type 2; every list element is written with
	/// its own tag and length.
	/// </summary>
	private static readonly FieldCodec<PushKitchenKey> _repeated_kitchens_codec = FieldCodec.ForMessage(74u, PushKitchenKey.Parser);
	private static readonly FieldCodec<PushDeliveryLine> _repeated_recent_codec = FieldCodec.ForMessage(82u, PushDeliveryLine.Parser);

	public const int SettingsFieldNumber = 1;
	public const int ApnsSetFieldNumber = 2;
	public const int ApnsSavedUsFieldNumber = 3;
	public const int FcmSetFieldNumber = 4;
	public const int FcmSavedUsFieldNumber = 5;
	public const int FcmProjectFieldNumber = 6;
	public const int FromFileFieldNumber = 7;
	public const int SealingFieldNumber = 8;
	public const int KitchensFieldNumber = 9;
	public const int RecentFieldNumber = 10;

	private UnknownFieldSet? _unknownFields;
	private PushSettingsView? settings_;
	private bool apnsSet_;
	private long apnsSavedUs_;
	private bool fcmSet_;
	private long fcmSavedUs_;
	private string fcmProject_ = "";
	private bool fromFile_;
	private string sealing_ = "";
	/// <summary>
	/// Readonly list exposed without a setter; callers change contents through Kitchens and Recent
	/// rather than replacing the list.
	/// </summary>
	private readonly RepeatedField<PushKitchenKey> kitchens_ = new();
	private readonly RepeatedField<PushDeliveryLine> recent_ = new();

	public static MessageParser<PushState> Parser => _parser;

	public static MessageDescriptor Descriptor => PlatformReflection.Descriptor.MessageTypes[79];

	MessageDescriptor IMessage.Descriptor => Descriptor;

	public PushState()
	{
	}

	/// <summary>
	/// The lists are cloned so adding to or removing from the copy leaves the source unchanged.
	/// </summary>
	public PushState(PushState other) : this()
	{
		settings_ = other.settings_?.Clone();
		apnsSet_ = other.apnsSet_;
		apnsSavedUs_ = other.apnsSavedUs_;
		fcmSet_ = other.fcmSet_;
		fcmSavedUs_ = other.fcmSavedUs_;
		fcmProject_ = other.fcmProject_;
		fromFile_ = other.fromFile_;
		sealing_ = other.sealing_;
		// Assigning a readonly field is allowed here because this is a constructor; it replaces
		// the empty list created by the field initializer.
		kitchens_ = other.kitchens_.Clone();
		recent_ = other.recent_.Clone();
		_unknownFields = UnknownFieldSet.Clone(other._unknownFields);
	}

	public PushState Clone() => new(this);

	public PushSettingsView? Settings { get => settings_; set => settings_ = value; }
	public bool ApnsSet { get => apnsSet_; set => apnsSet_ = value; }
	public long ApnsSavedUs { get => apnsSavedUs_; set => apnsSavedUs_ = value; }
	public bool FcmSet { get => fcmSet_; set => fcmSet_ = value; }
	public long FcmSavedUs { get => fcmSavedUs_; set => fcmSavedUs_ = value; }
	public string FcmProject { get => fcmProject_; set => fcmProject_ = ProtoPreconditions.CheckNotNull(value, "value"); }
	public bool FromFile { get => fromFile_; set => fromFile_ = value; }
	public string Sealing { get => sealing_; set => sealing_ = ProtoPreconditions.CheckNotNull(value, "value"); }
	public RepeatedField<PushKitchenKey> Kitchens => kitchens_;
	public RepeatedField<PushDeliveryLine> Recent => recent_;

	public override bool Equals(object? other) => Equals(other as PushState);

	public bool Equals(PushState? other)
	{
		if (other is null) return false;
		if (ReferenceEquals(other, this)) return true;
		if (!object.Equals(Settings, other.Settings)) return false;
		if (ApnsSet != other.ApnsSet) return false;
		if (ApnsSavedUs != other.ApnsSavedUs) return false;
		if (FcmSet != other.FcmSet) return false;
		if (FcmSavedUs != other.FcmSavedUs) return false;
		if (FcmProject != other.FcmProject) return false;
		if (FromFile != other.FromFile) return false;
		if (Sealing != other.Sealing) return false;
		// List equality is by element and in order, so the same entries in a different order are
		// unequal.
		if (!kitchens_.Equals(other.kitchens_)) return false;
		if (!recent_.Equals(other.recent_)) return false;
		return object.Equals(_unknownFields, other._unknownFields);
	}

	public override int GetHashCode()
	{
		int hash = 1;
		if (settings_ != null) hash ^= Settings!.GetHashCode();
		if (ApnsSet) hash ^= ApnsSet.GetHashCode();
		if (ApnsSavedUs != 0L) hash ^= ApnsSavedUs.GetHashCode();
		if (FcmSet) hash ^= FcmSet.GetHashCode();
		if (FcmSavedUs != 0L) hash ^= FcmSavedUs.GetHashCode();
		if (FcmProject.Length != 0) hash ^= FcmProject.GetHashCode();
		if (FromFile) hash ^= FromFile.GetHashCode();
		if (Sealing.Length != 0) hash ^= Sealing.GetHashCode();
		// The list hashes are always mixed in; an empty list still contributes its own hash value.
		hash ^= kitchens_.GetHashCode();
		hash ^= recent_.GetHashCode();
		if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
		return hash;
	}

	public override string ToString() => JsonFormatter.ToDiagnosticString(this);

	public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

	/// <summary>
	/// Field order matches field numbers 1 to 10, with the lists written after the scalars and
	/// unknown fields last.
	/// </summary>
	void IBufferMessage.InternalWriteTo(ref WriteContext output)
	{
		if (settings_ != null)
		{
			output.WriteRawTag(10);
			output.WriteMessage(Settings);
		}
		if (ApnsSet)
		{
			output.WriteRawTag(16);
			output.WriteBool(ApnsSet);
		}
		// The 64-bit values are written as plain varints, so a negative value takes 10 bytes.
		if (ApnsSavedUs != 0L)
		{
			output.WriteRawTag(24);
			output.WriteInt64(ApnsSavedUs);
		}
		if (FcmSet)
		{
			output.WriteRawTag(32);
			output.WriteBool(FcmSet);
		}
		if (FcmSavedUs != 0L)
		{
			output.WriteRawTag(40);
			output.WriteInt64(FcmSavedUs);
		}
		if (FcmProject.Length != 0)
		{
			output.WriteRawTag(50);
			output.WriteString(FcmProject);
		}
		if (FromFile)
		{
			output.WriteRawTag(56);
			output.WriteBool(FromFile);
		}
		if (Sealing.Length != 0)
		{
			output.WriteRawTag(66);
			output.WriteString(Sealing);
		}
		// An empty list writes nothing, so absent and empty lists cannot be told apart after a
		// round trip.
		kitchens_.WriteTo(ref output, _repeated_kitchens_codec);
		recent_.WriteTo(ref output, _repeated_recent_codec);
		_unknownFields?.WriteTo(ref output);
	}

	public int CalculateSize()
	{
		int size = 0;
		if (settings_ != null) size += 1 + CodedOutputStream.ComputeMessageSize(Settings);
		if (ApnsSet) size += 2;
		if (ApnsSavedUs != 0L) size += 1 + CodedOutputStream.ComputeInt64Size(ApnsSavedUs);
		if (FcmSet) size += 2;
		if (FcmSavedUs != 0L) size += 1 + CodedOutputStream.ComputeInt64Size(FcmSavedUs);
		if (FcmProject.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(FcmProject);
		if (FromFile) size += 2;
		if (Sealing.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Sealing);
		// Each list's size includes one tag and one length prefix per element, computed by the
		// same codec used for writing.
		size += kitchens_.CalculateSize(_repeated_kitchens_codec);
		size += recent_.CalculateSize(_repeated_recent_codec);
		if (_unknownFields != null) size += _unknownFields.CalculateSize();
		return size;
	}

	/// <summary>
	/// Scalars follow the same non-default-overwrites rule as in SetPushSettingsRequest; ApnsSet or
	/// FromFile cannot be turned back to false through a merge.
	/// </summary>
	public void MergeFrom(PushState other)
	{
		if (other == null) return;
		if (other.settings_ != null)
		{
			if (settings_ == null) Settings = new PushSettingsView();
			Settings!.MergeFrom(other.Settings);
		}
		if (other.ApnsSet) ApnsSet = other.ApnsSet;
		if (other.ApnsSavedUs != 0L) ApnsSavedUs = other.ApnsSavedUs;
		if (other.FcmSet) FcmSet = other.FcmSet;
		if (other.FcmSavedUs != 0L) FcmSavedUs = other.FcmSavedUs;
		if (other.FcmProject.Length != 0) FcmProject = other.FcmProject;
		if (other.FromFile) FromFile = other.FromFile;
		if (other.Sealing.Length != 0) Sealing = other.Sealing;
		// Lists are appended, not replaced, e.g. merging two entries into three gives five,
		// duplicates included.
		kitchens_.Add(other.kitchens_);
		recent_.Add(other.recent_);
		_unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
	}

	public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);

	void IBufferMessage.InternalMergeFrom(ref ParseContext input)
	{
		uint tag;
		while ((tag = input.ReadTag()) != 0)
		{
			if ((tag & 7) == 4) return;
			switch (tag)
			{
				case 10:
					if (settings_ == null) Settings = new PushSettingsView();
					input.ReadMessage(Settings);
					break;
				case 16:
					ApnsSet = input.ReadBool();
					break;
				case 24:
					ApnsSavedUs = input.ReadInt64();
					break;
				case 32:
					FcmSet = input.ReadBool();
					break;
				case 40:
					FcmSavedUs = input.ReadInt64();
					break;
				case 50:
					FcmProject = input.ReadString();
					break;
				case 56:
					FromFile = input.ReadBool();
					break;
				case 66:
					Sealing = input.ReadString();
					break;
				case 74:
					// Each tag occurrence adds one element, so repeated tags in the input append
					// to the list in input order.
					kitchens_.AddEntriesFrom(ref input, _repeated_kitchens_codec);
					break;
				case 82:
					recent_.AddEntriesFrom(ref input, _repeated_recent_codec);
					break;
				default:
					_unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
					break;
			}
		}
	}
}
