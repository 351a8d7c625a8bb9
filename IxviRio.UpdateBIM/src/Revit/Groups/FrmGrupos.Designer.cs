namespace IxviRio.UpdateBIM.Revit.Groups
{
    partial class FrmGrupos
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmGrupos));
            this.grdGrupos = new Infragistics.Win.UltraWinGrid.UltraGrid();
            this.btnProcesar = new Infragistics.Win.Misc.UltraButton();
            this.txtGroupName = new System.Windows.Forms.TextBox();
            this.btnRenameGroup = new Infragistics.Win.Misc.UltraButton();
            this.txtActualGroupName = new System.Windows.Forms.TextBox();
            this.btnCambioNombre = new Infragistics.Win.Misc.UltraButton();
            this.btnCambioNombreCancel = new Infragistics.Win.Misc.UltraButton();
            this.btnProcesarTodos = new Infragistics.Win.Misc.UltraButton();
            ((System.ComponentModel.ISupportInitialize)(this.grdGrupos)).BeginInit();
            this.SuspendLayout();
            // 
            // grdGrupos
            // 
            this.grdGrupos.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            appearance1.BackColor = System.Drawing.Color.Transparent;
            this.grdGrupos.DisplayLayout.Appearance = appearance1;
            this.grdGrupos.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
            this.grdGrupos.DisplayLayout.BorderStyle = Infragistics.Win.UIElementBorderStyle.None;
            this.grdGrupos.DisplayLayout.DefaultSelectedBackColor = System.Drawing.SystemColors.ActiveBorder;
            this.grdGrupos.DisplayLayout.DefaultSelectedForeColor = System.Drawing.SystemColors.ControlText;
            this.grdGrupos.DisplayLayout.Override.AllowAddNew = Infragistics.Win.UltraWinGrid.AllowAddNew.No;
            this.grdGrupos.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.NotAllowed;
            this.grdGrupos.DisplayLayout.Override.AllowColSwapping = Infragistics.Win.UltraWinGrid.AllowColSwapping.NotAllowed;
            this.grdGrupos.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
            this.grdGrupos.DisplayLayout.Override.AllowGroupBy = Infragistics.Win.DefaultableBoolean.False;
            this.grdGrupos.DisplayLayout.Override.AllowGroupMoving = Infragistics.Win.UltraWinGrid.AllowGroupMoving.NotAllowed;
            this.grdGrupos.DisplayLayout.Override.AllowGroupSwapping = Infragistics.Win.UltraWinGrid.AllowGroupSwapping.NotAllowed;
            this.grdGrupos.DisplayLayout.Override.AllowMultiCellOperations = Infragistics.Win.UltraWinGrid.AllowMultiCellOperation.All;
            this.grdGrupos.DisplayLayout.Override.AllowRowFiltering = Infragistics.Win.DefaultableBoolean.True;
            this.grdGrupos.DisplayLayout.Override.BorderStyleHeader = Infragistics.Win.UIElementBorderStyle.Raised;
            this.grdGrupos.DisplayLayout.Override.BorderStyleRowSelector = Infragistics.Win.UIElementBorderStyle.None;
            appearance2.BorderColor = System.Drawing.Color.Silver;
            appearance2.BorderColor2 = System.Drawing.Color.Silver;
            appearance2.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            appearance2.ImageHAlign = Infragistics.Win.HAlign.Center;
            appearance2.ImageVAlign = Infragistics.Win.VAlign.Middle;
            appearance2.TextVAlignAsString = "Middle";
            this.grdGrupos.DisplayLayout.Override.CellAppearance = appearance2;
            this.grdGrupos.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
            this.grdGrupos.DisplayLayout.Override.FilterOperatorDefaultValue = Infragistics.Win.UltraWinGrid.FilterOperatorDefaultValue.Contains;
            this.grdGrupos.DisplayLayout.Override.FilterUIType = Infragistics.Win.UltraWinGrid.FilterUIType.FilterRow;
            appearance3.BackColor = System.Drawing.Color.White;
            appearance3.BorderColor = System.Drawing.SystemColors.ControlDark;
            appearance3.BorderColor2 = System.Drawing.Color.Black;
            appearance3.FontData.BoldAsString = "True";
            appearance3.FontData.SizeInPoints = 10F;
            appearance3.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            appearance3.TextHAlignAsString = "Left";
            this.grdGrupos.DisplayLayout.Override.HeaderAppearance = appearance3;
            this.grdGrupos.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortMulti;
            this.grdGrupos.DisplayLayout.Override.HeaderStyle = Infragistics.Win.HeaderStyle.Standard;
            this.grdGrupos.DisplayLayout.Override.MinRowHeight = 40;
            appearance4.BorderColor = System.Drawing.Color.Silver;
            appearance4.BorderColor2 = System.Drawing.Color.Silver;
            this.grdGrupos.DisplayLayout.Override.RowAppearance = appearance4;
            this.grdGrupos.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
            appearance5.BackColor = System.Drawing.Color.Gainsboro;
            appearance5.FontData.BoldAsString = "True";
            appearance5.ForeColor = System.Drawing.Color.Black;
            this.grdGrupos.DisplayLayout.Override.SelectedRowAppearance = appearance5;
            this.grdGrupos.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.grdGrupos.Location = new System.Drawing.Point(10, 10);
            this.grdGrupos.Name = "grdGrupos";
            this.grdGrupos.Size = new System.Drawing.Size(744, 407);
            this.grdGrupos.TabIndex = 0;
            this.grdGrupos.AfterCellUpdate += new Infragistics.Win.UltraWinGrid.CellEventHandler(this.grdGrupos_AfterCellUpdate);
            this.grdGrupos.InitializeLayout += new Infragistics.Win.UltraWinGrid.InitializeLayoutEventHandler(this.grdGrupos_InitializeLayout);
            this.grdGrupos.InitializeRow += new Infragistics.Win.UltraWinGrid.InitializeRowEventHandler(this.grdGrupos_InitializeRow);
            this.grdGrupos.InitializeGroupByRow += new Infragistics.Win.UltraWinGrid.InitializeGroupByRowEventHandler(this.grdGrupos_InitializeGroupByRow);
            this.grdGrupos.AfterRowActivate += new System.EventHandler(this.grdGrupos_AfterRowActivate);
            this.grdGrupos.BeforeRowActivate += new Infragistics.Win.UltraWinGrid.RowEventHandler(this.grdGrupos_BeforeRowActivate);
            this.grdGrupos.AfterSelectChange += new Infragistics.Win.UltraWinGrid.AfterSelectChangeEventHandler(this.grdGrupos_AfterSelectChange);
            // 
            // btnProcesar
            // 
            this.btnProcesar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnProcesar.Location = new System.Drawing.Point(637, 430);
            this.btnProcesar.Name = "btnProcesar";
            this.btnProcesar.Size = new System.Drawing.Size(117, 20);
            this.btnProcesar.TabIndex = 1;
            this.btnProcesar.Text = "Process Selected";
            this.btnProcesar.Click += new System.EventHandler(this.btnProcesar_Click);
            // 
            // txtGroupName
            // 
            this.txtGroupName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.txtGroupName.Location = new System.Drawing.Point(10, 456);
            this.txtGroupName.Name = "txtGroupName";
            this.txtGroupName.Size = new System.Drawing.Size(475, 20);
            this.txtGroupName.TabIndex = 2;
            this.txtGroupName.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtGroupName_KeyUp);
            // 
            // btnRenameGroup
            // 
            this.btnRenameGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRenameGroup.Location = new System.Drawing.Point(502, 430);
            this.btnRenameGroup.Name = "btnRenameGroup";
            this.btnRenameGroup.Size = new System.Drawing.Size(118, 20);
            this.btnRenameGroup.TabIndex = 3;
            this.btnRenameGroup.Text = "Rename";
            this.btnRenameGroup.Click += new System.EventHandler(this.btnRenameGroup_Click);
            // 
            // txtActualGroupName
            // 
            this.txtActualGroupName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.txtActualGroupName.Enabled = false;
            this.txtActualGroupName.Location = new System.Drawing.Point(10, 430);
            this.txtActualGroupName.Name = "txtActualGroupName";
            this.txtActualGroupName.Size = new System.Drawing.Size(475, 20);
            this.txtActualGroupName.TabIndex = 4;
            this.txtActualGroupName.TextChanged += new System.EventHandler(this.txtActualGroupName_TextChanged);
            // 
            // btnCambioNombre
            // 
            this.btnCambioNombre.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCambioNombre.Location = new System.Drawing.Point(502, 456);
            this.btnCambioNombre.Name = "btnCambioNombre";
            this.btnCambioNombre.Size = new System.Drawing.Size(47, 20);
            this.btnCambioNombre.TabIndex = 5;
            this.btnCambioNombre.Text = "Ok";
            this.btnCambioNombre.Click += new System.EventHandler(this.btnCambioNombre_Click);
            // 
            // btnCambioNombreCancel
            // 
            this.btnCambioNombreCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCambioNombreCancel.Location = new System.Drawing.Point(555, 456);
            this.btnCambioNombreCancel.Name = "btnCambioNombreCancel";
            this.btnCambioNombreCancel.Size = new System.Drawing.Size(65, 20);
            this.btnCambioNombreCancel.TabIndex = 7;
            this.btnCambioNombreCancel.Text = "Cancel";
            this.btnCambioNombreCancel.Click += new System.EventHandler(this.btnCambioNombreCancel_Click);
            // 
            // btnProcesarTodos
            // 
            this.btnProcesarTodos.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnProcesarTodos.Location = new System.Drawing.Point(637, 456);
            this.btnProcesarTodos.Name = "btnProcesarTodos";
            this.btnProcesarTodos.Size = new System.Drawing.Size(117, 20);
            this.btnProcesarTodos.TabIndex = 8;
            this.btnProcesarTodos.Text = "Process All";
            this.btnProcesarTodos.Click += new System.EventHandler(this.btnProcesarTodos_Click);
            // 
            // FrmGrupos
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(766, 491);
            this.Controls.Add(this.btnProcesarTodos);
            this.Controls.Add(this.btnCambioNombreCancel);
            this.Controls.Add(this.btnCambioNombre);
            this.Controls.Add(this.txtActualGroupName);
            this.Controls.Add(this.btnRenameGroup);
            this.Controls.Add(this.txtGroupName);
            this.Controls.Add(this.btnProcesar);
            this.Controls.Add(this.grdGrupos);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmGrupos";
            this.Text = "FrmGrupos";
            this.Load += new System.EventHandler(this.FrmGrupos_Load);
            ((System.ComponentModel.ISupportInitialize)(this.grdGrupos)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Infragistics.Win.UltraWinGrid.UltraGrid grdGrupos;
        private Infragistics.Win.Misc.UltraButton btnProcesar;
        private System.Windows.Forms.TextBox txtGroupName;
        private Infragistics.Win.Misc.UltraButton btnRenameGroup;
        private System.Windows.Forms.TextBox txtActualGroupName;
        private Infragistics.Win.Misc.UltraButton btnCambioNombre;
        private Infragistics.Win.Misc.UltraButton btnCambioNombreCancel;
        private Infragistics.Win.Misc.UltraButton btnProcesarTodos;
    }
}
