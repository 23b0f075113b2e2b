// Stand-in for the outside library's table descriptions (Pam.DB): column infos, table infos and
// the setup and script kinds that the setup logger records.
using System.Data;

namespace Pam.DB
{
    public enum LenType
    {
        NONE,
        FIX,
        CHAR
    }

    /// <summary>One column: its name, type and length. The SQL type template, scale and
    /// nullability describe the column for a table script; nothing here reads them.</summary>
    public class ColumnInfo
    {
        public ColumnInfo(string name, DbType dbType, string sqlTypeTemplate, LenType lenType, int length)
            : this(name, dbType, sqlTypeTemplate, lenType, length, 0, false)
        {
        }

        public ColumnInfo(string name, DbType dbType, string sqlTypeTemplate, LenType lenType, int length, int scale)
            : this(name, dbType, sqlTypeTemplate, lenType, length, scale, false)
        {
        }

        public ColumnInfo(string name, DbType dbType, string sqlTypeTemplate, LenType lenType, int length, int scale, bool nullable)
        {
            Name = name;
            DbType = dbType;
            LenType = lenType;
            Length = length;
        }

        public string Name { get; }
        public DbType DbType { get; }
        public LenType LenType { get; }
        public int Length { get; }

        /// <summary>The parameter size for this column: its length for text and binary columns.</summary>
        internal int ParameterSize => LenType == LenType.CHAR && Length < int.MaxValue ? Length : 0;
    }

    /// <summary>A table of the database, named with its owner ("scheme.TABLE"); derived classes
    /// hold its ColumnInfo fields.</summary>
    public abstract class PamDBTableInfo
    {
        protected PamDBTableInfo()
        {
        }

        /// <summary>The table on an open connection; the table need not exist yet, since the
        /// description comes from the ColumnInfo fields and not from the database.</summary>
        protected PamDBTableInfo(string fullName, PamDBConnection dbConn)
        {
            TableName = fullName;
        }

        public string TableName { get; set; }
    }

    /// <summary>Base of a class that holds one row of a table.</summary>
    public class PamDBTableRow
    {
    }

    public enum SetupType
    {
        HsDatabase
    }

    public enum ScriptType
    {
        UpdateDatabase
    }
}
