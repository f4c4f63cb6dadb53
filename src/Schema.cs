using System.Collections.Generic;
using System.Data;

namespace Brironix.ERPAnalyser.Schema
{
    /// <summary>The kinds of table in the report structure.</summary>
    public enum CustomTableType
    {
        Custom
    }

    /// <summary>A table of the report structure.</summary>
    public class CustomTable
    {
        public string SchemaName { get; set; }
        public CustomTableType TableType { get; set; }
        public string Name { get; set; }
        public bool Compatible { get; set; }
        public List<CustomColumn> Columns { get; } = new List<CustomColumn>();

        public int ColumnCount
        {
            get { return Columns.Count; }
        }
    }

    /// <summary>A column of a custom table.</summary>
    public class CustomColumn
    {
        public string ColumnName { get; set; }
        public SqlDbType ColumnType { get; set; }
        public string Description { get; set; }

        // The UD column's prefix gives its type.
        public static SqlDbType GetColumnTypeFromName(string name)
        {
            name = name.ToLowerInvariant();
            if (name.StartsWith("number")) return SqlDbType.Decimal;
            if (name.StartsWith("date")) return SqlDbType.Date;
            return name.StartsWith("checkbox") ? SqlDbType.Bit : SqlDbType.NVarChar;
        }
    }
}
