using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Manual mode: Revit opens no transaction for this command.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    internal class CmdGestorContenido : Command
    {
        protected override void Accion(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Without a connection the command ends silently.
            if (!Core.AppCore.BdMelvilia.tieneConexion())
            {
                return;
            }

            try
            {
                // Only a mandatory new version blocks access; an optional one is ignored here.
                if (Core.AppCore.ExistsNuevaVersion())
                {
                    if (Core.Actualizaciones.UpdateApp.ultimaVersion.IsMandatory)
                    {
                        return;
                    }
                }
                Auth.Wordpress.User user = Auth.Wordpress.User.Instance;

                // An empty or null token means no valid session: sign out and warn.
                if (!string.IsNullOrEmpty(user.token))
                {
                    // Manager mode; the window sets GestorContenido.FormularioGestorAbierto itself.
                    App.thisApp.ShowGestorContenido(commandData.Application, true);
                }
                else
                {
                    Auth.Wordpress.User.CerrarSesion();
                    Core.Mensajes.MostrarAviso(Core.Conversion.Idioma("Debe iniciar sesión para usar el plugin IxviRio UpdateBIM"));
                }
            }
            catch (Exception)
            {
                Core.Mensajes.MostrarError(Core.Conversion.Idioma("Se ha producido un error durante el proceso en ejecución."));
            }
        }
    }
}
