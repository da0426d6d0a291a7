namespace BelraTor.Trader.Windows.ViewModels;

/// <summary>Which price of a position or pending order a chart line stands for.</summary>
public enum LineTarget { None, PositionEntry, PositionSl, PositionTp, OrderPrice, OrderSl, OrderTp, OrderLimit }
