/*
 * Lets the user pick one of a manufacturer's languages and saves it as that user's default for the
 * manufacturer. The constructor binds the grid and preselects the current default before the form
 * is shown. The Load handler then translates the button captions. Double-clicking a row or
 * pressing Accept copies the active row into languageSelected, saves it and closes with OK, so
 * callers read languageSelected only after an OK result.
 */
#region Referencias de espacios de nombres

using Autodesk.Revit.UI;
using Infragistics.Win.UltraWinGrid;
using System;
using System.Windows.Forms;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;

#endregion

namespace IxviRio.UpdateBIM.Revit
{
    public partial class FrmCambioIdioma : Form
    {
        Guid idManufacturer;
        /// <summary>
        /// Stays null until a row is confirmed; it is set just before the form closes with OK.
        /// </summary>
        internal Language languageSelected;
        UIApplication uiapp;

        public FrmCambioIdioma(Guid idManufacturer, UIApplication uiapp)
        {
            InitializeComponent();

            this.idManufacturer = idManufacturer;
            this.uiapp = uiapp;
           
            loadIdiomasManufacturer();
        }

        private void loadIdiomasManufacturer()
        {
            grdIdiomas.DataSource = cManageManufacturer.GetLanguagesManufacturer(idManufacturer);
         
            Guid idIdiomaUserManufaturer = cManageManufacturer.GetLanguagesManufacturerUserDefault(idManufacturer);
            // Ids are compared as strings. A null Id cell becomes an empty string and never
            // matches. The loop returns at the first match, so at most one row is preselected.
            foreach (UltraGridRow row in grdIdiomas.Rows)
            {
                String idIdioma = row.Cells["Id"].Value?.ToString() ?? "";
                if (idIdioma == idIdiomaUserManufaturer.ToString())
                {
                    grdIdiomas.ActiveRow = row;
                    row.Selected = true;
                    return;
                }
            }
        }

        private void grdIdiomas_InitializeLayout(object sender, InitializeLayoutEventArgs e)
        {
            // Id and ISO are hidden but stay in the bound data, so the confirm handlers can still
            // read them from the row.
            e.Layout.Bands[0].Columns["Id"].Hidden = true;
            e.Layout.Bands[0].Columns["ISO"].Hidden = true;
            e.Layout.Bands[0].Columns["IsPrimary"].Hidden = true;
            e.Layout.Bands[0].Columns["Name"].Header.Caption = Conversion.Idioma( "Idioma");
        }

        private void FrmCambioIdioma_Load(object sender, EventArgs e)
        {
            btnCancelar.Text = Conversion.Idioma("Cancelar");
            btnAceptar.Text = Conversion.Idioma("Aceptar");
        }

        private void grdIdiomas_DoubleClickRow(object sender, DoubleClickRowEventArgs e)
        {
            UltraGridRow dr = grdIdiomas.ActiveRow;
            if (dr != null)
            {
                cLanguage.getIdioma(idManufacturer);
                languageSelected = new Language();
                // The casts expect the bound data to hold a Guid in Id and strings in Name and
                // ISO.
                languageSelected.Id = (Guid)dr.Cells["Id"].Value;
                languageSelected.Name = (string)dr.Cells["Name"].Value;
                languageSelected.ISO = (string)dr.Cells["ISO"].Value;
                cManageManufacturer.SetLanguagesManufacturerUserDefault(idManufacturer, languageSelected.Id);
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void btnAceptar_Click(object sender, EventArgs e)
        {
            // With no active row the click does nothing and the dialog stays open.
            UltraGridRow dr = grdIdiomas.ActiveRow;
            if (dr != null)
            {
                cLanguage.getIdioma(idManufacturer);
                languageSelected = new Language();
                languageSelected.Id = (Guid)dr.Cells["Id"].Value;
                languageSelected.Name = (string)dr.Cells["Name"].Value;
                languageSelected.ISO = (string)dr.Cells["ISO"].Value;
                cManageManufacturer.SetLanguagesManufacturerUserDefault(idManufacturer, languageSelected.Id);
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void btnCancelar_Click(object sender, EventArgs e)
        {
            // The stored default is left unchanged.
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
