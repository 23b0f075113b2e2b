/*
 * Chooses from the command line whether the process runs a CONFIG or checkConfig command, installs
 * or uninstalls the service, prints help, or hosts the server. Hosting builds a WebApplication
 * from layered appsettings files and shares one HybridStoreManager among several contracts. It
 * then opens Kestrel listeners for http and https addresses, CoreWCF listeners for net.tcp and
 * net.pipe addresses, and gRPC. CONFIG builds the same configuration into a host that is never
 * started, to reach the writable settings and the tenant databases. Its commands consume switches
 * from one CmdArguments and then call CheckArguments, which rejects any switch left unread.
 */
using CoreWCF.Configuration;
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using System.Net;
using HybridStore.Server;
using System.ServiceProcess;
using Serilog;
using Serilog.Events;
using Microsoft.Extensions.Hosting;
using HybridStore.API;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using CoreWCF.Description;
using System.IO;
using Microsoft.AspNetCore.Http.Features;
using StatusCodes = Microsoft.AspNetCore.Http.StatusCodes;
using HybridStore.API.Config;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Configuration.CommandLine;
using HybridStore.API.Settings;
using System.Security.Cryptography.X509Certificates;
using Serilog.Configuration;
using Serilog.Settings.Configuration;
using System.Data.Common;
using Pam.DB;
using HybridStore.API.HsLocation;
using HybridStore.API.HsLocation.S3;
using HybridStore.Server.DB;
using Microsoft.Extensions.Hosting.WindowsServices;
using HybridStoreSv.gRPC;
using CoreWCF.Channels;
using HsLocation = HybridStore.API.HsLocation;
using Microsoft.AspNetCore.Hosting;
using HybridStoreEndpoint = HybridStore.API.Settings.HybridStoreEndpoint;
using HybridStoreInstance = HybridStore.API.Settings.HybridStoreInstance;
using HybridStoreUser = HybridStore.API.Settings.HybridStoreUser;

namespace HybridStoreSv
{
    /// <summary>
    /// Holds only static members. Its one piece of state, serviceNameExtension, is set before Main
    /// runs and is read when a CONFIG command restarts the service.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Suffix taken from a "/name=" argument, or null when there is none. RunInCommandlineAll
        /// passes it to HsServiceInstaller.GetServiceName to find the service to restart.
        /// </summary>
        static string serviceNameExtension;

        /// <summary>
        /// A static initializer that allows to access the service name at startup.
        /// This is needed to distinguish between multiple instances on the same machine.
        /// All registered services have the same internal service name, but an extension
        /// added by the user with the /name=&lt;your-dervice-name&gt; command.
        /// Note, extensions must be added unique over all instances (also on other machines)
        /// and keep the overall service name shorter than 255 characters.
        /// </summary>
        static Program()
        {
            // The static constructor runs before Main, so the suffix is known in every mode.
            // Environment.GetCommandLineArgs also returns the executable path at index 0, which
            // the prefix test simply does not match.
            var args = Environment.GetCommandLineArgs();
            serviceNameExtension = ServiceNameExtension(args);
        }
        private static string ServiceNameExtension(string[] args)
        {
            // This is needed because accessing the service settings via instance variable
            // does not work from inside this program (only in callbacks in the service).
            // We we simply access the static args variables of the environment.
            // On Linux, the /name=XYZ Parameter cannot be used, but /name XYZ (2 items).
            var arg = args.FirstOrDefault(s => s.StartsWith("/name=", StringComparison.OrdinalIgnoreCase));
            // The first match wins, and the prefix test ignores case, so "/NAME=Site2" yields
            // "Site2". A bare "/name=" passes this check and yields an empty string, while no
            // match at all yields null.
            if (!string.IsNullOrEmpty(arg))
            {
                // 6 is the length of "/name=", so everything after the equals sign is kept.
                return arg.Substring(6, arg.Length - 6);
            }
            return null;
        }

        private static void Main()
        {
            // A bootstrap logger that writes to the console only, so a failure before the host's
            // own Serilog setup, and the Fatal entry in the catch block, are still visible.
            // Microsoft.AspNetCore sources are limited to warnings and above.
            Log.Logger = new LoggerConfiguration()
                   .MinimumLevel.Override("Microsoft.AspNetCore", LogEventLevel.Warning)
                   .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}", theme: Serilog.Sinks.SystemConsole.Themes.AnsiConsoleTheme.Code)
                   .CreateLogger();

            try
            {
                // detect if debugging
                var args = Environment.GetCommandLineArgs();
                // DEBUG anywhere in the arguments wins over every other switch, and the comparison
                // ignores case. For example, "DEBUG /install" hosts the server and installs
                // nothing.
                if (!args.Contains("DEBUG", StringComparer.InvariantCultureIgnoreCase))
                {
                    // configure if requested
                    if (args.Contains("CONFIG", StringComparer.InvariantCultureIgnoreCase) ||
                        args.Contains("/checkConfig", StringComparer.InvariantCultureIgnoreCase) ||
                        args.Contains("-checkConfig", StringComparer.InvariantCultureIgnoreCase))
                    {
                        // RunInCommandline returns 0 on success and 1 on error. The value becomes
                        // the process exit code, so calling scripts can test it.
                        var result = RunInCommandline(args, true);
                        Environment.Exit(result);
                    }
                    else if (args.Contains("/install", StringComparer.InvariantCultureIgnoreCase) ||
                             args.Contains("-install", StringComparer.InvariantCultureIgnoreCase))
                    {
                        // ServiceInstall ends the process itself, with exit code 0 on success or 1
                        // on failure.
                        ServiceInstall(true, args);
                    }
                    else if (args.Contains("/uninstall", StringComparer.InvariantCultureIgnoreCase) ||
                             args.Contains("-uninstall", StringComparer.InvariantCultureIgnoreCase))
                    {
                        ServiceInstall(false, args);
                    }
                    else if (args.Contains("?") || args.Contains("/?"))
                    {
                        using (var _ = Win32Console.TryAttachParentConsole())
                        {
                            PrintWithOptionalPaging(args, HsServiceInstaller.GetHelpText(false));
                        }
                    }
                    else
                    {
                        // With no known switch the server is hosted. UseWindowsService only
                        // changes the host lifetime when the process runs under the service
                        // manager, so the same path also works as a console host.
                        RunService(args);
                    }
                }
                else
                {
                    RunService(args);
                }
            }
            catch (Exception ex)
            {
                // Any exception that escapes a mode, such as an invalid connection address while
                // hosting, is logged as fatal, flushed, and turned into exit code 1.
                Log.Fatal(ex, "Host terminated unexpectedly");
                Log.CloseAndFlush();
                Environment.Exit(1);
            }
            finally
            {
                Log.CloseAndFlush();
            }
        }

        /// <summary>
        /// Later sources override earlier ones: appsettings.json, then
        /// appsettings.&lt;ASPNETCORE_ENVIRONMENT, default Production&gt;.json, then
        /// appsettings.&lt;machine name&gt;.json, then environment variables, then the command
        /// line. On a machine named SRV1, a key in appsettings.SRV1.json beats the same key in
        /// appsettings.json. configOptional affects only the base file; the other two files are
        /// always optional.
        /// </summary>
        internal static void BuildConfiguration(IConfigurationBuilder builder, string[] args, bool configOptional = false)
        {
            builder
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: configOptional, reloadOnChange: true)
                // starting aspnetcore from 5.0 the environment must be added first (to ensure that appsettings-named will overwrite environment-settings)
                .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Production"}.json", optional: true, reloadOnChange: true)
                .AddJsonFile($"appsettings.{Environment.MachineName}.json", optional: true, reloadOnChange: true)
                .AddEnvironmentVariables()
                .AddCommandLine(args);
        }
        /// <summary>
        /// Registers a transient factory for IWritableOptions&lt;HybridStoreSettings&gt;, so each
        /// resolve gets a new WritableOptions over the "HybridStore" section. Both RunService and
        /// RunInCommandline call it, and the CONFIG commands change appsettings through its Update
        /// method.
        /// </summary>
        private static void AddWritableOptions(WebApplicationBuilder builder)
        {
            // Writer
            builder.Services.AddTransient<IWritableOptions<HybridStoreSettings>>(provider =>
            {
                var environment = provider.GetRequiredService<IHostEnvironment>();
                var options = provider.GetRequiredService<IOptionsMonitor<HybridStoreSettings>>();
                var section = builder.Configuration.GetSection("HybridStore"); // must me the value of by SettingsName
                var configRoot = provider.GetService<IConfigurationRoot>();
                // The files are the ones BuildConfiguration reads, listed from highest precedence
                // to lowest: the machine-specific file first, then the environment file, then
                // appsettings.json.
                var file = new[] { $"appsettings.{Environment.MachineName}.json", $"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Production"}.json", "appsettings.json" };
                return new WritableOptions<HybridStoreSettings>(environment, options, configRoot, section.Key, file);
            });
        }
        /// <summary>
        /// Runs as service (default)
        /// </summary>

        private static void RunService(string[] args)
        {
            // No arguments are passed to CreateBuilder. BuildConfiguration adds them afterwards,
            // so the command line sits on top of every appsettings file and environment variable.
            var builder = WebApplication.CreateBuilder();

            // allow command line to override appsettings.json in the current directory
            BuildConfiguration(builder.Configuration, args, false);

            // When standard output is TextWriter.Null, the console sink is left out; the sinks
            // defined in configuration still apply.
            var logToConsole = System.Console.Out != TextWriter.Null;
            builder.Host.UseSerilog((hostingContext, loggerConfiguration) =>
            {
                // Sinks, levels and enrichers come from the host configuration, and each event
                // also carries the log context and the thread name. writeToProviders: false keeps
                // events out of other Microsoft.Extensions.Logging providers.
                loggerConfiguration.ReadFrom.Configuration(hostingContext.Configuration)
                 .Enrich.FromLogContext()
                 .Enrich.WithThreadName()
                 ;
                if (logToConsole)
                {
                    loggerConfiguration.WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {SourceContext} {Message:lj}{NewLine}{Exception}", theme: Serilog.Sinks.SystemConsole.Themes.ConsoleTheme.None);
                }
            }, writeToProviders: false);

            // Binds the "HybridStore" section. AddWritableOptions uses the same section key, so
            // reading and writing address the same settings.
            builder.Services.Configure<HybridStoreSettings>(builder.Configuration.GetSection("HybridStore"));

            builder.Host.UseWindowsService();
            // Only one HybridStoreManager is created. The factories below hand out that same
            // instance for IHybridStore, IHybridStoreConfig and the gRPC IHybridStore, instead of
            // building a new object per contract.
            builder.Services.AddSingleton<HybridStoreManager>();
            builder.Services.AddSingleton<IHybridStore>(s => s.GetRequiredService<HybridStoreManager>());

            builder.Services.AddSingleton<IHybridStoreConfig>(s => s.GetRequiredService<HybridStoreManager>());
            builder.Services.AddSingleton<HybridStore.API.gRPC.IHybridStore>(s => s.GetRequiredService<HybridStoreManager>());

            // PostConfigure runs after binding, so these defaults apply only when the files leave
            // the values empty. Without configured connections, GetDefaultEndpoints builds them
            // from the value CmdArguments reports for /name, or from an empty name when it is
            // absent.
            builder.Services.PostConfigure<HybridStoreSettings>(options =>
            {
                if (options.Connections == null || options.Connections.Count == 0)
                {
                    // add the default connections, if none are configured
                    var cmds = new CmdArguments(args);
                    var name = cmds.GetArgumentStr("/name", string.Empty);
                    options.Connections = HybridStoreEndpoint.GetDefaultEndpoints(name);
                }

                if (options.HybridStoreTenants == null)
                {
                    // expect Tenants and Connections from settings object or as defined above
                    options.HybridStoreTenants = new List<HybridStoreInstance>();
                }
            });
            // setup the writeable options settings
            AddWritableOptions(builder);

            // work with bound settings
            var provider = builder.Services.BuildServiceProvider();
            // A provider built from the services registered so far reads the bound settings before
            // the host exists, because the listener setup below depends on the configured
            // connections. It is a separate provider from the one inside the built app.
            var settings = provider.GetRequiredService<IOptions<HybridStoreSettings>>()?.Value;
            if (settings == null)
            {
                throw new ArgumentException("No configuration found!");
            }

            // allow CoreWCF endpoints
            var baseUrls = settings.Connections.Where(c => !string.IsNullOrEmpty(c.AddressExpanded)).Select(c => new Uri(new Uri(c.AddressExpanded).GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped))).Distinct().ToList();


            // Grpc is using only HTTP/2
            builder.WebHost.UseKestrel(options =>
            {
                foreach (var baseUrl in baseUrls)
                {
                    if (baseUrl.Scheme.Equals("http", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Plain http serves HTTP/1.1 and HTTP/2 on the same port.
                        options.ListenAnyIP(baseUrl.Port, c =>
                        {
                            c.Protocols = HttpProtocols.Http1AndHttp2;
                        });
                    }
                    else if (baseUrl.Scheme.Equals("https", StringComparison.InvariantCultureIgnoreCase))
                    {
                        options.ListenAnyIP(baseUrl.Port, listenOptions =>
                        {
                            // The certificate comes from the LocalMachine My store, matched by the
                            // subject settings.Certificate or, when that is null, by the machine
                            // name. The third argument lets certificates that fail validation be
                            // used. HTTP/3 is offered only here because it requires TLS.
                            listenOptions.UseHttps(StoreName.My, settings.Certificate ?? Environment.MachineName, true, StoreLocation.LocalMachine);
                            listenOptions.Protocols = HttpProtocols.Http1AndHttp2AndHttp3;
                        }); // REST and Grpc
                    }
                }
                // https://stackoverflow.com/questions/43561813/http-2-flow-control-with-grpc-core
                // https://learn.microsoft.com/en-us/aspnet/core/grpc/configuration
                options.Limits.Http2.InitialConnectionWindowSize = 2097152; // default is 128kb
                options.Limits.Http2.InitialStreamWindowSize = 26214400; // default is 96kb

                // to circumvent: Request Failed. Microsoft.AspNetCore.Server.Kestrel[13]  -> Unhandled exception while processing 120050
                options.Limits.MaxRequestBodySize = null;
            });

            // WCF
            foreach (var baseUrl in baseUrls)
            {
                // net.tcp entries become CoreWCF TCP listeners on all local addresses at the
                // entry's port.
                if (baseUrl.Scheme.Equals("net.tcp", StringComparison.InvariantCultureIgnoreCase))
                {
                    builder.WebHost.UseNetTcp(IPAddress.Any, baseUrl.Port);
                }
            }

            // Named pipe listeners are registered only on Windows. On other systems these
            // addresses are skipped here and again when endpoints are added.
            if (baseUrls.Any(x => x.Scheme.Equals("net.pipe", StringComparison.InvariantCultureIgnoreCase)))
            {
                // https://github-wiki-see.page/m/CoreWCF/CoreWCF/wiki/Develop_a_CoreWCF_service

                if (Utils.IsWindows)
                {
                    builder.WebHost.UseNetNamedPipe(options =>
                    {
                        // The pipe listener uses the expanded address of each connection whose
                        // configured address starts with net.pipe.
                        foreach (var conSettings in settings.GetConnections())
                        {
                            if (conSettings.Address?.StartsWith("net.pipe", StringComparison.InvariantCultureIgnoreCase) == true &&
                                Utils.IsWindows)
                            {
                                options.Listen(conSettings.AddressExpanded);
                            }
                        }
                    });
                }
                else
                {
                    Log.Warning("Named Pipes are only supported on Windows (ignoring url)!");
                }
            }

            // Both registrations must come before Build. UseServiceModel needs the service model
            // services, and the ServiceMetadataBehavior fetched there is registered by
            // AddServiceModelMetadata.
            builder.Services.AddServiceModelServices();
            builder.Services.AddServiceModelMetadata();


            // https://github.com/CoreWCF/CoreWCF/issues/422
            // https://github-wiki-see.page/m/CoreWCF/CoreWCF/wiki/Hosting_CoreWCF_in_IIS

            // sets metadata address using https or http as appropriate.
            builder.Services.AddSingleton<IServiceBehavior, UseRequestHeadersForMetadataAddressBehavior>();



            // Without this setting, Kestrel throws when code reads or writes the request or the
            // response synchronously.
            builder.Services.Configure<KestrelServerOptions>(options =>
            {
                // This allows our HybridStore implementation in HybridStoreManager to switch off Kestrel-IO 
                // when we're in an AsyncOperationContext.Current.IsCompletedSynchronously and inst reading Input 
                // except for reading the request body as a stream.
                options.AllowSynchronousIO = true;
            });

            // gRPC services are added before Build and mapped after it by MapOurGrpc.
            builder.Services.AddOurGrpc(); // gRPC

            var app = builder.Build();

            app.MapOurGrpc();

            // "/generateProto" prints the schema of the gRPC IHybridStore contract to the console,
            // or writes it to the file named by the next argument; "/generateProto hs.proto"
            // writes hs.proto. Whatever argument follows the switch is taken as the file name.
            var generateProto = Array.FindIndex(args ?? Array.Empty<string>(), x => x.Equals("/generateProto", StringComparison.InvariantCultureIgnoreCase));
            if (generateProto >= 0)
            {
                var fileName = args?.Length > generateProto + 1 ? args[generateProto + 1] : null;
                var schema = SchemaGenerator.GenerateSchema<HybridStore.API.gRPC.IHybridStore>();
                if (string.IsNullOrEmpty(fileName))
                {
                    Console.WriteLine(schema);
                }
                else
                {
                    File.WriteAllText(fileName, schema);
                }

                // Returning here skips the CoreWCF setup and app.Run, so no port is opened.
                return;
            }

            // NetTcpBinding
            app.UseServiceModel(serviceBuilder =>
            {
                serviceBuilder.AddService<HybridStoreManager>(o =>
                {
                    o.DebugBehavior.HttpHelpPageEnabled = true;
                    o.DebugBehavior.HttpsHelpPageEnabled = true;
                    o.DebugBehavior.IncludeExceptionDetailInFaults = true;
                });

                // Resolving from app.Services yields the singleton that the DI contracts above
                // share. Close therefore runs on the same object that serves requests once the
                // host begins stopping.
                var manager = app.Services.GetRequiredService<HybridStoreManager>();
                // The tenants' jobs run on foreground threads: they are stopped with the host.
                app.Lifetime.ApplicationStopping.Register(manager.Close);
                foreach (var conSettings in settings.GetConnections())
                {
                    // Each configured connection becomes a WCF endpoint on the one
                    // HybridStoreManager service. The printed address shows what was actually
                    // bound. Named pipes are ignored off Windows (warned above).
                    if (!Utils.IsWindows && conSettings.AddressExpanded.StartsWith("net.pipe", StringComparison.InvariantCultureIgnoreCase))
                        continue;
                    var epAddress = manager.AddEndpoint(serviceBuilder, null, conSettings);
                    Console.WriteLine("Added Endpoint: {0}", epAddress);
                }

                // Metadata is also published through HTTPS GET requests.
                var serviceMetadataBehavior = app.Services.GetRequiredService<ServiceMetadataBehavior>();
                serviceMetadataBehavior.HttpsGetEnabled = true;
            });


            // Registers a route at /gRPC for the schema of the gRPC IHybridStore contract, which
            // is the same contract /generateProto uses.
            app.MapGetGrpcSchema<HybridStore.API.gRPC.IHybridStore>("/gRPC");

            // Blocks until the host shuts down, for example on a stop from the service manager or
            // Ctrl+C in a console.
            app.Run();
        }

        /// <summary>
        /// Install or uninstall the service.
        /// </summary>
        /// <param name="install">Install if true, uninstall if false</param>
        /// <param name="args">All arguments given.</param>
        private static void ServiceInstall(bool install, string[] args)
        {

            // Output goes to the console of the calling shell when one can be attached. The
            // arguments without the executable path are kept only for the error text.
            using (var _ = Win32Console.TryAttachParentConsole())
            {
                var details = new List<string>(args.Skip(1));
                try
                {
                    // Install or Uninstall receives all arguments through CmdArguments. Any
                    // exception is printed together with those arguments and gives exit code 1;
                    // success gives 0.
                    var installer = new HsServiceInstaller();

                    var cmds = new CmdArguments(args);
                    if (install)
                    {
                        installer.Install(
                            cmds);
                    }
                    else
                    {
                        installer.Uninstall(cmds);
                    }

                    Environment.Exit(0);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"\r\nError {(install? "installing" : "removing")} the service:\r\nArguments: {string.Join(" ", details)}\r\nError:{e}");
                    Environment.Exit(1);
                }
            }
        }


        /// <summary>
        /// The console sink shows warnings and above, or every level when /verbose is given. Sinks
        /// from appsettings keep their own levels, and the console output is added on top of them.
        /// </summary>
        private static void ConfigureSerilogForCommandline(CmdArguments cmd, WebApplicationBuilder builder)
        {
            var logFilter = LogEventLevel.Warning;
            if (cmd.HasArgument("/verbose"))
            {
                logFilter = LogEventLevel.Verbose;
            }

            // this allows also access the settings, expecially in CONFIG mode, if no services where created
            builder.Host.UseSerilog((hostingContext, loggerConfiguration) =>
            {
                loggerConfiguration.ReadFrom.Configuration(hostingContext.Configuration)
                 .Enrich.FromLogContext()
                 .Enrich.WithThreadName()
                 .WriteTo.Console(logFilter, outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {SourceContext} {Message:lj}{NewLine}{Exception}", theme: Serilog.Sinks.SystemConsole.Themes.AnsiConsoleTheme.Code);
            }, writeToProviders: false);
        }
        /// <summary>
        /// Builds a host that is never run. appsettings.json is optional here, so CONFIG commands
        /// also work without it, and the built services give access to the bound and writable
        /// settings. The result is the exit code Main passes on.
        /// </summary>
        private static int RunInCommandline(string[] args, bool configure)
        {
            var builder = WebApplication.CreateBuilder();

            BuildConfiguration(builder.Configuration, args, true);
            var cmd = new CmdArguments(args);
            ConfigureSerilogForCommandline(cmd, builder);
            // setup the writeable options settings
            AddWritableOptions(builder);
            builder.Services.Configure<HybridStoreSettings>(builder.Configuration.GetSection("HybridStore"));

            var app = builder.Build();
            using (var _ = Win32Console.TryAttachParentConsole())
            {
                try
                {
                    // Index 0 is the executable path; the command word is the first CONFIG or
                    // checkConfig argument after it. A substring match accepts both "/checkConfig"
                    // and "-checkConfig".
                    var command = Array.FindIndex(cmd.Arguments, 1, a => a.Equals("CONFIG", StringComparison.InvariantCultureIgnoreCase) || a.Contains("checkConfig", StringComparison.InvariantCultureIgnoreCase));
                    // checkConfig is handled entirely by HybridStoreService.CheckConfig, with
                    // /forceMigration passed on as a flag. It returns 0 whenever CheckConfig does
                    // not throw.
                    if (cmd.Arguments[command].Contains("checkConfig", StringComparison.InvariantCultureIgnoreCase))
                    {
                        var migrate = cmd.HasArgument("/forceMigration");
                        HybridStoreService.CheckConfig(app, null, migrate);
                        return 0;
                    }
                    cmd.MarkUsed(command); // skip CONFIG argument (needed for comparison that now_count == overall_count
                    // PAUSE waits for a key before any command runs.
                    if (cmd.HasArgument("PAUSE"))
                    {
                        Console.WriteLine("Press any key to continue!");
                        Console.ReadKey(true);
                    }

                    // do work in other method to dispose scopes etc.
                    return RunInCommandlineAll(cmd, configure, app);
                }
                catch (ArgumentException err)
                {
                    // Argument errors, including the unknown-parameter check, print the message
                    // and, for CONFIG, a pointer to the help. Any other exception prints only its
                    // message. Both cases give exit code 1.
                    Console.Error.WriteLine();
                    Console.Error.WriteLine(err.Message);
                    if (configure)
                    {
                        Console.WriteLine("\r\nFor help use:\r\nHybridStoreSv.exe CONFIG /?");
                    }
                    return 1;
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine();
                    Console.Error.WriteLine(e.Message);
                    return 1;
                }
            }
        }

        /// <summary>
        /// Writes one script kind for one database type into the current directory, named
        /// "&lt;dbType&gt;_&lt;scriptType&gt;.sql", for example "SQLSERVER_Tab_Create.sql". Scripts
        /// are joined by a GO batch separator for SQLSERVER and by a "/" line for other types.
        /// </summary>
        private static void SaveScript(DatabaseType dbType, HsDatabase.ScriptTypes scriptType, HsDatabase hs)
        {
            var fileName = $"{dbType}_{scriptType}.sql";
            var separator = dbType == DatabaseType.SQLSERVER ? "\r\nGO\r\n" : "\r\n/\r\n";
            var data = hs.GetScripts(scriptType);
            // join selected scripts with newline and save in current directory as file
            var content = string.Join(separator, data);
            File.WriteAllText(fileName, content);
            // The count is newlines plus one. "A\nB" and "C" joined by "\r\nGO\r\n" contain three
            // newlines, so 4 lines are reported. The file name is padded to 25 characters and the
            // count to 3.
            Console.WriteLine($"{fileName,-25} {content.Count(x => x == '\n') + 1,3} lines written");
        }

        /// <summary>
        /// Runs one CONFIG command and returns its exit code, plus whether settings or a database
        /// changed; that flag decides a /restart. The first matching switch wins, in the order
        /// below, so /Scripts combined with /ListAll only writes scripts.
        /// </summary>
        private static (int returnCode, bool configChanged) RunConfig(CmdArguments cmd, IHost host)
        {
            // Two arguments are just the executable path and CONFIG, so nothing was asked; the
            // help is shown and code 1 returned.
            if (cmd.Arguments.Length <= 2 || cmd.HasArgument("/?") || cmd.HasArgument("?"))
            {
                PrintHelpConfig(cmd);
                return (1, false);
            }

            using (var scope = host.Services.CreateScope())
            {
                // The writable settings are resolved in a scope that lives for the whole command.
                // /Scripts, /AddConnection and /ResetConnectionSettings are checked before Value
                // is read and before any tenant is chosen.
                var writeableSection = scope.ServiceProvider.GetRequiredService<IWritableOptions<HybridStoreSettings>>();


                // only allow to generate scripts without config overhead
                if (cmd.HasArgument("/Scripts"))
                {
                    return (ExecuteScripts(cmd), false);
                }

                if (cmd.HasArgument("/AddConnection"))
                {
                    return ExecuteAddConnectionSettings(cmd, writeableSection, host);
                }
                if (cmd.HasArgument("/ResetConnectionSettings"))
                {
                    return ExecuteResetConnectionSettings(cmd, writeableSection, host);
                }

                // any operation requires settings
                var section = writeableSection.Value;

                if (cmd.HasArgument("/ListAll") || cmd.HasArgument("/ListA"))
                {
                    return (ExecuteListAll(cmd, section), false);
                }

                if (cmd.HasArgument("/ListTenants") || cmd.HasArgument("/ListT"))
                {
                    return (ExecuteListTenants(cmd, section), false);
                }

                if (cmd.HasArgument("/ListConnections") || cmd.HasArgument("/ListC"))
                {
                    return (ExecuteListConnections(cmd, section), false);
                }

                // CreateTenant either returns 0 or throws, so a returned result always reports a
                // change.
                if (cmd.HasArgument("/CreateTenant"))
                {
                    return (CreateTenant(cmd, writeableSection, host), true);
                }

                // config requires tenant name or id
                var tenantStr = cmd.GetArgumentStr("/Tenant", string.Empty);
                // Every remaining command works on exactly one tenant from the settings.
                if (string.IsNullOrEmpty(tenantStr))
                {
                    Console.Error.WriteLine("No tenant given => use /Tenant <ID or Name>");
                    return (1, false);
                }

                // Matches ignore case and accept the name, the Guid as 32 digits ("N"), or the
                // Guid with hyphens ("D"). A missing tenant list gives no match.
                var tenant = writeableSection.Value.HybridStoreTenants?.FirstOrDefault(t =>
                    string.Equals(t.Name, tenantStr, StringComparison.CurrentCultureIgnoreCase)
                    || string.Equals(t.Id.ToString("N"), tenantStr, StringComparison.CurrentCultureIgnoreCase)
                    || string.Equals(t.Id.ToString("D"), tenantStr, StringComparison.CurrentCultureIgnoreCase));

                if (tenant == null)
                {
                    Console.Error.WriteLine($"No tenant with the name or id {tenantStr} found!");
                    return (1, false);
                }

                Console.WriteLine("Configure tenant: {0} - {1}", tenant.Id, tenant.Name);

                var configChanged = false;
                // Tenants without a DbScheme use "hs".
                var dbAccess = new HsDatabase(tenant.DbScheme ?? "hs", tenant.DbType, tenant.MakeConnectionString());
                // The database is upgraded only when it is older and /UpdateDB is given. A newer
                // database, or an older one without the flag, stops with code 1. The flag is read
                // first, so that it is no unknown parameter for a current database.
                var updateDb = cmd.HasArgument("/UpdateDB");
                if (!dbAccess.CheckVersion(out var version))
                {
                    if (version.IsOlderVersion() && updateDb)
                    {
                        // The message names the account, the machine and the previous version. It
                        // is passed to UpdateDatabase and echoed, and a successful upgrade counts
                        // as a change for /restart.
                        var connectMessage = $"Update Database by User on '{Environment.UserName}' running as '{Environment.MachineName}' (prev. version: {version.VersionText})";
                        dbAccess.UpdateDatabase(connectMessage);
                        Console.WriteLine(connectMessage);
                        configChanged = true;
                    }
                    else
                    {
                        Console.WriteLine($"Wrong DB Version: {(version.IsOlderVersion() ? "Upgrade Required" : "DB Version is newer")} (DB: {version.VersionText})");
                        return (1, false);
                    }
                }

                // ConfigureExisting stands to the left of ||, so it always runs. With the operands
                // swapped, a database upgrade would skip the requested command.
                var result = ConfigureExisting(cmd, dbAccess, tenant) || configChanged;

                System.Console.WriteLine();
                return (0, result);
            }
        }

        /// <summary>
        /// Restarts a system service.
        /// </summary>
        /// <param name="serviceName">The name of the service.</param>
        private static void RestartService(string serviceName)
        {
            // Restarting works only on Windows. A running service is stopped, with up to 30
            // seconds of waiting, then started, with another 30 seconds. Any failure, including a
            // wait that times out, is printed and does not change the exit code.
            if (!Utils.IsWindows)
            {
                Console.WriteLine("Service start is not supported!");
                return;
            }

            try
            {
                using (ServiceController serviceController = new ServiceController(serviceName))
                {
                    Console.WriteLine("Restarting service: " + serviceName);


                    // A service in any state other than Running is started directly, without a
                    // stop.
                    if (serviceController.Status == ServiceControllerStatus.Running)
                    {
                        Console.WriteLine("Stopping service...");
                        serviceController.Stop();
                        serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }

                    Console.WriteLine("Starting service...");
                    serviceController.Start();
                    serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));

                    Console.WriteLine("Service restarted successfully.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error restarting service: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the configuration of the program or lists details.
        /// </summary>
        private static int RunInCommandlineAll(CmdArguments cmd, bool configure, IHost host)
        {
            // /restart is read before RunConfig, so the switch is consumed before any
            // unknown-parameter check. The service is restarted only after a successful command
            // that changed something.
            if (configure)
            {
                var restart = cmd.HasArgument("/restart");
                var (result, configAltered) = RunConfig(cmd, host);
                // The service name is derived from the "/name=" suffix read in the static
                // constructor.
                if (result == 0 && configAltered && restart) RestartService(HsServiceInstaller.GetServiceName(serviceNameExtension));
                return result;
            }

            // Without configure, the host runs in the console with the same arguments, and 0 is
            // returned once it stops.
            Console.WriteLine();
            // run the service in the console window
            RunService(cmd.Arguments);

            return 0;
        }

        /// <summary>
        /// Prints each connection from GetConnections with its configured and expanded address, its
        /// flags and its timeout. It always returns 0.
        /// </summary>
        private static int ExecuteListConnections(CmdArguments cmd, HybridStoreSettings section)
        {
            foreach (var conn in section.GetConnections())
            {
                Console.WriteLine("{0}", conn.Name);
                WriteConnectionsDetails(conn);
            }

            return 0;
        }

        /// <summary>
        /// Prints id, name and details of each tenant from GetTenants. It always returns 0.
        /// </summary>
        private static int ExecuteListTenants(CmdArguments cmd, HybridStoreSettings section)
        {
            foreach (var tenant in section.GetTenants())
            {
                Console.WriteLine("{0} - {1}", tenant.Id, tenant.Name);
                WriteTenantDetails(tenant);
            }
            return 0;
        }

        /// <summary>
        /// The HybridStoreFake test tenant only shows its users. Any other tenant opens its
        /// database and lists users, locations and schemes. An error for one tenant is printed in
        /// red and the loop moves on, so the result is 0 even then.
        /// </summary>
        private static int ExecuteListAll(CmdArguments cmd, HybridStoreSettings section)
        {
            foreach (var tenant in section.GetTenants())
            {
                ColorConsole.WriteLine(ConsoleColor.White, "Tenant: {0} - {1}", tenant.Id, tenant.Name);
                if (tenant.Id == HybridStoreFake.Tenant)
                {
                    WriteListUsers(tenant);
                    ColorConsole.WriteLine(ConsoleColor.DarkGreen, "    For Testing Only (can not be configured)");
                }
                else
                {
                    try
                    {
                        if (cmd.HasArgument("/Details"))
                        {
                            WriteTenantDetails(tenant);
                        }
                        var db = new HsDatabase(tenant.DbScheme ?? "hs", tenant.DbType, tenant.MakeConnectionString());
                        // One connection serves both the location and the scheme listing and is
                        // disposed after them.
                        using (var dbConn = db.ConnectHsDb(false))
                        {
                            WriteListUsers(tenant);
                            WriteListLocations(dbConn);
                            WriteListSchemes(dbConn);
                        }
                    }
                    catch (Exception x)
                    {
                        ColorConsole.WriteLine(ConsoleColor.Red, "    ERROR");
                        Console.WriteLine("    " + x.Message);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Builds one endpoint from the switches. /Secure and /AllowConfig become true only for the
        /// text "true" in any case, so "/Secure yes" gives false.
        /// </summary>
        private static (int, bool) ExecuteAddConnectionSettings(CmdArguments cmd, IWritableOptions<HybridStoreSettings> writableOptions, IHost host)
        {
            var name = cmd.GetArgumentMustStr("/AddConnection");
            var address = cmd.GetArgumentMustStr("/Address");
            var secure = cmd.GetArgumentStr("/Secure", string.Empty, true);
            var allowConfig= cmd.GetArgumentStr("/AllowConfig", string.Empty, true);
            // When /WcfTimeOut is missing, the timeout is 60 minutes.
            var wcfTimeOut = cmd.GetArgumentInt("/WcfTimeOut", 60);

            HybridStoreEndpoint newEndpoint = new HybridStoreEndpoint()
            {
                Name = name,
                Secure = string.Equals(secure, "true", StringComparison.InvariantCultureIgnoreCase),
                Address = address,
                AllowConfig = string.Equals(allowConfig, "true", StringComparison.InvariantCultureIgnoreCase),
                WcfTimeOut = wcfTimeOut,
            };
            return ExecuteResetOrAddConnectionSettings(cmd, writableOptions, host, newEndpoint);
        }

        private static (int, bool) ExecuteResetConnectionSettings(CmdArguments cmd, IWritableOptions<HybridStoreSettings> writableOptions, IHost host)
        {
            return ExecuteResetOrAddConnectionSettings(cmd, writableOptions, host);
        }

        /// <summary>
        /// Shared by reset and add. Without an endpoint, the target list is GetDefaultEndpoints for
        /// the /name value; with one, it is that endpoint alone. Settings from an older
        /// configuration are merged in first when present. The Update callback returns true only
        /// when it altered the list, and the altered settings are then also exported in the older
        /// format.
        /// </summary>
        private static (int, bool) ExecuteResetOrAddConnectionSettings(CmdArguments cmd, IWritableOptions<HybridStoreSettings> writableOptions, IHost host, HybridStoreEndpoint? endpoint = null)
        {
            var file = cmd.GetArgumentStr("/file", string.Empty, true);
            var name = cmd.GetArgumentStr("/name", string.Empty, true);

            // backwards compatibility => try load old config if availible
            var oldConfig = HybridStoreService.GetSettingFromOldConfig(null);
            HybridStoreSettings? modifiedSettings = null;
            writableOptions.Update(setttings =>
            {

                var listHasChanged = false;
                // A merge that changes anything counts as a change, even if the connection list
                // already matches.
                if (oldConfig != null)
                {
                    listHasChanged = setttings.MergeToSettings(oldConfig);
                }

                var newValues = endpoint != null ? new List<HybridStoreEndpoint> { endpoint } : HybridStoreEndpoint.GetDefaultEndpoints(name);
                
                setttings.Connections ??= [];
                // The list is unchanged only when both counts agree and each new value has an
                // equal entry according to EqualValues. Resetting three default connections onto
                // the same three defaults changes nothing, while adding one endpoint to a list of
                // two always counts as a change.
                if (setttings.Connections?.Count == newValues.Count)
                {
                    foreach (var newValue in newValues)
                    {
                        if (null == setttings.Connections.FirstOrDefault(c => newValue.EqualValues(c)))
                        {
                            listHasChanged = true;
                            break;
                        }
                    }
                }
                else
                {
                    listHasChanged = true;
                }

                if (listHasChanged)
                {
                    // An added endpoint, or /Append on reset, is merged into the list. A plain
                    // reset replaces the whole list with the defaults.
                    if (cmd.HasArgument("/Append") || endpoint != null)
                    {
                        // Each new endpoint first removes the existing connections that it replaces;
                        // then all new endpoints are added.
                        newValues.ToList().ForEach(newValue =>
                        {
                            setttings.Connections?.RemoveAll(x => string.Equals(x.Address, newValue.Address, StringComparison.OrdinalIgnoreCase));
                            var sameName = setttings.Connections?.FirstOrDefault(c => string.Equals(c.Name, newValue.Name, StringComparison.InvariantCultureIgnoreCase));
                            // An existing connection with the same name, after address removal,
                            // is replaced by the new one as well.
                            if (sameName != null)
                            {
                                setttings.Connections.Remove(sameName);
                            }
                        });
                        if (setttings.Connections == null) setttings.Connections = newValues;
                        else setttings.Connections.AddRange(newValues);
                        Console.WriteLine($"Connection settings modified!");
                    }
                    else
                    {
                        setttings.Connections = new List<HybridStoreEndpoint>(newValues);
                        Console.WriteLine($"Connection settings resetted to default!");
                    }
                    // The settings object is captured so it can be exported after Update returns.
                    modifiedSettings = setttings;
                    return true;
                }
                else
                {
                    Console.WriteLine($"Connection settings not changed!");
                }

                return false;
            }
        );

            // backwards compatibility
            if (modifiedSettings != null)
            {
                // The changed connection list is also written in the older configuration format.
                HybridStoreManager.ExportOldConfig(host, null, null, modifiedSettings);
            }
            // The flag is true only when the callback altered the list.
            return (0, modifiedSettings != null);
        }

        /// <summary>
        /// Writes drop and create scripts for tables and procedures. An empty /DbType gives both
        /// database types, and ORACLE or SQLSERVER in any case gives one. Any other value writes
        /// nothing and still returns 0. Without /DbScheme, a fixed schema name is used as owner.
        /// </summary>
        private static int ExecuteScripts(CmdArguments cmd)
        {
            var owner = cmd.GetArgumentStr("/DbScheme", "nornenia");
            var type = cmd.GetArgumentStr("/DbType", string.Empty);
            var useOracle = string.IsNullOrEmpty(type) || string.Equals(type, "ORACLE", StringComparison.CurrentCultureIgnoreCase);
            var useSql = string.IsNullOrEmpty(type) || string.Equals(type, "SQLSERVER", StringComparison.CurrentCultureIgnoreCase);
            // Both switches are read first, so the check only rejects arguments this command does
            // not know. It runs before any file is written.
            CheckArguments(cmd);


            if (useOracle)
            {
                Console.WriteLine($"Oracle, owner={owner}:");
                // An empty connection string is passed, since only GetScripts is used.
                var hs = new HsDatabase(owner, DatabaseType.Oracle, string.Empty, true);
                SaveScript(DatabaseType.Oracle, HsDatabase.ScriptTypes.Proc_Drop, hs);
                SaveScript(DatabaseType.Oracle, HsDatabase.ScriptTypes.Tab_Create, hs);
                SaveScript(DatabaseType.Oracle, HsDatabase.ScriptTypes.Proc_Create, hs);
                SaveScript(DatabaseType.Oracle, HsDatabase.ScriptTypes.Tab_Drop, hs);
            }
            if (useSql)
            {
                Console.WriteLine($"SQL-Server, owner={owner}:");
                var hs = new HsDatabase(owner, DatabaseType.SQLSERVER, string.Empty, true);
                SaveScript(DatabaseType.SQLSERVER, HsDatabase.ScriptTypes.Proc_Drop, hs);
                SaveScript(DatabaseType.SQLSERVER, HsDatabase.ScriptTypes.Tab_Create, hs);
                SaveScript(DatabaseType.SQLSERVER, HsDatabase.ScriptTypes.Proc_Create, hs);
                SaveScript(DatabaseType.SQLSERVER, HsDatabase.ScriptTypes.Tab_Drop, hs);
            }

            return 0;
        }

        private static void WriteConnectionsDetails(HybridStoreEndpoint hse)
        {
            Console.WriteLine("  {0,-24}: {1}", "Address (configured)", hse.Address);
            Console.WriteLine("  {0,-24}: {1}", "Address (expanded)", hse.AddressExpanded);
            Console.WriteLine("  {0,-24}: {1}", "AllowConfig", hse.AllowConfig);
            Console.WriteLine("  {0,-24}: {1}", "Secure", hse.Secure);
            Console.WriteLine("  {0,-24}: {1} min", "WcfTimeOut", hse.WcfTimeOut);

        }
        /// <summary>
        /// For tenants made by CreateTenant, the stored connection string holds "{0}" as its
        /// Password value, so the printed string does not contain the password.
        /// </summary>
        private static void WriteTenantDetails(HybridStoreInstance hst)
        {
            Console.WriteLine("  {0,-24}: {1}", "DbScheme", hst.DbScheme);
            Console.WriteLine("  {0,-24}: {1}", "DbConnectionString", hst.DbConnectionString);
            Console.WriteLine("  {0,-24}: {1}", "ReadOnly", hst.ReadOnly);
            Console.WriteLine("  {0,-24}: {1}", "AllowJobs", hst.AllowJobs);
            Console.WriteLine("  {0,-24}: {1}", "TempDirectory", hst.TempDirectory);
            Console.WriteLine("  {0,-24}: {1}", "DisableSingleInstance", hst.DisableSingleInstance);
            Console.WriteLine("  Users:");
            if (hst.Users == null || hst.Users.Count == 0) Console.WriteLine("    <no user defined>");
            else
            {
                foreach (var user in hst.Users)
                {
                    Console.WriteLine("    {0}: {1}", user.Guid, user.Rights);
                }
            }
            System.Console.WriteLine();
        }

        /// <summary>
        /// Builds the tenant's database schema first and only then adds the tenant to appsettings
        /// and to the older configuration export. A failed database creation therefore leaves the
        /// settings untouched.
        /// </summary>
        private static int CreateTenant(CmdArguments cmd, IWritableOptions<HybridStoreSettings> writableOptions, IHost host)
        {
            var name = cmd.GetArgumentMustStr("/Name");
            // The type name is parsed ignoring case, so "sqlserver" works. An unknown name throws
            // ArgumentException, which is reported with the help hint.
            var dbType = (DatabaseType)Enum.Parse(typeof(DatabaseType), cmd.GetArgumentMustStr("/DbType"), true);
            var dbScheme = cmd.GetArgumentMustStr("/DbScheme");
            var dbConnectionString = cmd.GetArgumentMustStr("/DbConnectionString");
            var dbPassword = cmd.GetArgumentStr("/DbPassword", string.Empty);

            // A password inside the connection string overrides /DbPassword and is moved out of
            // it. In both cases the stored string carries "{0}" as its Password value, and the
            // password itself goes to DbPassWord.
            var builder = new DbConnectionStringBuilder
            {
                ConnectionString = dbConnectionString
            };
            if (builder.ContainsKey("Password"))
            {
                dbPassword = builder["Password"] as string ?? string.Empty;
                builder["Password"] = "{0}";
            }
            else
            {
                builder["Password"] = "{0}";
            }

            // These flags accept only what bool.Parse understands, such as "true" or "False". The
            // defaults match the ones in the help text.
            var readOnly = BoolParse(cmd.GetArgumentStr("/readOnly", "false"));
            var allowJobs = BoolParse(cmd.GetArgumentStr("/allowJobs", "true"));
            var tempDirectory = cmd.GetArgumentStr("/tempDirectory", "");
            var disableSingleInstance = BoolParse(cmd.GetArgumentStr("/disableSingleInstance", "false"));
            var id = cmd.GetArgumentStr("/Id", "");
            // An /Id must be a valid Guid, or Guid.Parse throws; without one, a new random Guid is
            // used.
            var newId = string.IsNullOrEmpty(id) ? Guid.NewGuid() : Guid.Parse(id);

            // All switches have been read, so only unknown ones remain for the check. It runs
            // before the database is touched.
            CheckArguments(cmd);

            HybridStoreInstance newInst = new HybridStoreInstance
            {
                DbConnectionString = builder.ConnectionString,
                DbPassWord = dbPassword,
                DbScheme = dbScheme,
                DbType = dbType,
                Id = newId,
                Name = name,
                ReadOnly = readOnly,
                DisableSingleInstance = disableSingleInstance,
                TempDirectory = tempDirectory,
                AllowJobs = allowJobs,
                Users = new List<HybridStoreUser>()
            };

            // MakeConnectionString builds, from the stored parts, the string used to create the
            // schema.
            dbConnectionString = newInst.MakeConnectionString();
            var hs = new HsDatabase(dbScheme, dbType, dbConnectionString, true);
            hs.UpdateDatabase($"Initial Creation  by user: '{Environment.UserName}'");

            // Adds the tenant, exports the older configuration from the updated settings, and
            // returns true to Update.
            writableOptions.Update(settings => {
                settings.Add(newInst);
                HybridStoreManager.ExportOldConfig(host, null, null, settings);
                Console.WriteLine($"Tenant created: {name} - {newInst.Id:D}");
                return true;
            });
            return 0;
        }

        /// <summary>
        /// Prints the CONFIG help; a "/p" among the arguments pages it.
        /// </summary>
        public static void PrintHelpConfig(CmdArguments cmd)
        {

            var help = @"
Change or view the configuration of HybridStore!
Arguments:

/ListAll|ListA                      List all tenants and all of their locations and schemes
    [/Details] Show all details of a tenant
/ListTenants|ListT                  List all tenants defined in config-file (including details)
/ListConnections|ListC              List all configured connections

/CreateTenant                       Creates a new tenant
  /Name <name>
  /DbType <SQLSERVER|ORACLE>
  /DbScheme  <database scheme>
  /DbConnectionString <db connection string>
  [/DbPassword <the db password, if not contained in connection string>]
  [/readOnly <false|true>]
  [/allowJobs <true|false>]
  [/tempDirectory <temp directory, empty for default>]
  [/Id <guid>  The id of the tenant, empty for a random id>]
  [/disableSingleInstance <false|true>]

/Tenant <Name | Id>                 Sets a tenant by name or id
                                    (required for all other functions)

  /ListUsers                        List all users of a tenant
  
  /ListLocations                    List all locations
  
  /ListSchemes                      List all schemes

  /AddLocation                      Creates a new location
    /Name <name>
    /LocationType        <FilePathLocation|CenteraLocation|TivoliLocation
                         |AmazonS3Location|EmcS3Location>
    [/ReadOnly           <false|true>}]
    FilePathLocation:
      /Paths             <path1>;[path2[;path3...]]
      [/RetentionType    <None|LastAccessThenReadOnly|Celerra|NetApp|NetApp>|
                          LastAccessThenReadOnly_ReOpen|Celerra_ReOpen|NetApp_ReOpen]
      [/UserName         <name of user>
      [/UserPass         <password of user>
    CenteraLocation:
      /Addresses         <address1;[address2[;address3...]]>
      [/Authentication   <path to 'pea' file>]
      [/EmbeddedBlobs    <embed files smaller than this>]
    TivoliLocation:
      /DsmiConfig        Config File for TSM
      [/DsmiDir]         API directory of TSM (if not in environment path)
      [/DsmiLog]         directory for logging of TSM
      [/LogName]         name of log file
      [/ClientNodeName]  name of the client node (default is machine name)
      [/ManagmentClass]  name of the managment class (default: 'STANDARD')
      [/Options]         any options for TSM
      [/UserName]        name of the TSM user
      [/UserPass]        password of the TSM user
      Avanced settings
        [/FileSpaceDirectory]          change the path of the files in TSM
        [/LegacyMode]                  readonly access to files archived by HSM
        [/ArchiveSetRetentionActivate] archive will start the retention time
                                       (default: off)
        [/ArchiveSetRetentionHold]     archive will set the file on hold
                                       (default: on)
        [/DataRetentionModeOff]        disable the data retention mode
                                     (default: off)
    AmazonS3Location:
      /Address           the http(s) address of the S3 server
      /AccessKey         the access key (a kind of user name)
      /SecretKey         the secret key (the password)
      /Bucket            the bucket for storing the data
      [/EncryptionMethod] method for server side encryption (none or AES256)
      [/EncryptionKey]    key for server side encryption in base64 form
      [/ObjectLockMode]   use 'Object Lock' for protection (None, Governance, Compliance)
                          requires the bucket to have 'Object Lock' enabled
      [/SkipBucketCheck] Disables checks if bucket exists and is configured for
                         'Object Lock' during initialisation
      [/ETagCheck]       Allows to disable the check for MD5 saved as ETags (auto, on ,off)
                         default is 'auto' (if the ETag looks like an MD5 it will be used)
      [/ChecksumAlgorithm] Calculates an additional checksum (apart from the MD5) during 
                           upload and verify it on all reads
                           (the calculated value will be saved in the database)
                             None (default)
                             CRC32 (CRC-32-IEEE)
                             CRC32C (Castagnoli CRC32)
                             SHA1
                             SHA256
                           Not supported by all vendors!

    EmcS3Location:
      <same as AmazonS3Location, but uses EMC retention time>
      [/RetentionChangeType]  <Ignore|Copy> how to change the retention time

  /EditLocation <id>|<name>         Edits a location given by id or name
    /Name <name>
    for other settings, see 'AddLocation'

  /DeleteLocation <id>|<name>  Deletes a location given by id or name

  /ExportLocation <id>|<name>  Exports the settings of a location (-1 for all)
    [/Path <path>]             The export is saved here.

  /ImportLocation              Imports the setting of a location
    /Path <path>               Full path to an exported setting.
    /Name <name>               the name of the location
    /LocationType <FilePathLocation|CenteraLocation|TivoliLocation>

  /UpdateLocation <id>|<name>  Updates the setting of a location
    /Path <path>               Full path to an exported setting.
    [/Name <name>]             the name of the location
    [/LocationType <FilePathLocation|CenteraLocation|TivoliLocation>]
  
  /AddScheme                        Add a new scheme 
    /Name <name>
    [/SkipForExisting <false|true>]
    [/MinRetentionDays <number>]
    /Locations <location-id>-<Enqueue|Immediately> [...]

  /EditScheme  <id>|<name>          Edit a scheme given by id or name
    [/Name <Name>]
    [/SkipForExisting <true|false>]
    [/MinRetentionDays <number>]
    [/Locations <location-id>-<Enqueue|Immediately> [...]]
  /DeleteScheme <id>|<name>         Deletes a scheme given by id or name

  /UpdateDB                         Updates the database of a tenant

  /Scripts                          Saves all db-scripts in the current dir.
    /DbType <SQLSERVER|ORACLE>
    /DbScheme  <database scheme>

  /ResetConnectionSettings          Resets the connection settings to their default values
     /Append                        optional: add the required connections, keep others

  /AddConnection  <name>            Adds or updates a connection with the given name
    /Address <url>                  The url of the connection
    [/Secure <true|false>]          If only administrators can access the connection
    [/AllowConfig <true|false>]     If configuration methods are allowed
    [/WcfTimeOut <number>]          The timeout for the connection in minutes (60 if empty)

  /Restart                          restarts the service 'inPoint.HybridStore' after a 
                                    change to the system was made (can be used
  OPTIONS:
  /verbose                          Show all logs as configured in appsettings.json in
                                    the console window (default shows only warnings).

Example:
 HybridStoreSv.exe CONFIG /Tenant inPoint /ListLocations /ListSchemes
    Lists all schemes and all locations of the tenant 'inPoint'

 HybridStoreSv.exe CONFIG /CreateTenant /Name inPoint  /DbType SQLSERVER /DbScheme dbo  
      /DbConnectionString ""User Id=pamadmin;Password=nornenia;Initial Catalog=inPoint;Data Source=dbserver.example""
    Creates a new tenant in the given database (the password will be saved encrypted).


 HybridStoreSv.exe CONFIG /Tenant inPoint /AddLocation /Name LocalDisk 
                   /LocationType FilePathLocation /Paths D:\MyFiles
    Create a new location for the tenent 'inPoint', save files in 'D:\MyFiles'
    The RetentionType is 'None' and the store is not read-only'

 HybridStoreSv.exe CONFIG /Tenant inPoint /EditScheme 2 /Name  inPointScheme /Restart
    Renames the scheme with the id 2 of the tenant 'inPoint' then restart the service
    
";
            PrintWithOptionalPaging(cmd.Arguments, help);
        }

        /// <summary>
        /// Pages only when "/p" is present, compared ignoring case.
        /// </summary>
        private static void PrintWithOptionalPaging(string[] args, string text)
        {
            if (args.Contains("/p", StringComparer.OrdinalIgnoreCase))
            {
                PrintWithPaging(text);
            }
            else
            {
                Console.WriteLine(text);
            }
        }

        /// <summary>
        /// Output that is redirected is written at once, since no key press can be read from it.
        /// </summary>
        private static void PrintWithPaging(string text)
        {
            // Check if standard output is redirected (if so print without any query for confirmation!)
            if (Console.IsOutputRedirected)
            {
                Console.WriteLine(text);
                return;
            }

            // Two rows of each page are left free for the prompt.
            var windowHeight = Console.WindowHeight - 2;

            // Split the text into lines
            string[] lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            // Display lines with paging
            int lineCount = 0;
            // RemoveEmptyEntries also drops blank lines, so the paged text has no empty rows.
            foreach (var line in lines)
            {
                Console.WriteLine(line);
                lineCount++;

                // after one page query for a confirm
                if (lineCount >= windowHeight)
                {
                    Console.Write("\nPress any key to continue . . .");
                    Console.ReadKey();
                    // Reset window height check after user input
                    windowHeight = Console.WindowHeight - 2;
                    lineCount = 0;
                }
            }
        }

        /// <summary>
        /// Throws an ArgumentException naming every argument no command consumed. RunInCommandline
        /// prints it with the help hint and returns 1.
        /// </summary>
        private static void CheckArguments(CmdArguments cmd)
        {
            if (cmd.HasUnused)
            {
                throw new ArgumentException($"Unknown Parameter(s): {string.Join(",", cmd.GetUnusedList())}");
            }
        }

        /// <summary>
        /// Numeric text is an id; anything else is a name compared ignoring case. "12" finds id 12,
        /// so a location named "12" can only be reached by its id. The id message is used unless
        /// the text parsed as 0; then the name message shows "0".
        /// </summary>
        private static HybridStoreLocation LocationFind(HsDbConnection dbConn, string locationIdOrName)
        {
            int locationId = 0;
            HybridStoreLocation loc = null;
            if (int.TryParse(locationIdOrName, out locationId))
            {
                loc = dbConn.LocationFind(locationId);
            }
            else
            {
                loc = dbConn.LocationListAll().FirstOrDefault(x => string.Compare(locationIdOrName, x.Name, true) == 0);
            }

            if (loc == null)
            {
                if (locationId != 0) throw new Exception($"No location with the id '{locationId}' found!");
                else throw new Exception($"No location with the name '{locationIdOrName}' found!");
            }

            return loc;
        }

        /// <summary>
        /// Same lookup rules as LocationFind, applied to schemes.
        /// </summary>
        private static HybridStoreScheme SchemeFind(HsDbConnection dbConn, string schemeIdOrName)
        {
            HybridStoreScheme? sch = null;
            int schemeId = 0;
            if (int.TryParse(schemeIdOrName, out schemeId))
            {
                sch = dbConn.SchemeFind(schemeId);
            }
            else
            {
                sch = dbConn.SchemesListAll().FirstOrDefault(x => string.Compare(schemeIdOrName, x.Name, true) == 0);
            }

            if (sch == null)
            {
                if (schemeId != 0) throw new Exception($"No scheme with the id '{schemeId}' found!");
                else throw new Exception($"No scheme with the name '{schemeIdOrName}' found!");
            }

            return sch;
        }

        /// <summary>
        /// Runs the first modifying command found, in the order below, on one database connection,
        /// and returns true when it changed the database. Export and the listings return false, and
        /// the three listings can be combined in one call.
        /// </summary>
        private static bool ConfigureExisting(CmdArguments cmd, HsDatabase dbAccess, HybridStoreInstance tenant)
        {
            using (var dbConn = dbAccess.ConnectHsDb())
            {
                if (cmd.HasArgument("/ExportLocation"))
                {
                    var exportPath = cmd.GetArgumentStr("/Path", "");
                    var exportLoc = cmd.GetArgumentMustStr("/ExportLocation");
                    CheckArguments(cmd);
                    // The value -1 exports every location.
                    if (string.Equals(exportLoc, "-1"))
                    {
                        foreach (var loc in dbConn.LocationListAll())
                        {
                            ExportLocation(loc, exportPath);
                        }
                    }
                    else
                    {
                        var loc = LocationFind(dbConn, exportLoc);

                        ExportLocation(loc, exportPath);
                    }
                    return false;
                }

                if (cmd.HasArgument("/ImportLocation"))
                {
                    var importPath = cmd.GetArgumentMustStr("/Path");
                    var importName = cmd.GetArgumentMustStr("/Name");
                    var importType = cmd.GetArgumentMustStr("/LocationType");
                    CheckArguments(cmd);
                    // The file's bytes are stored as the location definition without being parsed,
                    // and the type name is taken as given.
                    var loc = new HybridStoreLocation
                    {
                        LocationDef = File.ReadAllBytes(importPath),
                        LocationType = importType,
                        Name = importName
                    };
                    dbConn.LocationAdd(loc);

                    System.Console.WriteLine($"Location Added: {loc.Name}({loc.LocationId})");
                    return true;
                }

                if (cmd.HasArgument("/UpdateLocation"))
                {
                    var editLocation = cmd.GetArgumentMustStr("/UpdateLocation");
                    var loc = LocationFind(dbConn, editLocation);
                    // Name and type come from optional switches (forUpdate: true). The definition
                    // bytes are replaced wholesale by the file at /Path.
                    cmd.SetValueStr("/Name", x => loc.Name = x, forUpdate: true);
                    cmd.SetValueStr("/LocationType", x => loc.LocationType = x, "FilePathLocation", forUpdate: true);

                    var importPath = cmd.GetArgumentMustStr("/Path");
                    CheckArguments(cmd);
                    loc.LocationDef = File.ReadAllBytes(importPath);
                    dbConn.LocationUpdate(loc);

                    System.Console.WriteLine($"Location Changed: {loc.Name}({loc.LocationId})");
                    return true;
                }


                if (cmd.HasArgument("/AddLocation"))
                {
                    var loc = new HybridStoreLocation();
                    // ReadLocationFromCmd builds the definition from the switches, and LocationAdd
                    // returns the new id.
                    ReadLocationFromCmd(cmd, loc, false);

                    CheckArguments(cmd);
                    loc.LocationId = dbConn.LocationAdd(loc);

                    System.Console.WriteLine($"Location Added: {loc.Name}({loc.LocationId})");
                    return true;
                }

                if (cmd.HasArgument("/EditLocation"))
                {
                    var editLocation = cmd.GetArgumentMustStr("/EditLocation");
                    var loc = LocationFind(dbConn, editLocation);
                    // Editing starts from the stored location and passes forUpdate as true, unlike
                    // /AddLocation.
                    ReadLocationFromCmd(cmd, loc, true);

                    CheckArguments(cmd);
                    dbConn.LocationUpdate(loc);

                    System.Console.WriteLine($"Location Changed: {loc.Name}({loc.LocationId})");
                    return true;
                }

                if (cmd.HasArgument("/DeleteLocation"))
                {
                    var location = cmd.GetArgumentMustStr("/DeleteLocation");
                    var loc = LocationFind(dbConn, location);
                    CheckArguments(cmd);
                    // Deletion uses the id found by LocationFind, so a name works as well.
                    dbConn.LocationDelete(loc.LocationId);
                    System.Console.WriteLine($"Location Deleted: {location}");
                    return true;
                }

                if (cmd.HasArgument("/AddScheme"))
                {
                    var scheme = new HybridStoreScheme();
                    // ReadSchemeFromCmd resolves each /Locations entry to an existing location and
                    // throws when a new scheme gets none.
                    ReadSchemeFromCmd(cmd, scheme, false, dbConn);

                    CheckArguments(cmd);
                    scheme.SchemeId = dbConn.SchemeAdd(scheme);

                    System.Console.WriteLine($"Scheme Added: {scheme.Name}({scheme.SchemeId})");
                    return true;
                }

                if (cmd.HasArgument("/EditScheme"))
                {
                    var editScheme = cmd.GetArgumentMustStr("/EditScheme");
                    var scheme = SchemeFind(dbConn, editScheme);
                    ReadSchemeFromCmd(cmd, scheme, true, dbConn);

                    CheckArguments(cmd);
                    dbConn.SchemeUpdate(scheme);

                    System.Console.WriteLine($"Scheme Changed: {scheme.Name}({scheme.SchemeId})");

                    return true;
                }

                if (cmd.HasArgument("/DeleteScheme"))
                {
                    var scheme = cmd.GetArgumentMustStr("/DeleteScheme");
                    var sch = SchemeFind(dbConn, scheme);
                    CheckArguments(cmd);
                    dbConn.SchemeDelete(sch.SchemeId);
                    System.Console.WriteLine($"Scheme Deleted: {scheme}");
                    return true;
                }
                // The listings run only when no modifying command matched. CheckArguments then
                // rejects anything left unread, and the method returns false.
                bool found = false;

                if (cmd.HasArgument("/ListUsers"))
                {
                    System.Console.WriteLine("List all users:");
                    WriteListUsers(tenant);
                    System.Console.WriteLine();
                    found = true;
                }

                if (cmd.HasArgument("/ListLocations"))
                {
                    System.Console.WriteLine("List all locations:");
                    WriteListLocations(dbConn);
                    System.Console.WriteLine();
                    found = true;
                }

                if (cmd.HasArgument("/ListSchemes"))
                {
                    System.Console.WriteLine("List all schemes:");
                    WriteListSchemes(dbConn);
                    System.Console.WriteLine();
                    found = true;
                }

                CheckArguments(cmd);
                if (!found)
                {
                    System.Console.WriteLine("No action specified!");
                }
            }

            return false;
        }

        /// <summary>
        /// Writes the raw definition bytes to "&lt;Name&gt;.config", in path when one is given and
        /// otherwise in the current directory: the name "Disk1" with the path C:\exp gives
        /// C:\exp\Disk1.config. A location without a definition is skipped without output.
        /// </summary>
        private static void ExportLocation(HybridStoreLocation? loc, string path)
        {
            if (loc == null || loc.LocationDef == null)
            {
                return;
            }
            var fileName = string.IsNullOrEmpty(path) ? loc.Name + ".config" : System.IO.Path.Combine(path, loc.Name + ".config");

            File.WriteAllBytes(fileName, loc.LocationDef);
            System.Console.WriteLine($"Location Exported: {loc.Name}({loc.LocationId}) -> {fileName}");
        }

        /// <summary>
        /// The tenant's own Id is shown first as admin with HybridStoreRights.All, followed by each
        /// configured user.
        /// </summary>
        private static void WriteListUsers(HybridStoreInstance tenant)
        {
            System.Console.WriteLine("  Admin: {0} -> {1}", tenant.Id, HybridStoreRights.All);
            foreach (var user in tenant.Users)
            {
                System.Console.WriteLine("  User:  {0} -> {1}", user.Guid, user.Rights);
            }
        }
        /// <summary>
        /// Splits on any of the separators, drops empty and blank pieces and trims the rest. " D:\a
        /// ; ,E:\b" with ';' and ',' gives ["D:\a", "E:\b"], and blank input gives an empty array.
        /// </summary>
        static string[] SplitAndTrim(string value, params char[] separator)
        {
            if (string.IsNullOrWhiteSpace(value)) return new string[0];
            var result = value.Split(separator, StringSplitOptions.RemoveEmptyEntries).Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim());
            return result.ToArray();
        }

        /// <summary>
        /// Shows "&lt;empty&gt;" for a null or empty array, otherwise a comma-separated list.
        /// </summary>
        private static string Join(string[] array)
        {
            if (array == null || array.Length == 0) return "<empty>";
            return String.Join(",", array);
        }

        private static void WriteStdLocationSettings(BaseLocationSettings settings)
        {
            System.Console.WriteLine("    {0,-15}: {1}", "ReadOnly", settings.ReadOnly);
            System.Console.WriteLine("    {0,-15}: {1}", "Encryption", settings.Encryption);
            System.Console.WriteLine("    {0,-15}: {1}", "Compression", settings.Compression);
            System.Console.WriteLine("    {0,-15}: {1}", "CompressionExclude", settings.CompressionExcludeTypesAsString);
        }

        /// <summary>
        /// Lists every location except id 0 and decodes its definition by type name, ignoring case.
        /// A definition that cannot be read falls back to default settings, and an unknown type
        /// prints only a notice.
        /// </summary>
        private static void WriteListLocations(HsDbConnection dbConn)
        {
            var locations = dbConn.LocationListAll();
            foreach (var loc in locations)
            {
                if (loc.LocationId == 0) continue;
                System.Console.WriteLine("  Location: {0}({1}) {2,5}", loc.Name, loc.LocationId, loc.LocationType);
                if (string.Equals(loc.LocationType, "FilePathLocation", StringComparison.InvariantCultureIgnoreCase))
                {
                    var settings = Utils.ReadXmlData<HsLocation.FilePathLocationSettings>(loc.LocationDef) ?? new();
                    WriteStdLocationSettings(settings);
                    System.Console.WriteLine("    {0,-15}: {1}", "Paths", Join(settings.Paths));
                    System.Console.WriteLine("    {0,-15}: {1}", "RetentionType", settings.RetentionType);
                    System.Console.WriteLine("    {0,-15}: {1}", "UserName", settings.UserName);
                }
                else if (string.Equals(loc.LocationType, "CenteraLocation", StringComparison.InvariantCultureIgnoreCase))
                {
                    var settings = Utils.ReadXmlData<HsLocation.CenteraLocationSettings>(loc.LocationDef) ?? new();
                    WriteStdLocationSettings(settings);
                    System.Console.WriteLine("    {0,-15}: {1}", "Addresses", (settings.Addresses == null) ? "<empty>" : string.Join(",", settings.Addresses));
                    System.Console.WriteLine("    {0,-15}: {1}", "Authentication", settings.Authentication);
                    System.Console.WriteLine("    {0,-15}: {1}", "EmbeddedBlobs", settings.EmbeddedBlobs);
                }
                else if (string.Equals(loc.LocationType, "AmazonS3Location", StringComparison.InvariantCultureIgnoreCase))
                {
                    // AmazonS3Location definitions are read through the AWS reader on
                    // EmcS3LocationSettings.
                    var settings = EmcS3LocationSettings.ReadAwsSettings(loc.Name ?? string.Empty, loc.LocationDef);
                    WriteStdLocationSettings(settings);
                    
                    System.Console.WriteLine("    {0,-15}: {1}", "Address", settings.Address);
                    System.Console.WriteLine("    {0,-15}: {1}", "AccessKey", settings.AccessKey);
                    System.Console.WriteLine("    {0,-15}: {1}", "SecretKey", settings.SecretKey);
                    System.Console.WriteLine("    {0,-15}: {1}", "Bucket", settings.Bucket);
                    System.Console.WriteLine("    {0,-15}: {1}", nameof(settings.SkipBucketCheck), settings.SkipBucketCheck);
                    System.Console.WriteLine("    {0,-15}: {1}", nameof(settings.ForcePathStyle), settings.ForcePathStyle);
                    System.Console.WriteLine("    {0,-15}: {1}", "EncryptionMethod", settings.EncryptionCustomerMethodValue);
                    System.Console.WriteLine("    {0,-15}: {1}", "EncryptionKey", settings.EncryptionCustomerProvidedKey);
                    System.Console.WriteLine("    {0,-15}: {1}", nameof(settings.ETagCheck), settings.ETagCheck);
                    System.Console.WriteLine("    {0,-15}: {1}", nameof(settings.ChecksumAlgorithm), settings.ChecksumAlgorithm);
                    System.Console.WriteLine("    {0,-15}: {1}", "ObjectLockMode", settings.ObjectLockModeValue);
                }
                else if (string.Equals(loc.LocationType, "EmcS3Location", StringComparison.InvariantCultureIgnoreCase))
                {
                    var settings = EmcS3LocationSettings.ReadEmcSettings(loc.Name ?? string.Empty, loc.LocationDef);
                    WriteStdLocationSettings(settings);
                    System.Console.WriteLine("    {0,-15}: {1}", "Address", settings.Address);
                    System.Console.WriteLine("    {0,-15}: {1}", "AccessKey", settings.AccessKey);
                    System.Console.WriteLine("    {0,-15}: {1}", "SecretKey", settings.SecretKey);
                    System.Console.WriteLine("    {0,-15}: {1}", "Bucket", settings.Bucket);
                    System.Console.WriteLine("    {0,-15}: {1}", nameof(settings.SkipBucketCheck), settings.SkipBucketCheck);
                    System.Console.WriteLine("    {0,-15}: {1}", nameof(settings.ForcePathStyle), settings.ForcePathStyle);
                    System.Console.WriteLine("    {0,-15}: {1}", "EncryptionMethod", settings.EncryptionCustomerMethodValue);
                    System.Console.WriteLine("    {0,-15}: {1}", "EncryptionKey", settings.EncryptionCustomerProvidedKey);
                    System.Console.WriteLine("    {0,-15}: {1}", nameof(settings.ETagCheck), settings.ETagCheck);
                    System.Console.WriteLine("    {0,-15}: {1}", "RetentionChangeType", settings.RetentionChangeType);
                }
                else if (string.Equals(loc.LocationType, "TivoliLocation", StringComparison.InvariantCultureIgnoreCase))
                {
                    var settings = Utils.ReadXmlData<HsLocation.TsmLocationSettings>(loc.LocationDef) ?? new();
                    WriteStdLocationSettings(settings);
                    System.Console.WriteLine("    {0,-15}: {1}", "DsmiDir", settings.DsmiDir);
                    System.Console.WriteLine("    {0,-15}: {1}", "DsmiConfig", settings.DsmiConfig);
                    System.Console.WriteLine("    {0,-15}: {1}", "DsmiLog", settings.DsmiLog);
                    System.Console.WriteLine("    {0,-15}: {1}", "LogName", settings.LogName);
                    System.Console.WriteLine("    {0,-15}: {1}", "ClientNodeName", settings.ClientNodeName);
                    System.Console.WriteLine("    {0,-15}: {1}", "ManagmentClass", settings.ManagmentClass);
                    System.Console.WriteLine("    {0,-15}: {1}", "Options", settings.Options);
                    System.Console.WriteLine("    {0,-15}: {1}", "UserName", settings.UserName);
                    System.Console.WriteLine("    {0,-15}: {1}", "FileSpaceDirectory", settings.FileSpaceDirectory);
                    System.Console.WriteLine("    {0,-15}: {1}", "LegacyMode", settings.LegacyMode);
                    System.Console.WriteLine("    {0,-15}: {1}", "ArchiveSetRetentionActivate", settings.ArchiveSetRetentionActivate);
                    System.Console.WriteLine("    {0,-15}: {1}", "ArchiveSetRetentionHold", settings.ArchiveSetRetentionHold);
                    System.Console.WriteLine("    {0,-15}: {1}", "DataRetentionModeOff", settings.DataRetentionModeOff);

                }
                else
                {
                    System.Console.WriteLine("    <unknown location type>");
                }
                System.Console.WriteLine();
            }
        }

        /// <summary>
        /// Locations are loaded once and looked up for each scheme entry, and entries print in
        /// ascending Priority. ReadSchemeFromCmd gives the first /Locations entry priority 100 and
        /// each later one one less, so "/Locations 3 5" lists 5 (99) before 3 (100). An id without
        /// a location is flagged as INVALID CONFIGURATION.
        /// </summary>
        private static void WriteListSchemes(HsDbConnection dbConn)
        {
            var locations = dbConn.LocationListAll();
            var schemes = dbConn.SchemesListAll();
            foreach (var scheme in schemes)
            {
                System.Console.WriteLine("  Scheme: {0}({1})", scheme.Name, scheme.SchemeId);
                System.Console.WriteLine("    {0,-15}: {1}", "Min Ret. Days", scheme.MinRetentionDays);
                System.Console.WriteLine("    {0,-15}: {1}", "SkipForExisting", scheme.SkipForExistingFile);

                if (scheme.Locations != null)
                {
                    foreach (var loc in scheme.Locations.OrderBy(x => x.Priority))
                    {
                        var dbLoc = locations.FirstOrDefault(l => l.LocationId == loc.LocationId);
                        if (dbLoc == null)
                        {
                            System.Console.WriteLine("    Location({0}) -> {1}  INVALID CONFIGURATION!", loc.Priority, loc.Type);
                        }
                        else
                        {
                            System.Console.WriteLine("    Location({0}) -> {1}  {2}({3})", loc.Priority, loc.Type, dbLoc.Name, dbLoc.LocationId);
                        }
                    }
                }
                System.Console.WriteLine();
            }
        }

        /// <summary>
        /// Split a value of the form "number-string" into string[] value, int x.
        /// Examples:
        /// 35-Enqueue => { "35", "Enqueue" }
        /// 35-Immediately => { "35", "Immediately" }
        /// </summary>
        /// <param name="value">The string to split.</param>
        /// <returns>array of strings where the second array entry may be optional</returns>
        private static string[] SplitLocation(string value)
        {
            // Only a trailing "-Enqueue" or "-Immediately", in any case, is split off, at the last
            // hyphen, so hyphens inside names survive. "Disk-A-Enqueue" gives ["Disk-A",
            // "Enqueue"], and "Disk-A" stays whole.
            if (value.EndsWith("-Enqueue", StringComparison.InvariantCultureIgnoreCase) ||
                value.EndsWith("-Immediately", StringComparison.InvariantCultureIgnoreCase))
            {
                var index = value.LastIndexOf('-');
                if (index < 0)
                {
                    return new string[] { value };
                }
                return new string[] { value.Substring(0, index), value.Substring(index + 1) };
            }
            return new string[] { value };
        }

        /// <summary>
        /// Fills a scheme from /Name, /SkipForExisting and /MinRetentionDays. It rebuilds the
        /// location list only when /Locations is present; otherwise the existing list is kept.
        /// </summary>
        private static void ReadSchemeFromCmd(CmdArguments cmd, HybridStoreScheme scheme, bool forUpdate, HsDbConnection dbConn)
        {
            cmd.SetValueStr("/Name", x => scheme.Name = x, forUpdate: forUpdate);
            cmd.SetValueStr("/SkipForExisting", x => scheme.SkipForExistingFile = BoolParse(x), "false", forUpdate: forUpdate);
            cmd.SetValueInt("/MinRetentionDays", x => scheme.MinRetentionDays = x, 0, forUpdate: forUpdate);


            // work with List instead of Array
            var newValues = scheme.Locations == null ? new HybridStoreScheme.Location[0].ToList() : scheme.Locations.ToList();
            string[] arguments = cmd.Arguments;
            // Index 0 holds the executable path, so a positive index means /Locations was given.
            var parIndex = cmd.IndexOf("/Locations");
            if (parIndex > 0)
            {
                newValues.Clear();
                string s;
                // Values run until the next argument that starts with "/". Each one is marked
                // used, so CheckArguments does not reject it.
                for (int i = parIndex + 1; i < arguments.Length; i++)
                {
                    s = arguments[i];
                    if (s.StartsWith("/"))
                    {
                        break;
                    }
                    cmd.MarkUsed(i);

                    var n = new HybridStoreScheme.Location();
                    var parts = SplitLocation(s);

                    n.Priority = 100 - newValues.Count; // inverts the order as passed on the cmd line both *-Immediately and *-Enqueue (in order as given)
                    var name = parts[0];
                    var loc = LocationFind(dbConn, name);
                    n.LocationId = loc.LocationId;
                    // Without a suffix the entry is saved as Immediately. Because SplitLocation
                    // splits off only the two known suffixes, parts[1] is always one of them.
                    n.Type = parts.Length > 1
                            ? (HybridStoreScheme.LocationSaveType)Enum.Parse(typeof(HybridStoreScheme.LocationSaveType), parts[1], true)
                            : HybridStoreScheme.LocationSaveType.Immediately;
                    newValues.Add(n);
                }
            }

            // A new scheme needs at least one location. An edit may end with an empty list when
            // /Locations is directly followed by another switch.
            if (newValues.Count == 0 && !forUpdate)
            {
                throw new Exception("No locations where specified for the new Scheme");
            }

            scheme.Locations = newValues.ToArray();
        }

        /// <summary>
        /// Deserializes a stored definition of type T. No data, a null result or a read error all
        /// give a new T, and a read error is also printed to standard error, so the result is never
        /// null.
        /// </summary>
        public static T? ReadLocationDefinition<T>(string name, byte[] data) where T : class, new()
        {
            if (data == null || data.Length == 0)
            {
                return new T();
            }
            else
            {
                name = name ?? string.Empty;
            }
            try
            {
                var xml = Utils.ReadXmlForStore<T>(name, data);
                if (xml == null) xml = new T();
                return xml;
            }
            catch (Exception x)
            {
                System.Console.Error.WriteLine("Error reading location {0}.\r\nReason: {1}", name, x.Message);
            }
            return new T();
        }

        /// <summary>
        /// EMC variant of ReadLocationDefinition, with the same fallbacks to a new settings object.
        /// </summary>
        public static EmcS3LocationSettings ReadLocationDefinitionEmc(string name, byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return new EmcS3LocationSettings();
            }
            else
            {
                name = name ?? string.Empty;
            }
            try
            {
                var xml = EmcS3LocationSettings.ReadEmcSettings(name, data);
                if (xml != null) return xml;
            }
            catch (Exception x)
            {
                System.Console.Error.WriteLine("Error reading location {0}.\r\nReason: {1}", name, x.Message);
            }
            return new EmcS3LocationSettings();
        }

        /// <summary>
        /// AWS variant of ReadLocationDefinition, with the same fallbacks to a new settings object.
        /// </summary>
        public static AwsS3LocationSettings ReadLocationDefinitionAws(string name, byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return new AwsS3LocationSettings();
            }
            else
            {
                name = name ?? string.Empty;
            }
            try
            {
                var xml = EmcS3LocationSettings.ReadAwsSettings(name, data);
                if (xml != null) return xml;
            }
            catch (Exception x)
            {
                System.Console.Error.WriteLine("Error reading location {0}.\r\nReason: {1}", name, x.Message);
            }
            return new AwsS3LocationSettings();
        }

        /// <summary>
        /// Reads the settings that every location type shares. ValueIfNull turns a missing value
        /// into "&lt;not found&gt;", so Enum.Parse fails with an ArgumentException that names it,
        /// and RunInCommandline reports that with the help hint.
        /// </summary>
        private static void ReadStdSettings(CmdArguments cmd, BaseLocationSettings settings, bool forUpdate)
        {
            cmd.SetValueStr("/ReadOnly", x => settings.ReadOnly = BoolParse(x), "false", forUpdate: forUpdate);
            cmd.SetValueStr("/Encryption", x => settings.Encryption = (EncryptionType)Enum.Parse(typeof(EncryptionType), ValueIfNull(x), true), EncryptionType.None.ToString(), forUpdate: forUpdate);
            cmd.SetValueStr("/EncryptionKey", x => settings.EncryptionKey = x, null, forUpdate: forUpdate);
            cmd.SetValueStr("/Compression", x => settings.Compression = (CompressionType)Enum.Parse(typeof(CompressionType), ValueIfNull(x), true), CompressionType.None.ToString(), forUpdate: forUpdate);
            cmd.SetValueStr("/CompressionExclude", x => settings.CompressionExcludeTypesAsString = x, null, forUpdate: forUpdate);
        }

        /// <summary>
        /// Accepts what bool.Parse accepts, such as "True" or " false ". Empty text throws
        /// ArgumentException, and any other text throws FormatException.
        /// </summary>
        private static bool BoolParse(string value)
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentException("Value is empty");
            return bool.Parse(value);
        }
        /// <summary>
        /// Parsing ignores case, and Enum.Parse also accepts numeric text such as "1".
        /// </summary>
        private static TEnum EnumParse<TEnum>(string value) where TEnum:struct
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentException("Value is empty");

            return Enum.Parse<TEnum>(value, true);
        }

        private static string ValueIfNull(string value)
        {
            return value ?? "<not found>";
        }

        /// <summary>
        /// Name and type are set first, because the type picks the branch and the name labels read
        /// errors. Each branch starts from the stored definition, lets the switches change it, and
        /// serializes the result back into LocationDef.
        /// </summary>
        private static void ReadLocationFromCmd(CmdArguments cmd, HybridStoreLocation loc, bool forUpdate)
        {
            cmd.SetValueStr("/Name", x => loc.Name = x, forUpdate: forUpdate);
            cmd.SetValueStr("/LocationType", x => loc.LocationType = x, "FilePathLocation", forUpdate: forUpdate);

            // FilePathLocation, CenteraLocation and TivoliLocation must match in case here, while
            // the two S3 types ignore case; any other type throws.
            if (string.Equals(loc.LocationType, "FilePathLocation", StringComparison.InvariantCulture))
            {
                var settings = ReadLocationDefinition<HsLocation.FilePathLocationSettings>(loc.Name, loc.LocationDef) ?? new();

                ReadStdSettings(cmd, settings, forUpdate);
                // Paths may be separated by ';' or ','.
                cmd.SetValueStr("/Paths", x => settings.Paths = SplitAndTrim(x ?? "", ';', ','), forUpdate: forUpdate);
                cmd.SetValueStr("/RetentionType", x => settings.RetentionType = (HsLocation.FilePathRetention)Enum.Parse(typeof(HsLocation.FilePathRetention), ValueIfNull(x), true), HsLocation.FilePathRetention.none.ToString(), forUpdate: forUpdate);
                cmd.SetValueStr("/UserName", x => settings.UserName = x, null, forUpdate: forUpdate);
                cmd.SetValueStr("/UserPass", x => settings.UserPassDecrypted = x, null, forUpdate: forUpdate);

                loc.LocationDef = Utils.WriteXmlData<HsLocation.FilePathLocationSettings>(settings);
            }
            else if (string.Equals(loc.LocationType, "CenteraLocation", StringComparison.InvariantCulture))
            {
                var settings = ReadLocationDefinition<HsLocation.CenteraLocationSettings>(loc.Name, loc.LocationDef) ?? new();

                ReadStdSettings(cmd, settings, forUpdate);
                cmd.SetValueStr("/Addresses", x => settings.Addresses = SplitAndTrim(x ?? "", ';', ','), forUpdate: forUpdate);
                cmd.SetValueStr("/Authentication", x => settings.Authentication = x, null, forUpdate: forUpdate);
                // EmbeddedBlobs must be an integer. Missing text becomes "<not found>", and
                // int.Parse then throws FormatException.
                cmd.SetValueStr("/EmbeddedBlobs", x => settings.EmbeddedBlobs = int.Parse(ValueIfNull(x)), "0", forUpdate: forUpdate);

                loc.LocationDef = Utils.WriteXmlData<HsLocation.CenteraLocationSettings>(settings);
            }
            else if (string.Equals(loc.LocationType, "TivoliLocation", StringComparison.InvariantCulture))
            {
                var settings = ReadLocationDefinition<HsLocation.TsmLocationSettings>(loc.Name, loc.LocationDef) ?? new();
                ReadStdSettings(cmd, settings, forUpdate);

                cmd.SetValueStr("/DsmiDir", x => settings.DsmiDir = x, null, forUpdate: forUpdate);
                cmd.SetValueStr("/DsmiConfig", x => settings.DsmiConfig = x, null, forUpdate: forUpdate);
                cmd.SetValueStr("/DsmiLog", x => settings.DsmiLog = x, null, forUpdate: forUpdate);
                // Tivoli defaults are the log file HybridStore.txt, the machine name as client
                // node, the management class STANDARD, and the file space directory HS.
                cmd.SetValueStr("/LogName", x => settings.LogName = x, "HybridStore.txt", forUpdate: forUpdate);
                cmd.SetValueStr("/ClientNodeName", x => settings.ClientNodeName = x, System.Environment.MachineName, forUpdate: forUpdate);
                cmd.SetValueStr("/ManagmentClass", x => settings.ManagmentClass = x, "STANDARD", forUpdate: forUpdate);
                cmd.SetValueStr("/Options", x => settings.Options = x, null, forUpdate: forUpdate);
                cmd.SetValueStr("/UserName", x => settings.UserName = x, null, forUpdate: forUpdate);
                cmd.SetValueStr("/UserPass", x => settings.UserPassDecrypted = x, null, forUpdate: forUpdate);
                cmd.SetValueStr("/FileSpaceDirectory", x => settings.FileSpaceDirectory = x, "HS", forUpdate: forUpdate);
                cmd.SetValueStr("/LegacyMode", x => settings.LegacyMode = BoolParse(x), "false", forUpdate: forUpdate);
                cmd.SetValueStr("/ArchiveSetRetentionActivate", x => settings.ArchiveSetRetentionActivate = BoolParse(x), "false", forUpdate: forUpdate);
                cmd.SetValueStr("/ArchiveSetRetentionHold", x => settings.ArchiveSetRetentionHold = BoolParse(x), "true", forUpdate: forUpdate);
                cmd.SetValueStr("/DataRetentionModeOff", x => settings.DataRetentionModeOff = BoolParse(x), "false", forUpdate: forUpdate);
                loc.LocationDef = Utils.WriteXmlData<HsLocation.TsmLocationSettings>(settings);
            }
            else if (string.Equals(loc.LocationType, "AmazonS3Location", StringComparison.InvariantCultureIgnoreCase))
            {
                var settings = ReadLocationDefinitionAws(loc.Name, loc.LocationDef);

                ReadStdSettings(cmd, settings, forUpdate);
                cmd.SetValueStr("/Address", x => settings.Address = x, null, forUpdate: forUpdate);
                cmd.SetValueStr("/AccessKey", x => settings.AccessKey = x, null, forUpdate: forUpdate);
                cmd.SetValueStr("/SecretKey", x => settings.SecretKey = x, null, forUpdate: forUpdate);
                cmd.SetValueStr("/Bucket", x => settings.Bucket = x, null, forUpdate: forUpdate);
                cmd.SetValueStr("/SkipBucketCheck", x => settings.SkipBucketCheck = BoolParse(x), defaultValue: "false", forUpdate: forUpdate);
                cmd.SetValueStr("/ForcePathStyle", x => settings.ForcePathStyle = BoolParse(x), defaultValue: "false", forUpdate: forUpdate);
                cmd.SetValueStr("/EncryptionMethod", x => settings.EncryptionCustomerMethodValue = (ServerSideEncryption)Enum.Parse(typeof(ServerSideEncryption), ValueIfNull(x), true), defaultValue: ServerSideEncryption.None.ToString(), forUpdate: forUpdate);
                cmd.SetValueStr("/EncryptionKey", x => settings.EncryptionCustomerProvidedKey = x, null, forUpdate: forUpdate);
                cmd.SetValueStr("/ETagCheck", x => settings.ETagCheck = EnumParse<OptionValue>(x), defaultValue: nameof(OptionValue.Auto), forUpdate: forUpdate);
                cmd.SetValueStr("/ChecksumAlgorithm", x => settings.ChecksumAlgorithm = EnumParse<S3ChecksumAlgorithm>(x), defaultValue: nameof(S3ChecksumAlgorithm.None), forUpdate: forUpdate);
                cmd.SetValueStr("/ObjectLockMode", x => settings.ObjectLockMode = x, null, forUpdate: forUpdate);
                
                loc.LocationDef = Utils.WriteXmlData<AwsS3LocationSettings>(settings);
            }
            else if (string.Equals(loc.LocationType, "EmcS3Location", StringComparison.InvariantCultureIgnoreCase))
            {
                var settings = ReadLocationDefinitionEmc(loc.Name, loc.LocationDef);
                ReadStdSettings(cmd, settings, forUpdate);
                cmd.SetValueStr("/Address", x => settings.Address = x, null, forUpdate: forUpdate);
                cmd.SetValueStr("/AccessKey", x => settings.AccessKey = x, null, forUpdate: forUpdate);
                cmd.SetValueStr("/SecretKey", x => settings.SecretKey = x, null, forUpdate: forUpdate);
                cmd.SetValueStr("/Bucket", x => settings.Bucket = x, null, forUpdate: forUpdate);
                cmd.SetValueStr("/SkipBucketCheck", x => settings.SkipBucketCheck = BoolParse(x), defaultValue: "false", forUpdate: forUpdate);
                cmd.SetValueStr("/ForcePathStyle", x => settings.ForcePathStyle = BoolParse(x), defaultValue: "false", forUpdate: forUpdate);
                cmd.SetValueStr("/EncryptionMethod", x => settings.EncryptionCustomerMethodValue = (ServerSideEncryption)Enum.Parse(typeof(ServerSideEncryption), ValueIfNull(x), true), defaultValue: ServerSideEncryption.None.ToString(), forUpdate: forUpdate);
                cmd.SetValueStr("/EncryptionKey", x => settings.EncryptionCustomerProvidedKey = x, null, forUpdate: forUpdate);
                cmd.SetValueStr("/ETagCheck", x => settings.ETagCheck = EnumParse<OptionValue>(x), defaultValue: nameof(OptionValue.Auto), forUpdate: forUpdate);
                cmd.SetValueStr("/RetentionChangeType", x => settings.RetentionChangeType = (RetentionChange)Enum.Parse(typeof(RetentionChange), ValueIfNull(x), true), defaultValue: RetentionChange.Ignore.ToString(), forUpdate: forUpdate);
                loc.LocationDef = Utils.WriteXmlData<EmcS3LocationSettings>(settings);

            }
            else
            {
                // An unknown type ends the command with exit code 1 through the general catch in
                // RunInCommandline.
                throw new Exception(string.Format("Unknown Location Type ({0})", loc.LocationType));
            }
        }
    }
}
