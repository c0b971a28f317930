/*
 * Reads a product catalog from an Excel workbook through an OLE DB connection and turns its sheets
 * and rows into browser items. The constructor opens the workbook once and keeps each sheet that
 * has exactly three columns and at least one real row, together with its row count.
 * ExtractManufacturer and the collection search queue one sheet item per kept entry, while
 * ExtractSheet and FindInSheet queue one model item per matching row. CreateDataSheet rereads a
 * single row by its position to build a property sheet and the model file path. All database work
 * runs under one lock on a single shared connection, which the methods open and close around each
 * use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using ObjectBrowser.AccutransDll;
using ObjectBrowser.UserInterface;

namespace ObjectBrowser.BRALARA
{
    class BralaraCatalog : DataProvider<Item<BralaraCatalog>>
    {
        #region ownmembers

        /// <summary>
        /// Serializes use of the single shared _connection, so only one command runs on it at a
        /// time.
        /// </summary>
        private readonly object _syncRoot = new object(); // thread synchronization

        /// <summary>
        /// {0} receives the workbook path. HDR=Yes makes the first row the column names rather than
        /// data, IMEX=1 has the Jet provider read mixed-type columns as text, and Mode=Read opens
        /// the workbook read-only.
        /// </summary>
        const string _connectionstring = "Provider=Microsoft.Jet.OLEDB.4.0;Persist Security Info=False;Mode=Read;Data Source={0};Extended Properties=\"Excel 8.0;HDR=Yes;IMEX=1\"";

        OleDbConnection _connection = new OleDbConnection();
        /// <summary>
        /// Filled only in the constructor and read without the lock afterwards. Names are kept as
        /// the provider reports them and are placed verbatim inside brackets in every query. Counts
        /// exclude the header row.
        /// </summary>
        List<KeyValuePair<string, int>> _sheetData; // all sheetnames, with number of products.
        #endregion

        protected override string ThreadName
        {
            get { return "BRALARA"; }
        }


        public BralaraCatalog(string path)
            : base(path, "No version loaded")
        {
            lock (_syncRoot)
            {
                // The connection stays open through the whole sheet scan because IsEmptyCollection
                // runs its query on it without opening it.
                _connection.ConnectionString = String.Format(_connectionstring, path);
                _connection.Open();

                // The Tables schema has one row per sheet, and TABLE_NAME is the name used in the
                // bracketed queries.
                DataTable table = _connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                _sheetData = new List<KeyValuePair<string, int>>();
                int elemCount = 0; // count of items in the current sheet

                for (int i = 0; i < table.Rows.Count; ++i)
                {
                    // elemCount is overwritten on every call, so each pair stores that sheet's own
                    // count; for example, a header plus 12 product rows stores 12.
                    if (!IsEmptyCollection(table.Rows[i]["TABLE_NAME"].ToString(), ref elemCount))
                        _sheetData.Add(new KeyValuePair<string, int>(table.Rows[i]["TABLE_NAME"].ToString(), elemCount));
                }
                // Later methods reopen the connection on demand, so it must be closed here.
                _connection.Close();
            }
        }

        protected override Image CreateLogo()
        {

            // A copy, so that the image outlives the stream.
            using (Stream stream = GetType().Assembly.GetManifestResourceStream("ObjectBrowser.Resources.bralaralogo.jpg"))
            using (Image fromStream = Image.FromStream(stream))
            {
                return new Bitmap(fromStream);
            }
        }


        /// <summary>
        /// Queues one model per data row, reading the columns by position: 0 is the code, 1 is the
        /// name and 2 is the model file.
        /// </summary>
        public void ExtractSheet(string sheetname)
        {
            lock (_syncRoot)
            {
                _connection.Open();
                OleDbCommand command = new OleDbCommand("SELECT * FROM [" + sheetname + "];", _connection);
                OleDbDataReader reader = command.ExecuteReader();

                bool ok = true;
                // Zero-based data-row index with the header excluded; it must match the number of
                // rows CreateDataSheet skips to reach the same row.
                int Line = 0;

                while (ok && reader.Read())
                {
                    // FieldCount is fixed for the whole query, so either every row is queued or
                    // none are.
                    ok = (reader.FieldCount == 3);
                    if (ok)
                    {
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);

                        string name = values[1].ToString();
                        string id = values[0].ToString();
                        string modelFile = values[2].ToString();

                        AddToWorklist(new BralaraModel(this, Line, sheetname, name, id, modelFile));
                    }
                    ++Line;
                }
                reader.Close();
                _connection.Close();
            }
        }
        /// <summary>
        /// Uses only the list built by the constructor, so it needs neither the lock nor the
        /// connection. Sheets are queued in constructor order.
        /// </summary>
        public override void ExtractManufacturer()
        {
            foreach (KeyValuePair<string, int> pair in _sheetData)
                AddToWorklist(new BralaraSheet(this, pair.Key, pair.Value));
        }

        /// <summary>
        /// Treats a sheet as empty when the result does not have exactly three columns, when it has
        /// no rows, or when its only row has an empty first cell. Any exception counts as empty
        /// with count 0. The connection is not opened here, so a call made while it is closed ends
        /// in the catch branch.
        /// </summary>
        public override bool IsEmptyCollection(object identifier, ref int count)
        {
            lock (_syncRoot)
            {
                try
                {
                    OleDbCommand command = new OleDbCommand("SELECT * FROM [" + identifier.ToString () + "];", _connection);
                    OleDbDataReader reader = command.ExecuteReader();

                    if (reader.FieldCount != 3)
                    {
                        count = 0;
                        reader.Close();
                        return true;
                    }

                    object[] values = new object[reader.FieldCount];
                    count = 0;

                    while (reader.Read())
                    {
                        reader.GetValues(values);
                        ++count;
                    }
                    // values still holds the last row read. DBNull.ToString() returns an empty
                    // string, so a lone row with a null code also gives a count of 0.
                    if (count == 1 && values[0].ToString() == String.Empty)
                        count = 0;

                    reader.Close();
                    return (count == 0);
                }
                catch (Exception)
                {
                    count = 0;
                    return true;
                }
            }
        }


        /// <summary>
        /// An empty pattern queues the manufacturer root item. With searchCollections, sheet names
        /// are matched as substrings; otherwise every kept sheet is searched cell by cell through
        /// FindInSheet.
        /// </summary>
        public override void Find(string pattern, bool searchCollections)
        {
            if (0 == pattern.Length)
            {
                AddToWorklist(new Manufacturer<BralaraCatalog>(this));
                return;
            }

            if (searchCollections)
            {
                foreach (KeyValuePair<string, int> pair in _sheetData)
                {
                    // Lower-casing both sides makes the match case-insensitive; for example,
                    // pattern "sofa" matches a sheet named "Sofas$".
                    if (pair.Key.ToLower().Contains(pattern.ToLower()))
                    {
                        AddToWorklist(new BralaraSheet(this, pair.Key, pair.Value));
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<string, int> pair in _sheetData)
                    FindInSheet(pattern, pair.Key);
            }
        }

        public ItemDataSheet CreateDataSheet(string sheetname, int line)
        {
            ItemDataSheet props = null;
            lock (_syncRoot)
            {
                _connection.Open();
                try
                {
                    props = new ItemDataSheet();

                    // Column names are read from the schema so each value gets its header label; the
                    // schema lists the columns by name, and ORDINAL_POSITION (from 1) is their place in
                    // the row.
                    DataTable schema = _connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, sheetname });
                    string[] columnNames = new string[schema.Rows.Count];
                    for (int i = 0; i < schema.Rows.Count; ++i)
                        columnNames[Convert.ToInt32(schema.Rows[i]["ORDINAL_POSITION"]) - 1] = (string)(schema.Rows[i]["COLUMN_NAME"]);

                    OleDbCommand command = new OleDbCommand("SELECT * FROM[" + sheetname + "];", _connection);
                    OleDbDataReader reader = command.ExecuteReader();

                    for (int i = 0; i < line; ++i)
                        reader.Read();

                    reader.Read();
                    object[] values = new object[reader.FieldCount];
                    reader.GetValues(values);

                    // Labels come from columnNames by reader position, so the schema must report
                    // at least as many columns as the reader returns.
                    for (int i = 0; i < reader.FieldCount; ++i)
                        props.AddProperty(columnNames[i], values[i].ToString());

                    // For a Jet connection, DataSource is the workbook path. A workbook at
                    // D\book.xls whose last cell holds m.3ds gives D\m.3ds.
                    string modelfile = Path.GetDirectoryName(_connection.DataSource);
                    // Uses the last column, which for the three-column sheets kept by the
                    // constructor is the same cell as ModelFile.
                    modelfile = modelfile + "\\" + values[reader.FieldCount - 1].ToString();
                    props.AccutransModelData = new FileModelData(modelfile, InType._3DSTUDIO);
                    reader.Close();
                }
                finally
                {
                    // Also when reading fails, so that later calls can open the connection again.
                    _connection.Close();
                }
            }
            return props;
        }

        #region private Helpers
        /// <summary>
        /// Queues a model for each row in which any cell contains the pattern as a substring.
        /// </summary>
        void FindInSheet(string pattern, string sheetname)
        {
            // Find All field in Sheet
            lock (_syncRoot)
            {
                _connection.Open();
                try
                {
                    DataTable schema = _connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, sheetname });
                    string[] columnNames = new string[schema.Rows.Count];
                    for (int i = 0; i < schema.Rows.Count; ++i)
                    {
                        string name = schema.Rows[i]["COLUMN_NAME"].ToString ();
                        // OLE DB binds ? placeholders by position, so every column needs its own
                        // parameter even though all of them carry the same value.
                        columnNames[i] = "[" + name + "] LIKE ?";
                    }
                    // Columns Code, Name and File give "[Code] LIKE ? OR [Name] LIKE ? OR [File]
                    // LIKE ?". Aggregate throws on a sheet with no columns, and the finally block
                    // still closes the connection.
                    string allcolumns = columnNames.Aggregate((full, appended) => full + " OR " + appended);

                    OleDbCommand command = new OleDbCommand("SELECT * FROM [" + sheetname + "] WHERE " + allcolumns + ";", _connection);
                    for (int i = 0; i < columnNames.Length; ++i)
                        command.Parameters.AddWithValue("@p" + i, "%" + pattern + "%");

                    // The whole sheet, so that each found row keeps its position in it.
                    List<string> sheetRows = new List<string>();
                    using (OleDbDataReader all = new OleDbCommand("SELECT * FROM [" + sheetname + "];", _connection).ExecuteReader())
                    {
                        while (all.Read())
                        {
                            object[] values = new object[all.FieldCount];
                            all.GetValues(values);
                            // The tab-joined text of each row is the key later used to find a
                            // matching row's position.
                            sheetRows.Add(string.Join("\t", values));
                        }
                    }
                    OleDbDataReader reader = command.ExecuteReader();

                    // Line counts only the matching rows; each model gets its row in the whole sheet,
                    // as CreateDataSheet reads it.
                    int Line = 0;
                    while (reader.Read())
                    {
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);

                        // Safe to index 0 to 2 because only three-column sheets are kept in
                        // _sheetData.
                        string name = values[1].ToString();
                        string id = values[0].ToString();
                        string modelFile = values[2].ToString();

                        // IndexOf returns the first identical row, so duplicate rows all get the
                        // position of the first one.
                        BralaraModel smodel = new BralaraModel(this, sheetRows.IndexOf(string.Join("\t", values)), sheetname, name, id, modelFile);

                        AddToWorklist(smodel);
                        ++Line;
                    }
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

    }
}
