/*
 * Keeps file content in configurable storage locations and records files, shared content and
 * location references in a database. Init opens the database, checks or upgrades its version, and
 * starts a background thread. That thread loads locations and schemes into concurrent caches,
 * reads the file count and starts the scheduled jobs. The read, write, duplicate, delete and
 * upload methods then resolve schemes and locations through those caches and fall back to the
 * database on a miss. Each write runs in one database transaction; equal content is shared when
 * single-instance mode is on, required locations are written directly and further optional
 * locations are queued as copy work. The state kept between calls is a file counter, a memory
 * cache of open download streams and the job list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using HybridStore.API;
using HybridStore.API.Config;
using HybridStore.API.Extensions;
using HybridStore.Server.DB;
using HybridStore.Server.Encryption;
using HybridStore.Server.HsLocation;
using HybridStore.Server.HsLocation.S3;
using Pam.Archive;
using Pam.DB;
using Pam.License;
using NorneniaLicense = Pam.License.PamLicense;
using NorneniaLicenseProvider = Pam.License.PamLicenseProvider;
using Serilog;
using Serilog.Context;

namespace HybridStore.Server
{
    /// <summary>
    /// LicenseManager.Validate in CheckLicense consults the provider named here, and CheckLicense
    /// runs every time a location instance is created.
    /// </summary>
    [LicenseProvider(typeof(NorneniaLicenseProvider))]
    internal class HybridStoreServer : IHybridStore, IHybridStoreServer
    {
        /// <summary>
        /// Init replaces this instance with the configured owner, type and connection string. Until
        /// then GetFileCount checks it with HsDatabase.IsNullOrEmpty and reports long.MaxValue
        /// instead of querying.
        /// </summary>
        private HsDatabase dbAccess = new HsDatabase("hs", DatabaseType.Unknown, "", true);
        /// <summary>
        /// Root for temporary transfer files. Init replaces it with the configured temp directory
        /// plus the instance name, and the upload and download subfolders below are created under
        /// it on demand.
        /// </summary>
        private string rootTempDir = Path.GetTempPath();
        /// <summary>
        /// Subfolder names under rootTempDir. Uploaded parts go to upload/&lt;client id&gt;,
        /// temporary copies of client data go to download, and the cleanup job receives both paths.
        /// </summary>
        private const string tempDirUpload = "upload";
        private const string tempDirDownload = "download";

        /// <summary>
        /// Scheme settings keyed by scheme id. ReadSchemes fills it and GetScheme adds missing
        /// entries; an entry is replaced as a whole rather than changed in place.
        /// </summary>
        private readonly ConcurrentDictionary<int, ServerHybridStoreScheme> hsSchemes = new ConcurrentDictionary<int, ServerHybridStoreScheme>();
        /// <summary>
        /// Initialized location drivers keyed by location id. ReadLocations replaces changed
        /// entries and drops deleted ones, and FindLocation adds missing ones.
        /// </summary>
        private readonly ConcurrentDictionary<int, ServerHybridStoreLocation> hsLocations = new ConcurrentDictionary<int, ServerHybridStoreLocation>();
        /// <summary>
        /// Serializes creating location instances in FindLocation and also the first database read
        /// of the file count in GetFileCount.
        /// </summary>
        private readonly object hsLocationsCreationLock = new object();
        /// <summary>
        /// All scheduled jobs. Every access goes through a lock on this list, including the
        /// background init that clears and refills it.
        /// </summary>
        private readonly List<HybridStoreJobBase> hsJobList = new List<HybridStoreJobBase>();

        /// <summary>
        /// Set by both shutdown methods and polled by the init thread between its steps, so that
        /// thread can end early.
        /// </summary>
        private bool shutDown;
        /// <summary>
        /// Holds the init thread while it runs. The thread clears the field in its finally block,
        /// so ShutDownAndWait only finds a thread that is still running or just ending.
        /// </summary>
        private Thread? initInBackground = null;

        #region >>> Setting Properties <<< -------------------------------------
        /// <summary>
        /// is the content of equal files stored only once?
        /// </summary>
        public bool SingleInstance { get; private set; }
        /// <summary>
        /// is the store read-only?
        /// </summary>
        public bool ReadOnly { get; private set; }
        #endregion

        #region >>> Count Cache related members and properties <<< ------------

        /// <summary>
        /// Sliding expiration given to a cached download after a part has been served. It is 30
        /// seconds until SetCacheTime changes it.
        /// </summary>
        private TimeSpan cacheTime = new TimeSpan(0, 0, 30);

        /// <summary>
        /// -1 means not yet read from the database. After that, writes, duplicates and deletes
        /// adjust it with Interlocked, so the value is kept current without querying again.
        /// </summary>
        private long totalFileCount = -1;

        /// <summary>
        /// Only entries stored after this call use the new time; items already in the cache keep
        /// the policy they were stored with.
        /// </summary>
        internal void SetCacheTime(int seconds)
        {
            cacheTime = TimeSpan.FromSeconds(seconds);
        }

        #endregion

        /// <summary>
        /// Created in the constructor without an instance name and created again in Init with the
        /// name, so later log lines carry it.
        /// </summary>
        private ILogger log;
        private Pam.PamStopWatch.SwLog swLog;
        /// <summary>
        /// Set in Init. It is passed to every job and appears in log messages.
        /// </summary>
        private string? instanceName;

        /// <summary>
        /// Constructor, an initialize the logging 
        /// </summary>
        public HybridStoreServer()
        {
            (log, swLog) = LogHelper.CreateLogger("HybridStore.Server.HybridStoreManager");
        }

        /// <summary>
        /// Returns the cached count and loads it once with double-checked locking. The outer test
        /// avoids the lock on most calls, and the inner test stops a second waiting thread from
        /// reading again. Before Init, long.MaxValue is returned and nothing is cached, so a later
        /// call tries the database again.
        /// </summary>
        public long GetFileCount()
        {
            if (totalFileCount == -1)
            {
                lock (hsLocationsCreationLock)
                {
                    if (totalFileCount == -1)
                    {
                        if (HsDatabase.IsNullOrEmpty(dbAccess))
                        {
                            log.Debug($"The HybridStore instance '{instanceName}' was not initialized yet");
                            return long.MaxValue;
                        }

                        using (var con = new HsDbConnection(dbAccess, false))
                        {
                            // The only place where the -1 marker is replaced by a value read from
                            // the database.
                            totalFileCount = con.ReadFileCount();
                        }
                    }
                }
            }

            return totalFileCount;
        }

        #region >>> Normal Implementation Area <<<

        #region >> Initialization <<
        /// <summary>
        /// Must run before any other operation. It replaces the logger, database access and temp
        /// folder. The version check, any automatic database update and the folder creation run
        /// synchronously and throw on failure. Locations, schemes, the count and the jobs are
        /// loaded on a background thread, so the caches can be empty for a short time after Init
        /// returns; GetScheme and FindLocation then fall back to the database.
        /// </summary>
        public void Init(string name, string tempDirectory, DatabaseType dbType,
                            string owner, string connectionString,
                            bool allowJobs, bool readOnly, bool disableSingleInstance = false)
        {
            (log, swLog) = LogHelper.CreateLogger("HybridStore.Server.HybridStoreManager", name);
            instanceName = name;

            using (new Pam.PamStopWatch.PamStopWatch(swLog, "Init"))
            {
                log.InfoFormat("Init {0}", name);

                log.InfoFormat("    {0,-15} : '{1}'", "TempDir", tempDirectory);
                log.InfoFormat("    {0,-15} : '{1}'", "DbType", dbType);
                log.InfoFormat("    {0,-15} : '{1}'", "DbOwner", owner);

                // The connection string is parsed only for logging, with any Password key masked.
                // The unmasked string is still the one handed to HsDatabase.
                var dbShow = new DbConnectionStringBuilder();
                dbShow.ConnectionString = connectionString;
                if (dbShow.ContainsKey("Password")) dbShow["Password"] = "<hidden>";
                log.InfoFormat("    {0,-15} : '{1}'", "DbConnection", dbShow.ConnectionString);

                dbAccess = new HsDatabase(owner, dbType, connectionString, false);

                // create the temp directory for file transfers if not exist
                if (string.IsNullOrEmpty(tempDirectory))
                {
                    tempDirectory = Path.GetTempPath();
                }

                // Each instance gets its own folder. For example, temp directory "/tmp" and name
                // "main" give "/tmp/main"; an empty tempDirectory means the system temp path is
                // used.
                rootTempDir = Path.Combine(tempDirectory, name);
                if (!Directory.Exists(rootTempDir))
                {
                    Directory.CreateDirectory(rootTempDir);
                }

                log.InfoFormat("    {0,-15} : '{1}'", "TempDirUsed", rootTempDir);

                // Single-instance mode is on unless disableSingleInstance is passed. In WriteFile
                // it decides whether existing equal content is searched for and reused.
                SingleInstance = !disableSingleInstance;
                log.InfoFormat("    {0,-15} : '{1}'", "SingleInstance", SingleInstance);

                ReadOnly = readOnly;
                log.InfoFormat("    {0,-15} : '{1}'", "ReadOnly", ReadOnly);

                // A read-only store never starts any jobs; the background thread then skips the
                // whole job block.
                if (readOnly) allowJobs = false;
                log.InfoFormat("    {0,-15} : '{1}'", "AllowJobs", allowJobs);

                // CheckVersion returns false when the database does not fit. An older version is
                // upgraded in place and HsDatabase is constructed again so it reads the new
                // version. Any other mismatch aborts Init with an exception before the background
                // thread is started.
                if (!dbAccess.CheckVersion(out var dbVersion))
                {
                    // not HybridStore DB or updateable
                    if (dbVersion.IsOlderVersion())
                    {
                        log.WarnFormat("    {0,-15} : {1} -> LastChange: {2}: {3} => TRY AUTOUPDATE", "DBVersion", dbVersion.VersionText, dbVersion.LastChange, dbVersion.Info);
                        // The update is given a description that includes the machine and user
                        // name under which Init runs.
                        dbAccess.UpdateDatabase($"Autoupate during INIT on '{Environment.MachineName}' running as '{Environment.UserName}'", log);
                        // re-read dbVersion
                        dbAccess = new HsDatabase(owner, dbType, connectionString);
                    }
                    else
                    {
                        // major DB access error?
                        log.ErrorFormat("    {0,-15} : {1} -> LastChange: {2}: {3}", "DBVersion", dbVersion.VersionText, dbVersion.LastChange, dbVersion.Info);
                        throw new Exception($"The database does not have the correct version: Required: 1.2, Found: {dbVersion.Major}.{dbVersion.Minor}");
                    }
                }
                else
                {
                    log.InfoFormat("    {0,-15} : {1}.{2} -> LastChange: {3}: {4}",
                            "DBVersion", dbVersion.Major, dbVersion.Minor, dbVersion.LastChange, dbVersion.Info);
                }

                // The background thread uses one connection for all steps. shutDown is tested
                // after each step, so a shutdown request stops it between steps. The finally block
                // clears initInBackground however the thread ends.
                initInBackground = new Thread(() =>
                {
                    try
                    {
                        using (var conn = new HsDbConnection(dbAccess, false))
                        {
                            if (shutDown) return;

                            // read or re-read Locations (possible IO-Operations
                            ReadLocations(conn);
                            if (shutDown) return;

                            // read schemes
                            ReadSchemes(conn);
                            if (shutDown) return;

                            // get the total file count
                            GetFileCount();
                            if (shutDown) return;

                            // The lock keeps ShutDown from walking the list while it is cleared
                            // and refilled. shutDown is tested again inside the lock and after
                            // each configured job, so ShutDown stops every job that was added
                            // before it gets the lock.
                            lock (hsJobList)
                            if (allowJobs && !shutDown)
                            {
                                // clear all current jobs
                                hsJobList.Clear();

                                var tempDirs = new string[] {
                                    Path.Combine(rootTempDir, HybridStoreServer.tempDirDownload),
                                    Path.Combine(rootTempDir, HybridStoreServer.tempDirUpload)};

                                // add the clean-up job
                                var deleteJob = HybridStoreJobCacheDelete.CreateAndInitDefault(instanceName, this, tempDirs);
                                deleteJob.StartScheduler();
                                hsJobList.Add(deleteJob);

                                // add the work job
                                var workJob = HybridStoreJobWork.CreateAndInitDefault(instanceName, this);
                                workJob.StartScheduler();
                                hsJobList.Add(workJob);

                                // create all other internal jobs
                                var jobList = conn.JobsListAll(true);
                                foreach (var job in jobList)
                                {
                                    var newJob = new HybridStoreJobClass();
                                    newJob.Init(instanceName, this, job);
                                    // Inactive configured jobs are still added to the list, so
                                    // JobStartScheduler can find and start them later.
                                    if (job.Active) newJob.StartScheduler();
                                    hsJobList.Add(newJob);

                                    if (shutDown) return;
                                }

                                return;
                            }
                        }
                    }
                    finally
                    {
                        initInBackground = null;
                    }
                });
                // A background thread does not keep the process alive if init is still loading
                // when the host exits.
                initInBackground.IsBackground = true;
                initInBackground.Start();
            }
        }

        /// <summary>
        /// Signals the init thread and asks each job to stop without waiting for it. Use
        /// ShutDownAndWait to block until the jobs have stopped.
        /// </summary>
        public void ShutDown()
        {
            shutDown = true;
            log.InfoFormat("shutting down - tell all jobs to shutdown!");
            lock (hsJobList)
            {
                hsJobList.ForEach(delegate (HybridStoreJobBase job)
                {
                    if (job != null) job.StopScheduler(false);
                });
            }
        }

        /// <summary>
        /// Like ShutDown, but it blocks. The init thread gets up to one second to reach one of its
        /// shutDown checks, and each job's StopScheduler is called with wait set to true, so this
        /// call lasts as long as the slowest job takes to stop.
        /// </summary>
        public void ShutDownAndWait()
        {
            shutDown = true;

            try
            {
                var backgroundThread = initInBackground;
                if (backgroundThread != null && backgroundThread.IsAlive)
                {
                    // wait but max 1 sec
                    if (!backgroundThread.Join(1000))
                    {
                        // If the thread has not ended within the second, it is switched to a
                        // foreground thread and the local reference is dropped. The method then
                        // goes on to stop the jobs.
                        backgroundThread.IsBackground = false;
                        backgroundThread = null;
                    }
                }
            }
            catch (Exception ex)
            {
                log.WarnFormat("shutting down - close if init is running: {0}", ex.Message);
            }

            log.InfoFormat("shutting down - wait for all jobs to shutdown!");
            lock (hsJobList)
            {
                hsJobList.ForEach(delegate (HybridStoreJobBase job)
                {
                    if (job != null) job.StopScheduler(true);
                });
            }
        }

        #endregion

        #region >> internal configuration methods <<
        /// <summary>
        /// Re-reads the location settings synchronously on a new connection. Unchanged locations
        /// keep their existing driver instance.
        /// </summary>
        public void ReInitLocations()
        {
            using (new Pam.PamStopWatch.PamStopWatch(swLog, "ReInitLocations"))
            {
                using (var conn = new HsDbConnection(dbAccess, false))
                {
                    ReadLocations(conn);
                }
            }
        }
        /// <summary>
        /// Re-reads all schemes synchronously. Unlike locations, every scheme is rebuilt, whether
        /// it changed or not.
        /// </summary>
        public void ReInitSchemes()
        {
            using (new Pam.PamStopWatch.PamStopWatch(swLog, "ReInitSchemes"))
            {
                using (var conn = new HsDbConnection(dbAccess, false))
                {
                    ReadSchemes(conn);
                }
            }
        }

        /// <summary>
        /// Gives other classes connections with the same database settings. The caller owns the
        /// connection and must dispose it; the bool decides whether a transaction is started.
        /// </summary>
        internal HsDbConnection ConnectDb() => new HsDbConnection(dbAccess, false);
        internal HsDbConnection ConnectDb(bool beginTran) => new HsDbConnection(dbAccess, beginTran);

        #endregion

        #region >> Locations <<

        /// <summary>
        /// Brings the location cache in line with the database. Example: cache {1,2,3}, database
        /// {2,3,4} with 3 changed gives 2 kept, 3 recreated, 4 created and 1 removed. A location
        /// that fails to initialize is logged and skipped. If it already existed, its old instance
        /// stays cached because its id was already removed from the delete list. A new location
        /// that fails is not cached, and FindLocation tries it again later.
        /// </summary>
        private void ReadLocations(HsDbConnection dbConn)
        {
            var cfgLocations = dbConn.LocationListAll();

            // find deleted Locations in DB and remove them
            var existing = hsLocations.Keys.ToList();

            foreach (var cfgLocation in cfgLocations)
            {
                if (hsLocations.TryGetValue(cfgLocation.LocationId, out var hsLocation))
                {
                    existing.Remove(cfgLocation.LocationId);

                    if (hsLocation.IsEqualSetting(cfgLocation))
                    {
                        log.InfoFormat("ReadLocations: reading {0}({1}) SKIP    - already initialized and has not changed!", cfgLocation.Name, cfgLocation.LocationId);
                        continue;
                    }
                    else
                    {
                        log.InfoFormat("ReadLocations: reading {0}({1}) UPDATE - already initialized, but has changed!", cfgLocation.Name, cfgLocation.LocationId);
                    }
                }
                else
                {
                    log.InfoFormat("ReadLocations: reading {0}({1}) INIT   - new location", cfgLocation.Name, cfgLocation.LocationId);
                }

                try
                {
                    var newLocation = new ServerHybridStoreLocation();
                    newLocation.LocationSetting = cfgLocation;
                    newLocation.LocationInstance = this.CreateLocationInstance(cfgLocation);
                    // The indexer replaces the entry in one step, so FindLocation sees either the
                    // old or the new instance. The old instance is just dropped from the cache.
                    hsLocations[cfgLocation.LocationId] = newLocation;
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Unable to init the location of {0}({1}: {2}", cfgLocation.Name, cfgLocation.LocationId, ex.Message);
                    continue;
                }
            }

            foreach (var key in existing)
            {
                if (hsLocations.TryRemove(key, out var removedLocation))
                {
                    log.InfoFormat("ReadLocations: reading {0}({1}) DELETE - location was removed", removedLocation.Name, removedLocation.Id);
                }
            }
        }
        #endregion

        #region >> Schemes <<
        /// <summary>
        /// Same pattern as ReadLocations, but without a change test. Every scheme from the database
        /// is rebuilt and replaces its cache entry, and schemes no longer listed are removed.
        /// </summary>
        private void ReadSchemes(HsDbConnection dbConn)
        {
            var schemeList = dbConn.SchemesListAll();

            // find deleted Schemes in DB and remove them
            var existing = hsSchemes.Keys.ToList();

            foreach (var scheme in schemeList)
            {
                if (hsSchemes.ContainsKey(scheme.SchemeId))
                {
                    log.InfoFormat("ReadSchemes: reading {0}({1}) UPDATE - read scheme again", scheme.Name, scheme.SchemeId);
                }
                else
                {
                    log.InfoFormat("ReadSchemes: reading {0}({1}) NEW    - read scheme", scheme.Name, scheme.SchemeId);
                }

                var newScheme = new ServerHybridStoreScheme(scheme);
                hsSchemes[scheme.SchemeId] = newScheme;

                existing.Remove(scheme.SchemeId);
            }

            foreach (var key in existing)
            {
                if (hsSchemes.TryRemove(key, out var removedScheme))
                {
                    log.InfoFormat("ReadSchemes: reading {0}({1}) DELETE - scheme was removed", removedScheme.Name, removedScheme.SchemeId);
                }
            }
        }
        #endregion

        #region >> License check <<
        /// <summary>
        /// Validates a license for this component through LicenseManager. The cast with "as" turns
        /// a license of another type into null, which the overload below rejects like a missing
        /// license.
        /// </summary>
        private NorneniaLicense CheckLicense()
        {
            var license = LicenseManager.Validate(typeof(HybridStoreManager), this);
            return CheckLicense(license as NorneniaLicense);
        }

        /// <summary>
        /// Throws NotAllowed when there is no license, when the computer is not allowed, or when
        /// none of the four accepted module names is present. Any single module is enough.
        /// </summary>
        private NorneniaLicense CheckLicense(NorneniaLicense? norneniaLicense)
        {
            if (norneniaLicense == null || !norneniaLicense.IsAllowedComputer)
            {
                throw new HybridStoreException(HybridStoreStatus.NotAllowed, "License Verification: License is invalid (not allowed)!");
            }
            if (norneniaLicense.FindModule("HybridStore") == null &&
                        norneniaLicense.FindModule("NORNENIA-STORAGE") == null &&
                        norneniaLicense.FindModule("inPoint email") == null &&
                        norneniaLicense.FindModule("PAMforERP") == null)
            {
                throw new HybridStoreException(HybridStoreStatus.NotAllowed, "License Verification: License is invalid (Module not found)!");
            }
            return norneniaLicense;
        }

        #endregion

        #region >> create location instances <<
        /// <summary>
        /// Builds the driver for one database location. Every driver gets the same download and
        /// upload temp folders through CommonSettings and is initialized with its stored
        /// definition. ReadOnly is forced afterwards when the license date is not allowed or the
        /// whole store is read-only.
        /// </summary>
        private IHybridStoreLocation CreateLocationInstance(HybridStoreLocation dbLocation)
        {
            var commonSettings = new CommonSettings(
                    Path.Combine(rootTempDir, HybridStoreServer.tempDirDownload),
                    Path.Combine(rootTempDir, HybridStoreServer.tempDirUpload));

            // Falls back to the id when the location has no name; for example, an unnamed location
            // 7 is called "7".
            var name = $"{dbLocation.Name ?? dbLocation.LocationId.ToString()}";

            IHybridStoreLocation loc;
            // The type string is lowercased, so "FilePathLocation" and "filepathlocation" both
            // match. A null type gives null here and takes the default branch. An unknown type
            // yields an ErrorLocation carrying a message, instead of an exception at this point.
            switch (dbLocation.LocationType?.ToLower())
            {
                case "centeralocation":
                    loc = new CenteraLocation();
                    break;
                case "filepathlocation":
                    loc = new FilePathLocation();
                    break;
                case "zerobytelocation":
                    loc = new ZeroByteLocation();
                    break;
                case "tivolilocation":
                    loc = new TsmLocation();
                    break;
                case "amazons3location":
                    loc = new AwsS3Location();
                    break;
                case "emcs3location":
                    loc = new EmcS3Location();
                    break;
                default:
                    loc = new ErrorLocation(name, $"The location type {dbLocation.LocationType} is unknown!");
                    break;
            }
            loc.Init(name, dbLocation.LocationDef, commonSettings);

            // CheckLicense throws for an invalid license, so no location can be created without
            // one. A license whose IsAllowedDate is false only makes the location read-only.
            if (!CheckLicense().IsAllowedDate)
            {
                loc.ReadOnly = true;
            }

            if (ReadOnly)
            {
                loc.ReadOnly = true;
            }

            return loc;
        }
        #endregion

        #region >> create internal file names <<
        /// <summary>
        /// Reduces the name's last extension to ASCII letters, digits and the listed punctuation,
        /// and always returns a dot followed by at least one character. Examples: "report.tar.gz"
        /// gives ".gz"; "scan.p d:f" gives ".pdf"; "notes." gives ".bin" because nothing is left;
        /// ".profile" gives ".bin" because a dot at index 0 does not start an extension; "noext"
        /// gives ".bin".
        /// </summary>
        private static string GetSafeExtension(string? fileName)
        {
            if (fileName == null) return ".bin";

            int idx = fileName.LastIndexOf('.');
            if (idx <= 0) return ".bin";

            var extPart = fileName.Substring(idx + 1);
            StringBuilder sb = new StringBuilder(extPart.Length + 1);
            sb.Append('.');
            foreach (var ch in extPart)
            {
                if ((ch >= '0' && ch <= '9') ||
                    (ch >= 'a' && ch <= 'z') ||
                    (ch >= 'A' && ch <= 'Z') ||
                    "_-,;!§$%(){}[]#@".IndexOf(ch) >= 0)
                { sb.Append(ch); }
            }

            if (sb.Length == 1) return ".bin";

            return sb.ToString();
        }

        /// <summary>
        /// Builds the stored name "&lt;locationId&gt;_&lt;sharedId in base
        /// 36&gt;&lt;extension&gt;". The requested digit length is 6 below the threshold, which
        /// equals 36^6 - 1, and 8 from it on. Example: location 4, shared id 1000 and name "a.PDF"
        /// give "4_", then 1000 in base 36 with length 6, then ".PDF".
        /// </summary>
        private static string CreateFileName(int locationId, long sharedId, string? fileName)
        {
            var length = sharedId < 2176782335L ? 6 : 8;
            string ext = GetSafeExtension(fileName);

            return $"{locationId}_{Utils.NumberToString(sharedId, length, 36)}{ext}";
        }
        #endregion

        /// <summary>
        /// Passed as the dispose action of DisposeForLazy in WriteFile. A FileStream is closed and
        /// its file deleted; any other stream is only closed. This includes a FileStream handed in
        /// by the caller, such as the upload file from WriteUploads. A failed delete is logged and
        /// ignored.
        /// </summary>
        private void CleanFileStream(Stream fs)
        {
            if (fs == null) return;
            if (fs is FileStream fileStream)
            {
                var name = fileStream.Name;
                // Closing first releases this stream's own handle, so the handle cannot block the
                // delete.
                fs.Close();
                try
                {
                    File.Delete(name);
                }
                catch (Exception ex)
                {
                    log.WarnFormat("Cleanup of file '{0}' failed, but ignored! ({1}).", name, ex.Message);
                }
            }
            else
            {
                fs.Close();
            }
        }
        /// <summary>
        /// Overload for FileStream that closes and deletes without disposing.
        /// </summary>
        private void CleanFileStream(FileStream fs)
        {
            CleanFileStream(fs, false);
        }

        /// <summary>
        /// Used by the download helpers to remove their temp file on failure. With dispose set to
        /// true the stream is disposed as well, but only after the delete succeeded.
        /// </summary>
        private void CleanFileStream(FileStream fs, bool dispose)
        {
            if (fs == null) return;
            var name = fs.Name;
            fs.Close();
            try
            {
                File.Delete(name);
                if (dispose) fs.Dispose();
            }
            catch (Exception ex)
            {
                log.WarnFormat("Cleanup of file '{0}' failed, but ignored! ({1}).", name, ex.Message);
            }
        }

        #region >> write file <<
        /// <summary>
        /// write a file to every server that is able to hold a file and return the id accessing the file
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public HsWriteResponse WriteFile(HsWriteRequest info)
        {
            // GetScheme throws UnknownScheme before any database or stream work when the scheme
            // does not exist.
            var scheme = GetScheme(info.Scheme);
            long sharedId = 0;
            long fileRefId = 0;
            var now = DateTime.UtcNow;

            var retDate = info.RetentionDate;
            // CorrectDate returns true when it changed retDate, based on now and MinRetentionDays.
            // The corrected retDate, not info.RetentionDate, is used for every row and location
            // write below.
            if (RetentionTime.CorrectDate(ref retDate, now, scheme.MinRetentionDays))
            {
                log.InfoFormat("WriteFile: Checksum: {0}, Size: {1,-8} - updated retention from {2} to {3} (MinRetentionDays={4})",
                        info.CheckSum, info.Size, info.RetentionDate, retDate, scheme.MinRetentionDays);
            }

            // The default name leads CreateFileName to the ".bin" extension.
            if (info.Name == null) info.Name = "unknown.bin";

            // Every command below is prepared on this connection and its transaction. Commit is
            // reached only on the zero-byte path or after all location writes have finished.
            using (var dbConn = dbAccess.ConnectHsDb(true))
            {
                // transaction is aborted automaticaly on error
                using (var dbFindFile = SingleInstance ? dbConn.FindExistingFiles() : null)
                {
                    using (var dbWriteFile = dbConn.WriteNewFile())
                    {
                        using (var dbWriteLoc = dbConn.WriteFileLocation())
                        {
                            using (var dbDuplicate = dbConn.WriteDuplicate())
                            {
                                using (var dbChangeFile = dbConn.ChangeFileRef())
                                {
                                    // these are optional
                                    using (var dbQueue = scheme.Optional ? dbConn.WriteFileWork() : null)
                                    {
                                        // Holds an optional rewindable copy of the data. It stays
                                        // empty while the client stream can be used as it is. On
                                        // leaving the block its stream goes to CleanFileStream,
                                        // which deletes the file if it is a FileStream.
                                        using (var dataStream = new DisposeForLazy<Stream>(CleanFileStream))
                                        {
                                            ExistingFileInfo? foundFile = null;
                                            Md5Value checkSum;

                                            // Without a client checksum the data must be read
                                            // completely to compute one. A FileStream is hashed
                                            // where it is; anything else is copied to a temp file.
                                            // That stream then serves all later comparisons and
                                            // writes.
                                            if (string.IsNullOrEmpty(info.CheckSum))
                                            {
                                                dataStream.Item = DownloadFile(info.Data, out checkSum);
                                            }
                                            else
                                            {
                                                checkSum = new Md5Value(info.CheckSum);
                                            }

                                            // also need to check length == 0, because an empty file has the
                                            // same checksum but uploaded files start empty first
                                            if (info.Size == 0 && info.CheckSum == "D41D8CD98F00B204E9800998ECF8427E")
                                            {
                                                // The constant is the MD5 of empty content. Such a
                                                // file gets a reference row with shared id 0 and is
                                                // never written to any location; DuplicateFile and
                                                // DelFromLocation also treat shared id 0 as having
                                                // no locations. This branch needs the client
                                                // checksum, so an empty upload sent without a
                                                // checksum takes the normal path.
                                                log.InfoFormat("WriteFile: Checksum: {0}, Size: {1,-8} - Duplicate found => Zero-Byte-File",
                                                        "D41D8CD98F00B204E9800998ECF8427E", info.Size);

                                                var getScheme = GetScheme(info.Scheme);

                                                fileRefId = dbDuplicate.Execute(0, info.Scheme, info.Name, now, retDate);

                                                Interlocked.Increment(ref totalFileCount);
                                                dbConn.Commit();
                                                return new HsWriteResponse() { Id = fileRefId };
                                            }
                                            else
                                            {
                                                // check file with same size exists?
                                                var listExistingFiles = dbFindFile?.Execute(info.Size, checkSum);
                                                // dbFindFile is null when single-instance mode is
                                                // off, so the null-conditional yields null and every
                                                // write creates new content. Candidates match both
                                                // size and checksum. Each one is still compared byte
                                                // by byte, and the first equal candidate is used.
                                                if (listExistingFiles != null)
                                                {
                                                    foreach (var dbExisting in listExistingFiles)
                                                    {
                                                        log.InfoFormat("WriteFile: Checksum: {0}, Size: {1,-8} - Duplicate found (ShareId: {2,-8})",
                                                                            dbExisting.CheckSum, dbExisting.FileSize, dbExisting.SharedId);

                                                        bool isEqual = false;
                                                        try
                                                        {
                                                            // Reads the candidate from the first of its
                                                            // locations that works. A failure while reading or
                                                            // comparing is logged and the next candidate is
                                                            // tried, so an unreadable copy only prevents sharing
                                                            // and never blocks the write.
                                                            using (var existingData = ReadFileFromAnyLocation(dbExisting.FileSize, checkSum, dbExisting.Location))
                                                            {
                                                                // At the first comparison the client stream is
                                                                // consumed and copied to a temp file (unless it is a
                                                                // FileStream), because a client stream cannot be
                                                                // read twice. Later candidates and the location
                                                                // writes rewind that copy.
                                                                if (dataStream.IsEmpty)
                                                                {
                                                                    dataStream.Item = DownloadFileAndCompare(info.Data.EmptyIfNull(), existingData, checkSum, out isEqual);
                                                                }
                                                                else
                                                                {
                                                                    // The copy already exists, so it is rewound and
                                                                    // compared again, and the returned stream is
                                                                    // ignored.
                                                                    dataStream.Item.Position = 0;
                                                                    DownloadFileAndCompare(dataStream.Item, existingData, checkSum, out isEqual);
                                                                }

                                                                if (isEqual)
                                                                {
                                                                    foundFile = dbExisting;
                                                                    log.InfoFormat("WriteFile: Checksum: {0}, Size: {1,-8} - Duplicate found (ShareId: {2,-8}) -> content is equal!",
                                                                                        dbExisting.CheckSum, dbExisting.FileSize, dbExisting.SharedId);
                                                                    break;
                                                                }
                                                                else
                                                                {
                                                                    log.InfoFormat("WriteFile: Checksum: {0}, Size: {1,-8} - Duplicate found (ShareId: {2,-8}) -> content is NOT EQUAL!",
                                                                                        dbExisting.CheckSum, dbExisting.FileSize, dbExisting.SharedId);
                                                                }
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            log.WarnFormat("WriteFile: Unable to compare with existing file. Checksum: {0}, Size: {1}, Existing SharedId {2}. {3}\r\n{4}",
                                                                            checkSum, info.Size, dbExisting.SharedId, ex.Message, ex);
                                                        }
                                                    }
                                                }

                                                // New content: WriteNewFile creates the content row
                                                // and the file reference. Its SharedId and HsFileId
                                                // are read from the command afterwards.
                                                if (foundFile == null)
                                                {
                                                    // write into DB
                                                    dbWriteFile.Execute(info.Scheme, info.Name, now, retDate, checkSum, info.Size, 0, "", HsFileType.Normal);
                                                    sharedId = dbWriteFile.SharedId;
                                                    fileRefId = dbWriteFile.HsFileId;
                                                }
                                                else
                                                {
                                                    sharedId = foundFile.SharedId;
                                                    // The found content's retention is extended only
                                                    // when the new date lies in the future.
                                                    // IncreaseRetentionTime also compares it with
                                                    // MaxRetention and touches only locations that
                                                    // support retention.
                                                    if (now < retDate) IncreaseRetentionTime(dbChangeFile, foundFile, retDate);
                                                    else
                                                    {
                                                        log.InfoFormat("WriteFile: Checksum: {0}, Size: {1,-8} - Duplicate found (ShareId: {2,-8}) -> retention-time high enough -> existing: {3} new: {4}!",
                                                                foundFile.CheckSum, foundFile.FileSize, foundFile.SharedId, foundFile.MaxRetention, "<current date>");
                                                    }
                                                    // A new reference row pointing at the found shared
                                                    // id. Its id is returned to the caller, just as for
                                                    // a new file.
                                                    fileRefId = dbDuplicate.Execute(sharedId, info.Scheme, info.Name, now, retDate);
                                                }

                                                // Writing to locations is skipped only for a found
                                                // duplicate in a scheme with SkipForExistingFile.
                                                // Otherwise a duplicate is also checked against each
                                                // scheme location and copied wherever it is missing.
                                                if (foundFile == null || !scheme.SkipForExistingFile)
                                                {
                                                    // writedToStore counts the locations that hold the
                                                    // content after this call, whether the content was
                                                    // already there or just written. optionalEx keeps
                                                    // the most recent failure of an optional location.
                                                    int writedToStore = 0;
                                                    int requiredCount = scheme.RequiredLocations.Length;
                                                    Exception? optionalEx = null;

                                                    if (!scheme.AllOptional)
                                                    {
                                                        // With more than one required location the data is
                                                        // read several times, so a non-rewindable client
                                                        // stream is wrapped in a CachedReadStream that uses
                                                        // the upload temp folder. With one required location
                                                        // and no copy, the client stream is written
                                                        // directly.
                                                        if (requiredCount > 1 && dataStream.IsEmpty)
                                                            dataStream.Item = new CachedReadStream(info.Data.EmptyIfNull(), Path.Combine(rootTempDir, HybridStoreServer.tempDirUpload), 0, false);

                                                        // go over all required locations
                                                        foreach (var loc in scheme.RequiredLocations)
                                                        {
                                                            if (foundFile != null)
                                                            {
                                                                // For a duplicate, a location whose rows already
                                                                // list this content is counted but not written
                                                                // again.
                                                                if (foundFile.Location.Exists(x => x.LocationId == loc.LocationId))
                                                                {
                                                                    ++writedToStore;
                                                                    log.InfoFormat("WriteFile: Checksum: {0}, Size: {1,-8} - Duplicate found: SharedId {2}, already in location {3} (required)",
                                                                        checkSum, info.Size, foundFile.SharedId, loc.LocationId);

                                                                    continue; // already in this location
                                                                }
                                                                else
                                                                {
                                                                    log.InfoFormat("WriteFile: Checksum: {0}, Size: {1,-8} - Duplicate found: SharedId {2}, not in location {3} (required)",
                                                                           checkSum, info.Size, foundFile.SharedId, loc.LocationId);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                log.InfoFormat("WriteFile: Checksum: {0}, Size: {1,-8} - write new file : location {2} (required)",
                                                                    checkSum, info.Size, loc.LocationId);
                                                            }

                                                            // ignore rewind if it's a memory/io stream (no one else is using the
                                                            // stream as memory/io)
                                                            if (!dataStream.IsEmpty) dataStream.Item.Position = 0;

                                                            var fileName = CreateFileName(loc.LocationId, sharedId, info.Name);

                                                            // write into the file system location
                                                            var locationRef = this.GetLocation(loc.LocationId).WriteFile(
                                                                        dataStream.Item ?? info.Data.EmptyIfNull(),
                                                                        fileName, checkSum, info.Size, retDate);

                                                            // The driver's returned reference is stored as the
                                                            // location row. Part position -1 marks an unchunked
                                                            // file, which is the only kind the read methods
                                                            // accept. An exception from a required location is
                                                            // not caught and ends the method before Commit.
                                                            dbWriteLoc.Execute(sharedId, loc.LocationId, -1, locationRef, null, 0);
                                                            log.InfoFormat("WriteFile: Checksum: {0}, Size: {1,-8} - write new file : location {2} (written to location)",
                                                                                    checkSum, info.Size, loc.LocationId);

                                                            ++writedToStore;
                                                        }
                                                    }

                                                    // go over optional locations
                                                    foreach (var loc in scheme.OptionalLocations)
                                                    {
                                                        if (foundFile != null)
                                                        {
                                                            if (foundFile.Location.Exists(x => x.LocationId == loc.LocationId))
                                                            {
                                                                ++writedToStore;
                                                                log.InfoFormat("WriteFile: Checksum: {0}, Size: {1,-8} - Duplicate found: SharedId {2}, already in location {3} (optional)",
                                                                    checkSum, info.Size, foundFile.SharedId, loc.LocationId);
                                                                continue; // already in this location
                                                            }
                                                            else
                                                            {
                                                                log.InfoFormat("WriteFile: Checksum: {0}, Size: {1,-8} - Duplicate found: SharedId {2}, not in location {3} (optional)",
                                                                        checkSum, info.Size, foundFile.SharedId, loc.LocationId);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            log.InfoFormat("WriteFile: Checksum: {0}, Size: {1,-8} - write new file : location {2} (optional)",
                                                                    checkSum, info.Size, loc.LocationId);
                                                        }

                                                        // write into queue?
                                                        try
                                                        {
                                                            // An optional location is written immediately only
                                                            // while no location holds the content yet. After
                                                            // that, each further optional location is queued as
                                                            // a Copy work item with its priority. Example: a
                                                            // scheme with only optional locations A and B writes
                                                            // A now and queues B; a duplicate already in A
                                                            // counts A and queues B.
                                                            if (writedToStore == 0)
                                                            {
                                                                if (!dataStream.IsEmpty) dataStream.Item.Position = 0;

                                                                var fileName = CreateFileName(loc.LocationId, sharedId, info.Name);

                                                                // write into the file system location
                                                                var locationRef = GetLocation(loc.LocationId).WriteFile(
                                                                            dataStream.Item ?? info.Data.EmptyIfNull(),
                                                                            fileName, checkSum, info.Size, retDate);

                                                                dbWriteLoc.Execute(sharedId, loc.LocationId, -1, locationRef, null, 0);

                                                                writedToStore++;

                                                                log.InfoFormat("WriteFile: Checksum: {0}, Size: {1,-8} - write new file : location {2} (written to location)",
                                                                        checkSum, info.Size, loc.LocationId);
                                                            }
                                                            else
                                                            {
                                                                // dbQueue exists only when scheme.Optional was true
                                                                // when the commands were prepared. This exception is
                                                                // caught just below and kept as optionalEx, like any
                                                                // other failure.
                                                                if (dbQueue == null)
                                                                {
                                                                    throw new HybridStoreException(HybridStoreStatus.UnknownError,
                                                                            $"Internal program error, the enqueue work command is not set '{scheme.Name}' ({scheme.SchemeId})!");
                                                                }

                                                                dbQueue.Execute(sharedId, (int)HybridStoreJobStep.LocationStepType.Copy, loc.LocationId, loc.Priority);

                                                                log.InfoFormat("WriteFile: Checksum: {0}, Size: {1,-8} - write new file : location {2} (written to queue)",
                                                                        checkSum, info.Size, loc.LocationId);
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // A failing optional location does not abort the
                                                            // write on its own. It matters only when no location
                                                            // at all ends up holding the content.
                                                            optionalEx = ex;
                                                            log.WarnFormat("WriteFile: write file to location {0} failed!. {1}\r\n{2} ", loc.LocationId, ex.Message, ex);
                                                        }
                                                    }

                                                    // Zero here means every location failed or the
                                                    // scheme lists none. The last optional failure is
                                                    // rethrown, or a generic error if there was none, so
                                                    // the transaction is never committed.
                                                    if (writedToStore == 0)
                                                    {
                                                        throw optionalEx ?? new HybridStoreException(HybridStoreStatus.UnknownError,
                                                            $"Unable to save a file using the scheme '{scheme.Name} ({scheme.SchemeId})'! The list of location seems empty.");
                                                    }
                                                }

                                                Interlocked.Increment(ref totalFileCount);

                                                dbConn.Commit();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return new HsWriteResponse() { Id = fileRefId };
        }

        /// <summary>
        /// Each location copy is touched only when the new date is later than MaxRetention. For a
        /// copy stored inside a container, the container's id (ContainerSid) is passed on;
        /// otherwise the content's own shared id is used.
        /// </summary>
        private void IncreaseRetentionTime(HS_ChangeFileRef dbFileRef, ExistingFileInfo existingSharedFile, DateTime newRetentionDate)
        {
            // fix the retention time

            if (existingSharedFile.MaxRetention < newRetentionDate)
            {
                log.InfoFormat("WriteFile: Checksum: {0}, Size: {1,-8} - Duplicate found (ShareId: {2,-8}) -> increase retention-time -> existing: {3} new: {4}!",
                        existingSharedFile.CheckSum, existingSharedFile.FileSize, existingSharedFile.SharedId, existingSharedFile.MaxRetention, newRetentionDate);

                foreach (var extFile in existingSharedFile.Location)
                {
                    var sid = extFile.ContainerSid == 0 ? existingSharedFile.SharedId : extFile.ContainerSid;
                    IncreaseRetentionTime(dbFileRef, sid, extFile.LocationId, extFile.PartPosition, extFile.LocationRef, newRetentionDate);
                }
            }
            else
            {
                log.InfoFormat("WriteFile: Checksum: {0}, Size: {1,-8} - Duplicate found (ShareId: {2,-8}) -> retention-time high enough -> existing: {3} new: {4}!",
                        existingSharedFile.CheckSum, existingSharedFile.FileSize, existingSharedFile.SharedId, existingSharedFile.MaxRetention, newRetentionDate);
            }
        }



        /// <summary>
        /// Asks the driver to extend the retention. Only a location that supports retention and
        /// reports success can change the stored reference, and the database row is updated only
        /// when the driver returns a non-empty new reference. GetLocation throws for an unknown
        /// location, which ends the caller before its Commit.
        /// </summary>
        private void IncreaseRetentionTime(HS_ChangeFileRef dbFileRef, long changeSid, int locationId, long partPosition, string locationRef, DateTime newRetentionDate)
        {
            {
                var location = GetLocation(locationId);
                if (location.SupportRetentionTime && location.ChangeRetentionTime(locationRef, newRetentionDate, out var newLocRef))
                {
                    // the location may have changed the stream for this location
                    if (!string.IsNullOrEmpty(newLocRef))
                    {
                        dbFileRef.Execute(changeSid, locationId, partPosition, newLocRef);
                    }
                }
            }
        }

        /// <summary>
        /// delete a file on this location (no DB handling)
        /// </summary>
        /// <param name="physFile"></param>
        private void DeleteFileInLocation(FileLocationInfoPhysical physFile)
        {
            // GetLocation throws UnknownLocation rather than skipping the entry. Only the stored
            // file is deleted here; the database rows are left unchanged.
            var driver = GetLocation(physFile.LocationId);
            driver.DeleteFile(physFile.LocationRef);
        }

        /// <summary>
        /// Tries each location for a direct range read, which needs driver support and a reference
        /// that is neither encrypted nor gzip-compressed; the first such location returns at once.
        /// Locations that can only deliver the whole file are collected. Unless rangeOnly forbids
        /// it, they are read in full and wrapped in a PartialStream over position and length.
        /// Otherwise the last recorded error is thrown, or a generic one.
        /// </summary>
        private Stream ReadFileRangeFromAnyLocation(long size, string checksum, List<FileLocationInfoFull> fileLocations,
                                                    long position, long length, bool rangeOnly)
        {
            Exception? firstEx = null;
            List<FileLocationInfoFull>? fullRead = null;

            // try to get the file from every location until an error or success
            foreach (var physFile in fileLocations)
            {
                try
                {
                    var onLocation = FindLocation(physFile.LocationId);
                    if (onLocation == null)
                    {
                        firstEx = new HybridStoreException(HybridStoreStatus.UnknownLocation, "The location {0} is not defined!", physFile.LocationId);
                        continue;
                    }

                    // Chunked entries (a part position together with a shared id) and entries that
                    // are not plain Normal files are rejected per location. The exception is only
                    // recorded, so another location can still serve the file.
                    if (physFile.PartPosition != -1 && physFile.SharedId != 0)
                    {
                        // packed/chunked file provided
                        throw new NotSupportedException("Files saved in chunks are not supported!");
                    }

                    if (physFile.FileType == HsFileType.Normal && physFile.ContainerSid == 0)
                    {
                        // The stored reference string is parsed to read its encryption and
                        // compression flags. A range read goes straight to the stored bytes, so
                        // encrypted or compressed copies are read in full instead.
                        LocationRef locationRef = new LocationRef(physFile.LocationRef);
                        if (onLocation.SupportRangeRead == true && !locationRef.Encrypted && !locationRef.GZipCompression)
                        {
                            // directly partial/range read from the location
                            return onLocation.ReadFileRange(physFile.LocationRef, checksum, position, length);
                        }
                        else
                        {
                            if (fullRead == null) fullRead = new List<FileLocationInfoFull>();
                            fullRead.Add(physFile);
                        }
                    }
                    else
                    {
                        throw new NotSupportedException("Files other then 'Normal' are not supported!");
                    }
                }
                catch (Exception ex)
                {
                    firstEx = ex;
                }
            }

            // no partial read possible, so get a partial stream
            if (fullRead != null && !rangeOnly)
            {
                return new PartialStream(ReadFileFromAnyLocation(size, checksum, fullRead), position, length, true, false, true);
            }

            // throw on any error that occured
            throw firstEx ?? new HybridStoreException(HybridStoreStatus.UnknownError, "Unable to read the file from any location (no detailed exception)!");
        }

        /// <summary>
        /// Returns the stream from the first location that opens the file; if a location fails, the
        /// next one is tried. If none works, the exception from the last failing location is
        /// thrown. The returned stream belongs to the caller.
        /// </summary>
        private Stream ReadFileFromAnyLocation(long size, string checksum, List<FileLocationInfoFull> fileLocations)
        {
            Exception? firstEx = null;

            // try to get the file from every location until an error or success
            foreach (var physFile in fileLocations)
            {
                log.InfoFormat("ReadFileFromAnyLocation: Checksum: {0}, Size: {1,-8}, LocationId: {2,-8}", checksum, size, physFile.LocationId);

                try
                {
                    var onLocation = FindLocation(physFile.LocationId);
                    if (onLocation == null)
                    {
                        firstEx = new HybridStoreException(HybridStoreStatus.UnknownLocation, "The location {0} is not defined!", physFile.LocationId);
                        continue;
                    }

                    if (physFile.PartPosition != -1 && physFile.SharedId != 0)
                    {
                        // packed/chunked file provided
                        throw new NotSupportedException("Files saved in chunks are not supported!");
                    }

                    Stream dataStream;
                    if (physFile.FileType == HsFileType.Normal && physFile.ContainerSid == 0)
                    {
                        dataStream = onLocation.ReadFile(physFile.LocationRef, checksum);
                    }
                    else
                    {
                        throw new NotSupportedException("Files other then 'Normal' are not supported!");
                    }

                    return dataStream;
                }
                catch (Exception ex)
                {
                    firstEx = ex;
                }
            }

            // throw on any error that occured
            throw firstEx ?? new HybridStoreException(HybridStoreStatus.UnknownError, "Unable to read the file from any location (no detailed exception)!");
        }

        /// <summary>
        /// Unlike the read methods, this visits every location, and a failing location does not
        /// throw. Each driver result is tagged with its location id. An unknown location or any
        /// exception becomes an entry with LocationCounter -1 and a status code, so the result has
        /// at least one entry per location.
        /// </summary>
        private List<HsFileVerification> VerifyFileFromAllLocation(long size, string checksum, List<FileLocationInfoFull> fileLocations)
        {
            var result = new List<HsFileVerification>();

            // try to get the file from every location until an error or success
            foreach (var physFile in fileLocations)
            {
                try
                {
                    var onLocation = FindLocation(physFile.LocationId);
                    if (onLocation == null)
                    {
                        var onError = new HsFileVerification();
                        onError.LocationId = physFile.LocationId;
                        onError.LocationCounter = -1;
                        onError.StatusCode = HybridStoreStatus.UnknownLocation;
                        onError.ErrorMessage = $"The location {physFile.LocationId} is not defined!";
                        result.Add(onError);
                        continue;
                    }

                    var verifications = onLocation.VerifyFile(physFile.LocationRef, checksum);
                    if (verifications != null)
                    {
                        foreach (var item in verifications)
                        {
                            item.LocationId = physFile.LocationId;
                        }
                        result.AddRange(verifications);
                    }
                }
                catch (Exception ex)
                {
                    var onError = new HsFileVerification();
                    onError.LocationId = physFile.LocationId;
                    onError.LocationCounter = -1;
                    onError.StatusCode = HybridStoreStatus.UnknownError;
                    onError.ErrorMessage = ex.Message;
                    result.Add(onError);
                }
            }

            return result;
        }

        /// <summary>
        /// Overload used by WriteToLocation. It opens the stream before checking PartPosition and
        /// disposes it again for chunked entries. Unlike the other overload, it rejects any part
        /// position other than -1 whatever the shared id is.
        /// </summary>
        private Stream ReadFileFromAnyLocation(long size, string checksum, List<FileLocationInfoPhysical> fileLocations)
        {
            Exception? firstEx = null;

            // try to get the file from every location until an error or success
            foreach (var physFile in fileLocations)
            {
                try
                {
                    var onLocation = FindLocation(physFile.LocationId);
                    if (onLocation == null)
                    {
                        firstEx = new HybridStoreException(HybridStoreStatus.UnknownLocation, "The location {0} is not defined!", physFile.LocationId);
                        continue;
                    }

                    var dataStream = onLocation.ReadFile(physFile.LocationRef, checksum);

                    if (physFile.PartPosition != -1)
                    {
                        dataStream.Dispose();
                        throw new NotSupportedException("Files saved in chunks are not supported!");
                    }
                    else
                    {
                        return dataStream;
                    }
                }
                catch (Exception ex)
                {
                    firstEx = ex;
                }
            }

            // throw on any error that occured
            throw firstEx ?? new HybridStoreException(HybridStoreStatus.UnknownError, "Unable to read the file from any location (no detailed exception)!");
        }

        /// <summary>
        /// Returns a rewindable stream of the client data together with its MD5. A client
        /// FileStream is hashed where it is and returned itself, without a copy. Any other stream
        /// is copied in 32 KB blocks into a new temp file while the hash is updated per block, and
        /// the file is rewound before it is returned. removeOnError is cleared just before the
        /// successful return, so the finally block deletes the temp file only on failure.
        /// </summary>
        private FileStream DownloadFile(Stream clientStream, out Md5Value md5Ref)
        {
            var removeOnError = false;
            var source = clientStream as FileStream;
            try
            {
                if (source != null)
                {
                    md5Ref = Md5Value.CreateMD5(source);
                    return source;
                }
                else
                {
                    var data = clientStream.EmptyIfNull();
                    source = CreateTempFile(true);
                    removeOnError = true;

                    var readByte = new byte[32768];
                    // read starts at 1 only to enter the loop. The last pass reads 0 bytes and
                    // then writes and hashes nothing.
                    int read = 1;
                    var md5Calc = MD5.Create();

                    while (read > 0)
                    {
                        read = data.Read(readByte, 0, readByte.Length);
                        source.Write(readByte, 0, read);
                        md5Calc.TransformBlock(readByte, 0, read, readByte, 0);
                    }

                    // Finishing with an empty final block completes the hash, so Hash can be read.
                    md5Calc.TransformFinalBlock(readByte, 0, 0);
                    md5Ref = new Md5Value(md5Calc.Hash);

                    removeOnError = false;
                    source.Position = 0;
                    return source;
                }
            }
            finally
            {
                if (removeOnError)
                {
                    CleanFileStream(source, true);
                }
            }
        }

        /// <summary>
        /// GUID names keep temp files apart, and CreateNew fails rather than overwrite an existing
        /// file. Init creates only the root folder, so a missing subfolder is created and the open
        /// is tried once more. FileShare.Read lets others read the file while this stream writes
        /// it.
        /// </summary>
        private FileStream CreateTempFile(bool forDownload)
        {
            var subDir = forDownload ? HybridStoreServer.tempDirDownload : HybridStoreServer.tempDirUpload;
            var file = Path.Combine(rootTempDir, subDir, Guid.NewGuid().ToString());
            try
            {
                return new FileStream(file, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read);
            }
            catch (DirectoryNotFoundException)
            {
                var dir = Path.Combine(rootTempDir, subDir);
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                return new FileStream(file, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read);
            }
        }

        /// <summary>
        /// Reads until length bytes are collected or the stream ends, because Read may return fewer
        /// bytes than asked. It returns the number actually read. Example: asking for 32768 from a
        /// stream that delivers 20000 and then 12768 fills the buffer in two calls and returns
        /// 32768; a stream that ends after 5000 bytes gives 5000.
        /// </summary>
        private int StreamReadExactLength(Stream strm, ref byte[] result, int length)
        {
            int position = 0;
            do
            {
                int temp = strm.Read(result, position, length);
                if (temp == 0) break;

                position += temp;
                length -= temp;

            } while (length > 0);

            return position;
        }

        /// <summary>
        /// Does one pass over the client stream. It copies the data to a temp file unless it is
        /// already a FileStream, hashes it, and compares it block by block with the existing
        /// content. After the first difference or a short read from the existing stream, isEqual
        /// stays false and comparing stops, but copying and hashing continue to the end. A hash
        /// that differs from md5Ref throws CheckSumError and deletes a temp copy.
        /// </summary>
        private FileStream DownloadFileAndCompare(Stream clientStream, Stream existingFile, Md5Value md5Ref, out bool isEqual)
        {
            using (new Pam.PamStopWatch.PamStopWatch(swLog, "DownloadFileAndCompare (expected checksum)", md5Ref))
            {
                var source = clientStream as FileStream;

                var removeOnError = false;
                try
                {
                    bool needCopy = true;

                    if (source == null)
                    {
                        source = CreateTempFile(true);
                        removeOnError = true;
                    }
                    else
                    {
                        needCopy = false;
                    }

                    var readByte = new byte[32768];
                    var checkByte = new byte[32768];
                    int read = 1;
                    isEqual = true;
                    var md5Calc = System.Security.Cryptography.MD5.Create();

                    while (read > 0)
                    {
                        read = clientStream.Read(readByte, 0, readByte.Length);
                        if (needCopy) source.Write(readByte, 0, read);

                        md5Calc.TransformBlock(readByte, 0, read, readByte, 0);

                        if (isEqual)
                        {
                            if (StreamReadExactLength(existingFile, ref checkByte, read) != read)
                            {
                                isEqual = false;
                            }
                            else
                            {
                                // Only the first read bytes are compared; the rest of both buffers
                                // may still hold data from earlier blocks.
                                isEqual = ServerUtils.ArraysEqual(readByte, checkByte, read);
                            }
                        }
                    }

                    md5Calc.TransformFinalBlock(readByte, 0, 0);

                    // verify the checksum
                    var downloadChecksum = new Md5Value(md5Calc.Hash);
                    // The checksum is checked only after the whole stream has been read, so a
                    // mismatch found at the end still discards the whole copy.
                    if ((Md5Value)downloadChecksum != md5Ref)
                    {
                        throw new HybridStoreException(HybridStoreStatus.CheckSumError,
                            $"Unable to download file from client, the checksum was '{downloadChecksum.AsString}', but should have been '{md5Ref.AsString}'");
                    }

                    removeOnError = false;
                    return source;
                }
                finally
                {
                    if (removeOnError)
                    {
                        CleanFileStream(source, true);
                    }
                }
            }
        }
        #endregion

        #region >> read file <<
        /// <summary>
        /// With the HsFileIdUsed flag set, the id is looked up through the shared-id query, and the
        /// error text then calls it a SharedId. Metadata comes from properties that the command
        /// fills during Execute, and the returned rows list the stored copies. With DontReadData
        /// only metadata and an empty read-only stream are returned. Otherwise the open stream of
        /// the first readable copy is returned, and the caller must dispose it.
        /// </summary>
        public HsReadResponse ReadFile(HsReadRequest fileid)
        {
            var isHsId = ServerUtils.IsFlagSet(fileid.Flags, HybridStoreOptions.HsFileIdUsed);
            var dontReadData = ServerUtils.IsFlagSet(fileid.Flags, HybridStoreOptions.DontReadData);

            using (var conn = dbAccess.ConnectHsDb(true))
            {
                using (var dbGetRef = isHsId ? conn.GetFileBySharedIdDetailed() : conn.GetFile())
                {
                    var result = dbGetRef.Execute(fileid.Id);
                    if (result == null || result.Count == 0)
                    {
                        throw new HybridStoreException(HybridStoreStatus.FileNotFound, "The file with the {0} {1} was not found in HybridStore!",
                                                isHsId ? "SharedId" : "HsFileId", fileid.Id);
                    }

                    var readResult = new HsReadResponse()
                    {
                        Scheme = dbGetRef.SchemeId,
                        RetentionDate = dbGetRef.RetentionDate,
                        CreationDate = dbGetRef.CreationDate,
                        Name = dbGetRef.Name,
                        Size = dbGetRef.FileSize,
                        CheckSum = dbGetRef.CheckSum,
                        FileType = HsFileType.Normal,
                    };

                    if (dontReadData)
                    {
                        readResult.Data = new MemoryStream(Array.Empty<Byte>(), false);
                    }
                    else
                    {
                        // A missing checksum falls back to the MD5 of empty content before the
                        // drivers are asked for the file.
                        readResult.Data = ReadFileFromAnyLocation(readResult.Size, readResult.CheckSum ?? "D41D8CD98F00B204E9800998ECF8427E", result);
                    }

                    return readResult;
                }
            }
        }

        /// <summary>
        /// A Length of zero behaves like DontReadData. FastReadOnly is passed on as rangeOnly, so
        /// the call fails rather than read whole files when no location supports a direct range
        /// read.
        /// </summary>
        public HsReadRangeResponse ReadFileRange(HsReadRangeRequest fileid)
        {
            var isHsId = ServerUtils.IsFlagSet(fileid.Flags, HybridStoreOptions.HsFileIdUsed);
            var dontReadData = fileid.Length == 0 || ServerUtils.IsFlagSet(fileid.Flags, HybridStoreOptions.DontReadData);
            var rangeOnly = ServerUtils.IsFlagSet(fileid.Flags, HybridStoreOptions.FastReadOnly);

            using (var conn = dbAccess.ConnectHsDb(true))
            {
                using (var dbGetRef = isHsId ? conn.GetFileBySharedIdDetailed() : conn.GetFile())
                {
                    var result = dbGetRef.Execute(fileid.Id);
                    if (result == null || result.Count == 0)
                    {
                        throw new HybridStoreException(HybridStoreStatus.FileNotFound, "The file with the {0} {1} was not found in HybridStore!",
                                                isHsId ? "SharedId" : "HsFileId", fileid.Id);
                    }

                    var readResult = new HsReadRangeResponse()
                    {
                        Scheme = dbGetRef.SchemeId,
                        RetentionDate = dbGetRef.RetentionDate,
                        CreationDate = dbGetRef.CreationDate,
                        Name = dbGetRef.Name,
                        Size = dbGetRef.FileSize,
                        CheckSum = dbGetRef.CheckSum,
                        FileType = HsFileType.Normal,
                    };

                    if (dontReadData)
                    {
                        readResult.Data = new MemoryStream(Array.Empty<Byte>(), false);
                        readResult.RangeSize = 0;
                    }
                    else
                    {
                        // RangeSize is clipped to the bytes left after Position. Example: size
                        // 1000, position 900, length 500 give RangeSize 100. Position 1200 gives
                        // -200 and an empty stream, and position 1000 gives RangeSize 0.
                        var remainingSize = readResult.Size - fileid.Position;
                        if (remainingSize < 0)
                        {
                            readResult.Data = new MemoryStream(Array.Empty<Byte>(), false);
                            readResult.RangeSize = 0;
                        }
                        else
                        {
                            readResult.RangeSize = remainingSize < fileid.Length ? remainingSize : fileid.Length;

                            var stream = ReadFileRangeFromAnyLocation(readResult.Size, readResult.CheckSum ?? "D41D8CD98F00B204E9800998ECF8427E",
                                    result, fileid.Position, readResult.RangeSize, rangeOnly);

                            readResult.Data = stream;
                        }
                    }

                    return readResult;
                }
            }
        }

        /// <summary>
        /// Same lookup as ReadFile, but no location is touched. The raw location rows are
        /// serialized to JSON into Info.
        /// </summary>
        public HsInfoResponse ReadInfo(HsReadRequest fileid)
        {
            var isHsId = ServerUtils.IsFlagSet(fileid.Flags, HybridStoreOptions.HsFileIdUsed);

            using (var conn = dbAccess.ConnectHsDb(true))
            {
                using (var dbGetRef = isHsId ? conn.GetFileBySharedIdDetailed() : conn.GetFile())
                {
                    var result = dbGetRef.Execute(fileid.Id);
                    if (result == null || result.Count == 0)
                    {
                        throw new HybridStoreException(HybridStoreStatus.FileNotFound, "The file with the {0} {1} was not found in HybridStore!",
                                                isHsId ? "SharedId" : "HsFileId", fileid.Id);
                    }

                    return new HsInfoResponse()
                    {
                        Scheme = dbGetRef.SchemeId,
                        RetentionDate = dbGetRef.RetentionDate,
                        CreationDate = dbGetRef.CreationDate,
                        Name = dbGetRef.Name,
                        Size = dbGetRef.FileSize,
                        CheckSum = dbGetRef.CheckSum,
                        FileType = HsFileType.Normal,
                        Info = Utils.ToJSON(result)
                    };
                }
            }
        }

        /// <summary>
        /// Adds per-location verification results. VerifyFileFromAllLocation turns location
        /// failures into entries, so a missing or broken copy shows up in FileVerify; only an
        /// unknown file id throws.
        /// </summary>
        public HsVerificationResponse VerifyFile(HsReadRequest fileid)
        {
            var isHsId = ServerUtils.IsFlagSet(fileid.Flags, HybridStoreOptions.HsFileIdUsed);

            using (var conn = dbAccess.ConnectHsDb(true))
            {
                using (var dbGetRef = isHsId ? conn.GetFileBySharedIdDetailed() : conn.GetFile())
                {
                    var result = dbGetRef.Execute(fileid.Id);
                    if (result == null || result.Count == 0)
                    {
                        throw new HybridStoreException(HybridStoreStatus.FileNotFound, "The file with the {0} {1} was not found in HybridStore!",
                                                isHsId ? "SharedId" : "HsFileId", fileid.Id);
                    }

                    var response = new HsVerificationResponse()
                    {
                        Scheme = dbGetRef.SchemeId,
                        RetentionDate = dbGetRef.RetentionDate,
                        CreationDate = dbGetRef.CreationDate,
                        Name = dbGetRef.Name,
                        Size = dbGetRef.FileSize,
                        CheckSum = dbGetRef.CheckSum,
                        FileType = HsFileType.Normal,
                        Info = Utils.ToJSON(result)
                    };
                    response.FileVerify = VerifyFileFromAllLocation(response.Size, response.CheckSum ?? "D41D8CD98F00B204E9800998ECF8427E", result);

                    return response;
                }
            }
        }

        /// <summary>
        /// The database command decides whether the new date changes anything. If Changed is false,
        /// the method returns false and nothing is committed. Only a future date is pushed to the
        /// locations, where IncreaseRetentionTime may rewrite location references. The database
        /// update and those reference changes are committed together.
        /// </summary>
        public bool ChangeRetentionTime(Guid clientId, long fileId, DateTime retDate)
        {
            using (var dbConn = dbAccess.ConnectHsDb(true))
            {
                using (var dbChangeFile = dbConn.ChangeFileRef())
                {
                    using (var dbIncRet = dbConn.IncreaseRetentionDate())
                    {
                        var result = dbIncRet.Execute(fileId, retDate);
                        if (!dbIncRet.Changed) return false;

                        var now = DateTime.UtcNow;
                        if (retDate > now)
                        {
                            // update all locations
                            foreach (var item in result)
                            {
                                IncreaseRetentionTime(dbChangeFile, item.SharedId, item.LocationId, item.PartPosition, item.LocationRef, retDate);
                            }
                        }
                        else
                        {
                            log.InfoFormat("ChangeRetentionTime: HsFileId: {0}, retention-date {1} is less then now (no file access needed)", fileId, retDate);
                        }

                        dbConn.Commit();
                    }
                }
            }

            return true;
        }
        #endregion read file

        #region >> delete file <<
        /// <summary>
        /// The database command removes the reference and returns the location rows whose stored
        /// files must be deleted. A container that is still referenced throws NotAllowed, and a
        /// retention date that still protects the file throws FileIsProtected with that date. The
        /// stored files are deleted before Commit, so a failing driver delete throws and the
        /// database deletion is never committed.
        /// </summary>
        public bool DeleteFile(Guid clientId, long fileId)
        {
            using (var dbConn = dbAccess.ConnectHsDb(true))
            {
                using (var dbDeleteFileAll = dbConn.DeleteFileAll())
                {
                    var result = dbDeleteFileAll.Execute(fileId);

                    if (dbDeleteFileAll.Result == HS_DeleteFileAll.DeleteResult.Error_ContainerInUse)
                    {
                        throw new HybridStoreException(HybridStoreStatus.NotAllowed,
                                "The file {0} can't be deleted, it's a container which is still referenced!", fileId);
                    }

                    if (dbDeleteFileAll.Result == HS_DeleteFileAll.DeleteResult.Error_RetentionDate)
                    {
                        throw new HybridStoreException(HybridStoreStatus.FileIsProtected,
                                "The file {0} can't be deleted, it's protected till '{1}'!", fileId, dbDeleteFileAll.RetentionDate);
                    }

                    // The enum's default value is treated as nothing done. It returns false before
                    // any location or the counter is touched.
                    if (dbDeleteFileAll.Result == default(HS_DeleteFileAll.DeleteResult))
                    {
                        return false;
                    }

                    // delete all locations
                    foreach (var item in result)
                    {
                        DeleteFileInLocation(item);
                    }

                    // The counter drops once per deleted reference, even when the returned
                    // location list is empty.
                    Interlocked.Decrement(ref totalFileCount);
                }

                dbConn.Commit();
            }

            return true;
        }
        #endregion

        #region >> duplicate file <<
        /// <summary>
        /// Adds a new file reference to existing content without the client sending any data. The
        /// new date is corrected to the scheme minimum first. An unknown existing id throws
        /// FileNotFound after Execute. Zero-byte content is committed at once without touching
        /// locations. Otherwise retention is extended on the existing copies where needed, and,
        /// unless the scheme uses SkipForExistingFile, each scheme location that lacks the content
        /// is filled or queued.
        /// </summary>
        public HsWriteResponse DuplicateFile(HsDuplicateRequest info)
        {
            ServerHybridStoreScheme scheme = GetScheme(info.Scheme);

            if (info.Name == null) info.Name = "unknown.bin";

            var now = DateTime.UtcNow;

            var retDate = info.RetentionDate;
            if (RetentionTime.CorrectDate(ref retDate, now, scheme.MinRetentionDays))
            {
                log.InfoFormat("DuplicateFile: existing: {0} - updated retention from {1} to {2} (MinRetentionDays={3})",
                        info.ExistingId, info.RetentionDate, retDate, scheme.MinRetentionDays);
            }

            using (var dbConn = dbAccess.ConnectHsDb(true))
            {
                using (var dbDuplicate = dbConn.DuplicateFile())
                {
                    using (var dbWriteLoc = dbConn.WriteFileLocation())
                    {
                        using (var dbChangeFile = dbConn.ChangeFileRef())
                        {
                            // Given a factory, DisposeForLazy need not create the queue command
                            // until an Enqueue location is met, and it is disposed together with
                            // the other commands.
                            using (var dbQueue = new DisposeForLazy<HS_WriteFileWork>(() => dbConn.WriteFileWork()))
                            {
                                // properties are read on execute()
                                var response = new HsWriteResponse();
                                // When the scheme uses SkipForExistingFile, the copying to missing
                                // locations below is skipped. The negated flag is also passed to
                                // Execute.
                                var updateRetentionTimeForward = scheme.SkipForExistingFile;

                                // The command's SharedId, FileSize, CheckSum, MaxRetention and
                                // UpdateRetention are read after this call, and the returned list
                                // holds the content's current location rows.
                                var active = dbDuplicate.Execute(info.ExistingId, info.Scheme, info.Name, now, retDate, !updateRetentionTimeForward);
                                if (dbDuplicate.HsFileIdNew <= 0) throw new HybridStoreException(HybridStoreStatus.FileNotFound,
                                        "The file with the id {0} was not found in HybridStore!", info.ExistingId);

                                response.Id = dbDuplicate.HsFileIdNew;

                                var locationList = new List<int>();

                                if (dbDuplicate.SharedId == 0)
                                {
                                    log.InfoFormat("DuplicateFile: Old: {0}, New: {1} ShareId: {2} => file is Zero-Byte (no copy to locations)",
                                                        info.ExistingId, dbDuplicate.HsFileIdNew, dbDuplicate.SharedId);
                                    dbConn.Commit();
                                    Interlocked.Increment(ref totalFileCount);
                                    return response;
                                }

                                // update the RetentionTime on all locations (that are there)

                                var updateRetention = dbDuplicate.UpdateRetention;
                                // A retention date not after now needs no change on storage, only
                                // in the database.
                                if (updateRetention && retDate <= now)
                                {
                                    log.InfoFormat("DuplicateFile: HsFileId: {0}, retention-date {1} is less then now (no file access needed)", info.ExistingId, retDate);
                                    updateRetention = false;
                                }

                                if (updateRetention)
                                {
                                    foreach (var item in active)
                                    {
                                        IncreaseRetentionTime(dbChangeFile, item.SharedId, item.LocationId, item.PartPosition, item.LocationRef, retDate);

                                        locationList.Add(item.LocationId);
                                    }
                                }
                                else
                                {
                                    foreach (var item in active)
                                    {
                                        locationList.Add(item.LocationId);
                                    }
                                }

                                // Every scheme location missing from locationList is handled.
                                // Enqueue locations get a Copy work item; all others are written
                                // now from one source stream that is rewound for each further
                                // target.
                                if (!updateRetentionTimeForward)
                                {
                                    using (var dataStream = new DisposeForLazy<Stream>())
                                    {
                                        // limit to locations that should have the file
                                        if (scheme.Locations != null)
                                        {
                                            foreach (var toLocation in scheme.Locations)
                                            {
                                                if (!locationList.Contains(toLocation.LocationId))
                                                {
                                                    if (toLocation.Type == HybridStoreScheme.LocationSaveType.Enqueue)
                                                    {
                                                        // write to queue
                                                        dbQueue.ItemNotNull.Execute(dbDuplicate.SharedId, (int)HybridStoreJobStep.LocationStepType.Copy, toLocation.LocationId, toLocation.Priority);

                                                        log.InfoFormat("DuplicateFile: Old: {0}, New: {1} ShareId: {2} new location {3} (written to queue)",
                                                                            info.ExistingId, dbDuplicate.HsFileIdNew, dbDuplicate.SharedId, toLocation.LocationId);

                                                        continue;
                                                    }

                                                    if (dataStream.IsEmpty)
                                                    {
                                                        // The source is read only once, from whichever
                                                        // current location opens first, and the checksum is
                                                        // converted to its string form for that read.
                                                        dataStream.Item = ReadFileFromAnyLocation(dbDuplicate.FileSize, ((Md5Value)dbDuplicate.CheckSum).AsString, active);
                                                    }
                                                    else
                                                    {
                                                        dataStream.Item.Position = 0;
                                                    }

                                                    var fileName = CreateFileName(toLocation.LocationId, dbDuplicate.SharedId, info.Name);

                                                    // Written with the content's MaxRetention, not with
                                                    // the new reference's date, so the copy keeps the
                                                    // longest retention of any reference.
                                                    var locationRef = GetLocation(toLocation.LocationId).WriteFile(dataStream.Item,
                                                                                fileName, dbDuplicate.CheckSum, dbDuplicate.FileSize, dbDuplicate.MaxRetention);

                                                    dbWriteLoc.Execute(dbDuplicate.SharedId, toLocation.LocationId, -1, locationRef, null, 0);

                                                    log.InfoFormat("DuplicateFile: Old: {0}, New: {1} ShareId: {2} new location {3} (written to location)",
                                                                        info.ExistingId, dbDuplicate.HsFileIdNew, dbDuplicate.SharedId, toLocation.LocationId);
                                                }
                                            }
                                        }
                                    }
                                }

                                Interlocked.Increment(ref totalFileCount);
                                dbConn.Commit();
                                return response;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region >> upload big file <<
        /// <summary>
        /// Starts a chunked upload by writing the first bytes to
        /// upload/&lt;clientId&gt;/&lt;uploadId&gt;. Both ids use the "N" format of 32 hex digits
        /// without hyphens. The returned id is what UploadPart and WriteUploads expect.
        /// </summary>
        public string UploadStart(Guid clientId, byte[] data)
        {
            string uploadId = Guid.NewGuid().ToString("N");
            string file = Path.Combine(rootTempDir, HybridStoreServer.tempDirUpload, clientId.ToString("N"), uploadId);

            string dir = Path.Combine(rootTempDir, HybridStoreServer.tempDirUpload, clientId.ToString("N"));
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

            File.WriteAllBytes(file, data);
            return uploadId;
        }

        /// <summary>
        /// Resolves the upload path and rejects any id that does not name a file directly inside
        /// the client's folder. For example, "abc" is accepted, while "sub/x", "../other/x" or a
        /// rooted path resolves elsewhere and throws ArgumentException. Both sides are normalized
        /// with GetFullPath before the ordinal comparison.
        /// </summary>
        private string GetUploadFilePath(Guid clientId, string uploadId)
        {
            var dir = Path.GetFullPath(Path.Combine(rootTempDir, HybridStoreServer.tempDirUpload, clientId.ToString("N")));
            var file = Path.GetFullPath(Path.Combine(dir, uploadId));
            if (!string.Equals(Path.GetDirectoryName(file), dir, StringComparison.Ordinal))
            {
                throw new ArgumentException($"The upload id '{uploadId}' is invalid!", nameof(uploadId));
            }
            return file;
        }

        /// <summary>
        /// FileMode.Open throws when the upload was never started. A freshly opened stream is at
        /// position 0, so seeking from Current with an offset of 0 or more places the data at that
        /// absolute byte, overwriting or extending the file. A negative offset appends at the end.
        /// </summary>
        public void UploadPart(Guid clientId, string uploadId, long offset, byte[] data)
        {
            string file = GetUploadFilePath(clientId, uploadId);
            using (var fileStream = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                if (offset >= 0)
                {
                    fileStream.Seek(offset, SeekOrigin.Current);
                }
                else
                {
                    fileStream.Seek(0, SeekOrigin.End);
                }

                fileStream.Write(data, 0, data!.Length);
            }
        }

        /// <summary>
        /// Finishes an upload, or does a one-shot upload when uploadId is empty, in which case
        /// CreateNew makes the file. It writes an optional last chunk, rewinds, and stores the file
        /// through WriteFile with the open FileStream as data, so the download helpers use it in
        /// place instead of making another temp copy. The upload file is deleted in finally whether
        /// storing succeeded or not. Returns the new file reference id.
        /// </summary>
        public long WriteUploads(Guid clientId, string? uploadId, long offset, byte[]? data, int scheme,
                DateTime retentionDate, string name, long size, string? checkSum)
        {
            FileMode mode;
            if (string.IsNullOrEmpty(uploadId))
            {
                uploadId = Guid.NewGuid().ToString("N");
                mode = FileMode.CreateNew;
                string dir = Path.Combine(rootTempDir, HybridStoreServer.tempDirUpload, clientId.ToString("N"));
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            }
            else
            {
                mode = FileMode.Open;
            }

            var file = GetUploadFilePath(clientId, uploadId);
            try
            {
                using (var fileStream = new FileStream(file, mode, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    // Null or empty data writes nothing, so a call with only metadata stores what
                    // earlier parts wrote.
                    if (data != null && data.Length > 0)
                    {
                        if (offset >= 0)
                        {
                            // The stream was just opened at position 0, so this positions at the
                            // absolute offset, as in UploadPart.
                            fileStream.Seek(offset, SeekOrigin.Current);
                        }
                        else
                        {
                            fileStream.Seek(0, SeekOrigin.End);
                        }

                        fileStream.Write(data, 0, data!.Length);
                    }

                    // Rewound so the stored content starts at byte 0 rather than after the last
                    // chunk.
                    fileStream.Position = 0;
                    var request = new HsWriteRequest() { ClientId = clientId, Scheme = scheme, Name = name, Size = size, RetentionDate = retentionDate, CheckSum = checkSum, Data = fileStream };
                    return WriteFile(request).Id;
                }
            }
            finally
            {
                if (File.Exists(file)) File.Delete(file);
            }
        }
        #endregion

        #region >> big file download <<

        /// <summary>
        /// Disposes a cached read response when it leaves the cache, unless DontDispose is set
        /// because a DownloadPart call is using its stream right now. Removals of reason Removed,
        /// which also happen each time DownloadPart replaces the entry, are not logged.
        /// </summary>
        private void CacheEntryRemovedCallback(CacheEntryRemovedArguments arguments)
        {
            var cacheItem = arguments.CacheItem;
            if (cacheItem != null)
            {
                var value = cacheItem.Value;
                if (value is HsReadResponse item)
                {
                    if (arguments.RemovedReason != CacheEntryRemovedReason.Removed)
                    {
                        LogHelper.DebugLog(log, () => $"DownloadPart cache remove:{cacheItem.Key} - '{item.Name}' -> {arguments.RemovedReason}");
                    }

                    if (!item.DontDispose)
                    {
                        item.Dispose();
                    }
                }
                else
                {
                    LogHelper.DebugLog(log, () => $"DownloadPart cache remove:{cacheItem.Key} - 'unknown type' -> {arguments.RemovedReason}");
                }
            }
        }

        /// <summary>
        /// Serves a file in pieces from one open stream kept in MemoryCache.Default under
        /// "client|file|flags", so consecutive parts do not reopen the file. The first call reads
        /// the file and makes the stream seekable. Each part is read under a lock on that stream
        /// with DontDispose set. Afterwards the entry is stored again with a sliding expiration of
        /// cacheTime and the dispose callback. With size 0 only metadata is returned.
        /// </summary>
        public HsFilePart DownloadPart(Guid clientId, long fileId, int flags, long offset, int size, bool finish)
        {
            // shorten caches by expiration and close the stream on removing (if it's not used)

            var cacheId = string.Format("{0}|{1}|{2}", clientId, fileId, flags);

            bool isNew = false;
            // The "as" cast makes an entry of any other type count as a miss.
            var cacheItem = MemoryCache.Default.Get(cacheId) as HsReadResponse;

            if (cacheItem == null)
            {
                var req = new HsReadRequest() { ClientId = clientId, Id = fileId, Flags = flags };
                cacheItem = ReadFile(req);

                // don't dispose if beeing used!
                cacheItem.DontDispose = true;

                // ensure the target should be read
                if (cacheItem.Data == null) cacheItem.Data = new MemoryStream(Array.Empty<Byte>(), false);

                // ensure the stream is seekable if it's a position stream
                if (!cacheItem.Data.CanSeek)
                {
                    // A non-seekable stream is wrapped in a CachedReadStream that uses the
                    // download temp folder, because ExtractPart seeks to absolute offsets.
                    cacheItem.Data = new CachedReadStream(cacheItem.Data, Path.Combine(rootTempDir, HybridStoreServer.tempDirDownload), cacheItem.Size, true);
                }


                var policy = new CacheItemPolicy();
                // The first insertion has a one-hour sliding expiration and no removal callback.
                // The callback is attached only once a part is read.
                policy.SlidingExpiration = new TimeSpan(1, 0, 0); //hardcodingTime
                MemoryCache.Default.Set(cacheId, cacheItem, policy);

                LogHelper.DebugLog(log, () => $"DownloadPart add cache:   {cacheId} - '{cacheItem.Name}'");
                isNew = true;
            }
            else
            {
                // ensure the target should be read
                if (cacheItem.Data == null) cacheItem.Data = new MemoryStream(Array.Empty<Byte>(), false);
                LogHelper.DebugLog(log, () => $"DownloadPart item cached: {cacheId} - '{cacheItem.Name}'");
            }

            var response = new HsFilePart()
            {
                CheckSum = cacheItem.CheckSum,
                Name = cacheItem.Name,
                RetentionDate = cacheItem.RetentionDate,
                CreationDate = cacheItem.CreationDate,
                Scheme = cacheItem.Scheme,
                Size = cacheItem.Size,
                FileType = cacheItem.FileType,
            };

            if (size > 0)
            {
                // Locking on the stream serializes parts requested in parallel for the same cache
                // key, because each part seeks the shared stream.
                lock (cacheItem.Data)
                {
                    try
                    {
                        // don't dispose if beeing used!
                        cacheItem.DontDispose = true;

                        // reset otherwise removed callback is called and closed cacheItem
                        var policy = new CacheItemPolicy();
                        policy.SlidingExpiration = new TimeSpan(1, 0, 0); //hardcodingTime
                        policy.RemovedCallback = CacheEntryRemovedCallback;
                        // Setting an existing key removes the old entry first, which fires its
                        // callback with reason Removed. Setting DontDispose just before keeps that
                        // callback from disposing the stream that is about to be read.
                        MemoryCache.Default.Set(cacheId, cacheItem, policy);

                        LogHelper.DebugLog(log, () => $"DownloadPart get part:    {cacheId} - '{cacheItem.Name}' - offset: {offset}, size: {size}");

                        // get part of file
                        try
                        {
                            response.DataPart = ExtractPart(offset, size, cacheItem.Data);
                        }
                        catch (Exception ex)
                        {
                            // On failure the entry is dropped with DontDispose cleared, so the
                            // callback disposes the stream, and the exception is rethrown. isNew
                            // is set to false so the finally block does not store the entry again.
                            log.Error(ex, "Unable to extract a part from the cached item (Id: '" + cacheId + "')!");
                            isNew = false;
                            cacheItem.DontDispose = false;
                            MemoryCache.Default.Remove(cacheId);
                            throw;
                        }

                        isNew = true;
                    }
                    finally
                    {
                        if (isNew)
                        {
                            // refresh the stream time and add the stream for disposing
                            var policy = new CacheItemPolicy();
                            // After a part, the entry slides by cacheTime instead of one hour, and
                            // DontDispose is cleared so expiry disposes the stream. Example: with
                            // the default 30 seconds, parts every 10 seconds keep it open, while a
                            // 40-second pause lets it expire and the next part reopens the file.
                            policy.SlidingExpiration = cacheTime; //hardcodingTime
                            policy.RemovedCallback = CacheEntryRemovedCallback;
                            MemoryCache.Default.Set(cacheId, cacheItem, policy);
                            cacheItem.DontDispose = false;
                        }
                    }
                }
            }
            else
            {
                response.DataPart = null;
            }

            return response;
        }
        #endregion
        #endregion << Normal Implementation Area >>

        #region >>> Normal Methods <<< -----------------------------------------


        /// <summary>
        /// Answers from the scheme cache. Only when the cache is empty, for example while the init
        /// thread is still loading, are the schemes read from the database, and the cache is not
        /// filled by that read.
        /// </summary>
        public List<HsSchemeInfo> ListSchemes(Guid clientId)
        {
            var result = hsSchemes.Values.Select(hss => new HsSchemeInfo() { Name = hss.Name, SchemeId = hss.SchemeId }).ToList();
            if (result.Count == 0)
            {
                using (new Pam.PamStopWatch.PamStopWatch(swLog, "ListSchemes (list from DB)"))
                {
                    using (var dbConn = new HsDbConnection(dbAccess, false))
                    {
                        result = dbConn.SchemesListAll().Select(hss => new HsSchemeInfo() { Name = hss.Name, SchemeId = hss.SchemeId }).ToList();
                    }
                }
            }

            return result;
        }

        #region >>> Helper Methods <<< -----------------------------------------
        /// <summary>
        /// Seeks to the absolute offset and fills up to size bytes, looping because Read may return
        /// less. At end of stream the buffer is cut to the bytes read. Example: a 1000-byte file
        /// with offset 900 and size 500 returns 100 bytes; an offset at or past the end returns an
        /// empty array.
        /// </summary>
        private static byte[] ExtractPart(long offset, int size, Stream dataStream)
        {
            dataStream.Seek(offset, SeekOrigin.Begin);
            var result = new byte[size];
            int position = 0;

            // fill the buffer
            while (size > 0)
            {
                int read = dataStream.Read(result, position, size);
                if (read == 0)
                {
                    Array.Resize(ref result, position);
                    break;
                }
                else
                {
                    position += read;
                    size -= read;
                }
            }

            return result;
        }


        /// <summary>
        /// FindLocation that throws UnknownLocation instead of returning null. It is used wherever
        /// a location must exist.
        /// </summary>
        private IHybridStoreLocation GetLocation(int locationId)
        {
            var result = FindLocation(locationId);
            if (result == null) throw new HybridStoreException(HybridStoreStatus.UnknownLocation, "The location {0} is not defined!", locationId);

            return result;
        }

        /// <summary>
        /// Checks the cache first. On a miss, or when allowCache is false, the location is loaded
        /// from the database and created under hsLocationsCreationLock. The cache is checked again
        /// inside the lock, so concurrent callers share one instance. An id missing in the database
        /// returns null. A failing driver creation is logged and rethrown, and nothing is cached.
        /// </summary>
        internal IHybridStoreLocation? FindLocation(int locationId, bool allowCache = true)
        {
            ServerHybridStoreLocation? hsLocation = null;

            if (allowCache && hsLocations.TryGetValue(locationId, out hsLocation))
            {
                return hsLocation.LocationInstance;
            }

            lock (hsLocationsCreationLock)
            {
                // checked locked 2nd
                if (allowCache && hsLocations.TryGetValue(locationId, out hsLocation))
                {
                    return hsLocation.LocationInstance;
                }

                HybridStoreLocation? dbLocation;
                using (var dbConn = dbAccess.ConnectHsDb())
                {
                    dbLocation = dbConn.LocationFind(locationId);
                    if (dbLocation == null)
                    {
                        return null;
                    }
                }

                try
                {
                    hsLocation = new ServerHybridStoreLocation();
                    hsLocation.LocationSetting = dbLocation;
                    hsLocation.LocationInstance = this.CreateLocationInstance(dbLocation); ;
                    // With allowCache false, an existing entry is replaced here by the new
                    // instance.
                    hsLocations[dbLocation.LocationId] = hsLocation;
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Unable to init the location of {0}({1}: {2}", dbLocation.Name, dbLocation.LocationId, ex.Message);
                    throw;
                }
            }

            return hsLocation.LocationInstance;
        }

        /// <summary>
        /// get a reference to the scheme configuration class
        /// </summary>
        /// <param name="schemeId">ID to get the scheme</param>
        /// <returns>the scheme object for this id</returns>
        private ServerHybridStoreScheme GetScheme(int schemeId)
        {
            // No lock here, unlike FindLocation. Two concurrent misses may both build the scheme
            // from the same row, and the later assignment stays in the cache. An unknown id throws
            // UnknownScheme and is not cached.
            ServerHybridStoreScheme? scheme = null;
            if (hsSchemes.TryGetValue(schemeId, out scheme))
            {
                return scheme;
            }

            using (var conn = dbAccess.ConnectHsDb())
            {
                scheme = new ServerHybridStoreScheme(conn.SchemeFind(schemeId) ?? throw new HybridStoreException(HybridStoreStatus.UnknownScheme, "The scheme {0} is not defined!", schemeId));
                hsSchemes[schemeId] = scheme;
            }

            return scheme;
        }

        #endregion

        #region >>>> Static/Internal
        /// <summary>
        /// Removes the content of one shared id from one location. The database rows are deleted
        /// first; the command refuses with Error_LastFile when this is the last location, and an
        /// exception is thrown. Then each returned reference is deleted through the driver, and the
        /// caller's list is updated so later steps on it no longer see that location. The caller
        /// supplies the command and so controls the transaction.
        /// </summary>
        internal void DelFromLocation(long sharedId, ref List<FileLocationInfoPhysical> fileLocation,
                        int targetLocation, HS_DeleteFileLocation dbDeleteLoc)
        {
            if (sharedId == 0) return; // files with size 0 have no locations

            // delete from location
            var deleted = dbDeleteLoc.Execute(sharedId, targetLocation); ;
            if (dbDeleteLoc.Result == HS_DeleteFileLocation.DeleteResult.Error_LastFile)
            {
                throw new HybridStoreException(HybridStoreStatus.UnknownError, "The file can't be deleted from location {0}, it is the only location left!", targetLocation);
            }

            var driver = GetLocation(targetLocation);
            foreach (var loc in deleted)
            {
                driver.DeleteFile(loc.LocationRef);
            }

            // update fileLocation (remove location)
            // Use of lambda Expression for the Generic List Predicate Parameter
            fileLocation.RemoveAll(x => x.LocationId == targetLocation);
        }

        /// <summary>
        /// Copies content to another location unless it is zero-byte or the list already shows it
        /// there; the return value says whether a copy was made. The data is read from any location
        /// in the list and written with the content's MaxRetention. The new row is written to the
        /// database and also appended to the list, so a later call with the same list sees it.
        /// </summary>
        internal bool WriteToLocation(HS_ListFileLocation dbListLoc, ref List<FileLocationInfoPhysical> fileLocation,
                            int sourceLocation, int targetLocation, HS_WriteFileLocation dbWriteLoc)
        {
            if (dbListLoc.SharedId == 0) return false; // files with size 0 have no locations

            // does the file allready exist
            // Use of lambda Expression for the Generic List Predicate Parameter
            if (fileLocation.Exists(x => x.SharedId == dbListLoc.SharedId && x.LocationId == targetLocation))
                // yes -> skip
            { return false; }

            // no -> 
            var checkSum = dbListLoc.CheckSum ?? "D41D8CD98F00B204E9800998ECF8427E";
            using (var data = ReadFileFromAnyLocation(dbListLoc.FileSize, checkSum, fileLocation))
            {
                var newLoc = GetLocation(targetLocation);
                var fileName = CreateFileName(targetLocation, dbListLoc.SharedId, dbListLoc.Name);

                // write into the file system location
                var locationRef = newLoc.WriteFile(data, fileName, checkSum, dbListLoc.FileSize, dbListLoc.MaxRetention);
                dbWriteLoc.Execute(dbListLoc.SharedId, targetLocation, -1, locationRef, null, 0);
                fileLocation.Add(new FileLocationInfoPhysical(dbListLoc.SharedId, targetLocation, -1, locationRef));
            }

            return true;
        }
        #endregion >>> Helper Methods <<<

        #region >>> internal virtual Methods <<< ------------------------------
        /// <summary>
        /// An id not in the list gives JobStatus.Unknown rather than an exception.
        /// </summary>
        internal JobStatus JobGetStatus(int jobId)
        {
            lock (hsJobList)
            {
                var job = hsJobList.Find(j => j.JobId == jobId);
                if (job == null) return JobStatus.Unknown;

                return job.Status;
            }
        }

        /// <summary>
        /// Stops the job and waits for it before removing it; unknown ids are ignored. The wait
        /// happens inside the list lock, so other job calls and ShutDown block meanwhile.
        /// </summary>
        internal void JobRemove(int jobId)
        {
            lock (hsJobList)
            {
                var job = hsJobList.Find(j => j.JobId == jobId);
                if (job != null)
                {
                    job.StopScheduler(true);
                    hsJobList.Remove(job);
                }
            }
        }

        /// <summary>
        /// An existing job is stopped (waiting) and initialized again with the new configuration;
        /// an unknown id gets a new job added to the list. The scheduler is not started here, so
        /// JobStartScheduler has to follow, as the init thread does for active jobs.
        /// </summary>
        internal void JobInitialize(HybridStoreJob jobConfig)
        {
            lock (hsJobList)
            {
                var job = hsJobList.Find(j => j.JobId == jobConfig.JobId);
                if (job != null)
                {
                    job.StopScheduler(true);
                }
                else
                {
                    job = new HybridStoreJobClass();
                    hsJobList.Add(job);
                }

                job.Init(instanceName, this, jobConfig);
            }
        }

        /// <summary>
        /// Throws UnknownJob for an id that is not in the list, and starts the scheduler while
        /// holding the list lock.
        /// </summary>
        internal void JobStartScheduler(int jobId)
        {
            lock (hsJobList)
            {
                var job = hsJobList.Find(j => j.JobId == jobId);
                if (job == null) throw new HybridStoreException(HybridStoreStatus.UnknownJob, "The job {0} is not existing and can't be started!", jobId);
                job.StartScheduler();
            }
        }

        /// <summary>
        /// Throws UnknownJob for an id that is not in the list. With wait set to true the list lock
        /// is held until the job has stopped.
        /// </summary>
        internal void JobStopScheduler(int jobId, bool wait)
        {
            lock (hsJobList)
            {
                var job = hsJobList.Find(j => j.JobId == jobId);
                if (job == null) throw new HybridStoreException(HybridStoreStatus.UnknownJob, "The job {0} is not existing and can't be stopped!", jobId);
                job.StopScheduler(wait);
            }
        }
        #endregion
        #endregion >>> Normal Methods <<<
    }
}
