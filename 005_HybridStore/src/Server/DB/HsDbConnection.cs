using HybridStore.API;
using HybridStore.API.Config;
using Pam.DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace HybridStore.Server.DB
{
    /// <summary>
    /// An open connection to a tenant database. With beginTran every call runs in one transaction
    /// that Commit ends; disposing without Commit rolls it back. Without it each call commits by
    /// itself (a call that writes several rows runs in a transaction of its own).
    /// </summary>
    public class HsDbConnection : IDisposable
    {
        public HsDbConnection(HsDatabase db, bool beginTran)
        {
            DbConfig = db;
            DbConnection = db.ConnectDB();
            if (beginTran)
                DbTransaction = DbConnection.BeginTransaction();
        }

        public HsDatabase DbConfig { get; }
        public PamDBConnection DbConnection { get; }
        public IDbTransaction? DbTransaction { get; private set; }

        public void Commit()
        {
            DbTransaction?.Commit();
            DbTransaction?.Dispose();
            DbTransaction = null;
        }

        public void Dispose()
        {
            if (DbTransaction != null)
            {
                DbTransaction.Rollback();
                DbTransaction.Dispose();
                DbTransaction = null;
            }
            DbConnection.Dispose();
        }

        public DBAccess.PamDBCommand CreateCommand() => DbConnection.CreateCommand(DbTransaction);

        public HS_GetFileInfo GetFile() => new HS_GetFile(this, DbConfig.GetFile);
        public HS_GetFileInfo GetFileBySharedIdDetailed() => new HS_GetFileBySharedIdDetailed(this, DbConfig.GetFileBySharedIdDetailed);
        public HS_FindExistingFiles FindExistingFiles() => new HS_FindExistingFiles(this, DbConfig.FindExistingFiles);
        public HS_WriteNewFile WriteNewFile() => new HS_WriteNewFile(this, DbConfig.WriteNewFile);
        public HS_WriteDuplicate WriteDuplicate() => new HS_WriteDuplicate(this, DbConfig.WriteDuplicate);
        public HS_ChangeFileRef ChangeFileRef() => new HS_ChangeFileRef(this, DbConfig.ChangeFileRef);
        public HS_WriteFileWork WriteFileWork() => new HS_WriteFileWork(this, DbConfig.WriteFileWork);
        public HS_IncreaseRetentionDate IncreaseRetentionDate() => new HS_IncreaseRetentionDate(this, DbConfig.IncreaseRetentionDate);
        public HS_DeleteFileAll DeleteFileAll() => new HS_DeleteFileAll(this, DbConfig.DeleteFileAll);
        public HS_DuplicateFile DuplicateFile() => new HS_DuplicateFile(this, DbConfig.DuplicateFile);
        public HS_WriteFileLocation WriteFileLocation() => new HS_WriteFileLocation(this, DbConfig.WriteFileLocation);
        public HS_DeleteFileLocation DeleteFileLocation() => new HS_DeleteFileLocation(this, DbConfig.DeleteFileLocation);
        public HS_ListFileLocation ListFileLocation() => new HS_ListFileLocation(this, DbConfig.ListFileLocation);

        #region >> SQL helpers <<
        /// <summary>Runs work in the connection's transaction, or in one of its own that commits at
        /// the end when the connection has none.</summary>
        private T InTransaction<T>(Func<T> work)
        {
            if (DbTransaction != null)
                return work();
            DbTransaction = DbConnection.BeginTransaction();
            using (this.DbTransaction)
            {
                try
                {
                    var result = work();
                    DbTransaction.Commit();
                    return result;
                }
                finally
                {
                    DbTransaction = null;
                }
            }
        }

        /// <summary>The rows of "SELECT columns FROM table [WHERE key = value] ORDER BY order".</summary>
        private List<T> Select<T>(PamDBTableInfo table, ColumnInfo[] columns, ColumnInfo? key, object? keyValue, string order, Func<IDataRecord, T> read)
        {
            var result = new List<T>();
            using (var cmd = CreateCommand())
            {
                cmd.FormatCommandText("SELECT {0} FROM {1}{2} ORDER BY {3}", string.Join(", ", columns.Select(c => c.Name)), table.TableName,
                    key == null ? "" : $" WHERE {key.Name} = {cmd.AddParameterIn(key, keyValue)}", order);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        result.Add(read(reader));
                }
            }
            return result;
        }

        /// <summary>Inserts one row and returns the key that the database gave it.</summary>
        private int Insert(PamDBTableInfo table, ColumnInfo key, params (ColumnInfo column, object? value)[] values)
        {
            using (var cmd = CreateCommand())
            {
                var names = string.Join(", ", values.Select(v => v.column.Name));
                var parameters = string.Join(", ", values.Select(v => cmd.AddParameterIn(v.column, v.value ?? DBNull.Value)));
                if (cmd.IsOracle)
                {
                    cmd.AddParameterOut("NewKey", key.DbType);
                    cmd.FormatCommandText("INSERT INTO {0} ({1}) VALUES ({2}) RETURNING {3} INTO :NewKey", table.TableName, names, parameters, key.Name);
                    cmd.ExecuteNonQuery();
                    return cmd.GetParameterValueEx(values.Length).ConvertValue<int>(0);
                }
                cmd.FormatCommandText("INSERT INTO {0} ({1}) OUTPUT INSERTED.{3} VALUES ({2})", table.TableName, names, parameters, key.Name);
                using (var reader = cmd.ExecuteReader())
                {
                    reader.Read();
                    return reader.ConvertValue<int>(0);
                }
            }
        }

        /// <summary>"UPDATE table SET values WHERE key = keyValue"; returns the rows changed.</summary>
        private int Update(PamDBTableInfo table, ColumnInfo key, object keyValue, params (ColumnInfo column, object? value)[] values)
        {
            using (var cmd = CreateCommand())
            {
                var sets = string.Join(", ", values.Select(v => $"{v.column.Name} = {cmd.AddParameterIn(v.column, v.value ?? DBNull.Value)}"));
                cmd.FormatCommandText("UPDATE {0} SET {1} WHERE {2} = {3}", table.TableName, sets, key.Name, cmd.AddParameterIn(key, keyValue));
                return cmd.ExecuteNonQuery();
            }
        }

        private void Delete(PamDBTableInfo table, ColumnInfo key, object keyValue)
        {
            using (var cmd = CreateCommand())
            {
                cmd.FormatCommandText("DELETE FROM {0} WHERE {1} = {2}", table.TableName, key.Name, cmd.AddParameterIn(key, keyValue));
                cmd.ExecuteNonQuery();
            }
        }

        private long ReadLong(string sql)
        {
            using (var cmd = CreateCommand())
            {
                cmd.CommandText = sql;
                using (var reader = cmd.ExecuteReader())
                    return reader.Read() ? reader.ConvertValue<long>(0, 0) : 0;
            }
        }
        #endregion

        #region >> Locations <<
        private List<HybridStoreLocation> ReadLocations(int? locationId)
        {
            var t = DbConfig.hsLocation;
            return Select(t, new[] { t.LocationId, t.Name, t.LocationType, t.LocationDef }, locationId == null ? null : t.LocationId, locationId, t.LocationId.Name,
                r => new HybridStoreLocation
                {
                    LocationId = r.ConvertValue<int>(0),
                    Name = r.GetValue<string>(1),
                    LocationType = r.GetValue<string>(2),
                    LocationDef = r.GetValue<byte[]>(3)
                });
        }

        public List<HybridStoreLocation> LocationListAll() => ReadLocations(null);

        public HybridStoreLocation? LocationFind(int locationId) => ReadLocations(locationId).FirstOrDefault();

        /// <summary>Stores a new location; its LocationId is set to the new key, which is also returned.</summary>
        public int LocationAdd(HybridStoreLocation location)
        {
            var t = DbConfig.hsLocation;
            return location.LocationId = Insert(t, t.LocationId, (t.Name, location.Name), (t.LocationType, location.LocationType), (t.LocationDef, location.LocationDef));
        }

        public void LocationUpdate(HybridStoreLocation location)
        {
            var t = DbConfig.hsLocation;
            Update(t, t.LocationId, location.LocationId, (t.Name, location.Name), (t.LocationType, location.LocationType), (t.LocationDef, location.LocationDef));
        }

        /// <summary>A location that a scheme or a file still uses is refused by the database
        /// (an integrity violation).</summary>
        public void LocationDelete(int locationId) => Delete(DbConfig.hsLocation, DbConfig.hsLocation.LocationId, locationId);
        #endregion

        #region >> Schemes <<
        /// <summary>The schemes with their locations (by priority); a scheme without locations
        /// keeps Locations null.</summary>
        private List<HybridStoreScheme> ReadSchemes(int? schemeId)
        {
            var t = DbConfig.hsScheme;
            var schemes = Select(t, new[] { t.SchemeId, t.Name, t.MinRetentionDays, t.SkipForExistingFile }, schemeId == null ? null : t.SchemeId, schemeId, t.SchemeId.Name,
                r => new HybridStoreScheme
                {
                    SchemeId = r.ConvertValue<int>(0),
                    Name = r.GetValue<string>(1),
                    MinRetentionDays = r.ConvertValue<int>(2),
                    SkipForExistingFile = r.ConvertValue<bool>(3)
                });

            var l = DbConfig.hsSchemeLocation;
            var locations = Select(l, new[] { l.SchemeId, l.LocationId, l.Priority, l.Type }, schemeId == null ? null : l.SchemeId, schemeId, $"{l.SchemeId.Name}, {l.Priority.Name}",
                r => (schemeId: r.ConvertValue<int>(0), location: new HybridStoreScheme.Location
                {
                    LocationId = r.ConvertValue<int>(1),
                    Priority = r.ConvertValue<int>(2),
                    Type = (HybridStoreScheme.LocationSaveType)Enum.Parse(typeof(HybridStoreScheme.LocationSaveType), r.GetValue<string>(3), true)
                }));
            foreach (var scheme in schemes)
            {
                var own = locations.Where(x => x.schemeId == scheme.SchemeId).Select(x => x.location).ToArray();
                if (own.Length > 0)
                    scheme.Locations = own;
            }
            return schemes;
        }

        public List<HybridStoreScheme> SchemesListAll() => ReadSchemes(null);

        public HybridStoreScheme? SchemeFind(int schemeId) => ReadSchemes(schemeId).FirstOrDefault();

        private void WriteSchemeLocations(HybridStoreScheme scheme)
        {
            var l = DbConfig.hsSchemeLocation;
            Delete(l, l.SchemeId, scheme.SchemeId);
            foreach (var location in scheme.Locations ?? Array.Empty<HybridStoreScheme.Location>())
                Insert(l, l.Id, (l.SchemeId, scheme.SchemeId), (l.LocationId, location.LocationId), (l.Priority, location.Priority), (l.Type, location.Type.ToString()));
        }

        /// <summary>Stores a new scheme with its locations; its SchemeId is set to the new key,
        /// which is also returned.</summary>
        public int SchemeAdd(HybridStoreScheme scheme) => InTransaction(() =>
        {
            var t = DbConfig.hsScheme;
            scheme.SchemeId = Insert(t, t.SchemeId, (t.Name, scheme.Name), (t.MinRetentionDays, scheme.MinRetentionDays), (t.SkipForExistingFile, scheme.SkipForExistingFile));
            WriteSchemeLocations(scheme);
            return scheme.SchemeId;
        });

        public void SchemeUpdate(HybridStoreScheme scheme) => InTransaction(() =>
        {
            var t = DbConfig.hsScheme;
            Update(t, t.SchemeId, scheme.SchemeId, (t.Name, scheme.Name), (t.MinRetentionDays, scheme.MinRetentionDays), (t.SkipForExistingFile, scheme.SkipForExistingFile));
            WriteSchemeLocations(scheme);
            return 0;
        });

        /// <summary>A scheme that files still use is refused by the database (an integrity violation).</summary>
        public void SchemeDelete(int schemeId) => InTransaction(() =>
        {
            Delete(DbConfig.hsSchemeLocation, DbConfig.hsSchemeLocation.SchemeId, schemeId);
            Delete(DbConfig.hsScheme, DbConfig.hsScheme.SchemeId, schemeId);
            return 0;
        });
        #endregion

        #region >> Jobs <<
        /// <summary>The jobs; with allDetails also their schedules and steps (in step order). A
        /// NULL Resume reads as ResumeId -1 (no resume tracking).</summary>
        private List<HybridStoreJob> ReadJobs(int? jobId, bool allDetails)
        {
            var t = DbConfig.hsJob;
            var jobs = Select(t, new[] { t.JobId, t.JobName, t.Description, t.Resume, t.JobSearch, t.JobExecute, t.Active, t.RunOnce }, jobId == null ? null : t.JobId, jobId, t.JobId.Name,
                r => new HybridStoreJob
                {
                    JobId = r.ConvertValue<int>(0),
                    Name = r.GetValue<string>(1),
                    Description = r.GetValue<string>(2),
                    ResumeId = r.ConvertValue<long>(3, -1),
                    JobSearch = r.GetValue<string>(4),
                    JobExecute = r.GetValue<string>(5),
                    Active = r.ConvertValue<bool>(6),
                    RunOnce = r.ConvertValue<bool>(7)
                });
            if (!allDetails)
                return jobs;

            var s = DbConfig.hsJobSchedule;
            var schedules = Select(s, new[] { s.JobId, s.JobDay, s.JobStart, s.JobStop, s.WorkInterval }, jobId == null ? null : s.JobId, jobId, s.ScheduleId.Name,
                r => (jobId: r.ConvertValue<int>(0), schedule: new HybridStoreJobSchedule
                {
                    Days = (JobDays)Enum.Parse(typeof(JobDays), r.GetValue<string>(1), true),
                    StartTimeText = r.GetValue<string>(2),
                    StopTimeText = r.GetValue<string>(3),
                    WorkInterval = TimeSpan.FromSeconds(r.ConvertValue<int>(4))
                }));
            var p = DbConfig.hsJobSteps;
            var steps = Select(p, new[] { p.JobId, p.StepType, p.StepArgument }, jobId == null ? null : p.JobId, jobId, p.StepNr.Name,
                r => (jobId: r.ConvertValue<int>(0), step: new HybridStoreJobStep { StepType = r.GetValue<string>(1), StepArguments = r.GetValue<string>(2) }));
            foreach (var job in jobs)
            {
                job.Schedule = schedules.Where(x => x.jobId == job.JobId).Select(x => x.schedule).ToList();
                job.Steps = steps.Where(x => x.jobId == job.JobId).Select(x => x.step).ToList();
            }
            return jobs;
        }

        public List<HybridStoreJob> JobsListAll(bool allDetails) => ReadJobs(null, allDetails);

        public HybridStoreJob? JobFind(int jobId) => ReadJobs(jobId, true).FirstOrDefault();

        private (ColumnInfo, object?)[] JobValues(HybridStoreJob job)
        {
            var t = DbConfig.hsJob;
            return new (ColumnInfo, object?)[] { (t.JobName, job.Name), (t.Description, job.Description), (t.Resume, job.ResumeId < 0 ? null : job.ResumeId),
                (t.JobSearch, job.JobSearch), (t.JobExecute, job.JobExecute), (t.Active, job.Active), (t.RunOnce, job.RunOnce) };
        }

        /// <summary>Replaces the job's schedules and steps with those of job.</summary>
        private void WriteJobDetails(HybridStoreJob job)
        {
            var s = DbConfig.hsJobSchedule;
            var p = DbConfig.hsJobSteps;
            Delete(s, s.JobId, job.JobId);
            Delete(p, p.JobId, job.JobId);
            foreach (var schedule in job.Schedule ?? new List<HybridStoreJobSchedule>())
                Insert(s, s.ScheduleId, (s.JobId, job.JobId), (s.JobDay, schedule.Days.ToString()), (s.JobStart, schedule.StartTimeText), (s.JobStop, schedule.StopTimeText),
                    (s.WorkInterval, (int)schedule.WorkInterval.TotalSeconds));
            var stepNr = 0;
            foreach (var step in job.Steps ?? new List<HybridStoreJobStep>())
                Insert(p, p.StepId, (p.JobId, job.JobId), (p.StepNr, ++stepNr), (p.StepType, step.StepType), (p.StepArgument, step.StepArguments ?? "{}"));
        }

        /// <summary>Stores a new job with its schedules and steps; its JobId is set to the new
        /// key, which is also returned.</summary>
        public int JobAdd(HybridStoreJob job) => InTransaction(() =>
        {
            job.JobId = Insert(DbConfig.hsJob, DbConfig.hsJob.JobId, JobValues(job));
            WriteJobDetails(job);
            return job.JobId;
        });

        public void JobUpdate(HybridStoreJob job) => InTransaction(() =>
        {
            Update(DbConfig.hsJob, DbConfig.hsJob.JobId, job.JobId, JobValues(job));
            WriteJobDetails(job);
            return 0;
        });

        public void JobDelete(int jobId) => InTransaction(() =>
        {
            Delete(DbConfig.hsJobSchedule, DbConfig.hsJobSchedule.JobId, jobId);
            Delete(DbConfig.hsJobSteps, DbConfig.hsJobSteps.JobId, jobId);
            Delete(DbConfig.hsJob, DbConfig.hsJob.JobId, jobId);
            return 0;
        });

        /// <summary>The job's stored Resume, -1 when it is NULL or the job does not exist.</summary>
        public long JobReadResume(int jobId)
        {
            var t = DbConfig.hsJob;
            return Select(t, new[] { t.Resume }, t.JobId, jobId, t.JobId.Name, r => r.ConvertValue<long>(0, -1)).DefaultIfEmpty(-1).First();
        }

        public void JobSetActive(int jobId, bool active) => Update(DbConfig.hsJob, DbConfig.hsJob.JobId, jobId, (DbConfig.hsJob.Active, active));
        #endregion

        #region >> Counts <<
        /// <summary>The number of files stored by clients (rows of HS_FILE).</summary>
        public long ReadFileCount() => ReadLong($"SELECT COUNT(*) FROM {DbConfig.hsFile.TableName}");

        /// <summary>Logical: the files stored by clients with the size of their content; physical:
        /// the distinct contents (files stored once for several clients' files count once);
        /// total: the copies of those contents held in all locations.</summary>
        public TenantStatistic ReadStatistics()
        {
            var f = DbConfig.hsFile;
            var s = DbConfig.hsFileShared;
            var l = DbConfig.hsFileLocation;
            string From(string table, ColumnInfo shared) =>
                $"FROM {table} x LEFT JOIN {s.TableName} s ON s.{s.SharedId.Name} = x.{shared.Name}";
            return new TenantStatistic
            {
                LogicalFiles = ReadFileCount(),
                LogicalSize = ReadLong($"SELECT SUM(s.{s.FileSize.Name}) {From(f.TableName, f.SharedId)}"),
                PhysicalFiles = ReadLong($"SELECT COUNT(*) FROM {s.TableName}"),
                PhysicalSize = ReadLong($"SELECT SUM({s.FileSize.Name}) FROM {s.TableName}"),
                TotalFiles = ReadLong($"SELECT COUNT(*) FROM {l.TableName}"),
                TotalSize = ReadLong($"SELECT SUM(s.{s.FileSize.Name}) {From(l.TableName, l.SharedId)}"),
            };
        }
        #endregion
    }
}
