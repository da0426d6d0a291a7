using BelraTor.Contracts.Client.V1;

namespace BelraTor.Trader.Algo;

/// <summary>A trade from a back-test; times in milliseconds.</summary>
public sealed record BacktestTrade(long PositionId, Side Side, long Volume, long OpenPrice, long ClosePrice, long OpenMs, long CloseMs, long Profit, string Reason);
