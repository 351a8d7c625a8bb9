/*
 * Static helpers shared by the Revit add-in. They hold the application name and version constants,
 * per-session user, machine and IP values, a lazily connected database object, and string values
 * stored under the current user's registry key. Those registry values let the file and image
 * dialogs remember the last folder used. Other helpers convert image bytes to WPF or GDI+ images,
 * falling back to an embedded placeholder, and compute MD5 hashes and thumbnails. They also look
 * up the public IP and read the Revit version a family or project file was saved with, which
 * GetFilePath uses to reject files from newer versions.
 */
using IxviRio.UpdateBIM.Core.Model;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace IxviRio.UpdateBIM.Core
{
    public class AppCore
    {
        const string _NOMBRE = "IxviRio UpdateBIM";
        public const string VERSION = "3.0.2.0";
        public const string VERSION_NUMBER = "2025022400";

        public static System.Collections.Generic.List<ManageTranslations> translations = new System.Collections.Generic.List<ManageTranslations>();

        public static string language = String.Empty;

        public static string usuario = string.Empty;
        public static string maquina = string.Empty;
        public static string ip = string.Empty;


        /// <summary>
        /// Stores the Revit UI application in a static field, so every caller shares whichever
        /// instance was set last.
        /// </summary>
        public static UIApplication UIApplication
        {

            get { return uIApplication; }
            set { uIApplication = value; }
        }


        #region PROPIEDADES
        public static string Nombre
        {
            get { return _NOMBRE; }
        }
        public static string Location
        {
            get { return System.Reflection.Assembly.GetExecutingAssembly().Location; }
        }
        public static string InstallDir
        {
            get { return Path.GetDirectoryName(Location); }
        }
        #endregion
        /// <summary>
        /// Connects on first access using the configured connection string. If the connection
        /// fails, Windows Forms is asked to exit, but the unconnected object is still returned to
        /// the caller.
        /// </summary>
        internal static BdSql BdMelvilia
        {
            get
            {
                if (_BdMelvilia.Conexion == null)
                {
                    if (!_BdMelvilia.Conectar(Conexiones.cadenaConexion)) { System.Windows.Forms.Application.Exit(); }
                }
                return _BdMelvilia;
            }
        }
        /// <summary>
        /// Disconnects only when a connection exists, so repeated calls do nothing.
        /// </summary>
        internal static void DesconectarBd()
        {
            if (_BdMelvilia.Conexion != null) { _BdMelvilia.Desconectar(); }
        }
        /// <summary>
        /// Reads a Base64 registry value, converts the decoded bytes from ISO-8859-1 to UTF-8 and
        /// returns the text before the first ':'. Example: a value decoding to "abc:def" returns
        /// "abc". A missing value returns an empty string, and invalid Base64 throws
        /// FormatException.
        /// </summary>
        public static String getUser()
        {
            string value = AppCore.GetValorRegistroString(RutasRegistro.PathRegistro, "userEncoded");
            if (String.IsNullOrEmpty(value))
            {
                return "";
            }
            byte[] data = Convert.FromBase64String(value);
            byte[] bytes = System.Text.Encoding.Convert(Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, data);
            value = Encoding.UTF8.GetString(bytes).Split(':')[0];
            return value;
        }
        /// <summary>
        /// Like Maquina and Ip, this setter ignores null and empty values, so once set, the value
        /// cannot be cleared through the property.
        /// </summary>
        public static string Usuario
        {
            get { return usuario; }
            set
            {
                if (value != null && !string.IsNullOrEmpty(value))
                {
                    usuario = value;
                }
            }
        }
        /// <summary>
        /// Shows a debug warning when the connection string does not contain the expected host
        /// name.
        /// </summary>
        public static void ComprobarCadenaConexion()
        {
            if (!Conexiones.cadenaConexion.Contains("forge.ixvirio.example"))
            {
                Mensajes.MostrarAviso("Ejecutando en DEBUG");
            }

        }
        /// <summary>
        /// Always returns false.
        /// </summary>
        public static bool ExistsNuevaVersion()
        {
            return false;



        }
        public static string Maquina
        {
            get { return maquina; }
            set
            {
                if (value != null && !string.IsNullOrEmpty(value))
                {
                    maquina = value;
                }
            }
        }
        public static string Ip
        {
            get { return ip; }
            set
            {
                if (value != null && !string.IsNullOrEmpty(value))
                {
                    ip = value;
                }
            }
        }
        /// <summary>
        /// Lets the user pick one PNG or JPEG file. The dialog starts in the folder last remembered
        /// in the registry, or else in the family folder, which is created when missing. On OK, the
        /// chosen folder is stored back and the image is loaded from the file; on cancel, the
        /// method returns null and filePath stays empty.
        /// </summary>
        public static BitmapImage cargarImagen(out string filePath)
        {
            filePath = string.Empty;
            BitmapImage bitmapImage = null;
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "Image files (*.png;*.jpeg;*.jpg)|*.png;*.jpeg;*.jpg";
            string path = AppCore.GetValorRegistroString(RutasRegistro.PathRegistro, "ultimaRutaArchivo");
            if (!Directory.Exists(Conexiones.FamilyFolder.ToString()))
            {
                Directory.CreateDirectory(Conexiones.FamilyFolder.ToString());
            }
            if (!string.IsNullOrEmpty(Conexiones.FamilyFolder.ToString()))
            {

                fileDialog.InitialDirectory = string.IsNullOrEmpty(path) ? Conexiones.FamilyFolder.ToString() : path;
                fileDialog.Multiselect = false;
                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    path = Path.GetDirectoryName(fileDialog.FileName);
                    AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "ultimaRutaArchivo", path);
                    if (fileDialog.FileNames.Length == 1)
                    {
                        filePath = fileDialog.FileName.ToString();
                        bitmapImage = new BitmapImage(new Uri(fileDialog.FileName.ToString()));
                    }
                }
            }
            return bitmapImage;


        }

        /// <summary>
        /// Returns null for empty input or for any data GDI+ cannot decode. The MemoryStream is
        /// left open because a GDI+ Image created from a stream needs that stream for its whole
        /// lifetime.
        /// </summary>
        public Image ByteArrayToImage(byte[] data)
        {
            if (data == null || data.Length == 0)
                return (null);

            try
            {
                MemoryStream stream = new MemoryStream(data);
                Image image = Image.FromStream(stream);
                return (image);
            }
            catch (Exception ex)
            {
                return (null);
            }
        }
        /// <summary>
        /// Fallback order: decode data when present, else load the file at ruta when it exists,
        /// else the embedded placeholder image. A decoding error also yields the placeholder.
        /// </summary>
        public BitmapImage ByteArrayToBitmapImage2(byte[] data, string ruta)
        {
            if (data == null || data.Length == 0)
            {
                if (!string.IsNullOrEmpty(ruta) && File.Exists(ruta))
                {
                    return new BitmapImage(new Uri(ruta));
                }
                else
                {

                    return LoadBitmapImageResource("RibbonImages.NoImage.png");
                }
            }
            else
            {
                try
                {

                    if (data != null && data.Length != 0)
                    {
                        BitmapImage bitMapImage = new BitmapImage();
                        bitMapImage.BeginInit();
                        Stream stream = new MemoryStream(data);
                        bitMapImage.StreamSource = stream;
                        bitMapImage.EndInit();
                        return (bitMapImage);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(ruta) && File.Exists(ruta))
                        {
                            return new BitmapImage(new Uri(ruta));
                        }
                        else
                        {

                            return LoadBitmapImageResource("RibbonImages.NoImage.png");
                        }

                    }
                }
                catch (Exception ex)
                {
                    return LoadBitmapImageResource("RibbonImages.NoImage.png");
                }
            }
        }
        /// <summary>
        /// Works like the data branch of ByteArrayToBitmapImage2 but without the file fallback, and
        /// decoding errors are not caught here.
        /// </summary>
        public BitmapImage ByteArrayToBitmapSquareImage2(byte[] data)
        {
            if (data != null && data.Length != 0)
            {
                BitmapImage bitMapImage = new BitmapImage();
                bitMapImage.BeginInit();
                Stream stream = new MemoryStream(data);
                bitMapImage.StreamSource = stream;
                bitMapImage.EndInit();
                return (bitMapImage);
            }
            else
            {
                return LoadBitmapImageResource("RibbonImages.NoImage.png");
            }
        }

        /// <summary>
        /// Decodes an embedded PNG resource and returns its first frame, or null when the resource
        /// stream is not found.
        /// </summary>
        public System.Windows.Media.ImageSource LoadImageResource(string sNombre)
        {
            FicheroRecurso recurso = new FicheroRecurso(sNombre);
            Stream source = recurso.GetStream();

            if (source != null)
            {
                PngBitmapDecoder decoder = new PngBitmapDecoder(source, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                return decoder.Frames[0];
            }
            return null;
        }
        /// <summary>
        /// OnLoad caching decodes the whole image at EndInit, so the bitmap no longer depends on
        /// the resource stream afterwards. Returns null when the resource is not found.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage LoadBitmapImageResource(string sNombre)
        {
            FicheroRecurso recurso = new FicheroRecurso(sNombre);
            Stream source = recurso.GetStream();

            if (source != null)
            {
                BitmapImage bi = new System.Windows.Media.Imaging.BitmapImage();
                bi.BeginInit();
                bi.StreamSource = source;
                bi.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bi.EndInit();
                return bi;
            }
            return null;
        }
        /// <summary>
        /// Asks for one .rfa or .rvt file and returns its path only when its saved Revit version
        /// fits version. Groups need an exact match; other files need a nonzero version not above
        /// the current one. Example: with current version 2024, a 2023 file is accepted and a 2025
        /// file is rejected with a warning. Rejected, unreadable or cancelled selections return an
        /// empty string; versionValida is false only for rejected or unreadable files.
        /// </summary>
        public static string GetFilePath(string fabricante, int version, out bool versionValida, bool IsGroup = false)
        {
            versionValida = true;
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "rfa, rvt Files (*.rfa; *.rvt)|*.rfa; *.rvt";
            string path = AppCore.GetValorRegistroString(RutasRegistro.PathRegistro, "ultimaRutaArchivo");
            // Without a usable remembered folder, the manufacturer's subfolder of the family
            // folder is created and used.
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                path = Conexiones.FamilyFolder + "\\" + fabricante;
                Directory.CreateDirectory(path);
            }
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                fileDialog.InitialDirectory = path.ToString();
                fileDialog.Multiselect = false;
                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {

                    path = Path.GetDirectoryName(fileDialog.FileName);
                    AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "ultimaRutaArchivo", path);
                    if (fileDialog.FileNames.Length == 1)
                    {
                        string versionRevit = CalcularVersionRevit(fileDialog.FileName.ToString());
                        int res;
                        if (int.TryParse(versionRevit, out res))
                        {
                            if ((IsGroup && version == res) || !IsGroup && res != 0 && (res == version || version > res))
                            {
                                return fileDialog.FileName.ToString();
                            }
                            else
                            {
                                Mensajes.MostrarAviso(Conversion.Idioma("El elemento seleccionado tiene una version de revit mayor a la actual y no podemos analizarlo.") + "\n\n" + Conversion.Idioma("Esta guardado en versión") + ": " + versionRevit);
                                versionValida = false;

                            }
                        }
                        else
                        {
                            // When no numeric version could be read, trying to open the file for
                            // writing shows whether another process holds it, so the user gets a
                            // specific message in that case.
                            try
                            {
                                using (File.OpenWrite(fileDialog.FileName)) { }
                            }
                            catch (Exception ex)
                            {
                                Mensajes.MostrarAviso(Conversion.Idioma("El archivo está en uso. Por favor, cierrelo y vuelva a probar."));
                            }
                            versionValida = false;

                        }

                    }

                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Serves as the abort callback for GetThumbnailImage; returning false means the call is
        /// never cancelled.
        /// </summary>
        public bool ThumbnailCallback()
        {
            return false;
        }
        /// <summary>
        /// Scales the image to fit within 100x100 while keeping its aspect ratio, using integer
        /// division. For example, 400x200 gives 100x50, 200x400 gives 50x100, and square images
        /// become 100x100. The thumbnail is returned as bytes through ImageConverter.
        /// </summary>
        public byte[] GetThumb(string path)
        {
            int thumbnailWidth = 100;
            int thumbnailHeight = 100;
            Image.GetThumbnailImageAbort myCallback = new Image.GetThumbnailImageAbort(ThumbnailCallback);
            Bitmap myBitmap = new Bitmap(path);
            if (myBitmap.Width > myBitmap.Height)
            {
                thumbnailHeight = thumbnailWidth * myBitmap.Height / myBitmap.Width;
            }
            else if (myBitmap.Width < myBitmap.Height)
            {
                thumbnailWidth = thumbnailHeight * myBitmap.Width / myBitmap.Height;
            }
            System.Drawing.Image myThumbnail = myBitmap.GetThumbnailImage(thumbnailWidth, thumbnailHeight, myCallback, IntPtr.Zero);
            var converter = new ImageConverter();
            return (byte[])converter.ConvertTo(myThumbnail, typeof(byte[]));
        }
        /// <summary>
        /// Reads a value from the given subkey of the current user's key. A missing key, a missing
        /// value or any exception yields an empty string.
        /// </summary>
        public static string GetValorRegistroString(string ruta, string claveRegistro)
        {
            string valor = string.Empty;
            try
            {
                Microsoft.Win32.RegistryKey ClaveHKLM = Microsoft.Win32.Registry.LocalMachine;
                ClaveHKLM = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ruta);
                if (ClaveHKLM != null)
                {
                    valor = ClaveHKLM.GetValue(claveRegistro)?.ToString() ?? "";
                }
            }
            catch (Exception ex) { }
            return valor;
        }
        /// <summary>
        /// CreateSubKey opens the subkey, or creates it when missing, and the value is written as a
        /// registry string. Any error returns false instead of throwing.
        /// </summary>
        public static bool SetValorRegistroString(string ruta, string claveRegistro, string value)
        {
            bool valor = false;
            try
            {
                Microsoft.Win32.RegistryKey ClaveHKLM = Microsoft.Win32.Registry.LocalMachine;
                var ClaveHKUCurrent = Microsoft.Win32.Registry.CurrentUser;

                var ClaveRuta = ClaveHKUCurrent.CreateSubKey(ruta);
                ClaveRuta.SetValue(claveRegistro, value, Microsoft.Win32.RegistryValueKind.String);
                valor = true;

            }
            catch (Exception ex) { }
            return valor;
        }
        /// <summary>
        /// Returns the MD5 as lowercase hex without dashes, or an empty string when the file is
        /// missing or cannot be read. This differs from the Base64 form that
        /// Actualizador.CalcularMD5 returns, so the two results cannot be compared directly.
        /// </summary>
        public static string CalculateMD5(string filename)
        {
            try
            {
                if (File.Exists(filename))
                {
                    using (var md5 = System.Security.Cryptography.MD5.Create())
                    {
                        using (var stream = File.OpenRead(filename))
                        {
                            var hash = md5.ComputeHash(stream);
                            return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                        }
                    }
                }
                else
                {
                    return String.Empty;
                }
            }
            catch (Exception ex)
            {
                return String.Empty;
            }
        }
        /// <summary>
        /// Fetches the configured check page and returns the text after the last "Address: " up to
        /// the next '&lt;'; 9 is the length of "Address: ". Example: "...Address: abc&lt;/body&gt;"
        /// returns "abc". Any exception marks the session as offline and returns an empty string.
        /// </summary>
        public static string GetIp()
        {
            string ipAddress = String.Empty;
            System.Net.WebRequest req = System.Net.WebRequest.Create(Conexiones.Direccion("UrlCheckIp", "http://checkip.dyndns.org/"));

            try
            {
                using (System.Net.WebResponse resp = req.GetResponse())
                {

                    using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                    {

                        string response = sr.ReadToEnd();

                        return response.ToString().Remove(0, response.ToString().LastIndexOf("Address: ") + 9).Split('<')[0];
                    }
                }
            }
            catch (Exception ex)
            {
                IxviRio.UpdateBIM.Revit.Variables.NoInternet = true;
                return ipAddress;
            }
        }
        /// <summary>
        /// Returns the Revit version a .rfa or .rvt file was saved with, read from the file's
        /// BasicFileInfo stream. Other extensions give an empty string.
        /// </summary>
        public static string CalcularVersionRevit(string fname)
        {
            string versionrevit = string.Empty;

            var extension = Path.GetExtension(fname).ToString().ToLower();
            if (extension == ".rfa" || extension == ".rvt")
            {
                try
                {
                    StorageInfo str;
                    // StorageRoot is not public, so the file is opened through reflection via
                    // InvokeStorageRootMethod, with a null instance for the static Open.
                    str = (StorageInfo)InvokeStorageRootMethod(null, "Open", fname, FileMode.Open, FileAccess.Read, FileShare.Read);

                    if (str != null)
                    {
                        foreach (StreamInfo stream in str.GetStreams())
                        {
                            if (stream.Name.ToUpper().Equals("BASICFILEINFO"))
                            {
                                using (Stream stream1 = stream.GetStream(FileMode.Open, FileAccess.Read))
                                {
                                    byte[] data = new byte[stream1.Length];
                                    stream1.Read(data, 0, data.Length);
                                    // Reads the stream as UTF-16 text split on null characters. In
                                    // each piece containing "Build", the first space-separated
                                    // token of exactly four digits is taken, e.g. "2023" from "...
                                    // 2023 (Build ...". The inner break leaves only the token
                                    // loop, so a later matching piece overwrites an earlier one.
                                    string[] strings = System.Text.Encoding.Unicode.GetString(data).Split(new string[] { "\0" }, StringSplitOptions.RemoveEmptyEntries);
                                    foreach (string dato in strings)
                                    {
                                        if (dato.Contains("Build"))
                                        {
                                            foreach (string dato2 in dato.Split(' '))
                                            {
                                                if (dato2.Length == 4 && Int32.TryParse(dato2, out int numeroversion))
                                                {
                                                    versionrevit = numeroversion.ToString();
                                                    break;
                                                }
                                            }

                                        }
                                    }
                                    // When no such token is found, the bytes are read as a binary
                                    // record. After skipping 4, 4 and 2 bytes, the first
                                    // length-prefixed UTF-16 string is skipped, and the second,
                                    // whose length counts two-byte characters, is returned.
                                    if (string.IsNullOrEmpty(versionrevit))
                                    {
                                        using (MemoryStream str_wrapper = new MemoryStream(data))
                                        {
                                            using (var reader = new BinaryReader(str_wrapper, Encoding.Unicode))
                                            {
                                                reader.ReadInt32();
                                                reader.ReadInt32();
                                                reader.ReadInt16();
                                                var length = reader.ReadInt32();
                                                System.Text.Encoding.Unicode.GetString(reader.ReadBytes(length * 2));
                                                length = reader.ReadInt32();
                                                versionrevit = System.Text.Encoding.Unicode.GetString(reader.ReadBytes(length * 2));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        InvokeStorageRootMethod(str, "Close");
                    }
                }
                catch (Exception ex)
                {
                    // Sin StorageRoot (Mono no lo tiene) la versión se pide a Revit.
                    try
                    {
                        // When the Revit API cannot read the file either, the inner catch returns
                        // an empty string.
                        return Autodesk.Revit.DB.BasicFileInfo.Extract(fname).Format;
                    }
                    catch (Exception)
                    {
                        return string.Empty;
                    }
                }

            }
            return versionrevit;
        }
        /// <summary>
        /// Calls a method on the internal System.IO.Packaging.StorageRoot type, taken from the
        /// assembly that defines StorageInfo. A null storageRoot invokes a static method such as
        /// Open, while an opened storage invokes instance methods such as Close. The type lookup
        /// throws when the type is absent, and CalcularVersionRevit catches that.
        /// </summary>
        protected static System.Object InvokeStorageRootMethod(StorageInfo storageRoot, string methodName, params object[] methodArgs)
        {
            System.Reflection.BindingFlags flags =
            System.Reflection.BindingFlags.Instance |
            System.Reflection.BindingFlags.Static |
            System.Reflection.BindingFlags.Public |
            System.Reflection.BindingFlags.NonPublic |
            System.Reflection.BindingFlags.InvokeMethod;

                System.Type storageRootType =
                typeof(StorageInfo).Assembly.GetType("System.IO.Packaging.StorageRoot", true, false);

                return storageRootType.InvokeMember(
                methodName,
                flags,
                null,
                storageRoot,
                methodArgs);
            }
        /// <summary>
        /// Parses a string of three '_'-separated parts into two GUIDs and a hash. Any other number
        /// of parts leaves the outputs at Guid.Empty and an empty string. A part that is not a
        /// valid GUID throws FormatException.
        /// </summary>
        public static void GetVersionData(string version, out Guid idFabricante, out Guid idItem, out string md5)
        {
            idFabricante = Guid.Empty;
            idItem = Guid.Empty;
            md5 = string.Empty;
            if (!string.IsNullOrEmpty(version))
            {
                List<string> lista = version.Split('_').ToList();
                if (lista.Count == 3)
                {
                    idFabricante = new Guid(lista[0]);
                    idItem = new Guid(lista[1]);
                    md5 = lista[2];
                }
            }
        }
        
        public static string insertOnlySelectedType = string.Empty;

        public static int numeroAccesos = 0;

        private static Autodesk.Revit.UI.UIApplication uIApplication = null;
        /// <summary>
        /// Single shared database object: BdMelvilia connects it on demand and DesconectarBd closes
        /// it.
        /// </summary>
        private static readonly BdSql _BdMelvilia = new BdSql();
    }
}
