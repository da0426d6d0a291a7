namespace cAlgo.API.Collections;

/// <summary>cTrader's read-only list. Its namespace is in every file made from cTrader's template, so it
/// has to exist; the layer's own lists are the SDK's and nothing here needs more of it.</summary>
public interface IReadonlyList<T> : IReadOnlyList<T> { }
