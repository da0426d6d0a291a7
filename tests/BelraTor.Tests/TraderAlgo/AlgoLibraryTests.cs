/*
 * Exercises saving, exporting and importing scripts in a library rooted at a fresh temporary
 * folder. It covers how a script's kind is inferred from its source and how a file whose signature
 * does not verify is turned away.
 */
using BelraTor.Trader.Algo;
using BelraTor.Trader.Algo.Compat;

namespace BelraTor.Tests.TraderAlgo;

public sealed class AlgoLibraryTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("belrator-algos-").FullName;

    /// <summary>
    /// Deletes the folder recursively; xUnit makes a new instance for each test, so each test gets
    /// its own root.
    /// </summary>
    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public void SavedScriptExportsAndImportsAsANewEntry()
    {
        var library = new AlgoLibrary(_root);
        var saved = library.Save(null, "My robot", AlgoTemplates.Robot);
        Assert.Equal("robot", saved.Kind);
        var file = Path.Combine(_root, "shared" + AlgoLibrary.Extension);
        library.Export(saved.Id, file, "");

        // Importing the exported file adds a second entry with a fresh id and the same source, so
        // the library then lists two.
        var imported = library.Import(file);
        Assert.Equal(SignatureState.Unsigned, imported.Signature);
        Assert.NotEqual(saved.Id, imported.Entry!.Id);
        Assert.Equal(AlgoTemplates.Robot, library.Load(imported.Entry.Id));
        Assert.Equal(2, library.List().Count);
    }

    [Fact]
    public void ImportedMqlExpertIsKeptAsARobot()
    {
        var expert = AlgoImport.Translate("void OnTick() { }\n", "Tick.mq5");
        Assert.Equal("robot", new AlgoLibrary(_root).Save(null, "Tick", expert.Source).Kind);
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
        // An invalid signature means nothing is stored: no entry comes back and the library stays
        // empty.
        Assert.Null(imported.Entry);
        Assert.Empty(library.List());
    }
}
