namespace BelraTor.Trader.Windows.Services;

/// <summary>The brokers' logos, fetched from the directory and kept by their SHA-256 in a folder.</summary>
public sealed partial class BrokerLogos
{
}
