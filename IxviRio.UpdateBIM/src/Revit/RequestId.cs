/*
 * The kinds of request the windows leave for RequestHandler. Execute and Execute2 each switch on a
 * subset of them, and any other value falls to a default branch that does nothing there.
 */
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Revit.Comands;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Windows;
using System.Windows.Threading;
using IxviRio.UpdateBIM.Manage.Model.Repositories;

namespace IxviRio.UpdateBIM.Revit
{
    public enum RequestId
    {
        /// <summary>
        /// First member, so it is the value 0 and the default of an unset RequestId.
        /// </summary>
        None,
        LoadFamilia,
        ActualizarFamilias,
        GetProjectInfo,
        BringToFront1,
        BringToFront2,
        SeleccionarElementos,
        BringToFront,
        CargarMaterial,
        CambiarMaterial,
        CargarParametros,
        LoadGroup,
        LimpiarParametrosTyposDuplicados,
        LoadFamiliadeProyecto,
        ActualizarParametrosFamilia,
        TraducirContenido,
        LoadFamiliaMultiple,
    }
}
