/*
 * Writes an embedded resource named IxviRioUpdateBIM.txt to a fixed file in a temp subfolder named
 * after AppCore.Nombre, and later deletes it; Crear must run before the file exists.
 */
using System.IO;

namespace IxviRio.UpdateBIM.Core
{
    class FicheroParametros
    {
        #region Definiciones
        private const string _FICHERO_PARAMETROS = "IxviRioUpdateBIM.txt";
        private readonly string _sRuta;

        #endregion

        #region Constructor

        public FicheroParametros()
        {
            // The path is fixed once here, so a later change to AppCore.Nombre does not move it.
            _sRuta = Path.Combine(Path.GetTempPath(), AppCore.Nombre + "\\" + _FICHERO_PARAMETROS);
        }

        #endregion

        #region Propiedades

        /// <summary>
        /// Ruta del fichero de parámetros
        /// </summary>
        public string Ruta
        {
            get
            {
                return _sRuta;
            }
        }

        #endregion

        #region Métodos
        /// <summary>
        /// Crea el fichero de parámetros en la carpeta temporal
        /// </summary>
        /// <returns></returns>
        public bool Crear()
        {
            bool bResultado = false;

            // The folder is made first because Guardar writes the bytes straight to this path.
            Directorio oDir = new Directorio(Path.GetDirectoryName(_sRuta));
            if (oDir.Crear())
            {
                FicheroRecurso oFichRecurso = new FicheroRecurso(_FICHERO_PARAMETROS);
                // If the resource is missing, Guardar still writes an empty file but returns
                // false.
                bResultado = oFichRecurso.Guardar(_sRuta);
            }

            return bResultado;
        }

        /// <summary>
        /// Borra el fichero
        /// </summary>
        public void Borrar()
        {
            Fichero oFicheroParametros = new Fichero(_sRuta);
            // The result is ignored; a failure only shows an error message.
            oFicheroParametros.Borrar();
        }

        #endregion
    }
}
