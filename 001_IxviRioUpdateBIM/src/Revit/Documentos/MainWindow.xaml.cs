/*
 * A Revit dockable page that shows the documents and catalogue details of the family selected in
 * the active model, and lets manufacturer admins upload a JSON export of it. cargarTipo calls
 * cargarListaElementosSeleccionados, which checks the login and the selection, looks up the family
 * item and fills the grid, labels and image through SetDocuments, SetFamilyInformation and
 * SetImage. Those helpers share the family, slug and familiaVisible fields, so the link handlers
 * and the JSON upload only work after a successful load. The JSON path exports the single selected
 * element, checks for attachments with the same file name, uploads the file and then deletes the
 * older attachments.
 */
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Revit.Json;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using RestSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace IxviRio.UpdateBIM.Revit.Documentos
{
    /// <summary>
    /// Lógica de interacción para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Page, INotifyPropertyChanged, IDisposable, IDockablePaneProvider
    {
        #region variables
        public ExternalCommandData eData = null;
        public Document doc = null;
        public UIDocument uidoc = null;
        public Request Request { get; private set; }
        /// <summary>
        /// Holds the catalogue item found for the current selection; it is replaced by the out
        /// argument of SelectById on each lookup and read by every later handler.
        /// </summary>
        private ManageFamilyItem family = new ManageFamilyItem();
        /// <summary>
        /// Manufacturer slug filled by SetFamilyInformation and used to build the manufacturer page
        /// link; it is reset to empty whenever the panel is cleared.
        /// </summary>
        private string slug;
        /// <summary>
        /// True only after a selection loaded successfully; it gates the name and manufacturer link
        /// clicks and the hand cursor.
        /// </summary>
        private bool familiaVisible = false;
        #endregion
        #region Interface
        public void Dispose()
        {
        }
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            // The page itself becomes the pane content; Revit opens it docked on the left, as a
            // tab behind the Project Browser.
            data.FrameworkElement = this;
            data.InitialState = new DockablePaneState
            {
                DockPosition = DockPosition.Left,
                TabBehind = DockablePanes.BuiltInDockablePanes.ProjectBrowser
            };
        }
        #endregion Interface
        #region Constructor
        public MainWindow()
        {
            InitializeComponent();
            this.Request = new Request();

            // Puts the panel in the same empty state that cargarTipo restores when a load fails:
            // no grid rows, placeholder image, hidden descriptions and buttons.
            grdDocumentData.DataSource = null;
            familyName.Text = Conversion.Idioma("Ningún elemento seleccionado");
            typeName.Text = "";
            familyImage.Visibility = Visibility.Collapsed;
            familyImage.Source = AppCore.LoadBitmapImageResource("RibbonImages.NoImage.png");
            manufacturerName.Text = "";
            description.Visibility = Visibility.Collapsed;
            descriptionFamily.Visibility = Visibility.Collapsed;
            slug = "";
            btnInfoWeb.Visibility = Visibility.Collapsed;
            btnCrearJson.Visibility = Visibility.Collapsed;

            this.DataContext = new ViewModel()
            {
                SelectRow = new MyCommnad()
            };
        }
        #endregion Constructor
        public void MakeRequest (RequestId request)
        {
            // The request id is stored in Request and the page is disabled straight away, so the
            // user cannot start another action while this one is pending.
            this.Request.Make(request);
            this.IsEnabled = false;
        }
        internal async void cargarTipo()
        {
            // returnOption tells the reason for failure: 0 no active document, empty selection or
            // a caught exception; 1 nothing recognised; 2 mixed or partly recognised selection; 4
            // not logged in; 3 success.
            bool cargoCorrectamente = cargarListaElementosSeleccionados(out int returnOption);


            if (!cargoCorrectamente)
            {
                // All control updates go through the Dispatcher, because they must run on the
                // page's UI thread.
                this.Dispatcher.Invoke(() =>
                {
                    familiaVisible = false;
                    // Only the failure codes get a message; for any other code the name label
                    // keeps its previous text while the rest of the panel is cleared.
                    switch (returnOption)
                    {
                        case 0:
                            this.familyName.Text = Conversion.Idioma("Ningún elemento seleccionado");
                            break;
                        case 1:
                            this.familyName.Text = Conversion.Idioma("Ningún elemento de UpdateBIM seleccionado");
                            break;
                        case 2:
                            this.familyName.Text = Conversion.Idioma("Elementos distintos seleccionados");
                            break;
                        case 4:
                            this.familyName.Text = Conversion.Idioma("Debe iniciar sesión en UpdateBIM");
                            break;
                    }

                    grdDocumentData.DataSource = null;
                    this.typeName.Text = "";
                    this.familyImage.Visibility = Visibility.Collapsed;
                    this.familyImage.Source = AppCore.LoadBitmapImageResource("RibbonImages.NoImage.png");
                    this.manufacturerName.Text = "";
                    this.description.Visibility = Visibility.Collapsed;
                    this.descriptionFamily.Visibility = Visibility.Collapsed;
                    this.slug = "";
                    this.btnInfoWeb.Visibility = Visibility.Collapsed;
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
        internal bool cargarListaElementosSeleccionados(out int returnOption)
        {
            bool historicExist = false;
            returnOption = 0;
            // An empty user id means no session, so the selection is not read at all and the
            // caller shows the login message.
            if (App._idUser == Guid.Empty)
            {
                returnOption = 4;
                return historicExist;
            }
            if (App.UIApplication.ActiveUIDocument != null)
            {
                try
                {
                    ICollection<ElementId> selectedOld = App.UIApplication.ActiveUIDocument.Selection.GetElementIds();

                    if (selectedOld.Count > 0)
                    {
                        List<Model_Document> listaObjetosIxviRio = new List<Model_Document>();
                        // Converts the selected element ids into document models; elements the
                        // analysis does not recognise are left out of the returned list.
                        listaObjetosIxviRio = AnalizarDocumentosEnObjetos.Analizar(selectedOld, this);

                        // Equal counts mean every selected element was recognised. For example, 3
                        // selected and 3 recognised continues; 3 selected and 2 recognised gives
                        // code 2; 0 recognised gives code 1.
                        if (selectedOld.Count == listaObjetosIxviRio.Count && listaObjetosIxviRio.Count > 0)
                        {
                            // Every recognised element must share the first one's Version and
                            // NameType, which means the same family and the same type; otherwise
                            // the selection counts as mixed (code 2).
                            if (listaObjetosIxviRio.FindAll(x => x.Version != listaObjetosIxviRio[0].Version || x.NameType != listaObjetosIxviRio[0].NameType).Count == 0)
                            {
                                // Version is an underscore-separated key and its second part is
                                // the item id, the same layout ExisteJsonEnBD builds as
                                // manufacturer_item_MD5. A Version with no underscore makes this
                                // index throw, and the catch block below handles it.
                                String idManufacturerItem = listaObjetosIxviRio[0].Version.Split('_')[1];
                                if (Guid.TryParse(idManufacturerItem, out Guid idItem))
                                {
                                    // The lookup must succeed and return non-empty manufacturer
                                    // and item ids. Otherwise the selection is treated as
                                    // unrecognised, even though the version text parsed.
                                    if (cManageFamilyItem.SelectById(out family, idItem) && family.IdManufacturer != Guid.Empty && family.IdItem != Guid.Empty)
                                    {
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            // Order matters: SetFamilyInformation uses the family
                                            // just loaded and fills slug, and SetImage reads the
                                            // same family's image ids.
                                            SetDocuments(listaObjetosIxviRio);
                                            SetFamilyInformation(listaObjetosIxviRio);
                                            SetImage();
                                            // The JSON button appears only for manufacturer
                                            // admins, and only when the first element is a valid
                                            // FamilyInstance whose MEP model has a connector
                                            // manager.
                                            if (cManageManufacturer.IsUserAdminManufacturer(family.IdManufacturer, AppCore.getUser()))
                                            {
                                                if (listaObjetosIxviRio[0].Element is FamilyInstance && listaObjetosIxviRio[0].Element.IsValidObject)
                                                {
                                                    FamilyInstance element = listaObjetosIxviRio[0].Element as FamilyInstance;
                                                    if (element.MEPModel?.ConnectorManager is not null)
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
                                                btnCrearJson.Visibility = Visibility.Collapsed;

                                            btnInfoWeb.Visibility = Visibility.Visible;
                                            // Stores the shown Version and type name in static
                                            // fields of AnalizarDocumentosEnObjetos for its other
                                            // members to read.
                                            AnalizarDocumentosEnObjetos.vFile = listaObjetosIxviRio[0].Version;
                                            AnalizarDocumentosEnObjetos.typeN = listaObjetosIxviRio[0].NameType;
                                        });
                                        returnOption = 3;
                                        historicExist = true;
                                    }
                                    else
                                    {
                                        returnOption = 1; //Ningún elemento de IxviRio seleccionado
                                    }
                                }
                                else
                                {
                                    returnOption = 1; //Ningún elemento de IxviRio seleccionado
                                }
                            }
                            else
                            {
                                returnOption = 2; //Varios elementos de IxviRio seleccionado
                            }
                        }
                        else if (listaObjetosIxviRio.Count > 0)
                        {
                            returnOption = 2; //Varios elementos de IxviRio seleccionado

                        }
                        else
                        {
                            returnOption = 1; //Ningún elemento de IxviRio seleccionado
                        }

                    }
                }
                catch (Exception)
                {
                }
            }
            return historicExist;
        }

        private void SetDocuments(List<Model_Document> listaObjetosIxviRio)
        {
            var documents = new List<DocumentAttachment>();
            documents = AnalizarDocumentosEnObjetos.BuscarDocumentos(listaObjetosIxviRio[0].Version, listaObjetosIxviRio[0].NameType);
            // An empty result sets the grid source to null rather than to an empty list, which
            // matches the cleared state.
            grdDocumentData.DataSource = documents.Count > 0 ? documents : null;
        }
        private void SetFamilyInformation(List<Model_Document> listaObjetosIxviRio)
        {
            // When the type list cannot be loaded, none of the labels is changed, so they keep
            // whatever they showed before.
            if (cManageFamilyItem.SelectTipos(out var types, family.IdItem, family.IdManufacturer))
            {
                cManageManufacturer.SelectNameById(out var manufacturerNameT, family.IdManufacturer);
                cManageManufacturer.SelectSlugById(out slug, family.IdManufacturer);
                // Matches the selected type by exact name. If no type matches, the type
                // description stays hidden, but the family labels are still filled.
                var IxviRio_Type = types.Where(x => x.TiposName == listaObjetosIxviRio[0].NameType).FirstOrDefault();

                manufacturerName.Text = manufacturerNameT;
                familyName.Text = family.ItemName;
                typeName.Text = listaObjetosIxviRio[0].NameType;

                if (IxviRio_Type != null && !string.IsNullOrEmpty(IxviRio_Type.Description))
                {
                    description.Visibility = Visibility.Visible;
                    description.Text = IxviRio_Type.Description;
                }
                else
                {
                    description.Visibility = Visibility.Collapsed;
                }
                // A group family shows its description box even when the text is empty.
                if (family.IsGroup || !string.IsNullOrEmpty(family.Description))
                {
                    descriptionFamily.Visibility = Visibility.Visible;
                    descriptionFamily.Text = family.Description;
                }
                else
                {
                    descriptionFamily.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void SetImage()
        {
            BitmapImage imageSource = null;


            // The catalogue image is tried first, then the Revit image. If neither id is set, or
            // the thumbnail call returns null, the bundled NoImage resource is shown.
            if (family.IdImage != null && family.IdImage != Guid.Empty)
            {
                imageSource = Consultas.getThumbnail(family.IdImage.Value);
            }
            else if (family.IdImageRevit != null && family.IdImageRevit != Guid.Empty)
            {
                imageSource = Consultas.getThumbnail(family.IdImageRevit.Value);
            }

            this.familyImage.Visibility = Visibility.Visible;
            this.familyImage.Source = imageSource ?? AppCore.LoadBitmapImageResource("RibbonImages.NoImage.png");
        }

        #region Eventos
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Fields are generated from DocumentAttachment's properties, and the identifier and
        /// checksum columns are then hidden so that only readable columns stay in the grid.
        /// </summary>
        private void grdDocumentData_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            try
            {
                e.FieldLayout.Settings.AutoGenerateFields = true;
                e.FieldLayout.Settings.AutoFitMode = Infragistics.Windows.DataPresenter.AutoFitMode.Never;

                e.FieldLayout.Fields["Id"].Visibility = Visibility.Collapsed;
                e.FieldLayout.Fields["IdData"].Visibility = Visibility.Collapsed;
                e.FieldLayout.Fields["IdFamilyItem"].Visibility = Visibility.Collapsed;
                e.FieldLayout.Fields["MD5"].Visibility = Visibility.Collapsed;
                e.FieldLayout.Fields["IdManufacturer"].Visibility = Visibility.Collapsed;
            }
            catch (Exception)
            {
                throw;
            }
        }


        private void grdDocumentData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DocumentAttachment doc = new DocumentAttachment();

            // The active grid row is used, not a selection check, so the double-click acts on
            // whichever record the grid marks as active.
            doc = (grdDocumentData.SelectedItems.DataPresenter.ActiveDataItem as DocumentAttachment);

            if (doc != null)
            {
                Guid idData = doc.IdData;
                string name = doc.Name;
                Guid idManufacturer = doc.IdManufacturer;
                // The wait cursor covers the synchronous attachment call. The document opens only
                // when its data id, name and manufacturer id are all present.
                Cursor = Cursors.Wait;
                if (idData != Guid.Empty && !String.IsNullOrEmpty(name) && idManufacturer != Guid.Empty)
                {
                    cDocumentAttachment.VisualiceDocumentAttachment(idData, name, doc.IdManufacturer);
                }
                Cursor = Cursors.Arrow;
            }
        }

        private void familyName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (familiaVisible)
            {
                // Opens the public detail page of the loaded item, addressed by its item id in the
                // URL fragment.
                var url = "https://portal.example/public/content/detail#" + family.IdItem.ToString();
                try
                {
                    // Configurar un ProcessStartInfo para abrir el navegador
                    var psi = new ProcessStartInfo
                    {
                        FileName = url,
                        UseShellExecute = true // Necesario para abrir la URL en el navegador predeterminado
                    };

                    Process.Start(psi);
                }
                catch (Exception ex)
                {
                    // A failure to start the browser is reported to the user together with the
                    // URL, and the exception is not passed on.
                    Mensajes.MostrarError(Conversion.Idioma("Could not open the link: ")+ url);
                }
            }
        }

        private void manufacturerName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (familiaVisible)
            {
                // The manufacturer page is addressed by the slug that SetFamilyInformation loaded.
                var url = "https://portal.example/manufacturers/" + slug;
                try
                {
                    // Configurar un ProcessStartInfo para abrir el navegador
                    var psi = new ProcessStartInfo
                    {
                        FileName = url,
                        UseShellExecute = true // Necesario para abrir la URL en el navegador predeterminado
                    };

                    Process.Start(psi);
                }
                catch (Exception ex)
                {
                    Mensajes.MostrarError(Conversion.Idioma("Could not open the link: ") + url);
                } 
            }
        }
        private void link_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        private void link_MouseEnter(object sender, EventArgs e)
        {
            // The hand cursor appears only while a family is loaded, matching the condition under
            // which the link handlers act.
            if (familiaVisible)
            {
                this.Cursor = Cursors.Hand;
            }
        }

        private void BtnInfoWeb_Click(object sender, RoutedEventArgs e)
        {
            string url;
            // Manufacturer admins are sent to the editable detail page and other users to the
            // public one; both use the same item id.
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

                // Configurar un ProcessStartInfo para abrir el navegador
                var psi = new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true // Necesario para abrir la URL en el navegador predeterminado
                };

                Process.Start(psi);
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(Conversion.Idioma("Could not open the link: ") + url);
            }
        }
        private void MenuItem_Initialized(object sender, EventArgs e)
        {
            MenuItem cbx = sender as MenuItem;
            if (cbx != null)
                cbx.Header = Conversion.Idioma("Descargar archivo...");
        }


        #region Functions Button Json

        private void BtnCrearJson_Click(object sender, RoutedEventArgs e)
        {
            // Admin rights are checked again at click time, not just when the button was shown.
            var familyCanManage = cManageManufacturer.IsUserAdminManufacturer(family.IdManufacturer, AppCore.getUser());

            if (familyCanManage)
            {
                string ficheroJson = string.Empty;
                if (family.IdItem != Guid.Empty)
                {
                    ICollection<ElementId> selected = App.UIApplication.ActiveUIDocument.Selection.GetElementIds();

                    // Export runs only for exactly one selected element, so the loop body runs
                    // once. For any other count, ficheroJson stays empty, File.Exists returns
                    // false and nothing is uploaded.
                    if (selected.Count == 1)
                    {
                        foreach (ElementId elementId in selected)
                        {
                            ficheroJson = ExportarJson.ExportarArchivoJson(App.Document, elementId);
                        }
                    }

                    // The export's returned path must exist on disk before it is uploaded.
                    if (File.Exists(ficheroJson))
                    {
                        AlmacenarJsonEnBD(ficheroJson);
                    }
                }
            }
        }

        private void AlmacenarJsonEnBD(string ficheroJson)
        {

            // If the user declines to overwrite, nothing is deleted or uploaded. If the user
            // accepts, every matching attachment is deleted once the new file is stored.
            if (ExisteJsonEnBD(ficheroJson, out List<DocumentAttachment> documents))
            {
                if (!Mensajes.PreguntarSiNo(Conversion.Idioma("Ya existe el archivo Json \n¿Quiere Sobreescribirlo?")))
                {
                    return;
                }
            }

            // Sends the file to the server's upload endpoint in a single POST request.
            var client = new RestClient("https://portal.example/FamilyItems/upload_document");

            var request = new RestRequest();
            byte[] fileBytes = File.ReadAllBytes(ficheroJson);

            // The file travels inline as a base64 data URI, and Size is the raw byte count. For
            // example, a 3-byte file becomes 4 base64 characters and is sent with Size 3.
            request.AddJsonBody(new
            {
                Id = "",
                Data = "data:application/json;base64," + Convert.ToBase64String(fileBytes),
                Size = (int)fileBytes.Length,
                AccessToken = AppCore.GetValorRegistroString(@"SOFTWARE\IXVIRIO\UpdateBIM", "accessToken"),
                IdFamilyItem = family.IdItem,
                Name = Path.GetFileName(ficheroJson),
            }, "application/json");

            var response = client.ExecutePost(request);

            Console.WriteLine(response.Content);

            // Old attachments are deleted only after the new upload returns 200. A failed upload
            // leaves the existing ones in place. The documents list was built before the upload,
            // so the new attachment is not in it.
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                foreach (DocumentAttachment docAtt in documents)
                {
                    DeleteDocumentAttachment(docAtt);
                }
                Mensajes.MostrarInfo(Conversion.Idioma("Se ha completado la generación del archivo .json"));
                // Clearing the Revit selection ends the export and lets the panel's next load
                // start from an empty selection.
                App.UIApplication.ActiveUIDocument.Selection.SetElementIds(new List<ElementId>());
            }

        }

        private void DeleteDocumentAttachment(DocumentAttachment documentAttachment)
        {
            var client = new RestClient("https://portal.example/FamilyItems/delete_document");

            var request = new RestRequest();

            // The attachment is addressed by its own Id together with the family item id, and the
            // request is authorised with the same registry token used for uploads.
            request.AddJsonBody(new
            {
                Id = documentAttachment.Id,
                AccessToken = AppCore.GetValorRegistroString(@"SOFTWARE\IXVIRIO\UpdateBIM", "accessToken"),
                IdFamilyItem = family.IdItem
            }, "application/json");

            var response = client.ExecutePost(request);

            // The response body is only written to the console; the caller does not see whether
            // the deletion succeeded.
            Console.WriteLine(response.Content);

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
            }

        }

        private bool ExisteJsonEnBD(string ficheroJson, out List<DocumentAttachment> documents)
        {
            bool existeJson = false;

            // Builds the same manufacturer_item_MD5 key that element Version strings use, so it
            // finds the attachments stored for this exact family version.
            List<DocumentAttachment> listaDocumentos = AnalizarDocumentosEnObjetos.BuscarDocumentos(family.IdManufacturer.ToString() + "_" + family.IdItem.ToString() + "_" + family.MD5, family.ItemName + "json");
            // documents is always a new list, even when nothing matches, so the caller can iterate
            // it without a null check.
            documents = new List<DocumentAttachment>();
            if (listaDocumentos.Count > 0)
            {
                foreach (DocumentAttachment documentAttachment in listaDocumentos)
                {
                    // Only an exact match on the exported file name counts, so attachments with
                    // other names for the same family are neither reported nor deleted.
                    if (documentAttachment.Name == Path.GetFileName(ficheroJson))
                    {
                        existeJson = true;
                        documents.Add(documentAttachment);
                    }
                }
            }

            return existeJson;
        }

        #endregion Functions Button Json
        #endregion Eventos
    }
}
