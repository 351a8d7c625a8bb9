// Stands in for Infragistics' WinForms grid (Infragistics.Win.UltraWinGrid): its layout, overrides,
// bands, columns, the enums the forms set and the event arguments and handlers of the grid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Infragistics.Win.UltraWinScrollBar;

namespace Infragistics.Win.UltraWinGrid
{
    /// <summary>
    /// Holds the grid's settings as plain data. Changes to a column's width, visibility or caption,
    /// to a band's visibility, or to the layout's fit, view or selection colours ask the grid to
    /// repaint. Resolver takes a band override's value, then the layout's, and treats the type's
    /// default as unset. Column filters keep one text per column key and ask the grid to filter
    /// again on each change.
    /// </summary>
    public enum Activation { AllowEdit, ActivateOnly, NoEdit, Disabled }
    public enum AllowAddNew { Default, No, Yes }
    public enum AllowColMoving { Default, NotAllowed, WithinBand }
    public enum AllowColSwapping { Default, NotAllowed, WithinBand }
    public enum AllowGroupMoving { Default, NotAllowed, WithinGroup }
    public enum AllowGroupSwapping { Default, NotAllowed, WithinBand }
    public enum AllowMultiCellOperation { Default, None, All }
    public enum AutoFitStyle { None, ResizeAllColumns }
    public enum CellClickAction { Default, Edit, RowSelect, CellSelect }
    public enum FilterClearButtonLocation { Default, Cell, Row }
    public enum FilterComparisonType { Default, CaseSensitive, CaseInsensitive }
    public enum FilterOperatorDefaultValue { Default, Equals, Contains, Custom }
    public enum FilterOperatorDropDownItems { Default, None }
    public enum FilterOperatorLocation { Default, Hidden }
    public enum FilterUIType { Default, HeaderIcons, FilterRow }
    public enum HeaderClickAction { Default, Select, SortSingle, SortMulti }
    public enum PerformAutoSizeType { None, VisibleRows, AllRowsInBand }
    public enum RowSizing { Default, Fixed, AutoFree }
    public enum ScrollBounds { ScrollToLastItem, ScrollToFill }
    public enum ScrollStyle { Default, Immediate }
    public enum SelectType { Default, None, Single, Extended }
    public enum UpdateMode { OnRowChange, OnCellChange }
    public enum ViewStyle { MultiBand, SingleBand }

    public class InitializeLayoutEventArgs : EventArgs
    {
        public InitializeLayoutEventArgs(UltraGridLayout layout) { Layout = layout; }
        public UltraGridLayout Layout { get; }
    }

    public class InitializeRowEventArgs : EventArgs
    {
        public InitializeRowEventArgs(UltraGridRow row) { Row = row; }
        public UltraGridRow Row { get; }
    }

    public class InitializeGroupByRowEventArgs : EventArgs
    {
        public InitializeGroupByRowEventArgs(UltraGridGroupByRow row) { Row = row; }
        public UltraGridGroupByRow Row { get; }
    }

    public class RowEventArgs : EventArgs
    {
        public RowEventArgs(UltraGridRow row) { Row = row; }
        public UltraGridRow Row { get; }
    }

    public class DoubleClickRowEventArgs : EventArgs
    {
        public DoubleClickRowEventArgs(UltraGridRow row) { Row = row; }
        public UltraGridRow Row { get; }
    }

    public class CellEventArgs : EventArgs
    {
        public CellEventArgs(UltraGridCell cell) { Cell = cell; }
        public UltraGridCell Cell { get; }
    }

    public class AfterSelectChangeEventArgs : EventArgs { }

    public delegate void InitializeLayoutEventHandler(object sender, InitializeLayoutEventArgs e);
    public delegate void InitializeRowEventHandler(object sender, InitializeRowEventArgs e);
    public delegate void InitializeGroupByRowEventHandler(object sender, InitializeGroupByRowEventArgs e);
    public delegate void RowEventHandler(object sender, RowEventArgs e);
    public delegate void DoubleClickRowEventHandler(object sender, DoubleClickRowEventArgs e);
    public delegate void CellEventHandler(object sender, CellEventArgs e);
    public delegate void AfterSelectChangeEventHandler(object sender, AfterSelectChangeEventArgs e);

    /// <summary>Settings of the whole grid (layout's Override) or of one band (band's Override).</summary>
    public class UltraGridOverride
    {
        internal Appearance activeCellAppearance, activeRowAppearance, cellAppearance, filterCellAppearance, groupByRowAppearance,
            headerAppearance, rowAppearance, rowSelectorAppearance, selectedRowAppearance;

        static Appearance Crear(ref Appearance a) => a ?? (a = new Appearance());

        public Appearance ActiveCellAppearance { get { return Crear(ref activeCellAppearance); } set { activeCellAppearance = value; } }
        public Appearance ActiveRowAppearance { get { return Crear(ref activeRowAppearance); } set { activeRowAppearance = value; } }
        public Appearance CellAppearance { get { return Crear(ref cellAppearance); } set { cellAppearance = value; } }
        public Appearance FilterCellAppearance { get { return Crear(ref filterCellAppearance); } set { filterCellAppearance = value; } }
        public Appearance GroupByRowAppearance { get { return Crear(ref groupByRowAppearance); } set { groupByRowAppearance = value; } }
        public Appearance HeaderAppearance { get { return Crear(ref headerAppearance); } set { headerAppearance = value; } }
        public Appearance RowAppearance { get { return Crear(ref rowAppearance); } set { rowAppearance = value; } }
        public Appearance RowSelectorAppearance { get { return Crear(ref rowSelectorAppearance); } set { rowSelectorAppearance = value; } }
        public Appearance SelectedRowAppearance { get { return Crear(ref selectedRowAppearance); } set { selectedRowAppearance = value; } }

        public AllowAddNew AllowAddNew { get; set; }
        public AllowColMoving AllowColMoving { get; set; }
        public AllowColSwapping AllowColSwapping { get; set; }
        public DefaultableBoolean AllowDelete { get; set; }
        public DefaultableBoolean AllowGroupBy { get; set; }
        public DefaultableBoolean AllowGroupCollapsing { get; set; }
        public AllowGroupMoving AllowGroupMoving { get; set; }
        public AllowGroupSwapping AllowGroupSwapping { get; set; }
        public AllowMultiCellOperation AllowMultiCellOperations { get; set; }
        public DefaultableBoolean AllowRowFiltering { get; set; }
        public UIElementBorderStyle BorderStyleHeader { get; set; }
        public UIElementBorderStyle BorderStyleRowSelector { get; set; }
        public CellClickAction CellClickAction { get; set; }
        public int CellPadding { get; set; } = -1;
        public FilterClearButtonLocation FilterClearButtonLocation { get; set; }
        public FilterComparisonType FilterComparisonType { get; set; }
        public FilterOperatorDefaultValue FilterOperatorDefaultValue { get; set; }
        public FilterOperatorDropDownItems FilterOperatorDropDownItems { get; set; }
        public FilterOperatorLocation FilterOperatorLocation { get; set; }
        public FilterUIType FilterUIType { get; set; }
        public HeaderClickAction HeaderClickAction { get; set; }
        public HeaderStyle HeaderStyle { get; set; }
        public int MinRowHeight { get; set; }
        public DefaultableBoolean RowSelectors { get; set; }
        public RowSizing RowSizing { get; set; }
        public SelectType SelectTypeRow { get; set; }
    }

    public class ColumnHeader
    {
        string caption;

        internal ColumnHeader(UltraGridColumn column) { Column = column; }

        internal UltraGridColumn Column { get; }

        /// <summary>The header text; the column's key until set.</summary>
        public string Caption
        {
            get { return caption ?? Column.Key; }
            set { caption = value; Column.Band.Repintar(); }
        }
    }

    public class UltraGridColumn
    {
        bool hidden;
        int width, minWidth, maxWidth;

        internal UltraGridColumn(UltraGridBand band, PropertyDescriptor descriptor, bool chaptered)
        {
            Band = band;
            Descriptor = descriptor;
            IsChaptered = chaptered;
            Header = new ColumnHeader(this);
            hidden = chaptered;
        }

        internal UltraGridBand Band { get; }
        internal PropertyDescriptor Descriptor { get; }
        internal bool IsChaptered { get; }

        public string Key => Descriptor.Name;
        public ColumnHeader Header { get; }
        public Activation CellActivation { get; set; }
        public DefaultableBoolean AllowRowFiltering { get; set; }
        public bool Hidden { get { return hidden; } set { hidden = value; Band.Repintar(); } }
        public int Width { get { return width; } set { width = value; Band.Repintar(); } }
        public int MinWidth { get { return minWidth; } set { minWidth = value; Band.Repintar(); } }
        public int MaxWidth { get { return maxWidth; } set { maxWidth = value; Band.Repintar(); } }

        /// <summary>Sets the width to fit the header and the cell texts of the band's rows.</summary>
        public void PerformAutoResize(PerformAutoSizeType type) => PerformAutoResize(type, true);

        public void PerformAutoResize(PerformAutoSizeType type, bool includeHeader)
        {
            if (type == PerformAutoSizeType.None) return;
            Font fuente = Band.Layout.Grid?.Font ?? Control.DefaultFont;
            int ancho = includeHeader ? TextRenderer.MeasureText(Header.Caption, fuente).Width : 0;
            foreach (UltraGridRow r in Band.Layout.Grid.FilasDeBanda(Band, type == PerformAutoSizeType.VisibleRows))
                ancho = Math.Max(ancho, TextRenderer.MeasureText(r.Cells[Key].Text, fuente).Width);
            Width = ancho + 12;
        }
    }

    public class ColumnsCollection : IEnumerable<UltraGridColumn>
    {
        internal readonly List<UltraGridColumn> lista = new List<UltraGridColumn>();

        public UltraGridColumn this[int index] => lista[index];

        public UltraGridColumn this[string key]
        {
            get
            {
                UltraGridColumn c = lista.FirstOrDefault(x => x.Key == key);
                if (c == null) throw new ArgumentException("Key not found: " + key, nameof(key));
                return c;
            }
        }

        internal int Count => lista.Count;
        internal int IndexOf(UltraGridColumn c) => lista.IndexOf(c);

        public IEnumerator<UltraGridColumn> GetEnumerator() => lista.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Text filters of a band's columns (a row passes when each of its filtered cells contains the text).</summary>
    public class ColumnFiltersCollection
    {
        readonly UltraGridBand band;
        internal readonly Dictionary<string, string> textos = new Dictionary<string, string>();

        internal ColumnFiltersCollection(UltraGridBand band) { this.band = band; }

        internal void Fijar(string key, string texto)
        {
            if (string.IsNullOrEmpty(texto)) textos.Remove(key); else textos[key] = texto;
            band.Layout.Grid?.AplicarFiltros();
        }

        public void ClearAllFilters()
        {
            textos.Clear();
            band.Layout.Grid?.AplicarFiltros();
        }

        /// <summary>
        /// Infragistics' column filters hold conditions with many operators; here a cell only has
        /// to contain the text, compared ordinally with or without case.
        /// </summary>
        internal bool Pasa(UltraGridRow row, bool distinguirMayusculas)
        {
            foreach (KeyValuePair<string, string> f in textos)
                if (row.Cells[f.Key].Text.IndexOf(f.Value, distinguirMayusculas ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) < 0)
                    return false;
            return true;
        }
    }

    public class UltraGridBand
    {
        bool hidden;

        /// <summary>A band as the designer declares it (key, index of the parent band or -1).</summary>
        public UltraGridBand(string key, int parentIndex)
        {
            Key = key;
            ParentIndex = parentIndex;
            Columns = new ColumnsCollection();
            Override = new UltraGridOverride();
            ColumnFilters = new ColumnFiltersCollection(this);
        }

        internal string Key { get; set; }
        internal int ParentIndex { get; set; }
        internal UltraGridBand ParentBand { get; set; }
        internal UltraGridLayout Layout { get; set; }
        /// <summary>The chaptered column (of the parent band) whose lists are this band's rows.</summary>
        internal UltraGridColumn ParentColumn { get; set; }

        public ColumnsCollection Columns { get; }
        public UltraGridOverride Override { get; }
        public ColumnFiltersCollection ColumnFilters { get; }
        public bool Hidden { get { return hidden; } set { hidden = value; Repintar(); } }

        internal void Repintar() => Layout?.Grid?.Pintar();
    }

    public class BandsCollection : IEnumerable<UltraGridBand>
    {
        internal readonly List<UltraGridBand> lista = new List<UltraGridBand>();

        public int Count => lista.Count;
        public UltraGridBand this[int index] => lista[index];

        public IEnumerator<UltraGridBand> GetEnumerator() => lista.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The bands the designer declared, whose settings the bound bands take.</summary>
    public class BandsSerializerCollection
    {
        internal readonly List<UltraGridBand> lista = new List<UltraGridBand>();

        public void Add(UltraGridBand band) { lista.Add(band); }
    }

    public class UltraGridLayout
    {
        AutoFitStyle autoFitStyle;
        ViewStyle viewStyle;
        Color defaultSelectedBackColor, defaultSelectedForeColor;

        internal UltraGridLayout(UltraGridBase grid)
        {
            Grid = grid;
            Bands = new BandsCollection();
            BandsSerializer = new BandsSerializerCollection();
            Override = new UltraGridOverride();
            Appearance = new Appearance();
        }

        internal UltraGridBase Grid { get; }

        public BandsCollection Bands { get; }
        public BandsSerializerCollection BandsSerializer { get; }
        public UltraGridOverride Override { get; }
        public Appearance Appearance { get; set; }
        public UIElementBorderStyle BorderStyle { get; set; }
        public DefaultableBoolean CaptionVisible { get; set; }
        public int MaxColScrollRegions { get; set; }
        public int MaxRowScrollRegions { get; set; }
        public ScrollBarLook ScrollBarLook { get; set; }
        public ScrollBounds ScrollBounds { get; set; }
        public ScrollStyle ScrollStyle { get; set; }
        public Color SelectionOverlayBorderColor { get; set; }
        public int SelectionOverlayBorderThickness { get; set; }
        public Appearance SplitterBarHorizontalAppearance { get; set; }
        public Appearance SplitterBarVerticalAppearance { get; set; }

        public AutoFitStyle AutoFitStyle { get { return autoFitStyle; } set { autoFitStyle = value; Grid?.Pintar(); } }
        public ViewStyle ViewStyle { get { return viewStyle; } set { viewStyle = value; Grid?.Pintar(); } }
        public Color DefaultSelectedBackColor { get { return defaultSelectedBackColor; } set { defaultSelectedBackColor = value; Grid?.Pintar(); } }
        public Color DefaultSelectedForeColor { get { return defaultSelectedForeColor; } set { defaultSelectedForeColor = value; Grid?.Pintar(); } }

        /// <summary>A setting of the band's override, else of the layout's, else the given default.</summary>
        internal T Resolver<T>(UltraGridBand band, Func<UltraGridOverride, T> valor, T porDefecto)
        {
            T v = valor(band.Override);
            if (!EqualityComparer<T>.Default.Equals(v, default(T))) return v;
            v = valor(Override);
            return EqualityComparer<T>.Default.Equals(v, default(T)) ? porDefecto : v;
        }

        internal Appearance ResolverApariencia(UltraGridBand band, Func<UltraGridOverride, Appearance> campo) =>
            (band != null ? campo(band.Override) : null) ?? campo(Override);
    }
}
