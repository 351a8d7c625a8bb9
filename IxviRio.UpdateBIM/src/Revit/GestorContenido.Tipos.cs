/*
 * Holds the window's handlers for the family-types grid, the card-layout sizing of the files grid,
 * catalog download to disk and editing of the class tree. A click on a type row copies the
 * selected file row and the clicked type into the shared manageFamilyItemComunicacion and
 * manageFamilyTypesComunicacion fields and fills static Variables collections. It then raises a
 * LoadFamilia request through MakeRequest, so those fields must be complete before that call.
 * Clearing with Escape and clicking a type both end by resizing the window or grid, and
 * SetGridWidth recomputes card widths from the current column definitions of grdPrincipal.
 */
using IxviRio.UpdateBIM.Core;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using IxviRio.UpdateBIM.Manage.Model;
using System.Windows.Forms;
using Infragistics.Controls.Menus;
using System.Runtime.InteropServices;
using IxviRio.UpdateBIM.Core.RevitUtils;
using IxviRio.UpdateBIM.Revit.ContentManager;
using IxviRio.UpdateBIM.Core.Model.Repositories;

namespace IxviRio.UpdateBIM.Revit
{
    public partial class GestorContenido : Window
    {
        #region Eventos
        private void grdPrincipal_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape resets the search and selection state through limpiar.
            if (e.Key == Key.Escape)
            {
                limpiar();
            }
        }
        /// <summary>
        /// For each record now in view, sets the tooltip of cell 1 to that cell's value as text, so
        /// hovering shows the full value.
        /// </summary>
        private void grdTipos_CellsInViewChanged(object sender, CellsInViewChangedEventArgs e)
        {
            App app = new App();

            if (e.CurrentCellsInView.Count > 0)
            {
                for (int i = 0; i < e.CurrentCellsInView.Count; i++)
                {
                    if (e.CurrentCellsInView[i].Records.Count > 0)
                    {
                        for (int j = 0; j < e.CurrentCellsInView[i].Records.Count; j++)
                        {
                            DataRecord record = e.CurrentCellsInView[i].Records[j];
                            if (record != null)
                            {
                                if (record.Cells.Count > 0)
                                {
                                    // FromCell gives null when the cell has no presenter yet, for
                                    // example while it is still virtualized, so the tooltip is set
                                    // only on presenters that exist.
                                    CellValuePresenter presenter1 = CellValuePresenter.FromCell(record.Cells[1]);
                                    if (presenter1 != null)
                                    {
                                        presenter1.ToolTip = record.Cells[1].Value.ToString();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Loads the clicked family type into the project. It acts only when exactly one file is
        /// selected in grdArchivos and the sender is a record presenter.
        /// </summary>
        private void DataRecordPresenter_MouseDown_Tipos(object sender, MouseButtonEventArgs e)
        {
            // The shared collections are emptied first so nothing from an earlier load carries
            // over into this request.
            Variables.texturesNamebyObject.Clear();
            Variables.versionFileInProcess.Clear();
            Variables.listTypesInProject.Clear();
            insertarMultiplesTipos = false;

            if (sender.GetType() == typeof(DataRecordPresenter))
            {
                DataRecordPresenter elem = sender as DataRecordPresenter;

                if (grdArchivos.SelectedItems.Count() == 1 && elem.DataRecord != null)
                {
                    DataRecord itemSelected;
                    itemSelected = grdArchivos.SelectedItems.Records[0] as DataRecord;

                    // A file saved with a newer Revit version stops the load. A missing or
                    // non-numeric VersionRevit fails the parse and lets the load go on.
                    if (int.TryParse(itemSelected.Cells["VersionRevit"].Value?.ToString() ?? "", out int archiveVersion) && archiveVersion > versionNumber )
                    {
                        Mensajes.MostrarInfo(Conversion.Idioma("El documento seleccionado se ha guardado con una versión posterior de Revit"));
                        return;
                    }

                    // The file row's cells are read by index: 7 name, 2 class id (turned into a
                    // folder path through the tree), 15 manufacturer, 1 item, 8 MD5, 4 data id, 10
                    // insertable, 11 material. Changing the column order of grdArchivos changes
                    // what is read here.
                    manageFamilyItemComunicacion = new ManageFamilyItem
                    {
                        DocumentName = itemSelected.Cells[7].Value.ToString()
                    };
                    manageFamilyItemComunicacion.DocumentRuta = obtenerRutaDelArbol(itemSelected.Cells[2].Value.ToString(), treeNiveles.Nodes, true) + "\\" + manageFamilyItemComunicacion.DocumentName;
                    manageFamilyItemComunicacion.IdManufacturer = (Guid)itemSelected.Cells[15].Value;
                    manageFamilyItemComunicacion.IdItem = (Guid)itemSelected.Cells[1].Value;
                    manageFamilyItemComunicacion.MD5 = itemSelected.Cells[8].Value.ToString();
                    manageFamilyItemComunicacion.IdData = (Guid)itemSelected.Cells[4].Value;
                    manageFamilyItemComunicacion.IsInsertable = Convert.ToBoolean(itemSelected.Cells[10].Value.ToString());
                    manageFamilyItemComunicacion.IsMaterial = Convert.ToBoolean(itemSelected.Cells[11].Value.ToString());
                    manageFamilyItemComunicacion.IsRVT = false;
                    // The extension test ignores case, so both "x.rvt" and "x.RVT" mark the item
                    // as a project file.
                    if (Path.GetExtension(manageFamilyItemComunicacion.DocumentRuta).ToUpper() == ".RVT")
                    {
                        manageFamilyItemComunicacion.IsRVT = true;
                    }
                    // IsGroup is copied from the first loaded item with the same DocumentName. If
                    // no item matches, IsGroup keeps its default.
                    foreach (ManageFamilyItem item in manageFamilyItems)
                    {
                        if (item.DocumentName == manageFamilyItemComunicacion.DocumentName)
                        {
                            manageFamilyItemComunicacion.IsGroup = item.IsGroup;
                            break;
                        }
                    }

                    DataRecord itemDataSource = elem.DataRecord;
                    if (itemDataSource.Cells.Count > 0)
                    {
                        // On the clicked type row, cell 2 holds the unique id and cell 3 the name.
                        manageFamilyTypesComunicacion = new ManageFamilyTypes
                        {
                            TiposUniqueId = itemDataSource.Cells[2].Value.ToString(),
                            TiposName = itemDataSource.Cells[3].Value.ToString()
                        };
                        // IdTipos is set only when cell 4 parses as a Guid. An empty or malformed
                        // value leaves the property at whatever default ManageFamilyTypes gives
                        // it.
                        Guid idTypes = Guid.Empty;
                        if (itemDataSource.Cells[4].Value != null && !string.IsNullOrEmpty(itemDataSource.Cells[4].Value.ToString()))
                        {
                            if (Guid.TryParse(itemDataSource.Cells[4].Value.ToString(), out idTypes))
                            {
                                manageFamilyTypesComunicacion.IdTipos = idTypes;
                            }
                        }

                        // When the setting is "0", every additional type of the item is queued as
                        // well. A type is skipped if it already exists in the active document or
                        // is already a key in listTypesInProject, which prevents a duplicate-key
                        // exception from Add.
                        if (AppCore.insertOnlySelectedType == "0")
                        {
                            foreach (var iTipo in QueryDB.ObtenerNombreTiposAdicionales(manageFamilyItemComunicacion.IdItem))
                            {
                                if (!QueryDB.TypeExist(App.Document, iTipo.Key) && !Variables.listTypesInProject.ContainsKey(iTipo.Key))
                                {
                                    Variables.listTypesInProject.Add(iTipo.Key, iTipo.Value);
                                }
                            }
                        }
                    }
                    // The dictionary was cleared at the start of this method, so this entry
                    // becomes its only one. Its key is manufacturer id, item id and MD5 joined by
                    // underscores, for example "m_i_abc", and its value is the type name.
                    if (Variables.versionFileInProcess.Count == 0)
                    {
                        Variables.versionFileInProcess.Add(manageFamilyItemComunicacion.IdManufacturer.ToString() + "_" + manageFamilyItemComunicacion.IdItem.ToString() + "_" + manageFamilyItemComunicacion.MD5, manageFamilyTypesComunicacion.TiposName);

                    }

                    // The request is raised only after both shared fields and the Variables
                    // collections are filled. Focus then returns to Revit and the types panel is
                    // collapsed.
                    MakeRequest(RequestId.LoadFamilia);
                    RevitViews.SetRevitFocus(uiapp);
                    tiposExpandido = false;
                    cambiarTamanoVentanaTipos(false);
                }
            }
        }
        /// <summary>
        /// Loads a given type of the currently selected file, building the same item data as the
        /// click handler. It skips the version check, the IsGroup lookup, the additional-type queue
        /// and the clearing of Variables. It reads SelectedItems.Records[0], so a file must be
        /// selected before it is called.
        /// </summary>
        internal void insertarTipoDesdeVentanaAux(ManageFamilyTypes tipo)
        {
            DataRecord itemSelected;
            itemSelected = grdArchivos.SelectedItems.Records[0] as DataRecord;
            manageFamilyItemComunicacion = new ManageFamilyItem
            {
                DocumentName = itemSelected.Cells[7].Value.ToString()
            };
            manageFamilyItemComunicacion.DocumentRuta = obtenerRutaDelArbol(itemSelected.Cells[2].Value.ToString(), treeNiveles.Nodes, true) + "\\" + manageFamilyItemComunicacion.DocumentName;
            manageFamilyItemComunicacion.IdManufacturer = (Guid)itemSelected.Cells[15].Value;
            manageFamilyItemComunicacion.IdItem = (Guid)itemSelected.Cells[1].Value;
            manageFamilyItemComunicacion.MD5 = itemSelected.Cells[8].Value.ToString();
            manageFamilyItemComunicacion.IdData = (Guid)itemSelected.Cells[4].Value;
            manageFamilyItemComunicacion.IsInsertable = Convert.ToBoolean(itemSelected.Cells[10].Value.ToString());
            manageFamilyItemComunicacion.IsMaterial = Convert.ToBoolean(itemSelected.Cells[11].Value.ToString());
            manageFamilyItemComunicacion.IsRVT = false;
            if (Path.GetExtension(manageFamilyItemComunicacion.DocumentRuta).ToUpper() == ".RVT")
            {
                manageFamilyItemComunicacion.IsRVT = true;
            }

            manageFamilyTypesComunicacion = new ManageFamilyTypes
            {
                TiposUniqueId = tipo.TiposUniqueId,
                TiposName = tipo.TiposName
            };

            // The type's IdTipos is copied as given, empty Guid included.
            manageFamilyTypesComunicacion.IdTipos = tipo.IdTipos;
            MakeRequest(RequestId.LoadFamilia);
            RevitViews.SetRevitFocus(uiapp);
            tiposExpandido = false;
            cambiarTamanoVentanaTipos(false);
        }
        #endregion
        #region Métodos
        /// <summary>
        /// Sizes grdArchivos and its card view to fit the window. It does nothing when the grid has
        /// no data source, or when column 1 of grdPrincipal has no width.
        /// </summary>
        public void SetGridWidth(XamDataPresenter grd)
        {
            if (grd.DataSource != null)
            {
                // The value is the truncated width of column 1 plus 15, so the test below passes
                // only if column 1 has some actual width.
                double gridWidth = Convert.ToInt32(Math.Truncate(Convert.ToDouble(grdPrincipal.ColumnDefinitions[1].ActualWidth.ToString())) + 15);
                if (gridWidth > 15)
                {
                    // Each layout of columns 0 and 2 gets its own proportion. At their reference
                    // widths each gives 750: with ActualWidth 1060 this line gives
                    // (1060-60)*750/1000 = 750, at 1300 the next case gives 1300*750/1300 = 750,
                    // and at 1050 the case below gives 1050*750/1050 = 750. Any other combination
                    // keeps column 1's width plus 15.
                    if (grdPrincipal.ColumnDefinitions[2].Width == new GridLength(250, GridUnitType.Star) && grdPrincipal.ColumnDefinitions[0].Width == new GridLength(60, GridUnitType.Pixel))
                        gridWidth = (grdPrincipal.ActualWidth - 60) * (600 + 150) / (800 + 200);
                    else if (grdPrincipal.ColumnDefinitions[2].Width == new GridLength(250, GridUnitType.Star) && grdPrincipal.ColumnDefinitions[0].Width == new GridLength(300, GridUnitType.Star))
                        gridWidth = (grdPrincipal.ActualWidth) * (600 + 150) / (1000 + 300);
                    else
                    {
                        if (grdPrincipal.ColumnDefinitions[0].Width == new GridLength(60, GridUnitType.Pixel))
                            if (grdPrincipal.ColumnDefinitions[2].Width == new GridLength(0, GridUnitType.Star) || grdPrincipal.ColumnDefinitions[2].Width == new GridLength(0, GridUnitType.Pixel))
                                gridWidth = (grdPrincipal.ActualWidth - 60);
                        if (grdPrincipal.ColumnDefinitions[0].Width == new GridLength(300, GridUnitType.Star))
                            if (grdPrincipal.ColumnDefinitions[2].Width == new GridLength(0, GridUnitType.Star) || grdPrincipal.ColumnDefinitions[2].Width == new GridLength(0, GridUnitType.Pixel))
                                gridWidth = (grdPrincipal.ActualWidth) * (600 + 150) / (900 + 150);
                    }

                    // The horizontal margins of grdArchivos are subtracted because Width excludes
                    // them.
                    gridWidth -= grdArchivos.Margin.Right + grdArchivos.Margin.Left;

                    Infragistics.Windows.DataPresenter.CardView xamCardView = grd.View as Infragistics.Windows.DataPresenter.CardView;
                    if (xamCardView != null)
                    {
                        double interCardSpaceX = xamCardView.ViewSettings.InterCardSpacingX;
                        // Field 0 sets the starting card width, and field 6 sets the bounds a card
                        // width must stay within.
                        double? cellWidthCard = grd.FieldLayouts[0].Fields[0].CellWidthResolved;
                        if (cellWidthCard != 0)
                        {
                            // Worked example: gridWidth 750, cell width 180 and spacing 5 give
                            // NumCol = 4 and newWidth = (750 - 5*8)/4 = 177.5. If that is above
                            // field 6's max, NumCol becomes 5 and newWidth = (750 - 10*9)/5 = 132.
                            // The adjusted cases subtract twice the spacing.
                            int NumCol = Convert.ToInt32(Math.Truncate((double)gridWidth / cellWidthCard.Value));
                            double newWidth = (gridWidth - (interCardSpaceX * (NumCol + 4))) / NumCol;
                            if (newWidth > grd.FieldLayouts[0].Fields[6].CellMaxWidthResolved)
                            {

                                NumCol += 1;
                                newWidth = (gridWidth - (interCardSpaceX * 2 * (NumCol + 4))) / NumCol;
                            }
                            else if (NumCol > 1 && newWidth < grd.FieldLayouts[0].Fields[6].CellMinWidthResolved)
                            {
                                // A single column is kept as it is, so NumCol never reaches zero.
                                NumCol -= 1;
                                newWidth = (gridWidth - (interCardSpaceX * 2 * (NumCol + 4))) / NumCol;
                            }
                            // Field 0's width and the card width are kept equal, so each card
                            // holds exactly its field. The card height is field 6's height plus
                            // field 0's height plus 4.
                            grd.FieldLayouts[0].Fields[0].ParentFieldLayout.Fields[0].Width = new FieldLength(newWidth, FieldLengthUnitType.Pixel);

                            xamCardView.ViewSettings.CardHeight = Convert.ToDouble(grd.FieldLayouts[0].Fields[6].CellHeightResolved.ToString()) + Convert.ToDouble(grd.FieldLayouts[0].Fields[0].CellHeightResolved.ToString()) + 4;
                            xamCardView.ViewSettings.CardWidth = newWidth;
                            // With no scroll info, or nothing to scroll vertically, the grid is
                            // narrowed by 3. When a vertical scroll is possible, card and field
                            // widths grow by 0.5 and the grid by 1 instead.
                            if (grd.ScrollInfo == null || (grd.ScrollInfo != null && grd.ScrollInfo.ScrollOwner.ScrollableHeight == 0))
                            {
                                gridWidth -= 3;
                            }
                            else
                            {
                                grd.FieldLayouts[0].Fields[0].ParentFieldLayout.Fields[0].Width = new FieldLength(newWidth + 0.5, FieldLengthUnitType.Pixel);
                                xamCardView.ViewSettings.CardHeight = Convert.ToDouble(grd.FieldLayouts[0].Fields[6].CellHeightResolved.ToString()) + Convert.ToDouble(grd.FieldLayouts[0].Fields[0].CellHeightResolved.ToString()) + 4;
                                xamCardView.ViewSettings.CardWidth = newWidth + 0.5;
                                gridWidth += 1;
                            }
                            grdArchivos.Width = gridWidth;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Opens the catalog address with shell execution, so the system's default handler opens
        /// it. Any failure is reported to the user together with the address.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = "https://catalog.example",
                    UseShellExecute = true,
                });
            }
            catch (Exception)
            {
                Mensajes.MostrarError(Conversion.Idioma("Could not open the link: ") + "https://catalog.example");
            }
        }
        /// <summary>
        /// Resets the search state: filter texts, selected and active file record, active tree
        /// node, the types grid and the name label. It then collapses columnAux to zero width and
        /// recalculates the card layout for the new space.
        /// </summary>
        private void limpiar()
        {
            texts.Clear();
            grdArchivos.SelectedItems.Records.Clear();
            grdArchivos.ActiveRecord = null;
            treeNiveles.ActiveNode = null;

            // Called after texts has been emptied, so the filter is reapplied with no criteria.
            limpiarFiltro(texts, true);
            grdTipos.DataSource = null;
            lblNombre.Text = string.Empty;
            lblNombre.ToolTip = string.Empty;
            columnAux.Width = new GridLength(0, GridUnitType.Pixel);
            SetGridWidth(grdArchivos);
        }

        /// <summary>
        /// Reads a window's title through the Win32 GetWindowTextLength and GetWindowText calls.
        /// </summary>
        public static string GetWindowTitle(IntPtr hWnd)
        {
            // One extra character leaves room for the terminating null that GetWindowText writes.
            // A window with no text gets a one-character buffer and returns an empty string.
            int size = GetWindowTextLength(hWnd) + 1;
            StringBuilder sb = new StringBuilder(size);

            GetWindowText(hWnd, sb, size);
            return sb.ToString();
        }
        #endregion
        /// <summary>
        /// Changes the catalog language of the selected manufacturer, but only when gestor is
        /// false. A combo selection that is not a ManageManufacturer leaves a new, empty
        /// ManageManufacturer in use.
        /// </summary>
        private void btnNuevo_Click(object sender, RoutedEventArgs e)
        {
            if (!gestor)
            {
                ManageManufacturer fabricante = new ManageManufacturer();
                var element = cmbFabricante.SelectedItem;
                if (element != null && element.GetType() == typeof(ManageManufacturer))
                {
                    fabricante = element as ManageManufacturer;
                }
                using (FrmCambioIdioma select = new FrmCambioIdioma(fabricante.Id, uiapp))
                {
                    // The manufacturer's current language is read before the dialog opens.
                    // Translation is requested only when the chosen language differs from it, so
                    // picking the same language does nothing.
                    Guid idiomaFabricante = cLanguage.getIdioma(fabricante.Id);
                    if (select.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        IxviRio.UpdateBIM.Core.Model.Language idiomaSeleccionado = select.languageSelected;
                        if (idiomaFabricante != idiomaSeleccionado.Id)
                        {
                            // The chosen language and manufacturer are stored as strings in
                            // Variables before TraducirContenido is raised.
                            recargarDatos();
                            Variables.IdiomaSeleccionadoCatalogo = idiomaSeleccionado.Id.ToString();
                            Variables.FabricanteSeleccionadoCatalogo = fabricante.Id.ToString();
                            MakeRequest(RequestId.TraducirContenido);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Downloads every loaded family of the selected manufacturer into a folder tree that
        /// mirrors its classes. The tree sits under a subfolder named after the manufacturer inside
        /// the folder the user picks.
        /// </summary>
        private void btnDescarga_Click(object sender, RoutedEventArgs e)
        {
            ManageManufacturer fabricante = new ManageManufacturer();
            var element = cmbFabricante.SelectedItem;
            if (element != null && element.GetType() == typeof(ManageManufacturer))
            {
                fabricante = element as ManageManufacturer;
                System.Windows.Forms.FolderBrowserDialog queryDialog = new System.Windows.Forms.FolderBrowserDialog();

                if (queryDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string path = queryDialog.SelectedPath + "\\" + fabricante.Name;
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    // The query returns the manufacturer's family classes sorted by sub-level and
                    // name, and the top-level classes are those with IdNivel 1.
                    String query = "SELECT Id, Name, IdSubNivel, IdNivel FROM FamilyClass INNER JOIN Manufacturer_FamilyClass ON FamilyClass.Id = Manufacturer_FamilyClass.idFamilyClass WHERE Manufacturer_FamilyClass.idManufacturer = '" + fabricante.Id.ToString() + "'";
                    String order = " ORDER BY IdSubNivel, Name";
                    dtNiveles = Conexiones.ConsultaSql(query + order);
                    if (dtNiveles != null && dtNiveles.Rows.Count > 0)
                    {
                        // Each top-level class carries its child levels and the ids of its
                        // sub-levels, built from the same table.
                        var resultProd = dtNiveles.AsEnumerable().Where(row => row.Field<int>("IdNivel") == 1).Select(row => new Nivel
                        {
                            Name = row.Field<string>("Name"),
                            Id = row.Field<Guid>("Id"),

                            SubNivel = GetNivelesHijos(dtNiveles, row.Field<Guid>("Id")),
                            IdSubNiveles = GetSubNiveles(dtNiveles, row.Field<Guid>("Id"), new List<Guid>()),
                            Visibilidad = Visibility.Visible
                        }).ToList();

                        // The folders are created before the confirmation prompt, so cancelling
                        // still leaves the empty class folders on disk.
                        crearCarpetasNiveles(path, resultProd);

                        if (Mensajes.PreguntarOKCancel("Se van a descargar " + manageFamilyItems.Count.ToString() + " familias. ¿Desea continuar?"))
                        {
                            foreach (ManageFamilyItem file in manageFamilyItems)
                            {
                                // Each file goes to its class folder under path, using the tree
                                // path built with the last argument false. A name ending in ".rfa"
                                // in any case is written as .rfa, and anything else as .rvt. The
                                // key passed to GetRfaFromBD is manufacturer_item_MD5.
                                String ruta = path + obtenerRutaDelArbol(file.IdClase.ToString() ?? "", treeNiveles.Nodes, false);
                                if (file.DocumentNameNormalized.ToLower().EndsWith(".rfa"))
                                {
                                    FamilyInteractions.GetRfaFromBD(Path.GetFileNameWithoutExtension(file.DocumentName), ruta, file.IdData, file.IdManufacturer.ToString() + "_" + file.IdItem.ToString() + "_" + file.MD5, ".rfa");
                                }
                                else
                                {
                                    FamilyInteractions.GetRfaFromBD(Path.GetFileNameWithoutExtension(file.DocumentName), ruta, file.IdData, file.IdManufacturer.ToString() + "_" + file.IdItem.ToString() + "_" + file.MD5, ".rvt");
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes an image from the database to pathFile as PNG. FileMode.Create replaces any file
        /// already at that path.
        /// </summary>
        private static void guardarImagen(Guid idImage, string pathFile, bool fromIdData)
        {
            BitmapImage logo = IxviRio.UpdateBIM.Core.Consultas.getMainImage(idImage, fromIdData);
            BitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(logo));

            using (var fileStream = new FileStream(pathFile, FileMode.Create))
            {
                encoder.Save(fileStream);
            }
        }

        /// <summary>
        /// Creates one folder per level under path, depth first, following SubNivel. Folders that
        /// already exist are kept, and a level with no sub-levels ends the recursion.
        /// </summary>
        private static void crearCarpetasNiveles(String path, List<Nivel> dataSource)
        {
            foreach (Nivel nivel in dataSource)
            {
                String newpath = path + "\\" + nivel.Name;
                if (!Directory.Exists(newpath))
                {
                    Directory.CreateDirectory(newpath);
                }
                if (nivel.SubNivel.Count() > 0)
                {
                    crearCarpetasNiveles(newpath, nivel.SubNivel.ToList());
                }
            }
        }
        /// <summary>
        /// Adds a child class named "Nuevo Nodo Default" under the active tree node and starts
        /// editing its name. It needs a manufacturer selected and an active node.
        /// </summary>
        private void btnClase_Click(object sender, RoutedEventArgs e)
        {
            var element = cmbFabricante.SelectedItem;
            if (element != null && element.GetType() == typeof(ManageManufacturer))
            {
                if (treeNiveles.ActiveNode != null)
                {
                    Nivel nivel = new Nivel()
                    {
                        Name = "Nuevo Nodo Default"
                    };
                    XamDataTreeNode parent = treeNiveles.ActiveNode;
                    // The index is the parent's current child count, so the new node becomes the
                    // last child.
                    var nodoNuevo = new XamDataTreeNode(parent.Nodes.Count, parent.Manager, nivel, false, parent.NodeLayout);
                    treeNiveles.ActiveNode.Nodes.Add(nodoNuevo);
                    treeNiveles.ActiveNode = nodoNuevo;
                    // Editing is enabled on both the tree and its first global node layout before
                    // entering edit mode on the new node.
                    treeNiveles.EditingSettings.AllowEditing = true;
                    treeNiveles.GlobalNodeLayouts[0].EditingSettings.AllowEditing = true;
                    treeNiveles.EnterEditMode(treeNiveles.ActiveNode);
                }
            }
        }

        /// <summary>
        /// Adds a top-level class named "Nuevo Nodo Default" and starts editing its name. An empty
        /// tree gets a new CollectionView holding only the new level.
        /// </summary>
        private void btnClasePrincipal_Click(object sender, RoutedEventArgs e)
        {
            var element = cmbFabricante.SelectedItem;
            XamDataTreeNode nuevoNodoPrincipal = null;
            if (element != null && element.GetType() == typeof(ManageManufacturer))
            {
                Nivel nivel = new Nivel()
                {
                    Name = "Nuevo Nodo Default"
                };
                if (treeNiveles.Nodes.Count == 0)
                {
                    List<Nivel> lst = new List<Nivel>() { nivel };
                    treeNiveles.ItemsSource = new CollectionView(lst);
                    nuevoNodoPrincipal = treeNiveles.Nodes[0];
                }
                else if (treeNiveles.ItemsSource.GetType() == typeof(CollectionView))
                {
                    CollectionView cv = treeNiveles.ItemsSource as CollectionView;
                    if (cv.SourceCollection.GetType() == typeof(List<Nivel>))
                    {
                        List<Nivel> lstTree = cv.SourceCollection as List<Nivel>;
                        // The new level is appended to the bound List<Nivel> and the tree is
                        // rebound. The ids of expanded nodes are collected before the rebind and
                        // used afterwards to expand those nodes again, with Guid.Empty meaning no
                        // node is activated. The appended level is the last root node.
                        lstTree.Add(nivel);

                        List<Guid> isExpanded = IsExpanded(treeNiveles.Nodes, new List<Guid>());

                        treeNiveles.ItemsSource = new CollectionView(lstTree);
                        foreach (XamDataTreeNode node in treeNiveles.Nodes)
                        {
                            IsNodeToActivateOrExpand(node, System.Guid.Empty, isExpanded);
                        }

                        nuevoNodoPrincipal = treeNiveles.Nodes[treeNiveles.Nodes.Count - 1];
                    }
                }
                // If the source is neither empty nor a CollectionView over List<Nivel>, no node
                // was created and the active node becomes null.
                treeNiveles.ActiveNode = nuevoNodoPrincipal;
                treeNiveles.EditingSettings.AllowEditing = true;
                treeNiveles.GlobalNodeLayouts[0].EditingSettings.AllowEditing = true;
                treeNiveles.EnterEditMode(treeNiveles.ActiveNode);
            }
        }

        /// <summary>
        /// Starts renaming the active class and sets edicionClase. It needs a manufacturer selected
        /// and an active tree node.
        /// </summary>
        private void btnEditClase_Click(object sender, RoutedEventArgs e)
        {
            var element = cmbFabricante.SelectedItem;
            if (element != null && element.GetType() == typeof(ManageManufacturer))
            {
                if (treeNiveles.ActiveNode != null)
                {
                    treeNiveles.EditingSettings.AllowEditing = true;
                    treeNiveles.GlobalNodeLayouts[0].EditingSettings.AllowEditing = true;
                    treeNiveles.EnterEditMode(treeNiveles.ActiveNode);
                    edicionClase = true;
                }
            }
        }
    }
}
