// Stand-in for the outside library's database-engine enum (Pam.DB.DatabaseType).
// The names are persisted (config files, JSON settings) and parsed from the CONFIG command line.
namespace Pam.DB
{
    public enum DatabaseType
    {
        Unknown,
        SQLSERVER,
        Oracle
    }
}
