using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Base de los comandos de la cinta: Revit llama a Execute y este entrega los datos del
    /// comando a Accion, que cada comando sobrescribe. Accion trata sus propios errores.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public abstract class Command : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Accion(commandData, ref message, elements);
            return Result.Succeeded;
        }

        protected abstract void Accion(ExternalCommandData commandData, ref string message, ElementSet elements);
    }
}
