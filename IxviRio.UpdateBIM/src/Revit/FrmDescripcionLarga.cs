/*
 * Shows a given text in a resizable tool window with a translated title.
 */
using IxviRio.UpdateBIM.Core;
using Infragistics.Win.Misc;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace IxviRio.UpdateBIM.Revit
{
    public class FrmDescripcionLarga : Form
    {
        private UltraLabel lblText;
        private IContainer components = null;

        /// <summary>
        /// The text replaces the designer placeholder after InitializeComponent. The label is
        /// anchored on all sides, so it grows with the window up to 600 by 600.
        /// </summary>
        public FrmDescripcionLarga(string texto)
        {
            InitializeComponent();
            this.Text = Conversion.Idioma("Descripcion");
            lblText.Text = texto;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmDescripcionLarga));
            lblText = new UltraLabel();
            SuspendLayout();
            // 
            // lblText
            // 
            lblText.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lblText.Font = new Font("Roboto", 12F);
            lblText.Location = new Point(12, 12);
            lblText.Name = "lblText";
            lblText.Size = new Size(414, 185);
            lblText.TabIndex = 0;
            lblText.Text = "Descripcion";
            // 
            // FrmDescripcionLarga
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            ClientSize = new Size(438, 209);
            Controls.Add(lblText);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximumSize = new Size(600, 600);
            Name = "FrmDescripcionLarga";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Descripcion";
            ResumeLayout(false);
        }
    }
}
