/*
 * Edits one of two records in a single dialog, chosen by the clave string: a manufacturer
 * ("manufacturer") or a family item with its types or materials ("item"). The constructor takes
 * the caller's objects, loads type and material images found beside the .rvt file, and then
 * InizializarDatos sets up the controls for the chosen mode and binds the type grid through a
 * CommunityViewModel built from ManageFamilyTypesViewModel rows. Handlers for images, sharing,
 * document replacement and type checkboxes change manageFamilyItem, manageManufacturer and the
 * grids while the dialog is open. btnAceptar_Click rebuilds the record from the form, saves it
 * through cManageManufacturer or cManageFamilyItem, copies it into the public ManageFamilyItem or
 * ManageManufacturer field and sets DialogResult true so the caller can read it back.
 */
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Revit.Groups;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Window = System.Windows.Window;
using System.IO;
using IxviRio.UpdateBIM.Core.Model;
using System.Data;
using IxviRio.UpdateBIM.Core.Model.Tipos;

namespace IxviRio.UpdateBIM.Revit
{
    /// <summary>
    /// Lógica de interacción para DetalleGestor.xaml
    /// </summary>
    public partial class DetalleGestor : Window
    {
        /// <summary>
        /// Variables
        /// </summary>
        readonly UIApplication uiapp;
        /// <summary>
        /// Mode switch for the whole window; only "manufacturer" and "item" get any setup or save
        /// logic, and any other value leaves the controls as the XAML defines them.
        /// </summary>
        readonly string clave;
        /// <summary>
        /// Result of the last save in btnAceptar_Click; the dialog only closes with DialogResult
        /// true when this ends up true.
        /// </summary>
        bool bResult;
        /// <summary>
        /// Set by FamilyItem when the selected class differs from the item's IdClase, and passed to
        /// cManageFamilyItem.Update so the class relation is written.
        /// </summary>
        bool nuevaRelacionIdClasse = false;
        /// <summary>
        /// Revit version of the running application, passed to AppCore.GetFilePath when a
        /// replacement document is picked; Convert.ToUInt16 throws if VersionNumber is not a number
        /// from 0 to 65535.
        /// </summary>
        readonly int versionNumber;
        /// <summary>
        /// Set together with DialogResult by btnCambiarDocumento_Click, so the caller can tell a
        /// document replacement apart from a normal accept.
        /// </summary>
        public bool reRevisar = false;
        /// <summary>
        /// Becomes true in btnAceptar_Click only when the item's DocumentRuta points to an existing
        /// file outside the temp folder, and is then passed to cManageFamilyItem.Update.
        /// </summary>
        bool actualizarDocumento = false;


        /// <summary>
        /// Clases publicas
        /// </summary>
        readonly ManageManufacturer manageManufacturer = new IxviRio.UpdateBIM.Manage.Model.ManageManufacturer();
        /// <summary>
        /// The constructor replaces this initializer with the passed item; every handler below
        /// reads and changes that instance.
        /// </summary>
        readonly ManageFamilyItem manageFamilyItem = new IxviRio.UpdateBIM.Manage.Model.ManageFamilyItem();
        /// <summary>
        /// Class the item should belong to; when it is null or has an empty Id, FamilyItem leaves
        /// the item's IdClase as it is.
        /// </summary>
        readonly ManageFamilyClass ManageFamilyClass = new IxviRio.UpdateBIM.Manage.Model.ManageFamilyClass();

        

        /// <summary>
        /// Source list for the grid when btnTipo is checked; in item mode it is set to
        /// manageFamilyItem.Types.
        /// </summary>
        List<ManageFamilyTypes> manageFamilyTypes = new List<IxviRio.UpdateBIM.Manage.Model.ManageFamilyTypes>();
        /// <summary>
        /// Source list for the grid when btnMaterial is checked; in item mode it is set to
        /// manageFamilyItem.Materials, and for a stored item (non-empty IdItem) to
        /// manageFamilyItem.Types.
        /// </summary>
        List<ManageFamilyTypes> manageFamilyTypesMaterials = new List<IxviRio.UpdateBIM.Manage.Model.ManageFamilyTypes>();


        /// <summary>
        /// Publicas
        /// </summary>
        public ManageFamilyItem ManageFamilyItem = new ManageFamilyItem();
        /// <summary>
        /// ManageManufacturer and ManageFamilyItem are the dialog's results: btnAceptar_Click fills
        /// them with the saved record, and btnCambiarDocumento_Click fills ManageFamilyItem before
        /// closing.
        /// </summary>
        public ManageManufacturer ManageManufacturer = new IxviRio.UpdateBIM.Manage.Model.ManageManufacturer();
        /// <summary>
        /// When false, btnAceptar_Click deactivates all stored versions of the item before it
        /// updates it.
        /// </summary>
        private bool IsSameTypesAndParameters = true;
        /// <summary>
        /// Order matters: InitializeComponent creates the named controls that everything after it
        /// touches, and cargarImagenes runs before InizializarDatos because the grid view models
        /// copy Image and ImagePath from the types when they are built.
        /// </summary>
        public DetalleGestor(string clave, UIApplication uiapp, ManageManufacturer manageManufacturer, ManageFamilyClass manageFamilyClass,
            ManageFamilyItem manageFamilyItem, bool IsSameTypesAndParameters=true )
        {
            InitializeComponent();
            this.IsSameTypesAndParameters = IsSameTypesAndParameters;
            this.uiapp = uiapp;
            this.clave = clave;
            // Convert.ToUInt16 parses the version string; the result is widened into the int
            // field.
            versionNumber = Convert.ToUInt16(uiapp.Application.VersionNumber);

            //Recogemos las variables
            this.manageManufacturer = manageManufacturer;
            ManageFamilyClass = manageFamilyClass;
            this.manageFamilyItem = manageFamilyItem;

            // Images are only searched for an .rvt document with a known path; the suffix check is
            // upper-cased, so ".rvt" and ".RVT" both match.
            if (!string.IsNullOrEmpty(manageFamilyItem.DocumentRuta) && manageFamilyItem.DocumentName.ToUpper().EndsWith(".RVT"))
            {
                cargarImagenes();
            }

            // Title and header use the same localized text, picked by mode; every mode other than
            // "manufacturer" gets the content caption.
            this.Title = (clave == "manufacturer" ? Conversion.Idioma("Gestion de usuarios") : Conversion.Idioma("Gestion de contenido"));
            this.txtEncabezado.Text = (clave == "manufacturer" ? Conversion.Idioma("Gestion de usuarios") : Conversion.Idioma("Gestion de contenido"));

            // Runs after the images are loaded and before the localized captions are set, since it
            // builds the grid view models and picks which controls are visible.
            this.InizializarDatos();
            this.image.ToolTip = Conversion.Idioma("Cambiar imagen");
            this.btnBorrarImagen.ToolTip = Conversion.Idioma("Borrar imagen");
            this.btnNuevoUsuario.Content = Conversion.Idioma("Compartir con...");
            this.btnAceptar.Content = Conversion.Idioma("Aceptar");
            this.btnCambiarDocumento.ToolTip = Conversion.Idioma("Actualiza el Revit de la familia");
            this.lblNombre.Content = Conversion.Idioma("Nombre") + ":";
        }
        
        /// <summary>
        /// Deferred to Loaded, when the grid's field layouts have been generated from the bound
        /// data; the constructor only sets the DataContext.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            OcultarImagenSiArchivoTieneTXT();
        }
        /// <summary>
        /// Text-driven items (Usetxt) show no per-type images, so the grid's Image column is
        /// collapsed; this expects FieldLayouts[0] to exist and to have a field named "Image".
        /// </summary>
        private void OcultarImagenSiArchivoTieneTXT()
        {
            if (manageFamilyItem.Usetxt)
            {
                grdTipos.FieldLayouts[0].Fields["Image"].Visibility = Visibility.Collapsed;
            }
        }
        
        /// <summary>
        /// Finds an image file for each type and material by its ImageName, first in the .rvt
        /// file's folder and then in each direct subfolder; the search is not recursive. The
        /// subfolder loop does not stop at a match, so if "a.png" sits in two subfolders, the one
        /// GetDirectories lists last wins. A match sets ImagePath and loads Image from that file;
        /// without one, both keep their earlier values.
        /// </summary>
        private void cargarImagenes()
        {
            string rvtPath = manageFamilyItem.DocumentRuta;
            // If the .rvt path does not exist on disk, no images are loaded.
            if (System.IO.File.Exists(rvtPath))
            {
                var dirName = Path.GetDirectoryName(rvtPath);

                foreach (var manageFamilyTypes in manageFamilyItem.Types)
                {
                    var imagePath = "";



                    // Paths are joined with a backslash, so this only works with Windows paths.
                    if (System.IO.File.Exists(dirName + "\\" + manageFamilyTypes.ImageName))
                    {
                        imagePath = (dirName + "\\" + manageFamilyTypes.ImageName);
                    }
                    else if (System.IO.File.Exists(dirName + "\\" + manageFamilyTypes.ImageName))
                    {
                        imagePath = (dirName + "\\" + manageFamilyTypes.ImageName);
                    }
                    else
                    {
                        // Searched only when the file is not directly beside the .rvt.
                        foreach (var directoryName in System.IO.Directory.GetDirectories(dirName))
                        {
                            if (System.IO.File.Exists(directoryName + "\\" + manageFamilyTypes.ImageName))
                            {
                                imagePath = (directoryName + "\\" + manageFamilyTypes.ImageName);
                            }
                            else if (System.IO.File.Exists(directoryName + "\\" + manageFamilyTypes.ImageName))
                            {
                                imagePath = (directoryName + "\\" + manageFamilyTypes.ImageName);
                            }
                        }
                    }


                    // An empty path means no match anywhere, so the type keeps whatever Image and
                    // ImagePath it already had.
                    if (!string.IsNullOrEmpty(imagePath))
                    {

                        manageFamilyTypes.ImagePath = imagePath;
                        // The BitmapImage is built from a file Uri of the found path.
                        manageFamilyTypes.Image = new BitmapImage(new Uri(imagePath));
                        
                    }
                }

                // Materials get the same lookup as types, in the same folder and its direct
                // subfolders.
                foreach (var manageFamilyTypes in manageFamilyItem.Materials)
                {
                    var imagePath = "";

                    if (System.IO.File.Exists(dirName + "\\" + manageFamilyTypes.ImageName))
                    {
                        imagePath = (dirName + "\\" + manageFamilyTypes.ImageName);
                    }
                    else if (System.IO.File.Exists(dirName + "\\" + manageFamilyTypes.ImageName))
                    {
                        imagePath = (dirName + "\\" + manageFamilyTypes.ImageName);
                    }
                    else
                    {
                        foreach (var directoryName in System.IO.Directory.GetDirectories(dirName))
                        {
                            if (System.IO.File.Exists(directoryName + "\\" + manageFamilyTypes.ImageName))
                            {
                                imagePath = (directoryName + "\\" + manageFamilyTypes.ImageName);
                            }
                            else if (System.IO.File.Exists(directoryName + "\\" + manageFamilyTypes.ImageName))
                            {
                                imagePath = (directoryName + "\\" + manageFamilyTypes.ImageName);
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(imagePath))
                    {

                        manageFamilyTypes.ImagePath = imagePath;
                        // Same file Uri load as for types, stored on the material entry.
                        manageFamilyTypes.Image = new BitmapImage(new Uri(imagePath));

                    }
                }
            }
        }

        /// <summary>
        /// Sets up the form for the mode in clave: in manufacturer mode the name, public flag,
        /// image and sharing controls; in item mode the name, file label, image and the type,
        /// material or group-object grid. Neither branch runs for any other clave.
        /// </summary>
        private void InizializarDatos()
        {
            
            var appCore = new AppCore();
            // Placeholder image for both modes; later branches replace it when the record has its
            // own image.
            BitmapImage bitmapImage = appCore.ByteArrayToBitmapImage2(null, string.Empty);

            if (clave == "manufacturer")
            {
                // The manufacturer name is shown read-only here.
                this.txtNombre.IsEnabled = false;
                chkPublico.Visibility = Visibility.Hidden;
                btnMaterial.Visibility = Visibility.Hidden;
                btnTipo.Visibility = Visibility.Hidden;
                image.Source = bitmapImage;
                grdUsers.Visibility = Visibility.Hidden;

                // A null Name leaves the form empty: no name, image or user list is loaded.
                if (manageManufacturer.Name != null)
                {
                    this.txtNombre.Text = manageManufacturer.Name;
                    this.chkPublico.IsChecked = manageManufacturer.IsPublic;
                    // Only a private manufacturer needs the sharing button and user grid; the
                    // checkbox moves right to make room, matching chkIsPublic_UnChecked.
                    if (!manageManufacturer.IsPublic)
                    {
                        this.chkPublico.Margin = new Thickness((200), 110, 0, 0);
                        btnNuevoUsuario.Visibility = Visibility.Visible;
                        grdUsers.Visibility = Visibility.Visible;
                    }

                    // A stored image (IdImage) wins over an in-memory Image, which is only used
                    // when it has a StreamSource.
                    if (manageManufacturer != null && manageManufacturer.IdImage != null && manageManufacturer.IdImage != System.Guid.Empty)
                    {
                        this.image.Source = (System.Windows.Media.ImageSource)Consultas.getMainImage((System.Guid)manageManufacturer.IdImage, false);
                    }
                    else
                    {
                        if (manageManufacturer.Image != null && manageManufacturer.Image.StreamSource != null)
                        {
                            this.image.Source = manageManufacturer.Image;
                        }
                    }
                    // Runs after txtNombre is filled, because the user list drops the entry equal
                    // to the name shown in that box.
                    this.CargarUsuariosManufacturer();

                    var usuario = AppCore.getUser();
                    // Manufacturer admins and global admins of a private manufacturer get the
                    // sharing controls and the image moved right; everyone else gets the centered
                    // image margin.
                    if (cManageManufacturer.IsUserAdminManufacturer(manageManufacturer.Id, usuario) || cManageManufacturer.IsUserAdmin(usuario))
                    {
                        if (!manageManufacturer.IsPublic)
                        {
                            this.btnNuevoUsuario.Visibility = Visibility.Visible;
                            grdUsers.Visibility = Visibility.Visible;
                            this.image.Margin = new Thickness(450, 185, 20, 145);
                        }
                        else
                        {
                            this.image.Margin = new Thickness(235, 185, 235, 145);
                        }
                    }
                    else
                    {
                        this.image.Margin = new Thickness(235, 185, 235, 145);
                    }
                }
            }

            // Item mode: the user grid and the public checkbox are never used, and the type and
            // material toggles stay hidden unless the document is an .rvt.
            if (clave == "item")
            {
                grdUsers.Visibility = Visibility.Hidden;
                grdTipos.Margin = new Thickness(50, 120, 305, 75);
                grdObjetosGrupo.Margin = new Thickness(50, 120, 305, 75);
                grdObjetosGrupo.Visibility = Visibility.Hidden;
                chkPublico.Visibility = Visibility.Hidden;
                btnMaterial.Visibility = Visibility.Hidden;
                btnTipo.Visibility = Visibility.Hidden;
                image.Source = bitmapImage;

                // Both lists are the item's own lists, not copies, so GetTiposInBBDD flags land on
                // the item's types.
                manageFamilyTypes = manageFamilyItem.Types;
                manageFamilyTypesMaterials = manageFamilyItem.Materials;

                // A stored item (non-empty IdItem) cannot switch between types and materials, and
                // may have its document replaced.
                if (manageFamilyItem.IdItem != System.Guid.Empty)
                {
                    btnMaterial.IsEnabled = false;
                    btnTipo.IsEnabled = false;
                    btnCambiarDocumento.Visibility = Visibility.Visible;

                    // For a stored item the materials list is the same list as Types.
                    manageFamilyTypesMaterials = manageFamilyItem.Types;

                }
                btnBorrarImagen.Visibility = Visibility.Visible;

                var currDoc = uiapp.ActiveUIDocument.Document;
                var currFamilyDoc = (Document)null;

                //hacemos el check de que a alguien no se le haya pasado activar el checkbox y no haya ruta
                if (currDoc != null && currDoc.IsValidObject)
                {

                    try
                    {
                        // With no path, DocumentRuta defaults to the temp folder plus
                        // DocumentName; btnAceptar_Click recognizes paths in the temp folder and
                        // then does not set actualizarDocumento.
                        if (string.IsNullOrEmpty(manageFamilyItem.DocumentRuta))
                        {

                            manageFamilyItem.DocumentRuta = Path.GetTempPath() + manageFamilyItem.DocumentName; ;
                        }

                    }
                    catch (Exception ex)
                    {
                        if (currFamilyDoc != null && currFamilyDoc.IsValidObject)
                        {
                            try { currDoc.Close(false); } catch (Exception e) { }
                        }
                        
                    }
                   
                }

                // Local files first: a user-chosen ImageRuta shows with the delete button, and
                // otherwise the Revit preview at ImageRutaRevit shows without it.
                if (manageFamilyItem.ImageRuta != null && !string.IsNullOrEmpty(manageFamilyItem.ImageRuta) && System.IO.File.Exists(manageFamilyItem.ImageRuta))
                {
                    this.image.Source = appCore.ByteArrayToBitmapImage2(null, manageFamilyItem.ImageRuta);
                    this.btnBorrarImagen.Visibility = Visibility.Visible;
                }
                else if (manageFamilyItem.ImageRutaRevit != null && !string.IsNullOrEmpty(manageFamilyItem.ImageRutaRevit) && System.IO.File.Exists(manageFamilyItem.ImageRutaRevit))
                {
                    this.image.Source = appCore.ByteArrayToBitmapImage2(null, manageFamilyItem.ImageRutaRevit);

                    this.btnBorrarImagen.Visibility = Visibility.Hidden;
                }

                // Runs after the local-file checks, so a stored IdImage overrides them; when
                // neither IdImage nor IdImageRevit is set, an in-memory Image with a stream is
                // used instead.
                if (manageFamilyItem != null && manageFamilyItem.IdImage != null && manageFamilyItem.IdImage != System.Guid.Empty)
                {
                    this.image.Source = (System.Windows.Media.ImageSource)Consultas.getMainImage((System.Guid)manageFamilyItem.IdImage, true);
                    this.btnBorrarImagen.Visibility = Visibility.Visible;
                }
                else if (manageFamilyItem.IdImageRevit == null || manageFamilyItem.IdImageRevit == System.Guid.Empty)
                {
                    if (manageFamilyItem.Image != null && manageFamilyItem.Image.StreamSource != null)
                    {
                        this.image.Source = manageFamilyItem.Image;
                        this.btnBorrarImagen.Visibility = Visibility.Hidden;
                    }
                }
                

                
                // Falls back to the file name without its extension, so DocumentName "Door.rfa"
                // with no ItemName shows "Door".
                this.txtNombre.Text = string.IsNullOrEmpty(manageFamilyItem.ItemName) ? Path.GetFileNameWithoutExtension(manageFamilyItem.DocumentName) : manageFamilyItem.ItemName;
                this.lblNombreArchivo.Content = manageFamilyItem.DocumentName;

                //Rellenamos los tipos
                if (manageFamilyTypes != null && manageFamilyTypes.Count > 0)
                {

                    // For a stored item, types missing from its stored types are unchecked before
                    // the view models copy their enBD flags.
                    if (manageFamilyItem.IdItem != System.Guid.Empty)
                    {
                        GetTiposInBBDD(manageFamilyTypes, manageFamilyItem.IdItem);

                    }
                    // The grid rows come from this view model; it is built from copies, so edits
                    // in the grid never reach manageFamilyTypes.
                    this.DataContext = new CommunityViewModel(GetManageFamilyTypesViewModel(manageFamilyTypes));

                    
                }

                //Rellenamos los tipos de la clase
                if (Path.GetExtension(manageFamilyItem.DocumentName).ToUpper() == ".RVT")
                {
                    if (manageFamilyItem.IsGroup)
                    {

                        grdTipos.Visibility = Visibility.Hidden;
                        btnMaterial.Visibility = Visibility.Hidden;
                        btnTipo.Visibility = Visibility.Hidden;
                        grdObjetosGrupo.Visibility = Visibility.Visible;
                        grdObjetosGrupo.Margin = new Thickness(50, 145, 305, 75);
                        grdObjetosGrupo.DataSource = manageFamilyItem.GroupObjects;

                    }
                    else
                    {
                        grdTipos.Margin = new Thickness(50, 145, 305, 75);
                        grdTipos.Visibility = Visibility.Visible;
                        grdObjetosGrupo.Visibility = Visibility.Hidden;
                        btnMaterial.Visibility = Visibility.Visible;
                        btnTipo.Visibility = Visibility.Visible;

                        // Types are the default view; a material item that has materials switches
                        // the grid to them just below.
                        btnTipo.IsChecked = true;

                        // Shows materials only when the item is marked IsMaterial and the list is
                        // not empty.
                        if (manageFamilyItem.IsMaterial && manageFamilyTypesMaterials.Count > 0)
                        {
                            btnMaterial.IsChecked = true;
                            this.DataContext = new CommunityViewModel(GetManageFamilyTypesViewModel(manageFamilyTypesMaterials));
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Only ever clears enBD: a type whose TiposName is not stored for idItem is unchecked, and
        /// every other type keeps its current flag. With types "A" and "B" where only "A" is
        /// stored, "B" ends with enBD false.
        /// </summary>
        private void GetTiposInBBDD(List<ManageFamilyTypes> manageFamilyTypes, Guid idItem)
        {
            foreach (var type in manageFamilyTypes)
            {
                if (!TiposController.IsTypeInFamily(type.TiposName, idItem))
                {
                    type.enBD = false;
                }
            }
        }

        /// <summary>
        /// Builds a new, detached row model for each type, copying flags, ids, names and image
        /// data; FamilyItem later reads the edited values back from the grid records, not from
        /// these sources.
        /// </summary>
        private List<ManageFamilyTypesViewModel> GetManageFamilyTypesViewModel(List<ManageFamilyTypes> manageFamilyTypes)
        {
            return manageFamilyTypes.Select(manageType => new ManageFamilyTypesViewModel
            {
                EnBD = manageType.enBD,
                IdImage = manageType.IdImage,
                IdItem = manageType.IdItem,
                IdTipos = manageType.IdTipos,
                Image = manageType.Image,
                ImagePath = manageType.ImagePath,
                TiposName = manageType.TiposName,
                TiposNameOriginal = manageType.TiposNameOriginal,
                TiposUniqueId = manageType.TiposUniqueId,
            }).ToList();
        }

        /// <summary>
        /// Fills the user grid with the names returned for the manufacturer, each with a delete
        /// icon, and sets the label to a count against the plan limit. The name shown in txtNombre
        /// is removed first, and List.Remove drops only its first occurrence. Nothing changes when
        /// SelectUsersInManufacturer returns false.
        /// </summary>
        private void CargarUsuariosManufacturer()
        {
            List<String> StrUsers = new List<string>();
            if (cManageManufacturer.SelectUsersInManufacturer(out StrUsers, manageManufacturer.Id))
            {
                var image = AppCore.LoadBitmapImageResource("Images.delete.png");
                StrUsers.Remove(this.txtNombre.DisplayText);

                // The anonymous type's member order puts Nombre in cell 0 and Borrar in cell 1,
                // the indices the column labels and the cell handlers use.
                grdUsers.DataSource = StrUsers.Select(n => new { Nombre = n, Borrar = image }).ToList();
                grdUsers.FieldLayouts[0].Fields[0].Label = Conversion.Idioma("Usuarios con acceso");
                grdUsers.FieldLayouts[0].Fields[1].Label = Conversion.Idioma("Borrar") ;
                lblUsuarios.Visibility = Visibility.Visible;
                // The label starts green and turns red once the limit is reached.
                lblUsuarios.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 204, 0));

                if (!manageManufacturer.IsPublic)
                {

                    lblUsuarios.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    lblUsuarios.Margin = new System.Windows.Thickness(200, 105, 0, 0);
                    // Shown briefly for private manufacturers; both branches of the plan check
                    // below overwrite it.
                    lblUsuarios.Content = string.Format(Conversion.Idioma("{0} de {1} Usuarios permitidos"), StrUsers.Count, manageManufacturer.UsersMax);

                    // Counts the rows just bound, the same count as StrUsers: with UsersMax 5 and
                    // five other users the label turns red.
                    if (grdUsers.DataItems.Count >= manageManufacturer.UsersMax)
                    {
                        lblUsuarios.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(204, 0, 0));
                    }


                    // The plan flag is compared as the string "true"; a free plan shows "n de
                    // UsersMax" plus FREE, and any other plan shows the count with RateUsersName
                    // and stays green.
                    if (manageManufacturer.IsFreeRateUsers == "true")
                    {
                        lblUsuarios.Content = string.Format(Conversion.Idioma("{0} de {1} Usuarios permitidos ({2})"), StrUsers.Count, manageManufacturer.UsersMax, "FREE");
                        if (StrUsers.Count >= manageManufacturer.UsersMax)
                        {
                            lblUsuarios.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(204, 0, 0));
                        }
                    }
                    else
                    {
                        lblUsuarios.Content = string.Format(Conversion.Idioma("{0} Usuarios ({1})"), StrUsers.Count, manageManufacturer.RateUsersName);
                    }
                }
                else
                {
                    // A public manufacturer shows an unlimited-users label centered under the
                    // form.
                    lblUsuarios.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    lblUsuarios.Margin = new System.Windows.Thickness(0, 125, 0, 0);
                    lblUsuarios.Content = Conversion.Idioma("Ususarios ilimitados");
                }

            }
        }

        /// <summary>
        /// Cambiar imagen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The picker returns both the bitmap and its path; nothing changes unless both are
            // set.
            var path = string.Empty;
            var bitmapImage = IxviRio.UpdateBIM.Core.AppCore.cargarImagen(out path);
            if (bitmapImage != null && !string.IsNullOrEmpty(path))
            {
                this.image.Source = bitmapImage;
                // The path is written to both the item and the manufacturer because one handler
                // serves both modes; FamilyItem keeps the item and Manufacturer reads the
                // manufacturer ImagePath.
                this.manageFamilyItem.ImageRuta = path;
                this.manageManufacturer.ImagePath = path;

                this.btnBorrarImagen.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Crea el manufacturer con los datos del formulario
        /// </summary>
        /// <param name="modificar"></param>
        /// <returns></returns>
        private ManageManufacturer Manufacturer(bool modificar)
        {
            // Builds a new manufacturer from the form instead of editing the loaded one; Id is
            // copied only when modificar is true. It returns null after a warning when the name
            // box is empty.
            ManageManufacturer Manufacturer = new ManageManufacturer();
            if (!string.IsNullOrEmpty(txtNombre.Text))
            {
                if (modificar == true)
                {
                    Manufacturer.Id = manageManufacturer.Id;
                }
                Manufacturer.Name = txtNombre.Text.ToString();
                // Public only when the checkbox is checked; an unchecked or null state gives
                // private.
                Manufacturer.IsPublic = false;

                if (Convert.ToBoolean(chkPublico.IsChecked))
                {
                    Manufacturer.IsPublic = true;
                }

                // A newly picked image path wins over the stored IdImage; when neither is set, the
                // new object has no image.
                if (manageManufacturer.ImagePath != null && !string.IsNullOrEmpty(manageManufacturer.ImagePath))
                {
                    Manufacturer.ImagePath = manageManufacturer.ImagePath;
                }
                else if (manageManufacturer.IdImage != null)
                {
                    if (manageManufacturer.IdImage != null)
                    {
                        Manufacturer.IdImage = manageManufacturer.IdImage;
                    }
                }

                return Manufacturer;
            }
            else
            {
                Mensajes.MostrarAviso(Conversion.Idioma("Debe como mínimo seleccionar el nombre del fabricante."));
                return null;
            }
        }

        /// <summary>
        /// Devuelve el item con los tipos seleccionados, o null si faltan datos
        /// </summary>
        /// <returns></returns>
        private ManageFamilyItem FamilyItem()
        {
            // Rewrites the loaded item in place from the form: name, reset Obsoleto, IsPublished
            // and IsMaterial flags, the class, and Types rebuilt from the checked grid rows. It
            // returns that same object, or null after a warning when the name is empty, Types is
            // null, or a non-group item has no checked type.
            ManageFamilyItem Item = null;

            if (!string.IsNullOrEmpty(this.txtNombre.Text) && manageFamilyItem.Types != null )
            {

                Item = manageFamilyItem;
                Item.ItemName = this.txtNombre.Text;
                Item.Obsoleto = false;
                Item.IsPublished = false;
                Item.IsMaterial = false;
                // Taken before Types.Clear so each new type can pick up the parameters of its old
                // counterpart.
                List<ManageFamilyTypes> existingFamilyTypes = manageFamilyItem.Types.ToList();

                // IsMaterial follows the material toggle.
                if (Convert.ToBoolean(this.btnMaterial.IsChecked.ToString()))
                {
                    Item.IsMaterial = true;
                }

                //Incluimos los tipos seleccionados en le fichero
                Item.Types.Clear();

                //Si el arbol se cambia cuando se cambia la familia
                if (ManageFamilyClass != null)
                {
                    // The class changes only when a class with a non-empty Id was passed and it
                    // differs from the item's IdClase.
                    if (ManageFamilyClass.Id != System.Guid.Empty)
                    {
                        if (Item.IdClase != ManageFamilyClass.Id)
                        {
                            Item.IdClase = ManageFamilyClass.Id;
                            nuevaRelacionIdClasse=true;
                        }
                    }
                }

                // Reads the grid's current rows, so only the list shown when Accept is pressed
                // (types or materials) is saved; unchecked rows are dropped.
                foreach (Record rcTipos in grdTipos.Records)
                {
                    var manageFamilyTypesViewModel = ((DataRecord)rcTipos).DataItem as ManageFamilyTypesViewModel;

                    if (manageFamilyTypesViewModel.EnBD)
                    {
                        // Null names and unique ids become empty strings.
                        ManageFamilyTypes type = new ManageFamilyTypes
                        {
                            enBD = true,
                            TiposNameOriginal = manageFamilyTypesViewModel.TiposNameOriginal != null ? manageFamilyTypesViewModel.TiposNameOriginal : "",
                            TiposName = manageFamilyTypesViewModel.TiposName != null ? manageFamilyTypesViewModel.TiposName : "",
                            IdItem = Item.IdItem,
                            TiposUniqueId = manageFamilyTypesViewModel.TiposUniqueId != null ? manageFamilyTypesViewModel.TiposUniqueId : ""
                        };

                        Guid idTipos = Guid.Empty;

                        // IdTipos is a Guid, so its string form always parses and the value is
                        // copied unchanged, Guid.Empty included.
                        if (!string.IsNullOrEmpty(manageFamilyTypesViewModel.IdTipos.ToString()))
                        {
                            if (Guid.TryParse(manageFamilyTypesViewModel.IdTipos.ToString(), out idTipos))
                            {
                                type.IdTipos = idTipos;
                            }
                        }

                        Guid idImage = Guid.Empty;
                        // IdImage is nullable; a null stays unset on the new type.
                        if (manageFamilyTypesViewModel.IdImage!= null)
                        {
                            if (!string.IsNullOrEmpty(manageFamilyTypesViewModel.IdImage.ToString()))
                            {
                                if (Guid.TryParse(manageFamilyTypesViewModel.IdImage.ToString(), out idImage))
                                {
                                    type.IdImage = idImage;
                                }
                            }
                        }

                        if (manageFamilyTypesViewModel.ImagePath != null)
                        {
                            if (!string.IsNullOrEmpty(manageFamilyTypesViewModel.ImagePath.ToString()))
                            {
                                type.ImagePath = manageFamilyTypesViewModel.ImagePath.ToString();
                            }
                        }

                        // Looks for the old type by IdTipos; a new row with an empty IdTipos is
                        // looked up by TiposName instead, so a type "A" with Guid.Empty keeps the
                        // parametros of the old "A". Without a match, parametros keeps its
                        // default.
                        ManageFamilyTypes type2 =
                            existingFamilyTypes.Find(x => x.IdTipos == type.IdTipos);

                        if (Guid.Empty.Equals(type.IdTipos))
                        {
                            type2 = existingFamilyTypes.Find(x => x.TiposName == type.TiposName);
                        }

                        if (type2 != null)
                        {
                            type.parametros = type2.parametros;
                        }

                        Item.Types.Add(type);
                    }
                }

                // No checked rows: a group item is still returned, but a non-group item is
                // rejected.
                if (Item.Types.Count == 0)
                {
                    if(Item.IsGroup)
                    {
                        //Comprobamso si hay objetos de grupo a relacionar:
                        
                        if(Item.GroupObjects != null && Item.GroupObjects.Count > 0)
                        {
                            // Group objects are deleted and inserted again for IdItem here, before
                            // btnAceptar_Click inserts or updates the item itself.
                            cFamilyItemGroupObject.DeleteGroup_byFamilyItem(Item.IdItem);
                            cFamilyItemGroupObject.InsertGroupObjects(Item.GroupObjects, Item.IdItem);
                        }

                    }
                    else
                    {
                        Mensajes.MostrarAviso(Conversion.Idioma("Debe seleccionar al menos un tipo."));
                        Item = null;
                    }
                }
            }
            else
            {
                // Item stays null here; btnAceptar_Click then sets bResult true, so the dialog
                // still closes with DialogResult true.
                Mensajes.MostrarAviso(Conversion.Idioma("Debe como mínimo seleccionar el nombre de la clase."));
            }

            return Item;
        }

        /// <summary>
        /// Only acts in manufacturer mode. A free plan (IsFreeRateUsers "true") allows a new user
        /// while rows &lt; UsersMax; "false" has no limit; any other value is refused. With
        /// UsersMax 3 and three rows on a free plan, the warning shows.
        /// </summary>
        private void btnNuevoUsuario_Click(object sender, RoutedEventArgs e)
        {
            if (clave != "manufacturer")
            {
                return;
            }

            // The grid rows leave out the name removed in CargarUsuariosManufacturer.
            int UsersManager = grdUsers.Records.Count;

            if ((manageManufacturer.UsersMax > UsersManager && manageManufacturer.IsFreeRateUsers == "true")
                || manageManufacturer.IsFreeRateUsers == "false")
            {
                // A Windows Forms dialog, disposed by the using block; the user list is reloaded
                // only on OK.
                using (FrmNuevoUsuarioEmpresa frm = new FrmNuevoUsuarioEmpresa(manageManufacturer))
                {
                    if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        this.CargarUsuariosManufacturer();
                    }
                }
            }
            else
            {
                Mensajes.MostrarAviso(Conversion.Idioma("Ha alcanzado el máximo de usuarios permitidos para esta empresa."));
            }
        }

        /// <summary>
        /// Lets the user pick a new document for the item. A group is accepted at once; any other
        /// item needs a file name exactly equal to DocumentName (case-sensitive, so "door.rfa" is
        /// refused for "Door.rfa"), and a refused pick restores the previous path. On acceptance
        /// the item goes to ManageFamilyItem, reRevisar is set and the dialog closes.
        /// </summary>
        private void btnCambiarDocumento_Click(object sender, RoutedEventArgs e)
        {
            // Global flag set before picking; this method never resets it.
            Variables.ActualizandoFamilia = true;
            bool isDocOk;
            string rutaAnterior = manageFamilyItem.DocumentRuta;
            manageFamilyItem.DocumentRuta = IxviRio.UpdateBIM.Core.AppCore.GetFilePath( manageManufacturer.Name.ToString(), this.versionNumber, out isDocOk, manageFamilyItem.IsGroup);
            if (isDocOk)
            {
                if (manageFamilyItem.IsGroup)
                {
                    ManageFamilyItem = manageFamilyItem;
                    reRevisar = true;
                    // Setting DialogResult closes the dialog and returns true to ShowDialog.
                    this.DialogResult = true;
                }
                else
                {

                    if (!System.IO.Path.GetFileName(manageFamilyItem.DocumentRuta).Equals(manageFamilyItem.DocumentName))
                    {
                        Mensajes.MostrarAviso(Conversion.Idioma("El documento debe tener el mismo nombre que el original."));
                        manageFamilyItem.DocumentRuta = rutaAnterior;

                        return;
                    }

                    if (manageFamilyItem.DocumentRuta.Equals(string.Empty))
                    {
                        Mensajes.MostrarAviso(Conversion.Idioma("No se ha seleccionado ningun elemento."));
                        manageFamilyItem.DocumentRuta = rutaAnterior;

                        return;
                    }

                    ManageFamilyItem = manageFamilyItem;
                    reRevisar = true;
                    this.DialogResult = true;

                }

            }
        }

        /// <summary>
        /// Saves the current mode's record and closes the dialog when bResult ends true; a failed
        /// save leaves the dialog open.
        /// </summary>
        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            if (clave == "manufacturer")
            {
                ManageManufacturer Manufacturer = this.Manufacturer(true);
                if (Manufacturer != null)
                {
                    bResult = cManageManufacturer.Update(ref Manufacturer);
                    if (bResult)
                    {
                        this.ManageManufacturer = Manufacturer;
                    }
                }
            }
            else if (clave == "item")
            {
                // Usetxt is read before FamilyItem runs and written back onto the returned item.
                bool usetxt = manageFamilyItem.Usetxt;
                ManageFamilyItem Item = FamilyItem();
                if (Item != null)
                {
                    Item.Usetxt=usetxt;
                    // An item with no IdItem is inserted with the current Auth.Wordpress user id;
                    // any other item is updated.
                    if (Item.IdItem == System.Guid.Empty)
                    {
                        bResult = cManageFamilyItem.Insertar(Item, Item.Types, IxviRio.UpdateBIM.Auth.Wordpress.User.id);
                    }
                    else
                    {
                        if (Item.DocumentRuta != null && !string.IsNullOrEmpty(Item.DocumentRuta.ToString()))
                        {
                            if (System.IO.File.Exists(Item.DocumentRuta))
                            {
                                // GetTempPath ends with a separator, so one is added to the folder
                                // before the ordinal, case-sensitive compare; a file such as
                                // C:\Temp\Door.rfa when GetTempPath is "C:\Temp\" does not set
                                // actualizarDocumento.
                                if (!(System.IO.Path.GetDirectoryName(Item.DocumentRuta) + "\\").Equals(System.IO.Path.GetTempPath()))
                                {
                                    actualizarDocumento = true;
                                }
                            }  
                        }
                        // Runs before the update; the flag comes from the constructor.
                        if (!IsSameTypesAndParameters)
                        {
                            cManageFamilyItem.DesactivateAllVersions(Item);
                        }
                        bResult = cManageFamilyItem.Update(Item, Item.Types, nuevaRelacionIdClasse, actualizarDocumento, IxviRio.UpdateBIM.Auth.Wordpress.User.id);

                    }

                    if (bResult)
                    {
                        // Only a successful save is returned to the caller.
                        this.ManageFamilyItem = Item;
                    }

                    // For a group whose item was saved, its group objects are written as well.
                    if (bResult && Item.IsGroup)
                    {
                        // Written only for a saved group with at least one object; bResult stays
                        // true either way.
                        List<FamilyItemGroupObject> GroupObjects = Item.GroupObjects;
                        if (GroupObjects != null && GroupObjects.Count > 0)
                        {
                            GroupManagement.ActualizarBD(GroupObjects, Item.IdItem);
                            bResult = true;
                        }

                    }


                }
                else
                {
                    bResult = true;
                }
            }

            if (bResult)
            {
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Puts the selection start at the end of a non-empty value when editing starts in a
        /// XamTextEditor.
        /// </summary>
        private void txtNombre_EditModeStarted(object sender, EditModeStartedEventArgs e)
        {
            if (sender.GetType() == typeof(XamTextEditor))
            {
                var DataTb = (XamTextEditor)sender;
                if (DataTb.Value != null && !string.IsNullOrEmpty(DataTb.Value.ToString()))
                {
                    DataTb.SelectionStart = DataTb.Text.Length;
                }
            }
        }

        /// <summary>
        /// Public manufacturers share with everyone, so the checkbox returns left and the sharing
        /// controls are hidden.
        /// </summary>
        private void chkIsPublic_Checked(object sender, RoutedEventArgs e)
        {
            this.chkPublico.Margin = new Thickness(50, 110, 0, 0);
            btnNuevoUsuario.Visibility = Visibility.Hidden;
            grdUsers.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Reverses chkIsPublic_Checked with the same margins InizializarDatos uses for a private
        /// manufacturer.
        /// </summary>
        private void chkIsPublic_UnChecked(object sender, RoutedEventArgs e)
        {
            this.chkPublico.Margin = new Thickness(200, 110, 0, 0);
            btnNuevoUsuario.Visibility = Visibility.Visible;
            grdUsers.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Builds new row models from the type list each time, so checks changed in the other view
        /// are not kept when switching back and forth.
        /// </summary>
        private void btnTipo_Checked(object sender, RoutedEventArgs e)
        {
            this.DataContext = new CommunityViewModel(GetManageFamilyTypesViewModel(manageFamilyTypes));
        }

        /// <summary>
        /// Same as btnTipo_Checked, for the material list.
        /// </summary>
        private void btnMaterial_Checked(object sender, RoutedEventArgs e)
        {
            this.DataContext = new CommunityViewModel(GetManageFamilyTypesViewModel(manageFamilyTypesMaterials));
        }

        /// <summary>
        /// Tooltips for the visible type rows: cell 1 gets its full text and cell 3 an image-change
        /// hint. The indices follow the grid's field order, the same order where
        /// grdTipos_CellActivated writes the image to cell 3 and the path to cell 5.
        /// </summary>
        private void grdTipos_CellsInViewChanged(object sender, Infragistics.Windows.DataPresenter.Events.CellsInViewChangedEventArgs e)
        {
            if (e.CurrentCellsInView.Count > 0)
            {
                for (int CellR = 0; CellR < e.CurrentCellsInView.Count; CellR++)
                {
                    if (e.CurrentCellsInView[CellR].Records.Count > 0)
                    {
                        for (int RecR = 0; RecR < e.CurrentCellsInView[CellR].Records.Count; RecR++)
                        {
                            DataRecord RecordLoad = e.CurrentCellsInView[CellR].Records[RecR];

                            if (RecordLoad.Cells.Count > 0)
                            {
                                CellValuePresenter cv = CellValuePresenter.FromCell(RecordLoad.Cells[1]);
                                if (cv != null)
                                {
                                    cv.ToolTip = RecordLoad.Cells[1].Value.ToString();
                                }

                                CellValuePresenter img = CellValuePresenter.FromCell(RecordLoad.Cells[3]);
                                if (img != null)
                                {
                                    img.ToolTip = Conversion.Idioma("Cambiar imagen");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts the delete-user tooltip on cell 1 (Borrar) of each visible user row.
        /// </summary>
        private void grdUsers_CellsInViewChanged(object sender, Infragistics.Windows.DataPresenter.Events.CellsInViewChangedEventArgs e)
        {
            if (e.CurrentCellsInView.Count > 0)
            {
                for (int CellR = 0; CellR < e.CurrentCellsInView.Count; CellR++)
                {
                    if (e.CurrentCellsInView[CellR].Records.Count > 0)
                    {
                        for (int RecR = 0; RecR < e.CurrentCellsInView[CellR].Records.Count; RecR++)
                        {
                            DataRecord RecordLoad = e.CurrentCellsInView[CellR].Records[RecR];

                            if (RecordLoad.Cells.Count > 0)
                            {
                                CellValuePresenter cv = CellValuePresenter.FromCell(RecordLoad.Cells[1]);
                                if (cv != null)
                                {
                                    cv.ToolTip = Conversion.Idioma("Eliminar usuario");
                                }

                            }
                        }
                    }
                }
            }
        }


        //Subclases recursivo
        internal static Dictionary<int, List<ManageFamilyClass>> GetSubClasses(ManageFamilyClass manageFamilyClass, Dictionary<int, List<ManageFamilyClass>> manageFamilyClasses)
        {
            // Fills a map from level (IdNivel) to the classes at that level, starting at
            // manageFamilyClass and going depth-first through cManageFamilyClass.Select. The root
            // is added only when the map is empty. For root level 1 with children A and B at level
            // 2, and C under A at level 3, the result is {1:[root], 2:[A, B], 3:[C]}. Children
            // with a null or empty Id are skipped, and the passed map itself is filled and
            // returned.
            List<ManageFamilyClass> ManageFamilyClasses = new List<ManageFamilyClass>();

            if (manageFamilyClasses.Count == 0)
            {
                ManageFamilyClasses.Add(manageFamilyClass);
                manageFamilyClasses.Add(manageFamilyClass.IdNivel, ManageFamilyClasses);
            }

            List<ManageFamilyClass> ManageFamilyClassesChildren = new List<ManageFamilyClass>();
            cManageFamilyClass.Select(out ManageFamilyClassesChildren, manageFamilyClass.Id, false, true);

            foreach (ManageFamilyClass ManageFamilyClass in ManageFamilyClassesChildren)
            {
                ManageFamilyClasses = new List<ManageFamilyClass>();
                if (ManageFamilyClass != null && ManageFamilyClass.Id != System.Guid.Empty)
                {
                    // Dictionary.Add throws on an existing key, so the level's list is removed and
                    // added back with the child appended; in effect the child is added to that
                    // list.
                    if (manageFamilyClasses.ContainsKey(ManageFamilyClass.IdNivel))
                    {
                        if (manageFamilyClasses.TryGetValue(ManageFamilyClass.IdNivel, out ManageFamilyClasses))
                        {
                            manageFamilyClasses.Remove(ManageFamilyClass.IdNivel);
                        }
                    }
                    ManageFamilyClasses.Add(ManageFamilyClass);
                    manageFamilyClasses.Add(ManageFamilyClass.IdNivel, ManageFamilyClasses);
                    // Recursion adds the child's own children before the next sibling is read.
                    manageFamilyClasses = GetSubClasses(ManageFamilyClass, manageFamilyClasses);
                }
            }

            return manageFamilyClasses;
        }

        /// <summary>
        /// Hand cursor shows that clicking the image opens the picker.
        /// </summary>
        private void image_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }

        private void image_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Activating an Image cell opens the picker and writes the bitmap to cell 3 and the path
        /// to cell 5, which update that row's Image and ImagePath; FamilyItem then copies ImagePath
        /// into the saved type.
        /// </summary>
        private void grdTipos_CellActivated(object sender, Infragistics.Windows.DataPresenter.Events.CellActivatedEventArgs e)
        {
            if(e.Cell.Field.Name == "Image")
            {
                DataRecord Record = e.Cell.Record;
                var path = string.Empty;
                var bitmapImage = IxviRio.UpdateBIM.Core.AppCore.cargarImagen(out path);
                if (bitmapImage != null && !string.IsNullOrEmpty(path))
                {
                    Record.Cells[3].Value = bitmapImage;
                    Record.Cells[5].Value = path;
                }
            }
            
        }

        /// <summary>
        /// Activating a Borrar cell asks to confirm deleting the user named in cell 0, and reloads
        /// the list only when the delete returns true.
        /// </summary>
        private void grdUsers_CellActivated(object sender, Infragistics.Windows.DataPresenter.Events.CellActivatedEventArgs e)
        {
            if (e.Cell.Field.Name == "Borrar")
            {
                var usuario = e.Cell.Record.Cells[0].Value.ToString();
                if (Mensajes.PreguntarSiNo(string.Format(Conversion.Idioma("¿Desea eliminar el usuario {0}?"),usuario)))
                {
                    if (cManageManufacturer.DeleteUserManufacturer(manageManufacturer.Id, usuario, manageManufacturer)== true)
                    {
                        this.CargarUsuariosManufacturer();
                    }
                }

            }

        }

        /// <summary>
        /// Checking a row changes the checked count shown in the column header.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            //Esto funciona cada vez que se marca el checkbox
            SetCheckedQuantity();


        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            //Esto funciona cada vez que se desmarca el checkbox
            SetCheckedQuantity();
        }

        /// <summary>
        /// A new source means a new row set, so the count is recomputed.
        /// </summary>
        private void grdTipos_DataSourceChanged(object sender, RoutedPropertyChangedEventArgs<System.Collections.IEnumerable> e)
        {
            SetCheckedQuantity();
            
        }

        /// <summary>
        /// Sets the name column header to "Tipos" or "Materiales" plus checked/total, e.g. "Tipos
        /// (3/5)" with three of five rows checked. "Materiales" is used only while btnMaterial is
        /// visible and checked, and with no DataSource the header is plain "Tipos".
        /// </summary>
        private void SetCheckedQuantity()
        {
            int isEnBD = 0;
            grdTipos.FieldLayouts[0].Fields["TiposName"].Label= Conversion.Idioma("Tipos");
            if (grdTipos.DataSource != null)
            {
                foreach (Record rcTipos in grdTipos.Records)
                {
                    if ((((DataRecord)rcTipos).DataItem as ManageFamilyTypesViewModel).EnBD)
                    {

                        isEnBD++;
                    }
                }

                if (this.btnMaterial.Visibility == Visibility.Visible)
                {
                    if (this.btnMaterial.IsChecked == true)
                    {
                        grdTipos.FieldLayouts[0].Fields["TiposName"].Label = Conversion.Idioma("Materiales") + " (" + isEnBD.ToString() + "/" + grdTipos.Records.Count.ToString() + ")";
                        return;
                    }
                }
                grdTipos.FieldLayouts[0].Fields["TiposName"].Label = Conversion.Idioma("Tipos") + " (" + isEnBD.ToString() + "/" + grdTipos.Records.Count.ToString() + ")";
            }
        }
        
        /// <summary>
        /// Closes without setting DialogResult, so nothing is returned as saved.
        /// </summary>
        private void btnCerrar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Drags the borderless window by its top row. WPF's DragMove throws unless the left button
        /// is down, so that is checked first.
        /// </summary>
        private void grdPrincipal_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                System.Windows.Point mousePosition = e.GetPosition(sender as IInputElement);
                if (grdPrincipal != null && grdPrincipal.ActualWidth != 0 && grdPrincipal.ActualHeight != 0 &&
                    mousePosition.Y < grdPrincipal.RowDefinitions[0].ActualHeight)
                {
                    this.DragMove();
                }
            }
        }

        private void grdPrincipal_MouseMove(object sender, MouseEventArgs e)
        {
            SetGridCursor(sender, e);
        }

        /// <summary>
        /// Hand cursor over the draggable top row, arrow everywhere else.
        /// </summary>
        private void SetGridCursor(object sender, MouseEventArgs e)
        {
            System.Windows.Point mousePosition = e.GetPosition(sender as IInputElement);
            if (grdPrincipal != null && grdPrincipal.ActualWidth != 0 && grdPrincipal.ActualHeight != 0 &&
                mousePosition.Y < grdPrincipal.RowDefinitions[0].ActualHeight)
            {
                this.Cursor = System.Windows.Input.Cursors.Hand;
            }
            else
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// After confirming, shows the Revit preview when IdImageRevit is set and the placeholder
        /// otherwise. It clears the item's IdImage, ImageRuta and Image so the save no longer
        /// carries the chosen image; for the manufacturer only ImagePath is cleared.
        /// </summary>
        private void btnBorrarImagen_Click(object sender, RoutedEventArgs e)
        {
            if (Mensajes.PreguntarSiNo(Conversion.Idioma("¿Quiere eliminar la imagen? Si la elimina, se mostrará la imagen por defecto del objeto de Revit.")) == true)
            {
                var ac = new AppCore();

                if (this.manageFamilyItem.IdImageRevit != null && this.manageFamilyItem.IdImageRevit != System.Guid.Empty)
                    this.image.Source = (System.Windows.Media.ImageSource)Consultas.getMainImage((System.Guid)this.manageFamilyItem.IdImageRevit, true);
                else
                    this.image.Source = ac.ByteArrayToBitmapImage2(null, string.Empty);
                
                this.btnBorrarImagen.Visibility = Visibility.Hidden;
                this.manageFamilyItem.IdImage = System.Guid.Empty;
                this.manageFamilyItem.ImageRuta = "";
                this.manageFamilyItem.Image = null;
                this.manageManufacturer.ImagePath = "";
            }

        }

        /// <summary>
        /// Row model for the type grid. Setters raise PropertyChanged only when the value changes,
        /// except that string, image and IdImage setters also raise whenever the old value is null,
        /// even when null is set again.
        /// </summary>
        public class ManageFamilyTypesViewModel : INotifyPropertyChanged
        {
            bool enBD;
            string tiposUniqueId;
            string tiposNameOriginal;
            string tiposName;
            string imagePath;
            BitmapImage image;
            Guid idTipos;
            Guid idItem;
            Guid? idImage;

            public ManageFamilyTypesViewModel() { }

            /// <summary>
            /// Bound to the row's checkbox; FamilyItem saves only rows where it is true, and
            /// CommunityViewModel listens for its changes.
            /// </summary>
            public bool EnBD { 
                get { return enBD; } 
                set { if (enBD != value) {
                        enBD = value;
                        OnPropertyChanged("EnBD");
                    } } }
            public string TiposUniqueId {
                get { return tiposUniqueId; }
                set { if (tiposUniqueId == null || tiposUniqueId != value) {
                        tiposUniqueId = value;
                        OnPropertyChanged("TiposUniqueId");
                    } } }
            public string TiposNameOriginal { 
                get { return tiposNameOriginal; } 
                set { if (tiposNameOriginal == null || tiposNameOriginal != value) {
                        tiposNameOriginal = value;
                        OnPropertyChanged("TiposNameOriginal");
                    } } }
            public string TiposName { 
                get { return tiposName; } 
                set { if (tiposName == null || tiposName != value) {
                        tiposName = value;
                        OnPropertyChanged("TiposName");
                    } } }
            public string ImagePath { 
                get { return imagePath; } 
                set { if (imagePath == null || imagePath != value) {
                        imagePath = value;
                        OnPropertyChanged("ImagePath");
                    } } }
            public BitmapImage Image { 
                get { return image; } 
                set { if (image == null || image != value) {
                        image = value;
                        OnPropertyChanged("Image");
                    } } }
            public Guid IdTipos { 
                get { return idTipos; } 
                set { if (idTipos != value) {
                        idTipos = value;
                        OnPropertyChanged("IdTipos");
                    } } }
            public Guid IdItem { 
                get { return idItem; } 
                set { if (idItem != value) {
                        idItem = value;
                        OnPropertyChanged("IdItem");
                    } } }
            public Guid? IdImage { 
                get { return idImage; } 
                set { if (idImage == null || idImage != value) {
                        idImage = value;
                        OnPropertyChanged("IdImage");
                    } } }


            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Safe to call with no subscribers, since the handler is checked for null.
            /// </summary>
            void OnPropertyChanged(string prop)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        /// <summary>
        /// Grid DataContext holding the row models in Members, plus a header value that checks or
        /// unchecks them all.
        /// </summary>
        public class CommunityViewModel : INotifyPropertyChanged
        {
            public CommunityViewModel(List<ManageFamilyTypesViewModel> members)
            {
                Members = members;

                // Subscribes to each row with a non-empty name; the name is upper-cased once here,
                // and an EnBD change refreshes AllMembersAreChecked only for rows whose name is in
                // Variables.TiposExistentesEnFamiliaEnBD.
                foreach (var member in members)
                {
                    var name = member.TiposName.ToUpper();
                    if (!string.IsNullOrEmpty(name))
                    {
                        member.PropertyChanged += (sender, e) => {
                            if (e.PropertyName == "EnBD" && Variables.TiposExistentesEnFamiliaEnBD!=null &&
                            Variables.TiposExistentesEnFamiliaEnBD.Contains(name))
                            {
                                OnPropertyChanged("AllMembersAreChecked");
                            }
                        };
                    }
                }
            }

            public List<ManageFamilyTypesViewModel> Members { get; private set; }

            /// <summary>
            /// True or false when every member has the same EnBD, and null when they differ or the
            /// list is empty: [true, true, false] gives null at the third member.
            /// </summary>
            public bool? AllMembersAreChecked
            {
                get
                {
                    bool? result = null;
                    for (int index = 0; index < Members.Count; ++index)
                    {
                        if (index == 0)
                        {
                            result = Members[0].EnBD;
                        }
                        else if (result != Members[index].EnBD)
                        {
                            result = null;
                            break;
                        }
                    }
                    return result;
                }
                // A null value is ignored; otherwise every member gets the value, and each change
                // raises its own EnBD notification.
                set
                {
                    if (value == null)
                        return;

                    foreach (var member in Members)
                    {
                        member.EnBD = value.Value;
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Raises notifications such as AllMembersAreChecked so the header checkbox binding is
            /// refreshed.
            /// </summary>
            void OnPropertyChanged(string prop)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
    }
}
