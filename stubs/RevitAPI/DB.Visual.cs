// Stand-in for the Revit API (RevitAPI.dll), namespace Autodesk.Revit.DB.Visual and the
// AppearanceAssetElement of Autodesk.Revit.DB: rendering assets as trees of named properties
// that a host builds (new Asset(..).AddProperty(..)). Not Autodesk code.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.DB
{
  public class AppearanceAssetElement : Element
  {
    private readonly Asset asset;
    public AppearanceAssetElement(string name, Asset renderingAsset) : base(name) { asset = renderingAsset; }
    public Asset GetRenderingAsset() => asset;
  }
}

namespace Autodesk.Revit.DB.Visual
{
  public class AssetProperty : APIObject
  {
    internal readonly List<AssetProperty> conectadas = new List<AssetProperty>();
    public AssetProperty(string name) { Name = name; }
    public string Name { get; }
    public int NumberOfConnectedProperties => conectadas.Count;
    public AssetProperty GetConnectedProperty(int index) => conectadas[index];

    /// <summary>Host hook: connects an asset (a texture, say) to this property.</summary>
    public void AddConnectedProperty(Asset asset) { conectadas.Add(asset); }

    internal virtual IEnumerable<AssetPropertyString> Textos() => conectadas.SelectMany(c => c.Textos());
  }

  public class AssetProperties : AssetProperty
  {
    internal readonly List<AssetProperty> propiedades = new List<AssetProperty>();
    public AssetProperties(string name) : base(name) { }
    public int Size => propiedades.Count;
    public AssetProperty Get(int index) => propiedades[index];
    public AssetProperty FindByName(string name) => propiedades.FirstOrDefault(p => p.Name == name);
    internal override IEnumerable<AssetPropertyString> Textos() => base.Textos().Concat(propiedades.SelectMany(p => p.Textos()));
  }

  public class Asset : AssetProperties
  {
    /// <summary>Host hook: an asset; its name is its schema ("UnifiedBitmapSchema" for a texture).</summary>
    public Asset(string name) : base(name) { }

    public Asset AddProperty(AssetProperty property) { propiedades.Add(property); return this; }
  }

  public class AssetPropertyString : AssetProperty
  {
    public AssetPropertyString(string name, string value) : base(name) { Value = value; }
    public string Value { get; set; }
    public bool IsValidValue(string value) => value != null;
    internal override IEnumerable<AssetPropertyString> Textos() => base.Textos().Concat(new[] { this });
  }

  public class AssetPropertyDoubleArray4d : AssetProperty { public AssetPropertyDoubleArray4d(string name) : base(name) { } }

  public class AssetPropertyReference : AssetProperty { public AssetPropertyReference(string name) : base(name) { } }

  public static class UnifiedBitmap { public static string UnifiedbitmapBitmap => "unifiedbitmap_Bitmap"; }

  /// <summary>Edits the asset of an appearance asset element; the changes are undone unless committed.</summary>
  public class AppearanceAssetEditScope : System.IDisposable
  {
    private readonly Document doc;
    private AppearanceAssetElement elemento;
    private List<(AssetPropertyString prop, string valor)> antes;

    public AppearanceAssetEditScope(Document document) { doc = document; }

    public Asset Start(ElementId assetElementId)
    {
      doc.ComprobarModificable();
      elemento = doc.GetElement(assetElementId) as AppearanceAssetElement ?? throw new Exceptions.ArgumentException("No es un elemento de apariencia.");
      Asset a = elemento.GetRenderingAsset();
      antes = a.Textos().Select(p => (p, p.Value)).ToList();
      return a;
    }

    public void Commit(bool updateRenderingAssets)
    {
      var despues = antes.Select(x => (x.prop, valor: x.prop.Value)).ToList();
      var previo = antes;
      antes = null;
      elemento.Cambiar(previo, l => l.ForEach(x => x.prop.Value = x.valor), despues);
    }

    public void Dispose()
    {
      antes?.ForEach(x => x.prop.Value = x.valor);
      antes = null;
    }
  }
}
