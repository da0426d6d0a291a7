namespace BelraTor.Trader.Core.Charts;
/// What the volume calculation works from.
public enum PositionAccountSource { Live, Virtual }
/// How the risk is given.
public enum PositionRiskMode { PercentOfBalance, PercentOfEquity, Money, Lots, FixedLots = Lots, FixedVolume = Lots }
/// The Long/Short Position panel preferences.
public sealed class PositionToolSettings {
  public PositionAccountSource Source { get; set; } = PositionAccountSource.Live;
  /// The virtual account balance.
  public long AccountSize { get; set; } = 1_000_000_000_000;
  public PositionRiskMode RiskMode { get; set; } = PositionRiskMode.PercentOfBalance;
  /// <summary>
  /// Its meaning follows RiskMode: a percentage, an amount of money, or lots.
  /// </summary>
  public long Risk { get; set; } = 100;
  public bool LockRatio { get; set; }
  public bool Compact { get; set; }
  public bool AlwaysShowStats { get; set; } = true;
  /// <summary>
  /// A shallow copy is enough because every property is an enum, a long or a bool.
  /// </summary>
  public PositionToolSettings Copy() => (PositionToolSettings)MemberwiseClone();
}
