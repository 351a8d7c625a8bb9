/*
 * Declares RequestId, the kinds of request that the handler can act on. CmdInsertTypeWeb, for
 * example, passes LoadFamilia to RequestHandler.Execute2.
 */
using System.Windows;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using IxviRio.UpdateBIM.Manage.Controls;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using IxviRio.UpdateBIM.Manage.View;
using IxviRio.UpdateBIM.Revit.App;
using IxviRio.UpdateBIM.Revit.Comands;
using IxviRio.UpdateBIM.Revit.LoadFamily;

namespace IxviRio.UpdateBIM.Revit
{
    public enum RequestId
    {
        /// <summary>
        /// None is the first member and so has the value 0, which is also the enum's default.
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
