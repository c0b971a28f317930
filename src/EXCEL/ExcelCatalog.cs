/*
 * Exposes an Excel workbook read through the Jet OLE DB provider as a catalogue: the constructor
 * records each non-empty sheet with its row count, sheets become ExcelSheet items and rows become
 * ExcelModel items added to the worklist, and CreateDataSheet reads one row again by its position
 * to build its properties and model path. Find either matches sheet names or runs a LIKE query
 * over every column of every sheet. All queries share one connection; each operation opens and
 * closes it while holding _syncRoot, except IsEmptyCollection, which uses the connection as the
 * constructor left it open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.IO;
using System.Linq;
using ObjectBrowser.AccutransDll;

namespace ObjectBrowser.EXCEL
{
    internal class ExcelCatalog : DataProvider<Item<ExcelCatalog>>
    {
        #region Constants
        /// <summary>
        /// {0} takes the workbook path; HDR=Yes makes the first row the column names, so data rows
        /// count from 0 after it, and IMEX=1 reads mixed-type columns as text.
        /// </summary>
        private const string _connectionstring = "Provider=Microsoft.Jet.OLEDB.4.0;Persist Security Info=False;Mode=Read;Data Source={0};Extended Properties=\"Excel 8.0;HDR=Yes;IMEX=1\"";
        #endregion

        #region data members
        // sheet names with their number of rows
        protected List<KeyValuePair<string, int>> _sheetData;
        protected ExcelDbData _dbData;
        private readonly object _syncRoot = new object();
        protected OleDbConnection _connection = new OleDbConnection();
        #endregion

        #region methods

        #region constructor
        public ExcelCatalog(string path, ExcelDbData dbData)
            : base(path, "No version loaded", dbData.dbName)
        {
            lock (_syncRoot)
            {
                _dbData = dbData;
                _connection.ConnectionString = string.Format(_connectionstring, path);
                _connection.Open();

                // Each sheet in the schema table is probed by IsEmptyCollection, which sets count;
                // only sheets with at least one data row are kept, with that count.
                DataTable tables = _connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                _sheetData = new List<KeyValuePair<string, int>>();

                int count = 0;
                for (int i = 0; i < tables.Rows.Count; i++)
                {
                    if (!IsEmptyCollection(tables.Rows[i]["TABLE_NAME"].ToString(), ref count))
                    {
                        _sheetData.Add(new KeyValuePair<string, int>(tables.Rows[i]["TABLE_NAME"].ToString(), count));
                    }
                }

                _connection.Close();
            }
        }
        #endregion

        #region public
        /// <summary>
        /// sheetRows, when given, holds every row of the sheet (its values joined by tabs), so that
        /// a row of a filtered reader gets its position in the whole sheet.
        /// </summary>
        public void CreateModelObjectsByReader(OleDbDataReader reader, string sheetname, List<string> sheetRows = null)
        {
            // Rows are read only if all three configured columns fall below columnCount, and
            // reading stops when the reader's field count differs from columnCount; that count is
            // the same for every row, so either all rows become models or none do.
            bool valid = _dbData.modelNameColumnNum < _dbData.columnCount
                && _dbData.modelCodeColumnNum < _dbData.columnCount
                && _dbData.modelFileColumnNum < _dbData.columnCount;

            // Counts every row read from 0, and is the sheet position when no sheetRows are given.
            int line = 0;
            while (valid && reader.Read())
            {
                valid &= reader.FieldCount == _dbData.columnCount;
                if (valid)
                {
                    object[] values = new object[reader.FieldCount];
                    reader.GetValues(values);

                    string name = values[_dbData.modelNameColumnNum].ToString();
                    string code = values[_dbData.modelCodeColumnNum].ToString();
                    string file = values[_dbData.modelFileColumnNum].ToString();

                    // The row's position in the sheet is later used by CreateDataSheet to find the
                    // row again.
                    int sheetLine = sheetRows == null ? line : sheetRows.IndexOf(string.Join("\t", values));
                    // With sheetRows the position is the first row whose tab-joined values match,
                    // so identical rows share the first one's index, and a row not found gives -1.
                    AddToWorklist(new ExcelModel(this, sheetLine, sheetname, name, code, file));
                }
                line++;
            }
        }

        public void ExtractSheet(string sheetname)
        {
            lock (_syncRoot)
            {
                _connection.Open();

                OleDbCommand command = new OleDbCommand("SELECT * FROM [" + sheetname + "];", _connection);
                OleDbDataReader reader = command.ExecuteReader();
                CreateModelObjectsByReader(reader, sheetname);
                reader.Close();

                _connection.Close();
            }
        }

        /// <summary>
        /// Runs on _connection without opening it; the constructor calls it while the connection is
        /// open. Any exception, e.g. for an unknown sheet, reports the sheet as empty with count 0.
        /// </summary>
        public override bool IsEmptyCollection(object identifier, ref int count)
        {
            lock (_syncRoot)
            {
                try
                {
                    OleDbCommand command = new OleDbCommand("SELECT * FROM [" + identifier.ToString() + "];", _connection);
                    OleDbDataReader reader = command.ExecuteReader();
                    object[] values = new object[reader.FieldCount];

                    count = 0;
                    // After the loop values holds the last row read, which is the only row when
                    // count is 1.
                    while (reader.Read())
                    {
                        reader.GetValues(values);
                        count++;
                    }

                    // a single row with an empty first cell counts as an empty sheet
                    if (count == 1 && values[0].ToString() == string.Empty)
                    {
                        count = 0;
                    }

                    reader.Close();
                    return count == 0;
                }
                catch (Exception)
                {
                    count = 0;
                    return true;
                }
            }
        }

        public void CreateSheetObjectBySheetdata(KeyValuePair<string, int> sheet)
        {
            AddToWorklist(new ExcelSheet(this, sheet.Key, sheet.Value));
        }

        /// <summary>
        /// An empty pattern adds one Manufacturer item for the whole catalogue; otherwise
        /// searchCollections picks a case-insensitive substring match on sheet names or a row
        /// search in every sheet.
        /// </summary>
        public override void Find(string pattern, bool searchCollections)
        {
            if (pattern.Length == 0)
            {
                AddToWorklist(new Manufacturer<ExcelCatalog>(this));
                return;
            }

            if (searchCollections)
            {
                foreach (KeyValuePair<string, int> sheet in _sheetData)
                {
                    if (sheet.Key.ToLower().Contains(pattern.ToLower()))
                    {
                        CreateSheetObjectBySheetdata(sheet);
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<string, int> sheet in _sheetData)
                {
                    FindInSheet(pattern, sheet.Key);
                }
            }
        }

        public ItemDataSheet CreateDataSheet(string sheetname, int line)
        {
            ItemDataSheet result = null;

            lock (_syncRoot)
            {
                _connection.Open();
                try
                {
                    result = new ItemDataSheet();

                    DataTable columns = _connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns,
                        new object[] { null, null, sheetname, null });

                    string[] columnNames = new string[columns.Rows.Count];
                    for (int i = 0; i < columns.Rows.Count; i++)
                    {
                        // The schema lists the columns by name; ORDINAL_POSITION (from 1) is their
                        // place in the row.
                        columnNames[Convert.ToInt32(columns.Rows[i]["ORDINAL_POSITION"]) - 1] = (string)columns.Rows[i]["COLUMN_NAME"];
                    }

                    OleDbCommand command = new OleDbCommand("SELECT * FROM[" + sheetname + "];", _connection);
                    OleDbDataReader reader = command.ExecuteReader();

                    // skip to the requested line
                    for (int i = 0; i < line; i++)
                    {
                        reader.Read();
                    }
                    reader.Read();

                    object[] values = new object[reader.FieldCount];
                    reader.GetValues(values);

                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        result.AddProperty(columnNames[i], values[i].ToString());
                    }

                    string modelPath = Path.GetDirectoryName(_connection.DataSource);
                    modelPath = modelPath + "\\" + values[_dbData.modelFileColumnNum].ToString();

                    // With dataformat 1 the file goes through ArchlineXP.ConvertSkpTo3DS and the
                    // returned path is used; either way the model data is declared as 3DS input.
                    if (_dbData.dataformat == 1)
                    {
                        modelPath = ArchlineXP.ConvertSkpTo3DS(modelPath);
                    }

                    result.AccutransModelData = new FileModelData(modelPath, InType._3DSTUDIO);

                    reader.Close();
                }
                finally
                {
                    // Also when reading fails, so that later calls can open the connection again.
                    _connection.Close();
                }
            }

            return result;
        }

        public override void ExtractManufacturer()
        {
            foreach (KeyValuePair<string, int> sheet in _sheetData)
            {
                CreateSheetObjectBySheetdata(sheet);
            }
        }

        public override string GetLogoPath()
        {
            return _dbData.logoImagePath;
        }
        #endregion

        #region private
        /// <summary>
        /// One condition per column, e.g. columns Name and Code give "[Name] LIKE ? OR [Code] LIKE
        /// ?", with one "%pattern%" value added per ?; OLE DB binds ? parameters by order, so their
        /// names don't matter.
        /// </summary>
        private void FindInSheet(string pattern, string sheetname)
        {
            lock (_syncRoot)
            {
                _connection.Open();
                try
                {
                    DataTable columns = _connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns,
                        new object[] { null, null, sheetname, null });

                    string[] conditions = new string[columns.Rows.Count];
                    for (int i = 0; i < columns.Rows.Count; i++)
                    {
                        string columnName = columns.Rows[i]["COLUMN_NAME"].ToString();
                        conditions[i] = "[" + columnName + "] LIKE ?";
                    }

                    string condition = conditions.Aggregate((full, appended) => full + " OR " + appended);

                    OleDbCommand command = new OleDbCommand("SELECT * FROM [" + sheetname + "] WHERE " + condition + ";", _connection);
                    for (int i = 0; i < conditions.Length; i++)
                    {
                        command.Parameters.AddWithValue("@p" + i, "%" + pattern + "%");
                    }

                    // The whole sheet, so that each found row keeps its position in it.
                    List<string> sheetRows = new List<string>();
                    using (OleDbDataReader all = new OleDbCommand("SELECT * FROM [" + sheetname + "];", _connection).ExecuteReader())
                    {
                        while (all.Read())
                        {
                            object[] values = new object[all.FieldCount];
                            all.GetValues(values);
                            sheetRows.Add(string.Join("\t", values));
                        }
                    }

                    OleDbDataReader reader = command.ExecuteReader();
                    CreateModelObjectsByReader(reader, sheetname, sheetRows);
                    reader.Close();
                }
                finally
                {
                    // Also when reading fails, so that later calls can open the connection again.
                    _connection.Close();
                }
            }
        }
        #endregion

        #region overriding methods
        /// <summary>
        /// Returns null when the logo file can't be loaded.
        /// </summary>
        protected override Image CreateLogo()
        {
            Image logo = null;
            try
            {
                logo = Image.FromFile(_dbData.logoImagePath);
            }
            catch (Exception)
            {
            }
            return logo;
        }
        #endregion

        #endregion
    }
}
