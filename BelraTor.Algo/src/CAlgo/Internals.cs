using System.Globalization;
using BelraTor.Algo;

namespace cAlgo.API.Internals;

/// <summary>The chart's symbol as cTrader describes it.</summary>
public sealed class Symbol
{
    private readonly SymbolInfo _info;

    internal Symbol(SymbolInfo info) => _info = info;

    /// <summary>A pip is ten points on a symbol quoted to 3 or 5 decimals, else one point.</summary>
    public double PipSize => _info.Digits is 3 or 5 ? _info.PointSize * 10 : _info.PointSize;

    internal static string Format(string message, object[] parameters) =>
        parameters.Length == 0 ? message : string.Format(CultureInfo.InvariantCulture, message, parameters);
}
