using System.Windows.Forms;

namespace IxviRio.UpdateBIM.Core
{
    /// <summary>
    /// Cuadro de mensaje del add-in (Mensajes lo usa para avisos, errores y preguntas).
    /// </summary>
    public static class MsgBox
    {
        public static DialogResult Show(string texto, string titulo, MessageBoxButtons botones, MessageBoxIcon icono)
        {
            return MessageBox.Show(texto, titulo, botones, icono);
        }

        public static DialogResult Show(string texto, string titulo, MessageBoxButtons botones, MessageBoxIcon icono, MessageBoxDefaultButton botonPorDefecto)
        {
            return MessageBox.Show(texto, titulo, botones, icono, botonPorDefecto);
        }
    }
}
