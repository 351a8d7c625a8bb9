// Stand-in for SQL Server's client (System.Data.SqlClient.SqlTransaction): a PostgreSQL
// transaction through Npgsql.
using Npgsql;

namespace System.Data.SqlClient
{
    public sealed class SqlTransaction : IDisposable
    {
        readonly SqlConnection _connection;

        internal SqlTransaction(SqlConnection connection, NpgsqlTransaction transaction)
        {
            _connection = connection;
            Npgsql = transaction;
        }

        internal NpgsqlTransaction Npgsql { get; }

        /// <summary>
        /// Still gives the connection after Commit or Rollback here, unlike SqlClient, which then
        /// gives null.
        /// </summary>
        public SqlConnection Connection => _connection;

        public void Commit()
        {
            Npgsql.Commit();
            End();
        }

        public void Rollback()
        {
            Npgsql.Rollback();
            End();
        }

        public void Save(string savePointName) => Npgsql.Save(savePointName);

        public void Rollback(string transactionName) => Npgsql.Rollback(transactionName);

        public void Dispose()
        {
            Npgsql.Dispose();
            End();
        }

        void End()
        {
            if (_connection.Current == this) _connection.Current = null;
        }
    }
}
