// Stand-in: this is NOT the real trading server ("kitchen"), which cannot be had here. It is a small
// loopback server for development and tests that answers the client protocol TradingSession speaks:
// one protobuf Envelope per binary WebSocket message on ws://127.0.0.1:<port>/ws. It keeps accounts,
// symbols with moving prices and trading hours, bars, orders, positions, deals, alerts, assist tickets and
// session tokens in memory, and on the same port answers the broker directory's GET /v1/... over plain HTTP.
//
//   dotnet run --project stubs/TradingServer -- <port> [accounts file]
using BelraTor.Stubs;

if (args.Length < 1 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("usage: BelraTor.TradingServer <port> [accounts file]");
    return 2;
}
using var server = TradingServer.Start(port, args.Length > 1 ? args[1] : null);
Console.WriteLine($"Stand-in trading server {server.Kitchen.ServerName} on {server.Url}, directory {server.DirectoryUrl} (Ctrl+C stops it)");
var stopped = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stopped.TrySetResult(); };
await stopped.Task;
return 0;
