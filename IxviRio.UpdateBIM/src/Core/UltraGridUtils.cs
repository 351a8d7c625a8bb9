/*
 * Static helpers for Infragistics UltraGrid tables. They size columns, find, activate and select
 * rows by Guid cell values or by index, and turn row filtering on or off. Init sets the selection
 * look and hooks two handlers that mark the active row as selected. Because of them,
 * SeleccionarFilaPorId, which only activates a row, still leaves it selected once Init has run.
 * Row lookup and selection walk grid.Rows only.
 */
using Infragistics.Win.Misc;
using Infragistics.Win.UltraWinGrid;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;

namespace IxviRio.UpdateBIM.Core
{
    public class UltraGridUtils
    {
        /// <summary>
        /// Only the first band's columns are touched. For each column, a fixed width sets MinWidth
        /// and MaxWidth to the same value, then a default width sets Width, then an autosize entry
        /// resizes it to the visible rows. A column can appear in several lists, and these steps
        /// run in that order.
        /// </summary>
        public static void AjustarColumnas(UltraGrid grid, Dictionary<string, int> columnasAnchosFijos, List<string> columnasAutoSize = null, Dictionary<string, int> columnasAnchosDefecto = null, bool resizeAllColumns = true)
        {
            // When false, the grid's current AutoFitStyle is left as it is, not reset.
            if (resizeAllColumns)//Comprobar para todas las columnas 
                grid.DisplayLayout.AutoFitStyle = AutoFitStyle.ResizeAllColumns;
           foreach(UltraGridColumn col in grid.DisplayLayout.Bands[0].Columns)
            {
                if (columnasAnchosFijos != null && columnasAnchosFijos.ContainsKey(col.Key))
                {
                    col.MinWidth = columnasAnchosFijos[col.Key];
                    col.MaxWidth = columnasAnchosFijos[col.Key];
                }
                if (columnasAnchosDefecto != null && columnasAnchosDefecto.ContainsKey(col.Key))
                {
                    col.Width = columnasAnchosDefecto[col.Key];
                }
                if (columnasAutoSize != null && columnasAutoSize.Contains(col.Key))
                {
                    col.PerformAutoResize(PerformAutoSizeType.VisibleRows);
                }
            }
        }
        public static void AjustarColumnasAutoSize(UltraGrid grid, string columnaAutoSize = null)
        {
            List<string> lcolumnasAutoSize = new List<string>();
            // A null name leaves the list empty, so only the fit-all style is applied.
            if (columnaAutoSize != null) lcolumnasAutoSize.Add(columnaAutoSize);
            AjustarColumnas(grid, null, lcolumnasAutoSize); //aqui columaAutoSize siempre se ajusta, al igual que resizeAllComlumns = true
        }
        /// <summary>
        /// Wraps a single column and id pair into the dictionary form.
        /// </summary>
        public static UltraGridRow BuscarFilaPorId(UltraGrid grid, string columnaId, Guid id)
        {
            Dictionary<string, Guid> d = new Dictionary<string, Guid>() { { columnaId, id } };
            return BuscarFilaPorId(grid, d);
        }
        /// <summary>
        /// Returns the first row whose cells match every pair. An empty dictionary matches the
        /// first row, and null is returned when no row matches or the grid is empty.
        /// </summary>
        public static UltraGridRow BuscarFilaPorId(UltraGrid grid, Dictionary<string, Guid> ids)
        {
            UltraGridRow row = null;

            foreach (UltraGridRow r in grid.Rows)
            {
                bool bSelected = true;
                foreach (KeyValuePair<string, Guid> pair in ids)
                {
                    // The cell value is unboxed straight to Guid, so each named column must hold
                    // Guid values; DBNull or any other type throws InvalidCastException.
                    if ((Guid)r.GetCellValue(pair.Key) != pair.Value)
                    {
                        bSelected = false;
                        break;
                    }
                }
                if (bSelected)
                {
                    row = r;
                    break;
                }
            }
            return row;
        }

        /// <summary>
        /// Returns the active row's index, or null when there is no active row or it is the filter
        /// row.
        /// </summary>
        public static int? IndiceFilaSeleccionada(UltraGrid grid)
        {
            int? idx = null;
            UltraGridRow row = grid.ActiveRow;
            if (row != null && row.IsFilterRow == false)
            {
                idx = row.Index;
            }
            return idx;
        }
        public static void Init(UltraGrid grid)
        {
            // Inicializar SelectionOverlay
            grid.DisplayLayout.SelectionOverlayBorderColor = Color.FromArgb(191, 219, 255);
            grid.DisplayLayout.SelectionOverlayBorderThickness = 2;


            //Evitar que el color del celda activa cambie con las hileras

            grid.DisplayLayout.Override.ActiveRowAppearance.BackColor = System.Drawing.Color.Empty;
            grid.DisplayLayout.Override.ActiveRowAppearance.ForeColor = System.Drawing.Color.Empty;

            //Colocar eventos AfterSelectChange, AfterRowAndctivate para asegurarnos de que la última hilera activada esta seleccionada

            grid.AfterRowActivate += Grid_AfterRowActivate;
            // The handlers are added each time Init runs, so calling it twice on one grid attaches
            // them twice.
            grid.AfterSelectChange += Grid_AfterSelectChange;

            grid.DisplayLayout.Override.AllowColMoving = AllowColMoving.NotAllowed;
            grid.DisplayLayout.Override.AllowColSwapping = AllowColSwapping.NotAllowed;
        }

        /// <summary>
        /// True only when filtering is set to True; Default and False both give false.
        /// </summary>
        public static bool FiltrosPermitidos(UltraGrid grid)
        {
            return grid.DisplayLayout.Override.AllowRowFiltering == Infragistics.Win.DefaultableBoolean.True;
        }
        public static void Grid_AfterRowActivate(object sender, EventArgs e) //Esto es para que al apretar con el raton en cualquier parte del grid y se active la ultima hilera, quede seleccionada
        {
            UltraGrid tabla = (UltraGrid)sender;
            // The active row is marked selected if it is not already, so a click that only
            // activates a row still shows as selected.
            if (tabla.ActiveRow != null && !tabla.ActiveRow.Selected)
            {
                tabla.ActiveRow.Selected = true;
            }
        }
        public static void Grid_AfterSelectChange(object sender, AfterSelectChangeEventArgs e)
        {
            UltraGrid tabla = (UltraGrid)sender;
            // Same check after a selection change, so clearing the selection does not leave the
            // active row unselected.
            if (tabla.ActiveRow != null && !tabla.ActiveRow.Selected)
            {
                tabla.ActiveRow.Selected = true;
            }
        }
        /// <summary>
        /// Turning filters off also clears every band's column filters, so rows hidden by an
        /// earlier filter show again.
        /// </summary>
        public static void PermitirFiltros(UltraGrid grid, bool mostrar)
        {
            grid.DisplayLayout.Override.AllowRowFiltering = (mostrar ? Infragistics.Win.DefaultableBoolean.True : Infragistics.Win.DefaultableBoolean.False);
            if (!mostrar)
            {
                foreach (UltraGridBand band in grid.DisplayLayout.Bands)
                {
                    band.ColumnFilters.ClearAllFilters();
                }
            }
        }

        /// <summary>
        /// Wraps a single column and id pair into the dictionary form.
        /// </summary>
        public static bool SeleccionarFilaPorId(UltraGrid grid, string columnaId, Guid id)
        {
            Dictionary<string, Guid> d = new Dictionary<string, Guid>() { { columnaId, id } };
            return SeleccionarFilaPorId(grid, d);
        }
        /// <summary>
        /// Clamps idx to the last row, then walks upward past the filter row and filtered-out rows
        /// to the nearest visible row, which it activates, selects and returns. With 5 rows, idx 9
        /// becomes 4, and if rows 4 and 3 are filtered out, row 2 is chosen and 2 returned. With no
        /// rows, or no visible row at or above idx, it returns -1 and leaves the selection empty. A
        /// negative idx comes back unchanged.
        /// </summary>
        public static int SeleccionarFila(UltraGrid grid, int idx)
        {
            int nFilas = grid.Rows.Count;
            if (idx > nFilas - 1) idx = nFilas - 1;

            grid.Selected.Rows.Clear();
            while (idx >= 0)
            {
                // Saltar filas filtradas
                UltraGridRow row = grid.Rows[idx];
                if (row.IsFilterRow || row.IsFilteredOut)
                {
                    idx--;
                }
                else
                {
                    grid.Rows[idx].Activate();
                    grid.Rows[idx].Selected = true;
                    break;
                }
            }
            return idx;
        }

        /// <summary>
        /// Clears the selection, then only activates the matching row; selection comes from the
        /// AfterRowActivate handler if Init has run. Returns whether a row matched; with no match
        /// the selection stays empty.
        /// </summary>
        public static bool SeleccionarFilaPorId(UltraGrid grid, Dictionary<string, Guid> ids)
        {
            grid.Selected.Rows.Clear();
            UltraGridRow row = BuscarFilaPorId(grid, ids);
            bool Encontrada = (row != null);
            if (row != null)
            {
                row.Activate();
            }
            return Encontrada;
        }

        /// <summary>
        /// Runs the SQL through Conexiones.ConsultaSql, binds the returned table as the grid's data
        /// source and keeps the query text in the grid's Tag.
        /// </summary>
        void actualizarTabla(UltraGrid tabla, string sql)
        {
            var dataTable = new DataTable();            

            dataTable = Conexiones.ConsultaSql(sql);

            tabla.DataSource = dataTable;

            tabla.Tag = sql;
        }
    }
}
