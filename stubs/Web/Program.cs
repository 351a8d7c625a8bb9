// Stands in for the servers that the add-in calls over HTTP: the sign-in service (POST /login,
// Cuentas.cs), the product's web API on the UpdateBIM database (parameters/*, FamilyItems/*,
// ApiWeb.cs) and the public-IP lookup (GET /checkip). One local HttpListener answers them.
//   UpdateBIM.Web.exe [PREFIX] [--accounts FILE] [--db CONNECTION]   (PREFIX: http://127.0.0.1:5080/)
//   UpdateBIM.Web.exe add-user EMAIL PASSWORD [--inactive] [--accounts FILE]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UpdateBIM.Web
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string prefijo = "http://127.0.0.1:5080/";
            string fichero = "accounts.txt";
            string db = null;
            bool inactiva = false;
            var libres = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--accounts" && i + 1 < args.Length) fichero = args[++i];
                else if (args[i] == "--db" && i + 1 < args.Length) db = args[++i];
                else if (args[i] == "--inactive") inactiva = true;
                else libres.Add(args[i]);
            }
            var cuentas = new Cuentas(fichero);

            if (libres.Count > 0 && libres[0] == "add-user")
            {
                if (libres.Count != 3 || !Cuentas.EmailValido(libres[1]))
                {
                    Console.Error.WriteLine("Uso: UpdateBIM.Web.exe add-user EMAIL PASSWORD [--inactive] [--accounts FILE]");
                    return 2;
                }
                cuentas.Guardar(libres[1], libres[2], !inactiva);
                Console.WriteLine("Cuenta " + libres[1] + (inactiva ? " (inactiva)" : "") + " guardada en " + Path.GetFullPath(fichero));
                return 0;
            }
            if (libres.Count > 1 || (libres.Count == 1 && !libres[0].StartsWith("http")))
            {
                Console.Error.WriteLine("Uso: UpdateBIM.Web.exe [PREFIX] [--accounts FILE] [--db CONNECTION]");
                return 2;
            }
            if (libres.Count == 1) prefijo = libres[0].EndsWith("/") ? libres[0] : libres[0] + "/";

            var api = db != null ? new ApiWeb(db, cuentas) : null;
            var rutas = new Dictionary<string, Func<HttpListenerRequest, (int, JToken)>>(StringComparer.OrdinalIgnoreCase)
            {
                ["POST /login"] = r => cuentas.Login(LeerJson(r)),
                ["GET /parameters/list_parameters_values"] = r => api.ListarValores(r.QueryString),
                ["POST /parameters/list_familyitem"] = r => api.ListarItems(LeerJson(r)),
                ["POST /FamilyItems/upload_document"] = r => api.SubirDocumento(LeerJson(r)),
                ["POST /FamilyItems/delete_document"] = r => api.BorrarDocumento(LeerJson(r)),
            };

            var listener = new HttpListener();
            listener.Prefixes.Add(prefijo);
            listener.Start();
            string raiz = new Uri(prefijo.Replace("://+", "://localhost").Replace("://*", "://localhost")).AbsolutePath.TrimEnd('/');
            Console.WriteLine("Escuchando en " + prefijo + (api == null ? " (sin --db: solo /login)" : ""));
            Console.WriteLine("Cuentas: " + Path.GetFullPath(fichero));

            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                string ruta = ctx.Request.Url.AbsolutePath;
                if (ruta.StartsWith(raiz, StringComparison.OrdinalIgnoreCase)) ruta = ruta.Substring(raiz.Length);
                string clave = ctx.Request.HttpMethod + " " + ruta.TrimEnd('/');
                if (clave.Equals("GET /checkip", StringComparison.OrdinalIgnoreCase))
                {
                    // The public-IP lookup (checkip): the caller's address, in the page that service gives.
                    Responder(ctx, 200, "text/html", "<html><body>Current IP Address: " + ctx.Request.RemoteEndPoint.Address + "</body></html>");
                    continue;
                }
                (int estado, JToken cuerpo) respuesta;
                try
                {
                    if (!rutas.TryGetValue(clave, out var atender)) respuesta = (404, Cuentas.Error("NOT_FOUND"));
                    else if (api == null && !clave.Equals("POST /login", StringComparison.OrdinalIgnoreCase)) respuesta = (503, Cuentas.Error("NO_DATABASE"));
                    else respuesta = atender(ctx.Request);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    respuesta = (500, Cuentas.Error(ex.Message));
                }
                Console.WriteLine(clave + " -> " + respuesta.estado);
                Responder(ctx, respuesta.estado, "application/json", respuesta.cuerpo.ToString(Newtonsoft.Json.Formatting.None));
            }
        }

        private static void Responder(HttpListenerContext ctx, int estado, string tipo, string texto)
        {
            byte[] datos = Encoding.UTF8.GetBytes(texto);
            ctx.Response.StatusCode = estado;
            ctx.Response.ContentType = tipo + "; charset=utf-8";
            ctx.Response.ContentLength64 = datos.Length;
            ctx.Response.OutputStream.Write(datos, 0, datos.Length);
            ctx.Response.Close();
        }

        /// <summary>
        /// El cuerpo JSON de la petición; null si está vacío o no es un objeto.
        /// </summary>
        private static JObject LeerJson(HttpListenerRequest request)
        {
            using (var lector = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                string texto = lector.ReadToEnd();
                try { return JToken.Parse(texto) as JObject; }
                catch (Newtonsoft.Json.JsonException) { return null; }
            }
        }
    }
}
