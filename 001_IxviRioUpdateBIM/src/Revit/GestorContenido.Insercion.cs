/*
 * Handles inserting catalogue family items and groups into Revit, and filtering the catalogue grid
 * by parameters. Most handlers read the manufacturer from cmbFabricante and the selected row of
 * grdArchivos, then fill the shared manageFamilyItemComunicacion object before calling MakeRequest
 * with a RequestId naming the action, so the fields must be set before the request is made.
 * BuscarFamiliasParametros posts the current parameter set to a REST service and turns the
 * returned item ids into an OR filter on the grid. The insert-mode toggle keeps a "0"/"1" flag in
 * AppCore and the registry and swaps the button's image to match.
 */
using IxviRio.UpdateBIM.Core;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Selection;
using Infragistics.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.UI;
using IxviRio.UpdateBIM.Core.RevitUtils;
using System.Runtime;
using System.Net.NetworkInformation;
using System.Windows.Controls.Primitives;
using System.Net.Http;
using IxviRio.UpdateBIM.Core.Repositories;
using IxviRio.UpdateBIM.Core.RestModel;
using Newtonsoft.Json;
using System.IO;
using IxviRio.UpdateBIM.Manage.API;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Core.Package;
using Control = System.Windows.Controls.Control;
using System.Security;
using RestSharp;
using Newtonsoft.Json.Linq;
using Visibility = System.Windows.Visibility;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Infragistics.Controls.Editors.Primitives;
using IxviRio.UpdateBIM.Revit.Groups;
using System.Windows.Forms;
using WinForms = System.Windows.Forms;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Lógica de interacción para GestorContenido.xaml
    /// </summary>
    public partial class GestorContenido : Window
    {
        /// <summary>
        /// Sends the shared parameters object as JSON with the selected manufacturer's id, and
        /// reads the reply as a list of IdItem strings. cmbFabricante.SelectedItem must be a
        /// ManageManufacturer; otherwise the as-cast yields null and reading Id throws a
        /// NullReferenceException.
        /// </summary>
        private void BuscarFamiliasParametros()
        {
            var client = new RestClient("https://updatebim.example");
            var request = new RestRequest("parameters/list_familyitem", Method.Get);
            parameters.id_manufacturer = (cmbFabricante.SelectedItem as ManageManufacturer).Id;
            request.AddJsonBody(parameters);

            var body = client.ExecutePostAsync(request);

            // Reading Result blocks the calling thread until the reply arrives; on any status
            // other than OK the existing grid filter is left in place.
            if (body.Result.StatusCode == System.Net.HttpStatusCode.OK)
            {
                RemoveGridFilter("IdItem");
                List<string> familias = JsonConvert.DeserializeObject<List<string>>(body.Result.Content);
                RecordFilter recordFilter = new RecordFilter();
                recordFilter.FieldName = "IdItem";
                // When parameters were chosen but no family matched, a single Equals Guid.Empty
                // condition is added instead of an empty condition list, so only rows whose IdItem
                // is Guid.Empty can pass. For example, two parameters and a reply of [] give one
                // Guid.Empty condition.
                if (parameters.parameters.Count > 0 && (familias == null || familias.Count == 0))
                {
                    ComparisonCondition comparisonCondition = new ComparisonCondition(ComparisonOperator.Equals, Guid.Empty);
                    recordFilter.Conditions.Add(comparisonCondition);
                }
                else
                {
                    // If the service returns null while no parameters are set, it is treated as
                    // an empty list.
                    foreach (var familia in familias ?? new List<string>())
                    {
                        // Each returned id becomes its own Equals condition; a reply of ["a","b"]
                        // yields two conditions, and the Or operator set below lets a row pass if
                        // its IdItem equals either.
                        ComparisonCondition comparisonCondition = new ComparisonCondition(ComparisonOperator.Equals, familia);
                        recordFilter.Conditions.Add(comparisonCondition);
                    }

                }

                recordFilter.Conditions.LogicalOperator = LogicalOperator.Or;
                grdArchivos.FieldLayouts[0].RecordFilters.Add(recordFilter);
                // Runs after the filter is attached, so it works on the grid as filtered by this
                // search.
                numeroObjetosVista();
            }
            else
            {

            }

        }
        /// <summary>
        /// Acts only when a ManageManufacturer is selected. The manufacturer id is stored before
        /// the folder dialog opens, so on cancel IdManufacturer has already changed while
        /// DocumentRuta keeps its earlier value.
        /// </summary>
        private void btnParametros_Click(object sender, RoutedEventArgs e)
        {
            if (cmbFabricante.SelectedItem != null && cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer))
            {
                manageFamilyItemComunicacion.IdManufacturer = (cmbFabricante.SelectedItem as ManageManufacturer).Id;
                FolderBrowserDialog dialogo = new FolderBrowserDialog();
                if (dialogo.ShowDialog() == WinForms.DialogResult.OK)
                {
                    var path = dialogo.SelectedPath;

                    manageFamilyItemComunicacion.DocumentRuta = path;

                    // CargarParametros reads the id and folder from manageFamilyItemComunicacion,
                    // which is why both are set first.
                    MakeRequest(RequestId.CargarParametros);
                }
            }

        }

        private void btnInsertarGrupo_Click(object sender, RoutedEventArgs e)
        {
            // An MD5 equal to this marker string sends the item through CargarArchivoGrupo instead
            // of the LoadFamilia request.
            if (manageFamilyItemComunicacion.MD5 == "ARCHIVOPLANTILLA")
            {
                CargarArchivoGrupo();

            }
            else
            {
                MakeRequest(RequestId.LoadFamilia);
                RevitViews.SetRevitFocus(uiapp);
            }

        }
        /// <summary>
        /// Needs a selected manufacturer and exactly one selected row whose data item is a
        /// ManageFamilyItem with a non-empty IdItem; if any check fails it returns without doing
        /// anything. The row's item replaces the shared manageFamilyItemComunicacion.
        /// </summary>
        private void CargarArchivoGrupo()
        {
            if (cmbFabricante.SelectedItem != null && cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer))
            {
                ManageManufacturer fabricante_select = cmbFabricante.SelectedItem as ManageManufacturer;
                if (grdArchivos.SelectedItems.Count() == 1)
                {
                    var record = grdArchivos.SelectedItems.Records[0] as DataRecord;
                    if (record.DataItem.GetType() == typeof(ManageFamilyItem))
                    {
                        manageFamilyItemComunicacion = record.DataItem as ManageFamilyItem;
                        if (manageFamilyItemComunicacion.IdItem != Guid.Empty)
                        {
                            // DocumentRuta first holds only the temp folder, which GetRfaFromBD
                            // gets as its destination; the file name is appended afterwards to
                            // form the full path, e.g. a temp path ending in a separator plus
                            // "Muro.rvt".
                            manageFamilyItemComunicacion.DocumentRuta = System.IO.Path.GetTempPath();
                            manageFamilyItemComunicacion.IsRVT = true;
                            // The key passed is IdManufacturer, IdItem and MD5 joined by
                            // underscores.
                            FamilyInteractions.GetRfaFromBD(System.IO.Path.GetFileNameWithoutExtension(manageFamilyItemComunicacion.DocumentName), manageFamilyItemComunicacion.DocumentRuta, manageFamilyItemComunicacion.IdData, manageFamilyItemComunicacion.IdManufacturer.ToString() + "_" + manageFamilyItemComunicacion.IdItem.ToString() + "_" + manageFamilyItemComunicacion.MD5, System.IO.Path.GetExtension(manageFamilyItemComunicacion.DocumentName));
                            manageFamilyItemComunicacion.DocumentRuta += manageFamilyItemComunicacion.DocumentName;
                            // The class is cleared and cargaDirecta set to false before
                            // GetProjectInfo is requested, so the request does not act on values
                            // left from an earlier load.
                            manageFamilyClassComunicacion = null;
                            cargaDirecta = false;
                            MakeRequest(RequestId.GetProjectInfo);
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Metodo que permite insertar todos los tipos o solo el seleccionado
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInsertarSoloTipoSeleccionado_Click(object sender, RoutedEventArgs e)
        {
            // Any value other than "1", including null, switches the flag to "1"; the new value is
            // written to the registry as well, so it persists.
            if (AppCore.insertOnlySelectedType == "1")
            {
                AppCore.insertOnlySelectedType = "0";
                AppCore.SetValorRegistroString(@"SOFTWARE\IXVIRIO\UpdateBIM", "InserOnlySelectedType", "0");

            }
            else
            {
                AppCore.insertOnlySelectedType = "1";
                AppCore.SetValorRegistroString(@"SOFTWARE\IXVIRIO\UpdateBIM", "InserOnlySelectedType", "1");

            }

            // Exceptions while loading the image are swallowed, so the flag stays toggled even if
            // the button keeps its old picture and tooltip.
            try
            {
                if (AppCore.insertOnlySelectedType == "1")
                {
                    Image image = new Image();
                    var Appcore = new AppCore();
                    image.Source = Appcore.LoadImageResource("Resources.InsertarSoloTipoSeleccionado.png");
                    btnInsertarSoloTipoSeleccionado.Content = image;
                    btnInsertarSoloTipoSeleccionado.ToolTip = Conversion.Idioma("Insertar solo el tipo seleccionado");
                }
                else
                {
                    Image image = new Image();
                    var Appcore = new AppCore();
                    image.Source = Appcore.LoadImageResource("Resources.InsertarTodosTipos.png");
                    btnInsertarSoloTipoSeleccionado.Content = image;
                    btnInsertarSoloTipoSeleccionado.ToolTip = Conversion.Idioma("Insertar todos los tipos");

                }
            }
            catch (Exception ex)
            {


            }

        }

        /// <summary>
        /// Works only with exactly one selected row. If its data item is not a ManageFamilyItem,
        /// the newly constructed empty item is passed to the form instead.
        /// </summary>
        private void btnConsultarTiposTxt_Click(object sender, RoutedEventArgs e)
        {
            if (grdArchivos.SelectedItems.Count() == 1)
            {
                ManageFamilyItem manageFamilyItem = new ManageFamilyItem();
                var record = grdArchivos.SelectedItems.Records[0] as DataRecord;
                Guid id = (Guid)record.Cells[1].Value;

                if (record.DataItem.GetType() == typeof(ManageFamilyItem))
                {
                    manageFamilyItem = record.DataItem as ManageFamilyItem;
                }
                if (manageFamilyItem != null)
                {
                    List<string> listaTipos = new List<string>();
                    using (var frmInfoTipos = new FrmInfoFamiliaTxt(manageFamilyItem, listaTipos))
                    {
                        // Types are inserted only when the form closes with OK and returns at
                        // least one type name.
                        if (frmInfoTipos.ShowDialog() == WinForms.DialogResult.OK)
                        {
                            listaTipos = frmInfoTipos.listaTiposaInsertar;
                            if (listaTipos.Count > 0)
                            {
                                insertarTipoDesdeFormularioAux(listaTipos);
                            }

                        }
                        else
                        {
                            //Cuando se cierra la ventana
                        }

                    }

                }
            }
        }

        /// <summary>
        /// Método que permite enviar alos siguientes métodos el objeto a insertar con la lista de tipos que seinsertarán
        /// </summary>
        /// <param name="listaTipos"></param>
        internal void insertarTipoDesdeFormularioAux(List<string> listaTipos)
        {
            // Rebuilds the item from cell positions of the selected grid row, so it depends on a
            // row still being selected and on the column order; reordering columns changes which
            // values are read.
            ManageManufacturer fabricante_select = cmbFabricante.SelectedItem as ManageManufacturer;
            var record = grdArchivos.SelectedItems.Records[0] as DataRecord;
            //Re-armamos el objeto familia con la información completa
            manageFamilyItemComunicacion = new ManageFamilyItem() { DocumentName = record.Cells[7].Value.ToString() };
            // The folder comes from the tree path for cell 2, and the document name is appended
            // with a backslash, e.g. folder "A\B" and "Casa.rvt" give "A\B\Casa.rvt".
            manageFamilyItemComunicacion.DocumentRuta = obtenerRutaDelArbol(record.Cells[2].Value.ToString(), treeNiveles.Nodes, true) + "\\" + manageFamilyItemComunicacion.DocumentName;
            manageFamilyItemComunicacion.IdManufacturer = (Guid)record.Cells[15].Value;
            manageFamilyItemComunicacion.IdItem = (Guid)record.Cells[1].Value;
            manageFamilyItemComunicacion.MD5 = record.Cells[8].Value.ToString();
            manageFamilyItemComunicacion.IdData = (Guid)record.Cells[4].Value;
            manageFamilyItemComunicacion.IsInsertable = Convert.ToBoolean(record.Cells[10].Value.ToString());
            manageFamilyItemComunicacion.IsMaterial = Convert.ToBoolean(record.Cells[11].Value.ToString());
            manageFamilyItemComunicacion.IsRVT = false;
            manageFamilyItemComunicacion.IsGroup = false;
            manageFamilyItemComunicacion.Usetxt = true;
            // The extension check ignores case, so "Casa.Rvt" also marks the item as RVT.
            if (System.IO.Path.GetExtension(manageFamilyItemComunicacion.DocumentRuta).ToUpper() == ".RVT")
            {
                manageFamilyItemComunicacion.IsRVT = true;
            }
            idItemaInsertar = manageFamilyItemComunicacion.IdItem;
            listaTiposaInsertar = listaTipos;


            // One type sets insertarMultiplesTipos to false; two or more set it to true.
            if (listaTiposaInsertar.Count > 1)
            {
                insertarMultiplesTipos = true;
            }
            else
            {
                insertarMultiplesTipos = false;
            }

            // All fields above and listaTiposaInsertar must be set before this request, since it
            // reads them from shared state.
            MakeRequest(RequestId.LoadFamiliaMultiple);

            tiposExpandido = false;
            cambiarTamanoVentanaTipos(false);



        }




        /// <summary>
        /// Needs a selected manufacturer and an active tree node; otherwise nothing happens. The
        /// shared item is reset to an empty group before any check runs.
        /// </summary>
        private void btnNuevoGroup_Click(object sender, RoutedEventArgs e)
        {
            var idManufacturer = string.Empty;
            manageFamilyItemComunicacion = new ManageFamilyItem() { Types = new List<ManageFamilyTypes>(), Materials = new List<ManageFamilyTypes>(), IsGroup = true };
            ManageFamilyClass manageFamilyClass = new ManageFamilyClass();
            if (cmbFabricante.SelectedItem != null && cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer))
            {
                ManageManufacturer fabricante_select = cmbFabricante.SelectedItem as ManageManufacturer;
                if (treeNiveles.ActiveDataItem != null)
                {
                    manageFamilyClass = GetClassFromNivel(fabricante_select.Id);
                    manageFamilyItemComunicacion.IdManufacturer = fabricante_select.Id;
                    idManufacturer = fabricante_select.Id.ToString();

                    // Creating is blocked when the manufacturer is on the free rate and its used
                    // MB has reached or passed MBMax, e.g. MB 500 with MBMax 500. If MB is null
                    // the check is false and creation continues.
                    bool copy = (fabricante_select.IsFreeRateMB == "true" && fabricante_select.MB != null && (fabricante_select.MB == fabricante_select.MBMax || fabricante_select.MB > fabricante_select.MBMax));

                    if (copy)
                    {
                        Mensajes.MostrarAviso(Conversion.Idioma("Ya ha ocupado el espacio máximo permitido, no puede crear nuevos objetos."));
                        return;
                    }

                    // Removes every backslash from the class's tree path, so "A\B" becomes "AB".
                    ruta_grupo = manageFamilyClass.RutaArbol.ToString().Replace(@"\", ""); ;
                    ruta_grupo = ruta_grupo.Replace("\\", "");

                    
                    using (IxviRio.UpdateBIM.Revit.Groups.FrmGrupos frmGrupos = new IxviRio.UpdateBIM.Revit.Groups.FrmGrupos(uiapp, ruta_grupo, nameFile, idManufacturer, manageFamilyClass, fabricante_select))
                    {
                        frmGrupos.ShowDialog();
                        // After the modal group form closes, the grid is reloaded keeping the
                        // selected item's id, or with Guid.Empty when nothing is selected; with
                        // two or more rows selected no reload happens.
                        if (cmbFabricante.SelectedItem != null && cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer))
                        {
                            ManageManufacturer fabricante_selectAux = cmbFabricante.SelectedItem as ManageManufacturer;
                            if (grdArchivos.SelectedItems.Count() == 1)
                            {
                                var record = grdArchivos.SelectedItems.Records[0] as DataRecord;
                                Guid id_item = (Guid)record.Cells[1].Value;
                                cargarItems(fabricante_select, id_item);
                            }
                            else if (grdArchivos.SelectedItems.Count() == 0)
                            {
                                cargarItems(fabricante_select, Guid.Empty);
                            }

                        }
                    }
                }
            }
        }

    }
}
