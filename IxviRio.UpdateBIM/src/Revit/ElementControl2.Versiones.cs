/*
 * Fills this window's family grid with managed items. It then checks the version of each item that
 * has a manufacturer in the background, and colours that row when its check returns.
 * InicializarVistaConDatos sets up the grids, the group-update button and the manufacturer combo,
 * and calls ComprobarVersiones last. Each check runs on the thread pool, and its continuation
 * calls PintarCeldas on the UI thread. PintarCeldas picks a row style from the obsoletos,
 * versionActualizar and versionActualizarParametros lists, and records plain versions in
 * versionNormal.
 */
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Revit.Groups;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Microsoft.Win32;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Web.UI.WebControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Lógica de interacción para ElementControl.xaml
    /// </summary>
    public partial class ElementControl2 : Window
    {
        private void InicializarVistaConDatos(UIApplication uiapp, List<ManageItems> items, List<string> versionActualizar, List<string> obsoletos, List<GroupUpdate> groups, Dictionary<string, bool> yaProcesadas)
        {
            MakeRequest(RequestId.LimpiarParametrosTyposDuplicados);

            manageItems = items;
            if (groups != null && groups.Count > 0)
            {
                // The button starts hidden and disabled. It becomes visible only when some group
                // is marked for update while Variables.IsUpdateGroup is false, and enabled only
                // when App._esAutorizado is true. The loop stops at the first such group. When
                // groups is null or empty, the button keeps its current state.
                btnActualizarGrupos.Visibility = Visibility.Collapsed;
                btnActualizarGrupos.IsEnabled = false;
                foreach (GroupUpdate r in groups)
                {
                    if (r.actualizar && Variables.IsUpdateGroup == false)
                    {
                        btnActualizarGrupos.Visibility = Visibility.Visible;
                        if (App._esAutorizado)
                        {
                            btnActualizarGrupos.Visibility = Visibility.Visible;
                            btnActualizarGrupos.IsEnabled = true;
                            break;
                        }
                        else
                        {
                            btnActualizarGrupos.Visibility = Visibility.Collapsed;
                            btnActualizarGrupos.IsEnabled = false;
                        break;
                        }
                    }
                }
            }

            // Reset here so that PintarCeldas starts this load from an empty list.
            versionNormal = new List<string>();

            // OrderBy is stable, so the second call sorts by Family and keeps Type order as the
            // tie-breaker within each family.
            grdArchivos.DataSource = manageItems.OrderBy(elem => elem.Type).OrderBy(elem => elem.Family);

            // The second grid shows only the first item, or stays empty when there are no items.
            grdArchivos2.DataSource = new List<ManageItems>();

            if (manageItems.Count > 0)
            {
                grdArchivos2.DataSource = new List<ManageItems> { manageItems.FirstOrDefault() };
            }
            
            expandAllWithNoChild(grdArchivos);
            resetearMedidasGrid();
            cargarComboFabricantes();

            // Called after the grid is filled and expanded, because it walks grdArchivos.Records.
            ComprobarVersiones(uiapp);
        }

        private void ComprobarVersiones(UIApplication uiapp)
        {
            // Captured here on the UI thread, so the continuations that restyle cells run back on
            // it rather than on the thread pool.
            TaskScheduler ui = TaskScheduler.FromCurrentSynchronizationContext();
            foreach (DataRecord dr in this.grdArchivos.Records)
            {
                // Only records with a non-empty manufacturer id are checked.
                if (dr.Cells["IdManufacturer"] != null && dr.Cells["IdManufacturer"].Value != null && !String.IsNullOrEmpty(dr.Cells["IdManufacturer"].Value.ToString()))
                {
                    List<Element> elementos = dr.Cells["Elements"].Value as List<Element>;
                    // idElemento stays 0 when the record has no elements or its first element is
                    // no longer valid. Such rows are skipped and never repainted.
                    int idElemento = 0;
                    if (elementos != null)
                    {
                        if (elementos.Any() == true)
                        {
                            if (elementos.First().IsValidObject)
                            {
                                idElemento = elementos.First().Id.IntegerValue;
                            }
                        }
                    }

                    if (idElemento != 0)
                    {
                        // Checks are started without waiting, so several can run at once and rows
                        // are painted in the order they finish. The continuation runs even if the
                        // check faulted.
                        Task.Run(async () =>
                        {
                            await comprobarVersion(uiapp, dr.Cells["Version"].Value.ToString(), (bool)dr.Cells["IsGroup"].Value, dr.Cells["Type"].Value.ToString(), idElemento, (bool)dr.Cells["ActualizarParametros"].Value);
                        }).ContinueWith(x =>
                        {
                            PintarCeldas(dr);
                        }, ui);
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is styled unless cell 8 holds a value. The lookup key joins the version to cell
        /// 2's value, so version "3" and "Door" give "3_Door". Obsolete wins over update, then
        /// comes the group-wide "_IxviRioGROUP" key, then the version joined to Type in
        /// versionActualizarParametros.
        /// </summary>
        private void PintarCeldas(DataRecord dr)
        {
            if (dr.Cells[8] != null && dr.Cells[8].Value != null)
            {
                System.Windows.Style backColor = null;
                if (obsoletos.Contains(dr.Cells["Version"].Value.ToString()+"_"+ dr.Cells[2].Value.ToString()))
                {
                    backColor = this.Resources["colorObsoleto"] as System.Windows.Style;
                }
                else if (versionActualizar.Contains(dr.Cells["Version"].Value.ToString() + "_" + dr.Cells[2].Value.ToString()))
                {
                    backColor = this.Resources["colorActualizar"] as System.Windows.Style;
                }
                else if (versionActualizar.Contains(dr.Cells["Version"].Value.ToString() + "_IxviRioGROUP"))
                {
                    backColor = this.Resources["colorActualizar"] as System.Windows.Style;
                }
                else if (versionActualizarParametros.Contains(dr.Cells["Version"].Value.ToString() + "_" + dr.Cells["Type"].Value.ToString()))
                {
                    backColor = this.Resources["colorActualizar"] as System.Windows.Style;
                }
                else
                {
                    // The comparison ignores case, so "NoNube" also gets no colour here and falls
                    // through to "Nocolor". All other versions get "color".
                    if (dr.Cells["Version"].Value.ToString().ToUpper() != "NONUBE")
                    {
                        if (! versionNormal.Contains(dr.Cells["Version"].Value.ToString()+"_"+ dr.Cells[2].Value.ToString())) 
                        {
                            versionNormal.Add(dr.Cells["Version"].Value.ToString());
                        }
                        backColor = this.Resources["color"] as System.Windows.Style;
                    }
                }

                if (backColor == null)
                {
                    backColor = this.Resources["Nocolor"] as System.Windows.Style;
                }

                // The loop starts at 1, so the first cell keeps its own style. Cells with no
                // presenter or no value are left as they are.
                for (int i = 1; i < dr.Cells.Count; i++)
                {
                    CellValuePresenter c = CellValuePresenter.FromCell(dr.Cells[i]);

                    if (c != null && c.Value != null && backColor != null)
                    {
                        c.Style = backColor;
                    }
                }

            }
        }

        /// <summary>
        /// Shows a hand cursor while the pointer is over an image. Image_MouseLeave puts the arrow
        /// back.
        /// </summary>
        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

    }
}
