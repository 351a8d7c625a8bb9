using System;
using System.Data.Sql;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using System.Text;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Revit;
using IxviRio.UpdateBIM.Revit.Utilidades;
using sql = System.Data.SqlClient;
using Autodesk.Revit.UI;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Reflection;
using Ficheros = System.IO.File;
using BdSql = IxviRio.UpdateBIM.Core.BdSql;
using System.Linq;
using System.IO;
using System.IO.Packaging;

namespace IxviRio.UpdateBIM.Core
{
    /// <summary>
    /// Shared static state and helpers: the Revit UIApplication, user, machine and IP values,
    /// database access, registry values, images and Revit file checks.
    /// </summary>
    public class AppCore
    {
        //Variables
        public const string VERSION = "3.0.2";
        public const string VERSION_NUMBER = "2025022400";
        private static UIApplication uIApplication = null;
        public static UIApplication UIApplication { get => uIApplication; set => uIApplication = value; }

        const string _NOMBRE = "IxviRio UpdateBIM";

        public static List<ManageTranslations> translations = new List<ManageTranslations>();
        public static string language = string.Empty;
        public static string usuario = string.Empty;
        public static string maquina = string.Empty;
        public static string ip = string.Empty;
        public static string insertOnlySelectedType = string.Empty;
        public static int numeroAccesos = 0;

        #region Atributos
        /// <summary>
        /// Nombre de la aplicación
        /// </summary>
        static public string Nombre
        {
            get { return _NOMBRE; }
        }

        /// <summary>
        /// Ruta de ejecución
        /// </summary>
        static public string Location
        {
            // GetExecutingAssembly gives this add-in's DLL, not the host executable, so InstallDir
            // is the add-in folder.
            get { return System.Reflection.Assembly.GetExecutingAssembly().Location; }
        }

        /// <summary>
        /// Ruta de instalación
        /// </summary>
        static public string InstallDir
        {
            get { return Path.GetDirectoryName(Location); }
        }
        #endregion

        #region Gestion de la base de datos 
        #region atributos

        /// <summary>
        /// Objeto para acceso a la base de datos
        /// </summary>
        private static readonly BdSql _BdMelvilia = new BdSql();

        /// <summary>
        /// Connects lazily on first use. Application.Exit only asks message loops to close, so
        /// after a failed connection the getter still returns the instance.
        /// </summary>
        internal static BdSql BdMelvilia
        {
            get
            {
                //comprobamos que exista una conexion valida
                if (_BdMelvilia.Conexion == null)
                {
                    //conectamos contra la base de datos
                    var conectado = _BdMelvilia.Conectar(Conexiones.BDCloud);
                    //comprobamos la connectividad
                    if (!conectado) System.Windows.Forms.Application.Exit();
                }
                return _BdMelvilia;
            }
        }
        #endregion
        /// <summary>
        /// Desconecta la base de datos
        /// </summary>
        internal static void DesconectarBd()
        {
            // Does nothing when never connected.
            if (_BdMelvilia.Conexion != null)
                _BdMelvilia.Desconectar();
        }

        /// <summary>
        /// Metodo para leer el registro para ver si existe el usuario
        /// </summary>
        /// <returns></returns>
        public static string getUser()
        {
            // The value is Base64 of bytes taken as ISO-8859-1; converting to UTF-8 and decoding
            // yields that same text, so byte 0xE9 gives "é". Only the part before the first ':' is
            // returned. Invalid Base64 throws FormatException.
            string user = GetValorRegistroString(clsGeneral.RutaClave, "userEncoded");

            if (string.IsNullOrEmpty(user))
            {
                return "";
            }
            else
            {
                // Decodificamos el usuario
                byte[] incode = Convert.FromBase64String(user);
                byte[] encodedBytes = Encoding.Convert(Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, incode);
                string unicodeString = Encoding.UTF8.GetString(encodedBytes);
                string userFinal = unicodeString.Split(':')[0];

                return userFinal;
            }
        }

        /// <summary>
        /// Metodo para almacenar el usuario que se autentica
        /// </summary>
        public static string Usuario
        {
            get { return usuario; }
            // Null or empty values are ignored, so once set, the value cannot be cleared back to
            // empty.
            set
            {
                if (value != null && !string.IsNullOrEmpty(value))
                {
                    usuario = value;
                }
            }
        }

        /// <summary>
        /// Comprueba que la cadena de conexion sea correcta
        /// </summary>
        public static void ComprobarCadenaConexion()
        {
            // Shows the DEBUG notice whenever the BDCloud connection string lacks the expected
            // server name.
            if (!Conexiones.BDCloud.Contains("sql.updatebim.example"))
            { Core.Mensajes.MostrarAviso("Ejecutando en " + "DEBUG"); }
        }

        /// <summary>
        /// Comprueba si hay una nueva version para la aplicación
        /// </summary>
        public static bool ExistsNuevaVersion()
        {
            return false;

        }

        /// <summary>
        /// Metodo para guardar la maquina en la variable estatica
        /// </summary>
        public static string Maquina
        {
            get { return maquina; }
            // Same rule as Usuario: null or empty values are ignored.
            set
            {
                if (value != null && !string.IsNullOrEmpty(value))
                {
                    maquina = value;
                }
            }
        }

        /// <summary>
        /// Metodo para guardar la ip en la variable estatica
        /// </summary>
        public static string Ip
        {
            get { return ip; }
            // Same rule as Usuario: null or empty values are ignored.
            set
            {
                if (value != null && !string.IsNullOrEmpty(value))
                {
                    ip = value;
                }
            }
        }
        #endregion

        #region Otros Métodos
        /// <summary>
        /// Metodo para cargar la imagen
        /// </summary>
        /// <returns>BitmapImage con la imagen cargada, null si no se ha cargado ninguna</returns>
        public static BitmapImage cargarImagen(out string filePath)
        {
            filePath = string.Empty;
            //Declaramos la variable
            BitmapImage imgBitmap = null;

            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "Image files (*.png;*.jpeg;*.jpg)|*.png;*.jpeg;*.jpg"
            };

        
            //Llamamos a la ruta del registro donde se guardará la última ruta usada
            string rutaGuardada = GetValorRegistroString(clsGeneral.RutaClave, "ultimaRutaArchivo");

            //Comprobamos que exista la carpeta de familias, si no la creamos
            if (!Directory.Exists(Conexiones.FamilyFolder.ToString()))
            {
                //Creamos la ruta
                Directory.CreateDirectory(Conexiones.FamilyFolder.ToString());
            }

            if (!string.IsNullOrEmpty(Conexiones.FamilyFolder.ToString()))
            {
                //Establecemos la ruta
                openFileDialog.InitialDirectory = String.IsNullOrEmpty(rutaGuardada) ? Conexiones.FamilyFolder.ToString() : rutaGuardada;

                //Establecemos multiselección a false
                openFileDialog.Multiselect = false;

                //Comprobamos si el FileDialog es <> de cancelar
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {

                    //Almacenamos en el registro la ruta usada
                    rutaGuardada = Path.GetDirectoryName(openFileDialog.FileName);

                    // Both dialogs share "ultimaRutaArchivo", so this folder is offered next time
                    // by either one. Cancel returns null with filePath set to "".
                    SetValorRegistroString(clsGeneral.RutaClave, "ultimaRutaArchivo", rutaGuardada);

                    if (openFileDialog.FileNames.Length == 1)
                    {
                        filePath = openFileDialog.FileName.ToString();
                        imgBitmap = new BitmapImage(new Uri(openFileDialog.FileName.ToString()));
                    }
                }

            }
            return imgBitmap;
        }

        /// <summary>
        /// Método que convierte un array de bytes en una imagen (Drawing.Image)
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Image ByteArrayToImage(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            else
            {
                try
                {
                    // Image.FromStream needs its stream open for the image's whole life, so the
                    // MemoryStream is not disposed here.
                    System.IO.Stream mstr = new System.IO.MemoryStream(data);

                    //imagen cargada en memoria
                    return Image.FromStream(mstr);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Método que convierte un array de bytes en una imagen (System.Windows.Media.Imaging.BitmapImage)
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public BitmapImage ByteArrayToBitmapImage2(byte[] data, string ruta)
        {
            //Si el array de bytes es nulo o esta vacio debemos devolver imagen "NoImage"
            if (data == null || data.Length == 0)
            {
                // Empty data falls back to the file at ruta, then to the NoImage resource. Bytes
                // that fail to decode also give NoImage.
                if (!string.IsNullOrEmpty(ruta) && Ficheros.Exists(ruta))
                {
                    return new BitmapImage(new Uri(ruta));
                }
                else
                {
                    return AppCore.LoadBitmapImageResource("RibbonImages.NoImage.png");
                }
            }
            else
            {
                try
                {
                    if (data != null && data.Length > 0)
                    {
                        //BitmapImage array en Bytes
                        BitmapImage bmi = new BitmapImage();

                        bmi.BeginInit();
                        System.IO.Stream mstr = new System.IO.MemoryStream(data);
                        //imagen cargada en memoria
                        bmi.StreamSource = mstr;
                        bmi.EndInit();

                        return bmi;
                    }
                    else if (!string.IsNullOrEmpty(ruta) && Ficheros.Exists(ruta))
                    {
                        return new BitmapImage(new Uri(ruta));
                    }
                    else
                    {
                        return AppCore.LoadBitmapImageResource("RibbonImages.NoImage.png");
                    }
                }
                catch (Exception)
                {
                    return AppCore.LoadBitmapImageResource("RibbonImages.NoImage.png");
                }
            }

        }

        /// <summary>
        /// Método que convierte un array de bytes en una imagen (System.Windows.Media.Imaging.BitmapImage) cuadrado
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public BitmapImage ByteArrayToBitmapSquareImage2(byte[] data)
        {
            //Si el array de bytes es nulo o esta vacio debemos devolver imagen "NoImage"
            if (data == null || data.Length == 0)
            {
                return AppCore.LoadBitmapImageResource("RibbonImages.NoImage.png");
            }
            else
            {
                //BitmapImage array en Bytes
                BitmapImage bmi = new BitmapImage();

                // No catch surrounds this decode, so invalid bytes throw from EndInit.
                bmi.BeginInit();
                System.IO.Stream mstr = new System.IO.MemoryStream(data);
                //imagen cargada en memoria
                bmi.StreamSource = mstr;
                bmi.EndInit();

                return bmi;
            }
        }

        /// <summary>
        /// Carga la imagense desde un recurso
        /// </summary>
        /// <param name="sNombre"></param> Nombre de la imagen
        /// <returns></returns> Image
        public System.Windows.Media.ImageSource LoadImageResource(string sNombre)
        {
            // Decodes as PNG and returns the first frame, or null when the resource gives no
            // stream.
            FicheroRecurso miFicheroRecurso = new FicheroRecurso(sNombre);
            System.IO.Stream miStream = miFicheroRecurso.GetStream();
            if (miStream != null)
            {
                PngBitmapDecoder pngDecoder = new PngBitmapDecoder(miStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                return pngDecoder.Frames[0];
            }
            return null;
        }

        /// <summary>
        /// Carga la imagen desde un recurso
        /// </summary>
        /// <param name="sNombre"></param> Nombre de la imagen
        /// <returns></returns> BitmapImage de la imagen
        public static BitmapImage LoadBitmapImageResource(string sNombre)
        {
            FicheroRecurso miFicheroRecurso = new FicheroRecurso(sNombre);
            System.IO.Stream miStream = miFicheroRecurso.GetStream();
            if (miStream != null)
            {
                BitmapImage imagen = new BitmapImage();
                imagen.BeginInit();
                imagen.StreamSource = miStream;
                // OnLoad decodes the whole image during EndInit, so the image no longer depends on
                // the resource stream.
                imagen.CacheOption = BitmapCacheOption.OnLoad;
                imagen.EndInit();

                return imagen;
                
            }

            return null;
        }

        /// <summary>
        /// Metodo para cargar ruta del fichero RFA,RVT
        /// </summary>
        /// <param name="fabricante">Id del fabricante
        /// <param name="version">Versión de revit
        /// <returns></returns>
        public static string GetFilePath(string fabricante, int version, out bool versionValida, bool IsGroup = false)
        {
            // Returns the chosen path only when its version passes, otherwise "". versionValida
            // stays true on cancel and becomes false after a refusal or an unreadable version. The
            // chosen folder is saved to the registry even if the file is then refused.
            versionValida = true; ;

            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "rfa, rvt Files (*.rfa; *.rvt)|*.rfa; *.rvt"
            };

            //Llamamos a la ruta del registro donde se guardará la última ruta usada
            string rutaGuardada = GetValorRegistroString(clsGeneral.RutaClave, "ultimaRutaArchivo");
            

            //Comprobamos que la ruta del registro de la ultima ruta usada existe, sino la manimos a la ruta por defecto
            if (string.IsNullOrEmpty(rutaGuardada) || !Directory.Exists(rutaGuardada))
            {
                // A remembered folder that no longer exists falls back to FamilyFolder\fabricante,
                // which is created if missing.
                rutaGuardada = Conexiones.FamilyFolder + "\\" + fabricante;

                //Creamos el directorio
                Directory.CreateDirectory(rutaGuardada);
            }

            if (!string.IsNullOrEmpty(rutaGuardada) && Directory.Exists ( rutaGuardada))
            {
                //Establecemos la ruta
                openFileDialog.InitialDirectory = rutaGuardada.ToString();

                //Establecemos multiselección a false
                openFileDialog.Multiselect = false;

                //Comprobamos si el FileDialog es <> de cancelar
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    //Almacenamos en el registro la ruta usada

                    rutaGuardada = Path.GetDirectoryName(openFileDialog.FileName);                    
                                        
                    SetValorRegistroString(clsGeneral.RutaClave, "ultimaRutaArchivo", rutaGuardada);


                    if (openFileDialog.FileNames.Length == 1)
                    {
                        AppCore core = new AppCore();

                        /*VALIDA LA VERSIÓN DEL ARCHIVO*/
                        string versionRevit = CalcularVersionRevit(openFileDialog.FileName.ToString());
                            
                        if(int.TryParse(versionRevit, out int vArchivo))
                        {
                            // Groups need exactly the current Revit version. Other files need a
                            // nonzero version no newer than the current one: with 2024, a 2022
                            // file passes and a 2025 file is refused.
                            if ((IsGroup && version == vArchivo) || (!IsGroup && vArchivo != 0 && (vArchivo == version || version > vArchivo)))
                            {
                                var fileRFA = openFileDialog.FileName.ToString();
                                return fileRFA;
                            }
                            else
                            {
                                Core.Mensajes.MostrarAviso(Conversion.Idioma("El elemento seleccionado tiene una version de revit mayor a la actual y no podemos analizarlo.", null) + "\n\n" + Conversion.Idioma("Esta guardado en versión", null) + ": " + versionRevit);
                                versionValida = false;
                            }
                        }
                        else
                        {
                            // When no version can be parsed, opening for write tests whether
                            // another process holds the file. Nothing is written, and the in-use
                            // notice appears only if that open throws.
                            try
                            {
                                using (var _s = File.OpenWrite(openFileDialog.FileName))
                                { }
                            }
                            catch (Exception)
                            {
                                Core.Mensajes.MostrarAviso(Conversion.Idioma("El archivo está en uso. Por favor, cierrelo y vuelva a probar.", null));
                            }
                            versionValida = false;
                        }

                        /*FIN VALIDA LA VERSIÓN DEL ARCHIVO*/
                    }
                }

            }
            return string.Empty;
        }


        /// <summary>
        /// Metodo para Sacar la miniatuara
        /// </summary>
        /// <returns></returns>
        public bool ThumbnailCallback()
        {
            // GetThumbnailImage requires this callback; returning false never aborts.
            return false;
        }

        /// <summary>
        /// Metodo que devuelve la miniatura de la imagen en Bytes
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public byte[] GetThumb(string path)
        {
            int width = 100;
            int height = 100;

            //Mantenemos la proporción de la imagen
            Image.GetThumbnailImageAbort myCallback = new Image.GetThumbnailImageAbort(ThumbnailCallback);
            Bitmap myBitmap = new Bitmap(path);
            // Fits the image into 100×100, keeping the ratio with integer division: 400×200 gives
            // 100×50, and 300×700 gives 42×100 (30000/700 = 42.857). Square images stay 100×100.
            if (myBitmap.Width > myBitmap.Height)
            {
                height = width * myBitmap.Height / myBitmap.Width;
            }
            else if (myBitmap.Width < myBitmap.Height)
            {
                width = height * myBitmap.Width / myBitmap.Height;
            }

            Image myThumbnail = myBitmap.GetThumbnailImage(width, height, myCallback, new IntPtr());

            //Convertimos los bytes
            byte[] thumb = (byte[])new ImageConverter().ConvertTo(myThumbnail, typeof(byte[]));
            return thumb;
        }

        #region Registry
        /// <summary>
        /// Metodo para sacar un string del registro
        /// </summary>
        /// <param name="ruta">Ruta de la clave</param>
        /// <param name="claveRegistro">Clave del registro</param>
        /// <returns>Valor almacenado</returns>
        public static string GetValorRegistroString(string ruta, string claveRegistro)
        {
            string value = string.Empty;

            try
            {
                Microsoft.Win32.RegistryKey key;

                key = Microsoft.Win32.Registry.LocalMachine;
                // Only HKEY_CURRENT_USER is read, because the LocalMachine value is replaced here.
                // A missing key or value, or any error, gives "".
                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ruta);
                if (key != null) value = key.GetValue(claveRegistro)?.ToString() ?? "";
            }
            catch (Exception)
            { }

            return value;
        }

        /// <summary>
        /// Metodo para introducir un string en el registro
        /// </summary>
        /// <param name="ruta">Ruta de la clave</param>
        /// <param name="claveRegistro">Clave del registro</param>
        /// <param name="value">Valor a introducir</param>
        public static bool SetValorRegistroString(string ruta, string claveRegistro, string value)
        {
            bool resultado = false;
            try
            {
                Microsoft.Win32.RegistryKey key;

                key = Microsoft.Win32.Registry.LocalMachine;
                // CreateSubKey builds the whole path if it is missing. The value is stored as
                // REG_SZ, and any error returns false.
                key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(ruta);
                key.SetValue(claveRegistro, value, Microsoft.Win32.RegistryValueKind.String);
                resultado = true;
            }
            catch (Exception)
            { }

            return resultado;
        }
        #endregion

        /// <summary>
        /// Calcula el hash MD5 de un archivo
        /// </summary>
        /// <param name="filename">Archivo</param>
        /// <returns>String con el MD5</returns>
        public static string CalculateMD5(string filename)
        {
            // Lowercase hex without dashes (32 characters), hashed from a stream. A missing file
            // or any error returns "". Not comparable with the Base64 hash in Actualizador.
            try
            {
                if (File.Exists(filename))
                {
                    using (MD5 md5 = MD5.Create())
                    {
                        using (FileStream stream = File.OpenRead(filename))
                        {
                            byte[] hash = md5.ComputeHash(stream);

                            return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                        }
                    }
                }

                return string.Empty;
            }
            catch (Exception)
            {

                return string.Empty;
            }
        }

        /// <summary>
        /// Método para obtener la dirección IP publica donde está instalado el programa
        /// </summary>
        /// <returns></returns>
        public static string GetIp()
        {
            string direccion = string.Empty;

            WebRequest request = WebRequest.Create("http://checkip.dyndns.org/");

            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    using (StreamReader stream = new StreamReader(response.GetResponseStream()))
                    {
                        string responseString = stream.ReadToEnd();

                        // 9 is the length of "Address: ". The result is the text after its last
                        // occurrence, up to the next '<'.
                        var ipAddress = responseString.ToString().Remove(0, responseString.ToString().LastIndexOf("Address: ") + 9).Split('<')[0];

                        return ipAddress;
                    }
                }

            }
            catch (Exception)
            {
                // Any failure marks Variables.NoInternet and returns "".
                IxviRio.UpdateBIM.Revit.Variables.NoInternet = true;
                return direccion;
            }


        }


        /// <summary>
        /// Calcula la version
        /// </summary>
        /// <param name="fname">Archivo</param>
        /// <returns>Versión del revit</returns>
        public static string CalcularVersionRevit(string fname)
        {
            string revitVersion = string.Empty;

            // Extensions other than .rfa and .rvt return "" without opening the file. Any
            // exception while reading also returns "".
            string extensionFichero = Path.GetExtension(fname).ToString().ToLower();

            if (extensionFichero == ".rfa" || extensionFichero == ".rvt")
            {
                // StorageRoot is internal, so InvokeStorageRootMethod looks it up by name in the
                // assembly holding StorageInfo and calls it through reflection. A null storageRoot
                // calls static members such as Open, and the lookup throws if the type is absent.
                try
                {
                    //Abrimos el fichero
                    var myStorageRootObject = InvokeStorageRootMethod(null, "Open",
                          new object[] { fname, FileMode.Open, FileAccess.Read, FileShare.Read });

                    if (myStorageRootObject != null)
                    {
                        //Los streams del fichero
                        var objectArray = ((StorageInfo)myStorageRootObject).GetStreams();
                        //Recorremos los streams
                        foreach (var _stream in objectArray)
                        {
                            //Comprobamos en cada stream que es el fichero que contiene la información
                            if (_stream.Name.ToUpper().Equals("BASICFILEINFO"))
                            {
                                //Abrimos el fichero
                                using (var myStream = _stream.GetStream(FileMode.Open, FileAccess.Read))
                                {

                                    //Leemos los bytes a string
                                    byte[] byteArray = new byte[myStream.Length];
                                    myStream.Read(byteArray, 0, byteArray.Length);
                                    string bytesString = Encoding.Unicode.GetString(byteArray);

                                    //Dividimos por los 0, posiciones impares hay un 0 antes de la info que queremos.
                                    string[] bytesStringSplit = bytesString.Split(new string[] { "\0" }, StringSplitOptions.RemoveEmptyEntries);

                                    //Recorremos los fragmentos
                                    foreach (var str in bytesStringSplit)
                                    {
                                        //Header
                                        if (str.Contains("Build"))
                                        {
                                            // The stream is first read as UTF-16 text split on
                                            // NULs. The first 4-digit token of a fragment
                                            // containing "Build" is kept, so "X 2021 Build" gives
                                            // "2021". Because break only leaves the token loop,
                                            // the last such fragment wins.
                                            string[] strTemp = str.Split(' ');
                                            foreach (var el in strTemp)
                                            {
                                                if (el.Length == 4 && int.TryParse(el, out int a))
                                                {
                                                    //Almacenamos el numero de la version
                                                    revitVersion = a.ToString();
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // Fallback layout: two Int32 values, one Int16, then two
                                    // strings, each prefixed by an Int32 count of UTF-16
                                    // characters (bytes read = count × 2). The second string is
                                    // taken as the version and may not be numeric.
                                    if (string.IsNullOrEmpty(revitVersion))
                                    {
                                        using (MemoryStream ms = new MemoryStream(byteArray))
                                        {
                                            using (BinaryReader r = new BinaryReader(ms, System.Text.Encoding.Unicode))
                                            {
                                                int iType = r.ReadInt32();
                                                int releaseVersion = r.ReadInt32();
                                                int buildPart1 = (int)r.ReadInt16();

                                                int productLabelLength = r.ReadInt32();
                                                string productLabel = System.Text.Encoding.Unicode.GetString(r.ReadBytes(productLabelLength * 2));

                                                productLabelLength = r.ReadInt32();
                                                // Número de la versión.
                                                revitVersion = System.Text.Encoding.Unicode.GetString(r.ReadBytes(productLabelLength * 2));
                                            }
                                        }
                                    }


                                }
                            }
                        }



                        //Cerramos el proyecto
                        InvokeStorageRootMethod(myStorageRootObject, "Close", new object[] { });
                    }
                }
                catch (Exception)
                {
                    return string.Empty;
                }

            }

            return revitVersion;
        }

        /// <summary>
        /// Metodo que utilzima la reflexión para leer los datos de un archivo rfa/rvt
        /// </summary>
        /// <param name="storageRoot">Info de la ubicación del fichero
        /// <param name="methodName">Metodo a utilizar
        /// <param name="methodArgs">Argumentos del método
        /// <returns></returns>
        protected static object InvokeStorageRootMethod(StorageInfo storageRoot,
                                                    string methodName, params object[] methodArgs)
        {
            //Representa cómo se buscarán los mentodos y Propiedades / Campos
            var bFlags = BindingFlags.Instance | BindingFlags.Static |
                     BindingFlags.Public | BindingFlags.NonPublic |
                     BindingFlags.InvokeMethod;

            // Guardamos el objeto en system.io.packaging dentro del Assembly com el StorageRoot
            var objectType = typeof(StorageInfo).Assembly
                             .GetType("System.IO.Packaging.StorageRoot", true, false);
            //Invocamos el metodo en el alchivo
            var result = objectType.InvokeMember(methodName, bFlags, null, storageRoot, methodArgs);

            return result;
        }

        /// <summary>
        /// Metodo que devuelve los datos de la versión
        /// </summary>
        /// <param name="version">Versión de la familia
        /// <param name="idFabricante">Id del fabricante
        /// <param name="idItem">Id del elemento
        /// <param name="md5">Hash que contiene información
        public static void GetVersionData(string version, out Guid idFabricante, out Guid idItem, out string md5)
        {
            // Expects "fabricante_item_md5". Anything other than exactly three '_' parts leaves
            // these empty defaults. Malformed GUID parts throw FormatException from new Guid.
            idFabricante = Guid.Empty;
            idItem = Guid.Empty;
            md5 = string.Empty;

            if (!string.IsNullOrEmpty(version))
            {
                List<string> data = version.Split('_').ToList();

                if (data.Count == 3)
                {
                    idFabricante = new Guid(data[0]);
                    idItem = new Guid(data[1]);
                    md5 = data[2];
                }
            }

        }
        #endregion


    }
}
