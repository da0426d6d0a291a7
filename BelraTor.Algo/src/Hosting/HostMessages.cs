using System.Collections.Generic;
using System.Text.Json.Serialization;

// Persistent-host wire protocol. Property names are already PascalCase,
// so no serializer-level naming policy is needed.

namespace BelraTor.Algo.Hosting;

/* A resting or executed order, identified by Id. */
public sealed record OrderDto(long Id, string Symbol, int Side, int Kind, long Volume,
                              long Price, long Sl, long Tp, string Label, bool Mine);

/* Account state with its open positions and orders. */
public sealed record AccountDto(long Balance, long Equity, long Margin, long FreeMargin,
                                string Currency, int Leverage, PositionDto[] Positions, OrderDto[] Orders);

/* First message: strategy parameters, symbol, initial bars and account. */
public sealed record StartMsg(Dictionary<string, double> Params, SymbolDto Symbol,
                              string Timeframe, BarDto[] Bars, AccountDto Account,
                              long TimeMs, bool Backtest);

/* New bars for the series, starting at index `From`, with the current quote. */
public sealed record BarsMsg(int From, BarDto[] Bars, long Bid, long Ask, long TimeMs);

/* One live tick with the current account state. */
public sealed record TickMsg(long TimeMs, long Bid, long Ask, AccountDto Account);
