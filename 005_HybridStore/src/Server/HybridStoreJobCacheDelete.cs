/*
 * Deletes files, recursively, from a set of cache directories when their last access time is older
 * than a cutoff. The factory builds a fixed job config with one all-day schedule every 15 minutes,
 * initialises the base and then stores the directory list. Each scheduled run removes files not
 * accessed in the last 15 minutes, while CleanAll uses a one-year cutoff.
 */
using System;
using System.IO;
using HybridStore.API;
using HybridStore.API.Config;
using HybridStore.Server.DB;

namespace HybridStore.Server
{
    internal class HybridStoreJobCacheDelete(): HybridStoreJobBase
    {
        /// <summary>
        /// Fixed id for this built-in job, distinct from the -1 used by the work-table job.
        /// </summary>
        public const int PredefinedJobId = -2;

        private string[] cachePaths = Array.Empty<string>();
        /// <summary>
        /// Files last accessed longer ago than this are removed on each scheduled run.
        /// </summary>
        private TimeSpan maxCacheAgeLastAccess = TimeSpan.FromMinutes(15);

        public static HybridStoreJobCacheDelete CreateAndInitDefault(string name, HybridStoreServer server, string[] filePaths)
        {
            var jobClass = new HybridStoreJobCacheDelete();

            HybridStoreJob hsJob = new HybridStoreJob();
            hsJob.JobId = PredefinedJobId;
            hsJob.Name = "DeleteCache";
            hsJob.Description = "Predefined for clearing the cache";
            hsJob.ResumeId = -1;
            hsJob.JobSearch = "Predefined";
            hsJob.JobExecute = "Predefined";
            hsJob.Active = true;
            hsJob.RunOnce = false;
            hsJob.Schedule = [];
            hsJob.Schedule.Add(new HybridStoreJobSchedule()
            {
                StartTime = HybridStoreJobSchedule.DefaultStart,
                StopTime = HybridStoreJobSchedule.DefaultStop,
                Days = JobDays.AllDays,
                WorkInterval = TimeSpan.FromMinutes(15)
            });
            jobClass.Init(name, server, hsJob);

            // The paths are copied into a new array after Init, so later changes to the caller's
            // array do not reach the job.
            jobClass.cachePaths = [.. filePaths];

            return jobClass;
        }

        public void CleanAll()
        {
            // Only files not accessed for more than a year are removed here; for example, a file
            // last read six months ago is kept.
            var minCacheAge = DateTime.UtcNow.AddYears(-1);
            DeleteAllOlder(minCacheAge);
        }


        protected override void DoWork(HybridStoreJobSchedule schedule)
        {
            // Example: a run at 10:00 UTC deletes files last accessed before 09:45 UTC.
            var minCacheAge = DateTime.UtcNow.Subtract(maxCacheAgeLastAccess);
            DeleteAllOlder(minCacheAge);
        }

        /// <summary>
        /// Errors are contained per file and per directory. A failed delete is logged as a warning
        /// and the scan goes on, and a failure enumerating one path is logged before the next path
        /// is tried.
        /// </summary>
        void DeleteAllOlder(DateTime oldDate)
        {
            foreach(string path in cachePaths)
            {
                try
                {
                    if(Directory.Exists(path))
                    {
                        log.Information("Processing '{path}' - >", path);

                        foreach(var file in Directory.EnumerateFiles(path, "*.*", SearchOption.AllDirectories))
                        {
                            try
                            {
                                var fi = new FileInfo(file);
                                // The comparison is in UTC, while the debug lines print the
                                // local-time value.
                                if(fi.LastAccessTimeUtc < oldDate)
                                {
                                    LogHelper.DebugLog(log, () => $"Delete: {file} -> {fi.LastAccessTime}");

                                    // The read-only flag is cleared first, since deleting a
                                    // read-only file fails.
                                    if(fi.IsReadOnly)
                                        fi.IsReadOnly = false;
                                    fi.Delete();
                                }
                                else
                                {
                                    LogHelper.DebugLog(log, () => $"Keep  : {file} -> {fi.LastAccessTime}");
                                }
                            }
                            catch(Exception fEx)
                            {
                                log.Warning(fEx, $"Error deleting the file '{file}'");
                            }
                        }
                    }
                    else
                        log.Information("Skipping '{path}', directory not found!", path);
                }
                catch(Exception dEx)
                {
                    log.Error(dEx, $"Error checking the directory '{path}'.");
                }
            }
        }

        protected override string GetClassForLoggingUnderscore() => "HybridStore_Server_HybridStoreJobCacheDelete";

        protected override void InitDerived()
        {
            // Nothing special
        }
    }
}
