using System.Collections.ObjectModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using BelraTor.Algo.Hosting;
using BelraTor.Contracts.Client.V1;
using BelraTor.Trader.Algo;
using BelraTor.Trader.Core;
using BelraTor.Trader.Core.Charts;
using BelraTor.Trader.Indicators;
using BelraTor.Trader.Windows.Services;
using BelraTor.Trader.Windows.ViewModels;

namespace BelraTor.Trader.Windows.Algo;

/// <summary>Compiled algorithms and the indicators built from them — compiled once, used everywhere.</summary>
public static class AlgoService
{
	/// <summary>
	/// Keyed by the SHA-256 hex of the source text. The task is stored before it finishes, so
	/// concurrent callers with identical source share one compile, whether it succeeds or fails.
	/// </summary>
	private static readonly Dictionary<string, Task<CompileResult>> Compiled = [];
	private static AlgoLibrary? _library;

	/// <summary>The running robots.</summary>
	public static ObservableCollection<RobotHost> Robots { get; } = [];

	public static AlgoLibrary Library => _library ??= new AlgoLibrary(
		Path.Combine(AppHost.SettingsFolder, "algos"));

	/// <summary>
	/// Registers the external indicator resolver, so a chart recipe naming an
	/// algorithm rebuilds it — in every chart and pane that uses it.
	/// </summary>
	public static void Install() =>
		IndicatorSpec.External = id =>
		{
			// "algo:" is five characters; the rest is the library id.
			if (!id.StartsWith("algo:", StringComparison.Ordinal)) return null;
			var meta = Library.LoadMeta(id[5..]);
			// The output function yields null here, so the shape plots NaN until a run supplies
			// live values.
			return meta is { Kind: "indicator" } ? Shape("algo:" + id[5..], meta, _ => null) : null;
		};

	/// <summary>Compiles indicator source, sharing one compile across charts and panes.</summary>
	public static Task<CompileResult> CompileAsync(string source)
	{
		var key = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source)));
		lock (Compiled)
		{
			// Check-and-insert stays inside the lock so two callers never start the same compile
			// twice.
			if (!Compiled.TryGetValue(key, out var task))
				Compiled[key] = task = Task.Run(() => AlgoCompiler.Compile(source, "BelraTorAlgo"));
			return task;
		}
	}

	/// <summary>
	/// The chart-side shape of an indicator's metadata, with its live values
	/// wired in — analysis charts treat it like any built-in indicator.
	/// </summary>
	public static IndicatorDef Shape(string id, MetaMsg meta, Func<int, double[]?> output) => new()
	{
		Id = id,
		Group = IndicatorGroup.Trend,
		NameAr = meta.Name,
		NameEn = meta.Name,
		Short = meta.Name,
		Overlay = meta.Overlay,
		Params = meta.Params.Select(p => new ParamDef(p.Id, p.Name, p.Name, p.Default,
			double.IsNaN(p.Min) ? -1e9 : p.Min, double.IsNaN(p.Max) ? 1e9 : p.Max, p.Type != "double")).ToArray(),
		Outputs = meta.Outputs.Select(o => new OutputDef(o.Name, PlotOf(o.Style), o.Color)).ToArray(),
		Levels = meta.Levels,
		Range = double.IsFinite(meta.ScaleMin) && double.IsFinite(meta.ScaleMax) ? (meta.ScaleMin, meta.ScaleMax) : null,
		Formula = $"Developer indicator ({meta.TypeName})",
		Incremental = false,
		Run = (calc, _) =>
		{
			// A missing output or a short array leaves NaN in the rows it does not cover.
			for (var k = 0; k < calc.Out.Length; k++)
			{
				var values = output(k);
				for (var i = 0; i < calc.N; i++)
					calc.Out[k][i] = values != null && i < values.Length ? values[i] : double.NaN;
			}
		},
	};

	/// <summary>The parameter values by id, each falling back to its default.</summary>
	public static Dictionary<string, double> Parameters(MetaMsg meta, double[]? values)
	{
		var result = new Dictionary<string, double>();
		// Values are matched to parameters by position; missing ones take the default, and extras
		// are ignored.
		for (var i = 0; i < meta.Params.Length; i++)
			result[meta.Params[i].Id] = values != null && i < values.Length ? values[i] : meta.Params[i].Default;
		return result;
	}

	/// <summary>Converts loaded candles for the algorithm process, with times in milliseconds.</summary>
	public static BarDto[] Bars(BarSeries series, int from = 0)
	{
		// A start past the end gives an empty array, not a negative length.
		var bars = new BarDto[Math.Max(0, series.Count - from)];
		for (var i = from; i < series.Count; i++)
		{
			var bar = series[i];
			// Seconds to milliseconds, e.g. 1_700_000_000 becomes 1_700_000_000_000.
			bars[i - from] = new BarDto(bar.Time * 1000L, bar.Open, bar.High, bar.Low, bar.Close, bar.Volume);
		}
		return bars;
	}

	public static string EndText(AlgoStoppedException end) => end.End switch
	{
		AlgoEnd.Timeout => Localization.Loc.Get("Algo_EndTimeout"),
		AlgoEnd.Memory => Localization.Loc.Get("Algo_EndMemory"),
		AlgoEnd.StackOverflow => Localization.Loc.Get("Algo_EndStack"),
		AlgoEnd.IndicatorError => Localization.Loc.Format("Algo_EndError", end.Line, end.Message),
		AlgoEnd.Protocol => Localization.Loc.Get("Algo_EndProtocol") + " " + end.Message,
		AlgoEnd.Crash => Localization.Loc.Get("Algo_EndCrash") + " " + end.Message,
		_ => Localization.Loc.Get("Algo_EndStopped"),
	};

	/// <summary>Stops every running robot, so they can be rebuilt on new code.</summary>
	public static async Task StopAllRobotsAsync()
	{
		// Iterates over a copy, so the collection may change during the awaits; robots stop one
		// after another.
		foreach (var robot in Robots.ToList()) await robot.StopAsync();
	}

	/// <summary>
	/// Unknown styles plot as a line.
	/// </summary>
	private static Plot PlotOf(string style) => style switch
	{
		"Histogram" => Plot.Histogram,
		"Dots" => Plot.Dots,
		"ArrowUp" => Plot.ArrowUp,
		"ArrowDown" => Plot.ArrowDown,
		"Connect" => Plot.Connect,
		_ => Plot.Line,
	};
}

/// <summary>
/// One algorithm running on a chart: a process, fed incrementally — a new
/// candle costs one message, a reload a full start.
/// </summary>
public sealed class AlgoIndicatorRun : IAsyncDisposable
{
	private readonly ChartViewModel _chart;
	private readonly string _libraryId;
	private AlgoProcess? _process;
	private bool _busy, _disposed;

	// What the process has been shown, to know whether the next push extends it.
	private long _loadRevision = -1;
	private string _sentKey = string.Empty;
	private int _sentCount;
	private ChartBar _sentLast;

	private double[][] _values = [];

	public AlgoIndicatorRun(ChartViewModel chart, string specId)
	{
		_chart = chart;
		// The spec id is expected to carry the "algo:" prefix, which is stripped.
		_libraryId = specId[5..];
	}

	/// <summary>The indicator shape, known once the process has described itself.</summary>
	public IndicatorDef? Def { get; private set; }

	/// <summary>Bumped when fresh outputs arrive, so the chart recalculates.</summary>
	public long Revision { get; private set; }

	/// <summary>What stopped the indicator, if it did — shown on the chart.</summary>
	public string? Error { get; private set; }

	/// <summary>Sends the bars the process has not yet seen, with the parameters.</summary>
	public void Push(double[] parameters)
	{
		var symbol = _chart.Symbol;
		// While a send is in flight, pushes are dropped rather than queued; the next push catches
		// up. Once an error is set, this run stops sending.
		if (_busy || _disposed || Error != null || symbol == null || _chart.Series.Count == 0) return;
		var series = _chart.Series;
		var key = string.Join(",", parameters) + "|" + symbol.Name + "|" + _chart.Timeframe.Name;
		// Nothing changed: same load, key and bar count, and the last bar (which a forming candle
		// updates) is unchanged.
		if (_process != null && series.LoadRevision == _loadRevision && key == _sentKey
			&& series.Count == _sentCount && series[^1].Equals(_sentLast)) return;
		// Set before the fire-and-forget send so a second push cannot overlap it.
		_busy = true;
		_ = SendAsync(series, symbol, parameters, key);
	}

	private async Task SendAsync(BarSeries series, SymbolInfo symbol, double[] parameters, string key)
	{
		try
		{
			try
			{
				if (_process == null)
				{
					var entry = AlgoService.Library.Find(_libraryId)
						?? throw new FileNotFoundException(Localization.Loc.Get("Algo_Missing"));
					var compiled = await AlgoService.CompileAsync(AlgoService.Library.Load(_libraryId));
					if (!compiled.Success)
						throw new InvalidOperationException(Localization.Loc.Get("Algo_DoesNotCompile") + " " + compiled.Errors.FirstOrDefault());
					_process = await AlgoProcess.LaunchAsync(compiled, _libraryId);
					if (_disposed) { await _process.DisposeAsync(); return; }
					// Log lines are marshalled to the UI thread; if no application exists, the
					// line is dropped.
					_process.Logged += line => System.Windows.Application.Current?.Dispatcher.BeginInvoke(
						() => _chart.Session.Log(entry.Name, line, JournalLevel.Info));
					// Saved metadata lets the Install resolver rebuild this shape without a
					// process.
					AlgoService.Library.SaveMeta(_libraryId, _process.Meta);
					// The closure reads _values when called, so it sees each array Apply swaps in.
					Def = AlgoService.Shape("algo:" + _libraryId, _process.Meta, k => k < _values.Length ? _values[k] : null);
				}

				var bars = AlgoService.Bars(series);
				_chart.Session.Quotes.TryGetValue(symbol.Id, out var quote);
				// Microseconds to milliseconds, matching the bar times.
				var serverNow = _chart.Session.ServerNowUs / 1000L;
				OutputsMsg outputs;
				if (series.LoadRevision != _loadRevision || key != _sentKey || _sentCount == 0)
				{
					// A full start rebuilds the bar history and the warm-up state.
					outputs = await _process.StartAsync(new StartMsg(
						AlgoService.Parameters(_process.Meta, parameters),
						RobotRunner.SymbolDto(symbol, quote?.Bid ?? 0, quote?.Ask ?? 0),
						_chart.Timeframe.Name, bars, null, serverNow, false))
						?? throw new InvalidOperationException("No outputs.");
				}
				else
				{
					// One new candle: re-send from the bar the process last saw, so a
					// still-forming last bar is updated in place, and only what changed.
					var from = Math.Max(0, Math.Min(_sentCount, bars.Length) - 1);
					// E.g. 100 bars sent, 101 now: from = 99, so bars 99 and 100 are sent.
					outputs = await _process.BarsAsync(new BarsMsg(from, bars[from..],
						quote?.Bid ?? 0, quote?.Ask ?? 0, serverNow));
				}

				// State is recorded only after a reply; on failure Error is set instead.
				Apply(outputs, bars.Length);
				_loadRevision = series.LoadRevision;
				_sentKey = key;
				_sentCount = bars.Length;
				_sentLast = series[^1];
			}
			catch (Exception ex) when (ex is AlgoStoppedException or InvalidOperationException
				or FileNotFoundException or System.ComponentModel.Win32Exception or IOException)
			{
				Error = ex is AlgoStoppedException stopped ? AlgoService.EndText(stopped) : ex.Message;
				_chart.Session.Log("Algo", Error, JournalLevel.Warn);
				AppHost.Notify(Error);
			}
		}
		finally
		{
			// Runs even for exceptions not caught above, so _busy never sticks; invalidation shows
			// the new values or the error.
			_busy = false;
			_chart.Invalidate();
		}
	}

	/// <summary>Applies a reply's values over the rows it covered.</summary>
	private void Apply(OutputsMsg outputs, int count)
	{
		var values = new double[outputs.Values.Length][];
		for (var k = 0; k < outputs.Values.Length; k++)
		{
			// Rows of a new length keep their old values, and any new cells start as NaN.
			var row = k < _values.Length && _values[k].Length == count ? _values[k] : Resized(k < _values.Length ? _values[k] : [], count);
			// A reply covers rows from From on, clipped to count; e.g. From 99, count 101 → rows
			// 99 and 100.
			Array.Copy(outputs.Values[k], 0, row, outputs.From, Math.Min(outputs.Values[k].Length, count - outputs.From));
			values[k] = row;
		}
		// The row count follows the reply's number of outputs.
		_values = values;
		Revision++;
	}

	private static double[] Resized(double[] old, int count)
	{
		var row = new double[count];
		Array.Fill(row, double.NaN);
		Array.Copy(old, row, Math.Min(old.Length, count));
		return row;
	}

	public async ValueTask DisposeAsync()
	{
		// Set first, so pushes stop before the process is disposed.
		_disposed = true;
		if (_process != null) await _process.DisposeAsync();
	}
}
