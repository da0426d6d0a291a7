/*
 * Turns a base name, an accent name and a candle scheme into a resource dictionary of frozen solid
 * brushes, and, as a side effect of the same call, into the chart palette and light flag held in
 * static properties. Build first fills a key-to-hex map, choosing among a light, a midnight and a
 * dark column. It then parses each hex into a brush and finally derives the palette from that same
 * map through ChartOf. Chart and IsLight therefore reflect whichever Build ran last, and stay at
 * the dark palette and false until the first call.
 */
using System.Windows.Media;
using BelraTor.Trader.Windows.Chart;

namespace BelraTor.Trader.Windows.Services;

/// <summary>
/// Builds the application's brushes and the chart's palette for a base, an accent and a candle scheme.
/// </summary>
public static class ThemeKit
{
  public static readonly string[] Bases = ["Dark", "Midnight", "Light"];
  public static readonly string[] Accents = ["Teal", "Blue", "Violet", "Amber", "Rose"];
  public static readonly string[] Candles = ["GreenRed", "BlueRed", "Mono"];
  /// <summary>
  /// Replaced on every Build call, so readers see the palette of the most recent theme rather than
  /// one tied to a particular dictionary.
  /// </summary>
  public static ChartPalette Chart { get; private set; } = ChartPalette.Dark;
  public static bool IsLight { get; private set; }

  /// <summary>
  /// Any accent name not matched below, "Teal" included, falls through to the last triple. Brand is
  /// used on dark bases, while Text serves light bases.
  /// </summary>
  private static (string Brand, string Fill, string Text) AccentOf(string accent) => accent switch
  {
    "Blue"   => ("#5AA7FF", "#1F6FE5", "#1766C2"),
    "Violet" => ("#B49CFF", "#6D4BD8", "#6D4BD8"),
    "Amber"  => ("#F5B83D", "#A86400", "#945600"),
    "Rose"   => ("#FF7FA6", "#C2366B", "#B4245C"),
    _        => ("#2BC9A3", "#0E8567", "#0F7A5E")
  };

  /// <summary>
  /// Returns the Fill member only, so a swatch shows the dark-base fill colour whichever base is
  /// active.
  /// </summary>
  public static System.Windows.Media.Color AccentSample(string accent) =>
    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(AccentOf(accent).Fill);

  public static System.Windows.ResourceDictionary Build(string baseName, string accent, string candles)
  {
    // Only the exact strings "Light" and "Midnight" are recognised; any other base name takes the
    // third, dark value in each conditional below.
    bool light = baseName == "Light";
    bool midnight = baseName == "Midnight";
    var (brand, fill, text) = AccentOf(accent);

    // On a light base, the accent keys take the accent's Text colour for both stroke and fill. On
    // dark bases they take Brand and Fill. Hover is that colour darkened by 12 percent, and the
    // soft brush adds a low alpha.
    var map = new Dictionary<string, string>
    {
      ["ChromeBrush"] = light ? "#E9ECF0" : midnight ? "#000000" : "#0D0E11",
      ["PanelBrush"] = light ? "#FFFFFF" : midnight ? "#0C0C0E" : "#15171B",
      ["PanelAltBrush"] = light ? "#FFFFFF" : midnight ? "#161618" : "#1D2025",
      ["CardBrush"] = light ? "#F4F6F8" : midnight ? "#141416" : "#1B1E23",
      ["RowBrush"] = light ? "#FFFFFF" : midnight ? "#0C0C0E" : "#15171B",
      ["RowAltBrush"] = light ? "#F7F8FA" : midnight ? "#101012" : "#181A1F",
      ["HeaderBrush"] = light ? "#F1F3F6" : midnight ? "#111113" : "#1A1D22",
      ["HoverBrush"] = light ? "#E8ECF1" : midnight ? "#1C1C1F" : "#23272D",
      ["SelectedBrush"] = light ? "#E1EEFC" : midnight ? "#1B2533" : "#233246",
      ["LineBrush"] = light ? "#D5DAE1" : midnight ? "#1F1F23" : "#262A30",
      ["GridLineBrush"] = light ? "#ECEFF3" : midnight ? "#161618" : "#1E2126",
      ["ThumbBrush"] = light ? "#C2C8D0" : midnight ? "#2C2C30" : "#363B43",
      ["InputBrush"] = light ? "#FFFFFF" : midnight ? "#0A0A0B" : "#0F1114",
      ["ChartBackgroundBrush"] = light ? "#FFFFFF" : midnight ? "#000000" : "#0F1114",
      ["TextBrush"] = light ? "#15191E" : "#ECEEF1",
      ["MutedBrush"] = light ? "#4E565F" : "#A0A8B2",
      ["FaintBrush"] = light ? "#67707A" : "#838B95",
      ["AccentBrush"] = light ? text : brand, ["AccentFillBrush"] = light ? text : fill,
      ["AccentHoverBrush"] = light ? Shade(text, -0.12) : Shade(fill, -0.12),
      ["AccentSoftBrush"] = light ? Alpha(text, 31) : Alpha(brand, 42),
      ["UpBrush"] = light ? "#167A3F" : "#34C77B",
      ["DownBrush"] = light ? "#C42B22" : "#FF5F57",
      ["WarnBrush"] = light ? "#9A5B00" : "#F5A623",
      ["WarnSoftBrush"] = light ? "#FFF3D6" : "#3A2A06",
      ["InfoBrush"] = light ? "#1766C2" : "#5AA7FF",
      ["BuyBrush"] = light ? "#1766C2" : "#1F6FE5",
      ["SellBrush"] = light ? "#C9362C" : "#D93B33",
      ["BuyTextBrush"] = light ? "#1766C2" : "#5AA7FF",
      ["SellTextBrush"] = light ? "#C42B22" : "#FF6B60",
      ["BuySoftBrush"] = light ? "#E6F0FD" : midnight ? "#0E1A2C" : "#15243A",
      ["SellSoftBrush"] = light ? "#FDECEA" : midnight ? "#26100F" : "#331A1B",
      ["DemoBadgeBrush"] = light ? "#1766C2" : "#1E4E85", ["DemoBadgeTextBrush"] = "#FFFFFF",
      ["LiveBadgeBrush"] = "#C2410C", ["LiveBadgeTextBrush"] = "#FFFFFF",
      ["DangerFillBrush"] = light ? "#FDECEA" : "#3A1E1C",
      ["DangerBorderBrush"] = light ? "#F0B4AE" : "#7A3A36",
      ["WarnFillBrush"] = light ? "#FFF4DB" : "#3A2F14",
    };

    var dict = new System.Windows.ResourceDictionary();
    foreach ((string key, string hex) in map)
    {
      var brush = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
      // Freezing makes each brush immutable, so it cannot be changed after it is placed in the
      // dictionary.
      brush.Freeze();
      dict[key] = brush;
    }

    IsLight = light;
    // ChartOf reads several entries straight from the map, so those keys must exist in it.
    Chart = ChartOf(map, light, midnight, candles);
    return dict;
  }

  private static ChartPalette ChartOf(Dictionary<string, string> c, bool light, bool midnight, string candles)
  {
    // Any scheme other than "GreenRed" or "Mono" gets the blue-and-red pair.
    var (up, down) = candles switch
    {
      "GreenRed" => light ? ("#1A9E55", "#D2352B") : ("#26B36A", "#F0554A"),
      "Mono" => light ? ("#FFFFFF", "#15191E") : ("#ECEEF1", "#4A505A"),
      _ => light ? ("#1F6FE5", "#D93B33") : ("#2F7FF5", "#EB4B43"),
    };
    System.Func<string, System.Windows.Media.Color> P =
      hex => BelraTor.Trader.Windows.Chart.ChartColors.Parse(hex);
    return new ChartPalette(
      P(c["ChartBackgroundBrush"]),
      P(light ? "#E6EAEF" : midnight ? "#1C1C1F" : "#262A30"),
      P(c["LineBrush"]),
      P(light ? "#3F4750" : "#B4BBC4"),
      P(up), P(down),
      P(c["InfoBrush"]),
      P(light ? "#67707A" : "#8A929B"),
      P(light ? "#1766C2" : "#5AA7FF"),
      P(c["BuyBrush"]), P(c["SellBrush"]),
      P(light ? "#C42B22" : "#FF5F57"),
      P(light ? "#167A3F" : "#34C77B"),
      P(light ? "#67707A" : "#7C848D"),
      P(light ? "#9A5B00" : "#F5A623"),
      P(c["AccentBrush"]));
  }

  /// <summary>
  /// Prepends an alpha byte to a six-digit "#RRGGBB" string, giving "#AARRGGBB". For example,
  /// Alpha("#1766C2", 31) yields "#1F1766C2".
  /// </summary>
  private static string Alpha(string hex, int alpha) =>
    "#" + alpha.ToString("X2", System.Globalization.CultureInfo.InvariantCulture) + hex.Substring(1);

  /// <summary>
  /// A negative amount scales each channel toward black and a positive one moves it toward white;
  /// alpha is dropped from the result. For "#0E8567" at -0.12, the channels are 14×0.88=12.32,
  /// 133×0.88=117.04 and 103×0.88=90.64. These truncate to 12, 117 and 90, giving "#0C755A".
  /// </summary>
  private static string Shade(string hex, double amount)
  {
    byte Mix(byte v) => (byte)Math.Clamp(amount < 0 ? v * (1 + amount) : v + (255 - v) * amount, 0d, 255d);
    var color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex);
    return $"#{Mix(color.R):X2}{Mix(color.G):X2}{Mix(color.B):X2}";
  }
}
