namespace IxviRio.UpdateBIM.Revit
{
    partial class FrmInfoFamiliaTxt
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
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance34 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance35 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinScrollBar.ScrollBarLook scrollBarLook1 = new Infragistics.Win.UltraWinScrollBar.ScrollBarLook();
            Infragistics.Win.Appearance appearance36 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance37 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance38 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance39 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance40 = new Infragistics.Win.Appearance();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmInfoFamiliaTxt));
            this.grdTiposTxt = new Infragistics.Win.UltraWinGrid.UltraGrid();
            this.btnInsertarSeleccionados = new System.Windows.Forms.Button();
            this.btnExtraerTxt = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.grdTiposTxt)).BeginInit();
            this.SuspendLayout();
            // 
            // grdTiposTxt
            // 
            this.grdTiposTxt.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            appearance1.BackColor = System.Drawing.SystemColors.Window;
            appearance1.BorderColor = System.Drawing.SystemColors.InactiveCaption;
            this.grdTiposTxt.DisplayLayout.Appearance = appearance1;
            this.grdTiposTxt.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
            this.grdTiposTxt.DisplayLayout.BorderStyle = Infragistics.Win.UIElementBorderStyle.Solid;
            this.grdTiposTxt.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
            this.grdTiposTxt.DisplayLayout.DefaultSelectedBackColor = System.Drawing.Color.WhiteSmoke;
            this.grdTiposTxt.DisplayLayout.DefaultSelectedForeColor = System.Drawing.SystemColors.ControlText;
            this.grdTiposTxt.DisplayLayout.MaxColScrollRegions = 1;
            this.grdTiposTxt.DisplayLayout.MaxRowScrollRegions = 1;
            appearance2.BackColor = System.Drawing.Color.WhiteSmoke;
            this.grdTiposTxt.DisplayLayout.Override.ActiveCellAppearance = appearance2;
            appearance3.BackColor = System.Drawing.Color.WhiteSmoke;
            this.grdTiposTxt.DisplayLayout.Override.ActiveRowAppearance = appearance3;
            this.grdTiposTxt.DisplayLayout.Override.AllowRowFiltering = Infragistics.Win.DefaultableBoolean.True;
            this.grdTiposTxt.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
            appearance4.BackColor = System.Drawing.Color.Transparent;
            this.grdTiposTxt.DisplayLayout.Override.FilterCellAppearance = appearance4;
            this.grdTiposTxt.DisplayLayout.Override.FilterClearButtonLocation = Infragistics.Win.UltraWinGrid.FilterClearButtonLocation.Cell;
            this.grdTiposTxt.DisplayLayout.Override.FilterComparisonType = Infragistics.Win.UltraWinGrid.FilterComparisonType.CaseInsensitive;
            this.grdTiposTxt.DisplayLayout.Override.FilterOperatorDefaultValue = Infragistics.Win.UltraWinGrid.FilterOperatorDefaultValue.Contains;
            this.grdTiposTxt.DisplayLayout.Override.FilterOperatorDropDownItems = Infragistics.Win.UltraWinGrid.FilterOperatorDropDownItems.None;
            this.grdTiposTxt.DisplayLayout.Override.FilterOperatorLocation = Infragistics.Win.UltraWinGrid.FilterOperatorLocation.Hidden;
            this.grdTiposTxt.DisplayLayout.Override.FilterUIType = Infragistics.Win.UltraWinGrid.FilterUIType.FilterRow;
            appearance5.BackColor = System.Drawing.Color.DarkGray;
            appearance5.FontData.BoldAsString = "True";
            this.grdTiposTxt.DisplayLayout.Override.HeaderAppearance = appearance5;
            this.grdTiposTxt.DisplayLayout.Override.HeaderStyle = Infragistics.Win.HeaderStyle.WindowsXPCommand;
            appearance34.BackColor = System.Drawing.Color.WhiteSmoke;
            this.grdTiposTxt.DisplayLayout.Override.RowSelectorAppearance = appearance34;
            this.grdTiposTxt.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
            appearance35.BackColor = System.Drawing.Color.WhiteSmoke;
            this.grdTiposTxt.DisplayLayout.Override.SelectedRowAppearance = appearance35;
            appearance36.BackColor = System.Drawing.Color.White;
            appearance36.BackColor2 = System.Drawing.Color.White;
            appearance36.BackColorAlpha = Infragistics.Win.Alpha.Opaque;
            appearance36.BackColorDisabled = System.Drawing.Color.White;
            appearance36.BorderColor = System.Drawing.Color.Blue;
            appearance36.BorderColor2 = System.Drawing.Color.Blue;
            scrollBarLook1.Appearance = appearance36;
            appearance37.BackColor = System.Drawing.Color.White;
            appearance37.BackColor2 = System.Drawing.Color.White;
            scrollBarLook1.ThumbAppearance = appearance37;
            appearance38.BackColor = System.Drawing.Color.White;
            appearance38.BackColor2 = System.Drawing.Color.White;
            appearance38.BackColorAlpha = Infragistics.Win.Alpha.Opaque;
            appearance38.BackColorDisabled = System.Drawing.Color.White;
            appearance38.BackColorDisabled2 = System.Drawing.Color.White;
            appearance38.BorderColor = System.Drawing.Color.Blue;
            appearance38.BorderColor2 = System.Drawing.Color.Blue;
            scrollBarLook1.TrackAppearance = appearance38;
            this.grdTiposTxt.DisplayLayout.ScrollBarLook = scrollBarLook1;
            this.grdTiposTxt.DisplayLayout.ScrollBounds = Infragistics.Win.UltraWinGrid.ScrollBounds.ScrollToFill;
            this.grdTiposTxt.DisplayLayout.ScrollStyle = Infragistics.Win.UltraWinGrid.ScrollStyle.Immediate;
            appearance39.BackColor = System.Drawing.Color.White;
            appearance39.BackColor2 = System.Drawing.Color.White;
            this.grdTiposTxt.DisplayLayout.SplitterBarHorizontalAppearance = appearance39;
            appearance40.BackColor = System.Drawing.Color.White;
            appearance40.BackColor2 = System.Drawing.Color.White;
            appearance40.BackColorAlpha = Infragistics.Win.Alpha.Opaque;
            this.grdTiposTxt.DisplayLayout.SplitterBarVerticalAppearance = appearance40;
            this.grdTiposTxt.Location = new System.Drawing.Point(12, 12);
            this.grdTiposTxt.Name = "grdTiposTxt";
            this.grdTiposTxt.Size = new System.Drawing.Size(776, 387);
            this.grdTiposTxt.TabIndex = 0;
            this.grdTiposTxt.Text = "grdTiposTxt";
            this.grdTiposTxt.UpdateMode = Infragistics.Win.UltraWinGrid.UpdateMode.OnCellChange;
            this.grdTiposTxt.InitializeLayout += new Infragistics.Win.UltraWinGrid.InitializeLayoutEventHandler(this.grdTiposTxt_InitializeLayout);
            // 
            // btnInsertarSeleccionados
            // 
            this.btnInsertarSeleccionados.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnInsertarSeleccionados.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnInsertarSeleccionados.Location = new System.Drawing.Point(637, 414);
            this.btnInsertarSeleccionados.Name = "btnInsertarSeleccionados";
            this.btnInsertarSeleccionados.Size = new System.Drawing.Size(151, 23);
            this.btnInsertarSeleccionados.TabIndex = 1;
            this.btnInsertarSeleccionados.Text = "Insertar Seleccionados";
            this.btnInsertarSeleccionados.UseVisualStyleBackColor = true;
            this.btnInsertarSeleccionados.Click += new System.EventHandler(this.btnInsertarSeleccionados_Click);
            // 
            // btnExtraerTxt
            // 
            this.btnExtraerTxt.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnExtraerTxt.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnExtraerTxt.Location = new System.Drawing.Point(447, 414);
            this.btnExtraerTxt.Name = "btnExtraerTxt";
            this.btnExtraerTxt.Size = new System.Drawing.Size(151, 23);
            this.btnExtraerTxt.TabIndex = 2;
            this.btnExtraerTxt.Text = "Descargar Txt";
            this.btnExtraerTxt.UseVisualStyleBackColor = true;
            this.btnExtraerTxt.Click += new System.EventHandler(this.btnExtraerTxt_Click);
            // 
            // FrmInfoFamiliaTxt
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.btnExtraerTxt);
            this.Controls.Add(this.btnInsertarSeleccionados);
            this.Controls.Add(this.grdTiposTxt);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmInfoFamiliaTxt";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FrmInfoFamiliaTxt";
            this.Load += new System.EventHandler(this.FrmInfoFamiliaTxt_Load);
            ((System.ComponentModel.ISupportInitialize)(this.grdTiposTxt)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private Infragistics.Win.UltraWinGrid.UltraGrid grdTiposTxt;
        private System.Windows.Forms.Button btnInsertarSeleccionados;
        private System.Windows.Forms.Button btnExtraerTxt;
    }
}
