/*
 * Drives the filtering and selection logic of the content manager window. It ties a tree of Nivel
 * nodes, a text box and the file grid together. Tree nodes feed class ids into idClases. The text
 * box becomes an AND'ed set of Contains conditions on the grid's ItemNameNormalized field, and its
 * normalized words are kept in texts for filtrar. Selecting one grid row fills the types grid, the
 * group-insertion controls and the shared manageFamilyItemComunicacion item that later insert
 * actions read. File paths are built by following class parent links (IdSubNivel) from leaf to
 * root and reversing the names under FamilyFolder and the manufacturer name.
 */
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Database.Sql;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using IxviRio.UpdateBIM.Revit.ContentManager;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows.Controls;
using System.Windows.Forms;
using Infragistics.Windows.DataPresenter;
using System.Runtime.InteropServices;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Windows;
using Infragistics.Collections;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Controls.Editors;
using Infragistics.Controls.Menus;
using IxviRio.UpdateBIM.Manage.Model.Interfaces;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Linq;
using IxviRio.UpdateBIM.Manage.Model.Enum;
using System.IO;
using IxviRio.UpdateBIM.Revit.Create;
using Infragistics.Windows.Settings;
using IxviRio.UpdateBIM.Client;
using System.Xml.Linq;
using Infragistics.Controls.Grids;
using System.Collections;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Lógica de interacción para GestorContenido.xaml
    /// </summary>
    public partial class GestorContenido : Window
    {
        /// <summary>
        /// Walks the nodes depth-first. When a Nivel node's Id is already in idClases, its
        /// ancestors are added too and its children are not visited. Otherwise the walk recurses
        /// into its children. Nodes whose Data is not a Nivel are skipped together with their whole
        /// subtree.
        /// </summary>
        public void obtenerClasesPadreDesdeArbol(XamDataTreeNodesCollection Nodes)
        {
            foreach (XamDataTreeNode node in Nodes)
            {
                if (node.Data.GetType() == typeof(Nivel))
                {
                    Nivel nivel = node.Data as Nivel;
                    if (idClases.Contains(nivel.Id))
                    {
                        añadirClaseDesdeNodoDelArbol(node);
                    }
                    else
                    {
                        if (node.HasChildren)
                        {
                            obtenerClasesPadreDesdeArbol(node.Nodes);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the node's own id and the id of every Nivel ancestor up to the root to idClases.
        /// This keeps the full branch above a matched class. The Contains checks keep the list free
        /// of duplicates.
        /// </summary>
        private void añadirClaseDesdeNodoDelArbol(XamDataTreeNode node)
        {
            if (node.Data.GetType() == typeof(Nivel))
            {
                Nivel nivel = node.Data as Nivel;
                if (!idClases.Contains(nivel.Id))
                {
                    idClases.Add(nivel.Id);
                }
            }
            // The ParentNode of a root node's manager is null, which is what ends the climb.
            while (node.Manager.ParentNode != null)
            {
                node = node.Manager.ParentNode;
                if (node.Data.GetType() == typeof(Nivel))
                {
                    Nivel nivel = node.Data as Nivel;
                    if (!idClases.Contains(nivel.Id))
                    {
                        idClases.Add(nivel.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a backslash path from the node's name and its ancestors' names. For a tree Root
        /// &gt; A &gt; B, node B gives names [B, A, Root], and the reversed loop yields "\Root\A\B"
        /// with a leading backslash. When carpeta is true, the path is prefixed with FamilyFolder
        /// and the selected manufacturer's name, so a manufacturer must be selected.
        /// </summary>
        private string nodoDelArbol(XamDataTreeNode node, bool carpeta)
        {
            string path = string.Empty;
            if (carpeta)
            {
                ManageManufacturer manager = cmbFabricante.SelectedItem as ManageManufacturer;
                path = Conexiones.FamilyFolder + "\\" + manager.Name;
            }
            List<string> names = new List<string>();
            if (node.Data.GetType() == typeof(Nivel))
            {
                Nivel nivel = node.Data as Nivel;
                names.Add(nivel.Name);
            }
            while (node.Manager.ParentNode != null)
            {
                node = node.Manager.ParentNode;
                if (node.Data.GetType() == typeof(Nivel))
                {
                    Nivel nivel = node.Data as Nivel;
                    names.Add(nivel.Name);
                }
            }
            // Names were collected leaf first, so walking the list backwards puts the root first
            // in the path.
            for (int i = names.Count - 1; i > -1; i--)
            {
                path = path + "\\" + names[i];
            }
            return path;
        }

        /// <summary>
        /// Returns how many grid records are visible, meaning IsFilteredOut is false or null. As a
        /// side effect it writes the status line, adding the manufacturer name and the breadcrumb
        /// of the active tree level when they exist.
        /// </summary>
        public int numeroObjetosVista()
        {
            int count = 0;
            foreach (Record record in grdArchivos.Records)
            {
                if (record.IsFilteredOut != null && record.IsFilteredOut.GetType() == typeof(bool) && !Convert.ToBoolean(record.IsFilteredOut))
                {
                    count += 1;
                }
                else if (record.IsFilteredOut == null)
                {
                    count += 1;
                }
                else if (record.IsFilteredOut != null && record.IsFilteredOut.GetType() == typeof(bool) && Convert.ToBoolean(record.IsFilteredOut)
                    && (record.IsSelected || record.IsActive))
                {
                    record.IsSelected = false;
                    record.IsActive = false;
                }
            }
            txtCantidad.Text = Conversion.Idioma("Se muestran {0} archivos.").Replace("{0}", count.ToString());
            if (cmbFabricante.SelectedItem != null)
            {
                txtCantidad.Text = Conversion.Idioma("Se muestran {0} archivos de {1}").Replace("{0}", count.ToString()).Replace("{1}", (cmbFabricante.SelectedItem as ManageManufacturer).Name);
            }
            if (treeNiveles.ActiveDataItem != null && treeNiveles.ActiveDataItem.GetType() == typeof(Nivel))
            {
                Nivel nivel = treeNiveles.ActiveDataItem as Nivel;
                if (nivel.Id != Guid.Empty)
                {
                    string path = obtenerRutaDelArbol(nivel.Id.ToString(), treeNiveles.Nodes, false);
                    if (!string.IsNullOrEmpty(path))
                    {
                        // The path from obtenerRutaDelArbol starts with a backslash, which is
                        // dropped before splitting so the first name is not empty.
                        string[] names = path.Remove(0, 1).Split('\\');
                        string cadena = string.Empty;
                        foreach (string name in names)
                        {
                            cadena += name + " > ";
                        }
                        // Trims the trailing separator. For names A and B, cadena is "A > B > ".
                        // LastIndexOf('>') is 6, so the removal starts at the space at index 5 and
                        // deletes three characters, leaving "A > B".
                        txtCantidad.Text += Conversion.Idioma(" en la ruta: ") + cadena.Remove(cadena.LastIndexOf('>') - 1, 3).Replace('\\', '>');
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Starts by resetting the buttons, the side column width and the types label, and only
        /// rebuilds them when exactly one record is selected. With zero or several selected rows,
        /// the info form is closed instead.
        /// </summary>
        private void grdArchivos_SelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            btnConsultarTiposTxt.Visibility = Visibility.Collapsed;
            btnBorrarItem.IsEnabled = false;
            btnEditarItem.IsEnabled = false;
            columnAux.Width = new GridLength(0, GridUnitType.Pixel);

            grdTipos.FieldLayouts[0].Fields["TiposName"].Label = Conversion.Idioma("Tipos");

            if (grdArchivos.SelectedItems.Count() == 1)
            {
                DataRecord record = grdArchivos.SelectedItems.Records[0] as DataRecord;
                // Only the manager role (gestor) may edit or delete the selected item.
                if (gestor)
                {
                    btnBorrarItem.IsEnabled = true;
                    btnEditarItem.IsEnabled = true;
                }
                // Cell 1 of the row holds the item id as a Guid, and the types query is keyed by
                // it.
                Guid id = (Guid)record.Cells[1].Value;
                List<ManageFamilyTypes> manageFamilyTypeses = new List<ManageFamilyTypes>();

                if (record.DataItem.GetType() == typeof(ManageFamilyItem))
                {
                    ManageFamilyItem fi = record.DataItem as ManageFamilyItem;
                    if (fi != null)
                    {
                        // manageFamilyItemComunicacion keeps the selected item so that the insert
                        // and update actions can use it after this handler returns.
                        manageFamilyItemComunicacion = fi;
                    }
                    if (fi.IsGroup)
                    {
                        // A group's document path is derived from its class chain and manufacturer
                        // rather than read from the row.
                        manageFamilyItemComunicacion.DocumentRuta = GetFilePathGroup(fi.IdClase, fi.IdManufacturer) + "\\" + fi.DocumentName;
                    }
                    else
                    {
                        // Types are loaded lazily and cached on fi.Types. Because the cache is
                        // only set when the query returns rows, an item with no types is queried
                        // again on every selection.
                        if (fi.Types.Count == 0)
                        {
                            cManageFamilyItem.SelectTipos(out manageFamilyTypeses, id, fi.IdManufacturer);
                            if (manageFamilyTypeses.Count > 0)
                            {
                                manageFamilyTypeses = cManageFamilyItem.GetImagesTipos(manageFamilyTypeses);
                                fi.Types = manageFamilyTypeses;
                            }
                        }
                    }
                    // The Image column is shown only if at least one type has a non-empty IdImage.
                    bool sinimagen = true;
                    foreach (ManageFamilyTypes item in fi.Types)
                    {
                        if ((item.IdImage != null && !item.IdImage.Equals(Guid.Empty)))
                        {
                            sinimagen = false;
                            break;
                        }
                    }
                    columnAux.Width = new GridLength(250, GridUnitType.Star);

                    if (fi.IsGroup)
                    {
                        btnInsertarGrupo.Visibility = Visibility.Visible;
                        grdTipos.DataSource = null;
                        grdTipos.Visibility = Visibility.Hidden;
                        grdTipos.FieldLayouts[0].Fields["Image"].Visibility = Visibility.Collapsed;

                        // An MD5 equal to this literal marks a group that, per the label shown,
                        // was just created and must be updated before use.
                        if (fi.MD5 == "ARCHIVOPLANTILLA")
                        {
                            btnInsertarGrupo.Content = Conversion.Idioma("Update File");
                            lblTextoGrupos.Text = Conversion.Idioma("The Group is newly created and needs to be updated before it can be used");
                        }
                        else
                        {
                            // When the group is already in the model, the shared group-insert
                            // Variables are reset. Otherwise they are primed with its name and a
                            // version key "manufacturerId_itemId_MD5".
                            if (App.comprobarGrupoInsertado(Path.GetFileNameWithoutExtension(fi.DocumentName)))
                            {
                                Variables.IsUpdateGroup = false;
                                Variables.IsUpdatedGroup = false;
                                Variables.NameGroup = "";
                                Variables.IdGroupElement = null;
                                Variables.FirstInsertGroup = false;
                            }
                            else
                            {
                                Variables.NameGroup = fi.ItemName;
                                Variables.FirstInsertGroup = false;
                                Variables.GroupVersionFile = manageFamilyItemComunicacion.IdManufacturer.ToString() + "_" + manageFamilyItemComunicacion.IdItem.ToString() + "_" + manageFamilyItemComunicacion.MD5;
                            }
                            btnInsertarGrupo.Content = Conversion.Idioma("Insert Group");
                            lblTextoGrupos.Text = "";
                        }
                    }
                    else
                    {
                        grdTipos.Visibility = Visibility.Visible;
                        grdTipos.DataSource = fi.Types;
                        btnInsertarGrupo.Visibility = Visibility.Hidden;
                        lblTextoGrupos.Text = string.Empty;
                    }
                    // For materials, the types column is relabelled, since the list then holds
                    // materials.
                    if (fi.IsMaterial)
                    {
                        grdTipos.FieldLayouts[0].Fields["TiposName"].Label = Conversion.Idioma("Materiales");
                    }
                    if (sinimagen)
                    {
                        grdTipos.FieldLayouts[0].Fields["Image"].Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        grdTipos.FieldLayouts[0].Fields["Image"].Visibility = Visibility.Visible;
                    }
                    lblNombre.Text = record.Cells[6].Value.ToString();
                    lblNombre.ToolTip = record.Cells[6].Value.ToString();
                    // Whether the item has a type text file decides which button is offered,
                    // Consult Types or Insert Only Selected Type. It also sets Usetxt on the
                    // shared item.
                    bool existTxt = ContentManager.QueryDB.ExisteTxtenFamily(fi.IdItem);
                    if (existTxt)
                    {
                        btnConsultarTiposTxt.Visibility = Visibility.Visible;
                        manageFamilyItemComunicacion.Usetxt = true;
                        btnInsertarSoloTipoSeleccionado.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        btnConsultarTiposTxt.Visibility = Visibility.Hidden;
                        manageFamilyItemComunicacion.Usetxt = false;
                        btnInsertarSoloTipoSeleccionado.Visibility = Visibility.Visible;
                    }
                    SetGridWidth(grdArchivos);
                    mostrarMasInfoFamilia(fi);
                }
                else
                {
                    cerrarMasInfoFamilia();
                }
                // Every single selection starts with the types panel collapsed.
                tiposExpandido = false;
                cambiarTamanoVentanaTipos(false);
            }
            else
            {
                SetGridWidth(grdArchivos);
                cerrarMasInfoFamilia();
            }
        }

        /// <summary>
        /// Returns FamilyFolder\Manufacturer\Root\...\Class. The manufacturer name is read from the
        /// database. If the query returns no rows, an error is shown and an empty string is
        /// returned. If it throws, the error is shown and the path is built without the
        /// manufacturer segment.
        /// </summary>
        private string GetFilePathGroup(Guid idClass, Guid idManufacturer)
        {
            string path = Conexiones.FamilyFolder;
            string nameManufacturer = string.Empty;

            if (idManufacturer != Guid.Empty)
            {
                string query = @"SELECT Name from Manufacturer where Id = @Id";
                Dictionary<string, object> param = new Dictionary<string, object>
                {
                    { "@Id", idManufacturer }
                };

                try
                {
                    using (var reader = AppCore.BdMelvilia.EjecutarConsulta(query, param, false))
                        if (reader != null && reader.HasRows)
                        {
                            if (reader.Read())
                            {
                                nameManufacturer = (string)reader["Name"];
                            }
                        }
                        else
                        {
                            Mensajes.MostrarError("Se ha producido un error.");
                            return string.Empty;
                        }
                }
                catch (Exception ex)
                {
                    Mensajes.MostrarError(ex);
                }
            }
            List<ManageFamilyClass> manageFamilyClasses = new List<ManageFamilyClass>();
            cManageFamilyClass.Select(out manageFamilyClasses, idManufacturer, true);
            if (manageFamilyClasses != null && manageFamilyClasses.Count > 0)
            {
                List<string> names = new List<string>();
                ManageFamilyClass c = GetClass(idClass, manageFamilyClasses);
                // Follows IdSubNivel from the item's class upward until a class has no parent. For
                // C→B→A, where A is the root, the names become [C, B], then A is added below, and
                // the reversed loop produces ...\A\B\C.
                while (c != null && idClass != Guid.Empty && c.IdSubNivel != Guid.Empty)
                {
                    names.Add(c.Name);
                    idClass = c.IdSubNivel;
                    c = GetClass(idClass, manageFamilyClasses);
                }
                // The loop stops before the root class, so the root's name is appended here.
                // GetClass never returns null, so c is always set.
                names.Add(c.Name);
                if (!string.IsNullOrEmpty(nameManufacturer)) // Sino encuentra el fabricante devuelve solo la ruta Files
                {
                    path = path + "\\" + nameManufacturer;
                }
                if (names.Count > 0)
                {
                    for (int i = names.Count - 1; i > -1; i--)
                    {
                        path = path + "\\" + names[i];
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// Same class-chain path as GetFilePathGroup, but the manufacturer comes from
        /// cManageManufacturer. When the lookup does not return exactly one manufacturer, only
        /// FamilyFolder is returned.
        /// </summary>
        private string GetFilePath(Guid idClass, Guid idFabricante)
        {
            string path = Conexiones.FamilyFolder;
            List<ManageManufacturer> manageManufacturers = new List<ManageManufacturer>();
            cManageManufacturer.Select(out manageManufacturers, idFabricante);
            if (manageManufacturers != null && manageManufacturers.Count == 1)
            {
                path = path + "\\" + manageManufacturers[0].Name;
                List<ManageFamilyClass> manageFamilyClasses = new List<ManageFamilyClass>();
                cManageFamilyClass.Select(out manageFamilyClasses, idFabricante, true);
                if (manageFamilyClasses != null && manageFamilyClasses.Count > 0)
                {
                    List<string> names = new List<string>();
                    ManageFamilyClass c = GetClass(idClass, manageFamilyClasses);
                    while (c != null && idClass != Guid.Empty && c.IdSubNivel != Guid.Empty)
                    {
                        names.Add(c.Name);
                        idClass = c.IdSubNivel;
                        c = GetClass(idClass, manageFamilyClasses);
                    }
                    names.Add(c.Name);
                    if (names.Count > 0)
                    {
                        for (int i = names.Count - 1; i > -1; i--)
                        {
                            path = path + "\\" + names[i];
                        }
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// Linear search that returns the first class with a matching Id. When nothing matches, it
        /// returns a new ManageFamilyClass rather than null.
        /// </summary>
        private ManageFamilyClass GetClass(Guid idClass, List<ManageFamilyClass> manageFamilyClasses)
        {
            ManageFamilyClass c = new ManageFamilyClass();
            foreach (ManageFamilyClass mfc in manageFamilyClasses)
            {
                if (mfc.Id == idClass)
                {
                    c = mfc; break;
                }
            }
            return c;
        }

        /// <summary>
        /// Refreshes the family info form only if it is already open. The form is found by its Name
        /// among the WinForms open forms, and only the first match is updated.
        /// </summary>
        private static void mostrarMasInfoFamilia(ManageFamilyItem familia)
        {
            FormCollection fc = System.Windows.Forms.Application.OpenForms;
            foreach (System.Windows.Forms.Form frm in fc)
            {
                if (frm.Name == "FrmInfoFamilia")
                {
                    FrmInfoFamilia frmInfoFamilia = frm as FrmInfoFamilia;
                    frmInfoFamilia.cambiarFamilia(familia);
                    break;
                }
            }
        }

        /// <summary>
        /// Closes the first open form named FrmInfoFamilia, if there is one.
        /// </summary>
        private static void cerrarMasInfoFamilia()
        {
            FormCollection fc = System.Windows.Forms.Application.OpenForms;
            foreach (System.Windows.Forms.Form frm in fc)
            {
                if (frm.Name == "FrmInfoFamilia")
                {
                    frm.Close();
                    break;
                }
            }
        }

        /// <summary>
        /// Clears the class selection: idClases, the tree's active and selected items,
        /// currentNodeNivel and the grid's IdClase filter. It then reapplies the text words through
        /// filtrar. With limpiarItem, the grid selection is dropped. Otherwise the still-selected
        /// record is scrolled back into view, because the visible record set may have changed.
        /// </summary>
        private void limpiarFiltro(List<string> texts, bool limpiarItem)
        {
            this.idClases.Clear();
            this.limpiarFiltros = false;
            this.treeNiveles.SelectedDataItems = null;
            this.treeNiveles.ActiveDataItem = null;
            this.currentNodeNivel = (Nivel)null;
            this.RemoveGridFilter("IdClase");
            filtrar(texts);
            if (limpiarItem)
            {
                this.grdArchivos.ActiveDataItem = (object)null;
                this.grdArchivos.SelectedDataItem = (object)null;
            }
            else
            {
                if (!limpiarItem && grdArchivos.SelectedItems != null && this.grdArchivos.SelectedItems.Records.Count > 0)
                {
                    DataRecord record = grdArchivos.SelectedItems.Records[0] as DataRecord;
                    if (!grdArchivos.GetRecordsInView(true).Contains(record))
                    {
                        grdArchivos.BringRecordIntoView(record);
                    }
                }
            }
        }

        /// <summary>
        /// A node that carries data becomes both active and selected. When activation is cleared to
        /// null while limpiarFiltros is set, the remembered current level is forgotten as well.
        /// </summary>
        private void treeNiveles_ActiveNodeChanged(
      object sender,
      ActiveNodeChangedEventArgs e)
        {
            if (e.NewActiveTreeNode != null && e.NewActiveTreeNode.Data != null)
            {
                e.NewActiveTreeNode.IsActive = true;
                e.NewActiveTreeNode.IsSelected = true;
            }
            else
            {
                if (e.NewActiveTreeNode != null || !this.limpiarFiltros)
                    return;
                this.currentNodeNivel = (Nivel)null;
            }
        }

        /// <summary>
        /// Leaving a node that is being edited turns editing off both on the tree and on its first
        /// global node layout, so the rename ends with the focus change.
        /// </summary>
        private void treeNiveles_ActiveNodeChanging(
          object sender,
          ActiveNodeChangingEventArgs e)
        {
            if (e.OriginalActiveTreeNode == null || !e.OriginalActiveTreeNode.IsEditing)
                return;
            this.treeNiveles.EditingSettings.AllowEditing = false;
            this.treeNiveles.GlobalNodeLayouts[0].EditingSettings.AllowEditing = new bool?(false);
        }

        /// <summary>
        /// Acts as a reset. If the box has text, it is cleared first and filtoTxt then runs with an
        /// empty box, taking its no-text branch. If the box is already empty, the class filter is
        /// cleared instead. The grid width is recomputed in both cases.
        /// </summary>
        private void btnFiltrar_Click(object sender, RoutedEventArgs e)
        {
            this.mantenerSeleccioin = true;
            if (this.txtFiltro.Value != null && !string.IsNullOrEmpty(this.txtFiltro.Value.ToString()))
            {
                this.txtFiltro.Value = (object)null;
                filtoTxt();
            }
            else
            {
                limpiarFiltro(this.texts, false);
            }
            this.SetGridWidth(this.grdArchivos);
        }

        /// <summary>
        /// Rebuilds the name filter from txtFiltro. It scrolls to the top and resets texts,
        /// idClases and limpiarFiltros, and does nothing more when no manufacturer is selected.
        /// With text, the tree view is switched per node to the filtered mode. Without text,
        /// idClases is refilled with every class and the tree is shown normally.
        /// </summary>
        private void filtoTxt()
        {
            this.texts.Clear();
            if (this.grdArchivos.ScrollInfo != null)
                this.grdArchivos.ScrollInfo.SetVerticalOffset(0.0);
            this.idClases.Clear();
            this.limpiarFiltros = false;
            if (this.cmbFabricante.SelectedItem == null)
                return;
            // The previous name filter is removed first, so that repeated searches replace
            // conditions instead of stacking them.
            this.RemoveGridFilter("ItemNameNormalized");
            if (this.txtFiltro.Value != null && !string.IsNullOrEmpty(this.txtFiltro.Value.ToString()))
            {
                // Each space-separated word becomes its own Contains condition on the
                // diacritics-stripped name, joined with And. "puerta madera" keeps only names
                // containing both "puerta" and "madera", in any order.
                RecordFilter recordFilter = new RecordFilter() { FieldName = "ItemNameNormalized" };
                foreach (string str in (this.txtFiltro.Value?.ToString() ?? "").Split(' '))
                {
                    ComparisonCondition comparisonCondition = new ComparisonCondition(ComparisonOperator.Contains, (object)cManageFamilyItem.RemoveDiacritics(str));
                    recordFilter.Conditions.Add((ICondition)comparisonCondition);
                    recordFilter.Conditions.LogicalOperator = LogicalOperator.And;
                    this.texts.Add(cManageFamilyItem.RemoveDiacritics(str));
                }
                this.grdArchivos.FieldLayouts[0].RecordFilters.Add(recordFilter);
            }
            else
            {
                if (this.gestor)
                {
                    // The manager role sees every class in dtNiveles. Other users only get the
                    // class ids present in the grid rows (cell 2), without duplicates.
                    this.idClases = this.dtNiveles.AsEnumerable().Select<DataRow, DataRow>((Func<DataRow, DataRow>)(row => row)).Select<DataRow, Guid>((Func<DataRow, Guid>)(dr => dr.Field<Guid>("Id"))).ToList<Guid>();
                }
                else
                {
                    foreach (DataRecord record in this.grdArchivos.Records)
                    {
                        if (!this.idClases.Contains(Guid.Parse(record.Cells[2].Value.ToString())))
                        {
                            this.idClases.Add(Guid.Parse(record.Cells[2].Value.ToString()));
                        }
                    }
                }
            }
            this.filtrar(this.texts);
            // limpiarFiltros is set only after filtrar has run, so tree events raised during
            // filtering do not clear currentNodeNivel.
            this.limpiarFiltros = true;
            if (this.txtFiltro.Value != null && !string.IsNullOrEmpty(this.txtFiltro.Value.ToString()))
            {
                foreach (XamDataTreeNode node in (CollectionBase<XamDataTreeNode>)this.treeNiveles.Nodes)
                    this.cambiarVista(node, true);
            }
            else
            {
                foreach (XamDataTreeNode node in (CollectionBase<XamDataTreeNode>)this.treeNiveles.Nodes)
                    this.cambiarVista(node, false);
            }
            // If a tree level was active, the class filter is cleared as well, so the text search
            // covers all classes.
            if (!this.limpiarFiltros || this.currentNodeNivel == null)
                return;
            this.limpiarFiltro(this.texts, false);
        }

        /// <summary>
        /// Matching filters are gathered first and removed afterwards, because removing items while
        /// enumerating RecordFilters would break the enumeration.
        /// </summary>
        private void RemoveGridFilter(string key)
        {
            List<RecordFilter> recordFilterList = new List<RecordFilter>();
            foreach (RecordFilter recordFilter in (Collection<RecordFilter>)this.grdArchivos.FieldLayouts[0].RecordFilters)
            {
                if (recordFilter.FieldName == key)
                    recordFilterList.Add(recordFilter);
            }
            if (recordFilterList.Count <= 0)
                return;
            foreach (RecordFilter item in recordFilterList)
                this.grdArchivos.FieldLayouts[0].RecordFilters.Remove(item);
        }

        /// <summary>
        /// Ignores text and returns the shared texts list itself, so callers that modify the result
        /// change the window's word list.
        /// </summary>
        private List<string> todasPosibilidadesEscritura(string text)
        {
            return this.texts;
        }
    }
}
