// Stand-in for SQL Server's client (System.Data.SqlClient.SqlDataAdapter): fills a DataTable from
// the first result set of its SelectCommand, run on PostgreSQL by SqlCommand.
namespace System.Data.SqlClient
{
    public sealed class SqlDataAdapter : IDisposable
    {
        public SqlCommand SelectCommand { get; set; }

        public int Fill(DataTable dataTable)
        {
            bool open = SelectCommand.Connection.State == ConnectionState.Open;
            if (!open) SelectCommand.Connection.Open();
            try
            {
                SqlDataReader reader = SelectCommand.ExecuteReader();
                for (int i = 0; reader.Names != null && i < reader.Names.Length; i++)
                {
                    // repeated names become Name, Name1, Name2, as SQL Server's adapter names them
                    string name = reader.Names[i];
                    for (int n = 1; dataTable.Columns.Contains(name); n++) name = reader.Names[i] + n;
                    dataTable.Columns.Add(name, reader.Types[i]);
                }
                foreach (object[] row in reader.Rows)
                    dataTable.Rows.Add(row);
                return reader.Rows.Count;
            }
            finally
            {
                if (!open) SelectCommand.Connection.Close();
            }
        }

        public void Dispose()
        {
        }
    }
}
