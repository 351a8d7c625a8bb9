// Stands in for Infragistics' WinForms grid (Infragistics.Win.UltraWinGrid): rows, cells and the row
// collections; each row wraps one item of the bound list (a DataRowView or an object).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace Infragistics.Win.UltraWinGrid
{
    public class UltraGridCell
    {
        internal UltraGridCell(UltraGridRow row, UltraGridColumn column)
        {
            Row = row;
            Column = column;
        }

        internal UltraGridRow Row { get; }
        internal UltraGridColumn Column { get; }

        /// <summary>The value of the row's item for the column; setting it writes the item and raises AfterCellUpdate.</summary>
        public object Value
        {
            get { return Column.Descriptor.GetValue(Row.ListObject); }
            set
            {
                Column.Descriptor.SetValue(Row.ListObject, value ?? (Row.ListObject is DataRowView ? DBNull.Value : null));
                Row.Band.Layout.Grid?.CeldaActualizada(this);
            }
        }

        public string Text
        {
            get
            {
                object v = Value;
                return v == null || v is DBNull ? "" : Convert.ToString(v);
            }
        }
    }

    public class CellsCollection : IEnumerable<UltraGridCell>
    {
        readonly UltraGridRow row;

        internal CellsCollection(UltraGridRow row) { this.row = row; }

        public int Count => row.Band.Columns.Count;
        public UltraGridCell this[int index] => new UltraGridCell(row, row.Band.Columns[index]);
        public UltraGridCell this[string key] => new UltraGridCell(row, row.Band.Columns[key]);

        public IEnumerator<UltraGridCell> GetEnumerator() => row.Band.Columns.Select(c => new UltraGridCell(row, c)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RowsCollection : IEnumerable<UltraGridRow>
    {
        internal readonly List<UltraGridRow> lista = new List<UltraGridRow>();

        internal RowsCollection(UltraGridBand band, UltraGridRow parentRow, IList origen)
        {
            Band = band;
            ParentRow = parentRow;
            Origen = origen;
        }

        internal UltraGridBand Band { get; }
        internal UltraGridRow ParentRow { get; }
        /// <summary>The bound list that the rows' items belong to.</summary>
        internal IList Origen { get; }

        public int Count => lista.Count;
        public UltraGridRow this[int index] => lista[index];

        /// <summary>Moves the row to the given position among its sibling rows.</summary>
        public void Move(UltraGridRow row, int newIndex)
        {
            if (!lista.Remove(row)) return;
            lista.Insert(Math.Max(0, Math.Min(newIndex, lista.Count)), row);
            Band?.Layout?.Grid?.Pintar();
        }

        public IEnumerator<UltraGridRow> GetEnumerator() => lista.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class UltraGridRow
    {
        Appearance appearance;
        Activation activation;
        internal readonly List<RowsCollection> hijas = new List<RowsCollection>();

        internal UltraGridRow(UltraGridBand band, object listObject, RowsCollection parentCollection)
        {
            Band = band;
            ListObject = listObject;
            ParentCollection = parentCollection;
        }

        internal UltraGridBand Band { get; }
        internal RowsCollection ParentCollection { get; }
        internal UltraGridBase Grid => Band.Layout.Grid;
        internal bool Expanded { get; set; }
        internal bool Seleccionada { get; set; }

        /// <summary>The bound item (a DataRowView for a DataTable or DataView).</summary>
        public object ListObject { get; }
        public CellsCollection Cells => new CellsCollection(this);
        public int Index => ParentCollection.lista.IndexOf(this);
        public UltraGridRow ParentRow => ParentCollection.ParentRow;
        public bool IsFilteredOut { get; internal set; }
        /// <summary>Rows of data are never the filter row (the filter row is the text boxes above the rows).</summary>
        public bool IsFilterRow => false;

        public bool HasParent() => ParentRow != null;

        public object GetCellValue(string key) => Cells[key].Value;

        public Appearance Appearance
        {
            get
            {
                if (appearance == null)
                {
                    appearance = new Appearance();
                    appearance.Cambio += () => Grid?.Pintar();
                }
                return appearance;
            }
        }

        internal Appearance AparienciaSiHay => appearance;

        public Activation Activation { get { return activation; } set { activation = value; Grid?.Pintar(); } }

        public bool Selected
        {
            get { return Seleccionada; }
            set { Grid?.Seleccionar(this, value); }
        }

        /// <summary>Makes the row the active row (BeforeRowActivate, AfterRowActivate); false when it is disabled.</summary>
        public bool Activate()
        {
            if (activation == Activation.Disabled || Grid == null) return false;
            Grid.ActiveRow = this;
            return Grid.ActiveRow == this;
        }

        /// <summary>Removes the row and its item from the bound list.</summary>
        public bool Delete(bool displayPrompt)
        {
            // The displayPrompt argument is ignored, so no confirmation is ever shown. In
            // Infragistics, passing true asks the user to confirm before the row is deleted.
            if (ListObject is DataRowView drv) drv.Delete();
            else if (ParentCollection.Origen != null && !ParentCollection.Origen.IsFixedSize && !ParentCollection.Origen.IsReadOnly)
                ParentCollection.Origen.Remove(ListObject);
            ParentCollection.lista.Remove(this);
            Grid?.FilaQuitada(this);
            return true;
        }

        public void ExpandAll()
        {
            Expandir(this);
            Grid?.Pintar();
        }

        static void Expandir(UltraGridRow r)
        {
            r.Expanded = true;
            foreach (RowsCollection rc in r.hijas)
                foreach (UltraGridRow h in rc) Expandir(h);
        }
    }

    /// <summary>A row that heads the rows grouped by a column's value.</summary>
    public class UltraGridGroupByRow : UltraGridRow
    {
        internal UltraGridGroupByRow(UltraGridBand band, RowsCollection parentCollection) : base(band, null, parentCollection) { }
    }

    public class SelectedRowsCollection : IEnumerable<UltraGridRow>
    {
        readonly UltraGridBase grid;
        internal readonly List<UltraGridRow> lista = new List<UltraGridRow>();

        internal SelectedRowsCollection(UltraGridBase grid) { this.grid = grid; }

        public int Count => lista.Count;
        public UltraGridRow this[int index] => lista[index];

        public void Clear() { grid.FijarSeleccion(new UltraGridRow[0]); }

        public IEnumerator<UltraGridRow> GetEnumerator() => lista.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Selected
    {
        internal Selected(UltraGridBase grid) { Rows = new SelectedRowsCollection(grid); }
        public SelectedRowsCollection Rows { get; }
    }
}
