/*
 * Shows the current Revit project's groups for one manufacturer in a two-level grid, with group
 * rows on top and their family items beneath. From this grid the user can rename a group type, or
 * pass one group or all groups to GroupManagement.AltaNuevoGrupoTemporal. The constructor stores
 * its context and calls InicializarDatos, which looks up the manufacturer name, builds infoGroups
 * through GroupManagement and binds it to the grid; Load then closes the form if no groups
 * resulted. Selecting a group row copies its name into txtActualGroupName, and that text decides
 * whether the Rename and Process buttons are enabled. A rename changes the Revit group type name
 * and then reruns InicializarDatos to rebuild the grid.
 */
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using Color = System.Drawing.Color;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using IxviRio.UpdateBIM.Core.Model.Groups;
using IxviRio.UpdateBIM.Manage.Model;

namespace IxviRio.UpdateBIM.Revit.Groups
{
    public partial class FrmGrupos : Form
    {
        private UIApplication uiapp;
        public string nameFile;
        /// <summary>
        /// Relative document path; ProcesarListaGrupos combines it with the family folder and
        /// manufacturer name.
        /// </summary>
        private string rutaDocumento;
        /// <summary>
        /// Filled only by InicializarDatos from the Manufacturer table; if it stays empty, loading
        /// stops with an error.
        /// </summary>
        private string nameManufacturer;
        /// <summary>
        /// Grid data source. It starts as an empty list, so if loading stops early, FrmGrupos_Load
        /// sees no groups and closes the form.
        /// </summary>
        public List<InfoGroups> infoGroups = new List<InfoGroups>();
        List<GroupClass> groups;
        public ManageFamilyClass manageFamilyClass;
        ManageManufacturer manageManufacturer;
        public string IdManufacturer;

        public FrmGrupos(UIApplication uiapp,
            string rutaDocumento,
            string nameFile,
            string IdManufacturer,
            ManageFamilyClass manageFamilyClass,
            ManageManufacturer manageManufacturer
            )
        {
            this.uiapp = uiapp;
            this.rutaDocumento = rutaDocumento;
            this.nameFile = nameFile;
            this.IdManufacturer = IdManufacturer;
            this.manageFamilyClass = manageFamilyClass;
            this.manageManufacturer = manageManufacturer;
            InitializeComponent();
            InicializarDatos();
        }
        /// <summary>
        /// Runs from the constructor and again after every rename attempt, so it both loads and
        /// refreshes the grid, its column captions and the button states.
        /// </summary>
        private void InicializarDatos()
        {
            // Single quotes in the id are doubled so the value stays inside the SQL string
            // literal; a null id becomes an empty literal through the null-conditional call.
            string sqlQuery = "SELECT Name from Manufacturer where Id = '" + IdManufacturer?.Replace("'", "''") + "'";
            DataTable dtManufacturer = new DataTable();
            dtManufacturer = Conexiones.ConsultaSql(sqlQuery);
            if (dtManufacturer != null)
            {
                // The manufacturer name is taken only when exactly one row matches; zero or
                // several matches leave nameManufacturer unset.
                if (dtManufacturer.Rows.Count == 1)
                {
                    nameManufacturer = dtManufacturer.Rows[0].ItemArray[0].ToString();
                }
            }
            if (string.IsNullOrEmpty(nameManufacturer))
            {
                Mensajes.MostrarError(Conversion.Idioma("No se ha especificado un usuario valido"));
                return;
            }
            groups = GroupManagement.GroupList();
            if (groups != null && groups.Count > 0)
            {
                // Analysis runs only when the project has groups. Otherwise infoGroups keeps its
                // previous value, which is the empty initial list on first load.
                infoGroups = GroupManagement.AnalizarGrupos(groups, IdManufacturer);
            }
            if (infoGroups != null && infoGroups.Count > 0)
            {
                grdGrupos.DataSource = infoGroups;

                // Band 0 holds the InfoGroups rows and band 1 the ObjectsGroup items of each
                // group; the status and id columns are hidden but stay readable by InitializeRow
                // and ProcesarListaGrupos.
                grdGrupos.DisplayLayout.Bands[0].Columns["NameGroup"].Header.Caption = Conversion.Idioma("Group Name");
                grdGrupos.DisplayLayout.Bands[1].Columns["Id"].Hidden = true;
                grdGrupos.DisplayLayout.Bands[1].Columns["FamilyName"].Header.Caption = Conversion.Idioma("Family");
                grdGrupos.DisplayLayout.Bands[1].Columns["TypeName"].Header.Caption = Conversion.Idioma("Type");
                grdGrupos.DisplayLayout.Bands[1].Columns["IdManufacturer"].Hidden = true;
                grdGrupos.DisplayLayout.Bands[1].Columns["IdItem"].Hidden = true;
                grdGrupos.DisplayLayout.Bands[1].Columns["MD5"].Hidden = true;
                grdGrupos.DisplayLayout.Bands[1].Columns["ManufacturerName"].Header.Caption = Conversion.Idioma("Fabricante");
                grdGrupos.DisplayLayout.Bands[1].Columns["existeEnUpdateBIM"].Hidden = true;
                grdGrupos.DisplayLayout.Bands[1].Columns["hayQueActualizar"].Hidden = true;
                grdGrupos.DisplayLayout.Bands[1].Columns["IdTipos"].Hidden = true;
                // Hides the rename editor and Process All before the checks below decide whether
                // Process All is shown again.
                ActualizarControles();
                foreach (InfoGroups item in infoGroups)
                {
                    // Only the first group name already registered for this manufacturer triggers
                    // the warning; the break prevents one message per group.
                    if (GroupController.ExistsGroup(item.NameGroup, IdManufacturer))
                    {
                        Mensajes.MostrarAviso(Conversion.Idioma("Name already exists: ") + " " + item.NameGroup + Conversion.Idioma(" for this manufacturere. \nwill not be prosecuted..."));
                        break;
                    }
                }
                // Process All appears only when there is more than one distinct name; for example,
                // names A, B, A give 2, and the button reads "Process All: 2".
                if (infoGroups.Select(x => x.NameGroup).Distinct().Count() > 1)
                {
                    btnProcesarTodos.Enabled = true;
                    btnProcesarTodos.Visible = true;
                    btnProcesarTodos.Text = Conversion.Idioma("Process All:") + " " + infoGroups.Select(x => x.NameGroup).Distinct().Count().ToString();
                }
            }
            else
            {
                Mensajes.MostrarInfo(Conversion.Idioma("There are no pending groups to process in this project."));
                return;
            }
            // The button state follows txtActualGroupName, so on first load, with nothing
            // selected, every action button is disabled even if Process All is visible.
            btnRenameGroup.Enabled = true;
            if (txtActualGroupName.Text == "")
            {
                btnRenameGroup.Enabled = false;
                btnProcesar.Enabled = false;
                btnProcesarTodos.Enabled = false;
            }
            else
            {
                btnRenameGroup.Enabled = true;
                btnProcesar.Enabled = true;
                btnProcesarTodos.Enabled = true;
            }
        }
        /// <summary>
        /// Resets the bottom panel to its idle state, with the rename editor hidden.
        /// </summary>
        private void ActualizarControles()
        {
            txtGroupName.Visible = false;
            btnCambioNombre.Visible = false;
            btnCambioNombreCancel.Visible = false;
            btnProcesarTodos.Visible = false;
        }

        private void FrmGrupos_Load(object sender, EventArgs e)
        {
            // The constructor has already run InicializarDatos, so an empty infoGroups here means
            // there was nothing to show or no valid manufacturer.
            if (infoGroups != null && infoGroups.Count > 0)
            {
                this.Text = Conversion.Idioma("Group Manager");
                btnProcesar.Text = Conversion.Idioma("Process Selected");
                btnRenameGroup.Text = Conversion.Idioma("Rename");
                btnCambioNombre.Text = Conversion.Idioma("Ok");
                btnCambioNombreCancel.Text = Conversion.Idioma("Cancel");
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Collects the name of the group that owns the active row: a top-level row gives its own
        /// NameGroup, and a family row gives its parent's NameGroup. For example, activating a
        /// family under group "Lobby" processes "Lobby".
        /// </summary>
        private void btnProcesar_Click(object sender, EventArgs e)
        {
            List<string> opcionesGrupos = new List<string>();
            if (grdGrupos.ActiveRow != null && !grdGrupos.ActiveRow.HasParent())
            {
                if (!string.IsNullOrEmpty(grdGrupos.ActiveRow.Cells["NameGroup"].Value?.ToString() ?? ""))
                {
                    opcionesGrupos.Add(grdGrupos.ActiveRow.Cells["NameGroup"].Value?.ToString() ?? "");
                }
            }
            // This branch runs only when the first one added nothing, which is the case for an
            // active child row.
            if (opcionesGrupos.Count == 0 && grdGrupos.ActiveRow != null)
            {
                if (!string.IsNullOrEmpty(grdGrupos.ActiveRow.ParentRow.Cells["NameGroup"].Value?.ToString() ?? ""))
                {
                    opcionesGrupos.Add(grdGrupos.ActiveRow.ParentRow.Cells["NameGroup"].Value?.ToString() ?? "");
                }
            }
            // The form closes only after a name was found and processed; with no usable active
            // row, the click does nothing.
            if (opcionesGrupos != null && opcionesGrupos.Count > 0)
            {
                ProcesarListaGrupos(opcionesGrupos);
                this.Close();
            }
        }

        /// <summary>
        /// For each requested name, gathers the names of the other groups that have unregistered or
        /// outdated items, then registers the requested group through AltaNuevoGrupoTemporal. Both
        /// callers pass distinct names, so each group is registered once.
        /// </summary>
        private void ProcesarListaGrupos(List<string> listaAProcesar)
        {
            foreach (var itemLista in listaAProcesar)
            {
                // Path.Combine returns rutaDocumento unchanged when it is already an absolute
                // path; the result overwrites the field.
                rutaDocumento = Path.Combine(Conexiones.FamilyFolder + "\\" + nameManufacturer, rutaDocumento);
                List<string> nombreGrupos = new List<string>();
                if (infoGroups != null)
                {
                    foreach (InfoGroups infoGroup in infoGroups)
                    {
                        foreach (ObjectGroup item in infoGroup.ObjectsGroup)
                        {
                            // Groups in the request are excluded, so nombreGrupos lists only other
                            // groups that have an item not in UpdateBIM or needing an update.
                            if (!item.existeEnUpdateBIM && !nombreGrupos.Contains(infoGroup.NameGroup) && !listaAProcesar.Contains(infoGroup.NameGroup))
                            {
                                nombreGrupos.Add(infoGroup.NameGroup);
                            }
                            if (item.hayQueActualizar && !nombreGrupos.Contains(infoGroup.NameGroup) && !listaAProcesar.Contains(infoGroup.NameGroup))
                            {
                                nombreGrupos.Add(infoGroup.NameGroup);
                            }
                        }
                    }
                }
                else
                {
                    Mensajes.MostrarError(Conversion.Idioma("There are no groups to process."));
                    return;
                }

                try
                {
                    if (listaAProcesar.Count > 0)
                    {
                        foreach (string name in listaAProcesar)
                        {
                            if (!string.IsNullOrEmpty(name))
                            {
                                // Matching against itemLista registers only the current outer item
                                // on this pass, rather than the whole list each time.
                                if (name == itemLista)
                                {
                                    GroupManagement.AltaNuevoGrupoTemporal(name, IdManufacturer, manageFamilyClass);
                                }
                            }
                        }
                    }
                    if (listaAProcesar.Count == 0)
                    {
                        if (nombreGrupos.Count > 0)
                        {
                            // Builds a newline-separated list of names for the error text, with
                            // one line per group.
                            string listaNombresParaMensaje = string.Empty;
                            foreach (string itemNombre in nombreGrupos)
                            {
                                if (string.IsNullOrEmpty(listaNombresParaMensaje))
                                {
                                    listaNombresParaMensaje = itemNombre + "\n";
                                }
                                else
                                {
                                    listaNombresParaMensaje += itemNombre + "\n";
                                }
                            }
                            Mensajes.MostrarError(Conversion.Idioma("There are group elements: \n") + listaNombresParaMensaje
                                                    + Conversion.Idioma("that do not belong to UpdateBIM"));
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                    // The exception is rethrown unchanged, so failures reach the click handler
                    // that called this method.
                    throw;
                }
            }
        }

        /// <summary>
        /// Opens the inline editor, prefilled with the current name. Rename is disabled until Ok or
        /// Cancel runs, so the editor can't be opened twice.
        /// </summary>
        private void btnRenameGroup_Click(object sender, EventArgs e)
        {
            txtGroupName.Visible = true;
            txtGroupName.Text = txtActualGroupName.Text;
            btnCambioNombre.Visible = true;
            btnCambioNombreCancel.Visible = true;
            txtGroupName.Focus();
            btnRenameGroup.Enabled = false;
        }

        /// <summary>
        /// Runs when the grid binds. It overrides the designer's multi-column sort with
        /// single-column sort and limits selection to one row, so Selected.Rows[0] is the whole
        /// selection.
        /// </summary>
        private void grdGrupos_InitializeLayout(object sender, Infragistics.Win.UltraWinGrid.InitializeLayoutEventArgs e)
        {
            e.Layout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
            e.Layout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.Single;
            e.Layout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortSingle;
            e.Layout.Override.RowSizing = Infragistics.Win.UltraWinGrid.RowSizing.AutoFree;
            e.Layout.Override.AllowGroupCollapsing = Infragistics.Win.DefaultableBoolean.True;
        }
        private void grdGrupos_AfterRowActivate(object sender, EventArgs e)
        {
        }
        private void grdGrupos_AfterCellUpdate(object sender, Infragistics.Win.UltraWinGrid.CellEventArgs e)
        {

        }
        /// <summary>
        /// Colors item rows by status: in UpdateBIM and needing an update gives light yellow, in
        /// UpdateBIM and current gives light green, and not in UpdateBIM keeps the default color.
        /// </summary>
        private void grdGrupos_InitializeRow(object sender, Infragistics.Win.UltraWinGrid.InitializeRowEventArgs e)
        {
            // Rows with two or fewer cells are skipped, so only rows that can carry the status
            // columns are examined.
            if (e.Row.Cells.Count > 2)
            {
                try
                {
                    string existeEnUpdateBIM = string.Empty;
                    string hayQueActualizarEnUpdateBIM = string.Empty;

                    if (e.Row.Cells.Count > 2 && e.Row.Cells["existeEnUpdateBIM"] != null)
                    {
                        // The bool values print as "True" or "False", which is what the string
                        // comparisons below test.
                        existeEnUpdateBIM = e.Row.Cells["existeEnUpdateBIM"].Value.ToString();
                        hayQueActualizarEnUpdateBIM = e.Row.Cells["hayQueActualizar"].Value.ToString();
                    }
                    if (!string.IsNullOrEmpty(existeEnUpdateBIM) && existeEnUpdateBIM == "True")
                    {
                        if (!string.IsNullOrEmpty(hayQueActualizarEnUpdateBIM) && hayQueActualizarEnUpdateBIM == "True")
                        {
                            e.Row.Appearance.BackColor = Color.LightYellow;
                        }
                        else
                        {
                            e.Row.Appearance.BackColor = Color.LightGreen;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Copies the selected group's name into txtActualGroupName, and its TextChanged handler
        /// then enables the action buttons.
        /// </summary>
        private void grdGrupos_AfterSelectChange(object sender, Infragistics.Win.UltraWinGrid.AfterSelectChangeEventArgs e)
        {
            try
            {
                if (grdGrupos.Selected.Rows.Count > 0)
                {
                    // Item rows have at least ten columns, the ten named in InicializarDatos, so
                    // this test limits the copy to group rows; selecting an item row leaves the
                    // previous name.
                    if (grdGrupos.Selected.Rows[0].Cells.Count < 10)
                    {
                        txtActualGroupName.Text = grdGrupos.Selected.Rows[0].Cells["NameGroup"].Text;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void grdGrupos_InitializeGroupByRow(object sender, Infragistics.Win.UltraWinGrid.InitializeGroupByRowEventArgs e)
        {
            e.Row.ExpandAll();
        }

        /// <summary>
        /// Validates the new name, then renames the Revit group type, and always finishes by
        /// rebuilding the grid through InicializarDatos.
        /// </summary>
        private void btnCambioNombre_Click(object sender, EventArgs e)
        {
            // Rejects a new name equal to the current one ignoring case; for example, "Lobby" to
            // "LOBBY" is refused.
            if (!string.IsNullOrEmpty(txtActualGroupName.Text.ToUpper()) && !string.IsNullOrEmpty(txtGroupName.Text.ToUpper()) && txtActualGroupName.Text.ToUpper() == txtGroupName.Text.ToUpper())
            {
                Mensajes.MostrarError(Conversion.Idioma("A Group with that name already exists in the project"));
                txtGroupName.Focus();
                return;
            }
            if (!string.IsNullOrEmpty(txtGroupName.Text) && !string.IsNullOrEmpty(IdManufacturer))
            {
                // Checks whether a family item with the new name already exists for this
                // manufacturer; single quotes are doubled to keep each value inside its SQL
                // literal.
                string sqlQuery = "SELECT Id, IsGroup from FamilyItem where Name = '" + txtGroupName.Text.Replace("'", "''") + "' AND IdManufacturer = '" + IdManufacturer.Replace("'", "''") + "'";
                DataTable dtManufacturer = new DataTable();
                dtManufacturer = Conexiones.ConsultaSql(sqlQuery);
                if (dtManufacturer != null)
                {
                    if (dtManufacturer.Rows.Count > 0)
                    {
                        // Answering yes only returns focus to the editor and nothing is renamed;
                        // either answer still falls through to the refresh.
                        bool ventanaEliminarPrograma = Mensajes.PreguntarSiNo(Conversion.Idioma("A file with that name already exists on the system.\nIt cannot be repeated for the same manufacturer."));
                        if (ventanaEliminarPrograma)
                        {
                            txtGroupName.Focus();
                            btnRenameGroup.Visible = true;
                        }
                    }
                    else
                    {
                        //cambiar nombre del grupo
                        List<GroupType> groupTypes = new FilteredElementCollector(App.Document).OfClass(typeof(GroupType)).Cast<GroupType>().ToList();
                        // Finds a group instance whose name matches the current name and renames
                        // its GroupType, so every instance of that type takes the new name.
                        foreach (var itemFilter in groupTypes)
                        {
                            foreach (Group itemGroup in itemFilter.Groups)
                            {
                                if (itemGroup.Name == txtActualGroupName.Text)
                                {
                                    itemGroup.GroupType.Name = txtGroupName.Text;
                                    // Clearing the text disables the buttons through TextChanged
                                    // and stops later iterations from matching, because break
                                    // leaves only the inner loop.
                                    txtActualGroupName.Text = "";
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            InicializarDatos();
        }

        /// <summary>
        /// Closes the inline editor without changes and enables Rename again.
        /// </summary>
        private void btnCambioNombreCancel_Click(object sender, EventArgs e)
        {
            btnCambioNombre.Visible = false;
            btnCambioNombreCancel.Visible = false;
            txtGroupName.Visible = false;
            btnRenameGroup.Enabled = true;
        }

        /// <summary>
        /// Processes every distinct, non-empty group name not yet registered for this manufacturer,
        /// and closes the form even when none qualified.
        /// </summary>
        private void btnProcesarTodos_Click(object sender, EventArgs e)
        {
            List<string> opcionesGrupos = new List<string>();
            foreach (var item in infoGroups)
            {
                if (!GroupController.ExistsGroup(item.NameGroup, IdManufacturer) && !string.IsNullOrEmpty(item.NameGroup) && !opcionesGrupos.Contains(item.NameGroup))
                {
                    opcionesGrupos.Add(item.NameGroup);
                }
            }
            if (opcionesGrupos != null && opcionesGrupos.Count > 0)
            {
                ProcesarListaGrupos(opcionesGrupos);
            }
            this.Close();
        }

        /// <summary>
        /// Enter and Escape reuse the Ok and Cancel handlers through PerformClick, so the keyboard
        /// follows the same checks as the buttons.
        /// </summary>
        private void txtGroupName_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                btnCambioNombre.PerformClick();
            }
            else if (e.KeyCode == Keys.Escape)
            {
                btnCambioNombreCancel.PerformClick();
            }
        }

        private void grdGrupos_BeforeRowActivate(object sender, Infragistics.Win.UltraWinGrid.RowEventArgs e)
        {

        }

        /// <summary>
        /// Keeps the three action buttons enabled only while a group name is shown. This also runs
        /// when code sets the text, such as the clear after a rename.
        /// </summary>
        private void txtActualGroupName_TextChanged(object sender, EventArgs e)
        {
            if (txtActualGroupName.Text.Length > 0)
            {
                btnProcesarTodos.Enabled = true;
                btnProcesar.Enabled = true;
                btnRenameGroup.Enabled = true;
            }
            else
            {
                btnProcesarTodos.Enabled = false;
                btnProcesar.Enabled = false;
                btnRenameGroup.Enabled = false;
            }
        }
    }
}
