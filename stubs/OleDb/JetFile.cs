// Stand-in for the Jet engine's view of one data file (part of the System.Data.OleDb stand-in for
// Mono): the tables read from an .xls workbook (ExcelWorkbook) or an .mdb database
// (AccessDatabase), kept per file path and write time, and copied into an in-memory SQLite
// database on which the callers' SQL runs.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>One table: column names in table order, their SQLite types, and the rows.</summary>
    internal sealed class JetTable
    {
        public string Name;
        public List<string> Columns = new List<string>();

        /// <summary>
        /// Declared SQLite type of each column; Mono.Data.Sqlite hands values back by it
        /// (INT: Int32, DOUBLE: Double, BOOLEAN: Boolean, TEXT: String, ...).
        /// </summary>
        public List<string> Types = new List<string>();

        public List<object[]> Rows = new List<object[]>();
    }

    internal sealed class JetFile
    {
        private static readonly Dictionary<string, JetFile> _cache = new Dictionary<string, JetFile>();

        private readonly DateTime _writeTime;
        private readonly long _length;

        public readonly List<JetTable> Tables;

        private JetFile(List<JetTable> tables, DateTime writeTime, long length)
        {
            Tables = tables;
            _writeTime = writeTime;
            _length = length;
        }

        /// <summary>
        /// The file's tables, read again only when the file changed since the last read.
        /// </summary>
        public static JetFile Load(string path, bool excel, bool header)
        {
            FileInfo info = new FileInfo(path);
            if (!info.Exists)
            {
                throw new OleDbException("Could not find file '" + path + "'.");
            }

            string key = info.FullName + (excel ? "|excel|" + header : "|access");
            lock (_cache)
            {
                JetFile file;
                if (_cache.TryGetValue(key, out file)
                    && file._writeTime == info.LastWriteTimeUtc && file._length == info.Length)
                {
                    return file;
                }

                List<JetTable> tables;
                try
                {
                    tables = excel ? ExcelWorkbook.Read(path, header) : AccessDatabase.Read(path);
                }
                catch (OleDbException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new OleDbException("Could not read '" + path + "': " + e.Message, e);
                }

                file = new JetFile(tables, info.LastWriteTimeUtc, info.Length);
                _cache[key] = file;
                return file;
            }
        }

        public JetTable FindTable(string name)
        {
            return Tables.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A new in-memory SQLite database holding all tables of the file.</summary>
        public SqliteConnection CreateDatabase()
        {
            SqliteConnection db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            using (SqliteTransaction transaction = db.BeginTransaction())
            {
                foreach (JetTable table in Tables)
                {
                    Fill(db, table);
                }
                transaction.Commit();
            }
            return db;
        }

        private static void Fill(SqliteConnection db, JetTable table)
        {
            string[] columns = new string[table.Columns.Count];
            string[] marks = new string[table.Columns.Count];
            for (int i = 0; i < columns.Length; i++)
            {
                columns[i] = Quote(table.Columns[i]) + " " + table.Types[i];
                marks[i] = "?";
            }

            using (SqliteCommand create = db.CreateCommand())
            {
                create.CommandText = "CREATE TABLE " + Quote(table.Name) + " (" + string.Join(", ", columns) + ")";
                create.ExecuteNonQuery();
            }

            using (SqliteCommand insert = db.CreateCommand())
            {
                insert.CommandText = "INSERT INTO " + Quote(table.Name) + " VALUES (" + string.Join(", ", marks) + ")";
                for (int i = 0; i < columns.Length; i++)
                {
                    insert.Parameters.Add(new SqliteParameter());
                }
                foreach (object[] row in table.Rows)
                {
                    for (int i = 0; i < columns.Length; i++)
                    {
                        insert.Parameters[i].Value = row[i];
                    }
                    insert.ExecuteNonQuery();
                }
            }
        }

        private static string Quote(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }
    }
}
