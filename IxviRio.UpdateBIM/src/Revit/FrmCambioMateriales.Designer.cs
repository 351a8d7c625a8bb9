namespace IxviRio.UpdateBIM.Revit
{
    partial class FrmCambioMateriales
    {
        /// <summary>
        /// Variable del diseñador requerida.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Limpiar los recursos que se estén utilizando.
        /// </summary>
        /// <param name="disposing">true si los recursos administrados se deben desechar; false en caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de Windows Forms

        /// <summary>
        /// Método necesario para admitir el Diseñador. No se puede modificar
        /// el contenido de este método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance7 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance8 = new Infragistics.Win.Appearance();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmCambioMateriales));
            Infragistics.Win.Appearance appearance9 = new Infragistics.Win.Appearance();
            this.ultraGridMateriales = new Infragistics.Win.UltraWinGrid.UltraGrid();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.ultraPictureBoxMaterialAnterior = new Infragistics.Win.UltraWinEditors.UltraPictureBox();
            this.ultraLabelMaterialAnterior = new Infragistics.Win.Misc.UltraLabel();
            this.ultraLabelMaterialNuevo = new Infragistics.Win.Misc.UltraLabel();
            this.ultraPictureBoxMaterialNuevo = new Infragistics.Win.UltraWinEditors.UltraPictureBox();
            this.ultraPictureBoxFlecha = new Infragistics.Win.UltraWinEditors.UltraPictureBox();
            this.ultraLabelNombre = new Infragistics.Win.Misc.UltraLabel();
            this.ultraToolTipManager1 = new Infragistics.Win.UltraWinToolTip.UltraToolTipManager(this.components);
            this.comboFabricante = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.ultraGridMateriales)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ultraGridMateriales
            // 
            this.ultraGridMateriales.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            appearance1.BackColor = System.Drawing.Color.Transparent;
            this.ultraGridMateriales.DisplayLayout.Appearance = appearance1;
            this.ultraGridMateriales.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
            this.ultraGridMateriales.DisplayLayout.BorderStyle = Infragistics.Win.UIElementBorderStyle.Solid;
            this.ultraGridMateriales.DisplayLayout.DefaultSelectedBackColor = System.Drawing.SystemColors.ActiveBorder;
            this.ultraGridMateriales.DisplayLayout.DefaultSelectedForeColor = System.Drawing.SystemColors.ControlText;
            this.ultraGridMateriales.DisplayLayout.Override.AllowAddNew = Infragistics.Win.UltraWinGrid.AllowAddNew.No;
            this.ultraGridMateriales.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.NotAllowed;
            this.ultraGridMateriales.DisplayLayout.Override.AllowColSwapping = Infragistics.Win.UltraWinGrid.AllowColSwapping.NotAllowed;
            this.ultraGridMateriales.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
            this.ultraGridMateriales.DisplayLayout.Override.AllowGroupBy = Infragistics.Win.DefaultableBoolean.False;
            this.ultraGridMateriales.DisplayLayout.Override.AllowGroupMoving = Infragistics.Win.UltraWinGrid.AllowGroupMoving.NotAllowed;
            this.ultraGridMateriales.DisplayLayout.Override.AllowGroupSwapping = Infragistics.Win.UltraWinGrid.AllowGroupSwapping.NotAllowed;
            this.ultraGridMateriales.DisplayLayout.Override.AllowMultiCellOperations = Infragistics.Win.UltraWinGrid.AllowMultiCellOperation.All;
            this.ultraGridMateriales.DisplayLayout.Override.AllowRowFiltering = Infragistics.Win.DefaultableBoolean.False;
            this.ultraGridMateriales.DisplayLayout.Override.BorderStyleHeader = Infragistics.Win.UIElementBorderStyle.Solid;
            this.ultraGridMateriales.DisplayLayout.Override.BorderStyleRowSelector = Infragistics.Win.UIElementBorderStyle.None;
            appearance2.BorderColor = System.Drawing.Color.Silver;
            appearance2.BorderColor2 = System.Drawing.Color.Silver;
            appearance2.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            appearance2.ImageHAlign = Infragistics.Win.HAlign.Center;
            appearance2.ImageVAlign = Infragistics.Win.VAlign.Middle;
            appearance2.TextVAlignAsString = "Middle";
            this.ultraGridMateriales.DisplayLayout.Override.CellAppearance = appearance2;
            this.ultraGridMateriales.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
            this.ultraGridMateriales.DisplayLayout.Override.FilterOperatorDefaultValue = Infragistics.Win.UltraWinGrid.FilterOperatorDefaultValue.Contains;
            this.ultraGridMateriales.DisplayLayout.Override.FilterUIType = Infragistics.Win.UltraWinGrid.FilterUIType.FilterRow;
            appearance3.BackColor = System.Drawing.Color.White;
            appearance3.BorderColor = System.Drawing.SystemColors.ControlDark;
            appearance3.BorderColor2 = System.Drawing.Color.Black;
            appearance3.FontData.BoldAsString = "True";
            appearance3.FontData.SizeInPoints = 10F;
            appearance3.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            appearance3.TextHAlignAsString = "Left";
            this.ultraGridMateriales.DisplayLayout.Override.HeaderAppearance = appearance3;
            this.ultraGridMateriales.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortMulti;
            this.ultraGridMateriales.DisplayLayout.Override.HeaderStyle = Infragistics.Win.HeaderStyle.Standard;
            this.ultraGridMateriales.DisplayLayout.Override.MinRowHeight = 20;
            appearance4.BorderColor = System.Drawing.Color.Silver;
            appearance4.BorderColor2 = System.Drawing.Color.Silver;
            this.ultraGridMateriales.DisplayLayout.Override.RowAppearance = appearance4;
            this.ultraGridMateriales.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
            appearance5.BackColor = System.Drawing.Color.Gainsboro;
            appearance5.FontData.BoldAsString = "True";
            appearance5.ForeColor = System.Drawing.Color.Black;
            this.ultraGridMateriales.DisplayLayout.Override.SelectedRowAppearance = appearance5;
            this.ultraGridMateriales.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ultraGridMateriales.Location = new System.Drawing.Point(12, 60);
            this.ultraGridMateriales.Name = "ultraGridMateriales";
            this.ultraGridMateriales.Size = new System.Drawing.Size(869, 354);
            this.ultraGridMateriales.TabIndex = 17;
            this.ultraGridMateriales.InitializeLayout += new Infragistics.Win.UltraWinGrid.InitializeLayoutEventHandler(this.ultraGridMateriales_InitializeLayout);
            this.ultraGridMateriales.InitializeRow += new Infragistics.Win.UltraWinGrid.InitializeRowEventHandler(this.ultraGridMateriales_InitializeRow);
            this.ultraGridMateriales.AfterRowActivate += new System.EventHandler(this.ultraGridMateriales_AfterRowActivate);
            this.ultraGridMateriales.DoubleClickRow += new Infragistics.Win.UltraWinGrid.DoubleClickRowEventHandler(this.ultraGridMateriales_DoubleClickRow);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 42F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 42F));
            this.tableLayoutPanel1.Controls.Add(this.ultraPictureBoxMaterialAnterior, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.ultraLabelMaterialAnterior, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.ultraLabelMaterialNuevo, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.ultraPictureBoxMaterialNuevo, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.ultraPictureBoxFlecha, 1, 1);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(12, 437);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(869, 118);
            this.tableLayoutPanel1.TabIndex = 27;
            // 
            // ultraPictureBoxMaterialAnterior
            // 
            this.ultraPictureBoxMaterialAnterior.BorderShadowColor = System.Drawing.Color.Gray;
            this.ultraPictureBoxMaterialAnterior.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ultraPictureBoxMaterialAnterior.DrawBorderShadow = true;
            this.ultraPictureBoxMaterialAnterior.Location = new System.Drawing.Point(3, 28);
            this.ultraPictureBoxMaterialAnterior.Name = "ultraPictureBoxMaterialAnterior";
            this.ultraPictureBoxMaterialAnterior.Padding = new System.Drawing.Size(2, 5);
            this.ultraPictureBoxMaterialAnterior.ScaleImage = Infragistics.Win.ScaleImage.Always;
            this.ultraPictureBoxMaterialAnterior.Size = new System.Drawing.Size(358, 87);
            this.ultraPictureBoxMaterialAnterior.TabIndex = 24;
            // 
            // ultraLabelMaterialAnterior
            // 
            appearance6.TextHAlignAsString = "Left";
            appearance6.TextVAlignAsString = "Middle";
            this.ultraLabelMaterialAnterior.Appearance = appearance6;
            this.ultraLabelMaterialAnterior.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ultraLabelMaterialAnterior.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ultraLabelMaterialAnterior.Location = new System.Drawing.Point(3, 3);
            this.ultraLabelMaterialAnterior.Name = "ultraLabelMaterialAnterior";
            this.ultraLabelMaterialAnterior.Size = new System.Drawing.Size(358, 19);
            this.ultraLabelMaterialAnterior.TabIndex = 25;
            this.ultraLabelMaterialAnterior.Text = "Acabado Anterior";
            // 
            // ultraLabelMaterialNuevo
            // 
            appearance7.TextHAlignAsString = "Left";
            appearance7.TextVAlignAsString = "Middle";
            this.ultraLabelMaterialNuevo.Appearance = appearance7;
            this.ultraLabelMaterialNuevo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ultraLabelMaterialNuevo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ultraLabelMaterialNuevo.Location = new System.Drawing.Point(506, 3);
            this.ultraLabelMaterialNuevo.Name = "ultraLabelMaterialNuevo";
            this.ultraLabelMaterialNuevo.Size = new System.Drawing.Size(360, 19);
            this.ultraLabelMaterialNuevo.TabIndex = 18;
            this.ultraLabelMaterialNuevo.Text = "Acabado Nuevo";
            // 
            // ultraPictureBoxMaterialNuevo
            // 
            this.ultraPictureBoxMaterialNuevo.BorderShadowColor = System.Drawing.Color.Gray;
            this.ultraPictureBoxMaterialNuevo.BorderStyle = Infragistics.Win.UIElementBorderStyle.None;
            this.ultraPictureBoxMaterialNuevo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ultraPictureBoxMaterialNuevo.DrawBorderShadow = true;
            this.ultraPictureBoxMaterialNuevo.Location = new System.Drawing.Point(506, 28);
            this.ultraPictureBoxMaterialNuevo.Name = "ultraPictureBoxMaterialNuevo";
            this.ultraPictureBoxMaterialNuevo.Padding = new System.Drawing.Size(2, 5);
            this.ultraPictureBoxMaterialNuevo.ScaleImage = Infragistics.Win.ScaleImage.Always;
            this.ultraPictureBoxMaterialNuevo.Size = new System.Drawing.Size(360, 87);
            this.ultraPictureBoxMaterialNuevo.TabIndex = 26;
            // 
            // ultraPictureBoxFlecha
            // 
            this.ultraPictureBoxFlecha.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            appearance8.ImageHAlign = Infragistics.Win.HAlign.Center;
            appearance8.ImageVAlign = Infragistics.Win.VAlign.Middle;
            this.ultraPictureBoxFlecha.Appearance = appearance8;
            this.ultraPictureBoxFlecha.AutoSize = true;
            this.ultraPictureBoxFlecha.BorderShadowColor = System.Drawing.Color.Empty;
            this.ultraPictureBoxFlecha.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ultraPictureBoxFlecha.Image = ((object)(resources.GetObject("ultraPictureBoxFlecha.Image")));
            this.ultraPictureBoxFlecha.Location = new System.Drawing.Point(367, 28);
            this.ultraPictureBoxFlecha.Margin = new System.Windows.Forms.Padding(3, 3, 3, 23);
            this.ultraPictureBoxFlecha.Name = "ultraPictureBoxFlecha";
            this.ultraPictureBoxFlecha.Padding = new System.Drawing.Size(1, 1);
            this.ultraPictureBoxFlecha.ScaleImage = Infragistics.Win.ScaleImage.Always;
            this.ultraPictureBoxFlecha.Size = new System.Drawing.Size(133, 67);
            this.ultraPictureBoxFlecha.TabIndex = 27;
            this.ultraPictureBoxFlecha.Click += new System.EventHandler(this.ultraPictureBoxFlecha_Click);
            // 
            // ultraLabelNombre
            // 
            this.ultraLabelNombre.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            appearance9.TextHAlignAsString = "Right";
            appearance9.TextVAlignAsString = "Middle";
            this.ultraLabelNombre.Appearance = appearance9;
            this.ultraLabelNombre.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ultraLabelNombre.Location = new System.Drawing.Point(260, 13);
            this.ultraLabelNombre.Name = "ultraLabelNombre";
            this.ultraLabelNombre.Size = new System.Drawing.Size(621, 23);
            this.ultraLabelNombre.TabIndex = 28;
            this.ultraLabelNombre.Text = "Solución Constructiva:";
            // 
            // ultraToolTipManager1
            // 
            this.ultraToolTipManager1.ContainingControl = this;
            // 
            // comboFabricante
            // 
            this.comboFabricante.FormattingEnabled = true;
            this.comboFabricante.Location = new System.Drawing.Point(12, 14);
            this.comboFabricante.Name = "comboFabricante";
            this.comboFabricante.Size = new System.Drawing.Size(250, 21);
            this.comboFabricante.TabIndex = 30;
            this.comboFabricante.TextChanged += new System.EventHandler(this.comboFabricante_TextChanged);
            // 
            // FrmCambioMateriales
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(893, 564);
            this.Controls.Add(this.comboFabricante);
            this.Controls.Add(this.ultraLabelNombre);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.ultraGridMateriales);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(680, 600);
            this.Name = "FrmCambioMateriales";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Cambio de Materiales";
            this.Load += new System.EventHandler(this.FrmCambioMateriales_Load);
            ((System.ComponentModel.ISupportInitialize)(this.ultraGridMateriales)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private Infragistics.Win.UltraWinGrid.UltraGrid ultraGridMateriales;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private Infragistics.Win.UltraWinEditors.UltraPictureBox ultraPictureBoxMaterialAnterior;
        private Infragistics.Win.Misc.UltraLabel ultraLabelMaterialAnterior;
        private Infragistics.Win.Misc.UltraLabel ultraLabelMaterialNuevo;
        private Infragistics.Win.UltraWinEditors.UltraPictureBox ultraPictureBoxMaterialNuevo;
        private Infragistics.Win.Misc.UltraLabel ultraLabelNombre;
        private Infragistics.Win.UltraWinToolTip.UltraToolTipManager ultraToolTipManager1;
        private Infragistics.Win.UltraWinEditors.UltraPictureBox ultraPictureBoxFlecha;
        private System.Windows.Forms.ComboBox comboFabricante;
    }
}
