/*
 * Scans the open Revit document and builds the list of ManageItems that an update step shows as
 * the project's families, system types and groups. Loading hooks the first render, which then
 * calls InizializarDatos once. InizializarDatos passes each family instance to GetFamily and each
 * system element to GetSystemFamily. Both fill a shared dictionary of entries keyed by type and
 * add nested or hosted parts to manageSubItems. Next comes a database check for stale parameters,
 * then a group scan. SetGrupos then moves group members out of their family entries into group
 * entries. The yaProcesadas cache comes from the caller, so duplicate-type checks already done
 * elsewhere are reused.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using Autodesk.Revit.DB;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Revit.Groups;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Revit.Quarovia;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Lógica de interacción para EsperaControl.xaml
    /// </summary>
    public partial class EsperaControl : Window
    {

        /// <summary>
        /// Document whose file name titles the window and whose elements are collected.
        /// BuscarGrupos reads App.Document instead.
        /// </summary>
        private readonly Document document;
        /// <summary>
        /// Set to true only when the user confirms closing before the scan ends. It stops progress
        /// text updates and makes InizializarDatos skip assembling results.
        /// </summary>
        bool close = false;
        /// <summary>
        /// Final result list. InizializarDatos replaces it, so callers should read it only after
        /// the dialog returns true.
        /// </summary>
        public List<ManageItems> items = new List<ManageItems>();
        /// <summary>
        /// Filled by BuscarGrupos with one GroupUpdate per distinct group name. SetGrupos turns
        /// each of them into a group entry.
        /// </summary>
        public List<GroupUpdate> groups = new List<GroupUpdate>();
        /// <summary>
        /// Copies of entries for nested or hosted elements, each given its parent's identifier.
        /// cManageItems.SetSubItems merges them into items at the end.
        /// </summary>
        readonly List<ManageItemsSub> manageSubItems = new List<ManageItemsSub>();
        public List<string> obsoletos = new List<string>();
        public List<string> versionActualizar = new List<string>();
        /// <summary>
        /// Maps a version string, or version plus "_" plus type name, to the result of a duplicate
        /// check. It is the same dictionary object the caller passed in, so results persist across
        /// windows that share it.
        /// </summary>
        public Dictionary<string, bool> yaProcesadas = new Dictionary<string, bool>();

        /// <summary>
        /// The dictionary is stored by reference rather than copied, so entries added during the
        /// scan are visible to the caller afterwards.
        /// </summary>
        public EsperaControl(Document document, Dictionary<string, bool> yaProcesadas)
        {
            this.document = document;
            this.yaProcesadas = yaProcesadas;
            InitializeComponent();

            // Header shows the localized title followed by the file name only, taken from the
            // document's full path.
            txtEncabezado.Text = Core.Conversion.Idioma("Analizar Proyecto") + " - " + System.IO.Path.GetFileName(this.document.PathName.ToString());

            AppCore appCore = new AppCore();
            icono.Source = appCore.LoadImageResource("RibbonImages.CmdAnalizarProyecto_32x32.png");

            // Starts the progress text at 0 % before any work has run.
            cambiarIndicador(0);
        }

        /// <summary>
        /// Runs synchronously from ContentRendered, so the window is already drawn while the scan
        /// runs. DialogResult is set only when the scan was not cancelled. Order matters: family
        /// and system entries must exist before SetGrupos can pull group members out of them.
        /// </summary>
        public void InizializarDatos()
        {

            // Collects every family instance, nested ones included. GetFamily separates nested
            // ones through SuperComponent.
            List<FamilyInstance> ElementsFamily = new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToList();
            items = new List<ManageItems>();
            Dictionary<string, ManageItems> instanciasIguales = new Dictionary<string, ManageItems>();
            AppCore app = new AppCore();
            ImageConverter converter = new ImageConverter();
            foreach (FamilyInstance item in ElementsFamily)
            {
                // Only instances whose category has no parent category are counted. Elements in
                // subcategories are skipped.
                if (item.Category.Parent == null)
                {
                    String id = GetFamily(item, instanciasIguales, app, converter);
                }
            }

            #region Sistema
            // Collects system-family elements: non-type elements with a valid type id and a model
            // category. The check compares exact runtime type, so subclasses of FamilyInstance
            // still pass to GetSystemFamily.
            List<Element> elementosSistemaRevit = new FilteredElementCollector(document).WhereElementIsNotElementType().ToElements().Where(e =>
                e.GetTypeId() != null &&
                e.GetTypeId().IntegerValue != -1 &&
                e.Category != null &&
                e.Category.CategoryType == CategoryType.Model &&
                e.GetType() != typeof(FamilyInstance)).
                ToList();
            foreach (Element element in elementosSistemaRevit)
            {
                GetSystemFamily(element, instanciasIguales, app, converter);

            }
            #endregion
            // Must run after both collection passes, because it marks entries already in
            // instanciasIguales.
            BuscarFamiliasParametrosSinActualizar(instanciasIguales);

            // Rebuilds groups from scratch each time, since it clears the list first.
            BuscarGrupos();

            // If the user confirmed closing, the collected data is discarded and DialogResult
            // stays unset.
            if (!close)
            {
                // Dictionary values become the top-level entries. Elements seen only as nested or
                // hosted parts appear only in manageSubItems.
                items.AddRange(instanciasIguales.Values);

                items = cManageItems.SetSubItems(manageSubItems, items);

                // Runs last so group members can be taken out of the family entries just built.
                items = SetGrupos(items, groups, app, converter);
                // Setting DialogResult to true closes a window shown with ShowDialog.
                // Window_Closing then skips its confirmation prompt.
                DialogResult = true;
            }

        }

        /// <summary>
        /// Marks entries with ActualizarParametros when the database has an admin-modified
        /// parameter for their item and type that is newer than the VersionParameter stored on the
        /// type. Only entries with a non-empty IdItem, meaning ones whose version string was split
        /// into parts, take part.
        /// </summary>
        private void BuscarFamiliasParametrosSinActualizar(Dictionary<string, ManageItems> instanciasIguales)
        {

            // Keyed by "IdItem|TypeName" with the type's VersionParameter as value. When two
            // entries share the same key, the first one seen wins.
            Dictionary<string, string> oFamilias = new Dictionary<string, string>();
            foreach (KeyValuePair<string, ManageItems> item in instanciasIguales)
            {
                ManageItems oMI = item.Value;
                // Entries without an IdItem have no catalog identity and cannot be matched against
                // the database.
                if (!string.IsNullOrEmpty(oMI.IdItem))
                {
                    if (!oFamilias.ContainsKey(oMI.IdItem + "|" + oMI.Type))
                    {
                        oFamilias.Add(oMI.IdItem + "|" + oMI.Type, oMI.VersionParameter);
                    }
                }
            }
            // The inner count check also guards the query text. With no keys, the trailing-comma
            // trim below would cut into the query itself.
            if (instanciasIguales.Count > 0)
            {
                if (oFamilias.Count > 0)
                {
                    // Result columns are read by position later: 0 is the item id, 1 the modify
                    // date, 2 the type name.
                    string consulta = "SELECT  FamilyItem.Id, Parameter_Tipos.ModifyDate, Tipos.Name AS NameTipo, Parameter_Tipos.Valor, Parameter_Manufacturer.Name AS NameParameter FROM FamilyItem INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem INNER JOIN Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id INNER JOIN Parameter_Tipos ON Tipos.Id = Parameter_Tipos.IdTipo INNER JOIN Parameter_Manufacturer ON Parameter_Tipos.IdParameter_Manufacturer = Parameter_Manufacturer.Id WHERE Parameter_Tipos.IsModifiedbyAdmin = 1 AND FamilyItem.Id IN (";
                    foreach (string item in oFamilias.Keys)
                    {
                        string[] ids = item.Split('|');
                        // Single quotes are doubled so an id with a quote still ends the literal
                        // correctly. An item id used with several types is listed once per type.
                        consulta += "'" + ids[0].Replace("'", "''") + "',";
                    }
                    // Drops the comma left after the last id, before the list is closed.
                    consulta = consulta.Substring(0, consulta.Length - 1);
                    consulta += ")";
                    DataTable dt = new DataTable();
                    dt = Core.Conexiones.ConsultaSql(consulta);
                    // A null or empty result marks nothing.
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // comprobar que hemos pedido esa consulta
                            if (oFamilias.ContainsKey(dt.Rows[i].ItemArray[0].ToString() + "|" + dt.Rows[i].ItemArray[2].ToString()))
                            {
                                // Only rows whose id and type pair was requested get here, because
                                // the database returns every type of each requested item.
                                string NameTipo = dt.Rows[i].ItemArray[2].ToString();
                                DateTime modifiedDate = (DateTime)dt.Rows[i].ItemArray[1];

                                string ModifiedDateParameter = oFamilias.TryGetValue(dt.Rows[i].ItemArray[0].ToString() + "|" + dt.Rows[i].ItemArray[2].ToString(), out string valorParametro) ? valorParametro : string.Empty;
                                if (!string.IsNullOrEmpty(ModifiedDateParameter))
                                {
                                    long lDateTimeModified = modifiedDate.Ticks;

                                    // The stored parameter is read as a tick count. Example:
                                    // stored 638000000000000000 and a database date with
                                    // 638100000000000000 ticks gives a later database date, so the
                                    // entry is flagged.
                                    long lParameterModified = Convert.ToInt64(ModifiedDateParameter);
                                    if (lDateTimeModified > lParameterModified)
                                    {
                                        // When no entry matches, FirstOrDefault returns a default
                                        // pair whose Value is null, which the next check catches.
                                        ManageItems mF = instanciasIguales.Where(x => x.Value != null && x.Value.IdItem != null && x.Value.IdItem.Equals(dt.Rows[i].ItemArray[0].ToString()) && x.Value.Type.Equals(NameTipo)).FirstOrDefault().Value;
                                        if (mF != null)
                                        {
                                            mF.ActualizarParametros = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // With no stored VersionParameter, any admin-modified row for
                                    // the pair flags the entry.
                                    ManageItems mF = instanciasIguales.Where(x => x.Value != null && x.Value.IdItem != null && x.Value.IdItem.Equals(dt.Rows[i].ItemArray[0].ToString()) && x.Value.Type.Equals(NameTipo)).FirstOrDefault().Value;
                                    if (mF != null)
                                    {
                                        mF.ActualizarParametros = true;
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one group entry per GroupUpdate whose type has placed groups. Each member of
        /// every placed group is taken out of the family entries, so members are not counted twice.
        /// Sub-items describing the group's contents come only from its first placed instance.
        /// </summary>
        private List<ManageItems> SetGrupos(List<ManageItems> items, List<GroupUpdate> groups, AppCore app, ImageConverter converter)
        {
            foreach (GroupUpdate g in groups)
            {
                // GroupUpdate.element holds the GroupType id set in BuscarGrupos. An id that no
                // longer resolves to a GroupType is skipped.
                GroupType gt = document.GetElement(g.element) as GroupType;
                if (gt != null)
                {
                    // Group types with no placed instances produce no entry.
                    if (gt.Groups.Size > 0)
                    {
                        ManageItems item = new ManageItems()
                        {
                            Cantidad = 0,
                            Category = "",
                            Family = g.NameGroup,
                            Type = "",
                            IsSystemFamily = false,
                            LevelId = gt.LevelId,
                            Elements = new List<Autodesk.Revit.DB.Element>(),
                            Items = new List<ManageIndividualItems>(),
                            FamilyTypeIdentifier = g.NameGroup,
                            SubItems = new List<ManageItemsSub>(),
                            Version = g.version,
                            Image = app.ByteArrayToBitmapImage2((Byte[])converter.ConvertTo(gt.GetPreviewImage(new System.Drawing.Size(200, 200)), typeof(Byte[]))),
                            IsGroup = true
                        };
                        // Cantidad starts at 0 and counts placed instances of this group type.
                        foreach (Group instance in gt.Groups)
                        {
                            item.Cantidad++;
                            item.Elements.Add(instance);

                            // The "NONUBE" marker and empty strings carry no id parts. Otherwise
                            // parts 0, 1 and 2 of the underscore-split version become manufacturer
                            // id, item id and MD5.
                            if (!string.IsNullOrEmpty(g.version) && !g.version.ToUpper().Equals("NONUBE"))
                            {
                                item.IdManufacturer = g.version.Split('_')[0];
                                item.IdItem = g.version.Split('_')[1];
                                item.MD5 = g.version.Split('_')[2];

                            }
                            // Every member of every instance is processed, so all members leave
                            // the family entries, not only those of the first instance.
                            IList<ElementId> df = instance.GetMemberIds();
                            foreach (var member in df)
                            {
                                Element memberElement = instance.Document.GetElement(member);

                                // Finds the entry whose element list contains this member, by
                                // element id.
                                ManageItems familia = items.Where(x => x.Elements.Where(y => y.Id.Equals(memberElement.Id)).FirstOrDefault() != null).FirstOrDefault();
                                if (familia != null)
                                {
                                    // The member is taken out of the entry and its count lowered.
                                    // When it was the entry's last element, the whole entry is
                                    // dropped instead of being left with zero elements.
                                    if (familia.Elements.Count > 1)
                                    {
                                        familia.Cantidad--;
                                        familia.Elements.Remove(familia.Elements.Where(y => y.Id.Equals(memberElement.Id)).FirstOrDefault());
                                    }
                                    else
                                    {
                                        // Removing from the list being returned is safe here
                                        // because this loop iterates group members, not items.
                                        items.Remove(familia);
                                    }
                                    // Sub-items are recorded only while the first instance is
                                    // processed, so they describe one copy of the group. Example:
                                    // members chair A, chair A, table B give sub A with count 2
                                    // and sub B with count 1.
                                    if (item.Cantidad == 1)
                                    {
                                        ManageItemsSub sub = item.SubItems.Where(x => x.FamilyTypeIdentifier.Equals(familia.FamilyTypeIdentifier)).FirstOrDefault();
                                        if (sub == null)
                                        {
                                            sub = cManageItems.createCopyManageItem(familia);
                                            sub.Cantidad = 1;
                                            item.SubItems.Add(sub);
                                            g.items.Add(sub);
                                        }
                                        else
                                        {
                                            // Caps the sub-item total at the member count of this
                                            // instance, so repeated types do not grow past one
                                            // group's contents.
                                            if (item.SubItems.Sum(x => x.Cantidad) < df.Count)
                                            {
                                                sub.Cantidad++;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The group entry is added after its members are removed, so the member
                        // search above never matches it.
                        items.Add(item);
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Fills groups with one GroupUpdate per distinct group name in App.Document. Each one
        /// records the GroupType id, the version stored on the type and whether GroupManagement
        /// reports that an update is needed.
        /// </summary>
        private void BuscarGrupos()
        {

            groups.Clear();
            // Reads App.Document rather than the document passed to the constructor.
            Document doc = App.Document;

            if (doc != null)
            {
                List<GroupType> grupos = new FilteredElementCollector(doc)
                   .OfClass(typeof(GroupType))
                   .Cast<GroupType>()
                   .ToList();
                foreach (GroupType item in grupos)
                {
                    // Only group types with at least one placed group reach the body, since the
                    // loop walks placed instances.
                    foreach (Group group in item.Groups)
                    {
                        bool encontrado = false;
                        // The instance name is compared with names already stored, which are taken
                        // from group type names. A type already added is therefore not added again
                        // for its other instances.
                        foreach (var gu in groups)
                        {
                            if (gu.NameGroup == group.Name)
                            {
                                encontrado = true; break;
                            }
                        }
                        if (!encontrado)
                        {
                            GroupUpdate g1 = new GroupUpdate();
                            // The group-file shared parameter on the group type holds a version
                            // string in the form manufacturer_item_MD5.
                            string version = Core.ParametroCompartido.ObtenerValorComoString(group.GroupType, Core.NombreParametroCompartido.IxviRioGroupFile.ToString());
                            if (!string.IsNullOrEmpty(version))
                            {
                                // Parts 0 and 1 are parsed as Guids and part 2 is kept as text.
                                // All three go to GroupManagement.ComprobarGrupo, which decides
                                // the actualizar flag.
                                string[] datos = version.Split('_');
                                g1.version = version;
                                g1.IdItem = datos[1].ToString();
                                Guid IdManufacturer = Guid.Parse(datos[0].ToString());
                                Guid IdItem = Guid.Parse(datos[1].ToString());
                                string MD5 = datos[2].ToString();

                                bool bComprobarGrupo = GroupManagement.ComprobarGrupo(version, IdManufacturer, IdItem, MD5);
                                if (bComprobarGrupo)
                                {
                                    g1.actualizar = true;
                                }
                            }
                            else
                            {
                                // Groups without a version get the "NONUBE" marker, which
                                // SetGrupos checks before splitting.
                                g1.version = "NONUBE";
                            }
                            // NameGroup, element and an empty items list are set for every group,
                            // with or without a version.
                            g1.NameGroup = item.Name.ToString();
                            g1.element = item.Id;
                            g1.items = new List<ManageItemsSub>();

                            groups.Add(g1);

                        }

                    }
                }
            }
        }

        /// <summary>
        /// Adds one system element to instanciasIguales under the key Category.Name + element.Name.
        /// The first element of a key creates the entry, with version data; later ones raise its
        /// count. Hosted curtain panels and mullions are also recorded as sub-items of their host.
        /// It returns the element's UniqueId when the element passed the filter, otherwise an empty
        /// string.
        /// </summary>
        private string GetSystemFamily(Element element, Dictionary<string, ManageItems> instanciasIguales, AppCore app, ImageConverter converter)
        {
            string value = string.Empty;
            Element _elType = document.GetElement(element.GetTypeId());
            ElementType et = _elType as ElementType;

            // The type must be in a top-level model category that allows subcategories. Elements
            // of other types return an empty string without being counted.
            if (element.GetType() != typeof(FamilyInstance) &&
                element.GetTypeId() != null &&
                element.GetTypeId().IntegerValue != -1 &&
                et.Category != null &&
                et.Category.CategoryType == CategoryType.Model &&
                et.Category.Parent == null &&
                et.Category.CanAddSubcategory)
            {
                if (element.IsValidObject)//evitar expections x excpetions de contexto donde mantiene la referencia a elementos que ya no existen porque las subfamilias se borraron dentro de un host
                {
                    // Later elements of an existing key only add to the count and element list. No
                    // version lookup is repeated.
                    if (instanciasIguales.ContainsKey(element.Category.Name + element.Name))
                    {
                        instanciasIguales[element.Category.Name + element.Name].Cantidad++;
                        instanciasIguales[element.Category.Name + element.Name].Elements.Add(element);

                        // Curtain panels and mullions are compared by category id from the
                        // document's settings rather than by name.
                        if (element.Category.Id == element.Document.Settings.Categories[BuiltInCategory.OST_CurtainWallPanels].Id ||
                            element.Category.Id == element.Document.Settings.Categories[BuiltInCategory.OST_CurtainWallMullions].Id)
                        {

                            FamilyInstance fi = element as FamilyInstance;
                            if (fi != null && fi.Host != null)
                            {
                                //añadimos

                                Element elementHost = fi.Host;
                                // The copy is made from the shared entry and relabelled with the
                                // host's "Category_Name", so SetSubItems can attach it under the
                                // host.
                                ManageItemsSub subItem = cManageItems.createCopyManageItem(instanciasIguales[element.Category.Name + element.Name]);
                                subItem.FamilyTypeIdentifier = elementHost.Category.Name + "_" + elementHost.Name;
                                manageSubItems.Add(subItem);
                            }
                        }
                    }
                    else
                    {
                        // When this flag ends true, the entry is built without a version. The
                        // element is then treated as not carrying usable catalog data.
                        bool comprobarDatosDuplicados = false;
                        string version = Core.ParametroCompartido.ObtenerValorComoString(et, Core.NombreParametroCompartido.IxviRioVersionFile.ToString());

                        // A type without a version-file value is treated like a checked duplicate,
                        // so it gets no version.
                        if (string.IsNullOrEmpty(version))
                        {
                            comprobarDatosDuplicados = true;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(et.Name))
                            {
                                // The cache key is version plus "_" plus type name. The check
                                // therefore runs once per version and type pair, across this
                                // window and any other that shares the dictionary.
                                if (yaProcesadas != null && yaProcesadas.ContainsKey(version + "_" + et.Name))
                                {
                                    yaProcesadas.TryGetValue(version + "_" + et.Name, out comprobarDatosDuplicados);
                                }
                                else
                                {
                                    if (yaProcesadas == null) { yaProcesadas = new Dictionary<string, bool>(); }
                                    comprobarDatosDuplicados = ComprobaryEliminarDatosDuplicadoFamilysistem(element, version);
                                    yaProcesadas.Add(version + "_" + et.Name, comprobarDatosDuplicados);
                                }
                            }
                            else
                            {
                                // With an empty type name the version alone is the cache key.
                                if (yaProcesadas != null && yaProcesadas.ContainsKey(version))
                                {
                                    yaProcesadas.TryGetValue(version, out comprobarDatosDuplicados);
                                }
                                else
                                {
                                    if (yaProcesadas == null) { yaProcesadas = new Dictionary<string, bool>(); }
                                    comprobarDatosDuplicados = ComprobaryEliminarDatosDuplicadoFamilysistem(element, version);
                                    yaProcesadas.Add(version, comprobarDatosDuplicados);
                                }
                            }

                        }

                        // Stored with the entry and later compared by
                        // BuscarFamiliasParametrosSinActualizar against database modify dates.
                        string versionParameter = Core.ParametroCompartido.ObtenerValorComoString(et, Core.NombreParametroCompartido.IxviRioVersionParameter.ToString());
                        ManageItems item = null;
                        // Both branches build the same entry. Only Version and VersionParameter
                        // differ: empty when the check returned true, the stored values otherwise.
                        if (comprobarDatosDuplicados)
                        {
                            item = new ManageItems()
                            {
                                Cantidad = 1,
                                Category = element.Category.Name,
                                Family = element.Category.Name,
                                Type = element.Name,
                                IsSystemFamily = true,
                                LevelId = element.Id,
                                Elements = new List<Autodesk.Revit.DB.Element>(),
                                Items = new List<ManageIndividualItems>(),
                                FamilyTypeIdentifier = et.Category.Name + "_" + et.Name,
                                SubItems = new List<ManageItemsSub>(),
                                Version = "",
                                Image = app.ByteArrayToBitmapImage2((Byte[])converter.ConvertTo(et.GetPreviewImage(new System.Drawing.Size(200, 200)), typeof(Byte[]))),
                                ActualizarParametros = false,
                            };
                        }
                        else
                        {
                            item = new ManageItems()
                            {
                                Cantidad = 1,
                                Category = element.Category.Name,
                                Family = element.Category.Name,
                                Type = element.Name,
                                IsSystemFamily = true,
                                LevelId = element.Id,
                                Elements = new List<Autodesk.Revit.DB.Element>(),
                                Items = new List<ManageIndividualItems>(),
                                FamilyTypeIdentifier = et.Category.Name + "_" + et.Name,
                                SubItems = new List<ManageItemsSub>(),
                                Version = version,
                                Image = app.ByteArrayToBitmapImage2((Byte[])converter.ConvertTo(et.GetPreviewImage(new System.Drawing.Size(200, 200)), typeof(Byte[]))),
                                ActualizarParametros = false,
                                VersionParameter = versionParameter,
                            };

                        }


                        #region Escaleras
                        // For stairs, the entry's Type is replaced with the name of the type
                        // element.
                        if (element is Autodesk.Revit.DB.Architecture.Stairs)
                        {
                            Element _elType2 = document.GetElement(element.GetTypeId());
                            if (_elType2 != null)
                            {
                                item.Type = _elType2.Name;
                            }
                        }
                        #endregion

                        // A version splits into manufacturer id, item id and MD5 only when it has
                        // exactly three underscore-separated parts.
                        if (!string.IsNullOrEmpty(item.Version) && item.Version.Split('_').Length == 3)
                        {
                            string[] datos = item.Version.Split('_');
                            item.IdManufacturer = datos[0];
                            item.IdItem = datos[1];
                            item.MD5 = datos[2];


                        }
                        else
                        {
                            // Empty versions, including those blanked above, and versions with any
                            // other number of parts are marked "NONUBE".
                            item.Version = "NONUBE";
                        }

                        // A hosted panel or mullion is moved out of the top level. The entry under
                        // its family and type key loses one count and is removed at zero, and the
                        // new entry becomes a sub-item of the host instead.
                        if (element.Category.Id == element.Document.Settings.Categories[BuiltInCategory.OST_CurtainWallPanels].Id ||
                            element.Category.Id == element.Document.Settings.Categories[BuiltInCategory.OST_CurtainWallMullions].Id)
                        {
                            FamilyInstance fi = element as FamilyInstance;
                            if (fi != null && fi.Host != null)
                            {
                                // This key uses the symbol's family and type name, the scheme
                                // GetFamily uses, not the category-based key of this method.
                                instanciasIguales[fi.Symbol.FamilyName + fi.Symbol.Name].Cantidad--;
                                if (instanciasIguales[fi.Symbol.FamilyName + fi.Symbol.Name].Cantidad == 0)
                                {
                                    instanciasIguales.Remove(fi.Symbol.FamilyName + fi.Symbol.Name);
                                }
                                Element elementHost = fi.Host;
                                ManageItemsSub subItem = cManageItems.createCopyManageItem(item);
                                subItem.FamilyTypeIdentifier = elementHost.Category.Name + "_" + elementHost.Name;
                                manageSubItems.Add(subItem);
                            }
                            else
                            {
                                // Unhosted panels and mullions are kept as top-level entries under
                                // the category-based key.
                                instanciasIguales.Add(element.Category.Name + element.Name, item);
                            }
                        }
                        else if (element.Category.Id == element.Document.Settings.Categories[BuiltInCategory.OST_StairsRailing].Id)
                        {
                            instanciasIguales.Add(element.Category.Name + element.Name, item);
                        }
                        else
                        {
                            instanciasIguales.Add(element.Category.Name + element.Name, item);
                        }
                        // Runs for every new entry, including the hosted case where the entry
                        // exists only as a sub-item copy.
                        item.Elements.Add(element);
                    }
                }
                // Set even when IsValidObject was false, as long as the outer filter passed.
                value = element.UniqueId;
            }
            return value;
        }

        /// <summary>
        /// Adds one family instance to instanciasIguales under FamilyName + type name, joined
        /// without a separator. The first instance of a type creates the entry with version data
        /// from its symbol. Later instances raise its count. Nested instances, those with a
        /// SuperComponent, are also recorded as sub-items tied to the parent's "Family_Type"
        /// identifier.
        /// </summary>
        private string GetFamily(FamilyInstance item, Dictionary<string, ManageItems> instanciasIguales, AppCore app, ImageConverter converter)
        {
            string value = string.Empty;
            if (item.IsValidObject)//evitar expections x excpetions de contexto donde mantiene la referencia a elementos que ya no existen porque las subfamilias se borraron dentro de un host
            {
                bool comprobarDatosDuplicados = false;
                // Once a type has an entry, later instances skip the version lookup and duplicate
                // check.
                if (instanciasIguales.ContainsKey(item.Symbol.FamilyName + item.Symbol.Name))
                {
                    instanciasIguales[item.Symbol.FamilyName + item.Symbol.Name].Cantidad++;
                    instanciasIguales[item.Symbol.FamilyName + item.Symbol.Name].Elements.Add(item);

                    // A nested instance also counts in the top-level entry here. The copy lets
                    // SetSubItems show it under its parent as well.
                    if (item.SuperComponent != null)
                    {
                        FamilyInstance fiPadre = item.SuperComponent as FamilyInstance;
                        ManageItemsSub subMI = cManageItems.createCopyManageItem(instanciasIguales[item.Symbol.FamilyName + item.Symbol.Name]);
                        subMI.FamilyTypeIdentifier = fiPadre.Symbol.Family.Name + "_" + fiPadre.Symbol.Name;
                        manageSubItems.Add(subMI);

                    }
                }
                else
                {
                    // The version is read from the family symbol's version-file shared parameter.
                    // When set, it is split by underscore into manufacturer id, item id and MD5.
                    string version = Core.ParametroCompartido.ObtenerValorComoString(item.Symbol, Core.NombreParametroCompartido.IxviRioVersionFile.ToString());

                    if (string.IsNullOrEmpty(version))
                    {
                        comprobarDatosDuplicados = true;
                    }
                    else
                    {
                        // Cache key is version plus "_" plus symbol name, or the version alone
                        // when the name is empty. ComprobaryEliminarDatosDuplicado runs once per
                        // key.
                        if (!string.IsNullOrEmpty(item.Symbol.Name))
                        {
                            if (yaProcesadas != null && yaProcesadas.ContainsKey(version + "_" + item.Symbol.Name))
                            {
                                yaProcesadas.TryGetValue(version + "_" + item.Symbol.Name, out comprobarDatosDuplicados);
                            }
                            else
                            {
                                if (yaProcesadas == null) { yaProcesadas = new Dictionary<string, bool>(); }
                                comprobarDatosDuplicados = ComprobaryEliminarDatosDuplicado(item, version);
                                yaProcesadas.Add(version + "_" + item.Symbol.Name, comprobarDatosDuplicados);
                            }
                        }
                        else
                        {
                            // Empty symbol name: the version alone is the cache key.
                            if (yaProcesadas != null && yaProcesadas.ContainsKey(version))
                            {
                                yaProcesadas.TryGetValue(version, out comprobarDatosDuplicados);
                            }
                            else
                            {
                                if (yaProcesadas == null) { yaProcesadas = new Dictionary<string, bool>(); }
                                comprobarDatosDuplicados = ComprobaryEliminarDatosDuplicado(item, version);
                                yaProcesadas.Add(version, comprobarDatosDuplicados);
                            }
                        }

                    }

                    string versionParameter = Core.ParametroCompartido.ObtenerValorComoString(item.Symbol, Core.NombreParametroCompartido.IxviRioVersionParameter.ToString());
                    bool actualizarMD5 = false;

                    ManageItems item1 = null;
                    // When the check returned true, or there is no version, the entry is marked
                    // "NONUBE" with no ids and no VersionParameter.
                    if (comprobarDatosDuplicados)
                    {
                        item1 = new ManageItems()
                        {
                            Cantidad = 1,
                            Family = item.Symbol.FamilyName,
                            Type = item.Symbol.Name,
                            IsSystemFamily = false,
                            LevelId = item.Symbol.Id,
                            Elements = new List<Autodesk.Revit.DB.Element>(),
                            Items = new List<ManageIndividualItems>(),
                            FamilyTypeIdentifier = item.Symbol.Family.Name + "_" + item.Symbol.Name,
                            SubItems = new List<ManageItemsSub>(),
                            Visibility = System.Windows.Visibility.Hidden,
                            Version = "NONUBE",
                            Image = app.ByteArrayToBitmapImage2((Byte[])converter.ConvertTo(item.Symbol.GetPreviewImage(new System.Drawing.Size(200, 200)), typeof(Byte[]))),
                            UniqueId = item.Symbol.Family.UniqueId.ToString(),
                            ActualizarParametros = false
                        };
                    }
                    else
                    {
                        // The version's parts 0, 1 and 2 give manufacturer id, item id and MD5 for
                        // the entry.
                        string[] datos = version.Split('_');
                        item1 = new ManageItems()
                        {
                            Cantidad = 1,
                            Family = item.Symbol.FamilyName,
                            Type = item.Symbol.Name,
                            IsSystemFamily = false,
                            LevelId = item.Symbol.Id,
                            Elements = new List<Autodesk.Revit.DB.Element>(),
                            Items = new List<ManageIndividualItems>(),
                            FamilyTypeIdentifier = item.Symbol.Family.Name + "_" + item.Symbol.Name,
                            SubItems = new List<ManageItemsSub>(),
                            Visibility = System.Windows.Visibility.Hidden,
                            Version = version,
                            IdManufacturer = datos[0],
                            IdItem = datos[1],
                            MD5 = datos[2],
                            Image = app.ByteArrayToBitmapImage2((Byte[])converter.ConvertTo(item.Symbol.GetPreviewImage(new System.Drawing.Size(200, 200)), typeof(Byte[]))),
                            UniqueId = item.Symbol.Family.UniqueId.ToString(),
                            ActualizarParametros = false,
                            VersionParameter = versionParameter,
                            ActualizarMD5 = actualizarMD5
                        };
                    }

                    // The first instance seen for a type that is nested only produces a sub-item
                    // copy. The top-level entry is created by the first non-nested instance.
                    if (item.SuperComponent != null)
                    {
                        FamilyInstance fiPadre = item.SuperComponent as FamilyInstance;
                        ManageItemsSub subMI = cManageItems.createCopyManageItem(item1);
                        subMI.FamilyTypeIdentifier = fiPadre.Symbol.Family.Name + "_" + fiPadre.Symbol.Name;
                        manageSubItems.Add(subMI);

                    }
                    else
                    {
                        // Reached only for keys that were absent at the start of this call.
                        if (!instanciasIguales.ContainsKey(item.Symbol.FamilyName + item.Symbol.Name))
                        {
                            instanciasIguales.Add(item.Symbol.FamilyName + item.Symbol.Name, item1);
                        }
                    }
                    // The instance is added to the new entry even when that entry exists only as a
                    // sub-item copy.
                    item1.Elements.Add(item);
                }
                // Returns the instance's UniqueId when the object is valid, otherwise an empty
                // string.
                value = item.UniqueId;
            }
            return value;
        }

        /// <summary>
        /// Decides whether a family type's version should be disregarded. A true result queues the
        /// instance into one of the parameter-removal lists in Variables. It returns true in two
        /// cases. One is when the version's catalog id matches Variables.IdCatalogoQuarovia and the
        /// special-change check passes. The other is when the type is not in
        /// TiposExistentesCopiados and ParametroCompartido.ExisteTypoEnUpdateBIM reports it absent.
        /// Callers cache the result in yaProcesadas.
        /// </summary>
        private bool ComprobaryEliminarDatosDuplicado(FamilyInstance item, string version)
        {
            bool value = false;

            Guid IdCatalogo = Guid.Empty;
            Guid IdItem = Guid.Empty;
            string MD5 = string.Empty;
            AppCore.GetVersionData(version, out IdCatalogo, out IdItem, out MD5);
            // Before the general check, the special-change check runs for this catalog id. Its
            // result is also written to a shared flag in Variables.
            if (IdCatalogo == Variables.IdCatalogoQuarovia)
            {
                Variables.actualizarVersionEspecialMdona = CambioFamiliasActualizar.ComprobarCambioEspecialMdona(item.Symbol.FamilyName, item.Symbol.Name);
                if (Variables.actualizarVersionEspecialMdona)
                {
                    Variables.ElementosParaEliminarParametrosMDN.Add(item);
                    return true;
                }
            }

            Element element = item as Element;
            if (element != null)
            {
                // TiposExistentesCopiados records version plus type name pairs already queued, so
                // each pair is queued at most once per session.
                if (!Variables.TiposExistentesCopiados.Contains(version + "_" + item.Symbol.Name))
                {
                    if (!string.IsNullOrEmpty(version) && !Core.ParametroCompartido.ExisteTypoEnUpdateBIM(element, version))
                    {
                        try
                        {
                            // The catalog id picks which removal list in Variables receives the
                            // instance.
                            if (IdCatalogo == Variables.IdCatalogoQuarovia)
                            {
                                Variables.ElementosParaEliminarParametrosMDN.Add(item);
                            }
                            else
                            {
                                Variables.ElementosParaEliminarParametros.Add(item);

                            }
                            // Recording the pair here makes later instances of the same type, even
                            // in other windows, return false from this method.
                            Variables.TiposExistentesCopiados.Add(version + "_" + item.Symbol.Name);
                            value = true;
                        }
                        catch (Exception)
                        {
                            value = false;
                            throw;
                        }
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// System-family counterpart of ComprobaryEliminarDatosDuplicado. It has no special-change
        /// step and parses the version only after the presence checks, but uses the same
        /// TiposExistentesCopiados record and the same two removal lists.
        /// </summary>
        private bool ComprobaryEliminarDatosDuplicadoFamilysistem(Element elem, string version)
        {
            bool value = false;
            Guid IdCatalogo = Guid.Empty;
            Guid IdItem = Guid.Empty;
            string MD5 = string.Empty;
            if (elem != null)
            {
                // The element name stands in for the type name in the version plus "_" plus name
                // key.
                if (!string.IsNullOrEmpty(version) && !Variables.TiposExistentesCopiados.Contains(version + "_" + elem.Name))
                {
                    if (!string.IsNullOrEmpty(version) && !Core.ParametroCompartido.ExisteTypoEnUpdateBIM(elem, version))
                    {
                        try
                        {
                            AppCore.GetVersionData(version, out IdCatalogo, out IdItem, out MD5);
                            if (IdCatalogo == Variables.IdCatalogoQuarovia)
                            {
                                Variables.ElementosParaEliminarParametrosMDN.Add(elem);
                            }
                            else
                            {
                                Variables.ElementosParaEliminarParametros.Add(elem);

                            }
                            // Records the pair so another element of the same version and name
                            // returns false.
                            Variables.TiposExistentesCopiados.Add(version + "_" + elem.Name);
                            value = true;
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                }
            }
            return value;
        }

        private bool ComprobaryEliminarDatosDuplicado(FamilyInstance item)
        {
            bool value = false;
            Guid IdCatalogo = Guid.Empty;
            Guid IdItem = Guid.Empty;
            string MD5 = string.Empty;
            string version = Core.ParametroCompartido.ObtenerValorComoString(item.Symbol, Core.NombreParametroCompartido.IxviRioVersionFile.ToString());

            if (!string.IsNullOrEmpty(version) && version.Split('_').Length == 3)
            {
                AppCore.GetVersionData(version, out IdCatalogo, out IdItem, out MD5);
            }
            return value;
        }
        #region Barra de estado
        private void MyMethod(int i, int count)
        {
            Dispatcher.Invoke(() =>
            {
                cambiarIndicador(Convert.ToInt32(Math.Round((Convert.ToDouble(i) / count) * 100, 0)));


            }, System.Windows.Threading.DispatcherPriority.Render);

        }
        /// <summary>
        /// Writes the localized "Procesando" text with the percentage. Once close is set, the text
        /// is left as it was.
        /// </summary>
        private void cambiarIndicador(int procentaje)
        {
            if (!close)
            {
                txtExportar.Text = Core.Conversion.Idioma("Procesando") + "... " + procentaje.ToString() + " %";
            }
        }
        #endregion

        #region Eventos para cargar la ventana
        /// <summary>
        /// Loaded fires before the content is drawn, so the scan is deferred to the first
        /// ContentRendered of this window's presentation source.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            PresentationSource source = PresentationSource.FromVisual(sender as Visual);
            source.ContentRendered += ContentRendered;
        }

        /// <summary>
        /// Unsubscribing before the scan keeps it from running again on later renders.
        /// </summary>
        void ContentRendered(object sender, EventArgs e)
        {
            ((PresentationSource)sender).ContentRendered -= ContentRendered;

            // Runs on the UI thread, so the window is blocked until the scan returns.
            InizializarDatos();
        }
        #endregion

        #region Eventos para cerrar la ventana
        /// <summary>
        /// A DialogResult of null or false means the scan has not finished. Only then is the user
        /// asked to confirm. A finished scan sets it to true and closes without asking.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (DialogResult == null || DialogResult == false)
            {
                if (Core.Mensajes.PreguntarOKCancel(Core.Conversion.Idioma("Esta seguro que desea cerrar el analizador de proyectos antes de finalizar el proceso?")))
                {
                    // Marking close lets InizializarDatos and cambiarIndicador skip their work.
                    close = true;
                }
                else
                {
                    // Cancelling the event keeps the window open and the scan's results intact.
                    e.Cancel = true;
                }
            }
        }
        /// <summary>
        /// Runs only after a confirmed early close. A normal close leaves the owner open.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (close)
            {
                // The owner is closed only when its runtime type is exactly ElementControl2.
                if (Owner.GetType() == typeof(ElementControl2))
                {
                    ((ElementControl2)this.Owner).Close();
                }
            }
        }
        #endregion
    }
}
