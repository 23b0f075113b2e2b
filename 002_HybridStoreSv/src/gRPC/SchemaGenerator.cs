using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProtoBuf.Grpc.Configuration;
using ProtoBuf.Meta;
using ProtoBuf.WellKnownTypes;

namespace HybridStoreSv.gRPC
{
    /// <summary>
    /// Writes the .proto schema of a code-first gRPC service contract, with the service's
    /// operations and every message they use, as protobuf-net.Grpc binds them.
    /// </summary>
    public static class SchemaGenerator
    {
        public static string GenerateSchema<TService>() where TService : class
        {
            var binder = BinderConfiguration.Default.Binder;
            if (!binder.IsServiceContract(typeof(TService), out var serviceName))
                throw new ArgumentException($"{typeof(TService).FullName} is no gRPC service contract");

            // The bound name is "<package>.<service>".
            var dot = serviceName.LastIndexOf('.');
            var service = new Service { Name = serviceName.Substring(dot + 1) };
            foreach (var method in typeof(TService).GetMethods())
            {
                if (!binder.IsOperationContract(method, out var operationName))
                    continue;
                var request = method.GetParameters().Select(p => p.ParameterType).FirstOrDefault(t => t != typeof(ProtoBuf.Grpc.CallContext));
                var (input, clientStreaming) = Unwrap(request);
                var (output, serverStreaming) = Unwrap(method.ReturnType);
                service.Methods.Add(new ServiceMethod
                {
                    Name = operationName,
                    InputType = input,
                    OutputType = output,
                    ClientStreaming = clientStreaming,
                    ServerStreaming = serverStreaming
                });
            }

            var options = new SchemaGenerationOptions
            {
                Syntax = ProtoSyntax.Proto3,
                Package = dot < 0 ? null : serviceName.Substring(0, dot)
            };
            options.Services.Add(service);
            return RuntimeTypeModel.Default.GetSchema(options);
        }

        /// <summary>
        /// The message type of a request or result: a stream of messages for IAsyncEnumerable,
        /// the result of a Task, and the empty message where there is none.
        /// </summary>
        private static (Type message, bool streaming) Unwrap(Type? type)
        {
            if (type == null || type == typeof(void) || type == typeof(Task) || type == typeof(ValueTask))
                return (typeof(Empty), false);
            if (type.IsGenericType)
            {
                var definition = type.GetGenericTypeDefinition();
                if (definition == typeof(IAsyncEnumerable<>))
                    return (type.GetGenericArguments()[0], true);
                if (definition == typeof(Task<>) || definition == typeof(ValueTask<>))
                    return (type.GetGenericArguments()[0], false);
            }
            return (type, false);
        }
    }
}
