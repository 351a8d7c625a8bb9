/*
 * Handles selection, filtering and click events of the family grids in a WPF window that works
 * against the open Revit document. Choosing an option in cmbVisibility rebuilds a Version record
 * filter on grdArchivos and grdArchivos2 from the version lists held in fields. Single clicks on
 * rows either queue a project-family load or find a view that shows the row's Revit elements,
 * activate it and select them. Double clicks fill the shared communication objects and Variables,
 * then queue a LoadFamilia or LoadFamiliadeProyecto request through MakeRequest.
 * GetObjectsToUpdate, GetFilePath and GetClass query the repositories to rebuild a library item's
 * folder path from its manufacturer and class chain. Handlers share state through fields such as
 * scrollPosition, recargar, doubleClick and expansionIndicatorDoubleClick, and through the static
 * Variables class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;
using System.Collections;
using Infragistics.Windows.Controls;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Core.RevitUtils;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using IxviRio.UpdateBIM.Core;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Lógica de interacción para ElementControl2.xaml
    /// </summary>
    public partial class ElementControl2 : Window
    {
        /// <summary>
        /// Runs after grdArchivos gets a new data source. It restores the saved scroll offset,
        /// enables the filter combos and the update-all button once records exist, then calls
        /// resetearMedidasGrid.
        /// </summary>
        private void grdArchivos_DataSourceChanged(object sender, RoutedPropertyChangedEventArgs<IEnumerable> e)
        {
            // ScrollInfo can be null, so the offset kept in scrollPosition is reapplied only when
            // it exists.
            if (this.grdArchivos.ScrollInfo != null)
                this.grdArchivos.ScrollInfo.SetVerticalOffset(scrollPosition);

            foreach (var item in this.grdArchivos.Records)
            {
                // Only the last record (index Count - 1) changes the controls, so they are set
                // once per load. With no records the button and combos keep their previous state.
                if (item.Index == this.grdArchivos.Records.Count - 1)
                {
                    // The update-all button is shown and enabled only when App._esAutorizado is
                    // true. Otherwise it is Hidden rather than Collapsed, so it still takes layout
                    // space.
                    if (App._esAutorizado)
                    {
                        this.btnActualizarTodos.Visibility = Visibility.Visible;
                        this.btnActualizarTodos.IsEnabled = true;
                    }
                    else
                    {
                        this.btnActualizarTodos.Visibility = Visibility.Hidden;
                        this.btnActualizarTodos.IsEnabled = false;
                    }
                    this.cmbVisibility.IsEnabled = true;
                    this.cmbFabricante.IsEnabled = true;
                }
            }

            resetearMedidasGrid();
        }


        /// <summary>
        /// A new visibility option resets scrolling to the top, since the filtered list may be
        /// shorter than the old offset allows.
        /// </summary>
        private void cmbVisibility_SelectionChanged(object sender, Infragistics.Controls.Editors.SelectionChangedEventArgs e)
        {
            this.scrollPosition = 0;
            if (this.grdArchivos.ScrollInfo != null)
                this.grdArchivos.ScrollInfo.SetVerticalOffset(scrollPosition);

            // Only a single added item of exact type DataRowView is acted on. Other selections
            // leave both grids' filters unchanged. Both grids get the same filter, so they stay in
            // step.
            if (e.AddedItems != null && e.AddedItems.Count == 1 && e.AddedItems[0].GetType() == typeof(DataRowView))
            {
                var drv = e.AddedItems[0] as DataRowView;
                ChangeGridView(drv, this.grdArchivos);
                ChangeGridView(drv, this.grdArchivos2);
            }
        }

        /// <summary>
        /// Replaces the Version filter of the grid's first field layout with one built from the
        /// first column of drv. Conditions are joined with Or, so a record passes when its Version
        /// matches any one of them.
        /// </summary>
        private void ChangeGridView(DataRowView drv, XamDataGrid grid)
        {
            // Removing the old filter first keeps repeated selections from stacking conditions on
            // the same field.
            RemoveGridFilter("Version", grid);
            var rvtRecordFilter = new RecordFilter
            {
                FieldName = "Version"
            };

            // Code "2" keeps every record whose Version is not "NONUBE", while "5" keeps exactly
            // those that are, so the two options split the list. Any other code adds the filter
            // with no conditions.
            if (drv.Row.ItemArray[0].ToString() == "2")
            {
                var condition = new ComparisonCondition(ComparisonOperator.NotEquals, "NONUBE");
                rvtRecordFilter.Conditions.Add(condition);
            }
            else if (drv.Row.ItemArray[0].ToString() == "3")
            {
                // Entries of versionActualizar and versionActualizarParametros are cut to their
                // first three underscore-separated parts before matching. For example, "A_B_C_D"
                // becomes an Equals condition on "A_B_C". Duplicate entries only add redundant Or
                // conditions.
                if (versionActualizar.Count > 0 || versionActualizarParametros.Count > 0)
                {
                    foreach (string item in versionActualizar)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            string[] aux = item.Split('_');
                            string versionActulizar = aux[0] + "_" + aux[1] + "_" + aux[2];
                            var condition = new ComparisonCondition(ComparisonOperator.Equals, versionActulizar);
                            rvtRecordFilter.Conditions.Add(condition);
                        }
                    }
                    foreach (string item in versionActualizarParametros)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            string[] aux = item.Split('_');
                            string versionActulizar = aux[0] + "_" + aux[1] + "_" + aux[2];
                            var condition = new ComparisonCondition(ComparisonOperator.Equals, versionActulizar);
                            rvtRecordFilter.Conditions.Add(condition);
                        }
                    }
                }
                else
                {
                    // With both version lists empty, the filter falls back to Version equal to
                    // "NUBE".
                    var condition = new ComparisonCondition(ComparisonOperator.Equals, "NUBE");
                    rvtRecordFilter.Conditions.Add(condition);
                }
            }
            else if (drv.Row.ItemArray[0].ToString() == "4")
            {
                // Obsolete entries get the same three-part trimming. With no obsolete entries, the
                // filter falls back to "NUBE".
                if (obsoletos.Count > 0)
                {
                    foreach (string item in obsoletos)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            string[] aux = item.Split('_');
                            string versionActulizar = aux[0] + "_" + aux[1] + "_" + aux[2];
                            var condition = new ComparisonCondition(ComparisonOperator.Equals, versionActulizar);
                            rvtRecordFilter.Conditions.Add(condition);
                        }
                    }
                }
                else
                {
                    var condition = new ComparisonCondition(ComparisonOperator.Equals, "NUBE");
                    rvtRecordFilter.Conditions.Add(condition);
                }
            }
            else if (drv.Row.ItemArray[0].ToString() == "5")
            {
                var condition = new ComparisonCondition(ComparisonOperator.Equals, "NONUBE");
                rvtRecordFilter.Conditions.Add(condition);
            }

            rvtRecordFilter.Conditions.LogicalOperator = LogicalOperator.Or;
            grid.FieldLayouts[0].RecordFilters.Add(rvtRecordFilter);
            // Only the main grid's selection is checked. If its single selected record is hidden
            // by the new filter, the selection and active record are cleared and recargar is left
            // as it was. Otherwise recargar is set to true.
            if (grid.Name == "grdArchivos" && grid.SelectedItems.Count() == 1)
            {
                var dr = grid.SelectedItems.Records[0] as DataRecord;

                if (dr.IsFilteredOut.HasValue && Convert.ToBoolean(dr.IsFilteredOut))
                {
                    grid.SelectedItems.Records.Clear();
                    grid.ActiveRecord = null;
                    return;
                }

                recargar = true;
            }
        }

        /// <summary>
        /// Hides the update button on every selection change. Exactly one selected record starts
        /// timer and returns; any other count, none or several, calls limpiar.
        /// </summary>
        private void grdArchivos_SelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            this.btnActualizar.IsEnabled = false;
            this.btnActualizar.Visibility = Visibility.Hidden;

            this.grdTipos.Margin = new Thickness(10, 5, 20, 20);

            if (this.grdArchivos.SelectedItems.Count() == 1)
            {
                timer.Start();
                return;
            }
            else
            {
                limpiar();
            }
        }

        /// <summary>
        /// On a single click, both selected names are reset first. The family name comes from cell
        /// 1 of the first selected grdArchivos record, only when that record has more than 8 cells.
        /// The type name comes from cell 0 of the clicked record. A LoadFamiliadeProyecto request
        /// is made only when both names are non-empty.
        /// </summary>
        private void DataRecordPresenter_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            Variables.nombreTipoSeleccionado = string.Empty;
            Variables.nombreFamiliaSeleccionada = string.Empty;
            if (grdArchivos.SelectedItems != null && grdArchivos.SelectedItems.Records.Count > 0)
            {
                var dr = grdArchivos.SelectedItems.Records[0] as DataRecord;
                if (dr.Cells.Count > 8)
                {
                    Variables.nombreFamiliaSeleccionada = dr.Cells[1].Value.ToString();
                }
                // e.Source is the clicked presenter, which may hold a different record from the
                // grid's first selected one.
                if (e.Source is Infragistics.Windows.DataPresenter.RecordPresenter)
                {
                    Variables.nombreTipoSeleccionado = (((e.Source as Infragistics.Windows.DataPresenter.RecordPresenter).Record) as Infragistics.Windows.DataPresenter.DataRecord).Cells[0].Value.ToString();
                }
                if (!string.IsNullOrEmpty(Variables.nombreFamiliaSeleccionada) && !string.IsNullOrEmpty(Variables.nombreTipoSeleccionado))
                {
                    MakeRequest(RequestId.LoadFamiliadeProyecto);
                }
            }
        }

        /// <summary>
        /// Reports an element as hidden when its view bounding box is not strictly inside the
        /// view's crop box on X and Y; Z is not compared. For example, a crop box X of 0 to 10 and
        /// an element X of 0 to 5 count as hidden, because Min.X 0 is not greater than 0. Otherwise
        /// the result is Element.IsHidden for the view.
        /// </summary>
        private bool IsElementHiddenInView(ElementId eId, View v)
        {
            Element e = document.GetElement(eId);

            if (v.CropBox != null)
            {
                BoundingBoxXYZ bb_crop = v.CropBox;
                BoundingBoxXYZ bb_el = e.get_BoundingBox(v);

                if (!(bb_el.Min.X > bb_crop.Min.X &&
                  bb_el.Max.X < bb_crop.Max.X &&
                  bb_el.Min.Y > bb_crop.Min.Y &&
                  bb_el.Max.Y < bb_crop.Max.Y))
                {
                    return true;
                }
            }
            return e.IsHidden(v);
        }

        /// <summary>
        /// Returns the first view, in list order, that contains every element of the selection and
        /// shows each one (IsElementHiddenInView is false). One failing element rejects the view.
        /// </summary>
        private View getViewPlan(List<View> planos, List<ElementId> seleccion)
        {
            View viewPlan = null;
            foreach (View plano in planos)
            {
                // The scan ends once a match is found. Template views are skipped.
                if (viewPlan != null)
                {
                    break;
                }
                if (plano.IsTemplate)
                {
                    continue;
                }

                // Collects every element id the view's collector returns. A view that returns none
                // is skipped.
                List<ElementId> elementseninView = new FilteredElementCollector(document, plano.Id).ToElementIds().ToList();
                if (elementseninView.Count > 0)
                {
                    // viewPlan is set for each passing element and reset to null on the first
                    // failing one, so it ends non-null only if every element passes. An empty
                    // selection never sets it, so the method returns null in that case.
                    foreach (ElementId el in seleccion)
                    {
                        if (elementseninView.Contains(el) && !IsElementHiddenInView(el, plano))
                        {
                            viewPlan = plano;
                        }
                        else
                        {
                            viewPlan = null;
                            break;
                        }
                    }
                }
            }
            return viewPlan;
        }


        /// <summary>
        /// Handles a click on a detail row whose cell 4 holds element ids. It drops ids of deleted
        /// or invalid elements and updates the counts when some were dropped. It then picks a view
        /// that shows all remaining elements, activates it, and shows and selects them in Revit.
        /// </summary>
        private void DataRecordPresenter_MouseDown_2(object sender, MouseButtonEventArgs e)
        {
            if (sender.GetType() == typeof(DataRecordPresenter))
            {
                DataRecordPresenter drp = sender as DataRecordPresenter;
                if (drp.DataRecord.Cells[4].Value.GetType() == typeof(List<ElementId>))
                {
                    try
                    {
                        View viewPlan = null;
                        var detail = drp.DataRecord.Cells[4].Value as List<ElementId>;

                        var detailApl = GetOnlyValidObjecs(detail);

                        // When any id was stale, every grdDetalles row has its UniqueId list
                        // pruned the same way and Cantidad set to the new count. The sum goes to
                        // the selected grdArchivos item. For example, rows with 4 and 3 ids, of
                        // which 1 and 2 are gone, give 3 + 1 = 4.
                        if (detailApl.Count != detail.Count)
                        {
                            int cantidad = 0;
                            foreach (ManageIndividualItems detail1 in grdDetalles.DataSource)
                            {
                                detail1.UniqueId = GetOnlyValidObjecs(detail1.UniqueId);
                                detail1.Cantidad = detail1.UniqueId.Count;
                                cantidad += detail1.UniqueId.Count;
                            }
                            // RefreshCellValues makes the grid display the Cantidad values that
                            // were changed on the data objects.
                            foreach (var iGrid in grdDetalles.Records)
                            {
                                ((DataRecord)iGrid).RefreshCellValues();
                            }


                            if (this.grdArchivos.SelectedDataItem != null
                                && this.grdArchivos.SelectedItems != null && this.grdArchivos.SelectedItems.Records.Count > 0)
                            {
                                ((ManageItems)this.grdArchivos.SelectedDataItem).Cantidad = cantidad;
                                ((DataRecord)grdArchivos.SelectedItems.Records[0]).RefreshCellValues();
                            }
                        }

                        // When no valid id is left, the active view and the Revit selection are
                        // not touched.
                        if (detailApl.Count > 0)
                        {
                            // The views are searched in this order: plan views whose generating
                            // level name equals cell 0 of the clicked row, then all plan views,
                            // then 3D views, then every view. getViewPlan returns the first match
                            // of each stage.
                            List<View> planos = new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Views)
                          .OfClass(typeof(ViewPlan)).ToElements().Cast<View>().ToList();

                            List<View> liveVista = planos.Where(elem => elem.GenLevel != null && elem.GenLevel.Name == drp.DataRecord.Cells[0].Value.ToString()).ToList();
                            if (liveVista != null && liveVista.Count > 0)
                            {
                                viewPlan = getViewPlan(liveVista, detailApl);
                            }

                            if (viewPlan == null)
                            {
                                viewPlan = getViewPlan(planos, detailApl);

                                if (viewPlan == null)
                                {
                                    planos = new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Views)
                                .OfClass(typeof(View3D)).ToElements().Cast<View>().ToList();

                                    viewPlan = getViewPlan(planos, detailApl);
                                    if (viewPlan == null)
                                    {
                                        planos = new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Views).ToElements().Cast<View>().ToList();
                                        viewPlan = getViewPlan(planos, detailApl);
                                    }
                                }
                            }

                            Autodesk.Revit.UI.UIApplication revitContext = new Autodesk.Revit.UI.UIApplication(document.Application);
                            // The active view changes only when a view was found. ShowElements and
                            // SetElementIds run on the valid ids either way.
                            if (viewPlan != null && viewPlan.IsValidObject)
                            {
                                revitContext.ActiveUIDocument.ActiveView = viewPlan;
                                Element testedElement = document.GetElement(detailApl[0]);
                                // Groups and elements without a category are skipped. The category
                                // is made visible only when the view reports that it allows
                                // visibility control.
                                if (testedElement.GetType() != typeof(Group) && testedElement.Category != null && testedElement.Category.get_AllowsVisibilityControl(viewPlan))
                                {
                                    testedElement.Category.set_Visible(viewPlan, true);
                                }
                            }
                            revitContext.ActiveUIDocument.ShowElements(detailApl);
                            revitContext.ActiveUIDocument.Selection.SetElementIds(detailApl);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Returns the ids that still resolve to a valid element in document, in input order. An
        /// empty input gives an empty result.
        /// </summary>
        private List<ElementId> GetOnlyValidObjecs(List<ElementId> detail)
        {
            List<ElementId> list = new List<ElementId>();
            foreach (ElementId el in detail)
            {
                Element al = document.GetElement(el);
                if (al != null && al.IsValidObject)
                    list.Add(el);
            }
            return list;
        }
        /// <summary>
        /// Handles a double click on a data row. The three Variables collections are cleared first,
        /// even when the click is then ignored.
        /// </summary>
        private void DataRecord_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Variables.texturesNamebyObject.Clear();
            Variables.versionFileInProcess.Clear();
            Variables.listTypesInProject.Clear();

            // The click is ignored when it came from an expansion indicator, a flag reset at the
            // end of the method. It is also ignored when the sender or its record is not exactly
            // DataRecordPresenter and DataRecord. doubleClick is set before the selection is
            // checked.
            if ((sender.GetType() == typeof(DataRecordPresenter) && !expansionIndicatorDoubleClick)
                && ((RecordPresenter)sender).Record.GetType() == typeof(DataRecord))
            {
                doubleClick = true;
                if (grdArchivos.SelectedItems.Records.Count > 0)
                {
                    var drItem = grdArchivos.SelectedItems.Records[0] as DataRecord;
                    // A row whose cell 9 or cell 15 reads "True" is loaded as a library family
                    // through LoadFamilia. Any other row is loaded from the project through
                    // LoadFamiliadeProyecto, using the family in cell 1 and the type in cell 2.
                    if ((drItem.Cells.Count > 8 && drItem.Cells[9].Value.ToString() == "True") || (drItem.Cells.Count > 14 && drItem.Cells[15].Value.ToString() == "True"))
                    {
                        manageFamilyItemComunicacion = new ManageFamilyItem();
                        ManageFamilyTypesComunicacion = new IxviRio.UpdateBIM.Manage.Model.ManageFamilyTypes();

                        manageFamilyItemComunicacion.ItemName = drItem.Cells[1].Value.ToString(); ;
                        ManageFamilyTypesComunicacion.TiposName = drItem.Cells[2].Value.ToString();
                        // IsGroup is read only for rows of the "ManageItems" field layout; rows of
                        // other layouts count as not a group.
                        manageFamilyItemComunicacion.IsGroup = drItem.Record.FieldLayout.Key.ToString() == "ManageItems" ? (bool)drItem.Cells["IsGroup"].Value : false;

                        // Library data is looked up only when the row has a Version and cell 8 is
                        // not "NONUBE" in any letter case.
                        if (drItem.Cells["Version"].Value != null && !string.IsNullOrEmpty(drItem.Cells["Version"].Value.ToString()) && drItem.Cells[8].Value.ToString().ToUpper() != "NONUBE")
                        {
                            System.Guid idClass = System.Guid.Empty;
                            System.Guid idFabricante = System.Guid.Empty;

                            // TryParse leaves Guid.Empty in the out value when the text does not
                            // parse, so malformed cells pass Guid.Empty to GetObjectsToUpdate.
                            System.Guid.TryParse(drItem.Cells[6].Value.ToString(), out idClass);
                            System.Guid.TryParse(drItem.Cells[7].Value.ToString(), out idFabricante);

                            var items = GetObjectsToUpdate(idClass, idFabricante, Convert.ToBoolean(drItem.Cells[9].Value.ToString()), drItem.Cells[2].Value.ToString(), true);
                            // GetObjectsToUpdate returns an empty item when nothing matches, hence
                            // the IdItem check. ItemName is overwritten with the built document
                            // path, and only the first returned type is copied.
                            if (items != null && items.IdItem != Guid.Empty)
                            {
                                manageFamilyItemComunicacion.ItemName = items.DocumentRuta;
                                manageFamilyItemComunicacion.DocumentRuta = items.DocumentRuta;
                                manageFamilyItemComunicacion.IdData = items.IdData;
                                manageFamilyItemComunicacion.IdManufacturer = items.IdManufacturer;
                                manageFamilyItemComunicacion.IdItem = items.IdItem;
                                manageFamilyItemComunicacion.MD5 = items.MD5;
                                if (items.Types != null && items.Types.Count > 0)
                                {
                                    ManageFamilyTypesComunicacion.TiposUniqueId = items.Types[0].TiposUniqueId;
                                    ManageFamilyTypesComunicacion.IdTipos = items.Types[0].IdTipos;
                                }
                            }

                            // Obsolescence is tested against the full Version text, not the
                            // three-part prefix used by the filters.
                            if (obsoletos.Contains(drItem.Cells["Version"].Value.ToString()))
                            {
                                manageFamilyItemComunicacion.IsObsoleto = true;
                            }
                        }

                        manageFamilyItemComunicacion.IsRVT = false;
                        // A true cell 9 marks the item as RVT and copies cell 1 into ImageRuta.
                        // Otherwise IsRVT stays false.
                        if (Convert.ToBoolean(drItem.Cells[9].Value.ToString()))
                        {
                            manageFamilyItemComunicacion.ImageRuta = drItem.Cells[1].Value.ToString();
                            manageFamilyItemComunicacion.IsRVT = true;
                        }

                        if (manageFamilyItemComunicacion.IsGroup)
                        {
                            manageFamilyItemComunicacion.DocumentName = drItem.Cells[nameof(ManageItems.Family)].Value?.ToString() ?? "";
                        }

                        // GroupVersionFile is set only while it is empty, so an earlier value is
                        // kept.
                        if (manageFamilyItemComunicacion.IsGroup && string.IsNullOrEmpty(Variables.GroupVersionFile))
                        {
                            Variables.GroupVersionFile = drItem.Cells[nameof(ManageItems.Version)].Value?.ToString() ?? "";
                        }

                        MakeRequest(RequestId.LoadFamilia);
                        // Once the request is queued, focus returns to the Revit window.
                        RevitViews.SetRevitFocus(new UIApplication(document.Application));

                    }
                    else
                    {
                        Variables.nombreTipoSeleccionado = drItem.Cells[2].Value.ToString();
                        Variables.nombreFamiliaSeleccionada = drItem.Cells[1].Value.ToString();
                        MakeRequest(RequestId.LoadFamiliadeProyecto);
                        RevitViews.SetRevitFocus(new UIApplication(document.Application));
                    }
                }
            }
            expansionIndicatorDoubleClick = false;
        }

        /// <summary>
        /// Builds a folder path from Conexiones.FamilyFolder, the manufacturer name and the class
        /// chain of idClass, root first. For example, class C pointing through IdSubNivel to B, B
        /// pointing to A, and A with an empty IdSubNivel give FamilyFolder\Maker\A\B\C. Without a
        /// matching manufacturer, only FamilyFolder is returned; with no classes, the path ends at
        /// the manufacturer name.
        /// </summary>
        public string GetFilePath(Guid idClass, Guid idFabricante)
        {
            string path = Conexiones.FamilyFolder;
            List<ManageManufacturer> manageManufacturers = new List<ManageManufacturer>();
            cManageManufacturer.Select(out manageManufacturers, idFabricante, false);
            if (manageManufacturers != null && manageManufacturers.Count > 0)
            {
                foreach (var mm in manageManufacturers)
                {
                    // Only the first manufacturer whose Id equals idFabricante is used, and the
                    // loop ends after it.
                    if (mm.Id == idFabricante)
                    {
                        path += "\\" + mm.Name;

                        List<ManageFamilyClass> manageFamilyClasses = new List<ManageFamilyClass>();
                        cManageFamilyClass.Select(out manageFamilyClasses, idFabricante, true);
                        if (manageFamilyClasses == null || manageFamilyClasses.Count <= 0)
                        {
                            break;
                        }

                        List<string> names = new List<string>();
                        ManageFamilyClass mfc = GetClass(idClass, manageFamilyClasses);
                        // Names are collected from the starting class upward through IdSubNivel,
                        // stopping at a class whose IdSubNivel is Guid.Empty. That last class is
                        // added after the loop, and the list is then appended in reverse.
                        while (mfc != null && idClass != Guid.Empty && mfc.IdSubNivel != Guid.Empty)
                        {
                            names.Add(mfc.Name);
                            idClass = mfc.IdSubNivel;
                            mfc = GetClass(idClass, manageFamilyClasses);
                        }
                        names.Add(mfc.Name);

                        if (names.Count <= 0)
                        {
                            break;
                        }
                        for (int i = names.Count - 1; i > -1; i--)
                        {
                            path += "\\" + names[i];
                        }

                        break;

                    }
                }
            }
            return path;
        }

        /// <summary>
        /// Returns the first class with the given id. When none matches, it returns a new
        /// ManageFamilyClass instead of null, so callers get an object in either case.
        /// </summary>
        private ManageFamilyClass GetClass(System.Guid idClass, List<ManageFamilyClass> manageFamilyClasses)
        {

            ManageFamilyClass manageFamilyClass = new ManageFamilyClass();
            foreach (ManageFamilyClass mfc in manageFamilyClasses)
            {
                if (mfc.Id == idClass)
                {
                    manageFamilyClass = mfc;
                    break;
                }
            }
            return manageFamilyClass;
        }
        /// <summary>
        /// Loads the first repository item for idItem and idFabricante and sets DocumentRuta to
        /// GetFilePath plus the item's DocumentName. It flags the item as RVT when that path ends
        /// in ".rvt" in any letter case. When nothing is found, a new empty item is returned.
        /// </summary>
        private ManageFamilyItem GetObjectsToUpdate(System.Guid idItem, System.Guid idFabricante, bool isSystemFamily, string tiposName, bool todos = false)
        {
            ManageFamilyItem manageFamilyItem = new ManageFamilyItem();
            List<ManageFamilyItem> manageFamilyItems = new List<ManageFamilyItem>();
            cManageFamilyItem.Select(out manageFamilyItems, idItem, idFabricante, false, false, new List<Guid>(), Guid.Empty, null);
            if (manageFamilyItems != null && manageFamilyItems.Count > 0)
            {
                manageFamilyItem = manageFamilyItems[0];
                manageFamilyItem.DocumentRuta = GetFilePath(manageFamilyItems[0].IdClase, idFabricante) + "\\" + manageFamilyItems[0].DocumentName;
                manageFamilyItem.IsInsertable = manageFamilyItem.DocumentRuta.ToUpper().EndsWith(".RVT");
                manageFamilyItem.IsRVT = manageFamilyItem.DocumentRuta.ToUpper().EndsWith(".RVT");
                if (manageFamilyItem.IsRVT || todos)
                {
                    manageFamilyItem.IsInsertable = true;
                    List<ManageFamilyTypes> manageFamilyTypes = new List<ManageFamilyTypes>();
                    cManageFamilyItem.SelectTipos(out manageFamilyTypes, idItem, idFabricante);
                    if (manageFamilyTypes != null && manageFamilyTypes.Count > 0)
                    {
                        foreach (ManageFamilyTypes mft in manageFamilyTypes)
                        {
                            if (mft.TiposNameOriginal == tiposName)
                            {
                                List<ManageFamilyTypes> newList = new List<ManageFamilyTypes>() { mft };
                                manageFamilyItem.Types = newList;
                                break;
                            }
                        }
                    }
                }
            }

            return manageFamilyItem;
        }

    }
}
