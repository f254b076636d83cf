/*
 * Opens a workbook and lets callers walk its sheets with foreach. The constructor tries
 * InteropExcelHandler first. On a COMException it picks an OLE DB handler by file extension, and
 * Map fills Sheets. MoveNext and Current then index Sheets through one shared position.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections;
using _Excel = Microsoft.Office.Interop.Excel;

namespace TableLib
{
    public class FileReader : IEnumerable, IEnumerator

    {
        private ITableHandler tableHandler;

        public string Path { get; private set; }

        private int position = -1;

        public FileReader(string path)
        {
            Path = path;
            try
            {
                tableHandler = new InteropExcelHandler();
                tableHandler.Map(path);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                // One fixed error message on a .xls path is rethrown instead of retried, and a
                // path with no '.' makes Substring throw ArgumentOutOfRangeException.
                if (e.Message == "Файл не является таблицей Excel" && path.Substring(path.LastIndexOf('.')) == ".xls") throw;
                switch (path.Substring(path.LastIndexOf('.')))
                {
                    case ".xls":
                        tableHandler = new OldXlsHandler();
                        break;
                    case ".xlsx":
                        tableHandler = new NewXlsxHandler();
                        break;
                }
                tableHandler.Map(path);
            }
        }

        public bool MoveNext()
        {
            position++;
            return (position < tableHandler.Sheets.Length);
        }
        public void Reset() {position = -1;}
        public object Current
        {
            get { return tableHandler.Sheets[position]; }
        }
        /// <summary>
        /// Returns itself, so position is shared and Reset must be called before enumerating a
        /// second time.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return this;
        }

    }
}
