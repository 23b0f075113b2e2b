/*
 * Checks helpers that need no files or database: password encryption, retention date rules, the
 * ChaosStream content generator and the ordering of job schedules. Each test builds its inputs
 * itself and asserts on the results only.
 */
using System;
using HybridStore.API.Config;
using Xunit;

namespace HybridStore.API.Tests
{
    public class CoreTests
    {
        [Fact]
        public void PasswordEncryptionRoundTrips()
        {
            // A string with non-ASCII letters makes the round trip cover more than ASCII; null and
            // empty input give empty text rather than throwing.
            var crypted = CryptographyCrypter.encrypt("pässwörd");
            Assert.NotEqual("pässwörd", crypted);
            Assert.Equal("pässwörd", CryptographyCrypter.decrypt(crypted));
            Assert.Equal(string.Empty, CryptographyCrypter.encrypt(null));
            Assert.Equal(string.Empty, CryptographyCrypter.decrypt(""));
        }

        [Fact]
        public void RetentionDatesAreCreatedProtectedAndCorrected()
        {
            // Create counts days from today's UTC midnight, and -1 gives ForeverUtc, which is
            // protected, converts to -1 seconds and displays as "<forever>", while a past date
            // converts to 0 seconds.
            Assert.Equal(DateTime.UtcNow.Date.AddDays(3), RetentionTime.Create(3));
            Assert.Equal(RetentionTime.ForeverUtc, RetentionTime.Create(-1));
            Assert.True(RetentionTime.IsProtected(RetentionTime.ForeverUtc));
            Assert.False(RetentionTime.IsProtected(DateTime.UtcNow.AddDays(-1)));
            Assert.Equal(-1, RetentionTime.ToSeconds(RetentionTime.ForeverUtc));
            Assert.Equal(0, RetentionTime.ToSeconds(DateTime.UtcNow.AddDays(-1)));
            Assert.Equal("<forever>", RetentionTime.ToDisplayString(RetentionTime.ForeverUtc));

            var now = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var date = now.AddDays(1);
            // Trace: a date one day after now is moved to now plus 30 days and the call returns
            // true; DateTime.MaxValue is replaced by ForeverUtc.
            Assert.True(RetentionTime.CorrectDate(ref date, now, 30));
            Assert.Equal(now.AddDays(30), date);
            var late = DateTime.MaxValue;
            Assert.True(RetentionTime.CorrectDate(ref late, now, 30));
            Assert.Equal(RetentionTime.ForeverUtc, late);
        }

        [Fact]
        public void ChaosStreamGivesContentOfTheSizeAndTracksItsHash()
        {
            // In ASCII mode all 400 bytes are line breaks or characters from space up to but not
            // including 0x7E, with a carriage return expected at index 180.
            using var ascii = new ChaosStream(400, true);
            var bytes = ascii.ToArray();
            Assert.Equal(400, bytes.Length);
            Assert.Equal((byte)'\r', bytes[180]);
            Assert.All(bytes, b => Assert.True(b == '\r' || b == '\n' || (b >= 0x20 && b < 0x7E)));

            // Two streams built with the same arguments must give the same hash, so their content
            // is repeatable.
            Assert.Equal(new ChaosStream(64, 7, false).Md5HashString, new ChaosStream(64, 7, false).Md5HashString);

            // A pattern shorter than the length repeats: 10 bytes of a 4-byte pattern end with 1,
            // 2. WriteAsciiAtEnd then overwrites the last byte with 'x', keeping the length at 10
            // and changing the hash, and a read of 5 bytes from position 8 yields only the 2 that
            // remain.
            using var repeated = new ChaosStream(10, new byte[] { 1, 2, 3, 4 });
            Assert.Equal(new byte[] { 1, 2, 3, 4, 1, 2, 3, 4, 1, 2 }, repeated.ToArray());
            var before = repeated.Md5HashString;
            repeated.WriteAsciiAtEnd("x");
            Assert.NotEqual(before, repeated.Md5HashString);
            Assert.Equal(10, repeated.Length);
            repeated.Position = 8;
            Assert.Equal(new byte[] { 1, (byte)'x' }, repeated.ReadBytes(5));
        }

        [Fact]
        public void SchedulesDifferingOnlyInTheirWorkIntervalDoNotCompareEqual()
        {
            // The schedules differ only in WorkInterval, so CompareTo must look at it: 5 minutes
            // orders before 10.
            var every5 = new HybridStoreJobSchedule { Days = JobDays.AllDays, StopTime = HybridStoreJobSchedule.DefaultStop, WorkInterval = TimeSpan.FromMinutes(5) };
            var every10 = new HybridStoreJobSchedule { Days = JobDays.AllDays, StopTime = HybridStoreJobSchedule.DefaultStop, WorkInterval = TimeSpan.FromMinutes(10) };

            Assert.True(every5.CompareTo(every10) < 0);
        }
    }
}
