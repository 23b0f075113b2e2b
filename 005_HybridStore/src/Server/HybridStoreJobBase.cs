/*
 * Runs a job on its own worker thread. The thread wakes on a timer, picks the schedule entry that
 * matches the current day and time, and calls the derived class's DoWork once per work interval.
 * Init must run before StartScheduler, because CheckInit throws if the event, config or server is
 * missing. StartScheduler and StopScheduler steer the thread through the ContinueWork flag and a
 * manual-reset event that cuts any wait short. The thread clears the worker field itself when it
 * ends, which lets the job be started again, and Status moves Stopped, Idle, Busy, Idle and back
 * to Stopped.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using HybridStore.API;
using HybridStore.API.Config;
using HybridStore.API.Extensions;
using HybridStore.Server.DB;
using Pam.PamStopWatch;
using Serilog;

namespace HybridStore.Server
{
    /// <summary>
    /// Derived classes supply the logging class name, any extra set-up and the work for one run;
    /// all scheduling is shared here.
    /// </summary>
    internal abstract class HybridStoreJobBase : IHybridStoreJob
    {
        protected Serilog.ILogger log;
        protected SwLog swLog;

        protected Thread worker;
        protected HybridStoreJob jobConfig;
        protected HybridStoreServer hsServer;

        [System.Reflection.Obfuscation(Exclude = true, StripAfterObfuscation = true)]
        protected abstract string GetClassForLoggingUnderscore();
        protected abstract void InitDerived();
        protected abstract void DoWork(HybridStoreJobSchedule schedule);

        protected bool ContinueWork { get; set; }

        public JobStatus Status { get; protected set; }

        protected ManualResetEvent AttentionPleaseEvent { get; set; }

        /// <summary>
        /// Gives -1 before Init; JobConfig below hands out a fresh empty job instead of null,
        /// without storing it.
        /// </summary>
        public int JobId => jobConfig?.JobId ?? -1;

        public HybridStoreJob JobConfig => jobConfig ?? new HybridStoreJob();

        protected HybridStoreJobBase()
        {
            // Gives the job a generic logger so log can be used before Init swaps in the specific
            // one.
            var (loggerBase, swLogBase) = LogHelper.CreateLogger("HybridStore.Server.HybridStoreJobClass");
            this.log = loggerBase;
            this.swLog = swLogBase;
        }

        /// <summary>
        /// For example "HybridStore_Server_HybridStoreJobWork" becomes
        /// "HybridStore.Server.HybridStoreJobWork".
        /// </summary>
        protected string GetClassForLogging() => GetClassForLoggingUnderscore().Replace('_', '.');

        public void Init(string name, HybridStoreServer server, HybridStoreJob jobConfig)
        {
            // jobConfig must not be null here, since its Name is read; a null name is logged as
            // "unknown".
            var (loggerBase, swLogBase) = LogHelper.CreateLogger(this.GetClassForLogging(), name ?? "unknown", jobConfig.Name.LetterOrDigitsOnly());
            this.log = loggerBase;
            this.swLog = swLogBase;
            Status = JobStatus.Stopped;
            this.jobConfig = jobConfig;
            this.hsServer = server;
            this.AttentionPleaseEvent = new ManualResetEvent(false);
            this.worker = null;
            // Called last so the derived class already sees the config, server and event.
            InitDerived();
        }

        /// <summary>
        /// Tells the compiler these members are non-null once the method returns without throwing.
        /// </summary>
        [MemberNotNull(nameof(AttentionPleaseEvent), nameof(jobConfig), nameof(hsServer))]
        protected void CheckInit()
        {
            if(AttentionPleaseEvent == null)
                throw new HybridStoreException(HybridStoreStatus.NotRunning, "Not initialized! (AttentionPleaseEvent is null)");
            if(jobConfig == null)
                throw new HybridStoreException(HybridStoreStatus.NotRunning, "Not initialized! (jobConfig is null)");
            if(hsServer == null)
                throw new HybridStoreException(HybridStoreStatus.NotRunning, "Not initialized! (hsServer is null)");
        }

        public void StartScheduler()
        {
            // A second start while the thread is running does nothing.
            if(null == worker)
            {
                CheckInit();
                // The event is manual-reset and stays signalled after a stop, so it must be
                // cleared here or every wait in the new thread would return at once.
                AttentionPleaseEvent.Reset();
                ContinueWork = true;
                this.worker = new Thread(this.JobThreadFunc);
                worker.Start();
            }
        }

        public void StopScheduler(bool wait)
        {
            // The worker clears the field itself when it ends, so it is read once here.
            var thread = worker;
            if(null != thread)
            {
                CheckInit();
                // Setting the event wakes the thread from whichever wait it is in, so it sees
                // ContinueWork false without sitting out the 30 second timeout. It does not break
                // off a DoWork already running, which has to check ContinueWork itself.
                AttentionPleaseEvent.Set();
                ContinueWork = false;
                if(wait)
                {
                    // With wait false the call returns at once, and the field stays set until the
                    // thread's own finally block clears it.
                    if(thread.ThreadState != ThreadState.Stopped)
                    {
                        thread.Join();
                        worker = null;
                    }
                }
            }
        }

        /// <summary>
        /// An empty or missing schedule list means "always run". Otherwise the first schedule whose
        /// day matches and whose window strictly contains the time wins, so exactly-at-start or
        /// exactly-at-stop does not match; no match returns null. StartTime = StopTime is the whole
        /// day, StopTime before StartTime runs past midnight.
        /// </summary>
        protected HybridStoreJobSchedule FindCurrentSchedule(DateTime now)
        {
            CheckInit();
            TimeSpan timeNow = now.TimeOfDay;
            JobDays dayOfWeek = HybridStoreJobSchedule.GetDayOfWeek(now);

            if((null == jobConfig.Schedule) || (0 == jobConfig.Schedule.Count))
                return HybridStoreJobSchedule.Always;

            foreach(HybridStoreJobSchedule schedule in jobConfig.Schedule)
            {
                var (start, stop) = (schedule.StartTime, schedule.StopTime);
                // Worked example: start 22:00 and stop 06:00 take the overnight branch, so 23:00
                // matches via start < now and 05:00 via stop > now, while 06:00 matches neither.
                // With start 08:00 and stop 17:00, both bounds must hold.
                if(schedule.Days.HasFlag(dayOfWeek) && (start == stop || (start < stop ? start < timeNow && stop > timeNow : start < timeNow || stop > timeNow)))
                {
                    return schedule;
                }
            }
            return default!;
        }


        /// <summary>
        /// Status is Busy only while DoWork runs, and goes back to Idle even if DoWork throws,
        /// which lets the exception reach JobThreadFunc.
        /// </summary>
        protected void DoWorkBase(HybridStoreJobSchedule schedule)
        {
            try
            {
                Status = JobStatus.Busy;
                DoWork(schedule);
            }
            finally
            {
                Status = JobStatus.Idle;
            }
        }

        protected void JobThreadFunc()
        {
            DateTime nextWork;
            var waitDefaultTimeout = TimeSpan.FromSeconds(30);

            Status = JobStatus.Idle;
            try
            {
                CheckInit();

                HybridStoreJobSchedule lastSchedule = null;

                // Midnight today is already past, so the first pass that finds a schedule does its
                // work at once.
                nextWork = DateTime.Now.Date;

                while(ContinueWork)
                {
                    var now = DateTime.Now;
                    var schedule = FindCurrentSchedule(now);
                    if(null != schedule)
                    {
                        if(DateTime.Now >= nextWork)
                        {
                            log.Debug("JobScheduler: do something (scheduler used {schedule}).", schedule);

                            this.DoWorkBase(schedule);
                            // A short pause after each run; it ends early if StopScheduler
                            // signals.
                            AttentionPleaseEvent.WaitOne(TimeSpan.FromSeconds(1));

                            nextWork = DateTime.Now.Add(schedule.WorkInterval);
                        }
                        else
                        {
                            log.Debug("JobScheduler: next worktime {TimeNextWork} (scheduler used {schedule}).", nextWork, schedule);

                            // Sleeps the shorter of 30 seconds and the interval, so a stop, a
                            // schedule change or the due time is noticed within that span. For
                            // example, a 15 second interval waits 15 seconds and a 15 minute
                            // interval waits 30 seconds.
                            var intDelay = waitDefaultTimeout < schedule.WorkInterval ? waitDefaultTimeout : schedule.WorkInterval;
                            AttentionPleaseEvent.WaitOne(intDelay);
                        }

                        // Compared by reference, so only a different schedule object counts as a
                        // change. The first pass with a schedule always lands here because
                        // lastSchedule starts null, and the nextWork set here replaces the value
                        // just computed. A switch to another schedule therefore pushes the next
                        // run a full interval out, even if one was due.
                        if(!ReferenceEquals(lastSchedule, schedule))
                        {
                            log.Debug("JobScheduler: scheduler changed: now using scheduler {schedule} (scheduler used {lastSchedule}).", schedule, lastSchedule);

                            lastSchedule = schedule;
                            nextWork = DateTime.Now.Add(schedule.WorkInterval);
                        }
                    }
                    else
                    {
                        log.Debug("JobScheduler: nothing scheduled!");

                        // Outside every window the loop only polls, every 30 seconds or sooner on
                        // a stop.
                        AttentionPleaseEvent.WaitOne(waitDefaultTimeout);
                    }
                }
            }
            finally
            {
                // Runs on a normal end and also when DoWork or CheckInit throws, so the job shows
                // Stopped and StartScheduler can create a new thread.
                worker = null;
                Status = JobStatus.Stopped;
            }
        }
    }
}
