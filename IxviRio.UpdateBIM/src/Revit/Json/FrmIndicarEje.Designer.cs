namespace IxviRio.UpdateBIM.Revit.Json
{
    partial class FrmIndicarEje
    {
        /// <summary>
        ///  Variable del diseñador necesaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Código generado por el diseñador de Windows Forms

        /// <summary>
        ///  Método necesario para admitir el Diseñador. No se puede modificar
        ///  el contenido de este método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            chkX = new System.Windows.Forms.CheckBox();
            chkY = new System.Windows.Forms.CheckBox();
            lblEjeRotacion = new System.Windows.Forms.Label();
            btnAceptar = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // chkX
            // 
            chkX.AutoSize = true;
            chkX.Location = new System.Drawing.Point(41, 45);
            chkX.Name = "chkX";
            chkX.Size = new System.Drawing.Size(33, 17);
            chkX.TabIndex = 0;
            chkX.Text = "X";
            chkX.UseVisualStyleBackColor = true;
            chkX.CheckedChanged += chkX_CheckedChanged;
            // 
            // chkY
            // 
            chkY.AutoSize = true;
            chkY.Location = new System.Drawing.Point(106, 45);
            chkY.Name = "chkY";
            chkY.Size = new System.Drawing.Size(33, 17);
            chkY.TabIndex = 1;
            chkY.Text = "Y";
            chkY.UseVisualStyleBackColor = true;
            chkY.CheckedChanged += chkY_CheckedChanged;
            // 
            // lblEjeRotacion
            // 
            lblEjeRotacion.AutoSize = true;
            lblEjeRotacion.Location = new System.Drawing.Point(39, 14);
            lblEjeRotacion.Name = "lblEjeRotacion";
            lblEjeRotacion.Size = new System.Drawing.Size(35, 13);
            lblEjeRotacion.TabIndex = 2;
            lblEjeRotacion.Text = "label1";
            // 
            // btnAceptar
            // 
            btnAceptar.DialogResult = System.Windows.Forms.DialogResult.OK;
            btnAceptar.Location = new System.Drawing.Point(144, 105);
            btnAceptar.Name = "btnAceptar";
            btnAceptar.Size = new System.Drawing.Size(100, 23);
            btnAceptar.TabIndex = 3;
            btnAceptar.Text = "button1";
            btnAceptar.UseVisualStyleBackColor = true;
            btnAceptar.Click += btnAceptar_Click;
            // 
            // FrmIndicarEje
            // 
            AcceptButton = btnAceptar;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(256, 140);
            Controls.Add(btnAceptar);
            Controls.Add(lblEjeRotacion);
            Controls.Add(chkY);
            Controls.Add(chkX);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MaximumSize = new System.Drawing.Size(272, 179);
            MinimizeBox = false;
            MinimumSize = new System.Drawing.Size(272, 179);
            Name = "FrmIndicarEje";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Load += FrmIndicarEje_Load;
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion

        private System.Windows.Forms.CheckBox chkX;
        private System.Windows.Forms.CheckBox chkY;
        private System.Windows.Forms.Label lblEjeRotacion;
        private System.Windows.Forms.Button btnAceptar;
    }
}
