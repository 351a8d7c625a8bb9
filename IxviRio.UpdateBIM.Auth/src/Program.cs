using System;
using System.Windows.Forms;

namespace IxviRio.UpdateBIM.Auth
{
    static class Program
    {
        /// <summary>
        /// Función Principal que hace login o registro
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The login form is the main window. The process ends when it closes.
            Application.Run(new FrmAutentificacion());
        }
    }
}
