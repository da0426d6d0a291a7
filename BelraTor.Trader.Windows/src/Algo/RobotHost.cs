using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using BelraTor.Trader.Algo;
using BelraTor.Trader.Core;
using BelraTor.Trader.Windows.Localization;
using BelraTor.Trader.Windows.Services;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Algo;

/// <summary>Runs a compiled robot on a chart's symbol and ticks it on every new quote.</summary>
public sealed class RobotHost : ObservableObject
{
    private readonly TradingSession _session;
    private readonly int _symbolId;
    private RobotRunner? _runner;
    private (long TsMs, long Bid, long Ask)? _pending;
    private bool _busy;
    private string _status = string.Empty;

    /// <summary>The robot's output lines, timestamped and capped at 1000.</summary>
    public ObservableCollection<string> Log { get; } = new();

    /// <summary>What it does and why it stopped, as the header shows it.</summary>
    public string Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
    }

    private RobotHost(TradingSession session, string name, string symbol, int symbolId, string timeframe, RobotLimits limits)
    {
        _session = session;
        Name = name;
        Symbol = symbol;
        _symbolId = symbolId;
        Timeframe = timeframe;
        Limits = limits;
    }

    /// <summary>The algorithm's name.</summary>
    public string Name { get; }
    /// <summary>Fixed at start.</summary>
    public string Symbol { get; }
    public string Timeframe { get; }
    /// <summary>The operator's safeguards.</summary>
    public RobotLimits Limits { get; }

    /// <summary>Whether the runner is still running.</summary>
    public bool Running => _runner?.Running ?? false;

    /// <summary>Name, symbol and timeframe, for the header and the journal.</summary>
    public string Title => $"{Name} · {Symbol} {Timeframe}";

    public static async Task<RobotHost> StartAsync(AlgoEntry entry, CompileResult compiled, ChartViewModel chart,
        Dictionary<string, double> parameters, RobotLimits limits)
    {
        // Checked before anything is created or subscribed, so a refused start leaves nothing
        // behind.
        if (chart.Session.ReadOnly)
            throw new InvalidOperationException(Loc.Get("ReadOnly_Robot"));
        var symbol = chart.Symbol ?? throw new InvalidOperationException(Loc.Get("Algo_NoSymbol"));
        var host = new RobotHost(chart.Session, entry.Name, symbol.Name, symbol.Id, chart.Timeframe.Name, limits);
        var broker = new SessionBroker(chart.Session, symbol.Id);
        var history = AlgoService.Bars(chart.Series).SkipLast(1).ToArray();
        var ui = Application.Current.Dispatcher;
        // Broker work runs on the UI thread. Unwrap makes the returned task complete when the work
        // itself does, not when it is merely dispatched.
        host._runner = await RobotRunner.StartAsync(compiled, entry.Id, broker, chart.Timeframe.Name, history,
            parameters, limits, false, host.Write, null, null, null,
            work => ui.InvokeAsync(work).Task.Unwrap());
        host.Status = Loc.Get("Algo_Running");
        // Subscribed once started; every stop path unsubscribes.
        chart.Session.QuotesArrived += host.OnQuotes;
        chart.Session.Log("Robot", $"{host.Title}: {Loc.Get("Algo_Started")}", JournalLevel.Info);
        // Registered last, so a start that throws leaves nothing in the running list.
        AlgoService.Robots.Add(host);
        return host;
    }

    /// <summary>Keeps only the latest quote for the symbol while a tick is running.</summary>
    private void OnQuotes(IReadOnlyList<BelraTor.Contracts.Client.V1.Quote> quotes)
    {
        // A burst collapses to the newest valid quote for this symbol; older ones are dropped, not
        // queued. A quote with a zero or negative side is ignored.
        foreach (var quote in quotes)
            if (quote.SymbolId == _symbolId && quote.Bid > 0 && quote.Ask > 0)
                _pending = (quote.TsUs > 0 ? quote.TsUs / 1000 : _session.ServerNowUs / 1000, quote.Bid, quote.Ask);
        // A running pump picks up the new quote itself, so only one pump ever ticks the runner.
        if (_pending != null && !_busy)
            _ = PumpAsync();
    }

    /// <summary>Unsubscribes from quotes, stops the runner if it still runs, and finishes.</summary>
    public async Task StopAsync()
    {
        _session.QuotesArrived -= OnQuotes;
        var runner = _runner;
        if (runner != null && runner.Running) await runner.StopAsync();
        Finish();
    }

    private async Task PumpAsync()
    {
        _busy = true;
        try
        {
            while (_pending is { } quote)
            {
                var runner = _runner;
                if (runner is not { Running: true }) break;
                // Cleared before the await, so a quote arriving during the tick starts another
                // pass.
                _pending = null;
                // A false result ends the pump. The check below then finishes if the runner has
                // stopped.
                if (!await runner.TickAsync(quote.TsMs, quote.Bid, quote.Ask)) break;
            }
        }
        finally
        {
            _busy = false;
        }
        // The runner may have ended during a tick.
        if (_runner is { Running: false })
        {
            _session.QuotesArrived -= OnQuotes;
            Finish();
        }
    }

    /// <summary>Logs how it ended, notifies on an abnormal end and removes it from the running robots.</summary>
    private void Finish()
    {
        // Both StopAsync and the pump can reach here; the membership check makes a second call do
        // nothing.
        if (!AlgoService.Robots.Contains(this)) return;
        var ended = _runner?.Ended;
        Status = ended == null ? Loc.Get("Algo_EndStopped") : AlgoService.EndText(ended);
        // A null end counts as a normal stop: journaled as info, with no notification.
        _session.Log("Robot", $"{Title}: {Status}", ended is { End: not AlgoEnd.Stopped } ? JournalLevel.Warn : JournalLevel.Info);
        if (ended is { End: not AlgoEnd.Stopped })
            AppHost.Notify($"{Title}: {Status}");
        AlgoService.Robots.Remove(this);
        OnPropertyChanged(nameof(Running));
        _runner?.DisposeAsync().AsTask();
    }

    /// <summary>Appends a timestamped line on the UI thread, keeping the last 1000.</summary>
    private void Write(string line)
    {
        var dispatcher = Application.Current?.Dispatcher;
        void Add()
        {
            Log.Add($"{DateTime.Now:HH:mm:ss} {line}");
            while (Log.Count > 1000) Log.RemoveAt(0);
        }
        // With no application dispatcher, the line is added on the calling thread.
        if (dispatcher != null && !dispatcher.CheckAccess()) dispatcher.BeginInvoke(Add);
        else Add();
    }
}
