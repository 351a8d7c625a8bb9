using Infragistics.Win.UltraWinGrid;
using System.Drawing;
using System.Windows.Forms;

namespace IxviRio.UpdateBIM.Revit.Groups
{
    partial class FrmActualizarGrupos
    {
        /// <summary>
        /// Variable del diseñador necesaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private UltraGrid grdActualizarGrupos;

        #region Código generado por el Diseñador de Windows Forms

        /// <summary>
        /// Método necesario para admitir el Diseñador. No se puede modificar
        /// el contenido del método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmActualizarGrupos));
            this.grdActualizarGrupos = new Infragistics.Win.UltraWinGrid.UltraGrid();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.lblExplicacion = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.grdActualizarGrupos)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // grdActualizarGrupos
            // 
            appearance1.BackColor = System.Drawing.Color.Transparent;
            this.grdActualizarGrupos.DisplayLayout.Appearance = appearance1;
            this.grdActualizarGrupos.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
            this.grdActualizarGrupos.DisplayLayout.BorderStyle = Infragistics.Win.UIElementBorderStyle.Solid;
            this.grdActualizarGrupos.DisplayLayout.DefaultSelectedBackColor = System.Drawing.SystemColors.ActiveBorder;
            this.grdActualizarGrupos.DisplayLayout.DefaultSelectedForeColor = System.Drawing.SystemColors.ControlText;
            this.grdActualizarGrupos.DisplayLayout.Override.AllowAddNew = Infragistics.Win.UltraWinGrid.AllowAddNew.No;
            this.grdActualizarGrupos.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.NotAllowed;
            this.grdActualizarGrupos.DisplayLayout.Override.AllowColSwapping = Infragistics.Win.UltraWinGrid.AllowColSwapping.NotAllowed;
            this.grdActualizarGrupos.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
            this.grdActualizarGrupos.DisplayLayout.Override.AllowGroupBy = Infragistics.Win.DefaultableBoolean.False;
            this.grdActualizarGrupos.DisplayLayout.Override.AllowGroupMoving = Infragistics.Win.UltraWinGrid.AllowGroupMoving.NotAllowed;
            this.grdActualizarGrupos.DisplayLayout.Override.AllowGroupSwapping = Infragistics.Win.UltraWinGrid.AllowGroupSwapping.NotAllowed;
            this.grdActualizarGrupos.DisplayLayout.Override.AllowMultiCellOperations = Infragistics.Win.UltraWinGrid.AllowMultiCellOperation.All;
            this.grdActualizarGrupos.DisplayLayout.Override.AllowRowFiltering = Infragistics.Win.DefaultableBoolean.False;
            this.grdActualizarGrupos.DisplayLayout.Override.BorderStyleHeader = Infragistics.Win.UIElementBorderStyle.SolidWithDashedLine;
            this.grdActualizarGrupos.DisplayLayout.Override.BorderStyleRowSelector = Infragistics.Win.UIElementBorderStyle.Solid;
            appearance2.BorderColor = System.Drawing.Color.Silver;
            appearance2.BorderColor2 = System.Drawing.Color.Silver;
            appearance2.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            appearance2.ImageHAlign = Infragistics.Win.HAlign.Center;
            appearance2.ImageVAlign = Infragistics.Win.VAlign.Middle;
            appearance2.TextVAlignAsString = "Middle";
            this.grdActualizarGrupos.DisplayLayout.Override.CellAppearance = appearance2;
            this.grdActualizarGrupos.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
            this.grdActualizarGrupos.DisplayLayout.Override.FilterOperatorDefaultValue = Infragistics.Win.UltraWinGrid.FilterOperatorDefaultValue.Contains;
            this.grdActualizarGrupos.DisplayLayout.Override.FilterUIType = Infragistics.Win.UltraWinGrid.FilterUIType.FilterRow;
            appearance3.BackColor = System.Drawing.Color.White;
            appearance3.BorderColor = System.Drawing.SystemColors.ControlDark;
            appearance3.BorderColor2 = System.Drawing.Color.Black;
            appearance3.FontData.BoldAsString = "True";
            appearance3.FontData.SizeInPoints = 10F;
            appearance3.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            appearance3.TextHAlignAsString = "Left";
            this.grdActualizarGrupos.DisplayLayout.Override.HeaderAppearance = appearance3;
            this.grdActualizarGrupos.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortMulti;
            this.grdActualizarGrupos.DisplayLayout.Override.HeaderStyle = Infragistics.Win.HeaderStyle.Standard;
            this.grdActualizarGrupos.DisplayLayout.Override.MinRowHeight = 40;
            appearance4.BorderColor = System.Drawing.Color.Silver;
            appearance4.BorderColor2 = System.Drawing.Color.Silver;
            this.grdActualizarGrupos.DisplayLayout.Override.RowAppearance = appearance4;
            this.grdActualizarGrupos.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
            appearance5.BackColor = System.Drawing.Color.Gainsboro;
            appearance5.FontData.BoldAsString = "True";
            appearance5.ForeColor = System.Drawing.Color.Black;
            this.grdActualizarGrupos.DisplayLayout.Override.SelectedRowAppearance = appearance5;
            this.grdActualizarGrupos.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdActualizarGrupos.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.grdActualizarGrupos.Location = new System.Drawing.Point(3, 3);
            this.grdActualizarGrupos.Name = "grdActualizarGrupos";
            this.grdActualizarGrupos.Size = new System.Drawing.Size(814, 321);
            this.grdActualizarGrupos.TabIndex = 1;
            this.grdActualizarGrupos.InitializeLayout += new Infragistics.Win.UltraWinGrid.InitializeLayoutEventHandler(this.grdActualizarGrupos_InitializeLayout);
            this.grdActualizarGrupos.MouseClick += new System.Windows.Forms.MouseEventHandler(this.grdActualizarGrupos_MouseClick);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.grdActualizarGrupos, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.btnUpdate, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblExplicacion, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 89.84772F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 10.15228F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 34F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 16F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(820, 415);
            this.tableLayoutPanel1.TabIndex = 5;
            // 
            // btnUpdate
            // 
            this.btnUpdate.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnUpdate.Location = new System.Drawing.Point(742, 372);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(75, 23);
            this.btnUpdate.TabIndex = 2;
            this.btnUpdate.Text = "Actualizar";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click_1);
            // 
            // lblExplicacion
            // 
            this.lblExplicacion.AutoSize = true;
            this.lblExplicacion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.lblExplicacion.Location = new System.Drawing.Point(3, 327);
            this.lblExplicacion.Name = "lblExplicacion";
            this.lblExplicacion.Size = new System.Drawing.Size(44, 16);
            this.lblExplicacion.TabIndex = 3;
            this.lblExplicacion.Text = "label1";
            // 
            // FrmActualizarGrupos
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(820, 415);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(600, 400);
            this.Name = "FrmActualizarGrupos";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "FrmActualizarGrupos";
            this.Load += new System.EventHandler(this.FrmActualizarGrupos_Load);
            ((System.ComponentModel.ISupportInitialize)(this.grdActualizarGrupos)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private TableLayoutPanel tableLayoutPanel1;
        private Button btnUpdate;
        private Label lblExplicacion;
    }
}
