using BelraTor.Contracts.Client.V1;

namespace BelraTor.Trader.Core;

/// <summary>تعرّض أصل: الصافي بالأصل وعدد المساهمات فيه.</summary>
public sealed record ExposureLine(string Asset, decimal Amount, int Positions);

/// <summary>
/// جدول تعرّض الحساب لكل أصل — منطق نقي لا واجهة فيه. يُحسب من المراكز
/// وتفاصيل رموزها: عملة الأساس بإشارة الاتجاه مقدار الحجم بالعقود، وعملة
/// الربح بعكسها مضروبًا في سعر الفتح. الحجم بوحدات 1/10000 من العقد.
/// </summary>
public static class Exposure
{
    public static IReadOnlyList<ExposureLine> Compute(
        IEnumerable<Position> positions, IReadOnlyDictionary<int, SymbolInfo> symbols)
    {
        var amounts = new Dictionary<string, decimal>(StringComparer.Ordinal);
        var counts = new Dictionary<string, int>(StringComparer.Ordinal);
        void Add(string asset, decimal amount)
        {
            amounts[asset] = amounts.GetValueOrDefault(asset) + amount;
            counts[asset] = counts.GetValueOrDefault(asset) + 1;
        }
        foreach (var position in positions)
            if (symbols.TryGetValue(position.SymbolId, out var symbol) && symbol.BaseCcy.Length > 0)
            {
                var sign = position.Side == Side.Buy ? 1 : -1;
                // Example: Volume 15000 is 1.5 contracts, and with ContractSize 100000 that is
                // 150000 of the base currency.
                var baseAmount = position.Volume / 10_000m * symbol.ContractSize;
                var profitAmount = baseAmount * position.OpenPrice / Fixed.Pow10(symbol.Digits);
                Add(symbol.BaseCcy, sign * baseAmount);
                // The profit currency moves against the base, so a buy adds base and subtracts
                // profit. Each position adds a count to both assets, so Positions counts
                // contributions rather than distinct positions.
                Add(symbol.ProfitCcy, -sign * profitAmount);
            }
        // The largest absolute net comes first whatever its sign, and ties keep first-seen order.
        return [.. amounts.Select(a => new ExposureLine(a.Key, a.Value, counts[a.Key]))
            .OrderByDescending(l => Math.Abs(l.Amount))];
    }
}
