/*
 * Converts the source of a cTrader indicator or robot into BelraTor algo source, or explains why
 * it cannot. Translate parses the text with Roslyn and fails on the first syntax error. The
 * Rewriter then swaps each class's Indicator or Robot attribute and its Parameter and Output
 * properties for BelraTor equivalents. Afterwards the cAlgo usings are moved inside the
 * namespaces, loose top-level declarations are wrapped in a cAlgo namespace, and a comment header
 * is prepended. The header holds the Marker, fixed lines and every note the Rewriter collected,
 * and the same notes are returned with the result.
 */
using System.Globalization;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraTor.Trader.Algo.Compat;

// Brings a cTrader (cAlgo) Indicator or Robot into BelraTor's C# API.
public static class CTraderImport
{
    /// <summary>
    /// Emitted as the first line of every successful translation, so a translated file starts with
    /// this exact text.
    /// </summary>
    public const string Marker = "// Imported from cTrader (cAlgo) by BelraTor.";

    /// <summary>
    /// A plain ordinal substring test, so a mention of cAlgo.API anywhere in the text counts,
    /// including inside comments or strings.
    /// </summary>
    public static bool Looks(string source) => source.Contains("cAlgo.API", StringComparison.Ordinal);

    public static ImportResult Translate(string source)
    {
        var notes = new List<string>();
        // A null source is parsed as empty text; the Preview language version lets newer C# syntax
        // parse without errors.
        var root = CSharpSyntaxTree.ParseText(source ?? string.Empty, new CSharpParseOptions(LanguageVersion.Preview)).GetCompilationUnitRoot();
        var error = root.GetDiagnostics().FirstOrDefault(d => d.Severity == DiagnosticSeverity.Error);
        if (error is not null)
        {
            // Roslyn line positions are zero-based, so one is added to report the line an editor
            // would show.
            var line = error.Location.GetLineSpan().StartLinePosition.Line + 1;
            return new ImportResult(false, source ?? string.Empty, "cTrader",
                new[] {$"The file is not valid C# (line {line}): {error.GetMessage(CultureInfo.InvariantCulture)}"});
        }

        // Namespaces: keep every non-cAlgo namespace the file declared and add
        // cAlgo.API around the content, so Bars, Positions, Symbol and the enums resolve.
        var usings = root.Usings.Where(u => (u.Name?.ToString() ?? string.Empty).StartsWith("cAlgo", StringComparison.Ordinal)).ToList();
        // cAlgo.API is supplied only when the file had no cAlgo using at all; cAlgo.API.Indicators
        // is added separately below unless that exact name is already present.
        if (usings.Count == 0) usings.Add(SyntaxFactory.UsingDirective(SyntaxFactory.ParseName("cAlgo.API")));
        if (!usings.Any(u => u.Name?.ToString() == "cAlgo.API.Indicators")) usings.Add(SyntaxFactory.UsingDirective(SyntaxFactory.ParseName("cAlgo.API.Indicators")));
        // The cAlgo usings are removed from the top of the file here and re-added inside each
        // namespace further down; all other usings stay where they were.
        root = root.RemoveNodes(root.Usings.Where(u => (u.Name?.ToString() ?? string.Empty).StartsWith("cAlgo", StringComparison.Ordinal))!, SyntaxRemoveOptions.KeepNoTrivia)!;
        // Trivia is stripped and an elastic newline is added so NormalizeWhitespace can lay each
        // using out on its own line.
        var usingList = SyntaxFactory.List(usings.Select(u => u.WithoutTrivia().WithTrailingTrivia(SyntaxFactory.ElasticCarriageReturnLineFeed)));

        // The rewriter appends to notes while it visits, and those notes feed both the header and
        // the returned result.
        var rewriter = new Rewriter(notes);
        root = (CompilationUnitSyntax)rewriter.Visit(root)!;
        // Algos counts the classes whose Indicator or Robot attribute was replaced; if it is zero,
        // the original text is returned unchanged together with a failure message.
        if (rewriter.Algos == 0) return new ImportResult(false, source ?? string.Empty, "cTrader", new[] {"No class with cTrader's [Indicator] or [Robot] attribute was found."});

        // Only the namespaces directly under the compilation unit get the cAlgo usings, placed
        // before the usings each namespace already declares.
        root = root.ReplaceNodes(root.Members.OfType<BaseNamespaceDeclarationSyntax>(), (_, ns) => ns switch
        {
            NamespaceDeclarationSyntax block => block.WithUsings(usingList.AddRange(block.Usings)),
            FileScopedNamespaceDeclarationSyntax scoped => scoped.WithUsings(usingList.AddRange(scoped.Usings)),
            _ => ns,
        })!;
        // Any member outside a namespace, such as a class at file level, is moved into a new cAlgo
        // namespace that carries the same using list.
        var declarations = root.Members.Where(m => m is not BaseNamespaceDeclarationSyntax).ToList();
        if (declarations.Count > 0)
        {
            var wrapper = SyntaxFactory.NamespaceDeclaration(SyntaxFactory.ParseName("cAlgo")).WithUsings(usingList).WithMembers(SyntaxFactory.List(declarations));
            // The wrapper namespace comes first, followed by the namespaces the file already
            // declared, in their existing order.
            root = root.WithMembers(SyntaxFactory.List(root.Members.Where(m => m is BaseNamespaceDeclarationSyntax).Prepend(wrapper)));
        }

        var header = new List<string>
        {
            Marker,
            "// cTrader's names (Indicator, Robot, DataSeries, Symbol, Positions, ExecuteMarketOrder...) come from BelraTor's own",
            "// layer and run in BelraTor's sandbox: no files, no network, its own chart's symbol only (docs/algo, section 8)."
        };
        // Each note becomes one "// - " line after the three fixed header lines.
        header.AddRange(notes.Select(n => "// - " + n));
        // The whole tree is reformatted with four-space indents and LF line ends, and the result
        // ends with one trailing newline.
        var translated = string.Join("\n", header) + "\n\n" + root.NormalizeWhitespace(indentation: "    ", eol: "\n").ToFullString() + "\n";
        return new ImportResult(true, translated, "cTrader", notes);
    }

    /// <summary>
    /// Receives the shared notes list; because Algos is set while visiting, Translate reads it only
    /// after Visit returns.
    /// </summary>
    private sealed class Rewriter(List<string> notes) : CSharpSyntaxRewriter
    {
        public int Algos { get; private set; }

        public override SyntaxNode? VisitClassDeclaration(ClassDeclarationSyntax node)
        {
            // The base visit runs first, so nested classes are rewritten before their containing
            // class is inspected.
            var visited = (ClassDeclarationSyntax) base.VisitClassDeclaration(node)!;
            var attributes = visited.AttributeLists.SelectMany(l => l.Attributes).ToList();
            var target = attributes.FirstOrDefault(a =>
            {
                var name = Name(a);
                return name == "Indicator" || name == "Robot";
            });
            if (target is null) return visited;
            Algos++;
            var className = visited.Identifier.Text;
            // The algo name is the attribute's first unnamed string-literal argument, or the class
            // name when there is none, for example [Indicator("My RSI")] gives "My RSI".
            var algoName = Positional(target) ?? className;

            string attribute;
            if (Name(target) == "Robot") attribute = "[BelraTor.Algo.Robot(" + Quote(algoName) + ")]";
            else
            {
                // The argument's source text is compared, so only the literal true sets the
                // overlay; an expression or a missing argument gives Overlay = false.
                var overlay = Named(target, "IsOverlay") == "true";
                // Arguments from every Levels attribute are copied as source text, so [Levels(30,
                // 70)] becomes Levels = new double[] { 30, 70 }.
                var levels = attributes.Where(a => Name(a) == "Levels").SelectMany(a => a.ArgumentList?.Arguments.Select(x => x.Expression.ToString()) ?? Array.Empty<string>()).ToList();
                attribute = "[BelraTor.Algo.Indicator(" + Quote(algoName) + ", Overlay = " + (overlay ? "true" : "false")
                    + (levels.Count > 0 ? ", Levels = new double[] { " + string.Join(", ", levels) + " }" : string.Empty) + ")]";
            }

            var access = Named(target, "AccessRights");
            // AccessRights.FullAccess yields a note naming FullAccess; AccessRights.None, or no
            // AccessRights argument at all, adds no note.
            if (access is not null && !access.EndsWith("None", StringComparison.Ordinal))
                notes.Add(className + " asked for AccessRights " + access.Split('.').Last() + ": BelraTor runs every algo without files or network, so code that needs them is refused when it is compiled.");

            // Every Indicator, Robot and Levels attribute is dropped from all lists, emptied lists
            // are removed, and the new BelraTor attribute goes first.
            var kept = visited.AttributeLists.Select(l => l.WithAttributes(SyntaxFactory.SeparatedList(l.Attributes.Where(a => Name(a) is not ("Indicator" or "Robot" or "Levels"))))).Where(l => l.Attributes.Count > 0).ToList();
            kept.Insert(0, AttributeListOf(attribute));
            visited = visited.WithAttributeLists(SyntaxFactory.List(kept));

            var members = new List<MemberDeclarationSyntax>();
            foreach (var member in visited.Members)
            {
                // Parameter is tested before Output, so a property carrying both attributes is
                // handled as a parameter only.
                if (member is PropertyDeclarationSyntax property && Attribute(property, "Parameter") is { } parameter)
                    members.AddRange(Parameter(className, property, parameter));
                else if (member is PropertyDeclarationSyntax data && Attribute(data, "Output") is { } output)
                    members.AddRange(Output(data, output));
                else members.Add(member);
            }
            return visited.WithMembers(SyntaxFactory.List(members));
        }

        /// <summary>
        /// Matches the first attribute whose name, after Name strips qualifiers and the Attribute
        /// suffix, equals the given name.
        /// </summary>
        private static AttributeSyntax? Attribute(PropertyDeclarationSyntax property, string name) => property.AttributeLists.SelectMany(l => l.Attributes).FirstOrDefault(a => Name(a) == name);

        /// <summary>
        /// Removes every attribute with that name and drops any attribute list that becomes empty,
        /// so no empty [] is left behind.
        /// </summary>
        private static PropertyDeclarationSyntax WithoutAttribute(PropertyDeclarationSyntax property, string name) => property.WithAttributeLists(SyntaxFactory.List(property.AttributeLists.Select(l => l.WithAttributes(SyntaxFactory.SeparatedList(l.Attributes.Where(a => Name(a) != name)))).Where(l => l.Attributes.Count > 0)));

        private IEnumerable<MemberDeclarationSyntax> Parameter(string className, PropertyDeclarationSyntax property, AttributeSyntax attribute)
        {
            // The setting's label is the attribute's first unnamed string-literal argument,
            // falling back to the property's identifier.
            var name = Positional(attribute) ?? property.Identifier.Text;
            var type = property.Type.ToString();
            var kept = WithoutAttribute(property, "Parameter");
            var initial = Named(attribute, "DefaultValue");

            // A DataSeries parameter becomes a getter-only expression property returning
            // Bars.ClosePrices; its attributes, accessors and DefaultValue are all dropped.
            if (type == "DataSeries")
            {
                notes.Add("The source " + property.Identifier.Text + " of " + className + " is the closes (Bars.ClosePrices); BelraTor does not choose a source series in the settings.");
                yield return SyntaxFactory.PropertyDeclaration(property.Type, property.Identifier)
                    .WithModifiers(property.Modifiers)
                    .WithExpressionBody(SyntaxFactory.ArrowExpressionClause(SyntaxFactory.ParseExpression("Bars.ClosePrices")))
                    .WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.SemicolonToken));
                yield break;
            }

            // The type is matched as written in source, so a fully qualified name such as
            // System.Int32 falls through to the else branch.
            if (type is "int" or "double" or "Double" or "bool" or "long" or "Int32" or "float" or "Boolean")
            {
                var limits = new List<string>();
                // MinValue, MaxValue and Step are copied as source text, so MinValue = 1 gives Min
                // = 1.
                var min = Named(attribute, "MinValue");
                if (min is not null) limits.Add("Min = " + min);
                var max = Named(attribute, "MaxValue");
                if (max is not null) limits.Add("Max = " + max);
                var step = Named(attribute, "Step");
                if (step is not null) limits.Add("Step = " + step);
                // The property's type is changed to double, but the DefaultValue text is kept as
                // written.
                if (type is "long" or "float") { notes.Add("Parameter " + property.Identifier.Text + " of " + className + " is a " + type + ": BelraTor's settings take int, double or bool, so it became a double."); kept = kept.WithType(SyntaxFactory.ParseTypeName("double")); }
                var attr = "[BelraTor.Algo.Parameter(" + Quote(name) + (limits.Count > 0 ? ", " + string.Join(", ", limits) : string.Empty) + ")]";
                yield return WithInitial(kept.WithAttributeLists(kept.AttributeLists.Insert(0, AttributeListOf(attr))), initial);
            }
            else
            {
                // Other types, such as enums or strings, keep the property without any settings
                // attribute; only the note records what was lost.
                notes.Add("Parameter " + property.Identifier.Text + " of " + className + " (" + type + ") keeps its default" + (initial is null ? string.Empty : " " + initial) + ": BelraTor's settings change int, double and bool values.");
                yield return WithInitial(kept, initial);
            }
        }

        /// <summary>
        /// DefaultValue source text becomes a property initializer. It is skipped for
        /// expression-bodied properties, which cannot have one, and a semicolon is added because an
        /// initialized auto-property must end with one.
        /// </summary>
        private static PropertyDeclarationSyntax WithInitial(PropertyDeclarationSyntax property, string? initial) =>
            initial is not null && property.ExpressionBody is null
                ? property.WithInitializer(SyntaxFactory.EqualsValueClause(SyntaxFactory.ParseExpression(initial))).WithSemicolonToken(SyntaxFactory.Token(SyntaxKind.SemicolonToken))
                : property;

        /// <summary>
        /// The output property is replaced by three members: an OutputSeries property named
        /// id__Output that carries the BelraTor attribute, a private backing field, and a property
        /// with the original name that wraps the output in an IndicatorDataSeries on first access,
        /// so code that writes Result[index] keeps compiling.
        /// </summary>
        private IEnumerable<MemberDeclarationSyntax> Output(PropertyDeclarationSyntax property, AttributeSyntax attribute)
        {
            var title = Positional(attribute) ?? property.Identifier.Text;
            var id = property.Identifier.Text;
            // LineColor takes precedence over Color, and quotes are trimmed so a string argument
            // such as "Red" is looked up as Red.
            var colour = (Named(attribute, "LineColor") ?? Named(attribute, "Color"))?.Trim('"');
            var hex = Colour(colour);
            var plotType = Named(attribute, "PlotType") ?? string.Empty;
            // PlotType values are matched by suffix, so PlotType.Points maps to Dots; anything
            // unrecognised or absent maps to Line, which adds no Style field.
            var plot = plotType.EndsWith("Histogram", StringComparison.Ordinal) ? "Histogram"
                : plotType.EndsWith("Points", StringComparison.Ordinal) ? "Dots"
                : plotType.EndsWith("DiscontinuousLine", StringComparison.Ordinal) ? "Connect"
                : "Line";
            var fields = new List<string>();
            if (hex is not null) fields.Add("Color = \"" + hex + "\"");
            if (plot != "Line") fields.Add("Style = BelraTor.Algo.PlotStyle." + plot);
            var thickness = Named(attribute, "Thickness");
            if (thickness is not null) fields.Add("Thickness = " + thickness);
            yield return SyntaxFactory.ParseMemberDeclaration($"[BelraTor.Algo.Output({Quote(title)}{(fields.Count > 0 ? ", " + string.Join(", ", fields) : string.Empty)})]\npublic BelraTor.Algo.OutputSeries {id}__Output {{ get; set; }}")!;
            yield return SyntaxFactory.ParseMemberDeclaration("private IndicatorDataSeries _" + id + "__Series;")!;
            yield return SyntaxFactory.ParseMemberDeclaration($"public IndicatorDataSeries {id} => _{id}__Series ??= new IndicatorDataSeries({id}__Output);")!;
        }
    }

    /// <summary>
    /// Lookups ignore case, so "red" and "RED" both map to the same hex value.
    /// </summary>
    private static readonly Dictionary<string, string> Colours = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Red"] = "#FF0000", ["Green"] = "#008000", ["Lime"] = "#00FF00", ["Blue"] = "#0000FF", ["Yellow"] = "#FFFF00",
        ["Orange"] = "#FFA500", ["OrangeRed"] = "#FF4500", ["Gold"] = "#FFD700", ["White"] = "#FFFFFF", ["Black"] = "#000000",
        ["Gray"] = "#808080", ["Grey"] = "#808080", ["Silver"] = "#C0C0C0", ["Turquoise"] = "#40E0D0", ["Aqua"] = "#00FFFF",
        ["Cyan"] = "#00FFFF", ["Magenta"] = "#FF00FF", ["Fuchsia"] = "#FF00FF", ["Purple"] = "#800080", ["Violet"] = "#EE82EE",
        ["DodgerBlue"] = "#1E90FF", ["DeepSkyBlue"] = "#00BFFF", ["SkyBlue"] = "#87CEEB", ["RoyalBlue"] = "#4169E1", ["Navy"] = "#000080",
        ["Brown"] = "#A52A2A", ["Pink"] = "#FFC0CB", ["Crimson"] = "#DC143C", ["LimeGreen"] = "#32CD32", ["SeaGreen"] = "#2E8B57",
        ["Olive"] = "#808000", ["Teal"] = "#008080", ["Khaki"] = "#F0E68C", ["Salmon"] = "#FA8072", ["Coral"] = "#FF7F50",
    };

    /// <summary>
    /// Returns a #RRGGBB string or null; null means the caller emits no Color field.
    /// </summary>
    internal static string? Colour(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        if (Colours.TryGetValue(text, out var value)) return value;
        // An eight-digit #AARRGGBB value such as #80FF0000 has characters 1 and 2 removed and
        // becomes #FF0000.
        if (text.StartsWith('#') && text.Length == 9) return "#" + text[3..]; // drop the alpha byte
        return text.StartsWith('#') && text.Length == 7 ? text : null;
    }

    private static string Name(AttributeSyntax a)
    {
        // Reduces a qualified or alias-qualified name to its last identifier, so
        // cAlgo.API.IndicatorAttribute is first reduced to IndicatorAttribute.
        var text = a.Name switch
        {
            QualifiedNameSyntax q => q.Right.Identifier.Text,
            AliasQualifiedNameSyntax q => q.Name.Identifier.Text,
            SimpleNameSyntax s => s.Identifier.Text,
            _ => a.Name.ToString(),
        };
        // Strips the Attribute suffix, so IndicatorAttribute and Indicator compare the same.
        return text.EndsWith("Attribute", StringComparison.Ordinal) ? text[..^"Attribute".Length] : text;
    }

    /// <summary>
    /// Returns the argument's source text rather than its value, so a named argument written as 2 *
    /// 7 yields "2 * 7".
    /// </summary>
    private static string? Named(AttributeSyntax a, string name) => a.ArgumentList?.Arguments.FirstOrDefault(x => x.NameEquals?.Name.Identifier.Text == name)?.Expression.ToString();

    /// <summary>
    /// Only a first unnamed argument that is a plain string literal counts, and its unescaped text
    /// is returned; nameof(X) or a constant gives null.
    /// </summary>
    private static string? Positional(AttributeSyntax a) => a.ArgumentList?.Arguments.FirstOrDefault(x => x.NameEquals is null && x.NameColon is null) is {Expression : LiteralExpressionSyntax literal} && literal.RawKind == (int) SyntaxKind.StringLiteralExpression ? literal.Token.ValueText : null;

    /// <summary>
    /// Escapes the text and wraps it in double quotes, so names containing quotes or backslashes
    /// still produce a valid C# literal.
    /// </summary>
    private static string Quote(string text) => SymbolDisplay.FormatLiteral(text, quote: true);

    /// <summary>
    /// The attribute text is parsed by attaching it to a throwaway class and taking back that
    /// class's first attribute list; the trailing newline keeps the attribute on its own line.
    /// </summary>
    private static AttributeListSyntax AttributeListOf(string text) => ((ClassDeclarationSyntax) SyntaxFactory.ParseCompilationUnit(text + " class AttributeHolder { }").Members[0]).AttributeLists[0].WithTrailingTrivia(SyntaxFactory.ElasticCarriageReturnLineFeed);
}
