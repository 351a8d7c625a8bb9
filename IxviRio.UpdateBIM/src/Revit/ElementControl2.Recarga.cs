/*
 * Rebuilds the window's list of managed rows from the open Revit document for the given family
 * items, then rebinds and refreshes the two grids. Rows whose FamilyTypeIdentifier matches an
 * incoming item are removed before anything is rebuilt. With the special flag, rows sharing an
 * incoming version are tagged "NONUBE" instead, and the rebuild loop is skipped. Each item is
 * resolved either as a loadable family, by visiting every type of its family, or as an element
 * type, by collecting instances of that type; hosted and nested parts go into a side list. Rows
 * are then deduplicated, sub-items merged through cManageItems.SetSubItems, and the grids rebound,
 * reselected and repainted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Data;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using RestSharp;
using IxviRio.UpdateBIM.Core;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Manage.Model;
using Binding = System.Windows.Data.Binding;
using MessageBox = System.Windows.Forms.MessageBox;
using Repositories = IxviRio.UpdateBIM.Core.Model.Repositories;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Interaction logic for ElementControl2.xaml
    /// </summary>
    public partial class ElementControl2 : Window
    {
        /// <summary>
        /// Works on the manageItems field and replaces it near the end. The fields obsoletos and
        /// versionActualizar are passed by ref to every setFamilyItem and setFamilyItemSub call, so
        /// each call sees what the previous one left in them. When
        /// especialRecargaQuitandoVersionFile is true, the caller's manageFamilyItems list is
        /// cleared in place, and the caller sees it empty afterwards.
        /// </summary>
        internal void Reload(List<ManageFamilyItem> manageFamilyItems, bool especialRecargaQuitandoVersionFile)
        {
           // Sub-item rows from hosted or nested parts are kept here rather than added to
           // manageItems. They are merged in a single SetSubItems call after every top-level row
           // has been built.
           List<ManageItemsSub> listaSub = new List<ManageItemsSub>();
            // Set on every call. Nothing in this method reads it back or resets it.
            recargar = true;
            // Rows to drop are only collected during the scan. They are removed from manageItems
            // after the loop ends.
            List<ManageItems> elementosQuitar = new List<ManageItems>();

            if (manageFamilyItems.Count > 0)
            {
                foreach (ManageFamilyItem item in manageFamilyItems)
                {
                    string familyName = item.ItemName;
                    string documentName = item.DocumentName;
                    if (!string.IsNullOrEmpty(familyName) && !string.IsNullOrEmpty(documentName))
                    {
                        foreach (ManageItems manageItem in manageItems)
                        {
                            // The identifier is compared as ItemName + "_" + DocumentName. For
                            // example, ItemName "Door" with DocumentName "Main" matches only a row
                            // whose identifier is exactly "Door_Main". The break takes just the
                            // first match, so a second row with the same identifier stays in the
                            // list.
                            if (manageItem.FamilyTypeIdentifier == familyName + "_" + documentName)
                            {
                                elementosQuitar.Add(manageItem);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Reached only when the item lacks a name or a document name. With the
                        // flag set, the scan below walks the whole incoming list rather than only
                        // the current item, and it is repeated for each such item.
                        if (especialRecargaQuitandoVersionFile)
                        {
                                    foreach (var itemMaster in manageFamilyItems)
                                    {
                                        // Items with an empty Version cannot tag anything.
                                        if (!string.IsNullOrEmpty(itemMaster.Version))
                                        {
                                            foreach (ManageItems manageItem in manageItems)
                                            {
                                                // Every row whose Version equals a listed version
                                                // becomes "NONUBE". The dedup step at the end keeps
                                                // each row with that tag, even when an earlier row
                                                // shares its Version and Type.
                                                if (itemMaster.Version == manageItem.Version)
                                                {
                                                    manageItem.Version = "NONUBE";
                                                }
                                            }
                                        }
                                    }
                        }
                    }
                }
            }

            // List.Remove drops the first row equal to each collected one. Removal happens once,
            // after all items have been scanned.
            foreach (var element in elementosQuitar)
            {
                manageItems.Remove(element);
            }

            // Clearing here leaves the rebuild loop below with nothing to do. A reload with this
            // flag therefore only removes and retags rows before rebinding the grids.
            if (especialRecargaQuitandoVersionFile)
            {
                manageFamilyItems
                    .Clear();
            }

            foreach (ManageFamilyItem item in manageFamilyItems)
            {
                // Items with a null or empty InsertedElements list produce no rows.
                if (item.InsertedElements != null && item.InsertedElements.Count > 0)
                {
                    // The runtime type must be exactly FamilySymbol. An insertable item whose
                    // first element is of any other type also fails the else-if below, because
                    // that branch requires IsInsertable to be false, so the item adds nothing.
                    if (item.IsInsertable && item.InsertedElements[0].GetType() == typeof(FamilySymbol))
                    {
                        FamilySymbol elementType = item.InsertedElements[0] as FamilySymbol;
                        Family family = elementType.Family;

                        // Every type of the inserted symbol's family is visited, not only the
                        // inserted one. This lets rows for sibling types be refreshed in the
                        // branch further down.
                        List<Element> types = new FilteredElementCollector(document)
                            .WherePasses(new FamilySymbolFilter(family.Id))
                            .ToList();



                        foreach (var elem in types)
                        {
                            // The current type in the family is held as fSymbol for this pass.
                            var fSymbol = elem as FamilySymbol;
                            // The instances are filtered on fSymbol, the type of this pass.
                            // Instances that belong to a group are excluded.
                            List<Element> instances = new FilteredElementCollector(document)
                                .WherePasses(new FamilyInstanceFilter(document, fSymbol.Id))
                                .ToList().Where(x => x.GroupId.Equals(ElementId.InvalidElementId)).ToList();

                            // A type with no ungrouped instances produces no row and is not
                            // refreshed.
                            if (instances.Count > 0)
                            {
                                // The key is family name + "_" + type name; for example, family
                                // "Chair" and type "Oak" give "Chair_Oak". This row is built for
                                // every type, but only the sibling branch reads it. The
                                // inserted-type branch builds its rows again, once per
                                // super-component key.
                                ManageItems item1 = Repositories.cManageItems.setFamilyItem(
                                    fSymbol.Family.Name,
                                    fSymbol.Name,
                                    fSymbol.Id, instances.Count, false, null,
                                    instances,
                                    fSymbol, fSymbol.Family.Name + "_" + fSymbol.Name,
                                    ref obsoletos,ref versionActualizar);
                                // A type counts as a sibling only when both its name and its id
                                // differ from the inserted type. If just one of them differs, the
                                // else branch runs. A sibling only updates the first existing row
                                // with the same Family and Type. No new row is added, so a sibling
                                // that has no existing row does not appear.
                                if (fSymbol.Name != elementType.Name && elementType.Id != fSymbol.Id)
                                {
                                    foreach (var itemManage in manageItems)
                                    {
                                        if (itemManage.Family == item1.Family && itemManage.Type == item1.Type)
                                        {
                                            itemManage.Version = item1.Version;
                                            itemManage.IdItem = item1.IdItem;
                                            itemManage.IdManufacturer = item1.IdManufacturer;
                                            itemManage.MD5 = item1.MD5;
                                            itemManage.Elements = item1.Elements;
                                            itemManage.Cantidad = item1.Cantidad;
                                            // The image is not taken from item1 but set to null.
                                            itemManage.ManufacturerImage = null;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // GetFamilySuperComponent splits the instances into groups
                                    // keyed by string. The key equal to family name + "_" + type
                                    // name is handled as the top-level group. Every other key goes
                                    // to the nested or hosted handling in the else branch below.
                                    Dictionary<string, List<Element>> keyValuePairs =
                                        Repositories.cManageItems
                                            .GetFamilySuperComponent(elementType, family, instances);
                                    foreach (var keyValuePair in keyValuePairs)
                                    {
                                        item1 = Repositories.cManageItems.setFamilyItem(family.Name,
                                            elementType.Name, elementType.Id,
                                            keyValuePair.Value.Count, false, null,
                                            keyValuePair.Value,
                                            elementType, keyValuePair.Key,
                                            ref obsoletos,ref versionActualizar);
                                        // Holds the row to select after rebinding. Each assignment
                                        // overwrites the previous one, so the last row built in
                                        // the pass wins.
                                        manageItemComunicacion = item1;
                                        if (keyValuePair.Key == family.Name + "_" + elementType.Name)
                                        {
                                            // For the top-level group, sub-components become
                                            // SubItems of this row directly instead of going
                                            // through listaSub.
                                            Dictionary<string, List<Element>> keyValuePairsSub =
                                                Repositories.cManageItems
                                                    .GetSubComponents(keyValuePair.Value, document);
                                            foreach (var valuePair in keyValuePairsSub)
                                            {
                                                // The first instance's symbol supplies the family
                                                // name, type name and id for the whole group.
                                                FamilyInstance instance = valuePair.Value[0] as FamilyInstance;
                                                ManageItemsSub itemSub = Repositories.cManageItems.setFamilyItemSub(
                                                    instance.Symbol.Family.Name,
                                                    instance.Symbol.Name,
                                                    instance.Symbol.Id, valuePair.Value.Count, false, null,
                                                    valuePair.Value,
                                                    instance.Symbol, valuePair.Key,
                                                    ref obsoletos,ref versionActualizar,true);
                                                // This is always true here, because the enclosing
                                                // branch has already tested the same condition.
                                                if (keyValuePair.Key == family.Name + "_" + elementType.Name)
                                                {
                                                    item1.SubItems.Add(itemSub);
                                                }
                                            }

                                            // Only the top-level group adds a row to manageItems.
                                            // The other keys contribute only sub-items to
                                            // listaSub.
                                            manageItems.Add(item1);
                                        }
                                        else
                                        {
                                            // For a non-top-level group, its first instance
                                            // decides the path: through its SuperComponent, or
                                            // else through its Host. If it has neither, nothing is
                                            // recorded for the group.
                                            FamilyInstance instance1 = keyValuePair.Value[0] as FamilyInstance;
                                            Autodesk.Revit.DB.ElementType elem1;
                                            ManageItemsSub itemSub1;
                                            if (instance1.SuperComponent != null)
                                            {
                                                FamilyInstance superInstance =
                                                    instance1.SuperComponent as FamilyInstance;
                                                FamilySymbol symbol = superInstance.Symbol as FamilySymbol;

                                                Family family1 = superInstance.Symbol.Family;

                                                // All instances of the parent's symbol are collected
                                                // again from the document and split into
                                                // sub-components. Each resulting sub-item is keyed
                                                // by the parent's family name + "_" + symbol name,
                                                // not by the nested part's own names.
                                                Dictionary<string, List<Element>> keyValuePairsSub =
                                                    Repositories.cManageItems
                                                        .GetSubComponents(new FilteredElementCollector(document)
                                                            .WherePasses(new FamilyInstanceFilter(document, symbol.Id))
                                                            .ToList(), document);
                                                foreach (var valuePair in keyValuePairsSub)
                                                {
                                                    instance1 = valuePair.Value[0] as FamilyInstance;
                                                    itemSub1 = Repositories.cManageItems.setFamilyItemSub(
                                                        instance1.Symbol.Family.Name,
                                                        instance1.Symbol.Name,
                                                        instance1.Symbol.Id, valuePair.Value.Count, false, null,
                                                        valuePair.Value,
                                                        instance1.Symbol, family1.Name + "_" + symbol.Name,
                                                        ref obsoletos,ref versionActualizar,true);
                                                    // Nested parts reach the grid only through listaSub
                                                    // and the later SetSubItems merge.
                                                    listaSub.Add(itemSub1);
                                                }
                                            }
                                            else if (instance1.Host != null)
                                            {
                                                // The host's type becomes the row's type. The
                                                // instances variable is reused to hold every
                                                // non-type element of that host type, replacing the
                                                // list collected for fSymbol.
                                                elem1 = instance1.Document.GetElement(instance1.Host.GetTypeId()) as
                                                    Autodesk.Revit.DB.ElementType;
                                                // Type ids are compared as integers against the host
                                                // type's id. This filters every non-type element in
                                                // the document.
                                                instances = new FilteredElementCollector(elem1.Document)
                                                    .WhereElementIsNotElementType()
                                                    .ToElements().Where(delegate(Element candidate)
                                                    {
                                                        return candidate.GetTypeId().IntegerValue
                                                            .Equals(elem1
                                                                .Id.IntegerValue);
                                                    })
                                                    .ToList();
                                                // A host type with no instances produces no row.
                                                if (instances.Count > 0)
                                                {
                                                    // Only a top-level category of model type qualifies.
                                                    // A subcategory or a non-model category yields
                                                    // nothing.
                                                    if (elem1.Category != null &&
                                                        elem1.Category.CategoryType == CategoryType.Model &&
                                                        elem1.Category.Parent == null)
                                                    {
                                                        // These are the candidate types passed to
                                                        // setFamilyItem. They are non-family element types
                                                        // in top-level model categories that can take
                                                        // subcategories, sorted by name, whose name and
                                                        // category name match the host type.
                                                        List<Autodesk.Revit.DB.ElementType> elementTypes =
                                                            new FilteredElementCollector(document)
                                                                .OfClass(typeof(ElementType))
                                                                .Cast<ElementType>()
                                                                .Where(e => e as FamilySymbol == null)
                                                                .OrderBy(f => f.Name)
                                                                .Where(e => e.Category != null &&
                                                                            e.Category.CategoryType ==
                                                                            CategoryType.Model
                                                                            && e.Category.Parent == null &&
                                                                            e.Category.CanAddSubcategory
                                                                            && e.Name == elem1.Name
                                                                            && e.Category.Name == elem1.Category.Name)
                                                                .ToList();
                                                        // This row is remembered for selection but never
                                                        // added to manageItems. Only the sub-item copies
                                                        // built below reach the list, through listaSub.
                                                        item1 = cManageItems.setFamilyItem(
                                                            elem1.Category.Name,
                                                            elem1.Name,
                                                            elem1.Id, instances.Count, true, elementTypes,
                                                            instances, null, elem1.Category.Name + "_" + elem1.Name,
                                                            ref obsoletos,ref versionActualizar);
                                                        manageItemComunicacion = item1;
                                                        // Any exception while collecting hosted parts is
                                                        // swallowed. Rows and sub-items already built in
                                                        // this pass are kept, and the reload carries on.
                                                        try
                                                        {
                                                            List<ElementId> idsObjetos = instances.Select(e => e.Id)
                                                                .ToList();
                                                            // Collects the family instances whose Host is one of
                                                            // the host-type instances found above.
                                                            List<FamilyInstance> lista = new FilteredElementCollector(elem1.Document)
                                                                .OfClass(typeof(FamilyInstance))
                                                                .Cast<FamilyInstance>()
                                                                .Where(hosted =>
                                                                    hosted.Host != null &&
                                                                    idsObjetos.Contains(hosted.Host.Id))
                                                                .ToList();
                                                            if (lista.Count > 0)
                                                            {
                                                                // Only the first hosted instance's category is
                                                                // checked, and that one check gates the whole list.
                                                                if (lista[0].Category != null &&
                                                                    lista[0].Category.CategoryType ==
                                                                    CategoryType.Model &&
                                                                    lista[0].Category.Parent == null)
                                                                {
                                                                    // Hosted instances are grouped by the integer value
                                                                    // of their type id. Each hosted type then gets its
                                                                    // own GetSystemFamilySuperComponent call and its own
                                                                    // label.
                                                                    foreach (var typeGroup in lista.GroupBy(h => h.GetTypeId().IntegerValue))
                                                                    {
                                                                    List<ElementId> idsObjetosInstance = typeGroup
                                                                        .Select(e => e.Id)
                                                                        .ToList();
                                                                    // The grouped instances are fetched again by id as
                                                                    // plain Elements. This scans all non-type elements
                                                                    // of the document.
                                                                    List<Element> elementsSub =
                                                                        new FilteredElementCollector(elem1.Document)
                                                                            .WhereElementIsNotElementType()
                                                                            .ToElements().Where((e) =>
                                                                            {
                                                                                return idsObjetosInstance.Contains(e.Id);
                                                                            })
                                                                            .ToList();
                                                                    // Hosted instances are handled one type at a
                                                                    // time, so each group is labeled with its own type.
                                                                    var elem2 =
                                                                        document.GetElement(
                                                                                typeGroup.First().GetTypeId()) as
                                                                            Autodesk.Revit.DB.ElementType;
                                                                    foreach (KeyValuePair<string, List<Element>>
                                                                        systemPair in
                                                                        cManageItems.GetSystemFamilySuperComponent(
                                                                            elem2, elementsSub))
                                                                    {
                                                                        // The group's single type is passed as the list of
                                                                        // candidate types.
                                                                        List<Autodesk.Revit.DB.ElementType> elementTypeSub =
                                                                            new List<Autodesk.Revit.DB.ElementType>
                                                                                { elem2 };
                                                                        // Each super-component group of the hosted type
                                                                        // becomes a row keyed by systemPair.Key. The row is
                                                                        // copied into a sub-item, and only the copy is
                                                                        // stored, in listaSub.
                                                                        item1 = cManageItems.setFamilyItem(
                                                                            elem2.Category
                                                                                .Name,
                                                                            elem2.Name,
                                                                            elem2.Id,
                                                                            systemPair.Value.Count, true,
                                                                            elementTypeSub,
                                                                            systemPair.Value, null,
                                                                            systemPair.Key,
                                                                            ref obsoletos,ref versionActualizar);
                                                                        ManageItemsSub sub =
                                                                            cManageItems.createCopyManageItem(
                                                                                item1);
                                                                        listaSub.Add(sub);
                                                                    }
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
                    }
                    else if (!item.IsInsertable && item.InsertedElements != null)
                    {
                        // Non-insertable path: the first inserted element is read as an
                        // ElementType. Its instances are found by comparing integer type ids, the
                        // same way as in the host branch above.
                        Autodesk.Revit.DB.ElementType elem0 = item.InsertedElements[0] as
                            Autodesk.Revit.DB.ElementType;
                        List<Element> instances = new FilteredElementCollector(elem0.Document)
                            .WhereElementIsNotElementType()
                            .ToElements().Where(delegate(Element instance)
                            {
                                return instance.GetTypeId().IntegerValue
                                    .Equals(elem0
                                        .Id.IntegerValue);
                            })
                            .ToList();
                        // An element type with no instances adds no row, and the hosted scan is
                        // skipped.
                        if (instances.Count > 0)
                        {
                            // The category test matches the host branch: only a top-level model
                            // category goes on.
                            if (elem0.Category != null && elem0.Category.CategoryType == CategoryType.Model
                                                       && elem0.Category.Parent == null)
                            {
                                // The candidate types are built with the same query as in the host
                                // branch, matched on this type's name and category name.
                                List<Autodesk.Revit.DB.ElementType> elementTypes = new FilteredElementCollector(document)
                                    .OfClass(typeof(ElementType))
                                    .Cast<ElementType>()
                                    .Where(e => e as FamilySymbol == null)
                                    .OrderBy(f => f.Name)
                                    .Where(e => e.Category != null &&
                                                e.Category.CategoryType ==
                                                CategoryType.Model
                                                && e.Category.Parent == null && e.Category.CanAddSubcategory
                                                && e.Name == elem0.Name
                                                && e.Category.Name == elem0.Category.Name)
                                    .ToList();
                                // Unlike the host branch, this row is added to manageItems
                                // directly. It also becomes the row to select after rebinding.
                                ManageItems item1 = Repositories.cManageItems.setFamilyItem(
                                    elem0.Category.Name,
                                    elem0.Name,
                                    elem0.Id, instances.Count, true, elementTypes,
                                    instances, null,
                                    elem0.Category.Name + "_" + elem0.Name, ref obsoletos,ref versionActualizar);
                                manageItems.Add(item1);
                                manageItemComunicacion = item1;
                                try
                                {
                                    List<ElementId> idsObjetos = instances.Select(e => e.Id).ToList();
                                    // Collects the family instances hosted by any instance of this
                                    // type.
                                    List<FamilyInstance> lista = new FilteredElementCollector(elem0.Document)
                                        .OfClass(typeof(FamilyInstance))
                                        .Cast<FamilyInstance>()
                                        .Where(instance =>
                                            instance.Host != null && idsObjetos.Contains(instance.Host.Id))
                                        .ToList();
                                    if (lista.Count > 0)
                                    {
                                        // The first hosted instance's category decides for the
                                        // whole list.
                                        if (lista[0].Category != null &&
                                            lista[0].Category.CategoryType == CategoryType.Model
                                            && lista[0].Category.Parent == null)
                                        {
                                            // Hosted instances are grouped by family id and
                                            // instance name, and each group is resolved
                                            // separately. Like the hosted branch above, this
                                            // keeps hosted parts of different types apart.
                                            Dictionary<string, List<FamilyInstance>> dictionaryFamImpot =
                                                new Dictionary<string, List<FamilyInstance>>();
                                            // Groups are built by removing and re-adding entries.
                                            // An existing list is taken out under its key,
                                            // extended and put back; a new key starts from the
                                            // fresh empty list made for this instance. Two
                                            // instances with the same family id and the same Name
                                            // end up in one entry holding both.
                                            foreach (var famInstance in lista)
                                            {
                                                List<FamilyInstance> ins = new List<FamilyInstance>();
                                                if (dictionaryFamImpot.ContainsKey(famInstance.Symbol.Family.Id +
                                                                                   "_" +
                                                                                   famInstance.Name.ToString()))
                                                {
                                                    dictionaryFamImpot.TryGetValue(
                                                        famInstance.Symbol.Family.Id + "_" +
                                                        famInstance.Name.ToString(), out ins);
                                                    dictionaryFamImpot.Remove(famInstance.Symbol.Family.Id + "_" +
                                                                              famInstance.Name.ToString());
                                                }

                                                ins.Add(famInstance);
                                                dictionaryFamImpot.Add(famInstance.Symbol.Family.Id + "_" +
                                                                       famInstance.Name.ToString(), ins);
                                            }


                                            foreach (var keyItem in dictionaryFamImpot)
                                            {
                                                // The group's ids are used to fetch the same
                                                // instances again from the document as Elements.
                                                List<ElementId> idsObjetosInstance = keyItem.Value.Select(e => e.Id)
                                                    .ToList();
                                                List<Element> elementsSub = new FilteredElementCollector(elem0.Document)
                                                    .WhereElementIsNotElementType()
                                                    .ToElements().Where((e) =>
                                                    {
                                                        return idsObjetosInstance.Contains(e.Id);
                                                    })
                                                    .ToList();
                                                // The first instance's type labels the whole group.
                                                var elem1 =
                                                    document.GetElement(keyItem.Value[0].GetTypeId()) as
                                                        Autodesk.Revit.DB.ElementType;
                                                // Each super-component group becomes a row keyed by
                                                // its own key, with the group's type as the only
                                                // candidate.
                                                foreach (KeyValuePair<string, List<Element>> keyValuePair in
                                                    cManageItems.GetSystemFamilySuperComponent(elem1, elementsSub))
                                                {
                                                    List<Autodesk.Revit.DB.ElementType> elementTypeSub =
                                                        new List<Autodesk.Revit.DB.ElementType> { elem1 };
                                                    item1 = cManageItems.setFamilyItem(elem1.Category
                                                            .Name,
                                                        elem1.Name,
                                                        elem1.Id,
                                                        keyValuePair.Value.Count, true, elementTypeSub,
                                                        keyValuePair.Value, null,
                                                        keyValuePair.Key,
                                                        ref obsoletos, ref versionActualizar);
                                                    // Only the sub-item copy is kept; item1 itself is
                                                    // not added to manageItems here.
                                                    ManageItemsSub sub = cManageItems.createCopyManageItem(item1);
                                                    listaSub.Add(sub);
                                                }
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

            {
                // Dedup keeps the first row for each Version and Type pair. A later duplicate
                // survives only if IsGroup is set or its Version is "NONUBE". For example, the
                // rows (v3, A), (v3, A), (v4, A) keep the first and third.
                if (manageItems.Count > 0)
                {
                    List<ManageItems> list = new List<ManageItems>();
                    foreach (var obj in manageItems)
                    {
                        if (!list.Exists(x => x.Version == obj.Version && x.Type == obj.Type))
                        {
                            list.Add(obj);
                        }
                        else if (obj.IsGroup)
                        {
                            list.Add(obj);
                        }
                        else if (obj.Version == "NONUBE")
                        {
                            list.Add(obj);
                        }
                    }

                    // The field now refers to the filtered list.
                    manageItems = list;
                }

                // Sub-items are merged once, after all rows exist. The returned list replaces the
                // field.
                manageItems = Repositories.cManageItems.SetSubItems(listaSub, manageItems);
                // OrderBy is stable, and the later call becomes the primary key, so rows sort by
                // Family and then by Type within a family. For example, (F2,A), (F1,B), (F1,A)
                // show as (F1,A), (F1,B), (F2,A). The query is deferred and reads the current list
                // object when the grid enumerates it.
                grdArchivos.DataSource = manageItems
                    .OrderBy(elem => elem.Type)
                    .OrderBy(elem => elem.Family);
                // The second grid is reset, then shows only the first row of the list, or stays
                // empty when there are no rows.
                grdArchivos2.DataSource = new List<ManageItems>();
                if (manageItems.Count > 0)
                {
                    grdArchivos2.DataSource = new List<ManageItems>{manageItems.FirstOrDefault()};

                }

                expandAllWithNoChild(grdArchivos);
                cargarComboFabricantes();
                // The row remembered during the rebuild is selected only when its Family is
                // non-empty.
                if (manageItemComunicacion != null && manageItemComunicacion.Family != null &&
                    !string.IsNullOrEmpty(manageItemComunicacion.Family))
                {
                    doubleClick = false;
                    grdArchivos.SelectedDataItem = manageItemComunicacion;
                    // After the selection is applied, the field is replaced with a new ManageItems
                    // instance.
                    manageItemComunicacion = new ManageItems();
                    if (grdArchivos.SelectedItems != null && grdArchivos.SelectedItems.Records.Count > 0)
                    {
                        DataRecord dataRecord = grdArchivos.SelectedItems.Records[0] as DataRecord;
                        // The selected record is scrolled into view if it is not already visible.
                        // If it is still not among the records in view afterwards, the selection
                        // is cleared.
                        if (!grdArchivos.GetRecordsInView(true).Contains(dataRecord))
                        {
                            grdArchivos.BringRecordIntoView(dataRecord);
                        }

                        if (!grdArchivos.GetRecordsInView(true).Contains(dataRecord))
                        {
                            grdArchivos.SelectedItems.Records.Clear();
                        }
                    }
                }

                // WakeUp runs after the grids are bound. Every top-level record of grdArchivos is
                // then passed to PintarCeldas.
                WakeUp();
                foreach (DataRecord record in grdArchivos.Records)
                {
                    PintarCeldas(record);
                }
            }
            
        }
    }
}
