using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using HybridStore.API.Config;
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

        private static HybridStoreJobSchedule Schedule(JobDays days, int startHour, int stopHour) =>
            new HybridStoreJobSchedule { Days = days, StartTime = TimeSpan.FromHours(startHour), StopTime = TimeSpan.FromHours(stopHour), WorkInterval = TimeSpan.FromMinutes(1) };

        // 2026-12-14 is a Monday.
        private static DateTime Monday(int hour) => new DateTime(2026, 12, 14, hour, 0, 0);

        [Fact]
        public void ScheduleMatchesItsDaysInsideItsWindow()
        {
            Assert.Same(HybridStoreJobSchedule.Always, new ScheduleProbe().Find(Monday(3)));

            var office = Schedule(JobDays.Monday | JobDays.Friday, 8, 17);
            var probe = new ScheduleProbe(office);
            Assert.Same(office, probe.Find(Monday(10)));
            Assert.Null(probe.Find(Monday(10).AddDays(1)));
            Assert.Null(probe.Find(Monday(7)));
            Assert.Null(probe.Find(Monday(8)));
            Assert.Null(probe.Find(Monday(17)));
        }

        [Fact]
        public void ScheduleWithEqualTimesRunsAllDayAndAStopBeforeTheStartRunsOverMidnight()
        {
            var allDay = Schedule(JobDays.Monday, 0, 0);
            Assert.Same(allDay, new ScheduleProbe(allDay).Find(Monday(3)));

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
                File.SetLastAccessTimeUtc(old, DateTime.UtcNow.AddMinutes(-20));

                var job = HybridStoreJobCacheDelete.CreateAndInitDefault("test", new HybridStoreServer(), new[] { dir });
                Assert.Equal(JobStatus.Stopped, job.Status);
                job.StartScheduler();
                for (int i = 0; i < 100 && File.Exists(old); i++) Thread.Sleep(100);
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
            var locations = (ConcurrentDictionary<int, ServerHybridStoreLocation>)typeof(HybridStoreServer).GetField("hsLocations", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            locations[1] = new ServerHybridStoreLocation { LocationInstance = cached };

            Assert.Same(cached, server.FindLocation(1));
            // This server has no database yet (type Unknown), so asking it fails.
            Assert.Throws<NotSupportedException>(() => server.FindLocation(1, allowCache: false));
        }
    }
}
