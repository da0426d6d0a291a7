using System.Collections;

namespace BelraTor.Algo.Mql;

/// <summary>
/// An MQL array, as MqlImport writes every `T name[]` and `T name[n]`. Its values are kept oldest
/// first; ArraySetAsSeries only turns the indexing round, so index 0 is then the newest. The price
/// arrays MQL hands over (Close[], OnCalculate's time[] to spread[]) are read-only views of the bars.
/// </summary>
public sealed class MqlArray<T> : IEnumerable<T>
{
    private readonly List<T> _items = [];
    private readonly Func<int, T>? _view;
    private readonly Func<int>? _count;

    public MqlArray() { }

    public MqlArray(int size) => Resize(size, default!);

    internal MqlArray(Func<int> count, Func<int, T> view, bool series)
    {
        _count = count;
        _view = view;
        Series = series;
    }

    internal bool Series { get; set; }

    internal int Count => _count?.Invoke() ?? _items.Count;

    /// <summary>An index outside the array throws, as MQL stops on "array out of range".</summary>
    public T this[int index]
    {
        get => _view is null ? _items[At(index)] : _view(At(index));
        set
        {
            if (_view is not null) throw new InvalidOperationException("The price arrays cannot be written.");
            _items[At(index)] = value;
        }
    }

    /// <summary>For collection initialisers: `double levels[] = {30, 70};`.</summary>
    public void Add(T item) => _items.Add(item);

    private int At(int index) => Series ? Count - 1 - index : index;

    /// <summary>New slots take the fill value; shrinking drops the newest values.</summary>
    internal void Resize(int size, T fill)
    {
        if (_view is not null) throw new InvalidOperationException("The price arrays cannot be resized.");
        if (size < _items.Count) _items.RemoveRange(size, _items.Count - size);
        while (_items.Count < size) _items.Add(fill);
    }

    /// <summary>The value at a position counted from the oldest, whatever the indexing.</summary>
    internal T Raw(int position) => _view is null ? _items[position] : _view(position);

    internal void SetRaw(int position, T value) => _items[position] = value;

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < Count; i++) yield return this[i];
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
