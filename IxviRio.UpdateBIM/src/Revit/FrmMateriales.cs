/*
 * Shows the materials of the active Revit document in a multi-level grid, filters them by
 * manufacturer, and turns a row action into an element selection, a material load request or a
 * material change request. On load the form runs Funciones.BuscarSolucionesConVersionFile2 and
 * then AnalizarDibujo, which fills ListMateriales and ListFabricantes and binds the manufacturer
 * combo. Changing the combo text rebinds the grid, and InitializeRow deletes material rows from
 * other manufacturers as each row is built. For load and change requests the chosen values are
 * written to this form's fields before Request.Make is called, and they keep those values until
 * the next action overwrites them.
 */
using Autodesk.Revit.DB;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Revit.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinToolTip;
using FontStyle = System.Drawing.FontStyle;
using Cursors = System.Windows.Forms.Cursors;
using Binding = Autodesk.Revit.DB.Binding;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace IxviRio.UpdateBIM.Revit
{
    public partial class FrmMateriales : Form
    {
        #region Variables locales
        
        /// <summary>
        /// Kept for the life of the form; each call reads ActiveUIDocument afresh, so the work
        /// targets whichever document is active at that moment.
        /// </summary>
        private readonly UIApplication Uiapplication;
        /// <summary>
        /// Backing field of Request; it is assigned only through the private setter, in the
        /// constructor.
        /// </summary>
        private Request m_request;

        /// <summary>
        /// Name from the material row last chosen for a CargarMaterial request; written just before
        /// that request is made.
        /// </summary>
        internal string materialSeleccionado = string.Empty;
        internal string fabricantematerialSeleccionado = string.Empty;

        /// <summary>
        /// Taken from a TipoElemento row and passed to FrmCambioMateriales; Cambio_numeroElementos
        /// is 0 when the Entidades cell is empty.
        /// </summary>
        public string Cambio_solucionConstructiva = string.Empty;
        public int Cambio_numeroElementos = 0;

        /// <summary>
        /// Cambio_nombreTipo holds the fixed key Cubierta, Suelo or Muro, or empty when the row's
        /// Tipo text matches none; Cambio_nombreMaterial comes from the parent row's third cell.
        /// </summary>
        public string Cambio_nombreTipo = string.Empty;
        public string Cambio_nombreMaterial = string.Empty;

        /// <summary>
        /// Result of an accepted FrmCambioMateriales dialog, stored before the CambiarMaterial
        /// request is made.
        /// </summary>
        public string Cambio_nombreMaterialSeleccionado = string.Empty;

        /// <summary>
        /// Manufacturer names reported by the same dialog, copied alongside
        /// Cambio_nombreMaterialSeleccionado.
        /// </summary>
        public string NombreFabricanteInicial = string.Empty;
        public string NombreFabricanteFinal = string.Empty;

        /// <summary>
        /// Full result of the last successful analysis; the grid is bound to copies, so the filter
        /// never shrinks these lists. ListFabricantes is also handed to FrmCambioMateriales.
        /// </summary>
        internal List<DatosMaterial> ListMateriales = new List<DatosMaterial>();
        internal List<DatosFabricante> ListFabricantes = new List<DatosFabricante>();

        #endregion
        #region Constructores

        /// <summary>
        /// Builds the controls first so the Load handler finds them; the Request created here is
        /// the only one the form ever uses.
        /// </summary>
        public FrmMateriales(UIApplication uiapplication)
        {
            InitializeComponent();
            Uiapplication = uiapplication;
            Request = new Request();
        }

        #endregion
        #region Propiedades
        public Request Request
        {
          get { return m_request; }
          private set { m_request = value; }
        }

        #endregion
        #region Eventos

        /// <summary>
        /// Passes the id to Request.Make and swallows any exception, so a failed request shows no
        /// message and the form stays as it was.
        /// </summary>
        private void MakeRequest(RequestId request)
        {
            try
            {
              Request.Make(request);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Localizes the title and the analyze button's tooltip, then refreshes and analyzes the
        /// drawing. If ActualizarDibujo throws, control jumps to this catch and AnalizarDibujo does
        /// not run, leaving the grid unbound.
        /// </summary>
        private void FrmMateriales_Load(object sender, EventArgs e)
        {
            try
            {
                Text = Conversion.Idioma("Análisis de Materiales");

                UltraToolTipInfo Tool_ultraButtonAnalizar = new UltraToolTipInfo(
                    Conversion.Idioma("Analiza el dibujo y muestra los materiales utilizados"),
                    Infragistics.Win.ToolTipImage.Default, null, Infragistics.Win.DefaultableBoolean.Default);

                UltraToolTipInfo Tool_UltraCheckGrupso = new UltraToolTipInfo(
                    Conversion.Idioma("Agrupa los elementos encontrados en el dibujo por tipos de soluciones constructivas"),
                    Infragistics.Win.ToolTipImage.Default, null, Infragistics.Win.DefaultableBoolean.Default);

                ultraToolTipManager1.SetUltraToolTip(ultraButtonAnalizar, Tool_ultraButtonAnalizar);
                
                ActualizarDibujo();
                AnalizarDibujo();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Wraps Funciones.BuscarSolucionesConVersionFile2 and rethrows any failure, so the caller
        /// decides what a failed refresh means.
        /// </summary>
        private void ActualizarDibujo()
        {
            try
            {
                Funciones.BuscarSolucionesConVersionFile2(Uiapplication.ActiveUIDocument);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void AnalizarDibujo()
        {
            try
            {
              if (Funciones.CargarMateriales(Uiapplication.ActiveUIDocument, true, out List<DatosMaterial> list, out List<DatosFabricante> fabricantes))
              {
                ListMateriales = list;
                ListFabricantes = fabricantes;

                comboFabricante.DataSource = fabricantes;
                comboFabricante.DisplayMember = "Nombre";
                comboFabricante.ValueMember = "Nombre";
                comboFabricante.Text = Conversion.Idioma("Ver todos");
                // Mono raises no TextChanged when the text stays the same (a reload) or when DisplayMember
                // changes, so the grid is bound here as well.
                comboFabricante_TextChanged(comboFabricante, EventArgs.Empty);
              }
              else
              {
                ListMateriales = new List<DatosMaterial>();
                comboFabricante.DataSource = null;
              }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Dispatches on the TipoFila cell: Elemento selects the element whose Id is in the row,
        /// Material records the name and requests CargarMaterial, TipoElemento opens the change
        /// dialog. Any other value does nothing, and a row lacking one of the named cells throws
        /// into the catch, ending the handler silently.
        /// </summary>
        private void ultraGridMateriales_DoubleClickRow(object sender, DoubleClickRowEventArgs e)
        {
            try
            {
                if ((e.Row.Cells["TipoFila"].Value?.ToString() ?? "") == "Elemento")
                {
                    Funciones.SelectElement(
                      Uiapplication.ActiveUIDocument,
                      e.Row.Cells["Id"].Value.ToString()
                    );
                }

                else if ((e.Row.Cells["TipoFila"].Value?.ToString() ?? "") == "Material")
                {
                  materialSeleccionado = e.Row.Cells["Nombre"].Value?.ToString() ?? "";
                  MakeRequest(RequestId.CargarMaterial);
                }

                else if ((e.Row.Cells["TipoFila"].Value?.ToString() ?? "") == "TipoElemento")
                {
                    Cambio_solucionConstructiva = e.Row.Cells["Nombre"].Value?.ToString() ?? "";
                    // Prefixing "0" lets an empty or null cell parse as 0: "" gives "0", which is
                    // 0, and "12" gives "012", which is 12. A value such as "-3" becomes "0-3",
                    // Parse throws, and the catch ends the handler before the dialog opens.
                    string numeroElementos = "0" + e.Row.Cells["Entidades"].Value?.ToString();

                    Cambio_numeroElementos = Int32.Parse(numeroElementos);

                    string tipo = e.Row.Cells["Tipo"].Value?.ToString() ?? "";

                    // Maps the localized Tipo text back to a fixed key. The three checks are
                    // independent, so if two translations were equal the last match wins; a type
                    // matching none leaves the key empty and the dialog below is skipped.
                    Cambio_nombreTipo = "";
                    if (tipo == Conversion.Idioma("Cubierta")) Cambio_nombreTipo = "Cubierta";
                    if (tipo == Conversion.Idioma("Suelo")) Cambio_nombreTipo = "Suelo";
                    if (tipo == Conversion.Idioma("Muro")) Cambio_nombreTipo = "Muro";

                    // The material name is read by position from the parent row's third cell
                    // (index 2), not by column name, so it depends on the parent band keeping that
                    // column order.
                    var padre = e.Row.ParentRow;
                    Cambio_nombreMaterial = padre.Cells[2].Value?.ToString() ?? "";

                    // The dialog opens only when all three strings are non-empty; the element
                    // count may still be 0.
                    if ((Cambio_solucionConstructiva != "") && (Cambio_nombreMaterial != "") && (Cambio_nombreTipo != ""))
                    {
                        using (FrmCambioMateriales fmat = new FrmCambioMateriales(Uiapplication,
                          Cambio_solucionConstructiva, Cambio_numeroElementos, Cambio_nombreMaterial, ListMateriales, ListFabricantes))
                        {
                            // Results are copied and the request made only on OK; cancelling
                            // leaves the previous Cambio_nombreMaterialSeleccionado and
                            // manufacturer names in place.
                            if (fmat.ShowDialog() == DialogResult.OK)
                            {
                                Cambio_nombreMaterialSeleccionado = fmat.MaterialSeleccionado;
                                NombreFabricanteInicial = fmat.NombreFabricanteInicial;
                                NombreFabricanteFinal = fmat.NombreFabricanteFinal;

                                MakeRequest(RequestId.CambiarMaterial);
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
                // ignored
            }
        }

        #endregion

        #region funciones

        /// <summary>
        /// Re-runs the analysis and brings the window forward, restoring it if minimized. Setting
        /// TopMost to true and straight back to false raises it above other windows once without
        /// pinning it there; Enabled is set back to true so the form takes input again.
        /// </summary>
        internal void Reload()
        {
            try
            {
                AnalizarDibujo();

                BringToFront();
                Activate();
                if (WindowState == FormWindowState.Minimized)
                    WindowState = FormWindowState.Normal;

                Enabled = true;
                TopMost = true;
                TopMost = false;

            }
            catch (Exception)
            {
                // ignored
            }
        }

        #endregion

        /// <summary>
        /// Styles the four bands expected from the bound data: in each band columns 0 and 1 are
        /// hidden and every shown column is read-only. HeaderClickAction here replaces the
        /// designer's multi-column sorting with single-column sorting. Bands and columns are
        /// reached by index, so if the data yields fewer of them the first missing index throws and
        /// the catch skips every later setting.
        /// </summary>
        private void ultraGridMateriales_InitializeLayout(object sender, InitializeLayoutEventArgs e)
        {
            try
            {
                // Grid general
                (e.Layout.Override.CellClickAction) = CellClickAction.RowSelect;
                (e.Layout.Override.SelectTypeRow) = SelectType.Single;
                (e.Layout.Override.HeaderClickAction) = HeaderClickAction.SortSingle;
                (e.Layout.Override.RowSizing) = RowSizing.AutoFree;
                (e.Layout.Override.CellPadding) = 15;

                // Padre
                (e.Layout.Bands[0].Columns[0].CellActivation) = Activation.NoEdit;
                (e.Layout.Bands[0].Columns[0].Hidden) = true;
                (e.Layout.Bands[0].Columns[1].CellActivation) = Activation.NoEdit;
                (e.Layout.Bands[0].Columns[1].Hidden) = true;

                (e.Layout.Bands[0].Columns[2].CellActivation) = Activation.NoEdit;
                (e.Layout.Bands[0].Columns[2].Header.Caption) = Conversion.Idioma("Material");

                (e.Layout.Bands[0].Columns[3].CellActivation) = Activation.NoEdit;
                (e.Layout.Bands[0].Columns[3].Header.Caption) = Conversion.Idioma("Imagen");

              (e.Layout.Bands[0].Columns[4].CellActivation) = Activation.NoEdit;
              (e.Layout.Bands[0].Columns[4].Header.Caption) = Conversion.Idioma("Fabricante");

              (e.Layout.Bands[0].Columns[5].CellActivation) = Activation.NoEdit;
              (e.Layout.Bands[0].Columns[5].Header.Caption) = Conversion.Idioma("Nº Entidades");

              (e.Layout.Bands[0].Columns[6].CellActivation) = Activation.NoEdit;
              (e.Layout.Bands[0].Columns[6].Header.Caption) = Conversion.Idioma("Area m2");

                // Propiedades de la fila
                (e.Layout.Bands[0].Override.ActiveRowAppearance.Cursor) = Cursors.Hand;
                (e.Layout.Bands[0].Override.CellAppearance.ImageHAlign) = Infragistics.Win.HAlign.Center;
                (e.Layout.Bands[0].Override.CellAppearance.ImageVAlign) = Infragistics.Win.VAlign.Middle;
                (e.Layout.Bands[0].Override.CellAppearance.TextHAlign) = Infragistics.Win.HAlign.Left;
                (e.Layout.Bands[0].Override.CellAppearance.TextVAlign) = Infragistics.Win.VAlign.Middle;

                // Primer Hijo
                e.Layout.Bands[1].Columns[0].CellActivation = Activation.NoEdit;
                (e.Layout.Bands[1].Columns[0].Hidden) = true;
                e.Layout.Bands[1].Columns[1].CellActivation = Activation.NoEdit;
                (e.Layout.Bands[1].Columns[1].Hidden) = true;

                e.Layout.Bands[1].Columns[2].CellActivation = Activation.NoEdit;
                (e.Layout.Bands[1].Columns[2].Header.Caption) = Conversion.Idioma("Elemento en el Dibujo");

                e.Layout.Bands[1].Columns[3].CellActivation = Activation.NoEdit;
                (e.Layout.Bands[1].Columns[3].Header.Caption) = Conversion.Idioma("Tipo");

                e.Layout.Bands[1].Columns[4].CellActivation = Activation.NoEdit;
                (e.Layout.Bands[1].Columns[4].Header.Caption) = Conversion.Idioma("Planta");

                e.Layout.Bands[1].Columns[5].CellActivation = Activation.NoEdit;
                (e.Layout.Bands[1].Columns[5].Header.Caption) = Conversion.Idioma("Area m2");

                // Propiedades de la fila
                e.Layout.Bands[1].Override.ActiveRowAppearance.Cursor = Cursors.Hand;
                e.Layout.Bands[1].Override.CellAppearance.TextHAlign = Infragistics.Win.HAlign.Left;
                e.Layout.Bands[1].Override.CellAppearance.TextVAlign = Infragistics.Win.VAlign.Middle;

                // Segundo Hijo
                e.Layout.Bands[2].Columns[0].CellActivation = Activation.NoEdit;
                e.Layout.Bands[2].Columns[0].Hidden = true;
                e.Layout.Bands[2].Columns[1].CellActivation = Activation.NoEdit;
                e.Layout.Bands[2].Columns[1].Hidden = true;

                e.Layout.Bands[2].Columns[2].CellActivation = Activation.NoEdit;
                (e.Layout.Bands[2].Columns[2].Header.Caption) = Conversion.Idioma("Solución Constructiva");

                (e.Layout.Bands[2].Columns[3].CellActivation) = Activation.NoEdit;
                (e.Layout.Bands[2].Columns[3].Header.Caption) = Conversion.Idioma("Imagen");

                e.Layout.Bands[2].Columns[4].CellActivation = Activation.NoEdit;
                (e.Layout.Bands[2].Columns[4].Header.Caption) = Conversion.Idioma("Tipo");
                e.Layout.Bands[2].Columns[5].CellActivation = Activation.NoEdit;
                (e.Layout.Bands[2].Columns[5].Header.Caption) = Conversion.Idioma("Nº Entidades");
                e.Layout.Bands[2].Columns[6].CellActivation = Activation.NoEdit;
                (e.Layout.Bands[2].Columns[6].Header.Caption) = Conversion.Idioma("Area m2");

                // Propiedades de la fila
                e.Layout.Bands[2].Override.ActiveRowAppearance.Cursor = Cursors.Hand;
                e.Layout.Bands[2].Override.CellAppearance.TextHAlign = Infragistics.Win.HAlign.Left;
                e.Layout.Bands[2].Override.CellAppearance.TextVAlign = Infragistics.Win.VAlign.Middle;

                // Tercer Hijo
                e.Layout.Bands[3].Columns[0].CellActivation = Activation.NoEdit;
                (e.Layout.Bands[3].Columns[0].Hidden) = true;
                e.Layout.Bands[3].Columns[1].CellActivation = Activation.NoEdit;
                (e.Layout.Bands[3].Columns[1].Hidden) = true;

                e.Layout.Bands[3].Columns[2].CellActivation = Activation.NoEdit;
                (e.Layout.Bands[3].Columns[2].Header.Caption) = Conversion.Idioma("Elemento en el Dibujo");
                e.Layout.Bands[3].Columns[3].CellActivation = Activation.NoEdit;
                (e.Layout.Bands[3].Columns[3].Header.Caption) = Conversion.Idioma("Tipo");
                e.Layout.Bands[3].Columns[4].CellActivation = Activation.NoEdit;
                (e.Layout.Bands[3].Columns[4].Header.Caption) = Conversion.Idioma("Planta");
                e.Layout.Bands[3].Columns[5].CellActivation = Activation.NoEdit;
                (e.Layout.Bands[3].Columns[5].Header.Caption) = Conversion.Idioma("Area m2");

                // Propiedades de la fila
                e.Layout.Bands[3].Override.ActiveRowAppearance.Cursor = Cursors.Hand;
                e.Layout.Bands[3].Override.CellAppearance.TextHAlign = Infragistics.Win.HAlign.Left;
                e.Layout.Bands[3].Override.CellAppearance.TextVAlign = Infragistics.Win.VAlign.Middle;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void ultraGridMateriales_InitializeRow(object sender, InitializeRowEventArgs e)
        {
            try
            {
                if ((e.Row.Cells["TipoFila"].Value?.ToString() ?? "") == "Material")
                {
                  if (fabricantematerialSeleccionado != "" && fabricantematerialSeleccionado != Conversion.Idioma("Ver todos"))
                  {
                    if ((e.Row.Cells["Fabricante"].Value?.ToString() ?? "") != fabricantematerialSeleccionado)
                    {
                      e.Row.Delete(false);
                    }
                  }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Re-runs the analysis on demand, rebinding combo and grid from a fresh read of the
        /// document.
        /// </summary>
        private void ultraButtonAnalizar_Click(object sender, EventArgs e)
        {
            try
            {
                AnalizarDibujo();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Does for the active row what a double-click does for the clicked row, with the same
        /// three TipoFila cases; nothing happens when no row is active.
        /// </summary>
        private void ultraButtonAccion_Click(object sender, EventArgs e)
        {
            try
            {
                if (ultraGridMateriales.ActiveRow != null)
                {

                    if ((ultraGridMateriales.ActiveRow.Cells["TipoFila"].Value?.ToString() ?? "") == "Elemento")
                    {
                        Funciones.SelectElement(
                          Uiapplication.ActiveUIDocument,
                          ultraGridMateriales.ActiveRow.Cells["Id"].Value.ToString()
                        );
                    }

                    else if ((ultraGridMateriales.ActiveRow.Cells["TipoFila"].Value?.ToString() ?? "") == "Material")
                    {
                      materialSeleccionado = ultraGridMateriales.ActiveRow.Cells["Nombre"].Value?.ToString() ?? "";
                      MakeRequest(RequestId.CargarMaterial);
                    }

                    else if ((ultraGridMateriales.ActiveRow.Cells["TipoFila"].Value?.ToString() ?? "") == "TipoElemento")
                    {
                        Cambio_solucionConstructiva = ultraGridMateriales.ActiveRow.Cells["Nombre"].Value?.ToString() ?? "";
                        // Same "0" prefix as the double-click path: an empty Entidades cell counts
                        // as 0, and text that Parse rejects ends the handler in the catch.
                        string numeroElementos = "0" + ultraGridMateriales.ActiveRow.Cells["Entidades"].Value?.ToString();

                        Cambio_numeroElementos = Int32.Parse(numeroElementos);

                        string tipo = ultraGridMateriales.ActiveRow.Cells["Tipo"].Value?.ToString() ?? "";

                        Cambio_nombreTipo = "";
                        if (tipo == Conversion.Idioma("Cubierta")) Cambio_nombreTipo = "Cubierta";
                        if (tipo == Conversion.Idioma("Suelo")) Cambio_nombreTipo = "Suelo";
                        if (tipo == Conversion.Idioma("Muro")) Cambio_nombreTipo = "Muro";

                        // Parent of the active row; its third cell supplies the material name, as
                        // in the double-click path.
                        var padre = ultraGridMateriales.ActiveRow.ParentRow;
                        Cambio_nombreMaterial = padre.Cells[2].Value?.ToString() ?? "";

                        if ((Cambio_solucionConstructiva != "") && (Cambio_nombreMaterial != "") && (Cambio_nombreTipo != ""))
                        {
                          using (FrmCambioMateriales fmat = new FrmCambioMateriales(Uiapplication,
                            Cambio_solucionConstructiva, Cambio_numeroElementos,
                            Cambio_nombreMaterial, ListMateriales, ListFabricantes))
                          {
                            if (fmat.ShowDialog() == DialogResult.OK)
                            {
                              Cambio_nombreMaterialSeleccionado = fmat.MaterialSeleccionado;
                              NombreFabricanteInicial = fmat.NombreFabricanteInicial;
                              NombreFabricanteFinal = fmat.NombreFabricanteFinal;

                              MakeRequest(RequestId.CambiarMaterial);
                            }
                          }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void ultraGridMateriales_AfterRowActivate(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs on every change of the manufacturer text and is also called directly by
        /// AnalizarDibujo after a reload.
        /// </summary>
        private void comboFabricante_TextChanged(object sender, EventArgs e)
        {
          try
          {
              if (comboFabricante.Text != null)
              {
                  fabricantematerialSeleccionado = comboFabricante.Text.ToString();
                  // Clearing the binding first forces a fresh bind, so InitializeRow runs again
                  // for every row under the new filter.
                  ultraGridMateriales.DataSource = null;
                  // The filter deletes rows from whatever list is bound, so the grid gets a new
                  // copy each time and ListMateriales keeps every material for the next filter.
                  List<DatosMaterial> Listado = new List<DatosMaterial>(ListMateriales);
                  // With no materials the grid is left unbound rather than bound to an empty list.
                  if (ListMateriales.Count > 0)
                  { 
                    ultraGridMateriales.DataSource = Listado;
                  }
              }
          }
          catch (Exception)
          {
            // ignored
          }
        }
    }
}
