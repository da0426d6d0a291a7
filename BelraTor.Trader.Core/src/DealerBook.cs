using BelraTor.Contracts.Client.V1;

namespace BelraTor.Trader.Core;

/// <summary>
/// طلب تنفيذ ينتظر قرار الموزّع (pending_dealer) حتى يُنفَّذ أو يُرفض،
/// مع موعد مهلته وسعر الطلب الأول.
/// </summary>
public sealed class DealerRequest
{
    // حالات الطلب — نصية كما يرسلها الخادم.
    public const string Pending = "pending_dealer";
    public const string Filled = "filled";
    public const string Rejected = "rejected";

    /// <summary>
    /// A new request starts pending with empty strings, and all numeric fields are 0.
    /// </summary>
    public DealerRequest(string clientOrderId) => (ClientOrderId, Status, Reason, Description) =
        (clientOrderId, Pending, string.Empty, string.Empty);

    public string ClientOrderId { get; }
    public string Status { get; internal set; }   // pending_dealer | filled | rejected
    public long RequestId { get; internal set; }  // 0 ما لم يعيّن الخادم رقم الطلب
    public long RequestPrice { get; internal set; }
    public long DeadlineUs { get; internal set; }
    public string Reason { get; internal set; }
    public long FillPrice { get; internal set; }
    public long PositionId { get; internal set; }
    public long DealId { get; internal set; }
    public int SymbolId { get; internal set; }
    public string Description { get; internal set; }
    public Envelope Envelope { get; internal set; }
    public bool IsPending => Status == Pending;
    /// <summary>
    /// This is in the same unit as the nowTicks passed to Apply and Prune. keepMs compares directly
    /// against it.
    /// </summary>
    public long FinishedTicks { get; internal set; }
    // 0 ما دام موعد المهلة غير معروف.
    public int SecondsLeft(long serverNowUs) => DeadlineUs > 0
        ? (int)Math.Max(0, Math.Ceiling((DeadlineUs - serverNowUs) / 1e6)) : 0;
}

/// <summary>
/// سجل طلبات الموزّع مفهرسًا برقم الطلب لدى العميل: يطبّق نتائج الخادم
/// ويشذّب ما انتهى منها.
/// </summary>
public sealed class DealerBook
{
    private readonly Dictionary<string, DealerRequest> _all = [];
    public IReadOnlyCollection<DealerRequest> All => _all.Values;
    public IEnumerable<DealerRequest> Waiting => _all.Values.Where(r => r.IsPending);

    public bool TryGet(string clientOrderId, out DealerRequest request) =>
        _all.TryGetValue(clientOrderId, out request!);

    public DealerRequest Apply(OrderResult result, long nowTicks)
    {
        // A result without a status or a client order id is ignored and returns null.
        if (string.IsNullOrEmpty(result.Status) || string.IsNullOrEmpty(result.ClientOrderId)) return null;
        var known = _all.TryGetValue(result.ClientOrderId, out var entry);
        // An unknown id gets an entry even when its first result is already final, so that final
        // result is still recorded and returned.
        if (entry == null) entry = _all[result.ClientOrderId] = new DealerRequest(result.ClientOrderId);
        // نتيجة تصل بعد انتهاء طلب معروف تُنبذ ولا توقظه من جديد.
        if (known && !entry.IsPending) return null;
        // Zero means the field is absent, so only non-zero values overwrite earlier ones.
        if (result.DealingRequestId != 0) entry.RequestId = result.DealingRequestId;
        if (result.DealingDeadlineUs != 0) entry.DeadlineUs = result.DealingDeadlineUs;
        if (result.Status == DealerRequest.Pending)
        {
            // The first non-zero price is kept, and later pending updates never replace it.
            if (entry.RequestPrice == 0) entry.RequestPrice = result.Price;
            return known ? null : entry; // انتظار متكرر لطلب معروف ليس حدثًا جديدًا
        }
        // Any status other than filled is stored as rejected.
        entry.Status = result.Status == DealerRequest.Filled ? DealerRequest.Filled : DealerRequest.Rejected;
        entry.Reason = result.RejectReason;
        entry.FillPrice = result.Accepted ? result.Price : 0;
        entry.PositionId = result.PositionId;
        entry.DealId = result.DealId;
        // This starts the display window that Prune measures with keepMs.
        entry.FinishedTicks = nowTicks;
        return entry;
    }

    /// <summary>يشذّب المنتهين بعد نافذة عرضهم وما فاتته المهلة دون رسالة.</summary>
    public bool Prune(long nowTicks, long serverNowUs, long keepMs = 8_000)
    {
        // A pending request is dropped only when it has no Envelope, a known deadline, and server
        // time more than 120 s past that deadline. Pending requests with deadline 0 are never
        // pruned.
        var drop = _all.Values.Where(r => (!r.IsPending && nowTicks - r.FinishedTicks > keepMs)
                                          || (r.IsPending && r.Envelope == null
                                              && r.DeadlineUs > 0 && serverNowUs - r.DeadlineUs > 120_000_000))
                              .Select(r => r.ClientOrderId).ToList();
        // Keys are collected first because removing entries while enumerating the dictionary would
        // throw.
        foreach (var key in drop) _all.Remove(key);
        return drop.Count > 0;
    }

    public void Clear() => _all.Clear();
}
