/*
 * Tests the RVToolsMergeExcelFiles command line end to end by starting its exe as a separate
 * process for each run, through mono when the test host runs on Mono. Each test writes input
 * workbooks with ClosedXML into its own temporary folder, passes them with -input separated by
 * semicolons, -output, and optionally -template and -overwrite, then reads cells of the output
 * back. The cases cover placing columns by header name, a template as the base workbook, help and
 * usage exit codes, and refused arguments.
 */
using System;
using System.Diagnostics;
using System.IO;
using ClosedXML.Excel;
using Xunit;

namespace RVToolsMergeExcelFiles.Tests
{
    // Each test starts the built exe as a process: Program keeps its state in static fields,
    // so one process makes one merge.
    public class MergeTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own folder, which Dispose
        /// deletes with all its contents.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "rvmerge-" + Guid.NewGuid().ToString("N"));

        public MergeTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        private string P(string name) { return Path.Combine(dir, name); }

        /// <summary>
        /// Standard output is read to the end before WaitForExit, so a full pipe buffer cannot
        /// leave the child blocked while the test waits for it.
        /// </summary>
        private static int Run(string args, out string output)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RVToolsMergeExcelFiles.exe");
            // Mono.Runtime exists only under Mono, where the exe is passed as a quoted first
            // argument to mono instead of being started directly.
            bool mono = Type.GetType("Mono.Runtime") != null;
            var psi = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + args : args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            using (var p = Process.Start(psi))
            {
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        // Writes a workbook: each sheet is a name, a header row and data rows.
        private string Book(string name, params object[][] sheets)
        {
            using (var wb = new XLWorkbook())
            {
                foreach (var sheet in sheets)
                {
                    // Element 0 of each sheet array is the sheet name; element r, starting at 1,
                    // becomes worksheet row r, so the header lands in row 1.
                    var ws = wb.Worksheets.Add((string)sheet[0]);
                    for (int r = 1; r < sheet.Length; r++)
                    {
                        // Columns are 1-based in ClosedXML, so array index c is written to column
                        // c + 1.
                        var row = (string[])sheet[r];
                        for (int c = 0; c < row.Length; c++)
                            ws.Cell(r, c + 1).Value = row[c];
                    }
                }
                wb.SaveAs(P(name));
            }
            return P(name);
        }

        private static string[] R(params string[] cells) { return cells; }

        private static string Cell(string file, string sheet, int row, int col)
        {
            // GetString returns an empty string for an empty cell, which the header-matching test
            // relies on.
            using (var wb = new XLWorkbook(file))
                return wb.Worksheet(sheet).Cell(row, col).GetString();
        }

        private static int LastRow(string file, string sheet)
        {
            // LastRowUsed gives the last row holding content, so a sheet with a header and one
            // data row reports 2.
            using (var wb = new XLWorkbook(file))
                return wb.Worksheet(sheet).LastRowUsed().RowNumber();
        }

        [Fact]
        public void Merge_AppendsRowsUnderMatchingHeaders()
        {
            // Workbook b orders its columns CPU, VM and has no Host column; the merge is expected
            // to place its values under a's headers, leaving Host empty for vm2 and vm3.
            string a = Book("a.xlsx",
                new object[] { "vInfo", R("VM", "Host", "CPU"), R("vm1", "h1", "2") },
                new object[] { "vHost", R("Host"), R("h1") });
            string b = Book("b.xlsx",
                new object[] { "vInfo", R("CPU", "VM"), R("4", "vm2"), R("8", "vm3") });
            string c = P("c.xlsx");

            int code = Run("-input \"" + a + ";" + b + "\" -output \"" + c + "\"", out string output);

            Assert.Equal(0, code);
            Assert.Contains("Done.", output);
            Assert.Equal("vm1", Cell(c, "vInfo", 2, 1));
            Assert.Equal("vm2", Cell(c, "vInfo", 3, 1));
            Assert.Equal("vm3", Cell(c, "vInfo", 4, 1));
            Assert.Equal("4", Cell(c, "vInfo", 3, 3));
            Assert.Equal("8", Cell(c, "vInfo", 4, 3));
            Assert.Equal("", Cell(c, "vInfo", 3, 2));
            // vHost exists only in a, so its output sheet holds just a's header and single row.
            Assert.Equal(2, LastRow(c, "vHost"));
        }

        [Fact]
        public void Template_IsTheBaseAndInputsAreAppended()
        {
            // The template's own row stays in row 2 with its Note value, and both inputs' rows are
            // appended after it.
            string t = Book("t.xlsx", new object[] { "vInfo", R("VM", "Note"), R("template", "base") });
            string a = Book("a.xlsx", new object[] { "vInfo", R("VM"), R("vm1") });
            string b = Book("b.xlsx", new object[] { "vInfo", R("VM"), R("vm2") });
            string c = P("c.xlsx");

            int code = Run("-input \"" + a + ";" + b + "\" -output \"" + c + "\" -template \"" + t + "\"", out _);

            Assert.Equal(0, code);
            Assert.Equal("template", Cell(c, "vInfo", 2, 1));
            Assert.Equal("base", Cell(c, "vInfo", 2, 2));
            Assert.Equal("vm1", Cell(c, "vInfo", 3, 1));
            Assert.Equal("vm2", Cell(c, "vInfo", 4, 1));
            Assert.Equal(4, LastRow(c, "vInfo"));
        }

        [Fact]
        public void Help_ExitsZero_NoArguments_ExitsMinusOne()
        {
            Assert.Equal(0, Run("-help", out string help));
            Assert.Contains("USAGE", help);
            // -1 reads back as 255 where exit codes are one byte.
            int code = Run("", out string none);
            // An exit code of -1 reads back as 255 where exit codes are one byte, so either value
            // is accepted.
            Assert.True(code == -1 || code == 255, "exit code " + code);
            Assert.Contains("USAGE", none);
        }

        [Fact]
        public void Refusals()
        {
            string a = Book("a.xlsx", new object[] { "vInfo", R("VM"), R("vm1") });
            string c = P("c.xlsx");

            Assert.NotEqual(0, Run("-input \"" + a + "\" -output \"" + c + "\" -x", out string unknown));
            Assert.Contains("Unknown parameter: -x", unknown);

            // A missing input file is expected to stop the run before any output file is created.
            Assert.NotEqual(0, Run("-input \"" + P("missing.xlsx") + "\" -output \"" + c + "\"", out string missing));
            Assert.Contains("Not found", missing);
            Assert.False(File.Exists(c));

            // An existing output file is refused unless -overwrite is given, and with it the file
            // is replaced by the merged workbook.
            File.WriteAllText(c, "old");
            Assert.NotEqual(0, Run("-input \"" + a + "\" -output \"" + c + "\"", out string exists));
            Assert.Contains("output file already exists", exists);
            Assert.Equal(0, Run("-input \"" + a + "\" -output \"" + c + "\" -overwrite", out _));
            Assert.Equal("vm1", Cell(c, "vInfo", 2, 1));

            // -input is the last argument and has no value, which is expected to be reported as
            // not found.
            Assert.NotEqual(0, Run("-output \"" + P("d.xlsx") + "\" -input", out string noValue));
            Assert.Contains("Parameter -input not found", noValue);
        }
    }
}
