namespace BelraTor.Algo.Hosting;

/// <summary>
/// A trade the script asks for. Op is market, pending, close, modify or cancel; prices are in
/// points, volume in 0.0001 lot, and an unused field is 0.
/// </summary>
public sealed record TradeRequestMsg(
    int    Id,
    string Op,
    int    Side,
    int    Kind,
    long   Volume,
    long   Price,
    long   Sl,
    long   Tp,
    long   PositionId,
    long   OrderId,
    string Label,
    int    Expiration,
    long   ExpiresUs);
