using HybridStore.API.gRPC;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using ProtoBuf.Grpc.Server;

namespace HybridStoreSv.gRPC
{
    /// <summary>
    /// The code-first gRPC service of the host (protobuf-net.Grpc): the gRPC contract is served by
    /// the instance that DI gives for it (the HybridStoreManager).
    /// </summary>
    public static class GrpcExtensions
    {
        public static IServiceCollection AddOurGrpc(this IServiceCollection services)
        {
            // Service faults reach the client as trailers.
            services.AddCodeFirstGrpc(options => options.Interceptors.Add<HsFaultInterceptor>());
            return services;
        }

        public static GrpcServiceEndpointConventionBuilder MapOurGrpc(this IEndpointRouteBuilder endpoints)
        {
            return endpoints.MapGrpcService<IHybridStore>();
        }

        /// <summary>
        /// Serves the .proto schema of the service as text with GET.
        /// </summary>
        public static RouteHandlerBuilder MapGetGrpcSchema<TService>(this IEndpointRouteBuilder endpoints, string pattern) where TService : class
        {
            return endpoints.MapGet(pattern, () => SchemaGenerator.GenerateSchema<TService>());
        }
    }
}
