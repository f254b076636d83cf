/*
 * Reads every worksheet of a workbook into an array of Sheet grids of strings, and appends one
 * Sheet to a workbook file as a new worksheet. Both methods start their own Excel application and,
 * in a finally block, close the workbook without saving and quit, even when a step fails. Map
 * replaces Sheets on each call, and WriteTable saves before that close.
 */
using Microsoft.Office.Interop.Excel;
using System.IO;
using System.Runtime.InteropServices;
using _Excel = Microsoft.Office.Interop.Excel;

namespace TableLib
{
    /// <summary>
    /// Reads and writes workbooks through Excel's interop, one Sheet per worksheet.
    /// </summary>
    public class InteropExcelHandler : ITableHandler
    {
        /// <summary>
        /// Null until Map runs; filled in the workbook's worksheet order.
        /// </summary>
        private Sheet[] sheets;

        public Sheet[] Sheets { get { return sheets; } }

        public void Map(string path)
        {
            _Excel.Application excel = new _Excel.Application();
            // Stays null when Open fails, so the finally block skips Close and only quits.
            Workbook workbook = null;
            try
            {
                try
                {
                    // Any COMException from Open loses its own message and is replaced by the
                    // fixed text below.
                    workbook = excel.Workbooks.Open(path);
                }
                catch (COMException)
                {
                    // FileReader compares this exact text.
                    throw new COMException("Файл не является таблицей Excel");
                }
                sheets = new Sheet[workbook.Worksheets.Count];
                for (int i = 0; i < sheets.Length; i++)
                {
                    // Excel's worksheet collection counts from 1, hence i + 1.
                    Worksheet worksheet = (Worksheet)workbook.Worksheets[i + 1];
                    // Value2 is one cell's value, or an array counted from 1 for a larger range.
                    object value = worksheet.UsedRange.Value2;
                    // A used range of one cell, as on an empty sheet, yields a scalar, which is
                    // wrapped as a 1 x 1 array counted from 0.
                    object[,] cells = value as object[,] ?? new object[,] { { value } };
                    string[,] table = new string[cells.GetLength(0), cells.GetLength(1)];
                    // Offsetting by GetLowerBound serves both the wrapped array and Excel's arrays
                    // counted from 1: table[0, 0] reads cells[1, 1] there, and an empty cell stays
                    // null.
                    for (int h = 0; h < table.GetLength(0); h++)
                        for (int w = 0; w < table.GetLength(1); w++)
                            // A number comes as a double, so it reads as double.ToString().
                            table[h, w] = cells[cells.GetLowerBound(0) + h, cells.GetLowerBound(1) + w]?.ToString();
                    sheets[i] = new Sheet(table.GetLength(0), table.GetLength(1));
                    sheets[i].InitTable(table);
                    sheets[i].Sheetname = worksheet.Name;
                }
            }
            finally
            {
                workbook?.Close(false);
                excel.Quit();
            }
        }

        public void WriteTable(Sheet sheet, string path)
        {
            _Excel.Application excel = new _Excel.Application();
            bool exists = File.Exists(path);
            Workbook workbook = exists ? excel.Workbooks.Open(path) : excel.Workbooks.Add();
            try
            {
                // The new worksheet goes after the last one, so existing sheets keep their order.
                Worksheet worksheet = (Worksheet)workbook.Worksheets.Add(After: workbook.Worksheets[workbook.Worksheets.Count]);
                int errorCode = 0;
                // The suffix is built from the first name, so retries give Second_1 and then
                // Second_2, not Second_1_2.
                string initialSheetname = sheet.Sheetname;
                // A name that is taken retries with suffix _1, _2 and so on, renaming the sheet.
                do
                {
                    try
                    {
                        // "$" is stripped before naming, so a Sheet named Result$ lands as Result,
                        // while its Sheetname keeps the "$" unless a retry rewrites it.
                        worksheet.Name = sheet.Sheetname.Replace("$", "");
                        errorCode = 0;
                    }
                    catch (COMException)
                    {
                        errorCode++;
                        sheet.Sheetname = initialSheetname + '_' + errorCode;
                    }
                } while (errorCode != 0);
                // The range from A1 is resized to exactly Height x Width before the whole block is
                // assigned at once.
                worksheet.Cells.get_Resize(sheet.Height, sheet.Width).Value2 = (object[,])sheet;
                // A file that existed is saved in place; a new workbook gets the path only through
                // SaveAs.
                if (exists) workbook.Save();
                else workbook.SaveAs(path);
            }
            finally
            {
                // Close(false) comes after the save, so nothing is written twice.
                workbook.Close(false);
                excel.Quit();
            }
        }
    }
}
