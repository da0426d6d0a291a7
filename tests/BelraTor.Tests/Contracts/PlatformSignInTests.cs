/*
 * Checks PlatformSignIn. Code computes a time-based one-time code from a base32 secret and a time,
 * and WithCodeAsync logs in through a PlatformAuth client. The client runs on a CallInvoker stub
 * that answers only the Login method, so each test sees the exact request sent and controls the
 * response.
 */
using BelraTor.Contracts;
using BelraTor.Contracts.Platform.V1;
using Grpc.Core;

namespace BelraTor.Tests.Contracts;

public class PlatformSignInTests
{
    /// <summary>
    /// Code returns six digits, the low six of the eight in the expected value.
    /// </summary>
    [Fact]
    public void CodeIsTheRfc6238Value()
    {
        // RFC 6238 appendix B, SHA-1 secret "12345678901234567890": 94287082 at T = 59 s.
        Assert.Equal("287082", PlatformSignIn.Code("GEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQ", DateTimeOffset.FromUnixTimeSeconds(59)));
    }

    [Fact]
    public async Task WithCodeAsyncSignsInThroughTheAuthClient()
    {
        // Captures what the stub received, so the assertion can compare the whole request.
        PlatformLoginRequest? sent = null;
        var auth = new PlatformAuth.PlatformAuthClient(new Invoker(request => {
            sent = request;
            return new PlatformLoginResponse { Token = "session-1" };
        }));

        // Spaces in the typed code are removed before it is sent.
        var response = await PlatformSignIn.WithCodeAsync(auth, 42, "secret", " 287 082 ");

        Assert.Equal("session-1", response.Token);
        // Login, password and the cleaned code all travel in one request.
        Assert.Equal(new PlatformLoginRequest { Login = 42, Password = "secret", TotpCode = "287082" }, sent);
    }

    [Fact]
    public async Task WithCodeAsyncRefusesAnOperatorWithoutAnAuthenticator()
    {
        // A response that carries an authenticator setup instead of a token makes WithCodeAsync
        // throw.
        var auth = new PlatformAuth.PlatformAuthClient(new Invoker(_ =>
            new PlatformLoginResponse { TotpSetup = new PlatformTotpSetup { Secret = "GEZDGNBV" } }));

        await Assert.ThrowsAsync<InvalidOperationException>(() => PlatformSignIn.WithCodeAsync(auth, 42, "secret", "000000"));
    }

    // Answers Login in place of a server.
    sealed class Invoker(Func<PlatformLoginRequest, PlatformLoginResponse> login) : CallInvoker
    {
        /// <summary>
        /// Only unary async calls are answered. The method name is asserted, the request goes to
        /// the stub function, and the reply is wrapped in a finished call with empty headers,
        /// success status and no trailers.
        /// </summary>
        public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options, TRequest request)
        {
            Assert.Equal("/belrator.platform.v1.PlatformAuth/Login", method.FullName);
            // The casts through object let the generic method hand over the concrete Login types.
            var response = (TResponse)(object)login((PlatformLoginRequest)(object)request!);
            return new AsyncUnaryCall<TResponse>(Task.FromResult(response), Task.FromResult(new Metadata()),
                () => Status.DefaultSuccess, () => [], () => { });
        }

        /// <summary>
        /// The other kinds of call throw, so a client that reaches them fails the test.
        /// </summary>
        public override TResponse BlockingUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options, TRequest request) => throw new NotSupportedException();
        public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options, TRequest request) => throw new NotSupportedException();
        public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options) => throw new NotSupportedException();
        public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options) => throw new NotSupportedException();
    }
}
