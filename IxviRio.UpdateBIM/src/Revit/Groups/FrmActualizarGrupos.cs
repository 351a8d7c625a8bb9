/*
 * Shows a list of GroupUpdate entries in an Infragistics grid and lets the user pick one row to
 * update through GroupManagement.ActualizarGrupoYaInsertado. A mouse click on the grid copies the
 * active row's IdItem, NameGroup and element cells into idItem, Variables.NameGroup and element,
 * and the Update button then uses those fields, so a row must be clicked first. On a successful
 * update the form sets GrupoActualizado and Variables.FirstInsertGroup and closes.
 */
using System;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using IxviRio.UpdateBIM.Core;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace IxviRio.UpdateBIM.Revit.Groups
{
    public partial class FrmActualizarGrupos : Form
    {
        #region Private Variables
        /// <summary>
        /// Read from App.Document once, when the form instance is created; row clicks look up the
        /// group type in this document.
        /// </summary>
        private Document document = App.Document;
        private GroupType element;
        /// <summary>
        /// Stays false unless an update succeeds; the caller can read it after the form closes.
        /// </summary>
        public bool GrupoActualizado;
        List<GroupUpdate> groups = new List<GroupUpdate>();
        private Guid idItem = Guid.Empty;

        #endregion
        #region Public Constructor

        /// <summary>
        /// Constructor from Common
        /// </summary>
        public FrmActualizarGrupos(List<GroupUpdate> groups)
        {
            // The caller's list itself is kept and bound to the grid, not a copy.
            this.groups = groups;
            idItem = Guid.Empty;
            InitializeComponent();
            // Must follow InitializeComponent, which creates the grid that CargarDatos binds to.
            CargarDatos();
        }

        #endregion
        #region Events

        private void FrmActualizarGrupos_Load(object sender, EventArgs e)
        {
            Text = Conversion.Idioma("Groups to Update");
            btnUpdate.Text = Conversion.Idioma("Update");
            lblExplicacion.Text = Conversion.Idioma(@"Debe tener en cuenta que solo es posible actualizar un grupo cada vez.") + "\n" + Conversion.Idioma(@"Y debe pulsar Ctrl+V cuando se le pida, el dato necesario esta disponible en el portapapeles");
        }

        /// <summary>
        /// Event to carga the data in the grid from form 
        /// </summary>
        private void CargarDatos()
        {
            grdActualizarGrupos.DataSource = groups;
        }

        /// <summary>
        /// Event to update the click over the row of the grid
        /// </summary>
        private void grdActualizarGrupos_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (grdActualizarGrupos.ActiveRow != null)
                {
                    // A null IdItem becomes an empty string, which Guid.Parse rejects with a
                    // FormatException; the catch below rethrows it.
                    idItem = Guid.Parse(grdActualizarGrupos.ActiveRow.Cells["IdItem"].Value?.ToString() ?? "");
                    Variables.NameGroup = grdActualizarGrupos.ActiveRow.Cells["NameGroup"].Value?.ToString() ?? "";
                    // If the cell does not hold an ElementId, element keeps whatever an earlier
                    // click stored.
                    if (grdActualizarGrupos.ActiveRow.Cells["element"].Value is ElementId returnElement)
                    {
                        element = document.GetElement(returnElement) as GroupType;
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Event to configure the layout of the groups grid
        /// </summary>
        private void grdActualizarGrupos_InitializeLayout(object sender, InitializeLayoutEventArgs e)
        {
            e.Layout.Override.CellClickAction = CellClickAction.RowSelect;
            e.Layout.Override.SelectTypeRow = SelectType.Single;
            // Replaces the designer's SortMulti setting, so only one column sorts at a time.
            e.Layout.Override.HeaderClickAction = HeaderClickAction.SortSingle;
            e.Layout.Override.RowSizing = RowSizing.AutoFree;

            UltraGridBand band2 = e.Layout.Bands[0];
            // Column keys must match GroupUpdate property names; the hidden columns still carry
            // the values read on row click.
            band2.Columns["NameGroup"].Header.Caption = Conversion.Idioma("Group Name");
            band2.Columns["IdItem"].Hidden = true;
            band2.Columns["version"].Hidden = true;
            band2.Columns["element"].Hidden = true;
            band2.Columns["actualizar"].Hidden = true;

            e.Layout.ViewStyle = ViewStyle.SingleBand;
        }

        /// <summary>
        /// Event to update the groups the in Data Base
        /// </summary>
        private void btnUpdate_Click_1(object sender, EventArgs e)
        {
            // idItem stays Guid.Empty until a row is clicked, so the button does nothing before
            // that.
            if (idItem != Guid.Empty)
            {
                try
                {
                    // When the update returns false the form stays open and no flag changes.
                    if (GroupManagement.ActualizarGrupoYaInsertado(idItem, element))
                    {
                        Variables.FirstInsertGroup = false;
                        GrupoActualizado = true;
                        Close();
                    }

                }
                catch (Exception)
                {
                    throw;
                }
            }
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
