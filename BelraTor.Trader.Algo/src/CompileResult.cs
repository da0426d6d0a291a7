namespace BelraTor.Trader.Algo;

/// <summary>One compiler or checker message, at the line and column as the user typed them (1-based).</summary>
public sealed record AlgoDiagnostic(int Line, int Column, string Code, string Message, bool IsError)
{
    public override string ToString() => $"{Line}:{Column} {Code} {Message}";
}

/// <summary>The algo's assembly and portable PDB, empty when it did not compile.</summary>
public sealed record CompileResult(bool Success, byte[] Assembly, byte[] Pdb, IReadOnlyList<AlgoDiagnostic> Diagnostics)
{
    public IEnumerable<string> Errors => Diagnostics.Where(d => d.IsError).Select(d => d.ToString());
}
