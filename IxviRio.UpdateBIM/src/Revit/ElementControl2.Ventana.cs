/*
 * Runs the window behind the project analysis view: its title bar, its expand and collapse
 * controls and its two linked data grids. Filters set by the user on grdArchivos are copied to
 * grdArchivos2, and sorting on grdArchivos2 is copied back to grdArchivos. The manufacturer combo
 * drives an IdManufacturer filter on both grids. The handlers share state with the rest of the
 * class: recordSelectors is filled as selectors load and later rotated by ExpandColapse, and
 * manageItems and the version lists are emptied before InicializarInfo rebuilds the view. The
 * flags recargar, cambioPestaña and expansionIndicatorDoubleClick are only set here.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI.Events;
using Infragistics.Controls.Editors;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Selection;
using IxviRio.UpdateBIM.Manage.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using RestSharp;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Revit.Groups;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Interaction logic for ElementControl2.xaml
    /// </summary>
    public partial class ElementControl2 : Window
    {
        #region Variables globales

        #endregion

        /// <summary>
        /// Removes from manageItems every entry whose Family equals a family item's ItemName and
        /// whose Type equals that item's DocumentName. Matches are gathered first and removed in a
        /// second loop, because removing from a List while a foreach runs over it throws
        /// InvalidOperationException.
        /// </summary>
        private void EliminarElementosdelaLista(List<ManageFamilyItem> manageFamilyItems)
        {

            List<ManageItems> manageItemsRemove = new List<ManageItems>();

            foreach (ManageItems manageItem in manageItems)
            {
                foreach (ManageFamilyItem manageFamilyItem in manageFamilyItems)
                {
                    if (manageItem.Family == manageFamilyItem.ItemName && manageItem.Type == manageFamilyItem.DocumentName)
                    {
                        manageItemsRemove.Add(manageItem);
                    }
                }
            }

            foreach (ManageItems manageItemRemove in manageItemsRemove)
            {
                manageItems.Remove(manageItemRemove);
            }
        }


        /// <summary>
        /// Rebuilds the window title and the header text from the translated caption plus the file
        /// name of the document path, then calls SetLanguageInfo(true) so the other labels follow
        /// the current language.
        /// </summary>
        internal void CambioIdioma()
        {
            this.Title = Conversion.Idioma("Analizar Proyecto") + " - " + Path.GetFileName(document.PathName.ToString());
            txtEncabezado.Text = Conversion.Idioma("Analizar Proyecto") + " - " + Path.GetFileName(document.PathName.ToString());
            SetLanguageInfo(true);
        }

        /// <summary>
        /// Refreshes the caption in the same way as CambioIdioma. cambioPestaña is set before
        /// InicializarInfo runs, so that call already sees the flag.
        /// </summary>
        internal void RecargarInfo(UIApplication uiapp)
        {
            this.Title = Conversion.Idioma("Analizar Proyecto") + " - " + Path.GetFileName(document.PathName.ToString());
            txtEncabezado.Text = Conversion.Idioma("Analizar Proyecto") + " - " + Path.GetFileName(document.PathName.ToString());
            cambioPestaña = true;
            InicializarInfo(uiapp);
        }

        /// <summary>
        /// Only records that a double-click happened on a record selector; nothing else in this
        /// file reads the flag.
        /// </summary>
        private void RecordSelector_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            expansionIndicatorDoubleClick = true;
        }

        /// <summary>
        /// Toggles every grid row. The image Name records the current state: a name starting with
        /// "ExpandGrid" expands all rows and becomes "ColapseGrid2", and the reverse collapses
        /// them, so the next click takes the other branch. The exact GetType checks mean a Button
        /// subclass, or content that is not exactly an Image, is ignored.
        /// </summary>
        private void btnExpandColapse_Click(object sender, RoutedEventArgs e)
        {
            if (sender.GetType() == typeof(System.Windows.Controls.Button))
            {
                Button btn = sender as Button;

                if (btn.Content.GetType() == typeof(System.Windows.Controls.Image))
                {
                    Image img = btn.Content as Image;
                    if (img != null && img.Source != null)
                    {

                        if (img.Name.StartsWith("ExpandGrid"))
                        {
                            img.Source = AppCore.LoadBitmapImageResource("Images.ColapseGrid.png");
                            ExpandColapse(grdArchivos, true);
                            img.Name = "ColapseGrid2";
                        }
                        else if (img.Name.StartsWith("ColapseGrid"))
                        {
                            img.Source = AppCore.LoadBitmapImageResource("Images.ExpandGrid.png");
                            ExpandColapse(grdArchivos, false);
                            img.Name = "ExpandGrid2";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the icon lazily when the image has no Source yet, picking it by the same Name
        /// prefixes the toggle button uses, so a renamed image keeps a matching picture.
        /// </summary>
        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender.GetType() == typeof(System.Windows.Controls.Image))
            {
                Image img = sender as Image;

                if (img != null && img.Source == null)
                {
                    if (img.Name.StartsWith("ExpandGrid"))
                    {
                        img.Source = AppCore.LoadBitmapImageResource("Images.ExpandGrid.png");
                    }
                    else if (img.Name.StartsWith("ColapseGrid"))
                    {
                        img.Source = AppCore.LoadBitmapImageResource("Images.ColapseGrid.png");
                    }
                }
            }
        }

        /// <summary>
        /// Sets IsExpanded on the top-level records of the grid passed in (the parameter hides the
        /// field of the same name). It then turns each tracked record selector 90 degrees about the
        /// point (20,20) when expanding, or back to 0 when collapsing, so the arrows match the
        /// rows.
        /// </summary>
        public void ExpandColapse(XamDataGrid grdArchivos, bool expand)
        {
            foreach (DataRecord record in grdArchivos.Records)
            {
                if (expand)
                {
                    record.IsExpanded = true;
                }
                else
                {
                    record.IsExpanded = false;
                }
            }

            // Only selectors that RecordSelector_Loaded has collected are rotated, so filter-row
            // selectors stay as they are.
            foreach (RecordSelector recordSelector in recordSelectors)
            {
                if (expand)
                {
                    recordSelector.RenderTransform = new RotateTransform(90, 20, 20);
                }
                else
                {
                    recordSelector.RenderTransform = new RotateTransform(0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Toggles a single record when its selector is clicked and rotates that selector to match.
        /// This is done only when the DataContext is exactly a DataRecord.
        /// </summary>
        private void RecordSelector_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender.GetType() == typeof(RecordSelector))
            {
                RecordSelector rs = sender as RecordSelector;

                if (rs.DataContext != null && rs.DataContext.GetType() == typeof(DataRecord))
                {
                    DataRecord record = rs.DataContext as DataRecord;
                    if (record.IsExpanded)
                    {
                        record.IsExpanded = false;
                        rs.RenderTransform = new RotateTransform(0, 0, 0);

                    }
                    else
                    {
                        record.IsExpanded = true;
                        rs.RenderTransform = new RotateTransform(90, 20, 20);
                    }
                }

            }
        }

        private void btnCerrar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnMaximizar_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = System.Windows.WindowState.Normal;
            }
            else
            {
                WindowState = System.Windows.WindowState.Maximized;
            }
        }

        private void btnMinimizar_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Opens the translated help address with UseShellExecute, so the system's default handler
        /// for it is started. Any exception becomes a translated error message that includes the
        /// address.
        /// </summary>
        private void btnAyuda_Click(object sender, RoutedEventArgs e)
        {
            string sitea = Conversion.Idioma("https://help.example/docs/");

            try
            {
                System.Diagnostics.ProcessStartInfo ps = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = sitea,
                    UseShellExecute = true
                };
                System.Diagnostics.Process.Start(ps);
            }
            catch (Exception)
            {
                Mensajes.MostrarError(Conversion.Idioma("Could not open the link: ") + sitea);
            }
        }

        /// <summary>
        /// Treats the first row of grdPrincipal as a title bar. A left press there drags the
        /// window, and the size checks avoid acting before the layout has run.
        /// </summary>
        private void grdPrincipal_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Point point = e.GetPosition((UIElement)sender);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (grdPrincipal != null && grdPrincipal.ActualWidth != 0 && grdPrincipal.ActualHeight != 0 && point.Y < grdPrincipal.RowDefinitions[0].ActualHeight)
                {
                    this.DragMove();
                }

                // A double-click in the same row toggles between maximized and normal. DragMove
                // has already returned by this point, because it blocks until the mouse is
                // released.
                if (e.ClickCount == 2 && grdPrincipal != null && grdPrincipal.ActualWidth != 0 && grdPrincipal.ActualHeight != 0 && point.Y < grdPrincipal.RowDefinitions[0].ActualHeight)
                {

                    if (this.WindowState == WindowState.Maximized)
                    {
                        this.WindowState = WindowState.Normal;
                    }
                    else
                    {
                        this.WindowState = WindowState.Maximized;
                    }
                }
            }
        }

        private void grdPrincipal_MouseMove(object sender, MouseEventArgs e)
        {
            SetGridCursor(sender, e);
        }

        /// <summary>
        /// Shows a hand cursor while the pointer is over the first row of grdPrincipal, the
        /// draggable area, and an arrow everywhere else.
        /// </summary>
        private void SetGridCursor(object sender, MouseEventArgs e)
        {
            System.Windows.Point point = e.GetPosition((UIElement)sender);

            if (grdPrincipal != null && grdPrincipal.ActualWidth != 0 && grdPrincipal.ActualHeight != 0 && point.Y < grdPrincipal.RowDefinitions[0].ActualHeight)
            {
                Cursor = Cursors.Hand;
            }
            else
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Copies a sort on grdArchivos2 to grdArchivos. Existing sorts on grdArchivos are always
        /// cleared first, so at most one field stays sorted. When the sort is removed
        /// (SortDescription is null), grdArchivos is left unsorted.
        /// </summary>
        private void grdArchivos2_Sorted(object sender, SortedEventArgs e)
        {
            Infragistics.Windows.DataPresenter.FieldSortDescription sf = new Infragistics.Windows.DataPresenter.FieldSortDescription();
            this.grdArchivos.FieldLayouts[0].SortedFields.Clear();
            if (e.SortDescription != null)
            {
                sf.Direction = e.SortDescription.Direction;
                sf.FieldName = e.Field.Name;
                this.grdArchivos.FieldLayouts[0].SortedFields.Add(sf);
            }
        }

        /// <summary>
        /// Adds each selector once, skipping those that belong to a FilterRecord, so ExpandColapse
        /// never rotates the filter row's selector.
        /// </summary>
        private void RecordSelector_Loaded(object sender, RoutedEventArgs e)
        {
            RecordSelector recordSelector = sender as RecordSelector;
            if (recordSelector != null && !recordSelectors.Contains(recordSelector) && recordSelector.Record.GetType() != typeof(FilterRecord))
            {
                recordSelectors.Add(recordSelector);
            }
        }

        /// <summary>
        /// Copies a filter change on grdArchivos to grdArchivos2. Old filters on that field are
        /// removed, then a new RecordFilter is added for each condition, built from that
        /// condition's operator and value rather than by sharing the condition object.
        /// </summary>
        private void grdArchivos_RecordFilterChanged(object sender, Infragistics.Windows.DataPresenter.Events.RecordFilterChangedEventArgs e)
        {
            if (e.RecordFilter.Conditions.Count > 0)
            {
                RemoveGridFilter(e.RecordFilter.FieldName, grdArchivos2);
                foreach (ComparisonCondition condition in e.RecordFilter.Conditions)
                {
                    Infragistics.Windows.DataPresenter.RecordFilter recordFilter = new Infragistics.Windows.DataPresenter.RecordFilter { FieldName = e.RecordFilter.FieldName };
                    ComparisonCondition comparisonCondition = new ComparisonCondition(condition.Operator, condition.Value);
                    recordFilter.Conditions.Add(comparisonCondition);
                    this.grdArchivos2.FieldLayouts[0].RecordFilters.Add(recordFilter);
                }
            }
            else
            {
                // When the field has no conditions left, its filters are removed from
                // grdArchivos2. They are collected first so that the collection is not changed
                // while it is being enumerated.
                List<Infragistics.Windows.DataPresenter.RecordFilter> toremove = new List<Infragistics.Windows.DataPresenter.RecordFilter>();
                foreach (Infragistics.Windows.DataPresenter.RecordFilter recordFilter in this.grdArchivos2.FieldLayouts[0].RecordFilters)
                {
                    if (recordFilter.FieldName == e.RecordFilter.FieldName)
                    {
                        toremove.Add(recordFilter);
                    }
                }

                foreach (Infragistics.Windows.DataPresenter.RecordFilter recordFilter in toremove)
                {
                    if (this.grdArchivos2.FieldLayouts[0].RecordFilters.Contains(recordFilter))
                    {
                        this.grdArchivos2.FieldLayouts[0].RecordFilters.Remove(recordFilter);
                    }
                }
            }
        }

        /// <summary>
        /// Blocks filter edits on Version and IdManufacturer from the grid UI; the IdManufacturer
        /// filter is set only through the manufacturer combo.
        /// </summary>
        private void grdArchivos_RecordFilterChanging(object sender, RecordFilterChangingEventArgs e)
        {
            if (e.NewRecordFilter.Field.Name == "Version" || e.NewRecordFilter.Field.Name == "IdManufacturer")
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Applies the selected manufacturer's Id to both grids, and only when the selected item is
        /// exactly a ManageManufacturer.
        /// </summary>
        private void cmbFabricante_SelectionChanged(object sender, Infragistics.Controls.Editors.SelectionChangedEventArgs e)
        {
            if (cmbFabricante.SelectedItem != null && cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer))
            {
                ManageManufacturer manageManufacturer = cmbFabricante.SelectedItem as ManageManufacturer;

                ChangeGridViewManufacturer(manageManufacturer.Id, grdArchivos);
                ChangeGridViewManufacturer(manageManufacturer.Id, grdArchivos2);
            }
        }

        private void cmbFabricante_DropDownOpening(object sender, CancelEventArgs e)
        {
            GestorContenido.EditarTamanoCombo(cmbFabricante, grdPrincipal);
        }

        /// <summary>
        /// Replaces the IdManufacturer filter on the grid passed in. Guid.Empty adds no filter, so
        /// every manufacturer is shown. Any other Id adds one Equals condition on its string form,
        /// so the field is compared as text.
        /// </summary>
        private void ChangeGridViewManufacturer(Guid idManufacturer, XamDataGrid grid)
        {
            RemoveGridFilter("IdManufacturer", grid);
            if (idManufacturer != Guid.Empty)
            {
                Infragistics.Windows.DataPresenter.RecordFilter recordFilter = new Infragistics.Windows.DataPresenter.RecordFilter { FieldName = "IdManufacturer" };
                ComparisonCondition condition = new ComparisonCondition(ComparisonOperator.Equals, idManufacturer.ToString());
                recordFilter.Conditions.Add(condition);
                recordFilter.Conditions.LogicalOperator = LogicalOperator.And;

                grid.FieldLayouts[0].RecordFilters.Add(recordFilter);
            }

            // Only the grid named grdArchivos checks its selection. If its single selected record
            // is now hidden by the filter, the selection and the active record are cleared.
            // Otherwise, including when IsFilteredOut is null, recargar is set.
            if (grid.Name == "grdArchivos" && grid.SelectedItems.Count() == 1)
            {
                DataRecord record = grid.SelectedItems.Records[0] as DataRecord;
                if (record.IsFilteredOut != null && Convert.ToBoolean(record.IsFilteredOut))
                {
                    grid.SelectedItems.Records.Clear();
                    grid.ActiveRecord = null;
                }
                else
                {
                    recargar = true;
                }
            }
        }

        /// <summary>
        /// Removes every filter on the named field from the grid's first field layout, gathering
        /// the matches before removing them. A field with no filter leaves the grid unchanged.
        /// </summary>
        private void RemoveGridFilter(string key, XamDataGrid grdArchivos)
        {
            List<Infragistics.Windows.DataPresenter.RecordFilter> recordFilterRemove = new List<Infragistics.Windows.DataPresenter.RecordFilter>();
            foreach (Infragistics.Windows.DataPresenter.RecordFilter item in grdArchivos.FieldLayouts[0].RecordFilters)
            {
                if (item.FieldName == key)
                {
                    recordFilterRemove.Add(item);
                }
            }

            if (recordFilterRemove.Count > 0)
            {
                foreach (Infragistics.Windows.DataPresenter.RecordFilter recordFilter in recordFilterRemove)
                {
                    grdArchivos.FieldLayouts[0].RecordFilters.Remove(recordFilter);
                }
            }
        }

        /// <summary>
        /// Empties the item and version lists, clears the drawing data with BorrarDatos(false),
        /// clears the view and rebuilds it through InicializarInfo. The UIApplication comes from
        /// UIApplicationHolder because this handler has none of its own.
        /// </summary>
        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            manageItems = new List<ManageItems>();
            versionActualizar = new List<string>();
            versionActualizarParametros = new List<string>();
            versionNormal = new List<string>();
            obsoletos = new List<string>();
            App.GetDatosDibujo.BorrarDatos(false);
            limpiar();
            var uiapp = UIApplicationHolder.GetUIApplication();
            InicializarInfo(uiapp);
        }

        /// <summary>
        /// The same reset as btnHome_Click, except that the drawing data is cleared with
        /// BorrarDatos(true).
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            manageItems = new List<ManageItems>();
            versionActualizar = new List<string>();
            versionActualizarParametros = new List<string>();
            versionNormal = new List<string>();
            obsoletos = new List<string>();
            App.GetDatosDibujo.BorrarDatos(true);
            limpiar();
            var uiapp = UIApplicationHolder.GetUIApplication();
            InicializarInfo(uiapp);
        }

        /// <summary>
        /// Works in two stages. When grdArchivos has a filter with conditions on any field other
        /// than Version or IdManufacturer, the Family, Type and Cantidad filters are removed from
        /// both grids. Otherwise the manufacturer combo is reset to Guid.Empty and reloaded with
        /// CargarCombo(0).
        /// </summary>
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            bool hasFilter = false;
            foreach (Infragistics.Windows.DataPresenter.RecordFilter recordFilter in this.grdArchivos.FieldLayouts[0].RecordFilters)
            {
                if (recordFilter.FieldName != "Version" && recordFilter.FieldName != "IdManufacturer" && recordFilter.Conditions.Count > 0)
                {
                    hasFilter = true;
                    break;
                }
            }

            if (hasFilter)
            {
                RemoveGridFilter("Family", grdArchivos);
                RemoveGridFilter("Family", grdArchivos2);
                RemoveGridFilter("Type", grdArchivos);
                RemoveGridFilter("Type", grdArchivos2);
                RemoveGridFilter("Cantidad", grdArchivos);
                RemoveGridFilter("Cantidad", grdArchivos2);
            }
            else
            {
                SeleccionarComboManufacturer(Guid.Empty);
                CargarCombo(0);
            }


        }

        /// <summary>
        /// Sizes the drop-down by estimating 7 units per character of column 1 in each DataRowView
        /// item and keeping the largest value. For example, a longest entry of 30 characters gives
        /// 210, so a combo 150 wide gets a fixed 210-wide list, while a combo 250 wide keeps 250.
        /// If Width is unset (NaN), the comparison is false and the estimate is used. Items that
        /// are not DataRowView make the foreach cast throw.
        /// </summary>
        public static void EditarTamanoCombo(XamComboEditor cmb)
        {
            cmb.AllowDropDownResizing = false;
            double texto = 0;
            if (cmb.ItemsSource != null)
            {
                foreach (DataRowView row in cmb.ItemsSource)
                {
                    if (row.Row.ItemArray[1].ToString().Length * 7 > texto)
                    {
                        texto = row.Row.ItemArray[1].ToString().Length * 7;
                    }
                }
            }

            if (texto < cmb.Width)
            {
                cmb.MinDropDownWidth = cmb.Width;
                cmb.MaxDropDownWidth = cmb.Width;
            }
            else
            {
                cmb.MinDropDownWidth = texto;
                cmb.MaxDropDownWidth = texto;
            }
        }

        /// <summary>
        /// Updates the groups stored for the current document. An empty list does nothing. When
        /// GroupManagement.ActualizarGrupos reports success, a Click is raised on btnHome, so the
        /// view reloads through the same path as the home button.
        /// </summary>
        private void btnActualizarGrupos_Click(object sender, RoutedEventArgs e)
        {
            List<GroupUpdate> miembros = App.datosDibujo[App.Document].groups;
            if (miembros.Count > 0)
            {
                if (GroupManagement.ActualizarGrupos(miembros))
                {
                    btnHome.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
                }
            }
        }

        /// <summary>
        /// Calls mostrarBanda only when a record has just been expanded; collapsing a record does
        /// nothing here.
        /// </summary>
        private void grdArchivos_RecordExpanded(object sender, Infragistics.Windows.DataPresenter.Events.RecordExpandedEventArgs e)
        {
            if (e.Record.IsExpanded)
            {
                mostrarBanda();
            }

        }

        private void grdTipos_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void grdTipos_CellActivated(object sender, Infragistics.Windows.DataPresenter.Events.CellActivatedEventArgs e)
        {
        }
    }
}
