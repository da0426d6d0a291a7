using BelraTor.Contracts.Client.V1;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Markup;

namespace BelraTor.Trader.Windows.Localization;

/// <summary>
/// The words of the trader, one JSON file a language among the resources under Localization.
/// A key a language lacks falls back to English, and to the key itself when English lacks it too;
/// a key held twice in one language is an error at startup.
/// </summary>
public static class Loc
{
    /// <summary>The language that is always whole: the fallback of every other key.</summary>
    public const string Fallback = "en";

    /// <summary>The language when none, or one the program has no file for, is asked for.</summary>
    public const string Default = "ar";

    /// <summary>The key of a language's own name in its file.</summary>
    public const string NameKey = "LanguageName";

    /// <summary>The languages whose letters go right to left, by subtag.</summary>
    public static readonly IReadOnlySet<string> RtlLanguages = new HashSet<string>(StringComparer.Ordinal) { "ar" };

    /// <summary>
    /// Only resources named with this prefix and ending in .json are read as language files.
    /// </summary>
    private const string ResourcePrefix = "Localization.";

    /// <summary>
    /// The texts of each language by key; files whose names share the language code before
    /// the first dot are merged.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> Files = LoadFiles();

    /// <summary>The languages there are files for: Arabic first, then English, then the rest by code.</summary>
    public static IReadOnlyList<string> Languages { get; } = Files.Keys
        .OrderBy(c => c == Default ? 0 : c == Fallback ? 1 : 2)
        .ThenBy(c => c, StringComparer.Ordinal)
        .ToArray();

    /// <summary>The language the strings below are given in.</summary>
    public static string Language { get; private set; } = Default;

    /// <summary>Whether the language reads from right to left: the left and right words swap then.</summary>
    public static bool IsRtl => IsRtlLanguage(Language);

    /// <summary>Whether the current language is Arabic.</summary>
    public static bool IsArabic => Language == Default;

    /// <summary>Whether a language reads from right to left, judged by its subtag before the first hyphen.</summary>
    public static bool IsRtlLanguage(string language)
    {
        // "ar-SA" counts through its "ar" subtag. Null or empty is never right to left, and
        // matching is ordinal, so "AR" does not count.
        var subtag = (language ?? string.Empty).Split('-')[0];
        return subtag.Length > 0 && RtlLanguages.Contains(subtag);
    }

    /// <summary>The name of a language in that language, the code when its file has none.</summary>
    public static string NativeName(string language) =>
        Files.TryGetValue(language, out var texts) && texts.TryGetValue(NameKey, out var name) ? name : language;

    /// <summary>
    /// Switches the language. One the program has no file for turns into Arabic rather than failing.
    /// </summary>
    public static void Use(string language) =>
        Language = Files.ContainsKey(language ?? string.Empty) ? language : Default;

    /// <summary>Its text of a key in the current language, the English text for one it does not hold.</summary>
    public static string Get(string key) => GetIn(key, Language);

    /// <summary>What a text starts with that a left-to-right mark goes before.</summary>
    private static readonly Regex LeadingNeutral = new(
        @"^(\p{N}|\p{P}|\s)+(?!\p{N})",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// A text as it should show in a right-to-left language: a left-to-right mark goes at its
    /// start. Unchanged in a left-to-right language.
    /// </summary>
    public static string Bidi(string text) =>
        !IsRtl ? text : LeadingNeutral.Replace(text, "\u200E$0");

    /// <summary>A translated sentence that fills in some values.</summary>
    public static string Format(string key, params object[] args) =>
        string.Format(CultureInfo.InvariantCulture, Get(key), args);

    /// <summary>Whether a key has a text at all, for the few that may lack one.</summary>
    public static bool Has(string key) =>
        Files[Fallback].ContainsKey(key) || Files.TryGetValue(Language, out var texts) && texts.ContainsKey(key);

    /// <summary>Its text of a key in the chosen language, the English text for one it does not hold and the key when neither has it.</summary>
    public static string GetIn(string key, string language) =>
        Files.TryGetValue(language, out var texts) && texts.TryGetValue(key, out var text) ? text
        : Files[Fallback].TryGetValue(key, out var english) ? english
        : key;

    /// <summary>All the texts of a language, for holding it up against another.</summary>
    public static IReadOnlyDictionary<string, string> TextsOf(string language) => Files[language];

    /// <summary>
    /// This runs from the static initializer, so a duplicate key, a null text or a missing en or ar
    /// file fails the first use of Loc with a TypeInitializationException.
    /// </summary>
    private static Dictionary<string, Dictionary<string, string>> LoadFiles()
    {
        var assembly = typeof(Loc).Assembly;
        // Codes compare ordinally, so Use, GetIn and TextsOf take a code only in the exact case of
        // its file name.
        var files = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);
        foreach (var resource in assembly.GetManifestResourceNames())
        {
            if (!resource.StartsWith(ResourcePrefix, StringComparison.Ordinal) || !resource.EndsWith(".json", StringComparison.Ordinal))
                continue;
            // Example: "Localization.ar.orders.json" gives "ar" and is merged with
            // "Localization.ar.json".
            var code = resource[ResourcePrefix.Length..^".json".Length].Split('.')[0];
            using var stream = assembly.GetManifestResourceStream(resource)!;
            using var document = JsonDocument.Parse(stream);
            if (!files.TryGetValue(code, out var texts))
                files[code] = texts = new Dictionary<string, string>(StringComparer.Ordinal);
            // Two files holding one key is an error, not whichever file is read first.
            foreach (var entry in document.RootElement.EnumerateObject())
                if (!texts.TryAdd(entry.Name, entry.Value.GetString()
                    ?? throw new InvalidOperationException($"{resource}: \"{entry.Name}\" has no text.")))
                    throw new InvalidOperationException($"{resource}: \"{entry.Name}\" is in another file of \"{code}\" too.");
        }
        // Use returns Default for an unknown code, and GetIn reads Fallback unconditionally, so
        // both files must exist.
        if (!files.ContainsKey(Fallback) || !files.ContainsKey(Default))
            throw new InvalidOperationException($"The program has no {Fallback}.json or {Default}.json in Localization.");
        return files;
    }

    /// <summary>The words a login error code goes out in, the code itself when there are none.</summary>
    public static string LoginError(string code) =>
        code is null ? string.Empty : Has("Login_" + code) ? Get("Login_" + code) : code;

    /// <summary>The word a refused order goes out in, its reason when there is none.</summary>
    public static string Reject(string reason) =>
        Has("Reject_" + reason) ? Get("Reject_" + reason) : reason;

    /// <summary>
    /// A failed order in words. "unknown_result" and "expired_unknown" are not a refusal:
    /// whether the order stood is not known, and the words say so.
    /// </summary>
    public static string OrderFailure(string reason) =>
        reason is "unknown_result" or "expired_unknown"
            ? Get("Reject_unknown_result")
            : Format("Rejected", Reject(reason));

    /// <summary>
    /// Why the market does not trade, for a message that stands by itself. Empty when it trades.
    /// </summary>
    public static string Market(MarketStatus? status, bool brief = false) =>
        Market(status, brief, DateTimeOffset.UtcNow, TimeZoneInfo.Local);

    /// <summary>The when of <see cref="Market(MarketStatus?,bool)"/> for a reading of a clock and a zone.</summary>
    public static string Market(MarketStatus? status, bool brief, DateTimeOffset now, TimeZoneInfo zone)
    {
        // A null status also gives an empty text.
        if (status is null || status.Tradable)
            return string.Empty;
        // Any state other than Holiday and NoPrice reads as closed.
        var (shortKey, longKey) = status.State switch
        {
            MarketState.Holiday => ("MarketShort_Holiday", "Market_Holiday"),
            MarketState.NoPrice => ("MarketShort_NoPrice", "Market_NoPrice"),
            _ => ("MarketShort_Closed", "Market_Closed"),
        };
        if (brief)
            return Get(shortKey);
        // A NoPrice market has no opening time to give, and a NextOpenMs of zero or less is taken
        // as unknown. The timed texts use the long key plus "At", such as "Market_HolidayAt".
        return status.State != MarketState.NoPrice && status.NextOpenMs > 0
            ? Format(longKey + "At", OpensAt(status.NextOpenMs, now, zone))
            : Get(longKey);
    }

    /// <summary>
    /// A UTC millisecond as a time of the zone: today, tomorrow or a weekday within the coming
    /// week, the full date beyond it.
    /// </summary>
    public static string OpensAt(long utcMs, DateTimeOffset now, TimeZoneInfo zone)
    {
        var open = TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeMilliseconds(utcMs), zone);
        // Days count calendar dates in the zone, not 24-hour spans: at 23:00, an opening at 01:00
        // is one day away and reads "Tomorrow". An opening already past gives a negative count and
        // the full date.
        var days = (open.Date - TimeZoneInfo.ConvertTime(now, zone).Date).Days;
        // This is invariant 24-hour time in every language.
        var time = open.ToString("HH:mm", CultureInfo.InvariantCulture);
        // Day_ keys follow DayOfWeek, so Day_0 is Sunday. Seven days or more gives the date, so a
        // weekday name never means the one a week on.
        return days switch
        {
            0 => $"{Get("Today")} {time}",
            1 => $"{Get("Tomorrow")} {time}",
            >= 2 and < 7 => $"{Get("Day_" + ((int)open.DayOfWeek).ToString())} {time}",
            _ => open.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
        };
    }
}

/// <summary>
/// The words of a view, looked up where the view says them: XAML calls no method,
/// so this gives it the text of a key in the current language.
/// </summary>
[MarkupExtensionReturnType(typeof(string))]
public sealed class T(string key) : MarkupExtension
{
    public string Key { get; set; } = key;

    /// <summary>
    /// XAML needs this parameterless constructor to set Key as a property.
    /// </summary>
    public T() : this(string.Empty) { }

    /// <summary>
    /// The text is read once, when the view is built. Switching language later leaves views already
    /// shown unchanged.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider) => Loc.Get(Key);
}
