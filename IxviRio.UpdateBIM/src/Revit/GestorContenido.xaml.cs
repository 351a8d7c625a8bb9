/*
 * Code-behind for the Revit add-in window that browses a content library: a tree of classes
 * (`treeNiveles`), a grid of families (`grdArchivos`), a grid of types (`grdTipos`) and a
 * manufacturer combo. The constructor stores the Revit `UIApplication` and the `gestor` flag, and
 * `Window_Loaded` does the real setup: it creates the `Request`, reads the user, fills the
 * manufacturer combo, applies the layout for the chosen mode, translates the captions and
 * configures the tag filter. The manufacturer is chosen by a fallback chain: an explicit id, then
 * the last id saved in the registry, then a manufacturer whose Name equals the user's email.
 * `MakeRequest` disables the whole window, and `WakeUp` re-enables it and brings it to the front.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Core.Model;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Collections.Generic;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Interop;
using Infragistics.Controls.Editors;
using Infragistics.Collections;
using Infragistics;

namespace IxviRio.UpdateBIM.Revit
{
    public partial class GestorContenido : System.Windows.Window
    {
        //***********REVIT VARIABLES**************
        readonly UIApplication uiapp;
        /// <summary>
        /// Backing field of the `Request` property. It stays null until `Window_Loaded` assigns it,
        /// so `MakeRequest` relies on the window having loaded first.
        /// </summary>
        Request m_request;

        //***************************************

        System.Data.DataTable dtNiveles = new System.Data.DataTable();
        System.Windows.Data.CollectionView cv;
        List<Guid> idClases = new List<Guid>();
        List<Guid> idsClaseFiltro = new List<Guid>();
        List<Guid> idClasesAux = new List<Guid>();
        List<string> texts = new List<string>();
        List<ManageManufacturer> manageManufacturers = new List<ManageManufacturer>();
        List<ManageFamilyItem> manageFamilyItems = new List<ManageFamilyItem>();
        private bool recargarSeleccion = true;
        public ManageFamilyItem manageFamilyItemComunicacion = new ManageFamilyItem();
        public ManageFamilyTypes manageFamilyTypesComunicacion = new ManageFamilyTypes();
        public ManageFamilyClass manageFamilyClassComunicacion = new ManageFamilyClass();
        public List<ManageFamilyItem> manageFamilyItemsComunicacion = new List<ManageFamilyItem>();

        Nivel currentNodeNivel;
        Guid idItem = Guid.Empty;
        private Guid idClase = Guid.Empty;

        List<Guid> favouriteFamilies = new List<Guid>();

        bool limpiarFiltros = false;
        private string ordenItems = "Nombre";

        public bool gestor;
        bool edicionClase = false;
        bool canceled; // this variable defines whether the UI is canceled

        /// <summary>
        /// Set in the constructor from Revit's version string via `Convert.ToUInt16`, so a string
        /// such as "2022" becomes 2022. A non-numeric string would throw `FormatException` there.
        /// </summary>
        readonly int versionNumber;

        public bool cargaDirecta = false;
        public bool recargar = false;
        bool mantenerSeleccioin = false;
        private bool tiposExpandido = false;
        private bool anyadirParametro = false;
        private bool filtrado = false;
        private bool recargaDatosFiltrado = false;

        XamComboEditor cmbGrupoParametros;
        XamComboEditor cmbParametros;

        List<string> lstgruposParametros = new List<string>();
        List<ParameterManufacturer> lstParametrosManufacturer = new List<ParameterManufacturer>();

        public string nameFile = string.Empty;
        public string ruta_grupo = string.Empty;

        // Inserción de varios tipos a la vez (tipos del txt, FrmInfoFamiliaTxt): la familia, los
        // tipos elegidos y el aviso a FamilyInteractions para no pedir la colocación de cada uno.
        public static bool insertarMultiplesTipos = false;
        /// <summary>
        /// Static rather than per-instance, so these values are shared by every `GestorContenido`
        /// and by any other code that reads them without a window reference.
        /// </summary>
        public static Guid idItemaInsertar = Guid.Empty;
        public static List<string> listaTiposaInsertar = new List<string>();

        public Document document;

        /// <summary>
        /// Field initializer that runs before the constructor body and reads the access token from
        /// the registry once per window. `SelectManufacturer` later fills in `id_manufacturer` on
        /// this same object.
        /// </summary>
        private Core.Model.Repositories.Parameters parameters = new Core.Model.Repositories.Parameters
        {
            accessToken = AppCore.GetValorRegistroString("SOFTWARE\\IXVIRIO\\UpdateBIM", "accessToken")
        };

        public GestorContenido(UIApplication uiapp, bool gestor)
        {
            InitializeComponent();
            this.uiapp = uiapp;
            this.gestor = gestor;
            // Static flag copied from the `gestor` argument, so it reflects the mode of the most
            // recently constructed window.
            GestorContenido.FormularioGestorAbierto = gestor;
            // `VersionNumber` is a string, hence the conversion. `UInt16` caps the accepted value
            // at 65535.
            this.versionNumber = Convert.ToUInt16(uiapp.Application.VersionNumber);
            btnConsultarTiposTxt.Visibility = Visibility.Collapsed;
            btnParametros.Visibility = Visibility.Collapsed;

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Created here rather than in the constructor, which is why `Request` is null before
            // the window loads.
            this.Request = new Request();
            // Must run before `cargarComboFabricante` and `ChangeFormGestor`, because both compare
            // manufacturer names against this email.
            GestorContenido.email = AppCore.getUser();
            // `Guid.Empty` means no preferred manufacturer, so the combo falls back to the
            // registry value and then to the email match.
            cargarComboFabricante(Guid.Empty);
            ChangeFormGestor(gestor);
            Colapsar(false);
            treeNiveles.Focus();
            traduccionesContent();
            this.btnParametros.Visibility = Visibility.Hidden;
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            // Setting `Topmost` on and immediately off pulls the window in front of Revit without
            // pinning it above other windows.
            this.Topmost = true;
            this.Topmost = false;
            btnConsultarTiposTxt.Visibility = Visibility.Collapsed;

            // The registry-derived setting is compared as the string "1". Any other value, null
            // included, selects the "insert all types" icon and tooltip.
            if (AppCore.insertOnlySelectedType == "1")
            {
                Image imagen = new Image();
                AppCore appCore = new AppCore();
                imagen.Source = appCore.LoadImageResource("Resources.InsertarSoloTipoSeleccionado.png");
                this.btnInsertarSoloTipoSeleccionado.Content = imagen;
                this.btnInsertarSoloTipoSeleccionado.ToolTip = Core.Conversion.Idioma("Insertar solo el tipo seleccionado");



            }
            else
            {
                Image imagen = new Image();
                AppCore appCore = new AppCore();
                imagen.Source = appCore.LoadImageResource("Resources.InsertarTodosTipos.png");
                this.btnInsertarSoloTipoSeleccionado.Content = imagen;
                this.btnInsertarSoloTipoSeleccionado.ToolTip = Core.Conversion.Idioma("Insertar todos los tipos");
            }

            // Adds a single `Contains` condition, so text typed into the tags combo matches
            // anywhere inside a tag rather than only at its start.
            ComboItemFilter filterCmb = new ComboItemFilter();
            filterCmb.LogicalOperator = LogicalOperator.And;
            IFilterCondition condition;
            condition = new ComparisonCondition() { Operator = ComparisonOperator.Contains };
            filterCmb.Conditions.Add(condition);
            comboTags.ItemFilters.Add(filterCmb);
        }

        /// <summary>
        /// Loads the tags of one manufacturer into `comboTags`. `ItemsSource` is replaced only when
        /// `SelectManufacturerTags` returns true; otherwise the previously shown tags stay.
        /// </summary>
        void cargarTagsManufacturer(Guid idFabricante)
        {

            List<ManageTag> manageTagsManufacturer = new List<ManageTag>();
            if (cManageTagsManufacturer.SelectManufacturerTags(out manageTagsManufacturer, idFabricante.ToString())) { comboTags.ItemsSource = manageTagsManufacturer; }

        }


        /// <summary>
        /// Re-applies all translated captions and tooltips, then refreshes the object count. When a
        /// manufacturer is selected, it reloads the combo keeping that same manufacturer and
        /// reveals the publish and direct-load buttons for it.
        /// </summary>
        void traduccionesContent()
        {
            lblFabricante.Content = Core.Conversion.Idioma("Fabricante") + ":";
            txtFiltro.NullText = Core.Conversion.Idioma("Filtro");
            lblMisDocumentos.Content = Core.Conversion.Idioma("Mis Documentos");
            // Indexes the first field layout's first two fields directly, so the grid must define
            // at least two fields in its first layout.
            grdTipos.FieldLayouts[0].Fields[0].Label = Core.Conversion.Idioma("Imagen");
            grdTipos.FieldLayouts[0].Fields[1].Label = Core.Conversion.Idioma("Tipo");
            carpetasTab.Header = Core.Conversion.Idioma("Carpetas");
            parametrosTab.Header = Core.Conversion.Idioma("Parámetros");
            CreateTooltips();
            this.numeroObjetosVista();
            // Uses `GetType() ==` rather than `is`, so only an exact `ManageManufacturer`, not a
            // subclass, passes the check.
            if (this.cmbFabricante.SelectedItem != null && this.cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer))
            {
                recargarSeleccion = false;
                // `ItemsSource` is already set and `cambioForm` defaults to false, so the list is
                // not rebuilt. The call only re-runs the id lookup and reselects the same item.
                cargarComboFabricante((cmbFabricante.SelectedItem as ManageManufacturer).Id);
                if (this.cmbFabricante.SelectedItem != null && this.cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer))
                {
                    ManageManufacturer fabricante = this.cmbFabricante.SelectedItem as ManageManufacturer;
                    // The text comparison is case-insensitive through `ToUpper`, so "False" and
                    // "FALSE" both reveal the buttons. A null value leaves the buttons' visibility
                    // untouched.
                    if (fabricante.IsFreeRateMB != null && fabricante.IsFreeRateMB.ToUpper() == "FALSE")
                    {
                        this.btnCargaDirecta.Visibility = Visibility.Visible;
                        this.btnCargaDirecta.IsEnabled = true;
                        this.btnPublicar.Visibility = Visibility.Visible;
                        this.btnPublicar.IsEnabled = true;
                    }

                }
            }
        }
        public Request Request
        {
            get
            {
                return this.m_request;
            }
            private set
            {
                this.m_request = value;
            }
        }
        /// <summary>
        /// Hands the request id to `Request.Make` and greys out the whole window. It stays disabled
        /// until `WakeUp` sets `IsEnabled` back to true.
        /// </summary>
        public void MakeRequest(RequestId request)
        {
            this.Request.Make(request);
            this.IsEnabled = false;
        }

        /// <summary>
        /// Restores the window from minimized, re-enables it after `MakeRequest`, and uses the same
        /// `Topmost` toggle as `Window_Loaded` to bring it forward.
        /// </summary>
        public void WakeUp()
        {
            this.BringIntoView();
            Activate();
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }

            this.IsEnabled = true;

            this.Topmost = true;
            this.Topmost = false;
        }
        private void CreateTooltips()
        {
            logoIxvirio.ToolTip = Core.Conversion.Idioma("Más Información");
            btnClasePrincipal.ToolTip = Core.Conversion.Idioma("Nueva clase principal");
            btnClase.ToolTip = Core.Conversion.Idioma("Nueva clase");
            btnEditarClase.ToolTip = Core.Conversion.Idioma("Editar clase seleccionada");
            btnBorrarClase.ToolTip = Core.Conversion.Idioma("Borrar clase seleccionada");
            btnMinimizar.ToolTip = Core.Conversion.Idioma("Minimizar");
            btnMaximizar.ToolTip = Core.Conversion.Idioma("Maximizar");
            btnCerrar.ToolTip = Core.Conversion.Idioma("Cerrar");
            if (!gestor)
            {
                btnNuevo.ToolTip = Core.Conversion.Idioma("Cambia el idioma de esta librería.");
            }
            btnGroup.ToolTip = Core.Conversion.Idioma("Añade grupos a la nube");
            btnItem.ToolTip = Core.Conversion.Idioma("Nueva familia");
            btnEditarItem.ToolTip = Core.Conversion.Idioma("Edita familia seleccionada");
            btnBorrarItem.ToolTip = Core.Conversion.Idioma("Elimina familia seleccionada");
            btnColapsar.ToolTip = Core.Conversion.Idioma("Despliega arbol de clases");
            btnPublicar.ToolTip = Core.Conversion.Idioma("Publica las familias para hacerlas accesibles a todo el mundo");
            btnCargaDirecta.ToolTip = Core.Conversion.Idioma("Carga todos los .rfa y .rvt dentro de un directorio");
            btnOrden.ToolTip = Core.Conversion.Idioma("Ordenar por fecha");
            btnDescarga.ToolTip = Core.Conversion.Idioma("Descargar todos los objetos de la librería.");
            btnTags.ToolTip = Core.Conversion.Idioma("Filtrar por Etiquetas");
            btnMasInfoFamilia.ToolTip = Core.Conversion.Idioma("Más Información");
            btnConsultarTiposTxt.ToolTip = Core.Conversion.Idioma("Consultar tipos de un archivo txt");

            if (AppCore.insertOnlySelectedType == "1")
            {
                this.btnInsertarSoloTipoSeleccionado.ToolTip = Core.Conversion.Idioma("Insertar solo el tipo seleccionado");
            }
            else
            {
                this.btnInsertarSoloTipoSeleccionado.ToolTip = Core.Conversion.Idioma("Insertar todos los tipos");
            }
            btnExpandirTipos.ToolTip = Core.Conversion.Idioma("Información de tipos, parámetros y documentos");
            // A first column of 300 star is the expanded-tree width that `ChangeFormGestor` also
            // tests. In that state the default "expand" tooltip is replaced by the "collapse" one.
            if (grdPrincipal.ColumnDefinitions[0].Width == new GridLength(300, GridUnitType.Star))
            {
                btnColapsar.ToolTip = Core.Conversion.Idioma("Colapsa arbol de clases");
            }

        }
        /// <summary>
        /// This method changes de form initial state
        /// </summary>
        /// <param name="gestor"></param>
        internal void ChangeFormGestor(bool gestor)
        {
            // Every editing button starts disabled, and each is enabled below only when the
            // current tree and grid selection allow it, so calling this again resets stale states.
            btnClase.IsEnabled = false;
            btnItem.IsEnabled = false;
            btnGroup.IsEnabled = false;
            btnBorrarItem.IsEnabled = false;
            btnEditarItem.IsEnabled = false;
            lblCantidad.Content = string.Empty;
            // In non-gestor mode the editing buttons are hidden rather than collapsed, so they
            // keep their layout space. The auxiliary row drops to 0 px, against 50 px in gestor
            // mode.
            if (!gestor)
            {
                this.btnBorrarItem.Visibility = Visibility.Hidden;
                this.btnEditarItem.Visibility = Visibility.Hidden;
                this.btnClase.Visibility = Visibility.Hidden;
                btnItem.Visibility = Visibility.Hidden;
                btnGroup.Visibility = Visibility.Hidden;
                rowAuxiliar.Height = new System.Windows.GridLength(0, GridUnitType.Pixel);
                this.cmbFabricante.Visibility = Visibility.Visible;
                this.lblFabricante.Visibility = Visibility.Visible;
                this.lblMisDocumentos.Visibility = Visibility.Hidden;
                this.btnDescarga.Visibility = Visibility.Hidden;


            }
            else
            {
                this.btnBorrarItem.Visibility = Visibility.Visible;
                this.btnEditarItem.Visibility = Visibility.Visible;
                this.btnClasePrincipal.IsEnabled = true;
                this.btnClase.Visibility = Visibility.Visible;
                btnItem.Visibility = Visibility.Visible;
                btnNuevo.Visibility = Visibility.Hidden;
                btnGroup.Visibility = Visibility.Visible;
                rowAuxiliar.Height = new System.Windows.GridLength(50, GridUnitType.Pixel);
                // For non-admin users, this selects the combo row whose manufacturer Name equals
                // the user's email. `pos` counts rows in step with the loop, so `SelectedIndex`
                // points at the matching row; if none matches, the selection is left as it was.
                if (!cManageManufacturer.IsUserAdmin(""))
                {
                    this.cmbFabricante.Visibility = Visibility.Visible;
                    this.lblFabricante.Visibility = Visibility.Visible;
                    int pos = 0;
                    foreach (ComboRow combo in this.cmbFabricante.Items)
                    {
                        if (((ManageManufacturer)combo.Data).Name.Equals(email))
                        {
                            this.cmbFabricante.SelectedIndex = pos;
                            break;
                        }
                        pos++;
                    }

                }
                if (this.cmbFabricante.SelectedItem != null)
                {
                    ManageManufacturer fabricante = this.cmbFabricante.SelectedItem as ManageManufacturer;
                    EditCantidadMB(fabricante, false);

                }
                // Class buttons are enabled only for an active tree item that is exactly a `Nivel`
                // with a non-empty Id.
                if (treeNiveles.ActiveDataItem != null && treeNiveles.ActiveDataItem.GetType() == typeof(Nivel) && (treeNiveles.ActiveDataItem as Nivel).Id != Guid.Empty)
                {
                    btnClase.IsEnabled = true;

                    btnEditarClase.IsEnabled = true;
                    btnBorrarClase.IsEnabled = true;
                    btnItem.IsEnabled = true;
                    btnGroup.IsEnabled = true;

                }
                // Edit and delete for families require exactly one selected grid item. Zero or
                // several selected items leave both buttons disabled.
                if (grdArchivos.SelectedItems != null && grdArchivos.SelectedItems.Cast<Infragistics.Windows.Selection.ISelectableItem>().Count() == 1)
                {
                    //activa botones si hay una familia seleccionada
                    btnBorrarItem.IsEnabled = true;
                    btnEditarItem.IsEnabled = true;

                }
            }

            numeroObjetosVista();

            // Passes false to `Colapsar` when the first column is at 300 star and true otherwise,
            // re-applying the current tree width state after the layout change.
            if (grdPrincipal.ColumnDefinitions[0].Width == new GridLength(300, GridUnitType.Star))
            {
                Colapsar(false);
            }
            else
            {
                Colapsar(true);
            }
        }


        /// <summary>
        /// Loads all manufacturers into the combo and picks one. For example, with `guid` empty and
        /// a registry id that is not in the list, `SelectManufacturer` returns false, so the first
        /// manufacturer whose Name equals the email is chosen if one exists; if not, nothing is
        /// selected.
        /// </summary>
        private void cargarComboFabricante(Guid guid, bool cambioForm = false)
        {
            // `new Guid()` is equal to `Guid.Empty`. If the returned list is empty, nothing below
            // runs and the combo keeps its previous contents.
            cManageManufacturer.Select(out manageManufacturers, new Guid(), gestor, false);
            if (manageManufacturers.Count > 0)
            {
                manageManufacturers = cManageManufacturer.GetImagesManufacturer(manageManufacturers); //images of manufacturers
                bool fabricanteEncontrado = false;
                if (!gestor)
                {
                    // Added before the sort below, so in non-gestor mode the favourites entry
                    // appears among the manufacturers in name order.
                    ManageManufacturer manufacturerFavourites = cManageManufacturer.createManufacturerFavourite();
                    manageManufacturers.Add(manufacturerFavourites);
                }
                // The non-short-circuit `|` evaluates both operands. The result is the same as
                // `||` here: the source is replaced only on the first load or when `cambioForm` is
                // true.
                if (cmbFabricante.ItemsSource == null | cambioForm)
                {
                    cmbFabricante.ItemsSource = manageManufacturers.OrderBy(man => man.Name);
                }

                fabricanteEncontrado = false;

                if (guid != Guid.Empty)
                {
                    fabricanteEncontrado = SelectManufacturer(guid);
                }
                if (guid == Guid.Empty || !fabricanteEncontrado)
                {
                    //select last manufacturer in registry
                    string idUltimoFabricante = Core.AppCore.GetValorRegistroString("SOFTWARE\\IXVIRIO\\UpdateBIM", "idUltimoFabricante");
                    // `TryParse` reuses the `guid` parameter as its output, so an unparsable
                    // registry string skips this lookup and leaves `guid` at `Guid.Empty`.
                    if (!string.IsNullOrEmpty(idUltimoFabricante) && Guid.TryParse(idUltimoFabricante, out guid))
                    {
                        fabricanteEncontrado = SelectManufacturer(guid);
                    }
                    //if there isn't any or it does not exist, try to locate his/her own manufacturer
                    if (!string.IsNullOrEmpty(email) && !fabricanteEncontrado)
                    {
                        // If several manufacturers share the email as their Name, the first in
                        // list order is used.
                        List<ManageManufacturer> manufacturersWithMail = manageManufacturers.Where(e => e.Name == email).ToList();
                        if (manufacturersWithMail.Count > 0)
                        {
                            guid = manufacturersWithMail[0].Id;
                            fabricanteEncontrado = SelectManufacturer(guid);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Linear scan of the combo's current source, comparing ids. On a match it also stores the
        /// id into `parameters.id_manufacturer`; on no match it returns false and changes neither
        /// the selection nor `parameters`.
        /// </summary>
        private bool SelectManufacturer(Guid guid)
        {
            bool manufacturerFound = false;
            // Each entry of `ItemsSource` is cast to `ManageManufacturer`, so the source must hold
            // only that type.
            foreach (ManageManufacturer item in cmbFabricante.ItemsSource)
            {
                if (item.Id == guid)
                {
                    parameters.id_manufacturer = guid;
                    cmbFabricante.SelectedItem = item;
                    manufacturerFound = true;
                    break;
                }
            }
            return manufacturerFound;
        }


        /// <summary>
        /// Win32 window functions from user32, declared for interop with native window handles such
        /// as Revit's main window.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("User32")]
        private static extern IntPtr GetWindow(IntPtr hWnd, uint wCmd);

        [DllImport("User32", CharSet = CharSet.Auto)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder title, int size);

        [DllImport("User32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetWindowTextLength(IntPtr hWnd);



        /// <summary>
        /// Static, so the user email read in `Window_Loaded` is shared by every instance of this
        /// window.
        /// </summary>
        private static string email;

        public static bool FormularioGestorAbierto = false;

        double previousWidth = 0;

        double previousHeight = 0;
    }
}
