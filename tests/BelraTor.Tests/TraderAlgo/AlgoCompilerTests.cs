/*
 * Checks that algo source compiles to an assembly and debug symbols, and that compile errors and
 * refused API uses are reported at the source lines the user typed.
 */
using BelraTor.Trader.Algo;

namespace BelraTor.Tests.TraderAlgo;

public class AlgoCompilerTests
{
    [Fact]
    public void RobotTemplateCompilesToAssemblyAndPdb()
    {
        var result = AlgoCompiler.Compile(AlgoTemplates.Robot, "BelraTorAlgo");
        // The compiler's error list becomes the failure message, so a broken template shows why it
        // failed.
        Assert.True(result.Success, string.Join("\n", result.Errors));
        Assert.NotEmpty(result.Assembly);
        Assert.NotEmpty(result.Pdb);
    }

    [Fact]
    public void BrokenCodeGivesErrorsAtTheLinesTyped()
    {
        var result = AlgoCompiler.Compile(Lines("int x = \"a\";", "Foo();"), "BelraTorAlgo");
        Assert.False(result.Success);
        Assert.Equal([5, 6], result.Diagnostics.Where(d => d.IsError).Select(d => d.Line));
    }

    [Fact]
    public void FilesEnvironmentAndReflectionAreRefusedAtTheirLines()
    {
        var result = AlgoCompiler.Compile(Lines(
            "var secret = System.IO.File.ReadAllText(\"secret.txt\");",
            "var who = Environment.GetEnvironmentVariable(\"USER\");",
            "var methods = GetType().GetMethods();",
            "var fine = Math.Abs(index);"), "BelraTorAlgo");
        Assert.False(result.Success);
        Assert.All(result.Diagnostics.Where(d => d.IsError), d => Assert.Equal(AlgoCompiler.ForbiddenCode, d.Code));
        Assert.Equal([5, 6, 7], result.Diagnostics.Where(d => d.IsError).Select(d => d.Line).Distinct());
    }

    /// <summary>An indicator whose Calculate body starts at line 5.</summary>
    internal static string Lines(params string[] body) =>
        "public class Probe : Indicator\n{\n    public override void Calculate(int index)\n    {\n"
        + string.Concat(body.Select(line => "        " + line + "\n")) + "    }\n}\n";
}
