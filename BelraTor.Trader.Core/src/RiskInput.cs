/*
 * Carries the inputs for one risk calculation: the side, the price levels, the money amounts per
 * lot, and the volume limits.
 */
namespace BelraTor.Trader.Core;

public sealed record RiskInput {
	public required bool IsLong { get; init; }
	public required long Entry { get; init; }
	public required long Stop { get; init; }
	public required long Target { get; init; }
	public required long RiskMoney { get; init; }
	/// <summary>
	/// If left unset, this defaults to zero, and FreeMargin defaults to null, which is distinct
	/// from a zero margin.
	/// </summary>
	public long FixedVolume { get; init; }
	public required long LossPerLot { get; init; }
	public required long ProfitPerLot { get; init; }
	public long CommissionPerLot { get; init; }
	public long MarginPerLot { get; init; }
	public long? FreeMargin { get; init; }
	public required long AccountSize { get; init; }
	public required long MinVolume { get; init; }
	public required long MaxVolume { get; init; }
	public required long VolumeStep { get; init; }
}
