namespace BelraTor.Trader.Windows.ViewModels;

/// <summary>The span a report covers.</summary>
public enum ReportPeriod { Today, Week, Month, ThreeMonths, Year, All, Custom }
