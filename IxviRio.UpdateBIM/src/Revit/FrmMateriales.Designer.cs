namespace IxviRio.UpdateBIM.Revit
{
    partial class FrmMateriales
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
            this.components = new System.ComponentModel.Container();
            Infragistics.Win.Appearance appearance18 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance29 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance16 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMateriales));
            this.ultraGridMateriales = new Infragistics.Win.UltraWinGrid.UltraGrid();
            this.ultraButtonAnalizar = new Infragistics.Win.Misc.UltraButton();
            this.ultraToolTipManager1 = new Infragistics.Win.UltraWinToolTip.UltraToolTipManager(this.components);
            this.comboFabricante = new System.Windows.Forms.ComboBox();
            this.ultraButtonAccion = new Infragistics.Win.Misc.UltraButton();
            ((System.ComponentModel.ISupportInitialize)(this.ultraGridMateriales)).BeginInit();
            this.SuspendLayout();
            // 
            // ultraGridMateriales
            // 
            this.ultraGridMateriales.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            appearance18.BackColor = System.Drawing.Color.Transparent;
            this.ultraGridMateriales.DisplayLayout.Appearance = appearance18;
            this.ultraGridMateriales.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
            this.ultraGridMateriales.DisplayLayout.BorderStyle = Infragistics.Win.UIElementBorderStyle.None;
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
            this.ultraGridMateriales.DisplayLayout.Override.BorderStyleHeader = Infragistics.Win.UIElementBorderStyle.None;
            this.ultraGridMateriales.DisplayLayout.Override.BorderStyleRowSelector = Infragistics.Win.UIElementBorderStyle.Solid;
            appearance29.BorderColor = System.Drawing.Color.Silver;
            appearance29.BorderColor2 = System.Drawing.Color.Silver;
            appearance29.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            appearance29.ImageHAlign = Infragistics.Win.HAlign.Center;
            appearance29.ImageVAlign = Infragistics.Win.VAlign.Middle;
            appearance29.TextVAlignAsString = "Middle";
            this.ultraGridMateriales.DisplayLayout.Override.CellAppearance = appearance29;
            this.ultraGridMateriales.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
            this.ultraGridMateriales.DisplayLayout.Override.FilterOperatorDefaultValue = Infragistics.Win.UltraWinGrid.FilterOperatorDefaultValue.Custom;
            this.ultraGridMateriales.DisplayLayout.Override.FilterUIType = Infragistics.Win.UltraWinGrid.FilterUIType.FilterRow;
            appearance2.BackColor = System.Drawing.Color.White;
            appearance2.BorderColor = System.Drawing.SystemColors.ControlDark;
            appearance2.BorderColor2 = System.Drawing.Color.Black;
            appearance2.FontData.BoldAsString = "True";
            appearance2.FontData.SizeInPoints = 10F;
            appearance2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            appearance2.TextHAlignAsString = "Left";
            this.ultraGridMateriales.DisplayLayout.Override.HeaderAppearance = appearance2;
            this.ultraGridMateriales.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortMulti;
            this.ultraGridMateriales.DisplayLayout.Override.HeaderStyle = Infragistics.Win.HeaderStyle.Standard;
            this.ultraGridMateriales.DisplayLayout.Override.MinRowHeight = 40;
            appearance6.BorderColor = System.Drawing.Color.Silver;
            appearance6.BorderColor2 = System.Drawing.Color.Silver;
            this.ultraGridMateriales.DisplayLayout.Override.RowAppearance = appearance6;
            this.ultraGridMateriales.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
            appearance16.BackColor = System.Drawing.Color.Gainsboro;
            appearance16.FontData.BoldAsString = "True";
            appearance16.ForeColor = System.Drawing.Color.Black;
            this.ultraGridMateriales.DisplayLayout.Override.SelectedRowAppearance = appearance16;
            this.ultraGridMateriales.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ultraGridMateriales.Location = new System.Drawing.Point(0, 48);
            this.ultraGridMateriales.Name = "ultraGridMateriales";
            this.ultraGridMateriales.Size = new System.Drawing.Size(820, 467);
            this.ultraGridMateriales.TabIndex = 16;
            this.ultraGridMateriales.InitializeLayout += new Infragistics.Win.UltraWinGrid.InitializeLayoutEventHandler(this.ultraGridMateriales_InitializeLayout);
            this.ultraGridMateriales.InitializeRow += new Infragistics.Win.UltraWinGrid.InitializeRowEventHandler(this.ultraGridMateriales_InitializeRow);
            this.ultraGridMateriales.AfterRowActivate += new System.EventHandler(this.ultraGridMateriales_AfterRowActivate);
            this.ultraGridMateriales.DoubleClickRow += new Infragistics.Win.UltraWinGrid.DoubleClickRowEventHandler(this.ultraGridMateriales_DoubleClickRow);
            // 
            // ultraButtonAnalizar
            // 
            appearance3.BorderColor3DBase = System.Drawing.Color.Transparent;
            appearance3.Image = global::IxviRio.UpdateBIM.Revit.Properties.Resources.Refresh;
            this.ultraButtonAnalizar.Appearance = appearance3;
            this.ultraButtonAnalizar.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ultraButtonAnalizar.ImageSize = new System.Drawing.Size(25, 25);
            this.ultraButtonAnalizar.Location = new System.Drawing.Point(12, 7);
            this.ultraButtonAnalizar.Name = "ultraButtonAnalizar";
            this.ultraButtonAnalizar.ShowFocusRect = false;
            this.ultraButtonAnalizar.ShowOutline = false;
            this.ultraButtonAnalizar.Size = new System.Drawing.Size(35, 35);
            this.ultraButtonAnalizar.TabIndex = 17;
            this.ultraButtonAnalizar.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            this.ultraButtonAnalizar.Click += new System.EventHandler(this.ultraButtonAnalizar_Click);
            // 
            // ultraToolTipManager1
            // 
            this.ultraToolTipManager1.ContainingControl = this;
            // 
            // comboFabricante
            // 
            this.comboFabricante.FormattingEnabled = true;
            this.comboFabricante.Location = new System.Drawing.Point(53, 13);
            this.comboFabricante.Name = "comboFabricante";
            this.comboFabricante.Size = new System.Drawing.Size(361, 21);
            this.comboFabricante.TabIndex = 22;
            this.comboFabricante.TextChanged += new System.EventHandler(this.comboFabricante_TextChanged);
            // 
            // ultraButtonAccion
            // 
            this.ultraButtonAccion.Location = new System.Drawing.Point(420, 11);
            this.ultraButtonAccion.Name = "ultraButtonAccion";
            this.ultraButtonAccion.Size = new System.Drawing.Size(100, 25);
            this.ultraButtonAccion.TabIndex = 23;
            this.ultraButtonAccion.Text = "Acción";
            this.ultraButtonAccion.Click += new System.EventHandler(this.ultraButtonAccion_Click);
            // 
            // FrmMateriales
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(820, 515);
            this.Controls.Add(this.ultraButtonAccion);
            this.Controls.Add(this.comboFabricante);
            this.Controls.Add(this.ultraButtonAnalizar);
            this.Controls.Add(this.ultraGridMateriales);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(650, 480);
            this.Name = "FrmMateriales";
            this.Text = "Análisis de Materiales";
            this.Load += new System.EventHandler(this.FrmMateriales_Load);
            ((System.ComponentModel.ISupportInitialize)(this.ultraGridMateriales)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private Infragistics.Win.UltraWinGrid.UltraGrid ultraGridMateriales;
        private Infragistics.Win.Misc.UltraButton ultraButtonAnalizar;
        private Infragistics.Win.UltraWinToolTip.UltraToolTipManager ultraToolTipManager1;
        private System.Windows.Forms.ComboBox comboFabricante;
        private Infragistics.Win.Misc.UltraButton ultraButtonAccion;
    }
}
