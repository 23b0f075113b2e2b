/*
 * Tests the server's job schedules, the cache cleanup job, the licence check when a location is
 * created, the location cache, and stream disposal when reads fail. ScheduleProbe is a minimal job
 * that exposes FindCurrentSchedule. Several tests reach private members of HybridStoreServer by
 * name through reflection, so renaming those members breaks the tests. LocationProbe answers every
 * interface call with one MemoryStream, and UnreadableStream fails every read, so the tests can
 * check that the server disposes the streams it opened.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.Caching;
using System.Threading;
using HybridStore.API;
using HybridStore.API.Config;
using HybridStore.Server.DB;
using HybridStore.Server.HsLocation;
using Xunit;

namespace HybridStore.Server.Tests.Server
{
    public class HybridStoreServerTests
    {
        private class ScheduleProbe : HybridStoreJobBase
        {
            public ScheduleProbe(params HybridStoreJobSchedule[] schedules)
            {
                // Initialised against a new server that is never set up, which FindCurrentSchedule
                // does not need.
                Init("test", new HybridStoreServer(), new HybridStoreJob { Name = "probe", Schedule = new List<HybridStoreJobSchedule>(schedules) });
            }

            public HybridStoreJobSchedule Find(DateTime now) => FindCurrentSchedule(now);

            protected override string GetClassForLoggingUnderscore() => "ScheduleProbe";

            protected override void InitDerived()
            {
            }

            protected override void DoWork(HybridStoreJobSchedule schedule)
            {
            }
        }

        public class LocationProbe : DispatchProxy
        {
            public readonly MemoryStream Data = new MemoryStream();

            /// <summary>
            /// Every IHybridStoreLocation method called on the proxy returns the same Data stream.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) => Data;
        }

        private class UnreadableStream : MemoryStream
        {
            public override int Read(byte[] buffer, int offset, int count) => throw new IOException("read error");
        }

        /// <summary>
        /// Whole-hour start and stop times with a one-minute work interval.
        /// </summary>
        private static HybridStoreJobSchedule Schedule(JobDays days, int startHour, int stopHour) =>
            new HybridStoreJobSchedule { Days = days, StartTime = TimeSpan.FromHours(startHour), StopTime = TimeSpan.FromHours(stopHour), WorkInterval = TimeSpan.FromMinutes(1) };

        // 2026-12-14 is a Monday.
        private static DateTime Monday(int hour) => new DateTime(2026, 12, 14, hour, 0, 0);

        /// <summary>
        /// The server's private location cache, read by the field name hsLocations.
        /// </summary>
        private static ConcurrentDictionary<int, ServerHybridStoreLocation> CachedLocations(HybridStoreServer server) =>
            (ConcurrentDictionary<int, ServerHybridStoreLocation>)typeof(HybridStoreServer).GetField("hsLocations", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);

        [Fact]
        public void ScheduleMatchesItsDaysInsideItsWindow()
        {
            // A job without schedules gets HybridStoreJobSchedule.Always.
            Assert.Same(HybridStoreJobSchedule.Always, new ScheduleProbe().Find(Monday(3)));

            var office = Schedule(JobDays.Monday | JobDays.Friday, 8, 17);
            var probe = new ScheduleProbe(office);
            // Monday 10:00 falls inside 8 to 17, but Tuesday is not among the days. 7:00 is before
            // the window, and 8:00 and 17:00 themselves do not match.
            Assert.Same(office, probe.Find(Monday(10)));
            Assert.Null(probe.Find(Monday(10).AddDays(1)));
            Assert.Null(probe.Find(Monday(7)));
            Assert.Null(probe.Find(Monday(8)));
            Assert.Null(probe.Find(Monday(17)));
        }

        [Fact]
        public void ScheduleWithEqualTimesRunsAllDayAndAStopBeforeTheStartRunsOverMidnight()
        {
            // Equal start and stop times (0 to 0) cover the whole day.
            var allDay = Schedule(JobDays.Monday, 0, 0);
            Assert.Same(allDay, new ScheduleProbe(allDay).Find(Monday(3)));

            // 22 to 6 wraps past midnight: 23:00 and 5:00 match, 12:00 does not.
            var night = Schedule(JobDays.AllDays, 22, 6);
            var probe = new ScheduleProbe(night);
            Assert.Same(night, probe.Find(Monday(23)));
            Assert.Same(night, probe.Find(Monday(5)));
            Assert.Null(probe.Find(Monday(12)));
        }

        [Fact]
        public void CacheDeleteJobDeletesOnlyFilesNotAccessedForFifteenMinutes()
        {
            var dir = Directory.CreateTempSubdirectory("hscache").FullName;
            try
            {
                var old = Path.Combine(dir, "sub", "old.tmp");
                var fresh = Path.Combine(dir, "fresh.tmp");
                Directory.CreateDirectory(Path.GetDirectoryName(old));
                File.WriteAllText(old, "old");
                File.WriteAllText(fresh, "fresh");
                // Only the old file is 20 minutes past its last access; fresh was just written.
                File.SetLastAccessTimeUtc(old, DateTime.UtcNow.AddMinutes(-20));

                var job = HybridStoreJobCacheDelete.CreateAndInitDefault("test", new HybridStoreServer(), new[] { dir });
                Assert.Equal(JobStatus.Stopped, job.Status);
                job.StartScheduler();
                // Polls up to 100 times at 100 ms, so the job gets about ten seconds to remove the
                // old file.
                for (int i = 0; i < 100 && File.Exists(old); i++) Thread.Sleep(100);
                // After stopping, the job is back in the Stopped state.
                job.StopScheduler(true);

                Assert.False(File.Exists(old));
                Assert.True(File.Exists(fresh));
                Assert.Equal(JobStatus.Stopped, job.Status);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ServerRefusesALocationWhenTheLicenceRefuses()
        {
            // Before Init the server counts as not initialised for the licence's file count.
            Assert.Equal(long.MaxValue, new HybridStoreServer().GetFileCount());

            // Reflection wraps what the private method throws in a TargetInvocationException, so
            // the test checks its inner exception.
            var create = typeof(HybridStoreServer).GetMethod("CreateLocationInstance", BindingFlags.NonPublic | BindingFlags.Instance);
            var location = new HybridStoreLocation { LocationId = 1, Name = "zero", LocationType = "ZeroByteLocation" };
            var ex = Assert.Throws<TargetInvocationException>(() => create.Invoke(new HybridStoreServer(), new object[] { location }));
            Assert.IsType<LicenseException>(ex.InnerException);
        }

        [Fact]
        public void FindLocationWithoutTheCacheAsksTheDatabase()
        {
            var server = new HybridStoreServer();
            var cached = new ErrorLocation("old", "cached");
            // Put straight into the private cache under location id 1, so FindLocation finds it
            // without a database.
            CachedLocations(server)[1] = new ServerHybridStoreLocation { LocationInstance = cached };

            Assert.Same(cached, server.FindLocation(1));
            // This server has no database yet (type Unknown), so asking it fails.
            Assert.Throws<NotSupportedException>(() => server.FindLocation(1, allowCache: false));
        }

        [Fact]
        public void ReadingAFileSavedInChunksClosesTheOpenedStream()
        {
            var server = new HybridStoreServer();
            // A proxy implementing IHybridStoreLocation with LocationProbe behind it.
            var location = DispatchProxy.Create<IHybridStoreLocation, LocationProbe>();
            CachedLocations(server)[1] = new ServerHybridStoreLocation { LocationInstance = location };
            // The overload is chosen by its parameter types: long, string and the list of physical
            // locations.
            var read = typeof(HybridStoreServer).GetMethod("ReadFileFromAnyLocation", BindingFlags.NonPublic | BindingFlags.Instance, new[] { typeof(long), typeof(string), typeof(List<FileLocationInfoPhysical>) });

            // The single entry points at cached location 1. The read fails with
            // NotSupportedException, and the probe's stream must already be disposed by then.
            var ex = Assert.Throws<TargetInvocationException>(() => read.Invoke(server, new object[] { 3L, "md5", new List<FileLocationInfoPhysical> { new FileLocationInfoPhysical(7, 1, 0, "ref") } }));
            Assert.IsType<NotSupportedException>(ex.InnerException);
            Assert.False(((LocationProbe)location).Data.CanRead);
        }

        [Fact]
        public void DownloadPartDisposesTheCachedStreamWhenReadingThePartFails()
        {
            var clientId = Guid.NewGuid();
            var data = new UnreadableStream();
            // Cached under the client id, 5 and 0, the first three arguments of the DownloadPart
            // call below, so the server takes this response instead of opening a file.
            MemoryCache.Default.Set($"{clientId}|5|0", new HsReadResponse { Name = "a.bin", Size = 10, Data = data }, new CacheItemPolicy());

            Assert.Throws<IOException>(() => new HybridStoreServer().DownloadPart(clientId, 5, 0, 0, 10, false));
            // The read error comes through as an IOException, and the cached stream is disposed.
            Assert.False(data.CanRead);
        }
    }
}
