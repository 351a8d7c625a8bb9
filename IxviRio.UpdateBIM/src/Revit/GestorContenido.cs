/*
 * Event handlers for the family content window: they keep the level tree in sync, open family
 * detail forms and the portal page, switch the grid sort, and build parameter searches whose
 * results filter the item grid. Insert and group actions fill the shared
 * manageFamilyItemComunicacion field and then call MakeRequest with a RequestId, so that field
 * must be set before each request is raised. The parameter search keeps its state in three places:
 * the anyadirParametro flag, the parameters request object and the lstParametrosManufacturer pool.
 * Cards are moved between GridParametros and that pool, and every change re-posts the parameters
 * and rebuilds the grid's IdItem record filter.
 */
using System;
using System.Windows;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using Autodesk.Revit.UI;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using System.Collections.Generic;
using IxviRio.UpdateBIM.Manage.Model;
using System.Windows.Input;
using Infragistics.Controls.Menus;
using Infragistics.Windows.DataPresenter.Events;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.IO;
using System.Diagnostics;
using RestSharp;
using Newtonsoft.Json;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.Selection;
using Infragistics.Controls.Editors;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using System.Windows.Controls;
using System.Collections;
using System.Windows.Documents;
using WinForms = System.Windows.Forms;

namespace IxviRio.UpdateBIM.Revit
{
	public partial class GestorContenido : Window
	{
		/// <summary>
		/// Búsqueda recursiva que selecciona y activa el nodo en cuestion proveniente del arbol de revit, para mantener una sincronía entre ambas vistas
		/// </summary>
		/// <param name="node"></param>
		private void SelectAndActivateNode(XamDataTreeNode node)
		{
			// Only nodes whose Data is exactly a Nivel are compared, against the Id of the first
			// item selected in treeNiveles. Recursion does not stop at a match, so every matching
			// node in the subtree is activated, selected and expanded.
			if (node.Data != null && node.Data.GetType() == typeof(Nivel))
				if(((node.Data as Nivel).Id == (treeNiveles.SelectedDataItems[0] as Nivel).Id))
				{
					node.IsActive = true; // active the current node
					node.IsSelected = true;
					node.IsExpanded = true;
				}

			// Each child is visited whether or not this node matched, so the whole subtree is
			// searched depth-first.
			if (node.HasChildren)
			{
				foreach (XamDataTreeNode child in node.Nodes)
				{
					SelectAndActivateNode(child);
				}
			}
		}

		private void btnTags_Click(object sender, RoutedEventArgs e)
		{
			// The button toggles the tag combo. Selected tags are cleared before the combo is
			// hidden, so no hidden tag choices stay selected.
			if (comboTags.Visibility == Visibility.Visible)
			{
				comboTags.SelectedItems.Clear();
				comboTags.Visibility = Visibility.Collapsed;
			}
			else
				comboTags.Visibility = Visibility.Visible;
		}

		private void comboTags_SelectionChanged(object sender, Infragistics.Controls.Editors.SelectionChangedEventArgs e)
		{
			// Every tag change reloads the items for the current manufacturer using the stored
			// idItem and idClase fields. If the combo's selection is not a ManageManufacturer, the
			// as-cast yields null and that null is passed on.
			ManageManufacturer manufactCombo = cmbFabricante.SelectedItem as ManageManufacturer;

			cargarItems(manufactCombo, idItem, idClase);
		}
		private void btnExpandirTipos_Click(object sender, RoutedEventArgs e)
		{
			// Wrapper with the event signature that delegates to the overload, passing the
			// window's current DialogResult.
			btnExpandirTipos_Click(sender, e, DialogResult);
		}

		private void btnExpandirTipos_Click(object sender, RoutedEventArgs e, bool? dialogResult)
		{ ManageFamilyItem seleccionada = grdArchivos.SelectedDataItem as ManageFamilyItem;
			List<ManageFamilyTypes> tipos;
			// Closes the first open WinForms form named FrmInfoFamilia before a new one is shown.
			// The break right after Close stops the enumeration once Close has removed that form
			// from OpenForms.
			foreach (var vf in System.Windows.Forms.Application.OpenForms)
			{
				if (((System.Windows.Forms.Form)vf).Name == "FrmInfoFamilia")
				{
					((System.Windows.Forms.Form)vf).Close();
					break;
				}
			}
			tipos = new List<ManageFamilyTypes>();

			// Types are loaded by item id and manufacturer. Images are fetched and Types is
			// assigned only when at least one type comes back, so an item with no types keeps
			// whatever Types it already held.
			cManageFamilyItem.SelectTipos(out tipos, seleccionada.IdItem, seleccionada.IdManufacturer);
			if (tipos.Count > 0)
			{
				tipos = cManageFamilyItem.GetImagesTipos(tipos);
				seleccionada.Types = tipos;
			}
			FrmInfoFamilia f = new FrmInfoFamilia(seleccionada, this);
			f.Show();
			// Setting TopMost to true and then back to false brings the new form to the front
			// without keeping it above other windows.
			f.TopMost = true;
			f.TopMost = false;
			// The flag flips on every call, independent of how many types were found.
			tiposExpandido = !tiposExpandido;
		}

		/// <summary>
		/// Abre en el navegador la dirección a la familia.
		/// </summary>
		private void btnMasInfoFamilia_Click(object sender, RoutedEventArgs e)
		{
			ManageFamilyItem seleccionada = grdArchivos.SelectedDataItem as ManageFamilyItem;

			if (seleccionada != null)
			{
				// The gestor flag picks the managed or the public detail path, and the item's
				// IdItem is appended as the URL fragment.
				string direccion = "https://portal.example" + (gestor ? "/content/detail#" : "/public/content/detail#") + seleccionada.IdItem.ToString();
				try
				{
					Process myProcess = new Process();
					myProcess.StartInfo.FileName = direccion;
					// UseShellExecute lets the shell open the URL with the default handler;
					// without it, Start would treat FileName as an executable to run.
					myProcess.StartInfo.UseShellExecute = true;
					myProcess.Start();
				}
				// no browser is installed or unknown exception
				catch (System.Exception ex)
				{
					// Any failure to start the process is shown to the user together with the
					// address, and nothing is rethrown.
					Core.Mensajes.MostrarError(Conversion.Idioma("Could not open the link: ") + direccion);
				}
			}
		}

		private void cambiarTamanoVentanaTipos(bool expandir)
		{
		}

		private void bordeTipos_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			tiposExpandido = false;
			cambiarTamanoVentanaTipos(false);
		}

		private void btnOrden_Click(object sender, RoutedEventArgs e)
		{
			FieldSortDescription sorted = new FieldSortDescription();
			// ordenItems names the current order and each click switches to the other one. "Fecha"
			// changes to an ascending, grouped sort by ItemName and sets "Nombre"; "Nombre"
			// changes to a descending, grouped sort by Fecha and sets "Fecha". Any other value
			// leaves the sort as it is.
			switch (ordenItems)
			{
				case "Fecha":
					sorted.FieldName = "ItemName";
					sorted.IsGroupBy = true;
					sorted.Direction = ListSortDirection.Ascending;
					// Clearing before adding keeps exactly one sort description on the first field
					// layout.
					grdArchivos.FieldLayouts[0].SortedFields.Clear();
					grdArchivos.FieldLayouts[0].SortedFields.Add(sorted);
					ordenItems = "Nombre";
					btnOrden.ToolTip = Core.Conversion.Idioma("Cambiar a Ordenar por fecha");
					btnOrden.Content = FindResource("OrdenFecha");
					break;
				case "Nombre":
					sorted.FieldName = "Fecha";
					sorted.IsGroupBy = true;
					sorted.Direction = ListSortDirection.Descending;
					grdArchivos.FieldLayouts[0].SortedFields.Clear();
					grdArchivos.FieldLayouts[0].SortedFields.Add(sorted);
					ordenItems = "Fecha";
					btnOrden.ToolTip = Core.Conversion.Idioma("Cambiar a Ordenar por nombre");
					btnOrden.Content = FindResource("OrdenNombre");
					break;
			}
		}

		private void grdArchivos_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
		{
		}

		private void grdArchivos_DataSourceChanged(object sender, RoutedPropertyChangedEventArgs<IEnumerable> e)
		{
			// Two one-shot flags stop this handler from looping. The assignment at the end raises
			// this event again, and recargaDatosFiltrado makes that nested call clear itself and
			// return. filtrado lets other code skip one reload in the same way.
			if (filtrado)
			{
				filtrado = false;
				return;
			}
			if (recargaDatosFiltrado)
			{
				recargaDatosFiltrado = false;
				return;
			}

			// Any other change of data source is replaced by a new list copied from
			// manageFamilyItems.
			List<ManageFamilyItem> consultaFiltrados = manageFamilyItems.ToList();

			recargaDatosFiltrado = true;
			grdArchivos.DataSource = consultaFiltrados;
		}



		#region Busquedas por parametros


		private void btnNuevoParametro_Click(object sender, RoutedEventArgs e)
		{
			NuevoParametroBusqueda();
		}


		private void NuevoParametroBusqueda()
		{
			#region Retirar paramero

			// anyadirParametro works as a toggle: true means the group and parameter combos are on
			// screen, so this call removes them; false means it creates them. Removing a combo
			// also unsubscribes its handler, so a discarded combo cannot call back.
			if (anyadirParametro)
			{
				if (cmbGrupoParametros != null)
				{
					//Quitar eventos y escuchas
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
			#endregion

			#region Añadir parámetro
			else
			{
				cmbGrupoParametros = new XamComboEditor();
				cmbParametros = new XamComboEditor();

				RowDefinition rowD = new RowDefinition();
				rowD.Height = GridLength.Auto;
				cmbGrupoParametros.EmptyText = "Grupos de parametros";
				cmbParametros.EmptyText = "Parametros";
				cmbGrupoParametros.Margin = new Thickness(5, 0, 5, 5);
				cmbParametros.Margin = new Thickness(5, 0, 5, 5);
				RowDefinition rowD2 = new RowDefinition();
				rowD2.Height = GridLength.Auto;

				//Mesclar Componentes
				Grid.SetRow(cmbGrupoParametros, 0);
				// Both combos are put in row 0 at child positions 1 and 2. Insert at index 1 needs
				// GridParametros to already hold at least one child.
				GridParametros.Children.Insert(1, cmbGrupoParametros);
				Grid.SetRow(cmbParametros, 0);
				GridParametros.Children.Insert(2, cmbParametros);

				//Recargar fuentes y añadir formato
				var man = cmbFabricante.SelectedItem as ManageManufacturer;
				// With no manufacturer selected, the combos are added with no items and no
				// handlers. The flag still flips, so the next call removes them.
				if (man != null)
				{
					// Called before binding, so the group and parameter lists bound below belong
					// to this manufacturer's id.
					recargarParametrosFabricante(man.Id);
					cmbGrupoParametros.ItemsSource = lstgruposParametros.OrderBy(x => x);
					cmbParametros.ItemsSource = lstParametrosManufacturer.OrderBy(x => x.Name);
					cmbParametros.DisplayMemberPath = "Name";
					cmbGrupoParametros.SelectionChanged += cmbGrupoParametros_SelectionChanged;
					cmbParametros.SelectionChanged += cmbParametros_SelectionChanged;

					// Each combo gets a Contains condition, so the typed text narrows the list to
					// items that contain it.
					ComboItemFilter comboItemFilter = new ComboItemFilter() { LogicalOperator = Infragistics.LogicalOperator.And };
					comboItemFilter.Conditions.Add(new Infragistics.ComparisonCondition { Operator = Infragistics.ComparisonOperator.Contains });
					cmbGrupoParametros.ItemFilters.Add(comboItemFilter);

					comboItemFilter = new ComboItemFilter() { LogicalOperator = Infragistics.LogicalOperator.And };
					comboItemFilter.Conditions.Add(new Infragistics.ComparisonCondition { Operator = Infragistics.ComparisonOperator.Contains });
					cmbParametros.ItemFilters.Add(comboItemFilter);

				}
			}

			#endregion
			anyadirParametro = !anyadirParametro;
		}

		private void borrarParametrosSeleccionados()
		{
			#region Exclusiones rápidas

			// Resets the whole parameter search. The combos are removed, the request object is
			// rebuilt with the access token read from the registry, and every non-Button child of
			// GridParametros is taken out.
			if (cmbGrupoParametros != null)
			{
				//Quitar eventos y escuchas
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

			#endregion

			parameters = new Core.Model.Repositories.Parameters() { accessToken = IxviRio.UpdateBIM.Core.AppCore.GetValorRegistroString("SOFTWARE\\IXVIRIO\\UpdateBIM", "accessToken") };
            // Children are collected first and removed in a second loop, because removing from
            // GridParametros.Children while enumerating it would break the enumeration.
            List<UIElement> busquedasParametros = new List<UIElement>();
            foreach (UIElement row in GridParametros.Children)
            {
                if (row.GetType() != typeof(Button))
                {
                    busquedasParametros.Add(row);
                }
            }
            foreach (UIElement row in busquedasParametros)
            {
                GridParametros.Children.Remove(row);
                if (row is ParametroBusqueda)
                {
                    // Each removed search card returns its parameter to the pool, so that
                    // parameter can be picked again.
                    lstParametrosManufacturer.Add((row as ParametroBusqueda).parametroManufacturer);
                }
            }
            parametrosTab.Header = Conversion.Idioma("Parámetros");

            anyadirParametro = false;
            // Drops the IdItem filter built by BuscarFamiliasParametros, so the grid shows all
            // items again.
            RemoveGridFilter("IdItem");

		}

		private void cmbGrupoParametros_SelectionChanged(object sender, Infragistics.Controls.Editors.SelectionChangedEventArgs e)
		{
			// Keeps only the parameters whose Grupo equals the selected group's text. A null
			// selection compares against "" instead.
			cmbParametros.ItemsSource = lstParametrosManufacturer.FindAll(x => x.Grupo == (cmbGrupoParametros.SelectedItem?.ToString() ?? "")).OrderBy(x => x.Name);
		}

		private void cmbParametros_SelectionChanged(object sender, Infragistics.Controls.Editors.SelectionChangedEventArgs e)
		{
			// The language is taken from the text of btnNuevo; it stays "" when the button's
			// content is not a TextBlock.
			string lenguaje = "";
			//Idioma del botón idioma, es el que determinará el idioma elegido
			if (this.btnNuevo.Content is TextBlock)
			{
				lenguaje = (this.btnNuevo.Content as TextBlock).Text;
			}

			// Guid.Empty stands for "no level" when no tree level is current.
			Guid idNivel;
			if (currentNodeNivel != null)
				idNivel = currentNodeNivel.Id;
			else
				idNivel = Guid.Empty;
			ParametroBusqueda parametro = new ParametroBusqueda(cmbParametros.SelectedItem as ParameterManufacturer, idNivel , lenguaje, !gestor);
			parametro.NuevoValor += ParametroBusqueda_NuevoValor;
			parametro.EliminarParametro += ParametroBusqueda_EliminarParametro;
			// Calling the value handler directly registers the new parameter in the request and
			// runs the search at once, before any value has been entered.
			ParametroBusqueda_NuevoValor(parametro, null);

			// The combos are visible at this point, so this call removes them and resets the flag.
			// e.AddedItems is used below because cmbParametros is already null by then.
			this.NuevoParametroBusqueda();
			this.GridParametros.Children.Add(parametro);
			lstParametrosManufacturer.Remove(e.AddedItems[0] as ParameterManufacturer);

			// The asterisk is added only once and marks the tab as having active parameter
			// filters.
			if (!parametrosTab.Header.ToString().EndsWith("*"))
				parametrosTab.Header += "*";
		}

		/// <summary>
		/// Compara los diferentes parametros seleccionados, ya sean de ficha o de familia y busca los items que lo cumplen
		/// </summary>
		private void BuscarNuevosValoresParametrosPorCarpeta()
		{
			// Does nothing without cards. Otherwise each ParametroBusqueda card reloads its folder
			// values for the current language and level.
			if (GridParametros == null || GridParametros.Children.Count == 0)
				return;
			Guid idNivel;
			if (currentNodeNivel != null)
				idNivel = currentNodeNivel.Id;
			else
				idNivel = Guid.Empty;
			string lenguaje = "";

			if (btnNuevo.Content is TextBlock)
			{
				lenguaje = (btnNuevo.Content as TextBlock).Text;
			}
			foreach (var card in GridParametros.Children)
			{
				if (card is ParametroBusqueda)
				{
					(card as ParametroBusqueda).buscarValoresCarpeta(lenguaje, idNivel);
				}
			}
		}

		private void ParametroBusqueda_EliminarParametro(object sender, EventArgs e)
		{
			ParametroBusqueda parametro = sender as ParametroBusqueda;
			// The request entry is matched by parameter id. If none is found, nothing returns to
			// the pool, but the search is still re-run.
			var paramFiltrados = parameters.parameters.Find(x => x.parametro.Id == parametro.idParameter);
			if (paramFiltrados != null)
			{
				parameters.parameters.Remove(paramFiltrados);
				lstParametrosManufacturer.Add(parametro.parametroManufacturer);
				if (cmbParametros != null)
				{
					// The combo list is refreshed only while the combos are on screen, so the
					// returned parameter becomes selectable again.
					cmbParametros.ItemsSource = lstParametrosManufacturer.OrderBy(x => x.Name);
				}
			}
			BuscarFamiliasParametros();

			// The tab header loses its asterisk once no parameter entries remain.
			if (parameters.parameters.Count == 0)
			{
				parametrosTab.Header = Conversion.Idioma("Parámetros");
			}
		}

		private void ParametroBusqueda_NuevoValor(object sender, EventArgs e)
		{
			ParametroBusqueda parametro = sender as ParametroBusqueda;
			ParameterValues parameterValue = null;
			if (parameters.parameters != null && parameters.parameters.Count > 0)
			{
				// Finds this card's entry in the request. A missing or empty list means a new
				// entry is created below.
				parameterValue = parameters.parameters.Find(x => x.parametro.Id == parametro.idParameter);
			}
			if (parameterValue == null)
			{
				if (btnNuevo.Content is TextBlock)
				{
					string lenguaje = (btnNuevo.Content as TextBlock).Text;
					// A bare two-letter code is doubled into a region form, for example "es"
					// becomes "es-es"; codes with a hyphen or of another length pass unchanged.
					if (!lenguaje.Contains("-") && lenguaje.Length == 2)
					{
						lenguaje += "-" + lenguaje;
					}
					parameters.language = lenguaje;
				}
				parameterValue = new ParameterValues { parametro = new ParameterManufacturer { Id = parametro.idParameter } };
				// The list is created lazily, because the request object is built without one.
				if (parameters.parameters == null)
				{
					parameters.parameters = new List<ParameterValues>();
				}
				parameters.parameters.Add(parameterValue);
			}
			// New and existing entries both take the card's current valores, so the request always
			// reflects the latest values.
			parameterValue.valores = parametro.valores;

			BuscarFamiliasParametros();
		}

		private void BuscarFamiliasParametros()
		{
			// The base address comes from Conexiones.Direccion under the key "UrlPortal", with the
			// portal address passed as the second argument.
			var client = new RestSharp.RestClient(Conexiones.Direccion("UrlPortal", "https://portal.example"));
			var request = new RestSharp.RestRequest("parameters/list_familyitem", Method.POST);

			// A manufacturer must be selected, since its Id is read without a null check. The id
			// is refreshed on every call, so the request always targets the current manufacturer.
			parameters.id_manufacturer = (cmbFabricante.SelectedItem as ManageManufacturer).Id;
			request.AddJsonBody(parameters);

			// Waits on the result synchronously, so the window blocks until the portal answers.
			RestSharp.IRestResponse response = client.ExecuteAsync(request).Result;
			// Any status other than OK leaves the existing grid filter unchanged.
			if (response.StatusCode == HttpStatusCode.OK)
			{
				// The previous IdItem filter is removed first, so only one such filter is ever on
				// the layout.
				RemoveGridFilter("IdItem");
				var familyIdItem = JsonConvert.DeserializeObject<List<string>>(response.Content);

				var rf = new RecordFilter { FieldName = "IdItem" };
				// When parameters are active but no ids come back, a single Guid.Empty condition
				// is used instead of an empty condition list. For example, three returned ids
				// become three Equals conditions.
				if (parameters.parameters.Count > 0 && (familyIdItem == null || familyIdItem.Count == 0))
				{
					var cond = new ComparisonCondition(ComparisonOperator.Equals, Guid.Empty);
					rf.Conditions.Add(cond);
				}
				else
				{
					// With no parameters, a null response body is treated as an empty list.
					foreach (var guid in familyIdItem ?? new List<string>())
					{
						var cond = new ComparisonCondition(ComparisonOperator.Equals, guid);
						rf.Conditions.Add(cond);
					}
				}

				// The conditions are joined with Or, so a record shows when its IdItem equals any
				// returned id.
				rf.Conditions.LogicalOperator = LogicalOperator.Or;
				grdArchivos.FieldLayouts[0].RecordFilters.Add(rf);
				numeroObjetosVista();
			}
		}

        #endregion

		private void btnParametros_Click(object sender, RoutedEventArgs e)
		{
			// The shared manageFamilyItemComunicacion carries the manufacturer id and the chosen
			// folder into the CargarParametros request. Cancelling the dialog sends nothing.
			if (cmbFabricante.SelectedItem != null && cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer))
			{
				manageFamilyItemComunicacion.IdManufacturer = (cmbFabricante.SelectedItem as ManageManufacturer).Id;
				var folderDialog = new System.Windows.Forms.FolderBrowserDialog();
				if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					var folderPath = folderDialog.SelectedPath;

					manageFamilyItemComunicacion.DocumentRuta = folderPath;

                    MakeRequest(RequestId.CargarParametros);
				}
			}
		}

		//Solo almacenará la familia en el proyecto, no insertará como en la insercion por clase, nivel y demás
		private void btnInsertarGrupo_Click(object sender, RoutedEventArgs e)
		{
			// Items whose MD5 equals this marker value go through CargarArchivoGrupo. All others
			// raise a LoadFamilia request and then give focus back to Revit.
			if (manageFamilyItemComunicacion.MD5 == "ARCHIVOPLANTILLA")
			{
				CargarArchivoGrupo();
			}
			else
			{
				MakeRequest(RequestId.LoadFamilia);
				Core.RevitUtils.RevitViews.SetRevitFocus(uiapp);
            }
		}



		private void CargarArchivoGrupo()
        {
			// Runs only with a ManageManufacturer selected and exactly one selected grid record
			// that holds a ManageFamilyItem.
			if (this.cmbFabricante.SelectedItem != null && this.cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer))
			{
				ManageManufacturer fabricanteSeleccionado = (this.cmbFabricante.SelectedItem as ManageManufacturer);

				if (grdArchivos.SelectedItems.Count() == 1)
				{
					DataRecord selItem = grdArchivos.SelectedItems.Records[0] as DataRecord;
					if (selItem.DataItem.GetType() == typeof(ManageFamilyItem))
					{
						// manageFamilyItemComunicacion now refers to the grid's own item, so the
						// DocumentRuta and IsRVT changes below also change that row's object.
						manageFamilyItemComunicacion = selItem.DataItem as ManageFamilyItem;

						if (manageFamilyItemComunicacion.IdItem != Guid.Empty)
						{
							//Cargar desde cache
							manageFamilyItemComunicacion.DocumentRuta = Path.GetTempPath();

							manageFamilyItemComunicacion.IsRVT = true;
							// The cached file is requested by name without extension, target
							// folder, IdData, a key built as manufacturer_item_MD5, and the
							// extension.
							FamilyInteractions.GetRfaFromBD(Path.GetFileNameWithoutExtension(manageFamilyItemComunicacion.DocumentName), manageFamilyItemComunicacion.DocumentRuta,
							manageFamilyItemComunicacion.IdData, manageFamilyItemComunicacion.IdManufacturer.ToString() + "_" + manageFamilyItemComunicacion.IdItem.ToString() + "_" + manageFamilyItemComunicacion.MD5, Path.GetExtension(manageFamilyItemComunicacion.DocumentName));
							// Path.GetTempPath ends with a directory separator, so appending
							// DocumentName gives the full path of the file.
							manageFamilyItemComunicacion.DocumentRuta += manageFamilyItemComunicacion.DocumentName;
							manageFamilyClassComunicacion = null;
							cargaDirecta = false;

							// The class is cleared and direct loading turned off before
							// GetProjectInfo is raised, so the request handler sees the item
							// alone.
							MakeRequest(RequestId.GetProjectInfo);
						}

					}
				}

			}
		}


        private void btnInsertarSoloTipoSeleccionado_Click(object sender, RoutedEventArgs e)
        {
            // The setting flips between "1" and "0" and is stored in the registry; any value other
            // than "1" becomes "1".
            if (IxviRio.UpdateBIM.Core.AppCore.insertOnlySelectedType == "1")
            {
                IxviRio.UpdateBIM.Core.AppCore.insertOnlySelectedType = "0";
                IxviRio.UpdateBIM.Core.AppCore.SetValorRegistroString("SOFTWARE\\IXVIRIO\\UpdateBIM", "InserOnlySelectedType", "0");
            }
            else
            {
                IxviRio.UpdateBIM.Core.AppCore.insertOnlySelectedType = "1";
                IxviRio.UpdateBIM.Core.AppCore.SetValorRegistroString("SOFTWARE\\IXVIRIO\\UpdateBIM", "InserOnlySelectedType", "1");
            }
            try
            {
                // Image and tooltip follow the new value. The whole update sits inside the try, so
                // an exception while loading the image leaves the button as it was.
                if (IxviRio.UpdateBIM.Core.AppCore.insertOnlySelectedType == "1")
                {
                    System.Windows.Controls.Image imagen = new System.Windows.Controls.Image();
                    IxviRio.UpdateBIM.Core.AppCore appCore = new IxviRio.UpdateBIM.Core.AppCore();
                    imagen.Source = appCore.LoadImageResource("Resources.InsertarSoloTipoSeleccionado.png");
                    btnInsertarSoloTipoSeleccionado.Content = imagen;
                    btnInsertarSoloTipoSeleccionado.ToolTip = Conversion.Idioma("Insertar solo el tipo seleccionado");
                }
                else
                {
                    System.Windows.Controls.Image imagen = new System.Windows.Controls.Image();
                    IxviRio.UpdateBIM.Core.AppCore appCore = new IxviRio.UpdateBIM.Core.AppCore();
                    imagen.Source = appCore.LoadImageResource("Resources.InsertarTodosTipos.png");
                    btnInsertarSoloTipoSeleccionado.Content = imagen;
                    btnInsertarSoloTipoSeleccionado.ToolTip = Conversion.Idioma("Insertar todos los tipos");
                }
            }
            catch (Exception err)
            {
            }
        }

        private void btnConsultarTiposTxt_Click(object sender, RoutedEventArgs e)
        {
            // Acts only when exactly one record is selected.
            if (grdArchivos.SelectedItems.Count() == 1)
            {
                ManageFamilyItem manageFamilyItem = new ManageFamilyItem();
                var record = grdArchivos.SelectedItems.Records[0] as DataRecord;
                Guid id = (Guid)record.Cells[1].Value;

                if (record.DataItem.GetType() == typeof(ManageFamilyItem))
                {
                    manageFamilyItem = record.DataItem as ManageFamilyItem;
                }
                if (manageFamilyItem != null)
                {
                    List<string> listaTipos = new List<string>();
                    using (var frmInfoTipos = new FrmInfoFamiliaTxt(manageFamilyItem, listaTipos))
                    {
                        // Types are inserted only when the dialog returns OK and lists at least
                        // one type.
                        if (frmInfoTipos.ShowDialog() == WinForms.DialogResult.OK)
                        {
                            listaTipos = frmInfoTipos.listaTiposaInsertar;
                            if (listaTipos.Count > 0)
                            {
                                insertarTipoDesdeFormularioAux(listaTipos);
                            }

                        }
                        else
                        {
                            //Cuando se cierra la ventana
                        }

                    }

                }
            }
        }

        /// <summary>
        /// Método que permite enviar alos siguientes métodos el objeto a insertar con la lista de tipos que seinsertarán
        /// </summary>
        /// <param name="listaTipos"></param>
        internal void insertarTipoDesdeFormularioAux(List<string> listaTipos)
        {
            // Needs a selected grid record. The item is rebuilt from fixed cell positions: 7 name,
            // 2 tree key, 15 manufacturer, 1 item, 8 MD5, 4 data, 10 insertable, 11 material.
            // Reordering the grid's fields would break these casts.
            ManageManufacturer fabricante_select = cmbFabricante.SelectedItem as ManageManufacturer;
            var record = grdArchivos.SelectedItems.Records[0] as DataRecord;
            //Re-armamos el objeto familia con la información completa
            manageFamilyItemComunicacion = new ManageFamilyItem() { DocumentName = record.Cells[7].Value.ToString() };
            manageFamilyItemComunicacion.DocumentRuta = obtenerRutaDelArbol(record.Cells[2].Value.ToString(), treeNiveles.Nodes, true) + "\\" + manageFamilyItemComunicacion.DocumentName;
            manageFamilyItemComunicacion.IdManufacturer = (Guid)record.Cells[15].Value;
            manageFamilyItemComunicacion.IdItem = (Guid)record.Cells[1].Value;
            manageFamilyItemComunicacion.MD5 = record.Cells[8].Value.ToString();
            manageFamilyItemComunicacion.IdData = (Guid)record.Cells[4].Value;
            manageFamilyItemComunicacion.IsInsertable = Convert.ToBoolean(record.Cells[10].Value.ToString());
            manageFamilyItemComunicacion.IsMaterial = Convert.ToBoolean(record.Cells[11].Value.ToString());
            manageFamilyItemComunicacion.IsRVT = false;
            manageFamilyItemComunicacion.IsGroup = false;
            manageFamilyItemComunicacion.Usetxt = true;
            // Matching is case-insensitive through ToUpper, so both ".rvt" and ".RVT" mark the
            // document as RVT.
            if (System.IO.Path.GetExtension(manageFamilyItemComunicacion.DocumentRuta).ToUpper() == ".RVT")
            {
                manageFamilyItemComunicacion.IsRVT = true;
            }
            idItemaInsertar = manageFamilyItemComunicacion.IdItem;
            listaTiposaInsertar = listaTipos;


            // One type gives false and two or more give true; the request handler reads this
            // together with listaTiposaInsertar.
            if (listaTiposaInsertar.Count > 1)
            {
                insertarMultiplesTipos = true;
            }
            else
            {
                insertarMultiplesTipos = false;
            }

            MakeRequest(RequestId.LoadFamiliaMultiple);

            // Collapses the types panel state once the request has been raised.
            tiposExpandido = false;
            cambiarTamanoVentanaTipos(false);



        }

        private void btnNuevoGroup_Click(object sender, RoutedEventArgs e)
        {
            var idManufacturer = string.Empty;
            manageFamilyItemComunicacion = new ManageFamilyItem() { Types = new List<ManageFamilyTypes>(), Materials = new List<ManageFamilyTypes>(), IsGroup = true };
            ManageFamilyClass manageFamilyClass = new ManageFamilyClass();
            if (cmbFabricante.SelectedItem != null && cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer))
            {
                ManageManufacturer fabricante_select = cmbFabricante.SelectedItem as ManageManufacturer;
                // A new group needs a selected manufacturer and an active tree item, whose class
                // supplies the destination path.
                if (treeNiveles.ActiveDataItem != null)
                {
                    manageFamilyClass = GetClassFromNivel(fabricante_select.Id);
                    manageFamilyItemComunicacion.IdManufacturer = fabricante_select.Id;
                    idManufacturer = fabricante_select.Id.ToString();

                    // Creation is blocked only for free-rate manufacturers whose MB is at or above
                    // MBMax. For example, MB 50 with MBMax 50 is blocked, while a null MB never
                    // blocks.
                    bool copy = (fabricante_select.IsFreeRateMB == "true" && fabricante_select.MB != null && (fabricante_select.MB == fabricante_select.MBMax || fabricante_select.MB > fabricante_select.MBMax));

                    if (copy)
                    {
                        Mensajes.MostrarAviso(Conversion.Idioma("Ya ha ocupado el espacio máximo permitido, no puede crear nuevos objetos."));
                        return;
                    }

                    // Every backslash is removed from the class's tree path before it is passed to
                    // the group form.
                    ruta_grupo = manageFamilyClass.RutaArbol.ToString().Replace(@"\", ""); ;
                    ruta_grupo = ruta_grupo.Replace("\\", "");

                    
                    using (IxviRio.UpdateBIM.Revit.Groups.FrmGrupos frmGrupos = new IxviRio.UpdateBIM.Revit.Groups.FrmGrupos(uiapp, ruta_grupo, nameFile, idManufacturer, manageFamilyClass, fabricante_select))
                    {
                        frmGrupos.ShowDialog();
                        // After the modal form closes, the grid reloads. It keeps the single
                        // selected item's id, or reloads with no item when nothing is selected;
                        // with more than one selected, no reload happens.
                        if (cmbFabricante.SelectedItem != null && cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer))
                        {
                            ManageManufacturer fabricante_selectAux = cmbFabricante.SelectedItem as ManageManufacturer;
                            if (grdArchivos.SelectedItems.Count() == 1)
                            {
                                var record = grdArchivos.SelectedItems.Records[0] as DataRecord;
                                Guid id_item = (Guid)record.Cells[1].Value;
                                cargarItems(fabricante_select, id_item, Guid.Empty);
                            }
                            else if (grdArchivos.SelectedItems.Count() == 0)
                            {
                                cargarItems(fabricante_select, Guid.Empty, Guid.Empty);
                            }

                        }
                    }
                }
            }
        }
    }
}
