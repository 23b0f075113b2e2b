/*
 * Wraps one HybridStore database. It keeps the connection string, database type and schema name,
 * and from them builds table descriptors and schema-qualified stored-procedure names that other
 * code reads through internal fields and properties. The constructor must finish before any of
 * those are used, because it is the only place they are assigned. UpdateDatabase reads the highest
 * HS_VERSION row and refuses to continue if the database is newer than VersionMajor.VersionMinor.
 * It then runs the embedded SQL scripts from a zip resource inside one logged transaction and
 * records the version row. CheckVersion uses the same version read to report whether the schema
 * matches the code exactly.
 */
using Microsoft.Extensions.Hosting;
using Pam;
using Pam.DB;
using static Pam.DB.DBAccess;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;

namespace HybridStore.Server.DB
{
    /// <summary>
    /// An instance whose dbType is DatabaseType.Unknown counts as empty; IsEmpty and IsNullOrEmpty
    /// let callers test for that before connecting.
    /// </summary>
    public class HsDatabase
    {
        /// <summary>
        /// Schema version of this code, compared against HS_VERSION rows. Raising either number
        /// makes CheckVersion return false on an existing database until UpdateDatabase runs and
        /// inserts a row for the new pair.
        /// </summary>
        public const int VersionMajor = 1;
        public const int VersionMinor = 2;

        /// <summary>
        /// One descriptor per table, named scheme plus table, e.g. hs.HS_FILE. The constructor
        /// assigns every one of them, so none is null once it returns.
        /// </summary>
        internal HS_FILE hsFile;
        internal HS_FILE_LOCATION hsFileLocation;
        internal HS_FILE_SHARED hsFileShared;
        internal HS_LOCATION hsLocation;
        internal HS_SCHEME hsScheme;
        internal HS_SCHEME_LOCATION hsSchemeLocation;
        internal HS_JOB hsJob;
        internal HS_JOB_SCHEDULE hsJobSchedule;
        internal HS_JOB_STEPS hsJobSteps;

        /// <summary>
        /// Set only in the constructor and never reassigned; ConnectDB and ConnectDBLogger read
        /// them on every call.
        /// </summary>
        string dbConnectionString;
        string dbScheme;
        DatabaseType dbType;

        public bool IsEmpty()
        {
            return dbType == DatabaseType.Unknown;
        }

        /// <summary>
        /// Static so it can be called on a null reference: both null and an instance with an
        /// Unknown database type give true.
        /// </summary>
        public static bool IsNullOrEmpty(HsDatabase db)
        {
            return db == null || db.IsEmpty();
        }

        /// <summary>
        /// Maps 0 to DBNull.Value so an unset id is written as SQL NULL; any other value, e.g. 42,
        /// comes back as a boxed 42.
        /// </summary>
        internal static object DBNullIfZero(int number)
        {
            return number == 0 ? DBNull.Value : (object)number;
        }

        /// <summary>
        /// Same rule for 64-bit ids: 0L becomes DBNull.Value, 7L stays a boxed 7L.
        /// </summary>
        internal static object DBNullIfZero(long number)
        {
            return number == 0 ? DBNull.Value : (object)number;
        }

        /// <summary>
        /// Both null and "" become DBNull.Value, so an empty string is never stored as text; "abc"
        /// is returned unchanged.
        /// </summary>
        internal static object DBNullIfEmpty(string text)
        {
            return string.IsNullOrEmpty(text) ? DBNull.Value : (object)text;
        }

        /// <summary>
        /// Fully qualified stored-procedure names, built in the constructor from the scheme and
        /// each property's own name through nameof. Renaming one of these properties changes the
        /// procedure the database is asked to run.
        /// </summary>
        internal string GetFileBySharedIdDetailed { get; private set; }
        internal string GetFileBySharedId { get; private set; }
        internal string GetFile { get; private set; }
        internal string FindExistingFiles { get; private set; }
        internal string WriteNewFile { get; private set; }
        internal string EmptySearch { get; private set; }

        internal string WriteFileLocation { get; private set; }
        internal string DeleteFileLocation { get; private set; }
        internal string ListFileLocation { get; private set; }

        internal string WriteDuplicate { get; private set; }
        internal string ChangeFileRef { get; private set; }
        internal string IncreaseRetentionDate { get; private set; }

        internal string DeleteFileAll { get; private set; }
        internal string DuplicateFile { get; private set; }
        internal string WriteFileWork { get; private set; }

        /// <summary>
        /// Treats the database as existing, so it opens a connection during construction; use the
        /// four-argument form with newDatabase true when the tables are not there yet.
        /// </summary>
        public HsDatabase(string dbScheme, DatabaseType dbType, string connectionString)
            : this(dbScheme, dbType, connectionString, false)
        {
        }

        /// <summary>
        /// When newDatabase is false, the descriptors receive an open connection; when true, they
        /// only get their table names and the constructor never touches the database.
        /// </summary>
        public HsDatabase(string dbScheme, DatabaseType dbType, string connectionString, bool newDatabase)
        {
            this.dbConnectionString = connectionString;
            this.dbType = dbType;
            // A null scheme falls back to "hs", for DbScheme and the table and procedure names below.
            this.dbScheme = dbScheme ??= "hs";

            if (newDatabase == false)
            {
                // A single connection serves all nine descriptors and is disposed when this block
                // ends.
                using (var dbConn = this.ConnectDB())
                {
                    this.hsFile = new HS_FILE(dbScheme + ".HS_FILE", dbConn);
                    this.hsFileLocation = new HS_FILE_LOCATION(dbScheme + ".HS_FILE_LOCATION", dbConn);
                    this.hsFileShared = new HS_FILE_SHARED(dbScheme + ".HS_FILE_SHARED", dbConn);
                    this.hsLocation = new HS_LOCATION(dbScheme + ".HS_LOCATION", dbConn);
                    this.hsScheme = new HS_SCHEME(dbScheme + ".HS_SCHEME", dbConn);
                    this.hsSchemeLocation = new HS_SCHEME_LOCATION(dbScheme + ".HS_SCHEME_LOCATION", dbConn);
                    this.hsJob = new HS_JOB(dbScheme + ".HS_JOB", dbConn);
                    this.hsJobSchedule = new HS_JOB_SCHEDULE(dbScheme + ".HS_JOB_SCHEDULE", dbConn);
                    this.hsJobSteps = new HS_JOB_STEPS(dbScheme + ".HS_JOB_STEPS", dbConn);
                }
            }

            // For Oracle the names go through the HSPACK package: with scheme hs, GetFile becomes
            // hs.HSPACK.GetFile.
            if (this.dbType.IsOracle())
            {
                GetFileBySharedIdDetailed = dbScheme + ".HSPACK." + nameof(GetFileBySharedIdDetailed);
                GetFileBySharedId = dbScheme + ".HSPACK." + nameof(GetFileBySharedId);
                GetFile = dbScheme + ".HSPACK." + nameof(GetFile);

                FindExistingFiles = dbScheme + ".HSPACK." + nameof(FindExistingFiles);
                WriteNewFile = dbScheme + ".HSPACK." + nameof(WriteNewFile);
                EmptySearch = dbScheme + ".HSPACK." + nameof(EmptySearch);

                WriteFileLocation = dbScheme + ".HSPACK." + nameof(WriteFileLocation);
                DeleteFileLocation = dbScheme + ".HSPACK." + nameof(DeleteFileLocation);
                ListFileLocation = dbScheme + ".HSPACK." + nameof(ListFileLocation);

                WriteDuplicate = dbScheme + ".HSPACK." + nameof(WriteDuplicate);
                ChangeFileRef = dbScheme + ".HSPACK." + nameof(ChangeFileRef);
                IncreaseRetentionDate = dbScheme + ".HSPACK." + nameof(IncreaseRetentionDate);

                DeleteFileAll = dbScheme + ".HSPACK." + nameof(DeleteFileAll);
                DuplicateFile = dbScheme + ".HSPACK." + nameof(DuplicateFile);
                WriteFileWork = dbScheme + ".HSPACK." + nameof(WriteFileWork);
            }
            else
            {
                // Every other type, MSSQL and Unknown included, gets a prefix instead: with scheme
                // hs, GetFile becomes hs.HS_GetFile.
                GetFileBySharedIdDetailed = dbScheme + ".HS_" + nameof(GetFileBySharedIdDetailed);
                GetFileBySharedId = dbScheme + ".HS_" + nameof(GetFileBySharedId);
                GetFile = dbScheme + ".HS_" + nameof(GetFile);

                FindExistingFiles = dbScheme + ".HS_" + nameof(FindExistingFiles);
                WriteNewFile = dbScheme + ".HS_" + nameof(WriteNewFile);
                EmptySearch = dbScheme + ".HS_" + nameof(EmptySearch);

                WriteFileLocation = dbScheme + ".HS_" + nameof(WriteFileLocation);
                DeleteFileLocation = dbScheme + ".HS_" + nameof(DeleteFileLocation);
                ListFileLocation = dbScheme + ".HS_" + nameof(ListFileLocation);

                WriteDuplicate = dbScheme + ".HS_" + nameof(WriteDuplicate);
                ChangeFileRef = dbScheme + ".HS_" + nameof(ChangeFileRef);
                IncreaseRetentionDate = dbScheme + ".HS_" + nameof(IncreaseRetentionDate);

                DeleteFileAll = dbScheme + ".HS_" + nameof(DeleteFileAll);
                DuplicateFile = dbScheme + ".HS_" + nameof(DuplicateFile);
                WriteFileWork = dbScheme + ".HS_" + nameof(WriteFileWork);
            }

            // A new expression never yields null, so these fallbacks only take effect when
            // newDatabase was true. In that case each descriptor is built from its table name
            // alone.
            if (hsFile == null)
                this.hsFile = new HS_FILE(dbScheme + ".HS_FILE");

            if (hsFileLocation == null)
                this.hsFileLocation = new HS_FILE_LOCATION(dbScheme + ".HS_FILE_LOCATION");

            if (hsFileShared == null)
                this.hsFileShared = new HS_FILE_SHARED(dbScheme + ".HS_FILE_SHARED");

            if (hsLocation == null)
                this.hsLocation = new HS_LOCATION(dbScheme + ".HS_LOCATION");

            if (hsScheme == null)
                this.hsScheme = new HS_SCHEME(dbScheme + ".HS_SCHEME");

            if (hsSchemeLocation == null)
                this.hsSchemeLocation = new HS_SCHEME_LOCATION(dbScheme + ".HS_SCHEME_LOCATION");

            if (hsJob == null)
                this.hsJob = new HS_JOB(dbScheme + ".HS_JOB");

            if (hsJobSchedule == null)
                this.hsJobSchedule = new HS_JOB_SCHEDULE(dbScheme + ".HS_JOB_SCHEDULE");

            if (hsJobSteps == null)
                this.hsJobSteps = new HS_JOB_STEPS(dbScheme + ".HS_JOB_STEPS");
        }

        /// <summary>
        /// Each column name comes from nameof on its field, so renaming a field renames the column
        /// the descriptor refers to.
        /// </summary>
        public class HS_FILE : PamDBTableInfo
        {
            public ColumnInfo HsFileId = new ColumnInfo(nameof(HsFileId), DbType.Int64, "%int64%", LenType.FIX, 19);
            public ColumnInfo SharedId = new ColumnInfo(nameof(SharedId), DbType.Int64, "%int64%", LenType.FIX, 19);
            public ColumnInfo SchemeId = new ColumnInfo(nameof(SchemeId), DbType.Int32, "%int32%", LenType.FIX, 10);
            public ColumnInfo Name = new ColumnInfo(nameof(Name), DbType.String, "%nvarchar%", LenType.CHAR, 250, 0, true);
            public ColumnInfo CreationDate = new ColumnInfo(nameof(CreationDate), DbType.DateTime, "%date%", LenType.NONE, 23, 3);
            public ColumnInfo RetentionDate = new ColumnInfo(nameof(RetentionDate), DbType.DateTime, "%date%", LenType.NONE, 23, 3, true);

            /// <summary>
            /// Hands the name and the open connection to the base constructor; this form is used
            /// when newDatabase is false.
            /// </summary>
            public HS_FILE(string fullName, PamDBConnection dbConn) : base(fullName, dbConn)
            {
            }

            /// <summary>
            /// Calls the parameterless base and sets TableName itself, so no connection is
            /// involved; this form is used when newDatabase is true.
            /// </summary>
            public HS_FILE(string fullName) : base()
            {
                this.TableName = fullName;
            }
        }

        /// <summary>
        /// Declares a SharedId column of the same Int64 type as HS_FILE and HS_FILE_SHARED, with
        /// one row's position, reference, checksum and size per entry.
        /// </summary>
        public class HS_FILE_LOCATION : PamDBTableInfo
        {
            public ColumnInfo SharedId = new ColumnInfo(nameof(SharedId), DbType.Int64, "%int64%", LenType.FIX, 19);
            public ColumnInfo LocationId = new ColumnInfo(nameof(LocationId), DbType.Int32, "%int32%", LenType.FIX, 10);
            public ColumnInfo PartPosition = new ColumnInfo(nameof(PartPosition), DbType.Int64, "%int64%", LenType.FIX, 19);
            public ColumnInfo LocationRef = new ColumnInfo(nameof(LocationRef), DbType.AnsiString, "%varchar%", LenType.CHAR, 250);
            public ColumnInfo PartCheckSum = new ColumnInfo(nameof(PartCheckSum), DbType.AnsiString, "%varchar%", LenType.CHAR, 250, 0, true);
            public ColumnInfo PartSize = new ColumnInfo(nameof(PartSize), DbType.Int64, "%int64%", LenType.FIX, 19, 0, true);

            public HS_FILE_LOCATION(string fullName, PamDBConnection dbConn) : base(fullName, dbConn)
            {
            }

            public HS_FILE_LOCATION(string fullName) : base()
            {
                this.TableName = fullName;
            }
        }

        /// <summary>
        /// Holds the checksum, size and maximum retention keyed by SharedId, the same column name
        /// HS_FILE and HS_FILE_LOCATION use.
        /// </summary>
        public class HS_FILE_SHARED : PamDBTableInfo
        {
            public ColumnInfo SharedId = new ColumnInfo(nameof(SharedId), DbType.Int64, "%int64%", LenType.FIX, 19);
            public ColumnInfo CheckSum = new ColumnInfo(nameof(CheckSum), DbType.AnsiString, "%varchar%", LenType.CHAR, 250);
            public ColumnInfo FileSize = new ColumnInfo(nameof(FileSize), DbType.Int64, "%int64%", LenType.FIX, 19);
            public ColumnInfo MaxRetention = new ColumnInfo(nameof(MaxRetention), DbType.DateTime, "%date%", LenType.NONE, 23, 3);
            public ColumnInfo FileType = new ColumnInfo(nameof(FileType), DbType.Int32, "%int32%", LenType.FIX, 10);
            public ColumnInfo ContainerSid = new ColumnInfo(nameof(ContainerSid), DbType.Int64, "%int64%", LenType.FIX, 19, 0, true);
            public ColumnInfo ContainerItem = new ColumnInfo(nameof(ContainerItem), DbType.AnsiString, "%varchar%", LenType.CHAR, 50, 0, true);

            public HS_FILE_SHARED(string fullName, PamDBConnection dbConn) : base(fullName, dbConn)
            {
            }

            public HS_FILE_SHARED(string fullName) : base()
            {
                this.TableName = fullName;
            }
        }

        /// <summary>
        /// LocationDef is declared as binary with int.MaxValue as its length, unlike the fixed
        /// lengths of the other columns.
        /// </summary>
        public class HS_LOCATION : PamDBTableInfo
        {
            public ColumnInfo LocationId = new ColumnInfo(nameof(LocationId), DbType.Int32, "%int32%", LenType.FIX, 10);
            public ColumnInfo Name = new ColumnInfo(nameof(Name), DbType.String, "%nvarchar%", LenType.CHAR, 250, 0, true);
            public ColumnInfo LocationType = new ColumnInfo(nameof(LocationType), DbType.AnsiString, "%varchar%", LenType.CHAR, 150, 0, true);
            public ColumnInfo LocationDef = new ColumnInfo(nameof(LocationDef), DbType.Binary, "%varbinary%", LenType.CHAR, int.MaxValue, 0, true);

            public HS_LOCATION(string fullName, PamDBConnection dbConn) : base(fullName, dbConn)
            {
            }

            public HS_LOCATION(string fullName) : base()
            {
                this.TableName = fullName;
            }
        }

        /// <summary>
        /// SchemeId here matches the SchemeId column declared in HS_FILE and HS_SCHEME_LOCATION.
        /// </summary>
        public class HS_SCHEME : PamDBTableInfo
        {
            public ColumnInfo SchemeId = new ColumnInfo(nameof(SchemeId), DbType.Int32, "%int32%", LenType.FIX, 10);
            public ColumnInfo Name = new ColumnInfo(nameof(Name), DbType.String, "%nvarchar%", LenType.CHAR, 250);
            public ColumnInfo MinRetentionDays = new ColumnInfo(nameof(MinRetentionDays), DbType.Int32, "%int32%", LenType.FIX, 10);
            public ColumnInfo SkipForExistingFile = new ColumnInfo(nameof(SkipForExistingFile), DbType.Boolean, "%int1%", LenType.FIX, 1);

            public HS_SCHEME(string fullName, PamDBConnection dbConn) : base(fullName, dbConn)
            {
            }

            public HS_SCHEME(string fullName) : base()
            {
                this.TableName = fullName;
            }
        }

        /// <summary>
        /// Links a SchemeId to a LocationId with a Priority and a Type string of up to 20
        /// characters.
        /// </summary>
        public class HS_SCHEME_LOCATION : PamDBTableInfo
        {
            public ColumnInfo Id = new ColumnInfo(nameof(Id), DbType.Int32, "%int32%", LenType.FIX, 10);
            public ColumnInfo SchemeId = new ColumnInfo(nameof(SchemeId), DbType.Int32, "%int32%", LenType.FIX, 10);
            public ColumnInfo LocationId = new ColumnInfo(nameof(LocationId), DbType.Int32, "%int32%", LenType.FIX, 10);
            public ColumnInfo Priority = new ColumnInfo(nameof(Priority), DbType.Int32, "%int32%", LenType.FIX, 10);
            public ColumnInfo Type = new ColumnInfo(nameof(Type), DbType.AnsiString, "%varchar%", LenType.CHAR, 20);

            public HS_SCHEME_LOCATION(string fullName, PamDBConnection dbConn) : base(fullName, dbConn)
            {
            }

            public HS_SCHEME_LOCATION(string fullName) : base()
            {
                this.TableName = fullName;
            }
        }

        /// <summary>
        /// JobId here is the column that HS_JOB_SCHEDULE and HS_JOB_STEPS also declare.
        /// </summary>
        public class HS_JOB : PamDBTableInfo
        {
            public ColumnInfo JobId = new ColumnInfo(nameof(JobId), DbType.Int32, "%int32%", LenType.FIX, 10);
            public ColumnInfo JobName = new ColumnInfo(nameof(JobName), DbType.String, "%nvarchar%", LenType.CHAR, 150);
            public ColumnInfo Description = new ColumnInfo(nameof(Description), DbType.String, "%nvarchar%", LenType.CHAR, 2000, 0, true);
            public ColumnInfo Resume = new ColumnInfo(nameof(Resume), DbType.Int64, "%int64%", LenType.FIX, 19, 0, true);
            public ColumnInfo JobSearch = new ColumnInfo(nameof(JobSearch), DbType.AnsiString, "%varchar%", LenType.CHAR, 2000);
            public ColumnInfo JobExecute = new ColumnInfo(nameof(JobExecute), DbType.AnsiString, "%varchar%", LenType.CHAR, 2000, 0, true);
            public ColumnInfo Active = new ColumnInfo(nameof(Active), DbType.Boolean, "%int1%", LenType.FIX, 1);
            public ColumnInfo RunOnce = new ColumnInfo(nameof(RunOnce), DbType.Boolean, "%int1%", LenType.FIX, 1);

            public HS_JOB(string fullName, PamDBConnection dbConn) : base(fullName, dbConn)
            {
            }

            public HS_JOB(string fullName) : base()
            {
                this.TableName = fullName;
            }
        }

        /// <summary>
        /// JobStart and JobStop are declared as text of up to 50 characters rather than as date
        /// columns.
        /// </summary>
        public class HS_JOB_SCHEDULE : PamDBTableInfo
        {
            public ColumnInfo ScheduleId = new ColumnInfo(nameof(ScheduleId), DbType.Int32, "%int32%", LenType.FIX, 10);
            public ColumnInfo JobId = new ColumnInfo(nameof(JobId), DbType.Int32, "%int32%", LenType.FIX, 10);
            public ColumnInfo JobDay = new ColumnInfo(nameof(JobDay), DbType.AnsiString, "%varchar%", LenType.CHAR, 150);
            public ColumnInfo JobStart = new ColumnInfo(nameof(JobStart), DbType.AnsiString, "%varchar%", LenType.CHAR, 50);
            public ColumnInfo JobStop = new ColumnInfo(nameof(JobStop), DbType.AnsiString, "%varchar%", LenType.CHAR, 50);
            public ColumnInfo WorkInterval = new ColumnInfo(nameof(WorkInterval), DbType.Int32, "%int32%", LenType.FIX, 10);

            public HS_JOB_SCHEDULE(string fullName, PamDBConnection dbConn) : base(fullName, dbConn)
            {
            }

            public HS_JOB_SCHEDULE(string fullName) : base()
            {
                this.TableName = fullName;
            }
        }

        /// <summary>
        /// StepNr is a separate Int32 column from StepId in each step row.
        /// </summary>
        public class HS_JOB_STEPS : PamDBTableInfo
        {
            public ColumnInfo StepId = new ColumnInfo(nameof(StepId), DbType.Int32, "%int32%", LenType.FIX, 10);
            public ColumnInfo JobId = new ColumnInfo(nameof(JobId), DbType.Int32, "%int32%", LenType.FIX, 10);
            public ColumnInfo StepNr = new ColumnInfo(nameof(StepNr), DbType.Int32, "%int32%", LenType.FIX, 10);
            public ColumnInfo StepType = new ColumnInfo(nameof(StepType), DbType.AnsiString, "%varchar%", LenType.CHAR, 150);
            public ColumnInfo StepArgument = new ColumnInfo(nameof(StepArgument), DbType.AnsiString, "%varchar%", LenType.CHAR, 2000);

            public HS_JOB_STEPS(string fullName, PamDBConnection dbConn) : base(fullName, dbConn)
            {
            }

            public HS_JOB_STEPS(string fullName) : base()
            {
                this.TableName = fullName;
            }
        }

        /// <summary>
        /// Each member name, lower-cased, becomes part of a script entry name, e.g. Tab_Create
        /// gives tab_create. Renaming a member therefore breaks the lookup of its script.
        /// </summary>
        public enum ScriptTypes
        {
            Proc_Drop = 1,
            Proc_Create = 2,
            Tab_Drop = 3,
            Tab_Create = 4
        }

        /// <summary>
        /// Takes a manifest resource name, optionally followed by '|' and an entry name inside that
        /// resource as a zip archive. It returns null when the resource is missing and throws when
        /// a named entry is missing.
        /// </summary>
        private static string GetScriptByName(string name)
        {
            string entryName = null;
            var sa = name.Split('|');
            string rName = sa[0];
            if (sa.Length >= 2)
                entryName = sa[1];

            // GetManifestResourceStream returns null when the assembly has no resource by that
            // name, which is what the check below relies on.
            using (var s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(rName))
            {
                if (s == null) return null;
                else
                {
                    // Without an entry name, the whole resource is read as UTF-8 text, and it is
                    // gunzipped first when the name ends in .gz.
                    if (string.IsNullOrEmpty(entryName))
                    {
                        if (name.EndsWith(".gz"))
                        {
                            using (var gs = new GZipStream(s, CompressionMode.Decompress))
                            using (var sr = new StreamReader(gs, Encoding.UTF8))
                            {
                                return sr.ReadToEnd();
                            }
                        }
                        else
                        {
                            using (var sr = new StreamReader(s, Encoding.UTF8))
                            {
                                return sr.ReadToEnd();
                            }
                        }
                    }
                    else
                    {
                        // leaveOpen is true, so disposing the archive leaves the stream to the
                        // outer using block.
                        using (var a = new ZipArchive(s, ZipArchiveMode.Read, true))
                        {
                            var e = a.GetEntry(entryName) ?? throw new Exception("Entry not found!");
                            using (var sr = new StreamReader(e.Open(), Encoding.UTF8))
                            {
                                return sr.ReadToEnd();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the script for the current database type and the requested step from the embedded
        /// Scripts.zip resource.
        /// </summary>
        private string GetScriptByType(ScriptTypes scriptType)
        {
            // With MSSQL and Tab_Create the lookup becomes
            // HybridStore.Server.Scripts.Scripts.zip|mssql_tab_create.sql.
            var scriptName = "HybridStore.Server.Scripts.Scripts.zip";
            // Any type that is not MSSQL, Unknown included, gets the oracle scripts.
            var dbType = this.dbType.IsMSSQL() ? "mssql" : "oracle";
            var scriptTypeName = scriptType.ToString().ToLower();
            var script = GetScriptByName($"{scriptName}|{dbType}_{scriptTypeName}.sql");
            // A missing resource becomes an empty string, so callers always pass a non-null text
            // to CreateScripts.
            return script ?? string.Empty;
        }

        /// <summary>
        /// Gives callers the same script statements UpdateDatabase would run for one step, without
        /// executing them.
        /// </summary>
        public string[] GetScripts(ScriptTypes scriptType)
        {
            var scriptX = new ScriptExecution(dbType, DbScheme);
            // Both tablespace placeholders are registered with empty strings, exactly as
            // UpdateDatabase does, so both produce the same statements.
            scriptX.AddReplace("%TABLESPACE_TABLE%", "", "");
            scriptX.AddReplace("%TABLESPACE_INDEX%", "", "");

            var script = GetScriptByType(scriptType);
            return scriptX.CreateScripts(script);
        }

        public void UpdateDatabase(string info)
        {
            UpdateDatabase(info, (string)null);
        }

        /// <summary>
        /// With a logger name, log entries carry it as Serilog's SourceContext; otherwise the
        /// context is HsDatabase.
        /// </summary>
        public void UpdateDatabase(string info, string loggerName)
        {
            ILogger currLog = null;
            if (!string.IsNullOrEmpty(loggerName))
                currLog = Log.ForContext(Serilog.Core.Constants.SourceContextPropertyName, loggerName);
            else
                currLog = Log.ForContext<HsDatabase>();

            this.UpdateDatabase(info, currLog);
        }

        /// <summary>
        /// Runs every setup script and records the version in one transaction. A database that is
        /// newer than the code stops the run before the logging connection is opened.
        /// </summary>
        public void UpdateDatabase(string info, ILogger currLog)
        {
            var isScriptCommitted = false;

            var isCorrectVersion = false;
            using (var dbConn = this.ConnectDB())
            {
                // The version is read on a plain connection with no transaction, separate from the
                // logged one below.
                var stat = this.ReadDbVersion(dbConn, null);
                isCorrectVersion = stat.IsCorrectVersion;
                // Examples: 1.3 against code 1.2 is neither correct nor older, so it throws; 1.1
                // is older and proceeds; a missing HS_VERSION table reads as -1.-1, which is
                // older, so a fresh database proceeds.
                if (!stat.IsCorrectVersion && !stat.IsOlderVersion())
                    throw new Exception(string.Format("Running the scripts is forbidden! The database version of '{0}' is newer than the current version of '{1}.{2}'!", stat.VersionText, VersionMajor, VersionMinor));
            }

            using (var dbConn = this.ConnectDBLogger())
            using (var dbTran = dbConn.BeginTransaction())
            using (var scriptLogger = dbConn.Factory.BeginScript(ScriptType.UpdateDatabase))
            {
                try
                {
                    var script = new ScriptExecution(dbType, DbScheme);
                    script.AddReplace("%TABLESPACE_TABLE%", "", "");
                    script.AddReplace("%TABLESPACE_INDEX%", "", "");

                    // The statements run in this order: drop procedures, create tables, create
                    // procedures. The Tab_Drop script is not part of this run.
                    var dbSetups = new List<string>();
                    dbSetups.AddRange(script.CreateScripts(GetScriptByType(ScriptTypes.Proc_Drop)));
                    dbSetups.AddRange(script.CreateScripts(GetScriptByType(ScriptTypes.Tab_Create)));
                    dbSetups.AddRange(script.CreateScripts(GetScriptByType(ScriptTypes.Proc_Create)));

                    using (var dbCmd = dbConn.CreateCommandLogger(dbTran))
                    {
                        // CommandTimeout is in seconds, so each statement may run for up to an
                        // hour.
                        dbCmd.CommandTimeout = 3600;
                        foreach (var s in dbSetups)
                        {
                            if (currLog != null)
                            {
                                // Each statement is logged in full before it runs, so the last
                                // logged script identifies a failing one.
                                currLog.Information("Execute Script:\r\n{Script}", s);
                            }
                            dbCmd.CommandText = s;
                            dbCmd.ExecuteNonQuery();
                        }
                    }

                    // If the database already has the exact version, only LASTCHANGE and INFO are
                    // refreshed on that row. Otherwise a new row is inserted, so HS_VERSION keeps
                    // one row per version that was applied.
                    if (isCorrectVersion)
                    {
                        using (var cmd = dbConn.CreateUpdateLogger(dbTran, DbScheme + ".HS_VERSION"))
                        {
                            cmd.AddSet("LASTCHANGE", DbType.DateTime, DateTime.UtcNow);
                            // The trailing 250 goes with INFO here and in the insert below, the
                            // same number as the width of many text columns in this file.
                            cmd.AddSet("INFO", DbType.AnsiString, info, 250);
                            cmd.AddConditionEqual("MAJOR", DbType.Int32, VersionMajor);
                            cmd.AddConditionEqual("MINOR", DbType.Int32, VersionMinor);
                            cmd.Execute();
                        }
                    }
                    else
                    {
                        using (var cmd = dbConn.CreateInsertLogger(dbTran, DbScheme + ".HS_VERSION"))
                        {
                            cmd.AddValue("MAJOR", DbType.Int32, VersionMajor);
                            cmd.AddValue("MINOR", DbType.Int32, VersionMinor);
                            cmd.AddValue("CREATED", DbType.DateTime, DateTime.UtcNow);
                            cmd.AddValue("LASTCHANGE", DbType.DateTime, DateTime.UtcNow);
                            cmd.AddValue("INFO", DbType.AnsiString, info, 250);
                            cmd.Execute();
                        }
                    }

                    // The order is: database transaction, then script log, then setup version.
                    // isScriptCommitted marks the point after which the script log must not be
                    // marked failed.
                    dbTran.Commit();
                    scriptLogger.CommitScript(null);
                    isScriptCommitted = true;

                    dbConn.CommitSetupVersion();
                }
                catch (Exception ex)
                {
                    // A failure after CommitScript, e.g. inside CommitSetupVersion, leaves the
                    // script log committed but still marks the setup version failed.
                    if (isScriptCommitted == false)
                        scriptLogger.SetAsFailed(ex.ToString());

                    dbConn.SetSetupVersionAsFailed(ex.ToString());
                    // The rethrow leaves the using blocks, which dispose the transaction without a
                    // commit if the failure happened before dbTran.Commit.
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns true only for an exact match with VersionMajor.VersionMinor. lastVersion always
        /// comes back filled, with -1.-1 when no version row or table exists.
        /// </summary>
        public bool CheckVersion(out DatabaseVersion lastVersion)
        {
            lastVersion = new DatabaseVersion();
            using (var dbConn = this.ConnectDB())
            {
                lastVersion = this.ReadDbVersion(dbConn, null);
            }

            return lastVersion.Major >= 0 && lastVersion.Major == HsDatabase.VersionMajor && lastVersion.Minor == HsDatabase.VersionMinor;
        }

        /// <summary>
        /// Highest version found in HS_VERSION, or -1.-1 with default dates and a null Info when
        /// none was read.
        /// </summary>
        public class DatabaseVersion
        {
            /// <summary>
            /// -1 marks "no row read"; AnyVersionFound tests only Major for this.
            /// </summary>
            public int Major = -1;
            public int Minor = -1;
            public DateTime Created;
            public DateTime LastChange;
            public string Info;

            public bool AnyVersionFound
            {
                get { return this.Major >= 0; }
            }

            public bool IsCorrectVersion
            {
                get { return this.Major == HsDatabase.VersionMajor && this.Minor == HsDatabase.VersionMinor; }
            }

            public string VersionText
            {
                get { return string.Format("{0}.{1}", this.Major, this.Minor); }
            }

            /// <summary>
            /// Compares Major first, then Minor: 1.1 against 1.2 has equal majors and 1 &lt; 2, so
            /// it is older; 0.9 against 1.2 is older on the major alone; 2.0 against 1.2 is not.
            /// </summary>
            public bool IsOlderVersion(int major, int minor)
            {
                if (this.Major != major) return this.Major < major;
                return this.Minor < minor;
            }

            public bool IsOlderVersion()
            {
                return this.IsOlderVersion(VersionMajor, VersionMinor);
            }
        }

        /// <summary>
        /// Reads the single highest version row, using the given transaction when one is passed.
        /// </summary>
        private DatabaseVersion ReadDbVersion(PamDBConnection dbConn, IDbTransaction dbTran)
        {
            var maxDbVersion = new DatabaseVersion();

            using (var dbCmd = dbConn.CreateCommand(dbTran))
            {
                // Sorting both columns descending makes the first row the highest version, so only
                // that row is read.
                dbCmd.CommandText = string.Format("select MAJOR,MINOR,CREATED,LASTCHANGE,INFO from {0}.HS_VERSION order by MAJOR desc, MINOR desc", this.DbScheme);
                // A missing HS_VERSION table is swallowed by the exception filter and returns the
                // default -1.-1; every other exception propagates to the caller.
                try
                {
                    using (var dbRead = dbCmd.ExecuteReader())
                    {
                        if (dbRead.Read())
                        {
                            maxDbVersion.Major = dbRead.ConvertValue<int>(0);
                            maxDbVersion.Minor = dbRead.ConvertValue<int>(1);
                            maxDbVersion.Created = dbRead.ConvertValue<DateTime>(2, DateTime.Now);
                            maxDbVersion.LastChange = dbRead.ConvertValue<DateTime>(3, DateTime.Now);
                            maxDbVersion.Info = dbRead.ConvertValue<string>(4, "");
                        }
                    }
                }
                catch (PamDBException ex) when (ex.IsObjectNotFoundException())
                {
                }
            }

            return maxDbVersion;
        }

        /// <summary>
        /// Same as ConnectHsDb(false).
        /// </summary>
        public HsDbConnection ConnectHsDb()
        {
            return new HsDbConnection(this, false);
        }

        /// <summary>
        /// Passes this database and the beginTran flag to a new HsDbConnection.
        /// </summary>
        public HsDbConnection ConnectHsDb(bool beginTran)
        {
            return new HsDbConnection(this, beginTran);
        }

        /// <summary>
        /// Each call returns a new connection built from the stored string and type; the methods
        /// here dispose it with using.
        /// </summary>
        public PamDBConnection ConnectDB()
        {
            return DBAccess.ConnectPamDB(this.dbConnectionString, this.dbType);
        }

        /// <summary>
        /// The logging connection is tied to SetupType.HsDatabase and this scheme; UpdateDatabase
        /// records its setup-version commit or failure through it.
        /// </summary>
        public DBConnectionLogger ConnectDBLogger()
        {
            return DBAccess.ConnectDBLogger(SetupType.HsDatabase, this.dbConnectionString, this.dbType, this.DbScheme);
        }

        /// <summary>
        /// Never null after construction, because a null scheme was replaced with "hs".
        /// </summary>
        public string DbScheme
        {
            get { return dbScheme; }
        }
    }
}
