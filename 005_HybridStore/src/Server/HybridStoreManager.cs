/*
 * Hosts a multi-tenant file store behind CoreWCF and gRPC endpoints. Each configured tenant gets
 * one store instance, and every client GUID maps to one tenant plus a rights mask. Construction
 * validates the license, then LoadConfig builds the tenant table and the client table. Each
 * request then looks up its client, checks the required right, initializes the tenant under a lock
 * if needed, and forwards the call to the store. Admin operations change the in-memory settings
 * and, through IWritableOptions, the persisted settings and an exported legacy config file.
 * Failures are logged and leave as FaultException<HybridStoreFault>, and the gRPC methods wrap the
 * WCF-style methods.
 */
namespace HybridStore.Server
{
    using System;
    using System.IO;
    using System.Security.Principal;
    using System.Security;
    using CoreWCF;
    using CoreWCF.Configuration;
    using System.Collections.Generic;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Security.Cryptography;
    using System.Diagnostics;
    using HybridStore.API;
    using HybridStore.Server.DB;
    using System.ComponentModel.Design;

    using System.Threading.Tasks;
    using gRPC = HybridStore.API.gRPC;
    using Microsoft.Extensions.Options;
    using HybridStore.API.Config;
    using HybridStore.API.Settings;
    using HybridStoreEndpoint = HybridStore.API.Settings.HybridStoreEndpoint;
    using HybridStoreInstance = HybridStore.API.Settings.HybridStoreInstance;
    using HybridStoreUser = HybridStore.API.Settings.HybridStoreUser;
    using Microsoft.Extensions.Configuration;
    using Pam.License;
    using Pam.PamStopWatch;
    using Pam.Archive;
    using Pam.DB;
    using Serilog.Events;
    using CallContext = ProtoBuf.Grpc.CallContext;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.DependencyInjection;

    /// <summary>
    /// One instance serves every call, and calls may run in parallel. The client and tenant tables,
    /// the tenant status fields and the license counters are therefore reached from many threads at
    /// once. LicenseProvider ties LicenseManager.Validate in Init and CheckLicense to
    /// PamLicenseProvider.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    [System.ComponentModel.LicenseProvider(typeof(PamLicenseProvider))]
    public class HybridStoreManager : IHybridStore, IHybridStoreConfig, gRPC.IHybridStore
    {
        /// <summary>
        /// A helper class to combine a HybridStore instance, the used configuration and status
        /// </summary>
        class HsTenantInstance
        {
            /// <summary>
            /// Starts as NotSet. CreateHybridStoreInstance sets it to InitOK or Error, and
            /// InitHybridStoreInstance runs Init again whenever it is anything but InitOK.
            /// </summary>
            public HsInstanceStatus status = HsInstanceStatus.NotSet;
            /// <summary>
            /// Holds either a HybridStoreServer or, for the reserved fake tenant id, a
            /// HybridStoreFake. Only a HybridStoreServer is shut down by Close and accepted by
            /// GetHsServer.
            /// </summary>
            public required IHybridStoreServer store;
            /// <summary>
            /// Kept with the store so a tenant whose Init failed can be initialized again later
            /// with the same settings.
            /// </summary>
            public required HybridStoreInstance config;
        }

        /// <summary>
        /// Information about a client instance
        /// </summary>
        class HybridStoreForUser
        {
            public Guid userId;             // GUID of the user (client instance)
            /// <summary>
            /// Compared with HasFlag, so a request passes only when every bit of the required right
            /// is also set here.
            /// </summary>
            public HybridStoreRights right;  // the rights of this user (client instance)
            /// <summary>
            /// Several users share one HsTenantInstance object, so a status change made through one
            /// user's request is seen by all users of that tenant.
            /// </summary>
            public required HsTenantInstance store;       // the tenant instance for this user (client instance)
        }

        /// <summary>
        /// Initialization state of a tenant instance
        /// </summary>
        private enum HsInstanceStatus
        {
            NotSet,
            /// <summary>
            /// Init threw. The store object stays registered, and Init is tried again on the next
            /// request that needs the tenant.
            /// </summary>
            Error,
            InitOK
        }

        /// <summary>
        /// The global HybridStore logger instance
        /// </summary>
        private readonly Serilog.ILogger log;
        /// <summary>
        /// Stopwatch logger handed to each PamStopWatch, so every public store operation is timed
        /// together with its key arguments.
        /// </summary>
        private readonly SwLog swLog;
        /// <summary>
        /// The in-memory settings. AdminCreateTenant and the tenant-user methods change this object
        /// in place, and the admin listing methods read it. It is separate from the copy persisted
        /// through IWritableOptions, which those methods update alongside it.
        /// </summary>
        private readonly HybridStoreSettings settings;
        /// <summary>
        /// Used to open service scopes that resolve IWritableOptions. When it is null, admin
        /// changes stay in memory only and a warning is logged instead.
        /// </summary>
        private readonly IHost host;

        /// <summary>
        /// Maps tenant id to instance. It is declared as IDictionary but is only ever assigned a
        /// ConcurrentDictionary. LoadConfig replaces the whole table instead of clearing it.
        /// </summary>
        IDictionary<Guid, HsTenantInstance> hsInstances = new ConcurrentDictionary<Guid, HsTenantInstance>();
        /// <summary>
        /// Maps client GUID to user entry. It holds every configured user plus one admin entry per
        /// tenant, keyed by the tenant id. CreateHybridStoreInstance and the tenant-user methods
        /// write to it without taking the creation lock.
        /// </summary>
        IDictionary<Guid, HybridStoreForUser> hsClientInstances = new ConcurrentDictionary<Guid, HybridStoreForUser>();
        /// <summary>
        /// Taken by InitHybridStoreInstance around lazy Init and by Close around both shutdown
        /// passes, so these two never run at the same time.
        /// </summary>
        object hsInstancesCreationLock = new object();

        /// <summary>
        /// Initialize the manger DI
        /// </summary>
        /// <param name="options"></param>
        public HybridStoreManager(IOptions<HybridStoreSettings> options, Microsoft.Extensions.Hosting.IHost host)
        {
            (log, swLog) = LogHelper.CreateLogger("HybridStore.Server.HybridStoreManager");

            // The options value is read once and the object is kept. Admin operations later change
            // this same object in place.
            this.settings = options.Value;
            this.host = host;

            // Takes the service name from a '/name=' command-line argument, or null when there is
            // none. Init passes it on to build default endpoints.
            var name = ServiceNameExtension(Environment.GetCommandLineArgs());
            // Init runs inside the constructor, so a license failure makes construction itself
            // throw.
            this.Init(name);
        }
        /// <summary>
        /// Initialize the manger standall
        /// </summary>
        /// <param name="settings"></param>
        public HybridStoreManager(HybridStoreSettings settings, IHost host, string name)
        {
            (log, swLog) = LogHelper.CreateLogger("HybridStore.Server.HybridStoreManager");
            this.settings = settings;
            this.host = host;

            // Same steps as the DI constructor, except that the caller supplies the settings and
            // the service name directly.
            this.Init(name);
        }

        /// <summary>
        /// Common inialization
        /// </summary>
        /// <param name="name"></param>
        private void Init(string? name)
        {
            try
            {
                // LicenseManager.Validate goes through the PamLicenseProvider declared on the
                // class. CheckLicense then requires an allowed computer and one of the accepted
                // modules.
                var lic = LicenseManager.Validate(typeof(HybridStoreManager), this);
                CheckLicense(lic as PamLicense);
            }
            catch (Exception ex)
            {
                log.Fatal("License Error", ex);
                // The original exception is logged above. The caller receives a plain Exception
                // that carries only its message.
                throw new Exception(ex.Message);
            }

            // Defaults are used only when no connection is configured at all. A non-empty list is
            // left untouched.
            if (settings.Connections == null || settings.Connections.Count == 0)
            {
                settings.Connections = HybridStoreEndpoint.GetDefaultEndpoints(name);
            }

            // The license check runs first, so no tenant store is opened in an unlicensed process.
            LoadConfig();
        }

        /// <summary>
        /// Callback on config file changes!
        /// </summary>
        void configLoader_ConfigChanged()
        {
            // A config change is only logged. The running tenants and users stay as LoadConfig
            // built them.
            log.Information("Ignore change of config file");
        }

        /// <summary>
        /// Load the new configuration and start/stop store instances as necessary
        /// </summary>
        private void LoadConfig()
        {
            // create new dictionaries
            var newHsInstances = new ConcurrentDictionary<Guid, HsTenantInstance>();
            // Building into fresh dictionaries and swapping them in at the end means readers see
            // either the old tables or the complete new ones, never a half-filled table.
            var newHsClientInstances = new ConcurrentDictionary<Guid, HybridStoreForUser>();

            if (settings.HybridStoreTenants != null)
            {
                foreach (var hsConfig in settings.HybridStoreTenants)
                {
                    try
                    {
                        // An exception for one tenant is logged and skipped, so the remaining
                        // tenants still load. Init failures are already caught inside
                        // CreateHybridStoreInstance and do not reach this catch.
                        CreateHybridStoreInstance(newHsInstances, newHsClientInstances, hsConfig);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex, "Unable to start HybridStore instance for Tenant {TenantId}, {ErrorMessage}", hsConfig.Id, ex.Message);
                    }
                }
            }

            // Both references are replaced without the creation lock. Instances in the previous
            // tables are not shut down here.
            hsInstances = newHsInstances;
            hsClientInstances = newHsClientInstances;
        }

        /// <summary>
        /// Create an instance of the HybridStore Server and add it to the lists
        /// </summary>
        /// <param name="newHsInstances"></param>
        /// <param name="newHsClientInstances"></param>
        /// <param name="hsConfig"></param>
        /// <returns></returns>
        HsTenantInstance CreateHybridStoreInstance(IDictionary<Guid, HsTenantInstance> newHsInstances, IDictionary<Guid, HybridStoreForUser> newHsClientInstances, HybridStoreInstance hsConfig)
        {
            // Builds the tenant entry, then registers each configured user and one admin entry
            // keyed by the tenant id. The target dictionaries are either the fresh ones from
            // LoadConfig or the live ones passed by AdminCreateTenant and TenantDatabaseUpdate.
            HsTenantInstance tenInst;
            // The reserved fake tenant id gets a HybridStoreFake. It is marked InitOK at once and
            // never goes through Init.
            if (hsConfig.Id == HybridStoreFake.Tenant)
            {
                // A null or empty TempDirectory falls back to the system temp path.
                var fake = new HybridStoreFake
                {
                    RootDir = String.IsNullOrEmpty(hsConfig.TempDirectory) ? Path.GetTempPath() : hsConfig.TempDirectory
                };

                tenInst = new HsTenantInstance
                {
                    store = fake,
                    config = hsConfig,
                    status = HsInstanceStatus.InitOK
                };
            }
            else
            {
                // The real server is created and registered even when Init fails below, so later
                // requests can retry Init through InitHybridStoreInstance.
                var hs = new HybridStoreServer();
                tenInst = new HsTenantInstance
                {
                    store = hs,
                    config = hsConfig
                };

                try
                {
                    // The cache time is set before Init is called.
                    hs.SetCacheTime(hsConfig.CacheTime);
                    // The name falls back to the tenant id as text, and the scheme falls back to
                    // 'hs'. AllowJobs comes straight from the config here; InitHybridStoreInstance
                    // instead combines it with the license result.
                    hs.Init(hsConfig.Name ?? hsConfig.Id.ToString(), hsConfig.TempDirectory, hsConfig.DbType, hsConfig.DbScheme ?? "hs", hsConfig.MakeConnectionString(), hsConfig.AllowJobs, hsConfig.ReadOnly, hsConfig.DisableSingleInstance);
                    tenInst.status = HsInstanceStatus.InitOK;
                }
                catch (Exception ex)
                {
                    // Error status keeps the tenant registered. The exception is only logged, so
                    // LoadConfig and AdminCreateTenant carry on.
                    tenInst.status = HsInstanceStatus.Error;
                    log.Error(ex, "Unable to start a HybridStore instance {Name} (Tenant: {TenantId}). {ErrorMessage}", hsConfig.Name, hsConfig.Id, ex);
                }
            }

            // Assigning through the indexer replaces any existing entry for the same tenant id.
            newHsInstances[hsConfig.Id] = tenInst;

            // Mask with every bit set except Write and Delete. Example: a user with
            // Write|ReadStorage keeps only ReadStorage after ANDing with it.
            var readOnly = (HybridStoreRights)~(HybridStoreRights.Write | HybridStoreRights.Delete);
            foreach (var user in hsConfig.Users)
            {
                if (hsConfig.ReadOnly)
                {
                    // This changes the Rights of the configuration object itself. The stripped
                    // rights therefore also appear in TenantUserList and AdminGetTenant.
                    user.Rights &= readOnly;
                }
                // A GUID that is already registered, by another tenant or earlier in this list, is
                // overwritten, so the last registration wins.
                newHsClientInstances[user.Guid] = new HybridStoreForUser
                {
                    userId = user.Guid,
                    right = user.Rights,
                    store = tenInst
                };
            }

            // The tenant id itself acts as an admin client with all rights. On a read-only tenant,
            // Write and Delete are removed.
            var adminRigths = HybridStoreRights.All;
            if (hsConfig.ReadOnly)
            {
                adminRigths &= readOnly;
            }

            // Written after the user loop, so a user configured with the tenant's own id is
            // replaced by this admin entry.
            newHsClientInstances[hsConfig.Id] = new HybridStoreForUser
            {
                userId = hsConfig.Id,
                right = adminRigths,
                store = tenInst
            };

            return tenInst;
        }

        /// <summary>
        /// The server should be closed
        /// </summary>
        public void Close()
        {
            // The lock is held across both passes, so InitHybridStoreInstance cannot start a store
            // while shutdown is in progress.
            lock (hsInstancesCreationLock)
            {
                // The first pass only requests shutdown of every server, so they all begin
                // stopping before any wait. The 'as' cast skips fake stores. A tenant that throws
                // is logged and the loop goes on.
                foreach (var tenant in hsInstances)
                {
                    LogMessage(LogLevel.Info, "Shutting down {0}...", tenant.Key);
                    try
                    {
                        (tenant.Value.store as HybridStoreServer)?.ShutDown();
                    }
                    catch (Exception ex)
                    {
                        LogMessage(LogLevel.Warn, "Error shutting down {0}: {1}", tenant.Key, ex);
                    }
                }
                // The second pass waits for each server in turn. A server that already failed in
                // the first pass is still asked here.
                foreach (var tenant in hsInstances)
                {
                    LogMessage(LogLevel.Info, "Shutting down {0} (and wait)", tenant.Key);
                    try
                    {
                        (tenant.Value.store as HybridStoreServer)?.ShutDownAndWait();
                    }
                    catch (Exception ex)
                    {
                        LogMessage(LogLevel.Warn, "Error shutting down {0}: {1}", tenant.Key, ex);
                    }
                }
            }
        }
        
        public string? AddEndpoint(IServiceBuilder sh, CoreWCF.Description.ServiceMetadataBehavior smb, HybridStoreEndpoint conn)
        {
            string address = conn.AddressExpanded;
            string addressConfig = address + "/config";
            bool secure = conn.Secure;
            bool allowConfig = conn.AllowConfig;
            int timeOutMinutes = conn.WcfTimeOut;

            // Logged before the empty check, so an empty address is still recorded together with
            // its flags.
            LogMessage(LogLevel.Info, "AddEndpoint: Url: '{0}', Security: {1}, Config: {2}, TimeOut: {3} minutes", address, secure ? "on" : "off", allowConfig ? "on" : "off", timeOutMinutes);

            if (String.IsNullOrEmpty(address))
            {
                LogMessage(LogLevel.Error, "AddEndpoint: No address defined!");
                return null;
            }

            // Prefixes are compared case-insensitively. The secure flag is used only by the
            // named-pipe and TCP bindings; http gets a plain binding and https an HTTPS binding
            // whatever the flag says.
            if (address.StartsWith("net.pipe:", StringComparison.InvariantCultureIgnoreCase))
            {
                sh.AddServiceEndpoint<HybridStoreManager, IHybridStore>(HybridStoreConnection.CreateNamedPipeBinding(secure, timeOutMinutes), address);
                if (allowConfig)
                    sh.AddServiceEndpoint<HybridStoreManager, IHybridStoreConfig>(HybridStoreConnection.CreateNamedPipeBinding(secure, timeOutMinutes), addressConfig);

                return address;
            }

            if (address.StartsWith("http:", StringComparison.InvariantCultureIgnoreCase))
            {
                sh.AddServiceEndpoint<HybridStoreManager, IHybridStore>(HybridStoreConnection.CreateBasicHttpBinding(timeOutMinutes), address);
                if (allowConfig)
                    sh.AddServiceEndpoint<HybridStoreManager, IHybridStoreConfig>(HybridStoreConnection.CreateBasicHttpBinding(timeOutMinutes), addressConfig);
                return address;
            }

            if (address.StartsWith("https:", StringComparison.InvariantCultureIgnoreCase))
            {
                sh.AddServiceEndpoint<HybridStoreManager, IHybridStore>(HybridStoreConnection.CreateBasicHttpsBinding(timeOutMinutes), address);
                if (allowConfig)
                    sh.AddServiceEndpoint<HybridStoreManager, IHybridStoreConfig>(HybridStoreConnection.CreateBasicHttpsBinding(timeOutMinutes), addressConfig);
                return address;
            }

            if (address.StartsWith("net.tcp:", StringComparison.InvariantCultureIgnoreCase))
            {
                sh.AddServiceEndpoint<HybridStoreManager, IHybridStore>(HybridStoreConnection.CreateNetTcpBinding(secure, timeOutMinutes), address);
                if (allowConfig)
                    sh.AddServiceEndpoint<HybridStoreManager, IHybridStoreConfig>(HybridStoreConnection.CreateNetTcpBinding(secure, timeOutMinutes), addressConfig);
                return address;
            }

            return null;
        }


        /// <summary>
        /// Find the right HybridStore instance and returns the interface
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="requiredRight">the required right to use the instance</param>
        /// <param name="createFault"></param>
        /// <returns></returns>
        IHybridStore GetStoreInstance(string guid, HybridStoreRights requiredRight, bool createFault = false)
        {
            // Text that is not a GUID is reported as an unknown user, the same status as a
            // well-formed GUID that is not registered.
            if (Guid.TryParse(guid, out Guid userId))
                return GetStoreInstance(userId, requiredRight, createFault);

            var msg = String.Format("The client user '{0}' is not known!", guid);
            // createFault chooses between a logged FaultException returned straight to the caller
            // and a HybridStoreException that a catch block converts later.
            if (createFault)
                throw LogAndCreateFault(HybridStoreStatus.UnknownTenantOrUser, msg);
            else
                throw new HybridStoreException(HybridStoreStatus.UnknownTenantOrUser, msg);
        }

        HsTenantInstance GetHsTenantInstance(Guid guid, HybridStoreRights requiredRight, bool createFault = false)
        {
            // TryGetValue reads the current table. After a swap by LoadConfig, the next lookup
            // sees the new table.
            if (!hsClientInstances.TryGetValue(guid, out HybridStoreForUser? user))
            {
                var msg = String.Format("The client user '{0}' is not known!", guid);
                if (createFault)
                    throw LogAndCreateFault(HybridStoreStatus.UnknownTenantOrUser, msg);
                else
                    throw new HybridStoreException(HybridStoreStatus.UnknownTenantOrUser, msg);
            }

            // HasFlag needs every bit of requiredRight. Example: a user holding only ReadStorage
            // fails a Write check, and AdminAll passes only when all of its bits are held.
            if (!user.right.HasFlag(requiredRight))
            {
                var msg = String.Format("The client user '{0}' does not have the required right {1}!", guid, requiredRight);
                if (createFault)
                    throw LogAndCreateFault(HybridStoreStatus.NotAllowed, msg);
                else
                    throw new HybridStoreException(HybridStoreStatus.NotAllowed, msg);
            }

            // Returns the shared tenant entry even when its status is Error. Callers that need a
            // working store go through InitHybridStoreInstance.
            return user.store;
        }

        public IHybridStore GetStoreInstance(Guid guid, HybridStoreRights requiredRight, bool createFault = false)
        {
            // The lookup always uses createFault false. Failures therefore arrive as
            // HybridStoreException, and each public operation turns them into a fault tagged with
            // its own operation code.
            var hsInst = GetHsTenantInstance(guid, requiredRight, false);
            return InitHybridStoreInstance(hsInst);
        }

        /// <summary>
        /// Try to init the database instance, thread save
        /// </summary>
        /// <param name="hsInst"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private IHybridStoreServer InitHybridStoreInstance(HsTenantInstance hsInst)
        {
            // Fast path without the lock once the tenant is running.
            if(hsInst.status == HsInstanceStatus.InitOK)
                return hsInst.store;

            // Users are never deleted, but the instances are!
            lock (hsInstancesCreationLock)
            {
                // Rechecked inside the lock, because another thread may have finished Init while
                // this one was waiting.
                if (hsInst.status != HsInstanceStatus.InitOK)
                {
                    // A null config gives ConfigIntegrityError before any Init is attempted.
                    var config = hsInst.config ?? throw new HybridStoreException(HybridStoreStatus.ConfigIntegrityError, "The HybridStore configuration is not set!");
                    try
                    {
                        // Jobs are enabled only when both the read-path license check and the
                        // tenant's AllowJobs are true. VerifyLicense can itself throw; that lands
                        // in the catch below and marks the tenant Error.
                        bool allowJobs = VerifyLicense(true) && config.AllowJobs;
                        hsInst.store.Init(config.Name ?? config.Id.ToString(), config.TempDirectory, config.DbType, config.DbScheme ?? "hs", config.MakeConnectionString(), allowJobs, config.ReadOnly, config.DisableSingleInstance);
                        hsInst.status = HsInstanceStatus.InitOK;
                    }
                    catch (Exception ex)
                    {
                        // Error status means the next request tries again. The caller gets a plain
                        // Exception whose message names the tenant and the cause.
                        hsInst.status = HsInstanceStatus.Error;
                        log.Error(ex, "Unable to start a HybridStore instance {Name} (Tenant: {TenantId}). {ErrorMessage}", config.Name, config.Id, ex);
                        throw new Exception($"The HybridStore {config.Name} (Tenant: {config.Id}) could not be initialized. {ex.Message}");
                    }
                }
            }
            // Returned outside the lock. After a successful Init, every later caller takes the
            // fast path.
            return hsInst.store;
        }

        /// <summary>
        /// Find the right HybridStore instance and returns the interface
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="rightList"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}">Thrown if the client GUID does not exists</exception>
        private IHybridStore GetStoreInstanceAnyRight(Guid guid, params HybridStoreRights[] rightList)
        {
            // Unlike GetHsTenantInstance, this method always reports failures as a logged fault.
            HybridStoreForUser? user = null;
            if (!hsClientInstances.TryGetValue(guid, out user))
                throw LogAndCreateFault(HybridStoreStatus.UnknownTenantOrUser, string.Format("The tenant user {0} is not known!", guid));

            // check rights
            foreach (var right in rightList)
            {
                // The first right in the list that the user holds is enough to get the initialized
                // store.
                if (user.right.HasFlag(right))
                    return InitHybridStoreInstance(user.store);
            }
            // The rights are ORed together only for the error message. An empty list gives 0 and
            // still ends in NotAllowed.
            HybridStoreRights rightSum = 0;
            foreach (var right in rightList)
            {
                rightSum |= right;
            }

            throw  LogAndCreateFault(HybridStoreStatus.NotAllowed, string.Format("The tenant user {0} does not have any of the required rights {1}!", guid, rightSum));
        }

        /// <summary>
        /// Find the matching tenant configuration
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        HybridStoreInstance GetTenantConfig(Guid guid, HybridStoreSettings? settings = null)
        {
            // Defaults to the live settings. The Update callbacks pass the writable copy so the
            // same search runs on the persisted settings.
            settings ??= this.settings;
            if (settings.HybridStoreTenants != null)
                foreach (var tenant in settings.HybridStoreTenants)
                {
                    // The first tenant with a matching id is returned.
                    if (tenant.Id == guid)
                        return tenant;
                }

            // A missing tenant is reported as NotAllowed for AdminAll, not as an unknown tenant.
            throw LogAndCreateFault(HybridStoreStatus.NotAllowed, string.Format("The client user '{0}' does not have the required right {1}!", guid, HybridStoreRights.AdminAll));
        }

        /// <summary>
        /// Find the matching HS server instance
        /// </summary>
        /// <param name="clientId"></param>
        /// <returns>The matching server instance</returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        HybridStoreServer GetHsServer(Guid clientId)
        {
            // Requires AdminAll and initializes the tenant if needed. A HybridStoreFake is not a
            // HybridStoreServer, so it is refused with ConfigInvalidError.
            if (GetStoreInstance(clientId, HybridStoreRights.AdminAll) is not HybridStoreServer hs)
                throw LogAndCreateFault(HybridStoreStatus.ConfigInvalidError, "The hybrid store for client '{0}' can not be configured!", clientId);

            return hs;
        }

        /// <summary>
        /// Write data to the store
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public HsWriteResponse WriteFile(HsWriteRequest info)
        {
            // The stopwatch spans the license check, the lookup and the store call. Its label
            // names the arguments logged with it.
            using (new PamStopWatch(swLog, $"WriteFile(Client, Scheme, Size)", info.ClientId, info.Scheme, info.Size))
            {
                try
                {
                    // Write path: an overdue license or a reached file limit throws here, before
                    // the store is touched.
                    VerifyLicense(false);
                    // The name is normalized on the request object itself before the store sees
                    // it.
                    info.Name = CorrectFileName(info.Name);
                    return GetStoreInstance(info.ClientId, HybridStoreRights.Write).WriteFile(info);
                }
                catch (HybridStoreException hsEx)
                {
                    // A HybridStoreException keeps its own status. Any other exception goes
                    // through the generic path with writeFile as the operation.
                    throw LogAndCreateFault(hsEx, HybridStoreOperation.writeFile);
                }
                catch (Exception ex)
                {
                    throw LogAndCreateFault(ex, HybridStoreOperation.writeFile);
                }
            }
        }

        /// <summary>
        /// Read a files information and data from the store
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public HsReadResponse ReadFile(HsReadRequest info)
        {
            using (new PamStopWatch(swLog, $"ReadFile(Client, Id)", info.ClientId, info.Id))
            {
                try
                {
                    // Read path: VerifyLicense(true) does not throw on an overdue license or a
                    // reached file limit, and its result is not consulted here. Only an invalid
                    // license, a missing module or a failing count stops the read.
                    VerifyLicense(true);
                    // ReadStorage is enough. The store's response is passed straight back,
                    // including any data stream it holds.
                    return GetStoreInstance(info.ClientId, HybridStoreRights.ReadStorage).ReadFile(info);
                }
                catch (HybridStoreException hsEx)
                {
                    throw LogAndCreateFault(hsEx, HybridStoreOperation.readFile);
                }
                catch (Exception ex)
                {
                    throw LogAndCreateFault(ex, HybridStoreOperation.readFile);
                }
            }
        }

        /// <summary>
        /// Read a range of a file
        /// </summary>
        /// <param name="rangeInfo"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public HsReadRangeResponse ReadFileRange(HsReadRangeRequest rangeInfo)
        {
            using (new PamStopWatch(swLog, $"ReadFileRange(Client, Id, pos, length)", rangeInfo.ClientId, rangeInfo.Id, rangeInfo.Position, rangeInfo.Length))
            {
                try
                {
                    VerifyLicense(true);
                    // Same license rule and right as ReadFile, and faults are tagged readFile as
                    // well.
                    return GetStoreInstance(rangeInfo.ClientId, HybridStoreRights.ReadStorage).ReadFileRange(rangeInfo);
                }
                catch (HybridStoreException hsEx)
                {
                    throw LogAndCreateFault(hsEx, HybridStoreOperation.readFile);
                }
                catch (Exception ex)
                {
                    throw LogAndCreateFault(ex, HybridStoreOperation.readFile);
                }
            }
        }

        /// <summary>
        /// Read information about a file without data
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public HsInfoResponse ReadInfo(HsReadRequest info)
        {
            using (new PamStopWatch(swLog, $"ReadInfo(Client, Id)", info.ClientId, info.Id))
            {
                try
                {
                    VerifyLicense(true);
                    return GetStoreInstance(info.ClientId, HybridStoreRights.ReadStorage).ReadInfo(info);
                }
                catch (HybridStoreException hsEx)
                {
                    throw LogAndCreateFault(hsEx, HybridStoreOperation.readFile);
                }
                catch (Exception ex)
                {
                    throw LogAndCreateFault(ex, HybridStoreOperation.readFile);
                }
            }
        }

        /// <summary>
        /// Read if a file is valid
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public HsVerificationResponse VerifyFile(HsReadRequest info)
        {
            using (new PamStopWatch(swLog, $"VerifyFile(Client, Id)", info.ClientId, info.Id))
            {
                try
                {
                    VerifyLicense(true);
                    // Verification needs AdminAll, more than plain reading requires. Its faults
                    // are still tagged readFile.
                    return GetStoreInstance(info.ClientId, HybridStoreRights.AdminAll).VerifyFile(info);
                }
                catch (HybridStoreException hsEx)
                {
                    throw LogAndCreateFault(hsEx, HybridStoreOperation.readFile);
                }
                catch (Exception ex)
                {
                    throw LogAndCreateFault(ex, HybridStoreOperation.readFile);
                }
            }
        }

        /// <summary>
        /// Holds the retention time from this file (id) until a future date
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="fileId"></param>
        /// <param name="retDate"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public bool ChangeRetentionTime(Guid clientId, Int64 fileId, DateTime retDate)
        {
            using (new PamStopWatch(swLog, $"ChangeRetentionTime(Client, Id, RetTime)", clientId, fileId, retDate))
            {
                try
                {
                    VerifyLicense(false);
                    // Changing retention needs the Write right, not Delete, and follows the
                    // write-path license rule.
                    return GetStoreInstance(clientId, HybridStoreRights.Write).ChangeRetentionTime(clientId, fileId, retDate);
                }
                catch (HybridStoreException hsEx)
                {
                    throw LogAndCreateFault(hsEx, HybridStoreOperation.extendRetention);
                }
                catch (Exception ex)
                {
                    throw LogAndCreateFault(ex, HybridStoreOperation.extendRetention);
                }
            }
        }

        /// <summary>
        /// Delete the file
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="fileId"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public bool DeleteFile(Guid clientId, Int64 fileId)
        {
            using (new PamStopWatch(swLog, $"DeleteFile(Client, Id)", clientId, fileId))
            {
                try
                {
                    VerifyLicense(false);
                    // Only users holding the Delete bit can remove files. Read-only tenants have
                    // that bit masked off at load time.
                    return GetStoreInstance(clientId, HybridStoreRights.Delete).DeleteFile(clientId, fileId);
                }
                catch (HybridStoreException hsEx)
                {
                    throw LogAndCreateFault(hsEx, HybridStoreOperation.delete);
                }
                catch (Exception ex)
                {
                    throw LogAndCreateFault(ex, HybridStoreOperation.delete);
                }
            }
        }

        /// <summary>
        /// Duplicate the file (make a logical copy)
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public HsWriteResponse DuplicateFile(HsDuplicateRequest info)
        {
            using (new PamStopWatch(swLog, $"DuplicateFile(Client, ExistingId, Scheme)", info.ClientId, info.ExistingId, info.Scheme))
            {
                try
                {
                    // The duplicate gets its own name, normalized in the same way as a new upload.
                    info.Name = CorrectFileName(info.Name);
                    VerifyLicense(false);
                    return GetStoreInstance(info.ClientId, HybridStoreRights.Write).DuplicateFile(info);
                }
                catch (HybridStoreException hsEx)
                {
                    throw LogAndCreateFault(hsEx, HybridStoreOperation.duplicate);
                }
                catch (Exception ex)
                {
                    throw LogAndCreateFault(ex, HybridStoreOperation.duplicate);
                }
            }
        }

        /////////////////////////////////////////////////////
        // Multiple upload part related functions
        /////////////////////////////////////////////////////
        /// <summary>
        /// Start a multi-part upload. Adds the partition available at the store GUID to the ID.
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public string UploadStart(Guid clientId, byte[] data)
        {
            using (new PamStopWatch(swLog, $"UploadStart(Client)", clientId))
            {
                try
                {
                    VerifyLicense(false);

                    // The upload id returned by the store is what UploadPart and WriteUploads
                    // expect later.
                    return GetStoreInstance(clientId, HybridStoreRights.Write).UploadStart(clientId, data);
                }
                catch (HybridStoreException hsEx)
                {
                    throw LogAndCreateFault(hsEx, HybridStoreOperation.writeFile);
                }
                catch (Exception ex)
                {
                    throw LogAndCreateFault(ex, HybridStoreOperation.writeFile);
                }
            }
        }

        /// <summary>
        /// Write a chunk of data
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="uploadId"></param>
        /// <param name="offset"></param>
        /// <param name="data"></param>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public void UploadPart(Guid clientId, string uploadId, long offset, byte[] data)
        {
            using (new PamStopWatch(swLog, $"UploadPart(Client, UploadId)", clientId, uploadId))
            {
                try
                {
                    VerifyLicense(false);
                    // This layer does not check offsets or the order of parts; they are passed to
                    // the store as given.
                    GetStoreInstance(clientId, HybridStoreRights.Write).UploadPart(clientId, uploadId, offset, data);
                }
                catch (HybridStoreException hsEx)
                {
                    throw LogAndCreateFault(hsEx, HybridStoreOperation.writeFile);
                }
                catch (Exception ex)
                {
                    throw LogAndCreateFault(ex, HybridStoreOperation.writeFile);
                }
            }
        }

        /// <summary>
        /// Return an a file ID for a full information set (can use 'hs0'..'hs9' schemes for a multi volume write)
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="uploadId"></param>
        /// <param name="offset"></param>
        /// <param name="data"></param>
        /// <param name="scheme"></param>
        /// <param name="retentionDate"></param>
        /// <param name="name"></param>
        /// <param name="size"></param>
        /// <param name="checkSum"></param>
        /// <returns></returns>
        public Int64 WriteUploads(Guid clientId, string uploadId, long offset, byte[] data, Int32 scheme, DateTime retentionDate, string name, Int64 size, string checkSum)
        {
            using (new PamStopWatch(swLog, $"WriteUploads(Client, uploadId, Scheme, Size)", clientId, uploadId, scheme, size))
            {
                try
                {
                    // The final name is normalized here, as in WriteFile.
                    name = CorrectFileName(name);
                    VerifyLicense(false);
                    return GetStoreInstance(clientId, HybridStoreRights.Write).WriteUploads(clientId, uploadId, offset, data, scheme, retentionDate, name, size, checkSum);
                }
                catch (HybridStoreException hsEx)
                {
                    throw LogAndCreateFault(hsEx, HybridStoreOperation.writeFile);
                }
                catch (Exception ex)
                {
                    throw LogAndCreateFault(ex, HybridStoreOperation.writeFile);
                }
            }
        }

        /// <summary>
        /// Download a part of a file
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="fileId"></param>
        /// <param name="flags"></param>
        /// <param name="offset"></param>
        /// <param name="size"></param>
        /// <param name="finish"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public HsFilePart DownloadPart(Guid clientId, Int64 fileId, Int32 flags, Int64 offset, int size, bool finish)
        {
            using (new PamStopWatch(swLog, $"DownloadPart(Client, FileId, Flags, Size, Offset)", clientId, fileId, flags, size, offset))
            {
                try
                {
                    // Downloads use the write-path license check. Unlike ReadFile, an overdue
                    // license or a reached file limit refuses a download.
                    VerifyLicense(false);
                    return GetStoreInstance(clientId, HybridStoreRights.ReadStorage).DownloadPart(clientId, fileId, flags, offset, size, finish);
                }
                catch (HybridStoreException hsEx)
                {
                    throw LogAndCreateFault(hsEx, HybridStoreOperation.readFile);
                }
                catch (Exception ex)
                {
                    throw LogAndCreateFault(ex, HybridStoreOperation.readFile);
                }
            }
        }

        public List<HsSchemeInfo> ListSchemes(Guid clientId)
        {
            using (new PamStopWatch(swLog, $"ListSchemes(Client)", clientId))
            {
                try
                {
                    VerifyLicense(true);
                    // Listing schemes requires the Write right but uses the read-path license
                    // rule. Faults are tagged readConfig.
                    return GetStoreInstance(clientId, HybridStoreRights.Write).ListSchemes(clientId);
                }
                catch (HybridStoreException hsEx)
                {
                    throw LogAndCreateFault(hsEx, HybridStoreOperation.readConfig);
                }
                catch (Exception ex)
                {
                    throw LogAndCreateFault(ex, HybridStoreOperation.readConfig);
                }
            }
        }

        /// <summary>
        /// Check the caller is windows administrator.  Synonymous with the impersonation permission
        /// checks below.
        /// </summary>
        /// <returns></returns>
        private string CheckForAdmin()
        {
            // A missing security context and an anonymous caller are both refused.
            ServiceSecurityContext? ssc = ServiceSecurityContext.Current;
            if (ssc == null || ssc.IsAnonymous)
                throw new SecurityException("The user must be in the Administrator group!");

            // Only a Windows identity can pass. A caller authenticated without one fails here with
            // SecurityException.
            WindowsIdentity? winId = ServiceSecurityContext.Current.WindowsIdentity;
            if (winId == null)
                throw new SecurityException("The user must be in the Administrator group!");

            // Checked after the identity, so a non-Windows host still refuses anonymous callers
            // with SecurityException before reporting NotSupportedException.
            if (!API.Utils.IsWindows)
                throw new NotSupportedException("Only Windows is supported!");

            var winPrimcipal = new WindowsPrincipal(winId);
            // Role check against the built-in Administrators group. The account name returned is
            // written into the database creation note by AdminCreateTenant.
            if (!winPrimcipal.IsInRole(WindowsBuiltInRole.Administrator))
                throw new SecurityException("The user must be in the Administrator group!");

            return winId.Name;
        }

        /////////////////////////////////////////////////////
        // Admin employee functions
        /////////////////////////////////////////////////////
        /// <summary>
        /// Create a new tenant for the current running service. The users are registered by this call!
        /// </summary>
        /// <param name="client">All properties are needed to connect to a existing database or create a new one!</param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public Guid AdminCreateTenant(HybridStoreTenantFull client)
        {
            using (new PamStopWatch(swLog, $"AdminCreateTenant", client.AdminId))
            {
                try
                {
                    var user = CheckForAdmin();
                    // An empty id asks the server to make one. The final id is returned and also
                    // becomes the tenant's admin client id.
                    if (client.AdminId == Guid.Empty)
                        client.AdminId = Guid.NewGuid();

                    // use an empty string to log instead if 'null'!
                    string connectionString = String.Format(client.DbConnectionString ?? String.Empty, client.DbPassword);
                    // Parsed case-insensitively. A null type becomes the empty string, which
                    // Enum.Parse rejects, so the call ends in a fault.
                    DatabaseType type = (DatabaseType)Enum.Parse(typeof(DatabaseType), client.DbType ?? String.Empty, true);

                    // The connection string is the configured template with the password put in
                    // place of {0}; for example, 'Password={0}' and 'pw' give 'Password=pw'.
                    // CheckVersion false together with a found version is refused. With no version
                    // found, the schema is created.
                    var db = new HsDatabase(client.DbScheme, type, connectionString, true);
                    if (!db.CheckVersion(out var dbVersion))
                    {
                        if (dbVersion.AnyVersionFound)
                            throw new HybridStoreException(HybridStoreStatus.ConfigIntegrityError, "A database was already created in this scheme, but the existing version is higher then the current version of'{0}.{1}'! (found: {2}, created on: {3}, info: {4})", HsDatabase.VersionMajor, HsDatabase.VersionMinor, dbVersion.VersionText, dbVersion.Created, dbVersion.Info);

                        log.Information("AdminCreateTenant: Database is empty => create!");
                        // The creating account's name is stored in the initial database update
                        // note.
                        db.UpdateDatabase(String.Format("Initial Creation  by user: '{0}'", user));
                    }
                    else
                    {
                        log.Information("AdminCreateTenant: Existing database found!");
                    }


                    // Settings are copied field by field. ReadOnly is forced off, and the temp
                    // directory is set to the system temp path.
                    var newInst = new HybridStoreInstance();

                    newInst.DbConnectionString = client.DbConnectionString;
                    // Template and password are stored separately, exactly as received.
                    newInst.DbPassWord = client.DbPassword;
                    newInst.DbScheme = client.DbScheme;
                    newInst.DbType = type;
                    newInst.Id = client.AdminId;
                    newInst.Name = client.Name;
                    newInst.ReadOnly = false;
                    newInst.TempDirectory = Path.GetTempPath();
                    newInst.Users = new List<HybridStoreUser>();

                    // A null user list gives a tenant whose only client is its admin entry.
                    if (client.TenantUser != null)
                    {
                        foreach (var x in client.TenantUser)
                        {
                            var item = new HybridStoreUser();
                            item.Guid = x.UserId;
                            item.Rights = x.Right;
                            newInst.Users.Add(item);
                        }
                    }

                    // The live settings change before anything is persisted. If the Update below
                    // throws, the tenant stays in the settings but no store is started.
                    settings.Add(newInst);
                    if (host != null)
                    {
                        using var scope = host.Services.CreateScope();
                        var hsSettings = scope.ServiceProvider.GetRequiredService<IWritableOptions<HybridStoreSettings>>();
                        // The writable copy is a separate object and gets its own Add.
                        // ExportOldConfig then mirrors it into the legacy config file.
                        hsSettings.Update(writeable => {
                            writeable.Add(newInst);
                            ExportOldConfig(host, settings: writeable);
                            return true;
                        });
                    }
                    else
                    {
                        log.Warn("AdminCreateTenant: No host available to update the settings on the disk!");
                    }

                    // start the server instance
                    CreateHybridStoreInstance(hsInstances, hsClientInstances, newInst);

                    // By now CreateHybridStoreInstance has registered the tenant in the live
                    // tables, so its admin id works immediately. An Init failure there only marks
                    // it Error for a later retry.
                    return client.AdminId;
                }
                catch (FaultException<HybridStoreFault>)
                {
                    // Faults raised by earlier helpers already carry their status and are passed
                    // on unchanged.
                    throw;
                }
                catch (Exception ex)
                {
                    // A HybridStoreException, such as the version refusal, keeps its status
                    // through LogAndCreateFault. Other exceptions go through the generic path.
                    throw LogAndCreateFault(ex, HybridStoreOperation.admin);
                }
            }
        }
        /// <summary>
        /// Export the actual settings to the old App.Config/hybridstorage.config files!
        /// </summary>
        /// <param name="host"></param>
        /// <param name="directory"></param>
        /// <param name="appSettings"></param>
        /// <param name="settings"></param>
        public static void ExportOldConfig(IHost? host = null, string? directory = null, string? appSettings = null, HybridStoreSettings? settings = null)
        {
            try
            {
                // Both paths default to the application base directory.
                directory ??= AppContext.BaseDirectory;
                appSettings ??= Path.Combine(directory, "appsettings.json");

                // The legacy file is loaded with the loader's default logic, and the settings are
                // merged into it, so sections not covered by the settings are written back as
                // loaded.
                var backupPath = Path.Combine(directory, "HybridStoreSv.exe.config");
                var cfgPrv = new Pam.Config.PamConfigLoader<HybridStoreConfig>();

                // let the loader start it's default load logic and merge the updated section to get a full merged config!
                var merged = cfgPrv.Load(backupPath, true);

                // update the loaded configuration with the settings and save it!
                if (settings == null)
                {
                    // Settings are chosen in order: the argument, then the host's options, then a
                    // fresh read of appsettings.json.
                    if (host != null)
                        settings = host.Services.GetService<IOptions<HybridStoreSettings>>()?.Value;
                    settings ??= HybridStoreSettings.CreateFromFile(appSettings);
                }

                merged.MergeToConfig(settings);

                // save
                cfgPrv.Save();
            }
            catch (Exception ex)
            {
                // Errors only reach the global logger as a warning and never reach the caller, so
                // an Update callback that exports still returns true.
                Serilog.Log.Logger.Warning(ex, "Error writing old config section: {Message}", ex.Message);
            }

        }

        /// <summary>
        /// Request information about an existing tanant
        /// </summary>
        /// <param name="clientId"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public HybridStoreTenantFull? AdminGetTenant(Guid clientId)
        {
            using (new PamStopWatch(swLog, $"AdminGetTenant", clientId))
            {
                try
                {
                    CheckForAdmin();

                    // Read from the live settings, not the running tables, so a tenant that failed
                    // to start is still returned. An unknown id gives null instead of a fault.
                    var tenant = settings.HybridStoreTenants?.FirstOrDefault(x => x.Id == clientId);
                    if (tenant == null)
                        return null;

                    // DbType is turned back into its enum name, the same form AdminCreateTenant
                    // parses.
                    var item = new HybridStoreTenantFull()
                    {
                        AdminId = tenant.Id,
                        Name = tenant.Name,
                        DbType = tenant.DbType.ToString(),
                        DbScheme = tenant.DbScheme,
                        DbConnectionString = tenant.DbConnectionString,
                        DbPassword = tenant.DbPassWord,
                        TenantUser = new List<HybridStoreTenantUser>()
                    };

                    // Rights are returned as stored. For read-only tenants loaded at startup,
                    // Write and Delete have already been removed.
                    foreach (var user in tenant.Users)
                    {
                        var x = new HybridStoreTenantUser()
                        {
                            UserId = user.Guid,
                            Right = user.Rights
                        };
                        item.TenantUser.Add(x);
                    }

                    return item;
                }
                catch (FaultException<HybridStoreFault>)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw LogAndCreateFault(ex, HybridStoreOperation.admin);
                }
            }

        }

        /// <summary>
        /// Return a list of all running HybridStore instances
        /// </summary>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<HybridStoreTenant> AdminListTenants()
        {
            using (new PamStopWatch(swLog, $"AdminListTenants"))
            {
                try
                {
                    CheckForAdmin();

                    var result = new List<HybridStoreTenant>();

                    // With no tenants configured, the result is an empty list.
                    if (settings.HybridStoreTenants == null)
                        return result;

                    foreach (var tenant in settings.HybridStoreTenants)
                    {
                        var item = new HybridStoreTenant();
                        item.AdminId = tenant.Id;
                        item.Name = tenant.Name;
                        // Running is true whenever the tenant's admin entry is in the client
                        // table. CreateHybridStoreInstance adds that entry even when Init failed,
                        // so the flag does not reflect Init status.
                        item.Running = hsClientInstances.ContainsKey(tenant.Id);

                        result.Add(item);
                    }

                    return result;
                }
                catch (FaultException<HybridStoreFault>)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw LogAndCreateFault(ex, HybridStoreOperation.admin);
                }
            }
        }

        /////////////////////////////////////////////////////
        // Database statistic functions
        /////////////////////////////////////////////////////
        /// <summary>
        /// Read statistics/counters from the database
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public TenantStatistic TenantStatisticGet(Guid tenantId)
        {
            try
            {
                // Requires AdminAll on the tenant and initializes it if needed. The database
                // connection is disposed when the method returns, and the tenant id is set on the
                // statistics.
                var hsService = GetHsServer(tenantId);
                using var db = hsService.ConnectDb();
                var res = db.ReadStatistics();
                res.TenantId = tenantId;
                return res;
            }
            catch (FaultException<HybridStoreFault>)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw LogAndCreateFault(ex, HybridStoreOperation.admin);
            }
        }

        /////////////////////////////////////////////////////
        // Tenant user functions
        /////////////////////////////////////////////////////

        /// <summary>
        /// List all tenant-users registed in the configuration file
        /// </summary>
        /// <param name="clientId">The tenant</param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public List<HybridStoreTenantUser> TenantUserList(Guid clientId)
        {
            try
            {
                // Served from the configuration, so the list matches the settings rather than the
                // client table.
                var tenant = GetTenantConfig(clientId);
                var list = new List<HybridStoreTenantUser>();
                foreach (var user in tenant.Users)
                {
                    list.Add(new HybridStoreTenantUser { UserId = user.Guid, Right = user.Rights });
                }

                return list;
            }
            catch (FaultException<HybridStoreFault>)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw LogAndCreateFault(ex, HybridStoreOperation.admin);
            }
        }

        /// <summary>
        /// Add a new tenant-user
        /// </summary>
        /// <param name="clientId">The tenant</param>
        /// <param name="user">the newe user information</param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public void TenantUserAdd(Guid clientId, HybridStoreTenantUser user)
        {
            try
            {
                var tenant = GetTenantConfig(clientId);
                // Resolves the tenant's admin entry. A fault is raised at once if it is missing or
                // lacks AdminAll.
                var hs = GetHsTenantInstance(tenant.Id, HybridStoreRights.AdminAll, true);

                // add to config
                tenant.Users.Add(new HybridStoreUser { Guid = user.UserId, Rights = user.Right });

                // update the in memory configuration
                hsClientInstances[user.UserId] = new HybridStoreForUser() { right = user.Right, store = hs, userId = user.UserId };

                // The user is already in the live config and the client table at this point. A
                // duplicate GUID gets a second config entry, while its table entry is simply
                // replaced.
                if (host != null)
                {
                    using var scope = host.Services.CreateScope();
                    var hsSettings = scope.ServiceProvider.GetRequiredService<IWritableOptions<HybridStoreSettings>>();
                    hsSettings.Update(writeable => {
                        // The tenant is looked up again in the writable copy, which raises a fault
                        // if it is absent there.
                        GetTenantConfig(clientId, writeable).Users.Add(new HybridStoreUser { Guid = user.UserId, Rights = user.Right });
                        ExportOldConfig(host, settings: writeable);
                        return true;
                    });
                }
                else
                {
                    log.Warning("TenantUserAdd: No host available to update the settings on the disk!");
                }            }
            catch (FaultException<HybridStoreFault>)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw LogAndCreateFault(ex, HybridStoreOperation.admin);
            }
        }

        /// <summary>
        /// Remove the tenant-user by their GUID
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public void TenantUserRemove(Guid clientId, Guid userId)
        {
            try
            {
                // Persisted first. The in-memory config and the client table below change only if
                // persisting did not throw. Removing the GUID from the client table refuses that
                // user on the next request.
                if (host != null)
                {
                    using var scope = host.Services.CreateScope();
                    var hsSettings = scope.ServiceProvider.GetRequiredService<IWritableOptions<HybridStoreSettings>>();
                    hsSettings.Update(writeable => {
                        // RemoveAll removes every entry with that id and does nothing when there
                        // is none.
                        GetTenantConfig(clientId, writeable).Users.RemoveAll(u => u.Guid == userId);

                        // export the changes to the old config
                        ExportOldConfig(host, settings: writeable);
                        return true;
                    });
                }
                else
                {
                    // Without a host, only the in-memory config and the client table change.
                    log.Warn("TenantUserRemove: No host available to update the settings on the disk!");
                }

                // update the in memory settings to be sure
                GetTenantConfig(clientId).Users.RemoveAll(u => u.Guid == userId);

                // update the memory config
                hsClientInstances.Remove(userId);
            }
            catch (FaultException<HybridStoreFault>)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw LogAndCreateFault(ex, HybridStoreOperation.admin);
            }
        }

        /// <summary>
        /// Override the tanant user list and rights for the given client
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="userList">New user list to set</param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public void TenantUserSet(Guid clientId, List<HybridStoreTenantUser> userList)
        {
            try
            {
                var tenant = GetTenantConfig(clientId);
                // The admin entry is checked before anything changes, so an unknown tenant leaves
                // both the config and the table untouched.
                var hs = GetHsTenantInstance(tenant.Id, HybridStoreRights.AdminAll, true);

                // drop the users of the old list from the in memory configuration
                foreach (var user in tenant.Users)
                    hsClientInstances.Remove(user.Guid);

                // add to config
                tenant.Users = new List<HybridStoreUser>();
                // Between removing the old users and adding the new ones, requests from those
                // users fail as unknown. Users present in both lists come back with their new
                // rights.
                foreach (var user in userList)
                {
                    tenant.Users.Add(new HybridStoreUser { Guid = user.UserId, Rights = user.Right });
                }

                // update the in memory configuration
                foreach (var user in userList)
                {
                    // Every new user points at the same tenant entry resolved above.
                    hsClientInstances[user.UserId] = new HybridStoreForUser() { right = user.Right, store = hs, userId = user.UserId };
                }

                if (host != null)
                {
                    using var scope = host.Services.CreateScope();
                    var hsSettings = scope.ServiceProvider.GetRequiredService<IWritableOptions<HybridStoreSettings>>();
                    hsSettings.Update(writeable => {
                        // The writable copy receives the same list object as the live tenant, not
                        // a copy of it.
                        GetTenantConfig(clientId, writeable).Users = tenant.Users;
                        ExportOldConfig(host, settings: writeable);
                        return true;
                    });
                }
                else
                {
                    log.Warning("TenantUserSet: No host available to update the settings on the disk!");
                }
            }
            catch (FaultException<HybridStoreFault>)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw LogAndCreateFault(ex, HybridStoreOperation.admin);
            }
        }

        /////////////////////////////////////////////////////
        // Tenant scheme functions
        /////////////////////////////////////////////////////

        /// <summary>
        /// List all tenant-scheme registered for this client
        /// </summary>
        /// <param name="refresh">Refresh the list of schemes after a change was done!</param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public List<HybridStoreScheme> TenantSchemeList(Guid clientId, bool refresh)
        {
            try
            {
                var hsService = GetHsServer(clientId);
                // With refresh, the server reloads its schemes first. The returned list always
                // comes straight from the database.
                if (refresh)
                {
                    hsService.ReInitSchemes();
                }

                using var db = hsService.ConnectDb();
                return db.SchemesListAll();
            }
            catch (FaultException<HybridStoreFault>)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw LogAndCreateFault(ex, HybridStoreOperation.admin);
            }
        }

        /// <summary>
        /// Store a new tenant-scheme in the database
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="scheme"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public int TenantSchemeAdd(Guid clientId, HybridStoreScheme scheme)
        {
            try
            {
                var hsService = GetHsServer(clientId);
                using var db = hsService.ConnectDb();
                // ReInitSchemes runs only after a successful insert. A failed insert skips it and
                // goes to the catches below.
                var id = db.SchemeAdd(scheme);
                hsService.ReInitSchemes();
                return id;
            }
            catch (Pam.DB.DBAccess.PamDBException pex)
            {
                // Integrity violations become ConfigIntegrityError, and any other database error
                // becomes UnknownError. This catch comes before the generic one, so database
                // errors are classified here.
                if (pex.IsIntegrityViolationException())
                    throw LogAndCreateFault(HybridStoreStatus.ConfigIntegrityError, pex.Message);

                throw LogAndCreateFault(HybridStoreStatus.UnknownError, pex.Message);
            }
            catch (FaultException<HybridStoreFault>)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw LogAndCreateFault(ex, HybridStoreOperation.admin);
            }
        }

        /// <summary>
        /// Remove a tenant-scheme from the database
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="schemeId"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public void TenantSchemeRemove(Guid clientId, int schemeId)
        {
            try
            {
                var hsService = GetHsServer(clientId);
                // The connection is closed before the schemes are reloaded.
                using (var db = hsService.ConnectDb())
                {
                    db.SchemeDelete(schemeId);
                }
                hsService.ReInitSchemes();
            }
            catch (Pam.DB.DBAccess.PamDBException pex)
            {
                if (pex.IsIntegrityViolationException())
                    throw LogAndCreateFault(HybridStoreStatus.ConfigIntegrityError, pex.Message);

                throw LogAndCreateFault(HybridStoreStatus.UnknownError, pex.Message);
            }
            catch (FaultException<HybridStoreFault>)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw LogAndCreateFault(ex, HybridStoreOperation.admin);
            }
        }

        /// <summary>
        /// Update a tenant-scheme in the database
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="scheme"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public void TenantSchemeChange(Guid clientId, HybridStoreScheme scheme)
        {
            try
            {
                var hsService = GetHsServer(clientId);
                using var db = hsService.ConnectDb();
                db.SchemeUpdate(scheme);
                hsService.ReInitSchemes();
            }
            catch (Pam.DB.DBAccess.PamDBException pex)
            {
                if (pex.IsIntegrityViolationException())
                    throw LogAndCreateFault(HybridStoreStatus.ConfigIntegrityError, pex.Message);

                throw LogAndCreateFault(HybridStoreStatus.UnknownError, pex.Message);
            }
            catch (FaultException<HybridStoreFault>)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw LogAndCreateFault(ex, HybridStoreOperation.admin);
            }
        }

        /////////////////////////////////////////////////////
        // Tenant location functions
        /////////////////////////////////////////////////////
        /// <summary>
        /// List all storage locations registered for this client
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="refresh">Refresh the list of file locations after a change was done!</param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public List<HybridStoreLocation> TenantLocationList(Guid clientId, bool refresh)
        {
            try
            {
                var hsService = GetHsServer(clientId);
                if (refresh)
                {
                    // With refresh, the server reloads its locations first. The returned list
                    // always comes from the database.
                    hsService.ReInitLocations();
                }

                using var db = hsService.ConnectDb();
                return db.LocationListAll();
            }
            catch (Pam.DB.DBAccess.PamDBException pex)
            {
                // Database errors here go through the generic path, with no integrity distinction
                // as in the scheme methods.
                throw LogAndCreateFault(pex, HybridStoreOperation.admin);
            }
            catch (FaultException<HybridStoreFault>)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw LogAndCreateFault(ex, HybridStoreOperation.admin);
            }
        }


        /// <summary>
        /// Add a new storage location in the database
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public int TenantLocationAdd(Guid clientId, HybridStoreLocation location)
        {
            try
            {
                var hsService = GetHsServer(clientId);
                using var db = hsService.ConnectDb();
                // If the insert succeeds but FindLocation then throws, the new location stays in
                // the database and the caller still gets a fault.
                var id = db.LocationAdd(location);

                // Try to instantiate the file provider, so we may log an error already (rollback of the creation isn't done!)
                hsService.FindLocation(id, false);
                return id;
            }
            catch (Pam.DB.DBAccess.PamDBException pex)
            {
                throw LogAndCreateFault(pex, HybridStoreOperation.admin);
            }
            catch (FaultException<HybridStoreFault>)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw LogAndCreateFault(ex, HybridStoreOperation.admin);
            }
        }

        /// <summary>
        /// Remove a storage location from the database
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="locationId"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public void TenantLocationRemove(Guid clientId, int locationId)
        {
            try
            {
                var hsService = GetHsServer(clientId);
                using (var db = hsService.ConnectDb())
                {
                    db.LocationDelete(locationId);
                }
                hsService.ReInitLocations();
            }
            catch (Pam.DB.DBAccess.PamDBException pex)
            {
                if (pex.IsIntegrityViolationException())
                    throw LogAndCreateFault(HybridStoreStatus.ConfigIntegrityError, pex.Message);

                throw LogAndCreateFault(HybridStoreStatus.UnknownError, pex.Message);
            }
            catch (FaultException<HybridStoreFault>)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw LogAndCreateFault(ex, HybridStoreOperation.admin);
            }
        }

        /// <summary>
        /// Update a storage location in the database
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public void TenantLocationChange(Guid clientId, HybridStoreLocation location)
        {
            try
            {
                var hsService = GetHsServer(clientId);
                using var db = hsService.ConnectDb();
                // The update and the FindLocation probe run while the connection is open. Database
                // errors take the generic path, since there is no separate database catch.
                db.LocationUpdate(location);

                // Try to instantiate the file provider, so we may log an error already (rollback of the changes isn't done!)
                hsService.FindLocation(location.LocationId, false);
            }
            catch (FaultException<HybridStoreFault>)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw LogAndCreateFault(ex, HybridStoreOperation.admin);
            }
        }

        /////////////////////////////////////////////////////
        // Job functions
        /////////////////////////////////////////////////////

        /// <summary>
        /// List all registerd 
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="refresh"></param>
        /// <param name="allDetails"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public List<HybridStoreJob> TenantJobList(Guid clientId, bool refresh, bool allDetails)
        {
            try
            {
                var hsService = GetHsServer(clientId);
                using var db = hsService.ConnectDb();
                // allDetails is passed on to the database listing.
                return db.JobsListAll(allDetails);
            }
            catch (FaultException<HybridStoreFault>)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw LogAndCreateFault(ex, HybridStoreOperation.admin);
            }
        }

        /// <summary>
        /// Find certain job by ID
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="jobId"></param>
        /// <param name="refresh">If true the job GUID could be refreshed because the job was registered by another instance</param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public HybridStoreJob? TenantJobFind(Guid clientId, int jobId, bool refresh)
        {
            try
            {
                // The job is read directly from the database on each call.
                var hsService = GetHsServer(clientId);
                using var db = hsService.ConnectDb();
                return db.JobFind(jobId);
            }
            catch (FaultException<HybridStoreFault>)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw LogAndCreateFault(ex, HybridStoreOperation.admin);
            }
        }

        /// <summary>
        /// Registers a new job for a tenant and starts it if the scheduler says ok.
        /// The LastStart, LastBegin and LastEnd entries must/are ignored.
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="jobConfig"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public int TenantJobAdd(Guid clientId, HybridStoreJob jobConfig)
        {
            try
            {
                var hsService = GetHsServer(clientId);
                // The connection is opened with true and committed explicitly before the scheduler
                // is told, so JobInitialize runs only after the job row is saved.
                using var db = hsService.ConnectDb(true);
                // The database id is written back into jobConfig. Both JobInitialize and the
                // return value use it.
                jobConfig.JobId = db.JobAdd(jobConfig);
                db.Commit();
                hsService.JobInitialize(jobConfig);

                return jobConfig.JobId;
            }
            catch (FaultException<HybridStoreFault>)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw LogAndCreateFault(ex, HybridStoreOperation.admin);
            }
        }

        /// <summary>
        /// Remove the Job by their ID. The job scheduling will be stopped if needed.
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="jobId"></param>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        /// <returns></returns>
        public void TenantJobRemove(Guid clientId, int jobId)
        {
            try
            {
                var hsService = GetHsServer(clientId);
                // The status comes from the running server, not from the database.
                var status = hsService.JobGetStatus(jobId);
                // Only idle jobs, scheduled or not, may be removed. Any other status is refused
                // with NotAllowed, and that status survives the generic catch.
                if(status == JobStatus.IdleScheduled || status == JobStatus.Idle)
                {
                    // The row is deleted and committed before the scheduler entry is removed.
                    using (var db = hsService.ConnectDb(true))
                    {
                        db.JobDelete(jobId);
                        db.Commit();
                    }

                    // close the jobscheduler
                    hsService.JobRemove(jobId);
                }
                else
                {
                    throw new HybridStoreException(HybridStoreStatus.NotAllowed, "The job {0} can't be changed as long it is running!", jobId);
                }
            }
            catch (FaultException<HybridStoreFault>)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw LogAndCreateFault(ex, HybridStoreOperation.admin);
            }
        }

        /// <summary>
        /// Update the job
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="jobConfig"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public void TenantJobChange(Guid clientId, HybridStoreJob jobConfig)
        {
            try
            {
                var hsService = GetHsServer(clientId);
                // Same idle rule as for removal. The updated config is committed first and then
                // initialized again in the scheduler.
                var status = hsService.JobGetStatus(jobConfig.JobId);
                if (status == JobStatus.IdleScheduled || status == JobStatus.Idle)
                {
                    using (var db = hsService.ConnectDb(true))
                    {
                        db.JobUpdate(jobConfig);
                        db.Commit();
                    }
                    hsService.JobInitialize(jobConfig);
                }
                else
                {
                    throw new HybridStoreException(HybridStoreStatus.NotAllowed, "The job {0} can't be changed as long it is running!", jobConfig.JobId);
                }
            }
            catch (FaultException<HybridStoreFault>)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw LogAndCreateFault(ex, HybridStoreOperation.admin);
            }
        }

        /// <summary>
        /// Request the status of a certain job
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="jobId"></param>
        /// <returns></returns>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public JobStatus TenantJobGetStatus(Guid clientId, int jobId)
        {
            try
            {
                var hsService = GetHsServer(clientId);
                return hsService.JobGetStatus(jobId);
            }
            catch (FaultException<HybridStoreFault>)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw LogAndCreateFault(ex, HybridStoreOperation.admin);
            }
        }

        /// <summary>
        /// Restart a job after it has completed execution. Does not do anything if the job is already scheduled again
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="jobId"></param>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public void TenantJobStartScheduler(Guid clientId, int jobId)
        {
            try
            {
                var hsService = GetHsServer(clientId);
                // The scheduler call is delegated to the server; a fake tenant is refused by
                // GetHsServer first.
                hsService.JobStartScheduler(jobId);
            }
            catch (FaultException<HybridStoreFault>)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw LogAndCreateFault(ex, HybridStoreOperation.admin);
            }
        }

        /// <summary>
        /// Stop a scheduled job before execution. If the job has completed do nothing.
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="jobId"></param>
        /// <param name="wait">If wait is true the function waits until the job was terminated.</param>
        /// <exception cref="FaultException{HybridStoreFault}"></exception>
        public void TenantJobStopScheduler(Guid clientId, int jobId, bool wait)
        {
            try
            {
                var hsService = GetHsServer(clientId);
                // wait is passed on unchanged to the server.
                hsService.JobStopScheduler(jobId, wait);
            }
            catch (FaultException<HybridStoreFault>)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw LogAndCreateFault(ex, HybridStoreOperation.admin);
            }
        }

        public bool TenantDatabaseUpdate(Guid clientId, bool forceRun)
        {
            try
            {
                // Works from the configuration rather than from the running server, so it can run
                // for a tenant whose store failed to start.
                bool hasUpdates = false;
                var config = this.GetTenantConfig(clientId);

                var connString = config.MakeConnectionString();
                // A separate HsDatabase object is used for the version check and the update.
                var db = new HsDatabase(config.DbScheme, config.DbType, connString, true);
                // CheckVersion false is split in two: only an older schema is updated. Anything
                // else is a ConfigIntegrityError that names the required and the found versions.
                if (!db.CheckVersion(out var dbVersion))
                {
                    if (dbVersion.IsOlderVersion())
                    {
                        log.InfoFormat("    {0,-15} : {1} -> LastChange: {2}: {3} => UPDATE Database", "DBVersion", dbVersion.VersionText, dbVersion.LastChange, dbVersion.Info);
                        // The update note records the machine name, the client id and the previous
                        // version.
                        db.UpdateDatabase(string.Format("Update Database by User on '{0}' running as '{1}' (prev. version: {2}", Environment.MachineName, clientId, dbVersion.VersionText), log);
                    }
                    else
                    {
                        log.ErrorFormat("    {0,-15} : {1} -> LastChange: {2}: {3}", "DBVersion", dbVersion.VersionText, dbVersion.LastChange, dbVersion.Info);
                        throw new HybridStoreException(HybridStoreStatus.ConfigIntegrityError, "The database does not have the correct version: Required: {0}.{1}, Found: {2}.{3}", HsDatabase.VersionMajor, HsDatabase.VersionMinor, dbVersion.Major, dbVersion.Minor);
                    }
                    hasUpdates = true;
                }
                else if (forceRun)
                {
                    // forceRun applies the update again even when the version already matches.
                    log.InfoFormat("    {0,-15} : {1} -> LastChange: {2}: {3} => UPDATE Database", "DBVersion", dbVersion.VersionText, dbVersion.LastChange, dbVersion.Info);
                    db.UpdateDatabase(string.Format("Update Database by User on '{0}' running as '{1}', force rewrite of current version.", Environment.MachineName, clientId), log);
                    hasUpdates = true;
                }

                // open connections (or restart server to load the updated/new databse instance)
                if (hasUpdates)
                {
                    // GetStoreInstance initializes a tenant left in Error, for example by a
                    // missing or outdated database. Only when the result is not a
                    // HybridStoreServer, that is the fake store, is the tenant rebuilt from config
                    // into the live tables.
                    if (GetStoreInstance(clientId, HybridStoreRights.AdminAll) is not HybridStoreServer hsServer)
                    {
                        // if it is not already a "server"
                        CreateHybridStoreInstance(hsInstances, hsClientInstances, config);
                    }
                }

                return hasUpdates;
            }
            catch (FaultException<HybridStoreFault>)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw LogAndCreateFault(ex, HybridStoreOperation.admin);
            }
        }

        #region GRPC
        /// <summary>
        /// Runs the WCF ListSchemes, with its checks, synchronously and wraps the result in a
        /// completed task.
        /// </summary>
        public Task<gRPC.HsSchemeInfoResponse> ListSchemes(gRPC.HsSchemeInfoRequest request, CallContext context = default)
        {
            return Task.FromResult(new gRPC.HsSchemeInfoResponse
            {
                SchemeInfoList = ListSchemes(request.ClientId)
            });
        }

        public async Task<gRPC.HsWriteResponse> WriteFile(IAsyncEnumerable<gRPC.HsWriteRequest> info, CallContext context = default)
        {
            var asyncEnumerator = info.GetAsyncEnumerator(context.CancellationToken);
            // The first message is read up front. It must carry Metadata, and any Data in it
            // becomes the start of the content.
            await asyncEnumerator.MoveNextAsync();

            var meta = asyncEnumerator.Current?.Metadata ??
                       throw new InvalidOperationException("The first part of the stream must contain metadata.");

            var writeRequest = meta.ToApi();
            // AsyncStream gets the same enumerator, the declared size and the first message's
            // bytes (empty when none), so the rest of the gRPC stream is pulled through it.
            writeRequest.Data = new gRPC.AsyncStream<gRPC.HsWriteRequest>(asyncEnumerator, writeRequest.Size, asyncEnumerator.Current.Data?.ToArray() ?? [], context.CancellationToken);

            // The WriteFile method may return a large stream, so use Task.Run to avoid blocking the main thread.
            var result = await Task.Run(() => WriteFile(writeRequest));

            // Only the new file id is returned to the gRPC caller.
            return new gRPC.HsWriteResponse
            {
                Id = result.Id
            };
        }

        public async IAsyncEnumerable<gRPC.HsReadResponse> ReadFile(gRPC.HsReadRequest request, [System.Runtime.CompilerServices.EnumeratorCancellation] CallContext context = default)
        {
            // The response is disposed when the iterator finishes or when the caller stops
            // enumerating early.
            using (var streamResp = ReadFile(request.ToApi()))
            {
                if (streamResp == null)
                    throw new System.NullReferenceException($"The read does not return data, but there was no error! (Client: {request.ClientId}, Id: {request.Id}, Flags: {request.Flags})");

                // inform that this is the first block, data and the total size
                yield return new gRPC.HsReadResponse
                {
                    Metadata = streamResp.ToGrpc()
                };

                // start sending the rest of the binary blocks
                if (streamResp.Data != null)
                {
                    // Chunks are up to 524288 bytes. Example: a 1,200,000-byte file read in full
                    // gives 524288, 524288 and 151424 bytes, and a read of 0 then ends the loop.
                    const int bufferSize = 1024 * 512;
                    byte[]? data = new byte[bufferSize];
                    for (; ; )
                    {
                        var length = await streamResp.Data.ReadAsync(data, context.CancellationToken);
                        if (length <= 0)
                        {
                            data = [];
                            break;
                        }

                        // Every message points into the same buffer, which the next ReadAsync
                        // overwrites. A message must therefore be sent before the iterator is
                        // advanced.
                        yield return new gRPC.HsReadResponse
                        {
                            Data = data.AsMemory(0, length)
                        };
                    }
                }
            }
            // when the context is canceled, stop sending the reply as unary response
            context.CancellationToken.ThrowIfCancellationRequested();
        }

        public async IAsyncEnumerable<gRPC.HsReadRangeResponse> ReadFileRange(gRPC.HsReadRangeRequest request, [System.Runtime.CompilerServices.EnumeratorCancellation] CallContext context = default)
        {
            // Same streaming as ReadFile, applied to the range response returned by the WCF
            // ReadFileRange.
            using (var streamResp = ReadFileRange(request.ToApi()))
            {
                if (streamResp == null)
                    throw new System.NullReferenceException($"The read does not return data, but there was no error! (Client: {request.ClientId}, Id: {request.Id}, Flags: {request.Flags})");

                // inform that this is the first block, data and the total size
                yield return new gRPC.HsReadRangeResponse
                {
                    Metadata = streamResp.ToGrpc()
                };

                // start sending the rest of the binary blocks
                if (streamResp.Data != null)
                {
                    // Same 524288-byte chunking as ReadFile.
                    const int bufferSize = 1024 * 512;
                    byte[]? data = new byte[bufferSize];
                    for (; ; )
                    {
                        var length = await streamResp.Data.ReadAsync(data, context.CancellationToken);
                        if (length <= 0)
                        {
                            data = [];
                            break;
                        }

                        // This message shares the buffer with the next read, just as in ReadFile.
                        yield return new gRPC.HsReadRangeResponse
                        {
                            Data = data.AsMemory(0, length)
                        };
                    }
                }
            }
            // when the context is canceled, stop sending the reply as unary response
            context.CancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Converts to the API request, runs the WCF ReadInfo with its license and rights checks,
        /// and converts the answer back; VerifyFile and DuplicateFile below follow the same
        /// pattern.
        /// </summary>
        public Task<gRPC.HsInfoResponse> ReadInfo(gRPC.HsReadRequest request, CallContext context = default)
        {
            return Task.FromResult(ReadInfo(request.ToApi()).ToGrpc());
        }

        public Task<gRPC.HsVerificationResponse> VerifyFile(gRPC.HsReadRequest request, CallContext context = default)
        {
            return Task.FromResult(VerifyFile(request.ToApi()).ToGrpc());
        }

        public Task<gRPC.HsChangeRetentionTimeResponse> ChangeRetentionTime(gRPC.HsChangeRetentionTimeRequest request, CallContext context = default)
        {
            var ret = ChangeRetentionTime(request.ClientId, request.Id, request.RetentionDate);

            return Task.FromResult(new gRPC.HsChangeRetentionTimeResponse
            {
                Done = ret
            });
        }

        public Task<gRPC.HsDeleteFileResponse> DeleteFile(gRPC.HsDeleteFileRequest request, CallContext context = default)
        {
            var ret = DeleteFile(request.ClientId, request.Id);
            return Task.FromResult(new gRPC.HsDeleteFileResponse
            {
                Done = ret
            });
        }

        public Task<gRPC.HsWriteResponse> DuplicateFile(gRPC.HsDuplicateRequest request, CallContext context = default)
        {
            return Task.FromResult(DuplicateFile(request.ToApi()).ToGrpc());
        }

        public Task<gRPC.HsUploadStartResponse> UploadStart(gRPC.HsUploadStartRequest request, CallContext context = default)
        {
            // A missing Data payload becomes an empty array.
            var uploadId = UploadStart(request.ClientId, request?.Data ?? []);

            return Task.FromResult(new gRPC.HsUploadStartResponse { UploadId = uploadId });
        }

        public Task UploadPart(gRPC.HsUploadPartRequest request, CallContext context = default)
        {
            // UploadId is required. The other fields are passed on as sent.
            if (request.UploadId == null)
                throw new ArgumentNullException(nameof(request.UploadId), "The upload of a part requires an 'UploadId' genereated by 'UploadStart'!");

            UploadPart(request.ClientId, request.UploadId, request.Offset, request?.Data ?? []);

            return Task.CompletedTask;
        }

        public Task<gRPC.HsWriteResponse> WriteUploads(gRPC.HsWriteUploadsRequest request, CallContext context = default)
        {
            if (request.UploadId == null)
                throw new ArgumentNullException(nameof(request.UploadId), "The write of uploads require an 'UploadId' genereated by 'UploadStart'!");

            // A null name and checksum become empty strings. CorrectFileName in the WCF method
            // then turns the empty name into 'unknown.bin'.
            var ret = WriteUploads(request.ClientId, request.UploadId, request.Offset, request.Data ?? [], request.Scheme, request.RetentionDate, request.Name ?? "", request.Size, request.CheckSum ?? "");

            return Task.FromResult(new gRPC.HsWriteResponse { Id = ret });
        }

        public Task<gRPC.HsFilePart> DownloadPart(gRPC.DownloadPartRequest request, CallContext context = default)
        {
            return Task.FromResult(DownloadPart(request.ClientId, request.Id, request.Flags, request.Offset, request.Size, request.Finish)
                .ToGrpc());
        }
        #endregion

        #region Standalone Aux functions
        string CorrectFileName(string name)
        {
            // Null or empty gives 'unknown.bin'. Otherwise PathHelper.CreateFileName is called
            // with 250.
            if (string.IsNullOrEmpty(name))
                return "unknown.bin";

            return Pam.Utils.PathHelper.CreateFileName(name, 250);
        }

        static string? ServiceNameExtension(string[] args)
        {
            // Takes the first argument that starts with '/name=', compared case-insensitively.
            var parameter = args.FirstOrDefault(s => s.StartsWith("/name=", StringComparison.OrdinalIgnoreCase));

            // parameter[6..] removes the six-character prefix, so '/name=Store2' yields 'Store2'.
            // With no such argument, null is returned.
            if (!string.IsNullOrEmpty(parameter))
            {
                // parameter may not work anymore because we host the service via tcp or http
                return parameter[6..];
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Levels for LogMessage. Each one maps to the Serilog level of the same meaning.
        /// </summary>
        public enum LogLevel
        {
            Debug,
            Info,
            Warn,
            Error,
            Fatal
        };

        /// <summary>
        /// Write a max log message to the HybridStore log files and the console
        /// </summary>
        /// <param name="level"></param>
        /// <param name="fmt"></param>
        /// <param name="args"></param>
        public void LogMessage(LogLevel level, string fmt, params object[] args)
        {
            LogEventLevel serLevel;
            // Values outside the enum fall back to Error.
            switch (level)
            {
                case LogLevel.Debug:
                    serLevel = Serilog.Events.LogEventLevel.Debug;
                    break;
                case LogLevel.Info:
                    serLevel = Serilog.Events.LogEventLevel.Information;
                    break;
                case LogLevel.Warn:
                    serLevel = Serilog.Events.LogEventLevel.Warning;
                    break;
                case LogLevel.Error:
                    serLevel = Serilog.Events.LogEventLevel.Error;
                    break;
                case LogLevel.Fatal:
                    serLevel = Serilog.Events.LogEventLevel.Fatal;
                    break;
                default:
                    serLevel = Serilog.Events.LogEventLevel.Error;
                    break;
            }

            // Formatting happens only when the level is enabled. The message is built with
            // string.Format, so templates use {0}-style placeholders, not Serilog property names.
            if (log.IsEnabled(serLevel))
            {
                string msg = string.Format(fmt, args);
                log.Write(serLevel, msg);
            }
        }

        /// <summary>
        /// Same mapping, but the delegate builds the message only when the level is enabled.
        /// </summary>
        public void LogMessage(LogLevel level, Func<string> getMessage)
        {
            LogEventLevel serLevel;
            switch (level)
            {
                case LogLevel.Debug:
                    serLevel = Serilog.Events.LogEventLevel.Debug;
                    break;
                case LogLevel.Info:
                    serLevel = Serilog.Events.LogEventLevel.Information;
                    break;
                case LogLevel.Warn:
                    serLevel = Serilog.Events.LogEventLevel.Warning;
                    break;
                case LogLevel.Error:
                    serLevel = Serilog.Events.LogEventLevel.Error;
                    break;
                case LogLevel.Fatal:
                    serLevel = Serilog.Events.LogEventLevel.Fatal;
                    break;
                default:
                    serLevel = Serilog.Events.LogEventLevel.Error;
                    break;
            }

            if (log.IsEnabled(serLevel))
            {
                string msg = getMessage();
                log.Write(serLevel, msg);
            }
        }


        /// <summary>
        /// A generic exception becomes UnknownError carrying the exception's message, and the fault
        /// reason is that same message.
        /// </summary>
        public static FaultException<HybridStoreFault> CreateFault(HybridStoreOperation operation, Exception ex)
        {
            var fault = new HybridStoreFault()
            {
                ErrorCode = HybridStoreStatus.UnknownError,
                ErrorMessage = ex.Message,
                Operation = operation
            };

            return new FaultException<HybridStoreFault>(fault, fault.ErrorMessage);
        }

        /// <summary>
        /// Keeps the exception's status and message and adds the operation.
        /// </summary>
        public FaultException<HybridStoreFault> CreateFault(HybridStoreException hsEx, HybridStoreOperation operation)
        {
            var fault = new HybridStoreFault()
            {
                ErrorCode = hsEx.ErrorCode,
                ErrorMessage = hsEx.ErrorMessage,
                Operation = operation
            };

            return new FaultException<HybridStoreFault>(fault, fault.ErrorMessage);
        }


        /// <summary>
        /// Used for lookup and rights failures. The fault reason is the status name, the message
        /// goes into the detail, and Operation keeps its default value.
        /// </summary>
        public static FaultException<HybridStoreFault> CreateError(HybridStoreStatus errorCode, string? errorMessage = null)
        {
            var fault = new HybridStoreFault()
            {
                ErrorCode = errorCode,
                ErrorMessage = errorMessage
            };

            var faultReason = new FaultReason(errorCode.ToString());
            return new FaultException<HybridStoreFault>(fault, faultReason);
        }

        /// <summary>
        /// Same as above, with the message built by string.Format.
        /// </summary>
        public static FaultException<HybridStoreFault> CreateError(HybridStoreStatus errorCode, string errorFormat, params object[] args)
        {
            string errorMessage = string.Format(errorFormat, args);

            var fault = new HybridStoreFault()
            {
                ErrorCode = errorCode,
                ErrorMessage = errorMessage
            };

            var faultReason = new FaultReason(errorCode.ToString());
            return new FaultException<HybridStoreFault>(fault, faultReason);
        }

        public FaultException<HybridStoreFault> LogAndCreateFault(HybridStoreException ex, HybridStoreOperation operation)
        {
            var fault = CreateFault(ex, operation);
            LogFault(fault, ex);
            return fault;
        }

        public FaultException<HybridStoreFault> LogAndCreateFault(Exception ex, HybridStoreOperation operation)
        {
            // The order matters: a HybridStoreException keeps its status, a CoreWCF fault is
            // returned as it is, and a System.ServiceModel fault is rebuilt from its Detail.
            // Anything else becomes UnknownError.
            if(ex is HybridStoreException hsEx)
            {
                // get usefull information
                var fault = CreateFault(hsEx, operation);
                LogFault(fault, ex);
                return fault;
            }

            if (ex is FaultException<HybridStoreFault> faultEx)
            {
                // Already a fault
                LogFault(faultEx, ex);
                return faultEx;
            }

            if (ex is System.ServiceModel.FaultException<HybridStoreFault> serviceModelFault)
            {
                // Rebuilt as a CoreWCF fault from the detail alone; the original reason is not
                // carried over.
                var ret = new FaultException<HybridStoreFault>(serviceModelFault.Detail);
                LogFault(ret, ex);
                return ret;
            }

            // hide only the message
            var finalFault = CreateFault(operation, ex);
            LogFault(finalFault, ex);
            return finalFault;
        }

        public FaultException<HybridStoreFault> LogAndCreateFault(HybridStoreStatus errorCode, string? errorMessage = null)
        {
            var fault = CreateError(errorCode, errorMessage);
            // Logged without an exception, since none exists here.
            LogFault(fault);

            return fault;
        }
        public FaultException<HybridStoreFault> LogAndCreateFault(HybridStoreStatus errorCode, string errorFormat, params object[] args)
        {
            var fault = CreateError(errorCode, errorFormat, args);
            LogFault(fault);

            return fault;
        }

        public void LogFault(FaultException<HybridStoreFault> fault, Exception exception)
        {
            var storeFault = fault.Detail;
            // Logs the operation, the status name, the numeric status and the message as
            // structured properties.
            log.Error(exception, "Operation '{operation}' failed: {errorCode}({errorNumber}) - {errorMessage}",
                storeFault.Operation,
                storeFault.ErrorCode,
                (int)storeFault.ErrorCode,
                storeFault.ErrorMessage);
        }
        public void LogFault(FaultException<HybridStoreFault> fault)
        {
            var storeFault = fault.Detail;
            log.Error("Operation '{operation}' failed: {errorCode}({errorNumber}) - {errorMessage}",
                storeFault.Operation,
                storeFault.ErrorCode,
                (int)storeFault.ErrorCode,
                storeFault.ErrorMessage);
        }

        private Pam.License.PamLicense CheckLicense()
        {
            // Validate throws when no valid license is found. The result is then checked for an
            // allowed computer and an accepted module.
            var license = LicenseManager.Validate(typeof(HybridStoreManager), this); // throw on error
            return CheckLicense(license as PamLicense);
        }
        private Pam.License.PamLicense CheckLicense(Pam.License.PamLicense? pamLicense)
        {
            if (pamLicense == null || !pamLicense.IsAllowedComputer)
                throw new HybridStoreException(HybridStoreStatus.NotAllowed, "License Verification: License is invalid (not allowed)!");

            // Any one of four module names is accepted, tried in this order.
            var mod = pamLicense.FindModule("HybridStore") ??
                      pamLicense.FindModule("PAM-STORAGE") ??
                      pamLicense.FindModule("inPoint email") ??
                      pamLicense.FindModule("PAMforERP");

            if (mod == null)
                throw new HybridStoreException(HybridStoreStatus.NotAllowed, "License is invalid (Module not found)!");

            return pamLicense;
        }

        /// <summary>
        /// Call counter for VerifyLicense. All threads share it, and it is incremented atomically.
        /// </summary>
        long licenseCheck = 0;
        /// <summary>
        /// Result of the last full check. While it is true, only every 1000th call checks again.
        /// </summary>
        private bool licenseSuccess = false;
        private bool VerifyLicense(bool forRead)
        {
            // Example: if call 1 succeeds, calls 2 to 999 reuse the result and call 1000 checks
            // again. While the stored result is false, every call checks.
            var checkCount = Interlocked.Increment(ref this.licenseCheck);
            if (licenseSuccess == false || checkCount % 1000 == 0)
            {
                try
                {
                    var license = CheckLicense();
                    // IsAllowedDate decides the result. An overdue license throws for writes but
                    // only makes the result false for reads.
                    licenseSuccess = license.IsAllowedDate;
                    if (licenseSuccess == false && forRead == false)
                        throw new HybridStoreException(HybridStoreStatus.NotAllowed, "License Verification: License Verification: License is invalid (overdue)!");

                    if (licenseSuccess)
                    {
                        // verify that the files didn't exceed the max allowed
                        var hsModule = license.FindModule("HybridStore");
                        // maxFiles comes from the HybridStore module. A value of 0, or no such
                        // module, means there is no file limit.
                        var maxFiles = hsModule?.GetValue("maxFiles", 0L) ?? 0L;

                        if (maxFiles > 0)
                        {
                            // check how many files are in the store, get the information not cached otherwise we are seriously slow!
                            bool foundNotInitialized = false;
                            // Counts are summed in parallel over all tenants, including those in
                            // Error, and each store is asked directly.
                            long total = hsInstances.Values.AsParallel().Sum(hs =>
                            {
                                var value = hs.store.GetFileCount();

                                // value is 'long.MaxValue', if the store is not ready yet (could not be start, because the database is not up!)
                                if (value == long.MaxValue)
                                {
                                    // Set from parallel workers, and it only ever changes from
                                    // false to true.
                                    foundNotInitialized = true;
                                    return 0;
                                }

                                return value;
                            });

                            // For reads, a store that is not ready makes the result false. For
                            // writes, the count without that store is still compared to the limit.
                            if (foundNotInitialized && forRead)
                            {
                                licenseSuccess = false;
                                return licenseSuccess;
                            }

                            // Example: with maxFiles 10000 and a total of 10000, the limit is
                            // reached. Reads log a warning and store false; writes throw
                            // NotAllowed.
                            if (total >= maxFiles)
                            {
                                if (forRead)
                                {
                                    log.Warning("License Verification: The max number of files is reached! (Count: {total}, Allowed: {max}), write request will fail!", total, maxFiles);
                                    licenseSuccess = false;
                                }
                                else
                                    throw new HybridStoreException(HybridStoreStatus.NotAllowed, "License Verification: The max number of files is reached! (Count: {0}, Allowed: {1})!", total, maxFiles);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure stores false, so the next call checks again.
                    licenseSuccess = false;
                    if (ex is AggregateException agg)
                    {
                        // PLINQ wraps worker exceptions in an AggregateException. A single inner
                        // exception is rethrown on its own, while several keep the aggregate.
                        if (agg.InnerExceptions.Count == 1)
                            // when a WCF service/call failed, we need the inner exception otherwise we could hide the relevant error by the outer exception!
                            throw agg.InnerExceptions[0];
                    }
                    throw;
                }
            }
            // The returned value is the stored flag, which may come from an earlier call.
            return licenseSuccess;
        }
    }
}
