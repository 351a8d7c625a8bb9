/*
 * A Revit window for browsing manufacturers' content (a class tree, families and their types) and,
 * in manager mode, for editing it. The constructor stores the Revit application, the manager flag
 * and the Revit version number. On load, Window_Loaded fills the manufacturer combo through
 * cargarComboFabricante, which selects a manufacturer through SelectManufacturer. It then applies
 * the manager or browse layout with ChangeFormGestor and translates the labels and tooltips.
 * MakeRequest disables the window after passing a request on, and WakeUp enables it again and
 * brings it back to the front.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using Microsoft.Win32;
using RestSharp;
using Infragistics.Controls.Editors;
using Infragistics.Collections;
using Infragistics.Controls.Menus;
using Infragistics.Controls.Primitives;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Selection;
using Infragistics.Windows;
using Infragistics.Windows.Editors;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Manage.Model;
using Autodesk.Revit.DB.Structure;
using System.Security.Policy;
using Autodesk.Revit.UI;
using Infragistics.Windows.Editors.Events;
using IxviRio.UpdateBIM.Core.Model.FileModel;
using System.Security.Cryptography;
using IxviRio.UpdateBIM.Core.Model;

namespace IxviRio.UpdateBIM.Revit
{
    public partial class GestorContenido : Window
    {
        #region "WinapI"
        /// <summary>
        /// Native user32 window functions, declared for finding, showing and raising other
        /// top-level windows by handle.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        static extern IntPtr GetWindow(IntPtr hWnd, uint wCmd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder title, int size);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern int GetWindowTextLength(IntPtr hWnd);
        #endregion

        #region Variables
        /// <summary>
        /// Revit application received in the constructor; readonly, so it stays fixed for the life
        /// of the window.
        /// </summary>
        private readonly UIApplication uiapp;
        /// <summary>
        /// Backing field of the Request property, created fresh in Window_Loaded.
        /// </summary>
        private Request m_request;
        private CollectionView cv;
        private Infragistics.Controls.Editors.XamComboEditor cmbGrupoParametros;
        private Infragistics.Controls.Editors.XamComboEditor cmbParametros;
        List<ManageManufacturer> manageManufacturers = new List<ManageManufacturer>();
        List<ManageFamilyItem> manageFamilyItems = new List<ManageFamilyItem>();
        DataTable dtNiveles = new DataTable();
        List<Guid> idClases = new List<Guid>();
        private readonly List<Guid> idsClaseFiltro = new List<Guid>();
        private readonly List<Guid> idClasesAux = new List<Guid>();
        private readonly List<string> texts = new List<string>();
        private Nivel currentNodeNivel = null;
        /// <summary>
        /// The flags below hold UI state that the class's event handlers use between calls.
        /// </summary>
        private bool limpiarFiltros = false;
        public bool gestor = false;
        private bool edicionClase = false;
        /// <summary>
        /// Set to false by traduccionesContent just before it reloads the manufacturer combo.
        /// </summary>
        private bool recargarSeleccion = true;
        private bool canceled = false;
        /// <summary>
        /// Revit major version parsed in the constructor; readonly, so it cannot change after
        /// construction.
        /// </summary>
        private readonly int versionNumber = 0;
        public bool recargar = false;
        public bool cargaDirecta;
        public ManageFamilyItem manageFamilyItemComunicacion = new ManageFamilyItem();

        public ManageFamilyTypes manageFamilyTypesComunicacion = new ManageFamilyTypes();
        public ManageFamilyClass manageFamilyClassComunicacion = new ManageFamilyClass();

        public List<ManageFamilyItem> manageFamilyItemsComunicacion = new List<ManageFamilyItem>();
        private bool mantenerSeleccioin = false;
        private Guid idItem = Guid.Empty;
        private Guid idClase = Guid.Empty;
        private List<Guid> favouriteFamilies = new List<Guid>();
        private bool tiposExpandido = false;

        private string ordenItems = "Nombre";

        private bool filtrado = false;
        private bool recargaDatosFiltrado = false;

        public Autodesk.Revit.DB.Document document;

        List<string> lstgruposParametros = new List<string>();
        List<ParameterManufacturer> lstParametrosManufacturer = new List<ParameterManufacturer>();

        public string nameFile = string.Empty;
        public string ruta_grupo = string.Empty;
        bool anyadirParametro = false;

        /// <summary>
        /// Parameter repository built when the window object is created, using an access token read
        /// from the registry. SelectManufacturer later stores the chosen manufacturer's id in it.
        /// </summary>
        IxviRio.UpdateBIM.Core.Model.Repositories.Parameters parameters = new IxviRio.UpdateBIM.Core.Model.Repositories.Parameters() { accessToken = AppCore.GetValorRegistroString(@"SOFTWARE\IXVIRIO\UpdateBIM", "accessToken") };
        #endregion

        /// <summary>
        /// The manager flag is copied both to the instance field and to FormularioGestorAbierto, so
        /// anything reading either value sees the mode this window was opened in.
        /// </summary>
        public GestorContenido(UIApplication uiapp, bool gestor)
        {
            // InitializeComponent must run first, because the following lines touch controls that
            // it creates.
            InitializeComponent();
            btnConsultarTiposTxt.Visibility = Visibility.Collapsed;
            btnParametros.Visibility = Visibility.Collapsed;
            this.uiapp = uiapp;
            this.gestor = gestor;
            FormularioGestorAbierto = gestor;
            // VersionNumber is a string such as "2022", which converts to 2022. Convert.ToUInt16
            // throws if the text is not a whole number from 0 to 65535.
            versionNumber = Convert.ToUInt16(uiapp.Application.VersionNumber);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A new Request is created on every load, before anything can call MakeRequest.
            Request = new Request();

            // The current user is read here, before the manufacturer combo is loaded, because
            // cargarComboFabricante and ChangeFormGestor both match manufacturers against it by
            // name.
            email = AppCore.getUser();

            // Guid.Empty means no preferred manufacturer, so cargarComboFabricante falls back to
            // the last one stored in the registry and then to the one named after the user.
            cargarComboFabricante(Guid.Empty, false);

            // The layout is chosen only after the combo has items, because in manager mode
            // ChangeFormGestor may pick a manufacturer from those items.
            ChangeFormGestor(gestor);

            Colapsar(false);
            treeNiveles.Focus();

            traduccionesContent();

            btnParametros.Visibility = Visibility.Hidden;

            // Caps the window at the height of a maximized window on the primary screen.
            MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            // Turning Topmost on and straight off raises the window above the others without
            // leaving it pinned on top.
            Topmost = true;
            Topmost = false;
            btnConsultarTiposTxt.Visibility = Visibility.Collapsed;

            // The insert button's image and tooltip reflect the current insert setting: "1" means
            // only the selected type is inserted, and any other value means all types.
            if (AppCore.insertOnlySelectedType == "1")
            {
                var newImage = new Image();
                AppCore appCore = new AppCore();
                newImage.Source = appCore.LoadImageResource("Resources.InsertarSoloTipoSeleccionado.png");
                btnInsertarSoloTipoSeleccionado.Content = newImage;
                btnInsertarSoloTipoSeleccionado.ToolTip = Conversion.Idioma("Insertar solo el tipo seleccionado");
            }
            else
            {
                var newImage = new Image();
                AppCore appCore = new AppCore();
                newImage.Source = appCore.LoadImageResource("Resources.InsertarTodosTipos.png");
                btnInsertarSoloTipoSeleccionado.Content = newImage;
                btnInsertarSoloTipoSeleccionado.ToolTip = Conversion.Idioma("Insertar todos los tipos");
            }

            // The tag combo shows only entries whose text contains what the user types. The And
            // operator joins the filter's conditions, of which there is one here.
            ComboItemFilter itemFilter = new ComboItemFilter();
            itemFilter.LogicalOperator = Infragistics.LogicalOperator.And;
            itemFilter.Conditions.Add(new Infragistics.ComparisonCondition
            {
                Operator = Infragistics.ComparisonOperator.Contains
            });
            comboTags.ItemFilters.Add(itemFilter);
        }

        /// <summary>
        /// Loads the selected manufacturer's tags into the tag combo.
        /// </summary>
        private void cargarTagsManufacturer(Guid idFabricante)
        {
            List<ManageTag> lstTags = new List<ManageTag>();
            bool selected = IxviRio.UpdateBIM.Core.Model.Repositories.cManageTagsManufacturer.SelectManufacturerTags(out lstTags, idFabricante.ToString());
            // When the lookup reports failure, the combo keeps whatever tags it already had
            // instead of being emptied.
            if (selected)
            {
                comboTags.ItemsSource = lstTags;
            }
        }

        /// <summary>
        /// Applies translated texts to labels and tooltips, then refreshes the object count and the
        /// manufacturer combo.
        /// </summary>
        void traduccionesContent()
        {
            lblFabricante.Content = Conversion.Idioma("Fabricante") + ":";
            txtFiltro.NullText = Conversion.Idioma("Filtro");
            lblMisDocumentos.Content = Conversion.Idioma("Mis Documentos");
            // The grid's first field layout is addressed by index: field 0 is the image column and
            // field 1 is the type column.
            this.grdTipos.FieldLayouts[0].Fields[0].Label = Conversion.Idioma("Imagen");
            this.grdTipos.FieldLayouts[0].Fields[1].Label = Conversion.Idioma("Tipo");
            carpetasTab.Header = Conversion.Idioma("Carpetas");
            parametrosTab.Header = Conversion.Idioma("Parámetros");


            CreateTooltips();
            numeroObjetosVista();

            if (cmbFabricante.SelectedItem != null)
            {
                if (cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer))
                {
                    // recargarSeleccion is cleared before the combo is reloaded. The reload passes
                    // the current manufacturer's id, so the same manufacturer is selected again.
                    recargarSeleccion = false;
                    cargarComboFabricante((cmbFabricante.SelectedItem as ManageManufacturer).Id);
                    // The selection is checked again after the reload, because
                    // cargarComboFabricante may have changed or cleared it.
                    if (cmbFabricante.SelectedItem != null)
                    {
                        if (cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer))
                        {
                            ManageManufacturer manageFabricante = cmbFabricante.SelectedItem as ManageManufacturer;
                            // The direct-load and publish buttons are shown and enabled only when
                            // the manufacturer's IsFreeRateMB text equals "FALSE", ignoring case.
                            // A null value or any other text leaves them as they are.
                            if (manageFabricante.IsFreeRateMB != null && manageFabricante.IsFreeRateMB.ToUpper() == "FALSE")
                            {
                                btnCargaDirecta.Visibility = Visibility.Visible;
                                btnCargaDirecta.IsEnabled = true;
                                btnPublicar.Visibility = Visibility.Visible;
                                btnPublicar.IsEnabled = true;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The setter is private, so only this window replaces the request object; Window_Loaded
        /// does so on every load.
        /// </summary>
        public Request Request
        {
            get { return m_request; }
            private set { m_request = value; }
        }
        /// <summary>
        /// Hands the request id to the shared Request object and disables the whole window, which
        /// stays disabled until WakeUp runs.
        /// </summary>
        public void MakeRequest(RequestId request)
        {
            Request.Make(request);
            IsEnabled = false;
        }
        /// <summary>
        /// Counterpart of MakeRequest: it restores a minimized window, re-enables input and raises
        /// the window with the same Topmost toggle used on load.
        /// </summary>
        public void WakeUp()
        {
            BringIntoView();
            Activate();
            if (WindowState == System.Windows.WindowState.Minimized)
            {
                WindowState = System.Windows.WindowState.Normal;
            }
            IsEnabled = true;
            Topmost = true;
            Topmost = false;
        }

        /// <summary>
        /// Sets translated tooltips on the toolbar buttons.
        /// </summary>
        private void CreateTooltips()
        {
            logoIxvirio.ToolTip = Conversion.Idioma("Más Información");
            btnClasePrincipal.ToolTip = Conversion.Idioma("Nueva clase principal");
            btnClase.ToolTip = Conversion.Idioma("Nueva clase");
            btnEditarClase.ToolTip = Conversion.Idioma("Editar clase seleccionada");
            btnBorrarClase.ToolTip = Conversion.Idioma("Borrar clase seleccionada");
            btnMinimizar.ToolTip = Conversion.Idioma("Minimizar");
            btnMaximizar.ToolTip = Conversion.Idioma("Maximizar");
            btnCerrar.ToolTip = Conversion.Idioma("Cerrar");
            // The tooltip for btnNuevo is set only in browse mode, since ChangeFormGestor hides
            // that button in manager mode.
            if (!gestor)
            {
                btnNuevo.ToolTip = Conversion.Idioma("Cambia el idioma de esta librería.");
            }
            btnGroup.ToolTip = Conversion.Idioma("Añade grupos a la nube");

            btnItem.ToolTip = Conversion.Idioma("Nueva familia");
            btnEditarItem.ToolTip = Conversion.Idioma("Edita familia seleccionada");
            btnBorrarItem.ToolTip = Conversion.Idioma("Elimina familia seleccionada");
            btnColapsar.ToolTip = Conversion.Idioma("Despliega arbol de clases");
            btnPublicar.ToolTip = Conversion.Idioma("Publica las familias para hacerlas accesibles a todo el mundo");
            btnCargaDirecta.ToolTip = Conversion.Idioma("Carga todos los .rfa y .rvt dentro de un directorio");
            btnOrden.ToolTip = Conversion.Idioma("Ordenar por fecha");
            btnDescarga.ToolTip = Conversion.Idioma("Descargar todos los objetos de la librería.");
            btnTags.ToolTip = Conversion.Idioma("Filtrar por Etiquetas");
            btnMasInfoFamilia.ToolTip = Conversion.Idioma("Más Información");
            this.btnConsultarTiposTxt.ToolTip = Conversion.Idioma("Consultar tipos de un archivo txt");
            if (AppCore.insertOnlySelectedType == "1")
            {
                btnInsertarSoloTipoSeleccionado.ToolTip = Conversion.Idioma("Insertar solo el tipo seleccionado");
            }
            else
            {
                btnInsertarSoloTipoSeleccionado.ToolTip = Conversion.Idioma("Insertar todos los tipos");
            }
            btnExpandirTipos.ToolTip = Conversion.Idioma("Información de tipos, parámetros y documentos");


            // A first column of 300 star units is the test for the class-tree panel's state. When
            // it matches, the collapse button gets the "collapse" tooltip instead of the "expand"
            // one.
            if (grdPrincipal.ColumnDefinitions[0].Width == new GridLength(300, GridUnitType.Star))
            {
                btnColapsar.ToolTip = Conversion.Idioma("Colapsa arbol de clases");
            }

        }
        /// <summary>
        /// The parameter shadows the gestor field, so the argument, not the stored flag, decides
        /// the layout. Every editing button starts disabled, and each is re-enabled below only if
        /// the current selection allows it.
        /// </summary>
        internal void ChangeFormGestor(bool gestor)
        {
            btnClase.IsEnabled = false;
            btnItem.IsEnabled = false;
            btnGroup.IsEnabled = false;
            btnBorrarItem.IsEnabled = false;
            btnEditarItem.IsEnabled = false;
            lblCantidad.Content = string.Empty;
            // Browse mode hides the editing buttons, the download button and the "My Documents"
            // label, shows the manufacturer picker, and shrinks the auxiliary row to zero height.
            if (!gestor)
            {
                btnBorrarItem.Visibility = Visibility.Hidden;
                btnEditarItem.Visibility = Visibility.Hidden;

                btnClase.Visibility = Visibility.Hidden;
                btnItem.Visibility = Visibility.Hidden;

                btnGroup.Visibility = Visibility.Hidden;

                rowAuxiliar.Height = new GridLength(0, GridUnitType.Pixel);
                cmbFabricante.Visibility = Visibility.Visible;
                lblFabricante.Visibility = Visibility.Visible;
                lblMisDocumentos.Visibility = Visibility.Hidden;
                btnDescarga.Visibility = Visibility.Hidden;
            }
            else
            {
                btnBorrarItem.Visibility = Visibility.Visible;
                btnEditarItem.Visibility = Visibility.Visible;
                btnClasePrincipal.IsEnabled = true;

                btnClase.Visibility = Visibility.Visible;
                btnItem.Visibility = Visibility.Visible;
                btnNuevo.Visibility = Visibility.Hidden;

                btnGroup.Visibility = Visibility.Visible;
                // Manager mode gives the auxiliary row 50 pixels.
                rowAuxiliar.Height = new GridLength(50, GridUnitType.Pixel);

                // When the admin check returns false, the picker is shown and, if a manufacturer
                // is named after the user, that manufacturer is selected.
                if (!IxviRio.UpdateBIM.Manage.Model.Repositories.cManageManufacturer.IsUserAdmin(""))
                {
                    cmbFabricante.Visibility = Visibility.Visible;
                    lblFabricante.Visibility = Visibility.Visible;

                    //Automatic selection fabricante user
                    int index = 0;
                    // index counts the rows in order, so the position of the first row whose
                    // manufacturer name equals the user's email becomes the selected index. With
                    // no match, the selection is left unchanged.
                    foreach (ComboRow combo in cmbFabricante.Items)
                    {
                        ManageManufacturer nom = (ManageManufacturer)combo.Data;
                        if (nom.Name.Equals(email))
                        {
                            cmbFabricante.SelectedIndex = index;
                            break;
                        }
                        index++;
                    }
                }

                if (cmbFabricante.SelectedItem != null)
                {
                    ManageManufacturer manageFabricante = cmbFabricante.SelectedItem as ManageManufacturer;
                    // The manufacturer's storage figures are refreshed for the current selection;
                    // the second argument is false in this call.
                    EditCantidadMB(manageFabricante, false);
                }

                if (treeNiveles.ActiveDataItem != null)
                {
                    if (treeNiveles.ActiveDataItem.GetType() == typeof(Nivel)) //NIVEL
                    {
                        // The class buttons are enabled only when the active tree item is a Nivel
                        // with a non-empty Id. Other item types, or a Nivel with Guid.Empty, keep
                        // them disabled.
                        if ((treeNiveles.ActiveDataItem as Nivel).Id != Guid.Empty)
                        {
                            btnClase.IsEnabled = true;
                            btnEditarClase.IsEnabled = true;
                            btnBorrarClase.IsEnabled = true;
                            btnItem.IsEnabled = true;
                            btnGroup.IsEnabled = true;
                        }
                    }
                }
                if (grdArchivos.SelectedItems != null)
                {
                    // Editing and deleting a family need exactly one selected row; zero or several
                    // rows leave both buttons disabled.
                    if (grdArchivos.SelectedItems.Count() == 1)
                    {
                        btnBorrarItem.IsEnabled = true;
                        btnEditarItem.IsEnabled = true;
                    }
                }
            }
            // The count and the panel state are refreshed for both modes.
            numeroObjetosVista();
            //Si se abre el gestor, hara que se colapse el panel para mostrar lo mismo que con el que despliega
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
        /// The manufacturer list is fetched again on every call. The combo's ItemsSource is
        /// replaced only the first time or when cambioForm is true, which keeps the existing items
        /// and selection on later reloads.
        /// </summary>
        private void cargarComboFabricante(Guid guid, bool cambioForm = false)
        {
            IxviRio.UpdateBIM.Manage.Model.Repositories.cManageManufacturer.Select(out manageManufacturers, default(Guid), gestor, false); //Lista de todos los fabricantes
            if (manageManufacturers.Count > 0)
            {
                manageManufacturers = IxviRio.UpdateBIM.Manage.Model.Repositories.cManageManufacturer.GetImagesManufacturer(manageManufacturers);

                bool manGuidFound;

                // Outside manager mode, an extra "favourites" manufacturer entry is added to the
                // list.
                if (!gestor)
                {
                    ManageManufacturer manageManufacturerFavourite = IxviRio.UpdateBIM.Manage.Model.Repositories.cManageManufacturer.createManufacturerFavourite();
                    manageManufacturers.Add(manageManufacturerFavourite);
                }

                // The single bar evaluates both operands, so cambioForm alone can force a reload
                // of the combo. The items are sorted by name.
                if (cmbFabricante.ItemsSource == null | cambioForm) //Carga fabricantes
                {
                    cmbFabricante.ItemsSource = manageManufacturers.OrderBy(man => man.Name);
                }

                manGuidFound = false;

                // A manufacturer is picked in order of preference: the given id, then the last id
                // stored in the registry, then a manufacturer whose name equals the user's email.
                // Each later step runs only if the earlier ones found nothing.
                if (guid != Guid.Empty)
                {
                    manGuidFound = SelectManufacturer(guid);
                }

                if (guid == Guid.Empty || !manGuidFound)
                {
                    string idFabricante = AppCore.GetValorRegistroString(@"SOFTWARE\IXVIRIO\UpdateBIM", "idUltimoFabricante");
                    // A registry value that is empty or not a valid Guid is skipped, and guid
                    // keeps its previous value.
                    if (!string.IsNullOrEmpty(idFabricante) && Guid.TryParse(idFabricante, out guid))
                    {
                        manGuidFound = SelectManufacturer(guid);
                    }
                    if (!string.IsNullOrEmpty(email) && !manGuidFound)
                    {
                        List<ManageManufacturer> lstManageManufacturers = manageManufacturers.Where(e => e.Name == email).ToList();
                        if (lstManageManufacturers.Count > 0)
                        {
                            guid = lstManageManufacturers[0].Id;
                            manGuidFound = SelectManufacturer(guid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches the combo's current items for a manufacturer with the given id. On a match, it
        /// stores the id in the parameter repository and selects that item; it returns false when
        /// nothing matches.
        /// </summary>
        private bool SelectManufacturer(Guid guid)
        {
            bool manGuidFound = false;

            // The search runs over ItemsSource rather than manageManufacturers, because the combo
            // keeps its old list when cargarComboFabricante does not reload it.
            foreach (var item in (System.Collections.IEnumerable)cmbFabricante.ItemsSource)
            {
                ManageManufacturer man = (ManageManufacturer)item;
                if (man.Id == guid)
                {
                    parameters.id_manufacturer = guid;
                    cmbFabricante.SelectedItem = man;
                    manGuidFound = true;
                    // Stops at the first match, so if an id appears twice the earlier item in sort
                    // order wins.
                    break;
                }
            }

            return manGuidFound;
        }
    }
}
