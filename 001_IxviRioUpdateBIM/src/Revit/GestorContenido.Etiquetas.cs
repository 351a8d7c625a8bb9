/*
 * Handles the clicks and selection events of the content manager window: resetting the view,
 * toggling favourites, showing tags, opening a family's types window or its detail page, switching
 * the sort order, and building the parameter search panel. Favourite toggles write to the
 * repository first, and they update the shared item list, the favouriteFamilies set and the grid
 * only when that write reports success. The parameter panel is a two-state toggle driven by
 * anyadirParametro: one call inserts a group combo and a parameter combo into GridParametros, and
 * the next call removes them. Each chosen parameter becomes a ParametroBusqueda control whose
 * events keep the shared parameters request in step and rerun BuscarFamiliasParametros.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using Infragistics.Controls.Editors;
using Infragistics.Controls.Menus;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using IxviRio.UpdateBIM.Auth.Wordpress;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Manage.Model;
using System.Linq;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using Button = System.Windows.Controls.Button;
using TextBox = System.Windows.Controls.TextBox;
using System.Reflection.Emit;
using DataRecord = Infragistics.Windows.DataPresenter.DataRecord;
using Color = System.Drawing.Color;
using System.Windows.Controls;
using MouseButtons = System.Windows.Forms.MouseButtons;
using Cursors = System.Windows.Input.Cursors;
using System.Diagnostics;

using Button2 = System.Windows.Controls.Button;
using TextBox2 = System.Windows.Controls.TextBox;
using FieldLayout = Infragistics.Windows.DataPresenter.FieldLayout;
using LogicalOperator = Infragistics.LogicalOperator;
using MessageBox = System.Windows.MessageBox;
using RowDefinition = System.Windows.Controls.RowDefinition;
using Thickness = System.Windows.Thickness;
using Visibility = System.Windows.Visibility;
using IxviRio.UpdateBIM.Core;
using DataRow = Infragistics.Controls.Editors.ComboRow;
using SelectionChangedEventArgs = Infragistics.Controls.Editors.SelectionChangedEventArgs;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Interaction logic for GestorContenido.xaml
    /// </summary>
    public partial class GestorContenido : Window
    {
        /// <summary>
        /// Returns the window to its starting view. It clears the text filter, removes every
        /// parameter search, clears the filter held in texts, scrolls the grid to the top, resizes
        /// it and closes the family detail.
        /// </summary>
        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            // filtoTxt runs again only when the box actually held text, so an already empty box
            // does not trigger a refilter.
            if (txtFiltro.Value != null && !string.IsNullOrEmpty(txtFiltro.Value.ToString()))
            {
                txtFiltro.Value = null;
                filtoTxt();
            }

            borrarParametrosSeleccionados();
            limpiarFiltro(texts, true);
            grdArchivos.ScrollInfo.SetVerticalOffset(0);
            SetGridWidth(grdArchivos);

            cerrarMasInfoFamilia();
        }

        /// <summary>
        /// Toggles the favourite state of the row whose button was pressed, and the button's Name
        /// decides the direction. Nothing happens unless the sender is a Button whose DataContext
        /// is a grid DataRecord wrapping a ManageFamilyItem.
        /// </summary>
        private void btnButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender.GetType() == typeof(Button))
            {
                Button button = sender as Button;
                if (button != null && button.DataContext != null && button.DataContext.GetType() == typeof(DataRecord))
                {
                    DataRecord dataRecord = button.DataContext as DataRecord;
                    if (dataRecord != null && dataRecord.DataItem.GetType() == typeof(ManageFamilyItem))
                    {
                        ManageFamilyItem manageFamilyItem = dataRecord.DataItem as ManageFamilyItem;
                        // Selects the clicked row so that later actions reading SelectedDataItem
                        // work on this item, not on a previously selected one.
                        grdArchivos.SelectedDataItem = manageFamilyItem;
                        if (button.Name == "btnButtonNonFavourite")
                        {
                            // The icon flags and favouriteFamilies change only if the insert
                            // reports success, so a failed write leaves the screen as it was.
                            bool insert = Manage.Model.Repositories.cManageFamilyItem.insertFavouriteItem(User.id, manageFamilyItem.IdItem);
                            if (insert)
                            {
                                manageFamilyItem.VisibilityFavourite = Visibility.Visible;
                                manageFamilyItem.VisibilityNonFavourite = Visibility.Collapsed;
                                // The Contains check keeps the same id from being added to
                                // favouriteFamilies twice.
                                if (!favouriteFamilies.Contains(manageFamilyItem.IdItem))

                                {
                                    favouriteFamilies.Add(manageFamilyItem.IdItem);
                                }
                                // The same family can appear more than once in manageFamilyItems.
                                // Every entry matching both IdItem and ItemName gets the new icon
                                // state, not only the clicked one.
                                foreach (ManageFamilyItem item in manageFamilyItems)
                                {
                                    if (item.IdItem == manageFamilyItem.IdItem && item.ItemName == manageFamilyItem.ItemName)
                                    {
                                        item.VisibilityFavourite = Visibility.Visible;
                                        item.VisibilityNonFavourite = Visibility.Collapsed;
                                    }
                                }
                            }
                        }
                        else if (button.Name == "btnButtonFavourite")
                        {
                            // Unfavouriting deletes the Users_FamilyItem row keyed by the user id
                            // and the item id, using the generic two-key delete.
                            bool delete = Core.Consultas.BorrarClaveDoble(User.id, manageFamilyItem.IdItem, "Users_FamilyItem", "IdUser", "IdFamilyItem", false);
                            if (delete)
                            {
                                manageFamilyItem.VisibilityFavourite = Visibility.Collapsed;
                                manageFamilyItem.VisibilityNonFavourite = Visibility.Visible;
                                if (favouriteFamilies.Contains(manageFamilyItem.IdItem))
                                {
                                    favouriteFamilies.Remove(manageFamilyItem.IdItem);
                                }
                                foreach (ManageFamilyItem item in manageFamilyItems)
                                {
                                    if (item.IdItem == manageFamilyItem.IdItem && item.ItemName == manageFamilyItem.ItemName)
                                    {
                                        item.VisibilityFavourite = Visibility.Collapsed;
                                        item.VisibilityNonFavourite = Visibility.Visible;
                                    }
                                }
                                // When the manufacturer combo shows the favourites pseudo-entry,
                                // the unfavourited item has to leave the list at once. That entry
                                // has an empty Guid and a name whose language key is "Favoritos".
                                if (cmbFabricante.SelectedItem != null && cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer))
                                {
                                    ManageManufacturer currentComboManufacturer = cmbFabricante.SelectedItem as ManageManufacturer;
                                    if (currentComboManufacturer.Id == Guid.Empty && IxviRio.UpdateBIM.Core.Conversion.GetIdiomaKey(currentComboManufacturer.Name) == "Favoritos")
                                    {
                                        if (dataRecord != null && dataRecord.DataItem.GetType() == typeof(ManageFamilyItem))
                                        {
                                            ManageFamilyItem favouriteItem = dataRecord.DataItem as ManageFamilyItem;
                                            // Selection and the active item are cleared before the
                                            // item is removed, so the grid holds no current record
                                            // that is about to leave its source.
                                            grdArchivos.SelectedDataItem = null;
                                            grdArchivos.ActiveDataItem = null;

                                            // Matches are collected first and removed afterwards,
                                            // because removing from manageFamilyItems inside a
                                            // foreach over it would throw.
                                            List<ManageFamilyItem> itemsToRemove = new List<ManageFamilyItem>();
                                            foreach (ManageFamilyItem item in manageFamilyItems)
                                            {
                                                if (item.IdItem == manageFamilyItem.IdItem && item.ItemName == manageFamilyItem.ItemName)
                                                {
                                                    itemsToRemove.Add(item);
                                                }
                                            }

                                            if (itemsToRemove.Count > 0)
                                            {
                                                // The data source is detached during the removals
                                                // and reassigned afterwards, so the grid rebuilds
                                                // its records from the shortened list. Each
                                                // assignment also raises
                                                // grdArchivos_DataSourceChanged.
                                                grdArchivos.DataSource = null;
                                                foreach (ManageFamilyItem item in itemsToRemove)
                                                {
                                                    if (manageFamilyItems.Contains(item))
                                                    {
                                                        manageFamilyItems.Remove(item);
                                                    }
                                                }
                                                grdArchivos.DataSource = manageFamilyItems;
                                            }

                                            // Reapplies the text filter to the reduced list.
                                            // idClases is cleared first. If the box has text, its
                                            // variants from todasPosibilidadesOriginal plus the
                                            // raw text are added to texts, each passes through
                                            // todasPosibilidadesEscritura, and the whole set goes
                                            // to filtrar. If the box is empty, filtrar receives an
                                            // empty list.
                                            idClases.Clear();
                                            List<string> filtroTemp = new();
                                            if (txtFiltro.Value != null && !string.IsNullOrEmpty(txtFiltro.Value.ToString()))
                                            {
                                                string prueba = txtFiltro.Value.ToString();
                                                filtroTemp = todasPosibilidadesOriginal(prueba, filtroTemp);
                                                // The raw text is appended only when the variant
                                                // list lacks it, so it is not passed on twice.
                                                if (!filtroTemp.Contains(txtFiltro.Value.ToString()))
                                                {
                                                    filtroTemp.Add(prueba);
                                                }
                                                foreach (string txt in filtroTemp)
                                                {
                                                    if (!texts.Contains(txt))
                                                    {
                                                        texts.Add(txt);
                                                        
                                                    }
                                                    todasPosibilidadesEscritura(txt);
                                                    
                                                }
                                            }

                                            filtrar(filtroTemp);

                                            // After refiltering, the tree may have lost its active
                                            // node. If the first selected item is a visible Nivel
                                            // and no node is active, every root is walked to
                                            // reactivate the matching node.
                                            if (treeNiveles.SelectedDataItems != null && ((object[])treeNiveles.SelectedDataItems).Count() > 0 && ((object[])treeNiveles.SelectedDataItems)[0].GetType() == typeof(Nivel)
                                            && ((Nivel)((object[])treeNiveles.SelectedDataItems)[0]).Visibilidad == Visibility.Visible && treeNiveles.ActiveNode == null)
                                            {
                                                foreach (XamDataTreeNode node in treeNiveles.Nodes)
                                                {
                                                    SelectAndActivateNode(node);
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Walks a node and all its descendants depth first. It activates, selects and expands each
        /// node whose Nivel Id equals that of the first item in treeNiveles.SelectedDataItems. That
        /// collection must be non-empty with a Nivel first, which the caller checks before calling.
        /// </summary>
        private void SelectAndActivateNode(XamDataTreeNode node)
        {
            if (node.Data != null && node.Data.GetType() == typeof(Nivel) && ((Nivel)node.Data).Id == ((Nivel)((object[])treeNiveles.SelectedDataItems)[0]).Id)
            {
                node.IsActive = true;
                node.IsSelected = true;
                node.IsExpanded = true;
            }

            // Recursion continues into the children even after a match, so nested nodes with the
            // same Id are reached too.
            if (node.HasChildren)
            {
                foreach (XamDataTreeNode childNode in node.Nodes)
                {
                    SelectAndActivateNode(childNode);
                }
            }
        }
        /// <summary>
        /// Shows or hides the tag combo. Hiding clears the selected tags first, so tags no longer
        /// visible stop affecting the item list.
        /// </summary>
        private void btnTags_Click(object sender, RoutedEventArgs e)
        {
            if (comboTags.Visibility == Visibility.Visible)
            {
                comboTags.SelectedItems.Clear();
                comboTags.Visibility = Visibility.Hidden;
            }
            else
            {
                comboTags.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Any change in the tag selection reloads the items for the current manufacturer together
        /// with the stored idItem and idClase. The manufacturer is null when the combo's selection
        /// is not a ManageManufacturer.
        /// </summary>
        private void comboTags_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ManageManufacturer currentComboManufacturer = cmbFabricante.SelectedItem as ManageManufacturer;
            cargarItems(currentComboManufacturer, idItem, idClase);
        }
        /// <summary>
        /// Forwards the click to the overload, passing the window's current DialogResult.
        /// </summary>
        private void btnExpandirTipos_Click(object sender, RoutedEventArgs e)
        {
            btnExpandirTipos_Click(sender, e, DialogResult);
        }
        /// <summary>
        /// Closes an open family info form, loads the types of the selected grid item for its
        /// manufacturer, and opens a new FrmInfoFamilia for that item. Type images are fetched and
        /// attached only when at least one type is found.
        /// </summary>
        private void btnExpandirTipos_Click(object sender, RoutedEventArgs e, bool? dialogResult)
        {
            ManageFamilyItem oManageFamilyItem = grdArchivos.SelectedDataItem as ManageFamilyItem;

            var formCollection = Application.OpenForms;

            // Closing a form changes Application.OpenForms, so the loop stops right after the
            // first FrmInfoFamilia it closes instead of continuing to enumerate the changed
            // collection.
            foreach (Form frm in formCollection)
            {
                if (frm.Name == "FrmInfoFamilia")
                {
                    frm.Close();
                    break;
                }
            }

            List<ManageFamilyTypes> manageTypes = new();
            Manage.Model.Repositories.cManageFamilyItem.SelectTipos(out manageTypes, oManageFamilyItem.IdItem, oManageFamilyItem.IdManufacturer);
            // With no types found, the item's existing Types value is left as it was.
            if (manageTypes.Count > 0)
            {
                manageTypes = Manage.Model.Repositories.cManageFamilyItem.GetImagesTipos(manageTypes);
                oManageFamilyItem.Types = manageTypes;
            }
            FrmInfoFamilia frmInfoFamilia = new FrmInfoFamilia(oManageFamilyItem, this);
            frmInfoFamilia.Show();
            // Setting TopMost to true and then back to false brings the new form in front once
            // without keeping it pinned above other windows.
            frmInfoFamilia.TopMost = true;
            frmInfoFamilia.TopMost = false;

            // tiposExpandido flips on every call, whatever the type lookup returned.
            tiposExpandido = !tiposExpandido;
        }
        /// <summary>
        /// Opens the selected family's detail page in the default browser. gestor chooses between
        /// the managed and the public detail path, and the item id is appended after '#'. Any
        /// failure shows an error message that includes the link. Nothing happens when no item is
        /// selected.
        /// </summary>
        private void btnMasInfoFamilia_Click(object sender, RoutedEventArgs e)
        {
            ManageFamilyItem manageFamilyItem = grdArchivos.SelectedDataItem as ManageFamilyItem;
            if (manageFamilyItem != null)
            {
                string url = "https://contenido.example" + (gestor ? "/content/detail#" : "/public/content/detail#") + manageFamilyItem.IdItem.ToString();
                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        FileName = url,
                        UseShellExecute = true // Importante para abrir en navegador predeterminado
                    };

                    Process.Start(startInfo); // Abre la URL en el navegador por defecto
                }
                catch (Exception)
                {
                    Core.Mensajes.MostrarError(IxviRio.UpdateBIM.Core.Conversion.Idioma("Could not open the link: ") + url);
                }
            }
        }

        private void cambiarTamanoVentanaTipos(bool expandir)
        {
        }
        
        /// <summary>
        /// Clicking the types border marks the types panel as collapsed and passes false to
        /// cambiarTamanoVentanaTipos.
        /// </summary>
        private void bordeTipos_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            tiposExpandido = false;
            cambiarTamanoVentanaTipos(false);
        }


        /// <summary>
        /// Alternates the grid sort using ordenItems as the current mode. From "Fecha" it groups by
        /// ItemName ascending and switches to "Nombre". From "Nombre" it groups by Fecha descending
        /// and switches back. The tooltip and icon then offer the other mode. Any other value of
        /// ordenItems leaves the sort unchanged.
        /// </summary>
        private void btnOrden_Click(object sender, RoutedEventArgs e)
        {
            FieldSortDescription sortField = new FieldSortDescription();

            switch (ordenItems)
            {
                case "Fecha":
                    sortField.FieldName = "ItemName";
                    sortField.IsGroupBy = true;
                    sortField.Direction = System.ComponentModel.ListSortDirection.Ascending;
                    // Clearing SortedFields first leaves exactly one sort field on the first field
                    // layout.
                    grdArchivos.FieldLayouts[0].SortedFields.Clear();
                    grdArchivos.FieldLayouts[0].SortedFields.Add(sortField);
                    ordenItems = "Nombre";
                    btnOrden.ToolTip = IxviRio.UpdateBIM.Core.Conversion.Idioma("Cambiar a Ordenar por fecha");
                    btnOrden.Content = this.FindResource("OrdenFecha");
                    break;
                case "Nombre":
                    sortField.FieldName = "Fecha";
                    sortField.IsGroupBy = true;
                    sortField.Direction = System.ComponentModel.ListSortDirection.Descending;
                    grdArchivos.FieldLayouts[0].SortedFields.Clear();
                    grdArchivos.FieldLayouts[0].SortedFields.Add(sortField);

                    ordenItems = "Fecha";
                    btnOrden.ToolTip = IxviRio.UpdateBIM.Core.Conversion.Idioma("Cambiar a Ordenar por nombre");
                    btnOrden.Content = this.FindResource("OrdenNombre");
                    break;
            }
        }

        private void grdArchivos_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
        }

        /// <summary>
        /// Uses two flags to tell apart the data source assignments it should ignore. filtrado
        /// marks an assignment made by filtering and is simply reset. Any other assignment sets
        /// recargaDatosFiltrado and rebinds a new list built from manageFamilyItems. That rebind
        /// raises this event again, which lands in the middle branch and clears the flag. Trace: an
        /// outside assignment takes the third branch and rebinds, the echo takes the second branch,
        /// and the sequence stops there.
        /// </summary>
        private void grdArchivos_DataSourceChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<IEnumerable> e)
        {

            if (filtrado)
            {
                filtrado = false;
            }
            else if (recargaDatosFiltrado)
            {
                recargaDatosFiltrado = false;
            }
            else
            {
                recargaDatosFiltrado = true;
                // ToList creates a new List instance, so the grid is bound to a separate list
                // object rather than to manageFamilyItems itself.
                List<ManageFamilyItem> lst = manageFamilyItems.ToList();
                grdArchivos.DataSource = lst;

            }


        }
        private void btnNuevoParametro_Click(object sender, RoutedEventArgs e)
        {
            NuevoParametroBusqueda();
        }
        /// <summary>
        /// Toggles the pair of parameter combos, flipping anyadirParametro on every call. When the
        /// flag is true, both combos are removed from GridParametros and their handlers are
        /// detached. Otherwise new combos are created and inserted. They are filled and wired only
        /// when a manufacturer is selected; without one they stay empty and raise no selection
        /// handlers.
        /// </summary>
        private void NuevoParametroBusqueda()
        {
            if (anyadirParametro)
            {
                if (cmbGrupoParametros != null)
                {
                    GridParametros.Children.Remove(cmbGrupoParametros);
                    cmbGrupoParametros.SelectionChanged -= cmbGrupoParametros_SelectionChanged;
                    cmbGrupoParametros = null;
                }
                if (cmbParametros != null)
                {
                    GridParametros.Children.Remove(cmbParametros);
                    cmbParametros.SelectionChanged -= cmbParametros_SelectionChanged;
                    cmbParametros = null;
                }
            }
            else
            {
                cmbGrupoParametros = new Infragistics.Controls.Editors.XamComboEditor();
                cmbParametros = new Infragistics.Controls.Editors.XamComboEditor();
                RowDefinition rowGrupoParametros = new();
                rowGrupoParametros.Height = System.Windows.GridLength.Auto;

                cmbGrupoParametros.EmptyText = "Grupos de parametros";
                cmbParametros.EmptyText = "Parametros";
                cmbGrupoParametros.Margin = new Thickness(5, 0, 5, 5);
                cmbParametros.Margin = new Thickness(5, 0, 5, 5);
                RowDefinition rowParametros = new();
                rowParametros.Height = System.Windows.GridLength.Auto;

                System.Windows.Controls.Grid.SetRow(cmbGrupoParametros, 0);
                // Inserting at positions 1 and 2 puts the combos right after the first child,
                // ahead of any ParametroBusqueda controls already added. Both are placed in row 0.
                GridParametros.Children.Insert(1, cmbGrupoParametros);
                System.Windows.Controls.Grid.SetRow(cmbParametros, 0);
                GridParametros.Children.Insert(2, cmbParametros);


                ManageManufacturer manageManufacturer = cmbFabricante.SelectedItem as ManageManufacturer;
                if (manageManufacturer != null)
                {
                    // recargarParametrosFabricante is called before binding, because both
                    // ItemsSource values read lstgruposParametros and lstParametrosManufacturer
                    // right after it.
                    recargarParametrosFabricante(manageManufacturer.Id);
                    cmbGrupoParametros.ItemsSource = lstgruposParametros.OrderBy(x => x);
                    cmbParametros.ItemsSource = lstParametrosManufacturer.OrderBy(x => x.Name);
                    cmbParametros.DisplayMemberPath = "Name";
                    cmbGrupoParametros.SelectionChanged += cmbGrupoParametros_SelectionChanged;
                    cmbParametros.SelectionChanged += cmbParametros_SelectionChanged;
                    // Each combo gets an IsNotNull condition filter, so null entries in the lists
                    // are not offered.
                    ComboItemFilter f = new ComboItemFilter();
                    f.LogicalOperator = LogicalOperator.And;
                    f.Conditions.Add(new Infragistics.ComparisonCondition() { Operator = Infragistics.ComparisonOperator.IsNotNull });
                    cmbGrupoParametros.ItemFilters.Add(f);

                    f = new ComboItemFilter();
                    f.LogicalOperator = LogicalOperator.And;
                    f.Conditions.Add(new Infragistics.ComparisonCondition() { Operator = Infragistics.ComparisonOperator.IsNotNull });
                    cmbParametros.ItemFilters.Add(f);

                }

            }
            anyadirParametro = !anyadirParametro;
        }
        /// <summary>
        /// Removes every parameter search. It drops both combos and removes every child of
        /// GridParametros that is not a Button. Each removed ParametroBusqueda returns its
        /// parameter to lstParametrosManufacturer. It then restores the tab header without the
        /// asterisk, resets anyadirParametro to false and removes the grid's IdItem filter.
        /// </summary>
        private void borrarParametrosSeleccionados()
        {
            if (cmbGrupoParametros != null)
            {
                GridParametros.Children.Remove(cmbGrupoParametros);
                cmbGrupoParametros.SelectionChanged -= cmbGrupoParametros_SelectionChanged;
                cmbGrupoParametros = null;
            }
            if (cmbParametros != null)
            {
                GridParametros.Children.Remove(cmbParametros);
                cmbParametros.SelectionChanged -= cmbParametros_SelectionChanged;
                cmbParametros = null;
            }
            // The request is replaced by a new one that carries only the access token read from
            // the registry, which drops any earlier parameters and language.
            parameters = new Core.Model.Repositories.Parameters() { accessToken = Core.AppCore.GetValorRegistroString("SOFTWARE\\IXVIRIO\\UpdateBIM", "accessToken") };

            // Children are copied into temp first, because removing from GridParametros.Children
            // while enumerating it would throw.
            List<UIElement> temp = new List<UIElement>();
            foreach (UIElement child in GridParametros.Children)
            {
                if (child.GetType() != typeof(System.Windows.Controls.Button))
                {
                    temp.Add(child);
                }
            }
            foreach (UIElement child in temp)
            {
                GridParametros.Children.Remove(child);
                if (child is ParametroBusqueda)
                {
                    // Returning each parameter to lstParametrosManufacturer makes it selectable
                    // again the next time the combos are built.
                    lstParametrosManufacturer.Add((child as ParametroBusqueda).parametroManufacturer);
                }
            }
            parametrosTab.Header = IxviRio.UpdateBIM.Core.Conversion.Idioma("Parámetros");
            anyadirParametro = false;
            RemoveGridFilter("IdItem");
        }
        /// <summary>
        /// Narrows the parameter combo to the parameters whose Grupo equals the chosen group. With
        /// no group selected, it keeps only parameters whose Grupo is "".
        /// </summary>
        private void cmbGrupoParametros_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            cmbParametros.ItemsSource = lstParametrosManufacturer.FindAll(x => x.Grupo == (cmbGrupoParametros.SelectedItem?.ToString() ?? "")).OrderBy(x => x.Name);
        }
        /// <summary>
        /// Turns the chosen parameter into a ParametroBusqueda built with the current level id
        /// (Guid.Empty when no level is set), the language text shown on btnNuevo, and a flag that
        /// is true when gestor is false. It then closes the combos, adds the control, removes the
        /// parameter from the available list and marks the tab as modified.
        /// </summary>
        private void cmbParametros_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string currentIdioma = "";
            if (btnNuevo.Content is System.Windows.Controls.TextBlock)
            {
                currentIdioma = (btnNuevo.Content as System.Windows.Controls.TextBlock).Text;
            }
            Guid idNivel = currentNodeNivel != null ? currentNodeNivel.Id : Guid.Empty;
            ParametroBusqueda tb = new ParametroBusqueda(cmbParametros.SelectedItem as ParameterManufacturer, idNivel, currentIdioma, gestor == false);
            tb.NuevoValor += ParametroBusqueda_NuevoValor;
            tb.EliminarParametro += ParametroBusqueda_EliminarParametro;
            // Calling the NuevoValor handler directly registers the parameter in the request and
            // reruns the search before the user enters any value.
            ParametroBusqueda_NuevoValor(tb, null);
            // The combos are open whenever this handler fires, so this call takes the removing
            // branch and closes them.
            NuevoParametroBusqueda();
            GridParametros.Children.Add(tb);

            // AddedItems[0] is the parameter just chosen. Removing it from
            // lstParametrosManufacturer keeps it from being chosen twice.
            lstParametrosManufacturer.Remove(e.AddedItems[0] as ParameterManufacturer);
            // The EndsWith check adds the asterisk only once, however many parameters are added.
            if (!parametrosTab.Header.ToString().EndsWith("*"))
            {
                parametrosTab.Header = parametrosTab.Header?.ToString() + "*";
            }
        }
        /// <summary>
        /// Asks every ParametroBusqueda in GridParametros to reload its values for the current
        /// language and level. It returns at once when the grid is missing or has no children.
        /// </summary>
        private void BuscarNuevosValoresParametrosPorCarpeta()
        {
            if (GridParametros == null || GridParametros.Children.Count == 0)
            {
                return;
            }
            Guid idNivel = currentNodeNivel != null ? currentNodeNivel.Id : Guid.Empty;
            string currentIdioma = "";
            if (btnNuevo.Content is System.Windows.Controls.TextBlock)
            {
                currentIdioma = (btnNuevo.Content as System.Windows.Controls.TextBlock).Text;
            }
            foreach (var item in GridParametros.Children)
            {
                if (item is ParametroBusqueda)
                {
                    (item as ParametroBusqueda).buscarValoresCarpeta(currentIdioma, idNivel);
                }
            }
        }
        /// <summary>
        /// Removes the entry whose parametro.Id matches the control's idParameter, returns the
        /// parameter to the available list, and rebinds the parameter combo if it is open. The
        /// search reruns even when no entry matched. The tab header loses its asterisk once no
        /// parameters remain.
        /// </summary>
        private void ParametroBusqueda_EliminarParametro(object sender, EventArgs e)
        {
            ParametroBusqueda parametro = sender as ParametroBusqueda;
            Core.Model.Repositories.ParameterValues p = parameters.parameters.Find(x => x.parametro.Id == parametro.idParameter);
            if (p != null)
            {
                parameters.parameters.Remove(p);
                lstParametrosManufacturer.Add(parametro.parametroManufacturer);
                if (cmbParametros != null)
                {
                    cmbParametros.ItemsSource = lstParametrosManufacturer.OrderBy(x => x.Name);
                }
            }
            BuscarFamiliasParametros();
            if (parameters.parameters.Count == 0)
            {
                parametrosTab.Header = IxviRio.UpdateBIM.Core.Conversion.Idioma("Parámetros");
            }
        }

        /// <summary>
        /// Finds or creates the request entry for the sending control's parameter, copies the
        /// control's current values into it, and reruns BuscarFamiliasParametros.
        /// </summary>
        private void ParametroBusqueda_NuevoValor(object sender, EventArgs e)
        {
            ParametroBusqueda parametro = sender as ParametroBusqueda;
            Core.Model.Repositories.ParameterValues p = null;
            if (parameters.parameters != null && parameters.parameters.Count > 0)
            {
                p = parameters.parameters.Find(x => x.parametro.Id == parametro.idParameter);
            }
            if (p == null)
            {
                if (btnNuevo.Content is System.Windows.Controls.TextBlock)
                {
                    string currentIdioma = (btnNuevo.Content as System.Windows.Controls.TextBlock).Text;
                    // A bare two-letter code is doubled into language-region form, so "es" becomes
                    // "es-es". Text that already has a hyphen or another length is used as it
                    // stands.
                    if (!currentIdioma.Contains("-") && currentIdioma.Length == 2)
                    {
                        currentIdioma = currentIdioma + "-" + currentIdioma;
                    }
                    parameters.language = currentIdioma;
                }
                p = new()
                {
                    parametro = new ParameterManufacturer() { Id = parametro.idParameter },

                };
                // The parameter list can be null, as the check above also allows, so it is created
                // on first use.
                if (parameters.parameters == null)
                {
                    parameters.parameters = new List<Core.Model.Repositories.ParameterValues>();
                }
                parameters.parameters.Add(p);
            }
            // The values are overwritten on every call, for an existing entry and a new one alike,
            // so the request always holds the control's latest values.
            p.valores = parametro.valores;
            BuscarFamiliasParametros();
        }

    }
}
