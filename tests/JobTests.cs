/*
 * Runs Program.Main end to end on temporary backup directories and checks what it prints, and one
 * test calls ProgressFile directly. Run sends standard output and standard error into one writer,
 * so warnings and results are asserted together, and Backup writes path and content pairs into a
 * new temporary directory. One test also sets the PROPATH environment variable, which Main reads.
 */
using System;
using System.IO;
using System.Linq;

using Brironix.ERPAnalyser.ProgressFileInfo;
using Xunit;

namespace Brironix.ERPAnalyser.Tests
{
    /// <summary>The jobs through the start, which sets Settings.Current: keep them in this class.</summary>
    public class JobTests
    {
        private static string Run(params string[] args)
        {
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Console.SetError(output);
            Program.Main(args);
            return output.ToString();
        }

        private static string Backup(params string[] files)
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            // Arguments come in path, content pairs; an odd count fails when the missing content
            // is read.
            for (int i = 0; i < files.Length; i += 2)
            {
                string path = Path.Combine(dir, files[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, files[i + 1]);
            }
            return dir;
        }

        [Fact]
        public void BindingsBecomeUDTables()
        {
            string output = Run(Backup(), "OrderHed.Character01", "orderhed.Number02", "OrderHed.OrderNum", "Nope.Character01", "Part.CheckBox03");
            // The lower-case orderhed binding is expected under OrderHed, while the non-UD
            // OrderNum and the table Nope print nothing.
            Assert.Equal("Part\n    CheckBox03 (bit)\nOrderHed\n    Character01 (nvarchar)\n    Number02 (decimal)\n", output);
        }

        [Fact]
        public void CrystalReportFieldsBecomeUDTables()
        {
            // bad.rpt holds a line without a dot, which Load rejects, and the OrderDtl field sits
            // in the [Lines] subreport.
            string backup = Backup("sales.rpt", "Customer.Character01\nCustomer.Number05\nPart.PartNum\n[Lines]\nOrderDtl.CheckBox01", "bad.rpt", "NoDot");
            string output = Run(backup, "Customer.Character01");
            Assert.Matches("Could not Analyse Crystal Report .*bad.rpt", output);
            Assert.EndsWith("Customer\n    Character01 (nvarchar)\n    Number05 (decimal)\nOrderDtl\n    CheckBox01 (bit)\n", output);
        }

        [Fact]
        public void ProgressSourceFieldsBecomeUDTables()
        {
            string proPath = Backup("ud/defs.i", "&SCOPED-DEFINE HoldReason ShortChar03\nASSIGN Vendor.{&HoldReason} = 1.");
            // /nowhere lacks the include, so it is found under the second directory.
            Environment.SetEnvironmentVariable("PROPATH", "/nowhere," + proPath);
            // Customer.Character09 sits inside a nested comment and Unknown is not a system table,
            // so neither is expected in the output.
            string backup = Backup("sub/order.p", "/* /* nested */ Customer.Character09 */\n&GLOBAL-DEFINE CreditRating Character01\n{ud/defs.i}\n" +
                "ASSIGN Customer.{&CreditRating} = 1 ttCustomerList.Number02 = 5 ttOrderHed.Date01 = TODAY Unknown.Character02 = 2.");
            Assert.Equal("Vendor\n    ShortChar03 (nvarchar) HoldReason\nCustomer\n    Character01 (nvarchar) CreditRating\n    Number02 (decimal)\n" +
                "OrderHed\n    Date01 (date)\n", Run(backup));
            Assert.Equal(string.Empty, Run(backup, "E10"));
        }

        [Fact]
        public void ProgressReaderRules()
        {
            string backup = Backup("a.p", "&glob Reason Date02\n&Scop Other Number09\n{missing.i arg}\n" +
                "Part.{&Reason} customer.character05 Part.{&Nope} Part.PartNum Part.{&Other} /* open /* still */ Part.Date03");
            var fields = new ProgressFile(Path.Combine(backup, "a.p"), null).UDFields.Select(f => f.TableName + "." + f.FieldName + " " + f.ConstantName);
            // The abbreviated &glob and &Scop are accepted, Part.{&Nope} and Part.PartNum are
            // dropped, and Part.Date03 sits in an unclosed comment; a direct field has a null
            // ConstantName, which prints as nothing.
            Assert.Equal(new[] { "Part.Date02 Reason", "customer.character05 ", "Part.Number09 Other" }, fields);
        }
    }
}
