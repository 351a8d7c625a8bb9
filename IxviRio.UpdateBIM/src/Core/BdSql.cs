/*
 * BdSql holds one SqlConnection in _cn, which Conectar opens and Desconectar releases.
 * EjecutarComando runs statements that return no rows, and EjecutarConsulta returns an open
 * reader. Both enlist in the transaction returned by Trans, count the access in
 * AppCore.numeroAccesos, and pass the SQL to guardarLog. When Variables.UsuarioenLog is true,
 * guardarLog writes the SQL, with its parameter values filled in, to LogsPlugin on the same
 * connection. When the connection fails, the user sees a message through Mensajes:
 * IsConnectedToInternet decides which message to show, and MensajeErrorConexion picks the language
 * from the registry.
 */
using IxviRio.UpdateBIM.Revit;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Windows.Forms;

namespace IxviRio.UpdateBIM.Core
{
    /// <summary>
    /// Representa una conexion a la base de datos SQL del servidor. 
    /// Solo se puede establecer una conexión al mismo tiempo.
    /// </summary>
    public class BdSql
    {
        /// <summary>
        /// Nested transactions are kept as a stack; the top entry is the one every command is
        /// enlisted in, so Commit and Rollback always act on the most recent BeginTrans. A nested
        /// BeginTrans is a savepoint of the one open transaction, since a connection holds only one.
        /// </summary>
        private         readonly   Stack<SqlTransaction>      _trans = new Stack<SqlTransaction>();
        /// <summary>
        /// This is the only connection. It is null before Conectar and after Desconectar, and every
        /// command, query and log insert uses it.
        /// </summary>
        private         SqlConnection   _cn;

        /// <summary>
        /// Método para conectarse a una base de datos SQL
        /// </summary>
        /// <param name="sCadenaConexion">Cadena de conexión</param>
        /// <returns>Retorna si se ha realizado correctamente la conexión</returns>
        public bool Conectar(string sCadenaConexion)
        {
            bool conexion = false;

            // The result stays false unless Open returns without throwing; any exception becomes a
            // message and is not rethrown.
            try
            {
                _cn = new SqlConnection(sCadenaConexion);
                _cn.Open();
                conexion = true;
            }
            catch (Exception)
            {
                // An HTTP request tells the two causes apart: with no response the user is told
                // there is no internet, otherwise the database is reported as unavailable.
                if (!IsConnectedToInternet())
                {
                    Mensajes.MostrarError("No tiene conexión a internet.");
                }
                else
                {
                    Mensajes.MostrarError("La base de datos no está disponible. Pruebe de nuevo más tarde o reinicie el programa.");
                }
            }
            return conexion;
        }

        public bool tieneConexion()
        {
            // EjecutarConsulta turns every error into a null reader, so null here means the
            // trivial query could not run.
            SqlDataReader lector = EjecutarConsulta("SELECT 1", null, false);
            if (lector == null)
            {
                MensajeErrorConexion();
                return false;
            }
            // The reader is closed so it does not stay open on the shared connection.
            lector.Close();
            return true;
        }

        /// <summary>
        /// Cierre de la conexión con el servidor SQL.
        /// </summary>
        public void Desconectar()
        {
            if (_cn != null)
            {
                if (_cn.State != ConnectionState.Closed)
                {
                    _cn.Close();
                }
                // Clearing the field after Dispose lets Conectar create a new connection and keeps
                // other methods from using a disposed object.
                _cn.Dispose();
                _cn = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// Método para ejecutar una consulta sql que no tiene una respuesta
        /// sin transacción.
        /// </summary>
        /// <param name="sSql">SQL a ejecutar</param>
        /// <param name="dictParams">Diccionario de variables y valores para ejecutar</param>
        public bool EjecutarComando(string sSql, Dictionary<string, object> dictParams = null, bool mostrar = true)
        {
            bool ejecutar = false;
            // Trans is null when no BeginTrans is pending, and then the statement runs on its own.
            SqlCommand Command = new SqlCommand
            {
                Connection = _cn,
                CommandText = sSql,
                Transaction = Trans
            };

            if (dictParams != null)
            {
                foreach (var param in dictParams)
                {
                    // Keys must match the markers written in sSql, such as "@id". AddWithValue
                    // infers the SQL type from the value's .NET type.
                    Command.Parameters.AddWithValue(param.Key, param.Value);
                }
            }

            try
            {
                Command.ExecuteNonQuery();
                AppCore.numeroAccesos++;
                ejecutar = true;
            }
            catch (Exception exDb)
            {
                // With mostrar true the error is shown and false is returned. With false the
                // exception reaches the caller and nothing is logged.
                if (mostrar)
                {
                    Mensajes.MostrarError(exDb);
                }
                else
                {
                    throw exDb;
                }
            }
            // The statement is logged whether it succeeded or failed, as long as the exception was
            // shown rather than rethrown.
            guardarLog(sSql, dictParams);
            return ejecutar;
        }

        /// <summary>
        /// Método que realiza una consulta que retorna un resultado.
        /// </summary>
        /// <param name="sSql">SQL a ejecutar</param>
        /// <param name="dictParams">Diccionario de variables y valores SQL</param>
        internal SqlDataReader EjecutarConsulta(string sSql, Dictionary<string, object> dictParams = null, bool repeticion = false)
        {
            SqlDataReader result = null;

            // The caller owns the returned reader and must close it, as tieneConexion does.
            using (SqlCommand Command = new SqlCommand(sSql, _cn, Trans))
            {
                if (dictParams != null)
                {
                    foreach (var param in dictParams)
                    {
                        Command.Parameters.AddWithValue(param.Key, param.Value);
                    }
                }

                try
                {
                    // A shared connection that is not open is reopened here. If _cn is null this
                    // step is skipped and the execute fails into the catch.
                    if (Command.Connection != null && Command.Connection.State != ConnectionState.Open)
                    {
                        Command.Connection.Open();
                    }

                    // Errors are dropped, so a null result is the only sign of failure, and the
                    // access counter is raised only on success.
                    result = Command.ExecuteReader();
                    AppCore.numeroAccesos++;
                }
                catch (Exception)
                {
                }
            }
            guardarLog(sSql, dictParams);
            return result;
        }

        #region Métodos Privados

        /// <summary>
        /// Guardar log de sentencias SQL
        /// </summary>
        private void guardarLog(string sSqlGuardar, Dictionary<string, object> dictParams2 = null)
        {
            if (Variables.UsuarioenLog == true)
            {
                if (dictParams2 != null)
                {
                    foreach (var item in dictParams2.Keys)
                    {
                        // Each key is replaced as plain text by its quoted value. For example,
                        // "WHERE id=@id" with @id=5 becomes "WHERE id='5'", and a null value gives
                        // ''.
                        sSqlGuardar = sSqlGuardar.Replace(item, "'" + dictParams2[item]?.ToString() + "'");
                    }
                }
                string sql = "INSERT INTO LogsPlugin (consulta, usuario, ip, email) values (@consulta, @usuario, @ip, @email)";
                Dictionary<string, object> dictParams = new Dictionary<string, object>
                {
                    { "@consulta", sSqlGuardar },
                    { "@usuario", Environment.UserName },
                    { "@ip", AppCore.Ip },
                    { "@email", AppCore.getUser() }
                };

                // The insert joins the current transaction, so a Rollback also undoes the log rows
                // written inside it.
                SqlCommand Command = new SqlCommand
                {
                    Connection = _cn,
                    CommandText = sql,
                    Transaction = Trans
                };

                if (dictParams != null)
                {
                    foreach (var param in dictParams)
                    {
                        Command.Parameters.AddWithValue(param.Key, param.Value);
                    }
                }
                try
                {
                    if (Command.Connection != null && Command.Connection.State != ConnectionState.Open)
                    {
                        Command.Connection.Open();
                    }

                    // The reader is closed at once so none stays open on the shared connection. A
                    // failed log insert is ignored and does not affect the logged statement.
                    Command.ExecuteReader().Close();
                }
                catch (Exception)
                {
                }
            }
        }

        internal static bool IsConnectedToInternet()
        {
            bool returnValue = false;
            // The address is read from the registry value UrlInternet; if that is missing, the
            // default written here is used.
            string Url = Conexiones.Direccion("UrlInternet", "https://forge.example");
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // The request blocks for up to 30 seconds. Any response, even an error status,
                    // counts as connected; only an exception such as a timeout or a network
                    // failure gives false.
                    client.Timeout = TimeSpan.FromSeconds(30);
                    var peticion = client.GetAsync(Url);
                    HttpResponseMessage Result = peticion.Result;
                    if (Result != null)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                
            }
            return returnValue;
        }
        internal static void MensajeErrorConexion()
        {
            // A missing or empty registry value falls back to Español. A value that matches none
            // of the listed names shows no message at all.
            string idioma = AppCore.GetValorRegistroString("SOFTWARE\\IXVIRIO\\UpdateBIM", "Idioma");
            if (idioma == null || string.IsNullOrEmpty(idioma))
            {
                idioma = "Español";
            }
            if (idioma == "Español")
            {
                Mensajes.MostrarError("Hay un problema con la conexión.");
            }
            else if (idioma == "English")
            {
                Mensajes.MostrarError("There is a problem with the connection.");
            }
            else if (idioma == "Italiano")
            {
                Mensajes.MostrarError("C'è un problema con la connessione.");
            }
            else if (idioma == "Français")
            {
                Mensajes.MostrarError("Il y a un problème avec la connexion.");
            }
            else if (idioma == "Deutsh")
            {
                Mensajes.MostrarError("Es gibt ein Problem mit der Verbindung.");
            }
            else if (idioma == "Português")
            {
                Mensajes.MostrarError("Há um problema com a conexão.");
            }
        }
        #endregion

        public SqlTransaction Trans
        {
            get
            {
                SqlTransaction t = null;
                if (_trans.Count > 0)
                    t = _trans.Peek();
                return (t);
            }
        }

        public void BeginTrans()
        {
            SqlTransaction t = null;

            // With no connection nothing is pushed, so a later Commit or Rollback finds an empty
            // stack and does nothing.
            if (_cn != null)
            {
                if (_trans.Count > 0)
                {
                    t = _trans.Peek();
                    // The savepoint is named after the current depth. For example, with one
                    // transaction open, the second BeginTrans saves "Trans1" and pushes the same
                    // transaction object again.
                    t.Save("Trans" + _trans.Count);
                }
                else
                {
                    t = _cn.BeginTransaction();
                }
                _trans.Push(t);
            }
        }

        public void Commit()
        {
            if (_trans.Count > 0)
            {
                SqlTransaction t = _trans.Pop();
                // Only the outermost Commit commits. Inner Commits just pop and leave their work
                // to the outer transaction, so Begin, Begin, Commit, Commit commits once.
                if (_trans.Count == 0) t.Commit();
            }
        }

        public void Rollback()
        {

            if (_trans.Count > 0)
            {
                SqlTransaction t = _trans.Pop();
                // An inner Rollback returns to the savepoint of its level and leaves the outer
                // transaction open. After popping from depth 2 the count is 1, which matches
                // "Trans1" saved by the second BeginTrans.
                if (_trans.Count == 0) t.Rollback();
                else t.Rollback("Trans" + _trans.Count);
            }
        }

        public SqlConnection Conexion
        {
            get { return _cn; }
        }
    }
}
