/*
 * Handles the update buttons of the ElementControl2 window. Each one turns grid rows into
 * ManageFamilyItem requests: the single selected row, every row, or only the filtered rows. The
 * list is handed to MakeRequest through the shared manageFamilyItemsComunicacion field. Before a
 * row is queued, CambiarNombreFamilia compares the stored document name of the family item with
 * the family shown in the grid and, if they differ, moves the instances onto the loaded family
 * inside a Revit transaction; when that returns Guid.Empty, LimpiarIxviRioVersionFile blanks the
 * version parameter instead. The versionActualizar and versionActualizarParametros lookups decide
 * whether the MD5, the parameters or both are updated, and the static Variables flags carry that
 * choice. The rest sizes the grid columns and, once the window has rendered, fills the grid from
 * cached drawing data or from a modal wait window.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Infragistics.Windows.DataPresenter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Revit.DatosDibujo;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Interaction logic for ElementControl.xaml
    /// </summary>
    public partial class ElementControl2 : Window
    {
        /// <summary>
        /// Works on one selected row and reads its cells by fixed position: 1 family name, 2 type
        /// name, 6 family item id, 7 manufacturer id, 9 system-family flag, 15 group flag, plus the
        /// "Elements" cell. Reordering the grid columns changes what each index reads.
        /// </summary>
        private void btnActualizar_Click(object sender, RoutedEventArgs e)
        {
            // Cleared first, so a list left from an earlier request is not kept when this click
            // ends without sending anything.
            manageFamilyItemsComunicacion.Clear();
            // Only exactly one selected row goes on; with none or several selected, the click does
            // nothing.
            if (grdArchivos.SelectedItems.Count() == 1)
            {
                ManageFamilyItem objectToUpdate = null;

                // Rows that are not DataRecords, or that have 8 cells or fewer, are ignored.
                if (grdArchivos.SelectedItems.Records[0] is DataRecord dr && dr.Cells.Count > 8)
                {
                    //Guardo el id del itemfamily por si la familia existe en otra carpeta para que se cree el enlace 
                    Guid idItemFamily = Guid.Empty;
                    string nombreFamilia = "";
                    string nombreTipo = "";
                    //Guardo el id de familia que tiene que actualizar por si es el nuevo API
                    Guid idFamily = Guid.Empty;
                    //Guardo el id del fabricante para pasarlo al nuevo API
                    Guid idManufacturer = Guid.Empty;
                    // TryParse leaves Guid.Empty when the cell text is not a valid GUID, and that
                    // empty id is what CambiarNombreFamilia then receives.
                    Guid.TryParse(dr.Cells[6].Value.ToString(), out idFamily);
                    Guid.TryParse(dr.Cells[7].Value.ToString(), out idManufacturer);
                    idItemFamily = idFamily;
                    nombreFamilia = dr.Cells[1].Value.ToString();
                    nombreTipo = dr.Cells[2].Value.ToString();
                    //Cambiar el nombre de la familia si esta cargada en otra carpeta para que se haga el enlace a esa familia cargada
                    idItemFamily = CambiarNombreFamilia(idFamily, idManufacturer, nombreFamilia, nombreTipo);
                    //Si el idItemFamily es vacio entonces la familia no se pudo encontrar y se debe limpiar para que siempre pueda marcarse como que hay que actualizarse
                    if (idItemFamily == Guid.Empty)
                    {
                        // Blanking the parameter and returning means no request is sent for this
                        // row.
                        LimpiarIxviRioVersionFile(nombreFamilia, nombreTipo);
                        return;
                    }
                    // CambiarNombreFamilia only ever returns Guid.Empty or the id it was given, so
                    // past the check above idFamily keeps its value.
                    idFamily = idItemFamily;
                    List<ManageFamilyItem> manageFamilyItems = new List<ManageFamilyItem>();
                    // Convert.ToBoolean on the text of cell 9 accepts "True" or "False" in any
                    // casing and throws FormatException for other non-null text.
                    objectToUpdate = GetObjectsToUpdate(
                        idFamily,
                        idManufacturer,
                        Convert.ToBoolean(dr.Cells[9].Value.ToString()),
                        dr.Cells[2].Value.ToString());

                    //Comprobar si se actualiza de diferentes maneras
                    var mi = manageItems.Where(x => x.IdItem == (objectToUpdate.IdItem.ToString() ?? "") && x.Type == (dr.Cells[2].Value?.ToString() ?? "")).FirstOrDefault();
                    // The matching ManageItems entry supplies the parameter flag. The MD5 flag is
                    // set only when the composite key manufacturer_item_MD5_type is in
                    // versionActualizar, for example "M_I_abc_TypeA".
                    if (mi != null)
                    {
                        objectToUpdate.ActualizarParametros = mi.ActualizarParametros;
                        if (versionActualizar.Contains(mi.IdManufacturer + "_" + mi.IdItem + "_" + mi.MD5 + "_" + mi.Type))
                        {
                            objectToUpdate.ActualizarMD5 = true;
                        }
                    }

                    // The "as" cast yields null for anything other than a List<Element>; in that
                    // case IdCategory stays as GetObjectsToUpdate left it. Otherwise the category
                    // comes from the first element.
                    List<Element> elements = dr.Cells["Elements"].Value as List<Element>;
                    if (elements != null)
                    {
                        objectToUpdate.IdCategory = elements[0].Category.Id.IntegerValue;
                    }

                    // Only items with a non-empty IdItem are queued.
                    if (objectToUpdate != null && objectToUpdate.IdItem != Guid.Empty)
                    {
                        manageFamilyItems.Add(objectToUpdate);
                    }

                    bool isGrupo = false;
                    // A row counts as a group only when cell 15 reads exactly "True"; groups are
                    // sent to the separate group button and never requested here.
                    if (dr.Cells.Count > 14 && dr.Cells[15].Value.ToString() == "True")
                    {
                        isGrupo = true;

                    }
                    // A request is considered only for a queued item that is not a group.
                    if (manageFamilyItems.Count > 0 && !isGrupo)
                    {
                        // Both static flags are reset before branching so values from an earlier
                        // request do not carry over. If neither ActualizarMD5 nor
                        // ActualizarParametros is set, no branch runs and nothing is requested.
                        Variables.ActualizarParametrosdeFamilias = false;
                        Variables.ActualizarMD5deFamilias = false;

                        // Both cases that include MD5 use RequestId.ActualizarFamilias; only the
                        // parameters-only case uses ActualizarParametrosFamilia. The Variables
                        // flags tell the handler which parts to apply.
                        if (objectToUpdate.ActualizarMD5 && objectToUpdate.ActualizarParametros)
                        {
                            //Actualizar MD5 y parametros
                            Variables.ActualizarParametrosdeFamilias = true;
                            Variables.ActualizarMD5deFamilias = true;
                            // The queued list is handed over through this field just before
                            // MakeRequest is called.
                            manageFamilyItemsComunicacion = manageFamilyItems;
                            MakeRequest(RequestId.ActualizarFamilias);
                        }
                        else if (objectToUpdate.ActualizarMD5 && !objectToUpdate.ActualizarParametros)
                        {
                            //Actualizar MD5
                            Variables.ActualizarParametrosdeFamilias = false;
                            Variables.ActualizarMD5deFamilias = true;
                            manageFamilyItemsComunicacion = manageFamilyItems;
                            MakeRequest(RequestId.ActualizarFamilias);
                        }
                        else if (!objectToUpdate.ActualizarMD5 && objectToUpdate.ActualizarParametros)
                        {
                            //Actualizar parametros
                            Variables.ActualizarParametrosdeFamilias = true;
                            Variables.ActualizarMD5deFamilias = false;
                            manageFamilyItemsComunicacion = manageFamilyItems;
                            MakeRequest(RequestId.ActualizarParametrosFamilia);
                        }
                    }
                    else
                    {
                        // Besides groups, this branch also covers a non-group row that queued
                        // nothing, which is reported as everything being up to date.
                        if (isGrupo)
                        {
                            Mensajes.MostrarInfo(Conversion.Idioma("El objeto seleccionado es un Grupo, debe usar el botón con la etiqueta Grupo para Actuializarlo"));
                        }
                        else
                        {
                            Mensajes.MostrarInfo(Conversion.Idioma("Todos los archivos estan actualizados"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the first document name linked to the family item. If that name, upper-cased and
        /// without ".RFA", differs from the grid's family name, it finds a loaded FamilySymbol
        /// whose family has the stored name and moves the grid family's instances onto it. It
        /// returns idItem when relinking succeeds, is not needed or finds no loaded symbol, and
        /// Guid.Empty when the query gives no rows or an assignment throws.
        /// </summary>
        private Guid CambiarNombreFamilia(Guid idItem, Guid idFabricante, string nombreFamilia, string nombreTipo)
        {
            Guid result = Guid.Empty;
            //Consultar el nombre de la familia para comparar si es igual con la que está cargada en otra carpeta y cambiarle el nombre por si hay que enlazarla
            string query = "SELECT d.Name FROM FamilyItem INNER JOIN FamilyItem_Document fid ON FamilyItem.Id = fid.IdFamilyItem INNER JOIN Document d ON fid.IdDocument = d.Id WHERE FamilyItem.Id = '" + idItem + "'";
            var dt = new DataTable();
            dt = Conexiones.ConsultaSql(query);
            if (dt != null && dt.Rows.Count > 0)
            {
                // Upper-casing makes the suffix check and the name comparison ignore case: a
                // stored "Door_A.rfa" becomes "DOOR_A.RFA".
                string nFamilia = dt.Rows[0].ItemArray[0].ToString().ToUpper();
                if (nFamilia.EndsWith(".RFA"))
                {
                    // Strips the four-character suffix: "DOOR_A.RFA" becomes "DOOR_A".
                    nFamilia = nFamilia.Substring(0, nFamilia.Length - 4);
                    //SI el nombre de la familia actualmente cargada no es igual al nombre real, se le cambiar el nombre para crear el enlace
                    if (nFamilia != nombreFamilia.ToUpper())
                    {
                        // Re-reads the stored value to keep its original casing, because the
                        // Family.Name match below compares case by case: "Door_A.rfa" becomes
                        // "Door_A".
                        nFamilia = dt.Rows[0].ItemArray[0].ToString().Substring(0, dt.Rows[0].ItemArray[0].ToString().Length - 4);
                        var fm = new FilteredElementCollector(document);
                        fm.OfClass(typeof(FamilyInstance));
                        // Collects the instances whose symbol belongs to the grid's family name,
                        // matched exactly; these are the instances that get moved.
                        var lEl = fm.Where(x => x is FamilyInstance instancia && instancia.Symbol.FamilyName == nombreFamilia).ToList();
                        // Takes the first loaded type whose family carries the stored name. When
                        // none is loaded, nothing is changed and idItem is still returned.
                        FamilySymbol familySymbol = new FilteredElementCollector(document).OfClass(typeof(FamilySymbol))
                               .Cast<FamilySymbol>()
                                .FirstOrDefault<FamilySymbol>(fs => fs.Family.Name == nFamilia);
                        if (familySymbol != null)
                        {
                            using (Transaction t = new Transaction(document, "Relink family"))
                            {
                            t.Start();
                            foreach (var el in lEl)
                            {
                                if (el is FamilyInstance fi && fi.IsValidObject)
                                {
                                    try
                                    {
                                        // Setting Symbol changes the model inside the transaction.
                                        // A failure part-way rolls back the instances already
                                        // reassigned when the transaction is disposed uncommitted.
                                        fi.Symbol = familySymbol;
                                    }
                                    catch (Exception)
                                    {
                                        return Guid.Empty;
                                    }

                                }

                            }
                            // Commits only after every collected instance has been given the new
                            // symbol.
                            t.Commit();
                            }
                        }
                        result = idItem;

                    }
                    else
                    {
                        result = idItem;
                    }
                }
                else
                {
                    // Names without the ".RFA" suffix skip the comparison and return the id
                    // unchanged.
                    return idItem;
                }
            }


            // Still Guid.Empty here when the query returned null or no rows.
            return result;
        }
        /// <summary>
        /// Clears the IxviRioVersionFile shared parameter on the type symbols whose type name and
        /// family name both match. An empty value makes the item show as needing an update.
        /// </summary>
        private void LimpiarIxviRioVersionFile(string nombreFamilia, string nombreTipo)
        {

            // Walks every family instance in the document. Several instances of the same type set
            // the parameter on the same symbol again, which leaves the same empty value.
            var dfFamilias = new FilteredElementCollector(document);
            dfFamilias.OfClass(typeof(FamilyInstance));

            var familias = dfFamilias.ToElements().ToList();
            foreach (Element dfFamilia in familias)
            {
                // The instance's Name is matched against nombreTipo before its family name is
                // checked.
                if (dfFamilia.Name == nombreTipo)
                {
                    FamilyInstance f = dfFamilia as FamilyInstance;
                    //La propiedad FamilyName me obtiene el nombre de la familia sin su extensión, por lo que le cambio el nombre para ver si es igual que el nombreFamilia

                    if (f.Symbol.FamilyName == Path.GetFileNameWithoutExtension(nombreFamilia))
                    {
                        // The empty value is written to the type symbol, so every instance of that
                        // type shares it.
                        ParametroCompartido.EstablecerValor(f.Symbol, NombreParametroCompartido.IxviRioVersionFile.ToString(), "");
                    }
                }
            }

        }
        /// <summary>
        /// Builds update requests for all rows, or only the filtered ones if the user confirms. The
        /// filtered pass sorts MD5 updates and parameters-only updates into two lists and sends a
        /// request for each. The full pass de-duplicates by family id, relinks through
        /// CambiarNombreFamilia and sends a single ActualizarFamilias request.
        /// </summary>
        private void btnActualizarTodos_Click(object sender, RoutedEventArgs e)
        {
            // Family ids already queued in the full pass; later rows of the same family are
            // skipped.
            List<string> idFamiliasEncriptacionProcesado = new List<string>();
            List<ManageFamilyItem> manageFamilyItems = new List<ManageFamilyItem>();
            List<ManageFamilyItem> manageFamilyItemsParamToUpdate = new List<ManageFamilyItem>();
            List<string> tipos = new List<string>();

            // The question appears only when at least one filter condition is set on the first
            // field layout. Answering no falls through to the full pass below.
            if (((FieldLayout)grdArchivos.FieldLayouts[0]).RecordFilters.Sum(recordFilter => recordFilter.Conditions.Count) > 0 && Mensajes.PreguntarSiNo(Conversion.Idioma("¿Desea actualizar solo los elementos filtrados?")))
            {


                // Rows with a type look up "version_type", and rows without one look up the
                // version alone; a version of exactly "NONUBE" is never queued. Example: Version
                // "v3" and Type "A" look up "v3_A".
                foreach (ManageItems item in grdArchivos.RecordManager.FilteredInDataItems)
                {
                    if (!string.IsNullOrEmpty(item.Type))
                    {
                        if (item.Version != "NONUBE" && versionActualizar.Contains(item.Version + "_" + item.Type))
                        {
                            // Guid.Parse throws FormatException if IdItem or IdManufacturer is not
                            // a valid GUID.
                            ManageFamilyItem tmpManageFamilyItem = GetObjectsToUpdate(Guid.Parse(item.IdItem), Guid.Parse(item.IdManufacturer), item.IsSystemFamily, item.Type);

                            if (tmpManageFamilyItem != null && tmpManageFamilyItem.IdItem != Guid.Empty)
                            {
                                // Any non-empty parameter lookup also marks parameters for this
                                // item, even if this row's key is not in it.
                                if (versionActualizarParametros.Count > 0)
                                {
                                    tmpManageFamilyItem.ActualizarParametros = true;
                                }
                                // Items with an MD5 update go to manageFamilyItems;
                                // parameters-only items go to manageFamilyItemsParamToUpdate.
                                tmpManageFamilyItem.ActualizarMD5 = true;

                                manageFamilyItems.Add(tmpManageFamilyItem);
                            }

                        }
                        else if (item.Version != "NONUBE" && versionActualizarParametros.Contains(item.Version + "_" + item.Type))
                        {
                            // Reached only when the row's key is not in versionActualizar, so this
                            // item has a parameters-only update.
                            ManageFamilyItem tmpManageFamilyItem = GetObjectsToUpdate(Guid.Parse(item.IdItem), Guid.Parse(item.IdManufacturer), item.IsSystemFamily, item.Type);

                            if (tmpManageFamilyItem != null && tmpManageFamilyItem.IdItem != Guid.Empty)
                            {
                                tmpManageFamilyItem.ActualizarParametros = true;

                                manageFamilyItemsParamToUpdate.Add(tmpManageFamilyItem);
                            }
                        }
                    }
                    else
                    {
                        if (item.Version != "NONUBE" && versionActualizar.Contains(item.Version))
                        {
                            ManageFamilyItem tmpManageFamilyItem = GetObjectsToUpdate(Guid.Parse(item.IdItem), Guid.Parse(item.IdManufacturer), item.IsSystemFamily, item.Type);

                            if (tmpManageFamilyItem != null && tmpManageFamilyItem.IdItem != Guid.Empty)
                            {

                                if (versionActualizarParametros.Count > 0)
                                {
                                    tmpManageFamilyItem.ActualizarParametros = true;
                                }
                                tmpManageFamilyItem.ActualizarMD5 = true;

                                manageFamilyItems.Add(tmpManageFamilyItem);
                            }

                        }
                        else if (item.Version != "NONUBE" && versionActualizarParametros.Contains(item.Version))
                        {
                            ManageFamilyItem tmpManageFamilyItem = GetObjectsToUpdate(Guid.Parse(item.IdItem), Guid.Parse(item.IdManufacturer), item.IsSystemFamily, item.Type);

                            if (tmpManageFamilyItem != null && tmpManageFamilyItem.IdItem != Guid.Empty)
                            {
                                tmpManageFamilyItem.ActualizarParametros = true;

                                manageFamilyItemsParamToUpdate.Add(tmpManageFamilyItem);
                            }
                        }
                        // This repeats the check from two steps above. As an else branch it never
                        // adds a row without a type to manageFamilyItems a second time.
                        else if (item.Version != "NONUBE" && versionActualizar.Contains(item.Version))
                        {
                            ManageFamilyItem tmpManageFamilyItem = GetObjectsToUpdate(Guid.Parse(item.IdItem), Guid.Parse(item.IdManufacturer), item.IsSystemFamily, item.Type);

                            if (tmpManageFamilyItem != null && tmpManageFamilyItem.IdItem != Guid.Empty)
                            {
                                if (versionActualizarParametros.Count > 0)
                                {
                                    tmpManageFamilyItem.ActualizarParametros = true;
                                }
                                tmpManageFamilyItem.ActualizarMD5 = true;

                                manageFamilyItems.Add(tmpManageFamilyItem);
                            }
                        }
                    }


                }
                // When both lists have items, two requests are made one after the other, and each
                // replaces manageFamilyItemsComunicacion before it is sent.
                if (manageFamilyItems.Count > 0)
                {
                    manageFamilyItemsComunicacion = manageFamilyItems;
                    MakeRequest(RequestId.ActualizarFamilias);
                }
                if (manageFamilyItemsParamToUpdate.Count > 0)
                {
                    manageFamilyItemsComunicacion = manageFamilyItemsParamToUpdate;
                    MakeRequest(RequestId.ActualizarParametrosFamilia);
                }
                // The filtered pass ends here and skips both the full pass and the block after it.
                return;
            }



            // Cell 8 holds the version; rows with an empty version or "NONUBE" in any casing are
            // never queued. Rows whose "version_type" key is in versionActualizar are relinked and
            // queued, and the rest are checked only for parameters-only updates.
            foreach (DataRecord drg in grdArchivos.Records)
            {
                if (drg.Cells.Count > 8 && !string.IsNullOrEmpty(drg.Cells[8].Value?.ToString() ?? "") && drg.Cells[8].Value.ToString().ToUpper() != "NONUBE")
                {
                    // Example key: version "v3" and type "A" give "v3_A".
                    if (versionActualizar.Contains(drg.Cells[8].Value?.ToString() + "_" + drg.Cells[2].Value?.ToString()))
                    {
                        //Guardo el id del itemfamily por si la familia existe en otra carpeta para que se cree el enlace 
                        Guid idItemFamily = Guid.Empty;
                        //Guardo el id de familia que tiene que actualizar por si es el nuevo API
                        Guid idFamily = Guid.Empty;
                        //Guardo el id del fabricante para pasarlo al nuevo API
                        Guid idManufacturer = Guid.Empty;
                        Guid.TryParse(drg.Cells[6].Value.ToString(), out idFamily);
                        Guid.TryParse(drg.Cells[7].Value.ToString(), out idManufacturer);
                        // Skips a family already queued by an earlier row, so each family id is
                        // requested at most once.
                        if (idFamiliasEncriptacionProcesado.Contains(idFamily.ToString()))
                        {
                            continue;
                        }
                        string nombreFamilia = drg.Cells[1].Value.ToString();
                        string nombreTipo = drg.Cells[2].Value.ToString();
                        idItemFamily = idFamily;
                        //Cambiar el nombre de la familia si esta cargada en otra carpeta para que se haga el enlace a esa familia cargada
                        idItemFamily = CambiarNombreFamilia(idFamily, idManufacturer, nombreFamilia, nombreTipo);
                        //Si el idItemFamily es vacio entonces la familia no se pudo encontrar y se debe limpiar para que siempre pueda marcarse como que hay que actualizarse
                        if (idItemFamily == Guid.Empty)
                        {
                            // The parameter is blanked and this row is skipped; the loop goes on
                            // with the next row.
                            LimpiarIxviRioVersionFile(nombreFamilia, nombreTipo);
                            continue;
                        }
                        idFamily = idItemFamily;
                        ManageFamilyItem objectToUpdate = GetObjectsToUpdate(
                            idFamily,
                            idManufacturer,
                            Convert.ToBoolean(drg.Cells[9].Value?.ToString() ?? ""),
                            drg.Cells[2].Value?.ToString() ?? "");

                        if (objectToUpdate != null && objectToUpdate.IdItem != Guid.Empty)
                        {
                            if (!idFamiliasEncriptacionProcesado.Contains(idFamily.ToString()))
                            {
                                idFamiliasEncriptacionProcesado.Add(idFamily.ToString());
                            }

                            // Both flags are read from the same key. The MD5 flag is always set
                            // here because that key has already passed the versionActualizar check
                            // above.
                            if (versionActualizarParametros.Contains(drg.Cells[8].Value?.ToString() + "_" + drg.Cells[2].Value?.ToString()))
                            {
                                objectToUpdate.ActualizarParametros = true;
                            }
                            if (versionActualizar.Contains(drg.Cells[8].Value?.ToString() + "_" + drg.Cells[2].Value?.ToString()))
                            {
                                objectToUpdate.ActualizarMD5 = true;
                            }

                            manageFamilyItems.Add(objectToUpdate);
                        }
                        // The continue stops the parameters-only check below from looking at the
                        // same row again.
                        continue;
                    }
                }
                // Only reached for rows not handled above; "NONUBE" rows stop here.
                if (drg.Cells.Count > 8 && !string.IsNullOrEmpty(drg.Cells[8].Value?.ToString() ?? "") && drg.Cells[8].Value.ToString().ToUpper() == "NONUBE")
                {
                    continue;
                }

                // The parameters-only path does not call CambiarNombreFamilia, so these rows are
                // neither relinked nor cleared.
                if (drg.Cells.Count > 8 && !string.IsNullOrEmpty(drg.Cells[8].Value?.ToString() ?? "") && drg.Cells[8].Value.ToString().ToUpper() != "NONUBE" && versionActualizarParametros.Contains(drg.Cells[8].Value?.ToString() + "_" + drg.Cells[2].Value?.ToString()))
                {
                    //Guardo el id de familia que tiene que actualizar por si es el nuevo API
                    Guid idFamily = Guid.Empty;
                    //Guardo el id del fabricante para pasarlo al nuevo API
                    Guid idManufacturer = Guid.Empty;
                    Guid.TryParse(drg.Cells[6].Value.ToString(), out idFamily);
                    Guid.TryParse(drg.Cells[7].Value.ToString(), out idManufacturer);

                    if (!idFamiliasEncriptacionProcesado.Contains(idFamily.ToString()))
                    {
                        string nombreFamilia = drg.Cells[1].Value.ToString();
                        string nombreTipo = drg.Cells[2].Value.ToString();
                        ManageFamilyItem objectToUpdate = GetObjectsToUpdate(
                            idFamily,
                            idManufacturer,
                            Convert.ToBoolean(drg.Cells[9].Value.ToString()),
                            drg.Cells[2].Value.ToString());

                        if (objectToUpdate != null && objectToUpdate.IdItem != Guid.Empty)
                        {
                            if (!idFamiliasEncriptacionProcesado.Contains(idFamily.ToString()))
                            {
                                idFamiliasEncriptacionProcesado.Add(idFamily.ToString());
                            }
                            // As in the single-row handler, the category comes from the first
                            // element in the row.
                            var elementos = drg.Cells["Elements"].Value as List<Element>;
                            if (elementos != null)
                            {
                                objectToUpdate.IdCategory = elementos[0].Category.Id.IntegerValue;
                            }
                            if (versionActualizarParametros.Contains(drg.Cells[8].Value?.ToString() + "_" + drg.Cells[2].Value?.ToString()))
                            {
                                objectToUpdate.ActualizarParametros = true;
                            }
                            if (versionActualizar.Contains(drg.Cells[8].Value?.ToString() + "_" + drg.Cells[2].Value?.ToString()))
                            {
                                objectToUpdate.ActualizarMD5 = true;
                            }
                            manageFamilyItems.Add(objectToUpdate);
                        }

                    }
                }
            }
            #region QUAROVIA
            // For users that cManageUsers.isUserFromQuarovia accepts, each name in tipos gets its
            // apostrophes doubled, ".rfa" added and single quotes around it, and the names are
            // joined with commas: "O'Brien" becomes "'O''Brien.rfa',".
            if (cManageUsers.isUserFromQuarovia())
            {
                string tipos1 = "";
                foreach (var ti in tipos)
                {
                    tipos1 += "'" + ti.Replace("'", "''") + ".rfa',";
                }
                if (!string.IsNullOrEmpty(tipos1))
                {
                    // Drops the trailing comma: "'A.rfa','B.rfa'," becomes "'A.rfa','B.rfa'".
                    tipos1 = tipos1.Substring(0, tipos1.Length - 1);

                    string query = "SELECT FamilyItem.Id, Document.Name FROM FamilyItem_Document INNER JOIN FamilyItem ON FamilyItem.Id = " +
                        "FamilyItem_Document.IdFamilyItem INNER JOIN Document ON Document.Id = FamilyItem_Document.IdDocument WHERE" +
                        $" Document.Name IN({tipos1}) AND FamilyItem.IdManufacturer = 'ed6e9beb-f0e6-45a9-b394-812094b23dd2'";
                    // Any error from the query or the reader is swallowed, so manageFamilyItems
                    // stays as the grid pass left it.
                    try
                    {
                        using (SqlDataReader reader = AppCore.BdMelvilia.EjecutarConsulta(query))
                        {
                            if (reader != null && reader.HasRows)
                            {

                                while (reader.Read())
                                {
                                    Guid idItem = (Guid)reader["Id"];
                                    string type = (string)reader["Name"];
                                    // The last four characters of the document name (".rfa") are
                                    // cut off to get the type name, and the manufacturer id comes
                                    // from the constants instead of the row.
                                    ManageFamilyItem tmpObjectToUpdate = GetObjectsToUpdate(idItem, Quarovia.Constantes.idManufacturer, false, type.Substring(0, type.Length - 4));

                                    if (tmpObjectToUpdate != null && tmpObjectToUpdate.IdItem != Guid.Empty)
                                    {
                                        manageFamilyItems.Add(tmpObjectToUpdate);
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
            #endregion
            // For those users the request is made even when the list is empty.
            if (manageFamilyItems.Count > 0 || cManageUsers.isUserFromQuarovia())
            {
                manageFamilyItemsComunicacion = manageFamilyItems;
                MakeRequest(RequestId.ActualizarFamilias);
            }
        }

        /// <summary>
        /// Opens a fixed web address through the shell's default handler; if that throws, an error
        /// message showing the address is displayed instead.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo("https://portal.example") { UseShellExecute = true });
            }
            catch (Exception)
            {
                Mensajes.MostrarError(Conversion.Idioma("Could not open the link: ") + "https://portal.example");
            }

        }

        /// <summary>
        /// Sets star widths of 1:4:4:1:1 on the five named columns of the first layout, and
        /// 2:4:4:1:1 on the second. When the grid's width is known, the second layout switches to
        /// pixel widths in elevenths. Example: with ActualWidth 1100 the widths are Image 76,
        /// Family 383, Type 383, Cantidad 100, ManufacturerImage 100.
        /// </summary>
        public void resetearMedidasGrid()
        {
            // Any exception while sizing is swallowed, and the widths already set stay in place.
            try
            {
                // The right margin starts at 20 and becomes 38 below when the content is taller
                // than the viewport.
                grdArchivos2.Margin = new Thickness(20, 0, 20, 54.5);

                if (grdArchivos.DataSource != null)
                {
                    grdArchivos.FieldLayouts[0].Fields["Image"].Width = new FieldLength(1, FieldLengthUnitType.Star);
                    grdArchivos.FieldLayouts[0].Fields["Family"].Width = new FieldLength(4, FieldLengthUnitType.Star);
                    grdArchivos.FieldLayouts[0].Fields["Type"].Width = new FieldLength(4, FieldLengthUnitType.Star);
                    grdArchivos.FieldLayouts[0].Fields["Cantidad"].Width = new FieldLength(1, FieldLengthUnitType.Star);
                    grdArchivos.FieldLayouts[0].Fields["ManufacturerImage"].Width = new FieldLength(1, FieldLengthUnitType.Star);

                    if (grdArchivos.FieldLayouts.Count > 1)
                    {
                        grdArchivos.FieldLayouts[1].Fields["Image"].Width = new FieldLength(2, FieldLengthUnitType.Star);
                        grdArchivos.FieldLayouts[1].Fields["Family"].Width = new FieldLength(4, FieldLengthUnitType.Star);
                        grdArchivos.FieldLayouts[1].Fields["Type"].Width = new FieldLength(4, FieldLengthUnitType.Star);
                        grdArchivos.FieldLayouts[1].Fields["Cantidad"].Width = new FieldLength(1, FieldLengthUnitType.Star);
                        grdArchivos.FieldLayouts[1].Fields["ManufacturerImage"].Width = new FieldLength(1, FieldLengthUnitType.Star);

                        // ActualWidth is 0 before layout has run; in that case only the star
                        // widths apply.
                        if (grdArchivos.ActualWidth != 0)
                        {
                            grdArchivos.FieldLayouts[1].Fields["Image"].Width = new FieldLength((grdArchivos.ActualWidth / 11) - 24);
                            grdArchivos.FieldLayouts[1].Fields["Family"].Width = new FieldLength((4 * grdArchivos.ActualWidth / 11) - 17);
                            grdArchivos.FieldLayouts[1].Fields["Type"].Width = new FieldLength((4 * grdArchivos.ActualWidth / 11) - 17);
                            grdArchivos.FieldLayouts[1].Fields["Cantidad"].Width = new FieldLength((grdArchivos.ActualWidth / 11));
                            grdArchivos.FieldLayouts[1].Fields["ManufacturerImage"].Width = new FieldLength(grdArchivos.ActualWidth / 11);
                        }
                    }
                    // ViewportHeight smaller than ExtentHeight means the rows overflow the visible
                    // area.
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

        /// <summary>
        /// Recomputes the column widths on every resize, because the pixel widths depend on
        /// ActualWidth.
        /// </summary>
        private void grdArchivos_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            resetearMedidasGrid();
        }

        /// <summary>
        /// Subscribes to ContentRendered on the presentation source so that InicializarInfo runs
        /// only after the window has drawn. Each Loaded event adds another subscription.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            PresentationSource source = PresentationSource.FromVisual((Visual)(sender));
            source.ContentRendered += ContentRendered;
        }

        private void ContentRendered(object sender, EventArgs e)
        {
            // Gets the UIApplication from UIApplicationHolder rather than from the event
            // arguments.
            UIApplication uiapp = UIApplicationHolder.GetUIApplication();
            InicializarInfo(uiapp);
        }

        /// <summary>
        /// Clears the static lists, then fills the view either from the data cached for the active
        /// document or by running the wait window and caching its results.
        /// </summary>
        public void InicializarInfo(UIApplication uiapp)
        {
            WakeUp();
            Variables.ElementosParaEliminarParametros.Clear();
            Variables.ElementosParaEliminarParametrosMDN.Clear();
            Variables.TiposExistentesCopiados.Clear();

            //Si en los datos de dibujo hay un puntero a datosActuales
            DatosDibujo.Datos datos = App.datosDibujo[App.Document];
            // If cached results exist for this document, they are shown directly and the scan is
            // skipped.
            if (datos.datosActuales != null && datos.datosActuales.Count > 0)
            {
                InicializarVistaConDatos(uiapp, datos.datosActuales, datos.versionActualizar, datos.obsoletos, datos.groups, datos.yaProcesadas);
                return;
            }
            else
            {
                // Created here so the wait window always receives a dictionary it can fill.
                if (datos.yaProcesadas == null)
                {
                    datos.yaProcesadas = new Dictionary<string, bool>();
                }
                // The wait window is owned by this window, gets the same size and is drawn half
                // transparent.
                EsperaControl espera = new EsperaControl(document, datos.yaProcesadas) { Owner = this };
                espera.Width = Width;
                espera.Height = Height;
                espera.Opacity = 0.5;
                espera.AllowsTransparency = true;

                // The wait cursor covers the modal dialog and is set back to the arrow whatever
                // the dialog returns.
                Mouse.OverrideCursor = Cursors.Wait;
                //Guardar datos actuales para cuando se abra de nuevo se muestre lo ultimo visto
                if (espera.ShowDialog().GetValueOrDefault())
                {
                    // Results are cached only when ShowDialog returns true. A false or null result
                    // leaves the cache empty, so the next open scans again.
                    datos.datosActuales = espera.items;
                    datos.versionActualizar = espera.versionActualizar;
                    datos.obsoletos = espera.obsoletos;
                    datos.groups = espera.groups;
                    datos.yaProcesadas = espera.yaProcesadas;
                    InicializarVistaConDatos(uiapp, espera.items, espera.versionActualizar, espera.obsoletos, espera.groups, espera.yaProcesadas);
                }
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

    }
}
