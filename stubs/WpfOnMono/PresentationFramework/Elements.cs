// Stands in for WPF (PresentationFramework) under Mono, which has none: the base classes of the
// add-in's windows, pages and controls. Anything that would show or lay out WPF throws.
namespace System.Windows
{
  public class FrameworkElement : UIElement
  {
  }

  public class Window : Controls.ContentControl
  {
    public void Show() { throw Wpf.NoDisponible("Window.Show"); }
    public bool? ShowDialog() { throw Wpf.NoDisponible("Window.ShowDialog"); }
  }

  public class Application
  {
    public static void LoadComponent(object component, Uri resourceLocator)
    {
      throw Wpf.NoDisponible("Application.LoadComponent(" + resourceLocator + ")");
    }
  }

  internal static class Wpf
  {
    internal static NotSupportedException NoDisponible(string que) =>
      new NotSupportedException("WPF no está disponible en Mono: " + que);
  }
}

namespace System.Windows.Controls
{
  public class Control : FrameworkElement { }

  public class ContentControl : Control { }

  public class UserControl : ContentControl { }

  public class Page : FrameworkElement { }
}
