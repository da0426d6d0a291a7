using BelraTor.Contracts.Client.V1;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraTor.Trader.Core
{
    /// <summary>
    /// Client-side money math, all in integer fixed point so the GUI shows
    /// exactly the server's numbers. One money unit = 1/100,000,000 of a
    /// unit of account currency.
    /// </summary>
    public sealed class TradeCalc
    {
        private readonly IReadOnlyDictionary<int, SymbolInfo> symbols;
        private readonly IReadOnlyDictionary<int, Quote> quotes;
        private readonly string accountCurrency;
        private readonly int leverage;

        public TradeCalc(IReadOnlyDictionary<int, SymbolInfo> symbols,
            IReadOnlyDictionary<int, Quote> quotes, string accountCurrency,
            int leverage)
        {
            this.symbols = symbols;
            this.quotes = quotes;
            this.accountCurrency = accountCurrency;
            this.leverage = leverage;
        }

        /// <summary>
        /// A positive symbol leverage overrides everything. Otherwise the account leverage is
        /// capped by the symbol's maximum, and a maximum of 0 means no cap. Example: account 500
        /// with max 100 gives 100; account 500 with max 0 gives 500.
        /// </summary>
        public static int EffectiveLeverage(SymbolInfo symbol, int accountLeverage)
        {
            if (symbol.EffectiveLeverage > 0)
                return symbol.EffectiveLeverage;
            return Math.Min(accountLeverage,
                symbol.MaxLeverage > 0 ? symbol.MaxLeverage : accountLeverage);
        }

        /// <summary>Session P&amp;L in account currency at the current quote,
        /// or null while the quote or a conversion quote is missing.</summary>
        public decimal? Profit(Position position)
            => Money(ProfitUnits(position));

        public long? ProfitUnits(Position position)
        {
            if (!symbols.TryGetValue(position.SymbolId, out var info)
                || Priced(position.SymbolId) is not { } quote)
                return null;
            // A buy closes at bid and a sell at ask, so a freshly opened position already shows
            // the spread as a loss.
            var close = position.Side == Side.Buy ? quote.Bid : quote.Ask;
            var diff = position.Side == Side.Buy
                ? close - position.OpenPrice
                : position.OpenPrice - close;
            return ProfitUnits(info, diff, position.Volume);
        }

        /// <summary>Profit in the server's unit (points × contract × volume
        /// ÷ (10^digits × 10,000)) converted to account currency.</summary>
        public decimal? Profit(SymbolInfo symbol, long priceDiff, long volume)
            => Money(ProfitUnits(symbol, priceDiff, volume));

        public long? ProfitUnits(SymbolInfo symbol, long priceDiff, long volume)
        {
            // Int128 because points × contract × volume × 10^8 overflows long. Example: 100 points
            // at 5 digits, contract 100,000, volume 10,000 (one lot on this scale) gives 10^19 /
            // 10^9 = 10^10 units, which is 100.00.
            var pending = Fixed.DivRound(
                priceDiff * (Int128)symbol.ContractSize * volume * Fixed.MoneyScale,
                (Int128)Fixed.Pow10(symbol.Digits) * Fixed.LotScale);
            return ConvertProfit(pending, symbol.ProfitCcy);
        }

        /// <summary>Unconverted raw value of diff points on a volume:
        /// points × contractSize × volume / (10^digits × 10,000) in profit
        /// currency.</summary>
        public static decimal RawValue(long points, int digits,
            long contractSize, long volume)
            => points / (decimal)Fixed.Pow10(digits)
               * contractSize * volume / Fixed.LotScale;

        /// <summary>Margin held for an open position, account currency.</summary>
        public decimal? Margin(SymbolInfo symbol, Side side, long volume)
            => Money(MarginUnits(symbol, side, volume, null));

        /// <summary>Margin for a hypothetical leg at a given open price
        /// (used by the forex calculation mode).</summary>
        public decimal? Margin(SymbolInfo symbol, Side side, long volume,
            long openPrice)
            => Money(MarginUnits(symbol, side, volume, openPrice));

        public long? MarginUnits(SymbolInfo symbol, Side side, long volume,
            long? openPrice = null)
        {
            var effective = EffectiveLeverage(symbol, leverage);
            if (effective <= 0)
                return null;
            long units;
            // Mode 1 margin scales with the entry price (volume × contract × price / leverage).
            // Every other mode ignores price.
            if (symbol.CalcMode == 1)
            {
                // With no explicit price, a buy is priced at ask and a sell at bid. A missing
                // quote becomes 0, which yields null below.
                var entry = openPrice ?? (Priced(symbol.Id) is { } quote
                    ? (side == Side.Buy ? quote.Ask : quote.Bid) : 0);
                if (entry <= 0)
                    return null;
                units = Fixed.DivRound(volume * (Int128)symbol.ContractSize
                        * entry * Fixed.MoneyScale,
                    Fixed.LotScale * (Int128)effective * Fixed.Pow10(symbol.Digits));
            }
            else
            {
                units = Fixed.DivRound(volume * (Int128)symbol.ContractSize
                        * Fixed.MoneyScale,
                    Fixed.LotScale * (Int128)effective);
            }
            return ConvertMargin(units, symbol.MarginCcy, side);
        }

        /// <summary>Account-total margin in account currency: a symbol
        /// holding both sides weighs max(buy, sell), not the sum.</summary>
        public decimal? AccountMargin(IEnumerable<Position> positions)
            => Money(AccountMarginUnits(positions));

        public long? AccountMarginUnits(IEnumerable<Position> positions)
        {
            long total = 0;
            // Per symbol, opposite sides offset each other and only the larger side counts. One
            // unknown symbol or unconvertible leg nulls the whole total instead of understating
            // it.
            foreach (var group in positions.GroupBy(p => p.SymbolId))
            {
                if (!symbols.TryGetValue(group.Key, out var info))
                    return null;
                var buy = 0L;
                var sell = 0L;
                foreach (var p in group)
                {
                    if (MarginUnits(info, p.Side, p.Volume, null) is not { } units)
                        return null;
                    if (p.Side == Side.Buy) buy += units; else sell += units;
                }
                total += Math.Max(buy, sell);
            }
            return total;
        }

        /// <summary>Spread cost of a volume: (ask - bid) in account
        /// currency. Null while quote or conversion is missing, so callers
        /// never plan on a zero estimate.</summary>
        public decimal? SpreadCost(SymbolInfo symbol, long volume)
        {
            if (Priced(symbol.Id) is not { } quote)
                return null;
            return Profit(symbol, quote.Ask - quote.Bid, volume) is { } v
                ? Math.Abs(v) : null;
        }

        /// <summary>Profit per pip of a volume in account currency.</summary>
        public decimal? PipValue(SymbolInfo symbol, long volume)
        {
            var pip = Profit(symbol, Fixed.PipPoints(symbol.Digits), volume);
            return pip is { } v ? Math.Abs(v) : null;
        }

        /// <summary>Converts an amount in <paramref name="currency"/> to
        /// account currency (rounded to nearest, ties to even).</summary>
        public decimal? ToAccount(decimal amount, string currency)
            => Money(ConvertProfit((long)Math.Round(amount * Fixed.MoneyScale,
                MidpointRounding.ToEven), currency));

        private static decimal? Money(long? units)
            => units is { } v ? v / 100_000_000m : null;

        /// <summary>
        /// A non-positive bid or ask counts as no quote, so the conversions below never divide by
        /// zero.
        /// </summary>
        private Quote? Priced(int symbolId)
            => quotes.TryGetValue(symbolId, out var quote) && quote.Bid > 0 && quote.Ask > 0
                ? quote : null;

        private long? ConvertProfit(long amount, string currency)
        {
            if (currency == accountCurrency)
                return amount;
            if (Conversion(currency, accountCurrency) is not
                (var info, var dividing, var quote))
                return null;
            var unit = Fixed.Pow10(info.Digits);
            // When dividing is true, the symbol quotes the source currency against the account
            // currency, so the amount is multiplied by the rate; otherwise it is divided. The rate
            // side follows the sign: gains always come out at the lower value and losses at the
            // larger magnitude.
            return dividing
                ? Fixed.DivRound(amount * (Int128)(amount >= 0 ? quote.Bid : quote.Ask),
                    unit)
                : Fixed.DivRound(amount * (Int128)unit,
                    amount >= 0 ? quote.Ask : quote.Bid);
        }

        private long? ConvertMargin(long amount, string currency, Side side)
        {
            if (currency == accountCurrency)
                return amount;
            if (Conversion(currency, accountCurrency) is not
                (var info, var dividing, var quote))
                return null;
            var unit = Fixed.Pow10(info.Digits);
            // The rate side follows the trade side rather than the sign. A buy leg converts at
            // whichever rate gives more margin, a sell leg at the one giving less.
            return dividing
                ? Fixed.DivRound(amount * (Int128)(side == Side.Buy ? quote.Ask : quote.Bid),
                    unit)
                : Fixed.DivRound(amount * (Int128)unit,
                    side == Side.Buy ? quote.Bid : quote.Ask);
        }

        private (SymbolInfo Info, bool Dividing, Quote Quote)? Conversion(
            string from, string to)
            => ConversionSymbol(from, to) is (var info, var dividing)
               && Priced(info.Id) is { } quote
                ? (info, dividing, quote) : null;

        /// <summary>Whether a quote of <paramref name="quoted"/> can move the money figures of
        /// <paramref name="symbol"/>: its own quote, or one converting its profit or margin
        /// currency to the account currency.</summary>
        public static bool CanReprice(SymbolInfo quoted, SymbolInfo symbol, string accountCurrency)
            => quoted.Id == symbol.Id
               || symbol.ProfitCcy != accountCurrency && ConversionSide(quoted, symbol.ProfitCcy, accountCurrency) is not null
               || symbol.MarginCcy != accountCurrency && ConversionSide(quoted, symbol.MarginCcy, accountCurrency) is not null;

        public string? MissingConversion(string from)
        {
            if (from == accountCurrency || string.IsNullOrEmpty(from))
                return null;
            // Reports the pair name when no symbol covers it, or the symbol name when one exists
            // but has no usable quote.
            if (ConversionSymbol(from, accountCurrency) is not (var info, _))
                return $"{from}/{accountCurrency}";
            return Priced(info.Id) is null ? info.Name : null;
        }

        private (SymbolInfo Info, bool Dividing)? ConversionSymbol(
            string from, string to)
        {
            // Ordering by id keeps the choice stable when several symbols match the pair.
            foreach (var symbol in symbols.Values.OrderBy(s => s.Id))
                if (ConversionSide(symbol, from, to) is { } dividing)
                    return (symbol, dividing);
            return null;
        }

        private static bool? ConversionSide(SymbolInfo symbol,
            string from, string to)
        {
            // BaseCcy/ProfitCcy are preferred. A six-letter name is split 3/3 only as a fallback.
            var (second, quote) = symbol.BaseCcy.Length > 0
                ? (symbol.BaseCcy, symbol.ProfitCcy)
                : symbol.Name.Length == 6
                    ? (symbol.Name[..3], symbol.Name[3..])
                    : (string.Empty, string.Empty);
            // True means the symbol reads from/to, so amounts multiply by its rate. False means
            // to/from, so they divide.
            if (second == from && quote == to)
                return true;
            if (second == to && quote == from)
                return false;
            return null;
        }

        /// <summary>Commission normalized to one standard lot, taken from the
        /// latest trade deal with a volume, in money units.</summary>
        public static long? CommissionPerLot(IEnumerable<Deal> deals)
        {
            // Only kinds 0 and 1 with a volume count. Using >= means that, among equal times, the
            // last one enumerated wins.
            Deal? latest = null;
            foreach (var deal in deals)
                if (deal.Kind is 0 or 1
                              && deal.Volume > 0
                              && (latest is null || deal.TimeUs >= latest.TimeUs))
                    latest = deal;
            // Scales to a 10,000-volume lot with truncating division. Example: commission -350 at
            // volume 5,000 gives 700.
            return latest is null
                ? null
                : Math.Abs(latest.Commission) * Fixed.LotScale / latest.Volume;
        }
    }
}
