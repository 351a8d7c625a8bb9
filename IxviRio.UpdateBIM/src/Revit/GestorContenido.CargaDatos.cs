/*
 * Rebuilds the content-manager window whenever a manufacturer is picked in the combo.
 * recargarDatos resets the buttons and controls, loads the class tree, the item grid and the tags,
 * sets the admin buttons, stores the manufacturer in the registry and, in manager mode, refreshes
 * the MB counter. CargarArbolNiveles builds the class hierarchy from database rows one depth at a
 * time. cargarItems fills the grid and reselects the remembered item and class through
 * IsNodeToActivateOrExpand. The fields idItem and idClase carry the previous selection into these
 * loads, and recargarDatos clears them only afterwards.
 */
namespace IxviRio.UpdateBIM.Revit
{
	using Autodesk.Revit.ApplicationServices;
    using Infragistics.Controls.Editors;
    using Infragistics.Windows.DataPresenter;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Core = IxviRio.UpdateBIM.Core;
    using Manage = IxviRio.UpdateBIM.Manage;
    using Auth;

    /// <summary>
    /// Contenido de ventana para el gestor de contenido
    /// </summary>
    public partial class GestorContenido
    {
        /// <summary>
        /// MÉTODO QUE AJUSTA EL TAMAÑO DEL COMBO EN FUNCIÓN DEL NÚMERO DE ELEMENTOS
        /// </summary>
        /// <param name="cmbFabricante"></param>
        /// <param name="grdPrincipal"></param>
        public static void EditarTamanoCombo(XamMultiColumnComboEditor cmbFabricante, Grid grdPrincipal)
        {
            // Sizes the drop-down of the manufacturer combo from its own items. Columns are not
            // generated automatically, filtering uses only the primary column, and the user cannot
            // resize the drop-down.
            cmbFabricante.AllowDropDownResizing = false;
            cmbFabricante.AutoGenerateColumns = false;
            cmbFabricante.FilterMode = Infragistics.Controls.Editors.FilterMode.FilterOnPrimaryColumnOnly;
            double width = 0;
            double height = 0;
            int count = 0;
            if (cmbFabricante.ItemsSource != null)
            {
                // Every item is cast to ManageManufacturer, so an ItemsSource holding any other
                // type throws InvalidCastException here.
                foreach (IxviRio.UpdateBIM.Manage.Model.ManageManufacturer item in cmbFabricante.ItemsSource)
                {
                    // Width is estimated at 8 units per character of the longest name. For
                    // example, a 12-character name gives 96.
                    if((item.Name.Length * 8) > width) width = item.Name.Length * 8; // Longitud del nombre
                    // Each row adds 60 to the estimated height.
                    height += 60; // Altura de la fila
                    count++;
                }
            }
            // Adds 5 per item for borders. With 4 items the height is 4*60 + 4*5 = 260. With no
            // items, or a null ItemsSource, width and height stay 0.
            height += count * 5; // Más el borde de todos los itemes

            // Caps the drop-down at five sixths of the main grid's current height. With a 600-high
            // grid the cap is 500, so 10 items (650) are clipped to 500 and scroll.
            if (height > (grdPrincipal.ActualHeight * 5 / 6))
            {
                height = grdPrincipal.ActualHeight * 5 / 6;
                // Adds 60 for the item box and 23 for the scrollbar. With width 96 the drop-down
                // is 179 wide.
                cmbFabricante.MinDropDownWidth = width + 60 + 23; // Tamaño mínimo del cuadro de cada elemento + 23 de la barra con scrollbar
                cmbFabricante.MaxDropDownWidth = width + 60 + 23; // Tamaño máximo del cuadro de cada elemento + 23 de la barra con scrollbar
                
                cmbFabricante.MinDropDownHeight = height; // Altura de la lista mínima desplegada
                cmbFabricante.MaxDropDownHeight = height; // Altura de la lista máxima desplegada
                // The drop-down is never narrower than the combo itself. If the combo is 250 wide,
                // that width replaces 179.
                if (cmbFabricante.ActualWidth > cmbFabricante.MinDropDownWidth)
                {
                    cmbFabricante.MinDropDownWidth = cmbFabricante.ActualWidth;
                    cmbFabricante.MaxDropDownWidth = cmbFabricante.ActualWidth;
                }
                // The Name column is fixed to the final drop-down width minus the same 83. With a
                // 250-wide drop-down, the column is 167.
                cmbFabricante.Columns["Name"].MaximumWidth = cmbFabricante.MinDropDownWidth - 60 - 23; // Tamaño del cuadro donde está el texto + quitando espacio de margenes
                cmbFabricante.Columns["Name"].MinimumWidth = cmbFabricante.MinDropDownWidth - 60 - 23; // Tamaño del cuadro donde está el texto + quitando espacio de margenes
            }
            else
            {
                // Same width rules as the capped branch. Here the height is the uncapped sum, so
                // the list shows without clipping.
                int scroll = 23;
                cmbFabricante.MinDropDownHeight = height; // Altura de la lista mínima desplegada
                cmbFabricante.MaxDropDownHeight = height; // Altura de la lista máxima desplegada
                cmbFabricante.MinDropDownWidth = width + 60 + scroll; // Tamaño mínimo del cuadro de cada elemento + 23 de la barra con scrollbar
                cmbFabricante.MaxDropDownWidth = width + 60 + scroll; // Tamaño máximo del cuadro de cada elemento + 23 de la barra con scrollbar
                
                if (cmbFabricante.ActualWidth > cmbFabricante.MinDropDownWidth)
                {
                    cmbFabricante.MinDropDownWidth = cmbFabricante.ActualWidth;
                    cmbFabricante.MaxDropDownWidth = cmbFabricante.ActualWidth;
                }
                cmbFabricante.Columns["Name"].MaximumWidth = cmbFabricante.MinDropDownWidth - 60 - scroll; // Tamaño del cuadro donde está el texto + quitando espacio de margenes
                cmbFabricante.Columns["Name"].MinimumWidth = cmbFabricante.MinDropDownWidth - 60 - scroll; // Tamaño del cuadro donde está el texto + quitando espacio de margenes
            }
        }

        /// <summary>
        /// MÉTODO QUE AL SELECCIONAR UNA VALOR DEL COMBO CAMBIA LA VENTANA
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbFabricante_SelectionChanged(object sender, Infragistics.Controls.Editors.SelectionChangedEventArgs e)
        {
            // Any change of selection triggers a full reload of the window for the new
            // manufacturer.
            recargarDatos();
        }

        /// <summary>
        /// MÉTODO QUE CARGA LOS DATOS DEL COMBO
        /// </summary>
        internal void recargarDatos()
        {
            // The direct-load and publish buttons start hidden and disabled. They come back only
            // for a manufacturer that is not on the free MB rate.
            this.btnCargaDirecta.Visibility = Visibility.Collapsed;
            this.btnCargaDirecta.IsEnabled = false;
            this.btnPublicar.Visibility = Visibility.Collapsed;
            this.btnPublicar.IsEnabled = false;

            // The window is cleared before anything is loaded, so nothing from the previous
            // manufacturer survives if the selection is now empty.
            borrarParametrosSeleccionados();
            limpiarControles(); // Se limpian los controles
            // `as` yields null for an item that is not a ManageManufacturer.
            IxviRio.UpdateBIM.Manage.Model.ManageManufacturer fabricante = cmbFabricante.SelectedItem as IxviRio.UpdateBIM.Manage.Model.ManageManufacturer;

            if (cmbFabricante.SelectedItem != null)
            {
                this.txtFiltro.IsEnabled = true; // Habilitamos el cuadro de busqueda
                
                // An empty list, so no tree node is expanded. Only the class in idClase can be
                // reactivated.
                List<Guid> expandidos = new List<Guid>();
                // idClase and idItem still hold the previous selection here. They are reset only
                // at the end of this method, after the tree and the grid have used them to
                // reselect.
                CargarArbolNiveles(fabricante.Id.ToString(), idClase, expandidos); // Cargamos el arbol
                cargarItems(fabricante, idItem, idClase); // Se cargan los elementos
                cargarTagsManufacturer(fabricante.Id);

                // A user counts as admin if they administer this manufacturer or pass the general
                // admin check for the same email.
                bool isAdmin = IxviRio.UpdateBIM.Manage.Model.Repositories.cManageManufacturer.IsUserAdminManufacturer(fabricante.Id, email);
                
                if (((isAdmin || IxviRio.UpdateBIM.Manage.Model.Repositories.cManageManufacturer.IsUserAdmin(email)) && cmbFabricante.SelectedItem != null))
                {
                    BotonesAdmin(true);
                } 
                else
                {
                    BotonesAdmin(false);
                }

                // The text is compared case-insensitively with "FALSE". A null value, or any other
                // text, leaves both buttons hidden.
                if (fabricante.IsFreeRateMB != null && fabricante.IsFreeRateMB.ToUpper().Equals("FALSE"))
                {
                    this.btnCargaDirecta.Visibility = Visibility.Visible;
                    this.btnCargaDirecta.IsEnabled = true;
                    this.btnPublicar.Visibility = Visibility.Visible;
                    this.btnPublicar.IsEnabled = true;
                }

                // Remembers the chosen manufacturer Id as a string under the given registry key
                // and value name.
                IxviRio.UpdateBIM.Core.AppCore.SetValorRegistroString("SOFTWARE\\IXVIRIO\\UpdateBIM", "idUltimoFabricante", fabricante.Id.ToString());

                // In manager mode only: the main-class button is enabled and the MB label
                // refreshed. Passing false means no billing row is inserted.
                if (gestor)
                {
                    btnClasePrincipal.IsEnabled = true;
                    EditCantidadMB(fabricante, false);
                }

                // Parameter lists are emptied on each manufacturer change.
                // recargarParametrosFabricante is what refills them.
                lstgruposParametros = new List<string>();
                lstParametrosManufacturer = new List<Core.Model.ParameterManufacturer>();
            }
            // These steps run even when nothing is selected, so the grid width, the cleared ids
            // and the language button always match the current state.
            SetGridWidth(grdArchivos); // Se redimensiona
            // Clearing the node and both ids means the next reload starts with no remembered item
            // or class.
            currentNodeNivel = null;
            idItem = Guid.Empty;
            idClase = Guid.Empty;
            cerrarMasInfoFamilia();
            modificarBotonIdioma();
        }

        /// <summary>
        /// Points parameters at the manufacturer and reloads its parameter list. It then builds
        /// lstgruposParametros as the distinct group names in first-seen order. If SelectParameter
        /// returns false, the group list stays empty.
        /// </summary>
        private void recargarParametrosFabricante(Guid idManufacturer)
        {
            parameters.id_manufacturer = idManufacturer;

            lstgruposParametros = new List<string>();
            if (IxviRio.UpdateBIM.Core.Model.Repositories.cParameterManufacturer.SelectParameter(out lstParametrosManufacturer, idManufacturer))
            {
                foreach (IxviRio.UpdateBIM.Core.Model.ParameterManufacturer item in lstParametrosManufacturer)
                {
                    // Contains keeps each group once. For example, groups A, B, A produce [A, B].
                    if (!lstgruposParametros.Contains(item.Grupo))
                    {
                        lstgruposParametros.Add(item.Grupo);
                    }
                }
            }
        }

        /// <summary>
        /// Modifica el idioma del contenido por defecto en la web
        /// </summary>
        private void modificarBotonIdioma()
        {
            // The language button is handled only outside manager mode. In manager mode it is
            // always hidden.
            if (!gestor)
            {
                IxviRio.UpdateBIM.Manage.Model.ManageManufacturer fabricante = cmbFabricante.SelectedItem as IxviRio.UpdateBIM.Manage.Model.ManageManufacturer;
                if (fabricante != null)
                {
                    List<Core.Model.Language> languagesManufacturer = IxviRio.UpdateBIM.Manage.Model.Repositories.cManageManufacturer.GetLanguagesManufacturer(fabricante.Id);
                    // When the manufacturer has languages, the button is shown and the combo's
                    // right margin set to 60 to leave room for it.
                    if (languagesManufacturer.Count > 0)
                    {
                        btnNuevo.Visibility = Visibility.Visible;
                        cmbFabricante.Margin = new Thickness(10, cmbFabricante.Margin.Top, 60, cmbFabricante.Margin.Bottom);
                        // Only the language whose Id equals the user's default gets its code onto
                        // the button and into parameters.language. If none matches, the button
                        // keeps its previous content.
                        Guid idioma = IxviRio.UpdateBIM.Manage.Model.Repositories.cManageManufacturer.GetLanguagesManufacturerUserDefault(fabricante.Id);
                        foreach (var language in languagesManufacturer)
                        {
                            if (language.Id == idioma)
                            {
                                // The label is the part after the first hyphen of the ISO code.
                                // For example, "es-ES" shows "ES".
                                TextBlock textoBoton = new TextBlock()
                                {
                                    Text = language.ISO.Split('-')[1],
                                    TextAlignment = TextAlignment.Right
                                };
                                btnNuevo.Content = textoBoton;
                                // parameters.language stores the full ISO code, not the shortened
                                // label.
                                parameters.language = language.ISO;
                                btnNuevo.HorizontalContentAlignment = HorizontalAlignment.Center;
                            }
                        }
                    }
                    else
                    {
                        // With no languages, the button is hidden and the right margin narrowed to
                        // 20.
                        btnNuevo.Visibility = Visibility.Hidden;
                        cmbFabricante.Margin = new Thickness(10, cmbFabricante.Margin.Top, 20, cmbFabricante.Margin.Bottom);
                    }
                }
            }
            else
            {
                // Manager mode keeps the 60 margin even though the button is hidden.
                btnNuevo.Visibility = Visibility.Hidden;
                cmbFabricante.Margin = new Thickness(10, cmbFabricante.Margin.Top, 60, cmbFabricante.Margin.Bottom);
            }
        }



        /// <summary>
        /// Actualiza la cantidad de MB en el plugin
        /// </summary>
        /// <param name="manageManufacturer"></param>
        internal void EditCantidadMB(IxviRio.UpdateBIM.Manage.Model.ManageManufacturer manageManufacturer, bool recargar)
        {
            // The label is emptied first, so outside manager mode it stays blank.
            lblCantidad.Content = string.Empty;
            if (gestor)
            {
                // GetMB is called with the manufacturer before its MB, MBMax and RateMBName are
                // read below.
                IxviRio.UpdateBIM.Manage.Model.Repositories.cManageManufacturer.GetMB(manageManufacturer);
                // Only callers passing true write a billing row. recargarDatos passes false.
                if(recargar)
                {
                    ActualizaFacturacionContenido(manageManufacturer);
                }
                // Only the exact lowercase "true" selects the free-rate text. Any other value,
                // including null, shows the paid-rate form.
                if (manageManufacturer.IsFreeRateMB == "true")
                {
                    // For example, MB 40 and MBMax 50 show "40 de 50 MB Ocupados (FREE)" in green.
                    lblCantidad.Content = string.Format(Core.Conversion.Idioma("{0} de {1}  MB Ocupados ({2})"), manageManufacturer.MB, manageManufacturer.MBMax, "FREE");
                    lblCantidad.Foreground = new SolidColorBrush(Color.FromRgb(0, 204, 0));

                    // Turns red once usage reaches or passes the limit. For example, 50 of 50 is
                    // red.
                    if (manageManufacturer.MB >= manageManufacturer.MBMax)
                        lblCantidad.Foreground = new SolidColorBrush(Color.FromRgb(204, 0, 0));
                }
                else
                {
                    // Paid rates show only the used MB and the rate name, always in green.
                    lblCantidad.Content = string.Format(Core.Conversion.Idioma("{0} MB Ocupados ({1})"), manageManufacturer.MB, manageManufacturer.RateMBName);
                    lblCantidad.Foreground = new SolidColorBrush(Color.FromRgb(0, 204, 0));
                }
            }
        }

        /// <summary>
        /// Actualiza el registro de FacturacionContenido
        /// </summary>
        /// <param name="manageManufacturer">Fabricante con sus MB</param>
        private static bool ActualizaFacturacionContenido(IxviRio.UpdateBIM.Manage.Model.ManageManufacturer manageManufacturer)
        {
            // Returns true only when the insert reports at least one affected row. A null reader
            // gives false.
            bool resul = false;
            // The date comes from the database server via GETDATE(), not from the client clock.
            string Query = "INSERT INTO FacturacionContenido (IdManufacturer, Fecha, MBActual, MBMax, IdUsers) VALUES (@IdManufacturer, GETDATE(), @MBActual, @MBMax, @IdUsers)";
            // The user id is looked up from the window's email each time a row is written.
            Dictionary<string, object> dicQuery = new Dictionary<string, object>
            {
                { "@IdManufacturer", manageManufacturer.Id },
                { "@MBActual", manageManufacturer.MB },
                { "@MBMax", manageManufacturer.MBMax },
                { "@IdUsers", IxviRio.UpdateBIM.Core.Model.Repositories.cManageUsers.GetIdUserByEmail(email) },
            };
            // The catch rethrows unchanged, so database errors reach EditCantidadMB's caller.
            try
            {
                using (var dr = Core.AppCore.BdMelvilia.EjecutarConsulta(Query, dicQuery, false))
                {
                    if(dr != null && dr.RecordsAffected > 0)
                    {
                        resul = true;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return resul;
        }

        /// <summary>
        /// Hacer visibles o no los botones de Gestión con Administradores
        /// </summary>
        private void BotonesAdmin(bool IsAdmin)
        {
            // Each of the eight management buttons is visible only when the window is in manager
            // mode and the user is an admin. Otherwise it is Hidden, which keeps its layout space.
            btnClase.Visibility = gestor && IsAdmin ? Visibility.Visible : Visibility.Hidden;
            btnItem.Visibility = gestor && IsAdmin ? Visibility.Visible : Visibility.Hidden;
            btnGroup.Visibility = gestor && IsAdmin ? Visibility.Visible : Visibility.Hidden;
            btnBorrarClase.Visibility = gestor && IsAdmin ? Visibility.Visible : Visibility.Hidden;
            btnBorrarItem.Visibility = gestor && IsAdmin ? Visibility.Visible : Visibility.Hidden;
            btnClasePrincipal.Visibility = gestor && IsAdmin ? Visibility.Visible : Visibility.Hidden;
            btnEditarClase.Visibility = gestor && IsAdmin ? Visibility.Visible : Visibility.Hidden;
            btnEditarItem.Visibility = gestor && IsAdmin ? Visibility.Visible : Visibility.Hidden;

            // The download button is shown only when this user check passes and the selected
            // manufacturer's Id equals the constant idManufacturer. The comparison uses string
            // forms of the Guids.
            if (IxviRio.UpdateBIM.Core.Model.Repositories.cManageUsers.isUserAdminOfQuarovia())
            {
                if (cmbFabricante.SelectedItem != null
                    &&
                    ((cmbFabricante.SelectedItem as IxviRio.UpdateBIM.Manage.Model.ManageManufacturer).Id.ToString() ?? "") == Quarovia.Constantes.idManufacturer.ToString())
                {
                    btnDescarga.Visibility = Visibility.Visible;
                    // The early return skips the hiding step below.
                    return;
                }
            }
            btnDescarga.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// MÉTODO QUE LIMPIA LOS CONTROLES TANTO EN EL CUADRO IZQUIERDO 
        /// COMO EN EL CENTRAL
        /// </summary>
        public void limpiarControles()
        {
            // Detaches the item grid, the tree, the types grid and the texts so that no data from
            // the previous manufacturer remains.
            grdArchivos.DataSource = null; // Se limpia la cuadrícula donde están los elementos (No tiene estructura arbórea)
            txtFiltro.IsEnabled = false; // Se deshabilita el filtro

            treeNiveles.ItemsSource = null; // Se limpia el arbol
            txtFiltro.Text = string.Empty; // Se limpia la barra de filtro
            txtCantidad.Text = string.Empty; // Se limpia el texto de cantidad
            treeNiveles.Visibility = Visibility.Visible; // Se vuelve a mostrar el arbol
            // Removes summary customizations from the item grid so they do not carry over to the
            // new data.
            grdArchivos.ClearCustomizations(CustomizationType.Summaries);
            grdTipos.DataSource = null;
            lblNombre.Text = string.Empty;
            lblNombre.ToolTip = string.Empty;
            // manageFamilyItems is cleared in place, which also empties any grid still bound to
            // the same list.
            this.manageFamilyItems.Clear();
            // All item and class management buttons are disabled here.
            btnItem.IsEnabled = false;
            btnGroup.IsEnabled = false;
            btnBorrarItem.IsEnabled = false;
            btnEditarItem.IsEnabled = false;
            btnClase.IsEnabled = false;
            btnEditarClase.IsEnabled = false;
            btnBorrarClase.IsEnabled = false;
            // The auxiliary column collapses to 0 pixels, hiding any panel that another element
            // had opened.
            columnAux.Width = new GridLength(0, GridUnitType.Pixel); // Se vuelve a ocultar si se habia mostrado por otro elemento
            lblTextoGrupos.Text = string.Empty;
        }

        /// <summary>
        /// MÉTODO QUE CARGA TODOS LOS ELEMENTOS DEL CONTENIDO
        /// EN FUNCIÓN DEL FABRICANTE SELECIONADO
        /// </summary>
        public void cargarItems(Manage.Model.ManageManufacturer fabricante, Guid idItem, Guid idClase)
        {
            // Selected tags are passed to the item query below, so the combo's tag selection
            // filters the grid.
            List<Core.Model.ManageTag> tagsSelected  = getTagsSelected();
            // Favourites are loaded for this manufacturer and the current user, and passed to both
            // queries.
            favouriteFamilies = IxviRio.UpdateBIM.Manage.Model.Repositories.cManageFamilyItem.GetFavouriteItemId(fabricante.Id, Auth.Wordpress.User.id);
            this.manageFamilyItems.Clear();
            // The pseudo-manufacturer with an empty Id and the "Favoritos" key lists favourites,
            // so the query is scoped to the user's id.
            if (fabricante.Id == Guid.Empty && Core.Conversion.GetIdiomaKey(fabricante.Name) == "Favoritos")
            {
                IxviRio.UpdateBIM.Manage.Model.Repositories.cManageFamilyItem.Select(out this.manageFamilyItems, Guid.Empty, fabricante.Id, gestor, false, favouriteFamilies, Auth.Wordpress.User.id, tagsSelected);
                List <Manage.Model.ManageFamilyItem> manageFamilyItemsAux = new List<Manage.Model.ManageFamilyItem>();
                foreach (Manage.Model.ManageFamilyItem item in manageFamilyItems)
                {
                    // Keeps only the first row for each IdItem. An item returned twice by the
                    // query appears once in the grid.
                    if(manageFamilyItemsAux.Find(x => x.IdItem == item.IdItem) == null)
                    {
                        manageFamilyItemsAux.Add(item);
                    }
                }
                manageFamilyItems = manageFamilyItemsAux;
            }
            else
            {
                // A real manufacturer is queried with Guid.Empty in place of the user id.
                IxviRio.UpdateBIM.Manage.Model.Repositories.cManageFamilyItem.Select(out this.manageFamilyItems, Guid.Empty, fabricante.Id, gestor, false, favouriteFamilies, Guid.Empty, tagsSelected);
            }
            
            
            // An empty result unbinds the grid instead of binding an empty list.
            if (manageFamilyItems.Count > 0)
            {
                this.grdArchivos.DataSource = manageFamilyItems; // Conectamos el origen de datos
                // Reselects the previously selected item by scanning the grid records and stops at
                // the first match. Guid.Empty skips the scan.
                if (idItem != Guid.Empty)
                {
                    foreach (DataRecord registro in grdArchivos.Records)
                    {
                        if ((registro.DataItem as Manage.Model.ManageFamilyItem).IdItem == idItem)
                        {
                            grdArchivos.SelectedDataItem = (registro.DataItem as Manage.Model.ManageFamilyItem);
                            break;
                        }
                    }
                }
            }
            else
            {
                this.grdArchivos.DataSource = null;
            }

            // Outside manager mode, the class filter is cleared and filtrar runs with no terms.
            // The tree is then rebound and walked to reactivate idClase, with nothing expanded.
            if (!gestor)
            {
                idClases.Clear();
                filtrar(new List<string>());
                if(treeNiveles.ItemsSource != null && idClase != Guid.Empty)
                {
                    cv = new System.Windows.Data.CollectionView(treeNiveles.ItemsSource);
                    treeNiveles.ItemsSource = cv;

                    foreach (var item in treeNiveles.Nodes)
                    {
                        IsNodeToActivateOrExpand(item, idClase, new List<Guid>());
                    }
                }
            }

            this.txtFiltro.IsEnabled = true;
            // For example, 25 records for a manufacturer named X read "Se muestran 25 archivos de
            // X". The count comes from the grid's records after filtering.
            txtCantidad.Text = Core.Conversion.Idioma("Se muestran {0} archivos de {1}").Replace("{0}", grdArchivos.Records.Count.ToString()).Replace("{1}", fabricante.Name);

            // When a class is active, its tree path is appended to the count text. idClase here is
            // the parameter, so the field is not changed.
            if (treeNiveles.ActiveDataItem != null && treeNiveles.ActiveDataItem.GetType() == typeof(Nivel))
            {
                Nivel nivelSeleccionado = treeNiveles.ActiveDataItem as Nivel;
                idClase = nivelSeleccionado.Id;
                string rutaArbol = obtenerRutaDelArbol(idClase.ToString(), treeNiveles.Nodes, false);
                if (!string.IsNullOrEmpty(rutaArbol))
                {
                    // Drops the first character of the path and splits on backslashes. For
                    // example, "\Puertas\Interiores" gives [Puertas, Interiores].
                    string[] tokens = rutaArbol.Remove(0,1).Split('\\');
                    string textoTituloSecundario = string.Empty;
                    foreach (string token in tokens)
                    {
                        textoTituloSecundario += token + " > ";
                    }

                    // The loop builds "Puertas > Interiores > ". Removing 3 characters starting
                    // one before the last '>' strips the trailing " > ", leaving "Puertas >
                    // Interiores".
                    txtCantidad.Text += Core.Conversion.Idioma(" en la ruta: ") + textoTituloSecundario.Remove(textoTituloSecundario.LastIndexOf('>') - 1, 3).Replace('\\', '>');
                }
            }
        }

        /// <summary>
        /// Se obtienen los tags seleccionados de la lista desplegable
        /// </summary>
        /// <returns></returns>
        private List<IxviRio.UpdateBIM.Core.Model.ManageTag> getTagsSelected()
        {
            // Each selected item is cast to ManageTag, so an item of another type throws
            // InvalidCastException.
            List<IxviRio.UpdateBIM.Core.Model.ManageTag> tagsSelected = new List<IxviRio.UpdateBIM.Core.Model.ManageTag>();
            foreach (object tag in comboTags.SelectedItems)
            {
                tagsSelected.Add((IxviRio.UpdateBIM.Core.Model.ManageTag)tag);
            }
            return tagsSelected;
        }

        #region Familias
        /// <summary>
        /// MÉTODO QUE CARGA EL ARBOL
        /// </summary>
        private void CargarArbolNiveles(string idManufacturer, Guid clase, List<Guid> expandidos)
        {
            // Holds only the depth-1 classes. Deeper classes hang off them through SubNivel.
            List<Nivel> listaNiveles = new List<Nivel>();

            #region Estructura arbol nuevo

            //Conocer la profundidad máxima que contiene el árbol de familias asociadas a un fabricante concreto
            System.Data.DataTable dtMaxNivel = Core.Conexiones.ConsultaSql("SELECT MAX(IdNivel) FROM FamilyClass INNER JOIN Manufacturer_FamilyClass ON FamilyClass.Id = Manufacturer_FamilyClass.idFamilyClass WHERE Manufacturer_FamilyClass.idManufacturer = '" + idManufacturer + "'");



            // The first query gets the deepest IdNivel among this manufacturer's classes. With no
            // classes, the value is null, TryParse fails and the tree stays empty.
            if (dtMaxNivel != null && dtMaxNivel.Rows.Count > 0)
            {
                if (int.TryParse(dtMaxNivel.Rows[0][0]?.ToString() ?? "", out int cantidadMaxNiveles))
                {
                    // Keyed by the class Guid as a string and kept across all depths. When depth n
                    // is processed, every possible parent from depth n-1 is already present.
                    Dictionary<string, Nivel> dictRadical = new Dictionary<string, Nivel>();

                    //Iterar por cada nivel de profundidad en el arbol
                    for (int nivelProfundidad = 1; nivelProfundidad <= (int)dtMaxNivel.Rows[0][0]; nivelProfundidad++)
                    {
                        //Obtenemos las familias cuyo IdNivel sea nivelProfundidad y las guardamos en un diccionario => dictRadical
                        foreach (DataRow row in Core.Conexiones.ConsultaSql("SELECT FamilyClass.Id, ISNULL(Translations_Content.Value, FamilyClass.Name) AS Name, IdSubNivel, IdNivel FROM FamilyClass INNER JOIN Manufacturer_FamilyClass ON FamilyClass.Id = Manufacturer_FamilyClass.idFamilyClass LEFT JOIN Translations_Content ON Translations_Content.Origin_Table = 'FamilyClass' AND Translations_Content.Origin_Field = 'Name' AND Translations_Content.Origin_Id = FamilyClass.Id AND Translations_Content.Id_Language = '" + Core.Model.Repositories.cLanguage.getIdioma(Guid.Parse(idManufacturer)).ToString() + "' " + //Si no existe la traducción que se queda por defecto
                                                                                                  " WHERE Manufacturer_FamilyClass.idManufacturer = '" + idManufacturer + "' AND IdNivel = " + nivelProfundidad.ToString() + " ORDER BY IdSubNivel, Name").Rows)
                        {
                            // Each row becomes a Nivel with empty child lists. Its name is the
                            // translation in the manufacturer's language, or FamilyClass.Name when
                            // no translation exists.
                            var pruebaNivel = new Nivel
                            {
                                Id = (Guid)row.ItemArray[0],
                                Name = row.ItemArray[1]?.ToString() ?? "",
                                SubNivel = new List<Nivel>(),
                                IdSubNiveles = new List<Guid>(),
                                Visibilidad = Visibility.Visible
                            };

                            // Add throws ArgumentException if the same class Id is returned twice.
                            dictRadical.Add(row.ItemArray[0]?.ToString() ?? "", pruebaNivel);

                            // Depth-1 classes are roots. Deeper ones attach to the parent named by
                            // IdSubNivel, and a row whose parent is not in the dictionary is not
                            // placed in the tree.
                            if (nivelProfundidad == 1)
                            {
                                listaNiveles.Add(pruebaNivel);
                            }
                            else if (dictRadical.ContainsKey(row.ItemArray[2]?.ToString() ?? ""))
                            {
                                Nivel file = dictRadical[row.ItemArray[2]?.ToString() ?? ""];

                                if (file != null)
                                {
                                    // A new list holding the old children plus this one is
                                    // assigned, rather than appending in place, so the SubNivel
                                    // setter runs. Rows are ordered by IdSubNivel and Name, so
                                    // siblings end up in name order.
                                    List<Nivel> temp = file.SubNivel.ToList();

                                    temp.Add(pruebaNivel);
                                    file.SubNivel = temp;
                                    file.IdSubNiveles.Add(pruebaNivel.Id);
                                }
                            }
                        }
                    }
                }
            }

            // dtNiveles is replaced by a flat table of all the manufacturer's classes, from the
            // same query without the depth filter.
            dtNiveles.Clear();

            string query = "SELECT FamilyClass.Id, ISNULL(Translations_Content.Value, FamilyClass.Name) AS Name, IdSubNivel, IdNivel FROM FamilyClass INNER JOIN Manufacturer_FamilyClass ON FamilyClass.Id = Manufacturer_FamilyClass.idFamilyClass LEFT JOIN Translations_Content ON Translations_Content.Origin_Table = 'FamilyClass' AND Translations_Content.Origin_Field = 'Name' AND Translations_Content.Origin_Id = FamilyClass.Id AND Translations_Content.Id_Language = '" + Core.Model.Repositories.cLanguage.getIdioma(Guid.Parse(idManufacturer)).ToString() + "'  WHERE Manufacturer_FamilyClass.idManufacturer = '" + idManufacturer + "'";

            string OrderBy = " ORDER BY IdSubNivel, Name";
            System.Data.DataTable ex = Core.Conexiones.ConsultaSql(query + OrderBy);
            #endregion

            dtNiveles = ex;
            
            // With at least one root, the tree is bound through a CollectionView and every node is
            // walked to activate clase and expand the ids in expandidos.
            if (listaNiveles != null && listaNiveles.Count > 0)
            {
                cv = new System.Windows.Data.CollectionView(listaNiveles);
                treeNiveles.ItemsSource = cv;

                foreach (var item in treeNiveles.Nodes)
                {
                    IsNodeToActivateOrExpand(item, clase, expandidos);
                }
            }
            else if (treeNiveles.ItemsSource == null) // Es null si no esta definido el itemsource
            {
                // With no roots and no earlier tree source, the item and class management buttons
                // are disabled. An existing source is left untouched.
                treeNiveles.ItemsSource = null;
                btnItem.IsEnabled = false;
                btnGroup.IsEnabled = false; 

                btnClase.IsEnabled = false;
                btnEditarClase.IsEnabled = false;
                btnBorrarClase.IsEnabled = false;
            }
        }

        /// <summary>
        /// Walks the tree depth-first. It activates and selects the node whose Nivel Id equals
        /// clase and expands each node listed in expandidos. Guid.Empty activates nothing. A node
        /// whose data is not a Nivel is skipped together with its whole subtree.
        /// </summary>
        private void IsNodeToActivateOrExpand(Infragistics.Controls.Menus.XamDataTreeNode  node, Guid clase, List<Guid> expandidos)
        {
            if (node.Data.GetType() == typeof(Nivel))
            {
                Nivel n = node.Data as Nivel;
                if (clase != Guid.Empty && n.Id == clase)
                {
                    this.treeNiveles.ActiveDataItem = n;
                    treeNiveles.ActiveNode = node;
                    treeNiveles.SelectedDataItems = new Nivel[] { n };
                }

                if (expandidos.Contains(n.Id))
                {
                    node.IsExpanded = true;
                }
                if (node.HasChildren)
                {
                    foreach (var item in node.Nodes)
                    {
                        IsNodeToActivateOrExpand(item, clase, expandidos);
                    }
                }
            }
        }
        #endregion
    }
}
