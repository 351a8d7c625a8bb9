// Stand-in for the Revit API (RevitAPI.dll), namespace Autodesk.Revit.DB and its
// sub-namespaces Architecture, Mechanical, Plumbing, Electrical, Structure, ExtensibleStorage:
// the elements a document holds. Each element type has a public constructor for hosts and
// tests; doc.AddElement gives the element its id. Not Autodesk code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Autodesk.Revit.DB
{
  public class Element : IDisposable
  {
    internal Document doc;
    internal ElementId id = ElementId.InvalidElementId;
    internal bool borrado;
    internal ElementType tipo;
    internal BuiltInCategory categoria = BuiltInCategory.INVALID;
    internal List<Parameter> parametros = new List<Parameter>();
    private string nombre;
    private string guid = Guid.NewGuid().ToString();
    private Location ubicacion;
    private BoundingBoxXYZ caja;
    private List<GeometryObject> geometria;

    protected Element(string name) { nombre = name; }

    public ElementId Id => id;
    public string UniqueId => guid + "-" + id.IntegerValue.ToString("x8");
    public Document Document => doc;
    public bool IsValidObject => !borrado;
    public bool IsTransient => false;
    public ElementId GroupId { get; internal set; } = ElementId.InvalidElementId;
    public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;
    public Location Location => ubicacion;
    internal virtual BuiltInCategory CategoriaBase => categoria;
    public Category Category => doc?.Settings.Categories.get_Item(CategoriaBase);

    /// <summary>The element's own name; an instance without one shows the name of its type.</summary>
    public string Name
    {
      get => nombre ?? tipo?.Name ?? "";
      set
      {
        if (this is ElementType && doc != null && doc.Elementos.Any(e => e != this && e.GetType() == GetType() && e.Name == value
                                                                    && (!(e is FamilySymbol s) || s.Family == ((FamilySymbol)this).Family)))
          throw new Exceptions.ArgumentException("Ya existe un tipo con el nombre " + value);
        Cambiar(nombre, v => nombre = v, value);
      }
    }

    /// <summary>Changes a value through the document, so that the open transaction records (and can undo) it.</summary>
    internal void Cambiar<T>(T anterior, Action<T> poner, T nuevo)
    {
      if (doc == null || doc.cargando) poner(nuevo);
      else doc.Cambiar(this, anterior, poner, nuevo);
    }

    public ElementId GetTypeId() => tipo?.Id ?? ElementId.InvalidElementId;

    public ElementId ChangeTypeId(ElementId typeId)
    {
      var nuevo = doc.GetElement(typeId) as ElementType ?? throw new Exceptions.ArgumentException("El tipo " + typeId + " no existe.");
      Cambiar(tipo, v => tipo = v, nuevo);
      return Id;
    }

    // host hooks
    public void SetLevelId(ElementId levelId) { LevelId = levelId; }
    public void SetLocation(Location location) { ubicacion = location; }
    public void SetBoundingBox(BoundingBoxXYZ box) { caja = box; }
    public void SetGeometry(params GeometryObject[] objects) { geometria = objects.ToList(); }

    public void AddParameter(Parameter parameter)
    {
      parameter.owner = this;
      parametros.Add(parameter);
    }

    /// <summary>
    /// The view argument is ignored and every view gets the box that SetBoundingBox stored, or null
    /// if none was set. In Revit the result depends on the view: passing null gives the model box,
    /// and passing a view can give a box fitted to that view.
    /// </summary>
    public BoundingBoxXYZ get_BoundingBox(View view) => caja;
    /// <summary>
    /// The options are ignored, so detail level and view have no effect here. Unlike Revit, the
    /// objects given to SetGeometry come back as they are, and the result is null until SetGeometry
    /// has been called.
    /// </summary>
    public GeometryElement get_Geometry(Options options) => geometria == null ? null : new GeometryElement(geometria);
    public bool IsHidden(View view) => view.ocultos.Contains(Id.IntegerValue);

    /// <summary>Adds the parameters that the document's bindings give to this element's category, and drops those unbound since.</summary>
    internal void AsegurarVinculados()
    {
      if (doc == null) return;
      Category cat = Category;
      var aplicables = doc.ParameterBindings.lista
        .Where(b => cat != null && ((ElementBinding)b.binding).Categories.Contains(cat) && (b.binding is TypeBinding) == (this is ElementType)).ToList();
      parametros.RemoveAll(p => p.vinculado && !aplicables.Any(b => b.def.Name == p.Definition.Name));
      foreach (var b in aplicables)
        if (!parametros.Any(p => p.Definition.Name == b.def.Name))
          parametros.Add(new Parameter(b.def) { owner = this, vinculado = true });
    }

    public ParameterSet Parameters
    {
      get { AsegurarVinculados(); var s = new ParameterSet(); s.lista.AddRange(parametros); return s; }
    }

    public IList<Parameter> GetOrderedParameters() { AsegurarVinculados(); return parametros.ToList(); }

    public Parameter LookupParameter(string name)
    {
      AsegurarVinculados();
      return parametros.FirstOrDefault(p => p.Definition.Name == name);
    }

    public Parameter get_Parameter(BuiltInParameter parameterId) => parametros.FirstOrDefault(p => p.bip == parameterId && p.bip != BuiltInParameter.INVALID);

    /// <summary>Materials of the element: those of its type's layers, and those its parameters name.</summary>
    public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials)
    {
      var ids = new List<ElementId>();
      // Asking for paint materials gives an empty list in this stub, whereas Revit returns the
      // materials painted onto the element's faces.
      if (returnPaintMaterials) return ids;
      if (tipo is HostObjAttributes h && h.estructura != null) ids.AddRange(h.estructura.capas.Select(c => c.MaterialId));
      foreach (Parameter p in parametros.Concat(tipo?.parametros ?? new List<Parameter>()))
        if (p.StorageType == StorageType.ElementId && doc?.GetElement(p.AsElementId()) is Material) ids.Add(p.AsElementId());
      return ids.Where(i => i.IntegerValue >= 0).Distinct().ToList();
    }

    public double GetMaterialArea(ElementId materialId, bool usePaintMaterial)
    {
      // In Revit the area is measured from the element's geometry. Here paint materials, non-host
      // elements and types without layers give 0. Otherwise the result is the area set by SetArea
      // times the number of layers that use the material. For example, an area of 10 with two
      // layers of the material gives 20.
      if (usePaintMaterial || !(this is HostObject ho) || !(tipo is HostObjAttributes h) || h.estructura == null) return 0;
      return ho.area * h.estructura.capas.Count(c => c.MaterialId == materialId);
    }

    /// <summary>
    /// The phase argument is only checked for being a Phase. Any Phase gives New and anything else
    /// gives None, whereas Revit works out the element's real status from its created and
    /// demolished phases.
    /// </summary>
    public ElementOnPhaseStatus GetPhaseStatus(ElementId phaseId) => doc.GetElement(phaseId) is Phase ? ElementOnPhaseStatus.New : ElementOnPhaseStatus.None;

    internal virtual void Anadido() { }

    /// <summary>A copy not yet in any document.</summary>
    internal virtual Element Copiar()
    {
      var c = (Element)MemberwiseClone();
      c.doc = null; c.id = ElementId.InvalidElementId; c.borrado = false; c.guid = Guid.NewGuid().ToString();
      c.parametros = parametros.Select(p => p.Copiar(c)).ToList();
      return c;
    }

    public void Dispose() { }
  }

  public class ElementType : Element
  {
    private readonly string familiaSistema;
    protected ElementType(string name, string systemFamilyName) : base(name) { familiaSistema = systemFamilyName; }

    public virtual string FamilyName => familiaSistema;

    public ElementType Duplicate(string name)
    {
      doc.ComprobarModificable();
      var copia = (ElementType)Copiar();
      copia.Name = name;
      if (doc.Elementos.Any(e => e.GetType() == GetType() && e.Name == name && (!(e is FamilySymbol s) || s.Family == ((FamilySymbol)this).Family)))
        throw new Exceptions.ArgumentException("Ya existe un tipo con el nombre " + name);
      doc.AddElement(copia);
      return copia;
    }

    /// <summary>A picture of the type: its name drawn on white.</summary>
    public System.Drawing.Bitmap GetPreviewImage(System.Drawing.Size size)
    {
      var bmp = new System.Drawing.Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
      using (var g = System.Drawing.Graphics.FromImage(bmp))
      {
        g.Clear(System.Drawing.Color.White);
        g.DrawString(Name, new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 10), System.Drawing.Brushes.Black, 2, 2);
      }
      return bmp;
    }
  }

  public class ElementSet : APIObject, IEnumerable
  {
    internal readonly List<Element> lista = new List<Element>();
    public int Size => lista.Count;
    public IEnumerator GetEnumerator() => lista.ToList().GetEnumerator();
  }

  // ---------------------------------------------------------------- host objects and compound structures

  public enum MaterialFunctionAssignment { None = 0, Structure = 1, Substrate = 2, Insulation = 3, Finish1 = 4, Finish2 = 5, Membrane = 100, StructuralDeck = 200 }
  public enum ShellLayerType { Exterior, Interior }
  public enum CompoundStructureError { NoLayers, LayerTooThin, MembraneNotThin, TooManyShellLayers, NoCoreLayer }

  public class CompoundStructureLayer : APIObject
  {
    public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
    {
      Width = width; Function = function; MaterialId = materialId;
    }

    public double Width { get; set; }
    public MaterialFunctionAssignment Function { get; set; }
    public ElementId MaterialId { get; set; }
    internal CompoundStructureLayer Copia() => new CompoundStructureLayer(Width, Function, MaterialId);
  }

  /// <summary>The layers of a wall, floor, roof or ceiling type, exterior first.</summary>
  public class CompoundStructure : APIObject
  {
    internal List<CompoundStructureLayer> capas;
    private int exterior, interior;

    internal CompoundStructure(IEnumerable<CompoundStructureLayer> layers) { capas = layers.Select(c => c.Copia()).ToList(); }
    public IList<CompoundStructureLayer> GetLayers() => capas.Select(c => c.Copia()).ToList();

    public void SetLayers(IList<CompoundStructureLayer> layers)
    {
      capas = layers.Select(c => c.Copia()).ToList();
      exterior = Math.Min(exterior, capas.Count);
      interior = Math.Min(interior, capas.Count - exterior);
    }

    public int GetNumberOfShellLayers(ShellLayerType shellLayerType) => shellLayerType == ShellLayerType.Exterior ? exterior : interior;

    public void SetNumberOfShellLayers(ShellLayerType shellLayerType, int numLayers)
    {
      int otro = shellLayerType == ShellLayerType.Exterior ? interior : exterior;
      if (numLayers < 0 || numLayers + otro > capas.Count) throw new Exceptions.ArgumentException("Número de capas de acabado no válido.");
      if (shellLayerType == ShellLayerType.Exterior) exterior = numLayers; else interior = numLayers;
    }

    public bool IsValid(Document doc, out IDictionary<int, CompoundStructureError> errMap, out IDictionary<int, int> twoLayerErrorsMap)
    {
      errMap = new Dictionary<int, CompoundStructureError>();
      twoLayerErrorsMap = new Dictionary<int, int>();
      if (capas.Count == 0) errMap[-1] = CompoundStructureError.NoLayers;
      else if (exterior + interior >= capas.Count) errMap[-1] = CompoundStructureError.NoCoreLayer;
      for (int i = 0; i < capas.Count; i++)
      {
        if (capas[i].Function == MaterialFunctionAssignment.Membrane && capas[i].Width != 0) errMap[i] = CompoundStructureError.MembraneNotThin;
        else if (capas[i].Function != MaterialFunctionAssignment.Membrane && capas[i].Width <= 0) errMap[i] = CompoundStructureError.LayerTooThin;
      }
      return errMap.Count == 0;
    }

    internal CompoundStructure Copia() => new CompoundStructure(capas) { exterior = exterior, interior = interior };
  }

  public class HostObjAttributes : ElementType
  {
    internal CompoundStructure estructura;

    protected HostObjAttributes(string name, string systemFamilyName, BuiltInCategory category, CompoundStructureLayer[] layers) : base(name, systemFamilyName)
    {
      categoria = category;
      if (layers.Length > 0) estructura = new CompoundStructure(layers);
    }

    public CompoundStructure GetCompoundStructure() => estructura?.Copia();

    public void SetCompoundStructure(CompoundStructure structure)
    {
      if (!structure.IsValid(doc, out _, out _)) throw new Exceptions.ArgumentException("La estructura no es válida.");
      Cambiar(estructura, v => estructura = v, structure.Copia());
    }

    internal override Element Copiar()
    {
      var c = (HostObjAttributes)base.Copiar();
      c.estructura = estructura?.Copia();
      return c;
    }
  }

  public class WallType : HostObjAttributes
  {
    public WallType(string name, params CompoundStructureLayer[] layers) : base(name, "Muro básico", BuiltInCategory.OST_Walls, layers) { }
  }

  public class FloorType : HostObjAttributes
  {
    public FloorType(string name, params CompoundStructureLayer[] layers) : base(name, "Suelo", BuiltInCategory.OST_Floors, layers) { }
  }

  public class RoofType : HostObjAttributes
  {
    public RoofType(string name, params CompoundStructureLayer[] layers) : base(name, "Cubierta básica", BuiltInCategory.OST_Roofs, layers) { }
  }

  public class CeilingType : HostObjAttributes
  {
    public CeilingType(string name, params CompoundStructureLayer[] layers) : base(name, "Techo compuesto", BuiltInCategory.OST_Ceilings, layers) { }
  }

  public class HostObject : Element
  {
    internal double area;
    protected HostObject(HostObjAttributes type, BuiltInCategory category) : base(null) { tipo = type; categoria = category; }
    /// <summary>Host hook: the area GetMaterialArea gives for each layer of a material.</summary>
    public void SetArea(double area) { this.area = area; }
  }

  public class Wall : HostObject
  {
    public Wall(WallType type) : base(type, BuiltInCategory.OST_Walls) { }
    public WallType WallType { get => (WallType)tipo; set => ChangeTypeId(value.Id); }
  }

  public class CeilingAndFloor : HostObject { protected CeilingAndFloor(HostObjAttributes type, BuiltInCategory category) : base(type, category) { } }

  public class Floor : CeilingAndFloor
  {
    public Floor(FloorType type) : base(type, BuiltInCategory.OST_Floors) { }
    public FloorType FloorType { get => (FloorType)tipo; set => ChangeTypeId(value.Id); }
  }

  public class Ceiling : CeilingAndFloor { public Ceiling(CeilingType type) : base(type, BuiltInCategory.OST_Ceilings) { } }

  public class RoofBase : HostObject
  {
    protected RoofBase(RoofType type) : base(type, BuiltInCategory.OST_Roofs) { }
    public RoofType RoofType { get => (RoofType)tipo; set => ChangeTypeId(value.Id); }
  }

  public class FootPrintRoof : RoofBase { public FootPrintRoof(RoofType type) : base(type) { } }

  public abstract class MEPCurve : HostObject
  {
    protected MEPCurve(HostObjAttributes type, BuiltInCategory category) : base(type, category) { }
    public ConnectorManager ConnectorManager { get; } = new ConnectorManager();
  }

  // ---------------------------------------------------------------- families

  public enum FamilyPlacementType { OneLevelBased, OneLevelBasedHosted, TwoLevelsBased, ViewBased, WorkPlaneBased, CurveBased, Adaptive, Invalid }

  public class Family : Element
  {
    internal List<FamilyParameter> parametrosFamilia = new List<FamilyParameter>();

    /// <summary>Host hook: a loaded family of the category; its types are FamilySymbols made with new FamilySymbol(family, name).</summary>
    public Family(string name, BuiltInCategory category) : base(name) { categoria = category; }

    internal override BuiltInCategory CategoriaBase => BuiltInCategory.INVALID;
    public Category FamilyCategory => doc?.Settings.Categories.get_Item(categoria);
    public ElementId FamilyCategoryId => new ElementId(categoria);
    /// <summary>
    /// Fixed for every family here, whereas in Revit the placement type comes from the family's
    /// template and can also be hosted, work-plane based, curve based, adaptive and so on.
    /// </summary>
    public FamilyPlacementType FamilyPlacementType => FamilyPlacementType.OneLevelBased;
    /// <summary>
    /// Always true in this stub, whereas Revit reports false for families that cannot be opened in
    /// the family editor.
    /// </summary>
    public bool IsEditable => true;
    public ISet<ElementId> GetFamilySymbolIds() => new HashSet<ElementId>(Simbolos().Select(s => s.Id));
    internal IEnumerable<FamilySymbol> Simbolos() => doc?.Elementos.OfType<FamilySymbol>().Where(s => s.familia == this).ToList() ?? new List<FamilySymbol>();

    /// <summary>Host hook: a parameter of the family (of its types, or of its instances).</summary>
    public void AddFamilyParameter(string name, ParameterType type, bool isInstance)
    {
      parametrosFamilia.Add(new FamilyParameter(doc, new InternalDefinition(name, type), isInstance));
    }

    internal override Element Copiar()
    {
      var c = (Family)base.Copiar();
      c.parametrosFamilia = parametrosFamilia.ToList();
      return c;
    }
  }

  public class InsertableObject : ElementType { protected InsertableObject(string name, string systemFamilyName) : base(name, systemFamilyName) { } }

  public class FamilySymbol : InsertableObject
  {
    internal Family familia;
    internal Dictionary<string, object> valoresInstancia = new Dictionary<string, object>();
    internal bool activo;

    public FamilySymbol(Family family, string name) : base(name, null)
    {
      familia = family;
      PonerValores(new Dictionary<string, object>());
    }

    public Family Family => familia;
    public override string FamilyName => familia.Name;
    internal override BuiltInCategory CategoriaBase => familia.categoria;
    public bool IsActive => activo;

    public void Activate()
    {
      if (!activo) Cambiar(activo, v => activo = v, true);
    }

    internal override void Anadido() { activo = doc.cargando; }

    /// <summary>Sets the values of the family's parameters for this type (instance ones are the defaults of its instances).</summary>
    internal void PonerValores(Dictionary<string, object> valores)
    {
      var antes = valoresInstancia;
      var nuevos = new Dictionary<string, object>(antes);
      foreach (FamilyParameter fp in familia.parametrosFamilia)
      {
        valores.TryGetValue(fp.Definition.Name, out object v);
        if (fp.IsInstance) { if (v != null || !nuevos.ContainsKey(fp.Definition.Name)) nuevos[fp.Definition.Name] = v; continue; }
        Parameter p = parametros.FirstOrDefault(x => !x.vinculado && x.Definition.Name == fp.Definition.Name);
        if (p == null) { AddParameter(p = new Parameter(fp.Definition) { soloLectura = fp.IsDeterminedByFormula }); }
        if (v != null && !Equals(p.valor, v)) Cambiar(p.valor, p.Poner, v);
      }
      valoresInstancia = nuevos;
      doc?.Deshacer(() => valoresInstancia = antes);
    }

    internal Dictionary<string, object> ValoresFamilia()
    {
      var d = new Dictionary<string, object>(valoresInstancia);
      foreach (Parameter p in parametros.Where(x => !x.vinculado && x.bip == BuiltInParameter.INVALID)) d[p.Definition.Name] = p.valor;
      return d;
    }

    internal override Element Copiar()
    {
      var c = (FamilySymbol)base.Copiar();
      c.valoresInstancia = new Dictionary<string, object>(valoresInstancia);
      return c;
    }
  }

  public class Instance : Element { protected Instance(ElementType type) : base(null) { tipo = type; } }

  public class FamilyInstance : Instance
  {
    public FamilyInstance(FamilySymbol symbol, Element host = null, FamilyInstance superComponent = null) : base(symbol)
    {
      Host = host;
      SuperComponent = superComponent;
      foreach (FamilyParameter fp in symbol.Family.parametrosFamilia.Where(p => p.IsInstance))
      {
        symbol.valoresInstancia.TryGetValue(fp.Definition.Name, out object v);
        AddParameter(new Parameter(fp.Definition, v) { soloLectura = fp.IsDeterminedByFormula });
      }
    }

    internal override BuiltInCategory CategoriaBase => Symbol.familia.categoria;
    public FamilySymbol Symbol { get => (FamilySymbol)tipo; set => ChangeTypeId(value.Id); }
    public Element Host { get; }
    public Element SuperComponent { get; }
    /// <summary>Null unless the host gave the instance connectors (AddConnector).</summary>
    public MEPModel MEPModel { get; private set; }
    /// <summary>Host hook: a connector of this MEP instance.</summary>
    public void AddConnector(Connector connector) { (MEPModel = MEPModel ?? new MEPModel()).ConnectorManager.Connectors.Insert(connector); }
    public ICollection<ElementId> GetSubComponentIds() => doc.Elementos.OfType<FamilyInstance>().Where(i => i.SuperComponent == this).Select(i => i.Id).ToList();
    public Architecture.Room Room => Location is LocationPoint lp ? doc.GetRoomAtPoint(lp.Point) : null;
    /// <summary>
    /// For doors and windows Revit gives the room on the "to" side, which can differ from Room.
    /// This stub always returns the same room as Room, or null when the location is not a point.
    /// </summary>
    public Architecture.Room ToRoom => Room;
    /// <summary>
    /// The phase is ignored, whereas Revit looks the room up in the phase it is given.
    /// </summary>
    public Architecture.Room get_Room(Phase phase) => Room;
    internal override void Anadido()
    {
      if (Symbol.IsActive) return;
      if (doc.transaccion == null) Symbol.activo = true; else Symbol.Activate();
    }
  }

  // ---------------------------------------------------------------- materials

  public enum MaterialAspect { Appearance, Structural, Thermal }

  public class Material : Element
  {
    private readonly Dictionary<string, object> valores = new Dictionary<string, object>();
    public Material(string name) : base(name) { categoria = BuiltInCategory.OST_Materials; }

    private T Leer<T>(T porDefecto, [CallerMemberName] string clave = null) => valores.TryGetValue(clave, out object v) ? (T)v : porDefecto;

    private void Poner(object valor, [CallerMemberName] string clave = null)
    {
      valores.TryGetValue(clave, out object antes);
      Cambiar(antes, v => { if (v == null) valores.Remove(clave); else valores[clave] = v; }, valor);
    }

    public Color Color { get => Leer(new Color(127, 127, 127)); set => Poner(value); }
    public int Transparency { get => Leer(0); set => Poner(value); }
    public int Shininess { get => Leer(64); set => Poner(value); }
    public int Smoothness { get => Leer(50); set => Poner(value); }
    public string MaterialCategory { get => Leer(""); set => Poner(value); }
    public string MaterialClass { get => Leer(""); set => Poner(value); }
    public bool UseRenderAppearanceForShading { get => Leer(false); set => Poner(value); }
    public ElementId AppearanceAssetId { get => Leer(ElementId.InvalidElementId); set => Poner(value); }
    public ElementId StructuralAssetId { get => Leer(ElementId.InvalidElementId); set => Poner(value); }
    public ElementId ThermalAssetId { get => Leer(ElementId.InvalidElementId); set => Poner(value); }
    public ElementId CutBackgroundPatternId { get => Leer(ElementId.InvalidElementId); set => Poner(value); }
    public ElementId CutForegroundPatternId { get => Leer(ElementId.InvalidElementId); set => Poner(value); }
    public ElementId SurfaceBackgroundPatternId { get => Leer(ElementId.InvalidElementId); set => Poner(value); }
    public ElementId SurfaceForegroundPatternId { get => Leer(ElementId.InvalidElementId); set => Poner(value); }
    public Color CutBackgroundPatternColor { get => Leer(new Color(0, 0, 0)); set => Poner(value); }
    public Color CutForegroundPatternColor { get => Leer(new Color(0, 0, 0)); set => Poner(value); }
    public Color SurfaceBackgroundPatternColor { get => Leer(new Color(0, 0, 0)); set => Poner(value); }
    public Color SurfaceForegroundPatternColor { get => Leer(new Color(0, 0, 0)); set => Poner(value); }

    public void SetMaterialAspectByPropertySet(MaterialAspect aspect, ElementId propertySetId)
    {
      if (aspect == MaterialAspect.Structural) StructuralAssetId = propertySetId;
      else if (aspect == MaterialAspect.Thermal) ThermalAssetId = propertySetId;
      else AppearanceAssetId = propertySetId;
    }
  }

  // ---------------------------------------------------------------- groups

  public class GroupType : ElementType
  {
    public GroupType(string name) : base(name, "Grupo de modelos") { categoria = BuiltInCategory.OST_IOSModelGroups; }

    public GroupSet Groups
    {
      get { var s = new GroupSet(); s.lista.AddRange(doc.Elementos.OfType<Group>().Where(g => g.tipo == this)); return s; }
    }
  }

  public class Group : Element
  {
    internal List<ElementId> miembros = new List<ElementId>();

    public Group(GroupType type) : base(null)
    {
      tipo = type;
      categoria = BuiltInCategory.OST_IOSModelGroups;
      AddParameter(new Parameter(BuiltInParameter.GROUP_LEVEL, "Nivel de referencia", StorageType.ElementId, ElementId.InvalidElementId)
      { alCambiar = v => LevelId = (ElementId)v });
    }

    public GroupType GroupType { get => (GroupType)tipo; set => ChangeTypeId(value.Id); }
    public IList<ElementId> GetMemberIds() => miembros.ToList();

    /// <summary>Host hook: puts an element of the document in the group.</summary>
    public void AddMember(Element element) { miembros.Add(element.Id); element.GroupId = Id; }

    internal override Element Copiar()
    {
      var c = (Group)base.Copiar();
      c.miembros = new List<ElementId>();
      c.get_Parameter(BuiltInParameter.GROUP_LEVEL).alCambiar = v => c.LevelId = (ElementId)v;
      return c;
    }
  }

  public class GroupSet : APIObject, IEnumerable
  {
    internal readonly List<Group> lista = new List<Group>();
    public int Size => lista.Count;
    public IEnumerator GetEnumerator() => lista.GetEnumerator();
  }

  // ---------------------------------------------------------------- levels, views, phases

  public class DatumPlane : Element { protected DatumPlane(string name) : base(name) { } }

  public class Level : DatumPlane
  {
    public Level(string name, double elevation) : base(name) { Elevation = elevation; categoria = BuiltInCategory.OST_Levels; }
    /// <summary>
    /// Read-only here and fixed at construction, whereas Revit lets a level's elevation be set.
    /// </summary>
    public double Elevation { get; }
  }

  public enum ViewType { Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, Schedule, DrawingSheet, Section }
  public enum ViewFamily { Invalid, ThreeDimensional, FloorPlan, CeilingPlan, Elevation, Section, Schedule, Sheet }

  public class ViewFamilyType : ElementType
  {
    public ViewFamilyType(string name, ViewFamily viewFamily) : base(name, viewFamily.ToString()) { ViewFamily = viewFamily; }
    public ViewFamily ViewFamily { get; }
  }

  public class ViewDisplayBackground : IDisposable
  {
    private ViewDisplayBackground(Color top, Color horizon, Color ground) { Colores = new[] { top, horizon, ground }; }
    internal Color[] Colores { get; }
    public static ViewDisplayBackground CreateGradient(Color skyColor, Color horizonColor, Color groundColor) => new ViewDisplayBackground(skyColor, horizonColor, groundColor);
    public void Dispose() { }
  }

  public class View : Element
  {
    internal readonly HashSet<int> ocultos = new HashSet<int>();
    private int escala = 100;
    private ViewDisplayBackground fondo;

    protected View(string name, ViewType viewType, Level level) : base(name)
    {
      ViewType = viewType;
      GenLevel = level;
      categoria = BuiltInCategory.OST_Views;
      AddParameter(new Parameter(BuiltInParameter.VIEW_DISPLAY_MODEL, "Estilo visual", StorageType.Integer, 2));
      AddParameter(new Parameter(BuiltInParameter.VIEW_DETAIL_LEVEL, "Nivel de detalle", StorageType.Integer, (int)ViewDetailLevel.Medium));
    }

    public ViewType ViewType { get; }
    public Level GenLevel { get; }
    /// <summary>
    /// Always false in this stub, so no view is ever a template, and CanBePrinted is therefore
    /// always true. In Revit, view templates report true.
    /// </summary>
    public bool IsTemplate => false;
    public bool CanBePrinted => !IsTemplate;
    public BoundingBoxXYZ CropBox { get; set; } = new BoundingBoxXYZ { Min = new XYZ(-50, -50, -50), Max = new XYZ(50, 50, 50) };

    public int Scale
    {
      get => escala;
      set { if (value < 1 || value > 24000) throw new Exceptions.ArgumentException("Escala no válida."); Cambiar(escala, v => escala = v, value); }
    }

    public void SetBackground(ViewDisplayBackground background) { Cambiar(fondo, v => fondo = v, background); }

    /// <summary>Host hook: hides an element in this view.</summary>
    public void HideElement(ElementId id) { ocultos.Add(id.IntegerValue); }
  }

  public class View3D : View
  {
    public View3D(string name) : base(name, ViewType.ThreeD, null) { }

    public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
    {
      document.ComprobarModificable();
      if (!(document.GetElement(viewFamilyTypeId) is ViewFamilyType t) || t.ViewFamily != ViewFamily.ThreeDimensional)
        throw new Exceptions.ArgumentException("El tipo de vista no es 3D.");
      int n = 1;
      while (document.Elementos.Any(e => e is View3D && e.Name == "Vista 3D " + n)) n++;
      var v = new View3D("Vista 3D " + n) { tipo = t };
      document.AddElement(v);
      return v;
    }
  }

  public class ViewPlan : View { public ViewPlan(string name, Level level) : base(name, ViewType.FloorPlan, level) { } }

  public class Phase : Element { public Phase(string name) : base(name) { } }

  public class PhaseArray : APIObject, IEnumerable
  {
    internal readonly List<Phase> lista = new List<Phase>();
    public int Size => lista.Count;
    public IEnumerator GetEnumerator() => lista.GetEnumerator();
  }

  public enum ElementOnPhaseStatus { None, Past, Existing, Demolished, New, Future, Temporary }

  public class SpatialElement : Element { protected SpatialElement(string name, BuiltInCategory category) : base(name) { categoria = category; } }

  public class ModelTextType : ElementType
  {
    public ModelTextType(string name) : base(name, "Texto de modelo") { categoria = BuiltInCategory.OST_GenericModel; }
  }

  public class ModelText : Element
  {
    public ModelText(ModelTextType type, string text) : base(text) { tipo = type; categoria = BuiltInCategory.OST_GenericModel; }
  }

  // ---------------------------------------------------------------- MEP

  public enum Domain { DomainUndefined, DomainHvac, DomainElectrical, DomainPiping, DomainCableTrayConduit }
  public enum ConnectorType { Invalid, End, Curve, Physical, Logical, Reference }
  public enum FlowDirectionType { Bidirectional, In, Out }
  public enum ConnectorProfileType { Invalid, Round, Rectangular, Oval }
  public enum MEPSystemClassification { UndefinedSystemClassification, SupplyAir, ReturnAir, ExhaustAir, SupplyHydronic, ReturnHydronic, DomesticHotWater, DomesticColdWater, Sanitary, PowerCircuit }

  /// <summary>A connector of an MEP element (a plain record the host fills).</summary>
  public class Connector : APIObject
  {
    public int Id { get; set; }
    public string Description { get; set; } = "";
    public ConnectorType ConnectorType { get; set; } = ConnectorType.End;
    public Domain Domain { get; set; }
    public ConnectorProfileType Shape { get; set; }
    public FlowDirectionType Direction { get; set; }
    public Transform CoordinateSystem { get; set; } = Transform.Identity;
    public XYZ Origin { get; set; } = XYZ.Zero;
    public double Angle { get; set; }
    public double Flow { get; set; }
    public double Height { get; set; }
    public double Width { get; set; }
    public double Radius { get; set; }
    public Mechanical.DuctSystemType DuctSystemType { get; set; }
    public Plumbing.PipeSystemType PipeSystemType { get; set; }
  }

  public class ConnectorSet : APIObject, IEnumerable
  {
    internal readonly List<Connector> lista = new List<Connector>();
    public int Size => lista.Count;
    public void Insert(Connector connector) { lista.Add(connector); }
    public IEnumerator GetEnumerator() => lista.GetEnumerator();
  }

  public class ConnectorManager : APIObject { public ConnectorSet Connectors { get; } = new ConnectorSet(); }

  public class MEPModel : APIObject { public ConnectorManager ConnectorManager { get; } = new ConnectorManager(); }

  public class ConnectorElement : Element
  {
    public ConnectorElement(Domain domain) : base("Conector") { Domain = domain; categoria = BuiltInCategory.OST_ConnectorElem; }
    public Domain Domain { get; }
    public ConnectorProfileType Shape { get; set; }
    public MEPSystemClassification SystemClassification { get; set; }
    public double Height { get; set; }
    public double Width { get; set; }
    public double Radius { get; set; }
  }
}

namespace Autodesk.Revit.DB.Architecture
{
  public class Room : SpatialElement { public Room(string name) : base(name, BuiltInCategory.OST_Rooms) { } }

  public class Railing : Element
  {
    public Railing(string name, Element host = null) : base(name) { categoria = BuiltInCategory.OST_StairsRailing; HostId = host?.Id ?? ElementId.InvalidElementId; }
    public bool HasHost => HostId.IntegerValue >= 0;
    public ElementId HostId { get; }
  }

  public class Stairs : Element { public Stairs(string name) : base(name) { categoria = BuiltInCategory.OST_Stairs; } }
}

namespace Autodesk.Revit.DB.Mechanical
{
  public enum DuctSystemType { UndefinedSystemType, SupplyAir, ReturnAir, ExhaustAir, Fitting, Global, OtherAir }
}

namespace Autodesk.Revit.DB.Plumbing
{
  public enum PipeSystemType { UndefinedSystemType, SupplyHydronic, ReturnHydronic, DomesticHotWater, DomesticColdWater, Sanitary, Vent, OtherPipe, Fitting, Global }
}

namespace Autodesk.Revit.DB.Electrical
{
  public enum ElectricalSystemType { UndefinedSystemType, PowerCircuit, Data, Telephone, Security, FireAlarm }
}

namespace Autodesk.Revit.DB.Structure
{
  public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming }
}

namespace Autodesk.Revit.DB.ExtensibleStorage
{
  public enum AccessLevel { Public, Vendor, Application }
}
