/*
 * Runs the update actions of the ElementControl2 window for the Revit family files listed in the
 * grdArchivos grid. There is a single-row update and an update-all pass. Both read catalogue ids,
 * version keys and flags from grid cells or ManageItems objects. They check each item against the
 * versionActualizar and versionActualizarParametros sets and build ManageFamilyItem objects
 * through GetObjectsToUpdate. Before a file update is queued, CambiarNombreFamilia compares the
 * catalogue document name with the placed family and may move instances to a symbol of the
 * catalogue family; an empty result sends the row to LimpiarIxviRioVersionFile instead. Queued
 * items go out through the shared manageFamilyItemsComunicacion list and the Variables flags, and
 * MakeRequest raises the matching RequestId, while the rest of the file sizes grid columns and
 * starts initialisation once the window has rendered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using System.Diagnostics;
using System.Data.SqlClient;

using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using Infragistics.Windows.Styles;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Autodesk.Revit.DB;
using Infragistics.Windows.Selection;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Lógica de interacción para ElementControl2.xaml
    /// </summary>
    public partial class ElementControl2 : System.Windows.Window
    {
        /// <summary>
        /// Botón actualizar archivo seleccionado
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnActualizar_Click(object sender, RoutedEventArgs e)
        {
            // The shared hand-over list is cleared first, so items from an earlier click are not
            // sent again when this click queues nothing.
            manageFamilyItemsComunicacion.Clear();
            // Only a single selected record is handled; with none or several selected the click
            // does nothing.
            if (grdArchivos.SelectedItems.Count() == 1)
            {
                DataRecord row = grdArchivos.SelectedItems.Records[0] as DataRecord;
                if (row != null)
                {
                    // Rows with 8 or fewer cells are ignored. Cells 1, 2, 6, 7 and 9 hold the
                    // family name, the type name, the item id, the manufacturer id and the
                    // system-family flag, as read below.
                    if (row.Cells.Count() > 8)
                    {

                        Guid idItem = Guid.Empty;
                        Guid idItemOrigin = Guid.Empty;
                        Guid idFabricante = Guid.Empty;
                        string nombreFamilia = "";
                        string type = "";
                        // TryParse leaves the Guid at Guid.Empty when the cell text is not a valid
                        // Guid, so a bad id flows on as empty instead of throwing.
                        Guid.TryParse(row.Cells[6].Value.ToString(), out idItem);
                        Guid.TryParse(row.Cells[7].Value.ToString(), out idFabricante);

                        idItemOrigin = idItem;


                        nombreFamilia = row.Cells[1].Value.ToString(); //Family
                        type = row.Cells[2].Value.ToString(); //Type
                        // CambiarNombreFamilia returns the same id when the catalogue name matches
                        // or the instances were handled. It returns Guid.Empty when no catalogue
                        // document row is found or when a symbol reassignment throws.
                        idItem = CambiarNombreFamilia(idItem, idFabricante, nombreFamilia, type);

                        if (idItem == Guid.Empty)
                        {
                            // With no usable catalogue item, the version parameter of the matching
                            // symbols is emptied and nothing is queued.
                            LimpiarIxviRioVersionFile(nombreFamilia, type);
                        }
                        else
                        {

                            List<ManageFamilyItem> lManageFamilyItemObjectsToUpdate = new List<ManageFamilyItem>();
                            ManageFamilyItem manageFamilyItemObjectToUpdate = GetObjectsToUpdate(idItem, idFabricante, Convert.ToBoolean(row.Cells[9].Value.ToString()), row.Cells[2].Value.ToString());
                            // Looks up the grid's ManageItems entry with the same item id text and
                            // type name. When none matches, the update flags stay as
                            // GetObjectsToUpdate set them.
                            ManageItems modelo = manageItems.Where(x => x.IdItem == (manageFamilyItemObjectToUpdate.IdItem.ToString() ?? "") && x.Type == (row.Cells[2].Value?.ToString() ?? "")).FirstOrDefault();
                            if (modelo != null)
                            {
                                manageFamilyItemObjectToUpdate.ActualizarParametros = modelo.ActualizarParametros;
                                // The MD5 flag is set only when the full key
                                // manufacturer_item_md5_type is in versionActualizar. For example,
                                // ids M and I, hash H and type T give the key "M_I_H_T".
                                if (versionActualizar.Contains(modelo.IdManufacturer + "_" + modelo.IdItem + "_" + modelo.MD5 + "_" + modelo.Type))
                                {
                                    manageFamilyItemObjectToUpdate.ActualizarMD5 = true;
                                }
                            }

                            // Revit IdCategory
                            var elementos = row.Cells["Elements"].Value as List<Element>;
                            if (elementos != null)
                            {
                                // The Revit category id is taken from the first placed element in
                                // the row's Elements cell.
                                manageFamilyItemObjectToUpdate.IdCategory = elementos[0].Category.Id.IntegerValue;
                            }

                            if (manageFamilyItemObjectToUpdate != null && manageFamilyItemObjectToUpdate.IdItem != Guid.Empty)
                                lManageFamilyItemObjectsToUpdate.Add(manageFamilyItemObjectToUpdate);

                            // revit grupo
                            var isArchivoGrupo = false;
                            if (row.Cells.Count() > 14)
                            {
                                // The group flag is compared as text, so only a value whose string
                                // form is exactly "True" marks the row as a group.
                                if (row.Cells[15].Value.ToString() == "True")
                                {
                                    isArchivoGrupo = true;
                                }
                            }

                            if (lManageFamilyItemObjectsToUpdate.Count > 0 && !isArchivoGrupo)
                            {
                                // Both global flags are reset before the choice, so values from an
                                // earlier request do not carry over.
                                Variables.ActualizarParametrosdeFamilias = false;
                                Variables.ActualizarMD5deFamilias = false;
                                // Three cases follow. Both flags raise ActualizarFamilias with
                                // both globals on. MD5 alone raises ActualizarFamilias with
                                // parameters off. Parameters alone raise
                                // ActualizarParametrosFamilia. With neither flag set, no request
                                // is made and no message is shown.
                                if (manageFamilyItemObjectToUpdate.ActualizarMD5 && manageFamilyItemObjectToUpdate.ActualizarParametros)
                                {
                                    Variables.ActualizarParametrosdeFamilias = true;
                                    Variables.ActualizarMD5deFamilias = true;
                                    manageFamilyItemsComunicacion = lManageFamilyItemObjectsToUpdate;
                                    MakeRequest(RequestId.ActualizarFamilias);
                                }
                                else
                                {
                                    // A file update without a parameter update: only the MD5
                                    // global is switched on.
                                    if (manageFamilyItemObjectToUpdate.ActualizarMD5 && !manageFamilyItemObjectToUpdate.ActualizarParametros)
                                    {
                                        Variables.ActualizarParametrosdeFamilias = false;
                                        Variables.ActualizarMD5deFamilias = true;
                                        manageFamilyItemsComunicacion = lManageFamilyItemObjectsToUpdate;
                                        MakeRequest(RequestId.ActualizarFamilias);
                                    }
                                    // A parameter-only change uses a different request id, so the
                                    // family file itself is not reloaded.
                                    if (!manageFamilyItemObjectToUpdate.ActualizarMD5 && manageFamilyItemObjectToUpdate.ActualizarParametros)
                                    {
                                        Variables.ActualizarParametrosdeFamilias = true;
                                        Variables.ActualizarMD5deFamilias = false;
                                        manageFamilyItemsComunicacion = lManageFamilyItemObjectsToUpdate;
                                        MakeRequest(RequestId.ActualizarParametrosFamilia);
                                    }

                                }
                            }
                            else
                            {
                                // Group rows are refused on this path, and the message points the
                                // user to the button labelled Grupo.
                                if (isArchivoGrupo)
                                {
                                    Mensajes.MostrarInfo(Conversion.Idioma("El objeto seleccionado es un Grupo, debe usar el botón con la etiqueta Grupo para Actuializarlo"));
                                }
                                else
                                {
                                    // Reached when GetObjectsToUpdate gave no item with a
                                    // non-empty IdItem, which leaves the list empty.
                                    Mensajes.MostrarInfo(Conversion.Idioma("Todos los archivos estan actualizados"));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares the catalogue document name of idItem with the placed family name and, when
        /// they differ, moves matching instances onto a symbol of the catalogue family. It returns
        /// idItem when the names match, when the instances were moved, when no such symbol is
        /// loaded, or when the stored name lacks the .rfa extension. It returns Guid.Empty when the
        /// query gives null or no rows, or when a symbol reassignment throws.
        /// </summary>
        private Guid CambiarNombreFamilia(Guid idItem, Guid idFabricante, string nombreFamilia, string nombreTipo)
        {
            Guid oldID = Guid.Empty;
            string query = "";

            query = "SELECT d.Name FROM FamilyItem INNER JOIN FamilyItem_Document fid ON FamilyItem.Id = fid.IdFamilyItem INNER JOIN Document d ON fid.IdDocument = d.Id WHERE FamilyItem.Id = '" +
                idItem.ToString() + "'";
            System.Data.DataTable consulta = new System.Data.DataTable();
            // Only the first column of the first row is read; any other rows that link the item to
            // further documents are ignored.
            consulta = Conexiones.ConsultaSql(query);

            if (consulta != null && consulta.Rows.Count > 0)
            {
                string nFamilia = consulta.Rows[0].ItemArray[0].ToString().ToUpper();
                // Upper-casing makes both the extension test and the name comparison
                // case-insensitive. "Door_A.rfa" against a placed "door_a" compares "DOOR_A" with
                // "DOOR_A", so nothing is moved.
                if (nFamilia.EndsWith(".RFA"))
                {
                    nFamilia = nFamilia.Substring(0, nFamilia.Length - 4);
                    if (nFamilia != nombreFamilia.ToUpper())
                    {
                        // The name is cut again from the original text to keep its case, because
                        // the symbol lookup below compares family names exactly.
                        nFamilia = consulta.Rows[0].ItemArray[0].ToString().Substring(0, consulta.Rows[0].ItemArray[0].ToString().Length - 4);
                        var fic = new FilteredElementCollector(document);
                        fic.OfClass(typeof(FamilyInstance));

                        // Only instances of the given type name in the placed family are
                        // repointed.
                        List<Element> instances = fic.Where(x => x.Name == nombreTipo && x is FamilyInstance fiOrigen && fiOrigen.Symbol.FamilyName == nombreFamilia).ToList();
                        // The first symbol found in the catalogue family is used. If that family
                        // is not loaded in the document, no instance is changed and the id is
                        // still returned.
                        FamilySymbol elementTypes = new FilteredElementCollector(document).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().FirstOrDefault(fs => fs.Family.Name == nFamilia);
                        if (elementTypes != null)
                        {
                            // All reassignments share one transaction and are committed together
                            // after the loop.
                            using (Transaction t = new Transaction(document, "Relink family"))
                            {
                            t.Start();
                            foreach (Element element in instances)
                            {
                                // Elements that are no longer valid objects are passed over
                                // without stopping the loop.
                                if (element is FamilyInstance instance && element.IsValidObject)
                                {
                                    try
                                    {
                                        instance.Symbol = elementTypes;
                                    }
                                    catch (Exception)
                                    {
                                        // If any reassignment throws, the result is Guid.Empty.
                                        // The caller then clears the version parameter instead of
                                        // updating, and the uncommitted transaction undoes the
                                        // instances already repointed.
                                        return oldID;
                                    }
                                }
                            }
                            t.Commit();
                            }
                        }
                        // Set whether or not a symbol was found, so the caller goes on to queue
                        // the item.
                        oldID = idItem;
                    }
                    else
                    {
                        oldID = idItem;
                    }
                }
                else
                {
                    // A document name without the .rfa extension skips the comparison and keeps
                    // the item as it is.
                    return idItem;
                }
            }
            // Still Guid.Empty here when the query gave null or no rows.
            return oldID;
        }

        /// <summary>
        /// Empties the IxviRioVersionFile shared parameter on the symbol of every instance whose
        /// type name and family name match. This takes the item off the pending-update path when no
        /// catalogue match was found.
        /// </summary>
        private void LimpiarIxviRioVersionFile(string nombreFamilia, string nombreTipo)
        {
            var fic = new FilteredElementCollector(document);
            // The OfClass filter means every collected element is a FamilyInstance, so the cast
            // below gives a non-null instance.
            fic.OfClass(typeof(FamilyInstance));

            List<Element> instances = fic.ToElements().ToList();
            foreach (Element element in instances)
            {
                // Instances are matched first on type name and then on family name.
                if (element.Name == nombreTipo)
                {
                    FamilyInstance fi = element as FamilyInstance;
                    // GetFileNameWithoutExtension lets the family argument come with or without an
                    // extension. Both "Door.rfa" and "Door" match a symbol of the family "Door".
                    if (fi.Symbol.FamilyName == System.IO.Path.GetFileNameWithoutExtension(nombreFamilia))
                    {
                        // The value is written on the symbol, so it applies to every instance of
                        // that type. Later instances of the same symbol write the same empty value
                        // again.
                        ParametroCompartido.EstablecerValor(fi.Symbol, NombreParametroCompartido.IxviRioVersionFile.ToString(), "");
                    }
                }
            }
        }
        /// <summary>
        /// Botón actualizar todos los archivos
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnActualizarTodos_Click(object sender, RoutedEventArgs e)
        {
            // Holds the item ids already queued in the full pass. A later row with the same item
            // id is skipped, even when its type is different.
            List<string> IdItemsRefreshed = new List<string>();
            // Collects file updates. In the full pass it also takes parameter-only rows, so
            // everything goes out in one request.
            List<ManageFamilyItem> lManageFamilyItemObjectsMD5 = new List<ManageFamilyItem>();
            // Filled only on the filtered path, where parameter-only items get their own request.
            List<ManageFamilyItem> lManageFamilyItemObjectsParameters = new List<ManageFamilyItem>();

            List<string> nGroupsFamilyItemsQuarovia = new List<string>();
            // Comprobar los filtros que hay para poder actualizar los filtrados o todos
            if (grdArchivos.FieldLayouts[0].RecordFilters.Sum(recordFilter => recordFilter.Conditions.Count) > 0)
            {
                // Preguntamos al usuario si quiere actualizar solo los elementos filtrados
                if (Mensajes.PreguntarSiNo(Conversion.Idioma("¿Desea actualizar solo los elementos filtrados?")))
                {
                    // This path runs only when at least one filter condition exists and the user
                    // answers yes. It reads ManageItems objects instead of grid cells and ends
                    // with return, so the full pass below is skipped. Answering no falls through
                    // to the full pass.
                    foreach (ManageItems dataItem in grdArchivos.RecordManager.FilteredInDataItems)
                    {
                        // Typed items are keyed as Version_Type and untyped ones by Version alone;
                        // for version V and type T the key is "V_T".
                        if (!string.IsNullOrEmpty(dataItem.Type))
                        {
                            // Items whose version is "NONUBE" are never queued on this path.
                            if (dataItem.Version != "NONUBE" && versionActualizar.Contains(dataItem.Version + "_" + dataItem.Type))
                            {
                                // Guid.Parse throws a FormatException when an id is not a valid
                                // Guid, and that exception leaves the handler.
                                ManageFamilyItem manageFamilyItemObjectsToUpdate = GetObjectsToUpdate(Guid.Parse(dataItem.IdItem), Guid.Parse(dataItem.IdManufacturer), dataItem.IsSystemFamily, dataItem.Type);
                                if (manageFamilyItemObjectsToUpdate != null && manageFamilyItemObjectsToUpdate.IdItem != Guid.Empty)
                                {
                                    // The parameter flag here depends on whether
                                    // versionActualizarParametros has any entry at all, not on
                                    // this item's own key.
                                    if (versionActualizarParametros.Count > 0)
                                    {
                                        manageFamilyItemObjectsToUpdate.ActualizarParametros = true;
                                    }
                                    manageFamilyItemObjectsToUpdate.ActualizarMD5 = true;
                                    lManageFamilyItemObjectsMD5.Add(manageFamilyItemObjectsToUpdate);
                                }
                            }
                            else if (dataItem.Version != "NONUBE" && versionActualizarParametros.Contains(dataItem.Version + "_" + dataItem.Type))
                            {
                                // An item whose key is only in the parameter set goes to the
                                // parameter list. Its ActualizarMD5 stays as GetObjectsToUpdate
                                // set it.
                                ManageFamilyItem manageFamilyItemObjectsToUpdate = GetObjectsToUpdate(Guid.Parse(dataItem.IdItem), Guid.Parse(dataItem.IdManufacturer), dataItem.IsSystemFamily, dataItem.Type);
                                if (manageFamilyItemObjectsToUpdate != null && manageFamilyItemObjectsToUpdate.IdItem != Guid.Empty)
                                {
                                    manageFamilyItemObjectsToUpdate.ActualizarParametros = true;
                                    lManageFamilyItemObjectsParameters.Add(manageFamilyItemObjectsToUpdate);
                                }
                            }
                        }
                        else
                        {
                            if (dataItem.Version != "NONUBE" && versionActualizar.Contains(dataItem.Version))
                            {
                                ManageFamilyItem manageFamilyItemObjectsToUpdate = GetObjectsToUpdate(Guid.Parse(dataItem.IdItem), Guid.Parse(dataItem.IdManufacturer), dataItem.IsSystemFamily, dataItem.Type);
                                if (manageFamilyItemObjectsToUpdate != null && manageFamilyItemObjectsToUpdate.IdItem != Guid.Empty)
                                {
                                    if (versionActualizarParametros.Count > 0)
                                    {
                                        manageFamilyItemObjectsToUpdate.ActualizarParametros = true;
                                    }
                                    manageFamilyItemObjectsToUpdate.ActualizarMD5 = true;
                                    lManageFamilyItemObjectsMD5.Add(manageFamilyItemObjectsToUpdate);
                                }
                            }
                            else if (dataItem.Version != "NONUBE" && versionActualizarParametros.Contains(dataItem.Version))
                            {
                                ManageFamilyItem manageFamilyItemObjectsToUpdate = GetObjectsToUpdate(Guid.Parse(dataItem.IdItem), Guid.Parse(dataItem.IdManufacturer), dataItem.IsSystemFamily, dataItem.Type);
                                if (manageFamilyItemObjectsToUpdate != null && manageFamilyItemObjectsToUpdate.IdItem != Guid.Empty)
                                {
                                    manageFamilyItemObjectsToUpdate.ActualizarParametros = true;
                                    lManageFamilyItemObjectsParameters.Add(manageFamilyItemObjectsToUpdate);
                                }
                            }
                            // This repeats the first untyped test. As an else branch it never
                            // queues an untyped row due for a file update a second time.
                            else if (dataItem.Version != "NONUBE" && versionActualizar.Contains(dataItem.Version))
                            {
                                ManageFamilyItem manageFamilyItemObjectsToUpdate = GetObjectsToUpdate(Guid.Parse(dataItem.IdItem), Guid.Parse(dataItem.IdManufacturer), dataItem.IsSystemFamily, dataItem.Type);
                                if (manageFamilyItemObjectsToUpdate != null && manageFamilyItemObjectsToUpdate.IdItem != Guid.Empty)
                                {
                                    if (versionActualizarParametros.Count > 0)
                                    {
                                        manageFamilyItemObjectsToUpdate.ActualizarParametros = true;
                                    }
                                    manageFamilyItemObjectsToUpdate.ActualizarMD5 = true;
                                    lManageFamilyItemObjectsMD5.Add(manageFamilyItemObjectsToUpdate);
                                }
                            }
                        }
                    }
                    // Comprobar si hay algo que actualizar para a continuacion mostrar la interfaz de revit de descargando
                    if (lManageFamilyItemObjectsMD5.Count > 0)
                    {
                        // Invocar al método para cargar las familias
                        manageFamilyItemsComunicacion = lManageFamilyItemObjectsMD5;
                        // Each request is preceded by pointing the shared list at the matching
                        // list. When both lists have items, the file request is raised first and
                        // the shared list is then replaced by the parameter list.
                        MakeRequest(RequestId.ActualizarFamilias);
                    }
                    if (lManageFamilyItemObjectsParameters.Count > 0)
                    {
                        // Invocar al método para cargar las familias
                        manageFamilyItemsComunicacion = lManageFamilyItemObjectsParameters;
                        MakeRequest(RequestId.ActualizarParametrosFamilia);
                    }
                    return;
                }
            }

            // Por cada dataItem, comprobar si necesitan actualizar md5 o parámetros para volcarlo en las listas correspondientes
            foreach (DataRecord dataItem in grdArchivos.Records)
            {
                // Full pass, first case: cell 8 holds the version. The row needs a non-empty
                // version other than "NONUBE" (compared upper-cased) and a Version_Type key in
                // versionActualizar.
                if (dataItem.Cells.Count() > 8 && !string.IsNullOrEmpty(dataItem.Cells[8].Value?.ToString() ?? "") && dataItem.Cells[8].Value.ToString().ToUpper() != "NONUBE"
                    && versionActualizar.Contains(dataItem.Cells[8].Value?.ToString() + "_" + dataItem.Cells[2].Value?.ToString()))
                {
                    Guid idItem = Guid.Empty;
                    Guid idItemOrigin = Guid.Empty;
                    Guid idFabricante = Guid.Empty;
                    Guid.TryParse(dataItem.Cells[6].Value.ToString(), out idItem);
                    Guid.TryParse(dataItem.Cells[7].Value.ToString(), out idFabricante);

                    // The id tested here is the one parsed from the cell, before
                    // CambiarNombreFamilia runs.
                    if (!IdItemsRefreshed.Contains(idItem.ToString()))
                    {
                        string nombreFamilia = dataItem.Cells[1].Value.ToString(); //Family
                        string type = dataItem.Cells[2].Value.ToString(); //Type
                        idItemOrigin = idItem;
                        // Only this case checks the catalogue name and may move instances, because
                        // only rows due for a file update reach it.
                        idItem = CambiarNombreFamilia(idItem, idFabricante, nombreFamilia, type);

                        if (idItem == Guid.Empty)
                        {
                            LimpiarIxviRioVersionFile(nombreFamilia, type);
                        }
                        else
                        {
                            // Convert.ToBoolean throws a FormatException on an empty or
                            // non-boolean text, so a missing system-family value stops the
                            // handler.
                            ManageFamilyItem manageFamilyItemObjectsToUpdate = GetObjectsToUpdate(idItem, idFabricante, Convert.ToBoolean(dataItem.Cells[9].Value?.ToString() ?? ""), dataItem.Cells[2].Value?.ToString() ?? "");
                            if (manageFamilyItemObjectsToUpdate != null && manageFamilyItemObjectsToUpdate.IdItem != Guid.Empty)
                            {
                                if (!IdItemsRefreshed.Contains(idItem.ToString()))
                                {
                                    IdItemsRefreshed.Add(idItem.ToString());
                                }
                                // Both sets are checked so that an item due for both gets both
                                // flags. The MD5 test always holds in this case, because the
                                // branch condition already required the key.
                                if (versionActualizarParametros.Contains(dataItem.Cells[8].Value.ToString() + "_" + dataItem.Cells[2].Value.ToString()))
                                {
                                    manageFamilyItemObjectsToUpdate.ActualizarParametros = true;
                                }
                                if (versionActualizar.Contains(dataItem.Cells[8].Value.ToString() + "_" + dataItem.Cells[2].Value.ToString()))
                                {
                                    manageFamilyItemObjectsToUpdate.ActualizarMD5 = true;
                                }
                                lManageFamilyItemObjectsMD5.Add(manageFamilyItemObjectsToUpdate);
                            }
                        }
                    }
                }
                else if (dataItem.Cells.Count() > 8 && !string.IsNullOrEmpty(dataItem.Cells[8].Value?.ToString() ?? "") && dataItem.Cells[8].Value.ToString().ToUpper() == "NONUBE")
                {
                    // "NONUBE" rows are skipped. Rows with 8 or fewer cells or an empty version
                    // match none of the three cases and are skipped as well.
                    continue;
                }
                else if (dataItem.Cells.Count() > 8 && !string.IsNullOrEmpty(dataItem.Cells[8].Value?.ToString() ?? "") && dataItem.Cells[8].Value.ToString().ToUpper() != "NONUBE" && versionActualizarParametros.Contains(dataItem.Cells[8].Value.ToString() + "_" + dataItem.Cells[2].Value.ToString()))
                {
                    // Parameter-only case. It is reached only when the key is not in
                    // versionActualizar, so no name check through CambiarNombreFamilia is made.
                    Guid idItem = Guid.Empty;
                    Guid idFabricante = Guid.Empty;

                    Guid.TryParse(dataItem.Cells[6].Value.ToString(), out idItem);
                    Guid.TryParse(dataItem.Cells[7].Value.ToString(), out idFabricante);

                    if (!IdItemsRefreshed.Contains(idItem.ToString()))
                    {
                        string nombreFamilia = dataItem.Cells[1].Value.ToString(); //Family
                        string type = dataItem.Cells[2].Value.ToString(); //Type
                        ManageFamilyItem manageFamilyItemObjectsToUpdate = GetObjectsToUpdate(idItem, idFabricante, Convert.ToBoolean(dataItem.Cells[9].Value.ToString()), dataItem.Cells[2].Value.ToString());
                        if (manageFamilyItemObjectsToUpdate != null && manageFamilyItemObjectsToUpdate.IdItem != Guid.Empty)
                        {
                            if (!IdItemsRefreshed.Contains(idItem.ToString()))
                            {
                                IdItemsRefreshed.Add(idItem.ToString());
                            }
                            //Revit
                            var elementos = dataItem.Cells["Elements"].Value as List<Element>;
                            if (elementos != null)
                            {
                                // Unlike the first case, this one also sets IdCategory from the
                                // first placed element.
                                manageFamilyItemObjectsToUpdate.IdCategory = elementos[0].Category.Id.IntegerValue;
                            }
                            if (versionActualizarParametros.Contains(dataItem.Cells[8].Value.ToString() + "_" + dataItem.Cells[2].Value.ToString()))
                            {
                                manageFamilyItemObjectsToUpdate.ActualizarParametros = true;
                            }
                            // The key is not in versionActualizar here, so ActualizarMD5 keeps the
                            // value that GetObjectsToUpdate gave it.
                            if (versionActualizar.Contains(dataItem.Cells[8].Value.ToString() + "_" + dataItem.Cells[2].Value.ToString()))
                            {
                                manageFamilyItemObjectsToUpdate.ActualizarMD5 = true;
                            }
                            // Parameter-only items also join the file-update list and go out with
                            // the single ActualizarFamilias request at the end.
                            lManageFamilyItemObjectsMD5.Add(manageFamilyItemObjectsToUpdate);
                        }
                    }
                }
            }
            if (Repositories.cManageUsers.isUserFromQuarovia())
            {
                string gFamItems = "";
                foreach (string groupFamItem in nGroupsFamilyItemsQuarovia)
                {
                    gFamItems += "'" + groupFamItem.Replace("'", "''") + ".rfa',";
                }

                if (!string.IsNullOrEmpty(gFamItems))
                {
                    gFamItems = gFamItems.Substring(0, gFamItems.Length - 1);
                    string gQuery = "SELECT FamilyItem.Id, Document.Name " +
                                    "FROM FamilyItem_Document " +
                                    "INNER JOIN FamilyItem ON FamilyItem.Id = FamilyItem_Document.IdFamilyItem " +
                                    "INNER JOIN Document ON Document.Id = FamilyItem_Document.IdDocument " +
                                    "WHERE Document.Name IN(" + gFamItems + ") AND FamilyItem.IdManufacturer = 'ed6e9beb-f0e6-45a9-b394-812094b23dd2'";
                    try
                    {
                        using (SqlDataReader rreader = AppCore.BdMelvilia.EjecutarConsulta(gQuery))
                        {
                            if (rreader != null && rreader.HasRows)
                            {
                                while (rreader.Read())
                                {
                                    Guid lidItem = (Guid)rreader["Id"];
                                    string lNombreFamilia = (string)rreader["Name"];
                                    ManageFamilyItem lManageFamilyItemObjectsToUpdate = GetObjectsToUpdate(lidItem, Guid.Parse("ed6e9beb-f0e6-45a9-b394-812094b23dd2"), false, lNombreFamilia.Substring(0, lNombreFamilia.Length - 4));
                                    if (lManageFamilyItemObjectsToUpdate != null && lManageFamilyItemObjectsToUpdate.IdItem != Guid.Empty)
                                    {
                                        lManageFamilyItemObjectsMD5.Add(lManageFamilyItemObjectsToUpdate);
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
            // Comprobar si hay algo que actualizar para a continuacion mostrar la interfaz de revit de descargando
            if (lManageFamilyItemObjectsMD5.Count > 0 || Repositories.cManageUsers.isUserFromQuarovia())
            {
                // Invocar al método para cargar las familias
                manageFamilyItemsComunicacion = lManageFamilyItemObjectsMD5;
                // The request is raised when the list has items. It is also raised with an empty
                // list when the user check in Repositories.cManageUsers returns true.
                MakeRequest(RequestId.ActualizarFamilias);
            }
        }


        /// <summary>
        /// Botón ir a logo abre el browser
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the portal address through the shell, which passes it to the default
                // browser. If the start throws, the same address is shown in an error message.
                ProcessStartInfo psi = new ProcessStartInfo { FileName = "https://portal.example", UseShellExecute = true };
                Process.Start(psi);
            }
            catch (Exception)
            {
                Mensajes.MostrarError(Conversion.Idioma("Could not open the link: ") + "https://portal.example");
            }
        }

        /// <summary>
        /// Sets the column widths of grdArchivos and the right margin of grdArchivos2 to match the
        /// grid's current width and scroll state. Any exception, such as a field name missing from
        /// a layout, stops the remaining steps and is ignored.
        /// </summary>
        public void resetearMedidasGrid()
        {
            try
            {
                // The right margin starts at 20 and becomes 38 below only when the content
                // overflows vertically.
                grdArchivos2.Margin = new Thickness(20, 0, 20, 54.5);
                if (grdArchivos.DataSource != null)
                {
                    // Layout 0 splits its width in star units of 1:4:4:1:1, eleven units in all.
                    grdArchivos.FieldLayouts[0].Fields["Image"].Width = new FieldLength(1, FieldLengthUnitType.Star);
                    grdArchivos.FieldLayouts[0].Fields["Family"].Width = new FieldLength(4, FieldLengthUnitType.Star);
                    grdArchivos.FieldLayouts[0].Fields["Type"].Width = new FieldLength(4, FieldLengthUnitType.Star);
                    grdArchivos.FieldLayouts[0].Fields["Cantidad"].Width = new FieldLength(1, FieldLengthUnitType.Star);
                    grdArchivos.FieldLayouts[0].Fields["ManufacturerImage"].Width = new FieldLength(1, FieldLengthUnitType.Star);
                    if (grdArchivos.FieldLayouts.Count > 1)
                    {
                        // Layout 1 first gets star widths, with Image at 2. These stay in place
                        // when the grid has no measured width yet.
                        grdArchivos.FieldLayouts[1].Fields["Image"].Width = new FieldLength(2, FieldLengthUnitType.Star);
                        grdArchivos.FieldLayouts[1].Fields["Family"].Width = new FieldLength(4, FieldLengthUnitType.Star);
                        grdArchivos.FieldLayouts[1].Fields["Type"].Width = new FieldLength(4, FieldLengthUnitType.Star);
                        grdArchivos.FieldLayouts[1].Fields["Cantidad"].Width = new FieldLength(1, FieldLengthUnitType.Star);
                        grdArchivos.FieldLayouts[1].Fields["ManufacturerImage"].Width = new FieldLength(1, FieldLengthUnitType.Star);

                        if (grdArchivos.ActualWidth != 0)
                        {
                            // With a measured width, the star widths are replaced by pixel widths
                            // from the same 1:4:4:1:1 split. For an ActualWidth of 1100 each unit
                            // is 100, which gives Image 76, Family 383, Type 383, Cantidad 100 and
                            // ManufacturerImage 100, 1042 in all.
                            grdArchivos.FieldLayouts[1].Fields["Image"].Width = new FieldLength(((grdArchivos.ActualWidth) / 11 - 24));
                            grdArchivos.FieldLayouts[1].Fields["Family"].Width = new FieldLength((4 * (grdArchivos.ActualWidth) / 11 - 17));
                            grdArchivos.FieldLayouts[1].Fields["Type"].Width = new FieldLength((4 * (grdArchivos.ActualWidth) / 11 - 17));
                            grdArchivos.FieldLayouts[1].Fields["Cantidad"].Width = new FieldLength((grdArchivos.ActualWidth) / 11);
                            grdArchivos.FieldLayouts[1].Fields["ManufacturerImage"].Width = new FieldLength((grdArchivos.ActualWidth) / 11);
                        }
                    }
                    // A viewport height below the extent height means the rows overflow
                    // vertically, so the margin widens from 20 to 38 to leave room beside the
                    // scrolling content.
                    if (grdArchivos.ScrollInfo != null && grdArchivos.ScrollInfo.ViewportHeight < grdArchivos.ScrollInfo.ExtentHeight)
                    {
                        grdArchivos2.Margin = new Thickness(20, 0, 38, 54.5);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void grdArchivos_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Running again on each size change keeps the pixel widths in step with ActualWidth.
            resetearMedidasGrid();
        }

        /// <summary>
        /// Event loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            PresentationSource source = PresentationSource.FromVisual((System.Windows.Media.Visual)sender);
            // Initialisation waits for the ContentRendered event of the window's presentation
            // source, instead of running inside Loaded itself.
            source.ContentRendered += ContentRendered;
        }

        private void ContentRendered(object sender, EventArgs e)
        {
            var uIApplication = UIApplicationHolder.GetUIApplication();
            // The Revit UIApplication comes from UIApplicationHolder and is passed to
            // InicializarInfo.
            InicializarInfo(uIApplication);
        }
    }
}
