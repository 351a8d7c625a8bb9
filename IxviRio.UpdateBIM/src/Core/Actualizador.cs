/*
 * Checks a server for application updates, keeps the downloaded files in a local cache folder and
 * runs the installers. Inicializar must be called first to set the server base, cache folder and
 * connectivity mode. The first search downloads the semicolon-separated list file into the cache
 * and parses it into ListaActualizaciones. BuscarActualizaciones chains calls to
 * BuscarActualizacion to build the sequence of updates from a given version.
 * DescargarActualizacion and DescargarDocumentacionActualizacion fetch files into the cache unless
 * a usable cached copy exists, and InstalarActualizacion checks the MD5 hash, runs the file and
 * waits for it to exit. If the list download fails, the instance switches to disconnected mode and
 * works from cached files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;

namespace IxviRio.UpdateBIM.Core
{
    #region InfoActualizacion
    /// <summary>
    /// Describes one update entry. CompareTo orders entries by version in descending order because
    /// it compares the other entry's version against this one, so List.Sort puts the highest
    /// version first. For example, "0200" and "0300" sort as "0300", "0200". The comparison uses
    /// the raw, unpadded strings.
    /// </summary>
    public class InfoActualizacion : IComparable
    {
        /// <summary>
        /// obj must be a non-null InfoActualizacion: other types throw InvalidCastException, and
        /// null throws NullReferenceException when p.version is read.
        /// </summary>
        public int CompareTo(object obj)
        {
            InfoActualizacion p = (InfoActualizacion)obj;
            return p.version.CompareTo(version);
        }

        public string aplicacion = "";
        public string version = "";
        public string ejecutable = "";
        public string documentacion = "";
        public string versionQueActualiza = "";
        /// <summary>
        /// The default of true is always overwritten by ObtenerInfoActualizacion when entries come
        /// from the list file.
        /// </summary>
        public bool obligatoria = true;
        /// <summary>
        /// Holds the Base64 MD5 digest in the form CalcularMD5 produces. An empty value skips the
        /// hash check both when reusing a cached file and when installing.
        /// </summary>
        public string crc = "";

    }
    #endregion

    #region Actualizador
    public class Actualizador
    {
        #region ActualizacionesCamposEnum
        /// <summary>
        /// Gives the position of each field in a semicolon-separated line of the list file.
        /// ObtenerInfoActualizacion uses these values as array indexes, so reordering the members
        /// changes the expected file layout.
        /// </summary>
        private enum ActualizacionesCamposEnum
        {
            aplicacion,
            version,
            ejecutable,
            documentacion,
            versionQueActualiza,
            obligatoria,
            crc
        }
        #endregion

        #region Variables
        private string uriServidor = "";
        private string rutaCacheActualizaciones = "";
        /// <summary>
        /// operador, campo and condicion form the filter that ElementoCumpleCondicion applies. All
        /// three are set just before FindAll is called, because a predicate passed to FindAll
        /// receives only the element.
        /// </summary>
        private string operador = "==";
        private string campo = "";
        private object condicion;
        /// <summary>
        /// Reads the public field named by campo through reflection and calls its CompareTo with
        /// condicion. "==" keeps equal values, "&gt;" keeps fields that sort after the condition,
        /// "&lt;" keeps those before it, and any other operator rejects every element. A field name
        /// that does not exist makes InvokeMember throw.
        /// </summary>
        private bool ElementoCumpleCondicion(Object obj)
        {
            Object Campo = obj.GetType().InvokeMember(campo, System.Reflection.BindingFlags.GetField, null, obj, null);
            int result = (int)Campo.GetType().InvokeMember("CompareTo", System.Reflection.BindingFlags.InvokeMethod, null, Campo, new object[] { condicion });
            switch (operador)
            {
                case "==": return result == 0;
                case ">": return result > 0;
                case "<": return result < 0;
                default: return false;
            }
        }

        /// <summary>
        /// Holds the parsed list file. LeerActualizaciones replaces it with a new list on each
        /// load, so references taken before a load do not see its entries.
        /// </summary>
        public List<InfoActualizacion> ListaActualizaciones = new List<InfoActualizacion>();

        /// <summary>
        /// Set once LeerActualizaciones has run, even when no list file was found, so the list is
        /// loaded at most once per instance.
        /// </summary>
        private bool listaActualizacionesCargada = false;
        private bool modoDesconectado = false;
        #endregion

        #region Uri servidor Update
        public string UriServidor { get { return uriServidor; } }
        #endregion

        #region Carpeta Update
        public string RutaCacheActualizaciones { get { return rutaCacheActualizaciones; } }
        #endregion

        #region ModoDesconectado
        public bool ModoDesconectado { get { return modoDesconectado; } }
        #endregion

        #region InternetCheckConnection - Permite comprobar la conexion a internet
        private const int FLAG_ICC_FORCE_CONNECTION = 1;
        [DllImport("wininet.dll")]
        private extern static int InternetCheckConnection(string lpszUrl, int dwFlags, int dwReserved);
        #endregion

        #region Inicializar
        /// <summary>
        /// When disconnected mode is not requested, this probes a fixed public site with
        /// InternetCheckConnection and the force-connection flag. A zero return means the check
        /// failed, and the instance then starts disconnected.
        /// </summary>
        public void Inicializar(string uriServidor, string rutaCacheActualizaciones, bool modoDesconectado)
        {
            this.uriServidor = uriServidor;
            this.rutaCacheActualizaciones = rutaCacheActualizaciones;
            this.modoDesconectado = modoDesconectado;
            //comprobamos el acceso a internet
            if (!this.modoDesconectado)
                this.modoDesconectado = InternetCheckConnection("http://www.google.com", FLAG_ICC_FORCE_CONNECTION, 0) == 0;
        }
        #endregion

        #region BuscarActualizaciones
        /// <summary>
        /// Builds the chain of updates from the given version, using each update found as the
        /// starting version for the next search. The first update is taken whether or not it is
        /// mandatory; later ones are added only while they are mandatory. Example: from "0100",
        /// update A ("0200", covers "01**", mandatory) followed by B ("0300", covers "02**",
        /// optional) yields [A] only. The loop ends because BuscarActualizacion returns only
        /// versions above the one searched, and the list is finite.
        /// </summary>
        public List<InfoActualizacion> BuscarActualizaciones(string nombreAplicacion, string versionAplicacion)
        {
            List<InfoActualizacion> ListaActualizacionesAplicacion = new List<InfoActualizacion>();
            //Debemos tener una lista de actualizaciones
            if (!listaActualizacionesCargada) LeerActualizaciones();
            //Localizamos la primera actualización que cumpla la condición
            while (true)
            {
                InfoActualizacion actualzacion = BuscarActualizacion(nombreAplicacion, versionAplicacion);
                if (actualzacion == null) break;
                //Si la versión que hay coincide con la versión de la applicación corriente paramos
                if (actualzacion.version == versionAplicacion) break;
                //Si hay mas de una actualización y la siguiente no es obligatoria paramos
                if (ListaActualizacionesAplicacion.Count > 0 && !actualzacion.obligatoria) break;
                //Añadimos la versión que actualiza a la lista
                ListaActualizacionesAplicacion.Add(actualzacion);
                //Buscamos la siguiente versión a actualizar
                versionAplicacion = actualzacion.version;
            }
            //devolvemos la lista de actualizaciones
            return ListaActualizacionesAplicacion;
        }
        #endregion

        #region BuscarActualizacion
        /// <summary>
        /// Returns the highest-version update of the named application whose versionQueActualiza
        /// range contains the given version and whose own version is greater, or null if there is
        /// none.
        /// </summary>
        public InfoActualizacion BuscarActualizacion(string nombreAplicacion, string versionAplicacion)
        {
            //Debemos tener una lista de actualizaciones
            if (!listaActualizacionesCargada) LeerActualizaciones();
            //Inicializamos a null el resulkado
            InfoActualizacion miActualizacion = null;
            //Normalizamos la version
            versionAplicacion = versionAplicacion.PadRight(8, '0');
            //Seleccionamos las actualizaciones de la aplicación corriente
            campo = "aplicacion";
            condicion = nombreAplicacion;
            operador = "==";
            // Keeps only the entries whose aplicacion equals the name exactly, using the shared
            // filter fields set just above.
            List<InfoActualizacion> actualizaciones = ListaActualizaciones.FindAll(ElementoCumpleCondicion);
            //Ordenamos las actualizaciones de mayor a menor
            actualizaciones.Sort();
            //La primera actualización cuya versionQueActualiza abarque la especificada y cuya version sea mayor será el resultado
            for (int i = 0; i < actualizaciones.Count; ++i)
            {
                var actualizacion = actualizaciones[i];
                // versionQueActualiza is padded with '*' to 8 characters; each '*' becomes '0' for
                // the lower bound and '9' for the upper bound. Example: current "0102" pads to
                // "01020000", range "01**" gives "01000000" to "01999999", and update "0103" pads
                // to "01030000", which is inside the range and greater, so it is chosen. Longer
                // strings are not truncated, and the comparison is by string, not by number.
                var versionQueActualiza = actualizacion.versionQueActualiza.PadRight(8, '*');
                var version = actualizacion.version.PadRight(8, '0');
                //normalizamos la versionQueActualiza
                var versionQueActualizaMin = versionQueActualiza.Replace('*', '0');
                var versionQueActualizaMax = versionQueActualiza.Replace('*', '9');
                // Because the list is sorted highest first, the first match is the newest update
                // that applies, and the loop stops there.
                if (
                    versionQueActualizaMin.CompareTo(versionAplicacion) <= 0 && versionQueActualizaMax.CompareTo(versionAplicacion) >= 0 && version.CompareTo(versionAplicacion) > 0
                   )
                {
                    miActualizacion = actualizaciones[i];
                    break;
                }
            }
            //Devolvemos el resultado
            return miActualizacion;
        }
        #endregion

        public delegate void ActualizarProgresoDelegate(int val);

        /// <summary>
        /// Returns true without network access when the cached file exists and either no hash is
        /// recorded or its MD5 matches. Otherwise it downloads the file, unless disconnected. A
        /// freshly downloaded file is not hashed here; InstalarActualizacion checks it before
        /// running. Returns false when the name resolves outside the cache folder.
        /// </summary>
        public bool DescargarActualizacion(InfoActualizacion actualizacion, ActualizarProgresoDelegate progreso)
        {
            string destino = RutaEnCache(actualizacion.ejecutable);
            if (destino == null) return false;
            if (File.Exists(destino))
            {
                if (string.IsNullOrEmpty(actualizacion.crc) || CalcularMD5(destino) == actualizacion.crc) return true;
            }
            if (ModoDesconectado) return false;
            return DescargarFichero(actualizacion.ejecutable, progreso);
        }

        /// <summary>
        /// Resolves a name against the cache folder, or the current directory when none is set. It
        /// returns the full path only if that path lies under the folder, compared
        /// case-insensitively. A name such as "..\x.exe" that leaves the folder yields null, which
        /// every caller treats as failure.
        /// </summary>
        private string RutaEnCache(string nombre)
        {
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(rutaCacheActualizaciones) ? "." : rutaCacheActualizaciones);
            string ruta = Path.GetFullPath(Path.Combine(baseDir, nombre));
            // The trailing separator makes a sibling folder whose name merely starts with the
            // cache folder's name fail the prefix test, e.g. "cache2\a" against "cache\".
            string prefijo = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
            return ruta.StartsWith(prefijo, StringComparison.OrdinalIgnoreCase) ? ruta : null;
        }

        /// <summary>
        /// Splits one list line on ';' and maps the fields by enum position. Example:
        /// "App;0200;setup.exe;notas.pdf;01**;1;abc=" gives version "0200", range "01**" and
        /// mandatory true. A line with fewer than seven fields throws IndexOutOfRangeException, and
        /// a non-integer mandatory flag throws FormatException; either one aborts the whole load.
        /// </summary>
        private InfoActualizacion ObtenerInfoActualizacion(string linea)
        {
            var ia = new InfoActualizacion();
            var valores = linea.Split(';');
            ia.aplicacion = valores[(int)ActualizacionesCamposEnum.aplicacion];
            ia.version = valores[(int)ActualizacionesCamposEnum.version];
            ia.ejecutable = valores[(int)ActualizacionesCamposEnum.ejecutable];
            ia.documentacion = valores[(int)ActualizacionesCamposEnum.documentacion];
            ia.versionQueActualiza = valores[(int)ActualizacionesCamposEnum.versionQueActualiza];
            ia.obligatoria = int.Parse(valores[(int)ActualizacionesCamposEnum.obligatoria]) != 0;
            ia.crc = valores[(int)ActualizacionesCamposEnum.crc];
            return ia;
        }
        #region DescargarFichero
        /// <summary>
        /// Downloads uri to destino and, when progreso is given, reports 0 to 100 through it. For
        /// FTP, a SIZE request first yields the length, then a separate RETR request streams the
        /// file. For HTTP, the response's ContentLength is used, which is -1 when the server sends
        /// none.
        /// </summary>
        private static bool DescargarFichero(string uri, string destino, ActualizarProgresoDelegate progreso)
        {
            System.Net.WebRequest request; //the web location
            System.Net.WebResponse response = null; //the web location response
            System.IO.Stream stream = null; //used  to read server response
            long lng = 0; //used to update the UI progressbar

            if (progreso != null) progreso(0);

            request = System.Net.WebRequest.Create(uri);
            if (request is System.Net.FtpWebRequest)
            {
                var ftp = request as System.Net.FtpWebRequest;
                //Primero se obtiene el tamaño del archivo a descargar con el metodo SIZE
                ftp.Proxy = null;
                ftp.UsePassive = true;
                ftp.UseBinary = true;
                ftp.Method = "SIZE";
                //Ya tenemos el tamaño del archivo 
                response = ftp.GetResponse();
                if (response == null) return false;
                //Ya no se necesita mas la conexion 
                lng = response.ContentLength;
                response.Close();
                //Ahora se procede a bajar el archivo 
                ftp = (System.Net.FtpWebRequest)System.Net.WebRequest.Create(uri);
                ftp.Proxy = null;
                ftp.UsePassive = true;
                ftp.UseBinary = true;
                ftp.Method = "RETR";
                //Aqui establecemos la conexion 
                response = ftp.GetResponse();
                if (response == null) return false;
                //creates input stream to server location 
                stream = response.GetResponseStream();
            }
            else if (request is System.Net.HttpWebRequest)
            {
                var http = request as System.Net.HttpWebRequest;
                response = http.GetResponse();
                lng = response.ContentLength;
                stream = response.GetResponseStream();
            }


            // The destination directory is created when missing, and File.Create overwrites any
            // existing file of that name.
            if (stream != null)
            {
                //Verificamos que exista el directorio destino
                var dir = Path.GetDirectoryName(destino);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                System.IO.FileStream fs = System.IO.File.Create(destino);
                //reads 2048 bytes from the input stream
                int chnk = 2048;
                byte[] buffer = new byte[chnk];
                int pos = 0; //keeps track of what data has already been read
                int size = stream.Read(buffer, 0, chnk);
                //starts reading
                while (size > 0)
                {
                    //writes data to file
                    fs.Write(buffer, 0, size);
                    // With a known length, progress is pos*100/lng; e.g. 1024 of 4096 bytes
                    // reports 25, and reading stops once pos reaches lng. With an unknown length,
                    // no intermediate progress is reported and reading continues until Read
                    // returns 0.
                    pos += size;
                    //update UI
                    if (progreso != null && lng > 0) progreso((int)((pos * 100.0) / lng));
                    //because we don't always come up to even 2048
                    if (lng <= 0 || pos < lng) size = stream.Read(buffer, 0, chnk);
                    else size = 0;
                }
                //close memory streams 
                fs.Close();
                stream.Close();
                response.Close();
                if (progreso != null) progreso(100);
            }
            return true;
        }

        private bool DescargarFichero(string fname)
        {
            return DescargarFichero(fname, null);
        }

        /// <summary>
        /// Appends the file name to the server base, adding '/' if the base lacks one, and saves
        /// under the same name in the cache. Network exceptions are not caught here;
        /// LeerActualizaciones catches WebException only for the list file.
        /// </summary>
        private bool DescargarFichero(string fname, ActualizarProgresoDelegate progreso)
        {
            string uri = uriServidor;
            if (!uri.EndsWith("/")) uri += "/";
            uri += fname;
            fname = RutaEnCache(fname);
            if (fname == null) return false;
            return DescargarFichero(uri, fname, progreso);
        }
        #endregion

        #region DescargarDocumentacionActualizacion
        /// <summary>
        /// An existing cached document is reused without any hash check; otherwise it is downloaded
        /// unless disconnected.
        /// </summary>
        public bool DescargarDocumentacionActualizacion(InfoActualizacion actualizacion)
        {
            string destino = RutaEnCache(actualizacion.documentacion);
            if (destino == null) return false;
            if (File.Exists(destino))
            {
                return true;
            }
            else if (ModoDesconectado) return false;
            return DescargarFichero(actualizacion.documentacion);
        }
        #endregion

        #region LeerActualizaciones
        /// <summary>
        /// First tries to refresh the list file from the server. A false result or a WebException
        /// switches the instance to disconnected mode until Inicializar is called again. The cached
        /// list file is then parsed whether or not the refresh worked, so an older copy is still
        /// used; with no file, the list stays empty.
        /// </summary>
        private void LeerActualizaciones()
        {
            //primero bajamos el fichero de actualizaciones (si hay conexion)
            if (!modoDesconectado)
            {
                try
                {
                    modoDesconectado = !DescargarFichero("actualizaciones.info");
                }
                catch (System.Net.WebException)
                {
                    modoDesconectado = true;
                }
            }
            //ponemos la lista de actualizaciones vacía
            ListaActualizaciones = new List<InfoActualizacion>();
            //Cargamos la lista de actualizaciones
            string nombre = Path.Combine(rutaCacheActualizaciones, "actualizaciones.info");
            if (File.Exists(nombre))
            {
                StreamReader lector = File.OpenText(nombre);
                //comprobamos que existe y se ha abierto el fichero
                if (lector != null)
                {
                    string fichero = lector.ReadToEnd().ToString();
                    //cerramos el fichero
                    lector.Close();
                    // se lee linea a linea hasta que no quedan lineas
                    using (StringReader sr = new StringReader(fichero))
                    {
                        string linea;
                        // Every line read, blank ones included, goes through
                        // ObtenerInfoActualizacion.
                        while ((linea = sr.ReadLine()) != null)
                        {
                            ListaActualizaciones.Add(ObtenerInfoActualizacion(linea));
                        }
                    }
                }
            }
            listaActualizacionesCargada = true;
        }
        #endregion

        /// <summary>
        /// Throws when the executable path leaves the cache folder or, if a hash is recorded, when
        /// the file's MD5 does not match. It then starts the file with the file's own folder as
        /// working directory and blocks until the process exits.
        /// </summary>
        public void InstalarActualizacion(InfoActualizacion actualizacion)
        {
            string destino = RutaEnCache(actualizacion.ejecutable);
            if (destino == null) throw new Exception("Ruta de actualización no válida");
            if (!string.IsNullOrEmpty(actualizacion.crc))
            {
                string md5 = CalcularMD5(destino);
                if (md5 != actualizacion.crc) throw new Exception("Archivo corrupto");
            }

            //instalamos la actualización
            System.Diagnostics.ProcessStartInfo psInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = destino
            };
            psInfo.WorkingDirectory = Path.GetDirectoryName(psInfo.FileName);
            psInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
            System.Diagnostics.Process miProceso = System.Diagnostics.Process.Start(psInfo);
            //no retornamos de la función hasta que se cierre el proceso
            while (!miProceso.HasExited)
            {
                // Pumping the Windows Forms message queue between short waits keeps the calling UI
                // responsive while the installer runs. Each pass sleeps 100 ms and then waits up
                // to 300 ms for the exit.
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(100);
                miProceso.WaitForExit(300);
            }
        }

        /// <summary>
        /// Reads the whole file into memory and returns its MD5 digest as Base64, the form the crc
        /// field is compared against. A missing file throws.
        /// </summary>
        private string CalcularMD5(string fname)
        {
            var fs = new System.IO.FileStream(fname, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            var buffer = new byte[fs.Length];
            fs.Read(buffer, 0, buffer.Length);
            fs.Close();

            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] result = md5.ComputeHash(buffer);
            return Convert.ToBase64String(result);
        }

    }
    #endregion

}
