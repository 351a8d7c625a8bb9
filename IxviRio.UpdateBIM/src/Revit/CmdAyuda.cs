/*
 * Shows the help form as a modal dialog and reports any failure through the generic error message.
 * Unlike the other commands here, it runs no connection, update or sign-in check first. It also
 * declares user32 window-enumeration and window-text imports for derived classes.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Windows;

namespace IxviRio.UpdateBIM.Revit
{
    [TransactionAttribute(TransactionMode.Manual)]
    internal class CmdAyuda : Command
    {
        protected override void Accion(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // The using block disposes the form however the dialog closes. The early return on
                // OK therefore has the same effect as falling through.
                using (Core.FrmAyuda f = new Core.FrmAyuda(false))
                {
                    if (f.ShowDialog() == DialogResult.OK)
                    {
                        return;
                    }
                }
            }
            catch (Exception)
            {
                Core.Mensajes.MostrarError(Core.Conversion.Idioma("Se ha producido un error durante el proceso en ejecución."));
            }
        }

        private Autodesk.Revit.UI.Result _EjecutarComando(Document document)
        {
            return Autodesk.Revit.UI.Result.Succeeded;
        }



        /// <summary>
        /// GetWindowText copies at most maxCount characters, including the terminator, so size the
        /// StringBuilder from GetWindowTextLength plus one.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        protected static extern int GetWindowText(IntPtr hWnd, StringBuilder strText, int maxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        protected static extern int GetWindowTextLength(IntPtr hWnd);

        /// <summary>
        /// EnumWindows calls the callback once per top-level window and stops early when the
        /// callback returns false.
        /// </summary>
        [DllImport("user32.dll")]
        protected static extern Boolean EnumWindows(EnumWindowsProc enumProc, IntPtr lParam);

        protected delegate Boolean EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        protected static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern UInt32 GetWindowThreadProcessId(IntPtr hWnd, out UInt32 processId);
    }
}
