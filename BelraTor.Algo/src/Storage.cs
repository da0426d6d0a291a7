using BelraTor.Algo.Hosting;

namespace BelraTor.Algo;

/// <summary>
/// Where a script keeps what it wants to remember between runs.
/// Not a file the script names: it names an entry.
/// </summary>
public sealed class Storage
{
    private readonly IAlgoStorage _store;

    internal Storage(IAlgoStorage store) => _store = store;

    /// <summary>The entry's text.</summary>
    public string Load(string name) => _store.Load(Check(name));

    /// <summary>False when the entry was not saved.</summary>
    public bool Save(string name, string value) => _store.Save(Check(name), value ?? string.Empty);

    /// <summary>Removes the entry.</summary>
    public void Delete(string name) => _store.Delete(Check(name));

    /// <summary>
    /// Throws before the store is reached, for Load, Save and Delete alike.
    /// </summary>
    private static string Check(string name)
    {
        // Only ASCII letters, digits, '-' and '_' are allowed, so a name can never carry a path
        // separator or a dot.
        if (string.IsNullOrEmpty(name) || name.Length > 64 ||
            name.Any(c => !(char.IsAsciiLetterOrDigit(c) || c is '-' or '_')))
            throw new ArgumentException("A storage name is 1 to 64 letters, digits, - or _.", nameof(name));
        return name;
    }
}
