// Stand-in for the Revit API (RevitAPI.dll), namespace Autodesk.Revit.DB: parameters and their
// definitions, shared parameter files (Revit's own tab-separated text format), parameter
// bindings, and the family manager of family documents. Not Autodesk code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Autodesk.Revit.DB
{
  public class Parameter : APIObject
  {
    internal Element owner;
    internal object valor;
    internal BuiltInParameter bip = BuiltInParameter.INVALID;
    internal bool vinculado, soloLectura;
    internal StorageType? almacenFijo;
    internal Action<object> alCambiar;

    /// <summary>Host hook: a parameter to add to an element with element.AddParameter.</summary>
    public Parameter(Definition definition, object value = null) { Definition = definition; valor = value; }

    internal Parameter(BuiltInParameter parameter, string name, StorageType storage, object value)
      : this(new InternalDefinition(name, storage == StorageType.Integer ? ParameterType.Integer : ParameterType.Invalid), value)
    {
      bip = parameter;
      almacenFijo = storage;
    }

    public Definition Definition { get; }
    public StorageType StorageType => almacenFijo ?? Unidades.Almacen(Definition.ParameterType);
    public ElementId Id => bip != BuiltInParameter.INVALID ? new ElementId(bip) : Definition.idDef;
    public bool IsShared => Definition is ExternalDefinition;
    public Guid GUID => (Definition as ExternalDefinition)?.GUID ?? throw new Exceptions.InvalidOperationException("El parámetro no es compartido.");
    public bool HasValue => valor != null;
    public bool UserModifiable => !soloLectura;
    public override bool IsReadOnly => soloLectura;
    public DisplayUnitType DisplayUnitType => Unidad(owner?.doc, Definition.ParameterType);
    public ForgeTypeId GetUnitTypeId() => Unidades.Forge(DisplayUnitType);

    public double AsDouble() => StorageType == StorageType.Double && valor != null ? (double)valor : 0;
    public int AsInteger() => StorageType == StorageType.Integer && valor != null ? (int)valor : 0;
    public string AsString() => StorageType == StorageType.String ? (string)valor : null;
    public ElementId AsElementId() => StorageType == StorageType.ElementId && valor != null ? (ElementId)valor : ElementId.InvalidElementId;
    public string AsValueString() => Formatear(owner?.doc, Definition.ParameterType, StorageType, valor);

    public bool Set(string value) => Cambio(StorageType.String, value);
    public bool Set(int value) => Cambio(StorageType.Integer, value);
    public bool Set(double value) => Cambio(StorageType.Double, value);
    public bool Set(ElementId value) => Cambio(StorageType.ElementId, value);

    public bool SetValueString(string valueString)
    {
      if (StorageType == StorageType.Integer && int.TryParse(valueString, out int i)) return Set(i);
      if (StorageType == StorageType.Double && double.TryParse(valueString, NumberStyles.Float, CultureInfo.CurrentCulture, out double d))
        return Set(d / Unidades.Factor(DisplayUnitType));
      return false;
    }

    private bool Cambio(StorageType tipo, object v)
    {
      if (soloLectura) throw new Exceptions.InvalidOperationException("El parámetro " + Definition.Name + " es de solo lectura.");
      if (tipo != StorageType) return false;
      if (owner == null) Poner(v);
      else owner.Cambiar(valor, Poner, v);
      return true;
    }

    internal void Poner(object v) { valor = v; alCambiar?.Invoke(v); }

    internal Parameter Copiar(Element nuevo) =>
      new Parameter(Definition, valor) { owner = nuevo, bip = bip, vinculado = vinculado, soloLectura = soloLectura, almacenFijo = almacenFijo };

    internal static DisplayUnitType Unidad(Document doc, ParameterType t)
    {
      if (t == ParameterType.Length) return doc?.GetUnits().GetFormatOptions(UnitType.UT_Length).DisplayUnits ?? DisplayUnitType.DUT_DECIMAL_FEET;
      if (t == ParameterType.Area) return doc?.GetUnits().GetFormatOptions(UnitType.UT_Area).DisplayUnits ?? DisplayUnitType.DUT_SQUARE_FEET;
      return DisplayUnitType.DUT_UNDEFINED;
    }

    /// <summary>A value as Revit shows it: lengths and areas in the document's units, ids by the element's name.</summary>
    internal static string Formatear(Document doc, ParameterType t, StorageType st, object v)
    {
      if (v == null) return null;
      switch (st)
      {
        case StorageType.Double: return Math.Round((double)v * Unidades.Factor(Unidad(doc, t)), 2).ToString(CultureInfo.CurrentCulture);
        case StorageType.Integer: return t == ParameterType.YesNo ? ((int)v != 0 ? "Sí" : "No") : v.ToString();
        case StorageType.ElementId: return doc?.GetElement((ElementId)v)?.Name ?? "<ninguno>";
        default: return (string)v;
      }
    }

    internal static object Leer(StorageType st, string texto)
    {
      switch (st)
      {
        case StorageType.Integer: return int.Parse(texto, CultureInfo.InvariantCulture);
        case StorageType.Double: return double.Parse(texto, CultureInfo.InvariantCulture);
        case StorageType.ElementId: return new ElementId(int.Parse(texto, CultureInfo.InvariantCulture));
        default: return texto;
      }
    }

    internal static string Escribir(object v) =>
      v is ElementId id ? id.IntegerValue.ToString() : v is double d ? d.ToString("R", CultureInfo.InvariantCulture) : v.ToString();
  }

  public class ParameterSet : APIObject, IEnumerable
  {
    internal readonly List<Parameter> lista = new List<Parameter>();
    public IEnumerator GetEnumerator() => lista.GetEnumerator();
  }

  // ---------------------------------------------------------------- definitions

  public abstract class Definition : APIObject
  {
    private static int siguiente = 900000000;
    internal readonly ElementId idDef = new ElementId(siguiente++);

    protected Definition(string name, ParameterType type) { Name = name; ParameterType = type; }
    public string Name { get; }
    public ParameterType ParameterType { get; }
    public BuiltInParameterGroup ParameterGroup { get; internal set; } = BuiltInParameterGroup.INVALID;
    public ForgeTypeId GetDataType() => Unidades.Spec(ParameterType);
    public ForgeTypeId GetGroupTypeId() => Unidades.Grupo(ParameterGroup);
  }

  public class InternalDefinition : Definition
  {
    /// <summary>Host hook: the definition of a parameter of the project or of a family.</summary>
    public InternalDefinition(string name, ParameterType type) : base(name, type) { }
  }

  public class ExternalDefinition : Definition
  {
    internal ExternalDefinition(string name, ParameterType type, Guid guid, DefinitionGroup group) : base(name, type) { GUID = guid; OwnerGroup = group; }
    public Guid GUID { get; }
    public DefinitionGroup OwnerGroup { get; }
    public bool Visible { get; internal set; } = true;
    public bool UserModifiable { get; internal set; } = true;
    public string Description { get; internal set; } = "";
  }

  public class ExternalDefinitionCreationOptions : IDisposable
  {
    public ExternalDefinitionCreationOptions(string name, ParameterType parameterType) { Name = name; Type = parameterType; }
    public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType) : this(name, Unidades.Tipo(dataType)) { }
    public string Name { get; set; }
    public ParameterType Type { get; set; }
    public Guid GUID { get; set; } = Guid.Empty;
    public bool Visible { get; set; } = true;
    public bool UserModifiable { get; set; } = true;
    public string Description { get; set; } = "";
    public void Dispose() { }
  }

  /// <summary>A shared parameter file, read from and written back to Application.SharedParametersFilename.</summary>
  public class DefinitionFile : APIObject
  {
    private static readonly string[] Tipos = { "TEXT", "INTEGER", "NUMBER", "LENGTH", "AREA", "VOLUME", "ANGLE", "URL", "MATERIAL", "YESNO" };
    private static readonly ParameterType[] TiposRevit =
      { ParameterType.Text, ParameterType.Integer, ParameterType.Number, ParameterType.Length, ParameterType.Area, ParameterType.Volume,
        ParameterType.Angle, ParameterType.URL, ParameterType.Material, ParameterType.YesNo };

    private DefinitionFile(string filename) { Filename = filename; Groups = new DefinitionGroups(this); }
    public string Filename { get; }
    public DefinitionGroups Groups { get; }

    internal static DefinitionFile Leer(string ruta)
    {
      var f = new DefinitionFile(ruta);
      var grupos = new Dictionary<string, DefinitionGroup>();
      string[] cabecera = null;
      foreach (string linea in File.ReadAllLines(ruta))
      {
        string[] c = linea.Split('\t');
        if (c[0] == "*PARAM") cabecera = c;
        else if (c[0] == "GROUP" && c.Length > 2) grupos[c[1]] = f.Groups.Anadir(c[2], int.Parse(c[1]));
        else if (c[0] == "PARAM" && cabecera != null)
        {
          string Col(string n) { int i = Array.IndexOf(cabecera, n); return i >= 0 && i < c.Length ? c[i] : ""; }
          int t = Array.IndexOf(Tipos, Col("DATATYPE"));
          DefinitionGroup g = grupos[Col("GROUP")];
          var d = new ExternalDefinition(Col("NAME"), t >= 0 ? TiposRevit[t] : ParameterType.Text, new Guid(Col("GUID")), g)
          {
            Visible = Col("VISIBLE") != "0", Description = Col("DESCRIPTION"), UserModifiable = Col("USERMODIFIABLE") != "0",
          };
          g.Definitions.lista.Add(d);
        }
      }
      return f;
    }

    internal void Guardar()
    {
      var w = new List<string>
      {
        "# This is a Revit shared parameter file.", "# Do not edit manually.", "*META\tVERSION\tMINVERSION", "META\t2\t1", "*GROUP\tID\tNAME",
      };
      foreach (DefinitionGroup g in Groups.lista) w.Add("GROUP\t" + g.id + "\t" + g.Name);
      w.Add("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEWHENNOVALUE");
      foreach (DefinitionGroup g in Groups.lista)
        foreach (ExternalDefinition d in g.Definitions.lista)
          w.Add(string.Join("\t", "PARAM", d.GUID.ToString(), d.Name, Tipos[Array.IndexOf(TiposRevit, d.ParameterType)], "", g.id.ToString(),
                            d.Visible ? "1" : "0", d.Description, d.UserModifiable ? "1" : "0", "0"));
      File.WriteAllLines(Filename, w);
    }
  }

  public class DefinitionGroups : APIObject, IEnumerable<DefinitionGroup>
  {
    private readonly DefinitionFile archivo;
    internal readonly List<DefinitionGroup> lista = new List<DefinitionGroup>();
    internal DefinitionGroups(DefinitionFile file) { archivo = file; }

    internal DefinitionGroup Anadir(string nombre, int id)
    {
      var g = new DefinitionGroup(archivo, nombre, id);
      lista.Add(g);
      return g;
    }

    public DefinitionGroup Create(string name)
    {
      if (get_Item(name) != null) throw new Exceptions.ArgumentException("Ya existe el grupo " + name);
      DefinitionGroup g = Anadir(name, lista.Count == 0 ? 1 : lista.Max(x => x.id) + 1);
      archivo.Guardar();
      return g;
    }

    public DefinitionGroup get_Item(string name) => lista.FirstOrDefault(g => g.Name == name);
    [IndexerName("Grupo")]
    public DefinitionGroup this[string name] => get_Item(name);
    public IEnumerator<DefinitionGroup> GetEnumerator() => lista.ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class DefinitionGroup : APIObject
  {
    internal readonly int id;
    internal DefinitionGroup(DefinitionFile file, string name, int id) { Name = name; this.id = id; Definitions = new Definitions(file, this); }
    public string Name { get; }
    public Definitions Definitions { get; }
  }

  public class Definitions : APIObject, IEnumerable<Definition>
  {
    private readonly DefinitionFile archivo;
    private readonly DefinitionGroup grupo;
    internal readonly List<ExternalDefinition> lista = new List<ExternalDefinition>();
    internal Definitions(DefinitionFile file, DefinitionGroup group) { archivo = file; grupo = group; }

    public Definition Create(ExternalDefinitionCreationOptions option)
    {
      if (get_Item(option.Name) != null) throw new Exceptions.ArgumentException("Ya existe el parámetro " + option.Name);
      var d = new ExternalDefinition(option.Name, option.Type, option.GUID == Guid.Empty ? Guid.NewGuid() : option.GUID, grupo)
      {
        Visible = option.Visible, UserModifiable = option.UserModifiable, Description = option.Description,
      };
      lista.Add(d);
      archivo.Guardar();
      return d;
    }

    public Definition get_Item(string name) => lista.FirstOrDefault(d => d.Name == name);
    [IndexerName("Definicion")]
    public Definition this[string name] => get_Item(name);
    public IEnumerator<Definition> GetEnumerator() => lista.Cast<Definition>().ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  // ---------------------------------------------------------------- bindings

  public class Binding : APIObject { }

  public class ElementBinding : Binding
  {
    protected ElementBinding(CategorySet categories) { Categories = categories ?? new CategorySet(); }
    public CategorySet Categories { get; set; }
  }

  public class InstanceBinding : ElementBinding { public InstanceBinding(CategorySet categorySet) : base(categorySet) { } }

  public class TypeBinding : ElementBinding { public TypeBinding(CategorySet categorySet) : base(categorySet) { } }

  /// <summary>Which categories each parameter definition is bound to in a document.</summary>
  public class DefinitionBindingMap : APIObject, IEnumerable
  {
    internal class Entrada { internal Definition def; internal Binding binding; internal BuiltInParameterGroup grupo; }

    internal readonly Document doc;
    internal readonly List<Entrada> lista = new List<Entrada>();
    internal DefinitionBindingMap(Document doc) { this.doc = doc; }

    internal Entrada Buscar(Definition d) =>
      d == null ? null : lista.FirstOrDefault(e => e.def is ExternalDefinition a && d is ExternalDefinition b ? a.GUID == b.GUID : e.def.Name == d.Name);

    public bool Contains(Definition key) => Buscar(key) != null;
    public Binding get_Item(Definition key) => Buscar(key)?.binding;
    [IndexerName("Enlace")]
    public Binding this[Definition key] => get_Item(key);
    public DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(lista.ToList());
    public IEnumerator GetEnumerator() => lista.Select(e => e.binding).ToList().GetEnumerator();
  }

  public class BindingMap : DefinitionBindingMap
  {
    internal BindingMap(Document doc) : base(doc) { }

    public bool Insert(Definition key, Binding item) => Insert(key, item, BuiltInParameterGroup.INVALID);
    public bool Insert(Definition key, Binding item, ForgeTypeId parameterGroup) => Insert(key, item, Unidades.Grupo(parameterGroup));

    public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
    {
      doc.ComprobarModificable();
      if (Contains(key)) return false;
      var e = new Entrada { def = key, binding = item, grupo = parameterGroup };
      key.ParameterGroup = parameterGroup;
      lista.Add(e);
      doc.Deshacer(() => lista.Remove(e));
      if (key is ExternalDefinition ext && !doc.Elementos.OfType<SharedParameterElement>().Any(s => s.GuidValue == ext.GUID))
        doc.AddElement(new SharedParameterElement(ext));
      return true;
    }

    public bool ReInsert(Definition key, Binding item) => ReInsert(key, item, Buscar(key)?.grupo ?? BuiltInParameterGroup.INVALID);
    public bool ReInsert(Definition key, Binding item, ForgeTypeId parameterGroup) => ReInsert(key, item, Unidades.Grupo(parameterGroup));

    public bool ReInsert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
    {
      doc.ComprobarModificable();
      Remove(key);
      return Insert(key, item, parameterGroup);
    }

    public bool Remove(Definition key)
    {
      doc.ComprobarModificable();
      Entrada e = Buscar(key);
      if (e == null) return false;
      int pos = lista.IndexOf(e);
      lista.Remove(e);
      doc.Deshacer(() => lista.Insert(pos, e));
      return true;
    }
  }

  public class DefinitionBindingMapIterator : APIObject
  {
    private readonly List<DefinitionBindingMap.Entrada> lista;
    private int pos = -1;
    internal DefinitionBindingMapIterator(List<DefinitionBindingMap.Entrada> l) { lista = l; }
    public bool MoveNext() => ++pos < lista.Count;
    public void Reset() { pos = -1; }
    public Definition Key => lista[pos].def;
    public object Current => lista[pos].binding;
  }

  public class ParameterElement : Element
  {
    private readonly Definition definicion;
    internal ParameterElement(Definition definition) : base(definition.Name) { definicion = definition; }
    public Definition GetDefinition() => definicion;
  }

  public class SharedParameterElement : ParameterElement
  {
    internal SharedParameterElement(ExternalDefinition definition) : base(definition) { GuidValue = definition.GUID; }
    public Guid GuidValue { get; }
  }

  // ---------------------------------------------------------------- family documents

  public class FamilyParameter : APIObject
  {
    private readonly Document doc;

    internal FamilyParameter(Document doc, Definition definition, bool isInstance) { this.doc = doc; Definition = definition; IsInstance = isInstance; }

    public Definition Definition { get; }
    public bool IsInstance { get; internal set; }
    public StorageType StorageType => Unidades.Almacen(Definition.ParameterType);
    public ElementId Id => Definition.idDef;
    public bool IsShared => Definition is ExternalDefinition;
    public Guid GUID => (Definition as ExternalDefinition)?.GUID ?? throw new Exceptions.InvalidOperationException("El parámetro no es compartido.");
    public string Formula => null;
    public bool IsDeterminedByFormula => false;
    public bool IsReporting => false;
    public bool UserModifiable => true;
    public DisplayUnitType DisplayUnitType => Parameter.Unidad(doc, Definition.ParameterType);
    internal FamilyParameter Copiar(Document d) => new FamilyParameter(d, Definition, IsInstance);
  }

  public class FamilyParameterSet : APIObject, IEnumerable
  {
    internal readonly List<FamilyParameter> lista = new List<FamilyParameter>();
    public int Size => lista.Count;
    public IEnumerator GetEnumerator() => lista.GetEnumerator();
  }

  public class FamilyType : APIObject
  {
    internal readonly Dictionary<string, object> valores = new Dictionary<string, object>();
    internal FamilyType(string name) { Name = name; }
    public string Name { get; }

    private object Valor(FamilyParameter p) => valores.TryGetValue(p.Definition.Name, out object v) ? v : null;
    public double? AsDouble(FamilyParameter familyParameter) => familyParameter.StorageType == StorageType.Double ? (double?)Valor(familyParameter) : null;
    public int? AsInteger(FamilyParameter familyParameter) => familyParameter.StorageType == StorageType.Integer ? (int?)Valor(familyParameter) : null;
    public string AsString(FamilyParameter familyParameter) => familyParameter.StorageType == StorageType.String ? (string)Valor(familyParameter) : null;
    public string AsValueString(FamilyParameter familyParameter) =>
      Parameter.Formatear(null, familyParameter.Definition.ParameterType, familyParameter.StorageType, Valor(familyParameter));
  }

  public class FamilyTypeSet : APIObject, IEnumerable
  {
    internal readonly List<FamilyType> lista = new List<FamilyType>();
    public int Size => lista.Count;
    public FamilyTypeSetIterator ForwardIterator() => new FamilyTypeSetIterator(lista.ToList());
    public IEnumerator GetEnumerator() => lista.GetEnumerator();
  }

  public class FamilyTypeSetIterator : IteradorLista<FamilyType>
  {
    internal FamilyTypeSetIterator(List<FamilyType> l) : base(l) { }
  }

  /// <summary>The parameters and types of a family document.</summary>
  public class FamilyManager : APIObject
  {
    private readonly Document doc;
    internal readonly List<FamilyParameter> parametros = new List<FamilyParameter>();
    internal readonly List<FamilyType> tipos = new List<FamilyType>();
    private FamilyType actual;
    internal FamilyManager(Document doc) { this.doc = doc; }

    public FamilyType CurrentType
    {
      get => actual;
      set
      {
        if (value != null && !tipos.Contains(value)) throw new Exceptions.ArgumentException("El tipo no es de esta familia.");
        FamilyType antes = actual;
        actual = value;
        doc.Deshacer(() => actual = antes);
      }
    }

    public FamilyTypeSet Types { get { var s = new FamilyTypeSet(); s.lista.AddRange(tipos); return s; } }
    public FamilyParameterSet Parameters { get { var s = new FamilyParameterSet(); s.lista.AddRange(parametros); return s; } }
    public IList<FamilyParameter> GetParameters() => parametros.ToList();
    public FamilyParameter get_Parameter(string name) => parametros.FirstOrDefault(p => p.Definition.Name == name);
    public FamilyParameter get_Parameter(Guid guid) => parametros.FirstOrDefault(p => p.IsShared && p.GUID == guid);

    public FamilyParameter AddParameter(ExternalDefinition familyDefinition, ForgeTypeId groupTypeId, bool isInstance) =>
      AddParameter(familyDefinition, Unidades.Grupo(groupTypeId), isInstance);

    public FamilyParameter AddParameter(ExternalDefinition familyDefinition, BuiltInParameterGroup parameterGroup, bool isInstance)
    {
      doc.ComprobarModificable();
      if (get_Parameter(familyDefinition.Name) != null) throw new Exceptions.ArgumentException("Ya existe el parámetro " + familyDefinition.Name);
      var p = new FamilyParameter(doc, familyDefinition, isInstance);
      parametros.Add(p);
      doc.Deshacer(() => parametros.Remove(p));
      return p;
    }

    public FamilyType NewType(string typeName)
    {
      doc.ComprobarModificable();
      if (tipos.Any(t => t.Name == typeName)) throw new Exceptions.ArgumentException("Ya existe el tipo " + typeName);
      var nuevo = new FamilyType(typeName);
      if (actual != null) foreach (var kv in actual.valores) nuevo.valores[kv.Key] = kv.Value;
      tipos.Add(nuevo);
      doc.Deshacer(() => tipos.Remove(nuevo));
      CurrentType = nuevo;
      return nuevo;
    }

    public void MakeType(FamilyParameter familyParameter)
    {
      doc.ComprobarModificable();
      bool antes = familyParameter.IsInstance;
      familyParameter.IsInstance = false;
      doc.Deshacer(() => familyParameter.IsInstance = antes);
    }

    public void Set(FamilyParameter familyParameter, string value) => Poner(familyParameter, StorageType.String, value);
    public void Set(FamilyParameter familyParameter, int value) => Poner(familyParameter, StorageType.Integer, value);
    public void Set(FamilyParameter familyParameter, double value) => Poner(familyParameter, StorageType.Double, value);
    public void Set(FamilyParameter familyParameter, ElementId value) => Poner(familyParameter, StorageType.ElementId, value);

    private void Poner(FamilyParameter p, StorageType tipo, object v)
    {
      doc.ComprobarModificable();
      if (actual == null) throw new Exceptions.InvalidOperationException("La familia no tiene tipo actual.");
      if (p.StorageType != tipo) throw new Exceptions.ArgumentException("El valor no es del tipo del parámetro " + p.Definition.Name);
      FamilyType t = actual;
      string k = p.Definition.Name;
      bool habia = t.valores.TryGetValue(k, out object antes);
      t.valores[k] = v;
      doc.Deshacer(() => { if (habia) t.valores[k] = antes; else t.valores.Remove(k); });
    }
  }
}
