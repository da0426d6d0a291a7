/*
 * Three signature states: unsigned, valid or invalid.
 */
namespace BelraTor.Trader.Algo;

public enum SignatureState
{
    Unsigned,
    Valid,
    Invalid,
}
