using System.IO;
using System.Reflection;
using System.Linq;
using System;

namespace IxviRio.UpdateBIM.Core
{
    /// <summary>
    /// Reads an embedded resource named relative to the namespace of the type called "App" in this
    /// assembly.
    /// </summary>
    public class FicheroRecurso
    {
        #region Definiciones
        private readonly string _sNombre;

        #endregion
        #region Constructor

        /// <summary>
        /// El nombre del recurso junto a la carpete en que se encuentra
        /// </summary>
        /// <param name="sNombre">Con barras "/"</param>
        public FicheroRecurso(string sNombre)
        {
            _sNombre = sNombre;
        }

        #endregion

        #region Métodos
        /// <summary>
        /// Obtiene el recurso
        /// </summary>
        /// <returns></returns>
        public Stream GetStream()
        {
            Stream iostFichero = null;

            // This opens the current assembly to read its resources
            Assembly asm = Assembly.GetExecutingAssembly();

            var lstNombres = asm.GetTypes().ToList();
            // SingleOrDefault throws if several types are named App. If there are none, .Namespace
            // throws a null reference, and this happens outside the try block below.
            string defaultNamespace = asm.GetTypes().SingleOrDefault(t => t.Name == "App").Namespace;

            try
            {
                var list = asm.GetManifestResourceNames();
                // Returns null rather than throwing when no resource has this name. The name must
                // use the manifest form: namespace, a dot, then the name.
                iostFichero = asm.GetManifestResourceStream(defaultNamespace + "." + _sNombre);
            }
            catch (Exception ex)
            {
                Mensajes.MostrarError(Conversion.Idioma("Error al leer el fichero de recurso ", manageTranslations: AppCore.translations) + _sNombre + "\".\n\n" + ex.Message);
            }

            return iostFichero;
        }

        /// <summary>
        /// Guarda el recurso en un fichero externo en la dirección proporcionada
        /// </summary>
        /// <param name="sRuta"></param>
        /// <returns></returns>
        public bool Guardar(string sRuta)
        {
            bool bResultado = false;

            Stream iostFichero = GetStream();
            if (iostFichero != null)
            {
                try
                {
                    // Reads the whole resource in one call. A single Read may return fewer bytes
                    // than asked, and the stream is never disposed here.
                    int iLength = (int)iostFichero.Length;
                    var bytes = new byte[iLength];
                    iostFichero.Read(bytes, 0, iLength);
                    System.IO.File.WriteAllBytes(sRuta, bytes);
                    bResultado = true;
                }
                catch (Exception ex)
                {
                    Mensajes.MostrarError(Conversion.Idioma("Error al crear el fichero ", manageTranslations: AppCore.translations) + sRuta + "\".\n\n" + ex.Message);
                }
            }
            else //Creamos un fichero vacío
            {
                // Creates an empty file but still returns false. Errors writing it are not caught.
                System.IO.File.WriteAllBytes(sRuta, new byte[] { });
            }

            return bResultado;
        }

        #endregion
    }
}
