/*
 * Revit external application that reads language and insertion settings from the registry at
 * startup, registers a custom URI scheme, builds the add-in's ribbon panel, and wires Revit events
 * for views, dialogs, document changes, idling, dockable pane visibility and selection, plus a
 * file watcher on the family folder. The modeless forms (element control, content manager,
 * materials) never call the Revit API themselves: each posts a RequestId, and an Idling handler
 * subscribed when the form is shown takes that request on Revit's API thread, runs it through
 * RequestHandler or Funciones, then reloads or wakes the form. OnDocumentChanged records inserted
 * groups and duplicated types in the shared Variables state, and IdlingSegundoPlano, subscribed
 * for the whole session, later writes group versions and cleans duplicates. Static fields hold the
 * current UIApplication, the open forms and per-document data, so commands and forms share one set
 * of values.
 */
namespace IxviRio.UpdateBIM.Revit
{
  using Autodesk.Revit.DB;
  using Autodesk.Revit.DB.Events;
  using Autodesk.Revit.UI;
  using Autodesk.Revit.UI.Events;
  using IxviRio.UpdateBIM.Auth.Wordpress;
  using IxviRio.UpdateBIM.Core;
  using IxviRio.UpdateBIM.Core.Model;
  using IxviRio.UpdateBIM.Core.Model.Repositories;
  using IxviRio.UpdateBIM.Manage.Model;
  using IxviRio.UpdateBIM.Revit.Comands;
  using IxviRio.UpdateBIM.Revit.DatosDibujo;
  using IxviRio.UpdateBIM.Revit.Idlings;
  using IxviRio.UpdateBIM.Revit.Pannel;
  using Infragistics.Windows.DataPresenter;
  using Microsoft.Win32;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Configuration;
  using System.Data;
  using System.IO;
  using System.Linq;
  using System.Reflection;
  using System.Threading.Tasks;
  using System.Windows.Forms;
  using Group = Autodesk.Revit.DB.Group;
  using IxviRio.UpdateBIM.Revit.Documentos;

  /// <summary>
  /// Entry point Revit loads through IExternalApplication; Revit calls OnStartup when it starts and
  /// OnShutdown when it closes, and every event handler below is attached from OnStartup or from
  /// the Show methods.
  /// </summary>
  public class App : IExternalApplication
  {
    /// <summary>
    /// Set by IdlingGestorContenido when a content-manager result for an RVT item has to reach the
    /// element control; the next idle tick reloads the element control instead of taking a new
    /// request, then clears this flag.
    /// </summary>
    public bool enEspera = false;
    /// <summary>
    /// Same deferred-reload flag as enEspera, but set and consumed inside IdlingElementControl, so
    /// an RVT load is shown one idle tick after it was executed.
    /// </summary>
    public bool enEspera2 = false;
    /// <summary>
    /// Backing field for the UIApplication property; it stays null until the first view activation,
    /// so UIDocument, Document and Application all return null before then.
    /// </summary>
    private static UIApplication uIApplication = null;
    /// <summary>
    /// Assigned near the end of OnStartup so commands can reach instance members such as
    /// ShowElementControl and CambiarIdiomaFormsAbiertos through this static.
    /// </summary>
    internal static App thisApp = null;
    public static ElementControl2 m_ElementControl;
    public static GestorContenido m_GestorContenido;
    public static FrmMateriales m_FrmMateriales;
    /// <summary>
    /// Tri-state cache for _esAutorizado: null means the paid-account check has not produced a
    /// result yet.
    /// </summary>
    private static bool? esAutorizado;


    #region Atributos
    /// <summary>
    /// The namespace of App followed by a dot; AddButton appends a command name to it, so
    /// "CmdBaseDatos" becomes the full class name of the CmdBaseDatos command in this same
    /// namespace.
    /// </summary>
    private static string _namespace_prefix = typeof(App).Namespace + ".";
    internal static Guid _idUser = Guid.Empty;
    /// <summary>
    /// Lazy authorization check: on the first read it looks up the user id by the e-mail from
    /// AppCore.getUser and then asks the database for a paid account. If the id comes back
    /// Guid.Empty the cache stays null, so every later read repeats the lookup and returns false
    /// meanwhile; if the id is found, the true or false result is cached. The setter can store null
    /// to force a fresh check.
    /// </summary>
    internal static bool _esAutorizado
    {
      get
      {
        if (!esAutorizado.HasValue)
        {
          _idUser = cManageUsers.GetIdUserByEmail(AppCore.getUser());
          if (_idUser != Guid.Empty)
          {
            esAutorizado = CompruebasiTieneCuentadePago(_idUser);
          }
        }
        return (esAutorizado.HasValue && esAutorizado.Value);
      }
      set
      {
        esAutorizado = value;
      }
    }
    #endregion

    #region Propiedades

    public static UIApplication UIApplication
    {
      get { return uIApplication; }
      // Setting the application also pushes it to AppCore and UIApplicationHolder, so code outside
      // this class sees the same instance.
      set
      {
        uIApplication = value;
        AppCore.UIApplication = value;
        UIApplicationHolder.Initialize(value);
      }
    }
    private IxviRio.UpdateBIM.Revit.Idlings.SelectionChangedWatcher _selectionChangedWatcher;
    /// <summary>
    /// Read by application_DialogBoxShowing on every Revit dialog; while true, dialogs are answered
    /// automatically.
    /// </summary>
    private static bool _ocultarMensajesRevit = false;

    /// <summary>
    /// Puedo saber cuando se activa o desactiva el evento que detecta la modificacion en el revit, para parar el evento en el dialogBox de DuplicateTypeName
    /// </summary>
    public static bool OcultarMensajesRevit
    {
      get { return _ocultarMensajesRevit; }
      set
      {
        _ocultarMensajesRevit = value;
      }
    }

    /// <summary>
    /// Null until OnViewActivated has stored a UIApplication.
    /// </summary>
    public static Autodesk.Revit.ApplicationServices.Application Application
    {
      get
      {
        if (uIApplication != null)
          return uIApplication.Application;
        return null;
      }
    }

    /// <summary>
    /// Registry key name of the custom URL scheme; links starting with this scheme are handed by
    /// Windows to the URL manager executable.
    /// </summary>
    private const string UriScheme = "updatebim";
    private const string FriendlyName = "UpdateBIM";

    /// <summary>
    /// Registra el PlugIn para abrirlo desde la web
    /// </summary>
    public static void RegisterUriScheme()
    {
      // The scheme lives under the current user's Classes key, so writing it needs no
      // administrator rights; CreateSubKey opens the key if it exists, so running this at every
      // startup simply rewrites the same values.
      using (var baseKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Classes\\" + UriScheme))
      {
        // Fixed install path of the URL manager; it is written into the registry whether or not
        // the file exists.
        string applicationLocation = @"C:\Program Files\IxviRio\IxviRio UpdateBIM\IxviRio.UpdateBIM.UrlManager.exe";

        // The default value "URL:" plus FriendlyName and the empty "URL Protocol" value are what
        // make Windows treat this key as a URL protocol handler.
        baseKey.SetValue("", "URL:" + FriendlyName);
        baseKey.SetValue("URL Protocol", "");

        using (var defaultIcon = baseKey.CreateSubKey("DefaultIcon"))
        {
          if (defaultIcon != null)
            defaultIcon.SetValue("", applicationLocation + ",1");
        }
        using (var commandKey = baseKey.CreateSubKey(@"shell\open\command"))
        {
          if (commandKey != null)
            commandKey.SetValue("", "\"" + applicationLocation + "\" \"%1\"");
        }
      }
    }

    
    /// <summary>
    /// Per-document drawing data keyed by the Revit Document object; OnViewActivated adds one Datos
    /// the first time each document shows a view.
    /// </summary>
    internal static Dictionary<Document, Datos> datosDibujo = new Dictionary<Document, Datos>();
    internal static Datos GetDatosDibujo
    {
      // Returns the Datos of the active document, or null when that document has not had a view
      // activated yet.
      get
      {
        Datos d = null;
        if (datosDibujo.ContainsKey(App.Document))
        {
          d = datosDibujo[App.Document];
        }
        return d;
      }
      set
      {
        datosDibujo.ContainsKey(Document);
      }
    }

    /// <summary>
    /// Null before a UIApplication is stored or when Revit has no active document.
    /// </summary>
    public static UIDocument UIDocument
    {
      get
      {
        if (uIApplication != null)
          return uIApplication.ActiveUIDocument;
        return null;
      }
    }

    public static Document Document
    {
      get
      {
        var uidoc = UIDocument;
        {
          if (uidoc != null)
            return uidoc.Document;
        }
        return null;
      }
    }
    #endregion

    #region OnStartup
    /// <summary>
    /// Metodo que se ejecuta al arrancar el Plugin. Crea la ribbon con sus botones correspondientes y registra los eventos.
    /// </summary>
    /// <param name="application"></param>
    /// <returns></returns>
    public Result OnStartup(UIControlledApplication application)
    {
      // The UI language comes from the registry value Idioma; a missing or empty value falls back
      // to Español, which is also the key language of the translation table.
      AppCore.language = AppCore.GetValorRegistroString(@"SOFTWARE\IXVIRIO\UpdateBIM", "Idioma");
      if (AppCore.language == null || string.IsNullOrEmpty(AppCore.language))
        AppCore.language = "Español";

      // Missing or empty values default to "0", and the default is written back to the registry so
      // the setting exists on the next start.
      AppCore.insertOnlySelectedType = AppCore.GetValorRegistroString(@"SOFTWARE\IXVIRIO\UpdateBIM", "InserOnlySelectedType");
      if (AppCore.insertOnlySelectedType == null || string.IsNullOrEmpty(AppCore.insertOnlySelectedType))
      {
        AppCore.insertOnlySelectedType = "0";
        AppCore.SetValorRegistroString(@"SOFTWARE\IXVIRIO\UpdateBIM", "InserOnlySelectedType", "0");
      }

      Assembly thisAssemblyInstance = Assembly.GetExecutingAssembly(); ;

      // Cleared so the two-element duplicate check in OnDocumentChanged is active from the start.
      Variables.ProcesoGeneraDuplicados = false;
      //Comprobar que exista la cadena de conexion en el registro o establecer la de por defecto
      AppCore.ComprobarCadenaConexion();

      // Re-registers the URI scheme at every start so the registry always points to the executable
      // path above.
      RegisterUriScheme();
      AppCore.Usuario = Environment.UserName;
      AppCore.Maquina = Environment.MachineName;
      // These shared lists are created before DocumentChanged and Idling are subscribed further
      // down, so the handlers never see them null.
      Variables.TiposExistentesCopiados = new List<string>();
      Variables.ElementosParaEliminarParametros = new List<Element>();
      Variables.ElementosParaEliminarParametrosMDN = new List<Element>();

      // Runs on a thread-pool thread while startup goes on, so UsuarioenLog reads false until the
      // query returns; it becomes true only when the user's e-mail has a row in LogsControl, and
      // an empty e-mail skips the query.
      Task.Run(() =>
      {
        Variables.UsuarioenLog = false;
        var correo = AppCore.getUser();
        if (!string.IsNullOrEmpty(correo))
        {
          DataTable dt = Conexiones.ConsultaSql("SELECT Users.Id FROM LogsControl INNER JOIN Users ON IdUsuario = Id WHERE Email = '" + EscaparSql(correo) + "'");

          if (dt != null && dt.Rows.Count > 0)
          {
            Variables.UsuarioenLog = true;
          }
        }

        return;
      }
      );
      Variables.ElementoDuplicado = new List<int>();

      // Cached once here; the metric rows written by the Show methods reuse it.
      AppCore.Ip = AppCore.GetIp();

      // Only the primary translations are loaded synchronously, because the ribbon labels below
      // need them now; the full list is loaded later by BackgroundWorker_DoWork into
      // AppCore.translations.
      List<ManageTranslations> manageTranslation = new List<ManageTranslations>();
      cManageTranslations.Select(out manageTranslation, "SELECT Translations.Id, Translations.Clave, Translations.Español, Translations.English, Translations.Italiano, Translations.Français, Translations.Deutsh, Translations.Português FROM Translations WHERE IsPrimary = 'true'");

      application.CreateRibbonTab("IxviRio UpdateBIM");
      RibbonPanel ribbonPanel = application.CreateRibbonPanel(Conversion.Idioma("IxviRio UpdateBIM", manageTranslation), Conversion.Idioma("IxviRio UpdateBIM", manageTranslation));
      // Kept in a static field so CambiarIdiomaRibbon can relabel the buttons and OnViewActivated
      // can disable the whole panel.
      _panel = ribbonPanel;

      // Buttons appear in the ribbon in the order they are added here, with separators splitting
      // the groups.
      AddButton(ribbonPanel, "CmdBaseDatos", Conversion.Idioma("Acceso Nube", manageTranslation), Conversion.Idioma("Acceso a la Base de datos de Familias", manageTranslation), manageTranslation);
      AddButton(ribbonPanel, "CmdAnalizarProyecto", Conversion.Idioma("Analizar Proyecto", manageTranslation), Conversion.Idioma("Permite Analizar el contenido del proyecto", manageTranslation), manageTranslation);
      AddButton(ribbonPanel, "CmdGestorContenido", Conversion.Idioma("Gestor Contenido", manageTranslation), Conversion.Idioma("Permite gestionar las familias usadas por el plugin", manageTranslation), manageTranslation);
      ribbonPanel.AddSeparator();
      AddButton(ribbonPanel, "CmdMateriales", Conversion.Idioma("Materiales", manageTranslation), Conversion.Idioma("Análisis Materiales", manageTranslation), manageTranslation);
      ribbonPanel.AddSeparator();

      // The documents button is built by hand because its command class sits in another namespace
      // and uses its own image names; its button name is the full type name, which is the key
      // HelpPath and CambiarIdiomaRibbon match on.
      Type tpicm = typeof(ShowFamilyManagerCommand);
      PushButtonData bdatapicm = new PushButtonData(tpicm.FullName, Conversion.Idioma("Información tipo", manageTranslation), tpicm.Assembly.Location, tpicm.FullName);
      string pathpicm = HelpPath(tpicm.FullName, manageTranslation);

      if (!string.IsNullOrEmpty(pathpicm))
      {
        ContextualHelp battonHelp = new ContextualHelp(ContextualHelpType.Url, pathpicm);
        bdatapicm.SetContextualHelp(battonHelp);
      }
      AppCore appCorepicm = new AppCore();
      bdatapicm.Image = appCorepicm.LoadImageResource("RibbonImages.attach-file16x16.png");
      bdatapicm.LargeImage = appCorepicm.LoadImageResource("RibbonImages.attach-file32x32.png");
      bdatapicm.ToolTip = Conversion.Idioma("Consulta documentos asociados", null);
      ribbonPanel.AddItem(bdatapicm);

      AddButton(ribbonPanel, "CmdConfiguracion", Conversion.Idioma("Configuración", manageTranslation), Conversion.Idioma("Configuración del Plugin", manageTranslation), manageTranslation);
      AddButton(ribbonPanel, "CmdAyuda", Conversion.Idioma("About", manageTranslation), Conversion.Idioma("Información del Plugin", manageTranslation), manageTranslation);

      thisApp = this;

      // Loads the full translation table off Revit's main thread so startup does not wait for it.
      BackgroundWorker worker = new BackgroundWorker();
      worker.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
      worker.RunWorkerAsync();

      application.DialogBoxShowing += new EventHandler<DialogBoxShowingEventArgs>(application_DialogBoxShowing);

      application.ViewActivated += new EventHandler<ViewActivatedEventArgs>(OnViewActivated);

      // Wrapping CmdInsertTypeWeb in an ExternalEvent lets Watcher_Changed, which runs on a
      // thread-pool thread, ask Revit to run the insertion later inside a valid API context.
      CmdInsertTypeWeb handler = new CmdInsertTypeWeb();
      _exEvent = ExternalEvent.Create(handler);

      //Asegurarse de que la carpeta de acceso directo exista
      if (!Directory.Exists(Conexiones.FamilyFolder))
      {
        // If the working folder cannot be created the user sees an error and startup returns
        // Failed, so the watcher and every event registered after this point are never set up.
        try
        {
          Directory.CreateDirectory(Conexiones.FamilyFolder);
        }
        catch (Exception)
        {
          Mensajes.MostrarError(Conversion.Idioma("No se ha podido crear el directorio de trabajo.", null));
          return Result.Failed;
        }
      }

      // Stored in a static field so the watcher stays referenced; only files ending in .ubim are
      // watched, and only Changed events are handled.
      watcher = new FileSystemWatcher(Conexiones.FamilyFolder);
      watcher.Filter = "*.ubim";

      watcher.Changed += Watcher_Changed;
      watcher.EnableRaisingEvents = true;

      // The dockable pane is registered when Revit raises ApplicationInitialized rather than here
      // during startup.
      application.ControlledApplication.ApplicationInitialized += DockablePaneRegisters;
      application.DockableFrameVisibilityChanged += Application_DockableFrameVisibilityChanged;

      // Inicia la escucha de eventos del Watcher
      _selectionChangedWatcher = new SelectionChangedWatcher(application);
      _selectionChangedWatcher.SelectionChanged += OnSelectionChanged;

      // DocumentChanged and the background Idling handler stay attached for the whole session,
      // whether or not any form is open.
      application.ControlledApplication.DocumentChanged += new EventHandler<DocumentChangedEventArgs>(OnDocumentChanged);
      application.Idling += new EventHandler<IdlingEventArgs>(IdlingSegundoPlano);

      return Result.Succeeded;
    }

    #region Comprobar parametro modificado OnDocumentChanged
    /// <summary>
    /// Reacts to every model change: added elements are scanned for a pending group insert and for
    /// duplicated types, and deletions prune the element control's item lists. Any exception is
    /// swallowed so Revit never sees a failure from this handler.
    /// </summary>
    private void OnDocumentChanged(object sender, DocumentChangedEventArgs args_changed)
    {
      try
      {
        if (args_changed != null)
        {
          Document doc = args_changed.GetDocument();
          if (doc != null)
          {
            // The ids of this change are scanned one by one; DumpEventArgs only does work while
            // Variables.NameGroup holds a pending group name.
            ICollection<ElementId> addedIds = args_changed.GetAddedElementIds();

            if (addedIds != null && addedIds.Count > 0)
            {
              //Para pasarle el valor al parametro oculto de nombre de grupo insertado
              foreach (ElementId id in addedIds)
              {
                DumpEventArgs(id, doc, "Added");

                // Once DumpEventArgs has found the inserted group the loop stops; the name is kept
                // for IdlingSegundoPlano, which writes the group version and then clears it.
                if (Variables.FirstInsertGroup)
                {
                  break;
                }
              }

              // A change that adds exactly two elements, outside a duplication run started by the
              // add-in, is checked as a possible duplicated pair. Example: the change adds type A
              // with version value "v" and type B without the parameter; only A's id is queued and
              // DuplicadoActivo becomes true, and IdlingSegundoPlano later cleans A.
              if (addedIds.Count == 2 && !Variables.ProcesoGeneraDuplicados)
              {
                string idElem1 = string.Empty;
                string idElem2 = string.Empty;
                // Both elements are looked up through App.Document, the active document, not
                // through the document carried by the event.
                var elem1 = Document.GetElement(addedIds.ElementAt(0));
                var elem2 = Document.GetElement(addedIds.ElementAt(1));
                var tipoElem = elem1 as ElementType;
                var tipoElem2 = elem2 as ElementType;
                if (tipoElem != null && tipoElem.IsValidObject)
                  idElem1 = ParametroCompartido.ObtenerValorComoString(tipoElem, NombreParametroCompartido.IxviRioVersionFile.ToString());

                if (tipoElem2 != null && tipoElem2.IsValidObject)
                  idElem2 = ParametroCompartido.ObtenerValorComoString(tipoElem2, NombreParametroCompartido.IxviRioVersionFile.ToString());

                if (!string.IsNullOrEmpty(idElem1))
                {
                  // Both added ids must be element types carrying the shared version parameter to
                  // be queued; any other element leaves idElem empty and is skipped. The ids are
                  // kept as integers and cleaned later by IdlingGestorContenido when no form request is
                  // pending.
                  Variables.DuplicadoActivo = true;
                  // Contains keeps each integer id once in the queue even if the same change is
                  // seen again.
                  if (!Variables.ElementoDuplicado.Contains(elem1.Id.IntegerValue))
                  {
                    Variables.ElementoDuplicado.Add(elem1.Id.IntegerValue);
                  }
                }

                if (!string.IsNullOrEmpty(idElem2))
                {
                  Variables.DuplicadoActivo = true;
                  if (!Variables.ElementoDuplicado.Contains(elem2.Id.IntegerValue))
                  {
                    Variables.ElementoDuplicado.Add(elem2.Id.IntegerValue);
                  }
                }
              }
            }

            // Modified and deleted ids go through the same group check as added ones.
            ICollection<ElementId> modifiedIds = args_changed.GetModifiedElementIds();

            foreach (var id in modifiedIds)
            {
              DumpEventArgs(id, doc, "Modified");
            }

            ICollection<ElementId> deletedIds = args_changed.GetDeletedElementIds();

            foreach (var id in deletedIds)
            {
              DumpEventArgs(id, doc, "Deleted");
            }

            //Si hay elementos borrados, tengo que ver si está en lso ItemsContainer, si es así, tengo que cambiar el container.Cantidad--
            if (deletedIds != null && deletedIds.Count > 0 && m_ElementControl != null && m_ElementControl.manageItems != null && m_ElementControl.manageItems.Count > 0)
            {
              List<ManageItems> items = m_ElementControl.manageItems;
              // Both loops walk backwards so RemoveAt never shifts an index that has not been
              // visited yet.
              for (int i = items.Count - 1; i >= 0; i--)
              {
                ManageItems itemcont = items[i];
                if (itemcont.Elements != null && itemcont.Elements.Count > 0)
                {
                  for(int j = itemcont.Elements.Count -1; j >= 0; j--)
                  {
                    Element ele = itemcont.Elements[j];
                    if (ele != null)
                    {
                      // A deleted element's wrapper reports IsValidObject false; removing it also
                      // lowers Cantidad by one, e.g. an item with three elements and Cantidad 3
                      // that loses one ends with two elements and Cantidad 2.
                      if (!ele.IsValidObject)
                      {
                        itemcont.Elements.RemoveAt(j);
                        itemcont.Cantidad--;
                      }
                    }
                  }
                }
                // An item left with no elements, or with a null list, is dropped from the list
                // altogether.
                if (itemcont.Elements == null || itemcont.Elements.Count == 0)
                {
                  items.RemoveAt(i);
                }
              }
              m_ElementControl.manageItems = items;
              List<ManageFamilyItem> manageFamilyItems = new List<ManageFamilyItem>();
              // Reload receives an empty list and false, so the element control redraws from the
              // pruned manageItems.
              m_ElementControl.Reload(manageFamilyItems, false);
            }
          }
        }
      }
      catch (Exception)
      {
      }

    }

    /// <summary>
    /// Group tracking for one changed element. A model group whose name equals Variables.NameGroup
    /// marks the insert as found and stores that element; while an update is running, an element
    /// that belongs to a group whose GroupType id equals the stored element's id marks the update
    /// as done. The changeType argument is not read, and failures are swallowed per element.
    /// </summary>
    private void DumpEventArgs(ElementId id, Document doc, string changeType)
    {
      try
      {
        Element e = doc.GetElement(id);

        if (e != null)
        {
          if (!string.IsNullOrEmpty(Variables.NameGroup))
          {
            if (e.IsValidObject && e.Category != null && e.Category.Id.IntegerValue == (int)BuiltInCategory.OST_IOSModelGroups && e.Name == Variables.NameGroup)
            {
              Variables.FirstInsertGroup = true;
              Variables.IdGroupElement = e;
              Variables.IsUpdatedGroup = true;
            }

            var grupo = doc.GetElement(e.GroupId) as Group;
            if (Variables.IsUpdateGroup && !Variables.IsUpdatedGroup && Variables.IdGroupElement != null && grupo != null && grupo.GroupType.Id.Equals(Variables.IdGroupElement.Id))
            {
              Variables.IsUpdatedGroup = true;
            }
          }
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// True when the user is linked to a manufacturer whose paid-account expiry is later than the
    /// database server's current time and the user row has a paid-account id; a null table or zero
    /// rows gives false.
    /// </summary>
    public static bool CompruebasiTieneCuentadePago(Guid idUser)
    {
      DataTable dt = Conexiones.ConsultaSql(@"SELECT Users.Id FROM Users INNER JOIN UsersManufacturer ON Users.Id = UsersManufacturer.IdUser INNER JOIN Manufacturer ON UsersManufacturer.IdManufacturer = Manufacturer.Id WHERE Manufacturer.FechaVencimientoCuentadePago > GETDATE() AND Users.Id = '" + idUser.ToString() + "' AND Users.IdCuentadePago IS NOT NULL");

      if (dt != null && dt.Rows.Count > 0)
      {
        return true;
      }
      return false;
    }

    #endregion

    /// <summary>
    /// Controla el evento que se produce al cambiar la selección para cargar el tipo en el panel acoplable
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnSelectionChanged(object sender, EventArgs e)
    {
      // PanelAbierto is kept in step by Application_DockableFrameVisibilityChanged, so a closed
      // pane never reloads its type.
      if (Variables.PanelAbierto) //Se abre/cierra
      {
        #region Método para lanzar los DockablePanes
        if (UpdateBIM.Revit.Register.RegisterFamilyManagerCommand.m_MyDockableWindow != null)
        {
          // cargarTipo reads the Revit selection, so it runs here, on Revit's API thread.
          UpdateBIM.Revit.Register.RegisterFamilyManagerCommand.m_MyDockableWindow.cargarTipo();
        }
        #endregion
      }

    }

    private void Application_DockableFrameVisibilityChanged(object sender, DockableFrameVisibilityChangedEventArgs e)
    {
      // Only the manager pane's visibility changes the flag; other dockable panes are ignored.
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

    /// <summary>
    /// Vigila si un archivo es creado con la extensión ubim en la carpeta creada para ello. 
    /// El ubim se crea en el navegador para pasarle la información que tenga que llevarse a Revit, actualmente solo está programado el acceso a la base de datos pero se pueden crear tantos botones como se quiera que hagan cosas diferentes en Revit
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Watcher_Changed(object sender, FileSystemEventArgs e)
    {
      // Raise only queues the external event; Revit runs CmdInsertTypeWeb later on its API thread,
      // and the changed file's path in e is not passed to it.
      if (_exEvent != null)
      {
        _exEvent.Raise();
      }
    }

    private void DockablePaneRegisters(object sender, ApplicationInitializedEventArgs e)
    {
      // Runs once Revit has finished initializing; the sender is the application services object,
      // wrapped in a new UIApplication so the register command's Execute can be reused.
      var registrationPanel = new Register.RegisterFamilyManagerCommand();
      registrationPanel.Execute((new UIApplication(sender as Autodesk.Revit.ApplicationServices.Application)));
    }

    /// <summary>
    /// Al cambiar de vista, guarda la aplicación activa, registra los datos del dibujo y desactiva el panel en los documentos de familia.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    private void OnViewActivated(object sender, ViewActivatedEventArgs args)
    {
      // Each view activation replaces the stored UIApplication, so Document always follows the
      // document the user is working in, and that document gets its Datos entry the first time.
      if (sender is UIApplication)
      {
        UIApplication = sender as UIApplication;
        if (!datosDibujo.ContainsKey(Document))
          datosDibujo.Add(Document, new Datos(Document));
      }

      // The whole ribbon panel is disabled in family documents and enabled again when a project
      // view is activated.
      _panel.Enabled = !args.Document.IsFamilyDocument;
    }

    /// <summary>
    /// Closes every open Windows Forms form named "ElementControl2"; OpenForms lists only Windows
    /// Forms forms.
    /// </summary>
    private static void CerrarFrmActualizar()
    {
      FormCollection appForms = System.Windows.Forms.Application.OpenForms;

      for (int i = 0; i < appForms.Count; i++)
      {
        Form form = appForms[i];

        if (form.Name == "ElementControl2")
        {
          form.Close();
        }
      }
    }
    #region Mensajes Revit
    private void application_DialogBoxShowing(object sender, DialogBoxShowingEventArgs e)
    {
      //Si está activada la ocultación de mensajes de Revit, se responde automáticamente con Aceptar.
      if (_ocultarMensajesRevit)
      {
        // Answering with Ok dismisses the dialog without showing it to the user.
        e.OverrideResult((int)TaskDialogResult.Ok);
      }
    }


    #endregion

    /// <summary>
    /// Duplica las comillas simples para poder incluir el valor en una cadena SQL
    /// </summary>
    /// <param name="valor"></param>
    /// <returns></returns>
    private static string EscaparSql(string valor)
    {
      // Doubles each single quote so the value stays inside its SQL literal, e.g. O'Neil becomes
      // O''Neil; null becomes an empty string.
      return (valor ?? string.Empty).Replace("'", "''");
    }

    /// <summary>
    /// Single-session check run before each form request: the stored LastComputer for the user's
    /// e-mail is compared with "machine#user" of this session. Example: stored "PC1#ana" while this
    /// is "PC2#ana" gives a mismatch, so the user is warned, logged out, both forms are closed and
    /// true is returned, which makes the idling handler drop the request. No row or any exception
    /// returns false; a null stored value compares as "" and so counts as a mismatch.
    /// </summary>
    private bool ComprobarUsuarioOrdenador()
    {
      bool abrirForm = false;
      try
      {
        string nameMachineUser = AppCore.Maquina + "#" + AppCore.Usuario;
        DataTable dt = Conexiones.ConsultaSql("Select LastComputer FROM Users WHERE email = '" + EscaparSql(AppCore.getUser()) + "'");
        if (dt != null && dt.Rows.Count > 0 && !(nameMachineUser.Equals(dt.Rows[0].ItemArray[0]?.ToString() ?? "")))
        {
          abrirForm = true;
          Mensajes.MostrarAviso(Conversion.Idioma("Se ha iniciado sesión con su usuario en otro ordenador.", null) + "\n " + Conversion.Idioma("Deberá volver a iniciar sesión para poder seguir usando el PlugIn.", null));
          User.CerrarSesion();
          if (m_ElementControl != null)
            m_ElementControl.Close();

          if (m_GestorContenido != null)
            m_GestorContenido.Close();
        }
      }
      catch (Exception)
      {

      }
      return abrirForm;
    }

    internal static void CambiarIdiomaRibbon()
    {
      // Relabels the existing buttons after a language change by matching each button's Name with
      // its command name; only items whose exact type is PushButton are touched, and the About
      // button gets text and tooltip but no help link.
      foreach (RibbonItem item in _panel.GetItems())
      {
        if (item.GetType() == typeof(PushButton))
        {
          var button = item as PushButton;
          if (button.Name == "CmdAnalizarProyecto")
          {
            button.ItemText = Conversion.Idioma("Analizar Proyecto", null);
            button.ToolTip = Conversion.Idioma("Permite Analizar el contenido del proyecto", null);
            ContextualHelp battonHelp = new ContextualHelp(ContextualHelpType.Url, Conversion.Idioma("https://www.ixvirio.com/bim/updatebim/analizarproyecto", null));
            button.SetContextualHelp(battonHelp);
          }
          if (button.Name == "CmdBaseDatos")
          {
            button.ItemText = Conversion.Idioma("Acceso Nube", null);
            button.ToolTip = Conversion.Idioma("Acceso a la Base de datos de Familias", null);
            ContextualHelp battonHelp = new ContextualHelp(ContextualHelpType.Url, Conversion.Idioma("https://www.ixvirio.com/bim/updatebim/accesonube", null));
            button.SetContextualHelp(battonHelp);
          }
          if (button.Name == "CmdGestorContenido")
          {
            button.ItemText = Conversion.Idioma("Gestor Contenido", null);
            button.ToolTip = Conversion.Idioma("Permite gestionar las familias usadas por el plugin", null);
            ContextualHelp battonHelp = new ContextualHelp(ContextualHelpType.Url, Conversion.Idioma("https://www.ixvirio.com/bim/updatebim/gestorcontenido", null));
            button.SetContextualHelp(battonHelp);
          }
          if (button.Name == "CmdConfiguracion")
          {
            button.ItemText = Conversion.Idioma("Configuración", null);
            button.ToolTip = Conversion.Idioma("Configuración del Plugin", null);
            ContextualHelp battonHelp = new ContextualHelp(ContextualHelpType.Url, Conversion.Idioma("https://www.ixvirio.com/bim/updatebim/configuracion", null));
            button.SetContextualHelp(battonHelp);
          }
          if (button.Name == "CmdMateriales")
          {
            button.ItemText = Conversion.Idioma("Materiales", null);
            button.ToolTip = Conversion.Idioma("Listado de Materiales", null);
            ContextualHelp battonHelp = new ContextualHelp(ContextualHelpType.Url, Conversion.Idioma("https://www.ixvirio.com/bim/updatebim/materiales", null));
            button.SetContextualHelp(battonHelp);
          }
          if (button.Name == "IxviRio.UpdateBIM.Revit.Pannel.ShowFamilyManagerCommand")
          {
            button.ItemText = Conversion.Idioma("Documentos", null);
            button.ToolTip = Conversion.Idioma("Consulta documentos asociados", null);
            ContextualHelp battonHelp = new ContextualHelp(ContextualHelpType.Url, Conversion.Idioma("https://www.ixvirio.com/bim/updatebim/documentos", null));
            button.SetContextualHelp(battonHelp);
          }
          if (button.Name == "CmdAyuda")
          {
            button.ItemText = Conversion.Idioma("About", null);
            button.ToolTip = Conversion.Idioma("Información del Plugin", null);
          }
        }
      }

    }

    private static string _getConfigSectionValue(ClientSettingsSection section, string sKey)
    {
      // Returns the trimmed inner text of the XML value stored for the setting key in the given
      // section.
      return section.Settings.Get(sKey).Value.ValueXml.InnerText.Trim();
    }

    /// <summary>
    /// Comprueba las traducciones
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
    {

      try
      {
        // Fills AppCore.translations on the worker thread; if the query fails the table keeps
        // whatever it held before.
        cManageTranslations.Select(out AppCore.translations, null);
      }
      catch (Exception)
      {

      }
    }
    #endregion

    #region OnShutdown
    /// <summary>
    /// Método que se ejecuta al cerrar el Revit, cierra los formularios abiertos y elimina los eventos registrados.
    /// </summary>
    /// <param name="application"></param>
    /// <returns></returns>
    public Result OnShutdown(UIControlledApplication application)
    {
      // Forms are closed only when they are still loaded; removing a freshly created delegate
      // works because delegates compare equal when target and method match.
      if (m_ElementControl != null && m_ElementControl.IsLoaded == true)
      {
        m_ElementControl.Close();
        m_ElementControl = null;
        application.Idling -= new EventHandler<IdlingEventArgs>(IdlingElementControl);

      }
      if (m_GestorContenido != null && m_GestorContenido.IsLoaded == true)
      {
        m_GestorContenido.Close();
        m_GestorContenido = null;
        application.Idling -= new EventHandler<IdlingEventArgs>(IdlingGestorContenido);
      }

      // Detaches the document-change handler attached in OnStartup.
      application.ControlledApplication.DocumentChanged -= new EventHandler<DocumentChangedEventArgs>(OnDocumentChanged);

      return Result.Succeeded;
    }
    #endregion

    #region Botones
    /// <summary>
    /// Crea el boton para la pestaña de Revit
    /// </summary>
    /// <param name="panel"></param>
    /// <param name="cmdName"></param>
    /// <param name="visibleText"></param>
    /// <param name="toolTip"></param>
    private void AddButton(RibbonPanel panel, string cmdName, string visibleText, string toolTip, List<ManageTranslations> traduccionesIniciales)
    {
      // The button's internal name is cmdName, the assembly is this add-in's DLL and the class is
      // the namespace prefix plus cmdName, so each command class must be named exactly like its
      // button.
      PushButtonData bdata = new PushButtonData(cmdName, visibleText, Ruta, _namespace_prefix + cmdName);
      PushButton button = panel.AddItem(bdata) as PushButton;
      button.ToolTip = toolTip;
      AppCore appCore = new AppCore();

      // Images are embedded resources named after the command, e.g. CmdMateriales loads
      // RibbonImages.CmdMateriales_16x16.png and RibbonImages.CmdMateriales_32x32.png.
      button.Image = appCore.LoadImageResource("RibbonImages." + cmdName + "_16x16.png");
      button.LargeImage = appCore.LoadImageResource("RibbonImages." + cmdName + "_32x32.png");

      string path = HelpPath(cmdName, traduccionesIniciales);

      // Contextual help is attached only when HelpPath knows the command; the About button falls
      // into the empty default and gets none.
      if (!string.IsNullOrEmpty(path))
      {
        ContextualHelp battonHelp = new ContextualHelp(ContextualHelpType.Url, path);
        button.SetContextualHelp(battonHelp);
      }
    }

    private string HelpPath(string cmdName, List<ManageTranslations> traduccionesIniciales)
    {
      // Each help address is passed through Conversion.Idioma, so a language can map it to its own
      // page; unknown command names return an empty string.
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

    /// <summary>
    /// Devuelve la ruta del ensamblado actual
    /// </summary>
    public static string Ruta
    {
      // Location of the executing assembly, which is this add-in's DLL; every ribbon button points
      // at it.
      get
      {
        return Assembly.GetExecutingAssembly().Location;
      }
    }

    #endregion

    #region Shows
    /// <summary>
    /// Muestra el FormElementControl2 si no lo estaba ya.
    /// </summary>
    /// <param name="uiapp"></param>
    public void ShowElementControl(UIApplication uiapp)
    {
      // A usage metric row is written before the form is shown; since it is inside the try, a
      // database failure lands in the catch, which still tries to open the form.
      try
      {
        Conexiones.ConsultaSql("INSERT INTO MetricsData (IdMetric, Value1, Value2, Value3, Date, IdUser, programVersion) VALUES ('4f201670-69fa-4d03-9915-071c05bf4ca7', '" + EscaparSql(AppCore.Usuario) + "', '" + EscaparSql(AppCore.Maquina) + "', '" + EscaparSql(AppCore.Ip) + "', GETDATE(), '" + User.id.ToString() + "', 2025022400)");
        // Shows a new element control when none exists or the previous one is no longer loaded,
        // and subscribes IdlingElementControl so its requests get executed.
        if (m_ElementControl == null || m_ElementControl.IsLoaded == false)
        {
          m_ElementControl = new ElementControl2(uiapp, uiapp.ActiveUIDocument.Document);
          if (m_ElementControl != null)
          {
            m_ElementControl.Show();
            uiapp.Idling += new EventHandler<IdlingEventArgs>(IdlingElementControl);
          }
          // If the form still is not loaded after Show, the content manager is opened first and
          // the element control is created and shown again.
          if (m_ElementControl == null || m_ElementControl.IsLoaded == false)
          {
            if (m_GestorContenido == null || m_GestorContenido.IsLoaded == false)
            {
              m_GestorContenido = new GestorContenido(uiapp, false);
              m_GestorContenido.Show();
            }
            m_ElementControl = new ElementControl2(uiapp, uiapp.ActiveUIDocument.Document);
            if (m_ElementControl != null)
            {
              m_ElementControl.Show();
              uiapp.Idling += new EventHandler<IdlingEventArgs>(IdlingElementControl);
            }
          }
        }
        else
        {
          // An already open form is not recreated; the BringToFront1 request is taken by
          // IdlingElementControl, which wakes the form.
          m_ElementControl.Request.Make(RequestId.BringToFront1);
        }
      }
      catch (Exception)
      {
        // After an exception the same recovery runs: create the content manager without showing
        // it, then create, show and hook the element control.
        if (m_ElementControl == null || m_ElementControl.IsLoaded == false)
        {
          if (m_GestorContenido == null || m_GestorContenido.IsLoaded == false)
          {
            m_GestorContenido = new GestorContenido(uiapp, false);
          }
          m_ElementControl = new ElementControl2(uiapp, uiapp.ActiveUIDocument.Document);
          if (m_ElementControl != null)
          {
            m_ElementControl.Show();
            uiapp.Idling += new EventHandler<IdlingEventArgs>(IdlingElementControl);
          }
        }

      }
    }

    /// <summary>
    /// Muestra el formGestorContenido si no lo estaba ya
    /// </summary>
    /// <param name="uiapp"></param>
    /// <param name="gestor"></param>
    public void ShowGestorContenido(UIApplication uiapp, bool gestor)
    {
      try
      {
        // The two modes log different metric ids; then either a new form opens in the requested
        // mode or the existing one is switched.
        if (gestor == false) //se muestra la pestaña archivos
        {
          Conexiones.ConsultaSql("INSERT INTO MetricsData (IdMetric, Value1, Value2, Value3, Date, IdUser, programVersion) VALUES ('56f8315a-a0f1-4e1e-ba41-1fea632cbb51', '" + EscaparSql(AppCore.Usuario) + "', '" + EscaparSql(AppCore.Maquina) + "', '" + EscaparSql(AppCore.Ip) + "', GETDATE(), '" + User.id.ToString() + "', 2025022400)");
        }
        else
        {
          Conexiones.ConsultaSql("INSERT INTO MetricsData (IdMetric, Value1, Value2, Value3, Date, IdUser, programVersion) VALUES ('5582086e-14f1-45ab-8a44-bc8235fa825f', '" + EscaparSql(AppCore.Usuario) + "', '" + EscaparSql(AppCore.Maquina) + "', '" + EscaparSql(AppCore.Ip) + "', GETDATE(), '" + User.id.ToString() + "', 2025022400)");
        }

        if (m_GestorContenido == null || m_GestorContenido.IsLoaded == false)
        {
          // A new content manager is opened in the requested mode and IdlingGestorContenido is
          // subscribed to serve its requests.
          m_GestorContenido = new GestorContenido(uiapp, gestor); //Todas las opciones para el primer intento
          m_GestorContenido.Show();
          uiapp.Idling += new EventHandler<IdlingEventArgs>(IdlingGestorContenido);
        }
        else
        {
          // An open form is switched to the other mode only when the mode differs, and the static
          // flag records which mode is now shown.
          if (gestor != m_GestorContenido.gestor)
          {
            m_GestorContenido.ChangeForm(gestor);
          }

          GestorContenido.FormularioGestorAbierto = gestor;
          m_GestorContenido.Request.Make(RequestId.BringToFront2); //Sin estas opciones para el segundo y próximos intentos
        }
      }
      catch (Exception)
      {

      }


    }

    /// <summary>
    /// Muestra el formMateriales si no lo estaba ya
    /// </summary>
    /// <param name="uiapp"></param>
    public void ShowMateriales(UIApplication uiapp)
    {
      try
      {
        if (m_FrmMateriales == null)
        {
          // The first call creates and shows the materials form and subscribes IdlingMateriales.
          m_FrmMateriales = new FrmMateriales(uiapp); //Todas las opciones para el primer intento
          m_FrmMateriales.Show();
          uiapp.Idling += new EventHandler<IdlingEventArgs>(IdlingMateriales);
        }
        else
        {
          // Calling again always closes and recreates the materials form, and subscribes
          // IdlingMateriales once more.
          m_FrmMateriales.Close();
          m_FrmMateriales = null;
          m_FrmMateriales = new FrmMateriales(uiapp);
          m_FrmMateriales.Show();
          uiapp.Idling += new EventHandler<IdlingEventArgs>(IdlingMateriales);
        }
      }
      catch (Exception)
      {

      }


    }

    public static void CargarURI()
    {
      // Subscribes the static URI handler on the stored UIApplication; nothing in this class
      // unsubscribes it, so it keeps checking the materials form on every idle tick.
      UIApplication.Idling += new EventHandler<IdlingEventArgs>(IdlingCargarURI);
    }
    #endregion

    #region Ejecucion
    /// <summary>
    /// Es el metodo que se ejecuta al estar el formAccessRevit abierto, todo sucede en las peticiones de usuario, el sistema queda muy parado
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public void IdlingElementControl(object sender, IdlingEventArgs args)
    {
      try
      {
        UIApplication uiApp = sender as UIApplication;
        // m_ElementControl is read before its null check, so a null form throws and the catch below
        // swallows it.
        if (m_ElementControl.IsLoaded == false) //Si el formulario no está cargado nos desengcanchamos del idling
        {
          uiApp.Idling -= new EventHandler<IdlingEventArgs>(IdlingElementControl);
          return;
        }

        if (m_ElementControl != null && m_ElementControl.IsLoaded == true && enEspera2 == true)
        {
          enEspera2 = false;
          m_ElementControl.Reload(m_ElementControl.manageFamilyItemsComunicacion, false);
        }
        else
        {
          RequestId request = m_ElementControl.Request.Take();
          // None means nothing was asked; BringToFront2 belongs to the content manager and is
          // ignored here.
          if (request != RequestId.None && request != RequestId.BringToFront2)
          {
            // If the session was taken over on another computer the request is dropped and the
            // document check at the end of this handler is skipped too.
            if (ComprobarUsuarioOrdenador())
            {
              return;
            }

            try
            {
              // Se ejecuta el proceso de cargar elementos en Revit
              List<ManageFamilyItem> manageFamilyItems = RequestHandler.Execute(uiApp, request, m_ElementControl.manageFamilyItemComunicacion, m_ElementControl.ManageFamilyTypesComunicacion, m_ElementControl.manageFamilyItemsComunicacion); // Se necesita poco tiempo.
              m_ElementControl.manageFamilyItemsComunicacion = manageFamilyItems;
            }
            catch (Exception)
            {
            }
            finally
            {
              // Bring-to-front requests only need the form woken; every other request reloads or
              // defers, then wakes the form.
              if (request != RequestId.BringToFront1 && request != RequestId.BringToFront2) //Metodos que no es necesario que se lacen nada mas ser previsualizados
              {
                if (m_ElementControl.manageFamilyItemComunicacion.IsRVT == false || request == RequestId.ActualizarFamilias)
                {
                  if (request == RequestId.LoadFamilia)
                  {
                    if (m_ElementControl.manageFamilyItemsComunicacion.Count > 0)
                    {
                      m_ElementControl.manageFamilyItemComunicacion = m_ElementControl.manageFamilyItemsComunicacion[0];
                    }
                  }
                  m_ElementControl.Reload(m_ElementControl.manageFamilyItemsComunicacion, false); // Requiere un poco mas de tiempo
                }
                else
                {
                  enEspera2 = true; //A la espera de ser llamado posteriormente
                }
                m_ElementControl.WakeUp();
              }
              else if (request == RequestId.BringToFront1)
              {
                m_ElementControl.WakeUp();
              }
            }
          }
        }

        // When the form's document was closed or another file became active, the form is rebound
        // to the active document and its data reloaded; with no active document the form is
        // closed.
        if (m_ElementControl.document.IsValidObject == false || m_ElementControl.document.PathName != uiApp.ActiveUIDocument.Document.PathName)
        {
          if (uiApp.ActiveUIDocument != null)
          {
            m_ElementControl.document = uiApp.ActiveUIDocument.Document;
            m_ElementControl.RecargarInfo(uiApp);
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
      return;
    }

    /// <summary>
    /// Es el metodo que se ejecuta al estar el formGestorContenido abierto, todo sucede en las peticiones de usuario, el sistema queda muy parado
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public void IdlingGestorContenido(object sender, IdlingEventArgs args)
    {
      try
      {
        UIApplication uiApp = sender as UIApplication;
        List<ManageFamilyItem> manageFamilyItems = new List<ManageFamilyItem>();

        if (m_GestorContenido.IsLoaded == false) //Si el formulario no está cargado nos desengcanchamos del idling
        {
          uiApp.Idling -= new EventHandler<IdlingEventArgs>(IdlingGestorContenido);
          return;
        }

        if (m_ElementControl != null && m_ElementControl.IsLoaded == true && enEspera == true)
        {
          enEspera = false;
          m_ElementControl.Reload(m_GestorContenido.manageFamilyItemsComunicacion, false);
        }
        else
        {
          //Si estábamos editando el nombre del grupo dejamos de hacerlo
          if (Variables.FirstInsertGroup)
          {
            // The insert-group button and its hint text are reset while a group insert has been
            // detected.
            m_GestorContenido.btnInsertarGrupo.Content = Conversion.Idioma("Insert Group", null);
            m_GestorContenido.lblTextoGrupos.Text = "";
          }

          RequestId request = m_GestorContenido.Request.Take();

          if (request != RequestId.None)
          {
            if (ComprobarUsuarioOrdenador())
            {
              return;
            }

            try
            {
              // Se ejecuta el proceso de cargar elementos en Revit
              manageFamilyItems = RequestHandler.Execute2(uiApp, request, m_GestorContenido.manageFamilyItemComunicacion, m_GestorContenido.manageFamilyTypesComunicacion, m_GestorContenido.manageFamilyClassComunicacion, m_GestorContenido.cargaDirecta); // Se necesita poco tiempo.
              m_GestorContenido.manageFamilyItemsComunicacion = manageFamilyItems;
            }
            finally
            {
              // Results of requests other than project info and bring-to-front also feed the
              // element control when it is open: the first result becomes its current item, and it
              // reloads now for a non-RVT item or sets enEspera for the next tick.
              if (m_ElementControl != null && m_ElementControl.IsLoaded == true && request != RequestId.GetProjectInfo && request != RequestId.BringToFront1 && request != RequestId.BringToFront2 && m_GestorContenido.manageFamilyItemsComunicacion != null && m_GestorContenido.manageFamilyItemsComunicacion.Count > 0)
              {
                m_ElementControl.manageFamilyItemComunicacion = m_GestorContenido.manageFamilyItemsComunicacion[0];
                if (m_GestorContenido.manageFamilyItemComunicacion != null && m_GestorContenido.manageFamilyItemComunicacion.IsRVT == false)
                {
                  m_ElementControl.Reload(m_GestorContenido.manageFamilyItemsComunicacion, false); // Requiere un poco mas de tiempo
                }
                else
                { enEspera = true; }
              }
              else if (manageFamilyItems != null && manageFamilyItems.Count > 0 && request == RequestId.GetProjectInfo)
              {
                if (manageFamilyItems[0] != null)
                {
                  m_GestorContenido.Reload(manageFamilyItems[0]);
                }
              }
              else if (request == RequestId.GetProjectInfo && m_GestorContenido.cargaDirecta == true)
              {
                m_GestorContenido.ReloadCargaDirecta();
              }

              // Only these request kinds wake the form after they run.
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
            // The list reload after a group insert only runs when no request is pending, so it
            // never overlaps a RequestHandler run.
            if (Variables.FirstInsertGroup)
            {
              Variables.FirstInsertGroup = false;
              // Items are reloaded only for a selected ManageManufacturer with exactly one
              // selected file row; Cells[1] of that row holds the file id passed to cargarItems.
              if (m_GestorContenido.cmbFabricante.SelectedItem != null && m_GestorContenido.cmbFabricante.SelectedItem.GetType() == typeof(ManageManufacturer))
              {
                var manufacturer = m_GestorContenido.cmbFabricante.SelectedItem as ManageManufacturer;
                if (m_GestorContenido.grdArchivos.SelectedItems.Count() == 1)
                {
                  var idArchivo = (Guid?)((m_GestorContenido.grdArchivos.SelectedItems.Records[0] as DataRecord).Cells[1].Value);
                  m_GestorContenido.cargarItems(manufacturer, (Guid)idArchivo, Guid.Empty);
                }
              }
            }
          }
        }
        // The form is closed when Revit has no active document left.
        if (uiApp.ActiveUIDocument == null)
        {
          m_GestorContenido.Close();
        }
      }
      catch (Exception)
      {

      }


    }

    /// <summary>
    /// Se ejecuta en cada Idling desde el arranque, haya o no ventanas abiertas: escribe la versión
    /// en los grupos recién colocados o actualizados y limpia los tipos duplicados.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public void IdlingSegundoPlano(object sender, IdlingEventArgs args)
    {
      try
      {
        UIApplication uiApp = sender as UIApplication;

        // Once a placed or updated group is confirmed, the version value is written to every group
        // with the stored name, and the group state is reset so this runs once. FirstInsertGroup
        // is left for GestorContenido's IdlingGestorContenido, which reloads its list and resets it.
        if (Variables.IsUpdatedGroup)
        {
          FilteredElementCollector collector = new FilteredElementCollector(Document);
          ICollection<Element> grupArray = collector.OfClass(typeof(Group)).ToElements();

          foreach (Group group in grupArray)
          {
            if (group.Name == Variables.NameGroup)
            {
              ParametroCompartido.EstablecerValor(group, NombreParametroCompartido.IxviRioGroupFile.ToString(), Variables.GroupVersionFile, uiApp, uiApp.ActiveUIDocument);
            }
          }
          Variables.IsUpdateGroup = false;
          Variables.IsUpdatedGroup = false;
          Variables.NameGroup = "";
          Variables.IdGroupElement = null;
        }

        // Queued duplicate type ids from OnDocumentChanged are cleaned here, in the always-on
        // handler, whether or not any form is open; ids no longer found in the active document are
        // skipped, and idsEliminar keeps any element from being cleaned twice.
        if (Variables.DuplicadoActivo && Variables.ElementoDuplicado != null && Variables.ElementoDuplicado.Count > 0)
        {
          List<int> idsEliminar = new List<int>();
          foreach (int idElem in Variables.ElementoDuplicado)
          {
            var elem = Document.GetElement(new ElementId(idElem));
            if (elem != null)
            {
              if (!idsEliminar.Contains(elem.Id.IntegerValue))
              {
                LimpiarElementoDuplicado(elem);
                idsEliminar.Add(elem.Id.IntegerValue);
              }
            }
          }

          // The queue and both flags are reset after one pass, so each duplicate is processed
          // once.
          Variables.DuplicadoActivo = false;
          Variables.ElementoDuplicado.Clear();
          Variables.ProcesoGeneraDuplicados = false;
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Decides whether a duplicated type still belongs to its source family. The type is the
    /// element itself or, for an instance, its type; its version parameter is parsed by
    /// GetVersionData into version, family and database version, and the family's type names and
    /// manufacturer name are read from the database. Example: the family has types "600x600" and
    /// "1200x600" and the copy is named "600x600 2", so the name is missing and the version
    /// parameter is cleared in its own transaction; a type named "600x600" keeps it.
    /// </summary>
    private void LimpiarElementoDuplicado(Element elem)
    {
      string versionfile = string.Empty;
      var elemTipo = elem as ElementType ?? Document.GetElement(elem.GetTypeId()) as ElementType;
      if (elemTipo != null)
        versionfile = ParametroCompartido.ObtenerValorComoString(elemTipo, NombreParametroCompartido.IxviRioVersionFile.ToString());

      Guid idVersion = Guid.Empty;
      Guid idFamily = Guid.Empty;
      string databaseVersion = string.Empty;

      if (!string.IsNullOrEmpty(versionfile))
        AppCore.GetVersionData(versionfile, out idVersion, out idFamily, out databaseVersion);

      if (idFamily != Guid.Empty)
      {
        DataTable dt = Conexiones.ConsultaSql(@"SELECT Manufacturer.Name, Tipos.Name FROM FamilyItem INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem INNER JOIN Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id INNER JOIN Manufacturer ON FamilyItem.IdManufacturer = Manufacturer.Id WHERE FamilyItem.Id = '" + idFamily.ToString() + "'");

        string nombreFabricante = string.Empty;
        List<string> nombresTipos = new List<string>();

        if (dt != null && dt.Rows.Count > 0)
        {
          // The manufacturer name is taken from the first row; every row adds one type name, so
          // zero rows leave the list empty and any type name is treated as a copy.
          nombreFabricante = dt.Rows[0].ItemArray[0].ToString();
          for (int i = 0; i < dt.Rows.Count; i++)
          {
            nombresTipos.Add(dt.Rows[i].ItemArray[1].ToString());
          }
        }

        if (!nombresTipos.Contains(elem.Name))
        {
          using (Transaction trans = new Transaction(Document, "Eliminar Datos Duplicado"))
          {
            if (trans.Start() == TransactionStatus.Started)
            {
              //Para eliminar el parametro versionfile de elementos que se han dejado de quedar duplicados.
              ParametroCompartido.EstablecerValor(elemTipo, NombreParametroCompartido.IxviRioVersionFile.ToString(), "");

              // For one specific manufacturer, compared in upper case, that manufacturer's own
              // parameter check also runs inside the same transaction.
              if (nombreFabricante.ToUpper() == "QUAROVIA")
              {
                IxviRio.UpdateBIM.Revit.Quarovia.ParametrosQuarovia.ComprobarParametrosQuarovia(elemTipo);
              }
              trans.Commit();
            }
          }
        }
      }


    }
    /// <summary>
    /// Es el metodo que se ejecuta al estar el FrmMateriales abierto, todo sucede en las peticiones de usuario, el sistema queda muy parado
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public void IdlingMateriales(object sender, IdlingEventArgs args)
    {
      try
      {
        UIApplication uiApp = sender as UIApplication;
        // A null form means it has been released, so the handler detaches itself.
        if (m_FrmMateriales == null) //Si el formulario no está cargado nos desengcanchamos del idling
        {
          uiApp.Idling -= new EventHandler<IdlingEventArgs>(IdlingMateriales);
          return;
        }

        if (m_FrmMateriales.Request != null)
        {
          RequestId request = m_FrmMateriales.Request.Take();
          switch (request)
          {
            case RequestId.CargarMaterial:
              // The selected material is applied together with the material type id resolved in
              // the active document.
              Funciones.AplicarASolucionConstructiva(uiApp, m_FrmMateriales.materialSeleccionado, Funciones.GetIdTipoMaterial(uiApp.ActiveUIDocument.Document, m_FrmMateriales.materialSeleccionado));
              m_FrmMateriales.Reload();
              break;
            case RequestId.CambiarMaterial:
              Funciones.CambiarSolucionConstructiva(uiApp, m_FrmMateriales.Cambio_nombreMaterial, m_FrmMateriales.Cambio_nombreMaterialSeleccionado, m_FrmMateriales.Cambio_solucionConstructiva, m_FrmMateriales.Cambio_nombreTipo, m_FrmMateriales.NombreFabricanteInicial, m_FrmMateriales.NombreFabricanteFinal);
              m_FrmMateriales.Reload();
              break;
          }
        }
        if (uiApp.ActiveUIDocument == null)
        {
          m_FrmMateriales.Close();
        }
      }
      catch (Exception)
      {

      }


    }

    /// <summary>
    /// Es el metodo que se ejecuta tras cargar una URI, atiende las peticiones del FrmMateriales
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public static void IdlingCargarURI(object sender, IdlingEventArgs args)
    {
      // Does the same work as IdlingMateriales for the two material requests; every other
      // RequestId is taken and dropped without action.
      try
      {
        UIApplication uiApp = sender as UIApplication;
        // m_FrmMateriales is not checked for null here; if it is null the call throws and the catch
        // swallows it.
        if (m_FrmMateriales.Request != null)
        {
          RequestId request = m_FrmMateriales.Request.Take();
          switch (request)
          {
            case RequestId.CargarMaterial:
              Funciones.AplicarASolucionConstructiva(uiApp, m_FrmMateriales.materialSeleccionado, Funciones.GetIdTipoMaterial(uiApp.ActiveUIDocument.Document, m_FrmMateriales.materialSeleccionado));
              m_FrmMateriales.Reload();
              break;
            case RequestId.CambiarMaterial:
              Funciones.CambiarSolucionConstructiva(uiApp, m_FrmMateriales.Cambio_nombreMaterial, m_FrmMateriales.Cambio_nombreMaterialSeleccionado, m_FrmMateriales.Cambio_solucionConstructiva, m_FrmMateriales.Cambio_nombreTipo, m_FrmMateriales.NombreFabricanteInicial, m_FrmMateriales.NombreFabricanteFinal);
              m_FrmMateriales.Reload();
              break;
            case RequestId.None:
              break;
            case RequestId.LoadFamilia:
              break;
            case RequestId.ActualizarFamilias:
              break;
            case RequestId.GetProjectInfo:
              break;
            case RequestId.BringToFront1:
              break;
            case RequestId.BringToFront2:
              break;
            case RequestId.SeleccionarElementos:
              break;
            case RequestId.BringToFront:
              break;
            case RequestId.CargarParametros:
              break;
            case RequestId.LoadGroup:
              break;
            default:
              break;
          }
        }
        // With no active document the materials form is closed, while this handler stays
        // subscribed.
        if (uiApp.ActiveUIDocument == null)
        {
          m_FrmMateriales.Close();
        }
      }
      catch (Exception)
      {

      }


    }

    /// <summary>
    /// Método para forzar un cambio de idioma de los formularios que estén abiertos.
    /// </summary>
    internal void CambiarIdiomaFormsAbiertos()
    {
      try
      {
        if (m_ElementControl != null)
        {
          if (m_ElementControl.IsLoaded)
          {
            m_ElementControl.CambioIdioma();
          }
        }

        if (m_GestorContenido != null)
        {
          if (m_GestorContenido.IsLoaded)
          {
            m_GestorContenido.CambioIdioma();
          }
        }
      }
      catch (Exception)
      {
      }
    }

    public static string GetFamilyName(Element e)
    {
      // A null element gives a null id and an empty name; an element with no type, or whose type
      // is not an ElementType, also returns an empty string.
      var elemntID = e?.GetTypeId();

      if (elemntID == null)
      {
        return "";
      }

      return (e.Document.GetElement(elemntID) as ElementType)?.FamilyName ?? "";
    }

    #endregion
    /// <summary>
    /// Created in OnStartup around CmdInsertTypeWeb and raised from Watcher_Changed.
    /// </summary>
    private ExternalEvent _exEvent;
    private static RibbonPanel _panel;
    #region Comprobaciones
    internal static FileSystemWatcher watcher;

    /// <summary>
    /// Comprueba que el nombre del grupo que se le pasa esté en el documento activo, para saber si se ha quedado insertado o no
    /// </summary>
    /// <param name="nameGroup"></param>
    /// <returns></returns>
    public static bool comprobarGrupoInsertado(string nameGroup)
    {
      bool groupInserting = false;

      Document doc = Document;
      if (doc != null)
      {
        ICollection<GroupType> instances = new FilteredElementCollector(doc).OfClass(typeof(GroupType)).Cast<GroupType>().ToList();

        foreach (var item in instances)
        {
          if (item.Name == nameGroup)
          {
            return true;
          }
        }
      }

      return groupInserting;
    }
    #endregion
  }
}
