#region Usings
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Camera;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Forms;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Revit;
using IxviRio.UpdateBIM.Revit.DatosDibujo;
using IxviRio.UpdateBIM.Revit.Documentos;
using IxviRio.UpdateBIM.Revit.Idlings;
using IxviRio.UpdateBIM.Revit.Quarovia;
using IxviRio.UpdateBIM.Revit.Pannel;
using IxviRio.UpdateBIM.Revit.Register;
using IxviRio.UpdateBIM.Revit.Scripts;
using IxviRio.UpdateBIM.Revit.Comands;
using IxviRio.UpdateBIM.Revit.Utils.RevitInfo;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Infragistics.Windows.DataPresenter;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
#endregion

namespace IxviRio.UpdateBIM.Revit
{
    public class App : IExternalApplication
    {
        #region Campos
        private static UIApplication uIApplication = null;
        internal static App thisApp = null;
        public static ElementControl2 m_ElementControl;
        public static GestorContenido m_GestorContenido;
        public static FrmMateriales m_FrmMateriales;
        public bool enEspera = false;
        public bool enEspera2 = false;
        static string _namespace_prefix = typeof(App).Namespace + ".";

        #region Car
        private static bool? esAutorizado;
        internal static bool _esAutorizado
        {
            get
            {
                if (!esAutorizado.HasValue)
                {
                    string user = AppCore.getUser();

                    // Sacar el id con estos datos
                    _idUser = cManageUsers.GetIdUserByEmail(user);
                    if (_idUser != Guid.Empty)
                    {
                        bool tieneCuentadePago = CompruebasiTieneCuentadePago(_idUser);
                        esAutorizado = tieneCuentadePago;
                    }
                }
                return esAutorizado.HasValue ? esAutorizado.Value : false;
            }
            set
            {
                esAutorizado = value;

            }
        }
        internal static Guid _idUser = Guid.Empty;
        public static UIApplication UIApplication
        {
            get { return uIApplication; }
            set
            {
                uIApplication = value;
                AppCore.UIApplication = value;
            }
        }
        internal static Dictionary<Document, Datos> datosDibujo = new Dictionary<Document, Datos>();
        private static bool _ocultarMensajesRevit = false;
        public static bool OcultarMensajesRevit
        {
            get
            {
                return _ocultarMensajesRevit;
            }
            set
            {
                _ocultarMensajesRevit = value;
            }
        }
        const string UriScheme = "updatebim";
        const string FriendlyName = "UpdateBIM";
        internal static FileSystemWatcher watcher;
        public static Autodesk.Revit.ApplicationServices.Application Application
        {
            get
            {
                if (uIApplication != null)
                {
                    return uIApplication.Application;
                }
                else
                {
                    return null;
                }
            }
        }
        public static void RegisterUriScheme()
        {
            using (var key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Classes\\" + UriScheme))
            {
                var applicationLocation = "C:\\Program Files\\IxviRio\\IxviRio UpdateBIM\\IxviRio.UpdateBIM.UrlManager.exe";

                key.SetValue("", "URL:" + FriendlyName);
                key.SetValue("URL Protocol", "");

                using (var defaultIcon = key.CreateSubKey("DefaultIcon"))
                {
                    defaultIcon.SetValue("", applicationLocation + ",1");
                }

                using (var commandKey = key.CreateSubKey(@"shell\open\command"))
                {
                    commandKey.SetValue("", "\"" + applicationLocation + "\" \"%1\"");
                }
            }
        }

        private Autodesk.Revit.UI.ExternalEvent _exEvent;
        #endregion

        private SelectionChangedWatcher _selectionChangedWatcher;

        #region Ruta
        static RibbonPanel _panel;
        #region GetDocuments
        internal static Datos GetDatosDibujo
        {
            get
            {
                Datos datos = null;
                if (datosDibujo.ContainsKey(Document))
                {
                    datos = datosDibujo[Document];
                }
                return datos;
            }
            set
            {
                Datos datos = null;
                if (datosDibujo.ContainsKey(Document))
                {
                    datos = value;
                }
            }
        }
        public static UIDocument UIDocument
        {
            get
            {
                if (uIApplication != null)
                {
                    return uIApplication.ActiveUIDocument;
                }
                else
                {
                    return null;
                }
            }
        }
        public static Document Document
        {
            get
            {
                UIDocument uIDocument = UIDocument;
                if (uIDocument != null)
                {
                    return uIDocument.Document;
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion


        public static string Ruta
        {
            get { return Assembly.GetExecutingAssembly().Location; }
        }
        #endregion

        #endregion

        #region On Delegados
        public Result OnStartup(UIControlledApplication application)
        {
            AppCore.language = AppCore.GetValorRegistroString(@"SOFTWARE\IXVIRIO\UpdateBIM", "Idioma");
            if (AppCore.language == null || string.IsNullOrEmpty(AppCore.language))
            {
                AppCore.language = "Español";
            }

            AppCore.insertOnlySelectedType = AppCore.GetValorRegistroString(@"SOFTWARE\IXVIRIO\UpdateBIM", "InserOnlySelectedType");
            if (AppCore.insertOnlySelectedType == null || string.IsNullOrEmpty(AppCore.insertOnlySelectedType))
            {
                AppCore.insertOnlySelectedType = "0";
                AppCore.SetValorRegistroString(@"SOFTWARE\IXVIRIO\UpdateBIM", "InserOnlySelectedType", "0");
            }

            Assembly assembly = Assembly.GetExecutingAssembly();

            Variables.ProcesoGeneraDuplicados = false;

            // Comprobamos que la cadena de conexion a la base de datos se ha guardado correctamente.
            AppCore.ComprobarCadenaConexion();


            RegisterUriScheme();

            AppCore.Usuario = Environment.UserName;
            AppCore.Maquina = Environment.MachineName;
            List<string> listaTiposexistentescopiados = new List<string>();
            Variables.TiposExistentesCopiados = listaTiposexistentescopiados;
            List<Element> listaElementoscopiados = new List<Element>();
            Variables.ElementosParaEliminarParametros = listaElementoscopiados;
            List<Element> listaElementoscopiadosmdn = new List<Element>();
            Variables.ElementosParaEliminarParametrosMDN = listaElementoscopiadosmdn;
            Task.Run(new Action(() =>
            {
                Variables.UsuarioenLog = false;
                var email = AppCore.getUser();
                if (!string.IsNullOrEmpty(email))
                {
                    string sql = "SELECT Users.Id FROM LogsControl INNER JOIN Users ON IdUsuario = Id WHERE Email = '" + EscaparSql(email) + "'";
                    var ids = Conexiones.ConsultaSql(sql);
                    if (ids != null && ids.Rows.Count > 0)
                    {
                        Variables.UsuarioenLog = true;
                    }
                }
            }));
            List<int> idelementosduplicados = new List<int>();
            Variables.ElementoDuplicado = idelementosduplicados;



#if DEBUG
#else
            AppCore.Ip = AppCore.GetIp();
#endif
#if DEBUG
#else
            //Se carga BBDD
            List<ManageTranslations> traduccionesIniciales = new List<ManageTranslations>();
            cManageTranslations.Select(out traduccionesIniciales, @"SELECT Translations.Id, Translations.Clave, Translations.Español, Translations.English, Translations.Italiano, Translations.Français, Translations.Deutsh, Translations.Português FROM Translations WHERE IsPrimary = 'true'");

            #region Pantalla Hogar            
            //Sección Revit
            application.CreateRibbonTab("IxviRio UpdateBIM");
            
            RibbonPanel panel = application.CreateRibbonPanel(Conversion.Idioma("IxviRio UpdateBIM", traduccionesIniciales), 
                Conversion.Idioma("IxviRio UpdateBIM", traduccionesIniciales));

            _panel = panel;            
            AddButton(panel, "CmdBaseDatos", Conversion.Idioma("Acceso Nube", traduccionesIniciales), 
                Conversion.Idioma("Acceso a la Base de datos de Familias", traduccionesIniciales), traduccionesIniciales);
            AddButton(panel, "CmdAnalizarProyecto", Conversion.Idioma("Analizar Proyecto", traduccionesIniciales), 
                Conversion.Idioma("Permite Analizar el contenido del proyecto", traduccionesIniciales), traduccionesIniciales);

            AddButton(panel, "CmdGestorContenido", Conversion.Idioma("Gestor Contenido", traduccionesIniciales),
                Conversion.Idioma("Permite gestionar las familias usadas por el plugin", traduccionesIniciales), traduccionesIniciales);
            
            panel.AddSeparator();
            AddButton(panel, "CmdMateriales", Conversion.Idioma("Materiales", traduccionesIniciales), 
                Conversion.Idioma("Análisis Materiales", traduccionesIniciales), traduccionesIniciales);
            panel.AddSeparator();
            var commandType = typeof(ShowFamilyManagerCommand);
            var pushButtonData = new PushButtonData(commandType.FullName, Conversion.Idioma("Información tipo", traduccionesIniciales), commandType.Assembly.Location, commandType.FullName);
            string url = HelpPath(commandType.FullName, traduccionesIniciales);
            if (!string.IsNullOrEmpty(url))
            {
                ContextualHelp contextHelp = new ContextualHelp(ContextualHelpType.Url, url);

                pushButtonData.SetContextualHelp(contextHelp);
            }
            AppCore appCore = new AppCore();            

            pushButtonData.Image = appCore.LoadImageResource("RibbonImages.attach-file16x16.png");
            pushButtonData.LargeImage = appCore.LoadImageResource("RibbonImages.attach-file32x32.png");
            pushButtonData.ToolTip = Conversion.Idioma("Consulta documentos asociados");

            panel.AddItem(pushButtonData);

            AddButton(panel, "CmdConfiguracion", Conversion.Idioma("Configuración", traduccionesIniciales), 
                Conversion.Idioma("Configuración del Plugin", traduccionesIniciales), traduccionesIniciales);

            AddButton(panel, "CmdAyuda", Conversion.Idioma("About", traduccionesIniciales), 
                Conversion.Idioma("Información del Plugin", traduccionesIniciales), traduccionesIniciales);
            #endregion
#endif
            thisApp = this;
            // Lanza la carga en segundo plano de las traducciones
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += BackgroundWorker_DoWork;
            backgroundWorker.RunWorkerAsync();
            // Procesa los dialogos emergentes
            application.DialogBoxShowing += application_DialogBoxShowing;
            application.ViewActivated += new EventHandler<ViewActivatedEventArgs>(OnViewActivated);

            CmdInsertTypeWeb handler = new CmdInsertTypeWeb();
            _exEvent = Autodesk.Revit.UI.ExternalEvent.Create(handler);

            if (!System.IO.Directory.Exists(Conexiones.FamilyFolder))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(Conexiones.FamilyFolder);
                }
                catch (Exception)
                {
                    Mensajes.MostrarError(Conversion.Idioma("No se ha podido crear el directorio de trabajo."));
                    return Result.Failed;

                }
            }
            watcher = new FileSystemWatcher(Conexiones.FamilyFolder);
            watcher.Filter = "*.ubim";
            watcher.Changed += Watcher_Changed;

            watcher.EnableRaisingEvents = true;

            // Panel de filtros
            application.ControlledApplication.ApplicationInitialized += DockablePaneRegisters;
            application.DockableFrameVisibilityChanged += Application_DockableFrameVisibilityChanged;
            _selectionChangedWatcher = new SelectionChangedWatcher(application);
            _selectionChangedWatcher.SelectionChanged += 
                new EventHandler(OnSelectionChanged);

            application.ControlledApplication.DocumentChanged += new EventHandler<DocumentChangedEventArgs>(OnDocumentChanged);
            return Result.Succeeded;
        }

        private void OnDocumentChanged(object sender, DocumentChangedEventArgs args_changed)
        {
            try
            {
                if (args_changed != null)
                {
                    Document doc = args_changed.GetDocument();
                    if (doc != null)
                    {
                        // The added element ids.
                        ICollection<ElementId> addedIds = args_changed.GetAddedElementIds();
                        if (addedIds != null && addedIds.Count > 0)
                        {
                            foreach (var addedId in addedIds)
                            {
                                DumpEventArgs(addedId, doc, "Added");
                                if (Variables.FirstInsertGroup)
                                {
                                    Variables.NameGroup = string.Empty;
                                    break;
                                }
                            }
                            if (addedIds.Count == 2)
                            {
                                if (!Variables.ProcesoGeneraDuplicados)
                                {
                                    string version1 = string.Empty;
                                    string version2 = string.Empty;
                                    Element elemento1 = Document.GetElement(addedIds.ElementAt(0));
                                    Element elemento2 = Document.GetElement(addedIds.ElementAt(1));
                                    ElementType elementotipo1 = elemento1 as ElementType;
                                    ElementType elementotipo2 = elemento2 as ElementType;
                                    if (elementotipo1 != null && elementotipo1.IsValidObject)
                                    {
                                        version1 = ParametroCompartido.ObtenerValorComoString(elementotipo1, NombreParametroCompartido.IxviRioVersionFile.ToString());
                                    }
                                    if (elementotipo2 != null && elementotipo2.IsValidObject)
                                    {
                                        version2 = ParametroCompartido.ObtenerValorComoString(elementotipo2, NombreParametroCompartido.IxviRioVersionFile.ToString());
                                    }
                                    if (!string.IsNullOrEmpty(version1))
                                    {
                                        Variables.DuplicadoActivo = true;
                                        if (!Variables.ElementoDuplicado.Contains(elemento1.Id.IntegerValue))
                                        {
                                            Variables.ElementoDuplicado.Add(elemento1.Id.IntegerValue);
                                        }

                                    }
                                    if (!string.IsNullOrEmpty(version2))
                                    {
                                        Variables.DuplicadoActivo = true;
                                        if (!Variables.ElementoDuplicado.Contains(elemento2.Id.IntegerValue))
                                        {
                                            Variables.ElementoDuplicado.Add(elemento2.Id.IntegerValue);
                                        }
                                    }
                                }
                            }
                        }

                        // The modified element ids.
                        ICollection<ElementId> modifiedIds = args_changed.GetModifiedElementIds();

                        foreach (var modifiedId in modifiedIds)
                        {
                            DumpEventArgs(modifiedId, doc, "Modified");
                        }

                        // The deleted element ids.
                        ICollection<ElementId> deletedIds = args_changed.GetDeletedElementIds();
                        foreach (var deletedId in deletedIds)
                        {
                            DumpEventArgs(deletedId, doc, "Deleted");
                        }
                        #region Abrir Form y eliminar datos
                        if (deletedIds != null && deletedIds.Count > 0)
                        {
                            if(m_ElementControl != null && m_ElementControl.manageItems != null && m_ElementControl.manageItems.Count > 0)
                            {
                                List<ManageItems> manageItemsold = m_ElementControl.manageItems;

                                for (int i = manageItemsold.Count -1; i >= 0; i--)
                                {
                                    var items = manageItemsold[i];
                                    if (items.Elements != null && items.Elements.Count > 0)
                                    {
                                        for (int j = items.Elements.Count -1; j >= 0; j--)
                                        {
                                           if(items.Elements[j] != null && !items.Elements[j].IsValidObject)
                                            {
                                                items.Elements.RemoveAt(j);
                                                items.Cantidad--;
                                            }
                                        }
                                    }
                                    if(items.Elements == null || items.Elements.Count == 0)
                                    {
                                        manageItemsold.RemoveAt(i);
                                    }
                                }
                                m_ElementControl.manageItems = manageItemsold;

                                var filtro = new List<ManageFamilyItem>();
                                m_ElementControl.Reload(filtro, false);

                            }
                           
                        }
                        #endregion
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private void DumpEventArgs(ElementId id, Document doc, string changeType)
        {
            try
            {
                // Element ids.
                Element elem = doc.GetElement(id);
                if (elem == null)
                {
                    return;
                }
                if (!string.IsNullOrEmpty(Variables.NameGroup))
                {
                    if (elem.IsValidObject && elem.Category != null && elem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_IOSModelGroups && elem.Name == Variables.NameGroup)
                    {
                        Variables.FirstInsertGroup = true;
                        Variables.IdGroupElement = elem;
                        Variables.IsUpdatedGroup = true;

                    }
                    Group gp = doc.GetElement(elem.GroupId) as Group;

                    if (Variables.IsUpdateGroup && !Variables.IsUpdatedGroup && Variables.IdGroupElement != null && gp != null && gp.GroupType.Id.Equals(Variables.IdGroupElement.Id))
                    {
                        Variables.IsUpdatedGroup = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public static bool CompruebasiTieneCuentadePago(System.Guid idUser)
        {
            string consulta = "SELECT Users.Id FROM Users INNER JOIN UsersManufacturer ON Users.Id = UsersManufacturer.IdUser INNER JOIN Manufacturer ON UsersManufacturer.IdManufacturer = Manufacturer.Id WHERE Manufacturer.FechaVencimientoCuentadePago > GETDATE() AND Users.Id = '" + idUser.ToString() + "' AND Users.IdCuentadePago IS NOT NULL";

            var dt = Conexiones.ConsultaSql(consulta);
            if (dt != null && dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        private static string EscaparSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            if (Variables.PanelAbierto)
            {
                if (RegisterFamilyManagerCommand.m_MyDockableWindow != null)
                {
                    _ = Task.Run(() => RegisterFamilyManagerCommand.m_MyDockableWindow.cargarTipo());

                }
            }
        }
        private void Application_DockableFrameVisibilityChanged(
          object sender,
          DockableFrameVisibilityChangedEventArgs e)
        {
            if (e.PaneId.Guid == PaneIdentifiers.GetManagerPaneIdentifier())
            {
                if (!e.DockableFrameShown)
                {
                    Variables.PanelAbierto = false;
                }
                else
                {
                    Variables.PanelAbierto = true;
                }
            }
        }

        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {

            if (_exEvent != null)
                _exEvent.Raise();

        }

        private void DockablePaneRegisters(object sender, ApplicationInitializedEventArgs e)
        {
            var filtro = new RegisterFamilyManagerCommand();
            filtro.Execute(new UIApplication(sender as Autodesk.Revit.ApplicationServices.Application));
        }

        private void OnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            if (sender is UIApplication)
            {
                UIApplication = sender as UIApplication;
                if (!datosDibujo.ContainsKey(Document))
                {
                    datosDibujo.Add(Document, new Datos(Document));
                }
            }
            _panel.Enabled = !e.Document.IsFamilyDocument;
        }

        private static void CerrarFrmActualizar()
        {
            for (int i = 0; i < System.Windows.Forms.Application.OpenForms.Count; i++)
            {
                var form = System.Windows.Forms.Application.OpenForms[i];
                if (form.Name == "ElementControl2")
                {
                    form.Close();
                }
            }
        }


        #region UIControlledApplicationUI
        private void application_DialogBoxShowing(object sender, DialogBoxShowingEventArgs e)
        {
            if (_ocultarMensajesRevit)
            {
                e.OverrideResult((int)System.Windows.Forms.DialogResult.OK);
            }
        }
        #endregion

        private bool ComprobarUsuarioOrdenador()
        {
            bool resultado = false;
            try
            {
                string info = AppCore.Maquina + "#" + AppCore.Usuario;
                string consulta = "Select LastComputer FROM Users WHERE email = '" + EscaparSql(AppCore.getUser()) + "'";
                var dt = Conexiones.ConsultaSql(consulta);
                if (dt != null && dt.Rows.Count > 0)
                {
                    if (!info.Equals(dt.Rows[0].ItemArray[0]?.ToString() ?? ""))
                    {
                        resultado = true;
                        Mensajes.MostrarAviso(Conversion.Idioma("Se ha iniciado sesión con su usuario en otro ordenador.") +
                            "\n " + Conversion.Idioma("Deberá volver a iniciar sesión para poder seguir usando el PlugIn."));
                        IxviRio.UpdateBIM.Auth.Wordpress.User.CerrarSesion();
                        if (m_ElementControl != null)
                        {
                            m_ElementControl.Close();
                        }
                        if (m_GestorContenido != null)
                        {
                            m_GestorContenido.Close();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return resultado;
        }

        internal static void CambiarIdiomaRibbon()
        {
            var items = _panel.GetItems();
            foreach (RibbonItem item in items)
            {
                if (item.GetType() == typeof(PushButton))
                {
                    PushButton itemBoton = item as PushButton;
                    if (itemBoton.Name == "CmdAnalizarProyecto")
                    {
                        itemBoton.ItemText = Conversion.Idioma("Analizar Proyecto");

                        itemBoton.ToolTip = Conversion.Idioma("Permite Analizar el contenido del proyecto");
                        ContextualHelp contextHelp = new ContextualHelp(ContextualHelpType.Url, Conversion.Idioma("https://www.ixvirio.com/bim/updatebim/analizarproyecto"));
                        itemBoton.SetContextualHelp(contextHelp);
                    }
                    if (itemBoton.Name == "CmdBaseDatos")
                    {
                        itemBoton.ItemText = Conversion.Idioma("Acceso Nube");
                        itemBoton.ToolTip = Conversion.Idioma("Acceso a la Base de datos de Familias");
                        ContextualHelp contextHelp = new ContextualHelp(ContextualHelpType.Url, Conversion.Idioma("https://www.ixvirio.com/bim/updatebim/accesonube"));
                        itemBoton.SetContextualHelp(contextHelp);
                    }
                    if (itemBoton.Name == "CmdGestorContenido")
                    {
                        itemBoton.ItemText = Conversion.Idioma("Gestor Contenido");
                        itemBoton.ToolTip = Conversion.Idioma("Permite gestionar las familias usadas por el plugin");
                        ContextualHelp contextHelp = new ContextualHelp(ContextualHelpType.Url, Conversion.Idioma("https://www.ixvirio.com/bim/updatebim/gestorcontenido"));
                        itemBoton.SetContextualHelp(contextHelp);
                    }
                    if (itemBoton.Name == "CmdConfiguracion")
                    {
                        itemBoton.ItemText = Conversion.Idioma("Configuración");
                        itemBoton.ToolTip = Conversion.Idioma("Configuración del Plugin");
                        ContextualHelp contextHelp = new ContextualHelp(ContextualHelpType.Url, Conversion.Idioma("https://www.ixvirio.com/bim/updatebim/configuracion"));
                        itemBoton.SetContextualHelp(contextHelp);
                    }
                    if (itemBoton.Name == "CmdMateriales")
                    {
                        itemBoton.ItemText = Conversion.Idioma("Materiales");
                        itemBoton.ToolTip = Conversion.Idioma("Listado de Materiales");
                        ContextualHelp contextHelp = new ContextualHelp(ContextualHelpType.Url, Conversion.Idioma("https://www.ixvirio.com/bim/updatebim/materiales"));
                        itemBoton.SetContextualHelp(contextHelp);
                    }
                    if (itemBoton.Name == "IxviRio.UpdateBIM.Revit.Pannel.ShowFamilyManagerCommand")
                    {
                        itemBoton.ItemText = Conversion.Idioma("Documentos");
                        itemBoton.ToolTip = Conversion.Idioma("Consulta documentos asociados");
                        ContextualHelp contextHelp = new ContextualHelp(ContextualHelpType.Url, Conversion.Idioma("https://www.ixvirio.com/bim/updatebim/documentos"));
                        itemBoton.SetContextualHelp(contextHelp);

                    }
                    if (itemBoton.Name == "CmdAyuda")
                    {
                        itemBoton.ItemText = Conversion.Idioma("About");
                        itemBoton.ToolTip = Conversion.Idioma("Información del Plugin");
                    }
                }
            }
        }
        private static string _getConfigSectionValue(ClientSettingsSection section, string sKey)
        {
            SettingElement element = section.Settings.Get(sKey);
            return element.Value.ValueXml.InnerText.Trim();
        }



        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                cManageTranslations.Select(out AppCore.translations);
            }
            catch (Exception)
            {
            }
        }
        public Result OnShutdown(UIControlledApplication application)
        {
            if (m_ElementControl != null && m_ElementControl.IsLoaded)
            {
                m_ElementControl.Close();
                m_ElementControl = null;
                application.Idling -= IdlingElementControl;
            }
            if (m_GestorContenido != null && m_GestorContenido.IsLoaded)
            {
                m_GestorContenido.Close();
                m_GestorContenido = null;
                application.Idling -= IdlingGestorContenido;
            }
            application.ControlledApplication.DocumentChanged -= OnDocumentChanged;

            return Result.Succeeded;
        }
        #endregion

        #region Botones
        private void AddButton(RibbonPanel panel, string cmdName, string visibleText, string toolTip, List<ManageTranslations> traduccionesIniciales)
        {
            var pushButtonData = new PushButtonData(cmdName, visibleText, Ruta, _namespace_prefix + cmdName);

            PushButton pushButton = panel.AddItem(pushButtonData) as PushButton;

            pushButton.ToolTip = toolTip;
            AppCore appCore = new AppCore();

            pushButton.Image = appCore.LoadImageResource("RibbonImages." + cmdName + "_16x16.png");
            pushButton.LargeImage = appCore.LoadImageResource("RibbonImages." + cmdName + "_32x32.png");

            string url = HelpPath(cmdName, traduccionesIniciales);
            if (!string.IsNullOrEmpty(url))
            {
                ContextualHelp contextHelp = new ContextualHelp(ContextualHelpType.Url, url);

                pushButton.SetContextualHelp(contextHelp);
            }
        }
        private string HelpPath(string cmdName, List<ManageTranslations> traduccionesIniciales)
        {
            switch (cmdName)
            {
                case "CmdAnalizarProyecto":
                    return Conversion.Idioma("https://www.ixvirio.com/bim/updatebim/analizarproyecto", traduccionesIniciales);                    
                case "CmdBaseDatos":
                    return Conversion.Idioma("https://www.ixvirio.com/bim/updatebim/accesonube", traduccionesIniciales);
                case "CmdConfiguracion":
                    return Conversion.Idioma("https://www.ixvirio.com/bim/updatebim/configuracion", traduccionesIniciales);
                case "CmdGestorContenido":
                    return Conversion.Idioma("https://www.ixvirio.com/bim/updatebim/gestorcontenido", traduccionesIniciales);
                case "CmdMateriales":
                    return Conversion.Idioma("https://www.ixvirio.com/bim/updatebim/materiales", traduccionesIniciales);
                case "IxviRio.UpdateBIM.Revit.Pannel.ShowFamilyManagerCommand":
                    return Conversion.Idioma("https://www.ixvirio.com/bim/updatebim/documentos", traduccionesIniciales);
                default:
                    return string.Empty;
            }
        }

        public void ShowElementControl(UIApplication uiapp)
        {
            try
            {
                string query = "INSERT INTO MetricsData (IdMetric, Value1, Value2, Value3, Date, IdUser, programVersion) VALUES ('4f201670-69fa-4d03-9915-071c05bf4ca7', '" + EscaparSql(AppCore.Usuario) + "', '" + EscaparSql(AppCore.Maquina) + "', '" + EscaparSql(AppCore.Ip) + "', GETDATE(), '" + IxviRio.UpdateBIM.Auth.Wordpress.User.id.ToString() + "', 2025022400)";
                Conexiones.ConsultaSql(query);
                if (m_ElementControl == null || !(m_ElementControl.IsLoaded))
                {
                    // Creamos el ElementControl2 para que muestre el contenido de nuestros modelos.
                    m_ElementControl = new ElementControl2(uiapp, uiapp.ActiveUIDocument.Document);

                    if (m_ElementControl != null)
                    {
                        // Lo mostramos en pantalla.
                        m_ElementControl.Show();
                        uiapp.Idling += IdlingElementControl;
                    }

                    // Si no se ha logrado abrir el ElementControl2 es que es la primera vez que se muestra el Plugin.
                    if (m_ElementControl == null || !(m_ElementControl.IsLoaded))
                    {
                        // Mostramos el gestor de contenido para que el usuario se acostumbre al entorno y lo configure.

                        if (m_GestorContenido == null || !(m_GestorContenido.IsLoaded))
                        {
                            m_GestorContenido = new GestorContenido(uiapp, false);
                            m_GestorContenido.Show();
                        }

#if DEBUG
#else
                        // Mostramos de nuevo el ElementControl2 que contiene los modelos relacionados con este.
                        m_ElementControl = new ElementControl2(uiapp, uiapp.ActiveUIDocument.Document);

                        if (m_ElementControl != null)
                        {
                            m_ElementControl.Show();
                            uiapp.Idling += IdlingElementControl;
                        }
#endif
                    }
                }
                else
                {
                    m_ElementControl.Request.Make(RequestId.BringToFront1);
                }
            }
            catch (Exception)
            {
                if (m_ElementControl == null || !(m_ElementControl.IsLoaded))
                {
                    if (m_GestorContenido == null || !(m_GestorContenido.IsLoaded))
                    {
                        m_GestorContenido = new GestorContenido(uiapp, false);
                    }
                    m_ElementControl = new ElementControl2(uiapp, uiapp.ActiveUIDocument.Document);
                    if (m_ElementControl != null)
                    {
                        m_ElementControl.Show();
                        uiapp.Idling += IdlingElementControl;
                    }
                }
            }


        }
        public void ShowGestorContenido(UIApplication uiapp, bool gestor)
        {

            try
            {
                string query = string.Empty;

                if (!gestor)
                {
                    query = "INSERT INTO MetricsData (IdMetric, Value1, Value2, Value3, Date, IdUser, programVersion) VALUES ('56f8315a-a0f1-4e1e-ba41-1fea632cbb51', '" + EscaparSql(AppCore.Usuario) + "', '" + EscaparSql(AppCore.Maquina) + "', '" + EscaparSql(AppCore.Ip) + "', GETDATE(), '" + IxviRio.UpdateBIM.Auth.Wordpress.User.id.ToString() + "', 2025022400)";
                    Conexiones.ConsultaSql(query);
                }
                else
                {
                    query = "INSERT INTO MetricsData (IdMetric, Value1, Value2, Value3, Date, IdUser, programVersion) VALUES ('5582086e-14f1-45ab-8a44-bc8235fa825f', '" + EscaparSql(AppCore.Usuario) + "', '" + EscaparSql(AppCore.Maquina) + "', '" + EscaparSql(AppCore.Ip) + "', GETDATE(), '" + IxviRio.UpdateBIM.Auth.Wordpress.User.id.ToString() + "', 2025022400)";
                    Conexiones.ConsultaSql(query);
                }
                if (m_GestorContenido == null || !(m_GestorContenido.IsLoaded))
                {
                    // Creamos el formulario y lo mostramos.
                    m_GestorContenido = new GestorContenido(uiapp, gestor);
                    m_GestorContenido.Show();

                    // Para poder realizar acciones en Revit necesitamos que sea el propio Revit que las ejecute por eso debemos usar el IdlingElementControl.
                    uiapp.Idling += IdlingGestorContenido;
                }
                else
                {
                    if (gestor != m_GestorContenido.gestor)
                    {
                        m_GestorContenido.ChangeForm(gestor);
                    }

                    GestorContenido.FormularioGestorAbierto = gestor; // Variable global para hacer saber que formulario está abierto.
                    m_GestorContenido.Request.Make(RequestId.BringToFront2);

                }

            }
            catch (Exception)
            {
            }
        }
        public void ShowMateriales(UIApplication uiapp)
        {
            try
            {
                if (m_FrmMateriales == null)
                {
                    // Creamos el formulario y lo mostramos.
                    m_FrmMateriales = new FrmMateriales(uiapp);
                    m_FrmMateriales.Show();

                    // Para poder realizar acciones en Revit necesitamos que sea el propio Revit que las ejecute por eso debemos usar el IdlingElementControl.
                    uiapp.Idling += IdlingMateriales;
                }
                else
                {

                    m_FrmMateriales.Close();
                    m_FrmMateriales = null;
                    m_FrmMateriales = new FrmMateriales(uiapp);
                    m_FrmMateriales.Show();

                    uiapp.Idling += IdlingMateriales;

                }
            }
            catch (Exception)
            {
            }
        }
        public static void CargarURI()
        {
            UIApplication.Idling += IdlingCargarURI;

        }
        public void IdlingElementControl(object sender, IdlingEventArgs args)
        {
            try
            {
                // Obtenemos la información para poder trabajar con Revit.
                UIApplication uiapp = sender as UIApplication;

                if (!(m_ElementControl.IsLoaded))
                {
                    uiapp.Idling -= IdlingElementControl;
                    return;
                }

                if (m_ElementControl != null && m_ElementControl.IsLoaded && enEspera2)
                {
                    enEspera2 = false;
                    m_ElementControl.Reload(m_ElementControl.manageFamilyItemsComunicacion, false);
                }
                else
                {
                    if(Variables.IsUpdateGroup && Variables.IsUpdatedGroup)
                    {
                        FilteredElementCollector collector1 = new FilteredElementCollector(Document);
                        ICollection<Element> groups = collector1.OfClass(typeof(Group)).ToElements();
                        foreach (Group gp in collector1)
                        {
                            if (gp.Name == Variables.NameGroup)
                            {
                                ParametroCompartido.EstablecerValor(gp, NombreParametroCompartido.IxviRioGroupFile.ToString(), Variables.GroupVersionFile, uiapp, uiapp.ActiveUIDocument);
                            }                            
                        }
                        Variables.IsUpdateGroup = false;
                        Variables.IsUpdatedGroup = false;
                        Variables.NameGroup = "";
                        Variables.IdGroupElement = null;
                        Variables.FirstInsertGroup = false;
                    }
                    // Recuperamos el ID de la petición realizada para realiza la acción correspondiente de entre las opciones disponibles.
                    RequestId request = m_ElementControl.Request.Take();

                    if (request != RequestId.None && request != RequestId.BringToFront2)
                    {
                        if (ComprobarUsuarioOrdenador())
                        {
                            return;
                        }


                        try
                        {
                            // Función que tiene un switch enorme con todas las posibles acciones.
                            var actualizado = RequestHandler.Execute(uiapp, request, m_ElementControl.manageFamilyItemComunicacion, m_ElementControl.ManageFamilyTypesComunicacion, m_ElementControl.manageFamilyItemsComunicacion);
                            m_ElementControl.manageFamilyItemsComunicacion = actualizado;
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            if (request != RequestId.BringToFront1 && request != RequestId.BringToFront2)
                            {
                                if (!m_ElementControl.manageFamilyItemComunicacion.IsRVT || request == RequestId.ActualizarFamilias)
                                {
                                    if (request == RequestId.LoadFamilia && m_ElementControl.manageFamilyItemsComunicacion.Count > 0)
                                    {
                                        m_ElementControl.manageFamilyItemComunicacion = m_ElementControl.manageFamilyItemsComunicacion[0];
                                    }
                                    m_ElementControl.Reload(m_ElementControl.manageFamilyItemsComunicacion, false);
                                }
                                else
                                {
                                    enEspera2 = true;
                                }

                                // ÚlTIMO PASO: Traer al frente la ventana una vez ha realizado la acción.
                                m_ElementControl.WakeUp();

                            }
                            else if (request == RequestId.BringToFront1)
                            {
                                m_ElementControl.WakeUp();
                            }
                        }
                    }
                }

                // En caso de que se detecten cambios en el modelo se actualizar los datos se muestran.
                if (!m_ElementControl.document.IsValidObject || m_ElementControl.document.PathName != uiapp.ActiveUIDocument.Document.PathName)
                {
                    // Comprobamos que hay un documento abierto
                    if (uiapp.ActiveUIDocument != null)
                    {
                        m_ElementControl.document = uiapp.ActiveUIDocument.Document;
                        m_ElementControl.RecargarInfo(uiapp);
                    }
                    else
                    {
                        m_ElementControl.Close();
                    }
                }

            }
            catch (Exception)
            {
            }
        }


        public void IdlingGestorContenido(object sender, IdlingEventArgs args)
        {
            try
            {
                // Obtenemos la información para poder trabajar con Revit.
                UIApplication uiapp = sender as UIApplication;

                List<ManageFamilyItem> manageFamilyItemsComunicacion = new List<ManageFamilyItem>();

                if (!(m_GestorContenido.IsLoaded))
                {
                    uiapp.Idling -= IdlingGestorContenido;
                    return;
                }

                if (m_ElementControl != null && m_ElementControl.IsLoaded && enEspera)
                {
                    enEspera = false;
                    m_ElementControl.Reload(m_GestorContenido.manageFamilyItemsComunicacion, false);
                }
                else
                {
                    if (Variables.FirstInsertGroup)
                    {
                        m_GestorContenido.btnInsertarGrupo.Content = Conversion.Idioma("Insert Group");
                        m_GestorContenido.lblTextoGrupos.Text = "";
                    }
                    // Recuperamos el ID de la petición realizada para realiza la acción correspondiente de entre las opciones disponibles.
                    RequestId request = m_GestorContenido.Request.Take();
                    if (request != RequestId.None)
                    {
                        if (ComprobarUsuarioOrdenador())
                        {
                            return;
                        }

                        try
                        {
                            // Función que tiene un switch enorme con todas las posibles acciones.
                            manageFamilyItemsComunicacion = RequestHandler.Execute2(uiapp, request, m_GestorContenido.manageFamilyItemComunicacion, m_GestorContenido.manageFamilyTypesComunicacion, m_GestorContenido.manageFamilyClassComunicacion,m_GestorContenido.cargaDirecta);

                            

                            m_GestorContenido.manageFamilyItemsComunicacion = manageFamilyItemsComunicacion;
                        }

                        finally
                        {
                            if (m_ElementControl != null && m_ElementControl.IsLoaded && request != RequestId.GetProjectInfo && request != RequestId.BringToFront1 && request != RequestId.BringToFront2 && m_GestorContenido.manageFamilyItemsComunicacion != null && m_GestorContenido.manageFamilyItemsComunicacion.Count > 0)
                            {
                                m_ElementControl.manageFamilyItemComunicacion = m_GestorContenido.manageFamilyItemsComunicacion[0];
                                if (m_GestorContenido.manageFamilyItemComunicacion != null && !m_GestorContenido.manageFamilyItemComunicacion.IsRVT)
                                {
                                    m_ElementControl.Reload(m_GestorContenido.manageFamilyItemsComunicacion, false);
                                }
                                else
                                {
                                    enEspera = true;
                                }
                            }
                            else if (manageFamilyItemsComunicacion != null && manageFamilyItemsComunicacion.Count > 0 && request == RequestId.GetProjectInfo)
                            {
                                if (manageFamilyItemsComunicacion[0] != null)
                                {
                                    m_GestorContenido.Reload(manageFamilyItemsComunicacion[0]);
                                }
                            }
                            else if (request == RequestId.GetProjectInfo && m_GestorContenido.cargaDirecta)
                            {
                                m_GestorContenido.ReloadCargaDirecta();

                            }


                            if (request == RequestId.BringToFront2)
                            {
                                m_GestorContenido.WakeUp();
                            }
                            if (request == RequestId.LoadFamilia)
                            {
                                m_GestorContenido.WakeUp();
                            }
                            if (request == RequestId.LoadFamiliaMultiple)
                            {
                                m_GestorContenido.WakeUp();
                            }
                            if (request == RequestId.TraducirContenido)
                            {
                                m_GestorContenido.WakeUp();
                            }
                            if (request == RequestId.GetProjectInfo)
                            {
                                m_GestorContenido.WakeUp();
                            }
                        }
                    }
                    else
                    {
                        if (Variables.FirstInsertGroup)
                        {
                            Variables.FirstInsertGroup = false;
                            if (m_GestorContenido.cmbFabricante.SelectedItem != null && m_GestorContenido.cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer))
                            {
                                ManageManufacturer manageManufacturer = m_GestorContenido.cmbFabricante.SelectedItem as ManageManufacturer;
                                if (((Infragistics.Windows.DataPresenter.DataPresenterBase)m_GestorContenido.grdArchivos).SelectedItems.Count() == 1)
                                {
                                    DataRecord selectedRecord = ((Infragistics.Windows.DataPresenter.DataPresenterBase)m_GestorContenido.grdArchivos).SelectedItems.Records[0] as DataRecord;
                                    Guid idSelected = (Guid)selectedRecord.Cells[1].Value;
                                    m_GestorContenido.cargarItems(manageManufacturer, idSelected, Guid.Empty);
                                }
                            }
                        }
                        if(Variables.DuplicadoActivo && Variables.ElementoDuplicado != null && Variables.ElementoDuplicado.Count >0 )
                        {
                            List<int> LimpiadosDuplicados = new List<int>();

                            foreach (int elementoid in Variables.ElementoDuplicado)
                            {
                                Element elemento2 = Document.GetElement(new ElementId(elementoid));
                                if (elemento2 != null && !LimpiadosDuplicados.Contains(elemento2.Id.IntegerValue))
                                {
                                    LimpiarElementoDuplicado(elemento2);
                                    LimpiadosDuplicados.Add(elemento2.Id.IntegerValue);
                                }
                            }
                            Variables.DuplicadoActivo = false;
                            Variables.ElementoDuplicado.Clear();
                            Variables.ProcesoGeneraDuplicados = false;
                        }
                    }
                }

                if (uiapp.ActiveUIDocument == null)
                {
                    m_GestorContenido.Close();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
            }
        }
        private void LimpiarElementoDuplicado(Element elem)
        {
            string version = string.Empty;
            Element elementoTipo = elem as ElementType ?? Document.GetElement(elem.GetTypeId());
            ElementType elementotipo1 = elementoTipo as ElementType;
            if (elementotipo1 != null)
            {
                version = ParametroCompartido.ObtenerValorComoString(elementotipo1, NombreParametroCompartido.IxviRioVersionFile.ToString());
            }
            Guid IdVersionTipo = Guid.Empty;
            Guid IdFamilyItemPrueba = Guid.Empty;
            string nameFile = string.Empty;
            if (!string.IsNullOrEmpty(version))
            {
                AppCore.GetVersionData(version, out IdVersionTipo, out IdFamilyItemPrueba, out nameFile);
            }

            if (IdFamilyItemPrueba != Guid.Empty)
            {
                string query = "SELECT Manufacturer.Name, Tipos.Name FROM FamilyItem INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem INNER JOIN Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id INNER JOIN Manufacturer ON FamilyItem.IdManufacturer = Manufacturer.Id WHERE FamilyItem.Id = '" + IdFamilyItemPrueba.ToString() + "'";
                string namefab = string.Empty;
                List<string> namestipos = new List<string>();
                var dtDatosPruebaIguales = Conexiones.ConsultaSql(query);
                if (dtDatosPruebaIguales != null && dtDatosPruebaIguales.Rows.Count > 0)
                {
                    namefab = dtDatosPruebaIguales.Rows[0].ItemArray[0].ToString();
                    for (int i = 0; i < dtDatosPruebaIguales.Rows.Count; i++)
                    {
                        namestipos.Add(dtDatosPruebaIguales.Rows[i].ItemArray[1].ToString());
                    }
                }
                if (!namestipos.Contains(elem.Name))
                {
                    //Hay parámetros compartidos cargados que son falsos
                    using (Transaction t = new Transaction(Document, "Eliminar Datos Duplicado"))
                    {
                        if (t.Start() == TransactionStatus.Started)
                        {
                            ParametroCompartido.EstablecerValor(elementotipo1, NombreParametroCompartido.IxviRioVersionFile.ToString(), "");
                            if (namefab.ToUpper() == "QUAROVIA")
                            {
                                ParametrosQuarovia.ComprobarParametrosQuarovia(elementotipo1);
                            }
                            t.Commit();
                        }
                    }
                }
            } 
        }
        public void IdlingMateriales(object sender, IdlingEventArgs args)
        {
            try
            {
                // Obtenemos la información para poder trabajar con Revit.
                UIApplication uiapp = sender as UIApplication;

                if (m_FrmMateriales == null)
                {
                    uiapp.Idling -= IdlingMateriales;
                    return;
                }


                if (m_FrmMateriales.Request != null)
                {
                    // Recuperamos el ID de la petición realizada para realiza la acción correspondiente de entre las opciones disponibles.
                    RequestId request = m_FrmMateriales.Request.Take();

                    switch (request)
                    {
                        case RequestId.CargarMaterial:
                            Funciones.AplicarASolucionConstructiva(uiapp, m_FrmMateriales.materialSeleccionado);
                            m_FrmMateriales.Reload();
                            break;

                        case RequestId.CambiarMaterial:
                            Funciones.CambiarSolucionConstructiva(
                                uiapp, m_FrmMateriales.Cambio_nombreMaterial,
                                m_FrmMateriales.Cambio_nombreMaterialSeleccionado,
                                m_FrmMateriales.Cambio_solucionConstructiva,
                                m_FrmMateriales.Cambio_nombreTipo,
                                m_FrmMateriales.NombreFabricanteInicial,
                                m_FrmMateriales.NombreFabricanteFinal);
                            m_FrmMateriales.Reload();
                            break;

                        default:
                            break;
                    }
                }



                if (uiapp.ActiveUIDocument == null)
                {
                    m_FrmMateriales.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        public static void IdlingCargarURI(object sender, IdlingEventArgs args)
        {
            try
            {
                // Obtenemos la información para poder trabajar con Revit.
                UIApplication uiapp = sender as UIApplication;

                if (m_FrmMateriales.Request != null)
                {
                    // Recuperamos el ID de la petición realizada para realiza la acción correspondiente de entre las opciones disponibles.
                    RequestId request = m_FrmMateriales.Request.Take();

                    switch (request)
                    {
                        case RequestId.CargarMaterial:
                            Funciones.AplicarASolucionConstructiva(uiapp, m_FrmMateriales.materialSeleccionado);
                            m_FrmMateriales.Reload();
                            break;

                        case RequestId.CambiarMaterial:
                            Funciones.CambiarSolucionConstructiva(
                                uiapp, m_FrmMateriales.Cambio_nombreMaterial,
                                m_FrmMateriales.Cambio_nombreMaterialSeleccionado,
                                m_FrmMateriales.Cambio_solucionConstructiva,
                                m_FrmMateriales.Cambio_nombreTipo,
                                m_FrmMateriales.NombreFabricanteInicial,
                                m_FrmMateriales.NombreFabricanteFinal);
                            m_FrmMateriales.Reload();
                            break;

                        default:
                            break;
                    }
                }



                if (uiapp.ActiveUIDocument == null)
                {
                    m_FrmMateriales.Close();
                }
            }
            catch (Exception)
            {
            }
        }


        internal void CambiarIdiomaFormsAbiertos()
        {
            try
            {
                if (m_ElementControl != null && m_ElementControl.IsLoaded)
                {
                    m_ElementControl.CambioIdioma();
                }
                if (m_GestorContenido != null && m_GestorContenido.IsLoaded)
                {
                    m_GestorContenido.CambioIdioma();
                }
            }
            catch (Exception)
            {
            }
        }

        #region GetDocumentos
       
        public static string GetFamilyName(Element e)
        {
            ElementId typeId = e?.GetTypeId();
            if (typeId == null) return "";
            ElementType type = e.Document.GetElement(typeId) as ElementType;
            return type?.FamilyName ?? "";
        }
        #endregion

        public static bool comprobarGrupoInsertado(string nameGroup)
        {
            bool resultado = false;
            Document doc = Document;
            if (doc != null)
            {
                List<GroupType> groupTypes
            = new FilteredElementCollector(doc)
              .OfClass(
                typeof(GroupType) )
              .Cast<GroupType>()
              .ToList();
                foreach (GroupType item in groupTypes)
                {
                    if (item.Name == nameGroup)
                    {

                        return true;
                    }
                }
            }
            return resultado;
        }
        #endregion

    }
}
