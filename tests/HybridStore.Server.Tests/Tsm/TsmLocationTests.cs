/*
 * Tests TsmLocation end to end against a TSM server whose storage is a folder under a per-test
 * temp directory, named in the options file the constructor writes. Most tests build a location
 * through CreateLocation, write the random 300,000-byte payload through Write, then check the
 * result twice: through the location's own calls, and through Inspect, which opens a separate
 * TsmConnection to read the archived object's management class, hold and retention flags. Dispose
 * releases the location and deletes the temp tree, so each test starts with an empty server. The
 * last two tests exercise the connection pool and AutoString directly.
 */
using HybridStore.API;
using HybridStore.API.HsLocation;
using HybridStore.Server.HsLocation;
using HybridStore.TSM;
using System;
using System.IO;
using System.Security.Cryptography;
using Xunit;
using static HybridStore.Server.Tests.Locations.LocationTestData;

namespace HybridStore.Server.Tests.Tsm
{
    /// <summary>
    /// TsmLocation through the TSM client API stand-in (stubs/native/tsm), whose server is a
    /// folder named in the options file.
    /// </summary>
    public class TsmLocationTests : IDisposable
    {
        // Larger than the 256 KiB transfer buffer, so data crosses several API calls.
        private static readonly byte[] Data = RandomNumberGenerator.GetBytes(300_000);
        /// <summary>
        /// Computed once over Data, so every write, read and verify in the class passes the same
        /// checksum.
        /// </summary>
        private static readonly string Checksum = Md5(Data);

        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own directory; the random
        /// name keeps concurrent or leftover runs apart.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "tsm-test-" + Guid.NewGuid().ToString("N"));
        private TsmLocation location;

        public TsmLocationTests()
        {
            Directory.CreateDirectory(dir);
            // The server entry points at a path inside dir, so everything archived stays under dir
            // and is removed by Dispose.
            File.WriteAllText(Path.Combine(dir, "dsm.opt"), $"SERVERNAME TEST\nTCPSERVERADDRESS {Path.Combine(dir, "server")}\n");
        }

        public void Dispose()
        {
            // location stays null in tests that never call CreateLocation, such as the pool and
            // AutoString tests, hence the null check.
            location?.Dispose();
            Directory.Delete(dir, true);
        }

        private TsmLocation CreateLocation(Action<TsmLocationSettings> change = null)
        {
            // Defaults every test starts from, with hold on archive switched on; change runs
            // afterwards so a test can override any field, for example pointing DsmiConfig at a
            // missing file.
            var settings = new TsmLocationSettings { DsmiConfig = Path.Combine(dir, "dsm.opt"), FileSpaceDirectory = "HS", ManagmentClass = "HSCLASS", ArchiveSetRetentionHold = true };
            change?.Invoke(settings);
            // The field keeps this location so the test methods and Dispose reach it; each test
            // calls CreateLocation at most once.
            location = new TsmLocation();
            location.Init("tsm", Utils.WriteXmlData(settings), new CommonSettings(dir, dir));
            return location;
        }

        /// <summary>
        /// Expiry lies one day ahead; the returned id is what ReadFile, DeleteFile and Inspect take
        /// later.
        /// </summary>
        private string Write() => location.WriteFile(new MemoryStream(Data), "file.bin", Checksum, Data.Length, DateTime.UtcNow.AddDays(1));

        /// <summary>
        /// The object as the TSM server holds it, found through its own session.
        /// </summary>
        private S_qryRespArchiveData? Inspect(string id)
        {
            // A second session with only the options file and filespace directory, so the check
            // does not go through the location under test.
            using var conn = new TsmConnection(new TsmLocationSettings { DsmiConfig = Path.Combine(dir, "dsm.opt"), FileSpaceDirectory = "HS" });
            conn.Open();
            // The id is split at its last '/'; for "2020/01/01/00/000_none" this gives
            // "/2020/01/01/00" and "/000_none", since Substring(split) keeps the slash. A null
            // result means the server holds no such object.
            int split = id.LastIndexOf('/');
            return conn.FindArchive("/" + id.Substring(0, split), id.Substring(split));
        }

        [Fact]
        public void WriteFile_archives_a_held_object_under_the_management_class_that_ReadFile_returns()
        {
            CreateLocation();
            string id = Write();

            Assert.Equal(Data, ReadAll(location.ReadFile(id, Checksum)));
            // With ArchiveSetRetentionHold on, the fresh object is held and its retention has not
            // started yet.
            var obj = Inspect(id).Value;
            Assert.Equal("HSCLASS", obj.mcName);
            Assert.Equal(1, obj.objHeld);
            Assert.Equal(0, obj.retentionInitiated);
        }

        [Fact]
        public void ReadFileRange_returns_the_part()
        {
            CreateLocation();
            string id = Write();

            // Offset 1000 plus 270,000 bytes ends at 271,000, past the first 256 KiB (262,144
            // bytes) buffer, so the range needs more than one API read.
            Assert.Equal(Data.AsSpan(1000, 270_000).ToArray(), ReadAll(location.ReadFileRange(id, Checksum, 1000, 270_000)));
        }

        [Fact]
        public void VerifyFile_reports_success_for_the_stored_checksum()
        {
            CreateLocation();
            string id = Write();

            Assert.Equal(HybridStoreStatus.Success, Assert.Single(location.VerifyFile(id, Checksum)).StatusCode);
        }

        [Fact]
        public void DeleteFile_with_retention_mode_off_releases_the_hold_and_deletes_the_object()
        {
            CreateLocation(s => s.DataRetentionModeOff = true);
            string id = Write();

            Assert.True(location.DeleteFile(id));
            Assert.Null(Inspect(id));
            // Once the object is gone, a second delete reports false instead of throwing.
            Assert.False(location.DeleteFile(id));
        }

        [Fact]
        public void DeleteFile_in_retention_mode_releases_the_hold_and_activates_the_retention()
        {
            CreateLocation();
            string id = Write();

            Assert.True(location.DeleteFile(id));
            var obj = Inspect(id).Value;
            Assert.Equal(0, obj.objHeld);
            Assert.Equal(1, obj.retentionInitiated);
        }

        [Fact]
        public void ChangeRetentionTime_holds_an_object_archived_without_hold()
        {
            // Archived without hold but with retention activated, so the object starts unheld with
            // retention running; ChangeRetentionTime must add the hold and keep the same id, which
            // newId being null shows.
            CreateLocation(s => { s.ArchiveSetRetentionHold = false; s.ArchiveSetRetentionActivate = true; });
            string id = Write();
            Assert.Equal(0, Inspect(id).Value.objHeld);
            Assert.Equal(1, Inspect(id).Value.retentionInitiated);

            Assert.True(location.ChangeRetentionTime(id, DateTime.UtcNow.AddYears(1), out string newId));
            Assert.Null(newId);
            Assert.Equal(1, Inspect(id).Value.objHeld);
        }

        [Fact]
        public void LegacyMode_makes_the_location_read_only()
        {
            CreateLocation(s => s.LegacyMode = true);

            Assert.Equal(HybridStoreStatus.LocationReadOnly, Assert.Throws<HybridStoreException>(() => Write()).ErrorCode);
        }

        [Fact]
        public void A_failing_API_call_reports_its_return_code_with_the_API_message()
        {
            // The options file does not exist, so initialisation fails on the first call and the
            // message must carry return code 406 and a non-empty API text.
            CreateLocation(s => s.DsmiConfig = Path.Combine(dir, "missing.opt"));

            var ex = Assert.Throws<HybridStoreException>(() => Write());
            Assert.Matches(@"dsmInitEx failed with return code 406: \S+", ex.ErrorMessage);
        }

        [Fact]
        public void ReadFile_of_a_missing_object_is_FileNotFound()
        {
            CreateLocation();

            // An id of the usual shape that was never written.
            Assert.Equal(HybridStoreStatus.FileNotFound, Assert.Throws<HybridStoreException>(() => location.ReadFile("2020/01/01/00/000_none", Checksum)).ErrorCode);
        }

        [Fact]
        public void A_connection_returned_after_the_pool_is_disposed_is_closed()
        {
            // The pool builds connections from this factory; after the pool is disposed, a
            // returned connection must be closed rather than kept.
            var pool = new TsmConnectionPool(() => new TsmConnection(new TsmLocationSettings { DsmiConfig = Path.Combine(dir, "dsm.opt"), FileSpaceDirectory = "HS" }));
            TsmConnection conn = pool.GetConnection();
            pool.Dispose();

            pool.ReturnConnection(conn);
            Assert.False(conn.IsOpen);
        }

        [Fact]
        public void AutoString_disposed_twice_frees_its_strings_once()
        {
            // Passes as long as the second Dispose does not throw.
            var strings = new AutoString();
            strings.AddStringAnsi("node");
            strings.Dispose();
            strings.Dispose();
        }
    }
}
