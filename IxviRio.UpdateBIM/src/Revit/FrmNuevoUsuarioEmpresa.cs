using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Da acceso a un usuario (por su email) a la empresa del gestor. Un email sin usuario se da
    /// de alta sin autorizar. Cierra con OK cuando el usuario queda en la empresa.
    /// </summary>
    public class FrmNuevoUsuarioEmpresa : Form
    {
        private readonly ManageManufacturer manageManufacturer;

        private Label lblEmail;
        private TextBox txtEmail;
        private Button btnAceptar;
        private Button btnCancelar;

        public FrmNuevoUsuarioEmpresa(ManageManufacturer manageManufacturer)
        {
            this.manageManufacturer = manageManufacturer;
            InitializeComponent();
        }

        private void FrmNuevoUsuarioEmpresa_Load(object sender, EventArgs e)
        {
            Text = Conversion.Idioma("Nuevo usuario") + " - " + manageManufacturer.Name;
            lblEmail.Text = Conversion.Idioma("Email");
            btnAceptar.Text = Conversion.Idioma("Aceptar");
            btnCancelar.Text = Conversion.Idioma("Cancelar");
        }

        private void btnAceptar_Click(object sender, EventArgs e)
        {
            // The address is trimmed before validation, so spaces around it neither fail
            // EmailValido nor get past the duplicate check below.
            string email = txtEmail.Text.Trim();
            if (string.IsNullOrEmpty(email) || !Emails.EmailValido(email))
            {
                Mensajes.MostrarAviso(Conversion.Idioma("El email no es válido"));
                return;
            }

            List<string> usuarios;
            if (!cManageManufacturer.SelectUsersInManufacturer(out usuarios, manageManufacturer.Id))
            {
                // When the member list cannot be read, the form stays open and no message is shown
                // from here.
                return;
            }
            // Case is ignored, so the same address with different casing already in the company
            // counts as a member.
            if (usuarios.Exists(u => string.Equals(u, email, StringComparison.OrdinalIgnoreCase)))
            {
                Mensajes.MostrarAviso(Conversion.Idioma("El usuario ya tiene acceso a la empresa"));
                return;
            }

            // An account is created only for an unknown address. Guid.Empty from NewUserWithEmail
            // means the creation failed.
            if (!cManageUsers.ExistUsusario(email) && cManageUsers.NewUserWithEmail(email) == Guid.Empty)
            {
                Mensajes.MostrarError(Conversion.Idioma("No se ha podido crear el usuario"));
                return;
            }

            // Counted as DeleteUserManufacturer counts: the members after the change, less one.
            if (cManageUsers.NewUserInManufacturer(email, manageManufacturer, usuarios.Count))
            {
                // The dialog closes with OK only once the user has been added to the company.
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                Mensajes.MostrarError(Conversion.Idioma("No se ha podido añadir el usuario"));
            }
        }

        private void InitializeComponent()
        {
            lblEmail = new Label();
            txtEmail = new TextBox();
            btnAceptar = new Button();
            btnCancelar = new Button();
            SuspendLayout();
            // 
            // lblEmail
            // 
            lblEmail.Location = new Point(12, 15);
            lblEmail.Name = "lblEmail";
            lblEmail.Size = new Size(60, 18);
            lblEmail.Text = "Email";
            // 
            // txtEmail
            // 
            txtEmail.Location = new Point(78, 12);
            txtEmail.Name = "txtEmail";
            txtEmail.Size = new Size(294, 20);
            txtEmail.TabIndex = 0;
            // 
            // btnAceptar
            // 
            btnAceptar.Location = new Point(216, 46);
            btnAceptar.Name = "btnAceptar";
            btnAceptar.Size = new Size(75, 23);
            btnAceptar.TabIndex = 1;
            btnAceptar.Text = "Aceptar";
            btnAceptar.Click += btnAceptar_Click;
            // 
            // btnCancelar
            // 
            btnCancelar.DialogResult = DialogResult.Cancel;
            btnCancelar.Location = new Point(297, 46);
            btnCancelar.Name = "btnCancelar";
            btnCancelar.Size = new Size(75, 23);
            btnCancelar.TabIndex = 2;
            btnCancelar.Text = "Cancelar";
            // 
            // FrmNuevoUsuarioEmpresa
            // 
            AcceptButton = btnAceptar;
            CancelButton = btnCancelar;
            ClientSize = new Size(384, 81);
            Controls.Add(lblEmail);
            Controls.Add(txtEmail);
            Controls.Add(btnAceptar);
            Controls.Add(btnCancelar);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmNuevoUsuarioEmpresa";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "FrmNuevoUsuarioEmpresa";
            Load += FrmNuevoUsuarioEmpresa_Load;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
