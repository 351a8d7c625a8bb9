/*
 * Event handlers and helpers for a WPF content window: they react to selection in the item grid,
 * build folder paths from class hierarchies, and apply text and class filters to that grid.
 * Selecting one row in grdArchivos fills the shared manageFamilyItemComunicacion field and the
 * static Variables group state, loads the row's types on first use, and switches between the types
 * grid and the group insert button. Searching runs filtoTxt, which rebuilds the shared texts and
 * idClases lists before calling filtrar. limpiarFiltro then drops any class filter while keeping
 * the word filter. The limpiarFiltros and currentNodeNivel fields link these filter steps to the
 * tree's node events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Autodesk.Revit.DB;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Revit;
using System.Collections.Generic;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors.Events;
using System.Data;
using Infragistics.Controls.Menus;
using Infragistics.Collections;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure;
using Infragistics.Windows.DataPresenter.Events;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using System.Windows.Interop;
using IxviRio.UpdateBIM.Revit.ContentManager;
using static IxviRio.UpdateBIM.Core.Conversion;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Lógica de interacción para GestorContenido.xaml
    /// </summary>
    public partial class GestorContenido : Window
    {
        #region Grid Items Archivos
        /// <summary>
        /// Runs on every selection change in the item grid and first resets the panel: the
        /// text-types button is hidden, the edit and delete buttons are disabled, the side column
        /// gets zero width and the types column label reverts. Only a single selected record goes
        /// on to fill the panel. A selection of zero or several rows only resizes the grid and
        /// closes the info form.
        /// </summary>
        private void grdArchivos_SelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            btnConsultarTiposTxt.Visibility = Visibility.Collapsed;
            btnBorrarItem.IsEnabled = false;
            btnEditarItem.IsEnabled = false;

            columnAux.Width = new GridLength(0, GridUnitType.Pixel);

            ((DataPresenterBase)grdTipos).FieldLayouts[0].Fields["TiposName"].Label = Idioma("Tipos");
            if (grdArchivos.SelectedItems.Count() == 1)
            {
                DataRecord record = grdArchivos.SelectedItems.Records[0] as DataRecord;
                // Edit and delete are enabled only when the gestor flag is set; otherwise they
                // stay disabled from the reset above.
                if (gestor)
                {
                    btnBorrarItem.IsEnabled = true;
                    btnEditarItem.IsEnabled = true;
                }
                Guid idItem;
                // Column 1 of the record is cast straight to Guid, so that cell must hold a Guid
                // value or the cast throws.
                idItem = (Guid)record.Cells[1].Value;
                List<ManageFamilyTypes> manageFamilyTypes = new List<ManageFamilyTypes>();
                // The exact type check means a record whose data item is any other type, including
                // a subclass, takes the else branch and only closes the info form.
                if (record.DataItem.GetType() == typeof(ManageFamilyItem))
                {
                    ManageFamilyItem familia = record.DataItem as ManageFamilyItem;
                    if (familia != null)
                    {
                        // The selected family is stored in a shared field that the group, text and
                        // insert logic read after this handler returns.
                        manageFamilyItemComunicacion = familia;
                    }

                    if (familia.IsGroup)
                    {
                        // A group's file path is its class folder chain under the manufacturer's
                        // folder, plus the document name, as built by GetFilePathGroup.
                        manageFamilyItemComunicacion.DocumentRuta = GetFilePathGroup(familia.IdClase, familia.IdManufacturer) + "\\" + familia.DocumentName;
                    }
                    else
                    {
                        // Types are loaded lazily. They are fetched from the database only while
                        // the family's Types list is empty, and the result with images is stored
                        // back on the family, so selecting the same row again skips the query. If
                        // the query returns nothing, Types stays empty and the query repeats on
                        // the next selection.
                        if (familia.Types.Count == 0)
                        {
                            cManageFamilyItem.SelectTipos(out manageFamilyTypes, idItem, familia.IdManufacturer);
                            if (manageFamilyTypes.Count > 0)
                            {
                                manageFamilyTypes = cManageFamilyItem.GetImagesTipos(manageFamilyTypes);
                                familia.Types = manageFamilyTypes;
                            }
                        }
                    }
                    // loadImageTipos stays true unless at least one type has an IdImage that is
                    // set and not Guid.Empty. While it stays true, the image column is hidden
                    // further down. For example, types with IdImage null, Guid.Empty and
                    // Guid.Empty leave it true.
                    bool loadImageTipos = true;
                    foreach (ManageFamilyTypes types in familia.Types)
                    {
                        if (types.IdImage.HasValue)
                        {
                            if (!types.IdImage.Equals(Guid.Empty))
                            {
                                loadImageTipos = false;
                                break;
                            }
                        }
                    }

                    // The side column is widened only for family records, which undoes the zero
                    // width set at the start.
                    columnAux.Width = new GridLength(250, GridUnitType.Star);
                    if (familia.IsGroup)
                    {
                        btnInsertarGrupo.Visibility = Visibility.Visible;
                        ((DataPresenterBase)grdTipos).DataSource = null;
                        this.grdTipos.Visibility = Visibility.Hidden;

                        ((DataPresenterBase)grdTipos).FieldLayouts[0].Fields["Image"].Visibility = System.Windows.Visibility.Collapsed;
                        // The MD5 field holding this literal marks a group whose file must be
                        // updated first, so the button is relabelled and an explanatory text is
                        // shown instead of allowing insertion.
                        if (familia.MD5 == "ARCHIVOPLANTILLA")
                        {
                            btnInsertarGrupo.Content = Idioma("Update File");
                            lblTextoGrupos.Text = Idioma("The Group is newly created and needs to be updated before it can be used");
                        }
                        else
                        {
                            // The group is looked up by its document name without extension. If it
                            // is already inserted, all the shared group-insert state is cleared.
                            // Otherwise the name and a version key are prepared for a later
                            // insert.
                            if (App.comprobarGrupoInsertado(System.IO.Path.GetFileNameWithoutExtension(familia.DocumentName)))
                            {
                                Variables.IsUpdateGroup = false;
                                Variables.IsUpdatedGroup = false;
                                Variables.NameGroup = "";
                                Variables.IdGroupElement = null;
                                Variables.FirstInsertGroup = false;
                            }
                            else
                            {
                                Variables.NameGroup = familia.ItemName;
                                Variables.FirstInsertGroup = false;
                                // The version key joins manufacturer id, item id and MD5 with
                                // underscores, for example "<manufacturerGuid>_<itemGuid>_<md5>".
                                Variables.GroupVersionFile = manageFamilyItemComunicacion.IdManufacturer.ToString() + "_" + manageFamilyItemComunicacion.IdItem.ToString() + "_" + manageFamilyItemComunicacion.MD5;
                            }
                            btnInsertarGrupo.Content = Idioma("Insert Group");
                            lblTextoGrupos.Text = "";
                        }
                    }
                    else
                    {
                        this.grdTipos.Visibility = Visibility.Visible;
                        this.grdTipos.DataSource = familia.Types;
                        btnInsertarGrupo.Visibility = Visibility.Hidden;
                        lblTextoGrupos.Text = string.Empty;
                    }
                    if (familia.IsMaterial)
                    {
                        ((DataPresenterBase)grdTipos).FieldLayouts[0].Fields["TiposName"].Label = Idioma("Materiales");
                    }
                    if (loadImageTipos)
                    {
                        ((DataPresenterBase)grdTipos).FieldLayouts[0].Fields["Image"].Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        ((DataPresenterBase)grdTipos).FieldLayouts[0].Fields["Image"].Visibility = System.Windows.Visibility.Visible;

                    }
                    // Column 6 supplies the displayed name and its tooltip; a null value there
                    // would throw on ToString.
                    this.lblNombre.Text = record.Cells[6].Value.ToString();
                    this.lblNombre.ToolTip = record.Cells[6].Value.ToString();
                    // When text type data exists for the item, the shared item is flagged to use
                    // it, the text-types button is shown and the insert-only-selected-type button
                    // is hidden. The else branch reverses all three.
                    if (QueryDB.ExisteTxtenFamily(familia.IdItem))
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
                    // Updates the info form only if it is already open; the form is not opened
                    // here.
                    mostrarMasInfoFamilia(familia);
                }
                else
                {
                    cerrarMasInfoFamilia();
                }
                // Any single-row selection collapses the expanded types view, whether or not the
                // record is a family.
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
        /// Builds a group's folder path as FamilyFolder\Manufacturer\class chain. The manufacturer
        /// segment is read by SQL from its id and is skipped when the id is Guid.Empty. If the
        /// query returns no reader or no rows, it shows an error and returns an empty string. If
        /// the query throws, the error is shown and the path is built without the manufacturer
        /// segment.
        /// </summary>
        private string GetFilePathGroup(Guid idClass, Guid idManufacturer)
        {
            string path = Conexiones.FamilyFolder;
            string folder = string.Empty;
            if (idManufacturer != Guid.Empty)
            {
                string command = "SELECT Name from Manufacturer where Id = @Id";
                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    { "@Id", idManufacturer }
                };

                try
                {
                    using (System.Data.SqlClient.SqlDataReader contenido
                           = AppCore.BdMelvilia.EjecutarConsulta(command,
                                                                 parameters,
                                                                 false))
                    {
                        if (contenido != null && contenido.HasRows)
                        {
                            // Only the first row's Name is used; the id is expected to identify
                            // one manufacturer.
                            if (contenido.Read())
                            {
                                folder = (string)(contenido["Name"]);
                            }
                        }
                        else
                        {
                            UpdateBIM.Core.Mensajes.MostrarError("Se ha producido un error.");
                            return string.Empty;
                        }
                    }
                }
                catch (Exception ex)
                {
                    UpdateBIM.Core.Mensajes.MostrarError(ex);
                }
            }
            List<ManageFamilyClass> manageFamilyClasses = new List<ManageFamilyClass>();
            // Loads the manufacturer's classes. If none come back, the path is just FamilyFolder,
            // plus nothing else, because the manufacturer segment is appended only inside this
            // block.
            cManageFamilyClass.Select(out manageFamilyClasses, idManufacturer, true);
            if (manageFamilyClasses != null && manageFamilyClasses.Count > 0)
            {
                List<string> classes = new List<string>();
                ManageFamilyClass familyClass = GetClass(idClass, manageFamilyClasses);

                // Walks from the given class up through IdSubNivel links, collecting names leaf
                // first. The walk stops at a class whose IdSubNivel is Guid.Empty, and that class
                // is added after the loop. Example: a leaf "Puertas" whose IdSubNivel points to
                // "Arquitectura", which has an empty IdSubNivel, gives ["Puertas",
                // "Arquitectura"].
                while (familyClass != null && idClass != Guid.Empty && familyClass.IdSubNivel != Guid.Empty)
                {
                    classes.Add(familyClass.Name);
                    idClass = familyClass.IdSubNivel;
                    familyClass = GetClass(idClass, manageFamilyClasses);
                }
                classes.Add(familyClass.Name);

                if (!string.IsNullOrEmpty(folder))
                {
                    path = path + "\\" + folder;
                }
                if (classes.Count > 0)
                {
                    // Appends the collected names in reverse so the top class comes first. The
                    // example above yields FamilyFolder\Manufacturer\Arquitectura\Puertas.
                    for (int c = classes.Count - 1; c > -1; c--)
                    {
                        path = path + "\\" + classes[c].ToString();
                    }
                }
            }
            return path;
        }
        /// <summary>
        /// Same class-chain path as GetFilePathGroup, but the manufacturer name comes from the
        /// manufacturer repository and must match exactly one record. With zero or several matches,
        /// only FamilyFolder is returned and no class folders are added.
        /// </summary>
        private string GetFilePath(Guid idClass, Guid idFabricante)
        {
            string path = Conexiones.FamilyFolder;
            List<ManageManufacturer> manageManufacturers = new List<ManageManufacturer>();
            cManageManufacturer.Select(out manageManufacturers, idFabricante, false);
            if (manageManufacturers != null && manageManufacturers.Count == 1)
            {
                path = path + "\\" + manageManufacturers[0].Name;

                List<ManageFamilyClass> manageFamilyClasses = new List<ManageFamilyClass>();
                cManageFamilyClass.Select(out manageFamilyClasses, idFabricante, true);
                if (manageFamilyClasses != null && manageFamilyClasses.Count > 0)
                {
                    List<string> classes = new List<string>();
                    ManageFamilyClass familyClass = GetClass(idClass, manageFamilyClasses);

                    while (familyClass != null && idClass != Guid.Empty && familyClass.IdSubNivel != Guid.Empty)
                    {
                        classes.Add(familyClass.Name);
                        idClass = familyClass.IdSubNivel;
                        familyClass = GetClass(idClass, manageFamilyClasses);
                    }
                    classes.Add(familyClass.Name);

                    if (classes.Count > 0)
                    {
                        for (int c = classes.Count - 1; c > -1; c--)
                        {
                            path = path + "\\" + classes[c].ToString();
                        }
                    }
                }
            }
            return path;
        }
        /// <summary>
        /// Linear search returning the first class whose Id matches. When none matches, it returns
        /// a new empty ManageFamilyClass rather than null, so callers can read Name without a null
        /// check.
        /// </summary>
        private ManageFamilyClass GetClass(Guid idClass, List<ManageFamilyClass> manageFamilyClasses)
        {
            ManageFamilyClass manageFamilyClass = new ManageFamilyClass();
            foreach (ManageFamilyClass manage in manageFamilyClasses)
            {
                if (manage.Id == idClass)
                {
                    manageFamilyClass = manage;
                    break;
                }
            }
            return manageFamilyClass;
        }
        #endregion
        #region Architecture Gestor



        /// <summary>
        /// Looks through the open Windows Forms forms for one named FrmInfoFamilia and hands it the
        /// new family. It does nothing when that form isn't open.
        /// </summary>
        private static void mostrarMasInfoFamilia(ManageFamilyItem familia)
        {
            foreach (System.Windows.Forms.Form fcpF in System.Windows.Forms.Application.OpenForms)
            {
                if (fcpF.Name == "FrmInfoFamilia")
                {
                    ((FrmInfoFamilia)fcpF).cambiarFamilia(familia);
                    break;
                }
            }
        }

        /// <summary>
        /// Closes the first form named FrmInfoFamilia. The break stops the loop so it does not
        /// continue over the OpenForms collection after closing changes it.
        /// </summary>
        private static void cerrarMasInfoFamilia()
        {
            foreach (System.Windows.Forms.Form fcpF in System.Windows.Forms.Application.OpenForms)
            {
                if (fcpF.Name == "FrmInfoFamilia")
                {
                    fcpF.Close();
                    break;
                }
            }
        }

        #region Filter
        /// <summary>
        /// Removes the class filter but keeps the word filter. It clears idClases and the tree
        /// selection, removes the IdClase grid filter, and then reapplies filtrar with the current
        /// words. limpiarFiltros is set to false first so the tree's node-changed handler doesn't
        /// act on the cleared selection. With limpiarItem true the grid selection is dropped;
        /// otherwise the selected record is kept and scrolled into view if needed.
        /// </summary>
        private void limpiarFiltro(List<string> texts, Boolean limpiarItem)
        {
            idClases.Clear();
            limpiarFiltros = false;
            this.treeNiveles.SelectedDataItems = null;
            this.treeNiveles.ActiveDataItem = null;
            currentNodeNivel = null;
            RemoveGridFilter("IdClase");
            filtrar(texts);
            if (limpiarItem)
            {
                grdArchivos.ActiveDataItem = null;
                grdArchivos.SelectedDataItem = null;
            }
            else
            {
                if ((object)grdArchivos.SelectedItems != null && grdArchivos.SelectedItems.Records.Count > 0)
                {
                    DataRecord record = grdArchivos.SelectedItems.Records[0] as DataRecord;
                    if (!grdArchivos.GetRecordsInView(true).Contains(record))
                    {
                        // scroll that record into view if it wasn't already in the view
                        grdArchivos.BringRecordIntoView(record);
                    }
                }
            }
        }

        /// <summary>
        /// A newly active node that carries data is also marked selected. When the active node
        /// becomes null while limpiarFiltros is true, currentNodeNivel is cleared so no class
        /// filter is remembered.
        /// </summary>
        private void treeNiveles_ActiveNodeChanged(object sender, ActiveNodeChangedEventArgs e)
        {
            if (e.NewActiveTreeNode != null && e.NewActiveTreeNode.Data != null)
            {
                e.NewActiveTreeNode.IsActive = true;
                e.NewActiveTreeNode.IsSelected = true;
            }
            else
            {
                if (e.NewActiveTreeNode == null)
                {
                    if (limpiarFiltros)
                    {
                        currentNodeNivel = null;
                    }
                }
            }
        }

        /// <summary>
        /// If the node being left was in edit mode, editing is switched off for the tree and for
        /// its first global node layout. Editing stays off after this until something turns it back
        /// on.
        /// </summary>
        private void treeNiveles_ActiveNodeChanging(object sender, ActiveNodeChangingEventArgs e)
        {
            if ((object)e.OriginalActiveTreeNode != null && (bool)e.OriginalActiveTreeNode.IsEditing == true)
            {
                treeNiveles.EditingSettings.AllowEditing = false;
                treeNiveles.GlobalNodeLayouts[0].EditingSettings.AllowEditing = false;
            }
        }

        /// <summary>
        /// Acts as a reset button. If search text is present, it is cleared and filtoTxt runs with
        /// empty text, which rebuilds the class list. If no text is present, only the class filter
        /// is cleared and the selection is kept.
        /// </summary>
        private void btnFiltrar_Click(object sender, RoutedEventArgs e)
        {
            mantenerSeleccioin = true;
            //Limput search text bar
            if (txtFiltro.Value != null && !string.IsNullOrEmpty(txtFiltro.Value.ToString()))
            {
                txtFiltro.Value = null;
                filtoTxt();
            }
            else
            {
                limpiarFiltro(texts, false);
            }
            SetGridWidth(grdArchivos);

        }

        /// <summary>
        /// Applies the search box to the grid; nothing happens unless a manufacturer is selected in
        /// cmbFabricante. The shared texts list, idClases and the scroll position are reset first,
        /// so each run starts from the top with fresh filter state.
        /// </summary>
        private void filtoTxt()
        {
            texts.Clear();

            if (grdArchivos.ScrollInfo != null)
            {
                grdArchivos.ScrollInfo.SetVerticalOffset(0);
            }
            idClases.Clear();
            limpiarFiltros = false;
            if ((object)cmbFabricante.SelectedItem != null)
            {
                // Any earlier word filter is removed before a new one is added, so filters on
                // ItemNameNormalized never pile up.
                RemoveGridFilter("ItemNameNormalized");

                if (txtFiltro.Value != null && !string.IsNullOrEmpty(txtFiltro.Value.ToString()))
                {
                    // The text is split on single spaces. Each word, with diacritics removed,
                    // becomes a Contains condition joined by And. For "puerta madera", a record is
                    // kept only if its normalized name contains both "puerta" and "madera". The
                    // same words are saved in texts for filtrar.
                    string[] sep = (txtFiltro.Value?.ToString() ?? "").Split(' ');
                    RecordFilter rf = new RecordFilter
                    {
                        FieldName = "ItemNameNormalized"
                    };

                    foreach (string text in sep)
                    {
                        Infragistics.Windows.Controls.ComparisonCondition condition = new Infragistics.Windows.Controls.ComparisonCondition(Infragistics.Windows.Controls.ComparisonOperator.Contains, (object)cManageFamilyItem.RemoveDiacritics(text));
                        rf.Conditions.Add(condition);
                        rf.Conditions.LogicalOperator = Infragistics.Windows.Controls.LogicalOperator.And;
                        texts.Add(cManageFamilyItem.RemoveDiacritics(text));
                    }

                    grdArchivos.FieldLayouts[0].RecordFilters.Add(rf);
                }
                else if (gestor)
                {
                    // With empty text and gestor set, every class Id from dtNiveles becomes a
                    // filter class.
                    idClases = dtNiveles.AsEnumerable().Select(row => row).Select(dr => dr.Field<Guid>("Id")).ToList();
                }
                else
                {
                    // With empty text and gestor not set, the distinct class ids are taken from
                    // column 2 of the grid's current records. Guid.Parse throws if that cell
                    // doesn't hold GUID text.
                    foreach (DataRecord dr in grdArchivos.Records)
                    {
                        if (!idClases.Contains(Guid.Parse(dr.Cells[2].Value.ToString())))
                        {
                            idClases.Add(Guid.Parse(dr.Cells[2].Value.ToString()));
                        }
                    }
                }
                filtrar(texts);
                // limpiarFiltros is set to true only after filtrar has run, so tree events raised
                // during filtering don't clear currentNodeNivel.
                limpiarFiltros = true;
                if (txtFiltro.Value != null && !string.IsNullOrEmpty(txtFiltro.Value.ToString()))
                {
                    // Each root node of the class tree is passed to cambiarVista with true when
                    // words are being searched, and with false otherwise.
                    foreach (XamDataTreeNode nod in treeNiveles.Nodes)
                    {
                        cambiarVista(nod, true);
                    }
                }
                else
                {
                    foreach (XamDataTreeNode nod in treeNiveles.Nodes)
                    {
                        cambiarVista(nod, false);
                    }
                }

                // limpiarFiltros is always true at this point, so a remembered tree node alone
                // triggers limpiarFiltro. That call also empties the idClases list built above.
                if (limpiarFiltros && currentNodeNivel != null)
                {
                    limpiarFiltro(texts, false);
                }
            }
        }


        /// <summary>
        /// Matching filters are gathered into a separate list first and removed afterwards, because
        /// removing items from RecordFilters while enumerating it would break the enumeration.
        /// </summary>
        private void RemoveGridFilter(string key)
        {
            List<RecordFilter> rfToRemove = new List<RecordFilter>();
            foreach (RecordFilter rf in grdArchivos.FieldLayouts[0].RecordFilters)
            {
                if (rf.FieldName == key)
                {
                    rfToRemove.Add(rf);
                }
            }
            if (rfToRemove.Count > 0)
            {
                foreach (RecordFilter rf in rfToRemove)
                {
                    grdArchivos.FieldLayouts[0].RecordFilters.Remove(rf);
                }
            }
        }

        private List<string> todasPosibilidadesEscritura(string text)
        {
            return texts;
        }

        /// <summary>
        /// Recursively adds to tex every variant of text in which some of the listed characters are
        /// replaced. Each of the three groups of five code points maps, in order, to "a", "e", "i",
        /// "o" and "u". Every new variant is added and then expanded itself. The Contains check
        /// stops repeats, so a word with two such characters gives three variants (either one
        /// replaced, or both) and n such characters give up to 2^n − 1. The original text is not
        /// added, and the same list instance is returned.
        /// </summary>
        private List<string> todasPosibilidadesOriginal(string text, List<string> tex)
        {
            char[] letras = text.ToCharArray();

            for (int posicionLetra = 0; posicionLetra < letras.Length; posicionLetra++)
            {
                if (letras[posicionLetra] == 225 || letras[posicionLetra] == 233 || letras[posicionLetra] == 237 || letras[posicionLetra] == 243 || letras[posicionLetra] == 250)
                {
                    if (letras[posicionLetra] == 225)
                    {
                        if (!tex.Contains(text.Remove(posicionLetra, 1).Insert(posicionLetra, "a")))
                        {

                            tex.Add(text.Remove(posicionLetra, 1).Insert(posicionLetra, "a"));
                            tex = todasPosibilidadesOriginal(text.Remove(posicionLetra, 1).Insert(posicionLetra, "a"), tex);
                        }
                    }
                    else
                    {
                        if (letras[posicionLetra] == 233)
                        {
                            if (!tex.Contains(text.Remove(posicionLetra, 1).Insert(posicionLetra, "e")))
                            {

                                tex.Add(text.Remove(posicionLetra, 1).Insert(posicionLetra, "e"));
                                tex = todasPosibilidadesOriginal(text.Remove(posicionLetra, 1).Insert(posicionLetra, "e"), tex);
                            }
                        }
                        else
                        {
                            if (letras[posicionLetra] == 237)
                            {
                                if (!tex.Contains(text.Remove(posicionLetra, 1).Insert(posicionLetra, "i")))
                                {

                                    tex.Add(text.Remove(posicionLetra, 1).Insert(posicionLetra, "i"));
                                    tex = todasPosibilidadesOriginal(text.Remove(posicionLetra, 1).Insert(posicionLetra, "i"), tex);
                                }
                            }
                            else
                            {
                                if (letras[posicionLetra] == 243)
                                {
                                    if (!tex.Contains(text.Remove(posicionLetra, 1).Insert(posicionLetra, "o")))
                                    {

                                        tex.Add(text.Remove(posicionLetra, 1).Insert(posicionLetra, "o"));
                                        tex = todasPosibilidadesOriginal(text.Remove(posicionLetra, 1).Insert(posicionLetra, "o"), tex);
                                    }
                                }
                                else
                                {
                                    if (letras[posicionLetra] == 250)
                                    {
                                        if (!tex.Contains(text.Remove(posicionLetra, 1).Insert(posicionLetra, "u")))
                                        {

                                            tex.Add(text.Remove(posicionLetra, 1).Insert(posicionLetra, "u"));
                                            tex = todasPosibilidadesOriginal(text.Remove(posicionLetra, 1).Insert(posicionLetra, "u"), tex);
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                // The second and third groups follow the same replace-add-recurse pattern as the
                // first. These are separate if statements, but a character can fall in only one
                // group.
                if (letras[posicionLetra] == 224 || letras[posicionLetra] == 232 || letras[posicionLetra] == 236 || letras[posicionLetra] == 242 || letras[posicionLetra] == 249)
                {
                    if (letras[posicionLetra] == 224)
                    {
                        if (!tex.Contains(text.Remove(posicionLetra, 1).Insert(posicionLetra, "a")))
                        {

                            tex.Add(text.Remove(posicionLetra, 1).Insert(posicionLetra, "a"));
                            tex = todasPosibilidadesOriginal(text.Remove(posicionLetra, 1).Insert(posicionLetra, "a"), tex);
                        }
                    }
                    else
                    {
                        if (letras[posicionLetra] == 232)
                        {
                            if (!tex.Contains(text.Remove(posicionLetra, 1).Insert(posicionLetra, "e")))
                            {

                                tex.Add(text.Remove(posicionLetra, 1).Insert(posicionLetra, "e"));
                                tex = todasPosibilidadesOriginal(text.Remove(posicionLetra, 1).Insert(posicionLetra, "e"), tex);
                            }
                        }
                        else
                        {
                            if (letras[posicionLetra] == 236)
                            {
                                if (!tex.Contains(text.Remove(posicionLetra, 1).Insert(posicionLetra, "i")))
                                {

                                    tex.Add(text.Remove(posicionLetra, 1).Insert(posicionLetra, "i"));
                                    tex = todasPosibilidadesOriginal(text.Remove(posicionLetra, 1).Insert(posicionLetra, "i"), tex);
                                }
                            }
                            else
                            {
                                if (letras[posicionLetra] == 242)
                                {
                                    if (!tex.Contains(text.Remove(posicionLetra, 1).Insert(posicionLetra, "o")))
                                    {

                                        tex.Add(text.Remove(posicionLetra, 1).Insert(posicionLetra, "o"));
                                        tex = todasPosibilidadesOriginal(text.Remove(posicionLetra, 1).Insert(posicionLetra, "o"), tex);
                                    }
                                }
                                else
                                {
                                    if (letras[posicionLetra] == 249)
                                    {
                                        if (!tex.Contains(text.Remove(posicionLetra, 1).Insert(posicionLetra, "u")))
                                        {

                                            tex.Add(text.Remove(posicionLetra, 1).Insert(posicionLetra, "u"));
                                            tex = todasPosibilidadesOriginal(text.Remove(posicionLetra, 1).Insert(posicionLetra, "u"), tex);
                                        }
                                    }
                                }
                            }
                        }
                    }

                }

                if (letras[posicionLetra] == 226 || letras[posicionLetra] == 234 || letras[posicionLetra] == 238 || letras[posicionLetra] == 244 || letras[posicionLetra] == 251)
                {
                    if (letras[posicionLetra] == 226)
                    {
                        if (!tex.Contains(text.Remove(posicionLetra, 1).Insert(posicionLetra, "a")))
                        {

                            tex.Add(text.Remove(posicionLetra, 1).Insert(posicionLetra, "a"));
                            tex = todasPosibilidadesOriginal(text.Remove(posicionLetra, 1).Insert(posicionLetra, "a"), tex);
                        }
                    }
                    else
                    {
                        if (letras[posicionLetra] == 234)
                        {
                            if (!tex.Contains(text.Remove(posicionLetra, 1).Insert(posicionLetra, "e")))
                            {

                                tex.Add(text.Remove(posicionLetra, 1).Insert(posicionLetra, "e"));
                                tex = todasPosibilidadesOriginal(text.Remove(posicionLetra, 1).Insert(posicionLetra, "e"), tex);
                            }
                        }
                        else
                        {
                            if (letras[posicionLetra] == 238)
                            {
                                if (!tex.Contains(text.Remove(posicionLetra, 1).Insert(posicionLetra, "i")))
                                {

                                    tex.Add(text.Remove(posicionLetra, 1).Insert(posicionLetra, "i"));
                                    tex = todasPosibilidadesOriginal(text.Remove(posicionLetra, 1).Insert(posicionLetra, "i"), tex);
                                }
                            }
                            else
                            {
                                if (letras[posicionLetra] == 244)
                                {
                                    if (!tex.Contains(text.Remove(posicionLetra, 1).Insert(posicionLetra, "o")))
                                    {

                                        tex.Add(text.Remove(posicionLetra, 1).Insert(posicionLetra, "o"));
                                        tex = todasPosibilidadesOriginal(text.Remove(posicionLetra, 1).Insert(posicionLetra, "o"), tex);
                                    }
                                }
                                else
                                {
                                    if (letras[posicionLetra] == 251)
                                    {
                                        if (!tex.Contains(text.Remove(posicionLetra, 1).Insert(posicionLetra, "u")))
                                        {

                                            tex.Add(text.Remove(posicionLetra, 1).Insert(posicionLetra, "u"));
                                            tex = todasPosibilidadesOriginal(text.Remove(posicionLetra, 1).Insert(posicionLetra, "u"), tex);
                                        }
                                    }

                                }
                            }
                        }
                    }
                }

            }
            return tex;
        }

        /// <summary>
        /// Pressing Enter in the search box runs the filter immediately.
        /// </summary>
        private void txtFiltro_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                filtoTxt();
                mantenerSeleccioin = true;
            }
        }

        /// <summary>
        /// When editing starts on a non-empty text editor, the caret moves to the end of the
        /// current text.
        /// </summary>
        private void txtFiltro_EditModeStarted(object sender, EditModeStartedEventArgs e)
        {
            if (sender.GetType() == typeof(Infragistics.Windows.Editors.XamTextEditor))
            {
                Infragistics.Windows.Editors.XamTextEditor chkBx = sender as Infragistics.Windows.Editors.XamTextEditor;
                if (chkBx.Value != null && !string.IsNullOrEmpty(txtFiltro.Value.ToString()))
                {
                    chkBx.SelectionStart = txtFiltro.Text.Length;
                }
            }
        }

        #endregion

        /// <summary>
        /// When editing ends, the search box is removed from tab order and focus moves to the
        /// manufacturer combo.
        /// </summary>
        private void txtFiltro_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            txtFiltro.IsTabStop = false;
            cmbFabricante.Focus();
        }

        /// <summary>
        /// Grid widths are recalculated only when width or height changes by more than 0.1 from the
        /// last stored size. A change from 800 to 800.05 is ignored, while a change to 801 updates
        /// the stored size and resizes the grid.
        /// </summary>
        private void grdPrincipal_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Math.Abs(e.NewSize.Width - previousWidth) > 0.1F ||
                Math.Abs(e.NewSize.Height - previousHeight) > 0.1F)
            {
                previousWidth = e.NewSize.Width;
                previousHeight = e.NewSize.Height;
                SetGridWidth(grdArchivos);
            }
        }

        #endregion
    }
}
