using System.Collections.Concurrent;
using BelraTor.Trader.Core;

namespace BelraTor.Tests.Session;

/// <summary>A headless UI thread for the tests: one loop that runs posted work in order and is the
/// SynchronizationContext of what runs on it, so a test body awaits on it like a window would.</summary>
internal sealed class UiLoop : SynchronizationContext, IUiDispatcher, IDisposable
{
    private readonly BlockingCollection<Action> _queue = new();

    public UiLoop()
    {
        new Thread(() =>
        {
            SetSynchronizationContext(this);
            foreach (var action in _queue.GetConsumingEnumerable()) action();
        }) { IsBackground = true }.Start();
    }

    public void Post(Action action)
    {
        // The session's timer outlives a test; its ticks after the end are dropped.
        try { _queue.Add(action); }
        catch (InvalidOperationException) { }
    }

    public override void Post(SendOrPostCallback callback, object? state) => Post(() => callback(state));

    /// <summary>Runs a test body on the loop.</summary>
    public Task Run(Func<Task> body)
    {
        var done = new TaskCompletionSource();
        Post(async () =>
        {
            try { await body(); done.SetResult(); }
            catch (Exception e) { done.SetException(e); }
        });
        return done.Task;
    }

    public void Dispose() => _queue.CompleteAdding();
}
