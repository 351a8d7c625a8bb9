// Stands in for Infragistics' WPF combo editors (Infragistics.Controls.Editors: XamComboEditor,
// XamMultiColumnComboEditor). WPF does not run here: these compile, bind, and keep their items,
// selection and columns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Controls.Editors
{
    /// <summary>
    /// Keeps a combo editor's state in memory. Setting ItemsSource rebuilds Items as one ComboRow
    /// per item and clears a SelectedItem that is no longer among them. Each change of SelectedItem
    /// resets SelectedItems to that one item and raises SelectionChanged with the added and removed
    /// items. SelectedIndex and SelectedValue are read back from Items and SelectedItem. With
    /// AutoGenerateColumns, the multi-column editor adds a column for each column or property of
    /// the first item that has no column yet.
    /// </summary>
    public enum FilterMode { FilterOnAllColumns, FilterOnPrimaryColumnOnly }

    public class ComboRow
    {
        internal ComboRow(object data) { Data = data; }
        public object Data { get; }
    }

    public class ComboItemFilter
    {
        public Infragistics.LogicalOperator LogicalOperator { get; set; }
        public ObservableCollection<Infragistics.IFilterCondition> Conditions { get; } = new ObservableCollection<Infragistics.IFilterCondition>();
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IList<object> addedItems, IList<object> removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList<object> AddedItems { get; }
        public IList<object> RemovedItems { get; }
    }

    public class ComboEditorBase : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(ComboEditorBase),
            new PropertyMetadata(null, (d, e) => ((ComboEditorBase)d).CambioItemsSource()));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(ComboEditorBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((ComboEditorBase)d).CambioSeleccion(e.OldValue, e.NewValue)));

        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register(
            "IsEditable", typeof(bool), typeof(ComboEditorBase), new PropertyMetadata(false));

        public static readonly DependencyProperty AutoCompleteProperty = DependencyProperty.Register(
            "AutoComplete", typeof(bool), typeof(ComboEditorBase), new PropertyMetadata(false));

        readonly List<ComboRow> items = new List<ComboRow>();

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public bool AutoComplete
        {
            get { return (bool)GetValue(AutoCompleteProperty); }
            set { SetValue(AutoCompleteProperty, value); }
        }

        public int SelectedIndex
        {
            get { return items.FindIndex(r => Equals(r.Data, SelectedItem)); }
            set { SelectedItem = value >= 0 && value < items.Count ? items[value].Data : null; }
        }

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();
        public IList<ComboRow> Items => items;
        /// <summary>
        /// ItemFilters, and FilterMode below, are only stored: this stub never filters Items by
        /// them, unlike Infragistics, whose item filters narrow the items offered.
        /// </summary>
        public ObservableCollection<ComboItemFilter> ItemFilters { get; } = new ObservableCollection<ComboItemFilter>();
        public string DisplayMemberPath { get; set; }
        public string SelectedValuePath { get; set; }

        /// <summary>The SelectedValuePath member of the selected item (a column of a DataRowView or a property).</summary>
        public object SelectedValue
        {
            get
            {
                object item = SelectedItem;
                if (item == null || string.IsNullOrEmpty(SelectedValuePath)) return item;
                if (item is DataRowView drv) return drv.Row[SelectedValuePath];
                return TypeDescriptor.GetProperties(item)[SelectedValuePath]?.GetValue(item);
            }
        }
        public string EmptyText { get; set; }
        public bool AllowDropDownResizing { get; set; } = true;
        public double MinDropDownWidth { get; set; }
        public double MaxDropDownWidth { get; set; } = double.PositiveInfinity;
        public double MinDropDownHeight { get; set; }
        public double MaxDropDownHeight { get; set; } = double.PositiveInfinity;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
#pragma warning disable CS0067 // raised when the drop-down is about to open, which needs a window
        public event EventHandler<CancelEventArgs> DropDownOpening;
#pragma warning restore CS0067

        internal virtual void CambioItemsSource()
        {
            items.Clear();
            if (ItemsSource != null)
                foreach (object o in ItemsSource) items.Add(new ComboRow(o));
            if (SelectedItem != null && !items.Any(r => Equals(r.Data, SelectedItem))) SelectedItem = null;
        }

        void CambioSeleccion(object anterior, object nuevo)
        {
            SelectedItems.Clear();
            if (nuevo != null) SelectedItems.Add(nuevo);
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(
                nuevo == null ? new List<object>() : new List<object> { nuevo },
                anterior == null ? new List<object>() : new List<object> { anterior }));
        }
    }

    public class XamComboEditor : ComboEditorBase { }

    public class ComboColumn
    {
        public string Key { get; set; }
        public double MinimumWidth { get; set; }
        public double MaximumWidth { get; set; } = double.PositiveInfinity;
    }

    public class TextComboColumn : ComboColumn { }

    public class ComboColumnCollection : ObservableCollection<ComboColumn>
    {
        public ComboColumn this[string key] => this.FirstOrDefault(c => c.Key == key);
    }

    public class XamMultiColumnComboEditor : ComboEditorBase
    {
        public bool AutoGenerateColumns { get; set; } = true;
        public ComboColumnCollection Columns { get; } = new ComboColumnCollection();
        public FilterMode FilterMode { get; set; }

        /// <summary>With AutoGenerateColumns, a column for each column or property of the items.</summary>
        internal override void CambioItemsSource()
        {
            base.CambioItemsSource();
            if (!AutoGenerateColumns || Items.Count == 0) return;
            object item = Items[0].Data;
            IEnumerable<string> nombres = item is DataRowView drv
                ? drv.Row.Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)
                : TypeDescriptor.GetProperties(item).Cast<PropertyDescriptor>().Select(p => p.Name);
            foreach (string n in nombres)
                if (Columns[n] == null) Columns.Add(new ComboColumn { Key = n });
        }
    }
}
