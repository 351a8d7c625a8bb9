/*
 * Lists the Revit groups in the active project next to their catalog status for one manufacturer,
 * and lets the user rename a group or queue one or all of them for upload. The constructor looks
 * up the manufacturer name, gets the project groups from GroupManagement, and binds the analysed
 * InfoGroups list to a two-band grid: group rows and their object rows. Picking a row copies its
 * group name into txtActualGroupName, and the text-changed handler then turns the action buttons
 * on or off. Renaming and processing both end either by calling InicializarDatos again or by
 * closing the form.
 */
using Autodesk.Revit.DB;
using IxviRio.UpdateBIM.Core.Model;
using Infragistics.Win.UltraWinGrid;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model.Groups;
using IxviRio.UpdateBIM.Manage.Model;
using System.IO;

namespace IxviRio.UpdateBIM.Revit.Groups
{
    public partial class FrmGrupos : Form
    {
        Autodesk.Revit.UI.UIApplication uiapp;
        public string nameFile;
        string rutaDocumento;
        string nameManufacturer;
        List<GroupClass> groups;
        /// <summary>
        /// Grid data source; starts as an empty list so the Load handler and the processing loops
        /// can read Count before any analysis has run.
        /// </summary>
        public List<InfoGroups> infoGroups = new List<InfoGroups>();
        public ManageFamilyClass manageFamilyClass;
        ManageManufacturer manageManufacturer;
        public string IdManufacturer;

        /// <summary>
        /// All fields are assigned before InitializeComponent and InicializarDatos because
        /// InicializarDatos reads IdManufacturer and writes to grid and button controls that only
        /// exist once InitializeComponent has run.
        /// </summary>
        public FrmGrupos(Autodesk.Revit.UI.UIApplication uiapp, string rutaDocumento, string nameFile, string IdManufacturer, ManageFamilyClass manageFamilyClass, ManageManufacturer manageManufacturer)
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
        /// Doubles each single quote so a value stays inside a quoted SQL literal, e.g. it's
        /// becomes it''s; a null input gives null back.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            return valor?.Replace("'", "''");
        }

        /// <summary>
        /// Loads the manufacturer, analyses the project groups, binds the grid and sets button
        /// states; it is also called again after a rename to reload everything.
        /// </summary>
        private void InicializarDatos()
        {
            string query = "SELECT Name from Manufacturer where Id = '" + EscaparSql(IdManufacturer) + "'";

            DataTable tabla = new DataTable();
            tabla = Conexiones.ConsultaSql(query);

            // The name is taken only when exactly one row comes back; otherwise nameManufacturer
            // keeps its previous value, which is null on the first call and stops the load below.
            if (tabla != null && tabla.Rows.Count == 1)
            {
                nameManufacturer = tabla.Rows[0].ItemArray[0].ToString();
            }

            if (string.IsNullOrEmpty(nameManufacturer))
            {
                Mensajes.MostrarError(Conversion.Idioma("No se ha especificado un usuario valido"));
                return;
            }

            groups = GroupManagement.GroupList();//aqui puedes ver los grupos que hay en el documento o project
            
            if(groups != null && groups.Count > 0)
            {
                // When the project has no groups this is skipped, and infoGroups keeps whatever
                // list it already held.
                infoGroups = GroupManagement.AnalizarGrupos(groups, IdManufacturer);
            }
            
            if (infoGroups != null && infoGroups.Count > 0)
            {
                grdGrupos.DataSource = infoGroups;
                // Band 0 holds the InfoGroups rows and band 1 the ObjectsGroup rows under each
                // group; the column keys must match those types' property names or the indexer
                // lookups fail.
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

                // Hides the rename editor and the Process All button before deciding below whether
                // Process All is shown again.
                ActualizarControles();

                // Warns about the first group whose name is already registered for this
                // manufacturer and then stops; any later duplicates get no warning.
                foreach (InfoGroups g in infoGroups)
                {
                    if (GroupController.ExistsGroup(g.NameGroup, IdManufacturer))
                    {
                        Mensajes.MostrarAviso(Conversion.Idioma("Name already exists: ") + " " + g.NameGroup + Conversion.Idioma(" for this manufacturere. \nwill not be prosecuted..."));
                        break;
                    }
                }

                // Process All appears only when there are at least two distinct group names; for
                // names A, A, B the count is 2 and the caption reads "Process All: 2".
                if (Enumerable.Count(Enumerable.Distinct(from g in infoGroups select g.NameGroup)) > 1)
                {
                    btnProcesarTodos.Enabled = true;
                    btnProcesarTodos.Visible = true;

                    btnProcesarTodos.Text = Conversion.Idioma("Process All:") + " " + Enumerable.Count(Enumerable.Distinct(from g in infoGroups select g.NameGroup));
                }

            }
            else
            {
                Mensajes.MostrarInfo(Conversion.Idioma("There are no pending groups to process in this project."));
                return;
            }

            btnRenameGroup.Enabled = true;          

            // No group is selected on the first load or right after a rename, so the action
            // buttons start disabled until txtActualGroupName_TextChanged turns them on.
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

        private void ActualizarControles()
        {
            txtGroupName.Visible = false;
            btnCambioNombre.Visible = false;
            btnCambioNombreCancel.Visible = false;

            btnProcesarTodos.Visible = false;
        }




        private void FrmGrupos_Load(object sender, EventArgs e)
        {
            // InicializarDatos leaves infoGroups empty when nothing is pending, so the form closes
            // as soon as it opens.
            if (infoGroups != null && infoGroups.Count > 0)
            {
                Text = Conversion.Idioma("Group Manager");
                btnProcesar.Text = Conversion.Idioma("Process Selected");
                btnRenameGroup.Text = Conversion.Idioma("Rename");
                btnCambioNombre.Text = Conversion.Idioma("Ok");
                btnCambioNombreCancel.Text = Conversion.Idioma("Cancel");
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// A top-level row gives its own group name; for an object row the name comes from its
        /// parent group row, so clicking either one queues the same group.
        /// </summary>
        private void btnProcesar_Click(object sender, EventArgs e)
        {
            List<string> listaAProcesar = new List<string>();
            if(grdGrupos.ActiveRow != null && !grdGrupos.ActiveRow.HasParent() && !string.IsNullOrEmpty(grdGrupos.ActiveRow.Cells["NameGroup"].Value?.ToString() ?? ""))
            {
                listaAProcesar.Add(grdGrupos.ActiveRow.Cells["NameGroup"].Value?.ToString() ?? "");
            }
            else if(grdGrupos.ActiveRow != null && !string.IsNullOrEmpty(grdGrupos.ActiveRow.ParentRow.Cells["NameGroup"].Value?.ToString() ?? ""))
            {
                listaAProcesar.Add(grdGrupos.ActiveRow.ParentRow.Cells["NameGroup"].Value?.ToString() ?? "");
            }

            if (listaAProcesar != null && listaAProcesar.Count > 0)
            {
                // The form closes only when a name was found; with no active row it stays open.
                ProcesarListaGrupos(listaAProcesar);
                this.Close();
            }
        }

        /// <summary>
        /// Handles the names one at a time; for each name it lists the other groups that hold
        /// objects unknown to UpdateBIM or needing an update, then registers the name through
        /// AltaNuevoGrupoTemporal.
        /// </summary>
        private void ProcesarListaGrupos(List<string> listaAProcesar)
        {            
            foreach (string s in listaAProcesar)
            {
                rutaDocumento = Path.Combine(Conexiones.FamilyFolder + "\\" + nameManufacturer, rutaDocumento);

                List<string> gruposErroneos = new List<string>();
                //Mostrar conjuntos sin actualizar o con cambios sin guardar
                if (infoGroups != null)
                {                    
                    foreach (InfoGroups gd in infoGroups)
                    {
                        foreach(ObjectGroup og in gd.ObjectsGroup)
                        {
                            if (og.existeEnUpdateBIM == false)
                            {
                                // A group is listed only once, and only when it is not itself in
                                // the list being processed.
                                if (!gruposErroneos.Contains(gd.NameGroup) && !listaAProcesar.Contains(gd.NameGroup))
                                {
                                    gruposErroneos.Add(gd.NameGroup);
                                }
                            }

                            if (og.hayQueActualizar)
                            {       
                                if (!gruposErroneos.Contains(gd.NameGroup) && !listaAProcesar.Contains(gd.NameGroup))
                                {
                                    gruposErroneos.Add(gd.NameGroup);
                                }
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
                        foreach (string gr in listaAProcesar)
                        {
                            // Only the entry equal to the current outer name is registered here,
                            // so each name is handled once for each time it appears in the list.
                            if (!string.IsNullOrEmpty(gr) && gr == s)
                            {
                                GroupManagement.AltaNuevoGrupoTemporal(gr, IdManufacturer, manageFamilyClass);
                            }
                        }
                    }

                    if (listaAProcesar.Count == 0)
                    {
                        if (gruposErroneos.Count > 0)
                        {
                            string CadenaMensaje = string.Empty;
                            foreach (string gr in gruposErroneos)
                            {
                                if (string.IsNullOrEmpty(CadenaMensaje))
                                {
                                    CadenaMensaje = gr + "\n";
                                }
                                else
                                {
                                    CadenaMensaje = CadenaMensaje + gr + "\n";
                                }
                            }
                            Mensajes.MostrarError(Conversion.Idioma("There are group elements: \n") + CadenaMensaje + Conversion.Idioma("that do not belong to UpdateBIM"));
                            return;
                        }
                    }
                }
                catch (Exception e)
                {
                    throw;
                }
            }
        }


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
        /// These settings run when the layout is created and replace some designer values, for
        /// example single-column sorting in place of multi-column sorting, and single-row
        /// selection.
        /// </summary>
        private void grdGrupos_InitializeLayout(object sender, InitializeLayoutEventArgs e)
        {
            e.Layout.Override.CellClickAction = CellClickAction.RowSelect;
            e.Layout.Override.SelectTypeRow = SelectType.Single;
            e.Layout.Override.HeaderClickAction = HeaderClickAction.SortSingle;
            e.Layout.Override.RowSizing = RowSizing.AutoFree;
            e.Layout.Override.AllowGroupCollapsing = Infragistics.Win.DefaultableBoolean.True;
        }

        private void grdGrupos_AfterRowActivate(object sender, EventArgs e)
        {

        }

        private void grdGrupos_AfterCellUpdate(object sender, CellEventArgs e)
        {
          
        }

        /// <summary>
        /// Colours object rows by catalog state: present and needing an update gives light yellow,
        /// present and current gives light green, and not present keeps the default colour.
        /// </summary>
        private void grdGrupos_InitializeRow(object sender, InitializeRowEventArgs e)
        {
            // Only rows with more than two cells are checked; these are expected to be the object
            // rows that carry the two status columns.
            if (e.Row.Cells.Count > 2)
            {
                try
                {
                    string existeEnUpdateBIM = string.Empty;
                    string hayQueActualizar = string.Empty;
                    if(e.Row.Cells.Count > 2)
                    {
                        if(e.Row.Cells["existeEnUpdateBIM"] != null)
                        {
                            // The bool values are compared through their string form, so a true
                            // value reads as "True".
                            existeEnUpdateBIM = e.Row.Cells["existeEnUpdateBIM"].Value.ToString();
                            hayQueActualizar = e.Row.Cells["hayQueActualizar"].Value.ToString();
                        }                        
                    }

                    if (!string.IsNullOrEmpty(existeEnUpdateBIM) && existeEnUpdateBIM == "True")//existe en UpdateBIM
                    {
                        if (!string.IsNullOrEmpty(hayQueActualizar) && hayQueActualizar == "True")//hay que actualizar
                        {
                            e.Row.Appearance.BackColor = System.Drawing.Color.LightYellow;
                        }
                        else
                        {
                            e.Row.Appearance.BackColor = System.Drawing.Color.LightGreen;
                        }
                    }

                }
                catch (Exception er)
                {                    
                }
            }
        }

        private void grdGrupos_AfterSelectChange(object sender, AfterSelectChangeEventArgs e)
        {
            try
            {
                if (grdGrupos.Selected.Rows.Count > 0)
                {
                    // Object rows have at least the ten band 1 columns set up in InicializarDatos,
                    // so this check passes only group rows, and only those fill the current-name
                    // box.
                    if (grdGrupos.Selected.Rows[0].Cells.Count < 10)
                    {
                        txtActualGroupName.Text = grdGrupos.Selected.Rows[0].Cells["NameGroup"].Text;
                    }                    
                }
            }
            catch (Exception er)
            {                
            }
        }

        /// <summary>
        /// Group-by rows open fully expanded so their object rows show without extra clicks.
        /// </summary>
        private void grdGrupos_InitializeGroupByRow(object sender, InitializeGroupByRowEventArgs e)
        {
            e.Row.ExpandAll();
        }

        /// <summary>
        /// Renames the selected group's type when the new name is free for this manufacturer, then
        /// reloads the form's data.
        /// </summary>
        private void btnCambioNombre_Click(object sender, EventArgs e)
        {
            // The check ignores case: renaming Wall to WALL counts as the same name and is
            // rejected.
            if(!string.IsNullOrEmpty(txtActualGroupName.Text.ToUpper()) && !string.IsNullOrEmpty(txtGroupName.Text.ToUpper()) && txtActualGroupName.Text.ToUpper() == txtGroupName.Text.ToUpper())
            {
                Mensajes.MostrarError(Conversion.Idioma("A Group with that name already exists in the project"));
                txtGroupName.Focus();
                return;
            }

            if (!string.IsNullOrEmpty(txtGroupName.Text) && !string.IsNullOrEmpty(IdManufacturer))
            {
                // Looks for a FamilyItem with the new name for this manufacturer, since names
                // cannot repeat within one manufacturer.
                string query = "SELECT Id, IsGroup from FamilyItem where Name = '" + EscaparSql(txtGroupName.Text) + "' AND IdManufacturer = '" + EscaparSql(IdManufacturer) + "'";

                DataTable tabla= new DataTable();
                tabla = Conexiones.ConsultaSql(query);

                if (tabla != null && tabla.Rows.Count > 0)
                {
                    // A match only gives the user a prompt; the rename is skipped whatever the
                    // answer.
                    if (Mensajes.PreguntarSiNo(Conversion.Idioma("A file with that name already exists on the system.\nIt cannot be repeated for the same manufacturer.")))
                    {
                        txtGroupName.Focus();
                        btnRenameGroup.Visible = true;
                    }
                }
                else
                {
                    Document doc = App.Document;
                    List<GroupType> collectorGroups = Enumerable.ToList(Enumerable.Cast<GroupType>(new FilteredElementCollector(doc).OfClass(typeof(GroupType))));
                    
                    // Searches every group type for a placed group whose name matches, and renames
                    // that group's type; the break leaves only the inner loop.
                    foreach (GroupType g in collectorGroups)
                    {
                        foreach (Group gru in g.Groups)
                        {
                            if (gru.Name == txtActualGroupName.Text)
                            {
                                gru.GroupType.Name= txtGroupName.Text;
                                // Clearing the box fires the text-changed handler, which disables
                                // the action buttons until a group is picked again.
                                txtActualGroupName.Text = "";                                
                                break;
                            }
                        }
                    }
                }

            }

            // Runs on every path, including a rejected name, so the grid and buttons are rebuilt
            // from the current project each time.
            InicializarDatos();            
        }

        /// <summary>
        /// Hides the rename editor and lets Rename be pressed again; the current name is left as it
        /// is.
        /// </summary>
        private void btnCambioNombreCancel_Click(object sender, EventArgs e)
        {
            btnCambioNombre.Visible =
                btnCambioNombreCancel.Visible =
                txtGroupName.Visible = false;
            btnRenameGroup.Enabled = true;
        }

        /// <summary>
        /// Queues each distinct, non-empty group name not yet registered for the manufacturer,
        /// processes them, and closes the form even when none were queued.
        /// </summary>
        private void btnProcesarTodos_Click(object sender, EventArgs e)
        {
            List<string> gruposAProcesar = new List<string>();            

            foreach (InfoGroups gd in infoGroups)
            {
                // Names already registered are skipped, which matches the warning shown during
                // loading.
                if (GroupController.ExistsGroup(gd.NameGroup, IdManufacturer))
                {
                    continue;
                }
                else
                {
                    if (!string.IsNullOrEmpty(gd.NameGroup))
                    {
                        if (!gruposAProcesar.Contains(gd.NameGroup))
                        {
                            gruposAProcesar.Add(gd.NameGroup);
                        }
                    }
                }
            }


            if (gruposAProcesar != null && gruposAProcesar.Count > 0)
            {
                ProcesarListaGrupos(gruposAProcesar);
            }

            this.Close();
        }

        /// <summary>
        /// Enter confirms the rename and Escape cancels it, going through the buttons so that one
        /// handler covers both the keyboard and the mouse.
        /// </summary>
        private void txtGroupName_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                btnCambioNombre.PerformClick();
            }
            else if (e.KeyCode == Keys.Escape)
            {
                btnCambioNombreCancel.PerformClick();
            }
        }

        private void grdGrupos_BeforeRowActivate(object sender, RowEventArgs e)
        {
            

        }

        /// <summary>
        /// Ties the three action buttons to whether a group name is present; an empty box disables
        /// all three.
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
