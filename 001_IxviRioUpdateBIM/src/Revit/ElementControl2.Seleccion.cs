/*
 * Handles selection and navigation for the family grids in this window. A combo choice turns into
 * a "Version" record filter on both file grids. A single click asks for a project family load. A
 * click on a detail row prunes deleted elements, finds a view that shows them, and selects them in
 * Revit. A double click builds the family and type data used by a LoadFamilia request. The
 * handlers share window fields (scrollPosition, the version lists, obsoletos, recargar,
 * doubleClick, expansionIndicatorDoubleClick, document) and static Core.Variables values, and they
 * hand the work to Revit through MakeRequest.
 */
#region Librerias
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Infragistics.Windows.DataPresenter;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.RevitUtils;
using IxviRio.UpdateBIM.Manage.Model;
using ComparisonCondition = Infragistics.Windows.Controls.ComparisonCondition;
using ComparisonOperator = Infragistics.Windows.Controls.ComparisonOperator;
using LogicalOperator = Infragistics.Windows.Controls.LogicalOperator;
#endregion

namespace IxviRio.UpdateBIM.Revit
{
    public partial class ElementControl2 : Window
    {
        #region Propiedades

        /// <summary>
        /// Runs after the grid's data source is replaced. It puts back the vertical offset saved in
        /// scrollPosition and then resets grid measurements through resetearMedidasGrid.
        /// </summary>
        private void grdArchivos_DataSourceChanged(object sender, RoutedPropertyChangedEventArgs<System.Collections.IEnumerable> e)
        {
            // ScrollInfo can be null before the grid has been laid out, so the offset is restored
            // only once it exists.
            if (grdArchivos.ScrollInfo != null)
            {
                grdArchivos.ScrollInfo.SetVerticalOffset(scrollPosition);
            }
            foreach (var record in grdArchivos.Records)
            {
                // Only the record whose index equals Count - 1 triggers the updates below. With
                // zero records the buttons and combos keep their current state.
                if (record.Index == grdArchivos.Records.Count - 1)
                {
                    // App._esAutorizado decides whether the update-all button is shown. Hidden
                    // still keeps its layout space, unlike Collapsed.
                    if (App._esAutorizado)
                    {
                        btnActualizarTodos.Visibility = System.Windows.Visibility.Visible;
                        btnActualizarTodos.IsEnabled = true;
                    }
                    else
                    {
                        btnActualizarTodos.Visibility = System.Windows.Visibility.Hidden;
                        btnActualizarTodos.IsEnabled = false;
                    }
                    // The filter and manufacturer combos are enabled only after the grid holds at
                    // least one record.
                    cmbVisibility.IsEnabled = true;
                    cmbFabricante.IsEnabled = true;
                }
            }
            resetearMedidasGrid();
        }

        private void cmbVisibility_SelectionChanged(object sender, Infragistics.Controls.Editors.SelectionChangedEventArgs e)
        {
            // A new filter changes which rows exist, so the saved scroll offset goes back to the
            // top before filtering.
            scrollPosition = 0;
            if (grdArchivos.ScrollInfo != null)
            {
                grdArchivos.ScrollInfo.SetVerticalOffset(scrollPosition);
            }

            // The filter is applied only for exactly one added DataRowView. The exact type
            // comparison rejects derived types, and a cleared selection leaves the current filters
            // in place.
            if (e.AddedItems != null && e.AddedItems.Count == 1 && e.AddedItems[0].GetType() == typeof(System.Data.DataRowView))
            {
                System.Data.DataRowView drv = e.AddedItems[0] as System.Data.DataRowView;

                // The same row drives both grids, so grdArchivos and grdArchivos2 always show the
                // same version filter.
                ChangeGridView(drv, grdArchivos);
                ChangeGridView(drv, grdArchivos2);
            }
        }

        /// <summary>
        /// Column 0 of the chosen row is a code. "2" keeps versions other than "NONUBE". "3" keeps
        /// the prefixes listed in versionActualizar and versionActualizarParametros, or "NUBE" when
        /// both lists are empty. "4" keeps the prefixes in obsoletos, or "NUBE" when that list is
        /// empty. "5" keeps "NONUBE". Any other code adds a filter with no conditions.
        /// </summary>
        private void ChangeGridView(System.Data.DataRowView drv, XamDataGrid grid)
        {
            // Removing the earlier "Version" filter first stops conditions from piling up across
            // combo changes.
            RemoveGridFilter("Version", grid);

            Infragistics.Windows.DataPresenter.RecordFilter recordFilter = new Infragistics.Windows.DataPresenter.RecordFilter();
            recordFilter.FieldName = "Version";

            if (drv.Row.ItemArray[0].ToString() == "2")
            {
                ComparisonCondition comparisonCondition = new ComparisonCondition(ComparisonOperator.NotEquals, "NONUBE");
                recordFilter.Conditions.Add(comparisonCondition);
            }
            else if (drv.Row.ItemArray[0].ToString() == "3")
            {
                if (versionActualizar.Count > 0 || versionActualizarParametros.Count > 0)
                {
                    foreach (string version in versionActualizar)
                    {
                        if (!string.IsNullOrEmpty(version))
                        {
                            // The match value is the first three underscore parts, so "A_B_C_D"
                            // becomes "A_B_C". Each non-empty entry needs at least two
                            // underscores, or the Split indexing throws.
                            string array1 = string.Join("_", version.Split('_')[0], version.Split('_')[1], version.Split('_')[2]);
                            ComparisonCondition comparisonCondition1 = new ComparisonCondition(ComparisonOperator.Equals, array1);
                            recordFilter.Conditions.Add(comparisonCondition1);
                        }
                    }

                    foreach (string version in versionActualizarParametros)
                    {
                        if (!string.IsNullOrEmpty(version))
                        {
                            string array1 = string.Join("_", version.Split('_')[0], version.Split('_')[1], version.Split('_')[2]);
                            ComparisonCondition comparisonCondition1 = new ComparisonCondition(ComparisonOperator.Equals, array1);
                            recordFilter.Conditions.Add(comparisonCondition1);
                        }
                    }
                }
                else
                {
                    ComparisonCondition comparisonCondition = new ComparisonCondition(ComparisonOperator.Equals, "NUBE");
                    recordFilter.Conditions.Add(comparisonCondition);
                }
            }
            else if (drv.Row.ItemArray[0].ToString() == "4")
            {
                if (obsoletos.Count > 0)
                {
                    foreach (string version in obsoletos)
                    {
                        if (!string.IsNullOrEmpty(version))
                        {
                            string array1 = string.Join("_", version.Split('_')[0], version.Split('_')[1], version.Split('_')[2]);
                            ComparisonCondition comparisonCondition1 = new ComparisonCondition(ComparisonOperator.Equals, array1);
                            recordFilter.Conditions.Add(comparisonCondition1);
                        }
                    }
                }
                else
                {
                    ComparisonCondition comparisonCondition = new ComparisonCondition(ComparisonOperator.Equals, "NUBE");
                    recordFilter.Conditions.Add(comparisonCondition);
                }
            }
            else if (drv.Row.ItemArray[0].ToString() == "5")
            {
                ComparisonCondition comparisonCondition = new ComparisonCondition(ComparisonOperator.Equals, "NONUBE");
                recordFilter.Conditions.Add(comparisonCondition);
            }

            // Or means a record passes when it matches any one listed version. With a single
            // condition the operator makes no difference.
            recordFilter.Conditions.LogicalOperator = LogicalOperator.Or;

            // The filter is added to the first field layout only, which is expected to hold the
            // Version field.
            grid.FieldLayouts[0].RecordFilters.Add(recordFilter);

            // Only the main grid tracks its selection here. A selected record that the new filter
            // hides is deselected and deactivated. Otherwise recargar is set so the selection gets
            // reloaded.
            if (grid.Name == "grdArchivos")
            {
                if (grdArchivos.SelectedItems.Count() == 1)
                {
                    DataRecord dataRecord = grdArchivos.SelectedItems.Records[0] as DataRecord;

                    // IsFilteredOut is a nullable bool, and null counts as visible.
                    if (dataRecord.IsFilteredOut.HasValue && Convert.ToBoolean(dataRecord.IsFilteredOut))
                    {
                        grdArchivos.SelectedItems.Records.Clear();
                        grdArchivos.ActiveRecord = null;
                    }
                    else
                    {
                        recargar = true;
                    }
                }
            }
        }

        #endregion

        #region Funcionalidad

        /// <summary>
        /// Any change first hides the single-update button and resets the types grid margin.
        /// </summary>
        private void grdArchivos_SelectedItemsChanged(object sender, Infragistics.Windows.DataPresenter.Events.SelectedItemsChangedEventArgs e)
        {
            btnActualizar.IsEnabled = false;
            btnActualizar.Visibility = System.Windows.Visibility.Hidden;
            grdTipos.Margin = new Thickness(10, 5, 20, 20);

            // Exactly one selected record starts the timer, which defers the detail load. Zero or
            // several selected records clear the details through limpiar.
            if (grdArchivos.SelectedItems.Count() == 1)
            {
                timer.Start();
            }
            else
            {
                limpiar();
            }
        }

        /// <summary>
        /// Clears both static names first, so a click that cannot fill both never reuses names from
        /// an earlier click.
        /// </summary>
        private void DataRecordPresenter_MouseDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Core.Variables.nombreTipoSeleccionado = string.Empty;
            Core.Variables.nombreFamiliaSeleccionada = string.Empty;
            if (grdArchivos.SelectedItems != null && grdArchivos.SelectedItems.Records.Count > 0)
            {
                DataRecord drecord = grdArchivos.SelectedItems.Records[0] as DataRecord;

                // The family name comes from cell 1 of the selected record, and only when that
                // record has more than 8 cells.
                if (drecord.Cells.Count > 8)
                {
                    Core.Variables.nombreFamiliaSeleccionada = drecord.Cells[1].Value.ToString();
                }

                // e.Source is the presenter that was actually clicked, which can be a child row
                // rather than the selected parent. Its cell 0 supplies the type name.
                if (e.Source is RecordPresenter)
                {
                    RecordPresenter rp = e.Source as RecordPresenter;

                    DataRecord dataRecord = rp.Record as DataRecord;
                    
                    Core.Variables.nombreTipoSeleccionado = dataRecord.Cells[0].Value.ToString();
                }

                // A LoadFamiliadeProyecto request is made only when both names were filled.
                if (!string.IsNullOrEmpty(Core.Variables.nombreFamiliaSeleccionada) && !string.IsNullOrEmpty(Core.Variables.nombreTipoSeleccionado))
                {
                    MakeRequest(RequestId.LoadFamiliadeProyecto);
                }
            }
        }

        /// <summary>
        /// Treats an element as hidden when its view bounding box does not lie strictly inside the
        /// view's crop box in X and Y. Z is ignored. For a crop box spanning X 0..10, an element
        /// spanning 2..12 fails because 12 is not below 10, and touching edges also fail. Otherwise
        /// the answer comes from Element.IsHidden.
        /// </summary>
        private bool IsElementHiddenInView(ElementId eId, View v)
        {
            Element ele = document.GetElement(eId);

            if (v.CropBox != null)
            {
                BoundingBoxXYZ cropBox = v.CropBox;
                BoundingBoxXYZ elementBox = ele.get_BoundingBox(v);

                if (!(elementBox.Min.X > cropBox.Min.X 
                    && elementBox.Max.X < cropBox.Max.X 
                    && elementBox.Min.Y > cropBox.Min.Y 
                    && elementBox.Max.Y < cropBox.Max.Y))
                {
                    return true;
                }
            }

            return ele.IsHidden(v);
        }

        /// <summary>
        /// Returns the first non-template view in which every selected id is collected and is not
        /// hidden per IsElementHiddenInView. One failing id resets vista to null and moves on to the next
        /// view. The outer else stops the loop as soon as a view has been chosen.
        /// </summary>
        private View getViewPlan(List<View> planos, List<ElementId> seleccion)
        {
            View vista = null;
            foreach (var vv in planos)
            {
                if (ReferenceEquals(vista, null))
                {
                    if (!vv.IsTemplate)
                    {
                        // A collector built with a view id returns only elements visible in that
                        // view, so Contains below checks visibility, not just existence.
                        List<ElementId> idelements = new FilteredElementCollector(document, vv.Id).ToElementIds().ToList();
                        if (idelements.Count > 0)
                        {
                            // An empty selection list never assigns vista, so every view is passed
                            // over and the method returns null.
                            foreach (var s in seleccion)
                            {
                                if (idelements.Contains(s) && !IsElementHiddenInView(s, vv))
                                {
                                    vista = vv;
                                }
                                else
                                {
                                    vista = null;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    break;
                }
            }

            return vista;
        }

        /// <summary>
        /// Acts only on rows whose cell 4 holds a List&lt;ElementId&gt;. It removes ids of deleted
        /// elements, picks a view, activates it, then shows and selects the remaining elements. Any
        /// exception is swallowed, so a failure leaves Revit's view and selection only partly
        /// changed.
        /// </summary>
        private void DataRecordPresenter_MouseDown_2(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender.GetType() == typeof(DataRecordPresenter))
            {
                DataRecordPresenter drp = sender as DataRecordPresenter;

                if (drp.DataRecord.Cells[4].Value.GetType() == typeof(List<ElementId>))
                {
                    try
                    {
                        View viewFinal = null;

                        List<ElementId> detail = drp.DataRecord.Cells[4].Value as List<ElementId>;

                        List<ElementId> listIdDetalles = GetOnlyValidObjecs(detail);

                        // A shorter list means some elements were deleted after the detail rows
                        // were built. The counts shown in both grids are then recomputed.
                        if (listIdDetalles.Count != detail.Count)
                        {
                            int elementCounter = 0;
                            foreach (IxviRio.UpdateBIM.Core.Model.ManageIndividualItems mi in grdDetalles.DataSource as ObservableCollection<IxviRio.UpdateBIM.Core.Model.ManageIndividualItems>)
                            {
                                mi.UniqueId = GetOnlyValidObjecs(mi.UniqueId);
                                mi.Cantidad = mi.UniqueId.Count;
                                // elementCounter adds up the valid ids across all detail items.
                                // For example, items left with 3 and 2 valid ids give a parent
                                // Cantidad of 5.
                                elementCounter += mi.UniqueId.Count;
                            }

                            // The items were changed in place, so each record is refreshed to show
                            // the new UniqueId counts.
                            foreach (DataRecord recordDetalles in grdDetalles.Records)
                            {
                                recordDetalles.RefreshCellValues();
                            }

                            if (grdArchivos.SelectedDataItem != null && grdArchivos.SelectedItems != null && (grdArchivos.SelectedItems.Records).Count > 0)
                            {
                                (grdArchivos.SelectedDataItem as IxviRio.UpdateBIM.Core.Model.ManageItems).Cantidad = elementCounter;
                                (grdArchivos.SelectedItems.Records[0] as DataRecord).RefreshCellValues();
                            }
                        }
                        if (listIdDetalles.Count > 0)
                        {
                            // These are all ViewPlan elements, templates included. getViewPlan
                            // skips the templates.
                            List<View> plans = new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Views).OfClass(typeof(ViewPlan)).ToElements().Cast<View>().ToList();

                            // Plans tied to the level named in cell 0 of the clicked row are tried
                            // first.
                            List<View> plansFiltered = plans.Where(elem => elem.GenLevel != null && elem.GenLevel.Name == drp.DataRecord.Cells[0].Value.ToString()).ToList();

                            if (plansFiltered != null && plansFiltered.Count > 0)
                            {
                                viewFinal = getViewPlan(plansFiltered, listIdDetalles);
                            }

                            // The fallback goes from level plans to any plan, then to any 3D view,
                            // then to any view. Each step runs only when the step before it found
                            // nothing.
                            if (ReferenceEquals(viewFinal, null))
                            {
                                viewFinal = getViewPlan(plans, listIdDetalles);
                                if (ReferenceEquals(viewFinal, null))
                                {
                                    plans = new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Views).OfClass(typeof(View3D)).ToElements().Cast<View>().ToList();
                                    viewFinal = getViewPlan(plans, listIdDetalles);
                                    if (ReferenceEquals(viewFinal, null))
                                    {
                                        plans = new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Views).ToElements().Cast<View>().ToList();
                                        viewFinal = getViewPlan(plans, listIdDetalles);
                                    }
                                }
                            }

                            UIApplication uiapp = new UIApplication(document.Application);
                            // The view is activated only when one was found and is still valid.
                            // Otherwise the elements are still shown and selected below.
                            if (!ReferenceEquals(viewFinal, null) && viewFinal.IsValidObject)
                            {
                                uiapp.ActiveUIDocument.ActiveView = viewFinal;


                                // Only the first valid id decides which category is made visible.
                                // Other ids in the list may belong to other categories.
                                Element ele = document.GetElement(listIdDetalles[0]);
                                // Groups are skipped. The category is switched visible only when
                                // the view allows visibility control for it.
                                if (ele.GetType() != typeof(Group) &&ele.Category != null && ele.Category.get_AllowsVisibilityControl(viewFinal))
                                {
                                    ele.Category.set_Visible(viewFinal, true);
                                }
                            }

                            
                            // listIdDetalles is non-empty here, so ShowElements and SetElementIds
                            // always receive at least one id.
                            uiapp.ActiveUIDocument.ShowElements(listIdDetalles);
                            uiapp.ActiveUIDocument.Selection.SetElementIds(listIdDetalles);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Keeps, in their original order, the ids whose element still exists in the document and
        /// is valid. Duplicate ids are kept.
        /// </summary>
        private List<ElementId> GetOnlyValidObjecs(List<ElementId> detail)
        {
            List<ElementId> details = new List<ElementId>();

            foreach (ElementId elementId in detail)
            {
                Element element = document.GetElement(elementId);
                if (element != null && element.IsValidObject)
                {
                    details.Add(elementId);
                }
            }

            return details;
        }

        /// <summary>
        /// Clears the static texture, version and type collections on every double click, including
        /// ones that are ignored.
        /// </summary>
        private void DataRecord_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Variables.texturesNamebyObject.Clear();
            Variables.versionFileInProcess.Clear();
            Variables.listTypesInProject.Clear();

            if (sender.GetType() == typeof(DataRecordPresenter))
            {
                DataRecordPresenter drp = sender as DataRecordPresenter;

                // A double click on an expansion indicator sets expansionIndicatorDoubleClick.
                // That click is ignored, and the flag is reset at the end of the handler.
                if (drp.Record.GetType() == typeof(DataRecord) && !expansionIndicatorDoubleClick)
                {
                    doubleClick = true;

                    if ((grdArchivos.SelectedItems.Records).Count > 0)
                    {
                        DataRecord drecord = grdArchivos.SelectedItems.Records[0] as DataRecord;

                        // && binds tighter than ||, so this is two separate tests: cell 9 is
                        // "True" on rows with more than 8 cells, or cell 15 is "True" on rows with
                        // more than 14 cells. Passing either one leads to LoadFamilia. Otherwise
                        // the project family is loaded by name.
                        if ((drecord.Cells.Count > 8 && drecord.Cells[9].Value.ToString() == "True") || drecord.Cells.Count > 14 && drecord.Cells[15].Value.ToString() == "True")
                        {
                            manageFamilyItemComunicacion = new ManageFamilyItem();
                            ManageFamilyTypesComunicacion = new ManageFamilyTypes();
                            manageFamilyItemComunicacion.ItemName = drecord.Cells[1].Value.ToString();
                            ManageFamilyTypesComunicacion.TiposName = drecord.Cells[2].Value.ToString();
                            // IsGroup is read only for the "ManageItems" layout. Every other
                            // layout counts as not a group.
                            manageFamilyItemComunicacion.IsGroup = drecord.FieldLayout.Key.ToString() == "ManageItems"? (bool)drecord.Cells["IsGroup"].Value : false;

                            // The catalog lookup runs only when Version has text and cell 8,
                            // compared in upper case, is not "NONUBE".
                            if (drecord.Cells["Version"].Value != null && !String.IsNullOrEmpty(drecord.Cells["Version"].Value.ToString()) && drecord.Cells[8].Value.ToString().ToUpper() != "NONUBE")
                            {
                                Guid idItem = Guid.Empty;
                                Guid idManufactorer = Guid.Empty;

                                // A cell that fails to parse leaves Guid.Empty, and the lookup
                                // then finds nothing.
                                Guid.TryParse(drecord.Cells[6].Value.ToString(), out idItem);
                                Guid.TryParse(drecord.Cells[7].Value.ToString(), out idManufactorer);

                                ManageFamilyItem manageFamilyItem = GetObjectsToUpdate(idItem, idManufactorer, Convert.ToBoolean(drecord.Cells[9].Value.ToString()), drecord.Cells[2].Value.ToString(), true);
                                // GetObjectsToUpdate returns a fresh object when nothing matches.
                                // An empty IdItem marks that case, and the communication object
                                // then keeps its grid values.
                                if (manageFamilyItem != null && manageFamilyItem.IdItem != Guid.Empty)
                                {
                                    // ItemName is overwritten with the full file path, replacing
                                    // the family name taken from cell 1.
                                    manageFamilyItemComunicacion.ItemName = manageFamilyItem.DocumentRuta;
                                    manageFamilyItemComunicacion.DocumentRuta = manageFamilyItem.DocumentRuta;
                                    manageFamilyItemComunicacion.IdData = manageFamilyItem.IdData;
                                    manageFamilyItemComunicacion.IdManufacturer = manageFamilyItem.IdManufacturer;
                                    manageFamilyItemComunicacion.IdItem = manageFamilyItem.IdItem;
                                    manageFamilyItemComunicacion.MD5 = manageFamilyItem.MD5;

                                    if (manageFamilyItem.Types != null && manageFamilyItem.Types.Count > 0)
                                    {
                                        ManageFamilyTypesComunicacion.TiposUniqueId = manageFamilyItem.Types[0].TiposUniqueId;
                                        ManageFamilyTypesComunicacion.IdTipos = manageFamilyItem.Types[0].IdTipos;
                                    }
                                }

                                // Obsolete status is checked against the full Version cell text,
                                // not the three-part prefix used by the filter.
                                if (obsoletos.Contains(drecord.Cells["Version"].Value.ToString()))
                                {
                                    manageFamilyItemComunicacion.IsObsoleto = true;
                                }
                            }

                            manageFamilyItemComunicacion.IsRVT = false;
                            // Cell 9 marks RVT rows. For those, cell 1 is also stored as the image
                            // path.
                            if (Convert.ToBoolean(drecord.Cells[9].Value.ToString()))
                            {
                                manageFamilyItemComunicacion.ImageRuta = drecord.Cells[1].Value.ToString();
                                manageFamilyItemComunicacion.IsRVT = true;
                            }

                            if (manageFamilyItemComunicacion.IsGroup)
                            {
                                manageFamilyItemComunicacion.DocumentName = drecord.Cells["Family"]?.Value?.ToString() ?? "";
                            }

                            if (manageFamilyItemComunicacion.IsGroup)
                            {
                                // A group version already set is kept. Only an empty value is
                                // filled from this row.
                                if (string.IsNullOrEmpty(Core.Variables.GroupVersionFile))
                                {
                                    Core.Variables.GroupVersionFile = drecord.Cells["Version"]?.Value?.ToString() ?? "";
                                }
                            }

                            MakeRequest(RequestId.LoadFamilia);

                            // Focus goes back to Revit after the request so the load happens in
                            // the Revit window.
                            RevitViews.SetRevitFocus(new UIApplication(document.Application));
                        }
                        else
                        {
                            Core.Variables.nombreTipoSeleccionado = drecord.Cells[2].Value.ToString();
                            Core.Variables.nombreFamiliaSeleccionada = drecord.Cells[1].Value.ToString();
                            MakeRequest(RequestId.LoadFamiliadeProyecto);

                            RevitViews.SetRevitFocus(new UIApplication(document.Application));

                        }
                    }
                }

            }

            // Resetting here means the expander flag blocks only one double click.
            expansionIndicatorDoubleClick = false;
        }

        /// <summary>
        /// Builds FamilyFolder\Manufacturer\root class\...\leaf class. Example: C points to B, B
        /// points to A, and A has an empty IdSubNivel. The walk collects [C, B, A], and the reverse
        /// loop appends A, B, C. If no manufacturer matches, only FamilyFolder is returned.
        /// </summary>
        public string GetFilePath(Guid idClass, Guid idFabricante)
        {
            string ruta = string.Empty;

            ruta = Core.Conexiones.FamilyFolder;

            List<ManageManufacturer> manufacturers = new List<ManageManufacturer>();
            Manage.Model.Repositories.cManageManufacturer.Select(out manufacturers, idFabricante, false, false);

            if (manufacturers != null && manufacturers.Count > 0)
            {
                foreach (ManageManufacturer manufacturer in manufacturers)
                {
                    if (manufacturer.Id == idFabricante)
                    {
                        ruta = ruta + "\\" + manufacturer.Name;

                        List<ManageFamilyClass> classes = new List<ManageFamilyClass>();
                        Manage.Model.Repositories.cManageFamilyClass.Select(out classes, idFabricante, true, false);

                        if (classes != null && classes.Count > 0)
                        {
                            List<string> clases = new List<string>();
                            ManageFamilyClass familyClass = GetClass(idClass, classes);
                            // The walk follows IdSubNivel up to a class whose IdSubNivel is empty,
                            // or until idClass becomes empty. The chain has to end, because a
                            // cycle would never leave the loop.
                            while (familyClass != null && idClass != Guid.Empty && familyClass.IdSubNivel != Guid.Empty)
                            {
                                clases.Add(familyClass.Name);
                                idClass = familyClass.IdSubNivel;
                                familyClass = GetClass(idClass, classes);
                            }
                            // The class where the walk stopped is added too. GetClass never
                            // returns null, so this access does not dereference null.
                            clases.Add(familyClass.Name);

                            if (clases.Count > 0)
                            {
                                // Classes were collected from leaf to root, so walking backwards
                                // writes the path from root to leaf.
                                for (int i = (clases.Count - 1); i > -1; i--)
                                {
                                    ruta = ruta + "\\" + clases[i].ToString();
                                }
                            }
                        }

                        // Only the first manufacturer with the requested id is used.
                        break;
                    }
                }
            }

            return ruta;
        }

        /// <summary>
        /// Linear search for the first class with the given id. When none matches it returns a new
        /// ManageFamilyClass, never null.
        /// </summary>
        private ManageFamilyClass GetClass(Guid idClass, List<ManageFamilyClass> manageFamilyClasses)
        {
            ManageFamilyClass manageFamily = new ManageFamilyClass(); ;

            foreach (ManageFamilyClass manageFamilyClass in manageFamilyClasses)
            {
                if (manageFamilyClass.Id == idClass)
                {
                    manageFamily = manageFamilyClass;
                    break;
                }
            }

            return manageFamily;
        }

        private ManageFamilyItem GetObjectsToUpdate(Guid idItem, Guid idFabricante, bool isSystemFamily, string tiposName, bool todos = false)
        {
            ManageFamilyItem manageFamilyItemUpdate = new ManageFamilyItem();

            List<ManageFamilyItem> manageFamilyItems = new List<ManageFamilyItem>();
            Manage.Model.Repositories.cManageFamilyItem.Select(out manageFamilyItems, idItem, idFabricante, false, false, new List<Guid>(), Guid.Empty, null);

            if (manageFamilyItems != null && manageFamilyItems.Count > 0)
            {
                manageFamilyItemUpdate = manageFamilyItems[0];

                manageFamilyItemUpdate.DocumentRuta = GetFilePath(manageFamilyItems[0].IdClase, idFabricante) + "\\" + manageFamilyItems[0].DocumentName;
                manageFamilyItemUpdate.IsInsertable = manageFamilyItemUpdate.DocumentRuta.ToUpper().EndsWith(".RVT");

                manageFamilyItemUpdate.IsRVT = manageFamilyItemUpdate.DocumentRuta.ToUpper().EndsWith(".RVT");

                // The non-short-circuit | gives the same result as || on these two bools.
                if (manageFamilyItemUpdate.IsRVT | todos)
                {
                    manageFamilyItemUpdate.IsInsertable = true;

                    List<ManageFamilyTypes> manageFamilyTypes = new List<ManageFamilyTypes>();
                    Manage.Model.Repositories.cManageFamilyItem.SelectTipos(out manageFamilyTypes, idItem, idFabricante);

                    if (manageFamilyTypes != null && manageFamilyTypes.Count > 0)
                    {
                        foreach (ManageFamilyTypes manageFamilyType in manageFamilyTypes)
                        {
                            // Only the first type whose original name equals tiposName is kept.
                            // When none matches, Types keeps whatever the repository returned.
                            if (manageFamilyType.TiposNameOriginal == tiposName)
                            {
                                List<ManageFamilyTypes> types = new List<ManageFamilyTypes>() { manageFamilyType };
                                manageFamilyItemUpdate.Types = types;
                                break;
                            }
                        }
                    }
                }
            }

            return manageFamilyItemUpdate;
        }

        #endregion
    }
}
