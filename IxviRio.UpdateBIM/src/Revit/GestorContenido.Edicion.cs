/*
 * Edit and window handlers for the content manager. They create, rename and delete class nodes in
 * the level tree, start the upload or edit of a family item, delete items, and handle window
 * chrome such as dragging, maximizing and collapsing the tree panel. Tree changes are written
 * through cManageFamilyClass and cManageFamilyItem, then the tree is rebuilt with
 * CargarArbolNiveles, passing the expanded node ids from IsExpanded so the expansion state
 * survives the reload. New and edited items are staged in the shared fields
 * manageFamilyItemComunicacion and manageFamilyClassComunicacion, with cargaDirecta cleared,
 * before MakeRequest(RequestId.GetProjectInfo) carries the work on. The exiting edit handler sets
 * the canceled flag, and the exited handler reads it and then resets it together with
 * edicionClase.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using IxviRio.UpdateBIM.Auth.Wordpress;
using Infragistics.Controls.Editors;
using IxviRio.UpdateBIM.Core;
using Infragistics.Windows.DataPresenter;
using IxviRio.UpdateBIM.Manage.Model;
using Infragistics.Controls.Menus;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Shapes;
using Infragistics.Windows.Editors;
using static IxviRio.UpdateBIM.Core.Conexiones;
using static IxviRio.UpdateBIM.Core.Conversion;
using Path = System.IO.Path;
using RestSharp;
using System.Data;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    ///     Lógica de interacción para GestorContenido.xaml
    /// </summary>
    public partial class GestorContenido
    {
        /// <summary>
        /// Deletes the active tree node's classes and every item in them, after one confirmation.
        /// Nothing happens unless a ManageManufacturer is selected in cmbFabricante and the tree
        /// has an active node.
        /// </summary>
        private void btnDeleteClase_Click(object sender, RoutedEventArgs e)
        {
            if ((cmbFabricante.SelectedItem != null) && (cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer)) && (treeNiveles.ActiveNode != null))
            {                
                int cantidadNodos = 0;
                ManageManufacturer mf = (cmbFabricante.SelectedItem as ManageManufacturer);
                // The classes to delete are the ones DetalleGestor.GetSubClasses returns, starting
                // from the active node's class and an empty accumulator. They are grouped in lists
                // under integer keys, and both loops below walk every list.
                Dictionary<int, List<ManageFamilyClass>> Clases = DetalleGestor.GetSubClasses(GetClassFromNivel(mf.Id), new Dictionary<int, List<ManageFamilyClass>>());                
                List<ManageFamilyItem> idsItems = new List<ManageFamilyItem>();                
                List<ManageFamilyItem> manageFamilyItems = new List<ManageFamilyItem>();                
                if (Clases.Count > 0)
                { 
                    foreach (KeyValuePair<int, List<ManageFamilyClass>> listaClases in Clases)
                    {
                        foreach (ManageFamilyClass manageFamilyClass in listaClases.Value)
                        {
                            // cantidadNodos counts every class across all lists. For example,
                            // lists of 1 and 2 classes give 3, which is the directory count shown
                            // in the confirmation.
                            cantidadNodos++;
                            // Select hands back a list through the out parameter on each call, so
                            // each class's items are copied into idsItems before the next class is
                            // queried.
                            cManageFamilyItem.Select(out manageFamilyItems, manageFamilyClass.Id, manageFamilyClass.IdManufacturer, true, true, favouriteFamilies, Guid.Empty, null);
                            foreach (ManageFamilyItem item in manageFamilyItems)
                            {
                                idsItems.Add(item);
                            }

                        }

                    }
                }                
                // The counts are only read here. Nothing is deleted unless the user confirms, and
                // the prompt is shown even when both counts are zero.
                if (Mensajes.PreguntarOKCancel(string.Format(Idioma("Se van a eliminar {0} directorios que contienen {1} objetos. ¿Desea continuar?"), cantidadNodos.ToString(), idsItems.Count.ToString())))
                {

                    // Eliminar items
                    foreach (ManageFamilyItem item in idsItems)
                    {
                        // Items are deleted before any class, each with its own manufacturer and
                        // class id and the current user's id. The return value is not checked
                        // here.
                        cManageFamilyItem.Eliminar(item.IdItem, item.IdManufacturer, item.IdClase, User.id);
                    }
                    // Eliminar todas las clases y sublcases que sean
                    foreach (KeyValuePair<int, List<ManageFamilyClass>> listaClases in Clases)
                    {
                        foreach (ManageFamilyClass manageFamilyClass in listaClases.Value)
                        {
                            // A failed class delete shows an error but does not stop the loop, so
                            // the remaining classes are still tried and several failures give
                            // several messages.
                            if (!cManageFamilyClass.Eliminar(manageFamilyClass.Id))
                            {
                                Mensajes.MostrarError(Idioma("Se ha produccido un error al eliminar la clase."));
                            }
                            
                        }
                    }
                    // The expanded node ids are captured before limpiarControles runs. The tree is
                    // then reloaded with Guid.Empty as the node to select, and the item list, the
                    // MB usage and the object count are refreshed.
                    List<Guid> lNivelesExpandidos = IsExpanded(treeNiveles.Nodes, new List<Guid>());
                    limpiarControles();
                    CargarArbolNiveles(mf.Id.ToString(), Guid.Empty, lNivelesExpandidos);
                    cargarItems(mf, Guid.Empty, Guid.Empty);                    
                    EditCantidadMB(mf, true);
                    numeroObjetosVista();

                }
            }
        }

        /// <summary>
        /// Builds a ManageFamilyClass for the tree's active node under the given manufacturer. When
        /// there is no active item, or it is not a Nivel, the result keeps Id = Guid.Empty and
        /// default values, and callers receive it as is.
        /// </summary>
        private ManageFamilyClass GetClassFromNivel(Guid idFabricante)
        {            
            ManageFamilyClass nNivel = new ManageFamilyClass
            {
                Id = Guid.Empty
            };

            if ((treeNiveles.ActiveDataItem != null) && (treeNiveles.ActiveDataItem.GetType() == typeof(Nivel)))
            {
                Nivel n = (treeNiveles.ActiveDataItem as Nivel);
                nNivel.Id = n.Id;
                nNivel.Name = n.Name;
                nNivel.IdManufacturer = idFabricante;                
                // The false flag is passed as is to obtenerRutaDelArbol, which builds the node's
                // path from the current tree nodes.
                nNivel.RutaArbol = obtenerRutaDelArbol(nNivel.Id.ToString(), treeNiveles.Nodes,false);
                List<ManageFamilyClass> lstNivel = new List<ManageFamilyClass>();
                // A class id can come back in several rows. Only the first row whose
                // IdManufacturer matches supplies IdNivel and IdSubNivel, and if no row matches
                // both keep their defaults.
                cManageFamilyClass.Select(out lstNivel, nNivel.Id, false, false);

                if (lstNivel.Count > 0)
                {
                    foreach (ManageFamilyClass mfc in lstNivel)
                    {
                        if (mfc.IdManufacturer.Equals(idFabricante))
                        {
                            nNivel.IdNivel = mfc.IdNivel;
                            nNivel.IdSubNivel = mfc.IdSubNivel;
                            break;
                        }
                    }
                }
            }

            return nNivel;            
        }

        /// <summary>
        /// The hand cursor over the logo is undone by the MouseLeave handler below.
        /// </summary>
        private void logoIxvirio_MouseEnter(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Hand;
        }

        private void logoIxvirio_MouseLeave(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Records a cancelled edit so the NodeExitedEditMode handler, which runs after this one,
        /// skips saving. That handler also clears the flag.
        /// </summary>
        private void treeNiveles_NodeExitingEditMode(object sender, TreeExitEditingEventArgs e)
        {
            if (e.Cancel || e.EditingCanceled)
            {
                canceled = true;
            }
        }

        /// <summary>
        /// Saves only the name of a node that already exists. An empty name is ignored with no
        /// message. GetClassFromTree recomputes the level and parent, and the node's own Name and
        /// Id then override the built object.
        /// </summary>
        private void guardarNivel(Nivel nivel, XamDataTreeNode Node)
        {
            if (!string.IsNullOrEmpty(nivel.Name))
            {
                ManageFamilyClass manageFamilyClass = GetClassFromTree(Node, nivel);
                manageFamilyClass.Name = nivel.Name;
                manageFamilyClass.Id = nivel.Id;
                cManageFamilyClass.UpdateName(manageFamilyClass);
            }
        }

        /// <summary>
        /// Ends an inline edit of a tree node. Editing is switched off on the tree and on its first
        /// global layout straight away, and is switched back on only in the empty-name case, to
        /// force the user back into the editor.
        /// </summary>
        private void treeNiveles_NodeExitedEditMode(object sender, NodeEventArgs e)
        {
            Guid idNodo = Guid.Empty;
            treeNiveles.EditingSettings.AllowEditing = false;
            treeNiveles.GlobalNodeLayouts[0].EditingSettings.AllowEditing = false;
            Nivel n = (e.Node.Data as Nivel);
            if (!canceled)
            {
                // With an empty name the handler warns, reopens the same node for editing and
                // returns early, so canceled and edicionClase keep their values until a later
                // exit.
                if (string.IsNullOrEmpty(n.Name))
                {
                    Mensajes.MostrarAviso(Idioma("El nombre no puede estar vacío."));
                    treeNiveles.EditingSettings.AllowEditing = true;
                    treeNiveles.GlobalNodeLayouts[0].EditingSettings.AllowEditing = true;
                    treeNiveles.EnterEditMode(e.Node);
                    return;
                }

                // An Id of Guid.Empty marks a node that was added in the tree but not yet stored.
                // That node is inserted, and the id returned by Insertar becomes the node to
                // select after the reload. A stored node is only renamed and then reselected.
                if (n.Id != Guid.Empty)
                {
                    guardarNivel(n, e.Node);
                    idNodo = n.Id;
                    List<Guid> lNivelesExpandidos = IsExpanded(treeNiveles.Nodes, new List<Guid>());
                    CargarArbolNiveles((cmbFabricante.SelectedItem as ManageManufacturer).Id.ToString(), idNodo, lNivelesExpandidos);
                }
                else
                {
                    idNodo = cManageFamilyClass.Insertar(GetClassFromTree(e.Node, n), false);
                    List<Guid> lNivelesExpandidos = IsExpanded(treeNiveles.Nodes, new List<Guid>());
                    CargarArbolNiveles((cmbFabricante.SelectedItem as ManageManufacturer).Id.ToString(), idNodo, lNivelesExpandidos);
                }
            }
            else
            {                
                // On cancel nothing is saved, but the tree is still reloaded. The node to select
                // is the active node when it has data, otherwise the node that was being edited.
                if (e.Node.Data != null)
                {
                    idNodo = (e.Node.Data as Nivel).Id;
                }
                if ((e.Node.Data != null) && (treeNiveles.ActiveNode != null) && (treeNiveles.ActiveNode.Data != null))
                {
                    idNodo = (treeNiveles.ActiveNode.Data as Nivel).Id;
                }
                List<Guid> lNivelesExpandidos = IsExpanded(treeNiveles.Nodes, new List<Guid>());
                CargarArbolNiveles((cmbFabricante.SelectedItem as ManageManufacturer).Id.ToString(), idNodo, lNivelesExpandidos);
            }
            edicionClase = false;
            canceled = false;
        }

        /// <summary>
        /// Builds the class data for a tree node from its position. A root node gets IdNivel 1 and
        /// an empty IdSubNivel. Otherwise IdSubNivel is the parent's id and IdNivel counts the
        /// depth: a child of a root stays at 2, and a grandchild takes one loop step up and ends at
        /// 3. cmbFabricante must hold a ManageManufacturer here.
        /// </summary>
        private ManageFamilyClass GetClassFromTree(XamDataTreeNode node, Nivel nivel)
        {
            ManageFamilyClass familyClass = new ManageFamilyClass
            {
                IdManufacturer = (cmbFabricante.SelectedItem as ManageManufacturer).Id
            };
            if (node.Manager.ParentNode != null)
            {
                Nivel parent = node.Manager.ParentNode.Data as Nivel;
                XamDataTreeNode parentNode = node.Manager.ParentNode;
                familyClass.IdSubNivel = parent.Id;
                int contador = 2;
                while (parentNode.Manager.ParentNode != null)
                {
                    parentNode = parentNode.Manager.ParentNode;
                    contador++;
                }
                familyClass.IdNivel = contador;
            }
            else
            {
                familyClass.IdSubNivel = Guid.Empty;
                familyClass.IdNivel = 1;
            }
            familyClass.Name = nivel.Name;
            return familyClass;
        }

        /// <summary>
        /// Prepares the text box editor. A node with Id = Guid.Empty has its name cleared so typing
        /// starts from blank. The caret goes to the end of existing text, and the item, group and
        /// class buttons are disabled while the edit is open.
        /// </summary>
        private void treeNiveles_NodeEnteredEditMode(object sender, TreeEditingNodeEventArgs e)
        {
            if (e.Editor.GetType() == typeof(TextBox))
            {
                TextBox txtBox = e.Editor as TextBox;
                XamDataTreeNode node = e.Node;

                if (node.Data.GetType() == typeof(Nivel))
                {
                    Nivel nivel = node.Data as Nivel;
                    if (nivel.Id == Guid.Empty)
                    {
                        nivel.Name = string.Empty;                        
                    }
                }

                if ((txtBox.Text != null) && (!string.IsNullOrEmpty(txtBox.Text.ToString())))
                {
                    txtBox.SelectionStart = txtBox.Text.Length;
                }

                btnItem.IsEnabled = false;
                btnGroup.IsEnabled = false;
                btnClase.IsEnabled = false;
                btnEditarClase.IsEnabled = false;
                btnBorrarClase.IsEnabled = false;
            }
        }

        /// <summary>
        /// Starts uploading a new family into the active class. A fresh staging item with empty
        /// Types and Materials lists replaces whatever was staged before.
        /// </summary>
        private void btnNuevoItem_Click(object sender, RoutedEventArgs e)
        {
            manageFamilyItemComunicacion = new ManageFamilyItem()
            {
                Types = new List<ManageFamilyTypes>(),
                Materials = new List<ManageFamilyTypes>()
            };

            if ((cmbFabricante.SelectedItem != null) && (cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer)))
            {
                ManageManufacturer mf = (cmbFabricante.SelectedItem as ManageManufacturer);
                if (treeNiveles.ActiveDataItem != null)
                {
                    ManageFamilyClass nNivel = GetClassFromNivel(mf.Id);
                    manageFamilyItemComunicacion.IdManufacturer = mf.Id;

                    // Upload is refused only on a free-rate manufacturer (the string "true") whose
                    // known MB use has reached MBMax. For example, MB 500 with MBMax 500 blocks
                    // the upload, while an MB of null lets it through.
                    if ((mf.IsFreeRateMB == "true") && (mf.MB != null && mf.MB >= mf.MBMax))
                    {
                        Mensajes.MostrarAviso(Idioma("Ya ha ocupado el espacio máximo permitido, no puede crear nuevos objetos."));                        
                        return;
                    }

                    bool blCancel;

                    // AppCore.GetFilePath supplies the chosen file path, and DocumentName is its
                    // file name. The flow continues only when blCancel comes back true.
                    manageFamilyItemComunicacion.DocumentRuta = AppCore.GetFilePath(mf.Name.ToString(), versionNumber, out blCancel, false);
                    manageFamilyItemComunicacion.DocumentName = Path.GetFileName(manageFamilyItemComunicacion.DocumentRuta);

                    if (blCancel)
                    {                        
                        bool exist = false;
                        bool existIdData = false;
                        // Two name checks decide the prompts below. A name match without
                        // existIdData asks whether to upload a deleted family again. A name match
                        // on a group stops with a warning. A name match with existIdData asks
                        // whether to update. Answering No to either question returns.
                        exist = cManageFamilyItem.existeNombreFamilyItem(manageFamilyItemComunicacion, false);
                        existIdData = cManageFamilyItem.existeNombreFamilyItemIdData(manageFamilyItemComunicacion);                        
                        
                        if (exist == true & existIdData == false)
                        {
                            //existe un boleen con el mismo nombre que ha sido eliminado
                            if (Mensajes.PreguntarSiNo(Idioma("Una familia con el mismo nombre fue eliminada, ¿Deséa subirla de nuevo?")))
                            {

                            }
                            else
                            {
                                return;
                            }
                        }

                        // This runs before the group check, so it acts even if that check then
                        // stops the upload. It does nothing while IdItem is still Guid.Empty.
                        EstablecerUseTxtPorDefecto(manageFamilyItemComunicacion.IdItem);
                        if (exist == true & cManageFamilyItem.existeNombreFamilyItemYesgrupo(manageFamilyItemComunicacion) == true)
                        {
                            //es un gurpo
                            Mensajes.MostrarAviso(Idioma("Ya existe un Grupo con ese nombre. \nDebe usar el botón de editar grupo"));
                            return;
                        }

                        if (exist == true & existIdData == true)
                        {
                            //existe un boleen con el mismo nombre

                            if (Mensajes.PreguntarSiNo(Idioma("Ya existe una familia con el mismo nombre, ¿Deséa actualizarla?")))
                            {

                            }
                            else
                            {
                                return;
                            }
                        }
                        // The empty-path check comes only after the name checks, which have
                        // already run with this path.
                        if (manageFamilyItemComunicacion.DocumentRuta.Equals(""))
                        {
                            Mensajes.MostrarAviso(Idioma("No se ha seleccionado ningun elemento."));
                            return;
                        }
                        // A new upload stages the active class built from the tree, unlike
                        // editing, which stages null. With cargaDirecta false, the GetProjectInfo
                        // request continues the process.
                        manageFamilyClassComunicacion = nNivel;
                        
                        cargaDirecta = false;

                        MakeRequest(RequestId.GetProjectInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Sets UseTxt to 0 on the FamilyItem row with this id. Guid.Empty is skipped, so no row is
        /// updated for an item that is not stored yet.
        /// </summary>
        private void EstablecerUseTxtPorDefecto(Guid idItem)
        {
            if (idItem != Guid.Empty)
            {
                string sql = "UPDATE FamilyItem SET UseTxt = 0 WHERE Id = '" + idItem + "'";
                ConsultaSql(sql);                

            }
        }

        /// <summary>
        /// Opens an existing family for editing. Exactly one grid row must be selected and it must
        /// hold a ManageFamilyItem. Variables.ActualizandoFamilia is set to false both before and
        /// after.
        /// </summary>
        private void btnEditarItem_Click(object sender, RoutedEventArgs e)
        {
            Variables.ActualizandoFamilia = false;

            if ((cmbFabricante.SelectedItem != null) && (cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer)))
            {
                ManageManufacturer mf = (cmbFabricante.SelectedItem as ManageManufacturer);
                if (grdArchivos.SelectedItems.Count() == 1)
                {
                    DataRecord dataRecord = grdArchivos.SelectedItems.Records[0] as DataRecord;                        
                    if (dataRecord.DataItem.GetType() == typeof(ManageFamilyItem))
                    {                            
                        // The staged item is the grid row's own object, so the path changes below
                        // are made on that row's data item.
                        manageFamilyItemComunicacion = dataRecord.DataItem as ManageFamilyItem;                            
                                                        
                        if (manageFamilyItemComunicacion.IdItem != Guid.Empty)
                        {
                            manageFamilyItemComunicacion.DocumentRuta = System.IO.Path.GetTempPath();                                

                            // The file is fetched into the temp folder by its name without
                            // extension, IdData, a key of the form IdManufacturer_IdItem_MD5, and
                            // its extension.
                            FamilyInteractions.GetRfaFromBD(Path.GetFileNameWithoutExtension(manageFamilyItemComunicacion.DocumentName),
                                                            manageFamilyItemComunicacion.DocumentRuta,
                                                            manageFamilyItemComunicacion.IdData,
                                                            manageFamilyItemComunicacion.IdManufacturer + "_" +
                                                            manageFamilyItemComunicacion.IdItem.ToString() + "_" + manageFamilyItemComunicacion.MD5, 
                                                            Path.GetExtension(manageFamilyItemComunicacion.DocumentName));
                            // Path.GetTempPath ends with a directory separator, so appending
                            // DocumentName gives the full path of the downloaded file.
                            manageFamilyItemComunicacion.DocumentRuta += manageFamilyItemComunicacion.DocumentName;
                            manageFamilyClassComunicacion = null;                                

                            cargaDirecta = false;

                            MakeRequest(RequestId.GetProjectInfo);
                        }
                    }
                }
            }
            Variables.ActualizandoFamilia = false;
        }
        
        /// <summary>
        /// Deletes the single selected grid item after confirmation. If Eliminar reports failure,
        /// an info message is shown and the list, MB usage and object count are left unrefreshed.
        /// </summary>
        private void btnBorrarItem_Click(object sender, RoutedEventArgs e)
        {
            if ((cmbFabricante.SelectedItem != null) && (cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer)))
            {
                ManageManufacturer mf = (cmbFabricante.SelectedItem as ManageManufacturer);
                if (grdArchivos.SelectedItems.Count() == 1)
                {
                    DataRecord dataRecord = grdArchivos.SelectedItems.Records[0] as DataRecord;
                    if (dataRecord.DataItem.GetType() == typeof(ManageFamilyItem))
                    {
                        ManageFamilyItem manageFamilyItem = dataRecord.DataItem as ManageFamilyItem;
                        if (Mensajes.PreguntarOKCancel(Idioma("Esta seguro que desea eliminar la familia") + " '" + manageFamilyItem.ItemName + "'?"))
                        {
                            if (!cManageFamilyItem.Eliminar(manageFamilyItem.IdItem, manageFamilyItem.IdManufacturer, manageFamilyItem.IdClase, User.id))
                            {
                                Mensajes.MostrarInfo(Idioma("No se ha podido eliminar correctamente."));
                                return;
                            }
                            cargarItems(mf, Guid.Empty, Guid.Empty);                            
                            EditCantidadMB(mf, true);
                            numeroObjetosVista();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Left-pressing inside the top row drags the window, and a double click there toggles
        /// maximized and normal. The drag test uses row 0's declared height, the double-click test
        /// its rendered height.
        /// </summary>
        private void grdPrincipal_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point position = e.GetPosition(sender as UIElement);
                if (grdPrincipal != null && grdPrincipal.ActualWidth != 0 && grdPrincipal.ActualHeight != 0)
                {
                    if (position.Y < grdPrincipal.RowDefinitions[0].Height.Value)
                    {
                        DragMove();
                    }
                }
                if (e.ClickCount == 2 && grdPrincipal != null && grdPrincipal.ActualWidth != 0 && grdPrincipal.ActualHeight != 0 && position.Y < grdPrincipal.RowDefinitions[0].ActualHeight)
                {
                    WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                }
            }
        }

        private void grdPrincipal_MouseMove(object sender, MouseEventArgs e)
        {
            SetGridCursor(sender, e);
        }

        /// <summary>
        /// Shows the hand cursor over the same top-row region the drag uses, and the arrow anywhere
        /// else or before the grid has a size.
        /// </summary>
        private void SetGridCursor(object sender, MouseEventArgs e)
        {
            Point position = e.GetPosition(sender as UIElement);
            if (grdPrincipal != null && grdPrincipal.ActualWidth != 0 && grdPrincipal.ActualHeight != 0)
            {
                if (position.Y < grdPrincipal.RowDefinitions[0].Height.Value)
                {
                    Cursor = Cursors.Hand;
                    return;
                }
            }
            Cursor = Cursors.Arrow;
        }

        #region Ventana en grande, cerrar, etc...

        private void btnCerrar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnMaximizar_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
                return;
            }
            WindowState = WindowState.Maximized;
        }

        private void btnMinimizar_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// The help address goes through Idioma, so it can differ by language. UseShellExecute
        /// opens it with the system's default handler, and any failure shows the address in an
        /// error.
        /// </summary>
        private void btnAyuda_Click(object sender, RoutedEventArgs e)
        {
            string url = Idioma("https://help.example/docs/");

            try
            {                
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception)
            {
                Mensajes.MostrarError(Idioma("Could not open the link: ") + url);
            }
        }

        /// <summary>
        /// The panel counts as expanded only when column 0 is exactly 300 star. Any other width,
        /// including the 60-pixel collapsed one, leads to expanding.
        /// </summary>
        private void btnColapsar_Click(object sender, RoutedEventArgs e)
        {
            if (grdPrincipal.ColumnDefinitions[0].Width == new GridLength(300, GridUnitType.Star))
            {
                Colapsar(true);
            }
            else
            {
                Colapsar(false);
            }
        }

        /// <summary>
        /// Collapsing shrinks column 0 to 60 pixels and hides the tree, the class buttons, the
        /// manufacturer picker and the tabs. Expanding restores 300 star, the tree and the tabs,
        /// and shows the class buttons only when gestor is true. Admin buttons follow
        /// IsUserAdminManufacturer for the selected manufacturer or IsUserAdmin for the email.
        /// grdArchivos is resized in both cases.
        /// </summary>
        private void Colapsar(bool colapsar)
        {
            if (colapsar)
            {
                grdPrincipal.ColumnDefinitions[0].Width = new GridLength(60, GridUnitType.Pixel);
                treeNiveles.Visibility = Visibility.Hidden;
                btnClase.Visibility = Visibility.Hidden;
                btnClasePrincipal.Visibility = Visibility.Hidden;
                btnBorrarClase.Visibility = Visibility.Hidden;
                btnEditarClase.Visibility = Visibility.Hidden;
                btnNuevo.Visibility = Visibility.Hidden;
                cmbFabricante.Visibility = Visibility.Hidden;
                lblFabricante.Visibility = Visibility.Hidden;
                lblMisDocumentos.Visibility = Visibility.Hidden;
                xamTabControl1.Visibility = Visibility.Hidden;
                btnColapsar.ToolTip = Idioma("Despliega arbol de clases");
            }
            else
            {
                btnColapsar.ToolTip = Idioma("Colapsa arbol de clases");
                grdPrincipal.ColumnDefinitions[0].Width = new GridLength(300, GridUnitType.Star);
            treeNiveles.Visibility = Visibility.Visible;
                xamTabControl1.Visibility = Visibility.Visible;
                modificarBotonIdioma();
                if (gestor == true)
                {
                    btnClase.Visibility = Visibility.Visible;
                    btnClasePrincipal.Visibility = Visibility.Visible;
                    btnBorrarClase.Visibility = Visibility.Visible;
                    btnEditarClase.Visibility = Visibility.Visible;                    
                    cmbFabricante.Visibility= Visibility.Visible;
                    lblFabricante.Visibility = Visibility.Visible;
                }
                else
                {
                    cmbFabricante.Visibility = Visibility.Visible;
                    lblFabricante.Visibility = Visibility.Visible;
                    lblMisDocumentos.Visibility = Visibility.Hidden;
                }

                if ((cmbFabricante.SelectedItem != null) && (cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer)))
                {                    
                    if (cManageManufacturer.IsUserAdminManufacturer((cmbFabricante.SelectedItem as ManageManufacturer).Id, email) || cManageManufacturer.IsUserAdmin(email))
                    {
                        BotonesAdmin(true);
                    }
                    else
                    {
                        BotonesAdmin(false);
                    }
                }
            }
            SetGridWidth(grdArchivos);
        }
        #endregion
    }
}
