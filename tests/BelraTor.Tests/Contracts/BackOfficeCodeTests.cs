/*
 * Round-trips a back-office code through Encode and Decode. It also checks which malformed codes
 * Decode refuses, shown by a null Code or a stated Reason.
 */
using BelraTor.Contracts;

namespace BelraTor.Tests.Contracts;

public class BackOfficeCodeTests
{
    static readonly BackOfficeCode Code = new(1, "Acme", "Acme Live", "live-1", "live", "https://trade.acme.test/a8443/",
        null, new string('a', 64), new string('k', 32));

    [Fact]
    public void WritesACodeAndReadsItBack()
    {
        // Whitespace and a newline inserted into the encoded text are ignored when it is read.
        var (back, reason) = BackOfficeCode.Decode(Code.Encode().Insert(12, "\n  "));

        Assert.Null(reason);
        // A null Spki comes back empty, so equality is checked after taking that one field from
        // the result.
        Assert.Empty(back!.Spki!);
        Assert.Equal(Code with { Spki = back.Spki }, back);
    }

    [Fact]
    public void RefusesAMalformedCode()
    {
        Assert.Null(BackOfficeCode.Decode("NTBO1.@@@").Code);
        // Without its first character the code is refused.
        Assert.Null(BackOfficeCode.Decode(Code.Encode()[1..]).Code);
        // An admin address without https is refused with this exact reason.
        Assert.Equal("The code has no https admin address.", BackOfficeCode.Decode((Code with { Admin = "http://trade.acme.test/" }).Encode()).Reason);
        Assert.Null(BackOfficeCode.Decode((Code with { CertSha256 = "" }).Encode()).Code);
    }
}
