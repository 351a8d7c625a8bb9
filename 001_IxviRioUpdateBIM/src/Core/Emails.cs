/*
 * Queues an email by writing it as a row in the UsersEmailInvitation table through
 * AppCore.BdMelvilia, instead of sending it over SMTP here. Any failure to store the row is shown
 * to the user as one translated error message. The file also turns plain text into preformatted
 * HTML and checks address syntax with the DataAnnotations email attribute.
 */
using IxviRio.UpdateBIM.Core.Model;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Net.Mail;
using System.Web;

namespace IxviRio.UpdateBIM.Core
{
    public class Emails
    {
        public static void EnviarEmail(string emailDestinatario, string nombreDestinatario, string asunto, string texto, bool esEmailLicencia = false, string emailReplyTo = "")
        {
            var user = Model.Repositories.cManageUsers.getUserByEmail("");
            // The row needs a user Id for IdUserInvitation, so an absent user or an empty Guid
            // stops the insert.
            if (user != null && (user.Id != Guid.Empty))
            {
                // Values go in as SQL parameters, and GETDATE() stamps the row with the database
                // server's time.
                string sql = "INSERT INTO UsersEmailInvitation (EmailTo, EmailSubject, EmailContent, EmailDate, IdUserInvitation) VALUES (@EmailTo, @EmailSubject, @EmailContent, GETDATE(), @IdUserInvitation)";
                Dictionary<string, object> parametersInsert = new Dictionary<string, object>()
                        {
                            { "@EmailTo", emailDestinatario },
                            { "@EmailSubject", asunto },
                            { "@EmailContent", texto },
                            { "@IdUserInvitation", user.Id },
                        };
                try
                {
                    using (var dr = AppCore.BdMelvilia.EjecutarConsulta(sql, parametersInsert, false))
                    {
                        // Zero affected rows means nothing was stored, and it gets the same
                        // message as an exception.
                        if ((dr == null) || ((dr != null) && (dr.RecordsAffected == 0)))
                        {
                            Mensajes.MostrarError(Conversion.Idioma("No se ha podido enviar el email"));

                        }
                    }
                }
                catch (Exception)
                {
                    Mensajes.MostrarError(Conversion.Idioma("No se ha podido enviar el email"));
                }
            }
            else
            {
                Mensajes.MostrarError(Conversion.Idioma("No se ha podido enviar el email"));

            }
        }
        private static string TextToHtml(string text)
        {
            try
            {
                // Encoding runs first so that the <br> and &nbsp; tags added below are not
                // escaped.
                text = HttpUtility.HtmlEncode(text);
                // Every line ending becomes one \r and then one <br> tag, so "a\r\nb" and "a\nb"
                // both become "a<br>\r\nb".
                text = text.Replace("\r\n", "\r");
                text = text.Replace("\n", "\r");
                text = text.Replace("\r", "<br>\r\n");
                // Each pair of spaces becomes a space and &nbsp;, so runs of spaces are not
                // collapsed by HTML.
                text = text.Replace("  ", " &nbsp;");
                text = "<pre>" + text + "</pre>";

            }
            catch (Exception) { }
            return text;
        }
        private static void SendCompletedCallback(Object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled)
                {
                }
                else if (e.Error != null)
                {
                }
            }catch (Exception) { }
           
        }
        private static void SendCompletedCallback_Licencia(Object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled)
                {
                }
                else if (e.Error != null)
                {
                }
            }catch(Exception) { }
            
        }
        public static Boolean EmailValido(string email)
        {
            var checkEmail = new EmailAddressAttribute();
            return checkEmail.IsValid(email);
        }
    }
}
