// Stands in for Infragistics' WPF data presenter: the arguments of its routed events.
using System.Collections.Generic;
using System.Windows;

namespace Infragistics.Windows.DataPresenter.Events
{
    public class FieldLayoutInitializedEventArgs : RoutedEventArgs
    {
        public FieldLayoutInitializedEventArgs(RoutedEvent e, object source, FieldLayout fieldLayout) : base(e, source) { FieldLayout = fieldLayout; }
        public FieldLayout FieldLayout { get; }
    }

    public class SelectedItemsChangedEventArgs : RoutedEventArgs
    {
        public SelectedItemsChangedEventArgs(RoutedEvent e, object source) : base(e, source) { }
    }

    public class CellActivatedEventArgs : RoutedEventArgs
    {
        public CellActivatedEventArgs(RoutedEvent e, object source, Cell cell) : base(e, source) { Cell = cell; }
        public Cell Cell { get; }
    }

    /// <summary>The records shown, by block of the view.</summary>
    public class VisibleDataBlock
    {
        public VisibleDataBlock(IList<DataRecord> records) { Records = records; }
        public IList<DataRecord> Records { get; }
    }

    public class CellsInViewChangedEventArgs : RoutedEventArgs
    {
        public CellsInViewChangedEventArgs(RoutedEvent e, object source, IList<VisibleDataBlock> currentCellsInView) : base(e, source) { CurrentCellsInView = currentCellsInView; }
        public IList<VisibleDataBlock> CurrentCellsInView { get; }
    }

    public class RecordFilterChangingEventArgs : RoutedEventArgs
    {
        public RecordFilterChangingEventArgs(RoutedEvent e, object source, RecordFilter newRecordFilter) : base(e, source) { NewRecordFilter = newRecordFilter; }
        public RecordFilter NewRecordFilter { get; }
        public bool Cancel { get; set; }
    }

    public class RecordFilterChangedEventArgs : RoutedEventArgs
    {
        public RecordFilterChangedEventArgs(RoutedEvent e, object source, RecordFilter recordFilter) : base(e, source) { RecordFilter = recordFilter; }
        public RecordFilter RecordFilter { get; }
    }

    public class RecordExpandedEventArgs : RoutedEventArgs
    {
        public RecordExpandedEventArgs(RoutedEvent e, object source, Record record) : base(e, source) { Record = record; }
        public Record Record { get; }
    }

    public class SortedEventArgs : RoutedEventArgs
    {
        public SortedEventArgs(RoutedEvent e, object source, Field field, FieldSortDescription sortDescription) : base(e, source)
        {
            Field = field;
            SortDescription = sortDescription;
        }

        public Field Field { get; }
        public FieldSortDescription SortDescription { get; }
    }
}

namespace Infragistics.Windows.Selection
{
    /// <summary>What a data presenter can select (its records).</summary>
    public interface ISelectableItem { }
}
