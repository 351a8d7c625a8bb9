/*
 * Runs SQL text queries into DataTables, opening a new connection from the fixed connection string
 * for each call. After a successful query it may log the SQL text to LogsPlugin on another new
 * connection, when Variables.UsuarioenLog is set. It also builds and caches the path of the family
 * folder.
 */
using IxviRio.UpdateBIM.Revit;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;

namespace IxviRio.UpdateBIM.Core
{
    class Conexiones
    {
        /// <summary>
        /// Used by the public ConsultaSql overload for every query.
        /// </summary>
        internal const string CadenaConexion = "Data Source=forge.example;Initial Catalog=UpdateBIM;Encrypt=True;MultipleActiveResultSets=True;Integrated Security=False;User ID=<DB_USER>;Password=<DB_PASSWORD>";
        public const string URL = "https://updatebim.example";

        static string _familyFolder = string.Empty;
        /// <summary>
        /// Computed on first read and cached; e.g. CommonDocuments C:\Users\Public\Documents gives
        /// C:\Users\Public\UpdateBIM\Family Folder.
        /// </summary>
        internal static string FamilyFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_familyFolder))
                {
                    string familyFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
                    DirectoryInfo documentsFolderInfo = new DirectoryInfo(familyFolder);
                    _familyFolder = documentsFolderInfo.Parent.FullName + "\\UpdateBIM\\Family Folder";
                }

                return _familyFolder;
            }
        }

        /// <summary>
        /// Fills the table, closes the connection, then logs. On any error it calls
        /// Application.Exit and returns null, so callers must handle null.
        /// </summary>
        private static DataTable ConsultaSql(string conexion, string sql)
        {
            SqlConnection sqlConnection = new SqlConnection(conexion);
            SqlDataAdapter sda = new SqlDataAdapter();
            DataTable dt = new DataTable();
            try
            {
                sqlConnection.Open();
                SqlCommand cmd = new SqlCommand
                {
                    CommandText = sql,
                    CommandType = CommandType.Text,
                    Connection = sqlConnection
                };
                sda.SelectCommand = cmd;
                sda.Fill(dt);
                sqlConnection.Close();

                // Logging happens only after a successful query.
                guardarLog(conexion, sql);

                return dt;
            }
            catch (Exception)
            {
                Application.Exit();

                return null;
            }
        }

        /// <summary>
        /// Uses its own connection, so logging does not depend on the query's connection, and any
        /// failure is ignored. The SQL text is stored as given.
        /// </summary>
        private static void guardarLog(string conexion, string sSqlGuardar)
        {
            if (Variables.UsuarioenLog)
            {
                var sql = "INSERT INTO LogsPlugin (consulta, usuario, ip, email) values (@consulta, @usuario, @ip, @email)";
                SqlConnection sqlConnection = new SqlConnection(conexion);
                SqlDataAdapter sda = new SqlDataAdapter();
                DataTable dt = new DataTable();
                try
                {
                    sqlConnection.Open();
                    SqlCommand cmd = new SqlCommand
                    {
                        CommandText = sql,
                        CommandType = CommandType.Text,
                        Connection = sqlConnection
                    };
                    cmd.Parameters.AddWithValue("@consulta", sSqlGuardar);
                    cmd.Parameters.AddWithValue("@usuario", Environment.UserName);
                    cmd.Parameters.AddWithValue("@ip", AppCore.Ip);
                    cmd.Parameters.AddWithValue("@email", AppCore.getUser());
                    sda.SelectCommand = cmd;
                    cmd.ExecuteNonQuery();
                    sqlConnection.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The entry point callers use; it always queries with CadenaConexion.
        /// </summary>
        internal static DataTable ConsultaSql(string sql)
        {
            return ConsultaSql(CadenaConexion, sql);
        }


    }
}
