/*
 * Works through the queue table HS_FILE_WORK, highest priority first. Each row either copies a
 * shared file to a location or deletes it from one, and the row is removed once its task has
 * succeeded. The factory builds a fixed job config that runs all day every 15 seconds. Rows that
 * fail stay in the table and are tried again on the next run, and a stop request ends the pass
 * between rows.
 */
using System;
using System.Data;
using HybridStore.API;
using HybridStore.API.Config;
using HybridStore.Server.DB;

namespace HybridStore.Server
{
    internal class HybridStoreJobWork : HybridStoreJobBase
    {
        public static HybridStoreJobWork CreateAndInitDefault(string name, HybridStoreServer server)
        {
            var jobClass = new HybridStoreJobWork();

            HybridStoreJob hsJob = new HybridStoreJob();
            // -1 sets this built-in job apart from the cache job's -2.
            hsJob.JobId = -1;
            hsJob.Name = "ProcessWorkTable";
            hsJob.Description = "Predefined for processing work table";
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
                WorkInterval = TimeSpan.FromSeconds(15)
            });

            jobClass.Init(name, server, hsJob);

            return jobClass;
        }

        protected override string GetClassForLoggingUnderscore() => "HybridStore_Server_HybridStoreJobWork";

        protected override void InitDerived()
        {
            // Nothing special
        }

        protected override void DoWork(HybridStoreJobSchedule schedule)
        {
            try
            {
                CheckInit();

                // The reader holds the read connection for the whole pass, so the copy, delete and
                // queue cleanup run over the write connection.
                using(var dbAccessRead = hsServer.ConnectDb())
                using(var dbAccessWrite = hsServer.ConnectDb())
                using(var dbCmd = dbAccessRead.CreateCommand())
                using(var dbWriteLoc = dbAccessWrite.WriteFileLocation())
                using(var dbDeleteLoc = dbAccessWrite.DeleteFileLocation())
                using(var dbListLoc = dbAccessWrite.ListFileLocation())
                using(var dbCmdDel = dbAccessWrite.CreateCommand())
                {
                    dbCmd.FormatCommandText("SELECT SharedId,Type,LocationId,Id  FROM {0}.HS_FILE_WORK order by Priority desc",
                        dbAccessRead.DbConfig.DbScheme);
                    // The single Id parameter is index 0 and is set to each row's Id before the
                    // delete runs.
                    dbCmdDel.FormatCommandText("DELETE {0}.HS_FILE_WORK WHERE Id = {1} ",
                        dbAccessRead.DbConfig.DbScheme,
                        dbCmdDel.AddParameterIn("Id", DbType.Int64, 0L));

                    // Iter
                    long readSharedId = -1;
                    // Declared outside the loop so the catch blocks can log the id. If reading a
                    // row fails before its Id is read, the log shows the previous row's id, or -1
                    // on the first row.
                    var readType = HybridStoreJobStep.LocationStepType.Copy;
                    int readLocationId = -1;
                    long readId = -1;
                    using(var dbReader = dbCmd.ExecuteReader())
                    {
                        while(dbReader.Read())
                        {
                            if(!ContinueWork)
                                return;

                            try
                            {
                                // Get the fileid, type, locationid & id
                                readSharedId = Convert.ToInt64(dbReader.GetValue(0));
                                readType = (HybridStoreJobStep.LocationStepType)Convert.ToInt32(dbReader.GetValue(1));
                                readLocationId = Convert.ToInt32(dbReader.GetValue(2));
                                readId = Convert.ToInt64(dbReader.GetValue(3));

                                // A shared id of 0 skips the location work, but the queue row is
                                // still deleted.
                                if(readSharedId == 0)
                                {
                                    log.Debug("JobScheduler: File {sharedId} => ignore for ZeroByteFile", readSharedId);
                                }
                                else
                                {
                                    var fileLocations = dbListLoc.Execute(readSharedId);
                                    if(fileLocations == null)
                                        throw new HybridStoreException(HybridStoreStatus.FileNotFound, "The file with the sharedId {0} was not found in HybridStore!", readSharedId);

                                    switch(readType)
                                    {
                                        case HybridStoreJobStep.LocationStepType.Copy:
                                            {
                                                // Source location 0 is passed as given; a false
                                                // result is logged as the file already being in the
                                                // target.
                                                var result = hsServer.WriteToLocation(dbListLoc, ref fileLocations, 0, readLocationId, dbWriteLoc);
                                                log.Debug("JobScheduler: File {sharedId} copied to {locationId}{skipped}",
                                                    dbListLoc.SharedId, readLocationId, result ? "" : " (was already in target)");
                                            }
                                            break;

                                        case HybridStoreJobStep.LocationStepType.Delete:
                                            {
                                                hsServer.DelFromLocation(readSharedId, ref fileLocations, readLocationId, dbDeleteLoc);
                                                log.Debug("JobScheduler: File {sharedId} removed from {locationId}", dbListLoc.SharedId, readLocationId);
                                            }
                                            break;

                                        default:
                                            // Move and any other type throw, which skips the
                                            // delete below, so such a row is logged and left in
                                            // the queue.
                                            throw new HybridStoreException(HybridStoreStatus.ArgumentError,
                                                "The 'FILE_WORK' entry with the Id {0} has an unknown type of '{1}'", readId, readType);

                                    }
                                }
                                // Delete FILE_WORK entry
                                dbCmdDel.SetParamValue(0, readId);
                                // Runs only after the task succeeds; any exception above jumps
                                // past it and leaves the row for a later run.
                                dbCmdDel.ExecuteNonQuery();
                            }
                            catch(HybridStoreException ex) 
                            {
                                // Both catches log the error and go on with the next row.
                                log.Error(ex, "Error processing The 'FILE_WORK' entry with the Id {workId}: {message}", readId, ex.Message);
                            }
                            catch(Exception ex)
                            {
                                log.Error(ex, "The 'FILE_WORK' entry with the Id {workId} has an error: {message}", readId, ex.Message);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Errors outside the row loop, such as a failed connection or query, end the pass
                // and are logged; the next run starts again from the top of the queue.
                log.Error(ex, "Work: error in Worker {message}", ex.Message);
            }
        }
    }
}
