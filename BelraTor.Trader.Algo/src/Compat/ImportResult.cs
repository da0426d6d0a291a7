namespace BelraTor.Trader.Algo.Compat;

/// <summary>A translated file: the C# source (or the untouched input on failure), where it came from ("cTrader", "MQL4", "MQL5") and what the user should know.</summary>
public sealed record ImportResult(bool Success, string Source, string From, IReadOnlyList<string> Notes);
