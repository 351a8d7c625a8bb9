/*
 * Backs the content manager window's manufacturer combo: choosing a manufacturer clears the view,
 * then loads its level tree, family items, tags, language button and storage label, and shows the
 * admin buttons the user is entitled to. recargarDatos drives this flow. It passes the pending
 * idItem and idClase into the loaders first and clears them only afterwards, so a remembered item
 * or class is restored once and then forgotten. In gestor mode EditCantidadMB also reads the
 * manufacturer's MB usage and can record a billing row through ActualizaFacturacionContenido.
 * Window fields such as gestor, email, manageFamilyItems and the parameter lists are shared by
 * every step.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Media;
using System.Windows.Controls;
using IxviRio.UpdateBIM.Model;
using IxviRio.UpdateBIM.Model.Repositories;
using System.Windows.Data;
using System.Data;
using IxviRio.UpdateBIM.Core.Model;
using Infragistics.Controls.Editors;
using Infragistics.Controls.Menus;
using Infragistics.Collections;
using IxviRio.UpdateBIM.Core;
using static IxviRio.UpdateBIM.IInterface.RevitIBM;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Auth.Wordpress;
using IxviRio.UpdateBIM.Manage.Model;
using System.Windows.Documents;
using System.Web;
using Autodesk.Revit.UI;
using Infragistics.Windows.DataPresenter;
using Autodesk.Revit.DB;
using static IxviRio.UpdateBIM.Core.Conversion;
using IxviRio.UpdateBIM.Tool;
using IxviRio.UpdateBIM.Core.Image;
using IxviRio.UpdateBIM.License;

namespace IxviRio.UpdateBIM.Revit
{
    public partial class GestorContenido : System.Windows.Window
    {
        /// <summary>
        /// Sizes the combo drop-down from its items, and every item must be a ManageManufacturer or
        /// the loop's cast throws. Each name is allowed 8 px per character. Each item adds 65 px of
        /// height, capped at five sixths of the grid's height. The width is the longest name plus
        /// 60 for the image column plus 23, and it is never less than the combo's own width. For
        /// example, 3 items with a longest name of 10 characters give 195 px of height, and a width
        /// of 80 + 60 + 23 = 163 px. A 200 px wide combo widens the drop-down to 200, leaving 117
        /// px for the Name column.
        /// </summary>
        public static void EditarTamanoCombo(XamMultiColumnComboEditor cmbFabricante, System.Windows.Controls.Grid grdPrincipal)
        {
            (cmbFabricante as XamMultiColumnComboEditor).AllowDropDownResizing = false;
            cmbFabricante.AutoGenerateColumns = false;
            cmbFabricante.FilterMode = FilterMode.FilterOnPrimaryColumnOnly;
            // ancho accumulates the drop-down height, not a width.
            double maxLongitud = 0, ancho = 0;
            int comboVisibleItemCount = 0;
            if ((cmbFabricante as XamMultiColumnComboEditor).ItemsSource != null)
            {
                foreach (ManageManufacturer item in (cmbFabricante as XamMultiColumnComboEditor).ItemsSource)
                {
                    if (item.Name.Length * 8 > maxLongitud)
                    {
                        maxLongitud = item.Name.Length * 8;
                    }
                    ancho = ancho + 60;
                    comboVisibleItemCount++;
                }
            }
            ancho = ancho + (comboVisibleItemCount * 5);
            // The two branches differ only in whether the height is capped. Min and max are set to
            // the same value so the drop-down has a fixed size.
            if (ancho > grdPrincipal.ActualHeight * 5 / 6)
            {
                ancho = grdPrincipal.ActualHeight * 5 / 6 ;
                cmbFabricante.MinDropDownWidth = maxLongitud + 60 + 23;
                cmbFabricante.MaxDropDownWidth = maxLongitud + 60 + 23;

                cmbFabricante.MinDropDownHeight = ancho;
                cmbFabricante.MaxDropDownHeight = ancho;
                if (cmbFabricante.ActualWidth > cmbFabricante.MinDropDownWidth)
                {
                    cmbFabricante.MinDropDownWidth = cmbFabricante.ActualWidth;
                    cmbFabricante.MaxDropDownWidth = cmbFabricante.ActualWidth;
                }
                cmbFabricante.Columns["Name"].MaximumWidth = cmbFabricante.MinDropDownWidth - 60 - 23;//60 cuadro imagen
                cmbFabricante.Columns["Name"].MinimumWidth = cmbFabricante.MinDropDownWidth - 60 - 23;//60 cuadro imagen
            }
            else
            {
                int columnMB = 23;
                cmbFabricante.MinDropDownHeight = ancho;
                cmbFabricante.MaxDropDownHeight = ancho;
                cmbFabricante.MinDropDownWidth = maxLongitud + 60 + columnMB;
                cmbFabricante.MaxDropDownWidth = maxLongitud + 60 + columnMB;
                if (cmbFabricante.ActualWidth > cmbFabricante.MinDropDownWidth)
                {
                    cmbFabricante.MinDropDownWidth = cmbFabricante.ActualWidth;
                    cmbFabricante.MaxDropDownWidth = cmbFabricante.ActualWidth;
                }
                cmbFabricante.Columns["Name"].MaximumWidth = cmbFabricante.MinDropDownWidth - 60 - columnMB; //60 cuadro imagen
                cmbFabricante.Columns["Name"].MinimumWidth = cmbFabricante.MinDropDownWidth - 60 - columnMB; //60 cuadro imagen

            }
        }

        private void cmbFabricante_SelectionChanged(object sender, Infragistics.Controls.Editors.SelectionChangedEventArgs e)
        {
            // Any change of selection, including clearing it, runs the full reload.
            recargarDatos();
        }

        internal void recargarDatos()
        {
            // The paid-rate buttons and previous selections are reset before anything loads, so a
            // deselected combo leaves an empty, button-free view.
            btnCargaDirecta.Visibility = Visibility.Collapsed;
            btnCargaDirecta.IsEnabled = false;
            btnPublicar.Visibility = Visibility.Collapsed;
            btnPublicar.IsEnabled = false;
            borrarParametrosSeleccionados();
            limpiarControles();

            if ((cmbFabricante as XamMultiColumnComboEditor).SelectedItem != null)
            {
                txtFiltro.IsEnabled = true;
                ManageManufacturer manageManufacturer = (cmbFabricante as XamMultiColumnComboEditor).SelectedItem as ManageManufacturer;
                // idClase and idItem still hold any pending selection here. They are cleared at
                // the end of this method, after the loaders have used them.
                CargarArbolNiveles(manageManufacturer.Id.ToString(), idClase, new List<Guid>());
                cargarItems(manageManufacturer, idItem, idClase);
                cargarTagsManufacturer(manageManufacturer.Id);
                // Edit buttons appear for a manufacturer admin or a global admin; BotonesAdmin
                // also requires gestor mode.
                if (cManageManufacturer.IsUserAdminManufacturer(manageManufacturer.Id, email) || cManageManufacturer.IsUserAdmin(email))
                {
                    BotonesAdmin(true);
                }
                else
                {
                    BotonesAdmin(false);
                }

                // The direct-load and publish buttons appear only when the flag reads "false" in
                // any letter case; a null flag keeps them hidden.
                if (manageManufacturer.IsFreeRateMB != null && manageManufacturer.IsFreeRateMB.ToUpper() == "FALSE")
                {
                    btnCargaDirecta.Visibility = Visibility.Visible;
                    btnCargaDirecta.IsEnabled = true;
                    btnPublicar.Visibility = Visibility.Visible;
                    btnPublicar.IsEnabled = true;
                }

                // Stores the chosen manufacturer in the registry as the last one used.
                AppCore.SetValorRegistroString(@"SOFTWARE\IXVIRIO\UpdateBIM", "idUltimoFabricante", manageManufacturer.Id.ToString());

                if (gestor)
                {
                    btnClasePrincipal.IsEnabled = true;
                    EditCantidadMB(manageManufacturer, false);
                }

                // Fresh empty lists drop the previous manufacturer's parameters.
                // recargarParametrosFabricante refills them.
                lstgruposParametros = new List<string>();
                lstParametrosManufacturer = new List<ParameterManufacturer>();
            }

            SetGridWidth(grdArchivos);
            // Resetting the node and ids after loading keeps a later reload from reusing a stale
            // selection.
            currentNodeNivel = null;
            idItem = Guid.Empty;
            idClase = Guid.Empty;
            cerrarMasInfoFamilia();
            modificarBotonIdioma();

        }

        /// <summary>
        /// Builds the distinct parameter groups for a manufacturer in first-seen order. If
        /// SelectParameter reports failure, the group list stays empty.
        /// </summary>
        private void recargarParametrosFabricante(Guid idManufacturer)
        {
            parameters.id_manufacturer = idManufacturer;

            lstgruposParametros = new List<string>();

            // lstParametrosManufacturer is replaced by the out value whether or not the call
            // succeeds.
            if (cParameterManufacturer.SelectParameter(out lstParametrosManufacturer, idManufacturer))
            {
                foreach (ParameterManufacturer parameterManufacturer in lstParametrosManufacturer)
                {
                    if (!this.lstgruposParametros.Contains(parameterManufacturer.Grupo))
                    {
                        this.lstgruposParametros.Add(parameterManufacturer.Grupo);
                    }
                }
            }
        }

        /// <summary>
        /// Outside gestor mode, the language button shows the region part of the user's default
        /// language when the manufacturer has languages. The combo's right margin is 60 px when the
        /// button is visible and 20 px when it is hidden. In gestor mode the button is hidden but
        /// the 60 px margin is kept.
        /// </summary>
        private void modificarBotonIdioma()
        {
            if (!gestor)
            {
                ManageManufacturer manageManufacturer = (cmbFabricante as XamMultiColumnComboEditor).SelectedItem as ManageManufacturer;
                if (manageManufacturer != null)
                {

                    List<IxviRio.UpdateBIM.Core.Model.Language> manufacturerLanguages = cManageManufacturer.GetLanguagesManufacturer(manageManufacturer.Id);
                    if (manufacturerLanguages.Count > 0)
                    {
                        this.btnNuevo.Visibility = Visibility.Visible;
                        cmbFabricante.Margin = new Thickness(10, cmbFabricante.Margin.Top, 60, cmbFabricante.Margin.Bottom);
                        Guid idLanguageDefault = cManageManufacturer.GetLanguagesManufacturerUserDefault(manageManufacturer.Id);
                        foreach (IxviRio.UpdateBIM.Core.Model.Language language in manufacturerLanguages)
                        {
                            if (language.Id == idLanguageDefault)
                            {
                                // Takes the text after the first '-', so "es-ES" shows "ES". An
                                // ISO code without '-' would throw here.
                                TextBlock tb = new TextBlock { Text = language.ISO.Split('-')[1], TextAlignment = TextAlignment.Right };
                                this.btnNuevo.Content = tb;
                                // Also sets parameters.language, so the default language drives
                                // later requests as well as the button text.
                                parameters.language = language.ISO;
                                this.btnNuevo.HorizontalContentAlignment = HorizontalAlignment.Center;
                            }
                        }
                    }
                    else
                    {
                        this.btnNuevo.Visibility = Visibility.Hidden;
                        cmbFabricante.Margin = new Thickness(10, cmbFabricante.Margin.Top, 20, cmbFabricante.Margin.Bottom);
                    }
                }
            }
            else
            {
                this.btnNuevo.Visibility = Visibility.Hidden;
                cmbFabricante.Margin = new Thickness(10, cmbFabricante.Margin.Top, 60, cmbFabricante.Margin.Bottom);
            }
        }

        /// <summary>
        /// Fills the storage label in gestor mode only; otherwise the label stays empty. GetMB runs
        /// before the MB fields are read. With recargar set, a billing row is written from those
        /// fresh values.
        /// </summary>
        internal void EditCantidadMB(ManageManufacturer manageManufacturer, bool recargar)
        {
            lblCantidad.Content = string.Empty;
            if (gestor) //Incluir los MB
            {
                cManageManufacturer.GetMB(manageManufacturer);
                if (recargar)
                    ActualizaFacturacionContenido(manageManufacturer); // Guarda los datos de facturacion
                // This is an exact lowercase comparison, so any other value, null included, takes
                // the rate-name branch.
                if (manageManufacturer.IsFreeRateMB == "true")
                {
                    lblCantidad.Content = string.Format(Conversion.Idioma("{0} de {1}  MB Ocupados ({2})", null), manageManufacturer.MB, manageManufacturer.MBMax, "FREE");
                    lblCantidad.Foreground = (Brush)(new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 204, 0)));
                    // A free rate turns the label red once usage reaches or exceeds the maximum,
                    // for example 100 of 100 MB.
                    if (manageManufacturer.MB >= manageManufacturer.MBMax)
                    {
                        lblCantidad.Foreground = (Brush)(new SolidColorBrush(System.Windows.Media.Color.FromRgb(204, 0, 0)));
                    }
                }
                else
                {
                    lblCantidad.Content = string.Format(Conversion.Idioma("{0} MB Ocupados ({1})", null), manageManufacturer.MB, manageManufacturer.RateMBName);
                    lblCantidad.Foreground = (Brush)(new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 204, 0)));
                }
            }

        }

        /// <summary>
        /// Inserts a billing snapshot with the server's current date, the manufacturer's MB figures
        /// and the user id looked up from email. It returns true only when a reader comes back and
        /// reports at least one affected row. Any exception reaches the caller.
        /// </summary>
        private static bool ActualizaFacturacionContenido(ManageManufacturer manageManufacturer)
        {
            bool result = false;

            string sql = "INSERT INTO FacturacionContenido (IdManufacturer, Fecha, MBActual, MBMax, IdUsers) " +
                             "VALUES (@IdManufacturer, GETDATE(), @MBActual, @MBMax, @IdUsers)";
            var parametros = new Dictionary<string, object>
            {
                {"@IdManufacturer", manageManufacturer.Id },
                {"@MBActual", manageManufacturer.MB },
                {"@MBMax", manageManufacturer.MBMax },
                {"@IdUsers",  cManageUsers.GetIdUserByEmail(email)}
            };
            try
            {
                using (var reader = AppCore.BdMelvilia.EjecutarConsulta(sql, parametros, false))
                {
                    if ((reader != null) && (reader.RecordsAffected > 0))
                    {
                        result = true;

                    }
                }
            }
            catch (Exception)
            {

                throw;
            }

            return result;
        }

        /// <summary>
        /// All eight edit buttons are shown only when both gestor and IsAdmin are true. Hidden, not
        /// Collapsed, keeps their layout space.
        /// </summary>
        private void BotonesAdmin(bool IsAdmin)
        {
            btnClase.Visibility = gestor && IsAdmin ? Visibility.Visible : Visibility.Hidden;
            btnItem.Visibility = gestor && IsAdmin ? Visibility.Visible : Visibility.Hidden;
            btnGroup.Visibility = gestor && IsAdmin ? Visibility.Visible : Visibility.Hidden;
            btnBorrarClase.Visibility = gestor && IsAdmin ? Visibility.Visible : Visibility.Hidden;
            btnBorrarItem.Visibility = gestor && IsAdmin ? Visibility.Visible : Visibility.Hidden;
            btnClasePrincipal.Visibility = gestor && IsAdmin ? Visibility.Visible : Visibility.Hidden;
            btnEditarClase.Visibility = gestor && IsAdmin ? Visibility.Visible : Visibility.Hidden;
            btnEditarItem.Visibility = gestor && IsAdmin ? Visibility.Visible : Visibility.Hidden;

            // The download button appears only for a user who passes isUserAdminOfQuarovia while
            // the selected manufacturer has this fixed id.
            if (cManageUsers.isUserAdminOfQuarovia() && (cmbFabricante as XamMultiColumnComboEditor).SelectedItem != null && ((cmbFabricante as XamMultiColumnComboEditor).SelectedItem as ManageManufacturer).Id.ToString() == "ed6e9beb-f0e6-45a9-b394-812094b23dd2")
            {
                btnDescarga.Visibility = Visibility.Visible;
            }
            else
            {
                btnDescarga.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Returns the view to its empty state and disables every item and class button; the caller
        /// re-enables them when data loads.
        /// </summary>
        public void limpiarControles()
        {
            grdArchivos.DataSource = null;
            this.txtFiltro.IsEnabled = false;
            treeNiveles.ItemsSource = null;
            this.txtFiltro.Text = string.Empty;
            txtCantidad.Text = string.Empty;
            treeNiveles.Visibility = Visibility.Visible;
            // Removes any record filters the user applied in the grid, so the next data source
            // starts unfiltered.
            this.grdArchivos.ClearCustomizations(Infragistics.Windows.DataPresenter.CustomizationType.RecordFilters);
            this.grdTipos.DataSource = null;
            this.lblNombre.Text = string.Empty;
            this.lblNombre.ToolTip = string.Empty;
            this.manageFamilyItems.Clear();
            this.btnItem.IsEnabled = false;
            this.btnGroup.IsEnabled = false;
            this.btnBorrarItem.IsEnabled = false;
            this.btnEditarItem.IsEnabled = false;
            this.btnClase.IsEnabled = false;
            this.btnEditarClase.IsEnabled = false;
            this.btnBorrarClase.IsEnabled = false;
            // A zero-pixel width hides the auxiliary column without removing it.
            this.columnAux.Width = new GridLength(0, GridUnitType.Pixel);
            this.lblTextoGrupos.Text = string.Empty;


        }

        /// <summary>
        /// Loads the manufacturer's family items, narrowed by the selected tags, into the grid, and
        /// reselects idItem if it is among them. Outside gestor mode it also reapplies the tree
        /// filter and re-expands the tree to idClase. It ends by writing the count text and, when a
        /// level is active, its path.
        /// </summary>
        public void cargarItems(ManageManufacturer fabricante, Guid idItem, Guid idClase)
        {
            List<ManageTag> tags = getTagsSelected();
            favouriteFamilies = cManageFamilyItem.GetFavouriteItemId(fabricante.Id, User.id);
            manageFamilyItems.Clear();
            // The favourites entry is recognised by an empty id together with the "Favoritos" name
            // key. Only this query passes the user's id instead of Guid.Empty.
            if (fabricante.Id == Guid.Empty && Core.Conversion.GetIdiomaKey(fabricante.Name) == "Favoritos")
            {
                cManageFamilyItem.Select(out manageFamilyItems, Guid.Empty, fabricante.Id, gestor, false, favouriteFamilies, User.id, tags);
                List<ManageFamilyItem> manageFamilyItemsAux = new List<ManageFamilyItem>();
                // Keeps the first item for each IdItem, so a favourite returned several times is
                // listed once.
                foreach (ManageFamilyItem ManageFamilyItem in manageFamilyItems)
                {
                    if (manageFamilyItemsAux.Find(x => x.IdItem == ManageFamilyItem.IdItem) == null)
                    {
                        manageFamilyItemsAux.Add(ManageFamilyItem);
                    }
                }
                manageFamilyItems = manageFamilyItemsAux;
            }
            else
                cManageFamilyItem.Select(out manageFamilyItems, Guid.Empty, fabricante.Id, gestor, false, favouriteFamilies, Guid.Empty, tags);
            if (manageFamilyItems.Count > 0)
            {
                grdArchivos.DataSource = manageFamilyItems;
                if (idItem != Guid.Empty)
                {
                    // Searches the grid's records, not the list, so the matching record is
                    // selected in the grid.
                    foreach (DataRecord dr in grdArchivos.Records)
                    {
                        if ((dr.DataItem as ManageFamilyItem).IdItem == idItem)
                        {
                            grdArchivos.SelectedDataItem = dr.DataItem as ManageFamilyItem;
                            break;
                        }
                    }
                }
            }
            else
            {
                grdArchivos.DataSource = null;
            }
            if (!gestor)
            {
                // Clears the class selection and filters with an empty list before the tree is
                // re-expanded.
                idClases.Clear();
                filtrar(new List<string>());

                if (treeNiveles.ItemsSource != null && idClase != Guid.Empty)
                {
                    // The tree source is wrapped in a CollectionView before its nodes are walked
                    // to activate or expand idClase.
                    cv = new CollectionView(treeNiveles.ItemsSource);
                    treeNiveles.ItemsSource = cv;
                    foreach (XamDataTreeNode node in treeNiveles.Nodes)
                    {
                        IsNodeToActivateOrExpand(node, idClase, new List<Guid>());
                    }
                }
            }

            this.txtFiltro.IsEnabled = true;
            // The placeholders are filled with Replace rather than string.Format, so a translated
            // template must keep the literal {0} and {1}.
            this.txtCantidad.Text = Conversion.Idioma("Se muestran {0} archivos de {1}", null).Replace("{0}", grdArchivos.Records.Count.ToString()).Replace("{1}", fabricante.Name);

            if (treeNiveles.ActiveDataItem != null && treeNiveles.ActiveDataItem.GetType() == typeof(Nivel))
            {
                Nivel item = (Nivel)treeNiveles.ActiveDataItem;
                Guid manageFamilyLevelId = item.Id;
                string ruta = obtenerRutaDelArbol(manageFamilyLevelId.ToString(), treeNiveles.Nodes);
                if (!String.IsNullOrEmpty(ruta))
                {
                    // The path's first character is dropped and the rest is split on backslashes.
                    // For example, "\A\B" gives "A > B > ", and removing the three characters
                    // around the last '>' leaves "A > B".
                    string[] nodos = ruta.Remove(0, 1).Split('\\');
                    string ruta2 = string.Empty;
                    foreach (string nodo in nodos)
                    {
                        ruta2 = ruta2 + nodo + " > ";
                    }
                    txtCantidad.Text = txtCantidad.Text + Conversion.Idioma(" en la ruta: ") + ruta2.Remove(ruta2.LastIndexOf('>') - 1, 3).Replace('\\', '>');
                }
            }
        }

        /// <summary>
        /// Copies the tag combo's selection into a new list; each selected item must be a
        /// ManageTag. With nothing selected, the list is empty.
        /// </summary>
        private List<ManageTag> getTagsSelected()
        {
            List<ManageTag> tags = new List<ManageTag>();
            foreach (ManageTag item in comboTags.SelectedItems)
            {
                tags.Add(item);
            }
            return tags;
        }

    }

}
