// Stand-in for the outside library's database access (Pam.DB.DBAccess): connections, commands with
// parameters bound by position, and value conversions. It hands on to the served ADO.NET clients,
// Microsoft.Data.SqlClient for SQL Server and Oracle.ManagedDataAccess for Oracle.
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;

namespace Pam.DB
{
    public static partial class DBAccess
    {
        /// <summary>Opens a connection to a SQL Server or Oracle database.</summary>
        public static PamDBConnection ConnectPamDB(string connectionString, DatabaseType dbType)
        {
            DbConnection connection = dbType.IsMSSQL() ? new SqlConnection(connectionString)
                : dbType.IsOracle() ? new OracleConnection(connectionString)
                : throw new NotSupportedException($"The database type '{dbType}' is not supported.");
            try
            {
                connection.Open();
            }
            catch (DbException ex)
            {
                connection.Dispose();
                throw new PamDBException(dbType, ex);
            }
            return new PamDBConnection(connection, dbType);
        }

        /// <summary>Opens a connection that logs a setup run of the given scheme.</summary>
        public static DBConnectionLogger ConnectDBLogger(SetupType setupType, string connectionString, DatabaseType dbType, string scheme)
        {
            return new DBConnectionLogger(ConnectPamDB(connectionString, dbType), setupType, scheme);
        }

        /// <summary>True for the SQL Server error number mssqlCode, or an Oracle error number
        /// from oraFrom to oraTo.</summary>
        public static bool IsSpecificError(PamDBException ex, DatabaseType dbType, int mssqlCode, int oraFrom, int oraTo)
        {
            if (dbType.IsOracle()) return ex.ErrorNumber >= oraFrom && ex.ErrorNumber <= oraTo;
            return dbType.IsMSSQL() && ex.ErrorNumber == mssqlCode;
        }

        /// <summary>The column's value converted to T; NULL gives defaultValue.</summary>
        public static T ConvertValue<T>(this IDataRecord record, int index, T defaultValue)
        {
            return record.IsDBNull(index) ? defaultValue : record.GetValue(index).ConvertValue(defaultValue);
        }

        public static T ConvertValue<T>(this IDataRecord record, int index) => record.ConvertValue(index, default(T));

        /// <summary>The column's value as it is (a cast, no conversion); NULL gives defaultValue.</summary>
        public static T GetValue<T>(this IDataRecord record, int index, T defaultValue)
        {
            return record.IsDBNull(index) ? defaultValue : (T)record.GetValue(index);
        }

        public static T GetValue<T>(this IDataRecord record, int index) => record.GetValue(index, default(T));

        /// <summary>The value converted to T (numbers, booleans, text); null and DBNull give
        /// defaultValue.</summary>
        public static T ConvertValue<T>(this object value, T defaultValue)
        {
            if (value == null || value is DBNull) return defaultValue;
            if (value is T typed) return typed;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Oracle's own value types (numbers, text, dates, binaries) as .NET values.</summary>
        private static object ToNetValue(object value)
        {
            switch (value)
            {
                case INullable n when n.IsNull: return DBNull.Value;
                case OracleDecimal d: return OracleDecimal.SetPrecision(d, 28).Value;
                case OracleString s: return s.Value;
                case OracleDate d: return d.Value;
                case OracleTimeStamp t: return t.Value;
                case OracleBinary b: return b.Value;
                default: return value;
            }
        }

        public class PamDBException : Exception
        {
            public PamDBException(DatabaseType dbType, DbException inner)
                : base(inner.Message, inner)
            {
                TypeOfDb = dbType;
                ErrorNumber = inner is SqlException sql ? sql.Number : inner is OracleException ora ? ora.Number : inner.ErrorCode;
            }

            public DatabaseType TypeOfDb { get; }

            /// <summary>The engine's error number: SQL Server's error number, or n of ORA-n.</summary>
            public int ErrorNumber { get; }

            /// <summary>A table, view or procedure that does not exist.</summary>
            public bool IsObjectNotFoundException()
            {
                return IsSpecificError(this, TypeOfDb, 208, 942, 942) || IsSpecificError(this, TypeOfDb, 2812, 4043, 4043);
            }

            /// <summary>A unique key, foreign key or check constraint that the statement broke.</summary>
            public bool IsIntegrityViolationException()
            {
                return IsSpecificError(this, TypeOfDb, 547, 1, 1) || IsSpecificError(this, TypeOfDb, 2627, 2290, 2292) || IsSpecificError(this, TypeOfDb, 2601, 2290, 2292);
            }
        }
    }
}
