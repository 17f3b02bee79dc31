/*
 * These tests drive the whole converter the way it runs for real. Each test writes tab-separated
 * text files into a temporary folder and lists them in the program's queue file. It then invokes
 * the program's entry point and opens the resulting .xlsx files with EPPlus to check cell values,
 * fills and which files remain afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using OfficeOpenXml;
using Xunit;

namespace KK_ToExcel.Tests
{
    // All tests share the program's queue file, so they stay in one class and run one at a time.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own temp folder,
        /// and Dispose deletes it recursively.
        /// </summary>
        private readonly string Folder = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// The queue file lives beside the test binaries, where the program is expected to look for
        /// it; QueueConversion expects it to be gone after a run.
        /// </summary>
        private static readonly string QueueFile = Path.Combine(AppContext.BaseDirectory, "ConvertList.txt");

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Returns the full path so the caller can put it after "Type#" in a queue line.
        /// </summary>
        private string WriteText(string Name, string Content)
        {
            string FileName = Path.Combine(Folder, Name + ".txt");
            File.WriteAllText(FileName, Content);
            return FileName;
        }

        /// <summary>
        /// The whole queue file is overwritten on every call, then the entry point of the assembly
        /// named "Program" is invoked with an empty argument array.
        /// </summary>
        private static void RunQueue(string Queue)
        {
            File.WriteAllText(QueueFile, Queue);
            Assembly.Load("Program").EntryPoint.Invoke(null, new object[] { new string[0] });
        }

        [Fact]
        public void QueueConversion()
        {
            string First = WriteText("first", "a\tb\tc\td\ne\tf\t\t\n");
            string Second = WriteText("second", "x\ty\tz\n");
            string Missing = Path.Combine(Folder, "missing.txt");

            // Lines are CRLF-separated; the expected results say the line without '#' and the
            // entry for a file that was never written produce no workbook, while later entries
            // still convert.
            RunQueue("Normal#" + First + "\r\nno entry\r\nAudio#" + Missing + "\r\nScenario#" + Second + "\r\n");

            using (ExcelPackage Package = new ExcelPackage(new FileInfo(Path.ChangeExtension(First, ".xlsx"))))
            {
                ExcelWorksheet Sheet = Package.Workbook.Worksheets["Sheet1"];
                // Text line n is expected in sheet row n+1, so row 1 stays empty and "a b c d"
                // fills row 2.
                Assert.Null(Sheet.Cells[1, 1].Value);
                Assert.Equal(new object[] { "a", "b", "c", "d" }, new[] { Sheet.Cells[2, 1].Value, Sheet.Cells[2, 2].Value, Sheet.Cells[2, 3].Value, Sheet.Cells[2, 4].Value });
                // Trailing empty tab fields are expected to come out as null cells, not empty
                // strings.
                Assert.Equal(new object[] { "e", "f", null, null }, new[] { Sheet.Cells[3, 1].Value, Sheet.Cells[3, 2].Value, Sheet.Cells[3, 3].Value, Sheet.Cells[3, 4].Value });
            }
            using (ExcelPackage Package = new ExcelPackage(new FileInfo(Path.ChangeExtension(Second, ".xlsx"))))
            {
                Assert.Equal("z", Package.Workbook.Worksheets["Sheet1"].Cells[2, 3].Value);
            }
            // Converted source files are expected to be deleted.
            Assert.False(File.Exists(First));
            Assert.False(File.Exists(Second));
            Assert.False(File.Exists(Path.ChangeExtension(Missing, ".xlsx")));
            Assert.False(File.Exists(QueueFile));
        }

        [Fact]
        public void TemplateByType()
        {
            // Each file's first cell holds its own type name, so A2 shows that each queue entry
            // was written to the workbook named after its own file.
            string[] Types = { "Scenario", "Audio", "Choice", "Communication", "Unknown" };
            string Queue = "";
            foreach (string Type in Types)
                Queue += Type + "#" + WriteText(Type, Type + "\tvalue") + "\n";

            RunQueue(Queue);

            foreach (string Type in Types)
            {
                using (ExcelPackage Package = new ExcelPackage(new FileInfo(Path.Combine(Folder, Type + ".xlsx"))))
                {
                    Assert.Equal(Type, Package.Workbook.Worksheets["Sheet1"].Cells[2, 1].Value);
                }
            }
        }

        [Fact]
        public void RowStyling()
        {
            // The fifth text line has no tab, so it maps to sheet row 6.
            string Text = WriteText("styled", "编号\t名称\n1\ta\n2\tb\n3\tc\nno tab\n4\td\n");

            RunQueue("Normal#" + Text + "\n");

            using (ExcelPackage Package = new ExcelPackage(new FileInfo(Path.ChangeExtension(Text, ".xlsx"))))
            {
                ExcelWorksheet Sheet = Package.Workbook.Worksheets["Sheet1"];
                Func<int, int, string> Fill = (Row, Column) => Sheet.Cells[Row, Column].Style.Fill.BackgroundColor.Rgb;

                for (var Column = 1; Column <= 4; Column++)
                    Assert.Equal("FF00B0F0", Fill(2, Column));

                // Rows 3 to 5 run plain, filled, plain; row 6 is left empty and row 7 is filled again.
                string[] Middle = { null, "FFFCE4D6", null, null, "FFFCE4D6" };
                for (var Row = 3; Row <= 7; Row++)
                {
                    Assert.Equal(Middle[Row - 3], Fill(Row, 2));
                    Assert.Equal(Middle[Row - 3], Fill(Row, 3));
                    // Row 6 has no text, so its outer columns are not checked.
                    if (Row != 6)
                    {
                        Assert.Equal("FFE2EFDA", Fill(Row, 1));
                        Assert.Equal("FFE2EFDA", Fill(Row, 4));
                    }
                }
                // The following line still lands in row 7, so rows keep their line positions
                // instead of closing the gap.
                Assert.Null(Sheet.Cells[6, 1].Value);
                Assert.Equal("4", Sheet.Cells[7, 1].Value);
            }
        }
    }
}
