/*
 * Static helpers show modal prompts through MsgBox and InputBox, each titled with
 * NombreAplicacion, and return the dialog result to callers as a bool or a string. Error and info
 * prompts pass the title through Conversion.Idioma, while warnings and questions use it as is.
 */
using System.Windows.Forms;
using Core;

namespace IxviRio.UpdateBIM.Core
{
    public class Mensajes
    {
        public static string NombreAplicacion => "IxviRio UpdateBIM";

        public static void MostrarAviso(string mensaje)
        {
            MsgBox.Show(mensaje, NombreAplicacion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void MostrarError(System.Exception excepcion)
        {
            // Puts the Idioma form of "Error", a colon and a blank line before the exception
            // message, then calls the string overload.
            MostrarError(Conversion.Idioma("Error") + ":\n\n" + excepcion.Message);
        }
        
        public static void MostrarError(string mensaje)
        {
            MsgBox.Show(mensaje, Conversion.Idioma(NombreAplicacion), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void MostrarInfo(string mensaje)
        {
            MsgBox.Show(mensaje, Conversion.Idioma(NombreAplicacion), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static bool Preguntar(string mensaje)
        {
            DialogResult result = MsgBox.Show(mensaje, NombreAplicacion, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            return (result == DialogResult.Yes);
        }

        public static bool PreguntarSiNo(string mensaje)
        {
            // Button2 is passed as the default button, unlike in Preguntar, which passes none.
            DialogResult result = MsgBox.Show(mensaje, NombreAplicacion, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            return (result == DialogResult.Yes);
        }

        public static bool PreguntarOKCancel(string mensaje)
        {
            DialogResult result = MsgBox.Show(mensaje, NombreAplicacion, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
            // Any result other than OK gives false.
            return (result == DialogResult.OK);
        }

        public static string PreguntarInputOKCancel(string mensaje, string defaultValue = "")
        {
            string result = InputBox.Show(mensaje, defaultValue, NombreAplicacion);

            return result;
        }
    }
}
