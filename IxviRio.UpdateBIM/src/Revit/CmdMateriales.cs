using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Manual mode: Revit opens no transaction for this command; the materials form makes its
    /// changes through requests.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    internal class CmdMateriales : Command
    {
        protected override void Accion(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The form reads manufacturers and parameters from the database; without a
            // connection the command ends silently.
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

                App.thisApp.ShowMateriales(commandData.Application);
            }
            catch (Exception)
            {
                Core.Mensajes.MostrarError(Core.Conversion.Idioma("Se ha producido un error durante el proceso en ejecución."));
            }
        }
    }
}
