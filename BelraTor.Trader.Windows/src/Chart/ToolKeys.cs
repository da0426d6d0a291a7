using System.Windows.Input;
using BelraTor.Trader.Core.Charts;

namespace BelraTor.Trader.Windows.Chart;

/// <summary>The drawing-tool shortcuts — Alt+key / Alt+Shift+key (not a lone key, which types).</summary>
public static class ToolKeys
{
	/// <summary>Every shortcut: key, Shift, tool.</summary>
	public static readonly (Key Key, bool Shift, DrawingKind Tool)[] All =
	[
		(Key.T, false, DrawingKind.TrendLine), // trend line, the TradingView way
		(Key.H, false, DrawingKind.HorizontalLine),
		(Key.J, false, DrawingKind.HorizontalRay),
		(Key.V, false, DrawingKind.VerticalLine),
		(Key.C, false, DrawingKind.CrossLine),
		(Key.F, false, DrawingKind.FibRetracement),
		(Key.R, true, DrawingKind.Rectangle),
	];

	/// <summary>The tool a key arms, or null.</summary>
	public static DrawingKind? Tool(Key key, bool shift)
	{
		// A miss returns the all-default tuple; no entry matches it, because every entry has a
		// real key, so that tuple reads as "no tool".
		var hit = All.FirstOrDefault(k => k.Key == key && k.Shift == shift);
		return hit.Key == default && !hit.Shift && hit.Tool == default
			? null
			: hit.Tool;
	}

	/// <summary>The shortcut for a tool, e.g. "Alt+T", or null.</summary>
	public static string? Gesture(DrawingKind tool)
	{
		// If a tool were listed twice, the first entry wins; the key's enum name gives the text,
		// e.g. (Key.R, true) → "Alt+Shift+R".
		var hit = All.FirstOrDefault(k => k.Tool == tool);
		return hit.Key == default && !hit.Shift && hit.Tool == default
			? null
			: (hit.Shift ? "Alt+Shift+" : "Alt+") + hit.Key;
	}
}
