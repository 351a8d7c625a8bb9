/*
 * Window logic for the family content manager that reacts to external triggers and to buttons in
 * the window. Reload and ReloadCargaDirecta refresh the window after a load, and ChangeForm
 * switches the window between modes. The button handlers cover bulk folder upload, publishing,
 * resetting the view and toggling favourites. The bulk upload and Reload's re-review path fill the
 * shared fields manageFamilyItemComunicacion, manageFamilyClassComunicacion and cargaDirecta, then
 * call MakeRequest(RequestId.GetProjectInfo). Every path starts from the manufacturer chosen in
 * cmbFabricante, and that choice only counts when its runtime type is exactly ManageManufacturer.
 * The refresh paths end with WakeUp.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Controls.Editors;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Auth.Wordpress;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using IxviRio.UpdateBIM.Core;
using Autodesk.Revit.UI;
using Infragistics.Controls.Menus;
using Infragistics.Collections;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Revit.ContentManager;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using System.Net.Http;
using IxviRio.UpdateBIM.Core.Model.DocumentVersions;
using Infragistics.Windows.Selection;

namespace IxviRio.UpdateBIM.Revit
{
    public partial class GestorContenido : Window
    {
        #region Cargas de Componentes desde programa externo (DLL, Aplicacion, etc)

        /// <summary>
        /// Runs when an external caller hands over a family item. In manager mode it opens
        /// DetalleGestor for the selected manufacturer, and then either restarts the request cycle
        /// or refreshes the item grid. The recargar flag and the communication item are reset
        /// first, so a skipped dialog never leaves values from an earlier run.
        /// </summary>
        internal void Reload(ManageFamilyItem infoProyecto)
        {
            // Cleared on entry; only the reRevisar branch below sets it back to true.
            recargar = false;
            manageFamilyItemComunicacion = new ManageFamilyItem();

            // Outside manager mode nothing is shown, but WakeUp at the end still runs.
            if (gestor)
            {
                if (cmbFabricante.SelectedItem != null)
                {
                    Type tComboRow = cmbFabricante.SelectedItem.GetType();

                    // An exact type match is needed, so a subclass of ManageManufacturer or any
                    // other combo entry is ignored.
                    if (tComboRow == typeof(ManageManufacturer))
                    {
                        ManageManufacturer manageManufacturer = cmbFabricante.SelectedItem as ManageManufacturer;

                        // A new item (IdItem empty) needs an active node in treeNiveles to hang
                        // from. An existing item (IdItem set) goes ahead with or without one.
                        if (((treeNiveles.ActiveDataItem != null) && (infoProyecto.IdItem == Guid.Empty)) || (infoProyecto.IdItem != Guid.Empty))
                        {
                            // Stays true unless controlDocumentVersionTiposParametros is evaluated
                            // and reports a mismatch.
                            bool isOk = true;
                            // Short-circuit order: a new item skips every check. An existing item
                            // passes when IsUnicaVersion returns true and its out value resultado
                            // is also true. Only otherwise is the type and parameter comparison
                            // run, and it blocks only when the user declines a prompt. In the
                            // first two cases isOk keeps its initial true.
                            if ((infoProyecto.IdItem == Guid.Empty) || (DocumentVersionsController.IsUnicaVersion(out bool resultado, infoProyecto.IdItem, infoProyecto.VersionRevit) && resultado)
                                || controlDocumentVersionTiposParametros(infoProyecto, out isOk))
                            {
                                // isOk is passed on, so the dialog is told whether this upload's
                                // types and parameters matched the ones already stored.
                                DetalleGestor dlgGestor = new DetalleGestor("item", uiapp, manageManufacturer, manageFamilyClassComunicacion, infoProyecto, isOk);

                                dlgGestor.Owner = this;
                                if (dlgGestor.ShowDialog() == true)
                                {
                                    // reRevisar asks for the item to be inspected again. The
                                    // dialog's item becomes the new communication item and the
                                    // request cycle starts over as a non-direct load with no
                                    // target class.
                                    if (dlgGestor.reRevisar)
                                    {
                                        //Hay que iniciar de nuevo el comunicador.
                                        this.manageFamilyItemComunicacion = dlgGestor.ManageFamilyItem;
                                        this.manageFamilyItemComunicacion.DocumentRuta = dlgGestor.ManageFamilyItem.DocumentRuta;

                                        this.manageFamilyClassComunicacion = null;
                                        cargaDirecta = false;
                                        // Marks this request as a reload, unlike the bulk upload,
                                        // which sets cargaDirecta instead.
                                        this.recargar = true;

                                        MakeRequest(RequestId.GetProjectInfo);
                                    }
                                    else
                                    {
                                        // The item id returned by the dialog is passed to
                                        // cargarItems after it saves, together with an empty
                                        // second Guid.
                                        cargarItems(manageManufacturer, dlgGestor.ManageFamilyItem.IdItem, Guid.Empty);
                                        EditCantidadMB(manageManufacturer, true);

                                        numeroObjetosVista();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            WakeUp();
        }

        /// <summary>
        /// Compares the uploaded version's types and parameters with those stored for the same
        /// item. It returns false only when the user answers no to a warning. Otherwise it returns
        /// true, and isOk tells whether everything matched. Each mismatch asks once and then stops
        /// that particular check.
        /// </summary>
        private bool controlDocumentVersionTiposParametros(ManageFamilyItem infoProyecto, out bool isOk)
        {
            bool isUnica = true;
            isOk = true;

            bool existsTxt = false;
            // When a stored txt exists for the item, its type names from UtilsCM.ObtenerTiposdeTxt
            // are the reference list instead of the stored type rows.
            existsTxt = ContentManager.QueryDB.ExisteTxt(infoProyecto.IdItem);
            
            List<string> listtipos = new List<string>();
            if (existsTxt)
            {
                listtipos = UtilsCM.ObtenerTiposdeTxt(infoProyecto);
            }

            // If SelectTipos returns false, the type comparison is skipped entirely. The txt
            // branch lives inside this block as well.
            if (cManageFamilyItem.SelectTipos(out List<ManageFamilyTypes> tiposMg, infoProyecto.IdItem, infoProyecto.IdManufacturer))
            {
                
                List<string> nuevos = tiposMg.Select(t => t.TiposName).ToList();

                // Without a txt, a different type count alone triggers the warning. For example, 3
                // stored types against 2 uploaded ones prompts without comparing names.
                if (!existsTxt)
                {
                    if (infoProyecto.Types.Count != tiposMg.Count)
                    {
                        if (!Mensajes.PreguntarSiNo("La versión que está intentando subir no contiene los mismos tipos que las versiones anteriormente subidas. ¿Desea continuar? \n\n Tenga en cuenta que deberá subir las demás versiones con los mismos tipos que esta.".Idioma()))
                        {
                            return false;
                        }

                        isUnica = false;
                    }
                    else
                    {
                        // With equal counts, each uploaded type name must appear among the stored
                        // names. The first one missing prompts, and the loop stops there.
                        foreach (ManageFamilyTypes tp in infoProyecto.Types)
                        {
                            if (!nuevos.Contains(tp.TiposName))
                            {
                                if (!Mensajes.PreguntarSiNo("La versión que está intentando subir no contiene los mismos tipos que las versiones anteriormente subidas. ¿Desea continuar? \n\n Tenga en cuenta que deberá subir las demás versiones con los mismos tipos que esta.".Idioma()))
                                {
                                    return false;
                                }
                                isUnica = false;
                                break;
                            }
                        }
                    }
                }
                else if(listtipos.Count > 0)
                {
                    foreach (ManageFamilyTypes tp in infoProyecto.Types)
                    {
                        if (!listtipos.Contains(tp.TiposName))
                        {
                            if (!Mensajes.PreguntarSiNo("La versión que está intentando subir no contiene los mismos tipos que las versiones anteriormente subidas. ¿Desea continuar? \n\n Tenga en cuenta que deberá subir las demás versiones con los mismos tipos que esta.".Idioma()))
                            {
                                return false;
                            }
                            isUnica = false;
                            break;
                        }
                    }
                }

            }

            bool parametrosCoinciden = true;

            // Stored parameters are looked up per type Id of the uploaded version and compared
            // with that type's parameters in the file. A type with no stored parameters is skipped.
            foreach (ManageFamilyTypes tp in infoProyecto.Types)
            {
                if (cParameterManufacturer.SelectParameterTipo(out List<ParameterManufacturer> param, infoProyecto.IdManufacturer, tp.IdTipos))
                {
                    // A type whose parametros is null gives an empty name list. Every stored
                    // parameter then counts as missing, so the prompt appears for that type.
                    List<string> ear = tp.parametros?.Select(t => t.parameter_name).ToList() ?? new List<string>();

                    foreach (ParameterManufacturer par in param)
                    {
                        // The break leaves only this type's parameter loop. Later types are still
                        // checked, so the user can be asked again for each type that mismatches,
                        // and a no at any prompt returns false.
                        if (!ear.Contains(par.Name))
                        {
                            if (!Mensajes.PreguntarSiNo("La versión que está intentando subir no contiene los mismos parámetros que las versiones anteriormente subidas. ¿Desea continuar igualmente? \n\n Tenga en cuenta que deberá subir las demás versiones con los mismos tipos que esta.".Idioma()))
                            {
                                return false;
                            }
                            parametrosCoinciden = false;
                            break;
                        }
                    }
                }                
                
            }

            // Both flags start true and only flip after a prompt the user accepted. Reaching this
            // line therefore means the upload goes on, and isOk reports whether it was a clean
            // match.
            isOk = isUnica && parametrosCoinciden;
            return true;
        }

        /// <summary>
        /// Refreshes the window after a direct folder load. It rebuilds the level tree with the
        /// current class and the Guid list that IsExpanded returns for the current nodes. It then
        /// reloads the manufacturer's items with no item pre-selected and refreshes counts, visible
        /// objects and grid width.
        /// </summary>
        internal void ReloadCargaDirecta()
        {
            if (gestor)
            {
                if (cmbFabricante.SelectedItem != null)
                {
                    Type tComboRow = cmbFabricante.SelectedItem.GetType();

                    if (tComboRow == typeof(ManageManufacturer))
                    {
                        ManageManufacturer manageManufacturer = cmbFabricante.SelectedItem as ManageManufacturer;

                        ManageFamilyClass classManage = GetClassFromNivel(manageManufacturer.Id);

                        // IsExpanded starts from an empty list, and its result is handed to
                        // CargarArbolNiveles so the rebuilt tree can use it.
                        var nodesExpandidos = IsExpanded(treeNiveles.Nodes, new List<Guid>());

                        CargarArbolNiveles(manageManufacturer.Id.ToString(), classManage.Id, nodesExpandidos);

                        cargarItems(manageManufacturer, Guid.Empty, Guid.Empty);
                        EditCantidadMB(manageManufacturer, true);

                        numeroObjetosVista();

                        SetGridWidth(grdArchivos);
                    }
                }
            }

            WakeUp();
        }

        /// <summary>
        /// Switches the window mode given by gestor and keeps the context needed to restore the
        /// view. That context is the selected item id with mantenerSeleccioin set, and the active
        /// level's Id in idClase. The type grid and selection are then cleared and the manufacturer
        /// combo is reloaded. ChangeFormGestor is called last, after WakeUp.
        /// </summary>
        internal void ChangeForm(bool gestor)
        {
            this.gestor = gestor;

            ManageFamilyItem itemSeleccionado = new ManageFamilyItem();
            if (grdArchivos.SelectedDataItem != null)
            {
                itemSeleccionado = grdArchivos.SelectedDataItem as ManageFamilyItem;

                idItem = itemSeleccionado.IdItem;
                mantenerSeleccioin = true;
            }

            //Guardamos las clases seleccionadas si es que hay
            if (treeNiveles.ActiveNode != null)
            {
                // Any pending edit on the active tree node is ended first, with true passed to
                // ExitEditMode. Only then is its Data read.
                if (treeNiveles.ActiveNode.IsEditing)
                {
                    treeNiveles.ExitEditMode(true);
                }

                if (treeNiveles.ActiveNode != null)
                {
                    // Only a node whose data is exactly a Nivel updates idClase. Otherwise the
                    // previous idClase stays.
                    if (treeNiveles.ActiveNode.Data.GetType() == typeof(Nivel))
                    {
                        Nivel nivel = treeNiveles.ActiveNode.Data as Nivel;
                        idClase = nivel.Id;
                    }
                }
            }


            //Limpiamos los items y tipos
            grdTipos.DataSource = null;
            grdArchivos.SelectedItems.Records.Clear();


            if (cmbFabricante.SelectedItem != null)
            {
                ManageManufacturer manageManufacturer = cmbFabricante.SelectedItem as ManageManufacturer;

                // The combo is reloaded with the current manufacturer's Id so that entry can be
                // picked again. It is then read back and compared.
                cargarComboFabricante(manageManufacturer.Id, true);

                if (cmbFabricante.SelectedItem != null)
                {
                    ManageManufacturer manageManufacturerNuevo = cmbFabricante.SelectedItem as ManageManufacturer;
                    // When the reloaded combo ends on a different manufacturer, the remembered
                    // IdItem on itemSeleccionado is cleared.
                    if (manageManufacturerNuevo.Id != manageManufacturer.Id)
                    {
                        itemSeleccionado.IdItem = Guid.Empty;
                    }
                }

                numeroObjetosVista();
            }
            else
            {
                // With no manufacturer chosen, the combo is reloaded with Guid.Empty.
                cargarComboFabricante(Guid.Empty, true);
            }

            WakeUp();

            ChangeFormGestor(gestor);
        }

        #endregion

        #region Eventos Formulario
        /// <summary>
        /// Resizes the manufacturer drop-down against grdPrincipal each time it opens.
        /// </summary>
        private void cmbFabricante_DropDownOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            EditarTamanoCombo(cmbFabricante, grdPrincipal);
        }
        /// <summary>
        /// Bulk upload of a folder tree of .rfa/.rvt files for the selected manufacturer. It scans
        /// the chosen folder and refuses name clashes whose content differs. It shows the counts,
        /// and after an OK it starts the request cycle as a direct load. The communication item is
        /// recreated with empty Types and Materials lists each time the button is clicked.
        /// </summary>
        private void btnCargaDirecta_Click(object sender, RoutedEventArgs e)
        {
            manageFamilyItemComunicacion = new ManageFamilyItem();
            manageFamilyItemComunicacion.Types = new List<ManageFamilyTypes>();
            manageFamilyItemComunicacion.Materials = new List<ManageFamilyTypes>();

            if (cmbFabricante.SelectedItem != null)
            {
                Type tComboRow = cmbFabricante.SelectedItem.GetType();

                if (tComboRow == typeof(ManageManufacturer))
                {
                    ManageManufacturer manageManufacturer = cmbFabricante.SelectedItem as ManageManufacturer;

                    if (manageManufacturer != null)
                    {
                        System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

                        // The dialog starts in a per-manufacturer folder under
                        // Conexiones.FamilyFolder, which is created when missing. This means the
                        // existence check below passes in the normal case.
                        string folder = Conexiones.FamilyFolder + "\\" + manageManufacturer.Name;

                        if (!System.IO.Directory.Exists(folder))
                        {
                            System.IO.Directory.CreateDirectory(folder);
                        }

                        ManageFamilyClass classManage = GetClassFromNivel(manageManufacturer.Id);

                        // A class object with an empty Id stops the upload with an error. A null
                        // class is allowed through, and the confirmation text then names no
                        // directory.
                        if ((classManage != null) && (classManage.Id == Guid.Empty))
                        {
                            Mensajes.MostrarError("No se ha seleccionado el directorio donde situar las familias".Idioma());
                            return;
                        }

                        if (!String.IsNullOrEmpty(folder)
                            && System.IO.Directory.Exists(folder))
                        {

                            dialog.SelectedPath = folder;
                            dialog.Description = "Selecciona la carpeta de archivos a cargar".Idioma();

                            // Both OK and a non-empty path are required before any scanning
                            // starts.
                            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && dialog.SelectedPath.Length > 0)
                            {
                                //tomamos el path del archivo que informemos en el dialog
                                int cantRFA = 0;
                                int cantRVT = 0;
                                int cantBAK = 0;

                                int subCarpetas = 0;

                                int cantReadOnly = 0;

                                // Returns file name → list of MD5 hashes, one entry per occurrence
                                // anywhere under the chosen folder. The ref counters are filled in
                                // the same walk.
                                Dictionary<string, List<string>> archivosMd5 = analizarCargaCarpeta(
                                            dialog.SelectedPath.ToString(),
                                            ref cantRFA,
                                            ref cantRVT,
                                            ref subCarpetas,
                                            ref cantBAK,
                                            ref cantReadOnly);

                                //Nos aseguramos de que todos los archivos que se cargan no tengan MD5 diferentes, es decir que no haya archivos con el mismo nombre pero distinto contenido analizando md5.

                                List<string> haveMd5 = new List<string>();

                                //Revisamos que el md5 de los elementos sea igual.
                                foreach (string key in archivosMd5.Keys)
                                {
                                    // Only names found more than once need checking. Each hash is
                                    // compared with the one before it, and val starts empty so the
                                    // first value is never a mismatch. For hashes [a, a, b] the
                                    // third differs from a, so the name is reported once.
                                    if (archivosMd5[key].Count > 1)
                                    {
                                        List<string> valores = archivosMd5[key];

                                        string val = "";
                                        foreach (string v in valores)
                                        {
                                            if ((val != v) && (val != ""))
                                            {
                                                haveMd5.Add(key);
                                                break;
                                            }
                                            val = v;
                                        }
                                    }
                                }

                                // Any same-named pair with different content blocks the whole
                                // upload. The user gets the list of names and nothing is sent.
                                if (haveMd5.Count > 0)
                                {
                                    string msg = "Se han encontrado los siguientes archivos en diferentes carpetas que no son iguales".Idioma() + ":\n";
                                    foreach (string archivo in haveMd5)
                                    {
                                        msg = msg + "\n" + archivo;
                                    }

                                    msg = msg + "\n\n" + "Por favor, corrija estos errores para poder subir los archivos.".Idioma();

                                    Mensajes.MostrarAviso(msg);

                                    return;
                                }

                                // Backup copies are not counted in cantRFA/cantRVT. A folder
                                // holding only backups therefore ends here as well.
                                if (cantRFA == 0 && cantRVT == 0)
                                {
                                    Mensajes.MostrarInfo("No existen archivos .rfa ni .rvt en el directorio seleccionado.".Idioma());
                                }
                                else
                                {
                                    //definimos el proyecto 
                                    manageFamilyItemComunicacion.IdManufacturer = manageManufacturer.Id;
                                    manageFamilyItemComunicacion.DocumentRuta = dialog.SelectedPath.ToString();

                                    string msgPrincipal = string.Empty;


                                    // Backups found are reported first, then the insert summary.
                                    // Idioma() is applied to the template while it still holds
                                    // {0}, {1} and {2}, and the counts are substituted afterwards.
                                    // For example, 2 backups, 5 rfa, 1 rvt and 3 subfolders give a
                                    // discard line for 2, then "Va a insertar 5 archivos .rfa y 1
                                    // archivos .rvt repartidos en 3 subcarpetas".
                                    if (cantBAK > 0)
                                    {
                                        msgPrincipal = "Se han descartado".Idioma() + " " + cantBAK.ToString() + " Familias que son Copias de Seguridad".Idioma() + System.Environment.NewLine + System.Environment.NewLine;

                                        msgPrincipal = msgPrincipal +
                                                "Va a insertar {0} archivos .rfa y {1} archivos .rvt repartidos en {2} subcarpetas".Idioma().Replace("{0}", cantRFA.ToString())
                                                                                                .Replace("{1}", cantRVT.ToString())
                                                                                                .Replace("{2}", subCarpetas.ToString());
                                    }
                                    else
                                    {
                                        msgPrincipal = "Va a insertar {0} archivos .rfa y {1} archivos .rvt repartidos en {2} subcarpetas".Idioma().Replace("{0}", cantRFA.ToString())
                                                                                                .Replace("{1}", cantRVT.ToString())
                                                                                                .Replace("{2}", subCarpetas.ToString());
                                    }

                                    if (classManage != null && classManage.Id != Guid.Empty)
                                    {
                                        msgPrincipal = msgPrincipal + " dentro del directorio ".Idioma() + classManage.Name;
                                    }

                                    msgPrincipal = msgPrincipal + ".\n\n" + "Este proceso puede tardar varios minutos durante los cuales no podrá usar REVIT. Desea continuar?".Idioma();

                                    // The target class and cargaDirecta are stored before the
                                    // question is asked, so they are already set when the user
                                    // cancels. The reRevisar path in Reload sets them the other
                                    // way, with the class null and cargaDirecta false.
                                    manageFamilyClassComunicacion = classManage;
                                    cargaDirecta = true;

                                    if (Mensajes.PreguntarOKCancel(msgPrincipal))
                                    {
                                        MakeRequest(RequestId.GetProjectInfo);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks a folder and all its subfolders depth-first, using one dictionary shared through
        /// the recursion. The top call passes null, which creates the dictionary. Every file
        /// counted, at any depth, gets its MD5 appended under its bare file name. Identical names
        /// in different folders therefore land in one list, which is how the caller spots clashes.
        /// </summary>
        private Dictionary<string, List<string>> analizarCargaCarpeta(
                        string ruta,
                        ref int cantRFA,
                        ref int cantRVT,
                        ref int subCarpetas,
                        ref int cantBAK,
                        ref int cantReadOnly,
                        Dictionary<string, List<string>> archivosMd5 = null)
        {
            if (archivosMd5 is null)
            {
                archivosMd5 = new Dictionary<string, List<string>>();
            }

            string[] fileEntries1 = System.IO.Directory.GetFiles(ruta);
            if (fileEntries1.Length > 0)
            {
                foreach (string file in fileEntries1)
                {
                    // The extension test is case-insensitive through ToUpper, so .rfa, .RFA and
                    // .Rfa all qualify. Any other file is ignored without being counted.
                    if (Path.GetExtension(file).ToUpper() == ".RFA" || Path.GetExtension(file).ToUpper() == ".RVT")
                    {
                        string nombre = Path.GetFileNameWithoutExtension(file);
                        string extension = Path.GetExtension(file);
                        string carpeta = Path.GetDirectoryName(file);

                        bool isBak = false;
                        // A name counts as a backup when the text after its first dot is exactly
                        // four characters long. For example, "Puerta.0001" has its dot at index 6,
                        // and 11 - 6 - 1 = 4, so it counts. "Puerta.v2" gives 2 and does not
                        // count. Backups get no hash and no rfa/rvt count.
                        if (nombre.Contains('.'))
                        {
                            int indexPunto = nombre.IndexOf('.');
                            if (nombre.Length - indexPunto - 1 == 4)
                            {
                                isBak = true;
                                cantBAK = cantBAK + 1;
                            }
                        }


                        if (!isBak)
                        {
                            // The key keeps the extension, so "X.rfa" and "X.rvt" are tracked
                            // separately.
                            string nombreArchivo = Path.GetFileName(file);

                            //Almacenamos md5
                            if (!archivosMd5.ContainsKey(nombreArchivo))
                            {
                                archivosMd5.Add(nombreArchivo, new List<string>());
                            }

                            string md5 = AppCore.CalculateMD5(file);

                            archivosMd5[nombreArchivo].Add(md5);

                            //Sumamos
                            if (file.ToUpper().EndsWith(".RFA"))
                            {
                                cantRFA = cantRFA + 1;
                            }
                            else if (file.ToUpper().EndsWith(".RVT"))
                            {
                                cantRVT = cantRVT + 1;
                            }
                        }
                    }
                }
            }

            string[] dirEntries1 = System.IO.Directory.GetDirectories(ruta);
            if (dirEntries1.Length > 0)
            {
                foreach (string fichero in dirEntries1)
                {
                    // Counted once for every directory at every depth, not just the top level. A
                    // root holding A, where A holds B, gives 2.
                    subCarpetas = subCarpetas + 1;

                    analizarCargaCarpeta(fichero, ref cantRFA, ref cantRVT, ref subCarpetas, ref cantBAK, ref cantReadOnly, archivosMd5);
                }
            }

            return archivosMd5;
        }

        /// <summary>
        /// Publishes either the single selected family or, with nothing selected, all families of
        /// the manufacturer. The grid is then reloaded. A selection of two or more records does
        /// nothing.
        /// </summary>
        private void btnPublicar_Click(object sender, RoutedEventArgs e)
        {
            if (cmbFabricante.SelectedItem != null)
            {
                Type tComboRow = cmbFabricante.SelectedItem.GetType();

                if (tComboRow == typeof(ManageManufacturer))
                {
                    ManageManufacturer manageManufacturer = cmbFabricante.SelectedItem as ManageManufacturer;

                    if (grdArchivos.SelectedItems.Count() == 1)
                    {
                        DataRecord dr = grdArchivos.SelectedItems.Records[0] as DataRecord;

                        // The record is read by cell position: cell 6 gives the family name for
                        // the prompt, and cell 1 gives the Guid to publish. Reordering the grid's
                        // fields changes what these read.
                        if (Mensajes.PreguntarOKCancel("Desea publicar la familia {0}".Idioma().Replace("{0}", dr.Cells[6].Value.ToString())))
                        {
                            Guid idItem = (Guid)dr.Cells[1].Value;

                            // After a single publish, the list is reloaded with this item's id.
                            // The bulk branch below reloads with Guid.Empty.
                            if (cManageFamilyItem.Publicar(idItem))
                            {
                                //Cargar lista
                                cargarItems(manageManufacturer, idItem, Guid.Empty);
                            }
                        }
                    }
                    else if (grdArchivos.SelectedItems.Count() == 0)
                    {
                        if (Mensajes.PreguntarOKCancel("Desea publicar todas las familias del fabricante {0}".Idioma().Replace("{0}", manageManufacturer.Name)))
                        {
                            if (cManageFamilyItem.PublicarMasivo(manageManufacturer.Id))
                            {
                                //Cargar lista
                                cargarItems(manageManufacturer, Guid.Empty, Guid.Empty);
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Resets the view. A non-empty text filter is cleared and filtoTxt is run again; parameter
        /// selections and the filter for texts are reset, and then the grid scrolls to the top and
        /// is resized. The extra info panel is closed last.
        /// </summary>
        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            if (txtFiltro.Value is not null && !String.IsNullOrEmpty(txtFiltro.Value.ToString()))
            {
                txtFiltro.Value = null;
                filtoTxt();
            }

            borrarParametrosSeleccionados();

            limpiarFiltro(texts, true);

            grdArchivos.ScrollInfo.SetVerticalOffset(0);

            SetGridWidth(grdArchivos);

            cerrarMasInfoFamilia();
        }
        /// <summary>
        /// Handles the star buttons inside grid rows. The button's Name picks the action:
        /// btnButtonNonFavourite adds the family to the user's favourites and btnButtonFavourite
        /// removes it. The row's item is selected first so the grid follows the clicked row.
        /// </summary>
        private void btnButton_Click(object sender, RoutedEventArgs e)
        {
            // Exact type checks are used here, so a subclass of Button or DataRecord is not
            // handled.
            if (sender.GetType() == typeof(System.Windows.Controls.Button))
            {
                System.Windows.Controls.Button button = sender as System.Windows.Controls.Button;

                if (button is not null)
                {
                    if (button.DataContext != null && button.DataContext.GetType() == typeof(DataRecord))
                    {
                        DataRecord dataRecord = button.DataContext as DataRecord;

                        if (dataRecord is not null)
                        {
                            if (dataRecord.DataItem.GetType() == typeof(ManageFamilyItem))
                            {
                                ManageFamilyItem manageFamilyItem = dataRecord.DataItem as ManageFamilyItem;

                                this.grdArchivos.SelectedDataItem = manageFamilyItem;
                                if (button.Name == "btnButtonNonFavourite")
                                {
                                    // On a successful insert, the icons swap and the Id joins
                                    // favouriteFamilies at most once. Every entry in
                                    // manageFamilyItems with the same IdItem and ItemName is
                                    // updated too, since the list can hold more than one object
                                    // for the same family.
                                    if (cManageFamilyItem.insertFavouriteItem(User.id, manageFamilyItem.IdItem))
                                    {
                                        manageFamilyItem.VisibilityFavourite = Visibility.Visible;
                                        manageFamilyItem.VisibilityNonFavourite = Visibility.Collapsed;

                                        if (!favouriteFamilies.Contains(manageFamilyItem.IdItem))
                                        {
                                            favouriteFamilies.Add(manageFamilyItem.IdItem);
                                        }
                                        foreach (ManageFamilyItem manageItem in manageFamilyItems)
                                        {
                                            if (manageItem.IdItem == manageFamilyItem.IdItem && manageItem.ItemName == manageFamilyItem.ItemName)
                                            {
                                                manageItem.VisibilityFavourite = Visibility.Visible;
                                                manageItem.VisibilityNonFavourite = Visibility.Collapsed;
                                            }
                                        }
                                    }
                                }
                                else if (button.Name == "btnButtonFavourite")
                                {
                                    // Removes the user/item row from Users_FamilyItem through
                                    // Consultas.BorrarClaveDoble. The icons and favouriteFamilies
                                    // change only when that call returns true.
                                    if (Consultas.BorrarClaveDoble(User.id, manageFamilyItem.IdItem, "Users_FamilyItem", "IdUser", "IdFamilyItem", false))
                                    {
                                        manageFamilyItem.VisibilityFavourite = Visibility.Collapsed;
                                        manageFamilyItem.VisibilityNonFavourite = Visibility.Visible;

                                        if (favouriteFamilies.Contains(manageFamilyItem.IdItem))
                                        {
                                            favouriteFamilies.Remove(manageFamilyItem.IdItem);
                                        }
                                        foreach (ManageFamilyItem manageItem in manageFamilyItems)
                                        {
                                            if (manageItem.IdItem == manageFamilyItem.IdItem && manageItem.ItemName == manageFamilyItem.ItemName)
                                            {
                                                manageItem.VisibilityFavourite = Visibility.Collapsed;
                                                manageItem.VisibilityNonFavourite = Visibility.Visible;
                                            }
                                        }

                                        if (cmbFabricante.SelectedItem != null)
                                        {
                                            Type tComboRow = cmbFabricante.SelectedItem.GetType();

                                            if (tComboRow == typeof(ManageManufacturer))
                                            {
                                                ManageManufacturer manageManufacturer = cmbFabricante.SelectedItem as ManageManufacturer;

                                                // The favourites view is the combo entry with
                                                // Guid.Empty as Id and "Favoritos" as its name key.
                                                // Only in that view does removing a favourite also
                                                // take the row out of the list.
                                                if (manageManufacturer.Id == Guid.Empty && manageManufacturer.Name.GetIdiomaKey() == "Favoritos")
                                                {
                                                    if (dataRecord.DataItem is ManageFamilyItem itemCol)
                                                    {
                                                        // Selection and active item are cleared before rows
                                                        // are removed from the bound list.
                                                        this.grdArchivos.SelectedDataItem = null;
                                                        this.grdArchivos.ActiveDataItem = null;

                                                        List<ManageFamilyItem> toRemove = new List<ManageFamilyItem>();
                                                        foreach (ManageFamilyItem manageItem in manageFamilyItems)
                                                        {
                                                            if (manageItem.IdItem == manageFamilyItem.IdItem && manageItem.ItemName == manageFamilyItem.ItemName)
                                                            {
                                                                toRemove.Add(manageItem);
                                                            }
                                                        }
                                                        if (toRemove.Count > 0)
                                                        {
                                                            // The grid is detached while matching entries are
                                                            // removed and rebound afterwards. Matching uses
                                                            // IdItem together with ItemName, the same rule as
                                                            // the icon updates.
                                                            grdArchivos.DataSource = null;
                                                            foreach (ManageFamilyItem itemRem in toRemove)
                                                            {
                                                                if (manageFamilyItems.Contains(itemRem))
                                                                {
                                                                    manageFamilyItems.Remove(itemRem);
                                                                }
                                                            }
                                                            grdArchivos.DataSource = manageFamilyItems;
                                                        }

                                                        idClases.Clear();

                                                        List<string> favouriteNombres = new List<string>();

                                                        // A non-empty text filter is rebuilt. Its variants
                                                        // come from todasPosibilidadesOriginal, the raw text
                                                        // is added when missing, and each variant is added
                                                        // once to texts and passed to
                                                        // todasPosibilidadesEscritura. With no filter text,
                                                        // filtrar gets an empty list.
                                                        if (txtFiltro.Value is not null && !String.IsNullOrEmpty(txtFiltro.Value.ToString()))
                                                        {
                                                            string text = txtFiltro.Value.ToString();

                                                            //Generamos todas las posibilidades
                                                            favouriteNombres = todasPosibilidadesOriginal(text, new List<string>());

                                                            if (!favouriteNombres.Contains(txtFiltro.Value.ToString()))
                                                            {
                                                                favouriteNombres.Add(text);
                                                            }

                                                            foreach (string phrase in favouriteNombres)
                                                            {
                                                                if (!texts.Contains(phrase))
                                                                {
                                                                    texts.Add(phrase);
                                                                }
                                                                todasPosibilidadesEscritura(phrase);
                                                            }
                                                        }

                                                        filtrar(favouriteNombres);

                                                        // Runs only when the first selected tree item is a
                                                        // visible Nivel and no node is active.
                                                        // SelectAndActivateNode is then called on every root
                                                        // node.
                                                        if (treeNiveles.SelectedDataItems != null && treeNiveles.SelectedDataItems.Count() > 0 && treeNiveles.SelectedDataItems[0].GetType() == typeof(Nivel) && ((Nivel)treeNiveles.SelectedDataItems[0]).Visibilidad == Visibility.Visible && treeNiveles.ActiveNode == null)
                                                        {
                                                            foreach (XamDataTreeNode nodePrincipal in treeNiveles.Nodes)
                                                            {
                                                                SelectAndActivateNode(nodePrincipal);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
