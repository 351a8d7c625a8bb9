/*
 * Builds a WPF row for one manufacturer parameter. On construction it asks the REST API for that
 * parameter's known values, sorts them and offers them as suggestions in the textoNuevoValor
 * combo. Picking a suggestion adds a row with a delete button and a label to listaValores, and
 * stores the value in valores. Adding, removing or clearing values raises NuevoValor so listeners
 * can reread valores. Closing detaches the control from its StackPanel and raises
 * EliminarParametro.
 */
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using Infragistics;
using Infragistics.Controls.Editors;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IxviRio.UpdateBIM.Revit
{
    public partial class ParametroBusqueda
    {
        public event EventHandler NuevoValor;
        public event EventHandler EliminarParametro;
        public Guid idParameter;

        /// <summary>
        /// Selected values in the order they were picked; this list mirrors the label rows in
        /// listaValores, and ValorSeleccionado checks it to skip duplicates.
        /// </summary>
        internal List<string> valores = new List<string>();

        internal ParameterManufacturer parametroManufacturer;
        /// <summary>
        /// When true the lookup sends type=1 instead of type=0; it is set before
        /// BuscarValoresParametro runs, so the first query already sees it.
        /// </summary>
        internal Boolean onlyPublished;

        public ParametroBusqueda(ParameterManufacturer parametroManufacturer, Guid idClass, string idioma = "", Boolean onlyPublished = false)
        {
            InitializeComponent();
            ParameterName.Text = parametroManufacturer.Name;
            this.idParameter = parametroManufacturer.Id;
            this.parametroManufacturer = parametroManufacturer;
            // The value list starts hidden with no bottom margin; ValorSeleccionado shows it with
            // a bottom margin of 10, and btnBorrarValores_Click restores this starting state.
            listaValores.Visibility = Visibility.Hidden;
            this.listaValores.Margin = new System.Windows.Thickness(listaValores.Margin.Left, listaValores.Margin.Top, listaValores.Margin.Right, 0);
            this.onlyPublished = onlyPublished;
            BuscarValoresParametro(idioma, idClass);
            // A single Contains condition inside an And filter, so a suggestion stays listed when
            // its text contains the typed text anywhere, not only at the start.
            ComboItemFilter filtro = new ComboItemFilter();
            filtro.LogicalOperator = LogicalOperator.And;
            filtro.Conditions.Add(new ComparisonCondition() { Operator = ComparisonOperator.Contains });
            this.textoNuevoValor.ItemFilters.Add(filtro);
        }

        private void BuscarValoresParametro(string idioma, Guid idClass)
        {
            idioma = bucarValores(idioma, idClass);
        }

        /// <summary>
        /// Sends the lookup and replaces the combo's ItemsSource with the values in sorted string
        /// order, but only on HTTP 200; any other status leaves the previous suggestions in place.
        /// </summary>
        private string bucarValores(string idioma, Guid idClass)
        {
            var client = new RestClient(Conexiones.Direccion("UrlApi", "https://updatebim.example"));
            var request = new RestRequest("parameters/list_parameters_values");
            request.AddQueryParameter("id_parameter", this.idParameter.ToString());
            request.AddQueryParameter("accessToken", AppCore.GetValorRegistroString("SOFTWARE\\IXVIRIO\\UpdateBIM", "accessToken"));
            request.AddQueryParameter("id_manufacturer", this.parametroManufacturer.IdManufacturer.ToString());
            if (onlyPublished)
            {
                request.AddQueryParameter("type", "1");
            }
            else
            {
                request.AddQueryParameter("type", "0");
            }
            if (!String.IsNullOrEmpty(idioma))
            {
                // A bare two-letter code is doubled into region form, e.g. "es" becomes "es-es",
                // while "en-US" or a three-letter code is sent unchanged.
                if (!idioma.Contains("-") && idioma.Length == 2) idioma = idioma + "-" + idioma;
                request.AddQueryParameter("language", idioma);
            }
            if (idClass != Guid.Empty)
                request.AddQueryParameter("id_class", idClass.ToString());

            // If the manufacturer has its own language, that language's Guid is also sent as a
            // language parameter.
            var idiomaFabricante = cLanguage.getIdioma(this.parametroManufacturer.IdManufacturer);
            if (idiomaFabricante != Guid.Empty)
            {
                string iso = cLanguage.getISOLanguage(idiomaFabricante);
                request.AddQueryParameter("language", idiomaFabricante.ToString());
            }

            // Reading Result blocks the calling thread until the response arrives, so the
            // suggestions are set before the constructor goes on.
            var response = client.ExecuteAsync(request);
            if (response.Result.StatusCode == HttpStatusCode.OK)
            {
                List<string> vals = JsonConvert.DeserializeObject<List<string>>(response.Result.Content);
                vals.Sort();
                this.textoNuevoValor.ItemsSource = vals;
            }

            return idioma;
        }

        /// <summary>
        /// Removes itself from the parent StackPanel before raising EliminarParametro, so handlers
        /// see the row already gone; the cast requires the host to be a StackPanel.
        /// </summary>
        private void btnCerrarParametro_Click(object sender, RoutedEventArgs e)
        {
            (this.Parent as System.Windows.Controls.StackPanel).Children.Remove(this);
            this.EliminarParametro(this, e);
        }

        private void btnBorrarValores_Click(object sender, RoutedEventArgs e)
        {
            // The visible rows and valores are emptied together so they stay in step; then the
            // list is hidden and listeners are notified.
            this.listaValores.Items.Clear();
            this.valores.Clear();
            this.listaValores.Visibility = Visibility.Hidden;
            this.listaValores.Margin = new System.Windows.Thickness(listaValores.Margin.Left, listaValores.Margin.Top, listaValores.Margin.Right, 0);
            this.NuevoValor(this, e);
        }

        private void BtnEliminarValor_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.Button btn = sender as System.Windows.Controls.Button;
            // Relies on the row layout built by ValorSeleccionado: the button sits at index 0 and
            // the label holding the value at index 1.
            System.Windows.Controls.Label lbl = (btn.Parent as System.Windows.Controls.StackPanel).Children[1] as System.Windows.Controls.Label;
            string texto = lbl.Content?.ToString() ?? "";
            this.valores.Remove(texto);
            this.listaValores.Items.Remove(btn.Parent);
            this.NuevoValor(this, e);
        }

        private void textoNuevoValor_SelectedItemChanged(object sender, Infragistics.Controls.Editors.SelectionChangedEventArgs e)
        {
            // Only the first added item is used; a selection change that adds nothing is ignored.
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                string valor = e.AddedItems[0].ToString();
                this.ValorSeleccionado(e, valor);
            }
        }

        private void ValorSeleccionado(EventArgs e, String valor)
        {
            // Empty values and values already in valores are ignored, so each value appears at
            // most once in the list.
            if (String.IsNullOrEmpty(valor) || valores.Contains(valor)) return;

            System.Windows.Controls.StackPanel panelAux = new System.Windows.Controls.StackPanel();
            panelAux.Orientation = System.Windows.Controls.Orientation.Horizontal;

            System.Windows.Controls.Label lbl = new System.Windows.Controls.Label();
            lbl.Content = valor;
            this.listaValores.Visibility = Visibility.Visible;
            this.listaValores.Margin = new System.Windows.Thickness(listaValores.Margin.Left, listaValores.Margin.Top, listaValores.Margin.Right, 10);

            System.Windows.Controls.Button butn = new System.Windows.Controls.Button();
            butn.Width = 20;
            butn.Height = 20;
            butn.BorderThickness = new Thickness(0);
            butn.Background = Brushes.Transparent;
            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            image.Source = (this.FindResource("Eliminar") as System.Windows.Controls.Image).Source;
            butn.Content = image;
            butn.Click += BtnEliminarValor_Click;

            panelAux.Children.Add(butn);
            panelAux.Children.Add(lbl);
            this.listaValores.Items.Add(panelAux);
            this.valores.Add(valor);
            this.textoNuevoValor.SelectedItem = null;
            this.NuevoValor(this, e);
        }

        /// <summary>
        /// Reruns the value lookup with a folder's Guid sent as id_class, replacing the current
        /// suggestions when the call succeeds.
        /// </summary>
        internal void buscarValoresCarpeta(string idioma, Guid idCarpeta)
        {
            this.BuscarValoresParametro(idioma, idCarpeta);
        }
    }
}
