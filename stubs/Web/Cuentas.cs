// Stands in for the sign-in service that the add-in posts to (UserWeb.authUsuario, POST /login):
// it keeps its own accounts in a file (lines "email;passwordhash;active", made by "add-user") and
// hands out random opaque tokens that it remembers, in memory, for the email that signed in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace UpdateBIM.Web
{
    internal class Cuentas
    {
        private const int Iteraciones = 10000;
        private readonly string fichero;
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();

        internal Cuentas(string fichero)
        {
            this.fichero = fichero;
        }

        internal static bool EmailValido(string email)
        {
            return email != null && Regex.IsMatch(email, @"^[^@\s;]+@[^@\s;]+\.[^@\s;]+$");
        }

        /// <summary>
        /// Crea la cuenta, o la sustituye si el email ya existe.
        /// </summary>
        internal void Guardar(string email, string password, bool activa)
        {
            List<string> lineas = File.Exists(fichero) ? File.ReadAllLines(fichero).ToList() : new List<string>();
            lineas.RemoveAll(l => string.Equals(l.Split(';')[0], email, StringComparison.OrdinalIgnoreCase));
            byte[] sal = new byte[16];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(sal);
            lineas.Add(email + ";" + Convert.ToBase64String(sal) + ":" + Hash(password, sal) + ";" + (activa ? "1" : "0"));
            File.WriteAllLines(fichero, lineas);
        }

        /// <summary>
        /// POST /login con {email, password}: 200 {token}, o 401 {error} con el código que lee
        /// authUsuario. El fichero se lee en cada petición, así vale un add-user hecho en marcha.
        /// </summary>
        internal (int, JToken) Login(JObject cuerpo)
        {
            string email = (string)cuerpo?["email"];
            string password = (string)cuerpo?["password"] ?? "";
            if (!EmailValido(email)) return (401, Error("ERROR.INVALID_EMAIL"));

            string[] cuenta = File.Exists(fichero)
                ? File.ReadAllLines(fichero).Select(l => l.Split(';')).FirstOrDefault(c => c.Length == 3 && string.Equals(c[0], email, StringComparison.OrdinalIgnoreCase))
                : null;
            if (cuenta == null || !Comprobar(password, cuenta[1])) return (401, Error("ERROR.USER_OR_PASSWORD"));
            if (cuenta[2] != "1") return (401, Error("AUTH.USER_INACTIVE"));

            byte[] aleatorio = new byte[32];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(aleatorio);
            string token = BitConverter.ToString(aleatorio).Replace("-", "").ToLowerInvariant();
            tokens[token] = cuenta[0];
            return (200, new JObject { ["token"] = token });
        }

        /// <summary>
        /// El email al que se dio el token, o null si no lo dio este servicio.
        /// </summary>
        internal string EmailDeToken(string token)
        {
            return token != null && tokens.TryGetValue(token, out string email) ? email : null;
        }

        internal static JObject Error(string codigo)
        {
            return new JObject { ["error"] = codigo };
        }

        private static bool Comprobar(string password, string guardado)
        {
            string[] partes = guardado.Split(':');
            return partes.Length == 2 && Hash(password, Convert.FromBase64String(partes[0])) == partes[1];
        }

        private static string Hash(string password, byte[] sal)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, sal, Iteraciones))
                return Convert.ToBase64String(pbkdf2.GetBytes(32));
        }
    }
}
