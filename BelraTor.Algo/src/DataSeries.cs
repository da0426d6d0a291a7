using System.Collections;

namespace BelraTor.Algo;

/// <summary>
/// A value per bar. An out of range read is NaN.
/// </summary>
public abstract class DataSeries : IEnumerable<double>
{
    public abstract int Count { get; }

    protected abstract double Get(int index);

    /// <summary>
    /// Reads outside [0, Count) return NaN instead of throwing, so Get only ever receives a valid
    /// index.
    /// </summary>
    public double this[int index] => index < 0 || index >= Count ? double.NaN : Get(index);

    /// <summary>
    /// back 0 is the last value and back 1 the one before it. On an empty series this reads index
    /// -1 and gives NaN.
    /// </summary>
    public double Last(int back = 0) => this[Count - 1 - back];

    public double LastValue => Last();

    public IEnumerator<double> GetEnumerator()
    {
        // Count is read again on every step, so a series that grows during enumeration yields the
        // new values too.
        for (int i = 0; i < Count; i++) yield return Get(i);
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>
/// An indicator's own output. Writable, and it is resized to the bar count
/// before each calculation. Slots added by a resize read NaN until written.
/// </summary>
public sealed class OutputSeries : DataSeries
{
    private readonly List<double> _values = [];

    internal OutputSeries() { }

    public override int Count => _values.Count;

    public new double this[int index]
    {
        get => base[index];
        // Writes outside the current size are dropped without error. Only slots created by Resize
        // can be set.
        set { if (index >= 0 && index < _values.Count) _values[index] = value; }
    }

    protected override double Get(int index) => _values[index];

    /// <summary>
    /// Shrinking drops values from the end only, so values at lower indexes survive a resize.
    /// </summary>
    internal void Resize(int count)
    {
        while (_values.Count > count) _values.RemoveAt(_values.Count - 1);
        while (_values.Count < count) _values.Add(double.NaN);
    }

    /// <summary>
    /// Unlike the indexer, this throws when the index is out of range.
    /// </summary>
    internal double Raw(int index) => _values[index];
}
