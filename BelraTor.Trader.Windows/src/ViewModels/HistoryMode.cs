namespace BelraTor.Trader.Windows.ViewModels;

/// <summary>What the history tab lists.</summary>
public enum HistoryMode { Positions, Orders, Deals }
