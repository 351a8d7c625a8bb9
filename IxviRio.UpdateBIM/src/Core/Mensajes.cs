/*
 * Helpers for the application's modal dialogs and its label styling. LabelUtils switches a label
 * between underlined green text and regular black text. Mensajes shows warnings, errors,
 * information and questions through MsgBox, with the application name as the caption. Its question
 * helpers turn the button the user picks into a bool.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace IxviRio.UpdateBIM.Core
{
    public class LabelUtils
    {
        public static void subrayar(Label label)
        {
            // A new Font is built from the same name and point size with only the underline style,
            // so any bold or italic style the label had is dropped.
            label.Font = new Font(label.Font.Name, label.Font.SizeInPoints, FontStyle.Underline);
            label.ForeColor = Color.FromArgb(0, 178, 0);
        }
        public static void desSubrayar(Label label)
        {
            label.Font = new Font(label.Font.Name, label.Font.SizeInPoints, FontStyle.Regular);
            label.ForeColor = Color.Black;
        }
    }

    public class Mensajes
    {
        public static string NombreAplicacion
        {
            get { return "IxviRio UpdateBIM"; }
        }

        public static void MostrarAviso(string mensaje)
        {
            MsgBox.Show(mensaje, NombreAplicacion, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        public static void MostrarError(Exception excepcion)
        {
            // The shown text is the translated word "Error", a colon, a blank line, and then the
            // exception's message.
            MostrarError(Conversion.Idioma("Error") + ":\n\n" + excepcion.Message);
        }

        public static void MostrarError(string mensaje)
        {
            MsgBox.Show(mensaje, NombreAplicacion.Idioma(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void MostrarInfo(string mensaje)
        {
            MsgBox.Show(mensaje, NombreAplicacion.Idioma(), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static bool Preguntar(string mensaje)
        {
            return (MsgBox.Show(mensaje, NombreAplicacion, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes);
        }
        public static bool PreguntarSiNo(string mensaje)
        {
            // Unlike Preguntar, the second button, No, is the default, so pressing Enter answers
            // no.
            return (MsgBox.Show(mensaje, NombreAplicacion, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes);
        }

        public static bool PreguntarOKCancel(string mensaje)
        {
            // Only OK returns true, and any other result gives false.
            return (MsgBox.Show(mensaje, NombreAplicacion, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.OK);
        }

        public static string PreguntarInputOKCancel(string mensaje, string defaultValue = "")
        {
            return InputBox.Show(mensaje, defaultValue, NombreAplicacion);
        }
    }
}
