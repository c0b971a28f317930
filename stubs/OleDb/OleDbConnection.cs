// Stand-in for System.Data.OleDb.OleDbConnection (part of the System.Data.OleDb stand-in for Mono,
// where the framework's class throws and there is no Jet engine): a Jet connection string names an
// .xls workbook (Extended Properties "Excel 8.0;HDR=Yes;IMEX=1") or an .mdb database; Open loads
// its tables into an in-memory SQLite database on which the commands run.
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : IDisposable
    {
        private readonly List<OleDbDataReader> _readers = new List<OleDbDataReader>();
        private JetFile _file;
        private SqliteConnection _database;
        private bool _open;

        public string ConnectionString { get; set; }

        /// <summary>The "Data Source" of the connection string, as written there.</summary>
        public string DataSource
        {
            get { return Setting("Data Source") ?? ""; }
        }

        public void Open()
        {
            if (_open)
            {
                throw new InvalidOperationException("The connection is already open.");
            }

            // Windows paths open as they do there: '\' is a directory separator.
            string path = DataSource.Replace('\\', '/');
            string[] extended = (Setting("Extended Properties") ?? "").Split(';').Select(p => p.Trim()).ToArray();
            bool excel = extended.Any(p => p.StartsWith("Excel", StringComparison.OrdinalIgnoreCase))
                || path.EndsWith(".xls", StringComparison.OrdinalIgnoreCase);
            bool header = !extended.Contains("HDR=No", StringComparer.OrdinalIgnoreCase);

            JetFile file = JetFile.Load(path, excel, header);

            // The database stays with the connection while the file is unchanged.
            if (file != _file)
            {
                if (_database != null)
                {
                    _database.Dispose();
                }
                _database = file.CreateDatabase();
                _file = file;
            }
            _open = true;
        }

        /// <summary>Closes the connection and every reader still open on it.</summary>
        public void Close()
        {
            OleDbDataReader[] readers;
            lock (_readers)
            {
                readers = _readers.ToArray();
            }
            foreach (OleDbDataReader reader in readers)
            {
                reader.Close();
            }
            _open = false;
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(null, this);
        }

        /// <summary>
        /// OleDbSchemaGuid.Tables: a TABLE_NAME row per table, by name. OleDbSchemaGuid.Columns: a
        /// TABLE_NAME, COLUMN_NAME, ORDINAL_POSITION (from 1) row per column, listed by column name
        /// as Jet lists them. restrictions as in OLE DB:
        /// { catalog, schema, table, column or table type }; null means any.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            JetFile file = OpenFile;
            string tableName = restrictions != null && restrictions.Length > 2 ? restrictions[2] as string : null;
            string columnName = restrictions != null && restrictions.Length > 3 ? restrictions[3] as string : null;
            IEnumerable<JetTable> tables = file.Tables
                .Where(t => tableName == null || string.Equals(t.Name, tableName, StringComparison.OrdinalIgnoreCase))
                .OrderBy(t => t.Name, StringComparer.OrdinalIgnoreCase);

            DataTable result = new DataTable();
            result.Columns.Add("TABLE_NAME", typeof(string));
            if (schema == OleDbSchemaGuid.Tables)
            {
                result.TableName = "Tables";
                foreach (JetTable table in tables)
                {
                    result.Rows.Add(table.Name);
                }
            }
            else if (schema == OleDbSchemaGuid.Columns)
            {
                result.TableName = "Columns";
                result.Columns.Add("COLUMN_NAME", typeof(string));
                result.Columns.Add("ORDINAL_POSITION", typeof(long));
                foreach (JetTable table in tables)
                {
                    foreach (string column in table.Columns.OrderBy(c => c, StringComparer.OrdinalIgnoreCase))
                    {
                        if (columnName == null || string.Equals(column, columnName, StringComparison.OrdinalIgnoreCase))
                        {
                            result.Rows.Add(table.Name, column, (long)table.Columns.IndexOf(column) + 1);
                        }
                    }
                }
            }
            else
            {
                throw new ArgumentException("Schema rowset " + schema + " is not supported.");
            }
            return result;
        }

        public void Dispose()
        {
            Close();
            if (_database != null)
            {
                _database.Dispose();
                _database = null;
                _file = null;
            }
        }

        /// <summary>The file's tables; the connection must be open.</summary>
        internal JetFile OpenFile
        {
            get
            {
                RequireOpen();
                return _file;
            }
        }

        internal SqliteConnection Database
        {
            get
            {
                RequireOpen();
                return _database;
            }
        }

        internal void Opened(OleDbDataReader reader)
        {
            lock (_readers)
            {
                _readers.Add(reader);
            }
        }

        internal void Closed(OleDbDataReader reader)
        {
            lock (_readers)
            {
                _readers.Remove(reader);
            }
        }

        private void RequireOpen()
        {
            if (!_open)
            {
                throw new InvalidOperationException("The connection is not open.");
            }
        }

        private string Setting(string key)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = ConnectionString ?? "";
            object value;
            return builder.TryGetValue(key, out value) ? value as string : null;
        }
    }
}
