/*
 * Loads a compiled algo type by reflection, describes its parameters and outputs, and drives one
 * instance through the host's events. Start must run first: it builds the context, loads the bars,
 * creates the instance, applies clamped parameters and binds a fresh OutputSeries to each output
 * property. It then runs an indicator's initialize and full calculation, or a robot's start. After
 * that, Bars feeds an indicator and recalculates only from the first changed index, while Tick
 * feeds a robot, opening or updating the forming bar and reporting closed positions. Timeframes
 * maps a timeframe name to its period and snaps a time to its bar's open.
 */
using System.Globalization;
using System.Reflection;

namespace BelraTor.Algo.Hosting;

/// <summary>The algo type cannot be found or loaded.</summary>
public sealed class AlgoLoadException(string message) : Exception(message);

/// <summary>Runs one loaded algo, one call per event.</summary>
public sealed class AlgoEngine
{
    private readonly Type _type;
    private readonly IAlgoChannel _channel;
    private readonly IAlgoStorage _storage;
    private AlgoContext? _context;
    private Algo? _algo;
    private readonly List<OutputSeries> _outputs = [];
    private string _timeframe = "H1";
    /// <summary>
    /// Cached period from Timeframes.Seconds, passed to BarStartMs on every tick; it stays zero
    /// until Start.
    /// </summary>
    private long _timeframeSeconds;

    public AlgoEngine(Type type, IAlgoChannel channel, IAlgoStorage storage)
    {
        _type = type;
        _channel = channel;
        _storage = storage;
    }

    /// <summary>
    /// Checked against the loaded type, not the instance, so it already holds before Start.
    /// </summary>
    public bool IsRobot => typeof(Robot).IsAssignableFrom(_type);
    public bool StopRequested => _context?.StopRequested ?? false;

    /// <summary>The only public class that derives from Indicator or Robot, else AlgoLoadException.</summary>
    public static Type FindAlgoType(Assembly assembly)
    {
        // Nested classes report IsPublic as false, so only top-level public concrete classes
        // count.
        var types = assembly.GetTypes()
            .Where(t => t is { IsClass: true, IsAbstract: false, IsPublic: true }
                && (typeof(Indicator).IsAssignableFrom(t) || typeof(Robot).IsAssignableFrom(t)))
            .ToList();
        // Exactly one match is required, so a shared base class has to be abstract or non-public
        // to stay out of the count.
        return types.Count switch
        {
            1 => types[0],
            0 => throw new AlgoLoadException("No public class that derives from Indicator or Robot."),
            _ => throw new AlgoLoadException("More than one indicator or robot class in one file: "
                + string.Join(", ", types.Select(t => t.Name)) + ".")
        };
    }

    public static MetaMsg Describe(Type type)
    {
        bool robot = typeof(Robot).IsAssignableFrom(type);
        // A throwaway instance is created only to read default parameter values, so the type needs
        // a public parameterless constructor.
        var instance = (Algo)Activator.CreateInstance(type)!;
        var prms = new List<ParamMeta>();
        foreach (var (property, attr) in Parameters(type))
        {
            string kind = ParamKind(property);
            double value = Convert.ToDouble(property.GetValue(instance), CultureInfo.InvariantCulture);
            double step = double.IsNaN(attr.Step) ? (kind == "double" ? 0.1 : 1) : attr.Step;
            prms.Add(new ParamMeta(property.Name, attr.Name, kind, value, attr.Min, attr.Max, step));
        }
        var outputs = Outputs(type)
            .Select(o => new OutputMeta(o.property.Name, o.attr.Name, o.attr.Color, o.attr.Style.ToString(),
                o.attr.Thickness)).ToArray();
        // Robots always report as an overlay with no outputs, levels or scale.
        if (robot)
        {
            var rattr = type.GetCustomAttribute<RobotAttribute>();
            return new(
                Kind: "robot",
                TypeName: type.FullName ?? type.Name,
                Name: rattr?.Name ?? type.Name,
                Description: rattr?.Description ?? string.Empty,
                Overlay: true,
                Levels: [],
                ScaleMin: double.NaN,
                ScaleMax: double.NaN,
                Params: prms.ToArray(),
                Outputs: [])
            {
                SupportsPositionPriceDigits = true
            };
        }
        // Without the attribute, an indicator falls back to its type name, overlay true and a NaN
        // scale.
        var iattr = type.GetCustomAttribute<IndicatorAttribute>();
        return new(
            Kind: "indicator",
            TypeName: type.FullName ?? type.Name,
            Name: iattr?.Name ?? type.Name,
            Description: iattr?.Description ?? string.Empty,
            Overlay: iattr?.Overlay ?? true,
            Levels: iattr?.Levels ?? [],
            ScaleMin: iattr?.ScaleMin ?? double.NaN,
            ScaleMax: iattr?.ScaleMax ?? double.NaN,
            Params: prms.ToArray(),
            Outputs: outputs);
    }

    public OutputsMsg Start(StartMsg start)
    {
        _timeframe = start.Timeframe;
        _timeframeSeconds = Timeframes.Seconds(start.Timeframe);
        // A backtest gets a fresh MemoryStorage, so it never writes to the host storage.
        _context = new AlgoContext(_channel, start.Backtest ? new MemoryStorage() : _storage, start.Timeframe, start.Backtest)
        {
            IsRobot = IsRobot
        };
        _context.BeginEvent();
        _context.SetSymbol(start.Symbol);
        _context.Time = DateTime.UnixEpoch.AddMilliseconds(start.TimeMs);
        // The context is new and holds no bars, so Replace from 0 simply appends all the start
        // bars.
        _context.Bars.Replace(0, start.Bars.Select(ToBar).ToList());
        _context.ApplyAccount(start.Account);
        _context.JustClosed.Clear();
        // Each Start creates a new instance, so no state survives from an earlier run.
        _algo = (Algo)Activator.CreateInstance(_type)!;
        _algo.Context = _context;
        SetParameters(_algo, start.Params);
        _outputs.Clear();
        foreach (var (property, _) in Outputs(_type))
        {
            // The engine creates every series, so each output property must be settable. The
            // Outputs order used here matches Describe and the arrays in OutputsMsg.
            if (property.SetMethod is null) throw new AlgoLoadException($"The output {property.Name} needs a setter: {{ get; set; }}.");
            var series = new OutputSeries();
            property.SetValue(_algo, series);
            _outputs.Add(series);
        }
        if (_algo is Indicator indicator)
        {
            indicator.RunInitialize();
            return Calculate(indicator, 0);
        }
        ((Robot)_algo).RunStart();
        // Robots return null, so a caller must not read the result for a robot.
        return null!;
    }

    public OutputsMsg Bars(BarsMsg bars)
    {
        var context = _context ?? throw NotStarted();
        var indicator = _algo as Indicator ?? throw new InvalidOperationException("Not an indicator.");
        context.BeginEvent();
        context.SetPrices(bars.Bid, bars.Ask);
        context.Time = DateTime.UnixEpoch.AddMilliseconds(bars.TimeMs);
        // Replace clamps From to the Count before the update, and the calculation restarts at the same index.
        int from = Math.Min(bars.From, context.Bars.Count);
        context.Bars.Replace(bars.From, bars.Bars.Select(ToBar).ToList());
        return Calculate(indicator, from);
    }

    public void Tick(TickMsg tick)
    {
        var context = _context ?? throw NotStarted();
        var robot = _algo as Robot ?? throw new InvalidOperationException("Not a robot.");
        context.BeginEvent();
        context.Time = DateTime.UnixEpoch.AddMilliseconds(tick.TimeMs);
        context.SetPrices(tick.Bid, tick.Ask);
        context.ApplyAccount(tick.Account);
        FireClosed(context, robot);
        double price = context.Price(tick.Bid);
        long barStart = Timeframes.BarStartMs(_timeframe, _timeframeSeconds, tick.TimeMs);
        var bars = context.Bars;
        // A tick whose bar start is later than the last bar's open starts a new bar at the tick
        // price with volume 1. RunBar runs before RunTick, and a stop requested in RunBar skips
        // RunTick and the second closed-position pass.
        if (bars.Count == 0 || barStart > bars.TimeMs(bars.Count - 1))
        {
            bars.Append(barStart, price, price, price, price, 1);
            robot.RunBar();
            if (context.StopRequested) return;
        }
        else if (barStart == bars.TimeMs(bars.Count - 1))
        {
            bars.UpdateLast(price, 1);
        }
        robot.RunTick();
        FireClosed(context, robot);
    }

    public void Stop()
    {
        // Does nothing for an indicator or before Start.
        if (_algo is Robot robot && _context is { } context)
        {
            context.BeginEvent();
            robot.RunStop();
        }
    }

    private static void FireClosed(AlgoContext context, Robot robot)
    {
        // Taking from the front reports positions in the order they closed, and any added during
        // RunPositionClosed are handled in the same loop.
        while (context.JustClosed.Count > 0)
        {
            var position = context.JustClosed[0];
            context.JustClosed.RemoveAt(0);
            robot.RunPositionClosed(position);
        }
    }

    private OutputsMsg Calculate(Indicator indicator, int from)
    {
        var context = _context!;
        int count = context.Bars.Count;
        // Resize keeps existing values and fills new slots with NaN, so a calculation from a later
        // index still sees earlier results.
        foreach (var output in _outputs) output.Resize(count);
        for (int i = from; i < count; i++)
        {
            // IsLastBar is true only for the final index, the bar that may still be forming.
            context.IsLastBar = i == count - 1;
            indicator.Calculate(i);
        }
        // Only the recalculated range is returned. With from 98 and count 100, each output array
        // has length 2; when from equals count, the arrays are empty.
        var values = new double[_outputs.Count][];
        for (int o = 0; o < _outputs.Count; o++)
        {
            values[o] = new double[count - from];
            for (int i = from; i < count; i++) values[o][i - from] = _outputs[o].Raw(i);
        }
        return new OutputsMsg(from, values);
    }

    /// <summary>
    /// Times and volume pass through unchanged, while every price goes through context.Price.
    /// </summary>
    private (long time, double open, double high, double low, double close, double volume) ToBar(BarDto b)
    {
        var c = _context!;
        return (b.T, c.Price(b.O), c.Price(b.H), c.Price(b.L), c.Price(b.C), b.V);
    }

    private static void SetParameters(Algo algo, Dictionary<string, double>? values)
    {
        if (values is null) return;
        foreach (var (property, attr) in Parameters(algo.GetType()))
        {
            // Unknown names, NaN or infinite values and read-only properties are skipped, so the
            // property keeps its default.
            if (!values.TryGetValue(property.Name, out double value) || !double.IsFinite(value) || property.SetMethod is null) continue;
            // A NaN Min or Max means that side has no bound.
            if (!double.IsNaN(attr.Min)) value = Math.Max(value, attr.Min);
            if (!double.IsNaN(attr.Max)) value = Math.Min(value, attr.Max);
            // Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4; a bool is true
            // for any nonzero value.
            object converted = ParamKind(property) switch
            {
                "int" => (int)Math.Clamp(Math.Round(value), int.MinValue, int.MaxValue),
                "bool" => value != 0,
                _ => value
            };
            property.SetValue(algo, converted);
        }
    }

    private static string ParamKind(PropertyInfo property) =>
        property.PropertyType == typeof(int) ? "int" : property.PropertyType == typeof(bool) ? "bool" : "double";

    /// <summary>
    /// Only int, double and bool properties that carry the attribute are listed, in metadata token
    /// order, so Describe and SetParameters walk the same list.
    /// </summary>
    private static IEnumerable<(PropertyInfo property, ParameterAttribute attr)> Parameters(Type type) =>
        type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Select(p => (property: p, attr: p.GetCustomAttribute<ParameterAttribute>()))
            .Where(x => x.attr is not null && (x.property.PropertyType == typeof(int)
                || x.property.PropertyType == typeof(double) || x.property.PropertyType == typeof(bool)))
            .OrderBy(x => x.property.MetadataToken)
            .Select(x => (x.property, x.attr!));

    private static IEnumerable<(PropertyInfo property, OutputAttribute attr)> Outputs(Type type) =>
        type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Select(p => (property: p, attr: p.GetCustomAttribute<OutputAttribute>()))
            .Where(x => x.attr is not null && x.property.PropertyType == typeof(OutputSeries))
            .OrderBy(x => x.property.MetadataToken)
            .Select(x => (x.property, x.attr!));

    private static InvalidOperationException NotStarted() => new("The algo has not started.");
}

/// <summary>Timeframe names the hosting side accepts, and the bar start time they open.</summary>
public static class Timeframes
{
    /// <summary>
    /// Unknown names fall back to one hour, the same as H1. BarStartMs ignores this value for the
    /// MN names and works in calendar months instead.
    /// </summary>
    public static long Seconds(string name) => name switch
    {
        "M1" => 60,
        "M5" => 300,
        "M15" => 900,
        "M30" => 1800,
        "H1" => 3600,
        "H4" => 14400,
        "D1" => 86400,
        "W1" => 604800,
        "MN" => 2592000,
        "MN3" => 7776000,
        "MN6" => 15552000,
        "MN12" => 31536000,
        _ => 3600
    };

    /// <summary>
    /// The open time, in milliseconds since the Unix epoch, of the bar a tick
    /// belongs to. W1 snaps to a Monday, MN.. to the named number of months,
    /// and every other timeframe to a multiple of its period.
    /// </summary>
    public static long BarStartMs(string name, long seconds, long timeMs)
    {
        // DivRem truncates toward zero, so a negative time with a remainder is moved down one
        // second to floor it: -1500 ms gives -1, then -2.
        long s = Math.DivRem(timeMs, 1000).Quotient;
        if (timeMs < 0 && timeMs % 1000 != 0) s--;
        if (name == "W1")
            return (s + 259200 - Mod(s + 259200, seconds) - 259200) * 1000;
        if (name.StartsWith("MN", StringComparison.Ordinal))
        {
            // The suffix gives the month count, so MN3 is 3. With MN3 an August date has index 7,
            // which floors to 6, giving a start of 1 July; with MN12 every month maps to January.
            int months = name == "MN" ? 1 : int.Parse(name.AsSpan(2), CultureInfo.InvariantCulture);
            var date = DateTimeOffset.FromUnixTimeSeconds(s).UtcDateTime;
            int index = date.Month - 1;
            var start = new DateTimeOffset(date.Year, (index - index % months) + 1, 1, 0, 0, 0, TimeSpan.Zero);
            return start.ToUnixTimeSeconds() * 1000;
        }
        // Example: M5 at 00:07:30 is s = 450; Mod(450, 300) = 150, so the bar opens at 300 s, or
        // 300000 ms.
        return (s - Mod(s, seconds)) * 1000;
    }

    /// <summary>
    /// Keeps the result in [0, b) even when a is negative, which plain % does not.
    /// </summary>
    private static long Mod(long a, long b) => ((a % b) + b) % b;
}
