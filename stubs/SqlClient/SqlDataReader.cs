// Stand-in for SQL Server's client (System.Data.SqlClient.SqlDataReader): holds the rows of the
// first result set that PostgreSQL returned (read whole by SqlCommand), with SQL Server's ways:
// DBNull for NULL, columns found by name whatever their case.
using System.Collections.Generic;
using Npgsql;

namespace System.Data.SqlClient
{
    public sealed class SqlDataReader : IDisposable
    {
        readonly List<object[]> _rows = new List<object[]>();
        int _row = -1;

        internal SqlDataReader()
        {
            RecordsAffected = -1;
        }

        /// <summary>
        /// Reads the results of one PostgreSQL command: the rows of the first result set that has
        /// columns, and the rows it changed, added to those of earlier statements.
        /// </summary>
        internal void Add(NpgsqlDataReader reader)
        {
            do
            {
                if (reader.FieldCount == 0 || Names != null) continue;
                Names = new string[reader.FieldCount];
                Types = new Type[reader.FieldCount];
                for (int i = 0; i < Names.Length; i++)
                {
                    Names[i] = reader.GetName(i);
                    // PostgreSQL sums bigints as numeric where SQL Server keeps bigint
                    Types[i] = reader.GetDataTypeName(i) == "numeric" ? typeof(long) : reader.GetFieldType(i);
                }
                while (reader.Read())
                {
                    var values = new object[Names.Length];
                    reader.GetValues(values);
                    for (int i = 0; i < values.Length; i++)
                        if (Types[i] == typeof(long) && values[i] is decimal d) values[i] = (long)d;
                    _rows.Add(values);
                }
            } while (reader.NextResult());
            reader.Close();
            if (reader.RecordsAffected >= 0)
                RecordsAffected = Math.Max(RecordsAffected, 0) + reader.RecordsAffected;
        }

        /// <summary>Column names and types of the result, null when the statement returned none.</summary>
        internal string[] Names { get; private set; }
        internal Type[] Types { get; private set; }
        internal List<object[]> Rows => _rows;

        public bool HasRows => _rows.Count > 0;
        public int RecordsAffected { get; private set; }
        public bool IsClosed { get; private set; }

        public bool Read()
        {
            if (IsClosed) throw new InvalidOperationException("Invalid attempt to call Read when reader is closed.");
            return ++_row < _rows.Count;
        }

        public object this[int i]
        {
            get
            {
                if (IsClosed || _row < 0 || _row >= _rows.Count) throw new InvalidOperationException("Invalid attempt to read when no data is present.");
                return _rows[_row][i];
            }
        }

        public object this[string name]
        {
            get
            {
                int i = Array.FindIndex(Names ?? new string[0], n => n == name);
                if (i < 0) i = Array.FindIndex(Names ?? new string[0], n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
                if (i < 0) throw new IndexOutOfRangeException(name);
                return this[i];
            }
        }

        public void Close() => IsClosed = true;

        public void Dispose() => Close();
    }
}
