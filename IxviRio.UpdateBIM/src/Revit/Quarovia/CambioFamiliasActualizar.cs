/*
 * Replaces loadable family types and system types in the open Revit model with the ones a
 * name-mapping store pairs with the identifier held in each type's parameters. It then stamps the
 * chosen type with a version parameter of the form id_item_MD5. Loadable families pass through
 * ActualizarElemento and ActualizarFamilySymbol, which fetch the replacement file, load or find
 * the family, move instances onto the mapped type and record the version. System types pass
 * through ActualizarFamiliaSistema, which renames the type and records the version. A caller-owned
 * list of visited names keeps each family or type from being handled twice in a run, and
 * ComprobarCambioNombre reports its outcome through two flags in Variables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using IxviRio.UpdateBIM.Core.Model.Repositories;

namespace IxviRio.UpdateBIM.Revit.Quarovia
{
    /// <summary>
    /// Has only static members and no fields; the state it depends on lives in App (document, grid,
    /// message flag), in Variables and in the lists that callers pass in. Every model change opens
    /// its own Revit transaction, so these methods must be entered with no transaction open.
    /// </summary>
    internal class CambioFamiliasActualizar
    {
        //metodo para buscar todas las familias del documento activo y cambiar donde hay modificaciones de especiales
        internal static List<ManageFamilyItem> CambiarFamiliasDona(UIApplication uiapp)
        {
            // Gets one item per distinct IdDocument, and only from the system-type pass; the
            // loadable-family pass changes the model but adds nothing here.
            List<ManageFamilyItem> ret = new List<ManageFamilyItem>();
            List<string> familiasMiradas = new List<string>();
            Autodesk.Revit.DB.Document doc = uiapp.ActiveUIDocument.Document;
            // Holds the non-instance model elements followed by every FamilyInstance; the first
            // loop acts only on those that are FamilyInstance.
            List<Autodesk.Revit.DB.Element> elements = GetElements(doc);
            // Family_type keys already sent to ActualizarElemento, so each pair triggers at most
            // one call. ActualizarElemento also skips families already in familiasMiradas, so with
            // "Door_900" and "Door_1000" both keys reach the call but only the first one processes
            // Door, once it has finished without throwing.
            List<string> ainsercion = new List<string>();
            foreach (Autodesk.Revit.DB.Element element in elements)
            {
                // Any failure on one instance, including one rethrown from the transactions
                // further down, is swallowed so that the remaining elements are still processed.
                try
                {
                    if (element is FamilyInstance familyInstance)
                    {
                        string nombre = familyInstance.Symbol.Family.Name + "_" + familyInstance.Symbol.Name;
                        if (!string.IsNullOrEmpty(nombre) && !ainsercion.Contains(nombre))
                        {
                            ainsercion.Add(nombre);
                            ActualizarElemento(uiapp, familiasMiradas, doc, element);
                        }
                    }
                }
                catch (Exception)
                { }
            }
            // Reset because the first pass stored family names. The system-type pass stores type
            // names, and a leftover family name equal to a type name would otherwise make that
            // type be skipped.
            familiasMiradas = new List<string>();
            Autodesk.Revit.DB.FilteredElementCollector elementCollector = new Autodesk.Revit.DB.FilteredElementCollector(doc);
            // Same filter as the first set in GetElements: elements with a valid type, in a model
            // category, whose runtime type is not exactly FamilyInstance.
            foreach (Autodesk.Revit.DB.Element element in elementCollector.WhereElementIsNotElementType().ToElements()
                .ToList().Where(e => e.GetTypeId() != null && e.GetTypeId() != ElementId.InvalidElementId
                                && e.Category != null && e.Category.CategoryType == CategoryType.Model
                                && e.GetType() != typeof(FamilyInstance)))
            {
                try
                {
                    ManageFamilyItem item = ActualizarFamiliaSistema(uiapp, element, familiasMiradas);
                    // Several elements can map to the same stored document; only the first item
                    // for a given IdDocument is kept.
                    if (item != null && !ret.Where(fam => fam.IdDocument == item.IdDocument).Any())
                    {
                        ret.Add(item);
                    }
                }
                catch (Exception)
                { }
            }
            return ret;
        }

        /// <summary>
        /// Returns true only when the type about to be inserted would be redirected by the mapping
        /// store to a different family or type. The lowered extension of nombreFamilia chooses the
        /// lookup: ".rvt" searches system elements with the "rvt" mapping, and anything else
        /// searches FamilySymbols with the "rfa" mapping. It always reads App.Document.
        /// </summary>
        internal static bool ComprobarCambioEspecialAlrorio(string nombreFamilia, string nombreTipo)
        {
            bool ret = false;
            try
            {
                // A name with no extension gives "" here and takes the loadable-family branch.
                var extension = Path.GetExtension(nombreFamilia).ToLower();
                if (extension == ".rvt")
                {
                    FilteredElementCollector elementCollector = new FilteredElementCollector(App.Document);
                    foreach (Autodesk.Revit.DB.Element element in elementCollector.WhereElementIsNotElementType().ToElements()
                        .ToList().Where(e => e.GetTypeId() != null && e.GetTypeId() != ElementId.InvalidElementId
                                        && e.Category != null && e.Category.CategoryType == CategoryType.Model
                                        && e.GetType() != typeof(FamilyInstance)))
                    {
                        // Only the first element whose name equals nombreTipo is examined, because
                        // every path inside ends in break.
                        if (element != null && element.IsValidObject && !string.IsNullOrEmpty(element.Name) && element.Name.Equals(nombreTipo))
                        {
                            // The identifier is read by the shared-parameter GUID first, and by
                            // the fallback lookup with the parameter name only when that yields
                            // nothing.
                            string valorguidmda = ParametrosQuarovia.ObtenerValorComoStringPorGuid(element, Variables.Guid_Quarovia_DonaNombresTipo);
                            if (string.IsNullOrEmpty(valorguidmda))
                                valorguidmda = ParametrosQuarovia.ObtenerValorComoStringDistintoGuid(element, Variables.Guid_Quarovia_DonaNombresTipo, "MDN_IDE_DonaNombresTipoID");

                            // With no identifier, or below with no mapping entry, there is no
                            // redirection and ret stays false.
                            if (string.IsNullOrEmpty(valorguidmda))
                                break;

                            if (!cSyvadorNombresAntiguos.SelectNombreNuevoFromAntiguo(out SyvadorNombreAntiguos nombrenuevo, valorguidmda, "rvt"))
                                break;

                            //mira si no son iguales-> no deja insertar la fam, sale por uno en false
                            if (Path.GetFileNameWithoutExtension(nombrenuevo.FamiliaNueva).Equals(Path.GetFileNameWithoutExtension(nombreFamilia)) && nombrenuevo.TipoNuevo.Equals(nombreTipo))
                                break;
                            // Reached when the mapped file name or mapped type differs from what
                            // is being inserted; for example, inserting "A.rvt"/"T1" while the
                            // mapping gives "B.rvt"/"T1".
                            ret = true;
                            break;
                        }
                    }
                }
                else
                {
                    FilteredElementCollector familyCollector = new FilteredElementCollector(App.Document);
                    IEnumerable<FamilySymbol> allSymbols = familyCollector.OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>();
                    // The family name is compared without extension, so "Door.rfa" matches a
                    // loaded family "Door".
                    FamilySymbol specificType = allSymbols.FirstOrDefault(fs => fs.FamilyName.Equals(Path.GetFileNameWithoutExtension(nombreFamilia)) && fs.Name.Equals(nombreTipo));
                    if (specificType != null)
                    {
                        string valorguidmda = ParametrosQuarovia.ObtenerValorComoStringPorGuid(specificType, Variables.Guid_Quarovia_DonaNombresTipo);
                        if (string.IsNullOrEmpty(valorguidmda))
                            valorguidmda = ParametrosQuarovia.ObtenerValorComoStringDistintoGuid(specificType, Variables.Guid_Quarovia_DonaNombresTipo, "MDN_IDE_DonaNombresTipoID");
                        // Same identifier lookup as the system branch, but resolved through the
                        // "rfa" mapping.
                        if (!string.IsNullOrEmpty(valorguidmda))
                            if (cSyvadorNombresAntiguos.SelectNombreNuevoFromAntiguo(out SyvadorNombreAntiguos nombrenuevo, valorguidmda, "rfa"))
                            {
                                //mira si no son iguales-> no deja insertar la fam, sale por uno en false
                                if (!Path.GetFileNameWithoutExtension(nombrenuevo.FamiliaNueva).Equals(Path.GetFileNameWithoutExtension(nombreFamilia)) || !nombrenuevo.TipoNuevo.Equals(nombreTipo))
                                {
                                    // Looks for the mapped family already loaded with the
                                    // requested type name (nombreTipo, not TipoNuevo); ret becomes
                                    // true only when no such symbol exists.
                                    specificType = allSymbols.FirstOrDefault(fs => fs.FamilyName.Equals(Path.GetFileNameWithoutExtension(nombrenuevo.FamiliaNueva)) && fs.Name.Equals(nombreTipo));
                                    if (specificType == null)
                                        ret = true;
                                }
                            }
                    }
                }
            }
            catch (Exception)
            {
                // Rethrown unchanged, so callers see failures such as a null nombreFamilia, where
                // GetExtension returns null and ToLower throws.
                throw;
            }

            return ret;
        }

        //metodo para buscar todas las familias filtradas del documento activo y cambiar donde hay modificaciones de especiales
        internal static List<ManageFamilyItem> CambiarFamiliasDonaFiltradas(UIApplication uiapp)
        {
            // Same result rule as CambiarFamiliasDona: one item per IdDocument, and only from
            // system types.
            List<ManageFamilyItem> ret = new List<ManageFamilyItem>();
            // Shared across all grid rows and both inner loops without a reset, so a name handled
            // for one row is skipped for every later row. Family names and type names share this
            // one list.
            List<string> familiasMiradas = new List<string>();
            Autodesk.Revit.DB.Document doc = uiapp.ActiveUIDocument.Document;
            // Works only on the rows currently passing the grid's filter, matching each row's Type
            // against element names; the cast throws if a row is not a ManageItems.
            foreach (var itemgrd in App.m_ElementControl.grdArchivos.RecordManager.FilteredInDataItems)
            {
                ManageItems item = (ManageItems)itemgrd;
                // Elements named like the row's type, taken from the non-instance set and from all
                // FamilyInstances; ActualizarElemento ignores anything that is not exactly a
                // FamilyInstance. There is no try/catch here, so the first exception ends the
                // whole run.
                foreach (Autodesk.Revit.DB.Element element in new FilteredElementCollector(doc).WhereElementIsNotElementType().ToElements()
                    .ToList().Where(e => e.GetTypeId() != null && e.GetTypeId() != ElementId.InvalidElementId
                                         && e.Category != null && e.Category.CategoryType == CategoryType.Model
                                         && e.GetType() != typeof(FamilyInstance) && e.Name == item.Type).Union(
                        new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).ToElements().ToList().Where(e => e.Name == item.Type)))
                {
                    ActualizarElemento(uiapp, familiasMiradas, doc, element);
                }
                // Second pass over the same-named non-instance elements, this time for the
                // system-type update.
                foreach (Autodesk.Revit.DB.Element element in new FilteredElementCollector(doc).WhereElementIsNotElementType().ToElements()
                    .ToList().Where(e => e.GetTypeId() != null && e.GetTypeId() != ElementId.InvalidElementId
                                    && e.Category != null && e.Category.CategoryType == CategoryType.Model
                                    && e.GetType() != typeof(FamilyInstance)).Where(a => a.Name == item.Type))
                {
                    ManageFamilyItem item2 = ActualizarFamiliaSistema(uiapp, element, familiasMiradas);
                    if (item2 != null && !ret.Where(fam => fam.IdDocument == item2.IdDocument).Any())
                    {
                        ret.Add(item2);
                    }
                }
            }
            return ret;
        }

        //metodo para actualizar los elementos de sistema
        private static ManageFamilyItem ActualizarFamiliaSistema(UIApplication uiapp, Element element, List<string> familiasMiradas)
        {
            // Stays null unless the type was renamed or re-stamped and the mapped item has a
            // non-empty manufacturer.
            ManageFamilyItem ret = null;
            // The element's type; for system elements this is an ElementType, such as a wall type.
            Autodesk.Revit.DB.Element leSymbol = uiapp.ActiveUIDocument.Document.GetElement(element.GetTypeId());
            Autodesk.Revit.DB.ElementType elementType = leSymbol as Autodesk.Revit.DB.ElementType;
            // Once a type name is listed, every later element of that type returns null here.
            // Because the match is tested with IsNullOrEmpty, an empty name never counts as seen.
            if (!string.IsNullOrEmpty(familiasMiradas.Where(x => x == elementType.Name).FirstOrDefault()))
            {
                return ret;
            }
            // Added before the checks below, so a type that fails them is not looked at again
            // either.
            familiasMiradas.Add(elementType.Name);
            // Only top-level model categories that accept subcategories qualify; a type whose
            // category has a Parent is left alone.
            if (element != null && element.IsValidObject && element.GetType() != typeof(FamilyInstance) && element.GetTypeId() != null && element.GetTypeId() != ElementId.InvalidElementId && elementType.Category != null && elementType.Category.CategoryType == CategoryType.Model
                                        && elementType.Category.Parent == null && elementType.Category.CanAddSubcategory)
            {
                // Proceeds only when the type name with its LOD part removed equals the stored
                // name parameter, so a type whose name no longer matches its stored name is left
                // untouched.
                string nombreSinLod = ParametrosQuarovia.ObtenerNombreSinLodFamiliaSistema(elementType.Name);
                string valorguid = ParametrosQuarovia.ObtenerValorComoStringPorGuid(elementType, Variables.Guid_Quarovia_DonaNombresNombre);
                if (string.IsNullOrEmpty(valorguid))
                    valorguid = ParametrosQuarovia.ObtenerValorComoStringDistintoGuid(elementType, Variables.Guid_Quarovia_DonaNombresNombre, "MDN_IDE_DonaNombresNombre");
                if (nombreSinLod == valorguid)
                {
                    string valorguidmda = ParametrosQuarovia.ObtenerValorComoStringPorGuid(elementType, Variables.Guid_Quarovia_DonaNombresTipo);
                    if (string.IsNullOrEmpty(valorguidmda))
                        valorguidmda = ParametrosQuarovia.ObtenerValorComoStringDistintoGuid(elementType, Variables.Guid_Quarovia_DonaNombresTipo, "MDN_IDE_DonaNombresTipoID");
                    // The "rvt" mapping turns the stored type identifier into the new family item,
                    // type name and MD5.
                    if (!string.IsNullOrEmpty(valorguidmda))
                        if (cSyvadorNombresAntiguos.SelectNombreNuevoFromAntiguo(out SyvadorNombreAntiguos nombrenuevo, valorguidmda, "rvt"))
                        {
                            //mira si hay un cam_Core_VersionFileIxviRio
                            string version = ParametroCompartido.ObtenerValorComoString(elementType, NombreParametroCompartido.IxviRioVersionFile.ToString());
                            // The stored version is expected to have three '_' parts, and
                            // unificacion stays false only when part 2 equals IdFamilyItem and
                            // part 3 equals MD5. For example, "7_42_ab12" with item 42 and MD5
                            // "ab12" leaves the type untouched and returns null, while an empty
                            // value, "7_42" or a different MD5 forces the update. Part 1 is not
                            // compared.
                            bool unificacion = false;
                            if (!string.IsNullOrEmpty(version))
                            {
                                string[] datosversion = version.Split('_');
                                if (datosversion.Length == 3)
                                {
                                    if (!datosversion[2].Equals(nombrenuevo.MD5) || !datosversion[1].Equals(nombrenuevo.IdFamilyItem.ToString()))
                                        unificacion = true;
                                }
                                else
                                    unificacion = true;
                            }
                            else
                                unificacion = true;
                            //si hay que unificar o bien hay que actualizar el nombre lo hacemos
                            if (unificacion)
                            {
                                // Renames only when needed, in its own transaction; a failure is
                                // logged and rethrown, and disposing the uncommitted transaction
                                // rolls it back.
                                if (!elementType.Name.Equals(nombrenuevo.TipoNuevo))
                                {
                                    using (Autodesk.Revit.DB.Transaction transaction2 = new Autodesk.Revit.DB.Transaction(uiapp.ActiveUIDocument.Document, "ReName Family"))
                                    {
                                        //puede ser que no corresponda a la nueva familia, pero definitivamente hay que cambiar el tipo

                                        try
                                        {
                                            transaction2.Start();
                                            elementType.Name = nombrenuevo.TipoNuevo;
                                            transaction2.Commit();
                                        }
                                        catch (Exception e)
                                        {
                                            Console.WriteLine(e);
                                            throw;
                                        }
                                    }
                                }
                                //cambiar su version file
                                SetAplVersion(uiapp, leSymbol, nombrenuevo, uiapp.ActiveUIDocument.Document);
                                // After SetAplVersion has stamped the type, an item is returned
                                // only when the mapped item exists and its IdManufacturer is not
                                // Guid.Empty.
                                if (cManageFamilyItem.SelectById(out ManageFamilyItem manageFamilyItemnew, nombrenuevo.IdFamilyItem))
                                {
                                    if (!manageFamilyItemnew.IdManufacturer.Equals(Guid.Empty))
                                    {
                                        ret = manageFamilyItemnew;
                                        cManageFamilyItem.SelectTipos(out List<ManageFamilyTypes> LstTables, ret.IdItem, ret.IdManufacturer);
                                        if (LstTables != null && LstTables.Count > 0)
                                        {
                                            foreach (ManageFamilyTypes manageFamilyTypesNew in LstTables)
                                            {
                                                // Its Types gains the stored types whose TiposName
                                                // equals the type's current name, which after a
                                                // rename is TipoNuevo.
                                                if (manageFamilyTypesNew.TiposName.Equals(elementType.Name))
                                                    ret.Types.Add(manageFamilyTypesNew);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                }
            }

            return ret;
        }

        //metodo para localizar los elementos que estan relacionados con las familias sustituidas
        private static void ActualizarElemento(UIApplication uiapp, List<string> familiasMiradas, Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.Element element)
        {
            // Only objects whose runtime type is exactly FamilyInstance pass, so subclasses and
            // system elements are ignored.
            if (element != null && element.IsValidObject && element.GetType() == typeof(FamilyInstance) && element is FamilyInstance familyInstance)
            {
                Autodesk.Revit.DB.Family familysustituida = familyInstance.Symbol.Family;
                if (familysustituida != null && familysustituida.IsValidObject)
                {
                    if (!familiasMiradas.Contains(familysustituida.Name))
                    {
                        // FamilySymbolFilter yields every type of the family, so all of its types
                        // are checked, not only the one this instance uses.
                        FilteredElementCollector collector = new FilteredElementCollector(document).WherePasses(new FamilySymbolFilter(familysustituida.Id));
                        foreach (Autodesk.Revit.DB.Element elem in collector.ToList())
                        {
                            ActualizarFamilySymbol(uiapp, document, familysustituida, elem);
                        }
                        // Marked only after all types are processed; if ActualizarFamilySymbol
                        // throws, the family stays unmarked and a later instance retries it.
                        familiasMiradas.Add(familysustituida.Name);
                    }
                }
            }
        }

        //metodo que devuelve la nueva familia a la que se hace referencia para cambiar en los elementos
        private static Family ActualizarFamilySymbol(UIApplication uiapp, Autodesk.Revit.DB.Document document, Family family, Autodesk.Revit.DB.Element famSym)
        {
            // Returns the family the instances now use: the newly loaded or found family, or the
            // current family when no file swap is needed. It returns null when nothing applied,
            // when the file could not be fetched, or when instances were left on the old type.
            // famSym must be a FamilySymbol.
            FamilySymbol symbol = famSym as FamilySymbol;
            // Instances placed with exactly this type; these are the ones that get moved to the
            // mapped type.
            List<Element> FamInstances = new FilteredElementCollector(document).WherePasses(new FamilyInstanceFilter(document, symbol.Id)).ToList();
            Family familynuevaChange = null;
            // Types with no placed instances are skipped entirely, including the version stamp.
            if (FamInstances.Count > 0)
            {
                string texto = family.Name;
                string tipotexto = symbol.Name;
                string nombreSinLod = ParametrosQuarovia.ObtenerNombreSinLod(texto);
                string valorguid = ParametrosQuarovia.ObtenerValorComoStringPorGuid(symbol, Variables.Guid_Quarovia_DonaNombresNombre);
                if (string.IsNullOrEmpty(valorguid))
                    valorguid = ParametrosQuarovia.ObtenerValorComoStringDistintoGuid(symbol, Variables.Guid_Quarovia_DonaNombresNombre, "MDN_IDE_DonaNombresNombre");
                // The stored name must be the LOD-free family name joined to the type name with
                // '-'; if ObtenerNombreSinLod gives "Door" and the type is "900", the parameter
                // must read "Door-900".
                if ((nombreSinLod + "-" + tipotexto).Equals(valorguid))
                {
                    string valorguidmda = ParametrosQuarovia.ObtenerValorComoStringPorGuid(symbol, Variables.Guid_Quarovia_DonaNombresTipo);
                    if (string.IsNullOrEmpty(valorguidmda))
                        valorguidmda = ParametrosQuarovia.ObtenerValorComoStringDistintoGuid(symbol, Variables.Guid_Quarovia_DonaNombresTipo, "MDN_IDE_DonaNombresTipoID");
                    if (!string.IsNullOrEmpty(valorguidmda))
                        if (cSyvadorNombresAntiguos.SelectNombreNuevoFromAntiguo(out SyvadorNombreAntiguos nombrenuevo, valorguidmda, "rfa"))
                        {
                            // The file is swapped only when the mapped item's document name
                            // differs from the current family. Otherwise, including when
                            // SelectById finds nothing, the current family is kept and only the
                            // version stamp is refreshed.
                            if (cManageFamilyItem.SelectById(out ManageFamilyItem manageFamilyItemnew, nombrenuevo.IdFamilyItem)
                                && !Path.GetFileNameWithoutExtension(manageFamilyItemnew.DocumentName).Equals(texto))
                            {
                                // Written to the new type of the moved instances; it uses the
                                // item's own IdManufacturer, whereas SetAplVersion writes
                                // Constantes.idManufacturer as the first part.
                                string nombreversion = manageFamilyItemnew.IdManufacturer.ToString() + "_" + manageFamilyItemnew.IdItem.ToString() + "_" + manageFamilyItemnew.MD5;
                                // Sets the load path to the Quarovia subfolder of
                                // Conexiones.FamilyFolder; GetRfaFromBD receives that folder, the
                                // name without extension, IdData and the version string.
                                manageFamilyItemnew.DocumentRuta = Conexiones.FamilyFolder + @"\Quarovia\" + manageFamilyItemnew.DocumentName;
                                // Goes on only when GetRfaFromBD reports success; otherwise no
                                // load is tried, familynuevaChange stays null and only the old
                                // type's stamp is refreshed.
                                if (FamilyInteractions.GetRfaFromBD(Path.GetFileNameWithoutExtension(manageFamilyItemnew.DocumentName), Path.GetDirectoryName(manageFamilyItemnew.DocumentRuta), manageFamilyItemnew.IdData, nombreversion, ".rfa"))
                                {
                                    // LoadFamily yields null when it did not produce a family;
                                    // then an already-loaded family with the same file name is
                                    // used instead.
                                    familynuevaChange = LoadFamily(document, manageFamilyItemnew);
                                    if (familynuevaChange == null)
                                    {
                                        familynuevaChange = BuscarFamiliaDibujo(document, manageFamilyItemnew);
                                    }
                                    // Moves every instance of the old type onto the mapped type of
                                    // that family, with one transaction per instance.
                                    ChangeNewFamilySymbol(uiapp, familynuevaChange, document, nombrenuevo, FamInstances, nombreversion);

                                    // If instances still use the old type, the change did not happen.
                                    if (familynuevaChange != null && symbol.IsValidObject && FamInstances.OfType<FamilyInstance>().Any(i => i.IsValidObject && i.Symbol.Id.Equals(symbol.Id)))
                                    {
                                        // Returning here also skips the version stamp on the old
                                        // type.
                                        return null;
                                    }
                                }
                            }
                            else
                            {
                                familynuevaChange = symbol.Family;
                            }
                            // The old type is stamped whether or not a file swap happened; this is
                            // skipped once the type no longer exists in the model.
                            if (symbol.IsValidObject)
                            {
                                //tenemos que añadir al tipo el CamIxviRioVersionFile para saber si esta actualizado en el proyecto
                                SetAplVersion(uiapp, symbol, nombrenuevo, document);
                            }
                        }
                }
            }
            return familynuevaChange;
        }

        //metodo para buscar elementos de dibujo familia solo te abra un elemento al aplicar el filtro
        private static Family BuscarFamiliaDibujo(Document document, ManageFamilyItem item)
        {
            // Gives the first Family whose name equals the item's file name without extension, or
            // null.
            string nombreFamilia = Path.GetFileNameWithoutExtension(item.DocumentName);
            //Filter de elementos del objetivo
            FilteredElementCollector collector = new FilteredElementCollector(document);
            //Load del tipo en la familia activa
            return collector.OfClass(typeof(Family))
                .FirstOrDefault(e => e.Name.Equals(nombreFamilia)) as Family;
        }

        //metodo que cambia el symbol de los elementos que apuntan a la familia reemplazada
        private static void ChangeNewFamilySymbol(UIApplication uiapp, Family familyDona, Autodesk.Revit.DB.Document document, SyvadorNombreAntiguos nombrenuevo, List<Element> familyInstances, string version)
        {
            // Does nothing for an absent or deleted family; the target is the family's type named
            // TipoNuevo, which may be null.
            if (familyDona != null && familyDona.IsValidObject)
            {
                Element FamSymbol = new FilteredElementCollector(document).WherePasses(new FamilySymbolFilter(familyDona.Id)).ToList()
                    .Find(ab => ab.Name == nombrenuevo.TipoNuevo);
                foreach (Element element in familyInstances)
                {
                    // With one transaction per instance, a failure rolls back only that instance:
                    // the catch swallows the error, and disposing an uncommitted transaction rolls
                    // it back. A commit happens only after both the swap and the version write
                    // succeed.
                    using (Transaction transaction = new Transaction(document, "Change Element"))
                    {
                        // Start a new transaction
                        transaction.Start();
                        try
                        {
                            // Cast element to FamilyInstance
                            if (element is FamilyInstance instance)
                            {
                                if (instance != null && instance.IsValidObject)
                                {
                                    // Change instance symbol to the new FamilySymbol
                                    instance.Symbol = FamSymbol as FamilySymbol;
                                    if (instance.Symbol.IsValidObject)
                                    {
                                        //tenemos que añadir al tipo el CamCoreVersion para saber que se ha actualizado en el proyecto
                                        ParametroCompartido parametro = new ParametroCompartido();
                                        // Creates the version parameter on the new type when
                                        // needed and sets it; this repeats for each instance with
                                        // the same value.
                                        parametro.CrearEnTipo(instance.Symbol, NombreGrupoParametroCompartido.Version.ToString(),
                                            NombreParametroCompartido.IxviRioVersionFile.ToString(), uiapp, uiapp.ActiveUIDocument);
                                        ParametroCompartido.EstablecerValor(instance.Symbol, NombreParametroCompartido.IxviRioVersionFile.ToString(), version);
                                        // Commit the transaction
                                        transaction.Commit();
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the file at item.DocumentRuta with FailureHandler as the failure preprocessor, and
        /// ClearAfterRollback discards failures if the transaction rolls back. Any exception is
        /// swallowed, and the method returns whatever family was obtained, which is null if the
        /// load did not produce one.
        /// </summary>
        private static Family LoadFamily(Autodesk.Revit.DB.Document document, ManageFamilyItem item)
        {
            Family newFamily = null;
            using (Transaction transaction3 = new Transaction(document, "Load Family"))
            {
                try
                {
                    // Global flag that is raised for the load and lowered in finally, even when
                    // loading throws.
                    App.OcultarMensajesRevit = true;
                    transaction3.Start();
                    FailureHandler failureHandler = new FailureHandler();
                    FailureHandlingOptions failureHandlingOptions = transaction3.GetFailureHandlingOptions();
                    failureHandlingOptions.SetFailuresPreprocessor(failureHandler);
                    failureHandlingOptions.SetClearAfterRollback(true);
                    transaction3.SetFailureHandlingOptions(failureHandlingOptions);

                    // The LoadFamilyOptions object is consulted when the family already exists in
                    // the document.
                    document.LoadFamily(item.DocumentRuta, new LoadFamilyOptions(), out newFamily);

                    transaction3.Commit();
                }
                catch (Exception)
                {
                    //algun error salta de relaciones, nos complica la existencia
                }
                finally
                {
                    App.OcultarMensajesRevit = false;
                }
            }

            return newFamily;
        }

        /// <summary>
        /// Works on any element that carries the parameter: a FamilySymbol from the loadable path
        /// or an ElementType from the system path. It starts its own transaction, so no transaction
        /// may be open when it is called.
        /// </summary>
        private static void SetAplVersion(UIApplication uiapp, Autodesk.Revit.DB.Element symbol, SyvadorNombreAntiguos nombrenuevo, Autodesk.Revit.DB.Document document)
        {
            string parConsulta = ParametroCompartido.ObtenerValorComoString(symbol, NombreParametroCompartido.IxviRioVersionFile.ToString());
            // The stored value has the form "<fixed id>_<family item id>_<MD5>". Only the first
            // two parts are compared here, so a type whose MD5 alone differs keeps its current
            // value. An empty value, one with no '_', or one whose first two parts differ, is
            // rewritten in a single transaction.
            if (string.IsNullOrEmpty(parConsulta) || parConsulta.Split('_').Length < 2 || !parConsulta.Split('_')[0].Equals(Constantes.idManufacturer.ToString()) || !parConsulta.Split('_')[1].Equals(nombrenuevo.IdFamilyItem.ToString()))
            {
                using (Transaction transaction5 = new Transaction(document, "ReLoad Family"))
                {
                    try
                    {
                        transaction5.Start();
                        // Rebuilt from the fixed manufacturer id, the mapped item id and its MD5;
                        // for example, item 42 with MD5 "ab12" gives "idManufacturer_42_ab12".
                        parConsulta = Constantes.idManufacturer.ToString() + "_" + nombrenuevo.IdFamilyItem.ToString() + "_" + nombrenuevo.MD5;
                        ParametroCompartido parametroCompartidoCore = new ParametroCompartido();
                        parametroCompartidoCore.CrearEnTipo(symbol, NombreGrupoParametroCompartido.Version.ToString(),
                            NombreParametroCompartido.IxviRioVersionFile.ToString(), uiapp, uiapp.ActiveUIDocument);
                        ParametroCompartido.EstablecerValor(symbol, NombreParametroCompartido.IxviRioVersionFile.ToString(), parConsulta);
                        transaction5.Commit();
                        return;
                    }
                    catch (Exception e)
                    {
                        // Logged and rethrown; the using block then rolls back the uncommitted
                        // transaction and the exception reaches the caller.
                        Console.WriteLine(e);
                        throw;
                    }
                }
            }
        }

        //metodo que relaciona todas las familias del proyecto
        private static List<Autodesk.Revit.DB.Element> GetElements(Autodesk.Revit.DB.Document document)
        {
            // The union keeps the two sets in order: first the non-instance model elements whose
            // runtime type is not exactly FamilyInstance, then every FamilyInstance of any
            // category.
            return new FilteredElementCollector(document).WhereElementIsNotElementType().ToElements().ToList()
                .Where(e => e.GetTypeId() != null && e.GetTypeId() != ElementId.InvalidElementId
                            && e.Category != null && e.Category.CategoryType == CategoryType.Model
                            && e.GetType() != typeof(FamilyInstance)).Union(
                    new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).ToElements().ToList())
                .ToList();
        }

        /// <summary>
        /// Clears the version parameter of the named type of the named family in App.Document, and
        /// SetAplVersion later rewrites an empty value. Nothing is written when the family or type
        /// is absent or when the value is already empty.
        /// </summary>
        internal static void EliminarIxviRioVersionFile(UIApplication uiapp, string nombreFamilia, string nombreTipo)
        {
            Family fam = new FilteredElementCollector(App.Document).OfClass(typeof(Family))
                        .FirstOrDefault(f => f.Name.Equals(Path.GetFileNameWithoutExtension(nombreFamilia))) as Family;
            if (fam != null)
            {
                ISet<ElementId> elementIds = fam.GetFamilySymbolIds();
                Autodesk.Revit.DB.FamilySymbol familySymbol = null;
                foreach (ElementId elementId in elementIds)
                {
                    Autodesk.Revit.DB.FamilySymbol symbol = App.Document.GetElement(elementId) as Autodesk.Revit.DB.FamilySymbol;
                    // The first type with the exact name wins.
                    if (symbol.Name.Equals(nombreTipo))
                    {
                        familySymbol = symbol;
                        break;
                    }
                }
                if (familySymbol != null && familySymbol.IsValidObject)
                {
                    string consultaver = ParametroCompartido.ObtenerValorComoString(familySymbol, NombreParametroCompartido.IxviRioVersionFile.ToString());
                    if (!string.IsNullOrEmpty(consultaver))
                    {
                        // No transaction is opened here; the write goes through the overload that
                        // also receives the UI application and document.
                        ParametroCompartido.EstablecerValor(familySymbol, NombreParametroCompartido.IxviRioVersionFile.ToString(), "", uiapp, uiapp.ActiveUIDocument);
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether inserting the given family and type would trigger a mapped replacement
        /// and, if the user agrees, applies it; it returns true when the replacement went ahead.
        /// Afterwards actualizarVersionEspecialAlrorio is true when a change was detected and
        /// accepted, and eliminarIxviRioVersionFilePorAlrorio is true when the user declined.
        /// </summary>
        internal static bool ComprobarCambioNombre(ManageFamilyItem manageFamilyItemComunicacion, ManageFamilyTypes manageFamilyTypesComunicacion, Autodesk.Revit.DB.Document document, UIApplication uiapp)
        {
            bool ret = false;
            //en cas de Quarovia
            Variables.actualizarVersionEspecialAlrorio = false;
            // Both flags are cleared first, so values from an earlier call never leak into this
            // one.
            Variables.eliminarIxviRioVersionFilePorAlrorio = false;
            // Can throw, because ComprobarCambioEspecialAlrorio rethrows; both flags then stay
            // false.
            Variables.actualizarVersionEspecialAlrorio = ComprobarCambioEspecialAlrorio(manageFamilyItemComunicacion.DocumentName, manageFamilyTypesComunicacion.TiposName);
            if (Variables.actualizarVersionEspecialAlrorio)
            {
                // The prompt texts pass through Conversion.Idioma before they are shown; a "No"
                // answer takes the else branch below.
                if (Mensajes.PreguntarSiNo(Conversion.Idioma("Se han producido cambios en la familia que va a insertar") + "\n" 
                                           + Conversion.Idioma("respecto de la que existe actualmente en el proyecto") + "\n\n"
                                           + Conversion.Idioma("Desea continuar con el cambio...")))
                {
                    ret = true;
                    // For system families the whole system-type pass is rerun on document, and the
                    // result is true whatever it changed.
                    if (manageFamilyItemComunicacion.IsRVT)
                    {
                        //volvemos a cambiar las que tenemos en el proyecto por las que estan en la lista
                        List<ManageFamilyItem> ret2 = new List<ManageFamilyItem>();
                        // A fresh list, so every system type is examined in this pass.
                        List<string> familiasMiradas = new List<string>();
                        foreach (Autodesk.Revit.DB.Element element in new FilteredElementCollector(document).WhereElementIsNotElementType().ToElements()
                            .ToList().Where(e => e.GetTypeId() != null && e.GetTypeId() != ElementId.InvalidElementId
                                                 && e.Category != null && e.Category.CategoryType == CategoryType.Model
                                                 && e.GetType() != typeof(FamilyInstance)))
                        {
                            try
                            {
                                ManageFamilyItem item = ActualizarFamiliaSistema(uiapp, element, familiasMiradas);
                                if (item != null && !ret2.Where(fam => fam.IdDocument == item.IdDocument).Any())
                                {
                                    ret2.Add(item);
                                }
                            }
                            catch (Exception)
                            { }
                        }
                    }
                    else
                    {
                        //si no es una familia de sistema
                        string familyName = Path.GetFileNameWithoutExtension(manageFamilyItemComunicacion.DocumentName);
                        //localizamos la familya por el nombre
                        Family family = new FilteredElementCollector(App.Document).OfClass(typeof(Family))
                            .FirstOrDefault(f => f.Name.Equals(Path.GetFileNameWithoutExtension(familyName))) as Family;
                        //aqui buscamos elementos que pueden estar relacionados con familias sustituidas
                        FilteredElementCollector elementCollector = new FilteredElementCollector(document).WherePasses(new FamilySymbolFilter(family.Id));
                        Family familyChange = null;
                        // Reset, because in this branch the result depends on whether a
                        // replacement family came back; the family is looked up in App.Document
                        // while its types are collected from document.
                        ret = false;
                        foreach (Autodesk.Revit.DB.Element elem in elementCollector.ToList())
                        {
                            //equivale a ActualizarElemento pero no busca elementos, busca elementos donde exista el nombre
                            //de la familia que se va a insertar, y cambia la que hay en el directorio de trabajo
                            Family familyActualizada = ActualizarFamilySymbol(uiapp, document, family, elem);
                            // When several types were changed, the last non-null result wins.
                            if (familyActualizada != null)
                                familyChange = familyActualizada;
                        }
                        //cambiamos la nueva
                        if (familyChange != null && familyChange.IsValidObject && !Variables.eliminarIxviRioVersionFilePorAlrorio)
                        {
                            // True only when a valid family came back and the decline flag is
                            // still false.
                            ret = true;
                        }
                        else if (uiapp.ActiveUIDocument != null)
                        {
                            // The error is shown only when a UI document is active; ret stays
                            // false.
                            Mensajes.MostrarError(Conversion.Idioma("No se ha podido actualizar la familia correctamente"));
                        }
                    }
                }
                else
                {
                    // Declining clears the change flag and raises
                    // eliminarIxviRioVersionFilePorAlrorio; ret stays false.
                    Variables.actualizarVersionEspecialAlrorio = false;
                    Variables.eliminarIxviRioVersionFilePorAlrorio = true;
                }
            }
            return ret;
        }
    }
}
