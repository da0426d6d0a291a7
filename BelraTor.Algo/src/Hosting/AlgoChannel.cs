namespace BelraTor.Algo.Hosting;

/// <summary>The way out of the sandbox: log lines and trade requests, each answered before it returns.</summary>
public interface IAlgoChannel
{
    void Log(string text);
    TradeReplyMsg Trade(TradeRequestMsg request);
}

/// <summary>Named text entries a script keeps between runs.</summary>
public interface IAlgoStorage
{
    /// <summary>The entry's text, empty when there is none.</summary>
    string Load(string name);
    bool Save(string name, string value);
    void Delete(string name);
}

/// <summary>Storage that lives as long as the object: backtests use it.</summary>
public sealed class MemoryStorage : IAlgoStorage
{
    private readonly Dictionary<string, string> _entries = [];

    public string Load(string name) => _entries.GetValueOrDefault(name, string.Empty);

    public bool Save(string name, string value)
    {
        _entries[name] = value;
        return true;
    }

    public void Delete(string name) => _entries.Remove(name);
}
