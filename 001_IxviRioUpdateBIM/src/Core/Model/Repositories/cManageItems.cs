/*
 * Builds the rows that describe Revit family types for a listing view. It reads each type's
 * preview image and stored version parameter, then checks that version against catalog records.
 * setFamilyItem and setFamilyItemSub create a ManageItems or ManageItemsSub, split a three-part
 * version string into manufacturer id, item id and MD5, and pass the item to comprobacionVersion.
 * That method appends version strings to the static obsoletos or versionActualizar lists. Those
 * lists are the caller's own lists, stored by the setters, so a setter must run before
 * comprobacionVersion is used. The Get...Component methods group elements into dictionaries keyed
 * by a "name_type" string, and SetSubItems attaches sub-item rows to parent rows and sets their
 * visibility.
 */
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    /// <summary>
    /// The two static lists hold whichever lists the most recent setFamilyItem or setFamilyItemSub
    /// call passed in, so version results go to the caller of the latest call.
    /// </summary>
    public class cManageItems
    {
        //Lista de versiones obsoletas
        public static List<string> obsoletos = new List<string>();

        //Lista de versiones desactualizadas para hacer el update de las familias
        public static List<string> versionActualizar = new List<string>();

        /// <summary>
        /// Funcion para obtener los elementos de forma individual
        /// </summary>
        /// <param name="family">Nombre de la familia</param>
        /// <param name="type">Nombre de tipo de la familia</param>
        /// <param name="level">Levl de la familia</param>
        /// <param name="count">Cantidad de elementos de este type y family</param>
        /// <param name="isRVT">Si es familia de sistema o no</param>
        /// <param name="elements">Elementos pertenecientes a la famila que son IsSystemFamily</param>
        /// <param name="familyInstances">Elementos pertenecientes a la familia que no son IsSystemFamily</param>
        /// <param name="symbol">FamilySymbol de la familia que no es IsSystemFamily</param>
        /// <returns></returns>
        public static ManageItems setFamilyItem(string family, string type, ElementId level, int count, bool isRVT, List<ElementType> elements, List<Element> familyInstances, FamilySymbol symbol, string identifier, ref List<string> obsoletos, ref List<string> versionActualizar)
        {
            // Stores the caller's list objects, not copies, so entries that comprobacionVersion
            // adds through these static fields appear in the caller's lists; the ref parameters
            // themselves are never reassigned.
            cManageItems.obsoletos = obsoletos;

            cManageItems.versionActualizar = versionActualizar;

            ManageItems item = null;

            // Elements holds the non-system instances; for a system family the elements argument
            // is only read for its image and version, never stored on the item.
            item = new ManageItems
            {
                Family = family,
                Type = type,
                LevelId = level,
                Cantidad = count,
                IsSystemFamily = isRVT,
                Elements = familyInstances,
                Items = new List<ManageIndividualItems>(),
                FamilyTypeIdentifier = identifier,
                SubItems = new List<ManageItemsSub>(),
                Visibility = Visibility.Hidden
            };

            // Image and version are read only when there is a source element: a non-empty type
            // list for system families, or non-empty instances plus a symbol otherwise. With
            // neither, the item has no image and its Version ends up "NONUBE".
            if (
               (isRVT && elements != null && elements.Count > 0)
               || (!isRVT && familyInstances != null && familyInstances.Count > 0 && symbol != null)
               )
            {
                AppCore eApp = new AppCore();
                System.Drawing.ImageConverter converter = new System.Drawing.ImageConverter();

                if (!isRVT && familyInstances.Count > 0)
                {
                    // This is an exact runtime type match, so an element of any other type gets no
                    // preview image but still has its version read below.
                    if (familyInstances[0].GetType() == typeof(FamilyInstance))
                    {
                        FamilyInstance fi = familyInstances[0] as FamilyInstance;
                        if (fi.Symbol != null)
                        {
                            // The 200x200 preview bitmap is turned into a byte array by
                            // ImageConverter and then into the image the view uses; the preview
                            // comes from the first instance's symbol, while the version below
                            // comes from the symbol argument.
                            item.Image = eApp.ByteArrayToBitmapImage2((byte[])converter.ConvertTo(fi.Symbol.GetPreviewImage(new System.Drawing.Size(200, 200)), typeof(byte[])), string.Empty);
                        }
                    }

                    item.Version = ParametroCompartido.ObtenerValorComoString(symbol, NombreParametroCompartido.IxviRioVersionFile.ToString());
                }
                else if (isRVT && elements.Count > 0)
                {
                    item.Image = eApp.ByteArrayToBitmapImage2((byte[])converter.ConvertTo(elements[0].GetPreviewImage(new System.Drawing.Size(200, 200)), typeof(byte[])), string.Empty);
                    // For system families the version parameter is read from the first ElementType
                    // in the list.
                    item.Version = ParametroCompartido.ObtenerValorComoString(elements[0], NombreParametroCompartido.IxviRioVersionFile.ToString());
                }
            }

            // A version is split only when it has exactly three parts on '_': for "A_B_C",
            // IdManufacturer is "A", IdItem "B" and MD5 "C", and the catalog check runs. Any other
            // non-empty value, such as "A_B", is kept as read and never checked.
            if (item.Version != null && !string.IsNullOrEmpty(item.Version) && item.Version.Contains('_') && item.Version.Split('_').Length == 3)
            {
                string[] version = item.Version.Split('_');
                item.IdManufacturer = version[0];
                item.IdItem = version[1];
                item.MD5 = version[2];
                comprobacionVersion(item);
            }
            else if(item.Version == null || string.IsNullOrEmpty(item.Version))
            {
                // Null or empty versions are replaced by the marker "NONUBE", so a returned
                // ManageItems never has an empty Version.
                item.Version = "NONUBE";
            }

            return item;
        }

        /// <summary>
        /// Funcion para obtener los elementos de forma individual, la diferencia con setFamilyItem es que esta es para el campo de SubItems
        /// </summary>
        /// <param name="family">Nombre de la familia</param>
        /// <param name="type">Nombre de tipo de la familia</param>
        /// <param name="level">Levl de la familia</param>
        /// <param name="count">Cantidad de elementos de este type y family</param>
        /// <param name="isRVT">Si es familia de sistema o no</param>
        /// <param name="elements">Elementos pertenecientes a la famila que son IsSystemFamily</param>
        /// <param name="familyInstances">Elementos pertenecientes a la familia que no son IsSystemFamily</param>
        /// <param name="symbol">FamilySymbol de la familia que no es IsSystemFamily</param>
        /// <returns></returns>
        public static ManageItemsSub setFamilyItemSub(string family, string type, ElementId level, int count, bool isRVT, List<ElementType> elements, List<Element> familyInstances, FamilySymbol symbol, string identifier, ref List<string> obsoletos, ref List<string> versionActualizar, bool version)
        {
            // Handles the shared lists the same way as setFamilyItem. The extra version flag, when
            // false, skips reading the parameter, so Version stays null and becomes "NONUBE".
            cManageItems.obsoletos = obsoletos;

            cManageItems.versionActualizar = versionActualizar;

            ManageItemsSub item = null;

            // Sub items start Collapsed rather than Hidden, and ManufacturerImage is cleared.
            item = new ManageItemsSub
            {
                Family = family,
                Type = type,
                LevelId = level,
                Cantidad = count,
                IsSystemFamily = isRVT,
                Elements = familyInstances,
                Items = new List<ManageIndividualItems>(),
                FamilyTypeIdentifier = identifier,
                Visibility = Visibility.Collapsed,
                ManufacturerImage = null
            };

            if (
               (isRVT && elements != null && elements.Count > 0)
               || (!isRVT && familyInstances != null && familyInstances.Count > 0 && symbol != null)
               )
            {
                AppCore eApp = new AppCore();
                System.Drawing.ImageConverter converter = new System.Drawing.ImageConverter();

                if (!isRVT && familyInstances.Count > 0)
                {
                    if (familyInstances[0].GetType() == typeof(FamilyInstance))
                    {
                        FamilyInstance fi = familyInstances[0] as FamilyInstance;
                        if (fi.Symbol != null)
                        {
                            item.Image = eApp.ByteArrayToBitmapImage2((byte[])converter.ConvertTo(fi.Symbol.GetPreviewImage(new System.Drawing.Size(200, 200)), typeof(byte[])), string.Empty);
                        }
                    }

                    // The version is read only when requested; the preview image is read either
                    // way.
                    if (version)
                    {
                        item.Version = ParametroCompartido.ObtenerValorComoString(symbol, NombreParametroCompartido.IxviRioVersionFile.ToString());
                    }
                }
                else if (isRVT && elements.Count > 0)
                {
                    item.Image = eApp.ByteArrayToBitmapImage2((byte[])converter.ConvertTo(elements[0].GetPreviewImage(new System.Drawing.Size(200, 200)), typeof(byte[])), string.Empty);

                    if (version)
                    {
                        item.Version = ParametroCompartido.ObtenerValorComoString(elements[0], NombreParametroCompartido.IxviRioVersionFile.ToString());
                    }
                }
            }

            if (item.Version != null && !string.IsNullOrEmpty(item.Version) && item.Version.Contains('_') && item.Version.Split('_').Length == 3)
            {
                string[] versionParts = item.Version.Split('_');
                item.IdManufacturer = versionParts[0];
                item.IdItem = versionParts[1];
                item.MD5 = versionParts[2];
                comprobacionVersion(item);
            }
            else if (item.Version == null)
            {
                // Only a null Version becomes "NONUBE" here; an empty string read from the
                // parameter stays empty, unlike in setFamilyItem.
                item.Version = "NONUBE";
            }

            return item;
        }

        /// <summary>
        /// Funcion que se encarga de controlar si la versión del item actual ya no es visible en DB y por tanto está obsoleta o si hay nueva versión
        /// </summary>
        /// <param name="manageItems">Puede ser ManageItems, ManageItemsSub</param>
        public static void comprobacionVersion(object manageItems)
        {
            // The check runs only when the argument's runtime type is exactly ManageItems; any
            // other object returns without touching the lists.
            if(manageItems.GetType() == typeof(ManageItems))
            {
                ManageItems item = manageItems as ManageItems;
                List<Manage.Model.ManageFamilyItem> items = new List<Manage.Model.ManageFamilyItem>();
                Guid idItem = Guid.Empty;
                Guid idManufacturer = Guid.Empty;

                // An id that fails to parse stays Guid.Empty rather than throwing, and that empty
                // id is what the catalog query receives.
                Guid.TryParse(item.IdItem, out idItem);
                Guid.TryParse(item.IdManufacturer, out idManufacturer);

                cManageFamilyItem.Select(out items, idItem, idManufacturer, false, false, new List<Guid>(), Guid.Empty, null);

                // No catalog row for the id pair marks the whole version string obsolete. The same
                // string can be added more than once if several items share it.
                if(items == null || (items != null && items.Count == 0))
                {
                    obsoletos.Add(item.Version);
                }
                else
                {
                    // Only the first returned row is compared; equal MD5 values mean the item is
                    // current and nothing is recorded.
                    Manage.Model.ManageFamilyItem itemManage = items[0];

                    if(itemManage.MD5 != item.MD5)
                    {
                        List<Manage.Model.ManageFamilyTypes> itemTypes = new List<Manage.Model.ManageFamilyTypes>();
                        // With a changed MD5, the catalog's types decide the outcome. No types
                        // makes the version obsolete; a type whose TiposNameOriginal equals the
                        // item's Type puts it in versionActualizar; otherwise it is obsolete.
                        cManageFamilyItem.SelectTipos(out itemTypes, itemManage.IdItem, itemManage.IdManufacturer);
                        if (itemTypes == null || (itemTypes != null && itemTypes.Count == 0))
                        {
                            obsoletos.Add(item.Version);
                        }
                        else
                        {
                            // The flag starts true and is cleared on the first name match, so true
                            // after the loop means no catalog type matched. For example, item Type
                            // "T1" against types "T0","T1" adds the version to versionActualizar
                            // and stops the loop.
                            bool typeFound = true;
                            foreach (Manage.Model.ManageFamilyTypes itemType in itemTypes)
                            {
                                if(itemType.TiposNameOriginal == item.Type)
                                {
                                    typeFound = false;
                                    versionActualizar.Add(item.Version);
                                    break;
                                }
                            }

                            if (typeFound)
                            {
                                obsoletos.Add(item.Version);
                            }
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Función para crear un ManageItemSub a partir de un ManageItem
        /// </summary>
        /// <param name="manageItem">ManageItem original</param>
        /// <returns></returns>
        public static ManageItemsSub createCopyManageItem(ManageItems manageItem)
        {
            // Copies field by field. Elements and Items reference the same lists as the source, so
            // changes to those lists through the copy also appear on the original. Visibility is
            // not set.
            ManageItemsSub copy = new ManageItemsSub
            {
                Cantidad = manageItem.Cantidad,
                Elements = manageItem.Elements,
                Family = manageItem.Family,
                FamilyTypeIdentifier = manageItem.FamilyTypeIdentifier,
                IdItem = manageItem.IdItem,
                IdManufacturer = manageItem.IdManufacturer,
                Image = manageItem.Image,
                IsSystemFamily = manageItem.IsSystemFamily,
                Items = manageItem.Items,
                LevelId = manageItem.LevelId,
                MD5 = manageItem.MD5,
                Type = manageItem.Type,
                Version = manageItem.Version,
                ManufacturerImage = null
            };

            return copy;
        }

        /// <summary>
        /// Función para obtener lo que serían los items agrupados por código os objetos superiores si los hay
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="family"></param>
        /// <param name="familyInstances"></param>
        /// <returns></returns>
        public static Dictionary<string, List<Element>> GetFamilySuperComponent(FamilySymbol symbol, Family family, List<Element> familyInstances)
        {
            // Groups family instances under keys of the form "Family_Type" naming the group they
            // belong to; each instance lands in exactly one list.
            Dictionary<string, List<Element>> dictionary = new Dictionary<string, List<Element>>();
            // The foreach casts every element to FamilyInstance, so a list containing any other
            // Element type throws InvalidCastException.
            foreach (FamilyInstance item in familyInstances)
            {
                List<Element> list = new List<Element>();
                // The default key uses the family and symbol passed in, not the instance's own;
                // family "Door" and symbol "D1" give "Door_D1".
                string key = family.Name + "_" + symbol.Name;
                // A nested instance is grouped under its parent's family and type instead; this
                // check takes precedence over the curtain panel case below.
                if (item.SuperComponent != null)
                {
                    FamilyInstance familyInstance = item.SuperComponent as FamilyInstance;
                    key = familyInstance.Symbol.Family.Name + "_" + familyInstance.Symbol.Name;
                }
                else if (item.Host != null && item.Category.Id == item.Document.Settings.Categories[BuiltInCategory.OST_CurtainWallPanels].Id)
                {
                    // A hosted curtain wall panel is grouped under its host's type, keyed
                    // "Category_TypeName"; if the host type is not a valid ElementType, the
                    // default key stays.
                    Element elementType = item.Document.GetElement(item.Host.GetTypeId());
                    ElementType elementType2 = elementType as ElementType;
                    if (elementType2 != null && elementType2.IsValidObject)
                    {
                        key = elementType.Category.Name + "_" + elementType.Name;
                    }
                }

                // Fetching, removing and re-adding the list under the same key appends the
                // instance to the existing group; for a new key, the fresh empty list is used.
                if (dictionary.ContainsKey(key))
                {
                    dictionary.TryGetValue(key, out list);
                    dictionary.Remove(key);
                }

                list.Add(item);
                dictionary.Add(key, list);
            }

            return dictionary;
        }

        /// <summary>
        /// Función para obtener lo que serían los items agrupados por código os objetos superiores si los hay
        /// </summary>
        /// <param name="elementType"></param>
        /// <param name="familyInstances"></param>
        /// <returns></returns>
        public static Dictionary<string, List<Element>> GetSystemFamilySuperComponent(ElementType elementType, List<Element> familyInstances)
        {
            // Groups system-family elements by "Category_Name"; hosted curtain panels and mullions
            // are grouped under their host's category and name instead.
            Dictionary<string, List<Element>> dictionary = new Dictionary<string, List<Element>>();
            foreach (Element item in familyInstances)
            {
                List<Element> list = new List<Element>();
                string key = item.Category.Name + "_" + item.Name;
                // Any exception while resolving the host is swallowed and the default key is kept;
                // the finally block still files the element, so every element that reaches the try
                // ends up in a group.
                try
                {
                    if (item.Category.Id == item.Document.Settings.Categories[BuiltInCategory.OST_CurtainWallPanels].Id || item.Category.Id == item.Document.Settings.Categories[BuiltInCategory.OST_CurtainWallMullions].Id)
                    {
                        FamilyInstance familyInstance = item as FamilyInstance;
                        if (familyInstance != null && familyInstance.Host != null)
                        {
                            Element host = familyInstance.Host;
                            key = host.Category.Name + "_" + host.Name;
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (dictionary.ContainsKey(key))
                    {
                        dictionary.TryGetValue(key, out list);
                        dictionary.Remove(key);
                    }

                    list.Add(item);
                    dictionary.Add(key, list);
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Función para obtener lo que serían los items agrupados por código os subcomponentes si los hay
        /// </summary>
        /// <param name="objects"></param>
        /// <param name="document"></param>
        /// <returns></returns>
        public static Dictionary<string, List<Element>> GetSubComponents(List<Element> objects, Document document)
        {
            // Collects the nested sub-components of each instance, grouped by the sub-component's
            // "Family_Type"; the parent instances themselves are not added, and same-key
            // sub-components from different parents share one list.
            Dictionary<string, List<Element>> dictionary = new Dictionary<string, List<Element>>();
            // Every element in objects is cast to FamilyInstance, so any other type throws.
            foreach (FamilyInstance item in objects)
            {
                string keyName = string.Empty;
                List<ElementId> list = item.GetSubComponentIds().ToList();
                foreach (ElementId item2 in list)
                {
                    List<Element> itemsObj = new List<Element>();
                    Element element = document.GetElement(item2);
                    // Ids that no longer resolve, invalid objects and elements whose exact type is
                    // not FamilyInstance are skipped.
                    if (element != null && element.IsValidObject && element.GetType() == typeof(FamilyInstance))
                    {
                        FamilyInstance familyInstance = element as FamilyInstance;
                        keyName = familyInstance.Symbol.Family.Name + "_" + familyInstance.Symbol.Name;
                        if (dictionary.ContainsKey(keyName))
                        {
                            dictionary.TryGetValue(keyName, out itemsObj);
                            dictionary.Remove(keyName);
                        }

                        itemsObj.Add(familyInstance);
                        dictionary.Add(keyName, itemsObj);
                    }
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Función para meter en el apartado de SubItems las diferentes familias que son SubComponents
        /// </summary>
        /// <param name="manageSubItems"></param>
        /// <param name="items"></param>
        public static List<ManageItems> SetSubItems(List<ManageItemsSub> manageSubItems, List<ManageItems> items)
        {
            // Attaches each sub item to every parent row with the same FamilyTypeIdentifier whose
            // Family and Type both differ from the sub item's; a parent matching on either name is
            // not a candidate. The items list is changed in place and returned as the same list.
            foreach (var item in manageSubItems)
            {
                // Sub items are hidden; only parent rows are made visible further down.
                item.Visibility = Visibility.Hidden;

                List<ManageItems> itemsCuP = items
                    .Where(f => f.FamilyTypeIdentifier == item.FamilyTypeIdentifier
                    && f.Family != item.Family
                    && f.Type != item.Type
                    ).ToList();

                if (itemsCuP != null && itemsCuP.Count > 0)
                {
                    foreach (ManageItems itemCuP in itemsCuP)
                    {
                        bool found = false;
                        foreach (ManageItemsSub item2 in itemCuP.SubItems)
                        {
                            // Merging requires the parent to have elements; with an empty Elements
                            // list no existing entry matches, and the sub item is appended as a
                            // new entry.
                            if (itemCuP.Elements.Count > 0)
                            {
                                if (item2.Family == item.Family && item2.Type == item.Type)
                                {
                                    // An existing entry with the same Family and Type absorbs the
                                    // new one: its count rises by one (Cantidad 2 becomes 3) and
                                    // it takes the newer sub item's lists, version and ids.
                                    item2.Cantidad++;
                                    item2.Elements = item.Elements;
                                    item2.Items = item.Items;
                                    item2.MD5 = item.MD5;
                                    item2.Version = item.Version;
                                    item2.IdItem = item.IdItem;
                                    item2.IdManufacturer = item.IdManufacturer;
                                    itemCuP.Visibility = Visibility.Visible;
                                    found = true;
                                    break;
                                }
                            }
                        }

                        if (!found)
                        {
                            // The same sub item object can be added to several parents, so later
                            // changes to it show under each of them.
                            itemCuP.SubItems.Add(item);
                        }
                    }
                }
            }

            // This final pass sets visibility only from whether a row has sub items, overriding
            // what the loop above set.
            foreach (var item in items)
            {
                if (item.SubItems != null && item.SubItems.Count > 0)
                {
                    item.Visibility = Visibility.Visible;

                    // The second OrderBy becomes the main key, so sub items end up ordered by
                    // Type, with ties kept in Family order because OrderBy is stable.
                    item.SubItems = item.SubItems.OrderBy(e => e.Family).OrderBy(e => e.Type).ToList();
                }
                else
                {
                    item.Visibility = Visibility.Hidden;
                }
            }

            return items;
        }
    }
}
