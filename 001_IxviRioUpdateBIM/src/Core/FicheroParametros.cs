/*
 * Writes the embedded resource IxviRioUpdateBIM.txt to a folder named after AppCore.Nombre inside
 * the user's temp folder. Crear makes that folder before copying the resource there, and Borrar
 * deletes the copy.
 */
using System.IO;

namespace IxviRio.UpdateBIM.Core
{
    internal class FicheroParametros
    {
        private const string _FICHERO_PARAMETROS = "IxviRioUpdateBIM.txt";

        private readonly string _sRuta;

        public FicheroParametros()
        {
            // The path is fixed when the object is built, so a later change to AppCore.Nombre does
            // not move it.
            _sRuta = System.IO.Path.Combine(System.IO.Path.GetTempPath(), AppCore.Nombre + "\\" + _FICHERO_PARAMETROS);
        }

        public string Ruta
        {
            get { return _sRuta; }
        }

        public bool Crear()
        {
            bool bCrear = false;

            var oDirectorio = new Directorio(System.IO.Path.GetDirectoryName(_sRuta));
            // The resource is copied only when the folder exists or was created. Otherwise Crear
            // returns false and writes nothing.
            if (oDirectorio.Crear())
            {
                var oFicheroRecurso = new FicheroRecurso(_FICHERO_PARAMETROS);
                bCrear = oFicheroRecurso.Guardar(_sRuta);
            }

            return bCrear;
        }

        /// <summary>
        /// The result of the delete is ignored. A failure is only shown through the message from
        /// Fichero.Borrar.
        /// </summary>
        public void Borrar()
        {
            var oFichero = new Fichero(_sRuta);
            oFichero.Borrar();
        }
    }
}
