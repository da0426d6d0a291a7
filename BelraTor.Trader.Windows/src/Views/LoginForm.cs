/*
 * Immutable sign-in details; Saved defaults to false when omitted.
 */
using BelraTor.Trader.Core;

namespace BelraTor.Trader.Windows.Views;

public sealed record LoginForm(
    ServerProfile Server,
    long Login,
    string Password,
    bool Remember,
    bool Saved = false
);
