using BelraTor.Contracts.Client.V1;

namespace BelraTor.Trader.Core;

/// <summary>
/// Extra order parameters: stop-limit price, expiration and trailing distance.
/// </summary>
public sealed record OrderExtras(
    long StopLimit = 0,
    OrderExpiration Expiration = default,
    long ExpiresUs = 0,
    long TrailingPoints = 0);

/// <summary>Result of a trade history request: the response, or an error.</summary>
public sealed record TradeHistoryAnswer(TradeHistoryResp? Response, string Error);

/// <summary>
/// Ids made in later milliseconds sort after earlier ones as text; "N" drops the hyphens.
/// </summary>
public static class Ids
{
    // Time-ordered GUID v7.
    public static string New() => Guid.CreateVersion7().ToString("N");
}

/// <summary>
/// Credentials from a successful demo signup.
/// </summary>
public sealed record DemoAccount(
    long Login,
    string Password,
    string Group,
    string Balance,
    string Currency,
    int Leverage);

/// <summary>
/// Outcome of a demo signup request: the response, or an error.
/// </summary>
public sealed record DemoSignupResult(
    DemoSignupResp? Response,
    string Error,
    string Message,
    DemoAccount? Account)
{
    /// <summary>
    /// Success depends on Account alone, so a Response without an Account still counts as failed.
    /// </summary>
    public bool Ok => Account is not null;
}
