/*
 * Resolves the signed-in user once and keeps it as a lazily built singleton. The constructor tries
 * an encoded credential stored in the registry through UserWeb, or else shows the login dialog. It
 * then saves the token, writes this machine and OS user into the Users table and checks
 * authorization by email. id looks up and caches the database id for that email, and CerrarSesion
 * clears the singleton, that cache, the registry values and App's user fields, so the next
 * Instance access starts over.
 */
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Revit;
using System;
using System.Windows.Forms;

namespace IxviRio.UpdateBIM.Auth.Wordpress
{
    public class User
    {
        #region PRIVATE
        /// <summary>
        /// Registry key under which the userEncoded, email and accessToken values are read and
        /// written.
        /// </summary>
        private const string keyPadreRegistro = "SOFTWARE\\IXVIRIO\\UpdateBIM";
        /// <summary>
        /// Cached database id; Guid.Empty means not yet resolved and makes id query again.
        /// </summary>
        private static Guid _id { get; set; }
        #endregion
        #region PUBLIC
        public string token { get; set; }
        public string name { get; set; }
        public string userName { get; set; }
        public string email { get; set; }
        public bool IsAuthorized { get; set; }
        #endregion
        #region SINGLETON
        /// <summary>
        /// Instancia del usuarioWP
        /// </summary>
        private static User _instance { get; set; }
        /// <summary>
        /// Creamos la instancia
        /// </summary>
        private User()
        {
            //Comprobamos si está logueado
            string userEncoded = AppCore.GetValorRegistroString(keyPadreRegistro, "userEncoded");
            if (string.IsNullOrEmpty(userEncoded))
            {
                MostrarFormLogin();
            }
            else
            { 
                UserWeb userWeb = UserWeb.authUsuario(userEncoded);
                if(userWeb == null || string.IsNullOrEmpty(userWeb.Token))
                {
                    MostrarFormLogin();
                }
                else
                {
                    token = userWeb.Token;
                    AppCore.SetValorRegistroString(keyPadreRegistro, "accessToken", token);
                    email = userWeb.Email;
                }
            }
            // Runs whether or not login succeeded, so after a cancelled dialog email is still null
            // when IsAuthorized is computed.
            guardarEntradaUserBaseDatos();
            IsAuthorized = cManageUsers.IsUserAuthorized(email);
        }
        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal, e.g. a'b becomes
        /// a''b; null becomes an empty string.
        /// </summary>
        private static string EscaparSql(string valor) => (valor ?? "").Replace("'", "''");
        private bool guardarEntradaUserBaseDatos()
        {
            string computerInfo = AppCore.Maquina + "#" + AppCore.Usuario;
            // The WHERE matches AppCore.getUser(), not this instance's email, and the method
            // returns true whatever the update did.
            string sql = "Update Users set LastComputer = '" + EscaparSql(computerInfo) + "' WHERE email = '" + EscaparSql(AppCore.getUser()) + "'";
            Conexiones.ConsultaSql(sql);
            return true;
        }
        private void MostrarFormLogin() {
            using (FrmAutentificacion frmAutentificacion = new FrmAutentificacion())
            {
                // Cancelling leaves token, userName and email unset; since Instance rebuilds while
                // token is empty, the next access reruns the constructor and shows the dialog
                // again.
                if (frmAutentificacion.ShowDialog() == DialogResult.OK)
                {
                    token = frmAutentificacion.token;
                    AppCore.SetValorRegistroString(keyPadreRegistro, "accessToken", token);
                    userName = frmAutentificacion.userName;
                    email = frmAutentificacion.email;
                }
            }
        }
        /// <summary>
        /// Instancia de la clase
        /// </summary>
        public static User Instance
        {
            get
            {
                if (_instance == null || string.IsNullOrEmpty(_instance.token))
                {
                    _instance = new User();
                }
                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// Cerramos sesión
        /// </summary>
        public static void CerrarSesion()
        {
            _instance = null;
            _id = Guid.Empty;
            AppCore.SetValorRegistroString(keyPadreRegistro, "userEncoded", "");
            AppCore.SetValorRegistroString(keyPadreRegistro, "email", "");
            AppCore.SetValorRegistroString(keyPadreRegistro, "accessToken", "");
            App._idUser = Guid.Empty;
            App._esAutorizado = false;
        }

        #region INTERNALS
        internal static Guid id
        {
            get
            {
                if (_id.Equals(Guid.Empty))
                {
                    User user = Instance;
                    string sql = "Select id from Users where email = '" + EscaparSql(user.email) + "'";
                    System.Data.DataTable response = Conexiones.ConsultaSql(sql);
                    if (response != null && response.Rows.Count > 0)
                    {
                        // Reads the first column of the first row; a null cell becomes an empty
                        // string, which Guid.Parse rejects with FormatException. With no matching
                        // row _id stays empty, so the query runs again on the next access.
                        _id = Guid.Parse(response.Rows[0].ItemArray[0]?.ToString() ?? "");
                    }
                }
                return _id;
            }
        }
        #endregion
    }
}
