namespace BelraTor.Trader.Windows.Algo;

/// <summary>Tracks the studio's unsaved edits and asks to save them before they are replaced.</summary>
public sealed partial class StudioDraft
{
}
