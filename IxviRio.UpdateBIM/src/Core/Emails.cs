using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using IxviRio.UpdateBIM.Core.Model;

namespace IxviRio.UpdateBIM.Core
{
    /// <summary>
    /// Emails are not sent from here. They are queued as rows for another process to deliver.
    /// </summary>
    public class Emails
    {

        /// <summary>
        /// Envia un email.
        /// </summary>
        /// <param name="nombreDestinatario">Nombre del destinatario</param>
        /// <param name="emailDestinatario">Email del destinatario</param>
        /// <param name="asunto">Asunto del email</param>
        /// <param name="texto">Texto del email</param>
        public static void EnviarEmail(string emailDestinatario, string nombreDestinatario, string asunto, string texto, bool esEmailLicencia = false, string emailReplyTo = "")
        {
            // The invitation sender is the user found with this email lookup. If none is found, no
            // row is written and an error is shown.
            var adminInvitations = Model.Repositories.cManageUsers.getUserByEmail("");

            if (adminInvitations != null && adminInvitations.Id != null && adminInvitations.Id != Guid.Empty)
            {

                var command = "INSERT INTO UsersEmailInvitation (EmailTo, EmailSubject, EmailContent, EmailDate, IdUserInvitation) VALUES (@EmailTo, @EmailSubject, @EmailContent, GETDATE(), @IdUserInvitation)";
                var param = new Dictionary<string, object>()
                {
                    {"@EmailTo", emailDestinatario},
                    {"@EmailSubject",  asunto},
                    {"@EmailContent",  texto},
                    {"@IdUserInvitation", adminInvitations.Id},
                };

                try
                {
                    using (var dataReader = AppCore.BdMelvilia.EjecutarConsulta(command, param, false))
                    {
                        // No inserted row counts as failure. Like a thrown error, it is reported
                        // to the user and never raised to the caller.
                        if (dataReader == null || (dataReader != null && dataReader.RecordsAffected == 0))
                        {
                            Mensajes.MostrarError(Conversion.Idioma("No se ha podido enviar el email", manageTranslations: AppCore.translations));
                        }
                    }
                }
                catch (Exception)
                {
                    Mensajes.MostrarError(Conversion.Idioma("No se ha podido enviar el email", manageTranslations: AppCore.translations));
                }
            }
            else
            {
                Mensajes.MostrarError(Conversion.Idioma("No se ha podido enviar el email", manageTranslations: AppCore.translations));
            }

        }
        private static string TextToHtml(string text)
        {
            try
            {
                // Primero protegemos el HTML que ya contenga el texto
                text = System.Web.HttpUtility.HtmlEncode(text);

                // Convertimos cada tipo de salto de línea en un <br>
                text = text.Replace("\r\n", "\r");
                // All line endings are first normalised to a single \r, so \r\n does not produce
                // two breaks.
                text = text.Replace("\n", "\r");
                text = text.Replace("\r", "<br>\r\n");
                // Each run of two spaces keeps its width in HTML. This runs after HtmlEncode, so
                // the &nbsp; entity is not escaped again.
                text = text.Replace("  ", " &nbsp;");

                // Encerramos el texto en un <pre> para conservar los espacios
                text = "<pre>" + text + "</pre>";
            }
            catch (System.Exception)
            {
            }

            return text;
        }
        private static void SendCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (!e.Cancelled)
                {
                    var error = e.Error;
                }
            }
            catch (Exception)
            {

            }
        }

        private static void SendCompletedCallback_Licencia(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (!e.Cancelled)
                {
                    var error = e.Error;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Devuelve true si el email es válido o false en caso contrario.
        /// </summary>
        /// <param name="email">Email que se desea comprobar</param>
        /// <returns></returns>
        public static bool EmailValido(string email)
        {
            EmailAddressAttribute EmailvalAttr = new EmailAddressAttribute();
            // A null email passes this attribute's check, so callers must reject null separately.
            return EmailvalAttr.IsValid(email);
        }
    }
}
