/*
 * Checks TableLib against real workbook files in a temporary folder. Input files are built and
 * results read back with NPOI directly, so the assertions do not rest on the code under test. The
 * tests cover reading both .xls and .xlsx, rejecting a text file that is named as a workbook,
 * writing a new workbook, and renaming on a name clash.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using TableLib;
using Xunit;

namespace Tests
{
    public class TableLibTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, and the
        /// Guid keeps them apart.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            // Recursive delete also removes every workbook that the test wrote.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Writes a workbook of two sheets with NPOI alone: "Данные" with a header, text, numbers
        /// and an empty cell, and "Second" with one number.
        /// </summary>
        private string MakeWorkbook(string name)
        {
            string path = Path.Combine(folder, name);
            // The extension picks the format, so one helper serves both theory cases.
            IWorkbook book = name.EndsWith(".xls") ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
            ISheet first = book.CreateSheet("Данные");
            IRow row = first.CreateRow(0);
            row.CreateCell(0).SetCellValue("name");
            row.CreateCell(1).SetCellValue("value");
            row = first.CreateRow(1);
            row.CreateCell(0).SetCellValue("a");
            row.CreateCell(1).SetCellValue(1.5);
            // Row 2 has only column 1, so A3 stays empty and the used range is 3 x 2.
            first.CreateRow(2).CreateCell(1).SetCellValue(42);
            book.CreateSheet("Second").CreateRow(0).CreateCell(0).SetCellValue(7);
            using (FileStream stream = File.Create(path))
            {
                book.Write(stream);
            }
            return path;
        }

        /// <summary>
        /// Reads a written file with NPOI alone, independent of the handler.
        /// </summary>
        private static IWorkbook Open(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return WorkbookFactory.Create(stream);
            }
        }

        private static Sheet MakeSheet(string name)
        {
            Sheet sheet = new Sheet(2, 2) { Sheetname = name };
            // "12" is text here but is expected back as the number 12.
            sheet.InitTable(new[,] { { "x", "y" }, { "12", "text" } });
            return sheet;
        }

        [Theory]
        [InlineData("book.xlsx")]
        [InlineData("book.xls")]
        public void FileReaderReadsEverySheetOfAWorkbook(string name)
        {
            Sheet[] sheets = new FileReader(MakeWorkbook(name)).Cast<Sheet>().ToArray();

            Assert.Equal(new[] { "Данные", "Second" }, sheets.Select(q => q.Sheetname));
            Assert.Equal(3, sheets[0].Height);
            Assert.Equal(2, sheets[0].Width);
            // Numbers come back through double.ToString under the current culture, so the expected
            // 1.5 follows it too.
            Assert.Equal(new[] { "name", "value", "a", 1.5.ToString(), null, "42" },
                new[] { sheets[0][0, 0], sheets[0][0, 1], sheets[0][1, 0], sheets[0][1, 1], sheets[0][2, 0], sheets[0][2, 1] });
            Assert.Equal("7", sheets[1][0, 0]);
        }

        [Fact]
        public void FileReaderRethrowsForATextFileNamedXls()
        {
            string path = Path.Combine(folder, "text.xls");
            File.WriteAllText(path, "not a workbook");

            // The constructor itself must throw, before any enumeration.
            COMException e = Assert.Throws<COMException>(() => new FileReader(path));
            Assert.Equal("Файл не является таблицей Excel", e.Message);
        }

        [Fact]
        public void WriteTableMakesANewWorkbook()
        {
            string path = Path.Combine(folder, "new.xlsx");

            new InteropExcelHandler().WriteTable(MakeSheet("Result$"), path);

            // Looked up by name, since the new workbook also holds a default worksheet.
            ISheet written = Open(path).GetSheet("Result");
            Assert.Equal("x", written.GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal("y", written.GetRow(0).GetCell(1).StringCellValue);
            Assert.Equal(12, written.GetRow(1).GetCell(0).NumericCellValue);
            Assert.Equal("text", written.GetRow(1).GetCell(1).StringCellValue);
        }

        [Fact]
        public void WriteTableRenamesASheetWhoseNameIsTaken()
        {
            // An existing .xls file takes the Save path and keeps its format.
            string path = MakeWorkbook("existing.xls");
            Sheet sheet = MakeSheet("Second");

            new InteropExcelHandler().WriteTable(sheet, path);

            IWorkbook book = Open(path);
            // WriteTable writes the name it used back into the Sheet.
            Assert.Equal("Second_1", sheet.Sheetname);
            // The new sheet is appended after the existing ones.
            Assert.Equal(new[] { "Данные", "Second", "Second_1" }, Enumerable.Range(0, book.NumberOfSheets).Select(book.GetSheetName));
            // The clashing sheet keeps its own content.
            Assert.Equal(7, book.GetSheet("Second").GetRow(0).GetCell(0).NumericCellValue);
            Assert.Equal("text", book.GetSheet("Second_1").GetRow(1).GetCell(1).StringCellValue);
        }
    }
}
