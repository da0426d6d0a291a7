// Stand-in: the listener of the stand-in trading server (stubs/TradingServer), not the real one.
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Channels;
using BelraTor.Contracts.Client.V1;
using Google.Protobuf;

namespace BelraTor.Stubs;

/// <summary>Listens on 127.0.0.1, upgrades <c>GET /ws</c> to a WebSocket and answers the broker directory's
/// <c>GET /v1/...</c> over plain HTTP; moves the prices twice a second.</summary>
public sealed class TradingServer : IDisposable
{
    private readonly TcpListener _listener;
    private readonly CancellationTokenSource _stop = new();

    private TradingServer(Kitchen kitchen, int port)
    {
        Kitchen = kitchen;
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Directory = new DirectoryAnswers(kitchen.Brokers, Url, DirectoryAnswers.LoadKey());
        _ = AcceptAsync();
        _ = TickAsync();
    }

    public Kitchen Kitchen { get; }
    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
    public string Url => $"ws://127.0.0.1:{Port}/ws";
    /// <summary>The broker directory's address: the settings' DirectoryUrl.</summary>
    public string DirectoryUrl => $"http://127.0.0.1:{Port}/";
    public DirectoryAnswers Directory { get; }

    /// <summary>Starts on <paramref name="port"/> (0 = any free port) with the accounts file, by default the
    /// sample accounts.txt beside the program.</summary>
    public static TradingServer Start(int port, string? accountsFile = null) =>
        new(Kitchen.Load(File.ReadAllText(accountsFile ?? Path.Combine(AppContext.BaseDirectory, "accounts.txt"))), port);

    private async Task TickAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            try
            {
                await Task.Delay(500, _stop.Token);
                Kitchen.Tick();
            }
            catch (OperationCanceledException) { }
        }
    }

    private async Task AcceptAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(_stop.Token); }
            catch (Exception e) when (e is OperationCanceledException or SocketException or ObjectDisposedException) { return; }
            _ = ServeAsync(client);
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using var _ = client;
        var stream = client.GetStream();
        try
        {
            // The HTTP upgrade request: headers up to the blank line.
            var header = new StringBuilder();
            var one = new byte[1];
            while (header.Length < 8192 && !header.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                if (await stream.ReadAsync(one, _stop.Token) == 0) return;
                header.Append((char)one[0]);
            }
            var lines = header.ToString().Split("\r\n");
            if (lines[0].Split(' ') is ["GET", var path, _] && path.StartsWith("/v1/", StringComparison.Ordinal))
            {
                var (status, body) = Directory.Answer(path);
                await stream.WriteAsync(Encoding.ASCII.GetBytes(
                    $"HTTP/1.1 {(int)status} {status}\r\nContent-Type: application/json\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n"), _stop.Token);
                await stream.WriteAsync(body, _stop.Token);
                return;
            }
            var key = lines.Select(l => l.Split(':', 2)).FirstOrDefault(p => p.Length == 2 &&
                p[0].Trim().Equals("Sec-WebSocket-Key", StringComparison.OrdinalIgnoreCase))?[1].Trim();
            if (!lines[0].StartsWith("GET /ws ", StringComparison.Ordinal) || key is null)
            {
                await stream.WriteAsync("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"u8.ToArray(), _stop.Token);
                return;
            }
            var accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            await stream.WriteAsync(Encoding.ASCII.GetBytes(
                $"HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: {accept}\r\n\r\n"), _stop.Token);
            using var socket = WebSocket.CreateFromStream(stream, new WebSocketCreationOptions { IsServer = true, KeepAliveInterval = TimeSpan.FromSeconds(15) });
            await new Link(socket).RunAsync(Kitchen, _stop.Token);
        }
        catch (Exception e) when (e is IOException or OperationCanceledException or WebSocketException) { }
    }

    public void Dispose()
    {
        _stop.Cancel();
        _listener.Stop();
        Kitchen.CloseAll();
    }
}

/// <summary>One client connection: one protobuf Envelope per binary message each way, sent in order by one writer.</summary>
public sealed class Link(WebSocket socket)
{
    private readonly Channel<Envelope> _outbox = Channel.CreateUnbounded<Envelope>(new UnboundedChannelOptions { SingleReader = true });

    /// <summary>The signed-in account, or null.</summary>
    public Account? Account { get; set; }
    public string Token { get; set; } = string.Empty;
    /// <summary>The assist session the link is signed in to, or null.</summary>
    public AssistSessionInfo? Assist { get; set; }
    /// <summary>When the client last asked for something other than a ping.</summary>
    public long ActiveUs { get; set; } = Kitchen.NowUs();

    /// <summary>Queues a frame; one without a server time gets it now.</summary>
    public void Send(Envelope envelope)
    {
        if (envelope.ServerTsUs == 0) envelope.ServerTsUs = Kitchen.NowUs();
        _outbox.Writer.TryWrite(envelope);
    }

    public void Abort() => socket.Abort();

    public async Task RunAsync(Kitchen kitchen, CancellationToken stop)
    {
        kitchen.Attach(this);
        var writer = WriteAsync(stop);
        try
        {
            var buffer = new byte[64 * 1024];
            using var message = new MemoryStream();
            while (true)
            {
                message.SetLength(0);
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(buffer, stop);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "bye", stop);
                        return;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (message.Length > 1 << 20) return;
                } while (!result.EndOfMessage);
                kitchen.Handle(this, Envelope.Parser.ParseFrom(message.GetBuffer(), 0, (int)message.Length));
            }
        }
        catch (InvalidProtocolBufferException) { }
        finally
        {
            kitchen.Detach(this);
            _outbox.Writer.TryComplete();
            await writer;
        }
    }

    private async Task WriteAsync(CancellationToken stop)
    {
        try
        {
            await foreach (var envelope in _outbox.Reader.ReadAllAsync(stop))
                await socket.SendAsync(envelope.ToByteArray(), WebSocketMessageType.Binary, true, stop);
        }
        catch (Exception e) when (e is OperationCanceledException or WebSocketException or ObjectDisposedException or IOException) { }
    }
}
