/*
 * Converts MQL program text into one C# class in two stages. The first stage is a directive scan
 * and a token pipeline: Tokenize, then Rewrite, then Split and Classify, with Input, Declaration,
 * Function and TypeDeclaration turning each top-level part into C# text. The second stage is a
 * compile-and-patch loop in Mend, which asks Fix for one text edit per compiler error. One notes
 * list is threaded through every stage and grows as it goes. Translate gives up early with a
 * failed ImportResult that carries the normalised source on `#import`, on an OnStart script, or
 * when neither indicator nor expert handlers are found.
 */
namespace BelraTor.Trader.Algo.Compat;

using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

/// <summary>Turns MQL4 and MQL5 source into a C# indicator or robot (docs/algo, section 8).
/// It is a converter, not a compiler: MQL's names stay as they are and come from BelraTor's compatibility layer.
/// What still does not compile is repaired where a repair is known and otherwise reported in the notes.</summary>
public static class MqlImport
{
    /// <summary>
    /// Translate writes this as the output's first line with "MQL" replaced by the detected
    /// language.
    /// </summary>
    public const string Marker = "// Imported from MQL by BelraTor.";

    // ---- Does it look like MQL ------------------------------------------------------------------

    public static bool Looks(string source, string fileName = "") =>
        fileName.EndsWith(".mq4", StringComparison.OrdinalIgnoreCase) ||
        fileName.EndsWith(".mq5", StringComparison.OrdinalIgnoreCase) ||
        System.Text.RegularExpressions.Regex.IsMatch(source,
            @"\b(OnCalculate|OnTick|SetIndexBuffer|OrderSend)\b|#property\s");

    // ---- Translate ------------------------------------------------------------------------------

    public static ImportResult Translate(string source, string fileName = "")
    {
        // Notes gathered here are written under the generated header and are also returned in the
        // ImportResult.
        var notes = new List<string>();
        // Every line ending becomes '\n' so that both the line split below and Tokenize see a
        // single separator. A null source becomes empty text.
        source = (source ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n');

        // A .mq4 extension means MQL4 and a .mq5 extension means MQL5. Without either, the content
        // is MQL4 if it uses an MQL4-only construct. For example, "extern int Period=14;" in a
        // file with no extension gives MQL4.
        var mql4 = fileName.EndsWith(".mq4", StringComparison.OrdinalIgnoreCase) ||
                   (!fileName.EndsWith(".mq5", StringComparison.OrdinalIgnoreCase) &&
                    System.Text.RegularExpressions.Regex.IsMatch(source, @"\b(IndicatorCounted|OrderSelect|OrdersTotal|int\s+start\s*\(|extern\s)"));
        // The language name goes into the header marker and into every failed ImportResult.
        var language = mql4 ? "MQL4" : "MQL5";

        // 1. Directives first: they are whole lines and they drive the generated boilerplate.
        var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Only object-like macros with a non-empty body are kept. Rewrite later replaces their
        // names with this text.
        var defines = new Dictionary<string, string>();
        // Directives are read line by line on the raw text, before tokenizing.
        var lines = source.Split('\n');
        for (var i = 0; i < lines.Length; i++)
        {
            // Leading spaces are trimmed, so an indented directive is still recognised.
            var trimmed = lines[i].Trim();
            // Lines that do not start with '#' are left for the tokenizer untouched.
            if (!trimmed.StartsWith('#')) continue;
            // Splits, for example, "#  property  strict" into the keyword "property" and the rest
            // "strict".
            var directive = System.Text.RegularExpressions.Regex.Match(trimmed, @"^#\s*(\w+)\s*(.*)$");
            var keyword = directive.Groups[1].Value;
            // Removes a trailing `//` comment so it does not end up in a property value or a macro
            // body.
            var rest = StripComment(directive.Groups[2].Value).Trim();
            switch (keyword)
            {
                case "property":
                    // The first word after `#property` is the key and the remainder is the value.
                    var property = System.Text.RegularExpressions.Regex.Match(rest, @"^(\w+)\s*(.*)$");
                    // Surrounding quotes are trimmed from the value. For example, `#property
                    // indicator_label1 "Fast"` stores indicator_label1 → Fast. A repeated key
                    // keeps its last value, and keys compare case-insensitively.
                    properties[property.Groups[1].Value] = property.Groups[2].Value.Trim().Trim('"');
                    break;
                case "include":
                    // The two trading classes are MQL's own (in Compat); anything else is not in BelraTor.
                    if (!System.Text.RegularExpressions.Regex.IsMatch(rest, @"Trade[\\/]Trade\.mqh|MovingAverages\.mqh", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                        notes.Add(@"#include " + rest + " is not available in BelraTor: what it defines must be in this file.");
                    break;
                case "define":
                    // The groups are the macro name, a "(" directly after it, and the body.
                    // "#define MAX(a,b) ..." yields "(" and only a note. "#define N 10" stores N →
                    // "10". "#define DEBUG" has an empty body, so it is neither stored nor noted.
                    var name = System.Text.RegularExpressions.Regex.Match(rest, @"^(\w+)(\(?)\s*(.*)$");
                    if (name.Groups[2].Value == "(")
                        notes.Add("The macro " + name.Groups[1].Value + "(...) takes arguments: write it as a function.");
                    else if (name.Groups[3].Value.Length > 0)
                        defines[name.Groups[1].Value] = name.Groups[3].Value;
                    break;
                case "import":
                    // Stops the whole conversion at the first `#import` line, before anything has
                    // been tokenized.
                    return new ImportResult(false, source, language, ["#import loads a DLL or another program: BelraTor runs every algo without them."]);
                default:
                    // Only the directive line itself is removed. The lines it would guard stay in
                    // the text that gets tokenized.
                    if (keyword != "property" && keyword != "include" && keyword != "define") notes.Add("#" + keyword + " was left out.");
                    break;
            }
            // Blanking the line instead of removing it keeps the line count, so compiler line
            // numbers reported later still line up with the source.
            lines[i] = string.Empty;
        }

        // The pipeline runs in a fixed order: the text without directives is tokenized, then
        // macros and MQL literals are rewritten, and then the tokens are cut into top-level parts.
        var tokens = Tokenize(string.Join("\n", lines));
        tokens = Rewrite(tokens, defines);
        var parts = Split(tokens);

        // These are the names of the file's own struct, class and enum types. Declaration gives
        // these types `new T()`, and Body recognises local declarations of them.
        var types = new HashSet<string>(parts.Where(p => p.Kind == PartKind.Type).Select(p => p.Name));
        // The file's own enums keep their declarations. They are left out of the ENUM_ int aliases
        // and cannot become numeric parameters.
        var userEnums = new HashSet<string>(
            parts.Where(p => p.Kind == PartKind.Type && p.Keyword == "enum").Select(p => p.Name));
        var functions = parts.Where(p => p.Kind == PartKind.Function).ToList();

        // 2. Event handlers BelraTor does not have.
        if (functions.Any(f => f.Name == "OnStart"))
            return new ImportResult(false, source, language, ["This is a script (OnStart): BelraTor runs indicators and experts."]);

        // The file counts as an indicator if any of three signs is present: an indicator_
        // property, an OnCalculate function, or SetIndexBuffer anywhere in the tokens. The
        // indicator test wins, so a file with both OnCalculate and OnTick becomes an indicator.
        var indicator = properties.Keys.Any(k => k.StartsWith("indicator_", StringComparison.OrdinalIgnoreCase)) ||
                        functions.Any(f => f.Name == "OnCalculate") ||
                        tokens.Any(t => t.Text == "SetIndexBuffer");
        // "start" is MQL4's tick handler.
        var expert = !indicator && functions.Any(f => f.Name is "OnTick" or "start");
        if (!indicator && !expert)
            return new ImportResult(false, source, language, ["No OnCalculate (an indicator) or OnTick (an expert) was found."]);

        // Each unsupported handler is noted once, even if it is defined more than once.
        foreach (var handler in functions.Select(f => f.Name)
                     .Where(n => n is "OnTimer" or "OnChartEvent" or "OnTrade" or "OnTradeTransaction" or "OnTester" or "OnBookEvent")
                     .Distinct())
            notes.Add(handler + " is not called by BelraTor.");

        // Maps a function name to the zero-based positions of its by-reference scalar parameters.
        // For example, `void Calc(double &a, int b[], double &c)` maps to [0, 2], because array b
        // is excluded. Code uses this to add `ref` at call sites. When a name is overloaded, the
        // last definition overwrites the others.
        var refParameters = new Dictionary<string, List<int>>();
        foreach (var function in functions)
        {
            var refs = Parameters(function.Params).Select((p, i) => (p, i)).Where(x => x.p.ByRef && !x.p.Array && !MqlClasses.Contains(x.p.Type)).Select(x => x.i).ToList();
            if (refs.Count > 0) refParameters[function.Name] = refs;
        }

        // 3. The class.
        var className = ClassName(fileName, properties);
        // Parts are emitted in source order. Prototype and Other parts have no case below, so they
        // produce no output.
        var body = new StringBuilder();
        var parameters = new List<string>();
        foreach (var part in parts)
        {
            switch (part.Kind)
            {
                case PartKind.Input:
                    body.Append(Input(part, userEnums, notes, parameters));
                    break;
                case PartKind.Variable:
                    // A global variable becomes a field of the generated class.
                    body.Append("    ").Append(Declaration(part.Tokens, types, refParameters, field: true)).Append('\n');
                    break;
                case PartKind.Function:
                    body.Append(Indent(Function(part, types, refParameters, notes), "    ")).Append('\n');
                    break;
                case PartKind.Type:
                    body.Append(TypeDeclaration(part, types, refParameters)).Append('\n');
                    break;
            }
        }

        // 4. The file.
        var header = new StringBuilder();
        // In the header, "MQL" becomes the detected language, as in "// Imported from MQL4 by
        // BelraTor."
        header.Append(Marker.Replace("MQL", language)).Append('\n');
        // These header lines are fixed text and do not change with the input.
        header.Append("// MQL's names (SetIndexBuffer, iMA, CopyBuffer, OrderSend, CTrade...) come from BelraTor's own layer and run in\n");
        header.Append("// BelraTor's sandbox: no files, no network, no DLLs, the chart's own symbol (docs/algo, section 8).\n");
        // Every ENUM_ identifier used in the code that is not the file's own enum gets an alias to
        // int. The sorted set removes duplicates and gives the aliases a stable order.
        var enumConstants = new SortedSet<string>(
            tokens.Where(t => t.Kind == TokenKind.Ident && t.Text.StartsWith("ENUM_", StringComparison.Ordinal)
                                && !userEnums.Contains(t.Text))
                  .Select(t => t.Text));
        var usings = new StringBuilder();
        // Aliases for MQL's datetime, color and uchar type names, so declarations using them
        // compile unchanged.
        usings.Append("using datetime = System.Int64;\nusing color = System.Int32;\nusing uchar = System.Byte;\n");
        foreach (var constant in enumConstants)
            usings.Append("using ").Append(constant).Append(" = System.Int32;\n");
        usings.Append("using BelraTor.Algo.Mql;\nusing static BelraTor.Algo.Mql.MqlConstants;\nusing static BelraTor.Algo.Mql.MqlFunctions;\n");
        // The last using lines are the only ones that depend on the language.
        usings.Append(mql4 ? "using static BelraTor.Algo.Mql.Mql4Prices;\nusing static BelraTor.Algo.Mql.Mql4Orders;\n" : "using static BelraTor.Algo.Mql.Mql5Prices;\n");

        var host = new StringBuilder();
        host.Append("namespace BelraTor.Imported\n{\n");
        if (indicator)
        {
            // The attribute arguments are built from the directive properties.
            host.Append("    ").Append(IndicatorAttribute(className, properties, mql4)).Append('\n');
            host.Append("    public class ").Append(className).Append(" : MqlIndicator\n    {\n");
            if (mql4) host.Append("        protected override bool Mql4 => true;\n\n");
            // Each drawn plot gets an output property named Plot plus its zero-based index,
            // carrying its label, colour, thickness and any style other than Line.
            var plots = Plots(properties, tokens, mql4, notes);
            foreach (var plot in plots.Where(p => p.Drawn))
            {
                host.Append("        [BelraTor.Algo.Output(").Append(Quote(plot.Label))
                    .Append(", Color = \"").Append(plot.Colour).Append('"');
                // Line is the style left unstated, so only the other styles are written.
                if (plot.Style != "Line") host.Append(", Style = BelraTor.Algo.PlotStyle.").Append(plot.Style);
                // The invariant culture keeps the decimal point as '.', for example "Thickness =
                // 1.5".
                host.Append(", Thickness = ").Append(plot.Width.ToString(CultureInfo.InvariantCulture)).Append(")]\n");
                host.Append("        public BelraTor.Algo.OutputSeries Plot").Append(plot.Index).Append(" { get; set; }\n\n");
            }
            // Every plot keeps its slot in index order, with null for a DRAW_NONE plot, so array
            // positions match MQL buffer numbers. For example, two plots with the second one
            // hidden give { Plot0, null }.
            host.Append("        protected override BelraTor.Algo.OutputSeries[] MqlPlots => new BelraTor.Algo.OutputSeries[] { ")
                .Append(string.Join(", ", plots.Select(p => p.Drawn ? "Plot" + p.Index : "null"))).Append(" };\n\n");
        }
        else
        {
            // The description property names the robot only if it is 1 to 59 characters long.
            // Otherwise the class name is used.
            host.Append("    [BelraTor.Algo.Robot(").Append(Quote(properties.GetValueOrDefault("description") is { Length: > 0 and < 60 } d ? d : className)).Append(")]\n");
            host.Append("    public class ").Append(className).Append(" : MqlExpert\n    {\n");
            if (mql4) host.Append("        protected override bool Mql4 => true;\n\n");
        }
        // Generated empty on purpose. Fix's CS0236 repair looks up this method by name and moves
        // field initialisers into its body.
        host.Append("        protected override void MqlGlobals()\n        {\n        }\n\n");
        host.Append(Indent(body.ToString(), "    "));
        host.Append("    }\n}\n");

        // The notes go under the header. Whatever the converter misses is for the compiler to catch and repair.
        var converted = string.Concat(header.ToString(), string.Concat(notes.Select(n => "// - " + n + "\n")), "\n",
                                      usings.ToString(), "\n", host.ToString());
        // Notes added by Mend reach the caller through the result only. The header is already part
        // of the text by then.
        converted = Mend(converted, notes);
        return new ImportResult(true, converted, language, notes);
    }

    // ---- Tokens ---------------------------------------------------------------------------------

    /// <summary>Kind. Space and Comment are kept, so the output can put the original comments back in.</summary>
    internal enum TokenKind { Ident, Number, String, Char, Punct, Space, Comment }

    /// <summary>
    /// Record equality compares Kind and Text, so two tokens with the same text are equal.
    /// </summary>
    internal sealed record Token(TokenKind Kind, string Text)
    {
        /// <summary>
        /// Next, Previous, Split and the emitters treat these as blank and skip over them.
        /// </summary>
        public bool Blank => Kind is TokenKind.Space or TokenKind.Comment;
        public bool Is(string text) => Text == text;
    }

    /// <summary>
    /// No character is ever dropped: each branch takes the characters from start to i, so joining
    /// the texts of all tokens gives back the input. Concat and the re-tokenising rewrites depend
    /// on this.
    /// </summary>
    internal static List<Token> Tokenize(string text)
    {
        var tokens = new List<Token>();
        var i = 0;
        while (i < text.Length)
        {
            var ch = text[i];
            var start = i;
            if (char.IsWhiteSpace(ch))
            {
                while (i < text.Length && char.IsWhiteSpace(text[i])) i++;
                // A whitespace run can span several lines. Split checks it for '\n' to tell a
                // trailing comment on the same line from a comment on the next line.
                tokens.Add(new Token(TokenKind.Space, text[start..i]));
            }
            else if (ch == '/' && i + 1 < text.Length && text[i + 1] == '/')
            {
                while (i < text.Length && text[i] != '\n') i++;
                // The newline is not part of a line comment. It starts the following Space token.
                tokens.Add(new Token(TokenKind.Comment, text[start..i]));
            }
            else if (ch == '/' && i + 1 < text.Length && text[i + 1] == '*')
            {
                // An unterminated block comment runs to the end of the text.
                var end = text.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = end < 0 ? text.Length : end + 2;
                tokens.Add(new Token(TokenKind.Comment, text[start..i]));
            }
            else if (ch is '"' or '\'')
            {
                // A string or a single-quoted literal runs to its closing quote; a backslash escapes the next character.
                i++;
                while (i < text.Length && text[i] != ch) i += text[i] == '\\' ? 2 : 1;
                // An escape at the very end can step i past the text. Math.Min brings it back into
                // range.
                i = Math.Min(text.Length, i + 1);
                // Single-quoted literals become Char tokens. Rewrite looks for these to recognise
                // MQL's C'..' and D'..' literals.
                tokens.Add(new Token(ch == '"' ? TokenKind.String : TokenKind.Char, text[start..i]));
            }
            else if (char.IsLetter(ch) || ch == '_')
            {
                while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_')) i++;
                // char.IsLetter also accepts non-ASCII letters.
                tokens.Add(new Token(TokenKind.Ident, text[start..i]));
            }
            else if (char.IsDigit(ch) || (ch == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
            {
                // A number takes in letters (hex digits, suffixes, exponent), dots, and a sign
                // right after E or e, unless the number began with 0x. So "1.5e-3" is one token,
                // while "0x1E+2" splits into "0x1E", "+" and "2".
                while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '.' ||
                                           ((text[i] is '+' or '-') && i > 0 && text[i - 1] is 'E' or 'e' &&
                                            !text[start..i].StartsWith("0x", StringComparison.OrdinalIgnoreCase))))
                    i++;
                tokens.Add(new Token(TokenKind.Number, text[start..i]));
            }
            else
            {
                // Both lookaheads are empty near the end of the text, so the last one or two
                // characters fall back to single-character tokens.
                var two = i + 1 < text.Length ? text.Substring(i, 2) : string.Empty;
                var three = i + 2 < text.Length ? text.Substring(i, 3) : string.Empty;
                // The longest listed operator wins: "<<=" is one token and "a->b" gives "->".
                // Anything not listed, such as "...", becomes one token per character.
                i += three is "<<=" or ">>=" ? 3 :
                     two is "==" or "!=" or "<=" or "<<" or ">=" or ">>" or "&&" or "&=" or "||" or "|=" or
                               "++" or "+=" or "--" or "-=" or "->" or "*=" or "/=" or "%=" or "^=" or "::" ? 2 : 1;
                tokens.Add(new Token(TokenKind.Punct, text[start..i]));
            }
        }
        return tokens;
    }

    /// <summary>The next real token (skipping spaces and comments).</summary>
    private static int Next(List<Token> tokens, int i)
    {
        // Returns tokens.Count when no real token follows. At turns that index into an empty
        // string.
        i++;
        while (i < tokens.Count && tokens[i].Blank) i++;
        return i;
    }

    private static int Previous(List<Token> tokens, int i)
    {
        // Returns -1 when no real token precedes.
        i--;
        while (i >= 0 && tokens[i].Blank) i--;
        return i;
    }

    /// <summary>
    /// An out-of-range index reads as empty text, so the lookahead checks in Rewrite need no bounds
    /// tests.
    /// </summary>
    private static string At(List<Token> tokens, int i) => i >= 0 && i < tokens.Count ? tokens[i].Text : string.Empty;

    // ---- Rewrites -------------------------------------------------------------------------------

    private static List<Token> Rewrite(List<Token> tokens, Dictionary<string, string> macros)
    {
        // Makes one pass into a new list. The index can jump ahead past tokens that have been
        // consumed or dropped.
        var output = new List<Token>();
        for (var i = 0; i < tokens.Count; i++)
        {
            var token = tokens[i];
            // Expansion does not recurse. The macro's tokens go to the output without being
            // scanned again, so a macro name inside another macro's body stays as written.
            if (token.Kind == TokenKind.Ident && macros.TryGetValue(token.Text, out var replacement))
            {
                // A macro expands to the tokens of its own text.
                output.AddRange(Tokenize(replacement));
                continue;
            }
            // C'r,g,b' and D'...' are MQL's colour and date literals.
            if (token.Kind == TokenKind.Ident && (token.Text == "C" || token.Text == "D") &&
                i + 1 < tokens.Count && tokens[i + 1].Kind == TokenKind.Char)
            {
                // Removes the surrounding quote characters from the literal.
                var payload = tokens[i + 1].Text[1..^1];
                output.AddRange(Tokenize(
                    token.Text == "C" && Regex.IsMatch(payload, @"^\s*\d+\s*,\s*\d+\s*,\s*\d+\s*$") ? "RGB(" + payload + ")"
                                                                                                    : token.Text == "C" ? "clr" + payload : "D(\"" + payload + "\")"));
                // Skips the literal token, which has already been replaced.
                i++;
                continue;
            }
            var next = Next(tokens, i);
            if (token.Kind == TokenKind.Ident)
            {
                switch (token.Text)
                {
                    // MQL's NULL becomes C#'s null.
                    case "NULL":
                        output.Add(new Token(TokenKind.Ident, "null"));
                        continue;
                    // MQL's `Bars` is only ever the series length.
                    case "Bars" when At(tokens, next) == "(":
                        output.Add(new Token(TokenKind.Ident, "BarsCount"));
                        continue;
                    // _Point and _Digits are one reading each and are called as functions.
                    case "Point" or "Digits" when At(tokens, next) == "(" && At(tokens, Next(tokens, next)) == ")":
                        output.Add(new Token(TokenKind.Ident, "_" + token.Text));
                        i = Next(tokens, next);
                        continue;
                    // `delete p;` is MQL4's way of freeing an object: this one frees nothing, so it assigns null.
                    case "delete" when Previous(tokens, i) is var before && (before < 0 || At(tokens, before) is "{" or "}" or ";" or ")" or "else"):
                        var name = Next(tokens, i);
                        var terminator = Next(tokens, name);
                        if (At(tokens, terminator) == ";")
                        {
                            output.AddRange(Tokenize(tokens[name].Text + " = null"));
                            i = terminator - 1;
                            continue;
                        }
                        break;
                }
                // double(x) is MQL's cast.
                if (TypeWords.Contains(token.Text) && token.Text != "void" && At(tokens, next) == "(" &&
                    !IsDeclarationStart(tokens, i))
                {
                    // string(x) is MQL's conversion: a string is an object here, so that one calls MqlToString.
                    output.AddRange(Tokenize(token.Text == "string" ? "MqlToString" : "(" + token.Text + ")"));
                    continue;
                }
                // `T* p`: MQL's pointer declaration. The `*` is dropped and the type carries through.
                if (At(tokens, next) == "*" && tokens.ElementAtOrDefault(Next(tokens, next)) is { Kind: TokenKind.Ident } &&
                    !TypeWords.Contains(token.Text) &&
                    Previous(tokens, i) is var before2 &&
                    (before2 < 0 || At(tokens, before2) is "const" or "static" or ";" or "{" or "}" ||
                     // After `(` or `,` it may be a product `a * b`: there the name must be MQL's or the file's class.
                     At(tokens, before2) is "(" or "," && (MqlClasses.Contains(token.Text) ||
                         tokens.Where((t, k) => t.Text is "class" or "struct" && At(tokens, Next(tokens, k)) == token.Text).Any())))
                {
                    // The type name is kept and i jumps to the '*', which is skipped along with
                    // any blanks before it.
                    output.Add(token);
                    i = next;
                    continue;
                }
            }
            output.Add(token);
        }
        return output;
    }

    private static bool IsDeclarationStart(List<Token> tokens, int i) => false;

    // ---- Structure ------------------------------------------------------------------------------

    internal sealed class Part
    {
        /// <summary>
        /// This is the kind chosen by Classify. Translate emits Input, Variable, Function and Type,
        /// and no other kind.
        /// </summary>
        public PartKind Kind { get; init; }
        /// <summary>
        /// Holds the part's own tokens plus the blank and comment tokens gathered before it, so
        /// leading comments travel with the part.
        /// </summary>
        public List<Token> Tokens { get; init; } = new();
        /// <summary>
        /// Filled for Function parts (the function name) and Type parts (the type name). It is
        /// empty for the other kinds.
        /// </summary>
        public string Name { get; init; } = string.Empty;
        /// <summary>
        /// The struct, class or enum word of a Type part.
        /// </summary>
        public string Keyword { get; init; } = string.Empty;
        /// <summary>
        /// The tokens inside a function's parameter parentheses, without the parentheses
        /// themselves.
        /// </summary>
        public List<Token> Params { get; init; } = new();
        /// <summary>
        /// A function's body from '{' to its matching '}', inclusive.
        /// </summary>
        public List<Token> Body { get; init; } = new();
        /// <summary>
        /// The leading blanks plus everything before the function name: return type and modifiers.
        /// </summary>
        public List<Token> Head { get; init; } = new();
        /// <summary>
        /// The text of a `//` comment on the same line right after the part, with the slashes
        /// removed. Input uses it as the parameter label.
        /// </summary>
        public string Comment { get; init; } = string.Empty;
    }

    /// <summary>
    /// Prototype and Other parts are recognised but produce nothing in the output.
    /// </summary>
    internal enum PartKind { Input, Variable, Function, Prototype, Type, Other }

    /// <summary>Top-level pieces: every brace block is one part, everything else runs to its ';'. Comments and blank
    /// lines are handed to the part that follows, so input notes travel with their input.</summary>
    private static List<Part> Split(List<Token> tokens)
    {
        // Each part's span ends in one of three ways: at a ';' at depth 0, at a function or type
        // block, or at the ';' after a brace initialiser.
        var parts = new List<Part>();
        // Blank and comment tokens wait here until the next real token starts a part.
        var pending = new List<Token>();
        var i = 0;
        while (i < tokens.Count)
        {
            if (tokens[i].Blank) { pending.Add(tokens[i++]); continue; }
            var start = i;
            var depth = 0;
            var braceSeen = false;
            for (i = start; i < tokens.Count; i++)
            {
                var text = tokens[i].Text;
                // braceSeen is set when a "(" opens at depth 1, meaning a parameter list comes
                // before any later '{'. `int a[] = {1,2};` has none, so its braces are treated as
                // an initialiser.
                if (text is "(" or "[") { depth++; braceSeen |= text == "(" && depth == 1; }
                else if (text is ")" or "]") depth--;
                else if (text == "{" && depth == 0)
                {
                    var close = Matching(tokens, i);
                    var next = Next(tokens, close);
                    var typeBlock = tokens.Skip(start).Take(i - start).Any(t => t.Text is "struct" or "class" or "enum");
                    // A type's block takes the `;` after it.
                    if (typeBlock && At(tokens, next) == ";") close = next;
                    // A brace with no parameter list before it is a brace initialiser (a variable with array values):
                    // its braces belong to the declaration, which runs on to its `;`.
                    else if (!typeBlock && !braceSeen)
                    {
                        close = Matching(tokens, i);
                        while (close < tokens.Count && tokens[close].Text != ";") close++;
                    }
                    i = close;
                    break;
                }
                else if (text == ";" && depth == 0) break;
            }
            // Keeps i in range when the text ends without a closing ';' or '}'.
            i = Math.Min(i, tokens.Count - 1);
            var span = tokens.GetRange(start, i - start + 1);
            var comment = string.Empty;
            var after = i + 1;
            // A comment counts as trailing only if a space with no newline separates it from the
            // part. For example, `input int Period = 14; // Bars to average` gives "Bars to
            // average". The comment token is not consumed: i resumes at the space, so the comment
            // is also gathered for the next part.
            if (after < tokens.Count && tokens[after].Kind == TokenKind.Space && !tokens[after].Text.Contains('\n') &&
                after + 1 < tokens.Count && tokens[after + 1].Kind == TokenKind.Comment)
                comment = tokens[after + 1].Text.TrimStart('/').Trim();
            // Classify receives both lists: all (including the gathered blanks), which is kept in
            // Tokens, and span, which is used to decide the kind.
            parts.Add(Classify([.. pending, .. span], span, comment));
            pending.Clear();
            i = after;
        }
        // Parts that are only blank are dropped.
        return parts.Where(p => p.Kind != PartKind.Other || p.Tokens.Any(t => !t.Blank)).ToList();
    }

    private static int Matching(List<Token> tokens, int open)
    {
        // Anything that is not '{' or '(' is paired with ']'.
        var pair = tokens[open].Text is "{" ? "}" : tokens[open].Text is "(" ? ")" : "]";
        var depth = 0;
        // Only the opening token's own text and its pair are counted. Other bracket kinds inside
        // are ignored.
        for (var i = open; i < tokens.Count; i++)
        {
            if (tokens[i].Text == tokens[open].Text) depth++;
            else if (tokens[i].Text == pair && --depth == 0) return i;
        }
        // An unmatched opener returns the last index, so callers always get a position inside the
        // list.
        return tokens.Count - 1;
    }

    /// <summary>
    /// The tests run in a fixed order. Input keywords come first. Next, a struct, class or enum
    /// word as the first or second word makes a Type. Then a call shape makes a Function or
    /// Prototype. Everything else is a Variable.
    /// </summary>
    private static Part Classify(List<Token> all, List<Token> span, string comment)
    {
        var caps = span.Where(t => !t.Blank).ToList();
        if (caps.Count == 0) return new Part { Kind = PartKind.Other, Tokens = all };
        var first = caps[0].Text;
        if (first is "input" or "extern" or "sinput") return new Part { Kind = PartKind.Input, Tokens = all, Comment = comment };
        // enum / struct / class
        var keyword = caps.FirstOrDefault(t => t.Text is "struct" or "class" or "enum");
        if (keyword != null && caps.IndexOf(keyword) <= 1)
        {
            // The type name is the word right after the keyword.
            var name = caps[caps.IndexOf(keyword) + 1].Text;
            return new Part { Kind = PartKind.Type, Tokens = all, Name = name, Keyword = keyword.Text };
        }
        var call = span.FindIndex(t => t.Text == "(");
        var initialiser = span.FindIndex(t => t.Text == "{");
        var assign = span.FindIndex(t => t.Text == "=");
        // The "(" must come before any '='. For example, `int x = f(1);` stays a Variable.
        if (call > 0 && (assign < 0 || call < assign))
        {
            var name = Previous(span, call);
            // A function needs an identifier before its "(" and at least one token before that
            // identifier (the return type).
            if (name >= 0 && span[name].Kind == TokenKind.Ident && Previous(span, name) >= 0)
            {
                var close = Matching(span, call);
                // A '{' after the closing ')' makes a definition.
                if (initialiser > close)
                    return new Part { Kind = PartKind.Function, Tokens = all, Name = span[name].Text,
                        Head = [.. all.Take(all.Count - span.Count), .. span.Take(name)],
                        Params = span.GetRange(call + 1, close - call - 1),
                        Body = span.GetRange(initialiser, Matching(span, initialiser) - initialiser + 1) };
                // A declaration that ends in ';' and has no brace is a prototype.
                if (span.Last().Text == ";" && initialiser < 0) return new Part { Kind = PartKind.Prototype, Tokens = all };
            }
        }
        // Arrays, plain variables and anything not recognised above all land here.
        return new Part { Kind = PartKind.Variable, Tokens = all };
    }

    internal sealed record Param(string Type, string Name, bool ByRef, bool Array, string Default);

    /// <summary>`int a, double& b, int c[], int d = 1`: each parameter read back as (type, name, by-reference, array, default).</summary>
    private static List<Param> Parameters(List<Token> tokens)
    {
        var result = new List<Param>();
        foreach (var group in SplitTop(tokens, ","))
        {
            var caps = group.Where(t => !t.Blank).ToList();
            // An empty list and a lone `void` produce no parameters.
            if (caps.Count == 0 || (caps.Count == 1 && caps[0].Text == "void")) continue;
            var assign = caps.FindIndex(t => t.Text == "=");
            var defaultValue = assign >= 0 ? string.Concat(caps.Skip(assign + 1).Select(t => t.Text == "null" ? "null" : t.Text)) : string.Empty;
            var body = assign >= 0 ? caps.Take(assign) : caps;
            var byRef = body.Any(t => t.Text == "&");
            var constant = body.Any(t => t.Text == "const");
            var bracket = body.Any(t => t.Text == "[");
            var words = body.Where(t => t.Kind == TokenKind.Ident && t.Text is not ("const" or "static")).ToList();
            // Groups with fewer than two identifiers (an unnamed parameter, for example) are
            // skipped.
            if (words.Count < 2) continue;
            // The type is taken as the second-to-last identifier and the name as the last one.
            result.Add(new Param(words[^2].Text, words[^1].Text, byRef && !constant, bracket, defaultValue));
        }
        return result;
    }

    /// <summary>
    /// Splits only at depth 0 across (), [] and {}. For example, "f(a,b), c" gives two groups.
    /// There is always at least one group, so an empty input yields one empty list.
    /// </summary>
    private static IEnumerable<List<Token>> SplitTop(List<Token> tokens, string separator)
    {
        var current = new List<Token>();
        var depth = 0;
        foreach (var token in tokens)
        {
            if (token.Text is "(" or "[" or "{") depth++;
            else if (token.Text is ")" or "]" or "}") depth--;
            if (depth == 0 && token.Text == separator) { yield return current; current = []; }
            else current.Add(token);
        }
        yield return current;
    }

    // ---- The pieces -----------------------------------------------------------------------------

    private static string ClassName(string fileName, Dictionary<string, string> properties)
    {
        // Only letters, digits and '_' are kept. For example, "My-EA v2.mq5" becomes MyEAv2,
        // "3Bars.mq4" becomes Mql3Bars, and an empty file name becomes MqlProgram.
        var name = Path.GetFileNameWithoutExtension(fileName);
        if (string.IsNullOrWhiteSpace(name)) name = "MqlProgram";
        var chars = new string(name.Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
        return chars.Length == 0 || char.IsDigit(chars[0]) ? "Mql" + chars : chars;
    }

    private static string IndicatorAttribute(string className, Dictionary<string, string> properties, bool mql4)
    {
        // The chart overlay is chosen unless indicator_separate_window is present, whatever its
        // value.
        var overlay = !properties.ContainsKey("indicator_separate_window");
        // Levels come from keys ending in a digit, sorted ordinally. So indicator_level10 comes
        // before indicator_level2. Values that do not parse as numbers are left out.
        var levels = properties.Where(p => p.Key.StartsWith("indicator_level", StringComparison.OrdinalIgnoreCase) &&
                                           char.IsDigit(p.Key[^1])).OrderBy(p => p.Key, StringComparer.Ordinal)
            .Select(p => p.Value).Where(v => double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out _)).ToList();
        // The name shown is the indicator_shortname property, or the class name when that property
        // is absent.
        var text = "[BelraTor.Algo.Indicator(" + Quote(properties.GetValueOrDefault("indicator_shortname") ?? className) +
                   ", Overlay = " + (overlay ? "true" : "false");
        if (levels.Count > 0)
            text += ", Levels = new double[] { " + string.Join(", ", levels) + " }";
        // The scale is written only when both bounds are present, and their text is pasted in
        // unchanged.
        if (properties.TryGetValue("indicator_minimum", out var min) && properties.TryGetValue("indicator_maximum", out var max))
            text += ", ScaleMin = " + min + ", ScaleMax = " + max;
        return text + ")]";
    }

    private static List<Plot> Plots(Dictionary<string, string> properties, List<Token> tokens, bool mql4, List<string> notes)
    {
        // MQL4 counts plots by indicator_buffers, MQL5 by indicator_plots with indicator_buffers
        // as a fallback. For example, an MQL5 file with indicator_buffers 3 and indicator_plots 2
        // gets 2 plots. A missing or unreadable count gives 1.
        var count = int.TryParse(properties.GetValueOrDefault(mql4 ? "indicator_buffers" : "indicator_plots")
                                 ?? properties.GetValueOrDefault("indicator_buffers"), out var n) ? n : 1;
        var source = Concat(tokens);
        var result = new List<Plot>();
        for (var p = 0; p < count; p++)
        {
            var key = p + 1;
            // The indicator_typeN property is tried first, then a SetIndexStyle call with the
            // literal zero-based index. When neither is found, draw is empty, which maps to Line
            // and counts as drawn.
            var draw = properties.GetValueOrDefault("indicator_type" + key) ??
                       System.Text.RegularExpressions.Regex.Match(source, $@"SetIndexStyle\s*\(\s*{p}\s*,\s*(DRAW_\w+)").Groups[1].Value;
            // A SetIndexLabel call is read only when its second argument is a plain string
            // literal.
            var label = properties.GetValueOrDefault("indicator_label" + key) ??
                        System.Text.RegularExpressions.Regex.Match(source, $@"SetIndexLabel\s*\(\s*{p}\s*,\s*""([^""]*)""").Groups[1].Value;
            // Only the first of several comma-separated colours is used. A missing or unknown
            // colour falls back to #4AA3EF.
            var colour = Colour(properties.GetValueOrDefault("indicator_color" + key)?.Split(',')[0].Trim() ?? string.Empty) ?? "#4AA3EF";
            // The width is clamped to 1..5, so 8 becomes 5. A missing width gives 1.5.
            var width = double.TryParse(properties.GetValueOrDefault("indicator_width" + key), NumberStyles.Float, CultureInfo.InvariantCulture, out var w)
                ? Math.Clamp(w, 1, 5) : 1.5;
            var style = draw switch { "DRAW_HISTOGRAM" or "DRAW_COLOR_HISTOGRAM" or "DRAW_HISTOGRAM2" => "Histogram",
                "DRAW_ARROW" or "DRAW_COLOR_ARROW" => "Dots", "DRAW_SECTION" or "DRAW_ZIGZAG" => "Connect", _ => "Line" };
            if (draw.StartsWith("DRAW_COLOR", StringComparison.Ordinal))
                notes.Add($"Plot {key} has colours per bar ({draw}): BelraTor draws it in its first colour.");
            // Labels number plots from 1, while Index counts from 0.
            result.Add(new Plot(p, label.Length > 0 ? label : "Plot " + key, colour, style, width, draw != "DRAW_NONE"));
        }
        return result;
    }

    internal sealed record Plot(int Index, string Label, string Colour, string Style, double Width, bool Drawn);

    /// <summary>A colour literal can arrive as a name ("Red"), as MQL's C'r,g,b' or as already resolved to "#rrggbb".</summary>
    private static string? Colour(string text)
    {
        // An optional clr prefix is removed before the case-insensitive lookup in Colours, so both
        // "clrRed" and "red" give #FF0000.
        var name = text.StartsWith("clr", StringComparison.Ordinal) ? text[3..] : text;
        if (Colours.TryGetValue(name, out var hex)) return hex;
        // Only the form without spaces matches, and each number is written as two hex digits. For
        // example, C'255,128,0' gives #FF8000. Anything else returns null.
        var rgb = System.Text.RegularExpressions.Regex.Match(text, @"^C'(\d+),(\d+),(\d+)'$");
        return rgb.Success
            ? $"#{int.Parse(rgb.Groups[1].Value, CultureInfo.InvariantCulture):X2}{int.Parse(rgb.Groups[2].Value, CultureInfo.InvariantCulture):X2}{int.Parse(rgb.Groups[3].Value, CultureInfo.InvariantCulture):X2}"
            : null;
    }

    /// <summary>A directive's trailing `//` comment, unless the `//` sits inside a quoted string.</summary>
    private static string StripComment(string text)
    {
        // The text is kept whole when a quote comes before the `//` and the quotes are unbalanced
        // or a quote also follows it. For example, `"a//b"` stays intact, while `14 // period`
        // becomes "14 ".
        var slashes = text.IndexOf("//", StringComparison.Ordinal);
        if (slashes < 0) return text;
        if (text.LastIndexOf('"', slashes) >= 0 && (text.Count(c => c == '"') % 2 != 0 || text.LastIndexOf('"') >= slashes))
            return text;
        return text[..slashes];
    }

    /// <summary>
    /// Returns the member text for one input part. A recognised numeric or switch type is also
    /// added to the parameter list.
    /// </summary>
    private static string Input(Part part, HashSet<string> userEnums, List<string> notes, List<string> parameters)
    {
        var caps = part.Tokens.Where(t => !t.Blank).ToList();
        // `input group "..."`: a section heading, which C# has no home for: the other inputs already say what they are.
        if (caps.Count > 1 && caps[1].Text == "group") return string.Empty;
        // Comments written above the input are carried over in front of it.
        var note = string.Concat(part.Tokens.TakeWhile(t => t.Blank).Where(t => t.Kind == TokenKind.Comment)
            .Select(t => "    " + t.Text + "\n"));
        // The declaration keyword is dropped with caps.Skip(1), and `const` is removed. tail[0] is
        // then the type and tail[1] the name.
        var tail = caps.Skip(1).Where(t => t.Text != "const").ToList();
        var type = tail[0].Text;
        var name = tail[1].Text;
        var assign = tail.FindIndex(t => t.Text == "=");
        // The default value is the tokens after '=' joined together, with a space after each
        // identifier and then trimmed. For example, `= 0.1` gives "0.1" and `= MODE_SMA` gives
        // "MODE_SMA".
        var value = assign >= 0 ? string.Concat(tail.Skip(assign + 1).TakeWhile(t => t.Text != ";")
            .Select(t => t.Text + (t.Kind == TokenKind.Ident ? " " : string.Empty))).Trim() : null;
        // A trailing comment of 1 to 59 characters becomes the label. Otherwise the input's name
        // is used.
        var label = part.Comment.Length is > 0 and < 60 ? part.Comment : name;
        // Numeric types, bool and built-in ENUM_ types become settings. Strings, colours,
        // datetimes and the file's own enums stay plain fields, with a note.
        if (!(type is "int" or "double" or "ushort" or "bool" or "long" or "uint" or "float" or "short" ||
              (type.StartsWith("ENUM_", StringComparison.Ordinal) && !userEnums.Contains(type))))
        {
            notes.Add($"The input {name} ({type}) keeps its value{(value == null ? string.Empty : " " + value)}: BelraTor's settings change numbers and switches.");
            return note + $"    {type} {name}{(value == null ? string.Empty : " = " + value)};\n";
        }
        parameters.Add(name);
        // float becomes double, bool stays bool, and every other accepted type, ENUM_ types
        // included, becomes int. For example, `input long Magic = 12345;` becomes `public int
        // Magic { get; set; } = (int)(12345);`.
        string csType = type == "bool" ? "bool" : type is "double" or "float" ? "double" : "int";
        return note + $"    [BelraTor.Algo.Parameter({Quote(label)})]\n    public {csType} {name} {{ get; set; }}{(value == null ? string.Empty : " = " + (csType == "int" ? "(int)(" + value + ")" : value) + ";")}\n";
    }

    /// <summary>
    /// Splits one declaration statement into separate C# declarations, one per item. The leading
    /// static and const words are counted off and not written back.
    /// </summary>
    private static string Declaration(List<Token> tokens, HashSet<string> userTypes,
                                      Dictionary<string, List<int>> refs, bool field)
    {
        var caps = tokens.Where(t => !t.Blank).ToList();
        // Comments before the declaration stay in front of it.
        var lead = string.Concat(tokens.TakeWhile(t => t.Blank).Where(t => t.Kind == TokenKind.Comment).Select(t => t.Text + "\n    "));
        var modifiers = caps.TakeWhile(t => t.Text is "static" or "const").Select(t => t.Text).ToList();
        var rest = caps.Skip(modifiers.Count).ToList();
        // Anything that is not a typed list ending in ';' is passed through Code unchanged, with
        // its comments removed.
        if (rest.Count < 2 || rest[^1].Text != ";") return lead + Code(tokens.Where(t => !t.Blank || t.Kind == TokenKind.Space).ToList(), refs);
        var type = rest[0].Text;
        // The items lie between the type word and the final ';', separated by commas at depth 0.
        var items = SplitTop(rest.Skip(1).Take(rest.Count - 2).ToList(), ",").ToList();
        var results = new List<string>();
        foreach (var item in items)
        {
            // An item's name is its first identifier.
            var name = item.FirstOrDefault(t => t.Kind == TokenKind.Ident)?.Text ?? string.Empty;
            var bracket = item.FindIndex(t => t.Text == "[");
            var init = item.FindIndex(t => t.Text == "=");
            var initializer = init >= 0 ? item.Skip(init + 1).ToList() : [];
            // A '[' before any '=' marks an array. `double buf[];` becomes `MqlArray<double> buf =
            // new MqlArray<double>()`. `int a[3] = {1,2,3}` becomes `MqlArray<int> a = new
            // MqlArray<int> {1,2,3}`, with the braces kept as a collection initialiser.
            if (bracket >= 0 && (init < 0 || bracket < init))
            {
                // An array becomes an MqlArray.
                var size = Code(item.Skip(bracket + 1).TakeWhile(t => t.Text != "]").ToList(), refs).Trim();
                results.Add(initializer.Count > 0 && initializer[0].Text == "{"
                    ? $"MqlArray<{type}> {name} = new MqlArray<{type}> {Code(initializer, refs)}"
                    : $"MqlArray<{type}> {name} = new MqlArray<{type}>({size})");
            }
            // An empty `{}` reads as no initialiser: MQL's structures and classes get their instance.
            else if (initializer.Count > 0 && initializer is not [{ Text: "{" }, { Text: "}" }])
                results.Add($"{type} {name} = {Code(initializer, refs).Trim()}");
            else if (MqlClasses.Contains(type) || userTypes.Contains(type))
                results.Add($"{type} {name} = new {type}()");
            else
                results.Add(type + " " + name);
        }
        // All the declarations of one statement are written on a single line, separated by spaces.
        return lead + string.Join(" ", results.Select(r => r + ";"));
    }

    /// <summary>Code, with one MQL rule applied: a call passes the same by-reference parameters it expects.</summary>
    private static string Code(List<Token> tokens, Dictionary<string, List<int>> refs)
    {
        var output = new StringBuilder();
        for (var i = 0; i < tokens.Count; i++)
        {
            var token = tokens[i];
            if (token.Kind == TokenKind.Ident && refs.TryGetValue(token.Text, out var positions))
            {
                var open = Next(tokens, i);
                if (At(tokens, open) == "(")
                {
                    var close = Matching(tokens, open);
                    var args = SplitTop(tokens.GetRange(open + 1, close - open - 1), ",").ToList();
                    output.Append(token.Text).Append('(');
                    for (var a = 0; a < args.Count; a++)
                    {
                        if (a > 0) output.Append(',');
                        var text = Code(args[a], refs);
                        output.Append(positions.Contains(a) && !text.TrimStart().StartsWith("ref ", StringComparison.Ordinal) ? " ref " + text.TrimStart() : text);
                    }
                    output.Append(')');
                    // Continues after the call's closing parenthesis, since all of its arguments
                    // have been written.
                    i = close;
                    continue;
                }
            }
            output.Append(token.Text);
        }
        return output.ToString();
    }

    private static string Function(Part part, HashSet<string> userTypes, Dictionary<string, List<int>> refs, List<string> notes)
    {
        // static, const and virtual are removed, and the last remaining word before the name is
        // the return type.
        var head = part.Head.Where(t => !t.Blank).Select(t => t.Text).Where(w => w is not ("static" or "const" or "virtual")).ToList();
        // Comments before the function stay above the generated method.
        var docs = string.Concat(part.Head.Where(t => t.Kind == TokenKind.Comment).Select(t => t.Text + "\n"));
        var returns = head.LastOrDefault() ?? "void";
        var name = part.Name;
        var parameters = Parameters(part.Params);
        var inner = part.Body.ToList();
        var handler = Events.Contains(name);
        // MQL lets these handlers return void; here they return int, so a bare return gives 0 and one is added at the end.
        if (handler && returns == "void" && name is "OnInit" or "OnCalculate" or "init" or "start" or "deinit")
        {
            returns = "int";
            inner = Tokenize(Regex.Replace(Concat(inner), @"\breturn\s*;", "return 0;"));
            var lastBrace = inner.FindLastIndex(t => t.Text == "}");
            inner.InsertRange(lastBrace, Tokenize("    return 0;\n"));
        }
        var scoped = new StringBuilder();
        // Static locals are moved out first. Their field declarations collect in `scoped` and are
        // written before the method.
        inner = HoistStatics(inner, name, userTypes, refs, scoped);
        // Array parameters become MqlArray<T> without ref. By-reference scalars get ref, except
        // for the listed MQL classes. Defaults are written as they were read.
        var ps = string.Join(", ", parameters.Select(p => p.Array
            ? "MqlArray<" + p.Type + "> " + p.Name + (p.Default.Length > 0 ? " = " + p.Default : string.Empty)
            : (p.ByRef && !MqlClasses.Contains(p.Type) ? "ref " : string.Empty) + p.Type + " " + p.Name + (p.Default.Length > 0 ? " = " + p.Default : string.Empty)));
        // Methods named in Events are written as protected overrides. All other functions keep
        // their name with no access word.
        return scoped.ToString() + docs + $"{(handler ? "protected override " : string.Empty)}{returns} {name}({ps})\n" + Body(inner, userTypes, refs) + "\n";
    }

    /// <summary>
    /// Because tokenizing keeps every character, Concat(Tokenize(s)) gives back s.
    /// </summary>
    private static string Concat(List<Token> tokens) => string.Concat(tokens.Select(t => t.Text));

    /// <summary>
    /// Rewrites local declarations through Declaration and passes everything else to Code. A local
    /// declaration starts a statement (after '{', '}', ';', ')', else, ':' or at the start). It
    /// begins with const, a type word, one of the file's types, an MQL class, an ENUM_ name or a
    /// name starting with Mql, and it is followed by a name that is not a keyword.
    /// </summary>
    private static string Body(List<Token> body, HashSet<string> userTypes, Dictionary<string, List<int>> refs)
    {
        var result = new List<Token>();
        for (var i = 0; i < body.Count; i++)
        {
            var token = body[i];
            var before = Previous(body, i);
            if ((before < 0 || At(body, before) is "{" or "}" or ";" or ")" or "else" or ":") && token.Kind == TokenKind.Ident &&
                (token.Text == "const" || TypeWords.Contains(token.Text) || userTypes.Contains(token.Text) || MqlClasses.Contains(token.Text) ||
                 token.Text.StartsWith("ENUM_", StringComparison.Ordinal) || token.Text.StartsWith("Mql", StringComparison.Ordinal)))
            {
                int end;
                // For `const` declarations, the type is the next real token.
                var type = token.Text == "const" ? Next(body, i) : i;
                var nameAt = Next(body, type);
                if (body.ElementAtOrDefault(nameAt) is { Kind: TokenKind.Ident } && !Keywords.Contains(At(body, nameAt)))
                {
                    // The scan goes to the ';' at depth 0. Reaching the enclosing block's closing
                    // brace first sets depth below 0 and stops the scan there, and the statement
                    // is then not rewritten.
                    end = nameAt; var depth = 0; while (end < body.Count && !(depth == 0 && body[end].Text == ";")) { depth += body[end].Text is "(" or "[" or "{" ? 1 : body[end].Text is ")" or "]" or "}" ? -1 : 0; if (depth < 0) break; end++; }
                    // A "(" is allowed only when the statement also has an '='. So `double a =
                    // f(x);` is rewritten, while a name followed by a call with no '=' is left as
                    // it is.
                    if (end < body.Count && body[end].Text == ";" && body.Skip(nameAt).Take(end - nameAt).All(x => x.Text != "(" || body.Skip(nameAt).Take(end - nameAt).Any(y => y.Text == "="))) // parentheses count only after an '='
                    {
                        // The statement starts at the type token, so a `const` word is not passed
                        // to Declaration.
                        var statement = body.GetRange(token.Text == "const" ? type : i, end - (token.Text == "const" ? type : i) + 1);
                        result.AddRange(Tokenize(Declaration(statement, userTypes, refs, field: false)));
                        i = end;
                        continue;
                    }
                }
            }
            result.Add(token);
        }
        // ref insertion runs last, over both the rewritten declarations and the untouched tokens.
        return Code(result, refs);
    }

    /// <summary>A function's `static T x = 0;` becomes a field of the class named function_x, so it keeps its value
    /// between calls.</summary>
    private static List<Token> HoistStatics(List<Token> body, string function, HashSet<string> userTypes, Dictionary<string, List<int>> refs, StringBuilder fields)
    {
        // Maps each hoisted local's name to its field name.
        var renames = new Dictionary<string, string>();
        var kept = new List<Token>();
        for (var i = 0; i < body.Count; i++)
        {
            var before = Previous(body, i);
            // Only a `static` that starts a statement is hoisted.
            if (body[i].Text == "static" && (before < 0 || At(body, before) is "{" or "}" or ";"))
            {
                var end = i; while (end < body.Count && body[end].Text != ";") end++;
                // The statement runs from the token after `static` through the ';'.
                var statement = body.GetRange(i + 1, end - i);
                var caps = statement.Where(t => !t.Blank).ToList();
                // Drops the type and the final ';' and splits the rest into items, one per
                // declared name.
                foreach (var item in SplitTop(caps.Skip(1).Take(caps.Count - 2).ToList(), ","))
                {
                    var name = item.First(t => t.Kind == TokenKind.Ident).Text;
                    // For example, `static datetime last = 0;` in OnTick gives the field `datetime
                    // OnTick_last = 0;`, and each use of last becomes OnTick_last.
                    renames[name] = function + "_" + name;
                }
                var hoisted = statement.Select(t => t.Kind == TokenKind.Ident && renames.TryGetValue(t.Text, out var renamed) ? t with { Text = renamed } : t).ToList();
                // The field keeps the static's initialiser, so it is set once per instance and not
                // on every call.
                fields.Append(Declaration(hoisted, userTypes, refs, field: true)).Append('\n');
                i = end;
                continue;
            }
            kept.Add(body[i]);
        }
        // ... and every use of the renamed name to its field.
        return kept.Select((t, i) => t.Kind == TokenKind.Ident && renames.TryGetValue(t.Text, out var name) && At(kept, Previous(kept, i)) != "." ? t with { Text = name } : t).ToList();
    }

    /// <summary>
    /// Turns a struct, class or enum part into C# text.
    /// </summary>
    private static string TypeDeclaration(Part part, HashSet<string> userTypes, Dictionary<string, List<int>> refs)
    {
        var tokens = part.Tokens;
        // An enum reads the same in C#, less its closing ';'.
        if (part.Keyword == "enum")
            return "public " + Concat(tokens.SkipWhile(t => t.Blank).ToList()).TrimEnd(';', ' ', '\n') + "\n";
        // The member block lies between the first '{' and its matching '}'.
        var open = tokens.FindIndex(t => t.Text == "{");
        var close = Matching(tokens, open);
        var head = Concat(tokens.Take(open).SkipWhile(t => t.Blank).ToList()).Trim();
        // Both struct and class become a C# class.
        head = Regex.Replace(head, @"^(struct|class)\b", "public class");
        var members = new StringBuilder();
        // The starting access follows MQL's defaults: public for a struct, private for a class.
        var access = part.Keyword == "struct" ? "public" : "private";
        var inner = tokens.GetRange(open + 1, close - open - 1);
        foreach (var member in SplitMembers(inner))
        {
            var caps = member.Where(t => !t.Blank).ToList();
            if (caps.Count == 0) continue;
            // An access label such as `public:` only changes the access for the members after it.
            if (caps.Count == 2 && caps[0].Text is "public" or "private" or "protected" && caps[1].Text == ":") { access = caps[0].Text; continue; }
            if (caps[0].Text == "~") continue; // a destructor
            var call = member.FindIndex(t => t.Text == "(");
            var body = member.FindIndex(t => t.Text == "{");
            // A "(" followed later by '{' marks a method with a body. Member prototypes without a
            // body fall through to Declaration.
            if (call > 0 && body > call)
            {
                var name = member[Previous(member, call)].Text;
                // A member named like its type is the constructor, so no return type is written.
                var isCtor = name == part.Name;
                var parameters = Parameters(member.GetRange(call + 1, Matching(member, call) - call - 1));
                var ps = string.Join(", ", parameters.Select(p => p.Array ? "MqlArray<" + p.Type + "> " + p.Name
                    : (p.ByRef && !MqlClasses.Contains(p.Type) ? "ref " : string.Empty) + p.Type + " " + p.Name + (p.Default.Length > 0 ? " = " + p.Default : string.Empty)));
                // Everything before the name except static and const is kept, including virtual
                // and the return type.
                var specifiers = member.Take(Previous(member, call)).Where(t => !t.Blank).Select(t => t.Text).Where(w => w is not ("static" or "const")).ToList();
                members.Append("    ").Append(access).Append(' ').Append(isCtor ? string.Empty : string.Join(" ", specifiers) + " ")
                    .Append(name).Append('(').Append(ps).Append(")\n    ").Append(Body(member.GetRange(body, Matching(member, body) - body + 1), userTypes, refs)).Append('\n');
            }
            else
                members.Append("    ").Append(access).Append(' ').Append(Declaration(member, userTypes, refs, true)).Append('\n');
        }
        // The members are placed inside the rewritten head's braces.
        return $"{head}\n{{\n{members}}}\n";
    }

    /// <summary>A struct/class body split member by member, each member being tokens up to its ';' or '}'.</summary>
    private static IEnumerable<List<Token>> SplitMembers(List<Token> tokens)
    {
        var current = new List<Token>();
        for (var i = 0; i < tokens.Count; i++)
        {
            var token = tokens[i];
            current.Add(token);
            if (token.Text == "{")
            {
                var close = Matching(tokens, i);
                // The whole nested block is copied into the member, however deep its braces go.
                current.AddRange(tokens.GetRange(i + 1, close - i));
                i = close;
                if (At(tokens, Next(tokens, i)) == ";") i = Next(tokens, i);
                yield return current; current = [];
            }
            else if (token.Text == ";" || (token.Text == ":" && current.Count(t => !t.Blank) == 2)) { yield return current; current = []; }
        }
        // Leftover tokens that are not blank become a final member.
        if (current.Any(t => !t.Blank)) yield return current;
    }

    // ---- Output ---------------------------------------------------------------------------------

    private static string Quote(string text) => Microsoft.CodeAnalysis.CSharp.SymbolDisplay.FormatLiteral(text, true);

    /// <summary>
    /// Non-empty lines get the prefix and a final newline is ensured. For example, "a\n\nb" becomes
    /// "    a\n\n    b\n".
    /// </summary>
    private static string Indent(string text, string prefix) =>
        string.Join("\n", text.Split('\n').Select(l => l.Length == 0 ? l : prefix + l)) + (text.EndsWith('\n') ? string.Empty : "\n");

    /// <summary>The final touch: compile the converted file and repair the errors Fix knows, up to 60 passes. Errors
    /// that remain are reported in the notes.</summary>
    internal static string Mend(string text, List<string> notes)
    {
        // Each pass parses and compiles the text and collects one edit per fixable error. It
        // applies all compatible edits, then compiles again, for at most 60 passes.
        for (var pass = 0; pass < 60; pass++)
        {
            var tree = AlgoCompiler.ParseUser(text);
            var errors = AlgoCompiler.CompilationFor(tree).GetDiagnostics()
                .Where(d => d.Severity == Microsoft.CodeAnalysis.DiagnosticSeverity.Error && d.Location.SourceTree == tree).ToList();
            var root = tree.GetRoot();
            var edits = new List<(TextSpan Span, string Text)>();
            foreach (var error in errors)
            {
                var edit = Fix(root, error);
                // The first edit kept in a pass wins, and any edit overlapping it, or a
                // zero-length edit inside it, waits for a later pass. A whole-file edit such as
                // CS0236's overlaps all others, so it is only ever applied alone.
                if (edit is { } e && !edits.Any(kept => kept.Span.OverlapsWith(e.Span) || kept.Span == e.Span ||
                    (e.Span.Length == 0 && kept.Span.Contains(e.Span.Start))))
                    edits.Add(e);
            }
            if (edits.Count == 0)
            {
                if (errors.Count > 0)
                    notes.Add($"{errors.Count} line(s) still need a hand: the editor shows them (the first: line {errors[0].Location.GetLineSpan().StartLinePosition.Line + 1}, {errors[0].GetMessage(CultureInfo.InvariantCulture)}).");
                break;
            }
            // Edits are applied from the end backwards, so the offsets of edits earlier in the
            // text remain valid.
            foreach (var edit in edits.OrderByDescending(e => e.Span.Start))
                text = text[..edit.Span.Start] + edit.Text + text[edit.Span.End..];
        }
        return text;
    }

    /// <summary>One repair for one compiler error: a number used as a bool or the reverse, a missing return, an
    /// unassigned local, a field initialiser that reads another member, a double literal where a float is wanted, a
    /// constant too wide for its type. Nothing else is touched, so the rest of the file keeps what was written.</summary>
    private static (TextSpan Span, string Text)? Fix(SyntaxNode root, Microsoft.CodeAnalysis.Diagnostic error)
    {
        // The error's span picks the syntax node to repair.
        var span = error.Location.SourceSpan;
        var message = error.GetMessage(CultureInfo.InvariantCulture);
        var node = root.FindNode(span, findInsideTrivia: false, getInnermostNodeForTie: true);
        // Unwrapping an argument makes a conversion wrap its value and not the argument as a
        // whole.
        if (node is ArgumentSyntax argument) node = argument.Expression;
        switch (error.Id)
        {
            // Implicit conversion errors. The source and target types are read from the message
            // text and passed to Convert.
            case "CS0266" or "CS0029":
            {
                var types = Regex.Match(message, @"type '([^']+)' to '([^']+)'");
                return types.Success && node is ExpressionSyntax
                    ? Convert((ExpressionSyntax)node, types.Groups[1].Value, types.Groups[2].Value)
                    : null;
            }
            // Argument type errors. `ref` parameters are excluded, because wrapping a ref argument
            // would not be a variable any more.
            case "CS1503":
            {
                var types = Regex.Match(message, @"from '([^']+)' to '([^']+)'");
                return types.Success && node is ExpressionSyntax passed && !types.Groups[2].Value.StartsWith("ref ", StringComparison.Ordinal)
                    ? Convert(passed, types.Groups[1].Value, types.Groups[2].Value)
                    : null;
            }
            // `!` applied to a number. For example, `!count` becomes `((count) == 0)`.
            case "CS0023":
            {
                var unary = node.AncestorsAndSelf().OfType<PrefixUnaryExpressionSyntax>().FirstOrDefault(p => p.IsKind(SyntaxKind.LogicalNotExpression));
                return unary != null ? (unary.Span, $"(({unary.Operand}) == 0)") : null;
            }
            // For && and ||, or for ==/!= with a bool side, numeric sides are compared to 0. For
            // example, `a && b` with two ints becomes `((a) != 0) && ((b) != 0)`.
            case "CS0019":
            {
                var binary = node.AncestorsAndSelf().OfType<BinaryExpressionSyntax>().FirstOrDefault();
                if (binary == null) break;
                var types = Regex.Match(message, @"type '([^']+)' and '([^']+)'");
                if (!types.Success) return null;
                var left = types.Groups[1].Value; var right = types.Groups[2].Value;
                if (binary.IsKind(SyntaxKind.LogicalOrExpression) || binary.IsKind(SyntaxKind.LogicalAndExpression) ||
                    ((binary.IsKind(SyntaxKind.EqualsExpression) || binary.IsKind(SyntaxKind.NotEqualsExpression)) && (left == "bool" || right == "bool")))
                    return (binary.Span, $"{Side(binary.Left, left)} {binary.OperatorToken.Text} {Side(binary.Right, right)}");
                return null;
            }
            // Use of an unassigned local. The first declarator in the same member that has this
            // name and no initialiser gets `= default`.
            case "CS0165":
            {
                var name = Regex.Match(message, @"'([^']+)'").Groups[1].Value;
                // The error points at a use: the declaration in the same member gets the default value.
                var declarator = (node.AncestorsAndSelf().OfType<MemberDeclarationSyntax>().FirstOrDefault())
                    ?.DescendantNodes().OfType<VariableDeclaratorSyntax>().FirstOrDefault(v => v.Identifier.Text == name && v.Initializer == null);
                return declarator != null ? (declarator.Span, name + " = default") : null;
            }
            // Not all code paths return a value. The method's closing brace is replaced with
            // `return default;` and the brace.
            case "CS0161":
            {
                var method = node.AncestorsAndSelf().OfType<BaseMethodDeclarationSyntax>().FirstOrDefault();
                return method?.Body is { } body ? (body.CloseBraceToken.Span, "return default;\n}") : null;
            }
            // Moves a field initialiser that reads another instance member into MqlGlobals. For
            // example, `int b = a;` becomes `int b;` plus `b = a;` in that method. The MqlGlobals
            // insertion point is shifted back by the removed text when it comes after it, and the
            // whole file is returned as one edit.
            case "CS0236":
            {
                // A field initialiser may not read another instance member: the assignment moves into MqlGlobals.
                var declared = node.AncestorsAndSelf().OfType<VariableDeclaratorSyntax>().FirstOrDefault();
                if (declared?.Initializer is { } initial &&
                    root.DescendantNodes().OfType<MethodDeclarationSyntax>().FirstOrDefault(m => m.Identifier.Text == "MqlGlobals") is { Body: { } reset })
                {
                    var name = declared.Identifier.Text;
                    var assignment = $"{name} = {initial.Value};";
                    var at = reset.CloseBraceToken.SpanStart;
                    var full = root.ToFullString();
                    var edited = full[..initial.Span.Start] + full[initial.Span.End..];
                    var shift = at > initial.Span.Start ? initial.Span.Length : 0;
                    edited = edited[..(at - shift)] + assignment + "\n" + edited[(at - shift)..];
                    return (root.FullSpan, edited);
                }
                break;
            }
            // A double literal where a float is expected. For example, 1.5 becomes (float)(1.5).
            case "CS0664":
                return node is ExpressionSyntax { } literal ? (literal.Span, $"(float)({literal})") : null;
            // A constant too large for its type is wrapped in an unchecked cast. For example,
            // `unchecked((int)(0xFFFFFFFF))` evaluates to -1.
            case "CS0031" or "CS0221":
            {
                // A constant that does not fit the declared type is cast to it unchecked, so it wraps as it does in MQL.
                if (node is not ExpressionSyntax expression) return null;
                var to = Regex.Match(message, @"to a '([^']+)'").Groups[1].Value;
                return to.Length > 0 ? (expression.Span, $"unchecked(({to})({expression}))") : null;
            }
        }
        return null;

        // A numeric side becomes a comparison with 0, and a bool side stays as written.
        string Side(ExpressionSyntax side, string type) => Numbers.Contains(type) ? $"(({side}) != 0)" : side.ToString();
    }

    /// <summary>
    /// Numbers become bools through `!= 0`, bools become numbers through `? 1 : 0`, numbers and
    /// BelraTor types become numbers through an explicit cast (double to int truncates toward zero,
    /// so 2.7 gives 2), and numbers become strings through MqlToString. Any other pair is left
    /// unrepaired.
    /// </summary>
    private static (TextSpan, string)? Convert(ExpressionSyntax expression, string from, string to)
    {
        if (to == "bool" && Numbers.Contains(from)) return (expression.Span, $"(({expression}) != 0)");
        if (Numbers.Contains(to) && from == "bool") return (expression.Span, $"(({expression}) ? 1 : 0)");
        if (Numbers.Contains(to) && (Numbers.Contains(from) || from.StartsWith("BelraTor", StringComparison.Ordinal)))
            return (expression.Span, $"(({to})({expression}))");
        if (to == "string" && Numbers.Contains(from)) return (expression.Span, $"MqlToString({expression})");
        return null;
    }

    // ---- Word lists -----------------------------------------------------------------------------

    private static readonly HashSet<string> TypeWords = new()
    {
        "int", "double", "float", "long", "ulong", "uint", "short", "ushort", "char", "uchar", "bool", "string", "datetime", "color", "void"
    };

    /// <summary>
    /// Body refuses a local declaration whose name word is in this list.
    /// </summary>
    private static readonly HashSet<string> Keywords = new()
    {
        "return", "if", "else", "for", "while", "do", "switch", "case", "default", "break", "continue", "new", "delete", "sizeof",
        "operator", "this", "true", "false", "const", "static", "input", "extern", "sinput", "virtual", "public", "private",
        "protected", "struct", "class", "enum", "goto", "typedef", "template", "typename"
    };

    /// <summary>
    /// These methods are emitted as protected overrides. OnInit, OnCalculate, init, start and
    /// deinit are also changed to return int when they are declared void.
    /// </summary>
    private static readonly HashSet<string> Events = new()
    {
        "OnInit", "OnDeinit", "OnCalculate", "OnTick", "init", "start", "deinit"
    };

    /// <summary>
    /// These names get `new T()` when declared, no `ref` when passed, pointer stripping in argument
    /// lists, and recognition as the start of a declaration.
    /// </summary>
    private static readonly HashSet<string> MqlClasses = new()
    {
        "MqlTick", "MqlRates", "MqlDateTime", "MqlTradeRequest", "MqlTradeResult", "CTrade"
    };

    /// <summary>
    /// Keys are matched case-insensitively. Colour removes the clr prefix before looking a name up
    /// here.
    /// </summary>
    private static readonly Dictionary<string, string> Colours = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Red"] = "#FF0000", ["Blue"] = "#0000FF", ["Green"] = "#008000", ["Lime"] = "#00FF00", ["Yellow"] = "#FFFF00",
        ["Orange"] = "#FFA500", ["White"] = "#FFFFFF", ["Black"] = "#000000", ["Gray"] = "#808080", ["Silver"] = "#C0C0C0",
        ["Aqua"] = "#00FFFF", ["Magenta"] = "#FF00FF", ["DodgerBlue"] = "#1E90FF", ["Gold"] = "#FFD700", ["Orchid"] = "#DA70D6",
        ["Violet"] = "#EE82EE", ["Teal"] = "#008080", ["Navy"] = "#000080", ["Maroon"] = "#800000", ["Purple"] = "#800080",
        ["Olive"] = "#808000", ["LimeGreen"] = "#32CD32", ["DeepSkyBlue"] = "#00BFFF", ["Crimson"] = "#DC143C", ["SteelBlue"] = "#4682B4",
        ["Tomato"] = "#FF6347", ["Coral"] = "#FF7F50", ["SeaGreen"] = "#2E8B57", ["Turquoise"] = "#40E0D0", ["Khaki"] = "#F0E68C"
    };

    /// <summary>
    /// Compiler messages name the built-in types by their C# keywords, so these entries are matched
    /// against the type names read from those messages.
    /// </summary>
    private static readonly HashSet<string> Numbers = new()
    {
        "int", "long", "double", "float", "uint", "ulong", "short", "ushort", "byte", "sbyte", "decimal", "char"
    };
}
