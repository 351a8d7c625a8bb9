// Stands in for Infragistics' WinForms grid (Infragistics.Win.UltraWinGrid.UltraGrid): a control
// hosting a DataGridView that shows the rows of its DataSource (DataTable, DataView, DataSet or a
// list of objects; list properties become child bands, shown under their expanded parent row), with
// the active row, the selection, a filter row and the events that the forms handle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinGrid
{
    public class UltraGridBase : Control, ISupportInitialize
    {
        internal readonly DataGridView vista;
        readonly Panel filtros;
        readonly Dictionary<string, TextBox> cajasFiltro = new Dictionary<string, TextBox>();
        object dataSource;
        UltraGridRow activeRow;
        bool inicializando, enlazando, pintando;

        public UltraGridBase()
        {
            DisplayLayout = new UltraGridLayout(this);
            Rows = new RowsCollection(null, null, null);
            Selected = new Selected(this);
            vista = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                BackgroundColor = SystemColors.Window,
                EnableHeadersVisualStyles = false,
            };
            filtros = new Panel { Dock = DockStyle.Top, Height = 22, Visible = false };
            Controls.Add(vista);
            Controls.Add(filtros);
            vista.SelectionChanged += DesdeVista;
            vista.CurrentCellChanged += DesdeVista;
            vista.CellDoubleClick += Vista_CellDoubleClick;
            vista.CellClick += Vista_CellClick;
            vista.CellEndEdit += Vista_CellEndEdit;
            vista.ColumnWidthChanged += (s, e) => ColocarFiltros();
            vista.Scroll += (s, e) => ColocarFiltros();
            vista.MouseClick += (s, e) => OnMouseClick(e);
        }

        public UltraGridLayout DisplayLayout { get; }
        public RowsCollection Rows { get; private set; }
        public Selected Selected { get; }
        /// <summary>
        /// UpdateMode is only stored here. An edit is written to the item right after the
        /// DataGridView ends the cell edit (see Vista_CellEndEdit), whatever the mode. Infragistics
        /// instead uses UpdateMode to choose when edits are committed to the data source.
        /// </summary>
        public UpdateMode UpdateMode { get; set; }

        public event InitializeLayoutEventHandler InitializeLayout;
        public event InitializeRowEventHandler InitializeRow;
#pragma warning disable CS0067 // no group-by rows: the stand-in has no group-by box to drag a column to
        public event InitializeGroupByRowEventHandler InitializeGroupByRow;
#pragma warning restore CS0067
        public event RowEventHandler BeforeRowActivate;
        public event EventHandler AfterRowActivate;
        public event AfterSelectChangeEventHandler AfterSelectChange;
        public event CellEventHandler AfterCellUpdate;
        public event DoubleClickRowEventHandler DoubleClickRow;

        /// <summary>Binding a source makes its bands and rows, raising InitializeLayout and then InitializeRow for each row.</summary>
        public object DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                Enlazar();
            }
        }

        /// <summary>The active row; activating one raises BeforeRowActivate and AfterRowActivate.</summary>
        public UltraGridRow ActiveRow
        {
            get { return activeRow; }
            set
            {
                if (activeRow == value) return;
                if (value != null)
                {
                    if (value.Activation == Activation.Disabled) return;
                    BeforeRowActivate?.Invoke(this, new RowEventArgs(value));
                }
                activeRow = value;
                MostrarSeleccion();
                if (value != null) AfterRowActivate?.Invoke(this, EventArgs.Empty);
            }
        }

        public void BeginInit() { inicializando = true; }

        public void EndInit()
        {
            inicializando = false;
            Pintar();
        }

        // ---- binding ----

        void Enlazar()
        {
            enlazando = true;
            try
            {
                activeRow = null;
                Selected.Rows.lista.Clear();
                DisplayLayout.Bands.lista.Clear();
                object lista = dataSource is IListSource ls ? ls.GetList() : dataSource;
                Rows = new RowsCollection(null, null, lista as IList);
                if (lista is IEnumerable items)
                {
                    UltraGridBand banda0 = DisplayLayout.BandsSerializer.lista.FirstOrDefault(b => b.ParentIndex < 0) ?? new UltraGridBand("", -1);
                    banda0.Columns.lista.Clear();
                    AgregarBanda(banda0, null, null, Propiedades(lista, new PropertyDescriptor[0]), lista, new PropertyDescriptor[0]);
                    Rows = new RowsCollection(banda0, null, lista as IList);
                    InitializeLayout?.Invoke(this, new InitializeLayoutEventArgs(DisplayLayout));
                    CrearFilas(Rows, items);
                }
            }
            finally
            {
                enlazando = false;
            }
            AplicarFiltros();
        }

        /// <summary>Adds the band with a column per property, and a child band per list property, depth first.</summary>
        void AgregarBanda(UltraGridBand banda, UltraGridBand padre, UltraGridColumn columnaPadre, PropertyDescriptorCollection props, object raiz, PropertyDescriptor[] camino)
        {
            banda.Layout = DisplayLayout;
            banda.ParentBand = padre;
            banda.ParentColumn = columnaPadre;
            DisplayLayout.Bands.lista.Add(banda);
            foreach (PropertyDescriptor pd in props)
                banda.Columns.lista.Add(new UltraGridColumn(banda, pd, EsLista(pd.PropertyType)));
            foreach (UltraGridColumn c in banda.Columns.lista.Where(c => c.IsChaptered).ToList())
            {
                PropertyDescriptor[] sub = camino.Concat(new[] { c.Descriptor }).ToArray();
                UltraGridBand hija = DisplayLayout.BandsSerializer.lista.FirstOrDefault(b => b.Key == c.Key) ?? new UltraGridBand(c.Key, DisplayLayout.Bands.lista.IndexOf(banda));
                hija.Columns.lista.Clear();
                AgregarBanda(hija, banda, c, Propiedades(raiz, sub), raiz, sub);
            }
        }

        static bool EsLista(Type t) =>
            t != typeof(string) && !t.IsArray && (typeof(IList).IsAssignableFrom(t) || typeof(IListSource).IsAssignableFrom(t));

        /// <summary>The properties of the items reached through the path of list properties.</summary>
        static PropertyDescriptorCollection Propiedades(object raiz, PropertyDescriptor[] camino)
        {
            if (raiz is ITypedList tl) return tl.GetItemProperties(camino.Length == 0 ? null : camino);
            Type tipo = camino.Length == 0 ? TipoElemento(raiz.GetType()) : TipoElemento(camino[camino.Length - 1].PropertyType);
            if (tipo == null && camino.Length == 0)
                tipo = ((IEnumerable)raiz).Cast<object>().FirstOrDefault()?.GetType();
            return tipo == null ? new PropertyDescriptorCollection(new PropertyDescriptor[0]) : TypeDescriptor.GetProperties(tipo);
        }

        static Type TipoElemento(Type t)
        {
            Type ie = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>) ? t
                : t.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return ie?.GetGenericArguments()[0];
        }

        /// <summary>One row per item; InitializeRow for each, then the rows of its child lists (unless the handler deleted it).</summary>
        void CrearFilas(RowsCollection destino, IEnumerable items)
        {
            foreach (object item in items.Cast<object>().ToList())
            {
                var fila = new UltraGridRow(destino.Band, item, destino);
                destino.lista.Add(fila);
                InitializeRow?.Invoke(this, new InitializeRowEventArgs(fila));
                if (!destino.lista.Contains(fila)) continue;
                foreach (UltraGridBand hija in DisplayLayout.Bands.Where(b => b.ParentBand == destino.Band))
                {
                    object valor = hija.ParentColumn.Descriptor.GetValue(item);
                    if (valor is IListSource ls) valor = ls.GetList();
                    var rc = new RowsCollection(hija, fila, valor as IList);
                    fila.hijas.Add(rc);
                    if (valor is IEnumerable e) CrearFilas(rc, e);
                }
            }
        }

        /// <summary>The rows of a band, in display order (only the shown ones when soloVisibles).</summary>
        internal IEnumerable<UltraGridRow> FilasDeBanda(UltraGridBand banda, bool soloVisibles)
        {
            return Todas(Rows).Where(r => r.Band == banda && (!soloVisibles || !r.IsFilteredOut));
        }

        static IEnumerable<UltraGridRow> Todas(RowsCollection rc)
        {
            foreach (UltraGridRow r in rc)
            {
                yield return r;
                foreach (RowsCollection h in r.hijas)
                    foreach (UltraGridRow x in Todas(h)) yield return x;
            }
        }

        // ---- model changes ----

        internal void Seleccionar(UltraGridRow fila, bool seleccionar)
        {
            IEnumerable<UltraGridRow> nueva = Selected.Rows.lista.Where(r => r != fila);
            if (seleccionar)
            {
                bool unica = DisplayLayout.Resolver(fila.Band, o => o.SelectTypeRow, SelectType.Extended) == SelectType.Single;
                nueva = (unica ? Enumerable.Empty<UltraGridRow>() : nueva).Concat(new[] { fila });
            }
            FijarSeleccion(nueva.ToList());
        }

        /// <summary>Sets the selected rows, raising AfterSelectChange when they change.</summary>
        internal void FijarSeleccion(IList<UltraGridRow> filas)
        {
            List<UltraGridRow> antes = Selected.Rows.lista;
            if (antes.Count == filas.Count && antes.All(filas.Contains)) return;
            foreach (UltraGridRow r in antes) r.Seleccionada = false;
            antes.Clear();
            foreach (UltraGridRow r in filas) { r.Seleccionada = true; antes.Add(r); }
            MostrarSeleccion();
            AfterSelectChange?.Invoke(this, new AfterSelectChangeEventArgs());
        }

        internal void CeldaActualizada(UltraGridCell celda)
        {
            Pintar();
            AfterCellUpdate?.Invoke(this, new CellEventArgs(celda));
        }

        internal void FilaQuitada(UltraGridRow fila)
        {
            if (Selected.Rows.lista.Remove(fila)) fila.Seleccionada = false;
            if (activeRow == fila) activeRow = null;
            Pintar();
        }

        /// <summary>A row is filtered out when a filter of its band does not match it.</summary>
        internal void AplicarFiltros()
        {
            foreach (UltraGridRow r in Todas(Rows))
            {
                bool mayusculas = DisplayLayout.Resolver(r.Band, o => o.FilterComparisonType, FilterComparisonType.CaseInsensitive) == FilterComparisonType.CaseSensitive;
                r.IsFilteredOut = !r.Band.ColumnFilters.Pasa(r, mayusculas);
            }
            foreach (KeyValuePair<string, TextBox> c in cajasFiltro)
                if (Rows.Band == null || !Rows.Band.ColumnFilters.textos.ContainsKey(c.Key)) c.Value.Text = "";
            Pintar();
        }

        // ---- display ----

        /// <summary>Shows the rows in the DataGridView: each shown row's visible cells in order, children under their expanded parent.</summary>
        internal void Pintar()
        {
            if (inicializando || enlazando || pintando) return;
            pintando = true;
            try
            {
                UltraGridBand banda0 = Rows.Band;
                List<UltraGridColumn>[] visibles = DisplayLayout.Bands.Select(b => b.Columns.Where(c => !c.Hidden).ToList()).ToArray();
                int huecos = visibles.Length == 0 ? 0 : visibles.Max(v => v.Count);
                bool jerarquia = DisplayLayout.ViewStyle == ViewStyle.MultiBand && DisplayLayout.Bands.Count > 1;

                vista.Rows.Clear();
                vista.Columns.Clear();
                vista.Columns.Add(new DataGridViewTextBoxColumn { Name = "", Width = 22, ReadOnly = true, Visible = jerarquia, Resizable = DataGridViewTriState.False });
                for (int i = 0; i < huecos; i++)
                {
                    UltraGridColumn c = banda0 != null && i < visibles[0].Count ? visibles[0][i] : null;
                    var col = new DataGridViewTextBoxColumn { HeaderText = c?.Header.Caption ?? "", SortMode = DataGridViewColumnSortMode.NotSortable };
                    if (c != null && c.MinWidth > 0) col.MinimumWidth = c.MinWidth;
                    if (c != null && c.Width > 0) col.Width = c.MaxWidth > 0 ? Math.Min(c.Width, c.MaxWidth) : c.Width;
                    else if (c != null && c.MinWidth > 0) col.Width = c.MinWidth;
                    vista.Columns.Add(col);
                }
                vista.AutoSizeColumnsMode = DisplayLayout.AutoFitStyle == AutoFitStyle.ResizeAllColumns ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
                if (jerarquia) vista.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                AplicarEstilos(banda0);

                foreach (UltraGridRow r in Todas(Rows))
                {
                    if (r.IsFilteredOut || r.Band.Hidden || !Mostrada(r, jerarquia)) continue;
                    var fila = new DataGridViewRow { Tag = r };
                    fila.CreateCells(vista);
                    bool tieneHijas = jerarquia && r.hijas.Any(h => h.Count > 0 && !h.Band.Hidden);
                    fila.Cells[0].Value = tieneHijas ? (r.Expanded ? "-" : "+") : "";
                    List<UltraGridColumn> cols = visibles[DisplayLayout.Bands.lista.IndexOf(r.Band)];
                    for (int i = 0; i < cols.Count; i++)
                    {
                        UltraGridCell celda = r.Cells[cols[i].Key];
                        object v = celda.Value;
                        if (v is Image img)
                        {
                            // Mono leaves a cell put in by index without its column: replace it in place.
                            fila.Cells.RemoveAt(i + 1);
                            fila.Cells.Insert(i + 1, new DataGridViewImageCell { Value = img, ImageLayout = DataGridViewImageCellLayout.Zoom });
                        }
                        else
                            fila.Cells[i + 1].Value = celda.Text;
                        fila.Cells[i + 1].ReadOnly = cols[i].CellActivation != Activation.AllowEdit || r.Activation != Activation.AllowEdit || cols[i].IsChaptered;
                        fila.Cells[i + 1].Tag = cols[i];
                    }
                    if (r.Band.ParentBand != null) fila.Cells[Math.Min(1, cols.Count)].Style.Padding = new Padding(16 * Profundidad(r), 0, 0, 0);
                    EstiloFila(fila, r);
                    vista.Rows.Add(fila);
                }
                ColocarFiltros();
            }
            finally
            {
                pintando = false;
            }
            MostrarSeleccion();
        }

        static bool Mostrada(UltraGridRow r, bool jerarquia)
        {
            if (r.ParentRow == null) return true;
            if (!jerarquia) return false;
            for (UltraGridRow p = r.ParentRow; p != null; p = p.ParentRow)
                if (!p.Expanded || p.IsFilteredOut) return false;
            return true;
        }

        static int Profundidad(UltraGridRow r)
        {
            int n = 0;
            for (UltraGridRow p = r.ParentRow; p != null; p = p.ParentRow) n++;
            return n;
        }

        void AplicarEstilos(UltraGridBand banda0)
        {
            vista.RowHeadersVisible = banda0 == null || DisplayLayout.Resolver(banda0, o => o.RowSelectors, DefaultableBoolean.True) != DefaultableBoolean.False;
            vista.MultiSelect = banda0 == null || DisplayLayout.Resolver(banda0, o => o.SelectTypeRow, SelectType.Extended) != SelectType.Single;
            vista.RowTemplate.Height = Math.Max(22, banda0 == null ? 0 : DisplayLayout.Resolver(banda0, o => o.MinRowHeight, 0));
            if (!DisplayLayout.Appearance.BackColor.IsEmpty && DisplayLayout.Appearance.BackColor.A == 255) vista.BackgroundColor = DisplayLayout.Appearance.BackColor;
            vista.BorderStyle = DisplayLayout.BorderStyle == UIElementBorderStyle.None ? BorderStyle.None : BorderStyle.FixedSingle;

            Appearance sel = banda0 == null ? null : DisplayLayout.ResolverApariencia(banda0, o => o.selectedRowAppearance);
            Color fondoSel = sel != null && !sel.BackColor.IsEmpty ? sel.BackColor : DisplayLayout.DefaultSelectedBackColor;
            Color textoSel = sel != null && !sel.ForeColor.IsEmpty ? sel.ForeColor : DisplayLayout.DefaultSelectedForeColor;
            vista.DefaultCellStyle.SelectionBackColor = fondoSel.IsEmpty ? SystemColors.Highlight : fondoSel;
            vista.DefaultCellStyle.SelectionForeColor = textoSel.IsEmpty ? SystemColors.HighlightText : textoSel;

            Appearance celda = banda0 == null ? null : DisplayLayout.ResolverApariencia(banda0, o => o.cellAppearance);
            vista.DefaultCellStyle.BackColor = celda != null && !celda.BackColor.IsEmpty && celda.BackColor.A == 255 ? celda.BackColor : SystemColors.Window;
            vista.DefaultCellStyle.ForeColor = celda != null && !celda.ForeColor.IsEmpty ? celda.ForeColor : SystemColors.ControlText;
            vista.DefaultCellStyle.Alignment = Alineacion(celda?.Alineacion(ContentAlignment.MiddleLeft) ?? ContentAlignment.MiddleLeft);

            Appearance cabecera = banda0 == null ? null : DisplayLayout.ResolverApariencia(banda0, o => o.headerAppearance);
            vista.ColumnHeadersDefaultCellStyle.Font = cabecera?.FontData.Aplicar(Font) ?? Font;
            if (cabecera != null && !cabecera.ForeColor.IsEmpty) vista.ColumnHeadersDefaultCellStyle.ForeColor = cabecera.ForeColor;
            if (cabecera != null && !cabecera.BackColor.IsEmpty) vista.ColumnHeadersDefaultCellStyle.BackColor = cabecera.BackColor;
        }

        static DataGridViewContentAlignment Alineacion(ContentAlignment a) => (DataGridViewContentAlignment)(int)a;

        void EstiloFila(DataGridViewRow fila, UltraGridRow r)
        {
            Appearance a = r.AparienciaSiHay;
            if (a != null)
            {
                if (!a.BackColor.IsEmpty) fila.DefaultCellStyle.BackColor = Color.FromArgb(255, a.BackColor);
                if (!a.ForeColor.IsEmpty) fila.DefaultCellStyle.ForeColor = a.ForeColor;
                if (a.FontData.Bold != DefaultableBoolean.Default || a.FontData.SizeInPoints > 0) fila.DefaultCellStyle.Font = a.FontData.Aplicar(Font);
            }
            if (r.Activation == Activation.Disabled) fila.DefaultCellStyle.ForeColor = SystemColors.GrayText;
        }

        /// <summary>The filter row: a text box over each visible column of the first band whose filtering is allowed.</summary>
        void ColocarFiltros()
        {
            UltraGridBand banda0 = Rows.Band;
            bool activo = banda0 != null
                && DisplayLayout.Resolver(banda0, o => o.FilterUIType, FilterUIType.Default) == FilterUIType.FilterRow
                && (DisplayLayout.Resolver(banda0, o => o.AllowRowFiltering, DefaultableBoolean.Default) == DefaultableBoolean.True
                    || banda0.Columns.Any(c => c.AllowRowFiltering == DefaultableBoolean.True));
            filtros.Visible = activo;
            if (!activo) return;
            List<UltraGridColumn> visibles = banda0.Columns.Where(c => !c.Hidden).ToList();
            for (int i = 0; i < visibles.Count; i++)
            {
                UltraGridColumn c = visibles[i];
                DefaultableBoolean permitido = c.AllowRowFiltering != DefaultableBoolean.Default ? c.AllowRowFiltering
                    : DisplayLayout.Resolver(banda0, o => o.AllowRowFiltering, DefaultableBoolean.Default);
                if (!cajasFiltro.TryGetValue(c.Key, out TextBox caja))
                {
                    caja = new TextBox { Tag = c.Key };
                    caja.TextChanged += (s, e) => Rows.Band?.ColumnFilters.Fijar((string)((TextBox)s).Tag, ((TextBox)s).Text);
                    cajasFiltro[c.Key] = caja;
                    filtros.Controls.Add(caja);
                }
                Rectangle rect = i + 1 < vista.Columns.Count ? vista.GetColumnDisplayRectangle(i + 1, false) : Rectangle.Empty;
                caja.Visible = permitido == DefaultableBoolean.True && rect.Width > 0;
                caja.SetBounds(rect.X, 0, rect.Width, filtros.Height);
            }
            foreach (KeyValuePair<string, TextBox> c in cajasFiltro)
                if (!visibles.Any(v => v.Key == c.Key)) c.Value.Visible = false;
        }

        /// <summary>Shows the model's selection and active row in the DataGridView.</summary>
        void MostrarSeleccion()
        {
            if (pintando) return;
            pintando = true;
            try
            {
                DataGridViewRow activa = vista.Rows.Cast<DataGridViewRow>().FirstOrDefault(f => f.Tag == activeRow);
                vista.CurrentCell = activa != null && activa.Cells.Count > 1 ? activa.Cells[1] : null;
                foreach (DataGridViewRow f in vista.Rows)
                    f.Selected = ((UltraGridRow)f.Tag).Seleccionada;
            }
            catch (InvalidOperationException)
            {
                // la celda actual no se puede cambiar mientras la vista la está editando
            }
            finally
            {
                pintando = false;
            }
        }

        // ---- user actions ----

        /// <summary>A click or a key in the DataGridView: its selected rows become the selection, its current row the active row.</summary>
        void DesdeVista(object sender, EventArgs e)
        {
            if (pintando || Disposing || IsDisposed) return;
            // Once shown, after the DataGridView has finished its own move: a handler of the form that
            // changes the active row or the rows must not do it under the DataGridView's feet.
            if (vista.IsHandleCreated) vista.BeginInvoke((Action)AplicarDesdeVista);
            else AplicarDesdeVista();
        }

        void AplicarDesdeVista()
        {
            if (pintando || Disposing || IsDisposed) return;
            FijarSeleccion(vista.SelectedRows.Cast<DataGridViewRow>().Select(f => (UltraGridRow)f.Tag).Where(r => r.Activation != Activation.Disabled).ToList());
            if (vista.CurrentRow?.Tag is UltraGridRow actual) ActiveRow = actual;
        }

        void Vista_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != 0 || !vista.Columns[0].Visible) return;
            var r = (UltraGridRow)vista.Rows[e.RowIndex].Tag;
            if (!r.hijas.Any(h => h.Count > 0)) return;
            r.Expanded = !r.Expanded;
            Pintar();
        }

        void Vista_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex == 0) return;
            DoubleClickRow?.Invoke(this, new DoubleClickRowEventArgs((UltraGridRow)vista.Rows[e.RowIndex].Tag));
        }

        void Vista_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (pintando || e.RowIndex < 0) return;
            DataGridViewCell c = vista.Rows[e.RowIndex].Cells[e.ColumnIndex];
            if (!(c.Tag is UltraGridColumn col)) return;
            var r = (UltraGridRow)vista.Rows[e.RowIndex].Tag;
            object v = c.Value;
            Type tipo = col.Descriptor.PropertyType;
            if (v is string s && tipo != typeof(string) && tipo != typeof(object))
                v = s.Length == 0 ? null : col.Descriptor.Converter.ConvertFromString(s);
            BeginInvoke((Action)(() => r.Cells[col.Key].Value = v));
        }
    }

    public class UltraGrid : UltraGridBase { }
}
