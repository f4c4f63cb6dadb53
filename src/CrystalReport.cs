/*
 * Collects the database tables and fields that a Crystal Report file reads into one map from table
 * name to field names, optionally merging in its subreports; a separate check tells whether the
 * Crystal Reports engine assembly can be loaded at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using CrystalDecisions.CrystalReports.Engine;

namespace Brironix.ERPAnalyser.Report
{
    /// <summary>Tells whether the Crystal Reports runtime is there.</summary>
    public static class CrystalReportChecker
    {
        public static bool IsInstalled
        {
            get
            {
                try
                {
                    // Any failure to load, whatever its exception type, counts as not installed,
                    // and the load is tried again on every read of the property.
                    Assembly.Load(new AssemblyName("CrystalDecisions.CrystalReports.Engine"));
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }

    /// <summary>The tables and fields a Crystal Report reads.</summary>
    public class CrystalReportAnalysis
    {
        /// <summary>
        /// Keys use the default case-sensitive comparer, and field names are appended in the order
        /// met with duplicates kept, so a field that both the report and a subreport read under the
        /// same table name appears twice.
        /// </summary>
        public Dictionary<string, List<string>> Tables { get; } = new Dictionary<string, List<string>>();

        public static CrystalReportAnalysis Analyse(string fileName, bool includeSubreports)
        {
            CrystalReportAnalysis analysis = new CrystalReportAnalysis();
            ReportDocument report = new ReportDocument();
            try
            {
                // If loading throws, the exception reaches the caller, but the finally block still
                // closes the document first.
                report.Load(fileName);
                analysis.AddTables(report);
                if (includeSubreports)
                {
                    foreach (var subreport in report.Subreports)
                    {
                        analysis.AddTables(subreport);
                    }
                }
            }
            finally
            {
                report.Close();
            }
            return analysis;
        }

        private void AddTables(ReportDocument report)
        {
            foreach (var table in report.Database.Tables)
            {
                if (!Tables.TryGetValue(table.Name, out List<string> fields)) Tables[table.Name] = fields = new List<string>();
                fields.AddRange(table.Fields.Select(f => f.Name));
            }
        }
    }
}
