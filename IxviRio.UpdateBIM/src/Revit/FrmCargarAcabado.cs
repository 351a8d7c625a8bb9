/*
 * Shows the layers of a wall, floor or roof type in a grid and lets the user either insert a new
 * finish material as an extra layer or replace the material of an existing layer, then checks the
 * result against the document. The constructor loads the layers for the entity in Entidad, and
 * CargarCapas builds the grid rows from Layers, adding a row with Id -1 for the new finish when
 * inserting. The radio buttons switch Tipo between "Insertar" and "Sustituir" and rebuild the
 * grid, while the grid activation handlers keep only eligible rows active and refresh the
 * previous-finish preview. The three action buttons all end in Guardar, which turns the grid state
 * into a layer index in Capa, asks the document to validate it and closes with OK and Accion set;
 * Accion, Capa, Tipo, EscaladoNucleo and NombreNuevo are public properties.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Color = System.Drawing.Color;
using System.IO;
using System.Windows.Forms;
using IxviRio.UpdateBIM.Core;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.UltraWinGrid;

namespace IxviRio.UpdateBIM.Revit
{
	public partial class FrmCargarAcabado : Form
	{
		private UIApplication uiapplication = null;

		public UIApplication Uiapplication
		{
			get { return uiapplication; }
			set { uiapplication = value; }
		}

		private string nameTipo = null;
		public string NameTipo
		{
			get { return nameTipo; }
			set { nameTipo = value; }
		}

		private string nameAcabado = null;
		public string NameAcabado
		{
			get { return nameAcabado; }
			set { nameAcabado = value; }
		}

		/// <summary>
		/// Layers of the current type as loaded for the entity; it stays null until the
		/// constructor's switch loads it, and every handler that reads Layers.Count or Layers[0]
		/// depends on that load.
		/// </summary>
		private IList<DatosCapasEstructura> layers = null;
		public IList<DatosCapasEstructura> Layers
		{
			get { return layers; }
			set { layers = value; }
		}

		private string funcionAcabado;
		public string FuncionAcabado
		{
			get { return funcionAcabado; }
			set { funcionAcabado = value; }
		}

		/// <summary>
		/// Thickness of the new finish; it becomes the Grosor of the inserted row and is passed to
		/// the validation call.
		/// </summary>
		private double grosorAcabado = 0;
		public double GrosorAcabado
		{
			get { return grosorAcabado; }
			set { grosorAcabado = value; }
		}

		/// <summary>
		/// Which end the inserted row sits at: 1 when it is first (CargarCapas with tipoPosicion 0,
		/// or the up button), -1 when it is last (tipoPosicion 1, or the down button), 0 in replace
		/// mode. Guardar passes it to the Valid*Layers call.
		/// </summary>
		private int escaladoNucleo = 0;
		public int EscaladoNucleo
		{
			get { return escaladoNucleo; }
			set { escaladoNucleo = value; }
		}

		

		/// <summary>
		/// Either "Insertar" or "Sustituir"; it decides whether CargarCapas adds the -1 row, how
		/// Guardar derives Capa and whether the activation handlers accept any row at all.
		/// </summary>
		private string tipo = string.Empty;
		public string Tipo
		{
			get { return tipo; }
			set { tipo = value; }
		}

		private string accion = string.Empty;
		public string Accion
		{
			get { return accion; }
			set { accion = value; }
		}

		/// <summary>
		/// Layer index chosen in Guardar, kept as a string; empty means nothing usable was chosen,
		/// and "-1" in insert mode means the new row comes before every counted layer.
		/// </summary>
		private string capa = string.Empty;
		public string Capa
		{
			get { return capa; }
			set { capa = value; }
		}

        /// <summary>
        /// Number of elements of this entity using the type; when it is exactly 1 the element and
        /// selection buttons skip the renaming prompt and apply to the type itself.
        /// </summary>
        private readonly int NumeroElementos;
        /// <summary>
        /// One of "Muros", "Suelos" or "Cubiertas"; every branch in this class compares against
        /// these three literals.
        /// </summary>
        private readonly string Entidad;
        /// <summary>
        /// Name for the new type, proposed and confirmed in the element and selection button
        /// handlers; an empty string from the prompt drops the action.
        /// </summary>
        private string nombreNuevo;
		public string NombreNuevo
		{
			get { return nombreNuevo; }
			set { nombreNuevo = value; }
		}
        /// <summary>
        /// Has two meanings depending on Tipo: in insert mode 0 puts the new row first and 1 puts
        /// it last in CargarCapas; in replace mode it is the Id of the layer to preselect, or -1
        /// for none. After an OK from the element button it is also overwritten with a positive
        /// Capa.
        /// </summary>
        private int tipoPosicion;
        /// <summary>
        /// AplVerFile of the first layer, filled only when the constructor finds one; a non-empty
        /// value starts the form in replace mode and makes the element button call
        /// BuscarFabricanteAPartirAplVersion after a successful save.
        /// </summary>
        public string materialASustituir = string.Empty;
        /// <summary>
        /// Element passed in by the caller; used only after an accepted element-level save, as the
        /// target handed to BuscarFabricanteAPartirAplVersion.
        /// </summary>
        ElementId elemento;
        Guid idTipo;

        /// <summary>
        /// Every step runs inside one try whose catch ignores the exception, so a failure part-way
        /// leaves the form showing whatever was set up so far.
        /// </summary>
        public FrmCargarAcabado(UIApplication uiapplication, string entidad, string nameAcabado, string nameTipo, string funcionAcabado, double grosorAcabado, ElementId elementId, Guid idTipo)
		{
			try
			{
				InitializeComponent();

				this.Uiapplication = uiapplication;
				this.NameAcabado = nameAcabado;
				this.NameTipo = nameTipo;
				this.FuncionAcabado = funcionAcabado;
				this.GrosorAcabado = grosorAcabado;
				this.Entidad = entidad;
				this.elemento = elementId;

				// The count drives the caption of the "apply to all" button below and the
				// one-element shortcut in the button handlers.
				this.NumeroElementos = uiapplication.ActiveUIDocument.Document.ContarTodosElementos(Entidad, nameTipo);

				// TEXTOS

				this.Text = Conversion.Idioma("Cargar Acabado a Solución Constructiva");
				this.ultraLabelTipo.Text = Conversion.Idioma("Solución Constructiva") + ": " + nameTipo;
				this.ultraLabelMaterialNuevo.Text = Conversion.Idioma("Acabado Nuevo") + ": " + nameAcabado;
				this.ultraLabelMaterialAnterior.Text = Conversion.Idioma("Acabado Anterior");
				this.ultraButtonSeleccionarElementos.Text = Conversion.Idioma("Seleccionar Elementos");
				this.ultraButtonAplicarElemento.Text = Conversion.Idioma("Aplicar a Elemento");
				// With 12 matching elements the caption is the translated text followed by "
				// (12)".
				this.ultraButtonAplicarTodos.Text = Conversion.Idioma("Aplicar a Todos") + " (" + this.NumeroElementos.ToString() + ")";
				this.radioButtonInsertarMaterial.Text = Conversion.Idioma("Insertar Material");
				this.radioButtonSustituirMaterial.Text = Conversion.Idioma("Sustituir Material");

				// TOOLTIPS
				Infragistics.Win.UltraWinToolTip.UltraToolTipInfo tooltip_ultraButtonSeleccionarElementos = new Infragistics.Win.UltraWinToolTip.UltraToolTipInfo(Conversion.Idioma("Aplica la nueva solución constructiva a los elemento que se seleccionen en el dibujo y que sean del mismo tipo de solución constructiva que el elemento seleccionado inicialmente"), Infragistics.Win.ToolTipImage.Default, null, Infragistics.Win.DefaultableBoolean.Default);
				Infragistics.Win.UltraWinToolTip.UltraToolTipInfo tooltip_ultraButtonAplicarElemento = new Infragistics.Win.UltraWinToolTip.UltraToolTipInfo(Conversion.Idioma("Aplica la nueva solución constructiva al elemento seleccionado inicialmente"), Infragistics.Win.ToolTipImage.Default, null, Infragistics.Win.DefaultableBoolean.Default);
				Infragistics.Win.UltraWinToolTip.UltraToolTipInfo tooltip_ultraButtonAplicarTodos = new Infragistics.Win.UltraWinToolTip.UltraToolTipInfo(Conversion.Idioma("Aplica los cambios a la solución constructiva del elemento seleccionado inicialmente"), Infragistics.Win.ToolTipImage.Default, null, Infragistics.Win.DefaultableBoolean.Default);
				Infragistics.Win.UltraWinToolTip.UltraToolTipInfo tooltip_radioButtonInsertarMaterial = new Infragistics.Win.UltraWinToolTip.UltraToolTipInfo(Conversion.Idioma("Insertar el nuevo material en una nueva capa"), Infragistics.Win.ToolTipImage.Default, null, Infragistics.Win.DefaultableBoolean.Default);
				Infragistics.Win.UltraWinToolTip.UltraToolTipInfo tooltip_radioButtonSustituirMaterial = new Infragistics.Win.UltraWinToolTip.UltraToolTipInfo(Conversion.Idioma("Sustituir el material de una capa por el nuevo material"), Infragistics.Win.ToolTipImage.Default, null, Infragistics.Win.DefaultableBoolean.Default);
				Infragistics.Win.UltraWinToolTip.UltraToolTipInfo tooltip_ultraButtonUp = new Infragistics.Win.UltraWinToolTip.UltraToolTipInfo(Conversion.Idioma("Insertar el nuevo material en el Exterior"), Infragistics.Win.ToolTipImage.Default, null, Infragistics.Win.DefaultableBoolean.Default);
				Infragistics.Win.UltraWinToolTip.UltraToolTipInfo tooltip_ultraButtonDown = new Infragistics.Win.UltraWinToolTip.UltraToolTipInfo(Conversion.Idioma("Insertar el nuevo material en el Interior"), Infragistics.Win.ToolTipImage.Default, null, Infragistics.Win.DefaultableBoolean.Default);
				// The tooltips are attached through the tool-tip manager, which the designer bound
				// to this form.
				this.ultraToolTipManager1.SetUltraToolTip(this.ultraButtonSeleccionarElementos, tooltip_ultraButtonSeleccionarElementos);
				this.ultraToolTipManager1.SetUltraToolTip(this.ultraButtonAplicarElemento, tooltip_ultraButtonAplicarElemento);
				this.ultraToolTipManager1.SetUltraToolTip(this.ultraButtonAplicarTodos, tooltip_ultraButtonAplicarTodos);
				this.ultraToolTipManager1.SetUltraToolTip(this.ultraButtonUp, tooltip_ultraButtonUp);
				this.ultraToolTipManager1.SetUltraToolTip(this.ultraButtonDown, tooltip_ultraButtonDown);
				this.ultraToolTipManager1.SetUltraToolTip(this.radioButtonInsertarMaterial, tooltip_radioButtonInsertarMaterial);
				this.ultraToolTipManager1.SetUltraToolTip(this.radioButtonSustituirMaterial, tooltip_radioButtonSustituirMaterial);


				// Start in insert mode with the previous-finish preview hidden, since there is no
				// replaced layer to show yet. Setting Checked below raises
				// radioButtonInsertarMaterial_CheckedChanged right away, while Layers is still
				// null, and the switch that follows rebuilds the grid once the layers are loaded.
				Tipo = "Insertar";
				this.radioButtonInsertarMaterial.Checked = true;
				this.ultraLabelMaterialAnterior.Visible = false;
				this.ultraPictureBoxMaterialAnterior.Visible = false;
				this.ultraPictureBoxFlecha.Visible = false;
				// JUSTIFICACIÓN DE LAS CAPAS
				switch (Entidad)
				{
					case "Muros":
						this.ultraLabelEntidad.Text = Conversion.Idioma("Tipo") + ": " + Conversion.Idioma("Muro");
						this.ultraLabelExterior.Text = Conversion.Idioma("Exterior");
						this.ultraLabelInterior.Text = Conversion.Idioma("Interior");
						Funciones.LoadWallLayers(uiapplication.ActiveUIDocument.Document, NameTipo, out layers, null);
						Layers = layers;
						// Both ends of the wall are checked: if the first and last layers both
						// carry an AplVerFile, the form switches to replace mode with
						// materialASustituir taken from the first; if only the first has one,
						// insert mode is kept and tipoPosicion 1 puts the new row after every
						// existing layer.
						if (Layers.Count > 0)
						{
							if (!String.IsNullOrEmpty(Layers[0].AplVerFile) && !String.IsNullOrEmpty(Layers[Layers.Count - 1].AplVerFile))
							{
								materialASustituir = Layers[0].AplVerFile.ToString();
								// Checking this radio raises both radio handlers, which set Tipo
								// to "Sustituir", pick tipoPosicion from the layer ends and
								// rebuild the grid before the lines below run.
								this.radioButtonSustituirMaterial.Checked = true;
							}
							if (!String.IsNullOrEmpty(Layers[0].AplVerFile) && String.IsNullOrEmpty(Layers[Layers.Count - 1].AplVerFile))
							{
								Tipo = "Insertar";
								tipoPosicion = 1;
							}
						}
						// The columns below are addressed by position, so they follow the property
						// order of DatosCapasEstructura; columns 0 and 4 are hidden and every
						// column is read-only.
						this.ultraGridCapas.DataSource = CargarCapas();
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[0].Hidden = true;
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[0].CellActivation = Activation.NoEdit;
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[1].CellActivation = Activation.NoEdit;
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[1].Header.Caption = Conversion.Idioma("Función");
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[2].CellActivation = Activation.NoEdit;
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[2].Header.Caption = Conversion.Idioma("Material");
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[3].CellActivation = Activation.NoEdit;
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[3].Header.Caption = Conversion.Idioma("Grosor");
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[4].Hidden = true;
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[4].CellActivation = Activation.NoEdit;

						// In replace mode the row whose Id text equals tipoPosicion is activated
						// and selected; activation passes through BeforeRowActivate and
						// AfterRowActivate, which can clear ActiveRow again while the row stays
						// selected.
						if (Tipo == "Insertar")
						{
							this.ultraGridCapas.ActiveRow = null;
						}
						else
						{
							this.ultraGridCapas.ActiveRow = null;
							foreach (UltraGridRow row in this.ultraGridCapas.Rows)
							{
								if (row.Cells["Id"].Value.ToString() == tipoPosicion.ToString())
								{
									this.ultraGridCapas.ActiveRow = row;
									row.Selected = true;
								}
							}
						}

						// Clears the active-row and active-cell styling so a preselected row shows
						// only with the selected-row appearance.
						this.ultraGridCapas.DisplayLayout.Override.ActiveCellAppearance.Reset();
						this.ultraGridCapas.DisplayLayout.Override.ActiveRowAppearance.Reset();
						break;
					// Floors hide the lower label and the up/down buttons, and only the first
					// layer is checked for an AplVerFile.
					case "Suelos":
						this.ultraLabelEntidad.Text = Conversion.Idioma("Tipo") + ": " + Conversion.Idioma("Suelo");
						this.ultraLabelInterior.Visible = false;
						this.ultraButtonUp.Visible = false;
						this.ultraButtonDown.Visible = false;

						uiapplication.ActiveUIDocument.Document.LoadFloorLayers(NameTipo, out layers);
						Layers = layers;
						if (Layers.Count > 0)
						{
							if (!String.IsNullOrEmpty(Layers[0].AplVerFile))
							{
								materialASustituir = Layers[0].AplVerFile.ToString();
								this.radioButtonSustituirMaterial.Checked = true;
							}
						}
						this.ultraGridCapas.DataSource = CargarCapas();
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[0].Hidden = true;
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[0].CellActivation = Activation.NoEdit;
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[1].CellActivation = Activation.NoEdit;
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[1].Header.Caption = Conversion.Idioma("Función");
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[2].CellActivation = Activation.NoEdit;
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[2].Header.Caption = Conversion.Idioma("Material");
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[3].CellActivation = Activation.NoEdit;
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[3].Header.Caption = Conversion.Idioma("Grosor");
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[4].Hidden = true;
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[4].CellActivation = Activation.NoEdit;

						if (Tipo == "Insertar")
						{
							this.ultraGridCapas.ActiveRow = null;
						}
						else
						{
							this.ultraGridCapas.ActiveRow = null;
							foreach (UltraGridRow row in this.ultraGridCapas.Rows)
							{
								if (row.Cells["Id"].Value.ToString() == tipoPosicion.ToString())
								{
									this.ultraGridCapas.ActiveRow = row;
									row.Selected = true;
								}
							}
						}

						this.ultraGridCapas.DisplayLayout.Override.ActiveCellAppearance.Reset();
						this.ultraGridCapas.DisplayLayout.Override.ActiveRowAppearance.Reset();
						break;
					// Roofs relabel the two sides as upper and lower and, like floors, hide the
					// up/down buttons and look only at the first layer.
					case "Cubiertas":
						this.ultraLabelEntidad.Text = Conversion.Idioma("Tipo") + ": " + Conversion.Idioma("Cubiertas");
						this.ultraLabelExterior.Text = Conversion.Idioma("Superior");
						this.ultraLabelInterior.Text = Conversion.Idioma("Inferior");
						this.ultraButtonUp.Visible = false;
						this.ultraButtonDown.Visible = false;

						uiapplication.ActiveUIDocument.Document.LoadRoofLayers(NameTipo, out layers);
						Layers = layers;
						if (Layers.Count > 0)
						{
							if (!String.IsNullOrEmpty(Layers[0].AplVerFile))
							{
								materialASustituir = Layers[0].AplVerFile.ToString();
								this.radioButtonSustituirMaterial.Checked = true;
							}
						}
						this.ultraGridCapas.DataSource = CargarCapas();
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[0].Hidden = true;
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[0].CellActivation = Activation.NoEdit;
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[1].CellActivation = Activation.NoEdit;
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[1].Header.Caption = Conversion.Idioma("Función");
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[2].CellActivation = Activation.NoEdit;
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[2].Header.Caption = Conversion.Idioma("Material");
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[3].CellActivation = Activation.NoEdit;
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[3].Header.Caption = Conversion.Idioma("Grosor");
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[4].Hidden = true;
						this.ultraGridCapas.DisplayLayout.Bands[0].Columns[4].CellActivation = Activation.NoEdit;

						if (Tipo == "Insertar")
						{
							this.ultraGridCapas.ActiveRow = null;
						}
						else
						{
							this.ultraGridCapas.ActiveRow = null;
							foreach (UltraGridRow row in this.ultraGridCapas.Rows)
							{
								if (row.Cells["Id"].Value.ToString() == tipoPosicion.ToString())
								{
									this.ultraGridCapas.ActiveRow = row;
									row.Selected = true;
								}
							}
						}

						this.ultraGridCapas.DisplayLayout.Override.ActiveCellAppearance.Reset();
						this.ultraGridCapas.DisplayLayout.Override.ActiveRowAppearance.Reset();
						break;
				}

				// Replace mode is offered only when some layer has function Finish1 or Finish2,
				// unless it was already chosen above from an AplVerFile; a null layers list throws
				// here and ends the constructor through the catch.
				bool existeAcabado = false;
				foreach (var layer in this.layers)
				{
					if (layer.Funcion.Equals("Finish2") || layer.Funcion.Equals("Finish1"))
					{
						existeAcabado = true;
					}
				}

				if (!existeAcabado && !this.radioButtonSustituirMaterial.Checked)
				{
					this.radioButtonSustituirMaterial.Enabled = false;
				}

				// Replaces the designer's multi-column sort on header click and limits selection
				// to one row, since Guardar reads a single active or selected row.
				this.ultraGridCapas.DisplayLayout.Override.CellClickAction = CellClickAction.RowSelect;
				this.ultraGridCapas.DisplayLayout.Override.SelectTypeRow = SelectType.Single;
				this.ultraGridCapas.DisplayLayout.Override.HeaderClickAction = HeaderClickAction.Select;

				// The new-finish preview is loaded only when the document returns a non-empty path
				// to an existing file; otherwise the picture box stays empty.
				string materialImagePath = uiapplication.ActiveUIDocument.Document.GetMaterialImagePath(nameAcabado);

				if (materialImagePath != "")
				{
					if (File.Exists(materialImagePath))
					{
						Image imageMaterialNuevo = Image.FromFile(materialImagePath);
						this.ultraPictureBoxMaterialNuevo.Image = imageMaterialNuevo;
					}
				}
			}
			catch (Exception)
			{
			}
		}
		
		/// <summary>
		/// Builds the grid rows for the current mode and sets EscaladoNucleo to match. With three
		/// layers in insert mode and tipoPosicion 1 the result is L0, L1, L2 and then the new row,
		/// and EscaladoNucleo becomes -1; with tipoPosicion 0 the new row comes first and
		/// EscaladoNucleo becomes 1. Any other tipoPosicion in insert mode adds no new row and
		/// leaves EscaladoNucleo as it was. If Layers is null, AddRange throws and the list built
		/// so far is returned.
		/// </summary>
		private List<DatosCapasEstructura> CargarCapas()
		{
			List<DatosCapasEstructura> capas = new List<DatosCapasEstructura>();

			try
			{
				if (Tipo == "Insertar")
				{
					if (this.tipoPosicion == 0)
					{
						// Id -1 marks the new finish row; InitializeRow highlights it, the up/down
						// buttons look it up and Guardar measures its position.
						DatosCapasEstructura row = new DatosCapasEstructura()
						{
							Id = -1,
							Material = nameAcabado,
							Funcion = FuncionAcabado,
							Grosor = GrosorAcabado,
						};
						capas.Add(row);													
						EscaladoNucleo = 1;
					}
					capas.AddRange(Layers);
					if (this.tipoPosicion == 1)
					{
						DatosCapasEstructura row = new DatosCapasEstructura()
						{
							Id = -1,
							Material = nameAcabado,
							Funcion = FuncionAcabado,
							Grosor = GrosorAcabado,
						};
						capas.Add(row);					
						EscaladoNucleo = -1;
					}
				}
				else
				{										
					// In replace mode the rows are exactly Layers and the core offset is 0.
					capas.AddRange(Layers);
					EscaladoNucleo = 0;
				}
			}
			catch (Exception)
			{
			}

			return capas;
		}

		private void ultraButtonAplicarElemento_Click(object sender, EventArgs e)
		{

            if (NumeroElementos == 1)
            {
                Guardar("Todos");
            }
            else
            {
                // ASIGNACIÓN NOMBRE AUTOMÁTICO

                bool cambiarNombre = true;
                // Probes NameTipo followed by " 1", " 2" and so on until the Check*Type call for
                // the entity returns false; if "Tipo A 1" and "Tipo A 2" are taken, the proposal
                // becomes "Tipo A 3".
                int numeroNombre = 1;

                this.NombreNuevo = this.NameTipo + " " + numeroNombre.ToString();

                while (cambiarNombre)
                {
                    if (Entidad == "Muros")
                    {
                        if (!this.Uiapplication.ActiveUIDocument.Document.CheckWallType(NombreNuevo))
                        {
                            cambiarNombre = false;
                        }
                    }
                    else if (Entidad == "Suelos")
                    {
                        if (!this.Uiapplication.ActiveUIDocument.Document.CheckFloorType(NombreNuevo))
                        {
                            cambiarNombre = false;
                        }
                    }
                    else if (Entidad == "Cubiertas")
                    {
                        if (!this.Uiapplication.ActiveUIDocument.Document.CheckRoofType(NombreNuevo))
                        {
                            cambiarNombre = false;
                        }
                    }


                    if (cambiarNombre)
                    {
                        numeroNombre++;
                        this.NombreNuevo = this.NameTipo + " " + numeroNombre.ToString();
                    }
                }



                // INPUT
                cambiarNombre = true;
				// The prompt starts from the probed name and repeats with an error until the
				// entered name is reported free; an empty return ends the loop and skips Guardar.
				while (cambiarNombre)
				{
					this.NombreNuevo = Mensajes.PreguntarInputOKCancel(Conversion.Idioma("Nuevo Nombre de la Solución Constructiva"), this.NombreNuevo);
					if (this.NombreNuevo == "")
					{
						cambiarNombre = false;
					}
					else if (Entidad == "Muros")
					{
						if (!this.Uiapplication.ActiveUIDocument.Document.CheckWallType(NombreNuevo))
						{
							cambiarNombre = false;
						}
					}
					else if (Entidad == "Suelos")
					{
						if (!this.Uiapplication.ActiveUIDocument.Document.CheckFloorType(NombreNuevo))
						{
							cambiarNombre = false;
						}
					}
					else if (Entidad == "Cubiertas")
					{
						if (!this.Uiapplication.ActiveUIDocument.Document.CheckRoofType(NombreNuevo))
						{
							cambiarNombre = false;
						}
					}

					if (cambiarNombre)
					{
						Mensajes.MostrarError(Conversion.Idioma("El nombre de la nueva solución constructiva no es único."));
					}
				}

				if (this.NombreNuevo != "")
				{
					Guardar("Elemento");
				}
			}

			// This runs after the branches above, only when Guardar accepted the change.
			if (this.DialogResult == DialogResult.OK && !string.IsNullOrEmpty(materialASustituir))
			{
                // A positive Capa from Guardar replaces tipoPosicion before the call; "-1", "0" or
                // a non-number keep the preselected position, so Capa "3" passes 3 while Capa "-1"
                // passes whatever tipoPosicion held.
                int numeroCapa;
                if (int.TryParse(capa, out numeroCapa) && numeroCapa > 0)
                {
                    tipoPosicion = numeroCapa;
                }
                Funciones.BuscarFabricanteAPartirAplVersion(materialASustituir, elemento, Uiapplication.ActiveUIDocument, tipoPosicion);
			}
		}

		/// <summary>
		/// Same naming flow as the element button, ending in Guardar with "Seleccionar"; no
		/// BuscarFabricanteAPartirAplVersion call follows an OK here.
		/// </summary>
		private void ultraButtonSeleccionarElementos_Click(object sender, EventArgs e)
		{
			if (NumeroElementos == 1)
			{
				Guardar("Todos");
			}
            else
            {
                // ASIGNACIÓN NOMBRE AUTOMÁTICO

                bool cambiarNombre = true;
                int numeroNombre = 1;

                this.NombreNuevo = this.NameTipo + " " + numeroNombre.ToString();

                while (cambiarNombre)
                {
                    if (Entidad == "Muros")
                    {
                        if (!this.Uiapplication.ActiveUIDocument.Document.CheckWallType(NombreNuevo))
                        {
                            cambiarNombre = false;
                        }
                    }
                    else if (Entidad == "Suelos")
                    {
                        if (!this.Uiapplication.ActiveUIDocument.Document.CheckFloorType(NombreNuevo))
                        {
                            cambiarNombre = false;
                        }
                    }
                    else if (Entidad == "Cubiertas")
                    {
                        if (!this.Uiapplication.ActiveUIDocument.Document.CheckRoofType(NombreNuevo))
                        {
                            cambiarNombre = false;
                        }
                    }


                    if (cambiarNombre)
                    {
                        numeroNombre++;
                        this.NombreNuevo = this.NameTipo + " " + numeroNombre.ToString();
                    }
                }
                // INPUT
                cambiarNombre = true;
				while (cambiarNombre)
				{
					this.NombreNuevo = Mensajes.PreguntarInputOKCancel(Conversion.Idioma("Nuevo Nombre de la Solución Constructiva"), this.NombreNuevo);
					if (this.NombreNuevo == "")
					{
						cambiarNombre = false;
					}
					else if (Entidad == "Muros")
					{
						if (!this.Uiapplication.ActiveUIDocument.Document.CheckWallType(NombreNuevo))
						{
							cambiarNombre = false;
						}
					}
					else if (Entidad == "Suelos")
					{
						if (!this.Uiapplication.ActiveUIDocument.Document.CheckFloorType(NombreNuevo))
						{
							cambiarNombre = false;
						}
					}
					else if (Entidad == "Cubiertas")
					{
						if (!this.Uiapplication.ActiveUIDocument.Document.CheckRoofType(NombreNuevo))
						{
							cambiarNombre = false;
						}
					}

					if (cambiarNombre)
					{
						Mensajes.MostrarError(Conversion.Idioma("El nombre de la nueva solución constructiva no es único."));
					}
				}

				if (this.NombreNuevo != "")
				{
					Guardar("Seleccionar");
				}
			}
		}

		/// <summary>
		/// Applies to the existing type itself, so no new name is asked, whatever NumeroElementos
		/// is.
		/// </summary>
		private void ultraButtonAplicarTodos_Click(object sender, EventArgs e)
		{
			Guardar("Todos");
		}

		/// <summary>
		/// Turns the grid state into a layer index, validates the resulting structure against the
		/// document and, on success, records the action and closes with OK. On every other path an
		/// error is shown and the dialog stays open with DialogResult untouched.
		/// </summary>
		private void Guardar(string accion)
		{
			try
			{
                // Cleared first so a value from an earlier rejected attempt cannot reach the
                // validation call.
                Capa = "";

				// The activation handlers can clear ActiveRow while the row stays selected, so in
				// replace mode the first selected row is made active again; that assignment passes
				// through the same handlers once more.
				if (this.ultraGridCapas.ActiveRow == null && this.Tipo == "Sustituir" && this.ultraGridCapas.Selected.Rows.Count > 0)
				{
					this.ultraGridCapas.ActiveRow = this.ultraGridCapas.Selected.Rows[0];
				}
				if (this.ultraGridCapas.ActiveRow != null && this.Tipo == "Sustituir")
				{
					// Rows with Id -2 or -3 never count as a layer to replace.
					if (this.ultraGridCapas.ActiveRow.Cells["Id"].Value.ToString() != "-2" && this.ultraGridCapas.ActiveRow.Cells["Id"].Value.ToString() != "-3")
					{
						Capa = this.ultraGridCapas.ActiveRow.Cells["Id"].Value.ToString();
					}
				}
				else if (Tipo == "Insertar")
				{
					// Counts the real layers shown above the -1 row, skipping -2 and -3 rows, so
					// the order from CargarCapas and the up/down buttons decides the index. For
					// rows L0, L1, new, L2 the count is 2 when the new row is reached and Capa
					// becomes "1"; if the new row is first, or preceded only by -2/-3 rows, Capa
					// becomes "-1".
					int inicio = 0;

					foreach (UltraGridRow row in this.ultraGridCapas.Rows)
					{
						if (row.Cells["Id"].Value.ToString() == "-1")
						{
							if (inicio == 0)
							{
								Capa = "-1";
							}
							else
							{

								Capa = (inicio - 1).ToString();
							}
						}
						else if (row.Cells["Id"].Value.ToString() != "-2" && row.Cells["Id"].Value.ToString() != "-3")
						{
							inicio++;
						}

					}

				}

				// An empty Capa means no eligible row in replace mode, or no -1 row in insert
				// mode.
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

				// Each entity has its own validator, given the mode, finish name, type name,
				// function, thickness, layer index and core offset; only a true result closes the
				// dialog, and any other Entidad falls through to the structure error.
				if (Entidad == "Muros")
				{
					if (this.Uiapplication.ActiveUIDocument.Document.ValidWallLayers(Tipo, NameAcabado, NameTipo, FuncionAcabado, GrosorAcabado, int.Parse(Capa), EscaladoNucleo))
					{
						this.Accion = accion;
						this.DialogResult = DialogResult.OK;
						this.Close();
						return;
					}
				}
				else if (Entidad == "Suelos")
				{
					if (this.Uiapplication.ActiveUIDocument.Document.ValidFloorLayers(Tipo, NameAcabado, NameTipo, FuncionAcabado, GrosorAcabado, int.Parse(Capa), EscaladoNucleo))
					{
						this.Accion = accion;
						this.DialogResult = DialogResult.OK;
						this.Close();
						return;
					}
				}
				else if (Entidad == "Cubiertas")
				{
					if (this.Uiapplication.ActiveUIDocument.Document.ValidRoofLayers(Tipo, NameAcabado, NameTipo, FuncionAcabado, GrosorAcabado, int.Parse(Capa), EscaladoNucleo))
					{
						this.Accion = accion;
						this.DialogResult = DialogResult.OK;
						this.Close();
						return;
					}
				}

				Mensajes.MostrarError(Conversion.Idioma("La estructura de la nueva solución constructiva no es correcta."));
			}
			catch (Exception ex)
			{
				// Exceptions from this method are shown as their full text and the dialog stays
				// open.
				Mensajes.MostrarError(ex.ToString());
			}
		}

		/// <summary>
		/// Styles rows as the grid creates them: the -1 row gets a translucent green (alpha 80)
		/// bold look, and -2/-3 rows are grey and bold; other rows keep the grid defaults.
		/// </summary>
		private void ultraGridCapas_InitializeRow(object sender, Infragistics.Win.UltraWinGrid.InitializeRowEventArgs e)
		{
            try
            {
				if (e.Row.Cells["Id"].Text == "-1")
				{
					e.Row.Appearance.BackColor = Color.FromArgb(80, 113, 226, 70);
					e.Row.Appearance.ForeColor = Color.Black;
					e.Row.Appearance.FontData.Bold = Infragistics.Win.DefaultableBoolean.True;
				}
				else if (e.Row.Cells["Id"].Text == "-2" || e.Row.Cells["Id"].Text == "-3")
				{
					e.Row.Appearance.BackColor = Color.Silver;
					e.Row.Appearance.ForeColor = Color.Black;
					e.Row.Appearance.FontData.Bold = Infragistics.Win.DefaultableBoolean.True;
					// Disabled activation keeps these rows from ever becoming active, on top of
					// the checks in the activation handlers.
					e.Row.Activation = Activation.Disabled;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Moves the -1 row to the top and sets EscaladoNucleo to 1, the same value CargarCapas
		/// sets when it builds that row first; with no -1 row nothing changes.
		/// </summary>
		private void ultraButtonUp_Click(object sender, EventArgs e)
		{
			try
			{
				UltraGridRow rowEscalado = null;
				foreach (UltraGridRow row in this.ultraGridCapas.Rows)
				{
					if (row.Cells["Id"].Value.ToString() == "-1")
					{
						rowEscalado = row;
					}
				}

				if (rowEscalado != null)
				{
					this.ultraGridCapas.Rows.Move(rowEscalado, 0);
					EscaladoNucleo = 1;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Mirrors the up button: the -1 row goes to the last index and EscaladoNucleo becomes -1,
		/// so Guardar then counts every real layer above it.
		/// </summary>
		private void ultraButtonDown_Click(object sender, EventArgs e)
		{
			try
			{
				UltraGridRow rowEscalado = null;
				foreach (UltraGridRow row in this.ultraGridCapas.Rows)
				{
					if (row.Cells["Id"].Value.ToString() == "-1")
					{
						rowEscalado = row;
					}
				}
				if (rowEscalado != null)
				{
					this.ultraGridCapas.Rows.Move(rowEscalado, this.ultraGridCapas.Rows.Count - 1);
					EscaladoNucleo = -1;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Undoes an activation the form does not accept: every row in insert mode, -2/-3 rows, and
		/// rows whose function is neither FuncionAcabado nor Finish1. Clearing ActiveRow leaves the
		/// row selected, which is the case Guardar handles by promoting the selected row.
		/// </summary>
		private void ultraGridCapas_AfterRowActivate(object sender, EventArgs e)
		{
			// ESTABLECER EL FILTRO
			UltraGridRow filaActiva = this.ultraGridCapas.ActiveRow;

			if (Tipo == "Insertar" || filaActiva.Cells["Id"].Value.ToString() == "-2" || filaActiva.Cells["Id"].Value.ToString() == "-3" ||
				(filaActiva.Cells["Funcion"].Value.ToString() != this.FuncionAcabado && filaActiva.Cells["Funcion"].Value.ToString() != "Finish1"))
			{
				this.ultraGridCapas.ActiveRow = null;
				this.ultraGridCapas.DisplayLayout.Override.ActiveCellAppearance.Reset();
				this.ultraGridCapas.DisplayLayout.Override.ActiveRowAppearance.Reset();
			}
		}

		/// <summary>
		/// Refreshes the previous-finish label and preview for the row about to become active. Only
		/// rows whose function equals FuncionAcabado exactly get the preview, so a Finish1 row that
		/// AfterRowActivate lets through keeps the preview of an earlier row. Setting the local row
		/// to null only skips the preview; the activation itself goes ahead.
		/// </summary>
		private void ultraGridCapas_BeforeRowActivate(object sender, Infragistics.Win.UltraWinGrid.RowEventArgs e)
		{
			// ESTABLECER EL FILTRO
			try
			{


				UltraGridRow row = e.Row;

				if (row != null)
				{
					if (Tipo == "Insertar" || row.Cells["Id"].Value.ToString() == "-2" || row.Cells["Id"].Value.ToString() == "-3" ||
						row.Cells["Funcion"].Value.ToString() != this.FuncionAcabado)
					{
						row = null;
						this.ultraGridCapas.DisplayLayout.Override.ActiveCellAppearance.Reset();
						this.ultraGridCapas.DisplayLayout.Override.ActiveRowAppearance.Reset();
					}
					else
					{
						// ACTUALIZAR LOS VALORES DEL MATERIAL ANTIGUO
						if (row.Cells["Material"].Value != null)
						{
							this.ultraLabelMaterialAnterior.Text = Conversion.Idioma("Acabado Anterior") + ": " + row.Cells["Material"].Value.ToString();
							// The image path is tried as returned and then under three fixed
							// texture folders in turn; the first existing file is loaded, and if
							// none exists the previous image stays on screen.
							string materialImagePath = uiapplication.ActiveUIDocument.Document.GetMaterialImagePath(row.Cells["Material"].Value.ToString());
							if (materialImagePath != "")
							{
								if (File.Exists(materialImagePath))
								{
									this.ultraPictureBoxMaterialAnterior.Image = Image.FromFile(materialImagePath);
								}
								else if (File.Exists(Path.Combine(@"C:\Program Files (x86)\Common Files\Autodesk Shared\Materials\Textures\", materialImagePath)))
								{
									this.ultraPictureBoxMaterialAnterior.Image = Image.FromFile(Path.Combine(@"C:\Program Files (x86)\Common Files\Autodesk Shared\Materials\Textures\", materialImagePath));
								}
								else if (File.Exists(Path.Combine(@"C:\Program Files (x86)\Common Files\Autodesk Shared\Materials\Textures\1\Mats", materialImagePath)))
								{
									this.ultraPictureBoxMaterialAnterior.Image = Image.FromFile(Path.Combine(@"C:\Program Files (x86)\Common Files\Autodesk Shared\Materials\Textures\1\Mats", materialImagePath));
								}
								else if (File.Exists(Path.Combine(@"C:\Program Files (x86)\Common Files\Autodesk Shared\Materials\Textures\2\Mats", materialImagePath)))
								{
									this.ultraPictureBoxMaterialAnterior.Image = Image.FromFile(Path.Combine(@"C:\Program Files (x86)\Common Files\Autodesk Shared\Materials\Textures\2\Mats", materialImagePath));
								}
								else if (File.Exists(Path.Combine(@"C:\Program Files (x86)\Common Files\Autodesk Shared\Materials\Textures\3\Mats", materialImagePath)))
								{
									this.ultraPictureBoxMaterialAnterior.Image = Image.FromFile(Path.Combine(@"C:\Program Files (x86)\Common Files\Autodesk Shared\Materials\Textures\3\Mats", materialImagePath));
								}
							}
						}
					}
				}

			}
			catch (Exception)
			{
			}

		}

		/// <summary>
		/// Reads radioButtonSustituirMaterial.Checked rather than its own state, so it and
		/// radioButtonSustituirMaterial_CheckedChanged bring the form to the same state whichever
		/// of the pair raised the event; one change to the pair therefore runs the switch and the
		/// grid rebuild twice.
		/// </summary>
		private void radioButtonInsertarMaterial_CheckedChanged(object sender, EventArgs e)
		{
            try
            {
				if (this.radioButtonSustituirMaterial.Checked)
				{
					Tipo = "Sustituir";
					this.ultraButtonUp.Visible = false;
					this.ultraButtonDown.Visible = false;
					this.ultraLabelMaterialAnterior.Visible = true;
					this.ultraPictureBoxFlecha.Visible = true;
					this.ultraPictureBoxMaterialAnterior.Visible = true;

					// Picks the layer to preselect for replacement: the first layer if it has an
					// AplVerFile, otherwise the last one if it does, otherwise none (-1). With
					// four wall layers where only the last has one, tipoPosicion becomes 3 and the
					// row with Id "3" is selected; walls with no layers keep the previous
					// tipoPosicion.
					switch (Entidad)
					{
						case "Muros":
							if (Layers.Count > 0)
							{
								tipoPosicion = -1;
								if (!String.IsNullOrEmpty(Layers[0].AplVerFile))
								{
									tipoPosicion = 0;
								}
								if (String.IsNullOrEmpty(Layers[0].AplVerFile) && !String.IsNullOrEmpty(Layers[Layers.Count - 1].AplVerFile))
								{
									tipoPosicion = (Layers.Count - 1);
								}
							}
							break;
						case "Suelos":
							// Floors and roofs read Layers[0] without a count check, so an empty
							// list throws and the catch leaves the grid as it was.
							tipoPosicion = -1;
							if (!String.IsNullOrEmpty(Layers[0].AplVerFile))
							{
								tipoPosicion = 0;
							}
							break;
						case "Cubiertas":
							tipoPosicion = -1;
							if (!String.IsNullOrEmpty(Layers[0].AplVerFile))
							{
								tipoPosicion = 0;
							}
							break;
					}
				}
				else
				{
					Tipo = "Insertar";
					this.ultraLabelMaterialAnterior.Visible = false;
					this.ultraPictureBoxFlecha.Visible = false;
					this.ultraPictureBoxMaterialAnterior.Visible = false;

					// Back in insert mode, walls get the up/down buttons again and the new row
					// goes first (tipoPosicion 0) unless only the first layer has an AplVerFile,
					// in which case it goes last (1); floors and roofs always put it first.
					switch (Entidad)
					{
						case "Muros":
							this.ultraButtonUp.Visible = true;
							this.ultraButtonDown.Visible = true;
							if (Layers.Count > 0)
							{
								tipoPosicion = 0;
								if (!String.IsNullOrEmpty(Layers[0].AplVerFile) && String.IsNullOrEmpty(Layers[Layers.Count - 1].AplVerFile))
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
					}
				}

				// CargarCapas reads the Tipo and tipoPosicion just set, so it must run after the
				// switch.
				this.ultraGridCapas.DataSource = CargarCapas();

				if (Tipo == "Insertar")
				{
					this.ultraGridCapas.ActiveRow = null;
				}
				else
				{
					// A tipoPosicion of -1 means no layer qualifies, so nothing is preselected and
					// Guardar will ask the user to pick a row.
					if (tipoPosicion == -1)
					{
						this.ultraGridCapas.ActiveRow = null;
					}
					else
					{
						this.ultraGridCapas.ActiveRow = null;
						foreach (UltraGridRow row in this.ultraGridCapas.Rows)
						{
							if (row.Cells["Id"].Value.ToString() == tipoPosicion.ToString())
							{
								this.ultraGridCapas.ActiveRow = row;
								row.Selected = true;
							}
						}
					}
				}
				this.ultraGridCapas.DisplayLayout.Override.ActiveCellAppearance.Reset();
				this.ultraGridCapas.DisplayLayout.Override.ActiveRowAppearance.Reset();

			}
			catch (Exception)
			{
			}

		}

		/// <summary>
		/// Same logic as radioButtonInsertarMaterial_CheckedChanged, plus setting the replace
		/// option enabled whenever it is the checked one.
		/// </summary>
		private void radioButtonSustituirMaterial_CheckedChanged(object sender, EventArgs e)
		{
            try
            {
				if (this.radioButtonSustituirMaterial.Checked)
				{
					this.radioButtonSustituirMaterial.Enabled = true;
					Tipo = "Sustituir";
					this.ultraButtonUp.Visible = false;
					this.ultraButtonDown.Visible = false;
					this.ultraLabelMaterialAnterior.Visible = true;
					this.ultraPictureBoxFlecha.Visible = true;
					this.ultraPictureBoxMaterialAnterior.Visible = true;

					switch (Entidad)
					{
						case "Muros":
							if (Layers.Count > 0)
							{
								tipoPosicion = -1;
								if (!String.IsNullOrEmpty(Layers[0].AplVerFile))
								{
									tipoPosicion = 0;
								}
								if (String.IsNullOrEmpty(Layers[0].AplVerFile) && !String.IsNullOrEmpty(Layers[Layers.Count - 1].AplVerFile))
								{
									tipoPosicion = (Layers.Count - 1);
								}
							}
							break;
						case "Suelos":
							tipoPosicion = -1;
							if (!String.IsNullOrEmpty(Layers[0].AplVerFile))
							{
								tipoPosicion = 0;
							}
							break;
						case "Cubiertas":
							tipoPosicion = -1;
							if (!String.IsNullOrEmpty(Layers[0].AplVerFile))
							{
								tipoPosicion = 0;
							}
							break;
					}
				}
				else
				{
					Tipo = "Insertar";
					this.ultraLabelMaterialAnterior.Visible = false;
					this.ultraPictureBoxFlecha.Visible = false;
					this.ultraPictureBoxMaterialAnterior.Visible = false;

					switch (Entidad)
					{
						case "Muros":
							this.ultraButtonUp.Visible = true;
							this.ultraButtonDown.Visible = true;
							if (Layers.Count > 0)
							{
								tipoPosicion = 0;
								if (!String.IsNullOrEmpty(Layers[0].AplVerFile) && String.IsNullOrEmpty(Layers[Layers.Count - 1].AplVerFile))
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
					}
				}

				this.ultraGridCapas.DataSource = CargarCapas();

				if (Tipo == "Insertar")
				{
					this.ultraGridCapas.ActiveRow = null;
				}
				else
				{
					if (tipoPosicion == -1)
					{
						this.ultraGridCapas.ActiveRow = null;
					}
					else
					{
						this.ultraGridCapas.ActiveRow = null;
						foreach (UltraGridRow row in this.ultraGridCapas.Rows)
						{
							if (row.Cells["Id"].Value.ToString() == tipoPosicion.ToString())
							{
								this.ultraGridCapas.ActiveRow = row;
								row.Selected = true;
							}
						}
					}
				}
				this.ultraGridCapas.DisplayLayout.Override.ActiveCellAppearance.Reset();
				this.ultraGridCapas.DisplayLayout.Override.ActiveRowAppearance.Reset();
			}
            catch (Exception)
            {
            }
		}
	}
}
