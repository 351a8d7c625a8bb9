/*
 * A modal-style WinForms dialog telling the user that the signed-in account cannot create or edit
 * families, and offering two paid account options. The constructor stores the email and wires the
 * hover handlers. The Load handler then fills every label with text from Core.Conversion.Idioma,
 * including the email. Clicking either option label, or the meeting button, opens a web page in
 * the system's default handler. The exit button just closes the form.
 */
using Infragistics.Win;
using Infragistics.Win.Misc;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace IxviRio.UpdateBIM.Revit
{
    public class FrmInvitarCuentadePago : Form
    {
        /// <summary>
        /// The email must be stored here, before the form loads, because the Load handler reads it
        /// to build the account message.
        /// </summary>
        public FrmInvitarCuentadePago(string email)
        {
            InitializeComponent();
            _email = email;
            lblManufacturer1.MouseEnter += lblManufacturer1_MouseEnter;
            lblManufacturer1.MouseLeave += lblManufacturer1_MouseLeave;
            lblPrivate1.MouseEnter += lblPrivate1_MouseEnter;
            lblPrivate1.MouseLeave += lblPrivate1_MouseLeave;
        }

        /// <summary>
        /// This pair and the manufacturer pair below change the cursor of the whole form, not just
        /// the label. It becomes Help while the pointer is over the label and returns to Default
        /// when the pointer leaves.
        /// </summary>
        private void lblPrivate1_MouseLeave(object sender, EventArgs e)
        {
            Cursor = Cursors.Default;
        }

        private void lblPrivate1_MouseEnter(object sender, EventArgs e)
        {
            Cursor = Cursors.Help;
        }

        private void lblManufacturer1_MouseLeave(object sender, EventArgs e)
        {
            Cursor = Cursors.Default;
        }

        private void lblManufacturer1_MouseEnter(object sender, EventArgs e)
        {
            Cursor = Cursors.Help;
        }

        /// <summary>
        /// Every text set in InitializeComponent is replaced here by the result of Idioma. A null
        /// email concatenates as an empty string, so the message still builds.
        /// </summary>
        private void FrmInvitarCuentadePago_Load(object sender, EventArgs e)
        {
            Text = Core.Conversion.Idioma("IxviRio UpdateBIM - Comparta su información");
            txtInfo1.Text = Core.Conversion.Idioma("Su cuenta:") + " " + _email + Environment.NewLine + Environment.NewLine +
                                Core.Conversion.Idioma("NO dispone de los permisos adecuados para crear o editar familias en UpdateBIM");

            lblInfo2.Text = Core.Conversion.Idioma("Puede disponer de una cuenta Profesional de UpdateBIM según su perfil");
            lblManufacturer1.Text = Core.Conversion.Idioma("Si es ud. fabricante de productos que son usados en los proyectos de construcción y desea poner a disposición de cualquier usuario de Autodesk Revit");
            lblPrivate1.Text = Core.Conversion.Idioma("Si su empresa precisa colaborar a nivel interno y/o externo con otros usuarios de Autodesk Revit y quiere garantizar el uso de forma privada de sus familias");
            
            lblTituloFabricante.Text = Core.Conversion.Idioma("Fabricante");
            lblTituloNubePrivada.Text = Core.Conversion.Idioma("Nube Privada");

            btnAceptar.Text = Core.Conversion.Idioma("Salir");
            btnSolicitarContactoManufacturer.Text = Core.Conversion.Idioma("Solicitar una reunión 1 a 1");
        }

        private void btnAceptar_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The URL itself is passed through Idioma, so the page opened is whatever that call
        /// returns for this key. UseShellExecute must be true for a URL to go to the default
        /// handler instead of being started as an executable.
        /// </summary>
        private void lblManufacturer1_MouseClick(object sender, MouseEventArgs e)
        {
            var url = Core.Conversion.Idioma("https://bim.ixvirio.com/updatebim/");

            // Any exception from starting the handler is caught and shown as an error naming the
            // URL, so the dialog stays open.
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            catch (Exception)
            {
                Core.Mensajes.MostrarError(Core.Conversion.Idioma("Could not open the link: ") + url);
            }
        }

        /// <summary>
        /// Same open-in-browser steps as the manufacturer label, but this label is wired to Click
        /// rather than MouseClick.
        /// </summary>
        private void lblPrivate1_Click(object sender, EventArgs e)
        {
            var url = Core.Conversion.Idioma("https://bim.ixvirio.com/updatebim-red-privada/");

            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            catch (Exception)
            {
                Core.Mensajes.MostrarError(Core.Conversion.Idioma("Could not open the link: ") + url);
            }
        }

        /// <summary>
        /// Same pattern again, opening the page used to request a one-to-one meeting.
        /// </summary>
        private void btnSolicitarContactoManufacturer_Click(object sender, EventArgs e)
        {
            var url = Core.Conversion.Idioma("https://bim.ixvirio.com/reservar-una-demostracion/");

            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            catch (Exception)
            {
                Core.Mensajes.MostrarError(Core.Conversion.Idioma("Could not open the link: ") + url);
            }
        }

        /// <summary>
        /// The designer container is disposed only when disposing is true, meaning the call came
        /// from Dispose and not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended on the form and both zoom panels while controls are configured, then
        /// resumed at the end, so positions are computed once. Equal minimum and maximum sizes with
        /// a Fixed3D border keep the dialog at 700 by 450.
        /// </summary>
        private void InitializeComponent()
        {
            var appearance1 = new Infragistics.Win.Appearance();
            var appearance3 = new Infragistics.Win.Appearance();
            lblInfo2 = new UltraLabel();
            ultraZoomPanelManufacturer = new UltraZoomPanel();
            lblTituloFabricante = new Label();
            lblManufacturer1 = new UltraLabel();
            btnSolicitarContactoManufacturer = new UltraButton();
            ultraZoomPanelPrivateCloud = new UltraZoomPanel();
            lblTituloNubePrivada = new Label();
            lblPrivate1 = new UltraLabel();
            btnAceptar = new UltraButton();
            txtInfo1 = new TextBox();
            ((ISupportInitialize)ultraZoomPanelManufacturer).BeginInit();
            ultraZoomPanelManufacturer.ClientArea.SuspendLayout();
            ultraZoomPanelManufacturer.SuspendLayout();
            ((ISupportInitialize)ultraZoomPanelPrivateCloud).BeginInit();
            ultraZoomPanelPrivateCloud.ClientArea.SuspendLayout();
            ultraZoomPanelPrivateCloud.SuspendLayout();
            SuspendLayout();
            // 
            // lblInfo2
            // 
            lblInfo2.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblInfo2.Location = new Point(12, 71);
            lblInfo2.Name = "lblInfo2";
            lblInfo2.Size = new Size(660, 27);
            lblInfo2.TabIndex = 1;
            lblInfo2.Text = "Puede disponer de una cuenta profesional de IxviRio UpdateBIM";
            // 
            // ultraZoomPanelManufacturer
            // 
            appearance1.BackColor = SystemColors.GradientInactiveCaption;
            ultraZoomPanelManufacturer.Appearance = appearance1;
            ultraZoomPanelManufacturer.AutoScrollMinSize = new Size(320, 200);
            // 
            // ultraZoomPanelManufacturer.ClientArea
            // 
            ultraZoomPanelManufacturer.ClientArea.Controls.Add(lblTituloFabricante);
            ultraZoomPanelManufacturer.ClientArea.Controls.Add(lblManufacturer1);
            ultraZoomPanelManufacturer.Location = new Point(12, 111);
            ultraZoomPanelManufacturer.Name = "ultraZoomPanelManufacturer";
            ultraZoomPanelManufacturer.Size = new Size(320, 200);
            ultraZoomPanelManufacturer.TabIndex = 8;
            ultraZoomPanelManufacturer.UseOsThemes = DefaultableBoolean.True;
            // 
            // lblTituloFabricante
            // 
            lblTituloFabricante.AutoSize = true;
            lblTituloFabricante.Font = new Font("Segoe UI", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblTituloFabricante.Location = new Point(10, 7);
            lblTituloFabricante.Name = "lblTituloFabricante";
            lblTituloFabricante.Size = new Size(97, 21);
            lblTituloFabricante.TabIndex = 4;
            lblTituloFabricante.Text = "Fabricantes";
            // 
            // lblManufacturer1
            // 
            lblManufacturer1.Font = new Font("Microsoft Sans Serif", 9.75F);
            lblManufacturer1.Location = new Point(14, 42);
            lblManufacturer1.Name = "lblManufacturer1";
            lblManufacturer1.Size = new Size(293, 157);
            lblManufacturer1.TabIndex = 2;
            lblManufacturer1.Text = "Si es ud un fabricante de productos que desea proporcionar a sus clientes";
            lblManufacturer1.MouseClick += lblManufacturer1_MouseClick;
            // 
            // btnSolicitarContactoManufacturer
            // 
            btnSolicitarContactoManufacturer.Location = new Point(379, 327);
            btnSolicitarContactoManufacturer.Name = "btnSolicitarContactoManufacturer";
            btnSolicitarContactoManufacturer.Size = new Size(293, 28);
            btnSolicitarContactoManufacturer.TabIndex = 3;
            btnSolicitarContactoManufacturer.Text = "Solicitar Información";
            btnSolicitarContactoManufacturer.Click += btnSolicitarContactoManufacturer_Click;
            // 
            // ultraZoomPanelPrivateCloud
            // 
            appearance3.BackColor = SystemColors.GradientInactiveCaption;
            appearance3.Image = Properties.Resources.image;
            ultraZoomPanelPrivateCloud.Appearance = appearance3;
            ultraZoomPanelPrivateCloud.AutoScrollMinSize = new Size(320, 200);
            // 
            // ultraZoomPanelPrivateCloud.ClientArea
            // 
            ultraZoomPanelPrivateCloud.ClientArea.Controls.Add(lblTituloNubePrivada);
            ultraZoomPanelPrivateCloud.ClientArea.Controls.Add(lblPrivate1);
            ultraZoomPanelPrivateCloud.Location = new Point(352, 111);
            ultraZoomPanelPrivateCloud.Name = "ultraZoomPanelPrivateCloud";
            ultraZoomPanelPrivateCloud.Size = new Size(320, 200);
            ultraZoomPanelPrivateCloud.TabIndex = 9;
            ultraZoomPanelPrivateCloud.UseFlatMode = DefaultableBoolean.True;
            ultraZoomPanelPrivateCloud.UseOsThemes = DefaultableBoolean.True;
            // 
            // lblTituloNubePrivada
            // 
            lblTituloNubePrivada.AutoSize = true;
            lblTituloNubePrivada.Font = new Font("Segoe UI", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblTituloNubePrivada.Location = new Point(10, 7);
            lblTituloNubePrivada.Name = "lblTituloNubePrivada";
            lblTituloNubePrivada.Size = new Size(114, 21);
            lblTituloNubePrivada.TabIndex = 5;
            lblTituloNubePrivada.Text = "Nube Privada";
            // 
            // lblPrivate1
            // 
            lblPrivate1.Font = new Font("Microsoft Sans Serif", 9.75F);
            lblPrivate1.Location = new Point(14, 42);
            lblPrivate1.Name = "lblPrivate1";
            lblPrivate1.Size = new Size(293, 157);
            lblPrivate1.TabIndex = 2;
            lblPrivate1.Text = "Si desea comaprtir y colaborar con una red privada, puede usar IxviRio UpdateBIM como plataforma colaborativa";
            lblPrivate1.Click += lblPrivate1_Click;
            // 
            // btnAceptar
            // 
            btnAceptar.Location = new Point(597, 376);
            btnAceptar.Name = "btnAceptar";
            btnAceptar.Size = new Size(75, 23);
            btnAceptar.TabIndex = 10;
            btnAceptar.Text = "Aceptar";
            btnAceptar.Click += btnAceptar_Click;
            // 
            // txtInfo1
            // 
            txtInfo1.BorderStyle = BorderStyle.None;
            txtInfo1.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            txtInfo1.Location = new Point(12, 15);
            txtInfo1.Multiline = true;
            txtInfo1.Name = "txtInfo1";
            txtInfo1.Size = new Size(660, 50);
            txtInfo1.TabIndex = 11;
            // 
            // FrmInvitarCuentadePago
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.ButtonHighlight;
            ClientSize = new Size(684, 411);
            Controls.Add(txtInfo1);
            Controls.Add(btnSolicitarContactoManufacturer);
            Controls.Add(btnAceptar);
            Controls.Add(ultraZoomPanelPrivateCloud);
            Controls.Add(ultraZoomPanelManufacturer);
            Controls.Add(lblInfo2);
            FormBorderStyle = FormBorderStyle.Fixed3D;
            MaximizeBox = false;
            MaximumSize = new Size(700, 450);
            MinimizeBox = false;
            MinimumSize = new Size(700, 450);
            Name = "FrmInvitarCuentadePago";
            StartPosition = FormStartPosition.CenterParent;
            Text = "FrmInvitarCuentadePago";
            Load += FrmInvitarCuentadePago_Load;
            ultraZoomPanelManufacturer.ClientArea.ResumeLayout(false);
            ultraZoomPanelManufacturer.ClientArea.PerformLayout();
            ((ISupportInitialize)ultraZoomPanelManufacturer).EndInit();
            ultraZoomPanelManufacturer.ResumeLayout(false);
            ultraZoomPanelPrivateCloud.ClientArea.ResumeLayout(false);
            ultraZoomPanelPrivateCloud.ClientArea.PerformLayout();
            ((ISupportInitialize)ultraZoomPanelPrivateCloud).EndInit();
            ultraZoomPanelPrivateCloud.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();

        }
        private UltraLabel lblInfo2;
        private UltraZoomPanel ultraZoomPanelManufacturer;
        private UltraButton btnSolicitarContactoManufacturer;
        private UltraLabel lblManufacturer1;
        private UltraZoomPanel ultraZoomPanelPrivateCloud;
        private UltraLabel lblPrivate1;
        private UltraButton btnAceptar;
        private Label lblTituloFabricante;
        private Label lblTituloNubePrivada;
        private TextBox txtInfo1;
        /// <summary>
        /// Public and initialised to empty; the constructor overwrites it with its argument.
        /// </summary>
        public string _email = string.Empty;

        private System.ComponentModel.IContainer components = null;
    }
}
