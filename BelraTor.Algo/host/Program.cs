using System.Diagnostics;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;
using BelraTor.Algo.Hosting;

// The sandbox host. AlgoProcess starts it and talks frames over stdin and stdout: Load first, then
// one event at a time. Exit codes: 0 input closed, 3 out of memory, 4 stack too deep, 5 protocol.
var input = Console.OpenStandardInput();
var output = Console.OpenStandardOutput();
Console.SetOut(TextWriter.Null); // stdout carries frames only
Assembly? user = null;
try
{
    if (StdioChannel.Read(input) is not (MessageType.Load, var loadBody)) return 5;
    var load = Frames.Body<LoadMsg>(loadBody);
    var pdb = Convert.FromBase64String(load.Pdb);
    // The PDB gives the user's line numbers in stack traces.
    user = AssemblyLoadContext.Default.LoadFromStream(new MemoryStream(Convert.FromBase64String(load.Assembly)),
        pdb.Length > 0 ? new MemoryStream(pdb) : null);
    var type = AlgoEngine.FindAlgoType(user);
    var meta = AlgoEngine.Describe(type);
    Frames.Write(output, MessageType.Meta, meta);
    var engine = new AlgoEngine(type, new StdioChannel(input, output), new FileStorage(load.AlgoId));
    while (StdioChannel.Read(input) is { } frame)
    {
        var (kind, body) = frame;
        switch (kind)
        {
            case MessageType.Init:
                // Robots give no outputs.
                if (engine.Start(Frames.Body<StartMsg>(body)) is { } outputs) Frames.Write(output, MessageType.Outputs, outputs);
                break;
            case MessageType.Bars: Frames.Write(output, MessageType.Outputs, engine.Bars(Frames.Body<BarsMsg>(body))); break;
            case MessageType.Tick: engine.Tick(Frames.Body<TickMsg>(body)); break;
            case MessageType.Stop: engine.Stop(); break;
            case MessageType.Describe: Frames.Write(output, MessageType.Meta, meta); continue;
            default: return 5;
        }
        Frames.Write(output, MessageType.Done, new DoneMsg(engine.StopRequested));
    }
    return 0;
}
catch (Exception caught)
{
    // Constructors and property setters run through reflection, which wraps what they throw.
    var ex = caught is TargetInvocationException { InnerException: { } inner } ? inner : caught;
    switch (ex)
    {
        case OutOfMemoryException: return 3;
        case InsufficientExecutionStackException: return 4;
        case InvalidDataException or JsonException: return 5;
    }
    // The line is the first stack frame in the user's code; the platform then ends the process.
    int line = new StackTrace(ex, true).GetFrames()
        .FirstOrDefault(f => f.GetMethod()?.Module.Assembly == user && f.GetFileLineNumber() > 0)?.GetFileLineNumber() ?? 0;
    Frames.Write(output, MessageType.Error, new ErrorMsg(ex.Message, line));
    return 1;
}

/// <summary>Log lines and trade requests as frames; a trade waits for its TradeResult frame.</summary>
sealed class StdioChannel(Stream input, Stream output) : IAlgoChannel
{
    public static (MessageType, byte[])? Read(Stream input) =>
        Frames.ReadAsync(input, 64 * 1024 * 1024, CancellationToken.None).GetAwaiter().GetResult();

    public void Log(string text) => Frames.Write(output, MessageType.Log, new LogMsg(text));

    public TradeReplyMsg Trade(TradeRequestMsg request)
    {
        Frames.Write(output, MessageType.TradeRequest, request);
        if (Read(input) is (MessageType.TradeResult, var body)) return Frames.Body<TradeReplyMsg>(body);
        Environment.Exit(5); // anything but the answer breaks the protocol
        return null!;
    }
}

/// <summary>One folder per algo id in the user's application data, one file per entry.</summary>
sealed class FileStorage(string algoId) : IAlgoStorage
{
    private readonly string _folder = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BelraTor", "AlgoStorage", algoId);

    // Storage has already limited names to letters, digits, '-' and '_'.
    private string PathOf(string name) => Path.Combine(_folder, name);

    public string Load(string name) => File.Exists(PathOf(name)) ? File.ReadAllText(PathOf(name)) : string.Empty;

    public bool Save(string name, string value)
    {
        try
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(PathOf(name), value);
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { return false; }
    }

    public void Delete(string name)
    {
        if (File.Exists(PathOf(name))) File.Delete(PathOf(name));
    }
}
