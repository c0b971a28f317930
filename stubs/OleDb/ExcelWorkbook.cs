// Stand-in for Jet's Excel 8.0 driver (part of the System.Data.OleDb stand-in for Mono): reads the
// sheets of an .xls workbook with ExcelDataReader into tables as Jet shows them with
// "HDR=Yes;IMEX=1": a sheet is the table "Name$", the first row gives the column names, and
// every cell is text (an empty cell is DBNull).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ExcelDataReader;

namespace System.Data.OleDb
{
    internal static class ExcelWorkbook
    {
        public static List<JetTable> Read(string path, bool header)
        {
            List<JetTable> tables = new List<JetTable>();
            using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    List<object[]> rows = new List<object[]>();
                    while (reader.Read())
                    {
                        object[] cells = new object[reader.FieldCount];
                        for (int i = 0; i < cells.Length; i++)
                        {
                            cells[i] = CellText(reader.GetValue(i));
                        }
                        rows.Add(cells);
                    }
                    tables.Add(SheetTable(reader.Name, rows, header));
                }
                while (reader.NextResult());
            }
            return tables;
        }

        private static JetTable SheetTable(string sheetName, List<object[]> rows, bool header)
        {
            // Jet reads the used range: blank rows before and after it are not part of the table.
            while (rows.Count > 0 && IsBlank(rows[0]))
            {
                rows.RemoveAt(0);
            }
            while (rows.Count > 0 && IsBlank(rows[rows.Count - 1]))
            {
                rows.RemoveAt(rows.Count - 1);
            }

            int width = Math.Max(1, rows.Select(r => r.Length).DefaultIfEmpty(0).Max());

            // Jet quotes a sheet name that is not a plain word: 'My Sheet$'.
            string name = sheetName + "$";
            if (!sheetName.All(c => char.IsLetterOrDigit(c) || c == '_'))
            {
                name = "'" + name + "'";
            }

            JetTable table = new JetTable { Name = name };
            object[] names = header && rows.Count > 0 ? rows[0] : new object[0];
            for (int i = 0; i < width; i++)
            {
                // Jet names a column without a heading F1, F2, ... and turns '.' into '#'.
                string column = i < names.Length && names[i] is string ? ((string)names[i]).Replace('.', '#') : "F" + (i + 1);
                string unique = column;
                for (int n = 1; table.Columns.Contains(unique, StringComparer.OrdinalIgnoreCase); n++)
                {
                    unique = column + n;
                }
                table.Columns.Add(unique);
                table.Types.Add("TEXT");
            }

            foreach (object[] row in rows.Skip(header ? 1 : 0))
            {
                object[] cells = new object[width];
                for (int i = 0; i < width; i++)
                {
                    cells[i] = i < row.Length ? row[i] : DBNull.Value;
                }
                table.Rows.Add(cells);
            }
            return table;
        }

        /// <summary>IMEX=1: every value as text, an empty cell as DBNull.</summary>
        private static object CellText(object value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            return string.IsNullOrEmpty(text) ? (object)DBNull.Value : text;
        }

        private static bool IsBlank(object[] row)
        {
            return row.All(cell => cell == DBNull.Value);
        }
    }
}
