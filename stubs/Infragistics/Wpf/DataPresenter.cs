// Stands in for Infragistics' WPF data presenter (XamDataGrid, XamDataPresenter and their records,
// fields, field layouts and filters). WPF does not run here: these compile, take what the .xaml
// files set and bind, and keep records, cells, selection and filters of their DataSource in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Selection;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>
    /// Keeps a data presenter's records in memory. Setting DataSource clears the selection, the
    /// active record and the records, then makes one DataRecord per item. Every item shares the
    /// first field layout. On first use, that layout gets a field for each column or property of
    /// the first item unless AutoGenerateFields is false, and FieldLayoutInitialized is raised.
    /// Filters are applied after loading and whenever a layout's RecordFilters change, which sets
    /// IsFilteredOut on each data record. Cells read and write the item's DataRowView column or
    /// property. Records call back into the presenter to keep the selection and the active record,
    /// and the presenter raises SelectedItemsChanged.
    /// </summary>
    public enum AutoFitMode { Default, Never }

    public enum CustomizationType { RecordFilters, Summaries }

    public enum FieldLengthUnitType { Auto, Pixel, Star }

    public enum RecordSelectorLocation { Default, None }

    [TypeConverter(typeof(FieldLengthConverter))]
    public struct FieldLength
    {
        public FieldLength(double value) : this(value, FieldLengthUnitType.Pixel) { }

        public FieldLength(double value, FieldLengthUnitType unitType)
        {
            Value = value;
            UnitType = unitType;
        }

        public double Value { get; }
        public FieldLengthUnitType UnitType { get; }
    }

    /// <summary>Reads "30", "2*", "*" and "Auto" as the .xaml files write widths.</summary>
    public class FieldLengthConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string s = ((string)value).Trim();
            if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase))
                return new FieldLength(1, FieldLengthUnitType.Auto);
            if (s.EndsWith("*"))
                return new FieldLength(s.Length == 1 ? 1 : double.Parse(s.TrimEnd('*'), CultureInfo.InvariantCulture), FieldLengthUnitType.Star);
            return new FieldLength(double.Parse(s, CultureInfo.InvariantCulture));
        }
    }

    public class FieldSettings
    {
        public bool? AllowEdit { get; set; }
        public Style LabelPresenterStyle { get; set; }
        public Style CellValuePresenterStyle { get; set; }
    }

    public class FieldLayoutSettings
    {
        public AutoFitMode AutoFitMode { get; set; }
        public bool? AutoGenerateFields { get; set; }
        public RecordSelectorLocation RecordSelectorLocation { get; set; }
    }

    public class Field
    {
        const double AnchoPorDefecto = 100, AltoPorDefecto = 22;

        public Field() { Width = new FieldLength(1, FieldLengthUnitType.Auto); }

        public string Name { get; set; }
        public object Label { get; set; }
        public FieldLength Width { get; set; }
        public Visibility Visibility { get; set; }
        public FieldSettings Settings { get; set; }
        public FieldLayout ParentFieldLayout { get; internal set; }

        /// <summary>
        /// Resolved sizes are fixed because nothing is laid out: a Pixel width gives its value and
        /// any other width gives 100, the height is always 22, the minimum is 0 and the maximum is
        /// unbounded. The library resolves these sizes from settings and layout.
        /// </summary>
        public double CellWidthResolved => Width.UnitType == FieldLengthUnitType.Pixel ? Width.Value : AnchoPorDefecto;
        public double CellMinWidthResolved => 0;
        public double CellMaxWidthResolved => double.PositiveInfinity;
        public double CellHeightResolved => AltoPorDefecto;
    }

    public class FieldCollection : ObservableCollection<Field>
    {
        readonly FieldLayout owner;

        internal FieldCollection(FieldLayout owner) { this.owner = owner; }

        public Field this[string name] => this.FirstOrDefault(f => f.Name == name);

        protected override void InsertItem(int index, Field item)
        {
            item.ParentFieldLayout = owner;
            base.InsertItem(index, item);
        }
    }

    public class FieldSortDescription
    {
        public string FieldName { get; set; }
        public ListSortDirection Direction { get; set; }
        public bool IsGroupBy { get; set; }
    }

    public class FieldSortDescriptionCollection : ObservableCollection<FieldSortDescription> { }

    public class RecordFilter
    {
        public RecordFilter() { Conditions = new Infragistics.Windows.Controls.ConditionGroup(); }

        public string FieldName { get; set; }
        public Field Field { get; internal set; }
        public Infragistics.Windows.Controls.ConditionGroup Conditions { get; }
    }

    public class RecordFilterCollection : ObservableCollection<RecordFilter> { }

    [ContentProperty("Fields")]
    public class FieldLayout
    {
        public FieldLayout()
        {
            Fields = new FieldCollection(this);
            RecordFilters = new RecordFilterCollection();
            SortedFields = new FieldSortDescriptionCollection();
            Settings = new FieldLayoutSettings();
            RecordFilters.CollectionChanged += (s, e) => Owner?.AplicarFiltros();
        }

        public object Key { get; set; }
        public FieldCollection Fields { get; }
        public RecordFilterCollection RecordFilters { get; }
        /// <summary>
        /// SortedFields is only stored, and records are never reordered by it.
        /// </summary>
        public FieldSortDescriptionCollection SortedFields { get; }
        public FieldLayoutSettings Settings { get; set; }

        internal DataPresenterBase Owner { get; set; }
        internal bool Inicializado { get; set; }
    }

    public class FieldLayoutCollection : ObservableCollection<FieldLayout> { }

    public abstract class ViewBase { }

    public class CardViewSettings
    {
        public double CardWidth { get; set; } = double.NaN;
        public double CardHeight { get; set; } = double.NaN;
        public double InterCardSpacingX { get; set; } = 4;
    }

    public class CardView : ViewBase
    {
        public CardViewSettings ViewSettings { get; set; } = new CardViewSettings();
    }

    public class GridView : ViewBase { }

    public class Record : ISelectableItem
    {
        bool isSelected, isActive;

        internal Record(DataPresenterBase dataPresenter, FieldLayout fieldLayout)
        {
            DataPresenter = dataPresenter;
            FieldLayout = fieldLayout;
        }

        public DataPresenterBase DataPresenter { get; }
        public FieldLayout FieldLayout { get; }
        public int Index => DataPresenter.Records.IndexOf(this);
        public bool IsExpanded { get; set; }
        public bool? IsFilteredOut { get; internal set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value) return;
                isSelected = value;
                DataPresenter.SeleccionCambiada(this, value);
            }
        }

        public bool IsActive
        {
            get { return isActive; }
            set
            {
                if (value) DataPresenter.ActiveRecord = this;
                else if (DataPresenter.ActiveRecord == this) DataPresenter.ActiveRecord = null;
            }
        }

        internal void MarcarActivo(bool value) { isActive = value; }
    }

    public class FilterRecord : Record
    {
        internal FilterRecord(DataPresenterBase dataPresenter, FieldLayout fieldLayout) : base(dataPresenter, fieldLayout) { }
    }

    public class DataRecord : Record
    {
        internal DataRecord(DataPresenterBase dataPresenter, FieldLayout fieldLayout, object dataItem) : base(dataPresenter, fieldLayout)
        {
            DataItem = dataItem;
            Cells = new CellCollection(this);
        }

        public object DataItem { get; }
        public CellCollection Cells { get; }
        public Record Record => this;
        internal readonly Dictionary<string, CellValuePresenter> presentadores = new Dictionary<string, CellValuePresenter>();

        public void RefreshCellValues()
        {
            foreach (CellValuePresenter p in presentadores.Values) p.Refrescar();
        }
    }

    public class Cell
    {
        internal Cell(DataRecord record, Field field)
        {
            Record = record;
            Field = field;
        }

        public DataRecord Record { get; }
        public Field Field { get; }

        public object Value
        {
            get { return DataPresenterBase.LeerValor(Record.DataItem, Field.Name); }
            set
            {
                DataPresenterBase.EscribirValor(Record.DataItem, Field.Name, value);
                if (Record.presentadores.TryGetValue(Field.Name, out CellValuePresenter p)) p.Refrescar();
            }
        }
    }

    public class CellCollection : IEnumerable<Cell>
    {
        readonly DataRecord record;

        internal CellCollection(DataRecord record) { this.record = record; }

        IEnumerable<Cell> Todas => record.FieldLayout.Fields.Select(f => new Cell(record, f));

        public int Count => record.FieldLayout.Fields.Count;
        public Cell this[int index] => new Cell(record, record.FieldLayout.Fields[index]);

        public Cell this[string name]
        {
            get
            {
                Field f = record.FieldLayout.Fields[name];
                if (f == null) throw new ArgumentException("No field named " + name);
                return new Cell(record, f);
            }
        }

        public IEnumerator<Cell> GetEnumerator() => Todas.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RecordCollectionBase : IEnumerable<Record>
    {
        internal readonly List<Record> lista = new List<Record>();

        public int Count => lista.Count;
        public Record this[int index] => lista[index];
        internal int IndexOf(Record r) => lista.IndexOf(r);

        public IEnumerator<Record> GetEnumerator() => lista.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RecordCollection : RecordCollectionBase { }

    public class RecordManager
    {
        readonly DataPresenterBase owner;

        internal RecordManager(DataPresenterBase owner) { this.owner = owner; }

        public IEnumerable FilteredInDataItems =>
            owner.Records.OfType<DataRecord>().Where(r => r.IsFilteredOut != true).Select(r => r.DataItem).ToList();
    }

    public class SelectedRecordsCollection : IEnumerable<Record>
    {
        internal readonly List<Record> lista = new List<Record>();

        public int Count => lista.Count;
        public Record this[int index] => lista[index];

        public void Clear()
        {
            foreach (Record r in lista.ToList()) r.IsSelected = false;
        }

        public IEnumerator<Record> GetEnumerator() => lista.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The selected items: the selected records.</summary>
    public class SelectedItemHolder : IEnumerable<object>
    {
        internal SelectedItemHolder(DataPresenterBase owner)
        {
            DataPresenter = owner;
            Records = new SelectedRecordsCollection();
        }

        public DataPresenterBase DataPresenter { get; }
        public SelectedRecordsCollection Records { get; }

        public IEnumerator<object> GetEnumerator() => Records.Cast<object>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DataPresenterBase : Control
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
            "DataSource", typeof(IEnumerable), typeof(DataPresenterBase),
            new PropertyMetadata(null, (d, e) => ((DataPresenterBase)d).CambioDataSource((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));

        public static readonly RoutedEvent DataSourceChangedEvent = Evento<RoutedPropertyChangedEventHandler<IEnumerable>>("DataSourceChanged");
        public static readonly RoutedEvent FieldLayoutInitializedEvent = Evento<EventHandler<FieldLayoutInitializedEventArgs>>("FieldLayoutInitialized");
        public static readonly RoutedEvent SelectedItemsChangedEvent = Evento<EventHandler<SelectedItemsChangedEventArgs>>("SelectedItemsChanged");
        public static readonly RoutedEvent CellActivatedEvent = Evento<EventHandler<CellActivatedEventArgs>>("CellActivated");
        public static readonly RoutedEvent CellsInViewChangedEvent = Evento<EventHandler<CellsInViewChangedEventArgs>>("CellsInViewChanged");
        public static readonly RoutedEvent RecordFilterChangingEvent = Evento<EventHandler<RecordFilterChangingEventArgs>>("RecordFilterChanging");
        public static readonly RoutedEvent RecordFilterChangedEvent = Evento<EventHandler<RecordFilterChangedEventArgs>>("RecordFilterChanged");
        public static readonly RoutedEvent RecordExpandedEvent = Evento<EventHandler<RecordExpandedEventArgs>>("RecordExpanded");
        public static readonly RoutedEvent SortedEvent = Evento<EventHandler<SortedEventArgs>>("Sorted");

        static RoutedEvent Evento<T>(string name) =>
            EventManager.RegisterRoutedEvent(name, RoutingStrategy.Bubble, typeof(T), typeof(DataPresenterBase));

        Record activeRecord;

        public DataPresenterBase()
        {
            FieldLayouts = new FieldLayoutCollection();
            FieldLayouts.CollectionChanged += (s, e) => { foreach (FieldLayout fl in FieldLayouts) fl.Owner = this; };
            FieldLayoutSettings = new FieldLayoutSettings();
            FieldSettings = new FieldSettings();
            Records = new RecordCollection();
            SelectedItems = new SelectedItemHolder(this);
            RecordManager = new RecordManager(this);
        }

        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public FieldLayoutCollection FieldLayouts { get; }
        public FieldLayoutSettings FieldLayoutSettings { get; set; }
        public FieldSettings FieldSettings { get; set; }
        public RecordCollection Records { get; }
        public SelectedItemHolder SelectedItems { get; }
        public RecordManager RecordManager { get; }
        public IList DataItems => Records.OfType<DataRecord>().Select(r => r.DataItem).ToList();

        /// <summary>The scrolling panel of the laid-out records; none is laid out without a window.</summary>
        public IScrollInfo ScrollInfo => null;

        public Record ActiveRecord
        {
            get { return activeRecord; }
            set
            {
                if (activeRecord == value) return;
                activeRecord?.MarcarActivo(false);
                activeRecord = value;
                activeRecord?.MarcarActivo(true);
            }
        }

        public object ActiveDataItem
        {
            get { return (ActiveRecord as DataRecord)?.DataItem; }
            set { ActiveRecord = RegistroDe(value); }
        }

        public object SelectedDataItem
        {
            get { return (SelectedItems.Records.FirstOrDefault() as DataRecord)?.DataItem; }
            set
            {
                SelectedItems.Records.Clear();
                DataRecord r = RegistroDe(value);
                if (r != null) r.IsSelected = true;
            }
        }

        /// <summary>
        /// The recursive argument is ignored and there is no viewport: every top-level record not
        /// filtered out counts as in view, unlike the library, which returns only the records
        /// currently shown.
        /// </summary>
        public Record[] GetRecordsInView(bool recursive) => Records.Where(r => r.IsFilteredOut != true).ToArray();

        /// <summary>
        /// Nothing is scrolled: the result is true only for a record that is in Records and not
        /// filtered out.
        /// </summary>
        public bool BringRecordIntoView(Record record) => record != null && Records.IndexOf(record) >= 0 && record.IsFilteredOut != true;

        public void ClearCustomizations(CustomizationType customizations)
        {
            // Summaries does nothing in this stub, unlike the library, which clears the summaries.
            if (customizations == CustomizationType.RecordFilters)
                foreach (FieldLayout fl in FieldLayouts) fl.RecordFilters.Clear();
        }

        public event RoutedPropertyChangedEventHandler<IEnumerable> DataSourceChanged { add { AddHandler(DataSourceChangedEvent, value); } remove { RemoveHandler(DataSourceChangedEvent, value); } }
        public event EventHandler<FieldLayoutInitializedEventArgs> FieldLayoutInitialized { add { AddHandler(FieldLayoutInitializedEvent, value); } remove { RemoveHandler(FieldLayoutInitializedEvent, value); } }
        public event EventHandler<SelectedItemsChangedEventArgs> SelectedItemsChanged { add { AddHandler(SelectedItemsChangedEvent, value); } remove { RemoveHandler(SelectedItemsChangedEvent, value); } }
        /// <summary>
        /// This stub never raises CellActivated, CellsInViewChanged, RecordFilterChanging,
        /// RecordFilterChanged, RecordExpanded or Sorted. Changing IsExpanded, filters or
        /// SortedFields only updates state.
        /// </summary>
        public event EventHandler<CellActivatedEventArgs> CellActivated { add { AddHandler(CellActivatedEvent, value); } remove { RemoveHandler(CellActivatedEvent, value); } }
        public event EventHandler<CellsInViewChangedEventArgs> CellsInViewChanged { add { AddHandler(CellsInViewChangedEvent, value); } remove { RemoveHandler(CellsInViewChangedEvent, value); } }
        public event EventHandler<RecordFilterChangingEventArgs> RecordFilterChanging { add { AddHandler(RecordFilterChangingEvent, value); } remove { RemoveHandler(RecordFilterChangingEvent, value); } }
        public event EventHandler<RecordFilterChangedEventArgs> RecordFilterChanged { add { AddHandler(RecordFilterChangedEvent, value); } remove { RemoveHandler(RecordFilterChangedEvent, value); } }
        public event EventHandler<RecordExpandedEventArgs> RecordExpanded { add { AddHandler(RecordExpandedEvent, value); } remove { RemoveHandler(RecordExpandedEvent, value); } }
        public event EventHandler<SortedEventArgs> Sorted { add { AddHandler(SortedEvent, value); } remove { RemoveHandler(SortedEvent, value); } }

        DataRecord RegistroDe(object dataItem) =>
            dataItem == null ? null : Records.OfType<DataRecord>().FirstOrDefault(r => Equals(r.DataItem, dataItem));

        internal void SeleccionCambiada(Record record, bool seleccionado)
        {
            if (seleccionado) SelectedItems.Records.lista.Add(record);
            else SelectedItems.Records.lista.Remove(record);
            RaiseEvent(new SelectedItemsChangedEventArgs(SelectedItemsChangedEvent, this));
        }

        void CambioDataSource(IEnumerable anterior, IEnumerable nuevo)
        {
            SelectedItems.Records.lista.Clear();
            ActiveRecord = null;
            Records.lista.Clear();
            if (nuevo != null)
            {
                foreach (object item in nuevo)
                {
                    // Every item gets the first layout, and no layout's Key is consulted, whereas
                    // the library can choose a layout per item.
                    FieldLayout fl = LayoutPara(item);
                    Records.lista.Add(new DataRecord(this, fl, item));
                }
                AplicarFiltros();
            }
            RaiseEvent(new RoutedPropertyChangedEventArgs<IEnumerable>(anterior, nuevo, DataSourceChangedEvent));
        }

        /// <summary>The first field layout, with a field for each column or property of the item when fields are generated.</summary>
        FieldLayout LayoutPara(object item)
        {
            if (FieldLayouts.Count == 0) FieldLayouts.Add(new FieldLayout());
            FieldLayout fl = FieldLayouts[0];
            if (fl.Inicializado) return fl;
            bool? generar = fl.Settings.AutoGenerateFields ?? FieldLayoutSettings.AutoGenerateFields;
            if (generar != false)
                foreach (string nombre in Nombres(item))
                    if (fl.Fields[nombre] == null) fl.Fields.Add(new Field { Name = nombre, Label = nombre });
            fl.Inicializado = true;
            RaiseEvent(new FieldLayoutInitializedEventArgs(FieldLayoutInitializedEvent, this, fl));
            return fl;
        }

        static IEnumerable<string> Nombres(object item)
        {
            if (item is DataRowView drv)
                return drv.Row.Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName);
            return TypeDescriptor.GetProperties(item).Cast<PropertyDescriptor>().Select(p => p.Name);
        }

        internal static object LeerValor(object item, string nombre)
        {
            if (item is DataRowView drv) return drv.Row[nombre];
            return TypeDescriptor.GetProperties(item)[nombre]?.GetValue(item);
        }

        internal static void EscribirValor(object item, string nombre, object valor)
        {
            if (item is DataRowView drv) drv.Row[nombre] = valor ?? DBNull.Value;
            else TypeDescriptor.GetProperties(item)[nombre]?.SetValue(item, valor);
        }

        /// <summary>A record is filtered out when a filter of its layout does not match its cell.</summary>
        internal void AplicarFiltros()
        {
            foreach (DataRecord r in Records.OfType<DataRecord>())
            {
                bool fuera = false;
                foreach (RecordFilter f in r.FieldLayout.RecordFilters)
                {
                    f.Field = r.FieldLayout.Fields[f.FieldName];
                    if (f.Field != null && !f.Conditions.IsMatch(LeerValor(r.DataItem, f.FieldName))) fuera = true;
                }
                r.IsFilteredOut = fuera;
            }
        }
    }

    public class XamDataGrid : DataPresenterBase { }

    public class XamDataPresenter : DataPresenterBase
    {
        public ViewBase View { get; set; } = new GridView();
    }

    public class LabelPresenter : ContentControl { }

    public class CellValuePresenter : ContentControl
    {
        Cell cell;

        public object Value => cell?.Value;

        /// <summary>The presenter of the cell (one per cell, made when first asked for).</summary>
        public static CellValuePresenter FromCell(Cell cell)
        {
            DataRecord r = cell.Record;
            string clave = cell.Field.Name;
            if (!r.presentadores.TryGetValue(clave, out CellValuePresenter p))
                r.presentadores[clave] = p = new CellValuePresenter { cell = cell };
            p.Refrescar();
            return p;
        }

        internal void Refrescar() { Content = Value; }
    }

    public class DataRecordCellArea : Control
    {
        public DataRecord Record { get; set; }
    }

    public class RecordPresenter : ContentControl
    {
        public Record Record { get; set; }
    }

    public class DataRecordPresenter : RecordPresenter
    {
        public DataRecord DataRecord => Record as DataRecord;
    }

    public class RecordSelector : Control
    {
        public Record Record { get; set; }
    }
}
