/*
 * Asks the user to choose the rotation axis with two check boxes kept mutually exclusive, and
 * stores "X" or "Y" in the public eje field when Aceptar is pressed.
 */
using IxviRio.UpdateBIM.Core;
using System;
using System.Windows.Forms;

namespace IxviRio.UpdateBIM.Revit.Json
{
    public partial class FrmIndicarEje : Form
    {
        #region Private variables
        public string eje = string.Empty;

        #endregion
        #region Public Constructor
        /// <summary>
        /// Constructor only form
        /// </summary>
        public FrmIndicarEje(string eje)
        {
            InitializeComponent();
            this.eje = eje;
        }

        #endregion
        #region Events

        private void FrmIndicarEje_Load(object sender, EventArgs e)
        {
            // Both boxes start unchecked, so checking X fires chkX_CheckedChanged, which clears Y;
            // the next line then changes nothing and raises no event.
            chkX.Checked = true;
            chkY.Checked = false;
            lblEjeRotacion.Text = Conversion.Idioma("Eje de rotación: ");
            btnAceptar.Text = Conversion.Idioma("Aceptar");
            Text = Conversion.Idioma("Indicar eje de rotación");
        }
        /// <summary>
        /// Unchecking one box checks the other, so exactly one stays checked; the two handlers stop
        /// calling each other because setting an unchanged Checked value raises no event.
        /// </summary>
        private void chkX_CheckedChanged(object sender, EventArgs e)
        {
            if (chkX.Checked)
            {
                chkY.Checked = false;
            }
            else
            {
                chkY.Checked = true;
            }
        }

        private void chkY_CheckedChanged(object sender, EventArgs e)
        {
            if (chkY.Checked)
            {
                chkX.Checked = false;
            }
            else
            {
                chkX.Checked = true;
            }
        }

        private void btnAceptar_Click(object sender, EventArgs e)
        {
            // If the form closes without this button, eje keeps the value passed to the
            // constructor.
            if (chkX.Checked)
            {
                eje = "X";
            }
            else
            {
                eje = "Y";
            }
            Close();
        }
        #endregion
        #region Protected Methods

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
