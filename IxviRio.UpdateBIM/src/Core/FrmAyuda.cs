/*
 * Shows the add-in's name and version in a fixed dialog whose one button is both accept and cancel
 * button, so Enter and Escape close it with OK. Load replaces the designer's placeholder texts.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IxviRio.UpdateBIM.Core
{
    /// <summary>
    /// Ventana "About" del add-in: nombre y versión. Con nuevaVersion avisa además de que hay
    /// una versión nueva disponible.
    /// </summary>
    public class FrmAyuda : Form
    {
        private Label lblNombre;
        private Label lblVersion;
        private Label lblNuevaVersion;
        private Button btnAceptar;

        public FrmAyuda(bool nuevaVersion)
        {
            InitializeComponent();
            // Must run after InitializeComponent, which creates the label; when the flag is false
            // the notice stays hidden.
            lblNuevaVersion.Visible = nuevaVersion;
        }

        private void FrmAyuda_Load(object sender, EventArgs e)
        {
            Text = Conversion.Idioma("About");
            lblNombre.Text = Mensajes.NombreAplicacion;
            lblVersion.Text = Conversion.Idioma("Versión") + " " + AppCore.VERSION;
            lblNuevaVersion.Text = Conversion.Idioma("Hay una nueva versión disponible");
            btnAceptar.Text = Conversion.Idioma("Aceptar");
        }

        private void InitializeComponent()
        {
            lblNombre = new Label();
            lblVersion = new Label();
            lblNuevaVersion = new Label();
            btnAceptar = new Button();
            SuspendLayout();
            // 
            // lblNombre
            // 
            lblNombre.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblNombre.Location = new Point(12, 15);
            lblNombre.Name = "lblNombre";
            lblNombre.Size = new Size(300, 24);
            lblNombre.Text = "IxviRio UpdateBIM";
            // 
            // lblVersion
            // 
            lblVersion.Location = new Point(12, 48);
            lblVersion.Name = "lblVersion";
            lblVersion.Size = new Size(300, 18);
            // 
            // lblNuevaVersion
            // 
            lblNuevaVersion.ForeColor = Color.FromArgb(0, 178, 0);
            lblNuevaVersion.Location = new Point(12, 72);
            lblNuevaVersion.Name = "lblNuevaVersion";
            lblNuevaVersion.Size = new Size(300, 18);
            // 
            // btnAceptar
            // 
            btnAceptar.DialogResult = DialogResult.OK;
            btnAceptar.Location = new Point(237, 100);
            btnAceptar.Name = "btnAceptar";
            btnAceptar.Size = new Size(75, 23);
            btnAceptar.Text = "Aceptar";
            // 
            // FrmAyuda
            // 
            AcceptButton = btnAceptar;
            CancelButton = btnAceptar;
            ClientSize = new Size(324, 135);
            Controls.Add(lblNombre);
            Controls.Add(lblVersion);
            Controls.Add(lblNuevaVersion);
            Controls.Add(btnAceptar);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmAyuda";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "About";
            Load += FrmAyuda_Load;
            ResumeLayout(false);
        }
    }
}
