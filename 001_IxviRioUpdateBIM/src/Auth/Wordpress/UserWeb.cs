/*
 * Trades the stored encoded credential for an access token by decoding it through
 * FrmAutentificacion, posting the email and password as JSON to the login service and reading the
 * JSON reply. A 401 becomes a localized warning chosen by the reply's error code, and any status
 * other than 200 or 401 becomes a generic error. Only a 200 that carries a token yields a UserWeb;
 * every other path returns null.
 */
using IxviRio.UpdateBIM.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Net;

namespace IxviRio.UpdateBIM.Auth.Wordpress
{
    internal class UserWeb
    {
        internal UserWeb(string token, string email)
        {
            Token = token;
            Email = email;
        }
        internal string Token { get; }
        internal string Email { get; }
        internal static UserWeb authUsuario(string encoded)
        {
            var client = new RestClient("https://auth.example/login");
            var request = new RestRequest();
            string decoded = FrmAutentificacion.getUserDecoded(encoded);
            // Splits on every colon, so a password containing ':' keeps only its text up to the
            // next colon, and a decoded string with no colon throws IndexOutOfRangeException.
            string email = decoded.Split(':')[0];
            string password = decoded.Split(':')[1];
            request.AddJsonBody(new { username = email, password = password });
            var response = client.ExecutePost(request);
            JObject contentResponse;
            try
            {
                // A missing or non-JSON body becomes an empty JObject, so the status code still
                // picks the branch and an unknown error code falls to the default message.
                contentResponse = JObject.Parse(response.Content ?? "");
            }
            catch (JsonReaderException)
            {
                contentResponse = new JObject();
            }
            if (contentResponse != null)
            {
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    string error = contentResponse.GetValue("error")?.ToString() ?? "";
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
                            Mensajes.MostrarError(Conversion.Idioma("Error al intentar entrar en IxviRio UpdateBIM.")
                                + "\n" + Conversion.Idioma("Por favor, intentelo de nuevo más tarde."));
                            break;
                    }
                }
                else if (response.StatusCode == HttpStatusCode.OK)
                {
                    // A 200 reply without a token shows no message and ends in the null return.
                    if(contentResponse.GetValue("token") != null)
                    {
                        string token = contentResponse.GetValue("token")?.ToString() ?? "";
                        return new UserWeb(token, email);
                    }
                }
                else
                {
                    Mensajes.MostrarError(Conversion.Idioma("Error al intentar entrar en IxviRio UpdateBIM.")
                            + "\n" + Conversion.Idioma("Por favor, intentelo de nuevo más tarde."));
                }
            }
            return null;
        }
    }
}
