// Stand-in for SQL Server's client (System.Data.SqlClient.SqlConnection): takes the SQL Server
// connection string (Data Source=host[,port]; Initial Catalog; User ID; Password) and opens a
// PostgreSQL connection through Npgsql instead.
using System.Collections.Generic;
using System.Data.Common;
using Npgsql;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : IDisposable
    {
        static readonly Dictionary<string, HashSet<string>> boolColumns = new Dictionary<string, HashSet<string>>();
        readonly NpgsqlConnection _cn;

        public SqlConnection(string connectionString)
        {
            // Unlike SqlConnection, which rejects keywords it does not support, this stub accepts
            // any keyword, and only server, port, database, user and password reach Npgsql.
            _cn = new NpgsqlConnection(ToNpgsql(connectionString));
        }

        internal NpgsqlConnection Npgsql => _cn;

        /// <summary>The transaction begun on this connection and not yet ended.</summary>
        internal SqlTransaction Current { get; set; }

        /// <summary>Lower-case names of the boolean (bit) columns of the database.</summary>
        internal HashSet<string> BoolColumns { get; private set; }

        public ConnectionState State => _cn.State;

        public void Open()
        {
            _cn.Open();
            lock (boolColumns)
            {
                // Not done by SqlConnection.Open: the first Open per connection string reads the
                // schema's boolean column names, cached for the process.
                if (!boolColumns.TryGetValue(_cn.ConnectionString, out var names))
                {
                    names = new HashSet<string>();
                    using (var cmd = new NpgsqlCommand("SELECT DISTINCT lower(column_name) FROM information_schema.columns WHERE table_schema = current_schema() AND data_type = 'boolean'", _cn))
                    using (var r = cmd.ExecuteReader())
                        while (r.Read()) names.Add(r.GetString(0));
                    boolColumns[_cn.ConnectionString] = names;
                }
                BoolColumns = names;
            }
        }

        public void Close()
        {
            Current = null;
            _cn.Close();
        }

        public void Dispose()
        {
            Current = null;
            _cn.Dispose();
        }

        public SqlTransaction BeginTransaction()
        {
            Current = new SqlTransaction(this, _cn.BeginTransaction());
            return Current;
        }

        static string ToNpgsql(string sqlServer)
        {
            var sql = new DbConnectionStringBuilder { ConnectionString = sqlServer };
            string Get(params string[] keys)
            {
                foreach (string k in keys)
                    if (sql.TryGetValue(k, out object v)) return v.ToString();
                return null;
            }
            string[] source = (Get("Data Source", "Server", "Address", "Addr") ?? "localhost").Replace("tcp:", "").Split(',');
            var pg = new NpgsqlConnectionStringBuilder
            {
                Host = source[0].Trim(),
                Database = Get("Initial Catalog", "Database"),
                Username = Get("User ID", "UID", "User"),
                Password = Get("Password", "PWD")
            };
            if (source.Length > 1) pg.Port = int.Parse(source[1].Trim());
            return pg.ConnectionString;
        }
    }
}
