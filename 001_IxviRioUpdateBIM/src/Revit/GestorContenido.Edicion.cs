/*
 * Manages editing of the selected manufacturer's class tree (treeNiveles) and of its family items
 * in grdArchivos. Every button handler first requires a ManageManufacturer selected in
 * cmbFabricante. Tree edits follow a fixed sequence: a button enables editing and calls
 * EnterEditMode, NodeEnteredEditMode prepares the editor, NodeExitingEditMode records a cancel in
 * the shared canceled flag, and NodeExitedEditMode then saves, inserts or reloads, restoring the
 * expanded nodes. New and edited items are handed on through the shared
 * manageFamilyItemComunicacion, manageFamilyClassComunicacion and cargaDirecta fields, followed by
 * MakeRequest(RequestId.GetProjectInfo).
 */
#define TRACE
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Manage.Model;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Infragistics.Collections;
using Infragistics.Controls.Editors;
using Infragistics.Controls.Menus;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Tiles;
using Microsoft.VisualBasic.FileIO;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace IxviRio.UpdateBIM.Revit
{
	public partial class GestorContenido
	{
		/// <summary>
		/// Recursively mirrors the Nivel hierarchy as folders under path, one directory per level
		/// named after it. For example, path "C:\x" with level "A" containing sub-level "B" yields
		/// C:\x\A and C:\x\A\B. Existing folders are left as they are, and an empty list creates
		/// nothing.
		/// </summary>
		private static void crearCarpetasNiveles(string path, List<Nivel> dataSource)
		{
			foreach (Nivel item in dataSource)
			{
				string text = path + "\\" + item.Name;
				if (!Directory.Exists(text))
				{
					Directory.CreateDirectory(text);
				}
				if (item.SubNivel.Count() > 0)
				{
					crearCarpetasNiveles(text, item.SubNivel.ToList());
				}
			}
		}

		/// <summary>
		/// Adds a placeholder child as the last child of the active node, then starts editing it.
		/// The node is stored only when editing ends, in treeNiveles_NodeExitedEditMode.
		/// </summary>
		private void btnClase_Click(object sender, RoutedEventArgs e)
		{
			if (cmbFabricante.SelectedItem != null && cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer) && treeNiveles.ActiveNode != null)
			{
				Nivel data = new Nivel
				{
					Name = "Nuevo Nodo Default"
				};
				XamDataTreeNode activeNode = treeNiveles.ActiveNode;
				// Passing activeNode.Nodes.Count as the index places the new node after its
				// existing siblings, using the parent's manager and layout.
				XamDataTreeNode xamDataTreeNode = new XamDataTreeNode(activeNode.Nodes.Count, activeNode.Manager, data, isLoadOnDemand: false, activeNode.NodeLayout);
				treeNiveles.ActiveNode.Nodes.Add(xamDataTreeNode);
				treeNiveles.ActiveNode = xamDataTreeNode;
				// Editing is enabled on both the tree and its first global layout only for this
				// edit; NodeExitedEditMode switches both off again.
				treeNiveles.EditingSettings.AllowEditing = true;
				treeNiveles.GlobalNodeLayouts[0].EditingSettings.AllowEditing = true;
				treeNiveles.EnterEditMode(treeNiveles.ActiveNode);
			}
		}

		/// <summary>
		/// Adds a placeholder root level. When the tree is empty, a new one-item list becomes the
		/// source. Otherwise the level is added only when the source is a CollectionView over a
		/// List&lt;Nivel&gt;, and the new node is the last root.
		/// </summary>
		private void btnClasePrincipal_Click(object sender, RoutedEventArgs e)
		{
			if (cmbFabricante.SelectedItem == null || cmbFabricante.SelectedItem.GetType() != typeof(ManageManufacturer))
			{
				return;
			}
			XamDataTreeNode xamDataTreeNode = null;
			Nivel nivel = new Nivel
			{
				Name = "Nuevo Nodo Default"
			};
			if (treeNiveles.Nodes.Count == 0)
			{
				List<Nivel> niveles = new List<Nivel> { nivel };
				treeNiveles.ItemsSource = new CollectionView(niveles);
				xamDataTreeNode = treeNiveles.Nodes[0];
			}
			else if (treeNiveles.ItemsSource.GetType() == typeof(CollectionView))
			{
				if (treeNiveles.ItemsSource is CollectionView collectionView && collectionView.SourceCollection.GetType() == typeof(List<Nivel>))
				{
					List<Nivel> list = collectionView.SourceCollection as List<Nivel>;
					// The new item is appended to the existing list, but the tree is only
					// refreshed once a new CollectionView is assigned below.
					list.Add(nivel);
					// Expanded node ids are captured before the source is replaced, because
					// reassigning ItemsSource rebuilds every node, and they are applied again to
					// the new roots in the loop.
					List<Guid> nodosExpandidos = IsExpanded(treeNiveles.Nodes, new List<Guid>());
					treeNiveles.ItemsSource = new CollectionView(list);
					foreach (XamDataTreeNode node in treeNiveles.Nodes)
					{
						IsNodeToActivateOrExpand(node, Guid.Empty, nodosExpandidos);
					}
					xamDataTreeNode = treeNiveles.Nodes[treeNiveles.Nodes.Count - 1];
				}
			}
			treeNiveles.ActiveNode = xamDataTreeNode;
			treeNiveles.EditingSettings.AllowEditing = true;
			treeNiveles.GlobalNodeLayouts[0].EditingSettings.AllowEditing = true;
			treeNiveles.EnterEditMode(treeNiveles.ActiveNode);
		}

		private void btnEditClase_Click(object sender, RoutedEventArgs e)
		{
			if (cmbFabricante.SelectedItem != null && cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer) && treeNiveles.ActiveNode != null)
			{
				treeNiveles.EditingSettings.AllowEditing = true;
				treeNiveles.GlobalNodeLayouts[0].EditingSettings.AllowEditing = true;
				treeNiveles.EnterEditMode(treeNiveles.ActiveNode);
				edicionClase = true;
			}
		}

		/// <summary>
		/// Deletes the class subtree under the active node along with all of its family items,
		/// after a confirmation that shows both counts. Items are deleted before classes. A class
		/// that fails to delete shows an error but does not stop the loop. On confirmation, the
		/// tree, the item list, the MB usage and the object count are always reloaded.
		/// </summary>
		private void btnDeleteClase_Click(object sender, RoutedEventArgs e)
		{
			if (cmbFabricante.SelectedItem != null && cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer) && treeNiveles.ActiveNode != null)
			{
				int totalClases = 0;
				ManageManufacturer manageManufacturer = cmbFabricante.SelectedItem as ManageManufacturer;
				ManageFamilyClass classFromNivel = GetClassFromNivel(manageManufacturer.Id);
				// GetSubClasses returns the classes to delete, grouped under int keys; every class
				// in every group is counted and searched for items.
				Dictionary<int, List<ManageFamilyClass>> dictionary = DetalleGestor.GetSubClasses(classFromNivel, new Dictionary<int, List<ManageFamilyClass>>());
				List<ManageFamilyItem> itemsBorrar = new List<ManageFamilyItem>();
				List<ManageFamilyItem> items = new List<ManageFamilyItem>();
				if (dictionary.Count > 0)
				{
					foreach (KeyValuePair<int, List<ManageFamilyClass>> entrada in dictionary)
					{
						foreach (ManageFamilyClass subClase in entrada.Value)
						{
							totalClases++;
							// The out parameter replaces items on each call, so each subclass's
							// items are copied into itemsBorrar to build up the full list.
							Repositories.cManageFamilyItem.Select(out items, subClase.Id, subClase.IdManufacturer, true, true, favouriteFamilies, Guid.Empty, null);
							foreach (ManageFamilyItem familyItem in items)
							{
								itemsBorrar.Add(familyItem);
							}
						}
					}
				}
				if (Mensajes.PreguntarOKCancel(string.Format(Conversion.Idioma("Se van a eliminar {0} directorios que contienen {1} objetos. ¿Desea continuar?"), totalClases, itemsBorrar.Count)))
				{
					foreach (ManageFamilyItem itemBorrar in itemsBorrar)
					{
						Repositories.cManageFamilyItem.Eliminar(itemBorrar.IdItem, itemBorrar.IdManufacturer, itemBorrar.IdClase, Auth.Wordpress.User.id);
					}
					foreach (KeyValuePair<int, List<ManageFamilyClass>> entradaBorrar in dictionary)
					{
						foreach (ManageFamilyClass claseBorrar in entradaBorrar.Value)
						{
							if (!Repositories.cManageFamilyClass.Eliminar(claseBorrar.Id))
							{
								Mensajes.MostrarError(Conversion.Idioma("Se ha produccido un error al eliminar la clase."));
							}
						}
					}
					// Expansion is recorded before limpiarControles so the reloaded tree can
					// reopen the same branches.
					List<Guid> nodosExpandidos = IsExpanded(treeNiveles.Nodes, new List<Guid>());
					limpiarControles();
					CargarArbolNiveles(manageManufacturer.Id.ToString(), Guid.Empty, nodosExpandidos);
					cargarItems(manageManufacturer, Guid.Empty, Guid.Empty);
					EditCantidadMB(manageManufacturer, subir: true);
					numeroObjetosVista();
				}
			}
		}

		/// <summary>
		/// Builds a ManageFamilyClass for the active tree item. When no Nivel is active, it returns
		/// an instance whose Id is Guid.Empty. Otherwise it copies the id, name and tree path, and
		/// takes IdNivel and IdSubNivel from the first stored row with this id that belongs to
		/// idFabricante; if there is no such row, those stay at their defaults.
		/// </summary>
		private ManageFamilyClass GetClassFromNivel(Guid idFabricante)
		{
			ManageFamilyClass manageFamilyClass = new ManageFamilyClass
			{
				Id = Guid.Empty
			};
			if (treeNiveles.ActiveDataItem != null && treeNiveles.ActiveDataItem.GetType() == typeof(Nivel))
			{
				Nivel nivel = treeNiveles.ActiveDataItem as Nivel;
				manageFamilyClass.Id = nivel.Id;
				manageFamilyClass.Name = nivel.Name;
				manageFamilyClass.IdManufacturer = idFabricante;
				manageFamilyClass.RutaArbol = obtenerRutaDelArbol(manageFamilyClass.Id.ToString(), treeNiveles.Nodes);
				List<ManageFamilyClass> items = new List<ManageFamilyClass>();
				Repositories.cManageFamilyClass.Select(out items, manageFamilyClass.Id, select: false, chequeoFabricante: false);
				if (items.Count > 0)
				{
					foreach (ManageFamilyClass item in items)
					{
						if (item.IdManufacturer.Equals(idFabricante))
						{
							manageFamilyClass.IdNivel = item.IdNivel;
							manageFamilyClass.IdSubNivel = item.IdSubNivel;
							break;
						}
					}
				}
			}
			return manageFamilyClass;
		}

		private void logoIxvirio_MouseEnter(object sender, MouseEventArgs e)
		{
			Cursor = Cursors.Hand;
		}

		private void logoIxvirio_MouseLeave(object sender, MouseEventArgs e)
		{
			Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Only records the cancel here; the flag is read and cleared in
		/// treeNiveles_NodeExitedEditMode, which runs afterwards.
		/// </summary>
		private void treeNiveles_NodeExitingEditMode(object sender, TreeExitEditingEventArgs e)
		{
			if (e.Cancel || e.EditingCanceled)
			{
				canceled = true;
			}
		}

		/// <summary>
		/// Renames an existing class; an empty name is ignored. The parent and depth come from
		/// GetClassFromTree, but the Id is taken from the level itself.
		/// </summary>
		private void guardarNivel(Nivel nivel, XamDataTreeNode Node)
		{
			if (!string.IsNullOrEmpty(nivel.Name))
			{
				ManageFamilyClass classFromTree = GetClassFromTree(Node, nivel);
				classFromTree.Name = nivel.Name;
				classFromTree.Id = nivel.Id;
				Repositories.cManageFamilyClass.UpdateName(classFromTree);
			}
		}

		/// <summary>
		/// Finishes a tree edit. When it was canceled, the tree reloads and selects the active
		/// node's id, falling back to the edited node's id. An empty name shows a warning and
		/// reopens the editor on the same node without clearing the flags. A level with an Id is
		/// renamed; one without is inserted, and the returned id is selected after the reload.
		/// </summary>
		private void treeNiveles_NodeExitedEditMode(object sender, NodeEventArgs e)
		{
			Guid id = Guid.Empty;
			// Editing is switched off first, so the tree only becomes editable again through the
			// buttons or the empty-name retry below.
			treeNiveles.EditingSettings.AllowEditing = false;
			treeNiveles.GlobalNodeLayouts[0].EditingSettings.AllowEditing = false;
			Nivel nivel = e.Node.Data as Nivel;
			if (canceled)
			{
				if (e.Node.Data != null)
				{
					id = (e.Node.Data as Nivel).Id;
				}
				if (e.Node.Data != null && treeNiveles.ActiveNode != null && treeNiveles.ActiveNode.Data != null)
				{
					id = (treeNiveles.ActiveNode.Data as Nivel).Id;
				}
				List<Guid> nodesExpanded = IsExpanded(treeNiveles.Nodes, new List<Guid>());
				CargarArbolNiveles((cmbFabricante.SelectedItem as ManageManufacturer).Id.ToString(), id, nodesExpanded);
			}
			else
			{
				if (string.IsNullOrEmpty(nivel.Name))
				{
					Mensajes.MostrarAviso(Conversion.Idioma("El nombre no puede estar vacío."));
					treeNiveles.EditingSettings.AllowEditing = true;
					treeNiveles.GlobalNodeLayouts[0].EditingSettings.AllowEditing = true;
					treeNiveles.EnterEditMode(e.Node);
					return;
				}
				if (nivel.Id != Guid.Empty)
				{
					guardarNivel(nivel, e.Node);
					id = nivel.Id;
					List<Guid> nodesExpanded2 = IsExpanded(treeNiveles.Nodes, new List<Guid>());
					CargarArbolNiveles((cmbFabricante.SelectedItem as ManageManufacturer).Id.ToString(), id, nodesExpanded2);
				}
				else
				{
					ManageFamilyClass classFromTree = GetClassFromTree(e.Node, nivel);
					id = Repositories.cManageFamilyClass.Insertar(classFromTree, updateArbol: false);
					List<Guid> nodesExpanded3 = IsExpanded(treeNiveles.Nodes, new List<Guid>());
					CargarArbolNiveles((cmbFabricante.SelectedItem as ManageManufacturer).Id.ToString(), id, nodesExpanded3);
				}
			}
			edicionClase = false;
			canceled = false;
		}

		/// <summary>
		/// Derives the class's position from the node's ancestors. IdSubNivel is the immediate
		/// parent's Id, or Guid.Empty for a root. IdNivel is 1 for a root and 2 for a child of a
		/// root, plus one for each further ancestor. For example, node N under P under root R
		/// starts at 2; P has a parent, so the count becomes 3; R has none, so IdNivel is 3.
		/// </summary>
		private ManageFamilyClass GetClassFromTree(XamDataTreeNode node, Nivel nivel)
		{
			ManageFamilyClass manageFamilyClass = new ManageFamilyClass
			{
				IdManufacturer = (cmbFabricante.SelectedItem as ManageManufacturer).Id
			};
			if (node.Manager.ParentNode != null)
			{
				Nivel nivelPadre = node.Manager.ParentNode.Data as Nivel;
				XamDataTreeNode parentNode = node.Manager.ParentNode;
				manageFamilyClass.IdSubNivel = nivelPadre.Id;
				int num = 2;
				for (; parentNode.Manager.ParentNode != null; parentNode = parentNode.Manager.ParentNode)
				{
					num++;
				}
				manageFamilyClass.IdNivel = num;
			}
			else
			{
				manageFamilyClass.IdSubNivel = Guid.Empty;
				manageFamilyClass.IdNivel = 1;
			}
			manageFamilyClass.Name = nivel.Name;
			return manageFamilyClass;
		}

		/// <summary>
		/// Applies only to TextBox editors. For a Nivel whose Id is still Guid.Empty (not yet
		/// saved), the placeholder name is cleared so the user types the name from scratch. For
		/// other text, the caret is moved to the end. The item and class buttons are disabled while
		/// the editor is open.
		/// </summary>
		private void treeNiveles_NodeEnteredEditMode(object sender, TreeEditingNodeEventArgs e)
		{
			if (e.Editor.GetType() == typeof(System.Windows.Controls.TextBox))
			{
				if (e.Editor is System.Windows.Controls.TextBox textBox)
				{
					XamDataTreeNode node = e.Node;
					if (node.Data.GetType() == typeof(Nivel) && node.Data is Nivel nivel && nivel.Id == Guid.Empty)
					{
						nivel.Name = string.Empty;
					}
					if (textBox.Text != null && !string.IsNullOrEmpty(textBox.Text.ToString()))
					{
						textBox.SelectionStart = textBox.Text.Length;
					}
				}
				btnItem.IsEnabled = false;
				btnGroup.IsEnabled = false;
				btnClase.IsEnabled = false;
				btnEditarClase.IsEnabled = false;
				btnBorrarClase.IsEnabled = false;
			}
		}

		private void btnNuevoItem_Click(object sender, RoutedEventArgs e)
		{
			// The shared item is reset before any checks, so even an early return leaves no values
			// from a previous operation.
			manageFamilyItemComunicacion = new ManageFamilyItem
			{
				Types = new List<ManageFamilyTypes>(),
				Materials = new List<ManageFamilyTypes>()
			};
			if (cmbFabricante.SelectedItem == null || cmbFabricante.SelectedItem.GetType() != typeof(ManageManufacturer))
			{
				return;
			}
			ManageManufacturer manageManufacturer = cmbFabricante.SelectedItem as ManageManufacturer;
			if (treeNiveles.ActiveDataItem != null)
			{
				ManageFamilyClass classFromNivel = GetClassFromNivel(manageManufacturer.Id);
				manageFamilyItemComunicacion.IdManufacturer = manageManufacturer.Id;
				// Uploads are blocked for a manufacturer whose IsFreeRateMB string is "true" and
				// whose used MB has reached MBMax; when MB has no value the check does not apply.
				if (manageManufacturer.IsFreeRateMB == "true" && manageManufacturer.MB.HasValue && manageManufacturer.MB >= manageManufacturer.MBMax)
				{
					Mensajes.MostrarAviso(Conversion.Idioma("Ya ha ocupado el espacio máximo permitido, no puede crear nuevos objetos."));
					return;
				}
				manageFamilyItemComunicacion.DocumentRuta = AppCore.GetFilePath(manageManufacturer.Name.ToString(), versionNumber, out var rutaOk);
				manageFamilyItemComunicacion.DocumentName = Path.GetFileName(manageFamilyItemComunicacion.DocumentRuta);
				if (rutaOk)
				{
					// existeNombre matches the name; existeIdData also requires stored file data.
					// A name without data is treated as a deleted family, and the user may decline
					// to re-upload it.
					bool existeNombre = Repositories.cManageFamilyItem.existeNombreFamilyItem(manageFamilyItemComunicacion);
					bool existeIdData = Repositories.cManageFamilyItem.existeNombreFamilyItemIdData(manageFamilyItemComunicacion);
					if (existeNombre && !existeIdData && !Mensajes.PreguntarSiNo(Conversion.Idioma("Una familia con el mismo nombre fue eliminada, ¿Deséa subirla de nuevo?")))
					{
						return;
					}
					EstablecerUseTxtPorDefecto(manageFamilyItemComunicacion.IdItem);
					// Worked cases: new name, proceed; name without data that the user agreed to
					// re-upload, proceed without a second question; name with data, ask whether to
					// update. A matching group always stops with a warning.
					if (existeNombre && Repositories.cManageFamilyItem.existeNombreFamilyItemYesgrupo(manageFamilyItemComunicacion))
					{
						Mensajes.MostrarAviso(Conversion.Idioma("Ya existe un Grupo con ese nombre. \nDebe usar el botón de editar grupo"));
					}
					else if (!existeNombre || !existeIdData || Mensajes.PreguntarSiNo(Conversion.Idioma("Ya existe una familia con el mismo nombre, ¿Deséa actualizarla?")))
					{
						if (manageFamilyItemComunicacion.DocumentRuta.Equals(""))
						{
							Mensajes.MostrarAviso(Conversion.Idioma("No se ha seleccionado ningun elemento."));
							return;
						}
						// The class from the active tree node goes with the request, whereas
						// btnEditarItem_Click sends null here.
						manageFamilyClassComunicacion = classFromNivel;
						cargaDirecta = false;
						MakeRequest(RequestId.GetProjectInfo);
					}
				}
			}
		}

		/// <summary>
		/// Sets UseTxt to 0 for the FamilyItem row with this id; Guid.Empty is skipped.
		/// </summary>
		private void EstablecerUseTxtPorDefecto(Guid idItem)
		{
			if (!(idItem == Guid.Empty))
			{
				string strConsulta = "UPDATE FamilyItem SET UseTxt = 0 WHERE Id = '" + idItem.ToString() + "'";
				Conexiones.ConsultaSql(strConsulta);
			}
		}

		/// <summary>
		/// Opens the single selected family for editing. It downloads the stored file into the temp
		/// folder, using a key of manufacturer, item and MD5, and then sends the request.
		/// Variables.ActualizandoFamilia is set to false on every exit.
		/// </summary>
		private void btnEditarItem_Click(object sender, RoutedEventArgs e)
		{
			Variables.ActualizandoFamilia = false;
			if (cmbFabricante.SelectedItem == null || cmbFabricante.SelectedItem.GetType() != typeof(ManageManufacturer))
			{
				Variables.ActualizandoFamilia = false;
				return;
			}
			if (grdArchivos.SelectedItems.Count() == 1)
			{
				DataRecord dataRecord = grdArchivos.SelectedItems.Records[0] as DataRecord;
				if (dataRecord.DataItem.GetType() == typeof(ManageFamilyItem))
				{
					manageFamilyItemComunicacion = dataRecord.DataItem as ManageFamilyItem;
					if (!(manageFamilyItemComunicacion.IdItem == Guid.Empty))
					{
						manageFamilyItemComunicacion.DocumentRuta = Path.GetTempPath();
						FamilyInteractions.GetRfaFromBD(Path.GetFileNameWithoutExtension(manageFamilyItemComunicacion.DocumentName), manageFamilyItemComunicacion.DocumentRuta, manageFamilyItemComunicacion.IdData, manageFamilyItemComunicacion.IdManufacturer.ToString() + "_" + manageFamilyItemComunicacion.IdItem.ToString() + "_" + manageFamilyItemComunicacion.MD5, Path.GetExtension(manageFamilyItemComunicacion.DocumentName));
						// Path.GetTempPath ends with a directory separator, so appending the
						// document name produces the full file path.
						manageFamilyItemComunicacion.DocumentRuta += manageFamilyItemComunicacion.DocumentName;
						manageFamilyClassComunicacion = null;
						cargaDirecta = false;
						MakeRequest(RequestId.GetProjectInfo);
					}
				}
			}
			Variables.ActualizandoFamilia = false;
		}

		/// <summary>
		/// Deletes the single selected family after confirmation, recording the current user's id.
		/// A failed delete shows a message and returns without refreshing; a successful one reloads
		/// the items, the MB usage and the object count.
		/// </summary>
		private void btnBorrarItem_Click(object sender, RoutedEventArgs e)
		{
			if (cmbFabricante.SelectedItem == null || cmbFabricante.SelectedItem.GetType() != typeof(ManageManufacturer))
			{
				return;
			}
			ManageManufacturer manageManufacturer = cmbFabricante.SelectedItem as ManageManufacturer;
			if (grdArchivos.SelectedItems.Count() == 1)
			{
				DataRecord dataRecord = grdArchivos.SelectedItems.Records[0] as DataRecord;
				if (dataRecord.DataItem.GetType() == typeof(ManageFamilyItem))
				{
					ManageFamilyItem manageFamilyItem = dataRecord.DataItem as ManageFamilyItem;
					if (Mensajes.PreguntarOKCancel(Conversion.Idioma("Esta seguro que desea eliminar la familia") + " '" + manageFamilyItem.ItemName + "'?"))
					{
						bool eliminado = Repositories.cManageFamilyItem.Eliminar(manageFamilyItem.IdItem, manageFamilyItem.IdManufacturer, manageFamilyItem.IdClase, Auth.Wordpress.User.id);
						if (!eliminado)
						{
							Mensajes.MostrarInfo(Conversion.Idioma("No se ha podido eliminar correctamente."));
							return;
						}
						cargarItems(manageManufacturer, Guid.Empty, Guid.Empty);
						EditCantidadMB(manageManufacturer, subir: true);
						numeroObjetosVista();
					}
				}
			}
		}
	}
}
