/*
 * Base for the stored procedure wrappers. It holds the connection and procedure name, creates the
 * command lazily with parameters defined by the subclass, recognizes Oracle's no-data-found error
 * and disposes the command.
 */
using Pam.DB;
using System;
using System.Data;

namespace HybridStore.Server.DB
{
    public abstract class HS_StoredProcBase : IDisposable
    {
        private const int OracleNoDataFound = 1403;

        protected DBAccess.PamDBCommand? dbCmd;
        protected HsDbConnection dbConn;
        protected String procName;

        protected abstract void CreateParameter(DBAccess.PamDBCommand dbCmd);

        /// <summary>
        /// True only for an Oracle command raising error 1403, and false before EnsureInit has
        /// created the command.
        /// </summary>
        public bool IsNoDataFoundError(DBAccess.PamDBException ex)
        {
            return ((dbCmd?.IsOracle ?? false) && DBAccess.IsSpecificError(ex, dbCmd.TypeOfDb, -1, OracleNoDataFound, OracleNoDataFound));
        }

        public HS_StoredProcBase(HsDbConnection dbConn, String procName)
        {
            this.dbConn = dbConn;
            this.procName = procName;
        }

        [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(dbCmd))]
        public void EnsureInit()
        {
            if (dbCmd == null)
            {
                // The command binds to the connection's transaction as it stands at first use, and
                // later calls reuse the same command.
                dbCmd = dbConn.DbConnection.CreateCommand(dbConn.DbTransaction, procName);
                dbCmd.CommandType = System.Data.CommandType.StoredProcedure;
                CreateParameter(dbCmd);
            }
        }
        /// <summary>
        /// Disposes only the command, not the shared connection.
        /// </summary>
        public void Dispose()
        {
            if (dbCmd != null)
                dbCmd.Dispose();
        }
    }
}
