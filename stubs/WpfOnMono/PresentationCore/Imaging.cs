// Stands in for WPF (PresentationCore) under Mono, which has none: images as plain data holders.
// They keep where the picture comes from (stream or URI); no pixel is decoded or drawn, except
// by PngBitmapEncoder.Save, which writes the picture of its frame as PNG (through System.Drawing).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;

namespace System.Windows.Media
{
  public abstract class ImageSource : DependencyObject
  {
  }
}

namespace System.Windows.Media.Imaging
{
  public enum BitmapCacheOption { Default = 0, OnDemand = 0, OnLoad = 1, None = 2 }

  [Flags]
  public enum BitmapCreateOptions { None = 0, PreservePixelFormat = 1, DelayCreation = 2, IgnoreColorProfile = 4, IgnoreImageCache = 8 }

  public abstract class BitmapSource : ImageSource
  {
    /// <summary>Los bytes del fichero de imagen del que viene (null si no hay).</summary>
    internal abstract Stream AbrirDatos();
  }

  public sealed class BitmapImage : BitmapSource, ISupportInitialize
  {
    public BitmapImage() { }
    public BitmapImage(Uri uriSource) { UriSource = uriSource; }

    public Uri UriSource { get; set; }
    public Stream StreamSource { get; set; }
    public BitmapCacheOption CacheOption { get; set; }
    public void BeginInit() { }
    public void EndInit() { }

    internal override Stream AbrirDatos()
    {
      if (StreamSource != null)
      {
        StreamSource.Position = 0;
        return StreamSource;
      }
      return UriSource != null && UriSource.IsFile ? File.OpenRead(UriSource.LocalPath) : null;
    }
  }

  /// <summary>Un fotograma: guarda la imagen o el flujo del que viene.</summary>
  public sealed class BitmapFrame : BitmapSource
  {
    private readonly Func<Stream> datos;
    private BitmapFrame(Func<Stream> datos) { this.datos = datos; }
    internal static BitmapFrame DeFlujo(Stream flujo) => new BitmapFrame(() => { flujo.Position = 0; return flujo; });
    public static BitmapFrame Create(BitmapSource source) => new BitmapFrame(source.AbrirDatos);
    internal override Stream AbrirDatos() => datos();
  }

  public abstract class BitmapDecoder : System.Windows.Threading.DispatcherObject
  {
    private readonly ReadOnlyCollection<BitmapFrame> frames;
    internal BitmapDecoder(BitmapFrame frame) { frames = new ReadOnlyCollection<BitmapFrame>(new[] { frame }); }
    public virtual ReadOnlyCollection<BitmapFrame> Frames => frames;
  }

  public sealed class PngBitmapDecoder : BitmapDecoder
  {
    public PngBitmapDecoder(Stream bitmapStream, BitmapCreateOptions createOptions, BitmapCacheOption cacheOption)
      : base(BitmapFrame.DeFlujo(bitmapStream)) { }
  }

  public abstract class BitmapEncoder : System.Windows.Threading.DispatcherObject
  {
    private readonly List<BitmapFrame> frames = new List<BitmapFrame>();
    public virtual IList<BitmapFrame> Frames { get => frames; set { frames.Clear(); frames.AddRange(value); } }
    internal abstract Drawing.Imaging.ImageFormat Formato { get; }

    /// <summary>Escribe el primer fotograma en el formato del codificador.</summary>
    public virtual void Save(Stream stream)
    {
      if (frames.Count == 0) throw new InvalidOperationException("No hay fotogramas que guardar.");
      using (Drawing.Image imagen = Drawing.Image.FromStream(frames[0].AbrirDatos()))
        imagen.Save(stream, Formato);
    }
  }

  public sealed class PngBitmapEncoder : BitmapEncoder
  {
    internal override Drawing.Imaging.ImageFormat Formato => Drawing.Imaging.ImageFormat.Png;
  }
}
