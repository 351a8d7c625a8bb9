/*
 * Code-behind for a WPF window that shows rows in grdArchivos and checks placed Revit families
 * against records fetched through cManageFamilyItem. When a row is selected, mostrarBanda shows
 * the row's image and fills grdTipos with type names, taken either from cManageFamilyItem or from
 * the open document. It also passes each of the row's elements to setFamilyItemIndividual with a
 * level and room name, and binds the result to grdDetalles. The cells-in-view handler restores the
 * scroll position after a reload, fills in a manufacturer image for each visible row and repaints
 * its cells. comprobarVersion parses a version string and adds it to the shared lists obsoletos,
 * versionActualizar, versionActualizarParametros or versionNormal, which persist across calls.
 */
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Core.RevitUtils;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using IxviRio.UpdateBIM.Revit.Groups;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using Button = System.Windows.Controls.Button;
using Element = Autodesk.Revit.DB.Element;
using ElementSet = Autodesk.Revit.DB.ElementSet;
using File = System.IO.File;
using Grid = System.Windows.Controls.Grid;
using Image = System.Windows.Controls.Image;
using Path = System.IO.Path;
using TextBox = System.Windows.Controls.TextBox;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Lógica de interacción para ElementControl2.xaml
    /// </summary>
    public partial class ElementControl2 : Window


    {
        #region Propiedades
        #endregion


        #region Metodos
        /// <summary>
        /// Rebuilds the lower panel from the first selected row of grdArchivos. It first resets the
        /// panel to its defaults. Only if the row has a BitmapImage and a LevelId does it show the
        /// image, fill grdTipos, build or prune the row's Items list, bind grdDetalles and repaint
        /// the row. The Items list is the row's own cell value, so changes to it stay with the row.
        /// </summary>
        private void mostrarBanda()
        {
            // Clearing the types grid first means a row that matches none of the branches below
            // shows an empty grid instead of the previous row's types.
            grdTipos.DataSource = null;
            // Row 3 starts at a fixed 100 pixels and is switched to a proportional height further
            // down only when a type list gets bound.
            grdPrincipal.RowDefinitions[3].Height = new GridLength(100, GridUnitType.Pixel);
            imagen.Visibility = Visibility.Visible;
            columnAuxiliar.Width = new GridLength(250, GridUnitType.Pixel);

            // Only the first selected record is used, even when several are selected.
            if (grdArchivos.SelectedItems != null && grdArchivos.SelectedItems.Records.Count > 0)
            {
                DataRecord record = grdArchivos.SelectedItems.Records[0] as DataRecord;

                // Rows without a BitmapImage value or without a LevelId leave the panel in its
                // reset state, with no image source set.
                if (record.Cells["Image"].Value != null && record.Cells["Image"].Value.GetType() == typeof(BitmapImage)
                    && record.Cells["LevelId"].Value != null)
                {
                    ////Imagen
                    imagen.Source = record.Cells["Image"].Value as BitmapImage;

                    //////Lista Tipos
                    if (record.Cells.Count > 11 && record.Cells["Items"].Value != null && record.Cells["Elements"].Value != null)
                    {

                        // Items holds the entries shown in grdDetalles, and Elements holds the
                        // Revit elements behind the row; both are read straight from the row's
                        // cells.
                        List<ManageIndividualItems> items = record.Cells["Items"].Value as List<ManageIndividualItems>;

                        List<Element> elements = record.Cells["Elements"].Value as List<Element>;

                        // The type list is built only for non-system families whose first element
                        // is exactly FamilyInstance, because GetType equality does not match
                        // subclasses.
                        if (elements.Count > 0 && !Convert.ToBoolean(record.Cells["IsSystemFamily"].Value) && elements[0].GetType() == typeof(FamilyInstance))
                        {
                            //Solo para los modelos BIM
                            foreach (FamilyInstance item in elements)
                            {
                                // Invalid or deleted instances are skipped, and the break below
                                // stops after the first valid one, so the type list reflects only
                                // that instance's family.
                                if (item != null && item.IsValidObject)
                                {

                                    // Reads the shared version parameter from the instance's type.
                                    // A non-empty value is split on '_' below, so it must hold at
                                    // least two Guid parts or Guid.Parse throws.
                                    string version = IxviRio.UpdateBIM.Core.ParametroCompartido.ObtenerValorComoString(item.Symbol, IxviRio.UpdateBIM.Core.NombreParametroCompartido.IxviRioVersionFile.ToString());

                                    if (!String.IsNullOrEmpty(version))
                                    {
                                        string consulta = "SELECT Id FROM FamilyItem WHERE Usetxt = 1 AND Id = '" + (System.Guid.Parse(version.Split('_')[1])).ToString() + "'";
                                        System.Data.DataTable resultadoconsulta = new System.Data.DataTable();
                                        resultadoconsulta = IxviRio.UpdateBIM.Core.Conexiones.ConsultaSql(consulta);
                                        if (resultadoconsulta != null)
                                        {
                                            var conteo = resultadoconsulta.Rows.Count;
                                        }

                                    }

                                    
                                    if (!String.IsNullOrEmpty(version))
                                    {
                                        // Example: a value "F_I_H" gives idItem from "I" and
                                        // idFamilyItem from "F"; the third part is not used here.
                                        Guid idItem = System.Guid.Parse(version.Split('_')[1]);
                                        Guid idFamilyItem = System.Guid.Parse(version.Split('_')[0]);
                                        
                                        List<ManageFamilyTypes> manages;

                                        // When SelectTipos returns false, grdTipos keeps the null
                                        // set at the top of the method and row 3 stays at 100
                                        // pixels.
                                        if (cManageFamilyItem.SelectTipos(out manages, idItem, idFamilyItem))
                                            grdTipos.DataSource = manages.Select(n => new { Nombre = n.TiposName }).ToList();
                                    }
                                    else
                                    {
                                        // Without a version, the types come from the open
                                        // document: every FamilySymbol of this instance's family,
                                        // sorted by name.
                                        List<Element> lista = new FilteredElementCollector(document).WherePasses(new FamilySymbolFilter(item.Symbol.Family.Id)).OrderBy(elem => elem.Name).ToList();

                                        grdTipos.DataSource = lista.Select(n => new { Nombre = n.Name }).ToList();
                                    }
                                    
                                    // This branch always binds a list, even an empty one, whenever
                                    // the else path ran; the row then grows to a 35-star share of
                                    // the layout.
                                    if (grdTipos.DataSource != null)
                                    {
                                        grdPrincipal.RowDefinitions[3].Height = new GridLength(35, GridUnitType.Star);
                                    }
                                    break;
                                }
                            }
                        }

                        //Individual Items
                        if (items.Count == 0)
                        {
                            // Levels are collected once per call and matched by IntegerValue. A
                            // LevelId that is not among them gives a null level name from
                            // FirstOrDefault.
                            List<Level> levels = new FilteredElementCollector(document)
                                .OfCategory(BuiltInCategory.OST_Levels).OfClass(typeof(Level)).Cast<Level>().ToList();

                            //archivs de modelo
                            if (!Convert.ToBoolean(record.Cells[9].Value))
                            {
                                // This is the model-file path, chosen when cell 9 is false. The
                                // string "-" and room id 0 are passed whenever no room or level is
                                // found.
                                foreach (Element item in elements)
                                {
                                    // Elements that are not exactly FamilyInstance are placed
                                    // using their location point. Such elements with a null
                                    // LevelId are not added at all.
                                    if (!(item.GetType() == typeof(FamilyInstance)))
                                    {
                                        // IntegerValue -1 is ElementId.InvalidElementId, which
                                        // here means the element has no associated level.
                                        if (item.LevelId != null && item.LevelId.IntegerValue != -1)
                                        {
                                            LocationPoint lp = item.Location as LocationPoint;
                                            if (lp != null)
                                            {
                                                // GetRoomAtPoint uses only the insertion point, so
                                                // elements located by a curve rather than a
                                                // LocationPoint take the else branch and get "-" as
                                                // their room.
                                                Room room = document.GetRoomAtPoint(lp.Point);
                                                if (room != null && room.IsValidObject)
                                                {
                                                    string nameLevels = levels.Where(elem => elem.Id.IntegerValue == item.LevelId.IntegerValue)
                                                        .Select(elem => elem.Name).FirstOrDefault();
                                                    setFamilyItemIndividual(nameLevels, room.Name, room.Id.IntegerValue, item.Id, items);
                                                }
                                                else
                                                {
                                                    string nameLevels = levels.Where(elem => elem.Id.IntegerValue == item.LevelId.IntegerValue)
                                                        .Select(elem => elem.Name).FirstOrDefault();
                                                    setFamilyItemIndividual(nameLevels, "-", 0, item.Id, items);
                                                }
                                            }
                                            else
                                            {
                                                string nameLevels = levels.Where(elem => elem.Id.IntegerValue == item.LevelId.IntegerValue)
                                                    .Select(elem => elem.Name).FirstOrDefault();
                                                setFamilyItemIndividual(nameLevels, "-", 0, item.Id, items);
                                            }
                                        }
                                        else if (item.LevelId != null && item.LevelId.IntegerValue == -1)
                                        {
                                            setFamilyItemIndividual("-", "-", 0, item.Id, items);
                                        }
                                    }

                                    //asignar individual.
                                    if (item.GetType() == typeof(FamilyInstance))
                                    {
                                        FamilyInstance instFam = item as FamilyInstance;

                                        Room intRoom = null;

                                        if (instFam != null && instFam.IsValidObject)
                                        {
                                            // DetermineRoom is tried first. The fallbacks below
                                            // (ToRoom, the room at the point, then a solid
                                            // containment test) run only when it returns null.
                                            intRoom = IxviRio.UpdateBIM.Core.RevitUtils.RevitViews.DetermineRoom(instFam);

                                        }

                                        // An exception anywhere in the room lookup goes to the
                                        // catch, which still adds the instance, by its level
                                        // alone.
                                        try
                                        {
                                            //Añadir si contiene nivel y una habitación
                                            if (instFam.LevelId != null && instFam.LevelId.IntegerValue != -1 && intRoom != null)
                                            {
                                                string nameLevels = levels.Where(elem => elem.Id.IntegerValue == instFam.LevelId.IntegerValue)
                                                    .Select(elem => elem.Name).FirstOrDefault();
                                                setFamilyItemIndividual(nameLevels, intRoom.Name, intRoom.Id.IntegerValue, instFam.Id, items);

                                            }
                                            //Añadir si contiene nivel y no una habitación
                                            else if (instFam.LevelId != null && instFam.LevelId.IntegerValue != -1 && intRoom == null)
                                            {
                                                //Solo cogemos la habitación si están encima de las puertas o ventanas
                                                Room hospedante = instFam.ToRoom;
                                                // ToRoom is the room on the "to" side of a door or
                                                // window. When it is null or invalid, the insertion
                                                // point is tried next.
                                                if (hospedante != null && hospedante.IsValidObject)
                                                {
                                                    string nameLevels = levels.Where(elem => elem.Id.IntegerValue == instFam.LevelId.IntegerValue)
                                                    .Select(elem => elem.Name).FirstOrDefault();
                                                    setFamilyItemIndividual(nameLevels, hospedante.Name, hospedante.Id.IntegerValue, instFam.Id, items);
                                                }
                                                else
                                                {
                                                    //SI que renspeta esta detección es porque el ToRoom ya debería de estar de este modo.
                                                    LocationPoint lp = instFam.Location as LocationPoint;
                                                    // An instance that has a level but no room, no valid
                                                    // ToRoom and no LocationPoint is not added to items.
                                                    if (lp != null)
                                                    {

                                                        hospedante = document.GetRoomAtPoint(lp.Point);
                                                        if (hospedante != null && hospedante.IsValidObject)
                                                        {
                                                            string nameLevels = levels.Where(elem => elem.Id.IntegerValue == instFam.LevelId.IntegerValue)
                                                        .Select(elem => elem.Name).FirstOrDefault();
                                                            setFamilyItemIndividual(nameLevels, hospedante.Name, hospedante.Id.IntegerValue, instFam.Id, items);
                                                        }
                                                        //Aqui viene el cálculo de la habitación del que parece estar en cualquier sitio menos dentro de la habitación
                                                        else
                                                        {
                                                            // conseguida records whether some spatial element's
                                                            // solid contains the point. Once set, it ends both
                                                            // the geometry loop and the outer collector loop.
                                                            bool conseguida = false;
                                                            // Geometry options are created once here and reused
                                                            // for every spatial element tested below.
                                                            Autodesk.Revit.DB.Options option1 = new UIApplication(document.Application).Application.Create.NewGeometryOptions();
                                                            option1.ComputeReferences = true;

                                                            // Only spatial elements on the instance's own level
                                                            // are tested, in collector order. The first one
                                                            // whose solid contains the point supplies the room
                                                            // name and id.
                                                            foreach (Element fin in new FilteredElementCollector(document).OfClass(typeof(Autodesk.Revit.DB.SpatialElement)).WherePasses(new ElementLevelFilter(instFam.LevelId)).ToList())
                                                            {
                                                                if (conseguida == true)
                                                                {
                                                                    break;
                                                                }

                                                                GeometryElement testElementGeometry = fin.get_Geometry(option1);

                                                                if (testElementGeometry != null)
                                                                {

                                                                    foreach (GeometryObject geometryObject in testElementGeometry)
                                                                    {
                                                                        Autodesk.Revit.DB.Solid testSolidObject = geometryObject as Solid;
                                                                        // Solids with no faces or no edges are skipped
                                                                        // before IsPointInSolid is called.
                                                                        if (testSolidObject != null && testSolidObject.Faces.Size != 0 && testSolidObject.Edges.Size != 0)
                                                                        {
                                                                            conseguida = IsPointInSolid(testSolidObject, lp.Point);

                                                                            if (conseguida == true)
                                                                            {
                                                                                string nameLevels = levels.Where(elem => elem.Id.IntegerValue == instFam.LevelId.IntegerValue)
                                                                                                 .Select(elem => elem.Name).FirstOrDefault();
                                                                                setFamilyItemIndividual(nameLevels, fin.Name, fin.Id.IntegerValue, instFam.Id, items);
                                                                                // This break leaves only the geometry loop; the
                                                                                // outer loop stops at its next conseguida check.
                                                                                break;
                                                                            }

                                                                        }

                                                                    }
                                                                }
                                                            }
                                                            //Si el cálculo no nos da nada lo añadimos sin habitación
                                                            if (conseguida == false)
                                                            {
                                                                // No containing solid was found, so the instance is
                                                                // added by level name with "-" and room id 0.
                                                                string nameLevels = levels.Where(elem => elem.Id.IntegerValue == instFam.LevelId.IntegerValue)
                                                          .Select(elem => elem.Name).FirstOrDefault();
                                                                setFamilyItemIndividual(nameLevels, "-", 0, instFam.Id, items);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else if (instFam.LevelId != null && instFam.LevelId.IntegerValue == -1)
                                            {
                                                //SOn familias que están encima de otra familia
                                                if (instFam.Host != null && !String.IsNullOrEmpty(instFam.Host.Name))
                                                {
                                                    // For a level-less instance with a named host, the
                                                    // host's name is passed in place of the level name.
                                                    setFamilyItemIndividual(instFam.Host.Name, "-", 0, instFam.Id, items);
                                                }
                                                else
                                                {
                                                    setFamilyItemIndividual("-", "-", 0, instFam.Id, items);
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            // In the catch, the room is dropped: the instance is
                                            // added with its level name, or with "-" when it has
                                            // no level. A null LevelId adds nothing.
                                            if (instFam.LevelId != null && instFam.LevelId.IntegerValue == -1)
                                            {
                                                //SOn familias que están encima de otra familia
                                                setFamilyItemIndividual("-", "-", 0, instFam.Id, items);
                                            }
                                            else if (instFam.LevelId != null && instFam.LevelId.IntegerValue != -1)
                                            {
                                                string nameLevels = levels.Where(elem => elem.Id.IntegerValue == instFam.LevelId.IntegerValue)
                                                 .Select(elem => elem.Name).FirstOrDefault();
                                                setFamilyItemIndividual(nameLevels, "-", 0, instFam.Id, items);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //Para los Archivos de vista 
                                bool barandilla = false;
                                // This is the view-file path. Elements with a level are added by
                                // level name only, never with a room.
                                foreach (Element item in elements)
                                {
                                    if (item.LevelId != null && item.LevelId.IntegerValue != -1)
                                    {
                                        string nameLevels = levels.Where(elem => elem.Id.IntegerValue == item.LevelId.IntegerValue)
                                                        .Select(elem => elem.Name).FirstOrDefault();
                                        setFamilyItemIndividual(nameLevels, "-", 0, item.Id, items);
                                    }
                                    else if (item.GetType() == typeof(Railing))
                                    {
                                        // A railing without a level is listed under the name of
                                        // its host element, but only when it has a host and that
                                        // host is still valid.
                                        Railing bar = item as Railing;
                                        if (bar.HasHost)
                                        {
                                            Element o = document.GetElement(bar.HostId);
                                            if (o != null && o.IsValidObject)
                                            {
                                                // Once a hosted railing is found, barandilla stays
                                                // true for the rest of the loop. Later level-less
                                                // elements that are not railings are then no longer
                                                // added with "-".
                                                barandilla = true;

                                                setFamilyItemIndividual(o.Name.ToString(), "-", 0, item.Id, items);
                                            }
                                        }
                                    }

                                    else if (barandilla == false)
                                    {
                                        setFamilyItemIndividual("-", "-", 0, item.Id, items);
                                    }
                                }
                            }


                        }
                        else
                        {
                            //Comprobación de elementos exitentes
                            int count = 0;
                            // When items already exist, they are not rebuilt. Each entry's
                            // UniqueId list is filtered through GetOnlyValidObjecs and its
                            // Cantidad is set to the remaining count. Example: two entries left
                            // with 3 and 2 ids give the row a total of 5.
                            foreach (ManageIndividualItems item in items)
                            {
                                item.UniqueId = GetOnlyValidObjecs(item.UniqueId);
                                item.Cantidad = item.UniqueId.Count;
                                count += item.UniqueId.Count;
                            }

                            (record.DataItem as ManageItems).Cantidad = count;
                            // Refreshing the record makes the grid show the new Cantidad total
                            // that was written to the row's ManageItems.
                            record.RefreshCellValues();
                        }

                        //Reordenamos y añadimos by nivel
                        grdDetalles.DataSource = items.OrderBy(elem => elem.LevelName);

                        //PintarCeldas
                        PintarCeldas(record);


                    }
                }
            }
        }

        /// <summary>
        /// Runs whenever the visible cells of grdArchivos change. It first restores the saved
        /// scroll position after a reload, then records the current offset, then brings the
        /// selected record into view once. Finally it fills in and repaints every visible record.
        /// </summary>
        private void grdArchivos_CellsInViewChanged(object sender, CellsInViewChangedEventArgs e)
        {
            // The restore must run before scrollPosition is overwritten below; otherwise the reset
            // offset of 0 would replace the saved one. A saved offset of 0 is never restored.
            if (scrollPosition != 0 && grdArchivos.ScrollInfo != null && grdArchivos.ScrollInfo.VerticalOffset == 0 && recargar == true)
            {
                grdArchivos.ScrollInfo.SetVerticalOffset(scrollPosition);
            }

            if (grdArchivos.ScrollInfo != null)
            {
                // The offset is saved on every call so that a later reload can return to it.
                scrollPosition = grdArchivos.ScrollInfo.VerticalOffset;
            }

            // recargar is cleared only when exactly one record is selected. With none or several
            // selected, the scroll restore above keeps running on later calls.
            if (recargar == true && grdArchivos.SelectedItems.Records.Count == 1)
            {
                DataRecord record = grdArchivos.SelectedItems.Records[0] as DataRecord;

                // Checking GetRecordsInView first avoids scrolling when the record is already
                // visible.
                if (!grdArchivos.GetRecordsInView(true).Contains(record))
                {
                    grdArchivos.BringRecordIntoView(record);
                }

                recargar = false;
            }

            if (e.CurrentCellsInView.Count > 0)
            {
                for (int i = 0; i < e.CurrentCellsInView.Count; i++)
                {
                    if (e.CurrentCellsInView[i].Records.Count > 0)
                    {
                        for (int j = 0; j < e.CurrentCellsInView[i].Records.Count; j++)
                        {
                            DataRecord record = e.CurrentCellsInView[i].Records[j];

                            //Nueva Imagen
                            if (record.Cells.Count > 8 && record.Cells["Version"].Value != null && !String.IsNullOrEmpty(record.Cells["Version"].Value.ToString())
                                 && record.Cells["Version"].Value.ToString().ToUpper() != "NONUBE" && record.Cells.Count > 13 && record.Cells[13] != null && record.Cells[13].Value == null
                                 && manufacturers.Count > 0 && record.Cells[7].Value != null)
                            {
                                // A manufacturer image is loaded only when all of these hold:
                                // Version is set and not "NONUBE" (compared case-insensitively),
                                // cell 13 is still null, cell 7 is set, and manufacturers has
                                // entries. Because of the null check, cell 13 is filled at most
                                // once per row. Ids are compared as strings.
                                List<ManageManufacturer> manufacturer = manufacturers.Where(m => m.Id.ToString() == record.Cells["IdManufacturer"].Value.ToString()).ToList();
                                if (manufacturer != null && manufacturer.Count > 0)
                                {
                                    // Only the first matching manufacturer's image is used.
                                    record.Cells[13].Value = manufacturer[0].Image;
                                }
                            }

                            // Every visible record is repainted, whether or not its image was
                            // filled in on this call.
                            PintarCeldas(record);
                        }
                    }
                }
            }
        }
        #endregion

        #region Comprobaciones de Update
        /// <summary>
        /// Classifies one placed family version and records the result in the window's shared lists
        /// and in any matching GroupUpdate. Keys are the version string, with "_" and NombreTipo
        /// appended when a type name is given.
        /// </summary>
        private async Task comprobarVersion(UIApplication uiapp, string version, bool IsGroup, string NombreTipo, int idElemento, bool ActualizarParametros)
        {
            string[] versionformat = version.Split('_');

            Guid GuidFamily = System.Guid.Parse(versionformat[0]);
            Guid GuidItem = System.Guid.Parse(versionformat[1]);
            string MD5Revit = versionformat[2];

            List<ManageFamilyItem> manage;
            // If the lookup finds nothing, a single family is recorded as obsolete, while for a
            // group the check simply ends below with nothing recorded.
            cManageFamilyItem.Select(out manage, GuidItem, GuidFamily, false, false, new List<Guid>(), Guid.Empty);

            if (!IsGroup)
            {
                if (manage == null || (manage != null && manage.Count == 0))
                {
                    if (!String.IsNullOrEmpty(NombreTipo))
                    {
                        obsoletos.Add(version + "_" + NombreTipo);
                    }
                    else
                    {
                        obsoletos.Add(version);
                    }

                    return;
                }
            }

            if (manage == null || manage.Count == 0)
            {
                return;
            }

            // Only the first returned item is considered.
            ManageFamilyItem manager = manage[0];

            //// EN ESTE CASO NO PUEDE ACTUALIZAR

            if (manager.IsObsoleto == true)
            {
                // An obsolete item goes only to obsoletos and never reaches the update lists, even
                // when its hash differs.
                if (!String.IsNullOrEmpty(NombreTipo))
                {
                    obsoletos.Add(version + "_" + NombreTipo);
                }
                else
                {
                    obsoletos.Add(version);
                }
                return;
            }

            ///EN ESTE CASO PUEDE ACTUALIZAR
            if (manager.MD5 != MD5Revit)
            {
                // A differing hash queues the version for update. versionActualizar checks for
                // duplicates before adding, unlike obsoletos and versionNormal.
                if (!String.IsNullOrEmpty(NombreTipo))
                {
                    if (!versionActualizar.Contains(version + "_" + NombreTipo))
                    {
                        versionActualizar.Add(version + "_" + NombreTipo);
                    }
                }
                else
                {
                    // Without a type name, the key depends on whether the item found in the lookup
                    // is a group.
                    if (manager.IsGroup == false && !versionActualizar.Contains(version))
                    {
                        versionActualizar.Add(version);
                    }

                    if (manager.IsGroup == true && !versionActualizar.Contains(version + "_IxviRioGROUP"))
                    {
                        // Group entries are stored with the "_IxviRioGROUP" suffix. Code reading
                        // this list tells groups from single families by that suffix.
                        versionActualizar.Add(version + "_IxviRioGROUP");
                    }
                }

                // The flag on the item found in the lookup and on the matching GroupUpdate mirrors
                // the list entry just added.
                manager.ActualizarMD5 = true;
                // GroupUpdate entries are matched on the bare version string, without a type name
                // or group suffix.
                GroupUpdate grupo = groups.Where(x => x.version == version).FirstOrDefault();
                if (grupo != null)
                {
                    grupo.actualizar = true;
                }
            }
            else
            {
                manager.ActualizarMD5 = false;
            }

            if (ActualizarParametros)
            {
                // This key always appends "_" and NombreTipo, so an empty type name gives "F_I_H_"
                // with a trailing underscore. That differs from the bare key used in the other
                // lists.
                if (!versionActualizarParametros.Contains(version + "_" + NombreTipo))
                {
                    versionActualizarParametros.Add(version + "_" + NombreTipo);
                }


                manager.ActualizarParametros = true;
            }
            else
            {
                manager.ActualizarParametros = false;
            }

            // versionNormal receives only versions that need neither a file update nor a parameter
            // update.
            if (manager.ActualizarMD5 == false && manager.ActualizarParametros == false)
            {
                if (!String.IsNullOrEmpty(NombreTipo))
                {
                    versionNormal.Add(version + "_" + NombreTipo);
                }
                else
                {
                    versionNormal.Add(version);
                }
            }

            return;

        }
        #endregion
    }
}
