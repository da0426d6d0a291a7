/*
 * Serializes a client Envelope holding an account snapshot to protobuf bytes and parses it back,
 * then checks the oneof case and full equality.
 */
using BelraTor.Contracts.Client.V1;
using Google.Protobuf;

namespace BelraTor.Tests.Contracts;

public class ClientProtocolTests
{
    [Fact]
    public void EnvelopeGoesToBytesAndBack()
    {
        var envelope = new Envelope { Seq = 7, AccountSnapshot = new AccountSnapshot {
            Login = 1001,
            Positions = { new Position { Id = 1, SymbolId = 3, Side = Side.Sell, Volume = 100, OpenPrice = 108_250 } },
            Orders = { new PendingOrder { Id = 2, SymbolId = 3, OrderType = OrderType.BuyLimit, Price = 108_000, Expiration = OrderExpiration.Day } } } };

        // ToByteArray and Parser.ParseFrom make the generated protobuf round trip.
        var back = Envelope.Parser.ParseFrom(envelope.ToByteArray());

        Assert.Equal(Envelope.BodyOneofCase.AccountSnapshot, back.BodyCase);
        // Protobuf messages compare by value, nested positions and orders included.
        Assert.Equal(envelope, back);
    }
}
