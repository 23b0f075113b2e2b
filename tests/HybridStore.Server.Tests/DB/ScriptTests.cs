/*
 * Checks the SQL that HsDatabase builds for SQL Server and Oracle without opening a connection.
 * The SQL Server scripts are parsed with the ScriptDom T-SQL parser, and the procedures they
 * create must match the names the code calls. For both engines, every script must come split into
 * single statements with every placeholder replaced and the owner in the object names. Further
 * tests pin the seeded zero-byte location, the splitting rules of ScriptExecution and the version
 * comparison of DatabaseVersion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HybridStore.Server.DB;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Pam.DB;
using Xunit;

namespace HybridStore.Server.Tests.DB
{
    public class ScriptTests
    {
        /// <summary>
        /// Every script type, so an added enum member is checked without changing the tests.
        /// </summary>
        private static readonly HsDatabase.ScriptTypes[] AllTypes = (HsDatabase.ScriptTypes[])Enum.GetValues(typeof(HsDatabase.ScriptTypes));

        // The names the stored-procedure classes call, as HsDatabase builds them (no connection is made).
        private static string[] ProcedureNames(HsDatabase db) => new[]
        {
            db.GetFile, db.GetFileBySharedIdDetailed, db.FindExistingFiles, db.WriteNewFile, db.WriteFileLocation, db.DeleteFileLocation,
            db.ListFileLocation, db.WriteDuplicate, db.ChangeFileRef, db.IncreaseRetentionDate, db.DeleteFileAll, db.DuplicateFile, db.WriteFileWork
        };

        [Fact]
        public void SqlServerScriptsParseAndCreateEveryCalledProcedure()
        {
            var db = new HsDatabase("tenant1", DatabaseType.SQLSERVER, "", true);
            var created = new List<string>();
            foreach (var type in AllTypes)
            {
                foreach (var statement in db.GetScripts(type))
                {
                    // Each statement is parsed on its own with quoted identifiers on, and parse
                    // errors go into the assertion message with their lines.
                    var fragment = new TSql160Parser(true).Parse(new StringReader(statement), out IList<ParseError> errors);
                    Assert.True(errors.Count == 0, $"{type}: {string.Join("; ", errors.Select(e => $"line {e.Line}: {e.Message}"))}");
                    // Procedure names are joined with dots, the form HsDatabase uses, such as
                    // hs.HS_GetFile when no scheme is given.
                    created.AddRange(((TSqlScript)fragment).Batches.SelectMany(b => b.Statements).OfType<CreateProcedureStatement>()
                        .Select(p => string.Join(".", p.ProcedureReference.Name.Identifiers.Select(i => i.Value))));
                }
            }
            // The sorted lists are compared whole, so a missing, extra or twice-created procedure
            // fails.
            Assert.Equal(ProcedureNames(db).OrderBy(n => n), created.OrderBy(n => n));
        }

        [Fact]
        public void ScriptsComeSplitWithThePlaceholdersReplacedForBothEngines()
        {
            var mssql = new HsDatabase("tenant1", DatabaseType.SQLSERVER, "", true);
            var oracle = new HsDatabase("tenant1", DatabaseType.Oracle, "", true);
            foreach (var db in new[] { mssql, oracle })
            {
                foreach (var type in AllTypes)
                {
                    var statements = db.GetScripts(type);
                    Assert.NotEmpty(statements);
                    // Any % left means a placeholder was not replaced; SQL%ROWCOUNT is Oracle
                    // syntax and is removed before the check.
                    Assert.All(statements, s => Assert.DoesNotContain("%", s.Replace("SQL%ROWCOUNT", "")));
                    // Appending CRLF also catches a GO on the last line, not only one inside the
                    // text.
                    Assert.All(statements, s => Assert.DoesNotContain("GO\r\n", s + "\r\n"));
                    // The slash that ends a block in Oracle scripts must be gone from every
                    // statement.
                    Assert.All(statements, s => Assert.False(s.TrimEnd().EndsWith("/"), s));
                    // At least one statement of each type names an object under the owner.
                    Assert.Contains(statements, s => s.Contains("tenant1."));
                }
            }

            // A missing scheme is "hs", in the object names as well.
            Assert.Equal("hs.HS_GetFile", new HsDatabase(null, DatabaseType.SQLSERVER, "", true).GetFile);

            // One statement per procedure on SQL Server; the package and its body on Oracle.
            Assert.Equal(13, mssql.GetScripts(HsDatabase.ScriptTypes.Proc_Create).Length);
            // On Oracle the procedures live in package HSPACK: the spec comes first, then the
            // body.
            var package = oracle.GetScripts(HsDatabase.ScriptTypes.Proc_Create);
            Assert.Equal(2, package.Length);
            Assert.StartsWith("CREATE OR REPLACE PACKAGE tenant1.HSPACK", package[0]);
            Assert.StartsWith("CREATE OR REPLACE PACKAGE BODY tenant1.HSPACK", package[1]);
            // Each called name, with the "tenant1.HSPACK." prefix removed, must be declared in the
            // spec and followed by "(".
            foreach (var name in ProcedureNames(oracle).Select(n => n.Substring("tenant1.HSPACK.".Length)))
                Assert.Contains($"PROCEDURE {name}(", package[0]);
            // Every table the code reads is created.
            var tables = string.Join("\n", mssql.GetScripts(HsDatabase.ScriptTypes.Tab_Create));
            foreach (var table in new[] { "HS_VERSION", "HS_FILE_WORK", "HS_FILE", "HS_FILE_SHARED", "HS_FILE_LOCATION", "HS_LOCATION", "HS_SCHEME", "HS_SCHEME_LOCATION", "HS_JOB", "HS_JOB_SCHEDULE", "HS_JOB_STEPS" })
                Assert.Contains($"CREATE TABLE tenant1.{table} (", tables);
        }

        [Fact]
        public void TableScriptsSeedLocationZeroAsTheZeroByteLocationThatGetFileReads()
        {
            foreach (var db in new[] { new HsDatabase("tenant1", DatabaseType.SQLSERVER, "", true), new HsDatabase("tenant1", DatabaseType.Oracle, "", true) })
            {
                // Single throws unless exactly one statement inserts into HS_LOCATION.
                var seed = db.GetScripts(HsDatabase.ScriptTypes.Tab_Create).Single(s => s.Contains("INSERT INTO tenant1.HS_LOCATION"));
                Assert.Contains("WHERE LocationId = 0)", seed);
                // N? accepts the SQL Server Unicode literal prefix as well as Oracle's plain
                // quotes.
                Assert.Matches(@"0, N?'ZeroByteLocation', 'ZeroByteLocation'", seed);
                // The procedures find that row by its type in lower case, so the seeded value and
                // the lookup must agree.
                Assert.Contains("LOWER(z.LocationType) = 'zerobytelocation'", string.Join("\n", db.GetScripts(HsDatabase.ScriptTypes.Proc_Create)));
            }
        }

        [Fact]
        public void ScriptExecutionSplitsOnTheEngineSeparatorWithCrlfOnly()
        {
            var mssql = new ScriptExecution(DatabaseType.SQLSERVER, "own");
            // The name is given without percent signs; SQL Server uses the third argument, and the
            // owner replaces %OWNER%.
            mssql.AddReplace("TABLESPACE_TABLE", "TABLESPACE T", "ON [T]");
            Assert.Equal(new[] { "CREATE TABLE own.A (X int) ON [T]", "SELECT 1" },
                mssql.CreateScripts("CREATE TABLE %OWNER%.A (X int) %TABLESPACE_TABLE%\r\nGO\r\n  \r\nGO\r\nSELECT 1"));
            // Bare LF line ends are not split.
            Assert.Single(mssql.CreateScripts("SELECT 1\nGO\nSELECT 2"));

            var oracle = new ScriptExecution(DatabaseType.Oracle, "own");
            // A name with percent signs works too; Oracle uses the second argument, splits only on
            // --SEPARATOR-- and leaves GO in the text.
            oracle.AddReplace("%TABLESPACE_TABLE%", "TABLESPACE T", "ON [T]");
            Assert.Equal(new[] { "CREATE TABLE own.A (X NUMBER) TABLESPACE T", "SELECT 1 FROM DUAL\r\nGO" },
                oracle.CreateScripts("CREATE TABLE %OWNER%.A (X NUMBER) %TABLESPACE_TABLE%\r\n--SEPARATOR--\r\nSELECT 1 FROM DUAL\r\nGO"));

            // Empty or null text throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => oracle.CreateScripts(""));
            Assert.Throws<ArgumentNullException>(() => oracle.CreateScripts(null));
        }

        [Fact]
        public void DatabaseVersionRules()
        {
            // A default instance has found no version, counts as older and is not correct.
            var none = new HsDatabase.DatabaseVersion();
            Assert.False(none.AnyVersionFound);
            Assert.True(none.IsOlderVersion());
            Assert.False(none.IsCorrectVersion);

            var current = new HsDatabase.DatabaseVersion { Major = HsDatabase.VersionMajor, Minor = HsDatabase.VersionMinor };
            Assert.True(current.IsCorrectVersion);
            Assert.False(current.IsOlderVersion());
            // VersionText joins major and minor; the current constants give "1.2".
            Assert.Equal("1.2", current.VersionText);

            // Major is compared first, then minor: 0.9 and 1.1 are older than 1.2, while 1.3 and
            // 2.0 are not.
            Assert.True(new HsDatabase.DatabaseVersion { Major = 1, Minor = 1 }.IsOlderVersion());
            Assert.True(new HsDatabase.DatabaseVersion { Major = 0, Minor = 9 }.IsOlderVersion());
            Assert.False(new HsDatabase.DatabaseVersion { Major = 1, Minor = 3 }.IsOlderVersion());
            Assert.False(new HsDatabase.DatabaseVersion { Major = 2, Minor = 0 }.IsOlderVersion());
            // With an explicit target, 1.9 is older than 2.0.
            Assert.True(new HsDatabase.DatabaseVersion { Major = 1, Minor = 9 }.IsOlderVersion(2, 0));
        }
    }
}
