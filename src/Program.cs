/*
 * Converts tab-separated text files into styled Excel workbooks, as listed in a ConvertList.txt
 * file beside the executable. Main reads that list, and each line holding a '#' splits into a
 * template key and a source file path. GetTemplateFile maps the key to a template workbook name,
 * and ConvertToExcel fills that template's Sheet1 from the source file. Each finished workbook is
 * saved next to its source, after which the source is deleted. The list file is deleted once the
 * run ends.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace KK_ToExcel
{
    class Program
    {
        /// <summary>
        /// Application base directory, set at the start of Main; ConvertToExcel depends on it to
        /// find template workbooks, so Main must set it before any conversion.
        /// </summary>
        private static string CurrentPath;

        static void Main(string[] args)
        {
            CurrentPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

            string ConvertListFile = Path.Combine(CurrentPath, "ConvertList.txt");

            if (!File.Exists(ConvertListFile))
                return;

            string StrConvertList = File.ReadAllText(ConvertListFile, Encoding.UTF8);

            string[] ArrayConvertList;

            // A file containing any CRLF is split on CRLF only; otherwise it is split on LF.
            if (StrConvertList.IndexOf("\r\n") != -1) {
                ArrayConvertList = StrConvertList.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            } else {
                ArrayConvertList = StrConvertList.Split(new string[] { "\n" }, StringSplitOptions.None);
            }

            if (ArrayConvertList.Count() > 0)
            {
                Console.ForegroundColor = ConsoleColor.White;

                int Count = 1;

                foreach (string ConvertList in ArrayConvertList)
                {
                    // The limit of 2 splits only at the first '#', so the path part may itself
                    // contain '#'. Lines without a '#', including a trailing empty line, are
                    // skipped and not counted.
                    string[] ArrayTemplate = ConvertList.Split(new char[] { '#' }, 2);

                    if (ArrayTemplate.Count() >= 2)
                    {
                        // The total shown is the line count minus one, which matches the number of
                        // entries when the list ends with a newline.
                        Console.WriteLine("[{0}/{1}] 转化表格: {2}", Count, ArrayConvertList.Count() - 1, ConvertList);

                        ConvertToExcel(GetTemplateFile(ArrayTemplate[0]), ArrayTemplate[1]);

                        Count++;
                    }
                }

                // Split returns at least one element, so an existing list file is always deleted
                // here, even when no line converted.
                File.Delete(ConvertListFile);
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive; any other key, including an empty one, falls back
        /// to Template_Normal.xlsx.
        /// </summary>
        private static string GetTemplateFile(string Template)
        {
            string TemplateXlsx = "Template_Normal.xlsx";

            if (Template == "Scenario")
            {
                TemplateXlsx = "Template_Scenario.xlsx";
            }
            else if (Template == "Audio")
            {
                TemplateXlsx = "Template_Audio.xlsx";
            }
            else if (Template == "Choice")
            {
                TemplateXlsx = "Template_Choice.xlsx";
            }
            else if (Template == "Communication")
            {
                TemplateXlsx = "Template_Communication.xlsx";
            }

            return TemplateXlsx;
        }

        /// <summary>
        /// Returns false, leaving the source file in place, when either the source or the template
        /// is missing. Otherwise the result is written to a new .xlsx and the source text file is
        /// removed.
        /// </summary>
        private static bool ConvertToExcel(string TemplateXlsx, string fileName)
        {
            if(!File.Exists(fileName))
                return false;

            FileInfo TemplateFile = new FileInfo(Path.Combine(CurrentPath, TemplateXlsx));

            if (!TemplateFile.Exists)
                return false;


            using (ExcelPackage package = new ExcelPackage(TemplateFile))
            {

                ExcelWorksheet worksheet = package.Workbook.Worksheets["Sheet1"];

                //使用StreamReader类来读取文件
                StreamReader sr = new StreamReader(fileName, true);

                string StrLine = null;
                // Data starts on row 2, so row 1 keeps whatever the template has there.
                int Row = 2;
                // Trace: starting at 2, the first row is shaded, then 2+1=3 resets to 0. The next
                // row is unshaded and becomes 1, and the one after is shaded and becomes 2, which
                // resets to 0. Shading therefore alternates, starting shaded.
                int Alternating = 2;

                while ((StrLine = sr.ReadLine()) != null)
                {
                    string[] TxtContent = StrLine.Split('\t');

                    // A line with fewer than two tab fields leaves an empty row and restarts
                    // shading. This makes the next data row shaded again.
                    if (TxtContent.Count() < 2)
                    {
                        Row++;
                        Alternating = 2;
                        continue;
                    }


                    worksheet.Cells[Row, 1].Value = TxtContent[0];
                    worksheet.Cells[Row, 2].Value = TxtContent[1];

                    // Columns 3 and 4 are written only when present and non-empty, so template
                    // contents in those cells survive otherwise.
                    if (TxtContent.Count() >= 3 && !string.IsNullOrEmpty(TxtContent[2]))
                        worksheet.Cells[Row, 3].Value = TxtContent[2];

                    if (TxtContent.Count() >= 4 && !string.IsNullOrEmpty(TxtContent[3]))
                        worksheet.Cells[Row, 4].Value = TxtContent[3];


                    bool IsExplainStyle = false;

                    if (TxtContent[0] == "编号")
                        IsExplainStyle = true;


                    var ColorList1 = Color.FromArgb(255, 226, 239, 218);
                    var ColorList2 = Color.FromArgb(255, 252, 228, 214);
                    var ColorExplain = Color.FromArgb(255, 0, 176, 240);

                    worksheet.Cells[Row, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    worksheet.Cells[Row, 1].Style.VerticalAlignment = ExcelVerticalAlignment.Center;

                    // Columns 1 and 4 always get the first colour. Only columns 2 and 3 take the
                    // alternating colour.
                    worksheet.Cells[Row, 1].Style.Fill.PatternType = ExcelFillStyle.Solid;
                    worksheet.Cells[Row, 1].Style.Fill.BackgroundColor.SetColor(ColorList1);

                    worksheet.Cells[Row, 4].Style.Fill.PatternType = ExcelFillStyle.Solid;
                    worksheet.Cells[Row, 4].Style.Fill.BackgroundColor.SetColor(ColorList1);

                    for (var column = 1; column <= 4; column++)
                    {
                        worksheet.Cells[Row, column].Style.Font.Name = "微软雅黑";
                        worksheet.Cells[Row, column].Style.Font.Size = 11;

                        worksheet.Cells[Row, column].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                        worksheet.Cells[Row, column].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                        worksheet.Cells[Row, column].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                        worksheet.Cells[Row, column].Style.Border.Bottom.Style= ExcelBorderStyle.Thin;

                        /* 隔行换色 */
                        if (Alternating > 0 && column != 1 && column != 4)
                        {
                            worksheet.Cells[Row, column].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[Row, column].Style.Fill.BackgroundColor.SetColor(ColorList2);
                        }
                    }

                    // A row whose first field is "编号" is overwritten in all four columns with this
                    // colour, after the other fills.
                    if (IsExplainStyle)
                    {
                        for (var column = 1; column <= 4; column++)
                        {
                            worksheet.Cells[Row, column].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[Row, column].Style.Fill.BackgroundColor.SetColor(ColorExplain);
                        }
                    }

                    Row++;
                    Alternating++;

                    if (Alternating >= 2)
                        Alternating = 0;
                }

                sr.Close();

                // Row begins at 2 and only grows, so the workbook is always saved.
                if (Row > 1)
                {
                    // The output keeps the source's directory and base name with an .xlsx
                    // extension.
                    string Path_NewFile = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + ".xlsx");

                    //以xlsx保存
                    package.SaveAs(new FileInfo(Path_NewFile));
                }

            }

            File.Delete(fileName);

            return true;
        }
    }
}
