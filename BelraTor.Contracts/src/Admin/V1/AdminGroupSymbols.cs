/*
 * Defines the gRPC contract for three unary admin calls that share one service name. It also
 * supplies the Protobuf marshallers that turn each request and response message into bytes and
 * back. Each call is described once as a static Method object: the client class sends requests
 * through its CallInvoker using those objects, and BindService attaches a server implementation to
 * the same objects, so both sides use identical paths and marshallers. The server base class
 * rejects every call until a subclass overrides it. Static fields initialize in textual order, so
 * the service name and marshallers must stay declared above the Method fields that read them, or
 * those fields would capture null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using Google.Protobuf.Reflection;
using Grpc.Core;

namespace BelraTor.Contracts.Admin.V1;

/// <summary>
/// AdminGroupSymbols exposes per-group hidden_symbols admin RPCs:
/// ListHiddenSymbols, SetHiddenSymbols and CloneGroup.
/// </summary>
public static class AdminGroupSymbols
{
    /// <summary>
    /// The service name and each method name make up the call path, for example
    /// "/belrator.admin.v1.AdminGroupSymbols/CloneGroup". Client and server must agree on it
    /// exactly, so renaming either breaks calls between old and new builds.
    /// </summary>
    private static readonly string __ServiceName = "belrator.admin.v1.AdminGroupSymbols";

    /// <summary>
    /// Shared serializer behind every marshaller below; it writes one Protobuf message into the
    /// gRPC serialization context.
    /// </summary>
    private static void __Helper_SerializeMessage(IMessage message, SerializationContext context)
    {
        // Messages that implement IBufferMessage can be written straight into the context's buffer
        // writer, with no intermediate byte array.
        if (message is IBufferMessage)
        {
            // The encoded size is declared before any bytes are written; CalculateSize walks the
            // message to compute it.
            context.SetPayloadLength(message.CalculateSize());
            message.WriteTo(context.GetBufferWriter());
            // Marks the payload finished; the return keeps the fallback below from encoding the
            // message a second time.
            context.Complete();
            return;
        }
        // Fallback for other messages: encode into a fresh byte array and hand it over whole.
        context.Complete(message.ToByteArray());
    }

    /// <summary>
    /// The static field of a generic class is initialized once per closed type, so the reflection
    /// check runs once per message type rather than on every call.
    /// </summary>
    private static class __Helper_MessageCache<T>
    {
        public static readonly bool IsBufferMessage = typeof(IBufferMessage).IsAssignableFrom(typeof(T));
    }

    /// <summary>
    /// Parses one incoming payload with the parser of the requested message type.
    /// </summary>
    private static T __Helper_DeserializeMessage<T>(DeserializationContext context, MessageParser<T> parser)
        where T : IMessage<T>
    {
        if (__Helper_MessageCache<T>.IsBufferMessage)
        {
            // Reads directly from the received segments without first copying them into one array.
            return parser.ParseFrom(context.PayloadAsReadOnlySequence());
        }
        // Otherwise the payload is copied into a new contiguous array before parsing.
        return parser.ParseFrom(context.PayloadAsNewBuffer());
    }

    /// <summary>
    /// One marshaller per message type, each pairing the shared serializer with a parser bound to
    /// that type; for example, ListHiddenSymbols requests are parsed by
    /// ListHiddenSymbolsRequest.Parser.
    /// </summary>
    private static readonly Marshaller<ListHiddenSymbolsRequest> __Marshaller_belrator_admin_v1_ListHiddenSymbolsRequest =
        Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, ListHiddenSymbolsRequest.Parser));
    private static readonly Marshaller<HiddenSymbolsList> __Marshaller_belrator_admin_v1_HiddenSymbolsList =
        Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, HiddenSymbolsList.Parser));
    private static readonly Marshaller<SetHiddenSymbolsRequest> __Marshaller_belrator_admin_v1_SetHiddenSymbolsRequest =
        Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, SetHiddenSymbolsRequest.Parser));
    private static readonly Marshaller<HiddenSymbolsChange> __Marshaller_belrator_admin_v1_HiddenSymbolsChange =
        Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, HiddenSymbolsChange.Parser));
    private static readonly Marshaller<CloneGroupRequest> __Marshaller_belrator_admin_v1_CloneGroupRequest =
        Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, CloneGroupRequest.Parser));
    private static readonly Marshaller<CloneGroupResult> __Marshaller_belrator_admin_v1_CloneGroupResult =
        Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, CloneGroupResult.Parser));

    /// <summary>
    /// Joins call kind, service name, method name and both marshallers; the resulting path is
    /// "/belrator.admin.v1.AdminGroupSymbols/ListHiddenSymbols". Unary means exactly one request
    /// message and one response message.
    /// </summary>
    private static readonly Method<ListHiddenSymbolsRequest, HiddenSymbolsList> __Method_ListHiddenSymbols =
        new Method<ListHiddenSymbolsRequest, HiddenSymbolsList>(
            MethodType.Unary,
            __ServiceName,
            "ListHiddenSymbols",
            __Marshaller_belrator_admin_v1_ListHiddenSymbolsRequest,
            __Marshaller_belrator_admin_v1_HiddenSymbolsList);

    /// <summary>
    /// Same shape as above, with SetHiddenSymbolsRequest in and HiddenSymbolsChange out.
    /// </summary>
    private static readonly Method<SetHiddenSymbolsRequest, HiddenSymbolsChange> __Method_SetHiddenSymbols =
        new Method<SetHiddenSymbolsRequest, HiddenSymbolsChange>(
            MethodType.Unary,
            __ServiceName,
            "SetHiddenSymbols",
            __Marshaller_belrator_admin_v1_SetHiddenSymbolsRequest,
            __Marshaller_belrator_admin_v1_HiddenSymbolsChange);

    /// <summary>
    /// Same shape again, with CloneGroupRequest in and CloneGroupResult out.
    /// </summary>
    private static readonly Method<CloneGroupRequest, CloneGroupResult> __Method_CloneGroup =
        new Method<CloneGroupRequest, CloneGroupResult>(
            MethodType.Unary,
            __ServiceName,
            "CloneGroup",
            __Marshaller_belrator_admin_v1_CloneGroupRequest,
            __Marshaller_belrator_admin_v1_CloneGroupResult);

    /// <summary>Service descriptor for AdminGroupSymbols.</summary>
    public static ServiceDescriptor Descriptor => AdminReflection.Descriptor.Services[0];

    /// <summary>Server-side base class; unimplemented calls answer with StatusCode.Unimplemented.</summary>
    [BindServiceMethod(typeof(AdminGroupSymbols), "BindService")]
    public abstract class AdminGroupSymbolsBase
    {
        /// <summary>
        /// Default handler that fails the call with status Unimplemented and an empty detail
        /// string; a subclass overrides it to serve the call.
        /// </summary>
        public virtual Task<HiddenSymbolsList> ListHiddenSymbols(ListHiddenSymbolsRequest request, ServerCallContext context)
        {
            // The exception is thrown directly rather than returned as a faulted task, so it
            // leaves this method synchronously.
            throw new RpcException(new Status(StatusCode.Unimplemented, ""));
        }

        public virtual Task<HiddenSymbolsChange> SetHiddenSymbols(SetHiddenSymbolsRequest request, ServerCallContext context)
        {
            throw new RpcException(new Status(StatusCode.Unimplemented, ""));
        }

        public virtual Task<CloneGroupResult> CloneGroup(CloneGroupRequest request, ServerCallContext context)
        {
            throw new RpcException(new Status(StatusCode.Unimplemented, ""));
        }
    }

    /// <summary>Client for AdminGroupSymbols.</summary>
    public class AdminGroupSymbolsClient : ClientBase<AdminGroupSymbolsClient>
    {
        public AdminGroupSymbolsClient(ChannelBase channel) : base(channel)
        {
        }

        public AdminGroupSymbolsClient(CallInvoker callInvoker) : base(callInvoker)
        {
        }

        /// <summary>
        /// Protected and without a channel or invoker, so only a subclass can construct the client
        /// this way.
        /// </summary>
        protected AdminGroupSymbolsClient()
        {
        }

        protected AdminGroupSymbolsClient(ClientBaseConfiguration configuration) : base(configuration)
        {
        }

        /// <summary>
        /// Convenience overload that bundles headers, deadline and cancellation token into
        /// CallOptions and forwards to the overload below.
        /// </summary>
        public virtual HiddenSymbolsList ListHiddenSymbols(ListHiddenSymbolsRequest request, Metadata? headers = null, DateTime? deadline = null, CancellationToken cancellationToken = default)
        {
            return ListHiddenSymbols(request, new CallOptions(headers, deadline, cancellationToken));
        }

        public virtual HiddenSymbolsList ListHiddenSymbols(ListHiddenSymbolsRequest request, CallOptions options)
        {
            // Blocks the calling thread until the response arrives or the call fails, with
            // failures surfacing as RpcException; the null argument is the host.
            return CallInvoker.BlockingUnaryCall(__Method_ListHiddenSymbols, null, options, request);
        }

        public virtual AsyncUnaryCall<HiddenSymbolsList> ListHiddenSymbolsAsync(ListHiddenSymbolsRequest request, Metadata? headers = null, DateTime? deadline = null, CancellationToken cancellationToken = default)
        {
            return ListHiddenSymbolsAsync(request, new CallOptions(headers, deadline, cancellationToken));
        }

        public virtual AsyncUnaryCall<HiddenSymbolsList> ListHiddenSymbolsAsync(ListHiddenSymbolsRequest request, CallOptions options)
        {
            // Returns at once; awaiting the AsyncUnaryCall yields the response, and the call
            // object also exposes response headers and status.
            return CallInvoker.AsyncUnaryCall(__Method_ListHiddenSymbols, null, options, request);
        }

        public virtual HiddenSymbolsChange SetHiddenSymbols(SetHiddenSymbolsRequest request, Metadata? headers = null, DateTime? deadline = null, CancellationToken cancellationToken = default)
        {
            return SetHiddenSymbols(request, new CallOptions(headers, deadline, cancellationToken));
        }

        public virtual HiddenSymbolsChange SetHiddenSymbols(SetHiddenSymbolsRequest request, CallOptions options)
        {
            // Blocking form of SetHiddenSymbols, routed through the same CallInvoker as every
            // other call on this client.
            return CallInvoker.BlockingUnaryCall(__Method_SetHiddenSymbols, null, options, request);
        }

        public virtual AsyncUnaryCall<HiddenSymbolsChange> SetHiddenSymbolsAsync(SetHiddenSymbolsRequest request, Metadata? headers = null, DateTime? deadline = null, CancellationToken cancellationToken = default)
        {
            return SetHiddenSymbolsAsync(request, new CallOptions(headers, deadline, cancellationToken));
        }

        public virtual AsyncUnaryCall<HiddenSymbolsChange> SetHiddenSymbolsAsync(SetHiddenSymbolsRequest request, CallOptions options)
        {
            return CallInvoker.AsyncUnaryCall(__Method_SetHiddenSymbols, null, options, request);
        }

        public virtual CloneGroupResult CloneGroup(CloneGroupRequest request, Metadata? headers = null, DateTime? deadline = null, CancellationToken cancellationToken = default)
        {
            return CloneGroup(request, new CallOptions(headers, deadline, cancellationToken));
        }

        public virtual CloneGroupResult CloneGroup(CloneGroupRequest request, CallOptions options)
        {
            // Blocking form of CloneGroup; a deadline or cancellation set in options ends the wait
            // with an RpcException.
            return CallInvoker.BlockingUnaryCall(__Method_CloneGroup, null, options, request);
        }

        public virtual AsyncUnaryCall<CloneGroupResult> CloneGroupAsync(CloneGroupRequest request, Metadata? headers = null, DateTime? deadline = null, CancellationToken cancellationToken = default)
        {
            return CloneGroupAsync(request, new CallOptions(headers, deadline, cancellationToken));
        }

        public virtual AsyncUnaryCall<CloneGroupResult> CloneGroupAsync(CloneGroupRequest request, CallOptions options)
        {
            return CallInvoker.AsyncUnaryCall(__Method_CloneGroup, null, options, request);
        }

        /// <summary>
        /// ClientBase calls this when it derives a reconfigured copy, for example through WithHost.
        /// It must return this same client type built from the new configuration, which is why the
        /// protected configuration constructor exists.
        /// </summary>
        protected override AdminGroupSymbolsClient NewInstance(ClientBaseConfiguration configuration)
        {
            return new AdminGroupSymbolsClient(configuration);
        }
    }

    /// <summary>Creates a service definition for the given implementation.</summary>
    public static ServerServiceDefinition BindService(AdminGroupSymbolsBase serviceImpl)
    {
        // Maps each Method descriptor to the matching virtual method on the implementation.
        // Methods the subclass leaves alone stay bound and answer Unimplemented.
        return ServerServiceDefinition.CreateBuilder()
            .AddMethod(__Method_ListHiddenSymbols, serviceImpl.ListHiddenSymbols)
            .AddMethod(__Method_SetHiddenSymbols, serviceImpl.SetHiddenSymbols)
            .AddMethod(__Method_CloneGroup, serviceImpl.CloneGroup)
            .Build();
    }

    /// <summary>Registers the service methods with a binder; a null implementation registers no handlers.</summary>
    public static void BindService(ServiceBinderBase serviceBinder, AdminGroupSymbolsBase serviceImpl)
    {
        // With a null implementation the binder still receives every method descriptor, but with
        // null handlers. Otherwise each handler is a delegate over the virtual method, so
        // overrides are the ones invoked.
        serviceBinder.AddMethod(__Method_ListHiddenSymbols, serviceImpl == null ? null : new UnaryServerMethod<ListHiddenSymbolsRequest, HiddenSymbolsList>(serviceImpl.ListHiddenSymbols));
        serviceBinder.AddMethod(__Method_SetHiddenSymbols, serviceImpl == null ? null : new UnaryServerMethod<SetHiddenSymbolsRequest, HiddenSymbolsChange>(serviceImpl.SetHiddenSymbols));
        serviceBinder.AddMethod(__Method_CloneGroup, serviceImpl == null ? null : new UnaryServerMethod<CloneGroupRequest, CloneGroupResult>(serviceImpl.CloneGroup));
    }
}
