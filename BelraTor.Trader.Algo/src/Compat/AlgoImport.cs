namespace BelraTor.Trader.Algo.Compat;

/// <summary>Picks the importer for a file from another platform.</summary>
public static class AlgoImport
{
    /// <summary>Larger texts are refused unread (the studio hands one over for a file past this size).</summary>
    public const int MaxChars = 2 * 1024 * 1024;

    public static ImportResult Translate(string text, string path)
    {
        if (text.Length > MaxChars)
            return new ImportResult(false, string.Empty, "unknown", [$"The file is larger than {MaxChars / (1024 * 1024)} MiB."]);
        if (CTraderImport.Looks(text)) return CTraderImport.Translate(text);
        if (MqlImport.Looks(text, path)) return MqlImport.Translate(text, path);
        return new ImportResult(false, text, "unknown", ["Neither cTrader (cAlgo.API) nor MQL4/MQL5 source."]);
    }
}
