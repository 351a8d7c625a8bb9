using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Infragistics.Windows.DataPresenter;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Windows.Forms.Design;

namespace IxviRio.UpdateBIM.Revit.Quarovia
{
    class CambioFamiliasActualizar
    {
        /// <summary>
        /// Metodo principal que recibe todos los objetos del documento y los recorre para ir modificando los que tengan los parámetros de Quarovia. 
        /// </summary> 
        internal static List<ManageFamilyItem> CambiarFamiliasDona(UIApplication uiapp)
        {
            List<ManageFamilyItem> listaGenerico = new List<ManageFamilyItem>();
            List<string> familiasMiradasTodas = new List<string>();
            Document document = uiapp.ActiveUIDocument.Document;
            List<Element> elementsDonaFilterName = GetElements(document);

            List<string> familiasVistas = new List<string>();
            //Recorremos todos los elementos
            foreach (Element element in elementsDonaFilterName)
            {
                try
                {
                    FamilyInstance elemento = element as FamilyInstance;
                    if (elemento != null)
                    {
                        Family family = elemento.Symbol.Family;
                        string idTipoGenerico = family.Name + '_' + elemento.Symbol.Name;
                        // Each family-type pair is processed once, keyed as "Family_Type". The
                        // check against the seen list prevents repeated work for every instance of
                        // the same type.
                        if (!string.IsNullOrEmpty(idTipoGenerico) && !familiasVistas.Contains(idTipoGenerico))
                        {
                            familiasVistas.Add(idTipoGenerico);

                            //Buscamos los elementos de esa familia en el proyecto
                            ActualizarElemento(uiapp, familiasMiradasTodas, document, element);

                        }
                    }
                }
                catch (System.Exception e)
                {
                    // An element that throws is skipped so the remaining elements are still
                    // processed.
                    continue;
                }


            }

            familiasMiradasTodas = new List<string>();
            // Second pass over non-family-instance model elements (system types). The
            // seen-families list is reset so the system-type pass starts empty and does not
            // collide with family names gathered in the first pass.
            elementsDonaFilterName = new FilteredElementCollector(document).WhereElementIsNotElementType().ToElements().Where(e => e.GetTypeId() != null && e.GetTypeId().IntegerValue != -1 && e.Category != null && e.Category.CategoryType == CategoryType.Model && e.GetType() != typeof(FamilyInstance)).ToList();
            foreach (Element element in elementsDonaFilterName)
            {
                try
                {
                    //Actualizamos el elemento
                    var item = ActualizarFamiliaSistema(uiapp, element, familiasMiradasTodas);
                    // Results are deduplicated by IdDocument, so each database document appears
                    // only once in the returned list.
                    if (item != null && !listaGenerico.Where(fam => fam.IdDocument == item.IdDocument).Any())
                    {
                        listaGenerico.Add(item);
                    }
                }
                catch (System.Exception e)
                {
                    continue;
                }
            }

            return listaGenerico;
        }

        
        internal static bool ComprobarCambioEspecialMdona(string nombreFamilia, string nombreTipo)
        {
            bool cambio = false;

            try
            {
                // A ".rvt" name means a system type, which is matched by element name. Any other
                // extension is treated as a loadable family and matched through FamilySymbol.
                if (Path.GetExtension(nombreFamilia).ToLower() == ".rvt")
                {
                    List<Element> elementos = new List<Element>();



                    //Obtenemos todos los elementos de tipo element
                    elementos = new FilteredElementCollector(App.Document).WhereElementIsNotElementType().ToElements().Where(e => e.GetTypeId() != null && e.GetTypeId().IntegerValue != -1 && e.Category != null && e.Category.CategoryType == CategoryType.Model && e.GetType() != typeof(FamilyInstance)).ToList();
                    foreach (var element in elementos)
                    {
                        // Only the first model element whose name equals the type name is
                        // examined. The loop breaks after it whether or not a change was found.
                        if (element != null && element.IsValidObject && !string.IsNullOrEmpty(element.Name) && element.Name.Equals(nombreTipo))
                        {
                            string idDonaTexto = ParametrosQuarovia.ObtenerValorComoStringPorGuid(element, Variables.Guid_Quarovia_DonaNombresTipo);
                            // The value is first read by the shared-parameter GUID. If that is
                            // empty, it falls back to a parameter with the same name but a
                            // different GUID.
                            if (string.IsNullOrEmpty(idDonaTexto))
                            {
                                idDonaTexto = ParametrosQuarovia.ObtenerValorComoStringDistintoGuid(element, Variables.Guid_Quarovia_DonaNombresTipo, "MDN_IDE_DonaNombresTipoID");
                            }

                            if (!string.IsNullOrEmpty(idDonaTexto))
                            {
                                SyvadorNombreAntiguos nombrenuevo = new SyvadorNombreAntiguos();
                                // The third argument selects the record kind: "rvt" for system
                                // types and "rfa" for loadable families.
                                if (cSyvadorNombresAntiguos.SelectNombreNuevoFromAntiguo(out nombrenuevo, idDonaTexto, "rvt"))
                                {
                                    if (!Path.GetFileNameWithoutExtension(nombrenuevo.FamiliaNueva).Equals(Path.GetFileNameWithoutExtension(nombreFamilia)) || !nombrenuevo.TipoNuevo.Equals(nombreTipo))
                                    {
                                        cambio = true;
                                    }
                                }
                            }

                            break;
                        }
                    }
                }
                else
                {
                    var collector = new FilteredElementCollector(App.Document);
                    var typeCollector = collector.OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>();

                    //Comprobamos si el elemento se encuentra en nuestra lista 
                    var typeSelecionado = typeCollector.FirstOrDefault(fs => fs.FamilyName.Equals(Path.GetFileNameWithoutExtension(nombreFamilia)) && fs.Name.Equals(nombreTipo));

                    if (typeSelecionado != null)
                    {

                        //Obtener el parámetro de quarovia
                        //El identificador del tipo en BD que tiene los parámetros
                        string idDonaText = ParametrosQuarovia.ObtenerValorComoStringPorGuid(typeSelecionado, Variables.Guid_Quarovia_DonaNombresTipo);

                        if (string.IsNullOrEmpty(idDonaText))
                        {
                            idDonaText = ParametrosQuarovia.ObtenerValorComoStringDistintoGuid(typeSelecionado, Variables.Guid_Quarovia_DonaNombresTipo, "MDN_IDE_DonaNombresTipoID");
                        }

                        //Busca en la base de datos si el parámetro existe
                        if (!string.IsNullOrEmpty(idDonaText))
                        {
                            //El Manufacturer tiene configurada la compañia de quarovia
                            SyvadorNombreAntiguos nombrenuevo = new SyvadorNombreAntiguos();
                            if (cSyvadorNombresAntiguos.SelectNombreNuevoFromAntiguo(out nombrenuevo, idDonaText, "rfa"))
                            {
                                //Miramos si es quiere decir que el id de la base de datos es distinto del que tenemos en el proyecto por eso tenemos tenemos que actualizarlo
                                if (!Path.GetFileNameWithoutExtension(nombrenuevo.FamiliaNueva).Equals(Path.GetFileNameWithoutExtension(nombreFamilia)) || !nombrenuevo.TipoNuevo.Equals(nombreTipo))
                                {
                                    // A rename counts as a change only if the target family with
                                    // the same type name is not already loaded in the project.
                                    typeSelecionado = typeCollector.FirstOrDefault(fs => fs.FamilyName.Equals(Path.GetFileNameWithoutExtension(nombrenuevo.FamiliaNueva)) && fs.Name.Equals(nombreTipo));
                                    if (typeSelecionado == null)
                                    {
                                        cambio = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                throw;
            }
            return cambio;
        }


        /// <summary>
        /// Método que recibe los objetos seleccionados o filtrados cuando ejecutamos el comando actualizar modelo. Realiza el mismo proceso que el método anterior CambiarFamiliasDona()
        /// </summary> 
        internal static List<ManageFamilyItem> CambiarFamiliasDonaFiltradas(UIApplication uiapp)
        {
            List<ManageFamilyItem> lista = new List<ManageFamilyItem>();
            List<string> familiasMiradasTodas = new List<string>();
            Document document = uiapp.ActiveUIDocument.Document;
            foreach (ManageItems item in App.m_ElementControl.grdArchivos.RecordManager.FilteredInDataItems)
            {
                // Elements are matched to the grid rows by name equal to the row's Type, and only
                // the rows left visible by the grid filter are processed.
                List<Element> elementsDonaFilterName = GetElements(document).Where(a => a.Name == item.Type).ToList();
                foreach (Element element in elementsDonaFilterName)
                {
                    ActualizarElemento(uiapp, familiasMiradasTodas, document, element);

                }

                elementsDonaFilterName = new FilteredElementCollector(document).WhereElementIsNotElementType().ToElements().Where(e => e.GetTypeId() != null && e.GetTypeId().IntegerValue != -1 && e.Category != null && e.Category.CategoryType == CategoryType.Model && e.GetType() != typeof(FamilyInstance)).Where(a => a.Name == item.Type).ToList();
                foreach (Element element in elementsDonaFilterName)
                {
                    ManageFamilyItem itemFamilia = ActualizarFamiliaSistema(uiapp, element, familiasMiradasTodas);
                    if (itemFamilia != null && !lista.Where(fam => fam.IdDocument == itemFamilia.IdDocument).Any())
                    {
                        lista.Add(itemFamilia);
                    }
                }
            }

            return lista;
        }

        /// <summary>
        /// Método que realiza el propio cambio de cada objeto
        /// </summary>
        private static ManageFamilyItem ActualizarFamiliaSistema(UIApplication uiapp, Element element, List<string> familiasMiradas)
        {
            ManageFamilyItem itemFamilia = null;
            Element elementType = uiapp.ActiveUIDocument.Document.GetElement(element.GetTypeId());
            var elemenSel = elementType as ElementType;
            // A type name already seen is skipped, so each system type is renamed and stamped at
            // most once per run.
            if (!string.IsNullOrEmpty(familiasMiradas.Where(x => x == elemenSel.Name).FirstOrDefault()))
            {
                return itemFamilia;
            }

            familiasMiradas.Add(elemenSel.Name);
            //Comprobamos si el elementype tiene alguno de los parametros de quarovia
            if (element.IsValidObject && element.GetType() != typeof(FamilyInstance) && element.GetTypeId() != null && element.GetTypeId().IntegerValue != -1 && elemenSel.Category != null && elemenSel.Category.CategoryType == CategoryType.Model && elemenSel.Category.Parent == null && elemenSel.Category.CanAddSubcategory)
            {
                //Comprobamos el nombre de la familia que estamos modificando
                string nombreSinLod = ParametrosQuarovia.ObtenerNombreSinLodFamiliaSistema(elemenSel.Name);
                string donaNAmeText = ParametrosQuarovia.ObtenerValorComoStringPorGuid(elemenSel, Variables.Guid_Quarovia_DonaNombresNombre);
                if (string.IsNullOrEmpty(donaNAmeText))
                {
                    donaNAmeText = ParametrosQuarovia.ObtenerValorComoStringDistintoGuid(elemenSel, Variables.Guid_Quarovia_DonaNombresNombre, "MDN_IDE_DonaNombresNombre");
                }

                // The name parameter must equal the type name without its LOD suffix. Any other
                // value means the type is not handled.
                if (nombreSinLod == donaNAmeText)
                {
                    //El nombre de tipo del parámetro quarovia
                    string idDonaText = ParametrosQuarovia.ObtenerValorComoStringPorGuid(elemenSel, Variables.Guid_Quarovia_DonaNombresTipo);

                    if (string.IsNullOrEmpty(idDonaText))
                    {
                        idDonaText = ParametrosQuarovia.ObtenerValorComoStringDistintoGuid(elemenSel, Variables.Guid_Quarovia_DonaNombresTipo, "MDN_IDE_DonaNombresTipoID");
                    }

                    //Buscamos si existe en BD si alguna compañia le ha puesto quarovia en cuestión
                    if (!string.IsNullOrEmpty(idDonaText))
                    {
                        //El Manufacturer tiene configurada la compañia de quarovia
                        SyvadorNombreAntiguos nombrenuevo = new SyvadorNombreAntiguos();
                        if (cSyvadorNombresAntiguos.SelectNombreNuevoFromAntiguo(out nombrenuevo, idDonaText, "rvt"))
                        {
                            //Miramos si es quiere decir que el id de la base de datos es distinto del que tenemos en el proyecto por eso tenemos tenemos que actualizarlo
                            string aPLCADVERSION = ParametroCompartido.ObtenerValorComoString(elemenSel, NombreParametroCompartido.IxviRioVersionFile.ToString());
                            bool flagFamiliaAplCAD = false;
                            if (!string.IsNullOrEmpty(aPLCADVERSION))
                            {
                                // The version string is expected to split into exactly three
                                // segments: id, family item id and MD5. Any other shape counts as
                                // out of date and forces the update.
                                string[] splitVersion = aPLCADVERSION.Split('_');
                                if (splitVersion.Length == 3)
                                {
                                    // The system type is refreshed only when the stored MD5 or
                                    // family item id differs from the database record.
                                    if (!splitVersion[2].Equals(nombrenuevo.MD5) || !splitVersion[1].Equals(nombrenuevo.IdFamilyItem.ToString()))
                                    {
                                        flagFamiliaAplCAD = true;
                                    }
                                }
                                else
                                {
                                    flagFamiliaAplCAD = true;
                                }
                            }
                            else
                            {
                                flagFamiliaAplCAD = true;
                            }

                            if (flagFamiliaAplCAD)
                            {
                                //Actualizamos el nombre del tipo de objeto en el proyecto
                                if (elemenSel.Name != nombrenuevo.TipoNuevo)
                                {
                                    // A rename failure is rethrown, which aborts the processing of
                                    // this element in the caller's loop.
                                    using (Transaction transaction = new Transaction(uiapp.ActiveUIDocument.Document, "ReName Family"))
                                    {
                                        try
                                        {
                                            transaction.Start();
                                            elemenSel.Name = nombrenuevo.TipoNuevo;
                                            transaction.Commit();
                                        }
                                        catch (Exception e)
                                        {
                                            Console.WriteLine(e);
                                            throw;
                                        }
                                    }
                                }

                                // The version is stamped on the type even when no rename was
                                // needed, so later runs can compare MD5 and id.
                                SetAplVersion(uiapp, elementType, nombrenuevo, uiapp.ActiveUIDocument.Document);

                                ManageFamilyItem familiaBD;
                                if (cManageFamilyItem.SelectById(out familiaBD, nombrenuevo.IdFamilyItem))
                                {
                                    // An item with an empty manufacturer id is not returned to the
                                    // caller.
                                    if (!familiaBD.IdManufacturer.Equals(Guid.Empty))
                                    {
                                        itemFamilia = familiaBD;
                                        cManageFamilyItem.SelectTipos(out List<ManageFamilyTypes> lista, itemFamilia.IdItem, itemFamilia.IdManufacturer);
                                        if (lista != null && lista.Count > 0)
                                        {
                                            foreach (var type in lista)
                                            {
                                                // Only the database types whose name matches the
                                                // type after the rename are attached to the item.
                                                if (type.TiposName.Equals(elemenSel.Name))
                                                {
                                                    itemFamilia.Types.Add(type);
                                                }
                                            }
                                        }
                                    }
                                }

                            }

                        }

                    }
                }
            }

            return itemFamilia;
        }

        /// <summary>
        /// Método que recibe los elementos del documento y los recorre para ir modificando los que tengan los parámetros de Quarovia. 
        /// </summary> 
        private static void ActualizarElemento(UIApplication uiapp, List<string> familiasMiradasTodas, Document document, Element element)
        {
            // This handles only exact FamilyInstance objects. Each family's symbols are processed
            // once per run, tracked by family name.
            if (element.IsValidObject && element.GetType() == typeof(FamilyInstance))
            {
                FamilyInstance elemento = element as FamilyInstance;
                Family family = elemento.Symbol.Family;
                if (family.IsValidObject && !familiasMiradasTodas.Contains(family.Name))
                {
                    // All symbols of the family are visited, but ActualizarFamilySymbol acts only
                    // on symbols that have placed instances.
                    var elementsFamilyInstance = new FilteredElementCollector(document).WherePasses(new FamilySymbolFilter(family.Id)).ToList();

                    foreach (Element elem in elementsFamilyInstance)
                    {
                        ActualizarFamilySymbol(uiapp, document, family, elem);
                    }

                    familiasMiradasTodas.Add(family.Name);
                }
            }
        }

        /// <summary>
        /// Método que realiza el cambio en la propia familia
        /// </summary>
        private static Family ActualizarFamilySymbol(UIApplication uiapp, Document document, Family family, Element famSym)
        {
            FamilySymbol elemento = famSym as FamilySymbol;
            var elementsFamilyInstance = new FilteredElementCollector(document).WherePasses(new FamilyInstanceFilter(document, elemento.Id)).ToList();

            Family cambio = null;
            if (elementsFamilyInstance.Count > 0)
            {
                //Comprobamos el nombre de la familia que estamos modificando
                //Quitamos los lods y lo dejamos como un solo identificador que el lod no valga para nada
                string nombreFamilia = family.Name;
                string nombreTipo = elemento.Name;
                string nombreSinLod = ParametrosQuarovia.ObtenerNombreSinLod(nombreFamilia);
                string donaNAmeText = ParametrosQuarovia.ObtenerValorComoStringPorGuid(elemento, Variables.Guid_Quarovia_DonaNombresNombre);
                if (string.IsNullOrEmpty(donaNAmeText))
                {
                    donaNAmeText = ParametrosQuarovia.ObtenerValorComoStringDistintoGuid(elemento, Variables.Guid_Quarovia_DonaNombresNombre, "MDN_IDE_DonaNombresNombre");
                }

                // The type's name parameter must equal the LOD-stripped family name, a hyphen and
                // the type name. For example, family "Shelf" with type "A" must hold "Shelf-A".
                // Elements that do not match are left untouched.
                if (nombreSinLod + "-" + nombreTipo == donaNAmeText)
                {
                    //El nombre de tipo del parámetro quarovia
                    string idDonaText = ParametrosQuarovia.ObtenerValorComoStringPorGuid(elemento, Variables.Guid_Quarovia_DonaNombresTipo);
                    if (string.IsNullOrEmpty(idDonaText))
                    {
                        idDonaText = ParametrosQuarovia.ObtenerValorComoStringDistintoGuid(elemento, Variables.Guid_Quarovia_DonaNombresTipo, "MDN_IDE_DonaNombresTipoID");
                    }

                    //Buscamos si existe en BD si alguna compañia le ha puesto quarovia en cuestión
                    if (!string.IsNullOrEmpty(idDonaText))
                    {
                        //El Manufacturer tiene configurada la compañia de quarovia
                        SyvadorNombreAntiguos nombrenuevo = new SyvadorNombreAntiguos();
                        if (cSyvadorNombresAntiguos.SelectNombreNuevoFromAntiguo(out nombrenuevo, idDonaText, "rfa"))
                        {
                            ManageFamilyItem itemFamily;
                            // A new family is loaded only when the database file name differs from
                            // the current family name. If the names match, or the item is not
                            // found, the current family is returned as the result, so callers
                            // still see a non-null value.
                            if (cManageFamilyItem.SelectById(out itemFamily, nombrenuevo.IdFamilyItem) && !Path.GetFileNameWithoutExtension(itemFamily.DocumentName).Equals(nombreFamilia))
                            {
                                //Si el nombre que tenemos de la familia es distinto entonces procedemos a cambiar la familia
                                string version = $"{itemFamily.IdManufacturer.ToString()}_{itemFamily.IdItem.ToString()}_{itemFamily.MD5}";
                                // The download folder is the family folder plus "\Quarovia\" plus
                                // the document name. The file is fetched from the database before
                                // it is loaded.
                                itemFamily.DocumentRuta = Conexiones.FamilyFolder + "\\Quarovia\\" + itemFamily.DocumentName;
                                if (FamilyInteractions.GetRfaFromBD(Path.GetFileNameWithoutExtension(itemFamily.DocumentName), Path.GetDirectoryName(itemFamily.DocumentRuta), itemFamily.IdData, version, ".rfa"))
                                {
                                    cambio = LoadFamily(document, itemFamily);

                                    //Si la familia No se ha cargado quiere decir que tiene el mismo nombre que una familia de dibujo
                                    if (cambio == null)
                                    {
                                        cambio = BuscarFamiliaDibujo(document, itemFamily);
                                    }

                                    ChangeNewFamilySymbol(uiapp, cambio, document, nombrenuevo, elementsFamilyInstance, version);

                                    // If instances still use the old type, the change did not happen.
                                    if (cambio != null && elemento.IsValidObject && elementsFamilyInstance.OfType<FamilyInstance>().Any(i => i.IsValidObject && i.Symbol.Id.Equals(elemento.Id)))
                                    {
                                        return null;
                                    }
                                }
                            }
                            else
                            {
                                cambio = elemento.Family;
                            }

                            // Swapping the instances can leave the old symbol invalid, so the
                            // version is stamped only while it still exists.
                            if (elemento.IsValidObject)
                            {
                                SetAplVersion(uiapp, elemento, nombrenuevo, document);
                                
                            }

                        }

                    }
                }
            }

            return cambio;
        }

        /// <summary>
        /// Método que busca si el nombre de la familia a cargar coincide con una familia de dibujo
        /// </summary>
        /// <param name="document">Documento activo</param>
        /// <param name="item">Objeto que contiene la información de la familia proviene de la base de datos</param>
        /// <returns></returns>
        private static Family BuscarFamiliaDibujo(Document document, ManageFamilyItem item)
        {
            string nombreFamilia = Path.GetFileNameWithoutExtension(item.DocumentName);
            FilteredElementCollector collector = new FilteredElementCollector(document);
            Family family = collector.OfClass(typeof(Family)).FirstOrDefault(e => e.Name.Equals(nombreFamilia)) as Family;
            return family;
        }

        /// <summary>
        /// Método que realiza el cambio de la familia existente de tipo symbol por la nueva del mismo tipo
        /// </summary>
        /// <param name="uiapp">Objeto que contiene la aplicación de Revit</param>
        /// <param name="familyDona">Objeto de tipo Family que contiene la nueva familia a presentar</param>
        /// <param name="document">Documento activo</param>
        /// <param name="nombrenuevo">Objeto que contiene los datos de la nueva familia id, nombre...</param>
        /// <param name="familyInstances">Objeto que contiene las familias del documento a cambiar</param>
        /// <param name="version">Version de la familia</param>
        private static void ChangeNewFamilySymbol(UIApplication uiapp, Family familyDona, Document document, SyvadorNombreAntiguos nombrenuevo, List<Element> familyInstances, string version)
        {
            if (familyDona != null && familyDona.IsValidObject)
            {

                var familySymbolIds = new FilteredElementCollector(document).WherePasses(new FamilySymbolFilter(familyDona.Id)).ToList();

                // The target type is looked up by the new type name inside the loaded family.
                var newTipoElement = familySymbolIds.Find(ab => ab.Name == nombrenuevo.TipoNuevo);

                foreach (Element elem in familyInstances)
                {
                    using (Transaction transaction = new Transaction(document, "Change Element"))
                    {
                        transaction.Start();
                        try
                        {
                            FamilyInstance instan = elem as FamilyInstance;
                            if (instan != null && instan.IsValidObject)
                            {
                                instan.Symbol = newTipoElement as FamilySymbol;
                                if (instan.Symbol.IsValidObject)
                                {
                                    //Crear el parametro en la forma antigua
                                    ParametroCompartido parametroCompartido = new ParametroCompartido();
                                    parametroCompartido.CrearEnTipo(instan.Symbol, NombreGrupoParametroCompartido.Version.ToString(), NombreParametroCompartido.IxviRioVersionFile.ToString(), uiapp, uiapp.ActiveUIDocument);
                                    //Establecer el valor en el parametro
                                    ParametroCompartido.EstablecerValor(instan.Symbol, NombreParametroCompartido.IxviRioVersionFile.ToString(), version);
                                    transaction.Commit();
                                }
                                
                            }

                        }
                        catch (System.Exception e)
                        {
                            continue;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Método que se encarga de cargar la nueva familia al proyecto
        /// </summary>
        /// <param name="document">Documento activo</param>
        /// <param name="item">Objeto que contiene la información de la nueva familia</param>
        private static Family LoadFamily(Document document, ManageFamilyItem item)
        {
            Family cambio = null;
            using (Transaction trans = new Transaction(document, "Load Family"))
            {
                try
                {
                    // Revit messages are suppressed only while the load runs. The finally block
                    // always restores the flag, even when the load throws.
                    App.OcultarMensajesRevit = true;
                    trans.Start();

                    FailureHandler fh = new FailureHandler();
                    FailureHandlingOptions fho = trans.GetFailureHandlingOptions();
                    fho.SetFailuresPreprocessor(fh);
                    // The failure preprocessor handles warnings raised during the load, and
                    // failures are cleared after a rollback so no dialog remains.
                    fho.SetClearAfterRollback(true);
                    trans.SetFailureHandlingOptions(fho);


                    // Any exception from the load is swallowed, so a failed load simply returns
                    // null to the caller.
                    document.LoadFamily(item.DocumentRuta, new LoadFamilyOptions(), out cambio);

                    trans.Commit();
                }
                catch (System.Exception e)
                {

                }
                finally
                {
                    App.OcultarMensajesRevit = false;
                }
            }
            return cambio;
        }

        /// <summary>
        /// Método que se encarga de actualizar el control IxviRioVersionFile a las familias Quarovia
        /// </summary>
        /// <param name="uiapp">Objeto que contiene la aplicación de Revit</param>
        /// <param name="symbol">Objeto elemento a cambiar el valor</param>
        /// <param name="nombrenuevo">Objeto que contiene los datos del item nuevo de Quarovia id, nombre...</param>
        /// <param name="document">Objeto que contiene el documento activo</param>
        private static void SetAplVersion(UIApplication uiapp, Element symbol, SyvadorNombreAntiguos nombrenuevo, Document document)
        {
            string value = ParametroCompartido.ObtenerValorComoString(symbol, NombreParametroCompartido.IxviRioVersionFile.ToString());

            // The stored version has the form "<guid>_<IdFamilyItem>_<MD5>". The parameter is
            // rewritten when it is empty, when the first segment is not the fixed GUID, or when
            // the second segment differs from the database item id. The MD5 segment is not
            // compared here. A value with no '_' is rewritten as well.
            if (string.IsNullOrEmpty(value) || value.Split('_').Length < 2 || !value.Split('_')[0].Equals("ed6e9beb-f0e6-45a9-b394-812094b23dd2") || !value.Split('_')[1].Equals(nombrenuevo.IdFamilyItem.ToString()))
            {
                //Seteamos en el parametro de version el id de la familia que nos va a servir para comprobar si el archivo es dona y si hace falta cambiarlo
                using (Transaction transaction = new Transaction(document, "ReLoad Family"))
                {
                    try
                    {
                        transaction.Start();
                        // Example: with IdFamilyItem 42 and MD5 "abc", the value becomes
                        // "ed6e9beb-f0e6-45a9-b394-812094b23dd2_42_abc".
                        value = $"ed6e9beb-f0e6-45a9-b394-812094b23dd2_{nombrenuevo.IdFamilyItem.ToString()}_{nombrenuevo.MD5}";

                        //Crear el parametro en la forma antigua
                        ParametroCompartido parametroCompartido = new ParametroCompartido();
                        parametroCompartido.CrearEnTipo(symbol, NombreGrupoParametroCompartido.Version.ToString(), NombreParametroCompartido.IxviRioVersionFile.ToString(), uiapp, uiapp.ActiveUIDocument);
                        //Establecer el valor en el parametro
                        ParametroCompartido.EstablecerValor(symbol, NombreParametroCompartido.IxviRioVersionFile.ToString(), value);
                        transaction.Commit();
                    }
                    catch (System.Exception e)
                    {
                        Console.WriteLine(e);
                        throw;
                    }
                }
            }
        }


        /// <summary>
        /// Metodo que se encarga de buscar los elementos del documento. Tanto del tipo Element and FamilyInstance. Se podría dejar solo los Element que incluyen también los FamilyInstance
        /// </summary>
        /// <param name="document">Objeto que contiene el documento activo</param>
        /// <returns>Lista de objetos encotrados</returns>
        private static List<Element> GetElements(Document document)
        {
            //Obtenemos todos los elementos del proyecto
            var elements1 = new FilteredElementCollector(document).WhereElementIsNotElementType().ToElements().Where(e => e.GetTypeId() != null && e.GetTypeId().IntegerValue != -1 && e.Category != null && e.Category.CategoryType == CategoryType.Model && e.GetType() != typeof(FamilyInstance)).ToList();
            var elements2 = new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).ToElements().ToList();
            // Union removes elements that appear in both lists.
            var elements = elements1.Union(elements2).ToList();

            return elements;
        }

        
        internal static void EliminarIxviRioVersionFile(UIApplication uiapp, string nombreFamilia, string nombreTipo)
        {
            Family family = new FilteredElementCollector(App.Document).OfClass(typeof(Family)).FirstOrDefault(f =>
               f.Name.Equals(Path.GetFileNameWithoutExtension(nombreFamilia))) as Family;

            if (family != null)
            {
                ISet<ElementId> elementIds = family.GetFamilySymbolIds();

                FamilySymbol famSym = null;
                foreach (ElementId id in elementIds)
                {
                    FamilySymbol aux = App.Document.GetElement(id) as FamilySymbol;
                    // GetElement can return something that is not a FamilySymbol, in which case
                    // the cast yields null and this call throws.
                    if (aux.Name.Equals(nombreTipo))
                    {
                        famSym = aux;
                        break;
                    }
                }

                if (famSym != null)
                {
                    if (famSym.IsValidObject)
                    {
                        string data = ParametroCompartido.ObtenerValorComoString(famSym, NombreParametroCompartido.IxviRioVersionFile.ToString());
                        if (!string.IsNullOrEmpty(data))
                        {
                            //Establecer el valor en el parametro
                            ParametroCompartido.EstablecerValor(famSym, NombreParametroCompartido.IxviRioVersionFile.ToString(), string.Empty, uiapp, uiapp.ActiveUIDocument);

                        }
                    }
                }
            }
        }

        internal static bool ComprobarCambioNombre(ManageFamilyItem manageFamilyItemComunicacion, ManageFamilyTypes manageFamilyTypesComunicacion, Document document, UIApplication uiapp)
        {
            bool cambio = false;
            // Both flags are reset before the check so earlier runs cannot leak state into this
            // one. They are set again below depending on the user's answer.
            Variables.actualizarVersionEspecialMdona = false;
            Variables.eliminarIxviRioVersionFilePorMdona = false;

            Variables.actualizarVersionEspecialMdona = ComprobarCambioEspecialMdona(manageFamilyItemComunicacion.DocumentName, manageFamilyTypesComunicacion.TiposName);
            if (Variables.actualizarVersionEspecialMdona)
            {
                if (Mensajes.PreguntarSiNo($"{IxviRio.UpdateBIM.Core.Conversion.Idioma("Se han producido cambios en la familia que va a insertar")}\n{IxviRio.UpdateBIM.Core.Conversion.Idioma("respecto de la que existe actualmente en el proyecto")}\n\n{IxviRio.UpdateBIM.Core.Conversion.Idioma("Desea continuar con el cambio...")}"))
                {
                    cambio = true;
                    if (manageFamilyItemComunicacion.IsRVT)
                    {
                        List<ManageFamilyItem> lista = new List<ManageFamilyItem>();
                        List<string> familiasMiradasTodas = new List<string>();
                        List<Element> elementsDonaFilterName = GetElements(App.Document);
                        elementsDonaFilterName = new FilteredElementCollector(document).WhereElementIsNotElementType().ToElements().Where(e => e.GetTypeId() != null && e.GetTypeId().IntegerValue != -1 && e.Category != null && e.Category.CategoryType == CategoryType.Model && e.GetType() != typeof(FamilyInstance)).ToList();
                        foreach (Element element in elementsDonaFilterName)
                        {
                            try
                            {
                                ManageFamilyItem itemFamilia = ActualizarFamiliaSistema(uiapp, element, familiasMiradasTodas);
                                if (itemFamilia != null && !lista.Where(fam => fam.IdDocument == itemFamilia.IdDocument).Any())
                                {
                                    lista.Add(itemFamilia);
                                }
                            }
                            catch (System.Exception e)
                            {
                                continue;
                            }
                        }
                    }
                    else
                    {
                        List<string> familiasMiradasTodas = new List<string>();
                        List<ManageFamilyItem> lista = new List<ManageFamilyItem>();
                        //Vamos a buscar la familia del elemento
                        string familyName = Path.GetFileNameWithoutExtension(manageFamilyItemComunicacion.DocumentName);
                        // This throws if no loaded family matches the name, because family is
                        // dereferenced without a null check.
                        Family family = new FilteredElementCollector(App.Document).OfClass(typeof(Family)).FirstOrDefault(f =>
                            f.Name.Equals(Path.GetFileNameWithoutExtension(familyName))) as Family;
                        var elementsFamilyInstance = new FilteredElementCollector(document).WherePasses(new FamilySymbolFilter(family.Id)).ToList();
                        Family cambiado = null;
                        // Only the result from the last symbol with placed instances decides the
                        // outcome reported below.
                        foreach (Element elem in elementsFamilyInstance)
                        {
                            bool tieneInstancias = new FilteredElementCollector(document).WherePasses(new FamilyInstanceFilter(document, elem.Id)).Any();
                            Family resultado = ActualizarFamilySymbol(uiapp, document, family, elem);
                            if (tieneInstancias)
                            {
                                cambiado = resultado;
                            }
                        }

                        if (cambiado != null && cambiado.IsValidObject && !Variables.eliminarIxviRioVersionFilePorMdona)
                        {
                            cambio = true;
                        }
                        else
                        {
                            if (uiapp.ActiveUIDocument != null)
                            {
                                Mensajes.MostrarError($"{IxviRio.UpdateBIM.Core.Conversion.Idioma("No se ha podido actualizar la familia correctamente")}");
                            }
                        }
                    }
                }
                else
                {
                    // When the user declines, the flag marks that the version parameter should be
                    // cleared instead of updated.
                    Variables.actualizarVersionEspecialMdona = false;
                    Variables.eliminarIxviRioVersionFilePorMdona = true;
                }
            }

            return cambio;
        }
    }



}
