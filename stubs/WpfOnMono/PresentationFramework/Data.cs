// Stands in for WPF (PresentationFramework) under Mono, which has none: the data-binding types
// that the add-in's classes implement or keep in fields.
using System.Collections;
using System.Globalization;

namespace System.Windows.Data
{
  public interface IValueConverter
  {
    object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
  }

  /// <summary>Una vista de una colección: guarda la colección y su filtro.</summary>
  public class CollectionView : IEnumerable
  {
    public CollectionView(IEnumerable collection) { SourceCollection = collection; }
    public IEnumerable SourceCollection { get; }
    public virtual Predicate<object> Filter { get; set; }

    public IEnumerator GetEnumerator()
    {
      foreach (object item in SourceCollection)
        if (Filter == null || Filter(item))
          yield return item;
    }
  }
}
