/*
 * Checks for, downloads and runs application updates listed in an index file named
 * actualizaciones.info. Inicializar must run first, because it sets the server URI, the cache
 * folder and the offline flag that every other method reads. On first use, LeerActualizaciones
 * downloads the index into the cache folder, unless offline, and parses each semicolon-separated
 * line into an InfoActualizacion. BuscarActualizacion picks the entry whose version range covers
 * the given version, and BuscarActualizaciones chains those picks into an upgrade path.
 * DescargarActualizacion and InstalarActualizacion then fetch the executable, check its MD5
 * against the crc field and run it.
 */
using IxviRio.UpdateBIM.Core.Enumerados;
using IxviRio.UpdateBIM.Core.Logica;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace IxviRio.UpdateBIM.Core
{
    public class Actualizador
    {
        /// <summary>
        /// Position of each field in a semicolon-separated index line, in this order. A line with
        /// fewer than seven fields makes ObtenerInfoActualizacion throw IndexOutOfRangeException.
        /// </summary>
        private enum ActualizacionesCamposEnum
        {
            aplicacion = 0,
            version = 1,
            ejecutable = 2,
            documentacion = 3,
            versionQueActualiza = 4,
            obligatoria = 5,
            crc = 6
        }

        /// <summary>
        /// Makes InternetCheckConnection actually try to reach the URL rather than only check a
        /// cached connection state.
        /// </summary>
        private const int FLAG_ICC_FORCE_CONNECTION = 0x00000001;

        [DllImport("wininet.dll")]
        private extern static int InternetCheckConnection(string lpszUrl, int dwFlags, int dwReserved);

        #region Variables
        /// <summary>
        /// The reflection filter used by ElementoCumpleCondicion reads condicion, campo and
        /// operador. BuscarActualizacion sets all three immediately before calling FindAll.
        /// </summary>
        private object condicion = null;
        private string uriServidor = "";
        private string rutaCacheActualizaciones = "";
        private string operador = "==";
        private string campo = "";

        public List<InfoActualizacion> ListaActualizaciones = new List<InfoActualizacion>();
        /// <summary>
        /// Set once LeerActualizaciones has run, even if it loaded nothing, so the index is read at
        /// most once per instance.
        /// </summary>
        private bool listaActualizacionesCargada = false;

        private bool modoDesconectado = false;
        #endregion

        /// <summary>
        /// Reads the field named by campo through reflection and calls its CompareTo with
        /// condicion. Because of BindingFlags.GetField, campo must name a field, not a property.
        /// The sign of the result is tested against operador, and any operator other than "==",
        /// "&gt;" or "&lt;" gives false.
        /// </summary>
        private bool ElementoCumpleCondicion(object obj)
        {
            object valor = obj.GetType().InvokeMember(campo, System.Reflection.BindingFlags.GetField, null, obj, null);
            int retorno = (int)valor.GetType().InvokeMember("CompareTo", System.Reflection.BindingFlags.InvokeMethod, null, valor, new object[] { condicion});
            switch(operador)
            {
                case "==":
                    return retorno == 0;
                case ">":
                    return retorno > 0;
                case "<":
                    return retorno < 0;
            }
            return false;
        }

        #region Propiedades
        public string UriServidor
        {
            get { return uriServidor; }
        }
        public string RutaCacheActualizaciones
        {
            get { return rutaCacheActualizaciones; }
        }

        public bool ModoDesconectado
        {
            get
            {
                return modoDesconectado;
            }
        }
        #endregion

        #region Métodos
        public void Inicializar(string uriServidor, string rutaCacheActualizaciones, bool modoDesconectado)
        {
            this.uriServidor = uriServidor;
            this.rutaCacheActualizaciones = rutaCacheActualizaciones;
            this.modoDesconectado = modoDesconectado;

            if (!this.modoDesconectado)
            {
                // InternetCheckConnection returns nonzero on success, so a zero result switches
                // the instance to offline mode. The check is skipped when the caller already asked
                // for offline mode.
                this.modoDesconectado = InternetCheckConnection("http://www.google.com", FLAG_ICC_FORCE_CONNECTION, 0) != 0 ? false : true;
            }
        }

        /// <summary>
        /// Builds an upgrade chain by feeding each found version back in as the current one. The
        /// first step is taken even if optional, but later steps are added only while they are
        /// obligatoria. The loop also stops when a result equals the current version, which
        /// prevents it from looping on the same entry forever.
        /// </summary>
        public List<InfoActualizacion> BuscarActualizaciones(string nombreAplicacion, string versionAplicacion)
        {
            List<InfoActualizacion> listaActualizaciones = new List<InfoActualizacion>();
            if (!listaActualizacionesCargada)
                LeerActualizaciones();

            while (true)
            {
                InfoActualizacion act = BuscarActualizacion(nombreAplicacion, versionAplicacion);
                if (act == null || act.version == versionAplicacion || (listaActualizaciones.Count > 0 && !act.obligatoria))
                    break;
                
                listaActualizaciones.Add(act);
                versionAplicacion = act.version;
            }

            return listaActualizaciones;
        }

        public InfoActualizacion BuscarActualizacion(string nombreAplicacion, string versionAplicacion)
        {
            if (!listaActualizacionesCargada)
                LeerActualizaciones();

            InfoActualizacion actualizacion = null;
            //si no esta completa la versión la completamos con 0s y 9s en función de sise compara con una ultimaversion o con una antigua.

            versionAplicacion = (versionAplicacion).PadRight(8, '0');
            

            // Selects the entries for this application by exact name match, using the shared
            // filter fields.
            campo = "aplicacion";
            condicion = nombreAplicacion;
            operador = "==";
            List<InfoActualizacion> listaPosibles = this.ListaActualizaciones.FindAll(ElementoCumpleCondicion);
            // Sort uses InfoActualizacion's own comparison, and the loop returns the first match
            // in that order.
            listaPosibles.Sort();
            for (int i = 0; i < listaPosibles.Count; i++)
            {
                InfoActualizacion act = (InfoActualizacion)listaPosibles[i];
                // Unspecified trailing digits of versionQueActualiza become a range. For example,
                // "12" pads to "12******", which gives the bounds "12000000" and "12999999". An
                // app version "125" padded to "12500000" falls inside that range, and it matches
                // if the entry's padded version, such as "13000000", is greater.
                string versionQueActualiza = act.versionQueActualiza.PadRight(8, '*');
                string version = act.version.PadRight(8, '0');

                string versionQueActualizaMenor = versionQueActualiza.Replace('*', '0');
                string versionQueActualizaMayor = versionQueActualiza.Replace('*', '9');

                if (versionQueActualizaMenor.CompareTo(versionAplicacion) <= 0 && versionQueActualizaMayor.CompareTo(versionAplicacion) > 0 && version.CompareTo(versionAplicacion) > 0 )
                {
                    actualizacion = listaPosibles[i];
                    break;
                }
            }
            return actualizacion;
        }

        /// <summary>
        /// A cached executable is reused when no crc is given or its MD5 matches. On a mismatch it
        /// is downloaded again, unless offline, in which case the method returns false.
        /// </summary>
        public bool DescargarActualizacion(InfoActualizacion actualizacion, ActualizarProgresoDelegate progreso)
        {
            string ruta = Path.Combine(RutaCacheActualizaciones, actualizacion.ejecutable);
            if (File.Exists(ruta))
            {
                if (!string.IsNullOrEmpty(actualizacion.crc))
                {
                    if (this.CalcularMD5(ruta) == actualizacion.crc)
                        return true;
                }
                else
                {
                    return true;
                }
            }
            if (ModoDesconectado)
                return false;

            return this.DescargarFichero(actualizacion.ejecutable, progreso);
        }

   
        /// <summary>
        /// A line whose obligatoria field is not an integer throws FormatException, and any nonzero
        /// value counts as mandatory.
        /// </summary>
        private InfoActualizacion ObtenerInfoActualizacion(string linea)
        {
            InfoActualizacion info = new InfoActualizacion();
            string[] campos = linea.Split(new char[] { ';' });

            info.aplicacion = campos[(int)ActualizacionesCamposEnum.aplicacion];
            info.version = campos[(int)ActualizacionesCamposEnum.version];
            info.ejecutable = campos[(int)ActualizacionesCamposEnum.ejecutable];
            info.documentacion = campos[(int)ActualizacionesCamposEnum.documentacion];
            info.versionQueActualiza = campos[(int)ActualizacionesCamposEnum.versionQueActualiza];
            info.obligatoria = int.Parse(campos[(int)ActualizacionesCamposEnum.obligatoria]) != 0;
            info.crc = campos[(int)ActualizacionesCamposEnum.crc];

            return info;
        }

        #region Descarga de ficheros
        /// <summary>
        /// Streams uri to destino, reporting percent progress, and creates the target folder if
        /// needed.
        /// </summary>
        private static bool DescargarFichero(string uri, string destino, ActualizarProgresoDelegate progreso)
        {
            if (progreso != null)
                progreso(0);

            WebRequest request = WebRequest.Create(uri);
            WebResponse response = null;
            Stream stream = null;
            long contentLen = 0;

            FtpWebRequest ftprequest = request as FtpWebRequest;
            HttpWebRequest httprequest = request as HttpWebRequest;
            if (ftprequest != null)
            {
                // obtenenemos los datos del archivo
                ftprequest.Proxy = null;
                ftprequest.UsePassive = true;
                ftprequest.UseBinary = true;
                // FTP needs a separate SIZE request to learn the length for progress, then a fresh
                // RETR request for the data.
                ftprequest.Method = "SIZE";
                response = ftprequest.GetResponse();
                if (response == null)
                    return false;

                contentLen = response.ContentLength;
                // cierro el request
                response.Close();

                // lo hacemos de bajada del archivo
                ftprequest = (FtpWebRequest)WebRequest.Create(uri);
                ftprequest.Proxy = null;
                ftprequest.UsePassive = true;
                ftprequest.UseBinary = true;
                ftprequest.Method = "RETR";
                response = ftprequest.GetResponse();
                if (response == null)
                    return false;

                stream = response.GetResponseStream();
            }
            else if (httprequest != null)
            {
                response = httprequest.GetResponse();
                // ContentLength can be -1 when the server sends no length. Progress is then not
                // reported until the final 100.
                contentLen = response.ContentLength;
                stream = response.GetResponseStream();
            }


            if (stream != null)
            {
                string dir = Path.GetDirectoryName(destino);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                FileStream outputStream = File.Create(destino);

                const int bytesToRead = 2048;
                byte[] data = new byte[bytesToRead];
                int accum = 0;
                int readBytes = stream.Read(data, 0, bytesToRead);
                while (readBytes > 0)
                {
                    outputStream.Write(data, 0, readBytes);
                    accum += readBytes;

                    if (progreso != null && contentLen > 0)
                        progreso((int)(accum * 100.0f / contentLen));

                    // With a known length, reading stops once accum reaches it. With an unknown
                    // length, reading continues until Read returns 0.
                    if (contentLen <= 0 || accum < contentLen)
                        readBytes = stream.Read(data, 0, bytesToRead);
                    else
                        readBytes = 0;
                }

                outputStream.Close();
                stream.Close();
                response.Close();
                if (progreso != null)
                    progreso(100);
            }


            return true;
        }

        private bool DescargarFichero(string fname)
        {
            return DescargarFichero(fname, null);
        }

        /// <summary>
        /// Appends fname to the server URI, adding a "/" separator if it is missing. The file is
        /// saved under the same relative name in the cache folder.
        /// </summary>
        private bool DescargarFichero(string fname, ActualizarProgresoDelegate progreso)
        {
            string uri = uriServidor;
            if (!uri.EndsWith("/"))
                uri += "/";
            uri += fname;

            fname = Path.Combine(rutaCacheActualizaciones, fname);

            return DescargarFichero(uri, fname, progreso);
        }

        /// <summary>
        /// An existing documentation file is reused without any checksum check.
        /// </summary>
        public bool DescargarDocumentacionActualizacion(InfoActualizacion actualizacion)
        {
            if (File.Exists(Path.Combine(RutaCacheActualizaciones, actualizacion.documentacion)))
                return true;

            if (ModoDesconectado)
                return false;
            
            return this.DescargarFichero(actualizacion.documentacion);
        }
        #endregion

        /// <summary>
        /// Receives a percentage from 0 to 100.
        /// </summary>
        public delegate void ActualizarProgresoDelegate(int val);


        /// <summary>
        /// A failed download, whether it returns false or throws WebException, switches the
        /// instance to offline for all later calls. A previously cached index is still parsed, and
        /// if no index file exists the list stays empty. Exceptions other than WebException
        /// propagate to the caller.
        /// </summary>
        private void LeerActualizaciones()
        {
            if (!modoDesconectado)
            {
                try
                {
                    modoDesconectado = !DescargarFichero("actualizaciones.info");
                }
                catch (WebException)
                {
                    modoDesconectado = true;
                }
            }

            this.ListaActualizaciones = new List<InfoActualizacion>();
            string fichero = Path.Combine(rutaCacheActualizaciones, "actualizaciones.info");
            if (File.Exists(fichero))
            {
                // The whole file is read and closed before parsing, so each line is handed to
                // ObtenerInfoActualizacion from memory.
                StreamReader stream = File.OpenText(fichero);
                if (stream != null)
                {
                    string texto = stream.ReadToEnd();
                    stream.Close();

                    StringReader reader = new StringReader(texto);
                    string linea = "";
                    while ((linea = reader.ReadLine()) != null)
                        ListaActualizaciones.Add(ObtenerInfoActualizacion(linea));
                }
            }
            listaActualizacionesCargada = true;
        }

        /// <summary>
        /// Checks the MD5 when crc is given and throws "Archivo corrupto" on mismatch. It then
        /// starts the executable in its own folder. The loop pumps Windows Forms messages between
        /// short waits, so the calling UI stays responsive, and the method returns only after the
        /// process exits.
        /// </summary>
        public void InstalarActualizacion(InfoActualizacion actualizacion)
        {
            string ruta = Path.Combine(rutaCacheActualizaciones, actualizacion.ejecutable);

            if (!string.IsNullOrEmpty(actualizacion.crc))
            {
                if (this.CalcularMD5(ruta) != actualizacion.crc)
                    throw new Exception("Archivo corrupto");
            }


            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = ruta;
            info.WorkingDirectory = Path.GetDirectoryName(info.FileName);
            info.WindowStyle = ProcessWindowStyle.Normal;

            Process proceso = Process.Start(info);
            while (!proceso.HasExited)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
                proceso.WaitForExit(300);
            }
        }
        #endregion

        #region AuxFunctions
        /// <summary>
        /// Loads the whole file into memory and returns its MD5 as Base64, so the crc values in the
        /// index must be Base64 digests for the comparisons to match.
        /// </summary>
        private string CalcularMD5(string fname)
        {
            FileStream fs = new FileStream(fname,
                                               FileMode.Open,
                                               FileAccess.Read,
                                               FileShare.Read);

            byte[] bytes = new Byte[fs.Length];
            fs.Read(bytes, 0, bytes.Length);
            fs.Close();

            MD5CryptoServiceProvider md5 =
                                new MD5CryptoServiceProvider();

            byte[] hash = md5.ComputeHash(bytes);
            return Convert.ToBase64String(hash);
        }

        #endregion
    }
}
