/*
 * Reads, writes and creates Revit shared parameters on elements, types, groups and materials, and
 * checks whether an element's type is still listed in the UpdateBIM database. Every reader and
 * writer finds its parameter through Existe, which returns null instead of throwing. Writers that
 * take a UIDocument open their own transaction when the document is not modifiable; the others
 * rely on the caller to hold one. The Crear methods point the application's shared-parameter
 * setting at a FicheroParametros file, find or create the text definition, bind it to a category,
 * then put back the earlier setting and call Borrar. ExisteTypoEnUpdateBIM runs SQL through
 * Conexiones and may set static flags in Variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using System.IO;
using System.Data;

namespace IxviRio.UpdateBIM.Core
{
    /// <summary>
    /// Combines static helpers that read and write values with instance methods that create and
    /// bind definitions. The instance methods keep no fields, so a new instance per call, as in
    /// CrearEnGrupo, behaves the same as a shared one.
    /// </summary>
    public class ParametroCompartido
    {
        /// <summary>
        /// Finds a parameter by name on the element. It returns null when the element is null, when
        /// no parameter has that name, or when the lookup throws. Every caller treats null as
        /// "skip", so a misspelt name fails silently instead of raising an error.
        /// </summary>
        public static Parameter Existe(Element element, String sNombre)
        {
            Parameter parametroComp = null;

            try
            {
                if (element != null)
                {
                    // The match is by name, not by GUID, so any parameter with this name is found,
                    // shared or not.
                    parametroComp = element.LookupParameter(sNombre);
                }
                else
                {
                    //Cambiado por problemas en elementos sueltos y materiale
                }
            }
            catch (Exception)
            {
                //Error al recuperar parámetro compartido
            }
            // Null is the single result for both absence and failure, and callers cannot tell the
            // two apart.
            return parametroComp;
        }
        /// <summary>
        /// Writes text into a named parameter. When a UIDocument is passed and its document is not
        /// modifiable, the write runs in a transaction opened here. Otherwise the write happens
        /// directly, so a caller that passes no UIDocument must already be inside a transaction. A
        /// missing parameter is ignored on both paths.
        /// </summary>
        public static void EstablecerValor(Element element, String sNombre, String sValor, UIApplication uiapp = null, UIDocument uidoc = null)
        {
            // IsModifiable is false when no transaction is open on the document, so one must be
            // started before Set can succeed.
            if (uidoc != null && !uidoc.Document.IsModifiable)
            {
                try
                {
                    using (Transaction t = new Transaction(uidoc.Document))
                    {
                        // Start Transaction
                        t.Start("New Transaction cause no transaction was open");

                        // The type id is read so that, for a group instance, the value goes on its
                        // GroupType and not on the instance.
                        ElementId typeId = element.GetTypeId();
                        Parameter parametroComp = null;

                        Document doc = uidoc.Document;
                        Element renewed = doc.GetElement(typeId);
                        // Only this transactional path sends groups to their type; the direct path
                        // below always writes on the element passed in.
                        if (renewed is GroupType)
                        {
                            parametroComp = ParametroCompartido.Existe(renewed, sNombre);
                        }
                        else
                        {
                            parametroComp = ParametroCompartido.Existe(element, sNombre);
                        }

                        if (parametroComp != null)
                        {
                            // Any exception from Set is caught below, and disposing the
                            // uncommitted transaction rolls it back.
                            parametroComp.Set(sValor);
                        }


                        // The commit runs even when the parameter was not found and nothing was
                        // written.
                        t.Commit();

                    }
                }
                catch (Exception)
                {
                    //Error al asignar parámetro compartido a un elemento
                }
            }
            else
            {
                // This path opens no transaction and relies on an enclosing one. Unlike the branch
                // above, an exception from Set reaches the caller.
                Parameter parametroComp = ParametroCompartido.Existe(element, sNombre);

                if (parametroComp != null)
                {
                    parametroComp.Set(sValor);
                }
            }
        }

        /// <summary>
        /// Follows the same transaction rule as the string EstablecerValor, but always writes on
        /// the element it receives and never switches to the element's type.
        /// </summary>
        public static void EstablecerValorGrupo(Element element, String sNombre, String sValor, UIApplication uiapp = null, UIDocument uidoc = null)
        {
            if (uidoc != null && !uidoc.Document.IsModifiable)
            {
                try
                {
                    using (Transaction t = new Transaction(uidoc.Document))
                    {
                        // Start Transaction
                        t.Start("New Transaction cause no transaction was open");

                        // The lookup and write happen inside the new transaction, so a failure
                        // here is swallowed and the transaction rolls back.
                        Parameter parametroComp = ParametroCompartido.Existe(element, sNombre);

                        if (parametroComp != null)
                        {
                            parametroComp.Set(sValor);
                        }


                        t.Commit();

                    }
                }
                catch (Exception)
                {
                    //Error al asignar parámetro compartido a un elemento
                }
            }
            else
            {
                // As in EstablecerValor, this direct path lets exceptions propagate to the caller.
                Parameter parametroComp = ParametroCompartido.Existe(element, sNombre);

                if (parametroComp != null)
                {
                    parametroComp.Set(sValor);
                }
            }
        }
        /// <summary>
        /// Writes text on the type of walls, floors and family instances, and on the element itself
        /// for a RoofType, FootPrintRoof or Ceiling. It writes only parameters with String storage.
        /// It returns true on the first write and false when no branch finds a string parameter
        /// with that name. It opens no transaction, so the caller must hold one.
        /// </summary>
        internal static bool EstablecerValorEnTipo(Element elem, String sNombre, String sValor)
        {
            bool res = false;

            // An element matches at most one of these Revit classes, so the order of the checks
            // never changes the result.
            if (elem is Wall)
            {
                Wall wall = elem as Wall;
                // A WallType is shared by every wall of that type, so the new value applies to all
                // of them, not just this wall.
                WallType tipoMuro = ((Wall)wall).WallType;
                Parameter parametro = tipoMuro.LookupParameter(sNombre);

                if (parametro != null && parametro.StorageType == StorageType.String)
                {
                    parametro.Set(sValor);
                    return true;
                }
            }

            if (elem is Floor)
            {
                Floor floor = elem as Floor;
                // A FloorType is likewise shared, so every floor of this type gets the value.
                FloorType tipoSuelo = floor.FloorType;
                Parameter parametro = tipoSuelo.LookupParameter(sNombre);

                if (parametro != null && parametro.StorageType == StorageType.String)
                {
                    parametro.Set(sValor);
                    return true;
                }
            }

            // A RoofType is already a type, so its own parameter is written.
            if (elem is RoofType)
            {
                RoofType tipoCubierta = elem as RoofType;
                Parameter parametro = tipoCubierta.LookupParameter(sNombre);

                if (parametro != null && parametro.StorageType == StorageType.String)
                {
                    parametro.Set(sValor);
                    return true;
                }
            }

            // For a FootPrintRoof the lookup runs on the roof instance itself, not on its type.
            if (elem is FootPrintRoof)
            {
                FootPrintRoof tipoCubierta = elem as FootPrintRoof;
                Parameter parametro = tipoCubierta.LookupParameter(sNombre);

                if (parametro != null && parametro.StorageType == StorageType.String)
                {
                    parametro.Set(sValor);
                    return true;
                }
            }

            // Likewise, the ceiling instance is written, not its type.
            if (elem is Ceiling)
            {
                Ceiling tipoCubierta = elem as Ceiling;
                Parameter parametro = tipoCubierta.LookupParameter(sNombre);

                if (parametro != null && parametro.StorageType == StorageType.String)
                {
                    parametro.Set(sValor);
                    return true;
                }
            }

            if (elem is FamilyInstance)
            {
                FamilyInstance famElem = elem as FamilyInstance;
                // IsValidObject filters out instances that were deleted or invalidated earlier, so
                // Symbol is read only from a live object.
                if (famElem.IsValidObject)
                {
                    // The FamilySymbol is shared by all instances of this type, so the write
                    // affects every one of them.
                    FamilySymbol famTipo = famElem.Symbol;

                    if (famTipo != null && famTipo.IsValidObject)
                    {
                        Parameter parametro = famTipo.LookupParameter(sNombre);

                        if (parametro != null && parametro.StorageType == StorageType.String)
                        {
                            parametro.Set(sValor);
                            return true;
                        }
                    }
                }
            }


            // res never changes, so reaching this point always returns false.
            return res;

        }
        /// <summary>
        /// Decides whether the element's type is still known in the UpdateBIM database for the
        /// family item taken from version. It returns true for a null or invalid element, for a
        /// null query result, for a match whose document name fits the placed family, for a
        /// non-family element with a match, and for family items flagged IsGroup. It returns false
        /// on the special type change, on a family-name mismatch, or when nothing matches.
        /// </summary>
        public static Boolean ExisteTypoEnUpdateBIM(Element element, string version)
        {
           
            
            // The empty then-block with an else is a negated test: a null or invalid element
            // returns true without any query.
            if (element != null && element.IsValidObject)
            { }
            else
            {
                return true;
            }


            bool res = false;
            Guid ManufacturerId;
            Guid FItemId;
            String FItemName;
            // GetVersionData fills the manufacturer id, the family item id and a name from
            // version. Only the two ids are used below.
            AppCore.GetVersionData(version, out ManufacturerId, out FItemId, out FItemName);

            // The special-change check runs only for the manufacturer held in Constantes and only
            // when a family item id was obtained.
            if (ManufacturerId == IxviRio.UpdateBIM.Revit.Quarovia.Constantes.idManufacturer && FItemId != Guid.Empty)
            {
                // Lists the names of the documents linked to the family item. Only the first
                // column of the first row is used.
                String consultaT = "SELECT d.Name " +
                               "FROM FamilyItem " +
                               "INNER JOIN FamilyItem_Document fid ON FamilyItem.Id = fid.IdFamilyItem " +
                               "INNER JOIN Document d ON fid.IdDocument = d.Id " +
                               "where fid.IdFamilyItem = '" + FItemId.ToString() + "'";
                // The code treats both a null table and an empty one as "no result", which is why
                // both are tested.
                var dtv = Conexiones.ConsultaSql(consultaT);
                if (dtv != null && dtv.Rows.Count > 0)
                {
                    
                    // Passes the first document name and the element's name to
                    // ComprobarCambioEspecialAlrorio. When it returns true, the method sets two
                    // flags in Variables and returns false.
                    bool esCambioTipoEspecialAlrorio = IxviRio.UpdateBIM.Revit.Quarovia.CambioFamiliasActualizar.ComprobarCambioEspecialAlrorio(dtv.Rows[0].ItemArray[0].ToString(),element.Name);

                    if (esCambioTipoEspecialAlrorio)
                    {
                        //si se da el caso se hace el borrado del tipo de ixviRioVersionFile
                        //ESPECIALMENTE PARA ALRORIO AL TRATARSE DE LOS CAMBIOS DE LAS PUERTAS ANTIGUAS BP6/BP6,5 A BP7

                        IxviRio.UpdateBIM.Revit.Variables.actualizarVersionEspecialAlrorio = true;
                        IxviRio.UpdateBIM.Revit.Variables.eliminarIxviRioVersionFilePorAlrorio = true;

                        return false;
                        
                    }
                }
            }


            // Looks for a Tipos row named like the element under the same family item, with a
            // non-null IdData. Single quotes in the name are doubled so the SQL literal stays
            // intact: Door 2'6 becomes Door 2''6. The N prefix makes it a Unicode literal.
            String consulta = "SELECT Manufacturer.Name, Tipos.Name, Document.Name, Document.IdData " +
                              "FROM FamilyItem " +
                              "INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem " +
                              "INNER JOIN Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id " +
                              "INNER JOIN Manufacturer ON FamilyItem.IdManufacturer = Manufacturer.Id " +
                              "INNER JOIN FamilyItem_Document_Version ON FamilyItem.Id = FamilyItem_Document_Version.IdFamilyItem " +
                              "INNER JOIN Document ON FamilyItem_Document_Version.IdDocument = Document.Id " +
                              "WHERE FamilyItem.Id = '" + FItemId.ToString() +
                              "' AND Tipos.Name = N'" + (element.Name ?? "").Replace("'", "''") + "' AND IdData IS NOT NULL";
            DataTable dt = Conexiones.ConsultaSql(consulta);

            //esto no debe ejecutarse nunca, uno de los dos select siempre da datos.
            if (dt == null)
            {
                // A null table counts as present, so a failed query never makes the type look
                // missing.
                return true;
            }

            // A row was found for the element's own name. What happens next depends on whether the
            // element is a live family instance.
            if (dt != null && dt.Rows.Count > 0)
            {

                //Metido tema symbol porque daba error cuando el elemento no es un Fanmilyinstance
                FamilyInstance elementoFamilyInstanceDentro = element as FamilyInstance;
                if (elementoFamilyInstanceDentro != null && elementoFamilyInstanceDentro.IsValidObject)
                {
                    FamilySymbol typeCOLOCADO = elementoFamilyInstanceDentro.Symbol;
                    if (typeCOLOCADO != null && typeCOLOCADO.IsValidObject)
                    {
                        // The first row's Document.Name is treated as a file name, and its
                        // extension is dropped before comparing it with the symbol's FamilyName.
                        // For example, a row holding Puerta.rfa matches a symbol of family Puerta
                        // and returns true; any other family name falls through to false.
                        if (System.IO.Path.GetFileNameWithoutExtension(dt.Rows[0].ItemArray[2].ToString()) == typeCOLOCADO.FamilyName)
                        {
                            return true;
                        }
                    }

                    // A family instance whose symbol is null or invalid also ends up here and
                    // returns false.
                    return false;
                }

                // Elements that are not family instances, such as walls or floors, need only the
                // name match to count as present.
                return true;
            }
            else
            {
                // No row matched the element's own name. For a family instance the query is
                // repeated with the symbol's type name.
                FamilyInstance elementoFamilyInstance = element as FamilyInstance;
                if (elementoFamilyInstance != null && elementoFamilyInstance.IsValidObject)
                {
                    FamilySymbol typeCOLOCADO = elementoFamilyInstance.Symbol;
                    if (typeCOLOCADO != null && typeCOLOCADO.IsValidObject)
                    {
                        string tipoCOLOCADO = typeCOLOCADO.Name;

                        consulta = "SELECT Manufacturer.Name, Tipos.Name, Document.Name, Document.IdData " +
                                   "FROM FamilyItem " +
                                   "INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem " +
                                   "INNER JOIN Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id " +
                                   "INNER JOIN Manufacturer ON FamilyItem.IdManufacturer = Manufacturer.Id " +
                                   "INNER JOIN FamilyItem_Document_Version ON FamilyItem.Id = FamilyItem_Document_Version.IdFamilyItem " +
                                   "INNER JOIN Document ON FamilyItem_Document_Version.IdDocument = Document.Id " +
                                   "WHERE FamilyItem.Id = '" + FItemId.ToString() +
                                   "' AND Tipos.Name = N'" + (tipoCOLOCADO ?? "").Replace("'", "''") + "' AND IdData IS NOT NULL";
                        // This is the same query as above, with the symbol name in place of the
                        // element name.
                        dt = Conexiones.ConsultaSql(consulta);

                        if (dt != null && dt.Rows.Count > 0)
                        {
                            if (System.IO.Path.GetFileNameWithoutExtension(dt.Rows[0].ItemArray[2].ToString()) == typeCOLOCADO.FamilyName)
                            {
                                return true;
                            }

                            // The type name was found but belongs to a different family, so the
                            // type counts as missing.
                            return false;
                        }
                    }
                }

                //si es grupo por favor no borrar nada, directamente retornar TRUE
                //en actualización de ixvirioversionfile, la versión antigua si es grupo se elimina directamente
                consulta = "SELECT Id " +
                "FROM FamilyItem " +

                "WHERE Id = '" + FItemId.ToString() +
                "' AND IsGroup = 1";
                // As a last resort, if the family item itself has IsGroup = 1, the element counts
                // as present whatever its name; otherwise res stays false.
                dt = Conexiones.ConsultaSql(consulta);

                if (dt != null && dt.Rows.Count > 0)
                {
                    res = true;
                }
            }
            // The result is false when no query matched and the family item is not a group.
            return res;
            
        }
        /// <summary>
        /// When the parameter exists, this always starts its own transaction and does not check
        /// IsModifiable as the other writers do. It must therefore be called while no transaction
        /// is open. A missing parameter means no transaction is started.
        /// </summary>
        public static void EstablecerValorMaterial(Element element, String sNombre, String sValor, Document doc)
        {
            Parameter parametroComp = ParametroCompartido.Existe(element, sNombre);

            if (parametroComp != null)
            {
                using (Transaction t = new Transaction(doc))
                {
                    // Start Transaction
                    t.Start("Set material parameter value");

                    parametroComp.Set(sValor);

                    t.Commit();
                }
            }
        }

        /// <summary>
        /// Writes an integer with no transaction handling, so the caller must have one open.
        /// </summary>
        public static void EstablecerValor(Element element, String sNombre, int valor)
        {
            Parameter parametroComp = ParametroCompartido.Existe(element, sNombre);

            if (parametroComp != null)
            {
                parametroComp.Set(valor);
            }
        }
        /// <summary>
        /// Follows the same transaction rule as the string overload, without the GroupType
        /// redirect. The value is in Revit internal units, for example feet for lengths.
        /// </summary>
        public static void EstablecerValor(Element element, String sNombre, double valor, UIApplication uiapp = null, UIDocument uidoc = null)
        {
            if (uidoc != null && !uidoc.Document.IsModifiable)
            {
                try
                {
                    using (Transaction t = new Transaction(uidoc.Document))
                    {
                        // Start Transaction
                        t.Start("New Transaction cause no transaction was open");
                        Parameter parametroComp = ParametroCompartido.Existe(element, sNombre);

                        if (parametroComp != null)
                        {
                            parametroComp.Set(valor);
                        }

                        t.Commit();

                    }
                }
                catch (Exception)
                {
                    //Error al asignar parámetro compartido a un elemento
                }
            }
            else
            {
                Parameter parametroComp = ParametroCompartido.Existe(element, sNombre);

                if (parametroComp != null)
                {
                    parametroComp.Set(valor);
                }
            }
        }

        /// <summary>
        /// Stores true as 1 and false as 0, the integer form of a Yes/No parameter. No transaction
        /// is opened.
        /// </summary>
        public static void EstablecerValor(Element element, String sNombre, bool bValor)
        {

            Parameter parametroComp = ParametroCompartido.Existe(element, sNombre);

            if (parametroComp != null)
            {
                parametroComp.Set(bValor ? 1 : 0);
            }
        }

        /// <summary>
        /// Returns null when the parameter is missing or HasValue is false, and does not tell these
        /// two cases apart.
        /// </summary>
        public static String ObtenerValorComoString(Element element, String sNombre)
        {

            String sValor = null;

            Parameter parametroComp = ParametroCompartido.Existe(element, sNombre);

            if (parametroComp != null)
            {
                if (parametroComp.HasValue)
                {
                    // AsString gives text only for String storage; for numbers,
                    // ObtenerValorComoValueString returns the formatted display text.
                    sValor = parametroComp.AsString();
                }
            }

            return sValor;
        }

        public static String ObtenerValorComoValueString(Element element, String sNombre)
        {

            String sValor = null;

            Parameter parametroComp = ParametroCompartido.Existe(element, sNombre);

            if (parametroComp != null)
            {
                if (parametroComp.HasValue)
                {
                    // AsValueString formats with the document's display units, so the same length
                    // can read differently in projects with other unit settings.
                    sValor = parametroComp.AsValueString();
                }
            }

            return sValor;
        }
        /// <summary>
        /// Returns null for a missing or unset parameter, otherwise AsInteger. This covers Integer
        /// storage, including Yes/No parameters.
        /// </summary>
        public static Int32? ObtenerValorComoInt(Element element, String sNombre)
        {

            Int32? nValor = null;

            Parameter parametroComp = ParametroCompartido.Existe(element, sNombre);

            if (parametroComp != null)
            {
                if (parametroComp.HasValue)
                {
                    nValor = parametroComp.AsInteger();
                }
            }

            return nValor;

        }

        /// <summary>
        /// Builds on ObtenerValorComoInt: null stays null, 0 becomes false, and any other integer
        /// becomes true, so both 1 and 2 give true.
        /// </summary>
        public static Boolean? ObtenerValorComoBool(Element element, String sNombre)
        {

            Boolean? bValor = null;

            int? nValor = ObtenerValorComoInt(element, sNombre);

            if (nValor != null)
            {
                bValor = (nValor != 0);
            }

            return bValor;

        }
        /// <summary>
        /// AsDouble returns internal units, so a 3000 mm length comes back as about 9.84 feet.
        /// </summary>
        public static Double? ObtenerValorComoDouble(Element element, String sNombre)
        {

            Double? dValor = null;

            Parameter parametroComp = ParametroCompartido.Existe(element, sNombre);

            if (parametroComp != null)
            {
                if (parametroComp.HasValue)
                {
                    dValor = parametroComp.AsDouble();
                }
            }

            return dValor;

        }

        /// <summary>
        /// Runs only when the element lacks the parameter. It creates the text definition in group
        /// sNombreGrupo if needed and binds it as an instance parameter to the element's category.
        /// It returns the parameter when Insert succeeds, and otherwise the null from the first
        /// lookup. It opens no transaction, so the active document must already be modifiable.
        /// </summary>
        public Parameter Crear(Element element,
            String sNombreGrupo,
            String sNombreParam,
            UIApplication uiapp,
            UIDocument uidoc
            , String valor
            )
        {

            Parameter parametro = ParametroCompartido.Existe(element, sNombreParam);

            if (parametro == null)
            {


                FicheroParametros fichero = new FicheroParametros();

                // FicheroParametros.Crear must succeed before the application can be pointed at
                // Ruta; if it fails, nothing is bound and null is returned.
                if (fichero.Crear())
                {

                    String ficheroPrevio = "";

                    try
                    {
                        Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
                        Document doc = uidoc.Document;

                        // Saves the current shared-parameter file name so it can be put back. When
                        // that name already equals Ruta, ficheroPrevio stays empty and the setting
                        // is later set to an empty string.
                        ficheroPrevio = (fichero.Ruta != app.SharedParametersFilename) ? app.SharedParametersFilename : "";
                        app.SharedParametersFilename = fichero.Ruta;

                        // OpenSharedParameterFile reads the file now named in
                        // SharedParametersFilename, which is the FicheroParametros file.
                        DefinitionFile myDefinitionFile = app.OpenSharedParameterFile();

                        // get_Item returns null for a missing group, and the group is then created
                        // in the file.
                        DefinitionGroup myGroup = myDefinitionFile.Groups.get_Item(sNombreGrupo);
                        if (myGroup == null)
                        {
                            myGroup = myDefinitionFile.Groups.Create(sNombreGrupo);
                        }


                        Definition myDefinition = myGroup.Definitions.get_Item(sNombreParam);
                        if (myDefinition == null)
                        {
                            // Definitions are always created as text with SpecTypeId.String.Text,
                            // matching the string writers above.
                            ExternalDefinitionCreationOptions eco = new ExternalDefinitionCreationOptions(sNombreParam, SpecTypeId.String.Text);
                            myDefinition = myGroup.Definitions.Create(eco);

                        }

                        // The element's category id is cast to BuiltInCategory and looked up in
                        // the active document's settings, so the element's category must be a
                        // built-in one.
                        Category myCat = uiapp.ActiveUIDocument.Document.Settings.Categories.get_Item((BuiltInCategory)element.Category.Id.IntegerValue);

                        CategorySet myCategories = app.Create.NewCategorySet();
                        myCategories.Insert(myCat);

                        InstanceBinding instanceBinding = app.Create.NewInstanceBinding(myCategories);

                        // Insert uses the active document's bindings. When it returns false,
                        // parametro stays null.
                        bool parametroAnyadido = uiapp.ActiveUIDocument.Document.ParameterBindings.Insert(myDefinition, instanceBinding);



                        //Si el parámetro se creó con éxito establezco los valores en la ventana de la extracción de datos
                        if (parametroAnyadido)
                        {
                            //Establezco el valor en la ventana
                            parametro = ParametroCompartido.Existe(element, sNombreParam);
                        }

                    }
                    catch (Exception ex)
                    {

                        // Any exception in the steps above shows an error built from the
                        // translated prefix, the parameter name and the exception message.
                        string mensaje = Conversion.Idioma("Error al crear el parámetro compartido ") + sNombreParam + "\".\n\n" + ex.Message;
                        Mensajes.MostrarError(mensaje);

                    }


                    // Runs after both success and failure, restoring the saved name, or the empty
                    // string under the rule above.
                    uiapp.Application.SharedParametersFilename = ficheroPrevio;

                    // Borrar is called only after the setting has been moved off Ruta.
                    fichero.Borrar();


                }

            }

            return parametro;



        }

        /// <summary>
        /// Like Crear, but extends an existing binding instead of failing on it. If the definition
        /// is already bound as an instance parameter, the element's category is added and the
        /// binding is reinserted; otherwise a new instance binding is inserted. Both land in the
        /// Identity Data group. Unlike Crear, the group is not created here, so it must already
        /// exist in the file, or the exception is reported.
        /// </summary>
        public Parameter CrearEnEjemplar(Element element,
            String sNombreGrupo,
            String sNombreParam,
            UIApplication uiapp,
            UIDocument uidoc
            )
        {

            Parameter parametro = ParametroCompartido.Existe(element, sNombreParam);

            if (parametro == null)
            {

                FicheroParametros fichero = new FicheroParametros();

                if (fichero.Crear())
                {

                    String ficheroPrevio = "";

                    try
                    {
                        Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
                        Document doc = uidoc.Document;

                        ficheroPrevio = (fichero.Ruta != app.SharedParametersFilename) ? app.SharedParametersFilename : "";
                        app.SharedParametersFilename = fichero.Ruta;

                        DefinitionFile myDefinitionFile = app.OpenSharedParameterFile();

                        // Uses the named group's definitions directly. A definition missing from
                        // that group is created just below.
                        Definitions myDefinitions = myDefinitionFile.Groups.get_Item(sNombreGrupo).Definitions;
                        Definition myDefinition = myDefinitions.get_Item(sNombreParam);

                        if (myDefinition == null)
                        {
                            ExternalDefinitionCreationOptions eco = new ExternalDefinitionCreationOptions(sNombreParam, SpecTypeId.String.Text);
                            myDefinition = myDefinitions.Create(eco);
                        }

                        Category myCat = element.Category;

                        InstanceBinding instanceBinding = null;

                        bool parametroAnyadido = false;

                        // Contains checks whether the document's bindings already hold this
                        // definition.
                        if (doc.ParameterBindings.Contains(myDefinition))
                        {
                            instanceBinding = doc.ParameterBindings.get_Item(myDefinition) as InstanceBinding;
                            if (instanceBinding != null)
                            {
                                CategorySet myCategories = instanceBinding.Categories;
                                if (!myCategories.Contains(myCat))
                                {
                                    // Adds the category to the set held by the existing binding,
                                    // so the reinsert keeps every earlier category plus this one.
                                    // For example, a binding on Doors covers Doors and Windows
                                    // after a window is passed.
                                    instanceBinding.Categories.Insert(myCat);
                                }
                            }

                            // This flag is also set when the existing binding is not an
                            // InstanceBinding. A new instance binding is then built below, and
                            // ReInsert replaces the old binding along with its categories.
                            parametroAnyadido = true;
                        }

                        if (instanceBinding == null)
                        {
                            CategorySet myCategories = app.Create.NewCategorySet();
                            myCategories.Insert(myCat);
                            instanceBinding = app.Create.NewInstanceBinding(myCategories);
                        }

                        bool res = false;
                        if (parametroAnyadido)
                        {
                            // ReInsert replaces the stored binding for this definition with
                            // instanceBinding.
                            res = doc.ParameterBindings.ReInsert(myDefinition, instanceBinding, GroupTypeId.IdentityData);
                        }
                        else
                        {
                            BindingMap map = uiapp.ActiveUIDocument.Document.ParameterBindings;

                            if (map != null)
                            {
                                // This is the first binding for this definition in the document.
                                res = map.Insert(myDefinition, instanceBinding, GroupTypeId.IdentityData);
                            }
                        }

                        //Si el parámetro se creó con éxito establezco los valores en la ventana de la extracción de datos
                        if (res == true)
                        {
                            //Establezco el valor en la ventana
                            parametro = ParametroCompartido.Existe(element, sNombreParam);
                        }

                    }
                    catch (Exception ex)
                    {

                        string mensaje = Conversion.Idioma("Error al crear el parámetro compartido ") + sNombreParam + "\".\n\n" + ex.Message;
                        Mensajes.MostrarError(mensaje);

                    }


                    // Restores the saved file name on every path through the try, including the
                    // empty-string case.
                    uiapp.Application.SharedParametersFilename = ficheroPrevio;

                    // Borrar runs after the restore, whether or not the binding succeeded.
                    fichero.Borrar();


                }

            }

            return parametro;

        }
        /// <summary>
        /// Binds the named text definition as a type parameter on the element's category. If Insert
        /// is refused, the existing TypeBinding's categories are merged with this one, and the
        /// binding is removed and inserted again. A transaction is opened only when the document is
        /// not modifiable. The parameter is always read again at the end, so the method returns
        /// whatever exists afterwards, even if it existed before or nothing was bound.
        /// </summary>
        public Parameter CrearEnTipo(Element element,
            String sNombreGrupo,
            String sNombreParam,
            UIApplication uiapp,
            UIDocument uidoc
            )
        {
            // Declared outside the try so the restore below can see it; it stays empty if the
            // setting never changed.
            String ficheroPrevio = String.Empty;

            // Created before the existence check, so the Borrar call at the end runs on every
            // path, even when Crear was never called.
            FicheroParametros fichero = new FicheroParametros();

            Parameter parametro = ParametroCompartido.Existe(element, sNombreParam);

            if (parametro == null)
            {

            // Only this call creates the file; if it fails, the binding work is skipped.
            if (fichero.Crear())
            {


                try
                {
                    Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
                    Document doc = uidoc.Document;

                    ficheroPrevio = (fichero.Ruta != app.SharedParametersFilename) ? app.SharedParametersFilename : "";
                    app.SharedParametersFilename = fichero.Ruta;

                    DefinitionFile myDefinitionFile = app.OpenSharedParameterFile();

                    // The group must already exist in the file, as in CrearEnEjemplar.
                    Definitions myDefinitions = myDefinitionFile.Groups.get_Item(sNombreGrupo).Definitions;
                    Definition myDefinition = myDefinitions.get_Item(sNombreParam);

                    if (myDefinition == null)
                    {
                        ExternalDefinitionCreationOptions eco = new ExternalDefinitionCreationOptions(sNombreParam, SpecTypeId.String.Text);
                        myDefinition = myDefinitions.Create(eco);
                    }

                    Category myCat = element.Category;

                    // The set starts with the element's category only; existing categories may be
                    // merged in below.
                    CategorySet myCategories = uiapp.Application.Create.NewCategorySet();
                    myCategories.Insert(myCat);

                    bool parametroAnyadido = false;

                    TypeBinding typeBinding = uiapp.Application.Create.NewTypeBinding(myCategories);
                    BindingMap map = uiapp.ActiveUIDocument.Document.ParameterBindings;

                    //En lugar de comprobar si está en el documento antes y usar Insert o ReInsert, 
                    //se prueba a hacer el Insert en el documento y si falla se hace el ReInsert
                    //problemática en documentos de linked : se están mandando los datos pero desde ixviRio no lo localiza
                    if (!uidoc.Document.IsModifiable)
                    {
                        // The transaction commits only when Insert succeeds. Otherwise disposing
                        // it rolls it back and the merge below runs.
                        using (Transaction t = new Transaction(uidoc.Document))
                        {
                            // Start Transaction
                            t.Start("New Transaction cause no transaction was open");

                            //AñadidoAssignParameterPorqueLosTiposPosterioresNoSeAñaden21072021
                            parametroAnyadido = map.Insert(myDefinition, typeBinding, GroupTypeId.IdentityData);
                            if (parametroAnyadido)
                            {
                                t.Commit();
                            }
                        }
                    }
                    else
                    {
                        //AñadidoAssignParameterPorqueLosTiposPosterioresNoSeAñaden21072021
                        parametroAnyadido = map.Insert(myDefinition, typeBinding, GroupTypeId.IdentityData);
                    }
                    // Insert is refused when the definition is already in the map, and the
                    // fallback merges categories instead of replacing them.
                    if (!parametroAnyadido)
                    {
                        // Each pass repeats the same check on myDefinition instead of using the
                        // current item, and break ends the loop at the first successful insert. A
                        // binding that is not exactly a TypeBinding leaves every pass without
                        // effect.
                        foreach (var item in map)
                        {
                            if (map.Contains(myDefinition))
                            {
                                var binding = map.get_Item(myDefinition) as Binding;

                                // The GetType equality excludes subclasses, so only an exact
                                // TypeBinding is merged.
                                if (binding != null && binding.GetType() == typeof(TypeBinding))
                                {
                                    TypeBinding itemBinding = binding as TypeBinding;

                                    CategorySet myCategoriesAlm = itemBinding.Categories;
                                    // For example, an existing binding on Walls and Floors plus a
                                    // new Doors element gives Doors, Walls and Floors.
                                    foreach (Category Item in myCategoriesAlm)
                                    {
                                        if (!myCategories.Contains(Item))
                                        {
                                            myCategories.Insert(Item);
                                        }
                                    }

                                    if (!uidoc.Document.IsModifiable)
                                    {
                                        using (Transaction t = new Transaction(uidoc.Document))
                                        {
                                            // Start Transaction
                                            t.Start("New Transaction cause no transaction was open");

                                            // Removing the binding first lets Insert succeed with
                                            // the merged set. If Insert still fails, the
                                            // uncommitted transaction undoes the removal.
                                            if (map.Contains(myDefinition))
                                            {
                                                map.Remove(myDefinition);
                                            }
                                            typeBinding = uiapp.Application.Create.NewTypeBinding(myCategories);

                                            //AñadidoAssignParameterPorqueLosTiposPosterioresNoSeAñaden21072021
                                            parametroAnyadido = map.Insert(myDefinition, typeBinding, GroupTypeId.IdentityData);

                                            if (parametroAnyadido)
                                            {
                                                t.Commit();
                                                // Leaves the loop once the merged binding is
                                                // committed.
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Here the removal and the insert share the caller's
                                        // transaction, so both stand or fall with it.
                                        if (map.Contains(myDefinition))
                                        {
                                            map.Remove(myDefinition);
                                        }
                                        typeBinding = uiapp.Application.Create.NewTypeBinding(myCategories);
                                        //ESTE ASIGNAMIENTO ES NECESARIO PARA ASIGNAR TODOS LOS TIPOS
                                        //EN SITUACIONES DIFERENTES Y NO SE AÑADEN TODOS LOS TIPOS Y FALLA, 

                                        //AñadidoAssignParameterPorqueLosTiposPosterioresNoSeAñaden21072021
                                        parametroAnyadido = map.Insert(myDefinition, typeBinding, GroupTypeId.IdentityData);

                                        if (parametroAnyadido)
                                        {
                                            // Stops at the first successful insert, as in the
                                            // transactional branch.
                                            break;
                                        }

                                    }
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    //An item with the same key has already been added.

                    if (
                    sNombreParam.ToUpper() != "IXVIRIOVERSIONFILE"
                    && sNombreParam.ToUpper() != "IXVIRIOVERSIONPARAMETER"
                    && sNombreParam.ToUpper() != "IXVIRIOVERSIONFILE2"
                     && sNombreParam.ToUpper() != "IXVIRIOGROUPFILE"
                   )
                    {

                        // Reached only for names other than the four version parameters compared
                        // in upper case above; for those four, the failure is silent.
                        string mensaje = Conversion.Idioma("Error al crear el parámetro compartido ") + sNombreParam + "\".\n\n" + ex.Message;
                        Mensajes.MostrarError(mensaje);

                    }



                    //Error al asignar parámetro compartido a un elemento
                }


            }

            }

            // The earlier file is restored and reopened only when a name was recorded. If no
            // earlier file name was recorded, or it already equalled Ruta, the setting keeps
            // pointing at Ruta.
            if (!String.IsNullOrEmpty(ficheroPrevio))
            {
                uiapp.Application.SharedParametersFilename = ficheroPrevio;
                uiapp.Application.OpenSharedParameterFile();
            }


            // Borrar runs even when Crear was never reached or failed.
            fichero.Borrar();

            // This final lookup decides the return value, whichever path was taken above.
            parametro = ParametroCompartido.Existe(element, sNombreParam);


            return parametro;

        }
        /// <summary>
        /// Binds the definition as an instance parameter: on the model groups category for a Group,
        /// and on the element's own category otherwise. The work is not skipped when the parameter
        /// already exists. The method always opens its own transaction, so it must run while none
        /// is open. If the first Insert fails, a second Insert on the model groups category is
        /// tried, its result is not checked, and the transaction commits either way.
        /// </summary>
        public Parameter CrearEnTipoGrupo(Element element,
           String sNombreGrupo,
           String sNombreParam,
           UIApplication uiapp,
           UIDocument uidoc
           )
        {
            String ficheroPrevio = String.Empty;

            Parameter parametro = null;

                FicheroParametros fichero = new FicheroParametros();

            parametro = ParametroCompartido.Existe(element, sNombreParam);

            if (fichero.Crear())
            {


                try
                {
                    Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
                    Document doc = uidoc.Document;

                    ficheroPrevio = (fichero.Ruta != app.SharedParametersFilename) ? app.SharedParametersFilename : "";
                    app.SharedParametersFilename = fichero.Ruta;

                    DefinitionFile myDefinitionFile = app.OpenSharedParameterFile();

                    // The group must already exist; a missing definition inside it is created as
                    // text.
                    Definitions myDefinitions = myDefinitionFile.Groups.get_Item(sNombreGrupo).Definitions;
                    Definition myDefinition = myDefinitions.get_Item(sNombreParam);

                    if (myDefinition == null)
                    {
                        ExternalDefinitionCreationOptions eco = new ExternalDefinitionCreationOptions(sNombreParam, SpecTypeId.String.Text);
                        myDefinition = myDefinitions.Create(eco);
                    }

                    Category myCat = element.Category;

                    // This is an exact type test, so only Group instances switch to the model
                    // groups category.
                    if (element.GetType() == typeof(Autodesk.Revit.DB.Group))
                    {
                        myCat = doc.Settings.Categories.get_Item(BuiltInCategory.OST_IOSModelGroups);
                    }
                    CategorySet myCategories = uiapp.Application.Create.NewCategorySet();
                    myCategories.Insert(myCat);

                    InstanceBinding instanceBinding = uiapp.Application.Create.NewInstanceBinding(myCategories);
                    BindingMap map = uiapp.ActiveUIDocument.Document.ParameterBindings;

                    //Se realiza la transacción de manera obligatoria, está siendo la acreditada para que 
                    using (Transaction t = new Transaction(doc))
                    {
                        // Transaction.Start fails if another transaction is already open, and the
                        // catch below then reports or hides the error by name.
                        t.Start("Bind Ixvirio Shared Parameter to Material");
                        bool parametroAnyadido = map.Insert(myDefinition, instanceBinding, GroupTypeId.IdentityData);


                        // For a Group both attempts use the same category; for other elements the
                        // retry switches to model groups.
                        if (!parametroAnyadido)
                        {
                            map = doc.ParameterBindings;


                            Category myCatMaterialesAlm = Category.GetCategory(doc, BuiltInCategory.OST_IOSModelGroups);
                            CategorySet myCategoriesMaterialesAlm = uiapp.Application.Create.NewCategorySet();
                            myCategoriesMaterialesAlm.Insert(myCatMaterialesAlm);

                            instanceBinding = uiapp.Application.Create.NewInstanceBinding(myCategoriesMaterialesAlm);

                            bool parametroAnyadidoMaterial = map.Insert(myDefinition, instanceBinding, GroupTypeId.IdentityData);
                        }

                        // Commits whether or not either insert succeeded.
                        t.Commit();
                    }
                }
                catch (Exception ex)
                {

                    //An item with the same key has already been added.

                    if (
                      sNombreParam.ToUpper() != "IXVIRIOVERSIONFILE"
                     && sNombreParam.ToUpper() != "IXVIRIOVERSIONFILE2"
                       && sNombreParam.ToUpper() != "IXVIRIOVERSIONPARAMETER"
                         && sNombreParam.ToUpper() != "IXVIRIOGROUPFILE"
                     )
                    {

                        string mensaje = Conversion.Idioma("Error al crear el parámetro compartido ") + sNombreParam + "\".\n\n" + ex.Message;
                        Mensajes.MostrarError(mensaje);

                    }



                    //Error al asignar parámetro compartido a un elemento
                }


            }

            // The same restore rule as CrearEnTipo: only a recorded earlier name is put back and
            // reopened.
            if (!String.IsNullOrEmpty(ficheroPrevio))
            {
                uiapp.Application.SharedParametersFilename = ficheroPrevio;
                uiapp.Application.OpenSharedParameterFile();
            }


            // Borrar runs on every path, including when Crear failed.
            fichero.Borrar();

            // The return value is whatever the element carries after binding.
            parametro = ParametroCompartido.Existe(element, sNombreParam);


            return parametro;

        }

        /// <summary>
        /// Makes a group element carry sNombreParam and writes Variables.GroupVersionFile into it.
        /// When the parameter is missing, it calls CrearEnTipoGrupo with the fixed Version group,
        /// the IxviRioVersionFile name and the active UI document. sNombreParam is then looked up
        /// again, so it is found only if it is that same name. The value is written only when the
        /// parameter exists and GroupVersionFile is not empty.
        /// </summary>
        public Parameter CrearEnGrupo(Element element,
          String sNombreGrupo,
          String sNombreParam,
          UIApplication uiapp,
          UIDocument uidoc
          )
        {





            Parameter parametro = null;


            parametro = ParametroCompartido.Existe(element, sNombreParam);



            if (parametro == null)
            {
                // A new instance is used; since the instance methods keep no state, this behaves
                // like calling on this.
                var par = new ParametroCompartido();
                par.CrearEnTipoGrupo(element, NombreGrupoParametroCompartido.Version.ToString(),
                    NombreParametroCompartido.IxviRioVersionFile.ToString(),
                    uiapp, uiapp.ActiveUIDocument);
            }

            parametro = ParametroCompartido.Existe(element, sNombreParam);



            if (parametro != null && !String.IsNullOrEmpty(IxviRio.UpdateBIM.Revit.Variables.GroupVersionFile))
            {
                // Opens a transaction when none is open; otherwise the string EstablecerValor
                // writes directly inside the caller's transaction.
                if (!uidoc.Document.IsModifiable)
                { 
                    using (Transaction t = new Transaction(uidoc.Document))
                    {
                        // Start Transaction
                        t.Start("New Transaction cause no transaction was open");

                        if (parametro != null)
                        {

                        parametro.Set(IxviRio.UpdateBIM.Revit.Variables.GroupVersionFile);
                        }

                        t.Commit();

                    }
                }
                else
                {
                    // Called without a UIDocument, so it takes the direct path and does not
                    // redirect to a GroupType.
                    EstablecerValor(element, sNombreParam, IxviRio.UpdateBIM.Revit.Variables.GroupVersionFile);
                }
            }


            return parametro;

        }

        /// <summary>
        /// Acts only when the element already has the parameter. It then binds the definition as an
        /// instance parameter on the model groups category, inserting it or else reinserting it,
        /// and only when the document is not modifiable. When the document is modifiable, no
        /// binding is attempted and the existing parameter is returned. Exceptions are swallowed
        /// without a message.
        /// </summary>
        public Parameter CrearST(Element element,
            String sNombreGrupo,
            String sNombreParam,
            UIApplication uiapp,
            UIDocument uidoc
            )
        {
            Parameter parametro = ParametroCompartido.Existe(element, sNombreParam);

            if (parametro != null)
            {


                FicheroParametros fichero = new FicheroParametros();

                if (fichero.Crear())
                {

                    String ficheroPrevio = "";

                    try
                    {
                        Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
                        Document doc = uidoc.Document;

                        ficheroPrevio = (fichero.Ruta != app.SharedParametersFilename) ? app.SharedParametersFilename : "";
                        app.SharedParametersFilename = fichero.Ruta;

                        DefinitionFile myDefinitionFile = app.OpenSharedParameterFile();

                        // Create below is called on these Definitions, read before the
                        // group-existence check, not on myGroup.
                        Definitions myDefinitions = myDefinitionFile.Groups.get_Item(sNombreGrupo).Definitions;

                        DefinitionGroup myGroup = myDefinitionFile.Groups.get_Item(sNombreGrupo);
                        if (myGroup == null)
                        {
                            myGroup = myDefinitionFile.Groups.Create(sNombreGrupo);
                        }

                        Definition myDefinition = myGroup.Definitions.get_Item(sNombreParam);
                        if (myDefinition == null)
                        {
                            ExternalDefinitionCreationOptions eco = new ExternalDefinitionCreationOptions(sNombreParam, SpecTypeId.String.Text);
                            myDefinition = myDefinitions.Create(eco);

                        }

                        // The category is fixed to model groups, whatever the element is.
                        Category myCat = uiapp.ActiveUIDocument.Document.Settings.Categories.get_Item(BuiltInCategory.OST_IOSModelGroups);

                        CategorySet myCategories = uiapp.Application.Create.NewCategorySet();
                        myCategories.Insert(myCat);

                        try
                        {

                            bool parametroAnyadido = false;

                            // When the document is already modifiable this block is skipped, so
                            // nothing is bound in that case.
                            if (!uidoc.Document.IsModifiable)
                            {
                                using (Transaction t = new Transaction(uidoc.Document))
                                {
                                    // Start Transaction
                                    t.Start("New Transaction cause no transaction was open");
                                    InstanceBinding instanceBinding = uiapp.Application.Create.NewInstanceBinding(myCategories);
                                    parametroAnyadido = uiapp.ActiveUIDocument.Document.ParameterBindings.Insert(myDefinition, instanceBinding, GroupTypeId.IdentityData);
                                    if (parametroAnyadido)
                                    {
                                        t.Commit();
                                    }
                                    else
                                    {
                                        // ReInsert replaces an existing binding when Insert is
                                        // refused. If both fail, the transaction is disposed
                                        // without a commit and rolled back.
                                        parametroAnyadido = uidoc.Document.ParameterBindings.ReInsert(myDefinition, instanceBinding, GroupTypeId.IdentityData);
                                        if (parametroAnyadido)
                                        {
                                            t.Commit();
                                        }
                                    }
                                }
                            }

                            //Si el parámetro se creó con éxito establezco los valores en la ventana de la extracción de datos
                            if (parametroAnyadido)
                            {
                                //Establezco el valor en la ventana
                                parametro = ParametroCompartido.Existe(element, sNombreParam);
                            }

                        }
                        catch (Exception)
                        {
                            //An item with the same key has already been added.
                            //Error al asignar parámetro compartido a un elemento
                        }



                    }
                    catch (Exception)
                    {
                        //An item with the same key has already been added.
                        //Error al asignar parámetro compartido a un elemento
                    }


                    // Restored unconditionally, including to the empty string, as in Crear.
                    uiapp.Application.SharedParametersFilename = ficheroPrevio;

                    // Borrar runs once the setting no longer names Ruta.
                    fichero.Borrar();


                }

            }

            return parametro;

        }
        /// <summary>
        /// Runs only when the parameter is missing. It binds the definition as an instance
        /// parameter on the Materials category for a Material, or on the element's own category
        /// otherwise, and returns the parameter if Insert succeeded. It always opens its own
        /// transaction, so it must be called while none is open.
        /// </summary>
        public Parameter CrearEnMaterial(Element element,
            String sNombreGrupo,
            String sNombreParam,
            UIApplication uiapp,
            UIDocument uidoc
            )
        {

            Parameter parametro = ParametroCompartido.Existe(element, sNombreParam);

            if (parametro == null)
            {

                FicheroParametros fichero = new FicheroParametros();

                if (fichero.Crear())
                {

                    String ficheroPrevio = "";

                    try
                    {
                        Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;

                        Document doc = uidoc.Document;

                        ficheroPrevio = (fichero.Ruta != app.SharedParametersFilename) ? app.SharedParametersFilename : "";
                        app.SharedParametersFilename = fichero.Ruta;

                        DefinitionFile myDefinitionFile = app.OpenSharedParameterFile();

                        // The group must already exist in the file; only a missing definition is
                        // created.
                        Definitions myDefinitions = myDefinitionFile.Groups.get_Item(sNombreGrupo).Definitions;
                        Definition myDefinition = myDefinitions.get_Item(sNombreParam);

                        if (myDefinition == null)
                        {
                            ExternalDefinitionCreationOptions eco = new ExternalDefinitionCreationOptions(sNombreParam, SpecTypeId.String.Text);
                            myDefinition = myDefinitions.Create(eco);
                        }


                        Category myCat = element.Category;
                        // This is an exact type match; the Materials category is read from the
                        // document settings.
                        if (element.GetType() == typeof(Autodesk.Revit.DB.Material))
                        {
                            myCat = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Materials);
                        }

                        CategorySet myCategories = uiapp.Application.Create.NewCategorySet();
                        myCategories.Insert(myCat);

                        InstanceBinding instanceBinding = uiapp.Application.Create.NewInstanceBinding(myCategories);
                        BindingMap map = uiapp.ActiveUIDocument.Document.ParameterBindings;

                        using (Transaction t = new Transaction(doc))
                        {
                            t.Start("Bind Ixvirio Shared Parameter to Material");

                            bool parametroAnyadidoMaterial = map.Insert(myDefinition, instanceBinding, GroupTypeId.IdentityData);

                            // Commits even when Insert returned false; the lookup after it runs
                            // only on success.
                            t.Commit();

                            if (parametroAnyadidoMaterial)
                            {
                                parametro = ParametroCompartido.Existe(element, sNombreParam);
                            }
                        }

                    }
                    catch (Exception ex)
                    {

                        string mensaje = Conversion.Idioma("Error al crear el parámetro compartido ") + sNombreParam + "\".\n\n" + ex.Message;
                        Mensajes.MostrarError(mensaje);

                    }


                    // Restores the saved name on every path, including the empty-string case.
                    uiapp.Application.SharedParametersFilename = ficheroPrevio;

                    fichero.Borrar();


                }

            }

            return parametro;

        }
        /// <summary>
        /// A text parameter gets the value's text as is. Otherwise the value's text is tried first
        /// as an integer, then as a double, then by its runtime
        /// type. So a string "12" is set as the integer 12, "3.5" is set as a double (parsed with
        /// the current culture), and "abc" is set as text. The Set overload must match the
        /// parameter's storage type.
        /// </summary>
        public static void EstablecerValorParametro(Parameter parametro, Element elemento, Object valor)
        {
            // Nothing is written when either argument is null, so the null checks on valor further
            // down never see null.
            if (parametro != null && valor != null)
            {


                int valorEntero;
                string valorString = valor != null ? valor.ToString() : null;
                if (valorString == null)
                {
                    valorString = "";
                }
                // String storage takes the text even when it looks numeric, so "12" stays the text
                // "12".
                if (parametro.StorageType == StorageType.String)
                {
                    parametro.Set(valorString);
                }
                else if (int.TryParse(valorString, out valorEntero))
                {
                    parametro.Set(valorEntero);
                }
                else
                {
                    double valorDouble;
                    // Repeats the text conversion from the first step and yields the same string.
                    string valorString2 = valor != null ? valor.ToString() : null;
                    if (valorString2 == null)
                    {
                        valorString2 = "";
                    }
                    if (double.TryParse(valorString2, out valorDouble))
                    {
                        parametro.Set(valorDouble);

                    }
                    else
                    {
                        // Reached only when the text parses as neither number. For example, true
                        // becomes "True", fails both parses and is stored as 1 below.
                        if (valor is ElementId)
                        {
                            ElementId valorIdElemento = (ElementId)valor;
                            parametro.Set(valorIdElemento);
                        }
                        else if (valor is String)
                        {
                            parametro.Set((String)valor);
                        }
                        else if (valor is bool)
                        {
                            // Writes the Yes/No form: true gives 1 and false gives 0.
                            parametro.Set(Convert.ToInt32((bool)valor));
                        }
                    }
                }

            }

        }
    }
}
