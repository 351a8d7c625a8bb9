/*
 * Reads, writes and creates Revit shared parameters on elements, and checks an element's type
 * against a product database. The static setters look a parameter up by name through Existe and
 * write it. They open their own transaction only when given a UIDocument whose document has none
 * open. The static getters return null when the parameter is missing or has no value. The instance
 * Crear methods take a path from FicheroParametros and point the application-wide
 * SharedParametersFilename at it. They then get or create a Text definition there, bind it to a
 * category, and afterwards put the earlier file name back and call Borrar, so that application
 * setting is the state these methods share. ExisteTypoEnUpdateBIM queries the database through
 * Conexiones.ConsultaSql and may raise two flags in Variables, and an extension class exposes two
 * of the static methods on Element.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using IxviRio.UpdateBIM.Revit.Quarovia;
using Variables = IxviRio.UpdateBIM.Revit.Variables;

namespace IxviRio.UpdateBIM.Core
{
    /// <summary>
    /// Static members read and write values; the instance members bind parameter definitions but
    /// read no instance fields, so any instance can call them. Each binding method changes
    /// SharedParametersFilename for its duration and restores it at its end.
    /// </summary>
    public class ParametroCompartido
    {
        /// <summary>
        /// Looks the name up through LookupParameter, which yields a single parameter even when
        /// several share the name. A null element, a name that is not found, or any exception from
        /// the lookup all give null, so callers only test for null.
        /// </summary>
        public static Parameter Existe(Element element, string sNombre)
        {
            Parameter oParam = null;

            try
            {
                if (null != element)
                {
                    oParam = element.LookupParameter(sNombre);
                }
            }
            catch (Exception)
            {
            }

            return oParam;
        }

        //************** establecer parámetros **************************************************************
        public static void EstablecerValor(Element element, string sNombre, string sValor, UIApplication uiapp = null, UIDocument uidoc = null)
        {
            // The transaction branch runs only when a UIDocument is passed and its document has no
            // open transaction. With no uidoc, or inside a caller's transaction, the value is
            // written directly and any exception reaches the caller. In the transaction branch
            // every exception is swallowed.
            if (uidoc != null && !uidoc.Document.IsModifiable)
            {
                try
                {
                    using (Transaction newTransaction = new Transaction(uidoc.Document))
                    {
                        // Commit is reached only when nothing throws; if GetTypeId, GetElement or
                        // Set throws, disposing the started transaction rolls it back and the
                        // empty catch hides the failure.
                        newTransaction.Start("New Transaction cause no transaction was open");

                        // Only this branch checks the type: when the element's type is a
                        // GroupType, the value goes to the group type, which every instance of
                        // that group shares. An element without a type gives InvalidElementId,
                        // GetElement returns null, and the element itself is used.
                        ElementId tipoId = element.GetTypeId();
                        Parameter param = null;
                        Element tipoElement = uidoc.Document.GetElement(tipoId);
                        if (tipoElement is GroupType)
                        {
                            param = ParametroCompartido.Existe(tipoElement, sNombre);
                        }
                        else
                        {
                            param = ParametroCompartido.Existe(element, sNombre);
                        }
                        if (param != null)
                        {
                            param.Set(sValor);
                        }
                        // A missing parameter still commits the transaction, which then holds no
                        // change.
                        newTransaction.Commit();
                    }
                }
                catch(Exception)
                {
                }
            }
            else
            {
                // Direct path with no GroupType redirection, so a group instance gets the value on
                // itself. Revit refuses changes outside a transaction, so without a uidoc the
                // caller must already have one open.
                Parameter param = ParametroCompartido.Existe(element, sNombre);
                if (param != null)
                {
                    param.Set(sValor);
                }
            }
        }

        /// <summary>
        /// Same transaction rule as the string EstablecerValor, but the value always goes to the
        /// element itself, even for a group instance. Use this method when the instance, not its
        /// GroupType, must carry the value.
        /// </summary>
        public static void EstablecerValorGrupo(Element element, string sNombre, string sValor, UIApplication uiapp = null, UIDocument uidoc = null)
        {
            if (uidoc != null && !uidoc.Document.IsModifiable)
            {
                try
                {
                    using (Transaction newTransaction = new Transaction(uidoc.Document))
                    {
                        newTransaction.Start("New Transaction cause no transaction was open");

                        Parameter param = ParametroCompartido.Existe(element, sNombre);
                        if (param != null)
                        {
                            param.Set(sValor);
                        }
                        // As in EstablecerValor, an exception before this line leaves the
                        // transaction uncommitted, and disposal rolls it back.
                        newTransaction.Commit();
                    }
                }
                catch(Exception)
                {
                }
            }
            else
            {
                Parameter param = ParametroCompartido.Existe(element, sNombre);
                if (param != null)
                {
                    param.Set(sValor);
                }
            }
        }

        //intenta modificar a nivel de tipo cuando es posible, y es de tipo string
        internal static bool EstablecerValorEnTipo(Element elem, string sNombre, string sValor)
        {
            // Writes on the element's type where one is reached, and only when that parameter
            // stores text. The first branch whose element matches and whose parameter qualifies
            // sets the value and returns true. No transaction is opened, so the caller must hold
            // one. modif never changes, so every other case returns false: a null element, a
            // missing parameter or a non-text one.
            bool modif = false;

            // Walls and floors are redirected to WallType and FloorType, so one write changes the
            // value seen by every wall or floor of that type.
            if (null != (elem as Wall))
            {
                Element wt = (elem as Wall).WallType;
                Parameter p = wt.LookupParameter(sNombre);
                if (null != p)
                {
                    if (p.StorageType == StorageType.String)
                    {
                        p.Set(sValor);   //parámetro de instancia, todos del mismo tipo
                        return true;
                    }
                }
            }

            if (null != (elem as Floor))
            {
                Element wt = (elem as Floor).FloorType;
                Parameter p = wt.LookupParameter(sNombre);
                if (null != p)
                {
                    if (p.StorageType == StorageType.String)
                    {
                        p.Set(sValor);   //parámetro de instancia, todos del mismo tipo
                        return true;
                    }
                }
            }

            // For RoofType, FootPrintRoof and Ceiling the lookup is on elem itself. A RoofType is
            // already a type, while a FootPrintRoof or Ceiling instance is written as an instance.
            if (null != (elem as RoofType))
            {
                Element wt = elem;
                Parameter p = wt.LookupParameter(sNombre);
                if (null != p)
                {
                    if (p.StorageType == StorageType.String)
                    {
                        p.Set(sValor);   //parámetro de instancia, todos del mismo tipo
                        return true;
                    }
                }
            }

            if (null != (elem as FootPrintRoof))
            {
                Element wt = elem;
                Parameter p = wt.LookupParameter(sNombre);
                if (null != p)
                {
                    if (p.StorageType == StorageType.String)
                    {
                        p.Set(sValor);   //parámetro de instancia, todos del mismo tipo
                        return true;
                    }
                }
            }

            if (null != (elem as Ceiling))
            {
                Element wt = elem;
                Parameter p = wt.LookupParameter(sNombre);
                if (null != p)
                {
                    if (p.StorageType == StorageType.String)
                    {
                        p.Set(sValor);   //parámetro de instancia, todos del mismo tipo
                        return true;
                    }
                }
            }

            // A family instance writes to its FamilySymbol. The instance and the symbol are both
            // checked with IsValidObject first, so a deleted element or an invalid symbol falls
            // through to false instead of throwing.
            if (null != (elem as FamilyInstance))
            {
                var el = elem as FamilyInstance;
                if (el.IsValidObject)
                {
                    var st = el.Symbol;
                    if (null != st)
                    {
                        if (st.IsValidObject)
                        {
                            Parameter p = st.LookupParameter(sNombre);
                            if (null != p)
                            {
                                if (p.StorageType == StorageType.String)
                                {
                                    p.Set(sValor);   //parámetro de instancia, todos del mismo tipo
                                    return true;
                                }
                            }
                        }
                    }
                }

            }

            return modif;
        }

        /// <summary>
        /// Makes text usable inside a SQL string literal by doubling each single quote, and maps
        /// null to an empty string. Example: A'B becomes A''B, which the N'...' literal reads back
        /// as A'B. Only names pass through here; Guid values are concatenated as they are.
        /// </summary>
        private static string TextoSql(string texto)
        {
            return (texto ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Decides from the database whether the element's type counts as present. A null or
        /// invalid element counts as present. The type rows of the version's family item are
        /// searched first by element.Name, then by the symbol's name for a family instance. As a
        /// last check, the family item is tested for IsGroup = 1.
        /// </summary>
        public static bool ExisteTypoEnUpdateBIM(Element element, string version)
        {
            if (element == null || !element.IsValidObject)
            {
                return true;
            }

            bool bExisteDatoEnUpdate = false;
            // The special-change check needs the expected manufacturer and a non-empty family item
            // id; the later queries run with whatever idFamilyItem holds, Guid.Empty included.
            AppCore.GetVersionData(version, out Guid idManufacturer, out Guid idFamilyItem, out string sName);
            bool cambioEspecialTendero = false;

            if (idManufacturer == Constantes.idManufacturer && idFamilyItem != Guid.Empty)
            {
                //Traemos la familia
                DataTable dtTF = Conexiones.ConsultaSql(
                      "SELECT d.Name FROM FamilyItem " +
                          "INNER JOIN FamilyItem_Document fid ON FamilyItem.Id = fid.IdFamilyItem " +
                          "INNER JOIN Document d ON fid.IdDocument = d.Id " +
                          "where fid.IdFamilyItem = '" + idFamilyItem.ToString() + "'");
                // Only the first returned document name is used, and it is compared by
                // ComprobarCambioEspecialAlrorio against the element's name.
                if (dtTF != null && dtTF.Rows.Count > 0)
                {
                    cambioEspecialTendero = CambioFamiliasActualizar.ComprobarCambioEspecialAlrorio(dtTF.Rows[0].ItemArray[0].ToString(), element.Name);
                }
                // A positive check sets both flags in Variables and returns false at once,
                // skipping every type query. This method never clears those flags, so later
                // callers see them until other code resets them.
                if (cambioEspecialTendero)
                {
                    Variables.actualizarVersionEspecialAlrorio = true;
                    Variables.eliminarIxviRioVersionFilePorAlrorio = true;
                    return false;
                }
            }

            // Finds type rows of this family item, joined through manufacturer and versioned
            // documents and limited to documents with IdData, matching the element's own name.
            // Column 2 of each row is Document.Name, which the comparisons below use.
            DataTable dtTipos = Conexiones.ConsultaSql(
                       "SELECT Manufacturer.Name, Tipos.Name, Document.Name, Document.IdData FROM FamilyItem " +
                           "INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem " +
                           "INNER JOIN Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id " +
                           "INNER JOIN Manufacturer ON FamilyItem.IdManufacturer = Manufacturer.Id " +
                           "INNER JOIN FamilyItem_Document_Version ON FamilyItem.Id = FamilyItem_Document_Version.IdFamilyItem " +
                           "INNER JOIN Document ON FamilyItem_Document_Version.IdDocument = Document.Id " +
                           "WHERE FamilyItem.Id = '" + idFamilyItem.ToString() + "' AND Tipos.Name = N'" + TextoSql(element.Name) + "' AND IdData IS NOT NULL");
            // A null table, whatever made ConsultaSql return it, is treated as a match, so the
            // element counts as present.
            if (dtTipos == null)
            {
                return true;
            }
            else if (dtTipos != null && dtTipos.Rows.Count > 0)
            {
                // Found by element name: a family instance counts as present only when the
                // document's file name without extension equals its symbol's FamilyName. Example:
                // a Document.Name of Panel_A.rfa becomes Panel_A, so a symbol of family Panel_A
                // gives true and any other family gives false.
                if (element is FamilyInstance fi && fi.IsValidObject)
                {
                    var tipoBD = fi.Symbol;
                    if (tipoBD != null && tipoBD.IsValidObject)
                    {
                        if (System.IO.Path.GetFileNameWithoutExtension(dtTipos.Rows[0].ItemArray[2].ToString()) == tipoBD.FamilyName) //cuando nombre tipo es igual a nombre familia : N_1_1 == 20_07_10_PLACA_BASE_48X48
                        {
                            //equivale a instancia actualizar
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        //No es valid object la familia del BD
                        return false;
                    }
                }
                else
                {
                    //No es posible obtener esa variable = > hacemos como si hubiesemos encontrado el elemento en nuestra BD(desde ata o hasta dni)
                    return true;
                }
            }
            else
            {
                // No row for element.Name: a family instance is searched again by its symbol's
                // type name, and a hit uses the same file-name comparison. No hit, a null table or
                // an element that is not a family instance falls through to the group check.
                if (element is FamilyInstance fi && fi.IsValidObject)
                {
                    var tipoProyecto = fi.Symbol;
                    if (tipoProyecto != null && tipoProyecto.IsValidObject)
                    {
                        string nombreTipoProyecto = tipoProyecto.Name;
                        dtTipos = Conexiones.ConsultaSql(
                          "SELECT Manufacturer.Name, Tipos.Name, Document.Name, Document.IdData FROM FamilyItem " +
                              "INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem " +
                              "INNER JOIN Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id " +
                              "INNER JOIN Manufacturer ON FamilyItem.IdManufacturer = Manufacturer.Id " +
                              "INNER JOIN FamilyItem_Document_Version ON FamilyItem.Id = FamilyItem_Document_Version.IdFamilyItem " +
                              "INNER JOIN Document ON FamilyItem_Document_Version.IdDocument = Document.Id " +
                              "WHERE FamilyItem.Id = '" + idFamilyItem.ToString() + "' AND Tipos.Name = N'" + TextoSql(nombreTipoProyecto) + "' AND IdData IS NOT NULL");

                        if (dtTipos != null && dtTipos.Rows.Count > 0)
                        {
                            // Only the first row is compared, as in the search by element name.
                            if (tipoProyecto != null && System.IO.Path.GetFileNameWithoutExtension(dtTipos.Rows[0].ItemArray[2].ToString()) == tipoProyecto.FamilyName) //cuando nombre tipo es igual a nombre familia : N_1_1 == 20_07_10_PLACA_BASE_48X48
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }



                // Last resort: when the family item itself is flagged IsGroup = 1, the element
                // counts as present; otherwise the result stays false.
                dtTipos = Conexiones.ConsultaSql(
                    "SELECT Id FROM FamilyItem WHERE Id = '" + idFamilyItem.ToString() + "' AND IsGroup = 1");
                if (dtTipos != null && dtTipos.Rows.Count > 0)
                {
                    bExisteDatoEnUpdate = true;
                }
            }

            return bExisteDatoEnUpdate;
        }

        /// <summary>
        /// Opens its own transaction, but only when the parameter exists. Nothing is caught, so an
        /// exception from Start or Set reaches the caller.
        /// </summary>
        public static void EstablecerValorMaterial(Element element, string sNombre, string sValor, Document doc)
        {
            Parameter param = ParametroCompartido.Existe(element, sNombre);
            if (param != null)
            {
                using (Transaction newTransaction = new Transaction(doc))
                {
                    newTransaction.Start("Set material parameter value");
                    param.Set(sValor);
                    newTransaction.Commit();
                }
            }
        }

        /// <summary>
        /// No transaction is opened here, so the caller must have one open; a missing parameter is
        /// ignored without notice.
        /// </summary>
        public static void EstablecerValor(Element element, string sNombre, int valor)
        {
            Parameter param = ParametroCompartido.Existe(element, sNombre);
            if (param != null)
            {
                param.Set(valor);
            }
        }

        /// <summary>
        /// Same transaction rule as the string overload, without the GroupType redirection. Revit
        /// stores doubles in its internal units, so a length must already be converted before the
        /// call.
        /// </summary>
        public static void EstablecerValor(Element element, string sNombre, double valor, UIApplication uiapp = null, UIDocument uidoc = null)
        {
            if (uidoc != null && !uidoc.Document.IsModifiable)
            {
                try
                {
                    using (Transaction newTransaction = new Transaction(uidoc.Document))
                    {
                        newTransaction.Start("New Transaction cause no transaction was open");

                        Parameter param = ParametroCompartido.Existe(element, sNombre);
                        if (param != null)
                        {
                            param.Set(valor);
                        }
                        newTransaction.Commit();
                    }
                }
                catch(Exception)
                {
                }
            }
            else
            {
                Parameter param = ParametroCompartido.Existe(element, sNombre);
                if (param != null)
                {
                    param.Set(valor);
                }
            }
        }

        /// <summary>
        /// Writes true as 1 and false as 0 through the integer Set, the form Revit uses for Yes/No
        /// parameters. No transaction is opened.
        /// </summary>
        public static void EstablecerValor(Element element, string sNombre, bool bValor)
        {
            Parameter param = ParametroCompartido.Existe(element, sNombre);
            if (param != null)
            {
                int nValor = (bValor ? 1 : 0);
                param.Set(nValor);
            }
        }
        //*****************************************************************************************************

        //*************** leer parámetros *********************************************************************
        public static string ObtenerValorComoString(Element element, string sNombre)
        {
            // Returns null both for a missing parameter and for one with no value. AsString also
            // gives null when the parameter does not store text, so a numeric parameter reads as
            // null here.
            string sRes = null;
            Parameter param = ParametroCompartido.Existe(element, sNombre);
            if (param != null)
            {
                if (param.HasValue)
                {
                    sRes = param.AsString();
                }
            }
            return sRes;
        }

        public static string ObtenerValorComoValueString(Element element, string sNombre)
        {
            // AsValueString gives the value formatted as Revit displays it, units included, so it
            // also suits numeric parameters; a missing parameter or one with no value gives null.
            string sRes = null;
            Parameter param = ParametroCompartido.Existe(element, sNombre);
            if (param != null)
            {
                if (param.HasValue)
                {
                    sRes = param.AsValueString();
                }
            }
            return sRes;
        }

        public static int? ObtenerValorComoInt(Element element, string sNombre)
        {
            // null means missing or without value, so a stored 0 stays distinct from an absent
            // parameter.
            int? nRes = null;
            Parameter param = ParametroCompartido.Existe(element, sNombre);
            if (param != null)
            {
                if (param.HasValue)
                {
                    nRes = param.AsInteger();
                }
            }
            return nRes;
        }

        public static bool? ObtenerValorComoBool(Element element, string sNombre)
        {
            bool? bRes = null;
            // Any nonzero integer reads as true: 1 and 2 both give true, 0 gives false, and a
            // missing or empty parameter gives null.
            int? valor = ObtenerValorComoInt(element, sNombre);
            if (valor.HasValue)
            {
                bRes = (valor.Value != 0);
            }
            return bRes;
        }

        public static double? ObtenerValorComoDouble(Element element, string sNombre)
        {
            // AsDouble returns the value in Revit internal units; null means missing or without
            // value.
            double? dRes = null;
            Parameter param = ParametroCompartido.Existe(element, sNombre);
            if (param != null)
            {
                if (param.HasValue)
                {
                    dRes = param.AsDouble();
                }
            }
            return dRes;
        }
        //**********************************************************************************************************

        //crea un parámetro en un elemento
        public Parameter Crear(Element element, string sNombreGrupo, string sNombreParam, UIApplication uiapp, UIDocument uidoc, string valor)
        {
            // Binds only when the lookup fails; an existing parameter is returned at once. No
            // transaction is opened, so the caller must have one for the binding to be inserted.
            Parameter param = ParametroCompartido.Existe(element, sNombreParam);
            if (null == param)
            {
                FicheroParametros parametros = new FicheroParametros();
                if (parametros.Crear())
                {
                    string sFichero = "";
                    try
                    {
                        Application app = uiapp.Application;
                        Document doc = uidoc.Document;

                        // sFichero keeps the earlier file name only when it differs from the
                        // temporary path. If the application already pointed at that path,
                        // sFichero is empty and the restore below sets SharedParametersFilename to
                        // an empty string.
                        sFichero = (parametros.Ruta != app.SharedParametersFilename ? app.SharedParametersFilename : "");
                        // OpenSharedParameterFile reads whichever file SharedParametersFilename
                        // names, so the redirection must come first.
                        app.SharedParametersFilename = parametros.Ruta;

                        DefinitionFile fichero = app.OpenSharedParameterFile();

                        // A missing group and a missing definition are both created in the
                        // temporary file, and the definition is always of type Text.
                        DefinitionGroup grupo = fichero.Groups.get_Item(sNombreGrupo);
                        if (null == grupo)
                            grupo = fichero.Groups.Create(sNombreGrupo);

                        Definition definicion = grupo.Definitions.get_Item(sNombreParam);
                        if (null == definicion)
                        {
                            ExternalDefinitionCreationOptions opcionesDefExterna =
                                new ExternalDefinitionCreationOptions(sNombreParam, ParameterType.Text);
                            definicion = grupo.Definitions.Create(opcionesDefExterna);
                        }


                        // The category id is cast to BuiltInCategory, which fits built-in
                        // categories. An element with no category throws here, and the catch shows
                        // the error.
                        Category categoria = uiapp.ActiveUIDocument.Document.Settings.Categories.get_Item(
                            (BuiltInCategory)element.Category.Id.IntegerValue);

                        // The binding covers this single category as an instance binding, so the
                        // parameter appears on each instance in that category.
                        CategorySet Conjuntocategorias = app.Create.NewCategorySet();
                        Conjuntocategorias.Insert(categoria);
                        InstanceBinding enlaceInstancia = app.Create.NewInstanceBinding(Conjuntocategorias);

                        // Only a successful Insert re-reads the parameter. When the definition is
                        // already bound, Insert returns false and param stays null.
                        if (uiapp.ActiveUIDocument.Document.ParameterBindings.Insert(definicion, enlaceInstancia))
                        {
                            param = ParametroCompartido.Existe(element, sNombreParam);
                        }
                    }
                    catch (Exception e)
                    {
                        // The message is localized through Conversion.Idioma and ends with the
                        // exception text.
                        Mensajes.MostrarError(Conversion.Idioma("Error al crear el parámetro compartido ", null) + sNombreParam + "\".\n\n" + e.Message);
                    }
                    // Runs after a success and after a caught failure alike, and is followed by
                    // Borrar on the temporary file holder.
                    uiapp.Application.SharedParametersFilename = sFichero;
                    parametros.Borrar();
                }
            }

            return param;
        }

        public Parameter CrearEnEjemplar(Element element, string sNombreGrupo, string sNombreParam, UIApplication uiapp, UIDocument uidoc)
        {
            // Like Crear, but it merges with an existing binding of the definition instead of
            // failing. No transaction is opened here, so the caller must hold one.
            Parameter param = ParametroCompartido.Existe(element, sNombreParam);
            if (null == param)
            {
                FicheroParametros parametros = new FicheroParametros();
                if (parametros.Crear())
                {
                    string sFichero = "";
                    try
                    {
                        Application app = uiapp.Application;
                        Document doc = uidoc.Document;
                        sFichero = (parametros.Ruta != app.SharedParametersFilename ? app.SharedParametersFilename : "");
                        app.SharedParametersFilename = parametros.Ruta;
                        // The group is not created when missing: get_Item then returns null,
                        // reading Definitions throws, and the catch shows the error.
                        Definitions definiciones = app.OpenSharedParameterFile().Groups.get_Item(sNombreGrupo).Definitions;
                        Definition definicion = definiciones.get_Item(sNombreParam);
                        if (null == definicion)
                        {
                            ExternalDefinitionCreationOptions opcionesDefExterna =
                                new ExternalDefinitionCreationOptions(sNombreParam, ParameterType.Text);
                            definicion = definiciones.Create(opcionesDefExterna);
                        }
                        Autodesk.Revit.DB.Category categoria = element.Category;

                        InstanceBinding enlaceInstancia = null;
                        bool enlaceEncontrado = false;

                        // When the definition is already bound as an InstanceBinding, the
                        // element's category is added to that binding and the old categories are
                        // kept. Example: a binding to Walls, for an element in Doors, becomes
                        // Walls and Doors and is written back with ReInsert.
                        if (doc.ParameterBindings.Contains(definicion))
                        {
                            enlaceInstancia = (doc.ParameterBindings.get_Item(definicion) as InstanceBinding);
                            if (null != enlaceInstancia)
                            {
                                //enlace ya existe
                                if (!enlaceInstancia.Categories.Contains(categoria))
                                {
                                    enlaceInstancia.Categories.Insert(categoria);
                                }
                            }
                            // enlaceEncontrado is set even when the existing binding is a
                            // TypeBinding. enlaceInstancia is then null, a new instance binding
                            // with this category alone is made below, and ReInsert replaces the
                            // type binding with it.
                            enlaceEncontrado = true;
                        }

                        if (null == enlaceInstancia)
                        {
                            Autodesk.Revit.DB.CategorySet conjuntocategorias = app.Create.NewCategorySet();
                            conjuntocategorias.Insert(categoria);
                            enlaceInstancia = app.Create.NewInstanceBinding(conjuntocategorias);
                        }

                        bool b = false;
                        if (enlaceEncontrado)
                        {
                            // ReInsert replaces an existing entry, which Insert would refuse. Both
                            // place the parameter under the Data group.
                            b = doc.ParameterBindings.ReInsert(definicion, enlaceInstancia, Autodesk.Revit.DB.BuiltInParameterGroup.PG_DATA);
                        }
                        else
                        {
                            BindingMap mapa = uiapp.ActiveUIDocument.Document.ParameterBindings;
                            if (mapa != null)
                            {
                                b = mapa.Insert(definicion, enlaceInstancia, Autodesk.Revit.DB.BuiltInParameterGroup.PG_DATA);
                            }
                        }
                        // A false result leaves param null.
                        if (b)
                        {
                            param = ParametroCompartido.Existe(element, sNombreParam);
                        }
                    }
                    catch (Exception e)
                    {
                        // The failure is reported the same way as in Crear.
                        Mensajes.MostrarError(Conversion.Idioma("Error al crear el parámetro compartido ", null) + sNombreParam + "\".\n\n" + e.Message);
                    }
                    // Same restore as in Crear: an empty sFichero clears SharedParametersFilename.
                    uiapp.Application.SharedParametersFilename = sFichero;

                    parametros.Borrar();
                }
            }

            return param;
        }

        public Parameter CrearEnTipo(Element element, string sNombreGrupo, string sNombreParam, UIApplication uiapp, UIDocument uidoc)
        {
            // sFichero and the FicheroParametros are declared before the existence check, so the
            // restore and Borrar at the end run on every path. That includes the case where the
            // parameter already exists and Crear was never called on the file holder.
            string sFichero = string.Empty;
            FicheroParametros parametros = new FicheroParametros();
            if (ParametroCompartido.Existe(element, sNombreParam) == null)
            {
                if (parametros.Crear())
                {
                    try
                    {
                        Application app = uiapp.Application;
                        Document doc = uidoc.Document;
                        sFichero = (parametros.Ruta != app.SharedParametersFilename ? app.SharedParametersFilename : "");
                        app.SharedParametersFilename = parametros.Ruta;
                        Definitions definiciones = app.OpenSharedParameterFile().Groups.get_Item(sNombreGrupo).Definitions;
                        Definition definicion = definiciones.get_Item(sNombreParam);
                        if (null == definicion)
                        {
                            ExternalDefinitionCreationOptions opcionesDefExterna =
                                new ExternalDefinitionCreationOptions(sNombreParam, ParameterType.Text);
                            definicion = definiciones.Create(opcionesDefExterna);
                        }
                        Autodesk.Revit.DB.Category categoria = element.Category;

                        // The set starts with the element's category alone; the merge below may
                        // add the categories of an existing type binding.
                        Autodesk.Revit.DB.CategorySet conjuntocategorias = uiapp.Application.Create.NewCategorySet();
                        conjuntocategorias.Insert(categoria);

                        bool b = false;

                        TypeBinding enlaceInstancia_Ty = uiapp.Application.Create.NewTypeBinding(conjuntocategorias);
                        BindingMap map_Ty = uiapp.ActiveUIDocument.Document.ParameterBindings;

                        // A transaction is opened only when the document has none, and it commits
                        // only if Insert succeeds; otherwise disposal rolls the attempt back.
                        // Inside a caller's transaction, the insert is left for that transaction
                        // to commit.
                        if (!uidoc.Document.IsModifiable)
                        {
                            using (Transaction newTransaction = new Transaction(uidoc.Document))
                            {
                                newTransaction.Start("New Transaction cause no transaction was open");

                                b = map_Ty.Insert(definicion, enlaceInstancia_Ty, Autodesk.Revit.DB.BuiltInParameterGroup.PG_DATA);
                                if (b)
                                {
                                    newTransaction.Commit();
                                }
                            }
                        }
                        else
                        {
                            b = map_Ty.Insert(definicion, enlaceInstancia_Ty, Autodesk.Revit.DB.BuiltInParameterGroup.PG_DATA);
                        }

                        // Insert failed, for example because the definition is already bound. The
                        // loop body works on definicion, not on the iterator's current key, so the
                        // iterator only caps the attempts at one per binding in the map. Only an
                        // existing binding whose exact type is TypeBinding is merged; an instance
                        // binding leaves b false.
                        if (!b)
                        {
                            DefinitionBindingMapIterator iter_Ty = map_Ty.ForwardIterator();
                            while (iter_Ty.MoveNext())
                            {
                                if (map_Ty.Contains(definicion))
                                {
                                    Binding b2 = map_Ty.get_Item(definicion);
                                    if (null != b2 && b2.GetType() == typeof(TypeBinding))
                                    {
                                        TypeBinding t = (b2 as TypeBinding);
                                        // Category union: an existing binding to Walls, for an
                                        // element in Doors, gives a replacement binding covering
                                        // Doors and Walls.
                                        foreach (Autodesk.Revit.DB.Category cat in t.Categories)
                                        {
                                            if (!conjuntocategorias.Contains(cat))
                                            {
                                                conjuntocategorias.Insert(cat);
                                            }
                                        }

                                        if (!uidoc.Document.IsModifiable)
                                        {
                                            using (Transaction newTransaction = new Transaction(uidoc.Document))
                                            {
                                                newTransaction.Start("New Transaction cause no transaction was open");

                                                // Remove followed by Insert replaces the binding
                                                // with one over the merged set, and the loop ends at
                                                // the first successful insert. On failure, the
                                                // transaction is disposed uncommitted, which also
                                                // undoes the Remove.
                                                if (map_Ty.Contains(definicion))
                                                {
                                                    map_Ty.Remove(definicion);
                                                }

                                                enlaceInstancia_Ty = uiapp.Application.Create.NewTypeBinding(conjuntocategorias);

                                                b = map_Ty.Insert(definicion, enlaceInstancia_Ty, Autodesk.Revit.DB.BuiltInParameterGroup.PG_DATA);
                                                if (b)
                                                {
                                                    newTransaction.Commit();
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Inside a caller's transaction the same replacement
                                            // is made directly; a failed Insert here leaves the
                                            // definition removed until the caller's transaction
                                            // ends.
                                            if (map_Ty.Contains(definicion))
                                            {
                                                map_Ty.Remove(definicion);
                                            }

                                            enlaceInstancia_Ty = uiapp.Application.Create.NewTypeBinding(conjuntocategorias);

                                            b = map_Ty.Insert(definicion, enlaceInstancia_Ty, Autodesk.Revit.DB.BuiltInParameterGroup.PG_DATA);
                                            if (b)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures for these four version and group parameter names are not shown;
                        // ToUpper makes the comparison case-insensitive. Any other name shows the
                        // localized error.
                        if (sNombreParam.ToUpper() != "IXVIRIOVERSIONFILE" &&
                            sNombreParam.ToUpper() != "IXVIRIOVERSIONPARAMETER" &&
                            sNombreParam.ToUpper() != "IXVIRIOVERSIONFILE2" &&
                            sNombreParam.ToUpper() != "IXVIRIOGROUPFILE")
                        {
                            Mensajes.MostrarError(Conversion.Idioma("Error al crear el parámetro compartido ", null) + sNombreParam + "\".\n\n" + e.Message);
                        }
                    }
                }
            }

            // The earlier file name is put back and reopened only when it was saved; an empty
            // sFichero leaves SharedParametersFilename on the temporary path.
            if (!String.IsNullOrEmpty(sFichero))
            {
                uiapp.Application.SharedParametersFilename = sFichero;
                uiapp.Application.OpenSharedParameterFile();
            }
            parametros.Borrar();

            // Always looks the parameter up again, so the result reflects the document after the
            // binding attempt, or is null when the parameter is still absent.
            return ParametroCompartido.Existe(element, sNombreParam);
        }

        public Parameter CrearEnTipoGrupo(Element element, string sNombreGrupo, string sNombreParam, UIApplication uiapp, UIDocument uidoc)
        {
            string sFichero = string.Empty;
            // There is no existence check here, unlike CrearEnTipo: the binding attempt runs on
            // every call.
            Parameter param = ParametroCompartido.Existe(element, sNombreParam);
            FicheroParametros parametros = new FicheroParametros();
            {
                if (parametros.Crear())
                {
                    try
                    {
                        Application app = uiapp.Application;
                        Document doc = uidoc.Document;
                        sFichero = (parametros.Ruta != app.SharedParametersFilename ? app.SharedParametersFilename : "");

                        app.SharedParametersFilename = parametros.Ruta;
                        Definitions definiciones = app.OpenSharedParameterFile().Groups.get_Item(sNombreGrupo).Definitions;
                        Definition definicion = definiciones.get_Item(sNombreParam);
                        if (null == definicion)
                        {
                            ExternalDefinitionCreationOptions opcionesDefExterna = new ExternalDefinitionCreationOptions(sNombreParam, ParameterType.Text);
                            definicion = definiciones.Create(opcionesDefExterna);
                        }
                        Category categoria = element.Category;

                        // Only an element whose exact type is Group is redirected to the model
                        // groups category; every other element keeps its own category. The binding
                        // made below is an instance binding.
                        if (element.GetType() == typeof(Group))
                        {
                            categoria = doc.Settings.Categories.get_Item(BuiltInCategory.OST_IOSModelGroups);
                        }

                        Autodesk.Revit.DB.CategorySet conjuntocategorias = uiapp.Application.Create.NewCategorySet();
                        conjuntocategorias.Insert(categoria);

                        InstanceBinding enlaceInstancia = uiapp.Application.Create.NewInstanceBinding(conjuntocategorias);

                        BindingMap map_Ty = uiapp.ActiveUIDocument.Document.ParameterBindings;

                        // Always opens its own transaction, so a call inside an open transaction
                        // makes Start throw, and the catch handles that like any other failure.
                        using (Transaction newTransaction = new Transaction(doc))
                        {
                            newTransaction.Start("Bind Ixvirio Shared Parameter to Material");

                            // A failed Insert, for example for a definition already bound, is
                            // retried once with a binding to the model groups category alone. The
                            // retry's result is not checked, and the transaction commits either
                            // way.
                            if (!map_Ty.Insert(definicion, enlaceInstancia, Autodesk.Revit.DB.BuiltInParameterGroup.PG_DATA))
                            {
                                map_Ty = doc.ParameterBindings;
                                Category catMat = Category.GetCategory(doc, BuiltInCategory.OST_IOSModelGroups);
                                CategorySet conjuntocategorias_Ty = app.Create.NewCategorySet();
                                conjuntocategorias_Ty.Insert(catMat);
                                enlaceInstancia = app.Create.NewInstanceBinding(conjuntocategorias_Ty);

                                map_Ty.Insert(definicion, enlaceInstancia, Autodesk.Revit.DB.BuiltInParameterGroup.PG_DATA);
                            }

                            newTransaction.Commit();
                        }
                    }
                    catch (Exception e)
                    {
                        if (sNombreParam.ToUpper() != "IXVIRIOVERSIONFILE" &&
                            sNombreParam.ToUpper() != "IXVIRIOVERSIONFILE2" &&
                            sNombreParam.ToUpper() != "IXVIRIOVERSIONPARAMETER" &&
                            sNombreParam.ToUpper() != "IXVIRIOGROUPFILE")
                        {
                            Mensajes.MostrarError(Conversion.Idioma("Error al crear el parámetro compartido ", null) + sNombreParam + "\".\n\n" + e.Message);
                        }
                    }
                }
            }

            // Same conditional restore and reopen as in CrearEnTipo.
            if (!String.IsNullOrEmpty(sFichero))
            {
                uiapp.Application.SharedParametersFilename = sFichero;
                uiapp.Application.OpenSharedParameterFile();
            }
            parametros.Borrar();

            return ParametroCompartido.Existe(element, sNombreParam);
        }

        /// <summary>
        /// IxviRioVersionFile is always bound, from the Version group, whatever sNombreParam is.
        /// sNombreParam is then read back and, when Variables.GroupVersionFile is not empty, set to
        /// it.
        /// </summary>
        public Parameter CrearEnGrupo(Element element, string sNombreGrupo, string sNombreParam, UIApplication uiapp, UIDocument uidoc)
        {
            // The version-file binding is attempted only when sNombreParam is missing on the
            // element, and it goes through CrearEnTipoGrupo with the active UIDocument rather than
            // uidoc.
            Parameter param = ParametroCompartido.Existe(element, sNombreParam);
            if (null == param)
            {
                ParametroCompartido paramcomp = new ParametroCompartido();
                paramcomp.CrearEnTipoGrupo(element, NombreGrupoParametroCompartido.Version.ToString(), NombreParametroCompartido.IxviRioVersionFile.ToString(), uiapp, uiapp.ActiveUIDocument);
            }

            param = ParametroCompartido.Existe(element, sNombreParam);

            if (param != null
                && !String.IsNullOrEmpty(Variables.GroupVersionFile))
            {
                // Writes inside its own transaction when none is open. Inside a caller's
                // transaction, EstablecerValor is called without a uidoc and so writes directly.
                if (!uidoc.Document.IsModifiable)
                {
                    using (Transaction newTransaction = new Transaction(uidoc.Document))
                    {
                        newTransaction.Start("New Transaction cause no transaction was open");

                        if (param != null)
                        {
                            param.Set(Variables.GroupVersionFile);
                        }

                        newTransaction.Commit();
                    }
                }
                else
                {
                    ParametroCompartido.EstablecerValor(element, sNombreParam, Variables.GroupVersionFile);
                }
            }

            if (param != null)
            {
                string valor = ParametroCompartido.ObtenerValorComoString(element, sNombreParam);
            }

            return param;
        }

        public Parameter CrearST(Element element, string sNombreGrupo, string sNombreParam, UIApplication uiapp, UIDocument uidoc)
        {
            // The binding steps run only when the parameter is already found; when it is missing,
            // null is returned and nothing changes.
            Parameter param = ParametroCompartido.Existe(element, sNombreParam);
            if (param != null)
            {
                FicheroParametros parametros = new FicheroParametros();
                if (parametros.Crear())
                {
                    string sFichero = "";
                    try
                    {
                        Application app = uiapp.Application;
                        Document doc = uidoc.Document;
                        sFichero = (parametros.Ruta != app.SharedParametersFilename ? app.SharedParametersFilename : "");
                        app.SharedParametersFilename = parametros.Ruta;
                        DefinitionFile fichero = app.OpenSharedParameterFile();
                        Definitions definiciones = fichero.Groups.get_Item(sNombreGrupo).Definitions;
                        DefinitionGroup grupo = fichero.Groups.get_Item(sNombreGrupo);
                        if (null == grupo)
                        {
                            grupo = fichero.Groups.Create(sNombreGrupo);
                        }
                        Definition definicion = grupo.Definitions.get_Item(sNombreParam);
                        if (null == definicion)
                        {
                            ExternalDefinitionCreationOptions opcionesDefExterna =
                                new ExternalDefinitionCreationOptions(sNombreParam, ParameterType.Text);
                            definicion = definiciones.Create(opcionesDefExterna);
                        }
                        // The definition is bound to the model groups category, not to the
                        // element's own category.
                        Category categoria = uiapp.ActiveUIDocument.Document.Settings.Categories.get_Item(BuiltInCategory.OST_IOSModelGroups);

                        CategorySet conjuntocategorias = app.Create.NewCategorySet();
                        conjuntocategorias.Insert(categoria);

                        try
                        {
                            bool b = false;

                            // Binding happens only when the document has no open transaction.
                            // Inside a caller's transaction, b stays false and param keeps the
                            // first lookup.
                            if (!uidoc.Document.IsModifiable)
                            {
                                using (Transaction newTransaction = new Transaction(uidoc.Document))
                                {
                                    newTransaction.Start("New Transaction cause no transaction was open");

                                    InstanceBinding enlaceInstancia = app.Create.NewInstanceBinding(conjuntocategorias);

                                    b = uiapp.ActiveUIDocument.Document.ParameterBindings.Insert(definicion, enlaceInstancia, Autodesk.Revit.DB.BuiltInParameterGroup.PG_DATA);
                                    // Insert comes first, and if it refuses, ReInsert replaces the
                                    // existing entry. Either success is committed, and a double
                                    // failure leaves the transaction to roll back on disposal.
                                    if (b)
                                    {
                                        newTransaction.Commit();
                                    }
                                    else
                                    {
                                        b = doc.ParameterBindings.ReInsert(definicion, enlaceInstancia, Autodesk.Revit.DB.BuiltInParameterGroup.PG_DATA);
                                        if (b)
                                        {
                                            newTransaction.Commit();
                                        }
                                    }
                                }
                            }

                            if (b)
                            {
                                param = ParametroCompartido.Existe(element, sNombreParam);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Both catches swallow errors without a message; the restore and Borrar still
                    // run afterwards.
                    uiapp.Application.SharedParametersFilename = sFichero;
                    parametros.Borrar();
                }
            }

            return param;
        }

        /// <summary>
        /// Binds a Text parameter to the element's category, or to Materials when the element is a
        /// Material. Opens its own transaction, so it must not run inside an open one. It returns
        /// the parameter, read again after binding when it was missing.
        /// </summary>
        public Parameter CrearEnMaterial(Element element, string sNombreGrupo, string sNombreParam, UIApplication uiapp, UIDocument uidoc)
        {
            // Follows Crear for the file handling: the group must already exist in the temporary
            // file, and an empty sFichero clears SharedParametersFilename on restore. The bindings
            // map comes from the active UIDocument while the transaction is on uidoc's document,
            // so both must be the same document.
            Parameter param = ParametroCompartido.Existe(element, sNombreParam);
            if (null == param)
            {
                FicheroParametros parametros = new FicheroParametros();
                if (parametros.Crear())
                {
                    string sFichero = "";
                    try
                    {
                        Application app = uiapp.Application;
                        Document doc = uidoc.Document;
                        sFichero = (parametros.Ruta != app.SharedParametersFilename ? app.SharedParametersFilename : "");
                        app.SharedParametersFilename = parametros.Ruta;
                        Definitions definiciones = app.OpenSharedParameterFile().Groups.get_Item(sNombreGrupo).Definitions;
                        Definition definicion = definiciones.get_Item(sNombreParam);
                        if (null == definicion)
                        {
                            ExternalDefinitionCreationOptions opcionesDefExterna =
                                new ExternalDefinitionCreationOptions(sNombreParam, ParameterType.Text);
                            definicion = definiciones.Create(opcionesDefExterna);
                        }
                        Category categoria = element.Category;

                        // Only an element whose exact type is Material is redirected; other
                        // elements keep element.Category.
                        if (element.GetType() == typeof(Material))
                        {
                            categoria = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Materials);
                        }

                        CategorySet conjuntocategorias = uiapp.Application.Create.NewCategorySet(); ;
                        conjuntocategorias.Insert(categoria);

                        InstanceBinding enlaceInstancia = uiapp.Application.Create.NewInstanceBinding(conjuntocategorias);

                        BindingMap map_Ty = uiapp.ActiveUIDocument.Document.ParameterBindings;

                        using (Transaction newTransaction = new Transaction(doc))
                        {
                            newTransaction.Start("Bind Ixvirio Shared Parameter to Material");
                            // The Insert result is ignored; whether the binding took effect shows
                            // only in the lookup that follows.
                            map_Ty.Insert(definicion, enlaceInstancia, Autodesk.Revit.DB.BuiltInParameterGroup.PG_DATA);
                            newTransaction.Commit();
                        }
                        param = ParametroCompartido.Existe(element, sNombreParam);

                    }
                    catch (Exception e)
                    {
                        Mensajes.MostrarError(Conversion.Idioma("Error al crear el parámetro compartido ", null) + sNombreParam + "\".\n\n" + e.Message);
                    }
                    uiapp.Application.SharedParametersFilename = sFichero;
                    parametros.Borrar();
                }
            }

            return param;
        }

        /// <summary>
        /// Picks the Set overload from the value and the parameter's storage type, in this order:
        /// ElementId, then int, double, string and bool. Numeric text is stored as an integer or a
        /// double only when the parameter stores that type, so "12" on a text parameter stays
        /// text. A bool prints as "True" or "False", which fails both numeric parses and reaches
        /// the bool branch, storing 1 or 0. A null parameter or value does nothing.
        /// </summary>
        public static void EstablecerValorParametro(Parameter parametro, Element elemento, object valor)
        {
            // No transaction is opened, so the caller must hold one. Example: an int 5 on a text
            // parameter reaches no branch, since neither integer nor double storage applies and 5
            // is neither a string nor a bool, so nothing is written.
            if (parametro != null && valor != null)
            {
                // An ElementId is set whatever the storage type, ahead of every other check.
                if (valor is ElementId)
                {
                    ElementId idv = valor as ElementId;
                    parametro.Set(idv);
                    return;
                }

                int nRes;
                // Any value is tried through its ToString, so the double 2.0, printed as 2, is
                // stored as the integer 2 on an integer parameter.
                if (parametro.StorageType == StorageType.Integer && int.TryParse((valor != null ? valor.ToString() : null) ?? "", out nRes))
                {
                    parametro.Set(nRes);
                    return;
                }

                double fRes;
                // double.TryParse reads the text with the current culture's number format, so the
                // decimal separator it accepts depends on the machine. A double 2.5 on an integer
                // parameter fails the int parse, matches no later branch and is dropped.
                if (parametro.StorageType == StorageType.Double && double.TryParse((valor != null ? valor.ToString() : null) ?? "", out fRes))
                {
                    parametro.Set(fRes);
                    return;
                }

                if (valor is string)
                {
                    parametro.Set(valor as string);
                    return;
                }

                if (valor is bool)
                {
                    // Convert.ToInt32 turns true into 1 and false into 0.
                    parametro.Set(Convert.ToInt32((bool)valor));
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Permite llamar sobre el elemento a ExisteTypoEnUpdateBIM y ObtenerValorComoString (element.ObtenerValorComoString(...)).
    /// </summary>
    public static class ParametroCompartidoExtensiones
    {
        /// <summary>
        /// Forwards to the static method, so a null element gives true here as well.
        /// </summary>
        public static bool ExisteTypoEnUpdateBIM(this Element element, string version) => ParametroCompartido.ExisteTypoEnUpdateBIM(element, version);
        /// <summary>
        /// A null element gives null, since Existe returns null for it.
        /// </summary>
        public static string ObtenerValorComoString(this Element element, string sNombre) => ParametroCompartido.ObtenerValorComoString(element, sNombre);
    }
}
