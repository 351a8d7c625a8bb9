/*
 * Enum names double as shared-parameter names: RequestHandler passes IxviRioVersionFile.ToString()
 * as the parameter to read or clear, so renaming a member changes which parameter is used.
 */
using System;
using IxviRio.UpdateBIM.Manage.Model;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using System.Data.Common;
using System.Data.SqlClient;

namespace IxviRio.UpdateBIM.Core
{
    public enum NombreGrupoParametroCompartido { Version }
    public enum NombreParametroCompartido { IxviRioVersionFile, IxviRioVersionFile2, IxviRioVersionParameter, IxviRioGroupFile }
    public enum TipoElemento { IxviRioVersionFile }
}
