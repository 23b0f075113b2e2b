// Stand-in for the outside library's database connection (Pam.DB.PamDBConnection).
using System;
using System.Data;
using System.Data.Common;

namespace Pam.DB
{
    public class PamDBConnection : IDisposable
    {
        private readonly DbConnection connection;

        internal PamDBConnection(DbConnection connection, DatabaseType dbType)
        {
            this.connection = connection;
            TypeOfDb = dbType;
        }

        public DatabaseType TypeOfDb { get; }

        public IDbTransaction BeginTransaction() => connection.BeginTransaction();

        public DBAccess.PamDBCommand CreateCommand(IDbTransaction transaction) => CreateCommand(transaction, null);

        public DBAccess.PamDBCommand CreateCommand(IDbTransaction transaction, string text) => new DBAccess.PamDBCommand(connection, transaction, TypeOfDb, text);

        public void Dispose() => connection.Dispose();
    }
}
