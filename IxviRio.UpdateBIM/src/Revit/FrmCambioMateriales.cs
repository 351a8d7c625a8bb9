/*
 * Shows a picker for replacing one material of a constructive solution with another from a list.
 * The constructor stores the Revit application, the material and manufacturer lists and the
 * current material, and looks up that material's manufacturer. On Load, AnalizarDibujo binds the
 * manufacturer combo and then rebinds the grid, whose InitializeRow handler removes the current
 * material and, while a manufacturer filter is set, every material row from another manufacturer.
 * Activating a row previews the candidate, and double-clicking a row or clicking the arrow stores
 * its name and manufacturer in MaterialSeleccionado and NombreFabricanteFinal, then sets
 * DialogResult to OK and closes.
 */
using IxviRio.UpdateBIM.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Formulario de cambio de materiales
    /// </summary>
    public partial class FrmCambioMateriales : Form
    {
        #region Variables Globales

        internal string fabricantematerialSeleccionado = string.Empty;


        /// <summary>
        /// Set only when a row is chosen by double-click or arrow click; it stays null if the form
        /// is closed any other way.
        /// </summary>
        internal string MaterialSeleccionado;

        internal int NumeroElementos;
        internal string SolucionConstructiva;
        /// <summary>
        /// Used only to reach the active document when resolving preview image paths.
        /// </summary>
        readonly Autodesk.Revit.UI.UIApplication Uiapplication;
        /// <summary>
        /// Current material: its grid row is removed and its preview fills the left picture box.
        /// </summary>
        internal string NombreMaterial = string.Empty;
        /// <summary>
        /// Null when no material in the list has exactly the current name.
        /// </summary>
        internal string NombreFabricanteInicial;
        /// <summary>
        /// Written together with MaterialSeleccionado, from the same chosen row.
        /// </summary>
        internal string NombreFabricanteFinal;
        /// <summary>
        /// The constructor replaces this empty list with the caller's list object, so the changes
        /// AnalizarDibujo makes to its items are made to the caller's items.
        /// </summary>
        internal List<DatosMaterial> ListMateriales = new List<DatosMaterial>();
        internal List<DatosFabricante> ListFabricantes = new List<DatosFabricante>();
        #endregion

        #region Constructor e Inicio

        /// <summary>
        /// Constructor del formulario
        /// </summary>
        public FrmCambioMateriales(Autodesk.Revit.UI.UIApplication uiapplication, string solucionConstructiva, int numeroElementos, string nombreMaterial, List<DatosMaterial> listMateriales, List<DatosFabricante> ListFabricantes)
        {
            InitializeComponent();
            this.ListMateriales = listMateriales;
            this.ListFabricantes = ListFabricantes;
            Uiapplication = uiapplication;
            SolucionConstructiva = solucionConstructiva;
            NombreMaterial = nombreMaterial;
            NumeroElementos = numeroElementos;
            // Find returns the first material whose Nombre equals nombreMaterial exactly; the ?.
            // gives null when none matches.
            NombreFabricanteInicial = listMateriales.Find(m => m.Nombre == nombreMaterial)?.Fabricante;
        }

        /// <summary>
        /// Carga del formulario
        /// </summary>
        private void FrmCambioMateriales_Load(object sender, EventArgs e)
        {
            try
            {
                Text = Conversion.Idioma("Cambio de Materiales");

                // With SolucionConstructiva "Muro A" and 12 elements, the untranslated label reads
                // "Solución Constructiva: Muro A  (12 Usos)".
                ultraLabelNombre.Text = Conversion.Idioma("Solución Constructiva") + ": " + SolucionConstructiva + "  (" + NumeroElementos + " " + Conversion.Idioma("Usos") + ")";
                Infragistics.Win.UltraWinToolTip.UltraToolTipInfo mensaje = new Infragistics.Win.UltraWinToolTip.UltraToolTipInfo(Conversion.Idioma("Realiza el cambio entre los materiales seleccionados de la solución constructiva"), Infragistics.Win.ToolTipImage.Default, null, Infragistics.Win.DefaultableBoolean.Default);
                ultraToolTipManager1.SetUltraToolTip(ultraPictureBoxFlecha, mensaje);
                // Binds the combo and the grid before the left side is filled, so the grid is
                // populated even if the preview lookup below fails.
                AnalizarDibujo();
                ultraLabelMaterialAnterior.Text = Conversion.Idioma("Acabado Anterior") + ": " + NombreMaterial;

                // An empty path means no preview. A path that exists as given is loaded directly;
                // otherwise it is tried relative to the shared Autodesk textures folder, and if
                // neither exists the picture stays empty.
                string rutaPreview1 = Funciones.GetMaterialImagePath(Uiapplication.ActiveUIDocument.Document, NombreMaterial);
                if (rutaPreview1 != "")
                {
                    if (System.IO.File.Exists(rutaPreview1))
                    {
                        ultraPictureBoxMaterialAnterior.Image = Image.FromFile(rutaPreview1);
                    }
                    else
                    {
                        if (System.IO.File.Exists(System.IO.Path.Combine(@"C:\Program Files (x86)\Common Files\Autodesk Shared\Materials\Textures\", rutaPreview1)))
                        {
                            ultraPictureBoxMaterialAnterior.Image = Image.FromFile(System.IO.Path.Combine(@"C:\Program Files (x86)\Common Files\Autodesk Shared\Materials\Textures\", rutaPreview1));
                        }
                    }
                }
            }
            catch (Exception ex1)
            {
            }
        }

        /// <summary>
        /// Limpia las entidades de los materiales y carga el combo de fabricantes
        /// </summary>
        private void AnalizarDibujo()
        {
            try
            {
                // Every material's entity lists are set to null before the grid binds to these
                // same objects.
                foreach (DatosMaterial datos in ListMateriales)
                {
                    datos.ListaEntidades = null;
                    datos.ListaTiposEntidades = null;
                }
                // Both members are Nombre, so the combo text is the manufacturer name that
                // InitializeRow compares with each row's Fabricante cell.
                comboFabricante.DataSource = ListFabricantes;
                comboFabricante.DisplayMember = "Nombre";
                comboFabricante.ValueMember = "Nombre";

                comboFabricante.Text = Conversion.Idioma("Ver todos");
                // Mono raises no TextChanged when the text stays the same (a reload) or when DisplayMember
                // changes, so the grid is bound here as well.
                comboFabricante_TextChanged(comboFabricante, EventArgs.Empty);
            }
            catch (Exception ex1)
            {
            }
        }

        /// <summary>
        /// Evento
        /// </summary>
        private void ultraGridMateriales_InitializeRow(object sender, Infragistics.Win.UltraWinGrid.InitializeRowEventArgs e)
        {
            try
            {
                // Only rows whose TipoFila is "Material" are filtered; other rows are kept. Null
                // cells compare as the empty string.
                if (((e.Row.Cells["TipoFila"].Value)?.ToString() ?? "") == "Material")
                {
                    // Removes the current material's own row, so it cannot be picked as its own
                    // replacement.
                    if (((e.Row.Cells["Nombre"].Value)?.ToString() ?? "") == NombreMaterial)
                    {
                        e.Row.Delete(false);
                    }
                    if (fabricantematerialSeleccionado != "" && fabricantematerialSeleccionado != Conversion.Idioma("Ver todos"))
                    {
                        if (((e.Row.Cells["Fabricante"].Value)?.ToString() ?? "") != fabricantematerialSeleccionado)
                        {
                            e.Row.Delete(false);
                        }
                    }
                }
            }
            catch (Exception ex1)
            {
            }
        }

        /// <summary>
        /// Evento
        /// </summary>
        private void ultraGridMateriales_InitializeLayout(object sender, Infragistics.Win.UltraWinGrid.InitializeLayoutEventArgs e)
        {
            try
            {
                // These settings replace some of the designer's: layout-wide header clicks select,
                // but the band-level SortSingle set below is what applies to band 0.
                e.Layout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
                e.Layout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.Single;
                e.Layout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.Select;
                e.Layout.Override.RowSizing = Infragistics.Win.UltraWinGrid.RowSizing.AutoFree;
                e.Layout.Override.CellPadding = 15;

                e.Layout.Bands[0].Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortSingle;
                e.Layout.Bands[0].Override.ActiveRowAppearance.Cursor = Cursors.Hand;

                e.Layout.Bands[0].Override.CellAppearance.ImageHAlign = Infragistics.Win.HAlign.Center;
                e.Layout.Bands[0].Override.CellAppearance.ImageVAlign = Infragistics.Win.VAlign.Middle;
                e.Layout.Bands[0].Override.CellAppearance.TextHAlign = Infragistics.Win.HAlign.Left;
                e.Layout.Bands[0].Override.CellAppearance.TextVAlign = Infragistics.Win.VAlign.Middle;

                // Columns are addressed by position, so the captions follow the property order of
                // the bound DatosMaterial; reordering its properties would shift them. Columns 0
                // and 1 are hidden, and every cell is Disabled, so rows can be selected but never
                // edited.
                e.Layout.Bands[0].Columns[0].CellActivation = Infragistics.Win.UltraWinGrid.Activation.Disabled;
                e.Layout.Bands[0].Columns[0].Hidden = true;
                e.Layout.Bands[0].Columns[1].CellActivation = Infragistics.Win.UltraWinGrid.Activation.Disabled;
                e.Layout.Bands[0].Columns[1].Hidden = true;
                
                e.Layout.Bands[0].Columns[2].CellActivation = Infragistics.Win.UltraWinGrid.Activation.Disabled;
                e.Layout.Bands[0].Columns[2].Header.Caption = Conversion.Idioma("Material");

                e.Layout.Bands[0].Columns[3].CellActivation = Infragistics.Win.UltraWinGrid.Activation.Disabled;
                e.Layout.Bands[0].Columns[3].Header.Caption = Conversion.Idioma("Imagen");

                e.Layout.Bands[0].Columns[4].CellActivation = Infragistics.Win.UltraWinGrid.Activation.Disabled;
                e.Layout.Bands[0].Columns[4].Header.Caption = Conversion.Idioma("Fabricante");
                e.Layout.Bands[0].Columns[5].CellActivation = Infragistics.Win.UltraWinGrid.Activation.Disabled;
                e.Layout.Bands[0].Columns[5].Header.Caption = Conversion.Idioma("Nº Entidades");
                e.Layout.Bands[0].Columns[6].CellActivation = Infragistics.Win.UltraWinGrid.Activation.Disabled;
                e.Layout.Bands[0].Columns[6].Header.Caption = Conversion.Idioma("Superficie");
            }
            catch (Exception ex1)
            {
            }
        }

        /// <summary>
        /// Evento
        /// </summary>
        private void ultraGridMateriales_DoubleClickRow(object sender, Infragistics.Win.UltraWinGrid.DoubleClickRowEventArgs e)
        {
            try
            {
                // Reads the double-clicked row, not the active one; null cells become "".
                MaterialSeleccionado = ((e.Row.Cells["Nombre"].Value)?.ToString() ?? "");
                NombreFabricanteFinal = ((e.Row.Cells["Fabricante"].Value)?.ToString() ?? "");
                // OK together with the two fields above is the form's result.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex1)
            {
            }
        }

        /// <summary>
        /// Evento
        /// </summary>
        private void ultraGridMateriales_AfterRowActivate(object sender, EventArgs e)
        {
            try
            {
                // ActiveRow is null when the grid has no rows; the new-material label and picture
                // then keep their previous content.
                if (ultraGridMateriales.ActiveRow != null)
                {
                    string nombreNuevoMat = ((ultraGridMateriales.ActiveRow.Cells["Nombre"].Value)?.ToString() ?? "");
                    ultraLabelMaterialNuevo.Text = Conversion.Idioma("Acabado Nuevo") + ": " + nombreNuevoMat;

                    // Same path lookup as for the previous material on Load. When no file is found
                    // the previous preview is not cleared.
                    string rutaPreview2 = Funciones.GetMaterialImagePath(Uiapplication.ActiveUIDocument.Document, nombreNuevoMat);
                    if (rutaPreview2 != "")
                    {
                        if (System.IO.File.Exists(rutaPreview2))
                        {
                            ultraPictureBoxMaterialNuevo.Image = Image.FromFile(rutaPreview2);
                        }
                        else
                        {
                            if (System.IO.File.Exists(System.IO.Path.Combine(@"C:\Program Files (x86)\Common Files\Autodesk Shared\Materials\Textures\", rutaPreview2)))
                            {
                                ultraPictureBoxMaterialNuevo.Image = Image.FromFile(System.IO.Path.Combine(@"C:\Program Files (x86)\Common Files\Autodesk Shared\Materials\Textures\", rutaPreview2));
                            }
                        }
                    }
                }
            }
            catch (Exception ex1)
            {
            }
        }

        /// <summary>
        /// Evento
        /// </summary>
        private void ultraPictureBoxFlecha_Click(object sender, EventArgs e)
        {
            try
            {
                // Without an active row the click does nothing and the form stays open.
                if (ultraGridMateriales.ActiveRow != null)
                {
                    MaterialSeleccionado = ((ultraGridMateriales.ActiveRow.Cells["Nombre"].Value)?.ToString() ?? "");
                    NombreFabricanteFinal = ((ultraGridMateriales.ActiveRow.Cells["Fabricante"].Value)?.ToString() ?? "");
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }
            catch (Exception ex1)
            {
            }
        }


        #endregion

        private void comboFabricante_TextChanged(object sender, EventArgs e)
        {
            try
            {
                if (comboFabricante.Text != null)
                {
                    // Stored before rebinding, because InitializeRow reads it for every row as the
                    // new binding is built.
                    fabricantematerialSeleccionado = comboFabricante.Text.ToString();
                    // Clearing the source first makes the grid rebuild all rows, so InitializeRow
                    // filters again with the new value.
                    ultraGridMateriales.DataSource = null;

                    // The grid is bound to a copy, so ListMateriales itself is never the grid's
                    // data source.
                    List<DatosMaterial> listMatFinal = new List<DatosMaterial>(ListMateriales);
                    // An empty ListMateriales leaves the grid unbound and blank.
                    if (ListMateriales.Count > 0)
                    {
                        ultraGridMateriales.DataSource = listMatFinal;

                        // Every band after the first is hidden, so only the top-level material
                        // rows are shown.
                        for (int i = 1; i < ultraGridMateriales.DisplayLayout.Bands.Count; i++)
                        {
                            ultraGridMateriales.DisplayLayout.Bands[i].Hidden = true;
                        }
                    }
                }
            }
            catch (Exception ex1)
            {
            }
        }
    }
}
