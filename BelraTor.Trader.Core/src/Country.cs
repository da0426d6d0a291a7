namespace BelraTor.Trader.Core;

/// <summary>One row of the phone country table: ISO code, both names and the dial prefix ("+964").</summary>
public sealed record Country(string Code, string Arabic, string English, string Dial)
{
    public string Name(bool arabic) => arabic ? Arabic : English;
}
