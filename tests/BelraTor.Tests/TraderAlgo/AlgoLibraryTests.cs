using BelraTor.Trader.Algo;
using BelraTor.Trader.Algo.Compat;

namespace BelraTor.Tests.TraderAlgo;

public sealed class AlgoLibraryTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("belrator-algos-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public void SavedScriptExportsAndImportsAsANewEntry()
    {
        var library = new AlgoLibrary(_root);
        var saved = library.Save(null, "My robot", AlgoTemplates.Robot);
        Assert.Equal("robot", saved.Kind);
        var file = Path.Combine(_root, "shared" + AlgoLibrary.Extension);
        library.Export(saved.Id, file, "");

        var imported = library.Import(file);
        Assert.Equal(SignatureState.Unsigned, imported.Signature);
        Assert.NotEqual(saved.Id, imported.Entry!.Id);
        Assert.Equal(AlgoTemplates.Robot, library.Load(imported.Entry.Id));
        Assert.Equal(2, library.List().Count);
    }

    [Fact]
    public void FileWithABadSignatureIsNotKept()
    {
        var library = new AlgoLibrary(_root);
        var file = Path.Combine(_root, "forged" + AlgoLibrary.Extension);
        File.WriteAllText(file, """
            {"format":"belrator-algo/1","name":"Forged","kind":"indicator","source":"x","exported":"2026-01-01T00:00:00Z",
             "signer":"Ann","publicKey":"AAAA","signature":"AAAA"}
            """);
        var imported = library.Import(file);
        Assert.Equal(SignatureState.Invalid, imported.Signature);
        Assert.Null(imported.Entry);
        Assert.Empty(library.List());
    }

    [Fact]
    public void ImportPicksTheTranslatorAndRefusesOversizedText()
    {
        Assert.False(AlgoImport.Translate(new string(' ', 2 * 1024 * 1024 + 1), "big.mq5").Success);
        var cTrader = AlgoImport.Translate("""
            using cAlgo.API;
            [Indicator(IsOverlay = true)]
            public class Mid : Indicator { public override void Calculate(int index) { } }
            """, "mid.cs");
        Assert.Equal("cTrader", cTrader.From);
        Assert.Equal("MQL5", AlgoImport.Translate("int OnInit() { return 0; }\nvoid OnTick() { }\n", "ea.mq5").From);
    }
}
