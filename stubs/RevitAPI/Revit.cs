// Stand-in for the Revit API (RevitAPI.dll, RevitAPIUI.dll, AdWindows.dll): only the types and
// members that the add-in calls, doing plain in-memory work. Not Autodesk code.
//
// Files: Revit.cs (ApplicationServices, Attributes, Creation, Exceptions, DB.Events),
// DB.cs (ids, units, geometry, transactions, failures), DB.Document.cs (Document, collector,
// filters, the text file format of documents), DB.Elements.cs (elements and their types),
// DB.Parameters.cs (parameters, definitions, shared parameter files, bindings, family manager),
// DB.Visual.cs (appearance assets), UI.cs (Autodesk.Revit.UI*, Autodesk.Windows).
//
// Host hooks (not Revit API; for the stand-in host program and tests):
//   new Application()                      the session; VersionNumber is settable.
//   new UIControlledApplication(app)       given to IExternalApplication.OnStartup; records the
//                                          ribbon (RibbonTabNames, GetRibbonPanels, RibbonPanel.Contents).
//   new UIApplication(app)                 every UIApplication of one Application shares its state.
//   uiapp.OpenAndActivateDocument(path) / uiapp.ActivateDocument(doc)   sets the active document.
//   app.OpenDocumentFile(path), app.NewProjectDocument(UnitSystem.Metric), new Document(app, title)
//   doc.AddElement(element)                adds an element made with its public constructor
//                                          (new Level(..), new WallType(..), new Wall(type), new Material(..),
//                                          new Family(..), new FamilySymbol(family, ..), new FamilyInstance(symbol), ...).
//   doc.Elements, doc.Warnings              all elements; warnings left by committed transactions.
//   doc.AddWarning(text[, severity])       a failure posted in the open transaction (its IFailuresPreprocessor sees it).
//   element.SetLevelId / SetLocation / SetBoundingBox / SetGeometry, hostObject.SetArea, group.AddMember,
//   view.HideElement, family.AddFamilyParameter, element.AddParameter(new Parameter(new InternalDefinition(..), value)),
//   familyInstance.AddConnector(new Connector { .. }) (an MEP instance: its MEPModel and connectors).
//   Changes to elements outside a transaction throw, as in Revit (AddElement is allowed outside one).
//   uiapp.RaiseIdling(), RaiseViewActivated(previous), RaiseDialogBoxShowing(dialogId),
//   app.ControlledApplication.RaiseApplicationInitialized(); DocumentChanged is raised by
//   Transaction.Commit with the ids added, modified and deleted in it.
//   uiapp.PostedCommands, uidoc.ShownElementIds, uidoc.PlacementRequests, uiapp.DockablePanes,
//   DialogBoxShowingEventArgs.OverriddenResult, TaskDialog.Shown: what the add-in asked for.
//   DockablePane.Show/Hide raise DockableFrameVisibilityChanged; DockablePane.ProviderData holds what
//   IDockablePaneProvider.SetupDockablePane set. uictl.RibbonTabNames, uictl.GetRibbonPanels(tab),
//   RibbonPanel.Contents (items and separators, in order), PushButton.AssemblyName/ClassName: the ribbon.
//   ExternalEvent.Raise runs the handler at once with the UIApplication of the latest session.
//   ExternalCommandData(uiapp): the data a host hands to IExternalCommand.Execute.
// Documents are kept in files of a small text format, described in DB.Document.cs.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
  /// <summary>The Revit session: documents, shared parameter file, and the state the UI shares.</summary>
  public class Application : IDisposable
  {
    public Application()
    {
      Create = new Creation.Application();
      Documents = new DocumentSet();
      ControlledApplication = new ControlledApplication(this);
    }

    public Creation.Application Create { get; }
    public DocumentSet Documents { get; }
    public string VersionNumber { get; set; } = "2021";
    public string SharedParametersFilename { get; set; } = "";
    /// <summary>Host hook: the events side of this session.</summary>
    public ControlledApplication ControlledApplication { get; }
    internal UI.SesionUI ui;

    /// <summary>Reads the shared parameter file named by SharedParametersFilename (null if there is none).</summary>
    public DefinitionFile OpenSharedParameterFile()
    {
      if (string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename))
        return null;
      return DefinitionFile.Leer(SharedParametersFilename);
    }

    public Document NewProjectDocument(UnitSystem unitSystem)
    {
      var doc = new Document(this, "Proyecto" + (Documents.Size + 1));
      doc.GetUnits().SistemaInicial(unitSystem);
      return doc;
    }

    public Document OpenDocumentFile(string fileName)
    {
      if (!File.Exists(fileName)) throw new Exceptions.FileNotFoundException("No existe el archivo " + fileName);
      return Document.LeerArchivo(this, fileName);
    }

    public Document OpenDocumentFile(ModelPath modelPath, OpenOptions openOptions)
    {
      return OpenDocumentFile(modelPath.Ruta);
    }

    public void Dispose() { }
  }

  /// <summary>The application-wide events an add-in subscribes to at start-up.</summary>
  public class ControlledApplication : IDisposable
  {
    private readonly Application app;
    internal ControlledApplication(Application app) { this.app = app; }

    public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized;
    public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

    /// <summary>Host hook: Revit has finished starting.</summary>
    public void RaiseApplicationInitialized()
    {
      ApplicationInitialized?.Invoke(app, new ApplicationInitializedEventArgs());
    }

    internal void RaiseDocumentChanged(DocumentChangedEventArgs args)
    {
      DocumentChanged?.Invoke(app, args);
    }

    public void Dispose() { }
  }
}

namespace Autodesk.Revit.Attributes
{
  public enum TransactionMode { Automatic, Manual, ReadOnly }
  public enum RegenerationOption { Automatic, Manual }

  [AttributeUsage(AttributeTargets.Class)]
  public class TransactionAttribute : Attribute
  {
    public TransactionAttribute(TransactionMode mode) { Mode = mode; }
    public TransactionMode Mode { get; }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class RegenerationAttribute : Attribute
  {
    public RegenerationAttribute(RegenerationOption option) { Option = option; }
    public RegenerationOption Option { get; }
  }
}

namespace Autodesk.Revit.Creation
{
  using Autodesk.Revit.DB;

  public class Application
  {
    public CategorySet NewCategorySet() => new CategorySet();
    public Options NewGeometryOptions() => new Options();
    public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);
    public TypeBinding NewTypeBinding(CategorySet categorySet) => new TypeBinding(categorySet);
  }

  public class Document
  {
    private readonly DB.Document doc;
    internal Document(DB.Document doc) { this.doc = doc; }

    /// <summary>Makes a new group type and a group holding the given elements.</summary>
    public Group NewGroup(ICollection<ElementId> elementIds)
    {
      doc.ComprobarModificable();
      int n = 1;
      while (doc.Elementos.Exists(e => e is GroupType && e.Name == "Grupo " + n)) n++;
      var tipo = new GroupType("Grupo " + n);
      doc.AddElement(tipo);
      var grupo = new Group(tipo);
      doc.AddElement(grupo);
      foreach (ElementId id in elementIds)
      {
        Element e = doc.GetElement(id);
        if (e == null) throw new Exceptions.ArgumentException("El elemento " + id + " no existe.");
        grupo.miembros.Add(id);
        doc.Cambiar(e, e.GroupId, v => e.GroupId = v, grupo.Id);
      }
      return grupo;
    }

    /// <summary>Places a new group of the type: copies of the members of the type's first group.</summary>
    public Group PlaceGroup(XYZ location, GroupType groupType)
    {
      doc.ComprobarModificable();
      Group modelo = null;
      foreach (Group g in groupType.Groups) { modelo = g; break; }
      var grupo = new Group(groupType);
      grupo.SetLocation(new LocationPoint(location));
      doc.AddElement(grupo);
      if (modelo != null)
        foreach (ElementId id in modelo.miembros)
        {
          Element copia = doc.GetElement(id).Copiar();
          doc.AddElement(copia);
          copia.GroupId = grupo.Id;
          grupo.miembros.Add(copia.Id);
        }
      return grupo;
    }
  }
}

namespace Autodesk.Revit.Exceptions
{
  public class ArgumentException : System.ArgumentException { public ArgumentException(string message) : base(message) { } }

  public class InvalidOperationException : System.InvalidOperationException { public InvalidOperationException(string message) : base(message) { } }

  public class ModificationOutsideTransactionException : InvalidOperationException
  {
    public ModificationOutsideTransactionException(string message) : base(message) { }
  }

  public class OperationCanceledException : System.OperationCanceledException { public OperationCanceledException(string message) : base(message) { } }

  public class FileNotFoundException : System.IO.FileNotFoundException { public FileNotFoundException(string message) : base(message) { } }
}

namespace Autodesk.Revit.DB.Events
{
  public class RevitAPIEventArgs : EventArgs { }
  public class RevitAPIPreEventArgs : RevitAPIEventArgs { }
  public class ApplicationInitializedEventArgs : RevitAPIEventArgs { }

  public class DocumentClosingEventArgs : RevitAPIPreEventArgs
  {
    public DocumentClosingEventArgs(Document document) { Document = document; }
    public Document Document { get; }
  }

  public class DocumentChangedEventArgs : RevitAPIEventArgs
  {
    private readonly Document doc;
    private readonly ICollection<ElementId> added, modified, deleted;

    public DocumentChangedEventArgs(Document document, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted)
    {
      doc = document; this.added = added; this.modified = modified; this.deleted = deleted;
    }

    public Document GetDocument() => doc;
    public ICollection<ElementId> GetAddedElementIds() => new List<ElementId>(added);
    public ICollection<ElementId> GetModifiedElementIds() => new List<ElementId>(modified);
    public ICollection<ElementId> GetDeletedElementIds() => new List<ElementId>(deleted);
  }
}
