/*
 * Wraps a folder path and checks, creates or empties that folder. Failures to create are shown to
 * the user through Mensajes and reported as false. Single files are deleted through Fichero.
 */
using System;
using System.IO;
using System.Linq;

namespace IxviRio.UpdateBIM.Core
{
    public class Directorio
    {
        public string Ruta
        {
            get { return _sDir; }
        }
        public bool Existe
        {
            get { return Directory.Exists(_sDir); }
        }

        private readonly string _sDir = null;

        public Directorio(string sDir)
        {
            _sDir = sDir;
        }

        /// <summary>
        /// Returns true when the folder already exists or has just been created. On any exception
        /// it shows a translated error with the path and returns false.
        /// </summary>
        public bool Crear()
        {
            bool bCrear = false;

            try
            {
                if (!Existe)
                {
                    Directory.CreateDirectory(_sDir);
                }
                bCrear = true;
            }
            catch (Exception e)
            {
                string sError = Conversion.Idioma("Error al crear el directorio ") + _sDir + "\".\n\n" + e.Message;
                Mensajes.MostrarError(sError);
            }

            return bCrear;
        }

        /// <summary>
        /// A missing folder counts as empty. Subfolders are not counted, only files directly
        /// inside.
        /// </summary>
        public bool EstaVacio()
        {
            bool bEsta = true;
            if (Directory.Exists(_sDir))
            {
                if (Directory.GetFiles(_sDir).Any())
                {
                    bEsta = false;
                }
            }

            return bEsta;
        }

        /// <summary>
        /// Deletes the files that match sFiltro and stops at the first file Fichero.Borrar can't
        /// delete, so later files are kept. Directory.GetFiles throws if the folder does not exist.
        /// </summary>
        public bool Vaciar(string sFiltro)
        {
            bool bBorrar = true;

            var sFicheros = Directory.GetFiles(_sDir, sFiltro);
            foreach (string sFichero in sFicheros)
            {
                var oFichero = new Fichero(sFichero);
                if (!oFichero.Borrar())
                {
                    bBorrar = false;
                    break;
                }
            }


            return bBorrar;
        }
    }
}
