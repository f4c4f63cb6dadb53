// Stand-in for the Crystal Reports runtime, which runs on Windows alone. It holds only the members
// that CrystalReportAnalysis calls, and reads a report in plain text: one "Table.Field" a line for
// each database field the report reads; a line "[Name]" starts a subreport.
using System;
using System.Collections.Generic;
using System.IO;

namespace CrystalDecisions.CrystalReports.Engine
{
    /// <summary>A report, or one of its subreports.</summary>
    public class ReportDocument
    {
        public Database Database { get; } = new Database();
        public List<ReportDocument> Subreports { get; } = new List<ReportDocument>();

        public void Load(string fileName)
        {
            ReportDocument current = this;
            foreach (string line in File.ReadAllLines(fileName))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = new ReportDocument();
                    Subreports.Add(current);
                    continue;
                }
                string[] parts = line.Split('.');
                if (parts.Length != 2 || parts[0].Length == 0 || parts[1].Length == 0)
                {
                    throw new FormatException(string.Format("Not a Table.Field line: {0}", line));
                }
                Table table = current.Database.Tables.Find(t => t.Name == parts[0]);
                if (table == null)
                {
                    table = new Table { Name = parts[0] };
                    current.Database.Tables.Add(table);
                }
                table.Fields.Add(new Field { Name = parts[1] });
            }
        }

        // Nothing is held open once the text is read.
        public void Close() { }
    }

    /// <summary>The tables a report reads.</summary>
    public class Database
    {
        public List<Table> Tables { get; } = new List<Table>();
    }

    /// <summary>A database table and the fields the report reads from it.</summary>
    public class Table
    {
        public string Name { get; set; }
        public List<Field> Fields { get; } = new List<Field>();
    }

    /// <summary>A database field.</summary>
    public class Field
    {
        public string Name { get; set; }
    }
}
