using System.Globalization;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.Text;

namespace BelraTor.Trader.Algo;

/// <summary>
/// Compiles one algo file against the SDK, then refuses what the sandbox does not allow (files,
/// network, processes, reflection, threads, the environment...). The file needs no usings: they come
/// from a tree of their own, so every line stays where the user typed it.
/// </summary>
public static class AlgoCompiler
{
    public const string ForbiddenCode = "NTA100";

    private static readonly CSharpParseOptions ParseOptions = new(LanguageVersion.Preview);

    private static readonly SyntaxTree Usings = CSharpSyntaxTree.ParseText(
        "global using System;\nglobal using System.Collections.Generic;\nglobal using System.Linq;\nglobal using BelraTor.Algo;\n",
        ParseOptions, path: "Usings.cs", encoding: Encoding.UTF8);

    /// <summary>The runtime's core assemblies and the SDK, as files: the same set the sandbox loads.</summary>
    private static readonly Lazy<MetadataReference[]> References = new(() =>
    {
        var wanted = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "System.Private.CoreLib", "System.Runtime", "System.Collections", "System.Linq", "System.Runtime.Extensions", "netstandard" };
        var platform = ((string?)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") ?? string.Empty)
            .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
            .Where(path => wanted.Contains(Path.GetFileNameWithoutExtension(path)));
        return platform.Append(typeof(BelraTor.Algo.Algo).Assembly.Location)
            .Distinct().Select(path => (MetadataReference)MetadataReference.CreateFromFile(path)).ToArray();
    });

    private static readonly string[] ForbiddenNamespaces =
    [
        "System.IO", "System.Net", "System.Diagnostics", "System.Reflection", "System.Runtime", "System.Threading",
        "System.Security", "System.Resources", "Microsoft", "BelraTor.Algo.Hosting",
    ];

    private static readonly HashSet<string> ForbiddenTypes =
        ["System.Environment", "System.AppDomain", "System.AppContext", "System.Activator", "System.Console", "System.Type", "System.GC"];

    /// <summary>The user's file, as a tree whose line numbers are the ones typed.</summary>
    public static SyntaxTree ParseUser(string source) =>
        CSharpSyntaxTree.ParseText(SourceText.From(source ?? string.Empty, Encoding.UTF8), ParseOptions, path: "Algo.cs");

    /// <summary>Unoptimised, so that an exception's stack frame names the user's line it came from.</summary>
    public static CSharpCompilation CompilationFor(SyntaxTree tree, string assemblyName = "BelraTorAlgo") =>
        CSharpCompilation.Create(assemblyName, [Usings, tree], References.Value,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary,
                optimizationLevel: OptimizationLevel.Debug, allowUnsafe: false,
                nullableContextOptions: NullableContextOptions.Disable));

    public static CompileResult Compile(string source, string assemblyName)
    {
        var tree = ParseUser(source);
        var compilation = CompilationFor(tree, assemblyName);
        var diagnostics = compilation.GetDiagnostics()
            .Where(d => d.Severity >= DiagnosticSeverity.Warning && d.Location.SourceTree != Usings)
            .Select(ToDiagnostic)
            .Concat(Check(compilation, tree))
            .OrderBy(d => d.Line).ThenBy(d => d.Column)
            .ToList();
        if (diagnostics.Any(d => d.IsError)) return new CompileResult(false, [], [], diagnostics);

        using var assembly = new MemoryStream();
        using var pdb = new MemoryStream();
        var emitted = compilation.Emit(assembly, pdb, options: new EmitOptions(debugInformationFormat: DebugInformationFormat.PortablePdb));
        if (!emitted.Success)
            return new CompileResult(false, [], [], [.. diagnostics, .. emitted.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error).Select(ToDiagnostic)]);
        return new CompileResult(true, assembly.ToArray(), pdb.ToArray(), diagnostics);
    }

    private static AlgoDiagnostic ToDiagnostic(Diagnostic d)
    {
        var at = d.Location.GetLineSpan().StartLinePosition;
        var inFile = d.Location.SourceTree is not null;
        return new AlgoDiagnostic(inFile ? at.Line + 1 : 0, inFile ? at.Character + 1 : 0, d.Id,
            d.GetMessage(CultureInfo.InvariantCulture), d.Severity == DiagnosticSeverity.Error);
    }

    /// <summary>Every name in the file that binds to a forbidden type or one of its members: one error per type and line.</summary>
    private static IEnumerable<AlgoDiagnostic> Check(Compilation compilation, SyntaxTree tree)
    {
        var model = compilation.GetSemanticModel(tree);
        var seen = new HashSet<(int, string)>();
        foreach (var name in tree.GetRoot().DescendantNodes().OfType<SimpleNameSyntax>())
        {
            var info = model.GetSymbolInfo(name);
            var symbol = info.Symbol ?? info.CandidateSymbols.FirstOrDefault();
            if (symbol is null || Forbidden(symbol) is not { } type) continue;
            var at = name.GetLocation().GetLineSpan().StartLinePosition;
            if (seen.Add((at.Line, type)))
                yield return new AlgoDiagnostic(at.Line + 1, at.Character + 1, ForbiddenCode,
                    $"'{type}' is not available to algos: they run without files, network, processes, reflection, threads or the environment.", true);
        }
    }

    /// <summary>The full name of the forbidden type a symbol is or belongs to, else null.</summary>
    private static string? Forbidden(ISymbol symbol)
    {
        var type = symbol switch
        {
            IArrayTypeSymbol array => array.ElementType as INamedTypeSymbol,
            INamedTypeSymbol named => named,
            IMethodSymbol or IPropertySymbol or IFieldSymbol or IEventSymbol => symbol.ContainingType,
            _ => null,
        };
        for (; type is not null; type = type.ContainingType)
        {
            var space = type.ContainingNamespace is { IsGlobalNamespace: false } ns ? ns.ToDisplayString() : string.Empty;
            var full = space.Length == 0 ? type.MetadataName : space + "." + type.MetadataName;
            if (ForbiddenTypes.Contains(full) || ForbiddenNamespaces.Any(n => space == n || space.StartsWith(n + ".", StringComparison.Ordinal)))
                return full;
        }
        return null;
    }
}
