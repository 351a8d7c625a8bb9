using System;
using System.Drawing;
using System.Windows.Forms;
using IxviRio.UpdateBIM.Core;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Mensaje del usuario al responsable de la empresa que paga su licencia. Se envía con
    /// Emails.EnviarEmail, que lo deja en UsersEmailInvitation para su entrega.
    /// </summary>
    public class FrmMensajeAdministrador : Form
    {
        private readonly string emailUsuario;
        private readonly string emailResponsable;
        private readonly string nombreEmpresa;

        private Label lblPara;
        private TextBox txtMensaje;
        private Button btnEnviar;
        private Button btnCancelar;

        public FrmMensajeAdministrador(string emailUsuario, string emailResponsable, string nombreEmpresa)
        {
            // The three values are stored before InitializeComponent, so the Load handler can
            // build the recipient line from them when it runs later.
            this.emailUsuario = emailUsuario;
            this.emailResponsable = emailResponsable;
            this.nombreEmpresa = nombreEmpresa;
            InitializeComponent();
        }

        private void FrmMensajeAdministrador_Load(object sender, EventArgs e)
        {
            Text = Conversion.Idioma("Enviar mensaje al administrador");
            // The line shows the translated "Para", then the company name, then the responsible's
            // address in angle brackets.
            lblPara.Text = Conversion.Idioma("Para") + ": " + nombreEmpresa + " <" + emailResponsable + ">";
            btnEnviar.Text = Conversion.Idioma("Enviar");
            btnCancelar.Text = Conversion.Idioma("Cancelar");
        }

        private void btnEnviar_Click(object sender, EventArgs e)
        {
            // Text made only of spaces or line breaks counts as empty, so nothing is sent.
            if (string.IsNullOrWhiteSpace(txtMensaje.Text))
            {
                Mensajes.MostrarAviso(Conversion.Idioma("Debe escribir un mensaje"));
                return;
            }

            // EnviarEmail does not read emailReplyTo, so the sender also goes in the text.
            string asunto = Conversion.Idioma("Mensaje de un usuario de IxviRio UpdateBIM");
            string texto = Conversion.Idioma("De") + ": " + emailUsuario + Environment.NewLine + Environment.NewLine + txtMensaje.Text;
            Emails.EnviarEmail(emailResponsable, nombreEmpresa, asunto, texto, true, emailUsuario);

            // OK is set only after EnviarEmail has returned. The cancel button closes the form
            // with Cancel through its own DialogResult.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            lblPara = new Label();
            txtMensaje = new TextBox();
            btnEnviar = new Button();
            btnCancelar = new Button();
            SuspendLayout();
            // 
            // lblPara
            // 
            lblPara.Location = new Point(12, 12);
            lblPara.Name = "lblPara";
            lblPara.Size = new Size(460, 18);
            // 
            // txtMensaje
            // 
            txtMensaje.Location = new Point(12, 36);
            txtMensaje.Multiline = true;
            txtMensaje.Name = "txtMensaje";
            txtMensaje.ScrollBars = ScrollBars.Vertical;
            txtMensaje.Size = new Size(460, 180);
            txtMensaje.TabIndex = 0;
            // 
            // btnEnviar
            // 
            btnEnviar.Location = new Point(316, 226);
            btnEnviar.Name = "btnEnviar";
            btnEnviar.Size = new Size(75, 23);
            btnEnviar.TabIndex = 1;
            btnEnviar.Text = "Enviar";
            btnEnviar.Click += btnEnviar_Click;
            // 
            // btnCancelar
            // 
            btnCancelar.DialogResult = DialogResult.Cancel;
            btnCancelar.Location = new Point(397, 226);
            btnCancelar.Name = "btnCancelar";
            btnCancelar.Size = new Size(75, 23);
            btnCancelar.TabIndex = 2;
            btnCancelar.Text = "Cancelar";
            // 
            // FrmMensajeAdministrador
            // 
            CancelButton = btnCancelar;
            ClientSize = new Size(484, 261);
            Controls.Add(lblPara);
            Controls.Add(txtMensaje);
            Controls.Add(btnEnviar);
            Controls.Add(btnCancelar);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmMensajeAdministrador";
            StartPosition = FormStartPosition.CenterParent;
            Text = "FrmMensajeAdministrador";
            Load += FrmMensajeAdministrador_Load;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
