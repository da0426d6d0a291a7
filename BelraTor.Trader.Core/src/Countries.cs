/*
 * Countries turns an embedded, pipe-separated table into a list of Country records that prefix the
 * dialing digits with "+". It also provides a few helpers for the sign-up form. Find and Default
 * look countries up by their two-letter code, with Default falling back to IQ. Phone builds an
 * international number from a dial code and what the user typed, and Age counts whole years
 * between two dates. Find, and therefore Default, depend on All, which is built once when the type
 * is first used.
 */
using System.Globalization;

namespace BelraTor.Trader.Core;

/// <summary>
/// جدول رموز الهواتف لنموذج التسجيل، مدمجًا داخل الأسمبلي.
/// صيغة السطر: CC|أسم العربي|English|dialDigits
/// </summary>
public static class Countries
{
    /// <summary>
    /// Each line needs at least four '|' fields, or the parse in All fails when the type
    /// initializes. Dial digits are not unique: "1" and "7" appear for several countries. Because
    /// of that, lookups go by code only, and a dial code cannot identify a country.
    /// </summary>
    private const string Table = """
        IQ|العراق|Iraq|964
        SA|السعودية|Saudi Arabia|966
        AE|الإمارات|United Arab Emirates|971
        KW|الكويت|Kuwait|965
        QA|قطر|Qatar|974
        BH|البحرين|Bahrain|973
        OM|عُمان|Oman|968
        JO|الأردن|Jordan|962
        LB|لبنان|Lebanon|961
        SY|سوريا|Syria|963
        PS|فلسطين|Palestine|970
        EG|مصر|Egypt|20
        LY|ليبيا|Libya|218
        TN|تونس|Tunisia|216
        DZ|الجزائر|Algeria|213
        MA|المغرب|Morocco|212
        MR|موريتانيا|Mauritania|222
        SD|السودان|Sudan|249
        YE|اليمن|Yemen|967
        SO|الصومال|Somalia|252
        DJ|جيبوتي|Djibouti|253
        KM|جزر القمر|Comoros|269
        AF|أفغانستان|Afghanistan|93
        AL|ألبانيا|Albania|355
        AD|أندورا|Andorra|376
        AO|أنغولا|Angola|244
        AR|الأرجنتين|Argentina|54
        AM|أرمينيا|Armenia|374
        AU|أستراليا|Australia|61
        AT|النمسا|Austria|43
        AZ|أذربيجان|Azerbaijan|994
        BD|بنغلاديش|Bangladesh|880
        BY|بيلاروسيا|Belarus|375
        BE|بلجيكا|Belgium|32
        BJ|بنين|Benin|229
        BT|بوتان|Bhutan|975
        BO|بوليفيا|Bolivia|591
        BA|البوسنة والهرسك|Bosnia and Herzegovina|387
        BW|بوتسوانا|Botswana|267
        BR|البرازيل|Brazil|55
        BN|بروناي|Brunei|673
        BG|بلغاريا|Bulgaria|359
        BF|بوركينا فاسو|Burkina Faso|226
        BI|بوروندي|Burundi|257
        KH|كمبوديا|Cambodia|855
        CM|الكاميرون|Cameroon|237
        CA|كندا|Canada|1
        CV|الرأس الأخضر|Cape Verde|238
        CF|جمهورية أفريقيا الوسطى|Central African Republic|236
        TD|تشاد|Chad|235
        CL|تشيلي|Chile|56
        CN|الصين|China|86
        CO|كولومبيا|Colombia|57
        CG|الكونغو|Congo|242
        CD|الكونغو الديمقراطية|Congo (DRC)|243
        CR|كوستاريكا|Costa Rica|506
        CI|ساحل العاج|Côte d'Ivoire|225
        HR|كرواتيا|Croatia|385
        CU|كوبا|Cuba|53
        CY|قبرص|Cyprus|357
        CZ|التشيك|Czechia|420
        DK|الدنمارك|Denmark|45
        DO|الدومينيكان|Dominican Republic|1
        EC|الإكوادور|Ecuador|593
        SV|السلفادور|El Salvador|503
        GQ|غينيا الاستوائية|Equatorial Guinea|240
        ER|إريتريا|Eritrea|291
        EE|إستونيا|Estonia|372
        SZ|إسواتيني|Eswatini|268
        ET|إثيوبيا|Ethiopia|251
        FJ|فيجي|Fiji|679
        FI|فنلندا|Finland|358
        FR|فرنسا|France|33
        GA|الغابون|Gabon|241
        GM|غامبيا|Gambia|220
        GE|جورجيا|Georgia|995
        DE|ألمانيا|Germany|49
        GH|غانا|Ghana|233
        GR|اليونان|Greece|30
        GT|غواتيمالا|Guatemala|502
        GN|غينيا|Guinea|224
        GW|غينيا بيساو|Guinea-Bissau|245
        GY|غيانا|Guyana|592
        HT|هايتي|Haiti|509
        HN|هندوراس|Honduras|504
        HK|هونغ كونغ|Hong Kong|852
        HU|المجر|Hungary|36
        IS|آيسلندا|Iceland|354
        IN|الهند|India|91
        ID|إندونيسيا|Indonesia|62
        IR|إيران|Iran|98
        IE|أيرلندا|Ireland|353
        IT|إيطاليا|Italy|39
        JM|جامايكا|Jamaica|1
        JP|اليابان|Japan|81
        KZ|كازاخستان|Kazakhstan|7
        KE|كينيا|Kenya|254
        XK|كوسوفو|Kosovo|383
        KG|قيرغيزستان|Kyrgyzstan|996
        LA|لاوس|Laos|856
        LV|لاتفيا|Latvia|371
        LS|ليسوتو|Lesotho|266
        LR|ليبيريا|Liberia|231
        LI|ليختنشتاين|Liechtenstein|423
        LT|ليتوانيا|Lithuania|370
        LU|لوكسمبورغ|Luxembourg|352
        MO|ماكاو|Macao|853
        MG|مدغشقر|Madagascar|261
        MW|ملاوي|Malawi|265
        MY|ماليزيا|Malaysia|60
        MV|جزر المالديف|Maldives|960
        ML|مالي|Mali|223
        MT|مالطا|Malta|356
        MU|موريشيوس|Mauritius|230
        MX|المكسيك|Mexico|52
        MD|مولدوفا|Moldova|373
        MC|موناكو|Monaco|377
        MN|منغوليا|Mongolia|976
        ME|الجبل الأسود|Montenegro|382
        MZ|موزمبيق|Mozambique|258
        MM|ميانمار|Myanmar|95
        NA|ناميبيا|Namibia|264
        NP|نيبال|Nepal|977
        NL|هولندا|Netherlands|31
        NZ|نيوزيلندا|New Zealand|64
        NI|نيكاراغوا|Nicaragua|505
        NE|النيجر|Niger|227
        NG|نيجيريا|Nigeria|234
        MK|مقدونيا الشمالية|North Macedonia|389
        NO|النرويج|Norway|47
        PK|باكستان|Pakistan|92
        PA|بنما|Panama|507
        PG|بابوا غينيا الجديدة|Papua New Guinea|675
        PY|باراغواي|Paraguay|595
        PE|بيرو|Peru|51
        PH|الفلبين|Philippines|63
        PL|بولندا|Poland|48
        PT|البرتغال|Portugal|351
        PR|بورتوريكو|Puerto Rico|1
        RO|رومانيا|Romania|40
        RU|روسيا|Russia|7
        RW|رواندا|Rwanda|250
        SM|سان مارينو|San Marino|378
        SN|السنغال|Senegal|221
        RS|صربيا|Serbia|381
        SC|سيشل|Seychelles|248
        SL|سيراليون|Sierra Leone|232
        SG|سنغافورة|Singapore|65
        SK|سلوفاكيا|Slovakia|421
        SI|سلوفينيا|Slovenia|386
        ZA|جنوب أفريقيا|South Africa|27
        KR|كوريا الجنوبية|South Korea|82
        SS|جنوب السودان|South Sudan|211
        ES|إسبانيا|Spain|34
        LK|سريلانكا|Sri Lanka|94
        SR|سورينام|Suriname|597
        SE|السويد|Sweden|46
        CH|سويسرا|Switzerland|41
        TW|تايوان|Taiwan|886
        TJ|طاجيكستان|Tajikistan|992
        TZ|تنزانيا|Tanzania|255
        TH|تايلاند|Thailand|66
        TL|تيمور الشرقية|Timor-Leste|670
        TG|توغو|Togo|228
        TT|ترينيداد وتوباغو|Trinidad and Tobago|1
        TR|تركيا|Türkiye|90
        TM|تركمانستان|Turkmenistan|993
        UG|أوغندا|Uganda|256
        UA|أوكرانيا|Ukraine|380
        GB|المملكة المتحدة|United Kingdom|44
        US|الولايات المتحدة|United States|1
        UY|الأوروغواي|Uruguay|598
        UZ|أوزبكستان|Uzbekistan|998
        VE|فنزويلا|Venezuela|58
        VN|فيتنام|Vietnam|84
        ZM|زامبيا|Zambia|260
        ZW|زيمبابوي|Zimbabwe|263
        """;

    /// <summary>
    /// TrimEntries removes the raw literal's indentation and any trailing '\r', and
    /// RemoveEmptyEntries skips blank lines. For example, "IQ|العراق|Iraq|964" becomes a Country
    /// with code "IQ" and dial "+964". A short line would throw IndexOutOfRangeException, which
    /// surfaces as a TypeInitializationException.
    /// </summary>
    public static IReadOnlyList<Country> All { get; } =
        Table.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
             .Select(line => line.Split('|')).Select(p => new Country(p[0], p[1], p[2], "+" + p[3])).ToList();

    /// <summary>
    /// This is a linear scan that ignores case, so "iq" finds the IQ entry. An unknown code or a
    /// null code gives null.
    /// </summary>
    public static Country? Find(string code) =>
        All.FirstOrDefault(c => string.Equals(c.Code, code, StringComparison.OrdinalIgnoreCase));

    /// <summary>البلد من منطقة النظام، والعراق عند تعذر تحديدها.</summary>
    public static Country Default()
    {
        // RegionInfo.CurrentRegion can throw ArgumentException for some cultures. A region that is
        // missing from the table also falls back to IQ. The ! depends on IQ staying in the table.
        try { return Find(RegionInfo.CurrentRegion.TwoLetterISORegionName) ?? Find("IQ")!; }
        catch (ArgumentException) { return Find("IQ")!; }
    }

    /// <summary>
    /// الرقم الدولي من رمز البلد والرقم المحلي — الخادم يعيد التحقق (E.164)،
    /// وهنا يُسقط الصفر البادئ بعد الرمز.
    /// </summary>
    public static string? Phone(string dial, string number)
    {
        // A null number is treated as empty, so it ends in the digit-count check and returns null.
        var typed = number ?? string.Empty;
        // Only '0' to '9' are kept, so spaces, dashes and brackets disappear. Arabic-Indic digits
        // are dropped too, because char.IsAsciiDigit rejects them.
        var digits = new string((typed).Where(char.IsAsciiDigit).ToArray());
        // A leading '+', possibly after spaces, means the user typed a full international number,
        // so the dial code is ignored. It must have 7 to 15 digits. For example, "+964 770 123
        // 4567" has 12 digits and becomes "+9647701234567".
        if (typed.TrimStart().StartsWith('+'))
            return digits.Length is >= 7 and <= 15 ? "+" + digits : null;
        // Leading trunk zeros are removed, so "07701234567" becomes "7701234567".
        digits = digits.TrimStart('0');
        // The dial string is reduced to its digits, so "+964" contributes "964". With the example
        // above, full is "9647701234567", which is 13 digits.
        var full = new string(dial.Where(char.IsAsciiDigit).ToArray()) + digits;
        // A local part under 5 digits, or a total over 15 digits (the E.164 limit), gives null.
        // For example, "0770" becomes "770" and is rejected.
        return digits.Length < 5 || full.Length > 15 ? null : "+" + full;
    }

    /// <summary>العمر بالسنوات الكاملة في التاريخ المعطى.</summary>
    public static int Age(DateOnly birth, DateOnly today)
    {
        // This is the difference of calendar years, which can be one too many if the birthday has
        // not yet come this year.
        var age = today.Year - birth.Year;
        // today.AddYears(-age) is the date exactly age years back. If birth falls after it, the
        // birthday is still ahead, so one year is taken off. For example, with a difference of 24
        // and a birthday one day later in the year than today, the result is 23.
        return birth > today.AddYears(-age) ? age - 1 : age;
    }
}
