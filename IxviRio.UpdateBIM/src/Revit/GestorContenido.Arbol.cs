/*
 * Builds and filters the class tree beside the family grid in this window, and keeps the grid and
 * the tree in step. Class rows come from a DataTable whose IdSubNivel column holds each row's
 * parent id. They become nested Nivel objects, each carrying its children (SubNivel) and every
 * descendant id (IdSubNiveles). Selecting a tree node gathers that node's id and all its
 * descendant ids into idsClaseFiltro and filters the grid's IdClase field on them. Text filtering
 * works the other way: filtrar collects the class ids of matching grid records into idClases, adds
 * their ancestors, then filters the tree so only those classes and their paths show. While
 * scrolling, the grid handler loads thumbnails lazily and styles title cells, and
 * numeroObjetosVista writes the visible count and tree path into txtCantidad.
 */
using Infragistics.Controls.Menus;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Data;
using System.Windows.Media.Imaging;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Manage.Model;

namespace IxviRio.UpdateBIM.Revit
{
    public partial class GestorContenido : System.Windows.Window
    {
        /// <summary>
        /// Método para obtener las clases padre y clases padre de las clases padre por id.
        /// </summary>
        /// <param name="dtNiveles"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private IEnumerable<Nivel> GetNivelesHijos(System.Data.DataTable dtNiveles, Guid id)
        {
            // Rows whose IdSubNivel equals id are the children of id, and only children already in
            // idClases are kept. A child left out drops its whole branch. For each child kept,
            // SubNivel is built recursively the same way, while IdSubNiveles lists every
            // descendant id without the idClases check. Example: with B under A and C under B, all
            // in idClases, a call for A gives B with SubNivel [C] and IdSubNiveles [C].
            return (from row in dtNiveles.AsEnumerable().Where(r => r.Field<Guid>("IdSubNivel") == id).Select(dr => dr).ToList()
                    where idClases.Contains(row.Field<Guid>("Id"))
                    select new Nivel() { Name = row.Field<string>("Name"), Id = row.Field<Guid>("Id"), SubNivel = GetNivelesHijos(dtNiveles, row.Field<Guid>("Id")), IdSubNiveles = GetSubNiveles(dtNiveles, row.Field<Guid>("Id"), new List<Guid>()), Visibilidad = System.Windows.Visibility.Visible })
                  .ToList();
        }
        internal void CambioIdioma()
        {
            traduccionesContent();
        }
        /// <summary>
        /// Método para obtener los ids de las clases hijas por cada clase.
        /// </summary>
        /// <param name="dtNiveles"></param>
        /// <param name="id"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        private List<Guid> GetSubNiveles(System.Data.DataTable dtNiveles, Guid id, List<Guid> ids)
        {
            // Depth-first walk down the IdSubNivel links. Each child is appended before its own
            // descendants, so for A with children B and D, and C under B, the list becomes [B, C,
            // D] when the table holds B before D. The same ids list is filled in place by every
            // recursive call and then returned.
            foreach (Guid idHijo in dtNiveles.AsEnumerable().Where(row => row.Field<Guid>("IdSubNivel") == id).Select(dr => dr.Field<Guid>("Id")).ToList())
            {
                ids.Add(idHijo);
                GetSubNiveles(dtNiveles, idHijo, ids);
            }
            return ids;
        }
        /// <summary>
        /// Cargar las imagenes de las familias y los parámetros resaltados al hacer scroll.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void grdArchivos_CellsInViewChanged(object sender, CellsInViewChangedEventArgs e)
        {
            // One empty image is built per event and shared by every record that still needs a
            // thumbnail in this pass.
            AppCore appCore = new AppCore();
            var imagenVacia = appCore.ByteArrayToBitmapImage2(null, string.Empty);
            if (e.CurrentCellsInView.Count > 0)
            {
                for (int i = 0; i < e.CurrentCellsInView.Count; i++)
                {
                    if (e.CurrentCellsInView[i].Records.Count > 0)
                    {
                        // Walks every record inside every block of cells now in view, so only rows
                        // the user can see trigger thumbnail loading and styling.
                        for (int j = 0; j < e.CurrentCellsInView[i].Records.Count; j++)
                        {
                            DataRecord dataRecord = e.CurrentCellsInView[i].Records[j];
                            if (dataRecord != null)
                            {
                                if (dataRecord.Cells.Count > 0)
                                {
                                    // Linear search of manageFamilyItems for the item whose IdItem
                                    // equals the Guid in cell 1 of the record; cell 1 must hold a
                                    // Guid for the cast to succeed.
                                    foreach (ManageFamilyItem item in manageFamilyItems)
                                    {
                                        // A null IdImage is turned into Guid.Empty so the later
                                        // checks can treat both cases the same way.
                                        if (item.IdImage == null)
                                        {
                                            item.IdImage = Guid.Empty;
                                        }
                                        if (item.IdItem == (Guid)dataRecord.Cells[1].Value)
                                        {
                                            // An image with no StreamSource counts as not yet
                                            // loaded. The placeholder goes into the cell and the
                                            // item first, so that if no thumbnail is found the row
                                            // still shows the empty image.
                                            if (item.Image != null && item.Image.StreamSource == null)
                                            {
                                                dataRecord.Cells[0].Value = imagenVacia;
                                                item.Image = imagenVacia;
                                                BitmapImage miniatura = null;
                                                // The item's own IdImage takes precedence.
                                                // IdImageRevit is only used when IdImage is missing
                                                // or Guid.Empty.
                                                if (item.IdImage != null && (Guid)item.IdImage != Guid.Empty)
                                                {
                                                    miniatura = Consultas.getThumbnail((Guid)item.IdImage);
                                                }
                                                else if (item.IdImageRevit != null && (Guid)item.IdImageRevit != Guid.Empty)
                                                {
                                                    miniatura = Consultas.getThumbnail((Guid)item.IdImageRevit);
                                                }

                                                if (miniatura != null)
                                                {
                                                    dataRecord.Cells[0].Value = miniatura;
                                                    item.Image = miniatura;
                                                }
                                                // Once a thumbnail has been handled the search stops
                                                // for this record. The already-loaded branch below
                                                // does not break, so the search goes on after it.
                                                break;
                                            }
                                            else if (item.Image != null && item.Image.StreamSource != null)
                                            {
                                                // A thumbnail loaded earlier is written back into
                                                // the image cell from the item.
                                                dataRecord.Cells[0].Value = item.Image;
                                            }
                                        }
                                    }

                                    // Cell 6 holds the title. The presenter is null when that cell
                                    // has no visual element, and then no tooltip or style is
                                    // applied.
                                    Infragistics.Windows.DataPresenter.CellValuePresenter titleCellPresenter = CellValuePresenter.FromCell(dataRecord.Cells[6]);
                                    if (titleCellPresenter != null)
                                    {
                                        titleCellPresenter.ToolTip = dataRecord.Cells[6].Value.ToString();

                                        // Styles are chosen in order. noVersion applies when cell
                                        // 9 is a number above versionNumber (for example 5 against
                                        // 4). Otherwise noInstance applies when cells 10 and 19
                                        // are both false. Otherwise isGroup applies when cell 19
                                        // is true.
                                        if (dataRecord.Cells[9].Value != null && !string.IsNullOrEmpty(dataRecord.Cells[9].Value.ToString()) && Convert.ToInt32(dataRecord.Cells[9].Value.ToString()) > versionNumber)
                                        {
                                            System.Windows.Style style = (System.Windows.Style)this.Resources["noVersion"];
                                            titleCellPresenter.Style = style;
                                        }
                                        else if (dataRecord.Cells[10].Value != null && !string.IsNullOrEmpty(dataRecord.Cells[10].Value.ToString()) && !Convert.ToBoolean(dataRecord.Cells[10].Value.ToString()) && !Convert.ToBoolean(dataRecord.Cells[19].Value.ToString()))
                                        {
                                            System.Windows.Style style = (System.Windows.Style)this.Resources["noInstance"];
                                            titleCellPresenter.Style = style;
                                        }
                                        else if (dataRecord.Cells[19].Value != null && !string.IsNullOrEmpty(dataRecord.Cells[19].Value.ToString()) && Convert.ToBoolean(dataRecord.Cells[19].Value.ToString()))
                                        {
                                            System.Windows.Style style = (System.Windows.Style)this.Resources["isGroup"];
                                            titleCellPresenter.Style = style;
                                        }
                                        // In gestor mode an unpublished record (cell 12 false)
                                        // gets noPublished, which replaces any style set just
                                        // above.
                                        if (this.gestor == true)
                                        {
                                            if (dataRecord.Cells[12].Value != null && !string.IsNullOrEmpty(dataRecord.Cells[12].Value.ToString()) && !Convert.ToBoolean(dataRecord.Cells[12].Value.ToString()))
                                            {
                                                System.Windows.Style style = (System.Windows.Style)this.Resources["noPublished"];
                                                titleCellPresenter.Style = style;
                                            }
                                        }
                                    }
                                    // The image cell shows the same title tooltip as the title
                                    // cell.
                                    Infragistics.Windows.DataPresenter.CellValuePresenter titleCellPresenter2 = CellValuePresenter.FromCell(dataRecord.Cells[0]);
                                    if (titleCellPresenter2 != null)
                                    {
                                        titleCellPresenter2.ToolTip = dataRecord.Cells[6].Value.ToString();
                                    }
                                }
                            }
                        }
                    }
                }

                if (grdArchivos.SelectedItems != null)
                {
                    if (grdArchivos.SelectedItems.Records.Count > 0)
                    {
                        // mantenerSeleccioin asks for a single scroll to the first selected
                        // record. It is cleared first, so later scroll events do not pull the view
                        // back to the selection.
                        if (mantenerSeleccioin == true)
                        {
                            mantenerSeleccioin = false;
                            DataRecord selectedRecord = grdArchivos.SelectedItems.Records[0] as DataRecord;
                            if (!grdArchivos.GetRecordsInView(true).Contains(selectedRecord))
                            {
                                grdArchivos.BringRecordIntoView(selectedRecord);
                            }
                        }
                    }
                }
            }
            SetGridWidth(grdArchivos);
            CardView cardView = grdArchivos.View as CardView;
            if (cardView != null)
            {

                // The width of field 0, the image field, is used for the card size; a width of 0
                // skips resizing.
                double width = grdArchivos.FieldLayouts[0].Fields[0].CellWidthResolved;
                if (width != 0)
                {
                    // Cards are resized only when the grid has no ScrollInfo or its scroll owner
                    // has nothing to scroll vertically. The && binds tighter than ||.
                    if (grdArchivos.ScrollInfo == null || grdArchivos.ScrollInfo != null && grdArchivos.ScrollInfo.ScrollOwner.ScrollableHeight == 0)
                    {
                        // Card height is the title cell height plus the image cell height plus 4,
                        // and the width is the image width plus 4. Example: 20 + 100 + 4 gives
                        // 124.
                        cardView.ViewSettings.CardHeight = Convert.ToDouble(grdArchivos.FieldLayouts[0].Fields[6].CellHeightResolved.ToString()) + Convert.ToDouble(grdArchivos.FieldLayouts[0].Fields[0].CellHeightResolved.ToString()) + 4;
                        cardView.ViewSettings.CardWidth = width + 4;
                    }
                }
            }
        }
        /// <summary>
        /// Eventos al cambiar la selección en el treeNiveles.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeNiveles_SelectedNodesCollectionChanged(object sender, NodeSelectionEventArgs e)
        {                         
            // All editing buttons start disabled and are turned back on only when a node with data
            // is selected in gestor mode.
            btnItem.IsEnabled = false;
            btnGroup.IsEnabled = false;
            btnClase.IsEnabled = false;
            btnEditarClase.IsEnabled = false;
            btnBorrarClase.IsEnabled = false;

            // Only the first selected node is used; with no selection, node is null and the last
            // else branch clears the grid filter.
            XamDataTreeNode node = e.CurrentSelectedNodes.Count > 0 ? e.CurrentSelectedNodes[0] : null;
           
            if (node != null)
            {
                // A node without Data whose DataContext wraps a Nivel with a non-empty Id makes
                // the tree reload. The reload uses the manufacturer selected in cmbFabricante and
                // gets the ids of the nodes now expanded so it can open them again.
                if (node.Data == null && node.Control.DataContext != null)
                {
                    XamDataTreeNodeDataContext dataContext = node.Control.DataContext as XamDataTreeNodeDataContext;

                    if (dataContext.Data != null && dataContext.Data.GetType() == typeof(Nivel))
                    {
                        if (dataContext.Node != null)
                        {
                            if ((dataContext.Data as Nivel).Id != Guid.Empty)
                            {
                                List<Guid> expandidos = IsExpanded(treeNiveles.Nodes, new List<Guid>());
                                CargarArbolNiveles((cmbFabricante.SelectedItem as ManageManufacturer).Id.ToString(), (dataContext.Data as Nivel).Id, expandidos);
                            }
                        }
                    }
                }
                

                if (node.Data != null)
                {
                    if (gestor == true)
                    {
                        btnItem.IsEnabled = true;
                        btnGroup.IsEnabled = true;
                        btnClase.IsEnabled = true;
                        btnEditarClase.IsEnabled = true;
                        btnBorrarClase.IsEnabled = true;
                    }
                    // The filter list is rebuilt from scratch: the selected Nivel id first, then
                    // every descendant through ObtenerIds.
                    idsClaseFiltro.Clear();
                    node.IsExpanded = true;
                    if (node.Data.GetType() == typeof(Nivel))
                    {
                        Nivel data = node.Data as Nivel;
                        currentNodeNivel = data;
                        idsClaseFiltro.Add(data.Id);
                        if (data.SubNivel != null && data.SubNivel.Count() > 0)
                        {
                            foreach (Nivel item in data.SubNivel)
                            {
                                ObtenerIds(item);
                            }
                        }
                    }
                    if (idsClaseFiltro.Count > 0)
                    {
                        filtrado = true;
                        // The previous IdClase filter is removed before the new one is added.
                        grdArchivos.DataSource = manageFamilyItems;
                        RemoveGridFilter("IdClase");
                        // One Equals condition per collected id, joined with Or, so a record
                        // passes when its IdClase matches any of them. Selecting A with children B
                        // and C gives three conditions.
                        var filter = new RecordFilter { FieldName = "IdClase" };
                        foreach (Guid idClase in idsClaseFiltro)
                        {
                            var c = new ComparisonCondition(ComparisonOperator.Equals, idClase);
                            filter.Conditions.Add(c);
                        }
                        
                        filter.Conditions.LogicalOperator = LogicalOperator.Or;
                        grdArchivos.FieldLayouts[0].RecordFilters.Add(filter);
                    }
                    numeroObjetosVista();
                }
                else
                {
                    // A selected node without data clears the current class, but the grid filter
                    // already in place is kept.
                    currentNodeNivel = null;
                }
            }
            else
            {
                // With no node selected, the IdClase filter is removed and every item in
                // manageFamilyItems is shown again.
                currentNodeNivel = null;
                filtrado = false;
                grdArchivos.DataSource = manageFamilyItems;
                RemoveGridFilter("IdClase");
            }
            if (grdArchivos.ScrollInfo != null)
            {
                // The grid scrolls back to the top after every selection change.
                grdArchivos.ScrollInfo.SetVerticalOffset(0);
            }

            // These two calls run after every selection change, in every branch above.
            BuscarNuevosValoresParametrosPorCarpeta();

            cerrarMasInfoFamilia();
        }
        /// <summary>
        /// Obtener todos los ids de las clases relacionadas con la clase seleccionada en el treeNiveles.
        /// </summary>
        /// <param name="item">Nivel de la clase a obtener los ids.</param>
        private void ObtenerIds(Nivel item)
        {
            // Pre-order recursion that adds the node's id and then the ids of all its descendants
            // to idsClaseFiltro. Nodes built by GetNivelesHijos always carry a SubNivel list,
            // which may be empty.
            idsClaseFiltro.Add(item.Id);
            if (item.SubNivel.Count() > 0)
            {
                foreach (Nivel item2 in item.SubNivel)
                {
                    ObtenerIds(item2);
                }
            }
        }
        /// <summary>
        /// Filtrar por el texto introducido en el autocompletar de búsqueda por propiedad.      
        /// </summary>
        /// <param name="texts">Texto de autocompletar.</param>
        private void filtrar(List<string> texts)
        {
            // With text in txtFiltro, a record's class is added when its cell 16 text contains
            // every term, ignoring case. Example: the terms "mesa" and "roble" match "Mesa de
            // Roble". idClases is not cleared here, so ids already in it stay, and records whose
            // class is already listed are skipped.
            if (txtFiltro.Value != null && !string.IsNullOrEmpty(txtFiltro.Value.ToString()))
            {
                foreach (DataRecord record in grdArchivos.Records)
                {
                    string nombre = record.Cells[16].Value.ToString();
                    if (txtFiltro.Value != null && !idClases.Contains(Guid.Parse(record.Cells[2].Value.ToString())))
                    {
                        bool match = true;
                        foreach (string text in texts)
                        {
                            if (!nombre.ToUpper().Contains(text.ToUpper()))
                            {
                                match = false;
                                break;
                            }
                        }
                        if (match)
                        {
                            idClases.Add(Guid.Parse(record.Cells[2].Value.ToString()));
                        }
                    }
                }

            }
            else if (gestor == true)
            {
                // In gestor mode without text, every class in dtNiveles is listed, including those
                // with no records.
                idClases = dtNiveles.AsEnumerable().Select(row => row).Select(dr => dr.Field<Guid>("Id")).ToList();
            }
            else
            {
                // Otherwise every class that has at least one record in the grid is listed.
                foreach (DataRecord record in grdArchivos.Records)
                {
                    if (!idClases.Contains(Guid.Parse(record.Cells[2].Value.ToString())))
                    {
                        idClases.Add(Guid.Parse(record.Cells[2].Value.ToString()));
                    }
                }
            }
            // idClasesAux gets every ancestor of each listed class, and these are then merged into
            // idClases, so the tree can show the path down to each match.
            idClasesAux.Clear();
            foreach (Guid id in idClases)
            {
                ClasesPadre(id);
            }
            foreach (Guid id in idClasesAux)
            {
                if (!idClases.Contains(id))
                {
                    idClases.Add(id);
                }
            }
            // The active tree node is deselected and deactivated when neither it nor any of its
            // descendants is left in idClases.
            if (treeNiveles.ActiveNode != null && treeNiveles.ActiveNode.Data != null && treeNiveles.ActiveNode.Data.GetType() == typeof(Nivel))
            {
                Nivel level = treeNiveles.ActiveNode.Data as Nivel;
                bool isFind = false;
                foreach (Guid id in level.IdSubNiveles)
                {
                    if (idClases.Contains(id))
                    {
                        isFind = true;
                        break;
                    }
                }
                if (!idClases.Contains((treeNiveles.ActiveNode.Data as Nivel).Id) && isFind == false)
                {
                    treeNiveles.ActiveNode.IsSelected = false;
                    treeNiveles.ActiveNode.IsActive = false;
                }
            }
            // The predicate keeps a Nivel whose own id is in idClases or which has a descendant
            // there; anything that is not a Nivel is rejected. For a kept item, SetNodeVisibility
            // sets the visibility of its whole subtree. The lambda reads the idClases field
            // whenever it runs, not a copy.
            if (cv != null) cv.Filter = item => {
                Nivel vitem = item as Nivel;
                if (vitem == null) return false;
                bool isVisible = false;
                if (idClases.Contains(vitem.Id))
                {
                    isVisible = true;
                    SetNodeVisibility(vitem, idClases);
                } if (isVisible == false)
                {
                    foreach (Guid id in idClases)
                    {
                        if (vitem.IdSubNiveles.Contains(id))
                        {
                            isVisible = true;
                            SetNodeVisibility(vitem, idClases);
                            break;
                        }
                    }
                }

                return isVisible;
            };
            numeroObjetosVista();
        }
        /// <summary>
        /// Establecer la visibilidad de la clase según los ids por texto.
        /// </summary>
        /// <param name="vitem">Nivel de la clase.</param>
        /// <param name="idClases">Lista de Ids de clases a comprobar.</param>
        private void SetNodeVisibility(Nivel vitem, List<Guid> idClases)
        {
            // Each child's Visibilidad is set from its own membership in idClases only. filtrar
            // first adds every ancestor of a match, so a child on the way to a match is itself in
            // idClases and stays visible.
            if (vitem.IdSubNiveles.Count > 0)
            {
                foreach (Nivel item2 in vitem.SubNivel)
                {
                    if (idClases.Contains(item2.Id))
                    {
                        item2.Visibilidad = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        item2.Visibilidad = System.Windows.Visibility.Collapsed;
                    }
                    SetNodeVisibility(item2, idClases);
                }
            }
        }
        /// <summary>
        /// Mostrar las clases padre de las que se encuentran por texto.
        /// </summary>
        /// <param name="idItem">Id de la clase.</param>
        private void ClasesPadre(Guid idItem)
        {
            // Walks upward: the IdSubNivel of the row with this Id is its parent. The idClasesAux
            // check stops the walk at an ancestor already recorded, so shared ancestors are
            // visited once. Example: for C under B under A, ClasesPadre(C) adds B, then A, then
            // A's own IdSubNivel value.
            foreach (Guid idHijo in dtNiveles.AsEnumerable().Where(row => row.Field<Guid>("Id") == idItem).Select(dr => dr.Field<Guid>("IdSubNivel")).ToList())
            {
                if (!idClasesAux.Contains(idHijo))
                {
                    idClasesAux.Add(idHijo);
                    ClasesPadre(idHijo);
                }
            }
        }
        /// <summary>
        /// Cambiar las clases a mostrar por cada clase.
        /// </summary>
        /// <param name="node">Nodo seleccionado.</param>
        /// <param name="isExpanded">Si se muestran tooods los nodos hijos del nodo seleccionado.</param>
        private void cambiarVista(XamDataTreeNode node, bool isExpanded)
        {
            // Sets expansion on the node and its whole subtree. The node whose Nivel matches
            // currentNodeNivel by both Id and Name becomes active, and currentNodeNivel is pointed
            // at that node's own Nivel object.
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
        /// Obtener la ruta del árbol para una clase.
        /// </summary>
        /// <param name="idClase"></param>
        /// <param name="Nodes"></param>
        /// <returns></returns>
        public string obtenerRutaDelArbol(string idClase, XamDataTreeNodesCollection Nodes, bool carperta)
        {
            // Depth-first search by class id. When a nested call returns a path, the check at the
            // top of the loop ends it, and the path goes up unchanged. An empty string means the
            // id was not found. carperta is passed on to nodoDelArbol.
            string ruta = string.Empty;

            foreach (XamDataTreeNode item in Nodes)
            {
                if (!string.IsNullOrEmpty(ruta)) { break; }

                if (item.Data.GetType() == typeof(Nivel))
                {
                    if ((item.Data as Nivel).Id.ToString() == idClase)
                    {
                        ruta = nodoDelArbol(item, carperta);
                        return ruta;
                    }
                    else if (item.HasChildren) { ruta = obtenerRutaDelArbol(idClase, item.Nodes, carperta); }
                }
            }
            return ruta;
        }
        /// <summary>
        /// Obtener ids de clases desplegadas.
        /// </summary>
        /// <param name="Nodes"></param>
        /// <param name="expandidos"></param>
        /// <returns></returns>
        private List<Guid> IsExpanded(XamDataTreeNodesCollection Nodes, List<Guid> expandidos)
        {
            // Collects the ids of expanded Nivel nodes at every depth. It recurses into children
            // whether or not their parent is expanded. The same list is filled in place and
            // returned.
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
        /// <summary>
        /// Obtener clases padre desde el nodo del arbol.
        /// </summary>
        /// <param name="Nodes"></param>
        public void obtenerClasesPadreDesdeArbol(XamDataTreeNodesCollection Nodes)
        {
            // Finds the highest nodes whose id is in idClases and adds them with their ancestors.
            // A matching node's children are not searched, because of the else.
            foreach (XamDataTreeNode item in Nodes)
            {
                if (item.Data.GetType() == typeof(Nivel))
                {
                    Nivel nivel = item.Data as Nivel;
                    if (idClases.Contains(nivel.Id))
                    {
                        añadirClaseDesdeNodoDelArbol(item);
                    }
                    else if (item.HasChildren)
                    {
                        obtenerClasesPadreDesdeArbol(item.Nodes);
                    }
                }
            }
        }
        /// <summary>
        /// Añadir clase al abrir el gestor cuando hay un filtro por texto.
        /// </summary>
        /// <param name="node"></param>
        private void añadirClaseDesdeNodoDelArbol(XamDataTreeNode node)
        {
            // Adds the node's id, then climbs through Manager.ParentNode to the root adding each
            // ancestor Nivel id, without duplicates.
            if (node.Data.GetType() == typeof(Nivel))
            {
                Nivel nivel = node.Data as Nivel;
                if (!idClases.Contains(nivel.Id))
                {
                    idClases.Add(nivel.Id);
                }
            }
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
        /// Obtener la ruta del arbol de niveles.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private string nodoDelArbol(XamDataTreeNode node, bool carpeta)
        {
            // With carpeta, the path starts with Conexiones.FamilyFolder and the selected
            // manufacturer's name.
            string ruta = string.Empty;
            if (carpeta == true)
            {
                ManageManufacturer manufacturer = cmbFabricante.SelectedItem as ManageManufacturer;
                ruta = Conexiones.FamilyFolder + "\\" + manufacturer.Name;
            }
            List<string> nombresNiveles = new List<string>();
            if (node.Data.GetType() == typeof(Nivel))
            {
                Nivel nivel = node.Data as Nivel;
                nombresNiveles.Add(nivel.Name);
            }
            // Names are gathered from the node up to the root, so the loop below adds them in
            // reverse to read from root to node. Example: node B under root A with carpeta false
            // gives "\A\B".
            while (node.Manager.ParentNode != null)
            {
                node = node.Manager.ParentNode;
                if (node.Data.GetType() == typeof(Nivel))
                {
                    Nivel nivel = node.Data as Nivel;
                    nombresNiveles.Add(nivel.Name);
                }
            }
            for (int i = nombresNiveles.Count - 1; i > -1; i--)
            {
                ruta = ruta + "\\" + nombresNiveles[i];
            }
            return ruta;
        }
        /// <summary>
        /// Calcular el número de items que se muestran.
        /// </summary>
        /// <returns></returns>
        public int numeroObjetosVista()
        {
            int items = 0;
            foreach (DataRecord record in this.grdArchivos.Records)
            {
                // Records whose IsFilteredOut is false or null are counted as shown.
                if (record.IsFilteredOut != null && record.IsFilteredOut.GetType() == typeof(bool) && Convert.ToBoolean(record.IsFilteredOut) == false)
                {
                    items++;
                }
                else if (record.IsFilteredOut == null)
                {
                    items++;
                }
                else if (record.IsFilteredOut != null && record.IsFilteredOut.GetType() == typeof(bool) && Convert.ToBoolean(record.IsFilteredOut) == true)
                {
                    // A record hidden by the filter loses its selection and active state, so no
                    // hidden record stays selected.
                    if (record.IsSelected == true || record.IsActive == true)
                    {
                        record.IsSelected = false;
                        record.IsActive = false;
                    }
                }
            }
            txtCantidad.Text = Conversion.Idioma("Se muestran {0} archivos.").Replace("{0}", items.ToString());

            if (cmbFabricante.SelectedItem != null)
            {
                // When a manufacturer is selected, this text replaces the plain count with one
                // that also names the manufacturer.
                txtCantidad.Text = Conversion.Idioma("Se muestran {0} archivos de {1}").Replace("{0}", items.ToString()).Replace("{1}", (cmbFabricante.SelectedItem as ManageManufacturer).Name);
            }

            if (treeNiveles.ActiveDataItem != null && treeNiveles.ActiveDataItem.GetType() == typeof(Nivel))
            {
                Nivel level = treeNiveles.ActiveDataItem as Nivel;
                if (level.Id != Guid.Empty)
                {
                    // The active class's path is appended. Example: "\A\B" loses its leading
                    // backslash, splits into A and B, is joined as "A > B > ", and the last " > "
                    // is removed to give "A > B".
                    string result = obtenerRutaDelArbol(level.Id.ToString(), treeNiveles.Nodes, false);
                    if (!string.IsNullOrEmpty(result))
                    {
                        string[] ruta = result.Remove(0, 1).Split('\\');
                        string rutaFinal = string.Empty;
                        foreach (string item in ruta)
                        {
                            rutaFinal = rutaFinal + item + " > ";
                        }
                        txtCantidad.Text += Conversion.Idioma(" en la ruta: ") + rutaFinal.Remove(rutaFinal.LastIndexOf('>') - 1, 3).Replace('\\', '>');
                    }
                }
            }
            return items;
        }
    }
}
