// Stands in for WPF (PresentationCore) under Mono, which has none: the base classes of WPF's
// elements, so that Mono can load the add-in's windows and controls. Nothing is shown or laid out.
using System.Windows.Media;

namespace System.Windows
{
  public interface IInputElement { }

  public enum Visibility { Visible, Hidden, Collapsed }

  public class UIElement : Visual, IInputElement
  {
    public Visibility Visibility { get; set; }
    public bool IsEnabled { get; set; } = true;
  }

  public class ContentElement : DependencyObject, IInputElement
  {
  }
}

namespace System.Windows.Media
{
  public abstract class Visual : DependencyObject
  {
  }
}
