/*
 * Reads a workbook's sheets through Map and writes one sheet out.
 */
namespace TableLib
{
    public interface ITableHandler
    {
        TableLib.Sheet[] Sheets { get; }
        void Map(string path);
        void WriteTable(TableLib.Sheet sheet,string path);
    }
}
