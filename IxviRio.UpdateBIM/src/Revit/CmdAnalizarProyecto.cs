/*
 * Opens the element control pane for the current Revit session once three checks pass in order:
 * database connection, no mandatory pending version, and a non-empty session token. A failed
 * connection or a mandatory update ends the command silently. A missing token signs the user out
 * and shows a sign-in notice. Any exception inside the try becomes a generic error message.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;

namespace IxviRio.UpdateBIM.Revit
{
    [TransactionAttribute(TransactionMode.Manual)]
    internal class CmdAnalizarProyecto : Command
    {
        protected override void Accion(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // This check sits outside the try, so an exception thrown here is not caught by the
            // handler below.
            if (!Core.AppCore.BdMelvilia.tieneConexion())
            {
                return;
            }

            try
            {
                if (Core.AppCore.ExistsNuevaVersion())
                {
                    if (Core.Actualizaciones.UpdateApp.ultimaVersion.IsMandatory)
                    {
                        return;
                    }
                }
                Auth.Wordpress.User user = Auth.Wordpress.User.Instance;

                if (!string.IsNullOrEmpty(user.token))
                {
                    Variables.eliminarIxviRioVersionFilePorMdona = false;
                    Variables.actualizarVersionEspecialMdona = false;

                    App.thisApp.ShowElementControl(commandData.Application);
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

        private Autodesk.Revit.UI.Result _EjecutarComando(Document document)
        {
            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
