// Stand-in for the Revit API (RevitAPIUI.dll and AdWindows.dll), namespaces Autodesk.Revit.UI,
// UI.Events, UI.Selection and Autodesk.Windows: the UI session a host drives (active document,
// selection, views, events), the ribbon it records, dockable panes and external events.
// WPF values (images, pane contents) are kept in object fields: Mono has no WPF. Not Autodesk code.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
  public enum Result { Succeeded = 0, Failed = -1, Cancelled = 1 }

  public interface IExternalApplication
  {
    Result OnStartup(UIControlledApplication application);
    Result OnShutdown(UIControlledApplication application);
  }

  public interface IExternalCommand
  {
    Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
  }

  public interface IExternalEventHandler
  {
    void Execute(UIApplication app);
    string GetName();
  }

  public interface IDockablePaneProvider
  {
    void SetupDockablePane(DockablePaneProviderData data);
  }

  public class ExternalCommandData : IDisposable
  {
    /// <summary>Host hook: what Revit hands to a command it runs.</summary>
    public ExternalCommandData(UIApplication application) { Application = application; }
    public UIApplication Application { get; }
    public void Dispose() { }
  }

  /// <summary>The state shared by every UIApplication and UIControlledApplication of one Application.</summary>
  internal class SesionUI
  {
    internal static SesionUI Actual;
    internal readonly Application app;
    internal readonly UIApplication uiApp;
    internal UIDocument ActiveUIDocument;
    internal EventHandler<IdlingEventArgs> idling;
    internal EventHandler<ViewActivatedEventArgs> viewActivated;
    internal EventHandler<DialogBoxShowingEventArgs> dialogBoxShowing;
    internal EventHandler<DockableFrameVisibilityChangedEventArgs> dockableFrameVisibilityChanged;
    internal readonly List<RevitCommandId> comandos = new List<RevitCommandId>();
    internal readonly Dictionary<Guid, DockablePane> paneles = new Dictionary<Guid, DockablePane>();
    internal readonly Dictionary<string, List<RibbonPanel>> pestanas = new Dictionary<string, List<RibbonPanel>>();

    private SesionUI(Application app)
    {
      this.app = app;
      uiApp = new UIApplication(app, this);
      var navegador = DockablePanes.BuiltInDockablePanes.ProjectBrowser;
      paneles[navegador.Guid] = new DockablePane(this, navegador, "Navegador de proyectos") { visible = true };
    }

    internal static SesionUI De(Application app)
    {
      if (app.ui == null) app.ui = new SesionUI(app);
      Actual = app.ui;
      return app.ui;
    }

    internal void ViewActivated(View anterior)
    {
      UIDocument uidoc = ActiveUIDocument;
      viewActivated?.Invoke(uiApp, new ViewActivatedEventArgs(uidoc.Document, uidoc.ActiveView, anterior));
    }

    internal void FrameVisibilityChanged(DockablePane pane)
    {
      dockableFrameVisibilityChanged?.Invoke(uiApp, new DockableFrameVisibilityChangedEventArgs(pane.Id, pane.visible));
    }
  }

  public class UIApplication : IDisposable
  {
    private readonly SesionUI s;

    public UIApplication(Application application)
    {
      Application = application;
      s = SesionUI.De(application);
    }

    internal UIApplication(Application application, SesionUI sesion) { Application = application; s = sesion; }

    public Application Application { get; }
    public UIDocument ActiveUIDocument => s.ActiveUIDocument;

    public event EventHandler<IdlingEventArgs> Idling { add { s.idling += value; } remove { s.idling -= value; } }

    /// <summary>
    /// This stub only records the posted command in PostedCommands. In Revit, the command actually
    /// runs once control returns to Revit from the API call.
    /// </summary>
    public void PostCommand(RevitCommandId commandId) { s.comandos.Add(commandId); }

    public void RegisterDockablePane(DockablePaneId id, string windowTitle, IDockablePaneProvider provider)
    {
      if (s.paneles.ContainsKey(id.Guid)) throw new Exceptions.ArgumentException("El panel " + id.Guid + " ya está registrado.");
      var data = new DockablePaneProviderData();
      provider.SetupDockablePane(data);
      s.paneles[id.Guid] = new DockablePane(s, id, windowTitle) { ProviderData = data, visible = data.InitialState?.DockPosition != DockPosition.Floating };
    }

    public DockablePane GetDockablePane(DockablePaneId id) =>
      s.paneles.TryGetValue(id.Guid, out DockablePane p) ? p : throw new Exceptions.InvalidOperationException("El panel " + id.Guid + " no está registrado.");

    public UIDocument OpenAndActivateDocument(string fileName)
    {
      Document doc = Application.Documents.lista.FirstOrDefault(d => d.PathName.Length > 0 && string.Equals(d.PathName, System.IO.Path.GetFullPath(fileName), StringComparison.OrdinalIgnoreCase))
                     ?? Application.OpenDocumentFile(fileName);
      return ActivateDocument(doc);
    }

    // host hooks

    /// <summary>Host hook: makes a document of the session the active one (Revit then activates its view).</summary>
    public UIDocument ActivateDocument(Document document)
    {
      View anterior = s.ActiveUIDocument?.ActiveView;
      s.ActiveUIDocument = new UIDocument(s, document);
      if (document.ActiveView != null) s.ViewActivated(anterior);
      return s.ActiveUIDocument;
    }

    public IList<RevitCommandId> PostedCommands => s.comandos;
    public IReadOnlyDictionary<Guid, DockablePane> DockablePanes => s.paneles;

    public void RaiseIdling() => s.idling?.Invoke(s.uiApp, new IdlingEventArgs());
    public void RaiseViewActivated(View previousActiveView) => s.ViewActivated(previousActiveView);

    public DialogBoxShowingEventArgs RaiseDialogBoxShowing(string dialogId)
    {
      var e = new DialogBoxShowingEventArgs(dialogId);
      s.dialogBoxShowing?.Invoke(s.uiApp, e);
      return e;
    }

    public void Dispose() { }
  }

  public class UIControlledApplication
  {
    private readonly SesionUI s;

    /// <summary>Host hook: what Revit hands to IExternalApplication.OnStartup.</summary>
    public UIControlledApplication(Application application)
    {
      s = SesionUI.De(application);
      ControlledApplication = application.ControlledApplication;
    }

    public ControlledApplication ControlledApplication { get; }

    public event EventHandler<IdlingEventArgs> Idling { add { s.idling += value; } remove { s.idling -= value; } }
    public event EventHandler<ViewActivatedEventArgs> ViewActivated { add { s.viewActivated += value; } remove { s.viewActivated -= value; } }
    public event EventHandler<DialogBoxShowingEventArgs> DialogBoxShowing { add { s.dialogBoxShowing += value; } remove { s.dialogBoxShowing -= value; } }
    public event EventHandler<DockableFrameVisibilityChangedEventArgs> DockableFrameVisibilityChanged
    {
      add { s.dockableFrameVisibilityChanged += value; }
      remove { s.dockableFrameVisibilityChanged -= value; }
    }

    public void CreateRibbonTab(string tabName)
    {
      if (s.pestanas.ContainsKey(tabName)) throw new Exceptions.ArgumentException("Ya existe la pestaña " + tabName);
      s.pestanas[tabName] = new List<RibbonPanel>();
      if (!Autodesk.Windows.ComponentManager.Ribbon.Tabs.Any(t => t.Id == tabName))
        Autodesk.Windows.ComponentManager.Ribbon.Tabs.Add(new Autodesk.Windows.RibbonTab { Id = tabName, Title = tabName });
    }

    public RibbonPanel CreateRibbonPanel(string panelName) => CreateRibbonPanel("Complementos", panelName, true);
    public RibbonPanel CreateRibbonPanel(string tabName, string panelName) => CreateRibbonPanel(tabName, panelName, false);

    private RibbonPanel CreateRibbonPanel(string tabName, string panelName, bool crearPestana)
    {
      if (!s.pestanas.TryGetValue(tabName, out List<RibbonPanel> paneles))
      {
        if (!crearPestana) throw new Exceptions.ArgumentException("No existe la pestaña " + tabName);
        s.pestanas[tabName] = paneles = new List<RibbonPanel>();
      }
      if (paneles.Any(p => p.Name == panelName)) throw new Exceptions.ArgumentException("Ya existe el panel " + panelName);
      var panel = new RibbonPanel(panelName);
      paneles.Add(panel);
      return panel;
    }

    public List<RibbonPanel> GetRibbonPanels(string tabName) => s.pestanas.TryGetValue(tabName, out List<RibbonPanel> p) ? p.ToList() : new List<RibbonPanel>();
    public List<RibbonPanel> GetRibbonPanels() => GetRibbonPanels("Complementos");

    /// <summary>Host hook: the tabs created, in order.</summary>
    public IList<string> RibbonTabNames => s.pestanas.Keys.ToList();

    public void RegisterDockablePane(DockablePaneId id, string windowTitle, IDockablePaneProvider provider) =>
      s.uiApp.RegisterDockablePane(id, windowTitle, provider);

    public DockablePane GetDockablePane(DockablePaneId id) => s.uiApp.GetDockablePane(id);
  }

  public class UIDocument : IDisposable
  {
    private readonly SesionUI s;
    private readonly List<ElementId> abiertas = new List<ElementId>();

    internal UIDocument(SesionUI sesion, Document document)
    {
      s = sesion;
      Document = document;
      Selection = new Selection.Selection(document);
      if (document.ActiveView != null) abiertas.Add(document.ActiveView.Id);
    }

    public Document Document { get; }
    public Selection.Selection Selection { get; }
    public bool IsValidObject => Document.IsValidObject;

    public View ActiveView
    {
      get => Document.ActiveView;
      set
      {
        if (value == null || value.Document != Document) throw new Exceptions.ArgumentException("La vista no es de este documento.");
        if (Document.IsModifiable) throw new Exceptions.InvalidOperationException("Setting active view is temporarily disabled.");
        View anterior = Document.ActiveView;
        Document.ActiveView = value;
        if (!abiertas.Contains(value.Id)) abiertas.Add(value.Id);
        if (s.ActiveUIDocument?.Document == Document && anterior != value) s.ViewActivated(anterior);
      }
    }

    public IList<UIView> GetOpenUIViews() =>
      abiertas.Select(id => Document.GetElement(id)).OfType<View>().Select(v => new UIView(this, v)).ToList();

    internal void CerrarVista(ElementId id)
    {
      if (abiertas.Count == 1) throw new Exceptions.InvalidOperationException("No se puede cerrar la última vista.");
      abiertas.Remove(id);
      if (Document.ActiveView?.Id == id) ActiveView = (View)Document.GetElement(abiertas[0]);
    }

    public bool CanPlaceElementType(ElementType elementType) => elementType.Document == Document;

    public void PostRequestForElementTypePlacement(ElementType elementType) { PlacementRequests.Add(elementType.Id); }
    /// <summary>
    /// The symbol's id is only recorded in PlacementRequests, and the method returns at once. Revit
    /// instead prompts the user to place instances and returns only when placement ends.
    /// </summary>
    public void PromptForFamilyInstancePlacement(FamilySymbol familySymbol) { PlacementRequests.Add(familySymbol.Id); }
    /// <summary>
    /// The body is empty, so nothing is redrawn. In Revit this call redraws the active view.
    /// </summary>
    public void RefreshActiveView() { }
    public void ShowElements(ICollection<ElementId> elementIds) { ShownElementIds.Clear(); ShownElementIds.AddRange(elementIds); }
    public void ShowElements(ElementId elementId) => ShowElements(new List<ElementId> { elementId });

    /// <summary>Host hook: the types the add-in asked the user to place, in order.</summary>
    public List<ElementId> PlacementRequests { get; } = new List<ElementId>();
    /// <summary>Host hook: the elements last shown (zoomed to).</summary>
    public List<ElementId> ShownElementIds { get; } = new List<ElementId>();

    public void Dispose() { }
  }

  public class UIView : IDisposable
  {
    private readonly UIDocument uidoc;
    private readonly View vista;
    internal UIView(UIDocument uidoc, View view) { this.uidoc = uidoc; vista = view; }

    public ElementId ViewId => vista.Id;
    public void Close() => uidoc.CerrarVista(vista.Id);
    /// <summary>
    /// This stub always gives a fixed 1280 by 720 rectangle at the origin. Revit gives the actual
    /// screen rectangle of the view's window.
    /// </summary>
    public Rectangle GetWindowRectangle() => new Rectangle(0, 0, 1280, 720);
    /// <summary>
    /// The corners come from the view's crop box here. Revit reports the corners of the area
    /// currently zoomed to in the view window.
    /// </summary>
    public IList<XYZ> GetZoomCorners() => new List<XYZ> { vista.CropBox.Min, vista.CropBox.Max };
    public void Dispose() { }
  }

  // ---------------------------------------------------------------- commands, events, dialogs

  public enum PostableCommand { Close = 33000, LoadAsGroup = 33001, LoadFamily = 33002, ReloadLatest = 33003 }

  public class RevitCommandId
  {
    private RevitCommandId(PostableCommand command) { Command = command; }
    /// <summary>Host hook: the command this id stands for.</summary>
    public PostableCommand Command { get; }
    public int Id => (int)Command;
    public string Name => "ID_" + Command.ToString().ToUpperInvariant();
    public static RevitCommandId LookupPostableCommandId(PostableCommand postableCommand) => new RevitCommandId(postableCommand);
  }

  public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }

  /// <summary>Runs its handler in the API context of the current session when raised.</summary>
  public class ExternalEvent : IDisposable
  {
    private readonly IExternalEventHandler manejador;
    private ExternalEvent(IExternalEventHandler handler) { manejador = handler; }
    public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

    /// <summary>
    /// The handler runs synchronously inside Raise, with the session last touched by SesionUI.De.
    /// Revit only queues the request and calls the handler later, when Revit is ready to take it.
    /// </summary>
    public ExternalEventRequest Raise()
    {
      SesionUI s = SesionUI.Actual;
      if (s == null) return ExternalEventRequest.Denied;
      // As Revit, an exception in the handler is reported and doesn't end the session.
      try { lock (s) manejador.Execute(s.uiApp); }
      catch (Exception ex) { TaskDialog.Show(manejador.GetName(), ex.Message); }
      return ExternalEventRequest.Accepted;
    }

    public void Dispose() { }
  }

  public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8 }

  public class TaskDialog : IDisposable
  {
    /// <summary>Host hook: the dialogs shown (title, text), in order.</summary>
    public static List<string[]> Shown { get; } = new List<string[]>();

    /// <summary>
    /// Nothing is displayed. The dialog is recorded in Shown and written to the console, and Close
    /// is always returned. In Revit a window appears, and the result depends on how the user
    /// dismisses it.
    /// </summary>
    public static TaskDialogResult Show(string title, string mainInstruction)
    {
      Shown.Add(new[] { title, mainInstruction });
      Console.WriteLine("[TaskDialog] " + title + ": " + mainInstruction);
      return TaskDialogResult.Close;
    }

    public void Dispose() { }
  }

  // ---------------------------------------------------------------- dockable panes

  public enum DockPosition { Top = 1, Left, Right, Bottom, Floating, Tabbed }

  public class DockablePaneId
  {
    public DockablePaneId(Guid value) { Guid = value; }
    public Guid Guid { get; }
  }

  public class DockablePanes
  {
    public class BuiltInDockablePanes { public static DockablePaneId ProjectBrowser => new DockablePaneId(new Guid("B68FC2D4-4CC7-4C39-9A26-1A84F5D1E24B")); }
  }

  public class DockablePaneState
  {
    public DockPosition DockPosition { get; set; } = DockPosition.Tabbed;
    public DockablePaneId TabBehind { get; set; }
  }

  public class DockablePaneProviderData
  {
    private object contenido;
    public System.Windows.FrameworkElement FrameworkElement { get => (System.Windows.FrameworkElement)contenido; set => contenido = value; }
    public DockablePaneState InitialState { get; set; }
    /// <summary>Host hook: the pane's content, untyped.</summary>
    public object Content => contenido;
  }

  public class DockablePane : IDisposable
  {
    private readonly SesionUI s;
    internal bool visible;
    internal DockablePane(SesionUI sesion, DockablePaneId id, string title) { s = sesion; Id = id; Title = title; }

    public DockablePaneId Id { get; }
    public string Title { get; }
    /// <summary>Host hook: what the provider set up at registration.</summary>
    public DockablePaneProviderData ProviderData { get; internal set; }
    public bool IsShown() => visible;
    public void Show() { if (!visible) { visible = true; s.FrameVisibilityChanged(this); } }
    public void Hide() { if (visible) { visible = false; s.FrameVisibilityChanged(this); } }
    public void Dispose() { }
  }

  // ---------------------------------------------------------------- ribbon

  public enum ContextualHelpType { None, Url, ContextId, ChmFile, HelpFile }

  public class ContextualHelp
  {
    public ContextualHelp(ContextualHelpType helpType, string helpPath) { HelpType = helpType; HelpPath = helpPath; }
    public ContextualHelpType HelpType { get; }
    public string HelpPath { get; }
  }

  public enum RibbonItemType { PushButton, PulldownButton, SplitButton, ToggleButton, RadioButtonGroup, ComboBox, TextBox, Separator }

  public abstract class RibbonItemData
  {
    private ContextualHelp ayuda;
    protected RibbonItemData(string name) { Name = name; }
    public string Name { get; }
    public string ToolTip { get; set; }
    public void SetContextualHelp(ContextualHelp contextualHelp) { ayuda = contextualHelp; }
    public ContextualHelp GetContextualHelp() => ayuda;
  }

  public abstract class ButtonData : RibbonItemData
  {
    internal object imagen, imagenGrande;
    protected ButtonData(string name, string text) : base(name) { Text = text; }
    public string Text { get; set; }
    public System.Windows.Media.ImageSource Image { get => (System.Windows.Media.ImageSource)imagen; set => imagen = value; }
    public System.Windows.Media.ImageSource LargeImage { get => (System.Windows.Media.ImageSource)imagenGrande; set => imagenGrande = value; }
  }

  public class PushButtonData : ButtonData
  {
    public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
    {
      AssemblyName = assemblyName; ClassName = className;
    }

    public string AssemblyName { get; set; }
    public string ClassName { get; set; }
  }

  public class RibbonItem
  {
    private ContextualHelp ayuda;
    internal RibbonItem(string name, RibbonItemType type) { Name = name; ItemType = type; }
    public string Name { get; }
    public RibbonItemType ItemType { get; }
    public string ItemText { get; set; }
    public string ToolTip { get; set; }
    public bool Enabled { get; set; } = true;
    public void SetContextualHelp(ContextualHelp contextualHelp) { ayuda = contextualHelp; }
    public ContextualHelp GetContextualHelp() => ayuda;
  }

  public class RibbonButton : RibbonItem
  {
    internal object imagen, imagenGrande;
    internal RibbonButton(string name, RibbonItemType type) : base(name, type) { }
    public System.Windows.Media.ImageSource Image { get => (System.Windows.Media.ImageSource)imagen; set => imagen = value; }
    public System.Windows.Media.ImageSource LargeImage { get => (System.Windows.Media.ImageSource)imagenGrande; set => imagenGrande = value; }
    /// <summary>Host hook: whether an image was given (untyped, so that hosts without WPF can ask).</summary>
    public bool HasImage => imagen != null;
    public bool HasLargeImage => imagenGrande != null;
  }

  public class PushButton : RibbonButton
  {
    internal PushButton(PushButtonData d) : base(d.Name, RibbonItemType.PushButton)
    {
      ItemText = d.Text; ToolTip = d.ToolTip; AssemblyName = d.AssemblyName; ClassName = d.ClassName;
      imagen = d.imagen; imagenGrande = d.imagenGrande;
      SetContextualHelp(d.GetContextualHelp());
    }

    public string AssemblyName { get; }
    public string ClassName { get; }
  }

  public class RibbonPanel
  {
    private readonly List<RibbonItem> contenido = new List<RibbonItem>();
    internal RibbonPanel(string name) { Name = name; Title = name; }

    public string Name { get; set; }
    public string Title { get; set; }
    public bool Enabled { get; set; } = true;

    public RibbonItem AddItem(RibbonItemData itemData)
    {
      if (contenido.Any(i => i.Name == itemData.Name)) throw new Exceptions.ArgumentException("Ya existe el elemento " + itemData.Name);
      // Any data that is not a PushButtonData fails this cast with an InvalidCastException.
      // Revit's AddItem also accepts other item data, such as pulldown or split buttons, and
      // returns the matching item type.
      var boton = new PushButton((PushButtonData)itemData);
      contenido.Add(boton);
      return boton;
    }

    public void AddSeparator() { contenido.Add(new RibbonItem("", RibbonItemType.Separator)); }
    public IList<RibbonItem> GetItems() => contenido.Where(i => i.ItemType != RibbonItemType.Separator).ToList();
    /// <summary>Host hook: the items and separators, in order.</summary>
    public IList<RibbonItem> Contents => contenido.ToList();
  }
}

namespace Autodesk.Revit.UI.Events
{
  using Autodesk.Revit.DB.Events;

  public class IdlingEventArgs : RevitAPIEventArgs { }

  public class ViewActivatedEventArgs : RevitAPIEventArgs
  {
    public ViewActivatedEventArgs(Document document, View currentActiveView, View previousActiveView)
    {
      Document = document; CurrentActiveView = currentActiveView; PreviousActiveView = previousActiveView;
    }

    public Document Document { get; }
    public View CurrentActiveView { get; }
    public View PreviousActiveView { get; }
  }

  public class DialogBoxShowingEventArgs : RevitAPIPreEventArgs
  {
    public DialogBoxShowingEventArgs(string dialogId) { DialogId = dialogId; }
    public string DialogId { get; }
    /// <summary>Host hook: the answer the add-in gave, if any.</summary>
    public int? OverriddenResult { get; private set; }
    public bool OverrideResult(int resultCode) { OverriddenResult = resultCode; return true; }
  }

  public class DockableFrameVisibilityChangedEventArgs : RevitAPIEventArgs
  {
    public DockableFrameVisibilityChangedEventArgs(DockablePaneId paneId, bool shown) { PaneId = paneId; DockableFrameShown = shown; }
    public DockablePaneId PaneId { get; }
    public bool DockableFrameShown { get; }
  }
}

namespace Autodesk.Revit.UI.Selection
{
  public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face, LinkedElement, Subelement }

  public interface ISelectionFilter
  {
    bool AllowElement(Element elem);
    bool AllowReference(Reference reference, XYZ position);
  }

  /// <summary>The selected elements. Picking takes from the current selection (the host selects first).</summary>
  public class Selection : IDisposable
  {
    private readonly Document doc;
    private List<ElementId> ids = new List<ElementId>();
    internal Selection(Document doc) { this.doc = doc; }

    public ICollection<ElementId> GetElementIds() => ids.Where(i => doc.GetElement(i) != null).ToList();
    public void SetElementIds(ICollection<ElementId> elementIds) { ids = elementIds.ToList(); }

    public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt) =>
      PickObjects(objectType, selectionFilter, statusPrompt).FirstOrDefault() ?? throw new Exceptions.OperationCanceledException("Selección cancelada.");

    public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
    {
      // Both objectType and AllowReference are ignored here, so every pick yields whole-element
      // references. Revit honours the requested object type, so faces, edges or points can also be
      // picked.
      var r = GetElementIds().Select(doc.GetElement).Where(e => selectionFilter == null || selectionFilter.AllowElement(e)).Select(e => new Reference(e)).ToList();
      // An empty selection, or one the filter rejects entirely, is treated as a cancel. Revit
      // throws this only when the user actually cancels the pick.
      if (r.Count == 0) throw new Exceptions.OperationCanceledException("Selección cancelada.");
      return r;
    }

    public void Dispose() { }
  }
}

namespace Autodesk.Windows
{
  public class RibbonTab
  {
    public string Id { get; set; }
    public string Title { get; set; }
  }

  public class RibbonControl { public ObservableCollection<RibbonTab> Tabs { get; } = new ObservableCollection<RibbonTab>(); }

  public static class ComponentManager { public static RibbonControl Ribbon { get; } = new RibbonControl(); }
}
