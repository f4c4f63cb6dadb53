/*
 * Gathers user-defined field names from three sources and records them as custom tables and
 * columns on the report analysis: UI customization bindings, Crystal Report files when the Crystal
 * runtime is installed, and Progress ".p" source files when the environment is not E10. Each
 * source resolves table names against the list from Utils.GetSystemTables. The first two sources
 * also keep only field names found in Settings.UDColumnNames. All three feed the same two
 * find-or-create helpers, so a table or column seen by several sources is recorded once. Tables
 * left with no columns are removed at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Data;
using System.Collections.Generic;

using Brironix.ERPAnalyser;
using Brironix.ERPAnalyser.Schema;
using Brironix.ERPAnalyser.Core;

namespace Brironix.ERPAnalyser.Post
{
    /// <summary>
    /// Post Processor tool. Aggregates user defined fields into the Report Structure
    /// </summary>   
    public class CustomFields : PostProcessorBase
    {
        protected override void RunInternal(ReportAnalysis reportAnalysis)
        {
            // Bindings from every UI customization are pooled here. When UICustomizations is null
            // the list stays empty and the binding pass adds nothing.
            List<EpiBinding> existingBindings = new List<EpiBinding>();
            if (reportAnalysis.Custom.UICustomizations != null) {
                foreach (UICustomization customization in reportAnalysis.Custom.UICustomizations) {
                    existingBindings.AddRange(customization.EpiBindings);
                }
            }
            existingBindings.Distinct();

            string[] systemTables = Utils.GetSystemTables();
            // Pairs each system table with bindings whose ViewName matches it case-insensitively.
            // For example, a binding with ViewName "customer" and a field listed in UDColumnNames
            // yields { TableName = "Customer", FieldName } when the system list holds "Customer".
            // Distinct then drops repeated pairs, since anonymous types compare by value.
            var custUDFieldsMapped = systemTables.Join(existingBindings, t => t.ToLower(), b => b.ViewName.ToLower(), (t, b) => new { t, b })
                                        .Where(b => Settings.UDColumnNames.Contains(b.b.FieldName, StringComparer.InvariantCultureIgnoreCase))
                                            .Select(b => new { TableName = b.t, FieldName = b.b.FieldName })
                                                .Distinct();

            // Grouping by table name means each table is looked up or created once, and then all
            // of its fields are added.
            foreach (var tableGroup in custUDFieldsMapped.GroupBy(x => x.TableName))
            {

                string tableName = tableGroup.First().TableName;

                // Add table to report if required
                CustomTable table = AppendUDTableToReport(reportAnalysis, tableName);
                foreach (var field in tableGroup)
                {
                    AppendUDColumnToTable(table, field.FieldName);
                }

            }

            // Without the Crystal runtime the report pass is skipped with a warning, and the other
            // two sources still run.
            if (!Report.CrystalReportChecker.IsInstalled)
            {
                LogWarning("Crystal Reports RunTime is not installed, no Crystal Reports Analysis will be performed.");
            }
            else
            {
                var crystalReports = Utils.FindAllInstancesOf<ReportFileAsset>(reportAnalysis.Custom.Reports);
                if (crystalReports != null) 
                {
                    foreach (var crystalReport in crystalReports)
                    {
                        Report.CrystalReportAnalysis analysis = null;
                        // A report that fails to analyse is logged and skipped, so one bad file
                        // does not stop the remaining reports or the Progress pass.
                        try
                        {
                            analysis = Report.CrystalReportAnalysis.Analyse(crystalReport.LocalFilePath, true);
                        }
                        catch (Exception crEx)
                        {
                            // seen a few recently where crystal does not want to play, logging and ignoring for now.
                            LogWarning(string.Format("Could not Analyse Crystal Report {0}, error: {1}", crystalReport.LocalFilePath, crEx.Message), crEx);
                        }
                        if(analysis != null)
                        {
                            // Keeps only report tables that are system tables. Within each one,
                            // keeps columns that are user-defined names and that were not already
                            // mapped from a UI binding for the same table, with both comparisons
                            // case-insensitive.
                            var reportTables = analysis.Tables.Where(t => systemTables.Contains(t.Key, StringComparer.InvariantCultureIgnoreCase))
                                                      .Select(t => new {
                                                                Name = t.Key, 
                                                                Columns = t.Value.Where(v => Settings.UDColumnNames.Contains(v, StringComparer.InvariantCultureIgnoreCase) &&
                                                                            !custUDFieldsMapped.Any(f => f.TableName.Equals(t.Key, StringComparison.InvariantCultureIgnoreCase) && f.FieldName.Equals(v, StringComparison.InvariantCultureIgnoreCase)))
                                                             });
                            foreach (var t in reportTables)
                            {
                                string tableName = t.Name;
                                // Add table to report if required
                                CustomTable table = AppendUDTableToReport(reportAnalysis, tableName);
                                // The helper matches names case-insensitively, so this gives an
                                // existing table the casing used by the report key.
                                table.Name = tableName;

                                // now add columns to the table
                                foreach (var field in t.Columns)
                                {
                                    AppendUDColumnToTable(table, field);
                                }
                            }
                        }
                       

                    }
                }
            }

            // Progress source files are only scanned for non-E10 environments, recursively under
            // the backup data directory.
            if (!Settings.Current.CurrentEnvironment.IsE10)
            {
                var pFiles = Directory.GetFiles(Settings.Current.BackupDataDirectory, "*.p", SearchOption.AllDirectories);
                foreach (var progressFile in pFiles)
                {
                    ProgressFileInfo.ProgressFile parsedFile = new ProgressFileInfo.ProgressFile(progressFile, Settings.Current.CurrentEnvironment.ProPath);
                    if (parsedFile.UDFields != null)
                    {
                        foreach (var tableGroup in parsedFile.UDFields.GroupBy(g => g.TableName))
                        {
                            string tableName = tableGroup.First().TableName;

                            // A name that is not a system table is kept only if it ends in "List"
                            // and what remains is a system table. For example, "CustomerList"
                            // becomes "Customer", while "FooList" is dropped unless "Foo" is a
                            // system table.
                            if (!systemTables.Contains(tableName, StringComparer.InvariantCultureIgnoreCase))
                            {
                                // Possibly a user defined table, E9 and below
                                if (!tableName.EndsWith("List", StringComparison.InvariantCultureIgnoreCase)) continue;
                                tableName = tableName.Substring(0, tableName.Length - 4);
                                if (!systemTables.Contains(tableName, StringComparer.InvariantCultureIgnoreCase)) continue;
                            }
                            CustomTable table = AppendUDTableToReport(reportAnalysis, tableName);
                            foreach (var field in tableGroup)
                            {
                                // The Progress constant name is passed as the column description.
                                AppendUDColumnToTable(table, field.FieldName, field.ConstantName);
                            }
                        }
                    }
                }
            }

            // remove any that are empty
            reportAnalysis.Custom.CustomTables.RemoveAll(table => table.ColumnCount == 0);
        }

        /// <summary>
        /// Finds the table by case-insensitive name or creates it. A new table has an empty schema
        /// name, is typed Custom, is marked Compatible and is added to the report, so later calls
        /// return the same instance.
        /// </summary>
        private CustomTable AppendUDTableToReport(ReportAnalysis reportAnalysis, string tableName)
        {
            CustomTable t = reportAnalysis.Custom.CustomTables.FirstOrDefault(x => x.Name.Equals(tableName, StringComparison.InvariantCultureIgnoreCase));
            if (t == null)
            {
                t = new CustomTable { SchemaName = string.Empty, TableType = CustomTableType.Custom, Name = tableName, Compatible = true };
                reportAnalysis.Custom.CustomTables.Add(t);
            }

            return t;
        }
        private void AppendUDColumnToTable(CustomTable table, string columnName, string description = "")
        {
            // Column names match exactly, case included, unlike the case-insensitive table lookup.
            CustomColumn c = table.Columns.FirstOrDefault(x => x.ColumnName == columnName);
            if (c == null)
            {
                // The column type is derived from the column name alone.
                c = new CustomColumn { ColumnName = columnName, ColumnType = CustomColumn.GetColumnTypeFromName(columnName) };
                table.Columns.Add(c);
            }
            // Only the first non-empty description is kept; later descriptions never overwrite it.
            if (!string.IsNullOrEmpty(description) && string.IsNullOrEmpty(c.Description))
            {
                c.Description = description;

            }
        }

        /// <summary>
        /// The display name of this post processor.
        /// </summary>
        public override string Name
        {
            get { return "Custom Fields Aggregator"; }
        }

    }
}
