using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace BelraTor.Contracts.Crm.V1
{
    // Messages for the prop-firm rule matrix.
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class SetPropRuleRequest : IMessage<SetPropRuleRequest>, IEquatable<SetPropRuleRequest>, IDeepCloneable<SetPropRuleRequest>, IBufferMessage
    {
        private static readonly MessageParser<SetPropRuleRequest> _parser = new MessageParser<SetPropRuleRequest>(() => new SetPropRuleRequest());
        private UnknownFieldSet _unknownFields;

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public static MessageParser<SetPropRuleRequest> Parser { get { return _parser; } }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public static MessageDescriptor Descriptor
        {
            get { return CrmReflection.Descriptor.MessageTypes[40]; }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public SetPropRuleRequest()
        {
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public SetPropRuleRequest(SetPropRuleRequest other) : this()
        {
            requestId_ = other.requestId_;
            login_ = other.login_;
            phase_ = other.phase_;
            kind_ = other.kind_;
            maxDailyLoss_ = other.maxDailyLoss_;
            maxTotalLoss_ = other.maxTotalLoss_;
            profitTarget_ = other.profitTarget_;
            minTradingDays_ = other.minTradingDays_;
            dayStartMinute_ = other.dayStartMinute_;
            dailyBase_ = other.dailyBase_;
            profitSplit_ = other.profitSplit_;
            totalLossMode_ = other.totalLossMode_;
            trailingLockAtStart_ = other.trailingLockAtStart_;
            maxDurationDays_ = other.maxDurationDays_;
            weekendRule_ = other.weekendRule_;
            weekendCloseMinute_ = other.weekendCloseMinute_;
            newsRule_ = other.newsRule_;
            consistencyPercent_ = other.consistencyPercent_;
            payoutIntervalDays_ = other.payoutIntervalDays_;
            minPayout_ = other.minPayout_;
            minTradingDaysPerPayout_ = other.minTradingDaysPerPayout_;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public SetPropRuleRequest Clone()
        {
            return new SetPropRuleRequest(this);
        }

        public const int RequestIdFieldNumber = 1;
        private string requestId_ = "";
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public string RequestId
        {
            get { return requestId_; }
            set { requestId_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public const int LoginFieldNumber = 2;
        private long login_;
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public long Login
        {
            get { return login_; }
            set { login_ = value; }
        }

        public const int PhaseFieldNumber = 3;
        private int phase_;
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public int Phase
        {
            get { return phase_; }
            set { phase_ = value; }
        }

        public const int KindFieldNumber = 4;
        private string kind_ = "";
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public string Kind
        {
            get { return kind_; }
            set { kind_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public const int MaxDailyLossFieldNumber = 5;
        private string maxDailyLoss_ = "";
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public string MaxDailyLoss
        {
            get { return maxDailyLoss_; }
            set { maxDailyLoss_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public const int MaxTotalLossFieldNumber = 6;
        private string maxTotalLoss_ = "";
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public string MaxTotalLoss
        {
            get { return maxTotalLoss_; }
            set { maxTotalLoss_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public const int ProfitTargetFieldNumber = 7;
        private string profitTarget_ = "";
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public string ProfitTarget
        {
            get { return profitTarget_; }
            set { profitTarget_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public const int MinTradingDaysFieldNumber = 8;
        private int minTradingDays_;
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public int MinTradingDays
        {
            get { return minTradingDays_; }
            set { minTradingDays_ = value; }
        }

        public const int DayStartMinuteFieldNumber = 9;
        private int dayStartMinute_;
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public int DayStartMinute
        {
            get { return dayStartMinute_; }
            set { dayStartMinute_ = value; }
        }

        public const int DailyBaseFieldNumber = 10;
        private string dailyBase_ = "";
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public string DailyBase
        {
            get { return dailyBase_; }
            set { dailyBase_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public const int ProfitSplitFieldNumber = 11;
        private string profitSplit_ = "";
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public string ProfitSplit
        {
            get { return profitSplit_; }
            set { profitSplit_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public const int TotalLossModeFieldNumber = 12;
        private string totalLossMode_ = "";
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public string TotalLossMode
        {
            get { return totalLossMode_; }
            set { totalLossMode_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public const int TrailingLockAtStartFieldNumber = 13;
        private bool trailingLockAtStart_;
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public bool TrailingLockAtStart
        {
            get { return trailingLockAtStart_; }
            set { trailingLockAtStart_ = value; }
        }

        public const int MaxDurationDaysFieldNumber = 14;
        private int maxDurationDays_;
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public int MaxDurationDays
        {
            get { return maxDurationDays_; }
            set { maxDurationDays_ = value; }
        }

        public const int WeekendRuleFieldNumber = 15;
        private string weekendRule_ = "";
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public string WeekendRule
        {
            get { return weekendRule_; }
            set { weekendRule_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public const int WeekendCloseMinuteFieldNumber = 16;
        private int weekendCloseMinute_;
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public int WeekendCloseMinute
        {
            get { return weekendCloseMinute_; }
            set { weekendCloseMinute_ = value; }
        }

        public const int NewsRuleFieldNumber = 17;
        private string newsRule_ = "";
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public string NewsRule
        {
            get { return newsRule_; }
            set { newsRule_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public const int ConsistencyPercentFieldNumber = 18;
        private string consistencyPercent_ = "";
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public string ConsistencyPercent
        {
            get { return consistencyPercent_; }
            set { consistencyPercent_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public const int PayoutIntervalDaysFieldNumber = 19;
        private int payoutIntervalDays_;
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public int PayoutIntervalDays
        {
            get { return payoutIntervalDays_; }
            set { payoutIntervalDays_ = value; }
        }

        public const int MinPayoutFieldNumber = 20;
        private string minPayout_ = "";
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public string MinPayout
        {
            get { return minPayout_; }
            set { minPayout_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public const int MinTradingDaysPerPayoutFieldNumber = 21;
        private int minTradingDaysPerPayout_;
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public int MinTradingDaysPerPayout
        {
            get { return minTradingDaysPerPayout_; }
            set { minTradingDaysPerPayout_ = value; }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            return Equals(other as SetPropRuleRequest);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public bool Equals(SetPropRuleRequest other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(other, this)) return true;
            if (RequestId != other.RequestId) return false;
            if (Login != other.Login) return false;
            if (Phase != other.Phase) return false;
            if (Kind != other.Kind) return false;
            if (MaxDailyLoss != other.MaxDailyLoss) return false;
            if (MaxTotalLoss != other.MaxTotalLoss) return false;
            if (ProfitTarget != other.ProfitTarget) return false;
            if (MinTradingDays != other.MinTradingDays) return false;
            if (DayStartMinute != other.DayStartMinute) return false;
            if (DailyBase != other.DailyBase) return false;
            if (ProfitSplit != other.ProfitSplit) return false;
            if (TotalLossMode != other.TotalLossMode) return false;
            if (TrailingLockAtStart != other.TrailingLockAtStart) return false;
            if (MaxDurationDays != other.MaxDurationDays) return false;
            if (WeekendRule != other.WeekendRule) return false;
            if (WeekendCloseMinute != other.WeekendCloseMinute) return false;
            if (NewsRule != other.NewsRule) return false;
            if (ConsistencyPercent != other.ConsistencyPercent) return false;
            if (PayoutIntervalDays != other.PayoutIntervalDays) return false;
            if (MinPayout != other.MinPayout) return false;
            if (MinTradingDaysPerPayout != other.MinTradingDaysPerPayout) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            int hash = 1;
            if (RequestId.Length != 0) hash ^= RequestId.GetHashCode();
            if (Login != 0L) hash ^= Login.GetHashCode();
            if (Phase != 0) hash ^= Phase.GetHashCode();
            if (Kind.Length != 0) hash ^= Kind.GetHashCode();
            if (MaxDailyLoss.Length != 0) hash ^= MaxDailyLoss.GetHashCode();
            if (MaxTotalLoss.Length != 0) hash ^= MaxTotalLoss.GetHashCode();
            if (ProfitTarget.Length != 0) hash ^= ProfitTarget.GetHashCode();
            if (MinTradingDays != 0) hash ^= MinTradingDays.GetHashCode();
            if (DayStartMinute != 0) hash ^= DayStartMinute.GetHashCode();
            if (DailyBase.Length != 0) hash ^= DailyBase.GetHashCode();
            if (ProfitSplit.Length != 0) hash ^= ProfitSplit.GetHashCode();
            if (TotalLossMode.Length != 0) hash ^= TotalLossMode.GetHashCode();
            if (TrailingLockAtStart) hash ^= TrailingLockAtStart.GetHashCode();
            if (MaxDurationDays != 0) hash ^= MaxDurationDays.GetHashCode();
            if (WeekendRule.Length != 0) hash ^= WeekendRule.GetHashCode();
            if (WeekendCloseMinute != 0) hash ^= WeekendCloseMinute.GetHashCode();
            if (NewsRule.Length != 0) hash ^= NewsRule.GetHashCode();
            if (ConsistencyPercent.Length != 0) hash ^= ConsistencyPercent.GetHashCode();
            if (PayoutIntervalDays != 0) hash ^= PayoutIntervalDays.GetHashCode();
            if (MinPayout.Length != 0) hash ^= MinPayout.GetHashCode();
            if (MinTradingDaysPerPayout != 0) hash ^= MinTradingDaysPerPayout.GetHashCode();
            if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
            return hash;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            if (RequestId.Length != 0)
            {
                output.WriteRawTag(10);
                output.WriteString(RequestId);
            }
            if (Login != 0L)
            {
                output.WriteRawTag(16);
                output.WriteInt64(Login);
            }
            if (Phase != 0)
            {
                output.WriteRawTag(24);
                output.WriteInt32(Phase);
            }
            if (Kind.Length != 0)
            {
                output.WriteRawTag(34);
                output.WriteString(Kind);
            }
            if (MaxDailyLoss.Length != 0)
            {
                output.WriteRawTag(42);
                output.WriteString(MaxDailyLoss);
            }
            if (MaxTotalLoss.Length != 0)
            {
                output.WriteRawTag(50);
                output.WriteString(MaxTotalLoss);
            }
            if (ProfitTarget.Length != 0)
            {
                output.WriteRawTag(58);
                output.WriteString(ProfitTarget);
            }
            if (MinTradingDays != 0)
            {
                output.WriteRawTag(64);
                output.WriteInt32(MinTradingDays);
            }
            if (DayStartMinute != 0)
            {
                output.WriteRawTag(72);
                output.WriteInt32(DayStartMinute);
            }
            if (DailyBase.Length != 0)
            {
                output.WriteRawTag(82);
                output.WriteString(DailyBase);
            }
            if (ProfitSplit.Length != 0)
            {
                output.WriteRawTag(90);
                output.WriteString(ProfitSplit);
            }
            if (TotalLossMode.Length != 0)
            {
                output.WriteRawTag(98);
                output.WriteString(TotalLossMode);
            }
            if (TrailingLockAtStart)
            {
                output.WriteRawTag(104);
                output.WriteBool(TrailingLockAtStart);
            }
            if (MaxDurationDays != 0)
            {
                output.WriteRawTag(112);
                output.WriteInt32(MaxDurationDays);
            }
            if (WeekendRule.Length != 0)
            {
                output.WriteRawTag(122);
                output.WriteString(WeekendRule);
            }
            if (WeekendCloseMinute != 0)
            {
                output.WriteRawTag(128, 1);
                output.WriteInt32(WeekendCloseMinute);
            }
            if (NewsRule.Length != 0)
            {
                output.WriteRawTag(138, 1);
                output.WriteString(NewsRule);
            }
            if (ConsistencyPercent.Length != 0)
            {
                output.WriteRawTag(146, 1);
                output.WriteString(ConsistencyPercent);
            }
            if (PayoutIntervalDays != 0)
            {
                output.WriteRawTag(152, 1);
                output.WriteInt32(PayoutIntervalDays);
            }
            if (MinPayout.Length != 0)
            {
                output.WriteRawTag(162, 1);
                output.WriteString(MinPayout);
            }
            if (MinTradingDaysPerPayout != 0)
            {
                output.WriteRawTag(168, 1);
                output.WriteInt32(MinTradingDaysPerPayout);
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
            if (RequestId.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(RequestId);
            if (Login != 0L) size += 1 + CodedOutputStream.ComputeInt64Size(Login);
            if (Phase != 0) size += 1 + CodedOutputStream.ComputeInt32Size(Phase);
            if (Kind.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Kind);
            if (MaxDailyLoss.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(MaxDailyLoss);
            if (MaxTotalLoss.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(MaxTotalLoss);
            if (ProfitTarget.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(ProfitTarget);
            if (MinTradingDays != 0) size += 1 + CodedOutputStream.ComputeInt32Size(MinTradingDays);
            if (DayStartMinute != 0) size += 1 + CodedOutputStream.ComputeInt32Size(DayStartMinute);
            if (DailyBase.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(DailyBase);
            if (ProfitSplit.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(ProfitSplit);
            if (TotalLossMode.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(TotalLossMode);
            if (TrailingLockAtStart) size += 1 + 1;
            if (MaxDurationDays != 0) size += 1 + CodedOutputStream.ComputeInt32Size(MaxDurationDays);
            if (WeekendRule.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(WeekendRule);
            if (WeekendCloseMinute != 0) size += 2 + CodedOutputStream.ComputeInt32Size(WeekendCloseMinute);
            if (NewsRule.Length != 0) size += 2 + CodedOutputStream.ComputeStringSize(NewsRule);
            if (ConsistencyPercent.Length != 0) size += 2 + CodedOutputStream.ComputeStringSize(ConsistencyPercent);
            if (PayoutIntervalDays != 0) size += 2 + CodedOutputStream.ComputeInt32Size(PayoutIntervalDays);
            if (MinPayout.Length != 0) size += 2 + CodedOutputStream.ComputeStringSize(MinPayout);
            if (MinTradingDaysPerPayout != 0) size += 2 + CodedOutputStream.ComputeInt32Size(MinTradingDaysPerPayout);
            if (_unknownFields != null) size += _unknownFields.CalculateSize();
            return size;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public void MergeFrom(SetPropRuleRequest other)
        {
            if (other == null) return;
            if (other.RequestId.Length != 0) RequestId = other.RequestId;
            if (other.Login != 0L) Login = other.Login;
            if (other.Phase != 0) Phase = other.Phase;
            if (other.Kind.Length != 0) Kind = other.Kind;
            if (other.MaxDailyLoss.Length != 0) MaxDailyLoss = other.MaxDailyLoss;
            if (other.MaxTotalLoss.Length != 0) MaxTotalLoss = other.MaxTotalLoss;
            if (other.ProfitTarget.Length != 0) ProfitTarget = other.ProfitTarget;
            if (other.MinTradingDays != 0) MinTradingDays = other.MinTradingDays;
            if (other.DayStartMinute != 0) DayStartMinute = other.DayStartMinute;
            if (other.DailyBase.Length != 0) DailyBase = other.DailyBase;
            if (other.ProfitSplit.Length != 0) ProfitSplit = other.ProfitSplit;
            if (other.TotalLossMode.Length != 0) TotalLossMode = other.TotalLossMode;
            if (other.TrailingLockAtStart) TrailingLockAtStart = other.TrailingLockAtStart;
            if (other.MaxDurationDays != 0) MaxDurationDays = other.MaxDurationDays;
            if (other.WeekendRule.Length != 0) WeekendRule = other.WeekendRule;
            if (other.WeekendCloseMinute != 0) WeekendCloseMinute = other.WeekendCloseMinute;
            if (other.NewsRule.Length != 0) NewsRule = other.NewsRule;
            if (other.ConsistencyPercent.Length != 0) ConsistencyPercent = other.ConsistencyPercent;
            if (other.PayoutIntervalDays != 0) PayoutIntervalDays = other.PayoutIntervalDays;
            if (other.MinPayout.Length != 0) MinPayout = other.MinPayout;
            if (other.MinTradingDaysPerPayout != 0) MinTradingDaysPerPayout = other.MinTradingDaysPerPayout;
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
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
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    case 10:
                        RequestId = input.ReadString();
                        break;
                    case 16:
                        Login = input.ReadInt64();
                        break;
                    case 24:
                        Phase = input.ReadInt32();
                        break;
                    case 34:
                        Kind = input.ReadString();
                        break;
                    case 42:
                        MaxDailyLoss = input.ReadString();
                        break;
                    case 50:
                        MaxTotalLoss = input.ReadString();
                        break;
                    case 58:
                        ProfitTarget = input.ReadString();
                        break;
                    case 64:
                        MinTradingDays = input.ReadInt32();
                        break;
                    case 72:
                        DayStartMinute = input.ReadInt32();
                        break;
                    case 82:
                        DailyBase = input.ReadString();
                        break;
                    case 90:
                        ProfitSplit = input.ReadString();
                        break;
                    case 98:
                        TotalLossMode = input.ReadString();
                        break;
                    case 104:
                        TrailingLockAtStart = input.ReadBool();
                        break;
                    case 112:
                        MaxDurationDays = input.ReadInt32();
                        break;
                    case 122:
                        WeekendRule = input.ReadString();
                        break;
                    case 128:
                        WeekendCloseMinute = input.ReadInt32();
                        break;
                    case 138:
                        NewsRule = input.ReadString();
                        break;
                    case 146:
                        ConsistencyPercent = input.ReadString();
                        break;
                    case 152:
                        PayoutIntervalDays = input.ReadInt32();
                        break;
                    case 162:
                        MinPayout = input.ReadString();
                        break;
                    case 168:
                        MinTradingDaysPerPayout = input.ReadInt32();
                        break;
                }
            }
        }
    }
}
