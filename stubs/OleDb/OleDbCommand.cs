// Stand-in for System.Data.OleDb.OleDbCommand and its parameter collection (part of the
// System.Data.OleDb stand-in for Mono): runs the Jet SQL on the connection's SQLite copy of the
// file. The SQL is run as written, with one Jet form translated: a bracketed "[Table.Column]"
// names that table's column. '?' parameters bind by position, as in OLE DB.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbCommand : IDisposable
    {
        private readonly OleDbConnection _connection;

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            _connection = connection;
            Parameters = new OleDbParameterCollection();
        }

        public string CommandText { get; set; }

        public OleDbParameterCollection Parameters { get; private set; }

        public OleDbDataReader ExecuteReader()
        {
            SqliteCommand command = _connection.Database.CreateCommand();
            command.CommandText = TranslateSql(CommandText, _connection.OpenFile);
            foreach (object value in Parameters.Values)
            {
                command.Parameters.Add(new SqliteParameter { Value = value ?? DBNull.Value });
            }

            try
            {
                return new OleDbDataReader(command.ExecuteReader(), command, _connection);
            }
            catch (SqliteException e)
            {
                command.Dispose();
                throw new OleDbException(e.Message, e);
            }
        }

        /// <summary>The first column of the first row, or null when there is no row.</summary>
        public object ExecuteScalar()
        {
            using (OleDbDataReader reader = ExecuteReader())
            {
                return reader.Read() ? reader.GetValue(0) : null;
            }
        }

        public void Dispose()
        {
            // A reader keeps working after its command is disposed; it owns its SQLite command.
        }

        /// <summary>
        /// Rewrites "[Table.Column]" to "[Table].[Column]" where Table is a table of the file and
        /// "Table.Column" itself is not a name; other text, string literals included, stays.
        /// </summary>
        private static string TranslateSql(string sql, JetFile file)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < sql.Length; i++)
            {
                char ch = sql[i];
                int end = ch == '\'' ? sql.IndexOf('\'', i + 1) : ch == '[' ? sql.IndexOf(']', i + 1) : -1;
                if (end < 0)
                {
                    result.Append(ch);
                    continue;
                }

                string token = sql.Substring(i, end - i + 1);
                string name = token.Trim('[', ']');
                int dot = name.IndexOf('.');
                if (ch == '[' && dot > 0 && !IsName(file, name) && file.FindTable(name.Substring(0, dot)) != null)
                {
                    token = "[" + name.Substring(0, dot) + "].[" + name.Substring(dot + 1) + "]";
                }
                result.Append(token);
                // a doubled quote inside a string literal is read as the end of one literal and
                // the start of the next, which copies it unchanged
                i = end;
            }
            return result.ToString();
        }

        private static bool IsName(JetFile file, string name)
        {
            foreach (JetTable table in file.Tables)
            {
                if (string.Equals(table.Name, name, StringComparison.OrdinalIgnoreCase)
                    || table.Columns.Contains(name, StringComparer.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>The command's parameters, bound to its '?' marks in the order they were added.</summary>
    public sealed class OleDbParameterCollection
    {
        internal readonly List<object> Values = new List<object>();

        /// <summary>The name is not used: OLE DB binds parameters by position.</summary>
        public void AddWithValue(string parameterName, object value)
        {
            Values.Add(value);
        }
    }
}
