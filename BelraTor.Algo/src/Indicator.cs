namespace BelraTor.Algo;

/// <summary>An indicator: a line or area drawn on the chart.</summary>
public abstract class Indicator : Algo
{
    internal void RunInitialize() => Initialize();

    public abstract void Calculate(int index);

    protected bool IsLastBar => Context.IsLastBar;

    /// <summary>
    /// Does nothing by default, so an indicator overrides it only when it has something to prepare.
    /// </summary>
    protected virtual void Initialize() { }
}
