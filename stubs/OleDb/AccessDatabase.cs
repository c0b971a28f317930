// Stand-in for Jet's reading of an Access .mdb database (part of the System.Data.OleDb stand-in for
// Mono): the tables, column types and rows come from Debian's mdbtools (mdb-schema, mdb-export),
// and each value is turned into the type Jet gives it (Long Integer: Int32, Double: Double,
// Boolean: Boolean, Text and Memo: String, ...).
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace System.Data.OleDb
{
    internal static class AccessDatabase
    {
        private const string DateFormat = "%Y-%m-%d %H:%M:%S";

        public static List<JetTable> Read(string path)
        {
            List<JetTable> tables = ReadSchema(Run("mdb-schema", "--no-relations", "--no-indexes", "--no-not-null", path, "access"));
            foreach (JetTable table in tables)
            {
                string csv = Run("mdb-export", "--no-header", "-D", DateFormat, "-T", DateFormat, "-b", "strip", path, table.Name);
                foreach (string[] fields in ParseCsv(csv))
                {
                    object[] row = new object[table.Columns.Count];
                    for (int i = 0; i < row.Length; i++)
                    {
                        row[i] = i < fields.Length ? ToValue(fields[i], table.Types[i]) : DBNull.Value;
                    }
                    table.Rows.Add(row);
                }
            }
            return tables;
        }

        /// <summary>
        /// Reads mdb-schema's Access DDL: "CREATE TABLE [Name]" and then one line per column,
        /// "\t[Column]\t\t\tLong Integer, ", in table order.
        /// </summary>
        private static List<JetTable> ReadSchema(string ddl)
        {
            List<JetTable> tables = new List<JetTable>();
            Regex tableLine = new Regex(@"^CREATE TABLE \[(.+)\]\s*$");
            Regex columnLine = new Regex(@"^\t\[(.+)\]\t+(.+)$");
            JetTable table = null;
            foreach (string line in ddl.Split('\n'))
            {
                Match match = tableLine.Match(line);
                if (match.Success)
                {
                    table = new JetTable { Name = match.Groups[1].Value };
                    tables.Add(table);
                    continue;
                }
                match = columnLine.Match(line);
                if (table != null && match.Success)
                {
                    table.Columns.Add(match.Groups[1].Value);
                    table.Types.Add(SqlType(match.Groups[2].Value));
                }
                else if (line.StartsWith(")"))
                {
                    table = null;
                }
            }
            return tables;
        }

        /// <summary>
        /// The SQLite type that makes Mono.Data.Sqlite give the column Jet's type, from the rest
        /// of a column line, e.g. "Long Integer, " or "Text (50)".
        /// </summary>
        private static string SqlType(string accessType)
        {
            string[,] types =
            {
                { "Boolean", "BOOLEAN" }, { "Byte", "TINYINT" }, { "Integer", "SMALLINT" },
                { "Long Integer", "INT" }, { "Single", "REAL" }, { "Double", "DOUBLE" },
                { "Currency", "DECIMAL" }, { "Numeric", "DECIMAL" }, { "DateTime", "DATETIME" },
                { "Replication ID", "GUID" }, { "OLE", "BLOB" }, { "Binary", "BLOB" },
            };
            for (int i = 0; i < types.GetLength(0); i++)
            {
                if (accessType.StartsWith(types[i, 0]))
                {
                    return types[i, 1];
                }
            }
            return "TEXT"; // Text, Memo/Hyperlink
        }

        /// <summary>A field of mdb-export's text as the column's type; null (NULL) is DBNull.</summary>
        private static object ToValue(string text, string sqlType)
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            if (text == null || sqlType == "BLOB")
            {
                return DBNull.Value;
            }
            switch (sqlType)
            {
                case "BOOLEAN": return text != "0";
                case "TINYINT": return byte.Parse(text, c);
                case "SMALLINT": return short.Parse(text, c);
                case "INT": return int.Parse(text, c);
                case "REAL": return float.Parse(text, c);
                case "DOUBLE": return double.Parse(text, c);
                case "DECIMAL": return decimal.Parse(text, NumberStyles.Float, c);
                case "DATETIME": return DateTime.ParseExact(text, "yyyy-MM-dd HH:mm:ss", c);
                case "GUID": return new Guid(text);
                default: return text;
            }
        }

        /// <summary>
        /// mdb-export's CSV: ',' between fields, '\n' between rows, text in double quotes with
        /// doubled quotes inside (it may hold line breaks). An unquoted empty field is NULL (null
        /// here); a quoted one is an empty string. (mdbtools prints an empty text as it prints
        /// NULL, so an empty text comes back as DBNull.)
        /// </summary>
        private static List<string[]> ParseCsv(string csv)
        {
            List<string[]> rows = new List<string[]>();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            bool inQuotes = false;
            for (int i = 0; i < csv.Length; i++)
            {
                char ch = csv[i];
                if (inQuotes)
                {
                    if (ch != '"')
                    {
                        field.Append(ch);
                    }
                    else if (i + 1 < csv.Length && csv[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else
                    {
                        inQuotes = false;
                    }
                }
                else if (ch == '"')
                {
                    inQuotes = true;
                    quoted = true;
                }
                else if (ch == ',' || ch == '\n')
                {
                    row.Add(quoted || field.Length > 0 ? field.ToString() : null);
                    field.Clear();
                    quoted = false;
                    if (ch == '\n')
                    {
                        rows.Add(row.ToArray());
                        row.Clear();
                    }
                }
                else if (ch != '\r')
                {
                    field.Append(ch);
                }
            }
            if (row.Count > 0 || field.Length > 0 || quoted)
            {
                row.Add(quoted || field.Length > 0 ? field.ToString() : null);
                rows.Add(row.ToArray());
            }
            return rows;
        }

        /// <summary>Runs an mdbtools program and returns what it printed (UTF-8).</summary>
        private static string Run(string program, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, string.Join(" ", args.Select(QuoteArgument)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                CreateNoWindow = true,
            };
            // numbers with a decimal point whatever the user's locale
            start.EnvironmentVariables["LC_ALL"] = "C.UTF-8";

            using (Process process = Process.Start(start))
            {
                Task<string> errors = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new OleDbException(program + " failed: " + errors.Result.Trim());
                }
                return output;
            }
        }

        /// <summary>
        /// One argument for Mono's command-line splitting (shell rules): in double quotes, with
        /// '\', '"', '$' and '`' escaped by a backslash.
        /// </summary>
        private static string QuoteArgument(string argument)
        {
            StringBuilder quoted = new StringBuilder("\"");
            foreach (char ch in argument)
            {
                if (ch == '\\' || ch == '"' || ch == '$' || ch == '`')
                {
                    quoted.Append('\\');
                }
                quoted.Append(ch);
            }
            return quoted.Append('"').ToString();
        }
    }
}
