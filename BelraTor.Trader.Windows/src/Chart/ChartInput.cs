namespace BelraTor.Trader.Windows.Chart;

/// <summary>The mouse button a chart gesture starts with.</summary>
public enum PointerButton { Left, Middle, Right }

/// <summary>The part of the chart a point falls in.</summary>
public enum ChartArea { None, Plot, PriceAxis, TimeAxis }

/// <summary>The shape of a mark drawn at a bar.</summary>
public enum MarkKind { Up, Down, Dot }

/// <summary>What a press leaves for the element hosting the chart to do.</summary>
public enum PressResult { None, EditDrawing, EditLine }

/// <summary>What a trade line on the chart belongs to.</summary>
public enum LineKind { Position, Order }
