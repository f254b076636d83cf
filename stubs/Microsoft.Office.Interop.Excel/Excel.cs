// Stand-in for Microsoft.Office.Interop.Excel, Excel's COM interop, which cannot run here. It holds
// only the members that TableLib's InteropExcelHandler calls, with the names and shapes of Excel's
// interop, and does the work on the real file through NPOI: HSSF for .xls, XSSF for .xlsx. Where
// Excel would fail, it throws a COMException. A new workbook is saved in the format that its file
// name's extension gives.
using NPOI.HSSF.UserModel;
using NPOI.SS;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit() { }
    }

    public class Workbooks
    {
        /// <summary>
        /// Reads the whole file, so nothing stays open until Close.
        /// </summary>
        public Workbook Open(string Filename)
        {
            try
            {
                using (FileStream stream = File.OpenRead(Filename))
                {
                    return new Workbook(WorkbookFactory.Create(stream), Filename);
                }
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// A new workbook holds one empty worksheet, as Excel's does.
        /// </summary>
        public Workbook Add()
        {
            Workbook workbook = new Workbook(new XSSFWorkbook(), null);
            workbook.Worksheets.Add(null);
            return workbook;
        }
    }

    public class Workbook
    {
        internal IWorkbook Book;
        private string path;

        internal Workbook(IWorkbook book, string path)
        {
            Book = book;
            this.path = path;
            Worksheets = new Sheets(this);
        }

        public Sheets Worksheets { get; }

        public void Save()
        {
            using (FileStream stream = File.Create(path))
            {
                Book.Write(stream);
            }
        }

        public void SaveAs(object Filename)
        {
            path = (string)Filename;
            // Copies every worksheet's used range into a workbook of the format that the name asks for.
            if ((Book is HSSFWorkbook) != path.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
            {
                IWorkbook book = Book is HSSFWorkbook ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
                for (int i = 0; i < Book.NumberOfSheets; i++)
                {
                    Range used = new Worksheet(Book.GetSheetAt(i)).UsedRange;
                    new Range(book.CreateSheet(Book.GetSheetName(i)), used.Row, used.Column, used.Rows, used.Columns).Value2 = used.Value2;
                }
                Book = book;
            }
            Save();
        }

        public void Close(object SaveChanges)
        {
            if ((bool)SaveChanges) Save();
        }
    }

    /// <summary>
    /// The worksheets of a workbook, counted from 1.
    /// </summary>
    public class Sheets
    {
        private readonly Workbook workbook;

        internal Sheets(Workbook workbook)
        {
            this.workbook = workbook;
        }

        public int Count { get { return workbook.Book.NumberOfSheets; } }

        public object this[object Index]
        {
            get { return new Worksheet(workbook.Book.GetSheetAt((int)Index - 1)); }
        }

        /// <summary>
        /// Adds a worksheet named Sheet and the first free number, right after the given one.
        /// </summary>
        public object Add(object After)
        {
            IWorkbook book = workbook.Book;
            int number = book.NumberOfSheets + 1;
            while (book.GetSheet("Sheet" + number) != null) number++;
            ISheet sheet = book.CreateSheet("Sheet" + number);
            if (After != null) book.SetSheetOrder(sheet.SheetName, book.GetSheetIndex(((Worksheet)After).Sheet) + 1);
            return new Worksheet(sheet);
        }
    }

    public class Worksheet
    {
        internal readonly ISheet Sheet;

        internal Worksheet(ISheet sheet)
        {
            Sheet = sheet;
        }

        /// <summary>
        /// A name that another worksheet has, in any case, or that Excel does not allow, is refused.
        /// </summary>
        public string Name
        {
            get { return Sheet.SheetName; }
            set
            {
                try
                {
                    Sheet.Workbook.SetSheetName(Sheet.Workbook.GetSheetIndex(Sheet), value);
                }
                catch (ArgumentException e)
                {
                    throw new COMException(e.Message);
                }
            }
        }

        /// <summary>
        /// All the cells of the worksheet, from A1.
        /// </summary>
        public Range Cells
        {
            get
            {
                SpreadsheetVersion version = Sheet is HSSFSheet ? SpreadsheetVersion.EXCEL97 : SpreadsheetVersion.EXCEL2007;
                return new Range(Sheet, 0, 0, version.MaxRows, version.MaxColumns);
            }
        }

        /// <summary>
        /// The smallest block that holds every cell in use; A1 alone on an empty worksheet.
        /// </summary>
        public Range UsedRange
        {
            get
            {
                int firstRow = -1, lastRow = 0, firstColumn = int.MaxValue, lastColumn = 0;
                foreach (IRow row in Sheet)
                {
                    if (row.FirstCellNum < 0) continue;
                    if (firstRow < 0) firstRow = row.RowNum;
                    lastRow = row.RowNum;
                    firstColumn = Math.Min(firstColumn, row.FirstCellNum);
                    lastColumn = Math.Max(lastColumn, row.LastCellNum - 1);
                }
                if (firstRow < 0) return new Range(Sheet, 0, 0, 1, 1);
                return new Range(Sheet, firstRow, firstColumn, lastRow - firstRow + 1, lastColumn - firstColumn + 1);
            }
        }
    }

    /// <summary>
    /// A block of cells; Row and Column are counted from 0 here.
    /// </summary>
    public class Range
    {
        private readonly ISheet sheet;
        internal readonly int Row, Column, Rows, Columns;

        internal Range(ISheet sheet, int row, int column, int rows, int columns)
        {
            this.sheet = sheet;
            Row = row;
            Column = column;
            Rows = rows;
            Columns = columns;
        }

        public Range get_Resize(object RowSize, object ColumnSize)
        {
            return new Range(sheet, Row, Column, (int)RowSize, (int)ColumnSize);
        }

        /// <summary>
        /// A single cell's value, or an object[,] counted from 1: a number as double, text as
        /// string, an empty cell null. Text that reads as a number is stored as the number, as
        /// Excel does.
        /// </summary>
        public object Value2
        {
            get
            {
                if (Rows == 1 && Columns == 1) return GetValue(sheet.GetRow(Row)?.GetCell(Column));
                object[,] values = (object[,])Array.CreateInstance(typeof(object), new[] { Rows, Columns }, new[] { 1, 1 });
                for (int r = 0; r < Rows; r++)
                    for (int c = 0; c < Columns; c++)
                        values[r + 1, c + 1] = GetValue(sheet.GetRow(Row + r)?.GetCell(Column + c));
                return values;
            }
            set
            {
                Array values = value as Array ?? new[,] { { value } };
                for (int r = 0; r < Rows; r++)
                {
                    IRow row = sheet.GetRow(Row + r) ?? sheet.CreateRow(Row + r);
                    for (int c = 0; c < Columns; c++)
                    {
                        ICell cell = row.CreateCell(Column + c);
                        object item = values.GetValue(values.GetLowerBound(0) + r, values.GetLowerBound(1) + c);
                        if (item is string text && double.TryParse(text, out double number)) item = number;
                        if (item is double d) cell.SetCellValue(d);
                        else if (item is bool b) cell.SetCellValue(b);
                        else if (item != null) cell.SetCellValue(item.ToString());
                    }
                }
            }
        }

        private static object GetValue(ICell cell)
        {
            if (cell == null) return null;
            switch (cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType)
            {
                case CellType.Numeric:
                    return cell.NumericCellValue;
                case CellType.String:
                    return cell.StringCellValue;
                case CellType.Boolean:
                    return cell.BooleanCellValue;
                default:
                    return null;
            }
        }
    }
}
