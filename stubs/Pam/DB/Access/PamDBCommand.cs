// Stand-in for the outside library's database command (Pam.DB.DBAccess.PamDBCommand): text and
// stored-procedure commands whose parameters are added in order and set and read by position.
using System;
using System.Data;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;

namespace Pam.DB
{
    public static partial class DBAccess
    {
        public class PamDBCommand : IDisposable
        {
            private readonly DbCommand command;

            internal PamDBCommand(DbConnection connection, IDbTransaction transaction, DatabaseType dbType, string text)
            {
                command = connection.CreateCommand();
                command.Transaction = (DbTransaction)transaction;
                command.CommandText = text;
                TypeOfDb = dbType;
            }

            public DatabaseType TypeOfDb { get; }

            public bool IsOracle => TypeOfDb.IsOracle();

            public CommandType CommandType
            {
                get => command.CommandType;
                set => command.CommandType = value;
            }

            public string CommandText
            {
                get => command.CommandText;
                set => command.CommandText = value;
            }

            public int CommandTimeout
            {
                get => command.CommandTimeout;
                set => command.CommandTimeout = value;
            }

            public void FormatCommandText(string format, params object[] args) => CommandText = string.Format(format, args);

            /// <summary>Adds a parameter; in SQL text it is written as the returned placeholder
            /// (@name on SQL Server, :name on Oracle). A name already taken gets a number.</summary>
            internal string AddParameter(string name, DbType dbType, int size, ParameterDirection direction, object value)
            {
                if (command.Parameters.Contains(name) || command.Parameters.Contains("@" + name))
                    name += command.Parameters.Count;
                var parameter = command.CreateParameter();
                parameter.ParameterName = IsOracle ? name : "@" + name;
                // Oracle gets booleans as NUMBER(1), the type the tables and procedures use for them.
                if (IsOracle && dbType == DbType.Boolean)
                {
                    dbType = DbType.Int16;
                    if (value is bool flag) value = flag ? 1 : 0;
                }
                parameter.DbType = dbType;
                if (size > 0) parameter.Size = size;
                parameter.Direction = direction;
                parameter.Value = value ?? DBNull.Value;
                command.Parameters.Add(parameter);
                return (IsOracle ? ":" : "@") + name;
            }

            public void AddParameterInType(string name, DbType dbType, int size = 0) => AddParameter(name, dbType, size, ParameterDirection.Input, DBNull.Value);

            public void AddParameterOut(string name, DbType dbType, int size = 0) => AddParameter(name, dbType, size, ParameterDirection.Output, DBNull.Value);

            /// <summary>The result cursor of a procedure: an Oracle REF CURSOR output, which
            /// ExecuteReader reads; SQL Server procedures return their rows as a result set.</summary>
            public void AddParameterCursor(string name)
            {
                if (command is OracleCommand)
                    command.Parameters.Add(new OracleParameter(name, OracleDbType.RefCursor, ParameterDirection.Output));
            }

            public string AddParameterIn(string name, DbType dbType, object value) => AddParameter(name, dbType, 0, ParameterDirection.Input, value);

            public string AddParameterIn(string name, ColumnInfo column, object value) => AddParameter(name, column.DbType, column.ParameterSize, ParameterDirection.Input, value);

            public string AddParameterIn(string name, ColumnInfo column) => AddParameterIn(name, column, DBNull.Value);

            public string AddParameterIn(ColumnInfo column, object value) => AddParameterIn(column.Name, column, value);

            public string AddParameterIn(ColumnInfo column) => AddParameterIn(column.Name, column, DBNull.Value);

            public void SetParamValue(int index, object value)
            {
                var parameter = command.Parameters[index];
                if (IsOracle && value is bool flag) value = flag ? 1 : 0;
                parameter.Value = value ?? DBNull.Value;
            }

            /// <summary>The value of the parameter at index as a .NET value (DBNull for NULL). On
            /// SQL Server an output value is there only once the reader is closed.</summary>
            public object GetParameterValueEx(int index) => ToNetValue(command.Parameters[index].Value);

            public IDataReader ExecuteReader() => Run(() => command.ExecuteReader());

            public int ExecuteNonQuery() => Run(command.ExecuteNonQuery);

            private T Run<T>(Func<T> execute)
            {
                // Text commands bind by name, so one parameter may be written twice; procedures
                // bind by position, whatever the procedure calls its parameters.
                if (command is OracleCommand oracle)
                    oracle.BindByName = command.CommandType == CommandType.Text;
                try
                {
                    return execute();
                }
                catch (DbException ex)
                {
                    throw new PamDBException(TypeOfDb, ex);
                }
            }

            public void Dispose() => command.Dispose();
        }
    }
}
