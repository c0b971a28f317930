// Stand-in for System.Data.OleDb.OleDbDataReader (part of the System.Data.OleDb stand-in for Mono):
// reads a SQLite result with Jet's types. Table columns come back in the type they were loaded
// with; a computed integer such as count(*), which SQLite gives as Int64, comes back as Int32 as
// Jet gives it. The typed getters cast, so a value of another type throws InvalidCastException.
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbDataReader : IDisposable
    {
        private readonly SqliteDataReader _reader;
        private readonly SqliteCommand _command;
        private readonly OleDbConnection _connection;
        private bool _closed;

        internal OleDbDataReader(SqliteDataReader reader, SqliteCommand command, OleDbConnection connection)
        {
            _reader = reader;
            _command = command;
            _connection = connection;
            _connection.Opened(this);
        }

        public int FieldCount
        {
            get { return _reader.FieldCount; }
        }

        public bool Read()
        {
            return !_closed && _reader.Read();
        }

        public object GetValue(int ordinal)
        {
            object value = _reader.GetValue(ordinal);
            if (value is long && _reader.GetDataTypeName(ordinal) == "")
            {
                long number = (long)value;
                if (number >= int.MinValue && number <= int.MaxValue)
                {
                    return (int)number;
                }
            }
            return value;
        }

        public int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
            {
                values[i] = GetValue(i);
            }
            return count;
        }

        public int GetInt32(int ordinal)
        {
            return (int)GetValue(ordinal);
        }

        public string GetString(int ordinal)
        {
            return (string)GetValue(ordinal);
        }

        public double GetDouble(int ordinal)
        {
            return (double)GetValue(ordinal);
        }

        public bool GetBoolean(int ordinal)
        {
            return (bool)GetValue(ordinal);
        }

        /// <summary>The column's position, by exact name or else ignoring case.</summary>
        public int GetOrdinal(string name)
        {
            for (int i = 0; i < FieldCount; i++)
            {
                if (_reader.GetName(i) == name)
                {
                    return i;
                }
            }
            for (int i = 0; i < FieldCount; i++)
            {
                if (string.Equals(_reader.GetName(i), name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            throw new IndexOutOfRangeException(name);
        }

        public void Close()
        {
            if (!_closed)
            {
                _closed = true;
                _reader.Dispose();
                _command.Dispose();
                _connection.Closed(this);
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
