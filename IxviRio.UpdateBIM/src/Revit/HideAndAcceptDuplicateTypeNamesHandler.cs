using Autodesk.Revit.DB;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Al copiar tipos entre documentos, acepta sin diálogo los nombres de tipo repetidos usando
    /// los tipos que ya hay en el documento de destino.
    /// </summary>
    public class HideAndAcceptDuplicateTypeNamesHandler : IDuplicateTypeNamesHandler
    {
        public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args)
        {
            return DuplicateTypeAction.UseDestinationTypes;
        }
    }
}
