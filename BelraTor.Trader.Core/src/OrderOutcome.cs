namespace BelraTor.Trader.Core;

/// <summary>
/// How a single control request ended. The API maps this onto the HTTP response.
/// For a failed attempt the price is the <em>requested</em> one that did not fill,
/// which is what the operator needs to see ("moved away from the only place I'd take it").
/// </summary>
public sealed record OrderOutcome(
	bool Accepted,
	string Reason,
	long Price,
	long PositionId,
	long OrderId,
	long DealId,
	int RoundTripMs,
	long InsideKitchenUs,
	string Status = "")
{
	/// <summary>
	/// A conditional/pending order is now resting on the ladder. It is <em>not</em> an
	/// execution: no position is open yet, so <see cref="PositionId"/>/<see cref="DealId"/>
	/// are 0. The API maps this onto HTTP 202 (Accepted-for-later), not 200.
	/// </summary>
	public bool AwaitingDealer => Status == "pending_dealer";

	/// <summary>
	/// Every number is 0 and Status is empty, so AwaitingDealer is false and only Reason says why
	/// it failed.
	/// </summary>
	public static OrderOutcome Failed(string reason) => new(false, reason, 0, 0, 0, 0, 0, 0);
}
