using BelraTor.Contracts.Client.V1;
namespace BelraTor.Trader.Core;

public static class OrderRules {
	public static bool IsBuy(OrderType type) => type is OrderType.BuyLimit or OrderType.BuyStop or OrderType.BuyStopLimit;
	public static Side SideOf(OrderType type) => IsBuy(type) ? Side.Buy : Side.Sell;
	public static bool IsStopLimit(OrderType type) => type is OrderType.BuyStopLimit or OrderType.SellStopLimit;
	/// <summary>A Stop Limit with a stop-limit price measures from it; any other order from its price.</summary>
	public static long StopsReference(PendingOrder order)
		=> IsStopLimit(order.OrderType) && order.StopLimitPrice > 0 ? order.StopLimitPrice : order.Price;
	/// <summary>Stop Limit conditions: the stop against the market, a limit present, and the stops against the limit.</summary>
	public static StopLimitProblem CheckStopLimit(OrderType type, long stop, long limit, long sl, long tp, long bid, long ask) {
		// Any type other than BuyStopLimit is checked as a sell.
		var isBuy = type == OrderType.BuyStopLimit;
		// A Buy Stop Limit reads its stop against the Ask, a Sell Stop Limit against the Bid
		if (isBuy ? stop <= ask : stop <= 0 || stop >= bid)
			return isBuy ? StopLimitProblem.BuyStopNotAboveAsk : StopLimitProblem.SellStopNotUnderBid;
		if (limit <= 0) return StopLimitProblem.NoLimit;
		// Stops are measured from the limit, not the stop. A buy limited at 11000 needs its
		// stop-loss below 11000.
		return StopsValid(isBuy, limit, sl, tp) ? StopLimitProblem.None : StopLimitProblem.StopsAgainstLimit;
	}
	/// <summary>A zero level is unset; a buy's stop-loss sits below the reference and its take-profit above, a sell's the other way round.</summary>
	public static bool StopsValid(bool isBuy, long reference, long sl, long tp) {
		// A negative level is never valid on either side.
		if (sl < 0 || tp < 0) return false;
		return isBuy ? (sl == 0 || sl < reference) && (tp == 0 || tp > reference)
			: (sl == 0 || sl > reference) && (tp == 0 || tp < reference);
	}
	/// <summary>Buy when the levels suit a buy at the Bid or suit neither side, otherwise Sell.</summary>
	public static Side MarketSideForStops(long bid, long ask, long sl, long tp)
		=> StopsValid(true, bid, sl, tp) ? Side.Buy
		: StopsValid(false, ask, sl, tp) ? Side.Sell
		: Side.Buy;
	/// <summary>The distance from entry to level in the side's profit direction.</summary>
	public static long ProfitDistance(bool isBuy, long entry, long level) => isBuy ? level - entry : entry - level;
	/// <summary>Limits and stops must sit on their side of the market; any other type passes.</summary>
	public static bool PendingPriceValid(OrderType type, long price, long bid, long ask) => type switch {
		OrderType.BuyLimit => price > 0 && price < ask,
		OrderType.BuyStop => price > ask,
		OrderType.SellLimit => price > bid,
		OrderType.SellStop => price > 0 && price < bid,
		OrderType.BuyStopLimit => price > ask,
		OrderType.SellStopLimit => price > 0 && price < bid,
		_ => true
	};
	/// <summary>
	/// A step of 0 means any volume between the bounds passes.
	/// </summary>
	public static bool VolumeValid(long volume, long min, long max, long step) => volume >= min && volume <= max && (step == 0 || volume % step == 0);
	/// <summary>Risk-based volume: account risk over the loss per lot, on a 0.0001 lot grid floored to the broker's step, capped at the maximum; null below the minimum.</summary>
	public static long? VolumeForRisk(decimal riskMoney, decimal lossPerLot, long min, long max, long step) {
		if (riskMoney <= 0 || lossPerLot <= 0) return null;
		// Volume is counted in 0.0001 lot. Risk 50 over a loss of 200 per lot gives 0.25 lot, so
		// raw is 2500; with step 1000 that floors to 2000.
		var raw = (long)Math.Floor(riskMoney / lossPerLot * Fixed.LotScale);
		var snapped = step > 0 ? raw / step * step : raw;
		// Below the minimum gives null instead of rounding up to the minimum.
		return snapped >= min ? Math.Min(snapped, max) : null;
	}
	/// <summary>Risk division in whole money units; the result saturates at the largest volume rather than overflowing.</summary>
	public static long? VolumeForRiskUnits(long riskUnits, long lossPerLotUnits, long min, long max, long step) {
		if (riskUnits <= 0 || lossPerLotUnits <= 0) return null;
		// Int128 keeps riskUnits * 10000 from overflowing before the division. The result is then
		// capped to fit a long.
		var raw = (long)Int128.Min((Int128)riskUnits * Fixed.LotScale / lossPerLotUnits, long.MaxValue);
		var snapped = step > 0 ? raw / step * step : raw;
		return snapped >= min ? Math.Min(snapped, max) : null;
	}
	/// <summary>A first protective stop 10 pips from the market, direction from the order type.</summary>
	public static long FirstStop(bool up, long bid, long ask, int digits) => up
		? ask + Fixed.PipPoints(digits) * 10 : bid - Fixed.PipPoints(digits) * 10;
	/// <summary>A partial close's volume: the share the percentage names, floored to the broker step, accepted only while a remainder stays tradeable.</summary>
	public static long? PartialShare(long positionVolume, int percent, long min, long step) {
		// Integer division floors the share: 15000 at 33% gives 4950, and step 1000 floors that to
		// 4000.
		var amount = positionVolume * percent / 100;
		var snapped = step > 0 ? amount / step * step : amount;
		// The share must stay below the position, so 100% yields null.
		return snapped >= min && snapped < positionVolume && CloseVolumeValid(snapped, positionVolume, min, step) ? snapped : null;
	}
	/// <summary>The close-volume checks: positive, within the position and on the broker step.</summary>
	public static bool CloseVolumeValid(long volume, long positionVolume, long min, long step) {
		var remainder = positionVolume - volume;
		if (volume <= 0 || remainder < 0 || step != 0 && volume % step != 0) return false;
		// What stays open must be nothing or at least the minimum volume
		return remainder == 0 || remainder >= min;
	}
	/// <summary>
	/// The volume is floored to the step, raised to the minimum, then capped. When min exceeds max,
	/// max wins.
	/// </summary>
	public static long ClampVolume(long volume, long min, long max, long step) => Math.Min(Math.Max(step > 0 ? volume / step * step : volume, min), max);
	/// <summary>Level stops sit a point distance from the open: stop-loss below a buy and above a sell, take-profit the other way round.</summary>
	public static long StopPrice(long entry, bool isBuy, bool isStopLoss, long points)
		=> isBuy != isStopLoss ? entry + points : entry - points;
	/// <summary>Whether a level is the stop-loss of the side it names: below the entry is a buy's, above it a sell's.</summary>
	public static bool IsStopLossSide(bool isBuy, long entry, long level) => isBuy ? level < entry : level > entry;
	/// <summary>
	/// A null or empty reason maps to Reject_Unknown.
	/// </summary>
	public static string RejectKey(string reason) => string.IsNullOrEmpty(reason) ? "Reject_Unknown" : "Reject_" + reason;
}
