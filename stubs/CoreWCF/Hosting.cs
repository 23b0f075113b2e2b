// Stand-in for CoreWCF (not served here): the hosting calls of the service host. It records the
// listeners, services and endpoints it is given, so the host's wiring runs, and serves no SOAP:
// no WCF client can reach these endpoints.
using System;
using System.Collections.Generic;
using System.Net;
using CoreWCF.Channels;
using CoreWCF.Description;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CoreWCF.Description
{
    /// <summary>
    /// A behaviour applied to every service.
    /// </summary>
    public interface IServiceBehavior
    {
    }

    /// <summary>
    /// Takes the metadata address from the request headers.
    /// </summary>
    public class UseRequestHeadersForMetadataAddressBehavior : IServiceBehavior
    {
    }

    public class ServiceMetadataBehavior : IServiceBehavior
    {
        public bool HttpsGetEnabled { get; set; }
    }

    public class ServiceDebugBehavior : IServiceBehavior
    {
        public bool HttpHelpPageEnabled { get; set; }
        public bool HttpsHelpPageEnabled { get; set; }
        public bool IncludeExceptionDetailInFaults { get; set; }
    }
}

namespace CoreWCF.Channels
{
    /// <summary>
    /// The addresses a transport was asked to listen on.
    /// </summary>
    public class ListenOptions
    {
        public List<Uri> Addresses { get; } = new List<Uri>();
    }

    public class NetTcpOptions : ListenOptions
    {
    }

    public class NetNamedPipeOptions : ListenOptions
    {
        public void Listen(string address) => Addresses.Add(new Uri(address));
    }
}

namespace CoreWCF.Configuration
{
    public class ServiceOptions
    {
        public ServiceDebugBehavior DebugBehavior { get; } = new ServiceDebugBehavior();
    }

    public interface IServiceBuilder
    {
        IServiceBuilder AddService<TService>(Action<ServiceOptions> configureOptions = null) where TService : class;

        IServiceBuilder AddServiceEndpoint<TService, TContract>(Binding binding, string address) where TService : class;
    }

    /// <summary>
    /// One endpoint: the contract a service offers at an address over a binding.
    /// </summary>
    public record ServiceEndpointRecord(Type Service, Type Contract, Binding Binding, Uri Address);

    /// <summary>
    /// Records the services and their endpoints.
    /// </summary>
    public class ServiceBuilder : IServiceBuilder
    {
        /// <summary>
        /// The behaviours are only kept in a list in this stub, whereas CoreWCF applies each
        /// service behaviour to the service descriptions when the host opens.
        /// </summary>
        public ServiceBuilder(IEnumerable<IServiceBehavior> behaviors)
        {
            Behaviors = new List<IServiceBehavior>(behaviors);
        }

        public List<IServiceBehavior> Behaviors { get; }
        public Dictionary<Type, ServiceOptions> Services { get; } = new Dictionary<Type, ServiceOptions>();
        public List<ServiceEndpointRecord> Endpoints { get; } = new List<ServiceEndpointRecord>();

        public IServiceBuilder AddService<TService>(Action<ServiceOptions> configureOptions = null) where TService : class
        {
            var options = new ServiceOptions();
            configureOptions?.Invoke(options);
            Services[typeof(TService)] = options;
            return this;
        }

        public IServiceBuilder AddServiceEndpoint<TService, TContract>(Binding binding, string address) where TService : class
        {
            if (!Services.ContainsKey(typeof(TService)))
                throw new InvalidOperationException($"The service {typeof(TService).FullName} must be added before its endpoints.");
            if (!typeof(TContract).IsAssignableFrom(typeof(TService)))
                throw new InvalidOperationException($"The service {typeof(TService).FullName} does not implement {typeof(TContract).FullName}.");
            var uri = new Uri(address);
            if (!string.Equals(uri.Scheme, binding.Scheme, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException($"The address {address} does not fit the binding's scheme {binding.Scheme}.");
            Endpoints.Add(new ServiceEndpointRecord(typeof(TService), typeof(TContract), binding, uri));
            return this;
        }
    }

    public static class ServiceModelExtensions
    {
        public static IServiceCollection AddServiceModelServices(this IServiceCollection services)
        {
            services.TryAddSingleton<ServiceBuilder>();
            return services;
        }

        public static IServiceCollection AddServiceModelMetadata(this IServiceCollection services)
        {
            services.TryAddSingleton<ServiceMetadataBehavior>();
            return services;
        }

        public static IWebHostBuilder UseNetTcp(this IWebHostBuilder builder, IPAddress address, int port)
        {
            return builder.ConfigureServices(s => s.Configure<NetTcpOptions>(o => o.Addresses.Add(new UriBuilder("net.tcp", address.ToString(), port).Uri)));
        }

        public static IWebHostBuilder UseNetNamedPipe(this IWebHostBuilder builder, Action<NetNamedPipeOptions> configure)
        {
            return builder.ConfigureServices(s => s.Configure(configure));
        }

        /// <summary>
        /// Runs the configuration of the services and endpoints at once and records them.
        /// </summary>
        public static IApplicationBuilder UseServiceModel(this IApplicationBuilder app, Action<IServiceBuilder> configureServices)
        {
            var builder = app.ApplicationServices.GetRequiredService<ServiceBuilder>();
            configureServices(builder);
            // Only net.tcp listener addresses are counted for the log line; named-pipe addresses
            // recorded through NetNamedPipeOptions are not included in it.
            var tcp = app.ApplicationServices.GetService<IOptions<NetTcpOptions>>()?.Value.Addresses.Count ?? 0;
            app.ApplicationServices.GetService<ILoggerFactory>()?.CreateLogger("CoreWCF").LogWarning(
                "CoreWCF stand-in: {Services} service(s), {Endpoints} endpoint(s) and {Listeners} net.tcp listener(s) recorded; no SOAP is served",
                builder.Services.Count, builder.Endpoints.Count, tcp);
            return app;
        }
    }
}
