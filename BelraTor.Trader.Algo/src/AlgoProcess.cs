using System.IO;
using System.Threading.Channels;
using BelraTor.Algo.Hosting;

namespace BelraTor.Trader.Algo;

/// <summary>
/// One robot or indicator running in its own sandbox process. Events are sent to it one at a time.
/// </summary>
public sealed class AlgoProcess : IAsyncDisposable
{
    private readonly SandboxProcess _sandbox;
    private readonly AlgoTimeouts _timeouts;
    private readonly Task _reader;
    private AlgoStoppedException? _ended;
    /// <summary>
    /// Unbounded, so the reader never blocks on a slow event. Frames that arrive between events
    /// wait here.
    /// </summary>
    private readonly Channel<(MessageType, byte[])> _frames = Channel.CreateUnbounded<(MessageType, byte[])>();
    /// <summary>
    /// Allows one event at a time, and with it one writer to the sandbox's input.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    private AlgoProcess(SandboxProcess sandbox, AlgoTimeouts timeouts)
    {
        _sandbox = sandbox;
        _timeouts = timeouts;
        Meta = null;
        // The reader starts before the Load message is written, so no early reply can be missed.
        _reader = Task.Run(ReadLoop);
    }

    public MetaMsg? Meta { get; private set; }
    public int ProcessId => _sandbox.Id;

    /// <summary>Answers the robot's trade requests. Left null for indicators, which cannot trade.</summary>
    public Func<TradeRequestMsg, Task<TradeReplyMsg>>? Trades { get; set; }

    /// <summary>Robot text output while an event runs.</summary>
    public event Action<string>? Logged;

    /// <summary>Why the algo ended; null while it runs. End() is its only setter.</summary>
    public AlgoStoppedException? Ended => _ended;
    /// <summary>Highest memory the sandbox has used, in bytes.</summary>
    public long PeakMemory => _sandbox.PeakMemory();

    /// <summary>The sandbox host, in the 'algohost' folder next to the application.</summary>
    public static string DefaultHost =>
        Path.Combine(AppContext.BaseDirectory, "algohost", OperatingSystem.IsWindows() ? "BelraTor.AlgoHost.exe" : "BelraTor.AlgoHost");

    public static async Task<AlgoProcess> LaunchAsync(CompileResult compiled, string algoId,
        SandboxLimits? limits = null, AlgoTimeouts? timeouts = null, string? hostExe = null)
    {
        if (!compiled.Success) throw new ArgumentException("The code did not compile.", nameof(compiled));
        var sandbox = SandboxProcess.Start(hostExe ?? DefaultHost, limits ?? new SandboxLimits());
        var process = new AlgoProcess(sandbox, timeouts ?? new AlgoTimeouts());
        try
        {
            // Load is written directly rather than through Event, which then waits for the reply.
            Frames.Write(sandbox.Input, MessageType.Load, new LoadMsg(
                Convert.ToBase64String(compiled.Assembly), Convert.ToBase64String(compiled.Pdb), Sanitize(algoId)));
            // No message type is given, so nothing is sent. This only waits for the description
            // that answers Load.
            var description = await process.Event(null, null, process._timeouts.Load).ConfigureAwait(false);
            process.Meta = description.Meta ?? throw new AlgoStoppedException(AlgoEnd.Protocol, "No description from the sandbox.", 0);
            return process;
        }
        catch (IOException)
        {
            // The sandbox died while loading: report the observed reason if there is one.
            var observed = process._ended;
            await process.DisposeAsync().ConfigureAwait(false);
            // A reason already recorded by the reader path, such as memory or recursion, takes
            // priority over a generic crash.
            throw observed ?? new AlgoStoppedException(AlgoEnd.Crash, "The sandbox ended while loading.", 0);
        }
        catch { await process.DisposeAsync().ConfigureAwait(false); throw; } // a cancelled load must not leave a sandbox with no handle
    }

    /// <summary>The initial history and the whole account and chart state: one event for everything.</summary>
    public async Task<OutputsMsg> StartAsync(StartMsg start) =>
        (await Event(MessageType.Init, start, _timeouts.Start).ConfigureAwait(false)).Outputs!;

    /// <summary>Only closed bars since the last event.</summary>
    public async Task<OutputsMsg> BarsAsync(BarsMsg bars) =>
        (await Event(MessageType.Bars, bars, _timeouts.Event).ConfigureAwait(false)).Outputs
            ?? throw new AlgoStoppedException(AlgoEnd.Protocol, "No outputs.", 0);

    public async Task<bool> TickAsync(TickMsg tick) =>
        (await Event(MessageType.Tick, tick, _timeouts.Event).ConfigureAwait(false)).StopRequested;

    /// <summary>Polite stop: the robot is told to stop, then the sandbox ends.</summary>
    public async Task StopAsync()
    {
        if (_ended is not null) return;
        try { await Event(MessageType.Stop, new StopMsg(), _timeouts.Event).ConfigureAwait(false); }
        catch (AlgoStoppedException) { } // already ended; the caller learns why from Ended.
        finally { End(new AlgoStoppedException(AlgoEnd.Stopped, "Stopped.", 0)); }
    }

    public async ValueTask DisposeAsync()
    {
        End(new AlgoStoppedException(AlgoEnd.Stopped, "Stopped.", 0));
        // Gives the reader up to 1 s to finish before the streams go away.
        await Task.WhenAny(_reader, Task.Delay(1000)).ConfigureAwait(false);
        _sandbox.Dispose();
    }

    /// <summary>Hosts without position price digits read every price with the chart symbol's digits; such robots need all positions to agree with it.</summary>
    private SymbolDto? _legacyRobotChart;
    private void CheckLegacyPrices(AccountDto? account, PositionDto? position = null)
    {
        if (_legacyRobotChart is { } chart && !LegacyHostCanRead(chart, account, position))
            throw End(new AlgoStoppedException(AlgoEnd.Protocol,
                "Update the robot host to read this account's position price scales.", 0));
    }

    /// <summary>
    /// A null account or position passes. Otherwise every position must resolve to the chart
    /// symbol's own digits.
    /// </summary>
    internal static bool LegacyHostCanRead(SymbolDto chart, AccountDto? account, PositionDto? position = null) =>
        (position is null || position.ResolvePriceDigits(chart.Name, chart.Digits) == chart.Digits) &&
        (account is null || account.Positions.All(p => p.ResolvePriceDigits(chart.Name, chart.Digits) == chart.Digits));

    private async Task<Reply> Event(MessageType? type, object? body, TimeSpan budget)
    {
        // This quick check avoids queueing on the gate once the algo has ended.
        if (_ended is not null) throw _ended;
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            if (_ended is not null) throw _ended; // ended while waiting for the gate
            if (type is { } t)
            {
                if (body is StartMsg start)
                {
                    // This is reset on every start. It is null for indicators and for hosts that
                    // read position price digits.
                    _legacyRobotChart = Meta!.Kind == "robot" && !Meta.SupportsPositionPriceDigits ? start.Symbol : null;
                    CheckLegacyPrices(start.Account);
                }
                else if (body is TickMsg tick) CheckLegacyPrices(tick.Account);
                Frames.Write(_sandbox.Input, t, body!);
            }
            // Only the algo's own time counts: waiting for trade answers does not.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            int trades = 0;
            OutputsMsg? outputs = null;
            while (true)
            {
                // The clock is paused while trade answers are awaited, so only the algo's own time
                // is used up. For example, with a 2 s budget, 0.5 s used before a trade and 3 s
                // spent waiting for its answer, 1.5 s is left.
                var left = budget - clock.Elapsed;
                (MessageType, byte[]) next;
                // Clamped because a negative delay throws, and -1 ms would mean no timeout at all.
                // A spent budget cancels the wait at once.
                using (var cancel = new CancellationTokenSource(left > TimeSpan.Zero ? left : TimeSpan.Zero))
                {
                    try
                    {
                        // False means the reader loop has completed the channel, so the sandbox's
                        // output has closed.
                        if (!await _frames.Reader.WaitToReadAsync(cancel.Token).ConfigureAwait(false))
                            throw await ExitReason().ConfigureAwait(false);
                        next = await _frames.Reader.ReadAsync(cancel.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        _sandbox.Kill(0xDEAD);
                        throw End(new AlgoStoppedException(AlgoEnd.Timeout,
                            $"The algo took longer than {budget.TotalSeconds:0.#} s for one event and was stopped.", 0));
                    }
                }
                var (msgType, frame) = next;
                switch (msgType)
                {
                    case MessageType.Done: return new Reply(null, outputs, Frames.Body<DoneMsg>(frame).StopRequested);
                    case MessageType.Error:
                        var error = Frames.Body<ErrorMsg>(frame);
                        _sandbox.Kill(0xDEAD);
                        throw End(new AlgoStoppedException(AlgoEnd.Error, error.Message, error.Line));
                    case MessageType.Log: Logged?.Invoke(Frames.Body<LogMsg>(frame).Text); break;
                    // A description is accepted only while loading (no message sent) or for
                    // Describe. At any other time it falls through to the protocol error below.
                    case MessageType.Meta when type is MessageType.Describe or null:
                        return new Reply(Frames.Body<MetaMsg>(frame), null, false);
                    case MessageType.Outputs: outputs = Frames.Body<OutputsMsg>(frame); break;
                    case MessageType.TradeRequest:
                        // The count includes this request, so with a limit of 3 the fourth request
                        // ends the algo. An indicator ends on its first request.
                        if (++trades > _timeouts.TradesPerEvent || Trades is null)
                        {
                            _sandbox.Kill(0xDEAD);
                            throw End(new AlgoStoppedException(AlgoEnd.Protocol, Trades is null ? "An indicator cannot trade."
                                : $"More than {_timeouts.TradesPerEvent} trade requests in one event.", 0));
                        }
                        clock.Stop();
                        var request = Frames.Body<TradeRequestMsg>(frame);
                        var reply = await Trades(request).ConfigureAwait(false);
                        // Checked before the answer is written, so a legacy host never receives
                        // positions whose price digits differ from the chart's.
                        CheckLegacyPrices(reply.Account, reply.Position);
                        // The answer carries the request's id so the sandbox can match it.
                        Frames.Write(_sandbox.Input, MessageType.TradeResult, reply with { Id = request.Id });
                        clock.Start();
                        break;
                    default:
                        _sandbox.Kill(0xDEAD);
                        throw End(new AlgoStoppedException(AlgoEnd.Protocol, $"Unexpected message {msgType}.", 0));
                }
            }
        }
        catch (IOException) { throw await ExitReason().ConfigureAwait(false); }
        finally { _gate.Release(); }
    }

    private async Task ReadLoop()
    {
        try
        {
            // Frames are limited to 64 MiB. A null frame, or one of the caught exceptions, ends
            // the loop, and completing the writer then lets a waiting event see the end.
            while (await Frames.ReadAsync(_sandbox.Output, 64 * 1024 * 1024, CancellationToken.None).ConfigureAwait(false) is { } frame)
                await _frames.Writer.WriteAsync(frame).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or ObjectDisposedException) { }
        finally { _frames.Writer.TryComplete(); }
    }

    /// <summary>Why the sandbox died, read from its exit code after a brief wait.</summary>
    private async Task<AlgoStoppedException> ExitReason()
    {
        if (_ended is not null) return _ended; // Timed kill or termination asked for: hand that better answer over
        // WaitForExit blocks, so it runs off this thread. A null result means the sandbox had not
        // exited within 3 s.
        var code = await Task.Run(() => _sandbox.WaitForExit(TimeSpan.FromSeconds(3))).ConfigureAwait(false);
        // Each reason has two exit codes, and both map to the same outcome.
        var reason = code switch
        {
            null => new AlgoStoppedException(AlgoEnd.Crash, "The sandbox stopped answering.", 0),
            0 => new AlgoStoppedException(AlgoEnd.Stopped, "Stopped.", 0),
            5 => new AlgoStoppedException(AlgoEnd.Protocol, "The sandbox broke the protocol.", 0),
            SandboxProcess.StackOverflow or 4 => new AlgoStoppedException(AlgoEnd.Stack, "The algo's recursion went too deep and it was stopped.", 0),
            SandboxProcess.OutOfMemory or 3 => new AlgoStoppedException(AlgoEnd.Memory, "The algo used more memory than allowed and was stopped.", 0),
            _ => new AlgoStoppedException(AlgoEnd.Crash, $"The sandbox ended (code 0x{code:X8}).", 0),
        };
        // If another cause was recorded first, that one is returned instead of this one.
        return End(reason);
    }

    /// <summary>The first cause wins. Anything but a normal stop kills the sandbox at once.</summary>
    private AlgoStoppedException End(AlgoStoppedException reason)
    {
        if (_ended is null)
        {
            _ended = reason;
            if (reason.End != AlgoEnd.Stopped) _sandbox.Kill(0xDEAD);
            // A normal stop closes the sandbox's input so it can finish on its own.
            else try { _sandbox.Input.Dispose(); } catch (IOException) { }
        }
        return _ended;
    }

    /// <summary>Portable file name from the algo's id: keeps ASCII letters, digits, '-' and '_', at most 64 of them. An empty result becomes 'algo'.</summary>
    private static string Sanitize(string id)
    {
        // The limit of 64 counts only kept characters. For example, "my robot!.v2" becomes
        // "myrobotv2".
        var safe = new string(id.Where(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_').Take(64).ToArray());
        return safe.Length > 0 ? safe : "algo";
    }

    private sealed record Reply(MetaMsg? Meta, OutputsMsg? Outputs, bool StopRequested);
}
