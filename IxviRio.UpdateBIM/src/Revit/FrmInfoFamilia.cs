using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Manage.Model;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Tipos del item seleccionado en GestorContenido; el tipo elegido se inserta a través de la
    /// ventana (insertarTipoDesdeVentanaAux). GestorContenido la busca por su nombre entre los
    /// formularios abiertos y le pasa el nuevo item con cambiarFamilia.
    /// </summary>
    public class FrmInfoFamilia : Form
    {
        /// <summary>
        /// La ventana GestorContenido (WPF) que abrió el formulario, guardada como object.
        /// </summary>
        private readonly object gestorContenido;
        /// <summary>
        /// Kept in the same order as lstTipos.Items, so a list index is also an index here; both
        /// are cleared and refilled together.
        /// </summary>
        private readonly List<ManageFamilyTypes> tipos = new List<ManageFamilyTypes>();

        private ListBox lstTipos;
        private Button btnInsertar;
        private Button btnCerrar;

        public FrmInfoFamilia(ManageFamilyItem familia, object gestorContenido)
        {
            this.gestorContenido = gestorContenido;
            InitializeComponent();
            // Must come after InitializeComponent, which creates lstTipos.
            cambiarFamilia(familia);
        }

        /// <summary>
        /// Muestra los tipos (Types) de otro item.
        /// </summary>
        public void cambiarFamilia(ManageFamilyItem familia)
        {
            tipos.Clear();
            lstTipos.Items.Clear();
            if (familia != null && familia.Types != null)
            {
                foreach (ManageFamilyTypes tipo in familia.Types)
                {
                    tipos.Add(tipo);
                    lstTipos.Items.Add(tipo.TiposName);
                }
            }
            // With a null item the list stays empty and the title ends right after the colon.
            Text = Conversion.Idioma("Tipos de la familia") + ": " + familia?.ItemName;
        }

        private void FrmInfoFamilia_Load(object sender, EventArgs e)
        {
            // Replaces the fixed designer texts with the translated ones.
            btnInsertar.Text = Conversion.Idioma("Insertar");
            btnCerrar.Text = Conversion.Idioma("Cerrar");
        }

        private void btnInsertar_Click(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected.
            if (lstTipos.SelectedIndex < 0)
            {
                Mensajes.MostrarAviso(Conversion.Idioma("No se han seleccionado tipos para insertar"));
                return;
            }
            InsertarTipo(tipos[lstTipos.SelectedIndex]);
        }

        /// <summary>
        /// Aparte para que solo este método nombre la ventana WPF.
        /// </summary>
        private void InsertarTipo(ManageFamilyTypes tipo)
        {
            ((GestorContenido)gestorContenido).insertarTipoDesdeVentanaAux(tipo);
        }

        private void btnCerrar_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            lstTipos = new ListBox();
            btnInsertar = new Button();
            btnCerrar = new Button();
            SuspendLayout();
            // 
            // lstTipos
            // 
            lstTipos.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lstTipos.IntegralHeight = false;
            lstTipos.Location = new Point(12, 12);
            lstTipos.Name = "lstTipos";
            lstTipos.Size = new Size(360, 300);
            lstTipos.TabIndex = 0;
            // 
            // btnInsertar
            // 
            btnInsertar.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnInsertar.Location = new Point(216, 322);
            btnInsertar.Name = "btnInsertar";
            btnInsertar.Size = new Size(75, 23);
            btnInsertar.TabIndex = 1;
            btnInsertar.Text = "Insertar";
            btnInsertar.Click += btnInsertar_Click;
            // 
            // btnCerrar
            // 
            btnCerrar.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCerrar.Location = new Point(297, 322);
            btnCerrar.Name = "btnCerrar";
            btnCerrar.Size = new Size(75, 23);
            btnCerrar.TabIndex = 2;
            btnCerrar.Text = "Cerrar";
            btnCerrar.Click += btnCerrar_Click;
            // 
            // FrmInfoFamilia
            // 
            ClientSize = new Size(384, 357);
            Controls.Add(lstTipos);
            Controls.Add(btnInsertar);
            Controls.Add(btnCerrar);
            MinimizeBox = false;
            Name = "FrmInfoFamilia";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "FrmInfoFamilia";
            Load += FrmInfoFamilia_Load;
            ResumeLayout(false);
        }
    }
}
