/*
 * Shows a Revit document's family items in Infragistics data grids, lets the user filter them by a
 * visibility option and by manufacturer, and shows type and location details for the selected row.
 * The constructor fills the grids from manageItems, builds both combo boxes and localizes every
 * label through Conversion.Idioma, then leaves the update controls disabled or hidden. When the
 * 350 ms timer fires, its tick reads the doubleClick flag so a double click can cancel the
 * single-click handling, then decides whether the update button appears for the chosen record.
 * MakeRequest disables the window until WakeUp enables it again.
 */
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Infragistics.Controls.Editors;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Selection;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Forms;
using Control = Autodesk.Revit.DB.Analysis.Control;
using Grid = System.Windows.Controls.Grid;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using RestClient = IxviRio.UpdateBIM.Core.RestClient;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    ///     Lógica de interacción para ElementControl2.xaml
    /// </summary>
    public partial class ElementControl2 : Window
    {
        /// <summary>
        /// Revit document being analysed; its PathName supplies the file name shown in the title
        /// and header.
        /// </summary>
        public Document document;
        /// <summary>
        /// Holds back single-click handling; the constructor sets it to 350 ms, and timer_Tick
        /// stops it first, so each start yields one tick.
        /// </summary>
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Top-level rows bound to grdArchivos and the source of manufacturer ids for
        /// cargarComboFabricantes; after changing it, InicializarDatos must run again for the grids
        /// and combo to reflect it.
        /// </summary>
        public List<ManageItems> manageItems = new List<ManageItems>();
        public List<ManageItemsSub> manageItemsSub = new List<ManageItemsSub>();
        public ManageFamilyItem manageFamilyItemComunicacion = new ManageFamilyItem();
        public ManageItems manageItemComunicacion = new ManageItems();
        public ManageFamilyTypes ManageFamilyTypesComunicacion = new ManageFamilyTypes();
        public List<ManageFamilyItem> manageFamilyItemsComunicacion = new List<ManageFamilyItem>();
        /// <summary>
        /// Rebuilt by each cargarComboFabricantes call, and it always ends with the view-all entry
        /// appended there.
        /// </summary>
        public List<ManageManufacturer> manufacturers = new List<ManageManufacturer>();
        public List<string> versionNormal = new List<string>();
        public List<string> obsoletos = new List<string>();
        private double scrollPosition = 0;
        private readonly List<RecordSelector> recordSelectors = new List<RecordSelector>();
        private Request m_request;
        /// <summary>
        /// Read by timer_Tick to skip single-click handling, and cleared at the end of every tick.
        /// </summary>
        public bool doubleClick = false;
        public List<Groups.GroupUpdate> groups = new List<Groups.GroupUpdate>();
        public bool recargar = false;
        public bool cambioPestaña = false;
        bool expansionIndicatorDoubleClick = false;

        /// <summary>
        /// document must be assigned before the title reads its PathName, and InitializeComponent
        /// must run before any named control is touched.
        /// </summary>
        public ElementControl2(UIApplication uiapp, Document document)
        {
            this.document = document;
            InitializeComponent();
            Title = Conversion.Idioma("Analizar Proyecto") + " - " + Path.GetFileName(this.document.PathName.ToString());
            txtEncabezado.Text = Conversion.Idioma("Analizar Proyecto") + " - " + Path.GetFileName(this.document.PathName.ToString());
            Request = new Request();
            timer.Interval = 350;
            timer.Tick += timer_Tick;
            InicializarDatos();
            // Index 0 selects the first option, whose Id is 1.
            CargarCombo(0);
            SetLanguageInfo(false);
            btnActualizarTodos.IsEnabled = false;
            cmbVisibility.IsEnabled = false;
            cmbFabricante.IsEnabled = false;
            btnActualizar.Visibility = Visibility.Hidden;
            btnActualizarGrupos.Visibility = Visibility.Hidden;
            // Caps the height at the maximized primary-screen height so the window never grows
            // past the usable screen area.
            MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;  
            // Setting Topmost and then clearing it brings the window to the front without keeping
            // it above other windows.
            Topmost = true;
            Topmost = false;
            Variables.ActualizarTodasLasFamilias = false;
        }

        public Request Request
        {
            get => m_request;
            private set => m_request = value;
        }

        /// <summary>
        /// Disables the whole window so no further input is taken while the request is pending;
        /// WakeUp enables it again.
        /// </summary>
        public void MakeRequest(RequestId request)
        {
            Request.Make(request);
            IsEnabled = false;
        }

        /// <summary>
        /// Restores a minimized window, focuses it and re-enables input after MakeRequest disabled
        /// it; the Topmost toggle brings it to the front.
        /// </summary>
        public void WakeUp()
        {
            BringIntoView();
            Activate();
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            IsEnabled = true;
            Topmost = true;
            Topmost = false;

        }

        /// <summary>
        /// Relabels grid columns by field key and button tooltips in the current language.
        /// </summary>
        public void SetLanguageInfo(bool recargar)
        {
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
            // Rebuilding the visibility combo keeps the selection: SelectedValue is the 1-based
            // Id, so the index is Id minus one, e.g. the obsolete-objects option has Id 4 and is
            // reselected at index 3. This branch needs an item to be selected.
            if (recargar)
            {
                int d = Convert.ToInt32(cmbVisibility.SelectedValue.ToString());
                CargarCombo(d - 1);
                cargarComboFabricantes();
            }
            logoIxvirio.ToolTip = Conversion.Idioma("Más Información");
        }



        /// <summary>
        /// Acts only when no double click was flagged and exactly one record is selected; with zero
        /// or several selected, nothing changes apart from clearing the flag.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            if (!doubleClick)
            {
                if (grdArchivos.SelectedItems.Count() == 1)
                {
                    var dataRecord = grdArchivos.SelectedItems.Records[0] as DataRecord;
                    // The field layout key tells a top-level item row apart from a sub-item row;
                    // any other layout clears the detail panel.
                    if (dataRecord.FieldLayout.Key.ToString() == "ManageItems")
                    {
                        mostrarBanda();
                        // The record needs more than eight cells and a non-empty Version other
                        // than NONUBE, compared case-insensitively. The lookup key joins version
                        // and type, e.g. version "3" and type "A" give "3_A", and is searched in
                        // both versionActualizar and versionActualizarParametros.
                        if (dataRecord.Cells.Count > 8 && dataRecord.Cells["Version"].Value != null && !string.IsNullOrEmpty(dataRecord.Cells["Version"].Value.ToString()) && dataRecord.Cells["Version"].Value.ToString().ToUpper() != "NONUBE" && (versionActualizar.Contains(dataRecord.Cells["Version"].Value.ToString() + "_" + dataRecord.Cells["Type"].Value.ToString()) || versionActualizarParametros.Contains(dataRecord.Cells["Version"].Value.ToString() + "_" + dataRecord.Cells["Type"].Value.ToString())))
                        {
                            // Only when App._esAutorizado is true is the update button shown and
                            // enabled.
                            if (App._esAutorizado)
                            {
                                btnActualizar.Visibility = Visibility.Visible;
                                btnActualizar.IsEnabled = true;
                            }
                            else
                            {
                                btnActualizar.Visibility = Visibility.Hidden;
                                btnActualizar.IsEnabled = false;
                            }
                            // The 63-unit bottom margin leaves room for the update button under
                            // the types grid.
                            grdTipos.Margin = new Thickness(10, 5, 20, 63);
                        }
                        PintarCeldas(dataRecord);
                    }
                    else if (dataRecord.FieldLayout.Key.ToString() == "ManageItemsSub")
                    {
                        // Sub-item rows match on the version alone and only against
                        // versionActualizar.
                        if (dataRecord.Cells.Count > 8 && dataRecord.Cells["Version"].Value != null && !string.IsNullOrEmpty(dataRecord.Cells["Version"].Value.ToString()) && dataRecord.Cells["Version"].Value.ToString().ToUpper() != "NONUBE" && versionActualizar.Contains(dataRecord.Cells["Version"].Value.ToString()))
                        {
                            if (App._esAutorizado)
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

                        PintarCeldas(dataRecord);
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
            // Reset after every tick so the next click starts from single-click handling.
            doubleClick = false;
        }


        /// <summary>
        /// Runs through Dispatcher.Invoke so it can be called from a thread other than the UI
        /// thread; it collapses the auxiliary column to zero width and empties the types and
        /// details grids.
        /// </summary>
        public void limpiar()
        {
            Dispatcher.Invoke(() =>
            {
                columnAuxiliar.Width = new GridLength(0, GridUnitType.Star);
                grdTipos.DataSource = null;
                grdTipos.ActiveRecord = null;
                imagen.Visibility = Visibility.Hidden;
                grdDetalles.DataSource = null;
            });
        }

        /// <summary>
        /// selectedIndex is zero-based and is applied after the list is rebound.
        /// </summary>
        private void CargarCombo(int selectedIndex)
        {
            // Builds a two-column table of Id and localized name that the combo binds through
            // DisplayMemberPath and SelectedValuePath.
            var dtPA = new System.Data.DataTable();

            var id = new System.Data.DataColumn("Id", typeof(int));
            var datosFicha = new System.Data.DataColumn("Name", typeof(string));
            dtPA.Columns.AddRange(new System.Data.DataColumn[] { id, datosFicha });

            List<string> datosNombre = new List<string>();
            datosNombre.AddRange(new[]{
                Conversion.Idioma("Ver todos"),
                Conversion.Idioma("Ver solo objetos nube"),
                Conversion.Idioma("Ver solo objetos desactualizados"),
                Conversion.Idioma("Ver solo objetos obsoletos") ,
                Conversion.Idioma("Ver solo objetos no nube")
            });

            for (int i = 0; i < datosNombre.Count; i++)
            {
                var row = dtPA.NewRow();
                // Ids run from 1 to 5, one above each row's index, which SetLanguageInfo relies on
                // when it reselects an option.
                row[0] = i + 1;
                row[1] = Conversion.Idioma(datosNombre[i]);
                dtPA.Rows.Add(row);
            }

            cmbVisibility.ItemsSource = dtPA.DefaultView;
            cmbVisibility.DisplayMemberPath = dtPA.Columns["Name"].ToString();
            cmbVisibility.SelectedValuePath = dtPA.Columns["Id"].ToString();
            cmbVisibility.SelectedIndex = selectedIndex;
            EditarTamanoCombo(cmbVisibility);
        }

        public void InicializarDatos()
        {

            if (btnActualizarTodos != null)
            {
                btnActualizarTodos.IsEnabled = false;
            }
            else if (cmbVisibility != null)
            {
                cmbVisibility.IsEnabled = false;
            }
            // The second OrderBy is a stable sort, so rows end up ordered by Family with ties kept
            // in Type order, e.g. (B,x),(A,z),(A,y) becomes (A,y),(A,z),(B,x).
            grdArchivos.DataSource = manageItems.OrderBy(elem => elem.Type).OrderBy(elem => elem.Family);
            // grdArchivos2 gets an empty list when there are no items and otherwise only the first
            // item.
            grdArchivos2.DataSource = new List<ManageItems>();
            if (manageItems.Count > 0)
            {
                grdArchivos2.DataSource = new List<ManageItems>() { manageItems.FirstOrDefault() };
            }

            // Expansion runs after binding because it walks the records the grid has just created.
            expandAllWithNoChild(grdArchivos);
            resetearMedidasGrid();
            cargarComboFabricantes();
        }

        /// <summary>
        /// Gathers distinct non-null manufacturer ids from items and their sub-items, looks each
        /// one up and keeps the first match. It then loads their images, appends the view-all entry
        /// and binds the list sorted by name.
        /// </summary>
        private void cargarComboFabricantes()
        {
            manufacturers.Clear();
            cmbFabricante.ItemsSource = null;
            List<string> idsMuestra = new List<string>();
            foreach (var manageItem in manageItems)
            {
                if (manageItem.IdManufacturer != null && !idsMuestra.Contains(manageItem.IdManufacturer))
                {
                    idsMuestra.Add(manageItem.IdManufacturer);
                }

                foreach (var manageItemSub in manageItem.SubItems)
                {
                    if (manageItemSub.IdManufacturer != null && !idsMuestra.Contains(manageItemSub.IdManufacturer))
                    {
                        idsMuestra.Add(manageItemSub.IdManufacturer);
                    }
                }
            }

            foreach (var item in idsMuestra)
            {
                Guid id = Guid.Empty;
                // Ids that do not parse as a Guid, or parse to Guid.Empty, are skipped without a
                // lookup.
                if (Guid.TryParse(item, out id) && id != Guid.Empty)
                {
                    List<ManageManufacturer> manuf = new List<ManageManufacturer>();
                    cManageManufacturer.Select(out manuf, id, false, true);
                    if (manuf != null && manuf.Count > 0)
                    {
                        manufacturers.Add(manuf[0]);
                    }
                }
            }

            if (manufacturers.Count > 0)
            {
                manufacturers = cManageManufacturer.GetImagesManufacturer(manufacturers);
            }

            //añadimos la opción de ver todos los manufacturers
            manufacturers.Add(cManageManufacturer.createManufacturerViewAll());
            // Because the view-all entry was just added, this count is at least one whenever this
            // line runs.
            if (manufacturers.Count > 0)
            {
                cmbFabricante.ItemsSource = manufacturers.OrderBy(m => m.Name);

                // The list holds new instances, so the earlier choice is restored by matching its
                // Id; with no prior choice, the entry whose Id is Guid.Empty is selected, if there
                // is one.
                if (cmbFabricante.SelectedItem != null)
                {
                    Guid idSeleccion = (cmbFabricante.SelectedItem as ManageManufacturer).Id;
                    cmbFabricante.SelectedItem = null;
                    SeleccionarComboManufacturer(idSeleccion);
                }
                else if (cmbFabricante.SelectedItem == null)
                {
                    SeleccionarComboManufacturer(Guid.Empty);
                }
            }

        }

        /// <summary>
        /// Selects the first entry whose Id equals idSeleccion; if none matches, the selection is
        /// left as it is.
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
        /// The parameter shadows the field of the same name. Cell 12 is read by position, and only
        /// a value whose exact type is List&lt;ManageItemsSub&gt; and that is empty causes the
        /// record to be expanded.
        /// </summary>
        public void expandAllWithNoChild(XamDataGrid grdArchivos)
        {
            foreach (DataRecord item in grdArchivos.Records)
            {
                if (item.Cells.Count > 12 && item.Cells[12].Value != null && item.Cells[12].Value.GetType() == typeof(List<ManageItemsSub>))
                {
                    List<ManageItemsSub> manageItemSubs = item.Cells[12].Value as List<ManageItemsSub>;
                    if (manageItemSubs.Count == 0)
                    {
                        item.IsExpanded = true;
                    }
                }
            }
        }
        /// <summary>
        /// Groups an element by level name, room name and room id. A match increments its Cantidad
        /// and appends the element id, otherwise a new entry with count 1 is added. Two elements in
        /// one room give a single entry with Cantidad 2 and both ids. The list passed in is
        /// modified and returned.
        /// </summary>
        private List<ManageIndividualItems> setFamilyItemIndividual(string levelName, string roomName, int idRoom, ElementId uniqueId, List<ManageIndividualItems> manageIndividualItems)
        {
            bool existe = false;
            foreach (var manageIndividualItem in manageIndividualItems)
            {
                if (manageIndividualItem.LevelName == levelName && manageIndividualItem.RoomName == roomName && manageIndividualItem.IdRoom == idRoom)
                {
                    existe = true;
                    manageIndividualItem.Cantidad++;
                    manageIndividualItem.UniqueId.Add(uniqueId);
                    break;
                }
            }

            if (!existe)
            {
                var manageIndividualItem = new ManageIndividualItems()
                {
                    Cantidad = 1,
                    IdRoom = idRoom,
                    LevelName = levelName,
                    RoomName = roomName,
                    UniqueId = new List<ElementId>() { uniqueId }
                };
                manageIndividualItems.Add(manageIndividualItem);
            }
            return manageIndividualItems;
        }

        /// <summary>
        /// Casts a one-unit line from the point along +X and asks only for the segments inside the
        /// solid. If the point is inside, an inside segment starts at it, so a segment end within
        /// 0.000001 of the point means inside. From an outside point any inside segment starts
        /// farther along, so the result is false.
        /// </summary>
        public static bool IsPointInSolid(Solid solid, XYZ point)
        {
            SolidCurveIntersectionOptions scio = new SolidCurveIntersectionOptions
            {
                ResultType = SolidCurveIntersectionMode.CurveSegmentsInside
            };
            Line line = Line.CreateBound(point, point + XYZ.BasisX);
            double tol = 0.000001;

            SolidCurveIntersection intersection = solid.IntersectWithCurve(line, scio);

            for (int i = 0; i < intersection.SegmentCount; i++)
            {
                Curve segment = intersection.GetCurveSegment(i);
                if (point.IsAlmostEqualTo(segment.GetEndPoint(0), tol) || point.IsAlmostEqualTo(segment.GetEndPoint(1), tol))
                    return true;
            }
            return false;
        }

    }
}
