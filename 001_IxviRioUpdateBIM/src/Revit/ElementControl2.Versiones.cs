/*
 * Fills the element-management window for the active Revit document and styles its rows by version
 * status. The per-document entry in App.datosDibujo acts as a cache: if it already holds items
 * they are used directly, otherwise a modal EsperaControl gathers items, version keys, obsolete
 * keys and groups, and the results are stored back before use. InicializarVistaConDatos binds both
 * grids, decides whether the group-update button is offered, and starts an asynchronous
 * ComprobarVersion per eligible row. PintarCeldas picks a row style by building "Version_X" keys
 * and testing them against the obsoletos, versionActualizar and versionActualizarParametros lists.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using IxviRio.UpdateBIM.Revit.Groups;
using CustomGUIs;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.Licensing;
using Infragistics.Windows.Themes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Image = System.Windows.Controls.Image;
using Rectangle = System.Windows.Shapes.Rectangle;
using IxviRio.UpdateBIM.Core.Model;
using static IxviRio.UpdateBIM.Core.Model.Constants;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Lógica de interacción para ElementControl2.xaml
    /// </summary>
    public partial class ElementControl2 : Window
    {
        public void InicializarInfo(UIApplication uiapp)
        {
            WakeUp();
            // Limpiar Variables estáticas
            Variables.ElementosParaEliminarParametros.Clear();
            // These lists live in static Variables, so they are cleared on every initialisation;
            // otherwise entries from an earlier opening of the window would still be there.
            Variables.ElementosParaEliminarParametrosMDN.Clear();
            Variables.TiposExistentesCopiados.Clear();

            // Obtener datos del dibujo actual
            IxviRio.UpdateBIM.Revit.DatosDibujo.Datos datosDibujoActual = App.datosDibujo[App.Document];

            // An empty item list counts as not loaded, so the wait dialog runs again rather than
            // showing an empty grid.
            if (datosDibujoActual.datosActuales != null && datosDibujoActual.datosActuales.Count > 0)
            {
                //ya tenemos los datos, directamente
                InicializarVistaConDatos(uiapp, datosDibujoActual.datosActuales, datosDibujoActual.versionActualizar, datosDibujoActual.obsoletos, datosDibujoActual.groups, datosDibujoActual.yaProcesadas);
            }
            else
            {
                if (datosDibujoActual.yaProcesadas == null)
                {
                    // EsperaControl receives this dictionary, and the same dictionary is cached
                    // again after the dialog, so it must not be null.
                    datosDibujoActual.yaProcesadas = new Dictionary<string, bool>();
                }

                EsperaControl esperaControl = new EsperaControl(document, datosDibujoActual.yaProcesadas);

                esperaControl.Owner = this;
                esperaControl.Width = Width;
                esperaControl.Height = Height;

                // The dialog is a half-transparent overlay the same size as this window, and it
                // owns the window.
                esperaControl.Opacity = 0.5;
                esperaControl.AllowsTransparency = true;

                Mouse.OverrideCursor = Cursors.Wait;
                // Results are cached and the view is built only when the dialog returns true. On
                // any other result nothing is stored, so the next call shows the dialog again.
                if (esperaControl.ShowDialog() == true)
                {
                    datosDibujoActual.datosActuales = esperaControl.items;
                    datosDibujoActual.versionActualizar = esperaControl.versionActualizar;
                    datosDibujoActual.obsoletos = esperaControl.obsoletos;
                    datosDibujoActual.groups = esperaControl.groups;
                    datosDibujoActual.yaProcesadas = esperaControl.yaProcesadas;
                    InicializarVistaConDatos(uiapp, esperaControl.items, esperaControl.versionActualizar, esperaControl.obsoletos, esperaControl.groups, esperaControl.yaProcesadas);
                }
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void InicializarVistaConDatos(UIApplication uiapp, List<ManageItems> items, List<string> versionActualizar, List<string> obsoletos, List<GroupUpdate> groups, Dictionary<string, bool> yaProcesadas)
        {
            MakeRequest(RequestId.LimpiarParametrosTyposDuplicados);

            manageItems = items;

            if (groups != null && groups.Count > 0)
            {
                // The button starts hidden and disabled. It ends up visible and enabled only if
                // some group has actualizar set, Variables.IsUpdateGroup is false and
                // App._esAutorizado is true.
                btnActualizarGrupos.Visibility = Visibility.Hidden;
                btnActualizarGrupos.IsEnabled = false;
                foreach (GroupUpdate gr in groups)
                {
                    if (gr.actualizar)
                    {
                        if (Variables.IsUpdateGroup == false)
                        {
                            btnActualizarGrupos.Visibility = Visibility.Visible;
                            if (App._esAutorizado)
                            {
                                btnActualizarGrupos.Visibility = Visibility.Visible;
                                btnActualizarGrupos.IsEnabled = true;
                            }
                            else
                            {
                                btnActualizarGrupos.Visibility = Visibility.Hidden;
                                btnActualizarGrupos.IsEnabled = false;
                            }
                        }
                        // The loop stops at the first group that needs updating, whatever the
                        // inner checks decided, so later groups never change the button state.
                        break;
                    }
                }
            }

            // This list is reset on each initialisation; PintarCeldas adds versions to it.
            versionNormal = new List<string>();//version que ya no aparece en el rojo (de actualizar)
            // The second OrderBy becomes the primary key, and LINQ ordering is stable. Rows
            // therefore sort by Family, then by Type within a family:
            // ("B","T1"),("A","T2"),("A","T1") becomes A/T1, A/T2, B/T1.
            grdArchivos.DataSource = manageItems.OrderBy(elem => elem.Type).OrderBy(elem => elem.Family);

            grdArchivos2.DataSource = new List<ManageItems>();
            if (manageItems.Count > 0)
            {
                // The second grid shows only the first item, or stays empty when there are no
                // items.
                grdArchivos2.DataSource = new List<ManageItems>() { manageItems.FirstOrDefault() };
            }

            expandAllWithNoChild(grdArchivos);

            resetearMedidasGrid();

            cargarComboFabricantes();

            ComprobarVersiones(uiapp);


        }

        private void ComprobarVersiones(UIApplication uiapp)
        {
            // The scheduler is captured from the calling thread's context, so this method has to
            // run on the UI thread. The continuation scheduled on it is empty.
            var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            foreach (var record in grdArchivos.Records)
            {
                var dr = (DataRecord)record;
                // Only rows with a non-empty IdManufacturer are checked.
                if (dr.Cells["IdManufacturer"] != null && dr.Cells["IdManufacturer"].Value != null && !string.IsNullOrEmpty(dr.Cells["IdManufacturer"].Value.ToString()))
                {
                    int idElemento = 0;
                    var elements = dr.Cells["Elements"].Value as List<Element>;
                    if (elements != null && elements.Count > 0)
                    {
                        // Only the first element's id is used. An invalid (deleted) element leaves
                        // the id at 0, and the row is skipped.
                        if (elements.First().IsValidObject)
                        {
                            idElemento = elements.First().Id.IntegerValue;
                        }
                    }

                    if (idElemento != 0)
                    {
                        // Each check is started without being awaited. The lambda begins on a
                        // thread-pool thread, and each iteration captures its own record.
                        var task = Task.Run(async () => {
                            await ComprobarVersion(uiapp, dr, idElemento);
                        }).ContinueWith(previous =>
                        {
                        }, scheduler);
                    }
                }
            }
        }

        private void PintarCeldas(DataRecord dr)
        {
            // The cells are addressed partly by position (8 and 2) and partly by name, so this
            // depends on the grid's column order.
            if (dr.Cells[8] != null && dr.Cells[8].Value != null)
            {
                Style estilo = null;
                // The order of the tests sets precedence: obsolete beats needs-update. For
                // example, Version "3" and cell 2 "Door" give the key "3_Door".
                if (obsoletos.Contains(dr.Cells["Version"].Value.ToString() + "_" + dr.Cells[2].Value.ToString()))
                {
                    estilo = Resources["colorObsoleto"] as Style;
                }
                else if (versionActualizar.Contains(dr.Cells["Version"].Value.ToString() + "_" + dr.Cells[2].Value.ToString()))
                {
                    estilo = Resources["colorActualizar"] as Style;
                }
                else if (versionActualizar.Contains(dr.Cells["Version"].Value.ToString() + "_IxviRioGROUP"))
                {
                    estilo = Resources["colorActualizar"] as Style;
                }
               else if (versionActualizarParametros.Contains(dr.Cells["Version"].Value.ToString() + "_" + dr.Cells["Type"].Value.ToString()))
                {
                    estilo = Resources["colorActualizar"] as Style;
                }
                else if (dr.Cells["Version"].Value.ToString().ToUpper() != "NONUBE")
                {
                    if (!versionNormal.Contains(dr.Cells["Version"].Value.ToString() + "_" + dr.Cells[2].Value.ToString()))
                    {
                        versionNormal.Add(dr.Cells["Version"].Value.ToString());
                    }
                    estilo = Resources["color"] as Style;
                }

                if (estilo == null)
                {
                    estilo = Resources["Nocolor"] as Style;
                }

                // The loop starts at index 1, so the first cell keeps its style. Only cells that
                // have a presenter and a value are restyled.
                for (int a = 1; a < dr.Cells.Count; a++)
                {
                    CellValuePresenter c = CellValuePresenter.FromCell(dr.Cells[a]);
                    if (c != null && c.Value != null && estilo != null)
                    {
                        c.Style = estilo;
                    }
                }
            }
        }
        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            // The cursor is set on the whole window, so the matching leave handler restores the
            // arrow.
            this.Cursor = Cursors.Hand;
        }

        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }
    }
}
