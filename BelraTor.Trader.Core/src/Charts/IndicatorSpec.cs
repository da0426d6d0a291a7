using System.Text.Json.Serialization;

namespace BelraTor.Trader.Core.Charts;

/// <summary>An indicator instance on a chart — serialized with the workspace. Params is the
/// ordered parameter list; an empty array means "the catalog defaults".</summary>
/// <remarks>The Id is a catalog id, or <c>"algo:&lt;guid&gt;"</c> for an algorithm drawn as an
/// indicator (<see cref="IsAlgo"/>).</remarks>
public sealed class IndicatorSpec
{
    /// <summary>
    /// Stays "sma" when a saved spec carries no Id.
    /// </summary>
    public string Id { get; set; } = "sma";
    /// <summary>
    /// Empty means catalog defaults, not zero parameters; Upgrade returns empty to drop a stale
    /// layout.
    /// </summary>
    public double[] Params { get; set; } = [];
    public string? Color { get; set; }

    /// <summary>True for a workspace algorithm: <see cref="Id"/> is <c>"algo:"</c> plus the
    /// algorithm's GUID.</summary>
    [JsonIgnore]
    public bool IsAlgo => Id.StartsWith("algo:", StringComparison.Ordinal);

    /// <summary>Resolves the definition: the built-in catalog first, then
    /// <see cref="External"/> — a workspace algorithm is not in the built-in catalog.</summary>
    [JsonIgnore]
    public Trader.Indicators.IndicatorDef? Def =>
        Trader.Indicators.Catalog.Find(Id) ?? External?.Invoke(Id);

    /// <summary>Delivered by the shell: maps an external Id to its chartable definition.
    /// Null when nothing has been delivered.</summary>
    public static Func<string, Trader.Indicators.IndicatorDef?>? External { get; set; }

    /// <summary>
    /// Defaults come from the catalog, else from the external definition. An unresolved id gets an
    /// empty array, which again means defaults.
    /// </summary>
    public static IndicatorSpec Of(string id, string? color = null) =>
        new() { Id = id, Params = (Trader.Indicators.Catalog.Find(id) ?? External?.Invoke(id))?.Defaults ?? [], Color = color };

    /// <summary>Brings a value tuned under an older catalog layout up to the current layout.
    /// Positional binding has no way to know which layout saved a value, so an indicator that
    /// gained parameters would shift every saved value into the wrong parameter. Each case maps
    /// a known superseded layout onto the current one, either preserving the user's settings or
    /// falling back to defaults. A value whose length matches no known layout is returned
    /// unchanged.</summary>
    public static double[] Upgrade(string id, double[] saved) => id switch
    {
        // A two-value layout gained a leading parameter; the first saved value fills both
        // leading slots.
        "massindex" when saved.Length == 2 => [saved[0], saved[0], saved[1]],
        // An earlier single-parameter layout falls back to the defaults.
        "zigzag" when saved.Length == 1 => [],
        // An earlier single-parameter layout falls back to the defaults.
        "vwap" when saved.Length == 1 => [],
        _ => saved
    };

    /// <summary>
    /// Params is cloned so editing the copy's array leaves the original's values untouched.
    /// </summary>
    public static IndicatorSpec Copy(IndicatorSpec spec) => new()
    {
        Id = spec.Id, Params = (double[])spec.Params.Clone(), Color = spec.Color,
    };
}
