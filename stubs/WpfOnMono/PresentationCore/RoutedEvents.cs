// Stands in for WPF (PresentationCore) under Mono, which has none: routed events as plain data
// (a name, a routing strategy, a handler type), so that classes holding them can load.
namespace System.Windows
{
  public enum RoutingStrategy { Tunnel, Bubble, Direct }

  public sealed class RoutedEvent
  {
    internal RoutedEvent(string name, RoutingStrategy routingStrategy, Type handlerType, Type ownerType)
    {
      Name = name; RoutingStrategy = routingStrategy; HandlerType = handlerType; OwnerType = ownerType;
    }
    public string Name { get; }
    public RoutingStrategy RoutingStrategy { get; }
    public Type HandlerType { get; }
    public Type OwnerType { get; }
  }

  public static class EventManager
  {
    public static RoutedEvent RegisterRoutedEvent(string name, RoutingStrategy routingStrategy, Type handlerType, Type ownerType) =>
      new RoutedEvent(name, routingStrategy, handlerType, ownerType);
  }

  public class RoutedEventArgs : EventArgs
  {
    public RoutedEventArgs() { }
    public RoutedEventArgs(RoutedEvent routedEvent) { RoutedEvent = routedEvent; }
    public RoutedEventArgs(RoutedEvent routedEvent, object source) { RoutedEvent = routedEvent; Source = source; }
    public RoutedEvent RoutedEvent { get; set; }
    public object Source { get; set; }
    public bool Handled { get; set; }
  }

  public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
}
