/*
 * Builds a dialog that lists the types of one family item, each type's text-export parameters
 * spread across grid columns, and lets the user pick types to insert or save the item's stored TXT
 * file. The constructor takes the caller's list by reference and fills the grid from one SQL
 * query. The grid's layout handler then styles the bound table. Selecting rows and pressing insert
 * appends type names to that shared list, which is how the caller gets the choice back. On load,
 * the TXT download button appears only when the content manager form is open and the current user
 * administers the item's manufacturer.
 */
using IxviRio.UpdateBIM.Auth;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Manage;
using IxviRio.UpdateBIM.Manage.Model;
using Infragistics.Win.UltraWinGrid;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace IxviRio.UpdateBIM.Revit
{
    public partial class FrmInfoFamiliaTxt : Form
    {
        /// <summary>
        /// Shared with the caller: the constructor replaces this with the caller's own list, so
        /// names added on insert are visible to the caller after the form closes.
        /// </summary>
        public List<string> listaTiposaInsertar = new List<string>();
        private string nombreFamilia = string.Empty;
        private Guid idItem = Guid.Empty;

        /// <summary>
        /// Stores the list before InitializeComponent and loads data last, so the grid exists
        /// before CargarDatos binds to it.
        /// </summary>
        public FrmInfoFamiliaTxt(ManageFamilyItem item, List<string> listaTiposaInsertar)
        {
            this.listaTiposaInsertar = listaTiposaInsertar;
            InitializeComponent();
            nombreFamilia = item.ItemName;
            idItem = item.IdItem;
            CargarDatos(item);
        }

        /// <summary>
        /// Fills the grid with one row per type name and one column per parameter name, or leaves
        /// it unbound when the query returns null or no rows.
        /// </summary>
        private void CargarDatos(ManageFamilyItem item)
        {
            List<ParameterInTxt> listaparQuery = new List<ParameterInTxt>();
            // Only parameters flagged Usetxt = 1 are included; for each type, STRING_AGG joins
            // them as alternating name and value, all separated by '|', which ParseParameterString
            // splits back into pairs.
            string queryParameterManufacturerForObject = $"SELECT Tipos.Name, STRING_AGG(CONCAT(Parameter_Manufacturer.Name, '|', CAST(Parameter_Tipos.Valor AS VARCHAR)), '|') AS ListaDeParametros FROM FamilyItem INNER JOIN FamilyItem_Tipos ON FamilyItem.Id = FamilyItem_Tipos.IdFamilyItem INNER JOIN Tipos ON FamilyItem_Tipos.IdTipos = Tipos.Id INNER JOIN Parameter_Tipos ON Tipos.Id = Parameter_Tipos.IdTipo INNER JOIN Parameter_Manufacturer ON Parameter_Tipos.IdParameter_Manufacturer = Parameter_Manufacturer.Id WHERE FamilyItem.Id = '{item.IdItem.ToString()}' AND Parameter_Tipos.Usetxt = 1 GROUP BY Tipos.Name";

            try
            {
                DataTable dt = new DataTable();
                dt = Conexiones.ConsultaSql(queryParameterManufacturerForObject);
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        bool headersAdded = false;
                        List<ParameterValue> parameters = new List<ParameterValue>();
                        List<ParameterValue> parameters2 = new List<ParameterValue>();
                        // Built here and bound to the grid only after every result row has been
                        // processed.
                        DataTable dtTipos = new DataTable();

                        foreach (DataRow row in dt.Rows)
                        {
                            var query = row["ListaDeParametros"].ToString().Split('|');

                            // The grid columns come from the first row that parses to at least one
                            // pair. A parameter name first seen in a later row gets its own column
                            // when that row is added.
                            if (!headersAdded)
                            {
                                parameters = ParseParameterString(row["ListaDeParametros"].ToString());

                                if (parameters.Count > 0)
                                {
                                    dtTipos.Columns.Add("Name", typeof(string));

                                    foreach (ParameterValue item2 in parameters)
                                    {
                                        // A name repeated within the first row gets a numbered
                                        // column: three "Ancho" entries give "Ancho", "Ancho_1"
                                        // and "Ancho_2".
                                        if (!dtTipos.Columns.Contains(item2.Parameter))
                                            dtTipos.Columns.Add(item2.Parameter, typeof(string));
                                        else
                                        {
                                            bool result = false;
                                            int currentColCount = 1;
                                            // Starts at suffix 1 and counts up until a free name
                                            // is found, so an existing "Ancho_1" pushes the new
                                            // column to "Ancho_2".
                                            while (!result)
                                            {
                                                if (!dtTipos.Columns.Contains(item2.Parameter + "_" + currentColCount))
                                                {
                                                    dtTipos.Columns.Add(item2.Parameter + "_" + currentColCount, typeof(string));
                                                    result = true;
                                                }
                                                currentColCount++;
                                            }
                                        }
                                    }
                                    headersAdded = true;
                                }
                            }

                            // Rows met before the header row is set are not added to the table, so
                            // a leading row with no pairs does not appear in the grid.
                            if (headersAdded)
                            {
                                parameters2 = ParseParameterString(row["ListaDeParametros"].ToString());

                                DataRow newRow = dtTipos.NewRow();

                                newRow["Name"] = row["Name"].ToString();
                                foreach (var parameter in parameters2)
                                {
                                    // The fill step writes by plain parameter name, so a repeated
                                    // name in a row puts its last value in the unsuffixed column
                                    // and leaves the numbered columns empty.
                                    if (!dtTipos.Columns.Contains(parameter.Parameter))
                                        dtTipos.Columns.Add(parameter.Parameter, typeof(string));
                                    newRow[parameter.Parameter] = parameter.Value;
                                }

                                dtTipos.Rows.Add(newRow);
                            }
                        }

                        grdTiposTxt.DataSource = dtTipos;
                    }
                }
            }
            catch (Exception ex)
            {
                Mensajes.MostrarAviso(Conversion.Idioma("Error al cargar los tipos de la familia", null) + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Pairs up positional items after splitting on '|': "Ancho|50|Alto|200" gives (Ancho, 50)
        /// and (Alto, 200). A trailing item without a partner is dropped, so "Ancho|50|Alto" gives
        /// one pair, and an empty string gives an empty list. Because pairing is by position, a
        /// name or value that itself contains '|' shifts every later pair.
        /// </summary>
        public static List<ParameterValue> ParseParameterString(string data)
        {
            List<ParameterValue> parameterValues = new List<ParameterValue>();

            string[] pairs = data.Split('|');

            for (int i = 0; i < pairs.Length; i += 2)
            {
                if (i + 1 < pairs.Length)
                {
                    parameterValues.Add(new ParameterValue(pairs[i], pairs[i + 1]));
                }
            }

            return parameterValues;
        }

        /// <summary>
        /// Runs when the grid is bound; it expects the "Name" column that CargarDatos adds to the
        /// table before any parameter column.
        /// </summary>
        private void grdTiposTxt_InitializeLayout(object sender, Infragistics.Win.UltraWinGrid.InitializeLayoutEventArgs e)
        {
            UltraGridColumn oColumn = grdTiposTxt.DisplayLayout.Bands[0].Columns["Name"];
            oColumn.AllowRowFiltering = Infragistics.Win.DefaultableBoolean.True;

            ///Grouping color
            this.grdTiposTxt.DisplayLayout.Bands[0].Override.GroupByRowAppearance.BackColor = SystemColors.Control;
            this.grdTiposTxt.DisplayLayout.Bands[0].Override.GroupByRowAppearance.BackColor2 = SystemColors.ControlDark;
            this.grdTiposTxt.DisplayLayout.Bands[0].Override.GroupByRowAppearance.BackGradientStyle = Infragistics.Win.GradientStyle.VerticalBump;

            //Color filas seleccionadas
            e.Layout.Override.SelectedRowAppearance.BackColor = Color.FromArgb(255, 255, 100); // Ejemplo de color amarillo
            e.Layout.Override.SelectedRowAppearance.BackColor2 = Color.FromArgb(255, 255, 100);  // Ejemplo de color amarillo
            e.Layout.Override.SelectedRowAppearance.BackGradientStyle = Infragistics.Win.GradientStyle.VerticalBump;
            e.Layout.Override.SelectedRowAppearance.ForeColor = Color.Black; // Color del texto

            //Tamaño columnas
            grdTiposTxt.DisplayLayout.Bands[0].Columns[0].PerformAutoResize(PerformAutoSizeType.AllRowsInBand, true);
        }

        /// <summary>
        /// Adds the Name of each selected row to the shared list, skipping empty names. The close
        /// check counts the whole list, so entries the caller passed in already also let the form
        /// close.
        /// </summary>
        private void btnInsertarSeleccionados_Click(object sender, EventArgs e)
        {
            //Filas completas seleccionadas
            if (this.grdTiposTxt.Visible)
            {
                foreach (UltraGridRow row in grdTiposTxt.Selected.Rows)
                {
                    string nombreTipo = row.Cells["Name"].Value.ToString();

                    if (!string.IsNullOrEmpty(nombreTipo))
                        listaTiposaInsertar.Add(nombreTipo);
                }
            }

            if (listaTiposaInsertar.Count > 0)
                this.Close();
            else
                Mensajes.MostrarAviso(Conversion.Idioma("No se han seleccionado tipos para insertar", null));
        }

        /// <summary>
        /// Localizes the title and download button text, then decides whether the download button
        /// is visible.
        /// </summary>
        private void FrmInfoFamiliaTxt_Load(object sender, EventArgs e)
        {
            this.Text = Conversion.Idioma("Tipos de la familia", null) + ": " + nombreFamilia;
            btnExtraerTxt.Text = Conversion.Idioma("Descargar fichero TXT", null);
            btnExtraerTxt.Visible = false;
            // When the content manager form is not open, the button stays hidden and the admin
            // query is not run.
            if (GestorContenido.FormularioGestorAbierto)
            {
                bool admin = EsAdministradorCatalogo(idItem);
                if (admin)
                {
                    btnExtraerTxt.Visible = true;
                }
                else
                {
                    btnExtraerTxt.Visible = false;
                }
            }
        }

        /// <summary>
        /// Returns true only when a row links this item, through its manufacturer, to the logged-in
        /// user with IsAdmin = 1; a null or empty result gives false.
        /// </summary>
        private bool EsAdministradorCatalogo(Guid idItem)
        {
            bool admin = false;
            Guid idUser = Auth.Wordpress.User.id;
            string query = $"SELECT FamilyItem.Id FROM UpdateBIM.dbo.FamilyItem INNER JOIN Manufacturer ON FamilyItem.IdManufacturer = Manufacturer.Id INNER JOIN UsersManufacturer ON Manufacturer.Id = UsersManufacturer.IdManufacturer INNER JOIN Users ON UsersManufacturer.IdUser = Users.Id WHERE FamilyItem.Id = '{idItem.ToString()}' AND Users.Id = '{idUser.ToString()}' AND UsersManufacturer.IsAdmin = 1";

            DataTable dt = new DataTable();
            dt = Conexiones.ConsultaSql(query);

            if (dt != null && dt.Rows.Count > 0)
                admin = true;
            return admin;
        }

        /// <summary>
        /// Saves the item's TxtFile column as text to a file named after the item's Name plus
        /// ".txt" in a folder the user picks. A missing row and an empty TxtFile both show the same
        /// notice; cancelling the folder dialog does nothing.
        /// </summary>
        private void btnExtraerTxt_Click(object sender, EventArgs e)
        {
            string query = $"SELECT TxtFile, Name FROM FamilyItem WHERE Id = '{idItem.ToString()}'";
            DataTable dt = new DataTable();
            dt = Conexiones.ConsultaSql(query);
            if (dt != null && dt.Rows.Count > 0)
            {
                string fichero = dt.Rows[0]["TxtFile"].ToString();
                string nombreFichero = dt.Rows[0]["Name"].ToString() + ".txt";
                string ruta = string.Empty;
                if (!string.IsNullOrEmpty(fichero))
                {
                    using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
                    {
                        folderDialog.Description = Conversion.Idioma("Seleccione el directorio donde desea guardar el archivo", null);

                        if (folderDialog.ShowDialog() == DialogResult.OK)
                        {
                            ruta = folderDialog.SelectedPath;
                            string filePath = Path.Combine(ruta, nombreFichero);

                            try
                            {
                                // WriteAllText replaces any file with the same name in the chosen
                                // folder.
                                File.WriteAllText(filePath, fichero);
                                Mensajes.MostrarAviso(Conversion.Idioma("Fichero TXT generado correctamente en la carpeta: " + ruta, null));
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Error al escribir el archivo: " + ex.Message);
                            }
                        }
                        else
                        {
                            // Cancelado
                        }
                    }
                }
                else
                {
                    Mensajes.MostrarAviso(Conversion.Idioma("No se ha encontrado el fichero TXT", null));
                    return;
                }
            }
            else
            {
                Mensajes.MostrarAviso(Conversion.Idioma("No se ha encontrado el fichero TXT", null));
                return;
            }
        }
    }
    /// <summary>
    /// Holds one parameter name and its value as parsed from the aggregated query string.
    /// </summary>
    public class ParameterValue
    {
        public string Parameter { get; set; }
        public string Value { get; set; }

        public ParameterValue(string parameter, string value)
        {
            Parameter = parameter;
            Value = value;
        }

        /// <summary>
        /// Gives "name: value", for example "Ancho: 50".
        /// </summary>
        public override string ToString()
        {
            return $"{Parameter}: {Value}";
        }
    }
}
