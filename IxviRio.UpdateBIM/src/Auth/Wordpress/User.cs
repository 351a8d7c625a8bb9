/*
 * Signs the user in lazily as a single shared instance and records the session in the Users table.
 * On first access the constructor reads stored encoded credentials from the registry and re-checks
 * them with the web login service through UserWeb. If nothing is stored or the check fails, it
 * shows the login form instead, and any token obtained is saved to the registry. Whether or not
 * login succeeded, the constructor then writes the machine entry and asks cManageUsers whether the
 * email is authorized. CerrarSesion resets this state, and id lazily resolves the database id from
 * the email.
 */
using IxviRio.UpdateBIM.Core;
using System;
using System.Windows.Forms;
using IxviRio.UpdateBIM.Revit;
using RestSharp;
using Newtonsoft.Json.Linq;
using System.Net;

namespace IxviRio.UpdateBIM.Auth.Wordpress
{
    public class User
    {
        /// <summary>
        /// Cached database id shared by every instance; Guid.Empty means not yet loaded.
        /// </summary>
        private static Guid _id { get; set; }
        public string token { get; set; }
        public string name { get; set; }
        public string userName { get; set; }
        public string email { get; set; }
        public bool IsAuthorized { get; set; }

        private static User _instance { get; set; }

        private User()
        {
            string encoded = AppCore.GetValorRegistroString("SOFTWARE\\IXVIRIO\\UpdateBIM", "userEncoded");

            if (String.IsNullOrEmpty(encoded))
            {
                MostrarFormLogin();
            }
            else
            {
                // A null result or an empty token falls back to the interactive login form.
                UserWeb user = UserWeb.authUsuario(encoded);
                if (user == null || String.IsNullOrEmpty(user.Token))
                {
                    MostrarFormLogin();
                }
                else
                {
                    token = user.Token;
                    AppCore.SetValorRegistroString("SOFTWARE\\IXVIRIO\\UpdateBIM", "accessToken", token);
                    email = user.Email;
                }
            }
            // Runs even if the form was cancelled, when email and token are still unset.
            guardarEntradaUserBaseDatos();
            IsAuthorized = Core.Model.Repositories.cManageUsers.IsUserAuthorized(email);
        }

        private static string EscaparSql(string valor)
        {
            // Doubling single quotes keeps the value inside a SQL string literal, e.g. O'Neil
            // becomes O''Neil; null stays null.
            return valor?.Replace("'", "''");
        }

        private bool guardarEntradaUserBaseDatos()
        {
            // Joins machine and user with '#', e.g. "PC01#user1".
            string maquina = AppCore.Maquina + "#" + AppCore.Usuario;

            // The row is matched by AppCore.getUser(), not by this instance's email field; the
            // method returns true regardless of the query result.
            Conexiones.ConsultaSql("Update Users set LastComputer = '" + EscaparSql(maquina) + "' WHERE email = '" + EscaparSql(AppCore.getUser()) + "'");

            return true;
        }

        private void MostrarFormLogin()
        {
            using (FrmAutentificacion frmAutentificacion = new FrmAutentificacion())
            {
                // On cancel no field is set, so token stays null and the next Instance access
                // builds a new User and shows the form again.
                if (frmAutentificacion.ShowDialog() == DialogResult.OK)
                {
                    token = frmAutentificacion.token;
                    AppCore.SetValorRegistroString("SOFTWARE\\IXVIRIO\\UpdateBIM", "accessToken", token);
                    userName = frmAutentificacion.userName;
                    email = frmAutentificacion.email;
                }
            }
        }

        public static User Instance
        {
            get
            {
                // A cached instance without a token is discarded, so a failed login is retried on
                // each access.
                if (_instance == null || String.IsNullOrEmpty(_instance.token))
                {
                    _instance = new User();
                }
                return _instance;
            }
        }

        public static void CerrarSesion()
        {
            // Dropping the cache and emptying the registry entries makes the next Instance access
            // find no stored credentials and show the login form.
            _instance = null;

            _id = Guid.Empty;

            AppCore.SetValorRegistroString("SOFTWARE\\IXVIRIO\\UpdateBIM", "userEncoded", "");
            AppCore.SetValorRegistroString("SOFTWARE\\IXVIRIO\\UpdateBIM", "email", "");
            AppCore.SetValorRegistroString("SOFTWARE\\IXVIRIO\\UpdateBIM", "accessToken", "");
            Revit.App._idUser = Guid.Empty;
            Revit.App._esAutorizado = false;
        }
        internal static Guid id
        {
            get
            {
                // The lookup repeats on each call until a row is found, because a missing match
                // leaves _id empty.
                if (_id.Equals(Guid.Empty))
                {
                    // May trigger the whole login flow if no user is cached yet.
                    User user = Instance;
                    var select = Conexiones.ConsultaSql("Select id from Users where email = '" + EscaparSql(user.email) + "'");
                    if (select != null && select.Rows.Count > 0)
                        _id = Guid.Parse(select.Rows[0].ItemArray[0]?.ToString() ?? "");
                }
                return _id;
            }
        }
    }

    internal class UserWeb
    {
        internal UserWeb(string token, string email)
        {
            Token = token;
            Email = email;
        }
        
        /// <summary>
        /// Decodes the stored credentials, expecting email and password separated by ':', and posts
        /// them as JSON; returns a UserWeb only on HTTP 200 with a token field, otherwise null.
        /// </summary>
        internal static UserWeb authUsuario(string encoded)
        {
            #region dataJson
            RestClient client = new RestClient(Conexiones.Direccion("UrlLogin", "https://auth.example/login"));
            RestRequest request = new RestRequest(Method.POST);

            string decoded = FrmAutentificacion.getUserDecoded(encoded);

            string email = decoded.Split(':')[0];
            string password = decoded.Split(':')[1];

            request.AddJsonBody(new { email, password });
            #endregion

            IRestResponse authentication = client.Execute(request);
            // An empty response body returns null without showing any message.
            if (String.IsNullOrEmpty(authentication.Content))
                return null;
            JObject authenticationJson = JObject.Parse(authentication.Content);

            if (authenticationJson != null)
            {
                // A 401 response maps the service's error code to a localized warning.
                if (authentication.StatusCode == HttpStatusCode.Unauthorized)
                {
                    string error = authenticationJson.GetValue("error")?.ToString();
                    switch (error)
                    {
                        case "ERROR.USER_OR_PASSWORD":
                            Mensajes.MostrarAviso(Conversion.Idioma("Email o contraseña incorrectos"));
                            break;
                        case "AUTH.USER_INACTIVE":
                            Mensajes.MostrarAviso(Conversion.Idioma("Usuario no autorizado"));
                            break;
                        case "ERROR.INVALID_EMAIL":
                            Mensajes.MostrarAviso(Conversion.Idioma("Email incorrecto"));
                            break;
                        default:
                            Mensajes.MostrarError(Conversion.Idioma("Error al intentar entrar en IxviRio UpdateBIM.") + "\n" + Conversion.Idioma("Por favor, intentelo de nuevo más tarde."));
                            break;
                    }
                }
                else if (authentication.StatusCode == HttpStatusCode.OK)
                {
                    // A 200 response without a token field also returns null without a message.
                    if (authenticationJson.GetValue("token") != null)
                    {
                        return new UserWeb(authenticationJson.GetValue("token")?.ToString() ?? "", email);
                    }
                }
                else
                    Mensajes.MostrarError(Conversion.Idioma("Error al intentar entrar en IxviRio UpdateBIM.") + "\n" + Conversion.Idioma("Por favor, intentelo de nuevo más tarde."));
            }

            return null;
        }

        internal string Token { get; }
        internal string Email { get; }
    }
}
