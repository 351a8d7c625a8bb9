namespace IxviRio.UpdateBIM.Revit
{
	partial class FrmCargarAcabado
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
			this.components = new System.ComponentModel.Container();
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinGrid.UltraGridBand ultraGridBand1 = new Infragistics.Win.UltraWinGrid.UltraGridBand("", -1);
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance7 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance8 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance9 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance10 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance11 = new Infragistics.Win.Appearance();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmCargarAcabado));
			Infragistics.Win.Appearance appearance12 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance13 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance14 = new Infragistics.Win.Appearance();
			this.ultraButtonAplicarElemento = new Infragistics.Win.Misc.UltraButton();
			this.ultraButtonSeleccionarElementos = new Infragistics.Win.Misc.UltraButton();
			this.ultraGridCapas = new Infragistics.Win.UltraWinGrid.UltraGrid();
			this.ultraLabelMaterialNuevo = new Infragistics.Win.Misc.UltraLabel();
			this.ultraLabelTipo = new Infragistics.Win.Misc.UltraLabel();
			this.ultraButtonAplicarTodos = new Infragistics.Win.Misc.UltraButton();
			this.ultraButtonDown = new Infragistics.Win.Misc.UltraButton();
			this.ultraButtonUp = new Infragistics.Win.Misc.UltraButton();
			this.ultraPictureBoxMaterialAnterior = new Infragistics.Win.UltraWinEditors.UltraPictureBox();
			this.ultraLabelMaterialAnterior = new Infragistics.Win.Misc.UltraLabel();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.ultraPictureBoxMaterialNuevo = new Infragistics.Win.UltraWinEditors.UltraPictureBox();
			this.ultraPictureBoxFlecha = new Infragistics.Win.UltraWinEditors.UltraPictureBox();
			this.ultraLabelExterior = new Infragistics.Win.Misc.UltraLabel();
			this.ultraLabelInterior = new Infragistics.Win.Misc.UltraLabel();
			this.ultraLabelEntidad = new Infragistics.Win.Misc.UltraLabel();
			this.ultraToolTipManager1 = new Infragistics.Win.UltraWinToolTip.UltraToolTipManager(this.components);
			this.radioButtonInsertarMaterial = new System.Windows.Forms.RadioButton();
			this.radioButtonSustituirMaterial = new System.Windows.Forms.RadioButton();
			((System.ComponentModel.ISupportInitialize)(this.ultraGridCapas)).BeginInit();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// ultraButtonAplicarElemento
			// 
			this.ultraButtonAplicarElemento.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.ultraButtonAplicarElemento.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ultraButtonAplicarElemento.Location = new System.Drawing.Point(572, 517);
			this.ultraButtonAplicarElemento.Name = "ultraButtonAplicarElemento";
			this.ultraButtonAplicarElemento.Size = new System.Drawing.Size(150, 30);
			this.ultraButtonAplicarElemento.TabIndex = 2;
			this.ultraButtonAplicarElemento.Text = "Aplicar a Elemento";
			this.ultraButtonAplicarElemento.Click += new System.EventHandler(this.ultraButtonAplicarElemento_Click);
			// 
			// ultraButtonSeleccionarElementos
			// 
			this.ultraButtonSeleccionarElementos.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.ultraButtonSeleccionarElementos.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ultraButtonSeleccionarElementos.Location = new System.Drawing.Point(260, 517);
			this.ultraButtonSeleccionarElementos.Name = "ultraButtonSeleccionarElementos";
			this.ultraButtonSeleccionarElementos.Size = new System.Drawing.Size(150, 30);
			this.ultraButtonSeleccionarElementos.TabIndex = 11;
			this.ultraButtonSeleccionarElementos.Text = "Seleccionar Elementos";
			this.ultraButtonSeleccionarElementos.Click += new System.EventHandler(this.ultraButtonSeleccionarElementos_Click);
			// 
			// ultraGridCapas
			// 
			this.ultraGridCapas.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			appearance1.BackColor = System.Drawing.Color.Transparent;
			this.ultraGridCapas.DisplayLayout.Appearance = appearance1;
			this.ultraGridCapas.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
			appearance2.ForeColorDisabled = System.Drawing.Color.Black;
			ultraGridBand1.Override.CellAppearance = appearance2;
			ultraGridBand1.Override.MinRowHeight = 20;
			this.ultraGridCapas.DisplayLayout.BandsSerializer.Add(ultraGridBand1);
			this.ultraGridCapas.DisplayLayout.BorderStyle = Infragistics.Win.UIElementBorderStyle.Solid;
			this.ultraGridCapas.DisplayLayout.DefaultSelectedBackColor = System.Drawing.SystemColors.ActiveBorder;
			this.ultraGridCapas.DisplayLayout.DefaultSelectedForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(40)))), ((int)(((byte)(40)))));
			this.ultraGridCapas.DisplayLayout.Override.AllowAddNew = Infragistics.Win.UltraWinGrid.AllowAddNew.No;
			this.ultraGridCapas.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.NotAllowed;
			this.ultraGridCapas.DisplayLayout.Override.AllowColSwapping = Infragistics.Win.UltraWinGrid.AllowColSwapping.NotAllowed;
			this.ultraGridCapas.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
			this.ultraGridCapas.DisplayLayout.Override.AllowGroupBy = Infragistics.Win.DefaultableBoolean.False;
			this.ultraGridCapas.DisplayLayout.Override.AllowGroupMoving = Infragistics.Win.UltraWinGrid.AllowGroupMoving.NotAllowed;
			this.ultraGridCapas.DisplayLayout.Override.AllowGroupSwapping = Infragistics.Win.UltraWinGrid.AllowGroupSwapping.NotAllowed;
			this.ultraGridCapas.DisplayLayout.Override.AllowMultiCellOperations = Infragistics.Win.UltraWinGrid.AllowMultiCellOperation.All;
			this.ultraGridCapas.DisplayLayout.Override.AllowRowFiltering = Infragistics.Win.DefaultableBoolean.False;
			this.ultraGridCapas.DisplayLayout.Override.BorderStyleHeader = Infragistics.Win.UIElementBorderStyle.Solid;
			this.ultraGridCapas.DisplayLayout.Override.BorderStyleRowSelector = Infragistics.Win.UIElementBorderStyle.None;
			appearance3.BorderColor = System.Drawing.Color.Silver;
			appearance3.BorderColor2 = System.Drawing.Color.Silver;
			appearance3.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			appearance3.ImageHAlign = Infragistics.Win.HAlign.Center;
			appearance3.ImageVAlign = Infragistics.Win.VAlign.Middle;
			appearance3.TextVAlignAsString = "Middle";
			this.ultraGridCapas.DisplayLayout.Override.CellAppearance = appearance3;
			this.ultraGridCapas.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
			this.ultraGridCapas.DisplayLayout.Override.FilterOperatorDefaultValue = Infragistics.Win.UltraWinGrid.FilterOperatorDefaultValue.Contains;
			this.ultraGridCapas.DisplayLayout.Override.FilterUIType = Infragistics.Win.UltraWinGrid.FilterUIType.FilterRow;
			appearance4.BackColor = System.Drawing.Color.White;
			appearance4.BorderColor = System.Drawing.SystemColors.ControlDark;
			appearance4.BorderColor2 = System.Drawing.Color.Black;
			appearance4.FontData.BoldAsString = "True";
			appearance4.FontData.SizeInPoints = 10F;
			appearance4.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
			appearance4.TextHAlignAsString = "Left";
			this.ultraGridCapas.DisplayLayout.Override.HeaderAppearance = appearance4;
			this.ultraGridCapas.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortMulti;
			this.ultraGridCapas.DisplayLayout.Override.HeaderStyle = Infragistics.Win.HeaderStyle.Standard;
			this.ultraGridCapas.DisplayLayout.Override.MinRowHeight = 40;
			appearance5.BorderColor = System.Drawing.Color.Silver;
			appearance5.BorderColor2 = System.Drawing.Color.Silver;
			this.ultraGridCapas.DisplayLayout.Override.RowAppearance = appearance5;
			this.ultraGridCapas.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
			appearance6.BackColor = System.Drawing.Color.Gainsboro;
			appearance6.FontData.BoldAsString = "True";
			appearance6.ForeColor = System.Drawing.Color.Black;
			this.ultraGridCapas.DisplayLayout.Override.SelectedRowAppearance = appearance6;
			this.ultraGridCapas.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ultraGridCapas.Location = new System.Drawing.Point(12, 90);
			this.ultraGridCapas.Name = "ultraGridCapas";
			this.ultraGridCapas.Size = new System.Drawing.Size(710, 249);
			this.ultraGridCapas.TabIndex = 15;
			this.ultraGridCapas.InitializeRow += new Infragistics.Win.UltraWinGrid.InitializeRowEventHandler(this.ultraGridCapas_InitializeRow);
			this.ultraGridCapas.AfterRowActivate += new System.EventHandler(this.ultraGridCapas_AfterRowActivate);
			this.ultraGridCapas.BeforeRowActivate += new Infragistics.Win.UltraWinGrid.RowEventHandler(this.ultraGridCapas_BeforeRowActivate);
			// 
			// ultraLabelMaterialNuevo
			// 
			appearance7.TextHAlignAsString = "Left";
			appearance7.TextVAlignAsString = "Middle";
			this.ultraLabelMaterialNuevo.Appearance = appearance7;
			this.ultraLabelMaterialNuevo.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ultraLabelMaterialNuevo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ultraLabelMaterialNuevo.Location = new System.Drawing.Point(414, 3);
			this.ultraLabelMaterialNuevo.Name = "ultraLabelMaterialNuevo";
			this.ultraLabelMaterialNuevo.Size = new System.Drawing.Size(293, 19);
			this.ultraLabelMaterialNuevo.TabIndex = 18;
			this.ultraLabelMaterialNuevo.Text = "Acabado Nuevo";
			// 
			// ultraLabelTipo
			// 
			this.ultraLabelTipo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			appearance8.TextHAlignAsString = "Left";
			appearance8.TextVAlignAsString = "Middle";
			this.ultraLabelTipo.Appearance = appearance8;
			this.ultraLabelTipo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ultraLabelTipo.Location = new System.Drawing.Point(12, 12);
			this.ultraLabelTipo.Name = "ultraLabelTipo";
			this.ultraLabelTipo.Size = new System.Drawing.Size(607, 23);
			this.ultraLabelTipo.TabIndex = 19;
			this.ultraLabelTipo.Text = "Solución Constructiva";
			// 
			// ultraButtonAplicarTodos
			// 
			this.ultraButtonAplicarTodos.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.ultraButtonAplicarTodos.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ultraButtonAplicarTodos.Location = new System.Drawing.Point(416, 517);
			this.ultraButtonAplicarTodos.Name = "ultraButtonAplicarTodos";
			this.ultraButtonAplicarTodos.Size = new System.Drawing.Size(150, 30);
			this.ultraButtonAplicarTodos.TabIndex = 20;
			this.ultraButtonAplicarTodos.Text = "Aplicar a Todos";
			this.ultraButtonAplicarTodos.Click += new System.EventHandler(this.ultraButtonAplicarTodos_Click);
			// 
			// ultraButtonDown
			// 
			this.ultraButtonDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			appearance9.BorderColor3DBase = System.Drawing.Color.Transparent;
			appearance9.Image = global::IxviRio.UpdateBIM.Revit.Properties.Resources.streamline_icon_navigation_down_circle_24x24;
			this.ultraButtonDown.Appearance = appearance9;
			this.ultraButtonDown.ImageSize = new System.Drawing.Size(24, 24);
			this.ultraButtonDown.Location = new System.Drawing.Point(688, 41);
			this.ultraButtonDown.Name = "ultraButtonDown";
			this.ultraButtonDown.ShowFocusRect = false;
			this.ultraButtonDown.ShowOutline = false;
			this.ultraButtonDown.Size = new System.Drawing.Size(34, 34);
			this.ultraButtonDown.TabIndex = 22;
			this.ultraButtonDown.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
			this.ultraButtonDown.Click += new System.EventHandler(this.ultraButtonDown_Click);
			// 
			// ultraButtonUp
			// 
			this.ultraButtonUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			appearance10.BorderColor3DBase = System.Drawing.Color.Transparent;
			appearance10.Image = global::IxviRio.UpdateBIM.Revit.Properties.Resources.streamline_icon_navigation_up_circle_24x24;
			this.ultraButtonUp.Appearance = appearance10;
			this.ultraButtonUp.ImageSize = new System.Drawing.Size(24, 24);
			this.ultraButtonUp.Location = new System.Drawing.Point(648, 41);
			this.ultraButtonUp.Name = "ultraButtonUp";
			this.ultraButtonUp.ShowFocusRect = false;
			this.ultraButtonUp.ShowOutline = false;
			this.ultraButtonUp.Size = new System.Drawing.Size(34, 34);
			this.ultraButtonUp.TabIndex = 23;
			this.ultraButtonUp.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
			this.ultraButtonUp.Click += new System.EventHandler(this.ultraButtonUp_Click);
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
			this.ultraPictureBoxMaterialAnterior.Size = new System.Drawing.Size(292, 117);
			this.ultraPictureBoxMaterialAnterior.TabIndex = 24;
			// 
			// ultraLabelMaterialAnterior
			// 
			appearance11.TextHAlignAsString = "Left";
			appearance11.TextVAlignAsString = "Middle";
			this.ultraLabelMaterialAnterior.Appearance = appearance11;
			this.ultraLabelMaterialAnterior.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ultraLabelMaterialAnterior.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ultraLabelMaterialAnterior.Location = new System.Drawing.Point(3, 3);
			this.ultraLabelMaterialAnterior.Name = "ultraLabelMaterialAnterior";
			this.ultraLabelMaterialAnterior.Size = new System.Drawing.Size(292, 19);
			this.ultraLabelMaterialAnterior.TabIndex = 25;
			this.ultraLabelMaterialAnterior.Text = "Acabado Anterior";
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
			this.tableLayoutPanel1.Location = new System.Drawing.Point(12, 365);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(710, 148);
			this.tableLayoutPanel1.TabIndex = 26;
			// 
			// ultraPictureBoxMaterialNuevo
			// 
			this.ultraPictureBoxMaterialNuevo.BorderShadowColor = System.Drawing.Color.Gray;
			this.ultraPictureBoxMaterialNuevo.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ultraPictureBoxMaterialNuevo.DrawBorderShadow = true;
			this.ultraPictureBoxMaterialNuevo.Location = new System.Drawing.Point(414, 28);
			this.ultraPictureBoxMaterialNuevo.Name = "ultraPictureBoxMaterialNuevo";
			this.ultraPictureBoxMaterialNuevo.Padding = new System.Drawing.Size(2, 5);
			this.ultraPictureBoxMaterialNuevo.ScaleImage = Infragistics.Win.ScaleImage.Always;
			this.ultraPictureBoxMaterialNuevo.Size = new System.Drawing.Size(293, 117);
			this.ultraPictureBoxMaterialNuevo.TabIndex = 26;
			// 
			// ultraPictureBoxFlecha
			// 
			this.ultraPictureBoxFlecha.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.ultraPictureBoxFlecha.AutoSize = true;
			this.ultraPictureBoxFlecha.BorderShadowColor = System.Drawing.Color.Empty;
			this.ultraPictureBoxFlecha.Image = ((object)(resources.GetObject("ultraPictureBoxFlecha.Image")));
			this.ultraPictureBoxFlecha.Location = new System.Drawing.Point(301, 28);
			this.ultraPictureBoxFlecha.Margin = new System.Windows.Forms.Padding(3, 3, 3, 23);
			this.ultraPictureBoxFlecha.Name = "ultraPictureBoxFlecha";
			this.ultraPictureBoxFlecha.Padding = new System.Drawing.Size(1, 1);
			this.ultraPictureBoxFlecha.ScaleImage = Infragistics.Win.ScaleImage.Always;
			this.ultraPictureBoxFlecha.Size = new System.Drawing.Size(107, 97);
			this.ultraPictureBoxFlecha.TabIndex = 27;
			// 
			// ultraLabelExterior
			// 
			this.ultraLabelExterior.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			appearance12.TextHAlignAsString = "Center";
			appearance12.TextVAlignAsString = "Middle";
			this.ultraLabelExterior.Appearance = appearance12;
			this.ultraLabelExterior.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ultraLabelExterior.Location = new System.Drawing.Point(12, 67);
			this.ultraLabelExterior.Name = "ultraLabelExterior";
			this.ultraLabelExterior.Size = new System.Drawing.Size(710, 20);
			this.ultraLabelExterior.TabIndex = 27;
			this.ultraLabelExterior.Text = "Exterior";
			// 
			// ultraLabelInterior
			// 
			this.ultraLabelInterior.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			appearance13.TextHAlignAsString = "Center";
			appearance13.TextVAlignAsString = "Middle";
			this.ultraLabelInterior.Appearance = appearance13;
			this.ultraLabelInterior.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ultraLabelInterior.Location = new System.Drawing.Point(12, 342);
			this.ultraLabelInterior.Name = "ultraLabelInterior";
			this.ultraLabelInterior.Size = new System.Drawing.Size(710, 20);
			this.ultraLabelInterior.TabIndex = 28;
			this.ultraLabelInterior.Text = "Interior";
			// 
			// ultraLabelEntidad
			// 
			this.ultraLabelEntidad.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			appearance14.TextHAlignAsString = "Right";
			appearance14.TextVAlignAsString = "Middle";
			this.ultraLabelEntidad.Appearance = appearance14;
			this.ultraLabelEntidad.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ultraLabelEntidad.Location = new System.Drawing.Point(625, 12);
			this.ultraLabelEntidad.Name = "ultraLabelEntidad";
			this.ultraLabelEntidad.Size = new System.Drawing.Size(97, 23);
			this.ultraLabelEntidad.TabIndex = 29;
			this.ultraLabelEntidad.Text = "Tipo";
			// 
			// ultraToolTipManager1
			// 
			this.ultraToolTipManager1.ContainingControl = this;
			// 
			// radioButtonInsertarMaterial
			// 
			this.radioButtonInsertarMaterial.AutoSize = true;
			this.radioButtonInsertarMaterial.Location = new System.Drawing.Point(15, 44);
			this.radioButtonInsertarMaterial.Name = "radioButtonInsertarMaterial";
			this.radioButtonInsertarMaterial.Size = new System.Drawing.Size(85, 17);
			this.radioButtonInsertarMaterial.TabIndex = 30;
			this.radioButtonInsertarMaterial.TabStop = true;
			this.radioButtonInsertarMaterial.Text = "radioButton1";
			this.radioButtonInsertarMaterial.UseVisualStyleBackColor = true;
			this.radioButtonInsertarMaterial.CheckedChanged += new System.EventHandler(this.radioButtonInsertarMaterial_CheckedChanged);
			// 
			// radioButtonSustituirMaterial
			// 
			this.radioButtonSustituirMaterial.AutoSize = true;
			this.radioButtonSustituirMaterial.Location = new System.Drawing.Point(169, 44);
			this.radioButtonSustituirMaterial.Name = "radioButtonSustituirMaterial";
			this.radioButtonSustituirMaterial.Size = new System.Drawing.Size(85, 17);
			this.radioButtonSustituirMaterial.TabIndex = 31;
			this.radioButtonSustituirMaterial.TabStop = true;
			this.radioButtonSustituirMaterial.Text = "radioButton2";
			this.radioButtonSustituirMaterial.UseVisualStyleBackColor = true;
			this.radioButtonSustituirMaterial.CheckedChanged += new System.EventHandler(this.radioButtonSustituirMaterial_CheckedChanged);
			// 
			// FrmCargarAcabado
			// 
			this.AcceptButton = this.ultraButtonAplicarElemento;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(734, 554);
			this.Controls.Add(this.radioButtonSustituirMaterial);
			this.Controls.Add(this.radioButtonInsertarMaterial);
			this.Controls.Add(this.ultraLabelEntidad);
			this.Controls.Add(this.ultraLabelInterior);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this.ultraButtonUp);
			this.Controls.Add(this.ultraButtonDown);
			this.Controls.Add(this.ultraButtonAplicarTodos);
			this.Controls.Add(this.ultraLabelTipo);
			this.Controls.Add(this.ultraGridCapas);
			this.Controls.Add(this.ultraButtonSeleccionarElementos);
			this.Controls.Add(this.ultraButtonAplicarElemento);
			this.Controls.Add(this.ultraLabelExterior);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimumSize = new System.Drawing.Size(750, 512);
			this.Name = "FrmCargarAcabado";
			this.Text = "Cargar Acabado  a Solución Constructiva";
			((System.ComponentModel.ISupportInitialize)(this.ultraGridCapas)).EndInit();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private Infragistics.Win.Misc.UltraButton ultraButtonAplicarElemento;
		private Infragistics.Win.Misc.UltraButton ultraButtonSeleccionarElementos;
		private Infragistics.Win.UltraWinGrid.UltraGrid ultraGridCapas;
		private Infragistics.Win.Misc.UltraLabel ultraLabelMaterialNuevo;
		private Infragistics.Win.Misc.UltraLabel ultraLabelTipo;
		private Infragistics.Win.Misc.UltraButton ultraButtonAplicarTodos;
		private Infragistics.Win.Misc.UltraButton ultraButtonDown;
		private Infragistics.Win.Misc.UltraButton ultraButtonUp;
		private Infragistics.Win.UltraWinEditors.UltraPictureBox ultraPictureBoxMaterialAnterior;
		private Infragistics.Win.Misc.UltraLabel ultraLabelMaterialAnterior;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private Infragistics.Win.UltraWinEditors.UltraPictureBox ultraPictureBoxMaterialNuevo;
		private Infragistics.Win.UltraWinEditors.UltraPictureBox ultraPictureBoxFlecha;
		private Infragistics.Win.Misc.UltraLabel ultraLabelExterior;
		private Infragistics.Win.Misc.UltraLabel ultraLabelInterior;
		private Infragistics.Win.Misc.UltraLabel ultraLabelEntidad;
		private Infragistics.Win.UltraWinToolTip.UltraToolTipManager ultraToolTipManager1;
		private System.Windows.Forms.RadioButton radioButtonSustituirMaterial;
		private System.Windows.Forms.RadioButton radioButtonInsertarMaterial;
	}
}
