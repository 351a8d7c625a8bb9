// Stand-in for SQL Server's client (System.Data.SqlClient.SqlParameter and
// SqlParameterCollection): named @parameters handed on to Npgsql.
using System.Collections.Generic;
using System.Globalization;
using Npgsql;
using NpgsqlTypes;

namespace System.Data.SqlClient
{
    public sealed class SqlParameter
    {
        public SqlParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
        public SqlDbType SqlDbType { get; set; }
        public int Size { get; set; }

        /// <summary>
        /// SQL Server converts a value to the type its column or comparison needs; PostgreSQL does the
        /// same for a parameter sent as text of unknown type. So every value but binary data goes as
        /// such text (a bool as 1/0, as SQL Server's bit).
        /// </summary>
        internal NpgsqlParameter ToNpgsql()
        {
            object v = Value ?? DBNull.Value;
            if (v is byte[])
                return new NpgsqlParameter(ParameterName, NpgsqlDbType.Bytea) { Value = v };
            if (v is bool b) v = b ? "1" : "0";
            else if (v is DateTime d) v = d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture);
            else if (v is Enum) v = Convert.ToInt64(v).ToString(CultureInfo.InvariantCulture);
            else if (v is IFormattable f) v = f.ToString(v is double || v is float ? "R" : null, CultureInfo.InvariantCulture);
            else if (v != DBNull.Value) v = v.ToString();
            return new NpgsqlParameter(ParameterName, NpgsqlDbType.Unknown) { Value = v };
        }
    }

    public sealed class SqlParameterCollection
    {
        internal readonly List<SqlParameter> Items = new List<SqlParameter>();

        public SqlParameter AddWithValue(string parameterName, object value)
        {
            var p = new SqlParameter(parameterName, value);
            Items.Add(p);
            return p;
        }

        public SqlParameter Add(string parameterName, SqlDbType sqlDbType, int size)
        {
            var p = new SqlParameter(parameterName, null) { SqlDbType = sqlDbType, Size = size };
            Items.Add(p);
            return p;
        }
    }
}
