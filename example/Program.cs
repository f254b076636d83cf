/*
 * Takes the input workbook, output workbook and alpha from the command line, then for each sheet
 * prints the grid, gathers the first column's numbers, runs the Grubbs test when there are enough,
 * and appends the sheet to the output workbook.
 */
using StatLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using TableLib;

namespace Example
{
    /// <summary>
    /// Example.exe workbook output alpha: prints every sheet of the workbook, runs the Grubbs test
    /// on the numbers of its first column, and writes the sheet into the output workbook.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // Alpha is parsed culture-invariantly, so "0.05" works under any locale.
            double alpha = double.Parse(args[2], CultureInfo.InvariantCulture);
            foreach (Sheet sheet in new FileReader(args[0]))
            {
                Console.WriteLine($"Sheet {sheet.Sheetname} ({sheet.Height} x {sheet.Width})");
                List<double> values = new List<double>();
                for (int h = 0; h < sheet.Height; h++)
                {
                    string[] row = new string[sheet.Width];
                    for (int w = 0; w < sheet.Width; w++) row[w] = sheet[h, w];
                    Console.WriteLine(string.Join("\t", row));
                    // Cells of the first column that do not parse, such as a header or an empty
                    // cell, are skipped.
                    if (double.TryParse(sheet[h, 0], out double value)) values.Add(value);
                }
                // Fewer than three numbers skip the test.
                if (values.Count >= 3)
                {
                    foreach (GrubbsTest.TestResult result in GrubbsTest.Test(values, alpha, GrubbsTest.Direction.DoubleSided, false, true))
                        Console.WriteLine($"Found {result.Found}, Normal {result.Normal}, Value {result.Value}, Index {result.Index}, G {result.G:F3}, Critical {result.Critical:F3}");
                }
                new InteropExcelHandler().WriteTable(sheet, args[1]);
                // Sheetname is read after WriteTable, which renames it when the name is taken.
                Console.WriteLine($"Written to {args[1]} as {sheet.Sheetname}");
            }
        }
    }
}
