// Stand-in for the outside library's setup logger (Pam.DB.DBConnectionLogger): a connection for
// a setup run (such as a database update) whose statements, scripts and outcome are logged
// through Serilog.
using System;
using System.Collections.Generic;
using System.Data;
using Serilog;

namespace Pam.DB
{
    public class DBConnectionLogger : IDisposable
    {
        private readonly PamDBConnection connection;
        private readonly ILogger log;

        internal DBConnectionLogger(PamDBConnection connection, SetupType setupType, string scheme)
        {
            this.connection = connection;
            log = Log.ForContext<DBConnectionLogger>().ForContext("Setup", setupType).ForContext("Scheme", scheme);
        }

        public DBConnectionLogger Factory => this;

        public IDbTransaction BeginTransaction() => connection.BeginTransaction();

        public ScriptLogger BeginScript(ScriptType scriptType) => new ScriptLogger(log.ForContext("Script", scriptType));

        public CommandLogger CreateCommandLogger(IDbTransaction transaction) => new CommandLogger(connection.CreateCommand(transaction), log);

        public UpdateLogger CreateUpdateLogger(IDbTransaction transaction, string table) => new UpdateLogger(connection.CreateCommand(transaction), log, table);

        public InsertLogger CreateInsertLogger(IDbTransaction transaction, string table) => new InsertLogger(connection.CreateCommand(transaction), log, table);

        public void CommitSetupVersion() => log.Information("Setup version committed.");

        public void SetSetupVersionAsFailed(string error) => log.Error("Setup version failed: {Error}", error);

        public void Dispose() => connection.Dispose();

        public class ScriptLogger : IDisposable
        {
            private readonly ILogger log;

            internal ScriptLogger(ILogger log)
            {
                this.log = log;
            }

            public void CommitScript(string info) => log.Information("Script committed. {Info}", info);

            public void SetAsFailed(string error) => log.Error("Script failed: {Error}", error);

            public void Dispose()
            {
            }
        }

        public class CommandLogger : IDisposable
        {
            protected readonly DBAccess.PamDBCommand command;
            protected readonly ILogger log;

            internal CommandLogger(DBAccess.PamDBCommand command, ILogger log)
            {
                this.command = command;
                this.log = log;
            }

            public int CommandTimeout
            {
                get => command.CommandTimeout;
                set => command.CommandTimeout = value;
            }

            public string CommandText
            {
                get => command.CommandText;
                set => command.CommandText = value;
            }

            public int ExecuteNonQuery()
            {
                var rows = command.ExecuteNonQuery();
                log.Debug("Executed ({Rows} rows): {Statement}", rows, command.CommandText);
                return rows;
            }

            public void Dispose() => command.Dispose();
        }

        /// <summary>Builds an UPDATE of the table from AddSet and AddConditionEqual, values as parameters.</summary>
        public class UpdateLogger : CommandLogger
        {
            private readonly string table;
            private readonly List<string> sets = new List<string>();
            private readonly List<string> conditions = new List<string>();

            internal UpdateLogger(DBAccess.PamDBCommand command, ILogger log, string table) : base(command, log)
            {
                this.table = table;
            }

            public void AddSet(string column, DbType dbType, object value, int size = 0) => sets.Add(column + " = " + command.AddParameter(column, dbType, size, ParameterDirection.Input, value));

            public void AddConditionEqual(string column, DbType dbType, object value) => conditions.Add(column + " = " + command.AddParameter(column, dbType, 0, ParameterDirection.Input, value));

            public int Execute()
            {
                CommandText = $"UPDATE {table} SET {string.Join(", ", sets)}" + (conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : "");
                return ExecuteNonQuery();
            }
        }

        /// <summary>Builds an INSERT into the table from AddValue, values as parameters.</summary>
        public class InsertLogger : CommandLogger
        {
            private readonly string table;
            private readonly List<string> columns = new List<string>();
            private readonly List<string> values = new List<string>();

            internal InsertLogger(DBAccess.PamDBCommand command, ILogger log, string table) : base(command, log)
            {
                this.table = table;
            }

            public void AddValue(string column, DbType dbType, object value, int size = 0)
            {
                columns.Add(column);
                values.Add(command.AddParameter(column, dbType, size, ParameterDirection.Input, value));
            }

            public int Execute()
            {
                CommandText = $"INSERT INTO {table} ({string.Join(", ", columns)}) VALUES ({string.Join(", ", values)})";
                return ExecuteNonQuery();
            }
        }
    }
}
