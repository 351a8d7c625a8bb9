/*
 * Builds a modal prompt with a message, a text box and two buttons, shows it, and returns the
 * typed text only on OK. Cancel, Escape or closing the window give an empty string, the same
 * result as accepting an empty box.
 */
using System.Drawing;
using System.Windows.Forms;

namespace IxviRio.UpdateBIM.Core
{
    /// <summary>
    /// Pide un texto al usuario. Devuelve el texto escrito con Aceptar, o "" con Cancelar.
    /// </summary>
    public static class InputBox
    {
        public static string Show(string mensaje, string valorPorDefecto, string titulo)
        {
            using (Form form = new Form())
            {
                Label lblMensaje = new Label();
                TextBox txtValor = new TextBox();
                Button btnAceptar = new Button();
                Button btnCancelar = new Button();

                lblMensaje.Text = mensaje;
                lblMensaje.Location = new Point(12, 12);
                lblMensaje.Size = new Size(360, 32);

                // A null default shows as an empty box instead of failing.
                txtValor.Text = valorPorDefecto ?? string.Empty;
                txtValor.Location = new Point(12, 50);
                txtValor.Size = new Size(360, 20);

                btnAceptar.Text = Conversion.Idioma("Aceptar");
                // Setting DialogResult makes the button close the modal form with that result,
                // without any click handler.
                btnAceptar.DialogResult = DialogResult.OK;
                btnAceptar.Location = new Point(216, 84);
                btnAceptar.Size = new Size(75, 23);

                btnCancelar.Text = Conversion.Idioma("Cancelar");
                btnCancelar.DialogResult = DialogResult.Cancel;
                btnCancelar.Location = new Point(297, 84);
                btnCancelar.Size = new Size(75, 23);

                form.Text = titulo;
                form.ClientSize = new Size(384, 119);
                form.Controls.AddRange(new Control[] { lblMensaje, txtValor, btnAceptar, btnCancelar });
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                // Enter presses Aceptar and Escape presses Cancelar, each closing the dialog
                // through the DialogResult set on its button.
                form.AcceptButton = btnAceptar;
                form.CancelButton = btnCancelar;

                // The text is read while the form is still inside the using block, before it is
                // disposed.
                return form.ShowDialog() == DialogResult.OK ? txtValor.Text : string.Empty;
            }
        }
    }
}
