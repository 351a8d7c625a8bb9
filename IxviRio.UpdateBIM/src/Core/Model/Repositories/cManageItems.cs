using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;

namespace IxviRio.UpdateBIM.Core.Model.Repositories
{
    /// <summary>
    /// Controlador de la clase ManageItems
    /// </summary>
    public class cManageItems
    {
        #region Atributos

        public static List<string> obsoletos = new List<string>();
        public static List<string> versionActualizar = new List<string>();

        #endregion Atributos

        #region Métodos

        /// <summary>
        /// Rellena los datos de la clase ManageItems
        /// </summary>
        /// <param name="family">Nombre de la Familia</param>
        /// <param name="type">Nombre del Tipo</param>
        /// <param name="level">Id del Nivel al que pertenece el elemento</param>
        /// <param name="count">Cantidad de elementos de dicho tipo</param>
        /// <param name="isRVT">Información de si son familias de sistema</param>
        /// <param name="elements">Lista de elementos del tipo determinado</param>
        /// <param name="familyInstances">Lista de Familias de ese tipo</param>
        /// <param name="symbol">FamilySymblo del elemento familia</param>
        /// <param name="identifier">Clave Identificadora de la familia y tipo en Revit</param>
        /// <returns>Elemento de la clase ManageItems con su información</returns>
        public static ManageItems setFamilyItem(string family, string type, ElementId level, int count, bool isRVT, List<ElementType> elements, List<Element> familyInstances, FamilySymbol symbol, string identifier, ref List<string> obsoletos, ref List<string> versionActualizar)
        {
            // The static lists are replaced by the caller's lists, so comprobacionVersion appends
            // to the same lists the caller passed in and later reads back.
            cManageItems.obsoletos = obsoletos;
            cManageItems.versionActualizar = versionActualizar;

            ManageItems manageItems = null;

            // Visibility starts Hidden; SetSubItems later switches it to Visible only when
            // sub-items get attached.
            manageItems = new ManageItems()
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
                Visibility = System.Windows.Visibility.Hidden
            };

            // System families need at least one ElementType; loadable families need at least one
            // instance and a symbol. Otherwise no image or version is read and Version stays null,
            // which becomes "NONUBE" below.
            if ((isRVT && (elements != null && elements.Count > 0)) ||
                (!isRVT && (familyInstances != null && familyInstances.Count > 0) && symbol != null))
            {
                AppCore appCore = new AppCore();
                ImageConverter converter = new ImageConverter();
                if (!isRVT && familyInstances.Count > 0)
                {
                    // This is an exact type comparison, so classes derived from FamilyInstance are
                    // skipped and get no preview image.
                    if (familyInstances[0].GetType() == typeof(Autodesk.Revit.DB.FamilyInstance))
                    {
                        Autodesk.Revit.DB.FamilyInstance familyInstance = familyInstances[0] as Autodesk.Revit.DB.FamilyInstance;
                        if (familyInstance.Symbol != null)
                        {
                            // The preview is requested at 200x200 and is passed through
                            // ImageConverter to a byte array before it becomes a WPF BitmapImage.
                            System.Windows.Media.Imaging.BitmapImage image = appCore.ByteArrayToBitmapImage2((byte[])converter.ConvertTo(familyInstance.Symbol.GetPreviewImage(new System.Drawing.Size(200, 200)), typeof(byte[])), string.Empty);
                            manageItems.Image = image;
                        }
                    }
                    // The version is read from the symbol, not from the instance, so every
                    // instance of the type shares one stamp.
                    manageItems.Version = ParametroCompartido.ObtenerValorComoString(symbol, NombreParametroCompartido.IxviRioVersionFile.ToString());
                }
                else if (isRVT && elements.Count > 0)
                {
                    // Only the first element type is used for both the preview and the version
                    // stamp.
                    System.Windows.Media.Imaging.BitmapImage image = appCore.ByteArrayToBitmapImage2((byte[])converter.ConvertTo(elements[0].GetPreviewImage(new System.Drawing.Size(200, 200)), typeof(byte[])), string.Empty);
                    manageItems.Image = image;
                    manageItems.Version = ParametroCompartido.ObtenerValorComoString(elements[0], NombreParametroCompartido.IxviRioVersionFile.ToString());
                }
            }

            // A stamp is only parsed when it splits into exactly three parts,
            // manufacturer_item_md5. For example "A_B_C" gives IdManufacturer "A", IdItem "B" and
            // MD5 "C", while "A_B" or "A_B_C_D" fall through unchanged.
            if (manageItems.Version != null &&
                !string.IsNullOrEmpty(manageItems.Version) &&
                manageItems.Version.Contains('_') &&
                manageItems.Version.Split('_').Length == 3)
            {
                string[] version = manageItems.Version.Split('_');
                manageItems.IdManufacturer = version[0];
                manageItems.IdItem = version[1];
                manageItems.MD5 = version[2];

                // This runs a database lookup per item, and it may append the stamp to obsoletos
                // or versionActualizar.
                comprobacionVersion(manageItems);
            }
            else if (manageItems.Version == null || string.IsNullOrEmpty(manageItems.Version))
            {
                manageItems.Version = "NONUBE";
            }

            return manageItems;
        }

        /// <summary>
        /// Rellena los datos de la clase ManageItemsSub
        /// </summary>
        /// <param name="family">Nombre de la Familia</param>
        /// <param name="type">Nombre del Tipo</param>
        /// <param name="level">Id del Nivel al que pertenece el elemento</param>
        /// <param name="count">Cantidad de elementos de dicho tipo</param>
        /// <param name="isRVT">Información de si son familias de sistema</param>
        /// <param name="elements">Lista de elementos del tipo determinado</param>
        /// <param name="familyInstances">Lista de Familias de ese tipo</param>
        /// <param name="symbol">FamilySymblo del elemento familia</param>
        /// <param name="identifier">Clave Identificadora de la familia y tipo en Revit</param>
        /// <param name="version">Indica si se lee el parámetro compartido de versión del elemento.</param>
        /// <returns>Elemento de la clase ManageItemsSub con su información</returns>
        public static ManageItemsSub setFamilyItemSub(string family, string type, ElementId level, int count, bool isRVT, List<ElementType> elements, List<Element> familyInstances, FamilySymbol symbol, string identifier, ref List<string> obsoletos, ref List<string> versionActualizar, bool version)
        {
            cManageItems.obsoletos = obsoletos;
            cManageItems.versionActualizar = versionActualizar;

            ManageItemsSub manageItems = null;

            manageItems = new ManageItemsSub()
            {
                Family = family,
                Type = type,
                LevelId = level,
                Cantidad = count,
                IsSystemFamily = isRVT,
                Elements = familyInstances,
                Items = new List<ManageIndividualItems>(),
                FamilyTypeIdentifier = identifier,
                Visibility = System.Windows.Visibility.Collapsed,
                ManufacturerImage = null
            };

            // This uses the same preconditions as setFamilyItem. When version is false the stamp
            // is never read, Version stays null and the item becomes "NONUBE".
            if ((isRVT && (elements != null && elements.Count > 0)) ||
                (!isRVT && (familyInstances != null && familyInstances.Count > 0) && symbol != null))
            {
                AppCore appCore = new AppCore();
                ImageConverter converter = new ImageConverter();
                if (!isRVT && familyInstances.Count > 0)
                {
                    if (familyInstances[0].GetType() == typeof(Autodesk.Revit.DB.FamilyInstance))
                    {
                        Autodesk.Revit.DB.FamilyInstance familyInstance = familyInstances[0] as Autodesk.Revit.DB.FamilyInstance;
                        if (familyInstance.Symbol != null)
                        {
                            System.Windows.Media.Imaging.BitmapImage image = appCore.ByteArrayToBitmapImage2((byte[])converter.ConvertTo(familyInstance.Symbol.GetPreviewImage(new System.Drawing.Size(200, 200)), typeof(byte[])), string.Empty);
                            manageItems.Image = image;
                        }
                    }
                    if (version)
                    {
                        manageItems.Version = ParametroCompartido.ObtenerValorComoString(symbol, NombreParametroCompartido.IxviRioVersionFile.ToString());
                    }
                }
                else if (isRVT && elements.Count > 0)
                {
                    System.Windows.Media.Imaging.BitmapImage image = appCore.ByteArrayToBitmapImage2((byte[])converter.ConvertTo(elements[0].GetPreviewImage(new System.Drawing.Size(200, 200)), typeof(byte[])), string.Empty);
                    manageItems.Image = image;
                    if (version)
                    {
                        manageItems.Version = ParametroCompartido.ObtenerValorComoString(elements[0], NombreParametroCompartido.IxviRioVersionFile.ToString());
                    }
                }
            }

            if (manageItems.Version != null &&
                !string.IsNullOrEmpty(manageItems.Version) &&
                manageItems.Version.Contains('_') &&
                manageItems.Version.Split('_').Length == 3)
            {
                string[] versionPartes = manageItems.Version.Split('_');
                manageItems.IdManufacturer = versionPartes[0];
                manageItems.IdItem = versionPartes[1];
                manageItems.MD5 = versionPartes[2];

                comprobacionVersion(manageItems);
            }
            else if (manageItems.Version == null)
            {
                manageItems.Version = "NONUBE";
            }

            return manageItems;
        }

        /// <summary>
        /// Método para comprobar versiones de los elementos
        /// </summary>
        /// <param name="manageItems">Elemento de la UI</param>
        public static void comprobacionVersion(object manageItems)
        {
            // Only ManageItems is checked; a ManageItemsSub passed in is silently ignored, so
            // sub-item stamps never reach the obsolete or update lists.
            if (manageItems.GetType() == typeof(ManageItems))
            {
                ManageItems items = manageItems as ManageItems;
                List<ManageFamilyItem> lstFamilias = new List<ManageFamilyItem>();

                // Unparseable ids leave Guid.Empty, and the Select is then run with empty ids; no
                // match counts as obsolete.
                Guid outGuidItem = Guid.Empty;
                Guid outGuidFabricante = Guid.Empty;
                Guid.TryParse(items.IdItem, out outGuidItem);
                Guid.TryParse(items.IdManufacturer, out outGuidFabricante);

                cManageFamilyItem.Select(out lstFamilias, outGuidItem, outGuidFabricante, false, false, new List<Guid> { }, Guid.Empty, null);

                // A stamp that is unknown to the catalogue is obsolete.
                if (lstFamilias == null || lstFamilias.Count == 0)
                {
                    obsoletos.Add(items.Version);
                }
                else
                {
                    ManageFamilyItem getFamilyItem = lstFamilias[0];
                    // Matching MD5 means the item is current and nothing is recorded. A different
                    // MD5 means the item is outdated only if its type name still exists in the
                    // catalogue, and obsolete otherwise.
                    if (getFamilyItem.MD5 != items.MD5)
                    {
                        List<ManageFamilyTypes> tiposFamilia = new List<ManageFamilyTypes>();
                        cManageFamilyItem.SelectTipos(out tiposFamilia, getFamilyItem.IdItem, getFamilyItem.IdManufacturer);
                        if (tiposFamilia == null || tiposFamilia.Count == 0)
                        {
                            obsoletos.Add(items.Version);
                            return;
                        }

                        bool noEncontrado = true ;
                        foreach (ManageFamilyTypes manageFamilyTypes in tiposFamilia)
                        {
                            // The comparison is exact and case-sensitive against the original
                            // catalogue type name.
                            if (manageFamilyTypes.TiposNameOriginal == items.Type)
                            {
                                noEncontrado = false;
                                versionActualizar.Add(items.Version);
                                break;
                            }
                        }
                        if (noEncontrado)
                        {
                            obsoletos.Add(items.Version);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Método para copiar datos de la clase ManageItems a ManageItemsSub
        /// </summary>
        /// <param name="manageItem">ManageItem con los datos para copiar en ManageItemsSub</param>
        /// <returns>Objeto ManageItemsSub con los datos copiados</returns>
        public static ManageItemsSub createCopyManageItem(ManageItems manageItem)
        {
            // This is a shallow copy: Elements and Items are the same list instances as in the
            // source. SubItems and Visibility are not copied.
            return new ManageItemsSub()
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
        }

        #region Cargar Datos Elementos SUPERCOMPONENT

        /// <summary>
        /// Obtenemos los elementos que tienen SUPERCOMPONENT
        /// </summary>
        /// <param name="symbol">FamilySymblo del elemento familia</param>
        /// <param name="family">Familia padre para recoger información de dicha FAMILIA</param>
        /// <param name="familyInstances">Lista de Familias de ese tipo</param>
        /// <returns>Devuelve un Diccionario con el elemento padre y los hijos del elemento Supercomponent</returns>
        public static Dictionary<string, List<Element>> GetFamilySuperComponent(FamilySymbol symbol, Autodesk.Revit.DB.Family family, List<Element> familyInstances)
        {
            Dictionary<string, List<Element>> items = new Dictionary<string, List<Element>>();
            // The foreach casts every element to FamilyInstance, so any other Element type throws
            // InvalidCastException.
            foreach (FamilyInstance item in familyInstances)
            {
                List<Element> elements = new List<Element>();
                // The default key is "Family_Type" of the given symbol. It is overridden by the
                // parent's family and type for nested instances, or by the host type for
                // curtain-wall panels.
                string typeNameSupComp = family.Name + "_" + symbol.Name;
                if (item.SuperComponent != null)
                {
                    FamilyInstance superComponent = item.SuperComponent as FamilyInstance;
                    typeNameSupComp = superComponent.Symbol.Family.Name + "_" + superComponent.Symbol.Name;
                }
                else if (item.Host != null)
                {
                    if (item.Category.Id == item.Document.Settings.Categories[BuiltInCategory.OST_CurtainWallPanels].Id)
                    {
                        // For a panel, the key uses the host's type (category_typename) rather
                        // than the host instance, so panels of all walls of one type group
                        // together.
                        Element host = item.Document.GetElement(item.Host.GetTypeId()) as ElementType;
                        if (host != null && host.IsValidObject)
                        {
                            typeNameSupComp = host.Category.Name + "_" + host.Name;
                        }
                    }
                }
                // The remove and re-add keeps the existing list and appends to it. The net effect
                // is grouping elements by key.
                if (items.ContainsKey(typeNameSupComp))
                {
                    items.TryGetValue(typeNameSupComp, out elements);
                    items.Remove(typeNameSupComp);
                }
                elements.Add(item);
                items.Add(typeNameSupComp, elements);
            }
            return items;
        }

        /// <summary>
        /// Obtenemos los elementos que tienen SUPERCOMPONENT
        /// </summary>
        /// <param name="elementType">Tipo de la familia de sistema</param>
        /// <param name="familyInstances">Lista de Familias de ese tipo</param>
        /// <returns>Devuelve un Diccionario con el elemento padre y los hijos del elemento Supercomponent</returns>
        public static Dictionary<string, List<Element>> GetSystemFamilySuperComponent(ElementType elementType, List<Element> familyInstances)
        {
            Dictionary<string, List<Element>> items = new Dictionary<string, List<Element>>();
            // Lookups that throw, such as a null Category, are swallowed, and the default
            // "Category_Name" key is kept.
            foreach (Element item in familyInstances)
            {
                List<Element> elements = new List<Element>();
                string typeNameSupComp = item.Category.Name + "_" + item.Name;
                try
                {
                    // Panels and mullions hosted by a curtain wall are grouped under the host
                    // instance's category and name instead of their own.
                    if (item.Category.Id == item.Document.Settings.Categories[BuiltInCategory.OST_CurtainWallPanels].Id ||
                        item.Category.Id == item.Document.Settings.Categories[BuiltInCategory.OST_CurtainWallMullions].Id)
                    {
                        FamilyInstance finst = item as FamilyInstance;
                        if (finst != null)
                        {
                            if (finst.Host != null)
                            {
                                Element host = finst.Host;
                                typeNameSupComp = host.Category.Name + "_" + host.Name;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                if (items.ContainsKey(typeNameSupComp))
                {
                    items.TryGetValue(typeNameSupComp, out elements);
                    items.Remove(typeNameSupComp);
                }
                elements.Add(item);

                items.Add(typeNameSupComp, elements);
            }
            return items;
        }

        #endregion Cargar Datos Elementos SUPERCOMPONENT

        #region Cargar Datos Elementos SUBCOMPONENTS

        /// <summary>
        /// Obtenemos los elementos que son SUBCOMPONENT
        /// </summary>
        /// <param name="objects">Lista de elementos</param>
        /// <param name="document">Documento de Revit del modelo actual</param>
        /// <returns>Devuelve un Diccionario con el elemento padre y los hijos del elemento Subcomponent Son ManageItems</returns>
        public static Dictionary<string, List<Element>> GetSubComponents(List<Element> objects, Autodesk.Revit.DB.Document document)
        {
            Dictionary<string, List<Element>> subItems = new Dictionary<string, List<Element>>();
            // Every element in objects must be a FamilyInstance, or the cast in the foreach
            // throws.
            foreach (FamilyInstance fi in objects)
            {
                string uniqueId = string.Empty;
                foreach (ElementId item in fi.GetSubComponentIds().ToList())
                {
                    List<Element> elements = new List<Element>();
                    Element element = document.GetElement(item);
                    // Only exact FamilyInstance sub-components are kept. They are grouped across
                    // all parents by "Family_Type" of the sub-component.
                    if (element != null && element.IsValidObject && element.GetType() == typeof(FamilyInstance))
                    {
                        FamilyInstance subComponent = element as FamilyInstance;
                        uniqueId = subComponent.Symbol.Family.Name + "_" + subComponent.Symbol.Name;
                        if (subItems.ContainsKey(uniqueId))
                        {
                            subItems.TryGetValue(uniqueId, out elements);
                            subItems.Remove(uniqueId);
                        }
                        elements.Add(subComponent);
                        subItems.Add(uniqueId, elements);
                    }
                }
            }

            return subItems;
        }

        #endregion Cargar Datos Elementos SUBCOMPONENTS

        #region Getter/Setter ManageItemsSub

        /// <summary>
        /// Asignar las subfamilias a cada una de las ManageItems
        /// </summary>
        /// <param name="manageSubItems">Elementos con los que asignar como subfamilias</param>
        /// <param name="items">Lista de las familias principales</param>
        /// <returns>Lista completa de las Familias con sus SubFamilias asociadas</returns>
        public static List<ManageItems> SetSubItems(List<ManageItemsSub> manageSubItems, List<ManageItems> items)
        {
            // Recorremos los elementos con SUBCOMPONENTS
            foreach (ManageItemsSub item in manageSubItems)
            {
                // Sub-rows start hidden; the expand button on the parent reveals them.
                item.Visibility = System.Windows.Visibility.Hidden;

                // Filtramos para recoger el elemento principal, buscamos el tipo y nombre de la familia
                List<ManageItems> list = items.Where(x =>
                x.FamilyTypeIdentifier == item.FamilyTypeIdentifier &&
                x.Family != item.Family &&
                x.Type != item.Type).ToList();

                // A parent matches on the same identifier with a different family and a different
                // type, so a sub-item never attaches to itself.
                if (list != null && list.Count > 0)
                {
                    // Recorremos los datos filtrados
                    foreach (ManageItems manageItems in list)
                    {
                        // Comprobamos si en el elemento principal existe el tipo y nombre de familia con SUBCOMPONENT
                        bool estadoInsercion = false;
                        foreach (ManageItemsSub subItem in manageItems.SubItems)
                        {
                            // An existing entry with the same family and type is merged: its count
                            // is bumped and its data is overwritten with the latest sub-item,
                            // instead of a duplicate row being added.
                            if (manageItems.Elements.Count > 0 &&
                                subItem.Family == item.Family &&
                                subItem.Type == item.Type)
                            {
                                subItem.Cantidad++;
                                subItem.Elements = item.Elements;
                                subItem.Items = item.Items;
                                subItem.MD5 = item.MD5;
                                subItem.Version = item.Version;
                                subItem.IdItem = item.IdItem;
                                subItem.IdManufacturer = item.IdManufacturer;
                                manageItems.Visibility = System.Windows.Visibility.Visible;
                                estadoInsercion = true;
                                break;
                            }
                        }
                        if (!estadoInsercion)
                        {
                            // Si no existe la añadimos a la lista de SubItems de ese elemento principal
                            manageItems.SubItems.Add(item);
                        }
                    }
                }
            }

            // Recorremos lo elementos principales con SubItems
            foreach (ManageItems item in items)
            {
                // Si tiene datos mostrar botón de MAS
                if (item.SubItems != null && item.SubItems.Count > 0)
                {
                    // Cambiamos la visibilidad del elemento
                    item.Visibility = System.Windows.Visibility.Visible;
                    // Ordenamos la lista de SubComponentes por Familia y por Tipo
                    item.SubItems = item.SubItems.OrderBy(e => e.Family).ThenBy(e => e.Type).ToList();
                }
                else
                {
                    // Si no tiene datos ocultar botón de MAS
                    item.Visibility = System.Windows.Visibility.Hidden;
                }
            }

            return items;
        }

        #endregion Getter/Setter ManageItemsSub

        #endregion Métodos
    }
}
