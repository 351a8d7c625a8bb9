/*
 * Builds the detail band of the ElementControl2 window and sorts family versions by the state of
 * their catalogue entries. mostrarBanda takes the record selected in grdArchivos and shows its
 * image. It fills grdTipos with the types of its family, and fills grdDetalles with one level and
 * room entry per placed element. grdArchivos_CellsInViewChanged restores the saved scroll offset
 * after a reload, brings the selected record into view once, fills missing manufacturer images and
 * recolours the visible records. comprobarVersion splits a "manufacturer_item_md5" version string
 * and, after a catalogue lookup, adds it to the shared obsoletos, versionActualizar,
 * versionActualizarParametros or versionNormal lists.
 */
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Core.RevitUtils;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using IxviRio.UpdateBIM.Revit.Downloads;
using IxviRio.UpdateBIM.Revit.Groups;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Application = Autodesk.Revit.ApplicationServices.Application;
using ElementType = Autodesk.Revit.DB.ElementType;

namespace IxviRio.UpdateBIM.Revit {
    /// <summary>
    /// Lógica de interacción para ElementControl2.xaml
    /// </summary>
    public partial class ElementControl2 : Window {
        #region Methods
        /// <summary>
        /// Rebuilds the band below the files grid for the first selected record. The band is shown
        /// only when that record has a BitmapImage, a LevelId and both Items and Elements lists.
        /// Types come from the catalogue when the family carries the shared version parameter, and
        /// from the open document when it does not. Details are computed only when the record's
        /// Items list is empty; otherwise the stored items are pruned to elements that still exist.
        /// </summary>
        private void mostrarBanda() {
            // Clears the types grid first so an old list does not stay visible when no types are
            // found for the new selection.
            grdTipos.DataSource = null;
            // Row 3 starts at a fixed 100 pixels and is widened further down only when a types
            // list gets bound.
            grdPrincipal.RowDefinitions[3].Height = new GridLength(100);
            imagen.Visibility = Visibility.Visible;
            columnAuxiliar.Width = new GridLength(250);
            if (grdArchivos.SelectedItems != null && grdArchivos.SelectedItems.Records.Count > 0) {
                DataRecord r = grdArchivos.SelectedItems.Records[0] as DataRecord;
                if (r.Cells["Image"].Value != null && r.Cells["Image"].Value.GetType() == typeof(BitmapImage) && r.Cells["LevelId"].Value != null) {

                    imagen.Source = r.Cells["Image"].Value as System.Windows.Media.Imaging.BitmapImage;
                    if (r.Cells.Count > 11 && r.Cells["Items"].Value != null && r.Cells["Elements"].Value != null) {
                        List<ManageIndividualItems> detalles = r.Cells["Items"].Value as List<ManageIndividualItems>;
                        List<Element> elements = r.Cells["Elements"].Value as List<Element>;
                        // Only the first element's runtime type is checked here. The loop below
                        // casts every element to FamilyInstance.
                        if (elements.Count > 0 && !Convert.ToBoolean(r.Cells["IsSystemFamily"].Value) && elements[0].GetType() == typeof(FamilyInstance)) {
                            foreach (FamilyInstance element in elements) {
                                // The loop ends at the break below after the first valid instance,
                                // so the types list comes from one instance only.
                                if (element != null && element.IsValidObject) {
                                    // The parameter value is read as "manufacturer_item_…": index
                                    // 0 is the manufacturer Guid and index 1 the item Guid, the
                                    // same order comprobarVersion uses.
                                    string idItemManufacturer = element.Symbol.ObtenerValorComoString(NombreParametroCompartido.IxviRioVersionFile.ToString());

                                    bool IsObsoleto = false;
                                    if (!string.IsNullOrEmpty(idItemManufacturer)) {
                                        string sql = $"SELECT Id FROM FamilyItem WHERE Usetxt = 1 AND Id = '{Guid.Parse(idItemManufacturer.Split('_')[1].ToString())}'";
                                        System.Data.DataTable dt = new System.Data.DataTable();
                                        dt = Conexiones.ConsultaSql(sql);
                                        if (dt != null && dt.Rows.Count > 0) {
                                            IsObsoleto = true;
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(idItemManufacturer)) {
                                        Guid idItem = Guid.Parse(idItemManufacturer.Split('_')[1] ?? "");
                                        Guid idManufacturer = Guid.Parse(idItemManufacturer.Split('_')[0] ?? "");
                                        List<ManageFamilyTypes> manageFamilyTypes;
                                        // SelectTipos returns whether the lookup succeeded and
                                        // gives the type list through the out parameter. Only the
                                        // type names are bound to the grid.
                                        if (cManageFamilyItem.SelectTipos(out manageFamilyTypes, idItem, idManufacturer)) {
                                            grdTipos.DataSource = manageFamilyTypes.Select(n => new { Name = n.TiposName }).ToList();
                                        }
                                    }
                                    else {
                                        // Without a version parameter, the types are every
                                        // FamilySymbol of the instance's family in the document,
                                        // sorted by name.
                                        var elementTypes = new FilteredElementCollector(document)
                                           .WherePasses(new FamilySymbolFilter(element.Symbol.Family.Id))
                                           .OrderBy(elem => elem.Name)
                                           .ToList();
                                        grdTipos.DataSource = elementTypes.Select(n => new { Name = n.Name }).ToList();
                                    }
                                    if (grdTipos.DataSource != null) {
                                        // A bound types list switches row 3 from 100 pixels to a
                                        // proportional 35* share of the grid.
                                        grdPrincipal.RowDefinitions[3].Height = new GridLength(35, GridUnitType.Star);
                                    }
                                    break;
                                }
                            }
                        }
                        // An empty detalles list means the record has not been broken down yet.
                        // Each element is added to it through setFamilyItemIndividual as level
                        // name, room name, room id and element id.
                        if (detalles.Count == 0) {
                            // All levels are loaded once so each element's LevelId can be turned
                            // into a name. A LevelId that matches no level gives a null name.
                            var levels = new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Levels).OfClass(typeof(Level)).Cast<Level>().ToList();
                            // The boolean in cell index 9 picks between room lookup and level-only
                            // entries for the elements.
                            if (!Convert.ToBoolean(r.Cells[9].Value)) {
                                foreach (var item in elements) {
                                    // Elements other than FamilyInstance are placed through the
                                    // room at their location point. Elements without a
                                    // LocationPoint, or with no room there, get "-" as room and 0
                                    // as room id.
                                    if (item.GetType() != typeof(FamilyInstance)) {
                                        if (item.LevelId != null && item.LevelId.IntegerValue != -1) {
                                            LocationPoint point = item.Location as LocationPoint;
                                            if (point != null) {
                                                Room spatialElement = document.GetRoomAtPoint(point.Point);
                                                if (spatialElement != null && spatialElement.IsValidObject) {
                                                    string levelName = levels.Where(elem => (int)elem.Id.IntegerValue == (int)item.LevelId.IntegerValue).Select(elem => elem.Name).FirstOrDefault();
                                                    setFamilyItemIndividual(levelName, spatialElement.Name, (int)spatialElement.Id.IntegerValue, item.Id, detalles);
                                                }
                                                else {
                                                    string levelName = levels.Where(elem => (int)elem.Id.IntegerValue == (int)item.LevelId.IntegerValue).Select(elem => elem.Name).FirstOrDefault();
                                                    setFamilyItemIndividual(levelName, "-", 0, item.Id, detalles);
                                                }
                                            }
                                            else {
                                                string levelName = levels.Where(elem => (int)elem.Id.IntegerValue == (int)item.LevelId.IntegerValue).Select(elem => elem.Name).FirstOrDefault();
                                                setFamilyItemIndividual(levelName, "-", 0, item.Id, detalles);
                                            }
                                        }
                                        else if (item.LevelId != null && item.LevelId.IntegerValue == -1) {
                                            setFamilyItemIndividual("-", "-", 0, item.Id, detalles);
                                        }
                                    }
                                    if (item.GetType() == typeof(FamilyInstance)) {
                                        FamilyInstance familyInstance = item as FamilyInstance;
                                        Room spatialElement = null;
                                        if (familyInstance != null && familyInstance.IsValidObject) {
                                            // For family instances the room is tried in this
                                            // order: RevitViews.DetermineRoom, then ToRoom, then
                                            // the room at the location point, then a geometric
                                            // test against every spatial element on the same
                                            // level. If none of these matches, the room is "-".
                                            spatialElement = RevitViews.DetermineRoom(familyInstance);
                                        }
                                        try {
                                            if (familyInstance.LevelId != null && familyInstance.LevelId.IntegerValue != -1 && spatialElement != null) {
                                                string levelName = levels.Where(elem => (int)elem.Id.IntegerValue == (int)familyInstance.LevelId.IntegerValue).Select(elem => elem.Name).FirstOrDefault();
                                                setFamilyItemIndividual(levelName, spatialElement.Name, (int)spatialElement.Id.IntegerValue, familyInstance.Id, detalles);
                                            }
                                            else if (familyInstance.LevelId != null && familyInstance.LevelId.IntegerValue != -1 && spatialElement == null) {
                                                var fromRoom = familyInstance.ToRoom;
                                                if (fromRoom != null && fromRoom.IsValidObject) {
                                                    string levelName = levels.Where(elem => (int)elem.Id.IntegerValue == (int)familyInstance.LevelId.IntegerValue).Select(elem => elem.Name).FirstOrDefault();
                                                    setFamilyItemIndividual(levelName, fromRoom.Name, (int)fromRoom.Id.IntegerValue, familyInstance.Id, detalles);
                                                }
                                                else {
                                                    LocationPoint point = familyInstance.Location as LocationPoint;
                                                    if (point != null) {
                                                        fromRoom = document.GetRoomAtPoint(point.Point);
                                                        if (fromRoom != null && fromRoom.IsValidObject) {
                                                            string levelName = levels.Where(elem => (int)elem.Id.IntegerValue == (int)familyInstance.LevelId.IntegerValue).Select(elem => elem.Name).FirstOrDefault();
                                                            setFamilyItemIndividual(levelName, fromRoom.Name, (int)fromRoom.Id.IntegerValue, familyInstance.Id, detalles);
                                                        }
                                                        else {
                                                            // encontrado stops both the geometry loop and the
                                                            // room loop as soon as IsPointInSolid reports that
                                                            // the instance's point lies inside a room solid.
                                                            bool encontrado = false;
                                                            UIApplication uiapp = new UIApplication(document.Application);
                                                            Options opt = uiapp.Application.Create.NewGeometryOptions();
                                                            opt.ComputeReferences = true;
                                                            // Only spatial elements on the instance's own level
                                                            // are tested, which keeps the geometric search to
                                                            // one floor.
                                                            var roomsLevel = new FilteredElementCollector(document).OfClass(typeof(SpatialElement)).WherePasses(new ElementLevelFilter(familyInstance.LevelId)).ToList();
                                                            foreach (var room in roomsLevel) {
                                                                if (!encontrado) {
                                                                    GeometryElement ge = room.get_Geometry(opt);
                                                                    if (ge != null) {
                                                                        foreach (GeometryObject obj in ge) {
                                                                            Solid solido = obj as Solid;
                                                                            if ((solido != null && (solido.Faces.Size == 0)) || (solido.Edges.Size != 0)) {
                                                                                encontrado = IsPointInSolid(solido, point.Point);
                                                                                if (encontrado) {
                                                                                    string levelName = levels.Where(elem => (int)elem.Id.IntegerValue == (int)familyInstance.LevelId.IntegerValue).Select(elem => elem.Name).FirstOrDefault();
                                                                                    setFamilyItemIndividual(levelName, room.Name, (int)room.Id.IntegerValue, familyInstance.Id, detalles);
                                                                                    break;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else {
                                                                    break;
                                                                }
                                                            }
                                                            // No room solid contained the point, so the entry
                                                            // keeps the level name with "-" and 0 for the room.
                                                            if (!encontrado) {
                                                                string levelName = levels.Where(elem => (int)elem.Id.IntegerValue == (int)familyInstance.LevelId.IntegerValue).Select(elem => elem.Name).FirstOrDefault();
                                                                setFamilyItemIndividual(levelName, "-", 0, familyInstance.Id, detalles);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else if (familyInstance.LevelId != null && familyInstance.LevelId.IntegerValue == -1) {
                                                if (familyInstance.Host != null && !string.IsNullOrEmpty(familyInstance.Host.Name)) {
                                                    setFamilyItemIndividual(familyInstance.Host.Name, "-", 0, familyInstance.Id, detalles);
                                                }
                                                else {
                                                    setFamilyItemIndividual("-", "-", 0, familyInstance.Id, detalles);
                                                }
                                            }
                                        }
                                        catch (Exception) {
                                            if (familyInstance.LevelId != null && familyInstance.LevelId.IntegerValue == -1) {
                                                setFamilyItemIndividual("-", "-", 0, familyInstance.Id, detalles);
                                            }
                                            else if (familyInstance.LevelId != null && familyInstance.LevelId.IntegerValue != -1) {
                                                string levelName = levels.Where(elem => (int)elem.Id.IntegerValue == (int)familyInstance.LevelId.IntegerValue).Select(elem => elem.Name).FirstOrDefault();
                                                setFamilyItemIndividual(levelName, "-", 0, familyInstance.Id, detalles);
                                            }
                                        }
                                    }
                                }
                            }
                            else {
                                // IsRailing turns true after the first railing whose host exists
                                // and is valid. From then on, later elements with no level that
                                // are not railings get no entry.
                                bool IsRailing = false;
                                foreach (var item in elements) {
                                    if (item.LevelId != null && item.LevelId.IntegerValue != -1) {
                                        string levelName = levels.Where(elem => (int)elem.Id.IntegerValue == (int)item.LevelId.IntegerValue).Select(elem => elem.Name).FirstOrDefault();
                                        setFamilyItemIndividual(levelName, "-", 0, item.Id, detalles);
                                    }
                                    else if (item.GetType() == typeof(Railing)) {
                                        Railing railing = item as Railing;
                                        if (railing.HasHost) {
                                            Element host = document.GetElement(railing.HostId);
                                            if (host != null && host.IsValidObject) {
                                                IsRailing = true;
                                                setFamilyItemIndividual(host.Name.ToString(), "-", 0, item.Id, detalles);
                                            }
                                        }
                                    }
                                    else if (!IsRailing) {
                                        setFamilyItemIndividual("-", "-", 0, item.Id, detalles);
                                    }
                                }
                            }

                        }
                        else {
                            // Existing items keep only the element UniqueIds that are still valid,
                            // and each item's Cantidad is reset to that count. Example: items left
                            // with 3 and 2 ids give Cantidad 3 and 2, and the parent row gets 5.
                            int cantidad = 0;
                            foreach (var item in detalles) {
                                item.UniqueId = GetOnlyValidObjecs(item.UniqueId);
                                item.Cantidad = item.UniqueId.Count;
                                cantidad += item.UniqueId.Count;
                            }
                            (r.DataItem as ManageItems).Cantidad = cantidad;
                            // RefreshCellValues pushes the new Cantidad of the ManageItems row
                            // into the files grid cells.
                            r.RefreshCellValues();
                        }

                        // Details are bound sorted by level name, so entries of one level appear
                        // together.
                        grdDetalles.DataSource = detalles.OrderBy(elem => elem.LevelName);
                        PintarCeldas(r);
                    }
                }
            }
        }
        /// <summary>
        /// Runs whenever the set of visible records changes. It handles scroll restoration,
        /// selection visibility, lazy manufacturer images and cell colouring.
        /// </summary>
        private void grdArchivos_CellsInViewChanged(object sender, CellsInViewChangedEventArgs e) {
            // After a reload the grid can jump back to offset 0. When recargar is set and a saved
            // offset exists, the saved offset is put back.
            if (scrollPosition != 0 && grdArchivos.ScrollInfo != null && grdArchivos.ScrollInfo.VerticalOffset == 0 && recargar) {
                grdArchivos.ScrollInfo.SetVerticalOffset(scrollPosition);
            }
            if (grdArchivos.ScrollInfo != null) {
                // The current offset is saved on every call, so the next reload can restore it.
                scrollPosition = grdArchivos.ScrollInfo.VerticalOffset;
            }

            // recargar is cleared after the selected record has been brought into view, so this
            // and the restore above happen once per reload.
            if (recargar && grdArchivos.SelectedItems.Records.Count == 1) {
                DataRecord r = grdArchivos.SelectedItems.Records[0] as DataRecord;
                if (!grdArchivos.GetRecordsInView(true).Contains(r)) {
                    grdArchivos.BringRecordIntoView(r);
                }
                recargar = false;
            }
            if (e.CurrentCellsInView.Count > 0) {
                for (int i = 0; i < e.CurrentCellsInView.Count; i++) {
                    if (e.CurrentCellsInView[i].Records.Count > 0) {
                        for (int j = 0; j < e.CurrentCellsInView[i].Records.Count; j++) {
                            DataRecord r = e.CurrentCellsInView[i].Records[j];
                            // Only records with a non-empty Version other than "NONUBE" (compared
                            // in upper case) can get a manufacturer image.
                            if (r.Cells.Count > 8 && r.Cells["Version"].Value != null && !string.IsNullOrEmpty(r.Cells["Version"].Value.ToString()) && r.Cells["Version"].Value.ToString().ToUpper() != "NONUBE") {
                                // Cell 13 is filled only while it is still null, and only when
                                // manufacturers are loaded and cell 7 has a value. A filled image
                                // therefore is not looked up again on later scrolls.
                                if (r.Cells.Count > 13 && r.Cells[13] != null && r.Cells[13].Value == null && manufacturers.Count > 0 && r.Cells[7].Value != null) {
                                    // The manufacturer is matched by comparing Guid strings with
                                    // the record's IdManufacturer cell. The first match supplies
                                    // the image.
                                    List<IxviRio.UpdateBIM.Manage.Model.ManageManufacturer> manufactureres = manufacturers.Where(m => m.Id.ToString() == r.Cells["IdManufacturer"].Value.ToString()).ToList();
                                    if (manufactureres != null && manufactureres.Count > 0) {
                                        r.Cells[13].Value = manufactureres[0].Image;
                                    }
                                }
                            }
                            // Every visible record is recoloured, including those skipped by the
                            // image checks above.
                            PintarCeldas(r);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// version must hold at least three '_' separated parts, read as manufacturer Guid, item
        /// Guid and MD5. Keys written to the shared lists are the version, or the version plus "_"
        /// plus NombreTipo when a type name is given. Example: version "m_i_h" with type "T" is
        /// keyed "m_i_h_T".
        /// </summary>
        async Task comprobarVersion(UIApplication uiapp, string version, bool IsGroup, string NombreTipo, int idElemento, bool ActualizarParametros) {
            string[] versionSplit = version.Split('_');
            Guid idManufacturer = Guid.Parse(versionSplit[0]);
            Guid idItem = Guid.Parse(versionSplit[1]);
            string md5 = versionSplit[2];
            List<ManageFamilyItem> manageFamilyItems;
            // The boolean result of Select is not used. Only the out list decides the outcome.
            cManageFamilyItem.Select(out manageFamilyItems, idItem, idManufacturer, false, false, new List<Guid>(), Guid.Empty, null);
            // Groups skip the missing-item check; a group with no catalogue entry is left as it is.
            if (!IsGroup && ((manageFamilyItems == null) || (manageFamilyItems != null && manageFamilyItems.Count == 0))) {
                if (!string.IsNullOrEmpty(NombreTipo)) {
                    obsoletos.Add(version + "_" + NombreTipo);
                }
                else {
                    obsoletos.Add(version);
                }
            }
            else if (manageFamilyItems == null || manageFamilyItems.Count == 0) {
                // Reached only for groups with no catalogue entry. Nothing is added to any list.
                return;
            }
            else {
                ManageFamilyItem manageFamilyItem = manageFamilyItems[0];
                // A catalogue entry marked obsolete is listed as obsolete and not checked further
                // for updates.
                if (manageFamilyItem.IsObsoleto) {
                    if (!string.IsNullOrEmpty(NombreTipo)) {
                        obsoletos.Add(version + "_" + NombreTipo);
                    }
                    else {
                        obsoletos.Add(version);
                    }
                    return;
                }

                // A different MD5 in the catalogue means the stored family content changed, so the
                // version is queued for update. Contains checks keep each key queued once.
                if (manageFamilyItem.MD5 != md5) {
                    if (!string.IsNullOrEmpty(NombreTipo)) {
                        if (!versionActualizar.Contains(version + "_" + NombreTipo)) {
                            versionActualizar.Add(version + "_" + NombreTipo);
                        }
                    }
                    else {
                        if (!manageFamilyItem.IsGroup && !versionActualizar.Contains(version)) {
                            versionActualizar.Add(version);
                        }
                        // A group without a type name is queued under the "_IxviRioGROUP" suffix,
                        // so its key differs from the key used for plain families.
                        if (manageFamilyItem.IsGroup && !versionActualizar.Contains(version + "_IxviRioGROUP")) {
                            versionActualizar.Add(version + "_IxviRioGROUP");
                        }
                    }

                    // The flag is set on the fetched catalogue object, which is not kept after
                    // this method returns. Here it only steers the versionNormal check below.
                    manageFamilyItem.ActualizarMD5 = true;

                    // The first group in groups with this exact version string is marked for
                    // update along with the family.
                    var grp = groups.Where(x => x.version == version).FirstOrDefault();
                    if (grp != null) {
                        grp.actualizar = true;
                    }
                }
                else {
                    manageFamilyItem.ActualizarMD5 = false;
                }
                // The parameter-update key always appends "_" plus NombreTipo, so an empty type
                // name gives a key ending in "_" ("m_i_h_"). This key differs from the bare key
                // used in versionActualizar.
                if (ActualizarParametros) {
                    if (!versionActualizarParametros.Contains(version + "_" + NombreTipo)) {
                        versionActualizarParametros.Add(version + "_" + NombreTipo);
                    }
                    manageFamilyItem.ActualizarParametros = true;
                }
                else {
                    manageFamilyItem.ActualizarParametros = false;
                }

                if (manageFamilyItem.ActualizarMD5 || manageFamilyItem.ActualizarParametros) {

                }
                else {
                    // Only versions that need neither a content update nor a parameter update are
                    // recorded as normal.
                    if (!string.IsNullOrEmpty(NombreTipo)) {
                        versionNormal.Add(version + "_" + NombreTipo);
                    }
                    else {
                        versionNormal.Add(version);
                    }
                }
            }
        }
        #endregion
    }
}
