namespace BelraTor.Trader.Windows.Algo;

/// <summary>The Algo Studio's code editor.</summary>
public sealed partial class CodeEditor
{
}
