/*
 * Manages one SQL Server connection and runs parameterized commands and queries on it. Commands
 * and queries are bound to the connection and to the innermost transaction from Trans, then passed
 * to guardarLog. When Variables.UsuarioenLog is set, guardarLog inserts a row into LogsPlugin on
 * the same connection. Nested transactions form a stack: the first BeginTrans opens a real
 * transaction, later ones set savepoints, and Commit and Rollback unwind it. tieneConexion needs
 * both an HTTP probe and a SELECT 1 to succeed.
 */
using IxviRio.UpdateBIM.Revit;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;

namespace IxviRio.UpdateBIM.Core
{
    public class BdSql
    {
        /// <summary>
        /// Null until Conectar runs and again after Desconectar; commands built while it is null
        /// have no connection.
        /// </summary>
        private SqlConnection _cn = null;
        /// <summary>
        /// Holds the same SqlTransaction once per BeginTrans, so its depth is the nesting level and
        /// its bottom is the real transaction.
        /// </summary>
        private readonly Stack<SqlTransaction> _trans = new Stack<SqlTransaction>();

        public SqlConnection Conexion => _cn;

        /// <summary>
        /// Swallows any error and returns false; if only Open throws, _cn keeps the new unopened
        /// connection.
        /// </summary>
        public bool Conectar(string sCadenaConexion)
        {
            bool bOutput = false;

            try
            {
                _cn = new SqlConnection(sCadenaConexion);
                _cn.Open();
                bOutput = true;
            }
            catch (Exception)
            {
            }

            return bOutput;
        }

        public bool tieneConexion()
        {
            SqlDataReader reader = null;
            // The query runs only if the HTTP probe succeeds, and its reader is closed so it does
            // not keep the connection busy.
            if (IsConnectedToInternet() && (reader = this.EjecutarConsulta("SELECT 1")) != null)
            {
                reader.Close();
                return true;
            }
            else
            {
                MensajeErrorConexion();
                return false;
            }
        }

        public void Desconectar()
        {
            if (_cn != null)
            {
                if (_cn.State != ConnectionState.Closed)
                {
                    _cn.Close();
                }

                _cn.Dispose();
                _cn = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// With mostrar true an error is shown and false returned; with mostrar false it is
        /// rethrown, skipping the log and the return.
        /// </summary>
        public bool EjecutarComando(string sSql, Dictionary<string, object> dictParams = null, bool mostrar = true)
        {
            bool bResult = false;
            SqlCommand cmd = new SqlCommand
            {
                Connection = _cn,
                CommandText = sSql,
                Transaction = this.Trans
            };

            if (dictParams != null)
            {
                foreach (var item in dictParams)
                {
                    cmd.Parameters.AddWithValue(item.Key, item.Value);
                }
            }

            try
            {
                cmd.ExecuteNonQuery();
                // Counts only successful executions.
                AppCore.numeroAccesos++;
                bResult = true;
            }
            catch (Exception ex)
            {
                if (mostrar)
                {
                    Mensajes.MostrarError(ex);
                }
                else
                {
                    throw ex;
                }
            }

            this.guardarLog(sSql, dictParams);
            return bResult;
        }

        /// <summary>
        /// Returns an open reader, or null on any error, and the caller must close it; unlike
        /// EjecutarComando it reopens a closed connection first.
        /// </summary>
        internal SqlDataReader EjecutarConsulta(string sSql, Dictionary<string, object> dictParams = null, bool repeticion = false)
        {
            SqlDataReader reader = null;
            SqlCommand cmd = new SqlCommand
            {
                Connection = _cn,
                CommandText = sSql,
                Transaction = this.Trans
            };

            if (dictParams != null)
            {
                foreach (var item in dictParams)
                {
                    cmd.Parameters.AddWithValue(item.Key, item.Value);
                }
            }

            try
            {
                if (cmd.Connection != null && cmd.Connection.State != ConnectionState.Open)
                {
                    cmd.Connection.Open();
                }

                reader = cmd.ExecuteReader();

                AppCore.numeroAccesos++;
            }
            catch (Exception)
            {
            }

            this.guardarLog(sSql, dictParams);
            return reader;
        }

        private void guardarLog(string sSqlGuardar, Dictionary<string, object> dictParams2 = null)
        {
            if (Variables.UsuarioenLog)
            {
                if (dictParams2 != null)
                {
                    foreach (string key in dictParams2.Keys)
                    {
                        // Inlines parameter values for the log text, e.g. "WHERE Id = @id" with
                        // @id = 5 becomes "WHERE Id = '5'".
                        sSqlGuardar = sSqlGuardar.Replace(key, "'" + dictParams2[key]?.ToString() + "'");
                    }
                }

                var sql = "INSERT INTO LogsPlugin (consulta, usuario, ip, email) values (@consulta, @usuario, @ip, @email)";
                SqlDataReader reader = null;
                var parameters = new Dictionary<string, object>
                {
                    { "@consulta", sSqlGuardar },
                    { "@usuario", Environment.UserName },
                    { "@ip", AppCore.Ip },
                    { "@email", AppCore.getUser() }
                };

                // Uses the current transaction, so rolling it back also removes log rows written
                // inside it.
                SqlCommand cmd = new SqlCommand
                {
                    Connection = _cn,
                    CommandText = sql,
                    Transaction = this.Trans
                };

                if (parameters != null)
                {
                    foreach (var item in parameters)
                    {
                        cmd.Parameters.AddWithValue(item.Key, item.Value);
                    }
                }

                try
                {
                    if (cmd.Connection != null && cmd.Connection.State != ConnectionState.Open)
                    {
                        cmd.Connection.Open();
                    }

                    reader = cmd.ExecuteReader();
                    // The INSERT returns no rows, so the reader is closed at once to free the
                    // connection.
                    reader.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Any HTTP response, even an error status, counts as connected; only an exception, such as
        /// the 10 second timeout, yields false. The call blocks on Result.
        /// </summary>
        internal static bool IsConnectedToInternet()
        {
            bool result = false;
            string url = "https://forge.example";
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(10);
                    HttpResponseMessage response = client.GetAsync(url).Result;

                    if (response != null)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        internal static void MensajeErrorConexion()
        {
            // Reads the language from the registry, defaulting to Spanish when missing or empty;
            // an unmatched value shows no message.
            string idioma = AppCore.GetValorRegistroString("SOFTWARE\\IXVIRIO\\UpdateBIM", "Idioma");

            if (idioma == null || string.IsNullOrEmpty(idioma))
                idioma = "Español";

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

        /// <summary>
        /// Null when no transaction is open, so commands then run without one.
        /// </summary>
        public SqlTransaction Trans
        {
            get
            {
                SqlTransaction output = null;

                if (_trans.Count > 0)
                {
                    output = _trans.Peek();
                }

                return output;
            }
        }
        /// <summary>
        /// Example: the first call begins a transaction at depth 1, the second saves "Trans1", the
        /// third saves "Trans2". Without a connection it does nothing.
        /// </summary>
        public void BeginTrans()
        {
            SqlTransaction trans_ = null;

            if (_cn != null)
            {
                // A nested call is a savepoint of the open transaction, since a connection holds
                // only one.
                if (_trans.Count > 0)
                {
                    trans_ = _trans.Peek();
                    trans_.Save("Trans" + _trans.Count);
                }
                else
                {
                    trans_ = _cn.BeginTransaction();
                }
                _trans.Push(trans_);
            }
        }

        public void Commit()

        {
            if (_trans.Count > 0)
            {
                SqlTransaction trans = _trans.Pop();
                // Only the outermost Commit commits; inner ones just pop, leaving their work
                // pending on the outer transaction.
                if (_trans.Count == 0) trans.Commit();
            }
        }

        public void Rollback()
        {
            if (_trans.Count > 0)
            {
                SqlTransaction trans = _trans.Pop();
                if (_trans.Count == 0) trans.Rollback();
                else trans.Rollback("Trans" + _trans.Count);
            }
        }
    }
}
