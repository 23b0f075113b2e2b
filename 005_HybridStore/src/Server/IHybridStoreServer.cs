using HybridStore.API;
using CoreWCF;
using Pam.DB;
using HybridStore.Server.DB;
using System.Data.Common;

namespace HybridStore.Server;
/// <summary>
/// Interface of HybridStore server
/// </summary>
internal interface IHybridStoreServer : IHybridStore
{
    /// <summary>
    /// Initializes parameters for server
    /// </summary>
    /// <param name="name">Server name</param>
    /// <param name="tempDirectory">Temp directory</param>
    /// <param name="dbType">Database type (Oracle/MSSQL)</param>
    /// <param name="owner">Database schema (Oracle only)</param>
    /// <param name="connectionString">Connection string to database</param>
    /// <param name="allowJobs">Allow run local jobs (like classification job)</param>
    /// <param name="readOnly">Run server in read only mode</param>
    /// <param name="disableSingleInstance">Disable single server instance</param>
    void Init(string name, string tempDirectory, DatabaseType dbType, string owner, string connectionString, bool allowJobs, bool readOnly, bool disableSingleInstance);

    /// <summary>
    /// Get HS file total count
    /// </summary>
    long GetFileCount();
}
