/*
 * Catches the typed fault a service method throws and rethrows it as an RpcException, so a client
 * of the code-first gRPC endpoint receives the fault's details rather than a bare failure. The
 * unary, client-streaming and server-streaming handlers wrap their continuation in the same way;
 * any other exception passes through unchanged.
 */
using System.Text;
using System.Threading.Tasks;
using CoreWCF;
using Grpc.Core;
using Grpc.Core.Interceptors;
using HybridStore.API;

namespace HybridStoreSv.gRPC
{
    /// <summary>
    /// Hands a service fault to the gRPC client as the trailers its clients read: HsErrorCode and
    /// HsOperation (the enum names) and HsErrorMessage-bin (the message as UTF-8).
    /// </summary>
    public class HsFaultInterceptor : Interceptor
    {
        private static RpcException ToRpcException(FaultException<HybridStoreFault> fault)
        {
            var detail = fault.Detail;
            // When the fault has no ErrorMessage of its own, the exception's message is used
            // instead.
            var message = detail.ErrorMessage ?? fault.Message;
            // A metadata key ending in "-bin" carries raw bytes, which lets the message hold text
            // that ASCII metadata values cannot.
            var trailers = new Metadata
            {
                { "HsErrorCode", detail.ErrorCode.ToString() },
                { "HsOperation", detail.Operation.ToString() },
                { "HsErrorMessage-bin", Encoding.UTF8.GetBytes(message) }
            };
            // The status detail holds only the error code name; the full message is set as the
            // exception's own message and sent in the trailer.
            return new RpcException(new Status(StatusCode.Internal, detail.ErrorCode.ToString()), trailers, message);
        }

        public override async Task<TResponse> UnaryServerHandler<TRequest, TResponse>(TRequest request, ServerCallContext context, UnaryServerMethod<TRequest, TResponse> continuation)
        {
            try
            {
                // Awaiting inside the try makes a fault raised after the first await land in this
                // catch as well.
                return await continuation(request, context);
            }
            catch (FaultException<HybridStoreFault> fault)
            {
                throw ToRpcException(fault);
            }
        }

        public override async Task<TResponse> ClientStreamingServerHandler<TRequest, TResponse>(IAsyncStreamReader<TRequest> requestStream, ServerCallContext context, ClientStreamingServerMethod<TRequest, TResponse> continuation)
        {
            try
            {
                return await continuation(requestStream, context);
            }
            catch (FaultException<HybridStoreFault> fault)
            {
                throw ToRpcException(fault);
            }
        }

        public override async Task ServerStreamingServerHandler<TRequest, TResponse>(TRequest request, IServerStreamWriter<TResponse> responseStream, ServerCallContext context, ServerStreamingServerMethod<TRequest, TResponse> continuation)
        {
            try
            {
                await continuation(request, responseStream, context);
            }
            catch (FaultException<HybridStoreFault> fault)
            {
                throw ToRpcException(fault);
            }
        }
    }
}
