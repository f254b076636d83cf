/*
 * Holds one worksheet as a named grid of strings. The size is set first, then InitTable allocates
 * or copies the grid that the indexer reads and writes.
 */
using _Excel = Microsoft.Office.Interop.Excel;

namespace TableLib
{
    public class Sheet
    {
        private string[,] table;
        private int height, width;

        public Sheet(int height, int width)
        {
            Height = height;
            Width = width;
        }

        public int Height
        {
            get
            {
                return height;
            }
            set
            {
                // Zero or negative values are ignored here and in Width, so the size keeps its
                // previous value, which is 0 for a new sheet.
                if (value > 0) height = value;
            }
        }
        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                if (value > 0) width = value;
            }
        }
        public string Sheetname { get; set; }

        /// <summary>
        /// Must run before the indexer is used, because the indexer otherwise hits a null array; it
        /// returns false instead of throwing if allocation fails.
        /// </summary>
        public bool InitTable()
        {
            try
            {
                table = new string[Height, Width];
                return true;
            }
            catch
            {
                return false;
            }
        }
        public bool InitTable(string[,] table)
        {
            Height = table.GetLength(0);
            Width = table.GetLength(1);
            try
            {
                this.table = (string[,])table.Clone();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public string this[int h, int w]
        {
            get
            {
                return table[h, w];
            }
            set
            {
                table[h, w] = value;
            }
        }
        /// <summary>
        /// Hands out the live array, so writes through it change the sheet, and storing a
        /// non-string throws ArrayTypeMismatchException.
        /// </summary>
        public static explicit operator object[,] (Sheet sheet)
        {
            return sheet.table;
        }
    }
}
