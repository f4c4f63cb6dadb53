/*
 * Builds a ReportAnalysis from the command line (a backup directory, an optional E10 flag and
 * View.Field bindings) plus every .rpt file under that directory, then runs the CustomFields post
 * processor over it and prints the custom tables left in the analysis with their columns.
 * Settings.Current is set first, as static state for the whole process.
 */
using System;
using System.IO;
using System.Linq;

using Brironix.ERPAnalyser.Core;
using Brironix.ERPAnalyser.Post;
using Brironix.ERPAnalyser.Schema;

namespace Brironix.ERPAnalyser
{
    /// <summary>The start: prints the UD columns that a backup's customisations use.</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: ERPAnalyser <backup directory> [E10] [View.Field ...]");
                return 1;
            }
            ErpEnvironment environment = new ErpEnvironment { IsE10 = args.Skip(1).Contains("E10"), ProPath = Environment.GetEnvironmentVariable("PROPATH") };
            Settings.Current = new Settings { BackupDataDirectory = args[0], CurrentEnvironment = environment };
            ReportAnalysis analysis = new ReportAnalysis();
            UICustomization customization = new UICustomization();
            // Any later argument with a dot is a binding: "OrderHed.Character01" gives view
            // OrderHed and field Character01, and segments past the second are dropped.
            foreach (string binding in args.Skip(1).Where(a => a.Contains('.')))
            {
                string[] parts = binding.Split('.');
                customization.EpiBindings.Add(new EpiBinding { ViewName = parts[0], FieldName = parts[1] });
            }
            analysis.Custom.UICustomizations = new[] { customization }.ToList();
            foreach (string report in Directory.GetFiles(args[0], "*.rpt", SearchOption.AllDirectories))
            {
                analysis.Custom.Reports.Add(new ReportFileAsset { LocalFilePath = report });
            }

            new CustomFields().Run(analysis);

            foreach (CustomTable table in analysis.Custom.CustomTables)
            {
                Console.WriteLine(table.Name);
                foreach (CustomColumn column in table.Columns)
                {
                    // A column with no description would end in a space after its type, as in "
                    // CheckBox03 (bit) ", which TrimEnd removes.
                    Console.WriteLine(string.Format("    {0} ({1}) {2}", column.ColumnName, column.ColumnType.ToString().ToLower(), column.Description).TrimEnd());
                }
            }
            return 0;
        }
    }
}
