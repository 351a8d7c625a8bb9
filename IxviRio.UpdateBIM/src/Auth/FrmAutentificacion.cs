/*
 * Login dialog that checks the typed email and Base64-encodes "user:pass" from its ISO-8859-1
 * bytes. It passes that string to UserWeb.authUsuario, and on a non-empty token it keeps the token
 * and email on the form, writes the encoded string and email to the registry, and closes with
 * DialogResult.OK. The two link labels open web pages in the shell and underline while hovered.
 * The checkbox switches password masking on and off.
 */
using IxviRio.UpdateBIM.Auth.Wordpress;
using IxviRio.UpdateBIM.Core;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace IxviRio.UpdateBIM.Auth
{
    public partial class FrmAutentificacion : Form
    {
        internal string encoded;
        internal string token { get; set; }
        internal string userName { get; set; }
        internal string email { get; set; }
        public FrmAutentificacion()
        {
            InitializeComponent();
            // The designer leaves PasswordChar at '\0', so this toggle starts the box masked with
            // '*', matching the unchecked "show password" box.
            txtPassword.PasswordChar = txtPassword.PasswordChar == '\0' ? '*' : '\0';

            lblUser.Text = Conversion.Idioma("Email");
            lblPassword.Text = Conversion.Idioma("Contraseña");
            btnAcept.Text = Conversion.Idioma("Acceder");
            lblRegistro.Text = Conversion.Idioma("Registro");
            lblRecuperarPass.Text = Conversion.Idioma("¿Has olvidado la contraseña?");
            chkPassword.Text = Conversion.Idioma("Mostrar contraseña");

        }
        private void button1_Click(object sender, EventArgs e)
        {
            string user = txtUser.Text;
            string pass = txtPassword.Text;
            // A malformed email is rejected here, before any call to the server, and focus returns
            // to the email box.
            if (!Emails.EmailValido(user))
            {
                Mensajes.MostrarAviso(Conversion.Idioma("El email no es correcto."));
                txtUser.Select();
            }
            else
            {
                encoded = getUserEncoded(user, pass);
                UserWeb usuario = UserWeb.authUsuario(encoded);
                // A null user or an empty token falls through silently: the form stays open and
                // the fields keep their text.
                if (usuario != null && !string.IsNullOrEmpty(usuario.Token))
                {
                    email = user;
                    token = usuario.Token;
                    // Both values are saved only after a successful login, so the registry never
                    // holds credentials that were refused.
                    AppCore.SetValorRegistroString("SOFTWARE\\IXVIRIO\\UpdateBIM", "userEncoded", encoded);

                    AppCore.SetValorRegistroString("SOFTWARE\\IXVIRIO\\UpdateBIM", "email", user);
                    // Setting DialogResult before Close makes ShowDialog return OK to whoever
                    // opened the form.
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }
        }

        internal static string getUserEncoded(string user, string pass)
        {
            string userPass = user + ":" + pass;
            return Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(userPass));
        }
        /// <summary>
        /// Reverses getUserEncoded: Base64 is decoded to Latin-1 bytes, converted to UTF-8 and read
        /// back as "user:pass". Input that is not valid Base64 throws FormatException.
        /// </summary>
        internal static string getUserDecoded(string encoded)
        {
            byte[] strConvert = Convert.FromBase64String(encoded);
            byte[] dataUTF8 = Encoding.Convert(Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, strConvert);
            string decodedString = System.Text.Encoding.UTF8.GetString(dataUTF8);
            return decodedString;
        }

        /// <summary>
        /// The casts to Label hold because these hover handlers are attached only to the two link
        /// labels.
        /// </summary>
        private void lblRegistro_MouseEnter(object sender, EventArgs e)
        {
            LabelUtils.subrayar((Label)sender);
        }

        private void lblRegistro_MouseLeave(object sender, EventArgs e)
        {
            LabelUtils.desSubrayar((Label)sender);
        }

        private void lblRecuperarPass_MouseEnter(object sender, EventArgs e)
        {
            LabelUtils.subrayar((Label)sender);
        }

        private void lblRecuperarPass_MouseLeave(object sender, EventArgs e)
        {
            LabelUtils.desSubrayar((Label)sender);
        }

        private void lblRegistro_Click(object sender, EventArgs e)
        {
            string url = "https://updates.example/new-user/";

            try
            {
                // Crear un ProcessStartInfo para abrir la URL
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                };
                // UseShellExecute is set to true so the URL is handed to the shell's default
                // handler. Any failure is caught and shown as an error rather than escaping the
                // click handler.
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError("Could not open the link: " + ex.Message);
            }
        }

        private void lblRecuperarPass_Click(object sender, EventArgs e)
        {
            string url = "https://updates.example/forgot-password-url/";

            try
            {
                // Crear un ProcessStartInfo para abrir la URL
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError("Could not open the link: " + ex.Message);
            }
        }

        private void chkPassword_CheckedChanged(object sender, EventArgs e)
        {
            // Checked shows the password as plain text; unchecked masks it again with '*'.
            if (chkPassword.Checked)
            {
                txtPassword.PasswordChar = '\0';
            }
            else
            {
                txtPassword.PasswordChar = '*';
            }
        }
    }
}
