// Stands in for WPF (PresentationCore) under Mono, which has none: images as plain data holders.
// They keep where the picture comes from (stream or URI); no pixel is decoded or drawn.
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
  }

  /// <summary>Un fotograma de un decodificador: guarda el flujo del que viene.</summary>
  public abstract class BitmapFrame : BitmapSource
  {
  }

  internal sealed class FotogramaPng : BitmapFrame
  {
    internal FotogramaPng(Stream origen) { Origen = origen; }
    internal Stream Origen { get; }
  }

  public abstract class BitmapDecoder : System.Windows.Threading.DispatcherObject
  {
    private ReadOnlyCollection<BitmapFrame> frames;
    internal BitmapDecoder(BitmapFrame frame) { frames = new ReadOnlyCollection<BitmapFrame>(new[] { frame }); }
    public virtual ReadOnlyCollection<BitmapFrame> Frames => frames;
  }

  public sealed class PngBitmapDecoder : BitmapDecoder
  {
    public PngBitmapDecoder(Stream bitmapStream, BitmapCreateOptions createOptions, BitmapCacheOption cacheOption)
      : base(new FotogramaPng(bitmapStream)) { }
  }
}
