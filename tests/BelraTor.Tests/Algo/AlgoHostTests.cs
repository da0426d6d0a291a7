using System.Diagnostics;
using System.Text;
using BelraTor.Algo.Hosting;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.Text;

namespace BelraTor.Tests.Algo;

public class AlgoHostTests
{
    const string Source = """
        using BelraTor.Algo;
        [Indicator("Close")]
        public class Close : Indicator
        {
            [Output("Value")] public OutputSeries Value { get; set; }
            public override void Calculate(int index)
            {
                if (index > 0) throw new System.InvalidOperationException("bad bar");
                Value[index] = Bars.Close[index];
            }
        }
        """;

    static (byte[] Dll, byte[] Pdb) Compile(string source)
    {
        var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")!)
            .Split(Path.PathSeparator).Select(p => MetadataReference.CreateFromFile(p));
        var compilation = CSharpCompilation.Create("UserAlgo",
            [CSharpSyntaxTree.ParseText(SourceText.From(source, Encoding.UTF8), path: "Close.cs")],
            references, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        using var dll = new MemoryStream();
        using var pdb = new MemoryStream();
        var result = compilation.Emit(dll, pdb, options: new EmitOptions(debugInformationFormat: DebugInformationFormat.PortablePdb));
        Assert.True(result.Success, string.Join("\n", result.Diagnostics));
        return (dll.ToArray(), pdb.ToArray());
    }

    [Fact]
    public async Task Host_answers_Load_with_the_description_and_reports_a_user_exception_with_its_line()
    {
        var (dll, pdb) = Compile(Source);
        var host = Path.Combine(AppContext.BaseDirectory, "algohost", OperatingSystem.IsWindows() ? "BelraTor.AlgoHost.exe" : "BelraTor.AlgoHost");
        using var process = Process.Start(new ProcessStartInfo(host) { RedirectStandardInput = true, RedirectStandardOutput = true })!;
        var input = process.StandardInput.BaseStream;
        var output = process.StandardOutput.BaseStream;
        async Task<(MessageType, byte[])> Next() => (await Frames.ReadAsync(output, 1 << 20, CancellationToken.None))!.Value;

        Frames.Write(input, MessageType.Load, new LoadMsg(Convert.ToBase64String(dll), Convert.ToBase64String(pdb), "test"));
        var (type, body) = await Next();
        var meta = Frames.Body<MetaMsg>(body);
        Assert.Equal((MessageType.Meta, "indicator", "Close", "Value"), (type, meta.Kind, meta.Name, meta.Outputs[0].Name));

        var symbol = new SymbolDto("EURUSD", 4, 100000, 100, 1000000, 100, "EUR", "USD", 0, 0);
        var account = new AccountDto(0, 0, 0, 0, "USD", 100, [], []);
        Frames.Write(input, MessageType.Init, new StartMsg([], symbol, "H1", [new(0, 1, 1, 1, 12345, 1)], account, 0, false));
        (type, body) = await Next();
        Assert.Equal((MessageType.Outputs, 1.2345), (type, Frames.Body<OutputsMsg>(body).Values[0][0]));
        Assert.Equal(MessageType.Done, (await Next()).Item1);

        Frames.Write(input, MessageType.Bars, new BarsMsg(1, [new(3_600_000, 1, 1, 1, 12346, 1)], 0, 0, 0));
        (type, body) = await Next();
        var error = Frames.Body<ErrorMsg>(body);
        Assert.Equal((MessageType.Error, "bad bar", 8), (type, error.Message, error.Line));
        Assert.True(process.WaitForExit(10_000));
    }
}
