// Stands in for WPF (PresentationCore) under Mono, which has none: the base classes of WPF's
// elements, so that Mono can load the add-in's windows and controls. Nothing is shown or laid out.
using System.Collections.Generic;
using System.Windows.Media;

namespace System.Windows
{
  public interface IInputElement { }

  public enum Visibility { Visible, Hidden, Collapsed }

  public class UIElement : Visual, IInputElement
  {
    public Visibility Visibility { get; set; }
    public bool IsEnabled { get; set; } = true;

    // Sin árbol visual: un evento enrutado llega solo a los manejadores del propio elemento.
    private readonly Dictionary<RoutedEvent, List<Delegate>> manejadores = new Dictionary<RoutedEvent, List<Delegate>>();

    public void AddHandler(RoutedEvent routedEvent, Delegate handler)
    {
      if (!manejadores.TryGetValue(routedEvent, out var lista)) manejadores[routedEvent] = lista = new List<Delegate>();
      lista.Add(handler);
    }

    public void RemoveHandler(RoutedEvent routedEvent, Delegate handler)
    {
      if (manejadores.TryGetValue(routedEvent, out var lista)) lista.Remove(handler);
    }

    public void RaiseEvent(RoutedEventArgs e)
    {
      if (e.Source == null) e.Source = this;
      if (!manejadores.TryGetValue(e.RoutedEvent, out var lista)) return;
      foreach (Delegate manejador in lista.ToArray())
      {
        if (e.Handled) break;
        manejador.DynamicInvoke(this, e);
      }
    }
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
