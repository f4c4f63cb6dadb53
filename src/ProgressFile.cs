/*
 * Finds the UD fields that Progress 4GL source refers to, following include files and resolving
 * preprocessor constants. Read strips comments and walks the regex matches in text order: an
 * include is read recursively in place, a define records a constant, and a Table.Field or
 * Table.{&Name} is kept when its field is one of Settings.UDColumnNames. Constants live in one
 * dictionary shared by a file and its includes, so a define counts only for references matched
 * after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Brironix.ERPAnalyser.ProgressFileInfo
{
    /// <summary>A Progress 4GL source file read with its include files, and the UD fields it uses.</summary>
    public class ProgressFile
    {
        // An include {file args}, a &GLOBAL-DEFINE or &SCOPED-DEFINE, or a Table.Field or Table.{&Name}.
        private static readonly Regex Token = new Regex(
            @"\{(?<include>[^&\d\s}][^\s}]*)[^}]*\}" +
            @"|&(?:GLOB(?:AL-DEFINE)?|SCOP(?:ED-DEFINE)?)[ \t]+(?<define>[\w-]+)[ \t]+(?<value>[^\r\n]*)" +
            @"|(?<table>[\w-]+)\.(?:\{&(?<constant>[\w-]+)\}|(?<field>[\w-]+))",
            RegexOptions.IgnoreCase);

        private readonly string[] proPath;
        private readonly Dictionary<string, string> constants = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        // Each UD field used, and the constant that named it, if any.
        public List<(string TableName, string FieldName, string ConstantName)> UDFields { get; } = new();

        public ProgressFile(string fileName, string proPath)
        {
            // A null path becomes one empty entry, so includes are then looked up relative to the
            // current directory.
            this.proPath = (proPath ?? string.Empty).Split(',');
            Read(File.ReadAllText(fileName));
        }

        private void Read(string source)
        {
            foreach (Match m in Token.Matches(StripComments(source)))
            {
                if (m.Groups["include"].Success)
                {
                    // Directories are tried in order, and a missing include is skipped silently;
                    // with "/nowhere,/tmp/x", ud/defs.i is looked for under /nowhere first.
                    string include = proPath.Select(d => Path.Combine(d, m.Groups["include"].Value)).FirstOrDefault(File.Exists);
                    if (include != null) Read(File.ReadAllText(include));
                }
                else if (m.Groups["define"].Success)
                {
                    constants[m.Groups["define"].Value] = m.Groups["value"].Value.Trim();
                }
                else
                {
                    string constant = m.Groups["constant"].Success ? m.Groups["constant"].Value : null;
                    string field = constant == null ? m.Groups["field"].Value : constants.GetValueOrDefault(constant);
                    // The name is matched case-insensitively but kept as written, so
                    // customer.character05 is stored in lower case; an undefined constant gives
                    // null and is skipped.
                    if (field == null || !Settings.UDColumnNames.Contains(field, StringComparer.InvariantCultureIgnoreCase)) continue;
                    // A temp-table ttOrderHed stands for the table OrderHed.
                    string table = m.Groups["table"].Value;
                    if (table.Length > 2 && table.StartsWith("tt", StringComparison.InvariantCultureIgnoreCase)) table = table.Substring(2);
                    UDFields.Add((table, field, constant));
                }
            }
        }

        // Comments nest in Progress, so a depth is kept.
        private static string StripComments(string source)
        {
            StringBuilder text = new StringBuilder();
            int depth = 0;
            for (int i = 0; i < source.Length; i++)
            {
                string pair = source.Substring(i, Math.Min(2, source.Length - i));
                if (pair == "/*") { depth++; i++; }
                else if (pair == "*/" && depth > 0) { depth--; i++; }
                else if (depth == 0) text.Append(source[i]);
            }
            return text.ToString();
        }
    }
}
