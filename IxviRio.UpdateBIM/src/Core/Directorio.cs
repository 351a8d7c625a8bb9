using System.IO;
using System.Linq;
using System;
using Autodesk.Revit.UI;

namespace IxviRio.UpdateBIM.Core
{
    /// <summary>
    /// Wraps a folder path. The path is fixed at construction, and existence is checked on every
    /// call.
    /// </summary>
    public class Directorio
    {
        #region Denifiniciones
        private readonly string _sDir;

        #endregion

        #region Propiedades

        /// <summary>
        /// Ruta del directorio
        /// </summary>
        public string Ruta
        {
            get
            {
                return _sDir;
            }
        }

        /// <summary>
        /// True si el directorio existe
        /// </summary>
        public bool Existe
        {
            get
            {
                return Directory.Exists(_sDir);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Construye con la ruta del directorio
        /// </summary>
        /// <param name="sDir">Ruta del directorio</param>
        public Directorio(string sDir)
        {
            _sDir = sDir;
        }

        #endregion

        #region Métodos
        /// <summary>
        /// Crea el directorio
        /// </summary>
        /// <returns></returns>
        public bool Crear()
        {
            bool bResultado = false;

            try
            {
                // CreateDirectory also builds any missing parent folders. A folder that already
                // exists counts as success.
                if (!Existe)
                    Directory.CreateDirectory(_sDir);

                bResultado = true;
            }
            catch (Exception ex)
            {
                // Errors are shown to the user rather than thrown, so callers only see false.
                Mensajes.MostrarError(Conversion.Idioma("Error al crear el directorio ", manageTranslations: AppCore.translations) + _sDir + "\".\n\n" + ex.Message);
            }

            return bResultado;
        }

        /// <summary>
        /// True si el directorio está vacío
        /// </summary>
        /// <returns></returns>
        public bool EstaVacio()
        {
            bool bEstaVacio = true;

            // Only files are counted. A folder holding just subfolders, or a path that does not
            // exist, counts as empty.
            if (Directory.Exists(_sDir))
                if (Directory.GetFiles(_sDir).Any())
                    bEstaVacio = false;

            return bEstaVacio;
        }

        /// <summary>
        /// Vacía el directorio tomando los ficheros del directorio que coincidan con el filtro proporcionado
        /// </summary>
        /// <param name="sFiltro"></param>
        /// <returns></returns>
        public bool Vaciar(string sFiltro)
        {
            // Stops at the first file that cannot be deleted, leaving the rest in place. GetFiles
            // throws if the folder is missing, and that exception is not caught here.
            bool bResultado = true;
            foreach (string sFichero in Directory.GetFiles(_sDir, sFiltro))
            {
                Fichero oFichero = new Fichero(sFichero);
                if (!oFichero.Borrar())
                {
                    bResultado = false;
                    break;
                }
            }

            return bResultado;
        }

        #endregion
    }
}
