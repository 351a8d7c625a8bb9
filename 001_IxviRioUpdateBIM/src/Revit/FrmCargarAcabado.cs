/*
 * Dialog for putting a new finish material into the layer structure of a Revit wall, floor or roof
 * type, either as an extra layer (Tipo "Insertar") or by replacing the material of an existing
 * layer (Tipo "Sustituir"). The constructor reads the type's layers through Funciones, picks the
 * starting mode and position from which end layers carry an AplVerFile value, and binds the list
 * built by CargarCapas to the grid; in that grid the new layer is the row with Id -1. The radio
 * buttons, the up/down buttons and the row-activation handlers keep Tipo, tipoPosicion,
 * EscaladoNucleo and the grid's row order in step with each other. Each of the three action
 * buttons ends in Guardar, which turns the grid state into a layer index in Capa and asks
 * Funciones to validate the resulting structure. On success Guardar stores the action name, sets
 * DialogResult to OK and closes the form, and the caller reads the outcome through the public
 * properties.
 */
using IxviRio.UpdateBIM.Core;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinToolTip;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Color = System.Drawing.Color;
using DataTable = System.Data.DataTable;
using FontStyle = System.Drawing.FontStyle;
using Form = System.Windows.Forms.Form;
using Image = System.Drawing.Image;
using ListViewItem = System.Windows.Forms.ListViewItem;

namespace IxviRio.UpdateBIM.Revit
{
    public partial class FrmCargarAcabado : Form
    {
        #region Variables Globales

        /// <summary>
        /// Working mode, either "Insertar" or "Sustituir". CargarCapas, Guardar and both
        /// row-activation handlers branch on it.
        /// </summary>
        string tipo = string.Empty;
        string accion = string.Empty;
        /// <summary>
        /// Layer index as text, computed by Guardar. "" means nothing usable was chosen. In insert
        /// mode "-1" means the new layer goes above every real layer.
        /// </summary>
        string capa = string.Empty;
        UIApplication uiapplication;
        string nameTipo;
        string nameAcabado;
        string funcionAcabado;
        double grosorAcabado;
        /// <summary>
        /// Set to 1 when the new row is placed first, -1 when it is placed last, and 0 in replace
        /// mode. It is passed unchanged to the Valid*Layers check.
        /// </summary>
        int escaladoNucleo;
        /// <summary>
        /// Layers of the type as returned by Funciones.Load*Layers. Only the "Muros", "Suelos" and
        /// "Cubiertas" cases fill it.
        /// </summary>
        IList<DatosCapasEstructura> layers;
        readonly int NumeroElementos;
        readonly string Entidad;
        /// <summary>
        /// Type name chosen in the naming prompt. It is "" once the user cancels.
        /// </summary>
        string nombreNuevo;
        ElementId elemento;
        Guid idTipo;
        /// <summary>
        /// Meaning depends on Tipo. In insert mode, 0 puts the new row first and 1 puts it last. In
        /// replace mode it is the Id of the row to preselect, with -1 for none. After a save from
        /// the apply-to-element button, a positive Capa may overwrite it.
        /// </summary>
        int tipoPosicion = 0;

        //propiedades
        public string Tipo { get => tipo; set => tipo = value; }
        public string Accion { get => accion; set => accion = value; }
        public string Capa { get => capa; set => capa = value; }
        public UIApplication Uiapplication { get => uiapplication; set => uiapplication = value; }
        public string NameTipo { get => nameTipo; set => nameTipo = value; }
        public string NameAcabado { get => nameAcabado; set => nameAcabado = value; }
        public IList<DatosCapasEstructura> Layers { get => layers; set => layers = value; }
        public double GrosorAcabado { get => grosorAcabado; set => grosorAcabado = value; }
        public string FuncionAcabado { get => funcionAcabado; set => funcionAcabado = value; }
        public int EscaladoNucleo { get => escaladoNucleo; set => escaladoNucleo = value; }
        public string NombreNuevo { get => nombreNuevo; set => nombreNuevo = value; }
        #endregion

        /// <summary>
        /// AplVerFile of the first layer. The constructor sets it only when it starts the form in
        /// replace mode. A non-empty value makes the apply-to-element button run the manufacturer
        /// lookup after a successful save.
        /// </summary>
        public string materialASustituir = string.Empty;

        /// <summary>
        /// The whole body runs inside a try whose catch ignores the error. If a step throws, the
        /// form opens with whatever was set up before that step.
        /// </summary>
        public FrmCargarAcabado(UIApplication uiapplication, string entidad, string nameAcabado, string nameTipo, string funcionAcabado, double grosorAcabado, ElementId elementId, Guid idTipo)
        {
            try
            {
                InitializeComponent();

                //asignar variables globales
                Uiapplication = uiapplication;              
                NameAcabado = nameAcabado;
                NameTipo = nameTipo;
                FuncionAcabado = funcionAcabado;
                GrosorAcabado = grosorAcabado;
                Entidad = entidad;
                elemento = elementId;
                // Counts the elements of this entity and type in the active document. The count
                // drives both the single-element shortcut and the number shown on the apply-to-all
                // button.
                NumeroElementos = Funciones.ContarTodosElementos(uiapplication.ActiveUIDocument.Document, Entidad, nameTipo);

                //titulos
                Text = Conversion.Idioma("Cargar Acabado a Solución Constructiva");
                // All captions go through Conversion.Idioma. The type and finish names are
                // appended untranslated after ": ".
                ultraLabelTipo.Text = Conversion.Idioma("Solución Constructiva") + ": " + nameTipo;
                ultraLabelMaterialNuevo.Text = Conversion.Idioma("Acabado Nuevo") + ": " + nameAcabado;
                ultraLabelMaterialAnterior.Text = Conversion.Idioma("Acabado Anterior");

                ultraButtonSeleccionarElementos.Text = Conversion.Idioma("Seleccionar Elementos");
                ultraButtonAplicarElemento.Text = Conversion.Idioma("Aplicar a Elemento");
                ultraButtonAplicarTodos.Text = Conversion.Idioma("Aplicar a Todos") + " (" + NumeroElementos.ToString() + ")";
                radioButtonInsertarMaterial.Text = Conversion.Idioma("Insertar Material");
                radioButtonSustituirMaterial.Text = Conversion.Idioma("Sustituir Material");

                // Tooltip texts are translated the same way and attached to the buttons and radio
                // buttons below.
                UltraToolTipInfo toolTipSeleccionar = new UltraToolTipInfo(Conversion.Idioma("Aplica la nueva solución constructiva a los elemento que se seleccionen en el dibujo y que sean del mismo tipo de solución constructiva que el elemento seleccionado inicialmente"), ToolTipImage.Default, null, DefaultableBoolean.Default);
                UltraToolTipInfo toolTipAplicar = new UltraToolTipInfo(Conversion.Idioma("Aplica la nueva solución constructiva al elemento seleccionado inicialmente"), ToolTipImage.Default, null, DefaultableBoolean.Default);
                UltraToolTipInfo toolTipTodos = new UltraToolTipInfo(Conversion.Idioma("Aplica los cambios a la solución constructiva del elemento seleccionado inicialmente"), ToolTipImage.Default, null, DefaultableBoolean.Default);
                UltraToolTipInfo toolTipInsertar = new UltraToolTipInfo(Conversion.Idioma("Insertar el nuevo material en una nueva capa"), ToolTipImage.Default, null, DefaultableBoolean.Default);
                UltraToolTipInfo toolTipSustituir = new UltraToolTipInfo(Conversion.Idioma("Sustituir el material de una capa por el nuevo material"), ToolTipImage.Default, null, DefaultableBoolean.Default);
                UltraToolTipInfo toolTipUp = new UltraToolTipInfo(Conversion.Idioma("Insertar el nuevo material en el Exterior"), ToolTipImage.Default, null, DefaultableBoolean.Default);
                UltraToolTipInfo toolTipDown = new UltraToolTipInfo(Conversion.Idioma("Insertar el nuevo material en el Interior"), ToolTipImage.Default, null, DefaultableBoolean.Default);

                ultraToolTipManager1.SetUltraToolTip(ultraButtonSeleccionarElementos, toolTipSeleccionar);
                ultraToolTipManager1.SetUltraToolTip(ultraButtonAplicarElemento, toolTipAplicar);
                ultraToolTipManager1.SetUltraToolTip(ultraButtonAplicarTodos, toolTipTodos);

                ultraToolTipManager1.SetUltraToolTip(ultraButtonUp, toolTipUp);
                ultraToolTipManager1.SetUltraToolTip(ultraButtonDown, toolTipDown);

                ultraToolTipManager1.SetUltraToolTip(radioButtonInsertarMaterial, toolTipInsertar);
                ultraToolTipManager1.SetUltraToolTip(radioButtonSustituirMaterial, toolTipSustituir);

                // Sets the default mode before the radio button changes. The handler that the next
                // line triggers then branches on radioButtonSustituirMaterial, which is still
                // unchecked.
                Tipo = "Insertar";
                // The designer leaves both radio buttons unchecked, so this raises
                // radioButtonInsertarMaterial_CheckedChanged before Layers is loaded. The grid
                // binding that counts is the one made after the entity's layers are read below.
                radioButtonInsertarMaterial.Checked = true;

                //inicialmente los elementos del anterior no se ven
                ultraLabelMaterialAnterior.Visible = false;
                ultraPictureBoxMaterialAnterior.Visible = false;
                ultraPictureBoxFlecha.Visible = false;
                #region capas
                // Only these three entity values load layers. The others leave Layers unset and
                // the grid unbound.
                switch (Entidad)
                {
                    case "Muros":
                        //titulo tipo de ente
                        ultraLabelEntidad.Text = Conversion.Idioma("Tipo") + ": " + Conversion.Idioma("Muro");
                        ultraLabelExterior.Text = Conversion.Idioma("Exterior");
                        ultraLabelInterior.Text = Conversion.Idioma("Interior");

                        //cargar capas del tipo seleccionado
                        Funciones.LoadWallLayers(Uiapplication.ActiveUIDocument.Document, NameTipo, out IList<DatosCapasEstructura> pared);
                        // The Load*Layers calls hand back the layer list through an out parameter,
                        // which is kept here for CargarCapas and the radio handlers.
                        Layers = pared;

                        // An empty layer list skips the mode choice, so the form stays in insert
                        // mode with the new row first.
                        if (Layers.Count > 0)
                        {
                            //comprobar si el acabado esta en el extererior o en el interior
                            if (!string.IsNullOrEmpty(Layers[0].AplVerFile) && !string.IsNullOrEmpty(Layers[Layers.Count - 1].AplVerFile))
                            {
                                materialASustituir = Layers[0].AplVerFile.ToString();
                                // Checking this runs the CheckedChanged handlers. Both branch on
                                // this button, so Tipo becomes "Sustituir", tipoPosicion becomes 0
                                // (Layers[0].AplVerFile is set) and the previous-finish panel is
                                // shown.
                                radioButtonSustituirMaterial.Checked = true;
                            }
                            else if (!string.IsNullOrEmpty(Layers[0].AplVerFile) && string.IsNullOrEmpty(Layers[Layers.Count - 1].AplVerFile))
                            {
                                Tipo = "Insertar";
                                // Only the first layer carries AplVerFile, so the form stays in
                                // insert mode with tipoPosicion 1. CargarCapas then appends the
                                // new row at the end and sets EscaladoNucleo to -1.
                                tipoPosicion = 1;
                            }
                        }

                        //cargar listado de capas
                        ultraGridCapas.DataSource = CargarCapas();

                        //tabla
                        ultraGridCapas.DisplayLayout.Bands[0].Columns[0].Hidden = true;
                        ultraGridCapas.DisplayLayout.Bands[0].Columns[0].CellActivation = Activation.Disabled;

                        ultraGridCapas.DisplayLayout.Bands[0].Columns[1].CellActivation = Activation.Disabled;
                        ultraGridCapas.DisplayLayout.Bands[0].Columns[1].Header.Caption = Conversion.Idioma("Función");

                        ultraGridCapas.DisplayLayout.Bands[0].Columns[2].CellActivation = Activation.Disabled;
                        ultraGridCapas.DisplayLayout.Bands[0].Columns[2].Header.Caption = Conversion.Idioma("Material");

                        ultraGridCapas.DisplayLayout.Bands[0].Columns[3].CellActivation = Activation.Disabled;
                        ultraGridCapas.DisplayLayout.Bands[0].Columns[3].Header.Caption = Conversion.Idioma("Grosor");

                        ultraGridCapas.DisplayLayout.Bands[0].Columns[4].Hidden = true;
                        ultraGridCapas.DisplayLayout.Bands[0].Columns[4].CellActivation = Activation.Disabled;

                        // In insert mode nothing is preselected. In replace mode, the row whose Id
                        // text equals tipoPosicion is activated and selected; with tipoPosicion 0
                        // that is the row with Id 0. The row-activation handlers then decide
                        // whether the activation stands and fill in the previous-finish caption
                        // and picture.
                        if (Tipo == "Insertar")
                        {
                            ultraGridCapas.ActiveRow = null;
                        }
                        else
                        {
                            ultraGridCapas.ActiveRow = null;
                            foreach (var row in ultraGridCapas.Rows)
                            {
                                if (row.Cells["Id"].Value.ToString() == tipoPosicion.ToString())
                                {
                                    ultraGridCapas.ActiveRow = row;
                                    row.Selected = true;
                                }
                            }
                            
                        }
                        // Clears any active-row and active-cell styling, so a chosen row shows
                        // only the designer's SelectedRowAppearance.
                        ultraGridCapas.DisplayLayout.Override.ActiveCellAppearance.Reset();
                        ultraGridCapas.DisplayLayout.Override.ActiveRowAppearance.Reset();


                        break;
                    case "Suelos":
                        //titulo tipo de ente
                        ultraLabelEntidad.Text = Conversion.Idioma("Tipo") + ": " + Conversion.Idioma("Suelo");
                        // Floors have no interior caption and no up/down buttons. In insert mode
                        // tipoPosicion stays 0, so the new row is always first.
                        ultraLabelInterior.Visible = false;
                        ultraButtonUp.Visible = false;
                        ultraButtonDown.Visible = false;
    
                        //cargar capas del tipo seleccionado
                        Funciones.LoadFloorLayers(Uiapplication.ActiveUIDocument.Document, NameTipo, out IList<DatosCapasEstructura> suelo);
                        Layers = suelo;

                        if (Layers.Count > 0)
                        {
                            // Floors only look at the first layer. If it carries AplVerFile, the
                            // form starts in replace mode and keeps that value for the lookup
                            // after saving.
                            if (!string.IsNullOrEmpty(Layers[0].AplVerFile))
                            {
                                materialASustituir = Layers[0].AplVerFile.ToString();
                                radioButtonSustituirMaterial.Checked = true;
                            }
                        }

                        //cargar listado de capas
                        ultraGridCapas.DataSource = CargarCapas();

                        //tabla
                        ultraGridCapas.DisplayLayout.Bands[0].Columns[0].Hidden = true;
                        ultraGridCapas.DisplayLayout.Bands[0].Columns[0].CellActivation = Activation.Disabled;

                        ultraGridCapas.DisplayLayout.Bands[0].Columns[1].CellActivation = Activation.Disabled;
                        ultraGridCapas.DisplayLayout.Bands[0].Columns[1].Header.Caption = Conversion.Idioma("Función");

                        ultraGridCapas.DisplayLayout.Bands[0].Columns[2].CellActivation = Activation.Disabled;
                        ultraGridCapas.DisplayLayout.Bands[0].Columns[2].Header.Caption = Conversion.Idioma("Material");

                        ultraGridCapas.DisplayLayout.Bands[0].Columns[3].CellActivation = Activation.Disabled;
                        ultraGridCapas.DisplayLayout.Bands[0].Columns[3].Header.Caption = Conversion.Idioma("Grosor");

                        ultraGridCapas.DisplayLayout.Bands[0].Columns[4].Hidden = true;
                        ultraGridCapas.DisplayLayout.Bands[0].Columns[4].CellActivation = Activation.Disabled;

                        if (Tipo == "Insertar")
                        {
                            ultraGridCapas.ActiveRow = null;
                        }
                        else
                        {
                            ultraGridCapas.ActiveRow = null;
                            foreach (var row in ultraGridCapas.Rows)
                            {
                                if (row.Cells["Id"].Value.ToString() == tipoPosicion.ToString())
                                {
                                    ultraGridCapas.ActiveRow = row;
                                    row.Selected = true;
                                }
                            }
                        }
                        ultraGridCapas.DisplayLayout.Override.ActiveCellAppearance.Reset();
                        ultraGridCapas.DisplayLayout.Override.ActiveRowAppearance.Reset();
                        break;
                    case "Cubiertas":
                        //titulo tipo de ente
                        ultraLabelEntidad.Text = Conversion.Idioma("Tipo") + ": " + Conversion.Idioma("Cubiertas");
                        // For roofs, the two side captions are relabelled as upper and lower. As
                        // with floors, the new layer cannot be moved.
                        ultraLabelExterior.Text = Conversion.Idioma("Superior");
                        ultraLabelInterior.Text = Conversion.Idioma("Inferior");
                        
                        ultraButtonUp.Visible = false;
                        ultraButtonDown.Visible = false;

                        //cargar capas del tipo seleccionado
                        Funciones.LoadRoofLayers(Uiapplication.ActiveUIDocument.Document, NameTipo, out IList<DatosCapasEstructura> cubierta);
                        Layers = cubierta;

                        if (Layers.Count > 0)
                        {
                            // Same rule as floors: a first layer with AplVerFile switches the form
                            // to replace mode.
                            if (!string.IsNullOrEmpty(Layers[0].AplVerFile))
                            {
                                materialASustituir = Layers[0].AplVerFile.ToString();
                                radioButtonSustituirMaterial.Checked = true;
                            }
                        }

                        //cargar listado de capas
                        ultraGridCapas.DataSource = CargarCapas();

                        //tabla
                        ultraGridCapas.DisplayLayout.Bands[0].Columns[0].Hidden = true;
                        ultraGridCapas.DisplayLayout.Bands[0].Columns[0].CellActivation = Activation.Disabled;

                        ultraGridCapas.DisplayLayout.Bands[0].Columns[1].CellActivation = Activation.Disabled;
                        ultraGridCapas.DisplayLayout.Bands[0].Columns[1].Header.Caption = Conversion.Idioma("Función");

                        ultraGridCapas.DisplayLayout.Bands[0].Columns[2].CellActivation = Activation.Disabled;
                        ultraGridCapas.DisplayLayout.Bands[0].Columns[2].Header.Caption = Conversion.Idioma("Material");

                        ultraGridCapas.DisplayLayout.Bands[0].Columns[3].CellActivation = Activation.Disabled;
                        ultraGridCapas.DisplayLayout.Bands[0].Columns[3].Header.Caption = Conversion.Idioma("Grosor");

                        ultraGridCapas.DisplayLayout.Bands[0].Columns[4].Hidden = true;
                        ultraGridCapas.DisplayLayout.Bands[0].Columns[4].CellActivation = Activation.Disabled;

                        if (Tipo == "Insertar")
                        {
                            ultraGridCapas.ActiveRow = null;
                        }
                        else
                        {
                            ultraGridCapas.ActiveRow = null;
                            foreach (var row in ultraGridCapas.Rows)
                            {
                                if (row.Cells["Id"].Value.ToString() == tipoPosicion.ToString())
                                {
                                    ultraGridCapas.ActiveRow = row;
                                    row.Selected = true;
                                }
                            }
                        }
                        ultraGridCapas.DisplayLayout.Override.ActiveCellAppearance.Reset();
                        ultraGridCapas.DisplayLayout.Override.ActiveRowAppearance.Reset();
                        break;
                    // These entity values do nothing here, so no layers are loaded and the
                    // captions keep their designer text.
                    case "FamiliasSistemasConstructivos":
                        break;
                    case "FamiliasHuecos":
                        break;
                    default:
                        break;
                }
                #endregion


                //SI LA FUNCION ES Finish1 o Finish2 Y ESE ACABADO NO ESTA EN TU UE ARQ LA OPCION sustituir
                bool exist = false;
                // Looks for any layer whose Funcion is "Finish1" or "Finish2", since only such a
                // layer can take a replaced finish.
                foreach (DatosCapasEstructura cs in layers)
                {
                    if (cs.Funcion.Equals("Finish2") || cs.Funcion.Equals("Finish1"))
                    {
                        exist = true;
                    }
                }

                // Without such a layer, and unless the form already started in replace mode, the
                // replace option is disabled and the user can only insert.
                if (!exist && !radioButtonSustituirMaterial.Checked)
                {
                    radioButtonSustituirMaterial.Enabled = false;
                }

                // Clicking a cell selects the whole row, and at most one row can be selected.
                // Guardar relies on that single row.
                ultraGridCapas.DisplayLayout.Override.CellClickAction = CellClickAction.RowSelect; //Indica que al hacer click en la celda se seleccione toda la fila
                ultraGridCapas.DisplayLayout.Override.SelectTypeRow = SelectType.Single; //Solo se puede seleccionar 1 fila
                // Replaces the designer's SortMulti setting so header clicks do not sort rows.
                // Guardar derives the insert position from the grid's row order, so sorting would
                // change it.
                ultraGridCapas.DisplayLayout.Override.HeaderClickAction = HeaderClickAction.Select;

                //cargar imagen del material
                string imagenPath = Funciones.GetMaterialImagePath(uiapplication.ActiveUIDocument.Document, nameAcabado);
                if (imagenPath != "")
                {
                    if (File.Exists(imagenPath))
                    {
                        Image img = Image.FromFile(imagenPath);
                        ultraPictureBoxMaterialNuevo.Image = img;
                    }
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// In insert mode, builds the grid rows as the type's layers plus one new row with Id -1
        /// that carries the finish name, function and thickness. The new row goes first when
        /// tipoPosicion is 0 and last when it is 1. Any other tipoPosicion adds no new row and
        /// leaves EscaladoNucleo unchanged. In replace mode the layers are copied as they are and
        /// EscaladoNucleo becomes 0. If a step throws, the rows added so far are returned.
        /// </summary>
        List<DatosCapasEstructura> CargarCapas()
        {
            var list = new List<DatosCapasEstructura>();
            try
            {
                switch (Tipo)
                {
                    case "Insertar":
                        if (tipoPosicion == 0)
                        {
                            //añadir nueva capa con el nuevo material en la posicion init, esto es arriba
                            var capaNueva = new DatosCapasEstructura()
                            {
                                Id = -1,
                                Material = nameAcabado,
                                Funcion = FuncionAcabado,
                                Grosor = GrosorAcabado
                            };
                            // With tipoPosicion 0 and three layers, the grid shows [-1, L0, L1,
                            // L2], and EscaladoNucleo 1 tells the validation that the new layer is
                            // on the upper or exterior side.
                            list.Add(capaNueva);
                            EscaladoNucleo = 1;
                        }

                        //añadir el resto de capas
                        list.AddRange(Layers);

                        if (tipoPosicion == 1)
                        {
                            //añadir nueva capa con el nuevo material en la posicion end, esto es abajo
                            var capaNueva = new DatosCapasEstructura()
                            {
                                Id = -1,
                                Material = nameAcabado,
                                Funcion = FuncionAcabado,
                                Grosor = GrosorAcabado
                            };
                            // With tipoPosicion 1 and three layers, the grid shows [L0, L1, L2,
                            // -1], and EscaladoNucleo is -1.
                            list.Add(capaNueva);
                            EscaladoNucleo = -1;
                        }

                        break;
                    default:
                        // Replace mode shows only the existing layers, so the user picks one of
                        // them to receive the new material.
                        list.AddRange(Layers);
                        EscaladoNucleo = 0;
                        break;
                }
            }
            catch (Exception) { }
            return list;
        }

        /// <summary>
        /// Applies the change to the initially chosen element. When other elements share the type,
        /// the user must first name a new type so that the change does not reach them.
        /// </summary>
        private void ultraButtonAplicarElemento_Click(object sender, EventArgs e)
        {
            // With only one element of this type there is no need for a new type name, so the save
            // is the same as apply-to-all.
            if (NumeroElementos == 1) //para cuando solo necesitamos cambiar un elemento
            {
                Guardar("Todos");
            }
            else
            {
                // Proposes the first free name by appending a counter. For example, NameTipo "Muro
                // A" tries "Muro A 1", then "Muro A 2", and so on, until the matching Check*Type
                // returns false.
                bool modificar = true;
                int i = 1;
                NombreNuevo = NameTipo + " " + i.ToString();
                while (modificar)
                {
                    if (Entidad == "Muros")
                    {
                        if (!Funciones.CheckWallType(uiapplication.ActiveUIDocument.Document, NombreNuevo))
                        {
                            //no hay un tipo con ese nombre, fin del bucle
                            modificar = false;
                        }
                    }
                    else if (Entidad == "Suelos")
                    {
                        if (!Funciones.CheckFloorType(uiapplication.ActiveUIDocument.Document, NombreNuevo))
                        {
                            //no hay un tipo con ese nombre, fin del bucle
                            modificar = false;
                        }
                    }
                    else if (Entidad == "Cubiertas")
                    {
                        if (!Funciones.CheckRoofType(uiapplication.ActiveUIDocument.Document, NombreNuevo))
                        {
                            //no hay un tipo con ese nombre, fin del bucle
                            modificar = false;
                        }
                    }

                    if (modificar)
                    {
                        i++;
                        NombreNuevo = NameTipo + " " + i.ToString();
                    }
                }

                // Prompts with the proposed name. An empty answer means cancel. A name that
                // already exists shows an error and prompts again, with the rejected name as the
                // default.
                modificar = true;
                while (modificar)
                {
                    NombreNuevo = Mensajes.PreguntarInputOKCancel(Conversion.Idioma("Nuevo Nombre de la Solución Constructiva"), NombreNuevo);
                    if (NombreNuevo == "")
                    {
                        //ha cancelado, no guardamos nada
                        modificar = false;
                    }
                    else
                    {
                        if (Entidad == "Muros")
                        {
                            if (!Funciones.CheckWallType(uiapplication.ActiveUIDocument.Document, NombreNuevo))
                            {
                                //no hay un tipo con ese nombre, fin del bucle
                                modificar = false;
                            }
                        }
                        else if (Entidad == "Suelos")
                        {
                            if (!Funciones.CheckFloorType(uiapplication.ActiveUIDocument.Document, NombreNuevo))
                            {
                                //no hay un tipo con ese nombre, fin del bucle
                                modificar = false;
                            }
                        }
                        else if (Entidad == "Cubiertas")
                        {
                            if (!Funciones.CheckRoofType(uiapplication.ActiveUIDocument.Document, NombreNuevo))
                            {
                                //no hay un tipo con ese nombre, fin del bucle
                                modificar = false;
                            }
                        }
                    }

                    if (modificar)
                    {
                        //mensaje error de que ya hay un tipo con ese nombre
                        Mensajes.MostrarError(Conversion.Idioma("El nombre de la nueva solución constructiva no es único."));
                    }
                }

                //si se a cancelado no guardamos nada
                if (NombreNuevo != "")
                {
                    // Only reached with a non-empty, unused name in NombreNuevo, which the caller
                    // can read after the dialog closes.
                    Guardar("Elemento");
                }

            }

            // This runs after the button's work when materialASustituir was set at construction
            // and Guardar accepted the change. A positive Capa overrides tipoPosicion; "", "0"
            // and "-1" keep it.
            if (this.DialogResult == DialogResult.OK && !string.IsNullOrEmpty(materialASustituir))
            {
                if (int.TryParse(capa, out int capaSeleccionada) && capaSeleccionada > 0)
                {
                    tipoPosicion = capaSeleccionada;
                }
                
                // Passes the remembered AplVerFile value, the initially chosen element's id, the
                // active UI document and the final position to Funciones for the manufacturer
                // lookup.
                Funciones.BuscarFabricanteAPartirAplVersion(materialASustituir, elemento, uiapplication.ActiveUIDocument, tipoPosicion);
            }


        }

        /// <summary>
        /// Follows the same single-element shortcut and naming flow as the apply-to-element button,
        /// but saves with action "Seleccionar" and runs no manufacturer lookup afterwards.
        /// </summary>
        private void ultraButtonSeleccionarElementos_Click(object sender, EventArgs e)
        {
            if (NumeroElementos == 1) //para cuando solo necesitamos cambiar un elemento
            {
                Guardar("Todos");
            }
            else
            {
                bool modificar = true;
                int i = 1;
                NombreNuevo = NameTipo + " " + i.ToString();
                while (modificar)
                {
                    if (Entidad == "Muros")
                    {
                        if (!Funciones.CheckWallType(uiapplication.ActiveUIDocument.Document, NombreNuevo))
                        {
                            //no hay un tipo con ese nombre, fin del bucle
                            modificar = false;
                        }
                    }
                    else if (Entidad == "Suelos")
                    {
                        if (!Funciones.CheckFloorType(uiapplication.ActiveUIDocument.Document, NombreNuevo))
                        {
                            //no hay un tipo con ese nombre, fin del bucle
                            modificar = false;
                        }
                    }
                    else if (Entidad == "Cubiertas")
                    {
                        if (!Funciones.CheckRoofType(uiapplication.ActiveUIDocument.Document, NombreNuevo))
                        {
                            //no hay un tipo con ese nombre, fin del bucle
                            modificar = false;
                        }
                    }

                    if (modificar)
                    {
                        i++;
                        NombreNuevo = NameTipo + " " + i.ToString();
                    }
                }

                modificar = true;
                while (modificar)
                {
                    NombreNuevo = Mensajes.PreguntarInputOKCancel(Conversion.Idioma("Nuevo Nombre de la Solución Constructiva"), NombreNuevo);
                    if (NombreNuevo == "")
                    {
                        //ha cancelado, no guardamos nada
                        modificar = false;
                    }
                    else
                    {
                        if (Entidad == "Muros")
                        {
                            if (!Funciones.CheckWallType(uiapplication.ActiveUIDocument.Document, NombreNuevo))
                            {
                                //no hay un tipo con ese nombre, fin del bucle
                                modificar = false;
                            }
                        }
                        else if (Entidad == "Suelos")
                        {
                            if (!Funciones.CheckFloorType(uiapplication.ActiveUIDocument.Document, NombreNuevo))
                            {
                                //no hay un tipo con ese nombre, fin del bucle
                                modificar = false;
                            }
                        }
                        else if (Entidad == "Cubiertas")
                        {
                            if (!Funciones.CheckRoofType(uiapplication.ActiveUIDocument.Document, NombreNuevo))
                            {
                                //no hay un tipo con ese nombre, fin del bucle
                                modificar = false;
                            }
                        }
                    }

                    if (modificar)
                    {
                        //mensaje error de que ya hay un tipo con ese nombre
                        Mensajes.MostrarError(Conversion.Idioma("El nombre de la nueva solución constructiva no es único."));
                    }
                }

                //si se a cancelado no guardamos nada
                if (NombreNuevo != "")
                {
                    Guardar("Seleccionar");
                }

            }
        }

        /// <summary>
        /// Applies the change to the type itself, so no new name is requested.
        /// </summary>
        private void ultraButtonAplicarTodos_Click(object sender, EventArgs e)
        {
            Guardar("Todos");
        }

        /// <summary>
        /// Turns the grid state into Capa, validates the new layer structure for the current
        /// entity, and on success closes the form with DialogResult OK and Accion set to the given
        /// action name. Every failure shows a message and keeps the form open.
        /// </summary>
        void Guardar(string accion)
        {
            try
            {
                // Cleared first, so a value left over from an earlier failed attempt cannot be
                // reused.
                Capa = "";

                // AfterRowActivate can clear ActiveRow while the row stays selected, so in replace
                // mode the first selected row is made active again before it is read.
                if (ultraGridCapas.ActiveRow == null && Tipo == "Sustituir" && ultraGridCapas.Selected.Rows.Count > 0)
                {
                    ultraGridCapas.ActiveRow = ultraGridCapas.Selected.Rows[0];
                }

                if (ultraGridCapas.ActiveRow != null && Tipo == "Sustituir")
                {
                    // Rows with Id -2 or -3 never count as a layer to replace, so choosing one
                    // leaves Capa empty.
                    if (ultraGridCapas.ActiveRow.Cells["Id"].Value.ToString() != "-2" && ultraGridCapas.ActiveRow.Cells["Id"].Value.ToString() != "-3")
                    {
                        Capa = ultraGridCapas.ActiveRow.Cells["Id"].Value.ToString();
                    }
                }
                else if (Tipo == "Insertar")
                {
                    // Counts the real layer rows above the new row, skipping rows with Id -2 or
                    // -3. For example, with rows [L0, L1, -1, L2] the counter is 2 at the new row,
                    // so Capa becomes "1", the index of the layer just above it. With the new row
                    // first, Capa is "-1".
                    int nCapa = 0;
                    foreach (UltraGridRow row in ultraGridCapas.Rows)
                    {
                        if (row.Cells["Id"].Value.ToString() == "-1")
                        {
                            if (nCapa == 0)
                            {
                                Capa = "-1";
                            }
                            else
                            {
                                Capa = (nCapa - 1).ToString();
                            }
                        }
                        else if (row.Cells["Id"].Value.ToString() != "-2" && row.Cells["Id"].Value.ToString() != "-3")
                        {
                            nCapa++;
                        }
                    }
                }

                //si no hay capa es porque no se ha podido sustituir un material
                if (Capa == "")
                {
                    if (Tipo == "Sustituir")
                    {
                        Mensajes.MostrarError(Conversion.Idioma("Debe seleccionar una capa para sustituir el material."));
                    }
                    else if (Tipo == "Insertar")
                    {
                        Mensajes.MostrarError(Conversion.Idioma("Debe seleccionar una posición para la capa del nuevo material."));
                    }
                    return;
                }

                // Hands Funciones the mode, finish name, type name, function, thickness, parsed
                // Capa and EscaladoNucleo. Only a true result closes the form.
                if (Entidad == "Muros")
                {
                    if (Funciones.ValidWallLayers(Uiapplication.ActiveUIDocument.Document, Tipo, NameAcabado, NameTipo, FuncionAcabado, GrosorAcabado, Int32.Parse(Capa), EscaladoNucleo))
                    {
                        Accion = accion;
                        DialogResult = DialogResult.OK;
                        Close();
                    }
                    else
                    {
                        Mensajes.MostrarError(Conversion.Idioma("La estructura de la nueva solución constructiva no es correcta."));
                    }
                }
                else if (Entidad == "Suelos")
                {
                    if (Funciones.ValidFloorLayers(Uiapplication.ActiveUIDocument.Document, Tipo, NameAcabado, NameTipo, FuncionAcabado, GrosorAcabado, Int32.Parse(Capa), EscaladoNucleo))
                    {
                        Accion = accion;
                        DialogResult = DialogResult.OK;
                        Close();
                    }
                    else
                    {
                        Mensajes.MostrarError(Conversion.Idioma("La estructura de la nueva solución constructiva no es correcta."));
                    }
                }
                else if (Entidad == "Cubiertas")
                {
                    if (Funciones.ValidRoofLayers(Uiapplication.ActiveUIDocument.Document, Tipo, NameAcabado, NameTipo, FuncionAcabado, GrosorAcabado, Int32.Parse(Capa), EscaladoNucleo))
                    {
                        Accion = accion;
                        DialogResult = DialogResult.OK;
                        Close();
                    }
                    else
                    {
                        Mensajes.MostrarError(Conversion.Idioma("La estructura de la nueva solución constructiva no es correcta."));
                    }
                }
                else
                {
                    // Any entity other than the three with layers is reported as an invalid
                    // structure.
                    Mensajes.MostrarError(Conversion.Idioma("La estructura de la nueva solución constructiva no es correcta."));
                }
            }
            catch (Exception ex)
            {
                // Errors raised while validating are shown in full instead of closing the form.
                Mensajes.MostrarError(ex.ToString());
            }
        }

        /// <summary>
        /// Styles rows as the grid creates them, keyed on the text of the Id cell.
        /// </summary>
        private void ultraGridCapas_InitializeRow(object sender, InitializeRowEventArgs e)
        {
            try
            {
                if (e.Row.Cells["Id"].Text == "-1")
                {
                    // The new row gets a translucent green background (alpha 80) and bold text, so
                    // the user can see where the inserted layer sits.
                    e.Row.Appearance.BackColor = Color.FromArgb(80, 113, 226, 70);
                    e.Row.Appearance.ForeColor = Color.Black;
                    e.Row.Appearance.FontData.Bold = DefaultableBoolean.True;
                }
                else if (e.Row.Cells["Id"].Text == "-2" || e.Row.Cells["Id"].Text == "-3")
                {
                    e.Row.Appearance.BackColor = Color.Silver;
                    e.Row.Appearance.ForeColor = Color.Black;
                    e.Row.Appearance.FontData.Bold = DefaultableBoolean.True;

                    // Rows with Id -2 or -3 are grey and bold and cannot be edited. The selection
                    // and activation handlers exclude them as well.
                    e.Row.Activation = Activation.NoEdit;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Moves the new row to the top of the grid and sets EscaladoNucleo to 1. If no row has Id
        /// -1, as in replace mode, nothing changes.
        /// </summary>
        private void ultraButtonUp_Click(object sender, EventArgs e)
        {
            try
            {
                UltraGridRow row = null;

                foreach (var li in ultraGridCapas.Rows)
                {
                    if (li.Cells["Id"].Value.ToString() == "-1")
                        row = li;
                }

                if (row != null)
                {
                    // Guardar reads the order from ultraGridCapas.Rows, so this move is what
                    // changes the computed Capa. For example, [L0, L1, -1] becomes [-1, L0, L1],
                    // and Capa then becomes "-1".
                    ultraGridCapas.Rows.Move(row, 0);
                    EscaladoNucleo = 1;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Mirror of the up button: moves the new row to the bottom and sets EscaladoNucleo to -1.
        /// </summary>
        private void ultraButtonDown_Click(object sender, EventArgs e)
        {
            try
            {
                UltraGridRow row = null;

                foreach (var li in ultraGridCapas.Rows)
                {
                    if (li.Cells["Id"].Value.ToString() == "-1")
                        row = li;
                }

                if (row != null)
                {
                    // For example, [-1, L0, L1, L2] becomes [L0, L1, L2, -1], and Guardar then
                    // computes Capa "2".
                    ultraGridCapas.Rows.Move(row, ultraGridCapas.Rows.Count - 1);
                    EscaladoNucleo = -1;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Undoes an activation that cannot be a replacement target: any activation in insert mode,
        /// a row with Id -2 or -3, or a row whose Funcion matches neither the finish's function nor
        /// "Finish1". The row can still remain selected, and Guardar uses that.
        /// </summary>
        private void ultraGridCapas_AfterRowActivate(object sender, EventArgs e)
        {
            UltraGridRow row = ultraGridCapas.ActiveRow;
            // Uses the ActiveRow value as the grid reports it right after activation.
            if ((Tipo == "Insertar" || row.Cells["Id"].Value.ToString() == "-2" ||
                row.Cells["Id"].Value.ToString() == "-3") ||
                (row.Cells["Funcion"].Value.ToString() != FuncionAcabado &&
                 row.Cells["Funcion"].Value.ToString() != "Finish1"))
            {
                ultraGridCapas.ActiveRow = null;

                ultraGridCapas.DisplayLayout.Override.ActiveCellAppearance.Reset();
                ultraGridCapas.DisplayLayout.Override.ActiveRowAppearance.Reset();
            }
        }

        /// <summary>
        /// Before a row becomes active, fills the previous-finish caption and picture from that
        /// row. This happens only in replace mode, and only for a row that is neither a -2 nor a -3
        /// row and whose Funcion equals the finish's function.
        /// </summary>
        private void ultraGridCapas_BeforeRowActivate(object sender, RowEventArgs e)
        {
            try
            {
                var row = e.Row;

                if (row != null)
                {
                    // This check is stricter than the one in AfterRowActivate: a "Finish1" row
                    // with a different function gets no preview here.
                    if (Tipo == "Insertar" || row.Cells["Id"].Value.ToString() == "-2" ||
                        row.Cells["Id"].Value.ToString() == "-3" || row.Cells["Funcion"].Value.ToString() != FuncionAcabado)
                    {
                        row = null;
                        ultraGridCapas.DisplayLayout.Override.ActiveCellAppearance.Reset();
                        ultraGridCapas.DisplayLayout.Override.ActiveRowAppearance.Reset();
                    }
                    else
                    {
                        if (row.Cells["Material"].Value != null)
                        {
                            // The caption shows the translated prefix followed by the material
                            // name from the grid cell.
                            ultraLabelMaterialAnterior.Text = Conversion.Idioma("Acabado Anterior") + ": " + row.Cells["Material"].Value.ToString();

                            // Asks Funciones for the material's image path. An empty result leaves
                            // the previous picture unchanged.
                            string imagenPath = Funciones.GetMaterialImagePath(uiapplication.ActiveUIDocument.Document, row.Cells["Material"].Value.ToString());

                            if (imagenPath != "")
                            {
                                // The path is used as is when it exists. Otherwise it is tried as
                                // a relative name under the shared materials texture folder and
                                // then its numbered Mats subfolders, and the first existing file
                                // is loaded.
                                if (File.Exists(imagenPath))
                                {
                                    Image img = Image.FromFile(imagenPath);
                                    ultraPictureBoxMaterialAnterior.Image = img;
                                }
                                else if (File.Exists(Path.Combine("C:\\Program Files (x86)\\Common Files\\Autodesk Shared\\Materials\\Textures\\", imagenPath)))
                                {
                                    Image img = Image.FromFile(Path.Combine("C:\\Program Files (x86)\\Common Files\\Autodesk Shared\\Materials\\Textures\\", imagenPath));
                                    ultraPictureBoxMaterialAnterior.Image = img;
                                }
                                else if (File.Exists(Path.Combine("C:\\Program Files (x86)\\Common Files\\Autodesk Shared\\Materials\\Textures\\1\\Mats", imagenPath)))
                                {
                                    Image img = Image.FromFile(Path.Combine("C:\\Program Files (x86)\\Common Files\\Autodesk Shared\\Materials\\Textures\\1\\Mats", imagenPath));
                                    ultraPictureBoxMaterialAnterior.Image = img;
                                }
                                else if (File.Exists(Path.Combine("C:\\Program Files (x86)\\Common Files\\Autodesk Shared\\Materials\\Textures\\2\\Mats", imagenPath)))
                                {
                                    Image img = Image.FromFile(Path.Combine("C:\\Program Files (x86)\\Common Files\\Autodesk Shared\\Materials\\Textures\\2\\Mats", imagenPath));
                                    ultraPictureBoxMaterialAnterior.Image = img;
                                }
                                else if (File.Exists(Path.Combine("C:\\Program Files (x86)\\Common Files\\Autodesk Shared\\Materials\\Textures\\3\\Mats", imagenPath)))
                                {
                                    Image img = Image.FromFile(Path.Combine("C:\\Program Files (x86)\\Common Files\\Autodesk Shared\\Materials\\Textures\\3\\Mats", imagenPath));
                                    ultraPictureBoxMaterialAnterior.Image = img;
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception) { }
        }
        
        /// <summary>
        /// Handles both checking and unchecking of the insert option by looking at the replace
        /// button's state. It then sets Tipo, toggles the controls tied to the mode, recomputes
        /// tipoPosicion for the entity, rebuilds the grid and preselects the row to replace.
        /// </summary>
        private void radioButtonInsertarMaterial_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // Checking one radio button unchecks the other, so this branch runs whenever the
                // replace option has become the checked one.
                if (radioButtonSustituirMaterial.Checked)
                {
                    Tipo = "Sustituir";
                    ultraButtonUp.Visible = false;
                    ultraButtonDown.Visible = false;

                    ultraLabelMaterialAnterior.Visible = true;
                    ultraPictureBoxFlecha.Visible = true;
                    ultraPictureBoxMaterialAnterior.Visible = true;
                    switch (Entidad)
                    {
                        case "Muros":
                            if (Layers.Count > 0)
                            {
                                // For walls in replace mode, tipoPosicion starts at -1 (no
                                // preselection). It becomes 0 when the first layer has AplVerFile,
                                // or the last index when only the last layer has it. For example,
                                // five layers with only the last one marked give 4.
                                tipoPosicion = -1;
                                if (!string.IsNullOrEmpty(Layers[0].AplVerFile))//buscar si es el mismo acabado de una capa mismo fabricante
                                {
                                    tipoPosicion = 0;
                                }
                                else if (string.IsNullOrEmpty(Layers[0].AplVerFile) && !string.IsNullOrEmpty(Layers[Layers.Count -1].AplVerFile))//buscar si es el mismo acabado de una capa mismo fabricante
                                {
                                    tipoPosicion = Layers.Count - 1;
                                }
                            }
                            break;
                        case "Suelos":
                            tipoPosicion = -1;
                            // For floors and roofs, only the first layer is checked for
                            // AplVerFile, and it is read without a count check.
                            if (!string.IsNullOrEmpty(Layers[0].AplVerFile))
                            {
                                tipoPosicion = 0;
                            }
                            break;
                        case "Cubiertas":
                            tipoPosicion = -1;
                            if (!string.IsNullOrEmpty(Layers[0].AplVerFile))
                            {
                                tipoPosicion = 0;
                            }
                            break;
                        case "FamiliasSistemasConstructivos":
                            break;
                        case "FamiliasHuecos":
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // Insert mode hides the previous-finish panel. For walls it also shows the
                    // up/down buttons again, so the new row can be moved.
                    Tipo = "Insertar";
                    ultraLabelMaterialAnterior.Visible = false;
                    ultraPictureBoxFlecha.Visible = false;
                    ultraPictureBoxMaterialAnterior.Visible = false;
                    switch (Entidad)
                    {
                        case "Muros":
                            ultraButtonUp.Visible = true;
                            ultraButtonDown.Visible = true;

                            if (Layers.Count > 0)
                            {
                                // For walls, the new row goes first by default. It goes last
                                // (tipoPosicion 1) when only the first layer carries AplVerFile,
                                // which matches the constructor's choice.
                                tipoPosicion = 0;
                                if (!string.IsNullOrEmpty(Layers[0].AplVerFile) && string.IsNullOrEmpty(Layers[Layers.Count - 1].AplVerFile))
                                {
                                    tipoPosicion = 1;
                                }
                            }
                             
                            break;
                        case "Suelos":
                            // Floors and roofs always insert the new row first.
                            tipoPosicion = 0;
                            break;
                        case "Cubiertas":
                            tipoPosicion = 0;
                            break;
                        case "FamiliasSistemasConstructivos":
                            break;
                        case "FamiliasHuecos":
                            break;
                        default:
                            break;
                    }

                    
                }
                //cargar listado de capas
                ultraGridCapas.DataSource = CargarCapas();


                // The grid was just rebuilt, so the active row is cleared first. In replace mode
                // the row whose Id equals tipoPosicion is then activated and selected.
                if (Tipo == "Insertar")
                {
                    ultraGridCapas.ActiveRow = null;
                }
                else
                {
                    // A tipoPosicion of -1 leaves the choice to the user. Guardar shows an error
                    // until a valid row is selected.
                    if (tipoPosicion == -1)
                    {
                        ultraGridCapas.ActiveRow = null;
                    }
                    else
                    {
                        ultraGridCapas.ActiveRow = null;
                        foreach (var row in ultraGridCapas.Rows)
                        {
                            if (row.Cells["Id"].Value.ToString() == tipoPosicion.ToString())
                            {
                                ultraGridCapas.ActiveRow = row;
                                row.Selected = true;
                            }
                        }
                    }
                }

                // Same appearance reset as in the constructor, so a preselected row shows only the
                // selected-row style.
                ultraGridCapas.DisplayLayout.Override.ActiveCellAppearance.Reset();
                ultraGridCapas.DisplayLayout.Override.ActiveRowAppearance.Reset();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Mirrors radioButtonInsertarMaterial_CheckedChanged step by step. Because both handlers
        /// branch on this button's Checked state, whichever one fires leaves the form in the same
        /// mode.
        /// </summary>
        private void radioButtonSustituirMaterial_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (radioButtonSustituirMaterial.Checked)
                {
                    // Re-enables the replace option whenever it becomes checked, undoing the
                    // constructor's disabling when no Finish1 or Finish2 layer exists.
                    radioButtonSustituirMaterial.Enabled = true;
                    Tipo = "Sustituir";
                    ultraButtonUp.Visible = false;
                    ultraButtonDown.Visible = false;

                    ultraLabelMaterialAnterior.Visible = true;
                    ultraPictureBoxFlecha.Visible = true;
                    ultraPictureBoxMaterialAnterior.Visible = true;
                    switch (Entidad)
                    {
                        case "Muros":
                            if (Layers.Count > 0)
                            {
                                // Same wall position rule as the insert handler: -1 by default, 0
                                // for a marked first layer, and the last index when only the last
                                // layer is marked.
                                tipoPosicion = -1;
                                if (!string.IsNullOrEmpty(Layers[0].AplVerFile))//buscar si es el mismo acabado de una capa mismo fabricante
                                {
                                    tipoPosicion = 0;
                                }
                                else if (string.IsNullOrEmpty(Layers[0].AplVerFile) && !string.IsNullOrEmpty(Layers[Layers.Count - 1].AplVerFile))//buscar si es el mismo acabado de una capa mismo fabricante
                                {
                                    tipoPosicion = Layers.Count - 1;
                                }
                            }
                            break;
                        case "Suelos":
                            tipoPosicion = -1;
                            if (!string.IsNullOrEmpty(Layers[0].AplVerFile))
                            {
                                tipoPosicion = 0;
                            }
                            break;
                        case "Cubiertas":
                            tipoPosicion = -1;
                            if (!string.IsNullOrEmpty(Layers[0].AplVerFile))
                            {
                                tipoPosicion = 0;
                            }
                            break;
                        case "FamiliasSistemasConstructivos":
                            break;
                        case "FamiliasHuecos":
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    Tipo = "Insertar";
                    ultraLabelMaterialAnterior.Visible = false;
                    ultraPictureBoxFlecha.Visible = false;
                    ultraPictureBoxMaterialAnterior.Visible = false;
                    switch (Entidad)
                    {
                        case "Muros":
                            ultraButtonUp.Visible = true;
                            ultraButtonDown.Visible = true;

                            if (Layers.Count > 0)
                            {
                                // Same insert position rule for walls: first by default, and last
                                // when only the first layer carries AplVerFile.
                                tipoPosicion = 0;
                                if (!string.IsNullOrEmpty(Layers[0].AplVerFile) && string.IsNullOrEmpty(Layers[Layers.Count - 1].AplVerFile))
                                {
                                    tipoPosicion = 1;
                                }
                            }

                            break;
                        case "Suelos":
                            tipoPosicion = 0;
                            break;
                        case "Cubiertas":
                            tipoPosicion = 0;
                            break;
                        case "FamiliasSistemasConstructivos":
                            break;
                        case "FamiliasHuecos":
                            break;
                        default:
                            break;
                    }


                }
                //cargar listado de capas
                ultraGridCapas.DataSource = CargarCapas();


                if (Tipo == "Insertar")
                {
                    ultraGridCapas.ActiveRow = null;
                }
                else
                {
                    // No preselection when the position is -1. Otherwise the matching row is
                    // activated, and the row-activation handlers fill or clear the previous-finish
                    // preview.
                    if (tipoPosicion == -1)
                    {
                        ultraGridCapas.ActiveRow = null;
                    }
                    else
                    {
                        ultraGridCapas.ActiveRow = null;
                        foreach (var row in ultraGridCapas.Rows)
                        {
                            if (row.Cells["Id"].Value.ToString() == tipoPosicion.ToString())
                            {
                                ultraGridCapas.ActiveRow = row;
                                row.Selected = true;
                            }
                        }
                    }
                }

                ultraGridCapas.DisplayLayout.Override.ActiveCellAppearance.Reset();
                ultraGridCapas.DisplayLayout.Override.ActiveRowAppearance.Reset();
            }
            catch (Exception) { }
        }
    }
}
