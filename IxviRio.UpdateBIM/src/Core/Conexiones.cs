using IxviRio.UpdateBIM.Revit;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;

namespace IxviRio.UpdateBIM.Core
{
    /// <summary>
    /// Clase donde se almacenan las cadenas de conexión y métodos necesarios
    /// para el plugin.
    /// </summary>
    internal class Conexiones
    {
        // Cadenas de conexión que se utilizan en el plugin
        internal const string CadenaConexion = "Data Source=forge.example;Initial Catalog=UpdateBIM;Encrypt=True;MultipleActiveResultSets=True;Integrated Security=False;User ID=<DB_USER>;Password=<DB_PASSWORD>";
        public const string URL = "https://updatebim.example";

        /// <summary>
        /// Cadena de conexión en uso: la del registro (valor CadenaConexion) si existe, si no la de por defecto.
        /// </summary>
        internal static string cadenaConexion => Direccion("CadenaConexion", CadenaConexion);

        /// <summary>
        /// Dirección de un servidor (la base de datos o un servicio web): la del registro (valor
        /// nombre) si existe, si no la escrita.
        /// </summary>
        internal static string Direccion(string nombre, string porDefecto)
        {
            string direccion = AppCore.GetValorRegistroString(RutasRegistro.PathRegistro, nombre);
            return string.IsNullOrEmpty(direccion) ? porDefecto : direccion;
        }

        static string _familyFolder = string.Empty;
        internal static string FamilyFolder
        {
            get
            {
                // Computed once and cached for the process lifetime.
                if (string.IsNullOrEmpty(_familyFolder))
                {
                    // Mono no tiene carpeta de documentos comunes (da ""): se toma %PUBLIC%\Documents,
                    // que es la de Windows, o sin PUBLIC la carpeta temporal, como el manejador de enlaces.
                    string documentos = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
                    DirectoryInfo di = new DirectoryInfo(documentos != "" ? documentos : Path.Combine(Environment.GetEnvironmentVariable("PUBLIC") ?? Path.GetTempPath(), "Documents"));
                    // The folder is built next to the common documents folder, as a sibling under
                    // its parent, e.g. C:\Users\Public\Documents gives
                    // C:\Users\Public\UpdateBIM\Family Folder.
                    _familyFolder = Path.Combine(di.Parent.FullName, "UpdateBIM", "Family Folder");
                }
                return _familyFolder;
            }
        }

        /// <summary>
        /// Método para recuperar una tabla a través de una select
        /// </summary>
        /// <param name="sql">Consulta SQL</param>
        /// <returns>Un DataTable con los datos de la SQL</returns>
        private static DataTable ConsultaSql(string conexion, string sql)
        {
            // Each call opens its own connection from the connection string, independent of the
            // shared BdSql connection and its transactions.
            SqlConnection myConnection = new SqlConnection(conexion);
            SqlDataAdapter myAdapter = new SqlDataAdapter();
            DataTable myDataTable = new DataTable();

            try
            {
                myConnection.Open();
                SqlCommand myCommandSQL = new SqlCommand
                    (sql, myConnection)
                {
                    CommandType = CommandType.Text
                };
                myAdapter.SelectCommand = myCommandSQL;
                // Fill loads the whole result into memory, so the connection can be closed before
                // returning.
                myAdapter.Fill(myDataTable);
                myConnection.Close();
                // Logging happens only after a successful query.
                guardarLog(conexion, sql);
                return myDataTable;
            }
            catch (Exception)
            {
                // Any failure ends the application's message loop; the null return reaches callers
                // only if execution continues after Exit.
                Application.Exit();
                return null;
            }
        }
        private static void guardarLog(string conexion, string sSqlGuardar)
        {
            if (Variables.UsuarioenLog == true)
            {
                string sql = "INSERT INTO LogsPlugin (consulta, usuario, ip, email) values (@consulta, @usuario, @ip, @email)";
                SqlConnection myConnection = new SqlConnection(conexion);

                try
                {
                    myConnection.Open();
                    SqlCommand myCommandSQL = new SqlCommand
                        (sql, myConnection)
                    {
                        CommandType = CommandType.Text
                    };
                    myCommandSQL.Parameters.AddWithValue("@consulta", sSqlGuardar);
                    myCommandSQL.Parameters.AddWithValue("@usuario", Environment.UserName);
                    myCommandSQL.Parameters.AddWithValue("@ip", AppCore.Ip);
                    myCommandSQL.Parameters.AddWithValue("@email", AppCore.getUser());
                    myCommandSQL.ExecuteNonQuery();
                    myConnection.Close();

                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Método para recuperar una tabla a través de una sql.
        /// </summary>
        /// <param name="sql">Select</param>
        /// <returns>Datatable con los datos extraídos de la SQL</returns>
        internal static DataTable ConsultaSql(string sql)
        {
            return ConsultaSql(Conexiones.cadenaConexion, sql);
        }

    }
}
