namespace BelraTor.Trader.Windows.Services;

using System.Windows.Threading;
using BelraTor.Trader.Core;

/// <summary>
/// Posts event delegates that update these models into the UI thread's dispatcher queue.  Invocations are sent from the
/// core's worker tasks; the Dispatcher keeps a single queue, so each model still sees them in invocation order.
/// </summary>
public sealed class WpfUiDispatcher(Dispatcher dispatcher) : IUiDispatcher
{
    /// <summary>
    /// BeginInvoke returns at once and the action runs later on the UI thread, so its effect is not
    /// visible to the caller on return.
    /// </summary>
    public void Post(Action action) => dispatcher.BeginInvoke(action, []);
}
