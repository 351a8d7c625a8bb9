/*
 * A borderless progress window with a wait cursor that counts finished steps out of a fixed total.
 * The constructor sets the bar's maximum to that total and starts the count at one. Each
 * Incrementar call advances the bar one step, rewrites the "n de total" label and forces an
 * immediate repaint, so the count stays visible while the calling thread is busy.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Infragistics.Win.UltraWinProgressBar;

namespace IxviRio.UpdateBIM.Core
{
    public class FrmProcessDialog : Form
    {
        private IContainer components = null;
        private UltraProgressBar progressBar;
        private Label lbl;

        public FrmProcessDialog(int procesos)
        {
            InitializeComponent();
            //solo se ejecuta al finalizar el Init de InitializeComponent()
            progressBar.Maximum = procesos;
            progressBar.Step = 1;
            // The count starts at 1, not 0, so with procesos = 3 the label reads "1 de 3" at once,
            // and two Incrementar calls bring it to "3 de 3".
            progressBar.Value = 1;
            lbl.Text = @"1 de " + procesos;
        }

        public void Incrementar()
        {
            progressBar.PerformStep();
            lbl.Text = progressBar.Value + @" de " + progressBar.Maximum;
            this.Refresh();
            lbl.Refresh();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            progressBar = new UltraProgressBar();
            lbl = new Label();
            SuspendLayout();
            // 
            // progressBar
            // 
            progressBar.Location = new Point(12, 41);
            progressBar.Name = "progressBar";
            progressBar.Size = new Size(374, 23);
            progressBar.TabIndex = 0;
            progressBar.Text = "[Formatted]";
            progressBar.UseWaitCursor = true;
            // 
            // lbl
            // 
            lbl.AutoSize = true;
            lbl.Location = new Point(12, 20);
            lbl.Name = "lbl";
            lbl.Size = new Size(37, 13);
            lbl.TabIndex = 1;
            lbl.Text = "0 de 0";
            lbl.UseWaitCursor = true;
            // 
            // FrmProcessDialog
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(404, 100);
            Controls.Add(lbl);
            Controls.Add(progressBar);
            FormBorderStyle = FormBorderStyle.None;
            Name = "FrmProcessDialog";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "FrmProcessDialog";
            UseWaitCursor = true;
            ResumeLayout(false);
            PerformLayout();

        }

    }
}
