/*
 * Shows the settings dialog and applies its results when it closes with OK. A changed language is
 * saved to the registry, made current and pushed to the ribbon and open forms. If a signed-in
 * email is stored, the user's id is looked up and their paid-account status is refreshed. Like the
 * other commands, it first requires a database connection and no mandatory pending version. Cancel
 * or any other result ends the command with nothing applied.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Windows.Forms;

namespace IxviRio.UpdateBIM.Revit
{
    [TransactionAttribute(TransactionMode.Manual)]
    internal class CmdConfiguracion : Command
    {
        protected override void Accion(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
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

                using (FrmConfiguracion f = new FrmConfiguracion())
                {
                    if (f.IsDisposed)
                    {

                    }
                    else if (f.ShowDialog() == DialogResult.OK)
                    {
                        // Comparing against the current language skips the registry write and the
                        // retranslation when the user kept the same language.
                        if (f.lengua != Core.AppCore.language) //Si se ha cambiado el idioma
                        {
                            Core.AppCore.SetValorRegistroString("SOFTWARE\\IXVIRIO\\UpdateBIM", "Idioma", f.lengua);
                            Core.AppCore.language = f.lengua; //Actualizamos el idioma
                            App.CambiarIdiomaRibbon(); //Traducción de la interficíe del add-in UpdateBIM Revit
                            App.thisApp.CambiarIdiomaFormsAbiertos();
                        }

                        // The stored registry email only decides whether the lookup runs; the id
                        // itself comes from the email the dialog returns. A Guid.Empty result
                        // leaves the authorization flag as it was.
                        if (!string.IsNullOrEmpty(Core.AppCore.GetValorRegistroString("SOFTWARE\\IXVIRIO\\UpdateBIM", "email"))) //USUARIO LOGEADO
                        {
                            App._idUser = Core.Model.Repositories.cManageUsers.GetIdUserByEmail(f.emailUsuario);

                            if (App._idUser != Guid.Empty)
                            {
                                App._esAutorizado = App.CompruebasiTieneCuentadePago(App._idUser);
                            }
                        }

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
    }
}
