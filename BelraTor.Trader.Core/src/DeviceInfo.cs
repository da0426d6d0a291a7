namespace BelraTor.Trader.Core;

/// <summary>
/// معلومات الجهاز المرسلة إلى الخادم والظاهرة في إدارة الجلسات: تنظيف
/// القيم وتركيبها، واسم ويندوز من رقم الإصدار.
/// </summary>
public static class DeviceInfo
{
    public const int MaxValueLength = 64;

    /// <summary>يركّب أزواج مفتاح=قيمة، الفراغات تُدمج، والرمز ';' يُزال.</summary>
    public static string Format(string os, string model, string name, string app) =>
        $"os={Clean(os)};model={Clean(model)};name={Clean(name)};app={Clean(app)}";

    public static string Clean(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return string.Empty;
        // ';' separates the pairs in Format, so it and control characters become spaces. Example:
        // "  Dell;\tXPS  " becomes "Dell XPS".
        var spaced = new string(value.Select(c => c is ';' || char.IsControl(c) ? ' ' : c).ToArray());
        var joined = string.Join(' ', spaced.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        // The trim after the cut can leave fewer than 64 characters.
        return joined.Length <= MaxValueLength ? joined : joined[..MaxValueLength].TrimEnd();
    }

    /// <summary>
    /// اسم ويندوز مع رقم الإصدار: البناء 22000+ من فرع Windows 10 هو Windows 11.
    /// </summary>
    public static string WindowsName(string productName, Version version)
    {
        var name = string.IsNullOrWhiteSpace(productName) ? "Windows" : productName.Trim();
        // Example: "Windows 10 Pro" with 10.0.22631 becomes "Windows 11 Pro 10.0.22631". The
        // prefix is compared ordinally.
        if (version.Major == 10 && version.Build >= 22000 && name.StartsWith("Windows 10", StringComparison.Ordinal))
            name = "Windows 11" + name["Windows 10".Length..];
        return $"{name} {version.Major}.{version.Minor}.{version.Build}";
    }
}
