/*
 * Handles part of the content manager window: searching, resizing and inserting families. It
 * builds accent-free variants of search text. It handles the filter editor's keys and focus, fits
 * the card view of grdArchivos to the main grid's layout, and clears the selection on Escape. A
 * click on a type row fills manageFamilyItemComunicacion and manageFamilyTypesComunicacion, plus
 * the static Variables collections, before MakeRequest(RequestId.LoadFamilia) is issued, so both
 * fields must be set before that request. The language button and the download button also depend
 * on the manufacturer chosen in cmbFabricante. The download button turns the manufacturer's class
 * tree into folders and writes every listed family file into them.
 */
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Revit.ContentManager;
using Autodesk.Revit.UI;
using Infragistics.Controls.Menus;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.Selection;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using TreeNode = Infragistics.Controls.Menus.XamDataTreeNode;
using Data = System.Data;
using System.IO;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Properties;
using IxviRio.UpdateBIM.Core.Ficheros;
using IxviRio.UpdateBIM.Core.Consultas;
using System.Data.Common;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using IxviRio.UpdateBIM.Core.Mensajeria;
using Infragistics.Win.UltraWinGrid;
using System.Windows.Forms;
using Binding = System.Windows.Data.Binding;
using IxviRio.UpdateBIM.Core.Controls;
using Autodesk.Revit.UI.Events;
using System.Web;
using System.Text;
using GalaSoft.MvvmLight.Messaging;
using System.Linq.Expressions;
using Infragistics.Controls.Editors;
using IxviRio.UpdateBIM.Core.Model;
using Infragistics.Windows.Controls;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using Infragistics.Windows.Toolbars;
using IxviRio.UpdateBIM.Core.RevitUtils;
using System.Dynamic;
using IxviRio.UpdateBIM.Core.Model.Data;
using IxviRio.UpdateBIM.Revit.IModelRepositories;
using static IxviRio.UpdateBIM.Revit.ContentManager.QueryDB;
using IxviRio.UpdateBIM.Manage.ManageBBDD.AccesoBBDD;
using IxviRio.UpdateBIM.Manage.ManageBBDD;
using static IxviRio.UpdateBIM.Core.Consultas.ModelRepository;
using Parameter = Autodesk.Revit.DB.Parameter;
using Autodesk.Revit.DB.Structure;
using static IxviRio.UpdateBIM.Manage.Api.Conversor;
using IxviRio.UpdateBIM.Contracts.Services;
using IxviRio.UpdateBIM.Model.Model;
using static IxviRio.UpdateBIM.Revit.ContentManager.ModelRepository;
using IxviRio.UpdateBIM.Model.Proxies;
using System.ServiceModel;
using IxviRio.UpdateBIM.Model;
using System.IO.Compression;
using Autodesk.Revit.UI;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Lógica de interacción para GestorContenido.xaml
    /// </summary>
    public partial class GestorContenido : Window
    {
        private bool searchNameinGridActivate = false;

        /// <summary>
        /// Recursively collects every spelling of text in which any subset of its lowercase acute,
        /// grave or circumflex vowels is replaced by the plain vowel, adding each new variant to
        /// tex. For example, "áé" first yields "aé", whose own call adds "ae", and then "áe", whose
        /// call finds "ae" already present. The result is ["aé", "ae", "áe"]. The original text is
        /// never added, and text with none of these fifteen characters leaves tex unchanged.
        /// </summary>
        private List<string> todasPosibilidadesOriginal(string text, List<string> tex)
        {
            char[] chars = text.ToCharArray();

            // Replacing one character with one character keeps the length, so index c points to
            // the same position in every variant built from text.
            for (int c = 0; c < chars.Length; c++)
            {
                // Acute vowels map to their plain vowel; the grave and circumflex blocks below
                // repeat the same mapping, and a character can match only one block.
                if (chars[c] == 'á' || chars[c] == 'é' || chars[c] == 'í' || chars[c] == 'ó' || chars[c] == 'ú')
                {
                    if (chars[c] == 'á')
                    {
                        // The Contains check removes duplicates and also ends the recursion, since
                        // each variant is expanded only the first time it is seen.
                        if (!tex.Contains(text.Remove(c, 1).Insert(c, "a")))
                        {
                            tex.Add(text.Remove(c, 1).Insert(c, "a"));
                            // The recursive call varies the remaining accented positions of the
                            // new string and returns the same list instance, grown.
                            tex = todasPosibilidadesOriginal(text.Remove(c, 1).Insert(c, "a"), tex);
                        }
                    }
                    else if (chars[c] == 'é')
                    {
                        if (!tex.Contains(text.Remove(c, 1).Insert(c, "e")))
                        {
                            tex.Add(text.Remove(c, 1).Insert(c, "e"));
                            tex = todasPosibilidadesOriginal(text.Remove(c, 1).Insert(c, "e"), tex);
                        }
                    }
                    else if (chars[c] == 'í')
                    {
                        if (!tex.Contains(text.Remove(c, 1).Insert(c, "i")))
                        {
                            tex.Add(text.Remove(c, 1).Insert(c, "i"));
                            tex = todasPosibilidadesOriginal(text.Remove(c, 1).Insert(c, "i"), tex);
                        }
                    }
                    else if (chars[c] == 'ó')
                    {
                        if (!tex.Contains(text.Remove(c, 1).Insert(c, "o")))
                        {
                            tex.Add(text.Remove(c, 1).Insert(c, "o"));
                            tex = todasPosibilidadesOriginal(text.Remove(c, 1).Insert(c, "o"), tex);
                        }
                    }
                    else if (chars[c] == 'ú')
                    {
                        if (!tex.Contains(text.Remove(c, 1).Insert(c, "u")))
                        {
                            tex.Add(text.Remove(c, 1).Insert(c, "u"));
                            tex = todasPosibilidadesOriginal(text.Remove(c, 1).Insert(c, "u"), tex);
                        }
                    }
                }
                // Grave vowels are reduced exactly as the acute ones above.
                if (chars[c] == 'à' || chars[c] == 'è' || chars[c] == 'ì' || chars[c] == 'ò' || chars[c] == 'ù')
                {
                    if (chars[c] == 'à')
                    {
                        if (!tex.Contains(text.Remove(c, 1).Insert(c, "a")))
                        {
                            tex.Add(text.Remove(c, 1).Insert(c, "a"));
                            tex = todasPosibilidadesOriginal(text.Remove(c, 1).Insert(c, "a"), tex);
                        }
                    }
                    else if (chars[c] == 'è')
                    {
                        if (!tex.Contains(text.Remove(c, 1).Insert(c, "e")))
                        {
                            tex.Add(text.Remove(c, 1).Insert(c, "e"));
                            tex = todasPosibilidadesOriginal(text.Remove(c, 1).Insert(c, "e"), tex);
                        }
                    }
                    else if (chars[c] == 'ì')
                    {
                        if (!tex.Contains(text.Remove(c, 1).Insert(c, "i")))
                        {
                            tex.Add(text.Remove(c, 1).Insert(c, "i"));
                            tex = todasPosibilidadesOriginal(text.Remove(c, 1).Insert(c, "i"), tex);
                        }
                    }
                    else if (chars[c] == 'ò')
                    {
                        if (!tex.Contains(text.Remove(c, 1).Insert(c, "o")))
                        {
                            tex.Add(text.Remove(c, 1).Insert(c, "o"));
                            tex = todasPosibilidadesOriginal(text.Remove(c, 1).Insert(c, "o"), tex);
                        }
                    }
                    else if (chars[c] == 'ù')
                    {
                        if (!tex.Contains(text.Remove(c, 1).Insert(c, "u")))
                        {
                            tex.Add(text.Remove(c, 1).Insert(c, "u"));
                            tex = todasPosibilidadesOriginal(text.Remove(c, 1).Insert(c, "u"), tex);
                        }
                    }
                }
                // Circumflex vowels are reduced the same way; other marks such as the diaeresis
                // are left as they are.
                if (chars[c] == 'â' || chars[c] == 'ê' || chars[c] == 'î' || chars[c] == 'ô' || chars[c] == 'û')
                {
                    if (chars[c] == 'â')
                    {
                        if (!tex.Contains(text.Remove(c, 1).Insert(c, "a")))
                        {
                            tex.Add(text.Remove(c, 1).Insert(c, "a"));
                            tex = todasPosibilidadesOriginal(text.Remove(c, 1).Insert(c, "a"), tex);
                        }
                    }
                    else if (chars[c] == 'ê')
                    {
                        if (!tex.Contains(text.Remove(c, 1).Insert(c, "e")))
                        {
                            tex.Add(text.Remove(c, 1).Insert(c, "e"));
                            tex = todasPosibilidadesOriginal(text.Remove(c, 1).Insert(c, "e"), tex);
                        }
                    }
                    else if (chars[c] == 'î')
                    {
                        if (!tex.Contains(text.Remove(c, 1).Insert(c, "i")))
                        {
                            tex.Add(text.Remove(c, 1).Insert(c, "i"));
                            tex = todasPosibilidadesOriginal(text.Remove(c, 1).Insert(c, "i"), tex);
                        }
                    }
                    else if (chars[c] == 'ô')
                    {
                        if (!tex.Contains(text.Remove(c, 1).Insert(c, "o")))
                        {
                            tex.Add(text.Remove(c, 1).Insert(c, "o"));
                            tex = todasPosibilidadesOriginal(text.Remove(c, 1).Insert(c, "o"), tex);
                        }
                    }
                    else if (chars[c] == 'û')
                    {
                        if (!tex.Contains(text.Remove(c, 1).Insert(c, "u")))
                        {
                            tex.Add(text.Remove(c, 1).Insert(c, "u"));
                            tex = todasPosibilidadesOriginal(text.Remove(c, 1).Insert(c, "u"), tex);
                        }
                    }
                }
            }

            // This is the list passed in by the caller, mutated in place, not a copy.
            return tex;
        }

        /// <summary>
        /// Enter applies the text filter and then sets mantenerSeleccioin; the event is not marked
        /// handled, so the key still reaches the editor.
        /// </summary>
        private void txtFiltro_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                filtoTxt();
                mantenerSeleccioin = true;
            }
        }

        /// <summary>
        /// When editing starts with a value present, the caret is placed after the last character
        /// of txtFiltro.Text, so typing appends to the filter instead of replacing it.
        /// </summary>
        private void txtFiltro_EditModeStarted(object sender, EditModeStartedEventArgs e)
        {
            if (sender.GetType() == typeof(XamTextEditor))
            {
                XamTextEditor editor = sender as XamTextEditor;

                if (editor.Value != null)
                {
                    if (!string.IsNullOrEmpty(txtFiltro.Value.ToString()))
                    {
                        editor.SelectionStart = txtFiltro.Text.Length;
                    }
                }
            }
        }

        /// <summary>
        /// On leaving edit mode the filter box is taken out of the tab order and focus jumps to the
        /// manufacturer combo.
        /// </summary>
        private void txtFiltro_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            txtFiltro.IsTabStop = false;
            cmbFabricante.Focus();
        }

        /// <summary>
        /// Any size change of the main grid recomputes how many cards fit in grdArchivos.
        /// </summary>
        private void grdPrincipal_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetGridWidth(grdArchivos);
        }

        /// <summary>
        /// This method is used to set the grid width
        /// </summary>
        /// <param name="grd"></param>
        public void SetGridWidth(XamDataPresenter grd)
        {
            if (grd.DataSource != null)
            {
                // The width of column 1, truncated and plus 15, is used first as a visibility
                // test. It stays the available width only if none of the four layouts below match.
                double modelImageElement = Convert.ToInt32(Math.Truncate(Convert.ToDouble(this.grdPrincipal.ColumnDefinitions[1].ActualWidth.ToString())) + 15);
                // The value exceeds 15 only when column 1 is at least one pixel wide; otherwise
                // nothing is resized.
                if (modelImageElement > 15)
                {
                    // The four cases are the combinations of column 0 at 60 pixels or 300 star
                    // with column 2 at 250 star or zero. GridLength equality compares both value
                    // and unit.
                    if (this.grdPrincipal.ColumnDefinitions[2].Width == new GridLength(250, GridUnitType.Star) && this.grdPrincipal.ColumnDefinitions[0].Width == new GridLength(60, GridUnitType.Pixel))
                    {
                        // For example, an ActualWidth of 1000 gives (1000 - 60) * 0.75 = 705.
                        modelImageElement = ((this.grdPrincipal.ActualWidth - 60) * 0.75) / 1;
                    }
                    else if (this.grdPrincipal.ColumnDefinitions[2].Width == new GridLength(250, GridUnitType.Star) && this.grdPrincipal.ColumnDefinitions[0].Width == new GridLength(300, GridUnitType.Star))
                    {
                        // For example, an ActualWidth of 1000 gives 750 / 1.3, about 576.9.
                        modelImageElement = (this.grdPrincipal.ActualWidth * 0.75) / 1.3;
                    }
                    else if (this.grdPrincipal.ColumnDefinitions[0].Width == new GridLength(60, GridUnitType.Pixel) && (this.grdPrincipal.ColumnDefinitions[2].Width == new GridLength(0, GridUnitType.Star) || this.grdPrincipal.ColumnDefinitions[2].Width == new GridLength(0, GridUnitType.Pixel)))
                    {
                        // Column 2 is collapsed here, so everything except the 60-pixel column 0
                        // is available; 1000 gives 940.
                        modelImageElement = this.grdPrincipal.ActualWidth - 60;
                    }
                    else if (this.grdPrincipal.ColumnDefinitions[0].Width == new GridLength(300, GridUnitType.Star) && (this.grdPrincipal.ColumnDefinitions[2].Width == new GridLength(0, GridUnitType.Star) || this.grdPrincipal.ColumnDefinitions[2].Width == new GridLength(0, GridUnitType.Pixel)))
                    {
                        // For example, an ActualWidth of 1000 gives 750 / 1.05, about 714.3.
                        modelImageElement = (this.grdPrincipal.ActualWidth * 0.75) / 1.05;
                    }
                    // The horizontal margins of grdArchivos come off the available width before
                    // the cards are fitted.
                    modelImageElement -= this.grdArchivos.Margin.Right + this.grdArchivos.Margin.Left;

                    CardView view = grd.View as CardView;

                    // Comprueba si la vista es una vista de tarjetas (CardView)
                    if (view != null)
                    {
                        // Obtiene los valores necesarios
                        double interCardSpacing = view.ViewSettings.InterCardSpacingX;
                        double cellWidth = grd.FieldLayouts[0].Fields[0].CellWidthResolved;

                        // Evita división por cero
                        if (cellWidth == 0) return;

                        // Calcula el número de columnas que cabrán en el espacio disponible
                        int numberOfColumns = Convert.ToInt32(Math.Truncate(modelImageElement / cellWidth));
                        // Spacing is counted for numberOfColumns + 4 gaps. With 705 available, a
                        // cell width of 150 and spacing of 5, there are 4 columns and (705 - 40) /
                        // 4 = 166.25.
                        double fieldWidth = (modelImageElement - (interCardSpacing * (numberOfColumns + 4))) / numberOfColumns;

                        // Ajusta el ancho del campo si está por debajo del mínimo o por encima del máximo definido
                        if (fieldWidth > grd.FieldLayouts[0].Fields[6].CellMaxWidthResolved)
                        {
                            // Si el campo es demasiado ancho, intenta agregar más columnas
                            numberOfColumns++;
                            // This recalculation doubles the spacing term. Continuing the example,
                            // 5 columns give (705 - 10 * 9) / 5 = 123.
                            fieldWidth = (modelImageElement - ((interCardSpacing * 2) * (numberOfColumns + 4))) / numberOfColumns;
                        }
                        else if (fieldWidth < grd.FieldLayouts[0].Fields[6].CellMinWidthResolved && numberOfColumns > 1)
                        {
                            // Si el campo es demasiado estrecho, reduce el número de columnas
                            numberOfColumns--;
                            // A column is removed only while more than one remains, so this branch
                            // never leaves zero columns.
                            fieldWidth = (modelImageElement - ((interCardSpacing * 2) * (numberOfColumns + 4))) / numberOfColumns;
                        }

                        // Field 0 sets the card width. The card height is the resolved heights of
                        // fields 6 and 0 plus 4 pixels.
                        grd.FieldLayouts[0].Fields[0].Width = new FieldLength(fieldWidth, FieldLengthUnitType.Pixel);
                        view.ViewSettings.CardHeight = Convert.ToDouble(grd.FieldLayouts[0].Fields[6].CellHeightResolved.ToString()) +
                                                  Convert.ToDouble(grd.FieldLayouts[0].Fields[0].CellHeightResolved.ToString()) + 4;
                        view.ViewSettings.CardWidth = fieldWidth;
                        // With no scroll info, or nothing to scroll vertically, the grid is made 3
                        // pixels narrower. Otherwise the cards are widened by half a pixel and the
                        // grid is made 1 pixel wider.
                        if (grd.ScrollInfo == null || (grd.ScrollInfo != null && grd.ScrollInfo.ScrollOwner.ScrollableHeight == 0))
                        {
                            modelImageElement -= 3;
                        }
                        else
                        {
                            grd.FieldLayouts[0].Fields[0].Width = new FieldLength(fieldWidth + 0.5, FieldLengthUnitType.Pixel);
                            view.ViewSettings.CardHeight = Convert.ToDouble(grd.FieldLayouts[0].Fields[6].CellHeightResolved.ToString()) +
                                                  Convert.ToDouble(grd.FieldLayouts[0].Fields[0].CellHeightResolved.ToString()) + 4;
                            view.ViewSettings.CardWidth = fieldWidth + 0.5;
                            modelImageElement += 1;
                        }

                        // The computed width is always written to grdArchivos, even when a
                        // different presenter was passed as grd.
                        this.grdArchivos.Width = modelImageElement;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the fixed update address through the shell so the default handler is used; any
        /// failure shows a localized error that includes the address.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ProcessStartInfo sInfo = new ProcessStartInfo("https://updates.example")
                {
                    UseShellExecute = true
                };
                Process.Start(sInfo);
            }
            catch (Exception)
            {
                Mensajes.MostrarError(Conversion.Idioma("Could not open the link: ") + "https://updates.example");
            }
        }

        /// <summary>
        /// Resets the window to its unselected state: it empties the filter texts, the selection,
        /// the active record and tree node, the type grid and the name label. SetGridWidth runs
        /// last, after columnAux is collapsed to zero width, so the cards are refitted to the new
        /// layout.
        /// </summary>
        private void limpiar()
        {
            texts.Clear();
            this.grdArchivos.SelectedItems.Records.Clear();
            this.grdArchivos.ActiveRecord = null;
            this.treeNiveles.ActiveNode = null;
            limpiarFiltro(texts, true);
            this.grdTipos.DataSource = null;
            this.lblNombre.Text = string.Empty;
            this.lblNombre.ToolTip = string.Empty;
            columnAux.Width = new GridLength(0, GridUnitType.Pixel);
            SetGridWidth(grdArchivos);
        }

        /// <summary>
        /// Escape anywhere in the main grid clears the selection and filters.
        /// </summary>
        private void grdPrincipal_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                limpiar();
            }
        }

        /// <summary>
        /// Sets each visible type row's second cell tooltip to the cell's value. Only cells that
        /// currently have a CellValuePresenter get one, so rows scrolled into view later are
        /// handled when this event fires again.
        /// </summary>
        private void grdTipos_CellsInViewChanged(object sender, CellsInViewChangedEventArgs e)
        {
            App app = new App();
            string mensaje = String.Empty;

            if (e.CurrentCellsInView.Count > 0)
            {
                for (int indice = 0; indice < e.CurrentCellsInView.Count; indice++)
                {
                    if (e.CurrentCellsInView[indice].Records.Count > 0)
                    {
                        for (int indiceRecords = 0; indiceRecords < e.CurrentCellsInView[indice].Records.Count; indiceRecords++)
                        {
                            // Get access to the DataRecord:
                            DataRecord dataRecord = e.CurrentCellsInView[indice].Records[indiceRecords] as DataRecord;
                            if (null != dataRecord)
                            {
                                if (dataRecord.Cells.Count > 0)
                                {
                                    CellValuePresenter cvp;

                                    // Get the visual element that is displaying the cell value:
                                    cvp = CellValuePresenter.FromCell(dataRecord.Cells[1]);

                                    if (cvp != null)
                                    {
                                        cvp.ToolTip = dataRecord.Cells[1].Value.ToString();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the clicked family type into the Revit document. It needs exactly one selected
        /// file in grdArchivos. It builds the shared item and type objects from fixed cell
        /// positions, then raises a LoadFamilia request, returns focus to Revit and collapses the
        /// types panel.
        /// </summary>
        private void DataRecordPresenter_MouseDown_Tipos(object sender, MouseButtonEventArgs e)
        {
            // These static collections are emptied on every click, so nothing from an earlier
            // insertion reaches the new request.
            Variables.texturesNamebyObject.Clear();
            Variables.versionFileInProcess.Clear();
            Variables.listTypesInProject.Clear();
            insertarMultiplesTipos = false;
            if (sender.GetType() == typeof(DataRecordPresenter))
            {
                var dataRecordPresenter = sender as DataRecordPresenter;
                if (((IEnumerable<ISelectableItem>)grdArchivos.SelectedItems).Count().Equals(1))
                {
                    if (dataRecordPresenter.DataRecord != null)
                    {
                        var selectMan = cmbFabricante.SelectedItem as ManageManufacturer;
                        // Obtiene el elemento seleccionado.
                        var seleccionado = grdArchivos.SelectedItems.Records[0] as DataRecord;

                        // A file saved with a newer Revit version than versionNumber is refused
                        // with a message. An empty or non-numeric VersionRevit skips this check.
                        if (int.TryParse(seleccionado.Cells["VersionRevit"].Value?.ToString() ?? "", out var version))
                        {
                            // Compara el valor de la celda con el número mayor de versión
                            if (version > versionNumber)
                            {
                                // Muestra un mensaje indicando que el documento se ha guardado con una versión posterior
                                Mensajes.MostrarInfo(Conversion.Idioma("El documento seleccionado se ha guardado con una versión posterior de Revit"));
                                return;
                            }
                        }



                        // The cell positions used are: 7 for the file name, 2 for the class id
                        // that locates the folder in treeNiveles, 15 for the manufacturer, 1 for
                        // the item, 8 for the hash, 4 for the data id, and 10 and 11 for the
                        // insertable and material flags.
                        manageFamilyItemComunicacion = new ManageFamilyItem
                        {
                            DocumentName = seleccionado.Cells[7].Value.ToString(),
                        };
                        manageFamilyItemComunicacion.DocumentRuta = obtenerRutaDelArbol(seleccionado.Cells[2].Value.ToString(), treeNiveles.Nodes) + "\\" + manageFamilyItemComunicacion.DocumentName;
                        manageFamilyItemComunicacion.IdManufacturer = (Guid)seleccionado.Cells[15].Value;
                        manageFamilyItemComunicacion.IdItem = (Guid)seleccionado.Cells[1].Value;
                        manageFamilyItemComunicacion.MD5 = seleccionado.Cells[8].Value.ToString();
                        manageFamilyItemComunicacion.IdData = (Guid)seleccionado.Cells[4].Value;
                        manageFamilyItemComunicacion.IsInsertable = Convert.ToBoolean(seleccionado.Cells[10].Value.ToString());
                        manageFamilyItemComunicacion.IsMaterial = Convert.ToBoolean(seleccionado.Cells[11].Value.ToString());
                        manageFamilyItemComunicacion.IsRVT = false;
                        // The extension comparison is case-insensitive because it is upper-cased
                        // first.
                        if (System.IO.Path.GetExtension(manageFamilyItemComunicacion.DocumentRuta).ToUpper().Equals(".RVT"))
                        {
                            manageFamilyItemComunicacion.IsRVT = true;
                        }

                        // IsGroup is copied from the first item in manageFamilyItems with the same
                        // document name; without a match it keeps its default.
                        foreach (ManageFamilyItem item in manageFamilyItems)
                        {
                            if (item.DocumentName == manageFamilyItemComunicacion.DocumentName)
                            {
                                manageFamilyItemComunicacion.IsGroup = item.IsGroup;
                                break;
                            }
                        }

                        if (dataRecordPresenter.DataRecord is DataRecord cell)
                        {
                            if (cell.Cells.Count > 0)
                            {
                                manageFamilyTypesComunicacion = new ManageFamilyTypes
                                {
                                    TiposUniqueId = cell.Cells[2].Value.ToString(),
                                    TiposName = cell.Cells[3].Value.ToString()
                                };
                                // IdTipos is set only when cell 4 holds a valid Guid string;
                                // otherwise it keeps its default.
                                Guid result = Guid.Empty;

                                if (cell.Cells[4].Value != null)
                                {
                                    if (!string.IsNullOrEmpty(cell.Cells[4].Value.ToString()))
                                    {
                                        if (Guid.TryParse(cell.Cells[4].Value.ToString(), out result))
                                        {
                                            manageFamilyTypesComunicacion.IdTipos = result;
                                        }
                                    }
                                }
                                // When insertOnlySelectedType is "0", the item's additional type
                                // names are gathered too. Only names not already present in
                                // App.Document are queued, and a repeated key keeps its first
                                // value.
                                if (AppCore.insertOnlySelectedType == "0")
                                {
                                    Dictionary<string, string> dictionaryAux = QueryDB.ObtenerNombreTiposAdicionales(manageFamilyItemComunicacion.IdItem);
                                    foreach (KeyValuePair<string, string> dic in dictionaryAux)
                                    {
                                        if (!IxviRio.UpdateBIM.Revit.ContentManager.QueryDB.TypeExist(App.Document, dic.Key))
                                        {
                                            if (!Variables.listTypesInProject.ContainsKey(dic.Key))
                                            {
                                                Variables.listTypesInProject.Add(dic.Key, dic.Value);
                                            }
                                        }
                                    }                                    
                                }
                            }
                        }

                        // The key has the form manufacturer_item_hash, the same form the download
                        // button passes to GetRfaFromBD. It is mapped to the clicked type name.
                        if(Variables.versionFileInProcess.Count == 0)
                        {
                            Variables.versionFileInProcess.Add(manageFamilyItemComunicacion.IdManufacturer.ToString() + "_" + manageFamilyItemComunicacion.IdItem.ToString() + "_" + manageFamilyItemComunicacion.MD5, manageFamilyTypesComunicacion.TiposName);
                        }

                        // The request is made only after both shared objects are filled, because
                        // the LoadFamilia request works from them.
                        this.MakeRequest(RequestId.LoadFamilia);
                        RevitViews.SetRevitFocus(uiapp);
                        tiposExpandido = false;
                        cambiarTamanoVentanaTipos(false);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a type chosen in the auxiliary window into the Revit document. It rebuilds the
        /// item from the first selected file record and takes the type fields, including IdTipos,
        /// from the argument. Unlike the click handler, it does no version check, copies no
        /// IsGroup, queues no additional types and does not reset Variables.
        /// </summary>
        internal void insertarTipoDesdeVentanaAux(ManageFamilyTypes tipo)
        {
            var selectMan = cmbFabricante.SelectedItem as ManageManufacturer;
            var seleccionado = grdArchivos.SelectedItems.Records[0] as DataRecord;
            manageFamilyItemComunicacion = new ManageFamilyItem
            {
                DocumentName = seleccionado.Cells[7].Value.ToString(),
            };
            manageFamilyItemComunicacion.DocumentRuta = obtenerRutaDelArbol(seleccionado.Cells[2].Value.ToString(), treeNiveles.Nodes) + "\\" + manageFamilyItemComunicacion.DocumentName;
            manageFamilyItemComunicacion.IdManufacturer = (Guid)seleccionado.Cells[15].Value;
            manageFamilyItemComunicacion.IdItem = (Guid)seleccionado.Cells[1].Value;
            manageFamilyItemComunicacion.MD5 = seleccionado.Cells[8].Value.ToString();
            manageFamilyItemComunicacion.IdData = (Guid)seleccionado.Cells[4].Value;
            manageFamilyItemComunicacion.IsInsertable = Convert.ToBoolean(seleccionado.Cells[10].Value.ToString());
            manageFamilyItemComunicacion.IsMaterial = Convert.ToBoolean(seleccionado.Cells[11].Value.ToString());
            manageFamilyItemComunicacion.IsRVT = false;
            if (System.IO.Path.GetExtension(manageFamilyItemComunicacion.DocumentRuta).ToUpper().Equals(".RVT"))
            {
                manageFamilyItemComunicacion.IsRVT = true;
            }
            manageFamilyTypesComunicacion = new ManageFamilyTypes
            {
                TiposUniqueId = tipo.TiposUniqueId,
                TiposName = tipo.TiposName
            };
            manageFamilyTypesComunicacion.IdTipos = tipo.IdTipos;
            this.MakeRequest(RequestId.LoadFamilia);
            RevitViews.SetRevitFocus(uiapp);
            tiposExpandido = false;
            cambiarTamanoVentanaTipos(false);
        }

        /// <summary>
        /// Reads a window title by handle. The buffer gets one more slot than the reported length
        /// because GetWindowText counts the terminating null within its limit, which would
        /// otherwise cut off the last character.
        /// </summary>
        public static string GetWindowTitle(IntPtr hWnd)
        {
            int length = GetWindowTextLength(hWnd) + 1;

            System.Text.StringBuilder sb = new System.Text.StringBuilder(length);

            GetWindowText(hWnd, sb, length);

            return sb.ToString();
        }

        /// <summary>
        /// Does nothing when gestor is set. Otherwise it opens the language dialog for the selected
        /// manufacturer, or for an empty one if none is chosen. Only when the dialog returns OK
        /// with a different language are the data reloaded, the chosen ids stored as strings in
        /// Variables and a TraducirContenido request made; Variables is filled before the request
        /// so it can read them.
        /// </summary>
        private void btnNuevo_Click(object sender, RoutedEventArgs e)
        {
            if (gestor)
            {
            }
            else
            {
                ManageManufacturer seleccionado = new ManageManufacturer();

                if (this.cmbFabricante.SelectedItem != null)
                {
                    if (this.cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer))
                    {
                        seleccionado = this.cmbFabricante.SelectedItem as ManageManufacturer;
                    }
                }
                using (FrmCambioIdioma formulario = new FrmCambioIdioma(seleccionado.Id, uiapp))
                {
                    Guid idiomaInicial = cLanguage.getIdioma(seleccionado.Id);
                    if (formulario.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        Language idiomaSeleccionado = formulario.languageSelected;
                        if (idiomaInicial != idiomaSeleccionado.Id)
                        {
                            this.recargarDatos();
                            Variables.IdiomaSeleccionadoCatalogo = idiomaSeleccionado.Id.ToString();
                            Variables.FabricanteSeleccionadoCatalogo = seleccionado.Id.ToString();
                            this.MakeRequest(RequestId.TraducirContenido);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Downloads every family in manageFamilyItems for the selected manufacturer into a folder
        /// tree. The root is the chosen folder plus the manufacturer name, and below it is one
        /// folder per family class. Nothing happens without a manufacturer selection, an OK in the
        /// folder dialog, class rows for that manufacturer and confirmation of the count.
        /// </summary>
        private void btnDescarga_Click(object sender, RoutedEventArgs e)
        {
            ManageManufacturer seleccionado = new ManageManufacturer();

            if (this.cmbFabricante.SelectedItem != null)
            {
                if (this.cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer))
                {
                    seleccionado = this.cmbFabricante.SelectedItem as ManageManufacturer;

                    FolderBrowserDialog ruta = new System.Windows.Forms.FolderBrowserDialog();
                    if(ruta.ShowDialog().Equals(System.Windows.Forms.DialogResult.OK))
                    {
                        string rutaRaiz = ruta.SelectedPath + "\\" + seleccionado.Name;
                        if (!System.IO.Directory.Exists(rutaRaiz))
                        {
                            System.IO.Directory.CreateDirectory(rutaRaiz);
                        }

                        // Selects only the classes linked to this manufacturer, ordered by
                        // IdSubNivel and then name; the result also replaces dtNiveles.
                        string qryFormat = "SELECT Id, Name, IdSubNivel, IdNivel FROM FamilyClass INNER JOIN Manufacturer_FamilyClass ON FamilyClass.Id = Manufacturer_FamilyClass.idFamilyClass " +
                        "WHERE Manufacturer_FamilyClass.idManufacturer = '" + seleccionado.Id.ToString() + "'";
                        string orderBy = " ORDER BY IdSubNivel, Name";
                        dtNiveles = Conexiones.ConsultaSql(qryFormat + orderBy);

                        if (dtNiveles != null && dtNiveles.Rows.Count > 0)
                        {
                            // Only rows with IdNivel 1 become roots. Their descendants are
                            // attached through GetNivelesHijos and GetSubNiveles.
                            List<Nivel> niveles = dtNiveles.AsEnumerable()
                                .Where(row => row.Field<int>("IdNivel") == 1)
                                .Select(row => new Nivel
                                {
                                    Name = row.Field<string>("Name"),
                                    Id = row.Field<Guid>("Id"),
                                    SubNivel = GetNivelesHijos(dtNiveles, row.Field<Guid>("Id")),
                                    IdSubNiveles = GetSubNiveles(dtNiveles, row.Field<Guid>("Id"), new List<Guid>()),
                                    Visibilidad = Visibility.Visible
                                }).ToList();
                            // The folders are created before any file is written, so every target
                            // path below already exists.
                            crearCarpetasNiveles(rutaRaiz, niveles);

                            if (Mensajes.PreguntarOKCancel("Se van a descargar " + manageFamilyItems.Count.ToString() + " familias. ¿Desea continuar?"))
                            {
                                foreach (ManageFamilyItem item in manageFamilyItems)
                                {
                                    // The item's class path comes from treeNiveles, so the tree
                                    // must already hold this manufacturer's classes for the path
                                    // to match the folders just created.
                                    string rutaFinal = rutaRaiz + obtenerRutaDelArbol(item.IdClase.ToString(), treeNiveles.Nodes, false);
                                    // Only a normalized name ending in .rfa is saved as .rfa;
                                    // every other item is saved with the .rvt extension.
                                    if(item.DocumentNameNormalized.ToLower().EndsWith(".rfa"))
                                    {
                                        FamilyInteractions.GetRfaFromBD(Path.GetFileNameWithoutExtension(item.DocumentName), rutaFinal, item.IdData, item.IdManufacturer + "_" + item.IdItem + "_" + item.MD5, ".rfa");
                                    }
                                    else
                                    {
                                        FamilyInteractions.GetRfaFromBD(Path.GetFileNameWithoutExtension(item.DocumentName), rutaFinal, item.IdData, item.IdManufacturer + "_" + item.IdItem + "_" + item.MD5, ".rvt");
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the main image for idImage, passing fromIdData through to the query, and writes it
        /// as a PNG. FileMode.Create overwrites any existing file, and the using block closes the
        /// stream once saving ends.
        /// </summary>
        private static void guardarImagen(Guid idImage, string pathFile, bool fromIdData)
        {
            BitmapImage renderImg = Consultas.getMainImage(idImage, fromIdData);
            BitmapEncoder enc = new PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(renderImg));
            using (var fs = new FileStream(pathFile, FileMode.Create))
            {
                enc.Save(fs);
            }
        }
    }
}
