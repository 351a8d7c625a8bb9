/*
 * Analyzes the open Revit document inside a progress window and builds a list of ManageItems
 * entries that group model elements by family and type, record each type's version stamp and mark
 * which entries need parameter updates or belong to model groups. Once the window first renders,
 * InizializarDatos sends family instances through GetFamily and other model elements through
 * GetSystemFamily. Both fill the shared instanciasIguales dictionary, the manageSubItems list and
 * the yaProcesadas cache. It then checks the database for parameters changed by an administrator,
 * collects model groups, and folds sub-items and groups into items. If the user confirms closing
 * early, the close flag stops that final assembly, and Window_Closed also closes an owning
 * ElementControl2.
 */
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Revit.Groups;
using IxviRio.UpdateBIM.Revit.Quarovia;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Lógica de interacción para EsperaControl.xaml
    /// </summary>
    public partial class EsperaControl : Window
    {
        /// <summary>
        /// Set to true only in Window_Closing after the user confirms an early close. While it is
        /// true, the progress text stops updating, InizializarDatos skips its final assembly, and
        /// Window_Closed closes the owner window.
        /// </summary>
        private bool close = false;
        /// <summary>
        /// Document under analysis, set once in the constructor and read by GetFamily,
        /// GetSystemFamily and SetGrupos. BuscarGrupos reads App.Document instead.
        /// </summary>
        private readonly Document document;
        /// <summary>
        /// Result of the analysis. InizializarDatos replaces it, then fills it with the per-type
        /// entries followed by one entry per model group.
        /// </summary>
        public List<ManageItems> items = new List<ManageItems>(); //Lista donde guardamos todas las familias
        /// <summary>
        /// Filled by BuscarGrupos with one entry per distinct group name, then read by SetGrupos,
        /// which also fills each entry's items list.
        /// </summary>
        public List<GroupUpdate> groups = new List<GroupUpdate>();//Lista donde guardamos todos los grupos
        /// <summary>
        /// Copies of entries for nested family instances and hosted curtain panels or mullions.
        /// Each copy's FamilyTypeIdentifier is replaced with the parent's or host's identifier, and
        /// cManageItems.SetSubItems uses the list to attach the copies to the matching entries.
        /// </summary>
        private readonly List<ManageItemsSub> manageSubItems = new List<ManageItemsSub>();
        public List<string> obsoletos = new List<string>(); //Lista de items obsoletos
        public List<string> versionActualizar = new List<string>();
        /// <summary>
        /// Cache of version-check results, keyed by "version_typeName", or by the version alone
        /// when the type name is empty. The caller passes it in, so results persist across analyses
        /// that share the same dictionary, and a new dictionary replaces it if it is null.
        /// </summary>
        public Dictionary<string, bool> yaProcesadas = new Dictionary<string, bool>();
        public EsperaControl(Document document, Dictionary<string, bool> yaProcesadas)
        {
            this.document = document;
            this.yaProcesadas = yaProcesadas;
            InitializeComponent();
            // The header shows the localized title followed by the file name taken from the
            // document's full path.
            txtEncabezado.Text = Conversion.Idioma("Analizar Proyecto") + " - " + System.IO.Path.GetFileName(this.document.PathName.ToString());
            AppCore app = new AppCore();
            //cargar icono
            icono.Source = app.LoadImageResource("RibbonImages.CmdAnalizarProyecto_32x32.png");
            // Shows 0 % before any work starts.
            cambiarIndicador(0);
        }

        /// <summary>
        /// Runs the whole analysis synchronously on the UI thread. It is started from
        /// ContentRendered, so the window is already visible while it runs.
        /// </summary>
        public void InizializarDatos()
        {
            TaskScheduler ui = TaskScheduler.FromCurrentSynchronizationContext();

            //Todas las instancias del documento
            List<FamilyInstance> instancias = new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToList();
            // Reset so that a second call does not append to the entries of an earlier run.
            items = new List<ManageItems>();//Lista de todas las familias por id 
            // Keyed by FamilyName + type name for family instances and by category name + element
            // name for other elements, concatenated without a separator. Each distinct key becomes
            // one entry with a count.
            Dictionary<string, ManageItems> instanciasIguales = new Dictionary<string, ManageItems>();//Lista de todas las instancias que son iguales diferentes a watertight
            AppCore app = new AppCore();
            ImageConverter converter = new ImageConverter();

            // First pass over every FamilyInstance in the document.
            foreach (FamilyInstance item in instancias)
            {
                // Only instances in a top-level category are counted. Instances in a subcategory
                // (whose Category.Parent is set) are skipped.
                if (item.Category.Parent == null)
                    GetFamily(item, instanciasIguales, app, converter);
            }

            //Elementos de la familia de sistema
            var itemsNList = new FilteredElementCollector(document)
              .WhereElementIsNotElementType()
              .ToElements();
            // filter all items with TypeId != -1 and not of class type FamilyInstance
            List<Element> collector2 = itemsNList.Where(e => e.GetTypeId() != null
                                       && e.GetTypeId() != ElementId.InvalidElementId
                                       && e.Category != null
                                       && e.Category.CategoryType == CategoryType.Model
                                       && e.GetType() != typeof(FamilyInstance)).ToList();

            // Second pass over elements that have a valid type, sit in a model category and whose
            // runtime class is not exactly FamilyInstance. Because the comparison is by exact
            // type, elements whose class derives from FamilyInstance still arrive here, which lets
            // the curtain panel and mullion branches in GetSystemFamily cast to FamilyInstance.
            foreach (var el in collector2)
            {
                GetSystemFamily(el, instanciasIguales, app, converter);
            }

            // Must run after both passes, because it only looks at entries already in the
            // dictionary, and before the values are copied into items.
            BuscarFamiliasParametrosSinActualizar(instanciasIguales);

            // Group collection has to finish before SetGrupos uses the groups list below.
            BuscarGrupos();

            // Skipped when the user has confirmed closing, so an interrupted analysis leaves items
            // without its final assembly and DialogResult is not set.
            if (!close)
            {
                items.AddRange(instanciasIguales.Values);
                // Attaches the sub-items collected by both passes to their parent entries.
                items = cManageItems.SetSubItems(manageSubItems, items);
                // Runs last, because it removes group members from the per-type entries built
                // above and then appends the group entries.
                items = SetGrupos(items, groups, app, converter);
                // Setting DialogResult to true closes a window shown with ShowDialog, and
                // Window_Closing then skips its confirmation prompt.
                DialogResult = true;
            }
        }

        /// <summary>
        /// Se comprueban aquellas familias que ya tenemos en el listado y si son proyectos que tiene parámetros compartidos comprobamos
        /// si tienen la marca de IsModifyAdmin, si la tienen actualizamos el booleano aunque tengan la misma version del md5.
        /// </summary>
        /// <param name="instanciasIguales"></param>
        private void BuscarFamiliasParametrosSinActualizar(Dictionary<string, ManageItems> instanciasIguales)
        {
            // Maps "IdItem|Type" to the entry's VersionParameter. Entries without an IdItem
            // (unstamped types) are left out, and only the first entry for a key is kept.
            Dictionary<string, string> dicFamiliasSqlTipos = new Dictionary<string, string>();
            foreach (var itemdic in instanciasIguales)
            {
                ManageItems item = itemdic.Value;
                if (!string.IsNullOrEmpty(item.IdItem) && !dicFamiliasSqlTipos.ContainsKey(item.IdItem + "|" + item.Type))
                {
                    dicFamiliasSqlTipos.Add(item.IdItem + "|" + item.Type, item.VersionParameter);
                }
            }

            // The query runs only when at least one stamped type exists, so the IN list built
            // below is never empty.
            if (instanciasIguales.Count > 0 && dicFamiliasSqlTipos.Count > 0)
            {
                // Joins each catalogue item to its types, their parameter values and the parameter
                // names. Only values flagged IsModifiedbyAdmin are returned, and only for the item
                // ids collected above.
                string query = "SELECT " +
                    " FamilyItem.Id, " +
                     " Parameter_Tipos.ModifyDate, " +
                     " Tipos.Name AS NameTipo, " +
                     " Parameter_Tipos.Valor," +
                     " Parameter_Manufacturer.Name AS NameParameter " +
                     "FROM FamilyItem " +
                     "INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem " +
                     "INNER JOIN Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id " +
                     "INNER JOIN Parameter_Tipos ON Tipos.Id = Parameter_Tipos.IdTipo " +
                     "INNER JOIN Parameter_Manufacturer ON Parameter_Tipos.IdParameter_Manufacturer = Parameter_Manufacturer.Id " +
                     "WHERE " +
                     "Parameter_Tipos.IsModifiedbyAdmin = 1" +
                     " AND FamilyItem.Id IN (";
                // Only the IdItem half of each key goes into the IN list, with single quotes
                // doubled. For keys "A|T1" and "A|T2" the list becomes ('A','A'). The type is
                // matched later, row by row.
                foreach (string item in dicFamiliasSqlTipos.Keys)
                {
                    var idFamilyTipo = item.Split(new string[] { "|" }, StringSplitOptions.None);
                    query += "'" + idFamilyTipo[0].Replace("'", "''") + "',";
                }

                // Removes the comma left after the last id before closing the parenthesis.
                query = query.Substring(0, query.Length - 1);

                query += ")"; 

                DataTable dt = new DataTable();
                dt = Conexiones.ConsultaSql(query);
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Rebuilds the "Id|NameTipo" key from columns 0 and 2, so rows for types
                        // that are not in the project are ignored.
                        if (dicFamiliasSqlTipos.ContainsKey(dt.Rows[i].ItemArray[0].ToString() + "|" + dt.Rows[i].ItemArray[2].ToString()))
                        {
                            string NameTipo = dt.Rows[i].ItemArray[2].ToString();
                            // Column 1 is Parameter_Tipos.ModifyDate, which is compared below with
                            // the stamp stored in the project.
                            var dateTime = (DateTime)dt.Rows[i].ItemArray[1];
                            var par = dicFamiliasSqlTipos.TryGetValue(dt.Rows[i].ItemArray[0].ToString() + "|" + dt.Rows[i].ItemArray[2].ToString(), out var value) ? value : string.Empty;
                            if (!string.IsNullOrEmpty(par))
                            {
                                var ticksSql = dateTime.Ticks;
                                // VersionParameter holds a tick count as text. For a stored value
                                // of 100 and a ModifyDate of 150 ticks, 150 > 100, so the type is
                                // marked for a parameter update.
                                var ticksRevit = Convert.ToInt64(par);
                                if (ticksSql > ticksRevit)
                                {
                                    // FirstOrDefault on a dictionary yields a default KeyValuePair
                                    // whose Value is null when nothing matches, which is why the
                                    // result is checked for null.
                                    ManageItems man = instanciasIguales.Where(x => x.Value != null
                                    && x.Value.IdItem != null && x.Value.IdItem.Equals(dt.Rows[i].ItemArray[0].ToString())
                                    && x.Value.Type.Equals(NameTipo)).FirstOrDefault().Value;
                                    if (man != null)
                                    {
                                        man.ActualizarParametros = true;
                                    }
                                }
                            }
                            else
                            {
                                // With no stored VersionParameter, any parameter changed by an
                                // administrator marks the type for updating.
                                ManageItems man = instanciasIguales.Where(x => x.Value != null && x.Value.IdItem != null
                                && x.Value.IdItem.Equals(dt.Rows[i].ItemArray[0].ToString()) && x.Value.Type.Equals(NameTipo)).FirstOrDefault().Value;
                                if (man != null)
                                {
                                    man.ActualizarParametros = true;
                                }
                            }
                        }
                    }
                }


            }
        }
        /// <summary>
        /// Turns each collected group into an entry with IsGroup set and counts its placed
        /// instances. It also takes the group's member elements out of the per-type entries so they
        /// are not counted twice, and records what one instance of the group contains as sub-items.
        /// </summary>
        private List<ManageItems> SetGrupos(List<ManageItems> items, List<GroupUpdate> groups, AppCore app, ImageConverter converter)
        {
            foreach (GroupUpdate item in groups)
            {
                GroupType grup = document.GetElement(item.element) as GroupType;
                // Group types with no placed instance get no entry.
                if (grup != null && grup.Groups.Size > 0)
                {
                    ManageItems gr = new ManageItems()
                    {
                        Cantidad = 0,
                        Category = "",
                        Family = item.NameGroup,
                        Type = "",
                        IsSystemFamily = false,
                        LevelId = grup.LevelId,
                        Elements = new List<Element>(),
                        Items = new List<ManageIndividualItems>(),
                        FamilyTypeIdentifier = item.NameGroup,
                        SubItems = new List<ManageItemsSub>(),
                        Version = item.version,
                        Image = app.ByteArrayToBitmapImage2((byte[])converter.ConvertTo(grup.GetPreviewImage(new System.Drawing.Size(200, 200)), typeof(byte[])), string.Empty),
                        IsGroup = true
                    };
                    // One pass per placed instance of the group type. Cantidad ends up equal to
                    // the number of instances.
                    foreach (Group ele in grup.Groups)
                    {
                        gr.Cantidad++;
                        gr.Elements.Add(ele);
                        // A stamp of the form "manufacturer_item_md5" is split into its three
                        // parts. "NONUBE", the marker BuscarGrupos sets for unstamped groups,
                        // leaves the ids empty.
                        if (!string.IsNullOrEmpty(item.version) && !item.version.ToUpper().Equals("NONUBE"))
                        {
                            gr.IdManufacturer = item.version.Split('_')[0];
                            gr.IdItem = item.version.Split('_')[1];
                            gr.MD5 = item.version.Split('_')[2];
                        }
                        // The members of this placed group, which are looked up below among the
                        // per-type entries.
                        var ids = ele.GetMemberIds();
                        foreach (ElementId elem in ids)
                        {
                            Element elet = ele.Document.GetElement(elem);
                            // Finds the per-type entry whose Elements list holds this member. The
                            // search is linear over items and their element lists.
                            ManageItems familia = items.Where(x =>
                            x.Elements.Where(y => y.Id.Equals(elet.Id)).FirstOrDefault() != null).FirstOrDefault();
                            if (familia != null)
                            {
                                // If the entry holds more than one element, only this member is
                                // removed and the count lowered by one. If this is its last
                                // element, the whole entry is dropped from items.
                                if (familia.Elements.Count > 1)
                                {
                                    familia.Cantidad--;
                                    familia.Elements.Remove(familia.Elements.Where(y => y.Id.Equals(elet.Id)).FirstOrDefault());

                                }
                                else
                                {
                                    items.Remove(familia);
                                }
                                // Sub-items are built only while handling the first instance
                                // (Cantidad 1), so they describe the contents of one copy of the
                                // group rather than all copies.
                                if (gr.Cantidad == 1)
                                {
                                    ManageItemsSub sub = null;
                                    // Members of the same family type are merged into one sub-item
                                    // by FamilyTypeIdentifier.
                                    sub = gr.SubItems.Where(x => x.FamilyTypeIdentifier.Equals(familia.FamilyTypeIdentifier)).FirstOrDefault();

                                    if (sub == null)
                                    {
                                        // A new sub-item starts at 1 and is recorded both on the
                                        // group entry and on the GroupUpdate.
                                        sub = cManageItems.createCopyManageItem(familia);
                                        sub.Cantidad = 1;
                                        gr.SubItems.Add(sub);
                                        item.items.Add(sub);
                                    }
                                    else
                                    {
                                        // The total across sub-items is capped at the member count
                                        // of this instance. For 3 members, two of type A and one
                                        // of type B, A is created at 1 and raised to 2 (total 2 <
                                        // 3), then B is created at 1.
                                        if (gr.SubItems.Sum(x => x.Cantidad) < ids.Count)
                                        {
                                            sub.Cantidad++;
                                        }
                                    }
                                }
                            }
                        };
                    }
                    // The group entry is appended after its members have been taken out of the
                    // per-type entries.
                    items.Add(gr);
                }

            }
            return items;
        }
        /// <summary>
        /// Rebuilds the groups list from the group types in App.Document. Each GroupUpdate carries
        /// the group's version stamp and, where the stamp is recognised, whether an update is
        /// available.
        /// </summary>
        private void BuscarGrupos()
        {
            // Cleared so that repeated analyses do not keep entries from earlier runs.
            groups.Clear();
            Document doc = App.Document;
            if (doc != null)
            {

                //Todas las instancias del documento
                List<GroupType> instanciasGrupo = new FilteredElementCollector(doc).OfClass(typeof(GroupType)).Cast<GroupType>().ToList();

                // Walks every group type, then each placed group of that type.
                foreach (var item in instanciasGrupo)
                {
                    foreach (Group gr in item.Groups)
                    {
                        bool exist = false;
                        // Deduplicates by the placed group's Name, so several instances that share
                        // a name produce one GroupUpdate.
                        foreach (GroupUpdate group in groups)
                        {
                            if (group.NameGroup == gr.Name)
                            {
                                exist = true;
                                break;
                            }
                        }
                        if (!exist)
                        {
                            GroupUpdate update = new GroupUpdate();
                            //Version
                            string md5 = ParametroCompartido.ObtenerValorComoString(gr.GroupType, NombreParametroCompartido.IxviRioGroupFile.ToString());
                            if (!string.IsNullOrEmpty(md5))
                            {
                                // The stamp is expected as three '_'-separated parts, and the
                                // first two are parsed as GUIDs. Guid.Parse throws if either part
                                // is not a GUID.
                                string[] datosMd5 = md5.Split(new string[] { "_"}, StringSplitOptions.None);
                                update.version = md5;
                                update.IdItem = datosMd5[1].ToString();
                                Guid IdManufacturer = Guid.Parse(datosMd5[0].ToString());
                                Guid IdItem = Guid.Parse(datosMd5[1].ToString());
                                string MD5 = datosMd5[2].ToString();

                                // When GroupManagement.ComprobarGrupo returns true for the stamp
                                // and its parts, the group is flagged for updating.
                                if (GroupManagement.ComprobarGrupo(md5, IdManufacturer, IdItem, MD5))
                                {
                                    update.actualizar = true;
                                }
                            }
                            else
                            {
                                // "NONUBE" marks a group without a stamp. SetGrupos does not split
                                // this value.
                                update.version = "NONUBE";
                            }

                            update.NameGroup = item.Name.ToString();
                            // The group type's id, which SetGrupos resolves back to the GroupType
                            // through the document.
                            update.element = item.Id;
                            update.items = new List<ManageItemsSub>();
                            groups.Add(update);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles one element that is not a plain FamilyInstance. It either adds the element to an
        /// existing entry keyed by category name + element name, or creates a new entry from its
        /// type's version stamp. It returns the element's UniqueId when the element passes the
        /// category checks, and an empty string otherwise.
        /// </summary>
        private string GetSystemFamily(Element element, Dictionary<string, ManageItems> instanciasIguales, AppCore app, ImageConverter converter)
        {
            string result = string.Empty;

            var etype = document.GetElement(element.GetTypeId()) as ElementType;

            // Accepts only elements whose type sits in a top-level model category that allows
            // subcategories. Other elements are not recorded.
            if (element.GetType() != typeof(FamilyInstance) &&
                      element.GetTypeId() != null &&
                      element.GetTypeId() != ElementId.InvalidElementId &&
                      etype.Category != null &&
                      etype.Category.CategoryType == CategoryType.Model &&
                      etype.Category.Parent == null &&
                      etype.Category.CanAddSubcategory)
            {
                // An element that is no longer valid passes the category checks but is not
                // recorded.
                if (element.IsValidObject)
                {

                    //Se comprueba si existen instancias iguales en el proyecto para agruparlas

                    //Se añade la instancia del lsitado 
                    if (instanciasIguales.ContainsKey(element.Category.Name + element.Name))
                    {
                        //Se incrementa el numero de instancias que hay en el proyecto
                        instanciasIguales[element.Category.Name + element.Name].Cantidad++;
                        // Each further element with the same category and name only raises the
                        // count and is added to the entry's element list.
                        instanciasIguales[element.Category.Name + element.Name].Elements.Add(element);

                        // A curtain panel or mullion with a host is also copied as a sub-item
                        // under its host's "category_name" identifier, so it is listed under the
                        // curtain wall that holds it.
                        if (element.Category.Id == element.Document.Settings.Categories[BuiltInCategory.OST_CurtainWallPanels].Id ||
                            element.Category.Id == element.Document.Settings.Categories[BuiltInCategory.OST_CurtainWallMullions].Id)
                        {
                            FamilyInstance famInst = element as FamilyInstance;
                            if (famInst != null)
                            {
                                if (famInst.Host != null)
                                {
                                    Element el = famInst.Host;
                                    ManageItemsSub manageItemsSub = cManageItems.createCopyManageItem(instanciasIguales[element.Category.Name + element.Name]);
                                    manageItemsSub.FamilyTypeIdentifier = el.Category.Name + "_" + el.Name;
                                    manageSubItems.Add(manageItemsSub);
                                }
                            }
                        }
                    }
                    else
                    {
                        bool comprobado = false;
                        // The version stamp is read from the type's IxviRioVersionFile shared
                        // parameter. An empty stamp means the type is treated as unstamped
                        // (comprobado true).
                        string version = ParametroCompartido.ObtenerValorComoString(etype, NombreParametroCompartido.IxviRioVersionFile.ToString());
                        if (string.IsNullOrEmpty(version))
                        {
                            comprobado = true;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(etype.Name))
                            {
                                // A cached result for "version_typeName" is reused. Otherwise the
                                // type is checked once and the result cached, so later elements of
                                // the same stamped type skip the check.
                                if (yaProcesadas != null && yaProcesadas.ContainsKey(version + "_" + etype.Name))
                                    yaProcesadas.TryGetValue(version + "_" + etype.Name, out comprobado);
                                else
                                {
                                    if (yaProcesadas == null)
                                        yaProcesadas = new Dictionary<string, bool>();
                                    comprobado = ComprobaryEliminarDatosDuplicadoFamilysistem(element, version);
                                    yaProcesadas.Add(version + "_" + etype.Name, comprobado);
                                }
                            }
                            else
                            {
                                // When the type name is empty, the cache key is the version alone.
                                if (yaProcesadas != null && yaProcesadas.ContainsKey(version))
                                    yaProcesadas.TryGetValue(version, out comprobado);
                                else
                                {
                                    if (yaProcesadas == null)
                                        yaProcesadas = new Dictionary<string, bool>();
                                    comprobado = ComprobaryEliminarDatosDuplicadoFamilysistem(element, version);
                                    yaProcesadas.Add(version, comprobado);
                                }
                            }

                        }
                        //Se comprueba si existe el parametracompartido versionixviRio para actualizarlo
                        var versionIxviRio = ParametroCompartido.ObtenerValorComoString(etype, NombreParametroCompartido.IxviRioVersionParameter.ToString());

                        ManageItems manage = null;

                        // comprobado is true for unstamped types and when the checker queued the
                        // type for parameter removal. Either way the entry gets an empty Version,
                        // which becomes "NONUBE" below.
                        if (comprobado)
                        {
                            manage = new ManageItems()
                            {
                                Cantidad = 1,
                                Category = element.Category.Name,
                                Family = element.Category.Name,
                                Type = element.Name,
                                IsSystemFamily = true,
                                LevelId = element.Id,
                                Elements = new List<Element>(),
                                Items = new List<ManageIndividualItems>(),
                                FamilyTypeIdentifier = etype.Category.Name + "_" + etype.Name,
                                SubItems = new List<ManageItemsSub>(),
                                Version = "",
                                Image = app.ByteArrayToBitmapImage2((byte[])converter.ConvertTo(etype.GetPreviewImage(new System.Drawing.Size(200, 200))
                                , typeof(byte[])), string.Empty),
                                ActualizarParametros = false
                            };
                        }
                        else
                        {
                            // Otherwise the entry keeps the stamp and VersionParameter, so it can
                            // be compared with the catalogue.
                            manage = new ManageItems()
                            {
                                Cantidad = 1,
                                Category = element.Category.Name,
                                Family = element.Category.Name,
                                Type = element.Name,
                                IsSystemFamily = true,
                                LevelId = element.Id,
                                Elements = new List<Element>(),
                                Items = new List<ManageIndividualItems>(),
                                FamilyTypeIdentifier = etype.Category.Name + "_" + etype.Name,
                                SubItems = new List<ManageItemsSub>(),
                                Version = version,
                                Image = app.ByteArrayToBitmapImage2((byte[])converter.ConvertTo(etype.GetPreviewImage(new System.Drawing.Size(200, 200))
                                , typeof(byte[])), string.Empty),
                                ActualizarParametros = false,
                                VersionParameter = versionIxviRio
                            };
                        }
                        // For stairs, the displayed type is taken from the name of the type
                        // element.
                        if (element is Autodesk.Revit.DB.Architecture.Stairs s)
                        {
                            var eltype = document.GetElement(element.GetTypeId());
                            if (eltype != null)
                                manage.Type = eltype.Name;
                        }

                        if (!string.IsNullOrEmpty(manage.Version) && manage.Version.Split('_').Length == 3)
                        {
                            var mfd = manage.Version.Split('_');
                            manage.IdManufacturer = mfd[0];
                            manage.IdItem = mfd[1];
                            manage.MD5 = mfd[2];
                        }
                        else
                        {
                            manage.Version = "NONUBE";
                        }

                        // A hosted curtain panel or mullion does not become its own entry. The
                        // count under its family-instance key (FamilyName + type name) is lowered
                        // by one, and the key is removed at zero. A copy is then stored as a
                        // sub-item of the host.
                        if (element.Category.Id == element.Document.Settings.Categories[BuiltInCategory.OST_CurtainWallPanels].Id ||
                            element.Category.Id == element.Document.Settings.Categories[BuiltInCategory.OST_CurtainWallMullions].Id)
                        {
                            FamilyInstance famInst = element as FamilyInstance;
                            if (famInst != null && famInst.Host != null)
                            {
                                instanciasIguales[famInst.Symbol.FamilyName + famInst.Symbol.Name].Cantidad--;
                                if (instanciasIguales[famInst.Symbol.FamilyName + famInst.Symbol.Name].Cantidad == 0)
                                {
                                    instanciasIguales.Remove(famInst.Symbol.FamilyName + famInst.Symbol.Name);
                                }
                                var el = famInst.Host;
                                ManageItemsSub manageItemsSub = cManageItems.createCopyManageItem(manage);
                                manageItemsSub.FamilyTypeIdentifier = el.Category.Name + "_" + el.Name;
                                manageSubItems.Add(manageItemsSub);
                            }
                            else
                            {
                                // Unhosted curtain panels or mullions, stair railings and all
                                // other elements are added under the category name + element name
                                // key.
                                instanciasIguales.Add(element.Category.Name + element.Name, manage);
                            }
                        }
                        else if (element.Category.Id == element.Document.Settings.Categories[BuiltInCategory.OST_StairsRailing].Id)
                        {
                            instanciasIguales.Add(element.Category.Name + element.Name, manage);
                        }
                        else
                        {
                            instanciasIguales.Add(element.Category.Name + element.Name, manage);
                        }

                        // The element is added to its own new entry, which already starts with
                        // Cantidad 1.
                        manage.Elements.Add(element);
                    }
                }
                result = element.UniqueId;
            }
            return result;
        }

        /// <summary>
        /// Handles one family instance. It either adds the instance to an existing entry keyed by
        /// FamilyName + type name, or creates a new entry from the symbol's version stamp. Nested
        /// instances become sub-items of their parent. It returns the instance's UniqueId, or an
        /// empty string if the instance is no longer valid.
        /// </summary>
        private string GetFamily(FamilyInstance item, Dictionary<string, ManageItems> instanciasIguales, AppCore app, ImageConverter converter)
        {
            string result = string.Empty;

            if (item.IsValidObject)
            {

                //Se comprueba si existen instancias iguales en el proyecto para agruparlas
                bool comprobado = false;
                //Se añade la instancia del lsitado 
                if (instanciasIguales.ContainsKey(item.Symbol.FamilyName + item.Symbol.Name))
                {
                    //Se incrementa el numero de instancias que hay en el proyecto
                    instanciasIguales[item.Symbol.FamilyName + item.Symbol.Name].Cantidad++;
                    // Each further instance of the same family and type only raises the count and
                    // is added to the entry's element list.
                    instanciasIguales[item.Symbol.FamilyName + item.Symbol.Name].Elements.Add(item);

                    //Si el elemento tiene padre se incluye como subelemento de la familia padre
                    if (item.SuperComponent != null)
                    {
                        FamilyInstance sup = item.SuperComponent as FamilyInstance;
                        ManageItemsSub manageItemsSub = cManageItems.createCopyManageItem(instanciasIguales[item.Symbol.FamilyName + item.Symbol.Name]);
                        manageItemsSub.FamilyTypeIdentifier = sup.Symbol.Family.Name + "_" + sup.Symbol.Name;
                        manageSubItems.Add(manageItemsSub);
                    }
                }
                else
                {
                    // The stamp is read from the symbol's IxviRioVersionFile parameter. The cache
                    // lookup that follows works as in GetSystemFamily, but with the
                    // family-instance checker.
                    string version = ParametroCompartido.ObtenerValorComoString(item.Symbol, NombreParametroCompartido.IxviRioVersionFile.ToString());
                    if (string.IsNullOrEmpty(version))
                    {
                        comprobado = true;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(item.Symbol.Name))
                        {
                            if (yaProcesadas != null && yaProcesadas.ContainsKey(version + "_" + item.Symbol.Name))
                                yaProcesadas.TryGetValue(version + "_" + item.Symbol.Name, out comprobado);
                            else
                            {
                                if (yaProcesadas == null)
                                    yaProcesadas = new Dictionary<string, bool>();
                                comprobado = ComprobaryEliminarDatosDuplicado(item, version);
                                yaProcesadas.Add(version + "_" + item.Symbol.Name, comprobado);
                            }

                        }
                        else
                        {
                            if (yaProcesadas != null && yaProcesadas.ContainsKey(version))
                                yaProcesadas.TryGetValue(version, out comprobado);
                            else
                            {
                                if (yaProcesadas == null)
                                    yaProcesadas = new Dictionary<string, bool>();
                                comprobado = ComprobaryEliminarDatosDuplicado(item, version);
                                yaProcesadas.Add(version, comprobado);
                            }

                        }
                    }

                    //Se comprueba si existe el parametracompartido versionixviRio para actualizarlo
                    var versionIxviRio = ParametroCompartido.ObtenerValorComoString(item.Symbol, NombreParametroCompartido.IxviRioVersionParameter.ToString());

                    bool actualizarMD5 = false;

                    ManageItems manage = null;

                    // Unstamped types, or types the checker queued for parameter removal, get
                    // Version "NONUBE" and no catalogue ids.
                    if (comprobado)
                    {
                        manage = new ManageItems()
                        {
                            Cantidad = 1,
                            Family = item.Symbol.FamilyName,
                            Type = item.Symbol.Name,
                            IsSystemFamily = false,
                            LevelId = item.Symbol.Id,
                            Elements = new List<Element>(),
                            Items = new List<ManageIndividualItems>(),
                            FamilyTypeIdentifier = item.Symbol.Family.Name + "_" + item.Symbol.Name,
                            SubItems = new List<ManageItemsSub>(),
                            Visibility = Visibility.Hidden,
                            Version = "NONUBE",
                            Image = app.ByteArrayToBitmapImage2((byte[])converter.ConvertTo(item.Symbol.GetPreviewImage(new System.Drawing.Size(200, 200))
                            , typeof(byte[])), string.Empty),
                            UniqueId = item.Symbol.Family.UniqueId.ToString(),
                            ActualizarParametros = false
                        };
                    }
                    else
                    {
                        // A stamped type's value is split on '_' into manufacturer, item and MD5,
                        // so at least three parts are expected.
                        var md5 = version.Split('_');
                        manage = new ManageItems()
                        {
                            Cantidad = 1,
                            Family = item.Symbol.FamilyName,
                            Type = item.Symbol.Name,
                            IsSystemFamily = false,
                            LevelId = item.Symbol.Id,
                            Elements = new List<Element>(),
                            Items = new List<ManageIndividualItems>(),
                            FamilyTypeIdentifier = item.Symbol.Family.Name + "_" + item.Symbol.Name,
                            SubItems = new List<ManageItemsSub>(),
                            Visibility = Visibility.Hidden,
                            Version = version,
                            IdManufacturer = md5[0],
                            IdItem = md5[1],
                            MD5 = md5[2],
                            Image = app.ByteArrayToBitmapImage2((byte[])converter.ConvertTo(item.Symbol.GetPreviewImage(new System.Drawing.Size(200, 200))
                            , typeof(byte[])), string.Empty),
                            UniqueId = item.Symbol.Family.UniqueId.ToString(),
                            ActualizarParametros = false,
                            VersionParameter = versionIxviRio,
                            ActualizarMD5 = actualizarMD5
                        };
                    }


                    //Si el elemento tiene padre se incluye como subelemento, si no se añade a la familia
                    if (item.SuperComponent != null)
                    {
                        FamilyInstance sup = item.SuperComponent as FamilyInstance;
                        ManageItemsSub manageItemsSub = cManageItems.createCopyManageItem(manage);
                        manageItemsSub.FamilyTypeIdentifier = sup.Symbol.Family.Name + "_" + sup.Symbol.Name;
                        manageSubItems.Add(manageItemsSub);
                    }
                    else if (!instanciasIguales.ContainsKey(item.Symbol.FamilyName + item.Symbol.Name))
                    {
                        instanciasIguales.Add(item.Symbol.FamilyName + item.Symbol.Name, manage);
                    }

                    // The instance is added to its own new entry, which already starts with
                    // Cantidad 1.
                    manage.Elements.Add(item);
                }

                result = item.UniqueId;
            }

            return result;
        }

        /// <summary>
        /// Returns true only when the stamped type is not found in UpdateBIM. In that case the
        /// instance is queued for parameter removal and "version_type" is recorded so that later
        /// calls for the same type return false. Quarovia items that need the special change are
        /// queued separately and return false.
        /// </summary>
        private bool ComprobaryEliminarDatosDuplicado(FamilyInstance item, string version)
        {
            //Comprobar que la versión del elemento del modelo que tiene el proyecto ya está actualizada 
            //y no necesita cambiarse
            if (string.IsNullOrEmpty(version))
            {
                return false;
            }
            // Splits the stamp into the family GUID, the type GUID and the MD5. Only the family
            // GUID is used here.
            AppCore.GetVersionData(version, out Guid idfamiliaSQL, out Guid idtipoSQL, out string MD5SQL);


            // For the Quarovia catalogue, a check on the family and type name sets the global
            // Variables.actualizarVersionEspecialAlrorio, which is overwritten on every such call.
            if (idfamiliaSQL == Variables.IdCatalogoQuarovia)
            {
                //Si es de quarovia debemos comprobar si es una familia especial
                Variables.actualizarVersionEspecialAlrorio = CambioFamiliasActualizar.ComprobarCambioEspecialAlrorio(item.Symbol.FamilyName, item.Symbol.Name);
                if (Variables.actualizarVersionEspecialAlrorio)
                {
                    // The element goes to the MDN removal list instead of the general one, and the
                    // type is not treated as checked.
                    Variables.ElementosParaEliminarParametrosMDN.Add(item); //Eliminar parametros de materialesixviRio y TimeMaterialsIxviRio
                    return false;
                }
            }
            // A type already recorded by an earlier call returns false without checking again.
            if (Variables.TiposExistentesCopiados.Contains(version + "_" + item.Symbol.Name))
            {
                return false;
            }
            if (!ParametroCompartido.ExisteTypoEnUpdateBIM(item, version))
            {
                Variables.ElementosParaEliminarParametros.Add(item);
                Variables.TiposExistentesCopiados.Add(version + "_" + item.Symbol.Name);
                return true;
            }
            return false;

        }

        /// <summary>
        /// System-family version of the check above. A missing type returns true and queues the
        /// element: Quarovia catalogue elements go to the MDN list and all others to the general
        /// list. "version_elementName" is recorded so the next call for the same name returns
        /// false.
        /// </summary>
        private bool ComprobaryEliminarDatosDuplicadoFamilysistem(Element elem, string version)
        {
            //Comprobar que la versión del elemento del modelo que tiene el proyecto ya está actualizada 
            //y no necesita cambiarse
            if (string.IsNullOrEmpty(version))
            {
                return false;
            }
            AppCore.GetVersionData(version, out Guid idfamiliaSQL, out Guid idtipoSQL, out string MD5SQL);

            // The recorded key uses the element's name, while GetSystemFamily caches results under
            // the type's name.
            if (Variables.TiposExistentesCopiados.Contains(version + "_" + elem.Name))
            {
                return false;
            }
            if (!ParametroCompartido.ExisteTypoEnUpdateBIM(elem, version))
            {
                try
                {
                    if (idfamiliaSQL == Variables.IdCatalogoQuarovia)
                    {
                        Variables.ElementosParaEliminarParametrosMDN.Add(elem);
                    }
                    else
                    {
                        Variables.ElementosParaEliminarParametros.Add(elem);
                    }
                    Variables.TiposExistentesCopiados.Add(version + "_" + elem.Name);
                    return true;
                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                return false;
            }
        }

        private bool ComprobaryEliminarDatosDuplicado(FamilyInstance item)
        {
            bool eliminados = false;

            Guid idfamiliaSQL = Guid.Empty;
            Guid idtipoSQL = Guid.Empty;
            string MD5SQL = string.Empty;
            string version = ParametroCompartido.ObtenerValorComoString(item.Symbol, NombreParametroCompartido.IxviRioVersionFile.ToString());
            if (!string.IsNullOrEmpty(version) && version.Split('_').Length == 3)
            {
                AppCore.GetVersionData(version, out idfamiliaSQL, out idtipoSQL, out MD5SQL);
            }

            return eliminados;
        }

        private void MyMethod(int i, int count)
        {
            this.Dispatcher.Invoke(() =>
            {
                // Converts a step count to a rounded percentage on the UI thread. For example, 3
                // of 8 gives 37.5, which rounds to 38. Render priority lets the text repaint
                // promptly.
                cambiarIndicador(Convert.ToInt32(Math.Round(Convert.ToDouble(i) / count * 100, 0)));
            }, System.Windows.Threading.DispatcherPriority.Render);
        }

        private void cambiarIndicador(int procentaje)
        {
            // After the user confirms closing, the label is no longer updated.
            if (!close)
            {
                txtExportar.Text = Conversion.Idioma("Procesando") + "... " + procentaje.ToString() + " %";
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Waits for the first ContentRendered on the window's presentation source, so the
            // analysis starts only after the window has been drawn.
            PresentationSource.FromVisual((System.Windows.Media.Visual)sender).ContentRendered += ContentRendered;
        }

        void ContentRendered(object sender, EventArgs e)
        {
            ((PresentationSource)sender).ContentRendered -= ContentRendered;
            // The handler unsubscribes itself first, so the analysis runs once even if content
            // renders again.
            InizializarDatos();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // When the analysis has not finished (DialogResult is not true), the user is asked to
            // confirm. Declining cancels the close.
            if (DialogResult != true)
            {
                if (Mensajes.PreguntarOKCancel(Conversion.Idioma("Esta seguro que desea cerrar el analizador de proyectos antes de finalizar el proceso?")))
                {
                    // Marks the run as interrupted, which stops the progress updates and the final
                    // assembly, and tells Window_Closed to close the owner.
                    close = true;
                }
                else
                {
                    e.Cancel = true;
                }
            }

        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // After an interrupted run, an owner of type ElementControl2 is closed as well.
            if (close)
            {
                if (Owner.GetType() == typeof(ElementControl2))
                {
                    (Owner as ElementControl2).Close();
                }
            }
        }
    }
}
