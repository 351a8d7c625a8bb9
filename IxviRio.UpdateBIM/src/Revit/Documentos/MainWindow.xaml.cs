/*
 * Backs a dockable Revit pane that shows the UpdateBIM family behind the current selection.
 * cargarTipo calls cargarListaElementosSeleccionados, which analyses the selected ids, checks that
 * they share one Version and type, and looks up the family by the Guid inside that Version. It
 * then fills the attachment grid, names, descriptions and thumbnail. The looked-up family, the
 * manufacturer slug and the familiaVisible flag are shared fields that the link, web and JSON
 * handlers read later. The JSON button exports one element and posts it to the portal, and grid
 * rows are downloaded or opened.
 */
#region Reference

using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Controls;
using Control = System.Windows.Controls.UserControl;
using UserControl = System.Windows.Controls.UserControl;
using Autodesk.Revit.DB;
using IxviRio.UpdateBIM.Core;
using Infragistics.Windows.DataPresenter;
using RestSharp;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Input;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using IxviRio.UpdateBIM.Manage.Model;
using System.Linq;
using IxviRio.UpdateBIM.Revit.Json;
using Autodesk.Revit.Exceptions;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Data;
using static IxviRio.UpdateBIM.Core.Conversion;

#endregion

namespace IxviRio.UpdateBIM.Revit.Documentos
{
    public partial class MainWindow : Page, INotifyPropertyChanged, System.IDisposable, IDockablePaneProvider
    {
        public ExternalCommandData eData;
        public Autodesk.Revit.DB.Document doc;
        public UIDocument uidoc;
        /// <summary>
        /// Manufacturer slug filled by SetFamilyInformation and appended to the manufacturer page
        /// address in manufacturerName_MouseDown; reset to empty whenever the lookup fails.
        /// </summary>
        string slug;
        /// <summary>
        /// Set true by cargarTipo after a successful lookup and false after a failed one; gates the
        /// family and manufacturer links and the hand cursor.
        /// </summary>
        bool familiaVisible;
        private Request m_request;

        public Request Request
        {
            get { return m_request; }
            private set { m_request = value; }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Registers the page itself as the pane content, opening as a tab behind Revit's Project
        /// Browser.
        /// </summary>
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;

            data.InitialState = new DockablePaneState
            {
                DockPosition = DockPosition.Tabbed,
                TabBehind = DockablePanes.BuiltInDockablePanes.ProjectBrowser
            };
        }

        /// <summary>
        /// Family record of the current selection, replaced through the out parameter of
        /// cManageFamilyItem.SelectById on each lookup and read by SetFamilyInformation, SetImage,
        /// the link handlers, the JSON export and ExisteJsonEnBD.
        /// </summary>
        IxviRio.UpdateBIM.Manage.Model.ManageFamilyItem family = new IxviRio.UpdateBIM.Manage.Model.ManageFamilyItem();

        /// <summary>
        /// Starts in the same empty state that cargarTipo restores after a failed lookup: no grid
        /// data, placeholder image, hidden descriptions and buttons, and a DataContext whose
        /// SelectRow command drives row downloads.
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();
            Request = new Request();
            grdDocumentData.DataSource = null;
            familyName.Text = Idioma("Ningún elemento seleccionado");
            typeName.Text = "";
            familyImage.Visibility = Visibility.Collapsed;
            familyImage.Source = AppCore.LoadBitmapImageResource("RibbonImages.NoImage.png");

            manufacturerName.Text = "";
            description.Visibility = Visibility.Collapsed;
            descriptionFamily.Visibility = Visibility.Collapsed;
            slug = "";
            btnInfoWeb.Visibility = Visibility.Collapsed;
            btnCrearJson.Visibility = Visibility.Collapsed;
            this.DataContext = new ViewModel { SelectRow = new MyCommnad() };
        }

        /// <summary>
        /// Hands the request over and disables the whole page straight after.
        /// </summary>
        public void MakeRequest(RequestId request)
        {
            Request.Make(request);
            this.IsEnabled = false;
        }

        //Buscar tipo que se está visualizando
        internal async void cargarTipo()
        {
            // Every control change below goes through Dispatcher.Invoke, so the pane controls are
            // only touched on their own UI thread.
            var correcto = cargarListaElementosSeleccionados(out int returnOption);
            if (!correcto)
            {
                this.Dispatcher.Invoke(() =>
                {
                    familiaVisible = false;
                    // Options 0, 1, 2 and 4 pick the message; any other value leaves the current
                    // familyName text unchanged while the rest is still cleared.
                    switch (returnOption)
                    {
                        case 0:
                            familyName.Text = Idioma("Ningún elemento seleccionado");
                            break;
                        case 1:
                            familyName.Text = Idioma("Ningún elemento de UpdateBIM seleccionado");
                            break;
                        case 2:
                            familyName.Text = Idioma("Elementos distintos seleccionados");
                            break;
                        case 4:
                            familyName.Text = Idioma("Debe iniciar sesión en UpdateBIM");
                            break;
                        default:
                            break;
                    }
                    // Clears everything SetDocuments, SetFamilyInformation and SetImage may have
                    // filled, so no data from an earlier selection stays visible.
                    grdDocumentData.DataSource = null;
                    typeName.Text = "";
                    familyImage.Visibility = Visibility.Collapsed;
                    familyImage.Source = AppCore.LoadBitmapImageResource("RibbonImages.NoImage.png");
                    manufacturerName.Text = "";
                    description.Visibility = Visibility.Collapsed;
                    descriptionFamily.Visibility = Visibility.Collapsed;
                    slug = "";
                    btnInfoWeb.Visibility = Visibility.Collapsed;
                    btnCrearJson.Visibility = Visibility.Collapsed;
                });
            }
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    familiaVisible = true;
                });
            }
        }

        /// <summary>
        /// Returns true only when every selected element is an UpdateBIM element of the same
        /// Version and type and its family is found with non-empty manufacturer and item ids.
        /// returnOption reports the outcome: 4 not logged in, 0 nothing selected or no active
        /// document, 1 no UpdateBIM element or failed lookup, 2 mixed or partly recognized
        /// selection, 3 success.
        /// </summary>
        internal bool cargarListaElementosSeleccionados(out int returnOption)
        {
            List<Model_Document> listaObjetosIxviRio;
            var algo = false;
            returnOption = 0;

            if (App._idUser == Guid.Empty)
            {
                returnOption = 4;
                return algo;
            }
            if (App.UIApplication.ActiveUIDocument != null)
            {
                try
                {
                    // An empty selection skips all checks and leaves returnOption at 0.
                    var ids = App.UIApplication.ActiveUIDocument.Selection.GetElementIds();
                    if (ids.Count > 0)
                    {
                        listaObjetosIxviRio = new List<Model_Document>();
                        listaObjetosIxviRio = AnalizarDocumentosEnObjetos.Analizar(ids, this);
                        // Every selected element must be recognized: with 3 ids and 2 recognized
                        // elements the result is 2, and with 3 ids and none recognized it is 1.
                        if (ids.Count == listaObjetosIxviRio.Count && listaObjetosIxviRio.Count > 0)
                        {
                            // Counts the elements whose Version or type differs from the first
                            // one; any such element marks the selection as mixed.
                            if (listaObjetosIxviRio.FindAll(x => x.Version != listaObjetosIxviRio[0].Version || x.NameType != listaObjetosIxviRio[0].NameType).Count == 0)
                            {
                                if (Guid.TryParse(listaObjetosIxviRio[0].Version.Split('_')[1], out Guid idItem) && cManageFamilyItem.SelectById(out family, idItem) && family.IdManufacturer != Guid.Empty && family.IdItem != Guid.Empty)
                                {
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        // All three read the family field just filled by
                                        // SelectById; SetFamilyInformation also fills slug for the
                                        // manufacturer link.
                                        SetDocuments(listaObjetosIxviRio);
                                        SetFamilyInformation(listaObjetosIxviRio);
                                        SetImage();

                                         // The JSON button is shown only to an admin of the
                                         // family's manufacturer, and only when the first selected
                                         // element is a still-valid FamilyInstance whose MEP model
                                         // has a connector manager; every other path collapses it.
                                         if (cManageManufacturer.IsUserAdminManufacturer(family.IdManufacturer, AppCore.getUser()))
                                        {
                                            if (listaObjetosIxviRio[0].Element is Autodesk.Revit.DB.FamilyInstance familyInstance)
                                            {
                                                if (familyInstance.IsValidObject)
                                                {
                                                    if(familyInstance.MEPModel?.ConnectorManager != null)
                                                    {
                                                        btnCrearJson.Visibility = Visibility.Visible;
                                                    }
                                                    else
                                                    {
                                                        btnCrearJson.Visibility = Visibility.Collapsed;
                                                    }
                                                }
                                                else
                                                {
                                                    btnCrearJson.Visibility = Visibility.Collapsed;
                                                }
                                            }
                                            else
                                            {
                                                btnCrearJson.Visibility = Visibility.Collapsed;
                                            }
                                        }
                                        else
                                        {
                                            btnCrearJson.Visibility = Visibility.Collapsed;
                                        }
                                        
                                        btnInfoWeb.Visibility = Visibility.Visible;
                                        // Publishes the current Version and type name in static
                                        // fields of AnalizarDocumentosEnObjetos.
                                        AnalizarDocumentosEnObjetos.vFile = listaObjetosIxviRio[0].Version;
                                        AnalizarDocumentosEnObjetos.typeN = listaObjetosIxviRio[0].NameType;
                                    });
                                    // 3 marks success, so cargarTipo only sets familiaVisible and
                                    // skips the reset branch.
                                    returnOption = 3;
                                    algo = true;
                                }
                                else
                                {
                                    returnOption = 1;
                                }
                            }
                            else
                            {
                                returnOption = 2;
                            }
                        }
                        else
                        {
                            if (listaObjetosIxviRio.Count > 0)
                            {
                                returnOption = 2;
                            }
                            else
                            {
                                returnOption = 1;
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
            return algo;
        }

        private void SetDocuments(List<Model_Document> listaObjetosIxviRio)
        {
            /*Obtener los documentos adjuntos*/
            List<DocumentAttachment> documents = new List<DocumentAttachment>();
            // Attachments are looked up by the first element's Version and type; an empty result
            // sets the grid source to null rather than to an empty list.
            documents = AnalizarDocumentosEnObjetos.BuscarDocumentos(listaObjetosIxviRio[0].Version, listaObjetosIxviRio[0].NameType);
            grdDocumentData.DataSource = documents.Count > 0 ? documents : null;
        }

        private void SetFamilyInformation(List<Model_Document> listaObjetosIxviRio)
        {
            // The labels change only when the type list loads; if it does not, the texts from the
            // previous state stay.
            if (cManageFamilyItem.SelectTipos(out List<ManageFamilyTypes> family_Types, family.IdItem, family.IdManufacturer))
            {
                cManageManufacturer.SelectNameById(out string manufacturername, family.IdManufacturer);
                cManageManufacturer.SelectSlugById(out slug, family.IdManufacturer);

                // Picks the type entry whose name equals the selected type name, or null when none
                // matches.
                var typeDescription = family_Types.Where(x => x.TiposName == listaObjetosIxviRio[0].NameType).FirstOrDefault();

                manufacturerName.Text = manufacturername;
                familyName.Text = family.ItemName;
                typeName.Text = listaObjetosIxviRio[0].NameType;

                if (typeDescription != null && !string.IsNullOrEmpty(typeDescription.Description))
                {
                    description.Visibility = Visibility.Visible;
                    description.Text = typeDescription.Description;
                }
                else
                    description.Visibility = Visibility.Collapsed;

                // A group family shows its description block even when the description is empty.
                if (family.IsGroup || !string.IsNullOrEmpty(family.Description))
                {
                    descriptionFamily.Visibility = Visibility.Visible;
                    descriptionFamily.Text = family.Description;
                }
                else
                    descriptionFamily.Visibility = Visibility.Collapsed;
            }
        }

        private void SetImage()
        {
            // IdImage wins over IdImageRevit, and null or empty Guids are skipped; if neither
            // gives a thumbnail, the bundled NoImage resource is shown.
            BitmapImage bitmapImage = null;

            if (family.IdImage != null && family.IdImage != Guid.Empty)
                bitmapImage = Consultas.getThumbnail((Guid)family.IdImage);
            else if (family.IdImageRevit != null && family.IdImageRevit != Guid.Empty)
                bitmapImage = Consultas.getThumbnail((Guid)family.IdImageRevit);

            familyImage.Visibility = Visibility.Visible;
            familyImage.Source = bitmapImage != null ? bitmapImage : AppCore.LoadBitmapImageResource("RibbonImages.NoImage.png");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(
                this, new PropertyChangedEventArgs(propertyName));
        }

        private void grdDocumentData_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            try
            {
                e.FieldLayout.Settings.AutoGenerateFields = true;
                e.FieldLayout.Settings.AutoFitMode = AutoFitMode.Never;
                e.FieldLayout.Fields["Id"].Visibility = Visibility.Collapsed;
                e.FieldLayout.Fields["IdData"].Visibility = Visibility.Collapsed;
                e.FieldLayout.Fields["IdFamilyItem"].Visibility = Visibility.Collapsed;
                e.FieldLayout.Fields["MD5"].Visibility = Visibility.Collapsed;
                e.FieldLayout.Fields["IdManufacturer"].Visibility = Visibility.Collapsed;
            }

            catch(Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Opens the active row's attachment. Rows lacking a data id, a name or a manufacturer id
        /// are ignored, but the wait cursor is still set and restored.
        /// </summary>
        private void grdDocumentData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DocumentAttachment selectedItem = new DocumentAttachment();
            selectedItem = grdDocumentData.SelectedItems.DataPresenter.ActiveDataItem as DocumentAttachment;
            if (selectedItem != null)
            {
                Guid idData = selectedItem.IdData;
                string name = selectedItem.Name;
                Guid fabricante = selectedItem.IdManufacturer;
                this.Cursor = Cursors.Wait;
                if (idData != Guid.Empty && !string.IsNullOrEmpty(name) && fabricante != Guid.Empty)
                {
                    cDocumentAttachment.VisualiceDocumentAttachment(idData, name, selectedItem.IdManufacturer);
                }
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Acts only after a successful lookup. The family's public detail page is opened through
        /// shell execute, so the default browser handles it, and any failure is shown as an error
        /// together with the address.
        /// </summary>
        private void familyName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (familiaVisible)
            {
                string url = "https://portal.example/public/content/detail#" + family.IdItem.ToString();
                try
                {
                    ProcessStartInfo sInfo = new ProcessStartInfo(url);
                    sInfo.FileName = url;
                    sInfo.UseShellExecute = true;
                    Process.Start(sInfo);
                }
                catch (Exception)
                {
                    Mensajes.MostrarError(Idioma("Could not open the link: ") + url);
                }
            }
        }

        /// <summary>
        /// Builds the manufacturer page from slug, with the same visibility gate and error handling
        /// as the family link.
        /// </summary>
        private void manufacturerName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (familiaVisible)
            {
                string url = "https://portal.example/manufacturers/" + slug;
                try
                {
                    ProcessStartInfo sInfo = new ProcessStartInfo(url);
                    sInfo.FileName = url;
                    sInfo.UseShellExecute = true;
                    Process.Start(sInfo);
                }
                catch
                {
                    Mensajes.MostrarError(Idioma("Could not open the link: ") + url);
                }
            }
        }

        private void link_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// The hand cursor appears over the links only while familiaVisible is true, matching the
        /// gate in the click handlers.
        /// </summary>
        private void link_MouseEnter(object sender, EventArgs e)
        {
            if (familiaVisible)
            {
                this.Cursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Manufacturer admins are sent to the non-public content detail page and everyone else to
        /// the public one; the item Guid is appended in both cases.
        /// </summary>
        private void BtnInfoWeb_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string url;
            if (cManageManufacturer.IsUserAdminManufacturer(family.IdManufacturer, AppCore.getUser()))
            {
                 url = "https://portal.example/content/detail#" + family.IdItem.ToString();
            }
            else
            {
                 url = "https://portal.example/public/content/detail#" + family.IdItem.ToString();
            }
            
            try
            {
                ProcessStartInfo sInfo = new ProcessStartInfo(url);
                sInfo.FileName = url;
                sInfo.UseShellExecute = true;
                Process.Start(sInfo);
            }
            catch (Exception)
            {
                Mensajes.MostrarError(Idioma("Could not open the link: ") + url);
            }


        }

        /// <summary>
        /// Sets the context menu item's caption through Idioma when the item is created.
        /// </summary>
        private void MenuItem_Initialized(object sender, EventArgs e)
        {
            if (sender is System.Windows.Controls.MenuItem menuItem)
            {
                menuItem.Header = Idioma("Descargar archivo...");
            }
        }

        /// <summary>
        /// Admin rights are checked again at click time. The export runs only when exactly one
        /// element is selected, and the upload runs only if the exported path exists on disk.
        /// </summary>
        private void BtnCrearJson_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (cManageManufacturer.IsUserAdminManufacturer(family.IdManufacturer, AppCore.getUser()))
            {
                string ficheroJson = string.Empty;
                if (family.IdItem != Guid.Empty )
                {
                    var ids = App.UIApplication.ActiveUIDocument.Selection.GetElementIds();
                    if (ids.Count == 1)
                    {
                        foreach (var id in ids)
                        {
                            ficheroJson = ExportarJson.ExportarArchivoJson(App.Document, id);
                        }
                    }
                    if (System.IO.File.Exists(ficheroJson))
                    {
                        AlmacenarJsonEnBD(ficheroJson);
                    }
                }
            }
        }

        /// <summary>
        /// Attachments with the same file name are deleted after a successful upload, but only if the
        /// user confirms. Declining stops the whole upload.
        /// </summary>
        private void AlmacenarJsonEnBD(string ficheroJson)
        {
            // Collects same-named attachments up front so they can be deleted after the upload.
            if (ExisteJsonEnBD(ficheroJson, out List<DocumentAttachment> documents))
            {
                if (!Mensajes.PreguntarSiNo(Idioma("Ya existe el archivo Json \n¿Quiere Sobreescribirlo?")))
                {
                    return;
                }
            }

            // The base address is read through Conexiones.Direccion under the key UrlPortal.
            RestClient client = new RestClient(Conexiones.Direccion("UrlPortal", "https://portal.example") + "/FamilyItems/upload_document");

            /*Enviar archivo Json a la base de datos*/
            RestRequest request = new RestRequest(Method.POST);
            var content = System.IO.File.ReadAllBytes(ficheroJson);

            // The file is sent as a data URI with base64 content, and file_length is the raw byte
            // count: a 3-byte file gives a 4-character base64 string and a file_length of 3. The
            // token is read through AppCore.GetValorRegistroString.
            request.AddJsonBody(new
            {
                name = "",
                document = "data:application/json;base64," + Convert.ToBase64String(content),
                file_length = content.Length,
                token = AppCore.GetValorRegistroString("SOFTWARE\\IXVIRIO\\UpdateBIM", "accessToken"),
                itemId = family.IdItem,
                file_name = Path.GetFileName(ficheroJson)
            });

            IRestResponse a = client.Execute(request);
            Console.WriteLine(a.Content);
            // On success the Revit selection is cleared. Any other status shows an error.
            if (a.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // Old attachments are removed only after the new one is stored, so a failed upload
                // leaves them in place; each delete is a separate request.
                foreach (var document in documents)
                {
                    DeleteDocumentAttachment(document);
                }
                Mensajes.MostrarInfo(Idioma("Se ha completado la generación del archivo .json"));
                App.UIApplication.ActiveUIDocument.Selection.SetElementIds(new List<ElementId>());
            }
            else
            {
                Mensajes.MostrarError(Idioma("No se ha podido almacenar el archivo .json"));
            }
        }

        private void DeleteDocumentAttachment(DocumentAttachment documentAttachment)
        {
            // Sends the attachment id, the item id and the access token to the delete endpoint;
            // the response content is only written to the console and its status is not checked.
            RestClient client = new RestClient(Conexiones.Direccion("UrlPortal", "https://portal.example") + "/FamilyItems/delete_document");

            RestRequest request = new RestRequest(Method.POST);
            request.AddJsonBody(new
            {
                attachmentId = documentAttachment.Id,
                token = AppCore.GetValorRegistroString("SOFTWARE\\IXVIRIO\\UpdateBIM", "accessToken"),
                itemId = family.IdItem,
            });
            IRestResponse a = client.Execute(request);
            Console.WriteLine(a.Content);
        }

        /// <summary>
        /// Looks up the family's attachments under the key manufacturer_item_MD5 and the type
        /// ItemName plus "json", then keeps those whose Name equals the file name of the exported
        /// path. For C:\tmp\Foo.json, two attachments named Foo.json are both returned and the
        /// result is true; no match gives false and an empty list.
        /// </summary>
        private bool ExisteJsonEnBD(string ficheroJson, out List<DocumentAttachment> documents)
        {
            bool result = false;
            List<DocumentAttachment> documentAttachments = AnalizarDocumentosEnObjetos.BuscarDocumentos(family.IdManufacturer + "_" + family.IdItem + '_' + family.MD5, family.ItemName + "json");
            documents = new List<DocumentAttachment>();
            if (documentAttachments.Count > 0)
            {
                foreach (DocumentAttachment documentAttachment in documentAttachments)
                {
                    if (documentAttachment.Name == Path.GetFileName(ficheroJson))
                    {
                        result = true;
                        documents.Add(documentAttachment);
                    }
                }
            }
            return result;
        }
    }
    /// <summary>
    /// Maps a file path to an icon file name by its extension, ignoring case: "Manual.PDF" gives
    /// ".pdf" and pdf.png, an unknown or missing extension gives generic.png, and a non-string
    /// value gives null.
    /// </summary>
    public class FileTypeToImageConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string path = value as string;
            if (path != null)
            {
                switch (System.IO.Path.GetExtension(path).ToLower())
                {
                    case ".doc":
                    case ".docx":
                        return "document.png";
                    case ".xls":
                    case ".xlsx":
                        return "spreadsheet.png";
                    case ".ppt":
                    case ".pptx":
                        return "presentation.png";
                    case ".pdf":
                        return "pdf.png";
                    default:
                        return "generic.png";
                }
            }
            return null;
        }

        /// <summary>
        /// Conversion works one way only; converting back throws.
        /// </summary>
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// Page DataContext, exposing the SelectRow command set in the MainWindow constructor.
    /// </summary>
    public class ViewModel
    {
        public MyCommnad SelectRow { get; set; }
    }
    /// <summary>
    /// Command that selects and activates the clicked record and then downloads its attachment into
    /// a folder; CanExecute always returns true.
    /// </summary>
    public class MyCommnad : System.Windows.Input.ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // Selecting and activating the record first makes it the DataPresenter's
            // ActiveDataItem, which is read next.
            DataRecord record = (parameter as DataRecordCellArea).Record;
            record.IsSelected = true;
            record.IsActive = true;
            DocumentAttachment selectedItem = new DocumentAttachment();
            selectedItem = record.DataPresenter.ActiveDataItem as DocumentAttachment;

            if (selectedItem!=null) 
            { 
                Guid idioma = selectedItem.IdData;
                string name = selectedItem.Name; 
                Guid fabricante=selectedItem.IdManufacturer; 
                // Downloads only when the data id, the name and the manufacturer id are all
                // present; otherwise nothing happens.
                if (idioma != Guid.Empty && !string.IsNullOrEmpty(name)&& fabricante!=Guid.Empty ) 
                { 
                    cDocumentAttachment.DownloadOnFolderDocumentAttachment(idioma, name, selectedItem.IdManufacturer); 
                } 
            }
        }
    }
    /// <summary>
    /// One analysed selected element: its family and type names, the Version key whose second
    /// underscore-separated part holds the item Guid, and the Revit element and category.
    /// </summary>
    public class Model_Document
    {
        public string NameFamily { get; set; }
        public string NameType { get; set; }
        public string Version { get; set; }
        public Element Element { get; set; }
        public Category Category { get; set; }
    }
    /// <summary>
    /// Returns the same fixed Guid on each call, so every caller refers to the same pane.
    /// </summary>
    public static class PaneIdentifiers
    {
        public static Guid GetManagerPaneIdentifier()
        {
            return new Guid("515C6FD2-086D-4B13-8AE8-B537D02264C1");
        }
    }
}
