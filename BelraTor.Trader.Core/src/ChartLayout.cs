using System.Text.Json;
using BelraTor.Trader.Core.Charts;

namespace BelraTor.Trader.Core;

/// <summary>How a chart draws its prices.</summary>
public enum ChartStyle
{
    Candles,
    Bars,
    Line,
    HeikinAshi,
    Area,

    // Older names of the same styles.
    CandleSticks = Candles,
    HollowCandles = Candles,
    Bar = Bars,
}

/// <summary>A chart's own colours, as hex strings; an empty one follows the theme.</summary>
public sealed class ChartColorSet
{
    public static readonly string[] Names =
        ["Background", "Foreground", "Grid", "Up", "Down", "Line", "Bid", "Ask", "Volumes", "Buy", "Sell"];

    public string Background { get; set; } = string.Empty;
    public string Foreground { get; set; } = string.Empty;
    public string Grid { get; set; } = string.Empty;
    public string Up { get; set; } = string.Empty;
    public string Down { get; set; } = string.Empty;
    public string Line { get; set; } = string.Empty;
    public string Bid { get; set; } = string.Empty;
    public string Ask { get; set; } = string.Empty;
    public string Volumes { get; set; } = string.Empty;
    public string Buy { get; set; } = string.Empty;
    public string Sell { get; set; } = string.Empty;

    /// <summary>A colour by one of <see cref="Names"/>.</summary>
    public string this[string name]
    {
        get => name switch
        {
            "Background" => Background, "Foreground" => Foreground, "Grid" => Grid, "Up" => Up, "Down" => Down,
            "Line" => Line, "Bid" => Bid, "Ask" => Ask, "Volumes" => Volumes, "Buy" => Buy, "Sell" => Sell,
            _ => throw new KeyNotFoundException(name),
        };
        set
        {
            switch (name)
            {
                case "Background": Background = value; break;
                case "Foreground": Foreground = value; break;
                case "Grid": Grid = value; break;
                case "Up": Up = value; break;
                case "Down": Down = value; break;
                case "Line": Line = value; break;
                case "Bid": Bid = value; break;
                case "Ask": Ask = value; break;
                case "Volumes": Volumes = value; break;
                case "Buy": Buy = value; break;
                case "Sell": Sell = value; break;
                default: throw new KeyNotFoundException(name);
            }
        }
    }
}

/// <summary>What one chart shows. Grid and AskLine left null follow the application's settings.</summary>
public sealed class ChartView
{
    public bool? Grid { get; set; }
    public bool? AskLine { get; set; }
    public bool Volumes { get; set; }
    public bool PeriodSeparators { get; set; }
    public bool TradeHistory { get; set; } = true;
    public bool ChartShift { get; set; } = true;
    public bool AutoScroll { get; set; } = true;
    /// <summary>Pixels per bar; 0 until the chart sets it.</summary>
    public double BarSpacing { get; set; }
    public ChartColorSet? Colors { get; set; }
}

/// <summary>One chart of the workspace: its symbol, timeframe, style, view and indicators.</summary>
public sealed class ChartLayout
{
    public string Symbol { get; set; } = "EURUSD";
    public string Timeframe { get; set; } = "H1";
    public ChartStyle Style { get; set; }
    public ChartView? View { get; set; }
    public List<IndicatorSpec> Indicators { get; set; } = [];

    /// <summary>A deep copy.</summary>
    public ChartLayout Clone() => JsonSerializer.Deserialize<ChartLayout>(JsonSerializer.Serialize(this))!;
}

/// <summary>A saved chart look: the style, the view and the indicators, applied to any symbol.</summary>
public sealed class ChartTemplate
{
    public ChartStyle Style { get; set; }
    public ChartView? View { get; set; }
    public List<IndicatorSpec> Indicators { get; set; } = [];

    public static ChartTemplate From(ChartLayout layout)
    {
        var copy = layout.Clone();
        return new ChartTemplate { Style = copy.Style, View = copy.View, Indicators = copy.Indicators };
    }

    /// <summary>Gives the layout this look; its symbol and timeframe stay.</summary>
    public void ApplyTo(ChartLayout layout)
    {
        var look = From(new ChartLayout { Style = Style, View = View, Indicators = Indicators });
        layout.Style = look.Style;
        layout.View = look.View ?? layout.View;
        layout.Indicators = look.Indicators;
    }
}

/// <summary>A saved workspace: its charts, how many show at once and which one is active.</summary>
public sealed class ChartProfile
{
    public List<ChartLayout> Charts { get; set; } = [];
    public int ChartGrid { get; set; } = 1;
    public int ActiveChart { get; set; }
}
