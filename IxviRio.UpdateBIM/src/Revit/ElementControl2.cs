/*
 * Backs a WPF window that lists analysed items from a Revit document in Infragistics grids and
 * lets the user filter them by a visibility mode and by manufacturer. The constructor builds the
 * UI. It fills the grids and combos from manageItems through InicializarDatos, CargarCombo and
 * cargarComboFabricantes, and wires a 350 ms timer. That timer's tick tells a single click from a
 * double click before it shows detail for the chosen record. MakeRequest disables the window while
 * a Request is made, and WakeUp is what enables it again and brings it forward. Helpers group
 * element ids by level and room, and test whether a point lies in a solid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Forms;
using System.Data;
using IxviRio.UpdateBIM.Core;

using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Manage.Model;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Selection;
using Rectangle = System.Drawing.Rectangle;
using Forms = System.Windows.Forms;
using Infragistics.Controls.Editors;

namespace IxviRio.UpdateBIM.Revit
{
    public partial class ElementControl2 : Window
    {
        /// <summary>
        /// Backing store for Request; only the property's private setter assigns it, once in the
        /// constructor.
        /// </summary>
        private Request m_request = null;
        /// <summary>
        /// Read by timer_Tick to choose between single-click handling and clearing the detail
        /// panel; timer_Tick resets it to false after every tick.
        /// </summary>
        public bool doubleClick = false;
        public Document document;
        private double scrollPosition = 0;
        private bool expansionIndicatorDoubleClick;
        /// <summary>
        /// WinForms timer used as a click delay: its 350 ms interval gives a second click time to
        /// set doubleClick before timer_Tick runs.
        /// </summary>
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        public bool recargar = false;
        public bool cambioPestaña = false;
        /// <summary>
        /// Source for both item grids and for the manufacturer combo; each entry may carry
        /// SubItems, whose manufacturers are collected too.
        /// </summary>
        public List<ManageItems> manageItems = new List<ManageItems>();
        public List<ManageItemsSub> manageItemsSub = new List<ManageItemsSub>();
        public ManageFamilyItem manageFamilyItemComunicacion = new ManageFamilyItem();
        public ManageItems manageItemComunicacion = new ManageItems();
        public ManageFamilyTypes ManageFamilyTypesComunicacion = new ManageFamilyTypes();
        public List<ManageFamilyItem> manageFamilyItemsComunicacion = new List<ManageFamilyItem>();
        public List<string> versionNormal = new List<string>();
        public List<string> obsoletos = new List<string>();
        public List<ManageManufacturer> manufacturers = new List<ManageManufacturer>();
        private readonly List<RecordSelector> recordSelectors = new List<RecordSelector>();
        public List<IxviRio.UpdateBIM.Revit.Groups.GroupUpdate> groups = new List<IxviRio.UpdateBIM.Revit.Groups.GroupUpdate>();

        #region constructores
        /// <summary>
        /// Field initializers run before this body, so unless manageItems is filled first,
        /// InicializarDatos sees an empty list: the grids come up empty and the manufacturer combo
        /// holds only the view-all entry.
        /// </summary>
        public ElementControl2(UIApplication uiapp, Document document)
        {
            this.document = document;
            InitializeComponent();
            Title = Conversion.Idioma("Analizar Proyecto") + " - " + Path.GetFileName(this.document.PathName.ToString());
            txtEncabezado.Text = Conversion.Idioma("Analizar Proyecto") + " - " + Path.GetFileName(this.document.PathName.ToString());
            this.Request = new Request();
            this.timer.Interval = 350;
            this.timer.Tick += this.timer_Tick;
            this.InicializarDatos();
            // Index 0 selects the first visibility option, whose Id is 1.
            this.CargarCombo(0);
            SetLanguageInfo(false);
            // The update controls and filters start disabled or hidden; nothing in this
            // constructor enables them.
            this.btnActualizarTodos.IsEnabled = false;
            cmbVisibility.IsEnabled = false;
            cmbFabricante.IsEnabled = false;
            this.btnActualizar.Visibility = Visibility.Hidden;
            this.btnActualizarGrupos.Visibility = Visibility.Hidden;
            // Caps the window at the primary screen's maximized height so it cannot grow taller
            // than that when the grids fill.
            MaxHeight = System.Windows.SystemParameters.MaximizedPrimaryScreenHeight;
            // Turning Topmost on and straight off raises the window above others once without
            // keeping it pinned on top.
            Topmost = true;
            Topmost = false;
            // Resets the shared static flag, so an "update all families" choice made earlier does
            // not carry into this window.
            Variables.ActualizarTodasLasFamilias = false;
            
        }
        #endregion

        public Request Request
        {
            get { return this.m_request; }
            private set { this.m_request = value; }
        }

        /// <summary>
        /// Hands the id to Request and disables the whole window, so no further input is taken
        /// until WakeUp sets IsEnabled back to true.
        /// </summary>
        public void MakeRequest(RequestId request)
        {
            Request.Make(request);
            this.IsEnabled = false;
        }

        /// <summary>
        /// Restores a minimized window to Normal, re-enables input and repeats the Topmost toggle
        /// to bring the window forward.
        /// </summary>
        public void WakeUp()
        {
            this.BringIntoView();
            this.Activate();
            if (this.WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            this.IsEnabled = true;
            Topmost = true;
            Topmost = false;
        }

        // Cambiar idioma.
        public void SetLanguageInfo(bool recargar)
        {
            // Column labels are looked up by field name in FieldLayouts[0], so renaming a field in
            // a grid layout makes these lines fail at runtime.
            txtVisibilidad.Content = Conversion.Idioma("Vista");
            btnActualizarTodos.Content = Conversion.Idioma("Actualizar Todo");
            btnActualizarGrupos.Content = Conversion.Idioma("Grupos");
            btnActualizar.Content = Conversion.Idioma("Actualizar");
            grdArchivos.FieldLayouts[0].Fields["Image"].Label = Conversion.Idioma("Imagen");
            grdArchivos.FieldLayouts[0].Fields["Family"].Label = Conversion.Idioma("Familia");
            grdArchivos.FieldLayouts[0].Fields["Type"].Label = Conversion.Idioma("Tipo");
            grdArchivos.FieldLayouts[0].Fields["Cantidad"].Label = Conversion.Idioma("Cantidad");
            grdArchivos.FieldLayouts[0].Fields["ManufacturerImage"].Label = Conversion.Idioma("Fabricante");
            grdArchivos2.FieldLayouts[0].Fields["Image"].Label = Conversion.Idioma("Imagen");
            grdArchivos2.FieldLayouts[0].Fields["Family"].Label = Conversion.Idioma("Familia");
            grdArchivos2.FieldLayouts[0].Fields["Type"].Label = Conversion.Idioma("Tipo");
            grdArchivos2.FieldLayouts[0].Fields["Cantidad"].Label = Conversion.Idioma("Cantidad");
            grdArchivos2.FieldLayouts[0].Fields["ManufacturerImage"].Label = Conversion.Idioma("Fabricante");
            grdDetalles.FieldLayouts[0].Fields["LevelName"].Label = Conversion.Idioma("Nivel");
            grdDetalles.FieldLayouts[0].Fields["RoomName"].Label = Conversion.Idioma("Habitación");
            grdDetalles.FieldLayouts[0].Fields["Cantidad"].Label = Conversion.Idioma("Cantidad");
            grdTipos.FieldLayouts[0].Fields["Type"].Label = Conversion.Idioma("Tipo");
            btnMinimizar.ToolTip = Conversion.Idioma("Minimizar");
            btnMaximizar.ToolTip = Conversion.Idioma("Maximizar");
            btnCerrar.ToolTip = Conversion.Idioma("Cerrar");
            btnHome.ToolTip = Conversion.Idioma("Recarga el análisis del proyecto");
            // The parameter shadows the recargar field. When it is true, cmbVisibility must have a
            // selection. SelectedValue is the 1-based Id from CargarCombo, so Id 4 becomes index 3
            // and the rebuilt, retranslated list keeps the same option selected. A null
            // SelectedValue would throw here.
            if (recargar)
            {
                int id = Convert.ToInt32((cmbVisibility.SelectedValue).ToString());
                CargarCombo(id-1);
                cargarComboFabricantes();
            }
            logoIxvirio.ToolTip = Conversion.Idioma("Más Información");
        }

        #region Botones

        #region controlParadas

        /// <summary>
        /// Runs once per click delay. It acts only when exactly one record is selected; with zero
        /// or several records it does nothing except reset doubleClick.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();

            if (!doubleClick)
            {
                if (grdArchivos.SelectedItems.Count() == 1)
                {
                    var record = grdArchivos.SelectedItems.Records[0] as DataRecord;
                    // FieldLayout.Key separates top-level item rows from sub-item rows; a record
                    // with any other layout clears the detail panel.
                    if (record.FieldLayout.Key.ToString() == "ManageItems")
                    {
                        mostrarBanda();
                        // The Cells.Count check keeps the lookup of "Version" by name away from
                        // layouts with too few cells.
                        if (record.Cells.Count > 8)
                        {
                            // Values are compared after ToUpper, so "NoNube" or "nonube" are
                            // excluded as well. Item keys join version and type: Version "V2" and
                            // Type "T1" give "V2_T1", which is checked against both update lists.
                            if (record.Cells["Version"].Value != null && !string.IsNullOrEmpty(record.Cells["Version"].Value.ToString()) && record.Cells["Version"].Value.ToString().ToUpper() != "NONUBE")
                            {
                                if (versionActualizar.Contains(record.Cells["Version"].Value.ToString() + "_" + record.Cells["Type"].Value.ToString()) || versionActualizarParametros.Contains(record.Cells["Version"].Value.ToString() + "_" + record.Cells["Type"].Value.ToString()))
                                {
                                    // The update button appears only for authorized users, while
                                    // the grdTipos margin changes either way once the record
                                    // qualifies.
                                    if (App._esAutorizado == true)
                                    {
                                        btnActualizar.Visibility = Visibility.Visible;
                                        btnActualizar.IsEnabled = true;
                                    }
                                    else
                                    {
                                        btnActualizar.Visibility = Visibility.Hidden;
                                        btnActualizar.IsEnabled = false;
                                    }
                                    grdTipos.Margin = new Thickness(10, 5, 20, 63);
                                }
                            }
                        }
                        // Cells are painted for every ManageItems record, whether or not it
                        // qualified for an update.
                        PintarCeldas(record);
                    }
                    else if (record.FieldLayout.Key.ToString() == "ManageItemsSub")
                    {
                        if (record.Cells.Count > 8)
                        {
                            // Sub-item rows match on the version alone and only against
                            // versionActualizar, not against the parameter list.
                            if (record.Cells["Version"].Value != null && !string.IsNullOrEmpty(record.Cells["Version"].Value.ToString()) && record.Cells["Version"].Value.ToString().ToUpper() != "NONUBE" && versionActualizar.Contains(record.Cells["Version"].Value.ToString()))
                            {
                                if (App._esAutorizado == true)
                                {
                                    btnActualizar.Visibility = Visibility.Visible;
                                    btnActualizar.IsEnabled = true;
                                }
                                else
                                {
                                    btnActualizar.Visibility = Visibility.Hidden;
                                    btnActualizar.IsEnabled = false;
                                }
                                grdTipos.Margin = new Thickness(10, 5, 20, 63);
                            }
                        }
                        PintarCeldas(record);
                    }
                    else
                    {
                        limpiar();
                    }
                }
            }
            else
            {
                limpiar();
            }
            doubleClick = false;
        }

        /// <summary>
        /// Runs through Dispatcher.Invoke so it can be called from a non-UI thread. It collapses
        /// the auxiliary column to zero width and drops the data of the types and details grids.
        /// </summary>
        public void limpiar()
        {
            this.Dispatcher.Invoke(() =>
            {
                columnAuxiliar.Width = new GridLength(0, GridUnitType.Pixel);
                grdTipos.DataSource = null;
                grdTipos.ActiveRecord = null;
                imagen.Visibility = Visibility.Hidden;
                grdDetalles.DataSource = null;
            });
        }
        #endregion

        /// <summary>
        /// Rebuilds the visibility options as a DataTable whose Id is position plus one (1 to 5)
        /// and whose Name is the translated label; the combo shows Name and reports Id as
        /// SelectedValue.
        /// </summary>
        private void CargarCombo(int selectedIndex)
        {
            DataTable lDT = new DataTable();
            DataColumn lDCid = new DataColumn("Id", typeof(System.Int32));
            DataColumn lDCnm = new DataColumn("Name", typeof(System.String));
            lDT.Columns.AddRange(new DataColumn[] { lDCid, lDCnm });
            List<String> cListString = new List<string>{ Conversion.Idioma("Ver todos"), Conversion.Idioma("Ver solo objetos nube"), Conversion.Idioma("Ver solo objetos desactualizados"), Conversion.Idioma("Ver solo objetos obsoletos"), Conversion.Idioma("Ver solo objetos no nube") };
            for (int i = 0; i < cListString.Count; i++)
            {
                DataRow lDRow = lDT.NewRow();
                lDRow[0] = i + 1;
                lDRow[1] = Conversion.Idioma(cListString[i].ToString());
                lDT.Rows.Add(lDRow);
            }
            cmbVisibility.ItemsSource = lDT.DefaultView;
            cmbVisibility.DisplayMemberPath = lDT.Columns["Name"].ToString();
            cmbVisibility.SelectedValuePath = lDT.Columns["Id"].ToString();
            cmbVisibility.SelectedIndex = selectedIndex;
            EditarTamanoCombo(cmbVisibility);
        }

        public void InicializarDatos()
        {
            // Because of the else-if, cmbVisibility is touched here only when btnActualizarTodos
            // is null.
            if (this.btnActualizarTodos != null)
            {
                btnActualizarTodos.IsEnabled = false;
            }
            else if (this.cmbVisibility != null)
            {
                cmbVisibility.IsEnabled = false;
            }
            // OrderBy is stable and the later call sets the primary key, so rows end up sorted by
            // Family and, within one family, by Type.
            grdArchivos.DataSource = manageItems.OrderBy(elem => elem.Type).OrderBy(elem => elem.Family);
            grdArchivos2.DataSource = new List<ManageItems>();
            if (manageItems.Count > 0)
            {
                // The second grid shows at most one record: the first item of the unsorted list.
                grdArchivos2.DataSource = new List<ManageItems> { manageItems.FirstOrDefault() };
            }
            expandAllWithNoChild(grdArchivos);
            resetearMedidasGrid();
            cargarComboFabricantes();
        }

        /// <summary>
        /// Rebuilds manufacturers from scratch. It collects each distinct non-null IdManufacturer
        /// of the items and sub-items in first-seen order, keeps those that parse to a non-empty
        /// Guid, and loads the first repository match for each.
        /// </summary>
        private void cargarComboFabricantes()
        {
            manufacturers.Clear();
            cmbFabricante.ItemsSource = null;

            List<string> IdStr = new List<string>();
            foreach (var mi in manageItems)
            {
                if (mi.IdManufacturer != null && !IdStr.Contains(mi.IdManufacturer))
                {
                    IdStr.Add(mi.IdManufacturer);
                }
                foreach (var msub in mi.SubItems)
                {
                    if (msub.IdManufacturer != null && !IdStr.Contains(msub.IdManufacturer))
                    {
                        IdStr.Add(msub.IdManufacturer);
                    }
                }
            }
            foreach (var str in IdStr)
            {
                Guid result = Guid.Empty;
                if (Guid.TryParse(str, out result) && result != Guid.Empty)
                {
                    List<ManageManufacturer> m = new List<ManageManufacturer>();
                    IxviRio.UpdateBIM.Manage.Model.Repositories.cManageManufacturer.Select(out m, result, false, true);
                    if (m != null && m.Count > 0)
                    {
                        manufacturers.Add(m[0]);
                    }
                }
            }
            if (manufacturers.Count > 0)
            {
                // The list is replaced by whatever GetImagesManufacturer returns.
                manufacturers = IxviRio.UpdateBIM.Manage.Model.Repositories.cManageManufacturer.GetImagesManufacturer(manufacturers);
            }

            //Se coloca el primero todos los fabricantes
            manufacturers.Add(IxviRio.UpdateBIM.Manage.Model.Repositories.cManageManufacturer.createManufacturerViewAll());

            // After the view-all entry is added the count is at least one, so this branch always
            // runs.
            if (manufacturers.Count > 0)
            {
                cmbFabricante.ItemsSource = manufacturers.OrderBy(m => m.Name);
                // A surviving selection is restored by Id rather than by reference. Clearing
                // SelectedItem first means an Id with no match leaves nothing selected.
                if (cmbFabricante.SelectedItem != null)
                {
                    var idSelected = (cmbFabricante.SelectedItem as ManageManufacturer).Id;
                    cmbFabricante.SelectedItem = null;
                    SeleccionarComboManufacturer(idSelected);
                }
                else if (cmbFabricante.SelectedItem == null)
                {
                    // With no prior selection, the entry whose Id is Guid.Empty is chosen if one
                    // exists.
                    SeleccionarComboManufacturer(Guid.Empty);
                }
            }
        }

        /// <summary>
        /// Linear scan that selects the first entry with the given Id and leaves the selection
        /// untouched when none matches.
        /// </summary>
        private void SeleccionarComboManufacturer(Guid idSeleccion)
        {
            foreach (ManageManufacturer m in cmbFabricante.ItemsSource)
            {
                if (m.Id == idSeleccion)
                {
                    cmbFabricante.SelectedItem = m;
                    break;
                }
            }
        }


        /// <summary>
        /// The parameter shadows the grdArchivos field, so any grid can be passed. Cell 12 is
        /// expected to hold the record's List&lt;ManageItemsSub&gt;. Records whose list is empty
        /// are expanded and those with children are left as they are. The exact GetType check skips
        /// any derived list type.
        /// </summary>
        public void expandAllWithNoChild(XamDataGrid grdArchivos)
        {
            foreach (DataRecord elementItem in grdArchivos.Records)
            {
                if (elementItem.Cells.Count > 12)
                {
                    if (elementItem.Cells[12].Value != null)
                    {
                        if (elementItem.Cells[12].Value.GetType()== typeof(List<ManageItemsSub>))
                        {
                            var SubItems = (elementItem.Cells[12].Value) as List<ManageItemsSub>;
                            if (SubItems.Count == 0)
                            {
                                elementItem.IsExpanded = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Groups element ids by level name, room name and room id. The first matching entry gets
        /// Cantidad incremented and the id appended; otherwise a new entry starts at 1. Three
        /// elements in the same room yield one entry with Cantidad 3 and three ids. The list is
        /// changed in place and also returned.
        /// </summary>
        private List<ManageIndividualItems> setFamilyItemIndividual(string levelName, string roomName, int idRoom, ElementId uniqueId, List<ManageIndividualItems> manageIndividualItems)
        {
            bool found = false;
            foreach (ManageIndividualItems item in manageIndividualItems)
            {
                if (item.LevelName == levelName && item.RoomName == roomName && item.IdRoom == idRoom)
                {
                    
                    found = true;
                    item.Cantidad++;
                    item.UniqueId.Add(uniqueId);
                    break;
                }

            }
            if(!found)
            {
                ManageIndividualItems pa = new ManageIndividualItems()
                {
                    Cantidad = 1,
                    IdRoom = idRoom,
                    LevelName = levelName,
                    RoomName = roomName,
                    UniqueId = new List<ElementId>() {uniqueId},

                };
                manageIndividualItems.Add(pa);
            }
            return manageIndividualItems;
        }
        /// <summary>
        /// Builds a segment one unit long from the point along +X and keeps only the pieces inside
        /// the solid. If the point is inside or on the boundary, an inside piece starts at it, so
        /// an endpoint matches within 1e-6. Example: for a box spanning x 0 to 10, a point at x 2
        /// gives the segment 2 to 3 and returns true. A point at x -0.5 gives 0 to 0.5, no endpoint
        /// matches, and the result is false.
        /// </summary>
        public static bool IsPointInSolid(Solid solid, XYZ point)
        {
            SolidCurveIntersectionOptions options = new SolidCurveIntersectionOptions();
            options.ResultType = SolidCurveIntersectionMode.CurveSegmentsInside;

            // Crear una línea que atraviese el sólido y pase por el punto
            Line testline = Line.CreateBound(point, point + XYZ.BasisX); // Se puede elegir cualquier vector unitario

            double tolerance = 0.000001;
            SolidCurveIntersection intersection = solid.IntersectWithCurve(testline, options);

            for (int i = 0; i < intersection.SegmentCount; ++i)
            {
                Curve curve = intersection.GetCurveSegment(i);

                if (point.IsAlmostEqualTo(curve.GetEndPoint(0), tolerance) ||
                    point.IsAlmostEqualTo(curve.GetEndPoint(1), tolerance))
                {
                    return true; 
                }
            }
            return false; // Punto está fuera
        }

        #endregion
    }
}
