using System.Net.Security;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Channels;
using Google.Protobuf;
using BelraTor.Contracts.Client.V1;

namespace BelraTor.Trader.Core;

/// <summary>The trader's connection to the kitchen: its own WebSocket client over
/// the one protocol — the same envelope stream every
/// other client speaks, with the kitchen's platform certificate pinned
/// (transport trust is the platform certificate, rotation puts both on the board).
///
/// This half is the transport: deliver frames one at a time without interpreting
/// them, or close with a reason; the client core that sits above it logs in,
/// answers pings, and times out silence. A single writer task drains the outbox
/// channel so consumer order is preserved; a broken socket from either side ends
/// one run, and the client leg's backoff reconnect continues from there.</summary>
public sealed class KitchenConnection : IAsyncDisposable
{
    /// <summary>
    /// Cap on one reassembled message; the read loop ends the run past it.
    /// </summary>
    private const int MaxFrameBytes = 16 * 1024 * 1024;

    private readonly ClientWebSocket _socket = new();
    /// <summary>
    /// Unbounded, so Send fails only after the writer is completed. SingleReader matches the one
    /// write loop.
    /// </summary>
    private readonly Channel<Envelope> _outbox = Channel.CreateUnbounded<Envelope>(new UnboundedChannelOptions { SingleReader = true });
    private readonly CancellationTokenSource _cts = new();
    private Task? _loops;

    /// <summary>Every inbound frame, on the receive loop's thread — the consumer
    /// hops to its own context; the gate's heartbeat clock must keep ticking even
    /// while the consumer is busy or backgrounded.</summary>
    public event Action<Envelope>? Received;

    /// <summary>The socket ended; the reason is for the log, one code-prefixed
    /// snippet the transport logger redacts like every other error.</summary>
    public event Action<string>? Closed;

    /// <summary>True when the handshake ended because the presented certificate did
    /// not match the pinned hash — the operator's rotation moment,
    /// told apart from an ordinary connection failure (refused, timed out): login's
    /// failure surface names the board on a mismatch and the host on anything else.</summary>
    public bool CertMismatch { get; private set; }

    /// <summary>Open and start both loops. Loopback targets are dialled by their IPv4
    /// address: "localhost" resolves to ::1 first on some systems while the kitchen's
    /// dev listener binds v4 only, and the probe would misread that as the kitchen
    /// being down. A pin on a plain ws connection is harmless (the callback only
    /// fires during a TLS handshake).</summary>
    public async Task ConnectAsync(Uri uri, TimeSpan timeout, string? certSha256 = null, IReadOnlyList<string>? spkiSha256 = null)
    {
        // Protocol-level keep-alive, separate from the envelope pings the layer above answers.
        _socket.Options.KeepAliveInterval = TimeSpan.FromSeconds(15);
        // The broker directory sign's pinned SPKI hashes (those months ahead in
        // rotation) accept any matching hash; the profile's single hash, when no
        // allowlist arrived, is the port of the retired raw-certificate pin and stays
        // the rule until the directory's hashes reach this client.
        if (spkiSha256 is { Count: > 0 })
            _socket.Options.RemoteCertificateValidationCallback = (_, certificate, _, errors) =>
            {
                // The SPKI path needs the platform chain check to pass as well. A chain error is
                // recorded as a mismatch too.
                var ok = errors == SslPolicyErrors.None && certificate is not null
                    && SpkiMatches(certificate.GetRawCertData(), spkiSha256);
                CertMismatch = !ok;
                return ok;
            };
        else if (!string.IsNullOrEmpty(certSha256))
            _socket.Options.RemoteCertificateValidationCallback = (_, certificate, _, _) =>
            {
                // This path decides on the certificate hash alone, whatever the platform's chain
                // verdict.
                var ok = certificate is not null && CertMatches(certificate.GetRawCertData(), certSha256);
                CertMismatch = !ok;
                return ok;
            };
        // Linked to the connection's token, so disposal also aborts a pending connect.
        using var connectTimeout = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token);
        connectTimeout.CancelAfter(timeout);
        // Exact host match; only the literal "localhost" is rewritten.
        if (uri.Host == "localhost") uri = new UriBuilder(uri) { Host = "127.0.0.1" }.Uri;
        await _socket.ConnectAsync(uri, connectTimeout.Token);
        // The loops start only after a successful connect. If ConnectAsync throws, _loops stays
        // null.
        _loops = RunAsync();
    }

    /// <summary>
    /// Colons are stripped and case is ignored, so "ab:cd…" and "ABCD…" pins compare alike.
    /// </summary>
    public static bool CertMatches(byte[] certificate, string pin)
        => string.Equals(Convert.ToHexString(SHA256.HashData(certificate)), pin.Replace(":", ""), StringComparison.OrdinalIgnoreCase);

    /// <summary>The SHA-256 of a certificate's SubjectPublicKeyInfo, lower-case hex —
    /// the broker directory sign's pin language: rotation reissues the certificate
    /// while its SPKI hash stays the same.</summary>
    public static string SpkiOf(byte[] certificate)
    {
        using var loaded = X509CertificateLoader.LoadCertificate(certificate);
        return Convert.ToHexString(SHA256.HashData(loaded.PublicKey.ExportSubjectPublicKeyInfo())).ToLowerInvariant();
    }

    /// <summary>
    /// Pins are trimmed and stripped of colons before comparing; any single match accepts.
    /// </summary>
    public static bool SpkiMatches(byte[] certificate, IEnumerable<string> pins)
    {
        var spki = SpkiOf(certificate);
        return pins.Any(p => string.Equals(p.Replace(":", "").Trim(), spki, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Queue an outbound frame; the writer loop sends in arrival order.</summary>
    public bool Send(Envelope envelope) => _outbox.Writer.TryWrite(envelope);

    private async Task RunAsync()
    {
        var reason = "closed";
        // The writer starts before the first read, so outbound frames flow while reads block.
        var writer = WriteLoopAsync();
        try
        {
            reason = await ReadLoopAsync();
        }
        catch (OperationCanceledException) { reason = "closed"; }
        catch (WebSocketException e) { reason = e.WebSocketErrorCode.ToString(); }
        catch (InvalidProtocolBufferException) { reason = "bad_frame"; }
        finally
        {
            // Shutdown order: complete the outbox so Send refuses, cancel to break a pending
            // SendAsync, and wait for the writer with its faults swallowed. Closed fires last,
            // once per run.
            _outbox.Writer.TryComplete();
            await _cts.CancelAsync();
            await writer.ContinueWith(_ => { });
            Closed?.Invoke(reason);
        }
    }

    /// <summary>Read frames until the socket completes or the token cancels; a close
    /// from the peer ends the run with its description as the reason, and an
    /// oversized message ends it as frame_too_large.</summary>
    private async Task<string> ReadLoopAsync()
    {
        // A message can arrive in fragments; they are gathered in the stream until EndOfMessage.
        var buffer = new byte[64 * 1024];
        using var message = new MemoryStream();
        while (!_cts.IsCancellationRequested)
        {
            // The stream is reused across messages, so only its length is reset.
            message.SetLength(0);
            WebSocketReceiveResult result;
            do
            {
                result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), _cts.Token);
                if (result.MessageType == WebSocketMessageType.Close)
                    return string.IsNullOrEmpty(_socket.CloseStatusDescription) ? "closed" : _socket.CloseStatusDescription!;
                message.Write(buffer, 0, result.Count);
                if (message.Length > MaxFrameBytes) return "frame_too_large";
            } while (!result.EndOfMessage);
            // GetBuffer avoids a copy, and the length bounds the valid bytes. A parse failure ends
            // the run as bad_frame.
            var envelope = Envelope.Parser.ParseFrom(message.GetBuffer(), 0, (int)message.Length);
            // Handlers run inline on the read loop, so a slow handler delays the next read.
            Received?.Invoke(envelope);
        }
        return "closed";
    }

    private async Task WriteLoopAsync()
    {
        try
        {
            // One binary WebSocket message per envelope, in queue order.
            await foreach (var envelope in _outbox.Reader.ReadAllAsync(_cts.Token))
                await _socket.SendAsync(new ArraySegment<byte>(envelope.ToByteArray()), WebSocketMessageType.Binary, endOfMessage: true, _cts.Token);
        }
        catch (Exception ex) when (ex is OperationCanceledException or WebSocketException or ObjectDisposedException) { }
    }

    public async ValueTask DisposeAsync()
    {
        // Completed first so nothing new queues while the socket closes.
        _outbox.Writer.TryComplete();
        if (_socket.State == WebSocketState.Open)
        {
            try
            {
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(1));
                // The close handshake is capped at one second; timeouts and socket errors are
                // ignored.
                await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "bye", timeout.Token);
            }
            catch (Exception ex) when (ex is OperationCanceledException or WebSocketException) { }
        }
        // The loops are cancelled, then awaited without rethrowing; Closed still fires from
        // RunAsync's finally.
        await _cts.CancelAsync();
        if (_loops is not null) await _loops.ContinueWith(_ => { });
        // The socket and token source are disposed only after both loops have finished.
        _socket.Dispose();
        _cts.Dispose();
    }
}
