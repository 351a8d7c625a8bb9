// Stands in for WPF (PresentationFramework) under Mono, which has none: the base classes of the
// add-in's windows, pages and controls. Anything that would show or lay out WPF throws.
namespace System.Windows
{
  public class FrameworkElement : UIElement
  {
    /// <summary>Nunca se carga: nada se muestra.</summary>
    public bool IsLoaded => false;
    public double MaxHeight { get; set; } = double.PositiveInfinity;
    public object DataContext { get; set; }
  }

  public class Window : Controls.ContentControl
  {
    public string Title { get; set; }
    public bool Topmost { get; set; }
    /// <summary>
    /// Unlike WPF, where Show opens the window and ShowDialog waits until it closes, both throw
    /// NotSupportedException here.
    /// </summary>
    public void Show() { throw Wpf.NoDisponible("Window.Show"); }
    public bool? ShowDialog() { throw Wpf.NoDisponible("Window.ShowDialog"); }
    /// <summary>Nada que cerrar: nunca se muestra.</summary>
    public void Close() { }
  }

  public class Application
  {
    public static void LoadComponent(object component, Uri resourceLocator)
    {
      // WPF would load the compiled XAML at that URI into the component; this stub always throws
      // instead.
      throw Wpf.NoDisponible("Application.LoadComponent(" + resourceLocator + ")");
    }
  }

  public static class SystemParameters
  {
    /// <summary>
    /// WPF returns the height of a maximized window on the primary screen; reading it here throws.
    /// </summary>
    public static double MaximizedPrimaryScreenHeight { get { throw Wpf.NoDisponible("SystemParameters.MaximizedPrimaryScreenHeight"); } }
  }

  internal static class Wpf
  {
    internal static NotSupportedException NoDisponible(string que) =>
      new NotSupportedException("WPF no está disponible en Mono: " + que);
  }
}

namespace System.Windows.Markup
{
  public interface IStyleConnector
  {
    void Connect(int connectionId, object target);
  }
}

namespace System.Windows.Controls
{
  public class Control : FrameworkElement { }
  public class ContentControl : Control
  {
    public object Content { get; set; }
  }
  public class HeaderedContentControl : ContentControl { }
  public class UserControl : ContentControl { }
  public class Label : ContentControl { }
  public class TabItem : HeaderedContentControl { }
  public class Button : Primitives.ButtonBase { }
  public class CheckBox : Primitives.ToggleButton { }
  public class RadioButton : Primitives.ToggleButton { }
  public class ItemsControl : Control { }
  public class ListBox : Primitives.Selector { }
  public class TabControl : Primitives.Selector { }
  public class TextBox : Primitives.TextBoxBase { }
  public class Page : FrameworkElement { }
  public class Decorator : FrameworkElement { }
  public class Border : Decorator { }
  public class Image : FrameworkElement { }
  public class TextBlock : FrameworkElement
  {
    public string Text { get; set; } = "";
  }
  public abstract class Panel : FrameworkElement { }
  public class Grid : Panel { }
  public class StackPanel : Panel { }
  public abstract class DefinitionBase : FrameworkContentElement { }
  public class ColumnDefinition : DefinitionBase { }
  public class RowDefinition : DefinitionBase { }
}

namespace System.Windows.Controls.Primitives
{
  public abstract class ButtonBase : ContentControl { }
  public class ToggleButton : ButtonBase { }
  public abstract class Selector : ItemsControl { }
  public abstract class TextBoxBase : Control { }
}

namespace System.Windows
{
  public class FrameworkContentElement : ContentElement { }
}
