/*
 * Reads and writes legacy .xls workbooks with the ACE OLE DB provider in Excel 8.0 mode, with each
 * worksheet acting as a SQL table. Map keeps whole-sheet names from the schema, counts each one's
 * rows, and copies all cells as strings into a Sheet, with the worksheet's first row as row 0.
 * WriteTable builds a CREATE TABLE from row 0 and the column types, retries when the name is
 * taken, and inserts each remaining row.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Text;
using _Excel = Microsoft.Office.Interop.Excel;

namespace TableLib
{
    public class OldXlsHandler : ITableHandler
    {


        /// <summary>
        /// Holds one slot per schema table during Map; the null slots for skipped names are removed
        /// at the end.
        /// </summary>
        private Sheet[] sheets;
        

        public Sheet[] Sheets { get { return sheets; } }

        public void Map(string path)
        {
            // Excel 8.0 selects the .xls format, HDR=No keeps the first row as data, and IMEX=1
            // asks for mixed columns to be read as text.
            string connectionString = $@"Provider=Microsoft.Ace.OLEDB.12.0;Data Source={path};Extended Properties=""Excel 8.0;HDR=No;IMEX=1""";
            using (OleDbConnection connection = new OleDbConnection(connectionString))
            {
                connection.Open();
                DataTable schemaTable = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                if (schemaTable != null)
                {
                    int sheetNum = schemaTable.Rows.Count;
                    sheets = new Sheet[sheetNum];
                    for (int i = 0; i < sheetNum; i++)
                    {
                        using (OleDbCommand command = new OleDbCommand())
                        {
                            
                            string tableName = schemaTable.Rows[i]["TABLE_NAME"].ToString();
                            // Keeps only names whose first '$' ends them, such as "Sheet1$" or the
                            // quoted "'My Sheet$'". Range names like "Sheet1$A1:B2" are skipped.
                            if(tableName.IndexOf('$') != tableName.Length - 1 && tableName.IndexOf("$'") != tableName.Length - 2)
                            {
                                // A name with no '$' at all, such as a defined name, also fails
                                // both tests and is skipped, leaving its slot null.
                                continue;//не берём ислючения
                            }
                            command.CommandText = $@"SELECT COUNT(*) FROM [{tableName}]";
                            command.Connection = connection;
                            // Because of HDR=No, COUNT(*) gives the number of worksheet rows
                            // including the first, and that count sets how many times the reader
                            // advances.
                            int height = (int)command.ExecuteScalar();
                            command.CommandText = $@"SELECT * FROM [{tableName}]";
                            command.Connection = connection;

                            using (OleDbDataReader reader = command.ExecuteReader())
                            {
                                // Width comes from the reader's column count; the Height setter
                                // ignores 0, so an empty sheet stays at 0 rows.
                                sheets[i] = new Sheet(height, reader.FieldCount);
                                sheets[i].InitTable();
                                sheets[i].Sheetname = tableName;
                                for (int h = 0; h < sheets[i].Height; h++)
                                {
                                    reader.Read();
                                    for (int w = 0; w < sheets[i].Width; w++)
                                    {
                                        // Tries string first, then double. Any other value, such as
                                        // a date, is kept as text, and an empty cell stays null.
                                        try
                                        {
                                            sheets[i][h, w] = reader.GetString(w);
                                        }
                                        catch (InvalidCastException)
                                        {
                                            try
                                            {
                                                sheets[i][h, w] = reader.GetDouble(w).ToString();
                                            }
                                            catch (InvalidCastException)
                                            {
                                                if (!reader.IsDBNull(w)) sheets[i][h, w] = reader.GetValue(w).ToString();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Compacts the array so Sheets lists only the sheets actually read, in schema
                    // order.
                    this.sheets = this.sheets.Where(q => q != null).ToArray();
                }
            }
        }

        public void WriteTable(Sheet sheet, string path)
        {
            // HDR=Yes makes the created table take its first row as column names, and
            // Mode=ReadWrite opens the file for writing.
            string connectionString = $@"Provider=Microsoft.Ace.OLEDB.12.0;Data Source={path};Mode=ReadWrite;Extended Properties=""Excel 8.0;HDR=Yes;""";
            using (OleDbConnection connection = new OleDbConnection(connectionString))
            {
                connection.Open();
                string columns = "";
                for (int i = 0; i < sheet.Width; i++)
                {
                    // Empty header cells are renamed in the sheet itself, so the caller's row 0
                    // changes; a null third header becomes null2.
                    if (sheet[0, i] == null) sheet[0, i] = "null" + i;
                    // A column is FLOAT only if every data row parses as a double, otherwise STRING.
                    // Two columns give ", [A] FLOAT, [B] STRING" before the leading comma is cut.
                    columns += $@", [{sheet[0, i] ?? ("null" + i)}] " + (sheet.Height > 1 && Enumerable.Range(1, sheet.Height - 1).All(h => Double.TryParse(sheet[h, i], out double m)) ? "FLOAT" : "STRING");
                }
                // For two columns this gives "( [A] FLOAT, [B] STRING)", with the space after the
                // cut comma kept.
                columns = $@"({columns.Substring(1)})";
                int errorCode = 0;
                OleDbCommand command;
                // Saved so suffixes always go onto the first name: a second clash yields name_2,
                // not name_1_2.
                string initialSheetname = sheet.Sheetname;
                // A taken name (error 3010, table already exists) retries CREATE TABLE as name_1,
                // name_2 and so on, renaming the sheet each time. Any other failure is thrown.
                do
                {
                    try
                    {
                        // Removing '$' turns a name read by Map, like "Sheet1$", into "Sheet1",
                        // and the first retry uses "Sheet1_1".
                        command = new OleDbCommand($@"CREATE TABLE [{sheet.Sheetname.Replace("$", "")}] " + columns, connection);
                        command.ExecuteNonQuery();
                        errorCode = 0;
                    }
                    catch (OleDbException e) when (e.Errors.Count > 0 && e.Errors[0].SQLState == "3010")
                    {
                        errorCode++;
                        // The renamed Sheetname stays after the call, so the caller can read the
                        // table name actually used.
                        sheet.Sheetname = initialSheetname + '_' + errorCode;
                    }
                } while (errorCode != 0);
                // Strips the type words, leaving a bare column list for INSERT such as "( [A],
                // [B])".
                columns = columns.Replace("] STRING", "]").Replace("] FLOAT", "]");
                // Starts at 1 because row 0 was used for the header, so a sheet of height 1 leaves
                // the new table empty.
                for (int i = 1; i < sheet.Height; i++)
                {
                    string values = "";
                    command = new OleDbCommand("", connection);
                    for (int k = 0; k < sheet.Width; k++)
                    {
                        values += ", ?";
                        // "?" placeholders are bound by position, so the names p0, p1 only label
                        // them; null cells are sent as empty strings.
                        command.Parameters.AddWithValue("p" + k, sheet[i, k] ?? "");
                    }
                    values = $@"({values.Substring(1)})";
                    command.CommandText = $@"INSERT INTO [{sheet.Sheetname.Replace("$", "")}] " + columns + " Values " + values;
                    command.ExecuteNonQuery();
                }

            }
        }
    }
}
