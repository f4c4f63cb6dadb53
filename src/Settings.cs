using System;
using System.Collections.Generic;
using System.Linq;

namespace Brironix.ERPAnalyser
{
    /// <summary>The settings of the current run, and the UD columns every system table carries.</summary>
    public class Settings
    {
        public static readonly string[] UDColumnNames = Numbered("Character", 10).Concat(Numbered("ShortChar", 10))
            .Concat(Numbered("Number", 20)).Concat(Numbered("Date", 20)).Concat(Numbered("CheckBox", 20)).ToArray();

        public static Settings Current { get; set; }

        public string BackupDataDirectory { get; set; }
        public ErpEnvironment CurrentEnvironment { get; set; }

        private static IEnumerable<string> Numbered(string prefix, int count)
        {
            return Enumerable.Range(1, count).Select(i => string.Format("{0}{1:00}", prefix, i));
        }
    }

    /// <summary>The ERP environment the backup was taken from.</summary>
    public class ErpEnvironment
    {
        public bool IsE10 { get; set; }
        // Comma-separated directories that include files are found in.
        public string ProPath { get; set; }
    }

    /// <summary>Helpers shared by the analysers.</summary>
    public static class Utils
    {
        // The system tables that carry UD columns.
        public static string[] GetSystemTables()
        {
            return new[] { "Customer", "CustCnt", "ShipTo", "Vendor", "Part", "PartPlant", "OrderHed", "OrderDtl", "OrderRel",
                "QuoteHed", "QuoteDtl", "POHeader", "PODetail", "JobHead", "JobOper", "JobMtl", "InvcHead", "InvcDtl", "APInvHed",
                "ShipHead", "ShipDtl", "RcvHead", "RcvDtl", "EmpBasic", "Project", "Warehse" };
        }

        public static List<T> FindAllInstancesOf<T>(IEnumerable<object> items)
        {
            return items == null ? null : items.OfType<T>().ToList();
        }
    }
}
