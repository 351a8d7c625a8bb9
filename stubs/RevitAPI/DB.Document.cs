// Stand-in for the Revit API (RevitAPI.dll), namespace Autodesk.Revit.DB: the Document holding
// its elements in memory, categories, the element collector and its filters, and the files of
// documents. Not Autodesk code.
//
// Document files are plain text, one entry a line ('#' starts a comment; fields are separated
// by '|'; lengths in feet, Revit's internal unit). A .rfa file is a family document:
//   FAMILY <name>|<category>                  category: BuiltInCategory name (OST_Furniture) or its
//                                             display name; a loaded family takes the file's name, as in Revit
//   PARAM <name>|<Text|Integer|Number|Length|Area|YesNo|Material>|<Type|Instance>[|<shared GUID>]
//   TYPE <name>[|<param>=<value>]...          one line per family type
// Either kind may start with VERSION <year>: the Revit version that saved it (BasicFileInfo.Format;
// SaveAs writes the session's VersionNumber).
// Any other file is a project; it may hold, in any order:
//   PROJECT <title>
//   UNITS <Metric|Imperial>
//   LEVEL <name>[|<elevation>]
//   MATERIAL <name>[|<class>]
//   WALLTYPE|FLOORTYPE|ROOFTYPE|CEILINGTYPE <name>[|<function>:<width>:<material name>;...]
//   WALL|FLOOR|ROOF|CEILING <type name>[|<level name>[|<area>]]   area in square feet (HostObject.SetArea)
//   FAMILY, PARAM and TYPE lines as above (a family loaded in the project), or
//   FAMILYFILE <path of a .rfa, relative to this file>
//   INSTANCE <family>|<type>[|<level name>]
//   VIEW <name>|<FloorPlan|ThreeD>[|<level name>]
//   SYMBOL <family>|<type>                    (selects a loaded type for the VALUE lines below it)
//   VALUE <param>|<Text|Integer|Number|Length|...>|<value>   a parameter of the element on the line above
//   BINDING <name>|<Instance|Type>|<parameter type>|<shared GUID>|<BuiltInParameterGroup>|<OST_x;OST_y>
// Groups, rooms and geometry are not kept in files.
// Document.SaveAs writes the same format.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
  public class Document : IDisposable
  {
    internal readonly List<Element> Elementos = new List<Element>();
    private int siguienteId = 300000;
    internal Transaction transaccion;
    internal bool cargando;
    private bool cerrado;
    private string titulo;
    private readonly Units unidades = new Units(UnitSystem.Metric);

    /// <summary>Host hook: a new empty project in the session (with a level, its plan, a 3D view and their view types).</summary>
    public Document(Application application, string title) : this(application, title, false)
    {
      cargando = true;
      var nivel = new Level("Nivel 1", 0);
      AddElement(nivel);
      AddElement(new ViewFamilyType("Vista 3D", ViewFamily.ThreeDimensional));
      AddElement(new ViewFamilyType("Planta de piso", ViewFamily.FloorPlan));
      AddElement(new ViewPlan("Nivel 1", nivel));
      AddElement(new View3D("{3D}"));
      AddElement(new Phase("Nueva construcción"));
      ActiveView = (View)Elementos.First(e => e is ViewPlan);
      cargando = false;
    }

    internal Document(Application application, string title, bool familyDocument)
    {
      Application = application;
      titulo = title;
      IsFamilyDocument = familyDocument;
      Create = new Creation.Document(this);
      Settings = new Settings(this);
      ParameterBindings = new BindingMap(this);
      if (familyDocument) FamilyManager = new FamilyManager(this);
      application.Documents.lista.Add(this);
    }

    public Application Application { get; }
    public Creation.Document Create { get; }
    public Settings Settings { get; }
    public BindingMap ParameterBindings { get; }
    public FamilyManager FamilyManager { get; }
    public bool IsFamilyDocument { get; }
    public Family OwnerFamily { get; internal set; }
    public string PathName { get; private set; } = "";
    public string Title => PathName.Length > 0 ? Path.GetFileNameWithoutExtension(PathName.Replace('\\', '/')) : titulo;
    public View ActiveView { get; set; }
    public bool IsModifiable => transaccion != null;
    public bool IsValidObject => !cerrado;
    /// <summary>
    /// Always false in this stub, while Revit reports true whenever the document cannot be modified
    /// at all.
    /// </summary>
    public bool IsReadOnly => false;
    public Units GetUnits() => unidades;
    /// <summary>Host hook: every element of the document.</summary>
    public IReadOnlyList<Element> Elements => Elementos;
    /// <summary>Host hook: warnings left by committed transactions.</summary>
    public List<string> Warnings { get; } = new List<string>();

    public PhaseArray Phases
    {
      get { var a = new PhaseArray(); a.lista.AddRange(Elementos.OfType<Phase>()); return a; }
    }

    /// <summary>Host hook: adds an element made with its public constructor and gives it its id.</summary>
    public ElementId AddElement(Element element)
    {
      if (element.doc != null) throw new Exceptions.ArgumentException("El elemento ya pertenece a un documento.");
      element.doc = this;
      element.id = new ElementId(siguienteId++);
      Elementos.Add(element);
      element.Anadido();
      if (transaccion != null && !cargando)
      {
        transaccion.anadidos.Add(element.Id);
        transaccion.deshacer.Add(() => { Elementos.Remove(element); element.borrado = true; });
      }
      return element.Id;
    }

    /// <summary>Host hook: posts a warning in the open transaction; its IFailuresPreprocessor sees it at commit.</summary>
    public void AddWarning(string text, FailureSeverity severity = FailureSeverity.Warning)
    {
      ComprobarModificable();
      transaccion.avisos.Add(new FailureMessageAccessor(text, severity, new FailureDefinitionId(Guid.NewGuid())));
    }

    internal void ComprobarModificable()
    {
      if (cerrado) throw new Exceptions.InvalidOperationException("El documento está cerrado.");
      if (transaccion == null && !cargando)
        throw new Exceptions.ModificationOutsideTransactionException("No se puede modificar el documento fuera de una transacción.");
    }

    /// <summary>Changes a value of an element, so that the open transaction can undo it.</summary>
    internal void Cambiar<T>(Element e, T anterior, Action<T> poner, T nuevo)
    {
      ComprobarModificable();
      poner(nuevo);
      if (transaccion != null && !cargando)
      {
        transaccion.modificados.Add(e.Id);
        transaccion.deshacer.Add(() => poner(anterior));
      }
    }

    internal void Deshacer(Action accion)
    {
      if (transaccion != null && !cargando) transaccion.deshacer.Add(accion);
    }

    public Element GetElement(ElementId id) => id == null ? null : Elementos.FirstOrDefault(e => e.id.IntegerValue == id.IntegerValue);
    public Element GetElement(string uniqueId) => Elementos.FirstOrDefault(e => e.UniqueId == uniqueId);

    public ICollection<ElementId> Delete(ElementId elementId) => Delete(new List<ElementId> { elementId });

    /// <summary>Deletes the elements and those that depend on them (instances of a type, types of a family, members of a group, elements on a level).</summary>
    public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
    {
      ComprobarModificable();
      var borrar = new List<Element>();
      void Anadir(Element e)
      {
        if (e == null || borrar.Contains(e)) return;
        borrar.Add(e);
        foreach (Element d in Elementos.ToList())
          if (d.tipo == e || d.LevelId == e.Id || (e is Family && d is FamilySymbol s && s.Family == e)
              || (e is Group g && g.miembros.Contains(d.Id)) || (e is GroupType && d is Group gr && gr.GroupType == e))
            Anadir(d);
      }
      foreach (ElementId id in elementIds)
      {
        Element e = GetElement(id);
        if (e == null) throw new Exceptions.ArgumentException("El elemento " + id + " no existe.");
        Anadir(e);
      }
      foreach (Element e in borrar)
      {
        int pos = Elementos.IndexOf(e);
        Elementos.Remove(e);
        e.borrado = true;
        if (transaccion != null) transaccion.borrados.Add(e.Id);
        Deshacer(() => { Elementos.Insert(Math.Min(pos, Elementos.Count), e); e.borrado = false; });
      }
      return borrar.Select(e => e.Id).ToList();
    }

    /// <summary>
    /// Empty in this stub, so nothing is recomputed after changes, whereas Revit's Regenerate
    /// updates the model's geometry and the values derived from it.
    /// </summary>
    public void Regenerate() { }

    public bool Close() => Close(true);

    public bool Close(bool saveModified)
    {
      if (Application.ui?.ActiveUIDocument?.Document == this)
        throw new Exceptions.InvalidOperationException("No se puede cerrar el documento activo.");
      if (transaccion != null) throw new Exceptions.InvalidOperationException("El documento tiene una transacción abierta.");
      // The file is written whenever the document has a path, modified or not, while Revit saves
      // only a document that was modified.
      if (saveModified && PathName.Length > 0) Escribir(PathName);
      cerrado = true;
      Application.Documents.lista.Remove(this);
      return true;
    }

    public void SaveAs(string filepath) => SaveAs(filepath, new SaveAsOptions());

    public void SaveAs(string filepath, SaveAsOptions options)
    {
      if (transaccion != null) throw new Exceptions.InvalidOperationException("El documento tiene una transacción abierta.");
      if (File.Exists(filepath) && !options.OverwriteExistingFile) throw new Exceptions.InvalidOperationException("El archivo ya existe: " + filepath);
      Escribir(filepath);
      PathName = filepath;
    }

    // ---------------------------------------------------------------- families

    /// <summary>Opens a family of this project as a family document.</summary>
    public Document EditFamily(Family loadedFamily)
    {
      if (IsModifiable) throw new Exceptions.InvalidOperationException("No se puede editar una familia con una transacción abierta.");
      if (loadedFamily == null || loadedFamily.doc != this) throw new Exceptions.ArgumentException("La familia no pertenece al documento.");
      if (!loadedFamily.IsEditable) throw new Exceptions.ArgumentException("La familia no es editable.");
      var fd = new Document(Application, loadedFamily.Name, true);
      fd.cargando = true;
      fd.OwnerFamily = new Family(loadedFamily.Name, loadedFamily.categoria);
      fd.AddElement(fd.OwnerFamily);
      FamilyManager fm = fd.FamilyManager;
      foreach (FamilyParameter p in loadedFamily.parametrosFamilia) fm.parametros.Add(p.Copiar(fd));
      foreach (FamilySymbol s in loadedFamily.Simbolos())
      {
        var t = new FamilyType(s.Name);
        foreach (FamilyParameter p in fm.parametros)
        {
          object v = p.IsInstance ? (s.valoresInstancia.TryGetValue(p.Definition.Name, out object vi) ? vi : null)
                                  : s.LookupParameter(p.Definition.Name)?.valor;
          if (v != null) t.valores[p.Definition.Name] = v;
        }
        fm.tipos.Add(t);
      }
      fm.CurrentType = fm.tipos.FirstOrDefault();
      fd.AddElement(new ViewFamilyType("Vista 3D", ViewFamily.ThreeDimensional));
      fd.AddElement(new View3D("{3D}"));
      fd.ActiveView = fd.Elementos.OfType<View3D>().First();
      fd.cargando = false;
      return fd;
    }

    /// <summary>Loads this family document into a project.</summary>
    public Family LoadFamily(Document targetDocument, IFamilyLoadOptions familyLoadOptions)
    {
      if (!IsFamilyDocument) throw new Exceptions.InvalidOperationException("El documento no es de familia.");
      // As in Revit, the load into the target runs in a transaction of its own when none is open.
      bool propia = targetDocument.transaccion == null;
      if (propia) targetDocument.cargando = true;
      Family f;
      try { targetDocument.CargarFamilia(this, null, familyLoadOptions, out f, out _); }
      finally { if (propia) targetDocument.cargando = false; }
      return f ?? targetDocument.Elementos.OfType<Family>().FirstOrDefault(x => x.Name == OwnerFamily.Name);
    }

    public bool LoadFamily(string filename) => LoadFamily(filename, null, out _);
    public bool LoadFamily(string filename, out Family family) => LoadFamily(filename, null, out family);

    public bool LoadFamily(string filename, IFamilyLoadOptions familyLoadOptions, out Family family)
    {
      Document fd = LeerFamilia(filename);
      return CargarFamilia(fd, null, familyLoadOptions, out family, out _);
    }

    public bool LoadFamilySymbol(string filename, string name, out FamilySymbol symbol) => LoadFamilySymbol(filename, name, null, out symbol);

    public bool LoadFamilySymbol(string filename, string name, IFamilyLoadOptions familyLoadOptions, out FamilySymbol symbol)
    {
      Document fd = LeerFamilia(filename);
      if (!fd.FamilyManager.tipos.Exists(t => t.Name == name)) { symbol = null; return false; }
      return CargarFamilia(fd, name, familyLoadOptions, out _, out symbol);
    }

    private Document LeerFamilia(string filename)
    {
      if (IsFamilyDocument) throw new Exceptions.InvalidOperationException("Las familias se cargan en proyectos.");
      if (!File.Exists(filename)) throw new Exceptions.FileNotFoundException("No existe el archivo " + filename);
      Document fd = LeerArchivo(Application, filename);
      fd.Close(false);
      return fd;
    }

    /// <summary>Puts the family of a family document into this project: its parameters and its types as family symbols.</summary>
    internal bool CargarFamilia(Document fd, string soloTipo, IFamilyLoadOptions opciones, out Family familia, out FamilySymbol simbolo)
    {
      ComprobarModificable();
      familia = null; simbolo = null;
      string nombre = fd.Title;
      FamilyManager fm = fd.FamilyManager;
      Family f = Elementos.OfType<Family>().FirstOrDefault(x => x.Name == nombre);
      bool sobrescribir = true;
      if (f != null)
      {
        bool enUso = Elementos.OfType<FamilyInstance>().Any(i => i.Symbol.Family == f);
        if (soloTipo != null && f.Simbolos().Any(s => s.Name == soloTipo)) return false;
        if (soloTipo == null && (opciones == null || !opciones.OnFamilyFound(enUso, out sobrescribir))) return false;
      }
      else
      {
        f = new Family(nombre, fd.OwnerFamily.categoria);
        AddElement(f);
      }
      var anteriores = f.parametrosFamilia.ToList();
      f.parametrosFamilia.Clear();
      f.parametrosFamilia.AddRange(fm.parametros.Select(p => p.Copiar(this)));
      Deshacer(() => { f.parametrosFamilia.Clear(); f.parametrosFamilia.AddRange(anteriores); });
      foreach (FamilyType t in fm.tipos)
      {
        if (soloTipo != null && t.Name != soloTipo) continue;
        FamilySymbol s = f.Simbolos().FirstOrDefault(x => x.Name == t.Name);
        bool nuevo = s == null;
        if (nuevo) { s = new FamilySymbol(f, t.Name); AddElement(s); }
        if (nuevo || sobrescribir) s.PonerValores(t.valores);
        if (t.Name == soloTipo) simbolo = s;
      }
      familia = f;
      return true;
    }

    // ---------------------------------------------------------------- views and rooms

    public void ExportImage(ImageExportOptions options)
    {
      foreach (ElementId id in options.vistas)
      {
        var vista = GetElement(id) as View;
        if (vista == null) throw new Exceptions.ArgumentException("La vista " + id + " no existe.");
        int estilo = vista.get_Parameter(BuiltInParameter.VIEW_DISPLAY_MODEL)?.AsInteger() ?? 0;
        bool sombreada = estilo >= 3;
        string ruta = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(options.FilePath)), Path.GetFileNameWithoutExtension(options.FilePath))
                      + ImageExportOptions.GetFileName(this, id) + (sombreada ? ".jpg" : "." + options.HLRandWFViewsFileType.ToString().ToLowerInvariant());
        // The bitmap is resolution × 4 by resolution × 3 pixels: DPI_72 gives 288 × 216 and
        // DPI_300 gives 1200 × 900.
        int ancho = (int)options.ImageResolution;
        using (var bmp = new System.Drawing.Bitmap(ancho * 4, ancho * 3))
        using (var g = System.Drawing.Graphics.FromImage(bmp))
        {
          g.Clear(System.Drawing.Color.White);
          // Only the view's name is drawn on a white background, whereas Revit renders the view's
          // contents into the image.
          g.DrawString(vista.Name, new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 12), System.Drawing.Brushes.Black, 4, 4);
          bmp.Save(ruta, sombreada ? System.Drawing.Imaging.ImageFormat.Jpeg : System.Drawing.Imaging.ImageFormat.Png);
        }
      }
    }

    public Architecture.Room GetRoomAtPoint(XYZ point)
    {
      // A room is found by whether its bounding box holds the point, whereas Revit tests the
      // room's own volume, so a point inside the box but outside an irregular room finds it here
      // and not in Revit.
      return Elementos.OfType<Architecture.Room>().FirstOrDefault(r => r.get_BoundingBox(null)?.Contiene(point) == true);
    }

    public void Dispose() { }

    // ---------------------------------------------------------------- files

    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    internal static Document LeerArchivo(Application app, string ruta)
    {
      bool familia = Path.GetExtension(ruta).Equals(".rfa", StringComparison.OrdinalIgnoreCase);
      string nombre = Path.GetFileNameWithoutExtension(ruta.Replace('\\', '/'));
      Document doc = familia ? new Document(app, nombre, true) : new Document(app, nombre);
      doc.cargando = true;
      doc.PathName = Path.GetFullPath(ruta);
      if (!familia) { doc.Elementos.RemoveAll(e => !(e is Phase || e is ViewFamilyType)); doc.ActiveView = null; }
      Document fd = familia ? doc : null;
      Element ultimo = null;
      Level NivelDe(string[] c, int i) => c.Length <= i ? doc.Elementos.OfType<Level>().FirstOrDefault()
                                          : c[i].Length > 0 ? doc.Elementos.OfType<Level>().First(l => l.Name == c[i]) : null;
      void CerrarFamilia()
      {
        if (fd == null || fd == doc) return;
        fd.cargando = false;
        doc.CargarFamilia(fd, null, null, out _, out _);
        fd.Close(false);
        fd = null;
      }
      int n = 0;
      foreach (string bruta in File.ReadAllLines(ruta))
      {
        n++;
        string linea = bruta.Trim();
        if (linea.Length == 0 || linea.StartsWith("#")) continue;
        int sp = linea.IndexOf(' ');
        string clave = (sp < 0 ? linea : linea.Substring(0, sp)).ToUpperInvariant();
        string[] c = sp < 0 ? new string[0] : linea.Substring(sp + 1).Split('|').Select(x => x.Trim()).ToArray();
        try
        {
          if (clave != "PARAM" && clave != "TYPE") CerrarFamilia();
          switch (clave)
          {
            case "FAMILY":
              if (!familia) { fd = new Document(app, c[0], true); fd.cargando = true; }
              fd.OwnerFamily = new Family(c[0], Categorias.Buscar(c.Length > 1 ? c[1] : "OST_GenericModel"));
              fd.AddElement(fd.OwnerFamily);
              break;
            case "PARAM":
              var pt = (ParameterType)Enum.Parse(typeof(ParameterType), c[1], true);
              Definition fdef = c.Length > 3 && c[3].Length > 0 ? new ExternalDefinition(c[0], pt, new Guid(c[3]), null) : (Definition)new InternalDefinition(c[0], pt);
              fd.FamilyManager.parametros.Add(new FamilyParameter(fd, fdef, c.Length > 2 && c[2].Equals("Instance", StringComparison.OrdinalIgnoreCase)));
              break;
            case "TYPE":
              var ft = new FamilyType(c[0]);
              foreach (string par in c.Skip(1))
              {
                int eq = par.IndexOf('=');
                FamilyParameter p = fd.FamilyManager.get_Parameter(par.Substring(0, eq).Trim());
                ft.valores[p.Definition.Name] = Parameter.Leer(p.StorageType, par.Substring(eq + 1).Trim());
              }
              fd.FamilyManager.tipos.Add(ft);
              if (fd.FamilyManager.CurrentType == null) fd.FamilyManager.CurrentType = ft;
              break;
            case "VERSION": break;
            case "PROJECT": doc.titulo = c[0]; break;
            case "UNITS": doc.unidades.SistemaInicial((UnitSystem)Enum.Parse(typeof(UnitSystem), c[0], true)); break;
            case "LEVEL": doc.AddElement(ultimo = new Level(c[0], c.Length > 1 ? double.Parse(c[1], Inv) : 0)); break;
            case "MATERIAL": doc.AddElement(ultimo = new Material(c[0]) { MaterialClass = c.Length > 1 ? c[1] : "" }); break;
            case "WALLTYPE": case "FLOORTYPE": case "ROOFTYPE": case "CEILINGTYPE":
              HostObjAttributes tipo = clave == "WALLTYPE" ? new WallType(c[0]) : clave == "FLOORTYPE" ? new FloorType(c[0])
                : clave == "ROOFTYPE" ? (HostObjAttributes)new RoofType(c[0]) : new CeilingType(c[0]);
              var capas = new List<CompoundStructureLayer>();
              if (c.Length > 1)
                foreach (string capa in c[1].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                  string[] k = capa.Split(':');
                  Element mat = doc.Elementos.OfType<Material>().FirstOrDefault(m => m.Name == k[2].Trim());
                  capas.Add(new CompoundStructureLayer(double.Parse(k[1], Inv), (MaterialFunctionAssignment)Enum.Parse(typeof(MaterialFunctionAssignment), k[0].Trim(), true),
                                                       mat?.Id ?? ElementId.InvalidElementId));
                }
              tipo.estructura = capas.Count > 0 ? new CompoundStructure(capas) : null;
              doc.AddElement(ultimo = tipo);
              break;
            case "WALL": case "FLOOR": case "ROOF": case "CEILING":
              var ht = (HostObjAttributes)doc.Elementos.First(e => e is HostObjAttributes && e.Name == c[0]
                          && e.Category.Id.IntegerValue == (int)Categorias.DeClave(clave));
              HostObject h = clave == "WALL" ? new Wall((WallType)ht) : clave == "FLOOR" ? new Floor((FloorType)ht)
                : clave == "ROOF" ? (HostObject)new FootPrintRoof((RoofType)ht) : new Ceiling((CeilingType)ht);
              h.SetLevelId(NivelDe(c, 1)?.Id ?? ElementId.InvalidElementId);
              if (c.Length > 2) h.SetArea(double.Parse(c[2], Inv));
              doc.AddElement(ultimo = h);
              break;
            case "FAMILYFILE":
              fd = LeerArchivo(app, Path.Combine(Path.GetDirectoryName(doc.PathName), c[0]));
              CerrarFamilia();
              break;
            case "INSTANCE":
              FamilySymbol sim = doc.Elementos.OfType<FamilySymbol>().First(s => s.FamilyName == c[0] && s.Name == c[1]);
              var inst = new FamilyInstance(sim);
              inst.SetLevelId(NivelDe(c, 2)?.Id ?? ElementId.InvalidElementId);
              doc.AddElement(ultimo = inst);
              break;
            case "VIEW":
              View v = c[1].Equals("ThreeD", StringComparison.OrdinalIgnoreCase) ? (View)new View3D(c[0]) : new ViewPlan(c[0], NivelDe(c, 2));
              doc.AddElement(ultimo = v);
              if (doc.ActiveView == null) doc.ActiveView = v;
              break;
            case "SYMBOL":
              ultimo = doc.Elementos.OfType<FamilySymbol>().First(s => s.FamilyName == c[0] && s.Name == c[1]);
              break;
            case "BINDING":
              var def = new ExternalDefinition(c[0], (ParameterType)Enum.Parse(typeof(ParameterType), c[2], true), c[3].Length > 0 ? new Guid(c[3]) : Guid.NewGuid(), null);
              var cats = new CategorySet();
              foreach (string cat in c[5].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                cats.Insert(doc.Settings.Categories.get_Item(Categorias.Buscar(cat)));
              doc.ParameterBindings.Insert(def, c[1] == "Type" ? (Binding)new TypeBinding(cats) : new InstanceBinding(cats),
                                           (BuiltInParameterGroup)Enum.Parse(typeof(BuiltInParameterGroup), c[4]));
              break;
            case "VALUE":
              var tp = (ParameterType)Enum.Parse(typeof(ParameterType), c[1], true);
              Parameter existente = ultimo.LookupParameter(c[0]);
              if (existente == null) ultimo.AddParameter(existente = new Parameter(new InternalDefinition(c[0], tp)));
              existente.valor = Parameter.Leer(existente.StorageType, c.Length > 2 ? c[2] : "");
              break;
            default: throw new FormatException("clave desconocida " + clave);
          }
        }
        catch (Exception e) when (!(e is FormatException && e.Message.StartsWith(ruta)))
        {
          throw new FormatException(ruta + ":" + n + ": " + e.Message, e);
        }
      }
      CerrarFamilia();
      if (familia)
      {
        doc.AddElement(new ViewFamilyType("Vista 3D", ViewFamily.ThreeDimensional));
        doc.AddElement(doc.ActiveView = new View3D("{3D}"));
      }
      else if (doc.ActiveView == null)
      {
        Level l = doc.Elementos.OfType<Level>().FirstOrDefault();
        View v = l != null ? (View)new ViewPlan(l.Name, l) : new View3D("{3D}");
        doc.AddElement(v);
        doc.ActiveView = v;
      }
      doc.cargando = false;
      return doc;
    }

    private void Escribir(string ruta)
    {
      var w = new List<string> { "# Documento del sustituto de Revit", "VERSION " + Application.VersionNumber };
      string Txt(double d) => d.ToString("R", Inv);
      string Nombre(ElementId id) => GetElement(id)?.Name ?? "";
      void Familia(Family f, List<FamilyParameter> pars, IEnumerable<(string nombre, Dictionary<string, object> valores)> tipos)
      {
        w.Add("FAMILY " + f.Name + "|" + f.categoria);
        foreach (FamilyParameter p in pars)
          w.Add("PARAM " + p.Definition.Name + "|" + p.Definition.ParameterType + "|" + (p.IsInstance ? "Instance" : "Type") + (p.IsShared ? "|" + p.GUID : ""));
        foreach (var t in tipos)
          w.Add("TYPE " + t.nombre + string.Concat(t.valores.Where(kv => kv.Value != null).Select(kv => "|" + kv.Key + "=" + Parameter.Escribir(kv.Value))));
      }
      if (IsFamilyDocument)
      {
        Familia(OwnerFamily, FamilyManager.parametros, FamilyManager.tipos.Select(t => (t.Name, t.valores)));
      }
      else
      {
        w.Add("PROJECT " + titulo);
        w.Add("UNITS " + (unidades.GetFormatOptions(UnitType.UT_Length).DisplayUnits == DisplayUnitType.DUT_DECIMAL_FEET ? "Imperial" : "Metric"));
        foreach (var b in ParameterBindings.lista)
          w.Add("BINDING " + b.def.Name + "|" + (b.binding is TypeBinding ? "Type" : "Instance") + "|" + b.def.ParameterType + "|"
                + (b.def as ExternalDefinition)?.GUID + "|" + b.grupo + "|"
                + string.Join(";", ((ElementBinding)b.binding).Categories.lista.Select(c => ((BuiltInCategory)c.Id.IntegerValue).ToString())));
        void Valores(Element e)
        {
          foreach (Parameter p in e.parametros.Where(p => p.bip == BuiltInParameter.INVALID && p.valor != null
                                                     && (p.vinculado || !(e is FamilyInstance || e is FamilySymbol))))
            w.Add("VALUE " + p.Definition.Name + "|" + p.Definition.ParameterType + "|" + Parameter.Escribir(p.valor));
        }
        foreach (Element e in Elementos.OrderBy(e => e is Level ? 0 : e is Material ? 1 : e is HostObjAttributes ? 2 : e is Family ? 3 : 4).ToList())
        {
          string linea = null;
          string nivel = e.LevelId.IntegerValue >= 0 ? "|" + Nombre(e.LevelId) : "";
          switch (e)
          {
            case Level l: linea = "LEVEL " + l.Name + "|" + Txt(l.Elevation); break;
            case Material m: linea = "MATERIAL " + m.Name + "|" + m.MaterialClass; break;
            case HostObjAttributes t:
              linea = Categorias.Clave(t.Category) + "TYPE " + t.Name + "|" + string.Join(";", (t.estructura?.capas ?? new List<CompoundStructureLayer>())
                        .Select(c => c.Function + ":" + Txt(c.Width) + ":" + Nombre(c.MaterialId)));
              break;
            case HostObject h: linea = Categorias.Clave(h.Category) + " " + h.tipo.Name + (h.area != 0 ? "|" + Nombre(h.LevelId) + "|" + Txt(h.area) : nivel); break;
            case Family f:
              Familia(f, f.parametrosFamilia, f.Simbolos().Select(s => (s.Name, s.ValoresFamilia())));
              foreach (FamilySymbol s in f.Simbolos().Where(s => s.parametros.Any(p => p.vinculado && p.valor != null)))
              {
                w.Add("SYMBOL " + f.Name + "|" + s.Name);
                Valores(s);
              }
              break;
            case FamilyInstance i: linea = "INSTANCE " + i.Symbol.FamilyName + "|" + i.Symbol.Name + nivel; break;
            case View v:
              linea = "VIEW " + v.Name + "|" + (v is View3D ? "ThreeD" : "FloorPlan") + (v is ViewPlan ? nivel : ""); break;
          }
          if (linea == null) continue;
          w.Add(linea);
          Valores(e);
        }
      }
      File.WriteAllLines(ruta, w);
    }
  }

  public class DocumentSet : APIObject, IEnumerable
  {
    internal readonly List<Document> lista = new List<Document>();
    public int Size => lista.Count;
    public IEnumerator GetEnumerator() => lista.ToList().GetEnumerator();
  }

  public class ModelPath : IDisposable
  {
    internal ModelPath(string ruta) { Ruta = ruta; }
    internal string Ruta { get; }
    public void Dispose() { }
  }

  public static class ModelPathUtils { public static ModelPath ConvertUserVisiblePathToModelPath(string userVisiblePath) => new ModelPath(userVisiblePath); }

  public enum DetachFromCentralOption { DoNotDetach, DetachAndPreserveWorksets, DetachAndDiscardWorksets, ClearTransmittedSaveAsNewCentral }

  public class OpenOptions : IDisposable
  {
    public DetachFromCentralOption DetachFromCentralOption { get; set; }
    public void Dispose() { }
  }

  /// <summary>What a file says of itself without opening it: the Revit version that saved it.</summary>
  public class BasicFileInfo : IDisposable
  {
    private BasicFileInfo(string format) { Format = format; }

    public string Format { get; }

    public static BasicFileInfo Extract(string file)
    {
      string linea = File.ReadLines(file).Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith("VERSION ", StringComparison.OrdinalIgnoreCase));
      if (linea == null) throw new Exceptions.InvalidOperationException("No es un archivo de Revit: " + file);
      return new BasicFileInfo(linea.Substring(8).Trim());
    }

    public void Dispose() { }
  }

  public class SaveAsOptions : IDisposable
  {
    public bool OverwriteExistingFile { get; set; }
    public void Dispose() { }
  }

  public enum ExportRange { VisibleRegionOfCurrentView, CurrentView, SetOfViews }
  public enum FitDirectionType { Horizontal, Vertical }
  public enum ImageFileType { BMP, JPEGLossless, JPEGMedium, JPEGSmallest, PNG, TARGA, TIFF }
  public enum ImageResolution { DPI_72 = 72, DPI_150 = 150, DPI_300 = 300, DPI_600 = 600 }
  public enum ZoomFitType { FitToPage, Zoom }

  public class ImageExportOptions : IDisposable
  {
    internal List<ElementId> vistas = new List<ElementId>();
    public ExportRange ExportRange { get; set; }
    public string FilePath { get; set; } = "";
    public FitDirectionType FitDirection { get; set; }
    public ImageFileType HLRandWFViewsFileType { get; set; } = ImageFileType.PNG;
    public ImageResolution ImageResolution { get; set; } = ImageResolution.DPI_72;
    public bool ShouldCreateWebSite { get; set; }
    public ZoomFitType ZoomType { get; set; }
    public void SetViewsAndSheets(IList<ElementId> viewsAndSheets) { vistas = viewsAndSheets.ToList(); }
    public static bool IsValidFileName(string fileName) => !string.IsNullOrEmpty(fileName) && fileName.IndexOfAny(Path.GetInvalidPathChars()) < 0;

    public static string GetFileName(Document document, ElementId id)
    {
      var v = (View)document.GetElement(id);
      return " - " + (v.ViewType == ViewType.ThreeD ? "Vista 3D" : "Planta de piso") + " - " + v.Name;
    }

    public void Dispose() { }
  }

  // ---------------------------------------------------------------- categories

  public enum BuiltInCategory
  {
    INVALID = -1,
    OST_Walls = -2000011, OST_Windows = -2000014, OST_Doors = -2000023, OST_Floors = -2000032, OST_Roofs = -2000035,
    OST_Ceilings = -2000038, OST_Furniture = -2000080, OST_IOSModelGroups = -2000095, OST_Stairs = -2000120,
    OST_StairsRailing = -2000126, OST_GenericModel = -2000151, OST_Rooms = -2000160, OST_CurtainWallPanels = -2000170,
    OST_CurtainWallMullions = -2000171, OST_Levels = -2000240, OST_Views = -2000279, OST_Materials = -2000700,
    OST_Casework = -2001000, OST_LightingFixtures = -2001120, OST_MechanicalEquipment = -2001140,
    OST_PlumbingFixtures = -2001160, OST_ConnectorElem = -2001350, OST_DetailComponents = -2002000,
  }

  public enum CategoryType { Invalid, Model, Annotation, Internal, AnalyticalModel }

  /// <summary>The categories a document knows: built-in ones, with their display names.</summary>
  internal static class Categorias
  {
    internal static readonly Dictionary<BuiltInCategory, (string nombre, CategoryType tipo)> Tabla = new Dictionary<BuiltInCategory, (string, CategoryType)>
    {
      [BuiltInCategory.OST_Walls] = ("Muros", CategoryType.Model), [BuiltInCategory.OST_Windows] = ("Ventanas", CategoryType.Model),
      [BuiltInCategory.OST_Doors] = ("Puertas", CategoryType.Model), [BuiltInCategory.OST_Floors] = ("Suelos", CategoryType.Model),
      [BuiltInCategory.OST_Roofs] = ("Cubiertas", CategoryType.Model), [BuiltInCategory.OST_Ceilings] = ("Techos", CategoryType.Model),
      [BuiltInCategory.OST_Furniture] = ("Mobiliario", CategoryType.Model), [BuiltInCategory.OST_IOSModelGroups] = ("Grupos de modelos", CategoryType.Model),
      [BuiltInCategory.OST_Stairs] = ("Escaleras", CategoryType.Model), [BuiltInCategory.OST_StairsRailing] = ("Barandillas", CategoryType.Model),
      [BuiltInCategory.OST_GenericModel] = ("Modelos genéricos", CategoryType.Model), [BuiltInCategory.OST_Rooms] = ("Habitaciones", CategoryType.Model),
      [BuiltInCategory.OST_CurtainWallPanels] = ("Paneles de muro cortina", CategoryType.Model), [BuiltInCategory.OST_CurtainWallMullions] = ("Montantes de muro cortina", CategoryType.Model),
      [BuiltInCategory.OST_Levels] = ("Niveles", CategoryType.Annotation), [BuiltInCategory.OST_Views] = ("Vistas", CategoryType.Annotation),
      [BuiltInCategory.OST_Materials] = ("Materiales", CategoryType.Internal), [BuiltInCategory.OST_Casework] = ("Mobiliario de obra", CategoryType.Model),
      [BuiltInCategory.OST_LightingFixtures] = ("Luminarias", CategoryType.Model), [BuiltInCategory.OST_MechanicalEquipment] = ("Equipos mecánicos", CategoryType.Model),
      [BuiltInCategory.OST_PlumbingFixtures] = ("Aparatos sanitarios", CategoryType.Model), [BuiltInCategory.OST_ConnectorElem] = ("Conectores", CategoryType.Internal),
      [BuiltInCategory.OST_DetailComponents] = ("Elementos de detalle", CategoryType.Annotation),
    };

    internal static BuiltInCategory Buscar(string texto)
    {
      if (Enum.TryParse(texto, out BuiltInCategory b)) return b;
      return Tabla.First(kv => kv.Value.nombre.Equals(texto, StringComparison.OrdinalIgnoreCase)).Key;
    }

    internal static BuiltInCategory DeClave(string clave) =>
      clave == "WALL" ? BuiltInCategory.OST_Walls : clave == "FLOOR" ? BuiltInCategory.OST_Floors : clave == "ROOF" ? BuiltInCategory.OST_Roofs : BuiltInCategory.OST_Ceilings;

    internal static string Clave(Category c) =>
      new[] { "WALL", "FLOOR", "ROOF", "CEILING" }.First(k => (int)DeClave(k) == c.Id.IntegerValue);
  }

  public class Settings : APIObject
  {
    internal Settings(Document doc) { Categories = new Categories(doc); }
    public Categories Categories { get; }
  }

  public class Categories : APIObject, IEnumerable
  {
    private readonly Document doc;
    private readonly Dictionary<BuiltInCategory, Category> lista = new Dictionary<BuiltInCategory, Category>();
    internal Categories(Document doc) { this.doc = doc; }

    public Category get_Item(BuiltInCategory categoryId)
    {
      if (!lista.TryGetValue(categoryId, out Category c))
      {
        // A built-in category outside the table gives null in this stub, whereas Revit knows many
        // more categories than the table lists.
        if (!Categorias.Tabla.TryGetValue(categoryId, out var d)) return null;
        lista[categoryId] = c = new Category(doc, categoryId, d.nombre, d.tipo);
      }
      return c;
    }

    [IndexerName("Categoria")]
    public Category this[BuiltInCategory categoryId] => get_Item(categoryId);
    /// <summary>
    /// Enumerates only the categories in the table, where Revit enumerates every top-level category
    /// of the document.
    /// </summary>
    public IEnumerator GetEnumerator() => Categorias.Tabla.Keys.Select(get_Item).ToList().GetEnumerator();
  }

  public class Category : APIObject
  {
    private readonly Document doc;
    private readonly HashSet<int> ocultaEn = new HashSet<int>();

    internal Category(Document doc, BuiltInCategory bic, string name, CategoryType type)
    {
      this.doc = doc; Id = new ElementId(bic); Name = name; CategoryType = type;
    }

    public ElementId Id { get; }
    public string Name { get; }
    public CategoryType CategoryType { get; }
    /// <summary>
    /// Always null in this stub, as for a top-level category in Revit, which returns the parent
    /// category for a subcategory.
    /// </summary>
    public Category Parent => null;
    public CategoryNameMap SubCategories { get; } = new CategoryNameMap();
    public bool AllowsBoundParameters => CategoryType == CategoryType.Model || Id.IntegerValue == (int)BuiltInCategory.OST_Materials;
    public bool CanAddSubcategory => CategoryType == CategoryType.Model;
    public bool get_AllowsVisibilityControl(View view) => CategoryType != CategoryType.Internal;
    public bool get_Visible(View view) => !ocultaEn.Contains(view.Id.IntegerValue);

    public void set_Visible(View view, bool visible)
    {
      bool antes = get_Visible(view);
      doc.Cambiar(view, antes, v => { if (v) ocultaEn.Remove(view.Id.IntegerValue); else ocultaEn.Add(view.Id.IntegerValue); }, visible);
    }

    public static Category GetCategory(Document document, BuiltInCategory categoryId) => document.Settings.Categories.get_Item(categoryId);
  }

  public class CategoryNameMap : APIObject, IEnumerable
  {
    internal readonly SortedDictionary<string, Category> lista = new SortedDictionary<string, Category>();
    public int Size => lista.Count;
    public CategoryNameMapIterator ForwardIterator() => new CategoryNameMapIterator(lista.Values.ToList());
    public IEnumerator GetEnumerator() => lista.Values.GetEnumerator();
  }

  public class CategoryNameMapIterator : IteradorLista<Category>
  {
    internal CategoryNameMapIterator(List<Category> l) : base(l) { }
  }

  public class CategorySet : APIObject, IEnumerable
  {
    internal readonly List<Category> lista = new List<Category>();
    public int Size => lista.Count;
    public bool Contains(Category category) => category != null && lista.Exists(c => c.Id == category.Id);

    public bool Insert(Category category)
    {
      if (Contains(category)) return false;
      lista.Add(category);
      return true;
    }

    public IEnumerator GetEnumerator() => lista.ToList().GetEnumerator();
  }

  // ---------------------------------------------------------------- collector and filters

  public abstract class ElementFilter : IDisposable
  {
    internal abstract bool Pasa(Element e);
    public void Dispose() { }
  }

  public abstract class ElementQuickFilter : ElementFilter { }
  public abstract class ElementSlowFilter : ElementFilter { }

  public class ElementCategoryFilter : ElementQuickFilter
  {
    private readonly BuiltInCategory cat;
    public ElementCategoryFilter(BuiltInCategory category) { cat = category; }
    internal override bool Pasa(Element e) => e.Category?.Id.IntegerValue == (int)cat;
  }

  /// <summary>
  /// A slow filter in this stub, whereas Revit's ElementClassFilter derives from
  /// ElementQuickFilter.
  /// </summary>
  public class ElementClassFilter : ElementSlowFilter
  {
    private readonly Type tipo;
    public ElementClassFilter(Type type) { tipo = type; }
    internal override bool Pasa(Element e) => tipo.IsInstanceOfType(e);
  }

  public class ElementLevelFilter : ElementQuickFilter
  {
    private readonly ElementId nivel;
    public ElementLevelFilter(ElementId levelId) { nivel = levelId; }
    internal override bool Pasa(Element e) => e.LevelId == nivel;
  }

  public class FamilyInstanceFilter : ElementQuickFilter
  {
    private readonly ElementId simbolo;
    public FamilyInstanceFilter(Document document, ElementId familySymbolId) { simbolo = familySymbolId; }
    internal override bool Pasa(Element e) => e is FamilyInstance i && i.tipo?.Id == simbolo;
  }

  public class FamilySymbolFilter : ElementQuickFilter
  {
    private readonly ElementId familia;
    public FamilySymbolFilter(ElementId familyId) { familia = familyId; }
    internal override bool Pasa(Element e) => e is FamilySymbol s && s.Family.Id == familia;
  }

  /// <summary>The elements of a document (or those shown in one view) that pass every filter applied.</summary>
  public class FilteredElementCollector : IEnumerable<Element>, IDisposable
  {
    private readonly Document doc;
    private readonly List<Func<Element, bool>> filtros = new List<Func<Element, bool>>();
    private readonly List<FilteredElementCollector> uniones = new List<FilteredElementCollector>();

    public FilteredElementCollector(Document document) { doc = document; }

    public FilteredElementCollector(Document document, ElementId viewId)
    {
      doc = document;
      var vista = document.GetElement(viewId) as View ?? throw new Exceptions.ArgumentException("La vista " + viewId + " no existe.");
      filtros.Add(e => !(e is ElementType) && !(e is View) && !e.IsHidden(vista)
                       && (vista.GenLevel == null || e.LevelId.IntegerValue < 0 || e.LevelId == vista.GenLevel.Id));
    }

    private FilteredElementCollector Con(Func<Element, bool> f) { filtros.Add(f); return this; }
    /// <summary>
    /// Accepts any type, whereas Revit's OfClass throws an ArgumentException for classes that exist
    /// only in the API and have no native Revit class, such as Room.
    /// </summary>
    public FilteredElementCollector OfClass(Type type) => Con(type.IsInstanceOfType);
    public FilteredElementCollector OfCategory(BuiltInCategory category) => Con(new ElementCategoryFilter(category).Pasa);
    public FilteredElementCollector WhereElementIsElementType() => Con(e => e is ElementType);
    public FilteredElementCollector WhereElementIsNotElementType() => Con(e => !(e is ElementType));
    public FilteredElementCollector WherePasses(ElementFilter filter) => Con(filter.Pasa);
    public FilteredElementCollector UnionWith(FilteredElementCollector other) { uniones.Add(other); return this; }

    private IEnumerable<Element> Resultado()
    {
      if (filtros.Count == 0 && uniones.Count == 0)
        throw new Exceptions.InvalidOperationException("El colector no tiene ningún filtro.");
      var propios = doc.Elementos.Where(e => filtros.All(f => f(e)));
      foreach (FilteredElementCollector u in uniones) propios = propios.Union(u.Resultado());
      return propios.ToList();
    }

    public IList<Element> ToElements() => Resultado().ToList();
    public ICollection<ElementId> ToElementIds() => Resultado().Select(e => e.Id).ToList();
    public Element FirstElement() => Resultado().FirstOrDefault();
    public IEnumerator<Element> GetEnumerator() => Resultado().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public void Dispose() { }
  }
}
