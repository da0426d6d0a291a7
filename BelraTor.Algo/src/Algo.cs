/*
 * Base for scripts: exposes the shared context's market data, indicators, storage and logging as
 * protected members, each read through Context at the moment it is used.
 */
namespace BelraTor.Algo;

/// <summary>Shared behavior: market data, indicators, logging, and per-script storage.</summary>
public abstract class Algo
{
    /// <summary>
    /// Null until assigned; every member here reads through it, so using any of them before
    /// assignment throws.
    /// </summary>
    internal AlgoContext Context { get; set; } = null!;

    /// <summary>Possibly incomplete candles, oldest first.</summary>
    protected Bars Bars => Context.Bars;
    protected SymbolInfo Symbol => Context.Symbol;
    protected DateTime Time => Context.Time;
    protected bool IsBacktesting => Context.IsBacktesting;
    protected Indicators Indicators => Context.Indicators;
    protected Storage Storage => Context.Storage;

    protected void Print(string message) => Context.Print(message);
    protected void Print(object value) => Context.Print(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty);
}
