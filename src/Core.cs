using System;
using System.Collections.Generic;

using Brironix.ERPAnalyser.Schema;

namespace Brironix.ERPAnalyser.Core
{
    /// <summary>Base of the post processors, which work over a finished report analysis.</summary>
    public abstract class PostProcessorBase
    {
        public abstract string Name { get; }

        protected abstract void RunInternal(ReportAnalysis reportAnalysis);

        public void Run(ReportAnalysis reportAnalysis)
        {
            RunInternal(reportAnalysis);
        }

        protected void LogWarning(string message, Exception exception = null)
        {
            Console.Error.WriteLine(string.Format("{0}: warning: {1}", Name, message));
        }
    }

    /// <summary>The analysis of one backup: what the report is built from.</summary>
    public class ReportAnalysis
    {
        public CustomAnalysis Custom { get; } = new CustomAnalysis();
    }

    /// <summary>The customisations found and the custom tables they use.</summary>
    public class CustomAnalysis
    {
        public List<UICustomization> UICustomizations { get; set; }
        public List<object> Reports { get; } = new List<object>();
        public List<CustomTable> CustomTables { get; } = new List<CustomTable>();
    }

    /// <summary>A screen customisation.</summary>
    public class UICustomization
    {
        public List<EpiBinding> EpiBindings { get; } = new List<EpiBinding>();
    }

    /// <summary>A screen control bound to View.Field.</summary>
    public class EpiBinding
    {
        public string ViewName { get; set; }
        public string FieldName { get; set; }
    }

    /// <summary>A report file in the backup.</summary>
    public class ReportFileAsset
    {
        public string LocalFilePath { get; set; }
    }
}
