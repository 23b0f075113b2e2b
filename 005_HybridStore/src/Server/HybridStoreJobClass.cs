/*
 * Runs a job defined by configuration: a SQL select whose first column gives shared file ids, a
 * list of location steps applied to each file, and an optional SQL statement executed once per id.
 * When the job has a resume id, the last id handled is written back to the job row after each
 * file, and the stored value is bound into the select so a later run can pick up where this one
 * stopped. With resume on, any error ends the run; without it, a failing id is logged and skipped.
 * A run-once job whose select returns no rows is deactivated in memory and in the database, which
 * also ends its scheduler loop.
 */
using System;
using System.Collections.Generic;
using HybridStore.API;
using HybridStore.API.Config;
using HybridStore.Server.DB;

namespace HybridStore.Server
{
    internal class HybridStoreJobClass : HybridStoreJobBase
    {
        /// <summary>
        /// Placeholder in JobSearch and JobExecute that GetSelect and GetExecute replace with the
        /// name of a created command parameter.
        /// </summary>
        private const string PARAM_RESUMEID = "{ResumeId}";

        protected override string GetClassForLoggingUnderscore() => "HybridStore_Server_HybridStoreJobClass";

        protected override void InitDerived()
        {
            // Nothing special
        }

        /// <summary>
        /// With no parameter name the text is returned unchanged, placeholder included; a null
        /// JobSearch gives null.
        /// </summary>
        string GetSelect(string paramResume)
        {
            // Replace with the resume param
            var select = jobConfig?.JobSearch;
            if((select != null) && !string.IsNullOrEmpty(paramResume))
                select = select.Replace(PARAM_RESUMEID, paramResume);
            return select;
        }
        string GetExecute(string paramResume)
        {
            // Replace with the resume param
            var execute = jobConfig?.JobExecute;
            if((execute != null) && !string.IsNullOrEmpty(paramResume))
                execute = execute.Replace(PARAM_RESUMEID, paramResume);
            return execute;
        }



        protected override void DoWork(HybridStoreJobSchedule schedule)
        {
            try
            {
                CheckInit();

                // A ResumeId of -1 or less turns off both resume tracking and the resume parameter
                // in the select.
                var useResume = jobConfig.ResumeId > -1;
                var useExecute = !string.IsNullOrEmpty(jobConfig.JobExecute);

                // Reads use one connection and all writes a second, so the reader stays open while
                // the steps, the execute statement and the resume updates run for each row.
                using(var dbAccessRead = hsServer.ConnectDb())
                using(var dbAccessWrite = hsServer.ConnectDb())
                using(var dbCmd = dbAccessRead.CreateCommand())
                using(var dbCmdExecute = useExecute ? dbAccessWrite.CreateCommand() : null)
                using(var dbCmdResume = useResume ? dbAccessWrite.CreateCommand() : null)
                using(var dbWriteLoc = dbAccessWrite.WriteFileLocation())
                using(var dbDeleteLoc = dbAccessWrite.DeleteFileLocation())
                using(var dbListLoc = dbAccessWrite.ListFileLocation())
                {
                    // Prepare setting resume id
                    if(null != dbCmdResume)
                    {
                        // The Resume parameter is added before the JobId one, since arguments are
                        // evaluated left to right. It is therefore parameter 0, which
                        // SetParamValue fills per row, while the JobId value is fixed here.
                        dbCmdResume.FormatCommandText("UPDATE {0} SET Resume = {1} where JobId = {2} ",
                            dbAccessWrite.DbConfig.hsJob.TableName,
                            dbCmdResume.AddParameterIn(dbAccessWrite.DbConfig.hsJob.Resume),
                            dbCmdResume.AddParameterIn(dbAccessWrite.DbConfig.hsJob.JobId, JobConfig.JobId));
                    }

                    // Parameter select & read resume id
                    string paramResume = null;
                    // The stored resume is read even when resume is off, but it is only bound to
                    // the select when resume is on.
                    long resume = dbAccessWrite.JobReadResume(jobConfig.JobId);
                    if(useResume)
                    {
                        paramResume = dbCmd.AddParameterIn("ResumeId", dbAccessWrite.DbConfig.hsFileShared.SharedId, resume);
                    }
                    dbCmd.CommandText = GetSelect(paramResume);

                    // Prepare execute
                    if(null != dbCmdExecute)
                    {
                        // This parameter has no value yet; each row sets it to the current shared
                        // id before the statement runs.
                        var paramExecute = dbCmdExecute.AddParameterIn("ResumeId", dbAccessWrite.DbConfig.hsFileShared.SharedId);
                        dbCmdExecute.CommandText = GetExecute(paramExecute);
                    }

                    // Iter
                    long usedResume = -1;
                    bool found = false;
                    using(var dbReader = dbCmd.ExecuteReader())
                    {
                        while(dbReader.Read())
                        {
                            // A stop request ends the run between rows, and the using blocks
                            // dispose the reader, commands and connections.
                            if(!ContinueWork)
                                return;

                            found = true;

                            try
                            {
                                // Get the fileid, [locationid]
                                usedResume = Convert.ToInt64(dbReader.GetValue(0));
                                // Shared id 0 skips the location steps, but the execute statement
                                // and the resume update still run for it.
                                if(usedResume == 0)
                                {
                                    log.Debug("JobScheduler: File {sharedId} => ignore for ZeroByteFile", usedResume);
                                }
                                else
                                {
                                    var fileLocations = dbListLoc.Execute(usedResume);
                                    if(fileLocations == null)
                                        throw new HybridStoreException(HybridStoreStatus.FileNotFound, "The file with the sharedId {0} was not found in HybridStore!", usedResume);

                                    // Process all steps
                                    if(jobConfig.Steps != null)
                                    {
                                        // Steps run in configured order on the same location list,
                                        // passed by ref so each step sees what the one before
                                        // changed; steps that are not location steps are skipped.
                                        foreach(HybridStoreJobStep step in jobConfig.Steps)
                                        {
                                            if(step.IsLocationStep)
                                            {
                                                var locationStep = step.LocationStepArgument ??
                                                    throw new HybridStoreException(HybridStoreStatus.ArgumentError, $"The job '{JobConfig.Name}' has an invalid step!");
                                                PerformLocationStep(hsServer, dbListLoc, locationStep, usedResume, ref fileLocations, dbWriteLoc, dbDeleteLoc);
                                            }
                                        }
                                    }
                                }

                                // Write execute step
                                if(null != dbCmdExecute)
                                {
                                    dbCmdExecute.SetParamValue(0, usedResume);
                                    dbCmdExecute.ExecuteNonQuery();
                                }

                                if(null != dbCmdResume)
                                {
                                    dbCmdResume.SetParamValue(0, usedResume);
                                    dbCmdResume.ExecuteNonQuery();
                                    // Keeps the in-memory config in line with the stored value;
                                    // the next run reads the value from the database via
                                    // JobReadResume.
                                    jobConfig.ResumeId = usedResume;
                                }
                            }
                            catch(Exception ex)
                            {
                                // With resume on, the error is rethrown so no later id is
                                // processed and the stored resume stays at the last id that
                                // succeeded; the outer catch logs it and the run ends.
                                if(useResume)
                                {
                                    log.Error(ex, $"Work: error in Worker at id {usedResume}, resume is used cannot continue {ex.Message}");
                                    throw;
                                }
                                log.Error(ex, $"Work: error in Worker at id {usedResume}, continue work on error {ex.Message}");
                            }
                        }
                    }

                    if(!found)
                    {
                        // A run-once job counts as finished when a run's select returns no rows at
                        // all.
                        if(JobConfig.RunOnce)
                        {
                            JobConfig.Active = false;
                            ContinueWork = false;

                            using(var dbAccess = hsServer.ConnectDb())
                            {
                                log.Information("The job has finished and will be deactivated!");
                                dbAccess.JobSetActive(JobId, false);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Every error from the run ends here and is only logged, so DoWorkBase and the
                // scheduler thread carry on with the next interval.
                log.Error(ex, "Work: error in Worker " + ex.Message);
            }
        }

        private void PerformLocationStep(HybridStoreServer hsServer, HS_ListFileLocation dbListLoc,
            HybridStoreJobStep.LocationStep locationStep,
            long sharedId,
            ref List<FileLocationInfoPhysical> fileLocation,
            HS_WriteFileLocation dbWriteLoc, HS_DeleteFileLocation dbDeleteLoc)
        {
            // A null step or an unknown type falls to default and throws, which DoWork handles
            // like any other per-row error.
            switch(locationStep?.StepType)
            {
                case HybridStoreJobStep.LocationStepType.Copy:
                    {
                        // A false result is logged as the file already being in the target.
                        var result = hsServer.WriteToLocation(dbListLoc, ref fileLocation, locationStep.SourceLocation, locationStep.TargetLocation, dbWriteLoc);
                        log.Debug("JobScheduler: File {sharedId} copied to {targetLocation}{skipped}",
                            dbListLoc.SharedId, locationStep.TargetLocation, result ? "" : " (was already in target)");
                    }
                    break;

                case HybridStoreJobStep.LocationStepType.Move:
                    {
                        var result = hsServer.WriteToLocation(dbListLoc, ref fileLocation, locationStep.SourceLocation, locationStep.TargetLocation, dbWriteLoc);
                        // The source copy is removed whether or not the write reported the file as
                        // already present in the target.
                        hsServer.DelFromLocation(sharedId, ref fileLocation, locationStep.SourceLocation, dbDeleteLoc);
                        log.Debug("JobScheduler: File {sharedId} moved from {sourceLocation} to {targetLocation}{skipped}",
                            dbListLoc.SharedId, locationStep.SourceLocation, locationStep.TargetLocation, result ? "" : " (was already in target)");
                    }
                    break;

                case HybridStoreJobStep.LocationStepType.Delete:
                    {
                        // Delete acts on TargetLocation; SourceLocation is not used for this type.
                        hsServer.DelFromLocation(sharedId, ref fileLocation, locationStep.TargetLocation, dbDeleteLoc);
                        log.Debug("JobScheduler: File {sharedId} removed from {targetLocation}", dbListLoc.SharedId, locationStep.TargetLocation);
                    }
                    break;

                default:
                    throw new HybridStoreException(HybridStoreStatus.ArgumentError,
                        "JobScheduler: File {0} unknown step type {1}",
                        dbListLoc.SharedId, locationStep?.StepType);
            }
        }
    }
}
