/*
 * Builds the window's class tree and ties it to the item grid. CargarArbolNiveles reads a
 * manufacturer's classes from the database level by level into a Nivel hierarchy, binds it to
 * treeNiveles through a CollectionView, and keeps the flat class table in dtNiveles, which the
 * recursive helpers later walk by parent id. Selecting a node filters grdArchivos to that class
 * and all its descendants. filtrar narrows the tree itself by collecting matching class ids and
 * their ancestors into idClases and applying them as the view's filter. The grid's in-view handler
 * loads thumbnails on demand and styles cells by record state, while IsExpanded and
 * IsNodeToActivateOrExpand save and restore expansion across a reload.
 */
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Forms.ManageClass;
using IxviRio.UpdateBIM.Core.Forms.SelectTranslate;
using IxviRio.UpdateBIM.Core.Interface;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Core.Requests.Model;
using IxviRio.UpdateBIM.Manage.Model;
using WinForms = System.Windows.Forms;
using Infragistics.Controls.Editors;
using Infragistics.Controls.Menus;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using static IxviRio.UpdateBIM.Core.Helpers.InfraGraphCommon;
using DataRow = System.Data.DataRow;
using Window = System.Windows.Window;
using IxviRio.UpdateBIM.Core.Helpers;
using System.Collections;

namespace IxviRio.UpdateBIM.Revit
{
    public partial class GestorContenido : Window
    {
        /// <summary>
        /// Carga el contenido del árbol
        /// </summary>
        private void CargarArbolNiveles(string idManufacturer, Guid clase, List<Guid> expandidos)
        {
            // Guid.Parse throws FormatException on a non-GUID string; otherwise the id is
            // rewritten in lowercase hyphenated form, so every query below and the getIdioma call
            // receive the same spelling.
            idManufacturer = Guid.Parse(idManufacturer).ToString();
            List<Nivel> niveles = new List<Nivel>();
            // Finds the deepest level number among the manufacturer's classes; levels are then
            // read from 1 up to it.
            string strQuery = "SELECT MAX(IdNivel) FROM FamilyClass INNER JOIN Manufacturer_FamilyClass ON FamilyClass.Id = Manufacturer_FamilyClass.idFamilyClass WHERE Manufacturer_FamilyClass.idManufacturer = '" + idManufacturer + "'";
            DataTable dt = Conexiones.ConsultaSql(strQuery);
            // With no classes, MAX returns NULL, the cell holds DBNull whose text is empty,
            // TryParse fails and niveles stays empty, which leads to the empty-tree branch further
            // down.
            if (dt != null && dt.Rows.Count > 0 && int.TryParse(dt.Rows[0][0]?.ToString() ?? "", out int nivel))
            {
                // Maps each class id, as Guid text, to its node so that rows of later levels can
                // find their parent; it spans all levels of one load.
                Dictionary<string, Nivel> diccionario = new Dictionary<string, Nivel>();
                // Levels are read in ascending order, so a parent stored at a lower level is
                // already in the dictionary when its children arrive. Example: with a maximum of 3
                // the loop runs for levels 1, 2 and 3, one query each.
                for (int i = 1; i <= (int)dt.Rows[0][0]; i++)
                {
                    // Names come from Translations_Content for the manufacturer's language and
                    // fall back to FamilyClass.Name when no translation exists; ordering by
                    // IdSubNivel then Name groups siblings together and lists them alphabetically.
                    strQuery = "SELECT FamilyClass.Id, ISNULL(Translations_Content.Value, FamilyClass.Name) AS Name, IdSubNivel, IdNivel FROM FamilyClass INNER JOIN Manufacturer_FamilyClass ON FamilyClass.Id = Manufacturer_FamilyClass.idFamilyClass LEFT JOIN Translations_Content ON Translations_Content.Origin_Table = 'FamilyClass' AND Translations_Content.Origin_Field = 'Name' AND Translations_Content.Origin_Id = FamilyClass.Id AND Translations_Content.Id_Language = '" + Repositories.cLanguage.getIdioma(Guid.Parse(idManufacturer)).ToString() + "'  WHERE Manufacturer_FamilyClass.idManufacturer = '" + idManufacturer + "' AND IdNivel = " + i + " ORDER BY IdSubNivel, Name";
                    DataTable dtNew = Conexiones.ConsultaSql(strQuery);

                    foreach (DataRow dr in dtNew.Rows)
                    {
                        Nivel nivelHijo = new Nivel
                        {
                            Id = (Guid)dr.ItemArray[0],
                            Name = dr.ItemArray[1]?.ToString() ?? "",
                            SubNivel = new List<Nivel>(),
                            IdSubNiveles = new List<Guid>(),
                            Visibilidad = Visibility.Visible
                        };
                        // Dictionary.Add throws ArgumentException if the same class id is returned
                        // twice within one load.
                        diccionario.Add(dr.ItemArray[0]?.ToString() ?? "", nivelHijo);
                        // Level 1 rows become the roots; deeper rows are attached through the
                        // IdSubNivel column, which holds the parent's id.
                        if (i == 1)
                        {
                            niveles.Add(nivelHijo);
                        }
                        else
                        {
                            // A row whose IdSubNivel matches no class loaded so far is kept in the
                            // dictionary but attached nowhere, so it never appears in the tree.
                            if (diccionario.ContainsKey(dr.ItemArray[2]?.ToString() ?? ""))
                            {
                                Nivel nivelPadre = diccionario[(dr.ItemArray[2]?.ToString() ?? "")];
                                if (nivelPadre != null)
                                {
                                    // The parent's SubNivel is replaced by a copy with the child
                                    // appended. IdSubNiveles built here holds only direct
                                    // children, unlike GetSubNiveles, which gathers every
                                    // descendant.
                                    List<Nivel> lista = nivelPadre.SubNivel.ToList();
                                    lista.Add(nivelHijo);
                                    nivelPadre.SubNivel = lista;
                                    nivelPadre.IdSubNiveles.Add(nivelHijo.Id);
                                }
                            }
                        }
                    }
                }
            }

            // dtNiveles keeps every class of the manufacturer as a flat table (Id, Name,
            // IdSubNivel, IdNivel); filtrar, ClasesPadre, GetNivelesHijos and GetSubNiveles walk
            // it by parent id.
            dtNiveles.Clear();
            strQuery = "SELECT FamilyClass.Id, ISNULL(Translations_Content.Value, FamilyClass.Name) AS Name, IdSubNivel, IdNivel FROM FamilyClass INNER JOIN Manufacturer_FamilyClass ON FamilyClass.Id = Manufacturer_FamilyClass.idFamilyClass LEFT JOIN Translations_Content ON Translations_Content.Origin_Table = 'FamilyClass' AND Translations_Content.Origin_Field = 'Name' AND Translations_Content.Origin_Id = FamilyClass.Id AND Translations_Content.Id_Language = '" + Repositories.cLanguage.getIdioma(Guid.Parse(idManufacturer)).ToString() + "'  WHERE Manufacturer_FamilyClass.idManufacturer = '" + idManufacturer + "'";
            string strOrder = " ORDER BY IdSubNivel, Name";
            dtNiveles = Conexiones.ConsultaSql(strQuery + strOrder);
            if (niveles != null && niveles.Count > 0)
            {
                // Only the root Nivel objects are in this view, so the Filter that filtrar sets on
                // cv decides which roots show; deeper nodes are shown or hidden through their
                // Visibilidad.
                cv = new CollectionView(niveles);
                treeNiveles.ItemsSource = cv;

                // Nodes exist once ItemsSource is bound, so the previous active class and expanded
                // ids can be reapplied only after the assignment.
                foreach (var item in treeNiveles.Nodes)
                {
                    IsNodeToActivateOrExpand(item, clase, expandidos);
                }
            }
            else if (treeNiveles.ItemsSource == null)
            {
                // An empty result clears the tree and disables the class and item buttons only
                // when nothing was bound before; a tree that is already bound is left as it is.
                treeNiveles.ItemsSource = null;
                btnItem.IsEnabled = false;
                btnGroup.IsEnabled = false;
                btnClase.IsEnabled = false;
                btnEditarClase.IsEnabled = false;
                btnBorrarClase.IsEnabled = false;
            }
        }

        /// <summary>
        /// Walks one node and its subtree: the node whose Nivel id equals clase becomes active and
        /// selected, and nodes whose ids are in expandidos are expanded. Guid.Empty for clase
        /// activates nothing. Nodes whose data is not a Nivel are skipped together with their
        /// children.
        /// </summary>
        private void IsNodeToActivateOrExpand(XamDataTreeNode node, Guid clase, List<Guid> expandidos)
        {
            if (node.Data.GetType() == typeof(Nivel))
            {
                Nivel selectedNode = node.Data as Nivel;
                if (clase != Guid.Empty && selectedNode.Id == clase)
                {
                    treeNiveles.ActiveDataItem = selectedNode;
                    treeNiveles.ActiveNode = node;
                    treeNiveles.SelectedDataItems = new object[] { selectedNode };
                }
                if (expandidos.Contains(selectedNode.Id))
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

        /// <summary>
        /// Builds the Nivel subtree under id from the flat table by matching IdSubNivel to id,
        /// keeping only classes listed in idClases. Each kept class recurses for its own children,
        /// while its IdSubNiveles comes from GetSubNiveles and so lists all descendants, including
        /// ones not in idClases. Field&lt;Guid&gt; throws if IdSubNivel or Id holds DBNull.
        /// </summary>
        private IEnumerable<Nivel> GetNivelesHijos(DataTable dtNiveles, Guid id)
        {
            IEnumerable<DataRow> filteredNiveles = dtNiveles.AsEnumerable().Where(row => row.Field<Guid>("IdSubNivel") == id).Select(dr => dr).ToList();

            IEnumerable<Nivel> parents =
            from row in filteredNiveles.AsEnumerable()
            where idClases.Contains(row.Field<Guid>("Id"))
            select new Nivel
            {
                Name = row.Field<string>("Name"),
                Id = row.Field<Guid>("Id"),
                SubNivel = GetNivelesHijos(dtNiveles, row.Field<Guid>("Id")),
                IdSubNiveles = GetSubNiveles(dtNiveles, row.Field<Guid>("Id"), new List<Guid>()),
                Visibilidad = Visibility.Visible,
            };
            // ToList runs the query here, so the recursion and idClases are read now rather than
            // each time the result is enumerated.
            return parents.ToList();
        }
        /// <summary>
        /// Delegates to traduccionesContent when the language changes.
        /// </summary>
        internal void CambioIdioma()
        {
            traduccionesContent();
        }

        /// <summary>
        /// Appends every descendant id of id to ids depth-first and returns that same list.
        /// Example: if A has children B and C and B has child D, GetSubNiveles(A) yields [B, D, C].
        /// The parent links must form a tree for the recursion to end.
        /// </summary>
        private List<Guid> GetSubNiveles(DataTable dtNiveles, Guid id, List<Guid> ids)
        {
            List<Guid> family = (from dr2 in dtNiveles.AsEnumerable().Where(row => row.Field<Guid>("IdSubNivel") == id)
                                 select (Guid)dr2["Id"]).ToList();
            foreach (Guid idSubNivel in family)
            {
                ids.Add(idSubNivel);

                GetSubNiveles(dtNiveles, idSubNivel, ids);
            }

            return ids;
        }

        /// <summary>
        /// Runs when the set of visible cells changes: for each record in view it loads the item's
        /// thumbnail on demand and sets tooltips and state styles, then keeps a pending selection
        /// visible and sizes cards in CardView.
        /// </summary>
        private void grdArchivos_CellsInViewChanged(object sender, CellsInViewChangedEventArgs e)
        {
            // The placeholder image built from no bytes is shown in the cell while the real
            // thumbnail is fetched.
            AppCore appCore = new AppCore();
            BitmapImage bitmapImage = appCore.ByteArrayToBitmapImage2(null, string.Empty);
            if (e.CurrentCellsInView.Count > 0)
            {
                for (int i = 0; i < e.CurrentCellsInView.Count; i++)
                {
                    if (e.CurrentCellsInView[i].Records.Count > 0)
                    {
                        for (int x = 0; x < e.CurrentCellsInView[i].Records.Count; x++)
                        {
                            DataRecord record = e.CurrentCellsInView[i].Records[x];
                            if (record != null && record.Cells.Count > 0)
                            {
                                // Searches manageFamilyItems for the item whose IdItem equals the
                                // record's cell 1; the search stops at the first matching item
                                // that needed loading. Items scanned on the way have a null
                                // IdImage replaced by Guid.Empty.
                                foreach (ManageFamilyItem item in manageFamilyItems)
                                {
                                    if (item.IdImage == null)
                                    {
                                        item.IdImage = Guid.Empty;
                                    }
                                    // An Image whose StreamSource is null has not been loaded yet;
                                    // one with a StreamSource is reused in the cell without
                                    // another fetch.
                                    if (item.IdItem == (Guid)record.Cells[1].Value && item.Image != null && item.Image.StreamSource == null)
                                    {
                                        record.Cells[0].Value = bitmapImage;
                                        item.Image = bitmapImage;
                                        BitmapImage image = null;
                                        // IdImage is preferred and IdImageRevit is the fallback;
                                        // with neither set, or when getThumbnail returns null, the
                                        // placeholder stays in both the cell and the item.
                                        if (item.IdImage != null && item.IdImage != Guid.Empty)
                                        {
                                            image = Consultas.getThumbnail((Guid)item.IdImage);
                                        }
                                        else if (item.IdImageRevit != null && item.IdImageRevit != Guid.Empty)
                                        {
                                            image = Consultas.getThumbnail((Guid)item.IdImageRevit);
                                        }
                                        if (image is not null)
                                        {
                                            record.Cells[0].Value = image;
                                            item.Image = image;
                                        }
                                        break;
                                    }
                                    else if (item.IdItem == (Guid)record.Cells[1].Value && item.Image != null && item.Image.StreamSource != null)
                                    {
                                        record.Cells[0].Value = item.Image;
                                    }
                                }

                                // Cell presenters exist only for realized cells, so a null
                                // presenter means the record gets no styling or tooltip on this
                                // pass.
                                var cellPresenter = CellValuePresenter.FromCell(record.Cells[6]);

                                if (cellPresenter != null)
                                {
                                    cellPresenter.ToolTip = (record.Cells[6].Value).ToString();
                                    // Styles are chosen in order: noVersion when cell 9 is above
                                    // versionNumber, else noInstance when cells 10 and 19 are both
                                    // false, else isGroup when cell 19 is true. Example: cell 9 =
                                    // 5 with versionNumber 3 gives noVersion whatever the other
                                    // cells hold. Convert.ToInt32 and Convert.ToBoolean throw on
                                    // text that is not a number or a boolean.
                                    if (record.Cells[9].Value != null && !string.IsNullOrEmpty((record.Cells[9].Value).ToString()) && Convert.ToInt32((record.Cells[9].Value).ToString()) > versionNumber)
                                    {
                                        Style style = Resources["noVersion"] as Style;
                                        cellPresenter.Style = style;
                                    }
                                    else if (record.Cells[10].Value != null && !string.IsNullOrEmpty((record.Cells[10].Value).ToString()) && !Convert.ToBoolean((record.Cells[10].Value).ToString()) && !Convert.ToBoolean((record.Cells[19].Value).ToString()))
                                    {
                                        Style style = Resources["noInstance"] as Style;
                                        cellPresenter.Style = style;
                                    }
                                    else if (record.Cells[19].Value != null && !string.IsNullOrEmpty((record.Cells[19].Value).ToString()) && Convert.ToBoolean((record.Cells[19].Value).ToString()))
                                    {
                                        Style style = Resources["isGroup"] as Style;
                                        cellPresenter.Style = style;
                                    }

                                    // Applied after the choice above, so for gestor a false cell
                                    // 12 replaces any style set there with noPublished.
                                    if (gestor && record.Cells[12].Value != null && !string.IsNullOrEmpty((record.Cells[12].Value).ToString()) && !Convert.ToBoolean((record.Cells[12].Value).ToString()))
                                    {
                                        Style style = Resources["noPublished"] as Style;
                                        cellPresenter.Style = style;
                                    }
                                }

                                // The image cell shows the same tooltip text as cell 6.
                                var celltooltip = CellValuePresenter.FromCell(record.Cells[0]);

                                if (celltooltip != null)
                                {
                                    celltooltip.ToolTip = (record.Cells[6].Value).ToString();
                                }
                            }
                        }
                    }
                }

                // mantenerSeleccioin is a one-shot flag: it is cleared on the first pass that
                // finds a selection, and the first selected record is scrolled into view only when
                // it is not already visible.
                if (grdArchivos.SelectedItems != null && grdArchivos.SelectedItems.Records.Count > 0 && mantenerSeleccioin)
                {
                    mantenerSeleccioin = false;
                    DataRecord row = grdArchivos.SelectedItems.Records[0] as DataRecord;
                    if (!grdArchivos.GetRecordsInView(true).Contains(row))
                    {
                        grdArchivos.BringRecordIntoView(row);
                    }
                }
            }
            // Grid width and card size are updated on every call, even when no cells are in view.
            SetGridWidth(grdArchivos);

            if (grdArchivos.View is CardView view)
            {
                // A width of 0 means the layout has not resolved its sizes yet, so the card size
                // is left unchanged.
                double itemWidth = grdArchivos.FieldLayouts[0].Fields[0].CellWidthResolved;
                if (itemWidth != 0)
                {
                    // Cards are resized only while there is nothing to scroll vertically. Example:
                    // image cell height 120, cell 6 height 20 and image cell width 150 give a card
                    // 144 high and 154 wide, each with 4 added.
                    if (grdArchivos.ScrollInfo == null || (grdArchivos.ScrollInfo != null && grdArchivos.ScrollInfo.ScrollOwner.ScrollableHeight == 0))
                    {
                        view.ViewSettings.CardHeight = Convert.ToDouble((grdArchivos.FieldLayouts[0].Fields[6].CellHeightResolved).ToString()) + Convert.ToDouble((grdArchivos.FieldLayouts[0].Fields[0].CellHeightResolved).ToString()) + 4;
                        view.ViewSettings.CardWidth = itemWidth + 4;
                    }
                }
            }
        }

        /// <summary>
        /// Turns the tree selection into a grid filter: the selected class and all its descendants
        /// become an OR list of IdClase conditions on grdArchivos. The class buttons are disabled
        /// first and re-enabled only for a selected node with data when gestor is set.
        /// </summary>
        private void treeNiveles_SelectedNodesCollectionChanged(object sender, NodeSelectionEventArgs e)
        {
            btnItem.IsEnabled = false;
            btnGroup.IsEnabled = false;
            btnClase.IsEnabled = false;
            btnEditarClase.IsEnabled = false;
            btnBorrarClase.IsEnabled = false;
            // Only the first selected node is used.
            XamDataTreeNode node = e.CurrentSelectedNodes.Count > 0 ? e.CurrentSelectedNodes[0] : null;
            if (node is not null)
            {
                // A node with no Data but a Nivel in its control's DataContext triggers a full
                // reload of the tree for the current manufacturer, keeping the expanded nodes and
                // activating that class.
                if (node.Data is null)
                {
                    if (((FrameworkElement)node.Control).DataContext is not null)
                    {
                        XamDataTreeNodeDataContext dataContext = ((FrameworkElement)node.Control).DataContext as XamDataTreeNodeDataContext;

                        if (dataContext.Data != null && dataContext.Data.GetType() == typeof(Nivel) && dataContext.Node != null && ((dataContext.Data as Nivel).Id != Guid.Empty))
                        {
                            // Expanded ids are captured before the reload because
                            // CargarArbolNiveles replaces the nodes.
                            List<Guid> expandidos = IsExpanded(treeNiveles.Nodes, new List<Guid>());

                            CargarArbolNiveles((cmbFabricante.SelectedItem as ManageManufacturer).Id.ToString(), (dataContext.Data as Nivel).Id, expandidos);
                        }
                    }

                }
                if (node.Data != null)
                {
                    if (gestor)
                    {
                        btnItem.IsEnabled = true;
                        btnGroup.IsEnabled = true;
                        btnClase.IsEnabled = true;
                        btnEditarClase.IsEnabled = true;
                        btnBorrarClase.IsEnabled = true;

                    }
                    // idsClaseFiltro is rebuilt from scratch for each selection.
                    idsClaseFiltro.Clear();
                    node.IsExpanded = true;
                    // If the data is not a Nivel the list stays empty, so the filter block below
                    // is skipped and the grid keeps its current IdClase filter.
                    if (node.Data.GetType() == typeof(Nivel))
                    {
                        Nivel nivel = (Nivel)node.Data;
                        currentNodeNivel = nivel;
                        idsClaseFiltro.Add(nivel.Id);
                        if (nivel.SubNivel is not null && nivel.SubNivel.Count() > 0)
                        {
                            foreach (Nivel item in nivel.SubNivel)
                            {
                                // ObtenerIds adds each child and its whole subtree. Example:
                                // selecting A with child B, which has child C, gives [A, B, C].
                                ObtenerIds(item);
                            }
                        }
                    }
                    if (idsClaseFiltro.Count > 0)
                    {
                        filtrado = true;
                        // The previous class filter is removed before adding the new one. Without
                        // it, the RecordFilters would pile up across selections.
                        grdArchivos.DataSource = manageFamilyItems;
                        RemoveGridFilter("IdClase");

                        RecordFilter recordFilter1 = new RecordFilter();
                        recordFilter1.FieldName = "IdClase";
                        foreach (Guid id in idsClaseFiltro)
                        {
                            ComparisonCondition filter2Condition1 = new ComparisonCondition(ComparisonOperator.Equals, id);
                            recordFilter1.Conditions.Add(filter2Condition1);
                        }
                        // Or makes a record pass when its IdClase equals any one of the collected
                        // ids.
                        recordFilter1.Conditions.LogicalOperator = LogicalOperator.Or;

                        grdArchivos.FieldLayouts[0].RecordFilters.Add(recordFilter1);
                    }
                    numeroObjetosVista();
                }
                else
                {
                    // A selected node without Data clears currentNodeNivel but leaves the grid
                    // filter as it was.
                    currentNodeNivel = null;
                }
            }
            else
            {
                // With nothing selected, the class filter is dropped and every item is shown
                // again.
                currentNodeNivel = null;
                filtrado = false;
                grdArchivos.DataSource = manageFamilyItems;
                RemoveGridFilter("IdClase");
            }
            if (grdArchivos.ScrollInfo != null)
            {
                // Each selection change returns the grid to its top.
                grdArchivos.ScrollInfo.SetVerticalOffset(0);
            }
            BuscarNuevosValoresParametrosPorCarpeta();
            cerrarMasInfoFamilia();
        }

        /// <summary>
        /// Adds item's id and, depth-first, every descendant id to idsClaseFiltro without checking
        /// for duplicates.
        /// </summary>
        private void ObtenerIds(Nivel item)
        {
            idsClaseFiltro.Add(item.Id);
            if (item.SubNivel.Count() > 0)
            {
                foreach (Nivel subitem in item.SubNivel)
                {
                    ObtenerIds(subitem);
                }
            }
        }

        /// <summary>
        /// Narrows the tree: idClases gets the classes of items matching the search words, or with
        /// an empty search box all classes (gestor) or those with items in the grid, then every
        /// ancestor of those classes, and finally cv.Filter hides the rest. Nothing here clears
        /// idClases first, so ids from earlier calls remain.
        /// </summary>
        private void filtrar(List<string> texts)
        {
            if (txtFiltro.Value is not null && !string.IsNullOrEmpty((txtFiltro.Value).ToString()))
            {
                foreach (DataRecord record in grdArchivos.Records)
                {
                    // Cell 16 holds the text searched and cell 2 the record's class id; a class
                    // already in idClases is not tested again.
                    string name = (record.Cells[16].Value).ToString();
                    if (txtFiltro.Value is not null && !idClases.Contains(Guid.Parse((record.Cells[2].Value).ToString())))
                    {
                        bool containsAll = true;

                        // Every word must occur, ignoring case through ToUpper. Example: the words
                        // "door" and "wood" match "Wood Door 90" but not "Door 90".
                        foreach (string text in texts)
                        {
                            if (!name.ToUpper().Contains(text.ToUpper()))
                            {
                                containsAll = false;
                                break;
                            }
                        }

                        if (containsAll)
                        {
                            idClases.Add(Guid.Parse((record.Cells[2].Value).ToString()));
                        }
                    }
                }
            }
            else
            {
                // For gestor every class of the manufacturer is kept, even ones without items;
                // otherwise only classes that have at least one record in the grid.
                if (gestor)
                {
                    idClases = (from dr2 in dtNiveles.AsEnumerable().Select(row => row)
                                select (Guid)dr2["Id"]).ToList();
                }
                else
                {
                    foreach (DataRecord record in grdArchivos.Records)
                    {
                        if (!idClases.Contains(Guid.Parse((record.Cells[2].Value).ToString())))
                        {
                            idClases.Add(Guid.Parse((record.Cells[2].Value).ToString()));
                        }
                    }
                }
            }
            // Ancestors are gathered in idClasesAux and merged afterwards, so a kept class keeps
            // its whole path to the root visible. Example: a match in C whose parent is B under
            // root A adds B and A.
            idClasesAux.Clear();
            foreach (Guid item in idClases)
            {
                ClasesPadre(item);
            }

            foreach (Guid i in idClasesAux)
            {
                if (!idClases.Contains(i))
                {
                    idClases.Add(i);
                }
            }
            // The active node is deselected and deactivated when neither it nor any of its
            // IdSubNiveles is kept; for trees from CargarArbolNiveles those are direct children
            // only.
            if (treeNiveles.ActiveNode != null && treeNiveles.ActiveNode.Data != null && treeNiveles.ActiveNode.Data.GetType() == typeof(Nivel))
            {
                Nivel nivelSeleccionado = treeNiveles.ActiveNode.Data as Nivel;
                bool hijo = false;
                foreach (Guid id in nivelSeleccionado.IdSubNiveles)
                {
                    if (idClases.Contains(id))
                    {
                        hijo = true;
                        break;
                    }
                }
                if (!idClases.Contains((treeNiveles.ActiveNode.Data as Nivel).Id) && !hijo)
                {
                    treeNiveles.ActiveNode.IsSelected = false;
                    treeNiveles.ActiveNode.IsActive = false;
                }
            }
            if (cv != null)
            {
                // The predicate runs for root items only; a root passes when its id or one of its
                // IdSubNiveles is kept, and SetNodeVisibility then shows or collapses the nodes
                // under it. Assigning Filter makes the view re-evaluate its items.
                cv.Filter = item =>
                {
                    Nivel nodeItem = item as Nivel;
                    if (nodeItem is null)
                    {
                        return false;
                    }
                    bool parent = false;

                    if (idClases.Contains(nodeItem.Id))
                    {
                        parent = true;
                        SetNodeVisibility(nodeItem, idClases);
                    }
                    if (!parent)
                    {
                        foreach (Guid id in idClases)
                        {
                            if (nodeItem.IdSubNiveles.Contains(id))
                            {
                                parent = true;
                                SetNodeVisibility(nodeItem, idClases);
                                break;
                            }
                        }
                    }

                    return parent;
                };
            }
            numeroObjetosVista();
        }

        /// <summary>
        /// Sets each descendant of vitem Visible when its id is in idClases and Collapsed
        /// otherwise, recursing into collapsed nodes as well so their deeper state is reset too. A
        /// node whose IdSubNiveles list is empty ends the walk even if SubNivel has items.
        /// </summary>
        private void SetNodeVisibility(Nivel vitem, List<Guid> idClases)
        {
            if (vitem.IdSubNiveles.Count > 0)
            {
                foreach (Nivel subitem in vitem.SubNivel)
                {
                    if (idClases.Contains(subitem.Id))
                    {
                        subitem.Visibilidad = Visibility.Visible;
                    }
                    else
                    {
                        subitem.Visibilidad = Visibility.Collapsed;
                    }
                    SetNodeVisibility(subitem, idClases);
                }
            }
        }

        /// <summary>
        /// Adds to idClasesAux the parent of idItem, read from its row's IdSubNivel, and then that
        /// parent's ancestors. An id already collected is not followed again, so shared ancestors
        /// are walked once.
        /// </summary>
        private void ClasesPadre(Guid idItem)
        {
            List<Guid> idFamily = (from dr2 in dtNiveles.AsEnumerable().Where(row => row.Field<Guid>("Id") == (idItem))
                                   select dr2.Field<Guid>("IdSubNivel")).ToList();
            foreach (Guid t in idFamily)
            {
                if (!idClasesAux.Contains(t))
                {
                    idClasesAux.Add(t);
                    ClasesPadre(t);
                }
            }
        }

        /// <summary>
        /// Cambia la vista del arbol
        /// </summary>
        private void cambiarVista(XamDataTreeNode node, bool isExpanded)
        {
            // Sets the expansion of node and its whole subtree. The node matching currentNodeNivel
            // by both Id and Name is made active again and currentNodeNivel is pointed at this
            // node's Nivel, which is the current object after a reload.
            node.IsExpanded = isExpanded;
            Nivel nivel = node.Data as Nivel;
            if (currentNodeNivel != null && nivel.Id == currentNodeNivel.Id && nivel.Name == currentNodeNivel.Name)
            {
                limpiarFiltros = false;
                currentNodeNivel = nivel;
                node.IsActive = true;
            }
            if (node.HasChildren)
            {
                foreach (XamDataTreeNode item in node.Nodes)
                {
                    cambiarVista(item, isExpanded);
                }
            }
        }

        /// <summary>
        /// Searches the nodes depth-first for the class whose id text equals idClase and returns
        /// nodoDelArbol's result for it, or an empty string when none matches. The comparison is an
        /// exact string match against Guid.ToString(), which is lowercase with hyphens, so
        /// uppercase or brace-wrapped input never matches.
        /// </summary>
        public string obtenerRutaDelArbol(string idClase, XamDataTreeNodesCollection Nodes, bool carperta)
        {
            string rta = string.Empty;
            foreach (XamDataTreeNode item in Nodes)
            {
                if (string.IsNullOrEmpty(rta))
                {
                    if (item.Data.GetType() == typeof(Nivel))
                    {
                        Nivel nivel = item.Data as Nivel;
                        if (nivel.Id.ToString() == idClase)
                        {
                            rta = nodoDelArbol(item, carperta);
                            return rta;
                        }
                        else
                        {
                            if (item.HasChildren)
                            {
                                rta = obtenerRutaDelArbol(idClase, item.Nodes, carperta);
                            }
                        }
                    }
                }
                else
                {
                    // Once a nested search has produced a result, the remaining siblings are
                    // skipped.
                    break;
                }
            }
            return rta;
        }

        /// <summary>
        /// Collects the ids of expanded Nivel nodes across the tree into expandidos and returns
        /// that same list; children of collapsed nodes are visited too, so their state is kept. The
        /// selection handler passes this list to CargarArbolNiveles, which hands it to
        /// IsNodeToActivateOrExpand to restore expansion after a reload.
        /// </summary>
        private List<Guid> IsExpanded(XamDataTreeNodesCollection Nodes, List<Guid> expandidos)
        {
            foreach (XamDataTreeNode item in Nodes)
            {
                if (item.Data.GetType() == typeof(Nivel))
                {
                    Nivel nivel = item.Data as Nivel;
                    if (item.IsExpanded)
                    {
                        expandidos.Add(nivel.Id);
                    }
                    if (item.HasChildren)
                    {
                        expandidos = IsExpanded(item.Nodes, expandidos);
                    }
                }
            }
            return expandidos;
        }
    }
}
