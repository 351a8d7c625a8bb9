/*
 * Rebuilds the rows of the element window from the list of changed items passed in. It first drops
 * rows that have already been saved and, on the special reload, relabels matching versions. It
 * then re-reads the Revit document for each incoming element and builds rows for family types,
 * nested families and hosted system types through the Repositories.cManageItems helpers. Fields
 * carry state across these steps: manageItems holds the rows, obsoletos and versionActualizar are
 * passed by ref to every builder call, and manageItemComunicacion remembers the row to select.
 * Finally it deduplicates the rows, attaches the queued subcomponents, rebinds both grids,
 * restores the selection and repaints the rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using IxviRio.UpdateBIM.UI;
using Autodesk.Revit.DB;
using Infragistics.Windows.DataPresenter;
using IxviRio.UpdateBIM.Manage.Services.Repositories.Custom;
using IxviRio.UpdateBIM.UI.Revit.Services.Services;
using Autodesk.Revit.UI;
using NonVisualGraphicsTabControl;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Core.Model;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Lógica de interacción para ElementControl2.xaml
    /// </summary>
    public partial class ElementControl2 : Window
    {

        #region Métodos

        /// <summary>
        /// Método que recarga la ventana para mostar los últimos cambios.
        /// </summary>
        internal void Reload(List<ManageFamilyItem> manageFamilyItems, bool especialRecargaQuitandoVersionFile)
        {
            // Collects child rows for elements that are nested in another family or hosted by a
            // system element. These rows are never added to manageItems directly; SetSubItems
            // attaches them to their parents near the end, once the main list is final.
            List<ManageItemsSub> subComponents = new List<ManageItemsSub>();
            // The flag is set before any work and stays true when the method returns, because
            // nothing in this method resets it.
            recargar = true;

            // Rows to drop are gathered here and removed only after the scan. Removing from
            // manageItems inside the nested foreach over it would throw an
            // InvalidOperationException.
            List<ManageItems> remove = new List<ManageItems>();
            // With an empty list nothing is removed or rebuilt, but the method still deduplicates,
            // rebinds the grids, reselects and repaints.
            if (manageFamilyItems.Count > 0)
            {
                foreach(ManageFamilyItem itemBIMServerUpdate in manageFamilyItems)
                {
                    var FamilyName = itemBIMServerUpdate.ItemName;
                    var TypeName = itemBIMServerUpdate.DocumentName;
                    // The identifier compared is ItemName + "_" + DocumentName. For example,
                    // "Puerta" and "0915x2134" give "Puerta_0915x2134", which must equal
                    // FamilyTypeIdentifier exactly. Because of the break, only the first matching
                    // row is queued.
                    if(!String.IsNullOrEmpty(FamilyName) && !String.IsNullOrEmpty(TypeName))
                    {
                        //Se han encontrado familias anidadas que se modifican con el cambio de familia en el BIM Server. Ese cambio original ya ha sido guardado.
                        //Asi que sacamos el que ya ha sido guardado.
                        foreach (ManageItems item in manageItems)
                        {
                            if (item.FamilyTypeIdentifier == (FamilyName + "_" + TypeName))
                            {
                                remove.Add(item);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // This branch is reached for an incoming item that lacks either name. With
                        // the flag set, every incoming item that carries a Version is checked, not
                        // only the current one, and each row with the same version string is
                        // relabelled "NONUBE". Repeating this for several nameless items gives the
                        // same result, and the label also lets those rows survive the
                        // deduplication below.
                        if (especialRecargaQuitandoVersionFile)
                        { 
                            // en algunos casos no se borraban estos items. 
                            foreach (ManageFamilyItem itemBIMServerUpdate2 in manageFamilyItems)
                            {
                                if(!String.IsNullOrEmpty(itemBIMServerUpdate2.Version))
                                { 
                                    foreach (ManageItems item in manageItems)
                                    {
                                        if(itemBIMServerUpdate2.Version == item.Version)
                                        {
                                                item.Version = "NONUBE";
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            #region Obtengamos todos los item como envez de sólo los item insertable

            foreach (ManageItems item in remove)
            {
                manageItems.Remove(item);
            }
            // Clearing also empties the caller's list, since the same List instance was passed in.
            // The rebuild loop below then runs zero times, so this kind of reload only removes
            // rows and relabels versions.
            if(especialRecargaQuitandoVersionFile)
            {
                // sino se lían demasiado los items
                manageFamilyItems.Clear();
            }
            // Each incoming item with a non-empty InsertedElements is re-read from the document;
            // only its first inserted element is used.
            foreach (ManageFamilyItem FI in manageFamilyItems)
            {
                if (FI.InsertedElements != null && FI.InsertedElements.Count > 0)
                {
                    // The exact type comparison sends only a FamilySymbol itself down this path.
                    // An insertable item whose first element is anything else matches neither this
                    // branch nor the non-insertable one below, so it is skipped.
                    if (FI.IsInsertable && FI.InsertedElements[0].GetType() == typeof(FamilySymbol))
                    {
                        FamilySymbol element = FI.InsertedElements[0] as FamilySymbol;
                        Family family = element.Family;
                        // All types of the same family are collected. The loop below runs once for
                        // each of them and queries the instances of that type.
                        List<Element> familySymbols = new FilteredElementCollector(document).WherePasses(new FamilySymbolFilter(family.Id)).ToList();
                        foreach (Element subElement in familySymbols)
                        {
                            FamilySymbol subFamilySymbol = subElement as FamilySymbol;
                            // Instances placed inside a model group, whose GroupId is not
                            // InvalidElementId, are left out, so both the count and the element
                            // list cover only ungrouped instances. A type with no ungrouped
                            // instances produces no row.
                            List<Element> instances = new FilteredElementCollector(document).WherePasses(new FamilyInstanceFilter(document, subFamilySymbol.Id)).ToList().Where(x => x.GroupId.Equals(ElementId.InvalidElementId)).ToList();
                            if (instances.Count > 0)
                            {
                                // The row key is Family.Name + "_" + Name, the same format used
                                // for the removal match above. Every setFamilyItem call in this
                                // method receives the same obsoletos and versionActualizar by ref,
                                // so any of them can update these shared values.
                                ManageItems fi = Repositories.cManageItems.setFamilyItem(subFamilySymbol.Family.Name, subFamilySymbol.Name, subFamilySymbol.Id, instances.Count, false, null, instances, subFamilySymbol, subFamilySymbol.Family.Name + "_" + subFamilySymbol.Name, ref obsoletos, ref versionActualizar);
                                
                                // A sibling type of the inserted one only refreshes an existing
                                // row with the same Family and Type. It copies the version, ids,
                                // MD5, elements and count, and clears the manufacturer image. If
                                // no such row exists, the built item is discarded, so siblings
                                // never add rows.
                                if (subFamilySymbol.Name != element.Name && element.Id != subFamilySymbol.Id)
                                {
                                    foreach (ManageItems fiManageItem in manageItems)
                                    {
                                        if (fiManageItem.Family == fi.Family && fiManageItem.Type == fi.Type)
                                        {
                                            fiManageItem.Version = fi.Version;
                                            fiManageItem.IdItem = fi.IdItem;
                                            fiManageItem.IdManufacturer = fi.IdManufacturer;
                                            fiManageItem.MD5 = fi.MD5;
                                            fiManageItem.Elements = fi.Elements;
                                            fiManageItem.Cantidad = fi.Cantidad;
                                            fiManageItem.ManufacturerImage = null;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // For the inserted type itself, its ungrouped instances are
                                    // grouped by GetFamilySuperComponent. Each key is then
                                    // compared with Family_Type to tell top-level instances from
                                    // nested ones.
                                    Dictionary<string, List<Element>> parents = Repositories.cManageItems.GetFamilySuperComponent(element, family, instances);
                                    foreach (KeyValuePair<string, List<Element>> parent in parents)
                                    {
                                        fi = Repositories.cManageItems.setFamilyItem(family.Name, element.Name, element.Id, parent.Value.Count, false, null, parent.Value, element, parent.Key, ref obsoletos, ref versionActualizar);
                                        // manageItemComunicacion ends up holding the last row
                                        // assigned to it anywhere in this method, and after
                                        // binding that row is selected in grdArchivos.
                                        manageItemComunicacion = fi;
                                        // A key equal to Family_Type means the group is its own
                                        // row: its nested subcomponents become its SubItems and
                                        // the row is appended. For example, family "Mesa" and type
                                        // "120x80" expect the key "Mesa_120x80". The same
                                        // condition is tested again inside the loop, so every
                                        // subcomponent is added.
                                        if (parent.Key == family.Name + "_" + element.Name)
                                        {
                                            Dictionary<string, List<Element>> subComponents2 = Repositories.cManageItems.GetSubComponents(parent.Value, document);
                                            foreach (KeyValuePair<string, List<Element>> subComponent in subComponents2)
                                            {
                                                FamilyInstance instance = subComponent.Value[0] as FamilyInstance;
                                                ManageItemsSub subFi = Repositories.cManageItems.setFamilyItemSub(instance.Symbol.Family.Name, instance.Symbol.Name, instance.Symbol.Id, subComponent.Value.Count, false, null, subComponent.Value, instance.Symbol, subComponent.Key, ref obsoletos, ref versionActualizar, true);
                                                if (parent.Key == family.Name + "_" + element.Name)
                                                {
                                                    fi.SubItems.Add(subFi);
                                                }
                                            }
                                            manageItems.Add(fi);
                                        }
                                        // Si el elemento no cumple los requisitos del parent sino que tiene SuperComponent
                                        else
                                        {
                                            // Any other key is examined through its first instance
                                            // only, so this relies on each group being non-empty.
                                            FamilyInstance instance = parent.Value[0] as FamilyInstance;
                                            if(instance.SuperComponent != null)
                                            {
                                                // In the nested case, subcomponents are gathered
                                                // from all instances of the parent's type, not only
                                                // this parent. They are keyed with the parent's
                                                // Family_Type so that SetSubItems can attach them to
                                                // that parent's row.
                                                FamilyInstance instanceParent = instance.SuperComponent as FamilyInstance;
                                                FamilySymbol elementParent = instanceParent.Symbol; // no es el Element en sí sino el Symbol = el símbolo, el padre de la instance
                                                Family familyParent = instanceParent.Symbol.Family;
                                                List<Element> instancesParent = new FilteredElementCollector(document).WherePasses(new FamilyInstanceFilter(document, elementParent.Id)).ToList();

                                                Dictionary<string, List<Element>> subComponents2 = Repositories.cManageItems.GetSubComponents(instancesParent, document);
                                                foreach (KeyValuePair<string, List<Element>> subComponent in subComponents2)
                                                {
                                                    instance = subComponent.Value[0] as FamilyInstance;
                                                    ManageItemsSub subFi = Repositories.cManageItems.setFamilyItemSub(instance.Symbol.Family.Name, instance.Symbol.Name, instance.Symbol.Id, subComponent.Value.Count, false, null, subComponent.Value, instance.Symbol, familyParent.Name + "_" + elementParent.Name, ref obsoletos, ref versionActualizar, true);
                                                    subComponents.Add(subFi);
                                                }
                                            }
                                            else if (instance.Host != null) // Si no cumple ninguno de los primeros requisitos sino que tiene host (Wall, Floor, RoofBase, Ceiling, Family)
                                            {
                                                // In the hosted case, the row describes the host's
                                                // type, for example a wall type. It is counted over
                                                // every non-type element whose integer type id
                                                // equals the host type id.
                                                ElementType host = instance.Document.GetElement(instance.Host.GetTypeId()) as ElementType;
                                                instances = new FilteredElementCollector(host.Document).WhereElementIsNotElementType().ToElements().Where(instances => instances.GetTypeId().IntegerValue.Equals(host.Id.IntegerValue)).ToList();
                                                // Only top-level model categories qualify.
                                                // Subcategories and non-model categories build
                                                // nothing here.
                                                if (instances.Count > 0 && host.Category != null && host.Category.CategoryType == CategoryType.Model && host.Category.Parent == null)
                                                {
                                                    // These are the non-family element types with the
                                                    // same name and category as the host, ordered by
                                                    // name, passed with the true flag used for system
                                                    // types. This host row is not appended to
                                                    // manageItems; it is only remembered as the row to
                                                    // select.
                                                    var types = new FilteredElementCollector(document)
                                                   .OfClass(typeof(ElementType)).Cast<ElementType>().Where(e => !(e is FamilySymbol)).OrderBy(f => f.Name)
                                                   .Where(e => (e != null)
                                                               && e.Category != null && e.Category.CategoryType == CategoryType.Model && e.Category.Parent == null && e.Category.CanAddSubcategory
                                                               && (e.Name == host.Name)
                                                               && (e.Category.Name == host.Category.Name));
                                                    fi = Repositories.cManageItems.setFamilyItem(host.Category.Name, host.Name, host.Id, instances.Count, true, types.ToList(), instances, null, host.Category.Name + "_" + host.Name, ref obsoletos, ref versionActualizar);

                                                    manageItemComunicacion = fi;
                                                    // Any exception while collecting hosted instances is
                                                    // caught and discarded. Subcomponents queued before
                                                    // the failure stay in the list, and the reload
                                                    // continues with the next group.
                                                    try
                                                    {
                                                        List<ElementId> idsObjetos = instances.Select(e => e.Id).ToList();
                                                        // Finds every family instance whose host is one of
                                                        // the host type's elements. The category test that
                                                        // follows looks only at the first hosted instance
                                                        // and decides for the whole set.
                                                        List<FamilyInstance> instancesHosted = new FilteredElementCollector(host.Document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(instances => instances.Host != null && idsObjetos.Contains(instances.Host.Id)).ToList();
                                                        if (instancesHosted.Count > 0 && instancesHosted[0].Category != null && instancesHosted[0].Category.CategoryType == CategoryType.Model && instancesHosted[0].Category.Parent == null)
                                                        {
                                                            // Grouping by integer type id gives each hosted type
                                                            // its own GetSystemFamilySuperComponent call. Every
                                                            // key it returns becomes one ManageItemsSub copy
                                                            // queued for SetSubItems.
                                                            foreach (var typeGroup in instancesHosted.GroupBy(h => h.GetTypeId().IntegerValue))
                                                            {
                                                            List<ElementId> idsObjetosInstance = typeGroup.Select(e => e.Id).ToList();
                                                            List<Element> hosted = new FilteredElementCollector(host.Document).WhereElementIsNotElementType().ToElements().Where(e => idsObjetosInstance.Contains(e.Id)).ToList();
                                                            ElementType hostedType = document.GetElement(typeGroup.First().GetTypeId()) as ElementType;
                                                            // Hosted instances are handled one type at a time;
                                                            // the result is stored as subcomponents to be
                                                            // attached to their host row later.
                                                            Dictionary<string, List<Element>> hostedParents = Repositories.cManageItems.GetSystemFamilySuperComponent(hostedType, hosted);
                                                            foreach (KeyValuePair<string, List<Element>> hostedParent in hostedParents)
                                                            {
                                                                List<ElementType> HostFamilies = new List<ElementType>();
                                                                HostFamilies.Add(hostedType);
                                                                fi = Repositories.cManageItems.setFamilyItem(hostedType.Category.Name, hostedType.Name, hostedType.Id, hostedParent.Value.Count, true, HostFamilies, hostedParent.Value, null, hostedParent.Key, ref obsoletos, ref versionActualizar);
                                                                ManageItemsSub subFi = Repositories.cManageItems.createCopyManageItem(fi);
                                                                subComponents.Add(subFi);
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
                                }
                            }
                        }
                    }
                    else if (!FI.IsInsertable && FI.InsertedElements != null)
                    {
                        // In the non-insertable path, the first inserted element is treated as a
                        // system ElementType. Its instances are matched by integer type id across
                        // that element's whole document.
                        ElementType element = FI.InsertedElements[0] as ElementType;
                        List<Element> instances = new FilteredElementCollector(element.Document).WhereElementIsNotElementType().ToElements().Where(instance => instance.GetTypeId().IntegerValue.Equals(element.Id.IntegerValue)).ToList();
                        if (instances.Count > 0 && element.Category != null && element.Category.CategoryType == CategoryType.Model && element.Category.Parent == null)
                        {

                            //https://forums.autodesk.com/t5/revit-api-forum/get-types-of-parent-category/td-p/5749143

                            var types = new FilteredElementCollector(document)
                           .OfClass(typeof(ElementType)).Cast<ElementType>().Where(e => !(e is FamilySymbol)).OrderBy(f => f.Name)
                           .Where(e => (e != null)
                                       && e.Category != null && e.Category.CategoryType == CategoryType.Model && e.Category.Parent == null && e.Category.CanAddSubcategory
                                       && (e.Name == element.Name)
                                       && (e.Category.Name == element.Category.Name));
                            // Unlike the hosted row above, this row is appended to manageItems
                            // directly and also becomes the row to select.
                            ManageItems fi = Repositories.cManageItems.setFamilyItem(element.Category.Name, element.Name, element.Id, instances.Count, true, types.ToList(), instances, null, element.Category.Name +"_"+ element.Name, ref obsoletos, ref versionActualizar);
                            manageItems.Add(fi);
                            manageItemComunicacion = fi;
                            try
                            {
                                List<ElementId> idsObjetos = instances.Select(e => e.Id).ToList();
                                List<FamilyInstance> instancesHosted = new FilteredElementCollector(element.Document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(instance => instance.Host != null && idsObjetos.Contains(instance.Host.Id)).ToList();
                                if (instancesHosted.Count > 0 && instancesHosted[0].Category != null && instancesHosted[0].Category.CategoryType == CategoryType.Model && instancesHosted[0].Category.Parent == null)
                                {
                                    // Hosted instances are grouped under the key Family.Id + "_" +
                                    // instance Name; for example, family id 4521 and name "V1"
                                    // give "4521_V1". An existing key's list is taken out, removed
                                    // and re-added with the new instance appended, so each key
                                    // keeps one list holding all its instances. A new key starts a
                                    // fresh list.
                                    Dictionary<string, List<FamilyInstance>> instancesHostedParent = new Dictionary<string, List<FamilyInstance>>();
                                    foreach (FamilyInstance instance in instancesHosted)
                                    {
                                        List<FamilyInstance> elements = new List<FamilyInstance>();
                                        if (instancesHostedParent.ContainsKey(instance.Symbol.Family.Id.ToString() + "_" + instance.Name.ToString()))
                                        {
                                            instancesHostedParent.TryGetValue(instance.Symbol.Family.Id.ToString() + "_" + instance.Name.ToString(), out elements);
                                            instancesHostedParent.Remove(instance.Symbol.Family.Id.ToString() + "_" + instance.Name.ToString());
                                        }
                                        elements.Add(instance);
                                        instancesHostedParent.Add(instance.Symbol.Family.Id.ToString() + "_" + instance.Name.ToString(), elements);
                                    }
                                    foreach (KeyValuePair<string, List<FamilyInstance>> instanceHostedParent in instancesHostedParent)
                                    {
                                        List<ElementId> idsObjetosInstance = instanceHostedParent.Value.Select(e => e.Id).ToList();
                                        List<Element> hosted = new FilteredElementCollector(element.Document).WhereElementIsNotElementType().ToElements().Where(e => idsObjetosInstance.Contains(e.Id)).ToList();
                                        // Each group's type comes from its first instance. Every
                                        // key returned for it becomes a ManageItemsSub copy queued
                                        // for SetSubItems.
                                        ElementType parent = document.GetElement(instanceHostedParent.Value[0].GetTypeId()) as ElementType;
                                        Dictionary<string, List<Element>> hostedParents = Repositories.cManageItems.GetSystemFamilySuperComponent(parent, hosted);
                                        foreach (KeyValuePair<string, List<Element>> hostedParent in hostedParents)
                                        {
                                            List <ElementType> HostFamilies = new List<ElementType>();
                                            HostFamilies.Add(parent);
                                            fi = Repositories.cManageItems.setFamilyItem(parent.Category.Name, parent.Name, parent.Id, hostedParent.Value.Count, true, HostFamilies, hostedParent.Value, null, hostedParent.Key, ref obsoletos, ref versionActualizar);
                                            ManageItemsSub subFi = Repositories.cManageItems.createCopyManageItem(fi);
                                            subComponents.Add(subFi);
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                    #endregion
                }
            }
            #region Nos quedaremos con las últimas versiones los FamilySymbol
            // Keeps the first row for each Version and Type pair, in list order. For three rows
            // with Version "7" and Type "A", where the third is a group, the first and third are
            // kept and the second is dropped unless its version is "NONUBE". Two null versions
            // compare equal, so versionless rows of the same type also collapse.
            if (manageItems.Count>0)
            {
                List<ManageItems> NewManageItems = new List<ManageItems>();
                foreach (ManageItems item in manageItems)
                {
                    if (!NewManageItems.Exists(x => x.Version == (item.Version) && x.Type == (item.Type)))
                    {
                        NewManageItems.Add(item);
                    }
                    else
                    {
                        if (item.IsGroup)
                        {
                            NewManageItems.Add(item);
                        }
                        else
                        {
                            if (item.Version == "NONUBE") 
                            {
                                NewManageItems.Add(item);
                            }
                        }       
                    }
                }
                manageItems = NewManageItems;
            }
            // Queued subcomponents are handed over only after deduplication, together with the
            // final row list, and the returned list replaces manageItems.
            manageItems = Repositories.cManageItems.SetSubItems(subComponents, manageItems);
            // The second OrderBy re-sorts the whole sequence, and LINQ ordering is stable, so rows
            // end up sorted by Family with Type order kept inside each family. For example, (B,1),
            // (A,2), (A,1) become (A,1), (A,2), (B,1).
            grdArchivos.DataSource = manageItems.OrderBy(elem => elem.Type)
                                                  .OrderBy(elem => elem.Family);
            // The second grid is first reset to an empty list, which clears it when no rows
            // remain. Otherwise it shows only the first row of manageItems in list order, not in
            // the sorted grid order.
            grdArchivos2.DataSource = new List<ManageItems>();
            if(manageItems.Count > 0)
            {
                grdArchivos2.DataSource = new List<ManageItems>() { manageItems.FirstOrDefault() };
            }

            #endregion
            expandAllWithNoChild(grdArchivos);

            // Cargar fabricantes
            cargarComboFabricantes();

            // Selection runs only when a row with a non-empty Family was remembered during this
            // reload. The field is then replaced with a new ManageItems, so the same row object is
            // not selected again later.
            if (manageItemComunicacion != null && manageItemComunicacion.Family != null && !String.IsNullOrEmpty(manageItemComunicacion.Family))
            {
                doubleClick = false;
                grdArchivos.SelectedDataItem = manageItemComunicacion;
                manageItemComunicacion = new ManageItems();
                if (grdArchivos.SelectedItems != null)
                { 
                    if (grdArchivos.SelectedItems.Records.Count > 0)
                    {
                        DataRecord record = grdArchivos.SelectedItems.Records[0] as DataRecord;
                        // If the selected record is off screen it is scrolled into view. If it is
                        // still not among the records in view after that, the selection is
                        // cleared.
                        if (!grdArchivos.GetRecordsInView(true).Contains(record))
                        {
                            grdArchivos.BringRecordIntoView(record);
                        }
                        if (!grdArchivos.GetRecordsInView(true).Contains(record))
                        {
                            grdArchivos.SelectedItems.Records.Clear();
                        }
                    }
                }
            }
            WakeUp();

            // Pintar en rojo las filas editables
            foreach (DataRecord rowRecord in grdArchivos.Records)
            {
                // Painting runs over the top-level records of the newly bound grid, after
                // selection and WakeUp, so it reflects the rebuilt and deduplicated list.
                PintarCeldas(rowRecord);
            }


        }
       
        #endregion
    }
}
