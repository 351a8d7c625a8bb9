// Stands in for WPF (PresentationFramework) under Mono, which has none: types that the
// Infragistics WPF stand-in's classes name in their fields and signatures.
namespace System.Windows
{
  public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
  {
    public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
    public RoutedPropertyChangedEventArgs(T oldValue, T newValue, RoutedEvent routedEvent) : base(routedEvent)
    {
      OldValue = oldValue; NewValue = newValue;
    }
    public T OldValue { get; }
    public T NewValue { get; }
  }

  public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

  public class Style { }

  /// <summary>
  /// WPF's enum defines many more flags, such as AffectsRender, while this one has only None and
  /// BindsTwoWayByDefault, at the same 0x100 value WPF uses.
  /// </summary>
  [Flags]
  public enum FrameworkPropertyMetadataOptions { None = 0, BindsTwoWayByDefault = 0x100 }

  public class FrameworkPropertyMetadata : PropertyMetadata
  {
    public FrameworkPropertyMetadata(object defaultValue, FrameworkPropertyMetadataOptions flags) : base(defaultValue)
    {
      BindsTwoWayByDefault = (flags & FrameworkPropertyMetadataOptions.BindsTwoWayByDefault) != 0;
    }
    public FrameworkPropertyMetadata(object defaultValue, FrameworkPropertyMetadataOptions flags, PropertyChangedCallback propertyChangedCallback)
      : base(defaultValue, propertyChangedCallback)
    {
      BindsTwoWayByDefault = (flags & FrameworkPropertyMetadataOptions.BindsTwoWayByDefault) != 0;
    }
    public bool BindsTwoWayByDefault { get; set; }
  }
}

namespace System.Windows.Controls.Primitives
{
  public interface IScrollInfo { }
}
