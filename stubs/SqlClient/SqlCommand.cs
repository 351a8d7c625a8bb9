// Stand-in for SQL Server's client (System.Data.SqlClient.SqlCommand): translates the T-SQL text
// (TSql) and runs it on PostgreSQL through Npgsql. Results are read whole into the returned
// SqlDataReader, so that, as with SQL Server's MultipleActiveResultSets, a reader left open does not
// hold the connection. Inside a transaction a failing statement is undone alone (a savepoint), as
// SQL Server does, and the transaction goes on.
using Npgsql;

namespace System.Data.SqlClient
{
    public sealed class SqlCommand : IDisposable
    {
        public SqlCommand()
        {
        }

        public SqlCommand(string cmdText, SqlConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public SqlCommand(string cmdText, SqlConnection connection, SqlTransaction transaction) : this(cmdText, connection)
        {
            Transaction = transaction;
        }

        public string CommandText { get; set; }
        public SqlConnection Connection { get; set; }
        public SqlTransaction Transaction { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public SqlParameterCollection Parameters { get; } = new SqlParameterCollection();

        public SqlDataReader ExecuteReader() => Execute();

        public int ExecuteNonQuery() => Execute().RecordsAffected;

        public object ExecuteScalar()
        {
            SqlDataReader reader = Execute();
            return reader.Read() ? reader[0] : null;
        }

        public void Dispose()
        {
        }

        SqlDataReader Execute()
        {
            if (Connection == null)
                throw new InvalidOperationException("Connection property has not been initialized.");
            NpgsqlTransaction transaction = Connection.Current?.Npgsql;
            transaction?.Save("sqlcommand");
            try
            {
                var result = new SqlDataReader();
                string sql = CommandText;
                while (TSql.SplitIf(sql, out string condition, out bool negate, out string thenPart, out string elsePart, out sql))
                {
                    var exists = new SqlDataReader();
                    Run("SELECT EXISTS (" + condition + ")", exists);
                    exists.Read();
                    Run((bool)exists[0] != negate ? thenPart : elsePart, result);
                }
                Run(sql, result);
                transaction?.Release("sqlcommand");
                return result;
            }
            catch
            {
                transaction?.Rollback("sqlcommand");
                throw;
            }
        }

        void Run(string sql, SqlDataReader result)
        {
            if (string.IsNullOrWhiteSpace(sql)) return;
            using (var command = new NpgsqlCommand(TSql.Translate(sql, Connection.BoolColumns), Connection.Npgsql))
            {
                foreach (SqlParameter p in Parameters.Items)
                    command.Parameters.Add(p.ToNpgsql());
                using (NpgsqlDataReader reader = command.ExecuteReader())
                    result.Add(reader);
            }
        }
    }
}
