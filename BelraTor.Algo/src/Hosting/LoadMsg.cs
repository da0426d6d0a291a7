/*
 * Immutable message record holding three strings: Assembly, Pdb and AlgoId.
 */
namespace BelraTor.Algo.Hosting;

public sealed record LoadMsg(string Assembly, string Pdb, string AlgoId);
