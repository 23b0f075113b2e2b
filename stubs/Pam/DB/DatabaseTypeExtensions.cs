// Stand-in for the outside library's engine tests on Pam.DB.DatabaseType.
namespace Pam.DB
{
    public static class DatabaseTypeExtensions
    {
        public static bool IsOracle(this DatabaseType type) => type == DatabaseType.Oracle;

        public static bool IsMSSQL(this DatabaseType type) => type == DatabaseType.SQLSERVER;
    }
}
