namespace IxviRio.UpdateBIM.Auth
{
    partial class FrmAutentificacion
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmAutentificacion));
            txtUser = new System.Windows.Forms.TextBox();
            txtPassword = new System.Windows.Forms.TextBox();
            lblUser = new System.Windows.Forms.Label();
            lblPassword = new System.Windows.Forms.Label();
            btnAcept = new System.Windows.Forms.Button();
            lblRegistro = new System.Windows.Forms.Label();
            lblParticion = new System.Windows.Forms.Label();
            lblRecuperarPass = new System.Windows.Forms.Label();
            panel1 = new System.Windows.Forms.Panel();
            chkPassword = new System.Windows.Forms.CheckBox();
            pictureBox1 = new System.Windows.Forms.PictureBox();
            panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
            SuspendLayout();
            // 
            // txtUser
            // 
            txtUser.Font = new System.Drawing.Font("Roboto", 10.25F);
            txtUser.Location = new System.Drawing.Point(43, 67);
            txtUser.Name = "txtUser";
            txtUser.Size = new System.Drawing.Size(300, 24);
            txtUser.TabIndex = 0;
            // 
            // txtPassword
            // 
            txtPassword.Font = new System.Drawing.Font("Roboto", 10.25F);
            txtPassword.Location = new System.Drawing.Point(43, 130);
            txtPassword.Name = "txtPassword";
            txtPassword.Size = new System.Drawing.Size(300, 24);
            txtPassword.TabIndex = 1;
            // 
            // lblUser
            // 
            lblUser.AutoSize = true;
            lblUser.Font = new System.Drawing.Font("Roboto", 12F);
            lblUser.Location = new System.Drawing.Point(43, 41);
            lblUser.Name = "lblUser";
            lblUser.Size = new System.Drawing.Size(49, 19);
            lblUser.TabIndex = 5;
            lblUser.Text = "Email";
            // 
            // lblPassword
            // 
            lblPassword.AutoSize = true;
            lblPassword.Font = new System.Drawing.Font("Roboto", 12F);
            lblPassword.Location = new System.Drawing.Point(43, 104);
            lblPassword.Name = "lblPassword";
            lblPassword.Size = new System.Drawing.Size(90, 19);
            lblPassword.TabIndex = 3;
            lblPassword.Text = "Contraseña";
            // 
            // btnAcept
            // 
            btnAcept.Font = new System.Drawing.Font("Roboto", 12F);
            btnAcept.Location = new System.Drawing.Point(152, 214);
            btnAcept.Name = "btnAcept";
            btnAcept.Size = new System.Drawing.Size(84, 28);
            btnAcept.TabIndex = 2;
            btnAcept.Text = "Acceder";
            btnAcept.UseVisualStyleBackColor = true;
            btnAcept.Click += button1_Click;
            // 
            // lblRegistro
            // 
            lblRegistro.AutoSize = true;
            lblRegistro.Font = new System.Drawing.Font("Roboto", 11F);
            lblRegistro.Location = new System.Drawing.Point(45, 259);
            lblRegistro.Name = "lblRegistro";
            lblRegistro.Size = new System.Drawing.Size(53, 18);
            lblRegistro.TabIndex = 5;
            lblRegistro.Text = "Sign In";
            lblRegistro.Click += lblRegistro_Click;
            lblRegistro.MouseEnter += lblRegistro_MouseEnter;
            lblRegistro.MouseLeave += lblRegistro_MouseLeave;
            // 
            // lblParticion
            // 
            lblParticion.AutoSize = true;
            lblParticion.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            lblParticion.Location = new System.Drawing.Point(101, 259);
            lblParticion.Name = "lblParticion";
            lblParticion.Size = new System.Drawing.Size(13, 18);
            lblParticion.TabIndex = 6;
            lblParticion.Text = "|";
            // 
            // lblRecuperarPass
            // 
            lblRecuperarPass.AutoSize = true;
            lblRecuperarPass.Font = new System.Drawing.Font("Roboto", 11F);
            lblRecuperarPass.Location = new System.Drawing.Point(115, 259);
            lblRecuperarPass.Name = "lblRecuperarPass";
            lblRecuperarPass.Size = new System.Drawing.Size(205, 18);
            lblRecuperarPass.TabIndex = 7;
            lblRecuperarPass.Text = "¿Has olvidado la contraseña?";
            lblRecuperarPass.Click += lblRecuperarPass_Click;
            lblRecuperarPass.MouseEnter += lblRecuperarPass_MouseEnter;
            lblRecuperarPass.MouseLeave += lblRecuperarPass_MouseLeave;
            // 
            // panel1
            // 
            panel1.Anchor = System.Windows.Forms.AnchorStyles.None;
            panel1.BackColor = System.Drawing.Color.White;
            panel1.Controls.Add(chkPassword);
            panel1.Controls.Add(lblRecuperarPass);
            panel1.Controls.Add(txtPassword);
            panel1.Controls.Add(lblParticion);
            panel1.Controls.Add(txtUser);
            panel1.Controls.Add(lblRegistro);
            panel1.Controls.Add(lblUser);
            panel1.Controls.Add(btnAcept);
            panel1.Controls.Add(lblPassword);
            panel1.Location = new System.Drawing.Point(21, 146);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(386, 321);
            panel1.TabIndex = 0;
            // 
            // chkPassword
            // 
            chkPassword.AutoSize = true;
            chkPassword.Font = new System.Drawing.Font("Roboto", 8.25F);
            chkPassword.Location = new System.Drawing.Point(43, 156);
            chkPassword.Name = "chkPassword";
            chkPassword.Size = new System.Drawing.Size(125, 17);
            chkPassword.TabIndex = 8;
            chkPassword.Text = "Mostrar contraseña";
            chkPassword.UseVisualStyleBackColor = true;
            chkPassword.CheckedChanged += chkPassword_CheckedChanged;
            // 
            // pictureBox1
            // 
            pictureBox1.Anchor = System.Windows.Forms.AnchorStyles.None;
            pictureBox1.Image = Revit.Properties.Resources.Logo_IxviRio_Blanco;
            pictureBox1.Location = new System.Drawing.Point(64, 26);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(300, 87);
            pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            pictureBox1.TabIndex = 10;
            pictureBox1.TabStop = false;
            // 
            // FrmAutentificacion
            // 
            AcceptButton = btnAcept;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.Silver;
            ClientSize = new System.Drawing.Size(428, 506);
            Controls.Add(pictureBox1);
            Controls.Add(panel1);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MaximumSize = new System.Drawing.Size(444, 545);
            MinimizeBox = false;
            MinimumSize = new System.Drawing.Size(444, 545);
            Name = "FrmAutentificacion";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Login IxviRio UpdateBIM";
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
            ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TextBox txtUser;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label lblUser;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.Button btnAcept;
        private System.Windows.Forms.Label lblRegistro;
        private System.Windows.Forms.Label lblParticion;
        private System.Windows.Forms.Label lblRecuperarPass;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.CheckBox chkPassword;
    }
}
